/*
 * Runs one Fyber ad SDK setup per app and gives access to the banner, interstitial,
 * rewarded-video, offer-wall and rewards components. Instance creates a persistent GameObject on
 * first use, or Awake adopts one placed in a scene. Initialize starts Fyber with the Android app
 * id and optional token and sets IsSupport. It then initializes each format component, and each is
 * added to this same GameObject the first time it is read. The components check Ads.IsSupport in
 * their public methods and read their settings through Ads.Instance. Log writes to the console and
 * an optional UI text, in debug builds only.
 */
using FyberPlugin;
using UnityEngine;
using UnityEngine.UI;

namespace ZalsaNia {
	public class Ads : MonoBehaviour {
		private const string kTAG = "Core";

		public bool IsAutoInitialize = true;

		public string AndroidFyberAppId = string.Empty;
		public string AndroidFyberSecurityToken = string.Empty;

		public string IosFyberAppId = string.Empty;
		public string IosFyberSecurityToken = string.Empty;

		public bool BannerIsPortraitMode = true;
		public int BannerVerboseRefresh = 120;

		public bool RewardsShowFyberNotification = true;

		public bool OfferWallIsCloseOnRedirect = false;

		public bool NeedShowInterstition = true;

		public Text DebugUiText;

		private AdsBanner banner;
		private AdsInterstitial interstitial;
		private AdsRewardedVideo rewardedVideo;
		private AdsOfferWall offerWall;
		private AdsRewards rewards;

		private static Ads instance;
		/// <summary>
		/// Set when the singleton is destroyed, so that Instance returns null during teardown
		/// instead of building a new GameObject.
		/// </summary>
		private static bool applicationIsQuitting = false;

		private static bool isSupport = false;
		public static Ads Instance {
			get {
				if (applicationIsQuitting) {
					return null;
				}
				if (instance == null) {
					GameObject container = new GameObject("ZalsaNiaAds");
					instance = container.AddComponent<Ads>();
					DontDestroyOnLoad(container);
					if (instance.IsAutoInitialize) {
						instance.Initialize();
					}
				}
				return instance;
			}
		}

		void Awake() {
			if (instance == null) {
				// DontDestroyOnLoad only keeps root objects, so the object is detached from any
				// parent first.
				gameObject.transform.SetParent(null);
				instance = this;
				DontDestroyOnLoad(gameObject);
				if (IsAutoInitialize) {
					Initialize();
				}
			} else {
				// A second Ads that arrives with a later scene removes its own GameObject, so the
				// first instance and its components stay in use.
				Destroy(gameObject);
			}
		}

		void OnDestroy() {
			if (instance == this) Ads.applicationIsQuitting = true;
		}

		public static bool IsSupport => isSupport;

		public AdsBanner Banner {
			get {
				// The component is added to the persistent GameObject, so it survives scene loads
				// along with Ads.
				if (banner == null) {
					banner = this.gameObject.AddComponent<AdsBanner>();
				}
				return banner;
			}
		}

		public AdsInterstitial Interstitial {
			get {
				if (interstitial == null) {
					interstitial = this.gameObject.AddComponent<AdsInterstitial>();
				}
				return interstitial;
			}
		}

		public AdsRewardedVideo RewardedVideo {
			get {
				if (rewardedVideo == null) {
					rewardedVideo = this.gameObject.AddComponent<AdsRewardedVideo>();
				}
				return rewardedVideo;
			}
		}

		public AdsOfferWall OfferWall {
			get {
				if (offerWall == null) {
					offerWall = this.gameObject.AddComponent<AdsOfferWall>();
				}
				return offerWall;
			}
		}

		public AdsRewards Rewards {
			get {
				if (rewards == null) {
					rewards = this.gameObject.AddComponent<AdsRewards>();
				}
				return rewards;
			}
		}

		void OnEnable() {
			FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;
		}

		void OnDisable() {
			FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
		}

		private void Initialize() {
			string aid = string.Empty;
			string ast = string.Empty;

			aid = this.AndroidFyberAppId;
			ast = this.AndroidFyberSecurityToken;
			// With no app id, IsSupport stays false and no component is initialized, so every Show
			// or detection call returns early.
			if (aid == string.Empty) {
				isSupport = false;
				return;
			}

			Fyber fyber = Fyber.With(aid);
			if (ast != null && ast != string.Empty) {
				fyber.WithSecurityToken(ast);
			}
			fyber.Start();
			// All components read this flag.
			isSupport = true;

			Banner.Initialize();
			Interstitial.Initialize();
			RewardedVideo.Initialize();
			OfferWall.Initialize();
			Rewards.Initialize();
		}

		private void OnNativeExceptionReceivedFromSDK(string message) {
			Ads.Log(Ads.kTAG, "OnNativeExceptionReceivedFromSDK: " + message);
		}

		public static void Log(string tag, string message) {
			if (!Debug.isDebugBuild) return;
			message = "ZalsaNia:Ads:" + tag + ": " + message;
			Debug.Log(message);

			// Each message is appended to the text, so it keeps growing for the whole session.
			if (Ads.Instance.DebugUiText != null) {
				Ads.Instance.DebugUiText.text += message + "\n";
			}
		}
	}
}
