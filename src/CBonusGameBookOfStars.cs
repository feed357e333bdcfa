/*
 * Runs the bonus feature panel in three modes set by ShowPanel's flags: an intro that pages
 * through a shuffled book to pick the bonus icon, a retrigger that shows the icon already chosen,
 * and a finish that counts up the feature win. Update slides the panel in by interpolation, and
 * its arrival calls OnPanelShowed, which starts that mode's step. Each step ends by sliding the
 * panel out, after which OnPanelHided reports the mode to the slot machine. Book paging moves
 * forward through animation-event callbacks that share RandomIndex and m_PlayingIconIndex. Init
 * must run before any other call.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class CBonusGameBookOfStars : MonoBehaviour
{
    /// <summary>
    /// Panel motion state read by Update; any value other than inactive makes Update move the panel
    /// toward the matching position every frame.
    /// </summary>
    private enum ETransType
    {
        PTT_INACTIVE = 0,       // ничего не делать
        PTT_SHOW = 1,         // приблизить к месту
        PTT_HIDE = 2,         // убрать с места
    }

    public GameObject BaseBackgroundGroup;
    public GameObject BaseUIGroup;
    public GameObject BonusBackgroundGroup;
    public GameObject BonusUIGroup;
    public GameObject Panel;
    public GameObject BookAnim;
    public GameObject FreeGamesText;
    public GameObject FeatureWinText;
    public GameObject MoreFreeGamesText;
    public GameObject SelectedIcon;
    public GameObject PayLabel_x3;
    public GameObject PayLabel_x4;
    /// <summary>
    /// Interpolation factor per second; Update multiplies it by the frame time and caps the product
    /// at 1.
    /// </summary>
    public float  MovePanelSpeed      = 7.0f;
    public Sprite PanelSelect;
    public Sprite PanelSelected;
    public Sprite PanelEnd;
    public Image IconImage;
    public TextMeshProUGUI   SpinCountText;
    public TextMeshProUGUI   WinText;
    public TextMeshProUGUI   FeatureWinValueText;
    public List<TextMeshProUGUI> PayDataValueTexts;
    public List<CSymbolBookOfStars> AllIcons;
    public int SpinCount = 10;

    public float BookTimeout = 5.25f;
    public float BookFadeInTime = 1.0f;
    public float BookOpenTime = 0.75f;
    public float BookAnimPageTime = 0.5f;
    public float SelectIconTimeout = 0.3f;
    public float ShowSelectedIconTimeout = 2.0f;
    public float ShowWinTextTimeout = 7.0f;
    public float HideBonusPanelDelay = 4.0f;
    /// <summary>
    /// Position in RandomIndex of the next page clip; it goes up by one each time a page clip is
    /// started.
    /// </summary>
    private int m_PlayingIconIndex = 0;

    /// <summary>
    /// Shuffled icon indices in the order the book shows them; the last entry is the icon that gets
    /// selected.
    /// </summary>
    private List<int> RandomIndex = new List<int>();

    /// <summary>
    /// Start point when sliding in and end point when sliding out, 4.5 units above the shown
    /// position.
    /// </summary>
    private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);
    private Vector3 PanelShowPosition = new Vector3(0, 0, 1);

    public AudioClip MovePanel;
    public AudioClip Book;
    public AudioClip Page;
    public AudioClip Finish;
    public AudioClip SelectedIcons;
    public AudioClip BonusBgStart;
    public AudioClip PageSelected;

    /// <summary>
    /// Threshold on the squared distance, which is a distance of about 0.022 units.
    /// </summary>
    private const float MinTransformOffset = 0.0005f;

    private ETransType m_TransType	= ETransType.PTT_INACTIVE;

    private CSlotMachineBookOfStars m_SlotMachine;

    private bool m_IsNeedOpenBook = false;
    private float m_BookTime = 0.0f;

    /// <summary>
    /// Index into AllIcons of the icon picked by OpenBook; it stays -1 until OpenBook first runs.
    /// </summary>
    private int m_SelectedIconIndex = -1;

    private bool m_IsNeedSelectIcon = false;
    private float m_SelectIconTime = 0.0f;

    /// <summary>
    /// This flag and timer, like the win-text pair below, are polled by Update; once the timer
    /// passes its timeout, the handler clears both and slides the panel out.
    /// </summary>
    private bool m_IsNeedShowSelectedIcon = false;
    private float m_ShowSelectedIconTime = 0.0f;

    private bool m_IsNeedShowWinText = false;
    private float m_ShowWinTextTime = 0.0f;

    private bool m_IsActive = false;
    private bool m_IsFinish = false;
    private AudioSource m_Audio;
    /// <summary>
    /// Win captured when the count-up starts, so the count-up ends on this value even if the
    /// machine's win sum changes later.
    /// </summary>
    private int m_TotalWinSum;

    /// <summary>
    /// Stores the machine that feeds the HUD's spin count and win sum, stops any panel motion, and
    /// takes this object's AudioSource for one-shot sounds.
    /// </summary>
    public void Init(CSlotMachineBookOfStars _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;
        m_Audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Intro mode has neither flag set, retrigger has only active set, and finish is any call with
    /// finish set. The SetActive calls show the book and free-games text only for intro, the
    /// more-free-games text only for retrigger, and the feature-win text only for finish.
    /// </summary>
    public void ShowPanel(bool _IsActive, bool _IsFinish)
    {
        RandomIndex.Clear();
        m_IsActive = _IsActive;
        m_IsFinish = _IsFinish;

        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);
        
        HideUI();

        BookAnim.SetActive(!m_IsFinish && !_IsActive);
        SelectedIcon.SetActive(!m_IsFinish);
        IconImage.gameObject.SetActive(m_IsActive);
        FreeGamesText.SetActive(!m_IsFinish && !m_IsActive);
        MoreFreeGamesText.SetActive(!m_IsFinish && m_IsActive);
        FeatureWinText.SetActive(m_IsFinish);

        // Finish mode also clears the reel icon sprite and rewinds the page index to the first
        // shuffled position.
        if (m_IsFinish)
        {
            BookAnim.SetActive(false);
            SelectedIcon.SetActive(false);
            SelectedIcon.GetComponent<SpriteRenderer>().sprite = null;
            m_PlayingIconIndex = 0;
        }

        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        SetWinText(m_SlotMachine.GetWinSum());

        ShowPanel();

        // With both flags set, the bonus background loop stops while the feature-win panel plays.
        if (m_IsActive && m_IsFinish)
        {
            BonusBackgroundGroup.GetComponent<AudioSource>().Stop();
        }
    }

    /// <summary>
    /// Restores the bonus screen directly, without the panel: the base UI snaps to its invisible
    /// clip, and the HUD and reel icon come from the machine's stored bonus icon type.
    /// </summary>
    public void LoadGame()
    {
        BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimInvisible");
        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);

        HideUI();

        ESymbolTypeBookOfStars type = m_SlotMachine.GetBonusIconType();
        // This random icon is only a fallback for when no icon in AllIcons has the stored type;
        // otherwise the first match below replaces it.
        CSymbolBookOfStars selectedIcon = AllIcons[GetRandomBonusIconIndex()];

        foreach (var i in AllIcons)
        {
            if (i.GetSymbolType() == type)
            {
                selectedIcon = i;
                break;
            }
        }

        SelectedIcon.GetComponent<SpriteRenderer>().sprite = selectedIcon.GetBonusIconOnReeel();
        IconImage.sprite = selectedIcon.GetBonusIconOnHUD();
        IconImage.gameObject.SetActive(true);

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

    public int GetRandomBonusIconIndex()
    {
        return UnityEngine.Random.Range(0, AllIcons.Count - 1);
    }

    /// <summary>
    /// The two display timers run before the motion check, so they keep counting while the panel is
    /// still. Motion eases out: at speed 7 and 60 frames per second, the panel covers about 11.7%
    /// of the remaining distance each frame, then snaps into place and fires the arrival handler
    /// for its direction.
    /// </summary>
    void Update()
    {
        if (m_IsNeedShowSelectedIcon)
        {
            m_ShowSelectedIconTime += Time.deltaTime;
            if (m_ShowSelectedIconTime > ShowSelectedIconTimeout)
            {
                OnShowedSelectedIcon();
            }
        }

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

        Vector3 _TargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, _TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

        if (Vector3.SqrMagnitude(Panel.transform.position - _TargetPosition) < MinTransformOffset)
        {
            Panel.transform.position = _TargetPosition;
            
            if (m_TransType == ETransType.PTT_SHOW)
            {
                OnPanelShowed();
            }
            else if (m_TransType == ETransType.PTT_HIDE)
            {
                OnPanelHided();
            }
            // This reset happens after the handler runs, so a handler that started a new slide
            // directly would have it cancelled here.
            m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    /// <summary>
    /// Always starts the slide from the hide position and picks the panel sprite by mode, with
    /// finish taking priority over active. The book intro clip starts 0.45 s later. The base and
    /// bonus layers cross-fade and SetCurrentReel(true) is called only while the active flag is
    /// unset.
    /// </summary>
    void ShowPanel()
    {
        Panel.transform.position = PanelHidePosition;
        Panel.SetActive(true);

        Sprite currentPanel = PanelSelect;
        if (m_IsActive)
            currentPanel = PanelSelected;
        if (m_IsFinish)
            currentPanel = PanelEnd;

        Panel.GetComponent<SpriteRenderer>().sprite = currentPanel;
        m_TransType = ETransType.PTT_SHOW;
        m_Audio.PlayOneShot(MovePanel);

        StartCoroutine(DelayAction(0.15f, () => 
        {
            // DO NOTHING
        }));

        StartCoroutine(DelayAction(0.45f, () =>
        {
            BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnimStart");
        }));

        if(m_IsActive == false)
        {
            BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");
            BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");
            m_SlotMachine.SetCurrentReel(true);
        }
    }

    /// <summary>
    /// Hides the pay labels and win value before sliding out; Update calls OnPanelHided once the
    /// panel arrives.
    /// </summary>
    void HidePanel()
    {
        HideUI();
        m_TransType = ETransType.PTT_HIDE;
        m_Audio.PlayOneShot(MovePanel);
    }

    /// <summary>
    /// Fills RandomIndex with 0 to Count-1, then swaps each position with a random one across the
    /// whole range. The last entry becomes the selected icon, so it is the final page reached.
    /// Paging begins half a second later in AnimOpenFirstIcon.
    /// </summary>
    void OpenBook()
    {
        m_IsNeedOpenBook = true;
        m_BookTime = 0.0f;

        int count = AllIcons.Count;
        RandomIndex.Clear();
        for (int i = 0; i < count; i++)
        {
            RandomIndex.Add(i);
        }

        for (int i = 0; i < count; i++)
        {
            int newIndex = UnityEngine.Random.Range(0, count);
            int oldIndex = RandomIndex[i];
            RandomIndex[i] = RandomIndex[newIndex];
            RandomIndex[newIndex] = oldIndex;
        }

        m_SelectedIconIndex = RandomIndex[count - 1];

        StartCoroutine(DelayAction(0.5f, () => 
        {
            AnimOpenFirstIcon();
        }));
    }

    void SelectIcon()
    {
        m_IsNeedSelectIcon = true;
        m_SelectIconTime = 0.0f;
    }

    void ShowSelectedIcon()
    {
        m_IsNeedShowSelectedIcon = true;
        m_ShowSelectedIconTime = 0.0f;
    }

    /// <summary>
    /// Starts the win display timer and begins counting up from zero toward the machine's current
    /// win.
    /// </summary>
    void ShowFeatureWinText()
    {
        m_Audio.PlayOneShot(Finish);
        m_IsNeedShowWinText = true;
        m_ShowWinTextTime = 0.0f;
        FeatureWinValueText.gameObject.SetActive(true);

        m_TotalWinSum = m_SlotMachine.GetWinSum();
        SetFeatureWinText(0);
    }

    /// <summary>
    /// Counts up by calling itself: each call shows the truncated value, then schedules the next
    /// call after ShowWinTextTimeout/200 with the value raised by a hundredth of the total. With a
    /// total of 500 and a timeout of 7, it adds 5 every 0.035 s and reaches 500 in about 3.5 s. The
    /// last call writes the exact total, and a total of 0 is written at once.
    /// </summary>
    void SetFeatureWinText(float _WinSum)
    {
        if (_WinSum >= m_TotalWinSum)
        {
            FeatureWinValueText.text = m_TotalWinSum.ToString();
            return;
        }

        string winString = ((int)_WinSum).ToString();

        FeatureWinValueText.text = winString;
        float delta = ShowWinTextTimeout / 200.0f;
        StartCoroutine(DelayAction(delta, () =>
        {
            SetFeatureWinText(_WinSum + m_TotalWinSum / 100.0f);
        }));
    }

    /// <summary>
    /// In finish mode, the count-up starts; after HideBonusPanelDelay the bonus layers fade out and
    /// the base UI fades in, and SetCurrentReel(false) follows two seconds after that. The panel
    /// slides out separately when the win-text timer expires. In retrigger mode the chosen icon is
    /// held for its timeout; in intro mode the book opens.
    /// </summary>
    void OnPanelShowed()
    {
        if (m_IsFinish)
        {
            ShowFeatureWinText();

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

                if(m_SlotMachine.m_IsTournamentActive)
                {
                    m_SlotMachine.m_TournamentGame.SetUIVisible(true, true);
                }

            }));

        }
        else
        {
            if (m_IsActive)
                ShowSelectedIcon();
            else
                OpenBook();
        }
    }

    /// <summary>
    /// Bonus background music starts here only after the intro. The machine is then told which mode
    /// just ended, and in finish mode the bonus UI group is switched off afterwards.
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

    /// <summary>
    /// Last step of the intro: puts the chosen icon on the reel and HUD, stores its type in the
    /// machine, then holds it on screen the same way as the retrigger mode before the panel slides
    /// out.
    /// </summary>
    void OnSelectedIcon()
    {
        m_IsNeedSelectIcon = false;
        m_SelectIconTime = 0.0f;

        CSymbolBookOfStars selectedIcon = AllIcons[m_SelectedIconIndex];
        SelectedIcon.GetComponent<SpriteRenderer>().sprite = selectedIcon.GetBonusIconOnReeel();
        IconImage.sprite = selectedIcon.GetBonusIconOnHUD();
        IconImage.gameObject.SetActive(true);
        Panel.GetComponent<SpriteRenderer>().sprite = PanelSelected;

        m_SlotMachine.SetBonusIconType(selectedIcon.GetSymbolType());

        ShowSelectedIcon();
        m_Audio.PlayOneShot(SelectedIcons);
    }

    void OnShowedSelectedIcon()
    {
        m_IsNeedShowSelectedIcon = false;
        m_ShowSelectedIconTime = 0.0f;

        HidePanel();
    }

    void OnShowedFeatureWinText()
    {
        m_IsNeedShowWinText = false;
        m_ShowWinTextTime = 0.0f;

        HidePanel();
    }

    /// <summary>
    /// Turns off every pay value text, the feature win value and both pay labels; only
    /// ShowFeatureWinText turns the feature win value back on.
    /// </summary>
    void HideUI()
    {
        foreach (TextMeshProUGUI i in PayDataValueTexts)
        {
            i.gameObject.SetActive(false);
        }
        FeatureWinValueText.gameObject.SetActive(false);
        PayLabel_x3.SetActive(false);
        PayLabel_x4.SetActive(false);
    }

    /// <summary>
    /// Waits the given seconds in scaled time, then runs the callback once; it stops if this
    /// GameObject is deactivated before the delay ends.
    /// </summary>
    IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    /// <summary>
    /// Plays the opening clip for the first shuffled icon; clip names count from 1, so
    /// RandomIndex[0] of 3 gives AnimShowIcon4. The page index then goes up by one.
    /// </summary>
    void AnimOpenFirstIcon()
    {
        m_Audio.PlayOneShot(BonusBgStart);
        BookAnim.GetComponent<Animator>().speed = 1.0f;
        int animIndex = RandomIndex[0];
        string icon = "AnimShowIcon" + (animIndex + 1).ToString();
        BookAnim.GetComponent<Animator>().PlayInFixedTime(icon);
        m_PlayingIconIndex++;
    }

    public void AnimationOpenIconStart()
    {
        SetCurrentShowedIcon();
    }

    /// <summary>
    /// Called when the opening clip ends; plays the first icon again with its regular page clip.
    /// </summary>
    public void AnimationFirstCompleted()
    {
        int animIndex = RandomIndex[0];
        string icon = "AnimIcon" + (animIndex + 1).ToString();
        BookAnim.GetComponent<Animator>().PlayInFixedTime(icon);

    }

    /// <summary>
    /// Each finished page starts the next one from RandomIndex. With 10 icons, positions up to 7
    /// play at normal speed. Position 8, just before the selected icon, plays at double speed while
    /// the panel and HUD already switch to the selected icon. Once the index is 9, the next
    /// completion calls OnSelectedIcon instead of playing a clip.
    /// </summary>
    public void AnimationOpenIconCompleted()
    {
        int animIndex = RandomIndex[m_PlayingIconIndex];
        // for Play next animation
        if (m_PlayingIconIndex < RandomIndex.Count - 1)
        {
            if (m_PlayingIconIndex == RandomIndex.Count - 2)
            {
                BookAnim.GetComponent<Animator>().speed = 2.0f;

                // Show last icon
                m_Audio.PlayOneShot(PageSelected);
                Panel.GetComponent<SpriteRenderer>().sprite = PanelSelected;
                CSymbolBookOfStars selectedIcon = AllIcons[m_SelectedIconIndex];
                IconImage.sprite = selectedIcon.GetBonusIconOnHUD();
                IconImage.gameObject.SetActive(true);
            }
            else
                BookAnim.GetComponent<Animator>().speed = 1.0f;
            
            string icon = "AnimIcon" + (animIndex + 1).ToString();
            BookAnim.GetComponent<Animator>().PlayInFixedTime(icon);
            m_PlayingIconIndex++;
        }
        else
        {
            OnSelectedIcon();
        }
    }

    /// <summary>
    /// Reads the page index as already advanced by the method that started the current clip.
    /// </summary>
    void SetCurrentShowedIcon()
    {
        int animIndex = RandomIndex[m_PlayingIconIndex];
        CSymbolBookOfStars selectedIcon = AllIcons[animIndex];
        SelectedIcon.GetComponent<SpriteRenderer>().sprite = selectedIcon.GetBonusIconOnReeel();
    }

}
