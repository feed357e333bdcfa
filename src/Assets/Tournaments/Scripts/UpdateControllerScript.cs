using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Globalization;

public class UpdateControllerScript : MonoBehaviour
{
	[HideInInspector]
	public MenuControllerScript MenuController;

	public Text MessageText;
	public RawImage MessageRawImage;
	public Button PlayAppButton;
	public GameObject ContentParent;

	public void InitUpdateController(MenuControllerScript Delegate)
	{
		MenuController = Delegate;
    }

	/// <summary>
	/// Shows at most one update dialog per session. Either dialog sets UpdateMessageShowed, and any
	/// later call returns here.
	/// </summary>
	public void CheckVersion()
	{
		if (UserManager.Instance.UpdateMessageShowed == true)
			return;

		float CurrentVesion = 0;

		// Parsing uses the invariant culture, so "1.5" reads as 1.5 even where the device culture
		// uses a decimal comma. A string that does not parse counts as 0.
		if (float.TryParse(Application.version, NumberStyles.Float, CultureInfo.InvariantCulture, out CurrentVesion) == false)
			CurrentVesion = 0;

		float RecommendedMinVersion = 0;

		if (float.TryParse(UserManager.Instance.RecommendedMinVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out RecommendedMinVersion) == false)
			RecommendedMinVersion = 0;

		float RequiredMinVersion = 0;

		if (float.TryParse(UserManager.Instance.RequiredMinVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out RequiredMinVersion) == false)
			RequiredMinVersion = 0;

		Debug.Log("CurrentVesion=" + CurrentVesion.ToString() + " RecommendedMinVersion=" + RecommendedMinVersion.ToString() + " RequiredMinVersion=" + RequiredMinVersion.ToString());

		// Both the panel and the image are hidden before deciding, so nothing stays visible when
		// no update applies.
		ContentParent.gameObject.SetActive(false);
		MessageRawImage.gameObject.SetActive(false);

		// A zero on either side skips that check, so a missing or unparsable version never
		// triggers a dialog. The required check wins over the recommended one.
		if (CurrentVesion != 0 && RequiredMinVersion != 0 && CurrentVesion < RequiredMinVersion)
			StartCoroutine(ShowRequiredUpdateDialog());

		else if (CurrentVesion != 0 && RecommendedMinVersion != 0 && CurrentVesion < RecommendedMinVersion)
			StartCoroutine(ShowRecommendedUpdateDialog());
	}

	IEnumerator ShowRequiredUpdateDialog()
	{
		// The flag is set before the image download yields, so a second CheckVersion during the
		// download starts no second dialog.
		UserManager.Instance.UpdateMessageShowed = true;

		if (UserManager.Instance.ImageUpdateRequiredUrl != string.Empty)
			yield return StartCoroutine(LoadOneImageFromWEB(UserManager.Instance.ImageUpdateRequiredUrl, Application.persistentDataPath + "/update.pc"));

		MenuController.SlotsButton.gameObject.SetActive(false);
		MenuController.LeaderboardButton.gameObject.SetActive(false);
		MenuController.TournamentsHistoryButton.gameObject.SetActive(false);

		// The required dialog hides the play button, leaving only the update action. The
		// recommended dialog shows it instead.
		PlayAppButton.gameObject.SetActive(false);

		ContentParent.gameObject.SetActive(true);

		MessageText.text = UserManager.Instance.UpdateRequiredText;
	}

	IEnumerator ShowRecommendedUpdateDialog()
	{
		UserManager.Instance.UpdateMessageShowed = true;

		if (UserManager.Instance.ImageUpdateRecommendedUrl != string.Empty)
			yield return StartCoroutine(LoadOneImageFromWEB(UserManager.Instance.ImageUpdateRecommendedUrl, Application.persistentDataPath + "/update.pc"));

		MenuController.SlotsButton.gameObject.SetActive(false);
		MenuController.LeaderboardButton.gameObject.SetActive(false);
		MenuController.TournamentsHistoryButton.gameObject.SetActive(false);

		PlayAppButton.gameObject.SetActive(true);

		ContentParent.gameObject.SetActive(true);

		MessageText.text = UserManager.Instance.UpdateRecommendedText;
	}

	/// <summary>
	/// Downloads an image, saves it as PNG at DestFileName, then shows it by reloading that file.
	/// On a download error it only logs, and the image stays hidden.
	/// </summary>
	IEnumerator LoadOneImageFromWEB(string SourceUrl, string DestFileName)
	{
		string storeFileName = DestFileName;

		Texture2D texture = new Texture2D(2, 2);

		WWW tw = new WWW(SourceUrl);
		yield return tw;

		tw.LoadImageIntoTexture(texture);

		bool hasError = tw.error != null;
		tw.Dispose();
		tw = null;

		if (!hasError)
		{
			byte[] bytes = texture.EncodeToPNG();
			File.WriteAllBytes(storeFileName, bytes);

            LoadImageFromFile(DestFileName);
        }
		else
		{
			Debug.Log("ERROR LOAD FILE " + SourceUrl);
		}

		// Only the download texture is destroyed here. The displayed texture is a separate one
		// built from the saved file.
		Destroy(texture);
	}

	private void LoadImageFromFile(string FileName)
	{
		if (File.Exists(FileName))
		{
			var bytes = File.ReadAllBytes(FileName);

			var texture = new Texture2D(2, 2);

			texture.LoadImage(bytes);

			MessageRawImage.texture = texture;
			MessageRawImage.texture.wrapMode = TextureWrapMode.Repeat;

			MessageRawImage.SetNativeSize();

			MessageRawImage.gameObject.SetActive(true);
		}
	}

	public void UpdateAppButtonPressed()
	{
		Debug.Log("UpdateAppButtonPressed");

		// Quits right after opening the store link.
		Application.OpenURL(UserManager.Instance.SlotUpdateUrl);

		Application.Quit();
    }

	public void PlayAppButtonPressed()
	{
		Debug.Log("PlayAppButtonPressed");

		ContentParent.gameObject.SetActive(false);

		MenuController.SlotsButton.gameObject.SetActive(true);
		MenuController.LeaderboardButton.gameObject.SetActive(true);
		MenuController.TournamentsHistoryButton.gameObject.SetActive(true);
	}
}
