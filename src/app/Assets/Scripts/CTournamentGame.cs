/*
 * Runs the player's side of a tournament round on a slot machine: it counts down spins and time,
 * adds up the score, shows them in the bottom bar and keeps a ranked participant list. Call Init
 * first, then LoadPlayerStates when resuming a saved match, then StartGame, which registers a new
 * single-player match only if no ID was loaded. While the round is active and no bonus game runs,
 * Update ticks the clock and refreshes match data every UpdateMatchTime seconds, and AddScore and
 * Spin refresh it at once. GameOver stops the clock and hands saving back to the slot machine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;

public class CTournamentGame : MonoBehaviour
{
    // Custom Settings for current tournament
    public int SpinCount = 10;

    public int DurationTime = 300;
    public int UpdateMatchTime = 60;
    private int CreateMatchPeriod = 60;

    /// <summary>
    /// Replaced in Init by the entry cost of the tournament chosen in UserManager, and sent with
    /// the new match in SendAddMatchReguest.
    /// </summary>
    private int m_EntryCost = 100;

    // UI
    public TextMeshProUGUI ScoreText;

    public TextMeshProUGUI TimeLeftText;
    public TextMeshProUGUI SpinLeftText;
    public TextMeshProUGUI WinText;
    public GameObject ParticipiantsUI;
    public GameObject BottomUI;
    public List<CTournamentParticipantUI> ParticipantsUI;
    private List<CParticipantData> m_ParticipantsData;

    private CSlotMachineBase m_SlotMachine;

    private int m_Score;

    private bool m_IsActive;

    private string m_MatchID;
    /// <summary>
    /// Prefix of the IDs built in StartGame; UpdateMatchData treats any ID containing it as a
    /// single-player match.
    /// </summary>
    private string SingleMatchKey = "Single_";

    private int m_SpinLeft;
    private float m_TimeLeft;

    /// <summary>
    /// Seconds since match data was last refreshed; UpdateMatchData resets it, so Update refreshes
    /// once every UpdateMatchTime seconds of play.
    /// </summary>
    private float m_UpdateDataTime;

    private string m_TournamentType;

    /// <summary>
    /// Must run before StartGame or any score change, because UpdateMatchData fills the participant
    /// list created here.
    /// </summary>
    public void Init(CSlotMachineBase _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_ParticipantsData = new List<CParticipantData>();
        m_EntryCost = UserManager.Instance.GetCurrentTournamentEntryCost();
        m_TournamentType = UserManager.Instance.GetCurrentTournamentType();
    }

    /// <summary>
    /// Sends the round's own counters together with the slot machine's win and bonus state, so a
    /// later LoadPlayerStates can resume from this point.
    /// </summary>
    public void SavePlayerStates(int _WinSum, bool _IsBonusGameActive, int _BonusIconType, int _BonusSpinCount)
    {
        // SERVER REQUEST
        GameServer.TournamentServer.SaveMatch(m_MatchID, m_Score, m_SpinLeft, m_TimeLeft, _WinSum, _IsBonusGameActive, _BonusIconType, _BonusSpinCount);
    }

    public void LoadPlayerStates(string _MatchID, int _Score, int _SpinLeft, float _TimeLeft)
    {
        m_MatchID = _MatchID;
        m_Score = _Score;
        m_SpinLeft = _SpinLeft;
        m_TimeLeft = _TimeLeft;

        // The labels are set here because Update only redraws the clock; otherwise score and spin
        // labels change only in AddScore and Spin.
        ScoreText.text = m_Score.ToString();
        SpinLeftText.text = m_SpinLeft.ToString();
        SetTimeText(m_TimeLeft);
    }

    public void StartGame()
    {
        m_IsActive = true;

        ParticipiantsUI.SetActive(true);

        // The bottom bar stays hidden while a resumed bonus game is still running.
        if (!m_SlotMachine.IsBonusGameActive())
        {
            SetUIVisible(true, false);
        }

        // Create new match
        if (m_MatchID == null || m_MatchID == string.Empty)
        {
            m_MatchID = SingleMatchKey + Time.time.ToString();
            SendAddMatchReguest(m_MatchID);
            CreateMatch();
        }
    }

    public void CreateMatch()
    {
    }

    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    public void SetUIVisible(bool _IsVisible, bool _WithAnimation)
    {
        if (_WithAnimation)
        {
            if (_IsVisible)
            {
                BottomUI.GetComponent<Animator>()
                    .PlayInFixedTime("BonusBottomUIAnimVisible");
            }
            else
            {
                BottomUI.GetComponent<Animator>()
                    .PlayInFixedTime("BonusBottomUIAnimInvisible");
            }
        }
        else
        {
            BottomUI.SetActive(_IsVisible);
        }
    }

    public void AddScore(int _Score)
    {
        m_Score += _Score;
        ScoreText.text = m_Score.ToString();

        UpdateMatchData();
    }

    public void SetWin(int _Win)
    {
        WinText.text = _Win.ToString();
    }

    public int GetScore()
    {
        return m_Score;
    }

    public int GetSpinCount()
    {
        return m_SpinLeft;
    }

    public float GetTime()
    {
        return m_TimeLeft;
    }

    public void Spin()
    {
        // The counter can go below zero, but the label is only updated while the count is zero or
        // more, so it never shows a negative value.
        m_SpinLeft--;

        if (m_SpinLeft >= 0)
        {
            SpinLeftText.text = m_SpinLeft.ToString();
        }

        UpdateMatchData();
    }

    public bool CanContinueGame()
    {
        return m_SpinLeft > 0 && m_TimeLeft > 0;
    }

    private void Update()
    {
        // The clock is frozen while the round is inactive and during bonus games, so bonus spins
        // use no tournament time.
        if (!m_IsActive || m_SlotMachine.IsBonusGameActive())
        {
            return;
        }

        // Update Time
        m_TimeLeft -= Time.deltaTime;
        // Skipping negative values leaves the label at 00:00 instead of showing a negative time.
        if (m_TimeLeft >= 0)
        {
            SetTimeText(m_TimeLeft);
        }

        // Set game over
        if (m_TimeLeft <= 0)
        {
            // Called on every frame that ends with time at or below zero, for as long as the round
            // stays active.
            m_SlotMachine.OnTournamentTimeFinushed();
        }

        // Update Data
        m_UpdateDataTime += Time.deltaTime;
        if (m_UpdateDataTime >= UpdateMatchTime)
        {
            UpdateMatchData();
        }
    }

    /// <summary>
    /// Ranks participants by score and fills the rows from the top. When there are more
    /// participants than rows and the player ranks below the top rows, the lower half of the rows
    /// is rewritten with a window around the player.
    /// </summary>
    private void UpdateParticipantsData()
    {
        // Sort
        m_ParticipantsData = m_ParticipantsData.OrderByDescending(x => x.m_Score).ToList();

        int ParticipantsUiCount = ParticipantsUI.Count;
        // Update UI
        for (int i = 0; i < ParticipantsUiCount; i++)
        {
            if (i >= m_ParticipantsData.Count)
            {
                ParticipantsUI[i].gameObject.SetActive(false);
                continue;
            }

            ParticipantsUI[i].gameObject.SetActive(true);
            ParticipantsUI[i].SetData(i + 1, m_ParticipantsData[i].m_Name, m_ParticipantsData[i].m_FBId, m_ParticipantsData[i].m_Score);
        }

        int CenterUIIndex = ParticipantsUiCount / 2;

        // Find index of current user
        int CurrentUserIndex = m_ParticipantsData.FindIndex(x => x.m_FBId == UserManager.Instance.GetFBId());

        // Update Center
        if (m_ParticipantsData.Count > ParticipantsUiCount && CurrentUserIndex > ParticipantsUiCount - 2)
        {
            // Example with 5 rows and 10 participants: CenterUIIndex is 2. A player at index 6
            // gets offset 1, so rows 2 to 4 show indices 5, 6 and 7 as places 6, 7 and 8. A
            // last-placed player at index 9 gets offset 2 and sees indices 7, 8 and 9.
            int CenterOffset = 1;
            if (CurrentUserIndex == m_ParticipantsData.Count - 1)
            {
                CenterOffset = 2;
            }

            for (int i = 0; i < ParticipantsUiCount - CenterUIIndex; i++)
            {
                int CenterUiIndex = CurrentUserIndex + i - CenterOffset;
                ParticipantsUI[i + CenterUIIndex].gameObject.SetActive(true);
                ParticipantsUI[i + CenterUIIndex].SetData(CenterUiIndex + 1, m_ParticipantsData[CenterUiIndex].m_Name, m_ParticipantsData[CenterUiIndex].m_FBId, m_ParticipantsData[CenterUiIndex].m_Score);
            }
        }
    }

    /// <summary>
    /// Restarts the periodic timer. Only single-player matches (a null ID or one with the Single_
    /// prefix) rebuild the list, and it then holds just the current player with the running score.
    /// </summary>
    private void UpdateMatchData()
    {
        m_UpdateDataTime = 0;

        if (m_MatchID == null || m_MatchID.Contains(SingleMatchKey))
        {
            m_ParticipantsData.Clear();
            m_ParticipantsData.Add(new CParticipantData(UserManager.Instance.GetName(), UserManager.Instance.GetFBId(), m_Score));
            UpdateParticipantsData();
        }
    }

    private void SetTimeText(float _Time)
    {
        // Minutes and seconds are floored and zero-padded: 125.7 seconds gives 02 and 05, shown as
        // 02:05.
        string textMin = Mathf.Floor(_Time / 60).ToString("00");
        string textSec = Mathf.Floor(_Time % 60).ToString("00");

        TimeLeftText.text = textMin + ":" + textSec;
    }

    public void GameOver()
    {
        m_IsActive = false;

        // the server keeps the match as it ended (no spins or no time left)
        m_SlotMachine.SavePlayerStates();
    }

    // SERVER REQUEST
    private void SendAddMatchReguest(string _MatchID)
    {
        if (_MatchID == null)
        {
            return;
        }

        // Registers the match on the server under the tournament type and entry cost taken in
        // Init.
        GameServer.TournamentServer.AddMatch(_MatchID, m_TournamentType, m_EntryCost);
    }

    private void SendDeleteMatchReguest(string _MatchID)
    {
        if (_MatchID == null)
        {
            return;
        }
    }
}
