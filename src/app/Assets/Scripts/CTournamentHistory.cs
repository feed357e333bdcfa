/*
 * Shows the player's finished and pending tournament matches and lets the player collect prizes.
 * UpdateHistory copies the server's matches into CHistoryData records, and OnTreatedMatchesRequest
 * rebuilds the scrolling page with one CTournamentHistoryPanel per match, newest first. Each panel
 * calls back into TakePrize when its button is pressed and into UpdateHistory when its pending
 * countdown ends. Taking a prize raises the stored credits at once, while the credits label counts
 * up in steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plain record for one row of the history page; the constructor sets every field except
/// m_IsConmlete and m_IsPrizeGot, which stay false.
/// </summary>
public class CHistoryData
{
    // Match ID in backend
    public string m_ID;

    // Match type
    public string m_Type;

    // Match's date
    public string m_Date;

    // Match's start time
    public long m_StartTime;

    // Match's entry cost
    public int m_EntryCost;

    // Player's place in this match
    public int m_Place;

    // Player's prize
    public int m_Prize;

    public bool m_IsConmlete;

    public bool m_IsPrizeGot;

    // Pending period
    public int m_PendingTime;

    // Show take proze button
    public bool m_ShowTakeButton;

    public CHistoryData(string _ID, string _Type, string _Date, long _StartTime, int _EntryCost, int _Place, int _Prize, int _PendingTime, bool _ShowTakeButton)
    {
        m_ID = _ID;
        m_Type = _Type;
        m_Date = _Date;
        m_StartTime = _StartTime;
        m_EntryCost = _EntryCost;
        m_Place = _Place;
        m_Prize = _Prize;
        m_PendingTime = _PendingTime;
        m_ShowTakeButton = _ShowTakeButton;
    }
}

public class CTournamentHistory : MonoBehaviour
{
    public MenuControllerScript MenuController;

    // Audio Source
    private AudioSource m_Audio;

    // Custom settings for UI
    public int HistoryPanelOffsetY = 80;
    public float ExitTimeout = 1f;

    // Current player's UI info
    public Image UserAvatarImage;
    public Text UserNameText;
    public Text UserNameTextBg;
    public TMPro.TextMeshProUGUI UserCreditsText;

    // Player's matches history data
    private List<CHistoryData> m_MatchesData = new List<CHistoryData>();

    // History Page base
    public CTournamentHistoryPanel HistoryPanelBase;

    // History Page
    public ScrollRect HistoryPage;

    // Audio clips
    public AudioClip BackClose;

    public AudioClip Take;

    // Entry cost for play
    private int m_EntryCost;

    /// <summary>
    /// Each OnTreatedMatchesRequest call lowers this value, and the page is rebuilt only once it is
    /// zero or below, so starting from zero the first call rebuilds.
    /// </summary>
    private int m_NoTreatedMatchesRequestCount;

    private int m_Credits;
    public float GainCreditsTime = 0.05f;
    public float CreditsDeltaFactor = 10f;

    private int MsecInSec = 1000;

    private void Start()
    {
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        m_Audio = GetComponent<AudioSource>();

        // Set players data
        UserNameText.text = UserManager.Instance.GetName();
        UserNameTextBg.text = UserManager.Instance.GetName();

        // Credits are read from the ObscuredPrefs key Credits; after that, AddCredits keeps
        // m_Credits as the running total.
        m_Credits = ObscuredPrefs.GetInt("Credits");
        SetCreditsText(m_Credits);
        UpdateHistory();

        UserManager.Instance.GetFBAvatar(UserManager.Instance.GetFBId(), (Avatar) =>
        {
            if (Avatar)
            {
                UserAvatarImage.sprite = Avatar;
            }
        }, 210);
    }

    public void OnExitButtonCkick()
    {
        m_Audio.PlayOneShot(BackClose);

        StartCoroutine(DelayAction(ExitTimeout, () =>
        {
            SceneManager.LoadScene("TournamentsMenu");
        }));
    }

    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    // SERVER REQUEST
    public void UpdateHistory()
    {
        // Without a Facebook login, the list and the page are left as they are.
        if (!UserManager.Instance.IsFBLoggedIn())
        {
            return;
        }

        m_MatchesData.Clear();
        foreach (GameServer.Match Match in GameServer.TournamentServer.GetMatches())
        {
            // The take button is offered only for a positive prize that the server has not yet
            // marked as taken.
            m_MatchesData.Add(new CHistoryData(Match.ID, Match.Type, Match.Date, Match.StartTime, Match.EntryCost, Match.Place, Match.Prize, Match.PendingTime,
                Match.Prize > 0 && !Match.IsPrizeTaken));
        }

        OnTreatedMatchesRequest();
    }

    /// <summary>
    /// Called from a history panel: the server is told first, then the sound plays and the credits
    /// are added locally.
    /// </summary>
    public void TakePrize(string _ID, int _PlayerPrize, int _PlayerPlace)
    {
        // SERVER REQUEST: the prize of this row's match is taken once
        GameServer.TournamentServer.TakePrize(_ID, _PlayerPrize);

        m_Audio.PlayOneShot(Take);
        AddCredits(_PlayerPrize);
    }

    private void OnTreatedMatchesRequest()
    {
        m_NoTreatedMatchesRequestCount--;
        if (m_NoTreatedMatchesRequestCount > 0)
        {
            return;
        }

        // Clear page
        foreach (Transform child in HistoryPage.content)
        {
            // Unity destroys these objects at the end of the frame, so the new panels exist
            // alongside the old ones until then.
            if (child != null)
            {
                Destroy(child.gameObject);
            }
        }

        // Sort
        m_MatchesData = m_MatchesData.OrderByDescending(x => x.m_StartTime).ToList();
        // The content height grows with the row count so the scroll view fits every panel: 5
        // matches at 80 per row give 400.
        HistoryPage.content.sizeDelta = new Vector2(HistoryPage.content.sizeDelta.x, m_MatchesData.Count * HistoryPanelOffsetY);
        for (int i = 0; i < m_MatchesData.Count; i++)
        {
            CHistoryData _Data = m_MatchesData[i];
            CTournamentHistoryPanel Panel = Instantiate(HistoryPanelBase);
            Panel.Init(_Data.m_Type, _Data.m_PendingTime, _Data.m_Date, _Data.m_Place, _Data.m_Prize, i * HistoryPanelOffsetY, _Data.m_ShowTakeButton, _Data.m_ID, HistoryPage.content, this);
        }
    }

    /// <summary>
    /// The total is saved at once, and only the label animates. Example with factor 10: 1000
    /// credits plus a 250 prize gives a step of 25, so the label shows 1000, 1025 and so on up to
    /// 1250, one value every GainCreditsTime seconds.
    /// </summary>
    private void AddCredits(int _Credits)
    {
        var CurrentCredits = m_Credits;
        m_Credits += _Credits;
        var CreditsDelta = (int)Mathf.Ceil(_Credits / CreditsDeltaFactor);
        ShowGainCreditsText(CurrentCredits, CreditsDelta);

        UserManager.Instance.SaveUserStates(m_Credits);
    }

    public void SetCreditsText(int _Credits)
    {
        UserCreditsText.text = _Credits.ToString();
    }

    /// <summary>
    /// Recursive counter: each call shows the given value and schedules the next value one step
    /// higher. Once that value passes the total, the exact total is shown and the chain stops.
    /// </summary>
    private void ShowGainCreditsText(int _IncreaseCredits, int _CreditsDelta)
    {
        if (_IncreaseCredits > m_Credits)
        {
            SetCreditsText(m_Credits);
            return;
        }

        SetCreditsText(_IncreaseCredits);
        StartCoroutine(DelayAction(GainCreditsTime, () =>
        {
            ShowGainCreditsText(_IncreaseCredits + _CreditsDelta, _CreditsDelta);
        }));
    }
}
