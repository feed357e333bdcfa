/*
 * Holds ad settings as a singleton: ad network ID strings, an active flag, a banner period, and
 * four named string lists that GetProperties returns by group name. It can raise OnFinishedLoaded
 * for subscribers.
 */
using UnityEngine;

using System.Collections.Generic;

using System;

using CodeStage.AntiCheat.ObscuredTypes;

//------------------------------------------------------------------------
public class CAdsSystemProperties : CSingleton<CAdsSystemProperties>
{
    private bool IsActive = true;
    private int ChangeBannerPeriod = 30;

    /// <summary>
    /// IsAdsActive and GetChangeBannerPeriod return these m_ fields, not the unprefixed ones above.
    /// Both start at true and 30.
    /// </summary>
    private bool m_IsActive = true;
    private int m_ChangeBannerPeriod = 30;

    private static Dictionary<string, int> Children;

    //------------------------------------------------------------------------
    private List<string> m_Banners = new List<string>();
    /// <summary>
    /// The lists start empty, and GetProperties hands out these same instances, so a caller's Add
    /// or Clear changes what every later caller sees.
    /// </summary>
    private List<string> m_StartSlot = new List<string>();
    private List<string> m_AfterBonus = new List<string>();
    private List<string> m_ExitApp = new List<string>();

    public static string BannerAdMobID = "AdMob";
    public static string BannerMobFoxtID = "MobFox";

    public static string InterChartboostID = "ChartboostDefault";
    public static string InterFacebookAdsID = "Facebook";

    public static string VideoAppLovinID = "AppLovin";
    public static string VideoUnityAdsID = "Unity";
    public static string VideoChartboostID = "ChartboostGameScreen";

    public static string StartAppID = "StartApp";
        
    public event Action OnFinishedLoaded;

    //------------------------------------------------------------------------
    public bool IsAdsActive()
    {
        return m_IsActive;
    }

    //------------------------------------------------------------------------
    public int GetChangeBannerPeriod()
    {
        return m_ChangeBannerPeriod;
    }

    //------------------------------------------------------------------------
    public List<string> GetProperties(string _GroupID)
    {
        // Names are matched exactly and case-sensitively. Any other name, such as "banners",
        // returns null.
        switch(_GroupID)
        {
            case "Banners":    return m_Banners;
            case "StartSlot":  return m_StartSlot;
            case "AfterBonus": return m_AfterBonus;
            case "ExitApp":    return m_ExitApp;
        }

        return null;
    }

    //------------------------------------------------------------------------
    private void FinishedLoaded()
    {
        // With no subscribers the event is null and nothing is invoked.
        if (OnFinishedLoaded != null)
        {
            OnFinishedLoaded();
        }
    }
}
