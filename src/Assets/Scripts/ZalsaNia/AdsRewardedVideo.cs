/*
 * Keeps one Fyber rewarded video loaded and reports to the caller whether it finished. Show stores
 * the caller's callback and starts the stored ad. OnAdFinished calls that callback once, clears
 * the ad and requests the next one right away. If no ad is available or the request errors, a new
 * request is scheduled after 10 seconds.
 */
using System;
using UnityEngine;
using FyberPlugin;

namespace ZalsaNia {
	public class AdsRewardedVideo : MonoBehaviour, RequestCallback, AdCallback, Callback {
		private Ad rewardedVideoAd;
		private Action<bool> rewardedVideoCallback;

		public void Initialize() {
			RequestAd();
		}

		public bool Show(Action<bool> callback) {
			if (!Ads.IsSupport) return false;
			if (!IsReady()) return false;

			// Only one callback is held, so a second Show before the first finishes replaces it.
			this.rewardedVideoCallback = callback;
			this.rewardedVideoAd.WithCallback(this).Start();
			return true;
		}

		public bool IsReady() {
			if (!Ads.IsSupport) return false;
			if (this.rewardedVideoAd == null) return false;
			return true;
		}

		private void RequestAd() {
			RewardedVideoRequester.Create().WithCallback(this).NotifyUserOnCompletion(false).Request();
		}

		private void InvokeNewRequestAd() {
			// Invoke finds RequestAd by its name string.
			this.Invoke("RequestAd", 10);
		}

		// Callback requesting

		public void OnAdAvailable(Ad ad) {
			Log("OnAdAvailable: " + ad.AdFormat.ToString());
			this.rewardedVideoAd = ad;
		}

		public void OnAdNotAvailable(AdFormat adFormat) {
			Log("OnAdNotAvailable: " + adFormat.ToString());
			this.rewardedVideoAd = null;
			InvokeNewRequestAd();
		}

		public void OnRequestError (RequestError error) {
			Log("OnRequestError: " + error.Description);
			this.rewardedVideoAd = null;
			InvokeNewRequestAd();
		}

		// Callback of ad

		public void OnAdStarted(Ad ad) {
			Log("OnAdStarted: " + ad.AdFormat.ToString());
		}

		public void OnAdFinished(AdResult result) {
			Log("OnAdFinished: " + result.AdFormat.ToString() + " with message " + result.Message);

			if (this.rewardedVideoCallback != null) {
				// Passes true only when the result message equals "CLOSE_FINISHED". Any other
				// message passes false.
				this.rewardedVideoCallback(result.Message == "CLOSE_FINISHED");
				// Cleared after the call, so the callback runs only once.
				this.rewardedVideoCallback = null;
			}
			this.rewardedVideoAd = null;
			RequestAd();
		}

		private void Log(string message) {
			Ads.Log("AdsRewardedVideo", message);
		}
	}
}
