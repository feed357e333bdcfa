/*
 * Runs the free-games bonus panel. It slides a panel in and out, plays a book animation that picks
 * the bonus symbol, shows that symbol's pay values and counts up the final feature win.
 * ShowPanel(bool, bool) picks one of three modes from its flags: start (the book picks a symbol),
 * active (more free games with the chosen symbol) or finish (feature win). The private ShowPanel
 * then starts the slide. Update advances several flag-and-timer pairs and the slide; when the
 * panel arrives, OnPanelShowed branches by mode, and timer expiry chains book → icon selection →
 * selected-icon display → HidePanel. After the hide, OnPanelHided reports both flags back to the
 * slot machine. Init must run first, since nearly every method uses the slot machine reference or
 * the cached AudioSource.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class CBonusGameBookOfEgypt : MonoBehaviour
{
    /// <summary>
    /// Slide state of the panel; while it is INACTIVE, Update skips the movement code.
    /// </summary>
    enum ETransType
    {
        PTT_INACTIVE = 0,
        PTT_SHOW = 1,
        PTT_HIDE = 2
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
    public Sprite PanelSelect;
    public Sprite PanelSelected;
    public Sprite PanelEnd;
    public Image IconImage;
    public TextMeshProUGUI SpinCountText;
    public TextMeshProUGUI WinText;
    public TextMeshProUGUI FeatureWinValueText;
    public List<TextMeshProUGUI> PayDataValueTexts;
    public List<CSymbolBookOfEgypt> AllIcons;

    public AudioClip MovePanel;
    public AudioClip Book;
    public AudioClip Page;
    public AudioClip Finish;
    public AudioClip SelectedIcons;

    public float MovePanelSpeed = 7.0f;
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
    /// The panel enters from above (y 4.5) and settles at the centre; the slide only changes the
    /// position, never z.
    /// </summary>
    Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);
    Vector3 PanelShowPosition = new Vector3(0, 0, 1);
    /// <summary>
    /// Compared against a squared distance, so the slide snaps once the panel is within about 0.022
    /// units of its target.
    /// </summary>
    float MinTransformOffset = 0.0005f;

    /// <summary>
    /// Index into AllIcons chosen by OpenBook; it stays -1 until the book has been opened once.
    /// </summary>
    int m_SelectedIconIndex = -1;

    ETransType m_TransType;
    CSlotMachineBookOfEgypt m_SlotMachine;
    /// <summary>
    /// Each flag and time pair is a one-shot timer: while the flag is set, Update adds frame time,
    /// and when the timeout is passed the matching On... handler clears both.
    /// </summary>
    bool m_IsNeedOpenBook;
    float m_BookTime;
    bool m_IsNeedSelectIcon;
    float m_SelectIconTime;
    bool m_IsNeedShowSelectedIcon;
    float m_ShowSelectedIconTime;
    bool m_IsNeedShowWinText;
    float m_ShowWinTextTime;
    bool m_IsActive;
    bool m_IsFinish;
    AudioSource m_Audio;

    /// <summary>
    /// Final value the feature-win count-up ends on, captured when the count-up starts.
    /// </summary>
    int m_TotalWinSum;

    void Update ()
    {
        // The timers run before the early return below, so they keep ticking while the panel is
        // not moving.
        if (m_IsNeedOpenBook)
        {
            m_BookTime += Time.deltaTime;
            if (m_BookTime > BookTimeout)
            {
                OnOpenedBook();
            }
        }

        if(m_IsNeedSelectIcon)
        {
            m_SelectIconTime += Time.deltaTime;
            if(m_SelectIconTime > SelectIconTimeout)
            {
                OnSelectedIcon();
            }
        }

        if(m_IsNeedShowSelectedIcon)
        {
            m_ShowSelectedIconTime += Time.deltaTime;
            if (m_ShowSelectedIconTime > ShowSelectedIconTimeout)
            {
                OnShowedSelectedIcon();
            }
        }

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

        Vector3 desPos = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;
        // Moves a fixed fraction of the remaining distance each frame, giving an ease-out; at
        // speed 7 and 60 fps that is about 11.7% per frame, and the fraction is clamped to 1 on
        // long frames.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, desPos, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

        // Lerp never lands exactly on the target, so the threshold ends the slide and the position
        // is snapped.
        if (Vector3.SqrMagnitude(Panel.transform.position - desPos) < MinTransformOffset)
        {
            Panel.transform.position = desPos;

            if (m_TransType == ETransType.PTT_SHOW)
            {
                OnPanelShowed();
            }
            else if (m_TransType == ETransType.PTT_HIDE)
            {
                OnPanelHided();
            }

            // Cleared after the arrival handler has run, so the slide code idles until ShowPanel
            // or HidePanel starts a new transition.
            m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    /// <summary>
    /// Must be called before ShowPanel or LoadGame; both depend on the slot machine reference and
    /// the AudioSource cached here.
    /// </summary>
    public void Init(CSlotMachineBookOfEgypt _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        m_Audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// The flags select the mode: neither set is the start mode with FreeGamesText and the book;
    /// active only is MoreFreeGamesText with the chosen icon; finish shows FeatureWinText whatever
    /// the active flag is.
    /// </summary>
    public void ShowPanel(bool _IsActive, bool _IsFinish)
    {
        m_IsActive = _IsActive;
        m_IsFinish = _IsFinish;

        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);

        // Clears pay values and labels left from the previous showing before the new mode fills
        // them.
        HideUI();

        IconImage.gameObject.SetActive(m_IsActive);
        FreeGamesText.SetActive(!m_IsFinish && !m_IsActive);
        MoreFreeGamesText.SetActive(!m_IsFinish && m_IsActive);
        FeatureWinText.SetActive(m_IsFinish);

        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        SetWinText(m_SlotMachine.GetWinSum());

        // Only the start mode resets and replays the book; active mode leaves BookAnim and
        // SelectedIcon as the previous round set them.
        if (!m_IsFinish && !m_IsActive)
        {
            BookAnim.SetActive(true);
            SelectedIcon.SetActive(false);
            BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnimStart");
        }

        if(m_IsFinish)
        {
            BookAnim.SetActive(false);
            SelectedIcon.SetActive(false);
        }

        ShowPanel();

        // The bonus background music is stopped only when both flags are set.
        if (m_IsActive && m_IsFinish)
        {
            BonusBackgroundGroup.GetComponent<AudioSource>().Stop();
        }
    }

    /// <summary>
    /// Puts the bonus view on screen directly for the symbol type already stored in the slot
    /// machine, with no slide or book animation, and starts the bonus background music.
    /// </summary>
    public void LoadGame()
    {
        BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimInvisible");
        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);

        HideUI();

        var iconType = m_SlotMachine.GetBonusIconType();
        // A random icon is the fallback, used only when no entry in AllIcons matches the stored
        // type.
        CSymbolBookOfEgypt selectedIcon = AllIcons[GetRandomBonusIconIndex()];
        foreach (var icon in AllIcons)
            if(icon.GetSymbolType() == iconType)
            {
                selectedIcon = icon;
                break;
            }

        SelectedIcon.GetComponent<SpriteRenderer>().sprite = selectedIcon.GetBonusIconOnReeel();
        IconImage.sprite = selectedIcon.GetBonusIconOnHUD();
        IconImage.gameObject.SetActive(true);

        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        SetWinText(m_SlotMachine.GetWinSum());

        BonusBackgroundGroup.GetComponent<AudioSource>().Play();
    }

    /// <summary>
    /// Starts every slide from the hidden position. The sprite priority is finish over active over
    /// select.
    /// </summary>
    void ShowPanel()
    {
        Panel.transform.position = PanelHidePosition;
        Panel.SetActive(true);

        Sprite sprite = PanelSelect;
        if(m_IsActive)
        {
            sprite = PanelSelected;
        }

        if(m_IsFinish)
        {
            sprite = PanelEnd;
        }

        Panel.GetComponent<SpriteRenderer>().sprite = sprite;
        
        m_TransType = ETransType.PTT_SHOW;
        m_Audio.PlayOneShot(MovePanel);

        // Outside active mode this is the switch from base to bonus presentation: the base UI
        // fades out, the bonus groups fade in, and the slot machine is told to use its bonus
        // reels.
        if(!m_IsActive)
        {
            BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");
            BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");
            m_SlotMachine.SetCurrentReel(true);
        }
    }

    void HidePanel()
    {
        HideUI();

        m_TransType = ETransType.PTT_HIDE;
        m_Audio.PlayOneShot(MovePanel);
    }

    /// <summary>
    /// Shuffles icon indices and takes the last one as the pick. Page flips show the icons in
    /// shuffled order, so the final page shows the picked icon.
    /// </summary>
    void OpenBook()
    {
        m_IsNeedOpenBook = true;
        m_BookTime = 0;

        int length = AllIcons.Count;
        List<int> indecies = new List<int>();
        for (int i = 0; i < length; i++)
            indecies.Add(i);

        // Swaps each slot with a random one; Random.Range with int bounds excludes the upper
        // bound, so rand stays a valid index.
        for (int i = 0; i < length; i++)
        {
            int rand = Random.Range(0, length);
            int tmp = indecies[i];
            indecies[i] = indecies[rand]; 
            indecies[rand] = tmp;
        }
        m_SelectedIconIndex = indecies[length - 1];

        BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnim");

        // The book sound waits for the fade-in so it lines up with the opening animation.
        StartCoroutine(DelayAction(BookFadeInTime, delegate
        {
            m_Audio.PlayOneShot(Book);
        }));

        // With the defaults the first page appears at 1 + 0.75 + 0.5 = 2.25 s and each later page
        // 0.5 s after the previous one. The BookTimeout timer started above runs on its own,
        // whatever the number of pages.
        float DeltaTime = BookFadeInTime + BookOpenTime + BookAnimPageTime;
        for (int i = 0; i < length; i++)
        {
            // A local per iteration, so each delayed delegate captures its own icon rather than
            // the loop variable.
            CSymbolBookOfEgypt TmpIcon = AllIcons[indecies[i]];

            StartCoroutine(DelayAction(DeltaTime, delegate
            {
                SelectedIcon.gameObject.SetActive(true);
                SelectedIcon.GetComponent<SpriteRenderer>().sprite = TmpIcon.GetBonusIconOnReeel();
                m_Audio.PlayOneShot(Page);
            }));

            DeltaTime += BookAnimPageTime;
        }        
    }

    void SelectIcon()
    {
        m_IsNeedSelectIcon = true;
        m_SelectIconTime = 0;
    }

    void ShowSelectedIcon()
    {
        m_IsNeedShowSelectedIcon = true;
        m_ShowSelectedIconTime = 0;
    }

    /// <summary>
    /// Starts the count-up from zero and the timer that hides the panel after ShowWinTextTimeout.
    /// </summary>
    void ShowFeatureWinText()
    {
        m_Audio.PlayOneShot(Finish);

        m_IsNeedShowWinText = true;
        m_ShowWinTextTime = 0;
        FeatureWinValueText.gameObject.SetActive(true);

        m_TotalWinSum = m_SlotMachine.GetWinSum();
        SetFeatureWinText(0);
    }

    /// <summary>
    /// Each step adds 1% of the total and schedules the next after ShowWinTextTimeout / 200
    /// seconds. For a total of 500 with the default 7 s, it adds 5 every 0.035 s and reaches 500
    /// after 100 steps (3.5 s), then prints the exact total. A total of 0 prints 0 at once.
    /// </summary>
    void SetFeatureWinText(float _WinSum)
    {
        if(_WinSum >= m_TotalWinSum)
        {
            FeatureWinValueText.text = m_TotalWinSum.ToString();
            return;
        }

        // Intermediate values are truncated to whole numbers; only the final step shows the exact
        // total.
        string text = ((int)_WinSum).ToString();
        FeatureWinValueText.text = text;

        float delay = ShowWinTextTimeout / 200.0f;
        StartCoroutine(DelayAction(delay, delegate
        {
            SetFeatureWinText(_WinSum + m_TotalWinSum/100.0f);
        }));
    }

    /// <summary>
    /// In finish mode the count-up runs, and after HideBonusPanelDelay the base UI fades back in;
    /// SetCurrentReel(false) follows 2 s later. Active mode only waits on the selected-icon timer,
    /// and start mode opens the book.
    /// </summary>
    void OnPanelShowed()
    {
        if (m_IsFinish)
        {
        	ShowFeatureWinText();

            StartCoroutine(DelayAction(HideBonusPanelDelay, delegate
            {
                StartCoroutine(DelayAction(2, delegate { m_SlotMachine.SetCurrentReel(false); }));

				BaseUIGroup.SetActive(true);
                BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeOut");
                BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeOut");
                BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeIn");

                // The tournament UI is brought back only when the slot machine reports a
                // tournament running.
                if( m_SlotMachine.m_IsTournamentActive )
                {
                    m_SlotMachine.m_TournamentGame.SetUIVisible(true, true);
                }
            }));           
        }
        else if (m_IsActive)
        {
            ShowSelectedIcon();
        }
        else
        {
            OpenBook();
        }
    }

    /// <summary>
    /// In start mode the bonus music begins once the panel is gone. In finish mode the bonus UI
    /// group is switched off only after the slot machine has been notified.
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

    void OnOpenedBook()
    {
        m_IsNeedOpenBook = false;
        m_BookTime = 0;
        SelectIcon();
    }

    /// <summary>
    /// Shows the pay table for the symbol picked in OpenBook and stores its type in the slot
    /// machine.
    /// </summary>
    void OnSelectedIcon()
    {
        m_IsNeedSelectIcon = false;
        m_SelectIconTime = 0;

        var icon = AllIcons[m_SelectedIconIndex];

        IconImage.sprite = icon.GetBonusIconOnHUD();
        IconImage.gameObject.SetActive(true);

        int reelsCount = m_SlotMachine.GetReelsCount();
        // ищем минимальный size за который дается выигрыш
        int minPayIndex = 0;
        
        // Row i shows the pay for reelsCount - i matching symbols, times the bet; with 5 reels and
        // three rows, that is 5, 4 and 3 symbols. Counts with no pay entry (cost -1) leave the row
        // hidden, and minPayIndex counts the rows shown, which selects the x3 or x4 label.
        for (var i = 0; i < PayDataValueTexts.Count; i++)        
        {
            int cost = icon.GetCost(reelsCount - i);
            if (cost < 0)
                continue;
            PayDataValueTexts[i].text = (cost * m_SlotMachine.GetBet() ).ToString();
            PayDataValueTexts[i].gameObject.SetActive(true);
            minPayIndex++;
        }

        PayLabel_x3.SetActive(minPayIndex == 3);
        PayLabel_x4.SetActive(minPayIndex == 4);


        Panel.GetComponent<SpriteRenderer>().sprite = PanelSelected;
        // LoadGame later reads this type back through GetBonusIconType to rebuild the same bonus
        // view.
        m_SlotMachine.SetBonusIconType(icon.GetSymbolType());
        ShowSelectedIcon();

        m_Audio.PlayOneShot(SelectedIcons);
    }

    /// <summary>
    /// End of the selected-icon timer; the panel slides away.
    /// </summary>
    void OnShowedSelectedIcon()
    {
        m_IsNeedShowSelectedIcon = false;
        m_ShowSelectedIconTime = 0;

        HidePanel();
    }

    /// <summary>
    /// End of the feature-win timer; the panel slides away, and OnPanelHided then reports the
    /// finish to the slot machine.
    /// </summary>
    void OnShowedFeatureWinText()
    {
        m_IsNeedShowWinText = false;
        m_ShowWinTextTime = 0;

        HidePanel();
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
        return Random.Range(0, AllIcons.Count - 1);
    }

    /// <summary>
    /// Hides the pay rows, their labels and the feature-win value; each mode re-enables only what
    /// it needs.
    /// </summary>
    void HideUI()
    {
        foreach (var control in PayDataValueTexts)
            control.gameObject.SetActive(false);

        FeatureWinValueText.gameObject.SetActive(false);

        PayLabel_x3.SetActive(false);
        PayLabel_x4.SetActive(false);
    }

    /// <summary>
    /// Coroutine helper that runs a callback after a delay. It runs on this component, so a pending
    /// callback does not fire if the object is deactivated first.
    /// </summary>
    IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }
}
