/*
 * Runs a reel slot machine scene. Start loads saved or tournament state, then Init builds the pay
 * lines, two reel sets (base and bonus) and the sub-games, and resumes any unfinished bonus.
 * During a spin, the reels report each landed symbol through OnSymbolFinished, which fills the
 * m_Symbols grid and may stretch the spin when scatters appear, and through OnSymbolStopped, which
 * counts m_SpinedSymbolsCount down and then runs CheckPayLines. CheckPayLines scores lines and
 * scatters into m_WinSum and m_WonLines. Update then cycles their effects through ShowWonEffect
 * and HideWonEffect, which decide whether to enter the bonus, auto spin again or wait for Take or
 * Risk. Credits, stake and bonus state are saved after most changes, to ObscuredPrefs and
 * UserManager in normal play or to the tournament object when a tournament is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineWildAfrica : CSlotMachineBase
{
	/// <summary>
	/// Size of one grid cell in world units; CoordToPos and the label offsets are scaled by it.
	/// </summary>
	public static Vector2 CellSize = new Vector2(1.4f, 1.29f);
	/// <summary>
	/// Number of label slots per cell height, so one label step is CellSize.y / LabelOnSymbol (1.29
	/// / 5 = 0.258).
	/// </summary>
	public static int LabelOnSymbol = 5;

	public int DefaultCredits = 1000;

	public int DefaultBetIndex;
	public float SpinSpeed = 0.5f;
	public float SpinTime = 2;

	public float ScatterSpinSpeed = 0.7f;
	public float ScatterSpinTime = 1.5f;

	/// <summary>
	/// Bounds for Unity's integer Random.Range, which excludes the upper bound, so the default
	/// offsets run from -5 to 4; Start overwrites both from UserManager.
	/// </summary>
	public int RandMin = -5;
	public int RandMax = 5;

	/// <summary>
	/// Percent chance (0 to 100) that a bonus reel keeps its random offset; otherwise StartSpin
	/// asks the reel for an offset without a scatter.
	/// </summary>
	public int ChanceGetScatterInBonusGame = 2;

	public float ReelDelayTime = 0.4f;

	/// <summary>
	/// Seconds a manual spin runs before the stop button appears.
	/// </summary>
	public float ShowStopSpinButtonTimeOut = 1.6f;

	public int BonusSpinCount = 10;
	public float BonusSetingIconTimeout = 0.25f;
	public float BonusPlayEffectTimeout = 0.3f;

	public float AutoSpinTimeout = 0.5f;

	public float ExitTimeout = 1.0f;

	/// <summary>
	/// Won-line length thresholds: more than 2 and fewer than 5 symbols picks the middle clip, and
	/// 5 or more picks the long clip and the extra effect.
	/// </summary>
	private int ShortWonEffectIconCount = 2;
	private int ExtraWonEffectIconCount = 5;

	public ECheckPayLinesType CheckType;

	/// <summary>
	/// Two reel sets; m_Reels points at either m_Reels_Base or m_Reels_Bonus, as chosen by
	/// SetCurrentReel.
	/// </summary>
	public CReelWildAfrica[] BaseReel;
	public CReelWildAfrica[] BonusReel;
	private CReelWildAfrica[] m_Reels;
	private CReelWildAfrica[] m_Reels_Base;
	private CReelWildAfrica[] m_Reels_Bonus;

	public CPayLine PayLineBase;
	public CPayLineConfig PayLinesConfig;

	public CMenuInfo m_MenuInfo;

	private CPayLine[] m_PayLines;

	/// <summary>
	/// Landed symbols indexed [reel, row], filled by OnSymbolFinished and read by CheckPayLines; a
	/// cell stays null until its reel reports.
	/// </summary>
	private CSymbolWildAfrica[,] m_Symbols;
	/// <summary>
	/// Symbols still moving in the current spin, summed from each reel's StartSpin and counted down
	/// by OnSymbolStopped; UpdateBetLineControls treats a positive value as spinning.
	/// </summary>
	private int m_SpinedSymbolsCount;
	/// <summary>
	/// Symbols landed so far on each reel; a reel is complete when its entry reaches SymbolsCount.
	/// </summary>
	private int[] m_SpinedReels;

	/// <summary>
	/// Per-row counters of labels already placed on each side, used up by the label offset getters.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;
	private int[] m_RightLabelPositionYOffsets;

	/// <summary>
	/// Lines won by the last spin, with any scatter result appended last; m_WonLinesIndex points at
	/// the line whose effect is showing.
	/// </summary>
	private List<CWonLineWildAfrica> m_WonLines;
	private int m_WonLinesIndex;
	private bool m_IsWonEffectEnabled;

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
	private float ButtonDisabledTime = 0.3f;
	/// <summary>
	/// Seconds since the last accepted click; IsButtonClickEnabled rejects clicks until this
	/// reaches ButtonDisabledTime.
	/// </summary>
	private float m_ButtonDisabledTimeout;
	/// <summary>
	/// True until the won effects have cycled once; the first pass uses each line's own show time
	/// and later passes use WonEffectShowSecondTime.
	/// </summary>
	private bool m_IsWonEffectShowFirstTime = true;

	private float WonEffectShowSecondTime = 1.0f;


	private float WonEffectTime = 2.0f;
	private float ExtraWonEffectTime = 4.0f;
	private float ScatterEffectTime = 6.0f;

	private float m_WonEffectTime;
	private float m_EffectTimeout;

	private bool m_CanShowStopSpinButton;
	private float m_ShowStopSpinButtonTime;

	private bool m_IsAutoSpin;

	/// <summary>
	/// Set when a bonus ends and cleared by TryShowVideoAds, so at most one video ad follows each
	/// bonus.
	/// </summary>
	private bool m_WasBonusGamePlaing = false;


	private bool m_IsRiskGameActive;

	private ObscuredInt m_Credits = 0;
	private ObscuredInt m_BetLineIndex = 0;
	private ObscuredInt m_ActivePayLinesCount = 0;
	private ObscuredInt m_WinSum = 0;




	private ObscuredBool m_IsBonusGameActive = false;
	/// <summary>
	/// -1 means no bonus icon; LoadPlayerStates uses the same default.
	/// </summary>
	private ObscuredInt m_BonusIconType = -1;
	private ObscuredInt m_BonusSpinCount = 0;
	/// <summary>
	/// Bet per line for each bet index; GetBetByIndex ignores it in tournaments and returns
	/// m_TournamentBet.
	/// </summary>
	public int[] BetLineConfig;

	public CBonusGameWildAfrica m_BonusGame;

	public CRiskGameWildAfrica m_RiskGame;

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
	public List<AudioClip> IconsWonMiddle;//between 2 and 5
	public List<AudioClip> IconsWonLong;
	public AudioClip IconsWonScatter;
	public AudioClip IconsWonScatterLong;//3 and more

	public AudioClip RiskWon;
	public AudioClip RiskLost;

	public AudioClip WaitingTakeWon;

	public GameObject BonusBackgroundGroup;

	public CAdsSystem m_AdsSystem;

	public CTournamentGame m_TournamentGame;

	public GameObject DebugPanel;

	/// <summary>
	/// LoadPlayerStates must run before Init, because Init reads the loaded bonus, win and
	/// tournament state.
	/// </summary>
	private void Start()
	{
		if (m_AdsSystem != null)
		{
			m_AdsSystem.ShowBanners();
		}

		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		QualitySettings.vSyncCount = 0;
		// The frame rate is held low while the scene loads; Init raises it to 40 with vsync at its
		// end.
		Application.targetFrameRate = 10;

		// The scene must contain active objects with these four names, since Find returns null
		// otherwise and the call fails.
		GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
		GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

		m_Audio = GetComponent<AudioSource>();

		m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();

		m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

		// Spin randomness and the bonus scatter chance come from UserManager and override the
		// inspector values.
		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

		// The key has to be set before LoadPlayerStates reads ObscuredPrefs.
		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;

		LoadPlayerStates();
		Init();
	}

	private void Init()
	{
		// Pay lines and reels must exist before the sub-games and the menu are given this machine.
		InitPayLines();
		InitReels();
		InitSymbols();
		m_BonusGame.Init(this);
		m_RiskGame.Init(this);

		m_TournamentGame.Init(this);

		m_MenuInfo.Init(this);
		SetBaseGameControlsVisible(!m_IsTournamentActive);

		// A bonus saved part-way is resumed with its next spin; a bonus with no spins left is
		// dropped and the base reels are shown.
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

		// A win left untaken in the last session is credited now, unless a bonus is still running.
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

		m_WonLines = new List<CWonLineWildAfrica>();

		m_IsAutoSpin = false;
		m_ScatterCount = 0;

		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}

	private void Update()
	{
		// Debounce timer for IsButtonClickEnabled; it stops growing once the limit is reached.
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

		// Won effects move on by one line each time the current line's timeout (m_EffectTimeout)
		// passes.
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
		// Per-spin scatter state is reset so that OnSymbolFinished can stretch this spin at most
		// once.
		m_ScatterCount = 0;
		m_CanContinueSpin = true;

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;

		HideAllWonEffects();

		// A bonus spin is free and uses up one bonus spin. A tournament spin is charged by the
		// tournament object. Otherwise bet × active lines leaves the credits, e.g. 10 × 20 lines =
		// 200.
		if (m_IsBonusGameActive)
		{
			m_BonusSpinCount--;
			m_BonusGame.SetSpinCountText(m_BonusSpinCount);
		}
		else
		{
			if (m_IsTournamentActive)
			{
				m_TournamentGame.Spin();
			}
			else
			{
				m_Credits -= GetBet()*m_ActivePayLinesCount;
				CreditsText.text = m_Credits.ToString();

				m_WasBonusGamePlaing = false;
			}
		}

		SpinButton.interactable = false;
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
			// When checking right to left, the last reel starts first, so the reel scanned first
			// also starts and stops first; each following reel waits ReelDelayTime longer.
			int reelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? i : ReelsCount - 1 - i;
			int spinOffset = UnityEngine.Random.Range(RandMin, RandMax);
			// With the default chance of 2, Range(0, 100) gives 2 or more in 98 of 100 cases, so
			// most bonus reels avoid scatters.
			if (m_IsBonusGameActive && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
			{
				spinOffset = m_Reels[reelIndex].GetSpinOffsetWithoutScatter(spinOffset);
			}

			// Each reel returns the number of symbols it will report, and OnSymbolStopped counts
			// that total down to zero.
			m_SpinedSymbolsCount += m_Reels[reelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime*i, spinOffset);
			m_SpinedReels[i] = 0;
		}
		UpdateBetLineControls();

		// The save comes after the bet is taken, so a restart during a spin keeps the lower
		// credits.
		SavePlayerStates();

		if (!m_IsBonusGameActive)
		{
			m_Audio.PlayOneShot(ReelSpin);
		}
	}

	/// <summary>
	/// Stops the spin sound and every reel, and blocks the scatter stretch for this spin.
	/// </summary>
	public void StopSpin()
	{
		m_Audio.Stop();

		StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;

		foreach (CReelWildAfrica ReelWildAfrica in m_Reels)
		{
			ReelWildAfrica.StopSpin();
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
	/// Returns the configured bet for the index, or the fixed tournament bet whatever the index is.
	/// </summary>
	public int GetBetByIndex(int BetIndex)
	{
		if (!m_IsTournamentActive)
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

	public void SetBonusIconType(ESymbolTypeWildAfrica _BonusType)
	{
		m_BonusIconType = (int) _BonusType;
	}

	public ESymbolTypeWildAfrica GetBonusIconType()
	{
		return (ESymbolTypeWildAfrica) (int) m_BonusIconType;
	}

	public int GetBonusSpinCount()
	{
		return m_BonusSpinCount;
	}

	/// <summary>
	/// Both reel sets get the same indices, become children of this object and start at a random
	/// offset; SetCurrentReel then shows only the set that matches the loaded bonus state.
	/// </summary>
	private void InitReels()
	{
		m_Reels_Base = new CReelWildAfrica[ReelsCount];
		m_Reels_Bonus = new CReelWildAfrica[ReelsCount];
		m_SpinedReels = new int[ReelsCount];

		//base reels
		for (int i = 0; i < ReelsCount; i++)
		{
			CReelWildAfrica ReelWildAfricaLocal = BaseReel[i];
			ReelWildAfricaLocal.Init(this, i);
			ReelWildAfricaLocal.GetComponent<Transform>().SetParent(transform);
			ReelWildAfricaLocal.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));

			m_Reels_Base[i] = ReelWildAfricaLocal;
		}

		//bonus reels
		for (int i = 0; i < ReelsCount; i++)
		{
			CReelWildAfrica ReelWildAfricaLocal = BonusReel[i];
			ReelWildAfricaLocal.Init(this, i);
			ReelWildAfricaLocal.GetComponent<Transform>().SetParent(transform);
			ReelWildAfricaLocal.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));

			m_Reels_Bonus[i] = ReelWildAfricaLocal;
		}

		SetCurrentReel(m_IsBonusGameActive);
	}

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

	/// <summary>
	/// Shows or hides a set by toggling every symbol object of each reel, not the reel objects
	/// themselves.
	/// </summary>
	private void SetVisibleStatusReel(CReelWildAfrica[] ReelList, bool IsVisible)
	{
		foreach (CReelWildAfrica ReelWildAfrica in ReelList)
		{
			foreach (CSymbolWildAfrica i in ReelWildAfrica.m_Symbols)
			{
				i.gameObject.SetActive(IsVisible);
			}
		}
	}

	/// <summary>
	/// Label counters start at zero for each row, and one pay line is cloned from PayLineBase for
	/// each configured line, indexed as in PayLinesConfig.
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
			PayLine.Init(
				this,
				i,
				LinesCount,
				PayLinesConfig.GetLineColor(i),
				PayLinesConfig.GetLineCells(i),
				false, PayLinesConfig.LeftLabelX,
				PayLinesConfig.RighLabelX,
				true,
				true);
			PayLine.GetComponent<Transform>().SetParent(transform);
			m_PayLines[i] = PayLine;
		}
	}

	/// <summary>
	/// Builds a separate line through the given scatter cells, flagged as a scatter line with index
	/// 0 and count 0.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		CPayLine PayLine = Instantiate(PayLineBase);
		PayLine.Init(
			this,
			0,
			0,
			PayLinesConfig.GetScatterColor(),
			_Cells.ToArray(),
			true, PayLinesConfig.LeftLabelX,
			PayLinesConfig.RighLabelX,
			true,
			true);

		PayLine.GetComponent<Transform>().SetParent(transform);

		return PayLine;
	}

	private void InitSymbols()
	{
		// The grid is sized once, and OnSymbolFinished overwrites its cells on every spin.
		m_Symbols = new CSymbolWildAfrica[ReelsCount, SymbolsCount];
	}

	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolWildAfrica _Symbol)
	{
		// Indices outside the visible rows are ignored, so only visible symbols enter the grid and
		// the counts.
		if (_SymbolIndex < 0 || _SymbolIndex >= SymbolsCount)
		{
			return;
		}

		m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
		m_SpinedReels[_ReelIndex]++;
		if (_Symbol.GetSymbolType() == ESymbolTypeWildAfrica.ST_SCATTER)
		{
			m_ScatterCount++;
		}

		int ReelsCount = m_Reels.Length;
		// Runs once per reel, when the last of its visible rows has landed.
		if (m_SpinedReels[_ReelIndex] == SymbolsCount)
		{
			bool HasScatter = false;
			for (int i = 0; i < SymbolsCount; i++)
			{
				if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeWildAfrica.ST_SCATTER)
				{
					HasScatter = true;
					break;
				}
			}

			// The scatter sound plays only while three scatters can still be reached. With 5 reels
			// and the first scatter on reel 2, 1 + 5 - 2 - 1 = 3, so Scatters[0] plays.
			bool PlayScatterSound = HasScatter && (m_ScatterCount + ReelsCount - _ReelIndex - 1 >= 3);
			AudioClip ClipToPlay = PlayScatterSound ? Scatters[m_ScatterCount - 1] : ReelStop;
			m_Audio.PlayOneShot(ClipToPlay);

			// Two or more scatters before the last reel stretch the rest of the spin once. The
			// following reels get ScatterSpinTime plus half of it for each further reel (1.5,
			// 2.25, 3.0 s with the defaults), and the bonus spin sound starts when the stop clip
			// ends.
			if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < ReelsCount - 1)
			{
				StartCoroutine(DelayAction(ClipToPlay.length, Callback));

				void Callback()
				{
					m_Audio.Stop();
					m_Audio.PlayOneShot(ReelSpinBonus);
				}

				float SpinTimeLocal = ScatterSpinTime;
				for (int i = _ReelIndex; i < ReelsCount - 1; i++)
				{
					m_Reels[i + 1].СontinueSpin(SpinTimeLocal, ScatterSpinSpeed);
					SpinTimeLocal += ScatterSpinTime/2.0f;
				}

				m_CanContinueSpin = false;
			}
		}
	}

	/// <summary>
	/// Only the last symbol to stop goes on; scoring waits until the stop clip has finished.
	/// </summary>
	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolWildAfrica _Symbol)
	{
		m_SpinedSymbolsCount--;
		if (m_SpinedSymbolsCount > 0)
		{
			return;
		}

		m_Audio.Stop();
		StartCoroutine(DelayAction(ReelStop.length, Callback));

		void Callback()
		{
			CheckPayLines();

			StopSpinButton.gameObject.SetActive(false);
			m_CanShowStopSpinButton = false;
		}
	}

	/// <summary>
	/// The new bonus state comes from the finished flag and is saved before anything else happens.
	/// </summary>
	public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
	{
		bool tmpIsBonusGameActive = _IsBonusGameActive;
		m_IsBonusGameActive = !_IsBonusGameFinished;

		SavePlayerStates();

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;

		HideAllWonEffects();

		m_IsAutoSpin = false;

		// A finished bonus leaves its win waiting for Take or Risk and arms the video ad that
		// follows a bonus.
		if (_IsBonusGameFinished)
		{
			m_WasBonusGamePlaing = true;
			SetBonusIconType(ESymbolTypeWildAfrica.ST_INVALID);
			PlayWaitingTakeWon();
			return;
		}
		// The next bonus spin starts after the delay returned by CheckBonusGameIcon.
		if (tmpIsBonusGameActive)
		{
			float PlayEffectTimeout = CheckBonusGameIcon();
			StartCoroutine(DelayAction(PlayEffectTimeout, Callback));

			void Callback()
			{
				StartSpin();
			}
		}
		else
		{
			StartSpin();
		}
	}

	/// <summary>
	/// Take and Risk stay locked until OnRiskGameFinished reports the result.
	/// </summary>
	public void OnRiskGameCardSelected()
	{
		TakeButton.interactable = false;
		RiskButton.interactable = false;
	}

	/// <summary>
	/// A loss clears the win and offers only closing. A dead heat keeps the win unchanged. A win
	/// doubles it (150 becomes 300), and the player may risk again or take.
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

			m_WinSum = m_WinSum*2;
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

	/// <summary>
	/// Plays the close sound, then after ExitTimeout shuts down ads and loads the scene; the other
	/// two exits follow the same pattern.
	/// </summary>
	public override void ExitToLobby()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout, Callback));
		void Callback()
		{
			if (m_AdsSystem != null)
			{
				m_AdsSystem.Shutdown();
			}
			SceneManager.LoadScene("Lobby");
		}
	}

	public override void ExitToFreeCredits()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout, Callback));
		void Callback()
		{
			if (m_AdsSystem != null)
			{
				m_AdsSystem.Shutdown();
			}
			// Records which scene to return to after FreeCredits.
			UserManager.Instance.SetPreviorsScene("Slot1");
			SceneManager.LoadScene("FreeCredits");
		}
	}

	public override void ExitToTournaments()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(DelayAction(ExitTimeout, Callback));
		void Callback()
		{
			if (m_AdsSystem != null)
			{
				m_AdsSystem.Shutdown();
			}
			SceneManager.LoadScene("TournamentsMenu");
		}
	}

	/// <summary>
	/// Bounds and the click debounce are applied in SetActivePayLinesCount and SetBetLineIndex, so
	/// out-of-range steps do nothing.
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
	/// Debug entry into the bonus with a single spin; ShowPanel receives the state from before the
	/// flag is set, as it does in HideWonEffect.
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

	#region UI_ACTIONS

	/// <summary>
	/// Stops the won effects before the info menu opens, then refreshes its pay table for the
	/// current stake.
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
	/// Once auto spin is on, CheckPayLines and HideWonEffect start the next spin themselves, so the
	/// spin and stop buttons are turned off.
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

	public void OnStopAutoButtonClick()
	{
		if (!IsButtonClickEnabled())
		{
			return;
		}

		m_IsAutoSpin = false;
		// Effects still showing mean the last spin won, so Take and Risk are offered; otherwise
		// the Auto button returns.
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

	public void OnTakeButtonClick()
	{
		if (!IsButtonClickEnabled())
		{
			return;
		}

		// An open risk game is closed first so that its panel and buttons are reset before the win
		// is banked.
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
	/// Hides the won effects and stops the flashing before the risk panel opens.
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
	/// Closes the risk panel and resets the Risk, Close and Take buttons to hidden but
	/// interactable.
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
	/// Credits always receive m_WinSum, but the display, tournament score and save are updated only
	/// when the win is positive and the credits end above zero.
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
			SavePlayerStates();
		}

		// CheckCredits counts credits plus any remaining win, and may lower the bet or the lines
		// or end the game.
		CheckCredits();
		CheckTournamentsGame();
	}

	/// <summary>
	/// Fits the stake to credits + win by lowering the bet index (stopping at 0) and then the line
	/// count (stopping at 1), and ends the game if even one line does not fit. With bets {1, 5,
	/// 10}, index 2, 5 lines and 30 available, 10 × 5 = 50 fails and 5 × 5 = 25 fits, giving index
	/// 1. With 3 available the index drops to 0 and 1 × 3 fits, giving 3 lines. Tournaments skip
	/// the check.
	/// </summary>
	private bool CheckCredits()
	{
		if (m_IsTournamentActive)
		{
			return true;
		}

		bool IsCreditsOk = false;
		int tmpCredits = m_Credits + m_WinSum;

		for (int i = m_BetLineIndex; i >= 0; i--)
		{
			if (GetBetByIndex(i) * m_ActivePayLinesCount <= tmpCredits || i == 0)
			{
				m_BetLineIndex = i;
				break;
			}
		}

		for (int i = m_ActivePayLinesCount; i >= 1; i--)
		{
			if (GetBet() * i <= tmpCredits)
			{
				m_ActivePayLinesCount = i;
				IsCreditsOk = true;
				break;
			}
		}
		UpdateBetLineControls();

		if (!IsCreditsOk)
		{
			GameOver();

			return false;
		}
		return true;
	}

	/// <summary>
	/// Locks every control, then shows either the normal game-over menu or the tournament result
	/// with its score.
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
	#endregion

	/// <summary>
	/// Old lines are hidden before the count changes, so lines beyond the new count do not stay
	/// drawn; new lines are shown with a flag telling whether the info menu is active.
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

		// Valid indices run from 0 to BetLineConfig.Length - 1.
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

		// The increase buttons work only if the next step is affordable from current credits: one
		// more line at the current bet, or the next bet on the current lines.
		bool CheckIfBetConditionOk = (m_ActivePayLinesCount < m_PayLines.Length) && !(GetBet() * (m_ActivePayLinesCount + 1) > m_Credits);
		bool CheckIfBetLineIndexConditionOk = (m_BetLineIndex < BetLineConfig.Length - 1) && !(GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount > m_Credits);

		// All four stake buttons lock while auto spin, a bonus, won effects, a risk game, moving
		// reels or an untaken win is in progress.
		bool CheckIfCanInteract = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;
		IncLinesButton.interactable = CheckIfCanInteract && CheckIfBetConditionOk;
		IncBetLineButton.interactable = CheckIfCanInteract && CheckIfBetLineIndexConditionOk;

		DecLinesButton.interactable = CheckIfCanInteract && (m_ActivePayLinesCount > 1);
		DecBetLineButton.interactable = CheckIfCanInteract && (m_BetLineIndex > 0);

		// Lines beyond the active count are hidden, which matters after CheckCredits has reduced
		// the count.
		for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
		{
			m_PayLines[i].HideLine();
		}
	}

	/// <summary>
	/// Called with false in tournaments, which hides the stake controls and every pay line.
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
	/// The pay table is refreshed only while the info menu is open.
	/// </summary>
	private void TryUpdateMenuInfo()
	{
		if (!m_MenuInfo.isActiveAndEnabled)
		{
			return;
		}
		m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
	}

	public override Vector2 CoordToPos(Vector2 _Coord)
	{
		// Centers the grid on the origin. ReelsCount / 2 and SymbolsCount / 2 are integer
		// divisions, so with 5 reels column 2 sits at x = 0 and column 0 at -2 × 1.4 = -2.8.
		Vector2 Pos = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
		return Pos;
	}

	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		// Each call takes the row's next slot, alternating around the center. Counts 0, 1, 2, 3, 4
		// give 0, -1, +1, -2, +2 steps, because odd counts become -(count + 1) and count / 2 is an
		// integer division done before the multiply; one step is 0.258.
		float OffsetValue = CellSize.y/LabelOnSymbol;
		int Count = m_LeftLabelPositionYOffsets[_SymbolIndex];
		m_LeftLabelPositionYOffsets[_SymbolIndex] = Count + 1;
		if (Count % 2 != 0)
		{
			Count = -Count - 1;
		}
		return Count/2 * OffsetValue;
	}

	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		// Uses the same alternating slot sequence as the left side, kept in separate counters.
		float OffsetValue = CellSize.y / LabelOnSymbol;
		int Count = m_RightLabelPositionYOffsets[_SymbolIndex];
		m_RightLabelPositionYOffsets[_SymbolIndex] = Count + 1;
		if (Count % 2 != 0)
		{
			Count = Count*(-1) - 1;
		}
		return Count/2 * OffsetValue;
	}

	private void CheckPayLines()
	{
		// Bonus spins pay three times the normal amount on lines and scatters.
		int CoefficientBonusGame = IsBonusGameActive() ? 3 : 1;

		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();

		for (int i = 0; i < m_ActivePayLinesCount; i++)
		{
			List<int> WonLineIndexList = new List<int>();
			List<CSymbolWildAfrica> WonLineSymbolList = new List<CSymbolWildAfrica>();

			List<int> WonLineWildIndexList = new List<int>();
			List<CSymbolWildAfrica> WonLineWildSymbolList = new List<CSymbolWildAfrica>();

			Vector2[] lineCells = PayLinesConfig.GetLineCells(i);
			// Right-to-left checking starts at a line's last cell and walks backwards.
			int StartIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : lineCells.Length - 1;

			bool HasWild = false;
			CSymbolWildAfrica tmpSymbol = m_Symbols[(int) lineCells[StartIndex].x, (int) lineCells[StartIndex].y];
			ESymbolTypeWildAfrica lastSymbolType = tmpSymbol.GetSymbolType();
			// A leading wild leaves the line type open (ST_INVALID) until the first non-wild
			// symbol fixes it.
			ESymbolTypeWildAfrica winType = lastSymbolType == ESymbolTypeWildAfrica.ST_WILD ? ESymbolTypeWildAfrica.ST_INVALID : lastSymbolType;

			WonLineIndexList.Add(StartIndex);
			WonLineSymbolList.Add(tmpSymbol);

			if (lastSymbolType == ESymbolTypeWildAfrica.ST_WILD)
			{
				WonLineWildIndexList.Add(StartIndex);
				WonLineWildSymbolList.Add(tmpSymbol);
				HasWild = true;
			}

			for (int j = 1; j < lineCells.Length; j++)
			{
				int Index = (CheckType == ECheckPayLinesType.LeftToRight) ? j : StartIndex - j;

				CSymbolWildAfrica Symbol = m_Symbols[(int) lineCells[Index].x, (int) lineCells[Index].y];
				ESymbolTypeWildAfrica SymbolType = Symbol.GetSymbolType();

				// The run ends at any scatter, and a line that starts with a scatter never grows.
				if (SymbolType == ESymbolTypeWildAfrica.ST_SCATTER || winType == ESymbolTypeWildAfrica.ST_SCATTER)
				{
					break;
				}

				// A non-wild symbol that differs from the fixed type ends the run; wilds always
				// extend it.
				if (winType != ESymbolTypeWildAfrica.ST_INVALID && winType != SymbolType && SymbolType != ESymbolTypeWildAfrica.ST_WILD)
				{
					break;
				}

				if (SymbolType != ESymbolTypeWildAfrica.ST_WILD)
				{
					winType = SymbolType;
					tmpSymbol = Symbol;
				}
				else
				{
					HasWild = true;
				}

				WonLineIndexList.Add(Index);
				WonLineSymbolList.Add(Symbol);

				// Only wilds in an unbroken run from the first cell enter the wild list, since its
				// length must equal j; a non-wild first symbol leaves the list empty for the whole
				// line.
				if (SymbolType == ESymbolTypeWildAfrica.ST_WILD && WonLineWildIndexList.Count == j)
				{
					WonLineWildIndexList.Add(Index);
					WonLineWildSymbolList.Add(Symbol);
				}

			}

			int WonLineSymbolListCount = WonLineSymbolList.Count;
			// The paying symbol is the last non-wild in the run, or the first symbol when the run
			// is all wild.
			int MinSize = tmpSymbol.GetMinSize();

			int WildWonLineSymbolListCount = WonLineWildSymbolList.Count;
			int ReelsCountLocal = GetReelsCount();
			if (WildWonLineSymbolListCount > 0)
			{
				ReelsCountLocal = WonLineWildSymbolList[0].GetMinSize();
			}

			// The line is skipped unless the run reaches the symbol's minimum or the leading wilds
			// reach the wild's own minimum.
			if (WonLineSymbolListCount < MinSize && WildWonLineSymbolListCount < ReelsCountLocal)
			{
				continue;
			}

			// Any wild in the run doubles the symbol payout: a cost of 20 for four symbols × bet
			// 10 × 2 = 400, and three times that in a bonus.
			int ConditionsCount = HasWild ? 2 : 1;

			int CostSum = tmpSymbol.GetCost(WonLineSymbolListCount) * GetBet() * ConditionsCount * CoefficientBonusGame;

			int CostWildSum = 0;
			if (WildWonLineSymbolListCount > 0)
			{
				CostWildSum = WonLineWildSymbolList[0].GetCost(WildWonLineSymbolListCount) * GetBet() * CoefficientBonusGame;
			}

			// The line pays the larger of the full run and the leading-wild run alone, never both;
			// a tie goes to the wild run.
			if (CostSum > CostWildSum)
			{
				float showTime = WonEffectTime;
				EWonType wonType = EWonType.WT_BASE;

				// An all-wild run counts as a wild win when the clip is chosen, since clips are
				// indexed by the symbol type's numeric value.
				if (winType == ESymbolTypeWildAfrica.ST_INVALID) winType = ESymbolTypeWildAfrica.ST_WILD;
				AudioClip ClipToPlay = IconsWonShort[(int) winType];

				if (WonLineSymbolListCount > ShortWonEffectIconCount && WonLineSymbolListCount < ExtraWonEffectIconCount)
				{
					showTime = WonEffectTime;
					wonType = EWonType.WT_BASE;
					ClipToPlay = IconsWonMiddle[(int) winType];
				}
				else if (WonLineSymbolListCount >= ExtraWonEffectIconCount)
				{
					showTime = ExtraWonEffectTime;
					wonType = EWonType.WT_EXTRA;
					ClipToPlay = IconsWonLong[(int) winType];
				}

				SetGreyscaleIconMode();
				foreach (CSymbolWildAfrica symbol in WonLineSymbolList)
				{
					symbol.ShowWonEffect(wonType);
				}

				m_WonLines.Add(new CWonLineWildAfrica(CostSum, m_PayLines[i], WonLineIndexList, WonLineSymbolList, showTime, wonType, m_Audio, ClipToPlay));
				m_WinSum += CostSum;
			}
			else
			{
				SetGreyscaleIconMode();

				AudioClip ClipToPlay = IconsWonShort[11];

				if (WildWonLineSymbolListCount > ShortWonEffectIconCount && WildWonLineSymbolListCount < ExtraWonEffectIconCount)
				{
					ClipToPlay = IconsWonMiddle[11];
				}
				else if (WildWonLineSymbolListCount >= ExtraWonEffectIconCount)
				{
					ClipToPlay = IconsWonLong[11];
				}

				foreach (CSymbolWildAfrica symbol in WonLineSymbolList)
				{
					symbol.ShowWonEffect(EWonType.WT_BASE);
				}

				// The wild result covers only the leading wild cells, not the whole run.
				m_WonLines.Add(new CWonLineWildAfrica(CostWildSum, m_PayLines[i], WonLineWildIndexList, WonLineWildSymbolList, WonEffectTime, EWonType.WT_BASE, m_Audio, ClipToPlay));
				m_WinSum += CostWildSum;
			}
		}

		List<Vector2> ScatterIndexList = new List<Vector2>();
		List<int> ScatterRealIndexList = new List<int>();
		List<CSymbolWildAfrica> ScatterSymbolList = new List<CSymbolWildAfrica>();
		int ScatterRealIndex = 0;
		// Scatters are counted anywhere on the grid, reel by reel, not just on active lines.
		for (int i = 0; i < ReelsCount; i++)
		{
			for (int j = 0; j < SymbolsCount; j++)
			{
				CSymbolWildAfrica Symbol = m_Symbols[i, j];
				if (Symbol.GetSymbolType() != ESymbolTypeWildAfrica.ST_SCATTER)
				{
					continue;
				}
				ScatterIndexList.Add(new Vector2(i, j));
				ScatterSymbolList.Add(Symbol);
				ScatterRealIndexList.Add(ScatterRealIndex++);
			}
		}

		// Pays when the scatter count reaches the first scatter's minimum, scaled by the whole
		// stake: cost × bet × active lines × bonus factor.
		if (ScatterSymbolList.Count > 0 && (ScatterSymbolList[0].GetMinSize() <= ScatterRealIndex))
		{
			SetGreyscaleIconMode();

			CPayLine ScatterLine = CreateScatterLine(ScatterIndexList);
			int ScatterCost =
				ScatterSymbolList[0].GetCost(ScatterRealIndex)* GetBet() * m_ActivePayLinesCount* CoefficientBonusGame;

			AudioClip ScatterClipToPlay = ScatterRealIndex >= 3 ? IconsWonScatterLong : IconsWonScatter;

			// Three or more scatters are stored as a scatter win, which HideWonEffect turns into
			// bonus spins; Take and Risk stay locked until then.
			if (ScatterRealIndex >= 3)
			{
				m_WonLines.Add(new CWonLineWildAfrica(ScatterCost, ScatterLine, ScatterRealIndexList, ScatterSymbolList, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, ScatterClipToPlay));

				TakeButton.interactable = false;
				RiskButton.interactable = false;
			}
			else
			{
				m_WonLines.Add(new CWonLineWildAfrica(ScatterCost, ScatterLine, ScatterRealIndexList, ScatterSymbolList, ScatterEffectTime, EWonType.WT_BASE, m_Audio, ScatterClipToPlay));
				foreach (CSymbolWildAfrica symbol in ScatterSymbolList)
				{
					symbol.ShowWonEffect(EWonType.WT_BASE);
				}
			}
			m_WinSum += ScatterCost;
		}

		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);

		SavePlayerStates();

		// If CheckCredits reports game over, nothing more runs; it may also have lowered the stake
		// for the next spin.
		if (!m_IsTournamentActive && !CheckCredits())
		{
			return;
		}

		if (m_IsBonusGameActive)
		{
			m_BonusGame.SetWinText(m_WinSum);
		}

		// With no win, a tournament that cannot continue ends here.
		if (m_WonLines.Count == 0 && !CheckTournamentsGame())
		{
			return;
		}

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
		else
		{
			// With no win, a bonus goes on after CheckBonusGameIcon's delay and auto spin banks
			// and respins after AutoSpinTimeout, while manual play waits for input.
			if (m_IsBonusGameActive)
			{
				float PlayEffectTimeout = CheckBonusGameIcon();
				StartCoroutine(DelayAction(PlayEffectTimeout, Callback));

				void Callback()
				{
					OnBonusEffectFinished();
				}
			}
			else if (m_IsAutoSpin)
			{
				TakeWin();

				StartCoroutine(DelayAction(AutoSpinTimeout, Callback));

				void Callback()
				{
					StartSpin();
				}
			}
		}
	}

	private void SetGreyscaleIconMode()
	{
		// Symbols turn grey only in grayscale mode and only while no won line is stored yet, so
		// each check greys the grid once.
		if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
		{
			return;
		}

		foreach (CSymbolWildAfrica symbol in m_Symbols)
		{
			if (symbol != null)
			{
				symbol.SetGrayScaleMode();
			}
		}
	}

	/// <summary>
	/// Starts cycling from the first won line; the bonus background music pauses while effects show
	/// and resumes in HideWonEffect.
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
	/// Resets every pay line, symbol and won line to its plain look.
	/// </summary>
	private void HideAllWonEffects()
	{
		if (m_Audio.isPlaying)
		{
			m_Audio.Stop();
		}

		foreach (CPayLine payLine in m_PayLines)
		{
			payLine.HideOutLines();
			payLine.SetLabelBaseColor();
		}

		foreach (CSymbolWildAfrica symbol in m_Symbols)
		{
			if (symbol != null)
			{
				symbol.SetBaseColor();
				symbol.HideWonEffect();
			}
		}

		// Init can call StartSpin to resume a bonus before it creates m_WonLines, so the list may
		// still be null here.
		if (m_WonLines != null)
		{
			foreach (CWonLineWildAfrica wonLine in m_WonLines)
			{
				wonLine.HideWonEffect(false);
			}
		}
	}

	/// <summary>
	/// Shows the current won line for its own show time on the first pass and for
	/// WonEffectShowSecondTime after that; a scatter line first clears the effects of all symbols.
	/// </summary>
	private void ShowWonEffect()
	{
		SetDarkColor();

		CWonLineWildAfrica wonLineWildAfrica = m_WonLines[m_WonLinesIndex];
		m_EffectTimeout = m_IsWonEffectShowFirstTime ? wonLineWildAfrica.GetShowTime() : WonEffectShowSecondTime;

		if (wonLineWildAfrica.IsScatter())
		{
			foreach (CSymbolWildAfrica symbol in m_Symbols)
			{
				symbol.HideWonEffect();
			}
		}

		wonLineWildAfrica.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}

	/// <summary>
	/// Called from Update when the timeout passes. It hides the current line and shows the next
	/// one, or, after the last line, decides what comes next.
	/// </summary>
	private void HideWonEffect()
	{
		m_WonEffectTime = 0;

		CWonLineWildAfrica wonLineWildAfrica = m_WonLines[m_WonLinesIndex];

		bool IsScatter = wonLineWildAfrica.IsScatter();

		m_WonLines[m_WonLinesIndex].HideWonEffect(false);
		m_WonLinesIndex++;

		if (m_WonLinesIndex < m_WonLines.Count)
		{
			ShowWonEffect();
		}
		else
		{
			m_IsWonEffectEnabled = false;

			// The first-pass flag is kept so the waiting flash starts only after the first full
			// cycle.
			bool IsWonEffectShowFirstTimeLocal = m_IsWonEffectShowFirstTime;
			m_IsWonEffectShowFirstTime = false;

			m_WonLinesIndex = 0;

			foreach (CPayLine payLine in m_PayLines)
			{
				payLine.HideOutLines();
				payLine.SetLabelBaseColor();
			}

			if (m_IsBonusGameActive)
			{
				m_BonusBackAudio.Play();
			}

			// When the last line is a scatter win, a new bonus gets BonusSpinCount spins and a
			// running bonus gets BonusSpinCount more (3 left + 10 = 13). The panel opens with the
			// state from before the flag changes.
			if (IsScatter)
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
			else
			{
				// Otherwise a bonus moves to its next spin, auto spin banks the win and spins
				// again, and manual play keeps looping the effects until Take or Risk.
				if (m_IsBonusGameActive)
				{
					float PlayEffectTimeout = CheckBonusGameIcon();
					StartCoroutine(DelayAction(PlayEffectTimeout, Callback));

					void Callback()
					{
						OnBonusEffectFinished();
					}
				}
				else if (m_IsAutoSpin)
				{
					TakeWin();

					if (!CheckTournamentsGame())
					{
						return;
					}

					StartCoroutine(DelayAction(AutoSpinTimeout, Callback));

					void Callback()
					{
						StartSpin();
					}
				}
				else
				{
					ShowAllWonEffects();
					if (IsWonEffectShowFirstTimeLocal)
					{
						PlayWaitingTakeWon();
					}
				}
			}
		}
	}

	/// <summary>
	/// Symbols darken only in grayscale mode, but line labels always darken.
	/// </summary>
	private void SetDarkColor()
	{
		if (m_CheatEffectType == EEffectType.ET_Grayscale)
		{
			foreach (CSymbolWildAfrica symbol in m_Symbols)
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
	/// Ends the bonus with zero spins left and offers Take or Risk for the total win; the active
	/// flag stays set until OnHidedBonusPanel reports the finish.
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
	/// Calls the callback once after the given number of seconds; every timed step in this class
	/// goes through it.
	/// </summary>
	private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback.Invoke();
	}

	/// <summary>
	/// Saves state and returns 0 as the delay callers wait before the next bonus step.
	/// </summary>
	private float CheckBonusGameIcon()
	{
		SavePlayerStates();
		float PlayEffectTimeout = 0;
		return PlayEffectTimeout;
	}

	/// <summary>
	/// When no bonus spins remain the bonus is finished; otherwise the next bonus spin starts.
	/// </summary>
	private void OnBonusEffectFinished()
	{
		if (m_BonusSpinCount <= 0)
		{
			FinishBonusGame();
			return;
		}

		StartSpin();
	}

	/// <summary>
	/// One flash cycle of Take and Risk lasts 2 s and contains four sprite switches.
	/// </summary>
	private float PlayWaitingEffectTime = 2.0f;
	private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

	private bool m_CanContinueSpin;
	private bool m_IsWaitingEnabled;
	private Coroutine m_WaitingCoroutine;
	private int m_ScatterCount;


	/// <summary>
	/// Enables Take and Risk and restarts the flash loop; the pending repeat of an earlier loop is
	/// stopped so loops do not stack.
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
		if (!m_IsWaitingEnabled)
		{
			return;
		}

		// Schedules switches at 0, 0.5, 1.0 and 1.5 s, lighting Take on even steps and Risk on odd
		// ones, then repeats after 2 s until StopWaitingEfect clears the flag.
		float FlickCount = 4.0f;
		for (int i = 0; i < FlickCount; i++)
		{
			float time = PlayWaitingEffectTime / FlickCount * i;
			bool IsTakeEnabled = i % 2 == 0;

			StartCoroutine(DelayAction(time, FlickCallback));

			void FlickCallback()
			{
				SetTakeRiskButtonSprite(IsTakeEnabled ,IsTakeEnabled == false);
			}
		}

		m_Audio.PlayOneShot(WaitingTakeWon);

		m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, Callback));

		void Callback()
		{
			PlayWaitingEffect();
		}
	}

	/// <summary>
	/// Both buttons get their enabled sprites before the flag is cleared, because
	/// SetTakeRiskButtonSprite ignores calls once waiting is off.
	/// </summary>
	private void StopWaitingEfect()
	{
		SetTakeRiskButtonSprite(true, true);
		m_IsWaitingEnabled = false;
	}

	private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
	{
		// Ignoring calls while not waiting also drops switches still scheduled from a stopped
		// loop.
		if (!m_IsWaitingEnabled)
		{
			return;
		}
		TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
		RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
	}

	/// <summary>
	/// Normal play keeps bonus state in ObscuredPrefs and the stake, win and credits in
	/// UserManager; a tournament keeps its own copy, so normal-play saves are left untouched.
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

	private void LoadPlayerStates()
	{
		m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

		// Missing keys fall back to DefaultCredits, DefaultBetIndex, no win and no bonus, and the
		// line count always starts at UserManager.MaxLines.
		if (!m_IsTournamentActive)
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
			// Tournament play starts from DefaultCredits at index 0 and takes its bet, win, bonus
			// state and progress from the current tournament.
			CCurrentTournamentData CurrentData = UserManager.Instance.GetCurrentTournament();

			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;//0 index for an tournaments

			m_TournamentBet = CurrentData.m_Bet;

			m_WinSum = CurrentData.m_WinSum;
			m_IsBonusGameActive = CurrentData.m_IsBonusGameActive;
			m_BonusIconType = CurrentData.m_BonusIconType;
			m_BonusSpinCount = CurrentData.m_BonusSpinCount;
			m_TournamentGame.LoadPlayerStates(CurrentData.m_ID, CurrentData.m_Score, CurrentData.m_SpinCount, CurrentData.m_TimeLeft);
		}
	}

	/// <summary>
	/// A video ad plays only after a bonus has finished, and only once for each bonus.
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
	/// Accepts at most one click per ButtonDisabledTime (0.3 s); a rejected click leaves the timer
	/// running, and an accepted one restarts it.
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

	/// <summary>
	/// Win and score are passed to the tournament only while one is active.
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
	/// Loaded from ObscuredPrefs in LoadPlayerStates; it switches betting, saving and game-over
	/// handling to the tournament paths.
	/// </summary>
	public ObscuredBool m_IsTournamentActive = false;
	private int m_TournamentBet = 10;

	/// <summary>
	/// Ends a tournament that cannot continue, but never during a bonus; it returns false after
	/// game over so callers stop.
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
	/// When time runs out, the end waits while won effects are cycling, reels are moving or a bonus
	/// is running; otherwise the usual end check runs now.
	/// </summary>
	public override void OnTournamentTimeFinushed()
	{
		if (m_WonLinesIndex < m_WonLines.Count || m_SpinedSymbolsCount > 0 || m_IsBonusGameActive)
		{
			return;
		}

		CheckTournamentsGame();
	}
}
