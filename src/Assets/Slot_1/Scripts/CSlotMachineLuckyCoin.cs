/*
 * Runs one slot machine: it loads persisted or tournament state, builds paylines and two reel sets
 * (base and bonus), and then drives a loop of spins, win evaluation and win display. StartSpin
 * charges the stake and starts the reels. The reels report each landed symbol to OnSymbolFinished,
 * which fills the m_Symbols grid and may extend the spin when scatters appear, and each stopped
 * symbol to OnSymbolStopped, which counts down to zero and then runs CheckPayLines. CheckPayLines
 * appends CWonLineLuckyCoin entries and adds to m_WinSum. Update then steps through those entries
 * via HideWonEffect, which decides whether a bonus round starts, the bonus continues, auto spin
 * respins, or the player is left to Take or Risk. Most state changes end in SavePlayerStates, so a
 * restart resumes the same credits, win and bonus progress.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Start reads m_Audio from this component, so the attribute makes sure one exists on the same
/// GameObject.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineLuckyCoin : CSlotMachineBase
{
    public ECheckPayLinesType CheckType;
    public int DefaultCredits = 1000;
    public int DefaultBetIndex = 0;

    /// <summary>
    /// Static and shared by every instance; CoordToPos places cells with it, and the label offset
    /// methods split its height into LabelOnSymbol steps.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.395f, 1.28f);
    public static int LabelOnSymbol = 5;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;

    /// <summary>
    /// Start overwrites both bounds from UserManager. Random.Range with ints excludes the upper
    /// bound, so -5 and 5 give offsets from -5 to 4.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;

    /// <summary>
    /// Percentage out of 100. In StartSpin during a bonus round, a roll of 0..99 at or above this
    /// value replaces the reel's offset with a scatter-free one. With 2, only rolls 0 and 1 keep
    /// the raw random offset.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;

    public float ReelDelayTime = 0.4f;

    /// <summary>
    /// Tiers for won-line clips and effects: runs of up to 2 icons use the short clip, 3 or 4 use
    /// the middle clip, and 5 or more use the long clip with ExtraWonEffectTime and WT_EXTRA.
    /// </summary>
    private int ShortWonEffectIconCount = 2;
    private int ExtraWonEffectIconCount = 5;
    private float ButtonDisabledTime = 0.3f;
    /// <summary>
    /// After the first pass through all won lines, each line is shown for this many seconds instead
    /// of its own show time.
    /// </summary>
    private float WonEffectShowSecondTime = 1.0f;
    private float WonEffectTime = 2.0f;
    private float ExtraWonEffectTime = 4.0f;
    private float ScatterEffectTime = 6.0f;
    public float ShowStopSpinButtonTimeOut = 1.6f;

    public CReelLuckyCoin[] BaseReel;
    public CReelLuckyCoin[] BonusReel;
    public CPayLine   PayLineBase;
    public CPayLineConfig   PayLinesConfig;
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
    public CBonusGameLuckyCoin m_BonusGame;
    public CRiskGameLuckyCoin  m_RiskGame;
    public AudioClip   ReelSpin;
    public AudioClip   ReelSpinBonus;
    public AudioClip   ReelStop;
    public AudioClip   AutoStart;
    public AudioClip   AutoStop;
    public AudioClip   BackClose;
    public AudioClip   Bet;
    public AudioClip   InfoClose;
    public AudioClip   InfoNext;
    public AudioClip   Lines;
    public AudioClip   TakeWon;
    public GameObject  ButtonsAudio;
    public List<AudioClip> Scatters;
    public List<AudioClip>   IconsWonShort;
    public List<AudioClip>   IconsWonMiddle;
    public List<AudioClip>   IconsWonLong;
    public AudioClip   IconsWonScatter;
    public AudioClip   IconsWonScatterLong;
    public AudioClip RiskWon;
    public AudioClip RiskLost;
    public AudioClip WaitingTakeWon;
    public GameObject BonusBackgroundGroup;
    public CAdsSystem m_AdsSystem;
    public GameObject DebugPanel;

    /// <summary>
    /// Points at either m_Reels_Base or m_Reels_Bonus; SetCurrentReel swaps it, and every spin call
    /// goes through it.
    /// </summary>
    private CReelLuckyCoin[]  m_Reels;
    private CReelLuckyCoin[]  m_Reels_Base;
    private CReelLuckyCoin[]  m_Reels_Bonus;
    private CPayLine[]  m_PayLines;
    private CSymbolLuckyCoin[,] m_Symbols;    //index by [ReelIndex, SymbolIndex]
    /// <summary>
    /// Sum of the counts returned by each reel's StartSpin, decremented once per stopped symbol.
    /// Zero means no reel is moving, which UpdateBetLineControls and OnTournamentTimeFinushed rely
    /// on.
    /// </summary>
    private int         m_SpinedSymbolsCount;
    /// <summary>
    /// Per-reel count of landed visible symbols in the current spin; when it reaches SymbolsCount,
    /// that reel's column is complete and scatter handling runs.
    /// </summary>
    private int[]       m_SpinedReels;
    /// <summary>
    /// Per-row call counters that make successive label positions fan out around the row centre;
    /// only InitPayLines resets them.
    /// </summary>
    private int[]       m_LeftLabelPositionYOffsets;
    private int[]       m_RightLabelPositionYOffsets;
    /// <summary>
    /// Seconds since the last accepted click, capped near ButtonDisabledTime by Update;
    /// IsButtonClickEnabled uses it as a debounce.
    /// </summary>
    private float       m_ButtonDisabledTimeout;
    private float       m_WonEffectTime;
    private float   m_EffectTimeout;
    /// <summary>
    /// True during the first pass through the won lines. That pass uses each line's own show time
    /// and, when it ends, starts the Take/Risk waiting animation.
    /// </summary>
    private bool    m_IsWonEffectShowFirstTime = true;
    private List<CWonLineLuckyCoin> m_WonLines;
    private int     m_WonLinesIndex;
    private bool        m_IsWonEffectEnabled;
    private bool m_CanShowStopSpinButton;
    private float m_ShowStopSpinButtonTime;
    private bool m_IsAutoSpin;
    private bool m_WasBonusGamePlaing;
    private bool m_IsRiskGameActive;
    private int m_ScatterCount;
    /// <summary>
    /// Lets OnSymbolFinished extend the remaining reels only once per spin; StopSpin also clears it
    /// so a manual stop is not extended.
    /// </summary>
    private bool m_CanContinueSpin;
    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;

    private bool m_IsWaitingEnabled;
    private Coroutine m_WaitingCoroutine;
    private float PlayWaitingEffectTime = 2.0f;

    /// <summary>
    /// SetGreyscaleIconMode and the symbol part of SetDarkColor act only while this holds
    /// ET_Grayscale.
    /// </summary>
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    [HideInInspector]
    public AudioSource m_ButtonsAudio;

    public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    public float AutoSpinTimeout = 0.5f;
    public float ExitTimeout = 1f;

    //prefs states

    private ObscuredInt m_Credits = 0;
    /// <summary>
    /// Index into BetLineConfig. In a tournament GetBetByIndex ignores it, and LoadPlayerStates
    /// resets it to 0.
    /// </summary>
    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;
    private ObscuredInt m_WinSum = 0;
    private ObscuredBool m_IsBonusGameActive = false;
    private ObscuredInt m_BonusIconType = -1;  //type of BonusIcon which wins the bonus game
    private ObscuredInt m_BonusSpinCount = 0;
    public ObscuredBool m_IsTournamentActive = false;

    //tournament
    public CTournamentGame m_TournamentGame;
    /// <summary>
    /// LoadPlayerStates replaces this with the current tournament's bet, and GetBet returns it for
    /// every index while a tournament is active.
    /// </summary>
    private int m_TournamentBet = 10;

    void Start()
    {
        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }

        // With vSyncCount at 0, the 10 fps target applies while the scene loads. Init switches
        // vsync back on and raises the target at its end.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;

        // Each camera is looked up by object name, so renaming any of them in the scene breaks
        // this line with a null reference.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;

        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // The key must be set before LoadPlayerStates reads any ObscuredPrefs value, and before
        // the first SavePlayerStates writes one.
        ObscuredPrefs.CryptoKey = CSlotMachineBase.AntiCheatCryptoKey;    


        // LoadPlayerStates has to run before Init, because Init branches on the loaded tournament
        // flag, bonus flag, bonus spin count and win sum.
        LoadPlayerStates();
        Init();   
    }

    private void Init()
    {
        // InitPayLines must come first, since SetBaseGameControlsVisible and UpdateBetLineControls
        // index m_PayLines. InitReels already selects reels from the loaded bonus flag.
        InitPayLines();
        InitReels();
        InitSymbols();
        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);
        m_MenuInfo.Init(this);

        SetBaseGameControlsVisible(!m_IsTournamentActive);

        // A saved bonus round with spins left resumes at once. StartSpin decrements the count, so
        // 3 saved spins leave 2. A saved bonus with no spins is dropped and the base reels come
        // back.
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

        // A win left untaken when the game was closed is credited on startup. For example, 1000
        // credits and 50 won become 1051 credits? No: 1050 credits and a win of 0. Inside a bonus
        // round the win is kept for the bonus to finish.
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

        m_WonLines = new List<CWonLineLuckyCoin>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;

        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    void Update()
    {
        // Stop-spin button: it appears ShowStopSpinButtonTimeOut seconds after a manual spin
        // starts. StopSpin and OnAutoButtonClick cancel the countdown.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
            m_ButtonDisabledTimeout += Time.deltaTime;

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

        if (!m_IsWonEffectEnabled)
            return;

        // Each won line stays on screen until this timer passes m_EffectTimeout; HideWonEffect
        // then resets the timer and moves to the next line.
        m_WonEffectTime += Time.deltaTime;
        if (m_WonEffectTime > m_EffectTimeout)
            HideWonEffect();
    }

    public void StartSpin()
    {
        m_ScatterCount = 0;
        m_CanContinueSpin = true;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // Cost of the spin: bonus spins are free and only count down, a tournament spin is handled
        // by m_TournamentGame, and a normal spin deducts bet times lines. For example, a bet of 5
        // on 20 lines costs 100.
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

        // Stop-spin countdown and the Auto button are offered only for manual spins outside a
        // bonus round; CheckPayLines hides Auto again once the result is in.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;
        int reelsCount = m_Reels.Length;
        for (int i =0; i < reelsCount; ++i)
        {
            // For RightToLeft, loop step 0 maps to the last reel. Because the start delay is
            // ReelDelayTime * i, reels start staggered from the side where paylines are checked.
            // With 5 reels and 0.4 s, reel 4 starts at 0 s and reel 0 at 1.6 s.
            int reelIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : reelsCount - 1 - i;

            // Random.Range with ints excludes RandMax, so the defaults give -5..4.
            int randSpinOffset = UnityEngine.Random.Range(RandMin, RandMax);
            if (m_IsBonusGameActive 
                && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            { 
                randSpinOffset = m_Reels[reelIndex].GetSpinOffsetWithoutScatter(randSpinOffset);
            }

            m_SpinedSymbolsCount += m_Reels[reelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, randSpinOffset);
            m_SpinedReels[i] = 0;
        }

        UpdateBetLineControls();
        // Saved right after the stake is taken, so the deduction persists even if the game closes
        // before the reels stop.
        SavePlayerStates();
        
        if(!m_IsBonusGameActive)
            m_Audio.PlayOneShot(ReelSpin);
    }

    /// <summary>
    /// Stops the spin sound and asks every current reel to stop. Clearing m_CanContinueSpin keeps a
    /// later scatter landing from extending the spin.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();

        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;

        m_CanContinueSpin = false;
        foreach (CReelLuckyCoin reel in m_Reels)
            reel.StopSpin();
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
    /// Outside a tournament the index must lie within BetLineConfig; inside a tournament the fixed
    /// tournament bet is returned whatever the index.
    /// </summary>
    public int GetBetByIndex(int BetIndex)
    {
        if (!m_IsTournamentActive)
            return BetLineConfig[BetIndex];

        return m_TournamentBet;
    }

    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    public void SetBonusIconType(ESymbolTypeLuckyCoin _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypeLuckyCoin GetBonusIconType()
    {
        // The stored value is an ObscuredInt, so it is first read as an int and then cast to the
        // enum; -1 or ST_INVALID means no bonus icon.
        return (ESymbolTypeLuckyCoin)(int)m_BonusIconType;
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    #region Reel methods

    /// <summary>
    /// BaseReel and BonusReel must each hold at least ReelsCount reels. Both sets are initialised
    /// with the same indexes and parented here, and each gets a random starting position. The set
    /// to show follows the loaded bonus flag.
    /// </summary>
    void InitReels()
    {
        m_Reels_Base = new CReelLuckyCoin[ReelsCount];
        m_Reels_Bonus = new CReelLuckyCoin[ReelsCount];
        m_SpinedReels = new int[ReelsCount];

        for (int i = 0; i < ReelsCount; ++i)
        {
            CReelLuckyCoin newReel = BaseReel[i];
            newReel.Init(this, i);
            newReel.GetComponent<Transform>().SetParent(this.transform);
            newReel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels_Base[i] = newReel;
        }

        for (int i = 0; i < ReelsCount; ++i)
        {
            CReelLuckyCoin newReel = BonusReel[i];
            newReel.Init(this, i);
            newReel.GetComponent<Transform>().SetParent(this.transform);
            newReel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels_Bonus[i] = newReel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }

    /// <summary>
    /// Swaps m_Reels, which StartSpin, StopSpin and OnSymbolFinished use, and hides the symbols of
    /// the other set so only one grid is visible.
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

    private void SetVisibleStatusReel(CReelLuckyCoin[] ReelList, bool IsVisible)
    {
        foreach (CReelLuckyCoin reelItem in ReelList)
        {
            foreach (CSymbolLuckyCoin newSymbol in reelItem.m_Symbols)
                newSymbol.gameObject.SetActive(IsVisible);
        }
    }

    #endregion

    #region PayLine methods

    /// <summary>
    /// One CPayLine copy is made per configured line, so m_PayLines.Length is the upper limit for
    /// active lines. The label counters start at zero here and nowhere else.
    /// </summary>
    void InitPayLines()
    {
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];
        for (int i = 0; i < SymbolsCount; ++i)
        {
            m_LeftLabelPositionYOffsets[i] = 0;
            m_RightLabelPositionYOffsets[i] = 0;
        }

        int linesCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[linesCount];
        for (int i = 0; i < linesCount; ++i)
        {
            CPayLine lineBase = Instantiate(PayLineBase);
            lineBase.Init(this, i, linesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i),
            false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
            lineBase.GetComponent<Transform>().SetParent(this.transform);
            m_PayLines[i] = lineBase;
        }
    }

    /// <summary>
    /// A new payline instance is made for each scatter win found. It passes true in the flag
    /// position where regular lines pass false, uses the scatter colour, and has index 0 and count
    /// 0.
    /// </summary>
    CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine lineBase = Instantiate(PayLineBase);
        lineBase.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(),
            true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
        lineBase.GetComponent<Transform>().SetParent(this.transform);

        return lineBase;
    }

    #endregion

    /// <summary>
    /// Entries stay null until reels report landed symbols through OnSymbolFinished, which is why
    /// several loops over m_Symbols skip nulls.
    /// </summary>
    void InitSymbols()
    {
        m_Symbols = new CSymbolLuckyCoin[ReelsCount, SymbolsCount];
    }

    #region SlotMachineBase methods

    /// <summary>
    /// Called per landed symbol. Indexes outside 0..SymbolsCount-1 are ignored, so only visible
    /// rows fill the grid and count toward completing a reel.
    /// </summary>
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolLuckyCoin _Symbol)
    {
        if(_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
        {
            m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;

            m_SpinedReels[_ReelIndex]++;
            if (_Symbol.GetSymbolType() == ESymbolTypeLuckyCoin.ST_SCATTER)
                m_ScatterCount++;

            int reelsCount = m_Reels.Length;
            if (m_SpinedReels[_ReelIndex] == SymbolsCount)
            {
                bool isAnySymbolScatter = false;
                for (int i =0; i < SymbolsCount; ++i)
                { 
                    if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeLuckyCoin.ST_SCATTER)
                    { 
                        isAnySymbolScatter = true;
                        break;
                    }
                }

                // A reel with a scatter gets a scatter clip when the scatters so far plus the
                // reels with higher indexes could still reach 3. For example, with 5 reels, reel 2
                // finishing at a count of 1 gives 1 + 2 = 3. Scatters needs one clip per possible
                // count, indexed by count minus 1.
                bool isScatterSpin = isAnySymbolScatter && (m_ScatterCount + (reelsCount - _ReelIndex - 1) >= 3);
                AudioClip reelClip = isScatterSpin 
                    ? Scatters[m_ScatterCount - 1]
                    : ReelStop;
                m_Audio.PlayOneShot(reelClip);
                // With two or more scatters landed and reels still to come, each later reel keeps
                // spinning longer: ScatterSpinTime, then half of it more for each following reel.
                // With 1.5, reels 2, 3 and 4 after reel 1 get 1.5, 2.25 and 3.0 seconds. The bonus
                // spin clip starts once the stop clip ends.
                if (m_CanContinueSpin 
                    && m_ScatterCount >= 2 
                    && _ReelIndex < reelsCount - 1)
                {
                    StartCoroutine(DelayAction(reelClip.length, () =>
                    {
                        m_Audio.Stop();
                        m_Audio.PlayOneShot(ReelSpinBonus);
                    }));

                    float deltaTime = ScatterSpinTime;
                    for (int i = _ReelIndex; i < reelsCount - 1; ++i)
                    {
                        m_Reels[i + 1].СontinueSpin(deltaTime, ScatterSpinSpeed);
                        deltaTime += ScatterSpinTime / 2;
                    }

                    m_CanContinueSpin = false;
                }
            }
        }
    }

    /// <summary>
    /// Counts down the symbols from StartSpin. Only the last stop evaluates the result, after a
    /// wait the length of the ReelStop clip, and hides the stop-spin button.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolLuckyCoin _Symbol)
    {
        m_SpinedSymbolsCount--;
        if (m_SpinedSymbolsCount > 0)
            return;

        m_Audio.Stop();
        StartCoroutine(DelayAction(ReelStop.length, () => 
        {
            CheckPayLines();

            StopSpinButton.gameObject.SetActive(false);
            m_CanShowStopSpinButton = false;
        }));
    }

    /// <summary>
    /// The first argument is whether the bonus was already running before the panel was shown. The
    /// second argument sets whether the bonus continues.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        var IsPrevIsBonusActive = _IsBonusGameActive;
        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_IsAutoSpin = false;
        // When a bonus round ends, the next Take or risk close may show a video ad, the bonus icon
        // is cleared and the Take/Risk prompt starts. When a running bonus continues, the next
        // spin starts after the delay from CheckBonusGameIcon, which is 0. When a new bonus
        // starts, it spins at once.
        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeLuckyCoin.ST_INVALID);

            PlayWaitingTakeWon();
        }
        else if (IsPrevIsBonusActive)
        {
            float delta = CheckBonusGameIcon();
            StartCoroutine(DelayAction(delta, () =>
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
    /// Take and Risk stay locked while a risk card is resolved; OnRiskGameFinished unlocks them.
    /// </summary>
    public void OnRiskGameCardSelected()
    {
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    /// <summary>
    /// A loss zeroes the win and swaps Risk for the close button. A dead heat keeps the win and
    /// only unlocks Take. A win doubles the win, for example 40 to 80, and saves it before the clip
    /// plays.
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
    /// After the risk panel closes, credits are checked again, so losing the last stake can end the
    /// game here.
    /// </summary>
    public void OnRiskGameHided()
    {
        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// The scene load waits ExitTimeout seconds, and the BackClose clip plays during that time. Ads
    /// are shut down just before the scene changes. The other two exits follow the same pattern.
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

            // The current scene name is recorded before leaving, for use after the free-credits
            // scene.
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

    #endregion

    #region Controls methods

    /// <summary>
    /// Range checks and the click debounce live in SetActivePayLinesCount and SetBetLineIndex, so
    /// these four only step by one.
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
    /// Debug shortcut into a bonus round with 5 spins. It opens the panel with the previous bonus
    /// flag before setting it, following the scatter branch of HideWonEffect.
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

    /// <summary>
    /// Shows or hides the debug panel.
    /// </summary>
    public void OnCheatSwitchEffectButtonClick()
    {
        DebugPanel.SetActive(!DebugPanel.activeSelf);
    }

    /// <summary>
    /// Won effects are cleared before the info menu opens. The pay table refresh must come after
    /// ShowInfoMenu, because TryUpdateMenuInfo does nothing while the menu is inactive.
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
    /// StartSpin shows the Auto button and CheckPayLines hides it, so this normally runs during a
    /// spin. Later spins are chained from CheckPayLines or HideWonEffect once the current result
    /// has been handled.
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

    public void OnStopAutoButtonClick()
    {
        if(!IsButtonClickEnabled())
            return;

        m_IsAutoSpin = false;
        // If wins are still being shown, manual win controls come back: Take, Risk and a spin
        // button that can be pressed. Otherwise the Auto button returns.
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
    /// An open risk game is closed first, and the waiting animation stops before the buttons hide,
    /// so its sprites end in the enabled state. TakeWin credits the win, and a video ad may follow
    /// a finished bonus round.
    /// </summary>
    public void OnTakeButtonClick()
    {
        if (!IsButtonClickEnabled())
            return;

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

    /// <summary>
    /// This handler has no debounce. Setting m_IsRiskGameActive also keeps the bet and line buttons
    /// locked through UpdateBetLineControls.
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
    /// Hides the risk panel and the Take button and restores their interactable state for the next
    /// round. It credits nothing: OnTakeButtonClick credits afterwards, and after a loss the win is
    /// already 0.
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
    /// Adds the win to credits even when it is 0. Only a positive win with positive credits plays
    /// the clip, adds tournament score, clears the win and saves. Credit and tournament checks
    /// follow and may end the game.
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
    /// Uses credits plus the untaken win. The bet index is lowered until bet times lines fits,
    /// stopping at 0 anyway, and then the lines until one count fits. With bets {1,2,5}, index 2,
    /// 20 lines and 50 total, 100 does not fit, 40 does, so the index becomes 1 with 20 lines. If
    /// no line count fits, the game is over.
    /// </summary>
    private bool CheckCredits()
    {
        if (m_IsTournamentActive)
            return true;

        bool IsCanSpin = false;
        int totalCredits = m_Credits + m_WinSum;

        for (int prevBetIndex = m_BetLineIndex; prevBetIndex >= 0; --prevBetIndex)
        {
            if (GetBetByIndex(prevBetIndex) * m_ActivePayLinesCount <= totalCredits || prevBetIndex == 0) 
            {
                m_BetLineIndex = prevBetIndex;
                break;
            }
        }

        for (int prevActivePayLinesCount = m_ActivePayLinesCount; prevActivePayLinesCount >= 1; --prevActivePayLinesCount) 
        {
            if (GetBet() * prevActivePayLinesCount <= totalCredits)
            {
                m_ActivePayLinesCount = prevActivePayLinesCount;
                IsCanSpin = true;
                break;
            }
        }

        UpdateBetLineControls();

        if (!IsCanSpin)
        {
            GameOver();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Disables every play control and then shows the game-over menu, or, in a tournament, ends it
    /// and shows its score.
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
    /// Counts outside 1..m_PayLines.Length are ignored. The previously active lines are hidden
    /// before the first _Count lines are shown, so shrinking the count leaves no stale lines. The
    /// new count is saved.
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

        for (int i = 0; i < m_ActivePayLinesCount; ++i)
            m_PayLines[i].HideLine();

        m_ActivePayLinesCount = _Count;
        for (int i = 0; i < m_ActivePayLinesCount; ++i)
            m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);

        UpdateBetLineControls();
        TryUpdateMenuInfo();

        m_ButtonsAudio.PlayOneShot(Lines);
        SavePlayerStates();
    }

    /// <summary>
    /// Indexes outside BetLineConfig are ignored. In a tournament the index is still stored and
    /// saved, but GetBet keeps returning the tournament bet.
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

    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        // Increasing is allowed only if one more line or the next bet would fit in credits,
        // leaving out the untaken win. For example, a bet of 2 on 10 lines with 21 credits
        // disables adding a line, since 22 is more than 21.
        bool IsCanIncActiveLines = m_ActivePayLinesCount < m_PayLines.Length 
            && !(GetBet() * (m_ActivePayLinesCount + 1) > m_Credits);

        bool IsCanIncBetLine = m_BetLineIndex < BetLineConfig.Length - 1
            && !(GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount > m_Credits);

        // The bet and line buttons work only when idle: no auto spin, bonus, won effects, risk
        // game, moving reels or untaken win.
        bool IsControlsInteractable = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive
            && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

        IncLinesButton.interactable = IsControlsInteractable && IsCanIncActiveLines;
        IncBetLineButton.interactable = IsControlsInteractable && IsCanIncBetLine;
        DecLinesButton.interactable = IsControlsInteractable && m_ActivePayLinesCount > 1;
        DecBetLineButton.interactable = IsControlsInteractable && m_BetLineIndex > 0;

        // Lines beyond the active count are hidden every time, which also clears lines left
        // showing after a count decrease.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; ++i)
            m_PayLines[i].HideLine();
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

        // With the base controls hidden, as in a tournament, all paylines are hidden too, whatever
        // the active count.
        if (!_IsVisible)
        { 
            for (int i =0; i < m_PayLines.Length; ++i)
            { 
                m_PayLines[i].HideLine();
            }
        }
    }

    private void TryUpdateMenuInfo()
    {
        if (!m_MenuInfo.isActiveAndEnabled)
            return;

        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    #endregion

    #region CSlotMachineBase methods

    /// <summary>
    /// Centres the grid on the origin using integer halves. With 5 reels and 3 rows and a cell of
    /// 1.395 by 1.28, cell (2,1) sits at (0,0) and cell (0,0) at (-2.79, -1.28).
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, 
            (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return pos;
    }

    /// <summary>
    /// Each call for a row returns the next slot in the sequence 0, -1, +1, -2, +2 times CellSize.y
    /// / LabelOnSymbol, so stacked labels fan out around the row. With a height of 1.28, the step
    /// is 0.256. Odd counter values are negated and shifted before halving, and the division is
    /// integer.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float yRoundSize = CellSize.y / LabelOnSymbol;

        int offset = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex] = offset + 1;
        if (offset % 2 != 0)
            offset = -offset - 1;

        return (offset / 2) * yRoundSize;
    }

    /// <summary>
    /// Same alternating sequence as the left side, kept in its own per-row counters.
    /// </summary>
    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float yRoundSize = CellSize.y / LabelOnSymbol;

        int offset = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex] = offset + 1;
        if (offset % 2 != 0)
            offset = offset * -1 - 1;

        return (offset / 2) * yRoundSize;
    }

    #endregion

    private void CheckPayLines()
    {
        // All wins in a bonus round pay three times.
        int allWinMulti = IsBonusGameActive() ? 3 : 1;

        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();

        for (int i = 0; i < m_ActivePayLinesCount; ++i)
        {
            List<int> baseIconIndexes = new List<int>();
            List<CSymbolLuckyCoin> baseIconList = new List<CSymbolLuckyCoin>();

            List<int> wildIconIndexes = new List<int>();
            List<CSymbolLuckyCoin> wildIconList = new List<CSymbolLuckyCoin>();

            Vector2[] linesCells = PayLinesConfig.GetLineCells(i);

            bool IsAnyIconWild = false;
            // The walk starts at the line's first cell in the check direction. A leading wild
            // leaves the line type undetermined (ST_INVALID) until the first non-wild symbol fixes
            // it.
            int checkLineIndex = CheckType == ECheckPayLinesType.LeftToRight ? 0 : linesCells.Length - 1;
            CSymbolLuckyCoin symbol = m_Symbols[(int)linesCells[checkLineIndex].x, (int)linesCells[checkLineIndex].y];
            ESymbolTypeLuckyCoin symbolType = symbol.GetSymbolType();
            ESymbolTypeLuckyCoin prevSymbolType = symbolType == ESymbolTypeLuckyCoin.ST_WILD ? ESymbolTypeLuckyCoin.ST_INVALID : symbolType;
            baseIconIndexes.Add(checkLineIndex);
            baseIconList.Add(symbol);

            if (symbolType == ESymbolTypeLuckyCoin.ST_WILD)
            { 
                wildIconIndexes.Add(checkLineIndex);
                wildIconList.Add(symbol);
                IsAnyIconWild = true;
            }

            // The run ends at any scatter, including a scatter in the first cell, which stops it
            // at once. It also ends at the first non-wild that differs from the fixed type. Wilds
            // extend the run, and the first non-wild becomes the symbol whose pay table is used.
            for (int cellIndex = 1; cellIndex < linesCells.Length; ++cellIndex) 
            {
                int sourceIndex = CheckType == ECheckPayLinesType.LeftToRight ? cellIndex : checkLineIndex - cellIndex;
                CSymbolLuckyCoin nextSymbol = m_Symbols[(int)linesCells[sourceIndex].x, (int)linesCells[sourceIndex].y];
                ESymbolTypeLuckyCoin nextSymbolType = nextSymbol.GetSymbolType();
                if (nextSymbolType == ESymbolTypeLuckyCoin.ST_SCATTER || prevSymbolType == ESymbolTypeLuckyCoin.ST_SCATTER) 
                {
                    break;
                }

                if (prevSymbolType != ESymbolTypeLuckyCoin.ST_INVALID && prevSymbolType != nextSymbolType && nextSymbolType != ESymbolTypeLuckyCoin.ST_WILD)
                {
                    break;
                }

                if (nextSymbolType != ESymbolTypeLuckyCoin.ST_WILD)
                {
                    prevSymbolType = nextSymbolType;
                    symbol = nextSymbol;
                }
                else 
                {
                    IsAnyIconWild = true;
                }

                baseIconIndexes.Add(sourceIndex);
                baseIconList.Add(nextSymbol);
                // Only wilds unbroken from the start count toward the wild run: the count must
                // equal cellIndex. So in W W A A B the wild run is 2 and the base run is 4 with A.
                if (nextSymbolType == ESymbolTypeLuckyCoin.ST_WILD && wildIconIndexes.Count == cellIndex)
                {
                    wildIconIndexes.Add(sourceIndex);
                    wildIconList.Add(nextSymbol);
                }

            }

            int iconCount = baseIconIndexes.Count;
            int minSize = symbol.GetMinSize();
            int wildIconCount = wildIconIndexes.Count;
            int wildMinSize = GetReelsCount();
            if (wildIconCount != 0) 
            {
                wildMinSize = wildIconList[0].GetMinSize();
            }

            // A line is skipped only when both runs are short. With no wilds, the wild minimum is
            // the reel count, so the wild run of 0 can never qualify.
            if (iconCount < minSize && wildIconCount < wildMinSize)
                continue;

            // Any wild in the run doubles the base pay. For W W A A B: base = A.GetCost(4) * bet *
            // 2 * multiplier, and wild = W.GetCost(2) * bet * multiplier. The larger of the two
            // pays, and a tie goes to the wild branch.
            int multi = IsAnyIconWild ? 2 : 1;
            int baseWin = symbol.GetCost(iconCount) * GetBet() * multi * allWinMulti;

            int wildWin = 0;
            if (wildIconCount != 0)
            {
                wildWin = wildIconList[0].GetCost(wildIconCount) * GetBet() * allWinMulti;
            }

            if (baseWin > wildWin)
            {
                float WonType_BaseWonEffectTime = WonEffectTime;
                EWonType WonType_BaseType = EWonType.WT_BASE;
                // If every icon was wild, the clip lists are indexed by the wild type. Each clip
                // list therefore needs an entry at every symbol type value.
                if (prevSymbolType == ESymbolTypeLuckyCoin.ST_INVALID) prevSymbolType = ESymbolTypeLuckyCoin.ST_WILD;
                AudioClip WonType_BaseIconWon = IconsWonShort[(int)prevSymbolType];
                if (iconCount > ShortWonEffectIconCount && iconCount < ExtraWonEffectIconCount) 
                {
                    WonType_BaseWonEffectTime = WonEffectTime;
                    WonType_BaseType = EWonType.WT_BASE;
                    WonType_BaseIconWon = IconsWonMiddle[(int)prevSymbolType];
                } 
                else if (iconCount >= ExtraWonEffectIconCount)
                {
                    WonType_BaseWonEffectTime = ExtraWonEffectTime;
                    WonType_BaseType = EWonType.WT_EXTRA;
                    WonType_BaseIconWon = IconsWonLong[(int)prevSymbolType];
                }

                SetGreyscaleIconMode();

                foreach (CSymbolLuckyCoin iconItem in baseIconList)
                {
                    iconItem.ShowWonEffect(WonType_BaseType);
                }
                m_WonLines.Add(new CWonLineLuckyCoin(baseWin, m_PayLines[i], baseIconIndexes, baseIconList, WonType_BaseWonEffectTime, WonType_BaseType, m_Audio, WonType_BaseIconWon));
                m_WinSum += baseWin;
            }
            else 
            {
                SetGreyscaleIconMode();
                AudioClip WonType_WildWin = IconsWonShort[(int)ESymbolTypeLuckyCoin.ST_WILD];
                if (wildIconCount > ShortWonEffectIconCount && wildIconCount < ExtraWonEffectIconCount)
                {
                    WonType_WildWin = IconsWonMiddle[(int)ESymbolTypeLuckyCoin.ST_WILD];
                }
                else if (wildIconCount >= ExtraWonEffectIconCount)
                {
                    WonType_WildWin = IconsWonLong[(int)ESymbolTypeLuckyCoin.ST_WILD];
                }

                foreach (CSymbolLuckyCoin iconItem in baseIconList)
                {
                    iconItem.ShowWonEffect(EWonType.WT_BASE);
                }
                m_WonLines.Add(new CWonLineLuckyCoin(wildWin, m_PayLines[i], wildIconIndexes, wildIconList, WonEffectTime, EWonType.WT_BASE, m_Audio, WonType_WildWin));
                m_WinSum += wildWin;
            }
        }

        List<Vector2> ScatterPointList = new List<Vector2>();
        List<int> ScatterIndexList = new List<int>();
        List<CSymbolLuckyCoin> ScatterList = new List<CSymbolLuckyCoin>();

        // Scatters pay anywhere on the grid. lastIndex ends as the scatter count and also numbers
        // the entries.
        int lastIndex = 0;
        for (int j = 0; j < ReelsCount; ++j) 
        {
            for (int k = 0; k < SymbolsCount; ++k) 
            {
                CSymbolLuckyCoin buf_Scatter = m_Symbols[j, k];
                if (buf_Scatter.GetSymbolType() != ESymbolTypeLuckyCoin.ST_SCATTER) 
                {
                    continue;
                }

                ScatterPointList.Add(new Vector2(j, k));
                ScatterList.Add(buf_Scatter);
                ScatterIndexList.Add(lastIndex++);
            }
        }

        if (ScatterList.Count > 0 && ScatterList[0].GetMinSize() <= lastIndex)
        {
            SetGreyscaleIconMode();
            CPayLine ScatterLine = CreateScatterLine(ScatterPointList);
            // Scatter pay scales with the full stake. For example, 3 scatters at a cost of 5, a
            // bet of 2 and 20 lines pay 5 * 2 * 20 = 200, tripled in a bonus round. It is added
            // after every payline, so it is always the last won-line entry.
            int scatter_WinSum = ScatterList[0].GetCost(lastIndex) * GetBet() * m_ActivePayLinesCount * allWinMulti;

            AudioClip ScatterAudio = lastIndex >= 3 ? IconsWonScatterLong : IconsWonScatter;
            // Three or more scatters add a WT_SCATTER entry and lock Take and Risk. Fewer add a
            // WT_BASE entry and highlight the scatters here directly.
            if (lastIndex >= 3)
            {
                m_WonLines.Add(new CWonLineLuckyCoin(scatter_WinSum, ScatterLine, ScatterIndexList, ScatterList, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, ScatterAudio));
                TakeButton.interactable = false;
                RiskButton.interactable = false;
            }
            else 
            {
                m_WonLines.Add(new CWonLineLuckyCoin(scatter_WinSum, ScatterLine, ScatterIndexList, ScatterList, ScatterEffectTime, EWonType.WT_BASE, m_Audio, ScatterAudio));
                foreach (CSymbolLuckyCoin ScatterSymbol in ScatterList)
                {
                    ScatterSymbol.ShowWonEffect(EWonType.WT_BASE);
                }
            }
            m_WinSum += scatter_WinSum;
        }

        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);  
        SavePlayerStates();

        // Outside a tournament, a failed credit check has already shown game over, so nothing else
        // runs.
        if (!m_IsTournamentActive && !CheckCredits())
            return;

        if (m_IsBonusGameActive) 
        {
            m_BonusGame.SetWinText(m_WinSum);
        }

        if (m_WonLines.Count == 0 && !CheckTournamentsGame())
            return;

        if (!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }

        // A result with wins runs the effect cycle. With no wins, a bonus round spins again or
        // finishes, and auto spin takes the zero win and respins after AutoSpinTimeout. A manual
        // spin with no wins simply waits for input.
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
            float delta = CheckBonusGameIcon();
            StartCoroutine(DelayAction(delta, () =>
            {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin)
        {
            TakeWin();

            StartCoroutine(DelayAction(AutoSpinTimeout, () =>
            {
                StartSpin();
            }));
        }
    }

    /// <summary>
    /// Applies grayscale only before the first won line is added, so it runs once per evaluation
    /// however many lines win.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        if (m_CheatEffectType != EEffectType.ET_Grayscale)
            return;

        if (m_WonLines.Count > 0)
            return;

        foreach (CSymbolLuckyCoin newSymbol in m_Symbols)
        {
            if (newSymbol != null)
            { 
                newSymbol.SetGrayScaleMode();
            }
        }
    }

    /// <summary>
    /// Restarts the cycle at the first won line and pauses the bonus background music until
    /// HideWonEffect finishes a pass. m_WonLines must not be empty.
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
    /// Stops audio and resets every payline, symbol and won line. The null checks cover an empty
    /// grid before the first spin and the list created late in Init.
    /// </summary>
    private void HideAllWonEffects()
    {
        if (m_Audio.isPlaying)
            m_Audio.Stop();

        foreach (CPayLine payline in m_PayLines)
        {
            payline.HideOutLines();
            payline.SetLabelBaseColor();
        }

        foreach (CSymbolLuckyCoin symbol in m_Symbols)
        {
            if (symbol != null) 
            {
                symbol.SetBaseColor();
                symbol.HideWonEffect();
            }
        }

        if (m_WonLines != null)
        {
            foreach (CWonLineLuckyCoin wonLine in m_WonLines)
            {
                wonLine.HideWonEffect(false);
            }
        }
    }

    private void ShowWonEffect()
    {
        SetDarkColor();

        CWonLineLuckyCoin wonLine = m_WonLines[m_WonLinesIndex];
        // The first pass uses the entry's own time, and later passes use WonEffectShowSecondTime.
        // A scatter entry first clears all per-symbol highlights.
        m_EffectTimeout = m_IsWonEffectShowFirstTime ? wonLine.GetShowTime() : WonEffectShowSecondTime;

        if (wonLine.IsScatter()) 
        {
            foreach (CSymbolLuckyCoin symbol in m_Symbols)
            {
                symbol.HideWonEffect();
            }
        }

        wonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Hides the current line and shows the next. After the last line, the branch depends on
    /// whether that entry reported IsScatter. Scatter entries are appended last, so this is the
    /// scatter result when there is one.
    /// </summary>
    private void HideWonEffect()
    {
        m_WonEffectTime = 0;

        var IsHidenLineScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);

        m_WonLinesIndex++;
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }

        m_IsWonEffectEnabled = false;

        bool isEffectFirstTime = m_IsWonEffectShowFirstTime;
        m_IsWonEffectShowFirstTime = false;

        m_WonLinesIndex = 0;
        foreach (CPayLine payline in m_PayLines)
        {
            payline.HideOutLines();
            payline.SetLabelBaseColor();
        }

        if (m_IsBonusGameActive)
        { 
            m_BonusBackAudio.Play();
        }

        if (IsHidenLineScatter)
        {
            SetDarkColor();
            // A new bonus round gets BonusSpinCount spins, and a retrigger adds to what is left.
            // For example, 3 remaining plus 10 gives 13. The panel opens with the flag from before
            // this win.
            if (!m_IsBonusGameActive)
            {
                //Settings from start bonus game
                m_BonusSpinCount = BonusSpinCount;
            }
            else
            {
                m_BonusSpinCount += BonusSpinCount;
            }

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
            float delta = CheckBonusGameIcon();
            StartCoroutine(DelayAction(delta, () => 
            {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin)
        {
            TakeWin();

            if (!CheckTournamentsGame())
                return;

            StartCoroutine(DelayAction(AutoSpinTimeout, () => 
            {
                StartSpin();
            }));
        }
        else
        {
            // For a manual spin the lines keep cycling, now at 1 s each, and the Take/Risk prompt
            // starts only after the first pass.
            ShowAllWonEffects();
            if (isEffectFirstTime)
            {
               PlayWaitingTakeWon();
            }
        }
    }

    /// <summary>
    /// Symbols are darkened only in grayscale mode, while payline labels are always darkened.
    /// </summary>
    private void SetDarkColor()
    {
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolLuckyCoin symbol in m_Symbols)
            {
                symbol.SetDarkColor();
            }
        }
        foreach (CPayLine payline in m_PayLines)
        {
            payline.SetLabelDarkColor();
        }
    }

    /// <summary>
    /// Opens the bonus panel in its finished state, zeroes the spin count and offers Take and Risk
    /// instead of Auto.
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
    /// Runs _Callback after _DeltaTime seconds. It runs as a coroutine of this component, so it
    /// needs the GameObject to stay active until then.
    /// </summary>
    IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);

        _Callback();
    }

    /// <summary>
    /// Saves state and returns a delay of 0 seconds, which callers wait before the next bonus step.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        SavePlayerStates();
        return 0;
    }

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
    /// Any earlier loop is stopped before a new one starts, so only one rescheduling chain runs.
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

    private void PlayWaitingEffect()
    {
        if (!m_IsWaitingEnabled)
            return;

        // Four sprite swaps over each 2-second cycle at 0, 0.5, 1.0 and 1.5 s. Even steps light
        // Take and odd steps light Risk. Each closure gets its own IsTakeEnabled because the
        // variable is declared inside the loop. The method reschedules itself until
        // m_IsWaitingEnabled is cleared.
        float delta = 0;
        int side_key = 4;
        for (int i = 0; i < side_key; ++i)
        {
            delta = PlayWaitingEffectTime / side_key * i;
            bool IsTakeEnabled = i % 2 == 0;
            StartCoroutine(DelayAction(delta, () =>
            {
                SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
            }));
        }

        m_Audio.PlayOneShot(WaitingTakeWon);
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () =>
        {
            PlayWaitingEffect();
        }));
    }

    /// <summary>
    /// Both sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite does
    /// nothing once the flag is false. That check also makes swaps still queued from the loop have
    /// no effect.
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

    #region PlayerStates methods

    /// <summary>
    /// Normal play writes the bonus state to ObscuredPrefs and the lines, bet index, win and
    /// credits through UserManager. A tournament hands its state to m_TournamentGame instead.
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
    /// Missing keys fall back to defaults. The active line count always comes from
    /// UserManager.MaxLines rather than a saved value. A tournament starts from DefaultCredits and
    /// bet index 0 and takes its bet, win and bonus state from the current tournament data.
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

    #endregion

    /// <summary>
    /// Shows at most one video per finished bonus round; the flag is cleared before showing.
    /// </summary>
    private void TryShowVideoAds()
    {
        if (!m_WasBonusGamePlaing) 
            return;

        m_WasBonusGamePlaing = false;

        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowVideo();
        }
    }

    /// <summary>
    /// Rejects clicks within ButtonDisabledTime of the last accepted one, including the first 0.3 s
    /// after start, and restarts the timer on each accepted click.
    /// </summary>
    private bool IsButtonClickEnabled()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
            return false;

        m_ButtonDisabledTimeout = 0;
        return true;
    }

    #region Tournaments methods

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
    /// A tournament ends only outside a bonus round and only when m_TournamentGame says it cannot
    /// continue; auto spin is switched off before game over.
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
        // The check waits while won lines are still cycling, reels are moving or a bonus round
        // runs. The later calls in TakeWin, CheckPayLines and HideWonEffect pick it up.
        if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
            return;

        CheckTournamentsGame();
    }

    #endregion
}
