using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;


using CodeStage.AntiCheat.ObscuredTypes;

//------------------------------------------------------------------------
public class CLeaderboardData
{
    public int m_Rank;
    public string m_Name;
    public int m_Score;

    //------------------------------------------------------------------------
    public CLeaderboardData(int _Rank, string _Name, int _Score)
    {
        m_Rank = _Rank;
        m_Name = _Name;
        m_Score = _Score;
    }
}

//------------------------------------------------------------------------
public class CLeaderboard : MonoBehaviour 
{
    private AudioSource m_Audio;
    
    public int LeaderboardPlayersCount = 100;

    public Image UserAvatarImage;

    public Text UserNameText;
    public Text UserNameTextBg;
    public TMPro.TextMeshProUGUI UserCreditsText;

    public List<Toggle> LeaderboardTypeButtons;
    public List<ScrollRect> LeaderboardPages;

    public CLeaderboardPanel LeaderboardPanelBase;

    private List<string> m_LeaderboardTypes = new List<string>();
    public int PanelOffsetY = 80;
    
    public Text UserLeaderboardPlaceText;
    public Text UserLeaderboardNameText;
    public Text UserLeaderboardScoreText;

    public AudioClip SelectMenu;
    public AudioClip BackClose;

    public float ExitTimeout = 1.0f;

    //------------------------------------------------------------------------
    void Start () 
    {
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;

        m_Audio = GetComponent<AudioSource>();

        UserNameText.text = UserManager.Instance.GetName();
        UserNameTextBg.text = UserManager.Instance.GetName();
        
        int Credits = ObscuredPrefs.GetInt("Credits");
        UserCreditsText.text = Credits.ToString();

        UserManager.Instance.GetFBAvatar(UserManager.Instance.GetFBId(), 
                                            (Sprite Avatar) =>
                                            {
                                                if (Avatar)
                                                {
                                                    UserAvatarImage.sprite = Avatar;
                                                }
                                            }, 
                                            210);

        m_LeaderboardTypes.Add("TOTAL_SCORE");
        m_LeaderboardTypes.Add("DAILY_SCORE");
        m_LeaderboardTypes.Add("WEEKLY_SCORE");
        m_LeaderboardTypes.Add("MONTHLY_SCORE");
        SelectLeaderboardGroupByIndex(0);
    }

    //------------------------------------------------------------------------
    public void OnTotalButtonClick()
    {
        m_Audio.PlayOneShot(SelectMenu);
        SelectLeaderboardGroupByIndex(0);
    }

    //------------------------------------------------------------------------
    public void OnDailyButtonClick()
    {
        m_Audio.PlayOneShot(SelectMenu);
        SelectLeaderboardGroupByIndex(1);
    }

    //------------------------------------------------------------------------
    public void OnWeeklyButtonClick()
    {
        m_Audio.PlayOneShot(SelectMenu);
        SelectLeaderboardGroupByIndex(2);
    }

    //------------------------------------------------------------------------
    public void OnMonthlyButtonClick()
    {
        m_Audio.PlayOneShot(SelectMenu);
        SelectLeaderboardGroupByIndex(3);
    }

    //------------------------------------------------------------------------
    public void OnExitButtonClick()
    {
        m_Audio.PlayOneShot(BackClose);

        StartCoroutine(DelayAction(ExitTimeout, () => 
                                                    { 
                                                     SceneManager.LoadScene("Lobby"); 
                                                    }
                                                ));
    }

    //------------------------------------------------------------------------
    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    //------------------------------------------------------------------------
    private void SelectLeaderboardGroupByIndex(int _Index)
    {
    }
}
