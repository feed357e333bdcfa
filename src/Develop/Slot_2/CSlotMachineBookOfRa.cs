/*
 * Runs a line-paying slot machine scene. It loads saved credits, bet, win and bonus state, builds
 * the pay lines and two reel sets (base and bonus), and spins whichever set is current. Reels
 * report each landed symbol through OnSymbolFinished and each stop through OnSymbolStopped. When
 * the last symbol stops, CheckPayLines scores the active lines and the wild symbols anywhere on
 * the grid, adds to m_WinSum and queues win lines that Update shows one after another on a timer.
 * When a display cycle ends, HideWonEffect starts or extends the free-spin bonus, plays the
 * bonus-icon expansion, auto-spins, or waits for the player to take the win or gamble it in the
 * risk game. State goes to ObscuredPrefs and UserManager, or to the tournament object while a
 * tournament is active; in a tournament the bet is fixed and spins cost no credits.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using TMPro;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineBookOfRa : CSlotMachineBase
{
    /// <summary>
    /// Grid step in world units, shared by every instance; CoordToPos and both label offset methods
    /// read it.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.42f, 1.28f);
    /// <summary>
    /// Number of label slots one cell height is split into; with the default height 1.28 each label
    /// step is 1.28 / 5 = 0.256.
    /// </summary>
    public static int LabelOnSymbol = 5;
    /// <summary>
    /// Sets both the order in which reels start and the end of each pay line from which matches are
    /// counted.
    /// </summary>
    public ECheckPayLinesType CheckType;
    /// <summary>
    /// Bet index used only when no saved "BetIndex" key exists.
    /// </summary>
    public int DefaultBetIndex;

    /// <summary>
    /// InitReels reads entries 0 to ReelsCount - 1 of this array and of BonusReel, so each needs at
    /// least that many reels.
    /// </summary>
    public CReelBookOfRa[] BaseReel;
    public CReelBookOfRa[] BonusReel;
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
    /// Per-line bet values, indexed by m_BetLineIndex. CheckCredits walks down from the current
    /// index to find an affordable bet, so the list is expected in rising order.
    /// </summary>
    public int[] BetLineConfig;

    public CBonusGameBookOfRa m_BonusGame;
    public CRiskGameBookOfRa m_RiskGame;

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
    /// <summary>
    /// Indexed by m_ScatterCount - 1 when a reel with a wild stops, so it needs one clip for each
    /// wild count that can occur.
    /// </summary>
    public List<AudioClip> Scatters;
    /// <summary>
    /// Indexed by (int) of a symbol type, so it needs one clip per type in enum order; entry 0 also
    /// sounds for wild-run wins.
    /// </summary>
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

    public int DefaultCredits = 1000;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;
    /// <summary>
    /// Start overwrites both bounds from UserManager. The int overload of Random.Range excludes the
    /// upper bound, so the defaults give offsets from -5 to 4.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;
    /// <summary>
    /// Percentage checked against Random.Range(0, 100) on each reel of a bonus spin; any roll at or
    /// above it removes wilds from that reel's result.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;
    public float ReelDelayTime = 0.4f;
    public float ShowStopSpinButtonTimeOut = 1.6f;
    /// <summary>
    /// Free spins granted per trigger. A retrigger during the bonus adds this many to the spins
    /// left instead of replacing them.
    /// </summary>
    public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    public float AutoSpinTimeout = 0.5f;
    public float ExitTimeout = 1.0f;

    /// <summary>
    /// Points at either m_Reels_Base or m_Reels_Bonus; SetCurrentReel switches it, and spinning,
    /// stopping and scatter extension act only on this set.
    /// </summary>
    private CReelBookOfRa[]     m_Reels;
    private CReelBookOfRa[]     m_Reels_Base;
    private CReelBookOfRa[]     m_Reels_Bonus;
    private CPayLine[]          m_PayLines;
    /// <summary>
    /// Landed symbols by [reel, row], filled by OnSymbolFinished. Entries are null until a reel has
    /// stopped at least once, which is why some loops skip nulls.
    /// </summary>
    private CSymbolBookOfRa[,]  m_Symbols;
    /// <summary>
    /// Sum of the counts returned by the reels' StartSpin, reduced by one per OnSymbolStopped; zero
    /// means every reel is idle. UpdateBetLineControls and OnTournamentTimeFinushed also read it.
    /// </summary>
    private int                 m_SpinedSymbolsCount;

    /// <summary>
    /// Visible symbols landed per reel in this spin; a reel is finished when its entry reaches
    /// SymbolsCount.
    /// </summary>
    private int[]               m_SpinedReels;
    /// <summary>
    /// Per-row counters that spread the labels of several pay lines sharing a row; see
    /// GetLeftLabelPositionYOffset.
    /// </summary>
    private int[]               m_LeftLabelPositionYOffsets;
    private int[]               m_RightLabelPositionYOffsets;

    /// <summary>
    /// Wins of the last check in the order found; m_WonLinesIndex is the one currently on screen.
    /// </summary>
    private List<CWonLineBookOfRa>  m_WonLines;
    private int                     m_WonLinesIndex;
    /// <summary>
    /// A base-symbol run of at least this many cells gets the long effect time and the long sound.
    /// </summary>
    private int                     ExtraWonEffectIconCount = 5;

    private bool                m_IsWonEffectEnabled;

    /// <summary>
    /// Debounce clock: Update grows it up to ButtonDisabledTime and IsButtonClickEnabled resets it
    /// to zero on each accepted click.
    /// </summary>
    private float               m_ButtonDisabledTimeout;
    private float               ButtonDisabledTime = 0.3f;
    private float               m_WonEffectTime;
    private float               m_EffectTimeout;
    private float               WonEffectShowSecondTime = 1.0f;
    private float               WonEffectTime = 2.0f;
    private float               ExtraWonEffectTime = 4.0f;
    private float               ScatterEffectTime = 6.0f;

    /// <summary>
    /// Set on a manual base spin; Update then counts m_ShowStopSpinButtonTime up to
    /// ShowStopSpinButtonTimeOut before revealing the stop button.
    /// </summary>
    private bool                m_CanShowStopSpinButton;
    private float               m_ShowStopSpinButtonTime;

    private bool                m_IsAutoSpin;
    /// <summary>
    /// On the first pass through the wins each line stays up for its own show time; on later passes
    /// each stays up for WonEffectShowSecondTime.
    /// </summary>
    private bool                m_IsWonEffectShowFirstTime = true;
    /// <summary>
    /// Set when a bonus round finishes and cleared by TryShowVideoAds, so at most one video is
    /// shown per finished bonus.
    /// </summary>
    private bool                m_WasBonusGamePlaing;
    private bool                m_IsRiskGameActive;

    /// <summary>
    /// Wilds landed so far in the current spin, counted per symbol by OnSymbolFinished.
    /// </summary>
    private int                 m_ScatterCount;
    /// <summary>
    /// Lets OnSymbolFinished extend the remaining reels only once per spin; StopSpin also clears
    /// it.
    /// </summary>
    private bool                m_CanContinueSpin;

    /// <summary>
    /// Obscured values hold money and bonus state in memory; SavePlayerStates and LoadPlayerStates
    /// carry them between sessions.
    /// </summary>
    private ObscuredInt         m_Credits                       = 0;
    private ObscuredInt         m_BetLineIndex                  = 0;
    private ObscuredInt         m_ActivePayLinesCount           = 0;
    private ObscuredInt         m_WinSum                        = 0;
    private ObscuredBool        m_IsBonusGameActive             = false;
    /// <summary>
    /// Enum stored as an int so it can be obscured and saved; -1 is used when no bonus icon is
    /// chosen.
    /// </summary>
    private ObscuredInt         m_BonusIconType                 = -1; // ESymbolTypeBookOfRa
    private ObscuredInt         m_BonusSpinCount                = 0;

    /// <summary>
    /// Length of one blink cycle of the Take and Risk button sprites in PlayWaitingEffect.
    /// </summary>
    private float               PlayWaitingEffectTime = 2.0f;
    /// <summary>
    /// The greyscale and dark-colour passes over the symbols run only while this equals
    /// ET_Grayscale.
    /// </summary>
    private EEffectType         m_CheatEffectType = EEffectType.ET_Grayscale;

    [HideInInspector]
    public AudioSource          m_ButtonsAudio;
    // Tournament
    public ObscuredBool m_IsTournamentActive = false;
    /// <summary>
    /// Replaces the BetLineConfig lookup in GetBetByIndex while a tournament is active;
    /// LoadPlayerStates sets it from the current tournament.
    /// </summary>
    private int m_TournamentBet = 10; //for UserManager.Instance.CurrentTournament
    public CTournamentGame m_TournamentGame;

    // Unity Functions
    private bool m_IsWaitingEnabled;
    /// <summary>
    /// Handle of the delayed restart of the blink loop, kept so PlayWaitingTakeWon can cancel it
    /// before starting a fresh loop.
    /// </summary>
    private Coroutine m_WaitingCoroutine;
    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;

    private void Start()
    {
        if(m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }
        // Keeps the display awake during play.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;
        // GameObject.Find matches exact object names, so each of these four cameras must exist
        // under that name or the chained GetComponent call throws.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = (float)DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = (float)DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = (float)DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = (float)DisplayAspect;

        m_Audio                 = GetComponent<AudioSource>();
        m_BonusBackAudio        = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio          = ButtonsAudio.GetComponent<AudioSource>();

        // Spin randomness and the bonus wild chance come from UserManager and override the
        // inspector values.
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // The key is set before LoadPlayerStates so saved ObscuredPrefs values are read with the
        // same key they were written with.
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;

        // Loading comes first because Init and InitReels read the loaded bonus flag, win sum, bet
        // and line count.
        LoadPlayerStates();
        Init();
    }

    private void Init()
    {
        // Pay lines are built first because SetBaseGameControlsVisible and UpdateBetLineControls
        // index m_PayLines.
        InitPayLines();
        InitReels();
        InitSymbols();

        // Each sub-game receives this machine so it can call back into it.
        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);
        m_MenuInfo.Init(this);

        // Tournament
        SetBaseGameControlsVisible(!m_IsTournamentActive);
        // Resumes a saved bonus round: with spins left the panel is restored and a free spin
        // starts at once; with none left the flag is cleared and the base reels are shown.
        if(m_IsBonusGameActive)
        {
            if (m_BonusSpinCount > 0)
            {
                m_BonusGame.LoadGame();
                StartSpin();
            } else
            {
                m_IsBonusGameActive = false;
                SetCurrentReel(false);
            }
        }
        if(m_IsTournamentActive)
        {
            m_TournamentGame.StartGame();
        }
        // A win left unbanked from the last session is credited on load unless a bonus is still
        // running; for example, saved credits 500 and win 40 become 540 credits and win 0.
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

        m_WonLines = new List<CWonLineBookOfRa>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;

        // Restores the normal frame settings after the low-rate loading phase set in Start.
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    private void Update()
    {
        // Grows the debounce clock until it reaches the threshold; IsButtonClickEnabled refuses
        // clicks until then.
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

        // The rest cycles the win lines: once the current line has been up for m_EffectTimeout,
        // HideWonEffect moves on.
        if (!m_IsWonEffectEnabled)
        {
            return;
        }

        m_WonEffectTime += Time.deltaTime;
        if (m_WonEffectTime > m_EffectTimeout)
        {
            HideWonEffect();
        }
    }

    // Public Functions
    public void StartSpin()
    {
        // Starts one spin: clears the last win display, pays for the spin, starts every reel with
        // a random offset and saves. Results arrive later through OnSymbolFinished and
        // OnSymbolStopped.
        m_ScatterCount = 0;
        m_CanContinueSpin = true;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // Bonus spins are free and only count down, tournament spins are handed to the tournament
        // object, and base spins cost bet times lines; for example, bet 5 on 10 lines takes 50
        // credits.
        if (m_IsBonusGameActive)
        {
            m_BonusSpinCount--;
            m_BonusGame.SetSpinCountText(m_BonusSpinCount);
        }
        else if(m_IsTournamentActive)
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
        // The stop button and its timer are offered only on manual base spins; Auto stays visible
        // so auto-play can be switched on during this spin.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;
        int ReelCount = m_Reels.Length;
        // Reels start in check order. The delay uses the loop position, so the reel checked first
        // starts first and, with 0.4 s, the third waits 0.8 s.
        for (int ReelIndex = 0; ReelIndex < ReelCount; ++ReelIndex)
        {
            int CurrentReelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? ReelIndex : ReelCount - 1 - ReelIndex;
            int SpinOffset = UnityEngine.Random.Range(RandMin, RandMax);
            // In a bonus spin, any roll at or above the chance has the reel adjust the offset so
            // no wild lands.
            if (m_IsBonusGameActive)
            {
                if(UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)// 98 / 2% chance to get the scatter (wild)symbol
                    SpinOffset = m_Reels[CurrentReelIndex].GetSpinOffsetWithoutScatter(SpinOffset);
            }
            // StartSpin returns how many symbols will report stopping; the total tells
            // OnSymbolStopped when the last reel is done.
            m_SpinedSymbolsCount += m_Reels[CurrentReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * ReelIndex, SpinOffset);
            m_SpinedReels[ReelIndex] = 0;
        }
        UpdateBetLineControls();

        // Saving before the result keeps the deducted credits or the used free spin if the game is
        // closed mid-spin.
        SavePlayerStates();
        if (!m_IsBonusGameActive)
            m_Audio.PlayOneShot(ReelSpin);
    }

    public void StopSpin()
    {
        // Player stop: silences the spin sound, hides the button, cancels any scatter extension
        // for this spin and asks each reel to stop.
        m_Audio.Stop();
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;
        foreach (CReelBookOfRa Reel in m_Reels)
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
        return m_WinSum;
    }

    public int GetBet()
    {
        return GetBetByIndex(m_BetLineIndex);
    }

    public int GetBetByIndex(int BetIndex)
    {
        // In a tournament the index is ignored and the tournament's fixed bet is returned.
        return (m_IsTournamentActive) ? m_TournamentBet : BetLineConfig[BetIndex];
    }

    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    public void SetBonusIconType(ESymbolTypeBookOfRa _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypeBookOfRa GetBonusIconType()
    {
        return (ESymbolTypeBookOfRa)((int)m_BonusIconType);
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    // Initialization
    private void InitReels()
    {
        // Both reel sets are set up once, each reel placed at a random starting position;
        // SetCurrentReel then shows one set and hides the other.
        m_Reels_Base = new CReelBookOfRa[ReelsCount];
        m_Reels_Bonus = new CReelBookOfRa[ReelsCount];
        m_SpinedReels = new int[ReelsCount];

        for (int ReelIndex = 0; ReelIndex < ReelsCount; ++ReelIndex)
        {
            CReelBookOfRa InstReel = BaseReel[ReelIndex];
            InstReel.Init(this, ReelIndex);
            InstReel.GetComponent<Transform>().SetParent(transform);
            InstReel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels_Base[ReelIndex] = InstReel;
        }
        for (int ReelIndex = 0; ReelIndex < ReelsCount; ++ReelIndex)
        {
            CReelBookOfRa InstReel = BonusReel[ReelIndex];
            InstReel.Init(this, ReelIndex);
            InstReel.GetComponent<Transform>().SetParent(transform);
            InstReel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels_Bonus[ReelIndex] = InstReel;
        }
        SetCurrentReel(m_IsBonusGameActive);
    }

    public void SetCurrentReel(bool IsBonusGameActive)
    {
        // Switches which set spins and is scored, and toggles symbol visibility so only that set
        // is seen.
        if (!IsBonusGameActive)
        {
            Debug.Log("SET BASE REELS");
            m_Reels = m_Reels_Base;
            SetVisibleStatusReel(m_Reels_Base, true);
            SetVisibleStatusReel(m_Reels_Bonus, false);
        } else
        {
            Debug.Log("SET BONUS REELS");
            m_Reels = m_Reels_Bonus;
            SetVisibleStatusReel(m_Reels_Base, false);
            SetVisibleStatusReel(m_Reels_Bonus, true);
        }
    }

    private void SetVisibleStatusReel(CReelBookOfRa[] ReelList, bool IsVisible)
    {
        foreach (CReelBookOfRa Reel in ReelList)
        {
            foreach (CSymbolBookOfRa _Symbol in Reel.m_Symbols)
            {
                _Symbol.gameObject.SetActive(IsVisible);
            }
        }
    }

    private void InitPayLines()
    {
        // One label counter per row, starting at zero.
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];
        for (int SymbolIndex = 0; SymbolIndex < SymbolsCount; ++SymbolIndex)
        {
            m_LeftLabelPositionYOffsets[SymbolIndex] = 0;
            m_RightLabelPositionYOffsets[SymbolIndex] = 0;
        }

        // Each configured line becomes an instance of the prefab with its colour and cells; the
        // false argument marks it as a regular line.
        int NumberPayLin = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[NumberPayLin];
        for (int PayLineIndex = 0; PayLineIndex < NumberPayLin; ++PayLineIndex)
        {
            CPayLine InstPayLine = Instantiate(PayLineBase);
            InstPayLine.Init(this, PayLineIndex, NumberPayLin, PayLinesConfig.GetLineColor(PayLineIndex), PayLinesConfig.GetLineCells(PayLineIndex), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX);
            InstPayLine.GetComponent<Transform>().SetParent(transform);
            m_PayLines[PayLineIndex] = InstPayLine;
        }
    }

    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        // Builds a line through the wild cells of the current grid; index and count 0 with the
        // true flag mark it as a scatter line. It is not stored in m_PayLines, so loops over those
        // lines leave it alone.
        CPayLine InstPayLine = Instantiate(PayLineBase);
        InstPayLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX);
        InstPayLine.GetComponent<Transform>().SetParent(transform);
        return InstPayLine;
    }

    private void InitSymbols()
    {
        // Sized [reels, rows]; entries are filled as symbols land.
        m_Symbols = new CSymbolBookOfRa[ReelsCount, SymbolsCount];
    }

    // Delegate Functions
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolBookOfRa _Symbol)
    {
        // Records a landed symbol. Indexes outside the visible rows are ignored, so only the
        // SymbolsCount visible cells of each reel are counted.
        if (_SymbolIndex < 0 || _SymbolIndex >= SymbolsCount)
        {
            return;
        }
        m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
        ++m_SpinedReels[_ReelIndex];
        if (_Symbol.GetSymbolType() == ESymbolTypeBookOfRa.ST_WILD)
        {
            ++m_ScatterCount;
        }

        int ReelCount = m_Reels.Length;
        // When a reel's last visible symbol lands, the stop sound and the possible extension of
        // the remaining reels are decided.
        if (m_SpinedReels[_ReelIndex] == SymbolsCount)
        {
            bool IsScatterSymbol = false;
            for (int SymbolIndex = 0; SymbolIndex < SymbolsCount; ++SymbolIndex)
            {
                if (m_Symbols[_ReelIndex, SymbolIndex].GetSymbolType() == ESymbolTypeBookOfRa.ST_WILD)
                {
                    IsScatterSymbol = true;
                    break;
                }
            }
            AudioClip StopReelSound;
            // The scatter sound plays when this reel holds a wild and the wilds so far plus the
            // reels after it could still reach 3. For example, with 5 reels, reel 2 stopping and 1
            // wild: 1 + 5 - 2 - 1 = 3, so Scatters[0] plays.
            bool IsEnabledScatterSpinSpeed = (IsScatterSymbol) && (m_ScatterCount + ReelCount - _ReelIndex - 1 >= 3);
            if (IsEnabledScatterSpinSpeed)
            {
                StopReelSound = Scatters[((int)m_ScatterCount) - 1];
            }
            else
            {
                StopReelSound = ReelStop;
            }
            m_Audio.PlayOneShot(StopReelSound);
            // From the second wild on, every later reel spins longer: with ScatterSpinTime 1.5 the
            // next reel gets 1.5, the one after 2.25, then 3.0. Clearing m_CanContinueSpin keeps
            // this to once per spin.
            if(m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < ReelCount - 1)
            {
                // Starts the tense spin loop once the stop clip has finished.
                StartCoroutine(DelayAction(StopReelSound.length, () => {
                    m_Audio.Stop();
                    m_Audio.PlayOneShot(ReelSpinBonus);
                }));
                float continueTimeOffset = ScatterSpinTime;
                for (int ReelIndex = _ReelIndex; ReelIndex < ReelCount - 1; ++ReelIndex)
                {
                    m_Reels[ReelIndex + 1].СontinueSpin(continueTimeOffset, ScatterSpinSpeed);
                    continueTimeOffset += ScatterSpinTime / 2.0f;
                }
                m_CanContinueSpin = false;
            }
        }
    }

    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolBookOfRa _Symbol)
    {
        // Only the last stopped symbol of the spin goes on; the wait of one stop-clip length gives
        // the final stop sound time before scoring.
        --m_SpinedSymbolsCount;
        if(m_SpinedSymbolsCount > 0)
        {
            return;
        }

        m_Audio.Stop();
        StartCoroutine(DelayAction(ReelStop.length, () => {
            CheckPayLines();
            StopSpinButton.gameObject.SetActive(false);
            m_CanShowStopSpinButton = false;
        }));
    }

    // Public Function
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        // Handles the bonus panel closing. A finished bonus clears the bonus icon and starts the
        // Take/Risk blink; a retrigger plays the icon expansion before the next free spin; a first
        // entry spins at once. The flag is saved before any of these.
        bool WasBonusGameActive = _IsBonusGameActive;
        m_IsBonusGameActive = (_IsBonusGameFinished) ? false : true;

        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_IsAutoSpin = false;
        if (_IsBonusGameFinished)// finish Bonus
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeBookOfRa.ST_INVALID);
            PlayWaitingTakeWon();
        } else if(WasBonusGameActive)
        {
            float Timeout = CheckBonusGameIcon();
            StartCoroutine(DelayAction(Timeout, () =>
            {
                StartSpin();
            }));
        } else
        {
            StartSpin();
        }
    }
    public void OnRiskGameCardSelected()
    {
        // Locks Take and Risk while a risk card is being revealed.
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }
    public void OnRiskGameFinished(ERiskResult _Result)
    {
        // A loss zeroes the win and leaves only the close button. A dead heat keeps the win as it
        // is. A win doubles it, for example 40 to 80, and saves.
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
        } else
        {
            TakeButton.interactable = true;
            PlayWaitingTakeWon();
            if (_Result == ERiskResult.RR_DeadHeat)
            {
                return;
            }
            m_WinSum *= 2;
            WinText.text = m_WinSum.ToString();
            SetTournamentsWin(m_WinSum);
            SavePlayerStates();
            m_Audio.PlayOneShot(RiskWon);
        }
    }
    public void OnRiskGameHided()
    {
        // After the risk panel closes the bet may need lowering and a finished tournament is
        // checked.
        CheckCredits();
        CheckTournamentsGame();
    }
    public override void ExitToLobby()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        // Quits the whole application rather than loading another scene.
        Application.Quit();
    }
    public override void ExitToFreeCredits()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        // The delay lets the close sound play; ads are shut down before the scene change, and the
        // slot scene name is stored so the credits scene can return to it.
        StartCoroutine(DelayAction(ExitTimeout, () => {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown();
            }
            UserManager.Instance.SetPreviorsScene("Slot1");
            SceneManager.LoadScene("FreeCredits", LoadSceneMode.Single);
        }));
    }
    public override void ExitToTournaments()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, () => {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown();
            }
            SceneManager.LoadScene("TournamentsMenu", LoadSceneMode.Single);
        }));
    }
    public void IncActivePayLines()
    {
        // Bounds and the click debounce are checked inside the setter.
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
    public void OnCheatBonusButtonClick()
    {
        // Debug action: forces a bonus round with 10 spins. The panel receives the old flag before
        // it is set, in the same way as HideWonEffect does.
        m_BonusSpinCount = 10;
        m_BonusGame.ShowPanel(m_IsBonusGameActive, false);

        // Tournament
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
    public void OnInfoButtonClick()
    {
        // Clears any win display before opening the info menu, then fills its pay table with the
        // current bet and lines.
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
    public void OnAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        // Only sets the flag; the next spin is started by the CheckPayLines or HideWonEffect chain
        // once the current result has been handled.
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
        {
            return;
        }

        m_IsAutoSpin = false;
        // If a win is still being displayed, auto-play would have banked it, so Take and Risk are
        // offered instead of Auto.
        if (m_IsWonEffectEnabled)
        {
            AutoButton.gameObject.SetActive(false);
            TakeButton.gameObject.SetActive(true);
            RiskButton.gameObject.SetActive(true);
            SpinButton.interactable = true;
        } else
        {
            AutoButton.gameObject.SetActive(true);
        }
        StopAutoButton.gameObject.SetActive(false);
        
        m_ButtonsAudio.PlayOneShot(AutoStop);
    }
    public void OnTakeButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        // Taking from the risk screen closes it first, then banks the win and may show a
        // post-bonus video.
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
    public void OnRiskButtonClick()
    {
        // Opening the gamble stops the blink and the win display; this click is not debounced.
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
        // Closes the gamble and hides both Take and Risk, restoring their interactable state for
        // the next win.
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

    // Local Function
    private void TakeWin()
    {
        // Banks the current win into credits. The display, tournament score and save happen only
        // when something was won and the new balance is positive; the bet is then re-fitted and
        // the tournament end checked.
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_Credits += m_WinSum;

        if(m_WinSum > 0 && m_Credits > 0)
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

    private bool CheckCredits()
    {
        // Tournament credits are not checked.
        if (m_IsTournamentActive)
        {
            return true;
        }

        const int _MinPayLinesCount = 1;
        bool IsEnabledActiveLines = false;
        // The unbanked win counts as money. For example, with bets {1, 2, 5, 10}, index 3, 10
        // lines and 35 credits, costs 100 and 50 fail and 20 fits, so the index drops to 1; ten
        // lines at 2 cost 20, so the lines stay.
        int _Credits = m_Credits + m_WinSum;
        for (int BetIndex = m_BetLineIndex; BetIndex >= 0; --BetIndex)
        {
            // Index 0 is accepted even when not affordable, so the line loop below decides whether
            // anything can be played at all.
            if (GetBetByIndex(BetIndex) * m_ActivePayLinesCount <= _Credits || BetIndex == 0)
            {
                m_BetLineIndex = BetIndex;
                break;
            }
        }
        for (int PayLineCount = m_ActivePayLinesCount; PayLineCount >= _MinPayLinesCount; --PayLineCount)
        {
            if (GetBet() * PayLineCount <= _Credits)
            {
                m_ActivePayLinesCount = PayLineCount;
                IsEnabledActiveLines = true;
                break;
            }
        }

        UpdateBetLineControls();

        // When not even one line at the chosen bet fits, credits are refilled to 1000; for
        // example, 0 credits at bet 1 leaves no line count that fits.
        if (!IsEnabledActiveLines)
        {
            m_Credits = 1000;
            CreditsText.text = m_Credits.ToString();
            return true;
        }
        return true;
    }
    public void GameOver()
    {
        // Freezes every control, then shows the plain game-over menu, or in a tournament the final
        // score.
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

        // Tournament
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
        // Clicks inside the debounce window and counts outside 1 to the number of lines are
        // ignored. The old lines are hidden and the new ones shown; ShowLine receives whether the
        // info menu is open.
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
        for(int PayLineIndex = 0; PayLineIndex < m_ActivePayLinesCount; ++PayLineIndex)
        {
            m_PayLines[PayLineIndex].HideLine();
        }
        m_ActivePayLinesCount = _Count;
        for (int PayLineIndex = 0; PayLineIndex < m_ActivePayLinesCount; ++PayLineIndex)
        {
            m_PayLines[PayLineIndex].ShowLine(m_MenuInfo.isActiveAndEnabled);
        }
        UpdateBetLineControls();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(Lines);
        SavePlayerStates();
    }


    private void SetBetLineIndex(int _Index)
    {
        // Indexes outside BetLineConfig are ignored; any change clears the win display and is
        // saved.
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

    private void UpdateBetLineControls()
    {
        // Refreshes the bet texts and button states. Increase buttons require the next step to be
        // affordable from credits alone; for example, 45 credits at bet 5 on 9 lines disables
        // Lines+, since 10 lines would cost 50.
        BetText.text                        = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text                      = m_ActivePayLinesCount.ToString();
        BetLineText.text                    = GetBet().ToString();

        const int _MinScreenLinesCount      = 1;
        const int _MinBetLineIndex          = 0;

        bool IsEnabledIncLines              = m_ActivePayLinesCount < m_PayLines.Length && GetBet() * (m_ActivePayLinesCount + 1) <= m_Credits;

        bool IsEnabledIncBetLine            = m_BetLineIndex < (BetLineConfig.Length - 1) && GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount <= m_Credits;

        // All four buttons are locked unless the machine is idle: no auto, bonus, win display or
        // risk game, reels stopped and no unbanked win.
        bool IsEnabled                      = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

        IncLinesButton.interactable         = IsEnabled && IsEnabledIncLines;
        IncBetLineButton.interactable       = IsEnabled && IsEnabledIncBetLine;
        DecLinesButton.interactable         = IsEnabled && m_ActivePayLinesCount > _MinScreenLinesCount;
        DecBetLineButton.interactable       = IsEnabled && m_BetLineIndex > _MinBetLineIndex;

        // Lines past the active count are always hidden here.
        for(int PayLineIndex = m_ActivePayLinesCount; PayLineIndex < m_PayLines.Length; ++PayLineIndex)
        {
            m_PayLines[PayLineIndex].HideLine();
        }
    }

    private void SetBaseGameControlsVisible(bool _IsVisible)
    {
        // Hides or shows the base bet panel; the tournament hides it, and all pay lines are hidden
        // with it.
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
            for (int PayLineIndex = 0; PayLineIndex < m_PayLines.Length; ++PayLineIndex)
            {
                m_PayLines[PayLineIndex].HideLine();
            }
        }
    }

    private void TryUpdateMenuInfo()
    {
        // The pay table is refreshed only while the info menu is active.
        if (!m_MenuInfo.isActiveAndEnabled)
        {
            return;
        }
        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    // Interface Functions
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        // Centres the grid on the origin using integer halves: with 5 reels and 3 rows, cell (0,
        // 0) maps to (-2.84, -1.28) and cell (2, 1) to (0, 0).
        Vector2 Result = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);

        return Result;
    }

    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        // Each call returns the next label position for the row and advances its counter. Odd
        // counters flip to negative, and integer halving happens before scaling, so calls give 0,
        // -1, +1, -2, +2 label steps.
        float Offset = CellSize.y / LabelOnSymbol;

        int LabelOffsetCounter = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex] = LabelOffsetCounter + 1;
        if (LabelOffsetCounter % 2 != 0)
        {
            LabelOffsetCounter = -LabelOffsetCounter - 1;
        }
        return LabelOffsetCounter / 2 * Offset;
    }

    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        // Same sequence as the left side, counted separately for right labels.
        float Offset = CellSize.y / LabelOnSymbol;

        int LabelOffsetCounter = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex] = LabelOffsetCounter + 1;
        if (LabelOffsetCounter % 2 != 0)
        {
            LabelOffsetCounter = LabelOffsetCounter * -1 - 1;
        }
        return LabelOffsetCounter / 2 * Offset;
    }



    // Pass Line Functions
    private void CheckPayLines()
    {
        // Scores the stopped grid: pay lines first, then wilds anywhere as a scatter; then updates
        // the win, saves and chooses the next step.
        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();
        for (int PayLineIndex = 0; PayLineIndex < m_ActivePayLinesCount; ++PayLineIndex)
        {
            List<int> PayReelIndexes = new List<int>();
            List<CSymbolBookOfRa> PaySimbols = new List<CSymbolBookOfRa>();

            List<int> PayBonusReelIndexes = new List<int>();
            List<CSymbolBookOfRa> PayBonusSimbols = new List<CSymbolBookOfRa>();

            Vector2[] Cells = PayLinesConfig.GetLineCells(PayLineIndex);
            // Matching starts at the first configured cell, or at the last one when checking from
            // the right; cells hold (reel, row).
            int CurrentReelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : Cells.Length - 1;
            CSymbolBookOfRa Symbol = m_Symbols[(int)Cells[CurrentReelIndex].x, (int)Cells[CurrentReelIndex].y];
            ESymbolTypeBookOfRa ExtraType = Symbol.GetSymbolType();
            // A leading wild leaves the base type unset, so the first real symbol met decides it.
            ESymbolTypeBookOfRa BaseType = (ExtraType == ESymbolTypeBookOfRa.ST_WILD) ? ESymbolTypeBookOfRa.ST_INVALID : ExtraType;

            PayReelIndexes.Add(CurrentReelIndex);
            PaySimbols.Add(Symbol);
            if (ExtraType == ESymbolTypeBookOfRa.ST_WILD)
            {
                PayBonusReelIndexes.Add(CurrentReelIndex);
                PayBonusSimbols.Add(Symbol);
            }

            // Wilds fit any type, and the run ends at the first real symbol of another type; for
            // example, W A W A B counts 4 cells paying as A.
            for (int SymbolIndex = 1; SymbolIndex < Cells.Length; ++SymbolIndex)
            {
                // When checking from the right, CurrentReelIndex is the last cell index, so this
                // walks the cells backwards.
                int CurrentSymbolIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? SymbolIndex : (CurrentReelIndex - SymbolIndex);
                CSymbolBookOfRa FirstSymbol = m_Symbols[(int)Cells[CurrentSymbolIndex].x, (int)Cells[CurrentSymbolIndex].y];
                ESymbolTypeBookOfRa SymbolType = FirstSymbol.GetSymbolType();
                if (BaseType != ESymbolTypeBookOfRa.ST_INVALID && BaseType != SymbolType && SymbolType != ESymbolTypeBookOfRa.ST_WILD)
                {
                    break;
                }
                // Symbol ends as the last real symbol of the run and supplies its minimum size and
                // cost.
                if (SymbolType != ESymbolTypeBookOfRa.ST_WILD)
                {
                    BaseType = SymbolType;
                    Symbol = FirstSymbol;
                }
                PayReelIndexes.Add(CurrentSymbolIndex);
                PaySimbols.Add(FirstSymbol);

                // Wilds are counted only while every earlier cell was wild, so W W A gives a wild
                // run of 2.
                if (SymbolType == ESymbolTypeBookOfRa.ST_WILD && PayBonusReelIndexes.Count == SymbolIndex)
                {
                    PayBonusReelIndexes.Add(CurrentSymbolIndex);
                    PayBonusSimbols.Add(FirstSymbol);
                }
            }
            int BaseSymbolSum = PayReelIndexes.Count;
            int MinBaseSymbolSize = Symbol.GetMinSize();
            int BonusCount = PayBonusReelIndexes.Count;
            // With no wilds the wild minimum is the reel count, so the wild run can never qualify
            // on its own.
            int MinBonusSymbolSize = GetReelsCount();
            if (BonusCount != 0)
            {
                MinBonusSymbolSize = PayBonusSimbols[0].GetMinSize();
            }
            // A line pays only if the symbol run or the wild run reaches its minimum size.
            if (BaseSymbolSum < MinBaseSymbolSize && BonusCount < MinBonusSymbolSize)
            {
                continue;
            }

            // A symbol run pays cost times bet, a wild run cost times bet times active lines. For
            // example, bet 2 on 10 lines: a 3-symbol cost of 5 gives 10, a 2-wild cost of 2 gives
            // 40, so the wild run is taken.
            int BaseSymbolSum_Cost = Symbol.GetCost(BaseSymbolSum) * GetBet();
            int BonusSymbolSum_Cost = 0;
            if(BonusCount != 0)
            {
                BonusSymbolSum_Cost = PayBonusSimbols[0].GetCost(BonusCount) * GetBet() * m_ActivePayLinesCount;
            }
            // Ties go to the wild run.
            if (BaseSymbolSum_Cost > BonusSymbolSum_Cost)
            {
                float EffectTime = WonEffectTime;
                EWonType WonType = EWonType.WT_BASE;
                AudioClip IconSound = IconsWonShort[(int)BaseType];
                if(BaseSymbolSum >= ExtraWonEffectIconCount)
                {
                    EffectTime = ExtraWonEffectTime;
                    WonType = EWonType.WT_EXTRA;
                    IconSound = IconsWonLong[(int)BaseType];
                }
                // Greys the board only for the first win of this check, since SetGreyscaleIconMode
                // stops once m_WonLines has an entry.
                SetGreyscaleIconMode();
                foreach (CSymbolBookOfRa ExtraSymbol in PaySimbols)
                {
                    ExtraSymbol.ShowWonEffect(WonType);
                }
                m_WonLines.Add(new CWonLineBookOfRa(BaseSymbolSum_Cost, m_PayLines[PayLineIndex], PayReelIndexes, PaySimbols, EffectTime, WonType, m_Audio, IconSound));
                m_WinSum += BaseSymbolSum_Cost;
            }
            else
            {
                SetGreyscaleIconMode();
                foreach (CSymbolBookOfRa ExtraSymbol in PaySimbols)
                {
                    ExtraSymbol.ShowWonEffect(EWonType.WT_BASE);
                }
                // A wild-run win shows only its wild cells and uses the standard effect time.
                m_WonLines.Add(new CWonLineBookOfRa(BonusSymbolSum_Cost, m_PayLines[PayLineIndex], PayBonusReelIndexes, PayBonusSimbols, WonEffectTime, EWonType.WT_BASE, m_Audio, IconsWonShort[0]));
                m_WinSum += BonusSymbolSum_Cost;
            }
        }

        // Every wild on the grid counts toward the scatter, whatever the lines; the recorded
        // indexes are simply 0 to n-1.
        List<Vector2> ScatterPayLinesCells = new List<Vector2>();
        List<int> ScatterPayReelIndexes = new List<int>();
        List<CSymbolBookOfRa> ScatterPaySimbols = new List<CSymbolBookOfRa>();
        int ScatterCount = 0;
        for (int CurrentReelIndex = 0; CurrentReelIndex < ReelsCount; ++CurrentReelIndex)
        {
            for (int CurrentSymbolIndex = 0; CurrentSymbolIndex < SymbolsCount; ++CurrentSymbolIndex)
            {
                CSymbolBookOfRa Symbol = m_Symbols[CurrentReelIndex, CurrentSymbolIndex];
                if (Symbol.GetSymbolType() != ESymbolTypeBookOfRa.ST_WILD)
                {
                    continue;
                }
                ScatterPayLinesCells.Add(new Vector2(CurrentReelIndex, CurrentSymbolIndex));
                ScatterPaySimbols.Add(Symbol);
                ScatterPayReelIndexes.Add(ScatterCount++);
            }
        }
        // Pays cost times bet times lines once the wild count reaches the wild's minimum size.
        // Added last, the scatter line is shown last, which HideWonEffect relies on to start the
        // bonus; Take and Risk stay locked until then.
        if (ScatterPaySimbols.Count > 0 && ScatterPaySimbols[0].GetMinSize() <= ScatterCount)
        {
            SetGreyscaleIconMode();
            CPayLine Line = CreateScatterLine(ScatterPayLinesCells);
            int ScatterSymbolSum = ScatterPaySimbols[0].GetCost(ScatterCount) * GetBet() * m_ActivePayLinesCount;
            m_WonLines.Add(new CWonLineBookOfRa(ScatterSymbolSum, Line, ScatterPayReelIndexes, ScatterPaySimbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, IconsWonScatter));
            m_WinSum += ScatterSymbolSum;

            TakeButton.interactable = false;
            RiskButton.interactable = false;
        }

        SetTournamentsWin(m_WinSum);

        WinText.text = m_WinSum.ToString();
        SavePlayerStates();

        // Outside tournaments the bet and lines may be lowered to what credits allow.
        if (!m_IsTournamentActive && !CheckCredits())
        {
            return;
        }
        if (m_IsBonusGameActive)
        {
            m_BonusGame.SetWinText(m_WinSum);
        }
        // With no win and a finished tournament the game ends here.
        if(m_WonLines.Count == 0 && !CheckTournamentsGame())
        {
            return;
        }
        if (!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }
        // Wins start the display cycle. With no win, a bonus spin moves to the icon expansion and
        // then the next spin or the end, and auto-play banks and spins again after
        // AutoSpinTimeout. A manual spin without a win just waits.
        if(m_WonLines.Count > 0)
        {
            if (!m_IsAutoSpin)
            {
                TakeButton.gameObject.SetActive(true);
                RiskButton.gameObject.SetActive(true);
            }

            m_IsWonEffectShowFirstTime = true;
            ShowAllWonEffects();
        } else if(m_IsBonusGameActive)
        {
            float Timeout = CheckBonusGameIcon();
            StartCoroutine(DelayAction(Timeout, () =>
            {
                OnBonusEffectFinished();
            }));
        }
        else if(m_IsAutoSpin)
        {
            TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, () =>
            {
                StartSpin();
            }));
        }
    }

    private void SetGreyscaleIconMode()
    {
        // Greys every landed symbol once per check, before the first win is recorded; winning
        // symbols then show their own effects.
        if (m_CheatEffectType != EEffectType.ET_Grayscale)
        {
            return;
        }
        if(m_WonLines.Count > 0)
        {
            return;
        }

        foreach (CSymbolBookOfRa Symbol in m_Symbols)
        {
            if(Symbol == null)
            {
                continue;
            }
            Symbol.SetGrayScaleMode();
        }
    }

    private void ShowAllWonEffects()
    {
        // Starts the cycle at the first win and pauses the bonus music; HideWonEffect resumes it
        // when the cycle ends.
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0;
        m_WonLinesIndex = 0;
        if(m_IsBonusGameActive)
        {
            m_BonusBackAudio.Pause();
        }
        ShowWonEffect();
    }

    private void HideAllWonEffects()
    {
        // Stops sounds and resets every regular line and landed symbol to its normal look.
        if(m_Audio.isPlaying)
            m_Audio.Stop();
        foreach (CPayLine Line in m_PayLines)
        {
            Line.HideOutLines();
            Line.SetLabelBaseColor();
        }
        foreach (CSymbolBookOfRa _Symbol in m_Symbols)
        {
            if (_Symbol == null)
            {
                continue;
            }
            _Symbol.SetBaseColor();
            _Symbol.HideWonEffect();
        }
    }

    private void ShowWonEffect()
    {
        // Shows the current win line. m_WonLines must be non-empty and the index in range. A
        // scatter line first clears the effects left by line wins.
        SetDarkColor();

        CWonLineBookOfRa Win = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = (m_IsWonEffectShowFirstTime) ? Win.GetShowTime() : WonEffectShowSecondTime;
        if(Win.IsScatter())
        {
            foreach (CSymbolBookOfRa _Symbol in m_Symbols)
            {
                _Symbol.HideWonEffect();
            }
        }
        Win.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    private void HideWonEffect()
    {
        // Called from Update when the current line's time is up; moves to the next line, or ends
        // the pass.
        m_WonEffectTime = 0;
        bool WasScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        ++m_WonLinesIndex;
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }

        m_IsWonEffectEnabled = false;
        // Records whether the pass just ended was the first one; later passes repeat without
        // restarting the blink.
        bool IsWonDisplayFinished = m_IsWonEffectShowFirstTime;
        m_IsWonEffectShowFirstTime = false;
        m_WonLinesIndex = 0;
        foreach (CPayLine Line in m_PayLines)
        {
            Line.HideOutLines();
            Line.SetLabelBaseColor();
        }
        if (m_IsBonusGameActive)
        {
            m_BonusBackAudio.Play();
        }

        // The last line shown was the scatter, so the bonus starts or is extended; for example, 3
        // spins left plus 10 gives 13.
        if (WasScatter) // activate bonus game
        {
            SetDarkColor();
            if (!m_IsBonusGameActive)
                m_BonusSpinCount = BonusSpinCount;
            else
                m_BonusSpinCount += BonusSpinCount;
            // The panel receives the flag from before the flip, so it can tell a first entry from
            // a retrigger.
            m_BonusGame.ShowPanel(m_IsBonusGameActive, false);

            // Tournament
            if (m_IsTournamentActive && !m_IsBonusGameActive)
            {
                m_TournamentGame.SetUIVisible(false, true);
            }

            m_IsBonusGameActive = true;
            SavePlayerStates();
        } else if (m_IsBonusGameActive) // play Bonus
        {
            // A bonus win without a scatter goes to the icon expansion, then the next free spin or
            // the end of the bonus.
            float Timeout = CheckBonusGameIcon();
            StartCoroutine(DelayAction(Timeout, () =>
            {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin)
        {
            // Auto-play banks the win, stops if the tournament is over, and otherwise spins again.
            TakeWin();
            if (!CheckTournamentsGame())
            {
                return;
            }
            StartCoroutine(DelayAction(AutoSpinTimeout, () =>
            {
                StartSpin();
            }));
        } else // wins on base game
        {
            // A manual base win keeps cycling until Take or Risk is pressed; the blink starts
            // once, after the first pass.
            ShowAllWonEffects();
            if (IsWonDisplayFinished)
            {
                // Waiting - Take & Risk button waiting animation (sprite animation)
                PlayWaitingTakeWon();
            }
        }
    }

    private void SetDarkColor()
    {
        // Dims all symbols in greyscale mode; line labels are always dimmed.
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolBookOfRa _Symbol in m_Symbols)
            {
                _Symbol.SetDarkColor();
            }
        }
        foreach (CPayLine Line in m_PayLines)
        {
            Line.SetLabelDarkColor();
        }
    }

    private void FinishBonusGame()
    {
        // Ends the bonus: the panel shows the finished state and Take and Risk are offered so the
        // total can be banked or gambled.
        m_BonusGame.ShowPanel(m_IsBonusGameActive, true);
        m_BonusSpinCount = 0;
        TakeButton.gameObject.SetActive(true);
        RiskButton.gameObject.SetActive(true);
        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(false);
    }

    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        // Waits in scaled game time. Closures capture loop variables declared inside each loop
        // body, so every delayed call keeps its own values.
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }
    
    private float CheckBonusGameIcon()
    {
        // Plays the expanding bonus icon and returns how long it takes, so callers can wait that
        // long before acting.
        HideAllWonEffects();
        List<Vector2> BonusPayLinesCells = new List<Vector2>();
        List<int> BonusPayReelIndexes = new List<int>();
        List<CSymbolBookOfRa> BonusPaySimbols = new List<CSymbolBookOfRa>();
        // Collects every bonus-type symbol, and the first such cell on each reel, so reels are
        // counted once.
        for (int CurrentReelIndex = 0; CurrentReelIndex < ReelsCount; ++CurrentReelIndex)
        {
            for (int CurrentSymbolIndex = 0; CurrentSymbolIndex < SymbolsCount; ++CurrentSymbolIndex)
            {
                CSymbolBookOfRa Symbol = m_Symbols[CurrentReelIndex, CurrentSymbolIndex];
                if (Symbol.GetSymbolType() != GetBonusIconType())
                {
                    continue;
                }
                BonusPaySimbols.Add(Symbol);
                if (BonusPayReelIndexes.Contains(CurrentReelIndex))
                {
                    continue;
                }
                BonusPayLinesCells.Add(new Vector2(CurrentReelIndex, CurrentSymbolIndex));
                BonusPayReelIndexes.Add(CurrentReelIndex);
            }
        }
        // Too few reels with the bonus icon means no expansion and no delay.
        if (BonusPayReelIndexes.Count == 0 || BonusPayReelIndexes.Count < BonusPaySimbols[0].GetMinSize())
        {
            return 0;
        }
        foreach (CSymbolBookOfRa _Symbol in m_Symbols)
        {
            _Symbol.HideWonEffect();
        }
        // In greyscale mode the bonus icons stay coloured while every other symbol is greyed at
        // once.
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolBookOfRa _Symbol in BonusPaySimbols)
            {
                _Symbol.SetDefaultMode();
            }
        }
        RuntimeAnimatorController BonusAnimatorController = BonusPaySimbols[0].GetAnimatorController();

        float ScriptDelayOffset = 0.0f;
        for (int ReelIndex = 0; ReelIndex < ReelsCount; ++ReelIndex)
        {
            for(int SymbolIndex = 0; SymbolIndex < SymbolsCount; ++SymbolIndex)
            {
                // exclude bonus icons
                CSymbolBookOfRa Icon = m_Symbols[ReelIndex, SymbolIndex];
                if(Icon.GetSymbolType() == GetBonusIconType())
                {
                    continue;
                }
                StartCoroutine(DelayAction(ScriptDelayOffset, () =>
                {
                    Icon.SetGrayScaleMode();
                }));
            }
        }
        // On each reel with a bonus icon, every other symbol is turned into the bonus icon in
        // turn, from the highest row index down, one BonusSetingIconTimeout apart; for example,
        // two 3-row reels with one icon each give changes at 0.25, 0.5, 0.75 and 1.0 s.
        foreach (Vector2 BonusCell in BonusPayLinesCells)
        {
            for (int SymbolIndex = SymbolsCount - 1; SymbolIndex >= 0; --SymbolIndex)
            {
                CSymbolBookOfRa Icon = m_Symbols[(int)BonusCell.x, SymbolIndex];
                if (Icon.GetSymbolType() != GetBonusIconType())
                {
                    ScriptDelayOffset += BonusSetingIconTimeout;
                    StartCoroutine(DelayAction(ScriptDelayOffset, () =>
                    {
                        Icon.SetDefaultMode();
                    }));
                    StartCoroutine(DelayAction(ScriptDelayOffset, () =>
                    {
                        Icon.SetBonusAnimatorController(BonusAnimatorController);
                    }));
                    StartCoroutine(DelayAction(ScriptDelayOffset, () =>
                    {
                        m_Audio.PlayOneShot(IconsSetBonus);
                    }));
                }
            }
        }

        List<CWonLineBookOfRa> PayLines = new List<CWonLineBookOfRa>();
        // Each active line pays the same amount: cost for the number of bonus reels times bet,
        // whatever the line's shape.
        int BonusIconSum = BonusPaySimbols[0].GetCost(BonusPayReelIndexes.Count) * GetBet();
        List<CSymbolBookOfRa> BonusSymbolList = new List<CSymbolBookOfRa>();
        for (int LineIndex = 0; LineIndex < m_ActivePayLinesCount; ++LineIndex)
        {
            Vector2[] Cells = PayLinesConfig.GetLineCells(LineIndex);
            List<CSymbolBookOfRa> LinesSymbol = new List<CSymbolBookOfRa>();
            // Check bonus Icons
            for (int BonusIndex = 0; BonusIndex < BonusPayLinesCells.Count; ++BonusIndex)
            {
                for (int CellIndex = 0; CellIndex < Cells.Length; ++CellIndex)
                {
                    Vector2 BonusCell = BonusPayLinesCells[BonusIndex];
                    if (BonusCell.x != Cells[CellIndex].x)
                    {
                        continue;
                    }
                    // The line's cell on each bonus reel is shown, so a cell shared by several
                    // lines is listed more than once.
                    CSymbolBookOfRa _Symbol = m_Symbols[(int)Cells[CellIndex].x, (int)Cells[CellIndex].y];
                    LinesSymbol.Add(_Symbol);
                    BonusSymbolList.Add(_Symbol);
                }
            }
            PayLines.Add(new CWonLineBookOfRa(BonusIconSum, m_PayLines[LineIndex], BonusPayReelIndexes, LinesSymbol, 0, EWonType.WT_BONUS, m_Audio, IconsWonBonus));
        }

        // All expanded cells light up together once the conversions are done.
        for (int SymbolIndex = 0; SymbolIndex < BonusSymbolList.Count; ++SymbolIndex)
        {
            CSymbolBookOfRa SpecialIcon = BonusSymbolList[SymbolIndex];
            StartCoroutine(DelayAction(ScriptDelayOffset + BonusPlayEffectTimeout, () =>
            {
                SpecialIcon.ShowWonEffect(EWonType.WT_BONUS);
            }));
        }

        // Lines are shown one by one, and each adds its pay when it appears. For example, with 10
        // lines, steps of 0.3 s and conversions ending at 1.0 s, they appear at 1.3 to 4.0 s, and
        // the final clear at 4.3 s is returned.
        for (int LineIndex = 0; LineIndex < PayLines.Count; ++LineIndex)
        {
            CWonLineBookOfRa Line = PayLines[LineIndex];
            ScriptDelayOffset += BonusPlayEffectTimeout;
            StartCoroutine(DelayAction(ScriptDelayOffset, () =>
            {
                SetDarkColor();
            }));
            StartCoroutine(DelayAction(ScriptDelayOffset, () =>
            {
                Line.ShowWonEffect(false);
                m_WinSum += BonusIconSum;
                WinText.text = m_WinSum.ToString();
                SetTournamentsWin(m_WinSum);
                m_BonusGame.SetWinText(m_WinSum);
            }));
            StartCoroutine(DelayAction(ScriptDelayOffset + BonusPlayEffectTimeout, () =>
            {
                Line.HideWonEffect(false);
            }));
        }

        ScriptDelayOffset += BonusPlayEffectTimeout;
        StartCoroutine(DelayAction(ScriptDelayOffset, () =>
        {
            HideAllWonEffects();
        }));
        SavePlayerStates();
        return ScriptDelayOffset;
    }

    private void OnBonusEffectFinished()
    {
        // With no free spins left the bonus ends; otherwise the next free spin starts.
        if(m_BonusSpinCount <= 0)
        {
            FinishBonusGame();
        }
        else
        {
            StartSpin();
        }
    }

    private void PlayWaitingTakeWon()
    {
        // Enables Take and Risk and restarts the blink, cancelling a pending restart so only one
        // loop runs.
        TakeButton.interactable = true;
        RiskButton.interactable = true;
        m_IsWaitingEnabled = true;
        if(m_WaitingCoroutine != null)
        {
            StopCoroutine(m_WaitingCoroutine);
        }
        PlayWaitingEffect();
    }

    private void PlayWaitingEffect()
    {
        // One blink cycle: with the default 2 s, sprites swap at 0, 0.5, 1.0 and 1.5 s, Take lit
        // on even steps. The loop re-arms itself after the full cycle until the flag is cleared.
        if(!m_IsWaitingEnabled)
        {
            return;
        }

        float TimeOffset = 0;//every 0.5 seconds - change position take & risk button (TakeButtonDisable/TakeButtonEnable or RiskButtonDisable/RiskButtonEnable)
        const int LoopCounter = 4;
        for(int GameCounter = 0; GameCounter < LoopCounter; ++GameCounter)
        {
            TimeOffset = (PlayWaitingEffectTime / LoopCounter) * GameCounter;
            bool IsTakeEnabled = GameCounter % 2 == 0;
            StartCoroutine(DelayAction(TimeOffset, () => {
                SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
            }));
        }
        m_Audio.PlayOneShot(WaitingTakeWon);
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () =>
        {
            PlayWaitingEffect();

        }));
    }

    private void StopWaitingEfect()
    {
        // Both enabled sprites are set before the flag is cleared, because SetTakeRiskButtonSprite
        // does nothing once it is false.
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        // Pending swaps from an ended loop check this flag when they fire, so they change nothing.
        if (!m_IsWaitingEnabled)
        {
            return;
        }
        TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

    /// <summary>
    /// Regular play writes the bonus state to ObscuredPrefs and the money and bet to UserManager; a
    /// tournament writes only to its own record, leaving the regular save untouched.
    /// </summary>
    public override void SavePlayerStates()
    {
        // Tournament
        if(!m_IsTournamentActive)
        {
            ObscuredPrefs.SetBool("IsBonusGameActive", m_IsBonusGameActive);
            ObscuredPrefs.SetInt("BonusIconType", m_BonusIconType);
            ObscuredPrefs.SetInt("BonusSpinCount", m_BonusSpinCount);
            ObscuredPrefs.Save();
            UserManager.Instance.SetLinesCount(m_ActivePayLinesCount);
            UserManager.Instance.SetBetIndex(m_BetLineIndex);
            UserManager.Instance.SetWinSum(m_WinSum);
            UserManager.Instance.SaveUserStates(m_Credits);
        } else
        {
            m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
        }
    }

    private void LoadPlayerStates()
    {
        // Missing keys fall back to defaults; the line count always starts at
        // UserManager.Instance.MaxLines.
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
        if (!m_IsTournamentActive)
        {
            m_Credits = (ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits);
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = (ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex);
            m_WinSum = (ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0);
            m_IsBonusGameActive = (ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false);
            m_BonusIconType = (ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : -1);
            m_BonusSpinCount = (ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0);
        }
        else
        {
            // A tournament starts from DefaultCredits and bet index 0, and takes its bet, win,
            // bonus state and progress from the current tournament record.
            CCurrentTournamentData _CurrentTournament = UserManager.Instance.GetCurrentTournament();
            m_Credits = DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = 0;
            m_TournamentBet = _CurrentTournament.m_Bet;
            m_WinSum = _CurrentTournament.m_WinSum;
            // Bonus game
            m_IsBonusGameActive = _CurrentTournament.m_IsBonusGameActive;
            m_BonusIconType = _CurrentTournament.m_BonusIconType;
            m_BonusSpinCount = _CurrentTournament.m_BonusSpinCount;

            m_TournamentGame.LoadPlayerStates(_CurrentTournament.m_ID, _CurrentTournament.m_Score, _CurrentTournament.m_SpinCount, _CurrentTournament.m_TimeLeft);
        }
    }

    private void TryShowVideoAds()
    {
        // Plays a video only after a finished bonus round, and only once for it.
        if (!m_WasBonusGamePlaing)
            return;

        m_WasBonusGamePlaing = false;
        if(m_AdsSystem != null)
        {
            m_AdsSystem.ShowVideo();
        }
    }

    private bool IsButtonClickEnabled()
    {
        // Accepts at most one click per ButtonDisabledTime; for example, a second click 0.1 s
        // after an accepted one is refused.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            return false;
        }
        m_ButtonDisabledTimeout = 0;

        return true;
    }

    private void SetTournamentsWin(int _Win)
    {
        // Tournament score and win updates are skipped outside tournaments.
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
        // The game ends only in a tournament, outside a bonus round and once the tournament says
        // it cannot go on.
        if(m_IsTournamentActive && !m_IsBonusGameActive && !m_TournamentGame.CanContinueGame())
        {
            m_IsAutoSpin = false;
            GameOver();
            return false;
        }
        return true;
    }

    public override void OnTournamentTimeFinushed()
    {
        // On time-out the end is deferred while wins are showing, reels are turning or a bonus is
        // running; the later calls of CheckTournamentsGame in CheckPayLines, TakeWin and
        // HideWonEffect end it then.
        if (m_WonLinesIndex < m_WonLines.Count)
        { // Wait available win effect
            return;
        }

        if (m_SpinedSymbolsCount > 0)
        { // Wait while reels stopped - we need stopped reels for take active Pay Lines
            return;
        }

        if(m_IsBonusGameActive)
        { // Wait while Bonus Game ended
            return;
        }

        CheckTournamentsGame();
    }
}
