/*
 * Runs one slot machine scene. It loads saved or tournament state, builds the pay lines and two
 * reel sets (base and bonus), and starts spins that charge the bet. The reels report each settled
 * symbol back through OnSymbolFinished and OnSymbolStopped. Once every symbol has stopped,
 * CheckPayLines scores the lines and scatters and queues the wins, and Update cycles through them
 * on a timer. After that the player takes the win, risks it in a double-or-nothing panel, or
 * enters free bonus spins. Most state changes are saved straight away, to ObscuredPrefs and
 * UserManager or to the tournament game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineGryphonTreasures : CSlotMachineBase
{
	/// <summary>
	/// Sets the order in which reels start and the end from which each pay line is read: first cell
	/// for LeftToRight, last cell otherwise.
	/// </summary>
	public ECheckPayLinesType CheckType;
	/// <summary>
	/// Bet index used only when no "BetIndex" key has been saved yet.
	/// </summary>
	public int DefaultBetIndex;

	/// <summary>
	/// One reel per column for the normal game. InitReels parents these and SetCurrentReel decides
	/// whether this set or BonusReel becomes m_Reels.
	/// </summary>
	public CReelGryphonTreasures[] BaseReel;
	public CReelGryphonTreasures[] BonusReel;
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
	/// Per-line bet values, indexed by m_BetLineIndex. They are not used while a tournament is
	/// active, where m_TournamentBet applies instead.
	/// </summary>
	public int[] BetLineConfig;

	public CBonusGameGryphonTreasures m_BonusGame;
	public CRiskGameGryphonTreasures m_RiskGame;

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

	public GameObject DebugPanel;

	public int DefaultCredits = 1000;
	public float SpinSpeed = 0.5f;
	public float SpinTime = 2f;
	public float ScatterSpinSpeed = 0.7f;
	public float ScatterSpinTime = 1.5f;
	/// <summary>
	/// Start replaces both bounds with UserManager values. Random.Range on ints excludes the upper
	/// bound, so -5 and 5 give offsets from -5 to 4.
	/// </summary>
	public int RandMin = -5;
	public int RandMax = 5;
	/// <summary>
	/// Percent chance per reel per bonus spin of allowing scatters. With 2, a draw of 2..99 from
	/// Random.Range(0, 100) asks the reel for a scatter-free offset.
	/// </summary>
	public int ChanceGetScatterInBonusGame = 2;
	public float ReelDelayTime = 0.4f;
	public float ShowStopSpinButtonTimeOut = 1.6f;
	public int BonusSpinCount = 10;
	public float BonusSetingIconTimeout = 0.25f;
	public float BonusPlayEffectTimeout = 0.3f;
	public float AutoSpinTimeout = 0.5f;
	public float ExitTimeout = 1f;
	/// <summary>
	/// Runs of at most 2 icons use the short clip, 3 or 4 use the middle clip, and 5 or more
	/// (ExtraWonEffectIconCount) use the long clip and the extra effect.
	/// </summary>
	private int ShortWonEffectIconCount = 2;
	private int ExtraWonEffectIconCount = 5;
	/// <summary>
	/// Minimum gap in seconds between accepted clicks, enforced by IsButtonClickEnabled.
	/// </summary>
	private float ButtonDisabledTime = 0.3f;
	/// <summary>
	/// After the first full pass over the won lines, each later pass shows a line for this many
	/// seconds instead of its own show time.
	/// </summary>
	private float WonEffectShowSecondTime = 1f;
	private float WonEffectTime = 2f;
	private float ExtraWonEffectTime = 4f;
	private float ScatterEffectTime = 6f;
	private bool m_IsWonEffectShowFirstTime = true;

	/// <summary>
	/// World-space spacing of cells, used by CoordToPos and by the label step size.
	/// </summary>
	public static Vector2 CellSize = new Vector2(1.4f, 1.28f);
	/// <summary>
	/// Number of label slots per cell height; with 1.28 the label step is 0.256.
	/// </summary>
	public static int LabelOnSymbol = 5;

	private CReelGryphonTreasures[] m_Reels;
	private CReelGryphonTreasures[] m_Reels_Base;
	private CReelGryphonTreasures[] m_Reels_Bonus;
	private CPayLine[] m_PayLines;
	private CSymbolGryphonTreasures[,] m_Symbols;
	/// <summary>
	/// Total symbols still moving, summed from each reel's StartSpin result and counted down in
	/// OnSymbolStopped. A value above zero means a spin is in progress.
	/// </summary>
	private int m_SpinedSymbolsCount;
	/// <summary>
	/// Per-reel count of visible rows that have settled. StartSpin resets it and OnSymbolFinished
	/// fills it up to SymbolsCount.
	/// </summary>
	private int[] m_SpinedReels;
	/// <summary>
	/// Per-row call counters that spread pay line labels up and down so they don't overlap.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;
	private int[] m_RightLabelPositionYOffsets;
	/// <summary>
	/// Wins from the latest evaluation, shown one at a time with m_WonLinesIndex as the cursor.
	/// </summary>
	private List<CWonLineGryphonTreasures> m_WonLines;
	private int m_WonLinesIndex;
	private bool m_IsWonEffectEnabled;
	private float m_ButtonDisabledTimeout;
	private float m_WonEffectTime;
	private float m_EffectTimeout;
	private bool m_CanShowStopSpinButton;
	private float m_ShowStopSpinButtonTime;
	private bool m_IsAutoSpin;
	private bool m_WasBonusGamePlaing;
	private bool m_IsRiskGameActive;
	private int m_ScatterCount;
	/// <summary>
	/// Lets the scatter spin extension in OnSymbolFinished happen at most once per spin; StopSpin
	/// clears it so a manual stop is not extended.
	/// </summary>
	private bool m_CanContinueSpin;
	private bool m_IsWaitingEnabled;
	private Coroutine m_WaitingCoroutine;

	/// <summary>
	/// Money, bet and bonus state are held in ObscuredInt and ObscuredBool, so memory keeps them in
	/// encoded form.
	/// </summary>
	private ObscuredInt m_Credits = 0;
	private ObscuredInt m_BetLineIndex = 0;
	private ObscuredInt m_ActivePayLinesCount = 0;
	private ObscuredInt m_WinSum = 0;
	private ObscuredBool m_IsBonusGameActive = false;
	private ObscuredInt m_BonusIconType = -1;
	private ObscuredInt m_BonusSpinCount = 0;

	private AudioSource m_Audio;
	private AudioSource m_BonusBackAudio;
	[HideInInspector]
	public AudioSource m_ButtonsAudio;

	private float PlayWaitingEffectTime = 2f;
	private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

	#region Tournaments
	public CTournamentGame m_TournamentGame;
	public ObscuredBool m_IsTournamentActive = false;
	/// <summary>
	/// Fixed bet used in tournament mode; LoadPlayerStates replaces it with the tournament's bet.
	/// </summary>
	private int m_TournamentBet = 10;
	#endregion

	/// <summary>
	/// Runs at 10 fps during setup; Init raises this to 40 fps with vsync once it finishes.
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
		GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;
		m_Audio = GetComponent<AudioSource>();
		m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
		m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();
		// The random bounds must be read before Init, because InitReels uses them for the starting
		// reel offsets.
		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;
		// The crypto key has to be set before LoadPlayerStates so the ObscuredPrefs reads decode
		// with it.
		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
		LoadPlayerStates();
		Init();
	}

	private void Init()
	{
		// Pay lines and reels are built before the sub-games and menu receive this controller.
		// InitReels also picks m_Reels, which StartSpin needs.
		InitPayLines();
		InitReels();
		InitSymbols();

		m_BonusGame.Init(this);
		m_RiskGame.Init(this);
		m_TournamentGame.Init(this);

		m_MenuInfo.Init(this);

		SetBaseGameControlsVisible(m_IsTournamentActive == false);

		// Resumes a saved bonus round. If spins remain it spins at once; if none remain it leaves
		// bonus mode and switches from the bonus reels that InitReels selected back to the base
		// reels.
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

		if (m_IsTournamentActive == true)
		{
			m_TournamentGame.StartGame();
		}

		// A win that was pending when the session ended is paid into credits on load, but only
		// outside a bonus round, where it keeps accumulating.
		if (m_IsBonusGameActive == false)
		{
			if (m_WinSum > 0)
			{
				m_Credits += m_WinSum;
				AddTournamentsScore(m_WinSum);
				m_WinSum = 0;
			}
		}
		WinText.text = m_WinSum.ToString();

		CreditsText.text = m_Credits.ToString();
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		BetLineText.text = GetBet().ToString();

		UpdateBetLineControls();

		// The list is created only here, after a resumed bonus spin may already have run
		// StartSpin; HideAllWonEffects checks it for null for that reason.
		m_WonLines = new List<CWonLineGryphonTreasures>();
		m_IsAutoSpin = false;
		m_ScatterCount = 0;
		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}

	private void Update()
	{
		// Click debounce timer; it stops growing once it reaches ButtonDisabledTime, and
		// IsButtonClickEnabled resets it to zero.
		if (m_ButtonDisabledTimeout < ButtonDisabledTime)
		{
			m_ButtonDisabledTimeout += Time.deltaTime;
		}

		// The stop button appears only after the spin has run for ShowStopSpinButtonTimeOut
		// seconds.
		if (m_CanShowStopSpinButton == true)
		{
			m_ShowStopSpinButtonTime += Time.deltaTime;
			if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
			{
				StopSpinButton.gameObject.SetActive(true);
				m_ShowStopSpinButtonTime = 0f;
				m_CanShowStopSpinButton = false;
			}
		}

		if (m_IsWonEffectEnabled == false)
		{
			return;
		}

		// Once the current won line has been shown for m_EffectTimeout seconds, HideWonEffect
		// advances to the next one.
		m_WonEffectTime += Time.deltaTime;

		if (m_WonEffectTime > m_EffectTimeout)
		{
			HideWonEffect();
		}
	}

	#region Spin
	/// <summary>
	/// Starts a spin. A bonus spin uses up one free spin, a tournament spin is passed to the
	/// tournament game, and a normal spin deducts bet times active lines from credits. Each reel
	/// then starts with a random offset, and the method saves state.
	/// </summary>
	public void StartSpin()
	{
		m_ScatterCount = 0;
		m_CanContinueSpin = true;
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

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
			m_Credits -= (GetBet() * m_ActivePayLinesCount);
			CreditsText.text = m_Credits.ToString();
			m_WasBonusGamePlaing = false;
		}

		SpinButton.interactable = false;

		// The manual stop and auto buttons are offered only in manual base-game spins.
		if ((m_IsAutoSpin == false) && (m_IsBonusGameActive == false))
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0f;
			AutoButton.gameObject.SetActive(true);
		}
		m_SpinedSymbolsCount = 0;

		int ReelsLength = m_Reels.Length;
		for (int i = 0; i < ReelsLength; i++)
		{
			// The i-th reel to start is counted from the end the pay lines are read from. With a
			// 0.4 s delay and five reels RightToLeft, reel 4 starts at 0 s and reel 0 at 1.6 s.
			int ReelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? i : (ReelsLength - 1 - i);
			int SpinOffset = UnityEngine.Random.Range(RandMin, RandMax);
			// During bonus spins most draws replace the offset with one that keeps scatters off
			// the visible rows, which limits retriggers.
			if ((m_IsBonusGameActive == true) && (UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame))
			{
				SpinOffset = m_Reels[ReelIndex].GetSpinOffsetWithoutScatter(SpinOffset);
			}

			m_SpinedSymbolsCount += m_Reels[ReelIndex].StartSpin(SpinTime, SpinSpeed, (ReelDelayTime * i), SpinOffset);
			m_SpinedReels[i] = 0;
		}
		UpdateBetLineControls();
		SavePlayerStates();

		if (m_IsBonusGameActive == false)
		{
			m_Audio.PlayOneShot(ReelSpin);
		}
	}

	/// <summary>
	/// Ends the spin early. Clearing m_CanContinueSpin prevents the scatter extension from
	/// restarting reels after this stop.
	/// </summary>
	public void StopSpin()
	{
		m_Audio.Stop();
		StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;
		foreach (CReelGryphonTreasures m_Reel in m_Reels)
		{
			m_Reel.StopSpin();
		}
	}
	#endregion

	#region Get/Set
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
	/// Outside tournaments the index must lie in BetLineConfig; in a tournament it is ignored and
	/// the fixed tournament bet is returned.
	/// </summary>
	public int GetBetByIndex(int BetIndex)
	{
		if (m_IsTournamentActive == false)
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

	public void SetBonusIconType(ESymbolTypeGryphonTreasures _BonusType)
	{
		m_BonusIconType = (int)_BonusType;
	}

	public ESymbolTypeGryphonTreasures GetBonusIconType()
	{
		// Stored as ObscuredInt, so it is unwrapped to int before the cast to the enum; the saved
		// default of -1 does not correspond to a named value here.
		return (ESymbolTypeGryphonTreasures)(int)m_BonusIconType;
	}

	public int GetBonusSpinCount()
	{
		return m_BonusSpinCount;
	}
	#endregion

	#region Init
	/// <summary>
	/// Initialises both reel sets, parents them under this object, and gives each a random start
	/// position. Both sets stay alive; only their symbol visibility changes.
	/// </summary>
	private void InitReels()
	{
		m_Reels_Base = new CReelGryphonTreasures[ReelsCount];
		m_Reels_Bonus = new CReelGryphonTreasures[ReelsCount];
		m_SpinedReels = new int[ReelsCount];

		for (int i = 0; i < ReelsCount; i++)
		{
			CReelGryphonTreasures Reel = BaseReel[i];
			Reel.Init(this, i);
			Reel.GetComponent<Transform>().SetParent(this.transform);
			Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
			m_Reels_Base[i] = Reel;
		}

		for (int i = 0; i < ReelsCount; i++)
		{
			CReelGryphonTreasures Reel = BonusReel[i];
			Reel.Init(this, i);
			Reel.GetComponent<Transform>().SetParent(this.transform);
			Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
			m_Reels_Bonus[i] = Reel;
		}
		SetCurrentReel(m_IsBonusGameActive);
	}

	/// <summary>
	/// Switches which reel set spins and is scored. Symbols of the inactive set are deactivated so
	/// only one set shows.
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

	private void SetVisibleStatusReel(CReelGryphonTreasures[] ReelList, bool IsVisible)
	{
		foreach (CReelGryphonTreasures m_Reel in ReelList)
		{
			foreach (CSymbolGryphonTreasures m_Symbol in m_Reel.m_Symbols)
			{
				m_Symbol.gameObject.SetActive(IsVisible);
			}
		}
	}

	/// <summary>
	/// Creates one CPayLine per configured line. The label offset counters are sized by rows
	/// because labels are stacked per symbol row.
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
			CPayLine payLine = Instantiate<CPayLine>(PayLineBase);
			payLine.Init(this, i, LinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
			payLine.GetComponent<Transform>().SetParent(this.transform);
			m_PayLines[i] = payLine;
		}
	}

	/// <summary>
	/// Builds a new pay line through the given scatter cells each time scatters pay; index 0 and
	/// count 0 place it outside the numbered lines.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		CPayLine payLine = Instantiate<CPayLine>(PayLineBase);
		payLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
		payLine.GetComponent<Transform>().SetParent(this.transform);
		return payLine;
	}

	private void InitSymbols()
	{
		m_Symbols = new CSymbolGryphonTreasures[ReelsCount, SymbolsCount];
	}

	/// <summary>
	/// Called by a reel as each symbol settles. Rows outside 0..SymbolsCount-1 are ignored, so only
	/// visible cells fill m_Symbols and count toward the reel being complete.
	/// </summary>
	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolGryphonTreasures _Symbol)
	{
		if ((_SymbolIndex >= 0) && (_SymbolIndex < SymbolsCount))
		{
			m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
			m_SpinedReels[_ReelIndex]++;
			if (_Symbol.GetSymbolType() == ESymbolTypeGryphonTreasures.ST_SCATTER)
			{
				m_ScatterCount++;
			}

			int ReelsLength = m_Reels.Length;
			// The checks below run once per reel, when all of its visible rows have reported.
			if (m_SpinedReels[_ReelIndex] == SymbolsCount)
			{
				bool HasScatter = false;
				for (int i = 0; i < SymbolsCount; i++)
				{
					if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeGryphonTreasures.ST_SCATTER)
					{
						HasScatter = true;
						break;
					}
				}

				// The scatter sound plays only if this reel has a scatter and three scatters are
				// still reachable, counting the reels with higher indices. For example, with 5
				// reels, reel 1 finished and 1 scatter, 1+5-1-1 = 4, so Scatters[0] plays.
				bool PlayScatterSound = HasScatter && ((m_ScatterCount + ReelsLength - _ReelIndex - 1) >= 3);
				AudioClip Clip = PlayScatterSound ? Scatters[m_ScatterCount - 1] : ReelStop;
				m_Audio.PlayOneShot(Clip);

				// With two scatters down and reels still spinning, the remaining reels are
				// extended to build tension. They stop at staggered times: 1.5 s, 2.25 s, 3.0 s
				// and so on, each half a ScatterSpinTime after the previous one.
				if ((m_CanContinueSpin == true) && (m_ScatterCount >= 2) && (_ReelIndex < (ReelsLength - 1)))
				{
					// The bonus spin sound waits until the stop clip has finished.
					StartCoroutine(DelayAction(Clip.length, delegate 
					{
						m_Audio.Stop();
						m_Audio.PlayOneShot(ReelSpinBonus);
					}));
					float SpinTimeout = ScatterSpinTime;
					for (int i = _ReelIndex; i < (ReelsLength - 1); i++)
					{
						m_Reels[i + 1].СontinueSpin(SpinTimeout, ScatterSpinSpeed);
						SpinTimeout += (ScatterSpinTime / 2);
					}
					m_CanContinueSpin = false;
				}
			}
		}
	}

	/// <summary>
	/// When the last moving symbol stops, evaluation waits for the stop clip's length so the win
	/// sounds don't overlap it.
	/// </summary>
	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolGryphonTreasures _Symbol)
	{
		m_SpinedSymbolsCount--;
		if (m_SpinedSymbolsCount > 0)
		{
			return;
		}
		m_Audio.Stop();
		StartCoroutine(DelayAction(ReelStop.length,delegate
		{
			CheckPayLines();
			StopSpinButton.gameObject.SetActive(false);
			m_CanShowStopSpinButton = false;
		}));
	}
	#endregion

	#region Bonus Game
	/// <summary>
	/// Called when the bonus panel closes. A finished round clears bonus mode, marks that a video
	/// ad is due, and starts the take/risk prompt. An unfinished round spins again, after the zero
	/// delay from CheckBonusGameIcon when it was already running.
	/// </summary>
	public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
	{
		bool WasActiveGame = _IsBonusGameActive;
		m_IsBonusGameActive = !_IsBonusGameFinished;
		SavePlayerStates();

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_IsAutoSpin = false;
		if (_IsBonusGameFinished)
		{
			m_WasBonusGamePlaing = true;
			SetBonusIconType(ESymbolTypeGryphonTreasures.ST_INVALID);
			PlayWaitingTakeWon();
		}
		else
		{
			if (WasActiveGame == true)
			{
				float CheckTime = CheckBonusGameIcon();
				StartCoroutine(DelayAction(CheckTime, delegate 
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
	#endregion

	#region Risk Game
	public void OnRiskGameCardSelected()
	{
		TakeButton.interactable = false;
		RiskButton.interactable = false;
	}

	/// <summary>
	/// A loss zeroes the win and leaves only the close button. A dead heat re-enables Take and
	/// leaves the win unchanged. A win doubles it, for example 40 becomes 80.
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
	#endregion

	#region Navigation
	/// <summary>
	/// The scene load is delayed by ExitTimeout so the close sound can play, and ads are shut down
	/// before leaving.
	/// </summary>
	public override void ExitToLobby()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout, delegate 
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
		StartCoroutine(DelayAction(ExitTimeout, delegate 
		{
			if (m_AdsSystem != null)
			{
				m_AdsSystem.Shutdown();
			}
			// Records "Slot1" as the scene that led to the free credits screen.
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
			{
				m_AdsSystem.Shutdown();
			}
			SceneManager.LoadScene("TournamentsMenu");
		}));
	}
	#endregion

	#region Buttons Methods
	/// <summary>
	/// Bounds and debounce checks happen in SetActivePayLinesCount and SetBetLineIndex, so these
	/// four handlers only pass the neighbouring value.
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
	/// Grants 5 free spins and opens the bonus panel. The panel receives the current active flag
	/// before it is set, and the tournament UI is hidden only when the bonus starts from the base
	/// game.
	/// </summary>
	public void OnCheatBonusButtonClick()
	{
		m_BonusSpinCount = 5;
		m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
		if ((m_IsTournamentActive == true) && (m_IsBonusGameActive == false))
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
		if (IsButtonClickEnabled() == false)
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
		if (IsButtonClickEnabled() == false)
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
		if (IsButtonClickEnabled() == false)
		{
			return;
		}
		m_IsAutoSpin = false;
		// If won lines are still showing, Take and Risk were hidden because auto mode was on, so
		// they are restored here.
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
		{
			return;
		}

		// An open risk panel is closed first, so the amount taken reflects the risk result.
		if (m_IsRiskGameActive == true)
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
	/// No debounce here; RiskButton is made non-interactable instead so a second press can't reopen
	/// the panel.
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
	}
	#endregion

	/// <summary>
	/// Moves the win into credits. The win is cleared and saved only when it was positive and
	/// credits end up positive. CheckCredits may then lower the bet or lines, or end the game.
	/// </summary>
	private void TakeWin()
	{
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_Credits += m_WinSum;
		if ((m_WinSum > 0) && (m_Credits > 0))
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
	/// Shrinks the bet and then the line count until a spin fits the credits plus the pending win.
	/// For example, with 30 credits, bets [1,2,5] at index 2 and 10 lines: 5*10 = 50 is too much
	/// and 2*10 = 20 fits, so the index becomes 1 with 10 lines. With 0 credits no line count fits
	/// and the game ends. Tournaments skip this check.
	/// </summary>
	private bool CheckCredits()
	{
		if (m_IsTournamentActive == true)
		{
			return true;
		}

		bool EnoughMoney = false;

		int TotalCredits = m_Credits + m_WinSum;

		for (int i = m_BetLineIndex; i >= 0; i--)
		{
			if ((GetBetByIndex(i)*m_ActivePayLinesCount) <= TotalCredits || i == 0)
			{
				m_BetLineIndex = i;
				break;
			}
		}

		for (int i = m_ActivePayLinesCount; i >= 1; i--)
		{
			if (GetBet()*i <= TotalCredits)
			{
				m_ActivePayLinesCount = i;
				EnoughMoney = true;
				break;
			}
		}

		UpdateBetLineControls();

		if (EnoughMoney == false)
		{
			GameOver();
			return false;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// Locks every control; a tournament shows its final score instead of the normal game over
	/// menu.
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

		if (m_IsTournamentActive == false)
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
	/// Accepts only 1..number of pay lines. It hides the old set, shows the new first _Count lines,
	/// and passes ShowLine whether the info menu is visible.
	/// </summary>
	private void SetActivePayLinesCount(int _Count)
	{
		if (IsButtonClickEnabled() == false)
		{
			return;
		}
		if ((_Count < 1) || (_Count > m_PayLines.Length))
		{
			return;
		}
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

	private void SetBetLineIndex(int _Index)
	{
		if (IsButtonClickEnabled() == false)
		{
			return;
		}
		if ((_Index < 0) || (_Index >= BetLineConfig.Length))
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
	/// Increases are offered only if the next step is affordable from credits alone. All buttons
	/// are locked during auto mode, bonus, the win display, risk, a spin, or while a win is
	/// pending. Lines beyond the active count are hidden.
	/// </summary>
	private void UpdateBetLineControls()
	{
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		LinesText.text = m_ActivePayLinesCount.ToString();
		BetLineText.text = GetBet().ToString();
		bool CanIncLine = (m_ActivePayLinesCount < m_PayLines.Length) && ((GetBet()*(m_ActivePayLinesCount + 1)) <= m_Credits);
		bool CanIncBet = (m_BetLineIndex < (BetLineConfig.Length - 1)) && ((GetBetByIndex(m_BetLineIndex + 1)*m_ActivePayLinesCount) <= m_Credits);
		bool CanClick = (m_IsAutoSpin == false) && (m_IsBonusGameActive == false) && (m_IsWonEffectEnabled == false) && (m_IsRiskGameActive == false) && (m_SpinedSymbolsCount <= 0) && (m_WinSum == 0);

		IncLinesButton.interactable = CanClick && CanIncLine;
		IncBetLineButton.interactable = CanClick && CanIncBet;
		DecLinesButton.interactable = CanClick && (m_ActivePayLinesCount > 1);
		DecBetLineButton.interactable = CanClick && (m_BetLineIndex > 0);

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
		if (_IsVisible == false)
		{
			for (int i = 0; i < m_PayLines.Length; i++)
			{
				m_PayLines[i].HideLine();
			}
		}
	}

	private void TryUpdateMenuInfo()
	{
		if (m_MenuInfo.isActiveAndEnabled == false)
		{
			return;
		}
		m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
	}

	/// <summary>
	/// Centres the grid on the origin using integer halves of the counts. With 5 reels and 3 rows,
	/// cell (0,0) maps to (-2.8, -1.28).
	/// </summary>
	public override Vector2 CoordToPos(Vector2 _Coord)
	{
		Vector2 Pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
		return Pos;
	}

	/// <summary>
	/// Each call takes the next slot for that row, alternating around the centre. Calls 0,1,2,3,4
	/// map to 0, -1, +1, -2, +2 steps. The counters are never reset after InitPayLines.
	/// </summary>
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		float Step = CellSize.y / LabelOnSymbol;

		int Count = m_LeftLabelPositionYOffsets[_SymbolIndex];
		m_LeftLabelPositionYOffsets[_SymbolIndex]++;
		if ((Count % 2) != 0)
		{
			Count = -Count - 1;
		}
		return (Step * (Count / 2));
	}

	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		float Step = CellSize.y / LabelOnSymbol;

		int Count = m_RightLabelPositionYOffsets[_SymbolIndex];
		m_RightLabelPositionYOffsets[_SymbolIndex]++;
		if ((Count % 2) != 0)
		{
			Count = -Count - 1;
		}
		return (Step * (Count / 2));
	}

	#region Win Methods
	/// <summary>
	/// Scores the active pay lines and then the scatters, adds each win to m_WinSum, and decides
	/// what happens next. Bonus spins pay three times as much.
	/// </summary>
	private void CheckPayLines()
	{
		int BonusMul = IsBonusGameActive() ? 3 : 1;
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();
		for (int i = 0; i < m_ActivePayLinesCount; i++)
		{
			List<int> Indexes = new List<int>();
			List<CSymbolGryphonTreasures> Symbols = new List<CSymbolGryphonTreasures>();
			List<int> WildIndexes = new List<int>();
			List<CSymbolGryphonTreasures> WildSymbols = new List<CSymbolGryphonTreasures>();

			Vector2[] Cells = PayLinesConfig.GetLineCells(i);
			int StartReelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : (Cells.Length - 1);
			bool CheckWildSymbol = false;

			CSymbolGryphonTreasures FirstSymbol = m_Symbols[(int)Cells[StartReelIndex].x, (int)Cells[StartReelIndex].y];
			ESymbolTypeGryphonTreasures FirstSymbolType = FirstSymbol.GetSymbolType();
			// A leading wild has no type yet (ST_INVALID). The first non-wild symbol then sets the
			// run's type, and later symbols must match it or be wild.
			ESymbolTypeGryphonTreasures CurType = (FirstSymbolType == ESymbolTypeGryphonTreasures.ST_WILD) ? ESymbolTypeGryphonTreasures.ST_INVALID : FirstSymbolType;
			Indexes.Add(StartReelIndex);
			Symbols.Add(FirstSymbol);
			if (FirstSymbolType == ESymbolTypeGryphonTreasures.ST_WILD)
			{
				WildIndexes.Add(StartReelIndex);
				WildSymbols.Add(FirstSymbol);
				CheckWildSymbol = true;
			}
			for (int j = 1; j < Cells.Length; j++)
			{
				int ReelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? j : (StartReelIndex - j);
				CSymbolGryphonTreasures CurSymbol = m_Symbols[(int)Cells[ReelIndex].x, (int)Cells[ReelIndex].y];
				ESymbolTypeGryphonTreasures SymbolType = CurSymbol.GetSymbolType();
				// A scatter on the line ends the run, since scatters are paid separately below.
				if ((SymbolType == ESymbolTypeGryphonTreasures.ST_SCATTER) || (CurType == ESymbolTypeGryphonTreasures.ST_SCATTER))
				{
					break;
				}
				if ((CurType != ESymbolTypeGryphonTreasures.ST_INVALID) && (CurType != SymbolType) && (SymbolType != ESymbolTypeGryphonTreasures.ST_WILD))
				{
					break;
				}
				// FirstSymbol ends up as the last non-wild symbol in the run; its cost table and
				// minimum length are used for the payout.
				if (SymbolType != ESymbolTypeGryphonTreasures.ST_WILD)
				{
					CurType = SymbolType;
					FirstSymbol = CurSymbol;
				}
				else
				{
					CheckWildSymbol = true;
				}
				Indexes.Add(ReelIndex);
				Symbols.Add(CurSymbol);

				// Wilds are counted as a separate wild-only run only while they continue unbroken
				// from the start, which holds when WildIndexes.Count equals j.
				if ((SymbolType == ESymbolTypeGryphonTreasures.ST_WILD) && (WildIndexes.Count == j))
				{
					WildIndexes.Add(ReelIndex);
					WildSymbols.Add(CurSymbol);
				}
			}
			int IndexCount = Indexes.Count;
			int MinSize = FirstSymbol.GetMinSize();

			int WildIndexCount = WildIndexes.Count;
			int FullReelCount = GetReelsCount();
			if (WildIndexCount != 0)
			{
				FullReelCount = WildSymbols[0].GetMinSize();
			}
			// A line is skipped only if both runs are too short. The wild run's threshold is the
			// wild's own minimum size, or ReelsCount when the run has no wilds.
			if ((IndexCount < MinSize) && (WildIndexCount < FullReelCount))
			{
				continue;
			}

			// Any wild in the run doubles the symbol payout. The wild-only payout is not doubled,
			// and the larger of the two is paid. For example, with bet 2, a 4-run cost of 10 with
			// a wild gives 10*2*2 = 40, which beats a 2-wild cost of 5, giving 10.
			int WildMul = CheckWildSymbol ? 2 : 1;
			int SimpleWinSum = FirstSymbol.GetCost(IndexCount) * GetBet() * WildMul * BonusMul;
			int WildWinSum = 0;
			if (WildIndexCount != 0)
			{
				WildWinSum = WildSymbols[0].GetCost(WildIndexCount) * GetBet() * BonusMul;
			}
			if (SimpleWinSum > WildWinSum)
			{
				float ShowTime = WonEffectTime;
				EWonType WonType = EWonType.WT_BASE;
				if (CurType == ESymbolTypeGryphonTreasures.ST_INVALID) CurType = ESymbolTypeGryphonTreasures.ST_WILD;
				// The clip lists are indexed by symbol type, so each list needs an entry for every
				// type that can win, including ST_WILD.
				AudioClip Clip = IconsWonShort[(int)CurType];
				if ((IndexCount > ShortWonEffectIconCount) && (IndexCount < ExtraWonEffectIconCount))
				{
					ShowTime = WonEffectTime;
					WonType = EWonType.WT_BASE;
					Clip = IconsWonMiddle[(int)CurType];
				}
				else if (IndexCount >= ExtraWonEffectIconCount)
				{
					ShowTime = ExtraWonEffectTime;
					WonType = EWonType.WT_EXTRA;
					Clip = IconsWonLong[(int)CurType];
				}

				SetGreyscaleIconMode();
				foreach (CSymbolGryphonTreasures Symbol in Symbols)
				{
					Symbol.ShowWonEffect(WonType);
				}
				m_WonLines.Add(new CWonLineGryphonTreasures(SimpleWinSum, m_PayLines[i], Indexes, Symbols, ShowTime, WonType, m_Audio, Clip));
				m_WinSum += SimpleWinSum;
			}
			else
			{
				SetGreyscaleIconMode();
				AudioClip Clip = IconsWonShort[(int)ESymbolTypeGryphonTreasures.ST_WILD];
				if ((WildIndexCount > ShortWonEffectIconCount) && (WildIndexCount < ExtraWonEffectIconCount))
				{
					Clip = IconsWonMiddle[(int)ESymbolTypeGryphonTreasures.ST_WILD];
				}
				else if (WildIndexCount >= ExtraWonEffectIconCount)
				{
					Clip = IconsWonLong[(int)ESymbolTypeGryphonTreasures.ST_WILD];
				}

				foreach (CSymbolGryphonTreasures Symbol in Symbols)
				{
					Symbol.ShowWonEffect(EWonType.WT_BASE);
				}
				m_WonLines.Add(new CWonLineGryphonTreasures(WildWinSum, m_PayLines[i], WildIndexes, WildSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, Clip));
				m_WinSum += WildWinSum;
			}
		}

		// Scatters pay anywhere on the visible grid, regardless of pay lines.
		List<Vector2> ScatterCells = new List<Vector2>();
		List<int> ScatterIndexes = new List<int>();
		List<CSymbolGryphonTreasures> Scatters = new List<CSymbolGryphonTreasures>();
		int ScatterCount = 0;

		for (int i = 0; i < ReelsCount; i++)
		{
			for (int j = 0; j < SymbolsCount; j++)
			{
				CSymbolGryphonTreasures Symbol = m_Symbols[i, j];
				if (Symbol.GetSymbolType() != ESymbolTypeGryphonTreasures.ST_SCATTER)
				{
					continue;
				}
				ScatterCells.Add(new Vector2(i, j));
				Scatters.Add(Symbol);
				ScatterIndexes.Add(ScatterCount++);
			}
		}

		if ((Scatters.Count > 0) && (Scatters[0].GetMinSize() <= ScatterCount))
		{
			SetGreyscaleIconMode();
			CPayLine scatterLine = CreateScatterLine(ScatterCells);
			// The scatter payout is multiplied by the active line count, because it covers the
			// whole bet rather than a single line.
			int ScatterWinSum = Scatters[0].GetCost(ScatterCount) * GetBet() * m_ActivePayLinesCount * BonusMul;
			AudioClip Clip = ScatterCount >= 3 ? IconsWonScatterLong : IconsWonScatter;
			// Three or more scatters create a WT_SCATTER line, which triggers the bonus after
			// display, so Take and Risk are locked. The scatter line is always added last, which
			// HideWonEffect relies on.
			if (ScatterCount >= 3)
			{
				m_WonLines.Add(new CWonLineGryphonTreasures(ScatterWinSum, scatterLine, ScatterIndexes, Scatters, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, Clip));
				TakeButton.interactable = false;
				RiskButton.interactable = false;
			}
			else
			{
				m_WonLines.Add(new CWonLineGryphonTreasures(ScatterWinSum, scatterLine, ScatterIndexes, Scatters, ScatterEffectTime, EWonType.WT_BASE, m_Audio, Clip));
				foreach (CSymbolGryphonTreasures Symbol in Scatters)
				{
					Symbol.ShowWonEffect(EWonType.WT_BASE);
				}
			}
			m_WinSum += ScatterWinSum;
		}

		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);
		SavePlayerStates();

		// If credits can't cover any bet, CheckCredits has already shown game over and nothing
		// further runs.
		if ((m_IsTournamentActive == false) && (CheckCredits() == false))
		{
			return;
		}

		if (m_IsBonusGameActive == true)
		{
			m_BonusGame.SetWinText(m_WinSum);
		}

		// With no wins, a finished tournament ends here; otherwise the spin button is re-enabled
		// for the next manual spin.
		if ((m_WonLines.Count == 0) && (CheckTournamentsGame() == false))
		{
			return;
		}

		if (m_IsAutoSpin == false)
		{
			SpinButton.interactable = true;
			AutoButton.gameObject.SetActive(false);
		}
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
			float CheckTime = CheckBonusGameIcon();
			StartCoroutine(DelayAction(CheckTime, delegate 
			{
				OnBonusEffectFinished();
			}));
		}
		else if (m_IsAutoSpin == true)
		{
			TakeWin();
			StartCoroutine(DelayAction(AutoSpinTimeout, delegate 
			{
				StartSpin();
			}));
		}
	}

	/// <summary>
	/// Greys the whole grid once per evaluation. Because of the count check it runs only before the
	/// first won line is added.
	/// </summary>
	private void SetGreyscaleIconMode()
	{
		if ((m_CheatEffectType != EEffectType.ET_Grayscale) || (m_WonLines.Count != 0))
		{
			return;
		}
		foreach (CSymbolGryphonTreasures Symbol in m_Symbols)
		{
			if (Symbol != null)
			{
				Symbol.SetGrayScaleMode();
			}
		}
	}

	/// <summary>
	/// Starts a display pass at the first won line. The bonus background music is paused until the
	/// pass ends.
	/// </summary>
	private void ShowAllWonEffects()
	{
		m_IsWonEffectEnabled = true;
		m_WonEffectTime = 0f;
		m_WonLinesIndex = 0;
		if (m_IsBonusGameActive == true)
		{
			m_BonusBackAudio.Pause();
		}
		ShowWonEffect();
	}

	private void HideAllWonEffects()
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
		foreach (CSymbolGryphonTreasures Symbol in m_Symbols)
		{
			if (Symbol != null)
			{
				Symbol.SetBaseColor();
				Symbol.HideWonEffect();
			}
		}
		// Can be reached from Init before m_WonLines exists, hence the null check.
		if (m_WonLines != null)
		{
			foreach (CWonLineGryphonTreasures WonLine in m_WonLines)
			{
				WonLine.HideWonEffect(false);
			}
		}
	}

	/// <summary>
	/// On the first pass each line uses its own show time; later passes use
	/// WonEffectShowSecondTime. A scatter line clears the per-symbol effects first so only the
	/// scatter effect is visible.
	/// </summary>
	private void ShowWonEffect()
	{
		SetDarkColor();
		CWonLineGryphonTreasures WonLine = m_WonLines[m_WonLinesIndex];
		if (m_IsWonEffectShowFirstTime == true)
		{
			m_EffectTimeout = WonLine.GetShowTime();
		}
		else
		{
			m_EffectTimeout = WonEffectShowSecondTime;
		}
		if (WonLine.IsScatter() == true)
		{
			foreach (CSymbolGryphonTreasures Symbol in m_Symbols)
			{
				Symbol.HideWonEffect();
			}
		}
		WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}

	/// <summary>
	/// Moves to the next won line. After the last one it decides what to do: award bonus spins,
	/// continue the bonus round, continue auto mode, or repeat the display.
	/// </summary>
	private void HideWonEffect()
	{
		m_WonEffectTime = 0f;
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
			bool WasFirstTimeEffect = m_IsWonEffectShowFirstTime;
			m_IsWonEffectShowFirstTime = false;
			m_WonLinesIndex = 0;
			foreach (CPayLine PayLine in m_PayLines)
			{
				PayLine.HideOutLines();
				PayLine.SetLabelBaseColor();
			}
			if (m_IsBonusGameActive == true)
			{
				m_BonusBackAudio.Play();
			}
			// Only the last line can be a scatter line, because CheckPayLines adds it last. It
			// grants BonusSpinCount free spins, or adds them during a bonus, and opens the bonus
			// panel.
			if (WasScatter == true)
			{
				SetDarkColor();
				if (m_IsBonusGameActive == false)
				{
					m_BonusSpinCount = BonusSpinCount;
				}
				else
				{
					m_BonusSpinCount += BonusSpinCount;
				}

				m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
				if ((m_IsTournamentActive == true) && (m_IsBonusGameActive == false))
				{
					m_TournamentGame.SetUIVisible(false, true);
				}
				m_IsBonusGameActive = true;
				SavePlayerStates();
			}
			else if (m_IsBonusGameActive == true)
			{
				float CheckTime = CheckBonusGameIcon();
				StartCoroutine(DelayAction(CheckTime, delegate 
				{
					OnBonusEffectFinished();
				}));
			}
			else if (m_IsAutoSpin == true)
			{
				TakeWin();
				if (CheckTournamentsGame() == false)
				{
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
				if (WasFirstTimeEffect)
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
			foreach (CSymbolGryphonTreasures Symbol in m_Symbols)
			{
				Symbol.SetDarkColor();
			}
		}
		foreach (CPayLine PayLine in m_PayLines)
		{
			PayLine.SetLabelDarkColor();
		}
	}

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
	/// Runs the callback after the wait without rechecking game state, so callers must still be
	/// valid when it fires.
	/// </summary>
	private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

	/// <summary>
	/// Saves state and returns a zero delay for the callers' DelayAction.
	/// </summary>
	private float CheckBonusGameIcon()
	{
		SavePlayerStates();
		return 0f;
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
	/// Stops any earlier prompt loop before starting a new one, so only one repeating loop runs at
	/// a time.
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

	private void PlayWaitingEffect()
	{
		if (m_IsWaitingEnabled == false)
		{
			return;
		}
		// Schedules four sprite swaps at 0, 0.5, 1.0 and 1.5 s within each 2 s cycle. Even steps
		// light Take and dim Risk, odd steps the reverse. The loop then calls itself again after
		// the full cycle.
		const int SwitcherCount = 4;
		float DelayTime = 0f;
		for (int count = 0; count < SwitcherCount; count++)
		{ 
			DelayTime = (PlayWaitingEffectTime / SwitcherCount) * count;
			bool IsTakeEnabled = (count % 2) == 0;
			StartCoroutine(DelayAction(DelayTime, delegate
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

	/// <summary>
	/// The sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite does
	/// nothing once it is false. Swaps that are still scheduled then do nothing.
	/// </summary>
	private void StopWaitingEfect()
	{
		SetTakeRiskButtonSprite(true, true);
		m_IsWaitingEnabled = false;
	}

	private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
	{
		if (m_IsWaitingEnabled == false)
		{
			return;
		}
		TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
		RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
	}
	#endregion

	#region Save/Load
	/// <summary>
	/// Outside tournaments, bonus state goes to ObscuredPrefs and credits, lines, bet and win go
	/// through UserManager. In a tournament everything is handed to the tournament game instead.
	/// </summary>
	public override void SavePlayerStates()
	{
		if (m_IsTournamentActive == false)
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
	/// The tournament flag decides the source. Normal play falls back to defaults for missing keys.
	/// Tournaments start from DefaultCredits and bet index 0 and use the tournament's stored bet,
	/// win and bonus state. Both modes take the line count from UserManager.MaxLines.
	/// </summary>
	private void LoadPlayerStates()
	{
		m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
		if (m_IsTournamentActive == false)
		{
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
			CCurrentTournamentData TournData = UserManager.Instance.GetCurrentTournament();
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;
			m_TournamentBet = TournData.m_Bet;
			m_WinSum = TournData.m_WinSum;
			m_IsBonusGameActive = TournData.m_IsBonusGameActive;
			m_BonusIconType = TournData.m_BonusIconType;
			m_BonusSpinCount = TournData.m_BonusSpinCount;
			m_TournamentGame.LoadPlayerStates(TournData.m_ID, TournData.m_Score, TournData.m_SpinCount, TournData.m_TimeLeft);
		}
	}
	#endregion

	/// <summary>
	/// Shows a video only once after a finished bonus round; the flag is cleared before the call.
	/// </summary>
	private void TryShowVideoAds()
	{
		if (m_WasBonusGamePlaing == false)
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
	/// Rejects clicks that come within ButtonDisabledTime of the last accepted one; each accepted
	/// click restarts the timer.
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

	private void SetTournamentsWin(int _Win)
	{
		if (m_IsTournamentActive == false)
		{
			return;
		}
		m_TournamentGame.SetWin(_Win);
	}

	private void AddTournamentsScore(int _Score)
	{
		if (m_IsTournamentActive == false)
		{
			return;
		}
		m_TournamentGame.AddScore(_Score);
	}

	/// <summary>
	/// A tournament can end only outside a bonus round. Returns false after triggering game over,
	/// so callers stop their follow-up actions.
	/// </summary>
	private bool CheckTournamentsGame()
	{
		if ((m_IsTournamentActive == true) && (m_IsBonusGameActive == false) && (m_TournamentGame.CanContinueGame() == false))
		{
			m_IsAutoSpin = false;
			GameOver();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Defers the end while reels are spinning or a bonus round is running. It also defers while
	/// wins are listed: m_WonLinesIndex returns to 0 after each pass, so the first test holds
	/// whenever the latest evaluation produced any won line.
	/// </summary>
	public override void OnTournamentTimeFinushed()
	{
		if ((m_WonLinesIndex < m_WonLines.Count) || (m_SpinedSymbolsCount > 0) || (m_IsBonusGameActive == true))
		{
			return;
		}
		CheckTournamentsGame();
	}
}
