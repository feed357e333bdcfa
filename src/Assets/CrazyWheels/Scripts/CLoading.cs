/*
 * Runs the startup scene. It sets display and frame settings and seeds a default credit balance in
 * encrypted prefs. Without internet it goes straight to the Lobby scene; with internet it waits on
 * a frame timer and then logs in, trying Facebook first and falling back to guest authorization.
 * Whichever result arrives goes to Init. On success, Init copies server properties into
 * ObscuredPrefs and downloads an asset bundle file before loading Lobby, so later scenes can read
 * those values from prefs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;

using CodeStage.AntiCheat.ObscuredTypes;

using System.Net;

public class CLoading : MonoBehaviour
{
    public LoginManager m_LoginManager;

    public GameObject LockScreenPanel;

    /// <summary>
    /// Seconds counted while RunTimeoutDelayGameSpark is set. Both counters start at zero and grow
    /// by the same frame time in Update.
    /// </summary>
    private float MinCurrentTimeoutDelayGameSpark;
    private float CurrentTimeoutDelayGameSpark;
    public float MinTimeoutDelayGameSpark = 2.0f;
    public float TimeoutDelayGameSpark = 20.0f;

    /// <summary>
    /// Written to the "Credits" pref only when that key does not exist yet, so an existing balance
    /// is left as it is.
    /// </summary>
    public int DefaultCredits = 1000;

    /// <summary>
    /// Set by StartLoading when internet exists. Update clears it before calling StartConnect, so
    /// the connect runs once.
    /// </summary>
    private bool RunTimeoutDelayGameSpark;

    void Start()
    {
        RunTimeoutDelayGameSpark = false;

        QualitySettings.vSyncCount = 0;
        // vSync is switched off so that targetFrameRate takes effect, capping this scene at 10
        // frames per second.
        Application.targetFrameRate = 10;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // The key is set before any ObscuredPrefs read or write below, so the values stored here
        // decode with the same key in other scenes.
        ObscuredPrefs.CryptoKey = CSlotMachineBase.AntiCheatCryptoKey;
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;

        Debug.Log("DEFAULT CREDITS");
        if (!ObscuredPrefs.HasKey("Credits"))
        {
            ObscuredPrefs.SetInt("Credits", DefaultCredits);
            ObscuredPrefs.Save();
            Debug.Log("SAVE DEFAULT CREDITS: " + DefaultCredits.ToString());
        }
        else
        {
            Debug.Log("Key Credits exists:" + ObscuredPrefs.GetInt("Credits"));
        }

        StartLoading();
    }

    //---------------------------------------------
    private void StartLoading()
    {
        ShowWaitingPanel();
        
        // The result is read right after from InternetExists. Without internet, Init(false) skips
        // login and server properties entirely.
        UserManager.Instance.CheckInternetConnection();

        if (UserManager.Instance.InternetExists)
        {
            RunTimeoutDelayGameSpark = true;
        }
        else
        {
            Init(false);
        }
    }

    //-------------------------------------------------------------------
    void Update()
    {
        if (RunTimeoutDelayGameSpark)
        {
            MinCurrentTimeoutDelayGameSpark += Time.deltaTime;
            CurrentTimeoutDelayGameSpark += Time.deltaTime;

            // Both counters grow together, so the larger limit decides the wait. With the defaults
            // of 2 and 20, connecting starts after 20 seconds.
            if (MinCurrentTimeoutDelayGameSpark >= MinTimeoutDelayGameSpark && CurrentTimeoutDelayGameSpark >= TimeoutDelayGameSpark)
            {
                RunTimeoutDelayGameSpark = false;
                StartConnect();
            }
        }
    }

    //---------------------------------------------
    private void StartConnect()
    {
        // Passed to CallFBInit as its last argument; it reads as false when it was never saved.
        bool FBLoggedSaved = ObscuredPrefs.GetBool("FacebookLoged", false);
        Debug.Log("FacebookLoged=" + FBLoggedSaved.ToString());
        
        // A false Facebook result falls back to guest authorization, and Init gets that result
        // instead. Init runs only from inside these callbacks.
        m_LoginManager.CallFBInit((bool IsFBLoggedIn) =>
                            {
                                if (IsFBLoggedIn)
                                {
                                    Init(IsFBLoggedIn);
                                }
                                else
                                {
                                    m_LoginManager.GuestAutorization((bool IsGuestLoggedIn) =>
                                                                        {
                                                                            Init(IsGuestLoggedIn);
                                                                        });
                                }
                            }, 
                            FBLoggedSaved);
    }

    //---------------------------------------------
    private void ShowWaitingPanel()
    {
        LockScreenPanel.SetActive(true);
    }

    //---------------------------------------------
    public void Init(bool _IsInternetAvaible)
    {
        // The flag marks the login state and also decides whether server properties are fetched.
        // False goes straight to Lobby with whatever values prefs already hold.
        UserManager.Instance.SetLoggedIn(_IsInternetAvaible);

        if (_IsInternetAvaible)
        {
            SetServerProperties((bool IsGameSparkParseOK) =>
                                {
                                    if (IsGameSparkParseOK)
                                    {
                                        // The bundle is fetched only after properties were stored,
                                        // since its URL comes from the "AssetBundleStore" pref
                                        // written there.
                                        LoadAndroidFile();
                                    }

                                    // Lobby loads whether or not the properties were stored.
                                    SceneManager.LoadScene("Lobby");
                                });
        }
        else
        {
            SceneManager.LoadScene("Lobby");
        }
    }

    //-------------------------------------------------------------------
    public void SetServerProperties(Action<bool> _Callback)
    {
        Dictionary<string, string> Properties = GameServer.PropertiesServer.GetProperties();

        // With no properties, the callback gets false and no pref is changed.
        if (Properties == null)
        {
            _Callback(false);
            return;
        }

        // Each key is read with the indexer, so a missing key throws KeyNotFoundException and the
        // callback is never reached.
        foreach (string Key in new string[] { "RequiredMinVersion", "RecommendedMinVersion", "SlotUpdateUrl", "ImageUpdateRecommendedUrl", "ImageUpdateRequiredUrl", "UpdateRecommendedText", "UpdateRequiredText", "AssetBundleStore" })
        {
            ObscuredPrefs.SetString(Key, Properties[Key]);
        }

        foreach (string Key in new string[] { "BannerVerboseRefresh", "AdsBonusVideoRewardCredits", "SpinRandMin", "SpinRandMax", "ChanceScatterInBonus" })
        {
            // Numeric values go through int.Parse, which throws FormatException on text such as
            // "12.5".
            ObscuredPrefs.SetInt(Key, int.Parse(Properties[Key]));
        }

        ObscuredPrefs.SetBool("ShowReal", bool.Parse(Properties["ShowReal"]));
        // One Save after every key has been set and parsed writes them all together.
        ObscuredPrefs.Save();

        _Callback(true);
    }

    private void LoadAndroidFile()
    {
        // Example: a stored store value of "S" gives the URL "S/Android/Android", and the file is
        // written to persistentDataPath under the name "Android".
        string AssetBundleStoreURL = ObscuredPrefs.GetString("AssetBundleStore") + "/Android/Android";
        WebClient client = new WebClient();
        try
        {
            // DownloadFile is synchronous, so the frame blocks until it finishes. Only
            // WebException is caught and logged, so the Lobby load still follows.
            client.DownloadFile(AssetBundleStoreURL, Application.persistentDataPath + "/Android");
        }
        catch (WebException e)
        {
            Debug.Log("Asset bundle download failed: " + e.Message);
        }
    }

    /// <summary>
    /// Waits the given seconds of scaled time, then invokes the callback. It runs only when started
    /// with StartCoroutine.
    /// </summary>
    IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }
}
