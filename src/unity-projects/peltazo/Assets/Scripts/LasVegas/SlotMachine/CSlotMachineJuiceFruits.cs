/*
 * Runs one slot machine scene. It takes the stake, spins the reels, collects the symbols they
 * report through OnSymbolFinished and OnSymbolStopped, scores the active pay lines and scatters,
 * cycles the win animations, and hands control to the bonus, risk and tournament components. When
 * the stopped-symbol count reaches zero, CheckPayLines fills m_WonLines and m_WinSum, and Update
 * then steps through the won lines via HideWonEffect. A win stays in m_WinSum until TakeWin moves
 * it to credits or the risk game doubles or clears it. Credits, bet, lines and bonus progress are
 * saved after most changes and restored in Start, so reloading the scene resumes an unfinished
 * bonus.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineJuiceFruits : CSlotMachineBase
{    
    /// <summary>
    /// Sets the direction in which pay lines are read and the order in which reels start.
    /// LeftToRight starts reel 0 first and reads each line from its first cell; the other setting
    /// runs both from the last.
    /// </summary>
    public ECheckPayLinesType CheckType = ECheckPayLinesType.LeftToRight;    
    /// <summary>
    /// Bet index used when no saved BetIndex exists; it indexes BetLineConfig.
    /// </summary>
    public int DefaultBetIndex = 0;

    /// <summary>
    /// Scene reels in reel order; InitReels takes the first ReelsCount entries by position.
    /// </summary>
    public CReelJuiceFruits[] BaseReel;
    public CPayLine PayLineBase;
    public CPayLineConfig PayLinesConfig;
    public CMenuInfo m_MenuInfo;

    public Image BaseUIPanelImage;
    public TextMeshProUGUI LinesText, CreditsText, BetText, BetLineText, WinText;
    public Button InfoButton, AutoButton, StopAutoButton, RiskButton, CloseRiskButton, DecBetLineButton, IncBetLineButton, DecLinesButton, IncLinesButton, TakeButton, SpinButton, StopSpinButton;
    public Sprite TakeButtonEnabledSprite, TakeButtonDisabledSprite, RiskButtonEnabledSprite, RiskButtonDisabledSprite;

    /// <summary>
    /// Starting credits when nothing is saved, and the fixed credit pool at the start of every
    /// tournament.
    /// </summary>
    public int DefaultCredits = 1000;
    /// <summary>
    /// Per-line bet steps. m_BetLineIndex selects one, and the total stake is that value times the
    /// active line count.
    /// </summary>
    public int[] BetLineConfig;

    public float SpinSpeed = 0.5f;
    public float SpinTime = 2f; 
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;  
    /// <summary>
    /// Bounds for the random reel offset, which Start replaces with UserManager values. Unity's
    /// integer Random.Range excludes RandMax.
    /// </summary>
    public int RandMin = -5, RandMax = 5;
    /// <summary>
    /// Percent chance, checked against a roll of 0..99, that a bonus spin keeps its raw offset and
    /// can show scatters. Start overwrites it.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;
    /// <summary>
    /// Stagger between reel starts: the reel started i-th begins i times this later.
    /// </summary>
    public float ReelDelayTime = 0.4f;
    /// <summary>
    /// Seconds after a manual spin before the stop button appears.
    /// </summary>
    public float ShowStopSpinButtonTimeOut = 1.6f;

    /// <summary>
    /// Free spins awarded by a scatter win, or added to a bonus that is already running.
    /// </summary>
    public int BonusSpinCount = 10;
    public CBonusGameJuiceFruits m_BonusGame;
    public CRiskGameJuiceFruits m_RiskGame;

    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    /// <summary>
    /// Pause between an automatic take and the next auto spin.
    /// </summary>
    public float AutoSpinTimeout = 0.5f;
    /// <summary>
    /// Wait before leaving the scene so the close sound can play.
    /// </summary>
    public float ExitTimeout = 1f;

    /// <summary>
    /// Run lengths that choose the win effect: more than 2 symbols use the middle clip, and 5 or
    /// more use the long clip and the extra effect.
    /// </summary>
    private int ShortWonEffectIconCount = 2, ExtraWonEffectIconCount = 5;
    private float ButtonDisabledTime = 0.3f;
    /// <summary>
    /// Display durations. Each won line shows for its own time on the first pass and for
    /// WonEffectShowSecondTime on later passes; scatter lines use ScatterEffectTime.
    /// </summary>
    private float WonEffectShowSecondTime = 1f, WonEffectTime = 2f, ExtraWonEffectTime = 4f, ScatterEffectTime = 6f;
    private bool m_IsWonEffectShowFirstTime = true;
    /// <summary>
    /// ObscuredInt keeps these values encoded in memory. They convert implicitly to int in
    /// arithmetic and comparisons.
    /// </summary>
    private ObscuredInt m_Credits = (ObscuredInt)0, m_BetLineIndex = (ObscuredInt)0, m_ActivePayLinesCount = (ObscuredInt)0, m_WinSum = (ObscuredInt)0;
    private ObscuredBool m_IsBonusGameActive = (ObscuredBool)false;
    /// <summary>
    /// -1 is the unset bonus icon type, the same default that LoadPlayerStates uses.
    /// </summary>
    private ObscuredInt m_BonusIconType = (ObscuredInt)(-1), m_BonusSpinCount = (ObscuredInt)0;

    private CReelJuiceFruits[] m_Reels;
    private CPayLine[] m_PayLines;
    /// <summary>
    /// Visible grid indexed [reel, row], filled by OnSymbolFinished as reels settle. CheckPayLines
    /// reads every cell, so the whole grid must be filled before scoring.
    /// </summary>
    private CSymbolJuiceFruits[,] m_Symbols;

    /// <summary>
    /// Symbols still moving in the current spin. StartSpin sets it from the reels' counts and
    /// OnSymbolStopped counts it down. While it is positive, bet changes and the tournament
    /// time-out are blocked.
    /// </summary>
    private int m_SpinedSymbolsCount;
    /// <summary>
    /// Per reel, how many rows have reported this spin; reaching SymbolsCount means the reel has
    /// settled.
    /// </summary>
    private int[] m_SpinedReels;

    /// <summary>
    /// Per-row counters of labels already placed on each side, used to fan the labels apart.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;
    private int[] m_RightLabelPositionYOffsets;

    /// <summary>
    /// Wins found by the last CheckPayLines, shown one at a time; m_WonLinesIndex is the one on
    /// screen.
    /// </summary>
    private List<CWonLineJuiceFruits> m_WonLines;
    private int m_WonLinesIndex;    

    private bool m_IsWonEffectEnabled;
    /// <summary>
    /// m_ButtonDisabledTimeout is the time since the last accepted click. m_WonEffectTime runs
    /// against m_EffectTimeout for the current won line.
    /// </summary>
    private float m_ButtonDisabledTimeout, m_WonEffectTime, m_EffectTimeout;

    private bool m_CanShowStopSpinButton;
    private float m_ShowStopSpinButtonTime;

    private bool m_IsAutoSpin, m_WasBonusGamePlaing, m_IsRiskGameActive;
    private int m_ScatterCount;
    /// <summary>
    /// Lets the remaining reels extend their spin for scatters at most once per spin; StopSpin
    /// clears it.
    /// </summary>
    private bool m_CanContinueSpin;

    private float PlayWaitingEffectTime = 2f;
    private bool m_IsWaitingEnabled;
    private Coroutine m_WaitingCoroutine;
    /// <summary>
    /// In grayscale mode the grid is grayed on the first win and darkened while effects play; other
    /// modes leave symbol colors as they are.
    /// </summary>
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    // SOUND
    private AudioSource m_Audio, m_BonusBackAudio;
    public AudioClip ReelSpin, ReelSpinBonus, ReelStop, AutoStart, AutoStop, BackClose, Bet, InfoClose, InfoNext, Lines, TakeWon;
    public GameObject ButtonsAudio;
    [HideInInspector]
    public AudioSource m_ButtonsAudio;
    public List<AudioClip> Scatters, IconsWonShort, IconsWonMiddle, IconsWonLong;
    public AudioClip IconsWonScatter, IconsWonScatterLong, RiskWon, RiskLost, WaitingTakeWon;

    // ADS
    public GameObject BonusBackgroundGroup;
    public CAdsSystem m_AdsSystem;

    // PAY LINES
    public static Vector2 CellSize = new Vector2(1.4f, 1.28f);
    /// <summary>
    /// Label slots per cell height, so one label step is CellSize.y / 5 = 0.256 units.
    /// </summary>
    public static int LabelOnSymbol = 5;

    // TOURNAMENT
    public ObscuredBool m_IsTournamentActive = (ObscuredBool)false;
    /// <summary>
    /// Per-line bet in tournaments, replaced by the loaded tournament data.
    /// </summary>
    private int m_TournamentBet = 10;
    public CTournamentGame m_TournamentGame;

    // DEBUG
    public GameObject DebugPanel;    

    /// <summary>
    /// Order matters here. Banners, screen and camera setup come first, then settings from
    /// UserManager, then saved state. Init runs last because it uses the loaded credits, lines and
    /// bonus flags.
    /// </summary>
    void Start()
    {
        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }

        // Low frame rate without vsync while the scene builds; Init raises both at its end.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;
                        
        // All four cameras are looked up by name, so renaming them in the scene breaks startup.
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

        // The key must be set before LoadPlayerStates reads any ObscuredPrefs value.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
        LoadPlayerStates();

        Init();
    }

    /// <summary>
    /// Pay lines, reels and the grid are created first, because the child components and
    /// UpdateBetLineControls index into them.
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

        // A saved bonus with spins left resumes at once; one with zero spins left is dropped.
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
            }
        }
        if (m_IsTournamentActive)
        {
            m_TournamentGame.StartGame();
        }

        // A win left untaken when the scene closed is paid out on load. During a bonus it stays
        // pending and keeps accumulating.
        if (!m_IsBonusGameActive && m_WinSum > 0)
        {
            m_Credits += m_WinSum;
            AddTournamentsScore((int)m_WinSum);
            m_WinSum = 0;
        }

        WinText.text = m_WinSum.ToString();
        CreditsText.text = m_Credits.ToString();
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        BetLineText.text = GetBet().ToString();
        UpdateBetLineControls();

        m_WonLines = new List<CWonLineJuiceFruits>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;
        // Raise to the play frame rate once setup is done.
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    /// <summary>
    /// Runs three timers: the click debounce, the delayed stop-spin button, and the won-line cycle,
    /// which calls HideWonEffect each time the current line's display time runs out.
    /// </summary>
    void Update()
    {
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

    /// <summary>
    /// Resets per-spin state, takes the stake and starts every reel with a random offset. The
    /// counts returned by the reels add up to m_SpinedSymbolsCount, which OnSymbolStopped counts
    /// down to trigger scoring.
    /// </summary>
    public void StartSpin()
    {
        m_ScatterCount = 0;
        m_CanContinueSpin = true;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;

        HideAllWonEffects();

        // Only base-game spins cost credits. A bonus spin uses up one free spin, and a tournament
        // spin is handed to the tournament component. Clearing m_WasBonusGamePlaing stops a later
        // take from offering the post-bonus ad.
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
        
        // The stop and Auto buttons are offered only on manual spins outside the bonus.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0;
            AutoButton.gameObject.SetActive(true);
        }
        
        m_SpinedSymbolsCount = 0;
        int l = m_Reels.Length;        
        for (int i = 0; i < l; i++)
        {
            // With RightToLeft the last reel starts first. The delay uses i, the start order, not
            // the reel index.
            int index = CheckType == ECheckPayLinesType.LeftToRight ? i : l - 1 - i;
            // Integer Random.Range excludes the upper bound, so with the defaults the offset is
            // one of -5..4.
            int offset = Random.Range(RandMin, RandMax);
            // A roll at or above ChanceGetScatterInBonusGame swaps the offset for one the reel
            // picks without a scatter. With the default of 2, that happens on 98 of 100 bonus
            // spins.
            if (m_IsBonusGameActive && Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            {
                offset = m_Reels[index].GetSpinOffsetWithoutScatter(offset);
            }
            m_SpinedSymbolsCount += m_Reels[index].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, offset);
            m_SpinedReels[i] = 0;
        }

        UpdateBetLineControls();
        // Saved after the stake and free-spin count change, so the stored state already reflects
        // this spin.
        SavePlayerStates();

        if (!m_IsBonusGameActive)
        {
            m_Audio.PlayOneShot(ReelSpin);
        }
    }

    /// <summary>
    /// Manual stop. It hides the stop button, cancels any pending scatter extension by clearing
    /// m_CanContinueSpin, and tells each reel to stop. Scoring still waits for OnSymbolStopped.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();

        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;

        m_CanContinueSpin = false;
        foreach (CReelJuiceFruits _Reel in m_Reels)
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
        return CSlotMachineBase.ReelsCount;
    }

    public int GetWinSum()
    {
        return (int)m_WinSum;
    }

    public int GetBet()
    {                
        return GetBetByIndex((int)m_BetLineIndex);
    }

    /// <summary>
    /// During a tournament every index returns m_TournamentBet, so stepping the index never changes
    /// the stake.
    /// </summary>
    public int GetBetByIndex(int BetIndex)
    {
        if (!m_IsTournamentActive)
        {
            return BetLineConfig[BetIndex];
        }
        return m_TournamentBet;
    }

    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    public void SetBonusIconType(ESymbolTypeJuiceFruits _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypeJuiceFruits GetBonusIconType()
    {
        return (ESymbolTypeJuiceFruits)(int)m_BonusIconType;
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    private void InitReels()
    {
        // Each reel is parented under this object and shifted by a random start offset;
        // m_SpinedReels gets one counter per reel.
        m_Reels = new CReelJuiceFruits[CSlotMachineBase.ReelsCount];
        m_SpinedReels = new int[CSlotMachineBase.ReelsCount];
        
        for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
        {            
            CReelJuiceFruits _Reel = BaseReel[i];
            _Reel.Init(this, i);
            _Reel.GetComponent<Transform>().SetParent(this.transform);
            _Reel.MoveOn(Random.Range(RandMin, RandMax));
            m_Reels[i] = _Reel;
        }        
    }

    /// <summary>
    /// Label counters start at zero for each row. Line i is instantiated from the template with
    /// line i of PayLinesConfig, and CheckPayLines relies on that match.
    /// </summary>
    private void InitPayLines()
    {
        m_LeftLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
        m_RightLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
        for (int i = 0; i < CSlotMachineBase.SymbolsCount; i++)
        {
            m_LeftLabelPositionYOffsets[i] = 0;
            m_RightLabelPositionYOffsets[i] = 0;
        }

        int l = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[l];

        for (int i = 0; i < l; i++)
        {
            CPayLine _PayLine = Instantiate(PayLineBase);
            _PayLine.Init(this, i, l, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
            _PayLine.GetComponent<Transform>().SetParent(this.transform);
            m_PayLines[i] = _PayLine;
        }
    }

    /// <summary>
    /// Builds a new line through the given scatter cells, flagged as scatter, for a scatter win
    /// display; each scatter win creates its own instance.
    /// </summary>
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine _PayLine = Instantiate(PayLineBase);
        _PayLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
        _PayLine.GetComponent<Transform>().SetParent(this.transform);
        return _PayLine;
    }

    private void InitSymbols()
    {
        m_Symbols = new CSymbolJuiceFruits[CSlotMachineBase.ReelsCount, CSlotMachineBase.SymbolsCount];
    }

    /// <summary>
    /// Called for each settled cell; rows outside 0..SymbolsCount-1 are ignored. It stores the
    /// symbol and counts scatters for the spin. When a reel's last row arrives, it plays a scatter
    /// clip or the stop clip.
    /// </summary>
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolJuiceFruits _Symbol)
    {
        if (_SymbolIndex < 0 || _SymbolIndex >= CSlotMachineBase.SymbolsCount)
        {
            return;
        }

        m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
        m_SpinedReels[_ReelIndex]++;

        if (_Symbol.GetSymbolType() == ESymbolTypeJuiceFruits.ST_SCATTER)
        {
            m_ScatterCount++;
        }            

        int l = m_Reels.Length;
        if (m_SpinedReels[_ReelIndex] == CSlotMachineBase.SymbolsCount) 
        {            
            bool hasScatter = false;
            for (int symbolIndex = 0; symbolIndex < CSlotMachineBase.SymbolsCount; symbolIndex++)
            {
                if (m_Symbols[_ReelIndex, symbolIndex].GetSymbolType() == ESymbolTypeJuiceFruits.ST_SCATTER)
                {
                    hasScatter = true;
                    break;
                }
            }

            // A scatter clip plays only if this reel shows a scatter and three scatters are still
            // reachable. For instance, with 5 reels, 1 scatter so far and reel 1 settled: 1 + 5 -
            // 1 - 1 = 4, which is at least 3.
            bool canContinue = hasScatter && (m_ScatterCount + l - _ReelIndex - 1 >= 3);
            AudioClip _Clip = canContinue ? Scatters[m_ScatterCount - 1] : ReelStop;
            m_Audio.PlayOneShot(_Clip);
            // With at least two scatters landed and reels still to come, every later reel keeps
            // spinning. The next reel gets ScatterSpinTime and each following one half of that
            // more (1.5, 2.25, 3.0 s with the defaults). Clearing the flag limits this to once per
            // spin.
            if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < l - 1)
            {
                // Switches to the bonus spin sound once the scatter clip has finished.
                StartCoroutine(DelayAction(_Clip.length, () =>
                {
                    m_Audio.Stop();
                    m_Audio.PlayOneShot(ReelSpinBonus);
                }));
                float time = ScatterSpinTime;

                for(int indexReel = _ReelIndex; indexReel < l - 1; indexReel++)
                {
                    m_Reels[indexReel + 1].СontinueSpin(time, ScatterSpinSpeed);
                    time += ScatterSpinTime / 2;
                }                
                m_CanContinueSpin = false;
            }
        }
    }

    /// <summary>
    /// Counts down each stopped symbol. The last one triggers scoring after the length of the stop
    /// clip, so CheckPayLines runs only once the whole grid is still.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolJuiceFruits _Symbol)
    {                
        m_SpinedSymbolsCount--;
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

    /// <summary>
    /// When the bonus is finished, the bonus ends and the win waits for Take or Risk. Otherwise the
    /// next free spin starts: after CheckBonusGameIcon's delay if the bonus was already running, or
    /// at once if it has just begun.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        bool wasGameActive = _IsBonusGameActive;
        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;

        HideAllWonEffects();        
        m_IsAutoSpin = false;

        if (_IsBonusGameFinished)
        {
            // Marks that a bonus was played, so the next Take or closed risk game offers a video
            // ad.
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeJuiceFruits.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else if(wasGameActive)
        {
            float deltaTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(deltaTime, () =>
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
    /// Locks Take and Risk while a card pick is resolved.
    /// </summary>
    public void OnRiskGameCardSelected()
    {
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    /// <summary>
    /// A loss clears the win and leaves only Close. A dead heat keeps the win unchanged. A risk win
    /// doubles it, so 40 becomes 80. Losses and wins are pushed to the tournament and saved.
    /// </summary>
    public void OnRiskGameFinished(ERiskResult _Result)
    {
        RiskButton.interactable = true;
        if (_Result == ERiskResult.RR_Lost)
        {            
            TakeButton.interactable = false;
            RiskButton.gameObject.SetActive(false);
            CloseRiskButton.gameObject.SetActive(true);
            m_WinSum = (int)0;
            WinText.text = m_WinSum.ToString();
            SetTournamentsWin((int)m_WinSum);
            SavePlayerStates();
            m_Audio.PlayOneShot(RiskLost);
        }
        else
        {
            TakeButton.interactable = true;            
            PlayWaitingTakeWon();
            if (_Result == ERiskResult.RR_DeadHeat)
            {
                return;
            }
            m_WinSum *= 2;
            WinText.text = m_WinSum.ToString();
            SetTournamentsWin((int)m_WinSum);
            SavePlayerStates();
            m_Audio.PlayOneShot(RiskWon);
        }
    }

    /// <summary>
    /// After the risk panel closes, the remaining credits and the tournament state decide whether
    /// play can continue.
    /// </summary>
    public void OnRiskGameHided()
    {
        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// Each exit plays the close sound, waits ExitTimeout, shuts down the ad system if one is set,
    /// and loads the target scene.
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
            // Records this scene so the free credits scene can return to it.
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

    /// <summary>
    /// Steps go through SetActivePayLinesCount, which applies the click debounce and the range
    /// check.
    /// </summary>
    public void IncActivePayLines()
    {
        SetActivePayLinesCount(m_ActivePayLinesCount + 1);
    }

    public void DecActivePayLines()
    {
        SetActivePayLinesCount(m_ActivePayLinesCount - 1);
    }

    /// <summary>
    /// Steps go through SetBetLineIndex, which applies the click debounce and the range check.
    /// </summary>
    public void IncBetLine()
    {
        SetBetLineIndex(m_BetLineIndex + 1);
    }

    public void DecBetLine()
    {
        SetBetLineIndex(m_BetLineIndex - 1);
    }

    /// <summary>
    /// Enters the bonus with 5 free spins. It shows the bonus panel the same way a scatter win does
    /// in HideWonEffect and hides the tournament UI when the bonus is new.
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
    /// Stops the win display before opening the info menu, then syncs the pay table with the
    /// current bet and lines.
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
    /// Auto play applies from the next result on. The spin in progress finishes normally, then
    /// CheckPayLines or HideWonEffect chains the following spins.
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
    /// If a win is on screen, stopping auto play returns Take, Risk and Spin for it; otherwise the
    /// Auto button comes back.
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

    public void OnTakeButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }
        // A running risk game is closed first, which resets its panel and buttons before the win
        // is paid.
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
    /// Stops the blinking and the win display and opens the risk panel; the outcome comes back
    /// through OnRiskGameFinished.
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
        TryShowVideoAds();
    }

    /// <summary>
    /// Moves the win into credits. The display update, tournament score and save happen only for a
    /// positive win with positive credits. The credit and tournament checks then run in every case,
    /// and either can end the game.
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
            AddTournamentsScore((int)m_WinSum);
            m_WinSum = 0;            
            WinText.text = m_WinSum.ToString();
            SetTournamentsWin((int)m_WinSum);
            SavePlayerStates();
        }
        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// Shrinks bet and lines until the stake fits credits plus the pending win. The bet index drops
    /// first, stopping at 0; then lines drop from the current count to the first affordable one.
    /// With bets {1,5,10}, index 2, 5 lines and 30 credits: 10×5=50 fails, 5×5=25 fits, so index 1
    /// and 5 lines remain. Returns false after GameOver when even one line is unaffordable.
    /// </summary>
    private bool CheckCredits()
    {
        if (m_IsTournamentActive)
        {
            return true;
        }
        bool hasCreditsToContinueGame = false;
        // The pending win counts as available, because CheckPayLines calls this before the win is
        // taken.
        int winnedCredits = m_Credits + m_WinSum;

        for (int i = m_BetLineIndex; i >= 0; i--)
        {
            if (GetBetByIndex(i) * m_ActivePayLinesCount <= winnedCredits || i == 0)
            {
                m_BetLineIndex = i;
                break;
            }
        }

        for (int j = m_ActivePayLinesCount; j >= 1; j--)
        {
            if (GetBet() * j <= winnedCredits)
            {
                m_ActivePayLinesCount = j;
                hasCreditsToContinueGame = true;
                break;
            }
        }
        UpdateBetLineControls();
        if (!hasCreditsToContinueGame)
        {
            GameOver();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Disables every play control and shows the base or tournament end menu.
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
    /// Rejects counts outside 1 to the number of lines. Lines shown under the old count are hidden
    /// before the first _Count lines are shown, and each is told whether the info menu is open.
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

        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            m_PayLines[i].HideLine();
        }

        m_ActivePayLinesCount = _Count;
        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);
        }

        UpdateBetLineControls();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(Lines);
        SavePlayerStates();
    }

    /// <summary>
    /// Valid indexes run from 0 to BetLineConfig.Length - 1; anything else is ignored without a
    /// sound.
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
        SavePlayerStates();
    }

    /// <summary>
    /// Refreshes the stake labels and button states. An increase button needs the next step to fit
    /// current credits: with bet 5, 4 lines and 22 credits, a fifth line costs 25, so it stays
    /// disabled. No change is allowed during auto play, bonus, win display or risk game, while
    /// symbols spin, or while a win is uncollected.
    /// </summary>
    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        bool hasCreditsForIncLines = m_ActivePayLinesCount < m_PayLines.Length && !(GetBet() * (m_ActivePayLinesCount + 1) > m_Credits);
        bool hasCreditsForIncBetLine = m_BetLineIndex < BetLineConfig.Length - 1 && !(GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount > m_Credits);
        bool canChangeBetAndLines = !(m_IsAutoSpin || m_IsBonusGameActive || m_IsWonEffectEnabled || m_IsRiskGameActive || m_SpinedSymbolsCount > 0 || m_WinSum != 0);

        IncLinesButton.interactable = canChangeBetAndLines && hasCreditsForIncLines;        
        IncBetLineButton.interactable = canChangeBetAndLines && hasCreditsForIncBetLine;
        DecLinesButton.interactable = canChangeBetAndLines && m_ActivePayLinesCount > 1;        
        DecBetLineButton.interactable = canChangeBetAndLines && m_BetLineIndex > 0;

        // Lines beyond the active count are hidden on every call, which also clears them after the
        // count drops.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
        {
            m_PayLines[i].HideLine();
        }
    }

    /// <summary>
    /// Tournament mode hides the base bet, lines, credits and win controls and every pay line.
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
            {
                m_PayLines[i].HideLine();
            }
        }
    }

    

    /// <summary>
    /// The pay table is updated only while the info menu is showing.
    /// </summary>
    private void TryUpdateMenuInfo()
    {
        if (!m_MenuInfo.isActiveAndEnabled)
        {
            return;
        }
        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    /// <summary>
    /// Centers the grid on the origin using integer halves. For instance, with 5 reels and 3 rows,
    /// cell (0,0) maps to (-2.8, -1.28) and cell (2,1) maps to (0,0).
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 pos = new Vector2((_Coord.x - CSlotMachineBase.ReelsCount / 2) * CellSize.x, (_Coord.y - CSlotMachineBase.SymbolsCount / 2) * CellSize.y);
        return pos;
    }

    /// <summary>
    /// Each call for a row takes that row's next slot, alternating around the center. Counters
    /// 0,1,2,3,4 give offsets of 0, -1, +1, -2, +2 steps of 0.256. Only InitPayLines resets the
    /// counters.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float baseOffset = CellSize.y / LabelOnSymbol;
        int y = m_LeftLabelPositionYOffsets[_SymbolIndex]++;
        if (y % 2 != 0)
        {
            y = (-y - 1);
        }
        return (y / 2) * baseOffset;
    }

    /// <summary>
    /// Same alternating scheme as the left side, with its own counters.
    /// </summary>
    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float baseOffset = CellSize.y / LabelOnSymbol;
        int y = m_RightLabelPositionYOffsets[_SymbolIndex]++;
        if (y % 2 != 0)
        {
            y = (y * (-1) - 1);
        }
        return (y / 2) * baseOffset;
    }

    /// <summary>
    /// Scores the grid after all reels stop. Each active line is walked from its start cell while
    /// symbols match, with wilds standing in. The run pays either as the symbol run or as its
    /// leading wilds, whichever is larger. Scatters pay anywhere on the grid. The result then
    /// decides what follows: game over, win display, the next bonus spin or the next auto spin.
    /// </summary>
    private void CheckPayLines()
    {
        // Bonus spins pay triple.
        int winMultiplier = IsBonusGameActive() ? 3 : 1;
        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;        
        m_WonLines.Clear();
        
        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            List<int> symbolIndexes = new List<int>();
            List<CSymbolJuiceFruits> symbols = new List<CSymbolJuiceFruits>();

            List<int> wildIndexes = new List<int>();
            List<CSymbolJuiceFruits> wilds = new List<CSymbolJuiceFruits>();

            Vector2[] linesCell = PayLinesConfig.GetLineCells(i);

            // The walk starts at the line's first cell for LeftToRight and at its last cell
            // otherwise. Later cells are j or symbolIndex - j.
            int symbolIndex = CheckType == ECheckPayLinesType.LeftToRight ? 0 : linesCell.Length - 1;
            bool hasWild = false;
            CSymbolJuiceFruits currentSymbol = m_Symbols[(int)linesCell[symbolIndex].x, (int)linesCell[symbolIndex].y];
            ESymbolTypeJuiceFruits currentType = currentSymbol.GetSymbolType();
            // A line that opens with a wild has no type to match yet and stores the -1 marker,
            // which the checks below test as ST_INVALID.
            ESymbolTypeJuiceFruits rememberType = (ESymbolTypeJuiceFruits)(currentType == ESymbolTypeJuiceFruits.ST_WILD ? -1 : (int)currentType);
            symbolIndexes.Add(symbolIndex);
            symbols.Add(currentSymbol);

            if (currentType == ESymbolTypeJuiceFruits.ST_WILD)
            {
                wildIndexes.Add(symbolIndex);
                wilds.Add(currentSymbol);
                hasWild = true;
            }

            // Walks the rest of the line and stops at the first scatter or at the first non-wild
            // symbol that differs from the remembered type.
            for (int j = 1; j < linesCell.Length; j++)
            {                
                int index = CheckType == ECheckPayLinesType.LeftToRight ? j : symbolIndex - j;
                CSymbolJuiceFruits _Symbol = m_Symbols[(int)linesCell[index].x, (int)linesCell[index].y];
                ESymbolTypeJuiceFruits _Type = _Symbol.GetSymbolType();
                // A scatter on the line, or in its first cell, stops the walk, so scatters never
                // join a line run.
                if (_Type == ESymbolTypeJuiceFruits.ST_SCATTER || rememberType == ESymbolTypeJuiceFruits.ST_SCATTER)
                {
                    break;
                }

                if (rememberType != ESymbolTypeJuiceFruits.ST_INVALID && rememberType != _Type && _Type != ESymbolTypeJuiceFruits.ST_WILD)
                {
                    break;
                }
                // Wilds don't change the remembered type, so currentSymbol ends as the last
                // non-wild symbol of the run and sets its pay.
                if (_Type != ESymbolTypeJuiceFruits.ST_WILD)
                {
                    rememberType = _Type;
                    currentSymbol = _Symbol;
                }
                else
                {
                    hasWild = true;
                }

                symbolIndexes.Add(index);
                symbols.Add(_Symbol);

                // Leading wilds are collected only while every earlier cell was also wild; Count
                // equal to j means no gap yet. A line of W W Cherry W keeps two leading wilds.
                if (_Type == ESymbolTypeJuiceFruits.ST_WILD && wildIndexes.Count == j)
                {
                    wildIndexes.Add(index);
                    wilds.Add(_Symbol);
                }

            }

            // The line pays if the whole run reaches its paying symbol's minimum, or if the
            // leading wilds reach the wild minimum. With no wilds, that minimum is the reel count,
            // which a wildCount of 0 never reaches.
            int symbolCount = symbolIndexes.Count;
            int rememberMinSize = currentSymbol.GetMinSize();
            int wildCount = wildIndexes.Count;
            int wildMinSize = GetReelsCount();
            if (wildCount != 0)
            {
                wildMinSize = wilds[0].GetMinSize();
            }
            if (symbolCount < rememberMinSize && wildCount < wildMinSize)
            {
                continue;
            }
            
            // Any wild in the run doubles the symbol pay but not the pure wild pay.
            int multiplayer = hasWild ? 2 : 1;
           
            // For example, with bet 2 outside a bonus and a run of W W Cherry Cherry, the symbol
            // pay is Cherry's cost for 4 × 2 × 2 and the wild pay is the wild cost for 2 × 2. The
            // larger is kept, and a tie goes to the wild pay.
            int rememberResult = currentSymbol.GetCost(symbolCount) * GetBet() * multiplayer * winMultiplier;
            int wildResult = 0;
            if (wildCount != 0)
            {
                wildResult = wilds[0].GetCost(wildCount) * GetBet() * winMultiplier;
            }
            if (rememberResult > wildResult)
            {
                float time = WonEffectTime;
                EWonType wonType = EWonType.WT_BASE;                
                // An all-wild run has no remembered type, so it is treated as wild to pick a clip,
                // because the clip lists are indexed by symbol type.
                if (rememberType == ESymbolTypeJuiceFruits.ST_INVALID) rememberType = ESymbolTypeJuiceFruits.ST_WILD;
                AudioClip _clip = IconsWonShort[(int)rememberType];

                // Up to 2 symbols keep the short clip, 3 or 4 use the middle clip, and 5 or more
                // use the long clip with the extra effect and time.
                if (symbolCount > ShortWonEffectIconCount && symbolCount < ExtraWonEffectIconCount)
                {
                    time = WonEffectTime;
                    wonType = EWonType.WT_BASE;                    
                    _clip = IconsWonMiddle[(int)rememberType];
                }
                else if (symbolCount >= ExtraWonEffectIconCount)
                {
                    time = ExtraWonEffectTime;
                    wonType = EWonType.WT_EXTRA;                    
                    _clip = IconsWonLong[(int)rememberType];
                }
                // Only the first win of a check grays the grid, because SetGreyscaleIconMode
                // returns once m_WonLines has entries.
                SetGreyscaleIconMode();
                foreach(var _Symbol in symbols)
                {
                    _Symbol.ShowWonEffect(wonType);
                }
                
                m_WonLines.Add(new CWonLineJuiceFruits(rememberResult, m_PayLines[i], symbolIndexes, symbols, time, wonType, m_Audio, _clip));
                m_WinSum += rememberResult;
                continue;
            }
            // When the wild pay wins, the won line records only the leading wilds and uses index
            // 11 of each clip list.
            SetGreyscaleIconMode();
            AudioClip clip = IconsWonShort[11];
            if (wildCount > ShortWonEffectIconCount && wildCount < ExtraWonEffectIconCount)
            {
                clip = IconsWonMiddle[11];
            }
            else if (wildCount >= ExtraWonEffectIconCount)
            {
                clip = IconsWonLong[11];
            }

            // Every symbol of the run gets the base effect, though the won line stores only the
            // leading wilds.
            foreach (var _Symbol in symbols)
            {
                _Symbol.ShowWonEffect(EWonType.WT_BASE);
            }

            m_WonLines.Add(new CWonLineJuiceFruits(wildResult, m_PayLines[i], wildIndexes, wilds, WonEffectTime, EWonType.WT_BASE, m_Audio, clip));
            m_WinSum += wildResult;
        }

        // Scatters count anywhere on the grid, scanned reel by reel, with no line needed.
        List<Vector2> scatterPositions = new List<Vector2>();
        List<int> scatterIndexes = new List<int>();
        List<CSymbolJuiceFruits> scatterIcons = new List<CSymbolJuiceFruits>();
        int indexScatter = 0;

        for (int reelIndex = 0; reelIndex < CSlotMachineBase.ReelsCount; reelIndex++)
        {
            for (int symbolIndex = 0; symbolIndex < CSlotMachineBase.SymbolsCount; symbolIndex++)
            {
                CSymbolJuiceFruits symbol = m_Symbols[reelIndex, symbolIndex];
                if (symbol.GetSymbolType() != ESymbolTypeJuiceFruits.ST_SCATTER)
                {
                    continue;
                }
                scatterPositions.Add(new Vector2(reelIndex, symbolIndex));
                scatterIcons.Add(symbol);
                scatterIndexes.Add(indexScatter++);
            }
        }

        // Pays once the count reaches the scatter's minimum. The pay also multiplies by the active
        // line count, so it scales with the total stake.
        if (scatterIcons.Count > 0 && scatterIcons[0].GetMinSize() <= indexScatter)
        {
            SetGreyscaleIconMode();
            CPayLine _PayLine = CreateScatterLine(scatterPositions);
            int result = scatterIcons[0].GetCost(indexScatter) * GetBet() * m_ActivePayLinesCount * winMultiplier;
            AudioClip _clip = indexScatter >= 3 ? IconsWonScatterLong : IconsWonScatter;
            // Three or more scatters add a WT_SCATTER line with Take and Risk locked.
            // HideWonEffect starts the bonus when the last line it shows is a scatter line.
            if (indexScatter >= 3)
            {
                m_WonLines.Add(new CWonLineJuiceFruits(result, _PayLine, scatterIndexes, scatterIcons, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, _clip));
                TakeButton.interactable = false;
                RiskButton.interactable = false;
            }
            else
            {
                m_WonLines.Add(new CWonLineJuiceFruits(result, _PayLine, scatterIndexes, scatterIcons, ScatterEffectTime, EWonType.WT_BASE, m_Audio, _clip));
                foreach (var _Symbol in scatterIcons)
                {
                    _Symbol.ShowWonEffect(EWonType.WT_BASE);
                }
            }
            
            m_WinSum += result;
        }

        // The win is shown, pushed to the tournament and saved before any follow-up step.
        WinText.text = m_WinSum.ToString();
        SetTournamentsWin((int)m_WinSum);        
        SavePlayerStates();
        
        // Running out of credits ends the turn here, before any effects play.
        if (!m_IsTournamentActive && !CheckCredits())
        {
            return;
        }

        if (m_IsBonusGameActive)
        {                       
            m_BonusGame.SetWinText(m_WinSum);
        }

        // With no wins and a tournament that can't continue, play stops here; CheckTournamentsGame
        // has already run GameOver.
        if (m_WonLines.Count == 0 && !CheckTournamentsGame())
        {
            return;
        }

        if (!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }

        if (m_WonLines.Count > 0)
        {
            if (!m_IsAutoSpin)
            {
                TakeButton.gameObject.SetActive(true);
                RiskButton.gameObject.SetActive(true);
            }
            // Starts a fresh first pass, so each won line shows for its own full time.
            m_IsWonEffectShowFirstTime = true;
            ShowAllWonEffects();
        }
        else if (m_IsBonusGameActive)
        {            
            // With no wins during a bonus, the next free spin starts, or the bonus ends when spins
            // are used up.
            float deltaTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(deltaTime, () =>
            {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin)
        {
            // With no wins in auto play, the zero win is taken so the credit and tournament checks
            // run, then the next spin follows after AutoSpinTimeout.
            TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, () =>
            {
                StartSpin();
            }));
        }
    }

    /// <summary>
    /// Grays the whole grid once per scoring pass, on the first win found, and only in grayscale
    /// mode; empty cells are skipped.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
        {
            return;
        }
        foreach (CSymbolJuiceFruits _Symbol in m_Symbols)
        {
            if (_Symbol != null)
            {
                _Symbol.SetGrayScaleMode();
            }
        }
    }

    /// <summary>
    /// Starts a pass over m_WonLines from the first entry and pauses the bonus background audio
    /// while it runs. m_WonLines must not be empty, because ShowWonEffect reads its current entry.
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
    /// Stops any sound and resets every pay line's outline and label, every grid symbol's color and
    /// effect, and each won line. Grid cells are null before the first spin settles, and m_WonLines
    /// is created only in Init, which is why the null checks are needed.
    /// </summary>
    private void HideAllWonEffects()
    {
        if (m_Audio.isPlaying)
        {
            m_Audio.Stop();
        }

        foreach (CPayLine _PayLine in m_PayLines)
        {
            _PayLine.HideOutLines();
            _PayLine.SetLabelBaseColor();
        }

        foreach (CSymbolJuiceFruits _Symbol in m_Symbols)
        {
            if (_Symbol != null)
            {
                _Symbol.SetBaseColor();
                _Symbol.HideWonEffect();
            }
        }

        if (m_WonLines != null)
        {
            foreach (CWonLineJuiceFruits wonLine in m_WonLines)
            {
                wonLine.HideWonEffect(false);
            }
        }
    }

    /// <summary>
    /// Dims everything and then highlights the current won line. The line shows for its own time on
    /// the first pass and for WonEffectShowSecondTime after that. A scatter line first clears the
    /// per-symbol effects left over from line wins.
    /// </summary>
    private void ShowWonEffect()
    {
        SetDarkColor();
        CWonLineJuiceFruits _WonLine = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = m_IsWonEffectShowFirstTime ? _WonLine.GetShowTime() : WonEffectShowSecondTime;
        if (_WonLine.IsScatter())
        {
            foreach (CSymbolJuiceFruits _Symbol in m_Symbols)
            {
                _Symbol.HideWonEffect();
            }
        }
        _WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);        
    }

    /// <summary>
    /// Called from Update when the current line's time runs out. It moves to the next line, or
    /// after the last one ends the pass and decides what follows.
    /// </summary>
    private void HideWonEffect()
    {
        m_WonEffectTime = 0;
        bool isScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        m_WonLinesIndex++;
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
        }
        else
        {
            m_IsWonEffectEnabled = false;
            // The end of the first full pass starts the waiting blink; later passes just loop.
            bool wasSowingFirstTime = m_IsWonEffectShowFirstTime;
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

            // The scatter line is added after all pay lines, so it is the last line checked here.
            // A scatter win starts a bonus with BonusSpinCount spins or adds that many to a
            // running one; with the default, 3 spins left become 13.
            if (isScatter)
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

                if (m_IsTournamentActive && !m_IsBonusGameActive)
                {
                    m_TournamentGame.SetUIVisible(false, true);
                }

                m_IsBonusGameActive = true;

                SavePlayerStates();
            }
            else if (m_IsBonusGameActive)
            {                
                // During a bonus, each finished pass is followed by the next free spin or the end
                // of the bonus.
                float deltaTime = CheckBonusGameIcon();
                StartCoroutine(DelayAction(deltaTime, () =>
                {
                    OnBonusEffectFinished();
                }));
            }
            else if (m_IsAutoSpin)
            {
                // Auto play takes the win and spins again, unless the tournament has just ended.
                TakeWin();
                if (!CheckTournamentsGame())
                {
                    return;
                }
                StartCoroutine(DelayAction(AutoSpinTimeout, () =>
                {
                    StartSpin();
                }));
            }
            else
            {
                // Manual play keeps cycling the wins until Take, Risk or Spin is pressed.
                ShowAllWonEffects();
                if (wasSowingFirstTime)
                {
                    PlayWaitingTakeWon();
                }
            }
        }
    }

    /// <summary>
    /// Darkens the symbols only in grayscale mode, but darkens the pay line labels in every mode.
    /// </summary>
    private void SetDarkColor()
    {
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolJuiceFruits _Symbol in m_Symbols)
            {
                _Symbol.SetDarkColor();
            }
        }
        foreach (CPayLine _PayLine in m_PayLines)
        {
            _PayLine.SetLabelDarkColor();
        }
    }

    /// <summary>
    /// Closes the bonus panel with the finished flag and zero spins left, offers Take and Risk for
    /// the bonus win, and hides the auto play controls.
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
    /// Runs the callback after the given seconds of scaled time; even a zero delay waits at least
    /// one frame.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    /// <summary>
    /// Saves state and returns the delay before the next bonus step. The delay is zero, so the
    /// follow-up runs on the next frame.
    /// </summary>
    private float CheckBonusGameIcon()
    {        
        SavePlayerStates();
        return 0;
    }

    /// <summary>
    /// Ends the bonus once no free spins are left, otherwise spins again.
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
    /// Enables Take and Risk and starts the blink loop. Any previous loop is stopped first, so only
    /// one chain of repeats runs.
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
    /// One 2 s cycle in 4 steps, at 0, 0.5, 1.0 and 1.5 s: even steps light Take and dim Risk, odd
    /// steps do the reverse. It plays the waiting clip and schedules itself again after
    /// PlayWaitingEffectTime. The chain ends once m_IsWaitingEnabled is cleared.
    /// </summary>
    private void PlayWaitingEffect()
    {        
        if (!m_IsWaitingEnabled)
        {
            return;
        }
        float delay = 0;
        int steps = 4;
        for (int i = 0; i < steps; i++)
        {
            delay = PlayWaitingEffectTime / steps * i;
            // Declared inside the loop, so each delayed lambda keeps its own value.
            bool IsTakeEnabled = i % 2 == 0;
            StartCoroutine(DelayAction(delay, () =>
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
    /// Both sprites are restored before the flag is cleared, because SetTakeRiskButtonSprite
    /// ignores calls once the flag is off. That same check also silences any blink steps still
    /// pending.
    /// </summary>
    private void StopWaitingEfect()
    {
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }
        TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

    /// <summary>
    /// Base play writes the bonus state to ObscuredPrefs and the lines, bet, win and credits
    /// through UserManager. Tournament play hands all of it to the tournament component instead.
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
    /// The tournament flag is read first and chooses the source. Base play reads saved keys, with
    /// defaults for missing ones. Lines always start at UserManager.Instance.MaxLines. Tournaments
    /// start from DefaultCredits and bet index 0, with the bet, win and bonus state from the
    /// current tournament data.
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
            CCurrentTournamentData data = UserManager.Instance.GetCurrentTournament();
            m_Credits = DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;            
            m_BetLineIndex = 0;
            m_TournamentBet = data.m_Bet;
            m_WinSum = data.m_WinSum;
            m_IsBonusGameActive = data.m_IsBonusGameActive;
            m_BonusIconType = data.m_BonusIconType;
            m_BonusSpinCount = data.m_BonusSpinCount;
            m_TournamentGame.LoadPlayerStates(data.m_ID, data.m_Score, data.m_SpinCount, data.m_TimeLeft);            
        }
    }

    /// <summary>
    /// Offers a video ad once after a bonus game; the flag is cleared so later takes don't repeat
    /// it.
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
    /// Accepts a click only if ButtonDisabledTime (0.3 s) has passed since the last accepted one,
    /// and restarts the timer when it does. Rejected clicks leave the timer running.
    /// </summary>
    private bool IsButtonClickEnabled()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            return false;
        }
        m_ButtonDisabledTimeout = 0;
        return true;
    }

    /// <summary>
    /// Mirrors the pending win into the tournament; does nothing outside tournaments.
    /// </summary>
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

    /// <summary>
    /// Ends a tournament that can't continue, but never during a bonus. Returns false when the game
    /// has been ended.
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
    /// When tournament time runs out while won lines are still to be shown, symbols are spinning or
    /// a bonus is running, the ending is left to a later CheckTournamentsGame call; otherwise it is
    /// checked now.
    /// </summary>
    public override void OnTournamentTimeFinushed()
    {
        if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
        {
            return;
        }
        CheckTournamentsGame();
    }
}
