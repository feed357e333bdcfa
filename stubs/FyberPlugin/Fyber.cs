// Stand-in for the Fyber ad SDK (FyberPlugin). It starts, and every request answers that no ad is available:
// nothing is shown and nothing is paid.
using System;
using UnityEngine;

namespace FyberPlugin
{
	public enum AdFormat { BANNER, INTERSTITIAL, REWARDED_VIDEO, OFFER_WALL }

	public interface Callback { void OnRequestError(RequestError error); }
	public interface RequestCallback : Callback { void OnAdAvailable(Ad ad); void OnAdNotAvailable(AdFormat adFormat); }
	public interface AdCallback : Callback { void OnAdStarted(Ad ad); void OnAdFinished(AdResult result); }
	public interface VirtualCurrencyCallback : Callback { void OnSuccess(VirtualCurrencyResponse response); void OnError(VirtualCurrencyErrorResponse error); }

	public class RequestError { public string Description = ""; }
	public class AdResult { public AdFormat AdFormat; public string Message = ""; }
	public class VirtualCurrencyResponse { public double DeltaOfCoins; public string LatestTransactionId = ""; }
	public class VirtualCurrencyErrorResponse { public string Type = "", Code = "", Message = ""; }

	public class Ad
	{
		public AdFormat AdFormat;
		/// <summary>
		/// The callback is dropped and Start shows nothing, so OnAdStarted and OnAdFinished never
		/// fire; the real SDK reports both to it.
		/// </summary>
		public Ad WithCallback(AdCallback callback) { return this; }
		public void Start() { }
	}

	public class BannerAd : Ad
	{
		public BannerAd DisplayAtTop() { return this; }
		public void Destroy() { }
	}

	public class Fyber
	{
		public static Fyber With(string appId) { Debug.Log("Fyber stand-in: app " + appId); return new Fyber(); }
		public Fyber WithSecurityToken(string token) { return this; }
		public void Start() { }
	}

	public static class FyberCallback
	{
		public static event Action<string> NativeError;
		internal static void Raise(string message) { NativeError?.Invoke(message); }
	}

	public enum AdMobNetworkBannerSizes { BANNER, LEADERBOARD }
	public enum FacebookNetworkBannerSizes { BANNER_50, RECTANGLE_HEIGHT_250 }

	// Every requester answers "no ad available" to its callback.
	public abstract class Requester<T> where T : Requester<T>
	{
		protected RequestCallback m_Callback;
		protected abstract AdFormat Format { get; }
		public T WithCallback(RequestCallback callback) { m_Callback = callback; return (T)this; }
		public void Request() { m_Callback?.OnAdNotAvailable(Format); }
	}

	public class BannerRequester : Requester<BannerRequester>
	{
		protected override AdFormat Format { get { return AdFormat.BANNER; } }
		public static BannerRequester Create() { return new BannerRequester(); }
		public BannerRequester WithNetworkSize(AdMobNetworkBannerSizes size) { return this; }
		public BannerRequester WithNetworkSize(FacebookNetworkBannerSizes size) { return this; }
	}

	public class InterstitialRequester : Requester<InterstitialRequester>
	{
		protected override AdFormat Format { get { return AdFormat.INTERSTITIAL; } }
		public static InterstitialRequester Create() { return new InterstitialRequester(); }
	}

	public class RewardedVideoRequester : Requester<RewardedVideoRequester>
	{
		protected override AdFormat Format { get { return AdFormat.REWARDED_VIDEO; } }
		public static RewardedVideoRequester Create() { return new RewardedVideoRequester(); }
		public RewardedVideoRequester NotifyUserOnCompletion(bool notify) { return this; }
	}

	public class OfferWallRequester : Requester<OfferWallRequester>
	{
		protected override AdFormat Format { get { return AdFormat.OFFER_WALL; } }
		public static OfferWallRequester Create() { return new OfferWallRequester(); }
		public OfferWallRequester CloseOnRedirect(bool close) { return this; }
	}

	// No reward is ever paid: the answer carries no coins and no new transaction.
	public class VirtualCurrencyRequester
	{
		VirtualCurrencyCallback m_Callback;
		public static VirtualCurrencyRequester Create() { return new VirtualCurrencyRequester(); }
		public VirtualCurrencyRequester NotifyUserOnReward(bool notify) { return this; }
		public VirtualCurrencyRequester WithCallback(VirtualCurrencyCallback callback) { m_Callback = callback; return this; }
		public void Request() { m_Callback?.OnSuccess(new VirtualCurrencyResponse()); }
	}
}
