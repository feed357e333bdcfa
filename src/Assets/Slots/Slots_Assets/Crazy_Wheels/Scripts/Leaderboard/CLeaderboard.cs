/*
 * Runs the leaderboard scene. Start fills in the player's name, credit balance and avatar,
 * registers four leaderboard type names in the order the tabs and pages use, and selects the
 * first. Each selection shows its page, requests rows from the server and updates the player's own
 * place, name and score. A page's list of CLeaderboardPanel rows is built only the first time that
 * page is shown. The exit button plays a sound and loads Lobby after a delay.
 */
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
    
    /// <summary>
    /// Upper limit on the panels built for one page.
    /// </summary>
    public int LeaderboardPlayersCount = 100;

    public Image UserAvatarImage;

    public Text UserNameText;
    public Text UserNameTextBg;
    public TMPro.TextMeshProUGUI UserCreditsText;

    public List<Toggle> LeaderboardTypeButtons;
    /// <summary>
    /// Must be in the same order as LeaderboardTypeButtons and m_LeaderboardTypes, since one index
    /// selects from all three.
    /// </summary>
    public List<ScrollRect> LeaderboardPages;

    public CLeaderboardPanel LeaderboardPanelBase;

    private List<string> m_LeaderboardTypes = new List<string>();
    /// <summary>
    /// Height of one row panel. It sets both the spacing between panels and the content height.
    /// </summary>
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
        
        // Read from ObscuredPrefs, so it relies on the crypto key already being set in this
        // session.
        int Credits = ObscuredPrefs.GetInt("Credits");
        UserCreditsText.text = Credits.ToString();

        UserManager.Instance.GetFBAvatar(UserManager.Instance.GetFBId(), 
                                            (Sprite Avatar) =>
                                            {
                                                // A null or destroyed sprite fails this check, so
                                                // the image keeps its current sprite.
                                                if (Avatar)
                                                {
                                                    UserAvatarImage.sprite = Avatar;
                                                }
                                            }, 
                                            210);

        // List order is tab order: 0 total, 1 daily, 2 weekly, 3 monthly, matching the click
        // handlers.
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

        // The close sound gets ExitTimeout seconds to play before Lobby loads.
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
        // An index past the end of any of the three lists throws ArgumentOutOfRangeException.
        LeaderboardTypeButtons[_Index].isOn = true;
        for (int i = 0; i < LeaderboardPages.Count; i++)
        {
            LeaderboardPages[i].gameObject.SetActive(i == _Index);
        }

        // SERVER REQUEST
        List<GameServer.LeaderboardRow> Rows = GameServer.LeaderboardServer.GetLeaderboard(m_LeaderboardTypes[_Index],
                                                    UserManager.Instance.GetFBId(), UserManager.Instance.GetName(), ObscuredPrefs.GetInt("Credits"));

        // The player's own row is found among the returned rows by Facebook id.
        GameServer.LeaderboardRow UserRow = Rows.Find(x => x.Id == UserManager.Instance.GetFBId());
        CLeaderboardData UserData = new CLeaderboardData(UserRow.Place, UserRow.Name, UserRow.Score);
        UserLeaderboardPlaceText.text = UserData.m_Rank.ToString();
        UserLeaderboardNameText.text = UserData.m_Name;
        UserLeaderboardScoreText.text = UserManager.Instance.FormatCredits(UserData.m_Score);

        RectTransform Content = LeaderboardPages[_Index].content;
        // A page that already has panels keeps them, so going back to a tab refreshes only the
        // player's own row, not the list.
        if (Content.childCount > 0)
        {
            return;
        }

        int Count = Mathf.Min(Rows.Count, LeaderboardPlayersCount);
        // Example: 100 rows at 80 each make the content 8000 tall, so the scroll view can reach
        // every panel.
        Content.sizeDelta = new Vector2(Content.sizeDelta.x, Count * PanelOffsetY);
        for (int i = 0; i < Count; i++)
        {
            CLeaderboardPanel Panel = Instantiate(LeaderboardPanelBase);
            // Panel i sits at -80 * i, so rows stack downward from the top of the content.
            Panel.Init(Rows[i].Place, Rows[i].Id, Rows[i].Name, Rows[i].Country, Rows[i].Score, PanelOffsetY * i, Content);
        }
    }
}
