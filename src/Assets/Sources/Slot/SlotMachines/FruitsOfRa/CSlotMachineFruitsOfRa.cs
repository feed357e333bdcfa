/*
 * Drives a reel slot game in a Unity scene: base spins, a free-spin bonus round, a
 * double-or-nothing risk round, autospin and a tournament mode. Start loads saved state and Init
 * builds the pay lines and reels. StartSpin charges the bet and starts every reel. The reels
 * report back through OnSymbolFinished and OnSymbolStopped, and once the last symbol stops,
 * CheckPayLines scores the grid into m_WonLines and m_WinSum. Update then steps through the won
 * lines one timed effect at a time through ShowWonEffect and HideWonEffect, which also hand off to
 * the next autospin, the next bonus spin or bonus entry. Credits, bet, lines, win and bonus state
 * are saved after changes, either to player prefs or to the tournament object.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// The AudioSource is required because Start fetches it here for the reel and win sounds.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineFruitsOfRa : CSlotMachineBase
{


    /// <summary>
    /// World-space size of one grid cell; CoordToPos and the label offsets scale by it.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.4f, 1.28f);
    /// <summary>
    /// Number of label slots stacked over one symbol height; label offsets step by CellSize.y /
    /// LabelOnSymbol, which is 1.28 / 5 = 0.256 per slot.
    /// </summary>
    public static int LabelOnSymbol = 5;
    /// <summary>
    /// Direction in which both the reel start order and pay-line matching run.
    /// </summary>
    public ECheckPayLinesType CheckType;
    public int DefaultCredits = 1000;
    public int DefaultBetIndex = 0;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2f;


    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;


    /// <summary>
    /// Bounds for the random reel offset passed to Random.Range(int, int), so RandMax itself is
    /// excluded; Start overwrites both with values from UserManager.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;
    /// <summary>
    /// Percent chance per reel during bonus spins that the reel keeps an offset that may land a
    /// scatter; otherwise the offset is swapped for a scatter-free one. Start overwrites this too.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;


    /// <summary>
    /// Extra start delay per reel in check order; with 0.4 the reels start at 0, 0.4, 0.8 s and so
    /// on.
    /// </summary>
    public float ReelDelayTime = 0.4f;
    public float ShowStopSpinButtonTimeOut = 1.6f;


    /// <summary>
    /// Free spins granted when a scatter win finishes, added to the remaining count if a bonus is
    /// already running.
    /// </summary>
    public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    public float AutoSpinTimeout = 0.5f;
    public float ExitTimeout = 1f;
    public CReelFruitsOfRa[] BaseReel;
    public CPayLine PayLineBase;
    public CPayLineConfig PayLinesConfig;


    /// <summary>
    /// Reels in reel-index order, filled from BaseReel by InitReels.
    /// </summary>
    private CReelFruitsOfRa[] m_Reels;
    private CPayLine[] m_PayLines;
    /// <summary>
    /// Grid of the symbols that finished on each reel, indexed [reel, row]; rows outside
    /// 0..SymbolsCount-1 are not stored, and entries stay null until a reel first reports.
    /// </summary>
    private CSymbolFruitsOfRa[,] m_Symbols;


    /// <summary>
    /// Symbols still to stop in the current spin, summed from each reel's StartSpin and counted
    /// down in OnSymbolStopped; zero or less means the reels are idle.
    /// </summary>
    private int m_SpinedSymbolsCount = 0;
    /// <summary>
    /// Per-reel count of symbols that finished this spin; reaching SymbolsCount marks the reel as
    /// fully landed.
    /// </summary>
    private int[] m_SpinedReels;
    /// <summary>
    /// Per-row counters of labels already placed on each side, used to fan out labels that share a
    /// row.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;
    private int[] m_RightLabelPositionYOffsets;


    /// <summary>
    /// Won lines from the last CheckPayLines, shown in order; m_WonLinesIndex points at the one
    /// whose effect is playing.
    /// </summary>
    private List<CWonLineFruitsOfRa> m_WonLines;
    private int m_WonLinesIndex = 0;
    private bool m_IsWonEffectEnabled = false;
    /// <summary>
    /// Seconds since the last accepted button press; Update grows it up to ButtonDisabledTime.
    /// </summary>
    private float m_ButtonDisabledTimeout = 0;
    private float m_WonEffectTime = 0;
    /// <summary>
    /// Duration of the current won-line effect; Update hides it once m_WonEffectTime passes this
    /// value.
    /// </summary>
    private float m_EffectTimeout = 0;
    private bool m_CanShowStopSpinButton = false;
    private float m_ShowStopSpinButtonTime = 0f;
    private bool m_IsAutoSpin = false;
    private bool m_WasBonusGamePlaing = false;
    private bool m_IsRiskGameActive = false;
    private int m_ScatterCount = 0;
    /// <summary>
    /// Allows the scatter-triggered lengthening of later reels at most once per spin; StartSpin
    /// sets it, and StopSpin and the first lengthening clear it.
    /// </summary>
    private bool m_CanContinueSpin = false;
    private int ShortWonEffectIconCount = 2; // Минимальное количество иконок для вывода длинного эффекта победы, для эффектов меньше данного значения выводится короткий эффект победы
    private int ExtraWonEffectIconCount = 5; // Минимальное количество иконок для вывода длинного эффекта победы, для эффектов больше данного значения выводится экстра эффект победы
    private float ButtonDisabledTime = 0.3f;  // Время между нажатиями кнопок
    private float WonEffectShowSecondTime = 1f; // Время показа повторного алгоритма проигрывания эффекта победы
    private float WonEffectTime = 2f; // Время короткого (базового) эффекта победы
    private float ExtraWonEffectTime = 4f; // Время длинного эффекта победы
    private float ScatterEffectTime = 6f; // Время показа скаттер эффекта
    private float PlayWaitingEffectTime = 2f; // Время смены состояний кнопок Такеуин и Рискуин во время ожидания действий игрока


    /// <summary>
    /// True during the first pass over the won lines, when each line uses its own show time; later
    /// passes use WonEffectShowSecondTime.
    /// </summary>
    private bool m_IsWonEffectShowFirstTime = true;


    /// <summary>
    /// Bank, bet and bonus state are held in obscured types and persisted by SavePlayerStates.
    /// </summary>
    private ObscuredInt m_Credits = 0;
    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;
    private ObscuredInt m_WinSum = 0;
    private ObscuredBool m_IsBonusGameActive = false;
    /// <summary>
    /// Bonus icon stored as the int of ESymbolTypeFruitsOfRa; -1 when none is loaded.
    /// </summary>
    private ObscuredInt m_BonusIconType = -1;
    private ObscuredInt m_BonusSpinCount = 0;
    private bool m_IsWaitingEnabled = false; // Костыль для кнопок Такеуин и Рискуин
    /// <summary>
    /// Handle of the repeating waiting-effect chain, so PlayWaitingTakeWon can stop it before
    /// starting a new one.
    /// </summary>
    private Coroutine m_WaitingCoroutine;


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
    public CBonusGameFruitsOfRa m_BonusGame;
    public CRiskGameFruitsOfRa m_RiskGame;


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


    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;
    [HideInInspector]
    public AudioSource m_ButtonsAudio;
    /// <summary>
    /// Selects the greyscale and dark-colour branches in SetGreyscaleIconMode and SetDarkColor.
    /// </summary>
    EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;
    public CAdsSystem m_AdsSystem;
    public GameObject DebugPanel;


    public ObscuredBool m_IsTournamentActive = false;
    /// <summary>
    /// Bet per line while a tournament runs; GetBetByIndex returns it for any index then.
    /// LoadPlayerStates takes it from the current tournament.
    /// </summary>
    int m_TournamentBet = 10;
    public CTournamentGame m_TournamentGame;
    void Start()
    {
        // Banners are optional: the ads system may be unassigned.
        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }


        // Keeps the screen awake during play.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;


        // Ограничиваем колличество кадров в секунду
        QualitySettings.vSyncCount = 0;
        // Low frame rate while Init builds the scene; Init raises it to 40 at its end.
        Application.targetFrameRate = 10;


        // Cameras are looked up by name, so a missing one makes GameObject.Find return null and
        // GetComponent throw a NullReferenceException.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;


        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();


        // Spin randomness settings come from UserManager and override the inspector values.
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;


        // The key is set before LoadPlayerStates so ObscuredPrefs reads with it. Init runs after
        // loading because it uses the restored bank, lines, bet and bonus state.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
        LoadPlayerStates();
        Init();
    }


    /******************************************************
    *                  Инициализация
    *******************************************************/
    void Init()
    {
        // Pay lines, reels and the symbol grid are built before the bonus, risk, tournament and
        // menu objects receive this machine.
        InitPayLines();
        InitReels();
        InitSymbols();


        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);


        m_MenuInfo.Init(this);


        // Base betting controls are hidden in tournament mode.
        SetBaseGameControlsVisible(!m_IsTournamentActive);


        // A saved bonus with spins left resumes straight into a spin, and one with none left is
        // dropped. This StartSpin runs before m_WonLines is created below, which is why
        // HideAllWonEffects checks that list for null.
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


        // A win left unbanked from an earlier session is credited now, unless a bonus round is
        // still collecting it.
        if (!m_IsBonusGameActive && m_WinSum > 0)
        {
            m_Credits += m_WinSum;
            AddTournamentsScore(m_WinSum);
            m_WinSum = 0;
        }
        WinText.text = m_WinSum.ToString();
        CreditsText.text = m_Credits.ToString();
        BetText.text = (GetBet() * (int)m_ActivePayLinesCount).ToString();
        BetLineText.text = GetBet().ToString();
        UpdateBetLineControls();


        m_WonLines = new List<CWonLineFruitsOfRa>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;


        // Восстоновление кол-ва кадров для основной игры
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }


    /******************************************************
    *                    Обработчики
    *******************************************************/
    void Update()
    {
        // Таймаут для бругого нажатия на клавиши при переключении линий и ставок
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            // Debounce timer read by IsButtonClickEnabled; it stops growing once the interval has
            // passed.
            m_ButtonDisabledTimeout += Time.deltaTime;
        }


        // The stop button appears only after a manual spin has run for ShowStopSpinButtonTimeOut
        // seconds.
        if (m_CanShowStopSpinButton)
        {
            m_ShowStopSpinButtonTime += Time.deltaTime;
            if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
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


        // Timer for the current won-line effect; HideWonEffect then moves to the next line or ends
        // the pass.
        m_WonEffectTime += Time.deltaTime;
        if (m_WonEffectTime > m_EffectTimeout)
        {
            HideWonEffect();
        }
    }


    /******************************************************
    *                     Прокручивание
    *******************************************************/
    public void StartSpin()
    {
        // Resets per-spin scatter state and clears any effects left from the last result.
        m_ScatterCount = 0;
        m_CanContinueSpin = true;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();


        // A bonus spin costs one free spin, a tournament spin is counted by the tournament object,
        // and only a base spin takes bet × lines from credits; for example, bet 2 on 10 lines
        // deducts 20.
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
            m_Credits -= GetBet() * (int)m_ActivePayLinesCount;
            CreditsText.text = m_Credits.ToString();
            m_WasBonusGamePlaing = false;
        }


        SpinButton.interactable = false;
        // Manual base spins arm the delayed stop button and show the autospin button, so autospin
        // can be switched on mid-spin.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0f;
            AutoButton.gameObject.SetActive(true);
        }


        m_SpinedSymbolsCount = 0;
        int reelsCount = m_Reels.Length;
        for (int i = 0; i < reelsCount; i++)
        {
            // Reels start in pay-line check order, so for RightToLeft the last reel starts first
            // with no delay.
            int reelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? i : reelsCount - 1 - i;
            int randomOffset = UnityEngine.Random.Range(RandMin, RandMax);
            // Random.Range(0, 100) >= Chance: with the value 2, 98 rolls out of 100 swap the
            // offset for one the reel gives without a scatter.
            if (m_IsBonusGameActive && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            {
                randomOffset = m_Reels[reelIndex].GetSpinOffsetWithoutScatter(randomOffset);
            }
            // Each reel returns how many symbols it will stop; the sum is what OnSymbolStopped
            // counts down. The counter reset by loop index covers every reel because i runs over
            // the whole range.
            m_SpinedSymbolsCount += m_Reels[reelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, randomOffset);
            m_SpinedReels[i] = 0;
        }


        UpdateBetLineControls();


        // Saved right after the bet is charged, so a restart mid-spin keeps the deduction.
        SavePlayerStates();
        if (!m_IsBonusGameActive)
        {
            m_Audio.PlayOneShot(ReelSpin);
        }
    }


    public void StopSpin()
    {
        // Forces every reel to stop now and cancels the scatter lengthening; results still arrive
        // through OnSymbolStopped.
        m_Audio.Stop();
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;
        foreach (CReelFruitsOfRa reel in m_Reels)
        {
            reel.StopSpin();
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
        // Outside tournaments BetIndex must be a valid index into BetLineConfig.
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


    public void SetBonusIconType(ESymbolTypeFruitsOfRa _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }


    public ESymbolTypeFruitsOfRa GetBonusIconType()
    {
        return (ESymbolTypeFruitsOfRa)(int)m_BonusIconType;
    }


    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }


    /******************************************************
    *                    Инициализация
    *******************************************************/
    void InitReels()
    {
        m_Reels = new CReelFruitsOfRa[ReelsCount];
        m_SpinedReels = new int[ReelsCount];


        for (int i = 0; i < ReelsCount; i++)
        {
            CReelFruitsOfRa tmpReel = BaseReel[i];
            tmpReel.Init(this, i);
            tmpReel.GetComponent<Transform>().SetParent(transform);
            tmpReel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels[i] = tmpReel;
        }
    }


    void InitPayLines()
    {
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];
        for (int i = 0; i < SymbolsCount; i++)
        {
            m_LeftLabelPositionYOffsets[i] = 0;
            m_RightLabelPositionYOffsets[i] = 0;
        }
        int linesCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[linesCount];
        for (int i = 0; i < linesCount; i++)
        {
            CPayLine tmp = Instantiate(PayLineBase);
            tmp.Init(this, i, linesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
            tmp.GetComponent<Transform>().SetParent(transform);
            m_PayLines[i] = tmp;
        }
    }


    CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine tmp = Instantiate(PayLineBase);
        tmp.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
        tmp.GetComponent<Transform>().SetParent(transform);
        return tmp;
    }


    void InitSymbols()
    {
        m_Symbols = new CSymbolFruitsOfRa[ReelsCount, SymbolsCount];
    }


    /******************************************************
    *                   Колбэки событий
    *******************************************************/
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolFruitsOfRa _Symbol)
    {
        // Called as each symbol lands. It records the symbol in the grid and counts scatters
        // across the whole spin, ignoring rows outside the visible grid.
        if (_SymbolIndex < 0 || _SymbolIndex >= SymbolsCount)
        {
            return;
        }


        m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
        m_SpinedReels[_ReelIndex]++;


        if (_Symbol.GetSymbolType() == ESymbolTypeFruitsOfRa.ST_SCATTER)
        {
            m_ScatterCount++;
        }


        int reelsCount = m_Reels.Length;
        // When a reel's last visible row lands, it plays the stop sound, or a scatter sound chosen
        // by the scatter count so far if this reel holds a scatter and enough reels remain to
        // still reach three.
        if (m_SpinedReels[_ReelIndex] == SymbolsCount)
        {
            bool containsScatter = false;
            for (int i = 0; i < SymbolsCount; i++)
            {
                if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeFruitsOfRa.ST_SCATTER)
                {
                    containsScatter = true;
                    break;
                }
            }


            // Example with 5 reels: reel 1 lands holding the first scatter, so 1 + 5 - 1 - 1 = 4
            // >= 3 and Scatters[0] plays. Scatters needs an entry for each count that can occur.
            bool canShowScatterBonusCounter = containsScatter && (m_ScatterCount + reelsCount - _ReelIndex - 1) >= 3;


            AudioClip reelStopAudio = canShowScatterBonusCounter ? Scatters[m_ScatterCount - 1] : ReelStop;
            m_Audio.PlayOneShot(reelStopAudio);
            // From the second scatter on, once per spin, the remaining reels get a longer,
            // staggered spin; after reel 1 with the defaults, reels 2, 3 and 4 run 1.5, 2.25 and 3
            // s. The bonus spin sound starts when the stop clip ends.
            if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < reelsCount - 1)
            {
                StartCoroutine(DelayAction(reelStopAudio.length, () =>
                {
                    m_Audio.Stop();
                    m_Audio.PlayOneShot(ReelSpinBonus);
                }));


                float tmpTimeToSpin = ScatterSpinTime;
                for (int i = _ReelIndex; i < reelsCount - 1; i++)
                {
                    m_Reels[i + 1].СontinueSpin(tmpTimeToSpin, ScatterSpinSpeed);
                    tmpTimeToSpin += ScatterSpinTime / 2f;
                }
                m_CanContinueSpin = false;
            }
        }
    }


    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolFruitsOfRa _Symbol)
    {
        // Only the last symbol to stop goes on; after the stop clip's length it scores the grid
        // and hides the stop button.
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


    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        // Callback from the bonus panel closing. A finished bonus ends the round, flags it for
        // TryShowVideoAds and starts the Take/Risk waiting effect. Otherwise play goes on with a
        // spin, delayed by CheckBonusGameIcon when a bonus was already running.
        bool isBonusGameWasActive = _IsBonusGameActive;
        m_IsBonusGameActive = !_IsBonusGameFinished;


        SavePlayerStates();


        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;


        HideAllWonEffects();


        m_IsAutoSpin = false;


        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeFruitsOfRa.ST_INVALID);
            PlayWaitingTakeWon();
            return;
        }


        if (isBonusGameWasActive)
        {
            float timerToStart = CheckBonusGameIcon();
            StartCoroutine(DelayAction(timerToStart, () =>
            {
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
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }


    public void OnRiskGameFinished(ERiskResult _Result)
    {
        // A loss zeroes the win and offers only the close button; a dead heat keeps the win
        // unchanged; a win doubles it, so 40 becomes 80. Both non-losing results re-enable Take
        // and restart the waiting effect.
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
        // After the risk panel closes, bet and lines are refitted to the bank, which may end the
        // game.
        CheckCredits();
        CheckTournamentsGame();
    }


    /******************************************************
    *                    Кнопки
    *******************************************************/
    public void IncActivePayLines()
    {
        // Range and debounce checks live in SetActivePayLinesCount, so out-of-range requests do
        // nothing.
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
        // Grants five bonus spins and opens the bonus panel as if a bonus had been won; ShowPanel
        // gets the bonus state from before the flag is set.
        m_BonusSpinCount = 5;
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


    public void OnInfoButtonClick()
    {
        // Effects are stopped before the info menu opens, and the pay table is refreshed with the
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


        // Turns autospin on without starting a spin; the autospin branches in CheckPayLines and
        // HideWonEffect bank the win and start the next spin.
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


        // If win effects are still running when autospin stops, the player gets Take and Risk for
        // the current win.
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


        // An open risk round is closed first, which hides its panel and resets the Take and Risk
        // buttons before the win is banked.
        if (m_IsRiskGameActive)
        {
            OnCloseRiskButtonClick();
        }


        StopWaitingEfect();
        TakeButton.gameObject.SetActive(false);
        RiskButton.gameObject.SetActive(false);


        TakeWin();
        // A video ad shows only if a bonus round was played since the last base spin.
        TryShowVideoAds();
    }


    public void OnRiskButtonClick()
    {
        // Stops the waiting animation and the won-line effects before the risk panel opens; Risk
        // stays non-interactable until OnRiskGameFinished.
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


    /******************************************************
    *                Работа с банком игока
    *******************************************************/
    private void TakeWin()
    {
        // Adds the pending win to credits. Sound, display, tournament score, zeroing of the win
        // and the save happen only for a positive win; CheckCredits then refits bet and lines and
        // may end the game.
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


    private bool CheckCredits()
    {
        // Fits the bet to credits plus the pending win; tournament mode skips this entirely.
        if (m_IsTournamentActive)
        {
            return true;
        }
        bool enabledToBet = false;
        int wholePlayerCredits = m_Credits + m_WinSum;


        // Уменьшение индекса ставки в случае недостатка кредитов для большей ставки
        for (int _BetLineIndex = m_BetLineIndex; _BetLineIndex >= 0; _BetLineIndex--)
        {
            if (GetBetByIndex(_BetLineIndex) * m_ActivePayLinesCount <= wholePlayerCredits || _BetLineIndex == 0)
            {
                m_BetLineIndex = _BetLineIndex;
                break;
            }
        }


        // Уменьшение кол-ва линий в случае недостатка кредитов для ставки на их кол-во
        for (int _ActivePayLinesCount = m_ActivePayLinesCount; _ActivePayLinesCount >= 1; _ActivePayLinesCount--)
        {
            if (GetBet() * _ActivePayLinesCount <= wholePlayerCredits)
            {
                m_ActivePayLinesCount = _ActivePayLinesCount;
                enabledToBet = true;
                break;
            }
        }


        UpdateBetLineControls();


        if (!enabledToBet)
        {
            GameOver();
            return false;
        }
        return true;
    }


    public void GameOver()
    {
        // Locks every control and shows either the game-over menu or the tournament result with
        // its score.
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


    /******************************************************
    *                      Ставка
    *******************************************************/
    private void SetActivePayLinesCount(int _Count)
    {
        // Выходим, если прошло меньше блокировочного интервала времени с предыдущего нажатия данной кнопки или некоторых других кнопок
        if (!IsButtonClickEnabled())
        {
            // The debounce check comes first, so a rejected press does not restart the interval.
            return;
        }


        // Выходим, если выходим за пределы доступного кол-ва активных линий
        if (_Count < 1 || _Count > m_PayLines.Length)
        {
            return;
        }


        // Changing lines clears any shown win effects.
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();


        // Убираем предыдущие выбранные линии
        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            m_PayLines[i].HideLine();
        }


        // Присваиваем новое кол-во активных линий и показываем выбранные линии
        m_ActivePayLinesCount = _Count;
        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);
        }


        // Обновляем кнопки
        UpdateBetLineControls();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(Lines);


        SavePlayerStates();
    }


    private void SetBetLineIndex(int _Index)
    {
        // Выходим, если прошло меньше блокировочного интервала времени с предыдущего нажатия данной кнопки или некоторых других кнопок
        if (!IsButtonClickEnabled())
        {
            return;
        }


        // Выходим, если вышли за пределы доступного списка ставок
        if (_Index < 0 || _Index >= BetLineConfig.Length)
        {
            return;
        }


        // Присваиваем новый индекс ставки
        m_BetLineIndex = _Index;


        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();


        // Обновляем кнопки
        UpdateBetLineControls();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(Bet);


        SavePlayerStates();
    }


    private void UpdateBetLineControls()
    {
        // Refreshes the bet texts. Changes are allowed only while idle: no autospin, bonus,
        // effect, risk round or spinning symbols, and no pending win.
        BetText.text = (GetBet() * (int)m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();


        // Делаем интерактивными кнопки для увеличения ставки и кол-ва линий если хватает кредитов
        bool isIncBetLineButtonInteractable = m_ActivePayLinesCount < m_PayLines.Length && GetBet() * (m_ActivePayLinesCount + 1) <= m_Credits;
        bool isIncLinesButtonInteractable = m_BetLineIndex < BetLineConfig.Length - 1 && GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount <= m_Credits;
        bool isButtonsInteractable = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;
        IncLinesButton.interactable = isButtonsInteractable && isIncBetLineButtonInteractable;
        IncBetLineButton.interactable = isButtonsInteractable && isIncLinesButtonInteractable;
        DecLinesButton.interactable = isButtonsInteractable && m_ActivePayLinesCount > 1;
        DecBetLineButton.interactable = isButtonsInteractable && m_BetLineIndex > 0;


        // Убираем выделение линий в случае уменьшения их числа
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
        {
            m_PayLines[i].HideLine();
        }
    }


    // Делаем видимыми или скрываем интерфейс управления игрой при включении или выключении бонусной игры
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


        // Hiding the controls also hides all pay lines.
        if (!_IsVisible)
        {
            for (int i = 0; i < m_PayLines.Length; i++)
            {
                m_PayLines[i].HideLine();
            }
        }
    }


    // Обновление информации об иконках и линиях в меню управления игрой
    private void TryUpdateMenuInfo()
    {
        // The pay table is refreshed only while the info menu is active.
        if (!m_MenuInfo.isActiveAndEnabled)
        {
            return;
        }
        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }


    /******************************************************
    *                  Линии выплат
    *******************************************************/
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        // Maps a grid coordinate to a position centred on the middle cell; ReelsCount / 2 and
        // SymbolsCount / 2 are integer divisions. With 5 reels, column 0 maps to x = (0 - 2) × 1.4
        // = -2.8.
        Vector2 tmpPos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return tmpPos;
    }


    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        // Each call for a row takes the next slot and advances that row's counter, so labels fan
        // out around the row centre. Counters 0, 1, 2, 3 and 4 give 0, -1, +1, -2 and +2 slots of
        // 0.256 each; the halving is integer division before the float multiply.
        float offsetPerOne = CellSize.y / (float)LabelOnSymbol;
        int localOffset = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex]++;
        if (localOffset % 2 != 0)
        {
            localOffset = -localOffset - 1;
        }
        return localOffset / 2 * offsetPerOne;
    }


    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        // Same fan-out as the left side, using the right side's own per-row counters.
        float offsetPerOne = CellSize.y / (float)LabelOnSymbol;
        int localOffset = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex]++;
        if (localOffset % 2 != 0)
        {
            localOffset = (localOffset * -1) - 1;
        }
        return localOffset / 2 * offsetPerOne;
    }


    void CheckPayLines()
    {
        // For each active line, scores a run of one symbol type in which wilds stand in, plus any
        // unbroken wilds at the start of the line, and keeps the higher payout. Scatters are then
        // counted anywhere on the grid. Bonus spins pay triple.
        int coefficient = IsBonusGameActive() ? 3 : 1;
        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();


        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            List<int> localIndexes = new List<int>();
            List<CSymbolFruitsOfRa> localSymbols = new List<CSymbolFruitsOfRa>();
            List<int> localIndexesWithWild = new List<int>();
            List<CSymbolFruitsOfRa> localSymbolsWithWild = new List<CSymbolFruitsOfRa>();


            Vector2[] lineCells = PayLinesConfig.GetLineCells(i);
            // Index of the cell where matching starts: the first cell for LeftToRight, the last
            // otherwise.
            int firstCheckPoint = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : lineCells.Length - 1;
            bool containsWild = false;


            // Добавление первой ячейки на линии в отдельный список
            CSymbolFruitsOfRa localSymbol = m_Symbols[(int)lineCells[firstCheckPoint].x, (int)lineCells[firstCheckPoint].y];
            ESymbolTypeFruitsOfRa localSymbolType = localSymbol.GetSymbolType();
            // A leading wild leaves the type open as ST_INVALID, so the first non-wild symbol
            // fixes it.
            ESymbolTypeFruitsOfRa localOldSymbolType = localSymbolType == ESymbolTypeFruitsOfRa.ST_WILD ? ESymbolTypeFruitsOfRa.ST_INVALID : localSymbolType;
            localIndexes.Add(firstCheckPoint);
            localSymbols.Add(localSymbol);


            if (localSymbolType == ESymbolTypeFruitsOfRa.ST_WILD)
            {
                localIndexesWithWild.Add(firstCheckPoint);
                localSymbolsWithWild.Add(localSymbol);
                containsWild = true;
            }


            // Поиск иконок выигрышной линии
            for (int j = 1; j < lineCells.Length; j++)
            {
                // Выходим из цикла, если в списке штри разных типа или содержится скатер
                int position = (CheckType == ECheckPayLinesType.LeftToRight) ? j : firstCheckPoint - j;
                CSymbolFruitsOfRa nextSymbol = m_Symbols[(int)lineCells[position].x, (int)lineCells[position].y];
                ESymbolTypeFruitsOfRa nextSymbolType = nextSymbol.GetSymbolType();
                // A scatter ends the run, and a line starting with a scatter stops after its first
                // cell.
                if (nextSymbolType == ESymbolTypeFruitsOfRa.ST_SCATTER || localOldSymbolType == ESymbolTypeFruitsOfRa.ST_SCATTER)
                {
                    break;
                }
                // The run stops on the first symbol that is neither the fixed type nor a wild; W A
                // W A B collects four symbols of type A.
                if (localOldSymbolType != ESymbolTypeFruitsOfRa.ST_INVALID && localOldSymbolType != nextSymbolType && nextSymbolType != ESymbolTypeFruitsOfRa.ST_WILD)
                {
                    break;
                }


                // Запись нового скайсового типа
                if (nextSymbolType != ESymbolTypeFruitsOfRa.ST_WILD)
                {
                    localOldSymbolType = nextSymbolType;
                    localSymbol = nextSymbol;
                }
                else
                {
                    containsWild = true;
                }


                localIndexes.Add(position);
                localSymbols.Add(nextSymbol);


                // Оборачиваем id иконки в массив на тот случай если первой и единственной выигрышной иконкой будет Wild (в случае возврата подоходящей иконки с типом)
                if (nextSymbolType == ESymbolTypeFruitsOfRa.ST_WILD && localIndexesWithWild.Count == j)
                {
                    localIndexesWithWild.Add(position);
                    localSymbolsWithWild.Add(nextSymbol);
                }


            }


            int symbolsIndexesCount = localIndexes.Count;
            // The minimum comes from localSymbol: the last non-wild kept, or the first wild when
            // the run is all wilds.
            int symbolsMinSize = localSymbol.GetMinSize();


            int symbolsIndexesWithWildCount = localIndexesWithWild.Count;
            // With no leading wilds, wildMinSize is the reel count, which the empty wild list
            // cannot reach.
            int wildMinSize = GetReelsCount();
            if (symbolsIndexesWithWildCount != 0)
            {
                wildMinSize = localSymbolsWithWild[0].GetMinSize();
            }


            // На данной линии не оказалось выигрышных иконок
            if (symbolsIndexesCount < symbolsMinSize && symbolsIndexesWithWildCount < wildMinSize)
            {
                continue;
            }


            // Найдена сумма выигрыша линии состоящей из Wild
            int wildWonMultiplyer = containsWild ? 2 : 1;
            int localWonSum = localSymbol.GetCost(symbolsIndexesCount) * GetBet() * wildWonMultiplyer * coefficient;
            int localWonSymbolsWithWildCount = 0;
            if (symbolsIndexesWithWildCount != 0)
            {
                localWonSymbolsWithWildCount = localSymbolsWithWild[0].GetCost(symbolsIndexesWithWildCount) * GetBet() * coefficient;
            }


            // Выводим самую высокую из возможных сумм выигрыша на данной линии а именно без Wild или с Wild
            if (localWonSum > localWonSymbolsWithWildCount)
            {
                float wonEffectTime = WonEffectTime;
                EWonType wonType = EWonType.WT_BASE;
                // An all-wild run still has ST_INVALID here, so it is switched to ST_WILD; the
                // audio lists are indexed by the enum's int value and need entries in that order.
                if (localOldSymbolType == ESymbolTypeFruitsOfRa.ST_INVALID) localOldSymbolType = ESymbolTypeFruitsOfRa.ST_WILD;
                AudioClip wonAudioClip = IconsWonShort[(int)localOldSymbolType];


                // More than two and fewer than five symbols take the middle clip. Five or more
                // take the long clip and the extra effect. Two or fewer keep the short clip.
                if (symbolsIndexesCount > ShortWonEffectIconCount && symbolsIndexesCount < ExtraWonEffectIconCount)
                {
                    wonEffectTime = WonEffectTime;
                    wonType = EWonType.WT_BASE;
                    wonAudioClip = IconsWonMiddle[(int)localOldSymbolType];
                }
                else if (symbolsIndexesCount >= ExtraWonEffectIconCount)
                {
                    wonEffectTime = ExtraWonEffectTime;
                    wonType = EWonType.WT_EXTRA;
                    wonAudioClip = IconsWonLong[(int)localOldSymbolType];
                }
                // Greys the grid only for the first win of this check, because it does nothing
                // once m_WonLines has entries.
                SetGreyscaleIconMode();
                foreach (CSymbolFruitsOfRa symbol in localSymbols)
                {
                    symbol.ShowWonEffect(wonType);
                }
                m_WonLines.Add(new CWonLineFruitsOfRa(
                    localWonSum,
                    m_PayLines[i],
                    localIndexes,
                    localSymbols,
                    wonEffectTime,
                    wonType,
                    m_Audio,
                    wonAudioClip));


                m_WinSum += localWonSum;
            }
            else
            {
                SetGreyscaleIconMode();
                AudioClip wonAudioClip = IconsWonShort[(int)ESymbolTypeFruitsOfRa.ST_WILD];
                if (symbolsIndexesWithWildCount > ShortWonEffectIconCount && symbolsIndexesWithWildCount < ExtraWonEffectIconCount)
                {
                    wonAudioClip = IconsWonMiddle[(int)ESymbolTypeFruitsOfRa.ST_WILD];
                }
                else if (symbolsIndexesWithWildCount >= ExtraWonEffectIconCount)
                {
                    wonAudioClip = IconsWonLong[(int)ESymbolTypeFruitsOfRa.ST_WILD];
                }


                // The effect plays on every symbol of the full run, while the won line records
                // only the leading wilds.
                foreach (CSymbolFruitsOfRa symbol in localSymbols)
                {
                    symbol.ShowWonEffect(EWonType.WT_BASE);
                }
                m_WonLines.Add(new CWonLineFruitsOfRa(
                    localWonSymbolsWithWildCount,
                    m_PayLines[i],
                    localIndexesWithWild,
                    localSymbolsWithWild,
                    WonEffectTime,
                    EWonType.WT_BASE,
                    m_Audio,
                    wonAudioClip));


                m_WinSum += localWonSymbolsWithWildCount;
            }
        }


        // Проверка на наличие скаттер иконок
        List<Vector2> scotterCells = new List<Vector2>();
        List<int> scotterSymbolsIndexes = new List<int>();
        List<CSymbolFruitsOfRa> scotterSymbols = new List<CSymbolFruitsOfRa>();
        // scotterIndex ends equal to the number of scatters found and also gives their sequential
        // indexes.
        int scotterIndex = 0;
        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                CSymbolFruitsOfRa tmpSymbol = m_Symbols[i, j];
                if (tmpSymbol.GetSymbolType() != ESymbolTypeFruitsOfRa.ST_SCATTER)
                {
                    continue;
                }


                scotterCells.Add(new Vector2(i, j));
                scotterSymbols.Add(tmpSymbol);
                scotterSymbolsIndexes.Add(scotterIndex++);
            }
        }


        // Найден слот скатер, создание линии и расчёт суммы выигрыша
        if (scotterSymbols.Count > 0 && scotterSymbols[0].GetMinSize() <= scotterIndex)
        {
            SetGreyscaleIconMode();
            CPayLine scotterPayLine = CreateScatterLine(scotterCells);
            int scotterWonSum = scotterSymbols[0].GetCost(scotterIndex) * GetBet() * m_ActivePayLinesCount * coefficient;
            AudioClip localWonAudio = scotterIndex >= 3 ? IconsWonScatterLong : IconsWonScatter;
            // Three or more scatters form a WT_SCATTER line that opens the bonus when its effect
            // ends, with Take and Risk disabled meanwhile; fewer pay as a plain win.
            if (scotterIndex >= 3)
            {
                m_WonLines.Add(new CWonLineFruitsOfRa(
                    scotterWonSum,
                    scotterPayLine,
                    scotterSymbolsIndexes,
                    scotterSymbols,
                    ScatterEffectTime,
                    EWonType.WT_SCATTER,
                    m_Audio,
                    localWonAudio));


                TakeButton.interactable = false;
                RiskButton.interactable = false;
            }
            else
            {
                m_WonLines.Add(new CWonLineFruitsOfRa(
                    scotterWonSum,
                    scotterPayLine,
                    scotterSymbolsIndexes,
                    scotterSymbols,
                    ScatterEffectTime,
                    EWonType.WT_BASE,
                    m_Audio,
                    localWonAudio));


                foreach (CSymbolFruitsOfRa symbol in scotterSymbols)
                {
                    symbol.ShowWonEffect(EWonType.WT_BASE);
                }
            }




            m_WinSum += scotterWonSum;
        }


        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);


        // Сохранение состояний игрока
        SavePlayerStates();


        // Проверка количества кредитов и доступности продолжения игры
        if(!m_IsTournamentActive && !CheckCredits())
        {
            return;
        }


        // Обновление банка бонусной игры и деактивация банка в случае окончания бонусной игры
        if (m_IsBonusGameActive)
        {
            m_BonusGame.SetWinText(m_WinSum);
        }


        // Вывод банка и возможность продолжения турнира
        if (m_WonLines.Count == 0 && !CheckTournamentsGame())
        {
            return;
        }


        if (!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }


        // Перерасчет линий выигрыша, возможность включения эффектов свяэанных с ставкой и балансом игрока
        if (m_WonLines.Count > 0)
        {
            if (!m_IsAutoSpin)
            {
                TakeButton.gameObject.SetActive(true);
                RiskButton.gameObject.SetActive(true);
            }
            // Win effects start a fresh first pass.
            m_IsWonEffectShowFirstTime = true;
            ShowAllWonEffects();
        }
        else
        {
            // With no wins, a bonus moves to the next free spin or ends; with autospin the empty
            // win is taken and the next spin starts after AutoSpinTimeout.
            if (m_IsBonusGameActive)
            {
                float timerToStart = CheckBonusGameIcon();
                StartCoroutine(DelayAction(timerToStart, () => { OnBonusEffectFinished(); }));
            }
            else if (m_IsAutoSpin)
            {
                TakeWin();
                StartCoroutine(DelayAction(AutoSpinTimeout, () => { StartSpin(); }));
            }
        }
    }


    void SetGreyscaleIconMode()
    {
        // Acts only for the greyscale effect type and only before any win is recorded in this
        // check.
        if (!(m_CheatEffectType == EEffectType.ET_Grayscale && m_WonLines.Count == 0))
        {
            return;
        }


        foreach (CSymbolFruitsOfRa symbol in m_Symbols)
        {
            if (symbol != null)
            {
                symbol.SetGrayScaleMode();
            }
        }
    }


    void ShowAllWonEffects()
    {
        // Restarts cycling from the first won line; bonus background music pauses while effects
        // play and resumes when a pass ends.
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0f;
        m_WonLinesIndex = 0;
        if (m_IsBonusGameActive)
        {
            m_BonusBackAudio.Pause();
        }
        ShowWonEffect();
    }


    void HideAllWonEffects()
    {
        // Остановка аудиофайла дли эффекта (базового, короткого или длинного)
        if (m_Audio.isPlaying)
        {
            m_Audio.Stop();
        }


        // Скрытие комантарий у эффекта выигрыша
        foreach (CPayLine line in m_PayLines)
        {
            line.HideOutLines();
            line.SetLabelBaseColor();
        }


        // Сброс цвета и скрытие иконок эффекта выигрыша
        foreach (CSymbolFruitsOfRa symbol in m_Symbols)
        {
            if (symbol != null)
            {
                symbol.SetBaseColor();
                symbol.HideWonEffect();
            }
        }


        if (m_WonLines != null)
        {
            foreach (CWonLineFruitsOfRa line in m_WonLines)
            {
                line.HideWonEffect(false);
            }
        }
    }


    void ShowWonEffect()
    {
        // Dims the grid and plays the current line's effect; its own show time applies on the
        // first pass and 1 s after that. A scatter line first clears the per-symbol effects.
        SetDarkColor();
        CWonLineFruitsOfRa _WonLine = m_WonLines[m_WonLinesIndex];


        m_EffectTimeout = m_IsWonEffectShowFirstTime ? _WonLine.GetShowTime() : WonEffectShowSecondTime;
        if (_WonLine.IsScatter())
        {
            foreach (CSymbolFruitsOfRa symbol in m_Symbols)
            {
                symbol.HideWonEffect();
            }
        }
        _WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }


    void HideWonEffect()
    {
        // Ends the current line's effect and moves to the next one; after the last line the pass
        // ends.
        m_WonEffectTime = 0f;
        bool isScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);


        // Переход к следующему эффекту выигрыша
        m_WonLinesIndex++;
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }


        m_IsWonEffectEnabled = false;
        bool isOldWonEffectShowFirstTime = m_IsWonEffectShowFirstTime;
        m_IsWonEffectShowFirstTime = false;
        m_WonLinesIndex = 0;
        foreach (CPayLine line in m_PayLines)
        {
            line.HideOutLines();
            line.SetLabelBaseColor();
        }


        if (m_IsBonusGameActive)
        {
            m_BonusBackAudio.Play();
        }

        // A pass that ended on a scatter line sets BonusSpinCount spins, or adds them during a
        // bonus, and opens the bonus panel without replaying effects.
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
        // Проверка на бонусную игру с таймером перед бонусной игрой
        else if (m_IsBonusGameActive)
        {
            float timerToStart = CheckBonusGameIcon();
            StartCoroutine(DelayAction(timerToStart, () => { OnBonusEffectFinished(); }));
        }
        else if (m_IsAutoSpin)
        {
            TakeWin();
            if (!CheckTournamentsGame())
            {
                return;
            }
            StartCoroutine(DelayAction(AutoSpinTimeout, () => { StartSpin(); }));
        }
        else
        {
            ShowAllWonEffects();


            if (isOldWonEffectShowFirstTime)
            {
                PlayWaitingTakeWon();
            }
        }
    }


    void SetDarkColor()
    {
        // Symbols are dimmed only for the greyscale effect type; line labels are dimmed either
        // way.
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolFruitsOfRa symbol in m_Symbols)
            {
                symbol.SetDarkColor();
            }
        }


        foreach (CPayLine line in m_PayLines)
        {
            line.SetLabelDarkColor();
        }
    }


    void FinishBonusGame()
    {
        // Runs when the bonus spins run out; it opens the bonus panel in its finished state and
        // offers Take and Risk for the bonus win. m_IsBonusGameActive stays true until
        // OnHidedBonusPanel receives the finished flag.
        m_BonusGame.ShowPanel(m_IsBonusGameActive, true);
        m_BonusSpinCount = 0;
        TakeButton.gameObject.SetActive(true);
        RiskButton.gameObject.SetActive(true);
        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(false);
    }


    // Задержка между процессами
    IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        // Waits in scaled time before calling back; like any coroutine, it stops if this object is
        // disabled or destroyed.
        yield return new WaitForSeconds(_DeltaTime);
        _Callback.Invoke();
    }




    float CheckBonusGameIcon()
    {
        // Saves state and returns a zero delay, so callers run their action after a zero-second
        // wait.
        SavePlayerStates();
        return 0;
    }


    /* Тайме перехода от события (завершение эффекта выигрыша, стоп вращения барабнов и т.д) созданного пользователем
     * (Нажатием кнопок вращения, либо бездействием) если в момент возникновения данного события шел бонус, и дальше
     * Переход к следующему бонусной игре, и вывод суммы выигрыша игрока
     */
    void OnBonusEffectFinished()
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


    // Началао проигрывания эффекта вывода денег
    void PlayWaitingTakeWon()
    {
        TakeButton.interactable = true;
        RiskButton.interactable = true;
        m_IsWaitingEnabled = true;
        // Stops the earlier repeating chain so two chains do not run at once.
        if(m_WaitingCoroutine != null)
        {
            StopCoroutine(m_WaitingCoroutine);
        }
        PlayWaitingEffect();
    }

    void PlayWaitingEffect()
    {
        if(!m_IsWaitingEnabled)
        {
            return;
        }

        // Blinks Take and Risk in turn. With 2 s and four steps at 0, 0.5, 1 and 1.5 s, even steps
        // show Take enabled and Risk disabled, and odd steps the reverse. It then plays the
        // waiting clip and schedules itself again after 2 s while the flag is set.
        float delayTime = 0f;
        int counter = 4;
        for (int c = 0; c < counter; c++)
        {
            delayTime = (PlayWaitingEffectTime / counter) * c;
            // Declared inside the loop, so each lambda captures its own value.
            bool isButtonEnabled = c % 2 == 0;
            StartCoroutine(DelayAction(delayTime, () => {SetTakeRiskButtonSprite(isButtonEnabled, !isButtonEnabled);}));
        }
        m_Audio.PlayOneShot(WaitingTakeWon);
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () => { PlayWaitingEffect(); }));
    }

    void StopWaitingEfect()
    {
        // Sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite does
        // nothing once the flag is off; that same check turns blink steps already scheduled into
        // no-ops.
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }


    void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if(!m_IsWaitingEnabled)
        {
            return;
        }


        TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }


    /******************************************************
    *                  Управление игроком
    *******************************************************/
    public override void SavePlayerStates()
    {
        // Outside tournaments, bonus state goes to ObscuredPrefs and bank, lines, bet and win go
        // through UserManager; in a tournament all of it goes to the tournament object, leaving
        // the regular save untouched.
        if (!m_IsTournamentActive)
        {
            ObscuredPrefs.SetBool("IsBonusGameActive", m_IsBonusGameActive);
            ObscuredPrefs.SetInt("BonusIconType", m_BonusIconType);
            ObscuredPrefs.SetInt("BonusSpinCount", m_BonusSpinCount);
            ObscuredPrefs.Save();


            UserManager.Instance.SetLinesCount((int)m_ActivePayLinesCount);
            UserManager.Instance.SetBetIndex((int)m_BetLineIndex);
            UserManager.Instance.SetWinSum((int)m_WinSum);
            UserManager.Instance.SaveUserStates(m_Credits);
        }
        else
        {
            m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
        }
    }


    private void LoadPlayerStates()
    {
        // Missing keys fall back to DefaultCredits, DefaultBetIndex, no win, no bonus, icon -1 and
        // zero spins. Active lines start at UserManager.MaxLines in both modes. Tournament mode
        // uses DefaultCredits and the tournament's own bet, win and bonus state.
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
            CCurrentTournamentData tournament = UserManager.Instance.GetCurrentTournament();
            m_Credits = DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = 0;
            m_TournamentBet = tournament.m_Bet;
            m_WinSum = tournament.m_WinSum;
            m_IsBonusGameActive = tournament.m_IsBonusGameActive;
            m_BonusIconType = tournament.m_BonusIconType;
            m_BonusSpinCount = tournament.m_BonusSpinCount;
            m_TournamentGame.LoadPlayerStates(tournament.m_ID, tournament.m_Score, tournament.m_SpinCount, tournament.m_TimeLeft);
        }
    }


    private void TryShowVideoAds()
    {
        // Shows at most one video per played bonus round; the flag is cleared before the video is
        // requested.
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


    private bool IsButtonClickEnabled()
    {
        // Shared debounce: an accepted press restarts the timer, so any gated button ignores
        // presses for ButtonDisabledTime after another.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            return false;
        }
        m_ButtonDisabledTimeout = 0;
        return true;
    }


    private void SetTournamentsWin(int _Win)
    {
        // Outside a tournament these helpers do nothing.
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
        // Ends the game when a tournament can no longer continue, except during a bonus, and
        // returns false so callers stop.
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
        // Waits while reels spin, a bonus runs or won lines are listed; m_WonLinesIndex returns to
        // 0 after each pass, so any listed win keeps it waiting until later checks from TakeWin or
        // CheckPayLines.
        if(m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
        {
            return;
        }
        CheckTournamentsGame();
    }


    public override void ExitToLobby()
    {
        // Waits ExitTimeout so the close sound can play, shuts down ads if present, then loads the
        // scene.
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
        StartCoroutine(DelayAction(ExitTimeout, () => {
            if (m_AdsSystem != null)
            {
                m_AdsSystem.Shutdown();
            }
            // Records "Slot1" as the previous scene in UserManager before switching.
            UserManager.Instance.SetPreviorsScene("Slot1");
            SceneManager.LoadScene("FreeCredits");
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
            SceneManager.LoadScene("TournamentsMenu");
        }));
    }
}
