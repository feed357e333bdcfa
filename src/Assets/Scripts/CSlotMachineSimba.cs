/*
 * Runs one slot machine scene. It loads saved or tournament state and spins either the base or the
 * bonus reel set. It records each symbol the reels report, and once every symbol has stopped it
 * scores the 243 generated pay lines and then the scatter symbols anywhere on the grid. Update
 * then shows the wins one line at a time, after which control passes to the take and risk buttons,
 * the auto-spin loop, or the free-spin bonus that three or more scatters open. Credits, bet index,
 * win sum and bonus progress live in obscured fields and are saved after most changes, or handed
 * to the tournament object while a tournament runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineSimba : CSlotMachineBase
{
	public ECheckPayLinesType CheckType = ECheckPayLinesType.LeftToRight;//На линиях выигрышные комбинации будут подчиняться основным правилам – они должны начинаться с крайнего левого барабана и продолжаться подряд, слева направо.
	public int DefaultCredits = 1000;
	public int DefaultBetIndex = 0;
	/// <summary>
	/// Ranges from 1 to 5, as SetActiveLinesLevel enforces. It selects 3^LinesLevel active lines
	/// and the stake multiplier from GetLinesLevelCoefValue. LoadPlayerStates does not restore it,
	/// so each scene load starts from the inspector value.
	/// </summary>
	public int LinesLevel = 5;
	public float SpinSpeed = 0.5f;//скорость перелистывания иконок
	public float SpinTime = 2f;//время отпускания на каждый барабан

	public float ScatterSpinSpeed = 0.7f;//скорость перелистывания иконок
	public float ScatterSpinTime = 1.5f;//время отпускания на каждый барабан

	/// <summary>
	/// Start replaces RandMin, RandMax and ChanceGetScatterInBonusGame with values from
	/// UserManager, so the inspector values here only act as fallbacks. Random.Range on ints
	/// excludes its upper bound, so -5 and 5 yield offsets from -5 to 4.
	/// </summary>
	public int RandMin = -5;//рандоминайзер конечной позиции
	public int RandMax = 5;//рандоминайзер конечной позиции
	public int ChanceGetScatterInBonusGame = 2;//вероятность в проценатх, что выпадет 3 и более скаттера в бонусной игре

	public float ReelDelayTime = 0.4f;//задержка старта анимации барабана
	public float ShowStopSpinButtonTimeOut = 1.6f;

	/// <summary>
	/// A new bonus sets the remaining free spins to this value. A scatter win during a running
	/// bonus adds this value to the spins already left.
	/// </summary>
	public int BonusSpinCount = 10;//сколько дополнительных ходов выпадает в режиме бонусной игры

	public float BonusSetingIconTimeout = 0.25f;
	public float BonusPlayEffectTimeout = 0.3f;
	public float AutoSpinTimeout = 0.5f;
	public float ExitTimeout = 1f;

	/// <summary>
	/// With these values, runs of up to 2 cells use the short clips, runs of 3 to 4 use the middle
	/// clips, and runs of 5 or more use the long clips and the extra effect type (see
	/// CheckPayLines).
	/// </summary>
	private int ShortWonEffectIconCount = 2;//от этого числа, будут разные эффекты и звуки при выигрыше
	private int ExtraWonEffectIconCount = 5;//от этого числа, будут разные эффекты и звуки при выигрыше
	/// <summary>
	/// This is the debounce window that IsButtonClickEnabled enforces between accepted button
	/// presses.
	/// </summary>
	private float ButtonDisabledTime = 0.3f;

	/// <summary>
	/// After the first full pass over the won lines, each later pass shows every line for this
	/// fixed time instead of its own show time.
	/// </summary>
	private float WonEffectShowSecondTime = 1f;
	private float WonEffectTime = 2f;
	private float ExtraWonEffectTime = 4f;
	private float ScatterEffectTime = 6f;
	/// <summary>
	/// This flag is true only during the first pass of the win cycle. HideWonEffect clears it, and
	/// it decides when the take/risk waiting effect begins.
	/// </summary>
	private bool m_IsWonEffectShowFirstTime = true;

	public CReelSimba[] BaseReel;
	public CReelSimba[] BonusReel;
	public CPayLine PayLineBase;
	public GameObject PayLinesConfigGameObject;
	public CPayLineConfig PayLinesConfig;
	public CLineColorsSimba LineColorsSimba;

	/// <summary>
	/// CoordToPos and the label offsets use CellSize. CreateDisableCell hard-codes the same 1.4 and
	/// 1.28 spacing.
	/// </summary>
	public static Vector2 CellSize = new Vector2(1.4f, 1.28f);
	public static int LabelOnSymbol = 5;//на сколько делить высоту ячейки для лейбла очков

	/// <summary>
	/// These obscured values convert implicitly to and from int, which is why the arithmetic and
	/// ToString calls on them read like plain ints.
	/// </summary>
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_Credits = 0;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_BetLineIndex = 0;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_ActivePayLinesCount = 0;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_WinSum = 0;

	private CodeStage.AntiCheat.ObscuredTypes.ObscuredBool m_IsBonusGameActive = false;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_BonusIconType = -1;//этот номер необходимо сохранять и загружать при включении на бонусную игру(если false, то в сейв -1)
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_BonusSpinCount = 0;//этот номер необходимо сохранять и загружать при включении на бонусную игру

	public CMenuInfo m_MenuInfo;
	public Image BaseUIPanelImage;
	public TextMeshProUGUI LinesText;
	public TextMeshProUGUI LinesLevelText;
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
	public Button DecLinesLevelButton;
	public Button IncLinesLevelButton;
	public Button TakeButton;
	public Button SpinButton;
	public Button StopSpinButton;

	public Sprite TakeButtonEnabledSprite;
	public Sprite TakeButtonDisabledSprite;
	public Sprite RiskButtonEnabledSprite;
	public Sprite RiskButtonDisabledSprite;

	//ставки на линию
	public int[] BetLineConfig;

	/// <summary>
	/// Points to either m_Reels_Base or m_Reels_Bonus, and SetCurrentReel switches it. Spinning,
	/// stopping and scatter extension all go through this reference.
	/// </summary>
	private CReelSimba[] m_Reels;
	private CReelSimba[] m_Reels_Base;
	private CReelSimba[] m_Reels_Bonus;
	private CPayLine[] m_PayLines;
	/// <summary>
	/// The visible grid is indexed [reel, row] and filled by OnSymbolFinished as symbols land.
	/// Entries stay null until the first spin completes, which is why several loops check for null.
	/// </summary>
	private CSymbolSimba[,] m_Symbols;

	/// <summary>
	/// Holds the number of symbol stop callbacks still outstanding for the current spin. StartSpin
	/// sums it and OnSymbolStopped counts it down. A value above zero means the reels are still
	/// moving.
	/// </summary>
	private int m_SpinedSymbolsCount = 0;
	/// <summary>
	/// Counts, per reel, how many visible symbols have landed this spin. A reel counts as finished
	/// when its entry reaches SymbolsCount.
	/// </summary>
	private int[] m_SpinedReels;

	/// <summary>
	/// Per-row counters that spread win labels vertically so that labels on the same row do not
	/// overlap. InitPayLines zeroes them, and nothing here resets them after that.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;
	private int[] m_RightLabelPositionYOffsets;

	/// <summary>
	/// Holds the lines that won on the last evaluated spin, with the scatter line last. The win
	/// cycle walks this list using m_WonLinesIndex.
	/// </summary>
	private List<CWonLineSimba> m_WonLines;
	private int m_WonLinesIndex = 0;
	private bool m_IsWonEffectEnabled = false;
	/// <summary>
	/// Grows in Update up to ButtonDisabledTime and is reset to zero by each accepted click.
	/// </summary>
	private float m_ButtonDisabledTimeout = 0f;

	private float m_WonEffectTime = 0f;
	private float m_EffectTimeout = 0f;
	private bool m_CanShowStopSpinButton = false;
	private float m_ShowStopSpinButtonTime = 0f;
	private bool m_IsAutoSpin = false;
	private bool m_WasBonusGamePlaing = false;
	private bool m_IsRiskGameActive = false;
	/// <summary>
	/// Counts the scatters landed so far in the current spin. It decides the scatter stop sounds
	/// and the reel extension in OnSymbolFinished.
	/// </summary>
	private int m_ScatterCount = 0;
	/// <summary>
	/// Allows scatters to extend the remaining reels at most once per spin. StartSpin sets it, and
	/// StopSpin or the first extension clears it.
	/// </summary>
	private bool m_CanContinueSpin = false;

	private float PlayWaitingEffectTime = 2f;
	private bool m_IsWaitingEnabled = false;
	/// <summary>
	/// Holds the self-rescheduling coroutine of the waiting effect, so PlayWaitingTakeWon can stop
	/// it before starting a new one.
	/// </summary>
	private Coroutine m_WaitingCoroutine;

	/// <summary>
	/// Nothing in this class reassigns this field, so the greyscale and dark-colour passes over the
	/// grid run whenever they are called.
	/// </summary>
	private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

	AudioSource m_Audio;
	AudioSource m_BonusBackAudio;
	[HideInInspector]
	public AudioSource m_ButtonsAudio;

	public CBonusGameSimba m_BonusGame;
	public CRiskGameSimba m_RiskGame;

	public Transform RootDisableCells;
	public GameObject DisableCellPrefab;
	/// <summary>
	/// Holds the overlay objects created by CreateDisableCell. ShowDisableCells destroys and
	/// rebuilds them each time the lines level changes.
	/// </summary>
	List<GameObject> DisableCellList;
	GameObject Instance;

	public GameObject WinWaysRoot;
	public GameObject WinWaysSprite;
	public GameObject WinWaysSpriteMax;
	public GameObject WinWays3Sprite, WinWays9Sprite, WinWays27Sprite, WinWays81Sprite, WinWays243Sprite;

	public GameObject WinWaysRoot_2;
	public GameObject WinWaysSprite_2;
	public GameObject WinWaysSpriteMax_2;
	public GameObject WinWays3Sprite_2, WinWays9Sprite_2, WinWays27Sprite_2, WinWays81Sprite_2, WinWays243Sprite_2;	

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

	public CAdsSystem m_AdsSystem;

	public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool m_IsTournamentActive = false;
	/// <summary>
	/// During a tournament this fixed bet replaces the BetLineConfig entry. LoadPlayerStates fills
	/// it from the current tournament.
	/// </summary>
	private int m_TournamentBet = 10;
	public CTournamentGame m_TournamentGame;	
	/// <summary>
	/// OnSymbolStopped subtracts this value from the reel-stop clip length, so a positive value
	/// starts scoring and the win animation earlier.
	/// </summary>
	public float MinusDelayAfterSpin = 0f;//на сколько раньше или позже должна следовать анимация ВЫИГРЫША

	public GameObject DebugPanel;

	void Start()
	{			
		if(m_AdsSystem != null)
		{
			m_AdsSystem.ShowBanners();
		}
		
		// Loading runs without vsync at 10 fps. Init restores vsync and 40 fps at its end.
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

		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

		// The crypto key must be set before LoadPlayerStates reads any encrypted prefs key, or the
		// stored values would not read back.
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
		LoadPlayerStates();
		Init();
	}

	/// <summary>
	/// The order of these calls matters. Pay lines must exist before SetBaseGameControlsVisible
	/// hides them, reels must exist before any StartSpin, and the sub-games must be initialised
	/// before a resumed bonus calls into m_BonusGame.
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
		SetBaseGameControlsVisible(!m_IsTournamentActive);
		WinWaysRoot.SetActive(!m_IsTournamentActive);
		WinWaysRoot_2.SetActive(!m_IsTournamentActive);
		// A saved bonus with spins left resumes straight away. A bonus flag with zero spins left
		// is cleared and the base reels are selected. This StartSpin runs before m_WonLines is
		// created, which is why HideAllWonEffects checks that list for null.
		if(m_IsBonusGameActive)
		{
			if(m_BonusSpinCount > 0)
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
		if(m_IsTournamentActive)
		{
			m_TournamentGame.StartGame();
		}

		// A win that an earlier session saved but never took is credited now. Inside a running
		// bonus it is kept instead, so bonus wins keep adding to it.
		if(!m_IsBonusGameActive && m_WinSum > 0)
		{
			m_Credits = m_Credits + m_WinSum;
			AddTournamentsScore(m_WinSum);
			m_WinSum = 0;
		}
		WinText.text = m_WinSum.ToString();
		CreditsText.text = m_Credits.ToString();
		BetText.text = (GetBet()*GetLinesLevelCoefValue()).ToString();
		BetLineText.text = GetBet().ToString();
		UpdateBetLineControls();
		m_WonLines = new List<CWonLineSimba>();
		DisableCellList = new List<GameObject>();
		m_IsAutoSpin = false;
		m_ScatterCount = 0;
		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}
	
	/// <summary>
	/// Drives three timers from frame time. The first is the button debounce, which stops counting
	/// once it reaches ButtonDisabledTime. The second is the delay before the stop-spin button
	/// appears. The third is the per-line win display, which calls HideWonEffect once the current
	/// line's timeout has passed.
	/// </summary>
	void Update()
	{
		if(m_ButtonDisabledTimeout < ButtonDisabledTime)
		{
			m_ButtonDisabledTimeout += Time.deltaTime;
		}
		if(m_CanShowStopSpinButton)
		{
			m_ShowStopSpinButtonTime += Time.deltaTime;
			if(m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
			{
				StopSpinButton.gameObject.SetActive(true);
				m_ShowStopSpinButtonTime = 0f;
				m_CanShowStopSpinButton = false;
			}
		}
		if (m_IsWonEffectEnabled == true)
		{
			m_WonEffectTime += Time.deltaTime;

			if (m_WonEffectTime > m_EffectTimeout)
			{
				HideWonEffect();
			}
		}
	}

	/// <summary>
	/// Exactly one of three payment paths applies. A bonus spin uses up one free spin. A tournament
	/// spin is reported to the tournament object. A base spin deducts the per-line bet times the
	/// lines-level coefficient; for example, a bet of 10 at level 3 costs 70 credits. This method
	/// does not check affordability; CheckCredits handles that after each evaluation.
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
			m_Credits = m_Credits - GetBet() * GetLinesLevelCoefValue();
			CreditsText.text = m_Credits.ToString();
			m_WasBonusGamePlaing = false;
		}
		
		SpinButton.interactable = false;

		// The stop button is shown only for manual base-game spins, and only after
		// ShowStopSpinButtonTimeOut has passed (Update does the timing).
		if(m_IsAutoSpin == false && m_IsBonusGameActive == false)
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0f;
			AutoButton.gameObject.SetActive(true);
		}

		m_SpinedSymbolsCount = 0;
		int _ReelsCount = m_Reels.Length;
		// With RightToLeft the reels start from the last one. The start delay still grows with i,
		// so whichever reel is started first moves first.
		for(int i = 0; i < _ReelsCount; i++)
		{
			int _ReelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? i : _ReelsCount - 1 - i;
			// In the bonus game Random.Range(0, 100) yields 0 to 99. With a chance of 2, the
			// reel's offset is moved to one without a scatter in 98 of 100 draws, and each reel
			// draws independently.
			int _Offset = Random.Range(RandMin, RandMax);
			if(m_IsBonusGameActive && Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
			{
				_Offset = m_Reels[_ReelIndex].GetSpinOffsetWithoutScatter(_Offset);
			}
			// Each reel returns how many stop callbacks it will raise. Their sum is the count that
			// OnSymbolStopped brings down to zero before scoring.
			m_SpinedSymbolsCount = m_SpinedSymbolsCount + m_Reels[_ReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, _Offset);
			m_SpinedReels[i] = 0;
		}

		UpdateBetLineControls();
		SavePlayerStates();

		if(m_IsBonusGameActive == false) m_Audio.PlayOneShot(ReelSpin);
	}

	/// <summary>
	/// Asks every reel of the current set to stop early. It also clears m_CanContinueSpin, so
	/// scatters that land during the forced stop cannot extend the remaining reels.
	/// </summary>
	public void StopSpin()
	{			
		m_Audio.Stop();
		StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;
		foreach (CReelSimba Reel in m_Reels)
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
		return CSlotMachineBase.ReelsCount;
	}

	public int GetWinSum()
	{
		return (int)m_WinSum;
	}

	/// <summary>
	/// Returns the per-line bet: the BetLineConfig entry in the base game, or the fixed tournament
	/// bet. The total stake elsewhere is this value times GetLinesLevelCoefValue.
	/// </summary>
	public int GetBet()
	{
		return GetBetByIndex((int)m_BetLineIndex);
	}

	public int GetBetByIndex(int BetIndex)
	{
		if(m_IsTournamentActive == false)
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

	public void SetBonusIconType(ESymbolTypeSimba _BonusType)
	{
		m_BonusIconType = (int)_BonusType;
	}

	public ESymbolTypeSimba GetBonusIconType()
	{
		return (ESymbolTypeSimba)(int)m_BonusIconType;
	}
	
	public int GetBonusSpinCount()
	{
		return (int)m_BonusSpinCount;
	}

	/// <summary>
	/// Initialises both reel sets with their reel index, reparents them under this machine and
	/// moves each to a random start position. Only the set chosen by SetCurrentReel is visible and
	/// reachable through m_Reels.
	/// </summary>
	private void InitReels()
	{
		m_Reels_Base = new CReelSimba[CSlotMachineBase.ReelsCount];
		m_Reels_Bonus = new CReelSimba[CSlotMachineBase.ReelsCount];
		m_SpinedReels = new int[CSlotMachineBase.ReelsCount];

		//BaseReel
		for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
		{
			CReelSimba Instance = BaseReel[i];
			Instance.Init(this, i);
			Instance.GetComponent<Transform>().SetParent(transform);
			Instance.MoveOn(Random.Range(RandMin, RandMax));
			m_Reels_Base[i] = Instance;
		}

		//BonusReel
		for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
		{
			CReelSimba Instance = BonusReel[i];
			Instance.Init(this, i);
			Instance.GetComponent<Transform>().SetParent(transform);
			Instance.MoveOn(Random.Range(RandMin, RandMax));
			m_Reels_Bonus[i] = Instance;
		}

		//Current - Base/Bonus one of
		SetCurrentReel(m_IsBonusGameActive);
	}

	/// <summary>
	/// Switches m_Reels, which StartSpin, StopSpin and OnSymbolFinished all use, and activates only
	/// that set's symbol objects.
	/// </summary>
	public void SetCurrentReel(bool IsBonusGameActive)
	{
		if(!IsBonusGameActive)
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

	void SetVisibleStatusReel(CReelSimba[] ReelList, bool IsVisible)
    {
		foreach (CReelSimba Reel in ReelList)
		{
			foreach (CSymbolSimba Symbol in Reel.m_Symbols)
			{
				Symbol.gameObject.SetActive(IsVisible);
			}
		}
	}

	int GteCorrect(int OriginY)
	{
		if(OriginY == 1)
		{
			return 0;
		}
		else if(OriginY == 0)
		{
			return 1;
		}
		else
		{
			return 2;
		}
	}

	private void InitPayLines()
	{
		PayLinesConfig = PayLinesConfigGameObject.AddComponent<CPayLineConfig>();
		PayLinesConfig.LeftLabelX = -3.7f;
		PayLinesConfig.RighLabelX = 3.7f;
		PayLinesConfig.LinesCount = 243;
		PayLinesConfig.CurrentMaxLinesCount = 243;
		PayLinesConfig.m_ScatterColor = LineColorsSimba.ScatterColor;

		int _LineIndex = 0;
		int _ColorIndex = 0;
		for(int y5=0;y5<=2;y5++)
		{
			for(int y4=0;y4<=2;y4++)
			{
				for(int y3=0;y3<=2;y3++)
				{
					for(int y2=0;y2<=2;y2++)
					{
						for(int y1=0;y1<=2;y1++)
						{
							// Cell flags are stored flat per line. Line L, reel x and row r set
							// m_Cells[L*ReelsCount*SymbolsCount + x + r*ReelsCount], so each line
							// holds its rows one after another, each ReelsCount wide.
							int x = 4; int YCorrect = GteCorrect(y5); int _Index = _LineIndex * CSlotMachineBase.ReelsCount * CSlotMachineBase.SymbolsCount + (x + YCorrect * CSlotMachineBase.ReelsCount);
							PayLinesConfig.m_Cells[_Index] = true;

							x = 3; YCorrect = GteCorrect(y4); _Index = _LineIndex * CSlotMachineBase.ReelsCount * CSlotMachineBase.SymbolsCount + (x + YCorrect * CSlotMachineBase.ReelsCount);
							PayLinesConfig.m_Cells[_Index] = true;

							x = 2; YCorrect = GteCorrect(y3); _Index = _LineIndex * CSlotMachineBase.ReelsCount * CSlotMachineBase.SymbolsCount + (x + YCorrect * CSlotMachineBase.ReelsCount);
							PayLinesConfig.m_Cells[_Index] = true;

							x = 1; YCorrect = GteCorrect(y2); _Index = _LineIndex * CSlotMachineBase.ReelsCount * CSlotMachineBase.SymbolsCount + (x + YCorrect * CSlotMachineBase.ReelsCount);
							PayLinesConfig.m_Cells[_Index] = true;

							x = 0; YCorrect = GteCorrect(y1); _Index = _LineIndex * CSlotMachineBase.ReelsCount * CSlotMachineBase.SymbolsCount + (x + YCorrect * CSlotMachineBase.ReelsCount);
							PayLinesConfig.m_Cells[_Index] = true;

							// Line colours cycle through LineColors, wrapping to the first colour
							// whenever the list runs out.
							PayLinesConfig.m_Colors[_LineIndex] = LineColorsSimba.LineColors[_ColorIndex];
							_LineIndex++;
							_ColorIndex++;
							if(_ColorIndex >= LineColorsSimba.LineColors.Length)
							{
								_ColorIndex = 0;
							}
						}
					}
				}
			}
		}

		Debug.Log("_LineIndex=" + _LineIndex);

		m_LeftLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		m_RightLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		for (int i = 0; i < CSlotMachineBase.SymbolsCount; i++)
		{
			m_LeftLabelPositionYOffsets[i] = 0;
			m_RightLabelPositionYOffsets[i] = 0;
		}
		
		// Creates one CPayLine per generated line, initialised from the same index of
		// PayLinesConfig. So m_PayLines[i] and PayLinesConfig.GetLineCells(i) describe the same
		// line, which CheckPayLines relies on.
		int _Count = 243;
		m_PayLines = new CPayLine[_Count];
		for (int i = 0; i < _Count; i++)
		{
			CPayLine Instance = Instantiate(PayLineBase);
			Instance.Init(this, i, _Count, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, false, false);
			Instance.GetComponent<Transform>().SetParent(transform);
			m_PayLines[i] = Instance;
		}
	}

	/// <summary>
	/// Takes a one-based line number: 1 returns the cells of m_PayLines[0].
	/// </summary>
	public Vector2[] GetLineCells(int _LineIndex)
	{
		CPayLine _TargetPayLine = m_PayLines[_LineIndex-1];
		return _TargetPayLine.Cells;
	}

	/// <summary>
	/// Builds a new, unindexed pay line through the given scatter cells, using the scatter colour.
	/// A new one is created each time a scatter win is scored.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		CPayLine Result = Instantiate(PayLineBase);
		Result.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
		Result.GetComponent<Transform>().SetParent(transform);
		return Result;
	}

	private void InitSymbols()
	{
		m_Symbols = new CSymbolSimba[CSlotMachineBase.ReelsCount, CSlotMachineBase.SymbolsCount];
	}

	/// <summary>
	/// Called for each symbol as it lands. Indices outside the visible rows are ignored. Scatters
	/// are counted across the whole spin, and once a reel has reported all its visible rows, the
	/// stop or scatter sound for that reel is chosen.
	/// </summary>
	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolSimba _Symbol)
	{
		if(_SymbolIndex < 0 || _SymbolIndex >= CSlotMachineBase.SymbolsCount)
		{
			return;
		}
		m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
		m_SpinedReels[_ReelIndex]++;

		if(_Symbol.GetSymbolType() == ESymbolTypeSimba.ST_SCATTER)
		{
			m_ScatterCount++;
		}
		int _ReelsCount = m_Reels.Length;
		if(m_SpinedReels[_ReelIndex] == CSlotMachineBase.SymbolsCount)
		{
			bool _IsScatterReel = false;
			for(int i=0; i<CSlotMachineBase.SymbolsCount; i++)
			{
				if(m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeSimba.ST_SCATTER)
				{
					_IsScatterReel = true;
					break;
				}
			}

			// The scatter sound plays only while three scatters are still reachable, counting the
			// scatters so far plus the reels still to stop. For example, with five reels, a first
			// scatter on reel 1 gives 1 + 5 - 1 - 1 = 4, so Scatters[0] plays.
			bool _CanPlayScatterSound = _IsScatterReel && (m_ScatterCount + _ReelsCount - _ReelIndex - 1 >= 3);
			AudioClip _ReelStop = (_CanPlayScatterSound == false) ? ReelStop : Scatters[m_ScatterCount - 1];
			m_Audio.PlayOneShot(_ReelStop);

			// Two or more scatters landing before the last reel extend every later reel, at most
			// once per spin. With ScatterSpinTime 1.5 the next reels get 1.5, 2.25 and 3.0
			// seconds, and the bonus spin sound starts once the stop clip has finished.
			if(m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < (_ReelsCount - 1))
			{
				StartCoroutine(DelayAction(_ReelStop.length, () =>
				{
					m_Audio.Stop();
					m_Audio.PlayOneShot(ReelSpinBonus);
				}));
					
				float _DelayTime = ScatterSpinTime;
				for(int i = _ReelIndex; i < _ReelsCount - 1; i++)
				{
					m_Reels[i + 1].СontinueSpin(_DelayTime, ScatterSpinSpeed);
					_DelayTime = _DelayTime + ScatterSpinTime / 2f;
				}
				m_CanContinueSpin = false;
			}
		}
	}

	/// <summary>
	/// Counts down the total from StartSpin, and only the final stop goes further. It waits for the
	/// reel-stop clip minus MinusDelayAfterSpin before scoring and hiding the stop button.
	/// </summary>
	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolSimba _Symbol)
	{
		m_SpinedSymbolsCount = m_SpinedSymbolsCount - 1;
		if(m_SpinedSymbolsCount > 0)
		{
			return;
		}
		m_Audio.Stop();

		StartCoroutine(DelayAction(ReelStop.length - MinusDelayAfterSpin, () =>
		{
			CheckPayLines();
			StopSpinButton.gameObject.SetActive(false);
			m_CanShowStopSpinButton = false;
		}));
	}

	/// <summary>
	/// Called when the bonus panel closes. If the bonus has finished, it marks a bonus as played
	/// for TryShowVideoAds, clears the bonus icon and starts the take/risk waiting effect. If a
	/// bonus was already running (a retrigger), spinning resumes after CheckBonusGameIcon's delay.
	/// Otherwise the first free spin starts at once.
	/// </summary>
	public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
	{
		bool _WasBonusGameStarted = _IsBonusGameActive;
		m_IsBonusGameActive = !_IsBonusGameFinished;
		SavePlayerStates();
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_IsAutoSpin = false;
		if(_IsBonusGameFinished)
		{
			m_WasBonusGamePlaing = true;
			SetBonusIconType(ESymbolTypeSimba.ST_INVALID);
			PlayWaitingTakeWon();
		}
		else if(_WasBonusGameStarted)
		{
			float _BonusTimeForShowIcon = CheckBonusGameIcon();
			StartCoroutine(DelayAction(_BonusTimeForShowIcon, () =>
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
	/// On a loss the win is zeroed and only the close button remains. On a dead heat the win is
	/// unchanged, and take is re-enabled with the waiting effect restarted. On a win the amount
	/// doubles (for example, 40 becomes 80) and is saved and reported to the tournament.
	/// </summary>
	public void OnRiskGameFinished(ERiskResult _Result)
	{
		RiskButton.interactable = true;
		if(_Result == ERiskResult.RR_Lost)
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
			m_WinSum = m_WinSum * 2;
			WinText.text = m_WinSum.ToString();
			SetTournamentsWin(m_WinSum);
			SavePlayerStates();
			m_Audio.PlayOneShot(RiskWon);			
		}
	}

	/// <summary>
	/// After the risk panel closes, it re-checks affordability and the tournament end condition,
	/// which may end the game.
	/// </summary>
	public void OnRiskGameHided()
	{
		CheckCredits();
		CheckTournamentsGame();
	}

	/// <summary>
	/// Each exit plays the close sound and waits ExitTimeout so the sound can be heard. It then
	/// shuts down ads, if any, and loads the target scene.
	/// </summary>
	public override void ExitToLobby()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout, () =>
		{
			if(m_AdsSystem != null)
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
			if(m_AdsSystem != null)
			{
				m_AdsSystem.Shutdown();
			}
			// Records the scene to return to before opening FreeCredits.
			UserManager.Instance.SetPreviorsScene("Slot1");
			SceneManager.LoadScene("FreeCredits");
		}));
	}

	public override void ExitToTournaments()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout, () =>
		{
			if(m_AdsSystem != null)
			{
				m_AdsSystem.Shutdown();
			}
			SceneManager.LoadScene("TournamentsMenu");
		}));
	}

	/// <summary>
	/// The increment and decrement handlers only pass a new value on. The setters reject
	/// out-of-range values and debounced clicks.
	/// </summary>
	public void IncActivePayLines()
	{
		SetActivePayLinesCount(m_ActivePayLinesCount + 1);
	}

	public void DecActivePayLines()
	{
		SetActivePayLinesCount(m_ActivePayLinesCount - 1);
	}

	public void IncActiveLinesLevel()
	{
		SetActiveLinesLevel(LinesLevel + 1);
	}

	public void DecActiveLinesLevel()
	{
		SetActiveLinesLevel(LinesLevel - 1);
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
	/// Debug shortcut that grants 5 bonus spins and opens the bonus panel, as a scatter win would.
	/// The panel receives the bonus flag before it is set true, so in the base game it opens as a
	/// new bonus.
	/// </summary>
	public void OnCheatBonusButtonClick()
	{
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

	public void OnInfoButtonClick()
	{
		if(!IsButtonClickEnabled())
		{
			return;
		}

		// Stops the win cycle and clears its highlights before the info menu covers the reels.
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		
		m_MenuInfo.ShowInfoMenu();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot(InfoClose);
	}

	/// <summary>
	/// Turns on auto mode, in which the scoring branches take the win and start the next spin after
	/// AutoSpinTimeout instead of waiting for the player.
	/// </summary>
	public void OnAutoButtonClick()
	{

		if(!IsButtonClickEnabled())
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

	public void OnStopAutoButtonClick()
	{

		if(!IsButtonClickEnabled())
		{
			return;
		}

		m_IsAutoSpin = false;
		// If wins are still being shown, the take, risk and spin controls come back so the player
		// can act on the current win. Otherwise the auto button returns.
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
		if(!IsButtonClickEnabled())
		{
			return;
		}

		// An open risk game is closed first, so its panel and buttons are reset before the win is
		// credited.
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

	public void OnRiskButtonClick()
	{
		// Stops the waiting effect and the win cycle before the risk panel appears. RiskButton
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

	/// <summary>
	/// Adds the pending win to credits. The sound, text, tournament score and save run only when
	/// something was won. The checks that follow may lower the bet or end the game.
	/// </summary>
	private void TakeWin()
	{
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_Credits = m_Credits + m_WinSum;
		if(m_WinSum > 0 && m_Credits > 0)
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
	/// Tournaments never run out of credits here. Otherwise the affordable sum is credits plus the
	/// pending win, and the bet index drops first, then the lines level. For example, with a sum of
	/// 50 and a bet of 10 at index 0, level 5 costs 250, level 4 costs 150 and level 3 costs 70, so
	/// play continues at level 2 with 9 lines costing 30.
	/// </summary>
	private bool CheckCredits()
	{
		if(m_IsTournamentActive)
		{
			return true;
		}
		bool _CanPlay = false;
		int _Sum = m_Credits + m_WinSum;
		while(m_BetLineIndex > 0 && GetBet() * GetLinesLevelCoefValue() > _Sum)
		{
			m_BetLineIndex--;
		}
		while(LinesLevel > 1 && GetBet() * GetLinesLevelCoefValue() > _Sum)
		{
			LinesLevel--;
			m_ActivePayLinesCount = (int)Mathf.Pow(3, LinesLevel);
			ShowDisableCells();
		}
		_CanPlay = _Sum >= GetBet() * GetLinesLevelCoefValue();
		UpdateBetLineControls();
		if(_CanPlay == false)
		{
			GameOver();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Disables every control. A base game shows the game-over menu, and a tournament ends and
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
		DecLinesLevelButton.interactable = false;
		IncLinesLevelButton.interactable = false;
		TakeButton.interactable = false;
		SpinButton.interactable = false;
		StopSpinButton.interactable = false;

		m_ButtonsAudio.PlayOneShot(InfoClose);
		if(m_IsTournamentActive == false)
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
	/// Accepts counts from 1 to m_PayLines.Length. The previous lines are hidden before the new
	/// prefix of lines is shown, and each line is told whether the info menu is open.
	/// </summary>
	private void SetActivePayLinesCount(int _Count)
	{		
		if(!IsButtonClickEnabled())
		{
			return;
		}
		if(_Count < 1 || _Count > m_PayLines.Length)
		{
			return;
		}
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		for(int i = 0; i < m_ActivePayLinesCount; i++)
		{
			m_PayLines[i].HideLine();
		}
		m_ActivePayLinesCount = (int)_Count;
		for(int i = 0; i < m_ActivePayLinesCount; i++)
		{
			m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);
		}

		UpdateBetLineControls();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot(Lines);
		SavePlayerStates();
	}

	/// <summary>
	/// Level n selects the first 3^n lines (3, 9, 27, 81 or 243) and redraws the disabled-cell
	/// overlays and the win-ways sprites.
	/// </summary>
	private void SetActiveLinesLevel(int _Count)
	{		
		if(!IsButtonClickEnabled())
		{
			return;
		}
		if(_Count < 1 || _Count > 5)
		{
			return;
		}
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		LinesLevel = _Count;
		if(LinesLevel == 1)
		{
			m_ActivePayLinesCount = 3;
		}
		else if(LinesLevel == 2)
		{
			m_ActivePayLinesCount = 9;
		}
		else if(LinesLevel == 3)
		{
			m_ActivePayLinesCount = 27;
		}
		else if(LinesLevel == 4)
		{
			m_ActivePayLinesCount = 81;
		}
		else
		{
			m_ActivePayLinesCount = 243;
		}		

		UpdateBetLineControls();
		ShowDisableCells();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot(Lines);
	}

	private void SetBetLineIndex(int _Index)
	{		
		if(!IsButtonClickEnabled())
		{
			return;
		}
		// Indices outside BetLineConfig are ignored, so the increment and decrement handlers stop
		// at either end.
		if (_Index < 0 || _Index >= BetLineConfig.Length)
		{
			return;
		}
		m_BetLineIndex = (int)_Index;
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		UpdateBetLineControls();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot(Bet);
		SavePlayerStates();
	}

	/// <summary>
	/// Refreshes the stake, line and bet labels, where the stake is the bet times the lines-level
	/// coefficient.
	/// </summary>
	private void UpdateBetLineControls()
	{
		BetText.text = (GetBet()*GetLinesLevelCoefValue()).ToString();
		LinesText.text = m_ActivePayLinesCount.ToString();
		LinesLevelText.text = GetLinesLevelCoefValue().ToString();
		BetLineText.text = GetBet().ToString();

		bool _IsFreeLines = true;
		bool _IsFreeIndex = m_BetLineIndex < (BetLineConfig.Length - 1);

		// Bet and line adjusters work only when the machine is idle: no auto spin, bonus, win
		// display, risk game, moving reels or pending win.
		bool _IsControlPanelActive = (m_IsAutoSpin == false && m_IsBonusGameActive == false && m_IsWonEffectEnabled == false && m_IsRiskGameActive == false && m_SpinedSymbolsCount <= 0 && m_WinSum == 0);
		IncLinesButton.interactable = _IsControlPanelActive && _IsFreeLines;
		IncBetLineButton.interactable = _IsControlPanelActive && _IsFreeIndex;
		DecLinesButton.interactable = _IsControlPanelActive && m_ActivePayLinesCount > 1;
		DecBetLineButton.interactable = _IsControlPanelActive && m_BetLineIndex > 0;
		DecLinesLevelButton.interactable = _IsControlPanelActive && LinesLevel > 1;
		IncLinesLevelButton.interactable = _IsControlPanelActive && LinesLevel < 5;

		// Lines beyond the active count are hidden each time, so lowering the level removes their
		// drawings.
		for(int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
		{
			m_PayLines[i].HideLine();
		}
	}

	/// <summary>
	/// Tournament mode hides the base-game panel, its labels and adjusters, and every pay line.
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
		DecLinesLevelButton.gameObject.SetActive(_IsVisible);
		IncLinesLevelButton.gameObject.SetActive(_IsVisible);
		if(!_IsVisible)
		{
			for(int i = 0; i < m_PayLines.Length; i++)
			{
				m_PayLines[i].HideLine();
			}
		}
	}

	/// <summary>
	/// The pay table is refreshed only while the info menu is active.
	/// </summary>
	private void TryUpdateMenuInfo()
	{	
		if(!m_MenuInfo.isActiveAndEnabled)
		{
			return;
		}
		m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), GetLinesLevelCoefValue());
	}

	/// <summary>
	/// Centres the grid on the origin. The halves use integer division, so with an odd count the
	/// middle reel or row lands at 0.
	/// </summary>
	public override Vector2 CoordToPos(Vector2 _Coord)
	{
		Vector2 _Pos = new Vector2((_Coord.x - CSlotMachineBase.ReelsCount / 2) * CellSize.x, (_Coord.y - CSlotMachineBase.SymbolsCount / 2) * CellSize.y);
		return _Pos;
	}

	/// <summary>
	/// Spreads successive labels on the same row around the row centre. The counter values 0, 1, 2,
	/// 3, 4 give factors 0, -1, 1, -2, 2 times CellSize.y / LabelOnSymbol, because the integer
	/// halving happens before the multiplication.
	/// </summary>
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		float _Offset = CellSize.y / LabelOnSymbol;
		int _FactorY = m_LeftLabelPositionYOffsets[_SymbolIndex];
		m_LeftLabelPositionYOffsets[_SymbolIndex] = m_LeftLabelPositionYOffsets[_SymbolIndex] + 1;
		if(_FactorY % 2 != 0)
		{
			_FactorY = -_FactorY - 1;
		}
		return _FactorY / 2 * _Offset;
	}

	/// <summary>
	/// Uses the same sequence as the left side, with separate counters.
	/// </summary>
	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		float _Offset = CellSize.y / LabelOnSymbol;
		int _FactorY = m_RightLabelPositionYOffsets[_SymbolIndex];
		m_RightLabelPositionYOffsets[_SymbolIndex] = m_RightLabelPositionYOffsets[_SymbolIndex] + 1;
		if(_FactorY % 2 != 0)
		{
			_FactorY = _FactorY * -1 - 1;
		}
		return _FactorY / 2 * _Offset;
	}

	/// <summary>
	/// Scores the grid after all reels have stopped: first each active line, then scatters
	/// anywhere, then the next step is chosen. Bonus spins pay triple. m_WinSum is added to rather
	/// than reset, so free-spin wins pile up until TakeWin.
	/// </summary>
	private void CheckPayLines()
	{
		int _ScoreMultiplayer = IsBonusGameActive() ? 3 : 1;
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();
		for (int i = 0; i < m_ActivePayLinesCount; i++)
		{
			List<int> _OutLineCells = new List<int>();
			List<CSymbolSimba> _Symbols = new List<CSymbolSimba>();
			List<int> _LineWildCells = new List<int>();
			List<CSymbolSimba> _LineWildSymbols = new List<CSymbolSimba>();

			Vector2[] _LineCells = PayLinesConfig.GetLineCells(i);
			int _CurrentIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : _LineCells.Length - 1;//какая каждый раз будет начинаться первой ячейка
			bool _IsPriorytyIndex = false;
			CSymbolSimba _LastSymbol = m_Symbols[(int)_LineCells[_CurrentIndex].x, (int)_LineCells[_CurrentIndex].y];
			ESymbolTypeSimba _SymbolType = _LastSymbol.GetSymbolType();
			// A wild first cell leaves the type open (ST_INVALID), so the first non-wild cell
			// fixes it. _LastSymbol ends up as the last non-wild symbol, or as the first wild if
			// the whole run is wild.
			ESymbolTypeSimba _CheckingSymbolType = (_SymbolType == ESymbolTypeSimba.ST_WILD) ? ESymbolTypeSimba.ST_INVALID : _SymbolType;
			_OutLineCells.Add(_CurrentIndex);
			_Symbols.Add(_LastSymbol);
			if(_SymbolType == ESymbolTypeSimba.ST_WILD)
			{
				_LineWildCells.Add(_CurrentIndex);
				_LineWildSymbols.Add(_LastSymbol);
				_IsPriorytyIndex = true;
			}
			for (int j = 1; j < _LineCells.Length; j++)
			{				
				int _CurrentIndexAdd = (CheckType == ECheckPayLinesType.LeftToRight) ? j : _CurrentIndex - j;
				CSymbolSimba _CurrentSymbol = m_Symbols[(int)_LineCells[_CurrentIndexAdd].x, (int)_LineCells[_CurrentIndexAdd].y];
				ESymbolTypeSimba _CurrentSymbolType = _CurrentSymbol.GetSymbolType();
				// The run ends at any scatter, or at a symbol that is neither the fixed type nor
				// wild. For example, W, A, W, B stops at B and scores three cells of A.
				if(_CurrentSymbolType == ESymbolTypeSimba.ST_SCATTER || _CheckingSymbolType == ESymbolTypeSimba.ST_SCATTER)
				{
					break;
				}
				else if(_CheckingSymbolType != ESymbolTypeSimba.ST_INVALID && _CheckingSymbolType != _CurrentSymbolType && _CurrentSymbolType != ESymbolTypeSimba.ST_WILD)
				{
					break;
				}
				if(_CurrentSymbolType != ESymbolTypeSimba.ST_WILD)
				{
					_CheckingSymbolType = _CurrentSymbolType;
					_LastSymbol = _CurrentSymbol;
				}
				else
				{
					_IsPriorytyIndex = true;
				}
				_OutLineCells.Add(_CurrentIndexAdd);
				_Symbols.Add(_CurrentSymbol);
				// Leading wilds are collected only while every cell so far was wild. At step j the
				// list holds j entries only if cells 0 to j-1 were all wild.
				if(_CurrentSymbolType == ESymbolTypeSimba.ST_WILD && _LineWildCells.Count == j)
				{
					_LineWildCells.Add(_CurrentIndexAdd);
					_LineWildSymbols.Add(_CurrentSymbol);
				}
			}
			int _OutLineCount = _OutLineCells.Count;
			// A line is skipped when the run is shorter than the paying symbol's minimum and the
			// leading wilds are fewer than the wild's own minimum, or fewer than the reel count
			// when there are no wilds.
			int _MinCellCount = _LastSymbol.GetMinSize();
			int _LineWildCount = _LineWildCells.Count;
			int _ReelCount = GetReelsCount();
			if(_LineWildCount != 0)
			{
				_ReelCount = _LineWildSymbols[0].GetMinSize();
			}
			if(_OutLineCount < _MinCellCount && _LineWildCount < _ReelCount)
			{
				continue;
			}

			int _MultedPriority = (_IsPriorytyIndex == true) ? 1 : 1;
			// Line pay is the symbol's cost for the run length, times the per-line bet, times the
			// bonus multiplier. The lines-level coefficient applies only to scatter pay.
			int _ScoreValue = _LastSymbol.GetCost(_OutLineCount) * GetBet() * _MultedPriority * _ScoreMultiplayer;
			int _LineWildScoreValue = 0;
			if(_LineWildCount != 0)
			{
				_LineWildScoreValue = _LineWildSymbols[0].GetCost(_LineWildCount) * GetBet() * _ScoreMultiplayer;
			}

			float _ShowTime = WonEffectTime;
			EWonType _WonType = EWonType.WT_BASE;
			if(_CheckingSymbolType == ESymbolTypeSimba.ST_INVALID) _CheckingSymbolType = ESymbolTypeSimba.ST_WILD;
			// The clip lists are indexed by the symbol type value, and an all-wild run uses the
			// wild's entry. Runs of 3 to 4 cells get the middle clip, and runs of 5 or more get
			// the long clip and the extra effect.
			AudioClip _WonClip = IconsWonShort[(int)_CheckingSymbolType];
			if(_OutLineCount > ShortWonEffectIconCount && _OutLineCount < ExtraWonEffectIconCount)
			{
				_ShowTime = WonEffectTime;
				_WonType = EWonType.WT_BASE;
				_WonClip = IconsWonMiddle[(int)_CheckingSymbolType];
			}
			else if(_OutLineCount >= ExtraWonEffectIconCount)
			{
				_ShowTime = ExtraWonEffectTime;
				_WonType = EWonType.WT_EXTRA;
				_WonClip = IconsWonLong[(int)_CheckingSymbolType];
			}

			// Passes the first cell's type, so runs that start with a wild are compared only with
			// other wild-started runs when removing duplicates.
			AddToWonLinesWithCheckDublicate(_ScoreValue, m_PayLines[i], _OutLineCells, _Symbols, _ShowTime, _WonType, m_Audio, _WonClip, _SymbolType);
		}
		// Greys the whole grid only when no line won, so a winning spin keeps its normal colours.
		SetGreyscaleIconMode();
		foreach (CWonLineSimba _WonLine in m_WonLines)
		{
			m_WinSum = m_WinSum + _WonLine.m_ScoreValue;
			foreach(CSymbolSimba _Symbol in _WonLine.m_Symbols)
			{
				_Symbol.ShowWonEffect(_WonLine.m_WonType);
			}
		}

        //SCATTER
        List<Vector2> _ScatterCells = new List<Vector2>();
        // Scatters pay anywhere on the grid. The grid is scanned reel by reel, and each scatter
        // gets the next index on a synthetic line through all of them.
        List<int> _ScatterLineCells = new List<int>();
        List<CSymbolSimba> _ScatterSymbols = new List<CSymbolSimba>();
        int _ScatterCount = 0;
        for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
        {
            for (int j = 0; j < CSlotMachineBase.SymbolsCount; j++)
            {
                CSymbolSimba _CurrentSymbol = m_Symbols[i, j];
                ESymbolTypeSimba _CurrentSymbolType = _CurrentSymbol.GetSymbolType();
                if(_CurrentSymbolType != ESymbolTypeSimba.ST_SCATTER)
                {
                    continue;
                }
                _ScatterCells.Add(new Vector2(i, j));
                _ScatterSymbols.Add(_CurrentSymbol);
                _ScatterLineCells.Add(_ScatterCount++);
            }
        }
        // Scatter pay is the total stake (bet times the lines-level coefficient) times the bonus
        // multiplier. Three or more scatters become a WT_SCATTER line that later opens the bonus,
        // and take and risk stay disabled until then.
        if(_ScatterSymbols.Count > 0 && _ScatterSymbols[0].GetMinSize() <= _ScatterCount)
        {
            SetGreyscaleIconMode();
            CPayLine _ScatterPayLine = CreateScatterLine(_ScatterCells);
            int _ScatterScoreValue = _ScatterSymbols[0].GetCost(_ScatterCount) * GetBet() * GetLinesLevelCoefValue() * _ScoreMultiplayer;
            AudioClip _ScatterWonClip = (_ScatterCount >= 3) ? IconsWonScatterLong : IconsWonScatter;
            if(_ScatterCount >= 3)
            {
                m_WonLines.Add(new CWonLineSimba(_ScatterScoreValue, _ScatterPayLine, _ScatterLineCells, _ScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, _ScatterWonClip, ESymbolTypeSimba.ST_SCATTER));
                TakeButton.interactable = false;
                RiskButton.interactable = false;
            }
            else
            {
                m_WonLines.Add(new CWonLineSimba(_ScatterScoreValue, _ScatterPayLine, _ScatterLineCells, _ScatterSymbols, ScatterEffectTime, EWonType.WT_BASE, m_Audio, _ScatterWonClip, ESymbolTypeSimba.ST_SCATTER));
                foreach (CSymbolSimba _Symbol in _ScatterSymbols)
                {
                    _Symbol.ShowWonEffect(EWonType.WT_BASE);
                }
            }
            m_WinSum = m_WinSum + _ScatterScoreValue;//тут обязательно именно ПЛЮС
        }

		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);

		SavePlayerStates();

		// In the base game, evaluation stops here when not even the lowest stake is affordable;
		// CheckCredits has already called GameOver.
		if(m_IsTournamentActive == false && CheckCredits() == false)
		{
			return;
		}
		if(m_IsBonusGameActive)
		{
			m_BonusGame.SetWinText(m_WinSum);
		}

		// With no wins, a tournament that cannot continue also stops here.
		if(m_WonLines.Count == 0 && CheckTournamentsGame() == false)
		{
			return;
		}

		if(m_IsAutoSpin == false)
		{
			SpinButton.interactable = true;
			AutoButton.gameObject.SetActive(false);
		}
		// Chooses the next step: show the wins, continue the bonus, or in auto mode credit the win
		// and spin again after AutoSpinTimeout. A manual base game with no win simply waits for
		// the spin button.
		if (m_WonLines.Count > 0)
		{
			if(m_IsAutoSpin == false)
			{
				TakeButton.gameObject.SetActive(true);
				RiskButton.gameObject.SetActive(true);
			}			
			m_IsWonEffectShowFirstTime = true;
			ShowAllWonEffects();
		}
		else if(m_IsBonusGameActive)
		{
			float _BonusTimeForShowIcon = CheckBonusGameIcon();
			StartCoroutine(DelayAction(_BonusTimeForShowIcon, () =>
			{
				OnBonusEffectFinished();
			}));
		}
		else if(m_IsAutoSpin)
		{
			TakeWin();
			StartCoroutine(DelayAction(AutoSpinTimeout, () =>
			{
				StartSpin();
			}));
		}
	}

	/// <summary>
	/// Merges runs that trace the same rows. For lines with the same first-cell type, rows are
	/// compared cell by cell over the shorter run, and IsEqualsCells becomes true when any row
	/// differs. A run at least as long as a matching one replaces it in place, and a shorter
	/// matching run is dropped. For example, rows 1,1,1 followed by 1,1,1,0 keep only the four-cell
	/// run.
	/// </summary>
	private void AddToWonLinesWithCheckDublicate(int _ScoreValue, CPayLine _PayLine, List<int> _OutLineCells, List<CSymbolSimba> _Symbols, float _ShowTime, EWonType _WonType, AudioSource _Audio, AudioClip _WonClip, ESymbolTypeSimba CheckingSymbolType)
	{
		CWonLineSimba DublicateLine = null;
		bool CanDublicateRewrite = false;
		foreach (CWonLineSimba _WonLine in m_WonLines)
		{
			if(_WonLine.m_CheckingSymbolType == CheckingSymbolType)
			{
				if(_OutLineCells.Count >= _WonLine.m_OutLineCells.Count)
				{
					bool IsEqualsCells = false;
					for(int i = 0; i < _WonLine.m_OutLineCells.Count; i++)
					{
						if((int)_PayLine.Cells[_OutLineCells[i]].y != (int)_WonLine.m_PayLine.Cells[_WonLine.m_OutLineCells[i]].y)
						{
							IsEqualsCells = true;
						}				
					}
					if(!IsEqualsCells)
					{
						DublicateLine = _WonLine;
						CanDublicateRewrite = true;
						break;
					}
				}

				if(_OutLineCells.Count < _WonLine.m_OutLineCells.Count)
				{
					bool IsEqualsCells = false;
					for(int i = 0; i < _OutLineCells.Count; i++)
					{
						if((int)_PayLine.Cells[_OutLineCells[i]].y != (int)_WonLine.m_PayLine.Cells[_WonLine.m_OutLineCells[i]].y)
						{
							IsEqualsCells = true;
						}				
					}
					if(!IsEqualsCells)
					{
						DublicateLine = _WonLine;
						CanDublicateRewrite = false;
					}
				}
			}
		}

		if (DublicateLine == null)
		{			
			m_WonLines.Add(new CWonLineSimba(_ScoreValue, _PayLine, _OutLineCells, _Symbols, _ShowTime, _WonType, _Audio, _WonClip, CheckingSymbolType));
		}
		else if(CanDublicateRewrite)
		{
			DublicateLine.InitWonLineSimba(_ScoreValue, _PayLine, _OutLineCells, _Symbols, _ShowTime, _WonType, _Audio, _WonClip, CheckingSymbolType);
		}
		
	}

	/// <summary>
	/// Greys every filled cell only while m_WonLines is empty. It is called both after the line
	/// pass and before the scatter line is added.
	/// </summary>
	private void SetGreyscaleIconMode()
	{
		if(m_CheatEffectType == EEffectType.ET_Grayscale && m_WonLines.Count == 0)
		{
			CSymbolSimba SymbolSimba;
			CSymbolSimba[,] Mass = m_Symbols;
			int RCount = Mass.GetLength(0);
			int CCount = Mass.GetLength(1);
			for (int i = 0; i < RCount; i++)
			{
				for (int j = 0; j < CCount; j++)
				{
					SymbolSimba = Mass[i, j];
					if (SymbolSimba != null)
					{
						SymbolSimba.SetGrayScaleMode();
					}
				}
			}
		}
	}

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
	/// Clears all win visuals: stops sounds, resets line outlines and labels, and restores each
	/// filled symbol's colour and effect.
	/// </summary>
	private void HideAllWonEffects()
	{
		if(m_Audio.isPlaying)
		{
			m_Audio.Stop();
		}

		foreach(CPayLine _PayLine in m_PayLines)
		{
			_PayLine.HideOutLines();
			_PayLine.SetLabelBaseColor();
		}

		CSymbolSimba SymbolSimba;
		CSymbolSimba[,] Mass = m_Symbols;
		int RCount = Mass.GetLength(0);
		int CCount = Mass.GetLength(1);
		for (int i = 0; i < RCount; i++)
		{
			for (int j = 0; j < CCount; j++)
			{
				SymbolSimba = Mass[i, j];
				if (SymbolSimba != null)
				{
					SymbolSimba.SetBaseColor();
					SymbolSimba.HideWonEffect();
				}
			}
		}

		if(m_WonLines != null)
		{
			foreach (CWonLineSimba _WonLine in m_WonLines)
			{
				_WonLine.HideWonEffect(false);
			}
		}
	}

	/// <summary>
	/// Darkens the grid, then highlights m_WonLines[m_WonLinesIndex]. The first pass uses the
	/// line's own show time as the timeout, and later passes use WonEffectShowSecondTime. A scatter
	/// line first clears every symbol's won effect.
	/// </summary>
	private void ShowWonEffect()
	{
		SetDarkColor();

		CWonLineSimba _WonLine = m_WonLines[m_WonLinesIndex];
		m_EffectTimeout = (m_IsWonEffectShowFirstTime == true) ? _WonLine.GetShowTime() : WonEffectShowSecondTime;
		if(_WonLine.IsScatter())
		{
	        CSymbolSimba SymbolSimba;
	        CSymbolSimba[,] Mass = m_Symbols;
	        int RCount = Mass.GetLength(0);
	        int CCount = Mass.GetLength(1);
	        for (int i = 0; i < RCount; i++)
	        {
	            for (int j = 0; j < CCount; j++)
	            {
	                SymbolSimba = Mass[i, j];
	                SymbolSimba.HideWonEffect();
	            }
	        }
	    }
		_WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}


	/// <summary>
	/// Update calls this when the current line's time is up. It moves to the next line, or after
	/// the last line decides what follows. The scatter line is always appended after the pay lines,
	/// so _IsScatter describes the final entry of the list.
	/// </summary>
	private void HideWonEffect()
	{
		m_WonEffectTime = 0f;
		bool _IsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
		m_WonLines[m_WonLinesIndex].HideWonEffect(false);
		m_WonLinesIndex++;
		if(m_WonLinesIndex < m_WonLines.Count)
		{
			ShowWonEffect();
			return;
		}

		m_IsWonEffectEnabled = false;
		bool _WasIsWonEffectShowFirstTime = m_IsWonEffectShowFirstTime;
		m_IsWonEffectShowFirstTime = false;
		m_WonLinesIndex = 0;
		foreach(CPayLine _PayLine in m_PayLines)
		{
			_PayLine.HideOutLines();
			_PayLine.SetLabelBaseColor();
		}
		if(m_IsBonusGameActive)
		{
			m_BonusBackAudio.Play();
		}
		// A new bonus gets BonusSpinCount spins, and a retrigger adds to those left; for example,
		// 3 left plus 10 gives 13. The panel receives the bonus flag before it is set true.
		if(_IsScatter)
		{
			SetDarkColor();

			if(m_IsBonusGameActive == false)
			{
				m_BonusSpinCount = BonusSpinCount;
			}
			else
			{
				m_BonusSpinCount = m_BonusSpinCount + BonusSpinCount;
			}
			m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
			if(m_IsTournamentActive && m_IsBonusGameActive == false)
			{
				m_TournamentGame.SetUIVisible(false, true);
			}
			m_IsBonusGameActive = true;
			SavePlayerStates();
		}
		else if(m_IsBonusGameActive)
		{
			float _BonusTimeForShowIcon = CheckBonusGameIcon();
			StartCoroutine(DelayAction(_BonusTimeForShowIcon, () =>
			{
				OnBonusEffectFinished();
			}));
		}
		else if(m_IsAutoSpin)
		{
			TakeWin();
			if(CheckTournamentsGame() == false)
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
			// Manual play keeps cycling the wins until the player acts. The take/risk waiting
			// effect starts only after the first full pass.
			ShowAllWonEffects();
			if(_WasIsWonEffectShowFirstTime)
			{
				PlayWaitingTakeWon();
			}
		}
	}	

	/// <summary>
	/// Darkens every grid cell without a null check, so it relies on the grid being filled, which
	/// holds once a spin has been scored.
	/// </summary>
	private void SetDarkColor()
	{
		if(m_CheatEffectType == EEffectType.ET_Grayscale)
		{
			CSymbolSimba SymbolSimba;
			CSymbolSimba[,] Mass = m_Symbols;
			int RCount = Mass.GetLength(0);
			int CCount = Mass.GetLength(1);
			for (int i = 0; i < RCount; i++)
			{
				for (int j = 0; j < CCount; j++)
				{
					SymbolSimba = Mass[i, j];
					SymbolSimba.SetDarkColor();
				}
			}
		}

		foreach(CPayLine _PayLine in m_PayLines)
		{
			_PayLine.SetLabelDarkColor();
		}
	}

	/// <summary>
	/// Shows the end-of-bonus panel, clears the remaining spins and offers take and risk for the
	/// accumulated win.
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
	/// Waits the given time, then runs the callback. A zero delay still defers the callback to a
	/// later frame.
	/// </summary>
	private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

	/// <summary>
	/// Saves state and returns a zero delay, so callers continue on the next coroutine step.
	/// </summary>
	private float CheckBonusGameIcon()
	{
		SavePlayerStates();

		return 0f;
	}

	/// <summary>
	/// Either ends the bonus when no free spins are left or starts the next free spin.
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
	/// Enables take and risk and restarts the waiting loop, stopping any previous loop so that two
	/// loops never run together.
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
	/// Schedules four sprite swaps at quarters of PlayWaitingEffectTime (0, 0.5, 1.0 and 1.5
	/// seconds for 2 seconds), alternating between take and risk highlighted. It plays the clip and
	/// reschedules itself, and the loop ends once m_IsWaitingEnabled is cleared.
	/// </summary>
	private void PlayWaitingEffect()
	{
		if(!m_IsWaitingEnabled)
		{
			return;
		}
		float _DelayTime = 0f;
		int _CheckAddCount = 4;
		for(int i = 0; i < _CheckAddCount; i++)
		{
			_DelayTime = PlayWaitingEffectTime / _CheckAddCount * i;
			bool _IsTakeEnabled = i % 2 == 0;
			StartCoroutine(DelayAction(_DelayTime, () =>
			{
				SetTakeRiskButtonSprite(_IsTakeEnabled, !_IsTakeEnabled);
			}));
		}
		m_Audio.PlayOneShot(WaitingTakeWon);
		m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () =>
		{
			PlayWaitingEffect();
		}));
	}

	private void StopWaitingEfect()
	{
		// Both sprites are restored before the flag is cleared, because SetTakeRiskButtonSprite
		// ignores calls once waiting is off. Swaps still pending then do nothing.
		SetTakeRiskButtonSprite(true, true);
		m_IsWaitingEnabled = false;
	}

	private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
	{
		if(!m_IsWaitingEnabled)
		{
			return;
		}
		TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
		RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
	}

	/// <summary>
	/// The base game writes the bonus state to ObscuredPrefs and everything else through
	/// UserManager. A tournament stores the win and bonus state in its own record instead, leaving
	/// the base-game save untouched.
	/// </summary>
	public override void SavePlayerStates()
	{
		if(m_IsTournamentActive == false)
		{
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool("IsBonusGameActive", m_IsBonusGameActive);
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("BonusIconType", m_BonusIconType);
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("BonusSpinCount", m_BonusSpinCount);
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();

			UserManager.Instance.SetLinesCount(m_ActivePayLinesCount);
			UserManager.Instance.SetBetIndex(m_BetLineIndex);
			UserManager.Instance.SetWinSum(m_WinSum);
			UserManager.Instance.SaveUserStates((int)m_Credits);	
		}
		else
		{
			m_TournamentGame.SavePlayerStates((int)m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
		}
	}

	/// <summary>
	/// The tournament flag is read first and selects the source. The line count always resets to
	/// 243 and the bet index to 0; only credits, the pending win and bonus progress persist. A
	/// tournament starts from DefaultCredits with its own bet, win, bonus state and progress.
	/// </summary>
	private void LoadPlayerStates()
	{
		m_IsTournamentActive = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool("IsTournamentActive");
		if(m_IsTournamentActive == false)
		{
			m_Credits = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("Credits") ? CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("Credits") : DefaultCredits;
			m_ActivePayLinesCount = 243;
			m_BetLineIndex = 0;
			m_WinSum = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("WinSum") ? CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("WinSum") : 0;
			m_IsBonusGameActive = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("IsBonusGameActive") ? CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool("IsBonusGameActive") : false;
			m_BonusIconType = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("BonusIconType") ? CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("BonusIconType") : -1;
			m_BonusSpinCount = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("BonusSpinCount") ? CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("BonusSpinCount") : 0;
		}
		else
		{
			CCurrentTournamentData _CurrentTournament = UserManager.Instance.GetCurrentTournament();
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = 243;
			m_BetLineIndex = 0;
			m_TournamentBet = _CurrentTournament.m_Bet;
			m_WinSum = _CurrentTournament.m_WinSum;
			m_IsBonusGameActive = _CurrentTournament.m_IsBonusGameActive;
			m_BonusIconType = _CurrentTournament.m_BonusIconType;
			m_BonusSpinCount = _CurrentTournament.m_BonusSpinCount;
			m_TournamentGame.LoadPlayerStates(_CurrentTournament.m_ID, _CurrentTournament.m_Score, _CurrentTournament.m_SpinCount, _CurrentTournament.m_TimeLeft);
		}		
	}

	/// <summary>
	/// Shows a video only once per finished bonus. The flag is set when the bonus finishes and
	/// cleared by the next base spin or by this call.
	/// </summary>
	private void TryShowVideoAds()
	{
		if(!m_WasBonusGamePlaing)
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
	/// Refuses clicks within ButtonDisabledTime of the last accepted one, and restarts the timer on
	/// success, so every accepted call opens a new window.
	/// </summary>
	private bool IsButtonClickEnabled()
	{
		if(m_ButtonDisabledTimeout < ButtonDisabledTime)
		{
			return false;
		}
		m_ButtonDisabledTimeout = 0f;
		return true;
	}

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

	/// <summary>
	/// Ends the game only for a tournament outside a bonus that reports it cannot continue. Auto
	/// mode is turned off first so no further spin is scheduled.
	/// </summary>
	private bool CheckTournamentsGame()
	{
		if(m_IsTournamentActive && m_IsBonusGameActive == false && m_TournamentGame.CanContinueGame() == false)
		{
			m_IsAutoSpin = false;
			GameOver();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Defers the end check while wins are still being shown, reels are moving or a bonus is
	/// running.
	/// </summary>
	public override void OnTournamentTimeFinushed()
	{
		if(m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
		{
			return;
		}
		CheckTournamentsGame();
	}

	/// <summary>
	/// Rebuilds the overlays: level L covers rows 0 and 2 on reels L to 4. For example, level 3
	/// creates 4 overlays on reels 3 and 4, and level 5 creates none. Both sets of win-ways sprites
	/// show the image for 3^L ways.
	/// </summary>
	private void ShowDisableCells()
	{
		foreach (GameObject DisableCell in DisableCellList)
		{
			Destroy(DisableCell);
		}
		DisableCellList.Clear();

		if(LinesLevel <= 1) CreateDisableCell(1,0);
		if(LinesLevel <= 1) CreateDisableCell(1,2);

		if(LinesLevel <= 2) CreateDisableCell(2,0);
		if(LinesLevel <= 2) CreateDisableCell(2,2);

		if(LinesLevel <= 3) CreateDisableCell(3,0);
		if(LinesLevel <= 3) CreateDisableCell(3,2);

		if(LinesLevel <= 4) CreateDisableCell(4,0);
		if(LinesLevel <= 4) CreateDisableCell(4,2);

		if(LinesLevel == 5)
		{
			WinWaysSprite.SetActive(false);
			WinWaysSpriteMax.SetActive(true);
		}
		else
		{
			WinWaysSprite.SetActive(true);
			WinWaysSpriteMax.SetActive(false);
		}

		WinWays3Sprite.SetActive(LinesLevel == 1);
		WinWays9Sprite.SetActive(LinesLevel == 2);
		WinWays27Sprite.SetActive(LinesLevel == 3);
		WinWays81Sprite.SetActive(LinesLevel == 4);
		WinWays243Sprite.SetActive(LinesLevel == 5);


		if(LinesLevel == 5)
		{
			WinWaysSprite_2.SetActive(false);
			WinWaysSpriteMax_2.SetActive(true);
		}
		else
		{
			WinWaysSprite_2.SetActive(true);
			WinWaysSpriteMax_2.SetActive(false);
		}

		WinWays3Sprite_2.SetActive(LinesLevel == 1);
		WinWays9Sprite_2.SetActive(LinesLevel == 2);
		WinWays27Sprite_2.SetActive(LinesLevel == 3);
		WinWays81Sprite_2.SetActive(LinesLevel == 4);
		WinWays243Sprite_2.SetActive(LinesLevel == 5);
	}

	/// <summary>
	/// The hard-coded positions match CellSize, with reel 2 and row 1 at the centre. No caller asks
	/// for reel 0. The Instance field only carries the new object between these statements.
	/// </summary>
	private void CreateDisableCell(int ReelIndex, int SymbolIndex)
	{
		float PosX = 0f;
		float PosY = 0f;

		if (SymbolIndex == 0) PosY = -1.28f;
		if (SymbolIndex == 2) PosY = 1.28f;

		if (ReelIndex == 1) PosX = -1.4f;
		if (ReelIndex == 2) PosX = 0f;
		if (ReelIndex == 3) PosX = 1.4f;
		if (ReelIndex == 4) PosX = 1.4f + 1.4f;

		Instance = Instantiate(DisableCellPrefab) as GameObject;
		Instance.transform.SetParent(RootDisableCells);
		Instance.transform.localPosition = new Vector3(PosX, PosY, 1f);
		Instance.transform.localScale = new Vector3(1.05f, 1f, 1f);
		DisableCellList.Add(Instance);
		Instance = null;
	}

	/// <summary>
	/// Returns the stake multiplier per level: 1, 3, 7, 15 and 25. Any value other than 2 to 5
	/// counts as 1.
	/// </summary>
	private int GetLinesLevelCoefValue()
	{
		if(LinesLevel == 5)
		{
			return 25;
		}
		else if(LinesLevel == 4)
		{
			return 15;
		}
		else if(LinesLevel == 3)
		{
			return 7;
		}
		else if(LinesLevel == 2)
		{
			return 3;
		}
		else
		{
			return 1;
		}
	}
}
