/*
 * Holds session-wide player and tournament state on one persistent UserManager object, reached
 * through Instance, which finds or creates it on first access. Other code writes values through
 * the setters and reads them back through the getters. Tournament descriptions are kept in a
 * dictionary keyed by type, and the tournament being played in a CCurrentTournamentData. The
 * manager also carries the version and text settings read by the update dialog, caches avatar
 * sprites by id after downloading them, and saves credits to obscured preferences. It also probes
 * connectivity by fetching the start of a web page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Net;
using System.IO;

/// <summary>
/// Snapshot of the tournament being played: identity, bet, spins and time left, score and winnings,
/// and bonus game state. The constructor copies each argument into the matching field.
/// </summary>
public class CCurrentTournamentData
{
	public string m_ID;
	public string m_Type;

	public int m_Bet;
	public int m_SpinCount;
	public int m_TimeLeft;

	public int m_Score;
	public int m_WinSum;

	public bool m_IsBonusGameActive = false;
	public int m_BonusIconType = 0;
	public int m_BonusSpinCount = 0;

	public CCurrentTournamentData(string _ID, string _Type, int _Bet, int _SpinCount, int _TimeLeft, int _Score, int _WinSum, bool _IsBonusGameActive, int _BonusIconType, int _BonusSpinCount)
	{
		m_ID = _ID;
		m_Type = _Type;

		m_Bet = _Bet;
		m_SpinCount = _SpinCount;
		m_TimeLeft = _TimeLeft;

		m_Score = _Score;
		m_WinSum = _WinSum;

		m_IsBonusGameActive = _IsBonusGameActive;
		m_BonusIconType = _BonusIconType;
        m_BonusSpinCount = _BonusSpinCount;
    }
}

/// <summary>
/// Describes one tournament type; the prize pool list is kept by reference, not copied.
/// </summary>
public class CTournamentData
{
	public string m_Type;
	public int m_PlayersCount;
	public List<float> m_PrizePool;

	public string m_Name;
	public string m_Description;

	public CTournamentData(string _Type, int _PlayersCount, List<float> _PrizePool, string _Name, string _Description)
	{
		m_Type = _Type;
		m_PlayersCount = _PlayersCount;
		m_PrizePool = _PrizePool;

		m_Name = _Name;
		m_Description = _Description;
	}
}

public class UserManager : MonoBehaviour
{
	[HideInInspector]
	public string SlotSceneName;
	[HideInInspector]
	public bool ShowRealScene;

	/// <summary>
	/// UpdateControllerScript parses both strings; an empty or unparsable value makes it skip that
	/// check.
	/// </summary>
	public string RequiredMinVersion;
	public string RecommendedMinVersion;

	public string SlotUpdateUrl = string.Empty;

	public string ImageUpdateRecommendedUrl = string.Empty;
	public string ImageUpdateRequiredUrl = string.Empty;

	public string UpdateRecommendedText = string.Empty;
	public string UpdateRequiredText = string.Empty;

	public bool UserIsLock;
	public bool InternetExists;
	public bool FailedLoadedAssets;
	/// <summary>
	/// Set once an update dialog starts, so the version check shows at most one dialog while this
	/// object lives.
	/// </summary>
	public bool UpdateMessageShowed;

	#region Singleton
	public static UserManager Instance
	{
		get
		{
			// After OnDestroy has set the flag, this returns null instead of creating a new
			// object, so callers during shutdown must handle null.
			if (applicationIsQuitting)
			{
				Debug.LogWarning("[Singleton] Instance '" + typeof(UserManager) +
					"' already destroyed on application quit." +
					" Won't create again - returning null.");
				return null;
			}

			lock (_lock)
			{
				if (_instance == null)
				{
					// First access searches loaded objects; if more than one UserManager exists,
					// the error is logged and the found one is returned anyway.
					_instance = (UserManager)FindObjectOfType(typeof(UserManager));

					if (FindObjectsOfType(typeof(UserManager)).Length > 1)
					{
						Debug.LogError("[Singleton] Something went really wrong " +
							" - there should never be more than 1 singleton!" +
							" Reopening the scene might fix it.");
						return _instance;
					}

					if (_instance == null)
					{
						// When none exists, a new GameObject is created and kept across scene
						// loads.
						GameObject singleton = new GameObject();
						_instance = singleton.AddComponent<UserManager>();
						singleton.name = "(singleton) " + typeof(UserManager).ToString();

						DontDestroyOnLoad(singleton);

						Debug.Log("[Singleton] An instance of " + typeof(UserManager) + " is needed in the scene, so '" + singleton +
							"' was created with DontDestroyOnLoad.");
					}
					else
					{
						Debug.Log("[Singleton] Using instance already created: " +
							_instance.gameObject.name);
					}
				}

				return _instance;
			}
		}
	}

	public void OnDestroy()
	{
		// The flag is static, so destroying any UserManager makes Instance return null for the
		// rest of the run.
		applicationIsQuitting = true;
	}

	private static UserManager _instance;
	private static bool applicationIsQuitting = false;
	private static object _lock = new object();
	#endregion

	[HideInInspector]
	public int UISettingsIndex = -1;

	bool m_IsGSLoggedIn = false;
	int m_CancelFBConnectCount = 0;

	private string m_UserID;          // ID пользователя
	private string m_UserName;        // Имя пользователя
	private string m_UserFBId;        // Фейсбук имя

	int m_TournamentSpinCount;        // Количество спинов в текущем турнире
	int m_TournamentTime;             // Время турнира
	int m_TournamentConnectTime;      // Таймаут для принудительного отключения от турнира

	string m_CurrentTournamentType;   // Тип турнира
	CCurrentTournamentData m_CurrentTournament;

	private string m_PreviorsScene;   // Предидущая сцена
	private int m_TournamentGroupID;  // Игровая комната

	Dictionary<string, CTournamentData> m_TournamentsData = new Dictionary<string, CTournamentData>();

	private int m_BetIndex;           // Последний выбранный бет
	private int m_WinSum;             // Сумма последнего выигрыша

	int m_CurrentTournamentEntryCost = 100;
	int m_CurrentTournamentBet = 10;
	int m_RewardDay = 1;

	int m_LinesCount = 15;     // Линии которые нужно выбрать в турнире

	/// <summary>
	/// Sprites keyed by avatar id, filled by GetFBPicture, so repeat requests skip the download.
	/// </summary>
	Dictionary<string, Sprite> m_CasheAvatars = new Dictionary<string, Sprite>();

	#region TOURNAMENTS METODS
	public void UpdateInformation(Action<bool> _Callback)
	{
		UserIsLock = false;
	}

	public void GetTornamentNotificationsCount(Action<int> _Callback)
	{
		if (IsFBLoggedIn() == false)
		{
			_Callback(0);
			return;
		}
    }

	public void GetFreeCreditsNotificationsCount(Action<int> _Callback)
	{
	}

	public bool IsFBLoggedIn()
	{
		return true;
	}

	public bool IsGSLoggedIn()
	{
		return m_IsGSLoggedIn;
	}

	public bool IsNeedFBConnect()
	{
		// With MaxCancelFBConnectCount at 2, this stays true until the prompt has been declined
		// twice; SetNeedFBConnect(true) resets the count.
		return m_CancelFBConnectCount < MaxCancelFBConnectCount;
	}

	public string GetID()
	{
		return m_UserID;
	}

	public string GetName()
	{
		return m_UserName;
	}

	public string GetFBId()
	{
		return m_UserFBId;
	}

	public void GetFBAvatar(string _FBId, Action<Sprite> _Callback, int Size = 210)
	{
		if (_FBId == null)
			return;

		// A cached sprite reaches the callback at once; otherwise the callback runs when the
		// download coroutine ends.
		if (m_CasheAvatars.ContainsKey(_FBId))
		{
			_Callback(m_CasheAvatars[_FBId]);
			return;
		}
		
		StartCoroutine(GetFBPicture(_FBId, _Callback, Size));
	}

	IEnumerator GetFBPicture(string _FBId, Action<Sprite> _Callback, int Size)
	{
		// Requests a square picture with Size pixels per side from the public graph endpoint.
		WWW www = new WWW("http://graph.facebook.com/" + _FBId + "/picture?width=" + Size + "&height=" + Size);

		yield return www;

		// The 25x25 starting size is replaced by the downloaded image's size once it loads.
		Texture2D tempPic = new Texture2D(25, 25);
		www.LoadImageIntoTexture(tempPic);

		// The sprite covers the whole texture, with a centered pivot at 100 pixels per unit.
		Sprite Avatar = Sprite.Create(tempPic, new Rect(0, 0, tempPic.width, tempPic.height), new Vector2(0.5f, 0.5f), 100.0f);

		m_CasheAvatars.Add(_FBId, Avatar);

		_Callback(Avatar);
	}

	/// <summary>
	/// Does the same lookup as GetFBAvatar, but a caller can yield on it to wait until the callback
	/// has run.
	/// </summary>
	public IEnumerator GetFBAvatarCorotiune(string _FBId, Action<Sprite> _Callback, int Size = 210)
	{
		if (_FBId == null)
			yield break;

		if (m_CasheAvatars.ContainsKey(_FBId))
			_Callback(m_CasheAvatars[_FBId]);

		else
			yield return StartCoroutine(GetFBPicture(_FBId, _Callback, Size));
	}

	#endregion

	#region SETTERS
	public void SetLoggedIn(bool _IsLoggedIn)
	{
		m_IsGSLoggedIn = _IsLoggedIn;
	}

	public void SetNeedFBConnect(bool _IsNeedFBConnect)
	{
		// true resets the decline count to zero; false records one more decline.
		if (_IsNeedFBConnect == true)
			m_CancelFBConnectCount = 0;

		else
			m_CancelFBConnectCount++;
	}

	public void SetCurrentTournamentType(string _Type)
	{
		m_CurrentTournamentType = _Type;
	}

	public void SetCurrentTournamentEntryCost(int _CurrentTournamentEntryCost)
	{
		m_CurrentTournamentEntryCost = _CurrentTournamentEntryCost;
	}

	public void SetCurrentTournamentBet(int _CurrentTournamentBet)
	{
		m_CurrentTournamentBet = _CurrentTournamentBet;
	}

	public void SetTournamentSpunCount(int _SpinCount)
	{
		m_TournamentSpinCount = _SpinCount;
	}

	public int AdsBonusVideoRewardCredits = 250;

	public void SetTournamentTime(int _Time)
	{
		m_TournamentTime = _Time;
	}

	public void SetTournamentConnectTime(int _Time)
	{
		m_TournamentConnectTime = _Time;
	}

	public void AddTournamentData(string _Type, CTournamentData _TournamentData)
	{
		// Dictionary.Add throws if the type is already present, so ClearTournamentData must run
		// before a list is loaded again.
		m_TournamentsData.Add(_Type, _TournamentData);
	}

	public void ClearTournamentData()
	{
		m_TournamentsData.Clear();
	}

	public void SetCurrentTournament(CCurrentTournamentData _Tournament)
	{
		m_CurrentTournament = _Tournament;
	}

	public void SetLinesCount(int _LinesCount)
	{
		m_LinesCount = _LinesCount;
	}

	public void SaveUserStates(int _Credits)
	{
		Debug.Log("SaveUserStates=" + _Credits);

		// BetIndex is stored as 0 whatever m_BetIndex holds; credits and the last win sum are
		// stored as given, and Save writes them out.
		ObscuredPrefs.SetInt("Credits", _Credits);
		ObscuredPrefs.SetInt("BetIndex", 0);
		ObscuredPrefs.SetInt("WinSum", m_WinSum);
		ObscuredPrefs.Save();
	}

	public void SetBetIndex(int _BetIndex)
	{
		m_BetIndex = _BetIndex;
	}

	public void SetWinSum(int _WinSum)
	{
		m_WinSum = _WinSum;
	}

	public void SetPreviorsScene(string _PreviorsScene)
	{
		m_PreviorsScene = _PreviorsScene;
	}

	public void SetTournamentGroupID(int _TournamentGroupID)
	{
		m_TournamentGroupID = _TournamentGroupID;
	}
	#endregion

	#region GETTERS
	public string GetCurrentTournamentType()
	{
		return m_CurrentTournamentType;
	}

	public int GetCurrentTournamentEntryCost()
	{
		return m_CurrentTournamentEntryCost;
	}

	public int GetCurrentTournamentBet()
	{
		return m_CurrentTournamentBet;
	}

	public int GetTournamentSpunCount()
	{
		return m_TournamentSpinCount;
	}

	public int GetTournamentTime()
	{
		return m_TournamentTime;
	}

	public int GetTournamentConnectTime()
	{
		return m_TournamentConnectTime;
	}

	public CTournamentData GetTournamentData(string _Type)
	{
		if(_Type == null)
			return null;

		// A type that was never added throws KeyNotFoundException; only null is handled.
		return m_TournamentsData[_Type];
	}

	public CCurrentTournamentData GetCurrentTournament()
	{
		return m_CurrentTournament;
	}

	public int GetRewardDay()
	{
		return m_RewardDay;
	}

	public string GetPreviorsScene()
	{
		return m_PreviorsScene;
	}

	public int GetTournamentGroupID()
	{
		return m_TournamentGroupID;
	}
	#endregion

	public int SlotSpinRandMin = 5;
	public int SlotSpinRandMax = 15;

	public int SlotChanceGetScatterInBonusGame = 20;

	public int MaxLines = 15;

	public int m_BannerIndex = 0;
	public int m_VideoIndex = 0;

	private int MaxCancelFBConnectCount = 2;

	#region DEBUG_LOG_TEXT
	public Text DebugText;

	private int MsecInSec = 1000;

	void SetDebugText(string _Text)
	{
		// Once the log passes 560 characters, the new line replaces the text instead of being
		// appended, which keeps it short.
		if (DebugText.text.Length > 560)
		{
			DebugText.text = _Text + "\n";
		}
		else
		{
			DebugText.text += _Text + "\n";
		}

	}
	#endregion

	//INTERSTITIAL
	public int m_InterstitialIndex = -1;

	public string FormatCredits(int Value)
	{
		// The "#,#" format inserts the culture's group separator, so 1234567 becomes 1,234,567
		// with a comma separator; zero formats as an empty string.
		return Value.ToString("#,#");
	}

	public void UpdateRewardDay()
	{
		m_RewardDay = GameServer.FortuneWheelServer.GetRewardDay();
	}

	public string GetHtmlFromUri(string resource)
	{
		string html = string.Empty;
		HttpWebRequest req = (HttpWebRequest)WebRequest.Create(resource);
		try
		{
			using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
			{
				// Status codes 200 through 298 count as success; any other status leaves the
				// result empty.
				bool isSuccess = (int)resp.StatusCode < 299 && (int)resp.StatusCode >= 200;
				if (isSuccess)
				{
					using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
					{
						//We are limiting the array to 80 so we don't have
						//to parse the entire html document feel free to 
						//adjust (probably stay under 300)
						char[] cs = new char[80];
						// A single Read of up to 80 characters. Unfilled slots stay '\0' and are
						// appended too, so a successful response always yields 80 characters.
						reader.Read(cs, 0, cs.Length);
						foreach (char ch in cs)
						{
							html += ch;
						}
					}
				}
			}
		}
		catch
		{
			// Any exception, including a network failure or an error status that GetResponse
			// throws, gives an empty string.
			return string.Empty;
		}

		return html;
	}

	public void CheckInternetConnection()
	{
		// GetResponse is synchronous, so this call blocks the caller until the response or a
		// failure arrives.
		string HtmlText = GetHtmlFromUri("http://google.com");

		if (HtmlText == string.Empty)
			InternetExists = false;

		else
		{
			// A response alone is not enough: the marker text must appear within those first 80
			// characters, and a page that lacks it counts as offline.
			if (!HtmlText.Contains("schema.org/WebPage"))
				InternetExists = false;
			else
				InternetExists = true;
		}
	}

	public void SaveStoreListToGameSpark(Action<bool> _Callback)
	{
		_Callback(true);
	}
}
