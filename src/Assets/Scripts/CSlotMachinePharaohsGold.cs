/*
 * Runs a slot machine scene with paid base spins, free bonus spins, a double-or-nothing risk game
 * and a tournament mode. Start sets the anti-cheat prefs key, then LoadPlayerStates restores
 * credits, bet, unclaimed win and bonus state, either from ObscuredPrefs or from the current
 * tournament, before Init builds pay lines, reels and subsystems. Each spin starts the reels,
 * which report landed symbols through OnSymbolFinished into the m_Symbols grid and count down
 * m_SpinedSymbolsCount through OnSymbolStopped. When that count reaches zero, CheckPayLines builds
 * m_WonLines, and Update then cycles their effects through HideWonEffect until the player takes or
 * risks the win, auto spin continues, or a scatter line opens free spins. SavePlayerStates runs
 * after most state changes, so a resumed scene continues a bonus game or banks a leftover win.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Start reads this AudioSource into m_Audio for every reel, win and risk sound, so the component
/// has to be present.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachinePharaohsGold : CSlotMachineBase
{
    /// <summary>
    /// LeftToRight reads each line from its first cell; any other value reads it from its last cell
    /// and also reverses the order in which StartSpin launches the reels.
    /// </summary>
    public ECheckPayLinesType CheckType;
    /// <summary>
    /// Used as the bet index only when no "BetIndex" key has been saved yet.
    /// </summary>
    public int DefaultBetIndex;
    /// <summary>
    /// InitReels reads indices 0 to ReelsCount - 1 from this array and from BonusReel, so each
    /// needs at least ReelsCount entries.
    /// </summary>
    public CReelPharaohsGold[] BaseReel;
    public CReelPharaohsGold[] BonusReel;
    /// <summary>
    /// Template that InitPayLines clones once per configured line and that CreateScatterLine clones
    /// for each scatter win.
    /// </summary>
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
    /// Starting credits when no "Credits" key exists; tournaments always start from this value.
    /// </summary>
    public int DefaultCredits = 1000;
    /// <summary>
    /// Bet per line for each bet index; m_BetLineIndex must stay inside it, which SetBetLineIndex
    /// enforces.
    /// </summary>
    public int[] BetLineConfig;
    public CBonusGamePharaohsGold m_BonusGame;
    public CRiskGamePharaohsGold m_RiskGame;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;
    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;
    /// <summary>
    /// Start overwrites RandMin and RandMax from UserManager. Unity's integer Random.Range excludes
    /// the maximum, so -5 and 5 give offsets from -5 to 4.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;
    /// <summary>
    /// Percent chance that a bonus spin keeps its natural offset: a roll of 0 to 99 at or above
    /// this value replaces the offset with one that avoids scatters, so 2 keeps 2 rolls in 100.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;
    /// <summary>
    /// Reel n starts n times this delay after the first one; with 0.4 the fourth reel to start
    /// waits 1.2 seconds.
    /// </summary>
    public float ReelDelayTime = 0.4f;
    public float ShowStopSpinButtonTimeOut = 1.6f;
    /// <summary>
    /// Free spins granted when a scatter line finishes showing; a retrigger during a bonus game
    /// adds them to those left.
    /// </summary>
    public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    public float AutoSpinTimeout = 0.5f;
    /// <summary>
    /// Wait before a scene change, which gives the BackClose click sound time to play.
    /// </summary>
    public float ExitTimeout = 1.0f;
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
    /// Indexed by scatter count minus one when a reel lands with a scatter that can still lead to
    /// three.
    /// </summary>
    public List<AudioClip> Scatters;
    /// <summary>
    /// These three lists are indexed by the integer value of the symbol type, so each needs an
    /// entry for every symbol type that can pay, ST_WILD included.
    /// </summary>
    public List<AudioClip> IconsWonShort;
    public List<AudioClip> IconsWonMiddle;
    public List<AudioClip> IconsWonLong;
    public AudioClip IconsWonScatter;
    public AudioClip IconsWonScatterLong;
    public AudioClip RiskWon;
    public AudioClip RiskLost;
    public AudioClip WaitingTakeWon;
    public GameObject BonusBackgroundGroup;
    public CAdsSystem m_AdsSystem;
    public GameObject DebugPanel;

    /// <summary>
    /// Points at either m_Reels_Base or m_Reels_Bonus; SetCurrentReel switches it, and every spin
    /// and stop goes through it.
    /// </summary>
    CReelPharaohsGold[] m_Reels;
    CReelPharaohsGold[] m_Reels_Base;
    CReelPharaohsGold[] m_Reels_Bonus;
    CPayLine[] m_PayLines;
    /// <summary>
    /// Landed symbols as [reel, row]; cells stay null until a reel first reports a symbol there,
    /// which is why HideAllWonEffects checks for null.
    /// </summary>
    CSymbolPharaohsGold[,] m_Symbols;
    /// <summary>
    /// Sum of the symbols that the reels report from StartSpin, counted down by OnSymbolStopped;
    /// zero or less means no reel is moving, and UpdateBetLineControls uses that to unlock the bet
    /// buttons.
    /// </summary>
    int m_SpinedSymbolsCount;
    /// <summary>
    /// Per reel, how many visible rows have reported a landed symbol; at SymbolsCount the reel's
    /// column is complete.
    /// </summary>
    int[] m_SpinedReels;
    /// <summary>
    /// Per row counters that the label offset methods increase on each call, so each further label
    /// on a row gets the next position.
    /// </summary>
    int[] m_LeftLabelPositionYOffsets;
    int[] m_RightLabelPositionYOffsets;
    List<CWonLinePharaohsGold> m_WonLines;
    int m_WonLinesIndex;
    bool m_IsWonEffectEnabled;
    /// <summary>
    /// Time since the last accepted click; IsButtonClickEnabled rejects clicks until it reaches
    /// ButtonDisabledTime.
    /// </summary>
    float m_ButtonDisabledTimeout;
    float m_WonEffectTime;
    float m_EffectTimeout;
    bool m_CanShowStopSpinButton;
    float m_ShowStopSpinButtonTime;
    bool m_IsAutoSpin;
    /// <summary>
    /// Set when a bonus game finishes and cleared by the next paid spin or by TryShowVideoAds,
    /// which shows a video only while it is set.
    /// </summary>
    bool m_WasBonusGamePlaing;
    bool m_IsRiskGameActive;
    int m_ScatterCount;
    /// <summary>
    /// Allows the scatter extension in OnSymbolFinished to happen at most once per spin; StopSpin
    /// also clears it.
    /// </summary>
    bool m_CanContinueSpin;
    /// <summary>
    /// While set, the take and risk buttons flash; m_WaitingCoroutine holds the pending repeat of
    /// that flashing.
    /// </summary>
    bool m_IsWaitingEnabled;
    Coroutine m_WaitingCoroutine;
    AudioSource m_Audio;
    AudioSource m_BonusBackAudio;
    [HideInInspector]
    public AudioSource m_ButtonsAudio;

    public CTournamentGame m_TournamentGame;
    // кол-во иконок, при котором применяются короткие эффекты
    int ShortWonEffectIconCount = 2;
    // кол-во иконок, при котором применяются расширенные эффекты
    int ExtraWonEffectIconCount = 5;
    // время блокировки кликов по кнопкам
    float ButtonDisabledTime = 0.3f;
    // время показа выигрыша со второго раза
    float WonEffectShowSecondTime = 1.0f;
    // время показа базового эффекта выигрыша
    float WonEffectTime = 2.0f;
    // время показа расширенного эффекта выигрыша
    float ExtraWonEffectTime = 4.0f;
    // время показа эффекта блоков
    float ScatterEffectTime = 6.0f;

    // при первом показе выигрыша эффекты иконок отображаются полностью, при втором - только первые кадры анимации
    bool m_IsWonEffectShowFirstTime = true;

    /// <summary>
    /// World size of one reel cell; CoordToPos and the label offsets are measured in it.
    /// </summary>
    static public Vector2 CellSize = new Vector2(1.4f, 1.28f);
    /// <summary>
    /// Label slots per cell height: with a cell height of 1.28 each label step is 0.256.
    /// </summary>
    static public int LabelOnSymbol = 5;

    /// <summary>
    /// Money, bet and bonus values use obscured types, so they are not held as plain numbers in
    /// memory.
    /// </summary>
    ObscuredInt m_Credits = 0;

    // индекс ставки на комбинацию
    ObscuredInt m_BetLineIndex = 0;

    // кол-во активных линий
    ObscuredInt m_ActivePayLinesCount = 0;

    // выигрыш
    ObscuredInt m_WinSum = 0;

    // сейчас играется бонус игра
    ObscuredBool m_IsBonusGameActive = false;

    // показанная иконка бонус игры
    ObscuredInt m_BonusIconType = -1;

    // кол-во вращений барабанов в бонус игре
    ObscuredInt m_BonusSpinCount = 0;

    // время ожидания после выигрыша (мигание кноки)
    float PlayWaitingEffectTime = 2.0f;

    /// <summary>
    /// Only ET_Grayscale is assigned here; it enables the grey and dark symbol tinting in
    /// SetGreyscaleIconMode and SetDarkColor.
    /// </summary>
    EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    // Флаг - сейчас идёт турнир
    public ObscuredBool m_IsTournamentActive = false;
    // Ставка турнира
    int m_TournamentBet = 10;

    /// <summary>
    /// Unity entry point; its steps must run in this order, because LoadPlayerStates needs the
    /// crypto key and Init needs the loaded state.
    /// </summary>
    void Start()
    {
		if (m_AdsSystem != null)
		{
			m_AdsSystem.ShowBanners();
		}
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Frame rate is held at 10 while the scene sets up, and Init raises it back at its end.
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 10;

		// Each named camera must exist in the scene; GameObject.Find returns null otherwise and
		// the GetComponent call throws.
		GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

		m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

		// Spin randomness and the bonus scatter chance come from UserManager and replace the
		// inspector values.
		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

		// The key has to be set before any ObscuredPrefs read in LoadPlayerStates.
		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
        LoadPlayerStates();    
        Init();
	}

    /// <summary>
    /// Pay lines are built before the reels because UpdateBetLineControls and
    /// SetBaseGameControlsVisible below walk m_PayLines.
    /// </summary>
    void Init()
    {
        InitPayLines();
        
        InitReels();
        InitSymbols();
        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);
        m_MenuInfo.Init(this);

        // In a tournament the bet and line controls are hidden, since the bet is fixed by the
        // tournament.
        SetBaseGameControlsVisible(!m_IsTournamentActive);

        // Resumes a saved bonus game: with spins left it restores the bonus UI and starts a free
        // spin at once; with none left it drops the flag and shows the base reels.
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

        // A win left unclaimed in a previous session is banked now unless a bonus game is running;
        // for example 1000 credits and a saved win of 50 become 1050.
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
        
        // Created only after the possible resumed StartSpin above, whose HideAllWonEffects call
        // allows a null list; results are evaluated in a later frame, after this line has run.
        m_WonLines = new List<CWonLinePharaohsGold>();
        m_IsAutoSpin = false;
        m_ScatterCount = 0;

		// Restores normal rendering after the reduced setup frame rate set in Start.
		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}
    
    /// <summary>
    /// Runs the click debounce timer, the delayed stop spin button and the timing of the won line
    /// currently shown.
    /// </summary>
    void Update()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            m_ButtonDisabledTimeout += Time.deltaTime;
        }

        // For manual spins the stop button appears only after ShowStopSpinButtonTimeOut seconds of
        // spinning.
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

        if (!m_IsWonEffectEnabled)
        {
            return;
        }

        // Once the current won line has been shown longer than m_EffectTimeout, HideWonEffect
        // moves on to the next one.
        m_WonEffectTime += Time.deltaTime;
        if (m_WonEffectTime > m_EffectTimeout)
        {
            HideWonEffect();
        }
    }

    /// <summary>
    /// Starts one spin. A bonus spin uses up one free spin, a tournament spin is handled by the
    /// tournament game, and any other spin costs bet times active lines, for example 5 times 10
    /// lines is 50 credits.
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
        // The stop button timer and the Auto button are only set up for manual spins outside a
        // bonus game.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0.0f;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;

        int ReelLength = m_Reels.Length;
        for (int ReelIndex = 0; ReelIndex < ReelLength; ++ReelIndex)
        {
            // smi is the reel launched ReelIndex-th; with right to left checking the last reel
            // starts first and gets no delay.
            int smi = (CheckType == ECheckPayLinesType.LeftToRight) ? ReelIndex : ReelLength - 1 - ReelIndex;

            int SpinOffset = UnityEngine.Random.Range(RandMin, RandMax);
            // In bonus spins, unless the roll falls below ChanceGetScatterInBonusGame, the reel
            // adjusts the offset so no scatter lands.
            if(m_IsBonusGameActive && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            {
                SpinOffset = m_Reels[smi].GetSpinOffsetWithoutScatter(SpinOffset);
            }

            // Each reel returns how many symbols it will report as stopped; the total is what
            // OnSymbolStopped counts down.
            m_SpinedSymbolsCount += m_Reels[smi].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * ReelIndex, SpinOffset);
            m_SpinedReels[ReelIndex] = 0;
        }

        UpdateBetLineControls();
        // Saves right after the credit deduction or free spin use, before the result is known.
        SavePlayerStates();
        if (!m_IsBonusGameActive)
        {
            m_Audio.PlayOneShot(ReelSpin);
        }
    }

    /// <summary>
    /// Stops every reel at once and blocks the scatter extension, so OnSymbolFinished cannot
    /// restart reels after this call.
    /// </summary>
    public void StopSpin()
    {
        m_Audio.Stop();
        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;
        m_CanContinueSpin = false;

        foreach (var ReelIterator in m_Reels)
        {
            ReelIterator.StopSpin();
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
    /// In a tournament every index gives the fixed tournament bet, so the bet index has no effect
    /// there.
    /// </summary>
    public int GetBetByIndex(int BetIndex)
    {
        if(!m_IsTournamentActive)
        {
            return BetLineConfig[BetIndex];
        }
        return m_TournamentBet;
    }

    public override bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    public void SetBonusIconType(ESymbolTypePharaohsGold _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypePharaohsGold GetBonusIconType()
    {
        return (ESymbolTypePharaohsGold)((int)m_BonusIconType);
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    /// <summary>
    /// Both reel sets get initialized, parented to the machine and moved by a random offset; only
    /// the set that matches the restored bonus state stays visible.
    /// </summary>
    void InitReels()
    {
        m_Reels_Base = new CReelPharaohsGold[ReelsCount];
        m_Reels_Bonus = new CReelPharaohsGold[ReelsCount];
        m_SpinedReels = new int[ReelsCount];
        
        for (int ReelIndex = 0; ReelIndex < ReelsCount; ++ReelIndex)
        {
            CReelPharaohsGold Reel = BaseReel[ReelIndex];
            Reel.Init(this, ReelIndex);
            Reel.GetComponent<Transform>().SetParent(transform);
            
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            
            m_Reels_Base[ReelIndex] = Reel;
        }

        for (int ReelIndex = 0; ReelIndex < ReelsCount; ++ReelIndex)
        {
            CReelPharaohsGold Reel = BonusReel[ReelIndex];
            Reel.Init(this, ReelIndex);
            Reel.GetComponent<Transform>().SetParent(transform);
            
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            
            m_Reels_Bonus[ReelIndex] = Reel;
        }

        SetCurrentReel(m_IsBonusGameActive);
    }

    /// <summary>
    /// Switching only changes which array m_Reels uses and activates or deactivates the symbol
    /// objects of each set.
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

    void SetVisibleStatusReel(CReelPharaohsGold[] ReelList, bool IsVisible)
    {
        foreach(CReelPharaohsGold Reel in ReelList)
        {
            foreach(CSymbolPharaohsGold Symbol in Reel.m_Symbols)
            {
                Symbol.gameObject.SetActive(IsVisible);
            }
        }
    }

    /// <summary>
    /// Resets the label offset counters of every row to zero, then creates one pay line per
    /// configured line; the sixth Init argument is false here and true in CreateScatterLine.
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

        // создание и инициализация матрицы линий
        int PayLinesCount = PayLinesConfig.GetLinesCount();

        m_PayLines = new CPayLine[PayLinesCount];
        for (int i = 0; i < PayLinesCount; ++i)
        {
            CPayLine NewPayLine = Instantiate(PayLineBase);
            NewPayLine.Init(this
                , i
                , PayLinesCount
                , PayLinesConfig.GetLineColor(i)
                , PayLinesConfig.GetLineCells(i)
                , false
                , PayLinesConfig.LeftLabelX
                , PayLinesConfig.RighLabelX
                , true
                , true
            );
            NewPayLine.GetComponent<Transform>().SetParent(transform);
            m_PayLines[i] = NewPayLine;
        }
    }

    /// <summary>
    /// Builds a pay line through the given scatter cells with index and count 0 and the scatter
    /// color; each call instantiates a new object.
    /// </summary>
    CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine NewPayLine = Instantiate(PayLineBase);
        NewPayLine.Init(this
            , 0
            , 0
            , PayLinesConfig.GetScatterColor()
            , _Cells.ToArray()
            , true
            , PayLinesConfig.LeftLabelX
            , PayLinesConfig.RighLabelX
            , true
            , true
        );
        NewPayLine.GetComponent<Transform>().SetParent(transform);
        return NewPayLine;
    }

    void InitSymbols()
    {
        m_Symbols = new CSymbolPharaohsGold[ReelsCount, SymbolsCount];
    }

    /// <summary>
    /// Called by a reel for each symbol that lands; only rows 0 to SymbolsCount - 1 are recorded
    /// and counted, so other indices are ignored.
    /// </summary>
    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolPharaohsGold _Symbol)
    {
        if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
        {
            m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
            m_SpinedReels[_ReelIndex]++;
            if (_Symbol.GetSymbolType() == ESymbolTypePharaohsGold.ST_SCATTER)
            {
                m_ScatterCount++;
            }

            int ReelsLength = m_Reels.Length;
            if (m_SpinedReels[_ReelIndex] == SymbolsCount)
            {
                bool TryFindScatter = false;
                for (int i = 0; i < SymbolsCount; ++i)
                {
                    if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypePharaohsGold.ST_SCATTER)
                    {
                        TryFindScatter = true;
                        break;
                    }
                }

                // The landing sound is a scatter sound only if this reel shows a scatter and three
                // scatters are still reachable. For example, with five reels, reel index 2 and one
                // scatter so far: 1 + 5 - 2 - 1 = 3, so Scatters[0] plays.
                bool IsCanAddReel = TryFindScatter && ((m_ScatterCount + ReelsLength - _ReelIndex - 1) >= 3);
                AudioClip SoundClip = IsCanAddReel ? Scatters[m_ScatterCount - 1] : ReelStop;
                m_Audio.PlayOneShot(SoundClip);
                // Once two scatters have landed before the last reel, every higher-indexed reel
                // spins longer: with ScatterSpinTime 1.5 the next reels get 1.5, 2.25 and 3.0
                // seconds, and after the landing sound ends the bonus spin sound replaces it.
                if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < ReelsLength - 1)
                {
                    StartCoroutine(DelayAction(SoundClip.length, () =>
                    {
                        m_Audio.Stop();
                        m_Audio.PlayOneShot(ReelSpinBonus);
                    }));
                    float SpinTimeIterator = ScatterSpinTime;
                    for (int i = _ReelIndex; i < ReelsLength - 1; ++i)
                    {
                        m_Reels[i + 1].СontinueSpin(SpinTimeIterator, ScatterSpinSpeed);
                        SpinTimeIterator += ScatterSpinTime / 2;
                    }
                    m_CanContinueSpin = false;
                }
            }
        }
    }

    /// <summary>
    /// Each stopped symbol lowers the counter; the last one waits out the ReelStop sound before it
    /// evaluates the lines and removes the stop button.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolPharaohsGold _Symbol)
    {
        m_SpinedSymbolsCount--;
        if (m_SpinedSymbolsCount <= 0)
        {
            m_Audio.Stop();
            StartCoroutine(DelayAction(ReelStop.length, () =>
            {
                CheckPayLines();

                StopSpinButton.gameObject.SetActive(false);
                m_CanShowStopSpinButton = false;
            }));
        }
    }

    /// <summary>
    /// Called when the bonus panel closes. A finished bonus game clears the bonus symbol and starts
    /// the take or risk flashing; a continued or newly entered bonus game starts its next free
    /// spin. Auto spin is turned off in every case.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        bool OldBonusGameState = _IsBonusGameActive;
        m_IsBonusGameActive = !_IsBonusGameFinished;
        SavePlayerStates();
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();
        m_IsAutoSpin = false;

        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypePharaohsGold.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else if (OldBonusGameState)
        {
            float DelayActionTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(DelayActionTime, () =>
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

    /// <summary>
    /// A loss sets the win to zero and leaves only the close button. A win doubles it, for example
    /// 40 to 80. A tie keeps the win, and take becomes available again.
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
            m_Audio.PlayOneShot(RiskLost);
        }
        else
        {
            TakeButton.interactable = true;
            PlayWaitingTakeWon();
            
            if (_Result != ERiskResult.RR_DeadHeat)
            {
                m_WinSum = m_WinSum * 2;
                WinText.text = m_WinSum.ToString();
                SetTournamentsWin(m_WinSum);
                m_Audio.PlayOneShot(RiskWon);
            }
        }
        SavePlayerStates();
    }

    /// <summary>
    /// After the risk panel closes, bet and lines may shrink to what the credits allow, and a
    /// tournament may end.
    /// </summary>
    public void OnRiskGameHided()
    {
        CheckCredits();
        CheckTournamentsGame();
    }

    /// <summary>
    /// The three exits wait ExitTimeout for the click sound and shut down ads before they load the
    /// target scene.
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
			// Records this slot as the previous scene in UserManager before switching to the free
			// credits scene.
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
    /// These four handlers only add or subtract one; the setters check the range and the click
    /// debounce.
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
    /// Debug shortcut that grants 5 free spins. The panel is shown with the state from before the
    /// flag is set, and the tournament UI is hidden only when a bonus game is entered fresh.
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
    /// Only sets the auto flag and the buttons; the next spin starts from CheckPayLines or
    /// HideWonEffect once the current results have been handled.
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
        m_CanShowStopSpinButton =  false;
        
        m_ButtonsAudio.PlayOneShot(AutoStart);
    }

    /// <summary>
    /// While a win is being shown, turning auto off brings back the take, risk and spin controls
    /// that auto spin had kept hidden.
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
    
    /// <summary>
    /// Closes an open risk game first, then stops the flashing and banks the win.
    /// </summary>
    public void OnTakeButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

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
    /// Hides the won line effects before the risk panel opens; RiskButton stays disabled until
    /// OnRiskGameFinished turns it back on.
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
    /// Leaves the risk game without banking; both buttons are hidden and re-enabled for the next
    /// win.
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

    // забор выигрыша
    void TakeWin()
    {
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;

        HideAllWonEffects();

        // The addition always happens; sound, display reset and saving follow only for a positive
        // win, for example 950 credits plus a win of 100 give 1050.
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
    /// Lowers the bet first and then the lines until the total fits credits plus unclaimed win. For
    /// example, bets {1,2,5}, index 2, 10 lines and 30 credits go to index 1 with 10 lines. Index 0
    /// is always accepted, so with 5 credits the lines drop to 5. If no line count fits, it ends in
    /// GameOver; in a tournament it always returns true.
    /// </summary>
    bool CheckCredits()
    {
        if(m_IsTournamentActive)
        {
            return true;
        }

        bool IsCreditsEnough = false;
        
        int AllCredits = m_Credits + m_WinSum;
        for (int BetLineIndexIterator = m_BetLineIndex; BetLineIndexIterator >= 0; --BetLineIndexIterator)
        {
            if (GetBetByIndex(BetLineIndexIterator) * m_ActivePayLinesCount <= AllCredits || BetLineIndexIterator == 0)
            {
                m_BetLineIndex = BetLineIndexIterator;
                break;
            }
        }

        for (int ActivePayLinesCountIterator = m_ActivePayLinesCount; ActivePayLinesCountIterator >= 1; --ActivePayLinesCountIterator)
        {
            if (GetBet() * ActivePayLinesCountIterator <= AllCredits)
            {
                m_ActivePayLinesCount = ActivePayLinesCountIterator;
                IsCreditsEnough = true;
                break;
            }
        }

        UpdateBetLineControls();

        if(!IsCreditsEnough)
        {
            GameOver();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Locks every control, then shows the game over menu, or the tournament end menu with the
    /// tournament score.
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
    /// Accepts 1 to m_PayLines.Length; old lines are hidden before the new count is shown, and
    /// ShowLine gets whether the info menu is open.
    /// </summary>
    void SetActivePayLinesCount(int _Count)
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
    /// Changes the bet index only if it lies within BetLineConfig and the click debounce allows it.
    /// </summary>
    void SetBetLineIndex(int _Index)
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
    /// Increases are allowed only when the larger total fits m_Credits alone. For example, bet 2, 9
    /// lines and 19 credits block an extra line, since 2 × 10 = 20. All four buttons stay locked
    /// during auto, bonus, risk, win display, spinning or while a win is unclaimed.
    /// </summary>
    void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        bool CanIncActivePayLines = m_ActivePayLinesCount < m_PayLines.Length && (GetBet() * (m_ActivePayLinesCount + 1)) <= m_Credits;
        bool CanIncBetLevel = m_BetLineIndex < BetLineConfig.Length - 1 && (GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount) <= m_Credits;
        bool IsButtonsEnabled = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled
            && !m_IsRiskGameActive && m_SpinedSymbolsCount <=0 && m_WinSum == 0;

        IncLinesButton.interactable = IsButtonsEnabled && CanIncActivePayLines;
        IncBetLineButton.interactable = IsButtonsEnabled && CanIncBetLevel;
        DecLinesButton.interactable = IsButtonsEnabled && m_ActivePayLinesCount > 1;
        DecBetLineButton.interactable = IsButtonsEnabled && m_BetLineIndex > 0;

        // Lines past the active count are always hidden, whatever was shown before.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; ++i)
        {
            m_PayLines[i].HideLine();
        }
    }

    /// <summary>
    /// Besides hiding the base controls, it hides all pay lines when hiding, because tournament
    /// play does not show them.
    /// </summary>
    void SetBaseGameControlsVisible(bool _IsVisible)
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
            for (int i = 0; i < m_PayLines.Length; ++i)
            {
                m_PayLines[i].HideLine();
            }
        }
    }

    /// <summary>
    /// Updates the pay table only while the info menu is active.
    /// </summary>
    void TryUpdateMenuInfo()
    {
        if (!m_MenuInfo.isActiveAndEnabled)
        {
            return;
        }
        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    /// <summary>
    /// Centers the grid on the origin using integer halves: if ReelsCount were 5, reel x = 0 would
    /// map to (0 - 2) × 1.4 = -2.8.
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        Vector2 NewPos = new Vector2(
            (_Coord.x - ReelsCount / 2) * CellSize.x,
            (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return NewPos;
    }

    /// <summary>
    /// The nth call for a row maps n = 0, 1, 2, 3, 4 to 0, -1, +1, -2, +2 label steps, so labels
    /// spread alternately below and above the row center. The counters reset only in InitPayLines.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float Result = CellSize.y / LabelOnSymbol;
        int Heght = m_LeftLabelPositionYOffsets[_SymbolIndex];
        ++m_LeftLabelPositionYOffsets[_SymbolIndex];
        if (Heght % 2 != 0)
        {
            Heght = -Heght - 1;
        }
        return ((Heght / 2) * Result);
    }

    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float Result = CellSize.y / LabelOnSymbol;
        int Heght = m_RightLabelPositionYOffsets[_SymbolIndex];
        ++m_RightLabelPositionYOffsets[_SymbolIndex];
        if (Heght % 2 != 0)
        {
            Heght = Heght * -1 - 1;
        }
        return ((Heght / 2) * Result);
    }
    
    /// <summary>
    /// Bonus spins pay three times. For each active line it follows the run of matching symbols
    /// from the starting end, where a wild matches anything and a scatter ends the run. It pays
    /// whichever is larger, the run or its leading wilds, and then adds a grid-wide scatter win.
    /// </summary>
    void CheckPayLines()
    {
        int WinMuliplier = IsBonusGameActive() ? 3 : 1;

        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();
        for (int ActiveLinesIterator = 0;
            ActiveLinesIterator < m_ActivePayLinesCount;
            ++ActiveLinesIterator)
        {
            List<int> SymbolsIdx = new List<int>();
            List<CSymbolPharaohsGold> Symbols = new List<CSymbolPharaohsGold>();

            List<int> WildSymbolsIdx = new List<int>();
            List<CSymbolPharaohsGold> WildSymbols = new List<CSymbolPharaohsGold>();

            Vector2[] LineCells = PayLinesConfig.GetLineCells(ActiveLinesIterator);

            // For right to left, CellIdx is the last cell, and CheckIndex below walks down from
            // it.
            int CellIdx = CheckType == ECheckPayLinesType.LeftToRight ? 0 : LineCells.Length - 1;

            bool HasWild = false;
            CSymbolPharaohsGold BaseSymbol = m_Symbols[(int)LineCells[CellIdx].x, (int)LineCells[CellIdx].y];
            ESymbolTypePharaohsGold BaseSymbolType = BaseSymbol.GetSymbolType();
            // A leading wild leaves the line type open (ST_INVALID) until the first non-wild
            // symbol fixes it.
            ESymbolTypePharaohsGold SymbolType = (BaseSymbolType == ESymbolTypePharaohsGold.ST_WILD) ? (ESymbolTypePharaohsGold.ST_INVALID) : BaseSymbolType;
            
            SymbolsIdx.Add(CellIdx);
            Symbols.Add(BaseSymbol);

            if (BaseSymbolType == ESymbolTypePharaohsGold.ST_WILD)
            {
                WildSymbolsIdx.Add(CellIdx);
                WildSymbols.Add(BaseSymbol);
                HasWild = true;
            }

            for (int CellIterator = 1; CellIterator < LineCells.Length; ++CellIterator)
            {
                int CheckIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? CellIterator : (CellIdx - CellIterator);
                
                CSymbolPharaohsGold Symbol = m_Symbols[(int)LineCells[CheckIndex].x, (int)LineCells[CheckIndex].y];
                ESymbolTypePharaohsGold CurrentSymbolType = Symbol.GetSymbolType();
                // A scatter ends the run; if the first symbol is itself a scatter, the run stays
                // at length 1.
                if(CurrentSymbolType == ESymbolTypePharaohsGold.ST_SCATTER || SymbolType == ESymbolTypePharaohsGold.ST_SCATTER)
                {
                    break;
                }

                // Once the type is fixed, only the same type or a wild continues the run.
                if (SymbolType != ESymbolTypePharaohsGold.ST_INVALID && SymbolType != CurrentSymbolType && CurrentSymbolType != ESymbolTypePharaohsGold.ST_WILD)
                    break;

                // The last non-wild symbol in the run is the one whose pay table prices the line.
                if (CurrentSymbolType != ESymbolTypePharaohsGold.ST_WILD)
                {
                    SymbolType = CurrentSymbolType;
                    BaseSymbol = Symbol;
                }
                else
                {
                    HasWild = true;
                }

                SymbolsIdx.Add(CheckIndex);
                Symbols.Add(Symbol);

                // Counts only the leading unbroken wilds: for W W A W the run is 4 of type A and
                // the wild run is 2.
                if (BaseSymbolType == ESymbolTypePharaohsGold.ST_WILD && CurrentSymbolType == ESymbolTypePharaohsGold.ST_WILD && WildSymbolsIdx.Count == CellIterator)
                {
                    WildSymbolsIdx.Add(CheckIndex);
                    WildSymbols.Add(Symbol);
                }

                BaseSymbolType = CurrentSymbolType;
            }

            // A line is skipped when its run is shorter than the paying symbol's minimum and its
            // wild run is shorter than the wild minimum; without wilds the wild test compares 0
            // with the reel count, so only the run length decides.
            int SymbolsLength = SymbolsIdx.Count;
            int MinSize = BaseSymbol.GetMinSize();

            int WildSize = WildSymbolsIdx.Count;
            int ReelCount = GetReelsCount();
            if (WildSize != 0)
                ReelCount = WildSymbols[0].GetMinSize();

            // если выигрышей нет - переход к след. лини
            if (SymbolsLength < MinSize && WildSize < ReelCount)
                continue;

            // Any wild in the run doubles it: GetCost(3) = 10, bet 2, base game gives 10 × 2 × 2 ×
            // 1 = 40. The wild-only alternative gets no doubling, and a tie goes to the wild
            // branch.
            int WildMultyPlayer = HasWild ? 2 : 1;

            int Cost = BaseSymbol.GetCost(SymbolsLength) * GetBet() * WildMultyPlayer * WinMuliplier;
            int WildCost = 0;
            if (WildSize != 0)
                WildCost = WildSymbols[0].GetCost(WildSize) * GetBet() * WinMuliplier;


            if (Cost > WildCost)
            {
                float EffectTime = WonEffectTime;
                EWonType WonType = EWonType.WT_BASE;
                // A run made only of wilds still has type ST_INVALID here and is priced and voiced
                // as a wild.
                if (SymbolType == ESymbolTypePharaohsGold.ST_INVALID) SymbolType = ESymbolTypePharaohsGold.ST_WILD;
                AudioClip IconsWon = IconsWonShort[(int)SymbolType];
                // With the counts 2 and 5, runs of up to 2 get short sounds, 3 or 4 get middle
                // sounds, and 5 or more get long sounds, the extra effect and the longer show
                // time.
                if (SymbolsLength > ShortWonEffectIconCount && SymbolsLength < ExtraWonEffectIconCount)
                {
                    EffectTime = WonEffectTime;
                    WonType = EWonType.WT_BASE;
                    IconsWon = IconsWonMiddle[(int)SymbolType];
                }
                else if (SymbolsLength >= ExtraWonEffectIconCount)
                {
                    EffectTime = ExtraWonEffectTime;
                    WonType = EWonType.WT_EXTRA;
                    IconsWon = IconsWonLong[(int)SymbolType];
                }

                // Only the first winning line of this evaluation greys the grid, because later
                // calls find m_WonLines non-empty.
                SetGreyscaleIconMode();

                foreach (CSymbolPharaohsGold SymbolIterator in Symbols)
                {
                    SymbolIterator.ShowWonEffect(WonType);
                }
                
                m_WonLines.Add(new CWonLinePharaohsGold(Cost, m_PayLines[ActiveLinesIterator], SymbolsIdx, Symbols, EffectTime, WonType, m_Audio, IconsWon));
                m_WinSum += Cost;
            }
            else
            {
                SetGreyscaleIconMode();

                AudioClip IconsWon = IconsWonShort[(int)ESymbolTypePharaohsGold.ST_WILD];
                if (WildSize > ShortWonEffectIconCount && WildSize < ExtraWonEffectIconCount)
                {
                    IconsWon = IconsWonMiddle[(int)ESymbolTypePharaohsGold.ST_WILD];
                }
                else if (WildSize >= ExtraWonEffectIconCount)
                {
                    IconsWon = IconsWonLong[(int)ESymbolTypePharaohsGold.ST_WILD];
                }

                // The whole run plays the effect, but the won line records only the leading wilds.
                foreach (CSymbolPharaohsGold SymbolIterator in Symbols)
                {
                    SymbolIterator.ShowWonEffect(EWonType.WT_BASE);
                }
                m_WonLines.Add(new CWonLinePharaohsGold(WildCost, m_PayLines[ActiveLinesIterator], WildSymbolsIdx, WildSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, IconsWon));
                m_WinSum += WildCost;
            }

        }

        // обработка скаттеров
        List<Vector2> ScattersCells = new List<Vector2>();
        // Scatters pay anywhere on the grid, independent of lines; their indices are just 0 to n -
        // 1 in reel-then-row order.
        List<int> ScattersCellIdx = new List<int>();
        List<CSymbolPharaohsGold> ScattersSymbols = new List<CSymbolPharaohsGold>();
        int ScattersSize = 0;
        for (int i = 0; i < ReelsCount; ++i)
            for (int j = 0; j < SymbolsCount; ++j)
            {
                CSymbolPharaohsGold Symbol = m_Symbols[i, j];
                if (Symbol.GetSymbolType() == ESymbolTypePharaohsGold.ST_SCATTER)
                {
                    ScattersCells.Add(new Vector2(i, j));
                    ScattersSymbols.Add(Symbol);
                    ScattersCellIdx.Add(ScattersSize++);
                }
            }
        if (ScattersSymbols.Count > 0 && ScattersSymbols[0].GetMinSize() <= ScattersSize)
        {
            SetGreyscaleIconMode();

            CPayLine ScatterLine = CreateScatterLine(ScattersCells);
            // Scatter wins also multiply by the active lines: GetCost(3) = 5, bet 2, 10 lines,
            // base game gives 100.
            int ScatterCost = ScattersSymbols[0].GetCost(ScattersSize) * GetBet() * m_ActivePayLinesCount * WinMuliplier;
            AudioClip IconsWon = ScattersSize >= 3 ? IconsWonScatterLong : IconsWonScatter;
            // Three or more scatters make a WT_SCATTER line and lock take and risk until the free
            // spins are handled; fewer play the ordinary effect at once.
            if (ScattersSize >= 3)
            {
                m_WonLines.Add(new CWonLinePharaohsGold(ScatterCost, ScatterLine, ScattersCellIdx, ScattersSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, IconsWon));
                TakeButton.interactable = false;
                RiskButton.interactable = false;
            }
            else
            {
                m_WonLines.Add(new CWonLinePharaohsGold(ScatterCost, ScatterLine, ScattersCellIdx, ScattersSymbols, ScatterEffectTime, EWonType.WT_BASE, m_Audio, IconsWon));
                foreach(CSymbolPharaohsGold Symbol in ScattersSymbols)
                {
                    Symbol.ShowWonEffect(EWonType.WT_BASE);
                }
            }
            m_WinSum += ScatterCost;
        }
        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);
        SavePlayerStates();

        // The credit check counts the new win, so it can still lower the bet; a game over stops
        // the evaluation here.
        if (!m_IsTournamentActive && !CheckCredits())
        {
            return;
        }

        if (m_IsBonusGameActive)
        {
            m_BonusGame.SetWinText(m_WinSum);
        }

        // A losing spin in a tournament that cannot go on ends here after GameOver.
        if (m_WonLines.Count == 0 && !CheckTournamentsGame())
        {
            return;
        }

        if(!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }

        // With wins, the cycle starts with full-length effects; with none, a bonus spin goes on to
        // the next free spin or ends the bonus game, and auto spin banks and respins after
        // AutoSpinTimeout.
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
            float DelayActionTime = CheckBonusGameIcon();
            StartCoroutine(DelayAction(DelayActionTime, () =>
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
    /// Tints only while m_WonLines is still empty, so the grid is greyed once per evaluation.
    /// </summary>
    void SetGreyscaleIconMode()
    {
        if (m_CheatEffectType == EEffectType.ET_Grayscale && m_WonLines.Count == 0)
        {
            foreach (CSymbolPharaohsGold Symbol in m_Symbols)
            {
                if (Symbol != null)
                {
                    Symbol.SetGrayScaleMode();
                }
            }
        }
    }

    /// <summary>
    /// Restarts the cycle at the first won line and pauses the bonus music while wins are shown;
    /// Update times each line.
    /// </summary>
    void ShowAllWonEffects()
    {
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0.0f;
        m_WonLinesIndex = 0;

        if (m_IsBonusGameActive)
        {
            m_BonusBackAudio.Pause();
        }

        ShowWonEffect();
    }

    /// <summary>
    /// Checks for null because grid cells are empty before the first landing and the list is null
    /// before Init ends.
    /// </summary>
    void HideAllWonEffects()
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

        foreach (CSymbolPharaohsGold Symbol in m_Symbols)
        {
            if (Symbol != null)
            {
                Symbol.SetBaseColor();
                Symbol.HideWonEffect();
            }
        }

        if (m_WonLines != null)
        {
            foreach (CWonLinePharaohsGold WonLine in m_WonLines)
            {
                WonLine.HideWonEffect(false);
            }
        }
     }

    /// <summary>
    /// The first pass shows each line for its own time, and later passes 1 second each; a scatter
    /// line first clears the per-symbol effects that pay lines left on.
    /// </summary>
    void ShowWonEffect()
    {
        SetDarkColor();
        CWonLinePharaohsGold WonLine = m_WonLines[m_WonLinesIndex];
        if (m_IsWonEffectShowFirstTime)
        {
            m_EffectTimeout = WonLine.GetShowTime();
        }
        else
        {
            m_EffectTimeout = WonEffectShowSecondTime;
        }

        if (WonLine.IsScatter())
        {
            foreach (CSymbolPharaohsGold Symbol in m_Symbols)
            {
                Symbol.HideWonEffect();
            }
        }

        WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    /// <summary>
    /// Moves to the next won line; after the last one the path depends on the last line. The
    /// scatter line is always appended last, and whether IsScatter reports it comes from
    /// CWonLinePharaohsGold.
    /// </summary>
    void HideWonEffect()
    {
        m_WonEffectTime = 0.0f;

        bool IsWonLineScatter = m_WonLines[m_WonLinesIndex].IsScatter();
        m_WonLines[m_WonLinesIndex].HideWonEffect(false);
        m_WonLinesIndex++;
        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
        }
        else
        {
            m_IsWonEffectEnabled = false;
            bool IsFirstTime = m_IsWonEffectShowFirstTime;
            m_IsWonEffectShowFirstTime = false;
            m_WonLinesIndex = 0;
            foreach (CPayLine PayLine in m_PayLines)
            {
                PayLine.HideOutLines();
                PayLine.SetLabelBaseColor();
            }

            if (m_IsBonusGameActive)
            {
                m_BonusBackAudio.Play();
            }
            // Starts or extends free spins: a fresh start sets 10, and a retrigger with 3 left
            // makes 13. The panel gets the state from before the flag is set to true.
            if (IsWonLineScatter)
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
                float DelayActionTime = CheckBonusGameIcon();
                StartCoroutine(DelayAction(DelayActionTime, () =>
                {
                    OnBonusEffectFinished();
                }));
            }
            else if (m_IsAutoSpin)
            {
                // Auto spin banks the win and respins unless the tournament has just ended.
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
                // Manual play loops the effects until the player acts; the take or risk flashing
                // starts only after the first full pass.
                ShowAllWonEffects();
                if (IsFirstTime)
                {
                    PlayWaitingTakeWon();
                }
            }
        }
    }

    void SetDarkColor()
    {
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolPharaohsGold Symbol in m_Symbols)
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
    /// Clears the remaining spins and shows take and risk for the win collected during the bonus
    /// game; auto controls are hidden.
    /// </summary>
    void FinishBonusGame()
    {
        m_BonusGame.ShowPanel(m_IsBonusGameActive, true);

        m_BonusSpinCount = 0;
        TakeButton.gameObject.SetActive(true);
        RiskButton.gameObject.SetActive(true);
        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits in scaled game time, then runs the callback on the main thread through a coroutine.
    /// </summary>
    IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    /// <summary>
    /// Only saves and reports no extra wait, so the callers' delayed actions run with no added
    /// delay.
    /// </summary>
    float CheckBonusGameIcon()
    {
        SavePlayerStates();
        return 0.0f;
    }

    void OnBonusEffectFinished()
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
    /// Stops the previous repeat coroutine so that only one flashing loop reschedules itself.
    /// </summary>
    void PlayWaitingTakeWon()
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
    /// Schedules four sprite swaps at 0, 0.5, 1.0 and 1.5 seconds with PlayWaitingEffectTime 2:
    /// even steps light take, odd steps light risk. It then repeats after 2 seconds until
    /// m_IsWaitingEnabled is cleared.
    /// </summary>
    void PlayWaitingEffect()
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }
        
        float DeltaT = 0.0f;;
        int CountAnimationEffect = 4;
        
        for(int i = 0; i < CountAnimationEffect; ++i)
        {
            DeltaT = (PlayWaitingEffectTime / CountAnimationEffect) * i;
            // Declared inside the loop, so each delayed callback keeps its own value.
            bool IsTakeEnabled = (i % 2 == 0);
            StartCoroutine(DelayAction(DeltaT, () =>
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
    /// The sprites must be reset before the flag is cleared, because SetTakeRiskButtonSprite
    /// ignores calls once it is false; swaps still pending then do nothing.
    /// </summary>
    void StopWaitingEfect()
    {
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }

        TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

    /// <summary>
    /// Outside a tournament the bonus fields go straight to ObscuredPrefs and the rest through
    /// UserManager; in a tournament everything goes to the tournament game instead.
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
    /// The tournament flag decides the source. Normal play reads saved keys with defaults. A
    /// tournament resets credits to DefaultCredits and the bet index to 0, and takes bet, win,
    /// bonus state and tournament progress from the current tournament. Both start with
    /// UserManager.MaxLines active lines.
    /// </summary>
    void LoadPlayerStates()
    {
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
        if(!m_IsTournamentActive)
        {
            m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
            m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;
            m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
            m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : (int)ESymbolTypePharaohsGold.ST_INVALID;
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

    /// <summary>
    /// Shows one video after a bonus game, then clears the flag so the next take or close does not
    /// show another.
    /// </summary>
    void TryShowVideoAds()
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
    /// A successful check also restarts the timer, so any second click within ButtonDisabledTime is
    /// rejected.
    /// </summary>
    bool IsButtonClickEnabled()
    {
        if(m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            return false;
        }
        m_ButtonDisabledTimeout = 0.0f;
        return true;
    }

    void SetTournamentsWin(int _Win)
    {
        if(!m_IsTournamentActive)
        {
            return;
        }
        m_TournamentGame.SetWin(_Win);
    }

    void AddTournamentsScore(int _Score)
    {
        if(!m_IsTournamentActive)
        {
            return;
        }
        m_TournamentGame.AddScore(_Score);
    }

    // true - if can continue game
    bool CheckTournamentsGame()
    {
        // Bonus spins never end a tournament here; the end also stops auto spin.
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
        // Ignored while won lines are still being shown, reels are still spinning or a bonus game
        // is running; TakeWin and CheckPayLines run CheckTournamentsGame themselves later.
        if(m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
        {
            return;
        }
        CheckTournamentsGame();
    }
} // class CSlotMachinePharaohsGold
