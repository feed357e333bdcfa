/*
 * Drives the free-games bonus panel and the switch between the base and bonus screen groups.
 * ShowPanel(bool, bool) uses two flags to pick the texts and the panel sprite, then starts a
 * slide. Update lerps the panel and, on arrival, calls OnPanelShowed or OnPanelHided. Those steps
 * schedule the next action through DelayAction coroutines and finally hand control back with
 * m_SlotMachine.OnHidedBonusPanel. On finish, the feature win counts up and the panel hides after
 * a timeout. Init must run before anything else, because it binds the machine and the audio
 * source.
 */
using UnityEngine;
using System.Collections;

public class CBonusGameFruitsOfRa : MonoBehaviour
{
    enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE,
    }

    public float MovePanelSpeed = 7.0f;
    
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

    public TMPro.TextMeshProUGUI SpinCountText;
    public TMPro.TextMeshProUGUI WinText;
    public TMPro.TextMeshProUGUI FeatureWinValueText;
    
    public int SpinCount = 15;
    public float ShowWinTextTimeout = 7.0f;

    public float HideBonusPanelDelay = 4.0f;

    /// <summary>
    /// Hidden position is 4.5 units above the shown one. The panel slides vertically between the
    /// two.
    /// </summary>
    private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    private float MinTransformOffset = 0.0005f;
    private float ShowPanelTime = 3.0f;

    public AudioClip MovePanel;
    public AudioClip Finish;

    private ETransType m_TransType;
    private CSlotMachineFruitsOfRa m_SlotMachine;

    private int m_SelectedIconIndex = -1;

    private bool m_IsNeedShowWinText;
    private float m_ShowWinTextTime;

    private bool m_IsActive;
    private bool m_IsFinish;

    private AudioSource m_Audio;

    private int m_TotalWinSum;

    public void Init(CSlotMachineFruitsOfRa _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;

        m_TransType = ETransType.PTT_INACTIVE;

        m_Audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Flag meanings by case: (false, false) is a new bonus and shows FreeGamesText; (true, false)
    /// adds spins and shows MoreFreeGamesText. Any finish call shows FeatureWinText and hides the
    /// free-games multiple text.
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

        // With both flags set, the bonus background music stops while the panel shows.
        if (m_IsActive && m_IsFinish)
        {
            BonusBackgroundGroup.GetComponent<AudioSource>().Stop();
        }
    }

    /// <summary>
    /// Restores the bonus screen directly, with no panel slide. The base UI is hidden through its
    /// "BaseUIAnimInvisible" state, and bonus music starts.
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

    // Update is called once per frame
    void Update()
    {
        // Once the feature win is showing, the panel hides after ShowWinTextTimeout seconds (7 by
        // default).
        if(m_IsNeedShowWinText)
        {
            m_ShowWinTextTime += Time.deltaTime;
            if(m_ShowWinTextTime > ShowWinTextTimeout)
            {
                OnShowedFeatureWinText();
            }
        }

        if (m_TransType == ETransType.PTT_INACTIVE)
            return;

        Vector3 DesPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;

        // Each frame covers min(speed · dt, 1) of the remaining distance, which gives an ease-out.
        // The cap stops a long frame from overshooting. Example: speed 7 and dt 1/60 gives about
        // 11.7% per frame.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, DesPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

        float SqrMagnitude = Vector3.SqrMagnitude(Panel.transform.position - DesPosition);
        // The slide finishes once the squared distance drops below 0.0005, which is roughly 0.022
        // units away.
        if (SqrMagnitude >= MinTransformOffset)
            return;

        Panel.transform.position = DesPosition;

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

    

    private void ShowPanel()
    {        
        // Every show slides in from the hidden position.
        Panel.transform.position = PanelHidePosition;
        Panel.SetActive(true);

        Sprite iconSprite = PanelSelect;
        // The select sprite is used only for a new bonus; retriggers and the finish use the end
        // sprite.
        if (m_IsFinish || m_IsActive)
            iconSprite = PanelEnd;

        Panel.GetComponent<SpriteRenderer>().sprite = iconSprite;

        m_TransType = ETransType.PTT_SHOW;

        m_Audio.PlayOneShot(MovePanel);

        // For a new bonus, HidePanel is scheduled ShowPanelTime (3 s) after the slide starts, not
        // after it arrives. The retrigger case schedules its hide in OnPanelShowed instead.
        if (!m_IsActive)
        {
            BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");
            BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");

            StartCoroutine(DelayAction(ShowPanelTime, delegate ()
            {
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

    private void ShowFeatureWinText()
    {
        m_Audio.PlayOneShot(Finish);

        m_IsNeedShowWinText = true;
        m_ShowWinTextTime = 0.0f;
        FeatureWinValueText.gameObject.SetActive(true);

        m_TotalWinSum = m_SlotMachine.GetWinSum();
        SetFeatureWinText(0.0f);
    }

    /// <summary>
    /// Counts up by 1% of the total every ShowWinTextTimeout / 200 seconds, so it takes about half
    /// the timeout. Example: total 500 and timeout 7 adds 5 every 0.035 s. The last value written
    /// is the exact total, and a total of 0 shows 0 at once.
    /// </summary>
    private void SetFeatureWinText(float _WinSum)
    {
        if(_WinSum >= m_TotalWinSum)
        {
            FeatureWinValueText.text = m_TotalWinSum.ToString();
            return;
        }

        string StrWinSum = ((int)_WinSum).ToString();
        FeatureWinValueText.text = StrWinSum;

        float DelayTime = ShowWinTextTimeout / 200.0f;

        StartCoroutine(DelayAction(DelayTime, delegate ()
        {
            SetFeatureWinText(_WinSum + m_TotalWinSum / 100.0f);
        }));
    }

    private void OnPanelShowed()
    {
        if (m_IsFinish)
        {
            ShowFeatureWinText();

            // HideBonusPanelDelay (4 s) after arrival, the screen groups fade back to base. The
            // panel itself hides separately, once the feature win timeout in Update runs out.
            StartCoroutine(DelayAction(HideBonusPanelDelay, delegate ()
            {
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
        else if (m_IsActive)
        {
            StartCoroutine(DelayAction(ShowPanelTime, delegate ()
            {
                HidePanel();
            }));
        }      
    }

    private void OnPanelHided()
    {
        // Bonus music starts only after a new bonus's panel has hidden.
        if (!m_IsActive && !m_IsFinish)
        {
            BonusBackgroundGroup.GetComponent<AudioSource>().Play();
        }

        // Hands control back to the machine with the same flags that opened the panel.
        m_SlotMachine.OnHidedBonusPanel(m_IsActive, m_IsFinish);

        if(m_IsFinish)
        {           
            BonusUIGroup.SetActive(false);
        }
    }

    private void OnShowedFeatureWinText()
    {
        m_IsNeedShowWinText = false;
        m_ShowWinTextTime = 0.0f;

        HidePanel();       
    }

    private void HideUI()
    {
        FeatureWinValueText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits the given seconds in scaled time, then runs the callback. The wait runs as a coroutine
    /// on this component.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);

        _Callback();
    }
}
