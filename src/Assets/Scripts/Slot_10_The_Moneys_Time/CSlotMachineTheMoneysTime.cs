/*
 * Runs one slot machine scene. It loads saved or tournament state, builds a base and a bonus reel
 * set plus the pay lines, and starts spins. It collects each symbol as its reel lands, and once
 * every symbol has stopped it scores the active lines and the scatters. Winning lines are then
 * shown one after another, timed from Update. When the display ends, a scatter win opens or
 * extends the bonus game; otherwise auto-spin takes the win and spins again, or the player chooses
 * take or the double-or-nothing risk game. Credits, pending win, bet index, line count and bonus
 * counters live in shared fields and are saved after most changes.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Start fetches this AudioSource into m_Audio, which plays the reel, win and take sounds.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineTheMoneysTime : CSlotMachineBase {

  /// <summary>
  /// LeftToRight scans each pay line from its first cell; any other value scans from the last cell
  /// and also reverses the order in which StartSpin staggers the reels.
  /// </summary>
  public ECheckPayLinesType CheckType = ECheckPayLinesType.LeftToRight;

  public int DefaultBetIndex = 0;
  public int DefaultCredits = 1000;

  /// <summary>
  /// InitReels reads the first ReelsCount entries of each array, so both must hold at least that
  /// many reels.
  /// </summary>
  public CReelTheMoneysTime[] BaseReel;
  public CReelTheMoneysTime[] BonusReel;

  /// <summary>
  /// Points at either m_Reels_Base or m_Reels_Bonus, as chosen by SetCurrentReel; spin starts,
  /// stops and scatter extensions all go through it.
  /// </summary>
  private CReelTheMoneysTime[] m_Reels;
  private CReelTheMoneysTime[] m_Reels_Base;
  private CReelTheMoneysTime[] m_Reels_Bonus;

  public CPayLine PayLineBase;
  public CPayLineConfig PayLinesConfig;

  private CPayLine[] m_PayLines;
  /// <summary>
  /// Grid indexed [reel, row], filled by OnSymbolFinished as symbols land; pay line cells address
  /// it with x as reel and y as row.
  /// </summary>
  private CSymbolTheMoneysTime[,] m_Symbols;
  /// <summary>
  /// Sum of the counts returned by each reel's StartSpin, decremented once per OnSymbolStopped;
  /// scoring starts when it reaches zero, and UpdateBetLineControls treats a positive value as a
  /// spin in progress.
  /// </summary>
  private int m_SpinedSymbolsCount;
  /// <summary>
  /// Per-reel count of symbols that landed in a visible row this spin; a reel is finished when its
  /// count equals SymbolsCount.
  /// </summary>
  private int[] m_SpinedReels;

  public static Vector2 CellSize = new Vector2(1.4f, 1.29f);
	/// <summary>
	/// Number of label slots that one cell height is divided into for stacking pay line labels.
	/// </summary>
	public static int LabelOnSymbol = 5;
	/// <summary>
	/// Per-row counters of how many labels have asked for an offset, used to alternate them above
	/// and below the row centre.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;
  private int[] m_RightLabelPositionYOffsets;

  public float SpinSpeed = 0.5f;
  public float SpinTime = 2.0f;
	
  public float ScatterSpinSpeed = 0.7f;
  public float ScatterSpinTime = 1.5f;

  /// <summary>
  /// Start overwrites RandMin, RandMax and ChanceGetScatterInBonusGame with values from
  /// UserManager, so the inspector values only matter before that.
  /// </summary>
  public int RandMin = -5;
  public int RandMax = 5;
  /// <summary>
  /// Percentage chance, per reel and bonus spin, that the reel keeps its random offset; otherwise
  /// the offset is replaced by one without a scatter.
  /// </summary>
  public int ChanceGetScatterInBonusGame = 2;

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

  public int[] BetLineConfig;

  /// <summary>
  /// Reel i starts ReelDelayTime*i seconds after the first; with 0.4 the third reel (i = 2) waits
  /// 0.8 s.
  /// </summary>
  public float ReelDelayTime = 0.4f;
  private bool m_CanShowStopSpinButton = false;
  /// <summary>
  /// The stop button appears only after a manual base spin has run this long, counted in Update.
  /// </summary>
  public float ShowStopSpinButtonTimeOut = 1.6f;
  private float m_ShowStopSpinButtonTime = 0.0f;

	#region PRIVATE_MEMBERS:
	/// <summary>
	/// ObscuredInt from the anti-cheat library keeps the value encoded in memory while converting
	/// implicitly to and from int.
	/// </summary>
	private ObscuredInt m_Credits = 0;
	private ObscuredInt m_BetLineIndex = 0;
  private ObscuredInt m_ActivePayLinesCount = 0;
  /// <summary>
  /// Winnings not yet added to credits; StartSpin does not reset it, so it keeps growing across
  /// bonus spins until taken or lost, and it is saved so Init can credit it after a restart.
  /// </summary>
  private ObscuredInt m_WinSum = 0;

  /// <summary>
  /// Lines found by the last CheckPayLines; m_WonLinesIndex points at the one being displayed.
  /// </summary>
  private List<CWonLineTheMoneysTime> m_WonLines;
  private int m_WonLinesIndex = 0;
  private bool m_IsWonEffectEnabled = false;
  /// <summary>
  /// On the first display pass each line uses its own show time; on later passes every line uses
  /// WonEffectShowSecondTime.
  /// </summary>
  private bool m_IsWonEffectShowFirstTime = true;

  /// <summary>
  /// IsButtonClickEnabled rejects clicks until this reaches ButtonDisabledTime since the last
  /// accepted click.
  /// </summary>
  private float m_ButtonDisabledTimeout = 0;

  private float ButtonDisabledTime = 0.3f;

  /// <summary>
  /// Time the current won line has been shown; Update compares it with m_EffectTimeout.
  /// </summary>
  private float m_WonEffectTime = 0.0f;
  // Перерыв между покзом выигрышных линий.    
  private float WonEffectShowSecondTime = 1.0f;
  // Время отображения выигрышной линии со всеми символами.    
  private float WonEffectTime = 2.0f;
  /// <summary>
  /// Used for lines with ExtraWonEffectIconCount or more cells.
  /// </summary>
  private float ExtraWonEffectTime = 4.0f;
  // Время отображения выигрышной линии со скатерами.        
  private float ScatterEffectTime = 6.0f;
  /// <summary>
  /// A run of up to 2 cells gets the short clip, 3 to 4 the middle clip, and 5 or more the long
  /// clip with the extra effect.
  /// </summary>
  private int ShortWonEffectIconCount = 2;
  private int ExtraWonEffectIconCount = 5;

  private float m_EffectTimeout = 0;

  private bool m_IsAutoSpin = false;
  private ObscuredBool m_IsBonusGameActive = false;
  /// <summary>
  /// Set when a bonus game ends; TryShowVideoAds consumes it to show a single video ad and clears
  /// it, and StartSpin clears it on a paid spin.
  /// </summary>
  private bool m_WasBonusGamePlaing = false;
  private bool m_IsRiskGameActive = false;

  public CBonusGameTheMoneysTime m_BonusGame;
  public CRiskGameTheMoneysTime m_RiskGame;

  /// <summary>
  /// Scatters landed in visible rows this spin, counted live in OnSymbolFinished to choose the
  /// scatter sound and decide on extending the reels.
  /// </summary>
  private int m_ScatterCount = 0;
  /// <summary>
  /// Lets the scatter extension happen once per spin; cleared when the extension starts or by
  /// StopSpin.
  /// </summary>
  private bool m_CanContinueSpin = false;

	public AudioClip ReelSpin;
  public AudioClip ReelSpinBonus;
	public AudioClip ReelStop;
  public AudioClip AutoStart;  // кнопка автовращения
  public AudioClip AutoStop; // кнопка остановки автовращения
  public AudioClip BackClose; // кнопка выхода в лобби
  public AudioClip Bet; // кнопка размер ставки
  public AudioClip InfoClose; // кнопка информации - выход, и кнопка Game Over
  public AudioClip InfoNext; // кнопка продолжить
  public AudioClip Lines;  // количество линий
  public AudioClip TakeWon; // кнопка забрать выигрыш
  public AudioClip WaitingTakeWon;

  public GameObject ButtonsAudio;
  [HideInInspector]
  public AudioSource m_ButtonsAudio;

  /// <summary>
  /// Indexed by m_ScatterCount-1, so it needs a clip for each scatter count that can be reached.
  /// </summary>
  public List<AudioClip> Scatters;

  /// <summary>
  /// Indexed by the winning symbol's type value, with index 11 used for wins paid at the wild-only
  /// rate.
  /// </summary>
  public List<AudioClip> IconsWonShort;
  public List<AudioClip> IconsWonMiddle;
  public List<AudioClip> IconsWonLong;
  public AudioClip IconsWonScatter;
  public AudioClip IconsWonScatterLong;

  public AudioClip RiskWon;
  public AudioClip RiskLost;

	private AudioSource m_Audio;
  /// <summary>
  /// Length of one Take/Risk blink cycle; PlayWaitingEffect splits it into four steps.
  /// </summary>
  private float PlayWaitingEffectTime = 2.0f;

  private bool m_IsWaitingEnabled = false;
  private Coroutine m_WaitingCoroutine;
  /// <summary>
  /// Stored as an int so it can be obscured; the getter and setter cast to and from the enum.
  /// </summary>
  private ObscuredInt m_BonusIconType = (int)ESymbolTypeTheMoneysTime.ST_INVALID;
  /// <summary>
  /// Bonus spins left; StartSpin decrements it before each bonus spin and saves it.
  /// </summary>
  private ObscuredInt m_BonusSpinCount = 0;

  /// <summary>
  /// Spins granted per scatter trigger; a retrigger during a bonus adds this many to the spins
  /// left.
  /// </summary>
  public int BonusSpinCount = 10;
  public float BonusSetingIconTimeout = 0.25f;
  public float BonusPlayEffectTimeout = 0.3f;

  public GameObject BonusBackgroundGroup;
  private AudioSource m_BonusBackAudio;

  public float AutoSpinTimeout = 0.5f;

  public float ExitTimeout = 1.0f;

  public CAdsSystem m_AdsSystem;

  public GameObject DebugPanel;

  /// <summary>
  /// Only ET_Grayscale lets SetGreyscaleIconMode and SetDarkColor change symbol colours.
  /// </summary>
  private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

  public ObscuredBool m_IsTournamentActive = false;
  public CTournamentGame m_TournamentGame;
  /// <summary>
  /// Replaces every BetLineConfig value in tournament mode; LoadPlayerStates sets it from the
  /// tournament data.
  /// </summary>
  private int m_TournamentBet = 10;
  #endregion

  #region UNITY_MONOBEHAVIOUR_METHODS:
  /// <summary>
  /// Start is called before the first frame update.
  /// </summary>
  private void Start()
  {
    if(m_AdsSystem!=null)
    {
      m_AdsSystem.ShowBanners();
    }
    // Keeps the device screen from dimming or locking during play.
    Screen.sleepTimeout = SleepTimeout.NeverSleep;
    // Vsync is turned off so the low 10 fps target applies while loading; Init turns vsync back on
    // and raises the rate at its end.
    QualitySettings.vSyncCount = 0;
    Application.targetFrameRate = 10;

    // All four cameras get the same aspect ratio from the base class.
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

    // The crypto key must be set before LoadPlayerStates reads ObscuredPrefs, or the stored values
    // cannot be read back.
    ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
    LoadPlayerStates();
    // Init relies on the bonus flag, bonus spin count and win sum that LoadPlayerStates just
    // restored.
    Init();
  }    

  /// <summary>
  /// Initialization.
  /// </summary>
  private void Init() {
    // Pay lines are created first because UpdateBetLineControls and HideAllWonEffects iterate
    // m_PayLines.
    InitPayLines();

    // InitReels ends by choosing the active reel set from the restored bonus flag.
    InitReels();
    InitSymbols();

    m_BonusGame.Init(this);
    m_RiskGame.Init(this);
    m_TournamentGame.Init(this);

    m_MenuInfo.Init(this);


    SetBaseGameControlsVisible(!m_IsTournamentActive);
    // Resumes an interrupted bonus: with spins left, the bonus panel is restored and a spin starts
    // at once; with none, the flag is dropped and the base reels are shown again.
    if(m_IsBonusGameActive)
    {      
      if(m_BonusSpinCount > 0)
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

    if(m_IsTournamentActive)
    {
      m_TournamentGame.StartGame();
    }

    // A win left pending outside a bonus is credited on load; for example, credits 900 and a saved
    // win of 50 give 950 credits and a win of 0.
    if(!m_IsBonusGameActive&&m_WinSum>0)
    {
      m_Credits += m_WinSum;
      AddTournamentsScore(m_WinSum);
      m_WinSum = 0;
    }

    WinText.text = m_WinSum.ToString();
    CreditsText.text = m_Credits.ToString();
    BetText.text = (GetBet()*m_ActivePayLinesCount).ToString();
    BetLineText.text = GetBet().ToString();
    UpdateBetLineControls();    

    // Created after the possible resumed StartSpin above; HideAllWonEffects checks this list for
    // null so that early call works.
    m_WonLines = new List<CWonLineTheMoneysTime>();
    m_IsAutoSpin = false;
    m_ScatterCount = 0;

    // Loading is done, so vsync and a 40 fps target are restored.
    QualitySettings.vSyncCount = 1;
    Application.targetFrameRate = 40;
  }

  /// <summary>
  /// Update is called every frame, if the MonoBehaviour is enabled.
  /// </summary>
  private void Update() {
    // Counts up only until the debounce time is passed; IsButtonClickEnabled resets it to zero on
    // each accepted click.
    if (m_ButtonDisabledTimeout < ButtonDisabledTime) { 
      m_ButtonDisabledTimeout+=Time.deltaTime;
    }

    // Show Stop Spin Button Timeout
    if(m_CanShowStopSpinButton)
    {
      m_ShowStopSpinButtonTime += Time.deltaTime;
      if(m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
      {
        StopSpinButton.gameObject.SetActive(true);
        m_ShowStopSpinButtonTime = 0;
        m_CanShowStopSpinButton = false;
      }
    }

    // While lines are displayed, the current line is hidden once its timeout passes, and
    // HideWonEffect moves on to the next one.
    if(!m_IsWonEffectEnabled) return;
    m_WonEffectTime+=Time.deltaTime;
    if (m_WonEffectTime > m_EffectTimeout) {
      HideWonEffect();
    }
  }
  #endregion

  #region UNITY_MONOBEHAVIOUR_METHODS:
  /// <summary>
  /// Starts the spin.
  /// </summary>
  public void StartSpin() {
    // Per-spin state is reset before any reel moves, so the landing callbacks start counting from
    // zero.
    m_ScatterCount = 0;
    m_CanContinueSpin = true;
    m_IsWonEffectEnabled = false;
    m_WonLinesIndex = 0;
    HideAllWonEffects();

    // Bonus spins cost nothing and use up a counted spin; tournament spins are handled by the
    // tournament game; otherwise bet times lines is deducted, e.g. bet 5 on 9 lines costs 45
    // credits.
    if(m_IsBonusGameActive)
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
      m_Credits-=GetBet()*m_ActivePayLinesCount;
      CreditsText.text = m_Credits.ToString();
      m_WasBonusGamePlaing = false;
    }
    SpinButton.interactable = false;
    // The stop button, after its timeout, and the auto button are offered only on manual base
    // spins.
    if(!m_IsAutoSpin && !m_IsBonusGameActive)
    {
      m_CanShowStopSpinButton = true;
      m_ShowStopSpinButtonTime = 0;
      AutoButton.gameObject.SetActive(true);
    }      

    m_SpinedSymbolsCount = 0;
    
    int Length = m_Reels.Length;
    for(int i=0; i<Length; i++)
    {
      int ReelIndex;
      // In right-to-left mode i = 0 is the last reel, so the ReelDelayTime*i stagger runs from
      // right to left.
      if (CheckType == ECheckPayLinesType.LeftToRight)
        ReelIndex = i;
      else
        ReelIndex = Length-1-i;                  

      // The int overload of Random.Range excludes the maximum, so with -5 and 5 the offset is -5
      // to 4.
      int SpinOffset = UnityEngine.Random.Range(RandMin, RandMax);
      // With a chance of 2, draws 2 to 99 (98 of 100) replace the offset with one that lands no
      // scatter on this reel.
      if(m_IsBonusGameActive && UnityEngine.Random.Range(0,100) >= ChanceGetScatterInBonusGame)
      {
        SpinOffset = m_Reels[ReelIndex].GetSpinOffsetWithoutScatter(SpinOffset);
      }

      // The reel returns how many symbols will report stopping, and their sum is what
      // OnSymbolStopped counts down.
      m_SpinedSymbolsCount += m_Reels[ReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime*i, SpinOffset);
      m_SpinedReels[i] = 0;
    }
    UpdateBetLineControls();
    // Saving here stores the reduced credits or bonus spin count, so a restart does not replay
    // this spin for free.
    SavePlayerStates();

    if(!m_IsBonusGameActive)
    {
      m_Audio.PlayOneShot(ReelSpin);
    }    
  }

  /// <summary>
  /// Stops the spin.
  /// </summary>
  public void StopSpin()
  {
    // Reels still land through OnSymbolFinished and OnSymbolStopped, so scoring follows as usual;
    // clearing m_CanContinueSpin blocks the scatter extension.
    m_Audio.Stop();
    StopSpinButton.gameObject.SetActive(false);
    m_CanShowStopSpinButton = false;
    m_CanContinueSpin = false;
    foreach(var Reel in m_Reels)
    {
      Reel.StopSpin();
    }
  }

  /// <summary>
  /// Gets the spin speed.
  /// </summary>
  /// <returns>The spin speed.</returns>
  public float GetSpinSpeed() {
    return SpinSpeed;
  }

  /// <summary>
  /// Gets the size of the cell.
  /// </summary>
  /// <returns>The cell size.</returns>
  public Vector2 GetCellSize() {
    return CellSize;
  }

  /// <summary>
  /// Gets the reels count.
  /// </summary>
  /// <returns>The reels count.</returns>
  public int GetReelsCount() {
    return ReelsCount;
  }

  /// <summary>
  /// Gets the sum.
  /// </summary>
  /// <returns>The sum.</returns>
  public int GetWinSum()
  {
    return m_WinSum;
  }

  /// <summary>
  /// Gets the bet.
  /// </summary>
  /// <returns>The bet.</returns>
  public int GetBet()
  {
    return GetBetByIndex(m_BetLineIndex);
  }

  /// <summary>
  /// In tournament mode the index is ignored and the fixed tournament bet is returned.
  /// </summary>
  public int GetBetByIndex(int BetIndex)
  {
    if(!m_IsTournamentActive)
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

  public void SetBonusIconType(ESymbolTypeTheMoneysTime _BonusType)
  {
    m_BonusIconType = (int)_BonusType;
  }

  public ESymbolTypeTheMoneysTime GetBonusIconType()
  {
    return (ESymbolTypeTheMoneysTime)(int)m_BonusIconType;
  }

  public int GetBonusSpinCount()
  {
    return m_BonusSpinCount;
  }

  /// <summary>
  /// Both reel sets are built up front, each reel told its own index, parented to this machine and
  /// moved by a random offset; switching between the sets later only changes which symbols are
  /// visible.
  /// </summary>
  private void InitReels() {
    int ReelsCount = CSlotMachineBase.ReelsCount;
    m_Reels_Base = new CReelTheMoneysTime[ReelsCount];
    m_Reels_Bonus = new CReelTheMoneysTime[ReelsCount];
    m_SpinedReels = new int[ReelsCount];
    for (int i = 0; i < ReelsCount; i++) {
      CReelTheMoneysTime Reel = BaseReel[i];
      Reel.Init(this, i);
      Reel.GetComponent<Transform>().SetParent(GetComponent<Transform>());
      
      Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
      m_Reels_Base[i] = Reel;
    }
    for (int i = 0; i < ReelsCount; i++) {
      CReelTheMoneysTime Reel = BonusReel[i];
      Reel.Init(this, i);
      Reel.GetComponent<Transform>().SetParent(GetComponent<Transform>());
      
      Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
      m_Reels_Bonus[i] = Reel;
    }

    SetCurrentReel(m_IsBonusGameActive);
  }

  /// <summary>
  /// Besides choosing m_Reels, hides every symbol object of the other set, so only one set is ever
  /// drawn.
  /// </summary>
  public void SetCurrentReel(bool IsBonusGameActive)
  {
    if(!IsBonusGameActive)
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
  private void SetVisibleStatusReel(CReelTheMoneysTime[] ReelList, bool IsVisible)
  {
    foreach(var Reel in ReelList)
    {
      foreach(var Symbol in Reel.m_Symbols)
      {
        Symbol.gameObject.SetActive(IsVisible);
      }
    }
  }

  private void InitPayLines() {
    // Label offset counters start at zero for each row; GetLeft/RightLabelPositionYOffset advance
    // them.
    m_LeftLabelPositionYOffsets = new int[SymbolsCount];
    m_RightLabelPositionYOffsets = new int[SymbolsCount];
    for(int i=0; i<SymbolsCount; i++)
    {
      m_LeftLabelPositionYOffsets[i]=0;
      m_RightLabelPositionYOffsets[i]=0;
    }

    // One CPayLine is created per configured line; line i counts as active when i is below
    // m_ActivePayLinesCount.
    int PayLinesCount = PayLinesConfig.GetLinesCount();
    m_PayLines = new CPayLine[PayLinesCount];
    for (int i = 0; i < PayLinesCount; i++) {
      CPayLine PayLine = Instantiate(PayLineBase);
      PayLine.Init(this, i, PayLinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false,
                    PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
      PayLine.GetComponent<Transform>().SetParent(GetComponent<Transform>());
      m_PayLines[i] = PayLine;
    }
  }

  /// <summary>
  /// Builds a line through the given scatter cells, in the scatter colour with index and count 0;
  /// CheckPayLines makes a new one for each scatter win.
  /// </summary>
  private CPayLine CreateScatterLine(List<Vector2> _Cells) {
      CPayLine PayLine = Instantiate(PayLineBase);
      PayLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, 
                    PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
      PayLine.GetComponent<Transform>().SetParent(GetComponent<Transform>());
      return PayLine;
  }  

  private void InitSymbols() {
    // The grid stays empty until reels land, which is why HideAllWonEffects and
    // SetGreyscaleIconMode skip null entries.
    m_Symbols = new CSymbolTheMoneysTime[ReelsCount, SymbolsCount];

  }

  /// <summary>
  /// Raises the symbol finished event.
  /// </summary>
  /// <param name="_ReelIndex">Reel index.</param>
  /// <param name="_SymbolIndex">Symbol index.</param>
  /// <param name="_Symbol">Symbol.</param>
  public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolTheMoneysTime _Symbol) {
    // Symbol indices outside 0..SymbolsCount-1 are not on screen and are ignored entirely.
    if (_SymbolIndex >= 0 && _SymbolIndex < CSlotMachineBase.SymbolsCount) {      
      m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;

      m_SpinedReels[_ReelIndex]++;

      if(_Symbol.GetSymbolType() == ESymbolTypeTheMoneysTime.ST_SCATTER)
      {
        m_ScatterCount++;
      }

      int ReelsCount = m_Reels.Length;

      if(m_SpinedReels[_ReelIndex] == SymbolsCount) {
        // Проверка на Scatter icons, и воспроизведение звука
        bool IsScatterReel = false;
        for(int SymbolIndex=0; SymbolIndex<CSlotMachineBase.SymbolsCount; SymbolIndex++)
        {
          if(m_Symbols[_ReelIndex, SymbolIndex].GetSymbolType() == ESymbolTypeTheMoneysTime.ST_SCATTER)
          {
            IsScatterReel = true;
            break;
          }
        }

        // True when this reel holds a scatter and the scatters so far plus the reels still to land
        // could still make 3. With five reels and one scatter, reel 2 gives 1+5-2-1 = 3, so
        // Scatters[0] plays; reel 3 gives 2, so the plain stop sound plays.
        bool IsCanGetScatter = IsScatterReel && !(m_ScatterCount+ReelsCount-_ReelIndex-1 < 3);
        AudioClip Clip = IsCanGetScatter ? Scatters[m_ScatterCount-1] : ReelStop;
        m_Audio.PlayOneShot(Clip);

        // Если следующих 2 реель то добавляем Scatter по 3 рила
        if(m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < ReelsCount-1)
        {          
          StartCoroutine(DelayAction(
            Clip.length,
              () => {
                m_Audio.Stop();
                m_Audio.PlayOneShot(ReelSpinBonus);
            }));

          float SpinTimeout = ScatterSpinTime;
          for(int i=_ReelIndex; i<ReelsCount-1; i++)
          {
              m_Reels[i+1].СontinueSpin(SpinTimeout, ScatterSpinSpeed);
              SpinTimeout += ScatterSpinTime/2;
          }
          m_CanContinueSpin = false;          
        }
      }
    }
  }

  /// <summary>
  /// Raises the symbol stopped event.
  /// </summary>
  /// <param name="_ReelIndex">Reel index.</param>
  /// <param name="_SymbolIndex">Symbol index.</param>
  /// <param name="_Symbol">Symbol.</param>
  public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolTheMoneysTime _Symbol) {
    // Scoring waits until every symbol counted at spin start has stopped.
    m_SpinedSymbolsCount--;
    if(m_SpinedSymbolsCount>0) return;

    m_Audio.Stop();

    // Waiting for the stop clip's length lets the last stop sound finish before the win sounds
    // start.
    StartCoroutine(DelayAction(
      ReelStop.length,
      () => {
        CheckPayLines();
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
    }));
  }

  /// <summary>
  /// Called when the bonus panel closes; a finished bonus leaves its win pending for take or risk,
  /// otherwise the next bonus spin starts.
  /// </summary>
  public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
  {
    bool WasBonusGamePlaing = _IsBonusGameActive;
    m_IsBonusGameActive = !_IsBonusGameFinished;
    SavePlayerStates();

    m_IsWonEffectEnabled = false;
    m_WonLinesIndex = 0;
    HideAllWonEffects();
    m_IsAutoSpin = false;

    if(_IsBonusGameFinished)
    {      
      m_WasBonusGamePlaing = true;
      SetBonusIconType(ESymbolTypeTheMoneysTime.ST_INVALID);
      PlayWaitingTakeWon();      
    }
    else
    {
      // When the bonus was already active before this panel, the spin waits for
      // CheckBonusGameIcon's delay, which is zero.
      if(WasBonusGamePlaing)
      {
        float DeltaTime = CheckBonusGameIcon();
        StartCoroutine(DelayAction(
          DeltaTime,
          () => {
            StartSpin();
        }));
      }
      else
      {
        StartSpin();
      }
    }
  }

  /// <summary>
  /// Take and Risk stay locked while a card is resolved, until OnRiskGameFinished.
  /// </summary>
  public void OnRiskGameCardSelected()
  {
    TakeButton.interactable = false;
    RiskButton.interactable = false;
  }

  public void OnRiskGameFinished(ERiskResult _Result)
  {
    RiskButton.interactable = true;

    // A loss zeroes the pending win and leaves only the close button; a win doubles it, e.g. 40
    // becomes 80; a dead heat re-enables Take and keeps the win unchanged.
    if(_Result == ERiskResult.RR_Lost)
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

      if(_Result == ERiskResult.RR_DeadHeat) { return; }

      m_WinSum = 2*m_WinSum;      
      WinText.text = m_WinSum.ToString();
      SetTournamentsWin(m_WinSum);
      SavePlayerStates();
      m_Audio.PlayOneShot(RiskWon);
    }    
  }

  /// <summary>
  /// After the risk panel closes, the credit check may lower the bet or lines, or end the game.
  /// </summary>
  public void OnRiskGameHided()
  {
    CheckCredits();
    CheckTournamentsGame();
  }
  #endregion

  #region UNITY_MONOBEHAVIOUR_METHODS:
  /// <summary>
  /// Exit to the lobby.
  /// </summary>
  public override void ExitToLobby() {
    // The scene change waits ExitTimeout so the click sound can play, and banners are shut down
    // before leaving.
    m_ButtonsAudio.PlayOneShot(BackClose);

    StartCoroutine(DelayAction(
      ExitTimeout,
      () => {
        if(m_AdsSystem!=null)
        {
          m_AdsSystem.Shutdown();
        }
        SceneManager.LoadScene("Lobby");
    }));
  }

  public override void ExitToFreeCredits()
  {
    m_ButtonsAudio.PlayOneShot(BackClose);

    StartCoroutine(DelayAction(
      ExitTimeout,
      () => {
        if(m_AdsSystem!=null)
        {
          m_AdsSystem.Shutdown();
        }
        UserManager.Instance.SetPreviorsScene("Slot1");
        SceneManager.LoadScene("FreeCredits");
    }));
  }

  public override void ExitToTournaments()
  {
    m_ButtonsAudio.PlayOneShot(BackClose);

    StartCoroutine(DelayAction(
      ExitTimeout,
      () => {
        if(m_AdsSystem!=null)
        {
          m_AdsSystem.Shutdown();
        }
        SceneManager.LoadScene("TournamentsMenu");
    }));
  }

  /// <summary>
  /// Range checks and click debounce are handled in SetActivePayLinesCount and SetBetLineIndex.
  /// </summary>
  public void IncActivePayLines()
  {
    SetActivePayLinesCount(m_ActivePayLinesCount+1);
  }

  public void DecActivePayLines()
  {
    SetActivePayLinesCount(m_ActivePayLinesCount-1);
  }

  public void IncBetLine()
  {
    SetBetLineIndex(m_BetLineIndex+1);
  }

  public void DecBetLine()
  {
    SetBetLineIndex(m_BetLineIndex-1);
  }

  /// <summary>
  /// Forces a one-spin bonus; the panel is shown with the previous bonus flag before the flag is
  /// set, the same order HideWonEffect uses on a scatter trigger.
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

  #region UIElemenets Functions

  /// <summary>
  /// The won-line display is stopped before the info menu opens; the pay table refresh must follow
  /// ShowInfoMenu because TryUpdateMenuInfo only acts on an active menu.
  /// </summary>
  public void OnInfoButtonClick()
  {
    if(!IsButtonClickEnabled()) { return; }

    m_IsWonEffectEnabled = false;
    m_WonLinesIndex = 0;
    HideAllWonEffects();
    m_MenuInfo.ShowInfoMenu();
    TryUpdateMenuInfo();

    m_ButtonsAudio.PlayOneShot(InfoClose);
  }

  /// <summary>
  /// Only switches the mode; the spin in progress continues, and later spins are started from
  /// CheckPayLines or HideWonEffect.
  /// </summary>
  public void OnAutoButtonClick()
  {
    if(!IsButtonClickEnabled()) { return; }
    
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
    if(!IsButtonClickEnabled()) { return; }

    m_IsAutoSpin = false;    
    // If lines are still on display, the auto path would have taken the win, so Take and Risk are
    // offered instead.
    if(m_IsWonEffectEnabled)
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
    if(!IsButtonClickEnabled()) { return; }

    // A take during the risk game first closes the risk panel, then credits whatever win remains.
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
  #endregion

  /// <summary>
  /// Take win.
  /// </summary>
  private void TakeWin() {
    m_IsWonEffectEnabled = false;
    m_WonLinesIndex = 0;
    HideAllWonEffects();

    // The win is always added, but the sound, score, reset and save happen only when the win is
    // positive and credits stay positive; CheckCredits then runs either way.
    m_Credits+=m_WinSum;
    if(m_WinSum > 0 && m_Credits > 0) {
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
  /// Check credits.
  /// </summary>
  private bool CheckCredits() {
    // Tournament play has no credit limit. Otherwise the bet index is first lowered to the highest
    // one affordable with the current lines (index 0 is always accepted), then lines are lowered
    // to the highest count affordable with that bet; if none is, the game ends.
    if(m_IsTournamentActive) { return true; }

    bool CreditsEnoughe = false;
    // The pending win counts as credit. With 30 credits, bets {1,2,5,10}, index 3 and 9 lines: 90
    // and 45 are too much, 18 fits, so the bet becomes 2 and all 9 lines stay.
    int ActualCredit = m_Credits + m_WinSum;
    for(int i=m_BetLineIndex; i>=0; i--)
    {
      if(GetBetByIndex(i)*m_ActivePayLinesCount <= ActualCredit || i == 0) 
      {
        m_BetLineIndex = i;
        break;
      }
    }

    for(int i=m_ActivePayLinesCount; i>=1; i--)
    {
      if(GetBet()*i <= ActualCredit)
      {        
        m_ActivePayLinesCount = i;
        CreditsEnoughe = true;
        break;
      }
    }

    UpdateBetLineControls();
    
    if(!CreditsEnoughe) {
      GameOver();
      return false;
    }
    return true;
  }

  /// <summary>
  /// Games over.
  /// </summary>
  public void GameOver() {
    // Every game control is disabled; the menu shown depends on whether this was tournament play.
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

    if(!m_IsTournamentActive)
    {
      m_MenuInfo.ShowGameOverMenu();
    }
    else
    {
      m_TournamentGame.GameOver();
      m_MenuInfo.ShowTournamentOverMenu(m_TournamentGame.GetScore());
    }
  }

  private void SetActivePayLinesCount(int _Count) {
    if(!IsButtonClickEnabled()) { return; }

    // Accepts counts from 1 to the number of pay lines; the old lines are hidden before the first
    // _Count lines are shown.
    if(_Count<1 || _Count>m_PayLines.Length) return;
    m_IsWonEffectEnabled = false;
    m_WonLinesIndex = 0;
    HideAllWonEffects();

    for(int i=0; i<m_ActivePayLinesCount; i++)
    {
      m_PayLines[i].HideLine();
    }

    m_ActivePayLinesCount = _Count;
    for(int i=0; i<m_ActivePayLinesCount; i++)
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
    if(!IsButtonClickEnabled()) { return; }
    // Accepts indices inside BetLineConfig only.
    if(_Index < 0 || _Index >= BetLineConfig.Length) return;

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
    BetText.text = (GetBet()*m_ActivePayLinesCount).ToString();
    LinesText.text = m_ActivePayLinesCount.ToString();
    BetLineText.text = GetBet().ToString();    
    
    // Plus buttons need room to grow and enough credits for the larger bet; the pending win is not
    // counted here. With 40 credits, bet 5 and 8 lines, 5*9 = 45 disables plus-lines.
    bool PlusLineEnable = m_ActivePayLinesCount < m_PayLines.Length && !(GetBet()*(m_ActivePayLinesCount+1)>m_Credits);
    bool PlusBetEnable = m_BetLineIndex<BetLineConfig.Length-1 && !(GetBetByIndex(m_BetLineIndex+1)*m_ActivePayLinesCount>m_Credits);
    // Bet and line controls work only when idle: no auto, bonus, risk, spin, won-line display or
    // pending win.
    bool ButtonIsShown = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled
                        && !m_IsRiskGameActive && m_SpinedSymbolsCount<=0 && m_WinSum==0;
    IncLinesButton.interactable = ButtonIsShown && PlusLineEnable;
    IncBetLineButton.interactable = ButtonIsShown && PlusBetEnable;
    DecLinesButton.interactable = ButtonIsShown && m_ActivePayLinesCount>1;
    DecBetLineButton.interactable = ButtonIsShown && m_BetLineIndex>0;

    // Lines above the active count are hidden here in case they were left visible.
    for(int i=m_ActivePayLinesCount; i<m_PayLines.Length; i++)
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

    // When the base controls are hidden, as in tournament play, all pay lines are hidden too.
    if(!_IsVisible)
    {
      for(int i=0; i<m_PayLines.Length; i++)
      {
        m_PayLines[i].HideLine();
      }
    }
  }
  #endregion

  #region HELPER_METHODS:

  private void TryUpdateMenuInfo()
  {
    // The pay table only exists on screen while the info menu is active.
    if(!m_MenuInfo.isActiveAndEnabled) return;

    m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
  }

  /// <summary>
  /// Converts coord to position.
  /// </summary>
  /// <returns>The to position.</returns>
  /// <param name="_Coord">Coord.</param>
  public override Vector2 CoordToPos(Vector2 _Coord) {
      // Integer halves of the reel and row counts put the grid around the origin; with five reels
      // and three rows, cell (0,0) maps to (-2.8, -1.29).
      Vector2 Pos = new Vector2((_Coord.x - CSlotMachineBase.ReelsCount / 2)*CellSize.x, 
                              (_Coord.y - CSlotMachineBase.SymbolsCount / 2)*CellSize.y);
      return Pos;
  }

	/// <summary>
	/// Returns the left label position y offset.
	/// </summary>
	/// <returns>The left label position y offset.</returns>
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex) {
		// Each call uses and advances the row's counter. The index sequence 0,1,2,3,4 becomes
		// 0,-2,2,-4,4, and after integer halving gives offsets 0, -1, +1, -2, +2 times ldY, with
		// ldY = 1.29/5 = 0.258.
		float ldY = CellSize.y/LabelOnSymbol;
		int Index = m_LeftLabelPositionYOffsets[_SymbolIndex];
		
		m_LeftLabelPositionYOffsets[_SymbolIndex]++;
    if(Index % 2 != 0)
			Index = -Index-1;
		return (Index/2)*ldY;
	}

	/// <summary>
	/// Returns the right label position y offset.
	/// </summary>
	/// <returns>The right label position y offset.</returns>
	public override float GetRightLabelPositionYOffset(int _SymbolIndex) {
		// Same alternating sequence as the left side, with a separate counter per row.
		float ldY = CellSize.y / LabelOnSymbol;
		int Index = m_RightLabelPositionYOffsets[_SymbolIndex];

		m_RightLabelPositionYOffsets[_SymbolIndex]++;
    if(Index % 2 != 0)
			Index = Index*-1-1;
		return (Index/2)*ldY;
	}

  private void CheckPayLines() {
    // Every line and scatter payout is tripled during bonus spins.
    int BonusMul = IsBonusGameActive() ? 3 : 1;
    m_WonLinesIndex = 0;
    m_IsWonEffectEnabled = false;
    m_WonLines.Clear();

    for(int PayLinesIndex=0; PayLinesIndex<m_ActivePayLinesCount; PayLinesIndex++) 
    {      
        List<int> SymbolIndex = new List<int>();
        List<CSymbolTheMoneysTime> Symbols = new List<CSymbolTheMoneysTime>();
        List<int> SymbolIndexWild = new List<int>();
        List<CSymbolTheMoneysTime> SymbolsWild = new List<CSymbolTheMoneysTime>();

        Vector2[] Cells = PayLinesConfig.GetLineCells(PayLinesIndex);
        int Start = CheckType == ECheckPayLinesType.LeftToRight ? 0 : Cells.Length-1; 
        bool WildSymbolsUsed = false;

        CSymbolTheMoneysTime DefSymbol = m_Symbols[(int)Cells[Start].x, (int)Cells[Start].y];
        ESymbolTypeTheMoneysTime DefSymbolType = DefSymbol.GetSymbolType();
        // A leading wild stores -1 instead of its own type, so the type of the run is set by the
        // first non-wild symbol that follows.
        ESymbolTypeTheMoneysTime SymbolType = (ESymbolTypeTheMoneysTime)(DefSymbolType == ESymbolTypeTheMoneysTime.ST_WILD ? -1 : (int)DefSymbolType);        
        SymbolIndex.Add(Start);
        Symbols.Add(DefSymbol);
        if(DefSymbolType == ESymbolTypeTheMoneysTime.ST_WILD)
        {
          SymbolIndexWild.Add(Start);
          SymbolsWild.Add(DefSymbol);
          WildSymbolsUsed = true;
        }
        for(int i=1; i<Cells.Length; i++) {
          int Index = CheckType == ECheckPayLinesType.LeftToRight ? i : Start-i;
          CSymbolTheMoneysTime Symbol = m_Symbols[(int)Cells[Index].x, (int)Cells[Index].y];
          ESymbolTypeTheMoneysTime CurSymbolType = Symbol.GetSymbolType();

          // Any scatter ends a line run, and a scatter in the first cell stops the run after one
          // cell.
          if(CurSymbolType == ESymbolTypeTheMoneysTime.ST_SCATTER || SymbolType == ESymbolTypeTheMoneysTime.ST_SCATTER) {
               break;
            }
          
          // A symbol of another type ends the run unless the type is still undecided or the symbol
          // is a wild.
          if(SymbolType != ESymbolTypeTheMoneysTime.ST_INVALID && SymbolType != CurSymbolType
            && CurSymbolType != ESymbolTypeTheMoneysTime.ST_WILD) {
          break;
          }
          
          // DefSymbol follows the last non-wild symbol, whose cost table prices the run.
          if(CurSymbolType != ESymbolTypeTheMoneysTime.ST_WILD)
          {
            SymbolType = CurSymbolType;
            DefSymbol = Symbol;
          }
          else
          {
            WildSymbolsUsed = true;
          }
        
          SymbolIndex.Add(Index);
          Symbols.Add(Symbol);

          // A wild joins the wild-only run only while every earlier cell was wild; W W A W gives a
          // wild run of 2.
          if(CurSymbolType == ESymbolTypeTheMoneysTime.ST_WILD && SymbolIndexWild.Count == i)
          {
            SymbolIndexWild.Add(Index);
            SymbolsWild.Add(Symbol);
          }
        }
        int CellCount = SymbolIndex.Count;
        int MinSize = DefSymbol.GetMinSize();

        // This local SymbolsCount hides the base class field and holds the wild minimum; with no
        // wilds it is the reel count, so only the main run can qualify.
        int WildCellCount = SymbolIndexWild.Count;
        int SymbolsCount = GetReelsCount();
        if(WildCellCount!=0)
        {
          SymbolsCount = SymbolsWild[0].GetMinSize();
        }

        // The line pays only if the main run reaches its symbol's minimum or the leading wild run
        // reaches the wild minimum.
        if(CellCount < MinSize && WildCellCount<SymbolsCount) {
          continue;
        }

        // Any wild in the run doubles the payout; a cost of 10, bet 2 and a wild in a bonus spin
        // give 10*2*2*3 = 120.
        int LinesMul = WildSymbolsUsed ? 2 : 1;
        int Cost = DefSymbol.GetCost(CellCount)*GetBet()*LinesMul*BonusMul;
        int WildCost = 0;
        if(WildCellCount!=0)
        {
          WildCost = SymbolsWild[0].GetCost(WildCellCount)*GetBet()*BonusMul;
        }
        // The larger of the mixed run and the leading-wild run is paid, and a tie goes to the wild
        // run.
        if(Cost>WildCost) {
          float EffetcTime = WonEffectTime;
          EWonType EffetcType = EWonType.WT_BASE;
          // An all-wild run takes the wild type so the clip lists are indexed by a real type.
          if(SymbolType == ESymbolTypeTheMoneysTime.ST_INVALID) SymbolType = ESymbolTypeTheMoneysTime.ST_WILD;
          AudioClip Clip = IconsWonShort[(int)SymbolType];
          if(CellCount > ShortWonEffectIconCount && CellCount < ExtraWonEffectIconCount) {
            EffetcTime = WonEffectTime;
            EffetcType = EWonType.WT_BASE;
            Clip = IconsWonMiddle[(int)SymbolType];
          }
          else {
            if(CellCount >= ExtraWonEffectIconCount) {
              EffetcTime = ExtraWonEffectTime;
              EffetcType = EWonType.WT_EXTRA;
              Clip = IconsWonLong[(int)SymbolType];
            }
          }
          // Greying happens only before the first won line is added; SetGreyscaleIconMode does
          // nothing once the list is not empty.
          SetGreyscaleIconMode();
          foreach(var Symbol in Symbols) {
            Symbol.ShowWonEffect(EffetcType);
          }
          m_WonLines.Add(new CWonLineTheMoneysTime(Cost, m_PayLines[PayLinesIndex], SymbolIndex,
                                            Symbols, EffetcTime, EffetcType, m_Audio, Clip));
          m_WinSum+=Cost;
        }
        else {
          SetGreyscaleIconMode();
          AudioClip Clip = IconsWonShort[11];
          if(WildCellCount > ShortWonEffectIconCount && WildCellCount < ExtraWonEffectIconCount) {
            Clip = IconsWonMiddle[11];
          }
          else {
            if(WildCellCount >= ExtraWonEffectIconCount) {
              Clip = IconsWonLong[11];
            }
          }
          // The whole run is highlighted, but the won line records only the leading wild cells and
          // the wild cost.
          foreach(var Symbol in Symbols) {
            Symbol.ShowWonEffect(EWonType.WT_BASE);
          }
          m_WonLines.Add(new CWonLineTheMoneysTime(WildCost, m_PayLines[PayLinesIndex], SymbolIndexWild,
                                            SymbolsWild, WonEffectTime, EWonType.WT_BASE, m_Audio, Clip));
          m_WinSum+=WildCost;
        }
    }

    // Scatter
    List<Vector2> Cells_ = new List<Vector2>();
    List<int> SymbolIndexes = new List<int>();
    List<CSymbolTheMoneysTime> Symbols_ = new List<CSymbolTheMoneysTime>();
    int ScatterCount = 0;
    // Scatters count anywhere on the grid, not along a line.
    for(int i=0; i<CSlotMachineBase.ReelsCount; i++) {
      for(int SymbolIndex=0; SymbolIndex<CSlotMachineBase.SymbolsCount; SymbolIndex++) {        
        CSymbolTheMoneysTime Symbol = m_Symbols[i, SymbolIndex];
        if(Symbol.GetSymbolType() == ESymbolTypeTheMoneysTime.ST_SCATTER) {
          Cells_.Add(new Vector2(i,SymbolIndex));
          Symbols_.Add(Symbol);
          SymbolIndexes.Add(ScatterCount++);
        }
      }
    }
    if(Symbols_.Count>0 && Symbols_[0].GetMinSize()<=ScatterCount) {
      SetGreyscaleIconMode();
      CPayLine PayLine = CreateScatterLine(Cells_);
      // Scatter wins are multiplied by the number of active lines; cost 5, bet 2 and 9 lines pay
      // 90.
      int Cost = Symbols_[0].GetCost(ScatterCount)*GetBet()*m_ActivePayLinesCount*BonusMul;
      AudioClip Clip = ScatterCount >= 3 ? IconsWonScatterLong : IconsWonScatter;
      // Three or more scatters lock Take and Risk; because the scatter entry is always appended
      // last, HideWonEffect sees it when the display ends and starts the bonus.
      if(ScatterCount >= 3) {
        m_WonLines.Add(new CWonLineTheMoneysTime(Cost, PayLine, SymbolIndexes, Symbols_, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, Clip));
        TakeButton.interactable = false;
        RiskButton.interactable = false;
      }
      else {
        m_WonLines.Add(new CWonLineTheMoneysTime(Cost, PayLine, SymbolIndexes, Symbols_, ScatterEffectTime, EWonType.WT_BASE, m_Audio, Clip));
        foreach(var Symbol in Symbols_) {
          Symbol.ShowWonEffect(EWonType.WT_BASE);
        }
      }
      m_WinSum+=Cost;
    }
    
    WinText.text = m_WinSum.ToString();
    SetTournamentsWin(m_WinSum);
    SavePlayerStates();
    // When credits run out, CheckCredits has already shown game over, so nothing more happens.
    if(!m_IsTournamentActive && !CheckCredits()) return;

    if(m_IsBonusGameActive) {
      m_BonusGame.SetWinText(m_WinSum);
    }

    // With no wins and a tournament that cannot go on, CheckTournamentsGame has already ended the
    // game.
    if(m_WonLines.Count == 0 && !CheckTournamentsGame()) return;

    if(!m_IsAutoSpin) {
      SpinButton.interactable = true;
      AutoButton.gameObject.SetActive(false);
    }
    if(m_WonLines.Count > 0) {
      if(!m_IsAutoSpin) {
        TakeButton.gameObject.SetActive(true);
        RiskButton.gameObject.SetActive(true);
      }
      m_IsWonEffectShowFirstTime = true;
      ShowAllWonEffects();
    }
    else {
      // Without wins, a bonus moves to its next spin or ends, and auto play takes the zero win and
      // spins again after AutoSpinTimeout.
      if(m_IsBonusGameActive)
      {
        float DeltaTime = CheckBonusGameIcon();
        StartCoroutine(DelayAction(
          DeltaTime,
          () => {
            OnBonusEffectFinished();
          }));
      }
      else if(m_IsAutoSpin) {
        TakeWin();
        StartCoroutine(DelayAction(
          AutoSpinTimeout,
          () => {
            StartSpin();
          }));
      }
    }
  }

  private void SetGreyscaleIconMode()
  {
    // Acts only in greyscale mode and only while no won line has been added yet.
    if(m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count!=0) return;

    foreach(var Symbol in m_Symbols)
    {
      if(Symbol != null) {
        Symbol.SetGrayScaleMode();
      }
    }    
  }

  private void ShowAllWonEffects() {
    m_IsWonEffectEnabled = true;
    m_WonEffectTime = 0.0f;
    m_WonLinesIndex = 0;
    // The bonus background music is paused while lines are displayed; HideWonEffect resumes it.
    if(m_IsBonusGameActive)
    {
      m_BonusBackAudio.Pause();
    }
    ShowWonEffect();
  }

  /// <summary>
  /// Clears every line outline, symbol highlight and won-line effect; it runs before spins and on
  /// most button actions.
  /// </summary>
  private void HideAllWonEffects() {
    if(m_Audio.isPlaying) m_Audio.Stop();
    foreach(var Line in m_PayLines) {
      Line.HideOutLines();
      Line.SetLabelBaseColor();
    }
    foreach(var Symbol in m_Symbols) {
      if(Symbol != null) {
        Symbol.SetBaseColor();
        Symbol.HideWonEffect();
      }
    }

    if(m_WonLines != null)
    {
      foreach(var Line in m_WonLines)
      {
        Line.HideWonEffect(false);
      }
    }
  }

  private void ShowWonEffect() {
    SetDarkColor();
    CWonLineTheMoneysTime Line = m_WonLines[m_WonLinesIndex];
    // Only the first pass uses each line's own time; later loops use the shorter fixed time.
    m_EffectTimeout = m_IsWonEffectShowFirstTime ? Line.GetShowTime() : WonEffectShowSecondTime;
    // A scatter line first clears the highlights that the pay line wins put on the symbols.
    if(Line.IsScatter()) {
        foreach(var Symbol in m_Symbols) {
          Symbol.HideWonEffect();
        }
    }
    Line.ShowWonEffect(m_IsWonEffectShowFirstTime);
  }

  private void HideWonEffect() {
    m_WonEffectTime = 0.0f;
    bool IsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
    m_WonLines[m_WonLinesIndex].HideWonEffect(false);

    // Moves on to the next won line; the code after this return runs only once the last line has
    // been shown.
    m_WonLinesIndex++;
    if(m_WonLinesIndex < m_WonLines.Count) {
      ShowWonEffect();
      return;
    }

    m_IsWonEffectEnabled = false;
    // Remembers whether the first pass just ended, so the Take/Risk blinking starts only once.
    bool IsWonEffectShowFirstTime = m_IsWonEffectShowFirstTime;
    m_IsWonEffectShowFirstTime = false;
    m_WonLinesIndex = 0;
    foreach(var Line in m_PayLines) {
      Line.HideOutLines();
      Line.SetLabelBaseColor();
    }
    if(m_IsBonusGameActive)
    {
      m_BonusBackAudio.Play();
    }
    // A scatter win grants BonusSpinCount spins, or adds that many on a retrigger; the panel gets
    // the previous flag before the flag is set and saved, and the game continues from
    // OnHidedBonusPanel.
    if(IsScatter) {
      SetDarkColor();
      if(!m_IsBonusGameActive)
      {
        m_BonusSpinCount = BonusSpinCount;
      }
      else
      {
        m_BonusSpinCount += BonusSpinCount;
      }

      m_BonusGame.ShowPanel(m_IsBonusGameActive, false); 
      if(m_IsTournamentActive && !m_IsBonusGameActive)
      {
        m_TournamentGame.SetUIVisible(false, true);
      }      
      m_IsBonusGameActive = true;

      SavePlayerStates();
    }
    else {
      if(m_IsBonusGameActive)
      {
        float DeltaTime = CheckBonusGameIcon();
        StartCoroutine(DelayAction(
          DeltaTime,
          () => {
            OnBonusEffectFinished();
          }));
        return;
      }

      // Auto play takes the win and spins again unless the tournament has ended; manual play loops
      // the display with the short timing.
      if(m_IsAutoSpin) {
        TakeWin();
        if(!CheckTournamentsGame()) return;
        StartCoroutine(DelayAction(
          AutoSpinTimeout,
          () => {
            StartSpin();
          }));
      }
      else {
        ShowAllWonEffects();
        if(IsWonEffectShowFirstTime) {
          PlayWaitingTakeWon();
        }
      }
    }
  }
  
  private void SetDarkColor() {
    // Symbols darken only in greyscale mode, while line labels always darken.
    if(m_CheatEffectType == EEffectType.ET_Grayscale)
    {
      foreach (var Symbol in m_Symbols) {
        Symbol.SetDarkColor();
      }
    }

    foreach (var Line in m_PayLines) {
      Line.SetLabelDarkColor();
    }
  }

  private void FinishBonusGame()
  {
    // The bonus total stays in m_WinSum, and Take and Risk are shown so the player chooses what to
    // do with it.
    m_BonusGame.ShowPanel(m_IsBonusGameActive, true); 
    m_BonusSpinCount = 0;
    TakeButton.gameObject.SetActive(true);
    RiskButton.gameObject.SetActive(true);
    AutoButton.gameObject.SetActive(false);
    StopAutoButton.gameObject.SetActive(false);
  }

  private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
  {
    // WaitForSeconds counts scaled game time.
    yield return new WaitForSeconds(_DeltaTime);
    
    _Callback();
  }

  private float CheckBonusGameIcon()
  {        
    // Saves state and returns a delay of zero, so the delayed actions that call it wait zero
    // seconds.
    SavePlayerStates();
    return 0;
  }

  private void OnBonusEffectFinished()
  {
    // Ends the bonus when no spins remain; otherwise the next bonus spin starts.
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
    TakeButton.interactable = true;
    RiskButton.interactable = true;

    m_IsWaitingEnabled = true;
    // Stopping the stored restart keeps a second blink chain from running alongside this one.
    if(m_WaitingCoroutine != null) { StopCoroutine(m_WaitingCoroutine); }
    PlayWaitingEffect();
  }

  private void PlayWaitingEffect()
  {
    if(!m_IsWaitingEnabled) { return; }

    // With a 2 s period, the four steps fall at 0, 0.5, 1.0 and 1.5 s; even steps light Take and
    // odd steps light Risk, so the two buttons alternate.
    float DelayTime = 0;
    int MaxCount = 4;
    for(int i=0; i<MaxCount; i++)
    {
      DelayTime = PlayWaitingEffectTime/MaxCount*i;
      bool IsTakeEnabled = i%2==0;      
      StartCoroutine(DelayAction(
        DelayTime,
        () => {
          SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
        }));
    }

    m_Audio.PlayOneShot(WaitingTakeWon);

    // The cycle reschedules itself every PlayWaitingEffectTime until m_IsWaitingEnabled is
    // cleared.
    m_WaitingCoroutine = StartCoroutine(DelayAction(
          PlayWaitingEffectTime,
          () => {
          PlayWaitingEffect();
    }));
  }

  private void StopWaitingEfect()
  {
    // Both sprites are restored before the flag is cleared, because SetTakeRiskButtonSprite
    // ignores calls once the flag is false.
    SetTakeRiskButtonSprite(true, true);
    m_IsWaitingEnabled = false;
  }

  private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
  {
    // Blink steps still queued after StopWaitingEfect do nothing here.
    if(!m_IsWaitingEnabled) { return; }

    TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
    RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
  }

  public override void SavePlayerStates()
  {
    // Outside tournaments, bonus state goes to ObscuredPrefs under the keys LoadPlayerStates reads
    // and the rest goes through UserManager; in tournaments everything goes to the tournament
    // game.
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

  private void LoadPlayerStates()
  {
    // The tournament flag chooses the source; missing keys fall back to defaults, and the line
    // count always starts at UserManager.MaxLines.
    m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
    if(!m_IsTournamentActive)
    {
      m_Credits = ObscuredPrefs.HasKey("Credits") ?  ObscuredPrefs.GetInt("Credits") : DefaultCredits;
      m_ActivePayLinesCount = UserManager.Instance.MaxLines;
      m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ?  ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;

      m_WinSum = ObscuredPrefs.HasKey("WinSum") ?  ObscuredPrefs.GetInt("WinSum") : 0;
      m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ?  ObscuredPrefs.GetBool("IsBonusGameActive") : false;
      m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ?  ObscuredPrefs.GetInt("BonusIconType") : (int)ESymbolTypeTheMoneysTime.ST_INVALID;
      m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ?  ObscuredPrefs.GetInt("BonusSpinCount") : 0;
    }
    else
    {
      CCurrentTournamentData Data = UserManager.Instance.GetCurrentTournament();
      // Tournament play starts from DefaultCredits and bet index 0, with the fixed bet from the
      // tournament data.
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
    // Shows at most one video ad per finished bonus game.
    if(!m_WasBonusGamePlaing) { return; }

    m_WasBonusGamePlaing = false;
    if(m_AdsSystem!=null)
    {
      m_AdsSystem.ShowVideo();
    }
  }
  
  private bool IsButtonClickEnabled()
  {
    // An accepted click resets the timer, so the next click within ButtonDisabledTime is rejected.
    if(m_ButtonDisabledTimeout < ButtonDisabledTime) { return false; }

    m_ButtonDisabledTimeout = 0;
    return true;
  }

  private void SetTournamentsWin(int _Win)
  {
    if(!m_IsTournamentActive) { return; }

    m_TournamentGame.SetWin(_Win);
  }

  private void AddTournamentsScore(int _Score)
  {
    if(!m_IsTournamentActive) { return; }

    m_TournamentGame.AddScore(_Score);
  }
  
  private bool CheckTournamentsGame()
  {
    // Returns true outside tournaments and during bonus games; otherwise it ends the game once the
    // tournament cannot go on.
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
    // AWAIT ALL SPIN ACTIONS
    if(m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive) { return; }

    CheckTournamentsGame();
  }  
  #endregion
}
