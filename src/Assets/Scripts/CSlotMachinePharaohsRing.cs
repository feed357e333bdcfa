/*
 * Runs one slot machine screen: it spins either a base or a bonus set of reels, records every
 * symbol the reels report as landed, scores the active pay lines and the ST_WILD symbols it treats
 * as scatters, and then takes the player through win animations, the take-or-risk choice,
 * free-spin bonus rounds and auto spin. Start loads the saved state and then calls Init. StartSpin
 * takes the stake and starts the reels, which call back OnSymbolFinished for each landed symbol
 * and OnSymbolStopped for each stopped one. When the last symbol stops, CheckPayLines fills
 * m_WonLines, and Update times each line's effect and calls HideWonEffect, which then opens the
 * bonus panel, runs the bonus symbol expansion, starts the next auto spin or waits for Take or
 * Risk. Credits, bet, line count, win sum and bonus progress are shared by all these steps and
 * written by SavePlayerStates, either to ObscuredPrefs and UserManager or, while a tournament is
 * active, to the tournament object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
[RequireComponent(typeof(AudioSource))]
public class CSlotMachinePharaohsRing : CSlotMachineBase
{
    /// <summary>
    /// World size of one reel cell. CoordToPos multiplies grid coordinates by it, and the label
    /// offset methods divide its height by LabelOnSymbol to get the spacing between labels.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.42f, 1.28f);
    public static int LabelOnSymbol = 5; // Label позиций на отдельно взятом символе

    /// <summary>
    /// Sets the direction pay lines are read in CheckPayLines and the order reels start in
    /// StartSpin. With RightToLeft the last reel starts first and each line is scored from its last
    /// cell.
    /// </summary>
    public ECheckPayLinesType CheckType;
    /// <summary>
    /// Used only by LoadPlayerStates, and only when no "BetIndex" has been saved.
    /// </summary>
    public int DefaultBetIndex;

    /// <summary>
    /// Base and bonus reel sets are both initialised in InitReels, which reads the first ReelsCount
    /// entries of each array. Only the set chosen by SetCurrentReel is visible and driven.
    /// </summary>
    public CReelPharaohsRing[] BaseReel;
    public CReelPharaohsRing[] BonusReel;
    /// <summary>
    /// Refers to either m_Reels_Base or m_Reels_Bonus. Spinning, stopping and the scatter extension
    /// all go through this array, so it must be set before the first spin.
    /// </summary>
    private CReelPharaohsRing[] m_Reels;
    private CReelPharaohsRing[] m_Reels_Base;
    private CReelPharaohsRing[] m_Reels_Bonus;

    public CPayLine PayLineBase;
    public CPayLineConfig PayLinesConfig;
    /// <summary>
    /// One line object per configured pay line. Entries 0 to m_ActivePayLinesCount-1 are the lines
    /// that are bet on and scored.
    /// </summary>
    private CPayLine[] m_PayLines;

    public CMenuInfo m_MenuInfo;

    /// <summary>
    /// Grid of landed symbols indexed [reel, row], filled by OnSymbolFinished and read by all
    /// scoring code. Entries stay null until a reel has reported for the first time, which is why
    /// some loops check for null.
    /// </summary>
    private CSymbolPharaohsRing[,] m_Symbols;

    /// <summary>
    /// Sum of the symbol counts returned by each reel's StartSpin, lowered once per
    /// OnSymbolStopped. A value above zero means a spin is still running; UpdateBetLineControls and
    /// OnTournamentTimeFinushed rely on this.
    /// </summary>
    private int m_SpinedSymbolsCount;
    /// <summary>
    /// Number of symbols landed on each reel in the current spin. When an entry reaches
    /// SymbolsCount, OnSymbolFinished treats that reel as done.
    /// </summary>
    private int[] m_SpinedReels;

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
    /// Bet per line for each bet index. m_BetLineIndex selects the entry, and SetBetLineIndex
    /// rejects any index outside the array.
    /// </summary>
    public int[] BetLineConfig;

    public CBonusGamePharaohsRing m_BonusGame;
    public CRiskGamePharaohsRing m_RiskGame;
    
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
    public AudioClip ExtraBetActivation;
    public AudioClip ExtraBetDeactivation;
    
    public GameObject ButtonsAudio;
    public List<AudioClip> Scatters;
    public List<AudioClip> IconsWonShort;
    public List<AudioClip> IconsWonLong;
    public AudioClip IconsWonScatter;
    public AudioClip IconsWonBonus;
    public AudioClip IconsSetBonus;
    public AudioClip RiskWon;
    public AudioClip RiskLost;
    public AudioClip WaitingTakeWon;
    private AudioSource m_Audio;
    public GameObject BonusBackgroundGroup;
    private AudioSource m_BonusBackAudio;
    [HideInInspector]
    public AudioSource m_ButtonsAudio;

    /// <summary>
    /// Optional. Every use is guarded by a null check, so the scene runs without ads.
    /// </summary>
    public CAdsSystem m_AdsSystem = null;
    public Image BottonPanel;
    public Sprite BottonPanelDefault;
    public Sprite BottonPanelExtraBet;
    /// <summary>
    /// Subtracted from the ReelStop clip length to time CheckPayLines after the last symbol stops,
    /// so results can appear before the stop sound ends.
    /// </summary>
    public float MinusDelayAfterSpin;

    public int DefaultCredits = 1000;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;

    /// <summary>
    /// Reel offset range. Start replaces both values with ones from UserManager. Random.Range with
    /// ints excludes the upper bound, so -5 and 5 give offsets from -5 to 4.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;

    /// <summary>
    /// StartSpin keeps the random offset only when Random.Range(0,100) is below this value;
    /// otherwise the reel picks an offset without a scatter. With 2, only the rolls 0 and 1 out of
    /// 100 leave a scatter possible.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2; // Процент выпадания Scatter в бонусной
    /// <summary>
    /// Reel number i in start order begins spinning ReelDelayTime * i seconds after the first.
    /// </summary>
    public float ReelDelayTime = 0.4f;
    /// <summary>
    /// Seconds Update waits after a manual spin starts before showing StopSpinButton.
    /// </summary>
    public float ShowStopSpinButtonTimeOut = 1.6f;
  
    /// <summary>
    /// True during the first pass over the win lines, when each line uses its own show time. Later
    /// passes use WonEffectShowSecondTime.
    /// </summary>
    private bool m_IsWonEffectShowFirstTime = true;
    /// <summary>
    /// A base line win with at least this many matched symbols gets the long clip, the WT_EXTRA
    /// effect and ExtraWonEffectTime.
    /// </summary>
    private int ExtraWonEffectIconCount = 5;
    /// <summary>
    /// Debounce window for IsButtonClickEnabled, in seconds.
    /// </summary>
    private float ButtonDisabledTime = 0.3f;
    private float WonEffectShowSecondTime = 1.0f;
    private float WonEffectTime = 2.0f;
    private float ExtraWonEffectTime = 4.0f;
    private float ScatterEffectTime = 6.0f;
    [HideInInspector]
    public bool IsExtraBetActive = true;
    /// <summary>
    /// Free spins given when a scatter win finishes its effect. They replace the count outside a
    /// bonus and are added to it inside one.
    /// </summary>
    public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    public float AutoSpinTimeout = 0.5f;
    public float ExitTimeout = 1.0f;

    /// <summary>
    /// Length of one blink cycle of the Take and Risk sprites in PlayWaitingEffect.
    /// </summary>
    private float PlayWaitingEffectTime = 2f;

    /// <summary>
    /// Money and bonus state are kept in obscured types and written out by SavePlayerStates.
    /// </summary>
    private ObscuredInt m_Credits = 0;
    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;
    private ObscuredInt m_WinSum = 0;
    /// <summary>
    /// -1 is also the value loaded when nothing has been saved.
    /// </summary>
    private ObscuredInt m_BonusIconType = -1; // ESymbolTypePharaohsRing
    private ObscuredInt m_BonusSpinCount = 0;

    /// <summary>
    /// One counter per row for each side. Each call to a label offset method moves its counter on,
    /// so lines whose labels share a row are spread apart. Only InitPayLines resets them.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;
    private int[] m_RightLabelPositionYOffsets;

    /// <summary>
    /// Win lines from the last CheckPayLines, in the order they are animated. m_WonLinesIndex
    /// points to the line currently shown.
    /// </summary>
    private List<CWonLinePharaohsRing> m_WonLines;
    private int m_WonLinesIndex;
    /// <summary>
    /// While true, Update counts m_WonEffectTime and calls HideWonEffect when the current line's
    /// time runs out.
    /// </summary>
    private bool m_IsWonEffectEnabled;

    /// <summary>
    /// Grows in Update up to ButtonDisabledTime and is reset to zero by each accepted click.
    /// </summary>
    private float m_ButtonDisabledTimeout;
    private float m_WonEffectTime;
    private float m_EffectTimeout;
    /// <summary>
    /// Set by a manual spin so that Update shows StopSpinButton after ShowStopSpinButtonTimeOut.
    /// </summary>
    private bool m_CanShowStopSpinButton;
    private float m_ShowStopSpinButtonTime;
    private bool m_IsAutoSpin;
    private ObscuredBool m_IsBonusGameActive;
    /// <summary>
    /// Set when a bonus round ends and used once by TryShowVideoAds. A paid spin clears it without
    /// showing a video.
    /// </summary>
    private bool m_WasBonusGamePlaing;
    private bool m_IsRiskGameActive;
    /// <summary>
    /// Number of ST_WILD symbols landed so far in the current spin.
    /// </summary>
    private int m_ScatterCount;
    /// <summary>
    /// Allows the scatter extension of the remaining reels once per spin. StopSpin and the
    /// extension itself clear it.
    /// </summary>
    private bool m_CanContinueSpin;
    /// <summary>
    /// Gates the Take/Risk blink. SetTakeRiskButtonSprite ignores calls while it is false, and
    /// PlayWaitingEffect stops rescheduling itself.
    /// </summary>
    private bool m_IsWaitingEnabled;
    private Coroutine m_WaitingCoroutine;
    /// <summary>
    /// Gates the grey and dark colouring of symbols in SetGreyscaleIconMode, SetDarkColor and
    /// CheckBonusGameIcon.
    /// </summary>
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    public GameObject DebugPanel=null;

    public ObscuredBool m_IsTournamentActive = false;
    public CTournamentGame m_TournamentGame = null;
    /// <summary>
    /// Bet per line used in place of BetLineConfig while a tournament is active; loaded from the
    /// tournament data.
    /// </summary>
    private int m_TournamentBet = 10;

    private void Start()
    {
        if (m_AdsSystem!=null)
            m_AdsSystem.ShowBanners();
        // Disables screen sleep while this scene runs. The low frame rate below lasts only until
        // the end of Init, which sets 40 with vsync.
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

        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;
        
        // The key has to be set before LoadPlayerStates reads any ObscuredPrefs value.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
        // Loading comes before Init because Init decides which reels to show and whether to resume
        // a bonus from the loaded values.
        LoadPlayerStates();
        Init();
    }

    private void Init()
    {
        // Pay lines come before reels and symbols. InitReels picks the reel set from the loaded
        // bonus flag, and SetStatusExtraBetActive goes through both reel sets' symbols, so reels
        // must exist first.
        InitPayLines();
        InitReels();
        SetStatusExtraBetActive();
        InitSymbols();
        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);
        m_MenuInfo.Init(this);

        SetBaseGameControlsVisible(!m_IsTournamentActive);

        // Resumes a saved bonus round: with free spins left the bonus UI is restored and a spin
        // starts at once; with none left the bonus is dropped and the base reels are shown again
        // in place of the bonus reels that InitReels selected.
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

        // A win saved outside a bonus round while waiting for Take or Risk is credited on load, so
        // it is neither lost nor offered again.
        if (!m_IsBonusGameActive && m_WinSum > 0)
        {
            m_Credits += m_WinSum;
            AddTournamentsScore(m_WinSum);
            m_WinSum = 0;
        }

        WinText.text = m_WinSum.ToString();
        CreditsText.text = m_Credits.ToString();
        // This value leaves out the extra bet; UpdateBetLineControls below rewrites BetText with
        // the doubling included.
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        BetLineText.text = GetBet().ToString();
        UpdateBetLineControls();

        m_WonLines = new List<CWonLinePharaohsRing>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;

        // Normal rendering settings come back only after all setup work is done.
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    private void Update()
    {
        // Update runs three independent timers: the click debounce, the delay before the stop
        // button appears, and the show time of the current win line.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
            m_ButtonDisabledTimeout += Time.deltaTime;

        if (m_CanShowStopSpinButton)
        {
            m_ShowStopSpinButtonTime += Time.deltaTime;
            if(m_ShowStopSpinButtonTime>ShowStopSpinButtonTimeOut)
            {
                StopSpinButton.gameObject.SetActive(true);
                m_ShowStopSpinButtonTime = 0;
                m_CanShowStopSpinButton = false;
            }
        }

        if (!m_IsWonEffectEnabled)
            return;

        m_WonEffectTime += Time.deltaTime;
        // When the current line's time runs out, HideWonEffect moves to the next line or ends the
        // cycle.
        if (m_WonEffectTime > m_EffectTimeout)
            HideWonEffect();
    }

    public void StartSpin()
    {
        // Resets per-spin scatter tracking and any running win animation before the stake is
        // taken.
        m_ScatterCount = 0;
        m_CanContinueSpin = true;

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // The cost of a spin depends on the mode: a bonus spin uses up one free spin, a tournament
        // spin is counted by the tournament object, and a normal spin takes bet * lines, doubled
        // with the extra bet. For example, a bet of 5 on 20 lines with the extra bet costs 200.
        if(m_IsBonusGameActive)
        {
            // Lowered before the reels start, so the count saved below already includes this spin.
            m_BonusSpinCount--;
            m_BonusGame.SetSpinCountText(m_BonusSpinCount);
        }
        else if(m_IsTournamentActive)
        {
            m_TournamentGame.Spin();
        }
        else
        {
            m_Credits -= GetBet()*m_ActivePayLinesCount* (IsExtraBetActive ? 2 : 1);
            CreditsText.text = m_Credits.ToString();
            m_WasBonusGamePlaing = false;
        }

        SpinButton.interactable = false;

        // Only manual spins outside a bonus offer the stop button, after the timeout counted in
        // Update, and show AutoButton so auto spin can be turned on during the spin.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;
        int ReelCount = m_Reels.Length;
        for (int i = 0; i < ReelCount; ++i)
        {
            // In RightToLeft mode the reels are started from the last index down, so the reel
            // nearest the scoring side gets the shortest delay.
            int CurReelIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : ReelCount - 1 - i;

            int Offset = UnityEngine.Random.Range(RandMin,RandMax);
            // In a bonus round the random offset is usually swapped for one that lands no scatter;
            // see ChanceGetScatterInBonusGame.
            if(m_IsBonusGameActive && UnityEngine.Random.Range(0,100) >= ChanceGetScatterInBonusGame)
            {
                Offset = m_Reels[CurReelIndex].GetSpinOffsetWithoutScatter(Offset);
            }

            // Each reel returns how many symbols it will report, and OnSymbolStopped counts these
            // down to detect the end of the spin.
            m_SpinedSymbolsCount += m_Reels[CurReelIndex].StartSpin(SpinTime,
                    SpinSpeed, ReelDelayTime*i,Offset);
            m_SpinedReels[i] = 0;
        }
        UpdateBetLineControls();
        // Saved after the stake and free-spin count have changed, so a reload does not give the
        // spin back.
        SavePlayerStates();

        // Bonus rounds use the bonus background audio, not the spin sound.
        if(!m_IsBonusGameActive)
            m_Audio.PlayOneShot(ReelSpin);
    }

    /// <summary>
    /// Stops the reels early after a player request. Clearing m_CanContinueSpin keeps a later
    /// scatter from extending the spin; the reels still report their symbols through the usual
    /// callbacks.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();

        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;

        for (int i = 0; i < m_Reels.Length; ++i)
        {
            m_Reels[i].StopSpin();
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
    /// In a tournament every index maps to the same tournament bet, so changes to the bet index
    /// have no effect on the stake there.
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

    public void SetBonusIconType(ESymbolTypePharaohsRing _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypePharaohsRing GetBonusIconType()
    {
        return (ESymbolTypePharaohsRing)((int)m_BonusIconType);
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    private void InitReels()
    {
        m_Reels_Base = new CReelPharaohsRing[ReelsCount];
        m_Reels_Bonus = new CReelPharaohsRing[ReelsCount];

        m_SpinedReels = new int[ReelsCount];
        //Base Reels
        for (int i = 0; i < ReelsCount; ++i)
        {
            CReelPharaohsRing Reel = BaseReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(transform);
            // Each reel starts at a random offset within RandMin to RandMax-1, so the first screen
            // varies between loads.
            Reel.MoveOn(UnityEngine.Random.Range(RandMin,RandMax));
            m_Reels_Base[i] = Reel;
        }
        //Bonus_Reels
        for (int i = 0; i < ReelsCount; ++i)
        {
            CReelPharaohsRing Reel = BonusReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(transform);
            Reel.MoveOn(UnityEngine.Random.Range(RandMin,RandMax));
            m_Reels_Bonus[i] = Reel;
        }

        // Chooses the visible set from the loaded bonus flag; Init may switch back to the base set
        // if no free spins are left.
        SetCurrentReel(m_IsBonusGameActive);
    }

    /// <summary>
    /// Points m_Reels at the chosen set and toggles the symbol objects of both sets. The reel
    /// objects themselves stay active.
    /// </summary>
    public void SetCurrentReel(bool IsBonusGameActive)
    {
        if(!IsBonusGameActive)
        {
            Debug.Log("SET BASE REELS");
            m_Reels = m_Reels_Base;
            SetVisibleStatusReel(m_Reels_Base,true);
            SetVisibleStatusReel(m_Reels_Bonus,false);
        }
        else
        {
            Debug.Log("SET BONUS REELS");
            m_Reels = m_Reels_Bonus;
            SetVisibleStatusReel(m_Reels_Base,false);
            SetVisibleStatusReel(m_Reels_Bonus,true);
        }
    }

    private void SetVisibleStatusReel(CReelPharaohsRing[] ReelList, bool IsVisible)
    {
        foreach(CReelPharaohsRing Reel in ReelList)
        {
            foreach(CSymbolPharaohsRing Symbol in Reel.m_Symbols)
            {
                Symbol.gameObject.SetActive(IsVisible);
            }
        }
    }

    private void InitPayLines()
    {
        // The counters start at zero, so the first label asked for on each row sits at the row
        // centre.
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];
        for (int i = 0; i < SymbolsCount; ++i)
        {
            m_LeftLabelPositionYOffsets[i] = 0;
            m_RightLabelPositionYOffsets[i] = 0;
        }
        int lPayLinesCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[lPayLinesCount];
        for (int i = 0; i < lPayLinesCount; ++i)
        {
            CPayLine lLine = GameObject.Instantiate<CPayLine>(PayLineBase);
            // Ordinary lines are created with the sixth argument false; CreateScatterLine passes
            // true for its line.
            lLine.Init(this, i, lPayLinesCount, PayLinesConfig.GetLineColor(i),
                PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX,true,true);
            lLine.GetComponent<Transform>().SetParent(transform);
            m_PayLines[i] = lLine;
        }
    }

    /// <summary>
    /// Builds a line through the given scatter cells for a scatter win. It is not stored in
    /// m_PayLines, so the loops over m_PayLines do not reach it.
    /// </summary>
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine lLine = GameObject.Instantiate<CPayLine>(PayLineBase);
        lLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(),
            _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX,true,true);
        lLine.GetComponent<Transform>().SetParent(transform);
        return lLine;
    }

    private void InitSymbols()
    {
        // The grid is empty until the first spin reports symbols.
        m_Symbols = new CSymbolPharaohsRing[ReelsCount, SymbolsCount];
    }

    /// <summary>
    /// Called by a reel each time one of its symbols lands in row _SymbolIndex; indices outside the
    /// visible rows are ignored. When all visible rows of a reel are filled, it picks the stop
    /// sound and, once two scatters are down, may extend the spin of the later reels.
    /// </summary>
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolPharaohsRing _Symbol)
    {
        if ((_SymbolIndex < 0) || (_SymbolIndex >= SymbolsCount))
        {
            return;
        }

        m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
        ++m_SpinedReels[_ReelIndex];

        // ST_WILD symbols are counted here as scatters.
        if (_Symbol.GetSymbolType() == ESymbolTypePharaohsRing.ST_WILD)
        {
            ++m_ScatterCount;
        }

        int TotalReels = m_Reels.Length;

        if (m_SpinedReels[_ReelIndex] == SymbolsCount)
        {
            bool lIsScatter = false;
            for (int i = 0; i < SymbolsCount; ++i)
            {
                if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypePharaohsRing.ST_WILD)
                {
                    lIsScatter = true;
                    break;
                }
            }

            // A scatter sound plays when this reel shows a scatter and the reels still to come
            // could bring the total to three. Example with 5 reels: after reel index 2 with one
            // scatter so far, 1 + 5 - 2 - 1 = 3, so Scatters[0] plays.
            bool lIsNeedDelay = (lIsScatter == true)
                                && (m_ScatterCount +  TotalReels - _ReelIndex - 1 >= 3);

            // Scatters is indexed by the number of scatters landed so far, so it needs a clip for
            // each count that can occur.
            AudioClip lClip = lIsNeedDelay == true ? Scatters[m_ScatterCount - 1] : ReelStop;
            m_Audio.PlayOneShot(lClip);
            // After the second scatter, each reel after this one in array order keeps spinning for
            // a staggered extra time: with ScatterSpinTime 1.5 they get 1.5, 2.25, 3.0 and so on.
            // This happens once per spin, and the bonus spin sound follows after the scatter clip
            // ends.
            if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < TotalReels - 1)
            {
                StartCoroutine(DelayAction(lClip.length, delegate
                {
                    m_Audio.Stop();
                    m_Audio.PlayOneShot(ReelSpinBonus);
                }));
                float lSpinTime = ScatterSpinTime;
                for (int i = _ReelIndex; i < TotalReels - 1; ++i)
                {
                    m_Reels[i + 1].СontinueSpin(lSpinTime, ScatterSpinSpeed);
                    lSpinTime += ScatterSpinTime/2.0f;
                }

                m_CanContinueSpin = false;
            }
        }
    }

    /// <summary>
    /// Counts down the symbols still moving. Only the last one schedules CheckPayLines, delayed by
    /// the stop sound length minus MinusDelayAfterSpin.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolPharaohsRing _Symbol)
    {
        m_SpinedSymbolsCount --;

        if (m_SpinedSymbolsCount > 0)
            return;
        m_Audio.Stop();
        StartCoroutine(DelayAction(ReelStop.length-MinusDelayAfterSpin, delegate
        {
            CheckPayLines();
            StopSpinButton.gameObject.SetActive(false);
            m_CanShowStopSpinButton = false;
        }));

    }

    /// <summary>
    /// Called when the bonus panel closes. A finished bonus clears the bonus state, marks a video
    /// ad as due and asks the player to Take or Risk. A panel shown during a running bonus (extra
    /// free spins) first replays the bonus symbol expansion on the current screen and then spins.
    /// Entering a new bonus spins at once.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive,bool _IsBonusGameFinished)
    {
        bool lIsBonusGameActive = _IsBonusGameActive;
        // Set before saving so a reload resumes or skips the bonus correctly.
        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_IsAutoSpin = false;

        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypePharaohsRing.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else if(lIsBonusGameActive)
        {
            float time = CheckBonusGameIcon();
            StartCoroutine(DelayAction(time, delegate
            {
                StartSpin();
            }));
        }
        else
        {
            StartSpin();
        }
    }

    /// <summary>
    /// Locks Take and Risk while a card result is pending; OnRiskGameFinished unlocks them.
    /// </summary>
    public void OnRiskGameCardSelected()
    {
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    /// <summary>
    /// Handles the card result. A loss sets the win to zero and leaves only the close button. A win
    /// doubles it, so 150 becomes 300. A dead heat keeps the sum and only restarts the Take/Risk
    /// prompt.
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
                return;
            m_WinSum *= 2;
            WinText.text = m_WinSum.ToString();
            SetTournamentsWin(m_WinSum);
            SavePlayerStates();
            m_Audio.PlayOneShot(RiskWon);
        }
    }

    /// <summary>
    /// After the risk panel closes, credits and tournament limits are checked again, which may end
    /// the game.
    /// </summary>
    public void OnRiskGameHided()
    {
        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// The scene change waits ExitTimeout seconds so the close sound can play, and ads are shut
    /// down before the new scene loads.
    /// </summary>
    public override void ExitToLobby()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate
        {
            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();
            SceneManager.LoadScene("Lobby");
        }));
    }

    public override void ExitToFreeCredits()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate
        {
            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();
            UserManager.Instance.SetPreviorsScene("Slot1");
            SceneManager.LoadScene("FreeCredits");
        }));
    }

    public override void ExitToTournaments()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate
        {
            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();
            SceneManager.LoadScene("TournamentsMenu");
        }));
    }

    /// <summary>
    /// At UserManager's MaxLines without the extra bet, an increase turns on the extra bet in place
    /// of adding a line; SetActivePayLinesCount still rejects counts above the number of configured
    /// lines.
    /// </summary>
    public void IncActivePayLines()
    {
        if(m_ActivePayLinesCount==UserManager.Instance.MaxLines && !IsExtraBetActive)
        {
            m_Audio.PlayOneShot(ExtraBetActivation);
            IsExtraBetActive=true;
            SetStatusExtraBetActive();
            UpdateBetLineControls();
        }
        else
        {
            SetActivePayLinesCount(m_ActivePayLinesCount + 1);
        }
        
    }

    /// <summary>
    /// Reverses IncActivePayLines: the first decrease turns the extra bet off, and further ones
    /// remove lines down to a minimum of one.
    /// </summary>
    public void DecActivePayLines()
    {
        if (IsExtraBetActive)
        {
            m_Audio.PlayOneShot(ExtraBetDeactivation );
            IsExtraBetActive = false;
            SetStatusExtraBetActive();
            UpdateBetLineControls();
        }
        else
        {
            SetActivePayLinesCount(m_ActivePayLinesCount - 1);
        }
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
    /// Forces a bonus round with one free spin. ShowPanel is passed the bonus flag from before this
    /// call, in the same order used by HideWonEffect, and the flag is set afterwards.
    /// </summary>
    public void OnCheatBonusButtonClick()
    {
        m_BonusSpinCount = 1;
        m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
        if(m_IsTournamentActive && !m_IsBonusGameActive)
        {
            m_TournamentGame.SetUIVisible(false,true);
        }
        m_IsBonusGameActive = true;
    }

    public void OnCheatSwitchEffectButtonClick()
    {
       DebugPanel.SetActive(!DebugPanel.activeSelf);
    }

    /// <summary>
    /// The win cycle is stopped so the info menu is not shown over a running animation.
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
    /// Auto spin takes effect when the current spin's result is processed: CheckPayLines and
    /// HideWonEffect then bank the win and start the next spin instead of waiting for the player.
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
    /// If a win animation is running, the Take, Risk and Spin controls that auto spin skipped are
    /// restored; otherwise AutoButton comes back.
    /// </summary>
    public void OnStopAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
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
    /// An open risk game is closed first, so the current win sum is banked as it stands after the
    /// risk results.
    /// </summary>
    public void OnTakeButtonClick()
    {
        if (!IsButtonClickEnabled())
            return;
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
    /// Starts the risk game on the current win. The Take/Risk blink and the win animation are
    /// stopped so the card panel is shown on its own.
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
    /// Closes the risk game and hides Take and Risk while resetting them to interactable, ready for
    /// the next prompt. A video may follow if a bonus round has just ended.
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

    /// <summary>
    /// Banks the current win into credits and then checks whether another spin is affordable or the
    /// tournament may continue. The score, display and save are updated only when there was a win.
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
    /// Lowers the bet, then the line count, until the next spin fits in credits plus the pending
    /// win. Example: credits 30, bets [1,2,5] at index 2, 20 lines, extra bet: 200 and 80 do not
    /// fit, so index 0 is taken; then 1 * i * 2 &lt;= 30 gives 15 lines. If not even one line fits,
    /// the game ends and false is returned. Tournaments skip this check.
    /// </summary>
    private bool CheckCredits()
    {
        if (m_IsTournamentActive)
            return true;

        bool lIsEnableAutoSpin = false;
        int lTempCredits = m_Credits + m_WinSum;
        for (int i = m_BetLineIndex; i >= 0; --i)
        {
            // Index 0 is accepted even when unaffordable so the bet index always ends at a valid
            // entry; the line loop below decides whether play can go on.
            if (GetBetByIndex(i) * m_ActivePayLinesCount * (IsExtraBetActive ? 2 : 1) <= lTempCredits || i == 0)
            {
                m_BetLineIndex = i;
                break;
            }
        }
        // Starts from the current count, so a count of zero never enters the loop and leads to
        // game over.
        for (int i = m_ActivePayLinesCount; i >= 1; --i)
        {
            if (GetBet() * i * (IsExtraBetActive ? 2 : 1) <= lTempCredits)
            {
                m_ActivePayLinesCount = i;
                lIsEnableAutoSpin = true;
                break;
            }
        }

        UpdateBetLineControls();
        if (!lIsEnableAutoSpin)
        {
            GameOver();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Disables every player control and shows either the game over menu or, in a tournament, ends
    /// the tournament and shows its score.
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

    /// <summary>
    /// Ignores debounced clicks and counts outside 1 to the number of configured lines. The old
    /// active lines are hidden before the new set is shown, and ShowLine is told whether the info
    /// menu is visible.
    /// </summary>
    private void SetActivePayLinesCount(int _Count)
    {
        if (!IsButtonClickEnabled())
            return;
        if ((_Count < 1) || (_Count > m_PayLines.Length))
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
        SavePlayerStates();
    }

    /// <summary>
    /// Ignores debounced clicks and indexes outside BetLineConfig, then updates the stake display
    /// and saves.
    /// </summary>
    private void SetBetLineIndex(int _Index)
    {
        if (!IsButtonClickEnabled())
            return;
        if ((_Index < 0) || (_Index >= BetLineConfig.Length))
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
    /// Refreshes the stake texts and enables the bet and line buttons. Example: bet 2, 10 lines,
    /// extra bet gives a total of 40.
    /// </summary>
    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount* (IsExtraBetActive ? 2 : 1)).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        // A step up is offered only if the resulting stake fits in credits; the pending win is not
        // counted here.
        bool lIsCanIncLines = (m_ActivePayLinesCount < m_PayLines.Length)
                                && (GetBet() * (m_ActivePayLinesCount + 1) * (IsExtraBetActive ? 2 : 1) <= m_Credits);
        bool lIsCanIncBetLine = (m_BetLineIndex < (BetLineConfig.Length - 1))
                                && (GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount * (IsExtraBetActive ? 2 : 1) <= m_Credits);

        // Changes are allowed only when nothing is in progress: no auto spin, bonus, win
        // animation, risk game or moving symbols, and no untaken win.
        bool lIsCanChange = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive
                                && (m_SpinedSymbolsCount <= 0) && (m_WinSum==0);
        // At MaxLines without the extra bet, the increase button means turning on the extra bet,
        // so it checks the doubled stake of the current lines.
        if(m_ActivePayLinesCount == UserManager.Instance.MaxLines 
         && !IsExtraBetActive) 
        {
            lIsCanIncLines = GetBet() * m_ActivePayLinesCount * 2 <= m_Credits;
        }

        IncLinesButton.interactable = lIsCanChange && lIsCanIncLines;
        IncBetLineButton.interactable = lIsCanChange && lIsCanIncBetLine;
        DecLinesButton.interactable = lIsCanChange && m_ActivePayLinesCount > 1;
        DecBetLineButton.interactable = lIsCanChange && m_BetLineIndex > 0;

        // Keeps lines beyond the active count hidden after any change.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; ++i)
        {
            m_PayLines[i].HideLine();
        }
    }

    /// <summary>
    /// Tournament mode hides the base bet, credit and line controls along with every pay line.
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
            for (int i = 0; i < m_PayLines.Length; ++i)
            {
                m_PayLines[i].HideLine();
            }
        }
    }

    private void TryUpdateMenuInfo()
    {
        // The pay table is only refreshed while the info menu is shown.
        if (!m_MenuInfo.isActiveAndEnabled)
            return;
        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    /// <summary>
    /// Integer division centres the grid: with 5 reels and 3 rows, cell (2,1) maps to (0,0) and
    /// cell (0,0) to (-2.84, -1.28) with the default CellSize.
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 lPos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x,
           (_Coord.y - SymbolsCount / 2) * CellSize.y);

        return lPos;
    }

    /// <summary>
    /// Gives successive labels on one row the offsets 0, -gap, +gap, -2gap, +2gap and so on, where
    /// gap is CellSize.y / LabelOnSymbol (0.256 by default). Each call moves the row counter on, so
    /// the result depends on call order.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float lGap = CellSize.y / LabelOnSymbol;
        int lLabelIndex = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex]++;
        // Odd counters are mapped to the negative side: 1 becomes -2 and 3 becomes -4, which after
        // halving give -1 and -2 gaps.
        if(lLabelIndex % 2 != 0)
            lLabelIndex = -lLabelIndex - 1;
        return ((float)lLabelIndex) / 2 * lGap;
    }

    /// <summary>
    /// Same sequence as the left side, kept separately for labels on the right.
    /// </summary>
    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float lGap = CellSize.y / LabelOnSymbol;
        int lLabelIndex = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex]++;
        if(lLabelIndex % 2 != 0)
            lLabelIndex = (lLabelIndex * -1) - 1;
        
        return ((float)lLabelIndex) / 2 * lGap;
    }

    /// <summary>
    /// Scores the landed grid. Each active line is matched from its first cell in pay direction,
    /// with ST_WILD standing in for any symbol; separately, all ST_WILD symbols on screen form a
    /// scatter win. It then adds the wins to m_WinSum, saves, and hands over to the win animation,
    /// the bonus expansion, auto spin or the idle state.
    /// </summary>
    private void CheckPayLines()
    {
        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();
        for (int LineIndex = 0; LineIndex < m_ActivePayLinesCount; ++LineIndex)
        {
            List<int> lBaseIconIndexes = new List<int>();
            List<CSymbolPharaohsRing> lBaseIcons = new List<CSymbolPharaohsRing>();

            List<int> lScatterIconIndexes = new List<int>();
            List<CSymbolPharaohsRing> lScatterIcons = new List<CSymbolPharaohsRing>();

            Vector2[] lCells = PayLinesConfig.GetLineCells(LineIndex);

            int lIndex = CheckType == ECheckPayLinesType.LeftToRight ? 0 : lCells.Length - 1;
            CSymbolPharaohsRing lWonIcon = m_Symbols[(int)lCells[lIndex].x, (int)lCells[lIndex].y];
            ESymbolTypePharaohsRing lFirstIconType = lWonIcon.GetSymbolType();
            // A leading wild does not fix the line type; the first non-wild symbol does.
            ESymbolTypePharaohsRing lIconType = lFirstIconType == ESymbolTypePharaohsRing.ST_WILD ? ESymbolTypePharaohsRing.ST_INVALID : lFirstIconType;

            lBaseIconIndexes.Add(lIndex);
            lBaseIcons.Add(lWonIcon);
            if (lFirstIconType == ESymbolTypePharaohsRing.ST_WILD)
            {
                lScatterIconIndexes.Add(lIndex);
                lScatterIcons.Add(lWonIcon);
            }

            for (int i = 1; i < lCells.Length; ++i)
            {
                int lCurIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : lIndex - i;

                CSymbolPharaohsRing lCurIcon = m_Symbols[(int)lCells[lCurIndex].x, (int)lCells[lCurIndex].y];
                ESymbolTypePharaohsRing lCurIconType = lCurIcon.GetSymbolType();
                // The run stops at the first symbol that differs from the fixed type and is not a
                // wild. For example W W A A B gives type A and a run of 4.
                if (lIconType != ESymbolTypePharaohsRing.ST_INVALID && lIconType != lCurIconType && lCurIconType != ESymbolTypePharaohsRing.ST_WILD)
                {
                    break;
                }
                // lWonIcon follows the last non-wild symbol in the run, and its cost table prices
                // the line.
                if (lCurIconType != ESymbolTypePharaohsRing.ST_WILD)
                {
                    lIconType = lCurIconType;
                    lWonIcon = lCurIcon;
                }

                lBaseIconIndexes.Add(lCurIndex);
                lBaseIcons.Add(lCurIcon);

                // Wilds are collected as a scatter run only while they continue unbroken from the
                // start of the line, since the list length must still equal the position.
                if (lCurIconType == ESymbolTypePharaohsRing.ST_WILD && lScatterIconIndexes.Count == i)
                {
                    lScatterIconIndexes.Add(lCurIndex);
                    lScatterIcons.Add(lCurIcon);
                }

            }

            int lFindIconsCount = lBaseIconIndexes.Count;

            int lCurMinSize = lWonIcon.GetMinSize();
            int lScatterCount = lScatterIconIndexes.Count;
            // With no wilds on the line the scatter threshold is the reel count, which a run of
            // zero cannot reach.
            int lScatterSize = GetReelsCount();
            if (lScatterCount != 0)
            {
                lScatterSize = lScatterIcons[0].GetMinSize();
            }

            // A line pays if either the symbol run or the leading wild run reaches its symbol's
            // minimum size.
            if (lFindIconsCount < lCurMinSize && lScatterCount < lScatterSize)
            {
                continue;
            }
            
            // The base run pays cost * bet; the wild run pays cost * bet * active lines. Only the
            // larger is kept, and a tie goes to the wild run.
            int lBaseWonSum = lWonIcon.GetCost(lFindIconsCount) * GetBet();
            int lScatterWonSum = 0;
            if(lScatterCount!=0)
            {
                lScatterWonSum = lScatterIcons[0].GetCost(lScatterCount) * GetBet() * m_ActivePayLinesCount;
            }

            if (lBaseWonSum > lScatterWonSum)
            {
                float lWonEffectTime = WonEffectTime;
                EWonType lWonType = EWonType.WT_BASE;
                AudioClip lClip = IconsWonShort[(int)lIconType];
                if (lFindIconsCount >= ExtraWonEffectIconCount)
                {
                    lWonEffectTime = ExtraWonEffectTime;
                    lWonType = EWonType.WT_EXTRA;
                    lClip = IconsWonLong[(int)lIconType];
                }

                SetGreyscaleIconMode();
                foreach (CSymbolPharaohsRing lWonSymbol in lBaseIcons)
                {
                    lWonSymbol.ShowWonEffect(lWonType);
                }
                // The line is stored with its sum, cells, show time, effect type and clip, and is
                // played back later by ShowWonEffect.
                m_WonLines.Add(new CWonLinePharaohsRing(lBaseWonSum, m_PayLines[LineIndex],lBaseIconIndexes,
                                lBaseIcons, lWonEffectTime, lWonType, m_Audio, lClip));
                m_WinSum += lBaseWonSum;
            }
            else
            {
                SetGreyscaleIconMode();
                foreach (CSymbolPharaohsRing lWonSymbol in lBaseIcons)
                {
                    lWonSymbol.ShowWonEffect(EWonType.WT_BASE);
                }

                m_WonLines.Add(new CWonLinePharaohsRing(lScatterWonSum, m_PayLines[LineIndex], lScatterIconIndexes,
                                lScatterIcons, WonEffectTime, EWonType.WT_BASE, m_Audio,IconsWonShort[0]));
                m_WinSum += lScatterWonSum;
            }
        }

        // Scatter win over the whole screen: every ST_WILD on the grid counts, in reel then row
        // order, and lScatterIconXs only numbers them 0, 1, 2 and so on.
        List<Vector2> lScatterIconCoords = new List<Vector2>();
        List<int> lScatterIconXs = new List<int>();
        List<CSymbolPharaohsRing> lScatterIcons1 = new List<CSymbolPharaohsRing>();
        int lScatterIconColumnIndex = 0;
        for (int ReelIndex = 0; ReelIndex < ReelsCount; ++ReelIndex)
        {
            for (int SymbolIndex = 0; SymbolIndex < SymbolsCount; ++SymbolIndex)
            {
                CSymbolPharaohsRing lCheckIcon = m_Symbols[ReelIndex, SymbolIndex];
                if (lCheckIcon.GetSymbolType() != ESymbolTypePharaohsRing.ST_WILD)
                {
                    continue;
                }
                lScatterIconCoords.Add(new Vector2(ReelIndex, SymbolIndex));
                lScatterIcons1.Add(lCheckIcon);
                lScatterIconXs.Add(lScatterIconColumnIndex++);
            }
        }
        // The scatter line is added after all pay lines, so it is the last one animated;
        // HideWonEffect relies on this to open the bonus panel.
        if (lScatterIcons1.Count > 0 && lScatterIcons1[0].GetMinSize() <= lScatterIconColumnIndex)
        {
            SetGreyscaleIconMode();
            CPayLine lScatterLine = CreateScatterLine(lScatterIconCoords);
            int lScatterWonSum = lScatterIcons1[0].GetCost(lScatterIconColumnIndex) * GetBet() * m_ActivePayLinesCount;
            m_WonLines.Add(new CWonLinePharaohsRing(lScatterWonSum, lScatterLine, lScatterIconXs, lScatterIcons1,
                                ScatterEffectTime, EWonType.WT_SCATTER, m_Audio,IconsWonScatter));
            m_WinSum += lScatterWonSum;

            // Take and Risk stay locked because the scatter leads to a bonus round.
            TakeButton.interactable = false;
            RiskButton.interactable = false;
        }

        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);
        SavePlayerStates();

        // CheckCredits counts the pending win, so a winning spin with low credits does not end the
        // game here.
        if(!m_IsTournamentActive && !CheckCredits())
            return;
        if (m_IsBonusGameActive)
        {
            m_BonusGame.SetWinText(m_WinSum);
        }

        // With no wins, an exhausted tournament ends here before any further spin.
        if(m_WonLines.Count==0 && !CheckTournamentsGame())
            return;

        if(!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }
        // What comes next: win animations if anything won, otherwise the bonus expansion during a
        // bonus round, otherwise an immediate bank and a new spin in auto mode; a manual spin with
        // no win simply waits.
        if (m_WonLines.Count > 0)
        {
            if(!m_IsAutoSpin)
            {
                TakeButton.gameObject.SetActive(true);
                RiskButton.gameObject.SetActive(true);
            }  
            m_IsWonEffectShowFirstTime = true;
            ShowAllWonEffects();
        }
        else  if (m_IsBonusGameActive)
        {
            float time = CheckBonusGameIcon();
            StartCoroutine(DelayAction(time, delegate
            {
                OnBonusEffectFinished();
            }));
        }
        else if(m_IsAutoSpin)
        {
            TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, delegate
            {
                StartSpin();
            }));
        }
    }

    /// <summary>
    /// Greys all landed symbols once, before the first win line of a bonus round is added; later
    /// calls do nothing because m_WonLines is no longer empty.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
            return;
        if (IsBonusGameActive())
        {

            foreach (CSymbolPharaohsRing lIcon in m_Symbols)
            {
                if (lIcon != null)
                {

                    lIcon.SetGrayScaleMode();
                }
            }
        }
    }

    /// <summary>
    /// Restarts the win cycle at the first line. The bonus background music is paused while wins
    /// play and resumed in HideWonEffect.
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
    /// Stops sounds and restores every pay line and landed symbol to its normal look;
    /// CheckBonusGameIcon and the handlers that change bets use it.
    /// </summary>
    private void HideAllWonEffects()
    {
        if (m_Audio.isPlaying)
            m_Audio.Stop();

        foreach (CPayLine lLine in m_PayLines)
        {
            lLine.HideOutLines();
            lLine.SetLabelBaseColor();
        }

        foreach (CSymbolPharaohsRing lIcon in m_Symbols)
        {
            if (lIcon != null)
            {
                lIcon.SetBaseColor();
                lIcon.HideWonEffect();
            }
        }
    }

    /// <summary>
    /// Dims all symbols and labels, then highlights the current line. The first pass uses the
    /// line's own show time and later passes use WonEffectShowSecondTime. A scatter line first
    /// clears the effects of other symbols.
    /// </summary>
    private void ShowWonEffect()
    {
        SetDarkColor();

        CWonLinePharaohsRing lWonLine = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = m_IsWonEffectShowFirstTime ? lWonLine.GetShowTime() : WonEffectShowSecondTime;
        if(lWonLine.IsScatter())
        {
            foreach(CSymbolPharaohsRing lIcon in m_Symbols)
            {
                lIcon.HideWonEffect();
            }
        }

        lWonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Ends the current line's effect and shows the next one. After the last line it decides the
    /// follow-up from whether that line was the scatter line, from the bonus state and from auto
    /// spin.
    /// </summary>
    private void HideWonEffect()
    {
        m_WonEffectTime = 0;
        bool lIsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        m_WonLinesIndex++;
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }

        m_IsWonEffectEnabled = false;
        bool lLastIsWonEffectShowFirstTime = m_IsWonEffectShowFirstTime;
        m_IsWonEffectShowFirstTime = false;
        m_WonLinesIndex = 0;
        foreach (CPayLine lLine in m_PayLines)
        {
            lLine.HideOutLines();
            lLine.SetLabelBaseColor();
        }

        if (m_IsBonusGameActive)
        {
            m_BonusBackAudio.Play();
        }

        // A scatter win sets or adds the free spins and opens the bonus panel with the bonus flag
        // from before, then marks the bonus active and saves. The spin itself starts from
        // OnHidedBonusPanel.
        if (lIsScatter)
        {
            SetDarkColor();
            if (!m_IsBonusGameActive)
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
                m_TournamentGame.SetUIVisible(false,true);
            }
            m_IsBonusGameActive = true;
            SavePlayerStates();
        }
        else if (m_IsBonusGameActive)
        {
            float time = CheckBonusGameIcon();
            StartCoroutine(DelayAction(time, delegate
            {
                OnBonusEffectFinished();
            }));
        }
        else if(m_IsAutoSpin)
        {
            TakeWin();

            if(!CheckTournamentsGame())
                return;
                
            StartCoroutine(DelayAction(AutoSpinTimeout, delegate
            {
                StartSpin();
            }));
        }
        else
        {
            ShowAllWonEffects();
            if (lLastIsWonEffectShowFirstTime)
            {
                PlayWaitingTakeWon();
            }
        }
    }

    private void SetDarkColor()
    {

        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolPharaohsRing lSymbol in m_Symbols)
            {
                lSymbol.SetDarkColor();
            }
        }

        foreach (CPayLine lLine in m_PayLines)
        {
            lLine.SetLabelDarkColor();
        }
    }

    /// <summary>
    /// Shows the panel in its finished form and asks the player to Take or Risk the bonus total.
    /// The bonus flag is cleared later in OnHidedBonusPanel.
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
    /// Runs the callback after _DeltaTime seconds of scaled time. Unity stops the coroutine if this
    /// object is deactivated or destroyed first, so the callback would then not run.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    /// <summary>
    /// Bonus expansion during a bonus round. Reels showing the chosen bonus symbol, or a ring when
    /// the extra bet is on, have their other symbols turned into that symbol one by one; then each
    /// active line pays cost(number of such reels) * bet. Returns the total length of the sequence
    /// so the caller can wait for it, or 0 when nothing expands.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        HideAllWonEffects();

        CSymbolPharaohsRing lWonIcon = null;
        List<Vector2> lBonusCoords = new List<Vector2>();
        List<int> lBonusXs = new List<int>();
        List<CSymbolPharaohsRing> lBonusIcons = new List<CSymbolPharaohsRing>();
        for (int ReelIndex = 0; ReelIndex < ReelsCount; ++ReelIndex)
        {
            for (int SymbolIndex = 0; SymbolIndex < SymbolsCount; ++SymbolIndex)
            {
                CSymbolPharaohsRing lCheckIcon = m_Symbols[ReelIndex, SymbolIndex];
                // Ring symbols count as matches only with the extra bet on.
                if (lCheckIcon.GetSymbolType() != GetBonusIconType() &&                
                    !(IsExtraBetActive && lCheckIcon.IsRingType))   //   ring works only with extra bet
                {
                    continue;
                }
                lBonusIcons.Add(lCheckIcon);
                // lWonIcon ends as the last non-ring bonus symbol found; with only rings on screen
                // there is no price table and nothing expands.
                if(!lCheckIcon.IsRingType)
                    lWonIcon = lCheckIcon;
                // Each reel is recorded once, at its first matching cell, so lBonusXs.Count is the
                // number of reels that expand.
                if(lBonusXs.Contains(ReelIndex))
                    continue;
                lBonusCoords.Add(new Vector2(ReelIndex, SymbolIndex));
                lBonusXs.Add(ReelIndex);
            }
        }

        if (lWonIcon == null)
            return 0;

        int lBonusIconColumnIndex = lBonusXs.Count;
        if (lBonusIconColumnIndex == 0 || lBonusIconColumnIndex < lWonIcon.GetMinSize())
        {
            return 0;
        }

        foreach (CSymbolPharaohsRing lIcon in m_Symbols)
        {
            lIcon.HideWonEffect();
        }

        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolPharaohsRing lIcon in lBonusIcons)
            {
                lIcon.SetDefaultMode(false);
            }
        }

        RuntimeAnimatorController lBonusAnimatorController = lWonIcon.GetAnimatorController();

        float lDeltaTime = 0;
        for (int ReelIndex = 0; ReelIndex < ReelsCount; ++ReelIndex)
        {
            for (int SymbolIndex = 0; SymbolIndex < SymbolsCount; ++SymbolIndex)
            {
                CSymbolPharaohsRing lIcon = m_Symbols[ReelIndex, SymbolIndex];
                if (lIcon.GetSymbolType() == GetBonusIconType() ||
                    (IsExtraBetActive && lIcon.IsRingType))
                    continue;
                // Every non-matching symbol is greyed at delay 0, before any conversion begins.
                StartCoroutine(DelayAction(lDeltaTime, delegate
                {
                    lIcon.SetGrayScaleMode();
                }));
            }
        }

        foreach (Vector2 lCheckIconCoord in lBonusCoords)
        {
            bool lIsRingBackEnabled = false;
            RuntimeAnimatorController runBonusAnimatorController =lBonusAnimatorController;
            // With the extra bet, a ring on the reel supplies the animator instead; the ring with
            // the lowest row index is the last one found.
            if(IsExtraBetActive)
            {
                for (int SymbolIndex = SymbolsCount-1; SymbolIndex >=0; --SymbolIndex)
                {
                    CSymbolPharaohsRing lIcon = m_Symbols[(int)lCheckIconCoord.x, SymbolIndex];
                    if(lIcon.IsRingType)
                    {
                        lIsRingBackEnabled = true;
                        runBonusAnimatorController = lIcon.GetAnimatorController();
                    }
                }
            }

            // Conversions run from the highest row index down, each BonusSetingIconTimeout after
            // the previous one. Without a ring every non-bonus symbol converts; with a ring every
            // non-ring symbol does.
            for (int SymbolIndex = SymbolsCount - 1; SymbolIndex >= 0; --SymbolIndex)
            {
                CSymbolPharaohsRing lIcon = m_Symbols[(int)lCheckIconCoord.x, SymbolIndex];
                if (lIcon.GetSymbolType() != GetBonusIconType() && !lIsRingBackEnabled)
                {
                    lDeltaTime += BonusSetingIconTimeout;
                    StartCoroutine(DelayAction(lDeltaTime, delegate
                    {
                        lIcon.SetDefaultMode(false);
                    }));
                    StartCoroutine(DelayAction(lDeltaTime, delegate
                    {
                        lIcon.SetBonusAnimatorController(runBonusAnimatorController);
                    }));
                    StartCoroutine(DelayAction(lDeltaTime, delegate
                    {
                        m_Audio.PlayOneShot(IconsSetBonus);
                    }));
                }
                if(!lIcon.IsRingType && lIsRingBackEnabled)
                {
                    lDeltaTime += BonusSetingIconTimeout;
                    StartCoroutine(DelayAction(lDeltaTime, delegate
                    {
                        lIcon.SetDefaultMode(false);
                    }));
                    StartCoroutine(DelayAction(lDeltaTime, delegate
                    {
                        lIcon.SetBonusAnimatorController(runBonusAnimatorController);
                    }));
                    StartCoroutine(DelayAction(lDeltaTime, delegate
                    {
                        m_Audio.PlayOneShot(IconsSetBonus);
                    }));
                }
            }
        }


        List<CWonLinePharaohsRing> lPlayLines = new List<CWonLinePharaohsRing>();
        // Every active line pays the same amount, set only by the number of expanding reels.
        // Example: 3 reels with cost 10 at bet 2 pays 20 per line.
        int BonusIconSum = lWonIcon.GetCost(lBonusIconColumnIndex) * GetBet();
        List<CSymbolPharaohsRing> lPlayBonusIcons = new List<CSymbolPharaohsRing>();
        for (int LineIndex = 0; LineIndex < m_ActivePayLinesCount; ++LineIndex)
        {
            Vector2[] lCells = PayLinesConfig.GetLineCells(LineIndex);
            List<CSymbolPharaohsRing> lScatterLineIcons = new List<CSymbolPharaohsRing>();
            // Collects the cells of this line that lie on an expanding reel; the same symbol may
            // be added once for each line crossing it.
            for (int i = 0; i < lBonusCoords.Count; i++)
            {
                for (int j = 0; j < lCells.Length; j++)
                {
                    Vector2 CheckCoord = lBonusCoords[i];
                    if (CheckCoord.x == lCells[j].x)
                    {
                        CSymbolPharaohsRing lCurIcon = m_Symbols[(int)lCells[j].x, (int)lCells[j].y];
                        lScatterLineIcons.Add(lCurIcon);
                        lPlayBonusIcons.Add(lCurIcon);
                    }
                }
            }
            lPlayLines.Add(new CWonLinePharaohsRing(BonusIconSum, m_PayLines[LineIndex], lBonusXs, 
                        lScatterLineIcons, 0, EWonType.WT_BONUS, m_Audio,IconsWonBonus));
        }

        for (int i = 0; i < lPlayBonusIcons.Count; ++i)
        {
            CSymbolPharaohsRing lSpecialIcon = lPlayBonusIcons[i];
            StartCoroutine(DelayAction(lDeltaTime + BonusPlayEffectTimeout, delegate
            {
                lSpecialIcon.ShowWonEffect(EWonType.WT_BONUS);
            }));
        }

        // Lines are shown one after another every BonusPlayEffectTimeout, and each adds its pay to
        // m_WinSum when shown. Example: 6 conversions at 0.25 end at 1.5 s, 10 lines at 0.3 reach
        // 4.5 s, and the final clear brings the return value to 4.8 s.
        for (int i = 0; i < lPlayLines.Count; ++i)
        {
            CWonLinePharaohsRing lLine = lPlayLines[i];

            lDeltaTime += BonusPlayEffectTimeout;
            StartCoroutine(DelayAction(lDeltaTime, delegate
            {
                SetDarkColor();
            }));

            StartCoroutine(DelayAction(lDeltaTime, delegate
            {
                lLine.ShowWonEffect(false);
                m_WinSum += BonusIconSum;
                WinText.text = m_WinSum.ToString();
                SetTournamentsWin(m_WinSum);
                m_BonusGame.SetWinText(m_WinSum);
            }));

            StartCoroutine(DelayAction(lDeltaTime+ BonusPlayEffectTimeout, delegate
            {
                lLine.HideWonEffect(false);
            }));
        }
        lDeltaTime += BonusPlayEffectTimeout;
        StartCoroutine(DelayAction(lDeltaTime, delegate
        {
            HideAllWonEffects();
        }));
        // Saved before the delayed pays are added; a later SavePlayerStates, such as the one in
        // StartSpin, stores them.
        SavePlayerStates();
        return lDeltaTime;
    }

    /// <summary>
    /// Runs after the bonus expansion: the next free spin if any remain, otherwise the bonus end
    /// screen.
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

    /// <summary>
    /// Enables Take and Risk and restarts the blink loop. The previous loop's rescheduling
    /// coroutine is stopped so only one loop keeps running.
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
    /// Schedules four sprite steps at 0, 0.5, 1.0 and 1.5 s of a 2 s cycle, alternating which of
    /// Take or Risk looks enabled, and then reschedules itself until m_IsWaitingEnabled is cleared.
    /// </summary>
    private void PlayWaitingEffect()
    {
        if (!m_IsWaitingEnabled)
            return;
        float lDeltaTime = 0f;
        int lMax = 4;
        for (int i = 0; i < lMax; i++)
        {
            lDeltaTime = PlayWaitingEffectTime / lMax * i;
            bool lIsTakeEnabled = i % 2 == 0;
            StartCoroutine(DelayAction(lDeltaTime, delegate
            {
                SetTakeRiskButtonSprite(lIsTakeEnabled, !lIsTakeEnabled);
            }));
        }
        m_Audio.PlayOneShot(WaitingTakeWon);

        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, delegate
        {
            PlayWaitingEffect();
        }));
    }

    /// <summary>
    /// Both sprites are set back to enabled before the flag is cleared, because
    /// SetTakeRiskButtonSprite ignores calls once it is false; pending blink steps are then ignored
    /// for the same reason.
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

    /// <summary>
    /// Outside a tournament the bonus state goes to ObscuredPrefs and bet, lines, win and credits
    /// go through UserManager. In a tournament the win and bonus state are handed to the tournament
    /// object, and credits are not saved.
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
           
            m_TournamentGame.SavePlayerStates(m_WinSum,(bool)m_IsBonusGameActive,(int)m_BonusIconType,(int)m_BonusSpinCount);
        }
    }

    private void LoadPlayerStates()
    {
        // This stored flag chooses between the normal save and the current tournament data.
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
        if(!m_IsTournamentActive)
        {
            // Each missing key falls back to its default; the line count is reset to UserManager's
            // MaxLines on every load.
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
            CCurrentTournamentData Data = UserManager.Instance.GetCurrentTournament();

            // A tournament starts from DefaultCredits and its own fixed bet; the win and bonus
            // progress come from the tournament record.
            m_Credits = DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = 0;

            m_TournamentBet = Data.m_Bet;

            m_WinSum = Data.m_WinSum;
            m_IsBonusGameActive = Data.m_IsBonusGameActive;
            m_BonusIconType = Data.m_BonusIconType;
            m_BonusSpinCount = Data.m_BonusSpinCount;
            m_TournamentGame.LoadPlayerStates(Data.m_ID,Data.m_Score,Data.m_SpinCount,Data.m_TimeLeft);
        }
        // The extra bet is switched on after every load, whatever was set before.
        IsExtraBetActive=true;
        SetStatusExtraBetActive();

    }

    /// <summary>
    /// Shows at most one video per finished bonus round, and only if an ads system is assigned.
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
    /// Debounce: returns false within ButtonDisabledTime of the last accepted click, and restarts
    /// the window on success. With 0.3 s, a second click 0.2 s later is ignored.
    /// </summary>
    private bool IsButtonClickEnabled()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
            return false;
        m_ButtonDisabledTimeout = 0;
        return true;
    }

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
    /// Ends the game when the tournament object says play cannot continue, but not during a bonus
    /// round, which is allowed to finish first.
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
    /// Does nothing while win lines are listed, symbols are moving or a bonus is active; in those
    /// cases TakeWin, CheckPayLines or HideWonEffect call CheckTournamentsGame later.
    /// </summary>
    public override void OnTournamentTimeFinushed()
    {
        if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
            return;
        CheckTournamentsGame();
    }

    /// <summary>
    /// Shows the bottom panel for the current extra bet state and switches the ring symbols of both
    /// reel sets on or off to match.
    /// </summary>
    public void SetStatusExtraBetActive()
    {
        if(IsExtraBetActive)
        {
            BottonPanel.sprite = BottonPanelExtraBet;   
        }
        else
        {
            BottonPanel.sprite = BottonPanelDefault;
        }

        foreach (CReelPharaohsRing lReel in BaseReel)
        {
            foreach (CSymbolPharaohsRing lSymbol in lReel.m_Symbols)
            {
                if(lSymbol.IsRingType)
                {
                    lSymbol.SetIsActiveRing(IsExtraBetActive);
                }
            }
        }
        foreach (CReelPharaohsRing lReel in BonusReel)
        {
            foreach (CSymbolPharaohsRing lSymbol in lReel.m_Symbols)
            {
                if(lSymbol.IsRingType)
                {
                    lSymbol.SetIsActiveRing(IsExtraBetActive);
                }
            }
        }
    }
}
