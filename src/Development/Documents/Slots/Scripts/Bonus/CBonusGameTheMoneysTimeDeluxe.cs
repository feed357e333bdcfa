/*
 * Runs the free-games bonus overlay: a panel slides between a hidden and a shown position in
 * Update, and each arrival calls OnPanelShowed or OnPanelHided, which schedule later steps with
 * DelayAction coroutines and report back to the slot machine. ShowPanel(bool, bool) picks one of
 * three paths from its two flags: entering the bonus (not active), extra free games (active, not
 * finished) and the end of the bonus (finished), where a feature-win count-up runs before the
 * panel leaves. Init must run first, since every path uses the slot machine and AudioSource it
 * stores. MovePanelSpeed and ShowPanelTime are rewritten on each show and hide, so the path in
 * progress sets the timing of the next slide.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class CBonusGameTheMoneysTimeDeluxe : MonoBehaviour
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

    /// <summary>
    /// Rewritten by ShowPanel and HidePanel (100 on entry, 7 otherwise), so the inspector value
    /// only holds until the first show.
    /// </summary>
    public float MovePanelSpeed = 7.0f;

    public TextMeshProUGUI SpinCountText;
    public TextMeshProUGUI WinText;
    public TextMeshProUGUI FeatureWinValueText;

    public int SpinCount = 15;
    /// <summary>
    /// Used twice: Update hides the panel once the feature-win text has been up this long, and
    /// SetFeatureWinText waits a two-hundredth of it between count-up steps.
    /// </summary>
    public float ShowWinTextTimeout = 7.0f;
    /// <summary>
    /// Seconds between the end panel arriving and the fade back to the base UI.
    /// </summary>
    public float HideBonusPanelDelay = 4f;


    public GameObject AnimObjectBonus;

    public AudioClip MovePanel;
    public AudioClip Finish;
    public AudioClip RunBonusSound;

    /// <summary>
    /// Direction of the current panel slide; PTT_INACTIVE makes Update skip the movement and only
    /// run the win-text timer.
    /// </summary>
    private enum ETransType {
        PTT_INACTIVE = 0,
        PTT_SHOW,
        PTT_HIDE
    }

    private ETransType                     m_TransType;
    private CSlotMachineTheMoneysTimeDeluxe m_SlotMachine;

    private bool       m_IsNeedShowWinText;
    private float      m_ShowWinTextTime;
    private bool       m_IsActive;
    private bool       m_IsFinish;
    private AudioSource m_Audio;
    /// <summary>
    /// Final value of the feature-win count-up, read from the slot machine when the count starts.
    /// </summary>
    private int        m_TotalWinSum;
    private int        m_SelectedIconIndex = -1;

    /// <summary>
    /// The panel waits 4.5 units above the shown position and slides down to it. MinTransformOffset
    /// is compared with a squared distance, so the snap happens within about 0.022 units.
    /// ShowPanelTime is the wait before the next step once the panel is up.
    /// </summary>
    private Vector3 PanelHidePosition = new Vector3( 0f, 4.5f, 1.0f );
    private Vector3 PanelShowPosition = new Vector3( 0f, 0f, 1.0f );
    private float   MinTransformOffset = 0.0005f;
    private float   ShowPanelTime = 3.0f;


    /// <summary>
    /// Must run before any show or load, since the other methods read the slot machine and m_Audio
    /// stored here.
    /// </summary>
    public void Init( CSlotMachineTheMoneysTimeDeluxe _SlotMachine ) {
        this.m_SlotMachine = _SlotMachine; 
        this.m_TransType  = ETransType.PTT_INACTIVE;

        this.m_Audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// The flags map to texts as follows: entering (false, false) shows FreeGamesText,
    /// FreeGamesMultipleText and the run animation object; extra games (true, false) shows
    /// MoreFreeGamesText and FreeGamesMultipleText; a finish shows FeatureWinText as its only text.
    /// Spin count and win are read from the slot machine before the slide starts.
    /// </summary>
    public void ShowPanel( bool _IsActive, bool _IsFinish ) {
        this.m_IsActive = _IsActive;
        this.m_IsFinish = _IsFinish;
        BonusBackgroundGroup.SetActive( true );
        BonusUIGroup.SetActive( true );
        AnimObjectBonus.SetActive( !m_IsActive );

        HideUI();
        FreeGamesText.SetActive( !m_IsFinish && !m_IsActive );
        MoreFreeGamesText.SetActive( !m_IsFinish && m_IsActive );
        FreeGamesMultipleText.SetActive( !m_IsFinish );
        FeatureWinText.SetActive( m_IsFinish );

        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        SetWinText( m_SlotMachine.GetWinSum() );

        ShowPanel();

        // The bonus background music is stopped only when both flags are set.
        if ( m_IsActive && m_IsFinish ) {
            BonusBackgroundGroup.GetComponent<AudioSource>().Stop();
        }
    }

    /// <summary>
    /// Enters the bonus view straight away, without the panel slide or the background fades, and
    /// starts the bonus music at once.
    /// </summary>
    public void LoadGame() {
        BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimInvisible");
        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);
        HideUI();
        SetSpinCountText( m_SlotMachine.GetBonusSpinCount() );
        SetWinText( m_SlotMachine.GetWinSum() );
        BonusBackgroundGroup.GetComponent<AudioSource>().Play();
    }

    public void SetSpinCountText( int _SpinCount ) {
        this.SpinCountText.text = _SpinCount.ToString();
    }

    public void SetWinText( int _WinSum ) {
        this.WinText.text = _WinSum.ToString();
    }

    /// <summary>
    /// The win-text timer runs before the early return, so it keeps counting while no slide is
    /// under way. Lerp moves a fixed share of the remaining distance each frame: about 12% at speed
    /// 7 and 60 frames per second. At speed 100 the share is clamped to 1 whenever a frame lasts
    /// 0.01 s or more, so the panel lands in one frame.
    /// </summary>
    private void Update() {
        if ( m_IsNeedShowWinText ){
            m_ShowWinTextTime += Time.deltaTime;
            if ( m_ShowWinTextTime > ShowWinTextTimeout ) {
                OnShowedFeatureWinText();
            }
        }

        if ( this.m_TransType == ETransType.PTT_INACTIVE ) {
            return;
        }

        Vector3 DestinationPos = m_TransType == ETransType.PTT_SHOW? PanelShowPosition : PanelHidePosition;
        Panel.transform.position = Vector3.Lerp( Panel.transform.position, DestinationPos, Mathf.Min( MovePanelSpeed * Time.deltaTime, 1 ) );

        if ( Vector3.SqrMagnitude( Panel.transform.position - DestinationPos ) < MinTransformOffset ) {
            Panel.transform.position = DestinationPos;

            if ( this.m_TransType == ETransType.PTT_SHOW ) {
                OnPanelShowed();
            }
            else if ( this.m_TransType == ETransType.PTT_HIDE ) {
                OnPanelHided();
            }
            // Cleared after the callback, so a callback that set a new slide directly would be
            // undone here; the callbacks in this class start further slides through DelayAction
            // instead.
            this.m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    /// <summary>
    /// The panel always starts from the hidden position. On entry it gets no sprite, speed 100 and
    /// a zero delay, so the slide ends almost at once and the run animation follows. The end panel
    /// uses PanelEnd and extra games use PanelSelect, both with speed 7 and a 3-second delay.
    /// </summary>
    private void ShowPanel() {
        Panel.transform.position = this.PanelHidePosition;
        Panel.SetActive( true );

        Sprite panel = PanelSelect;
        if ( m_IsFinish ) {
            panel = PanelEnd;
        }

        if ( !m_IsActive ) {
            MovePanelSpeed = 100f;
            ShowPanelTime = 0f;
            panel = null;
        }
        else {
            MovePanelSpeed = 7f;
            ShowPanelTime = 3f;
        }

        Panel.GetComponent<SpriteRenderer>().sprite = panel;

        m_TransType = ETransType.PTT_SHOW;

        // The slide sound plays for extra games and the end, not on entry.
        if ( m_IsActive || m_IsFinish ) {
            m_Audio.PlayOneShot( MovePanel );
        }

        if (!m_IsActive)
        {
            BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");
            BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");
            // Runs after ShowPanelTime, which this path has just set to 0, so the reel switch and
            // run animation start about a frame later while the fades play.
            StartCoroutine(DelayAction(ShowPanelTime, () => { m_SlotMachine.SetCurrentReel(true); StartAnimObjectBonus(); }));
	    }
    }

    /// <summary>
    /// The run sound comes 0.35 s after the animation starts, and the panel leaves 4 s after it
    /// starts.
    /// </summary>
    private void StartAnimObjectBonus()
    {
        AnimObjectBonus.GetComponent<Animator>().PlayInFixedTime("RunAnim");
        StartCoroutine(DelayAction(0.35f, () => { m_Audio.PlayOneShot(RunBonusSound); }));
        StartCoroutine(DelayAction(4.00f, () => { HidePanel(); }));
    }

    /// <summary>
    /// Restores speed 7 and the 3-second delay, since the entry path set 100 and 0 and would
    /// otherwise make the slide out instant.
    /// </summary>
    private void HidePanel() {
        MovePanelSpeed = 7f;
        ShowPanelTime = 3f;
        HideUI();
        m_TransType = ETransType.PTT_HIDE;

        m_Audio.PlayOneShot( this.MovePanel );
    }

    /// <summary>
    /// Arms the Update timer and starts the count-up from zero; the total is read at the moment the
    /// count starts.
    /// </summary>
    private void ShowFeatureWinText() {
        m_Audio.PlayOneShot( Finish );
        m_IsNeedShowWinText = true;
        m_ShowWinTextTime = 0;
        FeatureWinValueText.gameObject.SetActive(true);

        m_TotalWinSum = m_SlotMachine.GetWinSum();
        SetFeatureWinText( 0 );
    }

    /// <summary>
    /// Recursive count-up: each call shows the truncated value and schedules the next call with 1%
    /// of the total added, so about 100 steps take at least half of ShowWinTextTimeout. Example: a
    /// total of 500 and a timeout of 7 show 0, 5, 10 and so on every 0.035 s. Once the sum reaches
    /// the total, the exact total is shown and the chain stops. A total of 0 shows 0 at once.
    /// </summary>
    private void SetFeatureWinText(float _WinSum) {
        if ( _WinSum >= m_TotalWinSum ) {
            FeatureWinValueText.text = m_TotalWinSum.ToString();
            return;
        }
        string text = ( (int)_WinSum ).ToString();
        this.FeatureWinValueText.text = text;

        float delay = ShowWinTextTimeout / 200;
        StartCoroutine( DelayAction( delay, ()=> { SetFeatureWinText(_WinSum + m_TotalWinSum/100f ); } ) );
    }

    /// <summary>
    /// End path: the count-up starts at once, the fade back to the base UI follows after
    /// HideBonusPanelDelay, and SetCurrentReel(false) comes two seconds after that. The panel
    /// itself is hidden by the Update timer. Extra-games path: the panel leaves after
    /// ShowPanelTime. The entry path does nothing here, because its next step was already scheduled
    /// in ShowPanel.
    /// </summary>
    private void OnPanelShowed() {
        if ( m_IsFinish ) {
            ShowFeatureWinText();

            StartCoroutine( DelayAction( HideBonusPanelDelay, () => {
                StartCoroutine(DelayAction(2f, () => {
                    m_SlotMachine.SetCurrentReel(false);
                }));
                BaseUIGroup.SetActive(true);
                BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeOut");
                BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeOut");
                BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeIn");
                if (this.m_SlotMachine.m_IsTournamentActive == true)
                {
                    this.m_SlotMachine.m_TournamentGame.SetUIVisible(true, true);
                }            
            }));
        }
        else if ( m_IsActive ) {
            StartCoroutine( DelayAction( ShowPanelTime, () => { HidePanel(); } ) );
        }
    }

    /// <summary>
    /// The bonus music starts here only after the entry panel leaves. The slot machine is told with
    /// both flags before the bonus UI is switched off at the end of the bonus.
    /// </summary>
    private void OnPanelHided() {
        if ( !m_IsActive && !m_IsFinish ) {
            BonusBackgroundGroup.GetComponent<AudioSource>().Play();
        }

        m_SlotMachine.OnHidedBonusPanel( m_IsActive, m_IsFinish );

        if ( m_IsFinish ) {
            BonusUIGroup.SetActive( false );
        }
    }

    private void OnShowedFeatureWinText() {
        m_IsNeedShowWinText = false;
        m_ShowWinTextTime = 0;

        HidePanel();
    }

    /// <summary>
    /// Only the feature-win value is hidden here; the other texts are set per call in ShowPanel.
    /// </summary>
    private void HideUI() {
        this.FeatureWinValueText.gameObject.SetActive(false);    
    }

    /// <summary>
    /// Waits the given seconds and then runs the callback. Unity stops the coroutine if this object
    /// is disabled before then, and the callback then never runs.
    /// </summary>
    private IEnumerator DelayAction( float _DeltaTime, System.Action _Callback ) {
        yield return new WaitForSeconds( _DeltaTime );
        _Callback();
    }
}
