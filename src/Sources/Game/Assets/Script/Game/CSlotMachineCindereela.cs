/*
 * Runs one slot-machine scene. It restores the saved credits, bet, lines, win and bonus state,
 * then spins the active reel set. When every reel symbol has reported that it stopped, it scores
 * each active pay line and the scatters, then cycles through the win effects. The reels call back
 * through OnSymbolFinished and OnSymbolStopped, and the last stop leads to CheckPayLines, whose
 * result drives the Take/Risk buttons, the bonus panel, auto spin or game over. Credits, bet
 * index, line count and win sum are shared by most methods and are saved through SavePlayerStates
 * after changes. Init must follow LoadPlayerStates because it acts on the loaded bonus, tournament
 * and win values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// RequireComponent makes Unity add an AudioSource to this object if one is missing; Start takes it
/// as the main soundtrack source.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineCindereela : CSlotMachineBase
{
	//-----------------------------------------------------------------------
	// PUBLIC MEMBERS:
	//-----------------------------------------------------------------------
	public static Vector2 CellSize = new Vector2(1.4f, 1.28f);
	/// <summary>
	/// Number of label steps one cell height is split into; with CellSize.y of 1.28 each label step
	/// is 0.256 units.
	/// </summary>
	public static int LabelOnSymbol = 5;

	/// <summary>
	/// Decides which end of a pay line CheckPayLines reads first and the order in which StartSpin
	/// staggers the reels; any value other than LeftToRight reads from the last cell backwards.
	/// </summary>
	public ECheckPayLinesType CheckType = ECheckPayLinesType.LeftToRight;
	public int DefaultCredits = 1000;							// начальное кол-во кредитов
	public int DefaultBetIndex = 0;                             // начальная ставка

	public float SpinSpeed = 0.5f;                              // начальная скорость анимации
	public float SpinTime = 2f;                                 // начальное время анимации
	public float ScatterSpinSpeed = 0.7f;
	public float ScatterSpinTime = 1.5f;

	/// <summary>
	/// Replaced in Start by values from UserManager; both bounds go to the integer Random.Range, so
	/// RandMax itself is never drawn.
	/// </summary>
	public int RandMin = -5;                                    // смещение символов при анимации
	public int RandMax = 5;                                     //

	/// <summary>
	/// Replaced in Start; on a bonus spin each reel draws 0..99, and any draw at or above this
	/// value strips scatters from that reel's offset, so a value of 2 keeps the plain offset in 2
	/// draws out of 100.
	/// </summary>
	public int ChanceGetScatterInBonusGame = 2;					// шанс выбить сумку в бонусной игре

	public float ReelDelayTime = 0.4f;                          // задержка запуска барабанов

	public CReelCindereela[] BaseReel;								// барабаны на которых будут стоять символы
	public CReelCindereela[] BonusReel;								// барабаны на которых будут стоять символы

	public CPayLine PayLineBase;                                // префаб линии выигрыши
	public CPayLineConfig PayLinesConfig;                       // конфиг линий выигрыша
	public CMenuInfo m_MenuInfo;								// меню информации
	public Image BaseUIPanelImage;
	public TextMeshProUGUI LinesText;                           // количество активных линий
	public TextMeshProUGUI CreditsText;                         // количество кредитов
	public TextMeshProUGUI BetText;                             // количество кредитов поставленных в раунде
	public TextMeshProUGUI BetLineText;                         // количество кредитов на линии в текущем раунде
	public TextMeshProUGUI WinText;                             // количество выигранных кредитов
	public Button InfoButton;                                   // кнопка информации об игре
	public Button AutoButton;                                   // кнопка автоигры
	public Button StopAutoButton;                               // кнопка остановки автоигры
	public Button RiskButton;									// кнопка риска
	public Button CloseRiskButton;								// кнопка закрытия окна риска
	public Button DecBetLineButton;                             // кнопка уменьшения ставки на линии
	public Button IncBetLineButton;                             // кнопка увеличения ставки на линии
	public Button DecLinesButton;								// уменьшения кол-ва используемых линий
	public Button IncLinesButton;								// увеличения кол-ва используемых линий
	public Button TakeButton;									// забрать выигрыш
	public Button SpinButton;									// кнопка запуска кручения барабанов
	public Button StopSpinButton;                               // кнопка остановки кручения барабанов
	public Sprite TakeButtonEnabledSprite;                      // вкл. кнопка забрать выигрыш
	public Sprite TakeButtonDisabledSprite;						// откл. кнопка забрать выигрыш
	public Sprite RiskButtonEnabledSprite;						// вкл. кнопка риска
	public Sprite RiskButtonDisabledSprite;                     // откл. кнопка риска
	/// <summary>
	/// Indexed by m_BetLineIndex outside tournaments; SetBetLineIndex rejects indexes outside this
	/// array and CheckCredits only moves the index downwards.
	/// </summary>
	public int[] BetLineConfig;                                 // массив ставок на линии
	public CBonusGameCindereela m_BonusGame;						// бонусная игра
	public CRiskGameCindereela m_RiskGame;							// игра на угадывания карт
	public CTournamentGame m_TournamentGame;                        // турнир

	public AudioClip ReelSpin;									// кручения барабанов
	public AudioClip ReelSpinBonus;								// кручения барабанов в бонусной игре
	public AudioClip ReelStop;									// остановка барабанов
	public AudioClip AutoStart;									// запуск автоигры
	public AudioClip AutoStop;									// остановка автоигры
	public AudioClip BackClose;									// скрытие кнопки возврата в лобби
	public AudioClip Bet;										// поставили ставку на линию
	public AudioClip InfoClose;									// закрыть инфо
	public AudioClip InfoNext;									// след. страница инфо
	public AudioClip Lines;										// поставили линию
	public AudioClip TakeWon;                                   // забрать выигрыш

	public GameObject ButtonsAudio;								// проигрывать звук кнопок и риска

	/// <summary>
	/// Indexed by m_ScatterCount - 1 in OnSymbolFinished, so it needs a clip for every scatter
	/// count that can land on a spin.
	/// </summary>
	public List<AudioClip> Scatters;                            // звуки саундтрека скаттера
	/// <summary>
	/// The three IconsWon lists are indexed by the int value of the winning symbol type; wild-only
	/// wins read entry 11.
	/// </summary>
	public List<AudioClip> IconsWonShort;						// выиграли иконки (минимальное количество)
	public List<AudioClip> IconsWonMiddle;						// выиграли иконки (среднее количество)
	public List<AudioClip> IconsWonLong;						// выиграли иконки (максимальное количество)
	public AudioClip IconsWonScatter;							// выиграли скаттеры (2 шт)
	public AudioClip IconsWonScatterLong;						// выиграли скаттеры (3 и более шт)

	public AudioClip RiskWon;									// выиграли в риске
	public AudioClip RiskLost;									// проиграли в риске
	public AudioClip WaitingTakeWon;                            // ожидание выигрыша

	public GameObject BonusBackgroundGroup;						// звуки бонусной игры
	public CAdsSystem m_AdsSystem;								// реклама

	//Секретные офции для тестов (НЕ УДАЛЯТЬ!)
	public GameObject DebugPanel;                               // панель дебагов

	//-----------------------------------------------------------------------
	// PRIVATE MEMBERS:
	//-----------------------------------------------------------------------
	private CReelCindereela[] m_Reels;											// массив барабанов
	/// <summary>
	/// Both reel sets are built in InitReels; m_Reels points at one of them and SetCurrentReel
	/// switches it.
	/// </summary>
	private CReelCindereela[] m_Reels_Base;										// базовые барабаны
	private CReelCindereela[] m_Reels_Bonus;										// бонусные барабаны
	private CPayLine[] m_PayLines;												// массив линий выигрышей
	/// <summary>
	/// Filled by OnSymbolFinished as [reel, row]; entries are null until the first spin lands,
	/// which is why the grey and hide loops skip nulls.
	/// </summary>
	private CSymbolCindereela[,] m_Symbols;											// двумерный массив символов
	/// <summary>
	/// Sum of the symbol counts returned by each reel's StartSpin; OnSymbolStopped counts it down
	/// and scores the spin at zero, and a positive value locks the bet controls.
	/// </summary>
	private int m_SpinedSymbolsCount;											// количество доигравших символов
	/// <summary>
	/// Symbols finished per reel, reset to zero in StartSpin; a reel counts as landed once its
	/// entry equals SymbolsCount.
	/// </summary>
	private int[] m_SpinedReels;													// массив завершенных барабанов
	/// <summary>
	/// Per-row counters that the label offset methods advance on every call so labels sharing a row
	/// get different heights; InitPayLines zeroes them.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;									// массив оффсетов по Y каждого левого лейбла линии выигрыша
	private int[] m_RightLabelPositionYOffsets;									// массив оффсетов по Y каждого правого лейбла линии выигрыша

	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_Credits = 0;                // количество кредитов
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_BetLineIndex = 0;           // текущая ставка на линии
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_ActivePayLinesCount = 0;    // количество активных линий
	/// <summary>
	/// Win of the current round, not yet added to m_Credits; TakeWin credits it, the risk game
	/// doubles or clears it, and while it is nonzero the bet and line buttons stay locked.
	/// </summary>
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_WinSum = 0;                 // выигранная сумма за текущий раунд

	private List<CWonLineCindereela> m_WonLines;												// массив выигряшных линий
	/// <summary>
	/// Position in m_WonLines of the effect being shown; HideWonEffect advances it, and
	/// OnTournamentTimeFinushed treats an index below the count as effects still running.
	/// </summary>
	private int m_WonLinesIndex = 0;                                                            // индекс выигрышной линии (используется для 'листания')
	private bool m_IsWonEffectEnabled = false;                                                  // признак проигрывания эффекта выигрыша (для перебора линий выигрыша)

	/// <summary>
	/// Grows in Update until it reaches ButtonDisabledTime; IsButtonClickEnabled refuses clicks
	/// before that and resets it to zero when it accepts one.
	/// </summary>
	private float m_ButtonDisabledTimeout; 										// таймер задержки кнопки
	private float ButtonDisabledTime = 0.3f;									// задержка кнопки
	private float PlayWaitingEffectTime = 2f;									// ожидание выигрыша

	private float m_WonEffectTime = 0f;											// время проигрывания эффекта выигрыша
	/// <summary>
	/// Display time per won line on every pass after the first, in place of the line's own time.
	/// </summary>
	private float WonEffectShowSecondTime = 1f;									// время отображения эффекта выигрыша (при проигрывании 2 раза за спин)
	private float WonEffectTime = 2f;											// время отображения эффекта выигрыша обычное (минимальное кол-во иконок за линии выигрыша)
	private float ExtraWonEffectTime = 4f;                                      // время отображения эффекта выигрыша (кол-во иконок превышает минимальное)
	/// <summary>
	/// Display time used for every scatter win, whatever its size.
	/// </summary>
	private float ScatterEffectTime = 6f;										// время отображения эффета скаттера (2 шт)
	private float m_EffectTimeout;                                              // таймер

	/// <summary>
	/// Armed by StartSpin for manual base spins; Update shows the Stop button after
	/// ShowStopSpinButtonTimeOut seconds and disarms it.
	/// </summary>
	private bool m_CanShowStopSpinButton = false;                               // доступна ли кнопка остановки спина
	private float m_ShowStopSpinButtonTime = 0f;                                // таймер (отображения кнопки остановки спина)
	public float ShowStopSpinButtonTimeOut = 1.6f;                              // время отображения кнопки остановки спина
	private bool m_IsAutoSpin = false;                                          // признак включенной авто игры

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool m_IsBonusGameActive = false;			// признак бонусной игры
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool m_IsTournamentActive = false;			// признак турнира
	/// <summary>
	/// Used instead of BetLineConfig by GetBetByIndex whenever a tournament is active;
	/// LoadPlayerStates takes it from the tournament data.
	/// </summary>
	private int m_TournamentBet = 10;                                                           // ставка в турнире
	/// <summary>
	/// Only ET_Grayscale enables the grey and dark symbol tinting in SetGreyscaleIconMode and
	/// SetDarkColor.
	/// </summary>
	private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;                           // тип эффекта выигрыша

	/// <summary>
	/// Stored as an int, with -1 as the unset value, and cast back to the enum in GetBonusIconType.
	/// </summary>
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_BonusIconType = -1;									// тип иконки для открытия бонусной игры
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_BonusSpinCount = 0;									// количество оставшихся спинов в бонусной игре
	/// <summary>
	/// Spins granted when the last shown won line is a scatter; they are added to the remaining
	/// count if a bonus is already running.
	/// </summary>
	public int BonusSpinCount = 10;                                                             // количество бонусных спинов
	/// <summary>
	/// Won-clip thresholds in CheckPayLines: a run of 2 or fewer cells plays the short clip, 3 or 4
	/// the middle clip, and 5 or more the long clip with the extra effect time.
	/// </summary>
	private int ShortWonEffectIconCount = 2;                                                    // количество иконок для минимального эффекта    
	private int ExtraWonEffectIconCount = 5;                                                    // количество иконок для эффекта при увеличении выигрыша

	// Анимационные эффекты
	private bool m_IsWonEffectShowFirstTime = true;
	/// <summary>
	/// Set when a bonus game finishes and cleared by the next paid spin; TryShowVideoAds shows a
	/// video only while it is set.
	/// </summary>
	private bool m_WasBonusGamePlaing = false;
	/// <summary>
	/// Guards the repeating Take/Risk blink loop; clearing it ends the loop at its next tick and
	/// makes pending sprite swaps do nothing.
	/// </summary>
	private bool m_IsWaitingEnabled = false;
	private Coroutine m_WaitingCoroutine;
	// Проверка результатов спина
	private bool m_IsRiskGameActive = false;
	/// <summary>
	/// Scatters landed so far in the current spin, counted symbol by symbol as the reels finish.
	/// </summary>
	private int m_ScatterCount = 0;
	/// <summary>
	/// Allows the scatter extension of the remaining reels once per spin; StartSpin sets it, and
	/// StopSpin and the first extension clear it.
	/// </summary>
	private bool m_CanContinueSpin = false;

	public float BonusSetingIconTimeout = 0.25f;                                // таймаут при получении бонусной иконки
	public float BonusPlayEffectTimeout = 0.3f;                                 // таймаут после получения всех бонусных иконок
	public float AutoSpinTimeout = 0.5f;                                        // таймер таймаута автоигры (при получении пустого результата)
	public float ExitTimeout = 1f;												// таймаут перехода в лобби

	AudioSource m_Audio;                                                        // аудио источник основного саундтрека
	AudioSource m_BonusBackAudio;                                               // аудио источник бонусного саундтрека


	/// <summary>
	/// Separate source for button sounds, so a click does not cut off reel or win sounds on
	/// m_Audio.
	/// </summary>
	[HideInInspector] public AudioSource m_ButtonsAudio;                        // аудио источник кнопок
	

	//-----------------------------------------------------------------------

	/// <summary>
	/// Start
	/// </summary>
	void Start()
	{
		// Banners are shown only when an ads system is assigned in the scene.
		if (m_AdsSystem != null)
		{
			m_AdsSystem.ShowBanners();
		}

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		QualitySettings.vSyncCount = 0;
		// Frame rate is held at 10 while the scene is set up; Init switches vSync back on and
		// raises the target to 40 as its last step.
		Application.targetFrameRate = 10;

		// Each camera is found by name; if one is absent Find returns null and the GetComponent
		// call throws.
		GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;			//фикс соотношения сторон
		GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;			//фикс соотношения сторон
		GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;			//фикс соотношения сторон
		GameObject.Find("UICamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;				//фикс соотношения сторон

		m_Audio = this.GetComponent<AudioSource>();
		m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
		m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

		// Values from UserManager override whatever was set in the inspector.
		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

		// The crypto key must be in place before LoadPlayerStates reads ObscuredPrefs.
		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;

		LoadPlayerStates();
		Init();
	}

	/// <summary>
	/// Init
	/// </summary>
	private void Init()
	{
		// Pay lines must exist before SetBaseGameControlsVisible and UpdateBetLineControls further
		// down, since both walk m_PayLines.
		InitPayLines();			// создание линий выигрыша
		InitReels();			// создание барабанов
		InitSymbols();			// создание символов

		// Each subsystem receives this machine so it can call back into it.
		m_BonusGame.Init(this);	// инизиализация бонусной игры
		m_RiskGame.Init(this);  // инизиализация игры с картами
		m_TournamentGame.Init(this); // инизиализация турнира
		m_MenuInfo.Init(this); // инизиализация информации

		// Tournaments hide the base bet, line and credit controls.
		SetBaseGameControlsVisible(!m_IsTournamentActive);

		// A bonus saved mid-way resumes straight away with a spin if spins remain; with none left,
		// the flag is cleared and the base reels are shown again.
		if (m_IsBonusGameActive)
		{
			if (m_BonusSpinCount > 0)
			{
				m_BonusGame.LoadGame();
				// This spin starts before m_WonLines is created below, which HideAllWonEffects
				// allows for by checking it for null.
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

		// A win left unclaimed from the previous session is credited now, unless a bonus is still
		// running; for example 500 credits and a win of 40 become 540 credits and a win of 0.
		if(!m_IsBonusGameActive && m_WinSum > 0)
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

		// Created here and reused for every spin; CheckPayLines clears it rather than replacing
		// it.
		m_WonLines = new List<CWonLineCindereela>();

		m_IsAutoSpin = false;
		m_ScatterCount = 0;

		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}

	void Update()
	{
		// Button debounce timer; it stops growing once it passes the threshold.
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
				m_ShowStopSpinButtonTime = 0f;
				m_CanShowStopSpinButton = false;
			}
		}

		// While won effects run, each line is shown for m_EffectTimeout seconds before
		// HideWonEffect moves to the next one.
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

	public void StartSpin()
	{
		// Per-spin state is reset before any reel starts, so results from the previous spin cannot
		// leak into this one.
		m_ScatterCount = 0;
		m_CanContinueSpin = true;
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		// Bonus spins are free and use up one remaining spin. Tournament spins are counted by the
		// tournament object. Base spins cost bet times lines, for example 5 × 20 = 100 credits;
		// CheckCredits after each round keeps that cost within the credits.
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
			m_Credits -= GetBet() * m_ActivePayLinesCount;
			this.CreditsText.text = m_Credits.ToString();
			m_WasBonusGamePlaing = false;
		}

		SpinButton.interactable = false;
		// Only manual base-game spins arm the delayed Stop button.
		if (!m_IsAutoSpin && !m_IsBonusGameActive)
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0f;
			this.AutoButton.gameObject.SetActive(true);
		}

		m_SpinedSymbolsCount = 0;
		int _ReelsCount = m_Reels.Length;
		for (int i = 0; i < _ReelsCount; i++)
		{
			// Reels are started from the end that CheckPayLines reads first, each ReelDelayTime ×
			// i later, so with 0.4 s the third reel to start waits 0.8 s.
			int j = (CheckType == ECheckPayLinesType.LeftToRight) ? i : _ReelsCount - 1 - i;
			int _SpinOffset = Random.Range(RandMin, RandMax);

			// On a bonus spin, a draw at or above the chance swaps this reel's offset for one
			// without a scatter, which keeps extra bonus triggers rare.
			if (m_IsBonusGameActive && Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
			{
				_SpinOffset = m_Reels[j].GetSpinOffsetWithoutScatter(_SpinOffset);
			}

			// Each reel returns how many symbol callbacks it will make; OnSymbolStopped relies on
			// this total to know when the whole spin is over.
			m_SpinedSymbolsCount += m_Reels[j].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, _SpinOffset);
			m_SpinedReels[i] = 0;
		}
		UpdateBetLineControls();
		// State is saved right after the bet is taken, so the deduction is already stored while
		// the reels turn.
		SavePlayerStates();

		// Bonus spins keep the bonus background track instead of the standard spin sound.
		if (!m_IsBonusGameActive)									// проигрывать стандартный звук спина только в стандартной игре
		{
			m_Audio.PlayOneShot(ReelSpin);
		}
	}

	public void StopSpin()
	{
		// Cuts the spin sound, hides the Stop button, cancels any pending scatter extension, then
		// asks every active reel to stop.
		m_Audio.Stop();
		this.StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;

		foreach (CReelCindereela _Reel in m_Reels)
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
		if(m_IsTournamentActive == false)
		{
			return BetLineConfig[BetIndex];
		}
		return m_TournamentBet;
	}

	public override bool IsBonusGameActive()
	{
		return m_IsBonusGameActive;
	}

	public void SetBonusIconType(ESymbolTypeCindereela _BonusType)
	{
		m_BonusIconType = (int)_BonusType;
	}

	public ESymbolTypeCindereela GetBonusIconType()
	{
		return (ESymbolTypeCindereela)(int)m_BonusIconType;
	}

	public int GetBonusSpinCount()
	{
		return m_BonusSpinCount;
	}

	/// <summary>
	/// InitReels
	/// </summary>
	private void InitReels()
	{
		// Both reel sets are prepared up front, each reel getting its own index and a random
		// starting shift, so switching sets later only needs SetCurrentReel.
		m_Reels_Base = new CReelCindereela[CSlotMachineBase.ReelsCount];
		m_Reels_Bonus = new CReelCindereela[CSlotMachineBase.ReelsCount];

		m_SpinedReels = new int[CSlotMachineBase.ReelsCount];

		for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
		{
			CReelCindereela _Reel = (CReelCindereela)BaseReel[i];
			_Reel.Init(this, i);

			_Reel.GetComponent<Transform>().SetParent(this.transform);
			_Reel.MoveOn(Random.Range(RandMin, RandMax));

			m_Reels_Base[i] = _Reel;
		}

		for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
		{
			CReelCindereela _Reel = (CReelCindereela)BonusReel[i];
			_Reel.Init(this, i);

			_Reel.GetComponent<Transform>().SetParent(this.transform);
			_Reel.MoveOn(Random.Range(RandMin, RandMax));

			m_Reels_Bonus[i] = _Reel;
		}

		SetCurrentReel(m_IsBonusGameActive);
	}

	/// <summary>
	/// Points m_Reels at the chosen set and shows only that set's symbols; all spin, stop and
	/// scoring code works through m_Reels.
	/// </summary>
	public void SetCurrentReel(bool IsBonusGameActive)
	{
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

	/// <summary>
	/// Only the symbol objects are toggled, not the reel objects themselves.
	/// </summary>
	private void SetVisibleStatusReel(CReelCindereela[] ReelList, bool IsVisible)
	{
		foreach (var _Reel in ReelList)
		{
			foreach (var _Symbol in _Reel.m_Symbols)
			{
				_Symbol.gameObject.SetActive(IsVisible);
			}
		}
	}

	/// <summary>
	/// InitPayLines
	/// </summary>
	private void InitPayLines()
	{
		// Label offset counters start at zero for every row.
		m_LeftLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		m_RightLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		for (int i = 0; i < CSlotMachineBase.SymbolsCount; i++)
		{
			m_LeftLabelPositionYOffsets[i] = 0;
			m_RightLabelPositionYOffsets[i] = 0;
		}

		int _PayLinesCount = PayLinesConfig.GetLinesCount();

		m_PayLines = new CPayLine[_PayLinesCount];
		// One CPayLine is created for each configured line, whatever the active count; only the
		// first m_ActivePayLinesCount are shown and scored.
		for (int i = 0; i < _PayLinesCount; i++)
		{
			CPayLine _PayLine = Instantiate(PayLineBase);
			_PayLine.Init(this, i, _PayLinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
			_PayLine.GetComponent<Transform>().SetParent(this.transform);
			m_PayLines[i] = _PayLine;
		}
	}

	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		// A new line through the scatter cells is built for each scatter win, passing true where
		// ordinary pay lines pass false.
		CPayLine _PayLine = Instantiate(PayLineBase);
		_PayLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
		_PayLine.GetComponent<Transform>().SetParent(this.transform);
		return _PayLine;
	}

	/// <summary>
	/// InitSymbols
	/// </summary>
	private void InitSymbols()
	{
		// Sized reels × rows; OnSymbolFinished fills it.
		m_Symbols = new CSymbolCindereela[CSlotMachineBase.ReelsCount, CSlotMachineBase.SymbolsCount];
	}

	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolCindereela _Symbol)
	{
		// Rows outside the visible window are ignored and do not count towards the reel's landed
		// total.
		if (_SymbolIndex < 0 || _SymbolIndex >= CSlotMachineBase.SymbolsCount)
		{
			return;
		}
		m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;

		m_SpinedReels[_ReelIndex]++;
		if (_Symbol.GetSymbolType() == ESymbolTypeCindereela.ST_SCATTER)
		{
			m_ScatterCount++;
		}

		int _ReelsCount = m_Reels.Length;
		// The reel has landed once every visible row has reported.
		if (m_SpinedReels[_ReelIndex] == CSlotMachineBase.SymbolsCount)
		{
			bool _IsReelScatter = false;
			for (int i = 0; i < CSlotMachineBase.SymbolsCount; i++)
			{
				if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeCindereela.ST_SCATTER)
				{
					_IsReelScatter = true;
					break;
				}
			}

			// The scatter clip plays only if this reel shows a scatter and the scatters so far
			// plus the reels still to land can reach 3. With 5 reels and one scatter on reel index
			// 1: 1 + 5 - 1 - 1 = 4, so Scatters[0] plays; the same count on reel index 3 gives 2
			// and plays ReelStop.
			AudioClip _ScatterClip = _IsReelScatter && !(m_ScatterCount + _ReelsCount - _ReelIndex - 1 < 3) ? Scatters[m_ScatterCount - 1] : ReelStop;

			m_Audio.PlayOneShot(_ScatterClip);
			// Once two scatters are down and reels remain, the later reels keep spinning longer,
			// once per spin. With 1.5 s they spin 1.5, 2.25, 3.0 s and so on, and the bonus spin
			// sound replaces the scatter clip after it ends.
			if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < _ReelsCount - 1)
			{
				StartCoroutine(DelayAction(_ScatterClip.length, () => 
				{
					m_Audio.Stop();
					m_Audio.PlayOneShot(ReelSpinBonus);
				}));

				float _ScatterSpinTime = ScatterSpinTime;
				for (int i = _ReelIndex; i < _ReelsCount - 1; ++i)
				{
					m_Reels[i + 1].СontinueSpin(_ScatterSpinTime, ScatterSpinSpeed);
					_ScatterSpinTime += ScatterSpinTime / 2;
				}

				m_CanContinueSpin = false;
			}

		}
	}

	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolCindereela _Symbol)
	{
		// Only the final stop of the spin gets past this return.
		m_SpinedSymbolsCount--;
		if (m_SpinedSymbolsCount > 0)
		{
			return;
		}

		m_Audio.Stop();
		// Scoring waits the length of the ReelStop clip so the stop sound can finish first.
		StartCoroutine(DelayAction(ReelStop.length, () =>
		{
			CheckPayLines();
			this.StopSpinButton.gameObject.SetActive(false);
			m_CanShowStopSpinButton = false;
		}));
	}

	/// <summary>
	/// Called when the bonus panel closes. The bonus flag is taken from the finished argument and
	/// saved before anything else runs.
	/// </summary>
	public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
	{
		bool _PreviousBonusGameActive = _IsBonusGameActive;
		m_IsBonusGameActive = !_IsBonusGameFinished;
		SavePlayerStates();

		m_IsWonEffectEnabled = false;
		this.m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_IsAutoSpin = false;

		// A finished bonus leaves its win to be taken or risked, with the Take/Risk blink running.
		if (_IsBonusGameFinished)
		{
			m_WasBonusGamePlaing = true;
			SetBonusIconType(ESymbolTypeCindereela.ST_INVALID);
			PlayWaitingTakeWon();
			return;
		}
		// A bonus that was already running continues after CheckBonusGameIcon's delay; otherwise
		// the first bonus spin starts at once.
		if (_PreviousBonusGameActive)
		{
			float _BonusSpinningTime = CheckBonusGameIcon();
			StartCoroutine(DelayAction(_BonusSpinningTime, () => StartSpin()));
		}
		else
		{
			StartSpin();
		}
	}

	public void OnRiskGameCardSelected()
	{
		// Take and Risk stay locked while the chosen card resolves.
		TakeButton.interactable = false;
		RiskButton.interactable = false;
	}

	public void OnRiskGameFinished(ERiskResult _Result)
	{
		RiskButton.interactable = true;
		// A loss clears the win and leaves only the close-risk button.
		if (_Result == ERiskResult.RR_Lost)
		{
			TakeButton.interactable = false;
			RiskButton.gameObject.SetActive(false);
			CloseRiskButton.gameObject.SetActive(true);

			m_WinSum = 0;
			this.WinText.text = m_WinSum.ToString();
			SetTournamentsWin(m_WinSum);
			SavePlayerStates();

			m_Audio.PlayOneShot(RiskLost);
			return;
		}
		TakeButton.interactable = true;
		PlayWaitingTakeWon();

		// A dead heat keeps the win unchanged.
		if(_Result == ERiskResult.RR_DeadHeat)
		{
			return;
		}

		// A win doubles the stake, for example 40 becomes 80.
		m_WinSum = m_WinSum * 2;
		this.WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);
		SavePlayerStates();

		m_Audio.PlayOneShot(RiskWon);
	}

	public void OnRiskGameHided()
	{
		// After the risk panel closes, credits and tournament state are checked with the final
		// win.
		CheckCredits();
		CheckTournamentsGame();
	}

	public override void ExitToLobby()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		// The scene change waits ExitTimeout seconds so the click sound can play, and ads are shut
		// down before leaving.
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
			// Records which scene to return to from the free credits scene.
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

	public void IncActivePayLines()
	{
		// The setters behind these four handlers apply the debounce and the range checks.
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

	//Секретные офции для тестов (НЕ УДАЛЯТЬ!) ---------------
	public void OnCheatBonusButtonClick()
	{
		// Test option: grants 5 bonus spins and opens the bonus panel in the same way as a scatter
		// win; the panel receives the flag's value from before it is set true.
		m_BonusSpinCount = 5;
		m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
		if(m_IsTournamentActive && m_IsBonusGameActive == false)
		{
			m_TournamentGame.SetUIVisible(false, true);
		}
		m_IsBonusGameActive = true;
	}

	public void OnCheatSwitchEffectButtonClick()
	{
		DebugPanel.SetActive(!DebugPanel.activeSelf);
	}
	// ----------------------------------------------------------

	public void OnInfoButtonClick()
	{
		// Debounced, like the other buttons that go through IsButtonClickEnabled.
		if (!IsButtonClickEnabled())
		{
			return;
		}
		
		m_IsWonEffectEnabled = false;
		this.m_WonLinesIndex = 0;
		HideAllWonEffects();

		this.m_MenuInfo.ShowInfoMenu();
		TryUpdateMenuInfo();

		m_ButtonsAudio.PlayOneShot(InfoClose);
	}

	public void OnAutoButtonClick()
	{
		if (!IsButtonClickEnabled())
		{
			return;
		}

		// Auto mode takes effect at the end of the current round, when CheckPayLines or
		// HideWonEffect starts the next spin.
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
		// If win effects are running, Take and Risk come back and the player can spin manually;
		// otherwise the Auto button is shown again.
		if (m_IsWonEffectEnabled)
		{
			this.AutoButton.gameObject.SetActive(false);
			this.TakeButton.gameObject.SetActive(true);
			this.RiskButton.gameObject.SetActive(true);
			this.SpinButton.interactable = true;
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

		// An open risk game is closed first, which also resets the Take and Risk buttons.
		if (m_IsRiskGameActive == true)
		{
			OnCloseRiskButtonClick();
		}

		StopWaitingEfect();

		TakeButton.gameObject.SetActive(false);
		RiskButton.gameObject.SetActive(false);
		TakeWin();
		
		// A video is shown only after a bonus game has been played.
		TryShowVideoAds();
	}

	public void OnRiskButtonClick()
	{
		// This handler is not debounced through IsButtonClickEnabled.
		m_IsRiskGameActive = true;
		StopWaitingEfect();

		m_IsWonEffectEnabled = false;
		this.m_WonLinesIndex = 0;
		HideAllWonEffects();

		RiskButton.interactable = false;
		
		this.m_RiskGame.ShowPanel();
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

	private void TakeWin()
	{
		m_IsWonEffectEnabled = false;
		this.m_WonLinesIndex = 0;
		HideAllWonEffects();

		// The win is added to credits first. The UI update, tournament score and save run only for
		// a positive win; for example 900 credits and a win of 60 become 960.
		this.m_Credits += m_WinSum;
		if (m_WinSum > 0 && m_Credits > 0)
		{
			m_Audio.PlayOneShot(TakeWon);
			this.CreditsText.text = m_Credits.ToString();
			AddTournamentsScore(m_WinSum);
			m_WinSum = 0;
			this.WinText.text = m_WinSum.ToString();
			SetTournamentsWin(m_WinSum);
			SavePlayerStates();
		}

		// The checks run even with no win, so the bet can drop to fit credits or the game can end.
		CheckCredits();
		CheckTournamentsGame();
	}

	private bool CheckCredits()
	{
		// Tournament bets are fixed, so affordability is not checked here.
		if(m_IsTournamentActive)
		{
			return true;
		}

		bool _CanContinueGame = false;
		int _CreditsLimit = m_Credits + m_WinSum;
		// Steps the bet down to the highest one whose cost with the current lines fits credits
		// plus win, stopping at index 0. Example with bets [1,2,5], index 2, 10 lines and 30
		// credits: 50 is too much, 20 fits, so the index becomes 1.
		for (int i = m_BetLineIndex; i >= 0; i--)
		{
			if (GetBetByIndex(i) * m_ActivePayLinesCount <= _CreditsLimit || i == 0)
			{
				m_BetLineIndex = i;
				break;
			}
		}

		// Then steps the line count down to the highest count affordable at that bet; if not even
		// one line fits, the game is over.
		for (int i = m_ActivePayLinesCount; i >= 1; i--)
		{
			if (GetBet() * i <= _CreditsLimit)
			{
				m_ActivePayLinesCount = i;
				_CanContinueGame = true;
				break;
			}
		}

		UpdateBetLineControls();
		if (!_CanContinueGame)
		{
			GameOver();
			return false;
		}
		return true;
	}

	public void GameOver()
	{
		// Every control is disabled, so play can only resume from another scene.
		this.InfoButton.interactable = false;

		this.AutoButton.gameObject.SetActive(false);
		this.AutoButton.interactable = false;

		this.StopAutoButton.gameObject.SetActive(false);
		this.RiskButton.interactable = false;

		this.DecBetLineButton.interactable = false;

		this.IncBetLineButton.interactable = false;

		this.DecLinesButton.interactable = false;

		this.IncLinesButton.interactable = false;

		this.TakeButton.interactable = false;

		this.SpinButton.interactable = false;
		this.StopSpinButton.interactable = false;
		
		m_ButtonsAudio.PlayOneShot(InfoClose);
		// The base game shows the game-over menu; a tournament is closed and its score shown.
		if (!m_IsTournamentActive)
		{
			this.m_MenuInfo.ShowGameOverMenu();
		}
		else
		{
			m_TournamentGame.GameOver();
			this.m_MenuInfo.ShowTournamentOverMenu(m_TournamentGame.GetScore());
		}
	}

	private void SetActivePayLinesCount(int _Count)
	{
		if (!IsButtonClickEnabled())
		{
			return;
		}

		// Valid counts run from 1 to the number of created pay lines.
		if (_Count < 1 || _Count > m_PayLines.Length)
		{
			return;
		}

		m_IsWonEffectEnabled = false;
		this.m_WonLinesIndex = 0;
		HideAllWonEffects();

		// Old lines are hidden before the new prefix 0..count-1 is shown, so shrinking the count
		// leaves no stray lines.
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

		// Out-of-range indexes are ignored, so repeated taps at either end do nothing.
		if (_Index < 0 || _Index >= BetLineConfig.Length)
		{
			return;
		}

		m_BetLineIndex = _Index;

		m_IsWonEffectEnabled = false;
		this.m_WonLinesIndex = 0;
		HideAllWonEffects();

		UpdateBetLineControls();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot(Bet);
		SavePlayerStates();
	}

	private void UpdateBetLineControls()
	{
		this.BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		this.LinesText.text = m_ActivePayLinesCount.ToString();
		this.BetLineText.text = GetBet().ToString();

		// Bet controls work only when idle: no auto spin, bonus, win effect, risk game, spinning
		// reels or unclaimed win.
		bool IsEnabledState = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive &&
							  m_SpinedSymbolsCount <= 0 && m_WinSum == 0;
		bool IsEnabledLines = IsEnabledState && (m_ActivePayLinesCount < m_PayLines.Length);
		bool IsEnabledBetLines = IsEnabledState && (m_BetLineIndex < BetLineConfig.Length - 1);

		// Increase buttons also need the larger cost to fit credits; with bet 2, 10 lines and 21
		// credits, 11 lines would cost 22, so the button is disabled.
		this.IncLinesButton.interactable = IsEnabledLines &&
                                           (GetBet() * (m_ActivePayLinesCount + 1) <= m_Credits);
		// The && short-circuits, so index + 1 is read only while it lies inside BetLineConfig.
		this.IncBetLineButton.interactable = IsEnabledBetLines &&
											 (GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount <= m_Credits);

		this.DecLinesButton.interactable = IsEnabledState && (m_ActivePayLinesCount > 1);
		this.DecBetLineButton.interactable = IsEnabledState && (m_BetLineIndex > 0);

        // Lines beyond the active count are hidden on every refresh.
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

		// Hiding the base controls also hides every pay line.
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
		// The pay table is refreshed only while the info menu is open.
		if (!m_MenuInfo.isActiveAndEnabled)
		{
			return;
		}

		m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
	}

	// переводит координаты ячейки в позицию объекта
	public override Vector2 CoordToPos(Vector2 _Coord)
	{
		// Centres the grid on the origin using integer halves of the counts; with 5 reels and 3
		// rows, cell (0,0) maps to (-2.8, -1.28).
		Vector2 _Pos = new Vector2((_Coord.x - CSlotMachineBase.ReelsCount / 2) * CellSize.x, (_Coord.y - CSlotMachineBase.SymbolsCount / 2) * CellSize.y);
		return _Pos;
	}

	// ЛЕВЫЕ
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		// Successive calls for the same row alternate around the row centre: counters 0,1,2,3,4
		// give steps 0,-1,+1,-2,+2, each step CellSize.y / 5 = 0.256.
		float _LabelStep = CellSize.y / CSlotMachineCindereela.LabelOnSymbol;
		int _YOffsetIndex = m_LeftLabelPositionYOffsets[_SymbolIndex];
		m_LeftLabelPositionYOffsets[_SymbolIndex] = _YOffsetIndex + 1;

		// Odd counters map to negative values: 1 gives -2, and -2 / 2 gives -1.
		if (_YOffsetIndex % 2 != 0)
		{
			_YOffsetIndex = -_YOffsetIndex - 1;
		}

		return (_YOffsetIndex / 2) * _LabelStep;
	}

	// ПРАВЫЕ
	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		// Same alternating placement as the left labels, using its own counters.
		float _LabelStep = CellSize.y / CSlotMachineCindereela.LabelOnSymbol;
		int _YOffsetIndex = m_RightLabelPositionYOffsets[_SymbolIndex];
		m_RightLabelPositionYOffsets[_SymbolIndex] = _YOffsetIndex + 1;

		if (_YOffsetIndex % 2 != 0)
		{
			_YOffsetIndex = (_YOffsetIndex * -1) - 1;
		}

		return (_YOffsetIndex / 2) * _LabelStep;
	}

	private void CheckPayLines()											// проверка линий выигрыша
	{
		// Bonus spins pay double.
		int _Multiplier = (IsBonusGameActive()) ? 2 : 1;					// множитель
        
        m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();

		// Only the active pay lines, always the prefix from index 0, are scored.
		for (int i = 0; i < m_ActivePayLinesCount; i++)										// перебор всех линий
		{
			// Two runs are kept per line: the full matching run, and the run of leading wilds on
			// their own.
			List<int> _WinCells = new List<int>();											// выигранные ячейки (с очками)
			List<CSymbolCindereela> _WinSymbols = new List<CSymbolCindereela>();				// выигранные ячейки (с символами)
			List<int> _WinWildCells = new List<int>();										// выигранные ячейки с WILD символом (без очков, если кол-во символов других типов отличается)
			List<CSymbolCindereela> _WinWildSymbols = new List<CSymbolCindereela>();			// выигранные ячейки с WILD символом (без очков, если кол-во символов других типов отличается)

			Vector2[] _Cells = PayLinesConfig.GetLineCells(i);								// массив ячеек, участвующих в линии
			// The first checked cell is the first or the last cell of the line; cells hold (reel,
			// row).
			int _ReelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : (_Cells.Length - 1);    // выбор первой проверяемой ячейки

			bool _HasWild = false;
			CSymbolCindereela _WinSymbol = m_Symbols[(int)_Cells[_ReelIndex].x, (int)_Cells[_ReelIndex].y];
			ESymbolTypeCindereela _WinSymbolType = _WinSymbol.GetSymbolType();
			// A leading wild leaves the line type open (ST_INVALID) until the first non-wild
			// symbol fixes it.
			ESymbolTypeCindereela _CurSymbolType = (_WinSymbolType == ESymbolTypeCindereela.ST_WILD) ? ESymbolTypeCindereela.ST_INVALID : _WinSymbolType;
			_WinCells.Add(_ReelIndex);
			_WinSymbols.Add(_WinSymbol);
			if (_WinSymbolType == ESymbolTypeCindereela.ST_WILD)
			{
				_WinWildCells.Add(_ReelIndex);
				_WinWildSymbols.Add(_WinSymbol);
				_HasWild = true;
			}

			for (int j = 1; j < _Cells.Length; j++)											// проверка ячеек на выигрыш (кроме первой)
			{ 
				// Right-to-left checking walks backwards from the last cell.
				int _Index = (CheckType == ECheckPayLinesType.LeftToRight) ? j : (_ReelIndex - j);
				CSymbolCindereela _CurSymbol = m_Symbols[(int)_Cells[_Index].x, (int)_Cells[_Index].y];
				ESymbolTypeCindereela _CheckSymbolType = _CurSymbol.GetSymbolType();
				// A scatter ends the run in either position; scatters are paid separately below.
				if (_CheckSymbolType == ESymbolTypeCindereela.ST_SCATTER || _CurSymbolType == ESymbolTypeCindereela.ST_SCATTER)
				{
					break;
				}

				// Once the type is fixed, a different non-wild symbol ends the run, while a wild
				// matches anything.
				if (_CurSymbolType != ESymbolTypeCindereela.ST_INVALID && _CurSymbolType != _CheckSymbolType && _CheckSymbolType != ESymbolTypeCindereela.ST_WILD)
				{
					break;
				}

				// A non-wild symbol fixes the type and becomes the symbol whose cost is paid; a
				// wild only extends the run.
				if (_CheckSymbolType != ESymbolTypeCindereela.ST_WILD)
				{
					_CurSymbolType = _CheckSymbolType;
					_WinSymbol = _CurSymbol;
				}
				else
				{
					_HasWild = true;
				}
				_WinCells.Add(_Index);
				_WinSymbols.Add(_CurSymbol);
				// Wilds join the wild-only run only while no type is fixed, so W W A A B gives a
				// full run W W A A of type A and a wild run W W.
				if (_CurSymbolType == ESymbolTypeCindereela.ST_INVALID && _CheckSymbolType == ESymbolTypeCindereela.ST_WILD)
				{
					_WinWildCells.Add(_Index);
					_WinWildSymbols.Add(_CurSymbol);
				}
            }  

			int _WinCellsCount = _WinCells.Count;
			int _MinWinCount = _WinSymbol.GetMinSize();

			int _WildWinCellsCount = _WinWildCells.Count;
			int _MaxWildCellsCount = GetReelsCount();
			// With no leading wilds, the wild threshold becomes the reel count, which an empty
			// wild run never reaches.
			if (_WildWinCellsCount != 0)
			{
				_MaxWildCellsCount = _WinWildSymbols[0].GetMinSize();
			}

			// A line is skipped only when both runs fall short of their symbols' minimum sizes.
			if ((_WinCellsCount < _MinWinCount) && (_WildWinCellsCount < _MaxWildCellsCount))
			{
				continue;
			}

			int _WinMultiplier = 1;
			// Cost is the symbol's cost for the run length × bet × multiplier; for example a cost
			// of 10 for 4 cells, bet 2 and a bonus spin give 40.
			int _WinCost = _WinSymbol.GetCost(_WinCellsCount) * GetBet() * _WinMultiplier * _Multiplier;
			int _ActiveWildCost = 0;
			if(_WildWinCellsCount != 0)
			{
				_ActiveWildCost = _WinWildSymbols[0].GetCost(_WildWinCellsCount) * GetBet() * _Multiplier;
			}
			// The larger payout wins; on a tie the wild-only run is paid, with only its cells
			// recorded.
			if (_WinCost > _ActiveWildCost)													// если выигрыш с очками (не wild) > выигрыша с wild без очков
			{
				float _EffectTime = WonEffectTime;
				EWonType _WonType = EWonType.WT_BASE;
				// The default is the short clip for runs of 2 or fewer; 3–4 cells pick the middle
				// clip and 5 or more pick the long clip with ExtraWonEffectTime.
				AudioClip _WonClip = IconsWonShort[(int)_CurSymbolType];
				if (_WinCellsCount > ShortWonEffectIconCount && _WinCellsCount < ExtraWonEffectIconCount) 
				{
					_EffectTime = WonEffectTime;
					_WonType = EWonType.WT_BASE;
					_WonClip = IconsWonMiddle[(int)_CurSymbolType];
				}
				else if (_WinCellsCount >= ExtraWonEffectIconCount)
				{
					_EffectTime = ExtraWonEffectTime;
					_WonType = EWonType.WT_EXTRA;
					_WonClip = IconsWonLong[(int)_CurSymbolType];
				}

				// Greying happens once per spin, before the first won line is added.
				SetGreyscaleIconMode();
				foreach (CSymbolCindereela _Symbol in _WinSymbols)
				{
					_Symbol.ShowWonEffect(_WonType);
				}
				m_WonLines.Add(new CWonLineCindereela(_WinCost, m_PayLines[i], _WinCells, _WinSymbols, _EffectTime, _WonType, m_Audio, _WonClip));
				m_WinSum += _WinCost;
			}
			else
			{
				SetGreyscaleIconMode();
				AudioClip _WonClip = IconsWonShort[11];

				if (_WildWinCellsCount > ShortWonEffectIconCount && _WildWinCellsCount < ExtraWonEffectIconCount)
				{
					_WonClip = IconsWonMiddle[11];
				}
				else if (_WildWinCellsCount >= ExtraWonEffectIconCount)
				{
					_WonClip = IconsWonLong[11];
				}

				// Every symbol of the full run flashes, though only the wild cells are recorded
				// for the won line.
				foreach (CSymbolCindereela _Symbol in _WinSymbols)
				{
					_Symbol.ShowWonEffect(EWonType.WT_BASE);
				}

                m_WonLines.Add(new CWonLineCindereela(_ActiveWildCost, m_PayLines[i], _WinWildCells, _WinWildSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, _WonClip));
				m_WinSum += _ActiveWildCost;
			}
		}
		// Scatters are counted across the whole grid, regardless of pay lines; _ScatterReelIndex
		// holds the positions 0..n-1 in this list.
		List<Vector2> _ScatterCells = new List<Vector2>();
		List<int> _ScatterReelIndex = new List<int>();
		List<CSymbolCindereela> _ScatterSymbols = new List<CSymbolCindereela>();
		int _ScatterSize = 0;
		for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
		{
			for (int j = 0; j < CSlotMachineBase.SymbolsCount; j++)
			{
				CSymbolCindereela _Symbol = m_Symbols[i, j];
				if (_Symbol.GetSymbolType() != ESymbolTypeCindereela.ST_SCATTER)
				{
					continue;
				}

				_ScatterCells.Add(new Vector2(i, j));
				_ScatterSymbols.Add(_Symbol);
				_ScatterReelIndex.Add(_ScatterSize++);
			}
		}
		// Scatters pay when their count reaches the scatter's minimum size, multiplied by the
		// active lines; for example a cost of 5 for 3 scatters, bet 2 and 10 lines give 100.
		if (_ScatterSymbols.Count > 0 && _ScatterSymbols[0].GetMinSize() <= _ScatterSize)
		{
			SetGreyscaleIconMode();

			CPayLine _ScatterLine = CreateScatterLine(_ScatterCells);
			int _ScatterCost = _ScatterSymbols[0].GetCost(_ScatterSize) * GetBet() * m_ActivePayLinesCount * _Multiplier;
			AudioClip _WonClip = (_ScatterSize >= 3) ? IconsWonScatterLong : IconsWonScatter;

			// Three or more scatters lock Take and Risk; when the last line shown reports
			// IsScatter, HideWonEffect opens the bonus panel.
			if (_ScatterSize >= 3)
			{
				m_WonLines.Add(new CWonLineCindereela(_ScatterCost, _ScatterLine, _ScatterReelIndex, _ScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, _WonClip));
				TakeButton.interactable = false;
				RiskButton.interactable = false;
			}
			else
			{
				// Smaller scatter wins flash their symbols at once, like a normal line win.
				m_WonLines.Add(new CWonLineCindereela(_ScatterCost, _ScatterLine, _ScatterReelIndex, _ScatterSymbols, ScatterEffectTime, EWonType.WT_BASE, m_Audio, _WonClip));
				foreach (CSymbolCindereela _Symbol in _ScatterSymbols)
				{
					_Symbol.ShowWonEffect(EWonType.WT_BASE);
				}
			}
			m_WinSum += _ScatterCost;
		}
		this.WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);
		SavePlayerStates();
		// In the base game, credits are checked with the win included, and a game over stops here.
		if (m_IsTournamentActive == false)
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

		// A round with no win may end a tournament whose limits are spent.
		if (m_WonLines.Count == 0)
		{
			if (!CheckTournamentsGame())
			{
				return;
			}
		}

		// Manual play gets the Spin button back and hides Auto for the rest of the round.
		if (!m_IsAutoSpin)
		{
			SpinButton.interactable = true;
			this.AutoButton.gameObject.SetActive(false);
		}

		if (m_WonLines.Count > 0)
		{
			// Take and Risk appear only in manual mode; auto mode takes the win after the effects
			// in HideWonEffect.
			if (!m_IsAutoSpin)
			{
				this.TakeButton.gameObject.SetActive(true);
				this.RiskButton.gameObject.SetActive(true);
			}

			m_IsWonEffectShowFirstTime = true;
			ShowAllWonEffects();
		}
		else if (m_IsBonusGameActive)
		{
			// A losing bonus spin moves on after CheckBonusGameIcon's delay.
			float _BonusSpinningTime = CheckBonusGameIcon();
			StartCoroutine(DelayAction(_BonusSpinningTime, () => OnBonusEffectFinished()));
		}
		else if (m_IsAutoSpin)														// начать auto spin
		{
			// A losing auto spin still calls TakeWin, which runs the credit and tournament checks
			// before the next spin is scheduled.
			TakeWin();
			StartCoroutine(DelayAction(AutoSpinTimeout, () => StartSpin()));
		}
	}

	private void SetGreyscaleIconMode()
	{
		if (m_CheatEffectType != EEffectType.ET_Grayscale)
		{
			return;
		}

		// Skipped once any won line exists, so the grid is greyed only for the first win of a
		// spin.
		if (m_WonLines.Count != 0)
		{
			return;
		}

		foreach (CSymbolCindereela _Symbol in m_Symbols)
		{
			if(_Symbol == null)
			{
				continue;
			}
			_Symbol.SetGrayScaleMode();
		}
	}

	private void ShowAllWonEffects()
	{
		m_IsWonEffectEnabled = true;
		m_WonEffectTime = 0f;
		m_WonLinesIndex = 0;

		if (m_IsBonusGameActive)
		{
			// Bonus music is paused while the effects play; HideWonEffect resumes it after the
			// pass.
			m_BonusBackAudio.Pause();
		}
		ShowWonEffect();
	}

	private void HideAllWonEffects()
	{
		// Also stops any won-line clip still playing on the main source.
		if(m_Audio.isPlaying)
		{
			m_Audio.Stop();
		}
		foreach (CPayLine _Line in m_PayLines)
		{
			_Line.HideOutLines();
			_Line.SetLabelBaseColor();
		}
		foreach (CSymbolCindereela _Symbol in m_Symbols)
		{
			if (_Symbol != null)
			{
				_Symbol.SetBaseColor();
				_Symbol.HideWonEffect();
			}
		}

		// m_WonLines is still null during the first spin started from Init.
		if (m_WonLines != null)
		{
			foreach (CWonLineCindereela _WonLine in m_WonLines)
			{
				_WonLine.HideWonEffect(false);
			}
		}
	}

	private void ShowWonEffect()
	{
		SetDarkColor();
		CWonLineCindereela _WonLine = m_WonLines[m_WonLinesIndex];
		// On the first pass each line uses its own display time; later passes use
		// WonEffectShowSecondTime.
		m_EffectTimeout = (m_IsWonEffectShowFirstTime) ? _WonLine.GetShowTime() : WonEffectShowSecondTime;

		// A scatter win clears per-symbol effects across the grid, so only the scatter cells stand
		// out.
		if (_WonLine.IsScatter())
		{
			foreach (CSymbolCindereela _Symbol in m_Symbols)
			{
				_Symbol.HideWonEffect();
			}
		}
		_WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}

	private void HideWonEffect()
	{
		m_WonEffectTime = 0f;
		// Read before the index moves, so at the end of a pass this is the last line shown, which
		// is the scatter line when scatters won.
		bool _IsScatter = m_WonLines[m_WonLinesIndex].IsScatter();

		m_WonLines[m_WonLinesIndex].HideWonEffect(false);
		m_WonLinesIndex++;
		if (m_WonLinesIndex < m_WonLines.Count)
		{
			ShowWonEffect();
		}
		else
		{
			m_IsWonEffectEnabled = false;
			bool _IsFirstShowEffect = m_IsWonEffectShowFirstTime;
			m_IsWonEffectShowFirstTime = false;

			m_WonLinesIndex = 0;
			foreach (CPayLine _Line in m_PayLines)
			{
				_Line.HideOutLines();
				_Line.SetLabelBaseColor();
			}
			if (m_IsBonusGameActive)
			{
				m_BonusBackAudio.Play();
			}

			// A scatter ending the pass grants BonusSpinCount spins, fresh in the base game or
			// added during a bonus, then opens the panel with the flag's previous value.
			if (_IsScatter)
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
				// The tournament UI is hidden only when a bonus begins from the base game.
				if(m_IsTournamentActive && m_IsBonusGameActive == false)
				{
					m_TournamentGame.SetUIVisible(false, true);
				}

				m_IsBonusGameActive = true;
				SavePlayerStates();
			}
			else if (m_IsBonusGameActive)
			{
				float _BonusSpinningTime = CheckBonusGameIcon();
				StartCoroutine(DelayAction(_BonusSpinningTime, () => OnBonusEffectFinished()));
			}
			else if (m_IsAutoSpin)														// начать auto spin
			{
				// Auto mode takes the win, checks the tournament, then spins again after
				// AutoSpinTimeout.
				TakeWin();
				if (!CheckTournamentsGame())
				{
					return;
				}
				StartCoroutine(DelayAction(AutoSpinTimeout, () => StartSpin()));
			}
			else
			{
				// Manual play replays the won lines until the player acts; the Take/Risk blink
				// starts only after the first full pass.
				ShowAllWonEffects();
				if (_IsFirstShowEffect)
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
			// Unlike HideAllWonEffects, this loop does not test for null symbols.
			foreach (CSymbolCindereela _Symbol in m_Symbols)
			{
				_Symbol.SetDarkColor();
			}
		}

		foreach (CPayLine _Line in m_PayLines)
		{
			_Line.SetLabelDarkColor();
		}
	}

	private void FinishBonusGame()
	{
		// The panel is shown with the finished flag, the count is zeroed, and the player chooses
		// between Take and Risk.
		m_BonusGame.ShowPanel(m_IsBonusGameActive, true);
		m_BonusSpinCount = 0;
		TakeButton.gameObject.SetActive(true);
		RiskButton.gameObject.SetActive(true);
		AutoButton.gameObject.SetActive(false);
		StopAutoButton.gameObject.SetActive(false);
	}

	private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		// The callback runs from a coroutine on this component, so it does not run if the object
		// is disabled or destroyed first.
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

	private float CheckBonusGameIcon()
	{
		// Saves state and returns a zero delay, so callers continue right away.
		SavePlayerStates();
		return 0;
	}

	private void OnBonusEffectFinished()
	{
		// With no spins left the bonus ends; otherwise the next bonus spin starts.
		if (m_BonusSpinCount <= 0)
		{
			FinishBonusGame();
		}
		else
		{
			StartSpin();
		}
	}
	
	private void PlayWaitingTakeWon()
	{
		TakeButton.interactable = true;
		RiskButton.interactable = true;
		m_IsWaitingEnabled = true;
		// Only the rescheduling coroutine is stopped; sprite swaps already queued still run but
		// follow the current flag.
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

		// Each 2 s cycle swaps sprites at 0, 0.5, 1.0 and 1.5 s, with Take lit on even steps and
		// Risk on odd ones, plays the clip and schedules the next cycle.
		float _Delay = 0;
		int _SpriteCount = 4;
		for (int i = 0; i < _SpriteCount; i++)
		{
			_Delay = PlayWaitingEffectTime / _SpriteCount * i;
			bool IsTakeEnabled = i % 2 == 0;
			StartCoroutine(DelayAction(_Delay, () => SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled)));
		}

		m_Audio.PlayOneShot(WaitingTakeWon);
		m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () => PlayWaitingEffect()));
	}

	private void StopWaitingEfect()
	{
		// Both sprites are set to enabled before the flag clears, because the setter does nothing
		// once waiting is off.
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

	public override void SavePlayerStates()
	{
		// The base game writes the bonus keys to ObscuredPrefs and everything else through
		// UserManager; a tournament keeps its own copy.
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

	private void LoadPlayerStates()
	{
		// The tournament flag decides which source every later value is read from.
		m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

		if (m_IsTournamentActive == false)
		{
            // Missing keys fall back to DefaultCredits, DefaultBetIndex, no win and no bonus,
            // while the line count always starts at UserManager.MaxLines.
            m_Credits = (ObscuredPrefs.HasKey("Credits")) ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
            m_ActivePayLinesCount = (int)UserManager.Instance.MaxLines;
            m_BetLineIndex = (ObscuredPrefs.HasKey("BetIndex")) ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
            m_WinSum = (ObscuredPrefs.HasKey("WinSum")) ? ObscuredPrefs.GetInt("WinSum") : 0;
            m_IsBonusGameActive = (ObscuredPrefs.HasKey("IsBonusGameActive")) ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
            m_BonusIconType = (ObscuredPrefs.HasKey("BonusIconType")) ? ObscuredPrefs.GetInt("BonusIconType") : -1;
            m_BonusSpinCount = (ObscuredPrefs.HasKey("BonusSpinCount")) ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
		}
		else
		{
			// Tournaments start from default credits and bet index 0, take the bet and bonus state
			// from the tournament data, and pass the score, spin count and time to the tournament
			// object.
			CCurrentTournamentData _TournamentData = UserManager.Instance.GetCurrentTournament();
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = (int)UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;

			m_TournamentBet = _TournamentData.m_Bet;
			m_WinSum = _TournamentData.m_WinSum;
			m_IsBonusGameActive = _TournamentData.m_IsBonusGameActive;
			m_BonusIconType = _TournamentData.m_BonusIconType;
			m_BonusSpinCount = _TournamentData.m_BonusSpinCount;

			m_TournamentGame.LoadPlayerStates(_TournamentData.m_ID, _TournamentData.m_Score, _TournamentData.m_SpinCount, _TournamentData.m_TimeLeft);
        }
	}

	private void TryShowVideoAds()
	{
		// At most one video plays per finished bonus, since the flag is cleared here.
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
		// An accepted click resets the timer, so the next click is refused for 0.3 s.
		if (m_ButtonDisabledTimeout < ButtonDisabledTime)
		{
			return false;
		}
		m_ButtonDisabledTimeout = 0f;
		return true;
	}

	private void SetTournamentsWin(int _Win)
	{
		// The tournament helpers do nothing outside a tournament.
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
		// Tournament limits are checked only outside a bonus; if they are spent, auto spin stops
		// and the game ends.
		if (m_IsTournamentActive && m_IsBonusGameActive == false)
		{
			if (m_TournamentGame.CanContinueGame() == false)
			{
				m_IsAutoSpin = false;
				GameOver();
				return false;
			}
		}
		return true;
	}

	public override void OnTournamentTimeFinushed()
	{
		// While effects, spinning reels or a bonus are still active the check is left for later;
		// CheckPayLines and HideWonEffect run it at the end of the round.
		if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
		{
			return;
		}
		CheckTournamentsGame();
	}
}
