/*
 * While detection is active, polls Fyber's virtual-currency service and passes new coin amounts to
 * a callback. Start stores the callback and sends the first request. Every response or error
 * clears the requester and schedules the next poll: 2 seconds while highCheckIntensityCounters is
 * above zero, otherwise 30 seconds. IncreaseCheckIntensity sets that counter to 5 and polls at
 * once if no request is in flight. A repeated transaction id is not reported again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using FyberPlugin;

namespace ZalsaNia {
	public class AdsRewards : MonoBehaviour, VirtualCurrencyCallback, Callback {
		// Constants
		private const float kSyncDelayOnNormalMode = 30; // sec
		private const float kSyncDelayOnIntensityMode = 2; // sec

		private bool isRewardDetectionActive;
		private string latestTransactionId = string.Empty;
		/// <summary>
		/// Number of remaining polls that use the short delay.
		/// </summary>
		private int highCheckIntensityCounters;
		/// <summary>
		/// Non-null while a request waits for its callback, so only one request runs at a time.
		/// </summary>
		private VirtualCurrencyRequester virtualCurrencyRequester;

		private Action<double> rewardNotifyCallback;

		public void Initialize() {
		}

		public void StartRewardDetection(Action<double> rewardCallback) {
			if (!Ads.IsSupport) return;
			Log("StartRewardDetection");
			this.rewardNotifyCallback = rewardCallback;

			// When detection is already running, only the callback is replaced and no extra
			// request starts.
			if (this.isRewardDetectionActive) return;

			this.isRewardDetectionActive = true;

			DoRewardRequest();
		}

		public void StopRewardDetection() {
			if (!Ads.IsSupport) return;
			Log("StopRewardDetection");
			this.rewardNotifyCallback = null;

			this.isRewardDetectionActive = false;

			// A request already in flight still calls back and schedules DoRewardRequest, which
			// returns at once because detection is inactive, so polling stops there.
			CancelInvokeNextRewardRequest();
		}

		public void IncreaseCheckIntensity() {
			if (!Ads.IsSupport) return;
			Log("IncreaseCheckIntensity");
			highCheckIntensityCounters = 5;
			// If a request is in flight, its callback will pick up the short delay anyway.
			if (virtualCurrencyRequester == null) {
				CancelInvokeNextRewardRequest();
				DoRewardRequest();
			}
		}

		private void DoRewardRequest() {
			if (!this.isRewardDetectionActive) return;
			if (this.virtualCurrencyRequester != null) return;

			this.virtualCurrencyRequester = VirtualCurrencyRequester.Create();
			this.virtualCurrencyRequester.NotifyUserOnReward(Ads.Instance.RewardsShowFyberNotification);
			this.virtualCurrencyRequester.WithCallback(this);
			this.virtualCurrencyRequester.Request();
		}

		private void InvokeNextRewardRequest() {
			// After IncreaseCheckIntensity, the counter goes 5→4→…→0, which gives five 2-second
			// delays before polling falls back to 30 seconds.
			if (highCheckIntensityCounters > 0) {
				highCheckIntensityCounters--;
				this.Invoke("DoRewardRequest", kSyncDelayOnIntensityMode);
			} else {
				this.Invoke("DoRewardRequest", kSyncDelayOnNormalMode);
			}
		}

		private void CancelInvokeNextRewardRequest() {
			this.CancelInvoke("DoRewardRequest");
		}

		// Virtual Currency callbacks

		public void OnSuccess(VirtualCurrencyResponse response) {
			Log("OnSuccess: Coins=" + response.DeltaOfCoins.ToString() + "; TransId=" + response.LatestTransactionId);

			// The same transaction id as last time means no new reward, so nothing is reported.
			if (this.latestTransactionId != response.LatestTransactionId) {
				// Zero or negative deltas are not reported.
				if (response.DeltaOfCoins > 0) {
					if (this.rewardNotifyCallback != null) {
						this.rewardNotifyCallback(response.DeltaOfCoins);
					}
				}

				// A new transaction ends fast polling.
				this.highCheckIntensityCounters = 0;
				this.latestTransactionId = response.LatestTransactionId;
			}
			this.virtualCurrencyRequester = null;
			this.InvokeNextRewardRequest();
		}

		public void OnError(VirtualCurrencyErrorResponse vcsError) {
			Log("OnError. Error Type=" + vcsError.Type + "; Code=" + vcsError.Code + "; Message=" + vcsError.Message);
			this.virtualCurrencyRequester = null;
			this.InvokeNextRewardRequest();
		}

		public void OnRequestError (RequestError error) {
			Log("OnRequestError: " + error.Description);
			this.virtualCurrencyRequester = null;
			this.InvokeNextRewardRequest();
		}

		private void Log(string message) {
			Ads.Log("AdsRewards", message);
		}
	}
}
