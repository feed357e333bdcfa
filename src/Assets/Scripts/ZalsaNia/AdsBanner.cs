/*
 * Keeps one Fyber banner shown at the top of the screen while enabled and replaces it on a timer.
 * Show sets the flag and requests a banner. Each request callback ends in FinalizeBannerRequest,
 * which displays the ad and schedules RefreshBanner after BannerVerboseRefresh seconds, or retries
 * after 5 seconds if no ad came back. RefreshBanner destroys the current banner and requests again
 * one second later. Hide clears the flag, destroys the banner and cancels any scheduled call.
 */
using UnityEngine;
using FyberPlugin;

namespace ZalsaNia {
	public class AdsBanner : MonoBehaviour, RequestCallback, Callback {
		/// <summary>
		/// Screen diagonal, in inches, at which IsTablet returns true.
		/// </summary>
		private float TabletDisplayDiagonal = 7;

		private bool isBannerEnabled;
		private BannerRequester bannerRequester;
		private BannerAd bannerAd;

		public void Initialize() {
		}

		public void Show() {
			if (!Ads.IsSupport) return;
			if (this.isBannerEnabled) return;

			Log("Show");
			this.isBannerEnabled = true;
			this.RequestBanner();
		}

		public void Hide() {
			if (!Ads.IsSupport) return;
			if (!this.isBannerEnabled) return;

			Log("Hide");
			this.isBannerEnabled = false;
			this.DestroyBanner();
			this.CancelInvoke();
		}
		
		private void RequestBanner() {
			// A non-null requester means a request is still waiting for its callback, so only one
			// request is in flight at a time.
			if (this.bannerRequester != null) return;
			
			Log("RequestBanner");
			this.bannerRequester = BannerRequester.Create();

			if (IsTablet()) {
				this.bannerRequester.WithNetworkSize(AdMobNetworkBannerSizes.LEADERBOARD);
				this.bannerRequester.WithNetworkSize(FacebookNetworkBannerSizes.RECTANGLE_HEIGHT_250);
			} else {
				this.bannerRequester.WithNetworkSize(AdMobNetworkBannerSizes.BANNER);
				this.bannerRequester.WithNetworkSize(FacebookNetworkBannerSizes.BANNER_50);
			}

			this.bannerRequester.WithCallback(this).Request();
		}

		private void RefreshBanner() {
			Log("RefreshBanner");
			this.DestroyBanner();
			this.CancelInvoke();
			// Invoke finds the method by its name string, so renaming RequestBanner or
			// RefreshBanner means changing these strings too.
			this.Invoke("RequestBanner", 1f);
		}

		private void DestroyBanner() {
			if (this.bannerAd == null) return;
			
			Log("DestroyBanner");
			this.bannerAd.Destroy();
			this.bannerAd = null;
		}

		public void OnAdAvailable(Ad ad) {
			Log("OnAdAvailable: " + ad.AdFormat.ToString());
			FinalizeBannerRequest(ad);
		}

		public void OnAdNotAvailable(AdFormat adFormat) {
			Log("OnAdNotAvailable: " + adFormat.ToString());
			FinalizeBannerRequest(null);
		}

		public void OnRequestError (RequestError error) {
			Log("OnRequestError: " + error.Description);
			FinalizeBannerRequest(null);
		}

		private void FinalizeBannerRequest(Ad ad) {
			// Cleared before the enabled check, so a later Show can request again even when this
			// result is discarded.
			this.bannerRequester = null;

			// If Hide ran while the request was pending, the result is not displayed.
			if (!this.isBannerEnabled) return;

			if (ad != null) {
				this.bannerAd = (BannerAd)ad;
				((BannerAd)this.bannerAd.DisplayAtTop()).Start();

				// With the default of 120, the banner is replaced every 120 seconds.
				this.Invoke("RefreshBanner", Ads.Instance.BannerVerboseRefresh);
			} else {
				this.bannerAd = null;
				this.Invoke("RefreshBanner", 5);
			}
		}

		private void Log(string message) {
			Ads.Log("AdsBanner", message);
		}

		public bool IsTablet() {
			// For example, 1536x2048 at 264 dpi gives 2560/264 ≈ 9.7 inches, which counts as a
			// tablet, and 1080x1920 at 420 dpi gives ≈ 5.2 inches, which counts as a phone.
			float diagonalInches = Mathf.Sqrt(Mathf.Pow(Screen.width, 2) + Mathf.Pow(Screen.height, 2)) / Screen.dpi;
			if (diagonalInches >= this.TabletDisplayDiagonal) {
				return true;
			} else {
				return false;
			}
		}
	}
}
