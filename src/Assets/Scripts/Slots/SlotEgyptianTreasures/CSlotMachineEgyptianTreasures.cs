/*
 * Runs one slot-machine scene. It loads saved or tournament state, spins the active reel set,
 * records the symbols each reel reports as it lands, and then scores the active pay lines and the
 * count of wild symbols on the whole screen. Reels call OnSymbolFinished as each visible symbol
 * settles and OnSymbolStopped as each symbol stops; the last stop triggers CheckPayLines once the
 * stop sound has played. Won lines are then shown one after another from Update, and when a cycle
 * ends HideWonEffect picks the next step: the bonus panel, bonus-symbol conversion, an auto
 * respin, or another display cycle while the player chooses Take or Risk. Credits, win, bet index,
 * bonus state and spin count are saved through ObscuredPrefs and UserManager, or through the
 * tournament game while a tournament runs. Timed steps are chained with DelayAction coroutines, so
 * the delays the methods return and the order of their callbacks carry the game flow.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.SceneManagement;

/// <summary>
/// Start reads this object's AudioSource into m_Audio, which plays the reel, win, risk and waiting
/// sounds.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineEgyptianTreasures : CSlotMachineBase {

  /// <summary>
  /// World size of one cell, x per reel column and y per symbol row; CoordToPos and the label
  /// offset methods build on it.
  /// </summary>
  public static Vector2 CellSize = new Vector2(1.42f, 1.28f);
  /// <summary>
  /// Number of label slots one cell's height is split into; with a cell height of 1.28 one slot is
  /// 0.256 units.
  /// </summary>
  public static int     LabelOnSymbol = 5;

  /// <summary>
  /// LeftToRight starts reels and pay-line scans at index 0; any other value starts from the last
  /// index.
  /// </summary>
  public  ECheckPayLinesType CheckType;
  public  int                DefaultBetIndex;
  public  int                DefaultCredits = 1000;
  public  float              SpinSpeed = 0.5f;
  public  float              SpinTime = 2.0f;
  public  float              ScatterSpinSpeed = 0.7f;
  public  float              ScatterSpinTime = 1.5f;
  /// <summary>
  /// Start overwrites RandMin and RandMax from UserManager; the integer Random.Range excludes the
  /// max, so the defaults give offsets from -5 to 4.
  /// </summary>
  public  int                RandMin = -5;
  public  int                RandMax = 5;
  /// <summary>
  /// Percent chance per reel of keeping a possible scatter in a bonus spin; a roll of 0..99 at or
  /// above it swaps the offset for one without scatter, so a value of 2 avoids scatter on 98 of 100
  /// rolls.
  /// </summary>
  public  int                ChanceGetScatterInBonusGame = 2;
  /// <summary>
  /// Reel i in start order begins spinning i times this many seconds later.
  /// </summary>
  public  float              ReelDelayTime = 0.4f;
  /// <summary>
  /// Seconds into a manual base-game spin before the Stop Spin button appears.
  /// </summary>
  public  float              ShowStopSpinButtonTimeOut = 1.6f;
  /// <summary>
  /// Free spins granted when a scatter win finishes showing; HideWonEffect sets this count on entry
  /// and adds it during a running bonus.
  /// </summary>
  public  int                BonusSpinCount = 10;
  /// <summary>
  /// Delay between successive cell conversions in CheckBonusGameIcon.
  /// </summary>
  public  float              BonusSetingIconTimeout = 0.25f;
  /// <summary>
  /// Delay step between each line's bonus payout in CheckBonusGameIcon.
  /// </summary>
  public  float              BonusPlayEffectTimeout = 0.3f;
  public  float              AutoSpinTimeout = 0.5f;
  public  float              ExitTimeout = 1.0f;
  public  CReelEgyptianTreasures[] BaseReel;
  public  CReelEgyptianTreasures[] BonusReel;
  public  CPayLine PayLineBase;
  public  CPayLineConfig PayLinesConfig;
  public  CMenuInfo m_MenuInfo;
  public  Image BaseUIPanelImage;
  public  TextMeshProUGUI LinesText;
  public  TextMeshProUGUI CreditsText;
  public  TextMeshProUGUI BetText;
  public  TextMeshProUGUI BetLineText;
  public  TextMeshProUGUI WinText;
  public  Button InfoButton;
  public  Button AutoButton;
  public  Button StopAutoButton;
  public  Button RiskButton;
  public  Button CloseRiskButton;
  public  Button DecBetLineButton;
  public  Button IncBetLineButton;
  public  Button DecLinesButton;
  public  Button IncLinesButton;
  public  Button TakeButton;
  public  Button SpinButton;
  public  Button StopSpinButton;
  public  Sprite TakeButtonEnabledSprite;
  public  Sprite TakeButtonDisabledSprite;
  public  Sprite RiskButtonEnabledSprite;
  public  Sprite RiskButtonDisabledSprite;
  /// <summary>
  /// Per-line bet values indexed by m_BetLineIndex; GetBetByIndex ignores them while a tournament
  /// is active.
  /// </summary>
  public  int[] BetLineConfig;
  public  CBonusGameEgyptianTreasures m_BonusGame;
  public  CRiskGameEgyptianTreasures  m_RiskGame;
  public  AudioClip ReelSpin;
  public  AudioClip ReelSpinBonus;
  public  AudioClip ReelStop;
  public  AudioClip AutoStart;
  public  AudioClip AutoStop;
  public  AudioClip BackClose;
  public  AudioClip Bet;
  public  AudioClip InfoClose;
  public  AudioClip InfoNext;
  public  AudioClip Lines;
  public  AudioClip TakeWon;
  public  GameObject ButtonsAudio;
  /// <summary>
  /// Indexed by m_ScatterCount - 1, so entry 0 is the sound for the first wild that lands.
  /// </summary>
  public  List<AudioClip> Scatters;
  /// <summary>
  /// Both lists are indexed by the integer value of the winning symbol type; the long clips are
  /// used for runs of ExtraWonEffectIconCount or more.
  /// </summary>
  public  List<AudioClip> IconsWonShort;
  public  List<AudioClip> IconsWonLong;
  public  AudioClip IconsWonScatter;
  public  AudioClip IconsWonBonus;
  public  AudioClip IconsSetBonus;
  public  AudioClip RiskWon;
  public  AudioClip RiskLost;
  public  AudioClip WaitingTakeWon;
  public  GameObject BonusBackgroundGroup;
  public  CAdsSystem m_AdsSystem;
  public  GameObject DebugPanel;
  /// <summary>
  /// Filled in Start from the ButtonsAudio object; it plays button clicks separately from the game
  /// sounds on m_Audio.
  /// </summary>
  [HideInInspector]
  public  AudioSource m_ButtonsAudio;
  public  CTournamentGame m_TournamentGame;

  /// <summary>
  /// A line run of this many symbols or more gets the extra effect type, a longer display time and
  /// the long sound.
  /// </summary>
  private int         ExtraWonEffectIconCount = 5;
  /// <summary>
  /// Debounce window used by IsButtonClickEnabled; Update counts m_ButtonDisabledTimeout up to it.
  /// </summary>
  private float       ButtonDisabledTime = 0.3f;
  /// <summary>
  /// Display time of every won line after the first cycle.
  /// </summary>
  private float       WonEffectShowSecondTime = 1.0f;
  private float       WonEffectTime = 2.0f;
  private float       ExtraWonEffectTime = 4.0f;
  private float       ScatterEffectTime = 6.0f;
  /// <summary>
  /// True for the first display cycle after a spin; it selects each line's own show time and starts
  /// the Take/Risk blinking once that cycle ends.
  /// </summary>
  private bool        m_IsWonEffectShowFirstTime = true;
  /// <summary>
  /// Player balance; a base-game spin subtracts bet times line count and TakeWin adds the pending
  /// win.
  /// </summary>
  private ObscuredInt m_Credits = 0;
  private ObscuredInt m_BetLineIndex = 0;
  private ObscuredInt m_ActivePayLinesCount = 0;
  /// <summary>
  /// Win of the current spin or bonus, kept apart from credits until taken, lost in the risk game,
  /// or paid in by Init on the next load.
  /// </summary>
  private ObscuredInt m_WinSum = 0;
  private ObscuredBool m_IsBonusGameActive = false;
  /// <summary>
  /// Stored as int with -1 meaning no bonus symbol chosen; GetBonusIconType and SetBonusIconType
  /// convert it to the enum.
  /// </summary>
  private ObscuredInt m_BonusIconType = -1;
  private ObscuredInt m_BonusSpinCount = 0;
  private float       PlayWaitingEffectTime = 2.0f;
  /// <summary>
  /// The grayscale and dark-color passes run only while this holds ET_Grayscale, the value it
  /// starts with.
  /// </summary>
  private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;
  /// <summary>
  /// Points at either m_Reels_Base or m_Reels_Bonus, as chosen by SetCurrentReel; spins and landing
  /// checks use only this set.
  /// </summary>
  private CReelEgyptianTreasures[]      m_Reels;
  private CReelEgyptianTreasures[]      m_Reels_Base;
  private CReelEgyptianTreasures[]      m_Reels_Bonus;
  private CPayLine[]                    m_PayLines;
  /// <summary>
  /// Visible symbols indexed [reel, row], filled by OnSymbolFinished; cells stay null until a reel
  /// first lands there, which is why several loops check for null.
  /// </summary>
  private CSymbolEgyptianTreasures[,]   m_Symbols;
  /// <summary>
  /// Symbols still expected to stop in the current spin: the sum of the reels' StartSpin results,
  /// decreased by OnSymbolStopped; above zero means a spin is running.
  /// </summary>
  private int                           m_SpinedSymbolsCount;
  /// <summary>
  /// Per-reel count of visible symbols already landed; reaching SymbolsCount marks that reel as
  /// complete.
  /// </summary>
  private int[]                         m_SpinedReels;
  /// <summary>
  /// Per-row counters for the next free label slot; each label position call takes one and advances
  /// it.
  /// </summary>
  private int[]                         m_LeftLabelPositionYOffsets;
  private int[]                         m_RightLabelPositionYOffsets;
  /// <summary>
  /// Wins of the last spin in display order; m_WonLinesIndex is the entry currently shown.
  /// </summary>
  private List<CWonLineEgyptianTreasures> m_WonLines;
  private int                           m_WonLinesIndex;
  private bool                          m_IsWonEffectEnabled;
  /// <summary>
  /// Time since the last accepted button click, capped by Update at ButtonDisabledTime.
  /// </summary>
  private float                         m_ButtonDisabledTimeout;
  /// <summary>
  /// Time the current won line has been shown; Update moves on once it passes m_EffectTimeout.
  /// </summary>
  private float                         m_WonEffectTime;
  private float                         m_EffectTimeout;
  private bool                          m_CanShowStopSpinButton;
  private float                         m_ShowStopSpinButtonTime;
  private bool                          m_IsAutoSpin;
  public  ObscuredBool                  m_IsTournamentActive = false;
  /// <summary>
  /// Set when a bonus game ends; TryShowVideoAds consumes it so a video is offered once per
  /// finished bonus.
  /// </summary>
  private bool                          m_WasBonusGamePlaing;
  private bool                          m_IsRiskGameActive;
  /// <summary>
  /// ST_WILD symbols landed so far in the current spin; it chooses the scatter sound and the reel
  /// extension.
  /// </summary>
  private int                           m_ScatterCount;
  /// <summary>
  /// Allows the remaining reels to be extended once per spin; StopSpin and the extension itself
  /// clear it.
  /// </summary>
  private bool                          m_CanContinueSpin;
  private bool                          m_IsWaitingEnabled;
  /// <summary>
  /// Pending repeat of PlayWaitingEffect, stopped before a new blinking loop starts so two loops
  /// never run together.
  /// </summary>
  private Coroutine                     m_WaitingCoroutine;
  /// <summary>
  /// Fixed bet used instead of BetLineConfig during a tournament, loaded from the current
  /// tournament data.
  /// </summary>
  private int                           m_TournamentBet = 10;
  private AudioSource                   m_Audio;
  /// <summary>
  /// Bonus background music, paused while won effects show in a bonus game and resumed when a cycle
  /// ends.
  /// </summary>
  private AudioSource                   m_BonusBackAudio;

  /// <summary>
  /// Loading runs at a low frame rate, and Init raises it again once setup is done.
  /// </summary>
  void Start () {
    if(m_AdsSystem != null) {
      m_AdsSystem.ShowBanners();
    }

    Screen.sleepTimeout = SleepTimeout.NeverSleep;
    QualitySettings.vSyncCount = 0; 
    Application.targetFrameRate = 10;

    // Each camera is looked up by name; if one is missing Find returns null and the GetComponent
    // call throws.
    GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
    GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
    GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
    GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

    m_Audio = GetComponent<AudioSource>();
    m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
    m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

    // Spin randomness and the bonus scatter chance come from UserManager and replace the inspector
    // values.
    RandMin = UserManager.Instance.SlotSpinRandMin;
    RandMax = UserManager.Instance.SlotSpinRandMax;
    ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;
    // The key has to be set before LoadPlayerStates reads any ObscuredPrefs value.
    ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
    // State is loaded before Init because Init reads the tournament flag, bonus state, win and bet
    // values.
    LoadPlayerStates();
    Init();
  }

  /// <summary>
  /// Pay lines, reels and the symbol grid are built first, because the sub-games and
  /// UpdateBetLineControls read them.
  /// </summary>
  private void Init() {
    InitPayLines();
    InitReels();
    InitSymbols();
    m_BonusGame.Init(this);
    m_RiskGame.Init(this);
    m_TournamentGame.Init(this);
    m_MenuInfo.Init(this);
    
    // During a tournament the base game's credit, bet and line controls are hidden.
    SetBaseGameControlsVisible(!m_IsTournamentActive);

    // A saved bonus game resumes: with spins left the bonus panel loads and a spin starts at once;
    // with none the flag is cleared and the base reels are shown.
    if(m_IsBonusGameActive) {
      if(m_BonusSpinCount > 0) {
        m_BonusGame.LoadGame();
        StartSpin();
      }
      else {
        m_IsBonusGameActive = false;
        SetCurrentReel(false);
      }
    }
    if(m_IsTournamentActive) {
      m_TournamentGame.StartGame();
    }
    // A win left untaken in a previous session goes into credits on load, except during a bonus
    // game, where it keeps adding up.
    if(!m_IsBonusGameActive && m_WinSum > 0) {
      m_Credits += m_WinSum;
      AddTournamentsScore(m_WinSum);
      m_WinSum = 0;
    }
    WinText.text = m_WinSum.ToString();
    CreditsText.text = m_Credits.ToString();
    BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
    BetLineText.text = GetBet().ToString();
    UpdateBetLineControls();
    // Created here, after the earlier StartSpin call in this method, so a resumed spin runs before
    // the list exists and relies on CheckPayLines happening later.
    m_WonLines = new List<CWonLineEgyptianTreasures>();
    m_IsAutoSpin = false;
    m_ScatterCount = 0;
    QualitySettings.vSyncCount = 1;
    Application.targetFrameRate = 40;
  }

  /// <summary>
  /// Update only advances timers: the click debounce, the delayed Stop Spin button, and the display
  /// time of the current won line, which HideWonEffect ends once it passes m_EffectTimeout.
  /// </summary>
  void Update () {
    if(m_ButtonDisabledTimeout < ButtonDisabledTime) {
      m_ButtonDisabledTimeout += Time.deltaTime;
    }

    if(m_CanShowStopSpinButton) {
      m_ShowStopSpinButtonTime += Time.deltaTime;
      if(m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut) {
        StopSpinButton.gameObject.SetActive(true);
        m_ShowStopSpinButtonTime = 0.0f;
        m_CanShowStopSpinButton = false;
      }
    }
    if(!m_IsWonEffectEnabled) {
      return;
    }
    m_WonEffectTime += Time.deltaTime;
    if(m_WonEffectTime > m_EffectTimeout) {
      HideWonEffect();
    }
  }

  /// <summary>
  /// Starts one spin: resets the per-spin state, charges the player or counts down a free spin,
  /// starts every reel with a staggered delay and saves.
  /// </summary>
  public void StartSpin() {
    m_ScatterCount     = 0;
    m_CanContinueSpin = true;
    m_IsWonEffectEnabled = false;
    m_WonLinesIndex = 0;
    HideAllWonEffects();

    // Bonus spins cost nothing and only count down; a tournament spin is handled by the tournament
    // game; a base spin costs bet times lines, so bet 5 on 9 lines costs 45.
    if(m_IsBonusGameActive) {
      --m_BonusSpinCount;
      m_BonusGame.SetSpinCountText(m_BonusSpinCount);
    }
    else {
      if(m_IsTournamentActive) {
        m_TournamentGame.Spin();
      }
      else {
        m_Credits -= GetBet() * m_ActivePayLinesCount;
        CreditsText.text = m_Credits.ToString();
        m_WasBonusGamePlaing = false;
      }
    }
    SpinButton.interactable = false;
    // The delayed Stop Spin button and the Auto button only appear for manual base-game spins.
    if(!m_IsAutoSpin && !m_IsBonusGameActive) {
      m_CanShowStopSpinButton = true;
      m_ShowStopSpinButtonTime = 0.0f;
      AutoButton.gameObject.SetActive(true);
    }
    m_SpinedSymbolsCount = 0;
    // i is the start order and ReelIndex the reel it starts, so with reverse checking the last
    // reel starts first; all m_SpinedReels entries are reset because i covers every reel.
    for(int i = 0, ReelsCount = m_Reels.Length; i < ReelsCount; ++i) {
      int ReelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? i : ReelsCount - 1 - i;
      int SpinOffset = UnityEngine.Random.Range(RandMin, RandMax);
      // In a bonus spin a roll below the chance keeps the random offset; any other roll asks the
      // reel for an offset that lands no scatter.
      if (m_IsBonusGameActive && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
          SpinOffset = m_Reels[ReelIndex].GetSpinOffsetWithoutScatter(SpinOffset);
      // Each reel returns how many symbols it will report stopping, and the total tells
      // OnSymbolStopped when the spin is over.
      m_SpinedSymbolsCount += m_Reels[ReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, SpinOffset);
      m_SpinedReels[i] = 0;
    }
    UpdateBetLineControls();
    // Saved before the reels land, so a restart resumes with the bet already paid and the bonus
    // spin already counted.
    SavePlayerStates();
    
    if (!m_IsBonusGameActive)
      m_Audio.PlayOneShot(ReelSpin);
  }

  /// <summary>
  /// Player stop: every reel stops at once and the scatter extension is blocked for the rest of the
  /// spin.
  /// </summary>
  public void StopSpin() {
    m_Audio.Stop();
    StopSpinButton.gameObject.SetActive(false);
    m_CanShowStopSpinButton = false;
    m_CanContinueSpin = false;
    foreach(CReelEgyptianTreasures Reel in m_Reels) {
      Reel.StopSpin();
    }
  }

  public float GetSpinSpeed() {
    return SpinSpeed;
  }

  public Vector2 GetCellSize() {
    return CellSize;
  }

  public int GetReelsCount() {
    return ReelsCount;
  }

  public int GetWinSum() {
    return m_WinSum;
  }

  public int GetBet() {
    return GetBetByIndex(m_BetLineIndex);
  }

  /// <summary>
  /// During a tournament every index gives the tournament bet, so bet changes do not alter the
  /// stake.
  /// </summary>
  public int GetBetByIndex(int BetIndex) {
    if(m_IsTournamentActive) {
      return m_TournamentBet;
    }
    return BetLineConfig[BetIndex];
  }

  public override bool IsBonusGameActive() {
    return m_IsBonusGameActive;
  }

  public void SetBonusIconType(ESymbolTypeEgyptianTreasures _BonusType) {
    m_BonusIconType = (int)_BonusType;
  }

  public ESymbolTypeEgyptianTreasures GetBonusIconType() {
    return (ESymbolTypeEgyptianTreasures)(int)m_BonusIconType;
  }

  public int GetBonusSpinCount() {
    return m_BonusSpinCount;
  }

  /// <summary>
  /// Both reel sets are initialised, parented and shifted by a random amount so the first screens
  /// differ; SetCurrentReel then shows the set that matches the loaded bonus state.
  /// </summary>
  private void InitReels() {
    m_Reels_Base = new CReelEgyptianTreasures[ReelsCount];
    m_Reels_Bonus = new CReelEgyptianTreasures[ReelsCount];
    m_SpinedReels = new int[ReelsCount];
    for(int i = 0; i < ReelsCount; ++i) {
      CReelEgyptianTreasures ReelInstance = BaseReel[i];
      ReelInstance.Init(this, i);
      ReelInstance.GetComponent<Transform>().SetParent(this.transform);
      ReelInstance.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
      m_Reels_Base[i] = ReelInstance;
    }
    for(int i = 0; i < ReelsCount; ++i) {
      CReelEgyptianTreasures ReelInstance = BonusReel[i];
      ReelInstance.Init(this, i);
      ReelInstance.GetComponent<Transform>().SetParent(this.transform);
      ReelInstance.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
      m_Reels_Bonus[i] = ReelInstance;
    }
    SetCurrentReel(m_IsBonusGameActive);
  }

  /// <summary>
  /// Switches the set used for spinning and hides the symbols of the other set; reels of both sets
  /// share indexes 0..ReelsCount-1.
  /// </summary>
  public void SetCurrentReel(bool IsBonusGameActive) {
    if(!IsBonusGameActive) {
      Debug.Log("SET BASE REELS");
      m_Reels = m_Reels_Base;
      SetVisibleStatusReel(m_Reels_Base, true);
      SetVisibleStatusReel(m_Reels_Bonus, false);
    }
    else {
      Debug.Log("SET BONUS REELS");
      m_Reels = m_Reels_Bonus;
      SetVisibleStatusReel(m_Reels_Base, false);
      SetVisibleStatusReel(m_Reels_Bonus, true);
    }
  }

  /// <summary>
  /// Only the reels' symbol objects are toggled, not the reel objects themselves.
  /// </summary>
  void SetVisibleStatusReel(CReelEgyptianTreasures[] ReelList, bool IsVisible){
    foreach(CReelEgyptianTreasures reel in ReelList) {
      foreach(CSymbolEgyptianTreasures symbol in reel.m_Symbols) {
        symbol.gameObject.SetActive(IsVisible); 
      }
    }
  }
  

  /// <summary>
  /// Label counters start at 0, so the first label on each row gets the centred slot; one CPayLine
  /// is created per configured line.
  /// </summary>
  private void InitPayLines() {
    m_LeftLabelPositionYOffsets = new int[SymbolsCount];
    m_RightLabelPositionYOffsets = new int[SymbolsCount];
    for(int i = 0; i < SymbolsCount; ++i) {
      m_LeftLabelPositionYOffsets[i] = 0;
      m_RightLabelPositionYOffsets[i] = 0;
    }
    int PayLinesCount = PayLinesConfig.GetLinesCount();
    m_PayLines = new CPayLine[PayLinesCount];
    for(int i = 0; i < PayLinesCount; ++i) {
      CPayLine PayLineInstance = Instantiate(PayLineBase) as CPayLine;
      PayLineInstance.Init(this, i, PayLinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), 
        false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX);
      PayLineInstance.GetComponent<Transform>().SetParent(this.transform);
      m_PayLines[i] = PayLineInstance;
    }
  }

  /// <summary>
  /// Builds an extra pay line from the wild cells on screen, drawn in the scatter colour; it is not
  /// added to m_PayLines.
  /// </summary>
  private CPayLine CreateScatterLine(List<Vector2> _Cells) {
    CPayLine ScatterLine = Instantiate(PayLineBase) as CPayLine;
    ScatterLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, 
        PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX);
    ScatterLine.GetComponent<Transform>().SetParent(this.transform);
    return ScatterLine;
  }

  /// <summary>
  /// Sized reels by visible rows; entries are filled as reels land.
  /// </summary>
  private void InitSymbols() {
    m_Symbols = new CSymbolEgyptianTreasures[ReelsCount, SymbolsCount];
  }

  /// <summary>
  /// Row indexes outside the visible rows are ignored, so only visible symbols count toward a reel
  /// being complete.
  /// </summary>
  public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolEgyptianTreasures _Symbol) {
    if(_SymbolIndex < 0 || _SymbolIndex >= SymbolsCount) {
      return;
    }
    m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
    m_SpinedReels[_ReelIndex]++;
    if(_Symbol.GetSymbolType() == ESymbolTypeEgyptianTreasures.ST_WILD) {
      m_ScatterCount++;
    }

    // Local count of the reels in the active set, used for the remaining-reel arithmetic below.
    int ReelsCount = m_Reels.Length;
    if(m_SpinedReels[_ReelIndex] == SymbolsCount) {
      bool IsExistWildCard = false;
      for(int i = 0; i < SymbolsCount; ++i) {
        if(m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeEgyptianTreasures.ST_WILD) {
          IsExistWildCard = true;
          break;
        }
      }
      // The scatter sound plays when this reel holds a wild and the reels still to land could
      // bring the total to 3: reel 1 of 5 landing with 1 wild gives 1 + 5 - 1 - 1 = 4, so
      // Scatters[0] plays.
      bool IsNeedLoadSound = IsExistWildCard && (m_ScatterCount + ReelsCount - _ReelIndex - 1 >= 3);
      AudioClip PlayingClip = IsNeedLoadSound ? Scatters[m_ScatterCount - 1] : ReelStop;
      m_Audio.PlayOneShot(PlayingClip);
        
      // With 2 or more wilds landed before the last reel, every later reel spins longer: with
      // ScatterSpinTime 1.5 the next three get 1.5, 2.25 and 3.0 seconds, and the bonus spin sound
      // starts after the current clip ends.
      if (m_CanContinueSpin && m_ScatterCount >= 2)
      {
        if(_ReelIndex < ReelsCount - 1)
        {
          StartCoroutine(DelayAction(PlayingClip.length, () => 
          {
            m_Audio.Stop();
            m_Audio.PlayOneShot(ReelSpinBonus);
          }));
            float Timeout = ScatterSpinTime;
            for (int i = _ReelIndex; i < ReelsCount - 1; ++i)
            {
                m_Reels[i + 1].СontinueSpin(Timeout, ScatterSpinSpeed);
                Timeout += ScatterSpinTime / 2.0f;
            }
            m_CanContinueSpin = false;
        }
      }
    }
  }

  /// <summary>
  /// Runs for every stopped symbol; only the last one continues, and scoring waits for the stop
  /// clip so the sound finishes first.
  /// </summary>
  public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolEgyptianTreasures _Symbol) {
    m_SpinedSymbolsCount--;
    if(m_SpinedSymbolsCount > 0) {
      return;
    }
    m_Audio.Stop();
    StartCoroutine(DelayAction(ReelStop.length, () => {
      CheckPayLines();
      StopSpinButton.gameObject.SetActive(false);
      m_CanShowStopSpinButton = false;
    }));
  }

  /// <summary>
  /// Called when the bonus panel closes. A finished bonus clears the bonus state, marks the bonus
  /// as played for ads and starts the Take/Risk blinking; a panel shown during a running bonus
  /// repays the bonus symbol before the next spin; otherwise the first free spin starts.
  /// </summary>
  public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished) {
    bool IsBonusGameActive_Temp = _IsBonusGameActive;

    // Saved right away so a restart while the panel is closing resumes in the right mode.
    m_IsBonusGameActive = !_IsBonusGameFinished;
    SavePlayerStates();
    m_IsWonEffectEnabled = false;
    m_WonLinesIndex = 0;
    HideAllWonEffects();
    m_IsAutoSpin = false;

    if(_IsBonusGameFinished) {
      m_WasBonusGamePlaing = true;
      SetBonusIconType(ESymbolTypeEgyptianTreasures.ST_INVALID);
      PlayWaitingTakeWon();
    }
    else if(IsBonusGameActive_Temp) {
      float DeltaTime = CheckBonusGameIcon();
      StartCoroutine(DelayAction(DeltaTime, () => {
        StartSpin();
      }));
    }
    else {
      StartSpin();
    }
  }

  /// <summary>
  /// Take and Risk are locked while a card is being resolved; OnRiskGameFinished unlocks them.
  /// </summary>
  public void OnRiskGameCardSelected() {
    TakeButton.interactable = false;
    RiskButton.interactable = false;
  }

  /// <summary>
  /// A loss clears the win and leaves only the close button; a win doubles the pending win, e.g. 40
  /// becomes 80; a dead heat keeps it and re-enables Take.
  /// </summary>
  public void OnRiskGameFinished(ERiskResult _Result) {
    RiskButton.interactable = true;
    if(_Result == ERiskResult.RR_Lost) {
      TakeButton.interactable = false;
      RiskButton.gameObject.SetActive(false);
      CloseRiskButton.gameObject.SetActive(true);
      m_WinSum = 0;
      WinText.text = m_WinSum.ToString();

      SetTournamentsWin(m_WinSum);
      SavePlayerStates();
      m_Audio.PlayOneShot(RiskLost);
    }
    else {
      TakeButton.interactable = true;
      PlayWaitingTakeWon();
      if(_Result != ERiskResult.RR_DeadHeat) {
        m_WinSum *= 2;
        WinText.text = m_WinSum.ToString();

        SetTournamentsWin(m_WinSum);
        SavePlayerStates();
        m_Audio.PlayOneShot(RiskWon);
      }
    }
  }

  /// <summary>
  /// After the risk panel closes the bet is refitted to the remaining credits, which can end the
  /// game.
  /// </summary>
  public void OnRiskGameHided() {
    CheckCredits();
    CheckTournamentsGame();
  }

  /// <summary>
  /// Each exit waits ExitTimeout so the click sound can play, shuts the ads system down if present,
  /// then loads its scene.
  /// </summary>
  public override void ExitToLobby() {
    m_ButtonsAudio.PlayOneShot(BackClose);
    StartCoroutine(DelayAction(ExitTimeout, () => {
      if(m_AdsSystem != null) {
        m_AdsSystem.Shutdown();
      }
      SceneManager.LoadScene("Lobby");
    }));
  }

  public override void ExitToFreeCredits() {
    m_ButtonsAudio.PlayOneShot(BackClose);
    StartCoroutine(DelayAction(ExitTimeout, () => {
      if(m_AdsSystem != null) {
        m_AdsSystem.Shutdown();
      }
      // Records which scene to return to from the free credits scene.
      UserManager.Instance.SetPreviorsScene("Slot1");
      SceneManager.LoadScene("FreeCredits");
    }));
  }

  public override void ExitToTournaments() {
    m_ButtonsAudio.PlayOneShot(BackClose);
    StartCoroutine(DelayAction(ExitTimeout, () => {
      if(m_AdsSystem != null) {
        m_AdsSystem.Shutdown();
      }
      SceneManager.LoadScene("TournamentsMenu");
    }));
  }

  //Event Listeners
  public void IncActivePayLines() {
    // The four inc/dec handlers go through setters that debounce the click and reject out-of-range
    // values.
    SetActivePayLinesCount(m_ActivePayLinesCount + 1);
  }

  public void DecActivePayLines() {
    SetActivePayLinesCount(m_ActivePayLinesCount - 1);
  }

  public void IncBetLine() {
    SetBetLineIndex(m_BetLineIndex + 1);
  }

  public void DecBetLine() {
    SetBetLineIndex(m_BetLineIndex - 1);
  }

  /// <summary>
  /// Debug path: forces one bonus spin and shows the bonus panel, hiding the tournament UI when
  /// entering from the base game.
  /// </summary>
  public void OnCheatBonusButtonClick() {
    m_BonusSpinCount = 1;
    m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
    if(m_IsTournamentActive && !m_IsBonusGameActive) {
      m_TournamentGame.SetUIVisible(false, true);
    }
    m_IsBonusGameActive = true;
  }

  public void OnCheatSwitchEffectButtonClick() {
    DebugPanel.SetActive(!DebugPanel.activeSelf);
  }

  /// <summary>
  /// Won effects are stopped before the info menu opens, and the pay table is refreshed with the
  /// current bet and lines.
  /// </summary>
  public void OnInfoButtonClick() {
    if(!IsButtonClickEnabled()) {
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
  /// Auto only changes flags here; CheckPayLines and HideWonEffect read m_IsAutoSpin to take the
  /// win and start the next spin.
  /// </summary>
  public void OnAutoButtonClick() {
    if(!IsButtonClickEnabled()) {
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
  /// If won effects are still showing, Take and Risk appear so the player handles that win by hand;
  /// otherwise Auto comes back.
  /// </summary>
  public void OnStopAutoButtonClick() {
    if(!IsButtonClickEnabled()) {
      return;
    }
    m_IsAutoSpin = false;
    if(m_IsWonEffectEnabled) {
      AutoButton.gameObject.SetActive(false);
      TakeButton.gameObject.SetActive(true);
      RiskButton.gameObject.SetActive(true);
      SpinButton.interactable = true;
    }
    else {
      AutoButton.gameObject.SetActive(true);
    }
    StopAutoButton.gameObject.SetActive(false);
    m_ButtonsAudio.PlayOneShot(AutoStop);
  }

  /// <summary>
  /// An open risk game is closed first, then blinking stops and the win goes into credits.
  /// </summary>
  public void OnTakeButtonClick() {
    if(!IsButtonClickEnabled()) {
      return;
    }
    if(m_IsRiskGameActive) {
      OnCloseRiskButtonClick();
    }
    StopWaitingEfect();
    TakeButton.gameObject.SetActive(false);
    RiskButton.gameObject.SetActive(false);
    TakeWin();
    TryShowVideoAds();
  }

  /// <summary>
  /// Won effects are stopped before the risk panel opens; Take stays available while the risk game
  /// runs.
  /// </summary>
  public void OnRiskButtonClick() {
    m_IsRiskGameActive = true;
    StopWaitingEfect();
    m_IsWonEffectEnabled = false;
    m_WonLinesIndex = 0;
    HideAllWonEffects();
    RiskButton.interactable = false;
    m_RiskGame.ShowPanel();
  }

  /// <summary>
  /// Resets the Risk and Take buttons to interactable but hidden and hides the risk panel.
  /// </summary>
  public void OnCloseRiskButtonClick() {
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
  /// Adds the pending win to credits; the sound, displays, tournament score and save happen only
  /// when there was a win and the balance is positive.
  /// </summary>
  private void TakeWin() {
    
    m_IsWonEffectEnabled = false;
    m_WonLinesIndex = 0;
    HideAllWonEffects();

    m_Credits += m_WinSum;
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
  /// Lowers the bet index, then the line count, until the stake fits credits plus the pending win.
  /// Example: credits 30, 9 lines, bets {1, 2, 5} at index 2: 45 is too much, 18 fits, so index 1
  /// with 9 lines. If even one line at the reached bet does not fit, the game ends.
  /// </summary>
  private bool CheckCredits() {
    if(m_IsTournamentActive) {
      return true;
    }
    bool IsUserHasCredits = false;
    int AvailableCredits = m_Credits + m_WinSum;
    for(int BetIndex = m_BetLineIndex; BetIndex >= 0; --BetIndex) {
      // Index 0 is always accepted at this step, so the line loop below decides whether any stake
      // is affordable.
      if(GetBetByIndex(BetIndex) * m_ActivePayLinesCount <= AvailableCredits || BetIndex == 0) {
        m_BetLineIndex = BetIndex;
        break;
      }
    }
    for(int PayLinesCount = m_ActivePayLinesCount; PayLinesCount >= 1; --PayLinesCount) {
      if(GetBet() * PayLinesCount <= AvailableCredits) {
        m_ActivePayLinesCount = PayLinesCount;
        IsUserHasCredits = true;
        break;
      }
    }
    UpdateBetLineControls();

    if(!IsUserHasCredits) {
      GameOver();
      return false;
    }
    return true;
  }

  /// <summary>
  /// Every control is disabled; the base game shows the game-over menu and a tournament shows its
  /// final score.
  /// </summary>
  public void GameOver() {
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
    if(!m_IsTournamentActive) {
      m_MenuInfo.ShowGameOverMenu();
    }
    else {
      m_TournamentGame.GameOver();
      m_MenuInfo.ShowTournamentOverMenu(m_TournamentGame.GetScore());
    }
  }

  /// <summary>
  /// The count must stay between 1 and the number of pay lines; old lines are hidden and the new
  /// ones shown, drawn differently while the info menu is open.
  /// </summary>
  private void SetActivePayLinesCount(int _Count) {
    if(!IsButtonClickEnabled()) {
      return;
    }
    if(_Count < 1 || _Count > m_PayLines.Length) {
      return;
    }
    m_IsWonEffectEnabled = false;
    m_WonLinesIndex = 0;
    HideAllWonEffects();
    for(int i = 0; i < m_ActivePayLinesCount; ++i) {
      m_PayLines[i].HideLine();
    }
    m_ActivePayLinesCount = _Count;
    for(int i = 0; i < m_ActivePayLinesCount; ++i) {
      m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);
    }
    UpdateBetLineControls();
    TryUpdateMenuInfo();
    m_ButtonsAudio.PlayOneShot(Lines);
    SavePlayerStates();
  }

  /// <summary>
  /// Rejects indexes outside BetLineConfig; in a tournament the index still changes but GetBet
  /// keeps returning the tournament bet.
  /// </summary>
  private void SetBetLineIndex(int _Index) {
    if(!IsButtonClickEnabled()) {
      return;
    }
    if(_Index < 0 || _Index >= BetLineConfig.Length) {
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
  /// Increase buttons only enable when the next step is affordable from credits alone; all four are
  /// disabled during auto, bonus, won effects, risk, a running spin or while a win is pending.
  /// </summary>
  private void UpdateBetLineControls() {
    BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
    LinesText.text = m_ActivePayLinesCount.ToString();
    BetLineText.text = GetBet().ToString();
    bool IsIncLinesButtonInteractable = m_ActivePayLinesCount < m_PayLines.Length 
          && !(GetBet() * (m_ActivePayLinesCount + 1) > m_Credits);
    bool IsIncBetLineButtonInteractable = m_BetLineIndex < BetLineConfig.Length - 1 
          && !(GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount > m_Credits);
    bool IsButtonInteractable = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled 
          && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;
    IncLinesButton.interactable = IsButtonInteractable && IsIncLinesButtonInteractable;
    IncBetLineButton.interactable = IsButtonInteractable && IsIncBetLineButtonInteractable;
    DecLinesButton.interactable = IsButtonInteractable && m_ActivePayLinesCount > 1;
    DecBetLineButton.interactable = IsButtonInteractable && m_BetLineIndex > 0;

    // Lines beyond the active count are hidden each time the controls refresh.
    for(int i = m_ActivePayLinesCount; i < m_PayLines.Length; ++i) {
      m_PayLines[i].HideLine();
    }
  }

  private void SetBaseGameControlsVisible(bool _IsVisible) {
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
    if(!_IsVisible) {
      for(int i = 0; i < m_PayLines.Length; ++i) {
        m_PayLines[i].HideLine();
      }
    }
  }

  /// <summary>
  /// Only refreshes the pay table while the info menu is showing.
  /// </summary>
  private void TryUpdateMenuInfo() {
    if(!m_MenuInfo.isActiveAndEnabled) {
      return;
    }
    m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
  }

  /// <summary>
  /// ReelsCount / 2 and SymbolsCount / 2 are integer divisions, so with 5 reels and 3 rows cell
  /// (0,0) maps to (-2 × 1.42, -1 × 1.28) = (-2.84, -1.28).
  /// </summary>
  public override Vector2 CoordToPos(Vector2 _Coord) {
    Vector2 Position = new Vector2(
        (_Coord.x - ReelsCount / 2) * CellSize.x,
        (_Coord.y - SymbolsCount / 2) * CellSize.y); 
    return Position;
  }

  /// <summary>
  /// Each call takes the next slot on that row, alternating around the centre: counters 0, 1, 2, 3,
  /// 4 give slots 0, -1, +1, -2, +2, times 0.256 with the default cell size.
  /// </summary>
  public override float GetLeftLabelPositionYOffset(int _SymbolIndex) {
    float YOffsetOne = CellSize.y / LabelOnSymbol;
    int Index = m_LeftLabelPositionYOffsets[_SymbolIndex];
    m_LeftLabelPositionYOffsets[_SymbolIndex]++;
    if(Index % 2 != 0) {
      Index = -Index - 1;
    }
    return Index / 2 * YOffsetOne;
  }

  /// <summary>
  /// Same slot sequence as the left side, with separate counters so both sides start at the centre.
  /// </summary>
  public override float GetRightLabelPositionYOffset(int _SymbolIndex) {
    float YOffsetOne = CellSize.y / LabelOnSymbol;
    int Index = m_RightLabelPositionYOffsets[_SymbolIndex];
    m_RightLabelPositionYOffsets[_SymbolIndex]++;
    if(Index % 2 != 0) {
      Index = Index * -1 - 1;
    }
    return Index / 2 * YOffsetOne;
  }

  /// <summary>
  /// Scores the last spin. Each active line is read from its first cell in check order: wilds match
  /// anything, and the run stops at the first non-wild that differs from the type already set. A
  /// line pays the larger of its run and its leading-wild run. A whole-screen wild count is scored
  /// after all lines, and the method then decides the next step.
  /// </summary>
  private void CheckPayLines() {
    
    m_WonLinesIndex = 0;
    m_IsWonEffectEnabled = false;
    m_WonLines.Clear();

    for(int i = 0; i < m_ActivePayLinesCount; ++i) {
      List<int> CurrentWonIndexes = new List<int>();
      List<CSymbolEgyptianTreasures> CurrentWonSymbols = new List<CSymbolEgyptianTreasures>();

      List<int> CurrentScatterIndexes = new List<int>();
      List<CSymbolEgyptianTreasures> CurrentScatterSymbols = new List<CSymbolEgyptianTreasures>();

      Vector2[] LineCells = PayLinesConfig.GetLineCells(i);
      // Index of the cell where the scan starts: the first cell for left to right, otherwise the
      // last.
      int FirstIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : LineCells.Length - 1;
      CSymbolEgyptianTreasures SymbolInstance = m_Symbols[(int)LineCells[FirstIndex].x, (int)LineCells[FirstIndex].y];
      ESymbolTypeEgyptianTreasures SymbolType = SymbolInstance.GetSymbolType();

      // A leading wild leaves the type open as ST_INVALID so the next non-wild symbol sets it.
      ESymbolTypeEgyptianTreasures FirstNotWildSymbolType = (SymbolType == ESymbolTypeEgyptianTreasures.ST_WILD) 
                                  ? ESymbolTypeEgyptianTreasures.ST_INVALID : SymbolType;
      CurrentWonIndexes.Add(FirstIndex);
      CurrentWonSymbols.Add(SymbolInstance);
      if(SymbolType == ESymbolTypeEgyptianTreasures.ST_WILD) {
        CurrentScatterIndexes.Add(FirstIndex);
        CurrentScatterSymbols.Add(SymbolInstance);
      }

      for(int j = 1; j < LineCells.Length; ++j) {
        int CurrentIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? j : FirstIndex - j;

        CSymbolEgyptianTreasures Symbol2Instance = m_Symbols[(int)LineCells[CurrentIndex].x, (int)LineCells[CurrentIndex].y];
        ESymbolTypeEgyptianTreasures Symbol2Type = Symbol2Instance.GetSymbolType();

        // Only a non-wild symbol that differs from an already set type ends the run.
        if(FirstNotWildSymbolType != ESymbolTypeEgyptianTreasures.ST_INVALID && 
           FirstNotWildSymbolType != Symbol2Type &&
           Symbol2Type != ESymbolTypeEgyptianTreasures.ST_WILD) {
          break;
        }

        // SymbolInstance follows the latest non-wild symbol and sets the payout; an all-wild line
        // keeps the first wild.
        if(Symbol2Type != ESymbolTypeEgyptianTreasures.ST_WILD) {
          FirstNotWildSymbolType = Symbol2Type;
          SymbolInstance = Symbol2Instance;
        }

        CurrentWonIndexes.Add(CurrentIndex);
        CurrentWonSymbols.Add(Symbol2Instance);
        // The count equals j only while every earlier cell was wild, so W W A W records two
        // leading wilds.
        if(Symbol2Type == ESymbolTypeEgyptianTreasures.ST_WILD && CurrentScatterIndexes.Count == j) {
          CurrentScatterIndexes.Add(CurrentIndex);
          CurrentScatterSymbols.Add(Symbol2Instance);
        }
      }

      int WonSymbolsCount = CurrentWonIndexes.Count;
      int MinIconOnSreenCount = SymbolInstance.GetMinSize();
      int ScatterIconOnScreenCount = CurrentScatterIndexes.Count;
      // With no leading wilds the threshold is the reel count, which 0 never reaches, so only the
      // line run decides.
      int ScatterIconSize = GetReelsCount();
      if(ScatterIconOnScreenCount != 0) {
        ScatterIconSize = CurrentScatterSymbols[0].GetMinSize();
      }

      // Skipped when neither run meets its symbol's minimum, e.g. a run of 2 with minimum 3 and
      // one leading wild with minimum 3.
      if(WonSymbolsCount < MinIconOnSreenCount && ScatterIconOnScreenCount < ScatterIconSize) {
        continue;
      }

      // Line win is the symbol's cost for the run length times the bet; the wild run also
      // multiplies by the active line count.
      int WonSum = SymbolInstance.GetCost(WonSymbolsCount) * GetBet();
      int ScatterWonSum = 0;
      if(ScatterIconOnScreenCount != 0) {
        ScatterWonSum = CurrentScatterSymbols[0].GetCost(ScatterIconOnScreenCount) * GetBet() * m_ActivePayLinesCount;
      }

      // Ties go to the wild payout. An all-wild line scores the same cost on both sides, times the
      // line count on the wild side, so it always takes the else branch and the type below is
      // never ST_INVALID.
      if(WonSum > ScatterWonSum) {
        float WonEffectTimeout = WonEffectTime;
        EWonType WonType = EWonType.WT_BASE;
        AudioClip ClickSound = IconsWonShort[(int)FirstNotWildSymbolType];
        if(WonSymbolsCount >= ExtraWonEffectIconCount) {
          WonEffectTimeout = ExtraWonEffectTime;
          WonType = EWonType.WT_EXTRA;
          ClickSound = IconsWonLong[(int)FirstNotWildSymbolType];
        }

        // The screen turns grey only before the first won line is added.
        SetGreyscaleIconMode();
        foreach(CSymbolEgyptianTreasures Symbol in CurrentWonSymbols) {
          Symbol.ShowWonEffect(WonType);
        }

        m_WonLines.Add(new CWonLineEgyptianTreasures(WonSum, m_PayLines[i], CurrentWonIndexes, CurrentWonSymbols, 
            WonEffectTimeout, WonType, m_Audio, ClickSound));
        m_WinSum += WonSum;
      }
      else {
        SetGreyscaleIconMode();
        foreach(CSymbolEgyptianTreasures Symbol in CurrentWonSymbols) {
          Symbol.ShowWonEffect(EWonType.WT_BASE);
        }
        m_WonLines.Add(new CWonLineEgyptianTreasures(ScatterWonSum, m_PayLines[i], CurrentScatterIndexes, 
            CurrentScatterSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, IconsWonShort[0]));
        m_WinSum += ScatterWonSum;
      }
    }
    // Counts every wild on screen across all reels and rows; the on-screen indexes are just
    // 0..n-1.
    List<Vector2> ScatterIndexes = new List<Vector2>();
    List<int> ScatterIndexesOnScreen = new List<int>();
    List<CSymbolEgyptianTreasures> ScatterSymbols = new List<CSymbolEgyptianTreasures>();

    int ScatterIconOnScreenCount2 = 0;
    for(int i = 0; i < ReelsCount; ++i) {
      for(int j = 0; j < SymbolsCount; ++j) {
        CSymbolEgyptianTreasures SymbolInstance = m_Symbols[i, j];
        if(SymbolInstance.GetSymbolType() != ESymbolTypeEgyptianTreasures.ST_WILD) {
          continue;
        }
        ScatterIndexes.Add(new Vector2(i, j));
        ScatterSymbols.Add(SymbolInstance);
        ScatterIndexesOnScreen.Add(ScatterIconOnScreenCount2++);
      }
    }
    // Pays when the wild count reaches the wild symbol's minimum, times bet and lines; Take and
    // Risk stay locked, because this line, added last, leads into the bonus panel when its display
    // ends.
    if(ScatterSymbols.Count > 0 && ScatterSymbols[0].GetMinSize() <= ScatterIconOnScreenCount2) {
      SetGreyscaleIconMode();
      CPayLine ScatterLine = CreateScatterLine(ScatterIndexes);
      int ScatterWonSum = ScatterSymbols[0].GetCost(ScatterIconOnScreenCount2) * GetBet() * m_ActivePayLinesCount;
      m_WonLines.Add(new CWonLineEgyptianTreasures(ScatterWonSum, ScatterLine, 
          ScatterIndexesOnScreen, ScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, IconsWonScatter));
      m_WinSum += ScatterWonSum;
      TakeButton.interactable = false;
      RiskButton.interactable = false;
    }
    WinText.text = m_WinSum.ToString();

    SetTournamentsWin(m_WinSum);

    SavePlayerStates();
    // In the base game an unaffordable next stake ends the game here.
    if(!m_IsTournamentActive && !CheckCredits()) {
      return;
    }
    if(m_IsBonusGameActive) {
      m_BonusGame.SetWinText(m_WinSum);
    }

    // No win and a tournament that cannot continue ends the flow; GameOver has already run.
    if(m_WonLines.Count == 0 && !CheckTournamentsGame()) {
      return;
    }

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
    else if(m_IsBonusGameActive) {
      float DeltaTime = CheckBonusGameIcon();
      StartCoroutine(DelayAction(DeltaTime, () => {
        OnBonusEffectFinished();
      }));
    }
    else if(m_IsAutoSpin) {
      TakeWin();
      StartCoroutine(DelayAction(AutoSpinTimeout, () => {
        StartSpin();
      }));
    }
  }

  /// <summary>
  /// Greys every landed symbol, but only before the first won line of a spin is recorded.
  /// </summary>
  void SetGreyscaleIconMode() {
    if((m_CheatEffectType != EEffectType.ET_Grayscale) || (m_WonLines.Count != 0)) {
      return;
    }
    foreach(CSymbolEgyptianTreasures Symbol in m_Symbols) {
      if(Symbol != null) {
        Symbol.SetGrayScaleMode();
      }
    }
  }

  /// <summary>
  /// Restarts the display cycle at the first won line; bonus music pauses while it runs.
  /// </summary>
  private void ShowAllWonEffects() {
    m_IsWonEffectEnabled = true;
    m_WonEffectTime = 0.0f;
    m_WonLinesIndex = 0;
    if(m_IsBonusGameActive) {
      m_BonusBackAudio.Pause();
    }
    ShowWonEffect();
  }

  /// <summary>
  /// Stops the current sound and clears outlines, label colours and symbol effects on every line
  /// and landed symbol.
  /// </summary>
  private void HideAllWonEffects() {
    if(m_Audio.isPlaying) {
      m_Audio.Stop();
    }
    foreach(CPayLine PayLine in m_PayLines) {
      PayLine.HideOutLines();
      PayLine.SetLabelBaseColor();
    }
    foreach(CSymbolEgyptianTreasures Symbol in m_Symbols) {
      if(Symbol != null) {
        Symbol.SetBaseColor();
        Symbol.HideWonEffect();
      }
    }
  }

  /// <summary>
  /// The first cycle uses each line's own show time, later cycles WonEffectShowSecondTime; a
  /// scatter line first clears all symbol effects.
  /// </summary>
  private void ShowWonEffect() {
    SetDarkColor();
    CWonLineEgyptianTreasures WonLine = m_WonLines[m_WonLinesIndex];
    m_EffectTimeout = (m_IsWonEffectShowFirstTime) ? WonLine.GetShowTime() : WonEffectShowSecondTime;

    if(WonLine.IsScatter()) {
      foreach(CSymbolEgyptianTreasures Symbol in m_Symbols) {
        Symbol.HideWonEffect();
      }
    }
    WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
  }

  /// <summary>
  /// Ends the current line and shows the next; after the last one a cycle ends and the next step
  /// depends on scatter, bonus, auto or manual play.
  /// </summary>
  private void HideWonEffect() {

    m_WonEffectTime = 0.0f;
    bool IsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
    m_WonLines[m_WonLinesIndex].HideWonEffect(false);
    m_WonLinesIndex++;
    if(m_WonLinesIndex < m_WonLines.Count) {
      ShowWonEffect();
      return;
    }
    m_IsWonEffectEnabled = false;

    bool IsShowFirstTime = m_IsWonEffectShowFirstTime;
    m_IsWonEffectShowFirstTime = false;

    m_WonLinesIndex = 0;
    foreach(CPayLine PayLine in m_PayLines) {
      PayLine.HideOutLines();
      PayLine.SetLabelBaseColor();
    }
    if(m_IsBonusGameActive) {
      m_BonusBackAudio.Play();
    }

    // A scatter line ends the cycle by granting free spins and showing the bonus panel; the spin's
    // win stays pending.
    if(IsScatter) {
      SetDarkColor();
      if(!m_IsBonusGameActive) {
        // Entering a bonus sets the count to BonusSpinCount; a retrigger adds to what is left, so
        // 3 left becomes 13.
        m_BonusSpinCount = BonusSpinCount;
      }
      else {
        m_BonusSpinCount += BonusSpinCount;
      }
      m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
      if(m_IsTournamentActive && !m_IsBonusGameActive) {
        m_TournamentGame.SetUIVisible(false, true);
      }
      m_IsBonusGameActive = true;
      SavePlayerStates();
      return;
    }

    if(m_IsBonusGameActive) {
      float DeltaTime = CheckBonusGameIcon();
      StartCoroutine(DelayAction(DeltaTime, () => {
        OnBonusEffectFinished();
      }));
    }
    else if(m_IsAutoSpin) {
      TakeWin();
      if(!CheckTournamentsGame()) {
        return;
      }
      StartCoroutine(DelayAction(AutoSpinTimeout, () => {
        StartSpin();
      }));
    }
    else {
      // Manual play repeats the cycle until Take or Risk; blinking starts after the first full
      // cycle.
      ShowAllWonEffects();
      if(IsShowFirstTime) {
        PlayWaitingTakeWon();
      }
    }
  }

  /// <summary>
  /// Symbols darken only in grayscale mode; pay-line labels always darken.
  /// </summary>
  private void SetDarkColor() {
    if(m_CheatEffectType == EEffectType.ET_Grayscale) {
      foreach(CSymbolEgyptianTreasures Symbol in m_Symbols) {
        Symbol.SetDarkColor();
      }
    }
    foreach(CPayLine PayLine in m_PayLines) {
      PayLine.SetLabelDarkColor();
    }
  }

  /// <summary>
  /// Shows the panel in finished mode; its closing calls OnHidedBonusPanel, which clears the bonus
  /// state.
  /// </summary>
  private void FinishBonusGame() {
    m_BonusGame.ShowPanel(m_IsBonusGameActive, true);
    m_BonusSpinCount = 0;
    TakeButton.gameObject.SetActive(true);
    RiskButton.gameObject.SetActive(true);
    AutoButton.gameObject.SetActive(false);
    StopAutoButton.gameObject.SetActive(false);
  }

  /// <summary>
  /// Waits scaled game time; the callback runs only if the coroutine is still alive then.
  /// </summary>
  private IEnumerator DelayAction(float _DeltaTime, Action _Callback) {
    yield return new WaitForSeconds(_DeltaTime);
    _Callback();
  }

  /// <summary>
  /// Finds the reels that show the bonus symbol, keeping the first cell per reel. If fewer reels
  /// than its minimum, it returns 0 and changes nothing. Otherwise it converts those reels' other
  /// cells one by one, pays cost(reel count) times bet on every active line at timed steps, and
  /// returns the total delay. Example: 3 reels with 2 cells each to convert and 10 lines give 6 ×
  /// 0.25 + 10 × 0.3 + 0.3 = 4.8 seconds.
  /// </summary>
  private float CheckBonusGameIcon() 
  {
    HideAllWonEffects();

    List<Vector2> CurrentIndexes = new List<Vector2>();
    List<int> CurrentIndexesOnScreen = new List<int>();
    List<CSymbolEgyptianTreasures> CurrentSymbols = new List<CSymbolEgyptianTreasures>();
    for(int i = 0; i < ReelsCount; ++i) {
      for(int j = 0; j < SymbolsCount; ++j) {
        CSymbolEgyptianTreasures SymbolInstance = m_Symbols[i, j];
        if(SymbolInstance.GetSymbolType() != GetBonusIconType()) {
          continue;
        }
        CurrentSymbols.Add(SymbolInstance);
        // All bonus cells are kept for animation, but each reel is counted once.
        if(CurrentIndexesOnScreen.Contains(i)) {
          continue;
        }
        CurrentIndexes.Add(new Vector2(i, j));
        CurrentIndexesOnScreen.Add(i);
      }
    }
    int WonSymbolsCount = CurrentIndexesOnScreen.Count;
    if(WonSymbolsCount == 0 || WonSymbolsCount < CurrentSymbols[0].GetMinSize()) {
      return 0.0f;
    }

    foreach(CSymbolEgyptianTreasures Symbol in m_Symbols) {
      Symbol.HideWonEffect();
    }
    if(m_CheatEffectType == EEffectType.ET_Grayscale) {
      foreach(CSymbolEgyptianTreasures Symbol in CurrentSymbols) {
        Symbol.SetDefaultMode();
      }
    }
    RuntimeAnimatorController BonusAnimatorController = CurrentSymbols[0].GetAnimatorController();
    float CurrentTimeout = 0.0f;
    for(int i = 0; i < ReelsCount; ++i) {
      for(int j = 0; j < SymbolsCount; ++j) {
        CSymbolEgyptianTreasures Icon = m_Symbols[i, j];
        if(Icon.GetSymbolType() == GetBonusIconType()) {
          continue;
        }
        // Icon is declared inside the loop body, so each delayed callback keeps its own symbol.
        StartCoroutine(DelayAction(CurrentTimeout, () => {
          Icon.SetGrayScaleMode();
        }));
      }
    }

    // Cells are converted from the highest row index down to 0, each step BonusSetingIconTimeout
    // later.
    foreach(Vector2 CurrentIndex in CurrentIndexes) {
      for(int j = SymbolsCount - 1; j >= 0; --j) {
        CSymbolEgyptianTreasures Icon = m_Symbols[(int)CurrentIndex.x, j];
        if(Icon.GetSymbolType() != GetBonusIconType()) {
          CurrentTimeout += BonusSetingIconTimeout;
          StartCoroutine(DelayAction(CurrentTimeout, () => {
            Icon.SetDefaultMode();
          }));
          StartCoroutine(DelayAction(CurrentTimeout, () => {
            Icon.SetBonusAnimatorController(BonusAnimatorController);
          }));
          StartCoroutine(DelayAction(CurrentTimeout, () => {
            m_Audio.PlayOneShot(IconsSetBonus);
          }));
        }
      }
    }

    List<CWonLineEgyptianTreasures> WonLines = new List<CWonLineEgyptianTreasures>();
    // Every line pays the same amount, however many of its cells lie on the counted reels.
    int BonusIconSum = CurrentSymbols[0].GetCost(WonSymbolsCount) * GetBet();

    List<CSymbolEgyptianTreasures> BonusIcons = new List<CSymbolEgyptianTreasures>();
    for(int i = 0; i < m_ActivePayLinesCount; ++i) {
      Vector2[] LineCells = PayLinesConfig.GetLineCells(i);
      List<CSymbolEgyptianTreasures> CurrentWonSymbols = new List<CSymbolEgyptianTreasures>();
      for(int j = 0; j < CurrentIndexes.Count; ++j) {
        for(int k = 0; k < LineCells.Length; ++k) {
          Vector2 CurrentIndex = CurrentIndexes[j];
          // A line takes its cell on each counted reel, so a symbol can appear in several lines
          // and several times in BonusIcons.
          if(CurrentIndex.x == LineCells[k].x) {
            CSymbolEgyptianTreasures Symbol = m_Symbols[(int)LineCells[k].x, (int)LineCells[k].y];
            CurrentWonSymbols.Add(Symbol);
            BonusIcons.Add(Symbol);
          }
        }
      }
      WonLines.Add(new CWonLineEgyptianTreasures(BonusIconSum, m_PayLines[i], CurrentIndexesOnScreen, CurrentWonSymbols, 0.0f, 
          EWonType.WT_BONUS, m_Audio, IconsWonBonus));
    }

    for(int i = 0; i < BonusIcons.Count; ++i) {
      CSymbolEgyptianTreasures SpecialIcon = BonusIcons[i];
      // All converted icons start their bonus animation together, one step after the last
      // conversion.
      StartCoroutine(DelayAction(CurrentTimeout + BonusPlayEffectTimeout, () => {
        SpecialIcon.ShowWonEffect(EWonType.WT_BONUS);
      }));
    }

    for(int i = 0; i < WonLines.Count; ++i) {
      CWonLineEgyptianTreasures Line = WonLines[i];
      CurrentTimeout += BonusPlayEffectTimeout;
      
      StartCoroutine(DelayAction(CurrentTimeout, () => {
        SetDarkColor();
      }));
      StartCoroutine(DelayAction(CurrentTimeout, () => {
        Line.ShowWonEffect(false);
        // The win is added only when each line's delayed display runs, so the total grows as the
        // lines are shown.
        m_WinSum += BonusIconSum;
        WinText.text = m_WinSum.ToString();

        SetTournamentsWin(m_WinSum);
        
        m_BonusGame.SetWinText(m_WinSum);
      }));
      StartCoroutine(DelayAction(CurrentTimeout + BonusPlayEffectTimeout, () => {
        Line.HideWonEffect(false);
      }));
    }
    // A final step clears every effect; the returned time covers it, so callers start the next
    // spin afterwards.
    CurrentTimeout += BonusPlayEffectTimeout;
    StartCoroutine(DelayAction(CurrentTimeout, () => {
      HideAllWonEffects();
    }));
    SavePlayerStates();
    return CurrentTimeout;
  }

  /// <summary>
  /// The bonus ends only once no free spins remain; otherwise the next bonus spin starts.
  /// </summary>
  private void OnBonusEffectFinished() {
    if(m_BonusSpinCount <= 0) {
      FinishBonusGame();
    }
    else {
      StartSpin();
    }
  }

  /// <summary>
  /// Enables Take and Risk and restarts the blinking loop, cancelling any pending repeat first.
  /// </summary>
  private void PlayWaitingTakeWon() {
    TakeButton.interactable = true;
    RiskButton.interactable = true;
    m_IsWaitingEnabled = true;
    if(m_WaitingCoroutine != null) {
      StopCoroutine(m_WaitingCoroutine);
    }
    PlayWaitingEffect();
  }

  /// <summary>
  /// Within each 2-second period the sprites swap at 0, 0.5, 1.0 and 1.5 seconds, highlighting Take
  /// and Risk in turn; the loop repeats until m_IsWaitingEnabled is cleared.
  /// </summary>
  private void PlayWaitingEffect() {
    if(!m_IsWaitingEnabled) {
      return;
    }
    float DeltaTime = 0.0f;
    int Count = 4;
    for(int i = 0; i < Count; ++i) {
      DeltaTime = PlayWaitingEffectTime / Count * i;
      bool IsTakeEnabled = i % 2 == 0;
      StartCoroutine(DelayAction(DeltaTime, () => {
        SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
      }));
    }
    m_Audio.PlayOneShot(WaitingTakeWon);
    m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () => {
      PlayWaitingEffect();
    }));
  }

  /// <summary>
  /// Sprites are restored before the flag is cleared, because the setter ignores calls while
  /// waiting is off.
  /// </summary>
  private void StopWaitingEfect() {
    SetTakeRiskButtonSprite(true, true);
    m_IsWaitingEnabled = false;
  }

  /// <summary>
  /// Swaps still queued after waiting stops do nothing, because of this check.
  /// </summary>
  private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled) {
    if(!m_IsWaitingEnabled) {
      return;
    }
    TakeButton.image.sprite = (_IsTakeEnabled) ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
    RiskButton.image.sprite = (_IsRiskEnabled) ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
  }

  /// <summary>
  /// Base-game state goes to ObscuredPrefs and UserManager; tournament state goes only to the
  /// tournament game, leaving the base save untouched.
  /// </summary>
  public override void SavePlayerStates() {
    if(!m_IsTournamentActive) {
      ObscuredPrefs.SetBool("IsBonusGameActive", m_IsBonusGameActive);
      ObscuredPrefs.SetInt("BonusIconType", m_BonusIconType);
      ObscuredPrefs.SetInt("BonusSpinCount", m_BonusSpinCount);
      ObscuredPrefs.Save();
      UserManager.Instance.SetLinesCount(m_ActivePayLinesCount);
      UserManager.Instance.SetBetIndex(m_BetLineIndex);
      UserManager.Instance.SetWinSum(m_WinSum);
      UserManager.Instance.SaveUserStates(m_Credits);
    }
    else {
      m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
    }
  }

  /// <summary>
  /// The tournament flag chooses the source; the line count always starts at UserManager's maximum,
  /// and missing keys fall back to defaults such as DefaultCredits and bonus icon -1.
  /// </summary>
  private void LoadPlayerStates() {
    m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive", false);
    if(!m_IsTournamentActive) {
      m_Credits = (ObscuredPrefs.HasKey("Credits")) ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
      m_ActivePayLinesCount = UserManager.Instance.MaxLines;
      m_BetLineIndex = (ObscuredPrefs.HasKey("BetIndex")) ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
      m_WinSum = (ObscuredPrefs.HasKey("WinSum")) ? ObscuredPrefs.GetInt("WinSum") : 0;
      m_IsBonusGameActive = (ObscuredPrefs.HasKey("IsBonusGameActive")) ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
      m_BonusIconType = (ObscuredPrefs.HasKey("BonusIconType")) ? ObscuredPrefs.GetInt("BonusIconType") : -1;
      m_BonusSpinCount = (ObscuredPrefs.HasKey("BonusSpinCount")) ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
    }
    else {
      CCurrentTournamentData CurrentTournamentData = UserManager.Instance.GetCurrentTournament();
      m_Credits = DefaultCredits;
      m_ActivePayLinesCount = UserManager.Instance.MaxLines;
      m_BetLineIndex = 0;
      m_TournamentBet = CurrentTournamentData.m_Bet;
      m_WinSum = CurrentTournamentData.m_WinSum;
      m_IsBonusGameActive = CurrentTournamentData.m_IsBonusGameActive;
      m_BonusIconType = CurrentTournamentData.m_BonusIconType;
      m_BonusSpinCount = CurrentTournamentData.m_BonusSpinCount;

      m_TournamentGame.LoadPlayerStates(CurrentTournamentData.m_ID, CurrentTournamentData.m_Score, 
          CurrentTournamentData.m_SpinCount, CurrentTournamentData.m_TimeLeft);
    }
  }

  /// <summary>
  /// A video is offered once after a finished bonus game, and only if the ads system exists.
  /// </summary>
  private void TryShowVideoAds() {
    if(!m_WasBonusGamePlaing) {
      return;
    }
    m_WasBonusGamePlaing = false;
    if(m_AdsSystem != null) {
      m_AdsSystem.ShowVideo();
    }
  }

  /// <summary>
  /// A click is accepted only after ButtonDisabledTime of quiet, and an accepted click restarts the
  /// window, so a second click within 0.3 seconds is ignored.
  /// </summary>
  private bool IsButtonClickEnabled() {
    if(m_ButtonDisabledTimeout < ButtonDisabledTime) {
      return false;
    }
    m_ButtonDisabledTimeout = 0.0f;
    return true;
  }

  /// <summary>
  /// Both tournament helpers do nothing outside a tournament.
  /// </summary>
  private void SetTournamentsWin(int _Win) {
    if(!m_IsTournamentActive) {
      return;
    }
    m_TournamentGame.SetWin(_Win);
  }

  private void AddTournamentsScore(int _Score) {
    if(!m_IsTournamentActive) {
      return;
    }
    m_TournamentGame.AddScore(_Score);
  }

  /// <summary>
  /// Ends the tournament when it cannot continue, except during bonus spins, which are allowed to
  /// finish first.
  /// </summary>
  private bool CheckTournamentsGame() {
    if(m_IsTournamentActive && !m_IsBonusGameActive && !m_TournamentGame.CanContinueGame()) {
      m_IsAutoSpin = false;
      GameOver();
      return false;
    }
    return true; 
  }

  /// <summary>
  /// Does nothing while won effects play, reels spin or a bonus runs; the later flow calls
  /// CheckTournamentsGame at those points.
  /// </summary>
  public override void OnTournamentTimeFinushed() {
    if(m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive) {
      return;
    }
    CheckTournamentsGame();
  }
}
