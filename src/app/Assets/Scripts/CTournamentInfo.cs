/*
 * Shows the details of the tournament chosen in the tournaments menu and starts play. Start reads
 * the type, entry cost and time from UserManager, fills in the player's name, credits and avatar,
 * and builds one prize panel per prize pool share. The three play handlers share one path: refuse
 * when credits are short, mark a tournament as active in ObscuredPrefs, charge the entry cost only
 * for a new match, then load a scene.
 */
using System;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CTournamentInfo : MonoBehaviour
{
    public MenuControllerScript LobbyController;

    // Audio Source
    private AudioSource m_Audio;

    // Custom settings for UI
    public float ExitTimeout = 1f;

    public int PrizePoolPanelOffsetY = 80;

    // Current player's UI info
    public Image UserAvatarImage;
    public Text UserNameText;
    public Text UserNameTextBg;
    public TextMeshProUGUI UserCreditsText;

    // Tournament UI info
    public TextMeshProUGUI TournamentPlayerCountText;

    public TextMeshProUGUI TournamentDurationText;
    public TextMeshProUGUI TournamentEntryCostText;
    public CPrizePoolPanel PrizePoolPanelBase;
    public ScrollRect PrizePoolPage;
    public GameObject NotEnoughCreditPanel;

    // Audio clips
    public AudioClip ButtonClick;

    public AudioClip BackClose;

    // Entry cost for play
    private int m_EntryCost;

    /// <summary>
    /// Read once in Start from ObscuredPrefs; the play handlers compare it with the entry cost.
    /// </summary>
    private int m_Credits;

    private void Start()
    {
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        m_Audio = GetComponent<AudioSource>();

        // Set players data
        UserNameText.text = UserManager.Instance.GetName();
        UserNameTextBg.text = UserManager.Instance.GetName();
        m_Credits = ObscuredPrefs.GetInt("Credits");
        UserCreditsText.text = m_Credits.ToString();

        UserManager.Instance.GetFBAvatar(UserManager.Instance.GetFBId(), (Avatar) =>
        {
            if (Avatar)
            {
                UserAvatarImage.sprite = Avatar;
            }
        }, 210);

        // Tournament
        var TournamentType = UserManager.Instance.GetCurrentTournamentType();
        var Data = UserManager.Instance.GetTournamentData(TournamentType);

        m_EntryCost = UserManager.Instance.GetCurrentTournamentEntryCost();
        // The value is formatted as seconds: 300 gives 05:00.
        var _Time = UserManager.Instance.GetTournamentTime();
        var textMin = Mathf.Floor(_Time / 60).ToString("00");
        var textSec = Mathf.Floor(_Time % 60).ToString("00");
        var PlayersCount = Data.m_PlayersCount;
        var PrizePool = Data.m_PrizePool;

        // The content height fits one panel per prize place.
        PrizePoolPage.content.sizeDelta = new Vector2(PrizePoolPage.content.sizeDelta.x, PrizePool.Count * PrizePoolPanelOffsetY);
        for (var i = 0; i < PrizePool.Count; i++)
        {
            var PrizePoolPanel = Instantiate(PrizePoolPanelBase);
            // Each prize is the whole pool (players times entry cost) times this place's share,
            // rounded up: 10 players at 100 with a share of 0.25 gives 250.
            PrizePoolPanel.Init(i + 1, (int)Mathf.Ceil(PlayersCount * m_EntryCost * PrizePool[i]), PrizePoolPanelOffsetY * i, PrizePoolPage.content);
        }

        TournamentPlayerCountText.text = PlayersCount.ToString();
        TournamentDurationText.text = textMin + ":" + textSec;
        TournamentEntryCostText.text = m_EntryCost.ToString();
    }

    public void OnPlayButtonClick()
    {
        m_Audio.PlayOneShot(ButtonClick);

        // When credits are short, the warning panel is shown and both the scene and the credits
        // stay as they are.
        if (m_Credits < m_EntryCost)
        {
            NotEnoughCreditPanel.SetActive(true);
            return;
        }

        var _Credits = m_Credits - m_EntryCost;

        // Saved at once so the flag is written before the scene changes.
        ObscuredPrefs.SetBool("IsTournamentActive", true);
        ObscuredPrefs.Save();

        // a new match (no ID yet) takes the entry cost; the row's running match goes on
        if (UserManager.Instance.GetCurrentTournament().m_ID == null)
            UserManager.Instance.SaveUserStates( _Credits);

        // The loaded scene is the only difference between the three play handlers.
        SceneManager.LoadScene("Slot1");
    }

    public void OnSlot1PlayButtonClick()
    {
        m_Audio.PlayOneShot(ButtonClick);

        if (m_Credits < m_EntryCost)
        {
            NotEnoughCreditPanel.SetActive(true);
            return;
        }

        var _Credits = m_Credits - m_EntryCost;

        ObscuredPrefs.SetBool("IsTournamentActive", true);
        ObscuredPrefs.Save();

        if (UserManager.Instance.GetCurrentTournament().m_ID == null)
            UserManager.Instance.SaveUserStates( _Credits);

        // Same steps as OnPlayButtonClick, but loads LoadingAssetBundleScene instead of Slot1.
        SceneManager.LoadScene("LoadingAssetBundleScene");
    }

    public void OnSlot2PlayButtonClick()
    {
        m_Audio.PlayOneShot(ButtonClick);

        if (m_Credits < m_EntryCost)
        {
            NotEnoughCreditPanel.SetActive(true);
            return;
        }

        var _Credits = m_Credits - m_EntryCost;

        ObscuredPrefs.SetBool("IsTournamentActive", true);
        ObscuredPrefs.Save();

        if (UserManager.Instance.GetCurrentTournament().m_ID == null)
            UserManager.Instance.SaveUserStates( _Credits);

        // Identical to OnSlot1PlayButtonClick.
        SceneManager.LoadScene("LoadingAssetBundleScene");
    }

    /// <summary>
    /// The back sound plays first, and the tournaments menu loads ExitTimeout seconds later.
    /// </summary>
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
}
