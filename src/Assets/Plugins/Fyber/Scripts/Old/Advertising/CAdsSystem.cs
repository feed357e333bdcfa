/*
 * Forwards banner and interstitial calls to the Ads singleton, and each frame shows a pending
 * interstitial once it is ready.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using ZalsaNia;

public class CAdsSystem : MonoBehaviour 
{
    //------------------------------------------------------------------------
    public void ShowBanners()
    {
        Ads.Instance.Banner.Show();
    }

    //------------------------------------------------------------------------
    public void Shutdown()
    {
        Ads.Instance.Banner.Hide();
    }

    //------------------------------------------------------------------------
    public void ShowInterstitial()
    {
        Ads.Instance.Interstitial.Show();
    }

    //------------------------------------------------------------------------
    public void ShowVideo()
    {
        Ads.Instance.Interstitial.Show();
    }

    //------------------------------------------------------------------------
    private void Update()
    {
        // Clearing the request flag before Show makes one request show once. If the ad is not
        // ready, the request stays and is checked again next frame.
        if (Ads.Instance.NeedShowInterstition && Ads.Instance.Interstitial.IsReady())
        {
            Ads.Instance.NeedShowInterstition = false;
            Ads.Instance.Interstitial.Show();
        }
    }
}
