/*
 * Runs one slot-machine scene: it charges a bet per active pay line, spins either the base or the
 * bonus reel set, turns the landed symbols into won lines, shows their effects in turn, and lets
 * the player take the win or gamble it. Reels report back through OnSymbolFinished as each symbol
 * lands and OnSymbolStopped as each one stops. The last stop triggers CheckPayLines, whose
 * won-line list drives the effect cycle that Update times through ShowWonEffect and HideWonEffect.
 * Three or more scatters open a round of free spins with tripled pay, which continues through the
 * bonus panel and OnBonusEffectFinished until the spin count runs out. Start loads credits, bet,
 * lines, win and bonus progress before Init builds lines, reels and UI, and most changes save them
 * again, either to player prefs or to the active tournament. Tournament mode replaces the bet
 * table with a fixed bet and routes score, win and game-over through the tournament object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineWildNightHunter : CSlotMachineBase
{
    /// <summary>
    /// Sets the direction for reading pay lines and starting reels: LeftToRight reads each line
    /// from its first cell and starts reel 0 first, and any other value reads from the last cell
    /// and starts the last reel first.
    /// </summary>
    public ECheckPayLinesType CheckType;
    /// <summary>
    /// Index into BetLineConfig that is used when no saved bet index exists.
    /// </summary>
    public int DefaultBetIndex;
    /// <summary>
    /// World size of one grid cell; CoordToPos multiplies reel and row offsets by it, and the label
    /// offsets divide its height into slots.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.4f, 1.27f);
    /// <summary>
    /// Number of label slots per cell height; the label offset getters step by CellSize.y /
    /// LabelOnSymbol, which is 1.27 / 5 = 0.254 with the defaults.
    /// </summary>
    public static int LabelOnSymbol = 5;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;
    /// <summary>
    /// Bounds for the random offset a reel gets when it spins or is first placed; integer
    /// Random.Range excludes the max, so -5 and 5 give offsets -5 through 4. Start overwrites both
    /// from UserManager.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;
    /// <summary>
    /// Percent chance that a bonus-game reel keeps an offset that may land a scatter. With 2,
    /// Random.Range(0, 100) returns 2..99 in 98 of 100 cases, and in those cases the reel swaps in
    /// an offset without a scatter.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;

    /// <summary>
    /// InitReels reads the first ReelsCount entries of each of these arrays, so both must hold at
    /// least that many reels.
    /// </summary>
    public CReelWildNightHunter[] BaseReel;
    public CReelWildNightHunter[] BonusReel;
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
    /// Per-line bet for each bet index; tournament mode ignores it and maps every index to
    /// m_TournamentBet.
    /// </summary>
    public int[] BetLineConfig;

    public CBonusGameWildNightHunter m_BonusGame;
    public CRiskGameWildNightHunter m_RiskGame;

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
    /// Reel set in play, pointing at m_Reels_Base or m_Reels_Bonus as chosen by SetCurrentReel;
    /// spins, stops and scatter extensions all go through it.
    /// </summary>
    private CReelWildNightHunter[] m_Reels;
    private CReelWildNightHunter[] m_Reels_Base;
    private CReelWildNightHunter[] m_Reels_Bonus;

    private CPayLine[] m_PayLines;
    /// <summary>
    /// Landed symbol per [reel, row]; OnSymbolFinished fills it and CheckPayLines reads it, and a
    /// cell stays null until a symbol first lands there.
    /// </summary>
    private CSymbolWildNightHunter[,] m_Symbols;
    /// <summary>
    /// Symbols still moving in the current spin. StartSpin sums the counts returned by each reel's
    /// StartSpin, each OnSymbolStopped subtracts one, and zero marks the end of the spin.
    /// UpdateBetLineControls and OnTournamentTimeFinushed also treat a positive value as a spin in
    /// progress.
    /// </summary>
    private int m_SpinedSymbolsCount;
    /// <summary>
    /// Rows landed so far on each reel in this spin; when an entry reaches SymbolsCount,
    /// OnSymbolFinished treats that reel as fully stopped.
    /// </summary>
    private int[] m_SpinedReels;

    /// <summary>
    /// Per-row counters of labels already placed on each side; the label offset getters use them so
    /// each new label on a row takes the next slot.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;
    private int[] m_RightLabelPositionYOffsets;

    /// <summary>
    /// Won-line size thresholds: more than 2 and fewer than 5 symbols selects the middle sound, 5
    /// or more selects the long sound and the extra effect, and 2 or fewer keeps the short sound.
    /// </summary>
    private int ShortWonEffectIconCount = 2;
    private int ExtraWonEffectIconCount = 5;
    /// <summary>
    /// Minimum seconds between accepted button clicks; see IsButtonClickEnabled.
    /// </summary>
    private float ButtonDisabledTime = 0.3f;
    /// <summary>
    /// Seconds each won line stays visible on passes after the first; the first pass uses each
    /// line's own show time.
    /// </summary>
    private float WonEffectShowSecondTime = 1f;
    private float WonEffectTime = 2f;
    private float ExtraWonEffectTime = 4f;
    private float ScatterEffectTime = 6f;
    /// <summary>
    /// Lines won by the last evaluation, in award order: pay lines come first and the grid-wide
    /// scatter line, if any, comes last.
    /// </summary>
    private List<CWonLineWildNightHunter> m_WonLines;
    /// <summary>
    /// Index of the won line on screen; HideWonEffect advances it and sets it back to 0 after the
    /// last line.
    /// </summary>
    private int m_WonLinesIndex;
    private bool m_IsWonEffectEnabled = false;
    private float m_ButtonDisabledTimeout = 0f;
    private float m_WonEffectTime;
    private float m_EffectTimeout;

    /// <summary>
    /// True during the first pass over the won lines. CheckPayLines sets it and HideWonEffect
    /// clears it when the pass ends; it decides the per-line duration and whether the Take/Risk
    /// flashing starts.
    /// </summary>
    private bool m_IsWonEffectShowFirstTime = true;
    /// <summary>
    /// Set when a manual spin starts; Update then shows the stop button after
    /// ShowStopSpinButtonTimeOut seconds, and StopSpin or the end of the spin clears it.
    /// </summary>
    private bool m_CanShowStopSpinButton = false;
    private float m_ShowStopSpinButtonTime;
    public int DefaultCredits = 1000;
    public float ReelDelayTime = 0.4f;
    public float ShowStopSpinButtonTimeOut = 1.6f;
    public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;

    /// <summary>
    /// In auto mode each result is taken and the next spin starts by itself, and Take and Risk stay
    /// hidden.
    /// </summary>
    private bool m_IsAutoSpin;
    /// <summary>
    /// Set when a bonus round ends and consumed by TryShowVideoAds, so the video ad shows once for
    /// each finished round; a base-game spin also clears it.
    /// </summary>
    private bool m_WasBonusGamePlaing;
    private bool m_IsRiskGameActive = false;
    /// <summary>
    /// Scatters landed so far in the current spin; StartSpin resets it and OnSymbolFinished counts
    /// it.
    /// </summary>
    private int m_ScatterCount;
    /// <summary>
    /// Allows the remaining reels to be extended once per spin after scatters land; it is cleared
    /// when the extension runs or when the player stops the spin.
    /// </summary>
    private bool m_CanContinueSpin;
    /// <summary>
    /// Gates the Take/Risk flashing loop; sprite swaps still pending do nothing once it is false.
    /// </summary>
    private bool m_IsWaitingEnabled;
    private Coroutine m_WaitingCoroutine;
    public float AutoSpinTimeout = 0.5f;
    public float ExitTimeout = 1f;
    private float PlayWaitingEffectTime = 2;

    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;

    [HideInInspector]
    public AudioSource m_ButtonsAudio;

    #region ObscuredStates
    /// <summary>
    /// SavePlayerStates writes these values and LoadPlayerStates restores them; the ObscuredTypes
    /// wrappers keep the in-memory value encoded.
    /// </summary>
    private ObscuredInt m_Credits = 0;
    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;
    private ObscuredInt m_WinSum = 0;
    private ObscuredBool m_IsBonusGameActive = false;
    /// <summary>
    /// Bonus icon type stored as an int; -1 when none is saved.
    /// </summary>
    private ObscuredInt m_BonusIconType = -1;
    private ObscuredInt m_BonusSpinCount = 0;
    #endregion

    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;
    #region Tournament
    /// <summary>
    /// Read from prefs in LoadPlayerStates; it moves bets, saving, scoring and game-over to
    /// m_TournamentGame.
    /// </summary>
    public ObscuredBool m_IsTournamentActive = false;
    public CTournamentGame m_TournamentGame;
    /// <summary>
    /// Fixed per-line bet in tournament mode, loaded from the current tournament.
    /// </summary>
    private int m_TournamentBet = 10;
    #endregion

    /// <summary>
    /// Sets scene-wide display settings, collects the audio sources and copies spin tuning from
    /// UserManager. The prefs crypto key has to be set before LoadPlayerStates reads ObscuredPrefs,
    /// and Init depends on the loaded bonus flag, spin count and win sum.
    /// </summary>
    private void Start()
    {
        if (m_AdsSystem != null)
            m_AdsSystem.ShowBanners();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        // Runs at 10 fps without vsync until the end of Init, which turns vsync on and raises the
        // target to 40.
        Application.targetFrameRate = 10;

        // The four cameras must exist under these exact names, because GameObject.Find returns
        // null when nothing matches and GetComponent would then throw.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;

        LoadPlayerStates();
        Init();
    }

    /// <summary>
    /// Pay lines, reels and the symbol grid are built before the sub-games' Init calls; everything
    /// after that reads state loaded by LoadPlayerStates.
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

        // A saved bonus round with spins left resumes at once with a free spin; a round with no
        // spins left is dropped and the base reels are restored.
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

        // A win saved outside a bonus round is paid into credits at load, so the game starts with
        // an empty win field.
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
        m_WonLines = new List<CWonLineWildNightHunter>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;

        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    /// <summary>
    /// Advances three timers each frame: the click debounce, which stops counting once it passes
    /// ButtonDisabledTime, the delay before the stop-spin button appears, and the display time of
    /// the current won line. When that display time passes m_EffectTimeout, HideWonEffect moves on
    /// to the next line.
    /// </summary>
    private void Update()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
            m_ButtonDisabledTimeout += Time.deltaTime;

        if(m_CanShowStopSpinButton)
        {
            m_ShowStopSpinButtonTime += Time.deltaTime;

            if(m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
            {
                StopSpinButton.gameObject.SetActive(true);
                m_ShowStopSpinButtonTime = 0f;
                m_CanShowStopSpinButton = false;
            }
        }

        if (!m_IsWonEffectEnabled)
            return;
        m_WonEffectTime += Time.deltaTime;

        if (m_WonEffectTime > m_EffectTimeout)
            HideWonEffect();
    }

    /// <summary>
    /// Charges the spin, then starts each reel with a staggered delay and a random offset. A bonus
    /// spin is free and lowers the saved spin count, and a tournament spin is recorded by the
    /// tournament game. Otherwise bet times active lines leaves credits, so bet 2 on 10 lines takes
    /// 20. State is saved right after the charge, so a restart during the spin keeps the deduction.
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

        // Only manual base-game spins arm the delayed stop button and show Auto.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0f;
                AutoButton.gameObject.SetActive(true);
        }
       
        m_SpinedSymbolsCount = 0;

        int _Length = m_Reels.Length;
        for (int i = 0; i < _Length; i++)
        {
            // Reels start in checking order, so reading right to left makes i = 0 start the last
            // reel.
            int ReverseIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : _Length - 1 - i;
            int Offset = Random.Range(RandMin, RandMax);
            if (m_IsBonusGameActive && Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            {
                Offset = m_Reels[ReverseIndex].GetSpinOffsetWithoutScatter(Offset);
            }

            // Start delays grow by ReelDelayTime in start order: 0, 0.4 and 0.8 s with the
            // default.
            m_SpinedSymbolsCount += m_Reels[ReverseIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, Offset);
            m_SpinedReels[i] = 0;
        }

        UpdateBetLineControls();
        SavePlayerStates();

        // Bonus spins skip the reel-spin clip.
        if(!m_IsBonusGameActive)
            m_Audio.PlayOneShot(ReelSpin);
    }
    
    /// <summary>
    /// Stops every reel at once and clears m_CanContinueSpin, so a manual stop also cancels any
    /// scatter extension that has not started yet. Results still arrive through the reels'
    /// callbacks.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;
        foreach (CReelWildNightHunter _Reel in m_Reels)
        {
            _Reel.StopSpin();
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

    /// <summary>
    /// In tournament mode the index is ignored, so CheckCredits and UpdateBetLineControls see the
    /// same bet at every index.
    /// </summary>
    public int GetBetByIndex(int BetIndex)
    {
        if (!m_IsTournamentActive)
            return BetLineConfig[BetIndex];
        else
            return m_TournamentBet;
    }

    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    public void SetBonusIconType(ESymbolTypeWildNightHunter _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypeWildNightHunter GetBonusIconType()
    {
        return (ESymbolTypeWildNightHunter)(int)m_BonusIconType;
    }

    public int GetBonusSpinCount()
    {
        return (int)m_BonusSpinCount;
    }

    #region Init
    /// <summary>
    /// Initialises each reel of both sets with its index, parents it under this object and moves it
    /// by a random offset in RandMin..RandMax-1. Start has already loaded those bounds. Finally the
    /// set that matches the loaded bonus flag is made visible.
    /// </summary>
    private void InitReels()
    {
        m_Reels_Base = new CReelWildNightHunter[ReelsCount];
        m_Reels_Bonus = new CReelWildNightHunter[ReelsCount];
        m_SpinedReels = new int[ReelsCount];
        for (int i = 0; i < ReelsCount; i++)
        {
            CReelWildNightHunter _Reel = BaseReel[i];
            _Reel.Init(this, i);
            _Reel.GetComponent<Transform>().SetParent(gameObject.transform);
            _Reel.MoveOn(Random.Range(RandMin, RandMax));
            m_Reels_Base[i] = _Reel;
        }

        for (int i = 0; i < ReelsCount; i++)
        {
            CReelWildNightHunter _Reel = BonusReel[i];
            _Reel.Init(this, i);
            _Reel.GetComponent<Transform>().SetParent(gameObject.transform);
            _Reel.MoveOn(Random.Range(RandMin, RandMax));
            m_Reels_Bonus[i] = _Reel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }

    /// <summary>
    /// Only symbol objects are switched on or off, and both reel sets stay in the hierarchy.
    /// m_Reels must be set before any spin or stop.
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

    private void SetVisibleStatusReel(CReelWildNightHunter[] ReelList, bool IsVisible)
    {
        foreach (CReelWildNightHunter _Reel in ReelList)
        {
            foreach (CSymbolWildNightHunter _Symbol in _Reel.m_Symbols)
            {
                _Symbol.gameObject.SetActive(IsVisible);
            }
        }
    }

    /// <summary>
    /// Clears the per-row label counters, then makes one CPayLine per configured line from the
    /// PayLineBase template, passing its index, the line total, its color and its cells. The same
    /// line objects are reused for every spin and only shown or hidden.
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

        int _Lenght = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[_Lenght];
        for (int i = 0; i < _Lenght; i++)
        {
            CPayLine _PayLine = Instantiate(PayLineBase);
            _PayLine.Init(this, i, _Lenght, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), 
                false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
            _PayLine.GetComponent<Transform>().SetParent(gameObject.transform);
            m_PayLines[i] = _PayLine;
        }
    }

    /// <summary>
    /// Builds a new line object from the scatter cells found in this spin. It passes the scatter
    /// color and true where pay lines pass false, and every call instantiates a new object.
    /// </summary>
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine _PayLine = Instantiate(PayLineBase);
        _PayLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(),_Cells.ToArray(), 
            true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
        _PayLine.GetComponent<Transform>().SetParent(gameObject.transform);

        return _PayLine;
    }

    private void InitSymbols()
    {
        m_Symbols = new CSymbolWildNightHunter[ReelsCount, SymbolsCount];
    }

    #endregion

    /// <summary>
    /// Reels call this as each symbol lands, and rows outside 0..SymbolsCount-1 are ignored. It
    /// fills m_Symbols and counts scatters. When a reel's last row lands, it picks the stop sound
    /// and may extend the remaining reels.
    /// </summary>
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolWildNightHunter _Symbol)
    {
        if (_SymbolIndex < 0 || _SymbolIndex >= SymbolsCount)
            return;

        m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
        m_SpinedReels[_ReelIndex]++;

        if(_Symbol.GetSymbolType() == ESymbolTypeWildNightHunter.ST_SCATTER)
        {
            m_ScatterCount++;
        }

        int _ReelsCount = m_Reels.Length;
        if (m_SpinedReels[_ReelIndex] == SymbolsCount)
        {
            bool _IsFoundScatter = false;
            for (int i = 0; i < SymbolsCount; i++)
            {
                if(m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeWildNightHunter.ST_SCATTER)
                {
                    _IsFoundScatter = true;
                    break;
                }
            }

            // The scatter stop sound plays only if this reel shows a scatter and enough reels
            // remain to reach 3. With 5 reels, reel 1 with 1 scatter so far gives 1 + 5 - 1 - 1 =
            // 4 and passes, while reel 4 gives 1 + 0 = 1 and fails. The clip index is the scatter
            // count minus one, so Scatters needs a clip for every scatter that can land.
            bool isBonusAllowed = _IsFoundScatter && m_ScatterCount + _ReelsCount - _ReelIndex - 1 >= 3;
            AudioClip _ReelStop = isBonusAllowed ? Scatters[m_ScatterCount - 1] : ReelStop;
            m_Audio.PlayOneShot(_ReelStop);

            // After two scatters, if reels remain, the remaining reels spin longer in a stagger:
            // the next reel gets ScatterSpinTime and each later one half of it more, so 1.5, 2.25
            // and 3.0 s with the default. The bonus spin clip starts when the stop clip ends, and
            // clearing m_CanContinueSpin keeps this to once per spin.
            if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < _ReelsCount-1)
            {
                StartCoroutine(DelayAction(_ReelStop.length, 
                    delegate{ m_Audio.Stop(); m_Audio.PlayOneShot(ReelSpinBonus); }));
                
                float _ContunueSpinDelayTime = ScatterSpinTime;
                for (int i = _ReelIndex; i < _ReelsCount - 1; i++)
                {
                    m_Reels[i + 1].СontinueSpin(_ContunueSpinDelayTime, ScatterSpinSpeed );
                    _ContunueSpinDelayTime += ScatterSpinTime / 2f;
                }
                m_CanContinueSpin = false;                   
            }    
        }
    }

    /// <summary>
    /// Each stopped symbol lowers m_SpinedSymbolsCount. The call that reaches zero waits the length
    /// of the stop clip, then evaluates the result and hides the stop button.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolWildNightHunter _Symbol)
    {
        m_SpinedSymbolsCount--;
        if (m_SpinedSymbolsCount > 0)
            return;

        m_Audio.Stop();
        StartCoroutine(DelayAction(ReelStop.length, delegate {

            CheckPayLines();
            StopSpinButton.gameObject.SetActive(false);
            m_CanShowStopSpinButton = false;
        }));
       
    }

    /// <summary>
    /// Runs when the bonus panel closes. A finished round leaves bonus mode, marks the video ad as
    /// due and starts the Take/Risk flashing. Otherwise the next free spin starts, after
    /// CheckBonusGameIcon's delay if the round was already running. Auto mode always ends here.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {        
        bool wasActive = _IsBonusGameActive;
        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_IsAutoSpin = false;

        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeWildNightHunter.ST_INVALID);
            PlayWaitingTakeWon();
            return;
        }

        if (wasActive)
        {
            float deltaTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(deltaTime, delegate { StartSpin(); }));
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
    /// A loss zeroes the win and swaps Risk for the close button. A tie keeps the win, and a win
    /// doubles it, so 40 becomes 80. Risk becomes interactable again in every case, but stays
    /// hidden after a loss.
    /// </summary>
    public void OnRiskGameFinished(ERiskResult _Result)
    {
        RiskButton.interactable = true;

        if (_Result == ERiskResult.RR_Lost)//player lost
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
            if (_Result == ERiskResult.RR_DeadHeat)//equality - return rate
            {
               
            }
            else//player won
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
    /// After the risk panel hides, bet and lines are fitted to the credits and the tournament end
    /// is checked.
    /// </summary>
    public void OnRiskGameHided()
    {
        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// Shuts down ads and loads the scene ExitTimeout seconds after the close sound starts; the
    /// other two exits follow the same pattern.
    /// </summary>
    public override void ExitToLobby()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate {

            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();
            SceneManager.LoadScene("Lobby");
        }));
    }

    public override void ExitToFreeCredits()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate {

            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();
            // Records the scene to return to before loading FreeCredits.
            UserManager.Instance.SetPreviorsScene("Slot1");
            SceneManager.LoadScene("FreeCredits");
        }));
    }

    public override void ExitToTournaments()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate {

            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();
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
    /// Debug action: arms a one-spin bonus round and shows its panel as a round start. The flag is
    /// set after ShowPanel, so the panel receives the previous state.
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
    #region OnButtonClickCallbacks
    /// <summary>
    /// Stops the won-line cycle before opening info. TryUpdateMenuInfo only acts while the menu
    /// object is active, so ShowInfoMenu has to come first.
    /// </summary>
    public void OnInfoButtonClick()
    {
        if (!IsButtonClickEnabled())
            return;

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_MenuInfo.ShowInfoMenu();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(InfoClose);
    }

    /// <summary>
    /// Only switches on auto mode and swaps the buttons; it starts no spin. Auto is visible only
    /// during manual spins, because StartSpin shows it and CheckPayLines hides it, so the mode
    /// takes effect when CheckPayLines or HideWonEffect handles the result and starts the next
    /// spin.
    /// </summary>
    public void OnAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
            return;
        m_IsAutoSpin = true;
        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(true);
        SpinButton.interactable = false;
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_ButtonsAudio.PlayOneShot(AutoStart);
    }

    /// <summary>
    /// If won lines are still being shown, Take, Risk and Spin are offered again, because only the
    /// auto path would have taken that win; otherwise Auto comes back.
    /// </summary>
    public void OnStopAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
            return;
        m_IsAutoSpin = false;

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

    /// <summary>
    /// Closes an open risk game first, then stops the flashing, pays the win and may show the video
    /// ad after a bonus round.
    /// </summary>
    public void OnTakeButtonClick()
    {
        if (!IsButtonClickEnabled())
            return;

        if (m_IsRiskGameActive)
            OnCloseRiskButtonClick();

        StopWaitingEfect();
        TakeButton.gameObject.SetActive(false);
        RiskButton.gameObject.SetActive(false);
        TakeWin();
        
        TryShowVideoAds();
    }

    /// <summary>
    /// Stops the flashing and the won-line cycle before the risk panel opens; Risk stays
    /// non-interactable until OnRiskGameFinished.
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
    /// Hides Take, Risk and close, but makes them interactable again so they work the next time
    /// they appear.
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

    public void OnCloseInfoButtonClick()
    {
        m_ButtonsAudio.PlayOneShot(InfoClose);
    }
    #endregion

    #region WinSystem
    /// <summary>
    /// Adds the win to credits. The sound, text update, tournament score, win reset and save happen
    /// only when the win and the resulting credits are both positive. Bet and lines are then fitted
    /// to the credits, which may end the game.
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
    /// Fits bet and lines to credits plus the pending win. The bet index steps down to the highest
    /// one that covers the current lines, stopping at 0, and the line count then steps down to the
    /// highest the bet covers. With bets [1, 2, 5], index 2, 5 lines and 15 available, 25 fails and
    /// 10 fits, so the index becomes 1 and the 5 lines stay. If not even one line fits, as with 0
    /// available, GameOver runs and false is returned; tournament mode always returns true.
    /// </summary>
    private bool CheckCredits()
    {
        if (m_IsTournamentActive)
            return true;

        bool _IsGameOver = false;
        int _CheckSum = m_Credits + m_WinSum;
        for (int i = m_BetLineIndex; i >= 0; i--)
        {
            if (GetBetByIndex(i) * m_ActivePayLinesCount <= _CheckSum || i == 0)
            {
                m_BetLineIndex = i;
                break;
            }
        }

        for (int i = m_ActivePayLinesCount; i >= 1; i--)
        {
            if (GetBet() * i <= _CheckSum)
            {
                m_ActivePayLinesCount = i;
                _IsGameOver = true;
                break;
            }
        }

        UpdateBetLineControls();

        if (!_IsGameOver)
        {
            GameOver();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Disables every control, then shows the plain game-over menu, or the tournament one with the
    /// final score.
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
            m_MenuInfo.ShowGameOverMenu();
        else
        {
            m_TournamentGame.GameOver();
            m_MenuInfo.ShowTournamentOverMenu(m_TournamentGame.GetScore());
        }
    }
    #endregion

    /// <summary>
    /// Debounced, and limited to 1..m_PayLines.Length, so requests out of range do nothing. The old
    /// lines are hidden before the lines for the new count are shown, and then the controls, pay
    /// table and saved state are updated.
    /// </summary>
    private void SetActivePayLinesCount(int _Count)
    {
        if (!IsButtonClickEnabled())
            return;

        if (_Count < 1 || _Count > m_PayLines.Length)
            return;

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        for (int i = 0; i < m_ActivePayLinesCount; i++)
            m_PayLines[i].HideLine();

        m_ActivePayLinesCount = _Count;
        for (int i = 0; i < m_ActivePayLinesCount; i++)
            m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);

        UpdateBetLineControls();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(Lines);
        SavePlayerStates();
    }

    /// <summary>
    /// Uses the same debounce, with bounds checked against BetLineConfig.
    /// </summary>
    private void SetBetLineIndex(int _Index)
    {
        if (!IsButtonClickEnabled())
            return;

        if (_Index < 0 || _Index >= BetLineConfig.Length)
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

    /// <summary>
    /// Refreshes the texts and enables each plus or minus button only when the machine is idle (no
    /// auto, bonus, effect, risk, spin or pending win) and the change stays affordable. With bet 2,
    /// 10 lines and 21 credits, an 11th line needs 22, so plus-lines stays off. Lines beyond the
    /// active count are hidden on every call.
    /// </summary>
    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        bool _IsActive = m_ActivePayLinesCount < m_PayLines.Length && GetBet() * (m_ActivePayLinesCount + 1) <= m_Credits;
        bool _IsBetWon = m_BetLineIndex < BetLineConfig.Length - 1 && GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount <= m_Credits;
        bool _IsEnabled = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

        IncLinesButton.interactable = _IsEnabled && _IsActive;
        IncBetLineButton.interactable = _IsEnabled && _IsBetWon;
        DecLinesButton.interactable = _IsEnabled && m_ActivePayLinesCount > 1;
        DecBetLineButton.interactable = _IsEnabled && m_BetLineIndex > 0;

        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
            m_PayLines[i].HideLine();
    }

    /// <summary>
    /// Hides the base bet, line and credit UI and every pay line; showing again re-enables only the
    /// controls, and SetActivePayLinesCount is what shows pay lines.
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
                m_PayLines[i].HideLine();
        }
    }

    /// <summary>
    /// Pay-table values follow bet and lines only while the info menu is active; it refreshes again
    /// when OnInfoButtonClick opens it.
    /// </summary>
    private void TryUpdateMenuInfo()
    {
        if (!m_MenuInfo.isActiveAndEnabled)
            return;
        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    /// <summary>
    /// Centres the grid on the origin using integer halves of the reel and row counts: with 5
    /// reels, reel 0 maps to (0 - 2) * 1.4 = -2.8 and reel 4 to 2.8.
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 _Pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return _Pos;
    }

    /// <summary>
    /// Each call takes the row's next slot and spreads labels around the row centre, so calls 0 to
    /// 4 give 0, -1, +1, -2 and +2 times CellSize.y / LabelOnSymbol. An odd index becomes -index-1,
    /// and integer division by 2 runs before the multiply: index 3 gives -4, then -2, then -0.508.
    /// The counters are only reset in InitPayLines.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {

        float _Offset = CellSize.y / LabelOnSymbol;
        int _LabelIndex = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex]++;
        if (_LabelIndex % 2 != 0)
            _LabelIndex = -_LabelIndex - 1;
        return _LabelIndex / 2 * _Offset;
    }

    /// <summary>
    /// Same slot pattern as the left side, with separate counters.
    /// </summary>
    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float _Offset = CellSize.y / LabelOnSymbol;
        int _LabelIndex = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex]++;

        if (_LabelIndex % 2 != 0)
            _LabelIndex = _LabelIndex * -1 - 1;
        return _LabelIndex / 2 * _Offset;
    }

    /// <summary>
    /// Evaluates the landed grid. Each active pay line is read as a run from its start cell, and
    /// then scatters are counted across the whole grid. Every award is added to m_WinSum and
    /// m_WonLines, and the method ends by deciding whether to show effects, continue a bonus round
    /// or start the next auto spin.
    /// </summary>
    private void CheckPayLines()
    {
        // Wins during a bonus round pay three times.
        int _StepValue = IsBonusGameActive() ? 3 : 1;

        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();
        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            List<int> _Indexes = new List<int>();
            List<CSymbolWildNightHunter> _Symbols = new List<CSymbolWildNightHunter>();

            List<int> _ScatterIndexes = new List<int>();
            List<CSymbolWildNightHunter> _ScatterSymbols = new List<CSymbolWildNightHunter>();

            Vector2[] _Cells = PayLinesConfig.GetLineCells(i);

            int _StartCheckSymbol = CheckType == ECheckPayLinesType.LeftToRight ? 0 : _Cells.Length - 1;
            bool _IsContainWild = false;
            CSymbolWildNightHunter _Symbol = m_Symbols[(int)_Cells[_StartCheckSymbol].x, (int)_Cells[_StartCheckSymbol].y];
            ESymbolTypeWildNightHunter _SymbolType = _Symbol.GetSymbolType();
            // A wild start leaves the run's type open as ST_INVALID, so the first non-wild symbol
            // fixes it.
            ESymbolTypeWildNightHunter _CurrentType = _SymbolType == ESymbolTypeWildNightHunter.ST_WILD ? ESymbolTypeWildNightHunter.ST_INVALID : _SymbolType;
            _Indexes.Add(_StartCheckSymbol);
            _Symbols.Add(_Symbol);

            // _ScatterIndexes and _ScatterSymbols hold the line's leading run of wilds: a wild is
            // added only while every earlier cell was wild, which is when the count equals j.
            if (_SymbolType == ESymbolTypeWildNightHunter.ST_WILD)
            {
                _ScatterIndexes.Add(_StartCheckSymbol);
                _ScatterSymbols.Add(_Symbol);
                _IsContainWild = true;
            }

            for (int j = 1; j < _Cells.Length; j++)
            {
                int _CheckSymbol = CheckType == ECheckPayLinesType.LeftToRight ? j : _StartCheckSymbol - j;

                CSymbolWildNightHunter _CheckTarget = m_Symbols[(int)_Cells[_CheckSymbol].x, (int)_Cells[_CheckSymbol].y];
                ESymbolTypeWildNightHunter _CheckSymbolType = _CheckTarget.GetSymbolType();

                // A scatter in the run, or a line that starts on a scatter, ends the run; scatters
                // pay only through the grid-wide pass below.
                if (_CheckSymbolType == ESymbolTypeWildNightHunter.ST_SCATTER || _CurrentType == ESymbolTypeWildNightHunter.ST_SCATTER)
                    break;

                // A symbol that differs from the fixed type ends the run unless it is wild, since
                // wilds match any type.
                if (_CurrentType != ESymbolTypeWildNightHunter.ST_INVALID && _CurrentType != _CheckSymbolType
                    && _CheckSymbolType != ESymbolTypeWildNightHunter.ST_WILD)
                    break;

                // _Symbol follows the run's last non-wild symbol, whose cost table prices the
                // line; a run made only of wilds keeps the first wild.
                if (_CheckSymbolType != ESymbolTypeWildNightHunter.ST_WILD)
                {
                    _CurrentType = _CheckSymbolType;
                    _Symbol = _CheckTarget;
                }
                else
                    _IsContainWild = true;

                _Indexes.Add(_CheckSymbol);
                _Symbols.Add(_CheckTarget);

                if (_CheckSymbolType == ESymbolTypeWildNightHunter.ST_WILD && _ScatterIndexes.Count == j)
                {
                    _ScatterIndexes.Add(_CheckSymbol);
                    _ScatterSymbols.Add(_CheckTarget);
                }

            }

            // Reading W W A A B gives a run of 4 with type A and wilds, and a leading wild run of
            // 2. The line is skipped only if both runs fall below their minimum sizes; with no
            // leading wilds, the wild minimum defaults to the reel count, which a count of 0 never
            // reaches.
            int _CountWinSymbols = _Indexes.Count;
            int _MinSize = _Symbol.GetMinSize();

            int _WildSimbolsCount = _ScatterIndexes.Count;
            int _WildMinSize = GetReelsCount();
            if (_WildSimbolsCount != 0)
                _WildMinSize = _ScatterSymbols[0].GetMinSize();


            if (_CountWinSymbols < _MinSize && _WildSimbolsCount < _WildMinSize)
                continue;

            // Any wild doubles the line's pay, but the wild-only run is not doubled. With bet 2 in
            // the base game and A.GetCost(4) at 10, the line pays 10 * 2 * 2 * 1 = 40, against
            // W.GetCost(2) * 2 for the wild run; only the larger of the two is awarded.
            int _CostMultipler = _IsContainWild ? 2 : 1;
            int _WonSum = _Symbol.GetCost(_CountWinSymbols) * GetBet() * _CostMultipler * _StepValue;
            int _WonScatterSum = 0;
            if (_WildSimbolsCount != 0)
                _WonScatterSum = _ScatterSymbols[0].GetCost(_WildSimbolsCount) * GetBet() * _StepValue;

            if (_WonSum > _WonScatterSum)
            {
                // The sound index is the run type's enum value, or the fixed index 11 for an
                // all-wild line; all three won-sound lists must cover these indexes.
                int _SoundIndex = _CurrentType != ESymbolTypeWildNightHunter.ST_INVALID ? (int)_CurrentType : 11;
                float _EffectTimeout = WonEffectTime;
                EWonType _EventType = EWonType.WT_BASE;
                AudioClip _IconsWonSound = IconsWonShort[_SoundIndex];

                // A run of 3 or 4 uses the middle sound with the base effect, a run of 5 or more
                // uses the long sound, the extra effect and ExtraWonEffectTime, and a run of 1 or
                // 2 keeps the short sound.
                if (_CountWinSymbols > ShortWonEffectIconCount && _CountWinSymbols < ExtraWonEffectIconCount)
                {
                    _EffectTimeout = WonEffectTime;
                    _EventType = EWonType.WT_BASE;
                    _IconsWonSound = IconsWonMiddle[_SoundIndex];
                }
                else if (_CountWinSymbols >= ExtraWonEffectIconCount)
                {
                    _EffectTimeout = ExtraWonEffectTime;
                    _EventType = EWonType.WT_EXTRA;
                    _IconsWonSound = IconsWonLong[_SoundIndex];
                }

                // Greying has to run before this line is added, because SetGreyscaleIconMode acts
                // only while m_WonLines is still empty.
                SetGreyscaleIconMode();
                foreach (CSymbolWildNightHunter _CheckIcon in _Symbols)
                    _CheckIcon.ShowWonEffect(_EventType);

                m_WonLines.Add(new CWonLineWildNightHunter(_WonSum, m_PayLines[i], _Indexes, _Symbols, _EffectTimeout, _EventType, m_Audio, _IconsWonSound));
                m_WinSum += _WonSum;
            }
            else
            {
                // This branch runs when the wild run pays at least as much as the line. The award
                // records only the leading wild cells, with base timing, while every symbol of the
                // full run gets the effect.
                SetGreyscaleIconMode();

                AudioClip _IconsWonSound = IconsWonShort[11];
                if (_ScatterIndexes.Count > ShortWonEffectIconCount && _ScatterIndexes.Count < ExtraWonEffectIconCount)
                {
                    _IconsWonSound = IconsWonMiddle[11];
                }
                else if (_ScatterIndexes.Count >= ExtraWonEffectIconCount)
                {
                    _IconsWonSound = IconsWonLong[11];
                }


                foreach (CSymbolWildNightHunter _CheckIcon in _Symbols)
                    _CheckIcon.ShowWonEffect(EWonType.WT_BASE);


                m_WonLines.Add(new CWonLineWildNightHunter(_WonScatterSum, m_PayLines[i], 
                               _ScatterIndexes, _ScatterSymbols, WonEffectTime, EWonType.WT_BASE, 
                               m_Audio, _IconsWonSound));
                m_WinSum += _WonScatterSum;
            }
        }

        // Scatters pay anywhere on the grid: cells are scanned reel by reel and row by row, and
        // each scatter's running number becomes its index on the scatter line.
        List<Vector2> _ScatterCells = new List<Vector2>();
        List<int> _ScatterCellIndexes = new List<int>();
        List<CSymbolWildNightHunter> _ScatterIconSymbols = new List<CSymbolWildNightHunter>();
        int _ScatterCellsCounter = 0;
        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                CSymbolWildNightHunter _Symbol = m_Symbols[i, j];
                if (_Symbol.GetSymbolType() != ESymbolTypeWildNightHunter.ST_SCATTER)
                    continue;

                _ScatterCells.Add(new Vector2(i, j));
                _ScatterIconSymbols.Add(_Symbol);
                _ScatterCellIndexes.Add(_ScatterCellsCounter++);
            }
        }

        // The scatter award needs at least the first scatter's minimum size and pays
        // GetCost(count) times bet, active lines and the bonus factor. Three or more scatters make
        // a WT_SCATTER line and disable Take and Risk; fewer pay as a base line.
        if (_ScatterIconSymbols.Count > 0 && _ScatterIconSymbols[0].GetMinSize() <= _ScatterCellsCounter)
        {
            SetGreyscaleIconMode();
            CPayLine _ScatterLine = CreateScatterLine(_ScatterCells);
            int _WonSum = _ScatterIconSymbols[0].GetCost(_ScatterCellsCounter) * GetBet() * m_ActivePayLinesCount * _StepValue;
            AudioClip _IconsWon = _ScatterCellsCounter >= 3 ? IconsWonScatterLong : IconsWonScatter;

            if (_ScatterCellsCounter >= 3)
            {
                m_WonLines.Add(new CWonLineWildNightHunter(_WonSum, _ScatterLine, _ScatterCellIndexes, _ScatterIconSymbols, 
                    ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, _IconsWon ));
                TakeButton.interactable = false;  
                RiskButton.interactable = false;
            }
            else
            {
                m_WonLines.Add(new CWonLineWildNightHunter(_WonSum, _ScatterLine, _ScatterCellIndexes, _ScatterIconSymbols,
                    ScatterEffectTime, EWonType.WT_BASE, m_Audio, _IconsWon ));
                foreach (CSymbolWildNightHunter _CheckIcon in _ScatterIconSymbols)
                    _CheckIcon.ShowWonEffect(EWonType.WT_BASE);
            }
            m_WinSum += _WonSum;
        }

        // Saved at once, so a restart keeps the win.
        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);
        SavePlayerStates();
        // Outside tournaments, when no bet is affordable any more, CheckCredits has already run
        // GameOver and processing stops here.
        if (!m_IsTournamentActive && !CheckCredits())
            return;

        if (m_IsBonusGameActive)
            m_BonusGame.SetWinText(m_WinSum);

        // With no wins, a tournament that cannot continue also ends here; during a bonus round
        // CheckTournamentsGame always passes.
        if (m_WonLines.Count == 0 && !CheckTournamentsGame())
            return;

        // In manual play Spin is enabled again and Auto stays hidden until the next manual spin
        // shows it.
        if (!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        } 

        // Wins start the effect cycle. With no wins, a bonus round goes on to the next free spin
        // or the end of the round, and auto mode takes the win and spins again after
        // AutoSpinTimeout; manual base play with no wins does nothing more.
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
            float deltaTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(deltaTime, delegate { OnBonusEffectFinished(); }));
        }
        else if (m_IsAutoSpin)
        {
            TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, delegate { StartSpin(); }));
        }
    }

    /// <summary>
    /// Greys every landed symbol on the first award of an evaluation, and only while the effect
    /// type is ET_Grayscale.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
            return;
        foreach (CSymbolWildNightHunter _Symbol in m_Symbols)
        {
            if (_Symbol != null)
                _Symbol.SetGrayScaleMode();
        }
    }

    /// <summary>
    /// Restarts the cycle from the first line; the bonus background music pauses while wins show
    /// and resumes in HideWonEffect.
    /// </summary>
    private void ShowAllWonEffects()
    {
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0f;
        m_WonLinesIndex = 0;

        if (m_IsBonusGameActive)
        {
            m_BonusBackAudio.Pause();
		}
        ShowWonEffect();
    }

    /// <summary>
    /// Stops the machine's audio and puts every line, symbol and won line back to normal. Symbol
    /// cells are null-checked because some may not have landed yet, and m_WonLines is still null
    /// when Init resumes a bonus spin before creating the list.
    /// </summary>
    private void HideAllWonEffects()
    {
        if (m_Audio.isPlaying)
            m_Audio.Stop();

        foreach (CPayLine _PayLine in m_PayLines)
        {
            _PayLine.HideOutLines();
            _PayLine.SetLabelBaseColor();
        }

        foreach (CSymbolWildNightHunter _Symbol in m_Symbols)
        {
            if (_Symbol != null)
            {
                _Symbol.SetBaseColor();
                _Symbol.HideWonEffect();
            }
        }

        if (m_WonLines != null)
        foreach (CWonLineWildNightHunter _WonLine in m_WonLines)
        {
            _WonLine.HideWonEffect(false);
        }
    }

    /// <summary>
    /// Dims everything and sets this line's duration, which is its own show time on the first pass
    /// and WonEffectShowSecondTime after that. For a scatter line, every symbol's effect is cleared
    /// before the line shows its own.
    /// </summary>
    private void ShowWonEffect()
    {
        SetDarkColor();

        CWonLineWildNightHunter _WonLine = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = m_IsWonEffectShowFirstTime ? _WonLine.GetShowTime() : WonEffectShowSecondTime;     
        if (_WonLine.IsScatter())
        {
            foreach (CSymbolWildNightHunter _Symbol in m_Symbols)
            {
                _Symbol.HideWonEffect();
            }
        }
        
        _WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Update calls this when a line's time runs out. It moves to the next line, and after the last
    /// one ends the pass and acts on the result. If the last line reports IsScatter, bonus spins
    /// are awarded: BonusSpinCount, 10 by default, or that many more if a round is already running.
    /// Otherwise a bonus round continues, auto mode takes the win and spins again, or manual play
    /// restarts the cycle with the shorter timing and starts the Take/Risk flashing after the first
    /// pass.
    /// </summary>
    private void HideWonEffect()
    {
        m_WonEffectTime = 0;
        bool _WonLineIsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        m_WonLinesIndex++;
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }

        m_IsWonEffectEnabled = false;
        bool _IsFirstShowEnd = m_IsWonEffectShowFirstTime;
        m_IsWonEffectShowFirstTime = false;
        m_WonLinesIndex = 0;

        foreach (CPayLine _PayLine in m_PayLines)
        {
            _PayLine.HideOutLines();
            _PayLine.SetLabelBaseColor();
        }

        if (m_IsBonusGameActive)
        {
            m_BonusBackAudio.Play();
        }

        // The bonus flag is set after ShowPanel, so the panel receives whether a round was already
        // running.
        if (_WonLineIsScatter)
        {
            SetDarkColor();
            if (!m_IsBonusGameActive)
                m_BonusSpinCount = BonusSpinCount;
            else
                m_BonusSpinCount += BonusSpinCount;

            m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
           if(m_IsTournamentActive && !m_IsBonusGameActive)
            {
                m_TournamentGame.SetUIVisible(false, true);
            }
            m_IsBonusGameActive = true;
            SavePlayerStates();
        }
        else if (m_IsBonusGameActive)
        {
            float deltaTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(deltaTime, delegate { OnBonusEffectFinished(); }));
        }
        else if (m_IsAutoSpin)
        {
            TakeWin();
            if (!CheckTournamentsGame())
                return;
            StartCoroutine(DelayAction(AutoSpinTimeout, delegate { StartSpin(); }));
        }
        else
        {
            ShowAllWonEffects();
            if(_IsFirstShowEnd)
                PlayWaitingTakeWon();
        }
    }

    private void SetDarkColor()
    {
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolWildNightHunter _Symbol in m_Symbols)
            {
                _Symbol.SetDarkColor();
            }
        }
        foreach (CPayLine _CheckLine in m_PayLines)
        {
            _CheckLine.SetLabelDarkColor();
        }
    }

    /// <summary>
    /// Shows the panel in its finished state and zeroes the spins; Take and Risk appear for the
    /// bonus total and the auto controls are hidden. The bonus flag clears later, in
    /// OnHidedBonusPanel.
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
    /// Invokes the callback once after the given seconds of scaled time; coroutines stop when this
    /// object is destroyed, so pending callbacks end with it.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);

        _Callback.Invoke();
    }

    /// <summary>
    /// Only saves state and returns no delay, so callers start their next step after a zero-second
    /// wait.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        SavePlayerStates();
        return 0f;
    }

    /// <summary>
    /// Ends the round when no free spins remain and otherwise spins again; the bonus paths in
    /// CheckPayLines and HideWonEffect both lead here.
    /// </summary>
    private void OnBonusEffectFinished()
    {
        if (m_BonusSpinCount <= 0)
            FinishBonusGame();
        else
            StartSpin();
    }

    #region Waiting
    /// <summary>
    /// Makes Take and Risk interactable and restarts the flashing loop, stopping the previous
    /// loop's repeat first so that only one loop repeats.
    /// </summary>
    private void PlayWaitingTakeWon()
    {
        TakeButton.interactable = true;
        RiskButton.interactable = true;
        m_IsWaitingEnabled = true;
        if (m_WaitingCoroutine != null)
            StopCoroutine(m_WaitingCoroutine);
        PlayWaitingEffect();
    }

    /// <summary>
    /// Schedules 4 sprite swaps across PlayWaitingEffectTime, at 0, 0.5, 1.0 and 1.5 s with 2 s:
    /// even steps light Take and dim Risk, and odd steps do the reverse. It plays the waiting clip
    /// and schedules itself again after 2 s until m_IsWaitingEnabled clears.
    /// </summary>
    private void PlayWaitingEffect()
    {
        if (!m_IsWaitingEnabled)
            return;

        float _OffTime = 0;
        int _ChangeColorCount = 4;
        for (int i = 0; i < _ChangeColorCount; i++)
        {
            _OffTime = PlayWaitingEffectTime / _ChangeColorCount * i;
            bool _IsTakeEnabled = i % 2 == 0;
            // _IsTakeEnabled is declared inside the loop, so each delegate captures its own value.
            StartCoroutine(DelayAction(_OffTime, delegate { SetTakeRiskButtonSprite(_IsTakeEnabled, !_IsTakeEnabled); }));
        }

        m_Audio.PlayOneShot(WaitingTakeWon);
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, delegate { PlayWaitingEffect(); }));
    }

    /// <summary>
    /// Both buttons get their enabled sprites before the flag clears, because
    /// SetTakeRiskButtonSprite ignores calls once the flag is false; the same check cancels swaps
    /// still pending.
    /// </summary>
    private void StopWaitingEfect()
    {
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if (!m_IsWaitingEnabled)
            return;

        TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }
    #endregion

    /// <summary>
    /// Outside tournaments, bonus progress goes to ObscuredPrefs, and credits, lines, bet index and
    /// win go to UserManager. In a tournament the win and bonus values go to the tournament game
    /// instead, and credits are not saved.
    /// </summary>
    public override void SavePlayerStates()
    {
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
        }
        else
        {
            m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
        }
    }

    /// <summary>
    /// The tournament flag decides where state comes from. Outside tournaments, missing keys fall
    /// back to DefaultCredits, DefaultBetIndex, no win, no bonus, icon -1 and 0 spins, and lines
    /// always start at UserManager.MaxLines. In a tournament, credits reset to DefaultCredits and
    /// the bet index to 0, while the bet, win, bonus state and tournament progress come from the
    /// current tournament record.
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
            CCurrentTournamentData _CurrentTournament = UserManager.Instance.GetCurrentTournament();           
            m_Credits = (int)DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = 0;
            m_TournamentBet = _CurrentTournament.m_Bet;
            m_WinSum = _CurrentTournament.m_WinSum;
            m_IsBonusGameActive = _CurrentTournament.m_IsBonusGameActive;
            m_BonusIconType = _CurrentTournament.m_BonusIconType;
            m_BonusSpinCount = _CurrentTournament.m_BonusSpinCount;

            m_TournamentGame.LoadPlayerStates(_CurrentTournament.m_ID, _CurrentTournament.m_Score,
                _CurrentTournament.m_SpinCount, _CurrentTournament.m_TimeLeft);
        }

    }

    /// <summary>
    /// Shows the video once after a finished bonus round, at the next Take or risk close.
    /// </summary>
    private void TryShowVideoAds()
    {
        if (!m_WasBonusGamePlaing)
            return;

        m_WasBonusGamePlaing = false;

        if (m_AdsSystem != null)
            m_AdsSystem.ShowVideo();
    }

    /// <summary>
    /// Accepts a click only if ButtonDisabledTime has passed since the last accepted one, then
    /// restarts the timer, so a second click within 0.3 s is ignored. The timer starts at 0, so
    /// clicks in the first 0.3 s after load are ignored as well.
    /// </summary>
    private bool IsButtonClickEnabled()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
            return false;
        m_ButtonDisabledTimeout = 0f;
        return true;
    }

    #region Tournaments
    private void SetTournamentsWin(int _Win)
    {
        if (!m_IsTournamentActive)
            return;
        m_TournamentGame.SetWin(_Win);
    }

    private void AddTournamentsScore(int _Score)
    {
        if (!m_IsTournamentActive)
            return;
        m_TournamentGame.AddScore(_Score);
    }

    /// <summary>
    /// Ends a tournament and stops auto mode when the tournament game says it cannot go on. A bonus
    /// round is never cut short here, and play outside tournaments always passes.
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
    /// Ignored while m_WonLinesIndex is below the won-line count, which holds whenever the last
    /// result had wins because the index resets to 0. It is also ignored while symbols are still
    /// spinning or during a bonus round, and the end is then left to later CheckTournamentsGame
    /// calls such as the one in TakeWin.
    /// </summary>
    public override void OnTournamentTimeFinushed()
    {
        if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
            return;

        CheckTournamentsGame();
    }
    #endregion
}
