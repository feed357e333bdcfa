/*
 * Runs one slot machine scene: it deducts bets, spins the reels, scores paylines, wilds and
 * scatters, and then lets the player collect the win or gamble it. Start loads the saved normal or
 * tournament state and builds the paylines, both reel sets and the symbol grid. The reels then
 * report each landed symbol to OnSymbolFinished and each stop to OnSymbolStopped, and the last
 * stop runs CheckPayLines, which fills m_WinSum and m_WonLines. Update times each won line through
 * HideWonEffect, which then opens the bonus round, plays the next bonus spin, auto-spins, or waits
 * for Take or Risk. Most state changes are written out at once through SavePlayerStates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;

/// <summary>
/// Unity adds an AudioSource to the object if it has none, so the GetComponent call in Start finds
/// one.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineSlot13 : CSlotMachineBase
{
    /// <summary>
    /// World-space size of one grid cell, shared by CoordToPos and the label offsets; it is static,
    /// so every instance uses the same value.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.4f, 1.28f);
    /// <summary>
    /// Number of vertical label steps per cell height; with a cell height of 1.28 each step is 1.28
    /// / 5 = 0.256.
    /// </summary>
    public static int LabelOnSymbol = 5;

    public int DefaultCredits = 1000;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;
    /// <summary>
    /// RandMin, RandMax and ChanceGetScatterInBonusGame are replaced in Start by UserManager
    /// values, so these inspector values are only used until then. Random.Range(int, int) excludes
    /// its upper bound, so -5 and 5 give offsets from -5 to 4.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;
    /// <summary>
    /// A percentage checked once per reel during bonus spins: when Random.Range(0, 100) is at least
    /// this value, the reel's offset is moved off any scatter, so with 2 about 98 of 100 draws
    /// avoid a scatter.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;
    public float ReelDelayTime = 0.4f;
    public float ShowStopSpinButtonTimeOut = 1.6f;
    /// <summary>
    /// Number of free spins granted when a scatter win in the base game opens the bonus round in
    /// HideWonEffect.
    /// </summary>
    public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    public float AutoSpinTimeout = 0.5f;
    public float ExitTimeout = 1.0f;

    public ECheckPayLinesType CheckType = ECheckPayLinesType.LeftToRight;
    public int DefaultBetIndex = 0;
    public CReelSlot13[] BaseReel = null;
    public CReelSlot13[] BonusReel = null;
    public CPayLine PayLineBase = null;
    public CPayLineConfig PayLinesConfig = null;
    public CMenuInfo m_MenuInfo = null;
    public Image BaseUIPanelImage = null;
    public TextMeshProUGUI LinesText = null;
    public TextMeshProUGUI CreditsText = null;
    public TextMeshProUGUI BetText = null;
    public TextMeshProUGUI BetLineText = null;
    public TextMeshProUGUI WinText = null;
    public Button InfoButton = null;
    public Button AutoButton = null;
    public Button StopAutoButton = null;
    public Button RiskButton = null;
    public Button CloseRiskButton = null;
    public Button DecBetLineButton = null;
    public Button IncBetLineButton = null;
    public Button DecLinesButton = null;
    public Button IncLinesButton = null;
    public Button TakeButton = null;
    public Button SpinButton = null;
    public Button StopSpinButton = null;
    public Sprite TakeButtonEnabledSprite = null;
    public Sprite TakeButtonDisabledSprite = null;
    public Sprite RiskButtonEnabledSprite = null;
    public Sprite RiskButtonDisabledSprite = null;
    /// <summary>
    /// Bet per line outside tournaments, indexed by m_BetLineIndex; the bet buttons keep the index
    /// inside this array.
    /// </summary>
    public int[] BetLineConfig = { };
    public CBonusGameSlot13 m_BonusGame = null;
    public CRiskGameSlot13 m_RiskGame = null;
    public AudioClip ReelSpin = null;
    public AudioClip ReelSpinBonus = null;
    public AudioClip ReelStop = null;
    public AudioClip AutoStart = null;
    public AudioClip AutoStop = null;
    public AudioClip BackClose = null;
    public AudioClip Bet = null;
    public AudioClip InfoClose = null;
    public AudioClip InfoNext = null;
    public AudioClip Lines = null;
    public AudioClip TakeWon = null;
    public GameObject ButtonsAudio = null;
    public List<AudioClip> Scatters = null;
    public List<AudioClip> IconsWonShort = null;
    public List<AudioClip> IconsWonMiddle = null;
    public List<AudioClip> IconsWonLong = null;
    public AudioClip IconsWonScatter;
    public AudioClip IconsWonScatterLong;
    public AudioClip RiskWon = null;
    public AudioClip RiskLost = null;
    public AudioClip WaitingTakeWon = null;
    public GameObject BonusBackgroundGroup = null;
    public CAdsSystem m_AdsSystem = null;
    public GameObject DebugPanel = null;


    /// <summary>
    /// Points at either m_Reels_Base or m_Reels_Bonus, as chosen by SetCurrentReel; every spin,
    /// stop and continue loop goes through this reference.
    /// </summary>
    private CReelSlot13[] m_Reels = null;
    private CReelSlot13[] m_Reels_Base = null;
    private CReelSlot13[] m_Reels_Bonus = null;
    private CPayLine[] m_PayLines = null;
    /// <summary>
    /// Visible grid indexed [reel, row], filled by OnSymbolFinished as symbols land and read by the
    /// payline, scatter and wild checks.
    /// </summary>
    private CSymbolSlot13[,] m_Symbols = null;
    //Копия работающих символов, для запуска эффектов на них во время бонусной игры
    private CSymbolSlot13[,] WildCopyList;
    /// <summary>
    /// Wild copies that took part in a won line; DeleteRunningWildAnimSymbol destroys exactly these
    /// at the next spin, while copies not in a won line stay on the grid.
    /// </summary>
    private List<CSymbolSlot13WithPos> WildSymbolsRunAnim = null;
    /// <summary>
    /// Number of symbol movements still pending, summed from each reel's StartSpin result and
    /// decremented in OnSymbolStopped; zero means every reel has stopped, and UpdateBetLineControls
    /// locks the bet buttons while it is above zero.
    /// </summary>
    private int m_SpinedSymbolsCount = 0;

    //Возвращает работающий символ, если найден, иначе null
    private CSymbolSlot13 GetExistWildSymbol(int ReelIndex, int SymbolIndex)
    {
        // A non-null entry means a wild copy sits over that cell; the caller uses it to play the
        // won effect on the copy instead of on the symbol beneath.
        return WildCopyList[ReelIndex, SymbolIndex];
    }
    //Возвращает, найден ли работающий символ
    private bool IsExistWildSymbol(int ReelIndex, int SymbolIndex)
    {
        return WildCopyList[ReelIndex, SymbolIndex] != null;
    }

    //Очистка массива работающих(копии) символов с уничтожением или без уничтожения работающих символов
    public void ClearWildCopyList(bool DeleteObject)
    {
        // With false only the references are forgotten, which is how InitSymbols clears a new
        // array; with true the copy objects are destroyed as well.
        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                if (DeleteObject == true)
                    if (WildCopyList[i, j] != null)
                        DestroyObject(WildCopyList[i, j].gameObject);
                WildCopyList[i, j] = null;
            }
        }
    }
    //Создание копий работающих символов в массиве
    private void CreateWildCopy()
    {
        // Copies are made only during the bonus round, so wilds in the base game never stay on the
        // grid.
        if (m_IsBonusGameActive == false)
            return;

        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                // Cells that already hold a copy are skipped, so a wild that is already kept is
                // not duplicated again on later spins.
                if (m_Symbols[i, j] != null && WildCopyList[i, j] == null)
                {
                    CSymbolSlot13 TmpWildObj = m_Symbols[i, j].GetComponent<CSymbolSlot13>();
                    if (TmpWildObj.Type == ESymbolTypeSlot13.ST_WILD)
                    {
                        // The duplicate is parented to the machine and placed at the landed wild's
                        // world position, so it stays in place when the reel moves the original
                        // symbol on.
                        ObjInstance = Instantiate(m_Symbols[i, j].gameObject);
                        ObjInstance.transform.SetParent(this.gameObject.transform);
                        ObjInstance.transform.position = m_Symbols[i, j].gameObject.transform.position;
                        ObjInstance.GetComponent<SpriteRenderer>().sortingOrder = 1; //значение для отрисовки дублирующихся символов
                        WildCopyList[i, j] = ObjInstance.GetComponent<CSymbolSlot13>();
                        // ObjInstance is only a scratch field, cleared so that it keeps no
                        // reference after each copy.
                        ObjInstance = null;
                    }
                }
            }
        }
    }
    //Удаление запущенных дублирующихся символов
    public void DeleteRunningWildAnimSymbol()
    {
        // Only copies listed as animated are removed; the list is emptied but kept, so
        // AddToWildCopyList can refill it after the next result.
        if (WildSymbolsRunAnim != null)
        {
            foreach (CSymbolSlot13WithPos SymbolRunInfo in WildSymbolsRunAnim)
            {
                if (SymbolRunInfo != null)
                {
                    if (WildCopyList[SymbolRunInfo.ReelIndex, SymbolRunInfo.SymbolIndex] != null)
                        DestroyObject(WildCopyList[SymbolRunInfo.ReelIndex, SymbolRunInfo.SymbolIndex].gameObject);
                    WildCopyList[SymbolRunInfo.ReelIndex, SymbolRunInfo.SymbolIndex] = null;
                }
            }
            WildSymbolsRunAnim.Clear();
        }
    }
    //Устанавливает набор символов в WildType, для заранее созданных копий дублирующихся символов
    private void SetWildTypeInSymbols()
    {
        // Each cell under a copy has its landed symbol switched to wild, so the payline scan
        // counts the kept wild there whatever symbol actually landed. RestoreWildTypeInSymbols
        // reverses this at the next StartSpin, so the two calls must stay paired.
        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                if (WildCopyList[i, j] != null)
                {
                    m_Symbols[i, j].SetTypeWild();
                }
            }
        }
    }
    //Восстановление типов символов из WildType
    public void RestoreWildTypeInSymbols()
    {
        // Must run while WildCopyList still holds its entries; any cell whose copy is removed
        // first would keep its wild type into the next result.
        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                if (WildCopyList[i, j] != null)
                {
                    m_Symbols[i, j].RestoreFromTypeWild();
                }
            }
        }
    }
    //Добавляет в массив внесённых копий символов копию
    private void AddToWildCopyList(CSymbolSlot13 WildSymbol, int ReelIndex, int SymbolIndex)
    {
        // Outside the bonus round no copies exist, so nothing needs tracking for removal.
        if (m_IsBonusGameActive == false)
            return;

        bool IsAlreadyIn = false;

        // Entries are compared by reference, so a copy that sits on several won lines is recorded
        // once and destroyed once.
        foreach (CSymbolSlot13WithPos TmpWildSymbol in WildSymbolsRunAnim)
        {
            if (TmpWildSymbol.Symbol == WildSymbol)
                IsAlreadyIn = true;
        }

        if (IsAlreadyIn == false)
            WildSymbolsRunAnim.Add(new CSymbolSlot13WithPos(WildSymbol, ReelIndex, SymbolIndex));
    }
    //Во время бонусной игры за каждый скаттер добавляет бонусное вращение и запускает его анимацию
    private bool CheckScatterSymbol()
    {
        // Every scatter on the grid adds one bonus spin and starts its plus-one animation; with 4
        // spins left and 2 scatters showing, the count becomes 6. The true result lets
        // CheckPayLines add half a second before the next spin.
        if (m_IsBonusGameActive == false)
            return false;

        bool IsWasScatter = false;
        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                if (m_Symbols[i, j].Type == ESymbolTypeSlot13.ST_SCATTER)
                {
                    m_BonusSpinCount += 1;
                    m_BonusGame.SetSpinCountText(m_BonusSpinCount);
                    m_Symbols[i, j].RunAnimScatterPlusOne();
                    IsWasScatter = true;
                }
            }
        }

        return IsWasScatter;
    }

    /// <summary>
    /// Per reel, the number of visible rows that have landed this spin; StartSpin resets it and
    /// OnSymbolFinished treats the reel as settled when it equals SymbolsCount.
    /// </summary>
    private int[] m_SpinedReels = null;

    /// <summary>
    /// Per-row counters for how many labels have asked for a position, zeroed in InitPayLines and
    /// advanced by each call to the label offset methods.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets = null;
    private int[] m_RightLabelPositionYOffsets = null;
    
    /// <summary>
    /// Wins from the last CheckPayLines, shown one after another by ShowWonEffect and
    /// HideWonEffect.
    /// </summary>
    private List<CWonLineSlot13> m_WonLines = null;
    /// <summary>
    /// Run-length thresholds for win effects: runs of 2 or fewer get the short clip, 3 or 4 the
    /// middle clip, and 5 or more the long clip with the extra effect.
    /// </summary>
    private int ShortWonEffectIconCount = 2;
    private int ExtraWonEffectIconCount = 5;
    /// <summary>
    /// Debounce window in seconds for the control buttons, checked by IsButtonClickEnabled and
    /// refilled in Update.
    /// </summary>
    private float ButtonDisabledTime = 0.3f;
    /// <summary>
    /// Seconds per won line on every pass after the first; the first pass uses each line's own show
    /// time instead.
    /// </summary>
    private float WonEffectShowSecondTime = 1.0f;
    private float WonEffectTime = 2.0f;
    private float ExtraWonEffectTime = 4.0f;
    private float ScatterEffectTime = 6.0f;

    /// <summary>
    /// Position in m_WonLines of the line being shown; OnTournamentTimeFinushed treats index &gt;=
    /// count as all lines shown.
    /// </summary>
    private int m_WonLinesIndex = 0;
    private bool m_IsWonEffectEnabled = false;
    private bool m_IsWonEffectShowFirstTime = true;
    private float m_ButtonDisabledTimeout = 0.0f;
    private float m_WonEffectTime = 0.0f;
    private float m_EffectTimeout = 0.0f;
    private bool m_CanShowStopSpinButton = false;
    private float m_ShowStopSpinButtonTime = 0.0f;

    private bool m_IsAutoSpin = false;
    /// <summary>
    /// Set when a bonus round finishes and cleared by the next paid base spin; TryShowVideoAds
    /// shows at most one video per set.
    /// </summary>
    private bool m_WasBonusGamePlaing = false;

    private bool m_IsRiskGameActive = false;

    /// <summary>
    /// ObscuredInt and ObscuredBool come from the anti-cheat library and keep these values encoded
    /// in memory; m_BonusIconType holds an enum value as int, with -1 as the load default when none
    /// is saved.
    /// </summary>
    private ObscuredInt m_Credits = 0;
    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;
    private ObscuredInt m_WinSum = 0;
    private ObscuredBool m_IsBonusGameActive = false;
    private ObscuredInt m_BonusIconType = -1;
    private ObscuredInt m_BonusSpinCount = 0;

    /// <summary>
    /// Scatters landed so far in the current spin, counted in OnSymbolFinished to decide the stop
    /// sound and the extended spin.
    /// </summary>
    private int m_ScatterCount = 0;
    /// <summary>
    /// Allows the scatter extension of the remaining reels only once per spin; StopSpin also clears
    /// it, so a manual stop is never extended.
    /// </summary>
    private bool m_CanContinueSpin = true;

    /// <summary>
    /// Length of one blink cycle of the Take and Risk buttons; PlayWaitingEffect splits it into
    /// four sprite changes.
    /// </summary>
    private float PlayWaitingEffectTime = 2.0f;
    private bool m_IsWaitingEnabled = false;
    /// <summary>
    /// Handle of the coroutine that repeats the blink cycle, kept so PlayWaitingTakeWon can stop it
    /// before starting a new one.
    /// </summary>
    private Coroutine m_WaitingCoroutine;

    /// <summary>
    /// Fixed to grayscale here; SetDarkColor and SetGreyscaleIconMode only darken symbols while it
    /// has this value.
    /// </summary>
    EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    //* TOURNAMENT
    public ObscuredBool m_IsTournamentActive = false;
    /// <summary>
    /// Per-line bet used in tournaments instead of BetLineConfig; LoadPlayerStates takes it from
    /// the current tournament.
    /// </summary>
    private int m_TournamentBet = 10;
    //* TOURNAMENT

    ///Audio
    private AudioSource m_Audio = null;
    /// <summary>
    /// Source of the bonus round background music, paused while won effects play in the bonus round
    /// and resumed afterwards.
    /// </summary>
    private AudioSource m_BonusBackAudio = null;
    [HideInInspector]
    public AudioSource m_ButtonsAudio = null;

    /// <summary>
    /// Receives spins, wins, score and the end check while a tournament is active.
    /// </summary>
    public CTournamentGame m_TournamentGame = null;

    /// <summary>
    /// Scratch reference used only while CreateWildCopy builds a copy.
    /// </summary>
    private GameObject ObjInstance = null;
    
    /// <summary>
    /// Setup order matters: the audio sources and UserManager settings are read first, the crypto
    /// key is set before LoadPlayerStates reads ObscuredPrefs, and Init runs last on the loaded
    /// state.
    /// </summary>
    void Start()
    {
        if (m_AdsSystem != null)
            m_AdsSystem.ShowBanners();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Vsync is turned off and the frame rate capped at 10 during setup; Init raises it to
        // vsync 1 and 40 frames per second when it finishes.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;

        // The cameras are found by object name and all four get the same aspect, so each must
        // exist under exactly these names or Start throws.
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        // Spin randomness and the bonus scatter chance come from UserManager and replace the
        // inspector values before any reel is moved.
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // Must be set before LoadPlayerStates, since the saved credits, bet and bonus values are
        // read through ObscuredPrefs.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;

        LoadPlayerStates();

        Init();
    }

    private void Init()
    {
        // Paylines come first because SetBaseGameControlsVisible and UpdateBetLineControls below
        // index m_PayLines; InitReels already picks the reel set from the loaded bonus flag.
        InitPayLines();
        InitReels();
        InitSymbols();

        m_BonusGame.Init(this);
        m_RiskGame.Init(this);

        //Tournament
        m_TournamentGame.Init(this);
        //Tournament

        m_MenuInfo.Init(this);

        // In a tournament the base bet, line and credit controls are hidden and the tournament UI
        // takes over.
        SetBaseGameControlsVisible(!m_IsTournamentActive);

        // Resumes a saved bonus round: with spins left the bonus UI is reloaded and a spin starts
        // at once; with zero left the flag is cleared and the base reels are shown again.
        if (m_IsBonusGameActive == true)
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

        //Tournament
        if (m_IsTournamentActive == true)
            m_TournamentGame.StartGame();
        //Tournament

        if (m_IsBonusGameActive == false && m_WinSum > 0)
        {
            m_Credits += m_WinSum;
            AddTournamentsScore(m_WinSum);
            m_WinSum = 0;
        }            

        WinText.text = m_WinSum.ToString();
        CreditsText.text = m_Credits.ToString();
        // Displayed total bet is the per-line bet times the active lines, for example 5 × 10 = 50.
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        BetLineText.text = GetBet().ToString();

        UpdateBetLineControls();
        // StartSpin may already have run above when a bonus round was resumed, which is why
        // HideAllWonEffects and DeleteRunningWildAnimSymbol accept these lists still being null.
        m_WonLines = new List<CWonLineSlot13>();
        WildSymbolsRunAnim = new List<CSymbolSlot13WithPos>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;

        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    void Update()
    {
        // The debounce timer counts up only to ButtonDisabledTime, and IsButtonClickEnabled sets
        // it back to zero on each accepted click.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
            m_ButtonDisabledTimeout += Time.deltaTime;
        if (m_CanShowStopSpinButton == true)
        {
            m_ShowStopSpinButtonTime += Time.deltaTime;
            // With the default of 1.6 the stop button appears 1.6 s after a manual base spin
            // starts, unless StopSpin or OnSymbolStopped has cleared the request first.
            if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
            {
                StopSpinButton.gameObject.SetActive(true);
                m_ShowStopSpinButtonTime = 0.0f;
                m_CanShowStopSpinButton = false;
            }
        }

        if (m_IsWonEffectEnabled == false)
            return;
        m_WonEffectTime += Time.deltaTime;
        // Once the current line has been shown for m_EffectTimeout seconds, HideWonEffect moves to
        // the next line or ends the pass.
        if (m_WonEffectTime > m_EffectTimeout)
            HideWonEffect();
    }

    public void StartSpin()
    {
        // Wild types are restored before the animated copies are deleted, because the restore only
        // visits cells that still have a copy.
        RestoreWildTypeInSymbols();
        DeleteRunningWildAnimSymbol();

        m_ScatterCount = 0;
        m_CanContinueSpin = true;
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // A bonus spin uses up one free spin, a tournament spin is counted by the tournament, and
        // a base spin costs bet times lines, for example 10 lines at 5 take 50 credits. No balance
        // is checked here; CheckCredits after each result lowers the bet and lines to what credits
        // plus win can pay.
        if (m_IsBonusGameActive == true)
        {
            m_BonusSpinCount--;
            m_BonusGame.SetSpinCountText(m_BonusSpinCount);
        }
        else if (m_IsTournamentActive == true)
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

        // Only a manual base spin arms the delayed stop button and shows Auto; auto spins and
        // bonus spins play without them.
        if (m_IsAutoSpin == false && m_IsBonusGameActive == false)
        {            
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0.0f;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;
        int ReelsMaxIndex = m_Reels.Length;
        // i is the start order and delays each reel by ReelDelayTime × i; for RightToLeft,
        // CheckIndex reverses it so the first reel scored is the first to stop. In the bonus
        // round, with the chance at 2, about 98 of 100 reels get an offset that avoids a scatter.
        for (int i = 0; i < ReelsMaxIndex; ++i)
        {
            int CheckIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : ReelsMaxIndex - 1 - i;
            int SpinOffset = UnityEngine.Random.Range(RandMin, RandMax);
            if (m_IsBonusGameActive == true && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
                SpinOffset = m_Reels[CheckIndex].GetSpinOffsetWithoutScatter(SpinOffset);
            m_SpinedSymbolsCount += m_Reels[CheckIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, SpinOffset);
            m_SpinedReels[i] = 0;
        }

        UpdateBetLineControls();
        // Saves the deducted credits or reduced bonus spin count before any result exists.
        SavePlayerStates();

        // Bonus spins start without the reel spin sound.
        if (m_IsBonusGameActive == false)
            m_Audio.PlayOneShot(ReelSpin);
    }

    public void StopSpin()
    {
        // Cuts the spin sound, blocks the scatter extension for this spin and asks every reel to
        // stop; the result still arrives through OnSymbolStopped.
        m_Audio.Stop();
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;
        foreach (CReelSlot13 Reel in m_Reels)
            Reel.StopSpin();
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
        // In a tournament the fixed tournament bet is returned whatever the index, so the bet
        // controls have no effect on the amount.
        return GetBetByIndex(m_BetLineIndex);
    }
    public int GetBetByIndex(int BetIndex)
    {
        if (m_IsTournamentActive == false)
            return BetLineConfig[BetIndex];
        else
            return m_TournamentBet;
    }
    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }
    public void SetBonusIconType(ESymbolTypeSlot13 _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }
    public ESymbolTypeSlot13 GetBonusIconType()
    {
        // Converts the stored int back to the enum; the -1 default is returned as whatever enum
        // value -1 maps to.
        return (ESymbolTypeSlot13)(int)m_BonusIconType;
    }
    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    /// <summary>
    /// Initialize reels state, input variables
    /// </summary>
    private void InitReels()
    {
        // Both reel sets get the same indices 0 to ReelsCount - 1 and a random start offset, and
        // SetCurrentReel then shows only the set that matches the loaded bonus flag.
        m_Reels_Base = new CReelSlot13[ReelsCount];
        m_Reels_Bonus = new CReelSlot13[ReelsCount];
        m_SpinedReels = new int[ReelsCount];

        for (int i = 0; i < ReelsCount; ++i)
        {
            CReelSlot13 Reel = BaseReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(this.transform);
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels_Base[i] = Reel;
        }
        for (int i = 0; i < ReelsCount; ++i)
        {
            CReelSlot13 Reel = BonusReel[i];
            Reel.Init(this, i);
            Reel.GetComponent<Transform>().SetParent(this.transform);
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels_Bonus[i] = Reel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }

    public void SetCurrentReel(bool IsBonusGameActive)
    {
        // Switches m_Reels to the chosen set and hides the other set's symbols, so spins, stops
        // and scoring all use the visible set.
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

    private void SetVisibleStatusReel(CReelSlot13[] ReelList, bool IsVisible)
    {
        // Visibility is set on each symbol's GameObject, while the reel objects themselves stay
        // active.
        foreach (CReelSlot13 Reel in ReelList)
        {
            foreach (CSymbolSlot13 Symbol in Reel.m_Symbols)
                Symbol.gameObject.SetActive(IsVisible);
        }
    }

    /// <summary>
    /// Initialize all paylines on scene
    /// </summary>
    private void InitPayLines()
    {
        // The per-row label counters start at zero before any payline is created.
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];
        for (int i = 0; i < SymbolsCount; ++i)
        {
            m_LeftLabelPositionYOffsets[i] = 0;
            m_RightLabelPositionYOffsets[i] = 0;
        }

        int LinesCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[LinesCount];
        for (int i = 0; i < LinesCount; ++i)
        {
            CPayLine Line = Instantiate(PayLineBase);
            // One payline object per configured line, with its index, total line count, colour and
            // cells, and the scatter flag set to false.
            Line.Init(this, i, LinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
            Line.GetComponent<Transform>().SetParent(this.transform);
            m_PayLines[i] = Line;
        }
    }

    CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        // A new scatter line is built for each scatter win from the cells of all scatters on the
        // grid; it gets index 0, count 0 and the scatter flag set to true.
        CPayLine Line = Instantiate(PayLineBase);
        Line.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
        Line.GetComponent<Transform>().SetParent(this.transform);
        return Line;
    }

    //Initialize symbols on scene
    private void InitSymbols()
    {
        // Both grids are [ReelsCount, SymbolsCount]; passing false only nulls the new copy grid,
        // since it has no objects yet.
        m_Symbols = new CSymbolSlot13[ReelsCount, SymbolsCount];
        WildCopyList = new CSymbolSlot13[ReelsCount, SymbolsCount]; // подготавливаем список запущенных символов
        ClearWildCopyList(false);
    }

    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolSlot13 _Symbol)
    {
        // Only indices of visible rows are recorded; symbols landing outside that range are
        // ignored.
        if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
        {
            m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
            m_SpinedReels[_ReelIndex] += 1;
            if (_Symbol.GetSymbolType() == ESymbolTypeSlot13.ST_SCATTER)
                ++m_ScatterCount;
            int ReelsMaxIndex = m_Reels.Length;
            // When all rows of this reel have landed, the reel is treated as settled and its sound
            // and the scatter extension are chosen.
            if (m_SpinedReels[_ReelIndex] == SymbolsCount)
            {
                ///Определяем, есть ли видимый на барабане статический скаттер
                bool IsReelHaveScatter = false;
                for (int i = 0; i < SymbolsCount; ++i)
                {
                    if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeSlot13.ST_SCATTER)
                    {
                        IsReelHaveScatter = true;
                        break;
                    }
                }
                ///Если на барабане есть скаттер и с оставшимися барабанами их может набраться 3 или более
                bool IsBonusChance = IsReelHaveScatter == true && !(m_ScatterCount + ReelsMaxIndex - _ReelIndex - 1 < 3);
                AudioClip Clip = IsBonusChance == true ? Scatters[m_ScatterCount - 1] : ReelStop;
                m_Audio.PlayOneShot(Clip);
                // Base game only, not after a manual stop, with at least 2 scatters and a reel
                // still to stop. The bonus spin sound replaces the current clip when it ends, and
                // each later reel keeps spinning at ScatterSpinSpeed for 1.5, 2.25, 3.0 s and so
                // on. Clearing m_CanContinueSpin keeps this to once per spin.
                if (IsBonusGameActive() == false && m_CanContinueSpin == true && m_ScatterCount >= 2 && _ReelIndex < ReelsMaxIndex - 1)
                {                    
                    StartCoroutine(DelayAction(Clip.length, delegate
                    {
                        m_Audio.Stop();
                        m_Audio.PlayOneShot(ReelSpinBonus);
                    }));

                    ///Продолжаем крутить все следующие не остановившиеся барабаны скоростными до последнего
                    float TimeOffset = ScatterSpinTime;
                    for (int i = _ReelIndex; i < ReelsMaxIndex - 1; ++i)
                    {
                        m_Reels[i + 1].СontinueSpin(TimeOffset, ScatterSpinSpeed);
                        TimeOffset += ScatterSpinTime / 2.0f;
                    }
                    m_CanContinueSpin = false;
                }
            }
        }
    }
    
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolSlot13 _Symbol)
    {
        // Counts down the movements summed in StartSpin; only the last one goes past this point.
        m_SpinedSymbolsCount -= 1;
        if (m_SpinedSymbolsCount > 0)
            return;
        m_Audio.Stop();

        // Scoring waits for the length of the stop clip so that it plays out before any win sound.
        StartCoroutine(DelayAction(ReelStop.length, delegate
        {
            CheckPayLines();            
            StopSpinButton.gameObject.SetActive(false);
            m_CanShowStopSpinButton = false;
        }));
    }

    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        // The incoming flag says whether the bonus round was already running; the new flag is
        // cleared only when the round is finished.
        bool LastIsBonusGameActive = _IsBonusGameActive;

        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        // Auto spin ends whenever the bonus panel closes.
        m_IsAutoSpin = false;

        // A finished round marks a video ad as due, clears the bonus icon and starts the Take and
        // Risk blinking for the bonus total; otherwise the next bonus spin starts.
        if (_IsBonusGameFinished == true)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeSlot13.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else
        {
            if (LastIsBonusGameActive == true)
            {
                // CheckBonusGameIcon saves state and returns 0.0, so the next spin is delayed by
                // zero seconds.
                float DeltaTime = CheckBonusGameIcon();
                StartCoroutine(DelayAction(DeltaTime, delegate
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

    public void OnRiskGameCardSelected()
    {
        // Both buttons stay locked while a card is being turned, until OnRiskGameFinished sets
        // them again.
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }
    public void OnRiskGameFinished(ERiskResult _Result)
    {
        RiskButton.interactable = true;
        // On a loss the win becomes 0 and only the close button is left. On a dead heat the win
        // stays and is not saved again. On a win it doubles, for example 40 becomes 80, and is
        // saved and sent to the tournament.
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
            m_WinSum = m_WinSum * 2;
            WinText.text = m_WinSum.ToString();
            SetTournamentsWin(m_WinSum);
            SavePlayerStates();
            m_Audio.PlayOneShot(RiskWon);
        }
    }
    public void OnRiskGameHided()
    {
        // After the risk panel hides, the bet and lines are fitted to the credits and the
        // tournament end is checked.
        CheckCredits();
        CheckTournamentsGame();
    }

    ///Actions
    public override void ExitToLobby()
    {
        // The exit waits ExitTimeout seconds so the close sound can play, and banners are shut
        // down before the new scene loads.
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
            // Records "Slot1" as the scene to return to before the free credits scene loads.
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

    public void IncActivePayLines()
    {
        // Range checks, debounce, saving and the button states are handled in
        // SetActivePayLinesCount.
        SetActivePayLinesCount(m_ActivePayLinesCount + 1);
    }

    public void DecActivePayLines()
    {
        SetActivePayLinesCount(m_ActivePayLinesCount - 1);
    }

    public void IncBetLine()
    {
        // Range checks against BetLineConfig are handled in SetBetLineIndex.
        SetBetLineIndex(m_BetLineIndex + 1);
    }
    public void DecBetLine()
    {
        SetBetLineIndex(m_BetLineIndex - 1);
    }

    public void OnCheatBonusButtonClick()
    {
        // Debug action: sets 13 bonus spins and opens the bonus panel, passing the flag as it was
        // before it is set to true.
        m_BonusSpinCount = 13;
        m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
        //Tournament
        if (m_IsTournamentActive == true && m_IsBonusGameActive == false)
            m_TournamentGame.SetUIVisible(false, true);
        //Tournament
        m_IsBonusGameActive = true;
    }

    public void OnCheatSwitchEffectButtonClick()
    {
        // Toggles the debug panel.
        DebugPanel.SetActive(!DebugPanel.activeSelf);
    }

    public void OnInfoButtonClick()
    {
        if (IsButtonClickEnabled() == false)
            return;
        // Won effects stop before the info menu opens, and the pay table is updated to the current
        // bet and lines.
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_MenuInfo.ShowInfoMenu();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(InfoClose);
    }

    public void OnAutoButtonClick()
    {
        if (IsButtonClickEnabled() == false)
            return;
        // Only switches the mode; the auto loop continues from CheckPayLines or HideWonEffect,
        // which start the next spin after AutoSpinTimeout.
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
        if (IsButtonClickEnabled() == false)
            return;
        m_IsAutoSpin = false;
        
        // If win effects are still playing, the player gets Take, Risk and Spin back; otherwise
        // only the Auto button returns.
        if (m_IsWonEffectEnabled == true)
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
        if (IsButtonClickEnabled() == false)
            return;
        // An open risk game is closed first; that already calls TryShowVideoAds, which clears its
        // flag, so the call below shows no second video.
        if (m_IsRiskGameActive == true)
            OnCloseRiskButtonClick();
        StopWaitingEfect();
        
        TakeButton.gameObject.SetActive(false);
        RiskButton.gameObject.SetActive(false);
        TakeWin();
        TryShowVideoAds();
    }
    public void OnRiskButtonClick()
    {
        // Won effects and blinking stop before the risk panel opens; this handler does not use the
        // debounce.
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
        // Hides the risk panel and resets the Take and Risk buttons to hidden but interactable,
        // ready for the next win.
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
    private void TakeWin()
    {
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        // The win is always added, but sound, display, tournament score and saving only follow
        // when both the win and the credits are above zero.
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
        // Runs after every collection so the next bet fits the new balance, and in a tournament
        // ends the game when it cannot go on.
        CheckCredits();
        CheckTournamentsGame();
    }

    private bool CheckCredits()
    {
        // In a tournament credits are not checked, since the tournament has its own end rule.
        if (m_IsTournamentActive == true)
            return true;

        bool IsCanContinue = false;
        // Credits plus the pending win set the limit. The bet index is lowered until bet × lines
        // fits, stopping at 0 anyway; then lines are lowered until it fits. With bets {1, 2, 5,
        // 10}, index 3, 10 lines and 30 credits, the index drops to 1 (2 × 10 = 20) and lines stay
        // 10.
        int MaxPay = m_Credits + m_WinSum;
        for (int i = m_BetLineIndex; i >= 0; --i)
        {
            if (GetBetByIndex(i) * m_ActivePayLinesCount <= MaxPay || i == 0)
            {
                m_BetLineIndex = i;
                break;
            }
        }
        for (int i = m_ActivePayLinesCount; i >= 1; --i)
        {
            if (GetBet() * i <= MaxPay)
            {
                m_ActivePayLinesCount = i;
                IsCanContinue = true;
                break;
            }
        }
        UpdateBetLineControls();
        // If even one line at the lowest bet exceeds the limit, the game ends; with a lowest bet
        // of 10 and 5 credits, no line count fits.
        if (IsCanContinue == false)
        {
            GameOver();
            return false;
        }            
        return true;
    }

    public void GameOver()
    {
        // Locks every control; the base game shows the game over menu, while the tournament
        // reports its final score.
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

        if (m_IsTournamentActive == false)
            m_MenuInfo.ShowGameOverMenu();
        else
        {
            m_TournamentGame.GameOver();
            m_MenuInfo.ShowTournamentOverMenu(m_TournamentGame.GetScore());
        }
    }
    /// <summary>
    /// Sets active PayLines count, updates controls, checks input variables
    /// </summary>
    /// <param name="_Count">Active PayLines count</param>
    private void SetActivePayLinesCount(int _Count)
    {
        if (IsButtonClickEnabled() == false)
            return;
        // Accepts 1 to m_PayLines.Length; the old lines are hidden before the new count is shown,
        // so lowering the count leaves no stale lines. The Inc button is already disabled when the
        // next line is not affordable.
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
    /// Sets current bet line index, updates controls, checks input variables
    /// </summary>
    /// <param name="_Index">Bet line</param>
    private void SetBetLineIndex(int _Index)
    {
        if (IsButtonClickEnabled() == false)
            return;
        // Accepts any index inside BetLineConfig; affordability is enforced by the Inc button
        // state from UpdateBetLineControls.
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

        // Increases are allowed only when the next step fits the credits alone, without the
        // pending win: with 100 credits, a bet of 5 and 19 lines, a 20th line costs 100 and is
        // allowed.
        bool IsMorePayLinesCountEnabled = m_ActivePayLinesCount < m_PayLines.Length && GetBet() * (m_ActivePayLinesCount + 1) <= m_Credits;
        bool IsMoreBetAmountEnabled = m_BetLineIndex < BetLineConfig.Length - 1 && GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount <= m_Credits;

        // Bet and line buttons work only when the machine is idle: no auto, bonus, won effects,
        // risk game or moving reels, and no uncollected win.
        bool IsButtonsVisible = m_IsAutoSpin == false && m_IsBonusGameActive == false && m_IsWonEffectEnabled == false && m_IsRiskGameActive == false && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

        IncLinesButton.interactable = IsButtonsVisible && IsMorePayLinesCountEnabled;
        IncBetLineButton.interactable = IsButtonsVisible && IsMoreBetAmountEnabled;
        DecLinesButton.interactable = IsButtonsVisible && m_ActivePayLinesCount > 1;
        DecBetLineButton.interactable = IsButtonsVisible && m_BetLineIndex > 0;

        // Lines beyond the active count are hidden each time the controls refresh.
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
        // Hiding the controls also hides every payline; showing them again does not redraw the
        // lines.
        if (_IsVisible == false)
        {
            for (int i = 0; i < m_PayLines.Length; i++)
                 m_PayLines[i].HideLine();
        }
    }

    private void TryUpdateMenuInfo()
    {
        // The pay table is refreshed only while the info menu is active.
        if (m_MenuInfo.isActiveAndEnabled == false)
            return;
        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    /// <summary>
    /// Convert array pos to screen pos
    /// </summary>
    /// <param name="_Coord">Array pos</param>
    /// <returns>Screen pos</returns>
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        // Centres the grid on the origin using integer halves: with 5 reels and 3 rows, cell (2,
        // 1) maps to (0, 0) and cell (0, 0) to (-2.8, -1.28).
        Vector2 Out = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return Out;
    }

    /// <summary>
    /// Get left number label position Y offset on specified symbol index
    /// </summary>
    /// <param name="_SymbolIndex">Specified symbol index</param>
    /// <returns>Offset</returns>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        // Successive labels on the same row alternate around the centre: call counts 0, 1, 2, 3, 4
        // become 0, -2, 2, -4, 4, and the integer halves 0, -1, 1, -2, 2 give steps of 0.256 at
        // the default size.
        float Offset = CellSize.y / LabelOnSymbol;
        int OffsetCount = m_LeftLabelPositionYOffsets[_SymbolIndex];
        ++m_LeftLabelPositionYOffsets[_SymbolIndex];
        if (OffsetCount % 2 != 0)
            OffsetCount = -OffsetCount - 1;
        return OffsetCount / 2 * Offset;
    }
    /// <summary>
    /// Get right number label position Y offset on specified symbol index
    /// </summary>
    /// <param name="_SymbolIndex">Specified symbol index</param>
    /// <returns>Offset</returns>
    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        // Same alternating sequence as the left side, counted separately so the left and right
        // labels of one row do not shift each other.
        float Offset = CellSize.y / LabelOnSymbol;
        int OffsetCount = m_RightLabelPositionYOffsets[_SymbolIndex];
        ++m_RightLabelPositionYOffsets[_SymbolIndex];
        if (OffsetCount % 2 != 0)
            OffsetCount = OffsetCount * -1 - 1;
        return OffsetCount / 2 * Offset;
    }
    
    private void CheckPayLines()
    {
        //Создаем копии дублирующихся символов, устанавливаем им тип WILD и проверяем скаттеры (во время бонусной игры)
        CreateWildCopy();
        // CreateWildCopy has just kept the new wilds, so cells under copies count as wild here,
        // and CheckScatterSymbol has added bonus spins before any line is scored.
        SetWildTypeInSymbols();
        bool IsScatterRun = CheckScatterSymbol();

        // BonusFactor and StakeFactor stay at 1 in the code shown, so they do not change the sums.
        int BonusFactor = 1;
        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();
        for (int i = 0; i < m_ActivePayLinesCount; ++i)
        {
            List<int> SymbolsIndexesList = new List<int>();
            List<CSymbolSlot13> SymbolsList = new List<CSymbolSlot13>();
            List<CSymbolSlot13WithPos> SymbolListForAnimWild = new List<CSymbolSlot13WithPos>();
            List<int> WildSymbolsIndexesList = new List<int>();
            List<CSymbolSlot13> WildSymbolsList = new List<CSymbolSlot13>();
            Vector2[] LineCells = PayLinesConfig.GetLineCells(i);

            // The run starts at the first cell in check direction: index 0 for LeftToRight, the
            // last cell otherwise.
            int Index = CheckType == ECheckPayLinesType.LeftToRight ? 0 : LineCells.Length - 1;

            bool IsWildSympolExist = false;

            CSymbolSlot13 SuitableSymbol = m_Symbols[(int)LineCells[Index].x, (int)LineCells[Index].y];

            ESymbolTypeSlot13 SuitableType = SuitableSymbol.GetSymbolType();
            // While the run holds only wilds, the expected type is INVALID, which lets any symbol
            // join; the first non-wild sets the type and the symbol whose pay table is used.
            ESymbolTypeSlot13 SuitableTypeCheck = (SuitableType == ESymbolTypeSlot13.ST_WILD ? ESymbolTypeSlot13.ST_INVALID : SuitableType);

            SymbolsIndexesList.Add(Index);
            SymbolsList.Add(SuitableSymbol);
            SymbolListForAnimWild.Add(new CSymbolSlot13WithPos(SuitableSymbol, (int)LineCells[Index].x, (int)LineCells[Index].y));

            if (SuitableType == ESymbolTypeSlot13.ST_WILD)
            {
                WildSymbolsIndexesList.Add(Index);
                WildSymbolsList.Add(SuitableSymbol);
                IsWildSympolExist = true;
            }

            // The run ends at any scatter, including one in the first cell, or at a symbol of a
            // different type that is not wild. For W, A, W, A, B the run is W, A, W, A with type
            // A, and the leading wild run is only the first W.
            for (int j = 1; j < LineCells.Length; ++j)
            {
                int NextIndex = CheckType == ECheckPayLinesType.LeftToRight ? j : Index - j;
                CSymbolSlot13 NextSymbol = m_Symbols[(int)LineCells[NextIndex].x, (int)LineCells[NextIndex].y];
                ESymbolTypeSlot13 NextType = NextSymbol.GetSymbolType();
                if (NextType == ESymbolTypeSlot13.ST_SCATTER || SuitableTypeCheck == ESymbolTypeSlot13.ST_SCATTER)
                    break;
                if (SuitableTypeCheck != ESymbolTypeSlot13.ST_INVALID && NextType != SuitableTypeCheck && NextType != ESymbolTypeSlot13.ST_WILD)
                    break;
                if (NextType != ESymbolTypeSlot13.ST_WILD)
                {
                    SuitableTypeCheck = NextType;
                    SuitableSymbol = NextSymbol;
                }
                else
                {
                    IsWildSympolExist = true;
                }
                SymbolsIndexesList.Add(NextIndex);
                SymbolsList.Add(NextSymbol);
                SymbolListForAnimWild.Add(new CSymbolSlot13WithPos(NextSymbol, (int)LineCells[NextIndex].x, (int)LineCells[NextIndex].y));
                // Wilds count as a wild run only while they are contiguous from the start: the
                // count equals j only while every earlier cell was wild.
                if (SuitableType == ESymbolTypeSlot13.ST_WILD && NextType == ESymbolTypeSlot13.ST_WILD && WildSymbolsIndexesList.Count == j)
                {
                    WildSymbolsIndexesList.Add(NextIndex);
                    WildSymbolsList.Add(NextSymbol);
                }
                SuitableType = NextType;
            }
            // Inside this block SymbolsCount is the run length; after the loop the name again
            // means the row count.
            int SymbolsCount = SymbolsIndexesList.Count;
            int SymbolMinSize = SuitableSymbol.GetMinSize();
            int WildSymbolsCount = WildSymbolsIndexesList.Count;
            // With no leading wilds the minimum stays at the reel count, so a wild run of 0 never
            // qualifies.
            int WildSymbolMinSize = GetReelsCount();
            if (WildSymbolsCount != 0)
                WildSymbolMinSize = WildSymbolsList[0].GetMinSize();
            // A line is skipped only when neither run reaches its symbol's minimum; with a minimum
            // of 3, a run of 2 and no leading wilds pays nothing.
            if (SymbolsCount < SymbolMinSize && WildSymbolsCount < WildSymbolMinSize)
                continue;
            int StakeFactor = 1;
            // Line win is the symbol cost for the run length times the per-line bet, for example
            // cost 20 at bet 5 gives 100.
            int WinSum = SuitableSymbol.GetCost(SymbolsCount) * GetBet() * StakeFactor * BonusFactor;
            int WildWinSum = 0;
            if (WildSymbolsCount != 0)
            {
                WildWinSum = WildSymbolsList[0].GetCost(WildSymbolsCount) * GetBet() * BonusFactor;
            }

            // The larger of the symbol run and the leading wild run is paid. An all-wild line
            // gives two equal sums and takes the wild branch, so the type used as a clip index in
            // this branch is a real symbol type.
            if (WinSum > WildWinSum)
            {
                float TimeOut = WonEffectTime;
                EWonType WonType = EWonType.WT_BASE;
                // Clip lists are indexed by the symbol type's enum value; runs of 3 or 4 use the
                // middle clip, and 5 or more the long clip with a 4 s extra effect.
                AudioClip WonClip = IconsWonShort[(int)SuitableTypeCheck];
                if (SymbolsCount > ShortWonEffectIconCount && SymbolsCount < ExtraWonEffectIconCount)
                {
                    TimeOut = WonEffectTime;
                    WonType = EWonType.WT_BASE;
                    WonClip = IconsWonMiddle[(int)SuitableTypeCheck];
                }
                else if (SymbolsCount >= ExtraWonEffectIconCount)
                {
                    TimeOut = ExtraWonEffectTime;
                    WonType = EWonType.WT_EXTRA;
                    WonClip = IconsWonLong[(int)SuitableTypeCheck];
                }
                // Acts only before the first won line is recorded, and only in the bonus round.
                SetGreyscaleIconMode();
                // Where a wild copy covers a cell, the copy plays the effect and is recorded for
                // removal at the next spin; otherwise the landed symbol plays it.
                foreach (CSymbolSlot13WithPos WildSymbol in SymbolListForAnimWild)
                {
                    CSymbolSlot13 ExistSymbol = GetExistWildSymbol(WildSymbol.ReelIndex, WildSymbol.SymbolIndex);
                    if (ExistSymbol != null)
                    {
                        ExistSymbol.ShowWonEffect(WonType);
                        //Добавляем обнаруженные неймд символы в массив(список) для последующего запуска анимаций
                        AddToWildCopyList(ExistSymbol, WildSymbol.ReelIndex, WildSymbol.SymbolIndex);
                    }
                    else
                    {
                        WildSymbol.Symbol.ShowWonEffect(WonType);  
                    }                   
                }
                m_WonLines.Add(new CWonLineSlot13(WinSum, m_PayLines[i], SymbolsIndexesList, SymbolsList, TimeOut, WonType, m_Audio, WonClip));
                m_WinSum += WinSum;
            }
            else
            {
                SetGreyscaleIconMode();
                // Wild-run wins use one fixed entry of each clip list instead of one chosen by
                // symbol type, with the same 2, 3 to 4, and 5 or more thresholds applied to the
                // wild run length.
                AudioClip AudioWonClip = IconsWonShort[11];
                if (WildSymbolsCount > ShortWonEffectIconCount && WildSymbolsCount < ExtraWonEffectIconCount)
                {                    
                    AudioWonClip = IconsWonMiddle[11];
                }
                else if (WildSymbolsCount >= ExtraWonEffectIconCount)
                {                    
                    AudioWonClip = IconsWonLong[11];
                }

                
                                              
                // The effect is shown on every symbol of the line's run, while the recorded won
                // line holds only the wild cells.
                foreach (CSymbolSlot13WithPos WildSymbol in SymbolListForAnimWild)
                {
                    CSymbolSlot13 ExistSymbol = GetExistWildSymbol(WildSymbol.ReelIndex, WildSymbol.SymbolIndex);
                    if (ExistSymbol != null)
                    {
                        ExistSymbol.ShowWonEffect(EWonType.WT_BASE);
                        AddToWildCopyList(ExistSymbol, WildSymbol.ReelIndex, WildSymbol.SymbolIndex);
                    }
                    else
                    {
                        WildSymbol.Symbol.ShowWonEffect(EWonType.WT_BASE);
                    }                    
                }
                m_WonLines.Add(new CWonLineSlot13(WildWinSum, m_PayLines[i], WildSymbolsIndexesList, WildSymbolsList, WonEffectTime, EWonType.WT_BASE, m_Audio, AudioWonClip));
                m_WinSum += WildWinSum;
            }
        }
        // Scatters count anywhere on the grid, and their won-line indices are simply 0 to n - 1.
        List<Vector2> ScatterList = new List<Vector2>();
        List<int> ScatterIndex = new List<int>();
        List<CSymbolSlot13> ScatterSymbolsList = new List<CSymbolSlot13>();
        int ScatterSymbolsCount = 0;
        for (int i = 0; i < ReelsCount; ++i)
        {
            for (int j = 0; j < SymbolsCount; ++j)
            {
                CSymbolSlot13 Symbol = m_Symbols[i, j];
                if (Symbol.GetSymbolType() == ESymbolTypeSlot13.ST_SCATTER)
                {
                    ScatterList.Add(new Vector2(i, j));
                    ScatterSymbolsList.Add(Symbol);
                    ScatterIndex.Add(ScatterSymbolsCount++);
                }
            }
        }
        // Scatters pay cost × bet × active lines, for example 2 × 5 × 10 = 100. Three or more get
        // the scatter effect and lock Take and Risk, since HideWonEffect then opens the bonus
        // round; fewer play as a base win.
        if (ScatterSymbolsList.Count > 0 && ScatterSymbolsList[0].GetMinSize() <= ScatterSymbolsCount)
        {
            SetGreyscaleIconMode();
            CPayLine ScatterLine = CreateScatterLine(ScatterList);
            int ScatterWinSum = ScatterSymbolsList[0].GetCost(ScatterSymbolsCount) * GetBet() * m_ActivePayLinesCount * BonusFactor;
            AudioClip ScatrerWonClip = ScatterSymbolsCount >= 3 ? IconsWonScatterLong : IconsWonScatter;
            if (ScatterSymbolsCount >= 3)
            {
                m_WonLines.Add(new CWonLineSlot13(ScatterWinSum, ScatterLine, ScatterIndex,
                    ScatterSymbolsList, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, ScatrerWonClip));
                TakeButton.interactable = false;
                RiskButton.interactable = false;
            }
            else
            {
                m_WonLines.Add(new CWonLineSlot13(ScatterWinSum, ScatterLine, ScatterIndex,
                    ScatterSymbolsList, ScatterEffectTime, EWonType.WT_BASE, m_Audio, ScatrerWonClip));
                foreach (CSymbolSlot13 Scatter in ScatterSymbolsList)
                    Scatter.ShowWonEffect(EWonType.WT_BASE);
            }
            m_WinSum += ScatterWinSum;
        }

        // The total is shown and saved before the credit check, which uses credits plus win and
        // may end the game here.
        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);
        SavePlayerStates();
        if (m_IsTournamentActive == false && CheckCredits() == false)
            return;
        if (m_IsBonusGameActive == true)
            m_BonusGame.SetWinText(m_WinSum);

        
        // With no win and a tournament that cannot go on, processing stops after GameOver.
        if (m_WonLines.Count == 0 && CheckTournamentsGame() == false)
            return;
        // In manual play Spin is enabled again and Auto is hidden until the next spin shows it.
        if (m_IsAutoSpin == false)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }

        // Wins show Take and Risk in manual play and start the timed line cycle, which Update
        // drives through HideWonEffect.
        if (m_WonLines.Count > 0)
        {
            if (m_IsAutoSpin == false)
            {
                TakeButton.gameObject.SetActive(true);
                RiskButton.gameObject.SetActive(true);
            }
            m_IsWonEffectShowFirstTime = true;
            ShowAllWonEffects();
        }
        else if (m_IsBonusGameActive == true)
        {
            ///Дополнительная задержка после эффекта начисления, чтобы успел сыграть звук скаттера
            float OffsetTime = CheckBonusGameIcon();
            if (IsScatterRun == true)
                OffsetTime += 0.5f;
            StartCoroutine(DelayAction(OffsetTime, delegate
            {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin == true)
        {
            // An auto spin without wins collects nothing but still runs the credit and tournament
            // checks before the next spin.
            TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, delegate
            {
                StartSpin();
            }));
        }
    }

    private void SetGreyscaleIconMode()
    {
        // Grays every landed symbol once per result in the bonus round, when the first won line is
        // about to be recorded.
        if (m_CheatEffectType == EEffectType.ET_Grayscale && m_WonLines.Count == 0)
        {
            if (IsBonusGameActive() == true)
            {
                foreach (CSymbolSlot13 Symbol in m_Symbols)
                {
                    if (Symbol != null)
                        Symbol.SetGrayScaleMode();
                }
            }
        }
    }

    private void ShowAllWonEffects()
    {
        // Starts the cycle from the first line, resets its timer and pauses the bonus music until
        // HideWonEffect resumes it.
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0.0f;
        m_WonLinesIndex = 0;
        if (m_IsBonusGameActive == true)
            m_BonusBackAudio.Pause();
        ShowWonEffect();
    }
    private void HideAllWonEffects()
    {
        // Stops sound, payline outlines, label colours and symbol effects; the null check on
        // symbols covers cells not yet filled.
        if (m_Audio.isPlaying == true)
            m_Audio.Stop();
        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }
        foreach (CSymbolSlot13 Symbol in m_Symbols)
        {
            if (Symbol != null)
            {
                Symbol.SetBaseColor();
                Symbol.HideWonEffect();
            }
        }
        //Список m_WonLines может быть ещё не создан
        if (m_WonLines != null)
        {
            foreach (CWonLineSlot13 WonLine in m_WonLines)
            {
                WonLine.HideWonEffect(false);
            }
        }
    }
    private void ShowWonEffect()
    {
        // The first pass shows each line for its own time (2, 4 or 6 s); later passes use 1 s per
        // line. A scatter line first clears any symbol effects still showing from earlier lines.
        SetDarkColor();
        CWonLineSlot13 WonLine = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = m_IsWonEffectShowFirstTime == true ? WonLine.GetShowTime() : WonEffectShowSecondTime;
        if (WonLine.IsScatter())
        {
            foreach (CSymbolSlot13 Symbol in m_Symbols)
                Symbol.HideWonEffect();
        }
        WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }
    private void HideWonEffect()
    {
        m_WonEffectTime = 0.0f;
        // The scatter flag is read before the index moves on, so the bonus start below refers to
        // the line just hidden, which is the last one in the list.
        bool WasScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        ++m_WonLinesIndex;
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }
        // After the last line: a base scatter win opens the bonus round with BonusSpinCount spins
        // and returns; the bonus round goes to its next spin or its end; auto mode collects and
        // spins again; manual play repeats the cycle.
        m_IsWonEffectEnabled = false;
        bool WasFirstTime = m_IsWonEffectShowFirstTime;
        m_IsWonEffectShowFirstTime = false;
        m_WonLinesIndex = 0;
        foreach (CPayLine PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }
        if (m_IsBonusGameActive == true)
            m_BonusBackAudio.Play();
        if (WasScatter)
        {
            SetDarkColor();
            if (m_IsBonusGameActive == false)
            {
                m_BonusSpinCount = BonusSpinCount;
                m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
                //Tournament
                if (m_IsTournamentActive == true && m_IsBonusGameActive == false)
                    m_TournamentGame.SetUIVisible(false, true);
                //Tournament
                m_IsBonusGameActive = true;
                SavePlayerStates();
                return;
            }
        }
        if (m_IsBonusGameActive == true)
        {
            float DeltaTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(DeltaTime, delegate
            {
                OnBonusEffectFinished();
            }));
        }
        else if (m_IsAutoSpin == true)
        {
            TakeWin();

            if (CheckTournamentsGame() == false)
                return;

            StartCoroutine(DelayAction(AutoSpinTimeout, delegate
            {
                StartSpin();
            }));
        }
        else
        {
            ShowAllWonEffects();
            // The Take and Risk blinking starts only after the first full pass, and is not
            // restarted on later passes.
            if (WasFirstTime == true)
                PlayWaitingTakeWon();
        }
    }

    private void SetDarkColor()
    {
        // Symbols are darkened only in grayscale mode, while payline labels are darkened in every
        // mode.
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolSlot13 Symbol in m_Symbols)
                Symbol.SetDarkColor();
        }
        foreach (CPayLine PayLine in m_PayLines)
            PayLine.SetLabelDarkColor();
    }

    

    private void FinishBonusGame()
    {
        // Shows the finished bonus panel, zeros the remaining spins and offers Take and Risk for
        // the round's total, with Auto and StopAuto hidden.
        m_BonusGame.ShowPanel(m_IsBonusGameActive, true);
        
        m_BonusSpinCount = 0;
        TakeButton.gameObject.SetActive(true);
        RiskButton.gameObject.SetActive(true);
        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(false);
    }

    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        // Waits the given seconds in a coroutine started on this object, then runs the callback.
        yield return new WaitForSeconds(_DeltaTime);
        _Callback.Invoke();
    }

    private float CheckBonusGameIcon()
    {
        // Saves state and returns a delay of 0.0, which callers add to their own delays.
        SavePlayerStates();
        return 0.0f;
    }

    private void OnBonusEffectFinished()
    {
        // Zero or fewer spins left ends the round; otherwise the next bonus spin starts.
        if (m_BonusSpinCount <= 0)
            FinishBonusGame();
        else
            StartSpin();
    }

    private void PlayWaitingTakeWon()
    {
        // Enables both buttons and stops any earlier repeat coroutine, so only one blink loop
        // keeps running.
        TakeButton.interactable = true;
        RiskButton.interactable = true;
        m_IsWaitingEnabled = true;
        if (m_WaitingCoroutine != null)
            StopCoroutine(m_WaitingCoroutine);
        PlayWaitingEffect();
    }
    private void PlayWaitingEffect()
    {
        if (m_IsWaitingEnabled == false)
            return;
        // Each 2 s cycle changes the sprites at 0, 0.5, 1.0 and 1.5 s, with Take lit on even steps
        // and Risk lit on odd steps, then schedules the next cycle; it ends once
        // m_IsWaitingEnabled is false.
        float DeltaTime = 0.0f;
        int ItarationCount = 4;
        for (int i = 0; i < ItarationCount; ++i)
        {
            DeltaTime = PlayWaitingEffectTime / ItarationCount * i;
            bool IsTakeEnabled = i % 2 == 0;
            StartCoroutine(DelayAction(DeltaTime, delegate
            {
                SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
            }));
        }
        m_Audio.PlayOneShot(WaitingTakeWon);
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, delegate
        {
            PlayWaitingEffect();
        }));
    }
    private void StopWaitingEfect()
    {
        // Both sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite
        // ignores calls once the flag is false.
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }
    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        // Pending sprite changes scheduled by PlayWaitingEffect do nothing after StopWaitingEfect.
        if (m_IsWaitingEnabled == false)
            return;
        TakeButton.image.sprite = _IsTakeEnabled == true ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = _IsRiskEnabled == true ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

    public override void SavePlayerStates()
    {
        //Tournament
        if (m_IsTournamentActive == false)
        {
            // Normal play writes the bonus state to ObscuredPrefs and the lines, bet index, win
            // and credits through UserManager; tournament play hands the win and bonus state to
            // the tournament instead.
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
            m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
        //Tournament
    }

    private void LoadPlayerStates()
    {
        // The tournament flag read here decides the source of all other values.
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
        if (m_IsTournamentActive == false)
        {
            //Load data for base game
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
            //Load data for tournament game
            CCurrentTournamentData CurrentTournament = UserManager.Instance.GetCurrentTournament();
            // Tournaments start from DefaultCredits and bet index 0, with the bet, win and bonus
            // state taken from the current tournament record.
            m_Credits = DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = 0;
            m_TournamentBet = CurrentTournament.m_Bet;
            m_WinSum = CurrentTournament.m_WinSum;
            m_IsBonusGameActive = CurrentTournament.m_IsBonusGameActive;
            m_BonusIconType = CurrentTournament.m_BonusIconType;
            m_BonusSpinCount = CurrentTournament.m_BonusSpinCount;
            //Load TournamentGame Data
            m_TournamentGame.LoadPlayerStates(CurrentTournament.m_ID, CurrentTournament.m_Score,
                CurrentTournament.m_SpinCount, CurrentTournament.m_TimeLeft);
        }
    }

    private void TryShowVideoAds()
    {
        // Shows at most one video per finished bonus round, clearing the flag before asking for
        // it.
        if (!m_WasBonusGamePlaing)
            return;
        m_WasBonusGamePlaing = false;

        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowVideo();
        }
    }

    private bool IsButtonClickEnabled()
    {        
        // Returns false within 0.3 s of the last accepted click; an accepted click restarts the
        // window, which Update fills again.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
            return false;
        m_ButtonDisabledTimeout = 0.0f;
        return true;
    }

    private void SetTournamentsWin(int _Win)
    {
        //Tournament
        if (m_IsTournamentActive == false)
            return;
        m_TournamentGame.SetWin(_Win);
        //Tournament
    }
    private void AddTournamentsScore(int _Score)
    {
        //Tournament
        if (m_IsTournamentActive == false)
            return;
        m_TournamentGame.AddScore(_Score);
        //Tournament
    }
    private bool CheckTournamentsGame()
    {
        //Tournament
        if (m_IsTournamentActive == true)
        {
            if (m_IsBonusGameActive == false)
            {
                if (m_TournamentGame.CanContinueGame() == false)
                {
                    m_IsAutoSpin = false;
                    GameOver();
                    return false;
                }
            }
        }
        //Tournament
        return true;
    }

    public override void OnTournamentTimeFinushed()
    {
        // Acts only when the machine is idle: all won lines shown, reels stopped and no bonus
        // round. Otherwise the end is found by the CheckTournamentsGame calls in the result flow.
        if (m_WonLinesIndex >= m_WonLines.Count
            && m_SpinedSymbolsCount <= 0 && m_IsBonusGameActive == false)
        {
            CheckTournamentsGame();
        }
    }
}
