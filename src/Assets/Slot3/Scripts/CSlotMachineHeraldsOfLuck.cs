/*
 * Runs one slot machine scene from loading saved state to paying out each spin. It first loads
 * either saved player state or tournament state, then builds the pay lines and two reel sets, one
 * for base play and one for bonus play. StartSpin charges the stake and starts the reels, which
 * report back through OnSymbolFinished and OnSymbolStopped. When the last pending symbol stops,
 * CheckPayLines totals the line and scatter wins into m_WinSum and queues display entries, and
 * Update steps through them by timer. The player then takes the win or risks it, and three or more
 * scatters start bonus spins that use the bonus reels and a triple multiplier. Most state changes
 * are saved straight away through SavePlayerStates, so a restarted scene resumes the bonus, the
 * bet and any unpaid win.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;

/// <summary>
/// Start reads this component into m_Audio, which plays reel, win, risk and waiting sounds and is
/// stopped to cut them short.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineHeraldsOfLuck : CSlotMachineBase
{
    // Types.
    public ECheckPayLinesType CheckType;
    /// <summary>
    /// Used as the bet index when no saved "BetIndex" exists. It indexes BetLineConfig, so it must
    /// be below its length.
    /// </summary>
    public int                DefaultBetIndex;


    // Controls.
    public CReelHeraldsOfLuck[] BaseReel;
    /// <summary>
    /// InitReels takes entries 0 to ReelsCount-1 from this array and from BaseReel, so each must
    /// hold at least that many. SetCurrentReel points m_Reels at one set and hides the other.
    /// </summary>
    public CReelHeraldsOfLuck[] BonusReel;
    /// <summary>
    /// A template that is instantiated once per configured pay line in InitPayLines, and once more
    /// for each scatter win in CreateScatterLine.
    /// </summary>
    public CPayLine             PayLineBase;
    /// <summary>
    /// Supplies the line count, the cells of each line, the colors and the label x positions.
    /// CheckPayLines reads line i's cells from here and pairs them with m_PayLines[i], so both must
    /// use the same order.
    /// </summary>
    public CPayLineConfig       PayLinesConfig;
    /// <summary>
    /// Hosts the info, pay table, game over and tournament over menus. Whether it is active also
    /// decides if TryUpdateMenuInfo refreshes the pay table.
    /// </summary>
    public CMenuInfo            m_MenuInfo;

    public Image                BaseUIPanelImage;
    public TextMeshProUGUI      LinesText;
    public TextMeshProUGUI      CreditsText;
    public TextMeshProUGUI      BetText;
    public TextMeshProUGUI      BetLineText;
    public TextMeshProUGUI      WinText;
    public Button               InfoButton;
    public Button               AutoButton;
    public Button               StopAutoButton;

    public Button               RiskButton;
    public Button               CloseRiskButton;

    public Button               DecBetLineButton;
    public Button               IncBetLineButton;
    public Button               DecLinesButton;
    public Button               IncLinesButton;
    public Button               TakeButton;

    public Button               SpinButton;
    public Button               StopSpinButton;
    /// <summary>
    /// These sprite pairs are swapped by the waiting effect so that the Take and Risk buttons blink
    /// alternately while a win waits to be settled.
    /// </summary>
    public Sprite               TakeButtonEnabledSprite;
    public Sprite               TakeButtonDisabledSprite;
    public Sprite               RiskButtonEnabledSprite;
    public Sprite               RiskButtonDisabledSprite;

    /// <summary>
    /// Per-line bet values picked by m_BetLineIndex. Outside tournaments the stake of a spin is
    /// BetLineConfig[index] times the active line count.
    /// </summary>
    public int[]                BetLineConfig;

    /// <summary>
    /// Receives this machine in Init. Its panel is opened on a scatter trigger and at the end of
    /// the bonus, and it reports back through OnHidedBonusPanel.
    /// </summary>
    public CBonusGameHeraldsOfLuck m_BonusGame;
    /// <summary>
    /// Receives this machine in Init, is shown from OnRiskButtonClick, and reports back through
    /// OnRiskGameCardSelected, OnRiskGameFinished and OnRiskGameHided.
    /// </summary>
    public CRiskGameHeraldsOfLuck  m_RiskGame;

    // Audio.
    public AudioClip    ReelSpin;
    /// <summary>
    /// Played after the scatter clip when the reels still spinning are extended for a possible
    /// bonus trigger.
    /// </summary>
    public AudioClip    ReelSpinBonus;
    /// <summary>
    /// Besides being the plain reel stop sound, its length is the delay between the last symbol
    /// stopping and CheckPayLines running.
    /// </summary>
    public AudioClip    ReelStop;

    public AudioClip    AutoStart;
    public AudioClip    AutoStop;
    public AudioClip    BackClose;
    public AudioClip    Bet;
    public AudioClip    InfoClose;
    public AudioClip    InfoNext;
    public AudioClip    Lines;
    public AudioClip    TakeWon;

    public GameObject   ButtonsAudio;
    /// <summary>
    /// Indexed by the running scatter count minus one whenever a reel holding a scatter stops while
    /// three scatters are still reachable.
    /// </summary>
    public List<AudioClip>  Scatters;
    /// <summary>
    /// IconsWonShort, IconsWonMiddle and IconsWonLong are indexed by the winning symbol type as an
    /// int, and at index 11 for lines paid as an all-wild prefix, so each list needs entries up to
    /// both.
    /// </summary>
    public List<AudioClip>  IconsWonShort;
    public List<AudioClip>  IconsWonMiddle;
    public List<AudioClip>  IconsWonLong;
    /// <summary>
    /// Used for scatter wins of fewer than three scatters; IconsWonScatterLong is used for three or
    /// more.
    /// </summary>
    public AudioClip        IconsWonScatter;
    public AudioClip        IconsWonScatterLong;

    public AudioClip    RiskWon;
    public AudioClip    RiskLost;
    /// <summary>
    /// Played again at the start of each cycle of the Take/Risk blinking effect.
    /// </summary>
    public AudioClip    WaitingTakeWon;

    // BonusBackground.
    public GameObject BonusBackgroundGroup;
    /// <summary>
    /// Optional: every use is guarded by a null check, so the scene runs without ads when this is
    /// empty.
    /// </summary>
    public CAdsSystem m_AdsSystem;

    /// <summary>
    /// Toggled by OnCheatSwitchEffectButtonClick.
    /// </summary>
    public GameObject DebugPanel;


    // Private data.
    private CReelHeraldsOfLuck[]        m_Reels;
    private CReelHeraldsOfLuck[]        m_Reels_Base;
    private CReelHeraldsOfLuck[]        m_Reels_Bonus;
    private CPayLine[]                  m_PayLines;
    /// <summary>
    /// Grid indexed [reel, row] of the symbols that landed in visible rows, filled by
    /// OnSymbolFinished and read by CheckPayLines. Entries stay null until a spin first lands
    /// there, which is why some loops over it skip nulls.
    /// </summary>
    private CSymbolHeraldsOfLuck[,]     m_Symbols;
    /// <summary>
    /// Number of symbol stops still expected. StartSpin adds up the counts returned by each reel,
    /// and OnSymbolStopped counts them down. Reaching zero triggers evaluation, and a value above
    /// zero keeps the bet controls locked.
    /// </summary>
    private int                         m_SpinedSymbolsCount;
    /// <summary>
    /// Per reel, how many visible rows have landed in the current spin. Once it equals
    /// SymbolsCount, that reel is complete for the scatter check.
    /// </summary>
    private int[]                       m_SpinedReels;
    /// <summary>
    /// Per-row counters of how many pay-line labels have been placed on the left or the right side.
    /// The Get…LabelPositionYOffset methods turn them into alternating vertical offsets.
    /// </summary>
    private int[]                       m_LeftLabelPositionYOffsets;
    private int[]                       m_RightLabelPositionYOffsets;

    // Won effect.
    private List<CWonLineHeraldsOfLuck> m_WonLines;        // Выигравшие линии.
    /// <summary>
    /// Position in m_WonLines of the entry currently on display. OnTournamentTimeFinushed also
    /// compares it with the list size to tell whether wins are still being shown.
    /// </summary>
    private int                         m_WonLinesIndex;   // Текущая выигравшая линия.
    /// <summary>
    /// While true, Update times the current entry. UpdateBetLineControls also keeps the bet and
    /// line buttons locked during this time.
    /// </summary>
    private bool                        m_IsWonEffectEnabled;
    /// <summary>
    /// Seconds since the last accepted throttled click. Update grows it only until it reaches
    /// ButtonDisabledTime.
    /// </summary>
    private float                       m_ButtonDisabledTimeout;
    private float                       m_WonEffectTime;
    /// <summary>
    /// How long the current entry stays on screen: the entry's own show time on the first cycle,
    /// and WonEffectShowSecondTime on later cycles.
    /// </summary>
    private float                       m_EffectTimeout;

    private bool                        m_CanShowStopSpinButton;
    /// <summary>
    /// Counts up from spin start; the Stop button appears once it passes ShowStopSpinButtonTimeOut.
    /// </summary>
    private float                       m_ShowStopSpinButtonTime;


    /// <summary>
    /// When set, CheckPayLines and HideWonEffect take the win themselves and schedule the next
    /// spin, and the bet controls stay locked.
    /// </summary>
    private bool    m_IsAutoSpin;
    /// <summary>
    /// Set when a bonus game finishes and cleared by a paid spin. TryShowVideoAds consumes it, so
    /// one video follows a finished bonus.
    /// </summary>
    private bool    m_WasBonusGamePlaing;
    private bool    m_IsRiskGameActive;
    /// <summary>
    /// Scatters landed in visible rows during the current spin. It is reset in StartSpin and
    /// selects the scatter sound.
    /// </summary>
    private int     m_ScatterCount;
    /// <summary>
    /// Allows the scatter-driven reel extension at most once per spin. StopSpin clears it so that a
    /// manual stop is not extended.
    /// </summary>
    private bool    m_CanContinueSpin;
    private bool    m_IsWaitingEnabled;
    /// <summary>
    /// The self-rescheduling coroutine of PlayWaitingEffect, kept so that a new waiting effect can
    /// stop the previous chain.
    /// </summary>
    private Coroutine m_WaitingCoroutine;

    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;
    [HideInInspector]
    public AudioSource m_ButtonsAudio;

    public CTournamentGame m_TournamentGame;


    // Consts.
    public int      DefaultCredits = 1000;
    public float    SpinSpeed = 0.5f;
    public float    SpinTime = 2.0f;

    public float    ScatterSpinSpeed = 0.7f;
    public float    ScatterSpinTime = 1.5f;

    /// <summary>
    /// Start overwrites RandMin and RandMax from UserManager. UnityEngine.Random.Range(int, int)
    /// excludes its upper bound, so with -5 and 5 the offsets span -5 to 4.
    /// </summary>
    public int      RandMin  = -5;
    public int      RandMax  = 5;
    /// <summary>
    /// A percentage: in bonus spins a reel may show a scatter only when Random.Range(0, 100) falls
    /// below it. With 2, only the draws 0 and 1 out of 100 keep the plain offset.
    /// </summary>
    public int      ChanceGetScatterInBonusGame = 2;
    /// <summary>
    /// Reel k in start order begins k × 0.4 s after the first, so with five reels the last one
    /// starts 1.6 s later.
    /// </summary>
    public float    ReelDelayTime = 0.4f;
    public float    ShowStopSpinButtonTimeOut = 1.6f;

    /// <summary>
    /// Spins granted per scatter trigger. A trigger during bonus play adds this number to the spins
    /// left instead of replacing them.
    /// </summary>
    public int      BonusSpinCount = 10;
    public float    BonusSetingIconTimeout = 0.25f;
    public float    BonusPlayEffectTimeout = 0.3f;

    public static Vector2   CellSize = new Vector2(1.4f, 1.28f);
    /// <summary>
    /// Label slots per cell height. Label spacing is CellSize.y / LabelOnSymbol, which is 1.28 / 5
    /// = 0.256 with the defaults.
    /// </summary>
    public static int       LabelOnSymbol = 5;

    /// <summary>
    /// A run of up to 2 symbols uses the short win sound, a run of 3 or 4 the middle sound, and a
    /// run of ExtraWonEffectIconCount (5) or more the long sound with the extra effect.
    /// </summary>
    private int     ShortWonEffectIconCount = 2;
    private int     ExtraWonEffectIconCount = 5;

    /// <summary>
    /// Minimum gap in seconds between throttled clicks, enforced by IsButtonClickEnabled.
    /// </summary>
    private float   ButtonDisabledTime = 0.3f;

    /// <summary>
    /// Each entry is shown for its own show time (2, 4 or 6 s) on the first cycle, and for this
    /// many seconds on every repeat cycle.
    /// </summary>
    private float   WonEffectShowSecondTime = 1.0f;
    private float   WonEffectTime = 2.0f;
    private float   ExtraWonEffectTime = 4.0f;
    private float   ScatterEffectTime = 6.0f;
    /// <summary>
    /// True during the first cycle through the wins of a spin. The Take/Risk blinking starts when
    /// that cycle ends.
    /// </summary>
    private bool    m_IsWonEffectShowFirstTime = true;

    /// <summary>
    /// ObscuredInt and ObscuredBool from the anti-cheat library keep these values encrypted in
    /// memory and convert implicitly to and from int and bool.
    /// </summary>
    private ObscuredInt     m_Credits = 0;
    private ObscuredInt     m_BetLineIndex = 0;
    private ObscuredInt     m_ActivePayLinesCount = 0;
    /// <summary>
    /// Win of the last spin or spins that has not yet been added to m_Credits. The risk game may
    /// double it or zero it, and the take action moves it to the balance.
    /// </summary>
    private ObscuredInt     m_WinSum = 0;
    private ObscuredBool    m_IsBonusGameActive = false;
    private ObscuredInt     m_BonusIconType = (int) ESymbolTypeHeraldsOfLuck.ST_INVALID;
    private ObscuredInt     m_BonusSpinCount = 0;
    public  ObscuredBool    m_IsTournamentActive = false;
    /// <summary>
    /// Per-line bet in tournament mode, replaced by the tournament data in LoadPlayerStates.
    /// GetBetByIndex returns it whatever the index.
    /// </summary>
    private int             m_TournamentBet = 10;

    public float            AutoSpinTimeout = 0.5f;
    /// <summary>
    /// Delay before a scene load, so that the BackClose sound plays and the ads can shut down
    /// first.
    /// </summary>
    public float            ExitTimeout = 1.0f;
    /// <summary>
    /// Length of one blink cycle of the Take and Risk buttons.
    /// </summary>
    private float           PlayWaitingEffectTime = 2.0f;
    /// <summary>
    /// Gates the greyscale and darkening of symbols around win display. The shown code never
    /// assigns any other value.
    /// </summary>
    private EEffectType     m_CheatEffectType = EEffectType.ET_Grayscale;


    //--------------------------------------------------------
    private void Start()
    {
        // Showing banner.
        if (m_AdsSystem != null)
        {
            // Banners are requested before any other setup, and the null check lets the scene run
            // without an ads system.
            m_AdsSystem.ShowBanners();
        }

        // Set params.
        Screen.sleepTimeout         = SleepTimeout.NeverSleep;
        // Setup runs with vsync off at 10 fps; Init restores vsync and 40 fps once setup is
        // finished.
        QualitySettings.vSyncCount  = 0;
        Application.targetFrameRate = 10;

        // Set aspects.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
        // All four cameras are given the same DisplayAspect so that icons, lines and UI stay
        // aligned.
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

        // Init audio.
        m_Audio = GetComponent<AudioSource>();
        // Both objects must carry an AudioSource, since their sources are cached here and used
        // without null checks.
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        // The spin randomness and the bonus scatter chance come from UserManager and override the
        // inspector values.
        RandMin                     = UserManager.Instance.SlotSpinRandMin;
        RandMax                     = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // The key must be set before LoadPlayerStates reads ObscuredPrefs, so that the values read
        // back match those saved under the same key.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;

        // Loading must come first because Init reads the loaded bonus, win, bet and tournament
        // state.
        LoadPlayerStates();
        Init();
    }

    //--------------------------------------------------------
    private void Init()
    {
        // Pay lines are built first because SetBaseGameControlsVisible and UpdateBetLineControls
        // below index m_PayLines. InitReels then selects the reel set for the loaded bonus flag.
        InitPayLines();
        InitReels();
        InitSymbols();

        // Init games.
        m_BonusGame.Init(this);
        // Each sub-game gets this machine as its owner before any panel is shown or any spin
        // starts.
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);

        m_MenuInfo.Init(this);

        // In tournament mode the base credit, bet and line controls are hidden, and so are all pay
        // lines.
        SetBaseGameControlsVisible(!m_IsTournamentActive);

        if (m_IsBonusGameActive)
        {
            // A saved bonus with spins left restores its panel and spins at once. A bonus saved
            // with zero spins is dropped and the base reels are shown again.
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

        // A win left unpaid from the previous session outside bonus play is credited on load; for
        // example, 900 credits and a win of 60 give 960 and an empty win field.
        if (!m_IsBonusGameActive && m_WinSum > 0)
        {
            m_Credits += m_WinSum;
            AddTournamentsScore(m_WinSum);
            m_WinSum = 0;
        }

        WinText.text    = m_WinSum.ToString();
        CreditsText.text = m_Credits.ToString();
        
        // The shown total stake is the per-line bet times the active lines, for example 2 × 10 =
        // 20.
        BetText.text    = (GetBet() * m_ActivePayLinesCount).ToString();
        BetLineText.text = GetBet().ToString();

        UpdateBetLineControls();

        // The list is only created here, after the StartSpin call above, which is why
        // HideAllWonEffects checks it for null. Evaluation comes after the reels stop, by which
        // time the list exists.
        m_WonLines = new List<CWonLineHeraldsOfLuck>();

        // Set init auto spin menu info.
        m_IsAutoSpin = false;

        // Set spin start info.
        m_ScatterCount = 0;

        // Restores normal frame pacing now that setup is finished.
        QualitySettings.vSyncCount  = 1;
        Application.targetFrameRate = 40;
    }

    //--------------------------------------------------------
    void Update()
    {
        // The counter stops growing at ButtonDisabledTime. IsButtonClickEnabled resets it to zero
        // on each accepted click.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            m_ButtonDisabledTimeout += Time.deltaTime;
        }

        if (m_CanShowStopSpinButton)
        {
            // The Stop button appears once, 1.6 s after a manual spin starts, unless StopSpin or
            // the end of the spin cancels it first.
            m_ShowStopSpinButtonTime += Time.deltaTime;
            if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
            {
                StopSpinButton.gameObject.SetActive(true);

                m_ShowStopSpinButtonTime = 0;
                m_CanShowStopSpinButton  = false;
            }
        }

        // Обработка эффектов.
        if (!m_IsWonEffectEnabled)
        {
            return;
        }

        // Each entry stays up for m_EffectTimeout; HideWonEffect then moves to the next entry or
        // ends the cycle.
        m_WonEffectTime += Time.deltaTime;
        if (m_WonEffectTime > m_EffectTimeout)
        {
            HideWonEffect();
        }
    }

    //--------------------------------------------------------
    // Управление слот-машиной.

    //--------------------------------------------------------
    public void StartSpin()
    { 
        // Сброс выигрыша.
        m_ScatterCount = 0;
        // Re-arms the one-time scatter extension for this spin.
        m_CanContinueSpin = true;

        // Сбрасываем отображение выигрыша.
        m_IsWonEffectEnabled = false;
        // Any win still on display from the previous spin is cleared before the reels move.
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // Вычитаем из баланса ставку.
        if (m_IsBonusGameActive)
        {
            // Bonus spins cost nothing; they only use up one of the remaining spins.
            m_BonusSpinCount--;
            m_BonusGame.SetSpinCountText(m_BonusSpinCount);
        }
        else if (m_IsTournamentActive)
        {
            // In tournaments the stake is handled by the tournament game, and m_Credits stays
            // untouched.
            m_TournamentGame.Spin();
        }
        else
        {
            // Deducts the total stake, for example bet 5 × 10 lines = 50. Affordability is
            // enforced beforehand, when CheckCredits lowers the bet and line count.
            m_Credits -= GetBet() * m_ActivePayLinesCount;
            CreditsText.text = m_Credits.ToString();

            // A paid spin clears the bonus-finished flag, so no video ad is shown for an old
            // bonus.
            m_WasBonusGamePlaing = false;
        }

        // Блокируем нажатия на кнопку спина.
        SpinButton.interactable = false;

        // Показываем кнопку останова если не в режиме автомата.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            // Manual base spins get a delayed Stop button, and the Auto button is offered during
            // the spin.
            m_CanShowStopSpinButton  = true;
            m_ShowStopSpinButtonTime = 0;
            AutoButton.gameObject.SetActive(true);
        }

        // Спин барабанов.
        m_SpinedSymbolsCount = 0;
        // Reels start in the order the lines are read: left to right, or from the last reel
        // backwards for right-to-left checks. The delay uses the loop counter, so the first reel
        // in reading order starts without delay.
        var ReelsCount = m_Reels.Length;
        for (int ReelIndex = 0; ReelIndex < ReelsCount; ReelIndex++)
        {
            int reelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? ReelIndex : ReelsCount - 1 - ReelIndex;

            // The random offset spans RandMin to RandMax-1, because the integer Range excludes its
            // upper bound.
            int spinOffset = UnityEngine.Random.Range(RandMin, RandMax);
            // In bonus spins, most draws (all from ChanceGetScatterInBonusGame to 99) make the
            // reel remap its offset to one without a scatter.
            if (m_IsBonusGameActive && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            {
                spinOffset = m_Reels[reelIndex].GetSpinOffsetWithoutScatter(spinOffset);
            }

            // Each reel returns how many symbol stops it will report, and the sum is what
            // OnSymbolStopped counts down to zero.
            m_SpinedSymbolsCount += m_Reels[reelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime*ReelIndex, spinOffset);
            m_SpinedReels[ReelIndex] = 0;
        }

        UpdateBetLineControls();

        // Сохраняем текущее состояние.
        SavePlayerStates();

        // Звуки.
        if (!m_IsBonusGameActive)
        {
            // Bonus spins skip the spin sound, since the bonus background audio is playing.
            m_Audio.PlayOneShot(ReelSpin);
        }
    }

    //--------------------------------------------------------
    public void StopSpin()
    {
        // Cuts off the spin sound before the reels are told to stop.
        m_Audio.Stop();

        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        // Clearing this flag stops OnSymbolFinished from extending the remaining reels after a
        // manual stop.
        m_CanContinueSpin = false;

        foreach (var Reel in m_Reels)
        {
            Reel.StopSpin();
        }
    }

    //--------------------------------------------------------
    public float GetSpinSpeed()
    {
        return SpinSpeed;
    }

    //--------------------------------------------------------
    public Vector2 GetCellSize()
    {
        return CellSize;
    }

    //--------------------------------------------------------
    public int GetReelsCount()
    {
        return ReelsCount;
    }

    //--------------------------------------------------------
    public int GetWinSum()
    {
        return m_WinSum;
    }

    //--------------------------------------------------------
    public int GetBet()
    {
        return GetBetByIndex(m_BetLineIndex);
    }


    //--------------------------------------------------------
    public int GetBetByIndex(int BetIndex)
    {
        // Tournaments ignore the index and use the fixed tournament bet. Otherwise the index must
        // be within BetLineConfig.
        if (!m_IsTournamentActive)
        {
            return BetLineConfig[BetIndex];
        }
        else
        {
            return m_TournamentBet;
        }
    }

    //--------------------------------------------------------
    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    //--------------------------------------------------------
    public void SetBonusIconType(ESymbolTypeHeraldsOfLuck _BonusType)
    {
        // Stored as an int inside the obscured field and cast back in GetBonusIconType.
        m_BonusIconType = (int)_BonusType;
    }

    //--------------------------------------------------------
    public ESymbolTypeHeraldsOfLuck GetBonusIconType()
    {
        return (ESymbolTypeHeraldsOfLuck)(int)m_BonusIconType;
    }

    //--------------------------------------------------------
    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }
    //--------------------------------------------------------
    // Подготовка барабанов.

    //--------------------------------------------------------
    private void InitReels()
    {
        // Both sets are sized by ReelsCount, and m_SpinedReels gets one counter per reel.
        m_Reels_Base  = new CReelHeraldsOfLuck[ReelsCount];
        m_Reels_Bonus = new CReelHeraldsOfLuck[ReelsCount];

        m_SpinedReels = new int[ReelsCount];

        // Base.
        for (int ReelIndex = 0; ReelIndex < ReelsCount; ReelIndex++)
        {
            var Reel = BaseReel[ReelIndex];
            Reel.Init(this, ReelIndex);
            // Reels are parented under this machine so that they share its transform.
            Reel.GetComponent<Transform>().SetParent(transform);
            // Each reel starts at a random position between RandMin and RandMax-1, so the opening
            // screen varies.
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels_Base[ReelIndex] = Reel;
        }

        // Bonus..
        for (int ReelIndex = 0; ReelIndex < ReelsCount; ReelIndex++)
        {
            var Reel = BonusReel[ReelIndex];
            Reel.Init(this, ReelIndex);
            Reel.GetComponent<Transform>().SetParent(transform);
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels_Bonus[ReelIndex] = Reel;
        }

        // Shows the set that matches the loaded bonus flag and points m_Reels at it.
        SetCurrentReel(m_IsBonusGameActive);
    }

    //--------------------------------------------------------
    public void SetCurrentReel(bool IsBonusGameActive)
    {
        // Базовые барабаны.
        if (IsBonusGameActive == false)
        {
            Debug.Log("SET BASE REELS");
            // Besides switching m_Reels, the inactive set's symbols are deactivated so that only
            // one grid is visible.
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

    //--------------------------------------------------------
    private void SetVisibleStatusReel(CReelHeraldsOfLuck[] ReelList, bool IsVisible)
    {      
        // Visibility is switched per symbol object, through each reel's m_Symbols.
        foreach (var Reel in ReelList)
        {
            foreach (var Symbol in Reel.m_Symbols)
            {
                Symbol.gameObject.SetActive(IsVisible);
            }
        }
    }

    //--------------------------------------------------------
    private void InitPayLines()
    {
        // One left and one right counter per visible row, all starting at zero. Each label
        // placement advances one of them.
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];

        for (int SymbolIndex = 0; SymbolIndex < SymbolsCount; SymbolIndex++)
        {
            m_LeftLabelPositionYOffsets[SymbolIndex] = 0;
            m_RightLabelPositionYOffsets[SymbolIndex] = 0;
        }

        int LinesCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[LinesCount];

        for (int LineIndex = 0; LineIndex < LinesCount; LineIndex++)
        {
            // One pay line object per configured line. Its index in m_PayLines matches the config
            // index used by CheckPayLines.
            var PayLine = Instantiate(PayLineBase);

            PayLine.Init(this, LineIndex, LinesCount, PayLinesConfig.GetLineColor(LineIndex), PayLinesConfig.GetLineCells(LineIndex), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
            PayLine.GetComponent<Transform>().SetParent(transform);
            m_PayLines[LineIndex] = PayLine;
        }
    }

    //--------------------------------------------------------
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        var PayLine = Instantiate(PayLineBase);

        // A scatter line is built from the actual scatter cells with the scatter color, and uses a
        // different flag from ordinary lines.
        PayLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
        PayLine.GetComponent<Transform>().SetParent(transform);
        return PayLine;
    }

    //--------------------------------------------------------
    private void InitSymbols()
    {
        // The grid is sized [reels, rows]. Its entries stay null until OnSymbolFinished stores
        // landed symbols.
        m_Symbols = new CSymbolHeraldsOfLuck[ReelsCount, SymbolsCount];
    }

    //--------------------------------------------------------
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolHeraldsOfLuck _Symbol)
    {
        // Only symbols landing in visible rows are recorded; other row indices are ignored.
        if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
        {
            m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
            m_SpinedReels[_ReelIndex]++;

            // Scatter.
            if (_Symbol.GetSymbolType() == ESymbolTypeHeraldsOfLuck.ST_SCATTER)
            {
                // Counts scatters as they land, across every reel of this spin.
                m_ScatterCount++;
            }

            var ReelsCount = m_Reels.Length;
            // A reel counts as complete once all its visible rows have landed; only then are its
            // scatter sound and the extension checked.
            if (m_SpinedReels[_ReelIndex] == SymbolsCount)
            {
                bool IsScatter = false;
                for (int i = 0; i < SymbolsCount; i++)                
                {
                    if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeHeraldsOfLuck.ST_SCATTER)
                    {
                        IsScatter = true;
                        break;
                    }
                }

                // Задержка звука и продолжение спина.
                bool IsCanCountinue = (IsScatter && (m_ScatterCount + ReelsCount - _ReelIndex - 1 >= 3));
                var SoundClip = IsCanCountinue ? Scatters[m_ScatterCount-1] : ReelStop;
                m_Audio.PlayOneShot(SoundClip);
                // Two scatters landed and reels remain: the later reels are extended, at most once
                // per spin and never after a manual stop.
                if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < ReelsCount-1)
                {
                    // The bonus spin sound starts only after the scatter clip has finished.
                    StartCoroutine(DelayAction(SoundClip.length, () =>
                    {
                        m_Audio.Stop();
                        m_Audio.PlayOneShot(ReelSpinBonus);
                    }));

                    // The remaining reels get growing times. For example, a trigger on reel 1 of 5
                    // gives reels 2, 3 and 4 times of 1.5, 2.25 and 3.0 s.
                    float SpinTime = this.ScatterSpinTime;
                    for (int i = _ReelIndex; i < ReelsCount-1; i++)
                    {
                        m_Reels[i+1].СontinueSpin(SpinTime, ScatterSpinSpeed);
                        SpinTime += (ScatterSpinTime / 2);
                    }

                    // Prevents a third scatter from extending the reels again in the same spin.
                    m_CanContinueSpin = false;
                }
            }
        }
    }

    //--------------------------------------------------------
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolHeraldsOfLuck _Symbol)
    {
        // Every symbol stop reported by a reel counts down the total set in StartSpin.
        m_SpinedSymbolsCount--;
        if (m_SpinedSymbolsCount <= 0)
        {
            m_Audio.Stop();
            // Evaluation waits for the length of the ReelStop clip, so the stop sound finishes
            // before the wins are shown.
            StartCoroutine(DelayAction(ReelStop.length, () =>
            {
                CheckPayLines();
                StopSpinButton.gameObject.SetActive(false);
                m_CanShowStopSpinButton = false;
            }));
        }
    }

    //--------------------------------------------------------
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        // The first flag says whether bonus play was already running when the panel closed; the
        // second says whether the bonus game has ended.
        bool IsBonusGameActive = _IsBonusGameActive;

        // The bonus stays active unless the panel reports it finished, and this is saved at once.
        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();

        // Сбрасываем отображение выигрыша.
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        // Auto spin is switched off whenever the bonus panel closes.
        m_IsAutoSpin = false;

        if (_IsBonusGameFinished)
        {
            // A finished bonus marks that a video ad may follow, clears the bonus icon and starts
            // the Take/Risk blinking for the accumulated win.
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeHeraldsOfLuck.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else
        {
            if (IsBonusGameActive)
            {
                // Continuing bonus play spins after the delay returned by CheckBonusGameIcon,
                // which also saves state. A freshly entered bonus spins at once.
                float Timeout = CheckBonusGameIcon();
                StartCoroutine(DelayAction(Timeout, () =>
                {
                    StartSpin();
                }));
            }
            else
            {
                StartSpin();
            }
        }
    }

    //--------------------------------------------------------
    public void OnRiskGameCardSelected()
    {
        // Both buttons stay locked while the chosen card is resolved.
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    //--------------------------------------------------------
    public void OnRiskGameFinished(ERiskResult _Result)
    {
        RiskButton.interactable = true;
        // A loss zeroes the pending win and leaves only the close button, so nothing is left to
        // take.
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

            // A dead heat keeps the win as it is. A win doubles it, for example 40 becomes 80, and
            // it is saved.
            if (_Result != ERiskResult.RR_DeadHeat)
            {
                m_WinSum *= 2;
                WinText.text = m_WinSum.ToString();
                SetTournamentsWin(m_WinSum);
                SavePlayerStates();
                m_Audio.PlayOneShot(RiskWon);
            }
        }
    }

    //--------------------------------------------------------
    public void OnRiskGameHided()
    {
        // Once the risk panel is gone, the balance and the tournament state decide whether play
        // can go on.
        CheckCredits();
        CheckTournamentsGame();
    }

    //--------------------------------------------------------
    // Обработка GUI.

    //--------------------------------------------------------
    public override void ExitToLobby()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        // The delay lets BackClose play and the ads shut down before the scene changes.
        StartCoroutine( DelayAction(ExitTimeout, () =>
        {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown();
            }

            SceneManager.LoadScene("Lobby");
        }));
    }

    //--------------------------------------------------------
    public override void ExitToFreeCredits()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine( DelayAction(ExitTimeout, () =>
        {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown();
            }

            // Stores a scene name through UserManager before the free credits scene loads.
            UserManager.Instance.SetPreviorsScene("Slot1");

            SceneManager.LoadScene("FreeCredits");
        }));        
    }

    //--------------------------------------------------------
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

    //--------------------------------------------------------
    public void IncActivePayLines()
    {
        // SetActivePayLinesCount applies the click throttle and the 1 to m_PayLines.Length range,
        // so out-of-range requests are ignored.
        SetActivePayLinesCount(m_ActivePayLinesCount + 1);
    }

    //--------------------------------------------------------
    public void DecActivePayLines()
    {
        SetActivePayLinesCount(m_ActivePayLinesCount - 1);
    }

    //--------------------------------------------------------
    public void IncBetLine()
    {
        // SetBetLineIndex ignores indices outside BetLineConfig and throttled clicks.
        SetBetLineIndex(m_BetLineIndex + 1);
    }

    //--------------------------------------------------------
    public void DecBetLine()
    {
        SetBetLineIndex(m_BetLineIndex - 1);
    }

    //--------------------------------------------------------
    public void OnCheatBonusButtonClick()
    {
        // A debug path: grants 5 bonus spins and opens the bonus panel the way a scatter trigger
        // does, passing the flag's old value before setting it.
        m_BonusSpinCount = 5;

        m_BonusGame.ShowPanel(m_IsBonusGameActive, false);

        if (m_IsTournamentActive && !m_IsBonusGameActive)
        {
            m_TournamentGame.SetUIVisible(false, true);
        }

        m_IsBonusGameActive = true;
    }

    //--------------------------------------------------------
    public void OnCheatSwitchEffectButtonClick()
    {
        DebugPanel.SetActive(!DebugPanel.activeSelf);
    }

    //--------------------------------------------------------
    public void OnInfoButtonClick()
    {
        // A rejected throttled click does nothing, not even the sound.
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

    //--------------------------------------------------------
    public void OnAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        // The Auto button is shown from StartSpin, so this normally runs mid-spin. The flag then
        // makes the end of the spin take the win and start the next spin.
        m_IsAutoSpin = true;
        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(true);

        SpinButton.interactable = false;

        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;

        m_ButtonsAudio.PlayOneShot(AutoStart);
    }

    //--------------------------------------------------------
    public void OnStopAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        m_IsAutoSpin = false;
        // If a win is on display when auto stops, the Take, Risk and Spin controls are handed back
        // for a manual decision.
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

    //--------------------------------------------------------
    public void OnTakeButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        // Taking during the risk game closes its panel first, so the current (possibly doubled)
        // win is what gets paid.
        if (m_IsRiskGameActive)
        {
            OnCloseRiskButtonClick();
        }

        StopWaitingEfect();

        TakeButton.gameObject.SetActive(false);
        RiskButton.gameObject.SetActive(false);

        // The win goes to the balance before a possible video ad, which only plays after a
        // finished bonus.
        TakeWin();
        TryShowVideoAds();
    }

    //--------------------------------------------------------
    public void OnRiskButtonClick()
    {
        // Win display and blinking stop so that the risk panel has the screen; Risk stays locked
        // until the round is resolved.
        m_IsRiskGameActive = true;
        StopWaitingEfect();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex      = 0;

        HideAllWonEffects();
        RiskButton.interactable = false;

        m_RiskGame.ShowPanel();
    }

    //--------------------------------------------------------
    public void OnCloseRiskButtonClick()
    {
        m_ButtonsAudio.PlayOneShot(InfoClose);

        // Closing the risk panel hides Take and Risk and resets their interactable state for the
        // next win.
        m_IsRiskGameActive = false;
        m_RiskGame.HidePanel();

        RiskButton.gameObject.SetActive(false);
        RiskButton.interactable = true;

        CloseRiskButton.gameObject.SetActive(false);
        TakeButton.gameObject.SetActive(false);
        TakeButton.interactable = true;
        TryShowVideoAds();
    }

    //--------------------------------------------------------
    private void TakeWin()
    {
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // The pending win moves to the balance even when it is zero.
        m_Credits += m_WinSum;

        // The sound, display, tournament score and save happen only for a positive win with a
        // positive balance.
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

        // After paying, the bet and lines may be lowered, or the game ended, if the next stake
        // cannot be paid.
        CheckCredits();

        CheckTournamentsGame();
    }

    //--------------------------------------------------------
    // Проверяет состояние счета пользователя и не дает совершить ставку если ему не хватает.
    private bool CheckCredits()
    {
        // Tournaments never run out of credits here; their end is handled by CheckTournamentsGame.
        if (m_IsTournamentActive)
        {
            return true;
        }

        bool IsCanContinue = false;

        // Измененим текущий бет если пользователь не возможно оплотить текущую ставку.
        int AllCredits = m_Credits + m_WinSum;
        // Steps the bet index down until bet × lines fits, stopping at 0 either way. For example,
        // with bets {1, 2, 5, 10}, index 3, 10 lines and 45 available: 100 and 50 are too high, 20
        // fits, so the index becomes 1.
        for (int LineIndex = m_BetLineIndex; LineIndex >= 0; LineIndex--)
        {
            if (GetBetByIndex(LineIndex) * m_ActivePayLinesCount <= AllCredits || LineIndex == 0)
            {
                m_BetLineIndex = LineIndex;
                break;
            }
        }

        // Измененим текущее число линий если пользователь не возможно оплотить текущую ставку.
        for (int LinesCount = m_ActivePayLinesCount; LinesCount >= 1; LinesCount--)
        {
            if (GetBet() * LinesCount <= AllCredits)
            {
                this.m_ActivePayLinesCount = LinesCount;
                IsCanContinue = true;
                break;
            }
        }

        UpdateBetLineControls();

        if (IsCanContinue == false)
        {
            GameOver();
            return false;
        }       

        return true;
    }

    //--------------------------------------------------------
    public void GameOver()
    {
        // Every play control is locked; only the menus shown below stay usable.
        InfoButton.interactable = false;

        AutoButton.gameObject.SetActive(false);
        AutoButton.interactable = false;
        StopAutoButton.gameObject.SetActive(false);
        RiskButton.interactable         = false;

        DecBetLineButton.interactable   = false;
        IncBetLineButton.interactable   = false;
        DecLinesButton.interactable     = false;
        IncLinesButton.interactable     = false;
        TakeButton.interactable         = false;
        SpinButton.interactable         = false;
        StopSpinButton.interactable     = false;

        m_ButtonsAudio.PlayOneShot(InfoClose);

        // Outside tournaments the plain game over menu is shown. In a tournament, the tournament
        // is ended and its final score is shown.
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

    //--------------------------------------------------------
    // Выбирает текущее число выигравших линий.
    private void SetActivePayLinesCount(int _Count)
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        // Requests below 1 or above the number of pay lines are ignored, so the range stays 1 to
        // m_PayLines.Length.
        if (_Count < 1 || _Count > m_PayLines.Length )
        {
            return;
        }

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // The old set of lines is hidden before the new count is shown, so shrinking the count
        // leaves no stale lines.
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
        // The new line count is saved straight away.
        SavePlayerStates();
    }

    //--------------------------------------------------------
    // Выбирает текущую ставку.
    private void SetBetLineIndex(int _Index)
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        // Bet indices outside BetLineConfig are ignored.
        if (_Index < 0 || _Index >= BetLineConfig.Length)
        {
            return;
        }

        m_BetLineIndex = _Index;

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex      = 0;
        HideAllWonEffects();

        UpdateBetLineControls();
        TryUpdateMenuInfo();

        m_ButtonsAudio.PlayOneShot(Bet);
        SavePlayerStates();
    }

    //--------------------------------------------------------
    // Обновляет состояние контролов ставки.
    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();

        BetLineText.text = GetBet().ToString();

        // An increase is offered only if the bigger stake fits the balance, without the pending
        // win. For example, bet 2, 9 lines and 20 credits: 2 × 10 = 20 fits, so adding a line is
        // allowed.
        bool IsCanSetLinesIncCount = m_ActivePayLinesCount < m_PayLines.Length && (GetBet() * (m_ActivePayLinesCount + 1)) <= m_Credits;
        bool IsCanSetBet           = m_BetLineIndex < BetLineConfig.Length - 1 && (GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount) <= m_Credits;

        // All four bet and line buttons are locked while auto, bonus, win display or risk is
        // active, while symbols are still pending, or while a win is unpaid.
        bool IsCanSetControls = (!m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && (0 >= m_SpinedSymbolsCount) && (m_WinSum == 0));
        IncLinesButton.interactable     = IsCanSetControls && IsCanSetLinesIncCount;
        IncBetLineButton.interactable   = IsCanSetControls && IsCanSetBet;

        DecLinesButton.interactable     = IsCanSetControls && (1 < m_ActivePayLinesCount);
        DecBetLineButton.interactable   = IsCanSetControls && (0 < m_BetLineIndex);

        // Lines past the active count are hidden every time, keeping only active lines on screen.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
        {
            m_PayLines[i].HideLine();
        }
    }

    //--------------------------------------------------------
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
         
        // Hiding the base controls also hides every pay line, as in tournament mode.
        if (!_IsVisible)
        {
            for (int i = 0; i <  m_PayLines.Length; i++)
            {
                m_PayLines[i].HideLine();
            }
        }
    }

    //--------------------------------------------------------
    private void TryUpdateMenuInfo()
    {
        // The pay table is refreshed only while the info menu is visible.
        if (!m_MenuInfo.isActiveAndEnabled)
        {
            return;
        }

        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    //--------------------------------------------------------
    // Переводит координаты в местные.
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        // ReelsCount and SymbolsCount are ints, so the halves are integer divisions. With 5 reels
        // and 3 rows, cell (0,0) maps to (−2.8, −1.28) and cell (2,1) maps to (0,0).
        Vector2 Result = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return Result;
    }

    //--------------------------------------------------------
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        // Each call takes the row's next slot and advances the counter, so successive labels
        // alternate around the row center. With a spacing of 0.256, counts 0, 1, 2, 3, 4 give 0,
        // −0.256, 0.256, −0.512, 0.512.
        var MaxCount = CellSize.y / LabelOnSymbol;
        var Count    = m_LeftLabelPositionYOffsets[_SymbolIndex];

        m_LeftLabelPositionYOffsets[_SymbolIndex] = Count + 1;

        if (Count % 2 != 0)
        {
            Count = (-Count) - 1;
        }

        return ((Count / 2) * MaxCount);
    }

    //--------------------------------------------------------
    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        // Same slot sequence as the left side, kept in its own counter, so both sides fan out
        // alike.
        var MaxCount = CellSize.y / LabelOnSymbol;
        var Count    = m_RightLabelPositionYOffsets[_SymbolIndex];

        m_RightLabelPositionYOffsets[_SymbolIndex] = Count + 1;

        if (Count % 2 != 0)
        {
            Count = Count * -1 - 1;
        }

        return ((Count / 2) * MaxCount);
    }

    //--------------------------------------------------------
    // Обработка выигрышных линий.

    //--------------------------------------------------------
    private void CheckPayLines()
    {
        // Bonus spins pay three times as much, on lines and scatters alike.
        var Multiplier = IsBonusGameActive() ? 3 : 1;

        // Clear old lines.
        m_WonLinesIndex      = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();

        // Only the active lines, the first m_ActivePayLinesCount in config order, are checked.
        for (int Index = 0; Index < m_ActivePayLinesCount; Index++)
        {
            // Check symbols.
            var Lines    = new List<int>();
            // Lines and Symbols hold the paying run as positions along the line and their symbols.
            // Lines0 and Symbols0 hold only the leading run of wilds.
            var Symbols  = new List<CSymbolHeraldsOfLuck>();
            var Lines0   = new List<int>();
            var Symbols0 = new List<CSymbolHeraldsOfLuck>();

            // Check cells.
            var Cells      = PayLinesConfig.GetLineCells(Index);
            // Reading starts at the first or the last cell of the line, depending on CheckType.
            int ReelIndex  = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : Cells.Length - 1;

            bool IsWilds           = false;
            CSymbolHeraldsOfLuck Symbol0 = m_Symbols[(int)Cells[ReelIndex].x, (int)Cells[ReelIndex].y];
            ESymbolTypeHeraldsOfLuck SymbolType0 = Symbol0.GetSymbolType();
            // A run that opens with a wild has no type yet; the first non-wild symbol sets it.
            ESymbolTypeHeraldsOfLuck PrevSymbolType = (SymbolType0 == ESymbolTypeHeraldsOfLuck.ST_WILD) ? ESymbolTypeHeraldsOfLuck.ST_INVALID : SymbolType0; // если комбинация начинается wild-ом, то не указываем это как предыдущий знак.

            Lines.Add(ReelIndex);
            Symbols.Add(Symbol0);

            if (SymbolType0 == ESymbolTypeHeraldsOfLuck.ST_WILD)
            {
                Lines0.Add(ReelIndex);
                Symbols0.Add(Symbol0);
                IsWilds = true;
            }

            for (int i = 1; i < Cells.Length; i++)
            {
                // Right-to-left reading walks the line backwards from the last cell.
                int index = (CheckType == ECheckPayLinesType.LeftToRight) ? i : (ReelIndex - i);
                CSymbolHeraldsOfLuck Symbol = m_Symbols[(int)Cells[index].x, (int)Cells[index].y];
                ESymbolTypeHeraldsOfLuck SymbolType = Symbol.GetSymbolType();

                // Scatter.
                if (SymbolType == ESymbolTypeHeraldsOfLuck.ST_SCATTER || PrevSymbolType == ESymbolTypeHeraldsOfLuck.ST_SCATTER)
                {
                    // A scatter ends any run, so a line starting with a scatter stops at one
                    // symbol.
                    break;
                }

                // Если знак начала не равен текущему и не равен WILD, то выходим.
                if ((PrevSymbolType != ESymbolTypeHeraldsOfLuck.ST_INVALID) && (PrevSymbolType != SymbolType) && (SymbolType != ESymbolTypeHeraldsOfLuck.ST_WILD))
                {
                    // A different non-wild symbol ends the run. A wild always extends it, and
                    // while no type is set any symbol fits.
                    break;
                }

                // Помечаем линию как содержашую WILD и удаляем его как знак разрыва.
                if (SymbolType != ESymbolTypeHeraldsOfLuck.ST_WILD)
                {
                    // The first non-wild symbol becomes the paying symbol, whose minimum size and
                    // cost are used below.
                    PrevSymbolType = SymbolType;
                    Symbol0 = Symbol;
                }
                else
                {
                    IsWilds = true;
                }

                Lines.Add(index);
                Symbols.Add(Symbol);

                // Lines0.Count equals i only while every earlier symbol was a wild. For W W K Q,
                // the run is W W K (3 symbols) and the wild prefix is W W (2).
                if (SymbolType == ESymbolTypeHeraldsOfLuck.ST_WILD && Lines0.Count == i)
                {
                    // Found WILDs.
                    Lines0.Add(index);
                    Symbols0.Add(Symbol);
                }

            }

            int LinesCount = Lines.Count;
            // The minimum size comes from the paying symbol, or from the first symbol when the run
            // is all wilds.
            int MinSize = Symbol0.GetMinSize();

            int Symbol0Count = Lines0.Count;
            int AllReelsCount = GetReelsCount();
            // With a wild prefix, the threshold for paying the prefix alone becomes the wild's own
            // minimum size.
            if (Symbol0Count != 0)
            {
                // Для комбинации из одних WILD-ов берем минимальный размер WILD-а.
                AllReelsCount = Symbols0[0].GetMinSize();
            }

            // A line is skipped only if both the run and the wild prefix are too short. Without
            // wilds the prefix is 0, so the run length alone decides.
            if (LinesCount < MinSize && Symbol0Count < AllReelsCount)
            {
                continue;
            }

            // Для линии с WILD-ом удваиваем ее стоимость.
            int Bonus = IsWilds ? 2 : 1;

            // Cost for the run length × bet × 2 if the run holds a wild × bonus multiplier. For
            // example, cost 20, bet 2, a wild, in bonus play: 20 × 2 × 2 × 3 = 240.
            int WinSum = Symbol0.GetCost(LinesCount) * GetBet() * Bonus * Multiplier;
            int WinSum0 = 0;
            if (Symbol0Count != 0)
            {
                // The wild prefix alone is priced by the wild's cost, without the wild doubling.
                WinSum0 = Symbols0[0].GetCost(Symbol0Count) * GetBet() * Multiplier;
            }

            // Only the better of the two is paid: the full run or the wild prefix.
            if (WinSum > WinSum0)
            {
                // An all-wild run is given the wild type so that the sound lists are indexed by
                // it.
                if (PrevSymbolType == ESymbolTypeHeraldsOfLuck.ST_INVALID) PrevSymbolType = ESymbolTypeHeraldsOfLuck.ST_WILD;
                AudioClip Clip;
                float ShowTime = this.WonEffectTime;
                EWonType WonType = EWonType.WT_BASE;

                // Runs of 3 to 4 symbols get the middle sound and a 2 s display, 5 or more get the
                // long sound with the extra effect for 4 s, and shorter runs get the short sound.
                if (LinesCount > ShortWonEffectIconCount && LinesCount < ExtraWonEffectIconCount)
                {
                    ShowTime = this.WonEffectTime;
                    WonType = EWonType.WT_BASE;
                    Clip = this.IconsWonMiddle[(int)PrevSymbolType];
                }
                else if (LinesCount >= ExtraWonEffectIconCount)
                {
                    ShowTime = this.ExtraWonEffectTime;
                    WonType = EWonType.WT_EXTRA;
                    Clip = this.IconsWonLong[(int)PrevSymbolType];
                }
                else
                {
                    Clip = this.IconsWonShort[(int)PrevSymbolType];
                }

                // Greys out the grid only for the first win found in this evaluation, since it
                // does nothing once m_WonLines has entries.
                SetGreyscaleIconMode();

                foreach (var Symbol in Symbols)
                {
                    Symbol.ShowWonEffect(WonType);
                }

                // Each winning line becomes one display entry, shown in turn by the timer in
                // Update.
                m_WonLines.Add(new CWonLineHeraldsOfLuck(WinSum, m_PayLines[Index], Lines, Symbols, ShowTime, WonType, m_Audio, Clip));
                m_WinSum += WinSum;
            }
            else
            {
                // The sound lists are read at fixed index 11 when the wild prefix pays.
                int Type = 11;
                AudioClip Clip;

                SetGreyscaleIconMode();

                if (Symbol0Count > ShortWonEffectIconCount && Symbol0Count < ExtraWonEffectIconCount)
                {
                    Clip = this.IconsWonMiddle[Type];
                }
                else if (Symbol0Count >= ExtraWonEffectIconCount)
                {
                    Clip = this.IconsWonLong[Type];
                }
                else
                {
                    Clip = this.IconsWonShort[Type];
                }

                // The effect is started on every symbol of the run, while the recorded entry holds
                // only the wild prefix and its payout.
                foreach (var Symbol in Symbols)
                {
                    Symbol.ShowWonEffect(EWonType.WT_BASE);
                }

                m_WonLines.Add(new CWonLineHeraldsOfLuck(WinSum0, m_PayLines[Index], Lines0, Symbols0, WonEffectTime, EWonType.WT_BASE, m_Audio, Clip));
                m_WinSum += WinSum0;
            }
        }

        // Check Scatters.
        var ScatterCells   = new List<Vector2>();
        // Scatters are counted across the whole grid, whatever the pay lines; ScatterLines simply
        // numbers them 0, 1, 2 and so on.
        var ScatterLines   = new List<int>();
        var ScatterSymbols = new List<CSymbolHeraldsOfLuck>();
        int BonusCellCount = 0;
        for (int ReelIndex = 0; ReelIndex < ReelsCount; ReelIndex++)
        {
            for (int SymbolIndex = 0; SymbolIndex < SymbolsCount; SymbolIndex++)
            {
                var Symbol = m_Symbols[ReelIndex, SymbolIndex];
                if (Symbol.GetSymbolType() != ESymbolTypeHeraldsOfLuck.ST_SCATTER)
                {
                    continue;
                }

                ScatterCells.Add(new Vector2(ReelIndex, SymbolIndex));
                ScatterSymbols.Add(Symbol);
                ScatterLines.Add(BonusCellCount++);
            }
        }

        // Scatters pay once their count reaches the scatter symbol's minimum size.
        if (ScatterSymbols.Count > 0 && ScatterSymbols[0].GetMinSize() <= BonusCellCount)
        {
            SetGreyscaleIconMode();

            var ScatterLine = CreateScatterLine(ScatterCells);
            // Scatter wins scale with the total stake: cost × bet × lines × multiplier. For
            // example, 3 scatters costing 5, bet 2 and 10 lines in base play give 5 × 2 × 10 × 1 =
            // 100.
            var WinSum = ScatterSymbols[0].GetCost(BonusCellCount) * GetBet() * m_ActivePayLinesCount * Multiplier;

            // Three or more scatters make a WT_SCATTER entry, which HideWonEffect turns into bonus
            // spins. Take and Risk stay locked until then.
            var Clip = BonusCellCount >= 3 ? IconsWonScatterLong : IconsWonScatter;
            if (BonusCellCount >= 3)
            {
                m_WonLines.Add(new CWonLineHeraldsOfLuck(WinSum, ScatterLine, ScatterLines, ScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, Clip));
                TakeButton.interactable = false;
                RiskButton.interactable = false;
            }
            else
            {
                m_WonLines.Add(new CWonLineHeraldsOfLuck(WinSum, ScatterLine, ScatterLines, ScatterSymbols, ScatterEffectTime, EWonType.WT_BASE, m_Audio, Clip));

                foreach (var Symbol in ScatterSymbols)
                {
                    Symbol.ShowWonEffect(EWonType.WT_BASE);
                }
            }

            m_WinSum += WinSum;
        }

        // The win total, including any earlier unpaid win, is shown, sent to the tournament and
        // saved before anything else.
        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);
        SavePlayerStates();

        // Outside tournaments, an unaffordable next stake ends the game here.
        if (!m_IsTournamentActive && !CheckCredits())
        {
            return;
        }

        if (m_IsBonusGameActive)
        {
            m_BonusGame.SetWinText(m_WinSum);
        }

        // With no wins and a tournament that cannot continue, the game is already over.
        if (m_WonLines.Count == 0 && !CheckTournamentsGame())
        { 
            return;
        }      

        // Показываем вин если только есть чем.
        if (!m_IsAutoSpin)
        {
            // Manual play gets the Spin button back and loses the Auto button once the result is
            // known.
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }

        // Wins start the display cycle, and Take and Risk are offered when not in auto mode.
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
            // A bonus spin without wins moves straight on to the next bonus spin, or to the end of
            // the bonus.
            float Timeout = CheckBonusGameIcon();
            StartCoroutine(DelayAction(Timeout, () =>
            {
                OnBonusEffectFinished();   
            }));
        }
        else if (m_IsAutoSpin)
        {
            // An auto spin without wins settles and spins again after AutoSpinTimeout.
            TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, () =>
            {
                StartSpin();
            }));
        }        
    }

    //--------------------------------------------------------
    private void SetGreyscaleIconMode()
    {
        // Greyscale is applied only before the first win of an evaluation is recorded, and only
        // with the greyscale effect type.
        if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count > 0)
        {
            return;
        }

        foreach(var Symbol in m_Symbols)
        {
            // Grid cells that have not landed yet are skipped.
            if (Symbol == null)
            {
                continue;
            }

            Symbol.SetGrayScaleMode();
        }
    }    

    //--------------------------------------------------------
    private void ShowAllWonEffects()
    {
        // Restarts the cycle at the first entry with a fresh timer.
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0;
        m_WonLinesIndex = 0;

        if (m_IsBonusGameActive)
        {
            // The bonus background music pauses while wins play, and HideWonEffect resumes it at
            // the end of the cycle.
            m_BonusBackAudio.Pause();
        }

        ShowWonEffect();
    }

    //--------------------------------------------------------
    private void HideAllWonEffects()
    {
        // Stops any win sound still playing before the visuals are reset.
        if (m_Audio.isPlaying)
        {
            m_Audio.Stop();
        }

        // Скрываем линии.
        foreach (var Line in m_PayLines)
        {
            // Outlines and label colors of every pay line go back to normal.
            Line.HideOutLines();
            Line.SetLabelBaseColor();
        }

        // Убираем цвета с иконок.
        foreach (var Symbol in m_Symbols)
        {
            if (Symbol != null)
            {
                // Null cells are skipped, since the grid may not be filled yet.
                Symbol.SetBaseColor();
                Symbol.HideWonEffect();
            }

        }

        // Прячем особые комбинации.
        if (m_WonLines != null)
        {
            // The null check above matters because StartSpin can run from Init before m_WonLines
            // is created.
            foreach (var WonLine in m_WonLines)
            {
                WonLine.HideWonEffect(false);
            }
        }
    }

    //--------------------------------------------------------
    private void ShowWonEffect()
    {
        SetDarkColor();
        var WonLine = m_WonLines[m_WonLinesIndex];
        // The first cycle shows each entry for its own time; repeat cycles show each for 1 s.
        m_EffectTimeout = m_IsWonEffectShowFirstTime ? WonLine.GetShowTime() : WonEffectShowSecondTime;

        // Убираем статический скатер.
        if (WonLine.IsScatter())
        {
            // Static win effects are removed from the whole grid before a scatter entry animates.
            foreach (var Symbol in m_Symbols)
            {
                Symbol.HideWonEffect();
            }
        }

        WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);        
    }

    //--------------------------------------------------------
    private void HideWonEffect()
    {
        m_WonEffectTime = 0;

        // The scatter flag is read before the index moves on. The entry read at the end of a cycle
        // is the last one, and CheckPayLines appends any scatter entry after all line entries.
        bool IsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);

        m_WonLinesIndex++;
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
        }
        else
        {
            // End of a cycle: later cycles use the short display time.
            m_IsWonEffectEnabled = false;
            var IsFirstShow = m_IsWonEffectShowFirstTime;
            this.m_IsWonEffectShowFirstTime = false;
            this.m_WonLinesIndex            = 0;

            // Прячем линии.
            foreach (var Line in m_PayLines)
            {
                Line.HideOutLines();
                Line.SetLabelBaseColor();
            }

            if (m_IsBonusGameActive)
            {
                m_BonusBackAudio.Play();
            }

            if (IsScatter)
            {
                SetDarkColor();

                if (!m_IsBonusGameActive)
                {
                    // A new trigger sets the bonus spins to 10; a retrigger during bonus adds 10,
                    // for example 3 left becomes 13.
                    m_BonusSpinCount = BonusSpinCount;
                }
                else
                {
                    m_BonusSpinCount += BonusSpinCount;
                }

                // The panel is told whether the bonus was already running, before the flag is set.
                m_BonusGame.ShowPanel(m_IsBonusGameActive, false);

                // The tournament UI is hidden only on first entry into the bonus.
                if (m_IsTournamentActive && !m_IsBonusGameActive)
                {
                    m_TournamentGame.SetUIVisible(false, true);
                }

                m_IsBonusGameActive = true;
                SavePlayerStates();
            }
            else
            {
                if (m_IsBonusGameActive)
                {
                    // Bonus play moves on to the next spin, or ends the bonus, once the cycle is
                    // done.
                    float Timeout = CheckBonusGameIcon();
                    StartCoroutine(DelayAction(Timeout, () =>
                    {
                        OnBonusEffectFinished();
                    }));
                }
                else if (m_IsAutoSpin)
                {
                    // Auto mode takes the win and spins again after AutoSpinTimeout, unless the
                    // tournament has ended.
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
                    // In manual play the wins keep looping until the player acts. The blinking is
                    // started once, after the first full cycle.
                    ShowAllWonEffects();

                    if (IsFirstShow)
                    {
                        PlayWaitingTakeWon();
                    }
                }
            } // Not IsScatter.            
        }
    }

    //--------------------------------------------------------
    private void SetDarkColor()
    {
        // Symbols are darkened only with the greyscale effect type; pay line labels are darkened
        // either way.
        if (m_CheatEffectType == EEffectType.ET_Grayscale) 
        {
            foreach (var Symbol in m_Symbols)
            {
                Symbol.SetDarkColor();
            }
        }

        foreach (var Line in m_PayLines)
        {
            Line.SetLabelDarkColor();
        }
    }

    //--------------------------------------------------------
    private void FinishBonusGame()
    {
        // The panel is shown in its finished state. When it closes, OnHidedBonusPanel receives the
        // finished flag and starts the Take/Risk blinking.
        m_BonusGame.ShowPanel(m_IsBonusGameActive, true);

        m_BonusSpinCount     = 0;
        TakeButton.gameObject.SetActive(true);
        RiskButton.gameObject.SetActive(true);
        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(false);
    }

    //--------------------------------------------------------
    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        // Runs the callback after the given number of seconds, using Unity's scaled time.
        yield return new WaitForSeconds(_DeltaTime);
        _Callback.Invoke();
    }

    //--------------------------------------------------------
    private float CheckBonusGameIcon()
    {
        // Saves state and returns zero, so callers schedule their bonus continuation with no added
        // delay.
        SavePlayerStates();
        return 0.0f;
    }

    //--------------------------------------------------------
    private void OnBonusEffectFinished()
    {
        // The bonus ends when no spins remain; otherwise the next free spin starts.
        if (m_BonusSpinCount <= 0)
        {
            FinishBonusGame();
        }
        else
        {
            StartSpin();
        }
    }

    //--------------------------------------------------------
    private void PlayWaitingTakeWon()
    {
        // Both buttons are enabled, and any running blink chain is stopped before a new one
        // starts, so only one chain reschedules itself.
        TakeButton.interactable = true;
        RiskButton.interactable = true;
        m_IsWaitingEnabled      = true;

        if (m_WaitingCoroutine != null)
        {
            StopCoroutine(m_WaitingCoroutine);
        }
        PlayWaitingEffect();
    }

    //--------------------------------------------------------
    private void PlayWaitingEffect()
    {
        // The chain ends at the next cycle once the flag is cleared.
        if (!m_IsWaitingEnabled)
        {
            return;
        }

        float DeltaTime = 0.0f;
        var TestCount = 4;
        for (int TestIndex = 0; TestIndex < TestCount; TestIndex++)
        {
            // With 2 s and 4 steps, sprite changes come at 0, 0.5, 1.0 and 1.5 s: Take lit at 0
            // and 1.0, Risk lit at 0.5 and 1.5.
            DeltaTime = (PlayWaitingEffectTime / TestCount) * TestIndex;
            var IsTakeEnabled = (TestIndex%2 == 0) ? true : false;

            StartCoroutine(DelayAction(DeltaTime, () =>
            {
                SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
            }));
        }

        m_Audio.PlayOneShot(WaitingTakeWon);
        // The method schedules itself again every cycle for as long as the flag stays set.
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () =>
        {
            PlayWaitingEffect();
        }));
    }

    //--------------------------------------------------------
    private void StopWaitingEfect()
    {
        // Both sprites are restored before the flag is cleared, because SetTakeRiskButtonSprite
        // does nothing once the flag is false.
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    //--------------------------------------------------------
    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        // Blink callbacks still pending after the waiting effect stops become no-ops here.
        if (!m_IsWaitingEnabled)
        {
            return;
        }

        TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

    //--------------------------------------------------------
    // Сохранение состояния игрока.

    //--------------------------------------------------------
    public override void SavePlayerStates()
    {
        if (!m_IsTournamentActive)
        {
            // Outside tournaments, the bonus state goes to ObscuredPrefs, and lines, bet, win and
            // credits go through UserManager.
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
            // In tournaments, the win and bonus state are saved with the tournament data instead.
            m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
        }
    }

    //--------------------------------------------------------
    private void LoadPlayerStates()
    {
        // The tournament flag decides where all other values come from.
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

        if (!m_IsTournamentActive)
        {
            // Each value falls back to its default when its key is absent: the default credits,
            // DefaultBetIndex, no win, no bonus.
            m_Credits             = ObscuredPrefs.HasKey("Credits")             ? ObscuredPrefs.GetInt("Credits")             : DefaultCredits;
            // The line count always starts at UserManager.MaxLines rather than a saved count.
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex        = ObscuredPrefs.HasKey("BetIndex")            ? ObscuredPrefs.GetInt("BetIndex")            : DefaultBetIndex;
            m_WinSum              = ObscuredPrefs.HasKey("WinSum")              ? ObscuredPrefs.GetInt("WinSum")              : 0;
            m_IsBonusGameActive   = ObscuredPrefs.HasKey("IsBonusGameActive")   ? ObscuredPrefs.GetBool("IsBonusGameActive")  : false;
            m_BonusIconType       = ObscuredPrefs.HasKey("BonusIconType")       ? ObscuredPrefs.GetInt("BonusIconType")       : (int)ESymbolTypeHeraldsOfLuck.ST_INVALID;
            m_BonusSpinCount      = ObscuredPrefs.HasKey("BonusSpinCount")      ? ObscuredPrefs.GetInt("BonusSpinCount")      : 0;
        }
        else
        {
            var Data = UserManager.Instance.GetCurrentTournament();

            // Tournaments start from the default credits with the tournament's fixed bet; index 0
            // is ignored by GetBetByIndex.
            m_Credits             = DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex        = 0;

            m_TournamentBet       = Data.m_Bet;
            m_WinSum              = Data.m_WinSum;
            m_IsBonusGameActive   = Data.m_IsBonusGameActive;
            m_BonusIconType       = Data.m_BonusIconType;
            m_BonusSpinCount      = Data.m_BonusSpinCount;

            m_TournamentGame.LoadPlayerStates(Data.m_ID, Data.m_Score, Data.m_SpinCount, Data.m_TimeLeft);
        }        
    }

    //--------------------------------------------------------
    private void TryShowVideoAds()
    {
        // At most one video per finished bonus: the flag is cleared before the video is requested.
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

    //--------------------------------------------------------
    private bool IsButtonClickEnabled()
    {
        // A rejected click does not reset the timer, so one click is accepted per 0.3 s at most.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            return false;
        }

        m_ButtonDisabledTimeout = 0;
        return true;
    }

    //--------------------------------------------------------
    private void SetTournamentsWin(int _Win)
    {
        if (!m_IsTournamentActive)
        {
            return;
        }

        m_TournamentGame.SetWin(_Win);
    }

    //--------------------------------------------------------
    private void AddTournamentsScore(int _Score)
    {
        if (!m_IsTournamentActive)
        {
            return;
        }

        m_TournamentGame.AddScore(_Score);
    }

    //--------------------------------------------------------
    private bool CheckTournamentsGame()
    {
        // Bonus spins are exempt: a tournament that cannot continue ends only outside bonus play.
        if (m_IsTournamentActive && !m_IsBonusGameActive && !m_TournamentGame.CanContinueGame())
        {
            m_IsAutoSpin = false;
            GameOver();
            return false;
        }

        return true;
    }

    //--------------------------------------------------------
    public override void OnTournamentTimeFinushed()
    {
        // The end is deferred while wins are listed, symbols are pending or a bonus runs. After a
        // cycle the index returns to 0, so a listed win keeps deferring.
        if (m_WonLinesIndex < m_WonLines.Count ||
            m_SpinedSymbolsCount > 0 ||
            m_IsBonusGameActive)
        {
            return;
        }

        CheckTournamentsGame();
    }
}
