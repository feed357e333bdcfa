/*
 * Runs one slot machine session: it charges for a spin, starts the reels, gathers the symbols that
 * the reels report as they land, scores the pay lines and scatters, and then cycles the win
 * effects while offering take or risk. Start must call LoadPlayerStates before Init, because Init
 * reads the loaded bonus, win and tournament state. StartSpin adds up a pending-symbol count that
 * OnSymbolStopped counts down; at zero, CheckPayLines runs after a delay and fills m_WonLines.
 * Update then times each won line and calls HideWonEffect, which moves to the next line or, after
 * the last one, opens the bonus, continues bonus or auto spins, or repeats the display. Credits,
 * win, bet index, line count and bonus state are saved through ObscuredPrefs and UserManager, or
 * through the tournament game when a tournament is active.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;

/// <summary>
/// Start fetches m_Audio with GetComponent&lt;AudioSource&gt;, so the required component guarantees
/// that lookup finds one.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineFruitsAndStars : CSlotMachineBase
{
//  [Public fields accessed from inspector]
	public ECheckPayLinesType		 CheckType;
	public int						DefaultCredits = 1000;
	public int						DefaultBetIndex = 0;
	/// <summary>
	/// InitReels reads entries 0 to ReelsCount-1, so the array needs at least ReelsCount reels.
	/// </summary>
	public CReelFruitsAndStars[]	BaseReel;
	public CPayLine					PayLineBase;
	public CPayLineConfig			PayLinesConfig;
	public CMenuInfo				m_MenuInfo;
	public Image					BaseUIPanelImage;
    /// <summary>
    /// Static, so every machine instance shares it; CoordToPos and both label offset getters scale
    /// by it.
    /// </summary>
    public static Vector2		    CellSize = new Vector2(1.4f, 1.29f);
	/// <summary>
	/// Divides the cell height into label steps: 1.29 / 5 gives a step of 0.258 between stacked
	/// labels.
	/// </summary>
	public static int				LabelOnSymbol = 5;
	public TextMeshProUGUI	        LinesText;
	public TextMeshProUGUI	        CreditsText;
	public TextMeshProUGUI	        BetText;
	public TextMeshProUGUI	        BetLineText;
	public TextMeshProUGUI	        WinText;
	public Button					InfoButton;
	public Button					AutoButton;
	public Button					StopAutoButton;
	public Button					RiskButton;
	public Button					CloseRiskButton;
	public Button					DecBetLineButton;
	public Button					IncBetLineButton;
	public Button					DecLinesButton;
	public Button					IncLinesButton;
	public Button					TakeButton;
	public Button					SpinButton;
	public Button					StopSpinButton;
	public Sprite					TakeButtonEnabledSprite;
	public Sprite					TakeButtonDisabledSprite;
	public Sprite					RiskButtonEnabledSprite;
	public Sprite					RiskButtonDisabledSprite;
	public float					SpinSpeed = 0.5f;
	public float					ScatterSpinSpeed = 0.7f;
	public float					SpinTime = 2.0f;
	public float					ScatterSpinTime = 1.5f;
	/// <summary>
	/// Per-line bet for each bet index; SetBetLineIndex and CheckCredits keep m_BetLineIndex inside
	/// this array.
	/// </summary>
	public int[]					BetLineConfig;
	/// <summary>
	/// Start replaces both bounds with UserManager values; the integer Random.Range excludes the
	/// upper bound, so -5 and 5 give offsets from -5 to 4.
	/// </summary>
	public int						RandMin = -5;
	public int						RandMax = 5;
	/// <summary>
	/// Percent chance to keep a bonus-spin reel offset untouched: a roll of 0..99 at or above this
	/// value sends the offset through GetSpinOffsetWithoutScatter, so a value of 2 leaves 2 rolls
	/// in 100 unchanged.
	/// </summary>
	public int						ChanceGetScatterInBonusGame = 2;
	public float					ReelDelayTime = 0.4f;
	public float					ShowStopSpinButtonTimeOut = 1.6f;
	public CBonusGameFruitsAndStars	m_BonusGame;
	public CRiskGameFruitsAndStars	m_RiskGame;
	/// <summary>
	/// Spins granted when a scatter line finishes its display; a retrigger during a bonus adds this
	/// amount to the spins left.
	/// </summary>
	public int						BonusSpinCount = 10;
	public AudioClip			ReelSpin;
	public AudioClip			ReelSpinBonus;
	public AudioClip			ReelStop;
	public AudioClip			AutoStart;
	public AudioClip			AutoStop;
	public AudioClip			BackClose;
	public AudioClip			Bet;
	public AudioClip			InfoClose;
	public AudioClip			InfoNext;
	public AudioClip			Lines;
	public AudioClip			TakeWon;
	public GameObject			ButtonsAudio;
	/// <summary>
	/// Indexed by the running scatter count minus one when a reel stops, so the first scatter plays
	/// entry 0.
	/// </summary>
	public List<AudioClip>		Scatters;
	/// <summary>
	/// These three lists are indexed by the integer value of a symbol type, so each needs an entry
	/// up to the highest type used, the wild type included.
	/// </summary>
	public List<AudioClip>		IconsWonShort;
	public List<AudioClip>		IconsWonMiddle;
	public List<AudioClip>		IconsWonLong;
	public AudioClip			IconsWonScatter;
	public AudioClip			IconsWonScatterLong;
	public AudioClip			RiskWon;
	public AudioClip			RiskLost;
	public AudioClip			WaitingTakeWon;
	public GameObject			BonusBackgroundGroup;
	public CAdsSystem			m_AdsSystem;
	public bool					IsScatterSupported = false;
	public GameObject			    DebugPanel;

//  [Private variables]
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt	                m_Credits = 0;
	private CReelFruitsAndStars[]			                            m_Reels;
	private CPayLine[]						                            m_PayLines;
	private CSymbolFruitsAndStars[,]		                            m_Symbols;
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt                       m_BetLineIndex = 0;
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt                       m_ActivePayLinesCount = 0;
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt                       m_WinSum = 0;
	/// <summary>
	/// Symbol stops still pending in the current spin; StartSpin adds each reel's count and
	/// OnSymbolStopped subtracts one per stop. A value above zero also keeps the bet controls
	/// disabled.
	/// </summary>
	private int							                                m_SpinedSymbolsCount;
	/// <summary>
	/// Count of landed visible symbols per reel; a reel counts as fully landed when its entry
	/// reaches SymbolsCount.
	/// </summary>
	private int[]                                                       m_SpinedReels;
	/// <summary>
	/// Per-row call counters for the left and right label offset getters; each call advances the
	/// counter so labels in the same row spread apart.
	/// </summary>
	private int[]						                                m_LeftLabelPositionYOffsets;
	private int[]						                                m_RightLabelPositionYOffsets;
	private List<CWonLineFruitsAndStars>				                m_WonLines;
	/// <summary>
	/// Position in m_WonLines of the win currently on display; OnTournamentTimeFinushed compares it
	/// with the list size.
	/// </summary>
	private int							                                m_WonLinesIndex;
	private bool						                                m_IsWonEffectEnabled = false;
	/// <summary>
	/// Time since the last accepted button click, grown in Update up to ButtonDisabledTime and
	/// reset by IsButtonClickEnabled.
	/// </summary>
	private float						                                m_ButtonDisabledTimeout = 0.0f;
	private float			                                            ButtonDisabledTime = 0.3f;
	private float						                                m_WonEffectTime = 0.0f;
	private float						                                m_EffectTimeout = 0.0f;
	/// <summary>
	/// Line-length thresholds for win effects: 3 or fewer symbols is short, 4 is middle, and 5 or
	/// more is extra.
	/// </summary>
	private int							                                ShortWonEffectIconCount = 3;
	private int							                                ExtraWonEffectIconCount = 5;
	private float			                                            WonEffectShowSecondTime = 1.0f;
	private float			                                            WonEffectTime = 2.0f;
	private float			                                            ExtraWonEffectTime = 4.0f;
	private float			                                            ScatterEffectTime = 6.0f;
	/// <summary>
	/// True during the first pass through the won lines, when each line uses its own show time;
	/// later passes use WonEffectShowSecondTime.
	/// </summary>
	private bool						                                m_IsWonEffectShowFirstTime = true;
	private bool						                                m_CanShowStopSpinButton = false;
	private float						                                m_ShowStopSpinButtonTime = 0.0f;
	private bool						                                m_IsAutoSpin = false;
	public float			                                            AutoSpinTimeout = 0.5f;
	CodeStage.AntiCheat.ObscuredTypes.ObscuredBool	                    m_IsBonusGameActive = false;
	private bool						                                m_WasBonusGamePlaing = false;
	private bool						                                m_IsRiskGameActive = false;
	/// <summary>
	/// Kept as an int so it can be obscured and saved; -1 stands for "no bonus icon" when nothing
	/// was saved.
	/// </summary>
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt                       m_BonusIconType = -1;
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt		                m_BonusSpinCount = 0;
	public float			                                            BonusSetingIconTimeout = 0.25f;
	public float			                                            BonusPlayEffectTimeout = 0.3f;
	private int							                                m_ScatterCount = 0;
	private bool						                                m_CanContinueSpin = false;
	private AudioSource					                                m_Audio;
	private AudioSource					                                m_BonusBackAudio;
	[HideInInspector]
	public AudioSource					                                m_ButtonsAudio;
	private bool						                                m_IsWaitingEnabled = false;
	private Coroutine					                                m_WaitingCoroutine;
	private float						                                PlayWaitingEffectTime = 2.0f;
	public float			                                            ExitTimeout = 1.0f;
	public CTournamentGame				                                m_TournamentGame;
	/// <summary>
	/// SetGreyscaleIconMode and SetDarkColor act on the symbols only when this equals ET_Grayscale.
	/// </summary>
	private EEffectType					                                m_CheatEffectType = EEffectType.ET_Grayscale;
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool	            m_IsTournamentActive = false;
	/// <summary>
	/// Fixed per-line bet used in tournaments instead of BetLineConfig; LoadPlayerStates replaces
	/// it with the tournament's bet.
	/// </summary>
	private int							                                m_TournamentBet = 10;
//  [Public methods]
	void Start()
	{
		// init remarketing ads system
		if (m_AdsSystem != null)
		{
			// Banners are requested only when an ads system is assigned; the exit methods shut it
			// down before loading another scene.
			m_AdsSystem.ShowBanners();
		}

		//  Init global variables
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// Vertical sync is off and the frame rate low while the scene sets up; Init ends by
		// restoring vertical sync 1 and 40 frames per second.
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 10;
		GameObject	    MainCamera = GameObject.Find("MainCamera");
		GameObject	    IconsCamera = GameObject.Find("IconsCamera");
		GameObject	    PayLinesCamera = GameObject.Find("LinesCamera");
		GameObject	    UICamera = GameObject.Find("UICamera");
        // All four cameras take the same DisplayAspect, so symbols, pay lines and UI stay lined
        // up.
        MainCamera.GetComponent<Camera>().aspect = DisplayAspect;
        IconsCamera.GetComponent<Camera>().aspect = DisplayAspect;
        PayLinesCamera.GetComponent<Camera>().aspect = DisplayAspect;
        UICamera.GetComponent<Camera>().aspect = DisplayAspect;
		m_Audio = GetComponent<AudioSource>();
		if ( BonusBackgroundGroup != null )
		{
			m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
		}
		if ( ButtonsAudio != null )
		{
			m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();
		}
		{
			// Server-side tuning from UserManager overrides the inspector values for spin offsets
			// and the bonus scatter chance.
			RandMin = UserManager.Instance.SlotSpinRandMin;
			RandMax = UserManager.Instance.SlotSpinRandMax;
			ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;
		}
		// The key is set before LoadPlayerStates so that ObscuredPrefs reads values with the key
		// they were saved with.
		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;
		LoadPlayerStates();
        // Init comes after loading because it branches on the loaded bonus, tournament and win
        // values.
        Init();
	}

	//  [Private methods]
	private void Init()
	{
        //  Init panels and reels
        InitPayLines();
		// Pay lines are built before the reels and the symbol grid; SetBaseGameControlsVisible and
		// UpdateBetLineControls below both iterate m_PayLines.
		InitReels();
		InitSymbols();
		// Each sub-game gets this controller so it can call back into it, for example
		// OnHidedBonusPanel and OnRiskGameFinished.
		m_BonusGame.Init(this);
		m_RiskGame.Init(this);
		m_TournamentGame.Init(this);
		m_MenuInfo.Init(this);
		SetBaseGameControlsVisible(!m_IsTournamentActive);
		// Resumes a saved bonus game. With spins left, the bonus is reloaded and a spin starts at
		// once; a saved bonus with zero spins is dropped.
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
		// A win left unclaimed in the last session is credited on load outside a bonus. For
		// example, credits 900 and a saved win of 150 give credits 1050 and a win of 0.
		if (!m_IsBonusGameActive && m_WinSum > 0)
		{
			m_Credits += m_WinSum;
			AddTournamentsScore(m_WinSum);
			m_WinSum = 0;
		};
		WinText.text = m_WinSum.ToString();
		CreditsText.text = m_Credits.ToString();
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		BetLineText.text = GetBet().ToString();
        UpdateBetLineControls();
		// Created only here, after a resumed bonus may already have called StartSpin;
		// HideAllWonEffects checks this list for null for that reason.
		m_WonLines = new List<CWonLineFruitsAndStars>();
		m_IsAutoSpin = false;
		m_ScatterCount = 0;
		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}

	/// <summary>
	/// Drives three frame timers: the button debounce, the delayed appearance of the stop-spin
	/// button, and the rotation of win effects.
	/// </summary>
	void Update()
	{
		if (m_ButtonDisabledTimeout < ButtonDisabledTime) 
		{
			m_ButtonDisabledTimeout += Time.deltaTime;
		}
		if (m_CanShowStopSpinButton)
		{
			// After ShowStopSpinButtonTimeOut seconds of a manual spin (1.6 by default), the stop
			// button appears, and only once per spin.
			m_ShowStopSpinButtonTime += Time.deltaTime;
			if (m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
			{
				StopSpinButton.gameObject.SetActive(true);
				m_ShowStopSpinButtonTime = 0.0f;
				m_CanShowStopSpinButton = false;
			}
		}
		if (m_IsWonEffectEnabled)
		{
			m_WonEffectTime += Time.deltaTime;
			// When the current won line has been shown for longer than its timeout, HideWonEffect
			// hides it and moves to the next one.
			if (m_WonEffectTime > m_EffectTimeout)
			{
				HideWonEffect();
			}
		}
	}

	/// <summary>
	/// Begins a spin. Bonus spins cost a spin from the bonus count, tournament spins are handled by
	/// the tournament game, and base spins cost bet times lines from credits.
	/// </summary>
	public void StartSpin()
	{
		//  Init variables
		m_ScatterCount = 0;
		m_CanContinueSpin = true;
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		if (m_IsBonusGameActive)
		{
			// The counter is decremented before the reels move, so the bonus panel shows the spins
			// left after this one.
			m_BonusSpinCount--;
			m_BonusGame.SetSpinCountText(m_BonusSpinCount);
		}
		else if (m_IsTournamentActive)
		{
			m_TournamentGame.Spin();
		}
		else
		{
			// For example, a per-line bet of 5 on 10 lines deducts 50. The base game does not
			// check the balance here; CheckCredits lowers the bet and line count after each round
			// to fit the credits.
			m_Credits -= (GetBet() * m_ActivePayLinesCount);
			CreditsText.text = m_Credits.ToString();
			m_WasBonusGamePlaing = false;
		}
		SpinButton.interactable = false;
		// Only manual base spins get the stop button, which Update shows after its timeout, and
		// the auto button.
		if (!m_IsAutoSpin && !m_IsBonusGameActive)
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0.0f;
			AutoButton.gameObject.SetActive(true);
		}
		m_SpinedSymbolsCount = 0;
		int ReelsLength = m_Reels.Length;
		for (int i = 0; i < ReelsLength; i++)
		{
			//  Init spin random offset and combine symbols
			int ReelIndex = CheckType == ECheckPayLinesType.LeftToRight ? i : ReelsLength - 1 - i;
			int SpinOffset = UnityEngine.Random.Range(RandMin, RandMax);
			// if bonus game active - chanse to get scatter
			if (m_IsBonusGameActive && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
			{
				SpinOffset = m_Reels[ReelIndex].GetSpinOffsetWithoutScatter(SpinOffset);
			}
			// Each reel's StartSpin returns the number of symbol stops it will report; the sum is
			// what OnSymbolStopped counts down to zero.
			m_SpinedSymbolsCount += m_Reels[ReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, SpinOffset);
			m_SpinedReels[i] = 0;
		}
		UpdateBetLineControls();
		// Saved after charging, so the deducted bet and the reduced bonus spin count persist even
		// if the session ends mid spin.
		SavePlayerStates();
		if (!m_IsBonusGameActive)
		{
			m_Audio.PlayOneShot(ReelSpin);
		}
	}

	/// <summary>
	/// Stops every reel early. Clearing m_CanContinueSpin prevents the scatter tease in
	/// OnSymbolFinished from lengthening the spin again afterwards.
	/// </summary>
	public void StopSpin()
	{
		m_Audio.Stop();
		StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;

		foreach (CReelFruitsAndStars Reel in m_Reels)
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
		return (int)m_WinSum;
	}

	public int GetBet()
	{
		return GetBetByIndex(m_BetLineIndex);
	}

	/// <summary>
	/// In a tournament every index returns the fixed tournament bet. Otherwise the index reads
	/// BetLineConfig directly, so callers keep it in range; UpdateBetLineControls asks for index +
	/// 1 only after checking it exists.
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

	public void SetBonusIconType(ESymbolTypeFruitsAndStars _BonusType)
	{
		m_BonusIconType = (int)_BonusType;
	}

	/// <summary>
	/// Stored as an int in an ObscuredInt, so it is unwrapped to int before the cast back to the
	/// enum.
	/// </summary>
	public ESymbolTypeFruitsAndStars GetBonusIconType()
	{
		return (ESymbolTypeFruitsAndStars)(int)m_BonusIconType;
	}

	public int GetBonusSpinCount()
	{
		return m_BonusSpinCount;
	}

	//  [Init methods]
	private void InitReels()
	{
		// The reels are the scene objects in BaseReel, reparented under this machine; no reel is
		// instantiated here.
		m_Reels = new CReelFruitsAndStars[ReelsCount];
		m_SpinedReels = new int[ReelsCount];
		for (int i = 0; i < ReelsCount; i++)
		{
			CReelFruitsAndStars Reel = BaseReel[i];
			//  Init reel properties
			Reel.Init(this, i);
			Reel.GetComponent<Transform>().SetParent(transform);
			// Each reel is moved by a random offset in [RandMin, RandMax), so the opening screen
			// differs between loads.
			Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
			m_Reels[i] = Reel;
		}
	}

	private void InitPayLines()
	{
		// Label offset counters start at zero for each row before any pay line is built.
		m_LeftLabelPositionYOffsets = new int[SymbolsCount];
		m_RightLabelPositionYOffsets = new int[SymbolsCount];
		for( int SymbolIterator = 0; SymbolIterator < SymbolsCount; ++SymbolIterator )
		{
			m_LeftLabelPositionYOffsets[SymbolIterator] = 0;
			m_RightLabelPositionYOffsets[SymbolIterator] = 0;
		}
		int PayLinesCount = PayLinesConfig.GetLinesCount();
		m_PayLines = new CPayLine[PayLinesCount];
		for (int i = 0; i < PayLinesCount; i++)
		{
			// One instance of PayLineBase per configured line, parented under the machine;
			// m_PayLines[i] matches config line i.
			CPayLine PayLine = Instantiate(PayLineBase);
			//  Init panel properties
			PayLine.Init(this, i, PayLinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i),
				false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
			PayLine.GetComponent<Transform>().SetParent(transform);
			m_PayLines[i] = PayLine;
		}
	}

	/// <summary>
	/// Builds a fresh pay line through the scatter cells each time scatters pay, with index 0,
	/// count 0 and the scatter color. It differs from regular lines in its sixth argument, which is
	/// true.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		CPayLine ScatterLine = Instantiate(PayLineBase);
		//  Init panel properties
		ScatterLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(),
			true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
		ScatterLine.GetComponent<Transform>().SetParent(transform);
		return ScatterLine;
	}

	private void InitSymbols()
	{
		// The grid is indexed [reel, row] and filled by OnSymbolFinished; entries stay null until
		// a spin lands, which is why several loops check for null.
		m_Symbols = new CSymbolFruitsAndStars[ReelsCount, SymbolsCount];
	}
	//  [Callback methods]
	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolFruitsAndStars _Symbol)
	{
		// Symbols reported outside the visible rows are ignored and not counted.
		if( _SymbolIndex < 0 || _SymbolIndex >= SymbolsCount)
		{
			return;
		}
		m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
		// When this count reaches SymbolsCount, the reel has landed all its visible symbols and
		// the checks below run once for it.
		m_SpinedReels[_ReelIndex]++;
		if (_Symbol.GetSymbolType() == ESymbolTypeFruitsAndStars.ST_SCATTER)
		{
			// Running scatter total for this spin; StartSpin resets it.
			m_ScatterCount++;
		}
		int ReelsLength = m_Reels.Length;
		if (m_SpinedReels[_ReelIndex] == SymbolsCount)
		{
			bool IsScatterInReel = false;
			for (int i = 0; i < SymbolsCount; i++)
			{
				if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeFruitsAndStars.ST_SCATTER)
				{
					IsScatterInReel = true;
					break;
				}
			}
			// The bonus stop sound plays only if this reel shows a scatter and the scatters so far
			// plus the reels still to stop could reach 3. With 5 reels: reel 1 with a count of 1
			// gives 1 + 5 - 1 - 1 = 4, so Scatters[0] plays; reel 3 with a count of 1 gives 2, so
			// the normal stop sound plays.
			bool IsEnableSoundBonus = IsScatterInReel && m_ScatterCount + ReelsLength - _ReelIndex - 1 >= 3;
			AudioClip ReelStopSound = IsEnableSoundBonus ? Scatters[m_ScatterCount - 1] : ReelStop;
			m_Audio.PlayOneShot(ReelStopSound);
			// The scatter tease runs at most once per spin: once two scatters have landed and
			// reels remain after this one, the remaining reels spin longer and faster.
			bool IsEnableContinueSpin = m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < ReelsLength - 1;
			if (IsEnableContinueSpin)
			{
				// The bonus spin loop starts only after the stop sound has had its full length.
				StartCoroutine(	DelayAction(ReelStopSound.length, delegate
				{
					m_Audio.Stop();
					m_Audio.PlayOneShot(ReelSpinBonus);
				}));
				//  Prolong spin of remaining reels
				float ReelSpinTime = ScatterSpinTime;
				// Each later reel gets half a ScatterSpinTime more than the one before. If reel 1
				// triggers the tease on 5 reels, reels 2, 3 and 4 get 1.5, 2.25 and 3.0 seconds.
				for(int i = _ReelIndex; i < ReelsLength - 1; i++ )
				{
					m_Reels[i + 1].СontinueSpin(ReelSpinTime, ScatterSpinSpeed);
					ReelSpinTime += ScatterSpinTime / 2.0f;
				}
				m_CanContinueSpin = false;
			}
		}
	}

	public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolFruitsAndStars _Symbol)
	{
		//  Stop reel check payline after reel stopped
		m_SpinedSymbolsCount--;
		// When the last stop arrives, evaluation waits the ReelStop clip length so the stop sound
		// finishes first. Using <= 0 means extra reports do not trigger it a second time.
		if (m_SpinedSymbolsCount <= 0)
		{
			m_Audio.Stop();
			StartCoroutine(	DelayAction(ReelStop.length, delegate
			{
				CheckPayLines();
				StopSpinButton.gameObject.SetActive(false);
				m_CanShowStopSpinButton = false;
			}));
		}
	}

	/// <summary>
	/// Called when the bonus panel closes. A finished bonus is marked for a video ad, its icon is
	/// cleared and take/risk starts blinking. A bonus that was already running continues spinning,
	/// and a newly opened bonus starts spinning at once.
	/// </summary>
	public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
	{
		bool IsPrevIsBonusGameActive = _IsBonusGameActive;
		// The bonus stays active until the panel reports it finished, and this is saved
		// immediately.
		m_IsBonusGameActive = !_IsBonusGameFinished;
		SavePlayerStates();
		//  Stop effect and start new spin
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_IsAutoSpin = false;
		if (_IsBonusGameFinished)
		{
			m_WasBonusGamePlaing = true;
			SetBonusIconType(ESymbolTypeFruitsAndStars.ST_INVALID);
			PlayWaitingTakeWon();
		}
		else if( IsPrevIsBonusGameActive )
		{
			float Result = CheckBonusGameIcon();
			StartCoroutine(	DelayAction( Result, delegate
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
	/// Take and Risk stay locked while a risk card is revealed.
	/// </summary>
	public void OnRiskGameCardSelected()
	{
		TakeButton.interactable = false;
		RiskButton.interactable = false;
	}

	/// <summary>
	/// A loss zeroes the win and swaps Risk for Close. A win doubles the prize, for example 40 to
	/// 80. A dead heat keeps the prize and only restarts the take/risk blinking.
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
			bool IsDeadHeat = _Result == ERiskResult.RR_DeadHeat;
			if (IsDeadHeat)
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
	/// After the risk panel closes, the bet is fitted again to the credits, since a lost risk may
	/// leave too little, and the tournament end is checked.
	/// </summary>
	public void OnRiskGameHided()
	{
		CheckCredits();
		CheckTournamentsGame();
	}

	//  Controls events methods
	public override void ExitToLobby()
	{
		// The click sound plays now and the scene loads after ExitTimeout, so the sound is heard.
		// The ads system is shut down before the scene changes.
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(
			DelayAction(ExitTimeout, delegate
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
		StartCoroutine(
			DelayAction(ExitTimeout, delegate
		{
			if (m_AdsSystem != null)
			{
				m_AdsSystem.Shutdown();
			}
			// The scene name "Slot1" is stored through UserManager before the free-credits scene
			// loads.
			UserManager.Instance.SetPreviorsScene("Slot1");
			SceneManager.LoadScene("FreeCredits");
		}));
	}

	public override void ExitToTournaments()
	{
		m_ButtonsAudio.PlayOneShot(BackClose);
		StartCoroutine(
			DelayAction(ExitTimeout, delegate
		{
			if (m_AdsSystem != null)
			{
				m_AdsSystem.Shutdown();
			}
			SceneManager.LoadScene("TournamentsMenu");
		}));
	}

	/// <summary>
	/// The increase and decrease methods go through the setters, which apply the debounce and the
	/// range limits.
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
	/// Debug shortcut that grants one bonus spin and opens the bonus panel. ShowPanel receives the
	/// flag value from before it is switched on, and the tournament UI is hidden only when entering
	/// the bonus fresh.
	/// </summary>
	public void OnCheatBonusButtonClick()
	{
		if (!IsScatterSupported)
		{
			return;
		}
		m_BonusSpinCount = 1;
		m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
		if( m_IsTournamentActive && !m_IsBonusGameActive )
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
	/// Win effects are cleared and the info menu is shown before TryUpdateMenuInfo, which does
	/// nothing while the menu is inactive.
	/// </summary>
	public void OnInfoButtonClick()
	{
		if (!IsButtonClickEnabled())
		{
			return;
		}
		//  Show info panel
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_MenuInfo.ShowInfoMenu();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot(InfoClose);
	}

	/// <summary>
	/// Setting the flag does not start a spin here. The next spin is scheduled by CheckPayLines or
	/// HideWonEffect once the current results are handled.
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
	/// If a win is on display when auto stops, Take, Risk and Spin are offered, because auto play
	/// skipped them.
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
	/// An open risk game is closed first, then the blinking stops, the win moves to credits, and a
	/// pending post-bonus video may be shown.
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
	/// Not debounced. The win effects stop so the risk panel owns the screen, and Risk stays
	/// disabled until a card result comes back.
	/// </summary>
	public void OnRiskButtonClick()
	{
		m_IsRiskGameActive = true;
		StopWaitingEfect();
		//  Stop effect
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		RiskButton.interactable = false;
		//  Show risk panel
		m_RiskGame.ShowPanel();
	}

	public void OnCloseRiskButtonClick()
	{
		m_ButtonsAudio.PlayOneShot(InfoClose);
		//  Hide risk panel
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
	/// Adds the win to credits. The sound, display, tournament score, reset and save follow only if
	/// the win and the new credit total are both positive; for example, 100 plus 30 shows 130.
	/// </summary>
	private void TakeWin()
	{
		//  Stop effect
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_Credits += m_WinSum;
		if (m_WinSum > 0 && m_Credits > 0)
		{
			//  Take win
			m_Audio.PlayOneShot(TakeWon);
			CreditsText.text = m_Credits.ToString();
			AddTournamentsScore(m_WinSum);
			m_WinSum = 0;
			WinText.text = m_WinSum.ToString();
			SetTournamentsWin(m_WinSum);
			SavePlayerStates();
		}
		// After every take, the bet and line count are fitted to the credits, and the tournament
		// end is checked.
		CheckCredits();
		CheckTournamentsGame();
	}

	/// <summary>
	/// Fits the bet to credits plus any unclaimed win. The bet index falls to the highest
	/// affordable index, with index 0 accepted regardless, and then the line count falls until bet
	/// times lines fits. If no line count fits, the game ends and false is returned. Tournaments
	/// skip the check.
	/// </summary>
	private bool CheckCredits()
	{
        if (m_IsTournamentActive)
        {
            return true;
        }
		bool IsHaveNormalBet = false;
		int TotalCredits = m_Credits + m_WinSum;
		// Example with BetLineConfig {1, 2, 5, 10}, index 3, 10 lines and a total of 35: 100 and
		// 50 are too much, index 1 gives 20 and is kept, and 10 lines at 2 fit. With a total of 5
		// at bet 1, the lines drop to 5.
		for( int i = m_BetLineIndex; i >= 0;  i-- )
		{ 
			if (GetBetByIndex(i) * m_ActivePayLinesCount <= TotalCredits || i == 0)
			{
				m_BetLineIndex = i;
				break;
			}
		}
		for( int i = m_ActivePayLinesCount; i >= 1;  i-- )
		{ 
			if (GetBet() * i <= TotalCredits)
			{
				m_ActivePayLinesCount = i;
				IsHaveNormalBet = true;
				break;
			}
		}
		UpdateBetLineControls();
		if (!IsHaveNormalBet)
		{
			//  Show game over panel
			GameOver();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Locks every control. Outside a tournament the game-over menu opens; in a tournament the
	/// tournament game ends and its score is shown.
	/// </summary>
	public void GameOver()
	{
		//  Setup buttons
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
	/// Accepts 1 to m_PayLines.Length lines. The old lines are hidden before the first _Count lines
	/// are shown, so lowering the count leaves no stale line on screen.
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
		//  Stop effect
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
	/// The debounce runs before the range check, so an out-of-range click still resets the debounce
	/// timer.
	/// </summary>
	private void SetBetLineIndex(int _Index)
	{
		if (!IsButtonClickEnabled())
		{
			return;
		}
		if ( _Index < 0 || _Index >= BetLineConfig.Length)
		{
			return;
		}
		m_BetLineIndex = _Index;
		//  Stop effect
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		UpdateBetLineControls();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot(Bet);
		SavePlayerStates();
	}

	/// <summary>
	/// Refreshes the bet texts and button states. Increases are allowed only if the next step is
	/// affordable from credits alone: a bet of 5 on 8 lines with 44 credits disables more lines,
	/// because 9 lines would cost 45.
	/// </summary>
	private void UpdateBetLineControls()
	{
		BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
		LinesText.text = m_ActivePayLinesCount.ToString();
		BetLineText.text = GetBet().ToString();
        //  Inc pay lines button
        bool IsEnableUICount = m_ActivePayLinesCount < m_PayLines.Length && !(GetBet() * (m_ActivePayLinesCount + 1) > m_Credits);
		//  Inc bet line button
		bool IsEnableUIIndex = m_BetLineIndex < BetLineConfig.Length - 1 && !(GetBetByIndex( m_BetLineIndex + 1 ) * m_ActivePayLinesCount > m_Credits);
		// Bet and line controls work only when the machine is idle: no auto, bonus, win display,
		// risk game, pending reel stops or unclaimed win.
		bool IsVisibleUI = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive &&
							m_SpinedSymbolsCount <= 0 && m_WinSum == 0;
		IncLinesButton.interactable = IsVisibleUI && IsEnableUICount;
		IncBetLineButton.interactable = IsVisibleUI && IsEnableUIIndex;
		DecLinesButton.interactable = IsVisibleUI && m_ActivePayLinesCount > 1;
		DecBetLineButton.interactable = IsVisibleUI && m_BetLineIndex > 0;
		// Lines beyond the active count are hidden here, which is also how CheckCredits' reduced
		// line count reaches the screen.
		for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
		{
			m_PayLines[i].HideLine();
		}
	}

	/// <summary>
	/// Tournaments call this with false, which also hides every pay line.
	/// </summary>
	private void SetBaseGameControlsVisible(bool _IsVisible)
	{
		//	Hide/show ui controls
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
		{
			return;
		}
		m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
	}

	/// <summary>
	/// Centres the grid on the origin using integer halves of the counts. With 5 reels and 3 rows,
	/// cell (0,0) maps to (-2 * 1.4, -1 * 1.29) = (-2.8, -1.29).
	/// </summary>
	public override Vector2 CoordToPos(Vector2 _Coord)
	{
		Vector2 Result = new Vector2((_Coord.x - ReelsCount / 2) * CellSize.x, (_Coord.y - SymbolsCount / 2) * CellSize.y);
		return Result;
	}

	/// <summary>
	/// Successive calls for one row yield 0, -1, 1, -2, 2 steps: counter 1 becomes -2, which halves
	/// to -1, and counter 2 becomes 2, which halves to 1. Each step is CellSize.y / LabelOnSymbol.
	/// </summary>
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		float Offset = CellSize.y / LabelOnSymbol;
		int ValuesIteratorTemp = m_LeftLabelPositionYOffsets[_SymbolIndex];
		m_LeftLabelPositionYOffsets[_SymbolIndex]++;
		if( ValuesIteratorTemp % 2 != 0 )
		{
			ValuesIteratorTemp = -ValuesIteratorTemp - 1;
		}
		return(ValuesIteratorTemp / 2) * Offset;
	}

	/// <summary>
	/// Same alternating 0, -1, 1, -2, 2 step sequence as the left side, with its own counters.
	/// </summary>
	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		float Offset = CellSize.y / LabelOnSymbol;
		int ValuesIteratorTemp = m_RightLabelPositionYOffsets[_SymbolIndex];
		m_RightLabelPositionYOffsets[_SymbolIndex]++;
		if( ValuesIteratorTemp % 2 != 0 )
		{
			ValuesIteratorTemp = ValuesIteratorTemp * -1 - 1;
		}
		return(ValuesIteratorTemp / 2) * Offset;
	}

	/// <summary>
	/// Scores a landed spin. Each active line is scanned from its start cell; wilds stand in for
	/// the first non-wild symbol found, and a scatter or a mismatch ends the scan. Scatters pay
	/// anywhere on the grid. Bonus spins triple every win.
	/// </summary>
	private void CheckPayLines()
	{
		int BonusWinFactor = IsBonusGameActive() ? 3 : 1;
		//  Shhow and hide win effect
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();
		//  Check pay lines
		for (int i = 0; i < m_ActivePayLinesCount; i++)
		{
			List<int> LineIndexes = new List<int>();
			List<CSymbolFruitsAndStars> LastLineSymbols = new List<CSymbolFruitsAndStars>();
			List<int> WildLineIndexes = new List<int>();
			List<CSymbolFruitsAndStars> WildLineSymbols = new List<CSymbolFruitsAndStars>();
			Vector2[] LineCells = PayLinesConfig.GetLineCells(i);
			//  Init first symbol on line
			int LineStartIndex = CheckType == ECheckPayLinesType.LeftToRight ? 0 : LineCells.Length - 1;
			bool IsWildLineCombo = false;
			CSymbolFruitsAndStars SymbolCurrent = m_Symbols[(int)LineCells[LineStartIndex].x, (int)LineCells[LineStartIndex].y];
			ESymbolTypeFruitsAndStars SymbolCurrentType = SymbolCurrent.GetSymbolType();
			// INVALID means "no symbol needed yet", which holds while only wilds have been seen.
			ESymbolTypeFruitsAndStars SymbolNeededType = (SymbolCurrentType == ESymbolTypeFruitsAndStars.ST_WILD ? ESymbolTypeFruitsAndStars.ST_INVALID : SymbolCurrentType);
			LineIndexes.Add(LineStartIndex);
			LastLineSymbols.Add(SymbolCurrent);
			if (SymbolCurrentType == ESymbolTypeFruitsAndStars.ST_WILD)
			{
				WildLineIndexes.Add(LineStartIndex);
				WildLineSymbols.Add(SymbolCurrent);
				IsWildLineCombo = true;
			}
			//  Find rest symbols
			for (int j = 1; j < LineCells.Length; j++)
			{
				int LineIndex = CheckType == ECheckPayLinesType.LeftToRight ? j : LineStartIndex - j;
				CSymbolFruitsAndStars SymbolNext = m_Symbols[(int)LineCells[LineIndex].x, (int)LineCells[LineIndex].y];
				ESymbolTypeFruitsAndStars SymbolNextType = SymbolNext.GetSymbolType();
				//  Scatter can't begin
				if (SymbolNextType == ESymbolTypeFruitsAndStars.ST_SCATTER || SymbolNeededType == ESymbolTypeFruitsAndStars.ST_SCATTER)
				{
					break;
				}
				//  If all wilds - or same symbol - or not wild - break cycle
				if (SymbolNeededType != ESymbolTypeFruitsAndStars.ST_INVALID &&
					SymbolNeededType != SymbolNextType && SymbolNextType != ESymbolTypeFruitsAndStars.ST_WILD)
				{
					break;
				}
				// The first non-wild symbol fixes the type needed and becomes the symbol whose
				// cost pays the line.
				if (SymbolNextType != ESymbolTypeFruitsAndStars.ST_WILD)
				{
					SymbolNeededType = SymbolNextType;
					SymbolCurrent = SymbolNext;
				}
				else
				{
					IsWildLineCombo = true;
				}
				LineIndexes.Add(LineIndex);
				LastLineSymbols.Add(SymbolNext);
				//  Temp ignore wilds indexes
				if (SymbolNextType == ESymbolTypeFruitsAndStars.ST_WILD && WildLineIndexes.Count == j)
				{
					WildLineIndexes.Add(LineIndex);
					WildLineSymbols.Add(SymbolNext);
					continue;
				}
			}
			//  Check only required size
			int LineSize = LineIndexes.Count;
			// A line is skipped only if both the full run and the wild-only run fall short of
			// their minimum sizes. With no wilds, the wild minimum is the reel count and the wild
			// run is 0.
			int LineMinSize = SymbolCurrent.GetMinSize();
			int WildLineSize = WildLineIndexes.Count;
			int WildLineMinSize = GetReelsCount();
			if (WildLineSize != 0)
			{
				WildLineMinSize = WildLineSymbols[0].GetMinSize();
			}
			if (LineSize < LineMinSize && WildLineSize < WildLineMinSize)
			{
				continue;
			}
			//  Calculate symbol cost
			int LineWinFactor = IsWildLineCombo ? 2 : 1;
			int LineWinSum = SymbolCurrent.GetCost(LineSize) * GetBet() * LineWinFactor * BonusWinFactor;
			int WildLineWinSum = 0;
			if (WildLineSize != 0)
			{
				WildLineWinSum = WildLineSymbols[0].GetCost(WildLineSize) * GetBet() * BonusWinFactor;
			}
			//  Add win effect
			if (LineWinSum > WildLineWinSum)
			{
				float ShowTime = WonEffectTime;
				EWonType WonType = EWonType.WT_BASE;
				// An all-wild line never set a needed type, so the wild sound lists are used for
				// it.
				if (SymbolNeededType == ESymbolTypeFruitsAndStars.ST_INVALID) SymbolNeededType = ESymbolTypeFruitsAndStars.ST_WILD;
				AudioClip WonIconSound = IconsWonShort[(int)SymbolNeededType];
				if (LineSize > ShortWonEffectIconCount &&
					LineSize < ExtraWonEffectIconCount)
				{
					ShowTime = WonEffectTime;
					WonType = EWonType.WT_BASE;
					WonIconSound = IconsWonMiddle[(int)SymbolNeededType];
				}
				else if (LineSize >= ExtraWonEffectIconCount)
				{
					ShowTime = ExtraWonEffectTime;
					WonType = EWonType.WT_EXTRA;
					WonIconSound = IconsWonLong[(int)SymbolNeededType];
				}
				// The greyscale pass runs only before the first won line is added, so it happens
				// once per evaluation.
				SetGreyscaleIconMode();
				foreach (CSymbolFruitsAndStars SymbolWon in LastLineSymbols)
				{
					SymbolWon.ShowWonEffect(WonType);
				}
				m_WonLines.Add(new CWonLineFruitsAndStars(LineWinSum, m_PayLines[i], LineIndexes, LastLineSymbols, ShowTime, WonType, m_Audio, WonIconSound));
				m_WinSum += LineWinSum;
			}
			else
			{
				SetGreyscaleIconMode();
				AudioClip WonIconSound = IconsWonShort[(int)ESymbolTypeFruitsAndStars.ST_WILD];
				if (WildLineSize > ShortWonEffectIconCount &&
					WildLineSize < ExtraWonEffectIconCount)
				{
					WonIconSound = IconsWonMiddle[(int)ESymbolTypeFruitsAndStars.ST_WILD];
				}
				else if (WildLineSize >= ExtraWonEffectIconCount)
				{
					WonIconSound = IconsWonLong[(int)ESymbolTypeFruitsAndStars.ST_WILD];
				}
				// The effect goes on every symbol of the scanned line, while the record stores
				// only the wild-only run.
				foreach (CSymbolFruitsAndStars SymbolWon in LastLineSymbols)
				{
					SymbolWon.ShowWonEffect(EWonType.WT_BASE);
				}
				m_WonLines.Add(new CWonLineFruitsAndStars(WildLineWinSum, m_PayLines[i], WildLineIndexes, WildLineSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, WonIconSound));
				m_WinSum += WildLineWinSum;
			}
		}
		//  Check scatters last
		List<Vector2> ScatterCells = new List<Vector2>();
		List<int> MaxLineIndexes = new List<int>();
		List<CSymbolFruitsAndStars> ScatterSymbols = new List<CSymbolFruitsAndStars>();
		int ScatterIconIndex = 0;
		for (int k = 0; k < ReelsCount; k++)
		{
			for (int j = 0; j < SymbolsCount; j++)
			{
				CSymbolFruitsAndStars buf = m_Symbols[k, j];
				if (buf.GetSymbolType() != ESymbolTypeFruitsAndStars.ST_SCATTER)
				{
					continue;
				}
				ScatterCells.Add(new Vector2(k, j));
				ScatterSymbols.Add(buf);
				MaxLineIndexes.Add(ScatterIconIndex++);
			}
		}
		if (ScatterSymbols.Count > 0 && ScatterSymbols[0].GetMinSize() <= ScatterIconIndex)
		{
			SetGreyscaleIconMode();
			CPayLine ScatterPayLine = CreateScatterLine(ScatterCells);
			// Scatter wins also multiply by the active line count. For example, a cost of 5, a bet
			// of 1 and 10 lines pay 50. The scatter record is added after all lines, so it is
			// always last in m_WonLines.
			int ScatterWinSum = ScatterSymbols[0].GetCost(ScatterIconIndex) * GetBet() * m_ActivePayLinesCount * BonusWinFactor;
			AudioClip WonScatterIconSound = (ScatterIconIndex >= 3 ? IconsWonScatterLong : IconsWonScatter);
			// With 3 or more scatters the record is typed WT_SCATTER. With fewer it is WT_BASE and
			// the symbol effects start at once.
			if (ScatterIconIndex >= 3)
			{
				m_WonLines.Add(new CWonLineFruitsAndStars(ScatterWinSum, ScatterPayLine, MaxLineIndexes, ScatterSymbols,
					ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, WonScatterIconSound));
			}
			else
			{
				m_WonLines.Add(new CWonLineFruitsAndStars(ScatterWinSum, ScatterPayLine, MaxLineIndexes, ScatterSymbols,
					ScatterEffectTime, EWonType.WT_BASE, m_Audio, WonScatterIconSound));
				foreach (CSymbolFruitsAndStars SymbolToWin in ScatterSymbols)
				{
					SymbolToWin.ShowWonEffect(EWonType.WT_BASE);
				}
			}
			m_WinSum += ScatterWinSum;
		}
		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);
		SavePlayerStates();
        // If the credits cannot cover any bet, GameOver has already run and no further result
        // handling happens.
        if (!m_IsTournamentActive && !CheckCredits())
        {
            return;
        }
		if (m_IsBonusGameActive)
		{
			m_BonusGame.SetWinText(m_WinSum);
		}
		// With no win and a tournament that cannot continue, GameOver has run and nothing more
		// follows.
		if (m_WonLines.Count == 0 && !CheckTournamentsGame())
		{
			return;
		}
		//  Show extra string panels
		if (!m_IsAutoSpin)
		{
			SpinButton.interactable = true;
			AutoButton.gameObject.SetActive(false);
		}
		// A win offers take and risk on manual play and starts the effect cycle. With no win, a
		// bonus moves to its next spin and auto play spins again after AutoSpinTimeout.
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
			float Result = CheckBonusGameIcon();
			StartCoroutine(	DelayAction( Result, delegate
			{
				OnBonusEffectFinished();
			}));
		}
		else if (m_IsAutoSpin)
		{
			TakeWin();
			StartCoroutine(	DelayAction( AutoSpinTimeout, delegate
			{
				StartSpin();
			}));
		}
	}

	/// <summary>
	/// Applies greyscale only while no win has been recorded yet in this evaluation.
	/// </summary>
	private void SetGreyscaleIconMode()
	{
		if (m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
		{
			return;
		}
		foreach (CSymbolFruitsAndStars Symbol in m_Symbols)
		{
			if (Symbol != null)
			{
				Symbol.SetGrayScaleMode();
			}
		}
	}

	/// <summary>
	/// Starts a display pass at the first won line; the bonus background music pauses during the
	/// pass.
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
	/// Clears every line outline, label color, symbol effect and won-line effect.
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
		foreach (CSymbolFruitsAndStars Symbol in m_Symbols)
		{
			if (Symbol != null)
			{
				Symbol.SetBaseColor();
				Symbol.HideWonEffect();
			}
		}
		if (m_WonLines != null)
		{
			foreach (CWonLineFruitsAndStars WonLine in m_WonLines)
			{
				WonLine.HideWonEffect(false);
			}
		}
	}

	/// <summary>
	/// Dims the board and shows the current won line. The first pass uses the line's own show time
	/// and later passes use WonEffectShowSecondTime; a scatter line first clears all symbol
	/// effects.
	/// </summary>
	private void ShowWonEffect()
	{
		//  Set symbol to dark mode
		SetDarkColor();
		//  Check get effect show time
		CWonLineFruitsAndStars WonLineTemp = m_WonLines[m_WonLinesIndex];
		m_EffectTimeout = m_IsWonEffectShowFirstTime ? WonLineTemp.GetShowTime() : WonEffectShowSecondTime;
		//  Hide scaralettes
		if (WonLineTemp.IsScatter())
		{
			foreach (CSymbolFruitsAndStars Symbol in m_Symbols)
			{
				Symbol.HideWonEffect();
			}
		}
		//  Show effect on line
		WonLineTemp.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}

	/// <summary>
	/// Called by Update when the current line's time runs out. ScatterTrigger is read before the
	/// index moves, and it only matters once the last line has been shown, which is where
	/// CheckPayLines puts the scatter record.
	/// </summary>
	private void HideWonEffect()
	{
		//  Reset new effect index
		m_WonEffectTime = 0.0f;
		//  Check scatter line afer wim effect to open bonus
		bool ScatterTrigger = m_WonLines[m_WonLinesIndex].IsScatter() && IsScatterSupported;
		//  Hide all symbols and labels
		m_WonLines[m_WonLinesIndex].HideWonEffect(false);
		//  Find next winning line
		m_WonLinesIndex++;
		if (m_WonLinesIndex < m_WonLines.Count)
		{
			ShowWonEffect();
			return;
		}
		//  Reset all
		m_IsWonEffectEnabled = false;
		bool IsFirstEffectTime = m_IsWonEffectShowFirstTime;
		m_IsWonEffectShowFirstTime = false;
		m_WonLinesIndex = 0;
		foreach (CPayLine Line in m_PayLines)
		{
			Line.HideOutLines();
			Line.SetLabelBaseColor();
		}
		//  Make sound
		if (m_IsBonusGameActive)
		{
			m_BonusBackAudio.Play();
		}
		//  Start bonus if more then one scaralette
		if (ScatterTrigger)
		{
			SetDarkColor();
			//  Check is first scatter effect
			if (!m_IsBonusGameActive)
			{
				// The first trigger sets BonusSpinCount spins; a retrigger adds to the spins left,
				// for example 3 + 10 = 13.
				m_BonusSpinCount = BonusSpinCount;
			}
			else
			{
				m_BonusSpinCount += BonusSpinCount;
			}
			//  Stop all effect
			m_BonusGame.ShowPanel( m_IsBonusGameActive, false );
			if( m_IsTournamentActive && !m_IsBonusGameActive )
			{
				m_TournamentGame.SetUIVisible(false, true);
			}
			m_IsBonusGameActive = true;
			SavePlayerStates();
		}
		else if (m_IsBonusGameActive)
		{
			float Result = CheckBonusGameIcon();
			StartCoroutine(	DelayAction( Result, delegate
			{
				OnBonusEffectFinished();
			}));
		}
		else if (m_IsAutoSpin)
		{
			// Auto play takes the win, stops if the tournament has ended, and otherwise spins
			// again after AutoSpinTimeout.
			TakeWin();
			if (!CheckTournamentsGame())
			{
				return;
			}
			StartCoroutine(	DelayAction( AutoSpinTimeout, delegate
			{
				StartSpin();
			}));
		}
		//  Start next cycle shows effect for all combinations
		else
		{
			// Manual play repeats the display. Take/risk blinking starts only after the first full
			// pass.
			ShowAllWonEffects();
			if (IsFirstEffectTime)
			{
				PlayWaitingTakeWon();
			}
		}
	}

	private void SetDarkColor()
	{
		if (m_CheatEffectType == EEffectType.ET_Grayscale)
		{
			foreach (CSymbolFruitsAndStars Symbol in m_Symbols)
			{
				Symbol.SetDarkColor();
			}
		}
		foreach (CPayLine Line in m_PayLines)
		{
			Line.SetLabelDarkColor();
		}
	}

	/// <summary>
	/// Shows the bonus panel in its finished form, clears the spins and offers take and risk for
	/// the bonus total.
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
	/// Coroutine helper used for every delayed step; WaitForSeconds counts scaled game time.
	/// </summary>
	private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
	{
		//  Wait for the perform
		yield return new WaitForSeconds(_DeltaTime);
		//  Perform the callback
		_Callback();
	}

	/// <summary>
	/// Saves state and returns a zero delay, so the delayed steps that use it wait zero seconds.
	/// </summary>
	private float CheckBonusGameIcon()
	{
		SavePlayerStates();
		float TimeOut = 0.0f;
		return TimeOut;
	}

	/// <summary>
	/// Ends the bonus when no spins are left; otherwise plays the next bonus spin.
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
	/// Enables Take and Risk and restarts the blinking loop. The previous repeat coroutine is
	/// stopped so two loops do not run together.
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
	/// In each 2-second cycle, the sprites swap at 0, 0.5, 1.0 and 1.5 seconds, starting with Take
	/// lit. The method then reschedules itself until m_IsWaitingEnabled is cleared.
	/// </summary>
	private void PlayWaitingEffect()
	{
		if (!m_IsWaitingEnabled)
		{
			return;
		}
		float DelayIterator = 0.0f;
		int TimeSteps = 4;
		for (int i = 0; i < TimeSteps; i++)
		{
			DelayIterator = PlayWaitingEffectTime / TimeSteps * i;
			bool IsTakeEnabled = i % 2 == 0;
			StartCoroutine(	DelayAction(DelayIterator, delegate
			{
				SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
			}));
		}
		m_Audio.PlayOneShot(WaitingTakeWon);
		m_WaitingCoroutine = StartCoroutine(	DelayAction(PlayWaitingEffectTime, delegate
		{
			PlayWaitingEffect();
		}));
	}

	/// <summary>
	/// The sprites are reset while the flag is still true; clearing the flag first would make
	/// SetTakeRiskButtonSprite return early and could leave a dimmed sprite.
	/// </summary>
	private void StopWaitingEfect()
	{
		SetTakeRiskButtonSprite(true, true);
		m_IsWaitingEnabled = false;
	}

	/// <summary>
	/// Blink steps that are already scheduled fire after the stop, and this guard turns them into
	/// no-ops.
	/// </summary>
	private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
	{
		if (!m_IsWaitingEnabled)
		{
			return;
		}
		TakeButton.image.sprite = (_IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite);
		RiskButton.image.sprite = (_IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite);
	}

	//	Player prefs methods
	public override void SavePlayerStates()
	{
		// The base game writes bonus state to ObscuredPrefs and the lines, bet, win and credits
		// through UserManager; a tournament stores its own copy through the tournament game.
		if (!m_IsTournamentActive)
		{
			ObscuredPrefs.SetBool("IsBonusGameActive", m_IsBonusGameActive);
			ObscuredPrefs.SetInt("BonusIconType", m_BonusIconType);
			ObscuredPrefs.SetInt("BonusSpinCount", m_BonusSpinCount);
			ObscuredPrefs.Save();
			//  Save UserManager states
			UserManager.Instance.SetLinesCount(m_ActivePayLinesCount);
			UserManager.Instance.SetBetIndex(m_BetLineIndex);
			UserManager.Instance.SetWinSum(m_WinSum);
			//  Save user states
			UserManager.Instance.SaveUserStates(m_Credits);
		}
		else
		{
			m_TournamentGame.SavePlayerStates((int)m_WinSum, (bool)m_IsBonusGameActive, (int)m_BonusIconType, (int)m_BonusSpinCount);
		}
	}

	private void LoadPlayerStates()
	{
		m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");
		//  Load states
		if (!m_IsTournamentActive)
		{
			// Missing keys fall back to DefaultCredits, DefaultBetIndex, a win of 0, no bonus, an
			// icon of -1 and 0 spins. The line count starts at UserManager.Instance.MaxLines.
			m_Credits = ObscuredPrefs.HasKey("Credits") ? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = (ObscuredPrefs.HasKey("BetIndex")) ? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
			m_WinSum = ObscuredPrefs.HasKey("WinSum") ? ObscuredPrefs.GetInt("WinSum") : 0;
			m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive") ? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
			m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType") ? ObscuredPrefs.GetInt("BonusIconType") : -1;
			m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount") ? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
		}
		else
		{
			CCurrentTournamentData CurrentTournament = UserManager.Instance.GetCurrentTournament();
			//  Credits shoild be alway enough -> do not check it
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;
			m_TournamentBet = CurrentTournament.m_Bet;
			m_WinSum = CurrentTournament.m_WinSum;
			m_IsBonusGameActive = CurrentTournament.m_IsBonusGameActive;
			m_BonusIconType = CurrentTournament.m_BonusIconType;
			m_BonusSpinCount = CurrentTournament.m_BonusSpinCount;
			m_TournamentGame.LoadPlayerStates(CurrentTournament.m_ID, CurrentTournament.m_Score, CurrentTournament.m_SpinCount, CurrentTournament.m_TimeLeft);
		}
	}

	//  Ads methods
	private void TryShowVideoAds()
	{
		// Shows a video at most once after each finished bonus, because the flag is cleared here
		// and also by a new base spin.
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
	/// Debounce: a click is accepted only if ButtonDisabledTime (0.3 s) has passed since the last
	/// accepted click, and each accepted click restarts the wait.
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

	/// <summary>
	/// Both tournament helpers do nothing outside a tournament.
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
	/// Ends a tournament that cannot continue, stopping auto play first; a running bonus is allowed
	/// to finish before this takes effect.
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
    /// The check is deferred while won lines are still recorded (the index returns to 0 after each
    /// pass), while reels are landing, or during a bonus. Later calls to CheckTournamentsGame catch
    /// the end.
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
