/*
 * Runs a reel slot game scene in Unity: it spins the reels, counts the symbols that land through
 * callbacks from the reels, scores the active pay lines and scatters, and shows each winning line
 * in turn until the player takes or risks the win. Spins start from StartSpin. Each reel reports
 * symbols through OnSymbolFinished and OnSymbolStopped, and once the last one stops, CheckPayLines
 * scores the grid after a delay the length of the stop sound. Update's timer then steps
 * HideWonEffect through the won lines. A paying scatter leads into free bonus spins on a second
 * set of reels, and a tournament mode replaces credits and bets with data from the tournament
 * object. Credits, bet, lines, pending win and bonus state are saved after almost every change, so
 * a restart resumes a bonus round or pays out an unpaid win.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Start reads the AudioSource on this object into m_Audio, which plays the spin, stop, win and
/// risk sounds, so the attribute makes sure one is present.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineMagicKingdom: CSlotMachineBase
{
    /// <summary>
    /// World-space width and height of one reel cell; CoordToPos and the label offset methods work
    /// out positions from it.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.40f, 1.28f);
    /// <summary>
    /// Number of steps one cell height is split into for stacking pay-line labels; with the default
    /// height 1.28 each step is 1.28 / 5 = 0.256.
    /// </summary>
    public static int LabelOnSymbol = 5;

    /// <summary>
    /// Sets the side pay lines are read from, and the order in which reels start and stop, so the
    /// first reel read is also the first to stop.
    /// </summary>
    public ECheckPayLinesType CheckType;
    /// <summary>
    /// Used when no saved credits exist, and always at the start of a tournament.
    /// </summary>
    public int DefaultCredits = 1000;
    public int DefaultBetIndex;

    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;

    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;

    /// <summary>
    /// Bounds for the random reel offset. Start replaces both from UserManager. The integer
    /// UnityEngine.Random.Range leaves out the upper bound, so -5 and 5 give offsets from -5 to 4.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;

    /// <summary>
    /// Percent chance that a bonus spin keeps its scatters; StartSpin strips them whenever a roll
    /// from 0 to 99 is at or above it, so 2 strips them on 98 of 100 rolls. Start replaces this
    /// value from UserManager.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;

    /// <summary>
    /// Start delay between reels in spin order; 0.4 starts the reels at 0, 0.4, 0.8 seconds and so
    /// on.
    /// </summary>
    public float ReelDelayTime = 0.4f;

    public float ShowStopSpinButtonTimeOut = 1.6f;

    /// <summary>
    /// Free spins granted when a scatter win finishes showing; they are added on top of any spins
    /// left if the bonus round is already running.
    /// </summary>
    public int BonusSpinCount = 10;

    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;

    public CReelMagicKingdom[] BaseReel;
    public CReelMagicKingdom[] BonusReel;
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
    /// Bet per line for each bet step, chosen by m_BetLineIndex; in a tournament GetBetByIndex
    /// ignores it and returns m_TournamentBet.
    /// </summary>
    public int[] BetLineConfig;

    public CBonusGameMagicKingdom m_BonusGame;
    public CRiskGameMagicKingdom m_RiskGame;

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

    /// <summary>
    /// A line of 3 or 4 symbols uses the middle sound; 5 or more uses the long sound,
    /// ExtraWonEffectTime and WT_EXTRA; shorter lines use the short sound.
    /// </summary>
    private int ShortWonEffectIconCount = 2;
    private int ExtraWonEffectIconCount = 5;

    /// <summary>
    /// Least time between two accepted button clicks; IsButtonClickEnabled enforces it.
    /// </summary>
    private float ButtonDisabledTime = 0.3f;

    /// <summary>
    /// On the first pass each won line stays up for its own show time; on later repeat passes every
    /// line gets this shorter time.
    /// </summary>
    private float WonEffectShowSecondTime = 1f;
    private float WonEffectTime = 2f;
    private float ExtraWonEffectTime = 4f;
    private float ScatterEffectTime = 6f;

    /// <summary>
    /// True during the first pass through the won lines after a spin; HideWonEffect clears it once
    /// every line has been shown.
    /// </summary>
    private bool m_IsWonEffectShowFirstTime = true;

    /// <summary>
    /// Points at either m_Reels_Base or m_Reels_Bonus; SetCurrentReel switches it and the
    /// visibility of both sets.
    /// </summary>
    private CReelMagicKingdom[] m_Reels;
    private CReelMagicKingdom[] m_Reels_Base;
    private CReelMagicKingdom[] m_Reels_Bonus;
    private CPayLine[] m_PayLines;
    /// <summary>
    /// Grid of landed symbols indexed [reel, row], filled by OnSymbolFinished and read by
    /// CheckPayLines; cells stay null until the first spin fills them, which is why the effect
    /// helpers check for null.
    /// </summary>
    private CSymbolMagicKingdom[,] m_Symbols;

    /// <summary>
    /// Symbols still moving. StartSpin adds the counts returned by each reel and OnSymbolStopped
    /// counts down; at zero the spin is over and paying out begins.
    /// </summary>
    private int m_SpinedSymbolsCount;
    /// <summary>
    /// Per reel, the number of visible rows that have landed in this spin; a reel counts as
    /// finished when its entry reaches SymbolsCount.
    /// </summary>
    private int[] m_SpinedReels;

    /// <summary>
    /// ObscuredInt and ObscuredBool from the CodeStage anti-cheat library keep these values masked
    /// in memory; the code reads and writes them through implicit conversions like plain int and
    /// bool.
    /// </summary>
    private ObscuredInt m_Credits = 0;
    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;
    private ObscuredInt m_WinSum = 0;

    private ObscuredBool m_IsBonusGameActive = false;
    /// <summary>
    /// Kept as an int so it can be saved with ObscuredPrefs.SetInt; -1 is also the load default
    /// when no key exists.
    /// </summary>
    private ObscuredInt m_BonusIconType = -1;
    private ObscuredInt m_BonusSpinCount = 0;

    [HideInInspector]
    public ObscuredBool m_IsTournamentActive = false;
    /// <summary>
    /// Flat per-line bet in tournament mode, loaded from the current tournament data.
    /// </summary>
    private int m_TournamentBet = 10;

    public CTournamentGame m_TournamentGame;

    /// <summary>
    /// Per row, the number of labels already placed on each side; each call to the offset methods
    /// takes the next slot, so labels on one row fan out and do not overlap.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;
    private int[] m_RightLabelPositionYOffsets;

    private List<CWonLineMagicKingdom> m_WonLines;
    /// <summary>
    /// Position of the won line now being shown in m_WonLines; Update and HideWonEffect step it
    /// forward.
    /// </summary>
    private int m_WonLinesIndex;

    /// <summary>
    /// While true, Update counts m_WonEffectTime toward m_EffectTimeout and cycles the won lines;
    /// it also blocks the bet controls.
    /// </summary>
    private bool m_IsWonEffectEnabled;

    /// <summary>
    /// Time since the last accepted click, capped near ButtonDisabledTime by Update.
    /// </summary>
    private float m_ButtonDisabledTimeout;

    private float m_WonEffectTime;
    private float m_EffectTimeout;

    /// <summary>
    /// Set when a manual spin starts; once ShowStopSpinButtonTimeOut has passed, Update shows the
    /// stop button and clears it.
    /// </summary>
    private bool m_CanShowStopSpinButton;
    private float m_ShowStopSpinButtonTime;

    private bool m_IsAutoSpin;

    /// <summary>
    /// Marks a finished bonus round so the next take or risk-close shows one video ad.
    /// </summary>
    private bool m_WasBonusGamePlaing;

    private bool m_IsRiskGameActive;

    /// <summary>
    /// Scatters landed so far in the current spin, counted as reels finish; CheckPayLines counts
    /// again over the whole grid.
    /// </summary>
    private int m_ScatterCount = 0;
    /// <summary>
    /// Allows only one scatter-tension extension per spin; StopSpin also clears it so an early stop
    /// is not drawn out again.
    /// </summary>
    private bool m_CanContinueSpin;

    private float PlayWaitingEffectTime = 2.0f;
    private bool m_IsWaitingEnabled;
    private Coroutine m_WaitingCoroutine;
    /// <summary>
    /// Only ET_Grayscale lets the grayscale and dark icon modes touch the symbols.
    /// </summary>
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;
    [HideInInspector]
    public AudioSource m_ButtonsAudio;

    /// <summary>
    /// Wait after an empty or taken auto-spin result before the next auto spin, and wait before
    /// loading another scene on exit.
    /// </summary>
    public float AutoSpinTimeout = 0.5f;
    public float ExitTimeout = 1.0f;

    void Start()
    {
        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }

        // A low frame rate without vSync while the scene loads; Init sets vSync and 40 fps once
        // setup is done.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        // These must be read before LoadPlayerStates and Init, because InitReels already uses the
        // random bounds for the first reel positions.
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // The crypto key must be set before LoadPlayerStates reads any ObscuredPrefs value.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;

        // Loading comes before Init because Init branches on the loaded tournament, bonus and
        // pending-win state.
        LoadPlayerStates();

        Init();
    }

    /// <summary>
    /// Builds lines, reels and grid, then hands this object to the sub-games and the menu. The pay
    /// lines must exist before InitReels and UpdateBetLineControls, which read m_PayLines.
    /// </summary>
    private void Init()
    {
        InitPayLines();
        InitReels();
        InitSymbols();

        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);
        m_MenuInfo.Init(this);

        SetBaseGameControlsVisible(!m_IsTournamentActive);

        // A saved bonus round with spins left resumes its panel and spins at once; with no spins
        // left the flag is cleared and the base reels are shown again.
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

        // A win that was never taken before the scene closed, outside a bonus round, is paid into
        // credits now and counted toward the tournament score.
        if (!m_IsBonusGameActive && m_WinSum > 0)
        {
            m_Credits += m_WinSum;

            AddTournamentsScore(m_WinSum);

            m_WinSum = 0;
        }

        WinText.text = m_WinSum.ToString();
        CreditsText.text = m_Credits.ToString();
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        BetLineText.text = (GetBet()).ToString();

        UpdateBetLineControls();

        // The list is created after any StartSpin above. CheckPayLines, which fills it, runs only
        // once every reel has stopped, so it is ready by then.
        m_WonLines = new List<CWonLineMagicKingdom>();

        m_IsAutoSpin = false;
        m_ScatterCount = 0;

        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    /// <summary>
    /// Drives three timers each frame: the click debounce, the delayed stop-spin button and the
    /// won-line display. The last one runs only while won effects are enabled.
    /// </summary>
    void Update()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            m_ButtonDisabledTimeout += Time.deltaTime;
        }

        if (m_CanShowStopSpinButton)
        {
            m_ShowStopSpinButtonTime += Time.deltaTime;
            if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
            {
                StopSpinButton.gameObject.SetActive(true);
                m_ShowStopSpinButtonTime = 0;
                m_CanShowStopSpinButton = false;
            }
        }

        if (!m_IsWonEffectEnabled)
        {
            return;
        }

        m_WonEffectTime += Time.deltaTime;

        // The current won line has been shown long enough; HideWonEffect moves on to the next line
        // or ends the pass.
        if (m_WonEffectTime > m_EffectTimeout)
        {
            HideWonEffect(); 
        }
    }

    /// <summary>
    /// Starts one spin. It pays for the spin in one of three ways: a free bonus spin counts down, a
    /// tournament spin goes to the tournament object, and a normal spin takes bet times active
    /// lines from credits. Then every reel is started with a staggered delay and a random offset,
    /// and the state is saved.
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
            // The count can reach 0 here; OnBonusEffectFinished ends the round after this spin has
            // been scored.
            m_BonusSpinCount--;
            m_BonusGame.SetSpinCountText(m_BonusSpinCount);
        }
        else if (m_IsTournamentActive)
        {
            m_TournamentGame.Spin();
        }
        else
        {
            // The cost is per-line bet times active lines: for example a bet of 2 on 20 lines
            // takes 40 credits.
            m_Credits -= GetBet() * m_ActivePayLinesCount;
            CreditsText.text = m_Credits.ToString();
            m_WasBonusGamePlaing = false;
        }

        SpinButton.interactable = false;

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
            // For RightToLeft the loop walks the reels from last to first, so reel i in spin order
            // gets delay ReelDelayTime * i and the reel read first also starts first.
            int index = CheckType == ECheckPayLinesType.LeftToRight ? i : ReelsCount - 1 - i;

            int SpinOffset = UnityEngine.Random.Range(RandMin, RandMax);

            // During bonus spins, unless the roll lands under ChanceGetScatterInBonusGame, the
            // reel changes the offset so no scatter lands.
            if (m_IsBonusGameActive
                && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            {
                SpinOffset = m_Reels[index].GetSpinOffsetWithoutScatter(SpinOffset);
            }

            // Each reel returns how many symbol stop callbacks it will send, and the sum is what
            // OnSymbolStopped counts down to zero.
            m_SpinedSymbolsCount += m_Reels[index].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, SpinOffset);
            // Uses the loop counter, not the reversed index; the loop covers every position, so
            // all entries are reset either way.
            m_SpinedReels[i] = 0;
        }

        UpdateBetLineControls();

        SavePlayerStates();

        if (m_IsBonusGameActive == false)
        {
            m_Audio.PlayOneShot(ReelSpin);
        }
    }

    /// <summary>
    /// Asks every reel to stop early and turns off the later scatter tension extension for this
    /// spin; the stop callbacks still arrive and finish the spin as usual.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();

        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;

        foreach (CReelMagicKingdom reel in m_Reels)
        {
            reel.StopSpin();
        }
    }

    public float GetSpinSpeed()
    {
        return this.SpinSpeed;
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
    /// Outside tournaments the index must lie within BetLineConfig; callers keep it there through
    /// SetBetLineIndex and CheckCredits.
    /// </summary>
    public int GetBetByIndex(int BetIndex)
    {
        return !m_IsTournamentActive ? BetLineConfig[BetIndex] : m_TournamentBet;
    }

    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    public void SetBonusIconType(ESymbolTypeMagicKingdom _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypeMagicKingdom GetBonusIconType()
    {
        return (ESymbolTypeMagicKingdom)(int)m_BonusIconType;
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    /// <summary>
    /// Sets up both reel sets with their reel index, parents them under this object and turns each
    /// to a random start position, then shows the set that matches the loaded bonus state.
    /// </summary>
    private void InitReels()
    {
        m_Reels_Base = new CReelMagicKingdom[ReelsCount];
        m_Reels_Bonus = new CReelMagicKingdom[ReelsCount];
        m_SpinedReels = new int[ReelsCount];

        for (int i = 0; i < ReelsCount; i++)
        {
            CReelMagicKingdom Reel = BaseReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(this.transform);
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));

            m_Reels_Base[i] = Reel;
        }

        for (int i = 0; i < ReelsCount; i++)
        {
            CReelMagicKingdom Reel = BonusReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(this.transform);
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));

            m_Reels_Bonus[i] = Reel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }

    /// <summary>
    /// Swaps m_Reels to the chosen set and hides every symbol of the other set, so only one grid of
    /// symbols is ever visible.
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

    private void SetVisibleStatusReel(CReelMagicKingdom[] ReelList, bool IsVisible)
    {
        foreach (CReelMagicKingdom Reel in ReelList)
        {
            foreach(CSymbolMagicKingdom Symbol in Reel.m_Symbols)
            {
                Symbol.gameObject.SetActive(IsVisible);
            }
        }
    }

    /// <summary>
    /// Resets the label slot counters for every row and makes one pay line object per configured
    /// line. The order of m_PayLines follows the config, so the first N entries are the N active
    /// lines.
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

        int count = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[count];
        for (int i = 0; i < count; i++)
        {
            CPayLine line = GameObject.Instantiate(PayLineBase);
            line.Init(this, i, count, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
            line.GetComponent<Transform>().SetParent(this.transform);
            m_PayLines[i] = line;
        }
    }

    /// <summary>
    /// Makes a pay line through the cells of the landed scatters for this result; it is built with
    /// index and count 0 and the scatter colour.
    /// </summary>
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine line = GameObject.Instantiate(PayLineBase);
        line.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
        line.GetComponent<Transform>().SetParent(this.transform);

        return line;
    }

    private void InitSymbols()
    {
        m_Symbols = new CSymbolMagicKingdom[ReelsCount, SymbolsCount];
    }

    /// <summary>
    /// Called as a reel lands a symbol. Indexes outside the visible rows are ignored. When a reel
    /// has landed all its rows, it picks the stop or scatter sound, and from two scatters on it may
    /// slow the spin of the reels still to come.
    /// </summary>
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolMagicKingdom _Symbol)
    {
        if (_SymbolIndex >= 0 
            && _SymbolIndex < SymbolsCount)
        {
            m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;

            m_SpinedReels[_ReelIndex]++;

            if (_Symbol.GetSymbolType() == ESymbolTypeMagicKingdom.ST_SCATTER)
            {
                m_ScatterCount++;
            }

            int ReelsCount = m_Reels.Length;

            if (m_SpinedReels[_ReelIndex] == SymbolsCount)
            {
                bool HasScatter = false;

                for (int symIdx = 0; symIdx < SymbolsCount; symIdx++)
                {
                    if (m_Symbols[_ReelIndex, symIdx].GetSymbolType() == ESymbolTypeMagicKingdom.ST_SCATTER)
                    {
                        HasScatter = true;
                        break;
                    }
                }

                // Plays the scatter sound only if three scatters are still possible. With 5 reels,
                // a scatter on reel 2 after one earlier scatter gives 2 + 5 - 2 - 1 = 4, which is
                // 3 or more, so it plays Scatters[1]; the same count on reel 4 without a scatter
                // plays ReelStop.
                bool isScatterAchived = HasScatter && (m_ScatterCount + ReelsCount - _ReelIndex - 1 >= 3);
                AudioClip AudioToPlay = isScatterAchived ? Scatters[m_ScatterCount - 1] : ReelStop;

                m_Audio.PlayOneShot(AudioToPlay);

                // Needs at least two scatters and at least one reel still to stop;
                // m_CanContinueSpin limits this to once per spin.
                if (m_CanContinueSpin &&
                        m_ScatterCount >= 2
                        && _ReelIndex < ReelsCount - 1)
                {
                    // After the stop or scatter sound finishes, the tension spin sound replaces
                    // whatever is playing.
                    StartCoroutine(DelayAction(AudioToPlay.length, () =>
                    {
                        m_Audio.Stop();
                        m_Audio.PlayOneShot(ReelSpinBonus);
                    }));

                    // Each later reel spins longer than the one before by half of ScatterSpinTime:
                    // with 1.5 the next reels get 1.5, 2.25, 3.0 seconds.
                    float time = ScatterSpinTime;
                    for (int reelInd = _ReelIndex; reelInd < ReelsCount - 1; reelInd++)                                            
                    {
                        m_Reels[reelInd + 1].СontinueSpin(time, ScatterSpinSpeed);
                        time += ScatterSpinTime / 2;
                    }
                    m_CanContinueSpin = false;
                }
            }

        }
    }

    /// <summary>
    /// Counts stopped symbols down; the last one triggers scoring after a pause the length of the
    /// stop sound, so scoring does not cut that sound off.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolMagicKingdom _Symbol)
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
        }));
    }

    /// <summary>
    /// Called when the bonus panel closes. A finished round ends bonus mode, marks an ad as due and
    /// starts the take-or-risk prompt. Otherwise the next spin starts, after CheckBonusGameIcon's
    /// timeout if the bonus was already running.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        bool IsPrevActive = _IsBonusGameActive;
        // The flag is taken from the finished argument, so closing the intro panel of a new round
        // turns bonus mode on here.
        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_IsAutoSpin = false;

        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;

            m_BonusIconType = (int)ESymbolTypeMagicKingdom.ST_INVALID;

            PlayWaitingTakeWon();
            
            return;
        }

        if(IsPrevActive)
        {
            float timeout = CheckBonusGameIcon();

            StartCoroutine(DelayAction(timeout, () =>
            {
                StartSpin();
            }));
        }
        else
        {
            StartSpin();
        }
    }

    public void OnRiskGameCardSelected()
    {
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    /// <summary>
    /// A loss clears the win and swaps the risk button for the close button. A dead heat keeps the
    /// win as it is. A win doubles it, so 40 becomes 80, and the player may take it or risk again.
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
            if (_Result == ERiskResult.RR_DeadHeat)
            {
                return;
            }

            m_WinSum = m_WinSum * 2;
            WinText.text = m_WinSum.ToString();
            SetTournamentsWin(m_WinSum);
            SavePlayerStates();

            m_Audio.PlayOneShot(RiskWon);
        }
    }

    public void OnRiskGameHided()
    {
        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// The three exit methods play the close sound, wait ExitTimeout so it can be heard, shut down
    /// ads if present and then load their scene.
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
        }));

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

            // Records this scene name before leaving, under the name the UserManager method uses.
            UserManager.Instance.SetPreviorsScene("Slot1");
            SceneManager.LoadScene("FreeCredits");
        }));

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
        }));

    }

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
    /// Debug entry into bonus mode: opens the bonus panel with 5 spins as if a scatter had paid,
    /// and in a tournament hides the tournament UI on the first entry.
    /// </summary>
    public void OnCheatBonusButtonClick()
    {
        m_BonusSpinCount = 5;
        m_BonusGame.ShowPanel(m_IsBonusGameActive, false);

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
    /// The info menu hides any won-line display, and the pay table is refreshed with the current
    /// bet and line count.
    /// </summary>
    public void OnInfoButtonClick()
    {
        if(!IsButtonClickEnabled())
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
    /// Turns on auto spin. StartSpin is not called here; CheckPayLines and HideWonEffect chain the
    /// next spin while m_IsAutoSpin is set.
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
    /// Turns auto spin off. If won lines are still being shown, the take and risk controls and the
    /// spin button are brought back, because they were left off while auto spin ran.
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
    /// Closes any open risk game first, then stops the blinking prompt before the win is paid so
    /// the button sprites are reset.
    /// </summary>
    public void OnTakeButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        if(m_IsRiskGameActive)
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
    /// Opening the risk game stops the won-line cycle; the pending m_WinSum becomes the stake that
    /// OnRiskGameFinished doubles or clears.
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
    /// Moves m_WinSum into credits. The sound, tournament score, reset and save happen only for a
    /// positive win with positive credits. CheckCredits and CheckTournamentsGame then decide
    /// whether play can go on.
    /// </summary>
    private void TakeWin()
    {
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_Credits += m_WinSum;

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
    /// Steps the bet and the line count down until a spin can be paid, or ends the game. With
    /// credits 50, no pending win, bets [1, 2, 5] at index 2 and 20 lines: 5 x 20 = 100 is too
    /// much, 2 x 20 = 40 fits, so the index becomes 1 and 20 lines stay. Tournaments always pass.
    /// </summary>
    private bool CheckCredits()
    {
        if (m_IsTournamentActive)
        {
            return true;
        }

        bool IsPlayEnabled = false;
        int CheckValue = m_Credits + m_WinSum;

        // The bet index stops at 0 even if the lowest bet still does not fit; the line loop below
        // then decides.
        for (int i = m_BetLineIndex; i >= 0; i--)
        {
            if (GetBetByIndex(i) * m_ActivePayLinesCount <= CheckValue || i == 0)
            {
                m_BetLineIndex = i;
                break;
            }
        }

        // Lines only go down from the current count; if even one line at the chosen bet costs more
        // than CheckValue, IsPlayEnabled stays false.
        for (int i = m_ActivePayLinesCount; i >= 1; i--)
        {
            if (GetBet() * i <= CheckValue)
            {
                m_ActivePayLinesCount = i;
                IsPlayEnabled = true;
                break;
            }
        }

        UpdateBetLineControls();

        if (!IsPlayEnabled)
        {
            GameOver();

            return false;
        }

        return true;
    }

    /// <summary>
    /// Disables every control, then shows either the normal game-over menu or the tournament-over
    /// menu with the final score.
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
    /// Accepts counts from 1 to the number of configured lines. It hides the lines that were
    /// active, shows the first _Count, and refreshes the controls, the pay table and the saved
    /// state.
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

        m_ButtonsAudio.PlayOneShot(Lines);

        SavePlayerStates();

    }

    /// <summary>
    /// Accepts indexes within BetLineConfig; anything outside is dropped without a sound, so the
    /// inc and dec buttons can be pressed at the ends harmlessly.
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

        m_ButtonsAudio.PlayOneShot(Bet);

        SavePlayerStates();
    }

    /// <summary>
    /// Refreshes the bet, line and per-line texts and enables each change button only when a change
    /// is allowed now and would stay affordable.
    /// </summary>
    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = (GetBet()).ToString();

        // Here affordability is checked against m_Credits only, not credits plus pending win as in
        // CheckCredits.
        bool IsIncrementLineAvailable = m_ActivePayLinesCount < m_PayLines.Length && !(GetBet() * (m_ActivePayLinesCount + 1) > m_Credits);
        bool IsIncrementBetAvailable = m_BetLineIndex < BetLineConfig.Length - 1 && !(GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount > m_Credits);
        // Bets may change only when nothing is in play: no auto spin, bonus, won display, risk
        // game, spinning symbol or untaken win.
        bool IsBetEnabled = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

        IncLinesButton.interactable = IsBetEnabled && IsIncrementLineAvailable;
        IncBetLineButton.interactable = IsBetEnabled && IsIncrementBetAvailable;

        DecLinesButton.interactable = IsBetEnabled && m_ActivePayLinesCount > 1;
        DecBetLineButton.interactable = IsBetEnabled && m_BetLineIndex > 0;

        // Hides any lines beyond the active count, for example after CheckCredits has lowered it.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
        {
            m_PayLines[i].HideLine();
        }
    }

    /// <summary>
    /// Hides the base-game panel, texts and bet buttons in tournament mode; when hiding, every pay
    /// line is hidden too.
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

    private void TryUpdateMenuInfo()
    {
        if (!m_MenuInfo.isActiveAndEnabled)
        {
            return;
        }

        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    /// <summary>
    /// Centres the grid on the origin using integer halves of the reel and row counts: with 5
    /// reels, reel 0 sits at (0 - 2) x 1.40 = -2.8 and reel 2 at 0.
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return pos;
    }

    /// <summary>
    /// Gives each new label on a row the next slot in the order 0, -1, +1, -2, +2 steps: the
    /// counter values 0, 1, 2, 3, 4 become 0, -2/2, 2/2, -4/2, 4/2, so with a 0.256 step the
    /// offsets are 0, -0.256, 0.256, -0.512, 0.512.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float delta = CellSize.y / LabelOnSymbol;
        int index = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex] = index + 1;

        if (index % 2 != 0)
        {
            index = - index - 1;
        }

        return (index / 2) * delta;
    }

    /// <summary>
    /// Same fan-out as the left side, with its own counters, so left and right labels are placed
    /// separately.
    /// </summary>
    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float delta = CellSize.y / LabelOnSymbol;
        int index = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex] = index + 1;

        if (index % 2 != 0)
        {
           index = index * -1 - 1;
        }
        return (index / 2) * delta;
    }

    /// <summary>
    /// Scores the landed grid. For each active line it reads from the first cell in CheckType's
    /// direction, takes both the best run that matches a symbol and the run of leading wilds, and
    /// pays the larger. Scatters then pay on their count anywhere on the grid. After that it
    /// decides what comes next: game over, won-line display, the next bonus spin or the next auto
    /// spin.
    /// </summary>
    private void CheckPayLines()
    {
        // Every payout during bonus spins is tripled.
        int BonusMul = IsBonusGameActive() ? 3 : 1;

        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;

        m_WonLines.Clear();

        for (int line = 0; line < m_ActivePayLinesCount; line++)
        {
            List<int> SymRow = new List<int>();
            List<CSymbolMagicKingdom> WonRow = new List<CSymbolMagicKingdom>();

            List<int> WildRow = new List<int>();
            List<CSymbolMagicKingdom> WildWonRow = new List<CSymbolMagicKingdom>();

            Vector2[] LineCells = PayLinesConfig.GetLineCells(line);
            int Index = CheckType == ECheckPayLinesType.LeftToRight ? 0 : LineCells.Length - 1;
            bool IsContainsWild = false;

            CSymbolMagicKingdom Symbol = m_Symbols[(int)LineCells[Index].x, (int)LineCells[Index].y];
            ESymbolTypeMagicKingdom LastSymType = Symbol.GetSymbolType();

            // A leading wild does not fix the symbol; ST_INVALID means the first non-wild found on
            // the line becomes the symbol to match.
            ESymbolTypeMagicKingdom SearchSym = LastSymType == ESymbolTypeMagicKingdom.ST_WILD ? ESymbolTypeMagicKingdom.ST_INVALID : LastSymType;

            SymRow.Add(Index);
            WonRow.Add(Symbol);

            if (LastSymType == ESymbolTypeMagicKingdom.ST_WILD)
            {
                WildRow.Add(Index);
                WildWonRow.Add(Symbol);
                IsContainsWild = true;
            }

            for (int cell = 1; cell < LineCells.Length; cell++)
            {
                // For RightToLeft, Index is the last cell, so cell 1, 2 and so on walk back toward
                // the first cell.
                int Index2 = CheckType == ECheckPayLinesType.LeftToRight ? cell : Index - cell;

                CSymbolMagicKingdom Symbol2 = m_Symbols[(int)LineCells[Index2].x, (int)LineCells[Index2].y];
                ESymbolTypeMagicKingdom CurrentSymType = Symbol2.GetSymbolType();

                // A scatter ends a line run, and so does a line that starts with a scatter;
                // scatters are scored only in the grid-wide pass below.
                if (CurrentSymType == ESymbolTypeMagicKingdom.ST_SCATTER
                    || SearchSym == ESymbolTypeMagicKingdom.ST_SCATTER)
                {
                    break;
                }

                if (SearchSym != ESymbolTypeMagicKingdom.ST_INVALID
                    && SearchSym != CurrentSymType && CurrentSymType != ESymbolTypeMagicKingdom.ST_WILD)
                {
                    break;
                }

                // Symbol ends up as the non-wild symbol of the run, so its min size and cost are
                // used, or the first symbol if the run is all wilds.
                if (CurrentSymType != ESymbolTypeMagicKingdom.ST_WILD)
                {
                    SearchSym = CurrentSymType;
                    Symbol = Symbol2;
                }
                else
                {
                    IsContainsWild = true;
                }

                SymRow.Add(Index2);
                WonRow.Add(Symbol2);

                // Only leading wilds count: WildRow.Count equals cell only while every cell so far
                // was wild. For W W A A B the wild run is 2 and the symbol run is 4 of A.
                if (CurrentSymType == ESymbolTypeMagicKingdom.ST_WILD && WildRow.Count == cell)
                {
                    WildRow.Add(Index2);
                    WildWonRow.Add(Symbol2);
                }
            }

            int symCount = SymRow.Count;
            int symminSize = Symbol.GetMinSize();

            int wildSize = WildRow.Count;
            int reelCount = GetReelsCount();

            // When the line starts with wilds, the wild symbol's own min size replaces the reel
            // count as the length the wild run needs.
            if (wildSize != 0)
            {
                reelCount = WildWonRow[0].GetMinSize();
            }

            // Skips the line only if both the symbol run and the wild run are too short.
            if(symCount < symminSize && wildSize < reelCount)
            {
                continue;
            }

            // Any wild in the run doubles the symbol payout; the pure wild payout gets no such
            // doubling.
            int WildMul = IsContainsWild ? 2 : 1;

            int Cost = Symbol.GetCost(symCount) * GetBet() * WildMul * BonusMul;
            int WildCost = 0;

            if (wildSize != 0)
            {
                WildCost = WildWonRow[0].GetCost(wildSize) * GetBet() * BonusMul;
            }

            if (Cost > WildCost)
            {
                float WonTime = WonEffectTime;
                EWonType WonType = EWonType.WT_BASE;
                // An all-wild run has no other symbol, so the wild type picks the sound, which
                // comes from a list indexed by symbol type.
                if (SearchSym == ESymbolTypeMagicKingdom.ST_INVALID) SearchSym = ESymbolTypeMagicKingdom.ST_WILD;
                AudioClip SoundToPlay = IconsWonShort[(int)SearchSym];

                if (symCount > ShortWonEffectIconCount && symCount < ExtraWonEffectIconCount)
                {
                    WonTime = WonEffectTime;
                    WonType = EWonType.WT_BASE;
                    SoundToPlay = IconsWonMiddle[(int)SearchSym];
                }
                else if (symCount >= ExtraWonEffectIconCount)
                {
                    WonTime = ExtraWonEffectTime;
                    WonType = EWonType.WT_EXTRA;
                    SoundToPlay = IconsWonLong[(int)SearchSym];
                }

                // Only the first payout of a result greys out the grid, because later calls find
                // m_WonLines not empty.
                SetGreyscaleIconMode();

                foreach (CSymbolMagicKingdom sym in WonRow)
                {
                    sym.ShowWonEffect(WonType);
                }
                m_WonLines.Add(new CWonLineMagicKingdom(Cost, m_PayLines[line], SymRow, WonRow, WonTime, WonType, m_Audio, SoundToPlay));
                m_WinSum += Cost;
            }
            else
            {
                SetGreyscaleIconMode();

                // Wild-only wins use a fixed entry of the sound lists and always show with the
                // base effect and base time.
                AudioClip SoundToPlay = IconsWonShort[11];

                if(wildSize > ShortWonEffectIconCount && wildSize < ExtraWonEffectIconCount)
                {
                    SoundToPlay = IconsWonMiddle[11];
                }
                else if(wildSize >= ExtraWonEffectIconCount)
                {
                    SoundToPlay = IconsWonLong[11];
                }

                foreach (CSymbolMagicKingdom sym in WonRow)
                {
                    sym.ShowWonEffect(EWonType.WT_BASE);
                }
                // Stores the wild run's cells and symbols, not the full run, though all of WonRow
                // was marked above.
                m_WonLines.Add(new CWonLineMagicKingdom(WildCost, m_PayLines[line], WildRow, WildWonRow, WonEffectTime, EWonType.WT_BASE, m_Audio, SoundToPlay));
                m_WinSum += WildCost;
            }
        }

        // CHECK SCATTERS
        List<Vector2> ScatterLine = new List<Vector2>();
        List<int> ScatterRow = new List<int>();
        List<CSymbolMagicKingdom> ScatterWonRow = new List<CSymbolMagicKingdom>();

        int ScatterCount = 0;
        // Counts scatters over every cell of every reel, whatever the active lines, numbering them
        // in the order found.
        for (int reelInd = 0; reelInd < ReelsCount; reelInd++)
        {
            for (int symInd = 0; symInd < SymbolsCount; symInd++)
            {
                CSymbolMagicKingdom Symbol = m_Symbols[reelInd, symInd];

                if (Symbol.GetSymbolType() == ESymbolTypeMagicKingdom.ST_SCATTER)
                {
                    ScatterLine.Add(new Vector2(reelInd, symInd));
                    ScatterWonRow.Add(Symbol);
                    ScatterRow.Add(ScatterCount++);
                }
            }
        }

        if (ScatterWonRow.Count > 0 && ScatterWonRow[0].GetMinSize() <= ScatterCount)
        {
            SetGreyscaleIconMode();
            CPayLine ScatterPayLine = CreateScatterLine(ScatterLine);
            // Scatter pay is multiplied by the total bet, bet times active lines, not by the
            // per-line bet.
            int Cost = ScatterWonRow[0].GetCost(ScatterCount) * GetBet() * m_ActivePayLinesCount * BonusMul;

            AudioClip SoundToPlay = ScatterCount >= 3 ? IconsWonScatterLong : IconsWonScatter;

            // Three or more scatters get the scatter effect and lock take and risk until
            // HideWonEffect has opened the bonus panel; fewer pay as a plain win.
            if (ScatterCount >= 3)
            {
                m_WonLines.Add(new CWonLineMagicKingdom(Cost, ScatterPayLine, ScatterRow, ScatterWonRow, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, SoundToPlay));

                TakeButton.interactable = false;
                RiskButton.interactable = false;
            }
            else
            {
                m_WonLines.Add(new CWonLineMagicKingdom(Cost, ScatterPayLine, ScatterRow, ScatterWonRow, ScatterEffectTime, EWonType.WT_BASE, m_Audio, SoundToPlay));
                foreach (CSymbolMagicKingdom sym in ScatterWonRow)
                {
                    sym.ShowWonEffect(EWonType.WT_BASE);
                }
            }

            m_WinSum += Cost;
        }

        WinText.text = m_WinSum.ToString();

        SetTournamentsWin(m_WinSum);

        SavePlayerStates();

        // When credits can no longer cover a spin, CheckCredits has already called GameOver, so
        // nothing more is started.
        if (!m_IsTournamentActive && !CheckCredits())
        {
            return;
        }

        if (m_IsBonusGameActive)
        {
            m_BonusGame.SetWinText(m_WinSum);
        }

        // A losing spin that ends a tournament stops here, before the spin button is enabled
        // again.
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
        else if(m_IsBonusGameActive)
        {
            float timeout = CheckBonusGameIcon();

            StartCoroutine(DelayAction(timeout, () =>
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
    /// Greys out all landed symbols once per result, before the first won line is added, and only
    /// in ET_Grayscale mode.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count > 0)
        {
            return;
        }

        foreach (CSymbolMagicKingdom sym in m_Symbols)
        {
            if (sym != null)
            {
                sym.SetGrayScaleMode();
            }
        }
    }

    /// <summary>
    /// Starts a pass over the won lines from the first one; the bonus music is paused so the win
    /// sounds can be heard.
    /// </summary>
    private void ShowAllWonEffects()
    {
        m_IsWonEffectEnabled = true;

        m_WonEffectTime = 0;
        m_WonLinesIndex = 0;

        if (m_IsBonusGameActive)
        {
            m_BonusBackAudio.Pause();
        }

        ShowWonEffect();
    }

    /// <summary>
    /// Stops the sound, resets every line outline and label, every symbol colour and effect, and
    /// every won line from the last result.
    /// </summary>
    private void HideAllWonEffects()
    {
        if(m_Audio.isPlaying)
        {
            m_Audio.Stop();
        }

        foreach (CPayLine line in m_PayLines)
        {
            line.HideOutLines();
            line.SetLabelBaseColor();
        }

        foreach (CSymbolMagicKingdom sym in m_Symbols)
        {
            if (sym != null)
            {
                sym.SetBaseColor();
                sym.HideWonEffect();
            }
        }

        if (m_WonLines != null)
        {
            foreach (CWonLineMagicKingdom line in m_WonLines)
            {
                line.HideWonEffect(false);
            }
        }
    }

    /// <summary>
    /// Darkens everything, then shows the current won line. The first pass uses that line's own
    /// time (2, 4 or 6 seconds); later passes use WonEffectShowSecondTime for each line.
    /// </summary>
    private void ShowWonEffect()
    {
        SetDarkColor(); 

        var WonLine = m_WonLines[m_WonLinesIndex];

        m_EffectTimeout = m_IsWonEffectShowFirstTime ? WonLine.GetShowTime() : WonEffectShowSecondTime;

        if (WonLine.IsScatter())
        {
            foreach (CSymbolMagicKingdom sym in m_Symbols)
            {
                sym.HideWonEffect();
            }

        }

        WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Ends the current won line and shows the next. After the last one it closes the pass and
    /// picks what follows: the bonus panel for a scatter line, the next bonus spin, the next auto
    /// spin, or another display pass while the player decides.
    /// </summary>
    private void HideWonEffect()
    {
        m_WonEffectTime = 0;
        // Read before the index moves; after the last line this reports whether that final line
        // was the scatter line, which is always added last.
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
            bool IsFirstEffectShow = m_IsWonEffectShowFirstTime;

            m_IsWonEffectShowFirstTime = false;
            m_WonLinesIndex = 0;
            foreach (CPayLine line in m_PayLines)
            {
                line.HideOutLines();
                line.SetLabelBaseColor();
            }

            if (m_IsBonusGameActive)
            {
                m_BonusBackAudio.Play();
            }

            if (IsScatter)
            {
                SetDarkColor();

                // A new bonus round gets BonusSpinCount spins; a scatter during a round adds that
                // many to the spins left.
                if (!m_IsBonusGameActive)
                {
                    m_BonusSpinCount = BonusSpinCount;
                }
                else
                {
                    m_BonusSpinCount += BonusSpinCount;
                }

                m_BonusGame.ShowPanel(m_IsBonusGameActive, false);

                if (m_IsTournamentActive && !m_IsBonusGameActive)
                {
                    m_TournamentGame.SetUIVisible(false, true);
                }

                // Bonus mode is set after ShowPanel so the panel and the tournament UI switch see
                // whether the round was already running.
                m_IsBonusGameActive = true;
                SavePlayerStates();
            }
            else if (m_IsBonusGameActive)
            {
                float timeout = CheckBonusGameIcon();

                StartCoroutine(DelayAction(timeout, () =>
                {
                    OnBonusEffectFinished();
                }));
            }
            else if (m_IsAutoSpin)
            {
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
                ShowAllWonEffects();

                if (IsFirstEffectShow)
                {
                    PlayWaitingTakeWon();
                }
            }
        }
    }

    /// <summary>
    /// Symbols are darkened only in grayscale mode, but pay-line labels always are, so the line
    /// being shown stands out.
    /// </summary>
    private void SetDarkColor()
    {
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolMagicKingdom sym in m_Symbols)
            {
                sym.SetDarkColor();
            }
        }

        foreach (CPayLine line in m_PayLines)
        {
            line.SetLabelDarkColor();
        }
    }

    /// <summary>
    /// Shows the bonus panel in its finished state and brings back take and risk for the bonus
    /// total. The bonus flag itself is cleared later by OnHidedBonusPanel.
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
    /// Coroutine helper that runs the callback once after the given number of seconds in scaled
    /// time.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);

        _Callback();
    }

    /// <summary>
    /// Saves state and returns the wait before the next bonus step; it returns 0, so callers go on
    /// right away.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        SavePlayerStates();

        return 0;
    }

    /// <summary>
    /// Chains bonus spins until the count reaches 0, then ends the round.
    /// </summary>
    private void OnBonusEffectFinished()
    {
        if (m_BonusSpinCount <= 0)
        {
            FinishBonusGame();

            return;
        }

        StartSpin();
    }

    /// <summary>
    /// Enables take and risk and restarts the blinking prompt. The previous repeat coroutine is
    /// stopped first so only one loop keeps running.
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
    /// Alternates which of take and risk looks enabled at 0, 0.5, 1.0 and 1.5 seconds of each
    /// 2-second cycle, plays the prompt sound and schedules itself again; the loop ends once
    /// m_IsWaitingEnabled is cleared.
    /// </summary>
    private void PlayWaitingEffect()
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }

        float tmp = 0;

        int Times = 4;

        for (int i = 0; i < Times; i++)
        {
            tmp = (PlayWaitingEffectTime / Times) * i;

            bool IsTakeEnabled = i % 2 == 0;
            StartCoroutine(DelayAction(tmp, () => { SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled); }));
        }

        m_Audio.PlayOneShot(WaitingTakeWon);
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () => { PlayWaitingEffect();}));
    }

    /// <summary>
    /// Restores both sprites before clearing the flag; in the other order SetTakeRiskButtonSprite
    /// would return early and could leave a greyed sprite.
    /// </summary>
    private void StopWaitingEfect()
    {
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    /// <summary>
    /// Does nothing once waiting has stopped, so blink steps that are still queued cannot change
    /// the sprites afterward.
    /// </summary>
    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if(!m_IsWaitingEnabled)
        {
            return;
        }

        TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;

        RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

    /// <summary>
    /// Outside tournaments the bonus state goes to ObscuredPrefs and the bet, lines, win and
    /// credits to UserManager. In a tournament everything goes to the tournament object, so normal
    /// saved progress is left alone.
    /// </summary>
    public override void SavePlayerStates()
    {
        if (!m_IsTournamentActive)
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

    /// <summary>
    /// Missing keys fall back to defaults: DefaultCredits, DefaultBetIndex, no win and no bonus.
    /// The line count always comes from UserManager.MaxLines, not from saved data.
    /// </summary>
    private void LoadPlayerStates()
    {
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

        if (!m_IsTournamentActive)
        {
            m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
            m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;
            m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
            m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : -1;
            m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
        }
        else
        {
            CCurrentTournamentData TournamentData = UserManager.Instance.GetCurrentTournament();

            // Tournament play uses DefaultCredits and index 0, but GetBetByIndex returns
            // m_TournamentBet, so the loaded bet decides the cost of a spin.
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

    /// <summary>
    /// Shows at most one video per finished bonus round; the flag is cleared before the ad is
    /// requested.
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
    /// Debounces clicks: a click less than ButtonDisabledTime after the last accepted one is
    /// ignored, and an accepted click restarts the timer.
    /// </summary>
    private bool IsButtonClickEnabled()
    {
        if(m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            return false;
        }

        m_ButtonDisabledTimeout = 0;
        return true;
    }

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
    /// Ends the tournament when its object reports it cannot continue, but never during a bonus
    /// round, so free spins always finish first.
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

    /// <summary>
    /// When tournament time runs out mid-spin, during the won-line display or during a bonus, the
    /// check is skipped here and happens at the next result instead.
    /// </summary>
    public override void OnTournamentTimeFinushed()
    {
        if(m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
        {
            return;
        }

        CheckTournamentsGame();
    }
}
