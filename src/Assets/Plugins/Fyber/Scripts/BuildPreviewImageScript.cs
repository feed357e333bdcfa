/*
 * Copies values from ObscuredPrefs, the keys CLoading.SetServerProperties writes, into the
 * UserManager and Ads singletons. Keys that were never saved fall back to fixed defaults, such as
 * a spin range of 5 to 15. InitBuildPreviewImage only stores the menu controller reference.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using ZalsaNia;


using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using CodeStage.AntiCheat.ObscuredTypes;

public class BuildPreviewImageScript : MonoBehaviour
{
    [HideInInspector]
    public MenuControllerScript MenuController;

	//------------------------------------------------------------------------
	// Use this for initialization
	void Start () 
    {
	}

    //------------------------------------------------------------------------
    public void InitBuildPreviewImage(MenuControllerScript Delegate)
    {
        this.MenuController = Delegate;
    }

    //------------------------------------------------------------------------
    public void LoadLocalGameData()
    {
        // Version strings default to "0" when they were never stored.
        UserManager.Instance.RequiredMinVersion = ObscuredPrefs.GetString("RequiredMinVersion", "0");
        UserManager.Instance.RecommendedMinVersion = ObscuredPrefs.GetString("RecommendedMinVersion", "0");

        Ads.Instance.BannerVerboseRefresh = ObscuredPrefs.GetInt("BannerVerboseRefresh", 30);
        UserManager.Instance.AdsBonusVideoRewardCredits = ObscuredPrefs.GetInt("AdsBonusVideoRewardCredits", 500);

        // These string reads pass no default, so a missing key yields whatever ObscuredPrefs
        // returns by default.
        UserManager.Instance.SlotUpdateUrl = ObscuredPrefs.GetString("SlotUpdateUrl");
        UserManager.Instance.ImageUpdateRecommendedUrl = ObscuredPrefs.GetString("ImageUpdateRecommendedUrl");
        UserManager.Instance.ImageUpdateRequiredUrl = ObscuredPrefs.GetString("ImageUpdateRequiredUrl");
        UserManager.Instance.UpdateRecommendedText = ObscuredPrefs.GetString("UpdateRecommendedText");
        UserManager.Instance.UpdateRequiredText = ObscuredPrefs.GetString("UpdateRequiredText");

        // Without a stored server range, the spin bounds are 5 and 15 and the scatter chance is
        // 25.
        UserManager.Instance.SlotSpinRandMin = ObscuredPrefs.GetInt("SpinRandMin", 5);
        UserManager.Instance.SlotSpinRandMax = ObscuredPrefs.GetInt("SpinRandMax", 15);

        UserManager.Instance.SlotChanceGetScatterInBonusGame = ObscuredPrefs.GetInt("ChanceScatterInBonus", 25);

        UserManager.Instance.ShowRealScene = ObscuredPrefs.GetBool("ShowReal", false);
    }
}
