// Stand-in for the two Audience Network (Facebook ads) classes that src/ names: no ad is ever loaded.
namespace AudienceNetwork
{
	/// <summary>
	/// Empty, unlike the SDK's AdView, which takes a placement id.
	/// </summary>
	public class AdView { }
	public class InterstitialAd { }
}
