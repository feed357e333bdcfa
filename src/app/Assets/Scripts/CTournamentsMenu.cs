using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CTournamentsMenu : MonoBehaviour
{
    // Audio Source
    private AudioSource m_Audio;

    // Custom settings for UI
    public float ExitTimeout = 1f;

    public int TournamentButtonOffsetY = 80;

    // Current player's UI info
    public Image UserAvatarImage;
    public Text UserNameText;
    public Text UserNameTextBg;
    public TextMeshProUGUI UserCreditsText;

    // Tournmanet info
    public TextMeshProUGUI TournamentDescriptionText;

    public System.Collections.Generic.List<UnityEngine.UI.Toggle> TournamentTypeButtons;
    public System.Collections.Generic.List<UnityEngine.RectTransform> TournamentPages;
    public CTournamentButton TournamentPlayPlankBase;
    private int m_Credits;

    // Audio clips
    public AudioClip SelectMenu;
    public AudioClip ButtonClick;
    public AudioClip BackClose;

    private bool canPlaySound;

    private void Start()
    {
        canPlaySound = false;

        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        m_Audio = GetComponent<AudioSource>();

        // Set players data
        UserNameText.text = UserManager.Instance.GetName();
        UserNameTextBg.text = UserManager.Instance.GetName();
        m_Credits = ObscuredPrefs.GetInt("Credits");
        UserCreditsText.text = m_Credits.ToString();

        if (!UserManager.Instance.IsFBLoggedIn())
        {
            return;
        }

        UserManager.Instance.GetFBAvatar(UserManager.Instance.GetFBId(), (Avatar) =>
        {
            if (Avatar)
            {
                UserAvatarImage.sprite = Avatar;
            }
        }, 210);

        TournamentTypeButtons[0].onValueChanged.AddListener((value) =>
        {
            if (canPlaySound)
            {
                m_Audio.PlayOneShot(SelectMenu);
            }

            OnTournamentButtonClick(0, value);
        });

        TournamentTypeButtons[1].onValueChanged.AddListener((value) =>
        {
            if (canPlaySound)
            {
                m_Audio.PlayOneShot(SelectMenu);
            }

            OnTournamentButtonClick(1, value);
        });
        TournamentTypeButtons[2].onValueChanged.AddListener((value) =>
        {
            if (canPlaySound)
            {
                m_Audio.PlayOneShot(SelectMenu);
            }

            OnTournamentButtonClick(2, value);
        });

        TournamentTypeButtons[3].onValueChanged.AddListener((value) =>
        {
            if (canPlaySound)
            {
                m_Audio.PlayOneShot(SelectMenu);
            }

            OnTournamentButtonClick(3, value);
        });
    }

    public void OnTournamentButtonClick(int _Index, bool _IsActive)
    {
        if (_IsActive)
        {
            SelectTournamentGroupByIndex(_Index);
        }
    }

    public void OnHistoryButtonClick()
    {
        m_Audio.PlayOneShot(ButtonClick);
        SceneManager.LoadScene("TournamentsHistory");
    }

    public void OnExitButtonClick()
    {
        m_Audio.PlayOneShot(BackClose);

        StartCoroutine(DelayAction(ExitTimeout, () =>
        {
            SceneManager.LoadScene("Lobby");
        }));
    }

    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    private void SelectTournamentGroupByIndex(int _Index)
    {
        UserManager.Instance.SetTournamentGroupID(_Index);
    }
}
