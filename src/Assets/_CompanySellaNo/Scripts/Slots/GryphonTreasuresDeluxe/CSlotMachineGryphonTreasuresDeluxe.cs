/*
 * Runs one reel slot machine scene: it loads saved or tournament state, builds the pay lines and
 * the base and bonus reel sets, and drives each spin from deducting the bet to showing the wins.
 * Reels report back through OnSymbolFinished, which fills the symbol grid and can lengthen later
 * reels when scatters appear, and through OnSymbolStopped, which counts moving symbols down and
 * then starts CheckPayLines. Won lines are then played one after another by Update and
 * HideWonEffect, which leads on to bonus spins, auto spin or the take/risk choice. Credits, bet,
 * lines, win and bonus state live in obscured fields and are saved after nearly every change,
 * either to prefs or to the tournament game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The AudioSource this attribute requires is the one Start reads into m_Audio, which plays spin,
/// stop, win and waiting sounds.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineGryphonTreasuresDeluxe : CSlotMachineBase
{

	/// <summary>
	/// Width and height of one reel cell in world units, used by CoordToPos and by the label
	/// offsets.
	/// </summary>
	public static Vector2 CellSize = new Vector2(1.4f, 1.29f);

	/// <summary>
	/// Divides the cell height into label steps: 1.29 / 5 gives 0.258 units between stacked pay
	/// line labels.
	/// </summary>
	public static int LabelOnSymbol = 5; 


	/// <summary>
	/// Chooses whether reels start and lines are read from the first reel or from the last reel.
	/// </summary>
	public ECheckPayLinesType CheckType;

	public int DefaultBetIndex;


	[Header("[Reels]")]
	public CReelGryphonTreasuresDeluxe[] BaseReel;
	public CReelGryphonTreasuresDeluxe[] BonusReel;

	[Header("[Lines]")]
	public CPayLine PayLineBase;
	public CPayLineConfig PayLinesConfig;


	[Header("[Texts]")]
	public CMenuInfo m_MenuInfo;

	public Image BaseUIPanelImage;
	public TextMeshProUGUI LinesText;
	public TextMeshProUGUI CreditsText;
	public TextMeshProUGUI BetText;
	public TextMeshProUGUI BetLineText;
	public TextMeshProUGUI WinText;
	public int DefaultCredits = 1000;

	[Header("[Buttons]")]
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
	/// Bet per line for each bet index; m_BetLineIndex selects an entry outside tournaments.
	/// </summary>
	public int[] BetLineConfig;
	/// <summary>
	/// Cursor into m_WonLines for the won line whose effect is playing now.
	/// </summary>
	private int m_WonLinesIndex;
	private bool m_IsWonEffectEnabled;
	/// <summary>
	/// True on the first pass through the won lines, which uses each line's own show time; later
	/// passes use WonEffectShowSecondTime.
	/// </summary>
	private bool m_IsWonEffectShowFirstTime = true;
	/// <summary>
	/// Seconds since the last accepted button click; Update raises it until it reaches
	/// ButtonDisabledTime.
	/// </summary>
	private float m_ButtonDisabledTimeout;
	private float ButtonDisabledTime = 0.3f;

	[Header("[Spin]")]
	public float SpinSpeed = 0.5f;
	public float SpinTime = 2.0f;
	public float ScatterSpinSpeed = 0.7f;
	public float ScatterSpinTime = 1.5f;
	/// <summary>
	/// Bounds for the random reel offset; Start replaces both with values from UserManager.
	/// </summary>
	public int RandMin = -5;
	public int RandMax = 5;
	/// <summary>
	/// Percent chance that a bonus spin keeps a reel offset that may land a scatter.
	/// </summary>
	public int ChanceGetScatterInBonusGame = 2;
	public float ReelDelayTime = 0.4f;
	public float ShowStopSpinButtonTimeOut = 1.6f;
	public int BonusSpinCount = 10;
	public float BonusSetingIconTimeout = 0.25f;
	public float BonusPlayEffectTimeout = 0.3f;
	public float AutoSpinTimeout = 0.5f;

	public float ExitTimeout = 1.0f;



	[Header("[Effects]")]
	private int ShortWonEffectIconCount = 2;
	private int ExtraWonEffectIconCount = 5;
	private float WonEffectShowSecondTime = 1.0f;
	private float WonEffectTime = 2.0f;
	private float ExtraWonEffectTime = 4.0f;
	private float ScatterEffectTime = 6.0f;


	[Header("[Bonus games]")]
	public CBonusGameGryphonTreasuresDeluxe m_BonusGame;

	public CRiskGameGryphonTreasuresDeluxe m_RiskGame;



	[Header("[Sounds]")]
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



	[Header("[DEBUG]")]
	public GameObject DebugPanel;

	private bool m_IsAutoSpin;


	/// <summary>
	/// Points at either m_Reels_Base or m_Reels_Bonus, as SetCurrentReel sets it; all spin logic
	/// goes through this array.
	/// </summary>
	private CReelGryphonTreasuresDeluxe[] m_Reels;
	private CReelGryphonTreasuresDeluxe[] m_Reels_Base;
	private CReelGryphonTreasuresDeluxe[] m_Reels_Bonus;
	private CPayLine[] m_PayLines;
	/// <summary>
	/// Final symbols indexed by reel and row, filled by OnSymbolFinished and read by CheckPayLines.
	/// </summary>
	private CSymbolGryphonTreasuresDeluxe[,] m_Symbols;
	/// <summary>
	/// Symbols still moving in the current spin; StartSpin sets it and OnSymbolStopped counts it
	/// down to zero.
	/// </summary>
	private int m_SpinedSymbolsCount;
	/// <summary>
	/// Count of finished symbols per reel; a reel is complete when its count reaches SymbolsCount.
	/// </summary>
	private int[] m_SpinedReels;
	/// <summary>
	/// Per row counter of labels already placed on the left side; each call to
	/// GetLeftLabelPositionYOffset raises it.
	/// </summary>
	private int[] m_LeftLabelPositionYOffsets;
	private int[] m_RightLabelPositionYOffsets;
	
	private List<CWonLineGryphonTreasuresDeluxe> m_WonLines;

	private float m_WonEffectTime;
	private float m_EffectTimeout;

	private bool m_CanShowStopSpinButton;
	private float m_ShowStopSpinButtonTime;

	/// <summary>
	/// Persisted game values stored as obscured types, read by LoadPlayerStates and written by
	/// SavePlayerStates.
	/// </summary>
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_Credits = 0;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_BetLineIndex = 0;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_ActivePayLinesCount = 0;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_WinSum = 0;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredBool m_IsBonusGameActive = false;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_BonusIconType = -1;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_BonusSpinCount = 0;

	private AudioSource m_Audio;
	private AudioSource m_BonusBackAudio;
	[HideInInspector]
	public AudioSource m_ButtonsAudio;

	private int m_ScatterCount;
	/// <summary>
	/// Allows at most one lengthening of the remaining reels per spin after scatters appear.
	/// </summary>
	private bool m_CanContinueSpin;

	
	private bool m_IsWaitingEnabled;
	private Coroutine m_WaitingCoroutine;
	private float PlayWaitingEffectTime = 2.0f;

	private bool m_IsRiskGameActive;

	/// <summary>
	/// Set when a bonus game ends so that the next take or risk close shows one video ad.
	/// </summary>
	private bool m_WasBonusGamePlaing;

	[Header("[Cheats]	")]
	private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;


	//Tournaments
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool m_IsTournamentActive = false;

	/// <summary>
	/// Fixed bet per line in tournaments; GetBetByIndex returns it for every index.
	/// </summary>
	private int m_TournamentBet = 10;

	public CTournamentGame m_TournamentGame;
	


    void Start()
    {
		if(m_AdsSystem != null)
        {
        	m_AdsSystem.ShowBanners();
        }


        // Keeps the screen awake during play.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

		QualitySettings.vSyncCount = 0;
		// A low frame rate is used while loading; Init raises it to 40 with vsync at its end.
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


		// The key has to be set before LoadPlayerStates reads any obscured prefs.
		ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;

		LoadPlayerStates();

		Init();
    }

    private void Init()
    {
		// Pay lines are built before the reels, and Init must follow LoadPlayerStates because
		// SetCurrentReel and the texts read the loaded state.
		this.InitPayLines();
		this.InitReels();
		this.InitSymbols();

		m_BonusGame.Init(this);
		m_RiskGame.Init(this);
		m_TournamentGame.Init(this);

		m_MenuInfo.Init(this);


		SetBaseGameControlsVisible(!m_IsTournamentActive);

        
		// Resumes a saved bonus game: with spins left it reloads the bonus panel and spins at
		// once; with none left it clears the flag and shows the base reels.
		if(m_IsBonusGameActive)
		{
	        if(m_BonusSpinCount > 0)
	        {
	        	m_BonusGame.LoadGame();
	        	this.StartSpin();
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


        // A win left unpaid from the last session is paid into credits on load, except while a
        // bonus game is still running.
        if(!m_IsBonusGameActive && m_WinSum > 0)
		{
			m_Credits +=  m_WinSum;
			AddTournamentsScore(m_WinSum);
			m_WinSum = 0;
		}
		WinText.text =  m_WinSum.ToString();
		CreditsText.text = m_Credits.ToString();
		BetText.text = (this.GetBet() *  m_ActivePayLinesCount).ToString();
		BetLineText.text = this.GetBet().ToString();

		this.UpdateBetLineControls();

		m_WonLines = new List<CWonLineGryphonTreasuresDeluxe>();

		m_IsAutoSpin = false;

		m_ScatterCount = 0;

		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 40;
	}

	void Update()
    {   
        // Debounce timer checked by IsButtonClickEnabled, which resets it to zero on each accepted
        // click.
        if(m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            m_ButtonDisabledTimeout += Time.deltaTime;
        }

		// The stop button appears only after the spin has run longer than
		// ShowStopSpinButtonTimeOut, 1.6 seconds by default.
		if(m_CanShowStopSpinButton)
		{
			m_ShowStopSpinButtonTime += Time.deltaTime;
			if(m_ShowStopSpinButtonTime > ShowStopSpinButtonTimeOut)
			{
				StopSpinButton.gameObject.SetActive(true);
				m_ShowStopSpinButtonTime = 0.0f;
				m_CanShowStopSpinButton = false;
			}
		}

		if(!m_IsWonEffectEnabled)return;

		// Once a won line has shown for m_EffectTimeout seconds, HideWonEffect moves to the next
		// line.
		m_WonEffectTime += Time.deltaTime;

		if(m_WonEffectTime > m_EffectTimeout)
		{
			HideWonEffect();
		}
	}

	/// <summary>
	/// Starts a spin: bonus spins cost one free spin, tournament spins are reported to the
	/// tournament game, and base spins subtract bet times lines from credits. Each reel receives a
	/// random offset and a start delay, and the sum of the symbols they return becomes the count
	/// OnSymbolStopped waits on.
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
			//Apply Bet on spin
			m_Credits -= this.GetBet() * m_ActivePayLinesCount;
			CreditsText.text = m_Credits.ToString();
			m_WasBonusGamePlaing = false;
		}

		SpinButton.interactable = false;
		// Manual base spins get a delayed stop button and can still switch to auto spin.
		if(!m_IsAutoSpin && !m_IsBonusGameActive)
		{
			m_CanShowStopSpinButton = true;
			m_ShowStopSpinButtonTime = 0.0f;

			AutoButton.gameObject.SetActive(true);
		}


		m_SpinedSymbolsCount = 0;

		for(int i = 0, length = m_Reels.Length; i < length;  i++)
		{
		    // Right to left play starts the last reel first, so the start delay follows the
		    // checking order.
		    int ReelID = this.CheckType == ECheckPayLinesType.LeftToRight? i : length - 1 - i;
			// Integer Random.Range excludes the upper bound, so -5 to 5 gives -5 through 4.
			int Offset = UnityEngine.Random.Range(this.RandMin, this.RandMax);
			// With a chance of 2, draws 2 through 99 replace the offset, so about 98 percent of
			// reel draws in bonus spins avoid a scatter.
			if(m_IsBonusGameActive && UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
			{
				Offset = m_Reels[ReelID].GetSpinOffsetWithoutScatter(Offset);
			}

			// Delays grow with the loop position: 0, 0.4, 0.8 seconds and so on with ReelDelayTime
			// 0.4.
			m_SpinedSymbolsCount += m_Reels[ReelID].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, Offset);
			m_SpinedReels[i] = 0;
		}

		UpdateBetLineControls();

		// State is saved right after the bet or the free spin is taken.
		SavePlayerStates();
		
		if(!m_IsBonusGameActive)
		{
			m_Audio.PlayOneShot(ReelSpin);
		}
	}

	/// <summary>
	/// Stops the reels early; m_CanContinueSpin is cleared so scatters found during the stop do not
	/// lengthen the remaining reels.
	/// </summary>
	public void StopSpin()
	{
		m_Audio.Stop();

		StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;

		m_CanContinueSpin = false;

		foreach(CReelGryphonTreasuresDeluxe Reel in m_Reels)
		{
			Reel.StopSpin();
		}
	}


	#region  Getters
    public float GetSpinSpeed()
    {
    	return this.SpinSpeed;
    }

    public Vector2 GetCellSize()
	{
		return CSlotMachineGryphonTreasuresDeluxe.CellSize;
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
	/// Outside tournaments the index must lie inside BetLineConfig; in tournaments the index is
	/// ignored.
	/// </summary>
	public int GetBetByIndex(int BetIndex)
	{
		if(!m_IsTournamentActive)
		{
			return BetLineConfig[BetIndex];
		}

		return m_TournamentBet;
	}


	public override bool IsBonusGameActive()
	{
		return m_IsBonusGameActive;
	}


	public void SetBonusIconType(ESymbolTypeGryphonTreasuresDeluxe _BonusType)
	{
		m_BonusIconType = (int) _BonusType;
	}


	public ESymbolTypeGryphonTreasuresDeluxe GetBonusIconType()
	{
		return (ESymbolTypeGryphonTreasuresDeluxe) (int) m_BonusIconType;
	}


	public int GetBonusSpinCount()
	{
		return m_BonusSpinCount;
	}

	#endregion


	#region  Initializations

	/// <summary>
	/// Both reel sets are initialised and moved to a random start; only the set chosen by
	/// SetCurrentReel becomes m_Reels and is shown.
	/// </summary>
	private void InitReels()
	{
		m_Reels_Base = new CReelGryphonTreasuresDeluxe[CSlotMachineBase.ReelsCount];
		m_Reels_Bonus = new CReelGryphonTreasuresDeluxe[CSlotMachineBase.ReelsCount];

		m_SpinedReels = new int[CSlotMachineBase.ReelsCount];

		for (int i = 0; 
				 i < CSlotMachineBase.ReelsCount; 
				 i++) 
		{
			CReelGryphonTreasuresDeluxe Reel = this.BaseReel[i];
			Reel.Init(this, i);
			Reel.GetComponent<Transform>().SetParent(this.transform);

			Reel.MoveOn(UnityEngine.Random.Range(this.RandMin, this.RandMax));
			m_Reels_Base[i] = Reel;
		}


		for (int i = 0; 
				 i < CSlotMachineBase.ReelsCount; 
				 i++) 
		{
			CReelGryphonTreasuresDeluxe Reel = this.BonusReel[i];
			Reel.Init(this, i);
			Reel.GetComponent<Transform>().SetParent(this.transform);

			Reel.MoveOn(UnityEngine.Random.Range(this.RandMin, this.RandMax));
			m_Reels_Bonus[i] = Reel;
		}


		SetCurrentReel(m_IsBonusGameActive);
	}


	/// <summary>
	/// Swaps which reel set spins and is visible by toggling every symbol object of both sets.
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


	private void SetVisibleStatusReel(CReelGryphonTreasuresDeluxe[] ReelList, bool IsVisible)
	{
		foreach(var Reel in ReelList)
		{
			foreach(var Symbol in Reel.m_Symbols)
			{
				Symbol.gameObject.SetActive(IsVisible);
			}
		}
	}


	/// <summary>
	/// Label offset counters start at zero for every row; each pay line then takes its colour and
	/// cells from PayLinesConfig and is parented to this object.
	/// </summary>
	private void InitPayLines()
	{
		m_LeftLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		m_RightLabelPositionYOffsets = new int[CSlotMachineBase.SymbolsCount];
		for(int i = 0; i < CSlotMachineBase.SymbolsCount; i++)
		{
			m_LeftLabelPositionYOffsets[i] = 0;
			m_RightLabelPositionYOffsets[i] = 0;
		}

		int LinesCount = PayLinesConfig.GetLinesCount();
		m_PayLines = new CPayLine[LinesCount];

		for (int i = 0; 
			 i < LinesCount; 
			 i++) 
		{
			CPayLine PayLine = Instantiate(this.PayLineBase);
			
			PayLine.Init(this, i, LinesCount,
                         PayLinesConfig.GetLineColor(i),
                         PayLinesConfig.GetLineCells(i),
                         false,
                         PayLinesConfig.LeftLabelX, 
                         PayLinesConfig.RighLabelX,
                         true,
                         true);
			PayLine.GetComponent<Transform>().SetParent(this.transform);

			m_PayLines[i] = PayLine;
		}
	}


	/// <summary>
	/// Builds an extra line through the given scatter cells in the scatter colour, with index and
	/// count 0 and the scatter flag set.
	/// </summary>
	private CPayLine CreateScatterLine(List<Vector2> _Cells)
	{
		CPayLine PayLine = Instantiate(this.PayLineBase);
		
		PayLine.Init(this, 0, 0,
                     PayLinesConfig.GetScatterColor(),
                     _Cells.ToArray(),
                     true,
                     PayLinesConfig.LeftLabelX, 
                     PayLinesConfig.RighLabelX,
                     true,
                     true);
		PayLine.GetComponent<Transform>().SetParent(this.transform);

		return PayLine;
	}


	private void InitSymbols()
	{
		m_Symbols = new CSymbolGryphonTreasuresDeluxe[CSlotMachineBase.ReelsCount, CSlotMachineBase.SymbolsCount];
	}
	#endregion



	/// <summary>
	/// Called by a reel for each symbol that lands; indexes outside the visible rows are ignored.
	/// When a reel's last visible symbol lands it picks a stop or scatter sound, and with two or
	/// more scatters it lengthens every later reel once.
	/// </summary>
	public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolGryphonTreasuresDeluxe _Symbol)
    {
    	if(_SymbolIndex < 0 || _SymbolIndex >= CSlotMachineBase.SymbolsCount)
    	{
    		return;
    	}
    	
    	m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
    	m_SpinedReels[_ReelIndex] += 1;


    	if(_Symbol.GetSymbolType() == ESymbolTypeGryphonTreasuresDeluxe.ST_SCATTER)
    	{
    		m_ScatterCount += 1;
    	}

    	int ReelLength = m_Reels.Length;
    	if(m_SpinedReels[_ReelIndex] == CSlotMachineBase.SymbolsCount)
    	{    		
    		bool HaveScatter = false;
    		for(int s = 0; s < CSlotMachineBase.SymbolsCount; s++)
    		{	
    			if(m_Symbols[_ReelIndex, s].GetSymbolType() == ESymbolTypeGryphonTreasuresDeluxe.ST_SCATTER)
    			{
    				HaveScatter = true;
    				break;
    			}
    		}

    		// True while three scatters can still be reached: with 5 reels, a scatter on reel 2 as
    		// the first one gives 1 + 5 - 2 - 1 = 3.
    		bool CanContinueBySence = HaveScatter && m_ScatterCount + ReelLength - _ReelIndex - 1 >= 3;
    		// Scatter sounds are chosen by scatter count, so the first scatter plays entry 0 of
    		// Scatters.
    		AudioClip Sound = CanContinueBySence? Scatters[m_ScatterCount - 1] : ReelStop;
    		m_Audio.PlayOneShot(Sound);

    		// Later reels keep spinning, each longer than the one before: with ScatterSpinTime 1.5
    		// the next reels get 1.5, 2.25, 3.0 seconds.
    		if(m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < ReelLength - 1)
    		{
    			// The bonus spin sound replaces the stop sound once the stop sound has finished.
    			StartCoroutine(DelayAction(Sound.length, delegate{
		            m_Audio.Stop();
					m_Audio.PlayOneShot(ReelSpinBonus);
		        }));

		        float Delay = ScatterSpinTime;
				for(int i = _ReelIndex; i < ReelLength - 1; i++)
				{
					m_Reels[i + 1].СontinueSpin(Delay, ScatterSpinSpeed);
					Delay += ScatterSpinTime / 2.0f;
				}
				
				m_CanContinueSpin = false;
    		}
    		
    	}
    }


    /// <summary>
    /// Only the last stopping symbol continues; pay lines are checked after the stop sound's length
    /// so the sound is not cut off.
    /// </summary>
    public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolGryphonTreasuresDeluxe _Symbol)
    {
    	m_SpinedSymbolsCount -= 1;

    	if(m_SpinedSymbolsCount > 0)
    	{
    		return;
    	}

    	m_Audio.Stop();


    	StartCoroutine(DelayAction(ReelStop.length, delegate{
            CheckPayLines();
			StopSpinButton.gameObject.SetActive(false);
			m_CanShowStopSpinButton = false; 
        }));

    	
    }


    /// <summary>
    /// Called when the bonus panel closes: the second flag decides whether the bonus game stays
    /// active. A finished bonus clears the bonus icon, marks the next ad and starts the take/risk
    /// waiting effect; otherwise the next bonus spin starts.
    /// </summary>
    public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
    {
    	bool PrevBonusGameState = _IsBonusGameActive;
    	m_IsBonusGameActive = !_IsBonusGameFinished;
    	SavePlayerStates();

    	m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();


		m_IsAutoSpin = false;

    	if(_IsBonusGameFinished)
    	{
    		m_WasBonusGamePlaing = true;

			SetBonusIconType(ESymbolTypeGryphonTreasuresDeluxe.ST_INVALID);
    		
    		PlayWaitingTakeWon();
    	}
    	else
    	{
    		if(PrevBonusGameState)
    		{
    			// CheckBonusGameIcon saves state and returns 0, so the spin starts on the next
    			// delayed frame.
    			float TotalEffectTime = CheckBonusGameIcon();

    			StartCoroutine(DelayAction(TotalEffectTime, delegate{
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
    /// Blocks take and risk while the risk game resolves a chosen card.
    /// </summary>
    public void OnRiskGameCardSelected()
    {
    	TakeButton.interactable = false;
    	RiskButton.interactable = false;
    }


    /// <summary>
    /// Lost sets the win to 0 and leaves only the close button; dead heat keeps the win; won
    /// doubles it, for example 50 becomes 100. Each outcome other than dead heat saves state.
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


    /// <summary>
    /// Each exit plays the close sound, waits ExitTimeout seconds, shuts down ads if present and
    /// loads the target scene.
    /// </summary>
    public override void ExitToLobby()
    {
    	m_ButtonsAudio.PlayOneShot(BackClose);

        StartCoroutine(DelayAction(ExitTimeout, delegate{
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

		StartCoroutine(DelayAction(ExitTimeout, delegate{
			if(m_AdsSystem != null)
	        {
	        	m_AdsSystem.Shutdown();
	        }

			// Tells UserManager which scene to return to from the free credits scene.
			UserManager.Instance.SetPreviorsScene("Slot1");
			SceneManager.LoadScene("FreeCredits");
        }));
	}


	public override void ExitToTournaments()
    {
    	m_ButtonsAudio.PlayOneShot(BackClose);

		StartCoroutine(DelayAction(ExitTimeout, delegate{
			if(m_AdsSystem != null)
	        {
	        	m_AdsSystem.Shutdown();
	        }

			SceneManager.LoadScene("TournamentsMenu");
        }));
	}


	/// <summary>
	/// Line and bet steps go through the setters, which reject out of range values and debounce
	/// clicks.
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


	#region Cheats
    /// <summary>
    /// Gives one bonus spin and opens the bonus panel, hiding the tournament UI when a tournament
    /// game enters bonus play.
    /// </summary>
    public void OnCheatBonusButtonClick()
    {
    	m_BonusSpinCount = 1;
        m_BonusGame.ShowPanel(m_IsBonusGameActive, false);

		if(m_IsTournamentActive && !m_IsBonusGameActive)
		{
        	m_TournamentGame.SetUIVisible(false, true);
		}

        m_IsBonusGameActive = true;
    }


    public void OnCheatSwitchEffectButtonClick()
    {
    	DebugPanel.SetActive(!DebugPanel.activeSelf);	
    }
	#endregion


	#region Buttons
    /// <summary>
    /// Every button handler first passes the debounce check, so clicks within 0.3 seconds of the
    /// last accepted one do nothing.
    /// </summary>
    public void OnInfoButtonClick()
    {
    	if(!this.IsButtonClickEnabled())
        {
    		return;
    	}
    	

    	m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

    	m_MenuInfo.ShowInfoMenu();
		this.TryUpdateMenuInfo();

		m_ButtonsAudio.PlayOneShot(InfoClose);
    }


    public void OnAutoButtonClick()
    {
    	if(!this.IsButtonClickEnabled())
        {
    		return;
    	}

		// Auto spin starts on the next spin cycle; this handler only changes flags and buttons and
		// does not call StartSpin.
		m_IsAutoSpin = true;		

		this.AutoButton.gameObject.SetActive(false);
		this.StopAutoButton.gameObject.SetActive(true);

		SpinButton.interactable = false;
		this.StopSpinButton.gameObject.SetActive(false);
		m_CanShowStopSpinButton = false;

		m_ButtonsAudio.PlayOneShot(AutoStart);
    }


    public void OnStopAutoButtonClick()
    {
    	if(!this.IsButtonClickEnabled())
        {
    		return;
    	}

		m_IsAutoSpin = false;
		
		// If a win is on show, stopping auto spin brings back take, risk and spin so the player
		// can decide.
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


    /// <summary>
    /// Closes any open risk game, stops the blinking and then pays the win into credits.
    /// </summary>
    public void OnTakeButtonClick()
    {
    	if(!this.IsButtonClickEnabled())
        {
    		return;
    	}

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


    /// <summary>
    /// Clears the won effects and blinking before the risk panel opens; risk stays disabled until
    /// the card result arrives.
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
    /// Closing risk hides take and risk, leaving only spin; any win left after risk stays in
    /// m_WinSum until a later TakeWin.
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
    #endregion


    /// <summary>
    /// Moves the win into credits; the display, tournament score and save are updated only when a
    /// positive win leaves positive credits.
    /// </summary>
    private void TakeWin()
    {
    	m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();
    	
    	m_Credits += m_WinSum;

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
    /// Lowers the bet index, then the line count, until a spin fits credits plus pending win. With
    /// bets [1, 2, 5], index 2, 10 lines and 30 credits, the bet falls to 2 (20 credits) and 10
    /// lines stay. Index 0 is always accepted, so only the line loop can find that nothing fits,
    /// which ends the game.
    /// </summary>
    private bool CheckCredits()
    {
		if (m_IsTournamentActive)
        {
            return true;
        }
        
    	bool EnoughCreadits = false;
    	int TotalCredits = m_Credits + m_WinSum;

    	for(int i = m_BetLineIndex; i >= 0; i--)
        {
            if(GetBetByIndex(i) * m_ActivePayLinesCount <= TotalCredits || i == 0)
            {
                m_BetLineIndex = i;
                break;
            }
        }

    	for(int i = m_ActivePayLinesCount; i >= 1; i--)
        {
            if(this.GetBet() * i <= TotalCredits)
            {
                m_ActivePayLinesCount = i;
                EnoughCreadits = true;
                break;
            }
        }

        UpdateBetLineControls();

    	if(!EnoughCreadits)
    	{
    		this.GameOver();
    		return false;
    	}

    	return true;
    }


    /// <summary>
    /// Disables every control, then shows the game over menu or the tournament over menu with the
    /// final score.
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

		if(!m_IsTournamentActive)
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
    /// Accepts 1 to the number of pay lines; the old active lines are hidden before the new first
    /// _Count lines are shown.
    /// </summary>
    private void SetActivePayLinesCount(int _Count)
    {
    	if(!this.IsButtonClickEnabled())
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

    	m_ActivePayLinesCount = _Count;
    	for(int i = 0; i < m_ActivePayLinesCount; i++)
    	{
    		m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled);
    	}

    	this.UpdateBetLineControls();
    	this.TryUpdateMenuInfo();

    	m_ButtonsAudio.PlayOneShot(Lines);

    	SavePlayerStates();
    }


    /// <summary>
    /// Accepts indexes inside BetLineConfig only; the new bet shows in the texts and the open pay
    /// table.
    /// </summary>
    private void SetBetLineIndex(int _Index)
    {
    	if(!this.IsButtonClickEnabled())
        {
    		return;
    	}


    	if(_Index < 0 || _Index >= BetLineConfig.Length)
    	{
    		return;
    	}
		m_BetLineIndex = _Index;

		m_IsWonEffectEnabled = false;
		m_WonLinesIndex = 0;
		HideAllWonEffects();

    	this.UpdateBetLineControls();
    	this.TryUpdateMenuInfo();
    	m_ButtonsAudio.PlayOneShot(Bet);

    	SavePlayerStates();
    }


    /// <summary>
    /// A step up is allowed only when the resulting full bet still fits credits: bet 2 with 9 lines
    /// and 19 credits cannot add a 10th line, as 20 &gt; 19.
    /// </summary>
    private void UpdateBetLineControls()
    {
    	BetText.text = (this.GetBet() *  m_ActivePayLinesCount).ToString();
    	LinesText.text = m_ActivePayLinesCount.ToString();
    	BetLineText.text = this.GetBet().ToString();

    	int betLineConfigLength = BetLineConfig.Length;
    	int NewBetValue = this.GetBet() * (this.m_ActivePayLinesCount + 1);

    	bool CanIncLinesCount = (this.m_ActivePayLinesCount < m_PayLines.Length) && !(NewBetValue > m_Credits);
		bool CanIncBet = (this.m_BetLineIndex < betLineConfigLength - 1) && !(GetBetByIndex(this.m_BetLineIndex + 1) * this.m_ActivePayLinesCount > m_Credits);

		// Bet controls work only when idle: no auto spin, bonus, won effect, risk game, moving
		// symbols or unpaid win.
		bool CanClickButton = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;
		

		IncLinesButton.interactable = CanClickButton && CanIncLinesCount; 
		IncBetLineButton.interactable = CanClickButton && CanIncBet;

		DecLinesButton.interactable = CanClickButton && this.m_ActivePayLinesCount > 1;
		DecBetLineButton.interactable = CanClickButton && this.m_BetLineIndex > 0;
		
		// Lines past the active count are hidden on every update.
		for(int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
		{
			m_PayLines[i].HideLine();
		}
	}


	/// <summary>
	/// Tournaments hide the base bet and credit controls and every pay line.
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

		if(!_IsVisible)
		{
			for(int i = 0; i < m_PayLines.Length; i++)
			{
			m_PayLines[i].HideLine();
			}
		}
	}


    /// <summary>
    /// The pay table is refreshed only while the info menu is shown.
    /// </summary>
    private void TryUpdateMenuInfo()
    {
    	if(!m_MenuInfo.isActiveAndEnabled)
    	{
    		return;
    	}

    	m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(this.GetBet(), m_ActivePayLinesCount);
    }

    /// <summary>
    /// Integer division centres the grid: with ReelsCount 5, reel 0 lies at (0 - 2) * 1.4 = -2.8.
    /// </summary>
    public override Vector2 CoordToPos(Vector2 _Coord)
	{
		Vector2 Pos = new Vector2((_Coord.x - CSlotMachineBase.ReelsCount / 2) * CSlotMachineGryphonTreasuresDeluxe.CellSize.x,
                                  (_Coord.y - CSlotMachineBase.SymbolsCount / 2) * CSlotMachineGryphonTreasuresDeluxe.CellSize.y);
		return Pos;
	}


	/// <summary>
	/// Spreads labels on the same row around the row centre in the order 0, -1, +1, -2, +2 steps,
	/// one step being 0.258 units; the integer division gives -4 / 2 = -2 for the fourth call.
	/// </summary>
	public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
	{
		float SymbolCenterOffsetY = CSlotMachineGryphonTreasuresDeluxe.CellSize.y / CSlotMachineGryphonTreasuresDeluxe.LabelOnSymbol;
		int OffsetInSymbols = m_LeftLabelPositionYOffsets[_SymbolIndex];

		m_LeftLabelPositionYOffsets[_SymbolIndex] = OffsetInSymbols + 1;
		if(OffsetInSymbols % 2 != 0)
		{
			OffsetInSymbols = (OffsetInSymbols * (-1)) - 1;
		}
		
		return (OffsetInSymbols / 2) * SymbolCenterOffsetY;
	}


	public override float GetRightLabelPositionYOffset(int _SymbolIndex)
	{
		float SymbolCenterOffsetY = CSlotMachineGryphonTreasuresDeluxe.CellSize.y / CSlotMachineGryphonTreasuresDeluxe.LabelOnSymbol;
		int OffsetInSymbols = m_RightLabelPositionYOffsets[_SymbolIndex];

		m_RightLabelPositionYOffsets[_SymbolIndex] = OffsetInSymbols + 1;
		if(OffsetInSymbols % 2 != 0)
		{
			OffsetInSymbols = (OffsetInSymbols * (-1)) - 1;
		}
		
		return (OffsetInSymbols / 2) * SymbolCenterOffsetY;
	}


	/// <summary>
	/// Scores the landed grid. For each active line it reads symbols from the start side until a
	/// scatter or a different symbol appears, and wilds stand in for the line's symbol. Separately
	/// it counts leading wilds, and pays the larger of the line win and that wild run. Scatters
	/// anywhere on the grid are scored last, then the buttons and next step are chosen.
	/// </summary>
	private void CheckPayLines()
    {	
    	// Bonus spins pay triple, and lines that use a wild pay double.
    	int BonusGameMult = (m_IsBonusGameActive)? 3 : 1;
		m_WonLinesIndex = 0;
		m_IsWonEffectEnabled = false;
		m_WonLines.Clear();

		for(int lineIndex = 0; lineIndex < m_ActivePayLinesCount; lineIndex++)
		{
			List<int> Sats = new List<int>();
			List<CSymbolGryphonTreasuresDeluxe> Symbols = new List<CSymbolGryphonTreasuresDeluxe>();

			List<int> WildSats = new List<int>();
			List<CSymbolGryphonTreasuresDeluxe> WildSymbols = new List<CSymbolGryphonTreasuresDeluxe>();

			Vector2[] Cells = PayLinesConfig.GetLineCells(lineIndex);

			int CellsLength = Cells.Length;

			int StartIndex = this.CheckType == ECheckPayLinesType.LeftToRight? 0 : CellsLength - 1;

			bool IS_WILD = false;

			CSymbolGryphonTreasuresDeluxe CurrentSymbol = m_Symbols[(int) Cells[StartIndex].x,
                                                                    (int) Cells[StartIndex].y];



			ESymbolTypeGryphonTreasuresDeluxe CurrentIcon = CurrentSymbol.GetSymbolType();
			// While only wilds have been read the line symbol stays ST_INVALID, so the first
			// non-wild symbol decides it.
			ESymbolTypeGryphonTreasuresDeluxe Icon =  (CurrentIcon == ESymbolTypeGryphonTreasuresDeluxe.ST_WILD)? ESymbolTypeGryphonTreasuresDeluxe.ST_INVALID : CurrentIcon;

			
			Sats.Add(StartIndex);
			Symbols.Add(CurrentSymbol);

			if(CurrentIcon == ESymbolTypeGryphonTreasuresDeluxe.ST_WILD)
			{
				WildSats.Add(StartIndex);
				WildSymbols.Add(CurrentSymbol);
				IS_WILD = true;
			}


			for(int SymbolIndex = 1; SymbolIndex < CellsLength; SymbolIndex++)
			{
				int Index =  this.CheckType == ECheckPayLinesType.LeftToRight? SymbolIndex : StartIndex - SymbolIndex;
				CSymbolGryphonTreasuresDeluxe NextSymbol = m_Symbols[(int) Cells[Index].x,
                                                                     (int) Cells[Index].y];

				ESymbolTypeGryphonTreasuresDeluxe NextIcon = NextSymbol.GetSymbolType();

				// The run ends at any scatter, or at a symbol that is neither the line symbol nor
				// a wild.
				if(NextIcon == ESymbolTypeGryphonTreasuresDeluxe.ST_SCATTER || Icon == ESymbolTypeGryphonTreasuresDeluxe.ST_SCATTER || (Icon != ESymbolTypeGryphonTreasuresDeluxe.ST_INVALID && Icon != NextIcon && NextIcon != ESymbolTypeGryphonTreasuresDeluxe.ST_WILD))
				{
					break;
				}

				

				if(NextIcon != ESymbolTypeGryphonTreasuresDeluxe.ST_WILD)
				{
					Icon = NextIcon;
					CurrentSymbol = NextSymbol;
				}
				else
				{
					IS_WILD = true;
				}
				Sats.Add(Index);
				Symbols.Add(NextSymbol);

				// Leading wilds are recorded only while unbroken from the start: W W A A B keeps 2
				// wild cells and 4 line cells and stops at B.
				if(CurrentIcon == ESymbolTypeGryphonTreasuresDeluxe.ST_WILD && NextIcon == ESymbolTypeGryphonTreasuresDeluxe.ST_WILD && WildSats.Count == SymbolIndex)
				{
					WildSats.Add(Index);
					WildSymbols.Add(NextSymbol);
				}


				CurrentIcon = NextIcon;				
			}

			int SameSymbolsCount = Sats.Count;
			// MinSize comes from the last non-wild symbol read, or from the first symbol when the
			// line holds only wilds.
			int MinSize = CurrentSymbol.GetMinSize();

			int WildSatsCount = WildSats.Count;
			// ReelsCount is the default so that a line with no leading wilds cannot pass the wild
			// check.
			int WildMinSize = ReelsCount;


			if(WildSatsCount > 0)
			{
				WildMinSize = WildSymbols[0].GetMinSize();
			}

			if(SameSymbolsCount < MinSize && WildSatsCount < WildMinSize)
			{
				continue;
			}
			int WildMult = (IS_WILD)? 2 : 1;	
			// For W W A A at bet 2 in base play: cost of 4 A's times 2 times 2 times 1.
			int Cost = CurrentSymbol.GetCost(SameSymbolsCount) * GetBet() * WildMult * BonusGameMult;


			int WildCost = 0;
			if(WildSatsCount > 0)
			{
				WildCost = WildSymbols[0].GetCost(WildSatsCount) * GetBet() * BonusGameMult;
			}

			// If the wild run pays at least as much, the wild cells and wild cost are used
			// instead.
			if(Cost > WildCost)
			{	
				float WonEffectDuration = WonEffectTime;
				EWonType WonEffctType = EWonType.WT_BASE;
				// An all-wild line uses the wild sound lists.
				if(Icon == ESymbolTypeGryphonTreasuresDeluxe.ST_INVALID) Icon = ESymbolTypeGryphonTreasuresDeluxe.ST_WILD;
				AudioClip WonSound = IconsWonShort[(int) Icon];
				if(SameSymbolsCount > ShortWonEffectIconCount && SameSymbolsCount < ExtraWonEffectIconCount)
				{
					WonEffectDuration = WonEffectTime;
					WonEffctType = EWonType.WT_BASE;
					WonSound = IconsWonMiddle[(int) Icon];
				}
				else if(SameSymbolsCount >= ExtraWonEffectIconCount)
				{
					WonEffectDuration = ExtraWonEffectTime;
					WonEffctType = EWonType.WT_EXTRA;
					WonSound = IconsWonLong[(int) Icon];
				}

				SetGreyscaleIconMode();
				foreach(var Symbol in Symbols)
				{
					Symbol.ShowWonEffect(WonEffctType);
				}

				m_WonLines.Add(new CWonLineGryphonTreasuresDeluxe(Cost, m_PayLines[lineIndex], Sats, Symbols, WonEffectDuration, WonEffctType, m_Audio, WonSound));

				m_WinSum += Cost;
			}
			else
			{
				SetGreyscaleIconMode();
				AudioClip WonSound = IconsWonShort[(int) ESymbolTypeGryphonTreasuresDeluxe.ST_WILD];
				if(WildSatsCount > ShortWonEffectIconCount && WildSatsCount < ExtraWonEffectIconCount)
				{
					WonSound = IconsWonMiddle[(int) ESymbolTypeGryphonTreasuresDeluxe.ST_WILD];
				}
				else if(WildSatsCount >= ExtraWonEffectIconCount)
				{
					WonSound = IconsWonLong[(int) ESymbolTypeGryphonTreasuresDeluxe.ST_WILD];
				}

				foreach(var Symbol in Symbols)
				{
					Symbol.ShowWonEffect(EWonType.WT_BASE);
				}

				m_WonLines.Add(new CWonLineGryphonTreasuresDeluxe(WildCost, m_PayLines[lineIndex], WildSats, WildSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, WonSound));

				m_WinSum += WildCost;
			}
		}


		//Scatter
		List<Vector2> ScatterCells = new List<Vector2>();
		// Scatters are collected across the whole grid in reel then row order, not along pay
		// lines.
		List<int> ScatterSats = new List<int>();
		List<CSymbolGryphonTreasuresDeluxe> ScatterSymbols = new List<CSymbolGryphonTreasuresDeluxe>();
		int ScatterSatsIndex = 0;
		for(int i = 0; i < CSlotMachineBase.ReelsCount; i++)
		{
			for(int j = 0; j < CSlotMachineBase.SymbolsCount; j++)
			{
				CSymbolGryphonTreasuresDeluxe Symbol = m_Symbols[i, j];

				if(Symbol.GetSymbolType() != ESymbolTypeGryphonTreasuresDeluxe.ST_SCATTER)
				{
					continue;
				}

				ScatterCells.Add(new Vector2(i, j));
				ScatterSymbols.Add(Symbol);
				ScatterSats.Add(ScatterSatsIndex++);
			}
		}


		
		int Scatters = ScatterSymbols.Count;
		if(Scatters > 0 && ScatterSymbols[0].GetMinSize() <= ScatterSatsIndex)
		{
			SetGreyscaleIconMode();

			CPayLine PayLine = CreateScatterLine(ScatterCells);
			// Scatter wins are multiplied by the active line count as well as the bet.
			int Cost = ScatterSymbols[0].GetCost(ScatterSatsIndex) * GetBet() * m_ActivePayLinesCount * BonusGameMult;

			AudioClip WonSound = (ScatterSatsIndex >= 3)? IconsWonScatterLong : IconsWonScatter;

			// Three or more scatters mark the line WT_SCATTER; once shown, HideWonEffect opens the
			// bonus game, so take and risk are disabled meanwhile.
			if(ScatterSatsIndex >= 3)
			{				
				m_WonLines.Add(new CWonLineGryphonTreasuresDeluxe(Cost, PayLine, ScatterSats, ScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, WonSound));
				
				TakeButton.interactable = false;
				RiskButton.interactable = false;
			}
			else
			{
				m_WonLines.Add(new CWonLineGryphonTreasuresDeluxe(Cost, PayLine, ScatterSats, ScatterSymbols, ScatterEffectTime, EWonType.WT_BASE, m_Audio, WonSound));
				
				foreach(var Symbol in ScatterSymbols)
				{
					Symbol.ShowWonEffect(EWonType.WT_BASE);
				}
			}	

			m_WinSum += Cost;
		}

		WinText.text = m_WinSum.ToString();
		SetTournamentsWin(m_WinSum);

		SavePlayerStates();
		
		// A failed credit check has already called GameOver, so nothing further runs.
		if(!m_IsTournamentActive && !this.CheckCredits())
		{
			return;
		}

		if (m_IsBonusGameActive)
        {
			m_BonusGame.SetWinText(m_WinSum);
        }

		// With no win and an ended tournament, GameOver has already run.
		if(m_WonLines.Count == 0 && !this.CheckTournamentsGame())
		{
			return;
		}
	

		if(!m_IsAutoSpin)
		{
			SpinButton.interactable = true;
			this.AutoButton.gameObject.SetActive(false);
		}
		

		if(m_WonLines.Count > 0)
		{
			if(!m_IsAutoSpin)
			{
				this.TakeButton.gameObject.SetActive(true);
				this.RiskButton.gameObject.SetActive(true);
			}
			m_IsWonEffectShowFirstTime = true;
			this.ShowAllWonEffects();
		}
		else
		{
			// With no win, a bonus game moves to the next spin or its end and auto spin takes the
			// empty win and spins after AutoSpinTimeout; a manual base spin simply waits for
			// input.
			if(m_IsBonusGameActive)
			{
				float TotalEffectTime = CheckBonusGameIcon();

    			StartCoroutine(DelayAction(TotalEffectTime, delegate{
		           OnBonusEffectFinished();
		        }));
			}
			else if(m_IsAutoSpin)
			{
				this.TakeWin();

				StartCoroutine(DelayAction(AutoSpinTimeout, delegate{
		           StartSpin();
		        }));
			}
		}
	}


	/// <summary>
	/// Greys every landed symbol once per check, before the first won line is added, and only in
	/// greyscale mode.
	/// </summary>
	private void SetGreyscaleIconMode()
	{
		if(m_CheatEffectType != EEffectType.ET_Grayscale || m_WonLines.Count != 0)
		{
			return;
		}

		CSymbolGryphonTreasuresDeluxe Symbol;
		foreach (var item in m_Symbols)
		{
			Symbol = item;

			if(Symbol != null)
			{
				Symbol.SetGrayScaleMode();
			}
		}
	}	

	/// <summary>
	/// Starts cycling the won lines from the first; the bonus background music pauses while they
	/// play.
	/// </summary>
	private void ShowAllWonEffects()
	{
		m_IsWonEffectEnabled = true;
		m_WonEffectTime = 0.0f;
		m_WonLinesIndex = 0;

		if(m_IsBonusGameActive)
		{
			m_BonusBackAudio.Pause();
		}

		this.ShowWonEffect();
	}


	/// <summary>
	/// Resets sounds, line outlines, label colours, symbol colours and every won line effect.
	/// </summary>
	private void HideAllWonEffects()
	{
		if(m_Audio.isPlaying)
		{
			m_Audio.Stop();
		}
		

		foreach(var Line in m_PayLines)
		{
			Line.HideOutLines();
			Line.SetLabelBaseColor();
		}

		CSymbolGryphonTreasuresDeluxe Symbol;
		foreach (var item in m_Symbols)
		{
			Symbol = item;
			if(Symbol != null)
			{
				Symbol.SetBaseColor();
    			Symbol.HideWonEffect();
			}
		}

		if(m_WonLines != null)
		{
			foreach(var WonLine in m_WonLines)
			{
				WonLine.HideWonEffect(false);
			}
		}
	}


	/// <summary>
	/// Needs a non-empty m_WonLines; a scatter line first clears the symbols' own effects before
	/// showing its own.
	/// </summary>
	private void ShowWonEffect()
	{
		this.SetDarkColor();

		CWonLineGryphonTreasuresDeluxe WonLine = m_WonLines[m_WonLinesIndex];
		m_EffectTimeout = m_IsWonEffectShowFirstTime? WonLine.GetShowTime() : WonEffectShowSecondTime;
		if(WonLine.IsScatter())
		{
			CSymbolGryphonTreasuresDeluxe Symbol;
			foreach (var item in m_Symbols)
			{
				Symbol = item;
				Symbol.HideWonEffect();
			}
		}

		WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
	}


	/// <summary>
	/// Ends the current won line and shows the next one. After the last line, a scatter win grants
	/// or adds BonusSpinCount spins and opens the bonus panel, a bonus spin moves on, auto spin
	/// takes the win and spins again, and otherwise the lines repeat with the waiting effect
	/// started on the first repeat only.
	/// </summary>
	private void HideWonEffect()
	{
		m_WonEffectTime = 0.0f;

		bool IsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
		m_WonLines[m_WonLinesIndex].HideWonEffect(false);
		
		m_WonLinesIndex++;
		if(m_WonLinesIndex < m_WonLines.Count)
		{
			this.ShowWonEffect();
		}
		else
		{
			m_IsWonEffectEnabled = false;
			bool FirstTimeFlag = m_IsWonEffectShowFirstTime;
			m_IsWonEffectShowFirstTime = false;
			m_WonLinesIndex = 0;
			
			foreach(var Line in m_PayLines)
			{
				Line.HideOutLines();
				Line.SetLabelBaseColor();
			}

			if(m_IsBonusGameActive)
			{
				m_BonusBackAudio.Play();
			}

			if(IsScatter)
			{
				this.SetDarkColor();

				if(!m_IsBonusGameActive)
                {
                	m_BonusSpinCount = BonusSpinCount;
                }
                else
                {
                	m_BonusSpinCount += BonusSpinCount;
                }
            	
            	m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
            	if(m_IsTournamentActive && !m_IsBonusGameActive)
            	{
					m_TournamentGame.SetUIVisible(false, true);
            	}
                m_IsBonusGameActive = true;
                SavePlayerStates();
			}
			else if(m_IsBonusGameActive)
			{
				float TotalEffectTime = CheckBonusGameIcon();
    			StartCoroutine(DelayAction(TotalEffectTime, delegate{
		           OnBonusEffectFinished();
		        }));
			}
			else if(m_IsAutoSpin)
			{
				this.TakeWin();
				if(!CheckTournamentsGame())
				{
					return;
				}

				StartCoroutine(DelayAction(AutoSpinTimeout, delegate{
		           StartSpin();
		        }));
			}
			else
			{
				ShowAllWonEffects();
				if(FirstTimeFlag)
				{
					PlayWaitingTakeWon();
				}
			}
		}		
	}


	/// <summary>
	/// Symbols are darkened only in greyscale mode, while labels are always darkened.
	/// </summary>
	private void SetDarkColor()
	{
		if(m_CheatEffectType == EEffectType.ET_Grayscale)
		{
			CSymbolGryphonTreasuresDeluxe Symbol;
			foreach (var item in m_Symbols)
			{
				Symbol = item;

				Symbol.SetDarkColor();
			}
		}


		foreach(var Line in m_PayLines)
		{
			Line.SetLabelDarkColor();
		}
	}


	/// <summary>
	/// Shows the bonus panel in its finished state, clears the free spins and offers take or risk
	/// in place of auto spin.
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


	#region  Utils

    IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);  
        _Callback();
    }


    /// <summary>
    /// Saves state and gives 0 seconds as the delay its callers wait before going on.
    /// </summary>
    private float CheckBonusGameIcon()
    {
    	SavePlayerStates();

    	return 0.0f;
	}
	

    /// <summary>
    /// Ends the bonus game when no free spins remain, otherwise starts the next one.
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
    /// Stops the earlier repeat coroutine so that only one waiting loop keeps rescheduling itself.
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


	private void PlayWaitingEffect()
	{
		if(!m_IsWaitingEnabled)
		{
			return;
		}


		//Animate buttons highlight effect
		float Delay = 0.0f;
		// Four steps over 2 seconds, at 0, 0.5, 1.0 and 1.5 seconds, alternate take and risk
		// highlights.
		int Count = 4;
		for(int i = 0; i < Count; i++)
    	{
    		Delay = (PlayWaitingEffectTime / Count) * i;
    		bool IsTakeEnabled = i % 2 == 0;
    		
    		StartCoroutine(DelayAction(Delay, delegate{
            	SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
        	}));
    	}

    	//Play sound
    	m_Audio.PlayOneShot(WaitingTakeWon);

    	//Recursion
    	m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, delegate{
            PlayWaitingEffect();
        }));
	}


	/// <summary>
	/// Sprites are reset before the flag is cleared, since SetTakeRiskButtonSprite ignores calls
	/// once waiting is off.
	/// </summary>
	private void StopWaitingEfect()
	{
		SetTakeRiskButtonSprite(true, true);
    	m_IsWaitingEnabled = false;
	}


	private void SetTakeRiskButtonSprite(bool _IsTakeEnabled, bool _IsRiskEnabled)
	{
		if(!m_IsWaitingEnabled)
		{
			return;
		}

		TakeButton.image.sprite = _IsTakeEnabled? TakeButtonEnabledSprite : TakeButtonDisabledSprite;
		RiskButton.image.sprite = _IsRiskEnabled? RiskButtonEnabledSprite : RiskButtonDisabledSprite;
	}
	#endregion


	/// <summary>
	/// Base play saves bonus state to obscured prefs and the rest through UserManager; tournament
	/// play hands everything to the tournament game.
	/// </summary>
	public override void SavePlayerStates()
	{
		if(!m_IsTournamentActive)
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
	/// Missing keys fall back to defaults; a tournament starts from DefaultCredits, bet index 0 and
	/// the tournament's own bet, win and bonus state.
	/// </summary>
	private void LoadPlayerStates()
	{
		m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive");

		if(!m_IsTournamentActive)
		{
			m_Credits = ObscuredPrefs.HasKey("Credits")? ObscuredPrefs.GetInt("Credits") : DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = ObscuredPrefs.HasKey("BetIndex")? ObscuredPrefs.GetInt("BetIndex") : DefaultBetIndex;
			m_WinSum = ObscuredPrefs.HasKey("WinSum")? ObscuredPrefs.GetInt("WinSum") : 0;
			m_IsBonusGameActive = ObscuredPrefs.HasKey("IsBonusGameActive")? ObscuredPrefs.GetBool("IsBonusGameActive") : false;
			m_BonusIconType = ObscuredPrefs.HasKey("BonusIconType")? ObscuredPrefs.GetInt("BonusIconType") : -1;
			m_BonusSpinCount = ObscuredPrefs.HasKey("BonusSpinCount")? ObscuredPrefs.GetInt("BonusSpinCount") : 0;
		}
		else
		{
			CCurrentTournamentData CurrentTournamentData = UserManager.Instance.GetCurrentTournament();
			
			m_Credits = DefaultCredits;
			m_ActivePayLinesCount = UserManager.Instance.MaxLines;
			m_BetLineIndex = 0;
			m_TournamentBet = CurrentTournamentData.m_Bet;

			m_WinSum = CurrentTournamentData.m_WinSum;
			m_IsBonusGameActive = CurrentTournamentData.m_IsBonusGameActive;
			m_BonusIconType = CurrentTournamentData.m_BonusIconType;
			m_BonusSpinCount = CurrentTournamentData.m_BonusSpinCount;

			m_TournamentGame.LoadPlayerStates(CurrentTournamentData.m_ID, CurrentTournamentData.m_Score, CurrentTournamentData.m_SpinCount, CurrentTournamentData.m_TimeLeft);
		}
	}


	/// <summary>
	/// Shows a video ad once after a bonus game, then clears the flag.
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
	/// Returns false during the 0.3 second window after the last accepted click; an accepted click
	/// restarts that window.
	/// </summary>
	private bool IsButtonClickEnabled()
	{
		if(m_ButtonDisabledTimeout < ButtonDisabledTime)
        {
            return false;
        }
        m_ButtonDisabledTimeout = 0.0f;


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
	/// A tournament that cannot continue ends auto spin and calls GameOver, except during a bonus
	/// game.
	/// </summary>
	private bool CheckTournamentsGame()
	{
		if(m_IsTournamentActive && !m_IsBonusGameActive && !m_TournamentGame.CanContinueGame())
		{
			m_IsAutoSpin = false;
			GameOver();
			
			return false;
		}

		return true;
	}


	/// <summary>
	/// Acts only once all won lines have played, every symbol has stopped and no bonus game runs;
	/// otherwise a later check ends the tournament.
	/// </summary>
	public override void OnTournamentTimeFinushed()
	{
		if(m_WonLinesIndex >= m_WonLines.Count && m_SpinedSymbolsCount <= 0 && !m_IsBonusGameActive)
		{
			CheckTournamentsGame();
		}
	}
}
