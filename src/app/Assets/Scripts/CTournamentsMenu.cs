/*
 * Builds the tournaments menu: it loads the tournament list from the server, registers each type
 * with UserManager and creates one play plank per tournament, each on its own page. Four toggles
 * switch pages, and the chosen index is kept in UserManager together with the selected
 * tournament's spins and time for the scenes that follow. A running match of a type is handed to
 * its plank so it can be resumed; otherwise the plank gets a fresh match with the tournament's
 * spin count.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CTournamentsMenu : MonoBehaviour
{
    public MenuControllerScript MenuController;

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

    // Tournaments from the server, one a type in the order of TournamentTypeButtons
    private System.Collections.Generic.List<GameServer.Tournament> m_Tournaments;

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

        // Without a Facebook login, the toggles get no listeners and no tournaments load; only the
        // header is filled in.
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

        // Each listener passes its own index, so toggle i selects TournamentPages[i] and
        // m_Tournaments[i].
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

        // SERVER REQUEST
        m_Tournaments = GameServer.TournamentServer.GetTournaments();
        // Cleared first so data from an earlier visit is replaced rather than added to.
        UserManager.Instance.ClearTournamentData();
        for (int i = 0; i < m_Tournaments.Count; i++)
        {
            GameServer.Tournament Data = m_Tournaments[i];
            UserManager.Instance.AddTournamentData(Data.Type, new CTournamentData(Data.Type, Data.Players, Data.PrizePool, Data.Name, Data.Description));

            // The player's running match of this type (RePlay), else a new one
            GameServer.Match Match = GameServer.TournamentServer.GetRunningMatch(Data.Type) ?? new GameServer.Match { SpinLeft = Data.Spins };

            CTournamentButton TournamentButton = Instantiate(TournamentPlayPlankBase);
            // The pool shown is players times entry cost. Tournament i is placed on
            // TournamentPages[i], so there must be at least as many pages as tournaments.
            TournamentButton.Init(this, Match.ID, Data.Type, Data.Bet, true, Match.SpinLeft, Match.TimeLeft, Match.Score, Match.WinSum, Match.IsBonusGameActive,
                Match.BonusIconType, Match.BonusSpinCount, Data.EntryCost, m_Credits,
                Data.Name, Data.Players * Data.EntryCost, 0, TournamentPages[i]);
        }

        // Turning the saved toggle on fires its listener only if the value changes, so the direct
        // call below selects the group even when the toggle was already on.
        TournamentTypeButtons[UserManager.Instance.GetTournamentGroupID()].isOn = true;
        SelectTournamentGroupByIndex(UserManager.Instance.GetTournamentGroupID());
    }

    /// <summary>
    /// Toggles report both being turned on and being turned off; only turning on selects a group.
    /// </summary>
    public void OnTournamentButtonClick(int _Index, bool _IsActive)
    {
        if (_IsActive)
        {
            SelectTournamentGroupByIndex(_Index);
        }
    }

    public void InfoButtonPressed()
    {
        SceneManager.LoadScene("TournamentInfo");
    }

    public void OnHistoryButtonClick()
    {
        m_Audio.PlayOneShot(ButtonClick);
        SceneManager.LoadScene("TournamentsHistory");
    }

    /// <summary>
    /// Plays the back sound, then loads the lobby ExitTimeout seconds later.
    /// </summary>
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

    /// <summary>
    /// The spins and time stored here are read by later scenes, such as the duration on the info
    /// screen.
    /// </summary>
    private void SelectTournamentGroupByIndex(int _Index)
    {
        UserManager.Instance.SetTournamentGroupID(_Index);

        for (int i = 0; i < TournamentPages.Count; i++)
        {
            TournamentPages[i].gameObject.SetActive(i == _Index);
        }

        TournamentDescriptionText.text = m_Tournaments[_Index].Description;
        UserManager.Instance.SetTournamentSpunCount(m_Tournaments[_Index].Spins);
        UserManager.Instance.SetTournamentTime(m_Tournaments[_Index].Time);
    }
}
