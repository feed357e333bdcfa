/*
 * Shows an update prompt when the running app version is below the minimums held on the
 * UserManager singleton. InitUpdateController must run first, because both dialogs hide and
 * restore the menu controller's buttons. CheckVersion hides the panel and starts one of two
 * coroutines. Each coroutine marks the message as shown, may download a banner image to a local
 * file and load it into the raw image, then shows the panel with its text. The required dialog
 * hides the play button; the recommended dialog keeps it, so PlayAppButtonPressed can dismiss the
 * panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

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

	public void CheckVersion()
	{
		// Either dialog sets this flag as soon as it starts, so later calls return here and
		// nothing is shown twice.
		if (UserManager.Instance.UpdateMessageShowed == true)
			return;

		System.Version CurrentVesion = ParseVersion(Application.version);

		System.Version RecommendedMinVersion = ParseVersion(UserManager.Instance.RecommendedMinVersion);

		System.Version RequiredMinVersion = ParseVersion(UserManager.Instance.RequiredMinVersion);

		Debug.Log("CurrentVesion=" + CurrentVesion + " RecommendedMinVersion=" + RecommendedMinVersion + " RequiredMinVersion=" + RequiredMinVersion);

		// Both start hidden; the image appears only once a file has loaded, and the panel only
		// once a dialog coroutine finishes.
		ContentParent.gameObject.SetActive(false);
		MessageRawImage.gameObject.SetActive(false);

		// The required check takes priority: with current 1.2, required 1.5 and recommended 2.0,
		// only the required dialog starts. A null from ParseVersion on either side skips that
		// comparison.
		if (CurrentVesion != null && RequiredMinVersion != null && CurrentVesion < RequiredMinVersion)
			StartCoroutine(ShowRequiredUpdateDialog());

		else if (CurrentVesion != null && RecommendedMinVersion != null && CurrentVesion < RecommendedMinVersion)
			StartCoroutine(ShowRecommendedUpdateDialog());
	}

	// "1.10" is above "1.9", "1.0" is "1.0.0" and a bare "2" is "2.0"; "0" or no version is null
	System.Version ParseVersion(string _Version)
	{
		System.Version Version;
		int Major;

		if (System.Version.TryParse(_Version, out Version))
			return new System.Version(Version.Major, Version.Minor, Mathf.Max(Version.Build, 0), Mathf.Max(Version.Revision, 0));

		return int.TryParse(_Version, out Major) && Major > 0 ? new System.Version(Major, 0, 0, 0) : null;
	}

	IEnumerator ShowRequiredUpdateDialog()
	{
		UserManager.Instance.UpdateMessageShowed = true;

		// The download is awaited before the menu buttons are hidden, so the menu stays usable
		// while it runs.
		if (UserManager.Instance.ImageUpdateRequiredUrl != string.Empty)
			yield return StartCoroutine(LoadOneImageFromWEB(UserManager.Instance.ImageUpdateRequiredUrl, Application.persistentDataPath + "/update.pc"));

		MenuController.SlotsButton.gameObject.SetActive(false);
		MenuController.LeaderboardButton.gameObject.SetActive(false);
		MenuController.TournamentsHistoryButton.gameObject.SetActive(false);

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

	IEnumerator LoadOneImageFromWEB(string SourceUrl, string DestFileName)
	{
		string storeFileName = DestFileName;

		// The 2x2 size is only a starting size; LoadImageIntoTexture resizes the texture to the
		// downloaded image.
		Texture2D texture = new Texture2D(2, 2);

		WWW tw = new WWW(SourceUrl);
		yield return tw;

		tw.LoadImageIntoTexture(texture);

		// The error is read before Dispose, because the request object is released right after.
		bool hasError = tw.error != null;
		tw.Dispose();
		tw = null;

		if (!hasError)
		{
			// The image is re-encoded as PNG, stored in persistent data, and read back from that
			// file to make the displayed texture. Both dialogs use the same file name, so each
			// download overwrites the last.
			byte[] bytes = texture.EncodeToPNG();
			File.WriteAllBytes(storeFileName, bytes);

            LoadImageFromFile(DestFileName);
        }
		else
		{
			Debug.Log("ERROR LOAD FILE " + SourceUrl);
		}

		// Only the download texture is destroyed; the texture on screen is a separate one created
		// in LoadImageFromFile.
		Destroy(texture);
	}

	private void LoadImageFromFile(string FileName)
	{
		// A missing file leaves the image hidden, as CheckVersion left it.
		if (File.Exists(FileName))
		{
			var bytes = File.ReadAllBytes(FileName);

			var texture = new Texture2D(2, 2);

			texture.LoadImage(bytes);

			MessageRawImage.texture = texture;
			MessageRawImage.texture.wrapMode = TextureWrapMode.Repeat;

			// The RawImage takes the texture's pixel size.
			MessageRawImage.SetNativeSize();

			MessageRawImage.gameObject.SetActive(true);
		}
	}

	public void UpdateAppButtonPressed()
	{
		Debug.Log("UpdateAppButtonPressed");

		Application.OpenURL(UserManager.Instance.SlotUpdateUrl);

		// Quitting right after opening SlotUpdateUrl means no further prompt appears in this run.
		Application.Quit();
    }

	public void PlayAppButtonPressed()
	{
		Debug.Log("PlayAppButtonPressed");

		// Restores the three menu buttons that either dialog hid.
		ContentParent.gameObject.SetActive(false);

		MenuController.SlotsButton.gameObject.SetActive(true);
		MenuController.LeaderboardButton.gameObject.SetActive(true);
		MenuController.TournamentsHistoryButton.gameObject.SetActive(true);
	}
}
