/*
 * Runs a reel slot machine scene from load to payout. Start restores either the saved
 * single-player state or the current tournament state, and Init builds the pay lines, a base and a
 * bonus reel set, and the symbol grid. Each spin flows from StartSpin to the reels, which report
 * landed symbols through OnSymbolFinished and stops through OnSymbolStopped, and then into
 * CheckPayLines, which scores pay lines and scatters into m_WinSum and m_WonLines. Update drives
 * timers that cycle the won-line effects through ShowWonEffect and HideWonEffect. The end of a
 * cycle decides whether to enter or continue the free-spin bonus, auto-spin, or wait for Take or
 * Risk. Credits, bet index, line count, win and bonus progress are saved after most changes, to
 * ObscuredPrefs and UserManager or, in a tournament, through the tournament game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineTreasuresOfCleopatra : CSlotMachineBase
{
    //--------------------------------------------------
    // Static
    //--------------------------------------------------
    public static Vector2 CellSize = new Vector2(1.4f, 1.29f); // Размер ячейки на которой размещается иконка Может зависить от соотношения экрана
    /// <summary>
    /// With the default cell height of 1.29 and 5 parts, one label step is 0.258 units, as used by
    /// GetLeftLabelPositionYOffset and GetRightLabelPositionYOffset.
    /// </summary>
    public static int   LabelOnSymbol = 5; // На сколько частей разделить графическое представление иконки.

    public int          DefaultCredits = 1000;
    public float        SpinSpeed = 0.5f; // Время спина одной иконки.
    public float        SpinTime = 2.0f; // Время спина всего реела.
    public float        ScatterSpinSpeed = 0.7f; // Время спина одной иконки risk
    public float        ScatterSpinTime = 1.5f; // Время спина всего реела  risk
    /// <summary>
    /// Start overwrites RandMin and RandMax from UserManager. They bound the random offset given to
    /// each reel, and Unity's integer Random.Range excludes the upper bound, so -5 and 5 give
    /// offsets from -5 to 4.
    /// </summary>
    public int          RandMin = -5; // 25.07.2022
    public int          RandMax = 5; // 25.07.2022
    /// <summary>
    /// Start overwrites this from UserManager. It is a percentage per reel in a bonus spin: a roll
    /// below it keeps the plain random offset, and any other roll asks the reel for a scatter-free
    /// offset.
    /// </summary>
    public int          ChanceGetScatterInBonusGame = 2; // 25.07.2022
    public int          DefaultBetIndex;
    /// <summary>
    /// Sets the reading direction of pay lines, the order in which reels are given their stop
    /// delays in StartSpin, and which reels count as still to stop for scatter anticipation in
    /// OnSymbolFinished.
    /// </summary>
    public ECheckPayLinesType CheckType;    // 14.07.2022
    /// <summary>
    /// StartSpin passes ReelDelayTime * i, where i is the reel's position in check order, so with
    /// 0.4 the reels get delays of 0, 0.4, 0.8 and so on.
    /// </summary>
    public float        ReelDelayTime = 0.4f;          // Задержка перед остановкой нового реела для вращения.
    public float        ShowStopSpinButtonTimeOut = 1.6f;       // Время блокировки кнопки Спин.

    public float        BonusSetingIconTimeout = 0.25f;
    public float        BonusPlayEffectTimeout = 0.3f;
    /// <summary>
    /// Free spins granted when a scatter win triggers the bonus. A retrigger during a bonus adds
    /// this many to the spins still left.
    /// </summary>
    public int          BonusSpinCount = 10;

    public float        AutoSpinTimeout = 0.5f;
    public float        ExitTimeout = 1.0f;

    /// <summary>
    /// Length of one Take/Risk blink cycle. PlayWaitingEffect splits it into four sprite toggles
    /// and then schedules the next cycle.
    /// </summary>
    private float       PlayWaitingEffectTime = 2.0f;

    //--------------------------------------------------
    // Public properties
    //--------------------------------------------------      
    public CReelTreasuresOfCleopatra[]           BaseReel;
    public CReelTreasuresOfCleopatra[]           BonusReel;
    /// <summary>
    /// Won-line tiers by symbol count: up to 2 symbols use the short sounds, 3 and 4 use the middle
    /// sounds, and 5 or more, per ExtraWonEffectIconCount, use the long sounds and the extra
    /// effect.
    /// </summary>
    private int         ShortWonEffectIconCount = 2;
    private int         ExtraWonEffectIconCount = 5;
    public CPayLine     PayLineBase;
    public CPayLineConfig PayLinesConfig;

    public CMenuInfo    m_MenuInfo;

    private float       ButtonDisabledTime = 0.3f;
    private float       WonEffectShowSecondTime = 1.0f;
    private float       WonEffectTime = 2.0f;
    private float       ExtraWonEffectTime = 4.0f;
    private float       ScatterEffectTime = 6.0f;
    public Image        BaseUIPanelImage;
    public TextMeshProUGUI LinesText;
    public TextMeshProUGUI CreditsText;
    public TextMeshProUGUI BetText;
    public TextMeshProUGUI BetLineText;
    public TextMeshProUGUI WinText;
    public Button       InfoButton;
    public Button       AutoButton;
    public Button       StopAutoButton;
    public Button       RiskButton;
    public Button       CloseRiskButton;
    public Button       DecBetLineButton;
    public Button       IncBetLineButton;
    public Button       DecLinesButton;
    public Button       IncLinesButton;
    public Button       TakeButton;
    public Button       SpinButton;
    public Button       StopSpinButton;
    public Sprite       TakeButtonEnabledSprite;
    public Sprite       TakeButtonDisabledSprite;
    public Sprite       RiskButtonEnabledSprite;
    public Sprite       RiskButtonDisabledSprite;

        
    public int[] BetLineConfig;

    public CBonusGameTreasuresOfCleopatra        m_BonusGame;
    public CRiskGameTreasuresOfCleopatra         m_RiskGame;

    public AudioClip ReelSpin;
    public AudioClip ReelSpinBonus; // 25.07.2022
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
    public List<AudioClip> IconsWonMiddle;
    public List<AudioClip> IconsWonLong;

    public AudioClip IconsWonScatter;
    public AudioClip IconsWonScatterLong;
    public AudioClip RiskWon;
    public AudioClip RiskLost;
    public AudioClip WaitingTakeWon;

    public GameObject BonusBackgroundGroup;
    public CAdsSystem m_AdsSystem;
    public GameObject DebugPanel;

    //--------------------------------------------------
    // Private properties
    //--------------------------------------------------    
    private CReelTreasuresOfCleopatra[]           m_Reels;
    private CReelTreasuresOfCleopatra[]           m_Reels_Base;
    private CReelTreasuresOfCleopatra[]           m_Reels_Bonus;
    private CPayLine[]      m_PayLines;
    /// <summary>
    /// Grid indexed [reel, row] and filled by OnSymbolFinished as symbols land. CheckPayLines reads
    /// it through pay-line cells, whose x is the reel and y the row.
    /// </summary>
    private CSymbolTreasuresOfCleopatra[ , ]       m_Symbols;
    /// <summary>
    /// Number of symbol stops still outstanding in the current spin. Each reel's StartSpin result
    /// is added, and OnSymbolStopped subtracts one per stop. Zero or less means the reels are idle,
    /// which UpdateBetLineControls and OnTournamentTimeFinushed test.
    /// </summary>
    private int             m_SpinedSymbolsCount;
    /// <summary>
    /// Per-reel count of symbols that have landed this spin. When an entry reaches SymbolsCount,
    /// that reel is finished and scatter anticipation is evaluated for it.
    /// </summary>
    private int[]           m_SpinedReels;
    private ObscuredInt     m_Credits = 0; // Текущий кредит.
    private ObscuredInt     m_BetLineIndex = 0; // Выбраная ставка.
    private ObscuredInt     m_ActivePayLinesCount = 0; // Количество активных линий.
    /// <summary>
    /// Per-row counters for how many labels have already been placed on each side. They are reset
    /// only in InitPayLines.
    /// </summary>
    private int[]           m_LeftLabelPositionYOffsets;
    private int[]           m_RightLabelPositionYOffsets;
    private ObscuredInt     m_WinSum = 0;
    /// <summary>
    /// Winning entries from the last CheckPayLines, shown one after another. m_WonLinesIndex points
    /// at the one currently on screen.
    /// </summary>
    private List<CWonLineTreasuresOfCleopatra> m_WonLines;
    private int             m_WonLinesIndex;
    private bool            m_IsWonEffectEnabled;
    private float           m_ButtonDisabledTimeout;
    private float           m_WonEffectTime;
    private float           m_EffectTimeout;
    private bool            m_CanShowStopSpinButton;
    private float           m_ShowStopSpinButtonTime;
    private bool            m_IsAutoSpin;
    /// <summary>
    /// True during the first pass over the won lines, which uses each line's own show time. Later
    /// passes use WonEffectShowSecondTime, and the waiting blink starts at the end of the first
    /// pass.
    /// </summary>
    private bool            m_IsWonEffectShowFirstTime = true;
    private ObscuredBool    m_IsBonusGameActive = false;
    /// <summary>
    /// Set when a bonus game finishes and cleared by the next paid spin or by TryShowVideoAds, so
    /// at most one video ad follows each finished bonus.
    /// </summary>
    private bool            m_WasBonusGamePlaing;
    private bool            m_IsRiskGameActive;
    /// <summary>
    /// -1 is the value used when nothing has been loaded. The value is stored as an int and cast
    /// back to the enum in GetBonusIconType.
    /// </summary>
    private ObscuredInt     m_BonusIconType = -1;
    private ObscuredInt     m_BonusSpinCount = 0;
    private int             m_ScatterCount;
    /// <summary>
    /// Allows the scatter anticipation extension once per spin. StartSpin sets it, and both
    /// StopSpin and the extension itself clear it.
    /// </summary>
    private bool            m_CanContinueSpin;
    private bool            m_IsWaitingEnabled;
    private Coroutine       m_WaitingCoroutine;
    /// <summary>
    /// Kept at ET_Grayscale in this class. That value turns on the grey-out in SetGreyscaleIconMode
    /// and the symbol darkening in SetDarkColor.
    /// </summary>
    private EEffectType     m_CheatEffectType = EEffectType.ET_Grayscale;
    private AudioSource     m_Audio;
    private AudioSource     m_BonusBackAudio;

    //--------------------------------------------------
    //UI elements
    //--------------------------------------------------    
    [HideInInspector] public AudioSource              m_ButtonsAudio;

    public ObscuredBool     m_IsTournamentActive = false;
    /// <summary>
    /// Bet used for every line while a tournament is active, in place of BetLineConfig.
    /// LoadPlayerStates sets it from the tournament data.
    /// </summary>
    private int             m_TournamentBet = 10;

    public CTournamentGame  m_TournamentGame;

    //--------------------------------------------------
    // Unity API
    //--------------------------------------------------    
    private void Start()
    {
        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }

        // Screen sleep is turned off for the whole session.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;  // 19.07.2022 отключаем сон устройства

        // Setup runs with vsync off at 10 frames per second. Init restores vsync and a 40 target
        // at its end, so Init must follow this block.
        QualitySettings.vSyncCount = 0; // VSync must be disabled, в параметр помещается FPS/Hz
        Application.targetFrameRate = 10; // 20.07.2022 Устанавливаем низкий FPS 

        // GameObject.Find returns null when no object has the given name, so all four named
        // cameras must exist in the scene for these aspect assignments to work.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect; // 20.07.2022 применение соотношения экрана
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        // Spin randomness comes from UserManager and replaces the inspector values before any reel
        // is offset in InitReels.
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // The key has to be set before LoadPlayerStates reads any ObscuredPrefs value, or those
        // values would not decode.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey; // 14.07.2022

        // Loading must come before Init, because Init reads the tournament flag, the bonus flag
        // and spin count, and the pending win.
        LoadPlayerStates();
        Init();
    }

    //--------------------------------------------------
    // Methods
    //-------------------------------------------------- 
    private void Init()
    {
        // Pay lines are built first, because SetBaseGameControlsVisible and UpdateBetLineControls
        // index m_PayLines. InitReels then chooses the reel set from the loaded bonus flag.
        InitPayLines();
        InitReels();
        InitSymbols();

        // Each panel is given this machine, so it can call back into its public methods and read
        // bet, win and bonus values.
        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);
        m_MenuInfo.Init(this);
        
        SetBaseGameControlsVisible(!m_IsTournamentActive);

        // A saved bonus is resumed. With spins left, the bonus panel reloads and a spin starts at
        // once. With none left, the flag is dropped and the base reels are shown again.
        if (m_IsBonusGameActive)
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

        if (m_IsTournamentActive)
        {
            m_TournamentGame.StartGame();
        }

        // A win left unclaimed at the last save is credited now, unless a bonus is still running,
        // in which case it stays as the running bonus total.
        if (!m_IsBonusGameActive && m_WinSum > 0)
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

        // The resumed StartSpin above can run while this list is still null, and HideAllWonEffects
        // skips it in that case.
        m_WonLines = new List<CWonLineTreasuresOfCleopatra>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;

        // Normal rendering is restored once setup is done.
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40; // 20.07.2022 Устанавливаем обычный FPS
    }

    private void Update()
    {
        // The click debounce timer grows only up to ButtonDisabledTime. IsButtonClickEnabled
        // resets it to zero on each accepted click.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            m_ButtonDisabledTimeout += Time.deltaTime;
        }

        // After a manual spin starts, the stop button appears once ShowStopSpinButtonTimeOut has
        // passed, 1.6 seconds by default.
        if (m_CanShowStopSpinButton)
        {
            m_ShowStopSpinButtonTime += Time.deltaTime;

            if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
            {
                StopSpinButton.gameObject.SetActive(true);
                m_ShowStopSpinButtonTime = 0.0f;
                m_CanShowStopSpinButton = false;
            }
        }

        // When the current won line has been shown longer than m_EffectTimeout, HideWonEffect
        // moves to the next line or ends the cycle.
        if (m_IsWonEffectEnabled)
        {
            m_WonEffectTime += Time.deltaTime;

            if (m_WonEffectTime > m_EffectTimeout)
            {
                HideWonEffect();
            }
        }     
    }

    //--------------------------------------------------
    // Public Methods
    //-------------------------------------------------- 
    public void StartSpin()
    {
        // Scatter tracking and the anticipation permission are reset before any reel starts,
        // because OnSymbolFinished reads both as symbols land.
        m_ScatterCount = 0;
        m_CanContinueSpin = true;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // Bonus spins are free and use up the spin count. Tournament spins are handed to the
        // tournament game. Otherwise the total bet is deducted, for example bet 2 on 10 lines
        // costs 20 credits.
        if (m_IsBonusGameActive)
        {
            m_BonusSpinCount--;
            m_BonusGame.SetSpinCountText(m_BonusSpinCount);
        }
        else if (m_IsTournamentActive)
        {
            m_TournamentGame.Spin();
        }
        else
        {
            m_Credits -= GetBet() * m_ActivePayLinesCount;
            CreditsText.text = m_Credits.ToString();
            m_WasBonusGamePlaing = false;
        }    

        SpinButton.interactable = false;

        // Only a manual base spin arms the delayed stop button and shows the auto button.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0.0f;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;
        int ReelCount = m_Reels.Length;
        for (int i = 0; i < ReelCount; i++)      // 14.07.2022   При проверке комбинации проверять справа налево
        {
            // For RightToLeft, j runs from the last reel down, so the reel where line checking
            // starts gets delay index 0. With five reels, j goes 4, 3, 2, 1, 0.
            int j = (CheckType == ECheckPayLinesType.LeftToRight) ? i : ReelCount - 1 - i;
            int offset = UnityEngine.Random.Range(RandMin, RandMax);

            // 25.07.2022
            if (m_IsBonusGameActive && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            {
                offset = m_Reels[j].GetSpinOffsetWithoutScatter(offset);
            }

            // The counts returned by the reels add up to the number of OnSymbolStopped calls that
            // end this spin.
            m_SpinedSymbolsCount += m_Reels[j].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, offset);
            m_SpinedReels[i] = 0;
        }

        UpdateBetLineControls();
        // Saving here persists the deducted credits or the reduced bonus spin count before any
        // result exists.
        SavePlayerStates();
        // The spin sound is skipped in a bonus spin.
        if (!m_IsBonusGameActive)
        {
            m_Audio.PlayOneShot(ReelSpin);
        }
    }    

    /// <summary>
    /// A manual stop clears m_CanContinueSpin so OnSymbolFinished will not extend reels, then asks
    /// each reel in the current set to stop. Results still arrive through OnSymbolStopped.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();

        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;

        foreach (CReelTreasuresOfCleopatra Reel in m_Reels)
        {
            Reel.StopSpin();
        }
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
        return (int)m_WinSum;
	}

    public int GetBet()
    {
        return GetBetByIndex(m_BetLineIndex);
    }

    /// <summary>
    /// In a tournament the index is ignored and every bet is m_TournamentBet. Otherwise the index
    /// reads BetLineConfig directly, so callers keep it between 0 and BetLineConfig.Length - 1.
    /// </summary>
    public int GetBetByIndex(int BetIndex)
    {
        return (!m_IsTournamentActive) ? BetLineConfig[BetIndex] : m_TournamentBet;
    }

    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    public void SetBonusIconType(ESymbolTypeTreasuresOfCleopatra _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypeTreasuresOfCleopatra GetBonusIconType()
    {
        // The value is read as an int from the ObscuredInt before being cast to the enum.
        return (ESymbolTypeTreasuresOfCleopatra)(int)m_BonusIconType;
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    //--------------------------------------------------
    // Private Methods
    //-------------------------------------------------- 
    private void InitReels()
    {
        // Both reel sets get the same indices, are reparented under this object and are moved by a
        // random starting offset. SetCurrentReel then makes one set visible and current.
        m_Reels_Base = new CReelTreasuresOfCleopatra[ReelsCount];
        m_Reels_Bonus = new CReelTreasuresOfCleopatra[ReelsCount];
        m_SpinedReels = new int[ReelsCount];

        for (int i = 0; i < ReelsCount; i++)
        {
            CReelTreasuresOfCleopatra Reel = BaseReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(transform); // 20.07.2022
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax)); // 19.07.2022
            m_Reels_Base[i] = Reel;
        }

        for (int i = 0; i < ReelsCount; i++)
        {
            CReelTreasuresOfCleopatra Reel = BonusReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(transform); // 20.07.2022
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax)); // 19.07.2022
            m_Reels_Bonus[i] = Reel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }

    /// <summary>
    /// All spinning, stopping and scatter extension go through m_Reels, so the switch must happen
    /// before the next StartSpin. The other set's symbols are hidden.
    /// </summary>
    public void SetCurrentReel(bool IsBonusGameActive)
    {
        if (!IsBonusGameActive)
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
    /// Visibility is changed on each symbol's GameObject rather than on the reel object.
    /// </summary>
    private void SetVisibleStatusReel(CReelTreasuresOfCleopatra[] ReelList, bool IsVisible)
    {
        foreach (CReelTreasuresOfCleopatra Reel in ReelList)
        {
            foreach (CSymbolTreasuresOfCleopatra Symbol in Reel.m_Symbols)
            {
                Symbol.gameObject.SetActive(IsVisible);
            }
        }
    }
   
    /// <summary>
    /// The label counters start at zero. One CPayLine is made for each configured line, and index i
    /// ties m_PayLines[i] to PayLinesConfig cell list i, the same pairing CheckPayLines uses.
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

        int PayLineCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[PayLineCount];

        for (int i = 0; i < PayLineCount; i++)
        {
            CPayLine Line   = GameObject.Instantiate<CPayLine>(PayLineBase);
            Line.Init(this, i, PayLineCount, PayLinesConfig.GetLineColor(i), 
                      PayLinesConfig.GetLineCells(i), false,
                      PayLinesConfig.LeftLabelX,
                      PayLinesConfig.RighLabelX, true, true);
            Line.GetComponent<Transform>().SetParent(transform); // 20.07.2022
            m_PayLines[i]   = Line;
        }
    }

    /// <summary>
    /// A scatter line is built for each scatter win from the cells found, with the scatter colour
    /// and the sixth argument set to true. It is referenced only by its won-line entry, not by
    /// m_PayLines.
    /// </summary>
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine Line   = GameObject.Instantiate<CPayLine>(PayLineBase);
        Line.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true,
                  PayLinesConfig.LeftLabelX,
                  PayLinesConfig.RighLabelX, true, true);
        Line.GetComponent<Transform>().SetParent(transform); // 20.07.2022
        return Line;
    }
    
    /// <summary>
    /// Sized reels by rows. Entries stay null until symbols land, which is why several loops skip
    /// null symbols.
    /// </summary>
    private void InitSymbols()
    {
        m_Symbols = new CSymbolTreasuresOfCleopatra[ReelsCount, SymbolsCount];
    }

	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolTreasuresOfCleopatra _Symbol)
	{
        // Landings with a row index outside 0 to SymbolsCount - 1 are ignored and do not count
        // toward the reel finishing.
        if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
        {
            m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
            m_SpinedReels[_ReelIndex]++;

            // m_ScatterCount accumulates every scatter landed on any reel during this spin.
            if (_Symbol.GetSymbolType() == ESymbolTypeTreasuresOfCleopatra.ST_SCATTER)
            {
                m_ScatterCount++;
            }

            int ReelCount = m_Reels.Length;
            // This part runs once per reel, when that reel's last row lands.
            if (m_SpinedReels[_ReelIndex] == SymbolsCount) // Если реел докрутился до конца  // 25.07.2022
            {
                bool IsScatter = false; // Есть ли скаттер
                for (int i = 0; i < SymbolsCount; i++)
                {
                    if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeTreasuresOfCleopatra.ST_SCATTER)
                    {
                        IsScatter = true;
                        break;
                    }
                }

                // Reels still to finish in check order. With five reels LeftToRight, reel 1 leaves
                // 3. Read RightToLeft, reel 1 leaves 1.
                int RemainingReels = (CheckType == ECheckPayLinesType.LeftToRight) ? ReelCount - _ReelIndex - 1 : _ReelIndex;
                // The anticipation sound plays only if this reel shows a scatter and enough reels
                // remain to reach three. For example, 1 scatter so far with 2 reels left gives 3,
                // so Scatters[0] plays.
                bool HasPossiblyResult = (IsScatter && (m_ScatterCount + RemainingReels >= 3));
                // Scatters is indexed by count minus one. IsScatter guarantees a count of at least
                // 1, so the list needs an entry for each count that can be reached.
                AudioClip Sound = HasPossiblyResult ? Scatters[m_ScatterCount - 1] : ReelStop; // 19.07.2022
                m_Audio.PlayOneShot(Sound);

                // With two or more scatters and reels still to go, the remaining reels are
                // extended once per spin, unless StopSpin has already cleared the permission.
                if (m_CanContinueSpin && m_ScatterCount >= 2 && RemainingReels > 0)
                {
                    // The bonus spin loop replaces the scatter sound only after that sound's
                    // length has passed.
                    StartCoroutine(DelayAction(Sound.length , () => // Ждем пока доиграет скаттер // 25.07.2022
                    {
                        m_Audio.Stop();
                        m_Audio.PlayOneShot(ReelSpinBonus); // 25.07.2022
                    }));

                    // With the default 1.5, three remaining reels get continue delays of 1.5, 2.25
                    // and 3.0 seconds.
                    float ReelDelayTime = ScatterSpinTime; // 25.07.2022
                    for (int i = 1; i <= RemainingReels; i++)
                    {
                        // The index steps away from the finished reel in the check direction,
                        // forward for LeftToRight and backward otherwise.
                        m_Reels[(CheckType == ECheckPayLinesType.LeftToRight) ? _ReelIndex + i : _ReelIndex - i].СontinueSpin(ReelDelayTime, ScatterSpinSpeed); // 25.07.2022
                        ReelDelayTime += ScatterSpinTime / 2; // 25.07.2022
                    }

                    m_CanContinueSpin = false;
                }
            }
        } 
	}

	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolTreasuresOfCleopatra _Symbol)
	{
        // The test is "<= 0" so that a count taken below zero by extra stop reports still triggers
        // scoring.
        m_SpinedSymbolsCount--;

        if (m_SpinedSymbolsCount <= 0)
        {
            //----- 18.07.2022
            m_Audio.Stop();

            // Scoring waits for the stop sound to finish. The stop button is hidden only after
            // CheckPayLines has run.
            StartCoroutine(DelayAction(ReelStop.length , () =>
            {             
                CheckPayLines();
                StopSpinButton.gameObject.SetActive(false);
                m_CanShowStopSpinButton = false;
            }));
            //-----
        }
	}

    /// <summary>
    /// Handles the bonus panel closing. The new bonus flag is saved before the effects are cleared.
    /// A finished bonus marks the next Take or Close for an ad, clears the bonus icon and starts
    /// the Take/Risk blink. An active bonus spins again after CheckBonusGameIcon's delay, and
    /// anything else spins at once.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {      
        bool IsBonusGameActive = _IsBonusGameActive;
        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // Новый спин
        m_IsAutoSpin = false;

        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeTreasuresOfCleopatra.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else if (IsBonusGameActive)
        {
            float TimeOffset = CheckBonusGameIcon();
            StartCoroutine(DelayAction(TimeOffset, () =>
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
    /// While a card is being resolved, neither Take nor Risk can be pressed.
    /// </summary>
    public void OnRiskGameCardSelected()
    {
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    /// <summary>
    /// A loss zeroes the win and swaps Risk for the close button. A win doubles the sum, for
    /// example 40 becomes 80. A dead heat keeps the sum but re-enables Take. The Take/Risk blink
    /// restarts after both a win and a dead heat.
    /// </summary>
    public void OnRiskGameFinished(ERiskResult _Result)
    {
        RiskButton.interactable = true;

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
        }
        else
        {
            TakeButton.interactable = true;
            PlayWaitingTakeWon();

            if (_Result != ERiskResult.RR_DeadHeat)
            {
                m_WinSum = m_WinSum * 2;
                WinText.text = m_WinSum.ToString();
                SetTournamentsWin(m_WinSum);

                SavePlayerStates();
                m_Audio.PlayOneShot(RiskWon);
            }
        }
    }

    /// <summary>
    /// After the risk panel is gone, credits are checked first, which may lower the bet or end the
    /// game, and then the tournament state.
    /// </summary>
    public void OnRiskGameHided()
    {
        CheckCredits();
        CheckTournamentsGame(); 
    }

    /// <summary>
    /// Leaving waits ExitTimeout so the click sound can play, and shuts down ads before the scene
    /// loads.
    /// </summary>
    public override void ExitToLobby()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);

        StartCoroutine(DelayAction(ExitTimeout, () =>
        {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown(); // Отключаем баннеры
            }

            SceneManager.LoadScene("Lobby");
        }));
    }

    public override void ExitToFreeCredits()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);

        StartCoroutine(DelayAction(ExitTimeout, () =>
        {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown(); // Отключаем баннеры
            }

            UserManager.Instance.SetPreviorsScene("Slot1");
            SceneManager.LoadScene("FreeCredits");
        }));
    }
    
    public override void ExitToTournaments()
    {
        m_ButtonsAudio.PlayOneShot(BackClose); // 17.07.2022

        StartCoroutine(DelayAction(ExitTimeout, () =>
            {
                if (m_AdsSystem != null)
                {
                    m_AdsSystem.Shutdown(); // Отключаем баннеры
                }

                SceneManager.LoadScene("TournamentsMenu");
            }));
    }

    /// <summary>
    /// Increment and decrement only pass the new value on. The setters apply the click debounce and
    /// the range checks.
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
    /// Debug entry into the bonus with one spin. The panel is shown with the old flag before the
    /// flag is set true, in the same order as the scatter trigger in HideWonEffect.
    /// </summary>
    public void OnCheatBonusButtonClick()
    {
        m_BonusSpinCount = 1;
        m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
        if (m_IsTournamentActive && !m_IsBonusGameActive)
        {
            m_TournamentGame.SetUIVisible(false, true);
        }
        m_IsBonusGameActive = true;
    }

    public void OnCheatSwitchEffectButtonClick()
    {
        DebugPanel.SetActive (!DebugPanel.activeSelf);
    }

    /// <summary>
    /// Opening the info menu ends any won-line cycle and refreshes the pay table for the current
    /// bet and line count.
    /// </summary>
    public void OnInfoButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_MenuInfo.ShowInfoMenu();
        TryUpdateMenuInfo();

        m_ButtonsAudio.PlayOneShot(InfoClose);
    }

    /// <summary>
    /// Auto mode does not spin by itself. CheckPayLines or HideWonEffect start the next spin after
    /// AutoSpinTimeout, so enabling it mid-spin makes that spin's result continue automatically.
    /// </summary>
    public void OnAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        m_IsAutoSpin = true;

        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(true);
        SpinButton.interactable = false;
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;

        m_ButtonsAudio.PlayOneShot(AutoStart); // 17.07.2022
    }

    /// <summary>
    /// If a win cycle is running, that win is still waiting for a decision, so Take, Risk and Spin
    /// are offered instead of the auto button.
    /// </summary>
    public void OnStopAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        m_IsAutoSpin = false;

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

        m_ButtonsAudio.PlayOneShot(AutoStop); // 17.07.2022
    }

    /// <summary>
    /// An open risk panel is closed first, then the blink stops and the win is banked. A video ad
    /// may follow if a bonus has just finished.
    /// </summary>
    public void OnTakeButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        if (m_IsRiskGameActive)
        {
            OnCloseRiskButtonClick();
        }

        StopWaitingEfect();

        TakeButton.gameObject.SetActive(false);
        RiskButton.gameObject.SetActive(false);
        TakeWin();

        TryShowVideoAds();
    }

    /// <summary>
    /// Unlike the other buttons, Risk has no debounce check. It ends the won-line cycle before the
    /// risk panel opens.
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
    /// Both Take and Risk are hidden and made interactable again for the next win. m_WinSum is not
    /// changed here, so OnTakeButtonClick still calls TakeWin afterwards.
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

    //--------------------------------------------------
    // Private Methods
    private void TakeWin()
    {
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_Credits += m_WinSum;

        if ((m_WinSum > 0) && (m_Credits > 0))
        {
            m_Audio.PlayOneShot(TakeWon); // 17.07.2022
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
    /// Lowers the bet index first and then the line count until the total bet fits credits plus
    /// pending win. For example, with bets 1, 2, 5 at index 2, 10 lines and 25 available: 50 fails,
    /// 20 fits at index 1, and 10 lines stay. Index 0 is accepted even if it does not fit. If no
    /// line count from the current one down to 1 fits, the game ends.
    /// </summary>
    private bool CheckCredits()
    {
        if (m_IsTournamentActive)
        {
            return true;
        }

        bool EnoughCredits = false;
        int AvaibleCredits = m_Credits + m_WinSum;
        for (int i = m_BetLineIndex; i >= 0; i--)
        {
            if (GetBetByIndex(i) * m_ActivePayLinesCount <= AvaibleCredits || i == 0)  // 15.07.2022
            {
                m_BetLineIndex = i;
                break;
            }

        }

        // еще раз проверяем достаточно ли кредитов
        for (int i = m_ActivePayLinesCount; i >= 1; i--)
        {
            if (GetBet() * i <= AvaibleCredits) // 15.07.2022
            {
                m_ActivePayLinesCount = i;
                EnoughCredits = true;
                break;
            }
        }

        UpdateBetLineControls();

        if (!EnoughCredits)
        {
            GameOver();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Every control is disabled. The game over menu is shown, or in a tournament the tournament is
    /// closed and its final score shown.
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
    /// Accepts 1 to m_PayLines.Length lines. The old active lines are hidden and the first _Count
    /// lines shown, and ShowLine is told whether the info menu is visible.
    /// </summary>
    private void SetActivePayLinesCount(int _Count)
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        if (_Count < 1 || _Count > m_PayLines.Length)
        {
            return;
        }

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            m_PayLines[i].HideLine();
        }

        m_ActivePayLinesCount = _Count;

        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);
        }

        UpdateBetLineControls();
        TryUpdateMenuInfo();

        m_ButtonsAudio.PlayOneShot(Lines); // 17.07.2022
        SavePlayerStates();
    }

    /// <summary>
    /// Accepts indexes 0 to BetLineConfig.Length - 1. The new bet is shown, saved and pushed to the
    /// pay table if it is open.
    /// </summary>
    private void SetBetLineIndex(int _Index)
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        if (_Index < 0 || _Index >= BetLineConfig.Length)
        {
            return;
        }

        m_BetLineIndex = _Index;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        UpdateBetLineControls();
        TryUpdateMenuInfo();

        m_ButtonsAudio.PlayOneShot(Bet); // 17.07.2022
        SavePlayerStates();
    }

    /// <summary>
    /// Refreshes the bet texts and button states. Raising lines or bet is allowed only if the next
    /// step's total still fits credits: with bet 2, 10 lines and 21 credits, an 11th line needs 22
    /// and is refused.
    /// </summary>
    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        // 15.07.2022
        bool EnableClickPaylines = (m_ActivePayLinesCount < m_PayLines.Length) && !(GetBet() * (m_ActivePayLinesCount + 1) > m_Credits); // === Добавление линий
        bool EnableClickBet = (m_BetLineIndex < BetLineConfig.Length - 1) && !(GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount > m_Credits);  // === Повышение ставки
        // 15.07.2022

        bool CanChangeValue = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0; // 15.07.2022
        IncLinesButton.interactable = CanChangeValue && EnableClickPaylines; // 15.07.2022
        IncBetLineButton.interactable = CanChangeValue && EnableClickBet;  // 15.07.2022
        DecLinesButton.interactable = CanChangeValue && m_ActivePayLinesCount > 1; // 15.07.2022 кнопка Минус линии 
        DecBetLineButton.interactable = CanChangeValue && m_BetLineIndex > 0; // 15.07.2022

        // Lines past the active count are kept hidden on every refresh.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
        {
            m_PayLines[i].HideLine();
        }
    }

    /// <summary>
    /// In a tournament, the bet and credit controls and all pay lines are hidden.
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
            for (int i = 0; i < m_PayLines.Length; i++)
            {
                m_PayLines[i].HideLine();
            }
        }
    }

    /// <summary>
    /// The pay table is refreshed only while the info menu is active.
    /// </summary>
    private void TryUpdateMenuInfo()
    {
        if (!m_MenuInfo.isActiveAndEnabled)
        {
            return;
        }

        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }



    /// <summary>
    /// Grid coordinates are centred using integer halves. With 5 reels, reel 0 maps to -2 * 1.4 =
    /// -2.8 and reel 2 to 0. Rows follow the same rule with the cell height.
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 Pos = new Vector2((_Coord.x - (ReelsCount / 2)) * CellSize.x,
                                  (_Coord.y - (SymbolsCount / 2)) * CellSize.y);
        return Pos;
    }

    /// <summary>
    /// Each call takes the next label slot for that row and alternates around the centre.
    /// Successive calls give steps 0, -1, +1, -2, +2, which with the default size is 0, -0.258,
    /// 0.258, -0.516, 0.516.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float OffsetSize = CellSize.y / LabelOnSymbol;
        int OffsetCount = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex] = OffsetCount + 1;

        if (OffsetCount % 2 != 0)
        {
            OffsetCount = -(OffsetCount) - 1;
        }

        float Offset = (OffsetCount / 2) * OffsetSize;
        return Offset;
    }

    /// <summary>
    /// Same alternation as the left side, with its own counters, so left and right labels stack
    /// independently.
    /// </summary>
    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float OffsetSize = CellSize.y / LabelOnSymbol;
        int OffsetCount = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex] = OffsetCount + 1;

        if (OffsetCount % 2 != 0)
        {
            OffsetCount = (OffsetCount) * -1 - 1;
        }

        float Offset = (OffsetCount / 2) * OffsetSize;
        return Offset;
    }

    /// <summary>
    /// Scores the landed grid. Each active line is walked from its first cell, then scatters are
    /// counted over the whole grid, and the total is shown and saved. Control then passes to the
    /// credit check, the bonus text, and finally the won-line cycle, the next bonus step or the
    /// next auto-spin.
    /// </summary>
    private void CheckPayLines()
    {
        // Every payout in a bonus spin is tripled.
        int Multiplier = (IsBonusGameActive()) ? 3 : 1;

        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;

        m_WonLines.Clear();

        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            List<int>  Symbols = new List<int>();
            List<CSymbolTreasuresOfCleopatra> SymbolList = new List<CSymbolTreasuresOfCleopatra>();

            List<int>  WildSymbols = new List<int>();
            List<CSymbolTreasuresOfCleopatra> WildSymbolList = new List<CSymbolTreasuresOfCleopatra>();            
            CSymbolTreasuresOfCleopatra BaseSymbol = null;
            ESymbolTypeTreasuresOfCleopatra BaseSymbolType = ESymbolTypeTreasuresOfCleopatra.ST_INVALID;

            Vector2[] Cells = PayLinesConfig.GetLineCells(i);
            // The first cell is the last one for RightToLeft, and later cells count down from it.
            int FirstIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : Cells.Length - 1; // 14.07.2022   При проверке комбинации проверять справа налево
        
            Symbols.Add(FirstIndex);
            bool HasWild = false;

            BaseSymbol = m_Symbols[(int)Cells[FirstIndex].x, (int)Cells[FirstIndex].y];
            BaseSymbolType = BaseSymbol.GetSymbolType();
            // SymbolType holds the first non-wild type seen. It stays ST_INVALID while the run has
            // only wilds, so any symbol may still join.
            ESymbolTypeTreasuresOfCleopatra SymbolType = (BaseSymbolType == ESymbolTypeTreasuresOfCleopatra.ST_WILD) ? ESymbolTypeTreasuresOfCleopatra.ST_INVALID : BaseSymbolType;

            SymbolList.Add(BaseSymbol);

            if (BaseSymbolType == ESymbolTypeTreasuresOfCleopatra.ST_WILD)
            {
                WildSymbols.Add(FirstIndex);
                WildSymbolList.Add(BaseSymbol);
                HasWild = true;                
            }

            // Начинаем с 1, так как 0 полученный в BaseSymbol
            for (int j = 1; j < Cells.Length; j++)
            {
                // For RightToLeft, step j reads cell FirstIndex - j, walking the line backward.
                int NextIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? j : FirstIndex - j;  // 14.07.2022   При проверке комбинации проверять справа налево
                CSymbolTreasuresOfCleopatra Symbol = m_Symbols[(int)Cells[NextIndex].x, (int)Cells[NextIndex].y];
                ESymbolTypeTreasuresOfCleopatra Type = Symbol.GetSymbolType();

                // Подряд не может идти два разных + десантника не может быть частью линий
                if ((Type == ESymbolTypeTreasuresOfCleopatra.ST_SCATTER) || (SymbolType == ESymbolTypeTreasuresOfCleopatra.ST_SCATTER))
                {
                    break;
                }


                // Если текущий !не вайл и в прошлый !не вайл !не инвайлид и не крадут одинаковые иконки то выход.
                if ((SymbolType != ESymbolTypeTreasuresOfCleopatra.ST_INVALID) && (SymbolType != Type) && (Type != ESymbolTypeTreasuresOfCleopatra.ST_WILD))
                {
                    break;
                }

                // Wilds never change the paying type or BaseSymbol. They only set HasWild, which
                // doubles the cost.
                if (Type != ESymbolTypeTreasuresOfCleopatra.ST_WILD)
                {
                    SymbolType = Type;
                    BaseSymbol = Symbol;
                }
                else
                {
                    HasWild = true;
                }

                Symbols.Add(NextIndex);
                SymbolList.Add(Symbol);

                // Only the leading run of wilds is collected. WildSymbols.Count == j holds only
                // while every earlier cell was wild, and BaseSymbolType holds the previous cell's
                // type.
                if (BaseSymbolType == ESymbolTypeTreasuresOfCleopatra.ST_WILD && Type == ESymbolTypeTreasuresOfCleopatra.ST_WILD && WildSymbols.Count == j)
                {
                    WildSymbols.Add(NextIndex);
                    WildSymbolList.Add(Symbol);
                }

                BaseSymbolType = Type;
            }

            // This local hides the row count inside the loop. The scatter scan below is outside
            // the loop and uses the row count.
            int SymbolsCount = Symbols.Count;
            // BaseSymbol is the last non-wild symbol in the run, or the first wild if the run is
            // all wilds. Its minimum size gates the line payout.
            int MinSymbolForCost = BaseSymbol.GetMinSize();

            int WildSymbolsCount = WildSymbols.Count;
            // Without wilds the threshold is the reel count, which a wild count of zero can never
            // reach, so only the symbol run length decides.
            int MaxSymbolForCost = GetReelsCount(); // 15.07.2022  ReelsCount

            if (WildSymbolsCount > 0)
            {
                MaxSymbolForCost = WildSymbolList[0].GetMinSize();
            }

            // A line pays if either the full run reaches the symbol's minimum or the leading wilds
            // reach the wild's minimum.
            if ((SymbolsCount < MinSymbolForCost) && (WildSymbolsCount < MaxSymbolForCost))
            {
                continue;
            }

            // For W W A A B read LeftToRight, the run is four symbols of type A and two leading
            // wilds, so Cost is A's cost for 4 times the bet times 2, tripled in a bonus.
            int CostMul = (HasWild) ? 2 : 1;
            int Cost = BaseSymbol.GetCost(SymbolsCount) * GetBet() * CostMul * Multiplier; // 15.07.2022
            int WildCost = 0;

            if (WildSymbolsCount != 0)
            {
                WildCost = WildSymbolList[0].GetCost(WildSymbolsCount) * GetBet() * Multiplier; // 15.07.2022
            }

            // The full run pays only if it beats the leading-wild payout. On a tie, the wild-only
            // payout is taken.
            if (Cost > WildCost)
            {
                float ShowTime = WonEffectTime;
                EWonType WinType = EWonType.WT_BASE;
                // An all-wild run indexes the sound lists as ST_WILD. The lists are indexed by
                // symbol type value, so they need an entry for each type that can win.
                if (SymbolType == ESymbolTypeTreasuresOfCleopatra.ST_INVALID) SymbolType = ESymbolTypeTreasuresOfCleopatra.ST_WILD;
                AudioClip Sound = IconsWonShort[(int)SymbolType];

                if (SymbolsCount > ShortWonEffectIconCount && SymbolsCount < ExtraWonEffectIconCount)
                {
                    ShowTime = WonEffectTime;
                    WinType = EWonType.WT_BASE;
                    Sound = IconsWonMiddle[(int)SymbolType];
                }
                else if (SymbolsCount >= ExtraWonEffectIconCount)
                {
                    ShowTime = ExtraWonEffectTime;
                    WinType = EWonType.WT_EXTRA;
                    Sound = IconsWonLong[(int)SymbolType];
                }
                
                // Greying happens only before the first entry is added, so the whole grid is
                // greyed once per check.
                SetGreyscaleIconMode();
          
                foreach (CSymbolTreasuresOfCleopatra Symbol in SymbolList)
                {
                    Symbol.ShowWonEffect(WinType);
                }

                m_WonLines.Add(new CWonLineTreasuresOfCleopatra(Cost, m_PayLines[i], Symbols, SymbolList, ShowTime, WinType, m_Audio, Sound));
                m_WinSum += Cost;                                            
            }
            else
            {
                // The wild branch pays and records only the leading wilds, but every symbol of the
                // full run gets the base effect.
                SetGreyscaleIconMode();
                AudioClip Sound = IconsWonShort[(int)ESymbolTypeTreasuresOfCleopatra.ST_WILD];

                if (WildSymbolsCount > ShortWonEffectIconCount && WildSymbolsCount < ExtraWonEffectIconCount)
                {
                    Sound = IconsWonMiddle[(int)ESymbolTypeTreasuresOfCleopatra.ST_WILD];
                }
                else if (WildSymbolsCount >= ExtraWonEffectIconCount)
                {
                    Sound = IconsWonLong[(int)ESymbolTypeTreasuresOfCleopatra.ST_WILD];
                }

                foreach (CSymbolTreasuresOfCleopatra Symbol in SymbolList)
                {
                    Symbol.ShowWonEffect(EWonType.WT_BASE);
                }

                m_WonLines.Add(new CWonLineTreasuresOfCleopatra(WildCost, m_PayLines[i], WildSymbols, WildSymbolList, WonEffectTime, EWonType.WT_BASE, m_Audio, Sound));
                m_WinSum += WildCost;
            }
        }

        // SCATTER
        List<Vector2> ScatterCells = new List<Vector2>();
        List<int>  ScatterSymbols = new List<int>();
        List<CSymbolTreasuresOfCleopatra> ScatterList = new List<CSymbolTreasuresOfCleopatra>();

        int ScatterListCount = 0;
        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                CSymbolTreasuresOfCleopatra Symbol = m_Symbols[i, j];

                if (Symbol.GetSymbolType() != ESymbolTypeTreasuresOfCleopatra.ST_SCATTER)
                {
                    continue;
                }

                ScatterCells.Add(new Vector2(i, j));
                ScatterList.Add(Symbol);

                // Indices are simply 0, 1, 2 and so on, matching positions in ScatterList.
                ScatterSymbols.Add(ScatterListCount++);
            }
        }

        // Если можно использовать десантника в выграшной комбинации
        if (ScatterList.Count > 0 && ScatterList[0].GetMinSize() <= ScatterListCount)
        {
            SetGreyscaleIconMode();
            CPayLine Line = CreateScatterLine(ScatterCells);
            int Cost = ScatterList[0].GetCost(ScatterListCount) * GetBet() * (int)m_ActivePayLinesCount * Multiplier; // 15.07.2022

            AudioClip StopSound = ScatterListCount >= 3 ? IconsWonScatterLong : IconsWonScatter; // 19.07.2022

            // Three or more scatters are shown as a scatter win, and Take and Risk are locked
            // because the end of the cycle opens the bonus.
            if (ScatterListCount >= 3)
            {
                m_WonLines.Add(new CWonLineTreasuresOfCleopatra(Cost, Line, ScatterSymbols, ScatterList, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, StopSound));

                TakeButton.interactable = false;
                RiskButton.interactable = false;
            }
            else
            {
                // Плюшка когда < 3
                m_WonLines.Add(new CWonLineTreasuresOfCleopatra(Cost, Line, ScatterSymbols, ScatterList, ScatterEffectTime, EWonType.WT_BASE, m_Audio, StopSound));

                foreach (CSymbolTreasuresOfCleopatra Symbol in ScatterList)
                {
                    Symbol.ShowWonEffect(EWonType.WT_BASE);
                }
            }
            m_WinSum += Cost;
        }

        // SCATTER
        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);
        SavePlayerStates();

        // Если в турнире то не проверяем кредит и проверяем наличия игр
        if (!m_IsTournamentActive && !CheckCredits())
        {
            return;
        }

        if (m_IsBonusGameActive)
        {
            m_BonusGame.SetWinText(m_WinSum);
        }

        // With no win and a tournament that cannot continue, the game is already over.
        if ((m_WonLines.Count == 0) && !CheckTournamentsGame())  // 15.07.2022 Если в турнире то нельзя запускать автоспины
        {
            return;
        }

        // Manual play gets Spin back at once. Auto mode keeps it locked.
        if (!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }

        // A win starts the effect cycle. With no win, a bonus moves to its next spin or its
        // finish, and auto mode banks and spins again after AutoSpinTimeout.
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
            float TimeOffset = CheckBonusGameIcon();
            StartCoroutine(DelayAction(TimeOffset, () =>
            {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin)
        {
            TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, () =>
            {
                StartSpin();
            }));
        }
    }

    /// <summary>
    /// Runs only in grayscale mode and only while no won line has been recorded yet.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
        {
            return;
        }

        foreach (var Simvol in m_Symbols)
        {
            if (Simvol != null)
            {
                Simvol.SetGrayScaleMode();
            }
        }
    }
    
    /// <summary>
    /// Restarts the cycle at the first won line with a fresh timer. Bonus background music pauses
    /// until the cycle ends.
    /// </summary>
    private void ShowAllWonEffects()
    {
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0.0f;
        m_WonLinesIndex = 0;

        if (m_IsBonusGameActive)
        {
            m_BonusBackAudio.Pause();
        }

        ShowWonEffect();
    }

    /// <summary>
    /// Stops current audio and resets every pay line, symbol and recorded won line to its idle
    /// look.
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

        foreach (CSymbolTreasuresOfCleopatra Symbol in m_Symbols)
        {
            if (Symbol != null)
            {
                Symbol.SetBaseColor();
                Symbol.HideWonEffect();
            }
        }

        if (m_WonLines != null)
        {
            foreach (CWonLineTreasuresOfCleopatra Line in m_WonLines)
            {
                Line.HideWonEffect(false);
            }
        }
    }

    /// <summary>
    /// Needs at least one entry in m_WonLines. The timeout is the line's own show time on the first
    /// pass and WonEffectShowSecondTime afterwards. A scatter entry first clears every symbol's
    /// individual effect.
    /// </summary>
    private void ShowWonEffect()
    {
        SetDarkColor();

        CWonLineTreasuresOfCleopatra LineEffect = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = (m_IsWonEffectShowFirstTime) ? LineEffect.GetShowTime() : WonEffectShowSecondTime;

        if (LineEffect.IsScatter())
        {
            foreach (CSymbolTreasuresOfCleopatra Symbol in m_Symbols)
            {
                Symbol.HideWonEffect();
            }
        }

        LineEffect.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Advances to the next won line, or ends the cycle when the list is exhausted.
    /// </summary>
    private void HideWonEffect()
    {
        m_WonEffectTime = 0.0f;
        // The scatter entry, when present, is added after all pay lines, so it is shown last and
        // decides the branch at the end of the cycle.
        bool IsScatter = m_WonLines[m_WonLinesIndex].IsScatter();

        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        m_WonLinesIndex++;

        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
        }
        else
        {
            m_IsWonEffectEnabled = false;
            // Records whether the pass that just ended was the first, before later passes switch
            // to the short timing.
            bool NextShowIsFirst = m_IsWonEffectShowFirstTime;
            m_IsWonEffectShowFirstTime = false;
            m_WonLinesIndex = 0;

            foreach (CPayLine PayLine in m_PayLines)
            {
                PayLine.HideOutLines();
                PayLine.SetLabelBaseColor();
            }

            if (m_IsBonusGameActive)
            {
                m_BonusBackAudio.Play();
            }

            // A scatter win opens the bonus. Outside a bonus the spin count is set to
            // BonusSpinCount. Inside one it is added, so 3 spins left plus 10 gives 13.
            if (IsScatter)
            {
                SetDarkColor();

                if (!m_IsBonusGameActive)
                {
                    m_BonusSpinCount = BonusSpinCount;
                }
                else
                {
                    m_BonusSpinCount += BonusSpinCount;
                }

                // The panel receives the flag as it was before this trigger, so it can tell a new
                // bonus from a retrigger. The flag is set and saved afterwards.
                m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
                if (m_IsTournamentActive && !m_IsBonusGameActive)
                {
                    m_TournamentGame.SetUIVisible(false, true);
                }

                m_IsBonusGameActive = true;
                SavePlayerStates();
            }
            else if (m_IsBonusGameActive)
            {
                float TimeOffset = CheckBonusGameIcon();
                StartCoroutine(DelayAction(TimeOffset, () =>
                {
                    OnBonusEffectFinished();
                }));
            }
            else if (m_IsAutoSpin)
            {
                // Auto mode banks the win. If the tournament still allows play, the next spin
                // follows after AutoSpinTimeout.
                TakeWin();
                if (!CheckTournamentsGame())
                {
                    return;
                }

                StartCoroutine(DelayAction(AutoSpinTimeout, () =>
                {
                    StartSpin();
                }));
            }
            else
            {
                // Manual play keeps looping the effects until Take or Risk. The blink starts only
                // once, at the end of the first pass.
                ShowAllWonEffects();

                if (NextShowIsFirst)
                {
                    // 17.07.2022
                    PlayWaitingTakeWon();
                }
            }
        }
    }

    /// <summary>
    /// Symbols darken only in grayscale mode, but pay-line labels darken in every case.
    /// </summary>
    private void SetDarkColor()
    {
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolTreasuresOfCleopatra Symbol in m_Symbols)
            {
                Symbol.SetDarkColor();
            }
        }

        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.SetLabelDarkColor();
        }
    }

    /// <summary>
    /// Shows the bonus panel in its finished state. Take and Risk replace the auto controls so the
    /// bonus total can be banked or risked.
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
    /// Waits the given seconds, then runs the callback. The coroutine belongs to this component, so
    /// it runs only while this component's object is active.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    /// <summary>
    /// Saves the current state and returns a delay of zero, which callers pass to DelayAction
    /// before the next bonus step.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        SavePlayerStates();
        return 0.0f;
    }

    /// <summary>
    /// Finishes the bonus when no spins remain, otherwise spins again.
    /// </summary>
    private void OnBonusEffectFinished()
    {
        if (m_BonusSpinCount <= 0)
        {
            FinishBonusGame();
        }
        else
        {
            StartSpin();
        }
    }

    /// <summary>
    /// The previous rescheduling coroutine is stopped so only one blink loop keeps restarting
    /// itself.
    /// </summary>
    private void PlayWaitingTakeWon()
    {
        TakeButton.interactable = true;
        RiskButton.interactable = true;
        m_IsWaitingEnabled = true;
        if (m_WaitingCoroutine != null)
        {
            StopCoroutine(m_WaitingCoroutine);
        }
        PlayWaitingEffect();
    }

    /// <summary>
    /// Schedules four toggles at 0, 0.5, 1.0 and 1.5 seconds for the default 2-second cycle. Even
    /// steps light Take and odd steps light Risk. The method then calls itself again after the full
    /// cycle while waiting stays enabled.
    /// </summary>
    private void PlayWaitingEffect()
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }

        float BlyatTime = 0.0f;
        for (int i = 0, n = 4; i < n; i++)
        {
            BlyatTime = PlayWaitingEffectTime / n * i;
            bool IsTakeEnabled = i % 2 == 0;

            StartCoroutine(DelayAction(BlyatTime, () =>
            {
                SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
            }));
        }

        m_Audio.PlayOneShot(WaitingTakeWon);

        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () =>
            {
                PlayWaitingEffect();
            }));
    }

    /// <summary>
    /// Both sprites are reset while the flag is still true, because SetTakeRiskButtonSprite ignores
    /// calls once it is false. Clearing the flag afterwards turns any toggles still pending into
    /// no-ops.
    /// </summary>
    private void StopWaitingEfect()
    {
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;   //при выборе риск после кнопки квадрата запускает снова режим ожидания                                   
    }

    /// <summary>
    /// Sprites change only while the waiting blink is enabled.
    /// </summary>
    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }

        TakeButton.image.sprite = (_IsTakeEnabled) ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = (_IsRiskEnabled) ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }    

    /// <summary>
    /// Single-player state goes to ObscuredPrefs for the bonus fields and to UserManager for lines,
    /// bet, win and credits. In a tournament, only win and bonus fields are handed to the
    /// tournament game, so credits are not persisted.
    /// </summary>
    public override void SavePlayerStates()
    {
        if (!m_IsTournamentActive)
        {
            ObscuredPrefs.SetBool("IsBonusGameActive", this.m_IsBonusGameActive);
            ObscuredPrefs.SetInt("BonusIconType", this.m_BonusIconType);
            ObscuredPrefs.SetInt("BonusSpinCount", this.m_BonusSpinCount);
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
        // The tournament flag is read first, since it chooses where every other value comes from.
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

        if (!m_IsTournamentActive)
        {
            m_Credits = (ObscuredPrefs.HasKey("Credits")) ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
            // The line count always starts at UserManager's MaxLines. Credits, bet index and win
            // fall back to defaults when their keys are missing.
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = (ObscuredPrefs.HasKey("BetIndex")) ? (int)ObscuredPrefs.GetInt("BetIndex") : (int)DefaultBetIndex;
            m_WinSum = (ObscuredPrefs.HasKey("WinSum")) ? ObscuredPrefs.GetInt("WinSum") : 0;

            m_IsBonusGameActive = (ObscuredPrefs.HasKey("IsBonusGameActive")) ? (bool)ObscuredPrefs.GetBool("IsBonusGameActive") : false;
            m_BonusIconType = (ObscuredPrefs.HasKey("BonusIconType")) ? (int)ObscuredPrefs.GetInt("BonusIconType") : -1;
            m_BonusSpinCount = (ObscuredPrefs.HasKey("BonusSpinCount")) ? (int)ObscuredPrefs.GetInt("BonusSpinCount") : 0;
        }
        else
        {
            CCurrentTournamentData Data = UserManager.Instance.GetCurrentTournament();

            // A tournament starts from DefaultCredits and index 0. The bet, win, bonus fields,
            // score, spin count and time left come from the current tournament record.
            m_Credits = (int)DefaultCredits;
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
    /// Shows at most one video ad after a finished bonus, clearing the flag before the call.
    /// </summary>
    private void TryShowVideoAds()
    {
        if (!m_WasBonusGamePlaing)
        {
            return;
        }

        m_WasBonusGamePlaing = false;

        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowVideo();
        }
    }

    /// <summary>
    /// Accepts a click only if ButtonDisabledTime has passed since the last accepted one. An
    /// accepted click restarts the wait, so a second click within 0.3 seconds is ignored.
    /// </summary>
    private bool IsButtonClickEnabled()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            return false;
        }

        m_ButtonDisabledTimeout = 0.0f;

        return true;
    }

    /// <summary>
    /// The tournament helpers do nothing outside a tournament.
    /// </summary>
    private void SetTournamentsWin(int _Win)
    {
        if (!m_IsTournamentActive)
        {
            return;
        }

        m_TournamentGame.SetWin(_Win);
    }

    private void AddTournamentsScore(int _Score)
    {
        if (!m_IsTournamentActive)
        {
            return;
        }

        m_TournamentGame.AddScore(_Score);
    }

    /// <summary>
    /// A tournament that cannot continue ends the game and stops auto mode. During a bonus the
    /// check is skipped, so remaining free spins can still be played.
    /// </summary>
    private bool CheckTournamentsGame()
    {
        bool CanNotPlay = m_IsTournamentActive && !m_IsBonusGameActive && !m_TournamentGame.CanContinueGame();
        if (CanNotPlay)
        {
            m_IsAutoSpin = false;
            GameOver();
            return false;
        }

        return true;
    }

    /// <summary>
    /// The time-out is deferred while won lines are still being shown, reels are spinning or a
    /// bonus is active. The later checks in TakeWin, OnRiskGameHided and the auto flow handle it
    /// then.
    /// </summary>
    public override void OnTournamentTimeFinushed()
    {
        if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
        {
            return;
        }

        CheckTournamentsGame();
    }
}
