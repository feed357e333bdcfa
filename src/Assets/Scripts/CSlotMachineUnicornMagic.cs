/*
 * Runs a reel slot game scene. It charges a bet, spins the active reel set and collects the landed
 * symbols through reel callbacks. It then scores paylines and scatters, cycles the win highlights
 * and hands the win to the player, the risk game or the free-spin bonus. Control runs from
 * StartSpin, through each reel's calls to OnSymbolFinished and OnSymbolStopped, into CheckPayLines
 * once every spun symbol has stopped, and on to ShowAllWonEffects. From there Update times each
 * highlight, and HideWonEffect decides whether to loop, start the bonus, auto-spin or wait for
 * Take/Risk. Credits, bet index, active line count, pending win and bonus state live in obscured
 * fields shared by all these paths, and SavePlayerStates writes them to ObscuredPrefs and
 * UserManager, or to the tournament game while a tournament is running. Start must load saved
 * state before Init builds the paylines, reels and symbol grid, because Init resumes a saved bonus
 * round and credits a saved win.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineUnicornMagic : CSlotMachineBase
{
	//Base Variable------------------------------------------------------------------------------------------------------
	public static Vector2 CellSize = new Vector2 (1.4f, 1.285f);
	/// <summary>
	/// Chooses the order in which reels start and stop and the end of each payline that scoring
	/// begins from: LeftToRight uses cell 0 first, any other value starts from the last cell.
	/// </summary>
	public ECheckPayLinesType CheckType;
	/// <summary>
	/// Number of label slots that fit on one symbol row; GetLeft/RightLabelPositionYOffset divide
	/// the cell height by it to get the vertical step between stacked labels.
	/// </summary>
	public static int LabelOnSymbol = 5;
	/// <summary>
	/// Starting credits when no saved "Credits" key exists, and the fixed starting bank for every
	/// tournament.
	/// </summary>
	public int DefaultCredits = 1000;
	public int DefaultBetIndex = 0;

	//Slot Controls
	public CReelUnicornMagic[] BaseReel;
	/// <summary>
	/// Second reel set, shown only while the free-spin bonus runs; InitReels sets it up alongside
	/// BaseReel, and SetCurrentReel switches m_Reels between the two.
	/// </summary>
	public CReelUnicornMagic[] BonusReel;
	public CPayLine PayLineBase;
	public CPayLineConfig PayLinesConfig;

	public CMenuInfo m_MenuInfo;

	//UI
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

	//Spin
	public float SpinSpeed = 0.5f;
	/// <summary>
	/// Seconds a reel spins in a normal spin; each reel also starts ReelDelayTime later than the
	/// one before it in checking order.
	/// </summary>
	public float SpinTime = 2.0f;
	public float ScatterSpinSpeed = 0.7f;
	public float ScatterSpinTime = 1.5f;
	private float ButtonDisabledTime = 0.3f;
	/// <summary>
	/// Bounds for the random reel offset; Start replaces both with values from UserManager, and
	/// Unity's integer Random.Range excludes RandMax.
	/// </summary>
	public int RandMin = -5;
	public int RandMax = 5;
	/// <summary>
	/// Percent chance per reel that a bonus spin may land a scatter; the other rolls from 0 to 99
	/// ask the reel for an offset without a scatter, so a value of 2 lets scatters through on only
	/// about 2 of every 100 reels.
	/// </summary>
	public int ChanceGetScatterInBonusGame = 2;
	public float ReelDelayTime = 0.4f;
	public float ShowStopSpinButtonTimeOut = 1.6f;
	//Win
	public int[] BetLineConfig;
	public CBonusGameUnicornMagic m_BonusGame;
	public CRiskGameUnicornMagic m_RiskGame;
	/// <summary>
	/// Free spins granted when a scatter win starts the bonus; a retrigger during the bonus adds
	/// this many to the spins left.
	/// </summary>
	public int BonusSpinCount = 10;
	public float BonusSetingIconTimeout = 0.25f;
	public float BonusPlayEffectTimeout = 0.3f;
	public float AutoSpinTimeout = 0.5f;
	public float ExitTimeout = 1.0f;
	/// <summary>
	/// Line lengths at which the win sound and effect step up: runs of up to 2 use the short clip,
	/// 3 to 4 the middle clip, and 5 or more the long clip with the WT_EXTRA effect.
	/// </summary>
	private int ShortWonEffectIconCount = 2;
	private int ExtraWonEffectIconCount = 5;
	private float WonEffectShowSecondTime = 1.0f;
	private float WonEffectTime = 2.0f;
	private float ExtraWonEffectTime = 4.0f;
	private float ScatterEffectTime = 6.0f;
	private float PlayWaitingEffectTime = 2.0f;

	/// <summary>
	/// Selects the highlight style; SetGreyscaleIconMode and SetDarkColor only gray or darken
	/// symbols while it equals ET_Grayscale.
	/// </summary>
	private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;
	
	//Audio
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

	//Data
	private ObscuredInt m_Credits = 0;
	//Spin
	private CReelUnicornMagic[] m_Reels;
	/// <summary>
	/// Both reel sets stay built for the whole scene; m_Reels points at whichever set
	/// SetCurrentReel chose last.
	/// </summary>
	private CReelUnicornMagic[] m_Reels_Base;
	private CReelUnicornMagic[] m_Reels_Bonus;
	//Win
	private CPayLine[] m_PayLines;
	/// <summary>
	/// Index into BetLineConfig for the per-line bet; in a tournament GetBetByIndex ignores it and
	/// returns the tournament bet.
	/// </summary>
	private ObscuredInt m_BetLineIndex = 0;
	private ObscuredInt m_ActivePayLinesCount = 0;
	private ObscuredInt m_WinSum = 0;
	private ObscuredBool m_IsBonusGameActive = false;
	private ObscuredInt m_BonusIconType = -1;
	private ObscuredInt m_BonusSpinCount = 0;
	/// <summary>
	/// True during the first pass through the won lines, when each line shows for its own full
	/// time; later passes use WonEffectShowSecondTime.
	/// </summary>
	private bool m_IsWonEffectShowFirstTime = true;

	//debug
	public GameObject DebugPanel;
	//------------------------------------------------------------------------------------------------------Base Variable
	private CSymbolUnicornMagic[,] m_Symbols;
	/// <summary>
	/// Symbols still moving in the current spin: StartSpin adds each reel's count and
	/// OnSymbolStopped takes one away, so zero or less means the reels are idle, which
	/// UpdateBetLineControls and OnTournamentTimeFinushed rely on.
	/// </summary>
	private int m_SpinedSymbolsCount;
	/// <summary>
	/// Landed symbol count per reel in the current spin; when it reaches SymbolsCount,
	/// OnSymbolFinished treats that reel as settled.
	/// </summary>
	private int[] m_SpinedReels;
	/// <summary>
	/// Per-row counters of how many pay line labels have already been placed on that row, so the
	/// next label can be offset away from the others.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;
	private int[] m_RightLabelPositionYOffsets;
	private List<CWonLineUnicornMagic> m_WonLines;
	/// <summary>
	/// Position in m_WonLines of the line whose highlight is showing now.
	/// </summary>
	private int m_WonLinesIndex;
	private bool m_IsWonEffectEnabled;
	/// <summary>
	/// Time since the last accepted button click; it starts at 0, so clicks in the first
	/// ButtonDisabledTime seconds of the scene are ignored too.
	/// </summary>
	private float m_ButtonDisabledTimeout = 0.0f;
	private float m_WonEffectTime;
	private float m_EffectTimeout;
	/// <summary>
	/// Set by a manual base-game spin so that Update shows the stop button after
	/// ShowStopSpinButtonTimeOut seconds.
	/// </summary>
	private bool m_CanShowStopSpinButton;
	private float m_ShowStopSpinButtonTime;
	private bool m_IsAutoSpin;
	/// <summary>
	/// Set when a bonus round ends, so the next Take or risk close shows one video ad and then
	/// clears it.
	/// </summary>
	private bool m_WasBonusGamePlaing = false;
	private bool m_IsRiskGameActive;
	private int m_ScatterCount;
	/// <summary>
	/// Allows the scatter suspense extension once per spin; StartSpin sets it, and both StopSpin
	/// and the first extension clear it.
	/// </summary>
	private bool m_CanContinueSpin;
	/// <summary>
	/// Keeps the Take/Risk blinking loop running; SetTakeRiskButtonSprite and PlayWaitingEffect do
	/// nothing once it is false.
	/// </summary>
	private bool m_IsWaitingEnabled;
	/// <summary>
	/// Handle to the scheduled repeat of PlayWaitingEffect, kept so that a restart can stop the old
	/// loop before starting a new one.
	/// </summary>
	private Coroutine m_WaitingCoroutine;
	private AudioSource m_Audio;
	private AudioSource m_BonusBackAudio;
	[HideInInspector]
	public AudioSource m_ButtonsAudio;
	
	//Tournaments
	public ObscuredBool m_IsTournamentActive = false;
	/// <summary>
	/// Bet per line used while a tournament runs; LoadPlayerStates takes it from the current
	/// tournament data.
	/// </summary>
	private int m_TournamentBet = 10;
	public CTournamentGame m_TournamentGame;
    //========================================================================================================Functions
	void Start()
	{
		// Caps the frame rate at 10 with vSync off while the scene loads; Init raises it to 40
		// with vSync on once setup is done.
		if (m_AdsSystem != null) {
			m_AdsSystem.ShowBanners();		
		}
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 10;

		GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;
		m_Audio = GetComponent<AudioSource> ();
		m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource> (); 
		m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource> ();

		// Spin randomness comes from UserManager, so the inspector values of these three fields
		// are replaced before any reel is moved.
		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

		// The crypto key must be set before LoadPlayerStates reads any ObscuredPrefs value.
		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
		LoadPlayerStates ();
		Init();
	}

	/// <summary>
	/// Pay lines are built first because SetBaseGameControlsVisible hides them; reels follow and
	/// pick their set from the bonus flag that LoadPlayerStates restored.
	/// </summary>
	void Init()
	{
		InitPayLines();
		InitReels();
		InitSymbols();
		
		m_BonusGame.Init(this);
		m_RiskGame.Init(this);
		m_TournamentGame.Init(this);

		m_MenuInfo.Init (this);
		SetBaseGameControlsVisible(!m_IsTournamentActive);

		// Resumes a saved bonus round by spinning at once if free spins remain; otherwise it drops
		// the stale bonus flag and returns to the base reels.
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
		if (m_IsTournamentActive) {
			m_TournamentGame.StartGame();
		}

		// A win saved outside the bonus but never taken is paid into credits on load; for example,
		// a saved WinSum of 40 with 1000 credits starts the scene at 1040 credits and a win of 0.
		if (!m_IsBonusGameActive && m_WinSum > 0) {
			m_Credits += m_WinSum;
			AddTournamentsScore(m_WinSum);
			m_WinSum = 0;
		}

		WinText.text = m_WinSum.ToString();
		CreditsText.text = m_Credits.ToString();
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		BetLineText.text = GetBet().ToString();
		UpdateBetLineControls();

		// This list is created only here, after the possible StartSpin above, which is why
		// HideAllWonEffects checks it for null.
		m_WonLines = new List<CWonLineUnicornMagic>();
		m_IsAutoSpin = false;
		m_ScatterCount = 0;
		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}
	//Update-------------------------------------------------------------------------------------------------------------
	void Update()
	{
		// Counts up the click debounce until it reaches ButtonDisabledTime; IsButtonClickEnabled
		// sets it back to 0 on each accepted click.
		if (m_ButtonDisabledTimeout < ButtonDisabledTime) 
		{
			m_ButtonDisabledTimeout += Time.deltaTime;
		}
		if (m_CanShowStopSpinButton) 
		{
			m_ShowStopSpinButtonTime += Time.deltaTime;
			if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut) {
				StopSpinButton.gameObject.SetActive (true);
				m_ShowStopSpinButtonTime = 0;
				m_CanShowStopSpinButton = false;
			}
		}

		// While highlights are cycling, each line stays up for m_EffectTimeout seconds before
		// HideWonEffect moves on to the next one.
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
	//SpinControl--------------------------------------------------------------------------------------------------------
	public void StartSpin()
	{
		// Resets the per-spin scatter tally and re-arms the one-time scatter suspense extension.
		m_ScatterCount = 0;
		m_CanContinueSpin = true;

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		// The cost depends on the mode: a bonus spin uses up one free spin, a tournament spin goes
		// to the tournament game, and a base spin deducts bet times active lines, for example 2 ×
		// 9 = 18 credits.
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
			CreditsText.text = m_Credits.ToString();
			m_WasBonusGamePlaing = false;
		}

		SpinButton.interactable = false;
		// The stop button is only offered on manual base-game spins, and only after a delay
		// counted in Update.
		if (!m_IsAutoSpin && !m_IsBonusGameActive) 
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0;
			AutoButton.gameObject.SetActive(true);
		}

		m_SpinedSymbolsCount = 0;
		int ReelsLength = m_Reels.Length;
		for (int i = 0; i < ReelsLength; i++) 
		{
			// Reels start in checking order, so with RightToLeft the last reel starts first, and
			// loop position i sets the start delay ReelDelayTime × i.
			int CurrentReelIndex = (int) CheckType == (int) ECheckPayLinesType.LeftToRight ?
				i :
				ReelsLength - 1 - i;
			int SpinedCount = Random.Range(RandMin, RandMax);
			// Random.Range(0, 100) gives 0 to 99, so a roll at or above the chance asks the reel
			// for an offset without a scatter.
			if (m_IsBonusGameActive && Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
			{
				SpinedCount = m_Reels[CurrentReelIndex].GetSpinOffsetWithoutScatter(SpinedCount);
			}
			// Each reel returns how many symbol moves it will report, and their total is what
			// OnSymbolStopped counts down to zero.
			m_SpinedSymbolsCount += m_Reels[CurrentReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, SpinedCount);
			m_SpinedReels[i] = 0;
		}
		UpdateBetLineControls ();
		// Saving here keeps the deducted bet and the spent free spin even if the scene closes
		// mid-spin.
		SavePlayerStates ();
		//play reel's sound
		if (!m_IsBonusGameActive) {
				m_Audio.PlayOneShot (ReelSpin);
		}
	}
	/// <summary>
	/// Ends the spin early: stops the spin sound, hides the button, blocks the scatter extension
	/// and tells every reel to stop; the scoring then runs through OnSymbolStopped as usual.
	/// </summary>
	public void StopSpin()
	{	
		//stop plaing sound
		m_Audio.Stop ();

		StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;
		foreach (CReelUnicornMagic Reel in m_Reels) 
		{
			Reel.StopSpin();
		}
	}
	//======================================================================================================SpinControl
	//Get--------------------------------------------------------------------------------------------------------------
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
	/// The index is only read outside tournaments, where it must be within BetLineConfig; in a
	/// tournament every index gives m_TournamentBet.
	/// </summary>
	public int GetBetByIndex(int BetIndex)
	{
		if (!m_IsTournamentActive) {
			return BetLineConfig [BetIndex];
		} else {
			return m_TournamentBet;
		}
	}
	public override bool IsBonusGameActive()
	{
		return m_IsBonusGameActive;
	}
	public void SetBonusIconType(ESymbolTypeUnicornMagic _BonusType)
	{
		m_BonusIconType = (int) _BonusType;
	}
	public ESymbolTypeUnicornMagic GetBonusIconType()
	{
		return (ESymbolTypeUnicornMagic) (int) m_BonusIconType;
	}
	public int GetBonusSpinCount()
	{
		return m_BonusSpinCount;
	}
	//Init-------------------------------------------------------------------------------------------------------------
	private void InitReels ()
	{
		// Both reel sets are set up with the same random shift range, parented under this object,
		// and stored by reel index.
		m_Reels_Base = new CReelUnicornMagic[CSlotMachineBase.ReelsCount];
		m_Reels_Bonus = new CReelUnicornMagic[CSlotMachineBase.ReelsCount];
		m_SpinedReels = new int[CSlotMachineBase.ReelsCount];
		for (int i = 0; i < CSlotMachineBase.ReelsCount; i++) 
		{
			CReelUnicornMagic Reel = BaseReel[i];
			Reel.Init(this, i);
			Reel.GetComponent<Transform>().SetParent(transform);
			int MoveOnRand = Random.Range(RandMin, RandMax);
			Reel.MoveOn(MoveOnRand);

			m_Reels_Base[i] = Reel;
		}
		for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
		{
			CReelUnicornMagic Reel = BonusReel[i];
			Reel.Init(this, i);
			Reel.GetComponent<Transform>().SetParent(transform);
			int MoveOnRand = Random.Range(RandMin, RandMax);
			Reel.MoveOn(MoveOnRand);

			m_Reels_Bonus[i] = Reel;
		}
		SetCurrentReel (m_IsBonusGameActive);
	}

	/// <summary>
	/// Sets the current reel.
	/// </summary>
	/// <param name="IsBonusGameActive">If set to <c>true</c> is bonus game active.</param>
	public void SetCurrentReel(bool IsBonusGameActive)
	{
		// Only the symbol objects are switched on or off, through SetVisibleStatusReel; the reels
		// themselves stay active.
		if (!IsBonusGameActive) 
		{
			Debug.Log ("SET BASE REELS");
			m_Reels = m_Reels_Base;
			SetVisibleStatusReel (m_Reels_Base, true);
			SetVisibleStatusReel (m_Reels_Bonus, false);
		} 
		else 
		{
			Debug.Log ("SET BONUS REELS");
			m_Reels = m_Reels_Bonus;
			SetVisibleStatusReel (m_Reels_Base, false);
			SetVisibleStatusReel (m_Reels_Bonus, true);
		}
	}
	/// <summary>
	/// Turns on or off every symbol GameObject of each reel in the list.
	/// </summary>
	private void SetVisibleStatusReel(CReelUnicornMagic[] ReelList, bool IsVisible)
	{
		foreach (CReelUnicornMagic Reel in ReelList) 
		{
			foreach (CSymbolUnicornMagic Symbol in Reel.m_Symbols) 
			{
				Symbol.gameObject.SetActive (IsVisible);
			}
		}
	}

	/// <summary>
	/// Zeroes the label counters for each row, then creates one CPayLine per configured line,
	/// giving each its index, the line count, its color and its cells.
	/// </summary>
	private void InitPayLines()
	{
		m_LeftLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		m_RightLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		for (int i = 0; i < CSlotMachineBase.SymbolsCount; i++)
		{
			m_LeftLabelPositionYOffsets[i] = 0;
			m_RightLabelPositionYOffsets[i] = 0;
		}

		int LinesCount = PayLinesConfig.GetLinesCount ();
		m_PayLines = new CPayLine[LinesCount];
		for (int i = 0; i < LinesCount; i++) 
		{
			CPayLine PayLine = Instantiate(PayLineBase);
			PayLine.Init(this, i, LinesCount,
				PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i),
				false,
				PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX,
				true, true);

			PayLine.GetComponent<Transform>().SetParent(transform);
			m_PayLines[i] = PayLine;
		}
	}
	/// <summary>
	/// Builds a new pay line through the scatter cells, with index 0, count 0 and the scatter flag
	/// set; CheckPayLines calls it for each qualifying scatter win.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		CPayLine ScatterLine = Instantiate(PayLineBase);
		ScatterLine.Init(this, 0, 0,
			PayLinesConfig.GetScatterColor(), _Cells.ToArray(),
			true,
			PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX,
			true, true);
		
		ScatterLine.GetComponent<Transform>().SetParent(transform);

		return ScatterLine;
	}
	/// <summary>
	/// Grid of landed symbols by reel and row; OnSymbolFinished fills it during a spin, and scoring
	/// and highlights read it.
	/// </summary>
	private void InitSymbols()
	{
		m_Symbols = new CSymbolUnicornMagic[CSlotMachineBase.ReelsCount, CSlotMachineBase.SymbolsCount];
	}
	//Callback---------------------------------------------------------------------------------------------------------
	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolUnicornMagic _Symbol)
	{
		// Symbols landing outside the visible rows are ignored; each visible one is stored at its
		// cell and counted toward its reel being settled.
		if (_SymbolIndex >= 0 &&
		    _SymbolIndex < CSlotMachineBase.SymbolsCount)
		{
			m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
			m_SpinedReels [_ReelIndex]++;
			if (_Symbol.GetSymbolType() == ESymbolTypeUnicornMagic.ST_SCATTER) {
				m_ScatterCount++;
			}
			int ReelsLength = m_Reels.Length;
			if (m_SpinedReels [_ReelIndex] == CSlotMachineBase.SymbolsCount) {
				bool HasScatterSymbol = false;
				for (int i = 0; i < CSlotMachineBase.SymbolsCount; i++) {
					if (m_Symbols [_ReelIndex, i].GetSymbolType () == ESymbolTypeUnicornMagic.ST_SCATTER) {
						HasScatterSymbol = true;
						break;
					}
				}
				//stoped reel with scatter's sound
				bool IsExtraBonusLength = HasScatterSymbol && m_ScatterCount + ReelsLength - _ReelIndex - 1 >= 3;
				AudioClip DelayReelStopClip = IsExtraBonusLength ? Scatters [m_ScatterCount - 1] : ReelStop;
				m_Audio.PlayOneShot (DelayReelStopClip);

				// Once two scatters are showing and reels remain, each later reel spins longer,
				// with times of ScatterSpinTime, 1.5×, 2× and so on (1.5 s, 2.25 s, 3 s at the
				// default 1.5), and the bonus spin sound starts after the stop clip has played.
				if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < ReelsLength - 1) {					

					StartCoroutine (DelayAction (DelayReelStopClip.length, delegate {
							m_Audio.Stop();
							m_Audio.PlayOneShot (ReelSpinBonus);						
					}));
					float SpinTime = this.ScatterSpinTime;
					for (int i = _ReelIndex; i < ReelsLength - 1; i++) {
						m_Reels [i + 1].СontinueSpin (SpinTime, this.ScatterSpinSpeed);
						SpinTime += this.ScatterSpinTime / 2;
					}
					m_CanContinueSpin = false;
				}
			}
		}
	}
	/// <summary>
	/// Runs scoring only after the last moving symbol stops, and waits the length of the reel stop
	/// clip first so the sound can finish.
	/// </summary>
	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolUnicornMagic _Symbol)
	{
		m_SpinedSymbolsCount--;
		if (m_SpinedSymbolsCount > 0)
			return;
		m_Audio.Stop();

		//Start reel stop
		StartCoroutine (DelayAction (ReelStop.length, delegate {
			CheckPayLines();
			StopSpinButton.gameObject.SetActive(false);
			m_CanShowStopSpinButton = false;
		}));
	}
	//Bonus
	public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
	{
		// Called when the bonus panel closes: a finished bonus clears the bonus state, allows an
		// ad and starts the Take/Risk blinking; an unfinished one starts the next spin, after a
		// zero-length delay if the bonus was already running.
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
			SetBonusIconType(ESymbolTypeUnicornMagic.ST_INVALID);
			PlayWaitingTakeWon();
		} 
		else 
		{
			if (WasBonusGameActive) 
			{
				float CoroutineTime = CheckBonusGameIcon();
				StartCoroutine (DelayAction (CoroutineTime, delegate {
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
	/// Locks Take and Risk while a chosen card is being resolved; OnRiskGameFinished unlocks them
	/// as needed.
	/// </summary>
	public void OnRiskGameCardSelected()
	{
		TakeButton.interactable = false;
		RiskButton.interactable = false;
	}
	/// <summary>
	/// A loss zeroes the win and leaves only the close button; a win doubles it, for example 40
	/// becomes 80; a dead heat keeps it unchanged but still allows Take.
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
			//Lose code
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
	/// <summary>
	/// After the risk panel closes, checks whether the player can still afford a spin and whether
	/// the tournament may go on.
	/// </summary>
	public void OnRiskGameHided()
	{
		CheckCredits();
		CheckTournamentsGame();
	}
	//ButtonUIControl--------------------------------------------------------------------------------------------------
	public override void ExitToLobby()
	{
		// The scene change waits ExitTimeout seconds so the close sound can play, and ads are shut
		// down before leaving.
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine (DelayAction (ExitTimeout, delegate {
			if (m_AdsSystem != null) {
				m_AdsSystem.Shutdown();		
			}	
			SceneManager.LoadScene("Lobby");		
		}));
	}
	public override void ExitToFreeCredits()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine (DelayAction (ExitTimeout, delegate {
			if (m_AdsSystem != null) {
				m_AdsSystem.Shutdown();		
			}	
			// Records this scene as the one to return to before opening the free credits scene.
			UserManager.Instance.SetPreviorsScene("Slot1");		
			SceneManager.LoadScene("FreeCredits");		
		}));
	}
	public override void ExitToTournaments()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine (DelayAction (ExitTimeout, delegate {
			if (m_AdsSystem != null) {
				m_AdsSystem.Shutdown();		
			}	
			SceneManager.LoadScene("TournamentsMenu");
		}));
	}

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
	/// Debug shortcut: grants 5 free spins and opens the bonus panel the same way a scatter win
	/// does in HideWonEffect.
	/// </summary>
	public void OnCheatBonusButtonClick()
	{
		m_BonusSpinCount = 5;
		m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
		if (m_IsTournamentActive && !m_IsBonusGameActive) {
			m_TournamentGame.SetUIVisible (false, true);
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
	/// Auto mode removes manual control; the next spin starts from CheckPayLines or HideWonEffect
	/// once the current result has been handled.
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
	/// If highlights are still showing, leaving auto mode hands the current win back to the player
	/// through Take, Risk and Spin.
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
	/// An open risk game is closed first, so the win taken is the amount left after any doubling.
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
	/// Stops the blinking and the highlights before the risk panel opens, and keeps Risk locked
	/// while it is open.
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
	/// Resets Take and Risk to hidden but clickable for the next win; after a bonus, this is one of
	/// the places an ad may show.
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
	/// Adds the pending win to credits; the sound, text update, tournament score and save only
	/// happen when there was a positive win, and the affordability and tournament checks run either
	/// way.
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

			SavePlayerStates ();
		}

		CheckCredits();
		CheckTournamentsGame();
	}
	/// <summary>
	/// Lowers the bet, then the line count, until a spin fits in credits plus the pending win. For
	/// example, with bets {1,2,5,10} at index 3, 9 lines and a bank of 30, the bet drops to 2 and
	/// 18 fits, so 9 lines stay. If not even one line fits, the game ends.
	/// </summary>
	private bool CheckCredits()
	{
		if (m_IsTournamentActive) {
			return true;
		}

		bool CheckCredits = false;
		int MaxBank = m_Credits + m_WinSum;
		// Index 0 is accepted even when it is too costly, so the line loop below decides whether
		// the game can continue.
		for (int i = m_BetLineIndex; i >= 0; i--)
		{
			if (GetBetByIndex(i) * m_ActivePayLinesCount <= MaxBank || i == 0) 
			{
				m_BetLineIndex = i;
				break;
			}
		}
		for (int i = m_ActivePayLinesCount; i >= 1; i--)
		{
			if (GetBet() * i <= MaxBank) 
			{
				m_ActivePayLinesCount = i;
				CheckCredits = true;
				break;
			}
		}
		UpdateBetLineControls();

		if (!CheckCredits)
		{
			GameOver();
			return false;
		}
		return true;
	}
	/// <summary>
	/// Locks every control and shows either the normal game-over menu or the tournament result with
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
		if (!m_IsTournamentActive) {
			m_MenuInfo.ShowGameOverMenu ();		
		} else {
			m_TournamentGame.GameOver();
			m_MenuInfo.ShowTournamentOverMenu (m_TournamentGame.GetScore());
		}
	}
	//UI---------------------------------------------------------------------------------------------------------------
	private void SetActivePayLinesCount(int _Count)
	{
		// A click refused by the debounce, or a count outside 1 to the number of lines, changes
		// nothing.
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

		// Lines are hidden using the old count and then shown using the new one, so lowering the
		// count removes the extra lines.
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
		SavePlayerStates ();
	}
	/// <summary>
	/// Shares the debounce and range guard of SetActivePayLinesCount, with BetLineConfig setting
	/// the valid range.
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
		SavePlayerStates ();
	}
	/// <summary>
	/// Raising lines or bet is allowed only if the new total still fits in credits. All four
	/// buttons stay locked during auto-spin, bonus, highlights, risk, spinning, or while a win is
	/// unclaimed.
	/// </summary>
	private void UpdateBetLineControls()
	{
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		LinesText.text = m_ActivePayLinesCount.ToString();
		BetLineText.text = GetBet().ToString();

		bool CanIncreaseLines = m_ActivePayLinesCount < m_PayLines.Length &&
			!(GetBet() * (m_ActivePayLinesCount + 1) > m_Credits);
		bool CanIncreaseBetLine = m_BetLineIndex < BetLineConfig.Length - 1 &&
			!(GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount > m_Credits);
		bool CanClickControlButton = !m_IsAutoSpin &&
			!m_IsBonusGameActive &&
			!m_IsWonEffectEnabled &&
			!m_IsRiskGameActive &&
			m_SpinedSymbolsCount <= 0 &&
			m_WinSum == 0;

		IncLinesButton.interactable = CanClickControlButton && CanIncreaseLines;
		IncBetLineButton.interactable = CanClickControlButton && CanIncreaseBetLine;
		DecLinesButton.interactable = CanClickControlButton && m_ActivePayLinesCount > 1;
		DecBetLineButton.interactable = CanClickControlButton && m_BetLineIndex > 0;

		// Lines above the active count are always hidden here, so they stay hidden after the
		// counts change.
		for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
		{
			m_PayLines[i].HideLine();
		}
	}
	
	/// <summary>
	/// Tournaments hide the base bet and credit panel and all pay lines.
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
				m_PayLines[i].HideLine ();
			}
		}
	}

	/// <summary>
	/// The pay table refreshes only when the info menu is showing; otherwise it is left alone.
	/// </summary>
	private void TryUpdateMenuInfo()
	{
		if (!m_MenuInfo.isActiveAndEnabled)
		{
			return;
		}
		m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
	}
	//Slot-------------------------------------------------------------------------------------------------------------
	public override Vector2 CoordToPos (Vector2 _Coord)
	{
		// Centres the grid on the origin using integer halves; if there were 5 reels, column 0
		// would sit at −2 × 1.4 = −2.8 and column 2 at 0.
		Vector2 TargetPos = new Vector2(
			(_Coord.x - CSlotMachineBase.ReelsCount / 2) * CellSize.x,
			(_Coord.y - CSlotMachineBase.SymbolsCount / 2) * CellSize.y);

		return TargetPos;
	}
	/// <summary>
	/// Each call for a row uses the next counter value, so labels fan out around the row center: 0,
	/// −1, +1, −2, +2 steps of CellSize.y / LabelOnSymbol. Count 3 becomes −4, and −4 / 2 = −2
	/// steps of 0.257.
	/// </summary>
	public override float GetLeftLabelPositionYOffset (int _SymbolIndex)
	{
		float Koof = CellSize.y / LabelOnSymbol;

		int Index = m_LeftLabelPositionYOffsets[_SymbolIndex];
		m_LeftLabelPositionYOffsets[_SymbolIndex] = Index + 1;
		if (Index % 2 != 0)
		{
			Index = -Index - 1;
		}
		return Index / 2 * Koof;
	}
	/// <summary>
	/// Same fan-out as the left side, with its own per-row counters.
	/// </summary>
	public override float GetRightLabelPositionYOffset (int _SymbolIndex)
	{
		float Koof = CellSize.y / LabelOnSymbol;
		int Index = m_RightLabelPositionYOffsets[_SymbolIndex];
		m_RightLabelPositionYOffsets[_SymbolIndex] = Index + 1;
		if (Index % 2 != 0)
		{
			Index = Index * -1 - 1;
		}
		return Index / 2 * Koof;
	}

	/// <summary>
	/// Bonus spins pay three times the normal amount. Each active line is read from its first cell
	/// in checking order and extends while symbols match or are wild, stopping at any scatter.
	/// </summary>
	private void CheckPayLines()
	{
		int DoubleSymbolPrice = IsBonusGameActive() ? 3 : 1;
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();

		for (int i = 0; i < m_ActivePayLinesCount; i++)
		{
			List<int> AllLineSymbolIndexes = new List<int>();
			List<CSymbolUnicornMagic> AllLineSymbols = new List<CSymbolUnicornMagic>();
			List<int> SubLineSymbolIndexes = new List<int>();
			List<CSymbolUnicornMagic> SubLineSymbols = new List<CSymbolUnicornMagic>();
			Vector2[] Cells = PayLinesConfig.GetLineCells(i);

			int Y = (int) CheckType == (int) ECheckPayLinesType.LeftToRight ?
				0 :
				Cells.Length - 1;
			bool IsHasWild = false;
			CSymbolUnicornMagic Symbol = m_Symbols[(int) Cells[Y].x, (int) Cells[Y].y];
			ESymbolTypeUnicornMagic FirstSymbolType = Symbol.GetSymbolType();
			// INVALID marks a line that has so far shown only wilds; the first non-wild symbol
			// after them sets the type the line pays for.
			ESymbolTypeUnicornMagic CurrSymbolType = FirstSymbolType == ESymbolTypeUnicornMagic.ST_WILD ?
				ESymbolTypeUnicornMagic.ST_INVALID :
				FirstSymbolType;

			AllLineSymbolIndexes.Add(Y);
			AllLineSymbols.Add(Symbol);
			if (FirstSymbolType == ESymbolTypeUnicornMagic.ST_WILD)
			{
				SubLineSymbolIndexes.Add(Y);
				SubLineSymbols.Add(Symbol);
				IsHasWild = true;
			}

			for (int j = 1; j < Cells.Length; j++)
			{
				int CurrentY = (int) CheckType == (int) ECheckPayLinesType.LeftToRight ?
					j :
					Y - j;
				CSymbolUnicornMagic NextSymbol = m_Symbols[(int)Cells[CurrentY].x, (int)Cells[CurrentY].y];
				ESymbolTypeUnicornMagic NextSymbolType = NextSymbol.GetSymbolType();

				if (NextSymbolType == ESymbolTypeUnicornMagic.ST_SCATTER ||
				    CurrSymbolType == ESymbolTypeUnicornMagic.ST_SCATTER)
				{
					break;
				}
				if (CurrSymbolType != ESymbolTypeUnicornMagic.ST_INVALID &&
					CurrSymbolType != NextSymbolType &&
					NextSymbolType != ESymbolTypeUnicornMagic.ST_WILD)
				{
					break;
				}
				if (NextSymbolType != ESymbolTypeUnicornMagic.ST_WILD)
				{
					CurrSymbolType = NextSymbolType;
					Symbol = NextSymbol;
				}
				else
				{
					IsHasWild = true;
				}
				AllLineSymbolIndexes.Add(CurrentY);
				AllLineSymbols.Add(NextSymbol);
				// The wild-only sub-line grows only while every earlier cell was wild, since only
				// then does its count equal j; it is the leading run of wilds.
				if (NextSymbolType == ESymbolTypeUnicornMagic.ST_WILD &&
				    SubLineSymbolIndexes.Count == j)
				{
					SubLineSymbolIndexes.Add(CurrentY);
					SubLineSymbols.Add(NextSymbol);
				}
			}

			int AllCount = AllLineSymbolIndexes.Count;
			// Symbol is the last non-wild symbol of the run, or the first wild if the run is all
			// wilds. Without wilds, the sub-line minimum is the reel count, so a zero count never
			// qualifies.
			int AllMinSize = Symbol.GetMinSize();
			int SubCount = SubLineSymbolIndexes.Count;
			int SubMinSize = GetReelsCount();
			if (SubCount != 0)
			{
				SubMinSize = SubLineSymbols[0].GetMinSize();
			}

			if (AllCount < AllMinSize && SubCount < SubMinSize)
			{
				continue;
			}

			// Any wild in the run doubles the full-run pay. For example, W W A A then B at bet 2
			// scores A.GetCost(4) × 2 × 2 against W.GetCost(2) × 2, and a tie pays the wild
			// sub-line.
			int WildKoof = IsHasWild ? 2 : 1;
			int AllSymbolGain = Symbol.GetCost(AllCount) * GetBet() * WildKoof * DoubleSymbolPrice;
			int SubSymbolGain = 0;
			if (SubCount != 0) {
				SubSymbolGain = SubLineSymbols [0].GetCost (SubCount) * GetBet () * DoubleSymbolPrice;
			}
			
			float CurrentWonEffectTime = WonEffectTime;
			EWonType CurrentWonType = EWonType.WT_BASE;
			// An all-wild run is mapped to ST_WILD so that its integer value can index the win
			// sound lists.
			if (CurrSymbolType == ESymbolTypeUnicornMagic.ST_INVALID) CurrSymbolType = ESymbolTypeUnicornMagic.ST_WILD;
			AudioClip CurrentEffect = IconsWonShort [(int) CurrSymbolType];

			if (AllSymbolGain > SubSymbolGain) 
			{
				if (AllCount > ShortWonEffectIconCount && AllCount < ExtraWonEffectIconCount)
				{
					CurrentWonEffectTime = WonEffectTime;
					CurrentWonType = EWonType.WT_BASE;
					CurrentEffect = IconsWonMiddle [(int) CurrSymbolType];
				}
				else if (AllCount >= ExtraWonEffectIconCount)
				{
					CurrentWonEffectTime = ExtraWonEffectTime;
					CurrentWonType = EWonType.WT_EXTRA;
					CurrentEffect = IconsWonLong [(int) CurrSymbolType];
				}
				SetGreyscaleIconMode();
				foreach (CSymbolUnicornMagic LineSymbol in AllLineSymbols)
				{
					LineSymbol.ShowWonEffect(CurrentWonType);
				}
				m_WonLines.Add(new CWonLineUnicornMagic(AllSymbolGain,
					m_PayLines[i], 
					AllLineSymbolIndexes,
					AllLineSymbols,
					CurrentWonEffectTime,
					CurrentWonType,
					m_Audio,
					CurrentEffect));
				m_WinSum += AllSymbolGain;
				
			} 
			else 
			{
				SetGreyscaleIconMode();
				// The wild sub-line win uses the fixed entry 11 of each sound list, stepped up by
				// sub-line length like the full-run case.
				AudioClip CurrentSubEffect =  IconsWonShort [11];
				if (SubCount > ShortWonEffectIconCount && SubCount < ExtraWonEffectIconCount) {
					CurrentSubEffect = IconsWonMiddle[11];
				} else if (SubCount >= ExtraWonEffectIconCount) {
					CurrentSubEffect = IconsWonLong[11];
				}

				foreach (CSymbolUnicornMagic LineSymbol in AllLineSymbols)
				{
					LineSymbol.ShowWonEffect(EWonType.WT_BASE);
				}
				m_WonLines.Add(new CWonLineUnicornMagic (SubSymbolGain, 
					m_PayLines [i], 
					SubLineSymbolIndexes,
					SubLineSymbols,
					WonEffectTime, 
					EWonType.WT_BASE, m_Audio,CurrentSubEffect));
				m_WinSum += SubSymbolGain;
			}
		}

		// Scatters are counted over the whole grid, not along a line, and they pay bet × active
		// lines, so 3 scatters at bet 2 on 9 lines pay GetCost(3) × 18.
		List<Vector2> ScatterLineCells = new List<Vector2>();
		List<int> ScatterLineSymbolIndexes = new List<int>();
		List<CSymbolUnicornMagic> ScatterLineSymbols = new List<CSymbolUnicornMagic>();
		int NextAddIndex = 0;
		for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
		{
			for (int j = 0; j < CSlotMachineBase.SymbolsCount; j++)
			{
				CSymbolUnicornMagic CurrentSymbol = m_Symbols[i, j];
				if (CurrentSymbol.GetSymbolType() != ESymbolTypeUnicornMagic.ST_SCATTER)
				{
					continue;
				}
				ScatterLineCells.Add(new Vector2(i, j));
				ScatterLineSymbols.Add(CurrentSymbol);
				ScatterLineSymbolIndexes.Add(NextAddIndex++);
			}
		}
		if (ScatterLineSymbols.Count > 0 &&
		    ScatterLineSymbols[0].GetMinSize() <= NextAddIndex)
		{
			SetGreyscaleIconMode();
			CPayLine ScatterPayLine = CreateScatterLine(ScatterLineCells);
			int ScatterSymbolGain = ScatterLineSymbols[0].GetCost(NextAddIndex)
				* GetBet()
				* m_ActivePayLinesCount
				* DoubleSymbolPrice;
			AudioClip CurrentEffect = NextAddIndex >= 3 ? IconsWonScatterLong : IconsWonScatter;
			// Three or more scatters are stored as a WT_SCATTER line and lock Take and Risk,
			// because HideWonEffect starts the bonus when that line finishes. Being added after
			// all paylines, it is always the last won line.
			if (NextAddIndex >= 3)
			{
				m_WonLines.Add(new CWonLineUnicornMagic (ScatterSymbolGain, 
					ScatterPayLine, 
					ScatterLineSymbolIndexes,
					ScatterLineSymbols,
					ScatterEffectTime,
					EWonType.WT_SCATTER, m_Audio, CurrentEffect));
				TakeButton.interactable = false;
				RiskButton.interactable = false;
			}
			else
			{
				m_WonLines.Add(new CWonLineUnicornMagic (ScatterSymbolGain, 
					ScatterPayLine, 
					ScatterLineSymbolIndexes,
					ScatterLineSymbols,
					ScatterEffectTime,
					EWonType.WT_BASE, m_Audio, CurrentEffect));
				foreach (CSymbolUnicornMagic LineSymbol in ScatterLineSymbols)
				{
					LineSymbol.ShowWonEffect(EWonType.WT_BASE);
				}
			}
			m_WinSum += ScatterSymbolGain;
		}
		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);
		SavePlayerStates ();

		// Outside tournaments, an unaffordable next spin ends the game here, with the pending win
		// already counted toward the check.
		if (!m_IsTournamentActive && !CheckCredits())
		{
			return;
		}
		if (m_IsBonusGameActive)
		{
			m_BonusGame.SetWinText(m_WinSum);
		}
		if (m_WonLines.Count == 0 && !CheckTournamentsGame())
		{
			return;
		}

		// With no win in manual mode, re-enabling Spin is the only follow-up. A bonus spin without
		// a win goes to the next free spin, and auto mode banks the result and spins again after
		// AutoSpinTimeout.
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
		else if (m_IsBonusGameActive)
		{
			float CoroutineTime = CheckBonusGameIcon();
			StartCoroutine (DelayAction (CoroutineTime, delegate {
				OnBonusEffectFinished();
			}));
		}
		else if (m_IsAutoSpin)
		{
			TakeWin();
            StartCoroutine(DelayAction(AutoSpinTimeout, delegate
            {
                StartSpin();
            }));
        }
	}


	/// <summary>
	/// Grays every landed symbol only when the first win of a spin is found, because m_WonLines is
	/// still empty then; later wins skip it.
	/// </summary>
	private void SetGreyscaleIconMode()
	{
		if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0 )
			return;

		foreach (CSymbolUnicornMagic Symbol in m_Symbols) 
		{
			if (Symbol != null) 
			{
				Symbol.SetGrayScaleMode();
			}
		}

	}

	/// <summary>
	/// Restarts the highlight cycle at the first won line and pauses the bonus music until the
	/// cycle ends.
	/// </summary>
	private void ShowAllWonEffects()
	{
		m_IsWonEffectEnabled = true;
		m_WonEffectTime = 0;
		m_WonLinesIndex = 0;

		if (m_IsBonusGameActive) {
			m_BonusBackAudio.Pause ();
		}

		ShowWonEffect();
	}
	/// <summary>
	/// Stops sounds and resets every line, symbol and won line; it checks for null because it can
	/// run before any symbol has landed or before Init creates m_WonLines.
	/// </summary>
	private void HideAllWonEffects()
	{
		if (m_Audio.isPlaying) 
		{
			m_Audio.Stop();
		}
		foreach (CPayLine Line in m_PayLines)
		{
			Line.HideOutLines();
			Line.SetLabelBaseColor();
		}
		foreach (CSymbolUnicornMagic Symbol in m_Symbols)
		{
			if (Symbol != null)
			{
				Symbol.SetBaseColor();
				Symbol.HideWonEffect();
			}
		}
		if (m_WonLines != null)
		{
			foreach (CWonLineUnicornMagic WonLine in m_WonLines)
			{
				WonLine.HideWonEffect(false);
			}
		}
	}

	/// <summary>
	/// Dims the board, then shows the current line for its own time on the first pass, or for
	/// WonEffectShowSecondTime on later passes. A scatter line first clears the effects on every
	/// symbol.
	/// </summary>
	private void ShowWonEffect()
	{
		SetDarkColor();
		CWonLineUnicornMagic CurrWonLine = m_WonLines[m_WonLinesIndex];

		m_EffectTimeout = m_IsWonEffectShowFirstTime ?
			CurrWonLine.GetShowTime() :
			WonEffectShowSecondTime;

		if (CurrWonLine.IsScatter())
		{
			foreach (CSymbolUnicornMagic Symbol in m_Symbols)
			{
				Symbol.HideWonEffect();
			}
		}

		CurrWonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}
	/// <summary>
	/// Called by Update when a highlight times out. It moves to the next won line, and after the
	/// last one decides what follows: the bonus for a scatter, the next free spin, an auto spin, or
	/// another shorter pass with Take/Risk blinking.
	/// </summary>
	private void HideWonEffect()
	{
		m_WonEffectTime = 0;
		bool IsCurrentWonScatter = m_WonLines[m_WonLinesIndex].IsScatter();
		m_WonLines[m_WonLinesIndex].HideWonEffect(false);

		m_WonLinesIndex++;
		if (m_WonLinesIndex < m_WonLines.Count)
		{
			ShowWonEffect();
			return;
		}
		m_IsWonEffectEnabled = false;
		bool IsWonEffectShowFirstTime = m_IsWonEffectShowFirstTime;
		m_IsWonEffectShowFirstTime = false;
		m_WonLinesIndex = 0;
		foreach (CPayLine Line in m_PayLines)
		{
			Line.HideOutLines();
			Line.SetLabelBaseColor();
		}
		if (m_IsBonusGameActive) {
			m_BonusBackAudio.Play ();
		}
		// Only the last line is checked for a scatter because CheckPayLines adds the scatter line
		// after all paylines. A new bonus sets the spin count, a retrigger adds to it, and the
		// panel opens before the flag is set.
		if (IsCurrentWonScatter)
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
			if (m_IsTournamentActive && !m_IsBonusGameActive) {
				m_TournamentGame.SetUIVisible (false, true);
			}
			m_IsBonusGameActive = true;
			SavePlayerStates();
		}
		else if (m_IsBonusGameActive)
		{
			float CoroutineTime = CheckBonusGameIcon();

			StartCoroutine (DelayAction (CoroutineTime, delegate {
				OnBonusEffectFinished();
			}));
		}
		else if (m_IsAutoSpin)
		{
			TakeWin();
			if (!CheckTournamentsGame()) {
				return;
			}
            StartCoroutine(DelayAction(AutoSpinTimeout, delegate
            {
                StartSpin();
            }));
        }
		else
		{
			ShowAllWonEffects();
			if (IsWonEffectShowFirstTime) {
				PlayWaitingTakeWon ();
			}
		}
	}
	/// <summary>
	/// Darkens all symbols in grayscale mode, and always darkens the pay line labels.
	/// </summary>
	private void SetDarkColor()
	{
		if ((int)m_CheatEffectType==(int)EEffectType.ET_Grayscale) 
		{
			foreach (CSymbolUnicornMagic Symbol in m_Symbols) 
			{
				Symbol.SetDarkColor ();
			}
		}
		foreach (CPayLine Line in m_PayLines)
		{
			Line.SetLabelDarkColor();
		}
	}
	/// <summary>
	/// Opens the panel in its finished state, clears the free spins and offers Take or Risk for the
	/// bonus total.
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
	//Other------------------------------------------------------------------------------------------------------------
	private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		// Waits the given number of seconds, then invokes the callback; it is used for every timed
		// step in this class.
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}
	/// <summary>
	/// Saves state and returns a delay of 0, so callers start the next bonus step on the next
	/// frame.
	/// </summary>
	private float CheckBonusGameIcon()
	{
		SavePlayerStates();

		return 0;
	}
	/// <summary>
	/// Starts another free spin while spins remain, otherwise ends the bonus round.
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
	/// Enables Take and Risk and restarts the blinking loop; stopping the old repeat first prevents
	/// two loops from running at once.
	/// </summary>
	private void PlayWaitingTakeWon()
	{
		TakeButton.interactable = true;
		RiskButton.interactable = true;
		m_IsWaitingEnabled = true;
		if (m_WaitingCoroutine != null) {
			StopCoroutine (m_WaitingCoroutine);
		}
		PlayWaitingEffect ();
	}

	/// <summary>
	/// Plans four sprite swaps at quarters of PlayWaitingEffectTime (0, 0.5, 1.0 and 1.5 s at the
	/// default 2 s), alternating between highlighting Take and Risk. It then plays the waiting
	/// sound and schedules itself again after the full period.
	/// </summary>
	private void PlayWaitingEffect()
	{
		if (!m_IsWaitingEnabled) {
			return;
		}
		float DeltaTime = 0;
		for (int i = 0; i < 4; i++) {
			DeltaTime = (PlayWaitingEffectTime / 4) * i;
			// Declared inside the loop, so each delayed callback keeps its own on/off value.
			bool TakeButtonEnabled = i % 2 == 0;
			StartCoroutine (DelayAction (DeltaTime, delegate {
				SetTakeRiskButtonSprite(TakeButtonEnabled, !TakeButtonEnabled);
			}));
		}

		m_Audio.PlayOneShot (WaitingTakeWon);

		m_WaitingCoroutine = StartCoroutine (DelayAction (PlayWaitingEffectTime, delegate {
			PlayWaitingEffect();
		}));
	}
	/// <summary>
	/// Both sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite ignores
	/// calls once waiting is off; swaps that are already scheduled are then ignored.
	/// </summary>
	private void StopWaitingEfect()
	{
		SetTakeRiskButtonSprite (true, true);
		m_IsWaitingEnabled = false;
	}
	/// <summary>
	/// Ignored unless blinking is active, so swaps that fire late cannot change the sprites after
	/// Take or Risk was pressed.
	/// </summary>
	private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
	{
		if (!m_IsWaitingEnabled) {
			return;
		}

		TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
		RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
	}

	/// <summary>
	/// Base-game bonus state goes to ObscuredPrefs, and lines, bet, win and credits go through
	/// UserManager; a tournament stores win and bonus state with the tournament game and leaves the
	/// base save untouched.
	/// </summary>
	public override void SavePlayerStates()
	{
		if (!m_IsTournamentActive) {
			ObscuredPrefs.SetBool ("IsBonusGameActive", m_IsBonusGameActive);
			ObscuredPrefs.SetInt ("BonusIconType", m_BonusIconType);
			ObscuredPrefs.SetInt ("BonusSpinCount", m_BonusSpinCount);
			ObscuredPrefs.Save ();

			UserManager.Instance.SetLinesCount ((int)m_ActivePayLinesCount);
			UserManager.Instance.SetBetIndex ((int)m_BetLineIndex);
			UserManager.Instance.SetWinSum (m_WinSum);
			UserManager.Instance.SaveUserStates((int)m_Credits);
		} else {
			m_TournamentGame.SavePlayerStates((int)m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
		}
	}
	/// <summary>
	/// The line count is always loaded as UserManager.Instance.MaxLines. A tournament starts from
	/// DefaultCredits and bet index 0 and restores its bet, pending win, bonus state and progress
	/// from the current tournament data.
	/// </summary>
	private void LoadPlayerStates()
	{
		m_IsTournamentActive = ObscuredPrefs.GetBool ("IsTournamentActive");
        if (!m_IsTournamentActive)
        {
            m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
            m_ActivePayLinesCount = UserManager.Instance.MaxLines;
            m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
            m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;

            m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
            m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : -1;
            m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
        }else {
			CCurrentTournamentData Data = UserManager.Instance.GetCurrentTournament ();
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;
			m_TournamentBet = Data.m_Bet;
			m_WinSum = Data.m_WinSum;
			m_IsBonusGameActive = Data.m_IsBonusGameActive;
			m_BonusIconType = Data.m_BonusIconType;
			m_BonusSpinCount = Data.m_BonusSpinCount;

			m_TournamentGame.LoadPlayerStates(Data.m_ID, Data.m_Score, Data.m_SpinCount, Data.m_TimeLeft);
		}
	}

	/// <summary>
	/// Shows at most one video ad per finished bonus round and clears the flag first.
	/// </summary>
	private void TryShowVideoAds()
	{
		if (!m_WasBonusGamePlaing)
			return;

		m_WasBonusGamePlaing = false;
		if (m_AdsSystem != null) {
			m_AdsSystem.ShowVideo();		
		}	
	}

    /// <summary>
    /// Accepts a click only if ButtonDisabledTime has passed since the last accepted one, and
    /// restarts the timer when it accepts.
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

	//Tournament
	private void SetTournamentsWin(int _Win)
	{
		// Does nothing outside a tournament; otherwise passes the current pending win to the
		// tournament game.
		if (!m_IsTournamentActive)
			return;
		
		m_TournamentGame.SetWin (_Win);
	}
	/// <summary>
	/// Adds banked winnings to the tournament score; outside a tournament it does nothing.
	/// </summary>
	private void AddTournamentsScore(int _Score)
	{
		if (!m_IsTournamentActive)
			return;
		
		m_TournamentGame.AddScore (_Score);
	}
	/// <summary>
	/// A tournament can only end outside a bonus round. When it may not continue, auto-spin is
	/// stopped and the game-over flow runs, and false tells callers not to start another spin.
	/// </summary>
	private bool CheckTournamentsGame()
	{
		if (m_IsTournamentActive && !m_IsBonusGameActive) {
			if (!m_TournamentGame.CanContinueGame ()) {
				m_IsAutoSpin = false;
				GameOver ();
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// The timer end is handled only when the game is idle: won-line index at the list count, no
	/// symbols moving and no bonus round.
	/// </summary>
	public override void OnTournamentTimeFinushed()
	{
		if (m_WonLinesIndex >= m_WonLines.Count && m_SpinedSymbolsCount <= 0 && !m_IsBonusGameActive) {
			CheckTournamentsGame ();
		}
	}
    //======================================================================================================Functions
}
