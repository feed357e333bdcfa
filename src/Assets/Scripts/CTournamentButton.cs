/*
 * Drives one tournament row in a menu. Init stores the tournament's state, fills the name, entry
 * cost and prize texts, places the row under its page and chooses which buttons show. Update then
 * counts the remaining time down each frame, refreshing the mm:ss text and rechecking the buttons
 * when the time reaches zero. Every click handler first copies this row's data into UserManager's
 * current tournament, then asks the menu to start the slot or show info.
 */
using UnityEngine;
using UnityEngine.UI;

public class CTournamentButton : MonoBehaviour
{
    public CTournamentsMenu TournamentController;

    public Text NameText;
    public Text EntryCostText;
    public Text PrizePoolText;

    public Button PlayButton;
    public Button RePlayButton;

    public Text RePlayTimeText;

    public GameObject GetCreditsButton;

    // tournament data
    private string m_ID;
    private string m_Type;
    private int m_Bet;
    private bool m_IsActive;
    private int m_SpinCount;
    /// <summary>
    /// Above zero means a timed run is under way and can be replayed; zero or below means no timer
    /// is running.
    /// </summary>
    private float m_TimeLeft;    // in seconds!
    private int m_Score;
    private int m_WinSum;
    private bool m_IsBonusGameActive;
    private int m_BonusIconType;
    private int m_BonusSpinCount;

    private int m_EntryCost;
    /// <summary>
    /// A snapshot taken in Init; this class never refreshes it.
    /// </summary>
    private int m_Credits;     //current player's credits

    private RectTransform m_ParentPage;

    public void Init(CTournamentsMenu Delegate, string _ID, string _Type, int _Bet, bool _IsActive, int _SpinCount,
 float _TimeLeft, int _Score, int _WinSum, bool _IsBonusGameActive, int _BonusIconType, int _BonusSpinCount, int _EntryCost, int _Credits,
 string _Name, int _PrizePool, int _PositnionOffsetY, RectTransform _ParentPage)
    {
        TournamentController = Delegate;

        m_ID = _ID;
        m_Type = _Type;
        m_Bet = _Bet;
        m_IsActive = _IsActive;
        m_SpinCount = _SpinCount;
        m_TimeLeft = _TimeLeft;
        m_Score = _Score;
        m_WinSum = _WinSum;
        m_IsBonusGameActive = _IsBonusGameActive;
        m_BonusIconType = _BonusIconType;
        m_BonusSpinCount = _BonusSpinCount;


        m_EntryCost = _EntryCost;
        m_Credits = _Credits;

        NameText.text         = _Name;
        EntryCostText.text    = UserManager.Instance.FormatCredits(_EntryCost);
        PrizePoolText.text    = UserManager.Instance.FormatCredits(_PrizePool);

        gameObject.GetComponent<Transform>().SetParent(_ParentPage);
        transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        transform.localPosition = new Vector3(0.0f, -_PositnionOffsetY, 0.0f);

        UpdateButtonState();
    }

    /// <summary>
    /// Once m_TimeLeft is zero or below, the frame updates stop. For example, 0.3 s left with a 0.5
    /// s frame gives -0.2, which skips the text refresh but reruns UpdateButtonState.
    /// </summary>
    private void Update()
    {
        if (m_TimeLeft <= 0)
            return;

        m_TimeLeft -= Time.deltaTime;

        if (m_TimeLeft >= 0)
        {
            UpdateTimeText();
        }

        if (m_TimeLeft <= 0)
        {
            // update active buton state (time is over)
            UpdateButtonState();
        }
    }

    public void OnPlayButtonClick()
    {
        TournamentController.MenuController.PlaySoundButtonClick();

        SetCurrentTournament();

        TournamentController.MenuController.RunSlotInTournament();
    }

    public void OnRePlayButtonClick()
    {
        TournamentController.MenuController.PlaySoundButtonClick();

        SetCurrentTournament();

        TournamentController.MenuController.RunSlotInTournament();
    }
    
    /// <summary>
    /// An inactive tournament shows only a disabled Play button and leaves the other buttons as
    /// they are. An active one shows one choice: Replay with its timer while time is left,
    /// otherwise Play if credits cover the entry cost, otherwise Get Credits. For example, 100
    /// credits against a 200 cost with no timer shows Get Credits.
    /// </summary>
    private void UpdateButtonState()
    {
        if (!m_IsActive)
        {
            PlayButton.gameObject.SetActive(true);
            PlayButton.interactable = false;
            return;
        }

        bool timerIsStarted = m_TimeLeft > 0;
        bool hasEnoughMoney = m_Credits >= m_EntryCost;

        if (timerIsStarted)
        {
            UpdateTimeText();
        }

        RePlayButton.gameObject.SetActive(timerIsStarted);
        RePlayTimeText.gameObject.SetActive(timerIsStarted);

        PlayButton.gameObject.SetActive( hasEnoughMoney && !timerIsStarted);

        GetCreditsButton.gameObject.SetActive( !hasEnoughMoney && !timerIsStarted);
    }


    private void UpdateTimeText()
    {
        if (m_TimeLeft <= 0)
        {
            RePlayTimeText.text = "00:00"; // tournament time is over
            return;
        }
        
        // Shows whole minutes and remaining seconds, so 125.7 s reads 02:05.
        string minutes = Mathf.Floor(m_TimeLeft / 60).ToString("00");
        string seconds = Mathf.Floor(m_TimeLeft % 60).ToString("00");

        RePlayTimeText.text = minutes + ":" + seconds;
    }

    /// <summary>
    /// A running timer resumes the stored run, with the time rounded up (12.2 s becomes 13).
    /// Otherwise a fresh run starts with a null id, spin count and time from UserManager, zero
    /// score and win, no bonus, and bonus icon type -1.
    /// </summary>
    private void SetCurrentTournament()
    {
        bool isActive = m_TimeLeft > 0;
        CCurrentTournamentData TournamentData = new CCurrentTournamentData(
            isActive ? m_ID : null,
            this.m_Type,
            this.m_Bet,
            isActive ? m_SpinCount : UserManager.Instance.GetTournamentSpunCount(),
            isActive ? (int)(Mathf.CeilToInt(m_TimeLeft)) : UserManager.Instance.GetTournamentTime(),
            isActive ? this.m_Score : 0,
            isActive ? this.m_WinSum : 0,
            isActive ? m_IsBonusGameActive : false,
            isActive ? m_BonusIconType : -1,
            isActive ? m_BonusSpinCount : 0
            );
        UserManager.Instance.SetCurrentTournament(TournamentData);

        UserManager.Instance.SetCurrentTournamentType(this.m_Type);
        UserManager.Instance.SetCurrentTournamentEntryCost(this.m_EntryCost);
        UserManager.Instance.SetCurrentTournamentBet(this.m_Bet);
    }

    public void InfoButtonPressed()
    {
        TournamentController.MenuController.PlaySoundButtonClick();
        SetCurrentTournament();
        TournamentController.InfoButtonPressed();
    }
}
