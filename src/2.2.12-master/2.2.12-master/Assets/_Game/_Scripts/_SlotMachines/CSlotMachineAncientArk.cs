/*
 * Runs a Unity slot machine: it spins the reels, collects the stopped symbols into a grid, scores
 * the active pay lines and the ST_WILD symbols (which the code counts as scatters), and drives the
 * bonus free-spin round, the risk round and tournament mode. StartSpin takes the bet and starts
 * every reel. The reels report back through OnSymbolFinished and OnSymbolStopped. When the last
 * symbol stops, CheckPayLines builds m_WonLines, and Update and HideWonEffect then show each won
 * line in turn. After that comes a take/risk choice, the next autospin, or a bonus step. Credits,
 * the bet, the win and the bonus state are shared across these steps and saved through
 * SavePlayerStates. Start must load that state before Init reads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineAncientArk : CSlotMachineBase
{
    /// <summary>
    /// World-space width and height of one reel cell. CoordToPos and the pay-line label offsets
    /// both scale by it.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.42f, 1.28f);
    /// <summary>
    /// Number of label slots per cell height. With the default height of 1.28, each label step is
    /// 1.28 / 5 = 0.256.
    /// </summary>
    public static int  LabelOnSymbol = 5;
    
    /// <summary>
    /// Direction in which pay lines are read. Any value other than LeftToRight makes StartSpin
    /// stagger the reels from the last to the first, and makes CheckPayLines read each line
    /// starting from its last cell.
    /// </summary>
    public ECheckPayLinesType CheckType = ECheckPayLinesType.LeftToRight;
    public int DefaultBetIndex = 0;

    /// <summary>
    /// InitReels indexes both arrays by reel index from 0 to ReelsCount - 1, so each must hold at
    /// least ReelsCount reels.
    /// </summary>
    public CReelAncientArk[] BaseReel; //-- Prefab
    public CReelAncientArk[] BonusReel; //-- Prefab

    public CPayLine           PayLineBase; //-- Prefab
    /// <summary>
    /// Supplies the cells, colors and label X positions of each line. Its line count sets the
    /// length of m_PayLines, which is also the highest number of active lines allowed.
    /// </summary>
    public CPayLineConfig     PayLinesConfig;
    
    public CMenuInfo m_MenuInfo;

    //-- UI Group
    public Image BaseUIPanelImage;
    public TextMeshProUGUI   LinesText;
    public TextMeshProUGUI   CreditsText;
    public TextMeshProUGUI   BetText;
    public TextMeshProUGUI   BetLineText;
    public TextMeshProUGUI   WinText;
    public Button         InfoButton;
    public Button         AutoButton;
    public Button         StopAutoButton;
    public Button         RiskButton;
    public Button         CloseRiskButton;
    public Button         DecBetLineButton;
    public Button         IncBetLineButton;
    public Button         DecLinesButton;
    public Button         IncLinesButton;
    public Button         TakeButton;
    public Button         SpinButton;
    public Button         StopSpinButton;
    public Sprite         TakeButtonEnabledSprite;
    public Sprite         TakeButtonDisabledSprite;
    public Sprite         RiskButtonEnabledSprite;
    public Sprite         RiskButtonDisabledSprite;
    /// <summary>
    /// Bet per line for each bet index, used outside tournaments. The total bet is this value times
    /// the number of active lines.
    /// </summary>
    public int[]          BetLineConfig;

    public CBonusGameAncientArk m_BonusGame;
    public CRiskGameAncientArk  m_RiskGame;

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
    public AudioClip   IconsWonScatter;
    public AudioClip   IconsWonBonus;
    public AudioClip   IconsSetBonus;
    public AudioClip   RiskWon;
    public AudioClip   RiskLost;
    public AudioClip   WaitingTakeWon;
    public GameObject  BonusBackgroundGroup;
    
    public CAdsSystem m_AdsSystem;
    public GameObject DebugPanel;

    /// <summary>
    /// Starting credits when no saved "Credits" key exists. Tournament games always start with this
    /// amount.
    /// </summary>
    public int DefaultCredits =  1000;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2;
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;
    /// <summary>
    /// Start overwrites RandMin and RandMax from UserManager. Random.Range with two ints never
    /// returns the upper bound, so the defaults give offsets from -5 to 4.
    /// </summary>
    public int   RandMin = -5;
    public int   RandMax = 5;
    /// <summary>
    /// Percent chance that a bonus-round reel may show a scatter. A roll from 0 to 99 at or above
    /// this value makes StartSpin strip scatters from that reel's offset, so the value 2 leaves
    /// about 2 reels in 100 able to show one.
    /// </summary>
    public int   ChanceGetScatterInBonusGame = 2;
    public float ReelDelayTime = 0.4f;
    /// <summary>
    /// Seconds a manual base spin runs before Update shows the stop button.
    /// </summary>
    public float ShowStopSpinButtonTimeOut = 1.6f;
    /// <summary>
    /// Free spins granted by a scatter win. A scatter win during the bonus round adds this many to
    /// the spins left.
    /// </summary>
    public int   BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    public float AutoSpinTimeout = 0.5f;
    public float ExitTimeout = 1;
    /// <summary>
    /// A winning line of at least this many symbols uses WT_EXTRA, ExtraWonEffectTime and the long
    /// win sound.
    /// </summary>
    int ExtraWonEffectIconCount = 5;
    /// <summary>
    /// Debounce window in seconds that IsButtonClickEnabled enforces between accepted clicks.
    /// </summary>
    float ButtonDisabledTime = 0.3f;
    float WonEffectShowSecondTime = 1;
    float WonEffectTime = 2;
    float ExtraWonEffectTime = 4;
    float ScatterEffectTime = 6;
    /// <summary>
    /// True during the first pass over the won lines. That pass uses each line's own show time;
    /// later passes use WonEffectShowSecondTime.
    /// </summary>
    bool m_IsWonEffectShowFirstTime = true;

    /// <summary>
    /// Persisted game state, kept in ObscuredInt and ObscuredBool and written by SavePlayerStates.
    /// </summary>
    private ObscuredInt  m_Credits = 0;
    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;
    private ObscuredInt m_WinSum = 0;
    private ObscuredBool m_IsBonusGameActive = false;
    /// <summary>
    /// The bonus symbol type, stored as an int so it can be saved with ObscuredPrefs.SetInt.
    /// GetBonusIconType casts it back to the enum.
    /// </summary>
    private ObscuredInt m_BonusIconType  = (int)ESymbolTypeAncientArk.ST_INVALID;
    private ObscuredInt m_BonusSpinCount = 0;

    /// <summary>
    /// Length in seconds of one blink cycle of the Take and Risk buttons in PlayWaitingEffect.
    /// </summary>
    private float PlayWaitingEffectTime = 2;

    /// <summary>
    /// Points at either m_Reels_Base or m_Reels_Bonus, whichever SetCurrentReel last chose. Spins
    /// and stops act only on this array.
    /// </summary>
    private CReelAncientArk[] m_Reels;
    private CReelAncientArk[] m_Reels_Base;
    private CReelAncientArk[] m_Reels_Bonus;
    private CPayLine[]        m_PayLines;
    /// <summary>
    /// Visible symbol grid indexed as [reel, row], filled by OnSymbolFinished. Cells stay null
    /// until a reel first lands, which is why several loops check for null.
    /// </summary>
    private CSymbolAncientArk[,] m_Symbols;
    /// <summary>
    /// Number of symbols still moving. StartSpin sets it to the sum of every reel's StartSpin
    /// return value, and OnSymbolStopped counts it down. Zero means the reels have settled.
    /// </summary>
    private int m_SpinedSymbolsCount;
    /// <summary>
    /// Number of symbols landed so far on each reel in the current spin. When an entry reaches
    /// SymbolsCount, that reel's column is full.
    /// </summary>
    private int[] m_SpinedReels;
    /// <summary>
    /// Per-row counters that hand out successive label slots to the Get*LabelPositionYOffset
    /// methods. InitPayLines resets them to zero.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;
    private int[] m_RightLabelPositionYOffsets;
    private List<CWonLineAncientArk> m_WonLines;
    private int m_WonLinesIndex;
    private bool m_IsWonEffectEnabled;
    /// <summary>
    /// Time since the last accepted click. Update raises it until it reaches ButtonDisabledTime.
    /// </summary>
    private float m_ButtonDisabledTimeout;
    private float m_WonEffectTime;
    /// <summary>
    /// How long the current won line stays on screen before Update calls HideWonEffect.
    /// </summary>
    private float m_EffectTimeout;
    private bool  m_CanShowStopSpinButton;
    private float m_ShowStopSpinButtonTime;
    private bool  m_IsAutoSpin;
    private bool  m_WasBonusGamePlaing = false;

    private bool m_IsRiskGameActive;
    private int  m_ScatterCount;
    /// <summary>
    /// Allows the scatter extension of the remaining reels at most once per spin. StartSpin sets
    /// it, and OnSymbolFinished and StopSpin clear it.
    /// </summary>
    private bool m_CanContinueSpin;

    private bool m_IsWaitingEnabled;
    /// <summary>
    /// Handle to the pending repeat of PlayWaitingEffect, so that PlayWaitingTakeWon can cancel it
    /// before starting a new loop.
    /// </summary>
    private Coroutine m_WaitingCoroutine;
  
    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;
    [HideInInspector]
    public AudioSource m_ButtonsAudio;
    /// <summary>
    /// Only ET_Grayscale is ever compared against. It switches the grey and dark symbol tinting on
    /// in SetGreyscaleIconMode, SetDarkColor and CheckBonusGameIcon.
    /// </summary>
    EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    //-----------------------------------------------------------
    //-- Tournament
    public CTournamentGame m_TournamentGame;
    /// <summary>
    /// Loaded from the "IsTournamentActive" pref. When set, the tournament game handles the bet,
    /// saving and game over.
    /// </summary>
    public ObscuredBool m_IsTournamentActive = false;

    /// <summary>
    /// Bet per line used in tournaments instead of BetLineConfig. LoadPlayerStates sets it from the
    /// current tournament data.
    /// </summary>
    private int m_TournamentBet = 10;
    //-----------------------------------------------------------
    private void Start()
    {
        // m_AdsSystem is optional. Every use is null-checked.
        if(m_AdsSystem!=null)
            m_AdsSystem.ShowBanners();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        QualitySettings.vSyncCount  = 0;
        // Frame rate is kept low while loading. Init raises it once setup is done.
        Application.targetFrameRate = 10;
        // The cameras are looked up by object name, so renaming one makes GetComponent throw here.
        // DisplayAspect comes from CSlotMachineBase.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        //-- Set Rand Min/Max and Chance
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;


        // The crypto key must be set before LoadPlayerStates reads any ObscuredPrefs value, and
        // Init must run after loading because it relies on the loaded bonus, win and credit state.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
            
        //-- Load BaseGame Configs
        LoadPlayerStates();

        //-- Start game
        Init();
    }


    private void Init()
    {
        // Pay lines are built first because SetBaseGameControlsVisible and UpdateBetLineControls
        // loop over m_PayLines. InitReels picks base or bonus reels from the already loaded
        // m_IsBonusGameActive.
        InitPayLines();
        InitReels();
        InitSymbols();
        // Each sub-game gets a back-reference to this machine, which it later calls through
        // methods such as OnHidedBonusPanel and OnRiskGameFinished.
        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);
        m_MenuInfo.Init(this);

        SetBaseGameControlsVisible(!m_IsTournamentActive);
        // Resumes an interrupted bonus round. If free spins remain, the bonus panel is reloaded
        // and a spin starts at once. Otherwise the flag is dropped and the base reels are shown
        // again.
        if(m_IsBonusGameActive)
        {
            if(m_BonusSpinCount>0)
            {
                m_BonusGame.LoadGame();
                StartSpin();
            }
            else
            {
                m_IsBonusGameActive  = false;
                SetCurrentReel(false);
            }
        }
        if(m_IsTournamentActive)
        {
            m_TournamentGame.StartGame();
        }
        // A win left unbanked by the last session is moved into credits. For example, 500 credits
        // with a win of 40 become 540 with a win of 0. Init saves nothing, so the change is stored
        // at the next SavePlayerStates call.
        if(!m_IsBonusGameActive && m_WinSum>0)
        {
            m_Credits = m_Credits+m_WinSum;
            AddTournamentsScore(m_WinSum);
            m_WinSum  = 0;
        }

        WinText.text     = m_WinSum.ToString();
        CreditsText.text = m_Credits.ToString();
        BetText.text     = (GetBet()*m_ActivePayLinesCount).ToString();
        BetLineText.text = GetBet().ToString();
        UpdateBetLineControls();

        m_WonLines = new List<CWonLineAncientArk>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;

        // Normal frame pacing is restored once setup is done.
        QualitySettings.vSyncCount  = 1; //-- Set max fps
		Application.targetFrameRate = 40;
    }
    //-----------------------------------------------------------
    private void Update()
    {
        // Advances the click debounce timer. IsButtonClickEnabled resets it to zero on each
        // accepted click.
        if(m_ButtonDisabledTimeout < ButtonDisabledTime)
            m_ButtonDisabledTimeout = m_ButtonDisabledTimeout+Time.deltaTime;
        // After a manual spin starts, the stop button appears only once ShowStopSpinButtonTimeOut
        // has passed.
        if(m_CanShowStopSpinButton)
        {
            m_ShowStopSpinButtonTime = m_ShowStopSpinButtonTime+Time.deltaTime;
            if(m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
            {
                StopSpinButton.gameObject.SetActive(true);
                m_ShowStopSpinButtonTime = 0;
                m_CanShowStopSpinButton  = false;
            }
        }
      
        // While won lines are being shown, this timer runs until it passes m_EffectTimeout.
        // HideWonEffect then moves on to the next line.
        if(!m_IsWonEffectEnabled) return;
        m_WonEffectTime = m_WonEffectTime+Time.deltaTime;
        if(m_WonEffectTime>m_EffectTimeout)
            HideWonEffect();
    }
    //-----------------------------------------------------------
    public void StartSpin()
    {
        // Clears the state left by the previous spin. The scatter count and the continue flag must
        // start fresh for OnSymbolFinished.
        m_ScatterCount = 0;
        m_CanContinueSpin = true;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // A bonus spin uses up one free spin and costs no credits. A tournament spin is handled by
        // the tournament game. A base spin deducts the bet times the active lines, so a bet of 5
        // with 9 lines takes 45 credits.
        if(m_IsBonusGameActive)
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
            m_Credits = m_Credits-(GetBet()*m_ActivePayLinesCount);
            CreditsText.text = m_Credits.ToString();
            m_WasBonusGamePlaing = false;
        }

        SpinButton.interactable = false;
        // The stop button and the Auto button are offered only on manual base spins. Clicking Auto
        // mid-spin lets the end-of-spin logic carry on automatically.
        if(!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0;
            AutoButton.gameObject.SetActive(true);
        }
        m_SpinedSymbolsCount = 0;

        int MaxReels  = m_Reels.Length;
        for(int ReelIndex = 0; ReelIndex < MaxReels; ReelIndex ++)
        {
            // Reels start in reading order, so the first reel to stop is the one where pay lines
            // begin.
            int  TargetReelIndex = (CheckType==ECheckPayLinesType.LeftToRight)?ReelIndex:(MaxReels-1-ReelIndex);
            // Each reel lands a random distance away, between RandMin and RandMax - 1.
            int  SpinOffset = UnityEngine.Random.Range(RandMin,RandMax);
            // In the bonus round, most reels get an offset adjusted by
            // GetSpinOffsetWithoutScatter. Only a roll below ChanceGetScatterInBonusGame leaves
            // the offset unchanged.
            if(m_IsBonusGameActive && UnityEngine.Random.Range(0,100)>=ChanceGetScatterInBonusGame)
            {
                SpinOffset = m_Reels[TargetReelIndex].GetSpinOffsetWithoutScatter(SpinOffset);
            }

            // Each reel returns how many symbols it will land, and the sum is how many
            // OnSymbolStopped calls end the spin. The start delay grows by ReelDelayTime per reel:
            // 0, 0.4, 0.8 and so on.
            m_SpinedSymbolsCount = m_SpinedSymbolsCount + m_Reels[TargetReelIndex].StartSpin(
                SpinTime, 
                SpinSpeed, 
                ReelDelayTime*ReelIndex, 
                SpinOffset);
            // Resets this reel's landed-symbol count so that OnSymbolFinished can tell when the
            // column fills again.
            m_SpinedReels[ReelIndex] = 0;
        }

        UpdateBetLineControls();
        // Saves right after the bet is taken, so the deducted credits and the used free spin are
        // persisted before the outcome is known.
        SavePlayerStates();

        if(!m_IsBonusGameActive)
            m_Audio.PlayOneShot(ReelSpin);
    }

    /// <summary>
    /// Forces every current reel to stop. Clearing m_CanContinueSpin also prevents the scatter
    /// extension from restarting them.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;
        foreach(CReelAncientArk Reel in m_Reels)
            Reel.StopSpin();
    }
    //-----------------------------------------------------------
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
    /// Outside tournaments this reads BetLineConfig, so BetIndex must be a valid index. In
    /// tournaments the index is ignored and m_TournamentBet is returned.
    /// </summary>
    public int GetBetByIndex(int BetIndex)
    {
        if(!m_IsTournamentActive)
            return BetLineConfig[BetIndex];
        return m_TournamentBet;
    }
    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    public void SetBonusIconType(ESymbolTypeAncientArk _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypeAncientArk GetBonusIconType()
    {
        return (ESymbolTypeAncientArk)(int)m_BonusIconType;
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }
    //-----------------------------------------------------------
    private void InitReels()
    {
        // Both reel sets are built once and kept. SetCurrentReel only switches which one m_Reels
        // points at and which one is visible.
        m_Reels_Base  = new CReelAncientArk[ReelsCount];
        m_Reels_Bonus = new CReelAncientArk[ReelsCount];
        m_SpinedReels = new int[ReelsCount];
        
        for(int ReelIndex = 0; ReelIndex < ReelsCount; ReelIndex ++)
        {
            CReelAncientArk Reel = BaseReel[ReelIndex];
            Reel.Init(this, ReelIndex);
            Reel.GetComponent<Transform>().SetParent(transform);
            // Shifts each reel by a random offset so the first screen does not show a fixed
            // layout.
            Reel.MoveOn(UnityEngine.Random.Range(RandMin,RandMax));
            m_Reels_Base[ReelIndex] = Reel;
        }
        
        for(int ReelIndex = 0; ReelIndex < ReelsCount; ReelIndex ++)
        {
            CReelAncientArk Reel = BonusReel[ReelIndex];
            Reel.Init(this, ReelIndex);
            Reel.GetComponent<Transform>().SetParent(transform);
            Reel.MoveOn(UnityEngine.Random.Range(RandMin,RandMax));
            m_Reels_Bonus[ReelIndex] = Reel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }

    /// <summary>
    /// Points m_Reels at the chosen set and hides every symbol of the other set, so both sets can
    /// share the same screen area.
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

    private void SetVisibleStatusReel(CReelAncientArk[] ReelList, bool IsVisible)
    {
        foreach(CReelAncientArk Reel in ReelList)
        {
            foreach(CSymbolAncientArk Symbol in Reel.m_Symbols)
            {
                Symbol.gameObject.SetActive(IsVisible);
            }
        }
    }

    //-----------------------------------------------------------
    private void InitPayLines()
    {
        // One label-offset counter per row, used by the Get*LabelPositionYOffset methods while the
        // lines place their labels.
        m_LeftLabelPositionYOffsets  = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];

        for(int i = 0; i < SymbolsCount; i ++)
        {
            m_LeftLabelPositionYOffsets[i]  = 0;
            m_RightLabelPositionYOffsets[i] = 0;
        }

        int PayLinesCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[PayLinesCount];

        for(int LineIndex = 0; LineIndex < PayLinesCount; LineIndex ++)
        {
            // One line object is instantiated per configured line and parented to this machine.
            // The array order is the config order, and the active lines are always a prefix of it.
            CPayLine PayLine = Instantiate(PayLineBase) as CPayLine;
            PayLine.Init(this,
                LineIndex, 
                PayLinesCount, 
                PayLinesConfig.GetLineColor(LineIndex),
                PayLinesConfig.GetLineCells(LineIndex), 
                false,
                PayLinesConfig.LeftLabelX, 
                PayLinesConfig.RighLabelX, 
                true, true );
            PayLine.GetComponent<Transform>().SetParent(transform);
            m_PayLines[LineIndex] = PayLine;
        }
    }

    /// <summary>
    /// Builds a line through any set of cells, using the scatter color. It differs from a regular
    /// line in index, count, color and the sixth Init argument. CheckPayLines creates a new one for
    /// each whole-grid scatter win.
    /// </summary>
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine PayLine = Instantiate(PayLineBase) as CPayLine;
            PayLine.Init(this,
                0, 
                0, 
                PayLinesConfig.GetScatterColor(),
                _Cells.ToArray(), 
                true,
                PayLinesConfig.LeftLabelX, 
                PayLinesConfig.RighLabelX, 
                true, true );
            PayLine.GetComponent<Transform>().SetParent(transform);
        return PayLine;
    }
    //-----------------------------------------------------------
    private void InitSymbols()
    {
        m_Symbols     = new CSymbolAncientArk[ReelsCount,SymbolsCount];
    }
    
    /// <summary>
    /// Called as each symbol lands. Row indexes outside 0 to SymbolsCount - 1 are dropped before
    /// any counter changes. Every ST_WILD symbol raises the spin's scatter count across all reels.
    /// </summary>
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolAncientArk _Symbol)
    {
        if(_SymbolIndex < 0 || _SymbolIndex >= SymbolsCount) return;
        m_Symbols[_ReelIndex,_SymbolIndex] = _Symbol;
        m_SpinedReels[_ReelIndex] = m_SpinedReels[_ReelIndex]+1;
        if(_Symbol.GetSymbolType() == ESymbolTypeAncientArk.ST_WILD)
            m_ScatterCount++;

        int MaxReels = m_Reels.Length;
        // Runs once this reel's column is full. It checks whether the reel holds a scatter and
        // picks the stop sound.
        if(m_SpinedReels[_ReelIndex] == SymbolsCount )
        {
            bool IsScatterPresent = false;
            for(int i = 0; i < SymbolsCount; i ++)
            {
                if(m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeAncientArk.ST_WILD)
                {
                    IsScatterPresent = true;
                    break;
                }
            }

            // Enough scatters means this reel holds one and the scatter count plus the reels still
            // to stop can reach 3. With 5 reels, one scatter on reel index 2 gives 1 + 5 - 2 - 1 =
            // 3, so Scatters[0] plays. Scatters needs one clip for each possible scatter count.
            bool IsEnoughScatters = IsScatterPresent && !(m_ScatterCount + MaxReels - _ReelIndex -1 < 3);
            AudioClip ReelSpin = IsEnoughScatters?Scatters[m_ScatterCount-1]:ReelStop;
            m_Audio.PlayOneShot(ReelSpin);
            // With two or more scatters, and only once per spin, every later reel keeps spinning.
            // Each one gets ScatterSpinTime plus half of it per step, so 1.5 gives 1.5, 2.25, 3.0.
            // The bonus spin sound starts after the scatter clip's length.
            if(m_CanContinueSpin && m_ScatterCount>=2 && _ReelIndex < MaxReels - 1 )
            {
                StartCoroutine(DelayAction(ReelSpin.length, ()=>{
                    m_Audio.Stop();
                    m_Audio.PlayOneShot(ReelSpinBonus);
                }));
                float ST = ScatterSpinTime;
                for(int i=_ReelIndex; i<MaxReels-1; i++)
                {
                    m_Reels[i+1].СontinueSpin(ST, ScatterSpinSpeed);
                    ST += ScatterSpinTime/2;
                }
                m_CanContinueSpin = false;
            }
        }
    }
    /// <summary>
    /// Counts down the symbols still moving and acts only on the last one. That stop waits for the
    /// length of the ReelStop clip before CheckPayLines runs and the stop button is hidden.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolAncientArk _Symbol)
    {
        m_SpinedSymbolsCount--;
        if(m_SpinedSymbolsCount > 0 ) return;

        m_Audio.Stop();
        StartCoroutine(DelayAction(ReelStop.length, ()=>{
            CheckPayLines();
            StopSpinButton.gameObject.SetActive(false);
            m_CanShowStopSpinButton = false;
        }));
    }

    /// <summary>
    /// Called when the bonus panel closes. The new bonus state is saved first. If the round
    /// finished, take/risk blinking starts and the bonus symbol is cleared. If the panel came from
    /// a retrigger during the bonus, the bonus-symbol expansion plays before the next spin. On
    /// first entry, the first free spin starts at once.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        bool BonusGameActiveSave = _IsBonusGameActive;

        m_IsBonusGameActive  = !_IsBonusGameFinished;
        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_IsAutoSpin = false;

        if(_IsBonusGameFinished)
        {
            // Lets TryShowVideoAds show one video after the player takes or closes the win from
            // this round.
            m_WasBonusGamePlaing = true;

            SetBonusIconType(ESymbolTypeAncientArk.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else if(BonusGameActiveSave)
        {
            float ShowTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(ShowTime, ()=>{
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
        TakeButton.interactable  = false;
        RiskButton.interactable  = false;
    }

    /// <summary>
    /// A loss zeroes the win and leaves only the close button. A win doubles the win, so 30 becomes
    /// 60. A dead heat keeps the win and returns before saving or playing a sound.
    /// </summary>
    public void OnRiskGameFinished(ERiskResult _Result)
    {
        RiskButton.interactable  = true;
        if(_Result == ERiskResult.RR_Lost)
        {
            TakeButton.interactable  = false;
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
            TakeButton.interactable  = true;
            PlayWaitingTakeWon();
            if(_Result == ERiskResult.RR_DeadHeat)
                return;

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
    /// The exit is delayed by ExitTimeout so the click sound can play. Ads are shut down before the
    /// scene loads. The two methods that follow do the same with a different target scene.
    /// </summary>
    public override void ExitToLobby()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, ()=>{
            if(m_AdsSystem!=null)
                m_AdsSystem.Shutdown();
            SceneManager.LoadScene("Lobby");
        }));
    }

    public override void ExitToFreeCredits()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, ()=>{
            if(m_AdsSystem!=null)
                m_AdsSystem.Shutdown();
            // Stores "Slot1" as the scene to return to from the free-credits scene.
            UserManager.Instance.SetPreviorsScene("Slot1");
            SceneManager.LoadScene("FreeCredits");
        }));
    }

    public override void ExitToTournaments()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, ()=>{
            if(m_AdsSystem!=null)
                m_AdsSystem.Shutdown();
            SceneManager.LoadScene("TournamentsMenu");
        }));
    }

    /// <summary>
    /// These four handlers only compute the new value. The setters check the range, the debounce
    /// and the UI refresh.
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
    /// Debug shortcut that opens the bonus panel with 3 spins. The panel gets the old bonus flag
    /// before it is set, in the same order as a real scatter win in HideWonEffect.
    /// </summary>
    public void OnCheatBonusButtonClick()
    {
        m_BonusSpinCount = 3;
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

    /// <summary>
    /// Stops the won-line cycle before opening the info menu, then syncs the pay table with the
    /// current bet and lines.
    /// </summary>
    public void OnInfoButtonClick()
    {
        if(!IsButtonClickEnabled())
            return;

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_MenuInfo.ShowInfoMenu();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(InfoClose);
    }

    /// <summary>
    /// Only switches to auto mode and changes the buttons. The next spins are started from
    /// CheckPayLines or HideWonEffect when the current outcome finishes.
    /// </summary>
    public void OnAutoButtonClick()
    {
        if(!IsButtonClickEnabled())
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
    /// If won lines are still being shown, Take, Risk and Spin come back so the player can resolve
    /// the win by hand. Otherwise the Auto button returns.
    /// </summary>
    public void OnStopAutoButtonClick()
    {
        if(!IsButtonClickEnabled())
            return;

        m_IsAutoSpin = false;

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

    /// <summary>
    /// An open risk round is closed first. Blinking stops before the buttons hide, and then the win
    /// is banked through TakeWin.
    /// </summary>
    public void OnTakeButtonClick()
    {
        if(!IsButtonClickEnabled())
            return;

        if(m_IsRiskGameActive)
            OnCloseRiskButtonClick();
        
        StopWaitingEfect();
        TakeButton.gameObject.SetActive(false);
        RiskButton.gameObject.SetActive(false);
        TakeWin();
        
        TryShowVideoAds();
    }

    /// <summary>
    /// Opens the risk round. The won-line cycle and the blinking are stopped so they do not overlap
    /// the risk panel.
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
    /// Closes the risk panel and hides Take and Risk but leaves both interactable for the next win.
    /// A pending post-bonus video ad may show.
    /// </summary>
    public void OnCloseRiskButtonClick()
    {
        m_ButtonsAudio.PlayOneShot(InfoClose);

        m_IsRiskGameActive = false;
        m_RiskGame.HidePanel();
        
        RiskButton.gameObject.SetActive(false);
        RiskButton.interactable  = true;
        CloseRiskButton.gameObject.SetActive(false);
        TakeButton.gameObject.SetActive(false);
        TakeButton.interactable  = true;

        TryShowVideoAds();
    }
    //-----------------------------------------------------------
    private void TakeWin()
    {
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_Credits = m_Credits+m_WinSum;
        if(m_WinSum > 0 && m_Credits > 0)
        {
            m_Audio.PlayOneShot(TakeWon);
            CreditsText.text = m_Credits.ToString();
            AddTournamentsScore(m_WinSum);
            m_WinSum  = 0;

            WinText.text = m_WinSum.ToString();
            SetTournamentsWin(m_WinSum);
            SavePlayerStates();
        }  

        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// Lowers the stakes to what the player can afford, counting the unbanked win. The first loop
    /// lowers the bet index, stopping at 0. The second lowers the line count with that bet. With
    /// bets [1, 2, 5] at index 2, 9 lines and 20 credits: 5×9 = 45 is too much, 2×9 = 18 fits, so
    /// the index becomes 1. If no line count of at least 1 fits, GameOver runs and false is
    /// returned.
    /// </summary>
    private bool CheckCredits()
    {
        if(m_IsTournamentActive)
            return true;

        bool NotEnoughCredits = false;
        int TotalCredits = m_Credits + m_WinSum;
        for(int i = m_BetLineIndex; i >= 0; i --)
        {
            if(GetBetByIndex(i)*m_ActivePayLinesCount <= TotalCredits || i == 0 )
            {
                m_BetLineIndex = i;
                break;
            }
        }
        for(int i = m_ActivePayLinesCount; i >= 1; i --)
        {
            if(GetBet()*i <= TotalCredits )
            {
                m_ActivePayLinesCount = i;
                NotEnoughCredits      = true;
                break;
            }
        }

        UpdateBetLineControls();

        if(!NotEnoughCredits)
        {
            GameOver();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Disables every control and shows the game-over menu. In a tournament it shows the
    /// tournament-over menu with the final score instead.
    /// </summary>
    public void GameOver()
    {
        InfoButton.interactable     = false;
        AutoButton.gameObject.SetActive(false);
        AutoButton.interactable     = false;
        StopAutoButton.gameObject.SetActive(false);
        RiskButton.interactable     = false;
        DecBetLineButton.interactable  = false;
        IncBetLineButton.interactable  = false;
        DecLinesButton.interactable     = false;
        IncLinesButton.interactable     = false;
        TakeButton.interactable     = false;
        SpinButton.interactable     = false;
        StopSpinButton.interactable = false;
        m_ButtonsAudio.PlayOneShot(InfoClose);
        if(!m_IsTournamentActive)
        {
            m_MenuInfo.ShowGameOverMenu();
        }else
        {
            m_TournamentGame.GameOver();
            m_MenuInfo.ShowTournamentOverMenu(m_TournamentGame.GetScore());
        }
    }

    /// <summary>
    /// The debounce is used up even if the count is then out of range. Valid counts run from 1 to
    /// the number of lines. The old prefix of lines is hidden and the first _Count lines are shown.
    /// </summary>
    private void SetActivePayLinesCount(int _Count)
    {
        if(!IsButtonClickEnabled())
            return;


        if(_Count < 1 || _Count > m_PayLines.Length ) 
            return;
        
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        for(int i = 0; i < m_ActivePayLinesCount; i ++ ) 
            m_PayLines[i].HideLine();

        m_ActivePayLinesCount = _Count;

        for(int i = 0; i < m_ActivePayLinesCount; i ++ ) 
            m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);

        UpdateBetLineControls();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(Lines);
        SavePlayerStates();
    }

    /// <summary>
    /// Accepts only valid BetLineConfig indexes. It hides the won lines, refreshes the controls and
    /// the pay table, and saves.
    /// </summary>
    private void SetBetLineIndex(int _Index)
    {
        if(!IsButtonClickEnabled())
            return;

        if(_Index < 0 || _Index >= BetLineConfig.Length ) 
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
    /// Refreshes the bet texts and the +/- buttons. IsNotEnoughCredits blocks adding a line when
    /// all lines are active or one more line is too expensive: with a bet of 2, 5 lines and 11
    /// credits, 2×6 = 12 &gt; 11. IsIncBetLineEnabled, despite its name, blocks raising the bet.
    /// </summary>
    private void UpdateBetLineControls()
    {
        BetText.text     = (GetBet()*m_ActivePayLinesCount).ToString();
        LinesText.text   = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        bool IsNotEnoughCredits = false;
        if( m_ActivePayLinesCount == m_PayLines.Length 
            || GetBet() * (m_ActivePayLinesCount+1) > m_Credits )
        {
            IsNotEnoughCredits = true;
        }
        
        bool IsIncBetLineEnabled = false;
        if( m_BetLineIndex >= BetLineConfig.Length-1  
            || GetBetByIndex(m_BetLineIndex+1) * m_ActivePayLinesCount > m_Credits )
        {
            IsIncBetLineEnabled = true;
        }

        // Bets and lines can only change when idle: no autospin, bonus, won-line display or risk
        // round, no symbols moving, and no unbanked win.
        bool IsConfigUIEnabled = !m_IsAutoSpin 
                && !m_IsBonusGameActive 
                && !m_IsWonEffectEnabled
                && !m_IsRiskGameActive
                && m_SpinedSymbolsCount <= 0
                && m_WinSum == 0;

        IncLinesButton.interactable     = IsConfigUIEnabled && IsNotEnoughCredits == false;
        IncBetLineButton.interactable   = IsConfigUIEnabled && IsIncBetLineEnabled == false;
        DecLinesButton.interactable     = IsConfigUIEnabled && m_ActivePayLinesCount > 1 ;
        DecBetLineButton.interactable   = IsConfigUIEnabled && m_BetLineIndex > 0;

        // Keeps the lines beyond the active count hidden.
        for(int i=m_ActivePayLinesCount; i < m_PayLines.Length; i ++) 
            m_PayLines[i].HideLine();

    }

    /// <summary>
    /// Hides the base-game bet and credit UI and every pay line. Init calls this with false in
    /// tournament mode.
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

        if(!_IsVisible)
        {
            for(int i=0; i< m_PayLines.Length;i ++)
                m_PayLines[i].HideLine();
        }
    }

    /// <summary>
    /// Updates the pay table only while the info menu is active.
    /// </summary>
    private void TryUpdateMenuInfo()
    {
        if(!m_MenuInfo.isActiveAndEnabled)  return;
        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }
    //-----------------------------------------------------------
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        // Converts a [reel, row] coordinate to a position centred on the middle cell, using
        // integer halves of the grid size. With 5 reels and 3 rows, cell (2, 1) maps to (0, 0) and
        // cell (0, 1) to (-2.84, 0).
        Vector2 Pos = new Vector2((_Coord.x - ReelsCount/2)*CellSize.x,
                     (_Coord.y - SymbolsCount/2)*CellSize.y);
        return Pos;
    }

    /// <summary>
    /// Each call hands out the next label slot for the row, alternating around the centre. The
    /// counter values 0, 1, 2, 3, 4 give 0, -1, 1, -2, 2 slots, each slot being CellSize.y /
    /// LabelOnSymbol, which is 0.256 at the default size. The right-side method uses the same
    /// formula.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float SymbolHeight = CellSize.y / LabelOnSymbol;

        int Num = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex] = Num+1;

        if(Num%2 !=0 ) Num = -Num -1;
        return (float)Num/2 * SymbolHeight;
    }

    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float SymbolHeight = CellSize.y / LabelOnSymbol;

        int Num = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex] = Num+1;

        if(Num%2 !=0 ) Num = Num*(-1) -1;
        return (float)Num/2 * SymbolHeight;
    }
    //-----------------------------------------------------------
    private void CheckPayLines()
    {
        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();
        
        for(int i = 0; i < m_ActivePayLinesCount; i ++)
        {
            List<int>                _Indexes       = new List<int>();
            List<CSymbolAncientArk>  _Symbols       = new List<CSymbolAncientArk>();
            List<int>                _ScatterIndexes = new List<int>();
            List<CSymbolAncientArk>  _ScatterSymbols = new List<CSymbolAncientArk>();

            Vector2[]  LineCells = PayLinesConfig.GetLineCells(i);
            // The first cell in reading direction: index 0 for left to right, the last index
            // otherwise.
            int LineCellFirstIndex  = (CheckType==ECheckPayLinesType.LeftToRight)?0:LineCells.Length-1;

            CSymbolAncientArk Icon = m_Symbols[(int)LineCells[LineCellFirstIndex].x, (int)LineCells[LineCellFirstIndex].y];
            ESymbolTypeAncientArk IconType = Icon.GetSymbolType();
            // A leading wild sets no type, so the first non-wild symbol later on the line decides
            // what the line pays for.
            ESymbolTypeAncientArk IconPrevType  = IconType==ESymbolTypeAncientArk.ST_WILD?ESymbolTypeAncientArk.ST_INVALID:IconType;

            _Indexes.Add(LineCellFirstIndex);
            _Symbols.Add(Icon);
            if(IconType == ESymbolTypeAncientArk.ST_WILD)
            {
                _ScatterIndexes.Add(LineCellFirstIndex);
                _ScatterSymbols.Add(Icon);
            }

            // Extends the run while the cells are wilds or match the established type, and stops
            // at the first mismatch. Icon follows the last non-wild, so its minimum size and cost
            // price the run.
            for(int j = 1; j < LineCells.Length; j ++)
            {
                int LineCellTargetIndex  = (CheckType==ECheckPayLinesType.LeftToRight)?j:LineCellFirstIndex-j;
                CSymbolAncientArk    TargetIcon = m_Symbols[(int)LineCells[LineCellTargetIndex].x, (int)LineCells[LineCellTargetIndex].y];
                ESymbolTypeAncientArk TargetType = TargetIcon.GetSymbolType();

                if(IconPrevType != ESymbolTypeAncientArk.ST_INVALID && IconPrevType != TargetType && TargetType != ESymbolTypeAncientArk.ST_WILD)
                    break;
                if(TargetType != ESymbolTypeAncientArk.ST_WILD)
                {
                    IconPrevType = TargetType;
                    Icon = TargetIcon;
                }
                _Indexes.Add(LineCellTargetIndex);
                _Symbols.Add(TargetIcon);

                // The scatter run grows only while every cell so far is a wild. The list length
                // equals j only when nothing has broken that chain.
                if(TargetType == ESymbolTypeAncientArk.ST_WILD && _ScatterIndexes.Count == j)
                {
                    _ScatterIndexes.Add(LineCellTargetIndex);
                    _ScatterSymbols.Add(TargetIcon);
                }
            }

            int MinSize = Icon.GetMinSize();
            int MinSymbolSize = _Indexes.Count;
            int MinScatterSize = _ScatterIndexes.Count;

            // Without wilds, the scatter minimum defaults to the reel count. The line is skipped
            // only when both runs are shorter than their minimums.
            int MinScatterSymbolSize = GetReelsCount();
            if(MinScatterSize!=0)
                MinScatterSymbolSize = _ScatterSymbols[0].GetMinSize();
                
            if( MinSymbolSize < MinSize &&  MinScatterSize < MinScatterSymbolSize)
                continue;

            // The symbol run pays cost(length) × bet. The wild run pays cost(length) × bet ×
            // active lines. With a bet of 2, a symbol cost of 10 gives 20, while a wild cost of 5
            // with 9 lines gives 90, so the wild run would be recorded instead.
            int IconSum = Icon.GetCost(MinSymbolSize) * GetBet();
            int IconScatterSum = 0;
            if(MinScatterSize!=0)
            {
                IconScatterSum = _ScatterSymbols[0].GetCost(MinScatterSize) * GetBet() * m_ActivePayLinesCount;
            }

            if(IconSum > IconScatterSum)
            {
                float EffectShowTime = WonEffectTime;
                EWonType WonEvent = EWonType.WT_BASE;
                AudioClip Sound = IconsWonShort[(int)IconPrevType];
                if(MinSymbolSize >= ExtraWonEffectIconCount)
                {
                    EffectShowTime = ExtraWonEffectTime;
                    WonEvent = EWonType.WT_EXTRA;
                    Sound    = IconsWonLong[(int)IconPrevType];
                }
                // Greys the grid on the first win only, then highlights the winning symbols and
                // records the line with its show time and sound.
                SetGreyscaleIconMode();
                foreach(CSymbolAncientArk Symbol in _Symbols)
                    Symbol.ShowWonEffect(WonEvent);
                m_WonLines.Add(new CWonLineAncientArk(IconSum, m_PayLines[i], _Indexes, _Symbols, EffectShowTime, WonEvent, m_Audio, Sound));
                m_WinSum = m_WinSum+IconSum;
            }else
            {
                SetGreyscaleIconMode();
                foreach(CSymbolAncientArk Symbol in _Symbols)
                    Symbol.ShowWonEffect(EWonType.WT_BASE);
                m_WonLines.Add(new CWonLineAncientArk(IconScatterSum, m_PayLines[i], _ScatterIndexes, _ScatterSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, IconsWonShort[0]));
                m_WinSum = m_WinSum+IconScatterSum;
            }
        }

        // Counts every wild on the grid regardless of lines. The indexes are simply 0, 1, 2 and so
        // on, in the order the wilds are found.
        List<Vector2>                _SCCoords = new List<Vector2>();
        List<int>                    _SCIndexes = new List<int>();
        List<CSymbolAncientArk>      _SCSymbols = new List<CSymbolAncientArk>();
        int Count = 0;
        for(int ReelIndex = 0; ReelIndex < ReelsCount; ReelIndex ++)
        {
            for(int SymbolIndex = 0; SymbolIndex < SymbolsCount; SymbolIndex ++)
            {
                CSymbolAncientArk Icon = m_Symbols[ReelIndex,SymbolIndex];
                if(Icon.GetSymbolType() != ESymbolTypeAncientArk.ST_WILD)  continue;
                _SCCoords.Add(new Vector2(ReelIndex,SymbolIndex));
                _SCSymbols.Add(Icon);
                _SCIndexes.Add(Count++);
            }
        }

        // Enough wilds anywhere pay cost(count) × bet × active lines on a new scatter line. This
        // line is appended last, which HideWonEffect relies on to detect it. Take and Risk are
        // disabled because this win leads into the bonus round.
        if(_SCSymbols.Count > 0 && _SCSymbols[0].GetMinSize()<=Count)
        {
            SetGreyscaleIconMode();
            CPayLine ScatterLine = CreateScatterLine(_SCCoords);
            int IconSum = _SCSymbols[0].GetCost(Count) * GetBet() * m_ActivePayLinesCount;
            m_WonLines.Add(new CWonLineAncientArk(IconSum, ScatterLine, _SCIndexes, _SCSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio,IconsWonScatter));
            m_WinSum = m_WinSum+IconSum;

            TakeButton.interactable = false;
            RiskButton.interactable = false;
        }

        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);
        SavePlayerStates();

        // Outside tournaments, CheckCredits may lower the stakes or end the game, and ending the
        // game stops the flow here.
        if(!m_IsTournamentActive && !CheckCredits()) return;
        if(m_IsBonusGameActive)
            m_BonusGame.SetWinText(m_WinSum);
        // A spin with no wins that also ended the tournament stops here, because
        // CheckTournamentsGame has already shown game over.
        if(m_WonLines.Count == 0 && !CheckTournamentsGame()) return;

        if(!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }
        // With wins, Take and Risk are offered in manual mode and the timed line cycle starts.
        // Everything after that is driven by Update and HideWonEffect.
        if(m_WonLines.Count > 0)
        {
            if(!m_IsAutoSpin)
            {
                TakeButton.gameObject.SetActive(true);
                RiskButton.gameObject.SetActive(true);
            }

            m_IsWonEffectShowFirstTime = true;
            ShowAllWonEffects();
            return;
        }else if(m_IsBonusGameActive)
        {
            float ShowTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(ShowTime, ()=>{
                OnBonusEffectFinished();
            }));
        }else if(m_IsAutoSpin)
        {
            TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, ()=>{
                StartSpin();
            }));
        }
    }
    /// <summary>
    /// Greys all symbols only in grayscale mode and only while no won line has been recorded yet,
    /// so a single CheckPayLines pass greys the grid once.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        if(m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count!=0 )
            return;
        foreach(CSymbolAncientArk Symbol in m_Symbols)
        {
            if(Symbol!=null)
                Symbol.SetGrayScaleMode();
        }
    }
    /// <summary>
    /// Restarts the cycle at the first won line with a fresh timer. During the bonus round, the
    /// background music pauses while the lines are shown.
    /// </summary>
    private void ShowAllWonEffects()
    {
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0;
        m_WonLinesIndex = 0;

        if(m_IsBonusGameActive)
        {
            m_BonusBackAudio.Pause();
        }

        ShowWonEffect();
    }

    /// <summary>
    /// Stops any clip and resets every line and symbol to its base look. Grid cells can still be
    /// null before the first landing.
    /// </summary>
    private void HideAllWonEffects()
    {
        if(m_Audio.isPlaying)
        {
            m_Audio.Stop();
        }
        foreach(CPayLine PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }
        foreach(CSymbolAncientArk Symbol in m_Symbols)
        {
            if(Symbol!=null)
            {
                Symbol.SetBaseColor();
                Symbol.HideWonEffect();
            }
        }
    }

    /// <summary>
    /// Dims everything, then shows the current line for its own show time on the first pass, or for
    /// WonEffectShowSecondTime after that. A scatter line first clears the per-symbol effects left
    /// by earlier lines.
    /// </summary>
    private void ShowWonEffect()
    {
        SetDarkColor();
        CWonLineAncientArk WonLine = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = (m_IsWonEffectShowFirstTime?WonLine.GetShowTime():WonEffectShowSecondTime);

        if(WonLine.IsScatter())
        {
            foreach(CSymbolAncientArk Symbol in m_Symbols)
            {
                Symbol.HideWonEffect();
            }
        }

        WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Hides the current line and shows the next one. After the last line the pass ends, and
    /// IsScatter is true only if that last line was the scatter line.
    /// </summary>
    private void HideWonEffect()
    {
        m_WonEffectTime = 0;

        bool IsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        m_WonLinesIndex ++;
        if(m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }
        m_IsWonEffectEnabled = false;
        bool IsFirstTime = m_IsWonEffectShowFirstTime;
        m_IsWonEffectShowFirstTime = false;
        m_WonLinesIndex  = 0;

        foreach(CPayLine PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }
        if(m_IsBonusGameActive)
        {
            m_BonusBackAudio.Play();
        }

        // A scatter win grants free spins, or adds them during the bonus round, then opens the
        // bonus panel and saves. The flow resumes when OnHidedBonusPanel is called.
        if(IsScatter)
        {
            SetDarkColor();
            if(!m_IsBonusGameActive)
            {
                m_BonusSpinCount = BonusSpinCount;
            }else
            {
                m_BonusSpinCount = m_BonusSpinCount + BonusSpinCount;
            }
            m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
            if(m_IsTournamentActive && !m_IsBonusGameActive)
            {
                m_TournamentGame.SetUIVisible(false, true);
            }
            m_IsBonusGameActive = true;
            SavePlayerStates();
            return;
        }
        // After a pass, the bonus round runs the expansion, autospin banks and continues unless
        // the tournament ended, and manual play replays the lines. The Take/Risk blinking starts
        // only after the first full pass.
        if(m_IsBonusGameActive)
        {
            float ShowTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(ShowTime, ()=>{
                OnBonusEffectFinished();
            }));
        }
        else if(m_IsAutoSpin)
        {
            TakeWin();
            if(!CheckTournamentsGame()) return;
            StartCoroutine(DelayAction(AutoSpinTimeout, ()=>{
                StartSpin();
            }));
        }
        else
        {
            ShowAllWonEffects();
            if(IsFirstTime)
                PlayWaitingTakeWon();
        }
    }

    /// <summary>
    /// Dims the symbols only in grayscale mode. The pay-line labels are always dimmed.
    /// </summary>
    private void SetDarkColor()
    {
        if(m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach(CSymbolAncientArk Symbol in m_Symbols)
            {
                Symbol.SetDarkColor();
            }
        }
        foreach(CPayLine PayLine in m_PayLines)
        {
            PayLine.SetLabelDarkColor();
        }
    }

    /// <summary>
    /// Ends the bonus round. The panel is shown in its finished state, which later triggers
    /// OnHidedBonusPanel, and Take and Risk come back for the collected bonus win.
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
    /// Coroutine helper that runs _Callback after _DeltaTime seconds of scaled time. Most of the
    /// timed UI steps are chained through it.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    /// <summary>
    /// Expands the bonus symbol. For each reel that shows it, the other rows turn into that symbol
    /// one by one. Each active line then pays once. Returns the total animation time, or 0 when
    /// there is no expansion, so callers can wait before the next step.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        HideAllWonEffects();

        List<Vector2>                _SCCoords = new List<Vector2>();
        List<int>                    _SCIndexes = new List<int>();
        List<CSymbolAncientArk>      _SCSymbols = new List<CSymbolAncientArk>();

        for(int ReelIndex = 0; ReelIndex < ReelsCount; ReelIndex ++)
        {
            for(int SymbolIndex = 0; SymbolIndex < SymbolsCount; SymbolIndex ++)
            {
                CSymbolAncientArk Icon = m_Symbols[ReelIndex,SymbolIndex];
                if(Icon.GetSymbolType() != GetBonusIconType())  continue;
                
                _SCSymbols.Add(Icon);
                // Every matching symbol is kept, but only the first matching row per reel is
                // recorded, so _SCIndexes holds distinct reel indexes and its count is the number
                // of reels.
                if(_SCIndexes.Contains(ReelIndex))  continue;
                _SCCoords.Add(new Vector2(ReelIndex,SymbolIndex));
                _SCIndexes.Add(ReelIndex);
            }
        }

        int BonusIconCount = _SCIndexes.Count;
        
        // Returns 0 when fewer reels show the bonus symbol than its minimum size.
        if(BonusIconCount == 0 || BonusIconCount < _SCSymbols[0].GetMinSize())
            return 0;

        foreach(CSymbolAncientArk Symbol in m_Symbols)
        {
            Symbol.HideWonEffect();
        }

        if(m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach(CSymbolAncientArk Symbol in _SCSymbols)
            {
                Symbol.SetDefaultMode();
            }
        }

        RuntimeAnimatorController BonusAnimatorController = _SCSymbols[0].GetAnimatorController();
        float ShowTime = 0;
        // Greys all non-bonus symbols at once: ShowTime is still 0 here.
        for(int ReelIndex = 0; ReelIndex < ReelsCount; ReelIndex ++)
        {
            for(int SymbolIndex = 0; SymbolIndex < SymbolsCount; SymbolIndex ++)
            {
                CSymbolAncientArk Icon = m_Symbols[ReelIndex,SymbolIndex];
                if(Icon.GetSymbolType() == GetBonusIconType())  continue;
                StartCoroutine(DelayAction(ShowTime, ()=>{
                    Icon.SetGrayScaleMode();
                }));
            }
        }
        // Fills each bonus reel from the bottom row up, one cell per BonusSetingIconTimeout. With
        // 0.25 and two cells to fill on each of two reels, the steps land at 0.25, 0.5, 0.75 and
        // 1.0.
        foreach(Vector2 BonusCoord in _SCCoords)
        {
            for(int SymbolIndex = SymbolsCount-1; SymbolIndex  >= 0; SymbolIndex --)
            {
                CSymbolAncientArk Icon = m_Symbols[(int)BonusCoord.x,SymbolIndex];
                if(Icon.GetSymbolType() == GetBonusIconType())  continue;

                ShowTime = ShowTime + BonusSetingIconTimeout;

                StartCoroutine(DelayAction(ShowTime, ()=>{
                    Icon.SetDefaultMode();
                }));
                StartCoroutine(DelayAction(ShowTime, ()=>{
                    Icon.SetBonusAnimatorController(BonusAnimatorController);
                }));
                StartCoroutine(DelayAction(ShowTime, ()=>{
                    m_Audio.PlayOneShot(IconsSetBonus);
                }));
            }
        }

        
        //-- ShowLines
        List<CWonLineAncientArk> WonLines = new List<CWonLineAncientArk>();
        // Pays cost(reels) × bet for each active line, with no line multiplier. A cost of 20 with
        // a bet of 2 adds 40 per line, so 360 over 9 lines.
        int BonusIconSum = _SCSymbols[0].GetCost(BonusIconCount) * GetBet();

        List<CSymbolAncientArk>      _SPIcons = new List<CSymbolAncientArk>();
        // For each line, takes the line's cells on the bonus reels. Those symbols are the ones
        // being converted, so they get the bonus effect after the fill.
        for(int j=0; j<m_ActivePayLinesCount; j ++)
        {
            Vector2[]  LCoords  = PayLinesConfig.GetLineCells(j);

            List<CSymbolAncientArk>      _SSCSymbols = new List<CSymbolAncientArk>();
            for(int i=0; i<_SCCoords.Count; i ++)
            {
                Vector2 ScatterCord = _SCCoords[i];
                for(int k=0; k<LCoords.Length; k ++)
                {
                    if(ScatterCord.x != LCoords[k].x) continue;
                    CSymbolAncientArk Icon = m_Symbols[(int)LCoords[k].x,(int)LCoords[k].y];
                    _SSCSymbols.Add(Icon);
                    _SPIcons.Add(Icon);
                }
            }
            WonLines.Add(new CWonLineAncientArk(BonusIconSum, m_PayLines[j], _SCIndexes, _SSCSymbols, 0,  EWonType.WT_BONUS, m_Audio, IconsWonBonus));
        }

        for(int i=0; i<_SPIcons.Count;i ++)
        {
            CSymbolAncientArk SpecialIcon = _SPIcons[i];
            StartCoroutine(DelayAction(ShowTime + BonusPlayEffectTimeout, ()=>{
                SpecialIcon.ShowWonEffect(EWonType.WT_BONUS);
            }));
        }
        // Each line is shown in turn, BonusPlayEffectTimeout apart, and its payout is added to
        // m_WinSum and the displays at the moment it appears.
        for(int i=0; i<WonLines.Count;i ++)
        {
            CWonLineAncientArk Line = WonLines[i];
            ShowTime = ShowTime + BonusPlayEffectTimeout;
            StartCoroutine(DelayAction(ShowTime, ()=>{
                SetDarkColor();
            }));
            StartCoroutine(DelayAction(ShowTime, ()=>{
                Line.ShowWonEffect(false);
                m_WinSum = m_WinSum+BonusIconSum;
                WinText.text = m_WinSum.ToString();
                SetTournamentsWin(m_WinSum);
                m_BonusGame.SetWinText(m_WinSum);
            }));
            StartCoroutine(DelayAction(ShowTime + BonusPlayEffectTimeout, ()=>{
                Line.HideWonEffect(false);
            }));
        }

        // A final clear comes one step after the last line, and that time is what the caller waits
        // for.
        ShowTime = ShowTime + BonusPlayEffectTimeout;
        StartCoroutine(DelayAction(ShowTime, ()=>{
            HideAllWonEffects();
        }));
        SavePlayerStates();

        return ShowTime;
    }

    /// <summary>
    /// Ends the bonus round when no free spins remain. Otherwise it starts the next free spin.
    /// </summary>
    private void OnBonusEffectFinished()
    {
            if(m_BonusSpinCount<=0)
            {
                FinishBonusGame();
            }else
            {
                StartSpin();
            }
    }

    /// <summary>
    /// Enables Take and Risk and restarts the blinking loop, cancelling any pending repeat so two
    /// loops never run at once.
    /// </summary>
    private void PlayWaitingTakeWon()
    {
        TakeButton.interactable  = true;
        RiskButton.interactable  = true;
        m_IsWaitingEnabled = true;
        if(m_WaitingCoroutine != null)
            StopCoroutine(m_WaitingCoroutine);
        PlayWaitingEffect();
    }

    /// <summary>
    /// One blink cycle toggles the sprites at quarter points of PlayWaitingEffectTime: at 0, 0.5, 1
    /// and 1.5 seconds with the default 2. Take is lit on even steps. The cycle then schedules
    /// itself again until m_IsWaitingEnabled is cleared.
    /// </summary>
    private void PlayWaitingEffect()
    {
        if(!m_IsWaitingEnabled)
            return;
        float ShowTime = 0;
        int BlockingsCount = 4;
        for(int i = 0; i < BlockingsCount; i ++)
        {
            ShowTime = (PlayWaitingEffectTime/BlockingsCount)*i;
            bool IsTakeEnabled = (i%2==0);
            StartCoroutine(DelayAction(ShowTime, ()=>{
                SetTakeRiskButtonSprite(IsTakeEnabled,!IsTakeEnabled);
            }));
        }
        m_Audio.PlayOneShot(WaitingTakeWon);

        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, ()=>{
                PlayWaitingEffect();
            }));
    }

    /// <summary>
    /// Both sprites are reset to enabled before the flag is cleared, because
    /// SetTakeRiskButtonSprite ignores calls once the flag is false.
    /// </summary>
    private void StopWaitingEfect()
    {
        SetTakeRiskButtonSprite(true,true);
        m_IsWaitingEnabled = false;
    }

    /// <summary>
    /// Does nothing unless blinking is active, so any sprite changes still queued after
    /// StopWaitingEfect have no effect.
    /// </summary>
    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if(!m_IsWaitingEnabled)
            return;
        TakeButton.image.sprite = (_IsTakeEnabled)?TakeButtonEnabledSprite:TakeButtonDisabledSprite;
        RiskButton.image.sprite = (_IsRiskEnabled)?RiskButtonEnabledSprite:RiskButtonDisabledSprite;
    }

    /// <summary>
    /// Outside tournaments, the bonus state goes to ObscuredPrefs and the lines, bet, win and
    /// credits go to UserManager. In tournaments, the win and bonus state go to the tournament game
    /// instead.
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
        }else
        {
            m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
        }
    }

    /// <summary>
    /// Outside tournaments, each value falls back to a default when its key is missing, and the
    /// line count always comes from UserManager.MaxLines. In tournaments, credits are reset to
    /// DefaultCredits, the bet comes from the tournament data, and the tournament's score, spins
    /// and time are restored.
    /// </summary>
    private void LoadPlayerStates()
    {
        Debug.Log("m_ActivePayLinesCount="+m_ActivePayLinesCount);
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
        if(!m_IsTournamentActive)
        {
            m_Credits = ObscuredPrefs.HasKey("Credits")?ObscuredPrefs.GetInt("Credits"):DefaultCredits; 
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex")?ObscuredPrefs.GetInt("BetIndex"):DefaultBetIndex; 
            m_WinSum = ObscuredPrefs.HasKey("WinSum")?ObscuredPrefs.GetInt("WinSum"):0; 
        
            m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive")?ObscuredPrefs.GetBool("IsBonusGameActive"):false; 
            m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType")?ObscuredPrefs.GetInt("BonusIconType"):(int)ESymbolTypeAncientArk.ST_INVALID; 
            m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount")?ObscuredPrefs.GetInt("BonusSpinCount"):0; 
        }else
        {
            //-- Check Tournament States
            CCurrentTournamentData Data = UserManager.Instance.GetCurrentTournament();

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

    /// <summary>
    /// Shows at most one video ad per finished bonus round, when the player takes or closes the
    /// win.
    /// </summary>
    private void TryShowVideoAds()
    {
        if(!m_WasBonusGamePlaing) return;
        m_WasBonusGamePlaing = false;
        if(m_AdsSystem!=null)
            m_AdsSystem.ShowVideo();
    }
    
    /// <summary>
    /// Accepts a click only when ButtonDisabledTime has passed since the last accepted one, and
    /// restarts the window. A second click within 0.3 s is ignored.
    /// </summary>
    private bool IsButtonClickEnabled()
    {
        if(m_ButtonDisabledTimeout < ButtonDisabledTime)
            return false;
        m_ButtonDisabledTimeout = 0;
        return true;
    }

    private void SetTournamentsWin(int _Win)
    {
        if(!m_IsTournamentActive)
            return;
        m_TournamentGame.SetWin(_Win);
    }

    private void AddTournamentsScore(int _Score)
    {
        if(!m_IsTournamentActive)
            return;
        m_TournamentGame.AddScore(_Score);
    }

    /// <summary>
    /// Ends a tournament that cannot continue, but never during the bonus round. It stops autospin
    /// and returns false so the caller halts its flow.
    /// </summary>
    private bool CheckTournamentsGame()
    {
        if(m_IsTournamentActive && !m_IsBonusGameActive && !m_TournamentGame.CanContinueGame() )
        {
            m_IsAutoSpin = false;
            GameOver();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Ignores the time-up signal while won lines are still showing, reels are moving or the bonus
    /// round is active. Otherwise it checks for the end of the tournament at once.
    /// </summary>
    public override void OnTournamentTimeFinushed()
    {
        if(m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount>0 || m_IsBonusGameActive) return;
        CheckTournamentsGame();
    }
}
