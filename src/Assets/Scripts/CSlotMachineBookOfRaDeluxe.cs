/*
 * Runs one slot machine scene: it restores saved or tournament state, builds the pay lines and two
 * reel sets, charges the stake and starts the reels, then gathers each landed symbol through
 * callbacks from the reels. Once the last symbol stops, it scores pay lines, wilds anywhere on the
 * grid (treated as scatters) and bonus icons, then plays the resulting effects one after another
 * on a timer driven from Update. A won amount stays pending in the win sum until it is taken into
 * credits, doubled or lost in the risk game, or carried through bonus free spins. Auto-spin, bonus
 * and tournament modes change which controls are shown and whether a spin costs credits. Most
 * state changes are saved at once, and Init depends on LoadPlayerStates having run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Guarantees the AudioSource that Start fetches with GetComponent for spin, stop and win sounds.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineBookOfRaDeluxe : CSlotMachineBase
{
    /// <summary>
    /// Sets the side pay lines are read from and the order the reels start in; RightToLeft reverses
    /// both the stagger in StartSpin and the cell walk in CheckPayLines.
    /// </summary>
    public ECheckPayLinesType CheckType = ECheckPayLinesType.LeftToRight;
    public int DefaultCredits = 1000;
    public int DefaultBetIndex = 0;
    /// <summary>
    /// Scene reels for normal and bonus play; InitReels takes the first ReelsCount entries of each
    /// array, so each must hold at least that many.
    /// </summary>
    public CReelBookOfRaDeluxe[] BaseReel = null;
    public CReelBookOfRaDeluxe[] BonusReel = null;
    public CPayLine PayLineBase = null;
    public CPayLineConfig PayLinesConfig = null;
    public CMenuInfo m_MenuInfo = null;
    public Image BaseUIPanelImage = null;
    public TextMeshProUGUI LinesText = null;
    public TextMeshProUGUI CreditsText = null;
    public TextMeshProUGUI BetText = null;
    public TextMeshProUGUI BetLineText = null;
    public TextMeshProUGUI WinText = null;
    public Button InfoButton = null;
    public Button AutoButton = null;
    public Button StopAutoButton = null;
    public Button RiskButton = null;
    public Button CloseRiskButton = null;
    public Button DecBetLineButton = null;
    public Button IncBetLineButton = null;
    public Button DecLinesButton = null;
    public Button IncLinesButton = null;
    public Button TakeButton = null;
    public Button SpinButton = null;
    public Button StopSpinButton = null;
    public Sprite TakeButtonEnabledSprite = null;
    public Sprite TakeButtonDisabledSprite = null;
    public Sprite RiskButtonEnabledSprite = null;
    public Sprite RiskButtonDisabledSprite = null;

    /// <summary>
    /// Per-line stake for each bet index, read through m_BetLineIndex; in a tournament
    /// GetBetByIndex ignores it and uses m_TournamentBet.
    /// </summary>
    public int[] BetLineConfig = null;

    public CBonusGameBookOfRaDeluxe m_BonusGame = null;
    public CRiskGameBookOfRaDeluxe m_RiskGame = null;

    public AudioClip ReelSpin = null;
    public AudioClip ReelSpinBonus = null;
    public AudioClip ReelStop = null;
    public AudioClip AutoStart = null;
    public AudioClip AutoStop = null;
    public AudioClip BackClose = null;
    public AudioClip Bet = null;
    public AudioClip InfoClose = null;
    public AudioClip InfoNext = null;
    public AudioClip Lines = null;
    public AudioClip TakeWon = null;
    public GameObject ButtonsAudio = null;
    /// <summary>
    /// Chosen by m_ScatterCount - 1 when a reel holding a wild stops, so it needs one clip for each
    /// wild count the reels can produce.
    /// </summary>
    public List<AudioClip> Scatters = new List<AudioClip>();
    /// <summary>
    /// Indexed by the integer value of the matched symbol type in CheckPayLines; entry 0 is also
    /// the sound for wins made only of leading wilds.
    /// </summary>
    public List<AudioClip> IconsWonShort = new List<AudioClip>();
    public List<AudioClip> IconsWonLong = new List<AudioClip>();
    public AudioClip IconsWonScatter = null;
    public AudioClip IconsWonBonus = null;
    public AudioClip IconsSetBonus = null;
    public AudioClip RiskWon = null;
    public AudioClip RiskLost = null;
    public AudioClip WaitingTakeWon = null;

    public GameObject BonusBackgroundGroup = null;
    public CAdsSystem m_AdsSystem = null;
    public GameObject DebugPanel = null;

    /// <summary>
    /// Points at either m_Reels_Base or m_Reels_Bonus; SetCurrentReel switches it, and every spin
    /// and stop goes through it.
    /// </summary>
    private CReelBookOfRaDeluxe[] m_Reels = null;
    private CReelBookOfRaDeluxe[] m_Reels_Base = null;
    private CReelBookOfRaDeluxe[] m_Reels_Bonus = null;
    private CPayLine[] m_PayLines = null;
    /// <summary>
    /// Landed symbol for each [reel, row], written by OnSymbolFinished; entries are null until a
    /// reel reports, which is why some loops test for null.
    /// </summary>
    private CSymbolBookOfRaDeluxe[,] m_Symbols = null;
    /// <summary>
    /// Stop callbacks still expected in the current spin: StartSpin adds up what each reel returns,
    /// OnSymbolStopped counts down, and zero means every reel has landed; UpdateBetLineControls and
    /// OnTournamentTimeFinushed read it to tell a spin is running.
    /// </summary>
    private int m_SpinedSymbolsCount = 0;
    /// <summary>
    /// Rows reported so far per reel in the current spin; a reel is complete when its entry reaches
    /// SymbolsCount.
    /// </summary>
    private int[] m_SpinedReels;

    /// <summary>
    /// Per-row counters that hand out stacked label slots in GetLeftLabelPositionYOffset and
    /// GetRightLabelPositionYOffset; they only grow after InitPayLines zeroes them.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;
    private int[] m_RightLabelPositionYOffsets;

    /// <summary>
    /// Wins found by the last CheckPayLines, shown one at a time; m_WonLinesIndex marks the one on
    /// screen.
    /// </summary>
    private List<CWonLineBookOfRaDeluxe> m_WonLines = null;
    private int m_WonLinesIndex = 0;
    /// <summary>
    /// While enabled, Update adds frame time to m_WonEffectTime and hides the current won line once
    /// it passes m_EffectTimeout.
    /// </summary>
    private bool m_IsWonEffectEnabled = false;
    private float m_WonEffectTime = 0.0f;
    private float m_EffectTimeout = 0.0f;
    /// <summary>
    /// Click debounce: IsButtonClickEnabled refuses input until 0.3 s have built up since the last
    /// accepted click.
    /// </summary>
    private float ButtonDisabledTime = 0.3f;
    private float m_ButtonDisabledTimeout = 0.0f;
    /// <summary>
    /// True during the first pass over won lines, where each line uses its own show time; later
    /// passes use WonEffectShowSecondTime.
    /// </summary>
    private bool m_IsWonEffectShowFirstTime = true;
    private float WonEffectShowSecondTime = 1.0f;
    private float WonEffectTime = 2.0f;
    private float ExtraWonEffectTime = 4.0f;
    private float ScatterEffectTime = 6.0f;
    /// <summary>
    /// Runs of at least this many icons get the extra effect type, the longer time and the long
    /// sound.
    /// </summary>
    private int ExtraWonEffectIconCount = 5;

    /// <summary>
    /// Lets Update reveal the stop button ShowStopSpinButtonTimeOut seconds after a manual spin
    /// starts.
    /// </summary>
    private bool m_CanShowStopSpinButton = false;
    private float m_ShowStopSpinButtonTime = 0.0f;
    private bool m_IsAutoSpin = false;
    /// <summary>
    /// Set when a bonus game ends and cleared by TryShowVideoAds, so one finished bonus leads to at
    /// most one video.
    /// </summary>
    private bool m_WasBonusGamePlaing = false;
    private bool m_IsRiskGameActive = false;

    /// <summary>
    /// Wilds landed so far in the current spin, counted in OnSymbolFinished to pick the stop sound
    /// and to trigger longer spins.
    /// </summary>
    private int m_ScatterCount = 0;
    /// <summary>
    /// Allows only one longer spin per spin; StopSpin and the extension itself clear it.
    /// </summary>
    private bool m_CanContinueSpin = true;
    /// <summary>
    /// Keeps the Take/Risk blinking loop going; m_WaitingCoroutine holds its next scheduled repeat
    /// so the loop can be restarted.
    /// </summary>
    private bool m_IsWaitingEnabled = false;
    private Coroutine m_WaitingCoroutine;

    private AudioSource m_Audio = null;
    private AudioSource m_BonusBackAudio = null;
    [HideInInspector]
    public AudioSource m_ButtonsAudio = null;

    /// <summary>
    /// World size of one reel cell; CoordToPos and the label offsets scale by it.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.42f, 1.28f);
    /// <summary>
    /// Number of label slots stacked into one cell height.
    /// </summary>
    public static int LabelOnSymbol = 5;            

    /// <summary>
    /// Obscured fields keep credits, stake and bonus state encrypted in memory and convert
    /// implicitly for arithmetic.
    /// </summary>
    private ObscuredInt m_Credits = 0;
    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;
    private ObscuredInt m_WinSum = 0;
    private ObscuredBool m_IsBonusGameActive = false;
    /// <summary>
    /// A value of -1 means no bonus icon has been chosen; FinishBonusGame's path resets it to
    /// ST_INVALID.
    /// </summary>
    private ObscuredInt m_BonusIconType = -1;
    private ObscuredInt m_BonusSpinCount = 0;


    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;
    /// <summary>
    /// Unity's integer Random.Range excludes the maximum, so the defaults give spin offsets from -5
    /// to 4; Start replaces both with values from the user manager.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;
    /// <summary>
    /// Percent chance per reel in a bonus spin that the random offset is kept; otherwise the reel
    /// moves it to avoid a scatter.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;
    public float ReelDelayTime = 0.4f;

    /// <summary>
    /// Delay before the stop button appears in a manual spin.
    /// </summary>
    public float ShowStopSpinButtonTimeOut = 1.6f;
    /// <summary>
    /// Free spins granted by a scatter win; a retrigger during bonus adds the same amount again.
    /// </summary>
    public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    /// <summary>
    /// Length of one Take/Risk blink cycle, split into four sprite swaps.
    /// </summary>
    private float PlayWaitingEffectTime = 2.0f;
    public float AutoSpinTimeout = 0.5f;
    public float ExitTimeout = 1.0f;
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    //TOURNAMENTS----------------------------------------
    public ObscuredBool m_IsTournamentActive = false;
    public CTournamentGame m_TournamentGame = null;
    /// <summary>
    /// Per-line stake while a tournament runs, loaded from the tournament data.
    /// </summary>
    private int m_TournamentBet = 10;
    //TOURNAMENTS----------------------------------------


    //------------------------------------------------------------
    void Start()
    {
        // Ads are optional; a missing ads system only skips banners and videos.
        if (m_AdsSystem != null)
            m_AdsSystem.ShowBanners();
        // Keeps the screen awake and drops to 10 frames per second while loading; Init brings back
        // vsync and 40 at its end.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;

        // Each camera is found by name and must exist in the scene, or this line throws.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        // Spin offset range and bonus scatter chance come from the user manager and override the
        // inspector values.
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // The key must be set before LoadPlayerStates reads any ObscuredPrefs value.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;

        // Loading comes first because Init picks reels, bonus resumption and UI text from the
        // loaded state.
        LoadPlayerStates();
        Init();
    }

    //------------------------------------------------------------
    void Init()
    {
        // Pay lines are built first because SetBaseGameControlsVisible and UpdateBetLineControls
        // go through m_PayLines; reels follow and pick the set matching the loaded bonus flag.
        InitPayLines();
        InitReels();
        InitSymbols();
        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);
        m_MenuInfo.Init(this);
        
        // In a tournament the base credit, bet and line controls are hidden and the tournament UI
        // takes over.
        SetBaseGameControlsVisible( !m_IsTournamentActive );
        // Resumes a saved bonus: with spins left the bonus panel is restored and a spin starts at
        // once; with none the stale flag is dropped and base reels shown.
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
            m_TournamentGame.StartGame();

        // A win left pending from the last session is credited on load outside bonus play, e.g.
        // 960 credits with 40 pending become 1000 with 0 pending.
        if(!m_IsBonusGameActive && m_WinSum > 0)
        {
            m_Credits += m_WinSum; 
            AddTournamentsScore(m_WinSum);
            m_WinSum = 0;
        }

        WinText.text = m_WinSum.ToString();
        CreditsText.text = m_Credits.ToString();
        // Total stake shown is the per-line bet times active lines, e.g. 5 times 10 lines shows
        // 50.
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        BetLineText.text = GetBet().ToString();
        UpdateBetLineControls();
        
        // The won-line list only exists after this line, so no spin may be scored before Init
        // finishes.
        m_WonLines = new List<CWonLineBookOfRaDeluxe>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;

        // Ends the low frame rate set in Start now that loading is done.
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    //------------------------------------------------------------
    void Update()
    {
        // The debounce timer stops growing once it reaches the limit, so one accepted click is
        // always available after an idle spell.
        if(m_ButtonDisabledTimeout < ButtonDisabledTime)
            m_ButtonDisabledTimeout += Time.deltaTime;

        // Counts toward revealing the stop button once per manual spin and then disarms itself.
        if (m_CanShowStopSpinButton)
        {
            m_ShowStopSpinButtonTime += Time.deltaTime;

            if(m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
            {
                StopSpinButton.gameObject.SetActive(true);
                m_ShowStopSpinButtonTime = 0.0f;
                m_CanShowStopSpinButton = false;
            }
        }

        // Without a won effect running, nothing else in Update needs a timer.
        if (!m_IsWonEffectEnabled)
            return;

        m_WonEffectTime += Time.deltaTime;
        if (m_WonEffectTime > m_EffectTimeout)
            HideWonEffect();
    }

    //------------------------------------------------------------
    public void StartSpin()
    {
        // Clears everything left from the previous spin, including any won-line effect still on
        // screen.
        m_ScatterCount = 0;
        m_CanContinueSpin = true;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // Bonus spins are free and count down, tournament spins are handled by the tournament
        // game, and only normal spins charge bet times lines, e.g. bet 5 with 10 lines takes 50
        // credits.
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
        
        // Manual spins arm the delayed stop button and offer auto-spin while the reels run.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0.0f;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;
        //REELS_SPIN------------------------------------------
        int ReelCount = m_Reels.Length;
        // Every reel restarts, with its index counter reset, and the callbacks each reel promises
        // are added up.
        for (int i = 0; i < ReelCount; ++i)
        {
            // In RightToLeft mode the last reel starts first, so the delay order matches the
            // reading direction.
            int ReelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? i : ReelCount - (i + 1);

            // Random starting shift for this reel, drawn from RandMin up to but not including
            // RandMax.
            int SpinOffset = Random.Range(RandMin, RandMax);

            // In a bonus spin a 0 to 99 roll at or above the chance swaps the offset for one the
            // reel picks without a scatter, so with chance 2 about 98 rolls in 100 avoid scatters.
            if (m_IsBonusGameActive && Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
                SpinOffset = m_Reels[ReelIndex].GetSpinOffsetWithoutScatter(SpinOffset);

            // Reels start staggered by ReelDelayTime times their order, e.g. 0, 0.4, 0.8 s;
            // StartSpin returns how many stop callbacks that reel will send.
            m_SpinedSymbolsCount += m_Reels[ReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, SpinOffset);

            m_SpinedReels[i] = 0;
        }
        //REELS_SPIN------------------------------------------

        UpdateBetLineControls();
        // Saves right after the stake is taken, before any result exists.
        SavePlayerStates();

        // The base spin sound is skipped in bonus play, where bonus background audio runs instead.
        if (!m_IsBonusGameActive) //mute the main game spin in the bonus mode
            m_Audio.PlayOneShot(ReelSpin);
    }

    //------------------------------------------------------------
    public void StopSpin()
    {
        // Cuts the spin sound before the reels are told to stop.
        m_Audio.Stop();

        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        // Blocks the longer scatter spin once the player stops the reels by hand.
        m_CanContinueSpin = false;

        foreach (CReelBookOfRaDeluxe Reel in m_Reels)
            Reel.StopSpin();
    }

    //------------------------------------------------------------
    public float GetSpinSpeed() 
    {
        return SpinSpeed;
    }

    //------------------------------------------------------------
    public Vector2 GetCellSize()
    {
        return CellSize;
    }

    //------------------------------------------------------------
    public int GetReelsCount()
    {
        return ReelsCount;
    }

    //------------------------------------------------------------
    public int GetWinSum()
    {
        return m_WinSum;
    }

    //------------------------------------------------------------
    public int GetBet()
    {
        return GetBetByIndex(m_BetLineIndex);
    }

    //---------------------------------------------------------------------
    public int GetBetByIndex(int BetIndex)
    {
        // In a tournament every index maps to the tournament stake.
        return !m_IsTournamentActive ? BetLineConfig[BetIndex] : m_TournamentBet;
    }

    //------------------------------------------------------------
    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    //---------------------------------------------------------------------
    public void SetBonusIconType(ESymbolTypeBookOfRaDeluxe _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    //---------------------------------------------------------------------
    public ESymbolTypeBookOfRaDeluxe GetBonusIconType()
    {
        return (ESymbolTypeBookOfRaDeluxe)(int)m_BonusIconType;
    }

    //---------------------------------------------------------------------
    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    //------------------------------------------------------------
    private void InitReels()
    {
        // Both reel sets are built at once and kept; only visibility and m_Reels change between
        // them later.
        m_Reels_Base = new CReelBookOfRaDeluxe[ReelsCount];
        m_Reels_Bonus = new CReelBookOfRaDeluxe[ReelsCount];
        m_SpinedReels = new int[ReelsCount];

        //---------------------BASE ---------------
        for (int i = 0; i < ReelsCount; ++i)
        {
            CReelBookOfRaDeluxe Reel = BaseReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(this.transform);
            // Each reel starts at a random shift so the first screen differs between loads.
            Reel.MoveOn(Random.Range(RandMin, RandMax));
            m_Reels_Base[i] = Reel;
        }
        //---------------------BONUS ---------------
        for (int i = 0; i < ReelsCount; ++i)
        {
            CReelBookOfRaDeluxe Reel = BonusReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(this.transform);
            Reel.MoveOn(Random.Range(RandMin, RandMax));
            m_Reels_Bonus[i] = Reel;
        }

        // Shows the set that matches the bonus flag restored by LoadPlayerStates.
        SetCurrentReel(m_IsBonusGameActive);
    }

    //----------------------------------------------------------
    public void SetCurrentReel(bool IsBonusGameActive)
    {
        // The unused set is hidden by deactivating its symbol objects, not its reels.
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

    //----------------------------------------------------------
    private void SetVisibleStatusReel(CReelBookOfRaDeluxe[] ReelList, bool IsVisible)
    {
        //set spiral visible status ------------------
        foreach (CReelBookOfRaDeluxe Reel in ReelList)
        {
            // Visibility is set symbol by symbol on each reel's m_Symbols list.
            foreach (CSymbolBookOfRaDeluxe Symbol in Reel.m_Symbols)
                Symbol.gameObject.SetActive(IsVisible);
        }
    }

    //------------------------------------------------------------
    private void InitPayLines()
    {
        // Every row's label counters start at zero so the first label on a row sits at its centre.
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];
        for (int i = 0; i < SymbolsCount; ++i)
        {
            m_LeftLabelPositionYOffsets[i] = 0;
            m_RightLabelPositionYOffsets[i] = 0;
        }
        //---------------------------------------------
        int PayLinesCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[PayLinesCount];
        for (int i = 0; i < PayLinesCount; ++i)
        {
            // One line object per configured line, indexed like PayLinesConfig; lines from 0 up to
            // the active count are the ones played.
            CPayLine PayLine = Instantiate(PayLineBase) as CPayLine;
            // The sixth argument is false here and true in CreateScatterLine; otherwise the two
            // differ only in index, count, color and cells.
            PayLine.Init(this, i, PayLinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
            PayLine.GetComponent<Transform>().SetParent(this.transform);
            m_PayLines[i] = PayLine;
        }
    }

    //------------------------------------------------------------
    private CPayLine CreateScatterLine( List<Vector2> _Cells )
    {
        // A fresh line object is made for each scatter win, with cells taken from every wild on
        // the grid.
        CPayLine PayLine = Instantiate(PayLineBase) as CPayLine;
        PayLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
        PayLine.GetComponent<Transform>().SetParent(this.transform);
        return PayLine;
    }

    //------------------------------------------------------------
    private void InitSymbols()
    {
        // Allocated once; OnSymbolFinished overwrites entries each spin.
        m_Symbols = new CSymbolBookOfRaDeluxe[ReelsCount, SymbolsCount];
    }

    //------------------------------------------------------------
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolBookOfRaDeluxe _Symbol)
    {
        // Rows outside the visible window are ignored, so only landed visible symbols count.
        if ((_SymbolIndex >= 0) && (_SymbolIndex < SymbolsCount))
        {
            m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
            m_SpinedReels[_ReelIndex]++;

            // Wild symbols are the scatters here: each one landed bumps the counter used for
            // sounds and longer spins.
            if ( _Symbol.GetSymbolType() == ESymbolTypeBookOfRaDeluxe.ST_WILD)
                m_ScatterCount++;

            int ReelCount = m_Reels.Length;
            // The rest of this block runs once per reel, when its last visible row lands.
            if (m_SpinedReels[_ReelIndex] == SymbolsCount)
            {
                bool bIsPlayScatterEffect = false;
                for (int i = 0; i < SymbolsCount; ++i)
                    if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeBookOfRaDeluxe.ST_WILD)
                    {
                        bIsPlayScatterEffect = true;
                        break;
                    }
                // The scatter sound plays only if this reel holds a wild and enough reels remain
                // to reach three; with 5 reels, one wild so far and reel 2 stopping, 1 + 5 - 2 - 1
                // = 3, so it plays.
                bIsPlayScatterEffect = bIsPlayScatterEffect && !(m_ScatterCount + ReelCount - _ReelIndex - 1 < 3);

                // When the scatter sound is chosen this reel holds a wild, so m_ScatterCount is at
                // least one and the index is valid.
                AudioClip StopSpinClip = bIsPlayScatterEffect ? Scatters[m_ScatterCount-1] : ReelStop;
                m_Audio.PlayOneShot(StopSpinClip);

                // After two wilds, if reels remain, every later reel spins longer, once per spin.
                if(m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < ReelCount-1)
                {
                    // The bonus spin sound starts only after the stop clip finishes.
                    StartCoroutine(DelayAction(StopSpinClip.length, delegate ()
                    {
                        m_Audio.Stop();
                        m_Audio.PlayOneShot(ReelSpinBonus);
                    }));

                    // Each later reel gets half ScatterSpinTime more than the one before; with the
                    // defaults they run 1.5, 2.25, 3.0 s longer.
                    float AddSpinTime = ScatterSpinTime;
                    for (int i = _ReelIndex; i < ReelCount-1; ++i)
                    {
                        m_Reels[i+1].СontinueSpin(AddSpinTime, ScatterSpinSpeed);
                        AddSpinTime += ScatterSpinTime / 2.0f;
                    }

                    m_CanContinueSpin = false;
                }
            }
        }
    }

    //------------------------------------------------------------
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolBookOfRaDeluxe _Symbol)
    {
        // Only the last stop callback of the spin goes on to scoring.
        m_SpinedSymbolsCount--;
        if (m_SpinedSymbolsCount > 0)
            return;

        m_Audio.Stop();

        // Scoring waits for the reel stop clip to finish, then hides the stop button.
        StartCoroutine(DelayAction(ReelStop.length, delegate () 
        {
            CheckPayLines();
            StopSpinButton.gameObject.SetActive(false);
            m_CanShowStopSpinButton = false;
        }));
    }

    //------------------------------------------------------------
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        // Called when the bonus panel closes; the first flag is the bonus state before the panel
        // opened, the second says the bonus ended.
        bool IsBonusGameActive = _IsBonusGameActive;

        // The bonus stays active unless the panel reports it finished, and that is saved at once.
        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_IsAutoSpin = false;

        // A finished bonus clears the chosen icon, queues one video ad and starts the Take/Risk
        // prompt.
        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeBookOfRaDeluxe.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else
        {
            // On a retrigger inside bonus play the bonus icon expansion runs first and the spin
            // waits for its returned duration; a fresh bonus spins at once.
            if (IsBonusGameActive)
            {
                float EffectTime = CheckBonusGameIcon();
                StartCoroutine(DelayAction(EffectTime, delegate()
                {
                    StartSpin();
                }));
            }
            else
                StartSpin();
        }
    }

    //------------------------------------------------------------
    public void OnRiskGameCardSelected()
    {
        // Take and Risk stay locked while a card is being revealed.
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    //------------------------------------------------------------
    public void OnRiskGameFinished(ERiskResult _Result)
    {
        // Risk becomes clickable again whatever the result.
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
            // A win or a draw keeps the prize takeable and restarts the Take/Risk prompt.
            TakeButton.interactable = true;
            PlayWaitingTakeWon();

            // A draw leaves the win sum unchanged.
            if (_Result == ERiskResult.RR_DeadHeat)
                return;

            // A won gamble doubles the prize, e.g. 40 becomes 80, and it can be risked again.
            m_WinSum *= 2;
            WinText.text = m_WinSum.ToString();
            SetTournamentsWin(m_WinSum);
            SavePlayerStates();
            m_Audio.PlayOneShot(RiskWon);
        }
    }

    //------------------------------------------------------------
    public void OnRiskGameHided()
    {
        // After the risk panel closes, stake and lines are fitted to the credits left and
        // tournament limits are checked.
        CheckCredits();
        CheckTournamentsGame();
    }

    //------------------------------------------------------------
    public override void ExitToLobby()
    {
        // The click sound plays and the scene loads ExitTimeout seconds later, after ads are shut
        // down.
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate ()
        {
            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();
            SceneManager.LoadScene("Lobby");
        }));
    }

    //---------------------------------------------------------------------
    public override void ExitToFreeCredits()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate ()
        {
            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();
            // Stores a scene name through the user manager before loading the free credits scene.
            UserManager.Instance.SetPreviorsScene("Slot1");
            SceneManager.LoadScene("FreeCredits");
        }));
    }

    //---------------------------------------------------------------------
    public override void ExitToTournaments()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate ()
        {
            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();
            SceneManager.LoadScene("TournamentsMenu");
        }));
    }

    //------------------------------------------------------------
    public void IncActivePayLines()
    {
        // Bounds and debounce are enforced in SetActivePayLinesCount.
        SetActivePayLinesCount(m_ActivePayLinesCount+1);
    }

    //------------------------------------------------------------
    public void DecActivePayLines()
    {
        SetActivePayLinesCount(m_ActivePayLinesCount-1);
    }

    //------------------------------------------------------------
    public void IncBetLine()
    {
        SetBetLineIndex(m_BetLineIndex+1);
    }

    //------------------------------------------------------------
    public void DecBetLine()
    {
        SetBetLineIndex(m_BetLineIndex-1);
    }

    //---------------------------------------------------------------------
    public void OnCheatBonusButtonClick()
    {
        // Debug trigger: grants one bonus spin and opens the bonus panel as a scatter win would.
        m_BonusSpinCount = 1;
        m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
        if (m_IsTournamentActive && !m_IsBonusGameActive)
            m_TournamentGame.SetUIVisible(false, true);

        // The flag is set after ShowPanel so the panel receives the state before the bonus
        // started.
        m_IsBonusGameActive = true;
    }

    //---------------------------------------------------------------------
    public void OnCheatSwitchEffectButtonClick()
    {
        DebugPanel.SetActive(!DebugPanel.activeSelf);
    }

    //---------------------------------------------------------------------
    public void OnInfoButtonClick()
    {
        // Opening the info menu stops any won-line effect and updates the pay table for the
        // current stake.
        if (!IsButtonClickEnabled())
            return;

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_MenuInfo.ShowInfoMenu();
        TryUpdateMenuInfo();

        m_ButtonsAudio.PlayOneShot(InfoClose);

    }

    //---------------------------------------------------------------------
    public void OnAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
            return;

        // Auto-spin takes effect at the next scoring step, where CheckPayLines or HideWonEffect
        // starts the following spin; the button is only shown while reels run.
        m_IsAutoSpin = true;

        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(true);

        SpinButton.interactable = false;
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;

        m_ButtonsAudio.PlayOneShot(AutoStart);
    }

    //---------------------------------------------------------------------
    public void OnStopAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
            return;
        
        m_IsAutoSpin = false;

        // If wins are being shown, manual Take, Risk and Spin come back; otherwise the auto button
        // is offered again.
        if (m_IsWonEffectEnabled)
        {
            AutoButton.gameObject.SetActive(false);
            TakeButton.gameObject.SetActive(true);
            RiskButton.gameObject.SetActive(true);
            SpinButton.interactable = true;
        }
        else
            AutoButton.gameObject.SetActive(true);

        StopAutoButton.gameObject.SetActive(false);

        m_ButtonsAudio.PlayOneShot(AutoStop);
    }

    //---------------------------------------------------------------------
    public void OnTakeButtonClick()
    {
        if (!IsButtonClickEnabled())
            return;

        // An open risk panel is closed first so its buttons are reset before the win is credited.
        if (m_IsRiskGameActive)
            OnCloseRiskButtonClick();

        // Stops the blinking before the buttons are hidden.
        StopWaitingEfect();

        TakeButton.gameObject.SetActive(false);
        RiskButton.gameObject.SetActive(false);
        TakeWin();
        TryShowVideoAds();
    }

    //---------------------------------------------------------------------
    public void OnRiskButtonClick()
    {
        // Marks risk play as active, which also keeps bet and line controls locked.
        m_IsRiskGameActive = true;
        StopWaitingEfect();
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        RiskButton.interactable = false;

        m_RiskGame.ShowPanel();
    }

    //---------------------------------------------------------------------
    public void OnCloseRiskButtonClick()
    {
        // Closing the risk panel hides Take and Risk but leaves them interactable for the next
        // win.
        m_ButtonsAudio.PlayOneShot(InfoClose);

        m_IsRiskGameActive = false;
        m_RiskGame.HidePanel();
        // After a lost gamble the win is already zero, so nothing remains to take.
        RiskButton.gameObject.SetActive(false);
        RiskButton.interactable = true;
        CloseRiskButton.gameObject.SetActive(false);
        TakeButton.gameObject.SetActive(false);
        TakeButton.interactable = true;

        TryShowVideoAds();
    }

    //------------------------------------------------------------
    private void TakeWin()
    {
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // Adds the pending win, then clears, scores and saves it only when the win is positive and
        // the total stays above zero.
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

        // Credit and tournament checks run even when there was nothing to take.
        CheckCredits();
        CheckTournamentsGame();
    }

    //------------------------------------------------------------
    private bool CheckCredits()
    {
        // Tournament play never runs out of credits here.
        if (m_IsTournamentActive)
            return true;

        bool bCreditsEnough = false;

        // Affordability counts the pending win as well as credits.
        int GameCredits = m_Credits + m_WinSum;

        // Steps the bet down to the highest index whose stake fits at the current lines, stopping
        // at index 0 regardless.
        for (int i = m_BetLineIndex; i >= 0; --i)
        {
            if (GetBetByIndex(i) * m_ActivePayLinesCount <= GameCredits || i == 0)
            {
                m_BetLineIndex = i;
                break;
            }
        }

        // Then reduces lines to the most that fit at that bet; e.g. bets [1,5,10] at index 1, 10
        // lines and 6 credits give index 0 and 6 lines.
        for (int i = m_ActivePayLinesCount; i >= 1; --i)
        {
            if (GetBet() * i <= GameCredits)
            {
                m_ActivePayLinesCount = i;
                bCreditsEnough = true;

                break;
            }
        }

        UpdateBetLineControls();

        // If not even one line fits, every control is locked and the game over menu opens.
        if (!bCreditsEnough)
        {
            GameOver();
            return false;
        }

        return true;
    }

    //------------------------------------------------------------
    public void GameOver()
    {
        // Every play control is disabled, so only the menu shown below remains usable.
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

        // A tournament shows its final score instead of the credits game over menu.
        if (!m_IsTournamentActive)
            m_MenuInfo.ShowGameOverMenu();
        else
        {
            m_TournamentGame.GameOver();
            m_MenuInfo.ShowTournamentOverMenu(m_TournamentGame.GetScore());
        }
    }

    //------------------------------------------------------------
    private void SetActivePayLinesCount(int _Count)
    {
        // The debounce runs before the range test, so a refused change still uses up the click
        // window.
        if (!IsButtonClickEnabled())
            return;

        // Line count must stay from 1 up to the number of configured lines.
        if ((_Count < 1) || (_Count > m_PayLines.Length))
            return;

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // hide old cofiguration
        for (int i = 0; i < m_ActivePayLinesCount; ++i)
            m_PayLines[i].HideLine();

        // Lines in use before the change were hidden just above, so a smaller count leaves no
        // extra line on screen.
        m_ActivePayLinesCount = _Count;
        // show new cofiguration
        for (int i = 0; i < m_ActivePayLinesCount; ++i)
            m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);

        UpdateBetLineControls();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(Lines);
        SavePlayerStates();
    }

    //------------------------------------------------------------
    private void SetBetLineIndex(int _Index)
    {
        if (!IsButtonClickEnabled())
            return;

        // Index must lie within BetLineConfig.
        if ((_Index < 0) || (_Index >= BetLineConfig.Length))
            return;
    
        m_BetLineIndex = _Index;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        UpdateBetLineControls();
        TryUpdateMenuInfo();

        m_ButtonsAudio.PlayOneShot(Bet);
        SavePlayerStates();
    }

    //------------------------------------------------------------
    private void UpdateBetLineControls()
    {
        // Refreshes stake, lines and per-line bet text together.
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        // Bet and line changes are allowed only when idle: no auto, bonus, won effect, risk,
        // spinning reels or pending win.
        bool isNotPlayingOrRisking = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;
        // Increases are offered only if the new total fits in credits alone, e.g. bet 5 at 10
        // lines with 52 credits cannot add an eleventh line costing 55.
        bool hasBetLineIncrease = m_ActivePayLinesCount < m_PayLines.Length && (GetBet() * (m_ActivePayLinesCount+1)) <= m_Credits;
        bool hasBetIncrease = m_BetLineIndex < BetLineConfig.Length-1 && (GetBetByIndex(m_BetLineIndex+1) * m_ActivePayLinesCount) <= m_Credits;

        IncLinesButton.interactable = isNotPlayingOrRisking && hasBetLineIncrease;
        IncBetLineButton.interactable = isNotPlayingOrRisking && hasBetIncrease;
        DecLinesButton.interactable = isNotPlayingOrRisking && m_ActivePayLinesCount > 1;
        DecBetLineButton.interactable = isNotPlayingOrRisking && m_BetLineIndex > 0;

        // Hides lines beyond the active count.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; ++i)
            m_PayLines[i].HideLine();
    }

    //------------------------------------------------------------
    private void SetBaseGameControlsVisible(bool _IsVisible)
    {
        // Toggles the credit, bet and line panel and its texts and buttons as one group.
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

        // Hiding the base controls also hides every pay line.
        if(!_IsVisible)
            for (int i = 0; i < m_PayLines.Length; ++i)
                m_PayLines[i].HideLine();
    }

    //------------------------------------------------------------
    private void TryUpdateMenuInfo()
    {
        // Pay table values update only while the info menu is open.
        if (!m_MenuInfo.isActiveAndEnabled)
            return;

        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    //------------------------------------------------------------
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        // Both counts are integers, so the halves round down: with five reels and three rows, cell
        // (2, 1) maps to (0, 0) and reel 0 to x = -2.84.
        Vector2 Pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x,
                                  (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return Pos;
    }

    //------------------------------------------------------------
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        //get left lables position
        float LabelYSize = CellSize.y / LabelOnSymbol; // 5 labels text on 1 symbol
        // Each call on the same row takes the next slot and advances the counter.
        int PositionYOffsetKoef = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex] = PositionYOffsetKoef + 1;
        // Slots alternate around the centre: counters 0, 1, 2, 3, 4 give 0, -1, +1, -2, +2 times a
        // fifth of the cell height.
        if ((PositionYOffsetKoef % 2) != 0)
            PositionYOffsetKoef = -PositionYOffsetKoef - 1;
        return ((PositionYOffsetKoef / 2) * LabelYSize);
    }

    //------------------------------------------------------------
    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        //get right lables position
        float LabelYSize = CellSize.y / LabelOnSymbol;
        // Same slot scheme as the left side, with its own counters.
        int PositionYOffsetKoef = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex] = PositionYOffsetKoef + 1;
        if ((PositionYOffsetKoef % 2) != 0)
            PositionYOffsetKoef = -PositionYOffsetKoef - 1;
        return ((PositionYOffsetKoef / 2) * LabelYSize);
    }

    //------------------------------------------------------------
    private void CheckPayLines()
    {
        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();

        //------------------------------------------
        for (int PayLineIndex = 0; PayLineIndex < m_ActivePayLinesCount; ++PayLineIndex)
        {
            List<int> WonIconCellsY = new List<int>();
            List<CSymbolBookOfRaDeluxe> WonIconList = new List<CSymbolBookOfRaDeluxe>();
            List<int> ExtraWonIconCellsY = new List<int>();
            List<CSymbolBookOfRaDeluxe> ExtraWonIconList = new List<CSymbolBookOfRaDeluxe>();
            Vector2[] Cells = PayLinesConfig.GetLineCells(PayLineIndex);
            // The walk starts at the line's first cell on the reading side.
            int FirstElementIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : Cells.Length - 1;
            CSymbolBookOfRaDeluxe BaseSymbol = m_Symbols[(int)Cells[FirstElementIndex].x, (int)Cells[FirstElementIndex].y];
            ESymbolTypeBookOfRaDeluxe BaseType = BaseSymbol.GetSymbolType();
            // A leading wild leaves the matched type open, shown as ST_INVALID, until the first
            // non-wild symbol fixes it.
            ESymbolTypeBookOfRaDeluxe CheckedType = (BaseType == ESymbolTypeBookOfRaDeluxe.ST_WILD) ? ESymbolTypeBookOfRaDeluxe.ST_INVALID : BaseType;
            //---------------------------------------
            WonIconCellsY.Add(FirstElementIndex);
            WonIconList.Add(BaseSymbol);
            //---------------------------------------------
            if (BaseType == ESymbolTypeBookOfRaDeluxe.ST_WILD)
            {
                // A leading wild also starts the separate wild-only run.
                ExtraWonIconCellsY.Add( FirstElementIndex );
                ExtraWonIconList.Add( BaseSymbol );
            }
            //---------------------------------------------
            for (int i = 1; i < Cells.Length; ++i)
            {
                // RightToLeft walks from the last cell backward.
                int CellIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? i : FirstElementIndex - i;
                CSymbolBookOfRaDeluxe CheckSymbol = m_Symbols[(int)Cells[CellIndex].x, (int)Cells[CellIndex].y];
                ESymbolTypeBookOfRaDeluxe Type = CheckSymbol.GetSymbolType();

                // The run ends at the first symbol that is neither wild nor the fixed type; wild,
                // wild, A, A, B gives a run of four and a wild run of two.
                if ( (CheckedType != ESymbolTypeBookOfRaDeluxe.ST_INVALID) && (CheckedType != Type) && (Type != ESymbolTypeBookOfRaDeluxe.ST_WILD) )
                    break;

                // BaseSymbol follows the last non-wild symbol, whose cost table prices the line.
                if (Type != ESymbolTypeBookOfRaDeluxe.ST_WILD)
                {
                    CheckedType = Type;
                    BaseSymbol = CheckSymbol;
                }
                //---------------------------------------
                WonIconCellsY.Add(CellIndex);
                WonIconList.Add(CheckSymbol);
                //---------------------------------------------
                if ( (Type == ESymbolTypeBookOfRaDeluxe.ST_WILD) && (ExtraWonIconCellsY.Count == i) )
                {
                    // The wild run grows only while it holds every cell so far, that is, while all
                    // earlier cells were wild.
                    ExtraWonIconCellsY.Add(CellIndex);
                    ExtraWonIconList.Add(CheckSymbol);
                }
                //---------------------------------------------
            }

            //---------------------------------------
            int WonIconCount = WonIconCellsY.Count;
            int BaseIconSum = BaseSymbol.GetCost(WonIconCount) * GetBet();
            int MinSymbolCount = BaseSymbol.GetMinSize();

            int ExtraIconCount = ExtraWonIconCellsY.Count;
            // With no leading wild the reel count is the threshold, so the wild test below always
            // fails to reach it and the base run alone decides.
            int ReelCount = GetReelsCount();
            if (ExtraIconCount != 0)
                ReelCount = ExtraWonIconList[0].GetMinSize();

            // A line is skipped only when both the base run and the wild run fall short of their
            // minimums.
            if ((WonIconCount < MinSymbolCount) &&
                (ExtraIconCount < ReelCount))
                continue;
            
            int ExtraIconSum = 0;
            if (ExtraIconCount != 0)
            {
                // The wild-run prize is also multiplied by active lines, e.g. cost 10, bet 2 and
                // 10 lines give 200.
                ExtraIconSum =  ExtraWonIconList[0].GetCost(ExtraIconCount) * 
                                GetBet() *
                                m_ActivePayLinesCount;
            }

            //---------------------------------------
            //select weter to use show extra win sum and effect
            if (BaseIconSum > ExtraIconSum)
            {
                // The larger prize is shown and added; a tie goes to the wild-run branch.
                float WonTime = WonEffectTime;
                EWonType WonType = EWonType.WT_BASE;
                // Runs of ExtraWonEffectIconCount or more switch to the extra effect, longer time
                // and long sound for the matched type.
                AudioClip WonSound = IconsWonShort[(int)CheckedType];
                if (WonIconCount >= ExtraWonEffectIconCount)
                {
                    WonTime = ExtraWonEffectTime;
                    WonType = EWonType.WT_EXTRA;
                    WonSound = IconsWonLong[(int)CheckedType];
                }

                // Greys the whole grid only before the first win is recorded.
                SetGreyscaleIconMode();

                foreach (CSymbolBookOfRaDeluxe Symbol in WonIconList)
                    Symbol.ShowWonEffect(WonType);

                m_WonLines.Add(new CWonLineBookOfRaDeluxe(BaseIconSum, m_PayLines[PayLineIndex], WonIconCellsY, WonIconList, WonTime, WonType, m_Audio, WonSound));
                m_WinSum += BaseIconSum;
            }
            else
            {
                // The whole run animates, but the recorded win covers only the leading wild cells.
                SetGreyscaleIconMode();

                foreach (CSymbolBookOfRaDeluxe Symbol in WonIconList)
                    Symbol.ShowWonEffect(EWonType.WT_BASE);

                m_WonLines.Add(new CWonLineBookOfRaDeluxe(ExtraIconSum, m_PayLines[PayLineIndex], ExtraWonIconCellsY, ExtraWonIconList, WonEffectTime, EWonType.WT_BASE, m_Audio, IconsWonShort[0]));
                m_WinSum += ExtraIconSum;
            }
        }

        //----------------PLAY A SCATTER EFFECT --------------------
        List<Vector2> ScatterIconCoordList = new List<Vector2>();
        // Wilds anywhere on the grid count here; the cell list holds running numbers 0, 1, 2
        // rather than reel indices.
        List<int> ScatterIconCoordCount = new List<int>();
        List<CSymbolBookOfRaDeluxe> ScatterIconList = new List<CSymbolBookOfRaDeluxe>();
        int ScatterCoordCount = 0;
        for (int x = 0; x < ReelsCount; ++x)
        {
            for (int y = 0; y < SymbolsCount; ++y)
            {
                CSymbolBookOfRaDeluxe Symbol = m_Symbols[x, y];
                if (Symbol.GetSymbolType() != ESymbolTypeBookOfRaDeluxe.ST_WILD)
                    continue;

                ScatterIconCoordList.Add(new Vector2(x, y));
                ScatterIconList.Add(Symbol);
                ScatterIconCoordCount.Add(ScatterCoordCount++);
            }
        }

        // Enough wilds, as set by the first wild's minimum, pay cost times bet times lines, and
        // Take and Risk lock because the last shown win leads into free spins.
        if (ScatterIconList.Count > 0 && ScatterIconList[0].GetMinSize() <= ScatterCoordCount)
        {
            SetGreyscaleIconMode();
            CPayLine ScatterPayLine = CreateScatterLine(ScatterIconCoordList);
            int ScatterEffectSum =  ScatterIconList[0].GetCost(ScatterCoordCount) * 
                                    GetBet() * 
                                    m_ActivePayLinesCount;
            m_WonLines.Add(new CWonLineBookOfRaDeluxe(ScatterEffectSum, ScatterPayLine, ScatterIconCoordCount, ScatterIconList, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, IconsWonScatter));
            m_WinSum += ScatterEffectSum;

            TakeButton.interactable = false;
            RiskButton.interactable = false;
        }

        //----------UPDATE WIN VALUE-------------------------
        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);

        SavePlayerStates();
        // Outside tournaments CheckCredits may lower bet or lines, and scoring stops here if
        // nothing is affordable.
        if (!m_IsTournamentActive && !CheckCredits())    //Check credits when win to calculate correct bet value if don't have enough credits
            return;

        if (m_IsBonusGameActive)
            m_BonusGame.SetWinText(m_WinSum);

        // With no win, a finished tournament ends the flow here.
        if(m_WonLines.Count == 0 && !CheckTournamentsGame())
            return;

        //------------------CONTINUE/SHOW WON EFFECTS WHILE AUTOSPIN MODE------------
        if (!m_IsAutoSpin)
        {
            // In manual mode Spin comes back and the auto button is hidden until the next spin.
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }

        //------------------SHOW WON EFFECTS WHILE AUTOSPIN MODE------------
        if (m_WonLines.Count > 0)
        {
            // Wins start the cycling effect, with Take and Risk offered in manual mode.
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
            // With no win during bonus play, the bonus icon expansion runs and the next bonus spin
            // or the bonus end follows after it.
            float EffectTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(EffectTime, delegate () 
            {
                OnBonusEffectFinished();
            }));
        }
        else if(m_IsAutoSpin)
        {
            // With no win in auto mode, the empty take checks credits and the next spin starts
            // after AutoSpinTimeout.
            TakeWin();

            StartCoroutine(DelayAction(AutoSpinTimeout, delegate ()
            {
                StartSpin();
            }));
        }
        //------------------CONTINUE/SHOW WON EFFECTS WHILE AUTOSPIN MODE------------
    }

    //------------------------------------------------------------
    private void SetGreyscaleIconMode()
    {
        // Acts only in grayscale mode and only before any win is recorded, so the grid greys once
        // per scoring.
        if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
            return;

        foreach (CSymbolBookOfRaDeluxe Symbol in m_Symbols)
        {
            if (Symbol != null)
                Symbol.SetGrayScaleMode();
        }
    }

    //------------------------------------------------------------
    private void ShowAllWonEffects()
    {
        // Restarts the cycle from the first won line with a fresh timer.
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0.0f;
        m_WonLinesIndex = 0;

        // Bonus background music pauses during the win display; HideWonEffect resumes it after the
        // last line.
        if (m_IsBonusGameActive)
            m_BonusBackAudio.Pause();
        
        ShowWonEffect();
    }

    //------------------------------------------------------------
    private void HideAllWonEffects()
    {
        // Stops any win sound, resets every line outline and label, and restores every landed
        // symbol.
        if (m_Audio.isPlaying)
            m_Audio.Stop();

        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }

        // Null entries are skipped because reels may not have reported yet.
        foreach (CSymbolBookOfRaDeluxe Symbol in m_Symbols)
            if (Symbol != null)
            {
                Symbol.SetBaseColor();
                Symbol.HideWonEffect();
            }
    }

    //------------------------------------------------------------
    private void ShowWonEffect()
    {
        //SET DARK SYMBOLS---------------------------------------
        SetDarkColor();

        // Greys the grid, then shows the current line over it.
        CWonLineBookOfRaDeluxe WonLine = m_WonLines[m_WonLinesIndex];
        // The first pass uses each line's own time, later passes one second.
        m_EffectTimeout = m_IsWonEffectShowFirstTime ? WonLine.GetShowTime() : WonEffectShowSecondTime;

        //HIDE WON ICON EFFECTS FROM SCATTER ICONS---------------
        if (WonLine.IsScatter())
            foreach (CSymbolBookOfRaDeluxe Symbol in m_Symbols)
                Symbol.HideWonEffect();
        
        // The line is told whether this is its first showing.
        WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    //------------------------------------------------------------
    private void HideWonEffect()
    {
        // Resets the timer and moves to the next won line.
        m_WonEffectTime = 0.0f;

        // The flag is read before the index moves; a scatter win is added last, so it is true only
        // when the final line is a scatter.
        bool bIsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        m_WonLinesIndex++;

        // More lines remain, so the next one shows and the cycle continues.
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }

        //--------FINISH WON EFFECT-------------------------
        m_IsWonEffectEnabled = false;

        // Captured before being cleared so the manual branch knows whether the first full pass
        // just ended.
        bool IsWonEffectShowFirstTime = m_IsWonEffectShowFirstTime;

        m_IsWonEffectShowFirstTime = false;
        m_WonLinesIndex = 0;
        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }

        if (m_IsBonusGameActive)
            m_BonusBackAudio.Play();

        //--------Scatter effect inits bonus---------
        if (bIsScatter)
        {
            // A scatter ends the cycle by greying the grid and entering bonus play.
            SetDarkColor();
            
            // A fresh bonus sets BonusSpinCount spins; a retrigger adds them, e.g. 3 left becomes
            // 13.
            if (!m_IsBonusGameActive) // ----------Start Main Game Bonus Effect
                m_BonusSpinCount = BonusSpinCount;
            else                       // ----------Only Continue Bonus Game
                m_BonusSpinCount += BonusSpinCount;

            // The panel gets the old flag so it can tell a start from a retrigger; closing it
            // calls OnHidedBonusPanel.
            m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
            if (m_IsTournamentActive && !m_IsBonusGameActive)
                m_TournamentGame.SetUIVisible(false, true);

            // Set after ShowPanel and saved so a restart resumes the bonus.
            m_IsBonusGameActive = true;
            SavePlayerStates();

            return;
        }
        //----icons bonus play effect. Before bonus spin a player can get 3 scatters. So iits set again on end bonus spin. 
        else if (m_IsBonusGameActive)
        {
            // After the wins in a bonus spin, the bonus icon expansion runs and then the next spin
            // or the end.
            float EffectTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(EffectTime, delegate () 
            {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin)
        {
            // Auto mode takes the win and spins again unless the tournament has ended.
            TakeWin();

            if (!CheckTournamentsGame())
                return;

            StartCoroutine(DelayAction(AutoSpinTimeout, delegate ()
            {
                StartSpin();
            }));
        }
        else
        {
            // Manual mode loops the wins until the player acts, starting the Take/Risk prompt
            // after the first full pass.
            ShowAllWonEffects();

            if(IsWonEffectShowFirstTime)
                PlayWaitingTakeWon();
        }
    }

    //------------------------------------------------------------
    private void SetDarkColor()
    {
        // Symbols darken only in grayscale mode; line labels always darken.
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolBookOfRaDeluxe Symbol in m_Symbols)
                Symbol.SetDarkColor();
        }

        foreach (CPayLine PayLine in m_PayLines)
            PayLine.SetLabelDarkColor();
    }

    //------------------------------------------------------------
    private void FinishBonusGame()
    {
        // Reports the finished bonus to the panel; its closing sends OnHidedBonusPanel with the
        // finished flag.
        m_BonusGame.ShowPanel(m_IsBonusGameActive, true);
        m_BonusSpinCount = 0;

        TakeButton.gameObject.SetActive(true);
        RiskButton.gameObject.SetActive(true);

        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(false);
    }

    //------------------------------------------------------------
    IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        // Shared timer for all delayed steps, run as coroutines on this component.
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    //------------------------------------------------------------
    private float CheckBonusGameIcon()
    {
        // Finds reels holding the chosen bonus icon, expands it over those reels, pays each active
        // line in turn and returns how long the sequence runs.
        HideAllWonEffects();

        List<Vector2> BonusIconCoordList = new List<Vector2>();
        List<int> BonusIconCoordCount = new List<int>();
        List<CSymbolBookOfRaDeluxe> BonusIconList = new List<CSymbolBookOfRaDeluxe>();

        // Every matching symbol is collected, but each reel is recorded once, by its first
        // matching row.
        for (int x = 0; x < ReelsCount; ++x)
        {
            for (int y = 0; y < SymbolsCount; ++y)
            {
                CSymbolBookOfRaDeluxe Symbol = m_Symbols[x, y];
                if(Symbol.GetSymbolType() != GetBonusIconType())
                    continue;

                BonusIconList.Add(Symbol);
                if(BonusIconCoordCount.Contains(x))
                    continue;
                BonusIconCoordList.Add(new Vector2(x,y));
                BonusIconCoordCount.Add(x);
            }
        }

        // The count is of reels holding the icon, not of icons; fewer than the icon's minimum
        // returns 0 so callers continue at once.
        int BonusIconLifetimeCount = BonusIconCoordCount.Count;
        if (BonusIconLifetimeCount == 0 || BonusIconLifetimeCount < BonusIconList[0].GetMinSize())
            return 0.0f;

        // Clears per-symbol effects and keeps the bonus icons in colour while others grey.
        foreach (CSymbolBookOfRaDeluxe Symbol in m_Symbols)
            Symbol.HideWonEffect();

        if (m_CheatEffectType == EEffectType.ET_Grayscale) //GrayscaleMode
            foreach (CSymbolBookOfRaDeluxe Icon in BonusIconList)
                Icon.SetDefaultMode();

        //IDLE ICONS CONTROLLER------------------------------
        RuntimeAnimatorController BonusAnimatorController = BonusIconList[0].GetAnimatorController();
        // The timeline starts at 0; the greying calls below all run after that zero delay.
        float StartTime = 0.0f;
        for (int X = 0; X < ReelsCount; ++X)
            for (int Y = 0; Y < SymbolsCount; ++Y)
            {
                CSymbolBookOfRaDeluxe Icon = m_Symbols[X, Y];
                if (Icon.GetSymbolType() == GetBonusIconType())
                    continue;

                // Icon is declared inside the loop, so each delayed call keeps its own symbol.
                StartCoroutine(DelayAction(StartTime, delegate ()
                {
                    Icon.SetGrayScaleMode();
                }));
            }

        //CHANGE ICONS----------------------------------------
        foreach (Vector2 BonusIcon in BonusIconCoordList) 
        {
            // Each non-bonus cell on a bonus reel turns into the bonus icon one at a time, from
            // the last row down, BonusSetingIconTimeout apart.
            for (int Y = SymbolsCount - 1; Y >= 0; --Y)
            {
                CSymbolBookOfRaDeluxe Icon = m_Symbols[(int)BonusIcon.x, (int)Y];
                if (Icon.GetSymbolType() == GetBonusIconType())
                    continue;

                StartTime += BonusSetingIconTimeout;
                StartCoroutine(DelayAction(StartTime, delegate ()
                {
                    Icon.SetDefaultMode();
                }));
                StartCoroutine(DelayAction(StartTime, delegate()
                {
                    Icon.SetBonusAnimatorController(BonusAnimatorController);
                }));
                StartCoroutine(DelayAction(StartTime, delegate() 
                {
                    m_Audio.PlayOneShot(IconsSetBonus);
                }));
            }
        }

        //START SETING BONUS-----------------------------------
        List<CWonLineBookOfRaDeluxe> BonusPayLines = new List<CWonLineBookOfRaDeluxe>();
        // Each active line pays the icon's cost for the reel count times the bet; e.g. cost 20,
        // bet 2 gives 40 per line.
        int BonusIconSum = BonusIconList[0].GetCost(BonusIconLifetimeCount) * GetBet();
        List<CSymbolBookOfRaDeluxe> WonIconList = new List<CSymbolBookOfRaDeluxe>();
        for (int i = 0; i < m_ActivePayLinesCount; ++i)
        {
            Vector2[] LineCells = PayLinesConfig.GetLineCells(i);
            List<CSymbolBookOfRaDeluxe> BonusIconSymboList = new List<CSymbolBookOfRaDeluxe>();
            // A line's icons are its cells on the reels that hold the bonus icon.
            for (int j = 0; j < BonusIconCoordList.Count; ++j)
                for (int k = 0; k < LineCells.Length; ++k)
                {
                    Vector2 BonusIconPosInList = BonusIconCoordList[j];
                    if (BonusIconPosInList.x != LineCells[k].x)
                        continue;

                    CSymbolBookOfRaDeluxe Icon = m_Symbols[(int)LineCells[k].x, (int)LineCells[k].y];
                    BonusIconSymboList.Add(Icon);
                    WonIconList.Add(Icon);
                }

            // The reel index list doubles as the cell list passed to the won line.
            BonusPayLines.Add(new CWonLineBookOfRaDeluxe(BonusIconSum, m_PayLines[i], BonusIconCoordCount, BonusIconSymboList, 0.0f, EWonType.WT_BONUS, m_Audio, IconsWonBonus));
        }
        //START BONUS----------------------------------
        for (int i = 0; i < WonIconList.Count; ++i)
        {
            CSymbolBookOfRaDeluxe SpecialIcon = WonIconList[i];
            // Every expanded icon animates once the expansion is done.
            StartCoroutine(DelayAction(StartTime + BonusPlayEffectTimeout, delegate ()
            {
                SpecialIcon.ShowWonEffect(EWonType.WT_BONUS);
            }));
        }

        for (int i = 0; i < BonusPayLines.Count; ++i)
        {
            CWonLineBookOfRaDeluxe Line = BonusPayLines[i];
            // Lines show one after another, BonusPlayEffectTimeout apart; e.g. 6 changed cells at
            // 0.25 s and 10 lines give 1.5 + 3.0 s.
            StartTime += BonusPlayEffectTimeout;
            StartCoroutine(DelayAction(StartTime, delegate () 
            {
                SetDarkColor();
            }));
            StartCoroutine(DelayAction(StartTime, delegate () 
            {
                Line.ShowWonEffect(false);
                // The prize is added as each line appears, so the win sum reaches its full value
                // only near the end of the returned time.
                m_WinSum += BonusIconSum;
                WinText.text = m_WinSum.ToString();
                SetTournamentsWin(m_WinSum);
                m_BonusGame.SetWinText(m_WinSum);
            }));
            StartCoroutine(DelayAction(StartTime + BonusPlayEffectTimeout, delegate ()
            {
                Line.HideWonEffect(false);
            }));
        }

        // A last step clears all effects; its time is the duration callers wait before spinning
        // again.
        StartTime += BonusPlayEffectTimeout;
        StartCoroutine(DelayAction(StartTime, delegate ()
        {
            HideAllWonEffects();
        }));

        SavePlayerStates();
        return StartTime;
    }

    //----------------------------------------------------------------
    private void OnBonusEffectFinished()
    {
        // Ends the bonus when no free spins remain, otherwise spins again.
        if (m_BonusSpinCount <= 0)
            FinishBonusGame();
        else
            StartSpin();
    }

    //----------------------------------------------------------------
    private void PlayWaitingTakeWon()
    {
        // Enables Take and Risk and restarts the blinking loop without letting two repeats stack.
        TakeButton.interactable = true;
        RiskButton.interactable = true;

        m_IsWaitingEnabled = true;

        if (m_WaitingCoroutine != null)
            StopCoroutine(m_WaitingCoroutine);
        PlayWaitingEffect();
    }

    //----------------------------------------------------------------
    private void PlayWaitingEffect()
    {
        // Ends the loop once StopWaitingEfect clears the flag.
        if (!m_IsWaitingEnabled)
            return;

        float DeltaTime = 0.0f;
        int EffectCount = 4;
        for (int i = 0; i < EffectCount; ++i)
        {
            // Four swaps over the cycle, at 0, 0.5, 1.0 and 1.5 s by default, alternate which
            // button looks lit.
            DeltaTime = (PlayWaitingEffectTime / EffectCount) * i;
            bool IsTakeEnabled = (i % 2) == 0;
            StartCoroutine(DelayAction(DeltaTime, delegate ()
            {
                SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
            }));
        }

        m_Audio.PlayOneShot(WaitingTakeWon);

        // Reschedules itself each cycle, keeping the handle so PlayWaitingTakeWon can cancel the
        // repeat.
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, delegate ()
        {
            PlayWaitingEffect();
        }));

    }

    //------------------------------------------------------------
    private void StopWaitingEfect()
    {
        // Sprites are restored while the flag is still set, because SetTakeRiskButtonSprite
        // ignores calls after it is cleared.
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    //------------------------------------------------------------
    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        // Also stops delayed swaps from an ended loop from changing sprites.
        if (!m_IsWaitingEnabled)
            return;

        TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

    //------------------------------------------------------------
    public override void SavePlayerStates()
    {
        // Outside tournaments bonus state goes to ObscuredPrefs and lines, bet, win and credits go
        // through the user manager.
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
            // Tournament play keeps its state in the tournament game and leaves the normal saved
            // credits unchanged.
            m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
        }
    }

    //------------------------------------------------------------
    private void LoadPlayerStates()
    {
        // The tournament flag is read first because it chooses where the rest of the state comes
        // from.
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

        if (!m_IsTournamentActive)
        {
            // Missing keys fall back to defaults: DefaultCredits, DefaultBetIndex, no win and no
            // bonus.
            m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
            // Line count always starts at the user manager's maximum rather than a saved value.
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
            m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;
            m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
            m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : -1;
            m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
        }
        else
        {
            // A tournament starts from DefaultCredits and bet index 0, and takes its stake, win
            // and bonus state from the current tournament.
            CCurrentTournamentData CurrentTournamentData = UserManager.Instance.GetCurrentTournament();
            m_Credits = DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = 0;

            m_TournamentBet = CurrentTournamentData.m_Bet;
            m_WinSum = CurrentTournamentData.m_WinSum;
            m_IsBonusGameActive = CurrentTournamentData.m_IsBonusGameActive;
            m_BonusIconType = CurrentTournamentData.m_BonusIconType;
            m_BonusSpinCount = CurrentTournamentData.m_BonusSpinCount;

            m_TournamentGame.LoadPlayerStates(CurrentTournamentData.m_ID, CurrentTournamentData.m_Score, CurrentTournamentData.m_SpinCount, CurrentTournamentData.m_TimeLeft);
        }
    }

    //---------------------------------------------------------------------
    private void TryShowVideoAds()
    {
        // Shows a video only after a finished bonus, and only once.
        if (!m_WasBonusGamePlaing)
            return;
        
        m_WasBonusGamePlaing = false;
        if (m_AdsSystem != null)
            m_AdsSystem.ShowVideo();
    }

    //---------------------------------------------------------------------------
    private bool IsButtonClickEnabled()
    {
        // An accepted click resets the timer, so a second click within 0.3 s is refused.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
            return false;

        m_ButtonDisabledTimeout = 0.0f;

        return true;
    }

    //---------------------------------------------------------------------------
    private void SetTournamentsWin(int _Win)
    {
        // Win and score reach the tournament only while one is running.
        if (!m_IsTournamentActive)
            return;

        m_TournamentGame.SetWin(_Win);
    }

    //---------------------------------------------------------------------------
    private void AddTournamentsScore(int _Score)
    {
        if (!m_IsTournamentActive)
            return;

        m_TournamentGame.AddScore(_Score);
    }

    //---------------------------------------------------------------------------
    private bool CheckTournamentsGame()
    {
        // A tournament that cannot continue ends the game, but never during bonus play.
        if (m_IsTournamentActive && !m_IsBonusGameActive && !m_TournamentGame.CanContinueGame())
        {
            m_IsAutoSpin = false;
            GameOver();
            return false;
        }

        return true;
    }

    //---------------------------------------------------------------------
    public override void OnTournamentTimeFinushed()
    {
        // Time running out is ignored while wins are showing, reels spin or bonus play runs; later
        // calls to CheckTournamentsGame end it instead.
        if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
            return;

        CheckTournamentsGame();
    }
}
