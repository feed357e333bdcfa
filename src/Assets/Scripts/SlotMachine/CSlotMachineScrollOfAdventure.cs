/*
 * Drives a slot machine scene: it loads saved or tournament state, spins the active reel set,
 * evaluates pay-line, wild and scatter wins once every symbol has stopped, then runs the win
 * presentation and moves on to the bonus game, the risk game, auto spin or game over. Reels report
 * back through OnSymbolFinished for each landed visible symbol and OnSymbolStopped as a countdown
 * of m_SpinedSymbolsCount; the last stop schedules CheckPayLines, which fills m_WonLines and
 * m_WinSum. Update then steps through m_WonLines via HideWonEffect, whose final branch decides
 * what happens next. Timed steps are chained with the DelayAction coroutine, so much of the flow
 * runs on delays rather than in sequence. Credits, bet, lines, win and bonus state go through
 * SavePlayerStates, which writes either to ObscuredPrefs and UserManager or, in tournament mode,
 * to the tournament game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineScrollOfAdventure : CSlotMachineBase
{
    /// <summary>
    /// Reading direction: LeftToRight reads each pay line from its first cell and starts reels in
    /// index order; any other value reads from the last cell and starts reels from the highest
    /// index.
    /// </summary>
    public ECheckPayLinesType CheckType;
    public int DefaultBetIndex = 0;
    /// <summary>
    /// Two parallel reel sets, one per mode; SetCurrentReel points m_Reels at one of them and hides
    /// the symbols of the other.
    /// </summary>
    public CReelScrollOfAdventure[] BaseReel;
    public CReelScrollOfAdventure[] BonusReel;
    public CPayLine PayLineBase;
    public CPayLineConfig PayLinesConfig;
    /// <summary>
    /// World size of one grid cell, used by CoordToPos and by the label offset step.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.42f, 1.28f);
    /// <summary>
    /// Divides the cell height into the spacing between stacked pay-line labels; with a height of
    /// 1.28 and 5, each step is 0.256.
    /// </summary>
    public static int LabelOnSymbol = 5;

    [Header("Speed Game Setting")]
    public int DefaultCredits = 1000;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;
    /// <summary>
    /// Start replaces RandMin and RandMax with UserManager values; they bound the random offset
    /// given to each reel, and Unity's integer Random.Range excludes the upper bound, so the
    /// defaults give -5 to 4.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;
    /// <summary>
    /// Percent chance in a bonus spin that the random offset is kept as drawn; otherwise the reel
    /// supplies an offset without a scatter. With 2, only draws 0 and 1 out of 0..99 keep it.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;
    public float ReelDelayTime = 0.4f;
    /// <summary>
    /// Line wins with at least this many symbols use the extra effect, the longer time and the long
    /// clip.
    /// </summary>
    private int ExtraWonEffectIconCount = 5;
    /// <summary>
    /// Minimum seconds between accepted clicks, enforced by IsButtonClickEnabled.
    /// </summary>
    private float ButtonDisabledTime = 0.3f;
    /// <summary>
    /// Seconds after a manual base-game spin starts before StopSpinButton appears.
    /// </summary>
    public float ShowStopSpinButtonTimeOut = 1.6f; 
    public float AutoSpinTimeout = 0.5f;

    [Header("Bonus Setting")]
    public int BonusSpinCount = 10;
    /// <summary>
    /// Step between successive symbol conversions in CheckBonusGameIcon.
    /// </summary>
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    /// <summary>
    /// Display time per won line on every pass through m_WonLines after the first.
    /// </summary>
    private float WonEffectShowSecondTime = 1f;
    private float WonEffectTime = 2f;
    private float ExtraWonEffectTime = 4f;
    private float ScatterEffectTime = 6f;

    [Header("UI")]
    public CMenuInfo m_MenuInfo;
    public Image BaseUIPanelImage;
    public TextMeshProUGUI LinesText;
    public TextMeshProUGUI CreditsText;
    public TextMeshProUGUI BetText;
    public TextMeshProUGUI BetLineText;
    public TextMeshProUGUI WinText;
    public Button InfoButton;
    public Button AutoButton;
    public Button StopAutoButton;
    public Button RiskButton;
    public Button CloseRiskButton;
    public Button DecBetLineButton;
    public Button IncBetLineButton;
    public Button DecLinesButton;
    public Button IncLinesButton;
    public Button TakeButton;
    public Button SpinButton;
    public Button StopSpinButton;
    /// <summary>
    /// True while m_WonLines is shown for the first time after an evaluation; the first pass uses
    /// each line's own show time and ends by starting the Take/Risk blink.
    /// </summary>
    private bool m_IsWonEffectShowFirstTime = true;
    public Sprite TakeButtonEnabledSprite;
    public Sprite TakeButtonDisabledSprite;
    public Sprite RiskButtonEnabledSprite;
    public Sprite RiskButtonDisabledSprite;

    [Header("Sound Files")]
    public AudioClip ReelSpin;
    public AudioClip ReelSpinBonus;
    public AudioClip ReelStop;
    public AudioClip AutoStart;
    public AudioClip AutoStop;
    public AudioClip BackClose;
    public AudioClip Bet;
    public AudioClip InfoClose;
    public AudioClip InfoNext;
    public AudioClip Lines;
    public AudioClip TakeWon;
    public GameObject ButtonsAudio;
    public List<AudioClip> Scatters;
    public List<AudioClip> IconsWonShort;
    public List<AudioClip> IconsWonLong;
    [HideInInspector] public AudioSource m_ButtonsAudio;
    public AudioClip IconsWonScatter;
    public AudioClip IconsWonBonus;
    public AudioClip IconsSetBonus;
    public AudioClip RiskWon;
    public AudioClip RiskLost;
    public AudioClip WaitingTakeWon;
    /// <summary>
    /// Length of one Take/Risk blink cycle, which is split into four equal steps.
    /// </summary>
    private float PlayWaitingEffectTime = 2f;

    /// <summary>
    /// Per-line bet values indexed by m_BetLineIndex; tournaments ignore it and use
    /// m_TournamentBet.
    /// </summary>
    public int[] BetLineConfig;
    public CBonusGameScrollOfAdventure m_BonusGame;
    public CRiskGameScrollOfAdventure m_RiskGame;
    public GameObject BonusBackgroundGroup;
    public CAdsSystem m_AdsSystem;

    private CReelScrollOfAdventure[] m_Reels;
    private CReelScrollOfAdventure[] m_Reels_Base;
    private CReelScrollOfAdventure[] m_Reels_Bonus;
    private CPayLine[] m_PayLines;
    /// <summary>
    /// Grid [reel, row] of symbols that landed in visible rows, filled by OnSymbolFinished; entries
    /// stay null until a spin lands, which is why some loops skip nulls.
    /// </summary>
    private CSymbolScrollOfAdventure[,] m_Symbols;
    /// <summary>
    /// Symbols still moving in the current spin: set to the sum of the reels' StartSpin results and
    /// counted down by OnSymbolStopped; nonzero means a spin is running.
    /// </summary>
    private int m_SpinedSymbolsCount;
    /// <summary>
    /// Per-reel count of visible rows that have landed; a reel counts as finished when it reaches
    /// SymbolsCount.
    /// </summary>
    private int[] m_SpinedReels;

    /// <summary>
    /// Per-row counters of labels already placed; the label offset methods advance them to fan
    /// labels out above and below the row centre.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;
    private int[] m_RightLabelPositionYOffsets;
    /// <summary>
    /// Wins of the last evaluation in display order, with the scatter win appended last;
    /// m_WonLinesIndex is the one currently shown.
    /// </summary>
    private List<CWonLineScrollOfAdventure> m_WonLines;
    private int m_WonLinesIndex;
    private bool m_IsWonEffectEnabled;
    /// <summary>
    /// m_WinSum is the uncollected win; it moves into m_Credits only through TakeWin, or in Init
    /// when state is restored outside a bonus.
    /// </summary>
    ObscuredInt m_Credits = 0;
    ObscuredInt m_BetLineIndex = 0;
    ObscuredInt m_ActivePayLinesCount = 0;
    ObscuredInt m_WinSum = 0;
    public ObscuredBool m_IsTournamentActive = false;
    /// <summary>
    /// Counts up in Update until it reaches ButtonDisabledTime; an accepted click resets it to
    /// zero.
    /// </summary>
    private float m_ButtonDisabledTimeout = 0f;
    /// <summary>
    /// Elapsed time of the won line on show; once it passes m_EffectTimeout, Update calls
    /// HideWonEffect.
    /// </summary>
    private float m_WonEffectTime;
    private float m_EffectTimeout;

    /// <summary>
    /// Set at the start of a manual spin; Update then counts m_ShowStopSpinButtonTime and shows
    /// StopSpinButton after ShowStopSpinButtonTimeOut.
    /// </summary>
    private bool m_CanShowStopSpinButton;
    private float m_ShowStopSpinButtonTime;
    private bool m_IsAutoSpin;
    private ObscuredBool m_IsBonusGameActive = false;
    /// <summary>
    /// Set when a bonus game ends and cleared by the next paid spin or by TryShowVideoAds, which
    /// shows one video for it.
    /// </summary>
    private bool m_WasBonusGamePlaing = false;
    /// <summary>
    /// Greyscale mode greys and darkens the symbol grid around wins; any other value skips those
    /// passes on symbols.
    /// </summary>
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;
    private bool m_IsRiskGameActive = false;
    /// <summary>
    /// ST_WILD symbols landed so far in the current spin; wild symbols also serve as scatters.
    /// </summary>
    private int m_ScatterCount;
    /// <summary>
    /// Symbol type chosen for the bonus game, stored as an int so it can be saved; -1 means none.
    /// </summary>
    private ObscuredInt m_BonusIconType = -1;
    private ObscuredInt m_BonusSpinCount = 0;
    /// <summary>
    /// Allows the scatter-tease spin extension once per spin; it is cleared after use or by
    /// StopSpin.
    /// </summary>
    private bool m_CanContinueSpin;
    /// <summary>
    /// Drives the repeating Take/Risk blink; m_WaitingCoroutine holds the pending reschedule so it
    /// can be stopped.
    /// </summary>
    private bool m_IsWaitingEnabled;
    private Coroutine m_WaitingCoroutine;
    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;
    /// <summary>
    /// Per-line bet used in tournaments, replaced from the tournament data on load.
    /// </summary>
    private int m_TournamentBet = 10; 
    public CTournamentGame m_TournamentGame;
    [Header("Cheat options")]
    public float ExitTimeout = 1f;
    public GameObject DebugPanel;
    
    // Start is called before the first frame update
    void Start()
    {
        // Banners are requested before any scene setup.
        if( m_AdsSystem != null )
        {
            m_AdsSystem.ShowBanners();
        }
        
        // The low frame rate set here lasts only until Init raises it to 40 with vSync on.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;
        // All four cameras get the same DisplayAspect so icons, lines and UI line up.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        // Spin randomness comes from user data and overrides the inspector values before any reel
        // is moved.
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // The crypto key has to be set before LoadPlayerStates reads ObscuredPrefs, or saved
        // values would be read with the wrong key.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
        LoadPlayerStates();
        Init();
    }

    private void Init()
    {
        // Pay lines must exist before SetBaseGameControlsVisible hides them, and reels must exist
        // before the restored bonus state resumes a spin.
        InitPayLines();
        InitReels();
        InitSymbols();

        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);
        m_MenuInfo.Init(this);
        
        SetBaseGameControlsVisible(!(bool)m_IsTournamentActive);
        // A bonus saved with spins left resumes at once with an automatic spin; a bonus saved with
        // no spins left is dropped and the base reels are shown.
        if ((bool)m_IsBonusGameActive)
        {
            if (m_BonusSpinCount > 0)
            {
                m_BonusGame.LoadGame();
                StartSpin();
            }
            else
            {
                m_IsBonusGameActive = false;
                SetCurrentReel(false);
            }
        }

        if( (bool)m_IsTournamentActive )
        {
            m_TournamentGame.StartGame();
        }

        // A win left uncollected outside a bonus is paid into credits on startup, and in
        // tournaments it is added to the score.
        if (!(bool)m_IsBonusGameActive && m_WinSum > 0)
        {
            m_Credits += m_WinSum;
            AddTournamentsScore(m_WinSum);
            m_WinSum = 0;
        }
        
        WinText.text = m_WinSum.ToString();
        CreditsText.text = m_Credits.ToString();
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        BetLineText.text = GetBet().ToString();
        UpdateBetLineControls();

        m_WonLines = new List<CWonLineScrollOfAdventure>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;

        // Raises the frame rate again now that setup is done.
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    
    // Update is called once per frame
    void Update()
    {
        // Counts up only until the debounce limit, so the value stays near ButtonDisabledTime
        // while no button is pressed.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime) m_ButtonDisabledTimeout += Time.deltaTime;

        if (m_CanShowStopSpinButton)
        {
            // After ShowStopSpinButtonTimeOut seconds the stop button is shown once and the timer
            // is disabled.
            m_ShowStopSpinButtonTime += Time.deltaTime;
            if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
            {
                StopSpinButton.gameObject.SetActive(true);
                m_ShowStopSpinButtonTime = 0;
                m_CanShowStopSpinButton = false;
            }
        }
        
        // Everything below runs only during the win presentation; once the current line's time
        // passes m_EffectTimeout, HideWonEffect moves to the next line.
        if (!m_IsWonEffectEnabled) return;
        
        m_WonEffectTime += Time.deltaTime;
        if (m_WonEffectTime > m_EffectTimeout) HideWonEffect();
    }
    
    /// <summary>
    /// Charges or counts the spin depending on the mode, resets the per-spin state and starts every
    /// reel of m_Reels with staggered delays; results return through OnSymbolFinished and
    /// OnSymbolStopped.
    /// </summary>
    public void StartSpin()
    {
        m_ScatterCount = 0;
        m_CanContinueSpin = true;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // Only base-game spins cost credits: bet times active lines, so a bet of 2 on 10 lines
        // takes 20. Bonus spins use up the bonus count, and tournament spins are handled by the
        // tournament game.
        if ((bool)m_IsBonusGameActive)
        {
            m_BonusSpinCount--;
            m_BonusGame.SetSpinCountText(m_BonusSpinCount);
        }
        else if((bool)m_IsTournamentActive)
        {
            m_TournamentGame.Spin();
        }
        else
        {
            m_Credits = (ObscuredInt)(m_Credits - GetBet() * m_ActivePayLinesCount);
            CreditsText.text = m_Credits.ToString();
            m_WasBonusGamePlaing = false;
        }

        SpinButton.interactable = false;

        // The delayed stop button is offered only for manual base-game spins.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;
        int ReelsCount = m_Reels.Length;
        for (int i = 0; i < ReelsCount; i++)
        {
            // Reels start in reading order: with RightToLeft and 5 reels, loop step 0 starts reel
            // 4.
            int ReelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? i : ReelsCount - 1 - i;
            int spinOffsetIndex = UnityEngine.Random.Range(RandMin, RandMax);
            // In a bonus spin, a draw of ChanceGetScatterInBonusGame or more out of 0..99 replaces
            // the offset with one that lands no scatter.
            if (m_IsBonusGameActive && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            {
                spinOffsetIndex = m_Reels[ReelIndex].GetSpinOffsetWithoutScatter(spinOffsetIndex);
            }
            // The delay uses the loop position, not the reel index; with 0.4 the reels start at 0,
            // 0.4, 0.8 seconds and so on, in reading order.
            m_SpinedSymbolsCount += m_Reels[ReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, spinOffsetIndex);
            m_SpinedReels[i] = 0;
        }

        UpdateBetLineControls();
        // The deducted credits are saved before the reels land.
        SavePlayerStates();

        // Bonus spins play no spin sound here.
        if (!m_IsBonusGameActive) m_Audio.PlayOneShot(ReelSpin);
    }

    /// <summary>
    /// Ends the spin early: silences audio, removes the stop button, blocks the scatter extension
    /// and tells each active reel to stop; the landed symbols still come back through the usual
    /// callbacks.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();
        
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        
        m_CanContinueSpin = false;
        foreach (CReelScrollOfAdventure Reel in m_Reels) Reel.StopSpin();
    }

    public float GetSpinSpeed()
    {
        return SpinSpeed;
    }

    public Vector2 GetCellSize()
    {
        return CellSize;
    }

    public int GetReelsCount()
    {
        return ReelsCount;
    }

    public int GetWinSum()
    {
        return m_WinSum;
    }

    public int GetBet()
    {
        return GetBetByIndex(m_BetLineIndex);
    }

    /// <summary>
    /// In tournaments every index gives the fixed m_TournamentBet, so the index has no effect
    /// there.
    /// </summary>
    public int GetBetByIndex(int BetIndex)
    {
        return m_IsTournamentActive ? m_TournamentBet : BetLineConfig[ BetIndex ];
    }

    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    /// <summary>
    /// Stored through int so the enum can be wrapped and saved; ST_INVALID clears the choice when a
    /// bonus ends.
    /// </summary>
    public void SetBonusIconType(ESymbolTypeScrollOfAdventure _BonusType)
    {
        m_BonusIconType = (ObscuredInt)(int)_BonusType;
    }
    
    public ESymbolTypeScrollOfAdventure GetBonusIconType()
    {
        return (ESymbolTypeScrollOfAdventure)(int)m_BonusIconType;
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }
    
    /// <summary>
    /// Both reel sets are initialised and shifted by a random offset so the first grid differs
    /// between runs. This must run after LoadPlayerStates, because SetCurrentReel reads the
    /// restored bonus flag.
    /// </summary>
    private void InitReels()
    {   
        m_Reels_Base = new CReelScrollOfAdventure[ReelsCount];
        m_Reels_Bonus = new CReelScrollOfAdventure[ReelsCount];
        m_SpinedReels = new int[ReelsCount];

        for (int i = 0; i < ReelsCount; i++)
        {
            CReelScrollOfAdventure Reel = BaseReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(this.transform);
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels_Base[i] = Reel;
        }
        
        for (int i = 0; i < ReelsCount; i++)
        {
            CReelScrollOfAdventure Reel = BonusReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(this.transform);
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels_Bonus[i] = Reel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }
    
    /// <summary>
    /// Only the set assigned to m_Reels is spun, stopped and extended; the other set stays in place
    /// with its symbols hidden.
    /// </summary>
    public void SetCurrentReel(bool IsBonusGameActive)
    {
            if (IsBonusGameActive == false)
            {
                Debug.Log("SET BASE REELS");
                m_Reels = m_Reels_Base;
                SetVisibleStatusReel(m_Reels_Base, true);
                SetVisibleStatusReel(m_Reels_Bonus, false);
            }
            else
            {
                Debug.Log("SET BONUS REELS");
                m_Reels = m_Reels_Bonus;
                SetVisibleStatusReel(m_Reels_Base, false);
                SetVisibleStatusReel(m_Reels_Bonus, true);
            }
        }

        /// <summary>
        /// Shows or hides every symbol object of each reel in the list.
        /// </summary>
        void SetVisibleStatusReel(CReelScrollOfAdventure[] ReelList, bool IsVisible)
        {
            foreach (CReelScrollOfAdventure Reel in ReelList)
            {
                foreach (CSymbolScrollOfAdventure Symbol in Reel.m_Symbols)
                {
                    Symbol.gameObject.SetActive(IsVisible);
                }
            }
        }

    /// <summary>
    /// Resets the label counters for each row and creates one CPayLine per configured line; the
    /// first m_ActivePayLinesCount of them are the active lines.
    /// </summary>
    private void InitPayLines()
    {
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];

        for (int i = 0; i < SymbolsCount; i++)
        {
            m_LeftLabelPositionYOffsets[i] = 0;
            m_RightLabelPositionYOffsets[i] = 0;
        }

        int PayLinesCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[PayLinesCount];

        for (int i = 0; i < PayLinesCount; i++)
        {
            // A line's array index is both its config index and its activation order.
            CPayLine PayLine = Instantiate(PayLineBase);
            PayLine.Init(this, i, PayLinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
            PayLine.GetComponent<Transform>().SetParent(this.transform);
            m_PayLines[i] = PayLine;
        }
    }

    /// <summary>
    /// Builds a pay line through the given scatter cells with the scatter colour; it is created
    /// anew for each scatter win and is not stored in m_PayLines.
    /// </summary>
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine ScatterPayLine = Instantiate(PayLineBase);
        ScatterPayLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
        ScatterPayLine.GetComponent<Transform>().SetParent(this.transform);
        return ScatterPayLine;
    }

    /// <summary>
    /// The grid is only allocated here; it fills as symbols land.
    /// </summary>
    private void InitSymbols()
    {
        m_Symbols = new CSymbolScrollOfAdventure[ReelsCount, SymbolsCount];
    }

    /// <summary>
    /// Called by a reel each time one of its symbols lands. When a reel's last visible symbol
    /// lands, this picks the stop sound, and from the second scatter on it can stretch the spin of
    /// the later reels once.
    /// </summary>
    public void OnSymbolFinished (int _ReelIndex, int _SymbolIndex, CSymbolScrollOfAdventure _Symbol)
    {
        // Symbols landing outside the visible rows are ignored and do not count toward finishing a
        // reel.
        if ( (_SymbolIndex < 0) || (_SymbolIndex >= SymbolsCount) ) return;

        m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
        m_SpinedReels[_ReelIndex]++;

        if (_Symbol.GetSymbolType() == ESymbolTypeScrollOfAdventure.ST_WILD)
        {
            m_ScatterCount++;
        }

        int ReelsCount = m_Reels.Length;
        // The rest runs once per reel, when all its visible rows have landed.
        if (m_SpinedReels[_ReelIndex] != SymbolsCount) return;

        bool HasScatter = false;
        for (int i = 0; i < SymbolsCount; i++)
        {
            if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeScrollOfAdventure.ST_WILD)
            {
                HasScatter = true;
                break;
            }
        }

        // A scatter sound plays only if this reel shows a wild and the wilds so far plus the reels
        // still to come could reach 3: with 5 reels, 1 wild on reel 1 gives 1+3=4.
        bool Condition = HasScatter && (m_ScatterCount + ReelsCount - _ReelIndex - 1 >= 3);
        // The clip index is the scatter count minus one, so Scatters needs as many clips as
        // scatters that can land.
        AudioClip StopClip = (Condition) ? Scatters[m_ScatterCount - 1] : ReelStop;
        m_Audio.PlayOneShot(StopClip);

        // With two or more scatters before the last reel, the remaining reels keep spinning
        // longer; this runs once per spin because m_CanContinueSpin is then cleared.
        if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < ReelsCount - 1)
        {
            // Switches to the bonus spin sound once the scatter stop clip has played.
            StartCoroutine(DelayAction(StopClip.length, delegate ()
            {
                m_Audio.Stop();
                m_Audio.PlayOneShot(ReelSpinBonus);
            }));

            float _SpinTime = ScatterSpinTime;
            // Later reels get growing extra times; with 1.5 the next reels get 1.5, 2.25, 3.0 and
            // so on.
            for (int i = _ReelIndex; i < ReelsCount - 1; i++)
            {
                m_Reels[i + 1].СontinueSpin(_SpinTime, ScatterSpinSpeed);
                _SpinTime += ScatterSpinTime / 2;
            }

            m_CanContinueSpin = false;
        }
    }

    /// <summary>
    /// Counts down the symbols still moving; the last stop waits for the stop clip and then
    /// evaluates the grid.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolScrollOfAdventure _Symbol)
    {
        m_SpinedSymbolsCount--;
        if ( m_SpinedSymbolsCount > 0 ) return;

        m_Audio.Stop();
        StartCoroutine(DelayAction(ReelStop.length, delegate ()
        {
            CheckPayLines();
            StopSpinButton.gameObject.SetActive(false);
            m_CanShowStopSpinButton = false;
        }));
    }

    /// <summary>
    /// Callback for when the bonus panel closes. If the bonus has finished, it marks the bonus as
    /// played for the ad and starts the Take/Risk blink. If a bonus was already running, it plays
    /// the bonus-symbol expansion and then spins. Otherwise the bonus has just been entered and it
    /// spins at once.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        bool IsPrevBonusState = _IsBonusGameActive;
        // The bonus stays active unless the panel reports it finished, and this is saved right
        // away.
        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        // Auto spin is turned off on every exit from the bonus panel.
        m_IsAutoSpin = false;

        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeScrollOfAdventure.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else if (IsPrevBonusState)
        {
            float _DeltaTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(_DeltaTime, delegate ()
            {
                StartSpin();
            }));
        }
        else
        {
            StartSpin();
        }
    }

    /// <summary>
    /// Take and Risk are locked while a card is being chosen.
    /// </summary>
    public void OnRiskGameCardSelected()
    {
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    /// <summary>
    /// Applies the risk outcome to the pending win: lost sets it to 0, a dead heat keeps it, and a
    /// win doubles it, so 40 becomes 80.
    /// </summary>
    public void OnRiskGameFinished(ERiskResult _Result)
    {
        RiskButton.interactable = true;
        // After a loss only the close button is left; Take is disabled and Risk is hidden.
        if (_Result == ERiskResult.RR_Lost)
        {
        	TakeButton.interactable = false;
            RiskButton.gameObject.SetActive(false);
            CloseRiskButton.gameObject.SetActive(true);

            m_WinSum = 0; 
            WinText.text = m_WinSum.ToString();
            SetTournamentsWin(m_WinSum);
            SavePlayerStates();
            m_Audio.PlayOneShot(RiskLost);
            return;
        }

        TakeButton.interactable = true;
        PlayWaitingTakeWon();
        // A dead heat leaves the win and Take/Risk usable without changing anything.
        if (_Result == ERiskResult.RR_DeadHeat)
        {
            return;
        }

        m_WinSum = (ObscuredInt)(m_WinSum * 2);
        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);
        SavePlayerStates();
        m_Audio.PlayOneShot(RiskWon);
    }

    /// <summary>
    /// After the risk panel closes, the bet and lines are brought within affordable limits, or the
    /// game ends.
    /// </summary>
    public void OnRiskGameHided()
    {
        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// The scene change waits ExitTimeout seconds after the close sound starts; ads are shut down
    /// before loading.
    /// </summary>
    public override void ExitToLobby()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate ()
        {
            if(m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown();
            }
            SceneManager.LoadScene("Lobby");
        }));
    }
    public override void ExitToFreeCredits()
    {   
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate ()
        {
            if( m_AdsSystem != null )
            {
                m_AdsSystem.Shutdown();
            }
            // The free-credits scene is told which slot scene to return to.
            UserManager.Instance.SetPreviorsScene("Slot1");
            SceneManager.LoadScene("FreeCredits");
        }));
    }

    public override void ExitToTournaments()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate ()
        {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown();
            }
            SceneManager.LoadScene("TournamentsMenu");
        }));
    }

    /// <summary>
    /// The setters ignore steps outside the valid range, so these can be called at the limits.
    /// </summary>
    public void IncActivePayLines()
    {
        SetActivePayLinesCount(m_ActivePayLinesCount + 1);
    }

    public void DecActivePayLines()
    {
        SetActivePayLinesCount(m_ActivePayLinesCount - 1);
    }

    public void IncBetLine()
    {
        SetBetLineIndex(m_BetLineIndex + 1);
    }

    public void DecBetLine()
    {
        SetBetLineIndex(m_BetLineIndex - 1);
    }

    /// <summary>
    /// Debug shortcut: forces a bonus with a single spin through the same panel path a scatter win
    /// uses.
    /// </summary>
    public void OnCheatBonusButtonClick()
    {
        m_BonusSpinCount = 1;
        m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
        if(m_IsTournamentActive && !m_IsBonusGameActive)
        {
            m_TournamentGame.SetUIVisible(false, true);
        }
        m_IsBonusGameActive = true;
    }
    
    public void OnCheatSwitchEffectButtonClick()
    {
        DebugPanel.SetActive(!DebugPanel.activeSelf);
    }

    /// <summary>
    /// Stops the win presentation before showing the info menu, then syncs the pay table with the
    /// current bet and lines.
    /// </summary>
    public void OnInfoButtonClick()
    {
        if (!IsButtonClickEnabled()) return;

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_MenuInfo.ShowInfoMenu();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(InfoClose);
    }

    /// <summary>
    /// Only sets the flag and swaps the buttons; the next spin is chained at the end of each
    /// evaluation or presentation while the flag is set.
    /// </summary>
    public void OnAutoButtonClick()
    {
        if (!IsButtonClickEnabled()) return;

        m_IsAutoSpin = true;

        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(true);
        SpinButton.interactable = false;

        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_ButtonsAudio.PlayOneShot(AutoStart);
    }

    public void OnStopAutoButtonClick()
    {
        if (!IsButtonClickEnabled()) return;

        m_IsAutoSpin = false;

        // If the win presentation is still running, the manual Take/Risk choice is offered at
        // once; otherwise the Auto button comes back.
        if (m_IsWonEffectEnabled)
        {
            AutoButton.gameObject.SetActive(false);
            TakeButton.gameObject.SetActive(true);
            RiskButton.gameObject.SetActive(true);
            SpinButton.interactable = true;
        }
        else
        {
            AutoButton.gameObject.SetActive(true);
        }

        StopAutoButton.gameObject.SetActive(false);
        m_ButtonsAudio.PlayOneShot(AutoStop);
    }

    public void OnTakeButtonClick()
    {
        if (!IsButtonClickEnabled()) return;

        // Taking during a risk game closes the risk panel first, so the win taken is the one left
        // by the risk game.
        if (m_IsRiskGameActive) OnCloseRiskButtonClick();
        StopWaitingEfect();
        TakeButton.gameObject.SetActive(false);
        RiskButton.gameObject.SetActive(false);
        TakeWin();
        TryShowVideoAds();
    }

    /// <summary>
    /// Risk does not use the debounce check; it stops the blink and the presentation and hands over
    /// to the risk panel.
    /// </summary>
    public void OnRiskButtonClick()
    {
        m_IsRiskGameActive = true;
        StopWaitingEfect();
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        RiskButton.interactable = false;
        m_RiskGame.ShowPanel();
    }

    /// <summary>
    /// Closes the risk game and hides Take and Risk, but leaves their interactable state ready for
    /// the next win.
    /// </summary>
    public void OnCloseRiskButtonClick()
    {
        m_ButtonsAudio.PlayOneShot(InfoClose);
        m_IsRiskGameActive = false;
        m_RiskGame.HidePanel();

        RiskButton.gameObject.SetActive(false);
        RiskButton.interactable = true;

        CloseRiskButton.gameObject.SetActive(false);

        TakeButton.gameObject.SetActive(false);
        TakeButton.interactable = true;
        TryShowVideoAds();
    }

    /// <summary>
    /// Moves the pending win into credits, then checks that play can continue; with a win of 0 only
    /// those checks run.
    /// </summary>
    private void TakeWin()
    {
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_Credits += m_WinSum;
        // Display, score, reset and save run only for a positive win with positive credits.
        if (m_WinSum > 0 && m_Credits > 0)
        {
            m_Audio.PlayOneShot(TakeWon);
            CreditsText.text = m_Credits.ToString();
            AddTournamentsScore(m_WinSum);
            m_WinSum = 0;
            WinText.text = m_WinSum.ToString();
            SetTournamentsWin(m_WinSum);
            SavePlayerStates();
        }

        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// Outside tournaments, fits the bet and lines to credits plus the pending win, lowering the
    /// bet first and then the lines. Example with bets [1,2,5,10], index 3, 10 lines and 30
    /// credits: 100 and 50 are too high, 20 fits, so the index becomes 1 with 10 lines. It returns
    /// false and calls GameOver if even one line is unaffordable.
    /// </summary>
    private bool CheckCredits()
    {
        if ( !(bool)m_IsTournamentActive )
        {
            bool IsMinimalBet = false;
            int TotalCredits = m_Credits + m_WinSum;

            for (int i = m_BetLineIndex; i >= 0; i--)
            {
                // Index 0 is always accepted, so the line step below is what decides game over.
                if (GetBetByIndex(i) * m_ActivePayLinesCount <= TotalCredits || i == 0)
                {
                    m_BetLineIndex = i;
                    break;
                }
            }

            for (int i = m_ActivePayLinesCount; i >= 1; i--)
            {
                if (GetBet() * i <= TotalCredits)
                {
                    m_ActivePayLinesCount = i;
                    IsMinimalBet = true;
                    break;
                }
            }

            UpdateBetLineControls();
            if (!IsMinimalBet)
            {
                GameOver();
                return false;
            }
            return true;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Disables every control and shows the game-over menu, or the tournament result with its
    /// score.
    /// </summary>
    public void GameOver()
    {
        InfoButton.interactable = false;
        AutoButton.gameObject.SetActive(false);
        AutoButton.interactable = false;
        StopAutoButton.gameObject.SetActive(false);
        RiskButton.interactable = false;
        DecBetLineButton.interactable = false;
        IncBetLineButton.interactable = false;
        DecLinesButton.interactable = false;
        IncLinesButton.interactable = false;
        TakeButton.interactable = false;
        SpinButton.interactable = false;
        StopSpinButton.interactable = false;
        m_ButtonsAudio.PlayOneShot(InfoClose);

        if (!m_IsTournamentActive)
        {
            m_MenuInfo.ShowGameOverMenu();
        }
        else
        {
            m_TournamentGame.GameOver();
            m_MenuInfo.ShowTournamentOverMenu(m_TournamentGame.GetScore());
        }
    }

    /// <summary>
    /// Accepts 1 up to the number of pay lines; it hides the lines that were active and shows the
    /// new first _Count lines.
    /// </summary>
    private void SetActivePayLinesCount(int _Count)
    {
        if (!IsButtonClickEnabled()) return;
        if ((_Count < 1) || (_Count > m_PayLines.Length)) return;

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        for (int i = 0; i < m_ActivePayLinesCount; i++) m_PayLines[i].HideLine();
        m_ActivePayLinesCount = _Count;
        for (int i = 0; i < m_ActivePayLinesCount; i++) m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);

        UpdateBetLineControls();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(Lines);
        SavePlayerStates();
    }

    /// <summary>
    /// Accepts any index within BetLineConfig; affordability is enforced only by the button states
    /// in UpdateBetLineControls.
    /// </summary>
    private void SetBetLineIndex(int _Index)
    {
        if (!IsButtonClickEnabled()) return;
        if ((_Index < 0) || (_Index >= BetLineConfig.Length)) return;

        m_BetLineIndex = _Index;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        UpdateBetLineControls();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(Bet);
        SavePlayerStates();
    }

    /// <summary>
    /// Refreshes the bet labels and enables the plus and minus buttons; the plus buttons also need
    /// the next step to fit within credits, not counting the pending win.
    /// </summary>
    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        bool CanIncLines = (m_ActivePayLinesCount < m_PayLines.Length) && (GetBet() * (m_ActivePayLinesCount + 1) <= m_Credits);
        bool CanIncBetLines = (m_BetLineIndex < (BetLineConfig.Length - 1)) && (GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount <= m_Credits);
        // Bet and line changes are locked during auto spin, bonus, win presentation, risk game, a
        // running spin or while a win is uncollected.
        bool CanUpdateControls = !(m_IsAutoSpin || m_IsBonusGameActive || m_IsWonEffectEnabled || m_IsRiskGameActive || (m_SpinedSymbolsCount > 0) || (m_WinSum != 0));

        IncLinesButton.interactable = CanUpdateControls && CanIncLines;
        IncBetLineButton.interactable = CanUpdateControls && CanIncBetLines;
        DecLinesButton.interactable = CanUpdateControls && (m_ActivePayLinesCount > 1);
        DecBetLineButton.interactable = CanUpdateControls && (m_BetLineIndex > 0);

        // Keeps inactive lines hidden after the active count changes.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++) m_PayLines[i].HideLine();
    }

    /// <summary>
    /// Tournament mode hides the base bet, line and credit controls and all pay lines.
    /// </summary>
    private void SetBaseGameControlsVisible(bool _IsVisible)
    {
        BaseUIPanelImage.gameObject.SetActive(_IsVisible);
        LinesText.gameObject.SetActive(_IsVisible);
        BetText.gameObject.SetActive(_IsVisible);
        BetLineText.gameObject.SetActive(_IsVisible);
        CreditsText.gameObject.SetActive(_IsVisible);
        WinText.gameObject.SetActive(_IsVisible);
        DecBetLineButton.gameObject.SetActive(_IsVisible);
        IncBetLineButton.gameObject.SetActive(_IsVisible);
        DecLinesButton.gameObject.SetActive(_IsVisible);
        IncLinesButton.gameObject.SetActive(_IsVisible);

        if (!_IsVisible)
        {
            for (int i = 0; i < m_PayLines.Length; i++) m_PayLines[i].HideLine();
        }
    }

    /// <summary>
    /// Updates the pay table only while the info menu is showing.
    /// </summary>
    private void TryUpdateMenuInfo()
    {
        if (!m_MenuInfo.isActiveAndEnabled) return;
        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

	/// <summary>
	/// Maps a grid cell to a local position centred on the grid; ReelsCount / 2 is an integer
	/// division, so with 5 reels cell x 0 gives (0-2)*1.42 = -2.84.
	/// </summary>
	public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 Result = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return Result;
    }

    /// <summary>
    /// Each call for the same row returns the next slot in the sequence 0, -1, +1, -2, +2 steps of
    /// CellSize.y / LabelOnSymbol, so labels on one row do not overlap.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float Offset = CellSize.y / LabelOnSymbol;

        int OffsetIndex = m_LeftLabelPositionYOffsets[_SymbolIndex]++;
        // Odd counters map to negatives: 1 becomes -2 and 3 becomes -4, which halve to -1 and -2;
        // even counters halve to 0, 1, 2.
        if (OffsetIndex % 2 != 0) OffsetIndex = (-1) * OffsetIndex - 1;

        return (OffsetIndex / 2) * Offset;
    }
    
    /// <summary>
    /// Same alternating sequence as the left labels, with its own per-row counters.
    /// </summary>
    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float Offset = CellSize.y / LabelOnSymbol;

        int OffsetIndex = m_RightLabelPositionYOffsets[_SymbolIndex]++;
        if (OffsetIndex % 2 != 0) OffsetIndex = (-1) * OffsetIndex - 1;

        return (OffsetIndex / 2) * Offset;
    }

    /// <summary>
    /// Evaluates the landed grid. For each active line it measures the matching run from the
    /// reading side, where wilds match anything, and the leading run of wilds, then pays whichever
    /// is worth more. All wilds anywhere are then counted as scatters. The result sets up the
    /// presentation, auto spin or bonus continuation.
    /// </summary>
    private void CheckPayLines()
    {
        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();

        for (int p = 0; p < m_ActivePayLinesCount; p++)
        {
            List<int> PayLineIndexes = new List<int>();
            List<CSymbolScrollOfAdventure> PayLineIcons = new List<CSymbolScrollOfAdventure>();

            List<int> WildPayLineIndexes = new List<int>();
            List<CSymbolScrollOfAdventure> WildPayLineIcons = new List<CSymbolScrollOfAdventure>();

            Vector2[] LineCells = PayLinesConfig.GetLineCells(p);
            // Start cell: first for LeftToRight, last otherwise; the pay line cells hold (reel,
            // row).
            int Cell = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : LineCells.Length - 1;

            CSymbolScrollOfAdventure _Symbol = m_Symbols[(int)LineCells[Cell].x, (int)LineCells[Cell].y];
            ESymbolTypeScrollOfAdventure WildCheck = _Symbol.GetSymbolType();

            // A leading wild leaves the line type open as ST_INVALID until the first non-wild
            // symbol fixes it.
            ESymbolTypeScrollOfAdventure TypeCheck = (WildCheck != ESymbolTypeScrollOfAdventure.ST_WILD)
            ? WildCheck
            : ESymbolTypeScrollOfAdventure.ST_INVALID;

            PayLineIndexes.Add(Cell);
            PayLineIcons.Add(_Symbol);

            if (WildCheck == ESymbolTypeScrollOfAdventure.ST_WILD)
            {
                WildPayLineIndexes.Add(Cell);
                WildPayLineIcons.Add(_Symbol);
            }

            for (int i = 1; i < LineCells.Length; i++)
            {
                // With right-to-left reading, Cell is the last index, so Cell - i walks backwards.
                int _i = (CheckType == ECheckPayLinesType.LeftToRight) ? i : (Cell - i);
                CSymbolScrollOfAdventure _Symbol2 = m_Symbols[(int)LineCells[_i].x, (int)LineCells[_i].y];
                ESymbolTypeScrollOfAdventure Type2 = _Symbol2.GetSymbolType();

                // The run ends at the first symbol that is neither wild nor the fixed type.
                // Example A, WILD, A, B gives a run of 3 paid as A.
                if (TypeCheck != ESymbolTypeScrollOfAdventure.ST_INVALID && TypeCheck != Type2 && Type2 != ESymbolTypeScrollOfAdventure.ST_WILD) break;
                if(Type2 != ESymbolTypeScrollOfAdventure.ST_WILD)
                {
                    TypeCheck = Type2;
                    // The last non-wild symbol of the run is the one whose minimum size and cost
                    // price the line.
                    _Symbol = _Symbol2;
                }

                PayLineIndexes.Add(_i);
                PayLineIcons.Add(_Symbol2);
                
                // A wild is added only if every earlier cell was a wild, so this keeps just the
                // leading wild run: WILD, WILD, A, A, C gives a wild run of 2 and a line run of 4.
                if ((Type2 == ESymbolTypeScrollOfAdventure.ST_WILD) && (WildPayLineIndexes.Count == i))
                {
                    WildPayLineIndexes.Add(_i);
                    WildPayLineIcons.Add(_Symbol2);
                }

            }

            int WonSize = PayLineIndexes.Count;
            int Size = _Symbol.GetMinSize();
            int WildWonSize = WildPayLineIndexes.Count;
            // With no wilds, WildSize is the reel count, so the check below comes down to the line
            // run's own minimum.
            int WildSize = (WildWonSize == 0) ? GetReelsCount() : WildPayLineIcons[0].GetMinSize();
            
            // A line pays if either the mixed run or the pure-wild run reaches its minimum size.
            if (WonSize < Size && WildWonSize < WildSize) continue;

            int WonSum = _Symbol.GetCost(WonSize) * GetBet();
            // Wild runs are multiplied by the number of active lines as well as the bet, while
            // line wins use the bet only; on a tie the wild branch pays.
            int WildWonSum = (WildWonSize > 0) ? WildPayLineIcons[0].GetCost(WildWonSize) * GetBet() * m_ActivePayLinesCount : 0;

            if (WonSum > WildWonSum)
            {
                float EffectTime = WonEffectTime;
                EWonType WonType = EWonType.WT_BASE;
                // Win clips are indexed by the symbol type value.
                AudioClip IconClip = IconsWonShort[(int)TypeCheck];

                if (WonSize >= ExtraWonEffectIconCount)
                {
                    EffectTime = ExtraWonEffectTime;
                    WonType = EWonType.WT_EXTRA;
                    IconClip = IconsWonLong[(int)TypeCheck];
                }

                // Greys the grid only for the first win found in this evaluation.
                SetGreyscaleIconMode();
                foreach (CSymbolScrollOfAdventure Icon in PayLineIcons) Icon.ShowWonEffect(WonType);
                m_WonLines.Add(new CWonLineScrollOfAdventure(WonSum, m_PayLines[p], PayLineIndexes, PayLineIcons, EffectTime, WonType, m_Audio, IconClip));
                m_WinSum += WonSum;
            }
            else
            {
                SetGreyscaleIconMode();
                foreach (CSymbolScrollOfAdventure Icon in PayLineIcons) Icon.ShowWonEffect(EWonType.WT_BASE);
                m_WonLines.Add(new CWonLineScrollOfAdventure(WildWonSum, m_PayLines[p], WildPayLineIndexes, WildPayLineIcons, WonEffectTime, EWonType.WT_BASE, m_Audio, IconsWonShort[0]));
                m_WinSum += WildWonSum;
            }
        }

        // Scatter pass: every wild cell on the grid counts, wherever it sits; the indexes just
        // number the scatters 0, 1, 2 and so on.
        List<Vector2> WonScatterLineCells = new List<Vector2>();
        List<int> WonScatterLineIndexes = new List<int>();
        List<CSymbolScrollOfAdventure> WonScatterIcons = new List<CSymbolScrollOfAdventure>();

        int Scatters = 0;
        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                CSymbolScrollOfAdventure Icon = m_Symbols[i, j];
                if (Icon.GetSymbolType() != ESymbolTypeScrollOfAdventure.ST_WILD) continue;

                WonScatterLineCells.Add(new Vector2(i, j));
                WonScatterIcons.Add(Icon);
                WonScatterLineIndexes.Add(Scatters++);
            }
        }

        // A scatter win needs at least the scatter's minimum count, and it pays cost times bet
        // times active lines.
        if (WonScatterIcons.Count > 0 && WonScatterIcons[0].GetMinSize() <= Scatters)
        {
            SetGreyscaleIconMode();
            CPayLine WonLine = CreateScatterLine(WonScatterLineCells);
            int WonSum = WonScatterIcons[0].GetCost(Scatters) * GetBet() * m_ActivePayLinesCount;
            m_WonLines.Add(new CWonLineScrollOfAdventure(WonSum, WonLine, WonScatterLineIndexes, WonScatterIcons, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, IconsWonScatter));
            m_WinSum += WonSum;
            // Take and Risk stay locked during a scatter win, because its presentation ends by
            // entering the bonus.
            TakeButton.interactable = false;
            RiskButton.interactable = false;
        }
        
        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);
        SavePlayerStates();
        
        // Outside tournaments, CheckCredits runs first and may end the game, which skips
        // everything below.
        if (m_IsTournamentActive || CheckCredits())
        {
            if (m_IsBonusGameActive) m_BonusGame.SetWinText(m_WinSum);

            // With no wins, CheckTournamentsGame is called here and may end a tournament; with
            // wins it is not reached because of the short-circuit.
            if (m_WonLines.Count == 0 && !CheckTournamentsGame()) return;
            if (!m_IsAutoSpin)
            {
                SpinButton.interactable = true;
                AutoButton.gameObject.SetActive(false);
            }

            // Any win starts the presentation; Take/Risk are offered only to manual play.
            if (m_WonLines.Count > 0)
            {
                if (!m_IsAutoSpin)
                {
                    TakeButton.gameObject.SetActive(true);
                    RiskButton.gameObject.SetActive(true);
                }

                m_IsWonEffectShowFirstTime = true;
                ShowAllWonEffects();
            }
            else if (m_IsBonusGameActive)
            {
                float _DeltaTime = CheckBonusGameIcon();
                StartCoroutine(DelayAction(_DeltaTime, delegate ()
                {
                    OnBonusEffectFinished();
                }));
            }
            else if (m_IsAutoSpin)
            {
                TakeWin();
                StartCoroutine(DelayAction(AutoSpinTimeout, delegate ()
                {
                    StartSpin();
                }));
            }
            
        }
    }

    /// <summary>
    /// Greys every landed symbol, but only while m_WonLines is still empty, so it runs once per
    /// evaluation even though it is called before each win is added.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        if (m_CheatEffectType != EEffectType.ET_Grayscale) return;
        if (m_WonLines.Count != 0) return;

        CSymbolScrollOfAdventure Icon;
        foreach (CSymbolScrollOfAdventure _Icon in m_Symbols)
        {
            Icon = _Icon;
            if (Icon != null) Icon.SetGrayScaleMode();
        }
    }

    /// <summary>
    /// Restarts the presentation from the first won line; the bonus background music pauses until
    /// the pass ends.
    /// </summary>
    private void ShowAllWonEffects()
    {
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0f;
        m_WonLinesIndex = 0;
        if (m_IsBonusGameActive) m_BonusBackAudio.Pause();
        ShowWonEffect();
    }

    /// <summary>
    /// Stops the current sound, resets every regular pay line and returns every landed symbol to
    /// its base colour without a win effect.
    /// </summary>
    private void HideAllWonEffects()
    {
        if (m_Audio.isPlaying)
        {
            m_Audio.Stop();
        }

        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }

        CSymbolScrollOfAdventure Icon;
        foreach (CSymbolScrollOfAdventure _Icon in m_Symbols)
        {
            Icon = _Icon;
            if (Icon == null) continue;
            Icon.SetBaseColor();
            Icon.HideWonEffect();
        }
    }

    /// <summary>
    /// Shows the won line at m_WonLinesIndex on a darkened grid; on later passes every line gets
    /// WonEffectShowSecondTime.
    /// </summary>
    private void ShowWonEffect()
    {
        SetDarkColor();
        CWonLineScrollOfAdventure WonLine = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = m_IsWonEffectShowFirstTime ? WonLine.GetShowTime() : WonEffectShowSecondTime;

        // Before a scatter win is shown, the win effects left from earlier lines are cleared from
        // all symbols.
        if ( WonLine.IsScatter() )
        {
            CSymbolScrollOfAdventure Icon;
            foreach (CSymbolScrollOfAdventure _Icon in m_Symbols)
            {   
                Icon = _Icon;
                Icon.HideWonEffect();
            }
        }

        WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Ends the current won line and shows the next one. After the last line, it picks the next
    /// step: enter or extend the bonus after a scatter, run the bonus-symbol expansion in a bonus,
    /// collect and respin in auto mode, or loop the presentation for manual play.
    /// </summary>
    private void HideWonEffect()
    {
        m_WonEffectTime = 0f;

        // Read before the index moves on; after the last line this tells whether the final line,
        // where a scatter win would be, was a scatter.
        bool IsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);

        m_WonLinesIndex++;
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }

        m_IsWonEffectEnabled = false;
        bool _IsWonEffectShowFirstTime = m_IsWonEffectShowFirstTime;
        m_IsWonEffectShowFirstTime = false;
        m_WonLinesIndex = 0;

        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }

        if (m_IsBonusGameActive) m_BonusBackAudio.Play();

        if (IsScatter)
        {   
            SetDarkColor();
            // The first trigger sets the bonus spins to BonusSpinCount; a retrigger adds to what
            // is left, so 3 left plus 10 gives 13.
            if (!m_IsBonusGameActive) m_BonusSpinCount = BonusSpinCount; else m_BonusSpinCount += BonusSpinCount;
            m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
            // Entering the bonus in a tournament hides the tournament UI.
            if (m_IsTournamentActive && !m_IsBonusGameActive)
            {
                m_TournamentGame.SetUIVisible(false, true);
            }
            m_IsBonusGameActive = true;
            SavePlayerStates();
        }
        else if (m_IsBonusGameActive)
        {
            float _DeltaTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(_DeltaTime, delegate ()
            {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin)
        {
            TakeWin();
            // If the tournament cannot continue, GameOver has already run and no respin is
            // scheduled.
            if (!CheckTournamentsGame()) return;
            StartCoroutine(DelayAction(AutoSpinTimeout, delegate ()
            {
                StartSpin();
            }));
        }
        else
        {
            // Manual play loops the presentation; the blink starts only when the first pass ends.
            ShowAllWonEffects();
            if (_IsWonEffectShowFirstTime) PlayWaitingTakeWon();
        }
    }

    /// <summary>
    /// Darkens every grid symbol in greyscale mode and always darkens the pay-line labels.
    /// </summary>
    private void SetDarkColor()
    {
        if ( m_CheatEffectType == EEffectType.ET_Grayscale )
        {
            CSymbolScrollOfAdventure Icon;
            foreach (CSymbolScrollOfAdventure _Icon in m_Symbols)
            {
                Icon = _Icon;
                Icon.SetDarkColor();
            }
        }

        foreach (CPayLine PayLine in m_PayLines) PayLine.SetLabelDarkColor();
    }

    /// <summary>
    /// Shows the bonus-finished panel and offers Take/Risk for the bonus total; the panel's close
    /// callback then ends the bonus state.
    /// </summary>
    private void FinishBonusGame()
    {
        m_BonusGame.ShowPanel(m_IsBonusGameActive, true);
        
        m_BonusSpinCount = 0;
        TakeButton.gameObject.SetActive(true);
        RiskButton.gameObject.SetActive(true);
        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs the callback after the given seconds as a coroutine on this component; several of these
    /// are often queued with growing delays to form a timeline.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback.Invoke();
    }

    /// <summary>
    /// Plays the bonus-symbol expansion and returns how long it takes so the caller can wait before
    /// continuing. The bonus symbol counts once per reel it appears on; if that reaches its minimum
    /// size, the other cells of those reels are turned into the bonus symbol one at a time, and
    /// then each active line pays the bonus sum in turn. It returns 0 when nothing pays.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        HideAllWonEffects();
        
        List<Vector2> WonBonusLineCells = new List<Vector2>();
        List<int> WonBonusMainLineIndexes = new List<int>();
        List<CSymbolScrollOfAdventure> WonBonusIcons = new List<CSymbolScrollOfAdventure>();

        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                CSymbolScrollOfAdventure Icon = m_Symbols[i, j];
                if (Icon.GetSymbolType() != GetBonusIconType()) continue;

                WonBonusIcons.Add(Icon);
                // Every bonus symbol is collected, but only the first cell of each reel marks that
                // reel, so WonSize counts reels and not symbols.
                if (WonBonusMainLineIndexes.Contains(i)) continue;
                WonBonusLineCells.Add(new Vector2(i, j));
                WonBonusMainLineIndexes.Add(i);
            }
        }

        int WonSize = WonBonusMainLineIndexes.Count;
        // Example: with a minimum of 3 and bonus symbols on reels 0, 2 and 4, WonSize is 3 and the
        // expansion runs.
        if (WonSize == 0 || WonSize < WonBonusIcons[0].GetMinSize()) return 0f;

        CSymbolScrollOfAdventure Icon2;
        foreach (CSymbolScrollOfAdventure _Icon in m_Symbols)
        {
            Icon2 = _Icon;
            if (Icon2 != null) Icon2.HideWonEffect();
        }

        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolScrollOfAdventure _Icon in WonBonusIcons) _Icon.SetDefaultMode();
        }

        RuntimeAnimatorController BonusAnimatorController = WonBonusIcons[0].GetAnimatorController();
        float DeltaTime = 0f;

        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                CSymbolScrollOfAdventure Icon = m_Symbols[i, j];
                if (Icon.GetSymbolType() == GetBonusIconType()) continue;

                // DeltaTime is still 0 here, so every non-bonus symbol is greyed almost at once;
                // the loop variable Icon is declared inside the loop, so each callback captures
                // its own symbol.
                StartCoroutine(DelayAction(DeltaTime, delegate ()
                {
                    Icon.SetGrayScaleMode();
                }));
            }
        }

        foreach (Vector2 Cell in WonBonusLineCells)
        {
            // Each marked reel is converted from its last row to its first, one non-bonus cell per
            // BonusSetingIconTimeout; the three callbacks for a cell share the same moment. With 3
            // reels of 3 rows each holding one bonus symbol, 6 cells finish after 1.5 s at 0.25.
            for (int j = SymbolsCount - 1; j >= 0; j--)
            {
                CSymbolScrollOfAdventure Icon = m_Symbols[(int)Cell.x, j];
                if (Icon.GetSymbolType() == GetBonusIconType()) continue;

                DeltaTime += BonusSetingIconTimeout;

                StartCoroutine(DelayAction(DeltaTime, delegate ()
                {
                    Icon.SetDefaultMode();
                }));

                StartCoroutine(DelayAction(DeltaTime, delegate ()
                {
                    Icon.SetBonusAnimatorController(BonusAnimatorController);
                }));

                StartCoroutine(DelayAction(DeltaTime, delegate ()
                {
                    m_Audio.PlayOneShot(IconsSetBonus);
                }));
            }
        }

        List<CWonLineScrollOfAdventure> WonBonusLines = new List<CWonLineScrollOfAdventure>();
        // Every active line pays the same amount: the bonus symbol's cost for the number of reels,
        // times the bet.
        int BonusIconSum = WonBonusIcons[0].GetCost(WonSize) * GetBet();
        List<CSymbolScrollOfAdventure> WonBonusRealIcons = new List<CSymbolScrollOfAdventure>();

        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            Vector2[] LineCells = PayLinesConfig.GetLineCells(i);
            List<CSymbolScrollOfAdventure> Icons = new List<CSymbolScrollOfAdventure>();

            // For each active line, picks the line's cells on the marked reels; a symbol crossed
            // by several lines appears once per line in WonBonusRealIcons.
            for (int j = 0; j < WonBonusLineCells.Count; j++)
            {
                for (int k = 0; k < LineCells.Length; k++)
                {
                    Vector2 Cell = WonBonusLineCells[j];
                    if (Cell.x != LineCells[k].x) continue;

                    CSymbolScrollOfAdventure _Symbol2 = m_Symbols[(int)LineCells[k].x, (int)LineCells[k].y];
                    Icons.Add(_Symbol2);
                    WonBonusRealIcons.Add(_Symbol2);
                }
            }
            
            WonBonusLines.Add(new CWonLineScrollOfAdventure(BonusIconSum, m_PayLines[i], WonBonusMainLineIndexes, Icons, 0f, EWonType.WT_BONUS, m_Audio, IconsWonBonus));
        }

        // All expanded symbols start their bonus effect together, one step after the last
        // conversion.
        for (int i = 0; i < WonBonusRealIcons.Count; i++)
        {
            CSymbolScrollOfAdventure SpecialIcon = WonBonusRealIcons[i];
            StartCoroutine(DelayAction(DeltaTime + BonusPlayEffectTimeout, delegate ()
            {
                SpecialIcon.ShowWonEffect(EWonType.WT_BONUS);
            }));
        }

        // Lines are shown one per BonusPlayEffectTimeout step, and each adds BonusIconSum to the
        // win when it appears. After 1.5 s of conversions, 10 lines at 0.3 run until 4.5 s, and
        // the final cleanup below brings the returned total to 4.8 s.
        for (int i = 0; i < WonBonusLines.Count; i++)
        {
            CWonLineScrollOfAdventure Line = WonBonusLines[i];
            
            DeltaTime += BonusPlayEffectTimeout;
            StartCoroutine(DelayAction(DeltaTime, delegate ()
            {
                SetDarkColor();
            }));

            StartCoroutine(DelayAction(DeltaTime, delegate ()
            {
                Line.ShowWonEffect(false);
                m_WinSum += BonusIconSum;
                WinText.text = m_WinSum.ToString();
                SetTournamentsWin(m_WinSum);
                m_BonusGame.SetWinText(m_WinSum);
            }));

            StartCoroutine(DelayAction(DeltaTime + BonusPlayEffectTimeout, delegate ()
            {
                Line.HideWonEffect(false);
            }));
        }

        DeltaTime += BonusPlayEffectTimeout;
        StartCoroutine(DelayAction(DeltaTime, delegate ()
        {
            HideAllWonEffects();
        }));
        
        SavePlayerStates();
        return DeltaTime;
    }

    /// <summary>
    /// Ends the bonus once no spins are left, otherwise spins again.
    /// </summary>
    private void OnBonusEffectFinished()
    {
        if ((int)m_BonusSpinCount <= 0)
        {
            FinishBonusGame();
        }
        else
        {
            StartSpin();
        }
    }

    /// <summary>
    /// Enables Take/Risk and restarts the blink; the pending reschedule is stopped so only one
    /// blink loop runs.
    /// </summary>
    private void PlayWaitingTakeWon()
    {
        TakeButton.interactable = true;
        RiskButton.interactable = true;

        m_IsWaitingEnabled = true;
        if (m_WaitingCoroutine != null) StopCoroutine(m_WaitingCoroutine);
        PlayWaitingEffect();
    }

    /// <summary>
    /// Queues four sprite steps over PlayWaitingEffectTime, with 2 s giving 0, 0.5, 1.0 and 1.5 s;
    /// even steps light Take and dim Risk, odd steps do the opposite. It then schedules itself
    /// again and stops once m_IsWaitingEnabled is cleared.
    /// </summary>
    private void PlayWaitingEffect()
    {
        if (!m_IsWaitingEnabled) return;

        float _DeltaTime;
        for (int i = 0; i < 4; i++)
        {
            _DeltaTime = (PlayWaitingEffectTime / 4f) * i;
            // Declared inside the loop so each delayed step keeps its own value.
            bool IsTakeEnabled = (i % 2 == 0);
            StartCoroutine(DelayAction(_DeltaTime, delegate ()
            {
                SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
            }));
        }

        m_Audio.PlayOneShot(WaitingTakeWon);
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, delegate()
        {
            PlayWaitingEffect();
        }));
    }

    /// <summary>
    /// The sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite does
    /// nothing once the flag is false; that same check makes blink steps already queued do nothing.
    /// </summary>
    private void StopWaitingEfect()
    {   
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if (!m_IsWaitingEnabled) return;
        TakeButton.image.sprite = (_IsTakeEnabled) ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = (_IsRiskEnabled) ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

    /// <summary>
    /// Base-game state goes to ObscuredPrefs and UserManager, while tournament state goes only to
    /// the tournament game, so the two modes keep separate saved progress.
    /// </summary>
    public override void SavePlayerStates()
    {
        if( !(bool)m_IsTournamentActive )
        {
            ObscuredPrefs.SetBool("IsBonusGameActive", m_IsBonusGameActive);
            ObscuredPrefs.SetInt("BonusIconType", m_BonusIconType);
            ObscuredPrefs.SetInt("BonusSpinCount", m_BonusSpinCount);
            ObscuredPrefs.Save();

            UserManager.Instance.SetLinesCount(m_ActivePayLinesCount);
            UserManager.Instance.SetBetIndex(m_BetLineIndex);
            UserManager.Instance.SetWinSum(m_WinSum);
            UserManager.Instance.SaveUserStates(m_Credits);
        }
        else
        {
            m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
        }
    }

    private void LoadPlayerStates()
    {
        // The tournament flag decides which source the rest of the state comes from.
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

        if( !(bool)m_IsTournamentActive )
        {
            // Missing keys fall back to DefaultCredits, DefaultBetIndex, no win, no bonus, bonus
            // type -1 and 0 bonus spins; the line count always comes from UserManager.MaxLines.
            m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
            m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;
            m_IsBonusGameActive = (ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false);
            m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : -1;
            m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
        }
        else
        {
            // A tournament starts from DefaultCredits at bet index 0 and takes its bet, pending
            // win, bonus state and progress from the current tournament data.
            CCurrentTournamentData Data = UserManager.Instance.GetCurrentTournament();

            m_Credits = DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = 0;
            m_TournamentBet = Data.m_Bet;
            m_WinSum = Data.m_WinSum;
            m_IsBonusGameActive = Data.m_IsBonusGameActive;
            m_BonusIconType = Data.m_BonusIconType;
            m_BonusSpinCount = Data.m_BonusSpinCount;

            m_TournamentGame.LoadPlayerStates(Data.m_ID, Data.m_Score, Data.m_SpinCount, Data.m_TimeLeft);
        }
    }

    /// <summary>
    /// Shows at most one video per finished bonus, then clears the mark.
    /// </summary>
    private void TryShowVideoAds()
    {
        if (!m_WasBonusGamePlaing) return;
        m_WasBonusGamePlaing = false;
        if(m_AdsSystem != null)
        {
            m_AdsSystem.ShowVideo();
        }
    }

    /// <summary>
    /// Debounce: a click within ButtonDisabledTime of the last accepted one is rejected, and an
    /// accepted click restarts the wait; with 0.3 a second tap 0.1 s later is ignored.
    /// </summary>
    private bool IsButtonClickEnabled()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime) return false;
        m_ButtonDisabledTimeout = 0f;
        return true;
    }

    /// <summary>
    /// Both tournament helpers do nothing outside tournament mode.
    /// </summary>
    private void SetTournamentsWin(int _Win)
    {
        if( !(bool)m_IsTournamentActive ) return;
        m_TournamentGame.SetWin(_Win);
    }
    private void AddTournamentsScore(int _Score)
    {
        if (!(bool)m_IsTournamentActive) return;
        m_TournamentGame.AddScore(_Score);
    }

    /// <summary>
    /// Ends a tournament that cannot continue, unless a bonus is running; it turns auto spin off,
    /// calls GameOver and returns false, and otherwise returns true.
    /// </summary>
    private bool CheckTournamentsGame()
    {
        if( (bool)m_IsTournamentActive && !(bool)m_IsBonusGameActive && !m_TournamentGame.CanContinueGame() )
        {
            m_IsAutoSpin = false;
            GameOver();
            return false;
        }

        return true;
    }

    /// <summary>
    /// When tournament time runs out, the end is applied only if no presentation is pending, no
    /// spin is running and no bonus is active; otherwise those flows reach CheckTournamentsGame
    /// themselves.
    /// </summary>
    public override void OnTournamentTimeFinushed()
    {
        if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || (bool)m_IsBonusGameActive) return;
        CheckTournamentsGame();
    }
}
