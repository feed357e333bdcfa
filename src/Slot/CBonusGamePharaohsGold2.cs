/*
 * Runs the free-games bonus panel, which slides between PanelHidePosition and PanelShowPosition;
 * Update eases it each frame and calls OnPanelShowed or OnPanelHided once it arrives. The public
 * ShowPanel picks captions and the sprite from two flags: neither set means bonus entry, _IsActive
 * means a retrigger, and _IsFinish means the end with a counting feature-win value. Whenever
 * _IsActive is false, the bonus groups fade in and the panel retracts after ShowPanelTime. When it
 * is true and _IsFinish is not, the panel retracts ShowPanelTime after arriving. With _IsFinish
 * set, arrival also starts the win count-up, the fade back to base after HideBonusPanelDelay, and
 * a retraction once ShowWinTextTimeout has run; every retraction ends in OnHidedBonusPanel on the
 * slot machine. Init must run first, because it caches the slot machine and the AudioSource used
 * on every path.
 */
using System;
using UnityEngine;
using TMPro;

public class CBonusGamePharaohsGold2 : MonoBehaviour
{
    public GameObject BaseBackgroundGroup;
    public GameObject BaseUIGroup;
    public GameObject BonusBackgroundGroup;
    public GameObject BonusUIGroup;

    public GameObject Panel;
    public GameObject FreeGamesText;
    public GameObject FreeGamesMultipleText;
    public GameObject FeatureWinText;
    public GameObject MoreFreeGamesText;
    public Sprite PanelSelect;
    public Sprite PanelEnd;

    public TextMeshProUGUI SpinCountText;
    public TextMeshProUGUI WinText;
    public TextMeshProUGUI FeatureWinValueText;

    public float MovePanelSpeed = 7f;
    public int SpinCount = 15;
    public float ShowWinTextTimeout = 7f;
    public float HideBonusPanelDelay = 4f;

    public AudioClip MovePanel;
    public AudioClip Finish;

    /// <summary>
    /// These are the ends of the panel slide; each show starts by placing the panel at
    /// PanelHidePosition.
    /// </summary>
    Vector3 PanelHidePosition = new(0, 4.5f, 1);
    Vector3 PanelShowPosition = new(0, 0f, 1);
    /// <summary>
    /// This is compared with the squared distance, so the panel snaps once it is within about 0.022
    /// units (the square root of 0.0005).
    /// </summary>
    float MinTransformOffset = 0.0005f;
    float ShowPanelTime = 3f;
    
    enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }
    ETransType m_TransType;

    CSlotMachinePharaohsGold2 m_SlotMachine;
    int m_SelectedIconIndex = -1;

    /// <summary>
    /// Timer state read by Update: once m_ShowWinTextTime passes ShowWinTextTimeout, the panel is
    /// retracted through OnShowedFeatureWinText.
    /// </summary>
    bool m_IsNeedShowWinText;
    float m_ShowWinTextTime;
    bool m_IsActive, m_IsFinish;

    AudioSource m_Audio;
    /// <summary>
    /// Target of the feature-win count-up, captured from GetWinSum when the count starts.
    /// </summary>
    int m_TotalWinSum;

    public void Init(CSlotMachinePharaohsGold2 _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        m_Audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Entry point for callers: shows the bonus groups, clears the win value text, sets captions
    /// from the flags and fills the counters from the slot machine before starting the slide, so
    /// the panel arrives showing current numbers.
    /// </summary>
    public void ShowPanel(bool _IsActive, bool _IsFinish)
    {
        m_IsActive = _IsActive;
        m_IsFinish = _IsFinish;

        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);

        HideUI();

        // FreeGamesText appears only on first entry, MoreFreeGamesText only on a retrigger, the
        // multiplier text on both, and FeatureWinText only at the end.
        FreeGamesText.SetActive(!m_IsFinish && !m_IsActive);
        MoreFreeGamesText.SetActive(!m_IsFinish && m_IsActive);
        FreeGamesMultipleText.SetActive(!m_IsFinish);
        FeatureWinText.SetActive(m_IsFinish);

        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        SetWinText(m_SlotMachine.GetWinSum());

        ShowPanel();
        // With both flags set, the bonus background music is stopped while the panel comes in.
        if (m_IsActive && m_IsFinish)
            BonusBackgroundGroup.GetComponent<AudioSource>().Stop();
    }

    /// <summary>
    /// Restores the bonus view directly, without the sliding panel: the base UI is switched to its
    /// invisible state, the bonus groups show the current spin count and win, and bonus music
    /// starts.
    /// </summary>
    public void LoadGame()
    {
        BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimInvisible");

        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);

        HideUI();

        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        SetWinText(m_SlotMachine.GetWinSum());

        BonusBackgroundGroup.GetComponent<AudioSource>().Play();
    }

    public void SetSpinCountText(int _SpinCount)
    {
        SpinCountText.text = _SpinCount.ToString();
    }

    public void SetWinText(int _WinSum)
    {
        WinText.text = _WinSum.ToString();
    }

    /*   P R I V A T E   */

    private void Update()
    {
        if (m_IsNeedShowWinText)
        {
            // Counted in scaled frame time, so the timeout follows Time.timeScale.
            m_ShowWinTextTime += Time.deltaTime;
            if (m_ShowWinTextTime > ShowWinTextTimeout)
            {
                OnShowedFeatureWinText();
            }
        }

        if (m_TransType == ETransType.PTT_INACTIVE)
            return;

        Vector3 NeedPos = m_TransType == ETransType.PTT_SHOW ?
            PanelShowPosition : PanelHidePosition;

        // Exponential easing: each frame covers MovePanelSpeed*deltaTime of the remaining gap,
        // about 11.7% at 60 fps with a speed of 7. The clamp to 1 keeps a long frame from
        // overshooting the target.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position,
          NeedPos, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1f));

        // On arrival the position is snapped exactly, and the matching callback runs once before
        // the state returns to inactive.
        if (Vector3.SqrMagnitude(Panel.transform.position - NeedPos) < MinTransformOffset)
        {
            Panel.transform.position = NeedPos;

            if (m_TransType == ETransType.PTT_SHOW)
            {
                OnPanelShowed();
            }
            else if (m_TransType == ETransType.PTT_HIDE)
            {
                OnPanelHided();
            }

            m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    /// <summary>
    /// Starts the downward slide from the hide position; PanelSelect is used only when both flags
    /// are false, and PanelEnd otherwise.
    /// </summary>
    private void ShowPanel()
    {
        Panel.transform.position = PanelHidePosition;
        Panel.SetActive(true);

        Sprite panelSprite = PanelSelect;
        if (m_IsFinish || m_IsActive)
            panelSprite = PanelEnd;
        Panel.GetComponent<SpriteRenderer>().sprite = panelSprite;

        m_TransType = ETransType.PTT_SHOW;

        m_Audio.PlayOneShot(MovePanel);
        
        // With _IsActive false, the base UI fades out and the bonus groups fade in. After
        // ShowPanelTime the bonus reel is switched on and the panel retracts without waiting for
        // OnPanelShowed.
        if (!m_IsActive)
        {
            BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");
            BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");
            StartCoroutine(DelayAction(ShowPanelTime, () =>
            {
                m_SlotMachine.SetCurrentReel(true); // активируем бонусный барабан, чтобы показать элементы под панелью выбора
                HidePanel();
            }));
        }
    }

    /// <summary>
    /// Clears the feature-win value and starts the upward slide; OnPanelHided follows when Update
    /// sees the panel arrive.
    /// </summary>
    private void HidePanel()
    {
        HideUI();

        m_TransType = ETransType.PTT_HIDE;
        
        m_Audio.PlayOneShot(MovePanel);
    }

    /// <summary>
    /// Arms the Update timer and starts the count-up from zero toward the current win sum.
    /// </summary>
    private void ShowFeatureWinText()
    {
        m_Audio.PlayOneShot(Finish);

        m_IsNeedShowWinText = true;
        m_ShowWinTextTime = 0f;
        FeatureWinValueText.gameObject.SetActive(true);

        m_TotalWinSum = m_SlotMachine.GetWinSum();
        SetFeatureWinText(0);
    }


    /// <summary>
    /// Recursive count-up: each step shows the truncated value and schedules the next step
    /// ShowWinTextTimeout/200 seconds later with a hundredth of the total added, so about 100 steps
    /// take half the timeout. Example: with a total of 250 and a timeout of 7, it shows 0, 2, 5, 7,
    /// ... every 0.035 s and ends on 250 after about 3.5 s. A total of 0 shows 0 at once.
    /// </summary>
    void SetFeatureWinText(float _WinSum)
    {
        if (_WinSum >= m_TotalWinSum)
        {
            FeatureWinValueText.text = m_TotalWinSum.ToString();
        }
        else
        {
            var value = ((int)_WinSum).ToString();
            FeatureWinValueText.text = value;
            var delay = ShowWinTextTimeout / 200f;
            StartCoroutine(DelayAction(delay, () =>
            {
                // Float division keeps small totals moving: with a total of 50, each step adds 0.5
                // rather than 0.
                SetFeatureWinText(_WinSum + m_TotalWinSum / 100f); 
            }));
        }
    }

    /// <summary>
    /// Finish and retrigger are handled here; the entry case already scheduled its retraction in
    /// ShowPanel.
    /// </summary>
    private void OnPanelShowed()
    {
        if (m_IsFinish)
        {
            ShowFeatureWinText();
            StartCoroutine(DelayAction(HideBonusPanelDelay, () =>
            {
                StartCoroutine(DelayAction(2f, () =>
                {
                    m_SlotMachine.SetCurrentReel(false); // установим базовый барабан
                })); // Чтобы плавно вернулись иконки в базовый режим
                BaseUIGroup.SetActive(true);

                BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeOut");
                BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeOut");
                BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeIn");

                if ((bool)m_SlotMachine.m_IsTournamentActive)
                {
                    m_SlotMachine.m_TournamentGame.SetUIVisible(true, true);
                }
            }));
        }
        else if (m_IsActive)
        {
            StartCoroutine(DelayAction(ShowPanelTime, () =>
            {
                HidePanel();
            }));
        }
    }

    /// <summary>
    /// Music resumes only when neither flag is set. The slot machine is told which case ended, and
    /// the bonus UI group is turned off only at the finish.
    /// </summary>
    private void OnPanelHided()
    {
        if (!m_IsActive && !m_IsFinish)
            BonusBackgroundGroup.GetComponent<AudioSource>().Play();

        m_SlotMachine.OnHidedBonusPanel(m_IsActive, m_IsFinish);

        if (m_IsFinish)
            BonusUIGroup.SetActive(false);
    }

    /// <summary>
    /// Stops the timer so Update does not retract the panel again on the next frame.
    /// </summary>
    private void OnShowedFeatureWinText()
    {
        m_IsNeedShowWinText = false;
        m_ShowWinTextTime = 0f;

        HidePanel();
    }

    private void HideUI()
    {
        FeatureWinValueText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Coroutine helper that waits _DeltaTime scaled seconds and then runs the callback. It runs on
    /// this component, so it stops if the object is deactivated.
    /// </summary>
    System.Collections.IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }
}
