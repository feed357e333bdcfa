/*
 * Runs the free-games panel for Dragons Deep. ShowPanel picks the panel text from whether the
 * bonus is already running, whether it has finished, and the scatter count. It also fills the spin
 * count and win, then slides Panel in. Update eases Panel toward its target and calls
 * OnPanelShowed or OnPanelHided on arrival. The entry panel hides itself after ShowPanelTime and
 * switches the reels to bonus. The retrigger panel also hides after that delay. The finish panel
 * counts up the feature win, fades back to the base UI, and hides when its timer runs out.
 * LoadGame restores the bonus view without any panel.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using System;

public class CBonusGameDragonsDeep : MonoBehaviour
{
    public GameObject BaseBackgroundGroup;
    public GameObject BaseUIGroup;
    public GameObject BonusBackgroundGroup;
    public GameObject BonusUIGroup;

    public GameObject Panel;

    public GameObject FreeGamesText3;
    public GameObject FreeGamesText4;
    public GameObject FreeGamesText5;
    public GameObject FeatureWinText;

    public GameObject MoreFreeGamesText3;
    public GameObject MoreFreeGamesText4;
    public GameObject MoreFreeGamesText5;

    public Sprite PanelSelect;
    public Sprite PanelEnd;

    public TextMeshProUGUI SpinCountText;
    public TextMeshProUGUI WinText;
    public TextMeshProUGUI FeatureWinValueText;

    /// <summary>
    /// Inactive means Panel is not moving; show and hide name the position Update is easing toward.
    /// </summary>
    private enum ETransType : int
    {
        PTT_INACTIVE = 0,
        PTT_SHOW = 1,
        PTT_HIDE = 2
    };

    //speed
    private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    public float MovePanelSpeed = 7.0f;
    private float MinTransformOffset = 0.0005f;

    public AudioClip MovePanel;
    public AudioClip Finish;
    public float ShowWinTextTimeout = 7;

    private ETransType m_TransType;
    private CSlotMachineDragonsDeep m_SlotMachine;
    private bool m_IsNeedShowWinText;
    private float m_ShowWinTextTime;
    private int m_SelectedIconIndex = -1;
    private bool m_IsActive = false;
    private bool m_IsFinish = false;
    private AudioSource m_Audio;

    //Сумма на выигрыш в блоке Feature Win
    private int m_TotalWinSum;

    public int SpinCount = 15;

    public float HideBonusPanelDelay = 4;

    private float ShowPanelTime = 3;

    public void Init(CSlotMachineDragonsDeep _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;
        m_Audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// _IsActive marks a retrigger during running free games and _IsFinish the end of the bonus;
    /// together they pick the free-games, more-free-games or feature-win text.
    /// </summary>
    public void ShowPanel(bool _IsActive, bool _IsFinish, int QtyWinScatter)
    {
        m_IsActive = _IsActive;
        m_IsFinish = _IsFinish;

        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);

        HideUI();

        FreeGamesText3.SetActive(!m_IsFinish && !m_IsActive && QtyWinScatter == 3);
        FreeGamesText4.SetActive(!m_IsFinish && !m_IsActive && QtyWinScatter == 4);
        // Five or more scatters share the five-scatter text.
        FreeGamesText5.SetActive(!m_IsFinish && !m_IsActive && QtyWinScatter >= 5);
        
        MoreFreeGamesText3.SetActive(!m_IsFinish && m_IsActive && QtyWinScatter == 3);
        MoreFreeGamesText4.SetActive(!m_IsFinish && m_IsActive && QtyWinScatter == 4);
        MoreFreeGamesText5.SetActive(!m_IsFinish && m_IsActive && QtyWinScatter >= 5);

        FeatureWinText.SetActive(m_IsFinish);
        
        // A zero scatter count shows 0 spins without asking the slot machine.
        if (QtyWinScatter != 0)
        {
            SetSpinCountText(m_SlotMachine.GetBonusSpinCount(QtyWinScatter));
        }
        else
        {
            SetSpinCountText(0);
        }

        SetWinText(m_SlotMachine.GetWinSum()); //ЭТО СУММА В ЦЕЛЫЙ

        ShowPanel();

        // Bonus music is stopped only when both flags are set.
        if (m_IsActive && m_IsFinish)
        {
            BonusBackgroundGroup.GetComponent<AudioSource>().Stop();
        }
    }

    /// <summary>
    /// Restores the bonus screen directly, hiding the base UI and showing the spin count for three
    /// scatters, with bonus music playing.
    /// </summary>
    public void LoadGame()
    {
        BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimInvisible");

        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);

        HideUI();

        SetSpinCountText(m_SlotMachine.GetBonusSpinCount(3));

        SetWinText(m_SlotMachine.GetWinSum()); //ЭТО СУММА В ЦЕЛЫЙ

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
        // The feature-win timer runs on its own, whether or not Panel is moving.
        if (m_IsNeedShowWinText)
        {
            m_ShowWinTextTime += Time.deltaTime;
            if (m_ShowWinTextTime > ShowWinTextTimeout)
            {
                OnShowedFeatureWinText();
            }
        }
        
        if (m_TransType == ETransType.PTT_INACTIVE)
        {
            return;
        }

        Vector3 TargetPosition = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;
        // Moves a fixed fraction of the remaining distance each frame, e.g. 7 x 0.016 = 0.112. The
        // cap at 1 keeps a long frame from overshooting.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));
        
        // Snaps once the squared distance is below 0.0005, about 0.022 units, since easing alone
        // never quite arrives.
        if (Vector3.SqrMagnitude(Panel.transform.position - TargetPosition) < MinTransformOffset)
        {
            Panel.transform.position = TargetPosition;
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
    /// Each slide starts from the hidden position. The end sprite serves both finish and retrigger
    /// panels; the select sprite is used only on entry.
    /// </summary>
    private void ShowPanel()
    {
        Panel.transform.position = PanelHidePosition;
        Panel.SetActive(true);

        Sprite PanelSprite = PanelSelect;
        if (m_IsFinish || m_IsActive)
        {
            PanelSprite = PanelEnd;
        }

        Panel.GetComponent<SpriteRenderer>().sprite = PanelSprite;

        m_TransType = ETransType.PTT_SHOW;

        m_Audio.PlayOneShot(MovePanel);

        // Only on entry: bonus visuals fade in and base UI fades out, then after ShowPanelTime the
        // reels switch to bonus and the panel slides away.
        if (!m_IsActive)
        {
            BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");
            BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");

            StartCoroutine(DelayAction(ShowPanelTime, () =>
            {
                m_SlotMachine.SetCurrentReel(true);
                HidePanel();
            }));
        }
    }

    private void HidePanel()
    {
        HideUI();
        m_TransType = ETransType.PTT_HIDE;

        m_Audio.PlayOneShot(MovePanel);
    }

    /// <summary>
    /// Starts the timer that Update turns into OnShowedFeatureWinText after ShowWinTextTimeout, and
    /// starts counting the shown win up from zero.
    /// </summary>
    private void ShowFeatureWinText()
    {
        m_Audio.PlayOneShot(Finish);
        m_IsNeedShowWinText = true;
        m_ShowWinTextTime = 0;
        FeatureWinValueText.gameObject.SetActive(true);

        //Получаем выигрыш
        m_TotalWinSum = m_SlotMachine.GetWinSum();

        SetFeatureWinText(0);
    }

    /// <summary>
    /// Each call shows the value, then schedules the next with 1% of the total added, every
    /// timeout/200 seconds. The total is reached after about 100 steps, half the timeout, e.g. 7 s
    /// gives 0.035 s steps and 3.5 s. A total of zero or less shows at once.
    /// </summary>
    private void SetFeatureWinText(float _WinSum)
    {
        if (_WinSum >= m_TotalWinSum)
        {
            FeatureWinValueText.text = m_TotalWinSum.ToString();
        }

        else
        {
            // The running value is truncated to a whole number for display.
            String BetString = ((int)_WinSum).ToString();
            FeatureWinValueText.text = BetString;

            float NextUpdateTime = ShowWinTextTimeout / 200f;

            StartCoroutine(DelayAction(NextUpdateTime, () =>
            {
                SetFeatureWinText(_WinSum + m_TotalWinSum / 100f);
            }));
        }
    }


    private void OnPanelShowed()
    {
        if (m_IsFinish)
        {
            ShowFeatureWinText();

            // This fade back to base runs on its own timer. The panel itself hides later, when
            // ShowWinTextTimeout runs out in Update. The reels switch back 2 s after the fade
            // starts.
            StartCoroutine(DelayAction(HideBonusPanelDelay, () =>
            {
                StartCoroutine(DelayAction(2, () =>
                {
                    m_SlotMachine.SetCurrentReel(false);
                }));

                BaseUIGroup.SetActive(true);

                BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeOut");
                BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeOut");
                BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeIn");

                if (m_SlotMachine.m_IsTournamentActive )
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
    /// Bonus music starts only after the entry panel. The slot machine is told which panel closed,
    /// and after the finish panel the bonus UI is switched off.
    /// </summary>
    private void OnPanelHided()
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

    private void OnShowedFeatureWinText()
    {
        m_IsNeedShowWinText = false;
        m_ShowWinTextTime = 0;
        HidePanel();
    }

    private void HideUI()
    {
        FeatureWinValueText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits in scaled game time, then runs the callback on the main thread.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

}
