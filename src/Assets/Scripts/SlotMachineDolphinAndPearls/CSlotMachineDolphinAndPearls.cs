/*
 * Runs one slot-machine scene: it spins a set of reels, collects the symbols they land on into a
 * reel-by-row grid, scores the active pay lines and scatters, and then cycles the win effects
 * before the player takes or risks the win. Control runs from StartSpin to the reels, which report
 * back through OnSymbolFinished and OnSymbolStopped. When the last symbol stops, CheckPayLines
 * runs after the stop sound, and Update then steps through the won lines via HideWonEffect, which
 * leads to free spins, the next auto spin or waiting for Take or Risk. Credits, bet index, active
 * lines, win sum and bonus state are shared by every step and persisted through SavePlayerStates,
 * either to ObscuredPrefs and UserManager or to the tournament game. Tournament mode replaces the
 * credit charge with a tournament spin and uses a fixed bet. Separate base and bonus reel sets are
 * swapped by SetCurrentReel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineDolphinAndPearls : CSlotMachineBase
{
    //MAIN PARAMETERS
    public ECheckPayLinesType CheckType;
    /// <summary>
    /// Bet index used only when no stored "BetIndex" exists.
    /// </summary>
    public int DefaultBetIndex;
    /// <summary>
    /// Indexed 0..ReelsCount-1 in InitReels, so it needs at least ReelsCount entries; the same
    /// holds for BonusReel.
    /// </summary>
    public CReelDolphinAndPearls[] BaseReel;
    public CReelDolphinAndPearls[] BonusReel;
    public CPayLine PayLineBase;
    /// <summary>
    /// Supplies, for each line, its colour and its cells as (reel, row) pairs, plus the label X
    /// positions and the scatter colour.
    /// </summary>
    public CPayLineConfig PayLinesConfig;

    public int DefaultCredits = 1000;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;
    /// <summary>
    /// Overwritten in Start from UserManager. Random.Range with ints excludes the upper bound, so
    /// the defaults give offsets from -5 to 4.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;
    /// <summary>
    /// Percentage chance that a bonus-game reel keeps its scatter. With 2, only rolls 0 and 1 out
    /// of 0..99 keep the random offset untouched.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;
    /// <summary>
    /// Reel i in start order waits ReelDelayTime * i before it spins: 0, 0.4, 0.8 s and so on.
    /// </summary>
    public float ReelDelayTime = 0.4f;
    public float ShowStopSpinButtonTimeOut = 1.6f;
    /// <summary>
    /// Free spins granted when scatters trigger in the base game, or added to those left when they
    /// trigger during the bonus game.
    /// </summary>
    public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    public float AutoSpinTimeout = 0.5f;
    public float ExitTimeout = 1f;
    /// <summary>
    /// Run lengths up to this count use the short sound. Longer runs below ExtraWonEffectIconCount
    /// use the middle sound, and runs of ExtraWonEffectIconCount or more use the long sound with
    /// the extra effect.
    /// </summary>
    private int ShortWonEffectIconCount = 2;
    private int ExtraWonEffectIconCount = 5;
    /// <summary>
    /// World spacing between grid cells, used by CoordToPos and by the label offsets.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.38f, 1.29f);
    /// <summary>
    /// Number of label slots each cell height is split into: 1.29 / 5 = 0.258 per slot.
    /// </summary>
    public static int LabelOnSymbol = 5;
    //---------------------------------
    public ObscuredBool m_IsTournamentActive = false;
    private ObscuredInt m_Credits = 0;
    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;
    private ObscuredInt m_WinSum = 0;
    private ObscuredBool m_IsBonusGameActive = false;
    /// <summary>
    /// Stored as int so it can be persisted. -1 is the value before LoadPlayerStates runs.
    /// </summary>
    private ObscuredInt m_BonusIconType = -1;
    private ObscuredInt m_BonusSpinCount = 0;
    /// <summary>
    /// Minimum gap between accepted button clicks, enforced by IsButtonClickEnabled.
    /// </summary>
    private float ButtonDisabledTime = 0.3f;
    /// <summary>
    /// Display time per won line on every pass after the first. The first pass uses each line's own
    /// show time.
    /// </summary>
    private float WonEffectShowSecondTime = 1.0f;
    private float WonEffectTime = 2.0f;
    private float ExtraWonEffectTime = 4.0f;
    private float ScatterEffectTime = 6.0f;
    /// <summary>
    /// True during the first pass over the won lines. After that pass ends, the lines keep
    /// repeating with shorter timings.
    /// </summary>
    private bool m_IsWonEffectShowFirstTime = true;
    private float PlayWaitingEffectTime = 2.0f;
    //---------------------------------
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
    //---------------------------------
    public int[] BetLineConfig;
    public CBonusGameDolphinAndPearls m_BonusGame;
    public CRiskGameDolphinAndPearls m_RiskGame;
    //---------------------------------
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

    //----------------------------------------
    //ICONS
    public List<AudioClip> Scatters;
    /// <summary>
    /// Indexed by symbol type as int. The wild-only win reads index 11 directly, so this list and
    /// the two below need at least twelve entries.
    /// </summary>
    public List<AudioClip> IconsWonShort; //less than 3 icons
    public List<AudioClip> IconsWonMiddle; //from 3 to 4 icons
    public List<AudioClip> IconsWonLong; //5 icons and more
    public AudioClip IconsWonScatter;
    public AudioClip IconsWonScatterLong;

    //RISK GAME
    public AudioClip RiskWon;
    public AudioClip RiskLost;
    public AudioClip WaitingTakeWon;

    //------------------------------------
    public GameObject BonusBackgroundGroup;

    //AdsSystem
    public CAdsSystem m_AdsSystem;

    public GameObject DebugPanel;

    //----------------------------------------
    //INTERNAL
    private CReelDolphinAndPearls[] m_Reels;
    private CReelDolphinAndPearls[] m_Reels_Base;
    private CReelDolphinAndPearls[] m_Reels_Bonus;
    private CPayLine[] m_PayLines;
    /// <summary>
    /// Landed symbols by [reel, row], filled in OnSymbolFinished. Entries stay null until a symbol
    /// lands there.
    /// </summary>
    private CSymbolDolphinAndPearls[,] m_Symbols;
    /// <summary>
    /// Sum of the symbol counts the reels return from StartSpin, decreased on each stop. A value of
    /// zero or less means nothing is spinning.
    /// </summary>
    private int m_SpinedSymbolsCount = 0;
    /// <summary>
    /// Count of landed rows per reel. When it reaches SymbolsCount, that reel has fully landed.
    /// </summary>
    private int[] m_SpinedReels;
    /// <summary>
    /// Per-row counters that hand out successive label slots in GetLeftLabelPositionYOffset and
    /// GetRightLabelPositionYOffset.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;
    private int[] m_RightLabelPositionYOffsets;
    private List<CWonLineDolphinAndPearls> m_WonLines;
    /// <summary>
    /// Position of the won line currently shown in the effect cycle.
    /// </summary>
    private int m_WonLinesIndex;
    private bool m_IsWonEffectEnabled;
    /// <summary>
    /// Time since the last accepted click. It grows in Update until it reaches ButtonDisabledTime.
    /// </summary>
    private float m_ButtonDisabledTimeout;
    private float m_WonEffectTime;
    /// <summary>
    /// Display time of the current won line. Once m_WonEffectTime passes it, Update calls
    /// HideWonEffect.
    /// </summary>
    private float m_EffectTimeout;
    private bool m_CanShowStopSpinButton;
    private float m_ShowStopSpinButtonTime;
    private bool m_IsAutoSpin;
    /// <summary>
    /// Set when a base spin is paid and cleared by TryShowVideoAds, so at most one video follows
    /// each finished bonus game.
    /// </summary>
    private bool m_WasBonusGamePlaing;
    private bool m_IsRiskGameActive;
    /// <summary>
    /// Scatters landed in the current spin, reset by StartSpin.
    /// </summary>
    private int m_ScatterCount;
    /// <summary>
    /// Allows the scatter extension of the remaining reels at most once per spin. StopSpin clears
    /// it, so a forced stop is never extended.
    /// </summary>
    private bool m_CanContinueSpin;
    private bool m_IsWaitingEnabled;
    /// <summary>
    /// Coroutine that reschedules the next round of the waiting effect, kept so PlayWaitingTakeWon
    /// can stop it.
    /// </summary>
    private Coroutine m_WaitingCoroutine;
    //SOUNDS
    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;
    [HideInInspector]
    public AudioSource m_ButtonsAudio;
    //TOURNAMENT
    public CTournamentGame m_TournamentGame;
    /// <summary>
    /// Fixed per-line bet in tournament mode, replaced in LoadPlayerStates by the tournament's bet.
    /// </summary>
    private int m_TournamentBet = 10;
    //CHEAT DATA
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    //============================================================================================
    void Start()
    {
        // Ads are optional. Every use of m_AdsSystem checks for null first.
        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }

        // The frame rate is kept low while the scene loads and sets up. Init raises it to 40 with
        // vSync on when it finishes.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;

        // Cameras are found by object name, so each of these names must exist in the scene.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        // Spin randomness and the bonus scatter chance come from UserManager, which overrides the
        // inspector values.
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // The key must be set before LoadPlayerStates reads any ObscuredPrefs value.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
        LoadPlayerStates();
        // Init runs after loading because it relies on the restored bonus, tournament and win
        // state.
        Init();
    }

    private void Init()
    {
        // Pay lines must exist before the control updates below, which use m_PayLines. InitReels
        // also picks the visible reel set from the restored bonus flag.
        InitPayLines();
        InitReels();
        InitSymbols();
        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);
        m_MenuInfo.Init(this);
        //-------------------
        SetBaseGameControlsVisible(!m_IsTournamentActive);
        // A restored bonus game resumes if it has free spins left. Otherwise it is dropped and the
        // base reels are shown.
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

        // A win left pending from the previous session is credited at once, unless a bonus game is
        // still running.
        if (!m_IsBonusGameActive && m_WinSum > 0)
        {
            m_Credits += m_WinSum;
            AddTournamentsScore(m_WinSum);
            m_WinSum = 0;
        }

        WinText.text = m_WinSum.ToString();
        CreditsText.text = m_Credits.ToString();
        // Total bet is the per-line bet times the active lines, for example 2 * 10 = 20.
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        BetLineText.text = GetBet().ToString();
        UpdateBetLineControls();
        //-------------------
        m_WonLines = new List<CWonLineDolphinAndPearls>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    private void Update()
    {
        // Click debounce timer. It stops growing at the limit, and IsButtonClickEnabled resets it
        // to zero.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            m_ButtonDisabledTimeout += Time.deltaTime;
        }

        // The Stop button appears only after the spin has run for ShowStopSpinButtonTimeOut
        // seconds.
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

        // Drives the won-line cycle: each line stays on screen for m_EffectTimeout, then
        // HideWonEffect moves on.
        if (!m_IsWonEffectEnabled)
            return;

        m_WonEffectTime += Time.deltaTime;

        if (m_WonEffectTime > m_EffectTimeout)
        {
            HideWonEffect();
        }
    }

    //=========================== EXTERNAL ===========================
    public void StartSpin()
    {
        // Per-spin state is reset and any running win effects are cleared before the reels move.
        m_ScatterCount = 0;
        m_CanContinueSpin = true;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // How a spin is paid: the bonus game uses up a free spin, a tournament counts the spin
        // itself, and otherwise the credits are charged bet * lines. For example, 5 * 9 = 45 is
        // taken from 1000, leaving 955.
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
            m_Credits = m_Credits - GetBet() * m_ActivePayLinesCount;
            CreditsText.text = m_Credits.ToString();
            m_WasBonusGamePlaing = false;
        }

        SpinButton.interactable = false;

        // The delayed Stop button and the Auto button are offered only on manual base-game spins.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;
        int reelCount = m_Reels.Length;
        for (int i = 0; i < reelCount; i++)
        {
            // i is the start order and index is the reel it starts. With RightToLeft, the last
            // reel starts first and gets no delay.
            int index = (CheckType == ECheckPayLinesType.LeftToRight) ? i : reelCount - i - 1;
            int offset = Random.Range(RandMin, RandMax);

            // In the bonus game, unless the roll falls below ChanceGetScatterInBonusGame, the reel
            // adjusts the offset so that no scatter lands.
            if (m_IsBonusGameActive && Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            {
                offset = m_Reels[index].GetSpinOffsetWithoutScatter(offset);
            }

            // Each reel returns how many symbols will report a stop. The sum is counted down in
            // OnSymbolStopped to detect the end of the spin.
            m_SpinedSymbolsCount += m_Reels[index].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, offset);
            m_SpinedReels[i] = 0;
        }

        UpdateBetLineControls();
        SavePlayerStates();
        // Only base spins play the spin clip. During the bonus game its background audio is
        // playing.
        if (!m_IsBonusGameActive) m_Audio.PlayOneShot(ReelSpin);
    }

    public void StopSpin()
    {
        // A forced stop silences the spin sound, withdraws the Stop button and rules out the
        // scatter extension for this spin.
        m_Audio.Stop();
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;

        foreach (var reel in m_Reels)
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

    public int GetBetByIndex(int BetIndex)
    {
        // In a tournament the bet is fixed and BetIndex is ignored, so every index gives
        // m_TournamentBet.
        if (!m_IsTournamentActive)
        {
            return BetLineConfig[BetIndex];
        }
        else
        {
            return m_TournamentBet;
        }
    }

    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    public void SetBonusIconType(ESymbolTypeDolphinAndPearls _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypeDolphinAndPearls GetBonusIconType()
    {
        return (ESymbolTypeDolphinAndPearls)(int)m_BonusIconType;
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    //============================================================================================
    private void InitReels()
    {
        // Both reel sets are built at once and kept, and SetCurrentReel only switches which one is
        // active and visible.
        m_Reels_Base = new CReelDolphinAndPearls[ReelsCount];
        m_Reels_Bonus = new CReelDolphinAndPearls[ReelsCount];
        m_SpinedReels = new int[ReelsCount];

        for (int i = 0; i < ReelsCount; i++)
        {
            CReelDolphinAndPearls reel = BaseReel[i];
            // Each reel learns its index, is parented to this machine and starts at a random
            // position so the first screen differs per run.
            reel.Init(this, i);

            reel.GetComponent<Transform>().SetParent(transform);

            reel.MoveOn(Random.Range(RandMin, RandMax));

            m_Reels_Base[i] = reel;
        }

        for (int i = 0; i < ReelsCount; i++)
        {
            CReelDolphinAndPearls reel = BonusReel[i];
            reel.Init(this, i);

            reel.GetComponent<Transform>().SetParent(transform);

            reel.MoveOn(Random.Range(RandMin, RandMax));

            m_Reels_Bonus[i] = reel;
        }

        // Chooses the reel set from the restored bonus flag.
        SetCurrentReel(m_IsBonusGameActive);
    }

    public void SetCurrentReel(bool IsBonusGameActive)
    {
        // Switches m_Reels as well as visibility, so StartSpin, StopSpin and OnSymbolFinished all
        // act on the chosen set.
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

    private void SetVisibleStatusReel(CReelDolphinAndPearls[] ReelList, bool IsVisible)
    {
        // Visibility is set on each reel's symbol objects, not on the reel object itself.
        foreach (CReelDolphinAndPearls reel in ReelList)
        {
            foreach (CSymbolDolphinAndPearls symbol in reel.m_Symbols)
            {
                symbol.gameObject.SetActive(IsVisible);
            }
        }
    }

    private void InitPayLines()
    {
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];

        for (int i = 0; i < SymbolsCount; i++)
        {
            m_LeftLabelPositionYOffsets[i] = 0;
            m_RightLabelPositionYOffsets[i] = 0;
        }

        // Line i in m_PayLines is built from config line i, which lets CheckPayLines use the same
        // index for both.
        int count = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[count];

        for (int i = 0; i < count; i++)
        {
            CPayLine PayLine = Instantiate(PayLineBase);
            // Each line gets its own instance of PayLineBase, parented to this machine.
            PayLine.Init(this, i, count, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
            PayLine.GetComponent<Transform>().SetParent(transform);
            m_PayLines[i] = PayLine;
        }
    }

    //Scatter line
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        // A new line object is instantiated for every scatter win, from the cells where scatters
        // landed and in the scatter colour.
        CPayLine ScatterLine = Instantiate(PayLineBase);
        ScatterLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
        ScatterLine.GetComponent<Transform>().SetParent(transform);
        return ScatterLine;
    }

    private void InitSymbols()
    {
        m_Symbols = new CSymbolDolphinAndPearls[ReelsCount, SymbolsCount];
    }

    //============================================================================================
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolDolphinAndPearls _Symbol)
    {
        // Row indices outside the visible grid are ignored, so only landed cells are recorded.
        if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
        {
            m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
            ++m_SpinedReels[_ReelIndex];
            if (_Symbol.GetSymbolType() == ESymbolTypeDolphinAndPearls.ST_SCATTER) ++m_ScatterCount;
            int reelCount = m_Reels.Length;
            // Runs once per reel, when its last visible row has landed.
            if (m_SpinedReels[_ReelIndex] == SymbolsCount)
            {
                bool IsHaveScatter = false;
                for (int i = 0; i < SymbolsCount; i++)
                {
                    if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeDolphinAndPearls.ST_SCATTER)
                    {
                        IsHaveScatter = true;
                        break;
                    }
                }

                // The scatter sound plays only if this reel has a scatter and enough reels remain
                // for three scatters. With five reels, a scatter on reel 1 with one scatter
                // counted gives 1 + 3 = 4, so Scatters[0] plays. On reel 4 with two scatters
                // counted, 2 + 0 = 2, so the plain stop sound plays.
                bool IsPlayingEffect = IsHaveScatter && (m_ScatterCount + (reelCount - _ReelIndex - 1) >= 3);
                AudioClip WonIconStop = IsPlayingEffect ? Scatters[m_ScatterCount - 1] : ReelStop;
                m_Audio.PlayOneShot(WonIconStop);

                // Once two scatters have landed and reels remain, every reel after this one keeps
                // spinning longer, building suspense for a third.
                if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < reelCount - 1)
                {
                    // The suspense spin sound starts only after the stop or scatter clip has
                    // finished.
                    StartCoroutine(DelayAction(WonIconStop.length, () =>
                    {
                        m_Audio.Stop();
                        m_Audio.PlayOneShot(ReelSpinBonus);
                    }));

                    float time = ScatterSpinTime;
                    // Extra spin times are staggered by half a ScatterSpinTime each: 1.5, 2.25,
                    // 3.0 s and so on for the following reels.
                    for (int i = _ReelIndex; i < reelCount - 1; i++)
                    {
                        m_Reels[i + 1].СontinueSpin(time, ScatterSpinSpeed);
                        time += ScatterSpinTime * 0.5f;
                    }
                    m_CanContinueSpin = false;
                }
            }
        }
    }

    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolDolphinAndPearls _Symbol)
    {
        --m_SpinedSymbolsCount;

        // The last stopped symbol ends the spin. Scoring waits for the length of the stop clip so
        // that sound finishes first.
        if (m_SpinedSymbolsCount <= 0)
        {
            m_Audio.Stop();
            StartCoroutine(DelayAction(ReelStop.length, () =>
            {
                CheckPayLines();
                StopSpinButton.gameObject.SetActive(false);
                m_CanShowStopSpinButton = false;
            }));
        }
    }

    /// <summary>
    /// Handles the bonus panel closing. If the bonus game has finished, Take and Risk start
    /// blinking and an ad is queued. Otherwise the next free spin starts.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        bool WasBonusGameActive = _IsBonusGameActive;
        // The bonus stays active unless the panel reported it finished, and this is saved before
        // anything else happens.
        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_IsAutoSpin = false;

        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeDolphinAndPearls.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else
        {
            if (WasBonusGameActive)
            {
                // CheckBonusGameIcon saves state and returns no delay, so the spin starts right
                // away.
                float delayTime = CheckBonusGameIcon();
                StartCoroutine(DelayAction(delayTime, () =>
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

    public void OnRiskGameCardSelected()
    {
        // Take and Risk are locked while the chosen card is revealed.
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    public void OnRiskGameFinished(ERiskResult _Result)
    {
        RiskButton.interactable = true;

        // A loss clears the whole win and replaces Risk with the Close button. A win doubles the
        // win, for example 40 to 80. A dead heat re-enables Take and starts the blinking but keeps
        // the win unchanged.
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
            if (_Result == ERiskResult.RR_DeadHeat) return;
            m_WinSum *= 2;
            WinText.text = m_WinSum.ToString();
            SetTournamentsWin(m_WinSum);
            SavePlayerStates();
            m_Audio.PlayOneShot(RiskWon);
        }
    }

    public void OnRiskGameHided()
    {
        // After the risk panel closes, the bet and lines are cut back to what the credits allow,
        // and a tournament that can no longer continue ends.
        CheckCredits();
        CheckTournamentsGame();
    }

    //ButtonsOnClick
    public override void ExitToLobby()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);

        // The scene change waits ExitTimeout so the click sound can play, and ads shut down before
        // the next scene loads.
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

            // Records the scene name to return to from the free-credits scene.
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
        // Range checks and the debounce are handled in SetActivePayLinesCount and SetBetLineIndex.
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

    //CHEAT METHODS
    public void OnCheatBonusButtonClick()
    {
        // Forces a bonus game with five free spins, as if scatters had triggered it. The panel is
        // shown with the old bonus flag before the flag is set, matching HideWonEffect.
        m_BonusSpinCount = 5;
        m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
        if (m_IsTournamentActive && !m_IsBonusGameActive) m_TournamentGame.SetUIVisible(false, true);
        m_IsBonusGameActive = true;
    }

    public void OnCheatSwitchEffectButtonClick()
    {
        // Shows or hides the debug panel.
        DebugPanel.SetActive(!DebugPanel.activeSelf);
    }

    //ButtonsOnClick
    public void OnInfoButtonClick()
    {
        if (!IsButtonClickEnabled())
            return;

        // Win effects are stopped before the info menu covers the reels.
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_MenuInfo.ShowInfoMenu();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(InfoClose);
    }

    public void OnAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
            return;

        // Sets the flag only. The Auto button is shown during manual spins, so CheckPayLines and
        // HideWonEffect take it from here and chain the next spins.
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
        if (!IsButtonClickEnabled())
            return;

        m_IsAutoSpin = false;

        // If wins are still on show, Take, Risk and Spin come back. Otherwise the Auto button is
        // shown again.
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

        // An open risk game is closed first so its panel and buttons are reset before the win is
        // credited.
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

    public void OnRiskButtonClick()
    {
        // Has no click debounce. It stops the blinking and the win effects before the risk panel
        // opens.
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
        // Hides the risk panel and both Take and Risk, and leaves them interactable for the next
        // win.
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

    private void TakeWin()
    {
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        // The win is added first. When the win is zero this changes nothing and the sound and save
        // below are skipped.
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

        // Runs even when there was no win, so a machine that can no longer afford the bet ends the
        // game here.
        CheckCredits();
        CheckTournamentsGame();
    }

    private bool CheckCredits()
    {
        // Credits are never checked in a tournament.
        if (m_IsTournamentActive)
        {
            return true;
        }

        bool IsCreditsEnough = false;
        // The pending win is counted because this also runs from CheckPayLines before the win has
        // been taken.
        int CreditSum = m_Credits + m_WinSum;

        // Steps the bet index down until bet * lines fits, stopping at index 0. With 30 credits,
        // bets {1,2,5,10} at index 3 and 10 lines, 100 and 50 are too much, so the index drops to
        // 1 (20).
        for (int i = m_BetLineIndex; i >= 0; i--)
        {
            if (GetBetByIndex(i) * m_ActivePayLinesCount <= CreditSum || i == 0)
            {
                m_BetLineIndex = i;
                break;
            }
        }

        // Then reduces the lines until they fit. If even one line at the chosen bet is too much,
        // no count passes and the game is over.
        for (int i = m_ActivePayLinesCount; i >= 1; i--)
        {
            if (GetBet() * i <= CreditSum)
            {
                m_ActivePayLinesCount = i;
                IsCreditsEnough = true;
                break;
            }
        }

        UpdateBetLineControls();

        if (!IsCreditsEnough)
        {
            GameOver();
            return false;
        }

        return true;
    }

    public void GameOver()
    {
        // Every gameplay control is disabled before the end menu is shown.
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
        // Outside a tournament the game-over menu is shown. In a tournament the tournament ends
        // and its final score is shown.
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

    private void SetActivePayLinesCount(int _Count)
    {
        if (!IsButtonClickEnabled())
            return;

        // Allowed counts run from 1 up to the number of configured lines. Anything outside that
        // range is ignored without a sound.
        if (_Count < 1 || _Count > m_PayLines.Length)
            return;

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        // The old active lines are hidden before the new count is shown, so shrinking the count
        // leaves no stale lines.
        for (int i = 0; i < m_ActivePayLinesCount; i++) m_PayLines[i].HideLine();
        m_ActivePayLinesCount = _Count;
        for (int i = 0; i < m_ActivePayLinesCount; i++) m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);
        UpdateBetLineControls();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(Lines);
        SavePlayerStates();
    }

    private void SetBetLineIndex(int _Index)
    {
        if (!IsButtonClickEnabled()) return;

        // Indices outside BetLineConfig are ignored.
        if (_Index < 0 || _Index >= BetLineConfig.Length) return;

        m_BetLineIndex = _Index;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        UpdateBetLineControls();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(Bet);
        SavePlayerStates();
    }

    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        // Increases are offered only if the next step would still fit the credits alone. With 50
        // credits and a bet of 5, going from 9 to 10 lines gives 50, which is allowed.
        bool canIncLines = (m_ActivePayLinesCount < m_PayLines.Length) && !(GetBet() * (m_ActivePayLinesCount + 1) > m_Credits);
        bool canIncBet = (m_BetLineIndex < BetLineConfig.Length - 1) && !(GetBetByIndex((m_BetLineIndex + 1)) * m_ActivePayLinesCount > m_Credits);
        // Bet and line changes are allowed only when idle: no auto spin, bonus game, win effect,
        // risk game, spinning reels or untaken win.
        bool canControle = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;
        IncLinesButton.interactable = canControle && canIncLines;
        IncBetLineButton.interactable = canControle && canIncBet;
        DecLinesButton.interactable = canControle && m_ActivePayLinesCount > 1;
        DecBetLineButton.interactable = canControle && m_BetLineIndex > 0;

        // Lines beyond the active count are hidden each time the controls update.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
        {
            m_PayLines[i].HideLine();
        }
    }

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

        // Hiding the controls also hides every pay line, including active ones.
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
        // The pay table is refreshed only while the info menu is visible.
        if (!m_MenuInfo.isActiveAndEnabled)
            return;

        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 Result = new Vector2();
        // Integer division centres the grid on the origin. With five reels, x = 0 maps to (0 - 2)
        // * 1.38 = -2.76 and x = 2 maps to 0.
        Result.x = (_Coord.x - (ReelsCount / 2)) * CellSize.x;
        Result.y = (_Coord.y - (SymbolsCount / 2)) * CellSize.y;
        return Result;
    }

    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float offset = CellSize.y / LabelOnSymbol; //divider
        int position = m_LeftLabelPositionYOffsets[_SymbolIndex];
        // Each call uses up the next slot for that row. The slots alternate around the centre:
        // counters 0, 1, 2, 3, 4 give 0, -1, +1, -2, +2 times 0.258.
        m_LeftLabelPositionYOffsets[_SymbolIndex] = position + 1;

        if (position % 2 != 0)
        {
            // Odd counters map to negative slots: 1 becomes -2, and integer halving gives -1.
            position = -position - 1;
        }

        return (position / 2) * offset;
    }

    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float offset = CellSize.y / LabelOnSymbol;
        int position = m_RightLabelPositionYOffsets[_SymbolIndex];
        // The same alternating slot scheme as the left labels, using its own counters.
        m_RightLabelPositionYOffsets[_SymbolIndex] = position + 1;

        if (position % 2 != 0)
        {
            position = (position * -1) - 1;
        }

        return (position / 2) * offset;
    }

    //============================================================================================
    //PAY LINES
    private void CheckPayLines()
    {
        // Every bonus-game win is tripled, including scatter wins.
        int BonusGameMultiple = IsBonusGameActive() ? 3 : 1;
        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();
        // Only the first m_ActivePayLinesCount lines are scored, each against config line i.
        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            List<int> LeftReelIndices = new List<int>();
            List<CSymbolDolphinAndPearls> LeftReelSymbols = new List<CSymbolDolphinAndPearls>();
            List<int> LeftReelWildIndices = new List<int>();
            List<CSymbolDolphinAndPearls> LeftReelWildSymbols = new List<CSymbolDolphinAndPearls>();
            Vector2[] PayLineCells = PayLinesConfig.GetLineCells(i);
            // The run starts at the first cell in reading direction. With RightToLeft, the cells
            // are walked from the end using StartIndex - j.
            int StartIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : PayLineCells.Length - 1;
            bool bUsedWild = false;
            //first
            CSymbolDolphinAndPearls SymbolOfSequence = m_Symbols[(int)PayLineCells[StartIndex].x, (int)PayLineCells[StartIndex].y];
            ESymbolTypeDolphinAndPearls SymbolType = SymbolOfSequence.GetSymbolType();
            // PrevSymbolType is the type the run pays for. A leading wild leaves it ST_INVALID so
            // the first non-wild cell sets it.
            ESymbolTypeDolphinAndPearls PrevSymbolType = (SymbolType != ESymbolTypeDolphinAndPearls.ST_WILD) ? SymbolType : ESymbolTypeDolphinAndPearls.ST_INVALID;

            LeftReelIndices.Add(StartIndex);
            LeftReelSymbols.Add(SymbolOfSequence);

            if (SymbolType == ESymbolTypeDolphinAndPearls.ST_WILD)
            {
                LeftReelWildIndices.Add(StartIndex);
                LeftReelWildSymbols.Add(SymbolOfSequence);
                bUsedWild = true;
            }

            for (int j = 1; j < PayLineCells.Length; j++)
            {
                int Index = (CheckType == ECheckPayLinesType.LeftToRight) ? j : StartIndex - j;
                CSymbolDolphinAndPearls Symbol = m_Symbols[(int)PayLineCells[Index].x, (int)PayLineCells[Index].y];
                ESymbolTypeDolphinAndPearls Type = Symbol.GetSymbolType();

                // A scatter ends the run. A scatter in the first cell makes the run just that one
                // cell.
                if (Type == ESymbolTypeDolphinAndPearls.ST_SCATTER || PrevSymbolType == ESymbolTypeDolphinAndPearls.ST_SCATTER)
                    break;

                // A non-wild of a different type ends the run. A wild always extends it.
                if (PrevSymbolType != ESymbolTypeDolphinAndPearls.ST_INVALID && PrevSymbolType != Type && Type != ESymbolTypeDolphinAndPearls.ST_WILD)
                    break;

                if (Type != ESymbolTypeDolphinAndPearls.ST_WILD)
                {
                    PrevSymbolType = Type;
                    SymbolOfSequence = Symbol;
                }
                else
                {
                    bUsedWild = true;
                }

                LeftReelIndices.Add(Index);
                LeftReelSymbols.Add(Symbol);

                // Wilds are recorded only while every cell so far is wild. For W W A W, this gives
                // positions 0 and 1 only.
                if (Type == ESymbolTypeDolphinAndPearls.ST_WILD && LeftReelWildIndices.Count == j)
                {
                    LeftReelWildIndices.Add(Index);
                    LeftReelWildSymbols.Add(Symbol);
                }

            }

            int LeftReelCount = LeftReelIndices.Count;
            // The minimum length comes from the last non-wild symbol in the run, or from the first
            // cell if the run is all wild.
            int MinSize = SymbolOfSequence.GetMinSize();
            int WildCount = LeftReelWildIndices.Count;
            int ReelCount = GetReelsCount();

            if (WildCount != 0)
            {
                // ReelCount is reused here as the minimum length for a pure wild run.
                ReelCount = LeftReelWildSymbols[0].GetMinSize();
            }

            // A line pays nothing unless either the full run or the leading wild run reaches its
            // own minimum length.
            if (LeftReelCount < MinSize && WildCount < ReelCount) continue;
            int _WildMultiple = bUsedWild ? 2 : 1;
            // For example, if GetCost(3) returns 10 with a bet of 2 and a wild in the run, the
            // line pays 10 * 2 * 2 * 1 = 40.
            int WinSum = SymbolOfSequence.GetCost(LeftReelCount) * GetBet() * _WildMultiple * BonusGameMultiple;
            int WildWinSum = 0;

            if (WildCount != 0)
            {
                // Pays the leading wilds by their own cost, with no wild doubling.
                WildWinSum = LeftReelWildSymbols[0].GetCost(WildCount) * GetBet() * BonusGameMultiple;
            }

            // Only the larger of the two pays. On a tie, the wild-only win is chosen.
            if (WinSum > WildWinSum)
            {
                float _ShowTime = WonEffectTime;
                EWonType _SoundType = EWonType.WT_BASE;
                // A run made only of wilds plays the wild sounds.
                if (PrevSymbolType == ESymbolTypeDolphinAndPearls.ST_INVALID) PrevSymbolType = ESymbolTypeDolphinAndPearls.ST_WILD;
                AudioClip _Sound = IconsWonShort[(int)PrevSymbolType];

                // Sound and effect tier by run length: 3 or 4 gives the middle tier, and 5 or more
                // gives the long sound with the extra effect.
                if (LeftReelCount > ShortWonEffectIconCount && LeftReelCount < ExtraWonEffectIconCount)
                {
                    _ShowTime = WonEffectTime;
                    _SoundType = EWonType.WT_BASE;
                    _Sound = IconsWonMiddle[(int)PrevSymbolType];
                }
                else if (LeftReelCount >= ExtraWonEffectIconCount)
                {
                    _ShowTime = ExtraWonEffectTime;
                    _SoundType = EWonType.WT_EXTRA;
                    _Sound = IconsWonLong[(int)PrevSymbolType];
                }

                // Greys all symbols on the first win only, so the winning ones stand out.
                SetGreyscaleIconMode();

                foreach (CSymbolDolphinAndPearls Item in LeftReelSymbols)
                {
                    Item.ShowWonEffect(_SoundType);
                }

                m_WonLines.Add(new CWonLineDolphinAndPearls(WinSum, m_PayLines[i], LeftReelIndices, LeftReelSymbols, _ShowTime, _SoundType, m_Audio, _Sound));
                m_WinSum += WinSum;
            }
            else
            {
                SetGreyscaleIconMode();
                // Wild-only wins always use the fixed sound slot 11.
                AudioClip _Sound = IconsWonShort[11];

                if (WildCount > ShortWonEffectIconCount && WildCount < ExtraWonEffectIconCount)
                {
                    _Sound = IconsWonMiddle[11];
                }
                else if (WildCount >= ExtraWonEffectIconCount)
                {
                    _Sound = IconsWonLong[11];
                }

                foreach (CSymbolDolphinAndPearls Item in LeftReelSymbols)
                {
                    Item.ShowWonEffect(EWonType.WT_BASE);
                }

                m_WonLines.Add(new CWonLineDolphinAndPearls(WildWinSum, m_PayLines[i], LeftReelWildIndices, LeftReelWildSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, _Sound));
                m_WinSum += WildWinSum;
            }
        }

        // Scatters pay anywhere, so the whole grid is scanned regardless of lines.
        List<Vector2> ScatterCells = new List<Vector2>();
        List<int> IndicesScatterLine = new List<int>();
        List<CSymbolDolphinAndPearls> ScatterReel = new List<CSymbolDolphinAndPearls>();
        int Count = 0;
        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                CSymbolDolphinAndPearls Symbol = m_Symbols[i, j];
                if (Symbol.GetSymbolType() != ESymbolTypeDolphinAndPearls.ST_SCATTER)
                    continue;

                ScatterCells.Add(new Vector2(i, j));
                ScatterReel.Add(Symbol);
                IndicesScatterLine.Add(Count++);
            }
        }

        // The minimum count comes from the first scatter found, and the win is paid at the
        // scatter's cost for the number found.
        if (ScatterReel.Count > 0 && ScatterReel[0].GetMinSize() <= Count)
        {
            SetGreyscaleIconMode(); //scatter effect

            CPayLine ScatterLine = CreateScatterLine(ScatterCells);
            // Scatter wins are based on the total bet, so the per-line bet is multiplied by the
            // active line count as well.
            int ScatterWinSum = ScatterReel[0].GetCost(Count) * GetBet() * m_ActivePayLinesCount * BonusGameMultiple;
            AudioClip _Sound = (Count >= 3) ? IconsWonScatterLong : IconsWonScatter;

            // Three or more scatters are added as a scatter-type line whose end triggers free
            // spins. Take and Risk stay locked until then.
            if (Count >= 3)
            {
                m_WonLines.Add(new CWonLineDolphinAndPearls(ScatterWinSum, ScatterLine, IndicesScatterLine, ScatterReel, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, _Sound));
                TakeButton.interactable = false;
                RiskButton.interactable = false;
            }
            else
            {
                m_WonLines.Add(new CWonLineDolphinAndPearls(ScatterWinSum, ScatterLine, IndicesScatterLine, ScatterReel, ScatterEffectTime, EWonType.WT_BASE, m_Audio, _Sound));

                foreach (CSymbolDolphinAndPearls Item in ScatterReel)
                {
                    Item.ShowWonEffect(EWonType.WT_BASE);
                }
            }

            m_WinSum += ScatterWinSum;
        }
        //----
        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);
        SavePlayerStates();

        // Outside a tournament, CheckCredits may lower the bet or lines. If nothing is affordable
        // it calls GameOver and processing stops here.
        if (!m_IsTournamentActive && !CheckCredits())
        {
            return;
        }

        if (m_IsBonusGameActive)
        {
            m_BonusGame.SetWinText(m_WinSum);
        }

        // A spin with no win in a tournament that cannot continue ends in GameOver.
        if (m_WonLines.Count == 0 && !CheckTournamentsGame())
        {
            return;
        }

        // After a manual spin, Spin is re-enabled and the Auto offer that was shown during the
        // spin is withdrawn.
        if (!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }

        // Any win offers Take and Risk (not during auto spin) and starts the first, full-length
        // pass over the won lines.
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
            float delayTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(delayTime, () =>
            {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin)
        {
            // An auto spin with no win calls TakeWin to run the credit checks, then starts the
            // next spin after AutoSpinTimeout.
            TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, () =>
            {
                StartSpin();
            }));
        }
    }

    private void SetGreyscaleIconMode()
    {
        // Runs only before the first won line is added, so the grid is greyed once per result.
        if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
            return;

        foreach (CSymbolDolphinAndPearls Item in m_Symbols)
        {
            if (Item == null) continue;
            Item.SetGrayScaleMode();
        }
    }

    private void ShowAllWonEffects()
    {
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0;
        m_WonLinesIndex = 0;
        // Bonus background music is paused while the wins are shown, and resumed in HideWonEffect
        // when the pass ends.
        if (m_IsBonusGameActive) m_BonusBackAudio.Pause();
        ShowWonEffect();
    }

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

        // Grid entries can still be null before the first spin has landed, hence the check.
        foreach (CSymbolDolphinAndPearls Symbol in m_Symbols)
        {
            if (Symbol != null)
            {
                Symbol.SetBaseColor();
                Symbol.HideWonEffect();
            }
        }

        if (m_WonLines != null)
        {
            foreach (CWonLineDolphinAndPearls Line in m_WonLines)
            {
                Line.HideWonEffect(false);
            }
        }
    }

    private void ShowWonEffect()
    {
        SetDarkColor();
        CWonLineDolphinAndPearls CurrentLine = m_WonLines[m_WonLinesIndex];
        // The first pass uses each line's own show time, for example 4 s for an extra win. Later
        // passes use 1 s per line.
        m_EffectTimeout = m_IsWonEffectShowFirstTime ? CurrentLine.GetShowTime() : WonEffectShowSecondTime;

        // A scatter win clears the symbol effects of the other lines before it plays.
        if (CurrentLine.IsScatter())
        {
            foreach (CSymbolDolphinAndPearls Item in m_Symbols)
            {
                Item.HideWonEffect();
            }
        }

        CurrentLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    private void HideWonEffect()
    {
        m_WonEffectTime = 0;
        bool IsScatterEffect = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);

        m_WonLinesIndex++;
        // The next line is shown until the list runs out. Only then does the pass-end logic below
        // run.
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }

        m_IsWonEffectEnabled = false;
        bool IsFirstTimeCompleeted = m_IsWonEffectShowFirstTime;
        m_IsWonEffectShowFirstTime = false;
        m_WonLinesIndex = 0;

        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }

        if (m_IsBonusGameActive) m_BonusBackAudio.Play();

        // Scatter wins are appended after all pay lines, so a scatter win is the last line of the
        // pass. Ten free spins are granted in the base game, or added to those left during the
        // bonus game: 3 left becomes 13.
        if (IsScatterEffect)
        {
            SetDarkColor();

            if (!m_IsBonusGameActive)
                m_BonusSpinCount = BonusSpinCount;
            else
                m_BonusSpinCount += BonusSpinCount;

            // The panel gets the old bonus flag before it is set, so it can tell a new bonus game
            // from extra spins.
            m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
            if (m_IsTournamentActive && !m_IsBonusGameActive) m_TournamentGame.SetUIVisible(false, true);
            m_IsBonusGameActive = true;
            SavePlayerStates();
        }
        else if (m_IsBonusGameActive)
        {
            // In the bonus game, the end of a pass leads to the next free spin or to the end of
            // the bonus game.
            float delayTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(delayTime, () =>
            {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin)
        {
            // In auto spin the win is taken. The next spin starts only if the tournament, if any,
            // can continue.
            TakeWin();
            if (!CheckTournamentsGame()) return;
            StartCoroutine(DelayAction(AutoSpinTimeout, () =>
            {
                StartSpin();
            }));
        }
        else
        {
            // In manual play the lines keep repeating with shorter timings. The Take/Risk blinking
            // starts once, after the first pass.
            ShowAllWonEffects();
            if (IsFirstTimeCompleeted) PlayWaitingTakeWon();
        }
    }

    private void SetDarkColor()
    {
        // Symbols are darkened only in grayscale mode, but pay line labels are always darkened.
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolDolphinAndPearls Item in m_Symbols)
            {
                Item.SetDarkColor();
            }
        }

        foreach (CPayLine Item in m_PayLines)
        {
            Item.SetLabelDarkColor();
        }
    }

    private void FinishBonusGame()
    {
        // Shows the panel in its finished state and offers Take and Risk for the total bonus win.
        m_BonusGame.ShowPanel(m_IsBonusGameActive, true);
        m_BonusSpinCount = 0;
        TakeButton.gameObject.SetActive(true);
        RiskButton.gameObject.SetActive(true);
        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(false);
    }

    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        // Runs the callback after a delay in scaled game time.
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    private float CheckBonusGameIcon()
    {
        // Only saves state, and reports no delay before the next bonus step.
        SavePlayerStates();
        return 0.0f;
    }

    private void OnBonusEffectFinished()
    {
        if (m_BonusSpinCount > 0)
            StartSpin();
        else
            FinishBonusGame();
    }

    private void PlayWaitingTakeWon()
    {
        TakeButton.interactable = true;
        RiskButton.interactable = true;
        m_IsWaitingEnabled = true;
        // Any earlier waiting loop is stopped first so only one rescheduling chain runs at a time.
        if (m_WaitingCoroutine != null) StopCoroutine(m_WaitingCoroutine);
        PlayWaitingEffect();
    }

    private void PlayWaitingEffect()
    {
        // The loop ends once StopWaitingEfect clears the flag. Each round blinks the sprites and
        // then schedules the next round.
        if (!m_IsWaitingEnabled) return;

        float time = 0;
        int Count = 4;

        for (int i = 0; i < Count; i++)
        {
            // Four steps at 0, 0.5, 1.0 and 1.5 s. Even steps show Take lit and Risk dim, and odd
            // steps the reverse.
            time = (PlayWaitingEffectTime / Count) * i;
            bool IsTakeEnabled = (i % 2 == 0);

            StartCoroutine(DelayAction(time, () =>
            {
                SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
            }));
        }

        m_Audio.PlayOneShot(WaitingTakeWon);

        // The next round starts after PlayWaitingEffectTime, so the effect repeats every 2 s.
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () =>
        {
            PlayWaitingEffect();
        }));
    }

    private void StopWaitingEfect()
    {
        // The sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite
        // ignores calls once the flag is false.
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        // Blink callbacks that were queued before a stop do nothing once waiting has ended.
        if (!m_IsWaitingEnabled) return;
        TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

    public override void SavePlayerStates()
    {
        // Base-game state goes to ObscuredPrefs and UserManager. In a tournament, the tournament
        // game stores the win and the bonus state instead.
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

    private void LoadPlayerStates()
    {
        // The tournament flag decides where all other state is loaded from.
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

        if (!m_IsTournamentActive)
        {
            m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
            // The active line count always starts at UserManager.MaxLines rather than a stored
            // value. Stored keys are used only when present, with defaults otherwise.
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
            m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;
            m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
            m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : (int)ESymbolTypeDolphinAndPearls.ST_INVALID;
            m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
        }
        else
        {
            CCurrentTournamentData Data = UserManager.Instance.GetCurrentTournament();
            // In a tournament the credits are only a placeholder, since spins are not charged. The
            // bet comes from the tournament data.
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

    private void TryShowVideoAds()
    {
        // Shows one video after a finished bonus game and then clears the flag.
        if (m_WasBonusGamePlaing)
        {
            m_WasBonusGamePlaing = false;
            if (m_AdsSystem != null)
            {
                m_AdsSystem.ShowVideo();
            }
        }
    }

    private bool IsButtonClickEnabled()
    {
        // Accepting a click resets the timer, so another click within ButtonDisabledTime (0.3 s)
        // is rejected.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
            return false;

        m_ButtonDisabledTimeout = 0.0f;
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

    private bool CheckTournamentsGame()
    {
        // A tournament is never ended during a bonus game, only once it is over.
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
        // Acts only when idle: no won lines left to show, no symbols spinning and no bonus game.
        // With wins on display, the index is reset to 0, so this stays false.
        if (m_WonLinesIndex >= m_WonLines.Count && m_SpinedSymbolsCount <= 0 && !m_IsBonusGameActive)
        {
            CheckTournamentsGame();
        }
    }
}
