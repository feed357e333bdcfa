/*
 * Runs one slot machine screen. It loads saved or tournament state, switches between a base and a
 * bonus reel set, charges the bet, spins the reels, scores pay lines and scatters, then cycles the
 * win effects until the player takes or risks the win. Control runs from StartSpin through the
 * reel callbacks OnSymbolFinished and OnSymbolStopped into CheckPayLines, then into the
 * Update-driven loop of ShowWonEffect and HideWonEffect, and from there to TakeWin, the risk game,
 * the bonus panel or the next autospin. The m_Symbols grid, m_WinSum, m_Credits and the bonus
 * counters are shared by all these steps. SavePlayerStates writes them out after most changes, and
 * LoadPlayerStates must run before Init reads them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(AudioSource))]
public class CSlotMachineTheMoneysTimeDeluxe : CSlotMachineBase
{
	#region InspectorParams

	/// <summary>
	/// Sets the order in which reels start and the end from which each pay line is read when
	/// scoring.
	/// </summary>
	public ECheckPayLinesType	CheckType;
	public int					DefaultBetIndex;
	public CReelTheMoneysTimeDeluxe[]		BaseReel;
	public CReelTheMoneysTimeDeluxe[]		BonusReel;
	public CPayLine				PayLineBase;
	public CPayLineConfig		PayLinesConfig;
	public CMenuInfo			m_MenuInfo;
	public Image				BaseUIPanelImage;
	public TextMeshProUGUI		LinesText;
	public TextMeshProUGUI		CreditsText;
	public TextMeshProUGUI		BetText;
    public TextMeshProUGUI		BetLineText;
	public TextMeshProUGUI		WinText;
	public Button				InfoButton;
	public Button				AutoButton;
	public Button				StopAutoButton;
	public Button				RiskButton;
	public Button				CloseRiskButton;
	public Button				DecBetLineButton;
	public Button				IncBetLineButton;
	public Button				DecLinesButton;
	public Button				IncLinesButton;
	public Button				TakeButton;
	public Button				SpinButton;
	public Button				StopSpinButton;
	public Sprite				TakeButtonEnabledSprite;
	public Sprite				TakeButtonDisabledSprite;
	public Sprite				RiskButtonEnabledSprite;
	public Sprite				RiskButtonDisabledSprite;
	/// <summary>
	/// Per-line bet table indexed by m_BetLineIndex; GetBetByIndex ignores it during a tournament
	/// and returns m_TournamentBet instead.
	/// </summary>
	public int[]				BetLineConfig;
	public CBonusGameTheMoneysTimeDeluxe		m_BonusGame;
	public CRiskGameTheMoneysTimeDeluxe			m_RiskGame;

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
	public List<AudioClip>		Scatters;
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
	public GameObject			DebugPanel;

	// Common init
	public int					DefaultCredits = 1000;

	// Reels stats
	public float				SpinSpeed = 0.5f;
	public float				SpinTime = 2.0f;
	public float				ScatterSpinSpeed = 0.7f;
	public float				ScatterSpinTime = 1.5f;
	/// <summary>
	/// Start overwrites both bounds from UserManager. Random.Range on ints excludes the upper
	/// bound, so with -5 and 5 the offsets run from -5 to 4.
	/// </summary>
	public int					RandMin = -5;
	public int					RandMax = 5;
	/// <summary>
	/// Percent chance on bonus spins: StartSpin rolls 0..99, and any roll at or above this value
	/// asks the reel for an offset without a scatter.
	/// </summary>
	public int					ChanceGetScatterInBonusGame = 2;
	public float				ReelDelayTime = 0.4f;
	public float				ShowStopSpinButtonTimeOut = 1.6f;

	// Bonus Game
	public int					BonusSpinCount = 10;
	public float				BonusSetingIconTimeout = 0.25f;
	public float				BonusPlayEffectTimeout = 0.3f;

	// Autospin
	public float				AutoSpinTimeout = 0.5f;

	//scene deltas
	public float				ExitTimeout = 1.0f;
	#endregion

	// Layout
	public static Vector2		CellSize = new Vector2( 1.4f, 1.29f );
	/// <summary>
	/// Number of label slots a cell's height is split into; it sets the step between stacked
	/// pay-line labels.
	/// </summary>
	public static int			LabelOnSymbol = 5;

	#region PRIVATE MEMBERS
	/// <summary>
	/// Points at either m_Reels_Base or m_Reels_Bonus, as chosen by SetCurrentReel; spins, stops
	/// and scatter extensions all go through it.
	/// </summary>
	private CReelTheMoneysTimeDeluxe[] m_Reels;
	private CReelTheMoneysTimeDeluxe[] m_Reels_Base;
	private CReelTheMoneysTimeDeluxe[] m_Reels_Bonus;
	private CPayLine[]			m_PayLines;
	/// <summary>
	/// Grid indexed [reel, row]. OnSymbolFinished fills it as symbols land, so entries stay null
	/// until a reel first lands, which is why several loops skip nulls.
	/// </summary>
	private CSymbolTheMoneysTimeDeluxe[,]	m_Symbols;
	/// <summary>
	/// Sum of the symbol counts returned by the reels' StartSpin, decremented once per stopped
	/// symbol; zero or less means no reel is moving.
	/// </summary>
	private int					m_SpinedSymbolsCount;
	/// <summary>
	/// Per-reel count of symbols that have landed in visible rows; reaching SymbolsCount marks the
	/// reel as fully landed.
	/// </summary>
	private int[]				m_SpinedReels;
	/// <summary>
	/// Per-row counters consumed by the label offset getters so that labels sharing a row spread
	/// out instead of overlapping.
	/// </summary>
	private int[]				m_LeftLabelPositionYOffsets;
	private int[]				m_RightLabelPositionYOffsets;

	// WonLine
	private List<CWonLineTheMoneysTimeDeluxe>	m_WonLines;
	/// <summary>
	/// Index of the win line whose effect is on show now; HideWonEffect advances it and wraps it to
	/// zero after each pass.
	/// </summary>
	private int					m_WonLinesIndex;
	/// <summary>
	/// Runs of this many symbols or fewer use the short sound, runs of 3 to 4 the middle sound, and
	/// ExtraWonEffectIconCount (5) or more the long sound and extra effect.
	/// </summary>
	private int					ShortWonEffectIconCount = 2;
	private int					ExtraWonEffectIconCount = 5;
	/// <summary>
	/// Debounce window in seconds shared by all guarded buttons; see IsButtonClickEnabled.
	/// </summary>
	private float				ButtonDisabledTime = 0.3f;
	/// <summary>
	/// True during the first pass over the win lines, which uses each line's own show time; later
	/// passes use WonEffectShowSecondTime for every line.
	/// </summary>
	private bool				m_IsWonEffectShowFirstTime = true;
	private float				WonEffectShowSecondTime = 1.0f;
	private float				WonEffectTime = 2.0f;
	private float				ExtraWonEffectTime = 4.0f;
	private float				ScatterEffectTime = 6.0f;
	private bool				m_IsWonEffectEnabled;
	private float				m_ButtonDisabledTimeout;
	private float				m_WonEffectTime;
	/// <summary>
	/// Show time of the current win line; Update hides the line once m_WonEffectTime passes it.
	/// </summary>
	private float				m_EffectTimeout;
	private bool				m_CanShowStopSpinButton;
	private float				m_ShowStopSpinButtonTime;
	private bool				m_IsAutoSpin;

	/// <summary>
	/// Set when a bonus round finishes; TryShowVideoAds clears it, so each finished bonus yields at
	/// most one video ad.
	/// </summary>
	private bool				m_WasBonusGamePlaing = false;
	private bool				m_IsRiskGameActive;

	// Common values
	private ObscuredInt			m_Credits = (ObscuredInt)0;
	private ObscuredInt			m_BetLineIndex = (ObscuredInt)0;
	private ObscuredInt			m_ActivePayLinesCount = (ObscuredInt)0;
	private ObscuredInt			m_WinSum = (ObscuredInt)0;
	private ObscuredBool		m_IsBonusGameActive = false;
	/// <summary>
	/// Holds the int value of an ESymbolTypeTheMoneysTimeDeluxe; -1 is the default when no saved
	/// value exists.
	/// </summary>
	private ObscuredInt			m_BonusIconType = (ObscuredInt)(-1);
	private ObscuredInt			m_BonusSpinCount = (ObscuredInt)0;
	private int					m_ScatterCount;
	/// <summary>
	/// Lets the scatter extension of the remaining reels happen only once per spin; StopSpin clears
	/// it so a forced stop is not extended.
	/// </summary>
	private bool				m_CanContinueSpin;
	private bool                m_IsWaitingEnabled = false;
	private Coroutine			m_WaitingCoroutine;
	private float				PlayWaitingEffectTime = 2.0f;
	private AudioSource			m_Audio, m_BonusBackAudio;

	// Cheats
	private EEffectType			m_CheatEffectType = EEffectType.ET_Grayscale;
	[HideInInspector] public AudioSource		m_ButtonsAudio;

	// Tournaments
	public ObscuredBool			m_IsTournamentActive = false;
	public CTournamentGame		m_TournamentGame;
	/// <summary>
	/// Flat per-line bet used in place of BetLineConfig during a tournament; LoadPlayerStates
	/// replaces it with the tournament's own bet.
	/// </summary>
	private int					m_TournamentBet = 10;
	#endregion

	#region MonoBehaviour API
	private void Start()
	{
		if( m_AdsSystem != null )
		{
			m_AdsSystem.ShowBanners();
		}

		// A low frame rate is used while loading; Init raises it to 40 and turns vsync back on
		// once setup ends.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 10;

		// Each camera is looked up by object name, so every one of these four objects must exist
		// in the scene or Start throws.
		GameObject.Find( "MainCamera" ).GetComponent< Camera >().aspect = DisplayAspect;
		GameObject.Find( "IconsCamera" ).GetComponent< Camera >().aspect = DisplayAspect;
		GameObject.Find( "LinesCamera" ).GetComponent< Camera >().aspect = DisplayAspect;
		GameObject.Find( "UICamera") .GetComponent< Camera >().aspect = DisplayAspect;

		// Get your selected slot's audio from the Inspector.
		m_Audio = GetComponent<AudioSource>();
		m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
		m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

		RandMin = UserManager.Instance.SlotSpinRandMin;
		RandMax = UserManager.Instance.SlotSpinRandMax;
		ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

		// The key must be set before LoadPlayerStates reads ObscuredPrefs, or the stored values
		// cannot be decoded.
		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;

		LoadPlayerStates();
		Init();
	}

	private void Init()
	{
		// Pay lines come first because SetBaseGameControlsVisible and UpdateBetLineControls loop
		// over m_PayLines; InitReels also picks the reel set for the loaded bonus flag.
		InitPayLines();
		InitReels();
		InitSymbols();
		m_BonusGame.Init( this );
		m_RiskGame.Init( this );
		m_TournamentGame.Init( this );
		m_MenuInfo.Init( this );

		SetBaseGameControlsVisible( !m_IsTournamentActive );

		// Resumes a saved bonus round: with spins left, the panel reloads and a spin starts at
		// once; with none left, the flag is cleared and the base reels are shown.
		if( m_IsBonusGameActive )
		{
			if( m_BonusSpinCount > 0 )
			{
				m_BonusGame.LoadGame();
				// This spin runs before m_WonLines is created further down, which is why
				// HideAllWonEffects checks that list for null.
				StartSpin();
			}
			else
			{
				m_IsBonusGameActive = false;
				SetCurrentReel(false);
			}
		}

		if( m_IsTournamentActive )
		{
			m_TournamentGame.StartGame();
		}			

		// A win left untaken in the previous session is banked at load, e.g. 500 credits with a
		// win of 40 become 540 with the win at 0.
		if( !m_IsBonusGameActive && m_WinSum > 0 )
		{
			m_Credits += m_WinSum;
			AddTournamentsScore( m_WinSum );
			m_WinSum = 0;
		}

		WinText.text = m_WinSum.ToString();
		CreditsText.text = m_Credits.ToString();
		BetText.text = ( GetBet() * m_ActivePayLinesCount ).ToString();
		BetLineText.text = GetBet().ToString();
		UpdateBetLineControls();
		m_WonLines = new List< CWonLineTheMoneysTimeDeluxe >();
		m_IsAutoSpin = false;
		m_ScatterCount = 0;

		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}

	private void Update()
	{
		// The debounce timer grows only up to the window; an accepted click in
		// IsButtonClickEnabled resets it to zero.
		if( m_ButtonDisabledTimeout < ButtonDisabledTime )
		{
			m_ButtonDisabledTimeout += Time.deltaTime;
		}

		// During a manual spin the Stop button appears only after ShowStopSpinButtonTimeOut
		// seconds, and it fires once per spin.
		if( m_CanShowStopSpinButton )
		{
			m_ShowStopSpinButtonTime += Time.deltaTime;

			if( m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut )
			{
				StopSpinButton.gameObject.SetActive( true );
				m_ShowStopSpinButtonTime = 0;
				m_CanShowStopSpinButton = false;
			}
		}

		// Each win line stays up for m_EffectTimeout seconds, then HideWonEffect moves on to the
		// next line or ends the pass.
		if( m_IsWonEffectEnabled )
		{
			m_WonEffectTime += Time.deltaTime;

			if( m_WonEffectTime > m_EffectTimeout )
			{
				HideWonEffect();
			}
		}
	}
	#endregion

	#region MACHINE METHODS
	public void StartSpin()
	{
		m_ScatterCount = 0;
		m_CanContinueSpin = true;
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		// Bonus spins are free and only count down, and tournament spins are charged by the
		// tournament object. Other spins pay bet times lines, e.g. bet 5 on 10 lines costs 50.
		if( m_IsBonusGameActive )
		{
			m_BonusSpinCount --;
			m_BonusGame.SetSpinCountText( m_BonusSpinCount );
		}
		else if( m_IsTournamentActive )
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

		// The delayed Stop button and the Auto button are offered only on manual base-game spins.
		if( ( !m_IsAutoSpin ) && ( !m_IsBonusGameActive ) )
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0;
			AutoButton.gameObject.SetActive( true );
		}

		m_SpinedSymbolsCount = 0;
		int ReelsCount = m_Reels.Length;

		for( int i = 0; i < ReelsCount; i ++ )
		{
			// Reels start in reading order: right-to-left with 5 reels starts index 4 first. The
			// start delay ReelDelayTime * i follows this order, giving 0, 0.4, 0.8 s and so on.
			int ReelIndex = ( CheckType == ECheckPayLinesType.LeftToRight ) ? i : ( ReelsCount - 1 - i );
			int SpinOffset = Random.Range( RandMin, RandMax );

			if( ( m_IsBonusGameActive ) && ( Random.Range( 0, 100 ) >= ChanceGetScatterInBonusGame ) )
			{
				SpinOffset = m_Reels[ ReelIndex ].GetSpinOffsetWithoutScatter( SpinOffset );
			}

			// Each reel returns how many symbols it will stop; the total lets OnSymbolStopped
			// detect the moment the last reel has finished.
			m_SpinedSymbolsCount += m_Reels[ ReelIndex ].StartSpin
			(
				SpinTime,
				SpinSpeed,
				ReelDelayTime * i,
				SpinOffset
			);

			// Indexed by loop position rather than ReelIndex, but since i covers every reel, all
			// counters are still reset.
			m_SpinedReels[ i ] = 0;
		}

		UpdateBetLineControls();
		// State is saved right after the bet is charged, so a restart mid-spin keeps the
		// deduction.
		SavePlayerStates();

		if(!m_IsBonusGameActive)
			m_Audio.PlayOneShot( ReelSpin );
	}

	/// <summary>
	/// Start all reels to immediately stop.
	/// </summary>
	public void StopSpin()
	{
		// Cuts the spin sound before the reels are told to stop; the final scoring still waits for
		// OnSymbolStopped.
		m_Audio.Stop();
		StopSpinButton.gameObject.SetActive( false );
		m_CanShowStopSpinButton = false;
		m_CanContinueSpin = false;

		foreach( CReelTheMoneysTimeDeluxe reel in m_Reels )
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
		return GetBetByIndex( m_BetLineIndex );
	}

	public int GetBetByIndex( int BetIndex )
	{
		// In a tournament every index yields the same flat bet, so bet steps have no effect there.
		return ( !m_IsTournamentActive ) ? BetLineConfig[ BetIndex ] : m_TournamentBet;
	}

	public override bool IsBonusGameActive()
	{
		return m_IsBonusGameActive;
	}

	public void SetBonusIconType( ESymbolTypeTheMoneysTimeDeluxe _BonusType )
	{
		// Stored through an int cast because the field is an ObscuredInt; GetBonusIconType casts
		// it back.
		m_BonusIconType = ( ObscuredInt )( int )_BonusType;
	}

	public ESymbolTypeTheMoneysTimeDeluxe GetBonusIconType()
	{
		return ( ESymbolTypeTheMoneysTimeDeluxe )( int )m_BonusIconType;
	}

	public int GetBonusSpinCount()
	{
		return m_BonusSpinCount;
	}
	#endregion

	#region SLOT MACHINE METHODS
	/// <summary>
	/// Init all reels.
	/// </summary>
	private void InitReels()
	{
		m_Reels_Base = new CReelTheMoneysTimeDeluxe[ ReelsCount ];
		m_Reels_Bonus = new CReelTheMoneysTimeDeluxe[ ReelsCount ];
		m_SpinedReels = new int[ ReelsCount ];
		// Both reel sets are built once and parented under this object; each starts at a random
		// offset so the first screen differs per launch.
		for( int i = 0; i < ReelsCount; i ++ )
		{
			var ReelBase = BaseReel[i];
			ReelBase.Init( this, i );
			ReelBase.GetComponent< Transform >().SetParent( transform );
			ReelBase.MoveOn( Random.Range( RandMin, RandMax ) );

			m_Reels_Base[ i ] = ReelBase;				
		}

		for(int i = 0; i < ReelsCount; ++i)
		{
			var ReelBonus = BonusReel[i];
			ReelBonus.Init( this, i );
			ReelBonus.GetComponent< Transform >().SetParent( transform );
			ReelBonus.MoveOn( Random.Range( RandMin, RandMax ) );

			m_Reels_Bonus[ i ] = ReelBonus;
		}

		SetCurrentReel(m_IsBonusGameActive);
	}

	public void SetCurrentReel(bool IsBonusGameActive)
	{
		// Both reel sets always exist; only their symbols' visibility changes, and m_Reels decides
		// which set the spin logic drives.
		if( !IsBonusGameActive )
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


	private void SetVisibleStatusReel(CReelTheMoneysTimeDeluxe[] ReelList, bool IsVisible)
	{
		foreach( var reel in ReelList)
		{
			foreach (var symb in reel.m_Symbols) {
				symb.gameObject.SetActive (IsVisible);
			}
		}

	}

	/// <summary>
	/// Init all pay lines.
	/// </summary>
	private void InitPayLines()
	{
		// Label offset counters start at zero per row and are only ever incremented by the label
		// offset getters.
		m_LeftLabelPositionYOffsets = new int[ SymbolsCount ];
		m_RightLabelPositionYOffsets = new int[ SymbolsCount ];

		for( int symbolIndex = 0; symbolIndex < SymbolsCount; symbolIndex++)
		{
			m_LeftLabelPositionYOffsets[ symbolIndex ] = 0;
			m_RightLabelPositionYOffsets[ symbolIndex ] = 0;
		}

		int LinesCount = PayLinesConfig.GetLinesCount();
		m_PayLines = new CPayLine[ LinesCount ];
		
		for( int i = 0; i < LinesCount; i ++ )
		{
			// Each line is a clone of the PayLineBase prefab, set up with its index, colour and
			// cells from PayLinesConfig.
			CPayLine PayLine = Instantiate( PayLineBase );
			PayLine.Init( this, i, LinesCount, PayLinesConfig.GetLineColor( i ), PayLinesConfig.GetLineCells( i ), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true );
			PayLine.GetComponent< Transform >().SetParent( transform );
			m_PayLines[ i ] = PayLine;
		}
	}

	private CPayLine CreateScatterLine( List< Vector2 > _Cells )
	{
		// A scatter line is built per scoring pass from the cells where scatters landed, using
		// index 0, count 0 and the scatter colour.
		CPayLine PayLine = Instantiate( PayLineBase );
		PayLine.Init( this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true );
		PayLine.GetComponent< Transform >().SetParent( transform );

		return PayLine;
	}

	private void InitSymbols()
	{
		m_Symbols = new CSymbolTheMoneysTimeDeluxe[ ReelsCount, SymbolsCount ];
	}
		
	public void OnSymbolFinished( int _ReelIndex, int _SymbolIndex, CSymbolTheMoneysTimeDeluxe _Symbol )
	{
		// Symbols reported outside the visible rows are ignored, so only landed visible symbols
		// enter the grid and the counters.
		if( _SymbolIndex >= 0 && _SymbolIndex < SymbolsCount )
		{
			m_Symbols[ _ReelIndex, _SymbolIndex ] = _Symbol;
			m_SpinedReels[ _ReelIndex ] ++;
			
			if( _Symbol.GetSymbolType() == ESymbolTypeTheMoneysTimeDeluxe.ST_SCATTER )
			{
				// Counts scatters across the whole spin, not per reel; StartSpin resets it.
				m_ScatterCount ++;
			}

			int ReelsCount = m_Reels.Length;

			// The rest of this block runs once per reel, when its last visible row lands.
			if( m_SpinedReels[ _ReelIndex ] == SymbolsCount )
			{
				bool HasScatter = false;

				for( int i = 0; i < SymbolsCount; i ++ )
				{
					if( m_Symbols[ _ReelIndex, i ].GetSymbolType() == ESymbolTypeTheMoneysTimeDeluxe.ST_SCATTER )
					{
						HasScatter = true;
						break;
					}
				}
					
				// A scatter sound plays if this reel holds a scatter and the reels still to land
				// could bring the total to three. E.g. with 5 reels, a scatter on index 1 with a
				// count of 1 gives 1+5-1-1 = 4, so Scatters[0] plays; on index 4 it gives 1, so
				// ReelStop plays.
				bool IsScatterSpin = ( HasScatter ) && ( m_ScatterCount + ReelsCount - _ReelIndex - 1 >= 3 );
				AudioClip StopClip = IsScatterSpin ? Scatters[ m_ScatterCount - 1 ] : ReelStop;
				m_Audio.PlayOneShot( StopClip );

				// Once two scatters have landed and reels remain, each later reel spins longer,
				// e.g. 1.5, 2.25, then 3.0 s. The bonus spin sound starts when the scatter clip
				// ends.
				if( ( m_CanContinueSpin ) && ( m_ScatterCount >= 2 ) && ( _ReelIndex < ReelsCount - 1 ) )
				{
					// Call Start Bonus Sound when stop scatter clip
					StartCoroutine( DelayAction( StopClip.length, delegate {
						m_Audio.Stop();
						m_Audio.PlayOneShot( ReelSpinBonus );
					}) );

					float ScatterTime = ScatterSpinTime;

					for( int i = _ReelIndex; i < ReelsCount - 1; i ++ )
					{
						m_Reels[ i + 1 ].СontinueSpin( ScatterTime, ScatterSpinSpeed );
						ScatterTime += ScatterSpinTime / 2;
					}

					m_CanContinueSpin = false;
				}
			}
		}
	}

	public void OnSymbolStopped( int _ReelIndex, int _SymbolIndex, CSymbolTheMoneysTimeDeluxe _Symbol )
	{
		m_SpinedSymbolsCount --;

		// After the last symbol stops, scoring waits for the stop clip's length so the sounds
		// don't overlap.
		if( m_SpinedSymbolsCount <= 0 )
		{
			m_Audio.Stop();

			StartCoroutine( DelayAction( ReelStop.length, delegate {
				CheckPayLines();
				StopSpinButton.gameObject.SetActive( false );
				m_CanShowStopSpinButton = false;
			}) );
		}
	} 

	public void OnHidedBonusPanel( bool _IsBonusGameActive, bool _IsBonusGameFinished )
	{
		bool WasBonusGame = _IsBonusGameActive;
		// The bonus flag is the inverse of the finished flag, so closing the entry panel keeps the
		// bonus active and closing the result panel ends it.
		m_IsBonusGameActive = !_IsBonusGameFinished;
		SavePlayerStates();

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
		m_IsAutoSpin = false;
		
		// Finished bonus: the win waits on Take or Risk. Ongoing bonus: the next spin follows the
		// CheckBonusGameIcon delay. Otherwise the bonus has just been entered, and its first spin
		// starts now.
		if( _IsBonusGameFinished )
		{
			m_WasBonusGamePlaing = true;
			SetBonusIconType( ESymbolTypeTheMoneysTimeDeluxe.ST_INVALID );
			PlayWaitingTakeWon();
		}
		else if( WasBonusGame )
		{
			float EffectTime = CheckBonusGameIcon();

			StartCoroutine( DelayAction( EffectTime, delegate {
				StartSpin();
			}) );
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

	public void OnRiskGameFinished( ERiskResult _Result )
	{
		RiskButton.interactable = true;

		// A lost gamble wipes the win and leaves only the Close button. A win doubles it, e.g. 40
		// to 80, while a dead heat keeps the sum and re-enables Take.
		if( _Result == ERiskResult.RR_Lost )
		{
			TakeButton.interactable = false;
			RiskButton.gameObject.SetActive( false );
			CloseRiskButton.gameObject.SetActive( true );
			m_WinSum = 0;
			WinText.text = m_WinSum.ToString();
			SetTournamentsWin( m_WinSum );
			SavePlayerStates();
			m_Audio.PlayOneShot( RiskLost );
		}
		else
		{
			TakeButton.interactable = true;
			PlayWaitingTakeWon();

			if( _Result != ERiskResult.RR_DeadHeat )
			{
				m_WinSum *= 2;
				WinText.text = m_WinSum.ToString();
				SetTournamentsWin( m_WinSum );
				SavePlayerStates();
				m_Audio.PlayOneShot( RiskWon );
			}
		}
	}

	public void OnRiskGameHided()
	{
		// Once the risk panel closes, bet and lines are cut to fit the credits, and a tournament
		// may end here.
		CheckCredits();
		CheckTournamentsGame();
	}

	public override void ExitToLobby()
	{
		m_ButtonsAudio.PlayOneShot( BackClose );

		// The delay lets the click sound play; ads are shut down before the scene changes.
		StartCoroutine( DelayAction( ExitTimeout, delegate {
			if( m_AdsSystem != null )
			{
				m_AdsSystem.Shutdown();
			}

			SceneManager.LoadScene( "Lobby" );
		}));
	}

	public override void ExitToFreeCredits()
	{
		m_ButtonsAudio.PlayOneShot( BackClose );

		StartCoroutine( DelayAction( ExitTimeout, delegate {
			if( m_AdsSystem != null )
			{
				m_AdsSystem.Shutdown();
			}
				
			UserManager.Instance.SetPreviorsScene("Slot1");
			SceneManager.LoadScene( "FreeCredits" );
		}));
	}

	public override void ExitToTournaments()
	{
		m_ButtonsAudio.PlayOneShot( BackClose );

		StartCoroutine( DelayAction( ExitTimeout, delegate {
			if( m_AdsSystem != null )
			{
				m_AdsSystem.Shutdown();
			}

			SceneManager.LoadScene( "TournamentsMenu" );
		}));
	}

	public void IncActivePayLines()
	{
		// These four steppers leave range checks, debounce and saving to SetActivePayLinesCount
		// and SetBetLineIndex.
		SetActivePayLinesCount( m_ActivePayLinesCount + 1 );
	}

	public void DecActivePayLines()
	{
		SetActivePayLinesCount( m_ActivePayLinesCount - 1 );
	}

	public void IncBetLine()
	{
		SetBetLineIndex( m_BetLineIndex + 1 );
	}

	public void DecBetLine()
	{
		SetBetLineIndex( m_BetLineIndex - 1 );
	}
	#endregion

	#region CHEAT BUTTONS
	public void OnCheatBonusButtonClick()
	{
		// Forces one bonus spin and opens the panel as a new bonus, or as a retrigger if a bonus
		// is already running.
		m_BonusSpinCount = 1;
		m_BonusGame.ShowPanel( m_IsBonusGameActive, false );

		if( m_IsTournamentActive && !m_IsBonusGameActive )
		{
			m_TournamentGame.SetUIVisible( false, true );
		}

		m_IsBonusGameActive = true;
	}

	public void OnCheatSwitchEffectButtonClick()
	{
		DebugPanel.SetActive( !DebugPanel.activeSelf );
	}
	#endregion


	#region UI BUTTONS
	public void OnInfoButtonClick()
	{
		if( !IsButtonClickEnabled() )
		{
			return;
		}

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		m_MenuInfo.ShowInfoMenu();
		TryUpdateMenuInfo();

		m_ButtonsAudio.PlayOneShot( InfoClose );
	}
		
	public void OnAutoButtonClick()
	{
		if( !IsButtonClickEnabled() )
		{
			return;
		}

		// Only sets the mode; the spins come from CheckPayLines and HideWonEffect, which start the
		// next spin while m_IsAutoSpin holds.
		m_IsAutoSpin = true;
		AutoButton.gameObject.SetActive( false );
		StopAutoButton.gameObject.SetActive( true );
		SpinButton.interactable = false;
		StopSpinButton.gameObject.SetActive( false );
		m_CanShowStopSpinButton = false;

		m_ButtonsAudio.PlayOneShot( AutoStart );
	}

	public void OnStopAutoButtonClick()
	{
		if( !IsButtonClickEnabled() )
		{
			return;
		}

		m_IsAutoSpin = false;

		// If a win is on show when autospin stops, the Take, Risk and Spin controls come back so
		// the player can settle it.
		if( m_IsWonEffectEnabled )
		{
			AutoButton.gameObject.SetActive( false );
			TakeButton.gameObject.SetActive( true );
			RiskButton.gameObject.SetActive( true );
			SpinButton.interactable = true;
		}
		else
		{
			AutoButton.gameObject.SetActive( true );
		}

		StopAutoButton.gameObject.SetActive( false );

		m_ButtonsAudio.PlayOneShot( AutoStop );
	}

	public void OnTakeButtonClick()
	{
		if( !IsButtonClickEnabled() )
		{
			return;
		}

		// Taking a win while the risk panel is open closes that panel first, which may also show a
		// pending video ad.
		if( m_IsRiskGameActive )
		{
			OnCloseRiskButtonClick();
		}
		
		StopWaitingEfect();

		TakeButton.gameObject.SetActive( false );
		RiskButton.gameObject.SetActive( false );
		TakeWin();

		TryShowVideoAds();
	}

	public void OnRiskButtonClick()
	{
		m_IsRiskGameActive = true;
		StopWaitingEfect();

		// Win effects are cleared so the risk panel starts from a plain reel display.
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		RiskButton.interactable = false;
		m_RiskGame.ShowPanel();
	}

	public void OnCloseRiskButtonClick()
	{
		m_ButtonsAudio.PlayOneShot( InfoClose );

		m_IsRiskGameActive = false;
		m_RiskGame.HidePanel();

		RiskButton.gameObject.SetActive( false );
		RiskButton.interactable = true;
		CloseRiskButton.gameObject.SetActive( false );
		TakeButton.gameObject.SetActive( false );
		TakeButton.interactable = true;

		TryShowVideoAds();
	}
	#endregion


	#region CREDITS AND BETS METHODS
	private void TakeWin()
	{
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		// The win is added to credits in all cases; sound, display reset, tournament score and
		// saving happen only when there was a positive win.
		m_Credits += m_WinSum;

		if( m_WinSum > 0 && m_Credits > 0 )
		{
			m_Audio.PlayOneShot( TakeWon );

			CreditsText.text = m_Credits.ToString();
			AddTournamentsScore( m_WinSum );
			m_WinSum = 0;
			WinText.text = m_WinSum.ToString();
            SetTournamentsWin(m_WinSum);
            SavePlayerStates();
		}

		CheckCredits();
		CheckTournamentsGame();
	}

	private bool CheckCredits()
	{
		if( m_IsTournamentActive )
		{
			return true;
		}

		bool HasEnoughMoney = false;
		// Affordability counts the untaken win as well. E.g. credits 30, bets [1,2,5], index 2 and
		// 10 lines: 50 > 30, so the index drops to 1 (20 ≤ 30) and all 10 lines stay.
		int WinCredit = m_Credits + m_WinSum;

		// Drops to the highest bet step at or below the current one that fits, and falls back to
		// index 0 even when nothing fits.
		for( int i = m_BetLineIndex; i >= 0; i -- )
		{
			if( GetBetByIndex( i ) * m_ActivePayLinesCount <= WinCredit || i == 0 )
			{
				m_BetLineIndex = i;
				break;
			}
		}

		// Then drops lines until bet times lines fits, e.g. bet 1 with 5 credits leaves 5 lines.
		// If even one line does not fit, the game is over.
		for( int i = m_ActivePayLinesCount; i >= 1; i -- )
		{
			if( GetBet() * i <= WinCredit )
			{
				m_ActivePayLinesCount = i;
				HasEnoughMoney = true;
				break;
			}
		}

		UpdateBetLineControls();

		if( !HasEnoughMoney )
		{
			GameOver();
			return false;
		}

		return true;
	}

	public void GameOver()
	{
		InfoButton.interactable = false;
		AutoButton.gameObject.SetActive( false );
		AutoButton.interactable = false;
		StopAutoButton.gameObject.SetActive( false );
		RiskButton.interactable = false;
		DecBetLineButton.interactable = false;
		IncBetLineButton.interactable = false;
		DecLinesButton.interactable = false;
		IncLinesButton.interactable = false;
		TakeButton.interactable = false;
		SpinButton.interactable = false;
		StopSpinButton.interactable = false;
		m_ButtonsAudio.PlayOneShot( InfoClose );

		// Outside a tournament the ordinary game-over menu shows; inside one, the tournament ends
		// and its final score is shown.
		if( !m_IsTournamentActive )
		{
			m_MenuInfo.ShowGameOverMenu();
		}
		else
		{
			m_TournamentGame.GameOver();
			m_MenuInfo.ShowTournamentOverMenu( m_TournamentGame.GetScore() );
		}
	}

	private void SetActivePayLinesCount( int _Count )
	{
		if( !IsButtonClickEnabled() )
		{
			return;
		}

		if( _Count < 1 || _Count > m_PayLines.Length )
		{
			return;
		}

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		// Lines active before the change are hidden first, so shrinking the count does not leave
		// old lines drawn.
		for( int i = 0; i < m_ActivePayLinesCount; i ++ )
		{
			m_PayLines[ i ].HideLine();
		}

		m_ActivePayLinesCount = _Count;

		for( int i = 0; i < m_ActivePayLinesCount; i ++ )
		{
			// The argument tells each line whether the info menu is open.
			m_PayLines[ i ].ShowLine( m_MenuInfo.isActiveAndEnabled );
		}
			
		UpdateBetLineControls();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot( Lines );

		SavePlayerStates();
	}

	private void SetBetLineIndex( int _Index )
	{
		if( !IsButtonClickEnabled() )
		{
			return;
		}

		if( _Index < 0 || _Index >= BetLineConfig.Length )
		{
			return;
		}

		m_BetLineIndex = _Index;
		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

		UpdateBetLineControls();
		TryUpdateMenuInfo();
		m_ButtonsAudio.PlayOneShot( Bet );

		SavePlayerStates();
	}

	private void UpdateBetLineControls()
	{
		BetText.text = ( GetBet() * m_ActivePayLinesCount ).ToString();
		LinesText.text = m_ActivePayLinesCount.ToString();
		BetLineText.text = GetBet().ToString();

		// An increase is allowed only if the next step is affordable from credits alone, e.g. bet
		// 2 on 9 lines needs 20 credits to go to 10 lines.
		bool HasEnoughMoneyByLines = m_ActivePayLinesCount < m_PayLines.Length && GetBet() * ( m_ActivePayLinesCount + 1 ) <= m_Credits;
		bool HasEnoughMoneyByBetLines = m_BetLineIndex < BetLineConfig.Length - 1 && GetBetByIndex( m_BetLineIndex + 1 ) * m_ActivePayLinesCount <= m_Credits;
		// All bet changes are locked while autospinning, in a bonus, showing wins, risking,
		// spinning, or holding an untaken win.
		bool CanBetChange = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

		IncLinesButton.interactable = CanBetChange && HasEnoughMoneyByLines;
		IncBetLineButton.interactable = CanBetChange && HasEnoughMoneyByBetLines;
		DecLinesButton.interactable = CanBetChange && m_ActivePayLinesCount > 1;
		DecBetLineButton.interactable = CanBetChange && m_BetLineIndex > 0;

		for( int i = m_ActivePayLinesCount; i < m_PayLines.Length; i ++ )
		{
			m_PayLines[ i ].HideLine();
		}
	}

	private void SetBaseGameControlsVisible( bool _IsVisible )
	{
		BaseUIPanelImage.gameObject.SetActive( _IsVisible );
		LinesText.gameObject.SetActive( _IsVisible );
		BetText.gameObject.SetActive( _IsVisible );
		BetLineText.gameObject.SetActive( _IsVisible );
		CreditsText.gameObject.SetActive( _IsVisible );
		WinText.gameObject.SetActive( _IsVisible );
		DecBetLineButton.gameObject.SetActive( _IsVisible );
		IncBetLineButton.gameObject.SetActive( _IsVisible );
		DecLinesButton.gameObject.SetActive( _IsVisible );
		IncLinesButton.gameObject.SetActive( _IsVisible );

		// Tournament mode hides the base UI, including every pay line.
		if( !_IsVisible )
		{
			for( int i = 0; i < m_PayLines.Length; i ++ )
			{
				m_PayLines[ i ].HideLine();
			}
		}
	}

	private void TryUpdateMenuInfo()
	{
		// The pay table is refreshed only while the info menu is showing.
		if( !m_MenuInfo.isActiveAndEnabled )
		{
			return;
		}

		m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls( GetBet(), m_ActivePayLinesCount );
	}
	#endregion

	#region LINE METHODS
	/// <summary>
	/// The x and y shifts use integer division. With 5 reels the shift is 2, so column 0 maps to
	/// -2.8 and column 4 to 2.8 at a cell width of 1.4.
	/// </summary>
	public override Vector2 CoordToPos( Vector2 _Coord ) 
	{
		// Buttom left corner of reels have coordinates ( - ReelsCount / 2, - SymbolsCount / 2 )
		Vector2 Pos = new Vector2
		(
			( _Coord.x - ReelsCount / 2 ) * CellSize.x,
			( _Coord.y - SymbolsCount / 2 ) * CellSize.y
		);
		return Pos;
	}

	public override float GetLeftLabelPositionYOffset( int _SymbolIndex )
	{
		// Each call hands out the next slot for the row. Counters 0,1,2,3,4 become 0,-2,2,-4,4 and
		// then 0,-1,1,-2,2 times UniOffset (1.29/5), so labels alternate below and above the
		// centre.
		float UniOffset = CellSize.y / LabelOnSymbol;
		int IntOffset = m_LeftLabelPositionYOffsets[ _SymbolIndex ];
		m_LeftLabelPositionYOffsets[ _SymbolIndex ] = IntOffset + 1;

		if( IntOffset % 2 != 0 )
		{
			IntOffset = - IntOffset - 1;
		}

		return (( float )IntOffset / 2) * UniOffset;
	}

	public override float GetRightLabelPositionYOffset( int _SymbolIndex )
	{
		// Same alternating sequence as the left side, kept with its own per-row counters.
		float UniOffset = CellSize.y / LabelOnSymbol;
		int IntOffset = m_RightLabelPositionYOffsets[ _SymbolIndex ];
		m_RightLabelPositionYOffsets[ _SymbolIndex ] = IntOffset + 1;

		if( IntOffset % 2 != 0 )
		{
			IntOffset = IntOffset * -1 - 1;
		}

		return (( float )IntOffset / 2) * UniOffset;
	}
	#endregion

	#region WIN EFFECT METHODS
	private void CheckPayLines()
	{
		// Every payout, line or scatter, is tripled during bonus spins.
		int Mult = IsBonusGameActive() ? 3 : 1;
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();
		for( int i = 0; i < m_ActivePayLinesCount; i ++ )
		{
			List< int > WonSymbolIndexList = new List< int >();
			List< CSymbolTheMoneysTimeDeluxe > WonSymbolList = new List< CSymbolTheMoneysTimeDeluxe >();
			
			List< int > WonSymbolIndexListWild = new List< int >();
			List< CSymbolTheMoneysTimeDeluxe > WonSymbolListWild = new List< CSymbolTheMoneysTimeDeluxe >();

			Vector2[] LineCells = PayLinesConfig.GetLineCells( i );
			// j is the first cell read: the left end for LeftToRight and the right end otherwise.
			int j = ( CheckType == ECheckPayLinesType.LeftToRight ) ? 0 : LineCells.Length - 1;
			bool WildEnable = false;

			CSymbolTheMoneysTimeDeluxe SymbolEnd = m_Symbols[ ( int )( LineCells[ j ].x ), ( int )( LineCells[ j ].y ) ];
			ESymbolTypeTheMoneysTimeDeluxe CurrentSymbolType = SymbolEnd.GetSymbolType();			
			// A leading wild leaves the line type unset (ST_INVALID), so the first non-wild symbol
			// after it decides what the line pays for.
			ESymbolTypeTheMoneysTimeDeluxe LastSymbolType = ( CurrentSymbolType != ESymbolTypeTheMoneysTimeDeluxe.ST_WILD ) ? CurrentSymbolType : ESymbolTypeTheMoneysTimeDeluxe.ST_INVALID;

			//  Base Symbol.
			WonSymbolIndexList.Add( j );
			WonSymbolList.Add( SymbolEnd );

			if( CurrentSymbolType == ESymbolTypeTheMoneysTimeDeluxe.ST_WILD )
			{
				WonSymbolIndexListWild.Add( j );
				WonSymbolListWild.Add( SymbolEnd );
				WildEnable = true;
			}

			for( int k = 1; k < LineCells.Length; k ++ )
			{
				int CurrentIndex = ( CheckType == ECheckPayLinesType.LeftToRight ) ? k : ( j - k );
				CSymbolTheMoneysTimeDeluxe Symbol = m_Symbols[ ( int )( LineCells[ CurrentIndex ].x ), ( int )( LineCells[ CurrentIndex ].y ) ];

				ESymbolTypeTheMoneysTimeDeluxe SymbolType = Symbol.GetSymbolType();
				// A scatter ends the run, whether it is the next symbol or the line's leading
				// type.
				if( SymbolType == ESymbolTypeTheMoneysTimeDeluxe.ST_SCATTER || LastSymbolType == ESymbolTypeTheMoneysTimeDeluxe.ST_SCATTER )
				{
					break;
				}
				
				// A non-wild symbol that differs from the established type ends the run; wilds
				// always extend it.
				if( LastSymbolType != ESymbolTypeTheMoneysTimeDeluxe.ST_INVALID && LastSymbolType != SymbolType && SymbolType != ESymbolTypeTheMoneysTimeDeluxe.ST_WILD )
				{
					break;
				}

				if( SymbolType != ESymbolTypeTheMoneysTimeDeluxe.ST_WILD )
				{
					LastSymbolType = SymbolType;
					SymbolEnd = Symbol;
				}
				else
				{
					WildEnable = true;
				}
					
				WonSymbolIndexList.Add( CurrentIndex );
				WonSymbolList.Add( Symbol );

				// The wild-only run grows only while every symbol read so far is wild, since its
				// count then equals k. E.g. W W A A gives a wild run of 2 and a full run of 4.
				if( SymbolType == ESymbolTypeTheMoneysTimeDeluxe.ST_WILD && WonSymbolIndexListWild.Count == k )
				{
					WonSymbolIndexListWild.Add( CurrentIndex );
					WonSymbolListWild.Add( Symbol );
				}

			}

			int FinalCount = WonSymbolIndexList.Count;
			int MinSize = SymbolEnd.GetMinSize();

			int ResultCount = WonSymbolIndexListWild.Count;
			int BasePlayersCount = GetReelsCount();
			
			if (ResultCount > 0)
				BasePlayersCount = WonSymbolListWild[0].GetMinSize(); 

			// A line is skipped only if the full run is below its paying symbol's minimum and the
			// wild run is below the wild's minimum. With no wild, the second test compares 0 to
			// the reel count, so the first decides.
			if( FinalCount < MinSize && ResultCount < BasePlayersCount )
			{
				continue;
			}

			// Multiply from wild card and bonustype;
			int BoostCoef = WildEnable ? 2 : 1;
			int WonSum = SymbolEnd.GetCost( FinalCount ) * GetBet() * BoostCoef * Mult;

			int WonSumWild = 0;

			if (ResultCount > 0) {
				// An all-wild prefix pays at the wild's own cost for its length, without the wild
				// doubling.
				WonSumWild = WonSymbolListWild [0].GetCost (ResultCount) * GetBet () * Mult;
			}
							
			// The higher of the two payouts is kept; on a tie the wild-only payout wins.
			if( WonSum > WonSumWild )
			{
				float EffectTime = WonEffectTime;
				EWonType WonType = EWonType.WT_BASE;
				// An all-wild line has no paying type, so it uses the wild's sounds. The sound
				// lists are indexed by symbol type value and need an entry for each type that can
				// win.
				if( LastSymbolType == ESymbolTypeTheMoneysTimeDeluxe.ST_INVALID ) LastSymbolType = ESymbolTypeTheMoneysTimeDeluxe.ST_WILD;
				AudioClip SoundClip = IconsWonShort[ ( int )( LastSymbolType ) ];

				if( FinalCount > ShortWonEffectIconCount && FinalCount < ExtraWonEffectIconCount )
				{
					EffectTime = WonEffectTime;
					WonType = EWonType.WT_BASE;
					SoundClip = IconsWonMiddle[ ( int )( LastSymbolType ) ];
				}
				else if( FinalCount >= ExtraWonEffectIconCount )
				{
					EffectTime = ExtraWonEffectTime;
					WonType = EWonType.WT_EXTRA;
					SoundClip = IconsWonLong[ ( int )( LastSymbolType ) ];
				}

				// Greys out the grid only for the first win found in this pass.
				SetGreyscaleIconMode();
				foreach( CSymbolTheMoneysTimeDeluxe Symbol in WonSymbolList )
				{
					Symbol.ShowWonEffect( WonType );
				}

				m_WonLines.Add( new CWonLineTheMoneysTimeDeluxe( WonSum, m_PayLines[ i ], WonSymbolIndexList, WonSymbolList, EffectTime, WonType, m_Audio, SoundClip ) );
				m_WinSum += WonSum;
			}
			else
			{
				SetGreyscaleIconMode();
				AudioClip SoundClip = IconsWonShort[ ( int )ESymbolTypeTheMoneysTimeDeluxe.ST_WILD ];
				if( ResultCount > ShortWonEffectIconCount && ResultCount < ExtraWonEffectIconCount )
				{
					SoundClip = IconsWonMiddle[ ( int )ESymbolTypeTheMoneysTimeDeluxe.ST_WILD ];
				}
				else if( ResultCount >= ExtraWonEffectIconCount )
				{
					SoundClip = IconsWonLong[ ( int )ESymbolTypeTheMoneysTimeDeluxe.ST_WILD ];
				}
				foreach( CSymbolTheMoneysTimeDeluxe Symbol in WonSymbolList )
				{
					Symbol.ShowWonEffect( EWonType.WT_BASE );
				}

				// Only the wild prefix is stored for the effect cycle, though every symbol in the
				// run was highlighted above.
				m_WonLines.Add( new CWonLineTheMoneysTimeDeluxe( WonSumWild, m_PayLines[ i ], WonSymbolIndexListWild, WonSymbolListWild, WonEffectTime, EWonType.WT_BASE, m_Audio, SoundClip  ) );
				m_WinSum += WonSumWild;
			}
		}

		// Bonus Line.
		List< Vector2 > WonCells = new List< Vector2 >();
		List< int > WonSymbolIndexList2 = new List< int >();
		List< CSymbolTheMoneysTimeDeluxe > WonSymbolList2 = new List< CSymbolTheMoneysTimeDeluxe >();
		// Counts scatters anywhere on the grid; the running count also gives each scatter its
		// index in the scatter line.
		int SpinedSymbolsCount = 0;

		for( int i = 0; i < ReelsCount; i ++ )
		{
			for( int j = 0; j < SymbolsCount; j ++ )
			{
				CSymbolTheMoneysTimeDeluxe Symbol = m_Symbols[ i, j ];

				if( Symbol.GetSymbolType() != ESymbolTypeTheMoneysTimeDeluxe.ST_SCATTER )
				{
					continue;
				}

				WonCells.Add( new Vector2( i, j ) );
				WonSymbolList2.Add( Symbol );
				WonSymbolIndexList2.Add( SpinedSymbolsCount++ );
			}
		}

		// Multiply from bonustype.
		if( WonSymbolList2.Count > 0 && WonSymbolList2[ 0 ].GetMinSize() <= SpinedSymbolsCount )
		{
			SetGreyscaleIconMode();
			CPayLine PayScatter = CreateScatterLine( WonCells );
			int WonSum = WonSymbolList2[ 0 ].GetCost( SpinedSymbolsCount ) * GetBet() * m_ActivePayLinesCount * Mult;
			AudioClip SoundClip = ( SpinedSymbolsCount >= 3 ) ? IconsWonScatterLong : IconsWonScatter;

			// Three or more scatters form a WT_SCATTER line and lock Take and Risk. This line is
			// added last, and HideWonEffect checks it at the end of the pass to start or extend
			// the bonus.
			if( SpinedSymbolsCount >= 3 )
			{
				m_WonLines.Add( new CWonLineTheMoneysTimeDeluxe( WonSum, PayScatter, WonSymbolIndexList2, WonSymbolList2, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, SoundClip ));
				TakeButton.interactable = false;
				RiskButton.interactable = false;
			}
			else
			{
				m_WonLines.Add( new CWonLineTheMoneysTimeDeluxe( WonSum, PayScatter, WonSymbolIndexList2, WonSymbolList2, ScatterEffectTime, EWonType.WT_BASE, m_Audio, SoundClip ) );

				foreach( CSymbolTheMoneysTimeDeluxe Symbol in WonSymbolList2 )
				{
					Symbol.ShowWonEffect( EWonType.WT_BASE );
				}
			}

			m_WinSum += WonSum;
		}

		WinText.text = m_WinSum.ToString();
		SetTournamentsWin( m_WinSum );
 		SavePlayerStates();

		// If the player cannot afford even a single line, CheckCredits has already shown game
		// over, so nothing more happens.
		if( ( !m_IsTournamentActive ) && ( !CheckCredits() ) )
		{
			return;
		}

		if( m_IsBonusGameActive )
		{
			m_BonusGame.SetWinText( m_WinSum );
		}

		// With no win and a tournament that cannot go on, CheckTournamentsGame has ended the game.
		if( ( m_WonLines.Count == 0 ) && ( !CheckTournamentsGame() ) )
		{
			return;
		}

		if( !m_IsAutoSpin )
		{
			SpinButton.interactable = true;

			AutoButton.gameObject.SetActive( false );
		}

		if( m_WonLines.Count > 0 )
		{
			if( !m_IsAutoSpin )
			{
				TakeButton.gameObject.SetActive( true );
				RiskButton.gameObject.SetActive( true );
			}

			m_IsWonEffectShowFirstTime = true;
			ShowAllWonEffects();
		}
		else if( m_IsBonusGameActive )
		{
			float EffectTime = CheckBonusGameIcon();

			StartCoroutine( DelayAction( EffectTime, delegate {
				OnBonusEffectFinished();
			}) );
		}
		else if( m_IsAutoSpin )
		{
			TakeWin();

			StartCoroutine( DelayAction( AutoSpinTimeout, delegate {
				StartSpin();
			}) );
		}
	}

	private void SetGreyscaleIconMode()
	{
		if( m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0 )
		{
			return;
		}

		foreach( CSymbolTheMoneysTimeDeluxe Symbol in m_Symbols )
		{
			if( Symbol != null )
			{
				Symbol.SetGrayScaleMode();
			}
		}
	}

	private void ShowAllWonEffects()
	{
		m_IsWonEffectEnabled = true;
		m_WonEffectTime = 0;
		m_WonLinesIndex = 0;

		if( m_IsBonusGameActive )
		{
			// The bonus background music pauses while wins show, and HideWonEffect resumes it
			// after the pass.
			m_BonusBackAudio.Pause();
		}

		ShowWonEffect();
	}

	private void HideAllWonEffects()
	{
		if( m_Audio.isPlaying )
		{
			m_Audio.Stop();
		}

		foreach( CPayLine Line in m_PayLines )
		{
			Line.HideOutLines();
			Line.SetLabelBaseColor();
		}
			
		foreach( CSymbolTheMoneysTimeDeluxe Symbol in m_Symbols )
		{
			if( Symbol != null )
			{
				Symbol.SetBaseColor();
				Symbol.HideWonEffect();
			}
		}

		if( m_WonLines != null )
		{
			foreach( CWonLineTheMoneysTimeDeluxe WonLine in m_WonLines )
			{
				WonLine.HideWonEffect( false );
			}
		}
	}

	private void ShowWonEffect()
	{
		SetDarkColor();

		CWonLineTheMoneysTimeDeluxe CurrentWonLine = m_WonLines[ m_WonLinesIndex ];
		// The first pass uses each line's own show time; repeat passes show each line for
		// WonEffectShowSecondTime seconds.
		m_EffectTimeout = m_IsWonEffectShowFirstTime ? CurrentWonLine.GetShowTime() : WonEffectShowSecondTime;
		// For a scatter line, other symbols' effects are cleared so only the scatter effect
		// remains.
		if( CurrentWonLine.IsScatter() )
		{
			foreach( CSymbolTheMoneysTimeDeluxe Symbol in m_Symbols )
			{
				Symbol.HideWonEffect();
			}
		}

		CurrentWonLine.ShowWonEffect( m_IsWonEffectShowFirstTime );
	}

	private void HideWonEffect()
	{
		m_WonEffectTime = 0;
		// At the end of a pass this flag comes from the last line shown, which is the scatter line
		// when one was scored.
		bool IsScatter = m_WonLines[ m_WonLinesIndex ].IsScatter();
		m_WonLines[ m_WonLinesIndex ].HideWonEffect( false );
		m_WonLinesIndex ++;

		if( m_WonLinesIndex < m_WonLines.Count )
		{
			ShowWonEffect();
		}
		else
		{
			m_IsWonEffectEnabled = false;
			// The Take/Risk attention effect starts only after the first full pass, not on every
			// repeat.
			bool IsWinTakeButtonEnabled = m_IsWonEffectShowFirstTime;
			m_IsWonEffectShowFirstTime = false;
			m_WonLinesIndex = 0;

			foreach( CPayLine Line in m_PayLines )
			{
				Line.HideOutLines();
				Line.SetLabelBaseColor();
			}

			if( m_IsBonusGameActive )
			{
				m_BonusBackAudio.Play();
			}

			if( IsScatter )
			{
				SetDarkColor();

				if( !m_IsBonusGameActive )
				{
					// A new bonus gets BonusSpinCount spins, and a retrigger adds to the spins
					// left, e.g. 3 + 10 = 13.
					m_BonusSpinCount = BonusSpinCount;
				}
				else
				{
					m_BonusSpinCount += BonusSpinCount;
				}
					
				m_BonusGame.ShowPanel( m_IsBonusGameActive, false );

				if( m_IsTournamentActive && !m_IsBonusGameActive )
				{
					m_TournamentGame.SetUIVisible( false, true );
				}
				// The flag is set after ShowPanel so the panel learns whether this is a new bonus
				// or a retrigger.
				m_IsBonusGameActive = true;
				SavePlayerStates();
			}
			else if( m_IsBonusGameActive )
			{
				float EffectTime = CheckBonusGameIcon();

				StartCoroutine( DelayAction( EffectTime, delegate {
					OnBonusEffectFinished();
				}) );
			}
			else if( m_IsAutoSpin )
			{
				TakeWin();

				if( !CheckTournamentsGame() )
				{
					return;
				}

				StartCoroutine( DelayAction( AutoSpinTimeout, delegate {
					StartSpin();
				}) );
			}
			else
			{
				// In manual base play the win lines keep cycling until the player takes or risks
				// the win.
				ShowAllWonEffects();
				if( IsWinTakeButtonEnabled )
				{
					PlayWaitingTakeWon();
				}
			}
		}
	}

	private void SetDarkColor()
	{
		if( m_CheatEffectType == EEffectType.ET_Grayscale )
		{
			foreach( CSymbolTheMoneysTimeDeluxe Symbol in m_Symbols )
			{
				Symbol.SetDarkColor();
			}
		}

		foreach( CPayLine Line in m_PayLines )
		{
			Line.SetLabelDarkColor();
		}
	}
		
	private void FinishBonusGame()
	{
		// Shows the result panel; closing it calls OnHidedBonusPanel with finished set to true.
		m_BonusGame.ShowPanel( m_IsBonusGameActive, true );
		m_BonusSpinCount = 0;
		TakeButton.gameObject.SetActive( true );
		RiskButton.gameObject.SetActive( true );
		AutoButton.gameObject.SetActive( false );
		StopAutoButton.gameObject.SetActive( false );
	}
	#endregion

	#region COROUTINE SHITS
	private IEnumerator DelayAction( float _DeltaTime, System.Action _Callback )
	{
		// Uses scaled time, and the callback runs on a later frame even for a zero delay.
		yield return new WaitForSeconds( _DeltaTime );

		_Callback();
	}

	private float CheckBonusGameIcon()
	{
		// Saves the state and returns a zero delay, so callers move on to the next bonus step
		// right away.
		SavePlayerStates();
		return 0.0f;
	}

	private void OnBonusEffectFinished()
	{
		if( m_BonusSpinCount <= 0 )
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

		// Stops the previous loop so that only one waiting loop reschedules itself at a time.
		if( m_WaitingCoroutine != null )
		{
			StopCoroutine( m_WaitingCoroutine );
		}
		PlayWaitingEffect();
	}

	private void PlayWaitingEffect()
	{
		if( !m_IsWaitingEnabled )
		{
			return;
		}

		// Over 2 s the buttons flip at 0, 0.5, 1.0 and 1.5 s: even steps light Take and dim Risk,
		// odd steps the reverse. The loop then reruns until m_IsWaitingEnabled is cleared.
		float SpriteTime = 0;
		int StepCount = 4;

		for( int i = 0; i < StepCount; i ++ )
		{
			SpriteTime = PlayWaitingEffectTime / StepCount * i;

			bool IsTakeEnabled = i % 2 == 0;
			StartCoroutine( DelayAction( SpriteTime, delegate {
				SetTakeRiskButtonSprite( IsTakeEnabled, !IsTakeEnabled );
			}) );
		}

		m_Audio.PlayOneShot( WaitingTakeWon );

		m_WaitingCoroutine = StartCoroutine( DelayAction( PlayWaitingEffectTime, delegate {
			PlayWaitingEffect();
		}) );
	}

	private void StopWaitingEfect()
	{
		// Sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite ignores
		// calls once waiting is off. Steps still pending then do nothing.
		SetTakeRiskButtonSprite( true, true );
		m_IsWaitingEnabled = false;
	}

	private void SetTakeRiskButtonSprite( bool _IsTakeEnabled, bool _IsRiskEnabled )
	{
		if( !m_IsWaitingEnabled )
		{
			return;
		}

		TakeButton.image.sprite = _IsTakeEnabled ? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
		RiskButton.image.sprite = _IsRiskEnabled ? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
	}
	#endregion

	#region PLAYER METHODS
	public override void SavePlayerStates()
	{
		// Outside tournaments the bonus state goes to ObscuredPrefs and the bet, lines, win and
		// credits go to UserManager; inside one, the tournament object stores them.
		if( !m_IsTournamentActive )
		{
			ObscuredPrefs.SetBool( "IsBonusGameActive", m_IsBonusGameActive );
			ObscuredPrefs.SetInt( "BonusIconType", m_BonusIconType );
			ObscuredPrefs.SetInt( "BonusSpinCount", m_BonusSpinCount );
			ObscuredPrefs.Save();
			UserManager.Instance.SetLinesCount( m_ActivePayLinesCount );
			UserManager.Instance.SetBetIndex( m_BetLineIndex );
			UserManager.Instance.SetWinSum( m_WinSum );
			UserManager.Instance.SaveUserStates( m_Credits );
		}
		else
		{
			m_TournamentGame.SavePlayerStates( m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount );
		}
	}

	private void LoadPlayerStates()
	{
		// The saved tournament flag picks the source for everything else; the line count always
		// comes from UserManager.MaxLines.
		m_IsTournamentActive = ObscuredPrefs.GetBool( "IsTournamentActive" );

		if( !m_IsTournamentActive )
		{
			m_Credits = ObscuredPrefs.HasKey( "Credits" ) ? ObscuredPrefs.GetInt( "Credits" ) : DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = ObscuredPrefs.HasKey( "BetIndex" ) ? ObscuredPrefs.GetInt( "BetIndex" ) : DefaultBetIndex;
			m_WinSum = ObscuredPrefs.HasKey( "WinSum" ) ? ObscuredPrefs.GetInt( "WinSum" ) : 0;
			m_IsBonusGameActive = ObscuredPrefs.HasKey( "IsBonusGameActive" ) ? ObscuredPrefs.GetBool( "IsBonusGameActive" ) : false;
			m_BonusIconType = ObscuredPrefs.HasKey( "BonusIconType" ) ? ObscuredPrefs.GetInt( "BonusIconType" ) : -1;
			m_BonusSpinCount = ObscuredPrefs.HasKey( "BonusSpinCount" ) ? ObscuredPrefs.GetInt( "BonusSpinCount" ) : 0;
		}
		else
		{
			// Tournaments start from default credits at bet index 0 and restore the win, bonus and
			// tournament progress from the current tournament record.
			CCurrentTournamentData CurTournData = UserManager.Instance.GetCurrentTournament();
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;
			m_TournamentBet = CurTournData.m_Bet;
			m_WinSum = CurTournData.m_WinSum;
			m_IsBonusGameActive = CurTournData.m_IsBonusGameActive;
			m_BonusIconType = CurTournData.m_BonusIconType;
			m_BonusSpinCount = CurTournData.m_BonusSpinCount;
			m_TournamentGame.LoadPlayerStates( CurTournData.m_ID, CurTournData.m_Score, CurTournData.m_SpinCount, CurTournData.m_TimeLeft);
		}
	}

	private void TryShowVideoAds()
	{
		if( !m_WasBonusGamePlaing )
		{
			return;
		}

		m_WasBonusGamePlaing = false;
		if( m_AdsSystem != null )
		{
			m_AdsSystem.ShowVideo();
		}
	}
	#endregion

	#region HELPER METHODS
	/// <summary>
	/// Determines whether this instance is button click enabled.
	/// </summary>
	/// <returns><c>true</c> if this instance is button click enabled; otherwise, <c>false</c>.</returns>
	private bool IsButtonClickEnabled()
	{
		if( m_ButtonDisabledTimeout < ButtonDisabledTime )
		{
			return false;
		}

		// An accepted click resets the timer, so any guarded button pressed within
		// ButtonDisabledTime afterwards is rejected.
		m_ButtonDisabledTimeout = 0;

		return true;
	} 
	#endregion

	#region TOURNAMENTS
	private void SetTournamentsWin( int _Win )
	{
		if( !m_IsTournamentActive )
		{
			return;
		}

		m_TournamentGame.SetWin( _Win );
	}

	private void AddTournamentsScore( int _Score )
	{
		if( !m_IsTournamentActive )
		{
			return;
		}

		m_TournamentGame.AddScore( _Score );
	}

	private bool CheckTournamentsGame()
	{
		// A running bonus keeps a tournament alive even when the tournament reports it cannot
		// continue.
		if( m_IsTournamentActive && !m_IsBonusGameActive && !m_TournamentGame.CanContinueGame() )
		{
			m_IsAutoSpin = false;
			GameOver();
			return false;
		}

		return true;
	}

	public override void OnTournamentTimeFinushed()
	{
		// Game over is deferred while reels move, a bonus runs, or win lines are stored; stored
		// lines always count, because the index wraps to zero after each pass.
		if( ( m_WonLinesIndex < m_WonLines.Count ) || ( m_SpinedSymbolsCount > 0 ) || m_IsBonusGameActive )
		{
			return;
		}

		CheckTournamentsGame();
	}
	#endregion
}
