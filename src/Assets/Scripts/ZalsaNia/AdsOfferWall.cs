/*
 * Keeps one Fyber offer wall loaded and requests a fresh one on a timer. A stored wall is replaced
 * after 60 seconds. Errors retry after 10 seconds, Show schedules a new request after 10 seconds,
 * and a finished wall after 2 seconds. Finishing a wall also makes AdsRewards poll faster.
 */
using UnityEngine;
using FyberPlugin;

namespace ZalsaNia {
	public class AdsOfferWall : MonoBehaviour, RequestCallback, AdCallback, Callback {
		private Ad offerWallAd;

		public void Initialize() {
			RequestAd();
		}

		public bool Show() {
			if (!Ads.IsSupport) return false;
			if (!IsReady()) return false;

			this.offerWallAd.WithCallback(this).Start();

			InvokeNewRequestAd(10);
			return true;
		}

		public bool IsReady() {
			if (!Ads.IsSupport) return false;
			if (this.offerWallAd == null) return false;
			return true;
		}

		private void RequestAd() {
			// IsReady is false from here until the new wall arrives.
			this.offerWallAd = null;
			// Cancels any pending timed request, so at most one is scheduled.
			CancelInvokeNewRequestAd();
			OfferWallRequester.Create().WithCallback(this).CloseOnRedirect(Ads.Instance.OfferWallIsCloseOnRedirect).Request();
		}

		private void InvokeNewRequestAd(float timeout) {
			this.Invoke("RequestAd", timeout);
		}

		private void CancelInvokeNewRequestAd() {
			this.CancelInvoke("RequestAd");
		}

		// Callback requesting

		public void OnAdAvailable(Ad ad) {
			Log("OnAdAvailable: " + ad.AdFormat.ToString());
			this.offerWallAd = ad;
			InvokeNewRequestAd(60 * 1);
		}

		public void OnAdNotAvailable(AdFormat adFormat) {
			Log("OnAdNotAvailable: " + adFormat.ToString());
			this.offerWallAd = null;
			InvokeNewRequestAd(10);
		}

		public void OnRequestError (RequestError error) {
			Log("OnRequestError: " + error.Description);
			this.offerWallAd = null;
			InvokeNewRequestAd(10);
		}

		// Callback of ad

		public void OnAdStarted(Ad ad) {
			Log("OnAdStarted: " + ad.AdFormat.ToString());
		}

		public void OnAdFinished(AdResult result) {
			Log("OnAdFinished: " + result.AdFormat.ToString());
			this.offerWallAd = null;
			InvokeNewRequestAd(2);
			// Sets up five quick 2-second reward checks, so currency earned on the wall is
			// reported sooner.
			Ads.Instance.Rewards.IncreaseCheckIntensity();
		}

		private void Log(string message) {
			Ads.Log("AdsOfferWall", message);
		}
	}
}
