/*
 * Runs one slot machine scene: it loads saved or tournament state, spins either the base or the
 * bonus reel set, scores the stopped grid and drives the win display, a risk round that doubles or
 * clears the win, auto spin, free bonus spins and tournament play. A spin starts in StartSpin,
 * each reel reports landed symbols through OnSymbolFinished and finished symbols through
 * OnSymbolStopped, and when the last symbol stops CheckPayLines fills m_WonLines and m_WinSum.
 * Update then cycles the won lines one at a time through ShowWonEffect and HideWonEffect, and the
 * end of a pass decides whether to start bonus spins, spin again or wait for Take or Risk.
 * Credits, bet, lines, pending win and bonus progress are shared fields written back through
 * SavePlayerStates after spins, bet edits and wins, and LoadPlayerStates must run before Init
 * because Init acts on the restored bonus and win values.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineIdolsOfAztecs : CSlotMachineBase
{
	/// <summary>
	/// Spacing of the reel grid in world units; CoordToPos multiplies cell offsets by it and the
	/// label offset methods divide its height.
	/// </summary>
	public static Vector2 CellSize = new Vector2(1.4f, 1.29f);
	/// <summary>
	/// Number of label slots per symbol height: with a cell height of 1.29 each stacked pay line
	/// label moves by 1.29 / 5 = 0.258.
	/// </summary>
	public static int LabelOnSymbol = 5;

	/// <summary>
	/// Chooses the reel order for spin start and line scoring: LeftToRight walks reels from index
	/// 0, otherwise from the last reel down.
	/// </summary>
	public ECheckPayLinesType CheckType;
	public int DefaultBetIndex;
	public CReelIdolsOfAztecs[] BaseReel;   //Reel settings
	public CReelIdolsOfAztecs[] BonusReel;  //Reel settings
	public CPayLine PayLineBase;	//Common UI
	public CPayLineConfig PayLinesConfig;	//Common UI
	public CMenuInfo m_MenuInfo;	//Menu settings
	public Image BaseUIPanelImage;  //Common UI
	public TextMeshProUGUI LinesText;	//Common UI
	public TextMeshProUGUI CreditsText;	//Common UI
	public TextMeshProUGUI BetText;	//Common UI
	public TextMeshProUGUI BetLineText;	//Common UI
	public TextMeshProUGUI WinText;	//Common UI
	public Button InfoButton;	//Common UI(button)
	public Button AutoButton;	//Common UI(button)
	public Button StopAutoButton;   //Common UI(button)
	public Button RiskButton;   //Common UI(button)
	public Button CloseRiskButton;  //Common UI(button)
	public Button DecBetLineButton; //Common UI(button)
	public Button IncBetLineButton; //Common UI(button)
	public Button DecLinesButton;   //Common UI(button)
	public Button IncLinesButton;   //Common UI(button)
	public Button TakeButton;   //Common UI(button)
	public Button SpinButton;   //Common UI(button)
	public Button StopSpinButton;	//Common UI(button)
	public Sprite TakeButtonEnabledSprite;  //Common UI
	public Sprite TakeButtonDisabledSprite; //Common UI
	public Sprite RiskButtonEnabledSprite;  //Common UI
	public Sprite RiskButtonDisabledSprite; //Common UI
	/// <summary>
	/// Bet per line for each bet index; GetBetByIndex reads it outside tournaments, so
	/// m_BetLineIndex must stay within its bounds.
	/// </summary>
	public int[] BetLineConfig;	//Slot settings
	public CBonusGameIdolsOfAztecs m_BonusGame; //Slot settings
	public CRiskGameIdolsOfAztecs m_RiskGame;   //Slot settings
	public AudioClip ReelSpin;  //Common UI
	public AudioClip ReelSpinBonus; //Common UI
	public AudioClip ReelStop;  //Common UI
	public AudioClip AutoStart; //Common UI
	public AudioClip AutoStop;  //Common UI
	public AudioClip BackClose; //Common UI
	public AudioClip Bet;   //Common UI
	public AudioClip InfoClose; //Common UI
	public AudioClip InfoNext;  //Common UI
	public AudioClip Lines; //Common UI
	public AudioClip TakeWon;   //Common UI
	public GameObject ButtonsAudio; //Common UI
	public List<AudioClip> Scatters;	//Slot settings
	public List<AudioClip> IconsWonShort;	//Slot settings
	public List<AudioClip> IconsWonMiddle;	//Slot settings
	public List<AudioClip> IconsWonLong;	//Slot settings
	public AudioClip IconsWonScatter;   //Slot settings
	public AudioClip IconsWonScatterLong;   //Slot settings
	public AudioClip RiskWon;   //Common UI
	public AudioClip RiskLost;  //Common UI
	public AudioClip WaitingTakeWon;	//Common UI
	public GameObject BonusBackgroundGroup; //Common UI
	public CAdsSystem m_AdsSystem;  //Bonus settings
	public GameObject DebugPanel;	//Debug settings
	public CTournamentGame m_TournamentGame;

	public int DefaultCredits = 1000;	//Common UI
	public float SpinSpeed = 0.5f;  //Bonus settings
	public float SpinTime = 2f; //Bonus settings
	public float ScatterSpinSpeed = 0.7f;   //Bonus settings
	public float ScatterSpinTime = 1.5f;	//Bonus settings
	/// <summary>
	/// Bounds of the random extra offset per reel spin; Start replaces both with UserManager
	/// values, and Random.Range with ints excludes the upper bound, so -5 and 5 give -5 to 4.
	/// </summary>
	public int RandMin = -5;
	public int RandMax = 5;
	/// <summary>
	/// Percent chance that a bonus spin keeps its random offset unchanged; in the other cases
	/// StartSpin passes the offset through the reel's GetSpinOffsetWithoutScatter.
	/// </summary>
	public int ChanceGetScatterInBonusGame = 2;	//Bonus settings
	public float ReelDelayTime = 0.4f;  //Bonus settings
	public float ShowStopSpinButtonTimeOut = 1.6f;  //Bonus settings
	/// <summary>
	/// Free spins granted when a scatter line starts the bonus game, and added again on each
	/// retrigger during it.
	/// </summary>
	public int BonusSpinCount = 10; //Bonus settings
	public float BonusSetingIconTimeout = 0.25f;	//Bonus settings
	public float BonusPlayEffectTimeout = 0.3f; //Bonus settings
	public float AutoSpinTimeout = 0.5f;	//Bonus settings
	public float ExitTimeout = 1f;
	/// <summary>
	/// Won-line match counts of 2 or less use the short sound, 3 and 4 the middle sound, and 5 or
	/// more the long sound and the extra effect.
	/// </summary>
	private int ShortWonEffectIconCount = 2;    //Bonus settings
	private int ExtraWonEffectIconCount = 5;    //Bonus settings
	/// <summary>
	/// Minimum gap in seconds between accepted button clicks, enforced by IsButtonClickEnabled.
	/// </summary>
	private float ButtonDisabledTime = 0.3f;	//Bonus settings
	private float WonEffectShowSecondTime = 1f; //Bonus settings
	private float WonEffectTime = 2f;   //Bonus settings
	private float ExtraWonEffectTime = 4f;  //Bonus settings
	private float ScatterEffectTime = 6f;   //Bonus settings

	/// <summary>
	/// Persisted player values are held in ObscuredInt and ObscuredBool; m_WinSum is the win not
	/// yet moved into m_Credits.
	/// </summary>
	private ObscuredInt m_Credits = 0;	//User settings
	private ObscuredInt m_BetLineIndex = 0; //User settings
	private ObscuredInt m_ActivePayLinesCount = 0;  //User settings
	private ObscuredInt m_WinSum = 0;   //User settings
	private ObscuredBool m_IsBonusGameActive = false;	//Bonus settings
	/// <summary>
	/// Stored as an int so it can be saved; -1 is the value used when nothing has been saved.
	/// </summary>
	private ObscuredInt m_BonusIconType = -1;   //Bonus settings
	private ObscuredInt m_BonusSpinCount = 0;   //Bonus settings
	private CReelIdolsOfAztecs[] m_Reels;   //Slot settings
	private CReelIdolsOfAztecs[] m_Reels_Base;  //Slot settings
	private CReelIdolsOfAztecs[] m_Reels_Bonus; //Slot settings
	private CPayLine[] m_PayLines;  //Slot settings
	private CSymbolIdolsOfAztecs[ , ] m_Symbols;	//Slot settings
	/// <summary>
	/// Symbols still moving in the current spin: set from the sum of each reel's StartSpin return
	/// and decremented in OnSymbolStopped; a value above zero also blocks bet edits and the
	/// tournament time-out check.
	/// </summary>
	private int m_SpinedSymbolsCount;   //Slot settings
	/// <summary>
	/// Per-reel count of landed symbols in the current spin; when a reel reaches SymbolsCount its
	/// stop sound and scatter checks run.
	/// </summary>
	private int[] m_SpinedReels;	//Slot settings
	/// <summary>
	/// Per-row counters of labels already placed on each side, turned into alternating Y offsets by
	/// the label offset methods.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;  //Slot settings
	private int[] m_RightLabelPositionYOffsets; //Slot settings
	private List<CWonLineIdolsOfAztecs> m_WonLines; //Slot settings
	/// <summary>
	/// Index into m_WonLines of the line whose effect is currently shown.
	/// </summary>
	private int m_WonLinesIndex;	//Slot settings
	private bool m_IsWonEffectEnabled;  //Slot settings
	/// <summary>
	/// True during the first pass over the won lines, when each line shows for its own time; later
	/// passes use WonEffectShowSecondTime.
	/// </summary>
	private bool m_IsWonEffectShowFirstTime = true; //Slot settings
	/// <summary>
	/// Time since the last accepted click; Update raises it until it reaches ButtonDisabledTime, so
	/// clicks in the first 0.3 s after load are ignored.
	/// </summary>
	private float m_ButtonDisabledTimeout;	//Common UI
	private float m_WonEffectTime;  //Slot settings
	private float m_EffectTimeout;  //Slot settings
	private bool m_CanShowStopSpinButton;   //Bonus settings
	private float m_ShowStopSpinButtonTime; //Bonus settings
	private bool m_IsAutoSpin;  //Bonus settings
	/// <summary>
	/// Set when a bonus game finishes; the next Take or risk close consumes it to show one video
	/// ad.
	/// </summary>
	private bool m_WasBonusGamePlaing;  //Bonus settings
	private bool m_IsRiskGameActive;	//Bonus settings
	private int m_ScatterCount; //Slot settings
	/// <summary>
	/// Allows the scatter spin extension in OnSymbolFinished only once per spin; StopSpin also
	/// clears it.
	/// </summary>
	private bool m_CanContinueSpin; //Bonus settings
	private AudioSource m_Audio;	//Common UI
	private AudioSource m_BonusBackAudio;   //Common UI
	/// <summary>
	/// While true the Take and Risk button sprites keep blinking; PlayWaitingEffect reschedules
	/// itself every PlayWaitingEffectTime.
	/// </summary>
	private bool m_IsWaitingEnabled;	//Slot settings
	private Coroutine m_WaitingCoroutine;
	[HideInInspector]
	public AudioSource m_ButtonsAudio;  //Common UI
	private float PlayWaitingEffectTime = 2f;   //Slot settings
	/// <summary>
	/// Fixed to grayscale here; SetGreyscaleIconMode and SetDarkColor act on symbols only for this
	/// value.
	/// </summary>
	private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;   //Debug settings
	public ObscuredBool m_IsTournamentActive = false;
	/// <summary>
	/// Flat bet per line during tournaments, replacing BetLineConfig; loaded from the tournament
	/// data.
	/// </summary>
	private int m_TournamentBet = 10;

	/// <summary>
	/// Ad banners, screen settings and camera aspects are set up first, then random and scatter
	/// settings are taken from UserManager before any reel is positioned.
	/// </summary>
	private void Start()
	{
		if (m_AdsSystem != null)
		{
			m_AdsSystem.ShowBanners();
		}

		//Shared
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// Frame rate is held low with vsync off during setup; Init raises it to 40 with vsync on
		// at its end.
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 10;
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
		// The crypto key must be set before LoadPlayerStates reads any ObscuredPrefs value.
		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
		// Loading comes before Init because Init reads the tournament flag, the bonus state and
		// m_WinSum.
		LoadPlayerStates();
		Init();
	}

	/// <summary>
	/// Builds pay lines, reels and the symbol grid, hands this machine to the bonus, risk,
	/// tournament and info components, then resumes a saved bonus game and settles any unclaimed
	/// win.
	/// </summary>
	private void Init()
	{
		//Slot
		InitPayLines();
		InitReels();
		InitSymbols();

		//bonus game, risk
		m_BonusGame.Init(this);
		m_RiskGame.Init(this);

		//Tournament
		m_TournamentGame.Init(this);

		m_MenuInfo.Init(this);

		// Tournament mode hides bet, lines, credit and win controls and all pay lines.
		SetBaseGameControlsVisible(!m_IsTournamentActive);
		// A saved bonus game with spins left resumes at once; one with zero spins is dropped and
		// the base reels are shown again.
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

		// A win left unclaimed from an earlier session is credited now, e.g. credits 500 and win
		// 40 become 540 and win 0; during a bonus game it stays pending.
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
		m_WonLines = new List<CWonLineIdolsOfAztecs>();
		m_IsAutoSpin = false;
		m_ScatterCount = 0;
		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}

	/// <summary>
	/// Each frame advances the click debounce timer, reveals the stop button
	/// ShowStopSpinButtonTimeOut seconds after a manual spin starts, and moves to the next won line
	/// once the current one has shown for m_EffectTimeout.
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
				m_ShowStopSpinButtonTime = 0f;
				m_CanShowStopSpinButton = false;
			}
		}

		//Shared slot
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
	/// Charges the spin (a bonus spin, a tournament spin, or bet times lines from credits), then
	/// starts every reel with a staggered delay and a random offset and saves state.
	/// </summary>
	public void StartSpin()
	{
		//Shared
		m_ScatterCount = 0;
		m_CanContinueSpin = true;
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		if (m_IsBonusGameActive)
		{
			//Bonus game
			m_BonusSpinCount--;
			m_BonusGame.SetSpinCountText(m_BonusSpinCount);
		}
		else if(m_IsTournamentActive)
		{
			m_TournamentGame.Spin();
		}
		else
		{
			//Base game
			m_Credits -= GetBet() * m_ActivePayLinesCount;
			CreditsText.text = m_Credits.ToString();
			m_WasBonusGamePlaing = false;
		}

		//Shared
		SpinButton.interactable = false;
		// The stop button is scheduled only for manual base-game spins; Update shows it after the
		// timeout.
		if (!m_IsAutoSpin && !m_IsBonusGameActive)
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0f;
			AutoButton.gameObject.SetActive(true);
		}

		//Slot Reel
		m_SpinedSymbolsCount = 0;
		int CurrentReelsCount = m_Reels.Length;
		for (int i = 0; i < CurrentReelsCount; ++i)
		{
			// Reels start in scoring order: for RightToLeft with 5 reels, i = 0 starts reel 4 with
			// no delay and i = 4 starts reel 0 after 4 * ReelDelayTime.
			int ReelIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : CurrentReelsCount - 1 - i;
			int RandomPosOffset = Random.Range(RandMin, RandMax);
			// Random.Range(0, 100) gives 0 to 99, so with a chance of 2 the offset is replaced in
			// 98 of 100 bonus spins.
			if (m_IsBonusGameActive && Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
			{
				RandomPosOffset = m_Reels[ReelIndex].GetSpinOffsetWithoutScatter(RandomPosOffset);
			}
			m_SpinedSymbolsCount += m_Reels[ReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, RandomPosOffset);
			// Clears the landed count for index i; since i covers every index once, all reels are
			// reset whatever the start order.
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
	/// Stops the spin sound, hides the stop button, forbids the scatter extension and tells each
	/// reel to stop; scoring still waits for OnSymbolStopped.
	/// </summary>
	public void StopSpin()
	{
		//Shared
		m_Audio.Stop();
		StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;

		//Slot
		foreach (CReelIdolsOfAztecs Reel in m_Reels)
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
		return GetBetByIndex(m_BetLineIndex);
	}

	/// <summary>
	/// In tournaments every index yields m_TournamentBet, so bet-index checks such as CheckCredits
	/// use the flat tournament bet.
	/// </summary>
	public int GetBetByIndex(int BetIndex)
	{
		return m_IsTournamentActive == false ? BetLineConfig[BetIndex] : m_TournamentBet;
	}

	public override bool IsBonusGameActive()
	{
		return m_IsBonusGameActive;
	}

	public void SetBonusIconType(ESymbolTypeIdolsOfAztecs _BonusType)
	{
		m_BonusIconType = (int)_BonusType;
	}

	public ESymbolTypeIdolsOfAztecs GetBonusIconType()
	{
		return (ESymbolTypeIdolsOfAztecs)(int)m_BonusIconType;
	}

	public int GetBonusSpinCount()
	{
		return m_BonusSpinCount;
	}

	/// <summary>
	/// Initialises both reel sets with their index, parents them to the machine and moves each by a
	/// random offset, then makes the set matching the restored bonus flag current; BaseReel and
	/// BonusReel must hold at least ReelsCount entries.
	/// </summary>
	private void InitReels()
	{
		m_Reels_Base = new CReelIdolsOfAztecs[ReelsCount];
		m_Reels_Bonus = new CReelIdolsOfAztecs[ReelsCount];
		m_SpinedReels = new int[ReelsCount];

		for (int i = 0; i < ReelsCount; i++)
		{
			CReelIdolsOfAztecs ReelReference = BaseReel[i];
			ReelReference.Init(this, i);
			ReelReference.GetComponent<Transform>().SetParent(transform);
			ReelReference.MoveOn(Random.Range(RandMin, RandMax));
			m_Reels_Base[i] = ReelReference;
		}

		for (int i = 0; i < ReelsCount; i++)
		{
			CReelIdolsOfAztecs ReelReference = BonusReel[i];
			ReelReference.Init(this, i);
			ReelReference.GetComponent<Transform>().SetParent(transform);
			ReelReference.MoveOn(Random.Range(RandMin, RandMax));
			m_Reels_Bonus[i] = ReelReference;
		}

		SetCurrentReel(m_IsBonusGameActive);
	}

	/// <summary>
	/// Swaps m_Reels between the base and bonus sets and shows only that set's symbols; every loop
	/// over m_Reels follows this choice.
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

	private void SetVisibleStatusReel(CReelIdolsOfAztecs[] ReelList, bool IsVisible)
	{
		foreach(CReelIdolsOfAztecs ReelReference in ReelList)
		{
			foreach(CSymbolIdolsOfAztecs SymbolReference in ReelReference.m_Symbols)
			{
				SymbolReference.gameObject.SetActive(IsVisible);
			}
		}
	}
	
	/// <summary>
	/// Resets the per-row label counters and creates one CPayLine per configured line; pay line i
	/// draws from config line i, so m_PayLines and PayLinesConfig share indices.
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
		int LinesCount = PayLinesConfig.GetLinesCount();
		m_PayLines = new CPayLine[LinesCount];
		for (int i = 0; i < LinesCount; i++)
		{
			CPayLine PayLine = Instantiate(PayLineBase);
			PayLine.Init(this, i, LinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
			PayLine.GetComponent<Transform>().SetParent(transform);
			m_PayLines[i] = PayLine;
		}
	}

	/// <summary>
	/// Builds an extra pay line through the given scatter cells in the scatter colour;
	/// CheckPayLines creates one for each scatter win.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		CPayLine PayLine = Instantiate(PayLineBase);
		PayLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
		PayLine.GetComponent<Transform>().SetParent(transform);
		return PayLine;
	}

	/// <summary>
	/// Grid of landed symbols by reel and row, filled by OnSymbolFinished; entries stay null until
	/// a symbol lands there.
	/// </summary>
	private void InitSymbols()
	{
		m_Symbols = new CSymbolIdolsOfAztecs[ReelsCount, SymbolsCount];
	}

	/// <summary>
	/// Called by a reel each time a symbol lands; indices outside the visible rows are ignored.
	/// </summary>
	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolIdolsOfAztecs _Symbol)
	{
		if (!(_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount))
			return;

		m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
		++m_SpinedReels[_ReelIndex];

		if (_Symbol.GetSymbolType() == ESymbolTypeIdolsOfAztecs.ST_SCATTER)
			++m_ScatterCount;

		int CurrentReelsCount = m_Reels.Length;
		// Further work runs only when this reel has landed all SymbolsCount visible symbols.
		if (m_SpinedReels[_ReelIndex] != SymbolsCount)
			return;

		bool HasScatterInReel = false;
		for (int SymbolIndex = 0; SymbolIndex < SymbolsCount; ++SymbolIndex)
		{
			if (m_Symbols[_ReelIndex, SymbolIndex].GetSymbolType() == ESymbolTypeIdolsOfAztecs.ST_SCATTER)
			{
				HasScatterInReel = true;
				break;
			}
		}
		// Upper bound on scatters reachable this spin, counting one per reel not yet stopped: with
		// 5 reels, 1 scatter so far and reel 2 just stopped, 1 + 5 - 2 - 1 = 3, so the scatter
		// sound can play.
		int ScattersLeft = m_ScatterCount + CurrentReelsCount - _ReelIndex - 1;
		bool CanShowScatterEffect = HasScatterInReel && ScattersLeft >= 3;
		// Scatter sounds are picked by the running scatter count, so Scatters needs an entry for
		// each count that can occur.
		AudioClip Sound = CanShowScatterEffect ? Scatters[m_ScatterCount - 1] : ReelStop;
		m_Audio.PlayOneShot(Sound);

		// With two scatters down and reels still to stop, the remaining reels get a longer spin,
		// at most once per spin.
		if (!(m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < CurrentReelsCount - 1))
			return;

		// The bonus spin sound replaces the current one after the stop or scatter clip has played.
		StartCoroutine(DelayAction(Sound.length, () =>
        {
	        m_Audio.Stop();
	        m_Audio.PlayOneShot(ReelSpinBonus);
        }));
		// Later reels spin longer: with ScatterSpinTime 1.5 the following reels get 1.5, 2.25, 3.0
		// s and so on.
		float CurrentSpinTime = ScatterSpinTime;
		for (int ReelIndex = _ReelIndex; ReelIndex < CurrentReelsCount - 1; ++ReelIndex)
		{
			m_Reels[ReelIndex + 1].СontinueSpin(CurrentSpinTime, ScatterSpinSpeed);
			CurrentSpinTime += ScatterSpinTime / 2;
		}
		m_CanContinueSpin = false;
    }

	/// <summary>
	/// Counts down moving symbols; when the last stops, scoring waits for the length of the
	/// ReelStop clip and then the stop button is hidden.
	/// </summary>
	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolIdolsOfAztecs _Symbol)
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
        }));
    }

	/// <summary>
	/// Called when the bonus panel closes. A finished bonus leaves the win pending for Take or Risk
	/// and flags an ad; otherwise the next bonus spin starts, after the CheckBonusGameIcon delay
	/// when a bonus was already running.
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
			SetBonusIconType(ESymbolTypeIdolsOfAztecs.ST_INVALID);
			PlayWaitingTakeWon();
		}
		else
		{
			if (WasBonusGameActive)
			{
				float Timeout = CheckBonusGameIcon();
				StartCoroutine(DelayAction(Timeout, () =>
		        {
			        StartSpin();
		        }));
			}
			else {
				StartSpin();
			}
		}
	}

	/// <summary>
	/// Locks Take and Risk while the chosen card resolves.
	/// </summary>
	public void OnRiskGameCardSelected()
	{
		TakeButton.interactable = false;
		RiskButton.interactable = false;
	}

	/// <summary>
	/// Lost clears the win and leaves only the close button; a dead heat keeps the win; any other
	/// result doubles it, e.g. 40 becomes 80. The result is saved at once.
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
				m_WinSum *= 2;
				WinText.text = m_WinSum.ToString();
				SetTournamentsWin(m_WinSum);
				m_Audio.PlayOneShot(RiskWon);
			}
		}
		SavePlayerStates();
	}

	/// <summary>
	/// After the risk panel closes, bet and lines are fitted to the remaining funds and the
	/// tournament end is checked.
	/// </summary>
	public void OnRiskGameHided()
	{
		CheckCredits();
		CheckTournamentsGame();
	}

	/// <summary>
	/// Plays the close sound, waits ExitTimeout seconds, shuts ads down if present and loads the
	/// lobby scene.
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

	/// <summary>
	/// Like ExitToLobby, but records Slot1 as the previous scene before opening FreeCredits.
	/// </summary>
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

	/// <summary>
	/// Like ExitToLobby, but opens the tournaments menu.
	/// </summary>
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
	/// The Inc and Dec methods pass a one-step change to the setters, which reject out-of-range
	/// values and debounced clicks.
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
	/// Debug shortcut: enters the bonus game with one spin; ShowPanel receives the bonus flag from
	/// before the switch.
	/// </summary>
	public void OnCheatBonusButtonClick()
	{
		m_BonusSpinCount = 1;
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
	/// Stops the won-line display before opening the info menu so the cycle does not continue
	/// behind it.
	/// </summary>
	public void OnInfoButtonClick()
	{
		//Shared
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
	/// Turns on auto spin without starting a spin itself; CheckPayLines and HideWonEffect start the
	/// next spin when they find m_IsAutoSpin set.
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
	/// Ends auto spin. If a won-line display is running, Take, Risk and Spin are offered, since
	/// CheckPayLines did not show them during auto spin.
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
	/// Closes an open risk game first, then stops the blinking, hides Take and Risk and credits the
	/// win.
	/// </summary>
	public void OnTakeButtonClick()
	{
		if (!IsButtonClickEnabled())
			return;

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
	/// Opens the risk panel; the won-line display is stopped and Risk stays locked until a result
	/// arrives.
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
	/// Closing the risk game hides both buttons and re-enables them for the next win; if a bonus
	/// game just ended, one video ad may show.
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
	/// Moves m_WinSum into credits; the sound, display reset, tournament score and save happen only
	/// when there was a win and credits end above zero. Bet and lines are then refitted and the
	/// tournament checked.
	/// </summary>
	private void TakeWin()
	{
		//Shared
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
	/// Lowers the bet index, then the line count, until one spin is affordable from credits plus
	/// pending win. Example: funds 30, bets [1, 2, 5] at index 2, 20 lines: 100 and 40 are too
	/// much, index 0 is taken, and 1 * 20 = 20 fits, so play continues. If even one line at the
	/// chosen bet exceeds the funds, GameOver runs and false is returned. Tournaments always pass.
	/// </summary>
	private bool CheckCredits()
	{
		if (m_IsTournamentActive)
			return true;
		
		bool CanPlay = false;
		int CurrentWin = m_Credits + m_WinSum;
		// Index 0 is accepted even when unaffordable, so the line loop below makes the final
		// decision.
		for (int i = m_BetLineIndex; i >= 0; i--)
		{
			if (GetBetByIndex(i) * m_ActivePayLinesCount <= CurrentWin || i == 0)
			{
				m_BetLineIndex = i;
				break;
			}
		}
		for (int i = m_ActivePayLinesCount; i >= 1; i--)
		{
			if (GetBet() * i <= CurrentWin)
			{
				m_ActivePayLinesCount = i;
				CanPlay = true;
				break;
			}
		}
		UpdateBetLineControls();
		if (!CanPlay)
		{
			GameOver();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Disables all play controls and shows the game-over menu, or in tournaments ends the
	/// tournament and shows its score.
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
	/// Accepts 1 up to the number of pay lines; old lines are hidden before the new count is shown
	/// so no line from the previous count stays visible.
	/// </summary>
	private void SetActivePayLinesCount(int _Count)
	{
		if (!IsButtonClickEnabled())
			return;

		if (_Count < 1 || _Count > m_PayLines.Length)
			return;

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
	/// Accepts any index inside BetLineConfig; resets the won-line display, refreshes controls and
	/// the pay table, and saves.
	/// </summary>
	private void SetBetLineIndex(int _Index)
	{
		if (!IsButtonClickEnabled())
			return;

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
	/// Refreshes bet texts and enables the plus and minus buttons. Increases are allowed only when
	/// the larger stake fits current credits; any change is blocked during auto spin, a bonus game,
	/// a won display, a risk game, while symbols move or while a win is unclaimed. Lines above the
	/// active count are hidden.
	/// </summary>
	private void UpdateBetLineControls()
	{
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		LinesText.text = m_ActivePayLinesCount.ToString();
		BetLineText.text = GetBet().ToString();
		bool CanIncActivePayLines = m_ActivePayLinesCount < m_PayLines.Length && GetBet() * (m_ActivePayLinesCount + 1) <= m_Credits;
		bool CanIncBetIndex = m_BetLineIndex < BetLineConfig.Length - 1 &&  GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount <= m_Credits;
		bool CanUpdateBet = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

		IncLinesButton.interactable = CanUpdateBet && CanIncActivePayLines;
		IncBetLineButton.interactable = CanUpdateBet && CanIncBetIndex;
		DecLinesButton.interactable = CanUpdateBet && m_ActivePayLinesCount > 1;
		DecBetLineButton.interactable = CanUpdateBet && m_BetLineIndex > 0;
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
		if (!_IsVisible)
		{
			for (int i = 0; i < m_PayLines.Length; i++)
			{
				m_PayLines[i].HideLine();
			}
		}
	}

	/// <summary>
	/// Only updates the pay table when the info menu is open.
	/// </summary>
	private void TryUpdateMenuInfo()
	{
		if (!m_MenuInfo.isActiveAndEnabled)
			return;

		m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
	}

	/// <summary>
	/// Maps grid coordinates to positions centred on the middle cell; ReelsCount / 2 is integer
	/// division. With 5 reels and 3 rows, (0, 0) maps to ((0 - 2) * 1.4, (0 - 1) * 1.29) = (-2.8,
	/// -1.29).
	/// </summary>
	public override Vector2 CoordToPos(Vector2 _Coord)
	{
		Vector2 Pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
		return Pos;
	}

	/// <summary>
	/// Each call for a row returns the next offset in the order 0, -1, +1, -2, +2 steps of
	/// CellSize.y / LabelOnSymbol, so labels of lines sharing a row fan out around it: counter
	/// value 1 becomes -2, giving -2 / 2 = -1 step. Counters are only reset by InitPayLines.
	/// </summary>
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		float LabelPositionYOffset = CellSize.y / LabelOnSymbol;
		int Index = m_LeftLabelPositionYOffsets[_SymbolIndex]++;
		if (Index % 2 != 0)
		{
			Index = -Index - 1;
		}
		return 1f * Index / 2 * LabelPositionYOffset;
	}

	/// <summary>
	/// Same sequence as the left side, with its own counters.
	/// </summary>
	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		float LabelPositionYOffset = CellSize.y / LabelOnSymbol;
		int Index = m_RightLabelPositionYOffsets[_SymbolIndex]++;
		if (Index % 2 != 0)
		{
			Index = Index * -1 - 1;
		}
		return 1f * Index / 2 * LabelPositionYOffset;
	}

	/// <summary>
	/// Scores each active pay line and then the scatters, adds the results to m_WinSum, saves, and
	/// decides what follows: stop for game over, show won lines, continue the bonus, or take the
	/// win and spin again in auto mode. In bonus games every win is tripled.
	/// </summary>
	private void CheckPayLines()
	{
		int CurrentIconMultiplier = IsBonusGameActive() ? 3 : 1;
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();
		for (int i = 0; i < m_ActivePayLinesCount; i++)
		{
			//Init parametrs
			List<int> WonColumns = new List<int>();
			List<CSymbolIdolsOfAztecs> WonIcons = new List<CSymbolIdolsOfAztecs>();
			List<int> WildColumns = new List<int>();
			List<CSymbolIdolsOfAztecs> WildIcons = new List<CSymbolIdolsOfAztecs>();

			Vector2[] Vector2Array = PayLinesConfig.GetLineCells(i);
			// Scoring starts at the line's first cell for LeftToRight, otherwise at its last; the
			// line's cells are indexed by reel.
			int FirstWinReelIndex = CheckType == ECheckPayLinesType.LeftToRight ? 0 : Vector2Array.Length - 1;
			bool IsExistsWildPosition = false;

			CSymbolIdolsOfAztecs MainWonSymbolType = m_Symbols[(int)Vector2Array[FirstWinReelIndex].x, (int)Vector2Array[FirstWinReelIndex].y];
			ESymbolTypeIdolsOfAztecs MainWonSymbolID = MainWonSymbolType.GetSymbolType();
			// ST_INVALID means the paying symbol is not fixed yet, as when the line starts with a
			// wild.
			ESymbolTypeIdolsOfAztecs CurrentWonSymbolID = MainWonSymbolID == ESymbolTypeIdolsOfAztecs.ST_WILD ? ESymbolTypeIdolsOfAztecs.ST_INVALID : MainWonSymbolID;
			WonColumns.Add(FirstWinReelIndex);
			WonIcons.Add(MainWonSymbolType);

			if (MainWonSymbolID == ESymbolTypeIdolsOfAztecs.ST_WILD)
			{
				WildColumns.Add(FirstWinReelIndex);
				WildIcons.Add(MainWonSymbolType);
				IsExistsWildPosition = true;
			}

			for (int j = 1; j < Vector2Array.Length; j++)
			{
				int CurrentReelIndex = CheckType == ECheckPayLinesType.LeftToRight ? j : FirstWinReelIndex - j;
				CSymbolIdolsOfAztecs CurrentReelSymbolType = m_Symbols[(int)Vector2Array[CurrentReelIndex].x, (int)Vector2Array[CurrentReelIndex].y];
				ESymbolTypeIdolsOfAztecs CurrentReelSymbolID = CurrentReelSymbolType.GetSymbolType();

				// A scatter ends any line run.
				if (CurrentReelSymbolID == ESymbolTypeIdolsOfAztecs.ST_SCATTER || CurrentWonSymbolID == ESymbolTypeIdolsOfAztecs.ST_SCATTER)
				{
					break;
				}

				// The run ends at the first symbol that is neither the fixed symbol nor a wild;
				// while nothing is fixed, any symbol continues it.
				if (CurrentWonSymbolID != ESymbolTypeIdolsOfAztecs.ST_INVALID && CurrentWonSymbolID != CurrentReelSymbolID && CurrentReelSymbolID != ESymbolTypeIdolsOfAztecs.ST_WILD)
				{
					break;
				}

				// The first non-wild symbol fixes the paying symbol and becomes the one whose cost
				// and minimum size are used.
				if (CurrentReelSymbolID != ESymbolTypeIdolsOfAztecs.ST_WILD)
				{
					CurrentWonSymbolID = CurrentReelSymbolID;
					MainWonSymbolType = CurrentReelSymbolType;
				}
				else
				{
					IsExistsWildPosition = true;
				}

				WonColumns.Add(CurrentReelIndex);
				WonIcons.Add(CurrentReelSymbolType);

				// A wild extends the leading wild run only while every earlier position was a wild
				// too, as Count equals j only when the run has no gap; a line not starting with a
				// wild never collects one.
				if (CurrentReelSymbolID == ESymbolTypeIdolsOfAztecs.ST_WILD && WildColumns.Count == j)
				{
					WildColumns.Add(CurrentReelIndex);
					WildIcons.Add(CurrentReelSymbolType);
				}
			}

			//Check win settings
			int CurrentMatch = WonColumns.Count;
			int CurrentMinMatchSize = MainWonSymbolType.GetMinSize();
			int CurrentWildMatch = WildColumns.Count;
			int CurrentWildMinMatchSize = ReelsCount;
			if (CurrentWildMatch != 0)
			{
				CurrentWildMinMatchSize = WildIcons[0].GetMinSize();
			}
			if (CurrentMatch < CurrentMinMatchSize && CurrentWildMatch < CurrentWildMinMatchSize)
			{
				continue;
			}

			//Calculate win
			int CurrentWildMulti = IsExistsWildPosition ? 2 : 1;
			int CurrentWin = MainWonSymbolType.GetCost(CurrentMatch) * GetBet() * CurrentWildMulti * CurrentIconMultiplier;
			int CurrentWildWin = 0;
			if (CurrentWildMatch != 0)
			{
				CurrentWildWin = WildIcons[0].GetCost(CurrentWildMatch) * GetBet() * CurrentIconMultiplier;
			}
				
			//Play win effect
			if (CurrentWin > CurrentWildWin)
			{
				float ShowTime = WonEffectTime;
				EWonType WonType = EWonType.WT_BASE;
				// A run that never fixed a symbol keeps ST_INVALID here and uses the wild sounds.
				if (CurrentWonSymbolID == ESymbolTypeIdolsOfAztecs.ST_INVALID) CurrentWonSymbolID = ESymbolTypeIdolsOfAztecs.ST_WILD;
				AudioClip IconsWonSound = IconsWonShort[(int)CurrentWonSymbolID];
				if (CurrentMatch > ShortWonEffectIconCount && CurrentMatch < ExtraWonEffectIconCount)
				{
					ShowTime = WonEffectTime;
					WonType = EWonType.WT_BASE;
					IconsWonSound = IconsWonMiddle[(int)CurrentWonSymbolID];
				}
				else if(CurrentMatch >= ExtraWonEffectIconCount)
				{
					ShowTime = ExtraWonEffectTime;
					WonType = EWonType.WT_EXTRA;
					IconsWonSound = IconsWonLong[(int)CurrentWonSymbolID];
				}

				// Greyscale is applied before the first won line is added, then skipped for later
				// lines.
				SetGreyscaleIconMode();
				foreach(CSymbolIdolsOfAztecs WonIcon in WonIcons)
				{
					WonIcon.ShowWonEffect(WonType );
				}

				m_WonLines.Add(new CWonLineIdolsOfAztecs(CurrentWin, m_PayLines[i], WonColumns, WonIcons, ShowTime, WonType, m_Audio, IconsWonSound));
				m_WinSum += CurrentWin;
			}
			else
			{
				// The wild branch still highlights every icon of the run but records only the
				// leading wild cells in the won line.
				SetGreyscaleIconMode();
				AudioClip IconsWonSound = IconsWonShort[(int)ESymbolTypeIdolsOfAztecs.ST_WILD];
				if (CurrentWildMatch > ShortWonEffectIconCount && CurrentWildMatch < ExtraWonEffectIconCount)
				{
					IconsWonSound = IconsWonMiddle[(int)ESymbolTypeIdolsOfAztecs.ST_WILD];
				}
				else if (CurrentWildMatch >= ExtraWonEffectIconCount)
				{
					IconsWonSound = IconsWonLong[(int)ESymbolTypeIdolsOfAztecs.ST_WILD];
				}
				foreach (CSymbolIdolsOfAztecs WonIcon in WonIcons)
				{
					WonIcon.ShowWonEffect(EWonType.WT_BASE);
				}
				m_WonLines.Add(new CWonLineIdolsOfAztecs(CurrentWildWin, m_PayLines[i], WildColumns, WildIcons, WonEffectTime, EWonType.WT_BASE, m_Audio, IconsWonSound));
				m_WinSum += CurrentWildWin;
			}
		}

		//Check Scatters
		List<Vector2> ScatterPos = new List<Vector2>();
		List<int> ScatterColumns = new List<int>();
		List<CSymbolIdolsOfAztecs> ScatterIcons = new List<CSymbolIdolsOfAztecs>();
		int Count = 0;
		for (int i = 0; i < ReelsCount; i++)
		{
			for (int j = 0; j < SymbolsCount; j++)
			{
				CSymbolIdolsOfAztecs Symbol = m_Symbols[i, j];
				if (Symbol.GetSymbolType() != ESymbolTypeIdolsOfAztecs.ST_SCATTER)
				{
					continue;
				}
				ScatterPos.Add(new Vector2(i, j));
				ScatterIcons.Add(Symbol);
				ScatterColumns.Add(Count++);
			}
		}
		if (ScatterIcons.Count > 0)
		{
			// Minimum and cost come from the first scatter found.
			int ScatterMinCount = ScatterIcons[0].GetMinSize();
			if (ScatterMinCount <= Count)
			{
				SetGreyscaleIconMode();
				CPayLine ScatterLine = CreateScatterLine(ScatterPos);
				// Scatter wins scale with the whole stake: cost * bet * active lines, tripled in
				// bonus games.
				int ScatterWin = ScatterIcons[0].GetCost(Count) * GetBet() * m_ActivePayLinesCount * CurrentIconMultiplier;
				AudioClip IconsWonScatterSound = Count >= 3 ? IconsWonScatterLong : IconsWonScatter;
				// Three or more scatters record a WT_SCATTER line and lock Take and Risk; since
				// the scatter line is added after every pay line, it is the last one HideWonEffect
				// reaches.
				if (Count >= 3) 
				{
					m_WonLines.Add(new CWonLineIdolsOfAztecs(ScatterWin, ScatterLine, ScatterColumns, ScatterIcons, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, IconsWonScatterSound));
					TakeButton.interactable = false;
					RiskButton.interactable = false;
				}
				else
				{
					m_WonLines.Add(new CWonLineIdolsOfAztecs(ScatterWin, ScatterLine, ScatterColumns, ScatterIcons, ScatterEffectTime, EWonType.WT_BASE, m_Audio, IconsWonScatterSound));
					foreach (CSymbolIdolsOfAztecs ScatterIcon in ScatterIcons)
					{
						ScatterIcon.ShowWonEffect(EWonType.WT_BASE);
					}
				}
				m_WinSum += ScatterWin;
				
			}
		}
		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);
		SavePlayerStates();

		//Stop check
		if (!m_IsTournamentActive && CheckCredits() == false)
		{
			return;
		}
		if (m_IsBonusGameActive)
		{
			m_BonusGame.SetWinText(m_WinSum);
		}
		// A losing spin stops here when the tournament can no longer go on.
		if (m_WonLines.Count == 0 && !CheckTournamentsGame())
		{
			return;
		}

		// Manual play re-enables Spin once scoring is done.
		if (!m_IsAutoSpin)
		{
			SpinButton.interactable = true;
			AutoButton.gameObject.SetActive(false);
		}

		//Check bonus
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
			float Timeout = CheckBonusGameIcon();
			StartCoroutine(DelayAction(Timeout, () =>
	        {
		        OnBonusEffectFinished();
	        }));
		}
		else if (m_IsAutoSpin)
		{
			TakeWin();
			//Slot
			StartCoroutine(DelayAction(AutoSpinTimeout, () =>
	        {
		        StartSpin();
	        }));
		}
	}

	/// <summary>
	/// Greys all landed symbols once per scoring pass, only before the first won line is added.
	/// </summary>
	private void SetGreyscaleIconMode()
	{
		if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
			return;

		foreach (CSymbolIdolsOfAztecs Symbol in m_Symbols)
		{
			if (Symbol != null)
			{
				Symbol.SetGrayScaleMode();
			}
		}
	}

	/// <summary>
	/// Starts a pass over the won lines at index 0; the bonus background music pauses during it.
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
	/// Stops sounds and resets every pay line, symbol and won line to its normal look; m_WonLines
	/// may be null before Init creates it.
	/// </summary>
	private void HideAllWonEffects()
	{
		if (m_Audio.isPlaying)
		{
			m_Audio.Stop();
		}
		//Slot
		foreach (CPayLine PayLine in m_PayLines)
		{
			PayLine.HideOutLines();
			PayLine.SetLabelBaseColor();
		}
		foreach (CSymbolIdolsOfAztecs Symbol in m_Symbols)
		{
			if(Symbol != null)
			{
				Symbol.SetBaseColor();
				Symbol.HideWonEffect();
			}
		}

		if(m_WonLines != null)
		{
			foreach (CWonLineIdolsOfAztecs WonLine in m_WonLines)
			{
				WonLine.HideWonEffect(false);
			}
		}
	}

	/// <summary>
	/// Shows the current won line, on the first pass for its own time and later for
	/// WonEffectShowSecondTime. A scatter line first hides effects on all symbols. m_WonLines must
	/// not be empty here.
	/// </summary>
	private void ShowWonEffect()
	{
		SetDarkColor();
		CWonLineIdolsOfAztecs WonLine = m_WonLines[m_WonLinesIndex];
		m_EffectTimeout = m_IsWonEffectShowFirstTime ? WonLine.GetShowTime() : WonEffectShowSecondTime;
		if (WonLine.IsScatter())
		{
			foreach (CSymbolIdolsOfAztecs Symbol in m_Symbols)
			{
				Symbol.HideWonEffect();
			}
		}		 
		WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}

	/// <summary>
	/// Called from Update when the current line's time is up: moves to the next line, or at the end
	/// of a pass decides what follows.
	/// </summary>
	private void HideWonEffect()
	{
		m_WonEffectTime = 0f;
		bool IsScatterLine = m_WonLines[m_WonLinesIndex].IsScatter();
		m_WonLines[m_WonLinesIndex].HideWonEffect(false);
		m_WonLinesIndex++;
		if (m_WonLinesIndex < m_WonLines.Count)
		{
			ShowWonEffect();
			return;
		}
		m_IsWonEffectEnabled = false;
		bool WasFirstStepSkip = m_IsWonEffectShowFirstTime;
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

		// A pass ending on a scatter line starts the bonus game with BonusSpinCount spins or,
		// during one, adds them, e.g. 3 left + 10 = 13.
		if (IsScatterLine)
		{
			SetDarkColor();
			//Bonus game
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
			float Timeout = CheckBonusGameIcon();
			StartCoroutine(DelayAction(Timeout, () =>
	        {
		        OnBonusEffectFinished();
	        }));
		}
		else if (m_IsAutoSpin)
		{
			TakeWin();
			if (CheckTournamentsGame() == false)
				return;

			StartCoroutine(DelayAction(AutoSpinTimeout, () =>
	        {
		        StartSpin();
	        }));
		}
		else
		{
			ShowAllWonEffects();
			if (WasFirstStepSkip)
			{
				PlayWaitingTakeWon();
			}
		}
	}

	/// <summary>
	/// Darkens symbols in grayscale mode and all pay line labels; every grid cell must hold a
	/// symbol here.
	/// </summary>
	private void SetDarkColor()
	{
		if (m_CheatEffectType == EEffectType.ET_Grayscale)
		{
			foreach (CSymbolIdolsOfAztecs Symbol in m_Symbols)
			{
				Symbol.SetDarkColor();
			}				
		}
		foreach(CPayLine PayLine in m_PayLines)
		{
			PayLine.SetLabelDarkColor();
		}
	}

	/// <summary>
	/// Shows the finish panel and offers Take and Risk for the bonus total in place of auto spin.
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
	/// Runs the callback after _DeltaTime seconds of scaled game time as a coroutine on this
	/// component.
	/// </summary>
	private System.Collections.IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

	/// <summary>
	/// Saves state and returns a zero delay for the callers that wait on it.
	/// </summary>
	private float CheckBonusGameIcon()
	{
		float Timeout = 0;
		SavePlayerStates();
		return Timeout;
	}

	/// <summary>
	/// Ends the bonus when no spins remain, otherwise spins again.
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
	/// Enables Take and Risk and restarts the blinking, cancelling a pending repeat so only one
	/// cycle runs.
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

	private void PlayWaitingEffect()
	{
		if (!m_IsWaitingEnabled)
			return;

		// Four steps spaced PlayWaitingEffectTime / 4 apart, at 0, 0.5, 1 and 1.5 s by default,
		// alternate between Take lit with Risk dim and the reverse.
		for (int i = 0, Count = 4; i < Count; ++i)
		{
			float ShowTime = PlayWaitingEffectTime / Count * i;
			bool IsTakeEnabled = (i % 2 == 0);
			StartCoroutine(DelayAction(ShowTime, () =>
	        {
				SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
	        }));
		}
		m_Audio.PlayOneShot(WaitingTakeWon);
		// Repeats after a full cycle while m_IsWaitingEnabled stays true.
		m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () =>
        {
	        PlayWaitingEffect();
        }));
    }

	/// <summary>
	/// Both sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite ignores
	/// calls once it is false; pending blink steps then have no effect.
	/// </summary>
	private void StopWaitingEfect()
	{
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

	/// <summary>
	/// Outside tournaments, bonus state goes to ObscuredPrefs and lines, bet index, win and credits
	/// to UserManager; in tournaments the tournament component stores win and bonus state.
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
	/// Restores from ObscuredPrefs with defaults when a key is missing, or from the current
	/// tournament record. The line count always comes from UserManager.MaxLines; in tournaments
	/// credits restart at DefaultCredits and bet index 0, with m_TournamentBet as the stake.
	/// </summary>
	private void LoadPlayerStates()
	{
		//Shared
		m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
		if (!m_IsTournamentActive)
		{
			//Base game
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
			var TournamentData = UserManager.Instance.GetCurrentTournament();
			//Base game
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
	}

	/// <summary>
	/// Shows at most one video ad per finished bonus game by clearing the flag first.
	/// </summary>
	private void TryShowVideoAds()
	{
		if (!m_WasBonusGamePlaing)
			return;

		m_WasBonusGamePlaing = false;
		if (m_AdsSystem != null)
		{
			m_AdsSystem.ShowVideo();
		}
	}

	/// <summary>
	/// Debounce: a click is accepted once ButtonDisabledTime has passed since the last accepted
	/// click, and acceptance restarts the wait.
	/// </summary>
	private bool IsButtonClickEnabled()
	{
		if (m_ButtonDisabledTimeout < ButtonDisabledTime)
			return false;

		m_ButtonDisabledTimeout = 0f;
		return true;
	}

	private void SetTournamentsWin(int _Win)
	{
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

	/// <summary>
	/// Ends a tournament game when it can no longer continue, but never during a bonus game;
	/// returns false then.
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
	/// Ignored while m_WonLinesIndex is below the won-line count, symbols are moving or a bonus
	/// game runs; otherwise the tournament end check runs.
	/// </summary>
	public override void OnTournamentTimeFinushed()
	{
		if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
			return;

		CheckTournamentsGame();
	}
}
