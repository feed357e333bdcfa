/*
 * Callback delegates; the internal variants take the uniqueId as well as any error string.
 */
namespace AudienceNetwork
{
	public delegate void FBInterstitialAdBridgeCallback ();

	public delegate void FBInterstitialAdBridgeErrorCallback (string error);

	internal delegate void FBInterstitialAdBridgeErrorExternalCallback (int uniqueId, string error);

	internal delegate void FBInterstitialAdBridgeExternalCallback (int uniqueId);
}
