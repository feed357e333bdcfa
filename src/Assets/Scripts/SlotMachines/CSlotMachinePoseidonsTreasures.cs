/*
 * Runs one slot machine scene. It loads saved or tournament state, spins the reels, scores pay
 * lines and wild/scatter combinations on the settled symbol grid, then cycles win effects and lets
 * the player take the win or gamble it in the risk game. Reels report back through
 * OnSymbolFinished and OnSymbolStopped, which fill the shared m_Symbols grid and count down
 * m_SpinedSymbolsCount; when that count reaches zero, CheckPayLines runs. Update times the
 * win-effect cycle, and the end of that cycle leads to the bonus game, bonus-icon expansion, an
 * auto spin or the waiting prompt. Credits, bet, win and bonus state are written through
 * SavePlayerStates after each change so a restart or another scene can resume them.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The AudioSource this attribute guarantees is the one Start fetches into m_Audio for reel and win
/// sounds.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachinePoseidonsTreasures : CSlotMachineBase
{
    /// <summary>
    /// World size of one reel cell; CoordToPos multiplies grid offsets by it and the label offset
    /// methods divide its height.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.42f, 1.28f);
    /// <summary>
    /// Number of label slots one cell height is split into by GetLeftLabelPositionYOffset and
    /// GetRightLabelPositionYOffset.
    /// </summary>
    public static int LabelOnSymbol = 5;

    /// <summary>
    /// Credits, bet index, line count, pending win and bonus state use Anti-Cheat obscured types;
    /// SavePlayerStates persists them and LoadPlayerStates reads them back.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_Credits = 0;
    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;
    /// <summary>
    /// Win of the current round not yet added to m_Credits. TakeWin adds it to credits, a lost risk
    /// game zeroes it and a won one doubles it.
    /// </summary>
    private ObscuredInt m_WinSum = 0;
    private ObscuredBool m_IsBonusGameActive = false;
    /// <summary>
    /// Holds an ESymbolTypePoseidonsTreasures value as an int; it is -1 when nothing was saved and
    /// ST_INVALID after a bonus game ends.
    /// </summary>
    private ObscuredInt m_BonusIconType = -1;
    /// <summary>
    /// Free spins left in the bonus game. StartSpin decrements it before each bonus spin, and a new
    /// scatter win during the bonus game adds BonusSpinCount to it.
    /// </summary>
    private ObscuredInt m_BonusSpinCount = 0;

    /// <summary>
    /// Sets the direction pay lines are read in and the order reels start in; any value other than
    /// LeftToRight reads from the last cell or reel backward.
    /// </summary>
    public ECheckPayLinesType CheckType;
    public int DefaultCredits = 1000;
    public int DefaultBetIndex = 0;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2f;
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;
    /// <summary>
    /// Bounds for the UnityEngine.Random.Range offsets given to reels. Start replaces them with the
    /// values from UserManager, and the upper bound is exclusive for ints.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;
    /// <summary>
    /// Percent chance, 0 to 100, that a bonus-game reel keeps an offset that may land a wild;
    /// otherwise StartSpin asks the reel for an offset without one.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;
    /// <summary>
    /// Extra start delay per reel, so reel i starts ReelDelayTime * i seconds after the first.
    /// </summary>
    public float ReelDelayTime = 0.4f;
    public float ShowStopSpinButtonTimeOut = 1.6f;
    /// <summary>
    /// Free spins granted per scatter win; a retrigger during the bonus game adds them to the spins
    /// already left.
    /// </summary>
    public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    public float AutoSpinTimeout = 0.5f;
    public float ExitTimeout = 1.0f;

    /// <summary>
    /// Won lines of at least this many cells use the long sound and ExtraWonEffectTime.
    /// </summary>
    private int ExtraWonEffectIconCount = 5;
    /// <summary>
    /// Debounce window for the buttons checked by IsButtonClickEnabled.
    /// </summary>
    private float ButtonDisabledTime = 0.3f;
    /// <summary>
    /// Display time of each won line on every pass through the win effects after the first.
    /// </summary>
    private float WonEffectShowSecondTime = 1.0f;
    private float WonEffectTime = 2.0f;      // common win, without high frequency symbols
    private float ExtraWonEffectTime = 4.0f; // win with high frequency symbols
    private float ScatterEffectTime = 6.0f;  // win with the scatter symbols
    private bool m_IsWonEffectShowFirstTime = true;
    private float PlayWaitingEffectTime = 2.0f;

    /// <summary>
    /// Only ET_Grayscale enables the greyscale and dark tinting branches in SetGreyscaleIconMode,
    /// SetDarkColor and CheckBonusGameIcon.
    /// </summary>
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    public CReelPoseidonsTreasures[] BaseReel;
    public CReelPoseidonsTreasures[] BonusReel;
    public CPayLine PayLineBase;
    public CPayLineConfig PayLinesConfig;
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
    public Sprite TakeButtonEnabledSprite;
    public Sprite TakeButtonDisabledSprite;
    public Sprite RiskButtonEnabledSprite;
    public Sprite RiskButtonDisabledSprite;
    /// <summary>
    /// Per-line bet for each bet index. SetBetLineIndex keeps m_BetLineIndex inside its bounds, and
    /// tournaments ignore it in favour of m_TournamentBet.
    /// </summary>
    public int[] BetLineConfig;
    public CBonusGamePoseidonsTreasures m_BonusGame;
    public CRiskGamePoseidonsTreasures m_RiskGame;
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
    public AudioClip IconsWonScatter;
    public AudioClip IconsWonBonus;
    public AudioClip IconsSetBonus;
    public AudioClip RiskWon;
    public AudioClip RiskLost;
    public AudioClip WaitingTakeWon;
    public GameObject BonusBackgroundGroup;
    public CAdsSystem m_AdsSystem;
    public GameObject DebugPanel;

    //-------------------------------------------------------------------------

    private CReelPoseidonsTreasures[] m_Reels;
    /// <summary>
    /// m_Reels points to one of these two arrays; SetCurrentReel switches it between the base and
    /// bonus reels.
    /// </summary>
    private CReelPoseidonsTreasures[] m_Reels_Base;
    private CReelPoseidonsTreasures[] m_Reels_Bonus;
    private CPayLine[] m_PayLines;
    /// <summary>
    /// Visible symbol grid indexed [reel, row]. It stays empty until reels report through
    /// OnSymbolFinished, and it is what CheckPayLines and CheckBonusGameIcon read.
    /// </summary>
    private CSymbolPoseidonsTreasures[,] m_Symbols;

    /// <summary>
    /// Symbols still expected to stop in the current spin. It is summed from each reel's StartSpin
    /// result and decremented in OnSymbolStopped; zero means the reels are idle.
    /// </summary>
    private int m_SpinedSymbolsCount = 0;
    /// <summary>
    /// Per reel, how many visible rows have landed this spin; reaching SymbolsCount marks that reel
    /// as finished.
    /// </summary>
    private int[] m_SpinedReels;

    /// <summary>
    /// Per-row counters that hand out successive label slots; InitPayLines zeroes them.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;
    private int[] m_RightLabelPositionYOffsets;
    private List<CWonLinePoseidonsTreasures> m_WonLines;
    /// <summary>
    /// Index into m_WonLines of the line whose effect is showing.
    /// </summary>
    private int m_WonLinesIndex = 0;
    private bool m_IsWonEffectEnabled = false;
    /// <summary>
    /// Seconds since the last accepted button click; Update stops adding to it once it reaches
    /// ButtonDisabledTime.
    /// </summary>
    private float m_ButtonDisabledTimeout = 0.0f;
    private float m_WonEffectTime = 0.0f;
    private float m_EffectTimeout = 0.0f;
    /// <summary>
    /// Set when a manual spin starts; Update shows StopSpinButton once ShowStopSpinButtonTimeOut
    /// has passed.
    /// </summary>
    private bool m_CanShowStopSpinButton = false;
    private float m_ShowStopSpinButtonTime = 0.0f;
    private bool m_IsAutoSpin = false;
    private bool m_WasBonusGamePlaing = false;
    private bool m_IsRiskGameActive = false;
    private int m_ScatterCount = 0;
    /// <summary>
    /// Allows the scatter reel extension in OnSymbolFinished at most once per spin; StopSpin clears
    /// it so a stopped spin is not extended.
    /// </summary>
    private bool m_CanContinueSpin = false;
    /// <summary>
    /// Keeps the Take/Risk blinking loop running; SetTakeRiskButtonSprite does nothing while it is
    /// false.
    /// </summary>
    private bool m_IsWaitingEnabled = false;
    /// <summary>
    /// Handle to the repeating coroutine of PlayWaitingEffect, stopped before a new waiting loop
    /// starts.
    /// </summary>
    private Coroutine m_WaitingCoroutine;
    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;
    [HideInInspector]
    public AudioSource m_ButtonsAudio;

    //-------------------------------------------------------------------------

    // Tournaments
    //-------------------------------------------------------------------------

    public CTournamentGame m_TournamentGame;
    public ObscuredBool m_IsTournamentActive = false;
    /// <summary>
    /// Fixed per-line bet used in tournaments; LoadPlayerStates replaces it with the tournament's
    /// own bet.
    /// </summary>
    private int m_TournamentBet = 10;

    //-------------------------------------------------------------------------

    void Start()
    {
        // Banners are shown only when an ads system is assigned; the exit methods check for null
        // the same way before shutting it down.
        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        // Setup runs with vSync off and a low frame rate; Init restores vSync and a 40 fps target
        // when it finishes.
        Application.targetFrameRate = 10;

        // Each camera is looked up by object name, so objects with exactly these names must exist
        // or Find returns null.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // The key must be set before LoadPlayerStates reads ObscuredPrefs, so saved values are
        // read with the same key they were written with.
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.CryptoKey = CSlotMachineBase.AntiCheatCryptoKey;

        // LoadPlayerStates must run before Init, because InitReels picks base or bonus reels and
        // Init resumes a bonus game or tournament from the loaded flags.
        LoadPlayerStates();
        Init();
    }

    private void Init()
    {
        // Pay lines and reels must exist before the subsystems' Init calls and before
        // UpdateBetLineControls, which indexes m_PayLines.
        InitPayLines();
        InitReels();
        InitSymbols();

        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);

        m_MenuInfo.Init(this);

        SetBaseGameControlsVisible(!m_IsTournamentActive);

        // Bonus game continue
        if (m_IsBonusGameActive)
        {
            // A saved bonus game resumes only if spins are left; with zero spins it is dropped and
            // the base reels are shown again.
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

        // Tournament game continue
        if (m_IsTournamentActive)
        {
            m_TournamentGame.StartGame();
        }

        // A win saved unpaid outside a bonus game is paid into credits on load, and in a
        // tournament it is added to the score.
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

        // Created here at the end of Init; CheckPayLines clears and refills it after every spin.
        m_WonLines = new List<CWonLinePoseidonsTreasures>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;

        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    void Update()
    {
        // Runs the debounce clock that IsButtonClickEnabled compares with ButtonDisabledTime.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            m_ButtonDisabledTimeout += Time.deltaTime;
        }

        // Shows StopSpinButton once, ShowStopSpinButtonTimeOut seconds after a manual spin starts.
        // StopSpin and the end of the spin clear the flag, so on a short spin the button may never
        // appear.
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

        if (!m_IsWonEffectEnabled)
        {
            return;
        }

        // Each won line stays on screen for m_EffectTimeout seconds; HideWonEffect then moves on
        // to the next line or ends the cycle.
        m_WonEffectTime += Time.deltaTime;
        if (m_WonEffectTime > m_EffectTimeout)
        {
            HideWonEffect();
        }
    }

    /// <summary>
    /// Starts one spin of every active reel. Outside the bonus game and tournaments it charges bet
    /// times active lines, so a bet of 5 on 9 lines takes 45 credits. A bonus spin uses up one free
    /// spin instead, and a tournament spin goes through m_TournamentGame. State is saved before the
    /// reels stop, so a restart sees the charged credits and the reduced spin count.
    /// </summary>
    public void StartSpin()
    {
        m_ScatterCount = 0;
        m_CanContinueSpin = true;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;

        HideAllWonEffects();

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

        // The stop button and Auto button are offered only for manual base-game spins.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0.0f;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;

        int length = m_Reels.Length;
        for (int i = 0; i < length; i++)
        {
            // For right-to-left checking, i2 walks the reels from the last one, so reels start in
            // the direction lines are read. With ReelDelayTime 0.4 the start delays are 0, 0.4,
            // 0.8 and so on.
            int i2 = CheckType == ECheckPayLinesType.LeftToRight ? i : (length - 1 - i);
            // Range with ints excludes RandMax, so with the defaults -5 and 5 the offset is -5 to
            // 4.
            int Spin = UnityEngine.Random.Range(RandMin, RandMax);

            // Range(0, 100) returns 0 to 99. With ChanceGetScatterInBonusGame 2, only 0 and 1 keep
            // the raw offset, so about 98 of 100 reels get an offset without a scatter.
            if (m_IsBonusGameActive && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            {
                Spin = m_Reels[i2].GetSpinOffsetWithoutScatter(Spin);
            }

            // Each reel's StartSpin returns how many symbol stops it will report; the sum is what
            // OnSymbolStopped counts down.
            m_SpinedSymbolsCount += m_Reels[i2].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, Spin);

            // Resetting every landed-row counter here lets OnSymbolFinished detect when each reel
            // completes this spin.
            m_SpinedReels[i] = 0;
        }

        UpdateBetLineControls();
        SavePlayerStates();

        if (!m_IsBonusGameActive)
        {
            m_Audio.PlayOneShot(ReelSpin);
        }
    }

    /// <summary>
    /// Ends the spin early. It clears m_CanContinueSpin so no scatter extension starts, and tells
    /// every reel to stop; results still arrive through the reel callbacks.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;
        foreach (CReelPoseidonsTreasures reel in m_Reels)
        {
            reel.StopSpin();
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
        return CSlotMachineBase.ReelsCount;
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
    /// In a tournament every index returns m_TournamentBet, so the bet arrows do not change the
    /// cost there.
    /// </summary>
    public int GetBetByIndex(int BetIndex)
    {
        return m_IsTournamentActive ? m_TournamentBet : BetLineConfig[BetIndex];
    }

    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    public void SetBonusIconType(ESymbolTypePoseidonsTreasures _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypePoseidonsTreasures GetBonusIconType()
    {
        return (ESymbolTypePoseidonsTreasures)(int)m_BonusIconType;
    }

    public int GetBonusSpinCount()
    {
        return (int)m_BonusSpinCount;
    }

    /// <summary>
    /// Initialises both reel sets, gives each reel a random starting offset and parents it to the
    /// machine; SetCurrentReel then shows one set, chosen by the loaded bonus flag. Both loops
    /// index BaseReel and BonusReel up to ReelsCount, so each inspector array needs at least that
    /// many entries.
    /// </summary>
    private void InitReels()
    {
        m_Reels_Base = new CReelPoseidonsTreasures[CSlotMachineBase.ReelsCount];
        m_Reels_Bonus = new CReelPoseidonsTreasures[CSlotMachineBase.ReelsCount];

        m_SpinedReels = new int[CSlotMachineBase.ReelsCount];

        for (int i = 0; i < CSlotMachineBase.ReelsCount; ++i)
        {
            CReelPoseidonsTreasures reel = BaseReel[i];
            reel.Init(this, i);
            reel.GetComponent<Transform>().SetParent(transform);
            reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));

            m_Reels_Base[i] = reel;
        }

        for (int i = 0; i < CSlotMachineBase.ReelsCount; ++i)
        {
            CReelPoseidonsTreasures reel = BonusReel[i];
            reel.Init(this, i);
            reel.GetComponent<Transform>().SetParent(transform);
            reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));

            m_Reels_Bonus[i] = reel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }

    /// <summary>
    /// Visibility is switched on each symbol object rather than on the reel itself.
    /// </summary>
    public void SetCurrentReel(bool IsBonusGameActive)
    {
        if (!IsBonusGameActive)
        {
            UnityEngine.Debug.Log("SET BASE REELS");
            m_Reels = m_Reels_Base;
            SetVisibleStatusReel(m_Reels_Base, true);
            SetVisibleStatusReel(m_Reels_Bonus, false);
        }
        else
        {
            UnityEngine.Debug.Log("SET BONUS REELS");
            m_Reels = m_Reels_Bonus;
            SetVisibleStatusReel(m_Reels_Base, false);
            SetVisibleStatusReel(m_Reels_Bonus, true);
        }
    }

    private void SetVisibleStatusReel(CReelPoseidonsTreasures[] ReelList, bool IsVisible)
    {
        foreach (CReelPoseidonsTreasures ReelItem in ReelList)
        {
            foreach (CSymbolPoseidonsTreasures SpinItem in ReelItem.m_Symbols)
            {
                SpinItem.gameObject.SetActive(IsVisible);
            }
        }
    }

    /// <summary>
    /// Zeroes the label slot counters before any pay line is created, then instantiates one
    /// CPayLine per configured line and parents it to the machine. The array order is the order in
    /// which SetActivePayLinesCount activates lines.
    /// </summary>
    private void InitPayLines()
    {
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];

        for (int i = 0; i < SymbolsCount; i++)
        {
            m_LeftLabelPositionYOffsets[i] = m_RightLabelPositionYOffsets[i] = 0;
        }

        int LinesCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[LinesCount];
        for (int i = 0; i < LinesCount; i++)
        {
            CPayLine PayLine = Instantiate(PayLineBase);
            PayLine.Init(this, i, LinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
            PayLine.GetComponent<Transform>().SetParent(transform);
            m_PayLines[i] = PayLine;
        }
    }

    /// <summary>
    /// A scatter line is a new instance built from the wild cells found by CheckPayLines, drawn in
    /// the scatter color with index and count 0.
    /// </summary>
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine PayLine = Instantiate(PayLineBase);
        PayLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
        PayLine.GetComponent<Transform>().SetParent(transform);

        return PayLine;
    }

    private void InitSymbols()
    {
        m_Symbols = new CSymbolPoseidonsTreasures[CSlotMachineBase.ReelsCount, CSlotMachineBase.SymbolsCount];
    }

    /// <summary>
    /// Called for each landed symbol. Rows outside 0 to SymbolsCount-1 are ignored, so only visible
    /// cells enter m_Symbols and the per-reel count, and wilds are counted as scatters for this
    /// spin. When a reel's count reaches SymbolsCount, its stop sound is chosen. If at least two
    /// wilds have landed and the spin was not stopped, every later reel is kept spinning longer.
    /// </summary>
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolPoseidonsTreasures _Symbol)
    {
        if (_SymbolIndex < 0 || _SymbolIndex >= CSlotMachineBase.SymbolsCount)
        {
            return;
        }

        m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
        m_SpinedReels[_ReelIndex]++;

        if (_Symbol.GetSymbolType() == ESymbolTypePoseidonsTreasures.ST_WILD)
        {
            m_ScatterCount++;
        }

        int ReelCount = m_Reels.Length;
        if (m_SpinedReels[_ReelIndex] == CSlotMachineBase.SymbolsCount)
        {
            bool IsScatter = false;
            for (int i = 0; i < CSlotMachineBase.SymbolsCount; i++)
            {
                if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypePoseidonsTreasures.ST_WILD)
                {
                    IsScatter = true;
                    break;
                }
            }

            // A scatter sound is used only if this reel shows a wild and the remaining reels could
            // still bring the total to three. With 5 reels, reel index 2 finishing with one wild
            // gives 1 + 5 - 2 - 1 = 3.
            bool HavePotentialScatters = IsScatter && m_ScatterCount + ReelCount - _ReelIndex - 1 >= 3;

            // Scatters is indexed by the number of wilds so far minus one, so its size must cover
            // every count that can reach this line.
            AudioClip ReelSound = HavePotentialScatters ? Scatters[m_ScatterCount - 1] : ReelStop;
            m_Audio.PlayOneShot(ReelSound);
            // Later reels continue for growing times: with ScatterSpinTime 1.5 the next reel gets
            // 1.5 s, then 2.25 s, then 3.0 s. The bonus spin sound replaces the stop sound once
            // the stop sound's length has passed.
            if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < ReelCount - 1)
            {
                StartCoroutine(DelayAction(ReelSound.length, () =>
                {
                    m_Audio.Stop();
                    m_Audio.PlayOneShot(ReelSpinBonus);
                }
                ));

                float nextSpinTime = ScatterSpinTime;
                for (int i = _ReelIndex; i < ReelCount - 1; ++i)
                {
                    m_Reels[i + 1].СontinueSpin(nextSpinTime, ScatterSpinSpeed);
                    nextSpinTime += ScatterSpinTime / 2;
                }
                m_CanContinueSpin = false;
            }
        }
    }

    /// <summary>
    /// Counts down every stopped symbol, and only the last one acts. The check waits for the
    /// ReelStop clip's length so the final stop sound finishes before results appear.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolPoseidonsTreasures _Symbol)
    {
        m_SpinedSymbolsCount--;
        if (m_SpinedSymbolsCount > 0)
        {
            return;
        }

        m_Audio.Stop();

        StartCoroutine(DelayAction(ReelStop.length, () =>
        {
            CheckPayLines();
            StopSpinButton.gameObject.SetActive(false);
            m_CanShowStopSpinButton = false;
        }
        ));
    }

    /// <summary>
    /// Called when the bonus panel closes. _IsBonusGameActive tells whether the bonus game was
    /// already running, and _IsBonusGameFinished ends it. A finished bonus game clears the bonus
    /// icon, sets m_WasBonusGamePlaing for TryShowVideoAds and starts the Take/Risk prompt. A
    /// retrigger first plays the bonus icon expansion and spins after the returned delay; the first
    /// bonus spin starts at once.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        bool WasBonusGameActive = _IsBonusGameActive;

        m_IsBonusGameActive = !_IsBonusGameFinished;
        // Saved right away so a restart resumes with the updated bonus flag.
        SavePlayerStates();
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_IsAutoSpin = false;

        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypePoseidonsTreasures.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else
        {
            if (WasBonusGameActive)
            {
                float SpinDeltaTime = CheckBonusGameIcon();
                StartCoroutine(DelayAction(SpinDeltaTime, () => { StartSpin(); }));
            }
            else
            {
                StartSpin();
            }
        }
    }

    public void OnRiskGameCardSelected()
    {
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    /// <summary>
    /// A dead heat keeps the win unchanged and re-enables Take. A won round doubles the win, so 40
    /// becomes 80. A lost round zeroes the win and leaves only the close button.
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
            m_Audio.PlayOneShot(RiskLost);
            SavePlayerStates();
        }
        else
        {
            TakeButton.interactable = true;
            PlayWaitingTakeWon();

            if (_Result != ERiskResult.RR_DeadHeat)
            {
                m_WinSum *= 2;
                WinText.text = m_WinSum.ToString();
                SetTournamentsWin(m_WinSum);
                m_Audio.PlayOneShot(RiskWon);
                SavePlayerStates();
            }
        }
    }

    public void OnRiskGameHided()
    {
        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// Each exit plays the close sound and waits ExitTimeout seconds before shutting down ads and
    /// loading the scene.
    /// </summary>
    public override void ExitToLobby()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);

        StartCoroutine(DelayAction(ExitTimeout, () =>
        {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown();
            }

            SceneManager.LoadScene("Lobby");
        }
        ));
    }

    public override void ExitToFreeCredits()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);

        StartCoroutine(DelayAction(ExitTimeout, () =>
        {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown();
            }

            UserManager.Instance.SetPreviorsScene("Slot1");
            SceneManager.LoadScene("FreeCredits");
        }
        ));
    }

    public override void ExitToTournaments()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);

        StartCoroutine(DelayAction(ExitTimeout, () =>
        {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown();
            }

            SceneManager.LoadScene("TournamentsMenu");
        }
        ));
    }

    /// <summary>
    /// The Inc and Dec handlers only compute the target value; SetActivePayLinesCount and
    /// SetBetLineIndex enforce the debounce and the range.
    /// </summary>
    public void IncActivePayLines()
    {
        SetActivePayLinesCount(m_ActivePayLinesCount + 1);
    }

    public void DecActivePayLines()
    {
        SetActivePayLinesCount(m_ActivePayLinesCount + -1);
    }

    public void IncBetLine()
    {
        SetBetLineIndex(m_BetLineIndex + 1);
    }

    public void DecBetLine()
    {
        SetBetLineIndex(m_BetLineIndex + -1);
    }

    /// <summary>
    /// Debug button: it arms the bonus game with one free spin and opens its panel. As in the
    /// scatter path of HideWonEffect, the previous bonus flag is passed before the flag is set.
    /// </summary>
    public void OnCheatBonusButtonClick()
    {
        m_BonusSpinCount = 1;
        m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
        // disable tournament ui when game will started
        if (m_IsTournamentActive && !m_IsBonusGameActive)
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
    /// Stops the win effect cycle before showing the info menu, then refreshes its pay table for
    /// the current bet and lines.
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
    /// From here on, CheckPayLines and HideWonEffect take wins themselves and start the next spin
    /// after AutoSpinTimeout.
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

        m_ButtonsAudio.PlayOneShot(AutoStart);
    }

    /// <summary>
    /// If win effects are still cycling, the player gets the Take and Risk buttons and the spin
    /// button back instead of Auto.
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

        m_ButtonsAudio.PlayOneShot(AutoStop);
    }

    /// <summary>
    /// Taking the win while the risk panel is open closes the panel first. TakeWin then pays the
    /// win, after which CheckCredits may end the game.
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
    /// This handler has no debounce check; the Risk button is made non-interactable at once
    /// instead.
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
    /// Leaves Take and Risk hidden but interactable, ready to be shown after the next winning spin.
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
    /// Pays m_WinSum into credits. The sound, the tournament score and the reset of the win happen
    /// only if the win was positive and credits end up positive. Afterwards the bet is lowered to
    /// what credits allow, or the game ends.
    /// </summary>
    private void TakeWin()
    {
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_Credits += m_WinSum;
        if ((m_WinSum > 0) && (m_Credits > 0))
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
    /// Lowers the bet first, then the line count, until the stake fits credits plus the pending
    /// win. With BetLineConfig {1, 5, 10}, index 2, 9 lines and 50 credits: 10*9 = 90 is too much,
    /// 5*9 = 45 fits, so the index drops to 1 and 9 lines stay. Index 0 is taken even if
    /// unaffordable; if not even one line then fits, GameOver is called and false is returned.
    /// Tournaments skip the check.
    /// </summary>
    private bool CheckCredits()
    {
        if (m_IsTournamentActive)
        {
            return true;
        }

        bool IsBetLineEnable = false;
        int Credits = m_Credits + m_WinSum;

        for (int i = m_BetLineIndex; i >= 0; i--)
        {
            if (GetBetByIndex(i) * m_ActivePayLinesCount <= Credits || i == 0)
            {
                m_BetLineIndex = i;
                break;
            }
        }

        for (int i = m_ActivePayLinesCount; i >= 1; i--)
        {
            if (GetBet() * i <= Credits)
            {
                m_ActivePayLinesCount = i;
                IsBetLineEnable = true;
                break;
            }
        }

        UpdateBetLineControls();

        if (!IsBetLineEnable)
        {
            GameOver();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Disables every control. In a tournament it ends the tournament game and shows its score;
    /// otherwise it shows the game over menu.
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
    /// Accepts 1 to m_PayLines.Length lines. Lines active under the old count are hidden, then the
    /// first _Count lines are shown, drawn according to whether the info menu is open.
    /// </summary>
    private void SetActivePayLinesCount(int _Count)
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }
        if ((_Count < 1) || (_Count > m_PayLines.Length))
        {
            return;
        }

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        for (int i = 0; i < m_ActivePayLinesCount; ++i)
        {
            m_PayLines[i].HideLine();
        }

        m_ActivePayLinesCount = _Count;
        for (int i = 0; i < m_ActivePayLinesCount; ++i)
        {
            m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);
        }

        UpdateBetLineControls();
        TryUpdateMenuInfo();

        m_ButtonsAudio.PlayOneShot(Lines);
        SavePlayerStates();
    }

    private void SetBetLineIndex(int _Index)
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }
        if ((_Index < 0) || (_Index >= BetLineConfig.Length))
        {
            return;
        }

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
    /// The arrows are enabled only when the next step is affordable and the machine is idle: no
    /// auto spin, bonus game, win effect, risk game, spinning symbols or unpaid win. With bet 5 on
    /// 9 lines and 48 credits, 5*10 = 50 &gt; 48, so the lines arrow stays off.
    /// </summary>
    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        // Only m_Credits is compared here, whereas CheckCredits also adds the pending win.
        bool IsLineArrowVisible = m_ActivePayLinesCount < m_PayLines.Length && GetBet() * (m_ActivePayLinesCount + 1) <= m_Credits;
        bool IsBetArrowVisible = m_BetLineIndex < BetLineConfig.Length - 1 && GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount <= m_Credits;
        bool CanEnableArrowButton = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

        IncLinesButton.interactable = IsLineArrowVisible && CanEnableArrowButton;
        IncBetLineButton.interactable = IsBetArrowVisible && CanEnableArrowButton;
        DecLinesButton.interactable = m_ActivePayLinesCount > 1 && CanEnableArrowButton;
        DecBetLineButton.interactable = m_BetLineIndex > 0 && CanEnableArrowButton;

        // Hide unused pay lines
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; ++i)
        {
            m_PayLines[i].HideLine();
        }
    }

    /// <summary>
    /// Tournaments hide the base bet, line and credit controls and all pay lines.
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

        // Hide all pay lines
        if (!_IsVisible)
        {
            for (int i = 0; i < m_PayLines.Length; ++i)
            {
                m_PayLines[i].HideLine();
            }
        }
    }

    /// <summary>
    /// Does nothing while the info menu is closed.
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
    /// Centres the grid on the origin using integer halves. For a grid of 5 reels and 3 rows, cell
    /// (0,0) maps to (-2 * CellSize.x, -1 * CellSize.y).
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 Out = new Vector2((_Coord.x - CSlotMachineBase.ReelsCount / 2) * CellSize.x, (_Coord.y - CSlotMachineBase.SymbolsCount / 2) * CellSize.y);

        return Out;
    }

    /// <summary>
    /// Each call hands out the next label slot for the row, alternating around the centre. Integer
    /// halving turns counters 0, 1, 2, 3, 4 into slots 0, -1, 1, -2, 2, each slot CellSize.y /
    /// LabelOnSymbol high.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float SymbolSize = CellSize.y / LabelOnSymbol;

        int Offset = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex]++;

        if (Offset % 2 != 0)
        {
            Offset = -Offset - 1;
        }

        return Offset / 2 * SymbolSize;
    }

    /// <summary>
    /// Uses the same slot sequence as the left side, with its own counters.
    /// </summary>
    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float SymbolSize = CellSize.y / LabelOnSymbol;

        int Offset = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex]++;

        if (Offset % 2 != 0)
        {
            Offset = Offset * -1 - 1;
        }

        return Offset / 2 * SymbolSize;
    }

    /// <summary>
    /// Scores the settled grid. Each active pay line is read from its first cell, or its last for
    /// right-to-left. Wilds match any type and the first non-wild fixes the type, so the run stops
    /// at the first different non-wild. A leading run of wilds is tracked separately, and the line
    /// pays the larger of the icon win and the wild win. Then all wilds anywhere are counted as
    /// scatters. Finally the method picks the next step: win effects, bonus icon expansion or an
    /// auto spin.
    /// </summary>
    private void CheckPayLines()
    {
        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();

        for (int br = 0; br < m_ActivePayLinesCount; br++)
        {
            List<int> Coords = new List<int>();
            List<CSymbolPoseidonsTreasures> Symbols = new List<CSymbolPoseidonsTreasures>();

            List<int> WildCoords = new List<int>();
            List<CSymbolPoseidonsTreasures> WildSymbols = new List<CSymbolPoseidonsTreasures>();

            Vector2[] Cells = PayLinesConfig.GetLineCells(br);
            int i = CheckType == ECheckPayLinesType.LeftToRight ? 0 : Cells.Length - 1;
            CSymbolPoseidonsTreasures Symbol = m_Symbols[(int)Cells[i].x, (int)Cells[i].y];
            ESymbolTypePoseidonsTreasures StartSymbolType = Symbol.GetSymbolType();
            // ST_INVALID means no type is fixed yet, so a line that starts with a wild accepts the
            // first non-wild it meets.
            ESymbolTypePoseidonsTreasures NextSymbolType = StartSymbolType == ESymbolTypePoseidonsTreasures.ST_WILD ? ESymbolTypePoseidonsTreasures.ST_INVALID : StartSymbolType;

            Coords.Add(i);
            Symbols.Add(Symbol);

            if (StartSymbolType == ESymbolTypePoseidonsTreasures.ST_WILD)
            {
                WildCoords.Add(i);
                WildSymbols.Add(Symbol);
            }

            for (int j = 1; j < Cells.Length; j++)
            {
                int i2 = CheckType == ECheckPayLinesType.LeftToRight ? j : (i - j);
                CSymbolPoseidonsTreasures NextSymbol = m_Symbols[(int)Cells[i2].x, (int)Cells[i2].y];
                ESymbolTypePoseidonsTreasures SymbolType = NextSymbol.GetSymbolType();

                // For W W A A B, the wilds pass, A fixes the type, the second A matches and B
                // stops the run. That gives four icon cells and two leading wilds.
                if (NextSymbolType != ESymbolTypePoseidonsTreasures.ST_INVALID && NextSymbolType != SymbolType && SymbolType != ESymbolTypePoseidonsTreasures.ST_WILD)
                {
                    break;
                }

                // Symbol tracks the last non-wild, so cost and minimum size come from the paying
                // icon rather than a wild.
                if (SymbolType != ESymbolTypePoseidonsTreasures.ST_WILD)
                {
                    NextSymbolType = SymbolType;
                    Symbol = NextSymbol;
                }

                Coords.Add(i2);
                Symbols.Add(NextSymbol);

                // WildCoords.Count equals j only while every cell so far was wild, so only an
                // unbroken wild run from the start is collected. A line that does not start with a
                // wild collects none.
                if (SymbolType == ESymbolTypePoseidonsTreasures.ST_WILD && WildCoords.Count == j)
                {
                    WildCoords.Add(i2);
                    WildSymbols.Add(NextSymbol);
                }

            }

            int Size = Coords.Count;
            int MinSize = Symbol.GetMinSize();

            int WildSize = WildCoords.Count;
            // Without wilds, WildMinSize is the reel count, so a WildSize of 0 never qualifies and
            // only the icon run decides.
            int WildMinSize = GetReelsCount();
            if (WildSize != 0)
            {
                WildMinSize = WildSymbols[0].GetMinSize();
            }

            if (Size < MinSize && WildSize < WildMinSize)
            {
                continue;
            }

            int IconWin = Symbol.GetCost(Size) * GetBet();
            int WildWin = 0;
            if (WildSize != 0)
            {
                WildWin = WildSymbols[0].GetCost(WildSize) * GetBet() * m_ActivePayLinesCount;
            }

            // Ties go to the wild win. With bet 2 and 9 lines, an icon costing 20 for four cells
            // pays 40, while two wilds costing 5 pay 5*2*9 = 90, so the wild run is recorded.
            if (IconWin > WildWin)
            {
                float WonShowEffectDeltaTime = WonEffectTime;
                EWonType WonType = EWonType.WT_BASE;
                // The won sound lists are indexed by symbol type.
                AudioClip WonSound = IconsWonShort[(int)NextSymbolType];
                if (Size >= ExtraWonEffectIconCount)
                {
                    WonShowEffectDeltaTime = ExtraWonEffectTime;
                    WonType = EWonType.WT_EXTRA;
                    WonSound = IconsWonLong[(int)NextSymbolType];
                }

                SetGreyscaleIconMode();

                foreach (CSymbolPoseidonsTreasures SymbolItem in Symbols)
                {
                    SymbolItem.ShowWonEffect(WonType);
                }
                // Each won line keeps its win, pay line, cell indices, symbols, display time, type
                // and sound for the effect cycle.
                m_WonLines.Add(new CWonLinePoseidonsTreasures(IconWin, m_PayLines[br], Coords, Symbols, WonShowEffectDeltaTime, WonType, m_Audio, WonSound));
                m_WinSum += IconWin;
            }
            else
            {
                SetGreyscaleIconMode();

                foreach (CSymbolPoseidonsTreasures SymbolItem in Symbols)
                {
                    SymbolItem.ShowWonEffect(EWonType.WT_BASE);
                }

                // A wild win shows only the leading wild cells and always uses the short base
                // effect.
                m_WonLines.Add(new CWonLinePoseidonsTreasures(WildWin, m_PayLines[br], WildCoords, WildSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, IconsWonShort[0]));
                m_WinSum += WildWin;
            }
        }

        // Wild
        List<Vector2> ScatterCoords = new List<Vector2>();
        // Wilds anywhere on the grid count as scatters, regardless of pay lines; the keys are
        // simply 0, 1, 2 and so on.
        List<int> ScatterKeys = new List<int>();
        List<CSymbolPoseidonsTreasures> ScatterSymbols = new List<CSymbolPoseidonsTreasures>();
        int ScatterSymbolCount = 0;
        for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
        {
            for (int j = 0; j < CSlotMachineBase.SymbolsCount; j++)
            {
                CSymbolPoseidonsTreasures Symbol = m_Symbols[i, j];
                if (Symbol.GetSymbolType() != ESymbolTypePoseidonsTreasures.ST_WILD)
                {
                    continue;
                }

                ScatterCoords.Add(new Vector2(i, j));
                ScatterSymbols.Add(Symbol);
                ScatterKeys.Add(ScatterSymbolCount++);
            }
        }

        // The scatter win is multiplied by the number of active lines, and Take and Risk are
        // disabled. The scatter line is appended last, and the end of its effect opens the bonus
        // panel in HideWonEffect.
        if (ScatterSymbols.Count > 0 && ScatterSymbols[0].GetMinSize() <= ScatterSymbolCount)
        {
            SetGreyscaleIconMode();
            CPayLine PayLine = CreateScatterLine(ScatterCoords);

            int Win = ScatterSymbols[0].GetCost(ScatterSymbolCount) * GetBet() * m_ActivePayLinesCount;

            m_WonLines.Add(new CWonLinePoseidonsTreasures(Win, PayLine, ScatterKeys, ScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, IconsWonScatter));
            m_WinSum += Win;

            TakeButton.interactable = false;
            RiskButton.interactable = false;
        }

        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);

        SavePlayerStates();

        // If credits fail, CheckCredits has already called GameOver, so nothing more runs.
        if (!m_IsTournamentActive && !CheckCredits())
        {
            return;
        }

        if (m_IsBonusGameActive)
        {
            m_BonusGame.SetWinText(m_WinSum);
        }

        // A losing spin in a tournament that cannot continue stops here, because
        // CheckTournamentsGame has already called GameOver.
        if (m_WonLines.Count == 0 && !CheckTournamentsGame())
        {
            return;
        }

        if (!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }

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
            // A losing bonus spin still plays the bonus icon expansion. It then spins again, or
            // ends the bonus game, after the returned delay.
            float SpinDeltaTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(SpinDeltaTime, () => { OnBonusEffectFinished(); }));
        }
        else if (m_IsAutoSpin)
        {
            // A losing auto spin pays nothing but still runs the credit check through TakeWin,
            // then spins again.
            TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, () => { StartSpin(); }));
        }
    }

    /// <summary>
    /// Greys the whole grid only for the first won line of a spin, while m_WonLines is still empty.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
        {
            return;
        }

        foreach (CSymbolPoseidonsTreasures Symbol in m_Symbols)
        {
            if (Symbol != null)
            {
                Symbol.SetGrayScaleMode();
            }
        }
    }

    /// <summary>
    /// Restarts the effect cycle at the first won line. Bonus background music pauses during the
    /// effects and HideWonEffect resumes it.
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
    /// Grid cells may still be null before the first spin fills them, hence the checks.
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

        foreach (CSymbolPoseidonsTreasures Symbol in m_Symbols)
        {
            if (Symbol != null)
            {
                Symbol.SetBaseColor();
                Symbol.HideWonEffect();
            }
        }
    }

    /// <summary>
    /// The first pass uses each line's own show time and later passes use WonEffectShowSecondTime.
    /// A scatter line clears the effects on all other symbols before showing.
    /// </summary>
    private void ShowWonEffect()
    {
        SetDarkColor();

        CWonLinePoseidonsTreasures WonLine = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = m_IsWonEffectShowFirstTime ? WonLine.GetShowTime() : WonEffectShowSecondTime;

        if (WonLine.IsScatter())
        {
            foreach (CSymbolPoseidonsTreasures Symbol in m_Symbols)
            {
                Symbol.HideWonEffect();
            }
        }

        WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Called by Update when the current line's time is up, it moves to the next won line. After
    /// the last one it resets the pay lines and chooses: a scatter grants free spins and opens the
    /// bonus panel, a bonus spin plays the icon expansion, and an auto spin takes the win and spins
    /// again. Otherwise the cycle repeats with the shorter time.
    /// </summary>
    private void HideWonEffect()
    {
        m_WonEffectTime = 0.0f;
        // The scatter line is always appended last in CheckPayLines, so the line that ends the
        // cycle tells whether a scatter was won.
        bool WasScatter = m_WonLines[m_WonLinesIndex].IsScatter();

        m_WonLines[m_WonLinesIndex].HideWonEffect(false);

        m_WonLinesIndex++;
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }

        m_IsWonEffectEnabled = false;
        bool WasFirstTime = m_IsWonEffectShowFirstTime;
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

        if (WasScatter)
        {
            SetDarkColor();

            if (!m_IsBonusGameActive)
            {
                // A first scatter sets the free spins; a retrigger inside the bonus game adds to
                // them, so 3 left plus 10 gives 13.
                m_BonusSpinCount = BonusSpinCount;
            }
            else
            {
                m_BonusSpinCount += BonusSpinCount;
            }

            // The previous bonus flag is passed to the panel before m_IsBonusGameActive is set to
            // true below.
            m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
            // disable tournament ui when bonus game will started
            if (m_IsTournamentActive && !m_IsBonusGameActive)
            {
                m_TournamentGame.SetUIVisible(false, true);
            }
            m_IsBonusGameActive = true;
            SavePlayerStates();
        }
        else if (m_IsBonusGameActive)
        {
            float SpinDeltaTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(SpinDeltaTime, () => { OnBonusEffectFinished(); }));
        }
        else if (m_IsAutoSpin)
        {
            TakeWin();
            if (!CheckTournamentsGame())
            {
                return;
            }
            StartCoroutine(DelayAction(AutoSpinTimeout, () => { StartSpin(); }));
        }
        else
        {
            ShowAllWonEffects();

            // The Take/Risk prompt starts only after the first full pass through the effects.
            if (WasFirstTime)
            {
                PlayWaitingTakeWon();
            }
        }
    }

    private void SetDarkColor()
    {
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolPoseidonsTreasures Symbol in m_Symbols)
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
    /// Ends the bonus game through its panel and offers Take and Risk for the accumulated win.
    /// m_IsBonusGameActive is not cleared here; OnHidedBonusPanel sets it from the finished flag.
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
    /// Runs _Callback once after _DeltaTime seconds of scaled time; the staggered effects below are
    /// all built from it.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    /// <summary>
    /// Plays the bonus icon expansion. It finds the reels holding the chosen bonus icon, and if
    /// enough reels have it, every other cell on those reels turns into the bonus icon from the
    /// bottom row up. Each active pay line then pays cost(reel count) × bet in turn. The method
    /// returns the total delay the caller must wait, or 0 when nothing happened.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        HideAllWonEffects();

        List<Vector2> Coords = new List<Vector2>();
        List<int> Keys = new List<int>();

        List<CSymbolPoseidonsTreasures> Symbols = new List<CSymbolPoseidonsTreasures>();

        for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
        {
            for (int j = 0; j < CSlotMachineBase.SymbolsCount; j++)
            {
                CSymbolPoseidonsTreasures Symbol = m_Symbols[i, j];
                if (Symbol.GetSymbolType() != GetBonusIconType())
                {
                    continue;
                }

                Symbols.Add(Symbol);
                // Keys holds each reel once and Coords holds its first bonus cell, so Size counts
                // reels with the icon, not icons.
                if (Keys.Contains(i))
                {
                    continue;
                }
                Coords.Add(new Vector2(i, j));
                Keys.Add(i);
            }
        }

        int Size = Keys.Count;
        if (Size == 0 || Size < Symbols[0].GetMinSize())
        {
            return 0f;
        }

        // Hide all effects
        foreach (CSymbolPoseidonsTreasures Symbol in m_Symbols)
        {
            Symbol.HideWonEffect();
        }

        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolPoseidonsTreasures SymbolItem in Symbols)
            {
                SymbolItem.SetDefaultMode();
            }
        }

        // The first found bonus cell's animator controller is applied to each converted cell.
        RuntimeAnimatorController BonusAnimatorController = Symbols[0].GetAnimatorController();

        float DeltaTime = 0.0f;
        for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
        {
            for (int j = 0; j < CSlotMachineBase.SymbolsCount; j++)
            {
                // Symbol is declared inside the loop body, so each closure greys its own cell.
                CSymbolPoseidonsTreasures Symbol = m_Symbols[i, j];
                if (Symbol.GetSymbolType() != GetBonusIconType())
                {
                    StartCoroutine(DelayAction(DeltaTime, () =>
                    {
                        Symbol.SetGrayScaleMode();
                    }
                    ));
                }
            }
        }

        foreach (Vector2 Coord in Coords)
        {
            // With 0.25 s steps, two reels with two other cells each change at 0.25, 0.5, 0.75 and
            // 1.0 s.
            for (int j = CSlotMachineBase.SymbolsCount - 1; j >= 0; j--)
            {
                CSymbolPoseidonsTreasures Symbol = m_Symbols[(int)Coord.x, j];
                if (Symbol.GetSymbolType() != GetBonusIconType())
                {
                    DeltaTime += BonusSetingIconTimeout;
                    StartCoroutine(DelayAction(DeltaTime, () =>
                    {
                        Symbol.SetDefaultMode();
                    }
                    ));
                    StartCoroutine(DelayAction(DeltaTime, () =>
                    {
                        Symbol.SetBonusAnimatorController(BonusAnimatorController);
                    }
                    ));
                    StartCoroutine(DelayAction(DeltaTime, () =>
                    {
                        m_Audio.PlayOneShot(IconsSetBonus);
                    }
                    ));
                }
            }
        }

        List<CWonLinePoseidonsTreasures> Lines = new List<CWonLinePoseidonsTreasures>();

        // The same amount is paid for every active line.
        int BonusIconSum = Symbols[0].GetCost(Size) * GetBet();
        List<CSymbolPoseidonsTreasures> AllSpecialSymbols = new List<CSymbolPoseidonsTreasures>();

        for (int j = 0; j < m_ActivePayLinesCount; j++)
        {
            Vector2[] CheckCells = PayLinesConfig.GetLineCells(j);
            List<CSymbolPoseidonsTreasures> LineSymbols = new List<CSymbolPoseidonsTreasures>();

            // For each bonus reel, takes the cell that the pay line crosses on that reel.
            for (int i = 0; i < Coords.Count; i++)
            {
                for (int k = 0; k < CheckCells.Length; k++)
                {
                    Vector2 CheckedCoord = Coords[i];
                    if (CheckedCoord.x == CheckCells[k].x)
                    {
                        CSymbolPoseidonsTreasures Symbol = m_Symbols[(int)CheckCells[k].x, (int)CheckCells[k].y];
                        LineSymbols.Add(Symbol);
                        AllSpecialSymbols.Add(Symbol);
                    }
                }
            }

            // Each bonus line uses Keys as its coordinates, together with the cells it crosses on
            // the bonus reels.
            Lines.Add(new CWonLinePoseidonsTreasures(BonusIconSum, m_PayLines[j], Keys, LineSymbols, 0.0f, EWonType.WT_BONUS, m_Audio, IconsWonBonus));
        }

        foreach (CSymbolPoseidonsTreasures AllSpecialSymbol in AllSpecialSymbols)
        {
            CSymbolPoseidonsTreasures SpecialIcon = AllSpecialSymbol;
            // Won effects on all bonus cells start one BonusPlayEffectTimeout after the expansion
            // ends.
            StartCoroutine(DelayAction(DeltaTime + BonusPlayEffectTimeout, () =>
            {
                SpecialIcon.ShowWonEffect(EWonType.WT_BONUS);
            }
            ));
        }

        // With DeltaTime 1.0 after the expansion, three lines and 0.3 s steps, the lines pay at
        // 1.3, 1.6 and 1.9 s, and the method returns 2.2 s after the final clear.
        for (int j = 0; j < Lines.Count; j++)
        {
            CWonLinePoseidonsTreasures Line = Lines[j];

            DeltaTime += BonusPlayEffectTimeout;
            StartCoroutine(DelayAction(DeltaTime, () =>
            {
                SetDarkColor();
            }
            ));

            StartCoroutine(DelayAction(DeltaTime, () =>
            {
                Line.ShowWonEffect(false);
                // The win grows only as each delayed callback runs, not when this method returns.
                m_WinSum += BonusIconSum;
                WinText.text = m_WinSum.ToString();
                SetTournamentsWin(m_WinSum);
                m_BonusGame.SetWinText(m_WinSum);
            }
            ));

            StartCoroutine(DelayAction(DeltaTime + BonusPlayEffectTimeout, () =>
            {
                Line.HideWonEffect(false);
            }
            ));
        }

        DeltaTime += BonusPlayEffectTimeout;
        StartCoroutine(DelayAction(DeltaTime, () =>
        {
            HideAllWonEffects();
        }
        ));

        SavePlayerStates();

        return DeltaTime;
    }

    /// <summary>
    /// Runs after the bonus effects: it ends the bonus game when no free spins remain, otherwise it
    /// spins again.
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
    /// Starts the Take/Risk blinking loop, cancelling the pending restart of an earlier loop so
    /// that only one repeats.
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
    /// Within each PlayWaitingEffectTime period, four frames alternate which of Take and Risk shows
    /// its enabled sprite. With 2 s they switch at 0, 0.5, 1.0 and 1.5 s. The loop schedules itself
    /// again after the full period while m_IsWaitingEnabled holds.
    /// </summary>
    private void PlayWaitingEffect()
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }

        float DeltaTime = 0.0f;
        int FramesCount = 4;

        for (int i = 0; i < FramesCount; ++i)
        {
            DeltaTime = (PlayWaitingEffectTime / FramesCount) * i;
            bool IsTakeEnabled = i % 2 == 0;

            StartCoroutine(DelayAction(DeltaTime, () =>
            {
                SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
            }
            ));
        }

        m_Audio.PlayOneShot(WaitingTakeWon);

        // The handle is kept so PlayWaitingTakeWon can cancel the next repeat.
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () =>
        {
            PlayWaitingEffect();
        }
        ));
    }

    /// <summary>
    /// The sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite ignores
    /// calls once it is false; frames already scheduled then do nothing.
    /// </summary>
    private void StopWaitingEfect()
    {
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }

        TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

    //-------------------------------------------------------------------------

    public override void SavePlayerStates()
    {
        // Normal play writes bonus state to ObscuredPrefs, and lines, bet, win and credits through
        // UserManager. Tournaments store the win and bonus state with the tournament game instead.
        if (!m_IsTournamentActive)
        {
            // Save bonus data for other scene
            ObscuredPrefs.SetBool("IsBonusGameActive", m_IsBonusGameActive);
            ObscuredPrefs.SetInt("BonusIconType", (int)m_BonusIconType);
            ObscuredPrefs.SetInt("BonusSpinCount", (int)m_BonusSpinCount);
            ObscuredPrefs.Save();

            UserManager.Instance.SetLinesCount(m_ActivePayLinesCount);
            UserManager.Instance.SetBetIndex(m_BetLineIndex);
            UserManager.Instance.SetWinSum(m_WinSum);
            UserManager.Instance.SaveUserStates(m_Credits);
        }
        else
        {
            m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, (int)m_BonusIconType, (int)m_BonusSpinCount);
        }
    }

    private void LoadPlayerStates()
    {
        // Tournament mode is read first and decides where the rest of the state comes from.
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

        if (!m_IsTournamentActive)
        {
            // Missing keys fall back to DefaultCredits, DefaultBetIndex, no win and no bonus game.
            // Both modes start with UserManager's MaxLines active lines.
            m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;

            // Load bonus data from other scene
            m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;
            m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
            m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : (int)-1;
            m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
        }
        else
        {
            CCurrentTournamentData TournamentData = UserManager.Instance.GetCurrentTournament();

            // Tournaments start from DefaultCredits and bet index 0, and take the bet, win and
            // bonus state from the current tournament data.
            m_Credits = DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = 0;
            m_TournamentBet = TournamentData.m_Bet;

            m_WinSum = TournamentData.m_WinSum;
            m_IsBonusGameActive = TournamentData.m_IsBonusGameActive;
            m_BonusIconType = TournamentData.m_BonusIconType;
            m_BonusSpinCount = TournamentData.m_BonusSpinCount;

            m_TournamentGame.LoadPlayerStates(TournamentData.m_ID, TournamentData.m_Score, TournamentData.m_SpinCount, TournamentData.m_TimeLeft);
        }
    }

    //-------------------------------------------------------------------------

    private void TryShowVideoAds()
    {
        // The video plays only once after a bonus game, because the flag is cleared before showing
        // it.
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
    /// Accepts a click only if ButtonDisabledTime has passed since the last accepted one, then
    /// restarts the window. With 0.3 s, a second click 0.2 s later is ignored.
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

    //-------------------------------------------------------------------------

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
    /// In a tournament outside a bonus game, ends the game and returns false when the tournament
    /// cannot continue; otherwise returns true.
    /// </summary>
    private bool CheckTournamentsGame()
    {
        if (m_IsTournamentActive && !m_IsBonusGameActive && !m_TournamentGame.CanContinueGame())
        {
            m_IsAutoSpin = false;
            GameOver();
            return false;
        }

        return true;
    }

    public override void OnTournamentTimeFinushed()
    {
        // The check is skipped while won lines are still cycling, symbols are spinning or a bonus
        // game runs.
        if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
        {
            return;
        }

        CheckTournamentsGame();
    }
}
