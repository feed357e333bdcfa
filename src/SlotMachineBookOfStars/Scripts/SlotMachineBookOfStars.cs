/*
 * Drives one slot machine scene from loading to game over. Start loads saved player state, either
 * from ObscuredPrefs or from the current tournament record, and Init builds the pay lines, the
 * base and bonus reels and an empty symbol grid, then resumes any unfinished bonus round or
 * pending win. A spin debits the stake and starts every reel with a random offset, and the reels
 * report back through OnSymbolFinished and OnSymbolStopped. When the last symbol stops,
 * CheckPayLines scores the lines and the scatters, and Update then steps the won-line effects
 * through HideWonEffect, which leads to the bonus panel, a bonus-icon pass, the next auto spin, or
 * waiting for Take or Risk. Credits, win sum, bet index, line count and bonus state are shared
 * fields saved after most changes, and tournament mode swaps the bet, the save target and the
 * game-over rule.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Start reads m_Audio with GetComponent, so the attribute guarantees that lookup finds a source.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineBookOfStars : CSlotMachineBase
{
	[Header("Common")]
	public ECheckPayLinesType CheckType;
	public int DefaultBetIndex;
	/// <summary>
	/// Only the first ReelsCount entries are used by InitReels, while SetStatusExtraBetActive walks
	/// every entry of both arrays.
	/// </summary>
	public CReelBookOfStars[] BaseReel;
	public CReelBookOfStars[] BonusReel;
    [Space]
	public CPayLine PayLineBase;
	public CPayLineConfig PayLinesConfig;
    [Space]
    public CMenuInfo m_MenuInfo;

    [Header("Interface")]
	public Image BaseUIPanelImage;
    public TextMeshProUGUI LinesText;
	public TextMeshProUGUI CreditsText;
	public TextMeshProUGUI BetText;
	public TextMeshProUGUI BetLineText;
	public TextMeshProUGUI WinText;
	[Space]
    public Button InfoButton;
    public Button AutoButton;
	public Button StopAutoButton;
	public Button RiskButton;
    public Button CloseRiskButton;
    public Button DecBetLineButton;
	public Button IncBetLineButton;
	public Button DecLinesButton;
    public Button IncLinesButton;
    [Space]
	public Button TakeButton;
    public Button SpinButton;
	public Button StopSpinButton;
	[Space]
    public Sprite TakeButtonEnabledSprite;
    public Sprite TakeButtonDisabledSprite;
    public Sprite RiskButtonEnabledSprite;
    public Sprite RiskButtonDisabledSprite;
    [Space]
	public int[] BetLineConfig;
	public CBonusGameBookOfStars m_BonusGame;
	public CRiskGameBookOfStars m_RiskGame;

    [Header("Sounds")]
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
    [Space]
	public List<AudioClip> Scatters;
    public List<AudioClip> IconsWonShort;
	public List<AudioClip> IconsWonLong;
	public AudioClip IconsWonScatter;
	public AudioClip IconsWonBonus;
	[Space]
	public AudioClip IconsSetBonus;
	public AudioClip RiskWon;
	public AudioClip RiskLost;
	public AudioClip WaitingTakeWon;
	[Space]
	public AudioClip ExtraBetActivation;
	public AudioClip ExtraBetDeactivation;

	public GameObject BonusBackgroundGroup;
	public CAdsSystem m_AdsSystem;

	[Header("Extra Bet")]
	public Image BottonPanel;
	public Sprite BottonPanelDefault;
	public Sprite BottonPanelExtraBet;
	/// <summary>
	/// Subtracted from the ReelStop clip length, so CheckPayLines runs that much sooner after the
	/// last symbol stops.
	/// </summary>
	public float MinusDelayAfterSpin;
	// Переменная отвечает за отображение демо информации о количестве скаттеров и бонусов
	public GameObject DebugPanel;


	/// <summary>
	/// Points at either m_Reels_Base or m_Reels_Bonus; SetCurrentReel swaps it, and StartSpin,
	/// StopSpin and the scatter extension all go through it.
	/// </summary>
	private CReelBookOfStars[] m_Reels;
	private CReelBookOfStars[] m_Reels_Base;
	private CReelBookOfStars[] m_Reels_Bonus;

	// Линии
	private CPayLine[] m_PayLines;


	/// <summary>
	/// Landed symbols by [reel, row], filled by OnSymbolFinished. Entries stay null until the first
	/// spin lands, which is why HideAllWonEffects and SetGreyscaleIconMode check for null.
	/// </summary>
	private CSymbolBookOfStars[,] m_Symbols;
	/// <summary>
	/// Sum of the StartSpin return values of all reels, counted down by OnSymbolStopped; zero
	/// triggers evaluation, and a positive value also means a spin is running for
	/// UpdateBetLineControls and OnTournamentTimeFinushed.
	/// </summary>
	private int m_SpinedSymbolsCount;
	/// <summary>
	/// Per reel count of visible symbols landed in the current spin; reaching SymbolsCount marks
	/// that reel as complete for the scatter checks.
	/// </summary>
	private int[] m_SpinedReels;
	/// <summary>
	/// Per row counters consumed by the label offset getters, so each new label on the same row
	/// gets the next slot in the alternating sequence.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;
	private int[] m_RightLabelPositionYOffsets;

	/// <summary>
	/// Won lines of the last evaluation, shown one at a time; m_WonLinesIndex is the one currently
	/// displayed.
	/// </summary>
	private List<CWonLineBookOfStars> m_WonLines;
	private int m_WonLinesIndex;
	private bool m_IsWonEffectEnabled;
	/// <summary>
	/// Grows in Update up to ButtonDisabledTime, and IsButtonClickEnabled resets it to zero, so
	/// accepted clicks are at least ButtonDisabledTime apart.
	/// </summary>
	private float m_ButtonDisabledTimeout;
	private float m_WonEffectTime;
	private float m_EffectTimeout;
	/// <summary>
	/// Set by a manual base spin; Update reveals the stop button once m_ShowStopSpinButtonTime
	/// passes ShowStopSpinButtonTimeOut.
	/// </summary>
	private bool m_CanShowStopSpinButton;
	private float m_ShowStopSpinButtonTime;
	private bool m_IsAutoSpin;
	private int m_ScatterCount;
    private bool m_WasBonusGamePlaing;
    private bool m_IsRiskGameActive;

    /// <summary>
    /// Allows the scatter slow-down on the remaining reels at most once per spin; StopSpin clears
    /// it so a stopped spin is not lengthened.
    /// </summary>
    private bool m_CanContinueSpin;

    /// <summary>
    /// While true the Take and Risk sprites keep blinking; m_WaitingCoroutine is the pending
    /// restart of that loop.
    /// </summary>
    private bool m_IsWaitingEnabled;
    private Coroutine m_WaitingCoroutine;

	private AudioSource m_Audio;
    private AudioSource m_BonusBackAudio;
    [HideInInspector]
    public AudioSource m_ButtonsAudio;

    public CTournamentGame m_TournamentGame;


    // Structure fields
    //Common
	public static Vector2 CellSize = new Vector2(1.42f, 1.28f);
    /// <summary>
    /// Number of label slots per cell height: with 1.28 / 5 each slot is 0.256 units.
    /// </summary>
    public static int LabelOnSymbol = 5;

    public int DefaultCredits = 1000;
	public float SpinSpeed = 0.5f;
	public float SpinTime = 2.0f;

	public float ScatterSpinSpeed = 0.7f;
	public float ScatterSpinTime = 1.5f;
	/// <summary>
	/// Start overwrites both from UserManager. Random.Range with ints excludes the maximum, so the
	/// defaults give offsets -5 to 4.
	/// </summary>
	public int RandMin = -5;
	public int RandMax = 5;
	/// <summary>
	/// Percent chance in a bonus spin that a reel keeps its plain random offset; a roll from 0 to
	/// 99 at or above this value swaps in an offset without a scatter, so 2 keeps the plain offset
	/// on about 2 rolls in 100.
	/// </summary>
	public int ChanceGetScatterInBonusGame = 2;

	public float ReelDelayTime = 0.4f;
	public float ShowStopSpinButtonTimeOut = 1.6f;

    [HideInInspector]
    public bool IsExtraBetActive = true;

	//Bonus
	public int BonusSpinCount = 10;
    public float BonusSetingIconTimeout = 0.25f;
    public float BonusPlayEffectTimeout = 0.3f;

	// Others
	private float PlayWaitingEffectTime = 2.0f;
    public float AutoSpinTimeout = 0.5f;
	public float ExitTimeout = 1.0f;

	/// <summary>
	/// A won run of at least this many cells gets the extra effect type, the long sound and
	/// ExtraWonEffectTime.
	/// </summary>
	private int ExtraWonEffectIconCount = 5;
	private float ButtonDisabledTime = 0.3f;
	/// <summary>
	/// Display time of each won line on repeat passes; the first pass uses each line's own show
	/// time.
	/// </summary>
	private float WonEffectShowSecondTime = 1.0f;
	private float WonEffectTime = 2.0f;
	private float ExtraWonEffectTime = 4.0f;
	private float ScatterEffectTime = 6.0f;

	/// <summary>
	/// True for the first pass through the won lines after an evaluation; HideWonEffect clears it
	/// after that pass.
	/// </summary>
	private bool m_IsWonEffectShowFirstTime = true;


    // Player States
    private ObscuredInt m_Credits = 0;
	private ObscuredInt m_BetLineIndex = 0;
	private ObscuredInt m_ActivePayLinesCount = 0;
    private ObscuredInt m_WinSum = 0;

	private ObscuredBool m_IsBonusGameActive = false;
	/// <summary>
	/// Held as an int so it fits ObscuredInt; GetBonusIconType casts it back, and ST_INVALID means
	/// no bonus icon is chosen.
	/// </summary>
	private ObscuredInt m_BonusIconType = (int)ESymbolTypeBookOfStars.ST_INVALID;
	private ObscuredInt m_BonusSpinCount = 0;



	public ObscuredBool m_IsTournamentActive = false;
	/// <summary>
	/// Bet per line while a tournament is active, replacing BetLineConfig; loaded from the
	/// tournament data.
	/// </summary>
	private int m_TournamentBet = 10;


	/// <summary>
	/// Left at ET_Grayscale here; it gates the grey and dark symbol modes used during win effects.
	/// </summary>
	private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;


	/// <summary>
	/// Lowers the frame rate to 10 during set-up, and Init raises it to 40 with vSync at the end.
	/// The crypto key is assigned before LoadPlayerStates so every ObscuredPrefs read in it uses
	/// that key.
	/// </summary>
	private void Start()
	{
		if (m_AdsSystem != null)
		{
			m_AdsSystem.ShowBanners();
		}

		// Disables the screen from dimming.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Disabling vertical synchronization
        QualitySettings.vSyncCount = 0;
        // Setting the number of frames per second
        Application.targetFrameRate = 10;

        // Set aspect size for camera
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
		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;


		LoadPlayerStates();
		Init();
	}

    /// <summary>
    /// Pay lines come first because InitReels and UpdateBetLineControls read m_PayLines. A saved
    /// bonus with spins left is resumed with an immediate spin, while one with none left is cleared
    /// and the base reels shown. Outside a bonus a saved win is moved to credits: 500 credits with
    /// a win of 40 become 540 and a win of 0.
    /// </summary>
    private void Init()
	{
		InitPayLines();
		InitReels();
		SetStatusExtraBetActive();
		InitSymbols();

		m_BonusGame.Init(this);
		m_RiskGame.Init(this);
		m_TournamentGame.Init(this);
		m_MenuInfo.Init(this);

		// In tournament mode the base bet and balance controls are hidden and the tournament UI
		// takes their place.
		SetBaseGameControlsVisible(!m_IsTournamentActive);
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

		if (!m_IsBonusGameActive && m_WinSum > 0)
		{
			// Сoncludes the current win with the balance
			m_Credits += m_WinSum;
			AddTournamentsScore(m_WinSum);
			m_WinSum = 0;
		}

		WinText.text = m_WinSum.ToString();
		CreditsText.text = m_Credits.ToString();
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		BetLineText.text = GetBet().ToString();

		// Rewrites BetText with the extra-bet factor and sets the enabled state of the bet and
		// line buttons.
		UpdateBetLineControls();

		m_WonLines = new List<CWonLineBookOfStars>();
		m_IsAutoSpin = false;
		m_ScatterCount = 0;

        // Default values
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 40;
    }

    /// <summary>
    /// Runs three timers: the click debounce, the delayed reveal of the stop-spin button, and the
    /// won-effect display, which calls HideWonEffect to move to the next line once m_EffectTimeout
    /// passes.
    /// </summary>
    private void Update()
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
    /// Charges the spin by mode: a bonus spin uses up one free spin, a tournament spin goes to
    /// m_TournamentGame, and a base spin debits bet × lines × 2 with extra bet on, so bet 2 on 10
    /// lines costs 40. Reels start in check order, each ReelDelayTime later than the last (0, 0.4,
    /// 0.8 s and so on), and state is saved after the debit.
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
			// Reduce credit and update its value on the display
			m_Credits -= (GetBet() * m_ActivePayLinesCount) * (IsExtraBetActive ? 2 : 1);
			CreditsText.text = m_Credits.ToString();

			m_WasBonusGamePlaing = false;
		}

		SpinButton.interactable = false;
		// Auto and bonus spins never show the stop button. The auto button is shown here so it can
		// be pressed while this spin runs, which makes the end of the spin take the win and start
		// the next one.
		if (!m_IsAutoSpin && !m_IsBonusGameActive)
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0;
			AutoButton.gameObject.SetActive(true);
		}

		m_SpinedSymbolsCount = 0;
		int reelsCount = m_Reels.Length;
		for (int i = 0; i < reelsCount; i++)
		{
			// With RightToLeft, i = 0 maps to the last reel, so the rightmost reel starts first
			// and gets no delay.
			int reelIndex = (CheckType == ECheckPayLinesType.LeftToRight ? i : reelsCount - 1 - i);

			int offset = Random.Range(RandMin, RandMax);
			if (m_IsBonusGameActive)
			{
				if (Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
				{
					offset = m_Reels[reelIndex].GetSpinOffsetWithoutScatter(offset);
				}
			}

			// Every entry of m_SpinedReels is reset here because the loop covers every i.
			m_SpinedSymbolsCount += m_Reels[reelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, offset);
			m_SpinedReels[i] = 0;
		}

		UpdateBetLineControls();
		SavePlayerStates();

		if (!m_IsBonusGameActive)
		{
			m_Audio.PlayOneShot(ReelSpin);
		}
	}

    /// <summary>
    /// Each reel is told to stop, and results still arrive through OnSymbolFinished and
    /// OnSymbolStopped. Clearing m_CanContinueSpin keeps the scatter slow-down from starting
    /// afterwards.
    /// </summary>
    public void StopSpin()
	{
		m_Audio.Stop();
		StopSpinButton.gameObject.SetActive(false);

		m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;

		foreach (CReelBookOfStars reel in m_Reels)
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
		return CSlotMachineBase.ReelsCount;
	}

    /// <summary>
    /// Win amount accumulated on lines
    /// </summary>
    public int GetWinSum()
	{
		return m_WinSum;
	}

    public int GetBet()
	{
		return GetBetByIndex(m_BetLineIndex);
	}

    /// <summary>
    /// In a tournament the index is ignored and the fixed tournament bet is returned.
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

	public void SetBonusIconType(ESymbolTypeBookOfStars _BonusType)
	{
		m_BonusIconType = (int)_BonusType;
    }

	public ESymbolTypeBookOfStars GetBonusIconType()
	{
		return (ESymbolTypeBookOfStars)(int)m_BonusIconType;
    }

	public int GetBonusSpinCount()
	{
		return m_BonusSpinCount;
    }

	// Setup reels
	private void InitReels()
	{
		m_Reels_Base = new CReelBookOfStars[CSlotMachineBase.ReelsCount];
		m_Reels_Bonus = new CReelBookOfStars[CSlotMachineBase.ReelsCount];

		m_SpinedReels = new int[CSlotMachineBase.ReelsCount];

		for (int i = 0; i < CSlotMachineBase.ReelsCount; ++i)
		{
			CReelBookOfStars reel = BaseReel[i];
			reel.Init(this, i);
			reel.GetComponent<Transform>().SetParent(transform);
			reel.MoveOn(Random.Range(RandMin, RandMax));
			m_Reels_Base[i] = reel;
		}

		for (int i = 0; i < CSlotMachineBase.ReelsCount; ++i)
		{
			CReelBookOfStars reel = BonusReel[i];
			reel.Init(this, i);
			reel.GetComponent<Transform>().SetParent(transform);
			reel.MoveOn(Random.Range(RandMin, RandMax));
			m_Reels_Bonus[i] = reel;
		}

		SetCurrentReel(m_IsBonusGameActive);
	}

	/// <summary>
	/// Swaps the active reel set and shows only its symbols; called at start and again when a
	/// resumed bonus turns out to have no spins left.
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

	private void SetVisibleStatusReel(CReelBookOfStars[] ReelList, bool IsVisible)
	{
		for (int i = 0; i < ReelList.Length; ++i)
		{
			CReelBookOfStars reel = ReelList[i];

			for (int j = 0; j < reel.m_Symbols.Length; ++j)
			{
				CSymbolBookOfStars symbol = reel.m_Symbols[j];

				symbol.gameObject.SetActive(IsVisible);
            }
		}
	}

	// Setup lines
	private void InitPayLines()
	{
		m_LeftLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		m_RightLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		for (int i = 0; i < CSlotMachineBase.SymbolsCount; ++i)
		{
			m_LeftLabelPositionYOffsets[i] = 0;
			m_RightLabelPositionYOffsets[i] = 0;
		}

		// Lines
		int linesCount = PayLinesConfig.GetLinesCount();

		m_PayLines = new CPayLine[linesCount];
		for (int i = 0; i < linesCount; ++i)
		{
			CPayLine line = Instantiate<CPayLine>(PayLineBase);
			line.Init(this, i, linesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false,
						PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX,
						true, true);

			line.GetComponent<Transform>().SetParent(transform);
			m_PayLines[i] = line;
		}
	}

	/// <summary>
	/// Builds an extra line through the scatter cells, with the scatter colour and index 0, for the
	/// scatter won line added at the end of CheckPayLines.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		CPayLine line = Instantiate<CPayLine>(PayLineBase);
		line.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true,
					PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX,
					true, true);

		line.GetComponent<Transform>().SetParent(transform);
		return line;
	}

	// Setup symbols
	private void InitSymbols()
	{
		m_Symbols = new CSymbolBookOfStars[CSlotMachineBase.ReelsCount, CSlotMachineBase.SymbolsCount];
	}

	///! Receives notifications which symbol have finished spin

	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolBookOfStars _Symbol)
	{
		if (_SymbolIndex >= 0 && _SymbolIndex < CSlotMachineBase.SymbolsCount)
		{
			m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
            ++m_SpinedReels[_ReelIndex];

			if (_Symbol.GetSymbolType() == ESymbolTypeBookOfStars.ST_WILD)
			{
				++m_ScatterCount;
			}

			int reelsCount = m_Reels.Length;
			if (m_SpinedReels[_ReelIndex] == CSlotMachineBase.SymbolsCount)
			{
				bool IsScatterReel = false;
				for (int i = 0; i < CSlotMachineBase.SymbolsCount; i++)
				{
					if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeBookOfStars.ST_WILD)
					{
						IsScatterReel = true;
						break;
					}
				}

				bool IsScatterSewAll = IsScatterReel && m_ScatterCount + reelsCount - _ReelIndex - 1 >= 3;
				AudioClip SymbolsSound = IsScatterSewAll ? Scatters[m_ScatterCount - 1] : ReelStop;

				m_Audio.PlayOneShot(SymbolsSound);
				// With two or more wilds before the last reel, every later reel keeps spinning at
				// ScatterSpinSpeed. The delays grow by half a step each, 1.5, 2.25 and 3.0 s with
				// the defaults, and the bonus spin sound starts once the current clip ends.
				if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < reelsCount - 1)
				{
					StartCoroutine(DelayAction(SymbolsSound.length, () =>
					{
						m_Audio.Stop();
						m_Audio.PlayOneShot(ReelSpinBonus);
					}));

					float DelayBetweenReels = ScatterSpinTime;
					for (int NextReelIndex = _ReelIndex; NextReelIndex < reelsCount - 1; NextReelIndex++)
					{
						m_Reels[NextReelIndex + 1].СontinueSpin(DelayBetweenReels, ScatterSpinSpeed);
						DelayBetweenReels += (ScatterSpinTime / 2);
					}

					m_CanContinueSpin = false;
                }
			}
		}
	}

	///! Receives notifications which symbol have finished spin

	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolBookOfStars _Symbol)
	{
		--m_SpinedSymbolsCount;

		if (m_SpinedSymbolsCount > 0)
		{
			return;
		}

		m_Audio.Stop();
		StartCoroutine(DelayAction(ReelStop.length - MinusDelayAfterSpin, () =>
		{
			// Find won lines
			CheckPayLines();
			StopSpinButton.gameObject.SetActive(false);
			m_CanShowStopSpinButton = false;
		}));
	}

	/// <summary>
	/// The first flag says whether a bonus was already running and the second whether it has ended;
	/// the bonus flag is saved before branching. An ended bonus clears the bonus icon, marks a
	/// video ad as due and starts waiting for Take or Risk. A retrigger inside a bonus runs the
	/// bonus-icon pass and spins after its duration, and a freshly started bonus spins at once.
	/// </summary>
	public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
	{
		bool WasBonusGameActive = _IsBonusGameActive;
		m_IsBonusGameActive = !_IsBonusGameFinished;
		SavePlayerStates();

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_IsAutoSpin = false;

		if (_IsBonusGameFinished)
		{
            m_WasBonusGamePlaing = true;
            SetBonusIconType(ESymbolTypeBookOfStars.ST_INVALID);
			PlayWaitingTakeWon();
        }
		else if (WasBonusGameActive)
		{
			float DeltaTime = CheckBonusGameIcon();
			StartCoroutine(DelayAction(DeltaTime, () =>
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
	/// Take and Risk stay locked while a card is being resolved.
	/// </summary>
	public void OnRiskGameCardSelected()
	{
		TakeButton.interactable = false;
		RiskButton.interactable = false;
	}

	/// <summary>
	/// A loss clears the win and swaps Risk for the close button. A win doubles it, so 30 becomes
	/// 60. A dead heat keeps the amount, but like a win it re-enables Take and restarts the
	/// blinking.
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

			if (_Result != ERiskResult.RR_DeadHeat)
			{
				m_WinSum *= 2;
				WinText.text = m_WinSum.ToString();
				SetTournamentsWin(m_WinSum);
				SavePlayerStates();
				m_Audio.PlayOneShot(RiskWon);
			}
		}
	}

	/// <summary>
	/// Once the risk panel is gone, credits and the tournament state are checked again and may end
	/// the game.
	/// </summary>
	public void OnRiskGameHided()
	{
		CheckCredits();
		CheckTournamentsGame();
    }

    /// <summary>
    /// Plays the close sound, then after ExitTimeout seconds shuts down ads when present and loads
    /// the lobby scene; the two methods below work the same way for their scenes.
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
    /// At the maximum line count with extra bet off, the next increase turns extra bet on instead
    /// of adding a line.
    /// </summary>
    public void IncActivePayLines()
	{
		if (m_ActivePayLinesCount == UserManager.Instance.MaxLines && !IsExtraBetActive)
		{
			m_Audio.PlayOneShot(ExtraBetActivation);
			IsExtraBetActive = true;
			SetStatusExtraBetActive();
			UpdateBetLineControls();
		}
		else
		{
			SetActivePayLinesCount(m_ActivePayLinesCount + 1);
        }
	}

	/// <summary>
	/// Extra bet is always turned off first; only a later press removes a line. From maximum lines
	/// with extra bet on: Dec turns extra off, and Dec again leaves max - 1 lines.
	/// </summary>
	public void DecActivePayLines()
	{
		if (IsExtraBetActive)
		{
			m_Audio.PlayOneShot(ExtraBetDeactivation);
			IsExtraBetActive = false;
			SetStatusExtraBetActive();
			UpdateBetLineControls();
		}
		else
		{
			SetActivePayLinesCount(m_ActivePayLinesCount - 1);
        }
    }

    /// <summary>
    /// Steps the bet index; SetBetLineIndex ignores a step past either end of BetLineConfig.
    /// </summary>
    public void IncBetLine()
	{
		SetBetLineIndex(m_BetLineIndex + 1);
	}

	public void DecBetLine()
	{
		SetBetLineIndex(m_BetLineIndex - 1);
	}

	// Клик на бонусную иконку в демо панели
	public void OnCheatBonusButtonClick()
	{
		m_BonusSpinCount = 3;
		m_BonusGame.ShowPanel(m_IsBonusGameActive, false);

		if (m_IsTournamentActive && !m_IsBonusGameActive)
		{
			m_TournamentGame.SetUIVisible(false, true);
		}

		m_IsBonusGameActive = true;
	}

	/// <summary>
	/// Shows or hides the demo panel.
	/// </summary>
	public void OnCheatSwitchEffectButtonClick()
	{
		DebugPanel.SetActive(!DebugPanel.activeSelf);
	}

	/// <summary>
	/// Clears any running win effects before the info menu opens, then refreshes the pay table for
	/// the current bet and lines.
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
	/// Only switches the mode and the buttons; the next spin is started by CheckPayLines or
	/// HideWonEffect when the current result has been handled.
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
    /// With win effects running, a win is on screen, so Take, Risk and Spin become available;
    /// otherwise only the auto button comes back.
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
	/// An open risk game is closed first, then the blinking stops, both buttons are hidden and the
	/// win is credited; a video ad may follow when a bonus has just been played.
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
	/// Stops the blinking and the win effects before the risk panel opens, and Risk stays locked
	/// until the round result comes in.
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
	/// Hides the panel and both buttons but leaves them interactable for the next win.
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
	/// Moves the win into credits; the sound, display update, tournament score and save happen only
	/// when the win and the resulting credits are positive. CheckCredits and CheckTournamentsGame
	/// then decide whether play can continue.
	/// </summary>
	private void TakeWin()
	{
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		// Move win to balance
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
	/// Outside tournaments, lowers first the bet index and then the line count to what credits +
	/// win can pay. With bets {1, 2, 5}, index 2, 10 lines, extra bet on and 50 available: index 2
	/// costs 100, index 1 costs 40, so index 1 and 10 lines stay. With 1 available the index drops
	/// to 0, no line count fits, and the game is over.
	/// </summary>
	private bool CheckCredits()
	{
		if (m_IsTournamentActive)
		{
			return true;
		}

		bool CanContinueGame = false;
		int PotentialCredits = m_Credits + m_WinSum;

		for (int i = m_BetLineIndex; i >= 0; --i)
		{
			if (GetBetByIndex(i) * m_ActivePayLinesCount * (IsExtraBetActive ? 2 : 1) <= PotentialCredits || i == 0)
			{
				m_BetLineIndex = i;
				break;
			}
		}

		for (int i = m_ActivePayLinesCount; i >= 1; --i)
		{
			if (GetBet() * i * (IsExtraBetActive ? 2 : 1) <= PotentialCredits)
			{
				m_ActivePayLinesCount = i;
				CanContinueGame = true;
				break;
			}
		}
		UpdateBetLineControls();

		if (!CanContinueGame)
		{
			GameOver();
			return false;
		}

		return true;
	}

	/// <summary>
	/// Locks every control, then shows the normal game-over menu or, in a tournament, ends it and
	/// shows its score.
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
    /// Debounced, and limited to 1 through the number of pay lines. The old active lines are
    /// hidden, the first _Count are shown, and the new count is saved.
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
	/// Debounced and range checked; a valid index clears the win effects, refreshes the controls
	/// and pay table, and is saved.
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
	/// Bet and line buttons work only when idle: no auto, bonus, win effects, risk game, running
	/// spin or pending win. Increasing lines needs the next line to be affordable; at maximum lines
	/// with extra bet off it needs the doubled stake instead, since that press turns extra bet on.
	/// Lines beyond the active count are hidden.
	/// </summary>
	private void UpdateBetLineControls()
	{
		BetText.text = ((GetBet() * m_ActivePayLinesCount) * (IsExtraBetActive ? 2 : 1)).ToString();
		LinesText.text = m_ActivePayLinesCount.ToString();
		BetLineText.text = GetBet().ToString();

		bool CanIncLines = m_ActivePayLinesCount < m_PayLines.Length && GetBet() * (m_ActivePayLinesCount + 1) * (IsExtraBetActive ? 2 : 1) <= m_Credits;
		bool CanIncBetLine = m_BetLineIndex < BetLineConfig.Length - 1 && GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount * (IsExtraBetActive ? 2 : 1) <= m_Credits;
		bool CanDecLines = m_ActivePayLinesCount > 1;
		bool CanDecBetLine = m_BetLineIndex > 0;
		bool IsEnabled = !m_IsAutoSpin && !m_IsBonusGameActive &&
							!m_IsWonEffectEnabled && !m_IsRiskGameActive &&
							m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

		if (m_ActivePayLinesCount == UserManager.Instance.MaxLines && !IsExtraBetActive)
		{
			CanIncLines = GetBet() * m_ActivePayLinesCount * 2 <= m_Credits;
		}

		IncLinesButton.interactable = IsEnabled && CanIncLines;
		IncBetLineButton.interactable = IsEnabled && CanIncBetLine;
		DecLinesButton.interactable = IsEnabled && CanDecLines;
		DecBetLineButton.interactable = IsEnabled && CanDecBetLine;

		for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; ++i)
		{
			m_PayLines[i].HideLine();
		}
	}

	/// <summary>
	/// Hiding also hides every pay line, so none stays drawn in tournament mode.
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
	/// Updates the pay table only while the info menu is open.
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
	/// Centres the grid on the machine, with ReelsCount / 2 and SymbolsCount / 2 as integer
	/// divisions. With 5 reels, column 0 gives x = (0 - 2) × 1.42 = -2.84.
	/// </summary>
	public override Vector2 CoordToPos(Vector2 _Coord)
	{
		Vector2 pos = new Vector2((_Coord.x - CSlotMachineBase.ReelsCount / 2) * CellSize.x,
									(_Coord.y - CSlotMachineBase.SymbolsCount / 2) * CellSize.y);

		return pos;
	}

	/// <summary>
	/// Each call takes the next slot for the row and alternates around the centre: counters 0, 1,
	/// 2, 3, 4 become 0, -1, 1, -2, 2 after the integer halving, so 0, -0.256, +0.256, -0.512,
	/// +0.512 units.
	/// </summary>
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		float CellYOffset = CellSize.y / LabelOnSymbol;
		int Offset = m_LeftLabelPositionYOffsets[_SymbolIndex];
		m_LeftLabelPositionYOffsets[_SymbolIndex] = Offset + 1;

		if (Offset % 2 != 0)
		{
			Offset = -Offset - 1;
		}

		return Offset / 2 * CellYOffset;
	}

	/// <summary>
	/// Same alternating sequence as the left labels, with its own counters.
	/// </summary>
	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		float CellYOffset = CellSize.y / LabelOnSymbol;
		int Offset = m_RightLabelPositionYOffsets[_SymbolIndex];
		m_RightLabelPositionYOffsets[_SymbolIndex] = Offset + 1;

		if (Offset % 2 != 0)
		{
			Offset = Offset * -1 - 1;
		}

		return Offset / 2 * CellYOffset;
	}

	///! Finds won lines
	private void CheckPayLines()
	{
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();
		for (int i = 0; i < m_ActivePayLinesCount; ++i)
		{
			List<int> indexes = new List<int>();
			List<CSymbolBookOfStars> lineSymbols = new List<CSymbolBookOfStars>();

			List<int> ScatterIndexes = new List<int>();
			List<CSymbolBookOfStars> ScatterLineSymbols = new List<CSymbolBookOfStars>();

			Vector2[] cells = PayLinesConfig.GetLineCells(i);

			// Can start check from left or right, depending on CheckType
			int FirstIndex = (CheckType == ECheckPayLinesType.LeftToRight ? 0 : cells.Length - 1);

			// Determining the symbol
			CSymbolBookOfStars symbol = m_Symbols[(int)cells[FirstIndex].x, (int)cells[FirstIndex].y];
			ESymbolTypeBookOfStars firstType = symbol.GetSymbolType();
			ESymbolTypeBookOfStars currType = (firstType == ESymbolTypeBookOfStars.ST_WILD ? ESymbolTypeBookOfStars.ST_INVALID : firstType);

			indexes.Add(FirstIndex);
			lineSymbols.Add(symbol);

			// If the skatter is present in the line
			if (firstType == ESymbolTypeBookOfStars.ST_WILD)
			{
				ScatterIndexes.Add(FirstIndex);
				ScatterLineSymbols.Add(symbol);
            }

			for (int index = 1; index < cells.Length; ++index)
			{
				int CellIndex = (CheckType == ECheckPayLinesType.LeftToRight ? index : FirstIndex - index);

				CSymbolBookOfStars sym = m_Symbols[(int)cells[CellIndex].x, (int)cells[CellIndex].y];
				ESymbolTypeBookOfStars sType = sym.GetSymbolType();

				if (currType != ESymbolTypeBookOfStars.ST_INVALID && currType != sType && sType != ESymbolTypeBookOfStars.ST_WILD)
				{
					break;
				}

				if (sType != ESymbolTypeBookOfStars.ST_WILD)
				{
					currType = sType;
					symbol = sym;
				}

				indexes.Add(CellIndex);
				lineSymbols.Add(sym);

				// Adds a wild only while every earlier cell was also a wild, so W W A W records
				// two scatters, not three.
				if (sType == ESymbolTypeBookOfStars.ST_WILD && ScatterIndexes.Count == index)
				{
					ScatterIndexes.Add(CellIndex);
					ScatterLineSymbols.Add(sym);
				}

			}

			int idxCount = indexes.Count;
			int SymbolMinSize = symbol.GetMinSize();
			int ScatterIndexsCount = ScatterIndexes.Count;
			// With no scatter run this stays at the reel count, so the test below reduces to the
			// symbol run reaching its minimum size.
			int HorizontalIcons = GetReelsCount();

			if (ScatterIndexsCount != 0 && ScatterLineSymbols.Count > 0)
			{
				HorizontalIcons = ScatterLineSymbols[0].GetMinSize();
			}

			if (idxCount < SymbolMinSize && ScatterIndexsCount < HorizontalIcons)
				continue;

			// The line pays the larger of symbol cost × bet and scatter cost × bet × lines. A run
			// of 3 with cost 10 at bet 2 gives 20; with no wilds the scatter sum is 0, so 20 is
			// paid.
			int BetLineSum = symbol.GetCost(idxCount) * GetBet();

			int ScatterBonusSum = 0;
			if (ScatterIndexsCount > 0)
			{
				ScatterBonusSum = ScatterLineSymbols[0].GetCost(ScatterIndexsCount) * GetBet() * m_ActivePayLinesCount;
			}

			if (BetLineSum > ScatterBonusSum)
			{
				float ShowTime = WonEffectTime;
				EWonType WonType = EWonType.WT_BASE;
				AudioClip BetLineSound = IconsWonShort[(int)currType];

				if (idxCount >= ExtraWonEffectIconCount)
				{
					ShowTime = ExtraWonEffectTime;
					WonType = EWonType.WT_EXTRA;
					BetLineSound = IconsWonLong[(int)currType];
				}

				SetGreyscaleIconMode();
				foreach (CSymbolBookOfStars sym in lineSymbols)
				{
					sym.ShowWonEffect(WonType);
				}

				m_WonLines.Add(new CWonLineBookOfStars(BetLineSum, m_PayLines[i], indexes, lineSymbols, ShowTime, WonType, m_Audio, BetLineSound));
				m_WinSum += BetLineSum;
			}
			else
			{
				SetGreyscaleIconMode();
				foreach (CSymbolBookOfStars sym in lineSymbols)
				{
					sym.ShowWonEffect(EWonType.WT_BASE);
				}

				m_WonLines.Add(new CWonLineBookOfStars(ScatterBonusSum, m_PayLines[i], ScatterIndexes, ScatterLineSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, IconsWonShort[0]));
				m_WinSum += ScatterBonusSum;
			}
		}

		// If we find the skatter on the screen, show his effect and award
		List<Vector2> ScatterCells = new List<Vector2>();
		List<int> SpecialIndexes = new List<int>();
		List<CSymbolBookOfStars> ScatterSymbols = new List<CSymbolBookOfStars>();
		int IndexN = 0;

		for (int i = 0; i < CSlotMachineBase.ReelsCount; ++i)
		{
			for (int j = 0; j < CSlotMachineBase.SymbolsCount; j++)
			{
				CSymbolBookOfStars CurrentSymbol = m_Symbols[i, j];
				if (CurrentSymbol.GetSymbolType() != ESymbolTypeBookOfStars.ST_WILD)
				{
					continue;
				}

				ScatterCells.Add(new Vector2(i, j));
				ScatterSymbols.Add(CurrentSymbol);
				SpecialIndexes.Add(IndexN++);
			}
		}

		if (ScatterSymbols.Count > 0 && ScatterSymbols[0].GetMinSize() <= IndexN)
		{
			SetGreyscaleIconMode();
			CPayLine line = CreateScatterLine(ScatterCells);

			int BonusIconSum = ScatterSymbols[0].GetCost(IndexN) * GetBet() * m_ActivePayLinesCount;
			m_WonLines.Add(new CWonLineBookOfStars(BonusIconSum, line, SpecialIndexes, ScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, IconsWonScatter));
			m_WinSum += BonusIconSum;

			TakeButton.interactable = false;
			RiskButton.interactable = false;
        }

		// The total is shown and saved before any follow-up. A failed credit check stops here
		// after GameOver, and a result with no wins stops when the tournament cannot continue.
		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);
		SavePlayerStates();

		if (!m_IsTournamentActive)
		{
			if (!CheckCredits())
			{
				return;
            }
		}

		if (m_IsBonusGameActive)
		{
			m_BonusGame.SetWinText(m_WinSum);
		}

		if (m_WonLines.Count == 0 && !CheckTournamentsGame())
		{
			return;
        }

		if (!m_IsAutoSpin)
		{
			SpinButton.interactable = true;
			AutoButton.gameObject.SetActive(false);
		}

		// A win starts the effect cycle; with no win, a bonus spin runs the bonus-icon pass before
		// the next spin, and an auto spin takes the win and spins again after AutoSpinTimeout. A
		// manual base spin with no win just waits.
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
			float DeltaTime = CheckBonusGameIcon();
			StartCoroutine(DelayAction(DeltaTime, () =>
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
	/// Runs only before the first won line has been added, and greys the grid only during a bonus.
	/// </summary>
	private void SetGreyscaleIconMode()
	{
		if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
		{
			return;
		}

		if (IsBonusGameActive())
		{
			foreach (CSymbolBookOfStars sym in m_Symbols)
			{
				if (sym != null)
				{
					sym.SetGrayScaleMode();
				}
			}
		}
	}

	/// <summary>
	/// Restarts the cycle from the first line with a fresh timer; the bonus background music pauses
	/// while effects play.
	/// </summary>
	private void ShowAllWonEffects()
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
	/// Stops any playing clip and resets every line and landed symbol; StartSpin calls this before
	/// the grid is filled, hence the null check.
	/// </summary>
	private void HideAllWonEffects()
	{
        if (m_Audio.isPlaying)
        {
            m_Audio.Stop();
        }

        foreach (CPayLine line in m_PayLines)
		{
			line.HideOutLines();
			line.SetLabelBaseColor();
		}

		foreach (CSymbolBookOfStars sym in m_Symbols)
		{
			if (sym != null)
			{
				sym.SetBaseColor();
				sym.HideWonEffect();
            }
		}
	}

	/// <summary>
	/// Uses each line's own display time on the first pass and WonEffectShowSecondTime afterwards;
	/// a scatter line clears the per-symbol effects before it plays.
	/// </summary>
	private void ShowWonEffect()
	{
		SetDarkColor();

		CWonLineBookOfStars WonLine = m_WonLines[m_WonLinesIndex];
        m_EffectTimeout = (m_IsWonEffectShowFirstTime ? WonLine.GetShowTime() : WonEffectShowSecondTime);

		if (WonLine.IsScatter())
		{
			foreach (CSymbolBookOfStars sym in m_Symbols)
			{
				sym.HideWonEffect();
			}
		}

		WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
    }

	/// <summary>
	/// Advances to the next line. After the last one, the outcome is chosen by whether that last
	/// line was the scatter: scatter starts or extends the bonus, a bonus spin runs the icon pass,
	/// auto takes the win and spins, and manual play loops the lines again with the waiting effect
	/// after the first pass.
	/// </summary>
	private void HideWonEffect()
	{
		m_WonEffectTime = 0;
		bool WonLineIsSkatter = (m_WonLines[m_WonLinesIndex].IsScatter());
		m_WonLines[m_WonLinesIndex].HideWonEffect(false);
		++m_WonLinesIndex;

		if (m_WonLinesIndex < m_WonLines.Count)
		{
			ShowWonEffect();
		}
		else
		{
			m_IsWonEffectEnabled = false;
			bool WasFirstShowLines = m_IsWonEffectShowFirstTime;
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

			if (WonLineIsSkatter)
			{
				SetDarkColor();

				// Entering the bonus sets the spins and a retrigger adds them: 3 left + 10 gives
				// 13. The panel receives the flag before it becomes true.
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
				float DeltaTime = CheckBonusGameIcon();
				StartCoroutine(DelayAction(DeltaTime, () =>
				{
					OnBonusEffectFinished();
				}));
			}
			else if (m_IsAutoSpin)
			{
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
				ShowAllWonEffects();

				if (WasFirstShowLines)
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
			foreach (CSymbolBookOfStars sym in m_Symbols)
			{
				sym.SetDarkColor();
			}
		}

		foreach (CPayLine line in m_PayLines)
		{
			line.SetLabelDarkColor();
		}
	}

	/// <summary>
	/// Shows the panel in its finished state and offers Take or Risk for the bonus total while auto
	/// controls are hidden.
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
	/// Waits _DeltaTime seconds of scaled time, then runs the callback; all timed steps in this
	/// class use it.
	/// </summary>
	private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

	/// <summary>
	/// Runs the bonus-icon pass. It collects symbols of the bonus icon type, plus ring symbols
	/// while extra bet is on, and keeps the first match per reel. Without a non-ring match, or with
	/// fewer reels than its minimum size, it returns 0 and does nothing. Otherwise it schedules
	/// grey-outs, cell conversions and per-line payouts, and returns their total time so callers
	/// wait before spinning.
	/// </summary>
	private float CheckBonusGameIcon()
	{
		HideAllWonEffects();

		CSymbolBookOfStars SampleSymbol = null;
		List<Vector2> indexes = new List<Vector2>();
		List<int> SpecialIndexes = new List<int>();
		List<CSymbolBookOfStars> BonusSymbols = new List<CSymbolBookOfStars>();
		for (int i = 0; i < CSlotMachineBase.ReelsCount; ++i)
		{
			for (int j = 0; j < CSlotMachineBase.SymbolsCount; j++)
			{
				CSymbolBookOfStars CurrentSymbol = m_Symbols[i, j];
				bool TransferCondition = CurrentSymbol.GetSymbolType() == GetBonusIconType();
				bool TransferRingCondition = IsExtraBetActive && CurrentSymbol.IsRingType;

				if (TransferCondition || TransferRingCondition)
				{
					BonusSymbols.Add(CurrentSymbol);

					if (!CurrentSymbol.IsRingType)
					{
						SampleSymbol = CurrentSymbol;
					}
					if (SpecialIndexes.Contains(i))
					{
						continue;
					}
					indexes.Add(new Vector2(i, j));
					SpecialIndexes.Add(i);
				}
			}
		}

		// SampleSymbol is the last non-ring match found and supplies the minimum size, the cost
		// and the default animator.
		if (SampleSymbol == null)
		{
			return 0.0f;
        }

		int IndexCount = SpecialIndexes.Count;
		if (IndexCount == 0 || IndexCount < SampleSymbol.GetMinSize())
		{
			return 0.0f;
		}

		// Hide all won effects
		foreach (CSymbolBookOfStars sym in m_Symbols)
		{
			sym.HideWonEffect();
		}

		// Setup default mode
		if (m_CheatEffectType == EEffectType.ET_Grayscale)
		{
			foreach (CSymbolBookOfStars icon in BonusSymbols)
			{
				icon.SetDefaultMode(false);
			}
		}

		// Reset symbols animation to defatult
		RuntimeAnimatorController defController = SampleSymbol.GetAnimatorController();

		float time = 0.0f;

		// Setup grayscale for all icons
		for (int i = 0; i < CSlotMachineBase.ReelsCount; ++i)
		{
			for (int j = 0; j < CSlotMachineBase.SymbolsCount; j++)
			{
				CSymbolBookOfStars Icon = m_Symbols[i, j];
				bool TransferCondition = Icon.GetSymbolType() == GetBonusIconType();
				bool TransferRingCondition = IsExtraBetActive && Icon.IsRingType;

				if (TransferCondition || TransferRingCondition)
				{
					continue;
				}

				StartCoroutine(DelayAction(time, () => Icon.SetGrayScaleMode()));
			}
		}

		// Setup settting icons bonus animation icons
		foreach (Vector2 index in indexes)
		{
			bool RingType = false;
			RuntimeAnimatorController settingAnim = defController;

			// Setting animation for last ring icons systems
			if (IsExtraBetActive)
			{
				// Scans rows from last to first, so a reel with several ring symbols ends up using
				// the animator of the one with the lowest row index.
				for (int LastIndex = CSlotMachineBase.SymbolsCount - 1; LastIndex >= 0; LastIndex--)
				{
					CSymbolBookOfStars icon = m_Symbols[(int)index.x, LastIndex];
					if (icon.IsRingType)
					{
						RingType = true;
						settingAnim = icon.GetAnimatorController();
					}
				}
			}

			// Setting default animation for base icons system
			for (int i = CSlotMachineBase.SymbolsCount - 1; i >= 0; i--)
			{
				CSymbolBookOfStars Icon = m_Symbols[(int)index.x, i];
				bool TransferCondition = Icon.GetSymbolType() != GetBonusIconType();

				// Setting default animation
				if (TransferCondition && !RingType)
				{
					// Each conversion is BonusSetingIconTimeout after the last: 3 reels with 2
					// cells each to convert take 6 × 0.25 = 1.5 s before any payout starts.
					time += BonusSetingIconTimeout;

					StartCoroutine(DelayAction(time, () => Icon.SetDefaultMode(false)));
					StartCoroutine(DelayAction(time, () => Icon.SetBonusAnimatorController(settingAnim)));
					StartCoroutine(DelayAction(time, () => m_Audio.PlayOneShot(IconsSetBonus)));
				}

				// Setting ring animation for ring icons system
				if (!Icon.IsRingType && RingType)
				{
					time += BonusSetingIconTimeout;

					StartCoroutine(DelayAction(time, () => Icon.SetDefaultMode(false)));
					StartCoroutine(DelayAction(time, () => Icon.SetBonusAnimatorController(settingAnim)));
					StartCoroutine(DelayAction(time, () => m_Audio.PlayOneShot(IconsSetBonus)));
				}
			}
		}

		// Indicate revealed icons on all lines.
		// Not important which symbol should be selected.
		List<CWonLineBookOfStars> linesLastIcon = new List<CWonLineBookOfStars>();
		// Every active line pays this same amount, cost(reel count) × bet. With cost 20 at bet 1
		// on 10 lines, 20 is added ten times, 200 in all.
		int BonusIconSum = SampleSymbol.GetCost(IndexCount) * GetBet();

		List<CSymbolBookOfStars> effectSymbols = new List<CSymbolBookOfStars>();
		for (int i = 0; i < m_ActivePayLinesCount; ++i)
		{
			Vector2[] cells = PayLinesConfig.GetLineCells(i);
			List<CSymbolBookOfStars> syms = new List<CSymbolBookOfStars>();
			for (int j = 0; j < indexes.Count; ++j)
			{
				for (int k = 0; k < cells.Length; ++k)
				{
					Vector2 index = indexes[j];
					if (index.x == cells[k].x)
					{
						CSymbolBookOfStars symbol = m_Symbols[(int)cells[k].x, (int)cells[k].y];
						syms.Add(symbol);
						effectSymbols.Add(symbol);
					}
				}
			}

			linesLastIcon.Add(new CWonLineBookOfStars(BonusIconSum, m_PayLines[i], SpecialIndexes, syms, 0.0f, EWonType.WT_BONUS, m_Audio, IconsWonBonus));
		}

		// Show effects on bonus icons
		for (int i = 0; i < effectSymbols.Count; ++i)
		{
			CSymbolBookOfStars SpecialIcon = effectSymbols[i];
			// All bonus icon effects start together, BonusPlayEffectTimeout after the last
			// conversion.
			StartCoroutine(DelayAction(time + BonusPlayEffectTimeout, () =>
			{
				SpecialIcon.ShowWonEffect(EWonType.WT_BONUS);
			}));
		}

		// Show bonus win effect one by one on lines
		for (int i = 0; i < linesLastIcon.Count; ++i)
		{
			CWonLineBookOfStars Line = linesLastIcon[i];

			// Lines are shown one at a time, each BonusPlayEffectTimeout after the previous, and
			// the win text grows with each.
			time += BonusPlayEffectTimeout;
			StartCoroutine(DelayAction(time, () =>
			{
				SetDarkColor();
			}));

			StartCoroutine(DelayAction(time, () =>
			{
				Line.ShowWonEffect(false);
                m_WinSum += BonusIconSum;
				WinText.text = m_WinSum.ToString();
				SetTournamentsWin(m_WinSum);
                m_BonusGame.SetWinText(m_WinSum);
            }));

			StartCoroutine(DelayAction(time + BonusPlayEffectTimeout, () =>
			{
				Line.HideWonEffect(false);
			}));
		}

		time += BonusPlayEffectTimeout;
		StartCoroutine(DelayAction(time, () =>
		{
			HideAllWonEffects();
		}));

		// Saves now, before the delayed callbacks above add the line wins to m_WinSum.
		SavePlayerStates();
		return time;
	}

	/// <summary>
	/// Ends the bonus when no free spins remain; otherwise spins again.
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
	/// Enables Take and Risk and restarts the blinking loop, cancelling a pending restart first.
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
	/// Schedules four sprite swaps at 0, 0.5, 1.0 and 1.5 s of the 2 s cycle, alternating a bright
	/// Take and a bright Risk, then re-runs itself after the cycle while waiting stays enabled.
	/// </summary>
	private void PlayWaitingEffect()
	{
		if (!m_IsWaitingEnabled)
		{
			return;
        }

        float time = 0;
		int count = 4;

		for (int i = 0; i < count; ++i)
		{
			time = PlayWaitingEffectTime / count * i;

			bool IsTakeEnabled = (i % 2 == 0);
			StartCoroutine(DelayAction(time, () => SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled)));
		}

		m_Audio.PlayOneShot(WaitingTakeWon);
		m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () => PlayWaitingEffect()));
	}

	/// <summary>
	/// The sprites are restored before the flag is cleared because the setter ignores calls once
	/// waiting is off; swaps still pending from the last cycle then do nothing.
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

		TakeButton.image.sprite = (_IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite);
        RiskButton.image.sprite = (_IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite);
    }

    #region Save/Load

    /// <summary>
    /// Outside tournaments the bonus fields go to ObscuredPrefs and the rest through UserManager,
    /// with credits saved last; in a tournament the win and bonus state go to m_TournamentGame
    /// instead.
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
	/// Line count always starts at MaxLines, and missing keys fall back to the defaults. A
	/// tournament starts from DefaultCredits with its own bet, win, bonus state, score, spin count
	/// and time left. Extra bet is forced on in both modes.
	/// </summary>
	private void LoadPlayerStates()
	{
		m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
		if (!m_IsTournamentActive)
		{
			m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = (ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex);
			m_WinSum = (ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0);
			m_IsBonusGameActive = (ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false);
			m_BonusIconType = (ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : (int)ESymbolTypeBookOfStars.ST_INVALID);
			m_BonusSpinCount = (ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0);
		}
		else
		{
			CCurrentTournamentData TournamentData = UserManager.Instance.GetCurrentTournament();
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;
			m_TournamentBet = TournamentData.m_Bet;

			m_WinSum = TournamentData.m_WinSum;
			m_IsBonusGameActive = TournamentData.m_IsBonusGameActive;
			m_BonusIconType = TournamentData.m_BonusIconType;
			m_BonusSpinCount = TournamentData.m_BonusSpinCount;

			m_TournamentGame.LoadPlayerStates(TournamentData.m_ID, TournamentData.m_Score, TournamentData.m_SpinCount, TournamentData.m_TimeLeft);
		}

		IsExtraBetActive = true;
		SetStatusExtraBetActive();
	}

	#endregion

	/// <summary>
	/// Shows at most one video per played bonus, since the flag is cleared before the call.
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
	/// Accepts a click only after ButtonDisabledTime has passed since the last accepted one, and
	/// restarts that wait.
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
	#region Tournaments

	/// <summary>
	/// Forwards the win to the tournament only while one is active; AddTournamentsScore does the
	/// same for score.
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
	/// A tournament ends only outside a bonus, and only when m_TournamentGame reports it cannot
	/// continue; auto spin is stopped first.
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
	/// While won lines are cycling, a spin is running or a bonus is active, the end is deferred;
	/// the later credit and tournament checks after those phases end it.
	/// </summary>
	public override void OnTournamentTimeFinushed()
	{
		// Stopping the game timer, if a bonus game or the result is currently being shaken
		if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
		{
			return;
		}

		CheckTournamentsGame();
	}

	#endregion

	#region ExtraBetActive

	/// <summary>
	/// Switches the bottom panel sprite and sets the ring state of every ring symbol in both reel
	/// sets, so hidden bonus reels match too.
	/// </summary>
	public void SetStatusExtraBetActive()
	{
		if (IsExtraBetActive)
		{
			BottonPanel.sprite = BottonPanelExtraBet;
		}
		else
		{
			BottonPanel.sprite = BottonPanelDefault;
		}

		foreach (CReelBookOfStars Reel in BaseReel)
		{
			foreach (CSymbolBookOfStars NewSymbol in Reel.m_Symbols)
			{
				if (NewSymbol.IsRingType)
				{
					NewSymbol.SetIsActiveRing(IsExtraBetActive);
				}
			}
		}

		foreach (CReelBookOfStars Reel in BonusReel)
		{
			foreach (CSymbolBookOfStars NewSymbol in Reel.m_Symbols)
			{
				if (NewSymbol.IsRingType)
				{
					NewSymbol.SetIsActiveRing(IsExtraBetActive);
				}
			}
		}
	}

	#endregion
}
