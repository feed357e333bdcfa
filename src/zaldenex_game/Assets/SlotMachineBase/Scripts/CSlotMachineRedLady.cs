/*
 * Runs one slot machine scene: it loads saved or tournament state, spins the base or bonus reel
 * set, collects each landing symbol that the reels report back, then scores the active pay lines
 * and a grid-wide count of ST_WILD symbols, cycles the winning lines from Update and lets the
 * player take the win or play the risk game for it. Reels call OnSymbolFinished as symbols land
 * and OnSymbolStopped as they stop, and the last stop leads to CheckPayLines. Credits, win sum,
 * bet index, line count and bonus counters live in ObscuredInt/ObscuredBool fields and are written
 * by SavePlayerStates after most changes. In a bonus round m_Reels points at the bonus reels, and
 * after each bonus spin CheckBonusGameIcon turns the chosen icon type into extra wins. Tournament
 * mode fixes the bet and routes saves, score and game-over checks to CTournamentGame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Start reads the AudioSource with GetComponent, so this attribute keeps m_Audio from being null.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineRedLady : CSlotMachineBase
{
	/// <summary>
	/// LeftToRight reads each pay line from its first cell and starts the leftmost reel first; any
	/// other value reads from the last cell backward and starts the rightmost reel first.
	/// </summary>
	public ECheckPayLinesType CheckType;
	/// <summary>
	/// Used by LoadPlayerStates only when no "BetIndex" key is saved; it must be a valid index into
	/// BetLineConfig.
	/// </summary>
	public int                DefaultBetIndex;

	/// <summary>
	/// InitReels reads ReelsCount entries from each of these arrays, so each needs at least that
	/// many reels.
	/// </summary>
	public CReelRedLady[]          BaseReel;
	public CReelRedLady[]          BonusReel;
	public CPayLine                PayLineBase;
	public CPayLineConfig          PayLinesConfig;
	public CMenuInfo               m_MenuInfo;
	public Image                   BaseUIPanelImage;
	public TMPro.TextMeshProUGUI   LinesText;
	public TMPro.TextMeshProUGUI   CreditsText;
	public TMPro.TextMeshProUGUI   BetText;
	public TMPro.TextMeshProUGUI   BetLineText;
	public TMPro.TextMeshProUGUI   WinText;
	public UnityEngine.UI.Button   InfoButton;
	public UnityEngine.UI.Button   AutoButton;
	public UnityEngine.UI.Button   StopAutoButton;
	public UnityEngine.UI.Button   RiskButton;
	public UnityEngine.UI.Button   CloseRiskButton;
	public UnityEngine.UI.Button   DecBetLineButton;
	public UnityEngine.UI.Button   IncBetLineButton;
	public UnityEngine.UI.Button   DecLinesButton;
	public UnityEngine.UI.Button   IncLinesButton;
	public UnityEngine.UI.Button   TakeButton;
	public UnityEngine.UI.Button   SpinButton;
	public UnityEngine.UI.Button   StopSpinButton;
	public Sprite                  TakeButtonEnabledSprite;
	public Sprite                  TakeButtonDisabledSprite;
	public Sprite                  RiskButtonEnabledSprite;
	public Sprite                  RiskButtonDisabledSprite;
	/// <summary>
	/// Per-line bet values indexed by m_BetLineIndex; SetBetLineIndex rejects any index outside
	/// 0..Length-1.
	/// </summary>
	public int[]                   BetLineConfig;
	public CBonusGameRedLady       m_BonusGame;
	public CRiskGameRedLady        m_RiskGame;
    public AudioClip               ReelSpin;
    public AudioClip               ReelSpinBonus;
    public AudioClip               ReelStop;
    public AudioClip               AutoStart;
    public AudioClip               AutoStop;
    public AudioClip               BackClose;
    public AudioClip               Bet;
    public AudioClip               InfoClose;
    public AudioClip               InfoNext;
    public AudioClip               Lines;
    public AudioClip               TakeWon;
    public GameObject              ButtonsAudio;
    /// <summary>
    /// Indexed by m_ScatterCount - 1 in OnSymbolFinished, so it needs an entry for every count of
    /// landed ST_WILD symbols that can trigger the clip.
    /// </summary>
    public List<AudioClip>         Scatters;
    /// <summary>
    /// Both lists are indexed by the winning symbol type cast to int; the long variant is used for
    /// lines of ExtraWonEffectIconCount symbols or more.
    /// </summary>
    public List<AudioClip>         IconsWonShort;
    public List<AudioClip>         IconsWonLong;
    public AudioClip               IconsWonScatter;
    public AudioClip               IconsWonBonus;
    public AudioClip               IconsSetBonus;
    public AudioClip               RiskWon;
    public AudioClip               RiskLost;
    public AudioClip               WaitingTakeWon;
    public GameObject              BonusBackgroundGroup;
    public CAdsSystem              m_AdsSystem;
    public GameObject              DebugPanel;

	/// <summary>
	/// Points at either m_Reels_Base or m_Reels_Bonus, as chosen by SetCurrentReel; every spin,
	/// stop and spin extension goes through it.
	/// </summary>
	private CReelRedLady[]   m_Reels;
	private CReelRedLady[]   m_Reels_Base;
	private CReelRedLady[]   m_Reels_Bonus;
	private CPayLine[]       m_PayLines;
	/// <summary>
	/// Grid indexed [reel, row], filled by OnSymbolFinished as symbols land; CheckPayLines and
	/// CheckBonusGameIcon read it once all reels stop.
	/// </summary>
	private CSymbolRedLady[,] m_Symbols;
	/// <summary>
	/// Sum of the counts returned by each reel's StartSpin; OnSymbolStopped counts it down, and
	/// zero means every reel has stopped.
	/// </summary>
	private int              m_SpinedSymbolsCount;
	/// <summary>
	/// Per-reel count of landed symbols, cleared in StartSpin; a reel counts as settled when its
	/// entry reaches SymbolsCount.
	/// </summary>
	private int[]            m_SpinedReels;
	/// <summary>
	/// Per-row counters that GetLeft/GetRightLabelPositionYOffset advance on each call, so labels
	/// sharing a row get different heights.
	/// </summary>
	private int[]            m_LeftLabelPositionYOffsets;
	private int[]            m_RightLabelPositionYOffsets;
	/// <summary>
	/// The wins from the last CheckPayLines, with m_WonLinesIndex pointing at the one whose effect
	/// is shown now.
	/// </summary>
	private List<CWonLineRedLady> m_WonLines;
	private int                   m_WonLinesIndex;
	private bool                  m_IsWonEffectEnabled;
	/// <summary>
	/// Seconds since the last accepted click; see IsButtonClickEnabled.
	/// </summary>
	private float                 m_ButtonDisabledTimeout;
	/// <summary>
	/// Update adds frame time to m_WonEffectTime and moves to the next won line once it passes
	/// m_EffectTimeout.
	/// </summary>
	private float                 m_WonEffectTime;
	private float                 m_EffectTimeout;
	private bool                  m_CanShowStopSpinButton;
	private float                 m_ShowStopSpinButtonTime;
	private bool                  m_IsAutoSpin;
	/// <summary>
	/// Set when a bonus game finishes and cleared by a paid base spin or by TryShowVideoAds, so at
	/// most one video follows each bonus game.
	/// </summary>
	private bool                  m_WasBonusGamePlaing;
	private bool                  m_IsRiskGameActive;
    /// <summary>
    /// Number of ST_WILD symbols landed so far in the current spin.
    /// </summary>
    private int                   m_ScatterCount;
	/// <summary>
	/// Lets OnSymbolFinished extend the remaining reels only once per spin; StopSpin also clears
	/// it.
	/// </summary>
	private bool                  m_CanContinueSpin;
    /// <summary>
    /// m_IsWaitingEnabled gates the Take/Risk blinking, and m_WaitingCoroutine holds its pending
    /// repeat so it can be stopped.
    /// </summary>
    private bool                  m_IsWaitingEnabled;
    private Coroutine             m_WaitingCoroutine;
	private AudioSource           m_Audio;
    private AudioSource           m_BonusBackAudio;
	[HideInInspector]
	public AudioSource            m_ButtonsAudio;

    public int   DefaultCredits                    = 1000;
	public float SpinSpeed                         = 0.5f;
	public float SpinTime                          = 2.0f;
	public float ScatterSpinSpeed                  = 0.7f;
	public float ScatterSpinTime                   = 1.5f;
    /// <summary>
    /// Start overwrites both with values from UserManager; Random.Range with ints excludes the
    /// maximum, so the defaults give offsets from -5 to 4.
    /// </summary>
    public int   RandMin                           = -5;
    public int   RandMax                           = 5;
    /// <summary>
    /// A percentage: in a bonus spin a roll of Random.Range(0, 100) at or above this value removes
    /// scatter from the reel offset, so with 2 only rolls 0 and 1 keep it.
    /// </summary>
    public int   ChanceGetScatterInBonusGame       = 2;
	public float ReelDelayTime                     = 0.4f;
    public float ShowStopSpinButtonTimeOut         = 1.6f;
    /// <summary>
    /// Spins granted by a scatter win; a win during a bonus game adds them to the spins left.
    /// </summary>
    public int   BonusSpinCount                    = 10;
    public float BonusSetingIconTimeout            = 0.25f;
    public float BonusPlayEffectTimeout            = 0.3f;
    public float AutoSpinTimeout                   = 0.5f;
    public float ExitTimeout = 1.0f;

    /// <summary>
    /// A line of at least this many symbols uses the long clip and ExtraWonEffectTime.
    /// </summary>
    private int ExtraWonEffectIconCount            = 5;
	/// <summary>
	/// Minimum seconds between two accepted button clicks.
	/// </summary>
	private float ButtonDisabledTime               = 0.3f;
	/// <summary>
	/// After the first full pass, each won line is shown for this many seconds instead of its own
	/// show time.
	/// </summary>
	private float WonEffectShowSecondTime          = 1.0f;
	private float WonEffectTime                    = 2.0f;
	private float ExtraWonEffectTime               = 4.0f;
	private float ScatterEffectTime                = 6.0f;
    private bool  m_IsWonEffectShowFirstTime       = true;

    /// <summary>
    /// ObscuredInt and ObscuredBool from the AntiCheat library convert implicitly to and from int
    /// and bool, which is why plain arithmetic and comparisons work on these fields.
    /// </summary>
    private ObscuredInt  m_Credits                 = 0;
    private ObscuredInt  m_BetLineIndex            = 0;
    private ObscuredInt  m_ActivePayLinesCount     = 0;
    private ObscuredInt  m_WinSum                  = 0;
    private ObscuredBool m_IsBonusGameActive       = false;
    /// <summary>
    /// -1 means no bonus icon chosen; the value is stored as int and cast back in GetBonusIconType.
    /// </summary>
    private ObscuredInt  m_BonusIconType           = -1;
    private ObscuredInt  m_BonusSpinCount          = 0;

    /// <summary>
    /// Length of one Take/Risk blink cycle in PlayWaitingEffect.
    /// </summary>
    private float        PlayWaitingEffectTime     = 2.0f;

    /// <summary>
    /// With ET_Grayscale, non-winning icons go grey and symbols darken during effects; this class
    /// never assigns another value.
    /// </summary>
    private EEffectType m_CheatEffectType =  EEffectType.ET_Grayscale;

    /// <summary>
    /// Width and height of one cell in world units, used by CoordToPos and the label offsets.
    /// </summary>
    public static Vector2 CellSize        = new Vector2(1.42f, 1.28f);
    /// <summary>
    /// The cell height is split into this many label steps.
    /// </summary>
    public static int     LabelOnSymbol   = 5;

    #region Tournaments
    public CTournamentGame m_TournamentGame;
	/// <summary>
	/// Loaded from the "IsTournamentActive" key; it switches bets, saving, scoring and game-over
	/// handling to the tournament.
	/// </summary>
	public ObscuredBool    m_IsTournamentActive = false;
    /// <summary>
    /// Replaces every BetLineConfig value while a tournament is active; loaded from the current
    /// tournament data.
    /// </summary>
    private int            m_TournamentBet = 10;
    #endregion

    #region MonoBehaviour methods
    /// <summary>
    /// The order is needed: the random range must be loaded before InitReels uses it, CryptoKey
    /// must be set before LoadPlayerStates reads ObscuredPrefs, and the loaded flags must exist
    /// before Init acts on them.
    /// </summary>
    private void Start()
    {
        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }

        // The frame rate is held at 10 fps with vSync off during setup; Init raises it to vSync 1
        // and 40 fps at its end.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;

        // All four cameras must exist under these exact names; Find returns null for a missing
        // name and the GetComponent call then throws.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
		m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

		// Load Rands
		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
		LoadPlayerStates();
		Init();
    }
    
    /// <summary>
    /// Pay lines and reels are built first because later steps hide m_PayLines and read their count
    /// in UpdateBetLineControls.
    /// </summary>
    private void Init()
    {
		InitPayLines ();
        InitReels();
        InitSymbols();
        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
		m_TournamentGame.Init (this);
		m_MenuInfo.Init(this);

		SetBaseGameControlsVisible(!m_IsTournamentActive);

        // Resumes a saved bonus game: with spins left it reloads the bonus panel and starts the
        // next spin at once; with none left it clears the flag and shows the base reels.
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

        // A win left unpaid in the last session is credited at startup outside a bonus game, e.g.
        // credits 500 and win 40 become 540 and 0.
        if (!m_IsBonusGameActive && m_WinSum > 0)
        {
			m_Credits += m_WinSum;
			AddTournamentsScore (m_WinSum);
            m_WinSum = 0;
        }
        WinText.text = m_WinSum.ToString();

        CreditsText.text  = m_Credits.ToString();
        BetText.text      = (GetBet()*m_ActivePayLinesCount).ToString();
        BetLineText.text  = GetBet().ToString();
		UpdateBetLineControls();

        m_WonLines = new List<CWonLineRedLady>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;
        // Setup is done, so the normal frame rate is restored.
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }
    
    /// <summary>
    /// Runs three timers each frame: the click debounce, the delayed stop button and the won-line
    /// cycle, which only runs while m_IsWonEffectEnabled is set.
    /// </summary>
    private void Update()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            m_ButtonDisabledTimeout += Time.deltaTime;
        }

        if (m_CanShowStopSpinButton)
        {
            m_ShowStopSpinButtonTime += Time.deltaTime;
            
            // With the 1.6 s timeout, the stop button appears on the first frame after 1.6 s of a
            // manual spin.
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

        m_WonEffectTime += Time.deltaTime;
        
		// HideWonEffect either moves on to the next won line or ends the cycle and picks what
		// happens next.
		if (m_WonEffectTime > m_EffectTimeout)
        {
            HideWonEffect();
        }

	}
	#endregion

    /// <summary>
    /// Resets the per-spin state, charges the spin and launches every reel of the current set. A
    /// bonus spin costs nothing but uses up one bonus spin, and a tournament spin is handed to
    /// m_TournamentGame; otherwise the cost is bet × active lines, e.g. bet 2 on 10 lines takes 20
    /// credits.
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
		else
        {
			if (m_IsTournamentActive)
            {
				m_TournamentGame.Spin ();
			}
            else
            {
				m_Credits -= GetBet() * m_ActivePayLinesCount;
				CreditsText.text = m_Credits.ToString();
				m_WasBonusGamePlaing = false;
			}
		}

        SpinButton.interactable = false;
		// Only manual base-game spins get the delayed stop button and the Auto button.
		if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0.0f;
            AutoButton.gameObject.SetActive(true);
        }
		
        m_SpinedSymbolsCount = 0;
        for (int i = 0; i < m_Reels.Length; ++i)
        {
			// When not reading left to right, loop step i drives reel Length-1-i, so the delay
			// ReelDelayTime × i grows from the rightmost reel; with 5 reels and 0.4 s, reel 4
			// starts at 0 s and reel 0 at 1.6 s.
			int realI = (CheckType == ECheckPayLinesType.LeftToRight) ? i : (m_Reels.Length - 1 - i);
			int randNum = Random.Range(RandMin, RandMax);
			// In a bonus spin, a roll at or above the chance replaces the offset with one that
			// lands no scatter.
			if (m_IsBonusGameActive && Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            {
				randNum = m_Reels[realI].GetSpinOffsetWithoutScatter(randNum);
			}
                
			// Each reel returns how many symbols it will report as stopped; the sum is what
			// OnSymbolStopped counts down.
			m_SpinedSymbolsCount += m_Reels[realI].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, randNum);
            m_SpinedReels[i] = 0;
        }
        UpdateBetLineControls();
		// Saved right after charging, so the deducted credits and the used bonus spin persist
		// before the outcome is known.
		SavePlayerStates();
        if (!m_IsBonusGameActive)
        {
            m_Audio.PlayOneShot(ReelSpin);
        }
    }

    /// <summary>
    /// Stops every reel of the current set at once; results still come in through OnSymbolFinished
    /// and OnSymbolStopped, and clearing m_CanContinueSpin blocks the scatter extension.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;
        foreach (CReelRedLady reel in m_Reels)
        {
            reel.StopSpin();
        }
    }

    #region Get methods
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
    /// In a tournament the index is ignored and the fixed tournament bet is returned.
    /// </summary>
    public int GetBetByIndex(int BetIndex)
    {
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

    public void SetBonusIconType(ESymbolTypeRedLady _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    /// <summary>
    /// Goes through int because the value is held in an ObscuredInt.
    /// </summary>
    public ESymbolTypeRedLady GetBonusIconType()
    {
        return (ESymbolTypeRedLady)(int)m_BonusIconType;
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
	}
	#endregion

	#region Init methods
    /// <summary>
    /// Both reel sets are initialised with their reel index, parented to this object and moved by a
    /// random offset so the first screen varies; SetCurrentReel then picks the set matching the
    /// loaded bonus flag.
    /// </summary>
    private void InitReels()
    {
        m_Reels_Base = new CReelRedLady[ReelsCount];
        m_Reels_Bonus = new CReelRedLady[ReelsCount];
        m_SpinedReels = new int[ReelsCount];

        for (int i = 0; i < ReelsCount; ++i)
        {
			CReelRedLady reel = BaseReel[i];
            reel.Init(this, i);
            reel.GetComponent<Transform>().SetParent(this.transform);
            reel.MoveOn(Random.Range(RandMin, RandMax));
            m_Reels_Base[i] = reel;
        }

        for (int i = 0; i < ReelsCount; ++i)
        {
            CReelRedLady reel = BonusReel[i];
            reel.Init(this, i);
            reel.GetComponent<Transform>().SetParent(this.transform);
            reel.MoveOn(Random.Range(RandMin, RandMax));
            m_Reels_Bonus[i] = reel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }

    /// <summary>
    /// Swaps which reel set m_Reels uses and shows only that set's symbols.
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
    /// Turns every symbol object of each given reel on or off.
    /// </summary>
    private void SetVisibleStatusReel(CReelRedLady[] ReelList, bool IsVisible)
    {
        foreach (CReelRedLady reel in ReelList)
        {
            foreach (var symbol in reel.m_Symbols)
            {
                symbol.gameObject.SetActive(IsVisible);
            }
        }
    }

	private void InitPayLines()
    {
		// Символы могут быть за пределами экрана, поэтому левые и правые крайние символы на линиях
		// после появлении при нечетных смещениях смещают свои надписи в нечетную сторону
		// поэтому смещения заводятся для каждого симбола (Колонки * 3)
		m_LeftLabelPositionYOffsets = new int[SymbolsCount];
		m_RightLabelPositionYOffsets = new int[SymbolsCount];

		for (int i = 0; i < SymbolsCount; ++i)
        {
			m_LeftLabelPositionYOffsets[i] = 0;
            m_RightLabelPositionYOffsets[i] = 0;
		}
		
        // One CPayLine is cloned from PayLineBase for each configured line, given its index and
        // the total count, plus the line's colour and cells.
        int count = PayLinesConfig.GetLinesCount();
		m_PayLines = new CPayLine[count];
        for (int i = 0; i < count; ++i)
        {
            CPayLine payLine = Instantiate(PayLineBase) as CPayLine;
            payLine.Init(this, i, count, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
			payLine.GetComponent<Transform>().SetParent(this.transform);
			m_PayLines[i] = payLine;
        }
	}
	
	/// <summary>
	/// Builds a new line through the given cells with the scatter colour and the scatter flag set;
	/// each call creates another instance.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
		CPayLine payLine = Instantiate(PayLineBase) as CPayLine;
        payLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
		payLine.GetComponent<Transform>().SetParent(this.transform);
		return payLine;
	}

    private void InitSymbols()
    {
        m_Symbols = new CSymbolRedLady[ReelsCount, SymbolsCount];
    }

    /// <summary>
    /// Receives each landing symbol; rows outside 0..SymbolsCount-1 are ignored. It records the
    /// symbol and counts ST_WILD landings, and once a reel holds all its rows it plays a scatter or
    /// stop clip and may extend the remaining reels.
    /// </summary>
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolRedLady _Symbol)
    {
        if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
        {
            m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
            m_SpinedReels[_ReelIndex]++;
            
            if (_Symbol.GetSymbolType() == ESymbolTypeRedLady.ST_WILD)
            {
                ++m_ScatterCount;
            }
            
            // Here realI is the reel count, used as the end bound of the reel range.
            int realI = m_Reels.Length;
			if (m_SpinedReels[_ReelIndex] == SymbolsCount)
            {
                bool hasScatter = false;
                for (int j = 0; j < SymbolsCount; ++j)
                {
                    bool isScatter = (m_Symbols[_ReelIndex, j].GetSymbolType() == ESymbolTypeRedLady.ST_WILD);
                    if (isScatter)
                    {
                        hasScatter = true;
                        break;
                    }
                }
                
                // The scatter clip plays when this reel shows an ST_WILD and the count plus the
                // reels after this one can still reach 3; with 5 reels, reel 1 settling with count
                // 1 gives 1+5-1-1 = 4 and plays Scatters[0], while reel 3 with count 1 gives 2 and
                // plays ReelStop.
                bool play = (hasScatter == true && m_ScatterCount + realI - _ReelIndex - 1 >= 3);
                AudioClip clip = play ? Scatters[m_ScatterCount - 1] : ReelStop;
                m_Audio.PlayOneShot(clip);

                // With two or more ST_WILD landed and reels left after this one, each later reel
                // spins on with a staggered start; with 1.5 s and reel 1 settling, reels 2, 3 and
                // 4 get 1.5, 2.25 and 3.0 s. The bonus spin clip starts after the current clip
                // ends.
                if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < realI - 1)
                {
                    StartCoroutine(DelayAction(clip.length, () =>
                    {
                        m_Audio.Stop();
                        m_Audio.PlayOneShot(ReelSpinBonus);
                    }));
                    float startTime = ScatterSpinTime;
                    for (int i = _ReelIndex; i< realI - 1; ++i)
                    {
                        m_Reels[i + 1].СontinueSpin(startTime, ScatterSpinSpeed);
                        startTime += ScatterSpinTime / 2;
                    }
                    m_CanContinueSpin = false;
                }
            }
        }
    }

    /// <summary>
    /// Only the last stopped symbol goes on; CheckPayLines waits for the ReelStop clip's length so
    /// the last stop sound can finish.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolRedLady _Symbol)
    {
        --m_SpinedSymbolsCount;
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
    #endregion

    /// <summary>
    /// Takes whether a bonus game was active before the panel was shown and whether it has now
    /// ended, saves that, clears effects and ends auto play. An ended bonus marks the ad, clears
    /// the icon type and starts the Take/Risk blinking; a retrigger replays the bonus icon effect
    /// before spinning; a fresh bonus spins at once.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        bool wasBonusGameActive = _IsBonusGameActive;
        m_IsBonusGameActive = !_IsBonusGameFinished;
		SavePlayerStates();
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_IsAutoSpin = false;

        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeRedLady.ST_INVALID);
			PlayWaitingTakeWon();
        }
        else if (wasBonusGameActive)
        {
            float effectTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(effectTime, () => { StartSpin(); }));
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
	/// A loss zeroes the win and leaves only the close button; any other result re-enables Take and
	/// restarts the blinking, and a win doubles the sum, e.g. 40 becomes 80, while a dead heat
	/// keeps it unchanged.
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
			SetTournamentsWin (m_WinSum);
			SavePlayerStates ();

			m_Audio.PlayOneShot(RiskLost);
		}
        else
        {
			TakeButton.interactable = true;
			PlayWaitingTakeWon ();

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

    /// <summary>
    /// Once the risk panel is gone, bet and lines are fitted to the credits and the tournament end
    /// is checked.
    /// </summary>
    public void OnRiskGameHided()
    {
        CheckCredits();
		CheckTournamentsGame ();
	}
        
    /// <summary>
    /// The delay lets the BackClose sound play before ads are shut down and the scene changes; the
    /// two exits below follow the same pattern.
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
			// Records the scene to return to before opening FreeCredits.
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

    #region UI methods
    /// <summary>
    /// The four Inc/Dec handlers pass the new value on; range checks and the click debounce live in
    /// SetActivePayLinesCount and SetBetLineIndex.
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
    /// Enters a bonus game with 5 spins by showing the bonus panel directly; as in HideWonEffect,
    /// the panel receives the old flag before it is set to true, and the tournament UI is hidden
    /// only when coming from the base game.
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
    /// Clears any running win display before the info menu opens, then updates its pay table for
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
    /// Only sets the auto flag and swaps the buttons; the result handlers in CheckPayLines and
    /// HideWonEffect check the flag and start later spins after AutoSpinTimeout.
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
    /// If won lines are cycling, the manual Take, Risk and Spin choices come back; otherwise only
    /// the Auto button returns.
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
    /// An open risk panel is closed first, then the win is paid and a pending video ad may show.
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
		StopWaitingEfect ();
		TakeButton.gameObject.SetActive(false);
        RiskButton.gameObject.SetActive(false);
        TakeWin();
		TryShowVideoAds ();
    }

    /// <summary>
    /// Unlike most handlers this one skips the click debounce; it stops the blinking and win
    /// display before the risk panel opens.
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
		TryShowVideoAds ();
    }
        
    /// <summary>
    /// Adds the win to credits; the sound, display, score and save follow only for a positive win
    /// with positive credits. CheckCredits then fits bet and lines to the new total.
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
			AddTournamentsScore (m_WinSum);
			m_WinSum = 0;
            WinText.text = m_WinSum.ToString();
			SetTournamentsWin (m_WinSum);
			SavePlayerStates();
        }

        CheckCredits();
		CheckTournamentsGame ();
    }

    /// <summary>
    /// Lowers first the bet index and then the line count until credits plus pending win can pay a
    /// spin. E.g. bets {1,2,5}, index 2, 10 lines and a total of 30: index 2 costs 50 and index 1
    /// costs 20, so index 1 with 10 lines is kept. With a total of 0 no line count fits, so
    /// GameOver runs and false is returned. In a tournament it always returns true.
    /// </summary>
    private bool CheckCredits()
    {
		if (m_IsTournamentActive)
        {
			return true;
		}

        bool isEnoughtCredits = false;
        int totalSum = m_Credits + m_WinSum;
		for (int i = m_BetLineIndex; i >= 0; --i)
        {
            // The i == 0 test stops at the lowest bet even when that bet can't be paid, leaving
            // the line loop to decide.
            if (GetBetByIndex(i) * m_ActivePayLinesCount <= totalSum || i == 0)
            {
                m_BetLineIndex = i;
                break;
            }
        }
		for (int i = m_ActivePayLinesCount; i >= 1; --i)
        {
            if (GetBet() * i <= totalSum)
            {
                m_ActivePayLinesCount = i;
                isEnoughtCredits = true;
                break;
            }
        }
        UpdateBetLineControls();

        if (!isEnoughtCredits)
        {
            GameOver();
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Disables every control and shows either the game-over menu or the tournament-over menu with
    /// the final score.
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
    /// Accepts counts from 1 to the number of pay lines; the old lines are hidden before the first
    /// _Count are shown, and ShowLine is told whether the info menu is open.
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
		SavePlayerStates ();
    }
    
    /// <summary>
    /// Accepts only indexes inside BetLineConfig and refreshes controls, menu, sound and save like
    /// SetActivePayLinesCount.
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
		SavePlayerStates ();
    }
    
    /// <summary>
    /// Raising lines or bet is allowed only if the new total cost fits the credits, without
    /// counting the pending win as CheckCredits does; e.g. bet 2, 10 lines and 21 credits forbid an
    /// 11th line, which would cost 22. Every change is blocked during auto play, bonus, win
    /// display, risk game, spinning or while a win is unpaid.
    /// </summary>
    private void UpdateBetLineControls()
    {
        BetText.text     = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text   = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        bool canIncLine    = (m_ActivePayLinesCount < m_PayLines.Length &&
                              (GetBet() * (m_ActivePayLinesCount + 1)) <= m_Credits);
        bool canIncBet     = (m_BetLineIndex < BetLineConfig.Length - 1 &&
                              (GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount) <= m_Credits);
        bool canOtherClick = (m_IsAutoSpin == false &&
                              m_IsBonusGameActive == false &&
                              m_IsWonEffectEnabled == false &&
                              m_IsRiskGameActive == false &&
                              m_SpinedSymbolsCount <= 0 &&
                              m_WinSum == 0);

        IncLinesButton.interactable = (canOtherClick) && (canIncLine);
        IncBetLineButton.interactable = (canOtherClick) && (canIncBet);
        DecLinesButton.interactable = (canOtherClick) && (m_ActivePayLinesCount > 1);
        DecBetLineButton.interactable = (canOtherClick) && (m_BetLineIndex > 0);

		// Lines beyond the active count are kept hidden.
		for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; ++i)
        {
            m_PayLines[i].HideLine();
        }
    }

    /// <summary>
    /// Hides the base bet and credit controls for tournaments, and all pay lines with them.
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
            for (int i = 0; i < m_PayLines.Length; ++i)
            {
                m_PayLines[i].HideLine();
            }
        }
    }

	/// <summary>
	/// Only refreshes the pay table while the info menu is active.
	/// </summary>
	private void TryUpdateMenuInfo()
    {
		if (!m_MenuInfo.isActiveAndEnabled)
        {
			return;
		}
        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
	}
	#endregion
    
    /// <summary>
    /// Integer division centres the grid on the origin; with 5 reels and 3 rows, cell (0, 0) lands
    /// at (-2 × CellSize.x, -1 × CellSize.y).
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 pos = new Vector2((_Coord.x - (ReelsCount/2)) * CellSize.x, (_Coord.y - (SymbolsCount/2)) * CellSize.y);
        return pos;
    }
    
    /// <summary>
    /// Each call for a row takes the next slot of an alternating sequence: counter 0, 1, 2, 3, 4
    /// gives 0, -1, +1, -2, +2 steps of CellSize.y / LabelOnSymbol, with the halving done in
    /// integer maths first.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float labelYOffset = CellSize.y / LabelOnSymbol;
		int curOffset = m_LeftLabelPositionYOffsets[_SymbolIndex];
		m_LeftLabelPositionYOffsets[_SymbolIndex] = curOffset + 1;
		if ((curOffset % 2) != 0)
        {
			curOffset = -curOffset - 1;
		}
		return ((curOffset / 2) * labelYOffset);
    }

    /// <summary>
    /// Same sequence as the left side, with its own counters.
    /// </summary>
    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float labelYOffset = CellSize.y / LabelOnSymbol;
        int curOffset = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex] = curOffset + 1;
        if ((curOffset % 2) != 0)
        {
            curOffset = curOffset * -1 - 1;
        }
        return ((curOffset / 2) * labelYOffset);
    }
    
    /// <summary>
    /// For each active line it walks the cells in CheckType order; ST_WILD matches any type and the
    /// first other type fixes the line, so the walk ends at the first mismatch. Leading ST_WILD
    /// symbols are also counted as a scatter run, and the line pays the larger of cost(count) × bet
    /// and scatter cost × bet × lines. Then all ST_WILD symbols on the grid are counted as one
    /// scatter win, and the method chooses what follows.
    /// </summary>
    private void CheckPayLines()
    {
        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();

        for (int i = 0; i < m_ActivePayLinesCount; ++i)
        {
            List<int> indexes = new List<int>();
            List<CSymbolRedLady> symbols = new List<CSymbolRedLady>();
            List<int> scatterIndexes = new List<int>();
            List<CSymbolRedLady> scatterSymbols = new List<CSymbolRedLady>();
			Vector2[] cells = PayLinesConfig.GetLineCells(i);
            // индекс того, кто был первым на текущей линии
			int firstInLineIndex = (CheckType == ECheckPayLinesType.LeftToRight)
				? 0 : (cells.Length - 1);
            // Line cells hold (reel, row) pairs for m_Symbols.
            CSymbolRedLady firstSymbol = m_Symbols[(int)cells[firstInLineIndex].x, (int)cells[firstInLineIndex].y];
            ESymbolTypeRedLady firstType = firstSymbol.GetSymbolType();
            // A leading ST_WILD leaves commonType as ST_INVALID, so the first non-wild symbol
            // later sets it.
            ESymbolTypeRedLady commonType = (firstType == ESymbolTypeRedLady.ST_WILD) ? ESymbolTypeRedLady.ST_INVALID : firstType;
            indexes.Add(firstInLineIndex);
            symbols.Add(firstSymbol);
            if (firstType == ESymbolTypeRedLady.ST_WILD)
            {
                scatterIndexes.Add(firstInLineIndex);
                scatterSymbols.Add(firstSymbol);
            }

            // обработка линии начинается со второго символа (левого)
			for (int j = 1; j < cells.Length; ++j)
            {
				int realI = (CheckType == ECheckPayLinesType.LeftToRight)
					? j : (firstInLineIndex - j);
                CSymbolRedLady symbol = m_Symbols[(int)cells[realI].x, (int)cells[realI].y];
                ESymbolTypeRedLady symbolType = symbol.GetSymbolType();
                if (commonType != ESymbolTypeRedLady.ST_INVALID && commonType != symbolType && symbolType != ESymbolTypeRedLady.ST_WILD)
                {
                    break;
                }
                else
                {

                    if (symbolType != ESymbolTypeRedLady.ST_WILD)
                    {
                        commonType = symbolType;
                        // firstSymbol moves to the latest non-wild symbol, whose GetMinSize and
                        // GetCost then price the line; if the whole line is ST_WILD it stays on
                        // the first symbol.
                        firstSymbol = symbol;
                    }

                    indexes.Add(realI);
                    symbols.Add(symbol);

                    // An ST_WILD joins the scatter run only while every earlier symbol was ST_WILD
                    // too; e.g. W, W, A, A, B gives type A, count 4 and a run of 2.
                    if (symbolType == ESymbolTypeRedLady.ST_WILD && scatterIndexes.Count == j)
                    {
                        scatterIndexes.Add(realI);
                        scatterSymbols.Add(symbol);
                    }
                }
			}

			int winMinSize = firstSymbol.GetMinSize();
			// Without a leading ST_WILD the minimum stays at the reel count, which a run of 0
			// can't reach, so only the line length decides.
			int scatterMinSize = GetReelsCount();
			int scatterSize = scatterIndexes.Count;
			if (scatterSize > 0) {
				scatterMinSize = scatterSymbols[0].GetMinSize();
			}

			int count = indexes.Count;
			if (count < winMinSize && scatterSize < scatterMinSize)
            {
				continue;
			}

            // E.g. GetCost(4) = 10 at bet 2 gives 20; a scatter run is multiplied by the active
            // line count as well.
            int winSum = firstSymbol.GetCost(count) * GetBet();
            int scatterSum = 0;
            if (scatterSize > 0)
            {
				scatterSum = scatterSymbols[0].GetCost(scatterSize) * GetBet() * m_ActivePayLinesCount;
			}

            // A tie goes to the scatter branch.
            if (winSum > scatterSum)
            {
                float effectTime = WonEffectTime;
                EWonType wonType = EWonType.WT_BASE;
                AudioClip wonClip = IconsWonShort[(int)commonType];
                if (count >= ExtraWonEffectIconCount)
                {
                    effectTime = ExtraWonEffectTime;
                    wonType = EWonType.WT_EXTRA;
                    wonClip = IconsWonLong[(int)commonType];
                }
                // SetGreyscaleIconMode acts only while m_WonLines is still empty, so the grid
                // greys once per check.
                SetGreyscaleIconMode();

                foreach (var symbol in symbols)
                {
                    symbol.ShowWonEffect(wonType);
                }

                m_WonLines.Add(new CWonLineRedLady(winSum, m_PayLines[i], indexes, symbols, effectTime, wonType, m_Audio, wonClip));
                m_WinSum += winSum;
            }
            else
            {
                SetGreyscaleIconMode();
                foreach (var symbol in symbols)
                {
                    symbol.ShowWonEffect(EWonType.WT_BASE);
                }
                // Every symbol of the run is highlighted, but only the leading ST_WILD ones are
                // recorded for the line.
                m_WonLines.Add(new CWonLineRedLady(scatterSum, m_PayLines[i], scatterIndexes, scatterSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, IconsWonShort[0]));
                m_WinSum += scatterSum;
            }
        }

        // Counts ST_WILD across the whole grid regardless of lines; the indexes are only positions
        // 0, 1, 2 in this list.
        List<Vector2> allScatterCoords = new List<Vector2>();
        List<int> allScatterIndexes = new List<int>();
        List<CSymbolRedLady> allScatterSymbols = new List<CSymbolRedLady>();
        int curScatterIndex = 0;
        for (int i = 0; i < ReelsCount; ++i)
        {
            for (int j = 0; j < SymbolsCount; ++j)
            {
                CSymbolRedLady symbol = m_Symbols[i, j];
                if (symbol.GetSymbolType() == ESymbolTypeRedLady.ST_WILD)
                {
                    allScatterCoords.Add(new Vector2(i, j));
                    allScatterSymbols.Add(symbol);
                    allScatterIndexes.Add(curScatterIndex++);
                }
            }
        }

        // The grid scatter is added last and pays cost × bet × lines; Take and Risk are disabled
        // because finishing its effect in HideWonEffect starts or extends the bonus game.
        if (allScatterSymbols.Count > 0 && allScatterSymbols[0].GetMinSize() <= curScatterIndex)
        {
            SetGreyscaleIconMode();
            CPayLine line = CreateScatterLine(allScatterCoords);
            int winSum = allScatterSymbols[0].GetCost(curScatterIndex) * GetBet() * m_ActivePayLinesCount;
            m_WonLines.Add(new CWonLineRedLady(winSum, line, allScatterIndexes, allScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, IconsWonScatter));
            m_WinSum += winSum;
            TakeButton.interactable = false;
            RiskButton.interactable = false;
        }

        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);

        SavePlayerStates();
        // If a base game can't afford even one line at the lowest bet, CheckCredits has already
        // ended the game.
        if (!m_IsTournamentActive && !CheckCredits())
        {
            return;
        }

        if (m_IsBonusGameActive)
        {
            m_BonusGame.SetWinText(m_WinSum);
        }

        // No win while the tournament can't continue means the game is over.
        if (m_WonLines.Count == 0 && !CheckTournamentsGame())
        {
            return;
        }

        if (!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }

        // With a win, manual play gets Take and Risk and the effect cycle starts; HideWonEffect
        // decides the next step once it ends.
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
        else if (m_IsBonusGameActive) // БОНУСНАЯ ИГРА, КОГДА НЕТ ВЫИГРЫША
        {
            // A bonus spin with no win still runs the bonus icon effect, then goes on once its
            // time has passed.
            float effectTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(effectTime, () =>
            {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin) // АВТОМАТИЧЕСКАЯ ИГРА, КОГДА НЕТ ВЫИГРЫША
        {
            // An auto spin with no win still calls TakeWin so credits are checked, then spins
            // again after AutoSpinTimeout.
            TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, () => { StartSpin(); }));
        }
    }

    private void SetGreyscaleIconMode()
    {
        // для безвыигрышных комбинаций, в определенных случаях включается режим серых иконок
        if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
        {
            return;
        }

        foreach (var symbol in m_Symbols)
            if (symbol != null)
            {
                symbol.SetGrayScaleMode();
            }
    }

    /// <summary>
    /// Restarts the cycle at the first won line and pauses the bonus background sound while it
    /// runs.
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
    /// Stops any sound and clears highlights and colours on every line and landed symbol.
    /// </summary>
    private void HideAllWonEffects()
    {
        if (m_Audio.isPlaying)
        {
            m_Audio.Stop();
        }

        foreach (var payLine in m_PayLines)
        {
            payLine.HideOutLines();
            payLine.SetLabelBaseColor();
        }

        foreach (var symbol in m_Symbols)
        {
            if (symbol != null)
            {
                symbol.SetBaseColor();
                symbol.HideWonEffect();
            }
        }
    }

    /// <summary>
    /// The first pass shows each line for its own time, later passes for WonEffectShowSecondTime; a
    /// scatter line first clears every per-symbol effect.
    /// </summary>
    private void ShowWonEffect()
    {
        SetDarkColor();
        CWonLineRedLady line = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = (m_IsWonEffectShowFirstTime) ? line.GetShowTime() : WonEffectShowSecondTime;

        if (line.IsScatter())
        {
            foreach (var symbol in m_Symbols)
            {
                symbol.HideWonEffect();
            }
        }
        line.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Moves to the next won line; after the last one it picks the next step: a scatter grants
    /// bonus spins, a bonus spin runs the icon effect, auto play pays and spins again, and manual
    /// play loops the display.
    /// </summary>
    private void HideWonEffect()
    {
		m_WonEffectTime = 0.0f;
		// Read before the index advances, so at the end of the list it tells whether the last
		// line, where CheckPayLines puts the grid scatter, was a scatter.
		bool isScatter = m_WonLines[m_WonLinesIndex].IsScatter ();
		m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        ++m_WonLinesIndex;
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
        }
        else
		{
            m_IsWonEffectEnabled = false;
			// Keeps whether this was the first pass, so the Take/Risk blinking starts only after
			// the first full pass.
			bool tempFirstTime = m_IsWonEffectShowFirstTime;
            m_IsWonEffectShowFirstTime = false;
            m_WonLinesIndex = 0;
			foreach (var payLine in m_PayLines)
			{
				payLine.HideOutLines();
                payLine.SetLabelBaseColor();
            }

            if (m_IsBonusGameActive)
            {
                m_BonusBackAudio.Play();
            }

            if (isScatter)
            {
                SetDarkColor();
                if (!m_IsBonusGameActive)
                {
                    // A new bonus game gets BonusSpinCount spins, while a retrigger adds them,
                    // e.g. 3 left plus 10 gives 13.
                    m_BonusSpinCount = BonusSpinCount;
                }
                else
                {
                    m_BonusSpinCount += BonusSpinCount;
                }
                // The bonus panel gets the flag before it is set to true, so it can tell a new
                // bonus game from a retrigger.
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
                float effectTime = CheckBonusGameIcon();
                StartCoroutine(DelayAction(effectTime, () =>
                {
                    OnBonusEffectFinished();
                }));
            }
            else if (m_IsAutoSpin)
            {
                TakeWin();
                
				if (!CheckTournamentsGame ()) {
					return;
				}
				
                StartCoroutine(DelayAction(AutoSpinTimeout, () => { StartSpin(); }));
            }
            else
            {
                ShowAllWonEffects();
				if (tempFirstTime)
                {
					PlayWaitingTakeWon ();
				}
            }
        }
    }

    private void SetDarkColor()
    {
        // EFFECT TYPE = SHADOW
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (var symbol in m_Symbols)
            {
                symbol.SetDarkColor();
            }
        }

        foreach (var payLine in m_PayLines)
        {
            payLine.SetLabelDarkColor();
        }
    }

    /// <summary>
    /// Shows the bonus panel in its finished state and offers Take or Risk for the collected win
    /// instead of auto play.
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
    /// Runs the callback after the given seconds as a coroutine on this object, whatever state has
    /// changed in the meantime.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    /// <summary>
    /// Finds the reels showing the chosen bonus icon; if their number reaches the icon's minimum,
    /// it schedules greying, turns the other symbols on those reels into the bonus icon one by one,
    /// then plays each active line and adds the bonus sum to the win. Returns the total effect
    /// time, or 0 when too few reels qualify, so callers know when to continue.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        HideAllWonEffects();
        List<Vector2> bonusIconCoords = new List<Vector2>();
        List<int> bonusIconIndexes = new List<int>();
        List<CSymbolRedLady> bonusSymbols = new List<CSymbolRedLady>();
        for (int i = 0; i < ReelsCount; ++i)
        {
            for (int j = 0; j < SymbolsCount; ++j)
            {
                CSymbolRedLady symbol = m_Symbols[i, j];
                if (symbol.GetSymbolType() != GetBonusIconType())
                {
                    continue;
                }

                bonusSymbols.Add(symbol);
                // bonusSymbols keeps every matching icon, but coordinates and indexes keep one
                // entry per reel; icons on reels 0, 2, 2 and 4 give 4 symbols and a count of 3.
                if (bonusIconIndexes.Contains(i))
                {
                    continue;
                }
                bonusIconCoords.Add(new Vector2(i, j));
                bonusIconIndexes.Add(i);
            }
        }

        int bonusIconCount = bonusIconIndexes.Count;
        // The count test runs first, so bonusSymbols[0] is only read when a match exists.
        if (bonusIconCount == 0 || bonusIconCount < bonusSymbols[0].GetMinSize())
        {
            return 0.0f;
        }

        foreach (var symbol in m_Symbols)
            if (symbol != null)
            {
                symbol.HideWonEffect();
            }
        
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (var symbol in bonusSymbols)
            {
                symbol.SetDefaultMode();
            }
        }

        // The first bonus symbol's animator controller is handed to every symbol that gets
        // converted.
        RuntimeAnimatorController BonusAnimatorController = bonusSymbols[0].GetAnimatorController();
        float totalEffectTime = 0.0f;

        // СДЕЛАТЬ ОСТАЛЬНЫЕ ИКОНКИ СЕРЫМИ
        for (int i = 0; i < ReelsCount; ++i)
        {
            for (int j = 0; j < SymbolsCount; ++j)
            {
                var Icon = m_Symbols[i, j];
                if (Icon.GetSymbolType() != GetBonusIconType())
                {
                    // totalEffectTime is still 0 here, so the greying is scheduled with no delay.
                    StartCoroutine(DelayAction(totalEffectTime, () => { Icon.SetGrayScaleMode(); }));
                }
            }
        }


        // ВЫКЛЮЧИТЬ ТЕНИ ОДИН-ЗА-ОДНИМ
        foreach (var curIcon in bonusIconCoords)
        {
            // Walks each bonus reel from the highest row index down; each other symbol adds
            // BonusSetingIconTimeout, e.g. 0.25, 0.5, 0.75 s.
            for (int j = SymbolsCount - 1; j >= 0; --j)
            {
                var Icon = m_Symbols[(int)curIcon.x, j];
                if (Icon.GetSymbolType() != GetBonusIconType())
                {
                    totalEffectTime = totalEffectTime + BonusSetingIconTimeout;

                    StartCoroutine(DelayAction(totalEffectTime, () => { Icon.SetDefaultMode(); }));

                    StartCoroutine(DelayAction(totalEffectTime, () => { Icon.SetBonusAnimatorController(BonusAnimatorController); }));
                    StartCoroutine(DelayAction(totalEffectTime, () => { m_Audio.PlayOneShot(IconsSetBonus); }));
                }
            }
        }

        List<CWonLineRedLady> BonusLines = new List<CWonLineRedLady>();
        // The sum is cost(bonus reel count) × bet and is added once per active line; e.g. cost 3
        // at bet 2 on 10 lines adds 6 ten times, 60 in all.
        int BonusIconSum = bonusSymbols[0].GetCost(bonusIconCount) * GetBet();
        List<CSymbolRedLady> AllSpecialIcons = new List<CSymbolRedLady>();

        // НАЙТИ ИКОНКИ ДЛЯ ЭФФЕКТА
        for (int i = 0; i < m_ActivePayLinesCount; ++i)
        {
            Vector2[] cells = PayLinesConfig.GetLineCells(i);
            List<CSymbolRedLady> symbols = new List<CSymbolRedLady>();

            // A line's symbols are its cells on any bonus reel.
            for (int b = 0; b < bonusIconCoords.Count; ++b)
            {
                for (int j = 0; j < cells.Length; ++j)
                {
                    Vector2 bonusCoords = bonusIconCoords[b];
                    if (bonusCoords.x == cells[j].x)
                    {
                        var tempSymbol = m_Symbols[(int)cells[j].x, (int)cells[j].y];
                        symbols.Add(tempSymbol);
                        AllSpecialIcons.Add(tempSymbol);
                    }
                }
            }

            BonusLines.Add(new CWonLineRedLady(BonusIconSum, m_PayLines[i], bonusIconIndexes, symbols, 0.0f, EWonType.WT_BONUS, m_Audio, IconsWonBonus));
        }
        
        // ВКЛЮЧИТЬ ЭФФЕКТ ДЛЯ ИКОНОК
        for (int i = 0; i < AllSpecialIcons.Count; ++i)
        {
            CSymbolRedLady SpecialIcon = AllSpecialIcons[i];
            // All these icons light up one BonusPlayEffectTimeout after the last conversion.
            StartCoroutine(DelayAction(totalEffectTime + BonusPlayEffectTimeout, () => {
                SpecialIcon.ShowWonEffect(EWonType.WT_BONUS);
            }));
        }

        // ВКЛЮЧИТЬ ЭФФЕКТ ПО ЛИНИЯМ
        for (int j = 0; j < BonusLines.Count; ++j)
        {
            CWonLineRedLady Line = BonusLines[j];
            totalEffectTime += BonusPlayEffectTimeout;
            StartCoroutine(DelayAction(totalEffectTime, () =>
            {
                SetDarkColor();
            }));

            StartCoroutine(DelayAction(totalEffectTime, () =>
            {
                Line.ShowWonEffect(false);
                m_WinSum += BonusIconSum;
                WinText.text = m_WinSum.ToString();
                SetTournamentsWin(m_WinSum);
                m_BonusGame.SetWinText(m_WinSum);
            }));

            StartCoroutine(DelayAction(totalEffectTime + BonusPlayEffectTimeout, () =>
            {
                Line.HideWonEffect(false);
            }));
        }

        // The final cleanup runs one step after the last line, and that moment is the returned
        // time.
        totalEffectTime += BonusPlayEffectTimeout;

        // ВЫКЛЮЧИТЬ ЭФФЕКТЫ
        StartCoroutine(DelayAction(totalEffectTime, () =>
        {
            HideAllWonEffects();
        }));

        SavePlayerStates();

        return totalEffectTime;
    }

    /// <summary>
    /// Once the bonus effect ends, the bonus game finishes when no spins are left; otherwise the
    /// next spin starts.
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

    #region WaitForTakeWon
	/// <summary>
	/// Enables Take and Risk and stops any pending repeat before a new cycle starts, so only one
	/// blinking chain runs.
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
    /// Schedules four sprite steps over PlayWaitingEffectTime, at 0, 0.5, 1.0 and 1.5 s with 2 s;
    /// even steps light Take and dim Risk, odd steps do the reverse. It then reschedules itself and
    /// stops once m_IsWaitingEnabled is cleared.
    /// </summary>
    private void PlayWaitingEffect()
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }

        float effectTime = 0.0f;
        int max = 4;
        for (int i = 0; i<max; ++i)
        {
            effectTime = PlayWaitingEffectTime / max * i;
            bool IsTakeEnabled = ((i % 2) == 0);
            StartCoroutine(DelayAction(effectTime, () => { SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled); }));
        }
        m_Audio.PlayOneShot(WaitingTakeWon);

        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () =>{ PlayWaitingEffect(); }));
    }

    private void StopWaitingEfect()
    {
        // Sprites are reset before the flag is cleared, since SetTakeRiskButtonSprite ignores
        // calls without it; steps already scheduled then do nothing.
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }

        TakeButton.image.sprite = (_IsTakeEnabled) ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = (_IsRiskEnabled) ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }
    #endregion

    /// <summary>
    /// In a base game the bonus state goes to ObscuredPrefs and lines, bet, win and credits to
    /// UserManager; in a tournament only win and bonus state go to m_TournamentGame.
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
	/// Missing keys fall back to defaults, and the line count always comes from
	/// UserManager.MaxLines. A tournament starts with DefaultCredits, bet index 0 and the
	/// tournament's own bet, win and bonus state.
	/// </summary>
	private void LoadPlayerStates()
    {
		m_IsTournamentActive = ObscuredPrefs.GetBool ("IsTournamentActive");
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
			CCurrentTournamentData cd = UserManager.Instance.GetCurrentTournament();
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;
			m_TournamentBet = cd.m_Bet;
			m_WinSum = cd.m_WinSum;
			m_IsBonusGameActive = cd.m_IsBonusGameActive;
			m_BonusIconType = cd.m_BonusIconType;
			m_BonusSpinCount = cd.m_BonusSpinCount;

			m_TournamentGame.LoadPlayerStates(cd.m_ID, cd.m_Score, cd.m_SpinCount, cd.m_TimeLeft);
		}
    }

	/// <summary>
	/// Shows one video only after a bonus game has been played, and clears the mark first.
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
    /// Rejects clicks until ButtonDisabledTime has passed since the last accepted one; only an
    /// accepted click resets the timer, which Update counts up to the limit.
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

	#region Tournaments
	private void SetTournamentsWin(int _Win)
    {
		if (!m_IsTournamentActive)
        {
			return;
		}
		m_TournamentGame.SetWin (_Win);
	}

	private void AddTournamentsScore(int _Score)
    {
		if (!m_IsTournamentActive)
        {
			return;
		}
		m_TournamentGame.AddScore (_Score);
	}

	/// <summary>
	/// Ends the game only when a tournament is active, no bonus game is running and the tournament
	/// can't go on; auto play stops with it.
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
        // Waits while won lines remain to show, symbols are still spinning or a bonus game runs;
        // the result handlers check the tournament again later.
        if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
        {
            return;
        }

        CheckTournamentsGame();
    }
	#endregion
}
