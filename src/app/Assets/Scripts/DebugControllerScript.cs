/*
 * Debug panel for the lobby: it applies a curved-UI preset on start, shows each ad format on a
 * button press, and grants credits through the menu controller. Choosing a screen preset stores it
 * in UserManager and reloads the lobby, so Start applies it.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CurvedUI;
using ZalsaNia;
using System;

public class DebugControllerScript : MonoBehaviour
{
    [HideInInspector]
    public MenuControllerScript MenuController;

    public Text DebugText;

    public CurvedUISettings UISettings;
    public Camera MainCamera;
    public Canvas MainCanvas;

    AudienceNetwork.InterstitialAd m_FacebookAds;

    private void Start()
    {
        // Indices 1 to 7 each pick a curve angle and a camera distance, and lower angles pair with
        // a nearer camera; index 4 gives 30 and -2.395. Any other index leaves the scene's
        // settings unchanged.
        if (UserManager.Instance.UISettingsIndex == 1)
        {
            UISettings.SetUIAngle(60);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.57f);
        }

        if (UserManager.Instance.UISettingsIndex == 2)
        {
            UISettings.SetUIAngle(50);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.51f);
        }

        if (UserManager.Instance.UISettingsIndex == 3)
        {
            UISettings.SetUIAngle(40);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.46f);
        }

        if (UserManager.Instance.UISettingsIndex == 4)
        {
            UISettings.SetUIAngle(30);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.395f);
        }

        if (UserManager.Instance.UISettingsIndex == 5)
        {
            UISettings.SetUIAngle(20);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.33f);
        }

        if (UserManager.Instance.UISettingsIndex == 6)
        {
            UISettings.SetUIAngle(10);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.24f);
        }

        if (UserManager.Instance.UISettingsIndex == 7)
        {
            UISettings.SetUIAngle(1);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.17f);
        }
    }

    /// <summary>
    /// Must be called before Add1MCredits, which uses this controller.
    /// </summary>
    public void DebugControllerInit(MenuControllerScript Delegate)
    {
        MenuController = Delegate;
    }


    public void ButtonLinkPressed()
    {
        // Routes the ads debug output to this panel's text.
        Ads.Instance.DebugUiText = DebugText;
    }

    public void ButtonShowInterstitialPressed()
    {
        Ads.Instance.Interstitial.Show();
    }

    public void ButtonShowBannerPressed()
    {
        Ads.Instance.Banner.Show();
    }

    public void ButtonShowVideoPressed()
    {
        // The callback only logs the value it receives.
        Ads.Instance.RewardedVideo.Show((Value) =>
        {
            Ads.Log("ShowVideo CALLBACK", "Value=" + Value.ToString());
        });
    }

    public void ButtonShowOfferPressed()
    {
        Ads.Instance.OfferWall.Show();
    }

    public void ButtonRewardDetectionPressed()
    {
        Ads.Instance.Rewards.StartRewardDetection((Value) =>
        {
            Ads.Log("RewardDetection CALLBACK", "Value=" + Value.ToString());
        });
    }

    public void ScreenButtonPressed(int Index)
    {
        // Reloading the lobby runs Start again, which applies the new preset.
        UserManager.Instance.UISettingsIndex = Index;
        SceneManager.LoadScene("Lobby");
    }

    public void Add1MCredits()
    {
        // Adds 1,000,000 credits through MenuController, passing true for both flags.
        MenuController.AddCredits(1000000, true, true);
    }
}
