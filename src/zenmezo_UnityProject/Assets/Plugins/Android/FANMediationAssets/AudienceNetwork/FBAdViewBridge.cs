/*
 * Callback delegates and the contract for an ad view handled through an int id: Create returns the
 * id, and every other member takes it to load, show at a given rectangle, stop auto refresh,
 * release, or register load, impression, click, error and finished-click callbacks. The internal
 * delegate variants also carry that id.
 */
namespace AudienceNetwork
{
	public delegate void FBAdViewBridgeCallback ();

	public delegate void FBAdViewBridgeErrorCallback (string error);

	internal delegate void FBAdViewBridgeErrorExternalCallback (int uniqueId, string error);

	internal delegate void FBAdViewBridgeExternalCallback (int uniqueId);

	internal interface IAdViewBridge
	{
		int Create (string placementId, AdView adView, AdSize size);

		int Load (int uniqueId);

		bool Show (int uniqueId, double x, double y, double width, double height);

		void DisableAutoRefresh (int uniqueId);

		void Release (int uniqueId);

		void OnLoad (int uniqueId, FBAdViewBridgeCallback callback);

		void OnImpression (int uniqueId, FBAdViewBridgeCallback callback);

		void OnClick (int uniqueId, FBAdViewBridgeCallback callback);

		void OnError (int uniqueId, FBAdViewBridgeErrorCallback callback);

		void OnFinishedClick (int uniqueId, FBAdViewBridgeCallback callback);
	}
}
