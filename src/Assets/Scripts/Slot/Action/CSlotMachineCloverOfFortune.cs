/*
 * Runs one slot machine scene: it charges the bet, spins the reels, collects the landed symbols
 * through reel callbacks, scores paylines and scatters, plays the win animations one after
 * another, and hands off to the bonus, risk and tournament sub-games. StartSpin starts every reel.
 * Each reel reports its landed symbols to OnSymbolFinished, which fills m_Symbols and may extend
 * the later reels when scatters appear. It also reports to OnSymbolStopped, whose last call
 * schedules CheckPayLines. CheckPayLines fills m_WonLines and m_WinSum, then Update times each
 * line while HideWonEffect moves to the next line, enters the bonus game after a scatter line, or
 * starts the next auto spin. Credits, win sum, bet index, active lines and bonus flags are shared
 * by all of these and are persisted by SavePlayerStates. Start must restore them before Init,
 * because Init acts on the restored values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineCloverOfFortune : CSlotMachineBase
{
    // properties
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;
    /// <summary>
    /// Speed and base time used when OnSymbolFinished extends the remaining reels after two or more
    /// scatters have landed; each further reel gets another half of ScatterSpinTime.
    /// </summary>
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;  // время протяжки последующих барабанов
    /// <summary>
    /// Bounds for the random per-reel offset; Random.Range with ints excludes the maximum, so the
    /// defaults give -5..4. Start overwrites both from UserManager.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;
    public int ChanceGetScatterInBonusGame = 2;   //Вероятность выпадения бонусной иконы в бонусном режиме (0 - 100)
    /// <summary>
    /// Multiplied by each reel's position in spin order before being passed to that reel; with 0.4
    /// the fifth reel in order receives 1.6.
    /// </summary>
    public float ReelDelayTime = 0.4f;
    /// <summary>
    /// Seconds that Update counts after a manual base-game spin before it shows the stop button.
    /// </summary>
    public float ShowStopSpinButtonTimeOut = 1.6f;
    /// <summary>
    /// Free spins set on entering the bonus game, or added to the remaining ones if a scatter win
    /// lands during it.
    /// </summary>
    public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    /// <summary>
    /// Delay before the next StartSpin while auto spin is on.
    /// </summary>
    public float AutoSpinTimeout = 0.5f;
    /// <summary>
    /// Delay between the back sound and the scene load in the three exit methods.
    /// </summary>
    public float ExitTimeout = 1.0f;

    /// <summary>
    /// Win lines longer than this and shorter than ExtraWonEffectIconCount use the middle clips; 5
    /// or more symbols use the long clip and the extra effect; 2 or fewer keep the short clip.
    /// </summary>
    private int ShortWonEffectIconCount = 2;
    private int ExtraWonEffectIconCount = 5;
    /// <summary>
    /// Debounce window: IsButtonClickEnabled refuses clicks until this many seconds have passed
    /// since the last accepted one.
    /// </summary>
    private float ButtonDisabledTime = 0.3f;
    /// <summary>
    /// Display time per win line on every pass after the first; the first pass uses each line's own
    /// show time.
    /// </summary>
    private float WonEffectShowSecondTime = 1.0f;
    private float WonEffectTime = 2.0f;
    private float ExtraWonEffectTime = 4.0f;
    /// <summary>
    /// Display time for any scatter win line, whether or not it triggers the bonus game.
    /// </summary>
    private float ScatterEffectTime = 6.0f;

    public int DefaultCredits = 1000;

    /// <summary>
    /// World spacing of the grid cells, used by CoordToPos and by the label offset methods.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.4f, 1.29f);
    /// <summary>
    /// Number of label slots a cell height is split into when labels on one row are stacked.
    /// </summary>
    public static int LabelOnSymbol = 5;

    /// <summary>
    /// Anti-cheat obscured integer; arithmetic results are cast back to ObscuredInt before being
    /// stored.
    /// </summary>
    private ObscuredInt m_Credits = 0;

    public ECheckPayLinesType CheckType;
    public int DefaultBetIndex;
    /// <summary>
    /// Bet per line, indexed by m_BetLineIndex outside tournaments.
    /// </summary>
    public int[] BetLineConfig;

    public CReelCloverOfFortune[] BaseReel;
    public CReelCloverOfFortune[] BonusReel;
    /// <summary>
    /// Points at either m_Reels_Base or m_Reels_Bonus, as chosen by SetCurrentReel; all spin logic
    /// goes through this array.
    /// </summary>
    private CReelCloverOfFortune[] m_Reels;
    private CReelCloverOfFortune[] m_Reels_Base;
    private CReelCloverOfFortune[] m_Reels_Bonus;

    public CPayLine PayLineBase;
    public CPayLineConfig PayLinesConfig;
    /// <summary>
    /// One instance per configured line; only the first m_ActivePayLinesCount are shown and scored.
    /// </summary>
    private CPayLine[] m_PayLines;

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
    public Sprite TakeButtonEnabledSprite;      //Спрайты для кнопки Take + Risk
    public Sprite TakeButtonDisabledSprite;
    public Sprite RiskButtonEnabledSprite;
    public Sprite RiskButtonDisabledSprite;

    /// <summary>
    /// Grid indexed [reel, row]. It is filled by OnSymbolFinished as symbols land and read by
    /// scoring and by the effect methods; entries stay null until a symbol reports.
    /// </summary>
    private CSymbolCloverOfFortune[,] m_Symbols;
    /// <summary>
    /// Sum of the counts returned by every reel's StartSpin, decreased on each OnSymbolStopped;
    /// reaching zero means the spin has ended. UpdateBetLineControls also uses it to lock controls
    /// during a spin.
    /// </summary>
    private int m_SpinedSymbolsCount;
    /// <summary>
    /// Per-reel count of symbols landed this spin; when it reaches SymbolsCount, that reel's column
    /// is complete.
    /// </summary>
    private int[] m_SpinedReels;
    /// <summary>
    /// Per-row counters for how many labels have been placed on the left and right sides; see
    /// GetLeftLabelPositionYOffset.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets = null;
    private int[] m_RightLabelPositionYOffsets = null;
    private List<CWonLineCloverOfFortune> m_WonLines = null;
    /// <summary>
    /// Index of the win line currently on display within m_WonLines.
    /// </summary>
    private int m_WonLinesIndex = 0;

    /// <summary>
    /// True during the first pass through the win lines. That pass uses each line's full show time,
    /// and it alone starts the blinking of Take and Risk when it ends.
    /// </summary>
    private bool m_IsWonEffectShowFirstTime = true;
    private bool m_IsWonEffectEnabled = false;      // используется для отображения выйгранных комбинаций    
    private float m_ButtonDisabledTimeout = 0.0f;        // таймаут для блокировки кнопок
    private float m_WonEffectTime = 0.0f;           // время обработки графики выигранной комбинации
    private float m_EffectTimeout = 0.0f;           // общее время работы выигранной комбинации

    /// <summary>
    /// Armed by StartSpin for manual base spins; Update then counts m_ShowStopSpinButtonTime up to
    /// ShowStopSpinButtonTimeOut.
    /// </summary>
    private bool m_CanShowStopSpinButton = false;
    private float m_ShowStopSpinButtonTime = 0.0f;

    private bool m_IsAutoSpin = false;
    private bool m_WasBonusGamePlaing = false;
    private bool m_IsRiskGameActive = false;

    /// <summary>
    /// Scatter symbols landed in the current spin, counted as they arrive.
    /// </summary>
    private int m_ScatterCount = 0;
    /// <summary>
    /// Lets the scatter reel extension happen at most once per spin; cleared after extending or by
    /// StopSpin.
    /// </summary>
    private bool m_CanContinueSpin = false;

    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;
    private ObscuredInt m_WinSum = 0;

    //Бонусный режим
    public CBonusGameCloverOfFortune m_BonusGame;
    /// <summary>
    /// Bonus mode flag; it is persisted, so a restarted scene resumes the free spins in Init.
    /// </summary>
    private ObscuredBool m_IsBonusGameActive = false;
    /// <summary>
    /// -1 means no bonus icon is set; it is stored and loaded with the other bonus state.
    /// </summary>
    private ObscuredInt m_BonusIconType = -1;
    private ObscuredInt m_BonusSpinCount = 0;    //количество бонусных спинов

    public CRiskGameCloverOfFortune m_RiskGame;

    //audio
    public AudioClip ReelSpin;      // запуск базового барабана
    public AudioClip ReelSpinBonus; // запуск бонусного барабана
    public AudioClip ReelStop;      // остановка барабанов     

    public AudioClip AutoStart;
    public AudioClip AutoStop;
    public AudioClip BackClose;
    public AudioClip Bet;
    public AudioClip InfoClose;
    public AudioClip InfoNext;
    public AudioClip Lines;
    public AudioClip TakeWon;

    public GameObject ButtonsAudio;
    [HideInInspector]
    public AudioSource m_ButtonsAudio;
    /// <summary>
    /// Indexed by m_ScatterCount - 1 when a reel holding a scatter can still lead to three
    /// scatters.
    /// </summary>
    public List<AudioClip> Scatters;
    public List<AudioClip> IconsWonShort;
    public List<AudioClip> IconsWonMiddle;
    public List<AudioClip> IconsWonLong;
    public AudioClip IconsWonScatter;
    public AudioClip IconsWonScatterLong;
    public AudioClip RiskWon;
    public AudioClip RiskLost;
    public AudioClip WaitingTakeWon;
    private AudioSource m_Audio;

    //bonus audio
    public GameObject BonusBackgroundGroup;
    private AudioSource m_BonusBackAudio;

    /// <summary>
    /// Only this class reads it; while it is ET_Grayscale, winning spins grey out and darken the
    /// symbols.
    /// </summary>
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    //ADS
    public CAdsSystem m_AdsSystem;
    public GameObject DebugPanel;

    /// <summary>
    /// Length of one blink cycle of the Take and Risk buttons in PlayWaitingEffect.
    /// </summary>
    private float PlayWaitingEffectTime = 2.0f;

    public ObscuredBool m_IsTournamentActive = false;
    public CTournamentGame m_TournamentGame;
    /// <summary>
    /// Replaced by the stored tournament bet on load; in a tournament it is the bet per line
    /// whatever the bet index is.
    /// </summary>
    private int m_TournamentBet = 10;

    /// <summary>
    /// Starts banners if an ads system is linked, keeps the screen awake and drops to 10 fps with
    /// vsync off while loading; Init restores vsync 1 and 40 fps at its end.
    /// </summary>
    private void Start()
    {
        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }
        
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;

        // выравнивание разрешения экрана
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
        // Every camera gets the same DisplayAspect so that icons, lines and UI line up.
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;
        m_Audio = GetComponent<AudioSource>();

        //бонусный аудиомикшер
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();

        //аудио (всегда активно)
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();
        
        // Spin offset bounds and the bonus scatter chance come from UserManager and override the
        // inspector values.
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;

        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // The crypto key must be set before LoadPlayerStates reads ObscuredPrefs. Loading comes
        // before Init because Init acts on the restored bonus flags, win sum, bet and lines.
        ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
        LoadPlayerStates();
        Init();
    }

    private void Init()
    {
        // Pay lines are created first, because SetBaseGameControlsVisible and
        // UpdateBetLineControls iterate m_PayLines; reels must exist before a resumed bonus spin
        // starts.
        InitPayLines();
        InitReels();
        InitSymbols();

        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);
        m_MenuInfo.Init(this);

        // Tournament play hides the bet and line controls and the credit and win displays.
        SetBaseGameControlsVisible(!m_IsTournamentActive);

        //базовый
        if (m_IsBonusGameActive)
        {
            // Resumes a saved bonus game: with free spins left, the bonus panel is reloaded and a
            // spin starts at once; with none left, the flag is cleared and the base reels are
            // shown.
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

        //турнирный
        if (m_IsTournamentActive)
        {
            m_TournamentGame.StartGame();
        }

        // A win left unclaimed in a previous session is credited on load outside bonus mode;
        // credits 900 with a saved win of 50 show 950 and a win of 0.
        if (!m_IsBonusGameActive && m_WinSum > 0)
        {
            m_Credits = (ObscuredInt)(m_Credits + m_WinSum);
            AddTournamentsScore(m_WinSum);
            m_WinSum = 0;
        }

        WinText.text = m_WinSum.ToString();
        CreditsText.text = m_Credits.ToString();
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        BetLineText.text = GetBet().ToString();

        UpdateBetLineControls();

        // StartSpin above may already have run; HideAllWonEffects skips the win lines while this
        // list is still null.
        m_WonLines = new List<CWonLineCloverOfFortune>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    /// <summary>
    /// Drives three timers from frame time: the click debounce, the delayed stop button, and the
    /// display time of the current win line.
    /// </summary>
    private void Update()
    {
        // Stops counting once the debounce window is reached; IsButtonClickEnabled resets it to
        // zero.
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
            m_ButtonDisabledTimeout += Time.deltaTime;

        if (m_CanShowStopSpinButton)
        {
            m_ShowStopSpinButtonTime += Time.deltaTime;
            if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
            {
                StopSpinButton.gameObject.SetActive(true);
                m_ShowStopSpinButtonTime = 0.0f;
                m_CanShowStopSpinButton = false;
            }
        }

        // When the current line's time has passed, HideWonEffect moves to the next line or ends
        // the cycle.
        if (m_IsWonEffectEnabled)
        {
            m_WonEffectTime += Time.deltaTime;
            if (m_WonEffectTime > m_EffectTimeout)
                HideWonEffect();
        }
    }

    /// <summary>
    /// Pays for the spin according to the mode, then starts every reel with a random offset and a
    /// staggered value, and saves state before the result is known.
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
            // A bonus spin uses up one free spin and charges no credits.
            m_BonusSpinCount--;
            m_BonusGame.SetSpinCountText(m_BonusSpinCount);
        }
        else if (m_IsTournamentActive)
        {
            m_TournamentGame.Spin();
        }
        else
        {
            // Base game charges bet per line times active lines, e.g. 5 × 10 = 50 credits.
            m_Credits = (ObscuredInt)(m_Credits - GetBet() * m_ActivePayLinesCount);
            CreditsText.text = m_Credits.ToString();
            m_WasBonusGamePlaing = false;
        }
        

        SpinButton.interactable = false;

        // The stop button and the auto button appear only on manual base-game spins; Update shows
        // the stop button after its timeout.
        if (!m_IsAutoSpin &&
            !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0.0f;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;
        int reelsCount = m_Reels.Length;

        for (int Index = 0; Index < reelsCount; ++Index)
        {
            
            // Index is the start order; for RightToLeft checking the reels are started from the
            // last one, so the reel where paying begins starts first.
            int ReelIndex = CheckType == ECheckPayLinesType.LeftToRight ? Index : reelsCount - 1 - Index;
            int SpinOffset = Random.Range(RandMin, RandMax);

            if (m_IsBonusGameActive)
            {
                // Rolls 0..99 for each reel; a roll at or above the chance swaps in an offset
                // without a scatter. With a chance of 2, only rolls 0 and 1 keep the raw offset.
                if (Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
                    SpinOffset = m_Reels[ReelIndex].GetSpinOffsetWithoutScatter(SpinOffset);
            }
            // Each reel returns how many symbols it will report, and the total lets
            // OnSymbolStopped detect the end of the spin.
            m_SpinedSymbolsCount += m_Reels[ReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * Index, SpinOffset);
            // Reset by order position; since every position is covered, every reel's counter is
            // cleared.
            m_SpinedReels[Index] = 0;
        }

        UpdateBetLineControls();

        //save states
        SavePlayerStates();

        if (!m_IsBonusGameActive)
            //аудио - не бонусный режим - работает меню и кнопки управления
            m_Audio.PlayOneShot(ReelSpin);
    }

    /// <summary>
    /// Manual stop: clearing m_CanContinueSpin prevents the scatter extension from starting after
    /// the reels are told to stop.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;

        foreach (CReelCloverOfFortune reel in m_Reels)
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
    /// <summary>
    /// Bet per line for the current index, or the fixed tournament bet.
    /// </summary>
    public int GetBet()
    {
        return GetBetByIndex(m_BetLineIndex);
    }

    public int GetBetByIndex(int BetIndex)
    {
        // In a tournament the index is ignored and m_TournamentBet is returned.
        return m_IsTournamentActive ? m_TournamentBet : BetLineConfig[BetIndex];
    }

    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    public void SetBonusIconType(ESymbolTypeCSlotMachineCloverOfFortune _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypeCSlotMachineCloverOfFortune GetBonusIconType()
    {
        // Converts through int because the stored value is an ObscuredInt.
        return (ESymbolTypeCSlotMachineCloverOfFortune)(int)m_BonusIconType;
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    //**************** INITIALISE **************//

    private void InitReels()
    {
        // Both reel sets are built up front. Each reel is initialised with its index, parented to
        // this object and moved by a random offset; SetCurrentReel then shows only the set
        // matching the restored bonus flag.
        m_Reels_Base = new CReelCloverOfFortune[ReelsCount];
        m_Reels_Bonus = new CReelCloverOfFortune[ReelsCount];

        m_SpinedReels = new int[ReelsCount];

        //обычный режим
        for (int I = 0; I < ReelsCount; ++I)
        {
            CReelCloverOfFortune Reel = BaseReel[I];
            Reel.Init(this, I);
            Reel.GetComponent<Transform>().SetParent(this.transform);
            Reel.MoveOn(Random.Range(RandMin, RandMax));

            m_Reels_Base[I] = Reel;

        }

        //бонусный режим
        for (int I = 0; I < ReelsCount; ++I)
        {
            CReelCloverOfFortune Reel = BonusReel[I];
            Reel.Init(this, I);
            Reel.GetComponent<Transform>().SetParent(this.transform);
            Reel.MoveOn(Random.Range(RandMin, RandMax));

            m_Reels_Bonus[I] = Reel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }

    /// <summary>
    /// Switches m_Reels to the chosen set and activates only that set's symbol objects, so both
    /// sets can share the same screen space.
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

    /// <summary>
    /// Toggles the GameObject of every symbol in every reel of the list.
    /// </summary>
    private void SetVisibleStatusReel(CReelCloverOfFortune[] ReelList, bool IsVisible)
    {
        foreach (var reel in ReelList)
        {
            foreach (var symbol in reel.m_Symbols)
            {
                symbol.gameObject.SetActive(IsVisible);
            }
        }
    }


    /// <summary>
    /// Clears the per-row label counters, then creates one pay line per configured line from the
    /// prefab, with that line's colour and cells.
    /// </summary>
    private void InitPayLines()
    {
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];
        for (int I = 0; I < SymbolsCount; ++I)
        {
            m_LeftLabelPositionYOffsets[I] = 0;
            m_RightLabelPositionYOffsets[I] = 0;
        }

        int LinesCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[LinesCount];

        for (int I = 0; I < LinesCount; I++)
        {
            CPayLine PayLine = Instantiate(PayLineBase);
            PayLine.Init(
                this,
                I,
                LinesCount,
                PayLinesConfig.GetLineColor(I),
                PayLinesConfig.GetLineCells(I),
                false,
                PayLinesConfig.LeftLabelX,
                PayLinesConfig.RighLabelX,
                true,
                true
            );

            PayLine.GetComponent<Transform>().SetParent(this.transform);
            m_PayLines[I] = PayLine;
        }
    }

    /// <summary>
    /// Creates a separate line object for each scatter win, with index and count 0 and the scatter
    /// flag set, over the given scatter cells.
    /// </summary>
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine PayLine = Instantiate(PayLineBase);
        PayLine.Init(
            this,
            0,
            0,
            PayLinesConfig.GetScatterColor(),
            _Cells.ToArray(),
            true,
            PayLinesConfig.LeftLabelX,
            PayLinesConfig.RighLabelX,
            true,
            true
        );

        PayLine.GetComponent<Transform>().SetParent(this.transform);

        return PayLine;
    }

    private void InitSymbols()
    {
        // Sized reels × rows; cells remain null until OnSymbolFinished stores the landed symbols.
        m_Symbols = new CSymbolCloverOfFortune[ReelsCount, SymbolsCount];
    }

    // **************** EVENT **************//

    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolCloverOfFortune _Symbol)
    {
        // Symbols reported outside the visible rows are ignored and do not count toward a reel's
        // completion.
        if (_SymbolIndex < 0 || _SymbolIndex >= SymbolsCount)
            return;

        m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
        ++m_SpinedReels[_ReelIndex];

        var symbolType = _Symbol.GetSymbolType();
        if (symbolType == ESymbolTypeCSlotMachineCloverOfFortune.ST_SCATTER)
            ++m_ScatterCount;

        int reelsCount = m_Reels.Length;

        // проверка на бонусный режим
        if (m_SpinedReels[_ReelIndex] == SymbolsCount)
        {
            bool bContainsScatter = false;
            for (int symbolIndex = 0; symbolIndex < SymbolsCount; ++symbolIndex)
            {
                symbolType = m_Symbols[_ReelIndex, symbolIndex].GetSymbolType();
                if (symbolType == ESymbolTypeCSlotMachineCloverOfFortune.ST_SCATTER)
                {
                    bContainsScatter = true;
                    break;
                }
            }

            // True when this reel shows a scatter and enough reels remain to reach three. With 5
            // reels, reel 1 finishing at a count of 2 gives 2+5-1-1 = 5 ≥ 3, so Scatters[1] plays;
            // the last reel finishing at a count of 1 gives 1, so ReelStop plays.
            bool bCanContinueCurrentSpin = (bContainsScatter && 
                (m_ScatterCount + reelsCount - _ReelIndex - 1 >= 3));
            AudioClip ReelStopAudio = bCanContinueCurrentSpin ? Scatters[m_ScatterCount - 1] : ReelStop;
            m_Audio.PlayOneShot(ReelStopAudio);

            // After two or more scatters, and not on the last reel, the later reels get extra spin
            // time once per spin. With ScatterSpinTime 1.5 they receive 1.5, 2.25, 3.0 and so on,
            // and the bonus spin sound starts after the stop clip ends.
            if (m_CanContinueSpin && 
                m_ScatterCount >= 2 &&
                _ReelIndex < reelsCount - 1)
            {
                StartCoroutine(DelayAction(ReelStopAudio.length, 
                () =>
                {
                    m_Audio.Stop();
                    m_Audio.PlayOneShot(ReelSpinBonus);
                }
                ));

                float NextReelSpinTime = ScatterSpinTime;
                for (int ReelIndex = _ReelIndex; ReelIndex < reelsCount - 1; ReelIndex++)
                {
                    m_Reels[ReelIndex + 1].СontinueSpin(NextReelSpinTime, ScatterSpinSpeed);
                    NextReelSpinTime += ScatterSpinTime / 2;
                }

                m_CanContinueSpin = false;
            }
        }
    }

    /// <summary>
    /// Only the final stopped symbol goes on; scoring waits for the ReelStop clip length so that
    /// the stop sound finishes first.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolCloverOfFortune _Symbol)
    {
        --m_SpinedSymbolsCount;
        if (m_SpinedSymbolsCount > 0)
            return;

        m_Audio.Stop();

        StartCoroutine(DelayAction(ReelStop.length, () => 
        {
            CheckPayLines();
            StopSpinButton.gameObject.SetActive(false);
            m_CanShowStopSpinButton = false;
        }
        ));
    }

    /// <summary>
    /// Called after the bonus panel is hidden. A finished bonus game leaves the win waiting for
    /// Take or Risk; otherwise the next spin starts, after the zero delay from CheckBonusGameIcon
    /// when the bonus game was already active.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        bool IsPreviousIsBonusGameActive = _IsBonusGameActive;
        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_IsAutoSpin = false;

        //Выйти из Бонусного режима
        if (_IsBonusGameFinished)
        {
            // Marks a played bonus game so that TryShowVideoAds shows one video on the next Take
            // or risk close.
            m_WasBonusGamePlaing = true;

            SetBonusIconType(ESymbolTypeCSlotMachineCloverOfFortune.ST_INVALID);

            PlayWaitingTakeWon();

            return;
        }

        if (IsPreviousIsBonusGameActive)
        {
            float DeltaTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(DeltaTime, () => { StartSpin(); }));
        }
        else
            StartSpin();
    }

    /// <summary>
    /// Locks Take and Risk while a risk card is being resolved.
    /// </summary>
    public void OnRiskGameCardSelected()
    {
        TakeButton.interactable = false;
        RiskButton.interactable = false;
    }

    /// <summary>
    /// A loss zeroes the win and offers only the close button. A dead heat keeps the win and
    /// re-enables Take. A win doubles it, e.g. 40 becomes 80, and saves.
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
    /// After the risk panel closes, the bet may need lowering to fit the credits, and a finished
    /// tournament ends here.
    /// </summary>
    public void OnRiskGameHided()
    {
        CheckCredits();
        CheckTournamentsGame();
    }

    //завершение игры
    public override void ExitToLobby()
    {        
        // Each exit plays the back sound, then after ExitTimeout shuts down ads if present and
        // loads the target scene.
        ButtonsAudio.GetComponent<AudioSource>().PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, () =>
        {
            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();

            SceneManager.LoadScene("Lobby");
        }));
    }

    public override void ExitToFreeCredits()
    {
        ButtonsAudio.GetComponent<AudioSource>().PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, () =>
        {
            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();

            // Stores the name of this scene before loading the free credits scene.
            UserManager.Instance.SetPreviorsScene("Slot1");
            SceneManager.LoadScene("FreeCredits");
        }));
    }

    public override void ExitToTournaments()
    {
        ButtonsAudio.GetComponent<AudioSource>().PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, () =>
        {
            if (m_AdsSystem != null)
                m_AdsSystem.Shutdown();

            SceneManager.LoadScene("TournamentsMenu");
        }));
    }

    // **************** CONTROLS **************//

    public void IncActivePayLines()
    {
        // Each change goes through a setter that applies the debounce and range checks; an
        // out-of-range value is ignored.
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
    /// Forces a one-spin bonus game. The panel is shown with the current flag; the tournament UI is
    /// hidden only when entering from the base game.
    /// </summary>
    public void OnCheatBonusButtonClick()
    {
        m_BonusSpinCount = 1;
        m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
        if (m_IsTournamentActive && !m_IsBonusGameActive)
            m_TournamentGame.SetUIVisible(false, true);

        m_IsBonusGameActive = true;
    }

    /// <summary>
    /// Only toggles the debug panel; the effect type itself is not changed.
    /// </summary>
    public void OnCheatSwitchEffectButtonClick()
    {
        DebugPanel.SetActive(!DebugPanel.activeSelf);
    }

    /// <summary>
    /// Clears any win display before opening the info menu, then refreshes its pay table with the
    /// current bet and lines.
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
    /// The auto button is shown during a manual spin (see StartSpin), so auto mode begins mid-spin;
    /// the next spins are started by CheckPayLines or HideWonEffect.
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
    /// If win lines are on display, stopping auto mode brings back Take, Risk and the spin button;
    /// otherwise it shows the auto button again.
    /// </summary>
    public void OnStopAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
            return;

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
    /// Closes an open risk game first, stops the button blinking, hides Take and Risk, and adds the
    /// win to the credits.
    /// </summary>
    public void OnTakeButtonClick()
    {
        if (!IsButtonClickEnabled())
            return;

        if (m_IsRiskGameActive)
            OnCloseRiskButtonClick();

        StopWaitingEfect();
        TakeButton.gameObject.SetActive(false);
        RiskButton.gameObject.SetActive(false);

        TakeWin();
        TryShowVideoAds();
    }

    /// <summary>
    /// Not debounced; hides the win display and stops the blinking before showing the risk panel.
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
    /// Resets both buttons to interactable but hidden, so the next win shows them ready.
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
    /// The win is always added to credits, even if zero; sound, display, tournament score and
    /// saving happen only for a positive win. CheckCredits may then lower the bet or end the game.
    /// </summary>
    private void TakeWin()
    {
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        m_Credits = (ObscuredInt)(m_Credits + m_WinSum);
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

    //не турнирный
    private bool CheckCredits()
    {
        //турнирный - не проверяем кредиты
        if (m_IsTournamentActive)
            return true;

        // Money counts the unclaimed win too. First the bet index steps down to the highest that
        // fits with the current lines, stopping at 0; then the lines step down. With BetLineConfig
        // {1,2,5}, index 2, 10 lines and 30 money: 50 > 30, then 20 ≤ 30 gives index 1 with 10
        // lines.
        bool CanBet = false;
        int Money = m_Credits + m_WinSum;

        for (int I = m_BetLineIndex; I >= 0; I--)
        {
            if (GetBetByIndex(I) * m_ActivePayLinesCount <= Money || I == 0)
            {
                m_BetLineIndex = I;
                break;
            }
        }

        for (int I = m_ActivePayLinesCount; I >= 1; I--)
        {
            if (GetBet() * I <= Money)
            {
                m_ActivePayLinesCount = I;
                CanBet = true;
                break;
            }
        }

        UpdateBetLineControls();

        // If even one line at the lowest bet cannot be paid, the game is over.
        if (!CanBet)
        {
            GameOver();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Disables every control and shows the game-over menu, or in a tournament ends it and shows
    /// its score.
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
            //ничего не делаем таймер сам завершает игру
            m_TournamentGame.GameOver();
            m_MenuInfo.ShowTournamentOverMenu(m_TournamentGame.GetScore());
        }
    }

    private void SetActivePayLinesCount(int _Count)
    {
        if (!IsButtonClickEnabled())
            return;

        // Valid counts are 1 to the number of pay lines. The old active lines are hidden, then the
        // first _Count lines are shown.
        if (_Count < 1 || _Count > m_PayLines.Length)
            return;

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        for (int I = 0; I < m_ActivePayLinesCount; I++)
            m_PayLines[I].HideLine();

        m_ActivePayLinesCount = _Count;
        for (int I = 0; I < m_ActivePayLinesCount; I++)
            m_PayLines[I].ShowLine(m_MenuInfo.isActiveAndEnabled);

        UpdateBetLineControls();
        TryUpdateMenuInfo();
        m_ButtonsAudio.PlayOneShot(Lines);

        SavePlayerStates();
    }

    private void SetBetLineIndex(int _Index)
    {
        if (!IsButtonClickEnabled())
            return;

        // Valid indices are 0 to BetLineConfig.Length - 1; the change clears the win display and
        // is saved.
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

    /// <summary>
    /// Refreshes the bet texts and enables the buttons. An increase is allowed only if the new
    /// total fits the credits, e.g. bet 2, 10 lines and 21 credits: 2 × 11 = 22 &gt; 21, so adding
    /// a line is off. Every change is locked during auto, bonus, win display, risk, a spin, or
    /// while a win is unclaimed.
    /// </summary>
    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        bool CanChangeActivePayLines = (m_ActivePayLinesCount < m_PayLines.Length && !(GetBet() * (m_ActivePayLinesCount + 1) > m_Credits));
        bool CanChangeBetIndex = (m_BetLineIndex < BetLineConfig.Length - 1 && !(GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount > m_Credits));
        bool CanChangeValues = (!m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0);

        IncLinesButton.interactable = CanChangeActivePayLines && CanChangeValues;
        IncBetLineButton.interactable = CanChangeBetIndex && CanChangeValues;
        DecLinesButton.interactable = (m_ActivePayLinesCount > 1 && CanChangeValues);
        DecBetLineButton.interactable = (m_BetLineIndex > 0 && CanChangeValues);

        // Keeps the lines beyond the active count hidden.
        for (int I = m_ActivePayLinesCount; I < m_PayLines.Length; I++)
            m_PayLines[I].HideLine();
    }

    /// <summary>
    /// Shows or hides the base bet UI; when hiding, every pay line is hidden as well.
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
            foreach (var PayLine in m_PayLines)
                PayLine.HideLine();
        }
    }

    private void TryUpdateMenuInfo()
    {
        // Only an open info menu is refreshed.
        if (!m_MenuInfo.isActiveAndEnabled)
            return;

        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        // Centres the grid on the origin: with 5 reels and 3 rows (halves 2 and 1), cell (0,0)
        // maps to (-2.8, -1.29).
        Vector2 Pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return Pos;
    }

    /// <summary>
    /// Each call for a row takes the next label slot, alternating around the centre: counter values
    /// 0,1,2,3,4 give 0, -h, +h, -2h, +2h, where h = 1.29 / 5. The counters are reset only in
    /// InitPayLines.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float CellHeight = CellSize.y / LabelOnSymbol;

        int Index = m_LeftLabelPositionYOffsets[_SymbolIndex];
        m_LeftLabelPositionYOffsets[_SymbolIndex] = Index + 1;
        if (Index % 2 != 0)
            Index = -Index - 1;

        return (Index / 2) * CellHeight;
    }

    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float CellHeight = CellSize.y / LabelOnSymbol;

        int Index = m_RightLabelPositionYOffsets[_SymbolIndex];
        m_RightLabelPositionYOffsets[_SymbolIndex] = Index + 1;
        if (Index % 2 != 0)
            Index = Index * (-1) - 1;

        return (Index / 2) * CellHeight;
    }

    // **************** PAYLINES + EFFECTS **************//

    private void CheckPayLines()
    {
        // Bonus spins pay three times the normal amount.
        int BonusDeltaWin = IsBonusGameActive() ? 3 : 1;
        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();

        for (int I = 0; I < m_ActivePayLinesCount; I++)
        {
            List<int> SymbolIndices = new List<int>();
            List<CSymbolCloverOfFortune> Icons = new List<CSymbolCloverOfFortune>();
            List<int> WildSymbolIndices = new List<int>();
            List<CSymbolCloverOfFortune> WildIcons = new List<CSymbolCloverOfFortune>();

            Vector2[] Cells = PayLinesConfig.GetLineCells(I);
            int CellStartIndex = CheckType == ECheckPayLinesType.LeftToRight ? 0 : Cells.Length - 1;

            bool bContainsWild = false;
            CSymbolCloverOfFortune StartSymbol = m_Symbols[(int)Cells[CellStartIndex].x, (int)Cells[CellStartIndex].y];
            ESymbolTypeCSlotMachineCloverOfFortune PreviousSymbolType = StartSymbol.GetSymbolType();
            // A wild at the start leaves the target type open (ST_INVALID) until the first
            // non-wild symbol fixes it.
            ESymbolTypeCSlotMachineCloverOfFortune CheckSymbolType = (PreviousSymbolType == ESymbolTypeCSlotMachineCloverOfFortune.ST_WILD) ? ESymbolTypeCSlotMachineCloverOfFortune.ST_INVALID : PreviousSymbolType;

            SymbolIndices.Add(CellStartIndex);
            Icons.Add(StartSymbol);
            if (PreviousSymbolType == ESymbolTypeCSlotMachineCloverOfFortune.ST_WILD)
            {
                WildSymbolIndices.Add(CellStartIndex);
                WildIcons.Add(StartSymbol);
                bContainsWild = true;
            }

            for (int CellIndex = 1; CellIndex < Cells.Length; CellIndex++)
            {
                int CurrentCellindex = CheckType == ECheckPayLinesType.LeftToRight ? CellIndex : CellStartIndex - CellIndex;
                CSymbolCloverOfFortune CurrentSymbol = m_Symbols[(int)Cells[CurrentCellindex].x, (int)Cells[CurrentCellindex].y];

                ESymbolTypeCSlotMachineCloverOfFortune CurrentSymbolType = CurrentSymbol.GetSymbolType();
                // A scatter ends the run, and a scatter at the start leaves a run of one.
                if (CurrentSymbolType == ESymbolTypeCSlotMachineCloverOfFortune.ST_SCATTER ||
                    CheckSymbolType == ESymbolTypeCSlotMachineCloverOfFortune.ST_SCATTER)
                    break;

                // A different non-wild symbol ends the run; wilds always extend it.
                if (CheckSymbolType != ESymbolTypeCSlotMachineCloverOfFortune.ST_INVALID &&
                    CheckSymbolType != CurrentSymbolType &&
                    CurrentSymbolType != ESymbolTypeCSlotMachineCloverOfFortune.ST_WILD)
                    break;

                // StartSymbol becomes the latest non-wild symbol, and its pay table prices the
                // run.
                if (CurrentSymbolType != ESymbolTypeCSlotMachineCloverOfFortune.ST_WILD) 
                {
                    CheckSymbolType = CurrentSymbolType;
                    StartSymbol = CurrentSymbol;
                }
                else
                    bContainsWild = true;

                SymbolIndices.Add(CurrentCellindex);
                Icons.Add(CurrentSymbol);

                // Wilds are added here only while every symbol so far has been wild, so this list
                // holds the leading all-wild run. For W W A A B the wild run is 2, the main run is
                // W W A A with type A, and it contains a wild.
                if (CurrentSymbolType == ESymbolTypeCSlotMachineCloverOfFortune.ST_WILD &&
                    WildSymbolIndices.Count == CellIndex)
                {
                    WildSymbolIndices.Add(CurrentCellindex);
                    WildIcons.Add(CurrentSymbol);
                }
            }

            int winLineSize = SymbolIndices.Count;
            int minSize = StartSymbol.GetMinSize();

            int WildWinLineSize = WildSymbolIndices.Count;
            int ReelsCount = GetReelsCount();

           // With leading wilds, the pure-wild run is compared against the wild symbol's own
           // minimum; this local ReelsCount hides the class member.
           if (WildWinLineSize != 0)
                ReelsCount = WildIcons[0].GetMinSize();

            // The line is skipped only if neither the mixed run nor the pure-wild run reaches its
            // minimum.
            if (winLineSize < minSize && WildWinLineSize < ReelsCount)
                continue;

            // Any wild in the run doubles the pay. With a hypothetical cost of 10, bet 2 and a
            // bonus spin: 10 × 2 × 2 × 3 = 120.
            int WildMultiplier = bContainsWild ? 2 : 1;
            int WinSum = StartSymbol.GetCost(winLineSize) * GetBet() * WildMultiplier * BonusDeltaWin;

            int WildWinSum = 0;
            if (WildWinLineSize != 0)
                WildWinSum = WildIcons[0].GetCost(WildWinLineSize) * GetBet() * BonusDeltaWin;

            // Pays the higher of the mixed run and the pure-wild run; on a tie the pure-wild run
            // is used.
            if (WinSum > WildWinSum)
            {
                float ShowTime = WonEffectTime;
                EWonType WonType = EWonType.WT_BASE;
                // An all-wild run never set a type, so the wild clips are used; the clip lists are
                // indexed by symbol type value.
                if (CheckSymbolType == ESymbolTypeCSlotMachineCloverOfFortune.ST_INVALID) CheckSymbolType = ESymbolTypeCSlotMachineCloverOfFortune.ST_WILD;
                AudioClip IconsWonClip = IconsWonShort[(int)CheckSymbolType];

                // Runs of 3–4 use the middle clip, runs of 5 or more use the long clip with the
                // extra effect and its longer show time.
                if (winLineSize > ShortWonEffectIconCount &&
                    winLineSize < ExtraWonEffectIconCount)
                {
                    ShowTime = WonEffectTime;
                    WonType = EWonType.WT_BASE;
                    IconsWonClip = IconsWonMiddle[(int)CheckSymbolType];
                }
                else if (winLineSize >= ExtraWonEffectIconCount)
                {
                    ShowTime = ExtraWonEffectTime;
                    WonType = EWonType.WT_EXTRA;
                    IconsWonClip = IconsWonLong[(int)CheckSymbolType];
                }
                SetGreyscaleIconMode();

                foreach (var Icon in Icons)
                {
                    Icon.ShowWonEffect(WonType);
                }

                m_WonLines.Add(new CWonLineCloverOfFortune(WinSum, m_PayLines[I], SymbolIndices, Icons, ShowTime, WonType, m_Audio, IconsWonClip));
                m_WinSum += WinSum;
            }
            else
            {
                // The effect plays on the whole run, but the recorded line holds only the wild
                // cells and the wild pay.
                SetGreyscaleIconMode();
                AudioClip IconsWonClip = IconsWonShort[(int)ESymbolTypeCSlotMachineCloverOfFortune.ST_WILD];

                if (WildWinLineSize > ShortWonEffectIconCount && WildWinLineSize < ExtraWonEffectIconCount)
                {
                    IconsWonClip = IconsWonMiddle[(int)ESymbolTypeCSlotMachineCloverOfFortune.ST_WILD];
                }
                else if (WildWinLineSize >= ExtraWonEffectIconCount)
                {
                    IconsWonClip = IconsWonLong[(int)ESymbolTypeCSlotMachineCloverOfFortune.ST_WILD];
                }

                foreach (var Icon in Icons)
                {
                    Icon.ShowWonEffect(EWonType.WT_BASE);
                }

                m_WonLines.Add(new CWonLineCloverOfFortune(WildWinSum, m_PayLines[I], WildSymbolIndices, WildIcons, WonEffectTime, EWonType.WT_BASE, m_Audio, IconsWonClip));
                m_WinSum += WildWinSum;
            }
        }

        // check scatters
        {
            // Scatters are counted anywhere on the grid, not on paylines; their indices are simply
            // 0..n-1.
            List<Vector2> ScatterCells = new List<Vector2>();
            List<int> ScatterSymbolIndices = new List<int>();
            List<CSymbolCloverOfFortune> ScatterIcons = new List<CSymbolCloverOfFortune>();

            int CurrentScatters = 0;
            for (int ReelIndex = 0; ReelIndex < ReelsCount; ReelIndex++)
            {
                for (int SymbolIndex = 0; SymbolIndex < SymbolsCount; SymbolIndex++)
                {
                    CSymbolCloverOfFortune Symbol = m_Symbols[ReelIndex, SymbolIndex];
                    if (Symbol.GetSymbolType() != ESymbolTypeCSlotMachineCloverOfFortune.ST_SCATTER)
                        continue;

                    ScatterCells.Add(new Vector2(ReelIndex, SymbolIndex));
                    ScatterIcons.Add(Symbol);
                    ScatterSymbolIndices.Add(CurrentScatters++);
                }
            }

            // Pays once the count reaches the scatter's minimum size; the pay also scales with the
            // number of active lines.
            if (ScatterIcons.Count > 0 && ScatterIcons[0].GetMinSize() <= CurrentScatters)
            {
                SetGreyscaleIconMode();
                CPayLine PayLine = CreateScatterLine(ScatterCells);
                int WinSum = ScatterIcons[0].GetCost(CurrentScatters) * GetBet() * m_ActivePayLinesCount * BonusDeltaWin;

                AudioClip IconsWonClip = (CurrentScatters >= 3) ? IconsWonScatterLong : IconsWonScatter;

                // Three or more scatters form a WT_SCATTER line that starts the bonus game when
                // its display ends, so Take and Risk are locked; fewer pay as an ordinary line.
                if (CurrentScatters >= 3)
                {
                    m_WonLines.Add(new CWonLineCloverOfFortune(WinSum, PayLine, ScatterSymbolIndices, ScatterIcons, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, IconsWonClip));
                    TakeButton.interactable = false;
                    RiskButton.interactable = false;
                }
                   
                else
                {
                    m_WonLines.Add(new CWonLineCloverOfFortune(WinSum, PayLine, ScatterSymbolIndices, ScatterIcons, ScatterEffectTime, EWonType.WT_BASE, m_Audio, IconsWonClip));
                    foreach (var Icon in ScatterIcons)
                    {
                        Icon.ShowWonEffect(EWonType.WT_BASE);
                    }
                }

                m_WinSum += WinSum;
            }
        }

        // The total is shown and saved before deciding what happens next.
        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);

        SavePlayerStates();

        // In the base game, credits that cannot cover a minimal bet end the game here.
        if (!m_IsTournamentActive && !CheckCredits())
            return;
        if (m_IsBonusGameActive)
            m_BonusGame.SetWinText(m_WinSum);

        // A spin with no win in a tournament that has no spins left ends it.
        if (m_WonLines.Count == 0 && !CheckTournamentsGame())
            return;

        if (!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }

        // With wins, the display cycle starts and Take and Risk are offered on manual play.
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
        else
        {
            // Without wins: the bonus game goes on or finishes after the zero delay, and auto mode
            // takes the zero win and spins again after AutoSpinTimeout.
            if (m_IsBonusGameActive)
            {
                float DeltaTime = CheckBonusGameIcon();
                StartCoroutine(DelayAction(DeltaTime, () => { OnBonusEffectFinished();}));
            }
            else if (m_IsAutoSpin)
            {
                TakeWin();
                StartCoroutine(DelayAction(AutoSpinTimeout, () => { StartSpin(); }));
            }
        }
    }

    /// <summary>
    /// Greys every landed symbol only in grayscale mode, and only before the first win line is
    /// added, so it runs once per scoring.
    /// </summary>
    private void SetGreyscaleIconMode()
    {
        //проверка на эффект серого
        if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
            return;

        foreach (CSymbolCloverOfFortune symbol in m_Symbols)
        {
            if (symbol != null)
                symbol.SetGrayScaleMode();
        }
    }

    /// <summary>
    /// Starts a pass from the first win line and pauses the bonus background music while the wins
    /// are shown.
    /// </summary>
    private void ShowAllWonEffects()
    {
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0.0f;
        m_WonLinesIndex = 0;
        if (m_IsBonusGameActive)
            m_BonusBackAudio.Pause();
        ShowWonEffect();
    }

    /// <summary>
    /// Stops the main audio, clears outlines and label colours on every pay line, resets every
    /// landed symbol, and hides every recorded win line.
    /// </summary>
    private void HideAllWonEffects()
    {
        if (m_Audio.isPlaying)
            m_Audio.Stop();

        foreach (var PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }

        foreach (CSymbolCloverOfFortune symbol in m_Symbols)
        {
            if (symbol != null)
            {
                symbol.SetBaseColor();
                symbol.HideWonEffect();
            }
        }

        if (m_WonLines != null)
        {
            foreach (var WonLine in m_WonLines)
                WonLine.HideWonEffect(false);
        }
    }

    private void ShowWonEffect()
    {
        // Darkens everything, then highlights one line for its own show time on the first pass, or
        // for 1 second on later passes.
        SetDarkColor();

        CWonLineCloverOfFortune WonLine = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = m_IsWonEffectShowFirstTime ? WonLine.GetShowTime() : WonEffectShowSecondTime;

        // A scatter line first clears the effects of all symbols so that only the scatters stand
        // out.
        if (WonLine.IsScatter())
        {
            foreach (CSymbolCloverOfFortune symbol in m_Symbols)
                symbol.HideWonEffect();
        }

        WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Called by Update when a line's time has passed; it moves to the next line, or at the end of
    /// the list decides what follows the cycle.
    /// </summary>
    private void HideWonEffect()
    {
        m_WonEffectTime = 0.0f;
        bool bIsScatter = m_WonLines[m_WonLinesIndex].IsScatter();

        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        ++m_WonLinesIndex;

        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
            return;
        }

        m_IsWonEffectEnabled = false;
        // Remembers whether this was the first pass, because only the end of the first pass starts
        // the blinking of Take and Risk.
        bool IsDarkWonEffect = m_IsWonEffectShowFirstTime;
        m_IsWonEffectShowFirstTime = false;
        m_WonLinesIndex = 0;

        foreach (var PayLine in m_PayLines)
        {
            PayLine.HideOutLines();
            PayLine.SetLabelBaseColor();
        }

        if (m_IsBonusGameActive)
            m_BonusBackAudio.Play();

        // If the final line was a scatter line, the bonus game starts or grows: 10 spins on entry,
        // or 3 left plus 10 = 13 during a bonus game. The bonus panel takes over the flow.
        if (bIsScatter)
        {
            SetDarkColor();
            if (!m_IsBonusGameActive)
            {
                m_BonusSpinCount = BonusSpinCount;
            }
            else
                m_BonusSpinCount += BonusSpinCount;

            m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
            
            if (m_IsTournamentActive && !m_IsBonusGameActive)
                m_TournamentGame.SetUIVisible(false, true);

            m_IsBonusGameActive = true;

            SavePlayerStates();

            return;
        }

        // After the wins of a bonus spin, the next bonus step follows after the zero delay.
        if (m_IsBonusGameActive)
        {
            float DeltaTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(DeltaTime, () => { OnBonusEffectFinished(); }));
        }
        else if (m_IsAutoSpin)
        {
            // Auto mode takes the win and spins again, unless the tournament has just ended.
            TakeWin();
            /*если закончилась игра (турнирный) цикл останавливаем*/
            if (!CheckTournamentsGame())
                return;
            StartCoroutine(DelayAction(AutoSpinTimeout, () => { StartSpin(); }));
        }
        else
        {
            // Manual play replays the cycle until Take or Risk.
            ShowAllWonEffects();

            if (IsDarkWonEffect)
                PlayWaitingTakeWon();
        }
    }

    // ***** effects *****
    private void SetDarkColor()
    {
        // In grayscale mode every landed symbol is darkened; pay line labels are darkened in every
        // mode.
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolCloverOfFortune symbol in m_Symbols)
            {
                symbol.SetDarkColor();
            }
        }

        foreach (var PayLine in m_PayLines)
        {
            PayLine.SetLabelDarkColor();
        }
    }

    /// <summary>
    /// Shows the bonus panel in its finished state and clears the free spins. Take and Risk then
    /// wait while auto is hidden, and OnHidedBonusPanel handles the rest.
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
    /// Runs the callback after the given seconds of scaled time; it stops if this component's
    /// coroutines are stopped.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    /// <summary>
    /// Saves state and returns zero, so the callers that wait on it continue at once.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        SavePlayerStates();

        return 0.0f;
    }

    //выполняется после затемнения бонусных иконок при появлении бонусных иконок (с задержкой)
    private void OnBonusEffectFinished()
    {
        // Finishes the bonus game when no free spins remain; otherwise starts the next one.
        bool bCanAddFreeSpin = m_BonusSpinCount > 0;
        if (!bCanAddFreeSpin)
        {
            FinishBonusGame();
        }
        else
            StartSpin();
    }

    /// <summary>
    /// Enables Take and Risk and restarts the blink loop, stopping the earlier rescheduling
    /// coroutine so that only one loop continues.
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
    private bool m_IsWaitingEnabled = false;
    private Coroutine m_WaitingCoroutine;

    /// <summary>
    /// Schedules four sprite steps at 0, 0.5, 1.0 and 1.5 s: even steps light Take and dim Risk,
    /// odd steps do the reverse. It then plays the sound and reschedules itself every 2 s while
    /// waiting is on.
    /// </summary>
    private void PlayWaitingEffect()
    {
        if (!m_IsWaitingEnabled)
            return;
        //эффект подсвечивания
        float DeltaTime = 0.0f;
        const int maxStep = 4;
        for (int I = 0; I < maxStep; I++)
        {
            DeltaTime = (PlayWaitingEffectTime / maxStep) * I;
            bool IsTakeEnabled = (I % 2 == 0);
            // Steps already scheduled still fire after the loop stops, but SetTakeRiskButtonSprite
            // ignores them once waiting is off.
            StartCoroutine(DelayAction(DeltaTime, () => { SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled); }));
        }
        m_Audio.PlayOneShot(WaitingTakeWon);
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () => { PlayWaitingEffect(); }));
    }

    private void StopWaitingEfect()
    {
        // Both sprites are reset to enabled before the flag is cleared, because the setter ignores
        // calls when waiting is off.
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

    // **************** STATES **************//

    public override void SavePlayerStates()
    {
        //базовый режим
        if (!m_IsTournamentActive)
        {
            // Base mode keeps bonus state in ObscuredPrefs and lines, bet, win and credits through
            // UserManager; tournament state goes to the tournament game instead.
            ObscuredPrefs.SetBool("IsBonusGameActive", m_IsBonusGameActive);
            ObscuredPrefs.SetInt("BonusIconType", (int)m_BonusIconType);
            ObscuredPrefs.SetInt("BonusSpinCount", m_BonusSpinCount);

            ObscuredPrefs.Save();

            UserManager.Instance.SetLinesCount(m_ActivePayLinesCount);
            UserManager.Instance.SetBetIndex(m_BetLineIndex);

            UserManager.Instance.SetWinSum(m_WinSum);

            UserManager.Instance.SaveUserStates(m_Credits);
        }
        else//турнирый
        {
            m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, (int)m_BonusIconType, m_BonusSpinCount);
        }
    }

    private void LoadPlayerStates()
    {
        // Which save to read depends on the stored tournament flag.
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

        if (!m_IsTournamentActive)
        {
            m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
            // Active lines always start at UserManager.MaxLines; the saved line count is not read
            // here.
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;

            m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;
            
            m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
            m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : -1;
            m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
        }
        else
        {
            //турнирный
            CCurrentTournamentData data = UserManager.Instance.GetCurrentTournament();
            //устанавливаем дефолт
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

    private void TryShowVideoAds()
    {
        // Shows at most one video per finished bonus game, and only if an ads system is linked.
        if (!m_WasBonusGamePlaing)
            return;

        m_WasBonusGamePlaing = false;

        if (m_AdsSystem != null)
            m_AdsSystem.ShowVideo();
    }

    /// <summary>
    /// Accepts at most one click per ButtonDisabledTime seconds; an accepted click resets the
    /// timer.
    /// </summary>
    private bool IsButtonClickEnabled()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
            return false;

        m_ButtonDisabledTimeout = 0.0f;

        return true;
    }

    private void SetTournamentsWin(int _Win)
    {
        // Tournament calls are made only while a tournament is active.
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

    //ставим проверку турнирного, если закончились игры препятствуем запуску нового барабана
    private bool CheckTournamentsGame()
    {
        // Outside tournaments, or during a bonus game, this always returns true; otherwise it
        // stops auto mode and ends the game when no more spins are allowed.
        if (m_IsTournamentActive && !m_IsBonusGameActive && !m_TournamentGame.CanContinueGame())
        {
            //прерываем - автоспин
            m_IsAutoSpin = false;
            GameOver();
            return false;
        }
        return true;
    }

    public override void OnTournamentTimeFinushed()
    {
        //если кончилось время, мы завершаим цикл только в случаи если мы не находимся в анимации, бонусной игре или простом спине
        if (m_WonLinesIndex >= m_WonLines.Count && m_SpinedSymbolsCount <= 0 && !m_IsBonusGameActive)            
            CheckTournamentsGame();
    }
}
