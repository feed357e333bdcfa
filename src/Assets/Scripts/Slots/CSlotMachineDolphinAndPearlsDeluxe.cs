/*
 * Runs one slot machine scene. It loads saved or tournament state, spins either the base or the
 * bonus reel set, collects the stopped symbols reel by reel, and scores pay lines and scatters. It
 * then cycles the win animations until the player takes the win, gambles it in the risk game, or
 * auto spin carries on. A spin flows StartSpin → OnSymbolFinished / OnSymbolStopped →
 * CheckPayLines → ShowAllWonEffects, with Update timing each shown line and HideWonEffect
 * advancing to the next line or entering the bonus game. Credits, bet index, line count, win sum
 * and bonus state are shared fields, and SavePlayerStates writes them after most changes.
 * LoadPlayerStates must run before Init, because Init acts on the loaded bonus and win values.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Start fetches this AudioSource into m_Audio, which plays reel, win and risk sounds; button
/// sounds use a separate source.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class CSlotMachineDolphinAndPearlsDeluxe : CSlotMachineBase
{
				/// <summary>
				/// Static, so every instance shares it; CoordToPos and both label offset methods
				/// scale by it.
				/// </summary>
				public static Vector2 CellSize = new Vector2(1.4f, 1.29f);
				/// <summary>
				/// How many label slots one cell height is split into; with the default 1.29 cell
				/// height each label step is 1.29 / 5 = 0.258 units.
				/// </summary>
				public static int LabelOnSymbol = 5;

				/// <summary>
				/// Sets both the order in which reels start spinning and the end of each pay line
				/// from which matching is read.
				/// </summary>
				public ECheckPayLinesType CheckType = ECheckPayLinesType.LeftToRight;
				/// <summary>
				/// Used only when no saved "BetIndex" key exists outside tournaments.
				/// </summary>
				public int DefaultBetIndex = 0;

				/// <summary>
				/// DefaultCredits is the balance when nothing is saved, and the fixed starting
				/// balance in every tournament.
				/// </summary>
				[Header("Game")]
				public int DefaultCredits = 1000;

				/// <summary>
				/// Both arrays must hold at least ReelsCount reels, since InitReels reads indexes 0
				/// to ReelsCount - 1 from each.
				/// </summary>
				[Header("Reels")]
				public CReelDolphinAndPearlsDeluxe[] BaseReel;
				public CReelDolphinAndPearlsDeluxe[] BonusReel;

				[Header("Spin Settings")]
				public float SpinSpeed = 0.5f;
				/// <summary>
				/// SpinTime and SpinSpeed are passed to every reel's StartSpin; ScatterSpinSpeed
				/// and ScatterSpinTime drive the extended spin after two scatters.
				/// </summary>
				public float SpinTime = 2.0f;
				public float ScatterSpinSpeed = 0.7f;
				public float ScatterSpinTime = 1.5f;
				/// <summary>
				/// Start overwrites these from UserManager. UnityEngine.Random.Range with ints
				/// excludes the maximum, so -5 and 5 give offsets from -5 to 4.
				/// </summary>
				public int RandMin = -5;
				public int RandMax = 5;
				/// <summary>
				/// A percentage: a roll from 0 to 99 at or above it makes the reel use a
				/// scatter-free offset, so a value of 2 strips scatters on 98 of 100 rolls.
				/// </summary>
				public int ChanceGetScatterInBonusGame = 2;
				/// <summary>
				/// Pause between the end of one auto spin and the start of the next.
				/// </summary>
				public float AutoSpinTimeout = 0.5f;
				public float ExitTimeout = 1.0f;

				[Header("PayLines")]
				public CPayLine PayLineBase;
				public CPayLineConfig PayLinesConfig;
				/// <summary>
				/// Reel i in spin order starts ReelDelayTime * i later; with 0.4 the fifth reel (i
				/// = 4) starts 1.6 seconds after the first.
				/// </summary>
				public float ReelDelayTime = 0.4f;

				[Header("Menu")]
				public CMenuInfo m_MenuInfo;

				[Header("UI")]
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
				/// Seconds after a manual spin starts before Update reveals the stop button.
				/// </summary>
				public float ShowStopSpinButtonTimeOut = 1.6f;

				/// <summary>
				/// Bet per line, picked by m_BetLineIndex; ignored during tournaments, where
				/// m_TournamentBet is used.
				/// </summary>
				[Header("Bets")]
				public int[] BetLineConfig;

				[Header("BonusGame")]
				public CBonusGameDolphinAndPearlsDeluxe m_BonusGame;
				/// <summary>
				/// Free spins granted each time a three-scatter win finishes its effect; added to
				/// the remaining count if the bonus game is already running.
				/// </summary>
				public int BonusSpinCount = 10;
				public float BonusSetingIconTimeout = 0.25f;
				public float BonusPlayEffectTimeout = 0.3f;

				[Header("RiskGame")]
				public CRiskGameDolphinAndPearlsDeluxe m_RiskGame;

				/// <summary>
				/// m_Reels always points at one of the two arrays below; SetCurrentReel swaps it,
				/// and spins, stops and scatter checks go through it.
				/// </summary>
				private CReelDolphinAndPearlsDeluxe[] m_Reels;
				private CReelDolphinAndPearlsDeluxe[] m_Reels_Base;
				private CReelDolphinAndPearlsDeluxe[] m_Reels_Bonus;

				private CPayLine[] m_PayLines;

				/// <summary>
				/// Grid of stopped symbols indexed [reel, row]. OnSymbolFinished fills it, and its
				/// entries stay null until symbols are reported, which is why some loops
				/// null-check.
				/// </summary>
				private CSymbolDolphinAndPearlsDeluxe[,] m_Symbols;
				/// <summary>
				/// Number of symbol stop callbacks still outstanding in the current spin; it
				/// reaches zero only when the whole spin has stopped.
				/// </summary>
				private int m_SpinedSymbolsCount;
				/// <summary>
				/// Per-reel count of finished visible symbols, reset in StartSpin; a reel is
				/// complete when its count equals SymbolsCount.
				/// </summary>
				private int[] m_SpinedReels;
				/// <summary>
				/// Per-row counters used to fan out pay line labels that share a row; each offset
				/// request advances the counter.
				/// </summary>
				private int[] m_LeftLabelPositionYOffsets;
				private int[] m_RightLabelPositionYOffsets;

				/// <summary>
				/// Won lines found by the last CheckPayLines, shown one at a time; m_WonLinesIndex
				/// is the line currently animated.
				/// </summary>
				private List<CWonLineDolphinAndPearlsDeluxe> m_WonLines;
				private int m_WonLinesIndex;
				private bool m_IsWonEffectEnabled;
				/// <summary>
				/// Grows in Update up to ButtonDisabledTime; IsButtonClickEnabled rejects clicks
				/// until it gets there.
				/// </summary>
				private float m_ButtonDisabledTimeout;
				/// <summary>
				/// A run longer than 2 but shorter than 5 cells uses the middle clip, and 5 or more
				/// uses the long clip with the extra effect.
				/// </summary>
				private int ShortWonEffectIconCount = 2;
				private int ExtraWonEffectIconCount = 5;

				private float ButtonDisabledTime = 0.3f;
				/// <summary>
				/// Display time for each line in repeat cycles; the first cycle uses each line's
				/// own show time instead.
				/// </summary>
				private float WonEffectShowSecondTime = 1.0f;
				private float WonEffectTime = 2.0f;
				private float ExtraWonEffectTime = 4.0f;
				private float ScatterEffectTime = 6.0f;
				/// <summary>
				/// m_WonEffectTime counts up in Update; when it passes m_EffectTimeout, the current
				/// line is hidden and the next one shown.
				/// </summary>
				private float m_WonEffectTime = 0;
				private float m_EffectTimeout = 0;
				private bool m_IsWonEffectShowFirstTime = true;

				/// <summary>
				/// Set by a manual spin; Update shows StopSpinButton once m_ShowStopSpinButtonTime
				/// passes ShowStopSpinButtonTimeOut.
				/// </summary>
				private bool m_CanShowStopSpinButton = false;
				private float m_ShowStopSpinButtonTime = 0.0f;
				private bool m_IsAutoSpin = false;
				/// <summary>
				/// Set when a bonus game ends and cleared by each paid spin; TryShowVideoAds shows
				/// a video only while it is set, then clears it.
				/// </summary>
				private bool m_WasBonusGamePlaing = false;
				private bool m_IsRiskGameActive = false;
				/// <summary>
				/// Scatters reported in the current spin, counted symbol by symbol as reels finish.
				/// </summary>
				private int m_ScatterCount = 0;
				/// <summary>
				/// Allows the scatter extension of the remaining reels at most once per spin;
				/// StopSpin clears it so a manual stop is not extended.
				/// </summary>
				private bool m_CanContinueSpin = false;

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
				private AudioSource m_Audio;
				/// <summary>
				/// Fetched from ButtonsAudio in Start so button sounds do not cut off reel sounds
				/// on m_Audio.
				/// </summary>
				[HideInInspector]
				public AudioSource m_ButtonsAudio;

				[Header("Audio")]
				public GameObject ButtonsAudio;
				/// <summary>
				/// Indexed by m_ScatterCount - 1, so it needs one clip for each possible scatter
				/// count on the reels.
				/// </summary>
				public List<AudioClip> Scatters;
				/// <summary>
				/// Indexed by the integer value of the symbol type; index 11 is used for lines paid
				/// on wilds alone.
				/// </summary>
				public List<AudioClip> IconsWonShort;
				public List<AudioClip> IconsWonMiddle;
				public List<AudioClip> IconsWonLong;
				public AudioClip IconsWonScatter;
				public AudioClip IconsWonScatterLong;
				public AudioClip RiskWon;
				public AudioClip RiskLost;
				public AudioClip WaitingTakeWon;
				public GameObject BonusBackgroundGroup;

				/// <summary>
				/// Bonus background music, paused while win effects play in the bonus game and
				/// resumed after a full cycle.
				/// </summary>
				private AudioSource m_BonusBackAudio;
				private bool m_IsWaitingEnabled;
				/// <summary>
				/// The rescheduling coroutine of the Take/Risk blinking, stopped before a new blink
				/// loop starts.
				/// </summary>
				private Coroutine m_WaitingCoroutine;
				private float PlayWaitingEffectTime = 2f;

				/// <summary>
				/// Never reassigned in the code here; SetGreyscaleIconMode and SetDarkColor act
				/// only while it is ET_Grayscale.
				/// </summary>
				private EEffectType m_CheatEffectType = EEffectType.ET_Grayscale;

				//Saves
				private ObscuredInt m_Credits = 0;
				/// <summary>
				/// Saved values are ObscuredInt and ObscuredBool; the code reads and writes them
				/// like plain int and bool through implicit conversions.
				/// </summary>
				private ObscuredInt m_BetLineIndex = 0;
				private ObscuredInt m_ActivePayLinesCount = 0;
				private ObscuredInt m_WinSum = 0;
				private ObscuredBool m_IsBonusGameActive = false;
				/// <summary>
				/// -1 means no bonus icon; it is stored as an int and cast back to the symbol enum
				/// in GetBonusIconType.
				/// </summary>
				private ObscuredInt m_BonusIconType = -1;
				private ObscuredInt m_BonusSpinCount = 0;
				[Header("AdsSystem")]
				public CAdsSystem m_AdsSystem;

				public GameObject DebugPanel;

				[Header("Tournament")]
				public ObscuredBool m_IsTournamentActive = false;
				public CTournamentGame m_TournamentGame;
				/// <summary>
				/// Bet per line during a tournament, loaded from the current tournament data; every
				/// bet index maps to it.
				/// </summary>
				private int m_TournamentBet = 10;

				/// <summary>
				/// Sets up the display and audio, takes the spin tuning from UserManager, sets the
				/// crypto key, then loads state before Init builds the game.
				/// </summary>
				private void Start()
				{
								if (m_AdsSystem != null)
								{
												m_AdsSystem.ShowBanners();
								}

								// Screen stays on; the frame rate is held at 10 while loading, and
								// Init raises it to 40 with vsync once setup is done.
								Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
								QualitySettings.vSyncCount = 0;
								Application.targetFrameRate = 10;

								// The four cameras are found by name and all get the same aspect;
								// a missing camera object makes this throw.
								GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
								GameObject.Find("IconsCamera").GetComponent<Camera>().aspect = DisplayAspect;
								GameObject.Find("LinesCamera").GetComponent<Camera>().aspect = DisplayAspect;
								GameObject.Find("UICamera").GetComponent<Camera>().aspect = DisplayAspect;

								m_Audio = GetComponent<AudioSource>();
								m_BonusBackAudio = BonusBackgroundGroup.GetComponent<AudioSource>();
								m_ButtonsAudio = ButtonsAudio.GetComponent<AudioSource>();

								// Server or user settings replace the inspector values for spin
								// randomness and the bonus scatter chance.
								RandMin = UserManager.Instance.SlotSpinRandMin;
								RandMax = UserManager.Instance.SlotSpinRandMax;
								ChanceGetScatterInBonusGame = UserManager.Instance.SlotChanceGetScatterInBonusGame;

								// The key must be set before LoadPlayerStates reads any
								// ObscuredPrefs value.
								ObscuredPrefs.CryptoKey = AntiCheatCryptoKey;

								LoadPlayerStates();
								Init();
				}

				/// <summary>
				/// Builds pay lines, reels and the symbol grid, wires up the sub-games and menu,
				/// and restores any bonus game or unpaid win from the last session.
				/// </summary>
				private void Init()
				{
								// Pay lines come first because UpdateBetLineControls and
								// SetBaseGameControlsVisible below read m_PayLines.
								InitPayLines();
								InitReels();
								InitSymbols();

								m_BonusGame.Init(this);
								m_RiskGame.Init(this);
								m_TournamentGame.Init(this);
								m_MenuInfo.Init(this);

								// Tournaments hide the bet and line controls, since the bet is
								// fixed there.
								SetBaseGameControlsVisible(!m_IsTournamentActive);

								// A saved bonus game with spins left resumes at once with a spin;
								// one with no spins left is dropped and the base reels are
								// restored.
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

								// A win left unclaimed outside a bonus game is credited on load;
								// for example, 1000 credits and a saved win of 40 start the
								// session with 1040 and a win of 0.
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

								// The resumed bonus spin above runs before this list exists, which
								// is why HideAllWonEffects checks m_WonLines for null.
								m_WonLines = new List<CWonLineDolphinAndPearlsDeluxe>();
								m_IsAutoSpin = false;
								m_ScatterCount = 0;

								QualitySettings.vSyncCount = 1;
								Application.targetFrameRate = 40;
				}

				/// <summary>
				/// Advances three timers each frame: the click debounce, the delayed stop-button
				/// reveal, and the win-line display cycle.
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

																m_ShowStopSpinButtonTime = 0;
																m_CanShowStopSpinButton = false;
												}
								}

								if (!m_IsWonEffectEnabled)
								{
												return;
								}

								// Moves to the next won line when the current line's timeout
								// passes; HideWonEffect resets the timer.
								m_WonEffectTime += Time.deltaTime;

								if (m_WonEffectTime > m_EffectTimeout)
								{
												HideWonEffect();
								}
				}

				/// <summary>
				/// Starts one spin. It clears effects, pays for the spin (a bonus spin, the
				/// tournament, or credits of bet × lines), starts each reel with a random offset,
				/// and saves state. For example, a bet of 2 on 10 lines takes 20 credits.
				/// </summary>
				public void StartSpin()
				{
								m_ScatterCount = 0;
								m_CanContinueSpin = true;
								m_IsWonEffectEnabled = false;
								m_WonLinesIndex = 0;
								HideAllWonEffects();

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

								// Manual base-game spins schedule the stop button and show the
								// Auto button; auto and bonus spins skip both.
								if (!m_IsAutoSpin && !m_IsBonusGameActive)
								{
												m_CanShowStopSpinButton = true;
												m_ShowStopSpinButtonTime = 0;

												AutoButton.gameObject.SetActive(true);
								}

								m_SpinedSymbolsCount = 0;
								int _ReelCount = m_Reels.Length;

								for (int i = 0; i < _ReelCount; i++)
								{
												// Right-to-left play starts the last reel first; the
												// delay below uses i, so the first reel in spin
												// order has no delay.
												int _ReelIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? i : _ReelCount - 1 - i;
												int _SpinOffset = UnityEngine.Random.Range(RandMin, RandMax);
												if (m_IsBonusGameActive)
												{
																// In the bonus game most spins replace the offset
																// with one the reel reports as scatter-free, which
																// keeps retriggers rare.
																if (UnityEngine.Random.Range(0, 100) >= ChanceGetScatterInBonusGame)
																{
																				_SpinOffset = m_Reels[_ReelIndex].GetSpinOffsetWithoutScatter(_SpinOffset);
																}
												}
												// The counts returned by the reels are summed;
												// OnSymbolStopped decrements the total once per call
												// and scores the spin when it reaches zero.
												m_SpinedSymbolsCount += m_Reels[_ReelIndex].StartSpin(SpinTime, SpinSpeed, ReelDelayTime * i, _SpinOffset);
												m_SpinedReels[i] = 0;
								}

								UpdateBetLineControls();

								// Saving after the charge and the bonus spin decrement means a
								// restart mid-spin does not refund or repeat the spin.
								SavePlayerStates();

								if (!m_IsBonusGameActive)
								{
												m_Audio.PlayOneShot(ReelSpin);
								}
				}

				/// <summary>
				/// Stops sound and all reels at once, hides the stop button and disables the
				/// scatter extension for this spin.
				/// </summary>
				public void StopSpin()
				{
								m_Audio.Stop();

								StopSpinButton.gameObject.SetActive(false);
								m_CanShowStopSpinButton = false;

								m_CanContinueSpin = false;
								foreach (CReelDolphinAndPearlsDeluxe Reel in m_Reels)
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
								return m_WinSum;
				}

				public int GetBet()
				{
								return GetBetByIndex(m_BetLineIndex);
				}

				/// <summary>
				/// Outside tournaments this indexes BetLineConfig, so BetIndex must be within its
				/// range; in a tournament the index is ignored.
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

				public void SetBonusIconType(ESymbolTypeDolphinAndPearlsDeluxe _BonusType)
				{
								m_BonusIconType = (int)_BonusType;
				}

				public ESymbolTypeDolphinAndPearlsDeluxe GetBonusIconType()
				{
								return (ESymbolTypeDolphinAndPearlsDeluxe)(int)m_BonusIconType;
				}

				public int GetBonusSpinCount()
				{
								return m_BonusSpinCount;
				}

				/// <summary>
				/// Initialises both reel sets with their indexes, parents them to this object,
				/// moves each to a random start, then shows the set matching the loaded bonus flag.
				/// </summary>
				private void InitReels()
				{
								m_Reels_Base = new CReelDolphinAndPearlsDeluxe[CSlotMachineBase.ReelsCount];
								m_Reels_Bonus = new CReelDolphinAndPearlsDeluxe[CSlotMachineBase.ReelsCount];
								m_SpinedReels = new int[CSlotMachineBase.ReelsCount];
								for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
								{
												CReelDolphinAndPearlsDeluxe _Reel = BaseReel[i];
												_Reel.Init(this, i);
												_Reel.GetComponent<Transform>().SetParent(transform);
												_Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
												m_Reels_Base[i] = _Reel;
								}

								for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
								{
												CReelDolphinAndPearlsDeluxe _Reel = BonusReel[i];
												_Reel.Init(this, i);
												_Reel.GetComponent<Transform>().SetParent(transform);
												_Reel.MoveOn(UnityEngine.Random.Range(RandMin, RandMax));
												m_Reels_Bonus[i] = _Reel;
								}

								SetCurrentReel(m_IsBonusGameActive);
				}

				/// <summary>
				/// Switches m_Reels and hides every symbol object of the other set, so only one
				/// reel set is visible and spun.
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

				private void SetVisibleStatusReel(CReelDolphinAndPearlsDeluxe[] ReelList, bool IsVisible)
				{
								foreach (CReelDolphinAndPearlsDeluxe reel in ReelList)
								{
												foreach (CSymbolDolphinAndPearlsDeluxe symbol in reel.m_Symbols)
												{
																symbol.gameObject.SetActive(IsVisible);
												}
								}
				}

				/// <summary>
				/// Resets the label offset counters and creates one pay line instance per
				/// configured line, each built from its color and cells.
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

								int _PayLinesCount = PayLinesConfig.GetLinesCount();
								m_PayLines = new CPayLine[_PayLinesCount];
								for (int i = 0; i < _PayLinesCount; i++)
								{
												CPayLine _PayLine = UnityEngine.Object.Instantiate<CPayLine>(PayLineBase);
												_PayLine.Init(this, i, _PayLinesCount, PayLinesConfig.GetLineColor(i), PayLinesConfig.GetLineCells(i), false, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
												_PayLine.GetComponent<Transform>().SetParent(transform);
												m_PayLines[i] = _PayLine;
								}
				}

				/// <summary>
				/// Builds a separate pay line through the given scatter cells with the scatter
				/// color; a new instance is made for each scatter win.
				/// </summary>
				private CPayLine CreateScatterLine(List<Vector2> _Cells)
				{
								CPayLine _PayLine = UnityEngine.Object.Instantiate<CPayLine>(PayLineBase);
								_PayLine.Init(this, 0, 0, PayLinesConfig.GetScatterColor(), _Cells.ToArray(), true, PayLinesConfig.LeftLabelX, PayLinesConfig.RighLabelX, true, true);
								_PayLine.GetComponent<Transform>().SetParent(transform);
								return _PayLine;
				}

				/// <summary>
				/// Only allocates the grid; its cells are filled as symbols finish.
				/// </summary>
				private void InitSymbols()
				{
								m_Symbols = new CSymbolDolphinAndPearlsDeluxe[CSlotMachineBase.ReelsCount, CSlotMachineBase.SymbolsCount];
				}

				/// <summary>
				/// Records a finished symbol. Calls for rows outside 0 to SymbolsCount - 1 are
				/// ignored. When a reel's last visible symbol arrives, it plays a scatter or stop
				/// sound and may extend the spin of the later reels.
				/// </summary>
				public void OnSymbolFinished(int _ReelIndex, int _SymbolIndex, CSymbolDolphinAndPearlsDeluxe _Symbol)
				{
								if (_SymbolIndex >= 0 && _SymbolIndex < CSlotMachineBase.SymbolsCount)
								{
												m_Symbols[_ReelIndex, _SymbolIndex] = _Symbol;
												m_SpinedReels[_ReelIndex] += 1;

												if (_Symbol.GetSymbolType() == ESymbolTypeDolphinAndPearlsDeluxe.ST_SCATTER)
												{
																m_ScatterCount += 1;
												}

												int _ReelCount = m_Reels.Length;

												// This reel is complete once it has reported every
												// visible row.
												if (m_SpinedReels[_ReelIndex] == CSlotMachineBase.SymbolsCount)
												{
																bool _CanPlayScatter = false;
																for (int i = 0; i < CSlotMachineBase.SymbolsCount; i++)
																{
																				if (m_Symbols[_ReelIndex, i].GetSymbolType() == ESymbolTypeDolphinAndPearlsDeluxe.ST_SCATTER)
																				{
																								_CanPlayScatter = true;
																								break;
																				}																				
																}

																// Continues only if enough reels remain to reach 3
																// scatters. With 5 reels, 1 scatter after reel 1
																// gives 1 + 5 - 1 - 1 = 4, which passes; 0 scatters
																// after reel 3 give 0 + 5 - 3 - 1 = 1, which fails.
																bool _CanContinueScatter = (m_ScatterCount + _ReelCount - _ReelIndex - 1 < 3) ? false : true;
																bool _PlayScatter = _CanPlayScatter && _CanContinueScatter;
																// When this reel holds a scatter, m_ScatterCount is
																// at least 1, so the Scatters index is at least 0.
																AudioClip _Audio = _PlayScatter ? Scatters[m_ScatterCount - 1] : ReelStop;

																m_Audio.PlayOneShot(_Audio);

																// Two scatters on a reel before the last slow the
																// remaining reels; the bonus spin sound starts after
																// the scatter clip, and each later reel waits half a
																// ScatterSpinTime longer (1.5, 2.25, 3.0 seconds by
																// default).
																if (m_CanContinueSpin && m_ScatterCount >= 2 && _ReelIndex < _ReelCount - 1)
																{
																				StartCoroutine(DelayAction(_Audio.length, () =>
																				{
																								m_Audio.Stop();
																								m_Audio.PlayOneShot(ReelSpinBonus);
																				}));

																				float _Delay = ScatterSpinTime;
																				for (int i = _ReelIndex; i < _ReelCount - 1; i++)
																				{
																								m_Reels[i + 1].СontinueSpin(_Delay, ScatterSpinSpeed);
																								_Delay = _Delay + ScatterSpinTime / 2;
																				}

																				m_CanContinueSpin = false;
																}
												}
								}
				}

				/// <summary>
				/// Counts down outstanding symbol stops; the last one waits for the reel stop clip
				/// to finish, then scores the spin and hides the stop button.
				/// </summary>
				public void OnSymbolStopped(int _ReelIndex, int _SymbolIndex, CSymbolDolphinAndPearlsDeluxe _Symbol)
				{
								m_SpinedSymbolsCount -= 1;

								if (m_SpinedSymbolsCount > 0)
								{
												return;
								}

								m_Audio.Stop();

								StartCoroutine(DelayAction(ReelStop.length, () =>
								{
												CheckPayLines();

												StopSpinButton.gameObject.SetActive(false);
												m_CanShowStopSpinButton = false;
								}));
				}

				/// <summary>
				/// Called when the bonus panel closes. A finished bonus game waits for Take or
				/// Risk; otherwise the next bonus spin starts, after the zero delay from
				/// CheckBonusGameIcon when a bonus game was already running.
				/// </summary>
				public void OnHidedBonusPanel(bool _IsBonusGameActive, bool _IsBonusGameFinished)
				{
								bool _WasBonusGamePlaing = _IsBonusGameActive;
								// Saved right away so a restart after the panel closes resumes or
								// ends the bonus game correctly.
								m_IsBonusGameActive = !_IsBonusGameFinished;
								SavePlayerStates();
								m_IsWonEffectEnabled = false;
								m_WonLinesIndex = 0;
								HideAllWonEffects();
								m_IsAutoSpin = false;

								if (_IsBonusGameFinished)
								{
												m_WasBonusGamePlaing = true;

												SetBonusIconType(ESymbolTypeDolphinAndPearlsDeluxe.ST_INVALID);

												PlayWaitingTakeWon();
								}
								else
								{
												if (_WasBonusGamePlaing)
												{
																float _Delay = CheckBonusGameIcon();
																StartCoroutine(DelayAction(_Delay, () =>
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

				/// <summary>
				/// Blocks Take and Risk while a risk card is resolving.
				/// </summary>
				public void OnRiskGameCardSelected()
				{
								TakeButton.interactable = false;
								RiskButton.interactable = false;
				}

				/// <summary>
				/// A loss clears the win and leaves only the close button. A win doubles it, for
				/// example 40 becomes 80. A dead heat keeps the win and returns to waiting for Take
				/// or Risk.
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
																// Win sum is not changed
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
				/// Once the risk panel is gone, the bet and lines may need lowering to fit the
				/// credits, and a tournament may be over.
				/// </summary>
				public void OnRiskGameHided()
				{
								CheckCredits();
								CheckTournamentsGame();
				}

				/// <summary>
				/// The scene load waits ExitTimeout seconds so the back sound can play, and banners
				/// are shut down first.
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

				public override void ExitToFreeCredits()
				{
								m_ButtonsAudio.PlayOneShot(BackClose);

								StartCoroutine(DelayAction(ExitTimeout, () =>
								{
												if (m_AdsSystem != null)
												{
																m_AdsSystem.Shutdown();
												}

												// Records this slot's scene name so the free-credits
												// scene can return to it.
												UserManager.Instance.SetPreviorsScene("Slot1");
												SceneManager.LoadScene("FreeCredits");
								}));
				}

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
				/// These four only pass the new value along; the setters reject out-of-range values
				/// and debounce clicks.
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
				/// Opens the bonus panel with a single spin; ShowPanel gets the old flag, so a
				/// base-game call counts as a fresh bonus start.
				/// </summary>
				public void OnCheatBonusButtonClick()
				{
								m_BonusSpinCount = 1;
								m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
								if (m_IsTournamentActive)
								{
												if (!m_IsBonusGameActive)
												{
																m_TournamentGame.SetUIVisible(false, true);
												}
								}
								m_IsBonusGameActive = true;
				}

				public void OnCheatSwitchEffectButtonClick()
				{
            DebugPanel.SetActive(!DebugPanel.activeSelf);
				}

				/// <summary>
				/// Stops the win effects before opening the info menu, then refreshes its pay table
				/// for the current bet and lines.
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
				/// Turns on auto spin; the next StartSpin comes from the end of the current win
				/// cycle or from CheckPayLines when nothing was won.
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
				/// Leaves auto spin. If win effects are still running, the manual Take/Risk/Spin
				/// controls are restored; otherwise the Auto button returns.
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
				/// Takes the win; an open risk game is closed first so the doubled or kept amount
				/// is what gets credited.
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
				/// Opens the risk game and stops the win effects and the blinking so the panel
				/// stays in control of the buttons.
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
				/// Closes the risk game and resets the Take and Risk buttons to hidden but
				/// interactable for the next win.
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
				/// Adds the win to credits and clears it. The sound, save and tournament score run
				/// only for a positive win, then affordability and tournament end are checked.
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

								CheckCredits();

								CheckTournamentsGame();
				}

				/// <summary>
				/// Steps the bet index down until bet × lines fits credits plus win, then the line
				/// count down until it fits. It returns false and ends the game when no line count
				/// does. Example: 30 credits, bets 1, 2, 5, 10 at index 3 and 10 lines: 100 and 50
				/// exceed 30, 20 fits, so index 1 with 10 lines remains.
				/// </summary>
				private bool CheckCredits()
				{
								if (m_IsTournamentActive)
								{
												return true;
								}

								bool _IsGameOver = false;

								int _TakenCredits = m_Credits + m_WinSum;

								for (int i = m_BetLineIndex; i >= 0; i--)
								{
												// Index 0 is accepted even when unaffordable, so the
												// index never goes below the first bet.
												if (GetBetByIndex(i) * m_ActivePayLinesCount <= _TakenCredits || i == 0)
												{
																m_BetLineIndex = i;
																break;
												}
								}

								for (int i = m_ActivePayLinesCount; i >= 1; i--)
								{
												if (GetBet() * i <= _TakenCredits)
												{
																m_ActivePayLinesCount = i;
																_IsGameOver = true;
																break;
												}
								}

								UpdateBetLineControls();

								if (!_IsGameOver)
								{
												GameOver();
												return false;
								}

								return true;
				}

				/// <summary>
				/// Disables every game control, then shows the game-over menu, or in a tournament
				/// ends it and shows the final score.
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
				/// Changes the active line count within 1 to the number of pay lines, redraws the
				/// active lines, updates the controls and saves. Debounced like the other buttons.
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

								for (int i = 0; i < m_ActivePayLinesCount; i++) { m_PayLines[i].HideLine(); }
								m_ActivePayLinesCount = _Count;
								for (int i = 0; i < m_ActivePayLinesCount; i++) { m_PayLines[i].ShowLine(m_MenuInfo.isActiveAndEnabled); }

								UpdateBetLineControls();
								TryUpdateMenuInfo();

								m_ButtonsAudio.PlayOneShot(Lines);

								SavePlayerStates();
				}

				/// <summary>
				/// Changes the bet index within BetLineConfig's range, clears win effects,
				/// refreshes the controls and saves.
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

								SavePlayerStates();
				}

				/// <summary>
				/// Refreshes bet texts and enables the +/- buttons only between spins with no
				/// pending win, bonus, risk or auto spin. Each increase must stay affordable: with
				/// 18 credits, bet 2 and 8 lines, a ninth line costs 18 and is allowed.
				/// </summary>
				private void UpdateBetLineControls()
				{
								BetText.text = (GetBet() * m_ActivePayLinesCount).ToString();
								LinesText.text = m_ActivePayLinesCount.ToString();
								BetLineText.text = GetBet().ToString();

								bool CanAddPayLine = (m_ActivePayLinesCount < m_PayLines.Length) ? (!(GetBet() * (m_ActivePayLinesCount + 1) > (int)m_Credits)) : false;
								bool CanIncreaseBetLine = (m_BetLineIndex < BetLineConfig.Length - 1) ? (!(GetBetByIndex(m_BetLineIndex + 1) * m_ActivePayLinesCount > (int)m_Credits)) : false;
								bool CanShowPaylinesControls = !m_IsAutoSpin && !m_IsBonusGameActive && !m_IsWonEffectEnabled && !m_IsRiskGameActive && m_SpinedSymbolsCount <= 0 && m_WinSum == 0;

								IncLinesButton.interactable = CanShowPaylinesControls && CanAddPayLine;
								IncBetLineButton.interactable = CanShowPaylinesControls && CanIncreaseBetLine;
								DecLinesButton.interactable = CanShowPaylinesControls && m_ActivePayLinesCount > 1;
								DecBetLineButton.interactable = CanShowPaylinesControls && m_BetLineIndex > 0;

								// Lines beyond the active count are always hidden here, so only
								// active lines can stay drawn.
								for (int i = m_ActivePayLinesCount; i < m_PayLines.Length; i++)
								{
												m_PayLines[i].HideLine();
								}
				}

				/// <summary>
				/// Shows or hides the bet, line and balance UI; hiding also hides every pay line.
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
												for (int i = 0; i < m_PayLines.Length; ++i)
												{
																m_PayLines[i].HideLine();
												}
								}
				}

				/// <summary>
				/// Updates the pay table only while the info menu is open.
				/// </summary>
				private void TryUpdateMenuInfo()
				{
								if (!m_MenuInfo.isActiveAndEnabled)
								{
												return;
								}

								m_MenuInfo.GetPayTableInfo().UpdatePayInfoControls(GetBet(), m_ActivePayLinesCount);
				}

				/// <summary>
				/// Converts a [reel, row] cell into a local position centred on the grid.
				/// ReelsCount / 2 is integer division, so with five reels column 0 maps to x = -2 ×
				/// 1.4 = -2.8.
				/// </summary>
				public override Vector2 CoordToPos(Vector2 _Coord)
				{
								Vector2 _Pos = new Vector2((_Coord.x - CSlotMachineBase.ReelsCount / 2) * CellSize.x, (_Coord.y - CSlotMachineBase.SymbolsCount / 2) * CellSize.y);
								return _Pos;
				}

				/// <summary>
				/// Each call hands out the next label slot for the row, alternating around the
				/// centre. Successive counters 0, 1, 2, 3, 4 give 0, -1, +1, -2, +2 steps.
				/// </summary>
				public override float GetLeftLabelPositionYOffset(int _SymbolIndex)
				{
								float _StepY = CellSize.y / LabelOnSymbol;
								int _Offset = m_LeftLabelPositionYOffsets[_SymbolIndex];
								m_LeftLabelPositionYOffsets[_SymbolIndex] = _Offset + 1;

								// Odd counters become negative: 1 becomes -2, and integer division
								// by 2 gives -1.
								if (_Offset % 2 != 0)
								{
												_Offset = -_Offset - 1;
								}

								return (_Offset / 2) * _StepY;
				}

				/// <summary>
				/// Mirrors the left-label method with its own counters, so labels on each side are
				/// fanned out independently.
				/// </summary>
				public override float GetRightLabelPositionYOffset(int _SymbolIndex)
				{
								float _StepY = CellSize.y / LabelOnSymbol;
								int _Offset = m_RightLabelPositionYOffsets[_SymbolIndex];
								m_RightLabelPositionYOffsets[_SymbolIndex] = _Offset + 1;

								if (_Offset % 2 != 0)
								{
												_Offset = (_Offset * -1) - 1;
								}

								return (_Offset / 2) * _StepY;
				}

				/// <summary>
				/// Scores every active pay line and the scatters against m_Symbols. It adds the
				/// payouts to m_WinSum, saves, and then shows the win effects or moves on to the
				/// next bonus or auto spin.
				/// </summary>
				private void CheckPayLines()
				{
								// Every payout in the bonus game is tripled.
								int _BonusFlag = IsBonusGameActive() ? 3 : 1;

								m_WonLinesIndex = 0;
								m_IsWonEffectEnabled = false;
								m_WonLines.Clear();

								for (int i = 0; i < m_ActivePayLinesCount; i++)
								{
												List<int> _StartReelIndexes = new List<int>();
												List<CSymbolDolphinAndPearlsDeluxe> _StartSymbols = new List<CSymbolDolphinAndPearlsDeluxe>();

												List<int> _ExtraReelIndexes = new List<int>();
												List<CSymbolDolphinAndPearlsDeluxe> _ExtraSymbols = new List<CSymbolDolphinAndPearlsDeluxe>();

												Vector2[] _PayLineCells = PayLinesConfig.GetLineCells(i);
												// The run is read from the first cell in
												// left-to-right mode or from the last cell in
												// right-to-left mode.
												int _CheckIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? 0 : _PayLineCells.Length - 1;
												bool _IsExtraLine = false;
												CSymbolDolphinAndPearlsDeluxe _StartSymbol = m_Symbols[(int)_PayLineCells[_CheckIndex].x, (int)_PayLineCells[_CheckIndex].y];
												ESymbolTypeDolphinAndPearlsDeluxe _PrevSymbolType = _StartSymbol.GetSymbolType();
												// A leading wild leaves the matching type open
												// (ST_INVALID), so the first non-wild symbol in the
												// run sets it.
												ESymbolTypeDolphinAndPearlsDeluxe _ActiveType = (_PrevSymbolType == ESymbolTypeDolphinAndPearlsDeluxe.ST_WILD) ? ESymbolTypeDolphinAndPearlsDeluxe.ST_INVALID : _PrevSymbolType;

												_StartReelIndexes.Add(_CheckIndex);
												_StartSymbols.Add(_StartSymbol);
												// A second, wild-only run is tracked alongside,
												// because wilds alone may pay more than the run they
												// complete.
												if (_PrevSymbolType == ESymbolTypeDolphinAndPearlsDeluxe.ST_WILD)
												{
																_ExtraReelIndexes.Add(_CheckIndex);
																_ExtraSymbols.Add(_StartSymbol);
																_IsExtraLine = true;
												}

												for (int j = 1; j < _PayLineCells.Length; j++)
												{
																int _CurrentIndex = (CheckType == ECheckPayLinesType.LeftToRight) ? j : (_CheckIndex - j);
																CSymbolDolphinAndPearlsDeluxe _CurrentSymbol = m_Symbols[(int)_PayLineCells[_CurrentIndex].x, (int)_PayLineCells[_CurrentIndex].y];
																ESymbolTypeDolphinAndPearlsDeluxe _CurrentSymbolType = _CurrentSymbol.GetSymbolType();

																// A scatter ends every line run, including one that
																// starts with a scatter.
																if (_CurrentSymbolType == ESymbolTypeDolphinAndPearlsDeluxe.ST_SCATTER || _ActiveType == ESymbolTypeDolphinAndPearlsDeluxe.ST_SCATTER)
																{
																				break;
																}

																// The run stops at the first symbol that is neither
																// wild nor the active type.
																if (_ActiveType != ESymbolTypeDolphinAndPearlsDeluxe.ST_INVALID && _ActiveType != _CurrentSymbolType && _CurrentSymbolType != ESymbolTypeDolphinAndPearlsDeluxe.ST_WILD)
																{
																				break;
																}

																// _StartSymbol becomes the latest non-wild symbol,
																// whose cost table prices the run; any wild marks
																// the run for the double payout.
																if (_CurrentSymbolType != ESymbolTypeDolphinAndPearlsDeluxe.ST_WILD)
																{
																				_ActiveType = _CurrentSymbolType;
																				_StartSymbol = _CurrentSymbol;
																}
																else
																{
																				_IsExtraLine = true;
																}

																_StartReelIndexes.Add(_CurrentIndex);
																_StartSymbols.Add(_CurrentSymbol);

																// The count equals j only if every earlier cell was
																// wild, so the wild-only run grows only while it is
																// unbroken from the start.
																if (_CurrentSymbolType == ESymbolTypeDolphinAndPearlsDeluxe.ST_WILD && _ExtraReelIndexes.Count == j)
																{
																				_ExtraReelIndexes.Add(_CurrentIndex);
																				_ExtraSymbols.Add(_CurrentSymbol);
																}
																
												}
												// A line with no wilds has an extra count of 0
												// against a minimum of the reel count, so only the
												// main run can qualify.
												int _StartCellCount = _StartReelIndexes.Count;
												int _MinCellSize = _StartSymbol.GetMinSize();
												int _ExtraCellCount = _ExtraReelIndexes.Count;
												int _MinExtraCellSize = GetReelsCount();
												if (_ExtraCellCount != 0)
												{
																_MinExtraCellSize = _ExtraSymbols[0].GetMinSize();
												}
												// The line pays nothing when both runs are shorter
												// than their symbol's minimum size.
												if (_StartCellCount < _MinCellSize && _ExtraCellCount < _MinExtraCellSize)
												{
																continue;
												}

												// Example: a cost of 10 for the run, a bet of 2 and
												// one wild in the run give 10 × 2 × 2 × 1 = 40, or
												// 120 in the bonus game.
												int _ExtraCellFlag = _IsExtraLine ? 2 : 1;
												int _StartLineCost = _StartSymbol.GetCost(_StartCellCount) * GetBet() * _ExtraCellFlag * _BonusFlag;
												int _ExtraLineCost = 0;
												if (_ExtraCellCount != 0)
												{
																_ExtraLineCost = _ExtraSymbols[0].GetCost(_ExtraCellCount) * GetBet() * _BonusFlag;
												}
												// Whichever run pays more is recorded; on a tie the
												// wild-only run wins.
												if (_StartLineCost > _ExtraLineCost)
												{
																float _WonEffectTime = this.WonEffectTime;
																EWonType _WonType = EWonType.WT_BASE;
																// An all-wild run never sets a type, so the wild
																// type selects its sound clip.
																if (_ActiveType == ESymbolTypeDolphinAndPearlsDeluxe.ST_INVALID) _ActiveType = ESymbolTypeDolphinAndPearlsDeluxe.ST_WILD;
																AudioClip _IconWonClip = IconsWonShort[(int)_ActiveType];

																// With the default thresholds, 3 or 4 cells use the
																// middle clip, and 5 or more switch to the long
																// clip, the extra effect and ExtraWonEffectTime.
																if (_StartCellCount > ShortWonEffectIconCount && _StartCellCount < ExtraWonEffectIconCount)
																{
																				_WonEffectTime = this.WonEffectTime;
																				_WonType = EWonType.WT_BASE;
																				_IconWonClip = IconsWonMiddle[(int)_ActiveType];
																}
																else if (_StartCellCount >= ExtraWonEffectIconCount)
																{
																				_WonEffectTime = ExtraWonEffectTime;
																				_WonType = EWonType.WT_EXTRA;
																				_IconWonClip = IconsWonLong[(int)_ActiveType];
																}

																// Grayscales the grid only for the first won line,
																// while m_WonLines is still empty.
																SetGreyscaleIconMode();
																foreach (CSymbolDolphinAndPearlsDeluxe _Symbol in _StartSymbols)
																{
																				_Symbol.ShowWonEffect(_WonType);
																}

																m_WonLines.Add(new CWonLineDolphinAndPearlsDeluxe(_StartLineCost, m_PayLines[i], _StartReelIndexes, _StartSymbols, _WonEffectTime, _WonType, m_Audio, _IconWonClip));
																m_WinSum += _StartLineCost;
												}
												else
												{
																SetGreyscaleIconMode();
																// Index 11 of each clip list is the sound for
																// wild-only lines, picked by the same length
																// thresholds.
																AudioClip _IconWonClip = IconsWonShort[11];

																if (_ExtraCellCount > ShortWonEffectIconCount && _ExtraCellCount < ExtraWonEffectIconCount)
																{
																				_IconWonClip = IconsWonMiddle[11];
																}
																else if (_ExtraCellCount >= ExtraWonEffectIconCount)
																{
																				_IconWonClip = IconsWonLong[11];
																}

																foreach (CSymbolDolphinAndPearlsDeluxe _Symbol in _StartSymbols)
																{
																				_Symbol.ShowWonEffect(EWonType.WT_BASE);
																}

																m_WonLines.Add(new CWonLineDolphinAndPearlsDeluxe(_ExtraLineCost, m_PayLines[i], _ExtraReelIndexes, _ExtraSymbols, WonEffectTime, EWonType.WT_BASE, m_Audio, _IconWonClip));
																m_WinSum += _ExtraLineCost;
												}
								}

								// Scatters pay anywhere on the grid; _ScatterReelIndex ends up as
								// the total number of scatters found.
								List<Vector2> _ScatterCells = new List<Vector2>();
								List<int> _ScatterReelIndexes = new List<int>();
								List<CSymbolDolphinAndPearlsDeluxe> _ScatterSymbols = new List<CSymbolDolphinAndPearlsDeluxe>();
								int _ScatterReelIndex = 0;
								for (int i = 0; i < CSlotMachineBase.ReelsCount; i++)
								{
												for (int j = 0; j < CSlotMachineBase.SymbolsCount; j++)
												{
																CSymbolDolphinAndPearlsDeluxe _Symbol = m_Symbols[i, j];
																if (_Symbol.GetSymbolType() != ESymbolTypeDolphinAndPearlsDeluxe.ST_SCATTER)
																{
																				continue;
																}
																_ScatterCells.Add(new Vector2(i, j));
																_ScatterSymbols.Add(_Symbol);
																_ScatterReelIndexes.Add(_ScatterReelIndex++);
												}
								}
								// Checks the first scatter's minimum size against the count, so
								// fewer scatters than that pay nothing.
								if (_ScatterSymbols.Count > 0 && _ScatterSymbols[0].GetMinSize() <= _ScatterReelIndex)
								{
												SetGreyscaleIconMode();

												CPayLine _ScatterLine = CreateScatterLine(_ScatterCells);
												// Scatters pay on the total bet: cost × bet × active
												// lines, tripled in the bonus game.
												int _ScatterCost = _ScatterSymbols[0].GetCost(_ScatterReelIndex) * GetBet() * m_ActivePayLinesCount * _BonusFlag;
												AudioClip _ScatterIconsWonClip = (_ScatterReelIndex >= 3) ? IconsWonScatterLong : IconsWonScatter;
												// Three or more scatters give a WT_SCATTER line,
												// which opens the bonus game when its effect ends,
												// so Take and Risk are blocked until then.
												if (_ScatterReelIndex >= 3)
												{
																m_WonLines.Add(new CWonLineDolphinAndPearlsDeluxe(_ScatterCost, _ScatterLine, _ScatterReelIndexes, _ScatterSymbols, ScatterEffectTime, EWonType.WT_SCATTER, m_Audio, _ScatterIconsWonClip));

																TakeButton.interactable = false;
																RiskButton.interactable = false;
												}
												else
												{
																m_WonLines.Add(new CWonLineDolphinAndPearlsDeluxe(_ScatterCost, _ScatterLine, _ScatterReelIndexes, _ScatterSymbols, ScatterEffectTime, EWonType.WT_BASE, m_Audio, _ScatterIconsWonClip));

																foreach (CSymbolDolphinAndPearlsDeluxe _Symbol in _ScatterSymbols)
																{
																				_Symbol.ShowWonEffect(EWonType.WT_BASE);
																}
												}
												m_WinSum += _ScatterCost;
								}



								WinText.text = m_WinSum.ToString();

								SetTournamentsWin(m_WinSum);

								SavePlayerStates();

								// Outside tournaments, a spin that leaves the bet unaffordable
								// ends the game here, before any effects play.
								if (!m_IsTournamentActive && !CheckCredits())
								{
												return;
								}

								if (m_IsBonusGameActive)
								{
												m_BonusGame.SetWinText(m_WinSum);
								}

								// A losing tournament spin that leaves the tournament unable to
								// continue stops here; CheckTournamentsGame has already shown game
								// over.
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
												// With nothing won, a bonus spin moves straight to
												// the next spin or to the bonus end, and an auto
												// spin takes the empty win and schedules the next
												// spin.
												if (m_IsBonusGameActive)
												{
																float _Delay = CheckBonusGameIcon();
																StartCoroutine(DelayAction(_Delay, () =>
												{
																				OnBonusEffectFinished();
												}));

												}
												else if (m_IsAutoSpin)
												{
																TakeWin();

																StartCoroutine(DelayAction(AutoSpinTimeout, () =>
																{
																				StartSpin();
																}));
												}
								}
				}

				/// <summary>
				/// Grays every placed symbol, but only for the first won line and only in grayscale
				/// mode.
				/// </summary>
				private void SetGreyscaleIconMode()
				{
								if (m_CheatEffectType != EEffectType.ET_Grayscale)
								{
												return;
								}

								if (m_WonLines.Count != 0)
								{
												return;
								}

								foreach (CSymbolDolphinAndPearlsDeluxe _Symbol in m_Symbols)
								{
												if (_Symbol != null)
												{
																_Symbol.SetGrayScaleMode();
												}
								}
				}

				/// <summary>
				/// Restarts the win cycle from the first won line and pauses the bonus music while
				/// it plays.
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
				/// Stops sounds and clears outlines, label colors, symbol highlights and every won
				/// line's effect.
				/// </summary>
				private void HideAllWonEffects()
				{
								if (m_Audio.isPlaying)
								{
												m_Audio.Stop();
								}

								foreach (CPayLine _PayLine in m_PayLines)
								{
												_PayLine.HideOutLines();
												_PayLine.SetLabelBaseColor();
								}

								foreach (CSymbolDolphinAndPearlsDeluxe _Symbol in m_Symbols)
								{
												if (_Symbol != null)
												{
																_Symbol.SetBaseColor();
																_Symbol.HideWonEffect();
												}
								}

								if (m_WonLines != null)
								{
												foreach (CWonLineDolphinAndPearlsDeluxe _WonLine in m_WonLines)
												{
																_WonLine.HideWonEffect(false);
												}
								}
				}

				/// <summary>
				/// Darkens the grid and shows the current won line. The first cycle uses the line's
				/// own show time and later cycles use WonEffectShowSecondTime. A scatter line first
				/// clears any other symbol highlights.
				/// </summary>
				private void ShowWonEffect()
				{
								SetDarkColor();

								CWonLineDolphinAndPearlsDeluxe _WonLine = m_WonLines[m_WonLinesIndex];
								m_EffectTimeout = (m_IsWonEffectShowFirstTime ? _WonLine.GetShowTime() : WonEffectShowSecondTime);
								if (_WonLine.IsScatter())
								{
												foreach (CSymbolDolphinAndPearlsDeluxe _Symbol in m_Symbols)
												{
																_Symbol.HideWonEffect();
												}
								}

								_WonLine.ShowWonEffect(m_IsWonEffectShowFirstTime);
				}

				/// <summary>
				/// Hides the current line and shows the next. At the end of a cycle it either opens
				/// the bonus game for a scatter trigger, continues the bonus or auto spin, or
				/// repeats the cycle for a manual player.
				/// </summary>
				private void HideWonEffect()
				{
								m_WonEffectTime = 0;

								bool _IsScatter = m_WonLines[m_WonLinesIndex].IsScatter();
								m_WonLines[m_WonLinesIndex].HideWonEffect(false);

								m_WonLinesIndex++;
								if (m_WonLinesIndex < m_WonLines.Count)
								{
												ShowWonEffect();
								}
								else
								{
												m_IsWonEffectEnabled = false;

												// The waiting blink and sound start only after the
												// first full cycle, not on every repeat.
												bool _PlayWaitingSound = m_IsWonEffectShowFirstTime;
												m_IsWonEffectShowFirstTime = false;

												m_WonLinesIndex = 0;

												foreach (CPayLine _PayLine in m_PayLines)
												{
																_PayLine.HideOutLines();
																_PayLine.SetLabelBaseColor();
												}

												if (m_IsBonusGameActive)
												{
																m_BonusBackAudio.Play();
												}

												// Checks the last line shown, so a qualifying
												// scatter line, which is added after all pay lines,
												// triggers the bonus.
												if (_IsScatter)
												{
																SetDarkColor();

																if (!m_IsBonusGameActive)
																{
																				// A new bonus game gets BonusSpinCount spins, and a
																				// retrigger adds them: 3 spins left plus 10 gives
																				// 13.
																				m_BonusSpinCount = BonusSpinCount;
																}
																else
																{
																				m_BonusSpinCount += BonusSpinCount;
																}

																m_BonusGame.ShowPanel(m_IsBonusGameActive, false);
																if (m_IsTournamentActive)
																{
																				if (!m_IsBonusGameActive)
																				{
																								m_TournamentGame.SetUIVisible(false, true);
																				}
																}
																m_IsBonusGameActive = true;

																SavePlayerStates();
												}
												else
												{
																if (m_IsBonusGameActive)
																{
																				float _Delay = CheckBonusGameIcon();
																				StartCoroutine(DelayAction(_Delay, () =>
																{
																								OnBonusEffectFinished();
																}));
																}
																else if (m_IsAutoSpin)
																{
																				TakeWin();

																				// An auto spin stops when the tournament has just
																				// ended.
																				if (!CheckTournamentsGame())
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
																				// Manual play loops the win cycle until Take or Risk
																				// is pressed.
																				ShowAllWonEffects();

																				if (_PlayWaitingSound)
																				{
																								PlayWaitingTakeWon();
																				}
																}
												}
								}
				}

				/// <summary>
				/// Darkens symbols in grayscale mode, and every pay line label in any mode.
				/// </summary>
				private void SetDarkColor()
				{
								if (m_CheatEffectType == EEffectType.ET_Grayscale)
								{
												foreach (CSymbolDolphinAndPearlsDeluxe _Symbol in m_Symbols)
												{
																_Symbol.SetDarkColor();
												}
								}

								foreach (CPayLine _PayLine in m_PayLines)
								{
												_PayLine.SetLabelDarkColor();
								}
				}

				/// <summary>
				/// Shows the bonus summary, clears the spin count and offers Take and Risk, with
				/// auto spin controls hidden.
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
				/// Runs the callback after the given number of seconds; it is used for every timed
				/// step here.
				/// </summary>
				private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
				{
								yield return new WaitForSeconds(_DeltaTime);
								_Callback();
				}

				/// <summary>
				/// Saves state and returns a zero delay, so the callers' scheduled steps run on the
				/// next coroutine resume.
				/// </summary>
				private float CheckBonusGameIcon()
				{
								SavePlayerStates();
								return 0.0f;
				}

				/// <summary>
				/// The next bonus spin starts while spins remain, otherwise the bonus game ends.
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
				/// Enables Take and Risk and restarts the blinking loop, stopping a previous loop
				/// first so two loops do not overlap.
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
				/// Each cycle swaps the Take and Risk highlights at 0, 0.5, 1.0 and 1.5 seconds
				/// over a 2-second cycle, plays the waiting sound, and schedules itself again until
				/// m_IsWaitingEnabled is cleared.
				/// </summary>
				private void PlayWaitingEffect()
				{
								if (!m_IsWaitingEnabled)
								{
												return;
								}

								float _Delay = 0;
								int _EffectCount = 4;
								for (int i = 0; i < _EffectCount; i++)
								{
												_Delay = PlayWaitingEffectTime / _EffectCount * i;
												bool IsTakeEnabled = (i % 2 == 0) ? true : false;
												StartCoroutine(DelayAction(_Delay, () =>
												{
																SetTakeRiskButtonSprite(IsTakeEnabled, !IsTakeEnabled);
												}));
								}

								m_Audio.PlayOneShot(WaitingTakeWon);

								m_WaitingCoroutine = StartCoroutine(DelayAction(PlayWaitingEffectTime, () =>
								{
												PlayWaitingEffect();
								}));
				}

				/// <summary>
				/// Sprites are reset before the flag is cleared, because SetTakeRiskButtonSprite
				/// does nothing once waiting is disabled.
				/// </summary>
				private void StopWaitingEfect()
				{
								SetTakeRiskButtonSprite(true, true);
								m_IsWaitingEnabled = false;
				}

				/// <summary>
				/// Ignored when waiting is off, so blink steps still pending after StopWaitingEfect
				/// cannot change the sprites.
				/// </summary>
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
				/// Outside tournaments, bonus state goes to ObscuredPrefs and credits, lines, bet
				/// and win go through UserManager; in a tournament the tournament object keeps
				/// them.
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
				/// Reads the tournament flag first. Normal play restores saved values or defaults.
				/// A tournament starts from DefaultCredits and the tournament's bet and bonus
				/// state. Both start with UserManager's MaxLines active.
				/// </summary>
				private void LoadPlayerStates()
				{
								m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive", false);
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
												CCurrentTournamentData _Tournament = UserManager.Instance.GetCurrentTournament();

												m_Credits = DefaultCredits;
												m_ActivePayLinesCount = UserManager.Instance.MaxLines;
												m_BetLineIndex = 0;
												m_TournamentBet = _Tournament.m_Bet;
												m_WinSum = _Tournament.m_WinSum;
												m_IsBonusGameActive = _Tournament.m_IsBonusGameActive;
												m_BonusIconType = _Tournament.m_BonusIconType;
												m_BonusSpinCount = _Tournament.m_BonusSpinCount;

												m_TournamentGame.LoadPlayerStates(_Tournament.m_ID, _Tournament.m_Score, _Tournament.m_SpinCount, _Tournament.m_TimeLeft);
								}
				}

				/// <summary>
				/// Shows a video only once after a bonus game ended, then clears the flag.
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
				/// An accepted click restarts the timer, so another click within ButtonDisabledTime
				/// (0.3 s) is rejected.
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
				/// These two forward win and score to the tournament only while one is active.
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
				/// A tournament that cannot continue ends with auto spin off, but not during a
				/// bonus game. Returns false only when it ended the game.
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
				/// Waits while win lines are still showing, reels are spinning or a bonus game is
				/// running; otherwise it checks at once whether the tournament is over.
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
