/*
 * Runs one slot machine scene. It charges the bet, spins the reels and collects landed symbols
 * through reel callbacks. It then scores pay lines and scatters, cycles the win highlights, and
 * hands control to bonus, risk and tournament sub-games. StartSpin starts every reel, and reels
 * report back through OnSymbolFinished and OnSymbolStopped. When the last symbol stops,
 * CheckPayLines fills m_WonLines and m_WinSum, and Update then times each highlight through
 * HideWonEffect, which decides what happens after the last one. Credits, bet index, line count,
 * win sum and bonus state are persisted by SavePlayerStates, and Start must load them before Init
 * reads them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;

/// <summary>
/// Start fetches this AudioSource as m_Audio, which plays reel, win and risk sounds.
/// </summary>
[RequireComponent(typeof(AudioSource))]

public class CSlotMachineFlamingFruit : CSlotMachineBase 
{
	/// <summary>
	/// Sets the order in which reels start spinning and the direction in which pay lines are
	/// scanned: LeftToRight starts at cell 0, any other value starts at the last cell.
	/// </summary>
	public ECheckPayLinesType CheckType;
	public int DefaultCredits = 1000;
	public int DefaultBetIndex;
	public float SpinSpeed = 0.5f;
	public float SpinTime = 2f;
	public float ScatterSpinSpeed = 0.7f;
	public float ScatterSpinTime = 1.5f;
	/// <summary>
	/// Bounds for the random offset given to each reel; Start overwrites both from UserManager, and
	/// Random.Range(int, int) excludes the upper bound, so the defaults yield -5 to 4.
	/// </summary>
	public int RandMin = -5;
	public int RandMax = 5;
	/// <summary>
	/// Percent chance per reel that a bonus spin may land a scatter; with 2, only rolls 0 and 1 out
	/// of 0..99 skip the offset adjustment that removes scatters.
	/// </summary>
	public int ChanceGetScatterInBonusGame = 2;
	public CReelFlamingFruit[] BaseReel;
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
	public float ReelDelayTime = 0.4f;
	public float ShowStopSpinButtonTimeOut = 1.6f;
	/// <summary>
	/// Free spins granted per scatter trigger: set outright when starting a bonus, added to the
	/// remaining count when retriggered inside one.
	/// </summary>
	public int BonusSpinCount = 10;
	public float BonusSetingIconTimeout = 0.25f;
	public float BonusPlayEffectTimeout=0.3f;
	public float AutoSpinTimeout = 0.5f;
	public float ExitTimeout = 1f;
	/// <summary>
	/// Per-line bet values indexed by m_BetLineIndex outside tournaments; the total stake is the
	/// value times the active line count.
	/// </summary>
	public int[] BetLineConfig;
	public CBonusGameFlamingFruit m_BonusGame;
	public CRiskGameFlamingFruit m_RiskGame;
	/// <summary>
	/// World spacing between cells, used by CoordToPos and the label offset helpers.
	/// </summary>
	public static Vector2 CellSize = new Vector2(1.4f, 1.29f);
	/// <summary>
	/// Number of label steps per cell height; with the default CellSize each step is 1.29 / 5 =
	/// 0.258.
	/// </summary>
	public static int LabelOnSymbol = 5;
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
	public bool IsScatterSupported;
	public GameObject DebugPanel;
	/// <summary>
	/// Thresholds on matched cell count: 3 or fewer pick the short win sound, 4 the middle one, and
	/// 5 or more the long sound with the extra effect.
	/// </summary>
	private int ShortWonEffectIconCount = 3;
	private int ExtraWonEffectIconCount = 5;
	/// <summary>
	/// Minimum seconds between accepted button clicks, enforced by IsButtonClickEnabled.
	/// </summary>
	private float ButtonDisabledTime = 0.3f;
	/// <summary>
	/// Per-line highlight time used after the first full pass over the won lines; the first pass
	/// uses each line's own show time.
	/// </summary>
	private	float WonEffectShowSecondTime = 1f;
	private float WonEffectTime = 2f;
	private float ExtraWonEffectTime = 4f;
	private float ScatterEffectTime = 6f;
	/// <summary>
	/// True during the first pass over won lines; HideWonEffect clears it at the end of that pass
	/// so later loops run shorter and the waiting effect starts only once.
	/// </summary>
	private bool m_IsWonEffectShowFirstTime = true;
	private CReelFlamingFruit[]	m_Reels;
	private CPayLine[] m_PayLines;
	/// <summary>
	/// Visible grid indexed [reel, row], filled by OnSymbolFinished as symbols land and read by
	/// scoring.
	/// </summary>
	private CSymbolFlamingFruit[,] m_Symbols;
	/// <summary>
	/// Total symbols still moving in the current spin: summed from each reel's StartSpin and
	/// decremented by OnSymbolStopped. A positive value blocks bet changes and tournament time-out
	/// handling.
	/// </summary>
	private int m_SpinedSymbolsCount;
	/// <summary>
	/// Per-reel count of visible rows that have landed; a reel is complete when its count reaches
	/// SymbolsCount.
	/// </summary>
	private int[] m_SpinedReels;
	/// <summary>
	/// Per-row call counters used to fan out the labels of several pay lines that end on the same
	/// row.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;
	private int[] m_RightLabelPositionYOffsets;
	private List<CWonLineFlamingFruit> m_WonLines;
	private int m_WonLinesIndex;
	private bool m_IsWonEffectEnabled;
	/// <summary>
	/// Seconds since the last accepted click, grown by Update and reset by IsButtonClickEnabled.
	/// </summary>
	private float m_ButtonDisabledTimeout;
	private float m_WonEffectTime;
	private float m_EffectTimeout;
	private bool m_CanShowStopSpinButton;
	private float m_ShowStopSpinButtonTime;
	private bool m_IsAutoSpin;
	/// <summary>
	/// Set when a bonus round ends; TryShowVideoAds consumes it so a video ad follows at most once
	/// per finished bonus.
	/// </summary>
	private bool m_WasBonusGamePlaing;
	private bool m_IsRiskGameActive;
	/// <summary>
	/// Scatters landed so far in the current spin, counted in OnSymbolFinished and reset by
	/// StartSpin.
	/// </summary>
	private int m_ScatterCount;
	/// <summary>
	/// Allows the scatter reel extension at most once per spin; StopSpin clears it so a manual stop
	/// cancels the extension.
	/// </summary>
	private bool m_CanContinueSpin;

	private ObscuredInt m_Credits = 0;
	private ObscuredInt m_BetLineIndex = 0;
	private ObscuredInt m_ActivePayLinesCount = 0;
	private ObscuredInt m_WinSum = 0;
	private ObscuredBool m_IsBonusGameActive = false;
	/// <summary>
	/// Bonus symbol type stored as an int, with -1 meaning none.
	/// </summary>
	private ObscuredInt m_BonusIconType = -1;
	private ObscuredInt m_BonusSpinCount = 0;

	private float PlayWaitingEffectTime = 2f;
	private bool m_IsWaitingEnabled;
	private Coroutine m_WaitingCoroutine;

	private AudioSource m_Audio;
	private AudioSource m_BonusBackAudio;
	[HideInInspector]
	public AudioSource m_ButtonsAudio;

	/// <summary>
	/// Only the ET_Grayscale value enables greying and darkening of symbols during win display.
	/// </summary>
	private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

	public ObscuredBool m_IsTournamentActive = false;
	/// <summary>
	/// Fixed per-line bet in tournaments, loaded from the current tournament and returned by
	/// GetBetByIndex for every index.
	/// </summary>
	private int m_TournamentBet = 10;
	public CTournamentGame m_TournamentGame;

	/// <summary>
	/// Order matters here: the crypto key must be set before LoadPlayerStates reads prefs, and
	/// loading must precede Init, which resumes bonus play and credits leftover wins.
	/// </summary>
	void Start()
	{
		if (m_AdsSystem != null)
		{
			m_AdsSystem.ShowBanners ();
		}
		
		// Loading runs with vSync off at 10 frames per second; Init restores vSync 1 and 40 frames
		// per second at its end.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 10;
		// Each camera is looked up by name, so the scene must contain objects with these exact
		// names and Camera components.
		GameObject.Find("MainCamera").GetComponent<Camera> ().aspect = DisplayAspect;
		GameObject.Find("IconsCamera").GetComponent<Camera> ().aspect = DisplayAspect;
		GameObject.Find("LinesCamera").GetComponent<Camera> ().aspect = DisplayAspect;
		GameObject.Find("UICamera").GetComponent<Camera> ().aspect = DisplayAspect;

		m_Audio = GetComponent<AudioSource> ();
		m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource> ();
		m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource> ();

		// The inspector values for spin randomness are replaced by values held in UserManager.
		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
		LoadPlayerStates ();
		Init ();
	}

	private void Init()
	{		
		// Pay lines are created first because UpdateBetLineControls, called later in Init, hides
		// lines by index in m_PayLines.
		InitPayLines ();
		InitReels ();
		InitSymbols ();
		m_BonusGame.Init (this);
		m_RiskGame.Init (this);
		m_TournamentGame.Init (this);
		m_MenuInfo.Init (this);
		// Tournament play hides the bet, line and credit controls, because the bet is fixed there.
		SetBaseGameControlsVisible (!m_IsTournamentActive);
		// A saved bonus with spins left resumes at once with a spin; a saved bonus with no spins
		// left is simply cleared.
		if (m_IsBonusGameActive) 
		{
			if (m_BonusSpinCount > 0) 
			{
				m_BonusGame.LoadGame ();
				StartSpin ();
			}
			else 
			{
				m_IsBonusGameActive = false;
			}
		}
		if (m_IsTournamentActive) 
		{
			m_TournamentGame.StartGame ();
		}
		// A win left untaken in a previous session is credited now, unless a bonus is still
		// running; for example, a saved win of 50 with 900 credits gives 950.
		if (!m_IsBonusGameActive && m_WinSum > 0) 
		{			
			m_Credits += m_WinSum;
			AddTournamentsScore (m_WinSum);
			m_WinSum = 0;
		}
		WinText.text = m_WinSum.ToString();
		CreditsText.text = m_Credits.ToString();
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		BetLineText.text = (GetBet()).ToString();
		UpdateBetLineControls ();
		// The list is created only here, so a resumed bonus spin started above reaches
		// HideAllWonEffects while m_WonLines is still null, which is why that method checks for
		// null.
		m_WonLines = new List<CWonLineFlamingFruit>();
		m_IsAutoSpin = false;
		m_ScatterCount = 0;
		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}

	/// <summary>
	/// Advances three timers: the click debounce, the delay before the stop button appears, and the
	/// display time of the current won line.
	/// </summary>
	void Update()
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
				StopSpinButton.gameObject.SetActive (true);
				m_ShowStopSpinButtonTime = 0;
				m_CanShowStopSpinButton = false;
			}
		}
		if (!m_IsWonEffectEnabled)
			return;
		m_WonEffectTime += Time.deltaTime;
		// When the current line's time is up, HideWonEffect moves on to the next won line or ends
		// the pass.
		if (m_WonEffectTime > m_EffectTimeout)
		{
			HideWonEffect ();
		}
	}

	/// <summary>
	/// Pays for the spin, resets per-spin state and starts every reel, each with a staggered delay
	/// and a random offset.
	/// </summary>
	public void StartSpin()
	{
		m_ScatterCount = 0;
		m_CanContinueSpin = true;
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects ();
		// Bonus spins cost a free spin, tournament spins are charged by the tournament game, and
		// normal spins deduct bet times lines, for example 5 x 10 = 50 credits.
		if (m_IsBonusGameActive) 
		{
			m_BonusSpinCount--;
			m_BonusGame.SetSpinCountText (m_BonusSpinCount);
		}
		else if (m_IsTournamentActive) 
		{
			m_TournamentGame.Spin ();
		}
		else 
		{
			m_Credits -= GetBet () * m_ActivePayLinesCount;
			CreditsText.text = m_Credits.ToString ();
			m_WasBonusGamePlaing = false;
		}
		SpinButton.interactable = false;

		// Only manual spins outside a bonus get the delayed stop button; Update shows it after
		// ShowStopSpinButtonTimeOut seconds.
		if (!m_IsAutoSpin && !m_IsBonusGameActive) 
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0;
			AutoButton.gameObject.SetActive (true);
		}

		m_SpinedSymbolsCount = 0;
        for (int i = 0, count = m_Reels.Length; i < count; i++)
        {
			// Reels start in scan order: with a right-to-left check type and 5 reels, i = 0 starts
			// reel 4 with no delay and i = 2 starts reel 2 after 0.8 s.
			int reelIndex = CheckType == ECheckPayLinesType.LeftToRight? i : count - 1 - i;
			int reelOffset = UnityEngine.Random.Range (RandMin, RandMax);
			// During bonus spins the offset is usually replaced by one the reel says carries no
			// scatter, which keeps retriggers rare.
			if (m_IsBonusGameActive && UnityEngine.Random.Range(0,100) >= ChanceGetScatterInBonusGame)
			{
				reelOffset = m_Reels [reelIndex].GetSpinOffsetWithoutScatter (reelOffset);
			}
			// Every reel reports how many symbols it will stop, and the sum is what
			// OnSymbolStopped counts down to zero.
			m_SpinedSymbolsCount += m_Reels [reelIndex].StartSpin (SpinTime, SpinSpeed, ReelDelayTime * i, reelOffset);
			m_SpinedReels [i] = 0;
        } 
		// Runs after m_SpinedSymbolsCount is positive, so the bet and line buttons become disabled
		// for the spin.
		UpdateBetLineControls ();
		// Saving here persists the deducted stake and the decremented free-spin count before the
		// result is known.
		SavePlayerStates ();
		if (!m_IsBonusGameActive) 
		{
			m_Audio.PlayOneShot (ReelSpin);
		}
	}

	/// <summary>
	/// Forces all reels to stop now and cancels any pending scatter extension.
	/// </summary>
	public void StopSpin()
	{
		m_Audio.Stop ();
		StopSpinButton.gameObject.SetActive (false);
		m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;
		foreach (CReelFlamingFruit reel in m_Reels) 
		{
			reel.StopSpin ();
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
		return GetBetByIndex (m_BetLineIndex);
	}

	/// <summary>
	/// Tournaments ignore the index and always use the fixed tournament bet.
	/// </summary>
	public int GetBetByIndex(int BetIndex)
	{		
		if (!m_IsTournamentActive) 
		{
			return BetLineConfig [BetIndex];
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

	public void SetBonusIconType(ESymbolTypeFlamingFruit _BonusType)
	{
		m_BonusIconType = (int)_BonusType;
	}

	public ESymbolTypeFlamingFruit GetBonusIconType()
	{
		return (ESymbolTypeFlamingFruit)(int)m_BonusIconType;
	}

	public int GetBonusSpinCount()
	{
		return (int)m_BonusSpinCount;
	}

	/// <summary>
	/// Uses the reels placed in BaseReel in index order, reparents them under this machine and
	/// scrolls each to a random start position.
	/// </summary>
	private void InitReels()
	{
		m_Reels = new CReelFlamingFruit[ReelsCount];
        m_SpinedReels = new int[ReelsCount];
		for(int i = 0; i < ReelsCount; i++)
		{
			CReelFlamingFruit resultReel = BaseReel[i];
			resultReel.Init (this, i);
			resultReel.GetComponent<Transform> ().SetParent(this.transform);
			resultReel.MoveOn (UnityEngine.Random.Range (RandMin, RandMax));
			m_Reels [i] = resultReel;
		}
	}

	/// <summary>
	/// Creates one pay line object per configured line. Its index in m_PayLines matches the config
	/// index, which CheckPayLines relies on when it calls GetLineCells(i).
	/// </summary>
	private void InitPayLines()
	{
		m_LeftLabelPositionYOffsets = new int[SymbolsCount];
		m_RightLabelPositionYOffsets = new int[SymbolsCount];
		for (int i = 0; i < SymbolsCount; i++) 
		{
			m_LeftLabelPositionYOffsets [i] = 0;
			m_RightLabelPositionYOffsets [i] = 0;
		}
		int count = PayLinesConfig.GetLinesCount();
		m_PayLines = new CPayLine[count];
		for (int i = 0; i < count; i++)
		{
			CPayLine payLine = Instantiate (PayLineBase);
			payLine.Init (this, i, count, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
			payLine.GetComponent<Transform> ().SetParent(this.transform);
			m_PayLines [i] = payLine;
		}
	}

	/// <summary>
	/// Builds a fresh pay line through the scatter cells, flagged as scatter, each time scatters
	/// pay.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		CPayLine payLine = Instantiate (PayLineBase);
		payLine.Init (this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
		payLine.GetComponent<Transform> ().SetParent(this.transform);
		return payLine;
	}

	private void InitSymbols()
	{
		m_Symbols = new CSymbolFlamingFruit[ReelsCount, SymbolsCount];
	}

	/// <summary>
	/// Records a landed symbol. When a reel completes with 2 or more scatters on screen, the
	/// remaining reels get extra spin time.
	/// </summary>
	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolFlamingFruit _Symbol)
	{
		// Only row indices inside the visible grid are recorded; any other index is ignored.
		if (_SymbolIndex >= 0 && _SymbolIndex < SymbolsCount) 
		{
			m_Symbols [_ReelIndex, _SymbolIndex] = _Symbol;
			m_SpinedReels [_ReelIndex]++;
			if (_Symbol.GetSymbolType () == ESymbolTypeFlamingFruit.ST_SCATTER)
			{
				m_ScatterCount++;	
			}
			int reelsCount = m_Reels.Length;
			if (m_SpinedReels [_ReelIndex] == SymbolsCount) 
			{
				bool isExistScatter = false;
				for (int index = 0; index < SymbolsCount; index++)
				{
					if (m_Symbols [_ReelIndex, index].GetSymbolType () == ESymbolTypeFlamingFruit.ST_SCATTER)
					{
						isExistScatter = true;
						break;
					}
				} 
				// Plays the scatter clip only if this reel holds a scatter and enough reels remain
				// to reach 3; for example, with 5 reels, reel 1 and one scatter gives 1 + 3 = 4,
				// so Scatters[0] plays.
				var isScatterContinue = isExistScatter && (m_ScatterCount + (reelsCount - _ReelIndex - 1)) >= 3;
				var audioClipToPlay = isScatterContinue ? Scatters [m_ScatterCount - 1] : ReelStop;
                m_Audio.PlayOneShot(audioClipToPlay);
				// The extension happens at most once per spin and never after the last reel. With
				// ScatterSpinTime 1.5, the following reels continue for 1.5, 2.25 and 3.0 seconds.
				if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < reelsCount - 1) 
				{
					// The bonus spin sound replaces the scatter clip only after the clip has
					// finished.
					StartCoroutine (DelayAction (audioClipToPlay.length, () => 
	                {
						m_Audio.Stop ();
						m_Audio.PlayOneShot (ReelSpinBonus);
		            }));
					float delay = ScatterSpinTime;
					for (int i = _ReelIndex; i < reelsCount - 1; i++) 
					{
						m_Reels [i + 1].СontinueSpin (delay, ScatterSpinSpeed);
						delay += ScatterSpinTime / 2f;
					}
					m_CanContinueSpin = false;
				}
			}
		}
	}

	/// <summary>
	/// When the last moving symbol stops, scoring waits for the reel stop clip to finish and then
	/// runs.
	/// </summary>
	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolFlamingFruit _Symbol)
	{
		m_SpinedSymbolsCount--;		
		if (m_SpinedSymbolsCount <= 0) 		
		{	
			m_Audio.Stop ();

			StartCoroutine (DelayAction (ReelStop.length, () =>
			{
				CheckPayLines ();
				StopSpinButton.gameObject.SetActive (false);
				m_CanShowStopSpinButton = false;
			}));
		}
	}

	/// <summary>
	/// Called when the bonus panel closes. A finished bonus waits for Take or Risk; a retrigger
	/// during a bonus continues spinning, and a fresh bonus starts its first free spin.
	/// </summary>
	public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
	{
		bool wasBonusGameActive = _IsBonusGameActive;
		m_IsBonusGameActive = !_IsBonusGameFinished;
		SavePlayerStates ();
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects ();
        m_IsAutoSpin = false;
		if (_IsBonusGameFinished) 
		{
			m_WasBonusGamePlaing = true;
			SetBonusIconType (ESymbolTypeFlamingFruit.ST_INVALID);
			PlayWaitingTakeWon ();
		}
		else if(wasBonusGameActive)
		{
			float delayTime = CheckBonusGameIcon ();
			StartCoroutine (DelayAction (delayTime, () => 
			{		
				StartSpin ();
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
	/// A loss clears the win and leaves only the close button; a dead heat keeps the win as it is;
	/// a win doubles it, for example 40 becomes 80.
	/// </summary>
	public void OnRiskGameFinished(ERiskResult _Result)
	{
		RiskButton.interactable = true;
		if (_Result == ERiskResult.RR_Lost) 
		{
			TakeButton.interactable = false;
			RiskButton.gameObject.SetActive (false);
			CloseRiskButton.gameObject.SetActive (true);
			m_WinSum = 0;
			WinText.text = m_WinSum.ToString();
			SetTournamentsWin (m_WinSum);
			SavePlayerStates ();
			m_Audio.PlayOneShot (RiskLost);
			return;
		}
		else 
		{
			TakeButton.interactable = true;
			PlayWaitingTakeWon ();
		}
		if (_Result == ERiskResult.RR_DeadHeat)
		{
			return;
		}
		m_WinSum *= 2;
		WinText.text = m_WinSum.ToString();
		SetTournamentsWin (m_WinSum);
		SavePlayerStates ();
		m_Audio.PlayOneShot (RiskWon);
	}

	/// <summary>
	/// After the risk panel closes, bet settings are fitted to the remaining credits and the
	/// tournament end is checked.
	/// </summary>
	public void OnRiskGameHided()
	{
		CheckCredits ();
		CheckTournamentsGame ();
	}

	/// <summary>
	/// The exit is delayed by ExitTimeout so the click sound can play, and ads are shut down before
	/// the scene changes.
	/// </summary>
	public override void ExitToLobby()
	{
		m_ButtonsAudio.PlayOneShot (BackClose);
		StartCoroutine (DelayAction (ExitTimeout, () => 
		{
			if (m_AdsSystem != null) 
			{
				m_AdsSystem.Shutdown ();
			}
			SceneManager.LoadScene ("Lobby"); 
		}));
	}

	public override void ExitToFreeCredits()
	{
		m_ButtonsAudio.PlayOneShot (BackClose);
		StartCoroutine (DelayAction (ExitTimeout, () => 
		{
			if (m_AdsSystem != null) 
			{
				m_AdsSystem.Shutdown ();
			}
			// Records the scene to return to after the free credits scene.
			UserManager.Instance.SetPreviorsScene ("Slot1");
			SceneManager.LoadScene ("FreeCredits"); 
		}));
	}

	public override void ExitToTournaments()
	{
		m_ButtonsAudio.PlayOneShot (BackClose);
		StartCoroutine (DelayAction (ExitTimeout, () => 
		{
			if (m_AdsSystem != null) 
			{
				m_AdsSystem.Shutdown ();
			}
			SceneManager.LoadScene ("TournamentsMenu"); 
		}));
	}

	/// <summary>
	/// The increment and decrement helpers rely on the setters for debouncing and range checks.
	/// </summary>
	public void IncActivePayLines()
	{
		SetActivePayLinesCount (m_ActivePayLinesCount + 1);
	}

	public void DecActivePayLines()
	{
		SetActivePayLinesCount (m_ActivePayLinesCount - 1);
	}

	public void IncBetLine()
	{
		SetBetLineIndex (m_BetLineIndex + 1);
	}

	public void DecBetLine()
	{
		SetBetLineIndex (m_BetLineIndex - 1);
	}

	/// <summary>
	/// Debug entry into the bonus with one spin. ShowPanel receives the bonus flag's value from
	/// before it is set, just as a real trigger does.
	/// </summary>
	public void OnCheatBonusButtonClick()
	{
		if (!IsScatterSupported) 
		{
			return;
		}
		m_BonusSpinCount = 1;
		m_BonusGame.ShowPanel (m_IsBonusGameActive, false);
		if (m_IsTournamentActive && !m_IsBonusGameActive) 
		{
			m_TournamentGame.SetUIVisible (false, true);
		}
		m_IsBonusGameActive = true;
	}

	public void OnCheatSwitchEffectButtonClick()
	{
		DebugPanel.SetActive (!DebugPanel.activeSelf);
	}

	public void OnInfoButtonClick()
	{
		if (!IsButtonClickEnabled ()) 
		{
			return;
		}
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects ();
		m_MenuInfo.ShowInfoMenu ();
		TryUpdateMenuInfo ();
		m_ButtonsAudio.PlayOneShot (InfoClose);
	}

	public void OnAutoButtonClick()
	{
		if (!IsButtonClickEnabled ()) 
		{
			return;
		}
		m_IsAutoSpin = true;
		AutoButton.gameObject.SetActive (false);
		StopAutoButton.gameObject.SetActive (true);
		SpinButton.interactable = false;
		StopSpinButton.gameObject.SetActive (false);
		m_CanShowStopSpinButton = false;
		m_ButtonsAudio.PlayOneShot (AutoStart);
	}

	public void OnStopAutoButtonClick()
	{
		if (!IsButtonClickEnabled ()) 
		{
			return;
		}
		m_IsAutoSpin = false;
		// If wins are still cycling, stopping auto play brings back Take and Risk and re-enables
		// Spin instead of the auto button.
		if (m_IsWonEffectEnabled) 
		{
			AutoButton.gameObject.SetActive (false);
			TakeButton.gameObject.SetActive (true);
			RiskButton.gameObject.SetActive (true);
			SpinButton.interactable = true;
		} 
		else 
		{
			AutoButton.gameObject.SetActive (true);
		}
		StopAutoButton.gameObject.SetActive (false);
		m_ButtonsAudio.PlayOneShot (AutoStop);
	}

	/// <summary>
	/// Closes an open risk game first, then stops the button blinking and banks the win.
	/// </summary>
	public void OnTakeButtonClick()
	{
		if (!IsButtonClickEnabled ()) 
		{
			return;
		}
		if (m_IsRiskGameActive) 
		{			
			OnCloseRiskButtonClick ();
		}
		StopWaitingEfect ();
		TakeButton.gameObject.SetActive (false);
		RiskButton.gameObject.SetActive (false);
		TakeWin ();
		TryShowVideoAds ();
	}

	/// <summary>
	/// Opens the double-or-nothing game. It skips the click debounce and stops the win highlights
	/// while the cards are shown.
	/// </summary>
	public void OnRiskButtonClick()
	{
		m_IsRiskGameActive = true;
		StopWaitingEfect ();
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects ();
		RiskButton.interactable = false;
		m_RiskGame.ShowPanel ();
	}

	public void OnCloseRiskButtonClick()
	{
		m_ButtonsAudio.PlayOneShot (InfoClose);
		m_IsRiskGameActive = false;
		m_RiskGame.HidePanel ();
		RiskButton.gameObject.SetActive (false);
		RiskButton.interactable = true;
		CloseRiskButton.gameObject.SetActive (false);
		TakeButton.gameObject.SetActive (false);
		TakeButton.interactable = true;
		TryShowVideoAds ();
	}

	/// <summary>
	/// Adds the win to credits. For example, 0 credits and a win of 30 give 30. The display,
	/// tournament score and saved state update only when the win and the new credits are both
	/// positive.
	/// </summary>
	private void TakeWin()
	{
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects ();
		m_Credits += m_WinSum;
		if (m_WinSum > 0 && m_Credits > 0) 
		{
			m_Audio.PlayOneShot (TakeWon);
			CreditsText.text = m_Credits.ToString();
			AddTournamentsScore (m_WinSum);
			m_WinSum = 0;
			WinText.text = m_WinSum.ToString();
			SetTournamentsWin (m_WinSum);
			SavePlayerStates ();
		}
		CheckCredits ();
		CheckTournamentsGame ();
	}

	/// <summary>
	/// Fits the bet to credits plus the pending win. It lowers the bet index first, then the line
	/// count. Outside tournaments, if even one line at the lowest bet is unaffordable, credits
	/// reset to 1000.
	/// </summary>
	private bool CheckCredits()
	{
		if (m_IsTournamentActive) 
		{
			return true;
		}

		bool isByActivePayLinesCount = false;
		int sum = m_Credits + m_WinSum;

		// Example: with a sum of 40, 10 lines and bet values [1, 2, 5] at index 2, 5 x 10 = 50 is
		// too much and 2 x 10 = 20 fits, so the index becomes 1. Index 0 is accepted even when
		// unaffordable.
		for (int i = m_BetLineIndex; i >= 0; i--) 
		{
			if (GetBetByIndex (i) * m_ActivePayLinesCount <= sum || i == 0) 
			{
				m_BetLineIndex = i;
				break;
			}
		}
		// Keeps the largest line count from the current one downward whose cost fits the sum. If
		// none fits, the flag stays false.
		for (int i = m_ActivePayLinesCount; i >= 1; i--) 
		{
			if (GetBet () * i <= sum) 
			{
				m_ActivePayLinesCount = i;
				isByActivePayLinesCount = true;
				break;
			}
		}
		UpdateBetLineControls ();
		if (!isByActivePayLinesCount) 
		{
			m_Credits = 1000;
			CreditsText.text = m_Credits.ToString ();
			return true;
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

		AutoButton.gameObject.SetActive (false);
		AutoButton.interactable = false;
		StopAutoButton.gameObject.SetActive (false);

		RiskButton.interactable = false;

		DecBetLineButton.interactable = false;
		IncBetLineButton.interactable = false;
		DecLinesButton.interactable = false;
		IncLinesButton.interactable = false;
		TakeButton.interactable = false;
		SpinButton.interactable = false;
		StopSpinButton.interactable = false;

		m_ButtonsAudio.PlayOneShot (InfoClose);

		if (!m_IsTournamentActive) 
		{
			m_MenuInfo.ShowGameOverMenu ();
		} 
		else 
		{
			m_TournamentGame.GameOver ();
			m_MenuInfo.ShowTournamentOverMenu (m_TournamentGame.GetScore ());
		}
	}

	/// <summary>
	/// Accepts counts from 1 up to the number of configured lines, hides the old active lines and
	/// shows the first _Count lines.
	/// </summary>
	private void SetActivePayLinesCount(int _Count)
	{
		if (!IsButtonClickEnabled ()) 
		{
			return;
		}
		if (_Count < 1 || _Count > m_PayLines.Length)
		{
			return;
		}
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects ();
		for (int i = 0; i < m_ActivePayLinesCount; i++) 
		{
			m_PayLines [i].HideLine ();
		}
		m_ActivePayLinesCount = _Count;
		for (int i = 0; i < m_ActivePayLinesCount; i++) 
		{
			m_PayLines [i].ShowLine (m_MenuInfo.isActiveAndEnabled);
		}
		UpdateBetLineControls ();
		TryUpdateMenuInfo ();
		m_ButtonsAudio.PlayOneShot (Lines);
		SavePlayerStates ();
	}

	/// <summary>
	/// Accepts indices inside BetLineConfig; out-of-range requests from the increment and decrement
	/// buttons are ignored silently.
	/// </summary>
	private void SetBetLineIndex(int _Index)
	{
		if (!IsButtonClickEnabled ()) 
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
		HideAllWonEffects ();
		UpdateBetLineControls ();
		TryUpdateMenuInfo ();
		m_ButtonsAudio.PlayOneShot (Bet);
		SavePlayerStates ();
	}

	/// <summary>
	/// Refreshes the stake labels and button states. The increase buttons are enabled only if the
	/// larger stake fits current credits: 10 lines at bet 5 with 50 credits allows neither.
	/// </summary>
	private void UpdateBetLineControls()
	{
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		LinesText.text = m_ActivePayLinesCount.ToString();
		BetLineText.text = (GetBet()).ToString();
		bool isIncActivePayLinesEnabled = m_ActivePayLinesCount < m_PayLines.Length && ((GetBet() * (m_ActivePayLinesCount + 1)) <= m_Credits);
		bool isIncBetLineIndexEnabled = m_BetLineIndex < (BetLineConfig.Length - 1) && ((GetBetByIndex (m_BetLineIndex + 1) * m_ActivePayLinesCount) <= m_Credits);
		// Bet changes are possible only when the machine is idle: no auto play, bonus, win
		// display, risk game, moving reels or untaken win.
		bool isRollingEnabled = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;
		IncLinesButton.interactable = isRollingEnabled && isIncActivePayLinesEnabled;
		IncBetLineButton.interactable = isRollingEnabled && isIncBetLineIndexEnabled;
        DecLinesButton.interactable = isRollingEnabled && m_ActivePayLinesCount > 1;
        DecBetLineButton.interactable = isRollingEnabled && m_BetLineIndex > 0;
        // Hides lines past the active count, including lines that a previous, larger count showed.
        for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
		{
			m_PayLines [i].HideLine ();
		}
	}

	private void SetBaseGameControlsVisible(bool _IsVisible)
	{
		BaseUIPanelImage.gameObject.SetActive (_IsVisible);
		LinesText.gameObject.SetActive (_IsVisible);
		BetText.gameObject.SetActive (_IsVisible);
		BetLineText.gameObject.SetActive (_IsVisible);
		CreditsText.gameObject.SetActive (_IsVisible);
		WinText.gameObject.SetActive (_IsVisible);
		DecBetLineButton.gameObject.SetActive (_IsVisible);
		IncBetLineButton.gameObject.SetActive (_IsVisible);
		DecLinesButton.gameObject.SetActive (_IsVisible);
		IncLinesButton.gameObject.SetActive (_IsVisible);
		if (!_IsVisible) 
		{
			for (int i = 0; i < m_PayLines.Length; i++)
			{
				m_PayLines [i].HideLine ();
			}
		}
	}

	/// <summary>
	/// Pushes the current bet and line count to the pay table only while the info menu is open.
	/// </summary>
	private void TryUpdateMenuInfo()
	{
		if (!m_MenuInfo.isActiveAndEnabled) 
		{
			return;
		}
		m_MenuInfo.GetPayTableInfo ().UpdatePayInfoControls (GetBet (), m_ActivePayLinesCount);
	}

	/// <summary>
	/// Centres the grid at the origin using integer halves; with 5 reels and 3 rows, cell (0, 0)
	/// maps to (-2.8, -1.29).
	/// </summary>
	public override Vector2 CoordToPos(Vector2 _Coord)
	{
		Vector2 theResult = new Vector2 ((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
		return theResult;
	}

	/// <summary>
	/// Each call for a row returns the next offset in the sequence 0, -1, +1, -2, +2 steps of
	/// cellOffset. For example, the second call gives symbolOffset 1, which becomes -2 and then -1
	/// x 0.258.
	/// </summary>
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		float cellOffset = CellSize.y / LabelOnSymbol;
		int symbolOffset = m_LeftLabelPositionYOffsets [_SymbolIndex];
		m_LeftLabelPositionYOffsets [_SymbolIndex] = symbolOffset + 1;
		if (symbolOffset % 2 != 0) 
		{
			symbolOffset = -symbolOffset - 1;
		}
		return (symbolOffset / 2) * cellOffset;
	}

	/// <summary>
	/// Same alternating sequence as the left labels, kept in a separate counter per row for the
	/// right side.
	/// </summary>
	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		float cellOffset = CellSize.y / LabelOnSymbol;
		int symbolOffset = m_RightLabelPositionYOffsets [_SymbolIndex];
		m_RightLabelPositionYOffsets [_SymbolIndex] = symbolOffset + 1;
		if (symbolOffset % 2 != 0) 
		{
			symbolOffset = symbolOffset * -1 - 1;
		}
		return (symbolOffset / 2) * cellOffset;
	}

	/// <summary>
	/// Scores every active line and then the scatters, fills m_WonLines and m_WinSum, and chooses
	/// the next step: show wins, continue the bonus or auto-spin again.
	/// </summary>
	private void CheckPayLines()
	{
		// Every payout during a bonus is tripled.
		int multiplier = IsBonusGameActive () ? 3 : 1;
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear ();
		for (int i = 0; i < m_ActivePayLinesCount; i++) 
		{
			List<int> foundReelIndexes = new List<int>();
			List<CSymbolFlamingFruit> foundSymbols = new List<CSymbolFlamingFruit>();
			List<int> foundWildReelIndexes = new List<int>();
			List<CSymbolFlamingFruit> foundWildSymbols = new List<CSymbolFlamingFruit>();
			Vector2[] payLineCells = PayLinesConfig.GetLineCells (i);

			// Starts at the first cell in scan order; right-to-left scans from the last cell
			// downwards through pos - j.
			int pos = CheckType == ECheckPayLinesType.LeftToRight? 0 : payLineCells.Length - 1;
			var isStartWithWild = false;
            CSymbolFlamingFruit symbol = m_Symbols [(int)payLineCells [pos].x, (int)payLineCells [pos].y];
			ESymbolTypeFlamingFruit theFirstType = symbol.GetSymbolType ();
			// lastSymbol stays ST_INVALID while the run holds only wilds, so the first non-wild
			// symbol decides the run's type.
			ESymbolTypeFlamingFruit lastSymbol = theFirstType == ESymbolTypeFlamingFruit.ST_WILD ? ESymbolTypeFlamingFruit.ST_INVALID : theFirstType;
            foundReelIndexes.Add(pos);
            foundSymbols.Add(symbol);
			if (theFirstType == ESymbolTypeFlamingFruit.ST_WILD) 
			{
				foundWildReelIndexes.Add (pos);
				foundWildSymbols.Add (symbol);
				isStartWithWild = true;
			}
			for (int j = 1; j < payLineCells.Length; j++)
			{
				int nextPos = CheckType == ECheckPayLinesType.LeftToRight? j : pos - j;
				CSymbolFlamingFruit nextSymbol = m_Symbols [(int)payLineCells [nextPos].x, (int)payLineCells [nextPos].y];
				ESymbolTypeFlamingFruit symbolType = nextSymbol.GetSymbolType ();
				// A scatter ends the run, because scatters pay separately below.
				if (symbolType == ESymbolTypeFlamingFruit.ST_SCATTER || lastSymbol == ESymbolTypeFlamingFruit.ST_SCATTER)
				{
					break;
				}
				// Once a concrete type is known, the run stops at the first cell that is neither
				// that type nor wild.
				if (lastSymbol != ESymbolTypeFlamingFruit.ST_INVALID && lastSymbol != symbolType && symbolType != ESymbolTypeFlamingFruit.ST_WILD) 
				{
					break;
				}
				// symbol tracks the last concrete symbol, whose cost table and minimum length
				// price the run. Any wild inside the run turns on the double payout.
				if (symbolType != ESymbolTypeFlamingFruit.ST_WILD) 
				{
					lastSymbol = symbolType;
					symbol = nextSymbol;
				} 
				else 
				{
					isStartWithWild = true;
				}
				foundReelIndexes.Add(nextPos);
				foundSymbols.Add(nextSymbol);
				// Wilds are collected only while every earlier cell was wild, so this list is the
				// leading wild run: W W C adds two, C W adds none.
				if (symbolType == ESymbolTypeFlamingFruit.ST_WILD && foundWildReelIndexes.Count == j) 
				{
					foundWildReelIndexes.Add (nextPos);
					foundWildSymbols.Add (nextSymbol);
				} 
			}
			int reelCount = foundReelIndexes.Count;
			int minSymbolsCount = symbol.GetMinSize ();
			int reelWildCount = foundWildReelIndexes.Count;
            // With no leading wild, the wild threshold equals the reel count, which a zero-length
            // wild run cannot reach.
            int reelWildCountMin = GetReelsCount();
            if (reelWildCount != 0)
			{
				reelWildCountMin = foundWildSymbols[0].GetMinSize();
            }
			// The line pays nothing unless either the whole run or the leading wild run reaches
			// its symbol's minimum length.
			if (reelCount < minSymbolsCount && reelWildCount < reelWildCountMin) 
			{
				continue;
			}
			int wildMultiplier = isStartWithWild ? 2 : 1;
			// Example: cost 10 for three cells, bet 2, a wild in the run and a bonus spin give 10
			// x 2 x 2 x 3 = 120.
			int win = symbol.GetCost (reelCount) * GetBet () * wildMultiplier * multiplier;
			int winWild = 0;
			if (reelWildCount != 0)
			{
				// A pure wild run is priced by the wild's own table without the wild doubling, and
				// the line pays whichever total is larger.
				winWild = foundWildSymbols[0].GetCost (reelWildCount) * GetBet () * multiplier;
			}
			if (win > winWild) 
			{
				float effectTime = WonEffectTime;
				EWonType wonType = EWonType.WT_BASE;
				// An all-wild line uses wild sounds. Symbol types index the sound lists directly,
				// so each list must follow the enum order.
				if (lastSymbol == ESymbolTypeFlamingFruit.ST_INVALID) lastSymbol = ESymbolTypeFlamingFruit.ST_WILD;
				AudioClip effectSound = IconsWonShort[(int)lastSymbol];
				if (reelCount > ShortWonEffectIconCount && reelCount < ExtraWonEffectIconCount)
				{
					effectTime = WonEffectTime;
					wonType = EWonType.WT_BASE;
					effectSound = IconsWonMiddle[(int)lastSymbol];
				}
				else if(reelCount >= ExtraWonEffectIconCount)
				{
					effectTime = ExtraWonEffectTime;
					wonType = EWonType.WT_EXTRA;
					effectSound = IconsWonLong[(int)lastSymbol];
				}
				// Greying happens only before the first won line is added, because
				// SetGreyscaleIconMode returns once m_WonLines is non-empty.
				SetGreyscaleIconMode ();
				foreach (CSymbolFlamingFruit symb in foundSymbols) 
				{
					symb.ShowWonEffect (wonType);
				}
				m_WonLines.Add (new CWonLineFlamingFruit (win, m_PayLines [i], foundReelIndexes, foundSymbols, effectTime, wonType, m_Audio, effectSound));
				m_WinSum += win;
			}
			else 
			{
				SetGreyscaleIconMode ();
				AudioClip effectSound = IconsWonShort[(int)ESymbolTypeFlamingFruit.ST_WILD];
				if (reelWildCount > ShortWonEffectIconCount && reelWildCount < ExtraWonEffectIconCount)
				{
					effectSound = IconsWonMiddle[(int)ESymbolTypeFlamingFruit.ST_WILD];
				}
				else if(reelWildCount >= ExtraWonEffectIconCount)
				{
					effectSound = IconsWonLong[(int)ESymbolTypeFlamingFruit.ST_WILD];
				}
				foreach (CSymbolFlamingFruit symb in foundSymbols) 
				{
					symb.ShowWonEffect (EWonType.WT_BASE);
				}
				m_WonLines.Add (new CWonLineFlamingFruit (winWild, m_PayLines [i], foundWildReelIndexes, foundWildSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, effectSound));
				m_WinSum += winWild;
			}
		}
		// Scatters pay anywhere on the grid; every visible cell is checked, and the hits are
		// numbered in the order found.
		List<Vector2> scatterCells = new List<Vector2>();
		List<int> foundScatterIndexes = new List<int>();
		List<CSymbolFlamingFruit> foundScatterSymbols = new List<CSymbolFlamingFruit>();
		int scatterCount = 0;
		for (int i = 0; i < ReelsCount; i++) 
		{
			for (int j = 0; j < SymbolsCount; j++) 
			{
				CSymbolFlamingFruit tempSymbol = m_Symbols [i, j];
				if (tempSymbol.GetSymbolType () != ESymbolTypeFlamingFruit.ST_SCATTER) 
				{
					continue;
				}
				scatterCells.Add (new Vector2 (i, j));
				foundScatterSymbols.Add (tempSymbol);
				foundScatterIndexes.Add (scatterCount++);
			}
		}
		if (foundScatterSymbols.Count > 0 && foundScatterSymbols [0].GetMinSize () <= scatterCount) 
		{
			SetGreyscaleIconMode ();

			CPayLine payLine = CreateScatterLine (scatterCells);
			// The scatter win is priced on the total stake: cost x bet x active lines x the bonus
			// multiplier.
			int scatterWin = foundScatterSymbols[0].GetCost (scatterCount) * GetBet () * m_ActivePayLinesCount * multiplier;
			AudioClip effectSound = scatterCount >= 3 ? IconsWonScatterLong : IconsWonScatter;
			// Three or more scatters are stored as WT_SCATTER; fewer are stored as WT_BASE and
			// highlighted at once.
			if (scatterCount >= 3)
			{
				m_WonLines.Add (new CWonLineFlamingFruit (scatterWin, payLine, foundScatterIndexes, foundScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, effectSound));
			} 
			else 
			{
				m_WonLines.Add (new CWonLineFlamingFruit (scatterWin, payLine, foundScatterIndexes, foundScatterSymbols, ScatterEffectTime, EWonType.WT_BASE, m_Audio, effectSound));
				foreach (CSymbolFlamingFruit symb in foundScatterSymbols) 
				{
					symb.ShowWonEffect (EWonType.WT_BASE);
				}
			}
			m_WinSum += scatterWin;
		}
		WinText.text = m_WinSum.ToString();	
		SetTournamentsWin (m_WinSum);
		SavePlayerStates ();
		if (!m_IsTournamentActive && !CheckCredits ()) 
		{
			return;
		}
		if (m_IsBonusGameActive) 
		{
			m_BonusGame.SetWinText (m_WinSum);
		}
		// With no wins, a tournament that cannot continue ends the game here.
		if (m_WonLines.Count == 0 && !CheckTournamentsGame ()) 
		{
			return;
		}
		if (!m_IsAutoSpin)
		{
			SpinButton.interactable = true;
			AutoButton.gameObject.SetActive (false);			
		}
		// Wins start the highlight cycle. With no wins, a bonus moves to its next spin or ends,
		// and auto play banks and respins after AutoSpinTimeout.
		if (m_WonLines.Count > 0) 
		{
			if (!m_IsAutoSpin) 
			{
				TakeButton.gameObject.SetActive (true);
				RiskButton.gameObject.SetActive (true);
			}
			m_IsWonEffectShowFirstTime = true;
			ShowAllWonEffects ();
		}
		else if (m_IsBonusGameActive) 
		{
			float delayTime = CheckBonusGameIcon ();
			StartCoroutine (DelayAction (delayTime, () => 
			{		
				OnBonusEffectFinished ();
			}));
		}
		else if (m_IsAutoSpin)
		{
			TakeWin ();
			StartCoroutine (DelayAction (AutoSpinTimeout, () => 
			{		
				StartSpin ();
			}));
		}
	}

	/// <summary>
	/// Greys every landed symbol once per scoring pass, and only in grayscale mode.
	/// </summary>
	private void SetGreyscaleIconMode()
	{
		if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0) 
		{
			return;
		}
		foreach (CSymbolFlamingFruit symbol in m_Symbols) 
		{
			if (symbol != null) 
			{
				symbol.SetGrayScaleMode ();
			}
		}
	}

	/// <summary>
	/// Starts a highlight pass at the first won line and pauses the bonus music so the win sounds
	/// can be heard.
	/// </summary>
	private void ShowAllWonEffects()
	{
		m_IsWonEffectEnabled = true;
		m_WonEffectTime = 0f;
		m_WonLinesIndex = 0;
		if (m_IsBonusGameActive) 
		{
			m_BonusBackAudio.Pause ();
		}
		ShowWonEffect ();
	}

	/// <summary>
	/// Stops sounds and returns every line, symbol and won line to normal display; it may run
	/// before any symbols or won lines exist.
	/// </summary>
	private void HideAllWonEffects()
	{
		if (m_Audio.isPlaying) 
		{
			m_Audio.Stop ();
		}
		foreach (CPayLine payLine in m_PayLines) 
		{
			payLine.HideOutLines ();
			payLine.SetLabelBaseColor ();
		}
		foreach (CSymbolFlamingFruit symbol in m_Symbols) 
		{
			if (symbol != null) 
			{
				symbol.SetBaseColor ();
				symbol.HideWonEffect ();
			}
		}
		if (m_WonLines != null) 
		{
			foreach (CWonLineFlamingFruit line in m_WonLines) 
			{
				line.HideWonEffect (false);
			}
		}
	}

	/// <summary>
	/// The first pass uses each line's own show time; later passes use WonEffectShowSecondTime.
	/// </summary>
	private void ShowWonEffect()
	{
		SetDarkColor ();
		CWonLineFlamingFruit wonLine = m_WonLines [m_WonLinesIndex];
		m_EffectTimeout = m_IsWonEffectShowFirstTime? wonLine.GetShowTime () : WonEffectShowSecondTime;
		if (wonLine.IsScatter ()) 
		{
			foreach (CSymbolFlamingFruit symbol in m_Symbols) 
			{
				symbol.HideWonEffect ();
			}
		}
		wonLine.ShowWonEffect (m_IsWonEffectShowFirstTime);
	}

	/// <summary>
	/// Called by Update when the current line's time is up. It advances to the next line or ends
	/// the pass and decides what comes next.
	/// </summary>
	private void HideWonEffect()
	{
		m_WonEffectTime = 0f;
		// CheckPayLines appends the scatter line last, so at the end of a pass the line just
		// finished is the one that can trigger the bonus.
		bool isScatter = m_WonLines [m_WonLinesIndex].IsScatter () && IsScatterSupported;
		m_WonLines [m_WonLinesIndex].HideWonEffect (false);
		m_WonLinesIndex++;
		if (m_WonLinesIndex < m_WonLines.Count) 
		{
			ShowWonEffect ();
		}
		else 
		{
			m_IsWonEffectEnabled = false;
			bool isWonEffectShowFirstTime = m_IsWonEffectShowFirstTime;
			m_IsWonEffectShowFirstTime = false;
			m_WonLinesIndex = 0;
			foreach (CPayLine payLine in m_PayLines) 
			{
				payLine.HideOutLines ();
				payLine.SetLabelBaseColor ();
			}
			if (m_IsBonusGameActive) 
			{
				m_BonusBackAudio.Play ();
			}
			// A scatter trigger grants free spins: 10 for a fresh bonus, or 3 + 10 = 13 when 3
			// spins were left. The bonus panel then opens.
			if (isScatter) 
			{
				SetDarkColor ();
				if (!m_IsBonusGameActive) 
				{
					m_BonusSpinCount = BonusSpinCount;
				} 
				else 
				{
					m_BonusSpinCount += BonusSpinCount;
				}
				m_BonusGame.ShowPanel (m_IsBonusGameActive, false);
				if (m_IsTournamentActive && !m_IsBonusGameActive) 
				{
					m_TournamentGame.SetUIVisible (false, true);
				}
				m_IsBonusGameActive = true;
				SavePlayerStates ();
			} 
			else if (m_IsBonusGameActive) 
			{
				float delayTime = CheckBonusGameIcon ();
				StartCoroutine (DelayAction (delayTime, () => 
				{		
					OnBonusEffectFinished ();
				}));
			}
			else if (m_IsAutoSpin)
			{
				// Auto play banks the win and respins unless the tournament has ended.
				TakeWin ();
				if (!CheckTournamentsGame ()) 
				{
					return;
				}
				StartCoroutine (DelayAction (AutoSpinTimeout, () => 
				{		
					StartSpin ();
				}));
			}
			else 
			{
				// Manual play loops the highlights until Take or Risk is pressed; the blinking
				// prompt starts only after the first pass.
				ShowAllWonEffects ();
				if (isWonEffectShowFirstTime)
				{
					PlayWaitingTakeWon ();
				}
			}
		}
	}

	/// <summary>
	/// Dims every symbol in grayscale mode and every line label in all modes.
	/// </summary>
	private void SetDarkColor()
	{
		if (m_CheatEffectType == EEffectType.ET_Grayscale) 
		{
			foreach (CSymbolFlamingFruit symbol in m_Symbols) 
			{
				symbol.SetDarkColor ();
			}
		}
		foreach (CPayLine payLine in m_PayLines)
		{
			payLine.SetLabelDarkColor ();
		}
	}

	/// <summary>
	/// Shows the end-of-bonus panel. Closing it leads to OnHidedBonusPanel with the finished flag
	/// set, which then waits for Take or Risk.
	/// </summary>
	private void FinishBonusGame()
	{
		m_BonusGame.ShowPanel (m_IsBonusGameActive, true);
		m_BonusSpinCount = 0;
		TakeButton.gameObject.SetActive (true);
		RiskButton.gameObject.SetActive (true);
		AutoButton.gameObject.SetActive (false);
		StopAutoButton.gameObject.SetActive (false);
	}

	/// <summary>
	/// Runs the callback after the given number of seconds in scaled time, on this component's
	/// coroutine runner.
	/// </summary>
	IEnumerator DelayAction(float _DeltaTime, System.Action _Callback) 
	{
		yield return new WaitForSeconds (_DeltaTime);
		_Callback();
	}

	/// <summary>
	/// Saves state and returns the delay that callers pass to DelayAction; the value is 0.
	/// </summary>
	private float CheckBonusGameIcon()
	{
		SavePlayerStates ();
		return 0;
	}

	/// <summary>
	/// Ends the bonus when no free spins remain, otherwise starts the next free spin.
	/// </summary>
	private void OnBonusEffectFinished()
	{
		if (m_BonusSpinCount <= 0) 
		{
			FinishBonusGame ();
		} 
		else 
		{
			StartSpin ();
		}
	}

	/// <summary>
	/// Stops any earlier blink loop before starting a new one, so only one loop reschedules itself.
	/// </summary>
	private void PlayWaitingTakeWon()
	{
		TakeButton.interactable = true;
		RiskButton.interactable = true;
		m_IsWaitingEnabled = true;
		if (m_WaitingCoroutine != null)
		{
			StopCoroutine (m_WaitingCoroutine);
		}
		PlayWaitingEffect ();		
	}

	/// <summary>
	/// With a 2 s period, the sprites switch at 0, 0.5, 1.0 and 1.5 s, highlighting Take and Risk
	/// in turn. The method then reschedules itself until m_IsWaitingEnabled is cleared.
	/// </summary>
	private void PlayWaitingEffect()
	{		
		if (!m_IsWaitingEnabled) 
		{
			return;		
		}
		float delay = 0;		
		int maxCount = 4;
		for (int i = 0; i < maxCount; i++) 
		{
			delay = (PlayWaitingEffectTime / maxCount) * i;
			bool IsTakeEnabled = i % 2 == 0;
			StartCoroutine (DelayAction (delay, () => 
			{
				SetTakeRiskButtonSprite (IsTakeEnabled, !IsTakeEnabled);
			}));
		}
		m_Audio.PlayOneShot (WaitingTakeWon);
		m_WaitingCoroutine = StartCoroutine (DelayAction (PlayWaitingEffectTime, () => 
		{		
			PlayWaitingEffect ();
		}));
	}

	/// <summary>
	/// Sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite ignores calls
	/// once the flag is false.
	/// </summary>
	private void StopWaitingEfect()
	{
		SetTakeRiskButtonSprite (true, true);
		m_IsWaitingEnabled = false;
	}

	private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
	{
		if (!m_IsWaitingEnabled) 
		{
			return;		
		}
		TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
		RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
	}

	/// <summary>
	/// Normal play writes bonus state to prefs and the rest through UserManager; tournament play
	/// hands all of it to the tournament game instead.
	/// </summary>
	public override void SavePlayerStates()
	{
		if (!m_IsTournamentActive) 
		{			
			ObscuredPrefs.SetBool ("IsBonusGameActive", m_IsBonusGameActive);
			ObscuredPrefs.SetInt ("BonusIconType", m_BonusIconType);
			ObscuredPrefs.SetInt ("BonusSpinCount", m_BonusSpinCount);
			ObscuredPrefs.Save ();
			UserManager.Instance.SetLinesCount(m_ActivePayLinesCount);
			UserManager.Instance.SetBetIndex(m_BetLineIndex);
			UserManager.Instance.SetWinSum (m_WinSum);
			UserManager.Instance.SaveUserStates (m_Credits);
		} 
		else 
		{
			m_TournamentGame.SavePlayerStates (m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
		}	
	}

	/// <summary>
	/// Missing keys fall back to defaults. In both modes the line count starts from
	/// UserManager.Instance.MaxLines, while tournaments take their bet, win and bonus state from
	/// the current tournament.
	/// </summary>
	private void LoadPlayerStates()
	{
		m_IsTournamentActive = ObscuredPrefs.GetBool ("IsTournamentActive");
		if (!m_IsTournamentActive) 
		{
			m_Credits = ObscuredPrefs.HasKey ("Credits") ? ObscuredPrefs.GetInt ("Credits") : DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = ObscuredPrefs.HasKey ("BetIndex") ? ObscuredPrefs.GetInt ("BetIndex") : DefaultBetIndex;
			m_WinSum = ObscuredPrefs.HasKey ("WinSum") ? ObscuredPrefs.GetInt ("WinSum") : 0;
			m_IsBonusGameActive = ObscuredPrefs.HasKey ("IsBonusGameActive") ? ObscuredPrefs.GetBool ("IsBonusGameActive") : false;
			m_BonusIconType = ObscuredPrefs.HasKey ("BonusIconType") ? ObscuredPrefs.GetInt ("BonusIconType") : -1;
			m_BonusSpinCount = ObscuredPrefs.HasKey ("BonusSpinCount") ? ObscuredPrefs.GetInt ("BonusSpinCount") : 0;
		} 
		else 
		{			
			CCurrentTournamentData tournament = UserManager.Instance.GetCurrentTournament ();
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;
			m_TournamentBet = tournament.m_Bet;
			m_WinSum = tournament.m_WinSum;
			m_IsBonusGameActive = tournament.m_IsBonusGameActive;
			m_BonusIconType = tournament.m_BonusIconType;
			m_BonusSpinCount = tournament.m_BonusSpinCount;
			m_TournamentGame.LoadPlayerStates (tournament.m_ID, tournament.m_Score, tournament.m_SpinCount, tournament.m_TimeLeft);
		}
	}

	/// <summary>
	/// Shows at most one video ad per finished bonus, and only when an ads system is assigned.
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
			m_AdsSystem.ShowVideo ();
		}
	}

	/// <summary>
	/// Accepts a click only after ButtonDisabledTime has passed, then resets the timer so that a
	/// second click within 0.3 s is rejected.
	/// </summary>
	private bool IsButtonClickEnabled()
	{
		if (m_ButtonDisabledTimeout < ButtonDisabledTime) 
		{
			return false;
		}
		m_ButtonDisabledTimeout = 0f;
		return true;
	}

	private void SetTournamentsWin(int _Win)
	{
		if (!m_IsTournamentActive) 
		{
			return;
		}
		m_TournamentGame.SetWin (_Win);
	}

	private void AddTournamentsScore(int _Score)
	{
		if (!m_IsTournamentActive) 
		{
			return;
		}
		m_TournamentGame.AddScore (_Score);
	}

	/// <summary>
	/// Returns true when play may continue. Outside tournaments, and during a bonus, it never ends
	/// the game.
	/// </summary>
	private bool CheckTournamentsGame()
	{
		if (!m_IsTournamentActive || m_IsBonusGameActive) 
		{
			return true;
		}
		if (!m_TournamentGame.CanContinueGame ()) 
		{
			m_IsAutoSpin = false;
			GameOver ();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Defers the tournament end while wins are cycling, reels are moving or a bonus is running;
	/// later calls to CheckTournamentsGame end the game once play is idle.
	/// </summary>
	public override void OnTournamentTimeFinushed()
	{
		if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive) 
		{
			return;		
		}
		CheckTournamentsGame ();
	}
}
