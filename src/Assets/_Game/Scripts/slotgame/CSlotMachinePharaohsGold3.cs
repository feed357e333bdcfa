/*
 * Runs one slot machine through spins, scoring, win display, bonus free spins, the risk game and
 * tournament play. StartSpin charges the bet (or uses up a bonus spin or a tournament spin) and
 * starts each reel with a random offset. The reels report back through OnSymbolFinished and
 * OnSymbolStopped, and when no stop is left pending, CheckPayLines scores the active lines and the
 * scatters into m_WinSum and queues one CWonLinePharaohsGold3 per win. Update times each win's
 * display, and HideWonEffect then starts the bonus game, continues bonus or auto spins, or replays
 * the wins while the player picks Take (TakeWin) or Risk. Credits, bet, lines, win and bonus state
 * are saved after most changes, and LoadPlayerStates in Start restores them before Init rebuilds
 * the reels and resumes an unfinished bonus game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Reel, win and waiting sounds play through this object's own AudioSource, which Start fetches
/// with GetComponent.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachinePharaohsGold3 : CSlotMachineBase
{
	/// <summary>
	/// Sets the reel order for scoring and starting. LeftToRight starts reel 0 first and reads each
	/// line from its first cell. The other value starts the last reel first and reads each line
	/// from its last cell.
	/// </summary>
	public ECheckPayLinesType CheckType;
	/// <summary>
	/// Used as the bet index only when no "BetIndex" key has been saved yet. It must be a valid
	/// index into BetLineConfig.
	/// </summary>
	public int DefaultBetIndex;
	/// <summary>
	/// Two full reel sets of ReelsCount each, for the base game and the bonus game. SetCurrentReel
	/// points m_Reels at one set and hides the other set's symbols.
	/// </summary>
	public CReelPharaohsGold3[] BaseReel;
	public CReelPharaohsGold3[] BonusReel;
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
	/// Bet per line, chosen by m_BetLineIndex. The amount charged per spin is this value times the
	/// active line count. With {1, 2, 5}, index 2 and 10 lines, StartSpin takes 50 credits.
	/// </summary>
	public int[] BetLineConfig;
	public int DefaultCredits = 1000;
	public float SpinSpeed = 0.5f;
	public float SpinTime = 2.0f;
	public float ScatterSpinSpeed = 0.7f;
	public float ScatterSpinTime = 1.5f;
	/// <summary>
	/// Start replaces both values with UserManager settings. Random.Range with int arguments
	/// excludes the upper bound, so the defaults give offsets from -5 to 4.
	/// </summary>
	public int RandMin = -5;
	public int RandMax = 5;
	/// <summary>
	/// Percent chance per reel start that a bonus spin keeps an offset which may land a scatter. On
	/// a roll of 0..99 at or above this value, StartSpin asks the reel for a scatter-free offset
	/// instead. With 2, about 98 of 100 reel starts avoid scatters.
	/// </summary>
	public int ChanceGetScatterInBonusGame = 2;
	public float ReelDelayTime = 0.4f;
	public float ShowStopSpinButtonTimeOut = 1.6f;
	/// <summary>
	/// Free spins granted when three or more scatters pay. A new trigger during the bonus game adds
	/// this many to the spins still left.
	/// </summary>
	public int BonusSpinCount = 10;
	public float BonusSetingIconTimeout = 0.25f;
	public float BonusPlayEffectTimeout = 0.3f;
	public float AutoSpinTimeout = 0.5f;
	public float ExitTimeout = 1.0f;
	/// <summary>
	/// Win sound tiers by run length: up to 2 symbols use the short clips, 3 and 4 use the middle
	/// clips, and 5 or more use the long clips with the extra effect and ExtraWonEffectTime.
	/// </summary>
	private int ShortWonEffectIconCount = 2;
	private int ExtraWonEffectIconCount = 5;
	private float ButtonDisabledTime = 0.3f;
	/// <summary>
	/// On later passes through the win list, each win stays on screen this long instead of its own
	/// show time.
	/// </summary>
	private float WonEffectShowSecondTime = 1.0f;
	private float WonEffectTime = 2.0f;
	private float ExtraWonEffectTime = 4.0f;
	private float ScatterEffectTime = 6.0f;
	private bool m_IsWonEffectShowFirstTime = true;
	/// <summary>
	/// Anti-cheat ObscuredInt values convert to and from int implicitly, which is why the
	/// arithmetic below mixes them with plain ints and sometimes casts them.
	/// </summary>
	private ObscuredInt m_Credits = 0;
	private ObscuredInt m_BetLineIndex = 0;
	private ObscuredInt m_ActivePayLinesCount = 0;
	private ObscuredInt m_WinSum = 0;

	private ObscuredBool m_IsBonusGameActive = false;
	/// <summary>
	/// The stored default when no bonus icon type is set. It is saved and loaded as an int and
	/// converted back by GetBonusIconType.
	/// </summary>
	private ObscuredInt m_BonusIconType = (int)(-1);
	/// <summary>
	/// Bonus spins still to play. StartSpin decrements it before the reels start, so it already
	/// reads 0 during the last bonus spin, and OnBonusEffectFinished ends the bonus game at 0 or
	/// below.
	/// </summary>
	private ObscuredInt m_BonusSpinCount = 0;
	public CBonusGamePharaohsGold3 m_BonusGame;

	public CRiskGamePharaohsGold3 m_RiskGame;

	// Audio.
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

	public CAdsSystem m_AdsSystem;
	public GameObject DebugPanel;

	// Spin logic.
	private CReelPharaohsGold3[] m_Reels;
	private CReelPharaohsGold3[] m_Reels_Base;
	private CReelPharaohsGold3[] m_Reels_Bonus;
	private CPayLine[] m_PayLines;
	private CSymbolPharaohsGold3[,] m_Symbols;
	/// <summary>
	/// Symbol stops still expected from the current spin. StartSpin adds up what each reel's
	/// StartSpin returns, OnSymbolStopped counts it down, and reaching 0 starts scoring.
	/// UpdateBetLineControls treats a value of 0 or below as reels at rest.
	/// </summary>
	private int m_SpinedSymbolsCount;
	/// <summary>
	/// Per reel, the number of visible rows whose symbol has landed. When a reel's count reaches
	/// SymbolsCount, OnSymbolFinished plays its stop or scatter sound and may extend the later
	/// reels.
	/// </summary>
	private int[] m_SpinedReels;
	/// <summary>
	/// Per-row counters of how many left or right line labels have asked for a position. They drive
	/// the alternating offsets in GetLeft/RightLabelPositionYOffset.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;
	private int[] m_RightLabelPositionYOffsets;

	private List<CWonLinePharaohsGold3> m_WonLines;
	/// <summary>
	/// Position in m_WonLines of the win now on screen. HideWonEffect advances it and wraps it to 0
	/// after the last win.
	/// </summary>
	private int m_WonLinesIndex;
	private bool m_IsWonEffectEnabled;
	/// <summary>
	/// Seconds since the last accepted button click. Update only grows it up to ButtonDisabledTime,
	/// and IsButtonClickEnabled resets it to 0.
	/// </summary>
	private float m_ButtonDisabledTimeout = 0;

	private float m_WonEffectTime;
	private float m_EffectTimeout;
	/// <summary>
	/// This is only ever read, so SetGreyscaleIconMode and SetDarkColor always take their grayscale
	/// branch.
	/// </summary>
	private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

	private bool m_CanShowStopSpinButton;
	private float m_ShowStopSpinButtonTime;

	private bool m_IsAutoSpin;
	private bool m_WasBonusGamePlaing = false;

	private bool m_IsRiskGameActive;

	/// <summary>
	/// Scatters landed so far in this spin, counted as symbols finish. It picks the scatter sound
	/// clip and decides whether the remaining reels get extended.
	/// </summary>
	private int m_ScatterCount = 0;
	/// <summary>
	/// Allows the scatter extension of the remaining reels once per spin. StartSpin sets it, and
	/// StopSpin or the first extension clears it.
	/// </summary>
	private bool m_CanContinueSpin;

	private float PlayWaitingEffectTime = 2f;
	private bool m_IsWaitingEnabled;
	private Coroutine m_WaitingCoroutine;

	/// <summary>
	/// World size of one reel cell, shared by every instance. CoordToPos and the label offsets use
	/// it.
	/// </summary>
	public static Vector2 CellSize = new Vector2(1.4f, 1.28f);
	/// <summary>
	/// Each cell's height is split into this many steps when line labels sharing a row are spread
	/// apart vertically.
	/// </summary>
	public static int LabelOnSymbol = 5;


	public ObscuredBool m_IsTournamentActive = false;
	public CTournamentGame m_TournamentGame;
	/// <summary>
	/// Per-line bet in tournament mode, loaded from the current tournament. GetBetByIndex returns
	/// it whatever the index.
	/// </summary>
	private int m_TournamentBet = 10;


	void Start()
	{
		if (m_AdsSystem != null)
			m_AdsSystem.ShowBanners();

		// Stops the device screen from dimming or sleeping while this scene runs.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		QualitySettings.vSyncCount = 0;  // VSync must be disabled
		// Start drops to 10 fps during setup, and Init ends by switching vSync back on at 40 fps.
		Application.targetFrameRate = 10;

		// The cameras are found by object name. If any of them is missing or renamed, this line
		// throws and setup stops.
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

		// Set before LoadPlayerStates so the ObscuredPrefs reads and later writes use this key.
		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
		LoadPlayerStates();
		Init();
	}

	/// <summary>
	/// Sets up pay lines, reels and the symbol grid before the bonus, risk, tournament and info
	/// objects are given this machine. It then restores any interrupted bonus game and credits a
	/// pending win.
	/// </summary>
	private void Init()
	{
		InitPayLines();
		InitReels();
		InitSymbols();

		m_BonusGame.Init(this);
		m_RiskGame.Init(this);
		m_TournamentGame.Init(this);
		m_MenuInfo.Init(this);

		// In a tournament, the credit, bet and line panels and all pay lines are hidden.
		SetBaseGameControlsVisible(!m_IsTournamentActive);

		// Check game steat.
		if (m_IsBonusGameActive)
		{
			if (m_BonusSpinCount > 0)
			{
				m_BonusGame.LoadGame();
				// This can run before m_WonLines is created below, and HideAllWonEffects checks
				// the list for null for that reason.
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

		if (!m_IsBonusGameActive)
		{
			// A win saved but not taken in an earlier session is paid out on load unless a bonus
			// game continues. Saved credits 900 and win 40 become credits 940 and win 0.
			if (m_WinSum > 0)
			{
				m_Credits += m_WinSum;
				AddTournamentsScore(m_WinSum);
				m_WinSum = 0;
			}
		}

		WinText.text = m_WinSum.ToString();
		CreditsText.text = m_Credits.ToString();
		BetText.text = (GetBet() * (int)m_ActivePayLinesCount).ToString();
		BetLineText.text = GetBet().ToString();
		UpdateBetLineControls();

		m_WonLines = new List<CWonLinePharaohsGold3>();
		m_IsAutoSpin = false;
		m_ScatterCount = 0;

		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}

	/// <summary>
	/// Runs the button debounce timer, shows the stop button once a manual spin has run long
	/// enough, and moves the win display on when the current win's time is up.
	/// </summary>
	void Update()
	{
		if(m_ButtonDisabledTimeout < ButtonDisabledTime)
			m_ButtonDisabledTimeout += Time.deltaTime;

		if (m_CanShowStopSpinButton)
		{
			m_ShowStopSpinButtonTime += Time.deltaTime;

			// The stop button appears only after ShowStopSpinButtonTimeOut seconds of a manual
			// base-game spin, because StartSpin arms the timer only when auto spin and the bonus
			// game are both off.
			if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
			{
                StopSpinButton.gameObject.SetActive(true);
                m_ShowStopSpinButtonTime = 0;
				m_CanShowStopSpinButton = false;
			}
		}
		
		// Update WON effect animation.
		if (!m_IsWonEffectEnabled)
			return;

		m_WonEffectTime += Time.deltaTime;
		// m_EffectTimeout is set per win by ShowWonEffect. HideWonEffect then shows the next win
		// or finishes the cycle.
		if (m_WonEffectTime > m_EffectTimeout)
		{
			HideWonEffect();
		}
	}

	/// <summary>
	/// Charges for the spin and starts every reel with a random offset. The reels then report back
	/// through OnSymbolFinished and OnSymbolStopped.
	/// </summary>
	public void StartSpin()
	{
		m_ScatterCount = 0;
		m_CanContinueSpin = true;

		// Clear any effects.
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		// Update credits.
		if (m_IsBonusGameActive)
		{
			// Decremented before the reels start, so the bonus panel shows the spins remaining
			// after this one.
			m_BonusSpinCount--;
			m_BonusGame.SetSpinCountText(m_BonusSpinCount);
		}
		else if(m_IsTournamentActive)
		{
			m_TournamentGame.Spin();
		}
		else
		{
			// Charges bet times lines, for example 5 × 10 = 50. Whether that is affordable is
			// settled beforehand by CheckCredits, which lowers the bet and lines after each
			// result.
			m_Credits -= GetBet() * (int)m_ActivePayLinesCount;
			CreditsText.text = m_Credits.ToString();
			// A paid base spin clears the flag that makes TryShowVideoAds show a video after a
			// finished bonus game.
			m_WasBonusGamePlaing = false;
		}

		SpinButton.interactable = false;
		if (!m_IsAutoSpin && !m_IsBonusGameActive)
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0;
            AutoButton.gameObject.SetActive(true);
		}

		// Spin reels.
		m_SpinedSymbolsCount = 0;
		int Length = m_Reels.Length;
		for (int i = 0; i < Length; i++)
		{
			// The start delay grows with i, but the reel it applies to depends on CheckType. With
			// 5 reels, delay 0.4 and right-to-left order, reel 4 starts at 0 s and reel 0 at 1.6
			// s.
			int index = CheckType == ECheckPayLinesType.LeftToRight ? i : (Length - 1) - i;
			int Offset = Random.Range(RandMin, RandMax);
			if (m_IsBonusGameActive && Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
				Offset = m_Reels[index].GetSpinOffsetWithoutScatter(Offset);
			m_SpinedSymbolsCount += m_Reels[index].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, Offset);

			// This clears every reel's landed-row count, since i covers all reel slots.
			m_SpinedReels[i] = 0;
		}
		UpdateBetLineControls();

		// Saved right after the charge, so the reduced credits persist even if the app closes
		// mid-spin.
		SavePlayerStates();

		if(!m_IsBonusGameActive)
			m_Audio.PlayOneShot(ReelSpin);
	}

	/// <summary>
	/// Stops every reel early. Clearing m_CanContinueSpin keeps a later scatter from extending the
	/// remaining reels.
	/// </summary>
	public void StopSpin()
	{
		m_Audio.Stop();

		StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;
		
		m_CanContinueSpin = false;
		foreach (CReelPharaohsGold3 reel in m_Reels)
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

	/// <summary>
	/// Outside tournaments, BetIndex must be a valid index into BetLineConfig. In a tournament the
	/// fixed tournament bet is returned for any index.
	/// </summary>
	public int GetBetByIndex(int BetIndex)
	{
		if (!m_IsTournamentActive)
			return BetLineConfig[BetIndex];
		else
			return m_TournamentBet;
	}

	public override bool IsBonusGameActive()
	{
		return m_IsBonusGameActive;
	}

	public void SetBonusIconType(ESymbolTypePharaohsGold3 _BonusType)
	{
		m_BonusIconType = (int)_BonusType;
	}

	public ESymbolTypePharaohsGold3 GetBonusIconType()
	{
		return (ESymbolTypePharaohsGold3)(int)m_BonusIconType;
	}

	public int GetBonusSpinCount()
	{
		return (int)m_BonusSpinCount;
	}

	/// <summary>
	/// Both reel sets take their reels from the inspector arrays, which must hold at least
	/// ReelsCount entries. Each reel is parented to this machine and moved to a random offset in
	/// [RandMin, RandMax).
	/// </summary>
	private void InitReels()
	{
		m_Reels_Base = new CReelPharaohsGold3[ReelsCount];
		m_Reels_Bonus = new CReelPharaohsGold3[ReelsCount];
		m_SpinedReels = new int[ReelsCount];

		// ==============base
		for (int index = 0; index < ReelsCount; index++)
		{
			CReelPharaohsGold3 reel = BaseReel[index];
			reel.Init(this, index);
			reel.GetComponent<Transform>().SetParent(this.transform);
			reel.MoveOn(Random.Range(RandMin, RandMax));
			m_Reels_Base[index] = reel;
		}

		// ==============bonus
		for (int index = 0; index < ReelsCount; index++)
		{
			CReelPharaohsGold3 _Breel = BonusReel[index];
			_Breel.Init(this, index);
			_Breel.GetComponent<Transform>().SetParent(this.transform);
			_Breel.MoveOn(Random.Range(RandMin, RandMax));
			m_Reels_Bonus[index] = _Breel;
		}
		
		//set current reel
		SetCurrentReel(m_IsBonusGameActive);
	}

	/// <summary>
	/// Swaps m_Reels between the two reel sets and toggles each set's symbol objects. Spins, stops
	/// and extensions act only on the set chosen here.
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

	private void SetVisibleStatusReel(CReelPharaohsGold3[] ReelList, bool IsVisible)
	{
		foreach (CReelPharaohsGold3 _Reel in ReelList)
		{ 
		  foreach (CSymbolPharaohsGold3 _Symbol in _Reel.m_Symbols)
			{
				_Symbol.gameObject.SetActive(IsVisible);
			}
		}
	}

	/// <summary>
	/// Creates one CPayLine per configured line. Array slot i matches PayLinesConfig line i, and
	/// CheckPayLines relies on that when it pairs GetLineCells(i) with m_PayLines[i].
	/// </summary>
	private void InitPayLines()
	{
		// The label offset counters start at 0 for every row.
		m_LeftLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		m_RightLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		for (int index = 0; index < CSlotMachineBase.SymbolsCount; index++)
		{
			m_LeftLabelPositionYOffsets[index] = 0;
			m_RightLabelPositionYOffsets[index] = 0;
		}

		int Count = PayLinesConfig.GetLinesCount();
		m_PayLines = new CPayLine[Count];
		for (int index = 0; index < Count; index++)
		{
			CPayLine payLine = Instantiate(PayLineBase);
			payLine.Init(this, index, Count, PayLinesConfig.GetLineColor(index), PayLinesConfig.GetLineCells(index),
			             false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
			payLine.GetComponent<Transform>().SetParent(this.transform);

			m_PayLines[index] = payLine;
		}
	}
	/// <summary>
	/// Builds a new pay line through the cells of the scatters that landed, each time scatters pay,
	/// using the scatter color from the config.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		CPayLine payLine = Instantiate(PayLineBase);
		payLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(),
		             true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);

		payLine.GetComponent<Transform>().SetParent(this.transform);
		return payLine;
	}

	private void InitSymbols()
	{
		// Filled cell by cell by OnSymbolFinished, so entries stay null until a spin has landed.
		// HideAllWonEffects and SetGreyscaleIconMode skip nulls for that reason.
		m_Symbols = new CSymbolPharaohsGold3[ReelsCount, SymbolsCount];
	}

	/// <summary>
	/// Records a landed symbol in the grid and counts scatters. When a reel's last visible row
	/// lands, it plays that reel's stop or scatter sound and may extend the reels still spinning.
	/// </summary>
	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolPharaohsGold3 _Symbol)
	{
		// Symbols outside the visible rows report indexes out of range and are ignored.
		if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount)
		{
			m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
		
			m_SpinedReels[_ReelIndex]++;
			if (_Symbol.GetSymbolType() == ESymbolTypePharaohsGold3.ST_SCATTER)
				m_ScatterCount++;
			
			int Length = m_Reels.Length;
			if (m_SpinedReels[_ReelIndex] == SymbolsCount)
			{
				bool IsScatterFinished = false;
				for (int index = 0; index < SymbolsCount; index++)
				{
					if (m_Symbols[_ReelIndex, index].GetSymbolType() == ESymbolTypePharaohsGold3.ST_SCATTER)
						IsScatterFinished = true;
				}

				// A scatter sound plays only if this reel holds a scatter and the reels still to
				// stop could raise the total to 3. With 5 reels, a first scatter on reel 1 gives 1
				// + 5 − 2 = 4, so Scatters[0] plays.
				bool CanPlayScatterSound = IsScatterFinished && (m_ScatterCount + Length - (_ReelIndex + 1) >= 3);
				AudioClip _AudioClipScatter = CanPlayScatterSound ? Scatters[m_ScatterCount - 1] : ReelStop;
				m_Audio.PlayOneShot(_AudioClipScatter);

				// Once two scatters have landed and later reels remain, each later reel keeps
				// spinning longer than the one before. With ScatterSpinTime 1.5, the next three
				// reels get 1.5, 2.25 and 3.0 s.
				if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < Length - 1)
				{
					// After the scatter clip finishes, the regular audio switches to the bonus
					// spin loop while the extended reels run.
					StartCoroutine(DelayAction(_AudioClipScatter.length, () => {
						m_Audio.Stop();
						m_Audio.PlayOneShot(ReelSpinBonus);
						
					}));
					float Time = ScatterSpinTime;
					for (int index = _ReelIndex; index < Length - 1; index++)
					{
						m_Reels[index + 1].СontinueSpin(Time, ScatterSpinSpeed);
						Time += ScatterSpinTime / 2;
					}
					m_CanContinueSpin = false;
				}
			}
		}
	}

	/// <summary>
	/// Counts down the pending stops. The last one schedules scoring after the ReelStop clip's
	/// length and hides the stop button.
	/// </summary>
	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolPharaohsGold3 _Symbol)
	{
		m_SpinedSymbolsCount--;
		if (m_SpinedSymbolsCount > 0)
			return;

		m_Audio.Stop();
		
		StartCoroutine(DelayAction(ReelStop.length, () => {
			CheckPayLines();

			StopSpinButton.gameObject.SetActive(false);
			m_CanShowStopSpinButton = false;
		}));
		
		return;
	}

	/// <summary>
	/// Handles the bonus panel closing. A finished bonus game returns to the base game and waits
	/// for Take or Risk. Otherwise the bonus spins start, after CheckBonusGameIcon's delay if a
	/// bonus game was already running.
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
			// Marks the bonus game as played, so the next Take or risk close offers a video
			// through TryShowVideoAds.
			m_WasBonusGamePlaing = true;
			SetBonusIconType(ESymbolTypePharaohsGold3.ST_INVALID);
			
			PlayWaitingTakeWon();
		}
		else
		{
			if (WasBonusGameActive)
			{
				float Timeout = CheckBonusGameIcon();
				StartCoroutine(DelayAction(Timeout, () => {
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
		TakeButton.interactable = false;
		RiskButton.interactable = false;
	}

	/// <summary>
	/// A loss zeroes the win and leaves only the close button. A dead heat keeps the win and
	/// re-enables Take. A win doubles the pending win, for example 40 becomes 80.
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
	/// After the risk panel closes, bet and lines are lowered to what credits allow, or the game
	/// ends.
	/// </summary>
	public void OnRiskGameHided()
	{
		CheckCredits();
		CheckTournamentsGame();
	}

	/// <summary>
	/// All three exits play BackClose and load their scene after ExitTimeout, shutting down the ads
	/// system first when one is set.
	/// </summary>
	public override void ExitToLobby()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout, () => {
			if (m_AdsSystem != null)
				m_AdsSystem.Shutdown();

			SceneManager.LoadScene("Lobby");
		}));
	}
	public override void ExitToFreeCredits()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout, () => {
			if (m_AdsSystem != null)
				m_AdsSystem.Shutdown();

			// Stores this name in UserManager before the free credits scene loads.
			UserManager.Instance.SetPreviorsScene("Slot1");
			SceneManager.LoadScene("FreeCredits");
		}));
	}

	public override void ExitToTournaments()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout, () => {
			if (m_AdsSystem != null)
				m_AdsSystem.Shutdown();

			SceneManager.LoadScene("TournamentsMenu");
		}));
	}

	/// <summary>
	/// Range checks and debouncing happen in SetActivePayLinesCount and SetBetLineIndex.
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
	/// Debug trigger for 5 bonus spins. ShowPanel receives the state from before the flag is set
	/// true.
	/// </summary>
	public void OnCheatBonusButtonClick()
	{
		m_BonusSpinCount = 5;
		m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
        if (m_IsTournamentActive && !m_IsBonusGameActive)
            m_TournamentGame.SetUIVisible(false, true);
        m_IsBonusGameActive = true;
	}

	public void OnCheatSwitchEffectButtonClick()
	{
		DebugPanel.SetActive(!DebugPanel.activeSelf);
	}

	// Event handlers.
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
	/// AutoButton is shown by StartSpin and hidden when results appear, so this takes effect
	/// mid-spin. CheckPayLines and HideWonEffect then take each win and start the next spin while
	/// the flag stays on.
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
	public void OnStopAutoButtonClick()
	{
		if(!IsButtonClickEnabled())
			return;

		m_IsAutoSpin = false;
		// If wins are still being displayed, Take, Risk and Spin become available at once.
		// Otherwise only the auto button returns.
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
	/// Closes an open risk panel first, stops the blinking Take/Risk prompt, pays the win, and may
	/// show a video after a bonus game.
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
	/// Clears the win display and opens the risk panel. Take and Risk stay visible for the duration
	/// of the risk game.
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
		return;
	}

	/// <summary>
	/// Clears the win display and adds the pending win to credits. With a zero win this adds
	/// nothing, and only the credit and tournament checks run.
	/// </summary>
	private void TakeWin()
	{
		// Clear any effects.
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		m_Credits += m_WinSum;
		if (m_WinSum > 0 && m_Credits > 0) // не удалять проверку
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
	/// Lowers the bet index, then the line count, to the first values that credits plus the pending
	/// win can pay. Credits 30 with bets {1, 2, 5} at index 2 and 10 lines give index 1 and 10
	/// lines. Credits 5 give index 0 and 5 lines. Credits 0 end the game.
	/// </summary>
	private bool CheckCredits()
	{
		if (m_IsTournamentActive)
			return true;

		// Find available bet.
		bool BetFinded = false;
		int MaxMoney = m_Credits + m_WinSum;

		for (int index = m_BetLineIndex; index >= 0; index--)
		{
			// Index 0 is accepted even when unaffordable, so the bet search stops there and the
			// line search below decides whether any bet fits.
			if (GetBetByIndex(index) * m_ActivePayLinesCount <= MaxMoney || index == 0)
			{
				m_BetLineIndex = index;
				break;
			}
		}
		for (int p = m_ActivePayLinesCount; p >= 1; p--)
		{
			if (GetBet() * p <= MaxMoney)
			{
				m_ActivePayLinesCount = p;
				BetFinded = true;
				break;
			}
		}
		UpdateBetLineControls();

		if(!BetFinded)
		{
			GameOver();
			return false;
		}

		return true;
	}

	/// <summary>
	/// Disables all controls and shows the game over menu. In a tournament it ends the tournament
	/// game and shows its score instead.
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
	/// Hides the currently active lines, then shows the first _Count lines. Counts outside 1 to the
	/// number of pay lines are ignored.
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
	
		for(int i = 0; i < m_ActivePayLinesCount; i++)
		{
			m_PayLines[i].HideLine();
		}
		
		m_ActivePayLinesCount = _Count;
		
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
	/// Ignores indexes outside BetLineConfig, then updates the controls and pay table and saves.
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
	/// Refreshes the bet, line and total texts and hides every line beyond the active count.
	/// Increase buttons are enabled only when credits alone can pay the larger bet. All four
	/// buttons stay locked during auto spin, bonus play, win display, risk, spinning, or while a
	/// win is pending.
	/// </summary>
	private void UpdateBetLineControls()
	{
		BetText.text = (GetBet() * (int)m_ActivePayLinesCount).ToString();
		LinesText.text = m_ActivePayLinesCount.ToString();
		BetLineText.text = GetBet().ToString();

		bool CanIncLines = (int)m_ActivePayLinesCount < m_PayLines.Length && GetBet() * ((int)m_ActivePayLinesCount + 1) <= (int)m_Credits;
		bool CanIncBet = (int)m_BetLineIndex < BetLineConfig.Length - 1 && GetBetByIndex((int)m_BetLineIndex + 1) * (int)m_ActivePayLinesCount <= (int)m_Credits;
		bool CanInteractable = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && (int)m_WinSum == 0;

        IncLinesButton.interactable = CanInteractable && CanIncLines;
        IncBetLineButton.interactable = CanInteractable && CanIncBet;
        DecLinesButton.interactable = CanInteractable && (int)m_ActivePayLinesCount > 1;
        DecBetLineButton.interactable = CanInteractable && (int)m_BetLineIndex > 0;

		for(int i = (int)m_ActivePayLinesCount; i < m_PayLines.Length; i++)
		{
			m_PayLines[i].HideLine();
		}
	}

	/// <summary>
	/// Only the panel, texts and bet/line buttons are toggled here. Hiding also hides every pay
	/// line.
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

	private void TryUpdateMenuInfo()
	{
		if (!m_MenuInfo.isActiveAndEnabled)
			return;
		
		m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
	}

	/// <summary>
	/// Cell coordinates are centred with integer division. With 5 reels and 3 rows, cell (2, 1)
	/// maps to (0, 0) and cell (0, 0) maps to (−2.8, −1.28).
	/// </summary>
	public override Vector2 CoordToPos(Vector2 _Coord)
	{
		Vector2 p = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
		return p;
	}

	/// <summary>
	/// Each call for a row returns the next offset in the series 0, −1, +1, −2, +2 … steps of
	/// CellSize.y / 5 (0.256), so labels sharing a row spread around its centre. For count 3, −3 −
	/// 1 = −4, and −4 / 2 = −2 steps.
	/// </summary>
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		float Offset = CellSize.y / LabelOnSymbol;
		int Count = m_LeftLabelPositionYOffsets[_SymbolIndex];
		m_LeftLabelPositionYOffsets[_SymbolIndex]++;
		if (Count % 2 != 0)
		{
			Count = -Count - 1;
		}
		return (Count / 2) * Offset;
	}
	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		float Offset = CellSize.y / LabelOnSymbol;
		int Count = m_RightLabelPositionYOffsets[_SymbolIndex];
		m_RightLabelPositionYOffsets[_SymbolIndex]++;
		if (Count % 2 != 0)
		{
			Count = Count * -1 - 1;
		}
		return (Count / 2) * Offset;
	}

	/// <summary>
	/// Scores every active line and then the scatters, adding to m_WinSum and building m_WonLines.
	/// It then updates the controls and decides what happens next: game over, showing the wins, the
	/// next bonus spin, or the next auto spin.
	/// </summary>
	private void CheckPayLines()
	{
		// Bonus spins pay triple on lines and scatters. m_WinSum is only added to here, so bonus
		// wins build up until taken.
		int IconMultiplier = IsBonusGameActive() ? 3 : 1;
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;

		m_WonLines.Clear();
		for (int i = 0; i < m_ActivePayLinesCount; i++)
		{
			List<int> SymbolIndexes = new List<int>();
			List<CSymbolPharaohsGold3> Symbols = new List<CSymbolPharaohsGold3>();
			List<int> CachedWildSymbolIndexes = new List<int>();
			List<CSymbolPharaohsGold3> CachedWildSymbols = new List<CSymbolPharaohsGold3>();

			Vector2[] LineCells = PayLinesConfig.GetLineCells(i);
			int FirstIndex = CheckType == ECheckPayLinesType.LeftToRight ? 0 : (LineCells.Length - 1);
			
			bool HasWild = false;
			CSymbolPharaohsGold3 CachedSymbol = m_Symbols[(int)LineCells[FirstIndex].x, (int)LineCells[FirstIndex].y];
			ESymbolTypePharaohsGold3 CachedType = CachedSymbol.GetSymbolType();
			// When a line starts with a wild, PrevType stays unset until the first non-wild symbol
			// sets the line's type.
			ESymbolTypePharaohsGold3 PrevType = CachedType == ESymbolTypePharaohsGold3.ST_WILD ? ESymbolTypePharaohsGold3.ST_INVALID : CachedType;
			
			SymbolIndexes.Add(FirstIndex);
			Symbols.Add(CachedSymbol);
			if (CachedType == ESymbolTypePharaohsGold3.ST_WILD)
			{
				CachedWildSymbolIndexes.Add(FirstIndex);
				CachedWildSymbols.Add(CachedSymbol);
				HasWild = true;
			}

			int LinesCount = LineCells.Length;
			for (int j = 1; j < LinesCount; j++)
			{
				int Index = CheckType == ECheckPayLinesType.LeftToRight ? j : FirstIndex - j;
				CSymbolPharaohsGold3 NewSymbol = m_Symbols[(int)LineCells[Index].x, (int)LineCells[Index].y];
				ESymbolTypePharaohsGold3 NewType = NewSymbol.GetSymbolType();

				// A scatter ends the run, whether it comes next or was already counted.
				if (NewType == ESymbolTypePharaohsGold3.ST_SCATTER || PrevType == ESymbolTypePharaohsGold3.ST_SCATTER)
					break;

				// A symbol of another type ends the run, but a wild continues any run.
				if (PrevType != ESymbolTypePharaohsGold3.ST_INVALID && PrevType != NewType && NewType != ESymbolTypePharaohsGold3.ST_WILD)
					break;

				// CachedSymbol ends as the last non-wild symbol in the run, and its cost table and
				// minimum length score the line. In an all-wild run it stays the first wild.
				if (NewType != ESymbolTypePharaohsGold3.ST_WILD)
				{
					PrevType = NewType;
					CachedSymbol = NewSymbol;
				}
				else
				{
					HasWild = true;
				}
				SymbolIndexes.Add(Index);
				Symbols.Add(NewSymbol);

				// Wilds are recorded only while every symbol so far is a wild. For W W A W with a
				// different symbol next, the run is 4 and the wild prefix is 2.
				if (NewType == ESymbolTypePharaohsGold3.ST_WILD && CachedWildSymbolIndexes.Count == Symbols.Count - 1)
				{
					CachedWildSymbolIndexes.Add(Index);
					CachedWildSymbols.Add(NewSymbol);
				}
			}

			int SymbolsCount = SymbolIndexes.Count;
			int min_size = CachedSymbol.GetMinSize();
			int WildSymbolsCount = CachedWildSymbolIndexes.Count;
			int WildMaxSize = GetReelsCount();
			if (WildSymbolsCount != 0)
				WildMaxSize = CachedWildSymbols[0].GetMinSize();


			// A line is skipped only when both the full run and the wild prefix are shorter than
			// their minimum lengths. Without wilds the prefix limit is the reel count, which a
			// prefix of 0 never reaches.
			if (SymbolsCount < min_size && WildSymbolsCount < WildMaxSize)
				continue;

			// С каждым WILD выигрыш удваивается.
			int SymbolMultiplier = HasWild ? 2 : 1;

			// For example, a run cost of 10, a bet of 2 and a wild in a base spin give 10 × 2 × 2
			// × 1 = 40.
			int Cost = CachedSymbol.GetCost(SymbolsCount) * GetBet() * SymbolMultiplier * IconMultiplier;

			int WildCost = 0;
			if (WildSymbolsCount != 0)
				WildCost = CachedWildSymbols[0].GetCost(WildSymbolsCount) * GetBet() * IconMultiplier;

			// The line pays the larger of the full run and the wild prefix alone. On a tie the
			// wild prefix is paid.
			if (Cost > WildCost)
			{
				float ShowTime = WonEffectTime;
				EWonType WonType = EWonType.WT_BASE;
				// Линия из одних WILD звучит как WILD.
				ESymbolTypePharaohsGold3 SoundType = PrevType != ESymbolTypePharaohsGold3.ST_INVALID ? PrevType : ESymbolTypePharaohsGold3.ST_WILD;
				AudioClip _AudioClip = IconsWonShort[(int)SoundType];

				// Runs of 3 or 4 take the middle clip, and runs of 5 or more take the long clip,
				// the extra effect and the longer show time.
				if (SymbolsCount > ShortWonEffectIconCount && SymbolsCount < ExtraWonEffectIconCount)
				{
					ShowTime = WonEffectTime;
					WonType = EWonType.WT_BASE;
					_AudioClip = IconsWonMiddle[(int)SoundType];
				}
				else if (SymbolsCount >= ExtraWonEffectIconCount)
				{
					ShowTime = ExtraWonEffectTime;
					WonType = EWonType.WT_EXTRA;
					_AudioClip = IconsWonLong[(int)SoundType];
				}

				// Greys all symbols only before the first win is recorded, so this happens once
				// per scoring.
				SetGreyscaleIconMode();

				foreach (CSymbolPharaohsGold3 symbol in Symbols)
				{
					symbol.ShowWonEffect(WonType);
				}
				m_WonLines.Add(new CWonLinePharaohsGold3(Cost, m_PayLines[i], SymbolIndexes, Symbols, ShowTime, WonType, m_Audio, _AudioClip ));
				m_WinSum += Cost;
			}
			else
			{
				SetGreyscaleIconMode();
				AudioClip _AudioClip = IconsWonShort[11]; //Wild

				if (WildSymbolsCount > ShortWonEffectIconCount && WildSymbolsCount < ExtraWonEffectIconCount)
				{
					_AudioClip = IconsWonMiddle[11];
				}
				else if (WildSymbolsCount >= ExtraWonEffectIconCount)
				{
					_AudioClip = IconsWonLong[11];
				}


				foreach (CSymbolPharaohsGold3 symbol in Symbols)
				{
					symbol.ShowWonEffect(EWonType.WT_BASE);
				}
				// When the wild prefix pays, only its cells and symbols are recorded for display.
				m_WonLines.Add(new CWonLinePharaohsGold3(WildCost, m_PayLines[i], CachedWildSymbolIndexes, CachedWildSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, _AudioClip));
				m_WinSum += WildCost;
			}
		}

		List<Vector2> ScatterLineCells = new List<Vector2>();
		List<int> ScatterLineCellIndexes = new List<int>();
		List<CSymbolPharaohsGold3> ScatterSymbols = new List<CSymbolPharaohsGold3>();
		int ScatterLineCount = 0;

		// Scatters count anywhere on the grid, not just on lines. Their cell indexes 0..n−1 refer
		// to the new scatter line built from their cells.
		for (int reelIndex = 0; reelIndex < ReelsCount; reelIndex++)
		{
			for (int rowIndex = 0; rowIndex < CSlotMachineBase.SymbolsCount; rowIndex++)
			{
				CSymbolPharaohsGold3 symbol = m_Symbols[reelIndex, rowIndex];
				if (symbol.GetSymbolType() == ESymbolTypePharaohsGold3.ST_SCATTER)
				{
					ScatterLineCells.Add(new Vector2(reelIndex, rowIndex));
					ScatterSymbols.Add(symbol);
					ScatterLineCellIndexes.Add(ScatterLineCount);
					ScatterLineCount++;
				}
			}
		}
		if (ScatterSymbols.Count > 0 && ScatterSymbols[0].GetMinSize() <= ScatterLineCount)
		{
			SetGreyscaleIconMode();

			CPayLine scatterLine = CreateScatterLine(ScatterLineCells);
			// Scatter pay is multiplied by the active line count. A cost of 5, a bet of 2 and 10
			// lines give 100, or 300 in a bonus spin.
			int ScatterCost = ScatterSymbols[0].GetCost(ScatterLineCount) * GetBet() * m_ActivePayLinesCount * IconMultiplier;

			AudioClip _AudioClip = ScatterLineCount >= 3 ? IconsWonScatterLong : IconsWonScatter;
			
			// Three or more scatters are stored as a scatter win, which opens the bonus game when
			// the win display ends. Take and Risk are locked until then.
			if (ScatterLineCount >= 3)
			{
				m_WonLines.Add(new CWonLinePharaohsGold3(ScatterCost, scatterLine, ScatterLineCellIndexes, ScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, _AudioClip));
				TakeButton.interactable = false;
				RiskButton.interactable = false;
			}
			else
			{
				m_WonLines.Add(new CWonLinePharaohsGold3(ScatterCost, scatterLine, ScatterLineCellIndexes, ScatterSymbols, ScatterEffectTime, EWonType.WT_BASE, m_Audio, _AudioClip));
				foreach (CSymbolPharaohsGold3 symbol in ScatterSymbols)
				{
					symbol.ShowWonEffect(EWonType.WT_BASE);
				}
			}
			m_WinSum += ScatterCost;
		}

		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);
		SavePlayerStates();
		
		// When no bet fits, CheckCredits has already shown game over, so nothing else runs.
		if (!m_IsTournamentActive && !CheckCredits())
			return;

		if(m_IsBonusGameActive)
			m_BonusGame.SetWinText(m_WinSum);
		
		// With no win and a tournament that cannot continue, the game is already over here.
		if(m_WonLines.Count == 0 && !CheckTournamentsGame())
			return;
		
		if (!m_IsAutoSpin)
		{
			SpinButton.interactable = true;
            AutoButton.gameObject.SetActive(false);
		}
		
		if(m_WonLines.Count > 0)
		{
			if (!m_IsAutoSpin)
			{
                TakeButton.gameObject.SetActive(true);
                RiskButton.gameObject.SetActive(true);
			}
			m_IsWonEffectShowFirstTime = true;
			ShowAllWonEffects();
		}
		else if(m_IsBonusGameActive)
		{
			float Timeout = CheckBonusGameIcon();
			StartCoroutine(DelayAction(Timeout, () => {
				OnBonusEffectFinished();
			}));
		}
		else if(m_IsAutoSpin)
		{
			// A losing auto spin pays out (adding nothing) and starts the next spin after
			// AutoSpinTimeout.
			TakeWin();
			StartCoroutine(DelayAction(AutoSpinTimeout, () => {
				StartSpin();
			}));
		}
	}

	private void SetGreyscaleIconMode()
	{
		//cheat for grayscale icons
		if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
			return;

		foreach (CSymbolPharaohsGold3 symbol in m_Symbols)
		{
			if (symbol != null)
			{
				symbol.SetGrayScaleMode();
			}
		}
		return;
	}


	/// <summary>
	/// Starts the win display from the first win and pauses the bonus background sound until the
	/// cycle ends.
	/// </summary>
	private void ShowAllWonEffects()
	{
		m_IsWonEffectEnabled = true;
		m_WonEffectTime = 0;
		m_WonLinesIndex = 0;

		if (m_IsBonusGameActive)
			m_BonusBackAudio.Pause();

		ShowWonEffect();
	}

	/// <summary>
	/// Stops sound and clears outlines, label colors and symbol effects for every pay line, symbol
	/// and recorded win.
	/// </summary>
	private void HideAllWonEffects()
	{
		if (m_Audio.isPlaying)
			m_Audio.Stop();

		foreach (CPayLine payLine in m_PayLines)
		{
			payLine.HideOutLines();
			payLine.SetLabelBaseColor();
		}

		foreach (CSymbolPharaohsGold3 symbol in m_Symbols)
		{
			if (symbol != null)
			{
				symbol.SetBaseColor();
				symbol.HideWonEffect();
			}
		}

		if (m_WonLines != null)
		{
			foreach (CWonLinePharaohsGold3 wonLine in m_WonLines)
			{
				wonLine.HideWonEffect(false);
			}
		}
	}

	private void ShowWonEffect()
	{
		SetDarkColor();
		CWonLinePharaohsGold3 wonLine = m_WonLines[m_WonLinesIndex];
		// On the first pass each win stays up for its own show time, and on later passes for
		// WonEffectShowSecondTime.
		m_EffectTimeout = m_IsWonEffectShowFirstTime ? wonLine.GetShowTime() : WonEffectShowSecondTime;

		if (wonLine.IsScatter())
		{
			foreach (CSymbolPharaohsGold3 symbol in m_Symbols)
			{
				symbol.HideWonEffect();
			}
		}

		wonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}

	/// <summary>
	/// Takes down the current win and shows the next one. After the last win, it either opens the
	/// bonus game, moves on the bonus or auto spin, or replays all wins while Take/Risk wait.
	/// </summary>
	private void HideWonEffect()
	{
		m_WonEffectTime = 0.0f;

		bool IsScatterEffectShowed = m_WonLines[m_WonLinesIndex].IsScatter();
		m_WonLines[m_WonLinesIndex].HideWonEffect(false);

		m_WonLinesIndex++;
		if (m_WonLinesIndex < m_WonLines.Count)
		{
			ShowWonEffect();
		}
		else
		{
			m_IsWonEffectEnabled = false;
			bool IsWonEffectShowedFirstTime = m_IsWonEffectShowFirstTime;
			m_IsWonEffectShowFirstTime = false;
			m_WonLinesIndex = 0;

			foreach (CPayLine payLine in m_PayLines)
			{
				payLine.HideOutLines();
				payLine.SetLabelBaseColor();
			}

			if(m_IsBonusGameActive)
				m_BonusBackAudio.Play();

			// The scatter win is added after all line wins, so when scatters paid it is the last
			// one shown, and this check sees it.
			if (IsScatterEffectShowed)
			{
				SetDarkColor();

				// Активация режима бонусной игры.
				if(!m_IsBonusGameActive)
				{
					// A retrigger adds to the spins left, so 3 left plus 10 gives 13.
					m_BonusSpinCount = BonusSpinCount;
				}
				else
				{
					m_BonusSpinCount += BonusSpinCount;
				}

				m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
                if(m_IsTournamentActive && !m_IsBonusGameActive)
                    m_TournamentGame.SetUIVisible(false, true);
                m_IsBonusGameActive = true;
				SavePlayerStates();
			}
			else if(m_IsBonusGameActive)
			{
				float Timeout = CheckBonusGameIcon();
				StartCoroutine(DelayAction(Timeout, () => {
					OnBonusEffectFinished();
				}));
			}
			else if(m_IsAutoSpin)
			{
				TakeWin();
				if (!CheckTournamentsGame())
					return;
				
				StartCoroutine(DelayAction(AutoSpinTimeout, () => {
					StartSpin();
				}));
			}
			else
			{
				ShowAllWonEffects();

				// The blinking Take/Risk prompt starts once, after the first full pass, and later
				// replays do not restart it.
				if(IsWonEffectShowedFirstTime)
					PlayWaitingTakeWon();
			}
		}
	}

	private void SetDarkColor()
	{
		if (m_CheatEffectType == EEffectType.ET_Grayscale)
		{
			foreach (CSymbolPharaohsGold3 symbol in m_Symbols)
			{
				symbol.SetDarkColor();
			}
		}
		foreach (CPayLine payLine in m_PayLines)
		{
			payLine.SetLabelDarkColor();
		}
	}

	/// <summary>
	/// Shows the bonus panel in its finished state and brings back Take and Risk to collect the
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

	/// <summary>
	/// Runs the callback after _DeltaTime seconds of scaled game time. Callbacks are not cancelled
	/// when state changes in between.
	/// </summary>
	IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}


	/// <summary>
	/// Saves state and returns a delay of 0, so callers continue as soon as the coroutine resumes.
	/// </summary>
	private float CheckBonusGameIcon()
	{
		SavePlayerStates();

		return 0;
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

	/// <summary>
	/// Stops the previous prompt loop first, so only one repeating loop runs.
	/// </summary>
	private void PlayWaitingTakeWon()
	{
		TakeButton.interactable = true;
		RiskButton.interactable = true;
		m_IsWaitingEnabled = true;
		if(m_WaitingCoroutine != null)
			StopCoroutine(m_WaitingCoroutine);
		PlayWaitingEffect();
	}

	/// <summary>
	/// Alternates the Take and Risk sprites every 0.5 s over a 2 s cycle, at 0, 0.5, 1.0 and 1.5 s,
	/// plays the waiting sound, and reschedules itself until m_IsWaitingEnabled is cleared.
	/// </summary>
	private void PlayWaitingEffect()
	{
		if(!m_IsWaitingEnabled)
			return;

		float TimeoutIval = 0;
		int WaitingEffectParts = 4;
		for(int i = 0; i < WaitingEffectParts; i++)
		{
			TimeoutIval = PlayWaitingEffectTime / WaitingEffectParts * i;
			bool IsTakeEnabled = i % 2 == 0;
			StartCoroutine(DelayAction(TimeoutIval, () => {
				SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
			}));
		}
		m_Audio.PlayOneShot(WaitingTakeWon);
		m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () => {
			PlayWaitingEffect();
		}));
	}

	private void StopWaitingEfect()
	{
		// Both sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite does
		// nothing once waiting is off.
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
	/// Outside tournaments, bonus state goes to ObscuredPrefs and lines, bet, win and credits go
	/// through UserManager. In a tournament, the tournament object stores the win and bonus state.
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
			m_TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, (int)m_BonusIconType, (int)m_BonusSpinCount);
		}
	}

	/// <summary>
	/// The line count comes from UserManager.MaxLines, not from a saved key. Tournament play starts
	/// from DefaultCredits with bet index 0 and the tournament's own bet, win and bonus state.
	/// </summary>
	private void LoadPlayerStates()
	{
		m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
		if (!m_IsTournamentActive)
		{
			m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex") ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
			m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;

			m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
			m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : (int)(-1);
			m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
		}
		else
		{
			CCurrentTournamentData _CurrentTournamentData = UserManager.Instance.GetCurrentTournament();
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;
			m_TournamentBet = _CurrentTournamentData.m_Bet;

			m_WinSum = _CurrentTournamentData.m_WinSum;

			m_IsBonusGameActive = _CurrentTournamentData.m_IsBonusGameActive;
			m_BonusIconType = _CurrentTournamentData.m_BonusIconType;
			m_BonusSpinCount = _CurrentTournamentData.m_BonusSpinCount;

			m_TournamentGame.LoadPlayerStates(_CurrentTournamentData.m_ID, _CurrentTournamentData.m_Score, _CurrentTournamentData.m_SpinCount, _CurrentTournamentData.m_TimeLeft);
		}
	}

	/// <summary>
	/// Shows at most one video per finished bonus game, because the flag is cleared before the
	/// call.
	/// </summary>
	private void TryShowVideoAds()
	{
		if (!m_WasBonusGamePlaing)
			return;

		m_WasBonusGamePlaing = false;
		if (m_AdsSystem != null)
			m_AdsSystem.ShowVideo();
		return;
	}

	/// <summary>
	/// Accepts a click only if ButtonDisabledTime has passed since the last accepted one. The timer
	/// is shared by every button that calls this.
	/// </summary>
	private bool IsButtonClickEnabled()
	{
		if (m_ButtonDisabledTimeout < ButtonDisabledTime)
			return false;

		m_ButtonDisabledTimeout = 0;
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
	/// Ends the tournament when it can no longer continue, except during a bonus game.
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

	public override void OnTournamentTimeFinushed()
	{
		// Acts only when no win is waiting to be shown, the reels are at rest and no bonus game
		// runs. Otherwise TakeWin or CheckPayLines runs the check later.
		if (m_WonLinesIndex >= m_WonLines.Count && m_SpinedSymbolsCount <= 0 && !m_IsBonusGameActive)
			CheckTournamentsGame();
	}
}
