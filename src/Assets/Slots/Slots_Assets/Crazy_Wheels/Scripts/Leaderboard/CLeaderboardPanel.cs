/*
 * Shows one leaderboard row. Init fills in place, name, country and formatted score, attaches the
 * panel to a page's content and places it by a vertical offset. LoadPhotoImage is a coroutine that
 * fetches the avatar for the id stored by Init.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

//========================================================================
public class CLeaderboardPanel : MonoBehaviour 
{
    public Text PlaceText;
    public Text NameText;
    public Text Country;
    public Text ScoreText;
    public Image UserAvatarImage;

    [HideInInspector]
    public string FacebookId;

    //------------------------------------------------------------------------
    public void Init(int _Place, string _Id, string _Name, string _Country, 
                     int _Score, int _PositnionOffsetY, RectTransform _ParentPage)
    {
        FacebookId = _Id;

        PlaceText.text = _Place.ToString();
        NameText.text = _Name;
        Country.text = _Country;
        ScoreText.text = UserManager.Instance.FormatCredits(_Score);

        gameObject.GetComponent<Transform>().SetParent(_ParentPage);
        // SetParent keeps the world transform by default, which changes local scale under a scaled
        // parent, so the scale is reset to 1.
        transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        transform.localPosition = new Vector3(0.0f, -(float)_PositnionOffsetY, 0.0f);
    }

    /// <summary>
    /// Must be run with StartCoroutine after Init has set FacebookId. The sprite is replaced only
    /// when the fetch returns a non-null one.
    /// </summary>
    public IEnumerator LoadPhotoImage()
    {
        yield return StartCoroutine(UserManager.Instance.GetFBAvatarCorotiune(FacebookId, 
                                    (Sprite Avatar) =>
                                    {
                                        if (Avatar)
                                        {
                                            UserAvatarImage.sprite = Avatar;
                                        }
                                    }, 
                                    100));
    }
}
