/*
 * Keeps one Fyber interstitial loaded. Initialize requests it and OnAdAvailable stores it. When no
 * ad is available or the request errors, a new request is scheduled after 10 seconds. After a
 * shown ad finishes, the slot is cleared and a new request starts at once. Show starts the stored
 * ad only when IsReady.
 */
using UnityEngine;
using FyberPlugin;

namespace ZalsaNia {
	public class AdsInterstitial : MonoBehaviour, RequestCallback, AdCallback, Callback {
		private Ad interstitialAd;

		public void Initialize() {
			RequestAd();
		}

		public bool Show() {
			if (!Ads.IsSupport) return false;

			if (!IsReady()) return false;

			// The ad stays stored until OnAdFinished, so IsReady keeps returning true while it is
			// on screen.
			this.interstitialAd.WithCallback(this).Start();
			return true;
		}

		public bool IsReady() {
			if (!Ads.IsSupport) return false;

			if (this.interstitialAd == null) return false;
			return true;
		}

		private void RequestAd() {
			InterstitialRequester.Create().WithCallback(this).Request();
		}

		private void InvokeNewRequestAd() {
			// Invoke finds RequestAd by its name string.
			this.Invoke("RequestAd", 10);
		}

		// Callback requesting

		public void OnAdAvailable(Ad ad) {
			Log("OnAdAvailable: " + ad.AdFormat.ToString());
			this.interstitialAd = ad;
		}

		public void OnAdNotAvailable(AdFormat adFormat) {
			Log("OnAdNotAvailable: " + adFormat.ToString());
			this.interstitialAd = null;
			InvokeNewRequestAd();
		}

		public void OnRequestError (RequestError error) {
			Log("OnRequestError: " + error.Description);
			this.interstitialAd = null;
			InvokeNewRequestAd();
		}

		// Callback of ad

		public void OnAdStarted(Ad ad) {
			Log("OnAdStarted: " + ad.AdFormat.ToString());
		}

		public void OnAdFinished(AdResult result) {
			Log("OnAdFinished: " + result.AdFormat.ToString());
			this.interstitialAd = null;
			RequestAd();
		}

		private void Log(string message) {
			Ads.Log("AdsInterstitial", message);
		}
	}
}
