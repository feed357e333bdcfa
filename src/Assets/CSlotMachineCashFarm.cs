/*
 * Runs one slot machine scene. It loads saved or tournament state, charges the bet and starts the
 * reels, then counts the symbols back in through the reel callbacks. Once every symbol has
 * stopped, it scores each active pay line and the scatters across the whole grid. Wins are shown
 * one line at a time on Update's timer. The player then takes the win or gambles it in the risk
 * game, and a scatter line ending the display opens a bonus run of free spins paid triple. Auto,
 * bonus and tournament play loop back into StartSpin through delayed coroutines, and progress is
 * saved after most state changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineCashFarm : CSlotMachineBase
{
    /// <summary>
    /// Sets the direction in which reels are started and pay lines are read. Any value other than
    /// LeftToRight reads from the last cell towards the first.
    /// </summary>
    public ECheckPayLinesType CheckType;

    public int DefaultCredits = 1000;
    public int DefaultBetIndex = 0;
    public float SpinSpeed = 0.5f;
    public float SpinTime = 2.0f;

    public float ScatterSpinSpeed = 0.7f;
    public float ScatterSpinTime = 1.5f;

    /// <summary>
    /// These are the bounds for the random reel offset. Start replaces them with values from
    /// UserManager. Random.Range with ints excludes the maximum, so -5 and 5 give offsets from -5
    /// to 4.
    /// </summary>
    public int RandMin = -5;
    public int RandMax = 5;

    /// <summary>
    /// This is a percent chance per reel during a bonus spin. A roll of 0 to 99 below this value
    /// leaves the reel free to land a scatter; any other roll asks the reel for an offset without
    /// one.
    /// </summary>
    public int ChanceGetScatterInBonusGame = 2;

    /// <summary>
    /// These are reel instances already placed in the scene. InitReels takes the first ReelsCount
    /// of them in index order.
    /// </summary>
    public CReelCashFarm[] BaseReel;
    public CPayLine PayLineBase;               // Base Pay Line Instance
    public CPayLineConfig PayLinesConfig;
    public CMenuInfo m_MenuInfo;

    //Spin
    public float ReelDelayTime = 0.4f;
    /// <summary>
    /// This is the number of seconds after a manual spin starts before the stop button appears.
    /// Update counts it.
    /// </summary>
    public float ShowStopSpinButtonTimeOut = 1.6f;

    //Won Effect
    private int ShortWonEffectIconCount = 2;
    private int ExtraWonEffectIconCount = 5;
    /// <summary>
    /// This is the lockout in seconds after each accepted click. It is checked by
    /// IsButtonClickEnabled and refilled in Update.
    /// </summary>
    private float ButtonDisabledTime = 0.3f;
    /// <summary>
    /// This is the display time per won line on every loop after the first. The first loop uses
    /// each line's own show time.
    /// </summary>
    private float WonEffectShowSecondTime = 1.0f;
    private float WonEffectTime = 2.0f;
    private float ExtraWonEffectTime = 4.0f;
    private float ScatterEffectTime = 6.0f;
    /// <summary>
    /// This flag is true during the first pass through the won lines. HideWonEffect clears it at
    /// the end of that pass, so later passes are shorter and the waiting effect starts only once.
    /// </summary>
    private bool m_IsWonEffectShowFirstTime = true;
    //Bonus
    public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;
    //Auto Game
    public float AutoSpinTimeout = 0.5f;

    //Exit
    public float ExitTimeout = 1.0f;

    //UI and Logic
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

    private CReelCashFarm[] m_Reels;                   // Reels
    private CPayLine[] m_PayLines;              // Pay Lines
    /// <summary>
    /// Symbols are recorded here as they finish in OnSymbolFinished. Cells stay null until the
    /// first spin completes.
    /// </summary>
    private CSymbolCashFarm[,] m_Symbols;       // Symbols Grid [ReelIndex, SymbolIndex]

    /// <summary>
    /// This counts symbols still moving. StartSpin adds each reel's count and OnSymbolStopped
    /// counts down. Pay lines are evaluated only when it reaches zero, and bet and line changes are
    /// blocked while it is above zero.
    /// </summary>
    private int m_SpinedSymbolsCount;
    /// <summary>
    /// This holds the number of finished symbols per reel. When an entry reaches SymbolsCount, that
    /// reel is done and its stop or scatter sound plays.
    /// </summary>
    private int[] m_SpinedReels;

    /// <summary>
    /// These hold one counter per symbol row of labels already placed there. The offset methods
    /// turn each counter into an alternating vertical offset so labels do not overlap.
    /// </summary>
    private int[] m_LeftLabelPositionYOffsets;  // Left Label Pos Y Offsets for same symbols
    private int[] m_RightLabelPositionYOffsets; // Right Label Pos Y Offsets for same symbols

    private List<CWonLineCashFarm> m_WonLines;
    /// <summary>
    /// This is the position in m_WonLines of the line currently on display. Update advances it
    /// through HideWonEffect.
    /// </summary>
    private int m_WonLinesIndex;
    private bool m_IsWonEffectEnabled;

    /// <summary>
    /// Credits, bet state, win and bonus progress are held in obscured types from the anti-cheat
    /// library, so their values are not stored plainly in memory.
    /// </summary>
    private ObscuredInt m_Credits = 0;

    private ObscuredInt m_BetLineIndex = 0;
    private ObscuredInt m_ActivePayLinesCount = 0;
    private ObscuredInt m_WinSum = 0;
	private ObscuredBool m_IsBonusGameActive = false;
    /// <summary>
    /// The bonus icon type is kept as an int, with -1 meaning none. It converts to and from
    /// ESymbolTypeCashFarm in its accessors.
    /// </summary>
    private ObscuredInt m_BonusIconType = -1;
    private ObscuredInt m_BonusSpinCount = 0;
	/// <summary>
	/// This accumulates time in Update up to ButtonDisabledTime. IsButtonClickEnabled resets it to
	/// zero on each accepted click.
	/// </summary>
	private float m_ButtonDisabledTimeout;
	private float m_WonEffectTime;
    /// <summary>
    /// This is the time limit for the current won line. ShowWonEffect chooses it, and Update
    /// compares m_WonEffectTime against it.
    /// </summary>
    private float m_EffectTimeout;

    /// <summary>
    /// This is set when a manual spin starts and counted in Update. It is cleared when the stop
    /// button is shown, when the spin is stopped, or when evaluation begins.
    /// </summary>
    private bool m_CanShowStopSpinButton;
    private float m_ShowStopSpinButtonTime;

    //Auto Game
    private bool m_IsAutoSpin;

    public int[] BetLineConfig;

    //Bonus Game
    public CBonusGameCashFarm m_BonusGame;
    /// <summary>
    /// This is set when a bonus run finishes. TryShowVideoAds consumes it, so at most one video
    /// follows each completed bonus.
    /// </summary>
    private bool m_WasBonusGamePlaing = false;

    private bool m_IsRiskGameActive;

    //Risk Game
    public CRiskGameCashFarm m_RiskGame;
    private int m_ScatterCount;
    /// <summary>
    /// This allows the scatter-driven extended spin at most once per spin. StopSpin and the first
    /// extension both clear it.
    /// </summary>
    private bool m_CanContinueSpin;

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
    private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;

    [HideInInspector]
    public AudioSource m_ButtonsAudio;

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

    /// <summary>
    /// This is fixed to grayscale in this class. It makes losing symbols grey and dims them during
    /// the win display.
    /// </summary>
    private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

    private float PlayWaitingEffectTime = 2.0f;
    /// <summary>
    /// This flag gates the blinking take and risk sprites. StopWaitingEfect clears it, which
    /// silences any toggles that are already queued.
    /// </summary>
    private bool m_IsWaitingEnabled;
    private Coroutine m_WaitingCoroutine;

    public GameObject BonusBackgroundGroup;
    public CAdsSystem m_AdsSystem;

    //Tournament
    public CTournamentGame m_TournamentGame;
    public ObscuredBool m_IsTournamentActive = false;
    /// <summary>
    /// This is the per-line bet used in a tournament instead of BetLineConfig. LoadPlayerStates
    /// replaces it with the current tournament's bet.
    /// </summary>
    private int m_TournamentBet = 10;

    public GameObject DebugPanel;

    /// <summary>
    /// This is the world-space size of one grid cell. It is used by CoordToPos and by the label
    /// offset step.
    /// </summary>
    public static Vector2 CellSize = new Vector2(1.4f, 1.28f); // Width, Height of a Symbol
    /// <summary>
    /// The cell height is divided by this value to give the vertical step between stacked pay line
    /// labels. With a cell height of 1.28, one step is 0.256.
    /// </summary>
    public static int LabelOnSymbol = 5;
    
    private void Start()
    {
        if (m_AdsSystem != null)
        {
            m_AdsSystem.ShowBanners();
        }

        // The frame rate is held at 10 with vSync off while the scene loads. Init raises it to 40
        // with vSync on once setup is done.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 10;

        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        GameObject.Find("UICamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;

        m_Audio = GetComponent<AudioSource>();
        m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
        m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

        // The random spin range and the bonus scatter chance come from the user settings. They
        // override the values set in the inspector.
        RandMin = UserManager.Instance.SlotSpinRandMin;
        RandMax = UserManager.Instance.SlotSpinRandMax;
        ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

        // The crypto key must be set before LoadPlayerStates, so that ObscuredPrefs reads with the
        // key the values were saved with.
        ObscuredPrefs.CryptoKey = CSlotMachineBase.AntiCheatCryptoKey;

        LoadPlayerStates();
        Init();
    }


    private void Init()
    {
		// Pay lines are created before reels and symbols. The grid array is allocated here, before
		// the mini-games and menu receive this controller.
		InitPayLines();
        InitReels();
		InitSymbols();

        m_BonusGame.Init(this);
        m_RiskGame.Init(this);
        m_TournamentGame.Init(this);
        m_MenuInfo.Init(this);

        SetBaseGameControlsVisible(!m_IsTournamentActive);

        // This resumes a bonus run saved with spins remaining by spinning at once. A saved bonus
        // flag with no spins left is dropped. StartSpin runs before m_WonLines is created below,
        // so HideAllWonEffects must tolerate a null list.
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

        // A win left untaken when the scene closed is paid into credits now. Outside a bonus it
        // cannot be risked after a reload.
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

        // This list is created fresh here. CheckPayLines clears and refills it on every
        // evaluation.
        m_WonLines = new List<CWonLineCashFarm>();

        m_IsAutoSpin = false;
        m_ScatterCount = 0;

        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    private void Update()
    {
        // This refills the click lockout. Once the timer reaches ButtonDisabledTime,
        // IsButtonClickEnabled accepts the next click.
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

        // This steps through won lines. When the current line's time runs out, HideWonEffect shows
        // the next line or ends the pass.
        if (m_IsWonEffectEnabled)
        {
            m_WonEffectTime += Time.deltaTime;
            if (m_WonEffectTime > m_EffectTimeout)
            {
                HideWonEffect();
            }
        }
    }

	public void StartSpin ()
    {
        // Every spin resets the scatter count and clears any effects still running from the
        // previous result.
        m_ScatterCount = 0;
        m_CanContinueSpin = true;
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
        HideAllWonEffects();

        // Bonus spins are free and only use up the remaining count. Tournament spins are handled
        // by the tournament game. Only a normal spin deducts bet times lines; for example, a bet
        // of 2 on 10 lines takes 20 credits.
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
            m_Credits -= (GetBet() * m_ActivePayLinesCount);
            CreditsText.text = m_Credits.ToString();            

            m_WasBonusGamePlaing = false;
        }        

        SpinButton.interactable = false;

        // The stop button and auto button are offered only on manual spins outside a bonus. The
        // stop button appears after the Update timer runs out.
        if (!m_IsAutoSpin && !m_IsBonusGameActive)
        {
            m_CanShowStopSpinButton = true;
            m_ShowStopSpinButtonTime = 0;
            AutoButton.gameObject.SetActive(true);
        }

        m_SpinedSymbolsCount = 0;

        int ReelsCount = m_Reels.Length;

        for (int i = 0; i < ReelsCount; i++)
        {
            // In right-to-left mode the reels are started from the last one. The delay
            // ReelDelayTime times i then follows the checking direction. With 5 reels and a delay
            // of 0.4, reel 4 starts at 0 s and reel 0 at 1.6 s.
            int reelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? i : ReelsCount - 1 - i;
            int randOffset = UnityEngine.Random.Range(RandMin, RandMax);

            // During a bonus, rolls of ChanceGetScatterInBonusGame and above let the reel change
            // the offset so that no scatter lands. With a value of 2, about 98 percent of reels
            // are steered this way.
            if (m_IsBonusGameActive && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
            {
                randOffset = m_Reels[reelIndex].GetSpinOffsetWithoutScatter(randOffset);
            }
            
            m_SpinedSymbolsCount += m_Reels[reelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, randOffset);
            // The loop covers every index, so all per-reel finish counters are zeroed before
            // symbols begin to report.
            m_SpinedReels[i] = 0;            
        }

        UpdateBetLineControls();

        SavePlayerStates();

        if (!m_IsBonusGameActive)
        {
            m_Audio.PlayOneShot(ReelSpin);
        }
    }

    public void StopSpin()
    {
        // Clearing m_CanContinueSpin keeps OnSymbolFinished from starting the scatter extension
        // after the player has asked to stop.
        m_Audio.Stop();

        StopSpinButton.gameObject.SetActive(false);
        m_CanShowStopSpinButton = false;

        m_CanContinueSpin = false;

        foreach (CReelCashFarm Reel in m_Reels)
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

    public int GetBet()
    {
        return GetBetByIndex((int)m_BetLineIndex);
    }

    /// <summary>
    /// In a tournament the index is ignored, and every call returns the tournament's fixed bet.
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

    public void SetBonusIconType(ESymbolTypeCashFarm _BonusType)
    {
        m_BonusIconType = (int)_BonusType;
    }

    public ESymbolTypeCashFarm GetBonusIconType()
    {
        return (ESymbolTypeCashFarm)((int)m_BonusIconType);
    }

    public int GetBonusSpinCount()
    {
        return m_BonusSpinCount;
    }

    // Reels
    private void InitReels()
    {
        // m_SpinedReels is sized here and must exist before StartSpin or OnSymbolFinished index
        // it.
        m_Reels = new CReelCashFarm[ReelsCount];
        m_SpinedReels = new int[ReelsCount];

        for (int count = 0; count < ReelsCount; count++)
        {
			CReelCashFarm Reel = BaseReel[count];
            Reel.Init(this, count);
            Reel.GetComponent<Transform>().SetParent(transform);
            // Each reel is moved by a random offset so the first screen shows a varied grid before
            // any spin.
            Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
            m_Reels[count] = Reel;
        }
    }

    // Pay Lines
    private void InitPayLines()
    {
        m_LeftLabelPositionYOffsets = new int[SymbolsCount];
        m_RightLabelPositionYOffsets = new int[SymbolsCount];

        for (int i = 0; i < SymbolsCount; i++)
        {
            m_LeftLabelPositionYOffsets[i] = 0;
			m_RightLabelPositionYOffsets[i] = 0;
        }      

        int LinesCount = PayLinesConfig.GetLinesCount();
        m_PayLines = new CPayLine[LinesCount];

        for (int count = 0; count < LinesCount; count++)
        {
            // Each configured line gets its own copy of PayLineBase with that line's colour and
            // cells. It is parented to the machine, and its position in m_PayLines matches its
            // config index.
            CPayLine payLine = Instantiate(PayLineBase);

            payLine.Init(this, count, LinesCount, PayLinesConfig.GetLineColor(count), PayLinesConfig.GetLineCells(count),
                false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);

            payLine.GetComponent<Transform>().SetParent(transform);

            m_PayLines[count] = payLine;
        }
    }

    /// <summary>
    /// This builds a line object for a scatter win. It is coloured with the scatter colour and
    /// passed the scatter cells found in the grid, and CheckPayLines creates one each time a
    /// scatter win pays.
    /// </summary>
    private CPayLine CreateScatterLine(List<Vector2> _Cells)
    {
        CPayLine payLine = Instantiate(PayLineBase);

        payLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(),
            true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);

        payLine.GetComponent<Transform>().SetParent(transform);

        return payLine;
    }

	// Symbols
	private void InitSymbols()
    {
		m_Symbols = new CSymbolCashFarm[ReelsCount, SymbolsCount];
	}

    public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolCashFarm _Symbol)
    {
        // Indexes outside the visible rows are ignored, so only visible symbols fill the grid and
        // count towards a reel's completion.
        if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
        {
            m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
            m_SpinedReels[_ReelIndex]++;

            if (_Symbol.GetSymbolType() == ESymbolTypeCashFarm.ST_SCATTER)
            {
                m_ScatterCount++;
            }

            int Count = m_Reels.Length;

            if (m_SpinedReels[_ReelIndex] == SymbolsCount)
            {
                bool HasScatter = false;

                for (int i = 0; i < SymbolsCount; i++)
                {
                    if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeCashFarm.ST_SCATTER)
                    {
                        HasScatter = true;
                        break;
                    }
                }

                // The scatter sound plays only while three scatters are still reachable: the
                // scatters seen so far plus the reels still to finish must reach 3. With 5 reels,
                // one scatter at reel 2 gives 1+5-2-1=3, so the sound plays. The same count at
                // reel 3 gives 2, so the normal stop sound plays.
                bool hasEnoughScatters = HasScatter && (m_ScatterCount + Count - _ReelIndex - 1 >= 3);
                // The clip is chosen by how many scatters have been seen, so the first scatter
                // plays Scatters[0] and the second Scatters[1].
                AudioClip reelEffect = hasEnoughScatters ? Scatters[m_ScatterCount - 1] : ReelStop;

                m_Audio.PlayOneShot(reelEffect);

                // With two scatters already showing and reels still to finish, later reels keep
                // spinning longer for tension. This happens at most once per spin and only if
                // StopSpin has not been called.
                if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < Count - 1)
                {
                    // The bonus spin sound starts only after the current stop or scatter clip has
                    // had its length to play.
                    StartCoroutine(DelayAction(reelEffect.length, () =>
                    {
                        m_Audio.Stop();
                        m_Audio.PlayOneShot(ReelSpinBonus);
                    }));

                    // The reels after this one get staggered extra times. If reel 1 of 5 triggers
                    // it, reels 2, 3 and 4 continue for 1.5, 2.25 and 3.0 seconds.
                    float spinTime = ScatterSpinTime;

                    for (int i = _ReelIndex; i < Count - 1; i++)
                    {
                        m_Reels[i + 1].СontinueSpin(spinTime, ScatterSpinSpeed);
                        spinTime += ScatterSpinTime / 2;
                    }

                    m_CanContinueSpin = false;
                }
            }
        }
    }

    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolCashFarm _Symbol)
    {
        m_SpinedSymbolsCount--;

        // When the last moving symbol stops, evaluation waits for the stop clip's length so the
        // final stop sound is not cut off by win sounds.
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
    /// This runs when the bonus panel closes. A finished bonus resets the icon and starts the
    /// take/risk waiting effect. A panel shown while a bonus was already active, which is a
    /// retrigger, resumes spinning after CheckBonusGameIcon's delay. Otherwise the bonus has just
    /// begun and the first free spin starts at once.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
        bool WasBonusGame = _IsBonusGameActive;

        // The bonus stays active unless the panel reports that it finished. The flag is saved at
        // once so a reload resumes correctly.
        m_IsBonusGameActive = !_IsBonusGameFinished;

        SavePlayerStates();

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;

        HideAllWonEffects();

        m_IsAutoSpin = false;

        if (_IsBonusGameFinished)
        {
            m_WasBonusGamePlaing = true;

            SetBonusIconType(ESymbolTypeCashFarm.ST_INVALID);
            PlayWaitingTakeWon();
        }
        else if (WasBonusGame)
        {
            float timeOut = CheckBonusGameIcon();
            StartCoroutine(DelayAction(timeOut, () => { StartSpin(); })); 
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
    /// A loss zeroes the pending win and leaves only the close button. A dead heat keeps the win
    /// and re-enables taking it. A win doubles it, so 40 becomes 80. Each change is saved and sent
    /// to the tournament.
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
        CheckCredits();
        CheckTournamentsGame();
    }

    public override void ExitToLobby()
    {
        m_ButtonsAudio.PlayOneShot(BackClose);

        // Each exit plays its close sound, then waits ExitTimeout before shutting ads down and
        // loading the next scene, so the sound can finish.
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

            // The slot scene is recorded so the free credits scene knows where it was opened from.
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

    // PayLines
    public void IncActivePayLines()
    {
        SetActivePayLinesCount(m_ActivePayLinesCount + 1);
    }

    public void DecActivePayLines()
    {
        SetActivePayLinesCount(m_ActivePayLinesCount - 1);
    }

    // Bet
    public void IncBetLine()
    {
        SetBetLineIndex(m_BetLineIndex + 1);
    }

    public void DecBetLine()
    {
        SetBetLineIndex(m_BetLineIndex - 1);
    }

    // Buttons
    public void OnCheatBonusButtonClick()
    {
        // This forces a five-spin bonus from the debug panel. ShowPanel receives the bonus flag
        // before it is set, in the same order that HideWonEffect uses for a scatter trigger.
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

    public void OnAutoButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        // Auto mode does not start a spin here. CheckPayLines or HideWonEffect read m_IsAutoSpin
        // when the current result ends and schedule the next spin.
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

        // If wins are still on display, stopping auto play brings back the take, risk and spin
        // controls that auto mode had kept hidden. Otherwise the auto button returns.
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

    public void OnTakeButtonClick()
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        // An open risk game is closed before the win is taken, so its panel and buttons are reset
        // first.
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

    //Risk Game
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

    // Actions
    private void TakeWin()
    {
        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;

        HideAllWonEffects();

        // The win is added to credits, and the display, tournament score, win reset and save
        // follow only for a positive win. CheckCredits then runs in all cases and may lower the
        // bet or lines, or end the game.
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
    /// This fits the bet and line count to what the player can afford, counting the pending win. It
    /// returns false, after calling GameOver, when even one line at the chosen bet is too much.
    /// Tournaments skip the check and return true.
    /// </summary>
    private bool CheckCredits()
    {
        if (m_IsTournamentActive)
        {
            return true;
        }

        bool EnoughMoney = false;
        int FullMoney = m_Credits + m_WinSum;

        // This steps the bet index down until bet times lines is affordable. Index 0 is accepted
        // whatever its cost. With 30 credits, 10 lines and bets 1, 2 and 5 at index 2, the loop
        // stops at index 1 because 20 is no more than 30.
        for (int i = m_BetLineIndex; i >= 0; i--)
        {
            if (GetBetByIndex(i) * m_ActivePayLinesCount <= FullMoney || i == 0)
            {
                m_BetLineIndex = i;
                break;
            }
        }

        // This steps the line count down from the current value until it fits. With a bet of 1, 10
        // lines and 5 credits, the count drops to 5. With 0 credits no count fits, and the game is
        // over.
        for (int i = m_ActivePayLinesCount; i >= 1; i--)
        {
            if (GetBet() * i <= FullMoney)
            {
                m_ActivePayLinesCount = i;
                EnoughMoney = true;
                break;
            }
        }

        UpdateBetLineControls();

        if (!EnoughMoney)
        {
            GameOver();
            return false;
        }

        return true;
    }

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

        // A normal game shows the game over menu. In a tournament the tournament is ended and its
        // final score is shown instead.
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

    // Set States
    private void SetActivePayLinesCount(int _Count)
    {
        if (!IsButtonClickEnabled())
        {
            return;
        }

        // Requests for fewer than one line, or more lines than exist, are dropped without a sound
        // or a save.
        if (_Count < 1 || _Count > m_PayLines.Length)
        {
            return;
        }

        m_IsWonEffectEnabled = false;
        m_WonLinesIndex = 0;
        HideAllWonEffects();

        // The lines active before the change are hidden, then the first _Count lines are shown.
        // Active lines are always the lowest-indexed ones.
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

    private void UpdateBetLineControls()
    {
        BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
        LinesText.text = m_ActivePayLinesCount.ToString();
        BetLineText.text = GetBet().ToString();

        // Raising lines or bet is offered only when the next step is affordable from credits
        // alone. The pending win is not counted here.
        bool HasMoneyForLines = (m_ActivePayLinesCount < m_PayLines.Length) && (GetBet() * (m_ActivePayLinesCount + 1) <= m_Credits);
        bool HasMoneyForBet = (m_BetLineIndex < BetLineConfig.Length - 1) 
            && (GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount <= m_Credits);

        // Bet and lines can change only while the machine is idle: no auto play, bonus, win
        // display or risk game, every symbol stopped, and no untaken win.
        bool CanChengeBetAndLines = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0
             && (m_WinSum == 0);

        IncLinesButton.interactable = CanChengeBetAndLines && HasMoneyForLines;
        IncBetLineButton.interactable = CanChengeBetAndLines && HasMoneyForBet;
        DecLinesButton.interactable = CanChengeBetAndLines && (m_ActivePayLinesCount > 1);
        DecBetLineButton.interactable = CanChengeBetAndLines && (m_BetLineIndex > 0);

        // Lines beyond the active count are hidden again, so a lower count after CheckCredits
        // leaves none still drawn.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
        {
            m_PayLines[i].HideLine();
        }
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

        // When the base controls are hidden, as in a tournament, every pay line is hidden too.
        if (!_IsVisible)
        {
            for (int i = 0; i < m_PayLines.Length; i++)
            {
                m_PayLines[i].HideLine();
            }
        }        
    }

    private void TryUpdateMenuInfo()
    {
        if(!m_MenuInfo.isActiveAndEnabled)
        {
            return;
        }

        m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
    }

    // Game Logic
    public override Vector2 CoordToPos(Vector2 _Coord)
    {
        // This centres the grid on the machine using integer halves. With 5 reels and 3 rows, cell
        // (0,0) maps to (-2.8, -1.28) and cell (2,1) to the origin.
        Vector2 pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
        return pos;
    }

    /// <summary>
    /// Each call for a row reserves the next label slot and returns its offset. The sequence for
    /// that row is 0, then -1, +1, -2 and +2 steps. Odd counters are mapped to -n-1 before halving,
    /// so a counter of 3 becomes -4 and gives -2 steps.
    /// </summary>
    public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
    {
        float yOffsetStep = CellSize.y / LabelOnSymbol;
        int sameCount = m_LeftLabelPositionYOffsets[_SymbolIndex];

        m_LeftLabelPositionYOffsets[_SymbolIndex] = sameCount + 1;

        if (sameCount % 2 != 0)
        {
            sameCount = -sameCount - 1;
        }

        return ((int)sameCount / 2) * yOffsetStep;
    }

    public override float GetRightLabelPositionYOffset(int _SymbolIndex)
    {
        float yOffsetStep = CellSize.y / LabelOnSymbol;
        int sameCount = m_RightLabelPositionYOffsets[_SymbolIndex];

        m_RightLabelPositionYOffsets[_SymbolIndex] = sameCount + 1;

        if (sameCount % 2 != 0)
        {
            sameCount = sameCount * -1  - 1;
        }

        return ((int)sameCount / 2) * yOffsetStep;
    }

    private void CheckPayLines()
    {
        // Every line and scatter win is tripled during a bonus.
        int BonusMultiplier = (IsBonusGameActive()) ? 3 : 1;

        m_WonLinesIndex = 0;
        m_IsWonEffectEnabled = false;
        m_WonLines.Clear();

        // Calculate Wons for each PayLine
        for (int i = 0; i < m_ActivePayLinesCount; i++)
        {
            List<int> reelIndexes = new List<int>();
            List<CSymbolCashFarm> symbols = new List<CSymbolCashFarm>();

            List<int> reelWildIndexes = new List<int>();
            List<CSymbolCashFarm> wilds = new List<CSymbolCashFarm>();

            Vector2[] cells = PayLinesConfig.GetLineCells(i);

            // The line is read from its first cell, or from its last cell in right-to-left mode.
            // Each cell's x is the reel and its y is the row in the symbol grid.
            float cellIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : cells.Length - 1;
            bool hasWild = false;
            CSymbolCashFarm leftSymbol = m_Symbols[(int)cells[(int)cellIndex].x, (int)cells[(int)cellIndex].y];
            ESymbolTypeCashFarm symbolType = leftSymbol.GetSymbolType();
            // A leading wild leaves the paying type open, and the first non-wild symbol met later
            // fixes it.
            ESymbolTypeCashFarm basicType = (symbolType == ESymbolTypeCashFarm.ST_WILD) ? ESymbolTypeCashFarm.ST_INVALID : symbolType;

            reelIndexes.Add((int)cellIndex);
            symbols.Add(leftSymbol);

            if (symbolType == ESymbolTypeCashFarm.ST_WILD)
            {
                reelWildIndexes.Add((int)cellIndex);
                wilds.Add(leftSymbol);
                hasWild = true;
            }

            // The matched run grows while symbols equal the paying type or are wild. Any scatter
            // ends it. A non-wild match becomes leftSymbol, so leftSymbol ends as the last real
            // symbol of the run and sets the pay.
            for (int j = 1; j < cells.Length; j++)
            {
                int ReelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? j : (int)cellIndex - j;
                CSymbolCashFarm rightSymbol = m_Symbols[(int)cells[(int)ReelIndex].x, (int)cells[(int)ReelIndex].y];

                ESymbolTypeCashFarm rightSymbolType = rightSymbol.GetSymbolType();

                if (rightSymbolType == ESymbolTypeCashFarm.ST_SCATTER || basicType == ESymbolTypeCashFarm.ST_SCATTER)
                {
                    break;
                }

                if (basicType != ESymbolTypeCashFarm.ST_INVALID && basicType != rightSymbolType
                    && rightSymbolType != ESymbolTypeCashFarm.ST_WILD)
                {
                    break;
                }

                if (rightSymbolType != ESymbolTypeCashFarm.ST_WILD)
                {
                    basicType = rightSymbolType;
                    leftSymbol = rightSymbol;
                }
                else
                {
                    hasWild = true;
                }

                reelIndexes.Add(ReelIndex);
                symbols.Add(rightSymbol);

                // Wilds are collected only while they run unbroken from the start. The collected
                // count equals j only if every earlier position was wild. For W W A W, the wild
                // run is 2.
                if (symbolType == ESymbolTypeCashFarm.ST_WILD && rightSymbolType == ESymbolTypeCashFarm.ST_WILD && reelWildIndexes.Count == j)
                {
                    reelWildIndexes.Add(ReelIndex);
                    wilds.Add(rightSymbol);
                }

                symbolType = rightSymbolType;               
            }

            int Count = reelIndexes.Count;
            int minSize = leftSymbol.GetMinSize();
            int wildCount = reelWildIndexes.Count;
            // With no wilds, the wild threshold is the reel count, which a wild count of 0 never
            // reaches. The line is then kept only if the symbol run meets its own minimum.
            int reelWildCount = ReelsCount;

            if(wildCount != 0)
            {
                reelWildCount = wilds[0].GetMinSize();
            }

            if (Count < minSize && wildCount < reelWildCount)
            {
                continue;
            }

            // Any wild in the run doubles the symbol pay. For a cost of 10, a bet of 2, a wild and
            // a bonus, the pay is 10*2*2*3=120. The wild-only pay is never doubled. The larger pay
            // is used, and a tie goes to the wild run.
            int multiplier = (hasWild) ? 2 : 1;
            int leftSymbolSum = leftSymbol.GetCost(Count) * GetBet() * multiplier * BonusMultiplier;

            int wildSum = 0;

            if (wildCount != 0)
            {
                wildSum = wilds[0].GetCost(wildCount) * GetBet() * BonusMultiplier;
            }

            if (leftSymbolSum > wildSum)
            {
                float newShowTime = WonEffectTime;
                EWonType type = EWonType.WT_BASE;
                // An all-wild run has no paying type, so the wild type is used to pick the sound
                // clip.
                if (basicType == ESymbolTypeCashFarm.ST_INVALID) basicType = ESymbolTypeCashFarm.ST_WILD;
                AudioClip audioClip = IconsWonShort[(int)basicType];

                // Runs of up to 2 symbols use the short clip, 3 to 4 use the middle clip, and 5 or
                // more use the long clip with the extra effect type and time.
                if (Count > ShortWonEffectIconCount && Count < ExtraWonEffectIconCount)
                {
                    newShowTime = WonEffectTime;
                    type = EWonType.WT_BASE;
                    audioClip = IconsWonMiddle[(int)basicType];
                }
                else if (Count >= ExtraWonEffectIconCount)
                {
                    newShowTime = ExtraWonEffectTime;
                    type = EWonType.WT_EXTRA;
                    audioClip = IconsWonLong[(int)basicType];
                }

                // Symbols are turned grey only before the first win is added. Every symbol that
                // then shows a won effect stands out from the grey grid.
                SetGreyscaleIconMode();

                foreach (CSymbolCashFarm symbol in symbols)
                {
                    symbol.ShowWonEffect(type);
                }

                m_WonLines.Add(new CWonLineCashFarm(leftSymbolSum, m_PayLines[i], reelIndexes, symbols, newShowTime,
                    type, m_Audio, audioClip));

                m_WinSum += leftSymbolSum;
            }
            else
            {
                SetGreyscaleIconMode();

                AudioClip audioClip = IconsWonShort[11];

                if (wildCount > ShortWonEffectIconCount && wildCount < ExtraWonEffectIconCount)
                {
                    audioClip = IconsWonMiddle[11];
                }
                else if (wildCount >= ExtraWonEffectIconCount)
                {
                    audioClip = IconsWonLong[11];
                }

                foreach (CSymbolCashFarm symbol in symbols)
                {
                    symbol.ShowWonEffect(EWonType.WT_BASE);
                }

                m_WonLines.Add(new CWonLineCashFarm(wildSum, m_PayLines[i], reelWildIndexes, wilds, WonEffectTime,
                    EWonType.WT_BASE, m_Audio, audioClip));

                m_WinSum += wildSum;
            }
        }

        // Scatters are counted over the whole grid, not along lines. Their order in the found list
        // serves as the index list for the scatter line.
        List<Vector2> cellCoords = new List<Vector2>();
        List<int> reelScatterIndexes = new List<int>();
        List<CSymbolCashFarm> scatters = new List<CSymbolCashFarm>();

        int scatterIndex = 0;

        for (int i = 0; i < ReelsCount; i++)
        {
            for (int j = 0; j < SymbolsCount; j++)
            {
                CSymbolCashFarm symbol = m_Symbols[i, j];

                if (symbol.GetSymbolType() != ESymbolTypeCashFarm.ST_SCATTER)
                {
                    continue;
                }

                cellCoords.Add(new Vector2(i, j));
                scatters.Add(symbol);
                reelScatterIndexes.Add(scatterIndex++);
            }
        }

        // A scatter win pays on the total bet, since the cost is also multiplied by the active
        // line count. Three or more scatters use the scatter effect type and lock take and risk,
        // because the bonus trigger follows in HideWonEffect.
        if (scatters.Count > 0 && scatters[0].GetMinSize() <= scatterIndex)
        {
            SetGreyscaleIconMode();

            CPayLine payLine = CreateScatterLine(cellCoords);
            int sum = scatters[0].GetCost(scatterIndex) * GetBet() * m_ActivePayLinesCount * BonusMultiplier;
            AudioClip effect = (scatterIndex >= 3) ? IconsWonScatterLong : IconsWonScatter;

            if (scatterIndex >= 3)
            {
                m_WonLines.Add(new CWonLineCashFarm(sum, payLine, reelScatterIndexes, scatters, ScatterEffectTime,
                    EWonType.WT_SCATTER, m_Audio, effect));

                TakeButton.interactable = false;
                RiskButton.interactable = false;
            }
            else
            {
                m_WonLines.Add(new CWonLineCashFarm(sum, payLine, reelScatterIndexes, scatters, ScatterEffectTime,
                    EWonType.WT_BASE, m_Audio, effect));

                foreach (CSymbolCashFarm symbol in scatters)
                {
                    symbol.ShowWonEffect(EWonType.WT_BASE);
                }
            }

            m_WinSum += sum;
        }

        WinText.text = m_WinSum.ToString();
        SetTournamentsWin(m_WinSum);
        SavePlayerStates();

        // Outside tournaments, a failed credit check has already called GameOver, so nothing else
        // is enabled.
        if (!m_IsTournamentActive && !CheckCredits())
        {
            return;
        }

        if (m_IsBonusGameActive)
        {
            m_BonusGame.SetWinText(m_WinSum);
        }

        // A losing spin in a tournament that can no longer continue stops here.
        // CheckTournamentsGame has already ended the game.
        if(m_WonLines.Count == 0 && !CheckTournamentsGame())
        {
            return;
        }

        if (!m_IsAutoSpin)
        {
            SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
        }

        // Wins start the line-by-line display. Without wins, a bonus goes straight to its next
        // spin or finishes, and auto play banks the zero win and respins after AutoSpinTimeout.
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
            float timeOut = CheckBonusGameIcon();
            StartCoroutine(DelayAction(timeOut, () => { OnBonusEffectFinished(); }));          
        }
        else if (m_IsAutoSpin)
        {
            TakeWin();

            StartCoroutine(DelayAction(AutoSpinTimeout, () => { StartSpin(); }));
        }
    }

    private void SetGreyscaleIconMode()
    {
        // This acts only once per evaluation, before any won line has been added. Later calls in
        // the same evaluation return at once.
        if(m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count > 0)
        {
            return;
        }

        foreach (CSymbolCashFarm symbol in m_Symbols)
        {
            if (symbol != null)
            {
                symbol.SetGrayScaleMode();
            }
        }
    }

    private void ShowAllWonEffects()
    {
        m_IsWonEffectEnabled = true;
        m_WonEffectTime = 0;
        m_WonLinesIndex = 0;
        // The bonus background music pauses during the win display. HideWonEffect resumes it when
        // the pass ends.
        if(m_IsBonusGameActive)
        {
            m_BonusBackAudio.Pause();
        }
        ShowWonEffect();
    }

    private void HideAllWonEffects()
    {
        // This resets every line, symbol and won line to its base look. Empty grid cells are
        // skipped, and a null won-line list is tolerated, because Init can reach this before
        // either exists.
        if (m_Audio.isPlaying)
        {
            m_Audio.Stop();
        }        

        foreach (CPayLine Line in m_PayLines)
        {
            Line.HideOutLines();
            Line.SetLabelBaseColor();
        }

        foreach (CSymbolCashFarm symbol in m_Symbols)
        {
            if (symbol != null)
            {
                symbol.SetBaseColor();
                symbol.HideWonEffect();
            }
        }

        if (m_WonLines != null)
        {
            foreach (CWonLineCashFarm Line in m_WonLines)
            {
                Line.HideWonEffect(false);
            }
        }
    }

    private void ShowWonEffect()
    {
        SetDarkColor();

        CWonLineCashFarm Line = m_WonLines[m_WonLinesIndex];
        // The first pass shows each line for its own time, such as 2, 4 or 6 seconds. Repeat
        // passes show each line for 1 second.
        m_EffectTimeout = (m_IsWonEffectShowFirstTime) ? Line.GetShowTime() : WonEffectShowSecondTime;

        if (Line.IsScatter())
        {
            foreach (CSymbolCashFarm symbol in m_Symbols)
            {
                symbol.HideWonEffect();
            }
        }

        Line.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

    private void HideWonEffect()
    {
        m_WonEffectTime = 0;
        // The scatter line is added last in CheckPayLines, so the flag read when the final line
        // ends decides whether the bonus is triggered.
        bool WasScatter = m_WonLines[m_WonLinesIndex].IsScatter();

        m_WonLines[m_WonLinesIndex].HideWonEffect(false);

        m_WonLinesIndex++;

        if (m_WonLinesIndex < m_WonLines.Count)
        {
            ShowWonEffect();
        }
        else
        {
            m_IsWonEffectEnabled = false;
            bool IsShowFirstTime = m_IsWonEffectShowFirstTime;
            m_IsWonEffectShowFirstTime = false;
            m_WonLinesIndex = 0;

            foreach (CPayLine Line in m_PayLines)
            {
                Line.HideOutLines();
                Line.SetLabelBaseColor();
            }

            if (m_IsBonusGameActive)
            {
                m_BonusBackAudio.Play();
            }

            // A scatter line starts or extends the bonus with BonusSpinCount free spins. The panel
            // receives the old bonus flag to tell a new run from a retrigger, and the flag is set
            // and saved afterwards.
            if (WasScatter)
            {
                SetDarkColor();

                if(!m_IsBonusGameActive)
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
                float timeOut = CheckBonusGameIcon();
                StartCoroutine(DelayAction(timeOut, () => { OnBonusEffectFinished(); }));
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

                if (IsShowFirstTime)
                {
                    PlayWaitingTakeWon();
                }
            }
        }
    }

    private void SetDarkColor()
    {
        if (m_CheatEffectType == EEffectType.ET_Grayscale)
        {
            foreach (CSymbolCashFarm symbol in m_Symbols)
            {
                symbol.SetDarkColor();
            }
        }

        foreach (CPayLine Line in m_PayLines)
        {
            Line.SetLabelDarkColor();
        }
    }

    private void FinishBonusGame()
    {
        // The panel is shown with the finished flag. The bonus flag itself stays set until
        // OnHidedBonusPanel reports that the run finished.
        m_BonusGame.ShowPanel(m_IsBonusGameActive, true);
        m_BonusSpinCount = 0;

        TakeButton.gameObject.SetActive(true);
        RiskButton.gameObject.SetActive(true);
        AutoButton.gameObject.SetActive(false);
        StopAutoButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// This calls the callback after the given scaled seconds on a coroutine of this component. The
    /// callback never runs if the component's GameObject is deactivated or destroyed first.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    /// <summary>
    /// This saves progress and returns zero, so its callers schedule the next bonus step without
    /// extra delay.
    /// </summary>
    private float CheckBonusGameIcon()
    {
        SavePlayerStates();
        float effectTime = 0.0f;

        return effectTime;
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

    // Waiting
    private void PlayWaitingTakeWon()
    {
        TakeButton.interactable = true;
        RiskButton.interactable = true;

        m_IsWaitingEnabled = true;
        // Any previous loop of the waiting effect is stopped before a new one starts, so two loops
        // never reschedule side by side.
        if (m_WaitingCoroutine != null)
        {
            StopCoroutine(m_WaitingCoroutine);
        }
        PlayWaitingEffect();
    }

    private void PlayWaitingEffect()
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }

        float deltaTime = 0.0f;
        int callsCount = 4;
        
        // This queues four sprite toggles at 0, 0.5, 1.0 and 1.5 seconds. Even steps light Take
        // and odd steps light Risk, so the two buttons blink in turn.
        for(int i = 0; i < callsCount; i++)
        {
            deltaTime = PlayWaitingEffectTime / callsCount * i;
            bool IsTakeEnabled = i % 2 == 0;

            StartCoroutine(DelayAction(deltaTime, () => { SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled); }));
        }

        m_Audio.PlayOneShot(WaitingTakeWon);
        // The effect reschedules itself every PlayWaitingEffectTime seconds. The loop ends at the
        // first rescheduled call after m_IsWaitingEnabled is cleared.
        m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () => { PlayWaitingEffect(); }));
    }

    private void StopWaitingEfect()
    {
        // Both sprites are restored before the flag is cleared, because SetTakeRiskButtonSprite
        // ignores calls once waiting is off.
        SetTakeRiskButtonSprite(true, true);
        m_IsWaitingEnabled = false;
    }

    private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
    {
        if (!m_IsWaitingEnabled)
        {
            return;
        }

        TakeButton.image.sprite = (_IsTakeEnabled) ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
        RiskButton.image.sprite = (_IsRiskEnabled) ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
    }

	// Save & Load
	public override void SavePlayerStates()
    {
        // Normal play writes bonus progress to ObscuredPrefs and the rest through UserManager.
        // Tournament play hands all progress to the tournament game instead.
        if(!m_IsTournamentActive)
        {
            ObscuredPrefs.SetBool("IsBonusGameActive", m_IsBonusGameActive);
            ObscuredPrefs.SetInt("BonusIconType", m_BonusIconType);
            ObscuredPrefs.SetInt("BonusSpinCount", m_BonusSpinCount);
            ObscuredPrefs.Save();

            UserManager.Instance.SetLinesCount(m_ActivePayLinesCount);
            UserManager.Instance.SetBetIndex(m_BetLineIndex);
            UserManager.Instance.SetWinSum(m_WinSum);
            UserManager.Instance.SaveUserStates((int)m_Credits);
        }
        else
        {
            m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
        }
    }

    private void LoadPlayerStates()
    {
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

        if (!m_IsTournamentActive)
        {
            // Missing keys fall back to the defaults. The line count always comes from
            // UserManager.MaxLines rather than a saved value.
            m_Credits = (ObscuredPrefs.HasKey("Credits")) ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;

            m_BetLineIndex = (ObscuredPrefs.HasKey("BetIndex")) ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
            m_WinSum = (ObscuredPrefs.HasKey("WinSum")) ? ObscuredPrefs.GetInt("WinSum") : 0;

            m_IsBonusGameActive = (ObscuredPrefs.HasKey("IsBonusGameActive")) ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
            m_BonusIconType = (ObscuredPrefs.HasKey("BonusIconType")) ? ObscuredPrefs.GetInt("BonusIconType") : -1;
            m_BonusSpinCount = (ObscuredPrefs.HasKey("BonusSpinCount")) ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
        }
        else
        {
            CCurrentTournamentData CurrentTournament = UserManager.Instance.GetCurrentTournament();

            // A tournament starts from default credits at bet index 0. The real stake is the
            // tournament's own bet, and the win and bonus progress are restored from the
            // tournament data.
            m_Credits = DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = 0;

            m_TournamentBet = CurrentTournament.m_Bet;
            m_WinSum = CurrentTournament.m_WinSum;

            m_IsBonusGameActive = CurrentTournament.m_IsBonusGameActive;
            m_BonusIconType = CurrentTournament.m_BonusIconType;
            m_BonusSpinCount = CurrentTournament.m_BonusSpinCount;

            m_TournamentGame.LoadPlayerStates(CurrentTournament.m_ID, CurrentTournament.m_Score,
                                              CurrentTournament.m_SpinCount, CurrentTournament.m_TimeLeft);
        }
    }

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
    /// The first click after the lockout is accepted and restarts the lockout. Any debounced button
    /// pressed within ButtonDisabledTime of that click is then ignored.
    /// </summary>
    private bool IsButtonClickEnabled()
    {
        if (m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            return false;
        }

        m_ButtonDisabledTimeout = 0.0f;
        return true;
    }

    //Tournaments
    private void SetTournamentsWin(int _Win)
    {
        if(!m_IsTournamentActive)
        {
            return;
        }

        m_TournamentGame.SetWin(_Win);
    }

    private void AddTournamentsScore(int _Score)
    {
        if(!m_IsTournamentActive)
        {
            return;
        }

        m_TournamentGame.AddScore(_Score);
    }

    private bool CheckTournamentsGame()
    {
        // A tournament ends only outside a bonus. Auto play is switched off first so that no
        // further spin is scheduled.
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
        // A time-out is deferred while wins are on display, reels are moving or a bonus is
        // running. Those paths call CheckTournamentsGame themselves when they end.
        if(m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
        {
            return;
        }

        CheckTournamentsGame();
    }
}
