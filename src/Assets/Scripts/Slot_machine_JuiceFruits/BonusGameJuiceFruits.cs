/*
 * Drives the free-games bonus overlay: a panel slides down from above to the centre and back. Its
 * texts and sprite depend on whether the bonus is starting, being extended or finishing.
 * ShowPanel(bool,bool) sets up the texts and starts the slide. Update moves the panel each frame
 * and, on arrival, calls OnPanelShowed or OnPanelHided. Those chain timed coroutines that hide the
 * panel again and finally report to the slot machine through OnHidedBonusPanel. On finish, a
 * feature-win value counts up from zero while a timer in Update hides the panel after
 * ShowWinTextTimeout. Init must run first because it caches the slot machine and the audio source.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;

public class CBonusGameJuiceFruits : MonoBehaviour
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

    public AudioClip MovePanel;
    public AudioClip Finish;
    /// <summary>
    /// Each frame the panel closes MovePanelSpeed*deltaTime of the remaining gap, capped at 1; at
    /// 60 fps that is 7/60 ≈ 0.117, about 12% of the gap per frame.
    /// </summary>
    public float MovePanelSpeed = 7.0f;
    public int SpinCount = 15;
    /// <summary>
    /// Seconds the feature-win text stays before the panel hides; it also paces the count-up, which
    /// steps every ShowWinTextTimeout/200 s, so with 7 s the 100 steps of 0.035 s take about 3.5 s.
    /// </summary>
    public float ShowWinTextTimeout = 7.0f;
    /// <summary>
    /// Seconds after the finish panel arrives before the base UI fades back in.
    /// </summary>
    public float HideBonusPanelDelay = 4.0f;

    /// <summary>
    /// The panel starts above the view at y 4.5 and slides to the origin.
    /// </summary>
    Vector3 PanelHidePosition = new Vector3(0f, 4.5f, 1.0f);
    Vector3 PanelShowPosition = new Vector3(0f, 0f, 1.0f);
    /// <summary>
    /// Squared-distance threshold for snapping; 0.0005 is a distance of about 0.022 units.
    /// </summary>
    float MinTransformOffset = 0.0005f;
    /// <summary>
    /// Seconds the start or extension panel stays before it slides away.
    /// </summary>
    float ShowPanelTime = 3.0f;

    enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }
    /// <summary>
    /// Direction of the panel slide; PTT_INACTIVE makes Update skip movement entirely.
    /// </summary>
    ETransType m_TransType;

    CSlotMachineJuiceFruits m_SlotMachine;
    bool m_IsNeedShowWinText;
    float m_ShowWinTextTime = 0.0f;

    int m_SelectedIconIndex = -1;
    bool m_IsActive;
    bool m_IsFinish;
    AudioSource m_Audio;
    /// <summary>
    /// Target of the count-up, captured when the feature-win text is shown.
    /// </summary>
    int m_TotalWinSum;

    /// <summary>
    /// Must be called before ShowPanel or LoadGame, which both use m_SlotMachine and m_Audio.
    /// </summary>
    public void Init(CSlotMachineJuiceFruits _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;
        m_Audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// _IsActive true means a bonus is already running, _IsFinish true means it has ended. With
    /// neither set, FreeGamesText shows; with only _IsActive, MoreFreeGamesText shows; when
    /// finishing, only FeatureWinText shows among these four.
    /// </summary>
    public void ShowPanel(bool _IsActive, bool _IsFinish)
    {
        m_IsActive = _IsActive;
        m_IsFinish = _IsFinish;

        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);
        HideUI();
        FreeGamesText.SetActive(!m_IsFinish && !m_IsActive);
        MoreFreeGamesText.SetActive(!m_IsFinish && m_IsActive);
        FreeGamesMultipleText.SetActive(!m_IsFinish);
        FeatureWinText.SetActive(m_IsFinish);

        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        SetWinText(m_SlotMachine.GetWinSum());
        ShowPanel();
        // When the bonus finishes while active, the bonus background music is stopped here.
        if(m_IsActive && m_IsFinish)
            BonusBackgroundGroup.GetComponent<AudioSource>().Stop();

    }

    /// <summary>
    /// Puts the bonus scene in place at once, with no panel slide: the base UI is made invisible,
    /// the bonus groups are shown, the counters are refreshed and the bonus background audio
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

    void Update()
    {
        // The win-text timer runs apart from the panel motion, so it is checked before the early
        // return below.
        if (m_IsNeedShowWinText)
        {
            m_ShowWinTextTime += Time.deltaTime;
            if (m_ShowWinTextTime > ShowWinTextTimeout)
            {
                OnShowedFeatureWinText();
            }
        }
        if (m_TransType == ETransType.PTT_INACTIVE)
            return;

        Vector3 TargetPosition = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;
        // Lerp toward the target only approaches it and never reaches it exactly, which is why the
        // snap below is needed.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed* Time.deltaTime, 1.0f));

        // Snapping and then resetting to PTT_INACTIVE makes each arrival callback fire exactly
        // once.
        if((Panel.transform.position-TargetPosition).sqrMagnitude<MinTransformOffset)
        {
            Panel.transform.position = TargetPosition;
            if(m_TransType == ETransType.PTT_SHOW)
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
    /// Always starts from the hidden position. PanelSelect is used only when neither flag is set;
    /// otherwise PanelEnd is used. When _IsActive was false, this also fades the bonus in and the
    /// base UI out, and schedules HidePanel ShowPanelTime after the slide begins rather than after
    /// arrival.
    /// </summary>
    void ShowPanel()
    {
        Panel.transform.position = PanelHidePosition;
        Panel.SetActive(true);
        Sprite NewPanelSprite = PanelSelect;
        if (m_IsFinish || m_IsActive)
        {
            NewPanelSprite = PanelEnd;
        }
        Panel.GetComponent<SpriteRenderer>().sprite = NewPanelSprite;
        m_TransType = ETransType.PTT_SHOW;
        m_Audio.PlayOneShot(MovePanel);
        if(!m_IsActive)
        {
            BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");
            BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");
            StartCoroutine(DelayAction(ShowPanelTime, () => { HidePanel();}));
        }
    }

    /// <summary>
    /// The value text is hidden before the slide up; arrival leads to OnPanelHided.
    /// </summary>
    void HidePanel()
    {
        HideUI();
        m_TransType = ETransType.PTT_HIDE;
        m_Audio.PlayOneShot(MovePanel);
    }

    void ShowFeatureWinText()
    {
        m_Audio.PlayOneShot(Finish);
        m_IsNeedShowWinText = true;
        m_ShowWinTextTime = 0f;
        FeatureWinValueText.gameObject.SetActive(true);
        // The count-up target is read from the slot machine at this moment.
        m_TotalWinSum = m_SlotMachine.GetWinSum();
        SetFeatureWinText(0);
    }

    /// <summary>
    /// Shows the integer part, then schedules itself with 1% of the total added until the total is
    /// reached. For a total of 250 it shows 0, 2, 5, 7 … and then exactly 250. A total of 0 or less
    /// is shown at once.
    /// </summary>
    void SetFeatureWinText(float _WinSum)
    {
        if (_WinSum>=m_TotalWinSum)
        {
            FeatureWinValueText.text = m_TotalWinSum.ToString();
            return;
        }
        string Text = ((int)_WinSum).ToString();
        FeatureWinValueText.text = Text;
        float Timeout = ShowWinTextTimeout / 200f;
        StartCoroutine(DelayAction(Timeout, () => { SetFeatureWinText(_WinSum + m_TotalWinSum/100f); }));
    }

    /// <summary>
    /// On finish, the count-up starts, and after HideBonusPanelDelay the base UI returns and the
    /// tournament UI reappears if a tournament is active; the panel itself hides through the Update
    /// timer. For an extension, the hide is scheduled here. A starting bonus needs nothing here
    /// because ShowPanel already scheduled its hide.
    /// </summary>
    void OnPanelShowed()
    {
        if (m_IsFinish)
        {
            ShowFeatureWinText();
            StartCoroutine(DelayAction(HideBonusPanelDelay, () => {
                BaseUIGroup.SetActive(true);
                BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeOut");
                BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeOut");
                BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeIn");
                if (m_SlotMachine.m_IsTournamentActive)
                {
                    m_SlotMachine.m_TournamentGame.SetUIVisible(true, true);
                }
            }));
        }
        else
        {
            if(m_IsActive)
            {
                StartCoroutine(DelayAction(ShowPanelTime, () => { HidePanel(); })); 
            }
        }
    }

    /// <summary>
    /// Background music starts only after the panel for a new bonus hides. The slot machine gets
    /// the same flags, and on finish the bonus UI is disabled after that call.
    /// </summary>
    void OnPanelHided()
    {
        if (!m_IsActive && !m_IsFinish)
        {
            BonusBackgroundGroup.GetComponent<AudioSource>().Play();
        }
        m_SlotMachine.OnHidedBonusPanel(m_IsActive, m_IsFinish);
        if (m_IsFinish)
        {
            BonusUIGroup.SetActive(false);
        }
    }

    void OnShowedFeatureWinText()
    {
        // Clearing the flag stops Update from calling this again.
        m_IsNeedShowWinText = false;
        m_ShowWinTextTime = 0;
       
        HidePanel();
    }

    void HideUI()
    {
        FeatureWinValueText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits _DeltaTime seconds of scaled game time, then runs the callback; every timed step in
    /// this class goes through it.
    /// </summary>
    IEnumerator DelayAction(float _DeltaTime, Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}
};
