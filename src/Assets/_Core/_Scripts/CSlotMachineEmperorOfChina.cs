/*
 * Runs a slot machine scene: it spins a base or a free-spin reel set, gathers each reel's landed
 * symbols into a grid, and scores the active pay lines and the scatters once the last symbol
 * stops. It then cycles win animations before offering take, risk or the next spin. Reels call
 * back OnSymbolFinished and OnSymbolStopped, which drive the scoring, and the bonus, risk and
 * tournament components call back into this class to resume the flow. Credits, bet, lines, win and
 * bonus state live in obscured fields and are saved after most changes, either to obscured prefs
 * or to the tournament component. Start must run before any spin, because it loads that state and
 * builds the reels, pay lines and symbol grid.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineEmperorOfChina : CSlotMachineBase
{
    /// <summary>
    /// World-space size of one reel cell; CoordToPos and the label offsets scale by it, so it must
    /// match the symbol art spacing.
    /// </summary>
    static public Vector2 CellSize = new Vector2(1.395f, 1.28f);
    /// <summary>
    /// Number of label slots stacked within one cell height; label offsets step by CellSize.y / 5 =
    /// 0.256 units.
    /// </summary>
    static public int LabelOnSymbol = 5;
    /// <summary>
    /// Chooses the end that pay lines are read from; it also reverses the order in which reels
    /// start, so the reading reel starts first.
    /// </summary>
    public ECheckPayLinesType CheckType;
    
    /// <summary>
    /// Used only when no saved bet index exists in prefs.
    /// </summary>
    public int DefaultBetIndex;

    public int DefaultCredits = 1000;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2f;
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;
    /// <summary>
    /// Bounds for the random spin offset; Unity's integer Random.Range excludes the upper bound, so
    /// the defaults give -5 through 4. Start overwrites both from UserManager.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;
    /// <summary>
    /// Percent chance per reel that a free spin keeps its scatters; StartSpin strips scatters when
    /// a roll of 0–99 is at or above this value.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;
    /// <summary>
    /// Start delay added per reel in spin order: 0, 0.4, 0.8 seconds and so on.
    /// </summary>
    public float ReelDelayTime = 0.4f;

    /// <summary>
    /// Scene-assigned reels for the base and the free-spin game; InitReels reads ReelsCount entries
    /// from each array, so both need at least that many.
    /// </summary>
    public CReelEmperorOfChina[] BaseReel;
    public CReelEmperorOfChina[] BonusReel;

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
    /// Per-line bet values indexed by m_BetLineIndex; the index is clamped to 0..Length-1 by
    /// SetBetLineIndex and lowered by CheckCredits.
    /// </summary>
    public int[] BetLineConfig;
    public CBonusGameEmperorOfChina m_BonusGame;
    public CRiskGameEmperorOfChina m_RiskGame;
    /// <summary>
    /// Points at either m_Reels_Base or m_Reels_Bonus; SetCurrentReel swaps it, and spins and
    /// scatter extensions go through it.
    /// </summary>
    private CReelEmperorOfChina[] m_Reels;
    private CReelEmperorOfChina[] m_Reels_Base;
    private CReelEmperorOfChina[] m_Reels_Bonus;
    private CPayLine[] m_PayLines;
    /// <summary>
    /// Landed symbols indexed [reel, row], filled by OnSymbolFinished; CheckPayLines and the effect
    /// methods read it, and cells stay null until a reel first reports.
    /// </summary>
    private CSymbolEmperorOfChina[,] m_Symbols;
    /// <summary>
    /// Symbols still moving in the current spin; OnSymbolStopped scores the result when it reaches
    /// zero, and UpdateBetLineControls blocks bet changes while it is above zero.
    /// </summary>
    private int m_SpinedSymbolsCount;
    /// <summary>
    /// Per-reel count of symbols that landed in visible rows; when a reel's count reaches
    /// SymbolsCount, that reel is treated as finished.
    /// </summary>
    private int[] m_SpinedReels;
    /// <summary>
    /// Per-row counters that spread stacked pay-line labels apart; each call to the offset getters
    /// advances one counter.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;
    private int[] m_RightLabelPositionYOffsets;
    /// <summary>
    /// Wins found by the last CheckPayLines, pay lines first and the scatter win last;
    /// m_WonLinesIndex walks it during the effect cycle.
    /// </summary>
    private List<CWonLineEmperorOfChina> m_WonLines;
    private int m_WonLinesIndex;
    private bool m_IsWonEffectEnabled;
    /// <summary>
    /// True for the first pass over the won lines, which uses each line's own show time; later
    /// passes use WonEffectShowSecondTime.
    /// </summary>
    private bool m_IsWonEffectShowFirstTime = true;
    /// <summary>
    /// Time since the last accepted button press; Update fills it up to ButtonDisabledTime and
    /// IsButtonClickEnabled resets it.
    /// </summary>
    private float m_ButtonDisabledTimeout;
    private float m_WonEffectTime;
    private float m_EffectTimeout;
    /// <summary>
    /// Starts the Update timer that reveals the stop button ShowStopSpinButtonTimeOut seconds into
    /// a manual spin.
    /// </summary>
    private bool m_CanShowStopSpinButton;
    private float m_ShowStopSpinButtonTime;
    private bool m_IsAutoSpin;
    /// <summary>
    /// Set when a bonus game ends; TryShowVideoAds reads and clears it, so at most one video
    /// follows each finished bonus game.
    /// </summary>
    private bool m_WasBonusGamePlaing;
    private bool m_IsRiskGameActive;
    /// <summary>
    /// Scatters landed so far in the current spin, counted as symbols finish; it picks the Scatters
    /// clip and triggers the reel extension.
    /// </summary>
    private int m_ScatterCount;
    /// <summary>
    /// Lets the scatter reel extension happen at most once per spin; StopSpin also clears it.
    /// </summary>
    private bool m_CanContinueSpin;
    /// <summary>
    /// Keeps the take/risk waiting loop rescheduling itself; StopWaitingEfect clears it to end the
    /// loop.
    /// </summary>
    private bool m_IsWaitingEnabled;
    private Coroutine m_WaitingCoroutine;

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
    /// Indexed by scatter count minus one, so it needs a clip for each count that can reach the
    /// scatter sound.
    /// </summary>
    public List<AudioClip> Scatters;

    [HideInInspector]
    public AudioSource m_ButtonsAudio;
    public List<AudioClip> IconsWonShort;
    public List<AudioClip> IconsWonMiddle;
    public List<AudioClip> IconsWonLong;
    public AudioClip IconsWonScatter;
    public AudioClip IconsWonScatterLong;
    public AudioClip RiskWon;
    public AudioClip RiskLost;
    public AudioClip WaitingTakeWon;

    public GameObject BonusBackgroundGroup;

    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;

    public CAdsSystem m_AdsSystem;

    public GameObject DebugPanel;

    public CTournamentGame m_TournamentGame;

    /// <summary>
    /// Chain lengths above 2 and below 5 use middle win sounds; 5 or more use the long sound and
    /// the extra effect.
    /// </summary>
    private int ShortWonEffectIconCount = 2;
    private int ExtraWonEffectIconCount = 5;

    private float ButtonDisabledTime = 0.3f;
    /// <summary>
    /// Show time per won line on every pass after the first.
    /// </summary>
    private float WonEffectShowSecondTime = 1f;
    private float WonEffectTime = 2f;
    private float ExtraWonEffectTime = 4f;
    /// <summary>
    /// Show time given to a scatter win line.
    /// </summary>
    private float ScatterEffectTime = 6f;

    // Временная логика до релизва игровой логики
    private ObscuredInt m_Credits = 0;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    public float AutoSpinTimeout = 0.5f;
    public float ExitTimeout = 1f;
    public float ShowStopSpinButtonTimeOut = 1.6f;
    /// <summary>
    /// Free spins granted per scatter trigger; they are added to any spins left when the trigger
    /// happens during a bonus game.
    /// </summary>
    public int BonusSpinCount = 10;
    // Временная логика до релизва игровой логики

    // ! ДАННЫЕ КОТОРЫЕ СОХРАНЯЮТСЯ ДЛЯ ИГРОКА !
    private ObscuredInt m_BetLineIndex = 0;
    /// <summary>
    /// Pay lines in play, from 1 to the configured line count; the stake per spin is GetBet() times
    /// this.
    /// </summary>
    private ObscuredInt m_ActivePayLinesCount = 0;
    /// <summary>
    /// Win that has not yet been taken; while it is above zero the bet and line buttons stay
    /// locked.
    /// </summary>
    private ObscuredInt m_WinSum = 0;
    private ObscuredBool m_IsBonusGameActive = false;
    private ObscuredInt m_BonusIconType = (int)ESymbolTypeEmperorOfChina.ST_INVALID;
    private ObscuredInt m_BonusSpinCount = 0;

    private float PlayWaitingEffectTime = 2f;

    /// <summary>
    /// Fixed to grayscale, which makes the greyscale and darkening passes run on the symbols.
    /// </summary>
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    // Режим турнира
    public ObscuredBool m_IsTournamentActive = false;
    /// <summary>
    /// Per-line bet used instead of BetLineConfig while a tournament is active; LoadPlayerStates
    /// sets it from the tournament data.
    /// </summary>
    private int m_TournamentBet = 10;
    // Режим турнира

    private void Start()
    {
        // The ads system is optional; every use of it is null-checked.
        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }

        // Frame rate is held at 10 during loading; Init switches to vSync and a 40 fps target at
        // its end.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;

        // Each camera looks up its object by name, so the scene must contain all four names or
        // Find returns null and this line throws.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        // Временно
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame; // Временно
        // The crypto key must be set before LoadPlayerStates reads any obscured prefs.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
        LoadPlayerStates();
        // Временно

        Init();
    }

    /// <summary>
    /// Builds pay lines, reels and the symbol grid, then wires the sub-games and restores a saved
    /// session. Pay lines come before reels because SetCurrentReel and UpdateBetLineControls rely
    /// on m_PayLines existing. A saved bonus game with spins left resumes with an immediate free
    /// spin; one with none left is cleared. An untaken win saved outside a bonus game is moved into
    /// credits here.
    /// </summary>
    private void Init()
    {
        InitPayLines();
        InitReels();
        InitSymbols();

        // Each sub-game gets this instance and later calls back into it, for example
        // OnHidedBonusPanel or OnRiskGameFinished.
        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);

        m_MenuInfo.Init(this);

        SetBaseGameControlsVisible(!m_IsTournamentActive);
        // Временно
        if (m_IsBonusGameActive)
        {
            // StartSpin here decrements the saved free-spin count, so a resumed game with 3 spins
            // left continues with 2 after this spin starts.
            if (m_BonusSpinCount > 0)
            {
                m_BonusGame.LoadGame();
                StartSpin();
            }
            else
            {
                 // No free spins remain, so the flag is cleared and the base reels are shown
                 // again.
                 m_IsBonusGameActive = false;
                 SetCurrentReel(false);
            }
        }

        if(m_IsTournamentActive)
        {
            m_TournamentGame.StartGame();
        }

        // A win saved mid-session is paid out on reload, and in a tournament it is counted as
        // score.
        if(!m_IsBonusGameActive && m_WinSum > 0)
        {
            m_Credits += m_WinSum;
            AddTournamentsScore(m_WinSum);
            m_WinSum = 0;
        }

        WinText.text = m_WinSum.ToString();
        
        CreditsText.text = m_Credits.ToString();
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString(); 
        BetLineText.text = (GetBet()).ToString();
        UpdateBetLineControls();

        // Created after the restore above, so a spin started there does not read the won-line list
        // before CheckPayLines, which runs only after the reels stop.
        m_WonLines = new List<CWonLineEmperorOfChina>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;
        
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    /// <summary>
    /// Advances the button debounce timer, reveals the stop button after its delay, and ends each
    /// won-line effect once its timeout passes, which moves HideWonEffect to the next line.
    /// </summary>
    private void Update()
    {
        if(m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            m_ButtonDisabledTimeout += Time.deltaTime;
        }

        if (m_CanShowStopSpinButton)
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
        {
            return;
        }

        m_WonEffectTime += Time.deltaTime;

        // HideWonEffect resets m_WonEffectTime, so each won line gets its full m_EffectTimeout.
        if (m_WonEffectTime > m_EffectTimeout)
        {
            HideWonEffect();
        }
    }

    /// <summary>
    /// Starts one spin: clears the previous win display, charges or counts the spin, and sends each
    /// reel a delayed spin with a random offset. Free spins consume m_BonusSpinCount instead of
    /// credits, and tournament spins are handled by the tournament component. m_SpinedSymbolsCount
    /// is rebuilt from the reels' return values and is what OnSymbolStopped counts down to trigger
    /// scoring.
    /// </summary>
    public void StartSpin()
    {
        m_ScatterCount = 0;
        m_CanContinueSpin = true;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;

        HideAllWonEffects();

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
            // The stake is the per-line bet times the active lines, for example 5 × 10 = 50
            // credits; CheckCredits keeps this within the available credits before a spin is
            // allowed.
            m_Credits -= GetBet() * m_ActivePayLinesCount;
            CreditsText.text = m_Credits.ToString();
            m_WasBonusGamePlaing = false;
        }

        SpinButton.interactable = false;

        // Auto and free spins never show the manual stop button.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0f;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;

        int ReelsCount = m_Reels.Length;
        for (int i = 0; i < ReelsCount; ++i)
        {
            // Right-to-left reading spins the last reel first; with 5 reels, i = 0 maps to reel 4.
            int ReelIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : ReelsCount - 1 - i;
            int SpinOffset = Random.Range(RandMin, RandMax);
            // With the default chance of 2, rolls of 2–99 strip scatters, so each reel keeps
            // scatters possible on about 2 in 100 free spins.
            if(m_IsBonusGameActive && Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            {
                SpinOffset = m_Reels[ReelIndex].GetSpinOffsetWithoutScatter(SpinOffset);
            }
            
            // Delay grows with the spin order i, not the reel index, so the reading start reel
            // stops first in both directions.
            m_SpinedSymbolsCount += m_Reels[ReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, SpinOffset);
            m_SpinedReels[i] = 0;
        }

        UpdateBetLineControls();
        // Saved right away, so the charged stake or the spent free spin persists even if the scene
        // closes mid-spin.
        SavePlayerStates();

        if(!m_IsBonusGameActive)
        {
            m_Audio.PlayOneShot(ReelSpin);
        }
    }

    /// <summary>
    /// Ends the manual spin early by telling every current reel to stop and blocks the scatter
    /// extension for this spin. Scoring still happens through OnSymbolStopped as the symbols
    /// settle.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();

        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;

        foreach (CReelEmperorOfChina Reel in m_Reels)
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

    /// <summary>
    /// Per-line bet: the configured value at the current index, or the fixed tournament bet while a
    /// tournament is active.
    /// </summary>
    public int GetBet()
    {
        return GetBetByIndex(m_BetLineIndex);
    }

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

    public void SetBonusIconType(ESymbolTypeEmperorOfChina _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypeEmperorOfChina GetBonusIconType()
    {
        return (ESymbolTypeEmperorOfChina)(int)m_BonusIconType;
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    /// <summary>
    /// Initialises both reel sets with random start positions, parents them to this object and then
    /// shows only the set that matches the loaded bonus state. The spin counter array is sized
    /// here, so reels must be built before any spin.
    /// </summary>
    private void InitReels()
    {
        m_Reels_Base = new CReelEmperorOfChina[ReelsCount];
        m_Reels_Bonus = new CReelEmperorOfChina[ReelsCount];

        m_SpinedReels = new int[ReelsCount];

        for (int i = 0; i < ReelsCount; i++)
        {
            // BASE
            CReelEmperorOfChina Reel = BaseReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(transform);
            Reel.MoveOn(Random.Range(RandMin, RandMax));

            m_Reels_Base[i] = Reel;
        }
       
        for (int i = 0; i < ReelsCount; i++)
        {
            // BONUS
            CReelEmperorOfChina Reel = BonusReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(transform);
            Reel.MoveOn(Random.Range(RandMin, RandMax));

            m_Reels_Bonus[i] = Reel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }

    /// <summary>
    /// Swaps m_Reels between the base and free-spin sets and toggles symbol visibility so only the
    /// chosen set is drawn.
    /// </summary>
    public void SetCurrentReel(bool IsBonusGameActive)
    {
        if (!IsBonusGameActive)
        {
            Debug.Log("SET BASE REELS");
            m_Reels = m_Reels_Base;

            // Set Visible for icons
            SetVisibleStatusReel(m_Reels_Base, true);
            SetVisibleStatusReel(m_Reels_Bonus, false);
        }
        else
        {
            Debug.Log("SET BONUS REELS");
            m_Reels = m_Reels_Bonus;

            // Set Visible for icons
            SetVisibleStatusReel(m_Reels_Base, false);
            SetVisibleStatusReel(m_Reels_Bonus, true);
        }
    }

    private void SetVisibleStatusReel(CReelEmperorOfChina[] ReelList, bool IsVisible)
    {
        foreach (CReelEmperorOfChina Reel in ReelList)
        {
            foreach (CSymbolEmperorOfChina Symbol in Reel.m_Symbols)
            {
                Symbol.gameObject.SetActive(IsVisible);
            }
        }
    }

    /// <summary>
    /// Zeroes the per-row label counters and instantiates one pay line per configured line,
    /// parenting each to this object. Index i of m_PayLines matches line i of PayLinesConfig, which
    /// CheckPayLines relies on when it reads cells by j.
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

        int PayLinesCount = PayLinesConfig.GetLinesCount();

        m_PayLines = new CPayLine[PayLinesCount];
        for (int i = 0; i < PayLinesCount; ++i)
        {
            CPayLine PayLine = Instantiate(PayLineBase);
            PayLine.Init(this, i, PayLinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
            PayLine.GetComponent<Transform>().SetParent(transform);

            m_PayLines[i] = PayLine;
        }
    }

    /// <summary>
    /// Builds a temporary pay line through the given scatter cells; CheckPayLines hands it to the
    /// won-line record for the scatter win.
    /// </summary>
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine l_ScatterLine = Instantiate(PayLineBase);
        l_ScatterLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
        l_ScatterLine.GetComponent<Transform>().SetParent(transform);
        return l_ScatterLine;
    }

    private void InitSymbols()
    {
        m_Symbols = new CSymbolEmperorOfChina[ReelsCount, SymbolsCount];
    }

    /// <summary>
    /// Called by a reel for each symbol that lands. Symbols inside the visible rows are stored in
    /// the grid and counted per reel. When a reel's last visible symbol lands, it plays either a
    /// scatter sound or the stop sound. From the second scatter onward, it lengthens the spin of
    /// every reel after this one once per spin.
    /// </summary>
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolEmperorOfChina _Symbol)
    {
        // Symbols landing outside the visible rows are ignored and do not count toward the reel's
        // finish.
        if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
        {
            m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;

            m_SpinedReels[_ReelIndex] += 1;
            if(_Symbol.GetSymbolType() == ESymbolTypeEmperorOfChina.ST_SCATTER)
            {
                m_ScatterCount++;
            }

            int ReelsCount = m_Reels.Length;
            // A reel is finished when all SymbolsCount visible rows have reported.
            if (m_SpinedReels[_ReelIndex] == SymbolsCount)
            {
                bool IsSpinnedScatter = false;
                for(int i = 0; i < SymbolsCount; i++)
                {
                    if(m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeEmperorOfChina.ST_SCATTER)
                    {
                        IsSpinnedScatter = true;
                        break;
                    }
                }

                // The scatter sound plays only if this reel shows a scatter and 3 scatters are
                // still reachable. With 5 reels, 1 scatter and reel 1 just done, 1 + 5 - 1 - 1 = 4
                // ≥ 3, so Scatters[0] plays.
                bool IsCanContinueSpin = IsSpinnedScatter && m_ScatterCount + ReelsCount - _ReelIndex - 1 >= 3;
                AudioClip CurrentAudio = IsCanContinueSpin ? Scatters[m_ScatterCount - 1] : ReelStop;
                m_Audio.PlayOneShot(CurrentAudio);
                // With 2 scatters already down and reels still to finish, the remaining reels spin
                // longer to build suspense; the last reel has nothing after it, so it is excluded.
                if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < ReelsCount - 1)
                {
                    // The bonus spin loop starts after the scatter clip ends so the two do not
                    // overlap.
                    StartCoroutine(DelayAction(CurrentAudio.length, delegate ()
                    {
                        m_Audio.Stop();
                        m_Audio.PlayOneShot(ReelSpinBonus);
                    }));

                    float l_SpinTime = ScatterSpinTime;
                    // Later reels get staggered extra time. From reel 1 of 5 the extensions are
                    // 1.5, 2.25 and 3.0 seconds for reels 2, 3 and 4.
                    for (int i = _ReelIndex; i < ReelsCount - 1; i++)
                    {
                        m_Reels[i + 1].СontinueSpin(l_SpinTime, ScatterSpinSpeed);
                        l_SpinTime += ScatterSpinTime / 2;
                    }
                    
                    m_CanContinueSpin = false;
                }
            }
        }
    }

    /// <summary>
    /// Counts down every moving symbol; when the last one stops, it waits one stop-sound length so
    /// the stop sound finishes, then scores the result and hides the stop button.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolEmperorOfChina _Symbol)
    {
        m_SpinedSymbolsCount--;
        if (m_SpinedSymbolsCount > 0)
        {
            return;
        }
        
        m_Audio.Stop();
        StartCoroutine(DelayAction(ReelStop.length, delegate ()
        {
            CheckPayLines();

            StopSpinButton.gameObject.SetActive(false);
            m_CanShowStopSpinButton = false;
            
        }));
    }

    /// <summary>
    /// Called when the bonus panel closes. It stores whether the bonus game continues, clears the
    /// win effects and stops auto spin. A finished bonus marks the session for a video ad and
    /// starts the take/risk prompt; otherwise the next free spin starts, after the pause from
    /// CheckBonusGameIcon when a free spin was already running.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        bool IsNeedPlayFreeSpin = _IsBonusGameActive;

        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_IsAutoSpin = false;

        if (_IsBonusGameFinished)
        { 
            m_WasBonusGamePlaing = true;

            SetBonusIconType(ESymbolTypeEmperorOfChina.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else
        {
            if(IsNeedPlayFreeSpin)
            {
                float l_PauseTimeout = CheckBonusGameIcon();
                StartCoroutine(DelayAction(l_PauseTimeout, delegate ()
                {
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
    /// Locks take and risk while the chosen risk card is revealed.
    /// </summary>
    public void OnRiskGameCardSelected()
    {
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    /// <summary>
    /// Applies the risk result to the pending win. A loss zeroes it and leaves only the close
    /// button. A tie keeps it unchanged and returns before the doubling. A win doubles it, for
    /// example 40 becomes 80. In both non-losing cases the waiting prompt restarts.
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
            if(_Result == ERiskResult.RR_DeadHeat)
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
    /// After the risk panel closes, credits and tournament limits are checked again so a zeroed win
    /// can still lead to game over.
    /// </summary>
    public void OnRiskGameHided()
    {
        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// Plays the close sound, then after ExitTimeout shuts down ads and loads the lobby scene; the
    /// delay lets the sound play before the scene changes.
    /// </summary>
    public override void ExitToLobby()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate()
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
        StartCoroutine(DelayAction(ExitTimeout, delegate ()
        {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown();
            }

            // The current scene name is recorded before leaving so the free credits scene can
            // return to it.
            UserManager.Instance.SetPreviorsScene("Slot1");
            SceneManager.LoadScene("FreeCredits");
        }));
    }

    public override void ExitToTournaments()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, delegate ()
        {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown();
            }

            SceneManager.LoadScene("TournamentsMenu");
        }));
    }

    /// <summary>
    /// Line and bet step buttons pass through the debounce and range checks in the setter methods,
    /// so a step past either end is ignored.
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
    /// Debug trigger that starts a 5-spin bonus game without scatters; it hides the tournament UI
    /// when that mode is active and the bonus was not running yet.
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
    /// Stops the win effect cycle before opening the info menu, then refreshes its pay table for
    /// the current bet and lines.
    /// </summary>
    public void OnInfoButtonClick()
    {
        if(!IsButtonClickEnabled())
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
    /// Turns on auto spin. It does not start a spin itself; the auto branches in CheckPayLines and
    /// HideWonEffect take the win and chain spins after the current one.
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
    /// Leaves auto mode. If a win is being shown, take and risk become available now, since the
    /// auto branches would otherwise have taken the win.
    /// </summary>
    public void OnStopAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        m_IsAutoSpin = false;

        // While win effects are running the player has a pending win, so take, risk and spin
        // replace the auto button.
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
    /// Pays out the pending win. An open risk game is closed first, and after a finished bonus game
    /// a video ad may follow.
    /// </summary>
    public void OnTakeButtonClick()
    {
        if(!IsButtonClickEnabled())
        {
            return;
        }
        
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
    /// Opens the risk game on the pending win; the waiting prompt and win effects stop and the risk
    /// button locks until OnRiskGameFinished.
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
    /// Closes the risk panel and resets the take and risk buttons to hidden but interactable for
    /// the next win.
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
    /// Moves the pending win into credits and resets it. Credits grow even when the win is zero;
    /// the sound, display, tournament score and save happen only for a positive win. The credit and
    /// tournament checks then run so a player who cannot afford a line gets game over.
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
    /// Lowers the bet index and then the line count until one spin is affordable from credits plus
    /// the pending win. Example: bets [1, 2, 5] at index 2, 10 lines, 30 available: 5×10 = 50
    /// fails, 2×10 = 20 fits, so index 1 with 10 lines. If even one line at the chosen bet is
    /// unaffordable, the game ends. It returns true in a tournament, where bets are fixed.
    /// </summary>
    private bool CheckCredits()
    {
        if (m_IsTournamentActive)
        {
            return true;
        }

        bool IsActiveLinesCountFinded = false;
        int l_Credits = m_Credits + m_WinSum;

        // Index 0 is accepted even when unaffordable, so the line search below decides whether
        // play can go on.
        for (int i = m_BetLineIndex; i >= 0; i--)
        {
            if (GetBetByIndex(i) * m_ActivePayLinesCount <= l_Credits || i == 0)
            {
                this.m_BetLineIndex = i;
                break;
            }
        }

        // Example: bet 1, 10 lines and 5 available gives 5 lines; 0 available finds no count and
        // leads to game over.
        for (int i = m_ActivePayLinesCount; i >= 1; i--)
        {
            if (GetBet() * i <= l_Credits)
            {
                this.m_ActivePayLinesCount = i;
                IsActiveLinesCountFinded = true;
                break;
            }
        }

        UpdateBetLineControls();

        if (!IsActiveLinesCountFinded)
        {
            GameOver();

            return false;
        }

        return true;
    }

    /// <summary>
    /// Disables every control and shows the game-over menu, or ends the tournament and shows its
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
    /// Validates and applies a new line count from 1 to the number of pay lines, redraws the active
    /// lines, refreshes controls and the info menu, and saves. Out-of-range requests and presses
    /// inside the debounce window change nothing.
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

        // The old active lines are hidden before the new count is drawn, so lowering the count
        // leaves no stale lines shown.
        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            m_PayLines[i].HideLine();
        }
        m_ActivePayLinesCount = _Count;
        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            m_PayLines[i].ShowLine(this.m_MenuInfo.isActiveAndEnabled);
        }

        UpdateBetLineControls();
        TryUpdateMenuInfo();

        m_ButtonsAudio.PlayOneShot(Lines);

        SavePlayerStates();
    }

    /// <summary>
    /// Validates and applies a new bet index within BetLineConfig, stops any win effects, refreshes
    /// the display and saves.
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
    /// Refreshes the bet texts and enables the step buttons. Steps up are allowed only if the
    /// larger stake fits in current credits, which exclude the pending win. All steps lock during
    /// auto spin, a bonus game, win effects, the risk game, a running spin or while a win is
    /// untaken.
    /// </summary>
    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = (GetBet()).ToString();

        bool IsEnabledLines = m_ActivePayLinesCount < m_PayLines.Length && GetBet() * (m_ActivePayLinesCount + 1) <= m_Credits;
        bool IsEnabledBetLine = m_BetLineIndex < BetLineConfig.Length - 1 && GetBetByIndex(m_BetLineIndex + 1) * (m_ActivePayLinesCount) <= m_Credits;
        bool IsClickEnabled = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

        IncLinesButton.interactable = IsClickEnabled && IsEnabledLines;
        IncBetLineButton.interactable = IsClickEnabled && IsEnabledBetLine;
        DecLinesButton.interactable = IsClickEnabled && m_ActivePayLinesCount > 1;
        DecBetLineButton.interactable = IsClickEnabled && m_BetLineIndex > 0;

        // Lines beyond the active count are hidden on every refresh.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; ++i)
        {
            m_PayLines[i].HideLine();
        }
    }

    /// <summary>
    /// Shows or hides the base-game panel, texts and step buttons; hiding also clears every drawn
    /// pay line.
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
        if (m_MenuInfo.isActiveAndEnabled)
        {
            m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
        }

    }

    /// <summary>
    /// Converts a cell coordinate to a local position centred on the grid, using integer halves of
    /// the counts. With 5 reels and 3 rows, cell (0, 0) maps to (-2 × 1.395, -1 × 1.28) = (-2.79,
    /// -1.28).
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 Pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return Pos;
    }

    /// <summary>
    /// Returns a vertical offset for the next label in this row, alternating around the centre.
    /// Successive calls give counters 0, 1, 2, 3, 4, which map to 0, -1, +1, -2, +2 steps of 0.256.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float LabelPositionYOffset = CellSize.y / LabelOnSymbol;

        int CheckSum = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex] += 1;

        // An odd counter n becomes -n-1; for 1 that gives -2, and -2 / 2 = -1 step below the
        // centre.
        if (CheckSum % 2 != 0)
        {
            CheckSum = -CheckSum - 1;
        }

        // The integer division happens before the float multiply, so the step count is a whole
        // number.
        return CheckSum / 2 * LabelPositionYOffset;
    }

    /// <summary>
    /// Mirrors the left label offset with its own counters, so the labels on each side stack apart
    /// on their own.
    /// </summary>
    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float LabelPositionYOffset = CellSize.y / LabelOnSymbol;
        int CheckSym = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex] += 1;

        if (CheckSym % 2 != 0)
        {
            CheckSym = CheckSym * -1 - 1;
        }

        return CheckSym / 2 * LabelPositionYOffset;
    }

    /// <summary>
    /// Scores the landed grid. For each active line, it walks from the reading end while symbols
    /// match or are wild, stopping at a scatter or a mismatch. It pays either the mixed chain or
    /// the leading run of wilds, whichever is larger. All scatters anywhere are then counted and
    /// paid on the total stake. The total goes to the pending win and is saved. The code then
    /// decides between showing effects, continuing free spins, auto spin or game over.
    /// </summary>
    private void CheckPayLines()
    {
        // Every pay-line and scatter win in a bonus game is tripled.
        int BonusWinMultiplyFreeSpin = IsBonusGameActive() ? 3 : 1;

        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();
        for (int j = 0; j < m_ActivePayLinesCount; ++j)
        {
            List<int> ChainIndexList = new List<int>();
            List<CSymbolEmperorOfChina> ChainSymbolList = new List<CSymbolEmperorOfChina>();
            List<int> WildChainIndexList = new List<int>();
            List<CSymbolEmperorOfChina> WildChainSymbolList = new List<CSymbolEmperorOfChina>();

            Vector2[] Cells = PayLinesConfig.GetLineCells(j);
            int StartIndex = CheckType == ECheckPayLinesType.LeftToRight ? 0 : Cells.Length - 1;
            bool IsWildMultiply = false;

            // Reading starts at the first cell of the line for left-to-right and at the last cell
            // for right-to-left.
            CSymbolEmperorOfChina TempPrevSymbol = m_Symbols[(int)Cells[StartIndex].x, (int)Cells[StartIndex].y];
            ESymbolTypeEmperorOfChina PrevSymbolType = TempPrevSymbol.GetSymbolType();
            // A leading wild leaves the chain type open (invalid) so the first non-wild symbol can
            // set it.
            ESymbolTypeEmperorOfChina CurrentSymbol = PrevSymbolType == ESymbolTypeEmperorOfChina.ST_WILD ? ESymbolTypeEmperorOfChina.ST_INVALID : PrevSymbolType;

            ChainIndexList.Add(StartIndex);
            ChainSymbolList.Add(TempPrevSymbol);

            if (PrevSymbolType == ESymbolTypeEmperorOfChina.ST_WILD)
            {
                WildChainIndexList.Add(StartIndex);
                WildChainSymbolList.Add(TempPrevSymbol);
                IsWildMultiply = true;
            }

            for (int i = 1; i < Cells.Length; ++i)
            {
                // Right-to-left walks backwards from the last cell; for a 5-cell line, i = 1 reads
                // cell 3.
                int LastIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : StartIndex - i; 
                CSymbolEmperorOfChina TempSymbol = m_Symbols[(int)Cells[LastIndex].x, (int)Cells[LastIndex].y];

                ESymbolTypeEmperorOfChina Type = TempSymbol.GetSymbolType();

                // A scatter never joins a pay line. If the line starts on a scatter, CurrentSymbol
                // is scatter and the chain stays at one symbol.
                if (Type == ESymbolTypeEmperorOfChina.ST_SCATTER || CurrentSymbol == ESymbolTypeEmperorOfChina.ST_SCATTER)
                {
                    break;
                }

                // Once the type is set, the chain ends at the first symbol that is neither that
                // type nor wild.
                if (CurrentSymbol != ESymbolTypeEmperorOfChina.ST_INVALID &&
                    CurrentSymbol != Type && Type != ESymbolTypeEmperorOfChina.ST_WILD)
                {
                    break;
                }

                // TempPrevSymbol tracks the last non-wild symbol, whose size and cost price the
                // chain; an all-wild line keeps the first wild.
                if (Type != ESymbolTypeEmperorOfChina.ST_WILD)
                {
                    CurrentSymbol = Type;
                    TempPrevSymbol = TempSymbol;
                }
                else
                {
                    IsWildMultiply = true;
                }

                ChainIndexList.Add(LastIndex);
                ChainSymbolList.Add(TempSymbol);

                // The wild run grows only while every earlier cell was wild. For W W A A K, the
                // wild run is 2 and the chain is W W A A, ending at K.
                if (WildChainIndexList.Count == i && Type == ESymbolTypeEmperorOfChina.ST_WILD)
                {
                    WildChainIndexList.Add(LastIndex);
                    WildChainSymbolList.Add(TempSymbol);
                }
    
            }

            int SimbolCount = ChainIndexList.Count;

            int SimbolSize = TempPrevSymbol.GetMinSize();

            int WildSimbolCount = WildChainIndexList.Count;
            // With no leading wilds, the reel count is used as the wild threshold so the wild run
            // can never qualify on its own.
            int WildSimbolSize = GetReelsCount();
            if (WildSimbolCount != 0)
            {
                WildSimbolSize = WildChainSymbolList[0].GetMinSize();
            }

            // A line pays only if the chain reaches its symbol's minimum size or the wild run
            // reaches the wild's minimum size.
            if (SimbolCount < SimbolSize && WildSimbolCount < WildSimbolSize)
            {
                continue;
            }

            // Any wild in the chain doubles the chain win. For W W A A, that is A's cost for 4 ×
            // bet × 2, against W's cost for 2 × bet for the wild run.
            int WildMultiply = IsWildMultiply ? 2 : 1;

            int Win = TempPrevSymbol.GetCost(SimbolCount) * GetBet() * WildMultiply * BonusWinMultiplyFreeSpin;
            int WinWild = 0;

            if (WildSimbolCount != 0)
            {
                WinWild = WildChainSymbolList[0].GetCost(WildSimbolCount) * GetBet() * BonusWinMultiplyFreeSpin;
            }
            
            // Ties go to the wild-run branch.
            if (Win > WinWild)
            {
                float PlayWinIEffectTime = WonEffectTime;
                EWonType WonEffect = EWonType.WT_BASE;
                // An all-wild chain has no set type, so it is treated as wild to pick its sound.
                if (CurrentSymbol == ESymbolTypeEmperorOfChina.ST_INVALID) CurrentSymbol = ESymbolTypeEmperorOfChina.ST_WILD;
                AudioClip IconWonAudio = IconsWonShort[(int)CurrentSymbol];

                // Chains of 3–4 use the middle sound; 5 or more switch to the long sound, the
                // extra effect and a 4-second show time.
                if (SimbolCount > ShortWonEffectIconCount && SimbolCount < ExtraWonEffectIconCount)
                {
                    PlayWinIEffectTime = WonEffectTime;
                    WonEffect = EWonType.WT_BASE;
                    IconWonAudio = IconsWonMiddle[(int)CurrentSymbol];
                }
                else if (SimbolCount >= ExtraWonEffectIconCount)
                {
                    PlayWinIEffectTime = ExtraWonEffectTime;
                    WonEffect = EWonType.WT_EXTRA;
                    IconWonAudio = IconsWonLong[(int)CurrentSymbol];
                }

                // Greys the whole grid only before the first win of this result is added, so later
                // wins do not repeat it.
                SetGreyscaleIconMode();
                foreach (var Symbol in ChainSymbolList)
                {
                    Symbol.ShowWonEffect(WonEffect);
                }

                m_WonLines.Add(new CWonLineEmperorOfChina(Win, m_PayLines[j], ChainIndexList, ChainSymbolList, PlayWinIEffectTime, WonEffect, m_Audio, IconWonAudio));
                m_WinSum += Win;
            }
            else
            {
                SetGreyscaleIconMode();
                AudioClip IconWonAudio = IconsWonShort[11];
                if (WildSimbolCount > ShortWonEffectIconCount && WildSimbolCount < ExtraWonEffectIconCount)
                {
                    IconWonAudio = IconsWonMiddle[11];
                }
                else if (WildSimbolCount >= ExtraWonEffectIconCount)
                {
                    IconWonAudio = IconsWonLong[11];
                }
                foreach (var Symbol in ChainSymbolList)
                {
                    Symbol.ShowWonEffect(EWonType.WT_BASE);
                }

                
                m_WonLines.Add(new CWonLineEmperorOfChina(WinWild, m_PayLines[j], WildChainIndexList, WildChainSymbolList, WonEffectTime, EWonType.WT_BASE, m_Audio, IconWonAudio));
                m_WinSum += WinWild;
            }
        }

        // Scatters count anywhere on the grid, in reel-then-row order; the running index doubles
        // as the scatter count.
        List<Vector2> l_ScatterCells = new List<Vector2>();
        List<int> l_ScatterCellIndex = new List<int>();
        List<CSymbolEmperorOfChina> l_ScatterSymbols = new List<CSymbolEmperorOfChina>();
        int l_ScatterCellIndexValue = 0;
        for (int i = 0; i < ReelsCount; ++i)
        {
            for (int j = 0; j < SymbolsCount; ++j)
            {
                CSymbolEmperorOfChina l_TempScatter = m_Symbols[i, j];
                if (l_TempScatter.GetSymbolType() != ESymbolTypeEmperorOfChina.ST_SCATTER)
                {
                    continue;
                }

                l_ScatterCells.Add(new Vector2(i, j));
                l_ScatterSymbols.Add(l_TempScatter);
                l_ScatterCellIndex.Add(l_ScatterCellIndexValue++);
            }
        }

        // The first scatter's minimum size sets how many scatters pay.
        if (l_ScatterSymbols.Count > 0 && l_ScatterSymbols[0].GetMinSize() <= l_ScatterCellIndexValue)
        {
            SetGreyscaleIconMode();

            CPayLine l_ScatterWonLine = CreateScatterLine(l_ScatterCells);
            // Scatter wins use the total stake; with cost 5, bet 2 and 10 lines that is 100, or
            // 300 in a bonus game.
            int l_IconWonSum = l_ScatterSymbols[0].GetCost(l_ScatterCellIndexValue) * GetBet() * m_ActivePayLinesCount * BonusWinMultiplyFreeSpin;
            AudioClip IconsWonScatterAudio = l_ScatterCellIndexValue >= 3 ? IconsWonScatterLong : IconsWonScatter;

            // Three or more scatters mark the win as a scatter trigger, which HideWonEffect turns
            // into free spins; take and risk stay locked until then.
            if (l_ScatterCellIndexValue >= 3)
            {
                m_WonLines.Add(new CWonLineEmperorOfChina(l_IconWonSum, l_ScatterWonLine, l_ScatterCellIndex, l_ScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, IconsWonScatterAudio));
                TakeButton.interactable = false;
                RiskButton.interactable = false;
            }
            else
            {
                m_WonLines.Add(new CWonLineEmperorOfChina(l_IconWonSum, l_ScatterWonLine, l_ScatterCellIndex, l_ScatterSymbols, ScatterEffectTime, EWonType.WT_BASE, m_Audio, IconsWonScatterAudio));

                foreach (CSymbolEmperorOfChina l_Symbol in l_ScatterSymbols)
                {
                    l_Symbol.ShowWonEffect(EWonType.WT_BASE);
                }
            }

            // The scatter win is added last, so it is the final entry in m_WonLines and the last
            // effect shown in each cycle.
            m_WinSum += l_IconWonSum;
        }

        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);
        SavePlayerStates();

        // Outside tournaments, a failed credit check has already shown game over, so the flow
        // stops here.
        if(!m_IsTournamentActive && !CheckCredits())
        {
            return;
        }

        if(m_IsBonusGameActive)
        {
            m_BonusGame.SetWinText(m_WinSum);
        }

        // A spin with no wins that also ends the tournament stops here, with game over already
        // shown.
        if(m_WonLines.Count == 0 && !CheckTournamentsGame())
        {
            return;
        }

		// The spin button is re-enabled for manual play before effects start, so a new spin can
		// cut the effect cycle short.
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

            m_IsWonEffectShowFirstTime = true;
            ShowAllWonEffects();
        }
        else if(m_IsBonusGameActive)
        {
            // A free spin without wins moves straight on: the next free spin, or the end of the
            // bonus game when none are left.
            float PauseTimeout = CheckBonusGameIcon();
            StartCoroutine(DelayAction(PauseTimeout, delegate ()
            {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin)
        {
            // An auto spin without wins settles credits, then starts the next spin after
            // AutoSpinTimeout.
            TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, delegate ()
            {
                StartSpin();
            }));
        }
    }

    /// <summary>
    /// Puts every landed symbol into grayscale, but only while no win has been added for the
    /// current result.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        if(m_CheatEffectType == EEffectType.ET_Grayscale && m_WonLines.Count == 0)
        {
            foreach (CSymbolEmperorOfChina _Symbol in m_Symbols)
            {
                if(_Symbol != null)
                    _Symbol.SetGrayScaleMode();
            }
        }
    }

    /// <summary>
    /// Starts the effect cycle at the first won line and resets its timer. The bonus background
    /// music pauses until the cycle ends.
    /// </summary>
    private void ShowAllWonEffects()
    {
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0f;

        m_WonLinesIndex = 0;

        if(m_IsBonusGameActive)
        {
            m_BonusBackAudio.Pause();
        }

        ShowWonEffect();
    }

    /// <summary>
    /// Stops the current sound and returns every pay line, symbol and won line to its resting look.
    /// Null grid cells are skipped, because reels may not have filled them yet.
    /// </summary>
    private void HideAllWonEffects()
    {
        if (m_Audio.isPlaying)
        {
            m_Audio.Stop();
        }

        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }
        foreach (CSymbolEmperorOfChina Symbol in m_Symbols)
        {
            if (Symbol != null)
            {
                Symbol.SetBaseColor();
                Symbol.HideWonEffect();
            }
        }

        // The list is null before Init creates it, and StartSpin can run inside Init before that.
        if (m_WonLines != null)
        {
            foreach (CWonLineEmperorOfChina WonLine in m_WonLines)
            {
                WonLine.HideWonEffect(false);
            }
        }
    }

    /// <summary>
    /// Darkens the board and shows the current won line. The first pass uses the line's own
    /// duration; later passes use the shorter repeat time.
    /// </summary>
    private void ShowWonEffect()
    {
        SetDarkColor();
        
        CWonLineEmperorOfChina WonLine = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = m_IsWonEffectShowFirstTime ? WonLine.GetShowTime() : WonEffectShowSecondTime;

        // A scatter win clears the pay-line effects from every symbol so only the scatter
        // highlight remains.
        if (WonLine.IsScatter())
        {
            foreach (CSymbolEmperorOfChina Symbol in m_Symbols)
            {
                Symbol.HideWonEffect();
            }
        }

        WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Ends the current won-line effect and shows the next one. After the last line, the code
    /// triggers free spins if that line was a scatter trigger, or continues the bonus game or auto
    /// spin. Otherwise it restarts the cycle with the shorter repeat time and begins the take/risk
    /// prompt once, after the first full pass.
    /// </summary>
    private void HideWonEffect()
    {
        m_WonEffectTime = 0f;
        // Only the last line in the cycle can trigger free spins; the scatter win is added last by
        // CheckPayLines.
        bool HideScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        
        m_WonLinesIndex += 1;
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();

            return;
        }

        m_IsWonEffectEnabled = false;

        // Remembered before the flag is cleared, so the waiting prompt starts only after the first
        // pass.
        bool IsShowFirstTime = m_IsWonEffectShowFirstTime;
        m_IsWonEffectShowFirstTime = false;

        m_WonLinesIndex = 0;

        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }

        if(m_IsBonusGameActive)
        {
            m_BonusBackAudio.Play();
        }

        if (HideScatter)
        {
            SetDarkColor();

            // A fresh trigger grants BonusSpinCount spins; a retrigger during a bonus game adds
            // them, so 4 left becomes 14.
            if(!m_IsBonusGameActive)
            {
                m_BonusSpinCount = BonusSpinCount;
            }
            else
            {
                m_BonusSpinCount = m_BonusSpinCount + BonusSpinCount;
            }

            // The panel is shown before the flag is set, so it receives whether this is a
            // retrigger; the next spin starts from OnHidedBonusPanel.
            m_BonusGame.ShowPanel(m_IsBonusGameActive, false);

            if (m_IsTournamentActive && !m_IsBonusGameActive)
            {
                m_TournamentGame.SetUIVisible(false, true);
             }
            m_IsBonusGameActive = true;

            SavePlayerStates();
        }
        else
        {
            if(m_IsBonusGameActive)
            {
                float PauseTimeout = CheckBonusGameIcon();
                StartCoroutine(DelayAction(PauseTimeout, delegate ()
                {
                    OnBonusEffectFinished();
                }));
               
            }
            else if (m_IsAutoSpin)
            {
                // Auto mode takes the win automatically and then stops if the tournament cannot
                // continue.
                TakeWin();

                if (!CheckTournamentsGame())
                {
                    return;
                }

                StartCoroutine(DelayAction(AutoSpinTimeout, delegate ()
                {
                    StartSpin();
                }));
            }
            else
            {
                // Manual play repeats the effect cycle until the player takes, risks or spins.
                ShowAllWonEffects();
                if(IsShowFirstTime)
                {
                    PlayWaitingTakeWon();
                }
            }
        }
    }

    /// <summary>
    /// Dims all symbols and the pay-line labels so the won line drawn next stands out; every grid
    /// cell must be filled before this runs.
    /// </summary>
    private void SetDarkColor()
    {
        if(m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolEmperorOfChina Symbol in m_Symbols)
            {
                Symbol.SetDarkColor();
            }
        }

        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.SetLabelDarkColor();
        }
    }

    /// <summary>
    /// Shows the bonus panel in its finished state and zeroes the spin count, then offers take and
    /// risk for the bonus total instead of auto play.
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
    /// Waits the given number of seconds, then runs the callback; the coroutine is stopped with
    /// this object.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback.Invoke();
    }

    /// <summary>
    /// Saves state and returns the pause used before the next free spin, currently zero seconds.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        SavePlayerStates();

        float PauseTimeout = 0f;
        
        return PauseTimeout;
    }

    /// <summary>
    /// Ends the bonus game when no free spins remain, otherwise starts the next free spin.
    /// </summary>
    private void OnBonusEffectFinished()
    {
        if(m_BonusSpinCount <= 0)
        {
            FinishBonusGame();
        }
        else
        {
            StartSpin();
        }
    }

    /// <summary>
    /// Enables take and risk and starts the looping waiting effect, after stopping a previous loop
    /// so two loops do not overlap.
    /// </summary>
    private void PlayWaitingTakeWon()
    {
        TakeButton.interactable = true;
        RiskButton.interactable = true;
        m_IsWaitingEnabled = true;
        if(m_WaitingCoroutine != null)
        {
            StopCoroutine(m_WaitingCoroutine);
        }
        PlayWaitingEffect();
    }

    /// <summary>
    /// Each 2-second cycle switches the take and risk sprites four times, at 0, 0.5, 1.0 and 1.5
    /// seconds, with take lit on even steps. It plays the waiting sound and schedules the next
    /// cycle until m_IsWaitingEnabled is cleared.
    /// </summary>
    private void PlayWaitingEffect()
    {
        if(!m_IsWaitingEnabled)
        {
            return;
        }

        float l_IconDelay = 0.0f;
        int IconCount = 4;
        for (int i = 0; i < IconCount; i++)
        {
            l_IconDelay = PlayWaitingEffectTime / IconCount * i;
            bool l_IsTakeEnabled = i % 2 == 0;

            StartCoroutine(DelayAction(l_IconDelay, delegate ()
            {
                SetTakeRiskButtonSprite(l_IsTakeEnabled, !l_IsTakeEnabled);
            }));
        }

        m_Audio.PlayOneShot(WaitingTakeWon);

        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, delegate ()
        {
            PlayWaitingEffect();
        }));
    }

    /// <summary>
    /// The sprites are reset while the flag is still true, because the sprite setter ignores calls
    /// once waiting is off.
    /// </summary>
    private void StopWaitingEfect()
    {
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    /// <summary>
    /// Does nothing when waiting is off, so delayed sprite changes from a stopped loop cannot
    /// relight the buttons.
    /// </summary>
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
    /// Outside tournaments, the bonus state goes to obscured prefs and the lines, bet, win and
    /// credits go to UserManager. In a tournament only the win and bonus state are handed to the
    /// tournament component.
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
    /// Reads the tournament flag first, then loads either the saved free-play session or the
    /// current tournament's data. Lines always start at UserManager.Instance.MaxLines. Tournament
    /// play always starts from DefaultCredits and index 0, with the bet taken from the tournament.
    /// </summary>
    private void LoadPlayerStates()
    {
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

        if(!m_IsTournamentActive)
        {
            m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;

            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;

            m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;

            m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
            m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : (int)ESymbolTypeEmperorOfChina.ST_INVALID;
            m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
        }
        else
        {
            CCurrentTournamentData l_TournamentData = UserManager.Instance.GetCurrentTournament();

            m_Credits = DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = 0;
            m_TournamentBet = l_TournamentData.m_Bet;

            m_WinSum = l_TournamentData.m_WinSum;

            m_IsBonusGameActive = l_TournamentData.m_IsBonusGameActive;
            m_BonusIconType = l_TournamentData.m_BonusIconType;
            m_BonusSpinCount = l_TournamentData.m_BonusSpinCount;

            m_TournamentGame.LoadPlayerStates(l_TournamentData.m_ID, l_TournamentData.m_Score, l_TournamentData.m_SpinCount, l_TournamentData.m_TimeLeft);
        }    

    }

    /// <summary>
    /// Shows a video ad only on the first take or risk close after a finished bonus game.
    /// </summary>
    private void TryShowVideoAds()
    {
        if (!m_WasBonusGamePlaing)
        {
            return;
        }

        m_WasBonusGamePlaing = false;

        if(m_AdsSystem != null)
        {
            m_AdsSystem.ShowVideo();
        }
    }

    /// <summary>
    /// Accepts a press only if ButtonDisabledTime has passed since the last accepted one. Accepting
    /// restarts the window, so a second press within 0.3 seconds returns false.
    /// </summary>
    private bool IsButtonClickEnabled()
    {

        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            return false;
        }

        m_ButtonDisabledTimeout = 0f;

        return true;
    }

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
    /// Ends the game if the tournament cannot go on, unless a bonus game is still running; it
    /// returns false when the game ended.
    /// </summary>
    private bool CheckTournamentsGame()
    {
        if(m_IsTournamentActive && !m_IsBonusGameActive && !m_TournamentGame.CanContinueGame())
        {
            m_IsAutoSpin = false;
            GameOver();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks for the tournament's end only when nothing is pending: no listed won lines at or past
    /// the current index, no spinning symbols and no bonus game. Otherwise the later flow runs the
    /// check.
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
