/*
 * Runs the bonus-game overlay panel. The public ShowPanel picks one of three modes from its two
 * flags and slides the panel in. On arrival, OnPanelShowed counts up the feature win (finish),
 * shows the icon already chosen (active), or plays the book animation that picks a new bonus icon.
 * Each later stage sets a flag and a timer that Update advances, and every path ends in HidePanel,
 * whose slide-out reports back through OnHidedBonusPanel. Init must run first, because most
 * methods use the slot machine reference and the AudioSource it stores.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class CBonusGameScrollOfAdventure : MonoBehaviour
{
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

    public List<CSymbolScrollOfAdventure> AllIcons;

    public AudioClip MovePanel;

    public AudioClip Book;
    public AudioClip Page;

    public AudioClip Finish;

    public AudioClip SelectedIcons;

    public float MovePanelSpeed = 7f;

    /// <summary>
    /// The panel is placed here before each show and slides back here on hide; PanelShowPosition is
    /// where it rests while shown.
    /// </summary>
    [SerializeField]
    private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);

    [SerializeField]
    private Vector3 PanelShowPosition = new Vector3(0, 0, 1);

    /// <summary>
    /// This threshold is compared against the squared distance, not the distance, so 0.0005 snaps
    /// the panel once it is within about 0.022 units.
    /// </summary>
    [SerializeField]
    private float MinTransformOffset = 0.0005f;

    public int SpinCount = 10;

    private

    enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }

    /// <summary>
    /// The direction the panel is sliding; PTT_INACTIVE makes Update skip the slide step.
    /// </summary>
    private

    ETransType m_TransType = ETransType.PTT_INACTIVE;

    private

    CSlotMachineScrollOfAdventure m_SlotMachine;


    public float BookTimeout = 5.25f;

    public float BookFadeInTime = 1f;
    public float BookOpenTime = 0.75f;
    public float BookAnimPageTime = 0.5f;

    private bool m_IsNeedOpenBook;
    private float m_BookTime = 0f;

    /// <summary>
    /// Index into AllIcons picked by OpenBook and read by OnSelectedIcon; it is -1 until OpenBook
    /// runs.
    /// </summary>
    private int m_SelectedIconIndex = -1;

    public float SelectIconTimeout = 0.3f;

    private bool m_IsNeedSelectIcon;
    private float m_SelectIconTime = 0f;

    public float ShowSelectedIconTimeout = 2f;

    private bool m_IsNeedShowSelectedIcon;
    private float m_ShowSelectedIconTime = 0f;

    public float ShowWinTextTimeout = 7f;

    private bool m_IsNeedShowWinText;
    private float m_ShowWinTextTime = 0f;

    private bool m_IsActive;

    public float HideBonusPanelDelay = 4f;

    private AudioSource m_Audio;

    private bool m_IsFinish = false;

    /// <summary>
    /// Target of the feature-win count-up, read once when the count-up starts.
    /// </summary>
    private int m_TotalWinSum = 0;

    /// <summary>
    /// Must be called before ShowPanel or LoadGame, which both use the slot machine and the
    /// AudioSource stored here.
    /// </summary>
    public void Init(CSlotMachineScrollOfAdventure _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        m_Audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Mode table: with neither flag the book opens to choose an icon, _IsActive alone shows the
    /// current icon with the more-free-games text, and _IsFinish shows the feature win; the private
    /// ShowPanel picks the panel sprite the same way.
    /// </summary>
    public void ShowPanel(bool _IsActive, bool _IsFinish)
    {
        m_IsActive = _IsActive;
        m_IsFinish = _IsFinish;

        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);

        HideUI();

        IconImage.gameObject.SetActive(m_IsActive);

        FreeGamesText.SetActive(!m_IsFinish && !m_IsActive);
        MoreFreeGamesText.SetActive(!m_IsFinish && m_IsActive);

        FeatureWinText.SetActive(m_IsFinish);

        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        SetWinText(m_SlotMachine.GetWinSum());

        // Only the first entry into the bonus plays the book intro; the active-only case leaves
        // BookAnim and SelectedIcon as they were.
        if (!m_IsFinish && !m_IsActive)
        {
            BookAnim.SetActive(true);
            SelectedIcon.SetActive(false);
            BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnimStart");
        }

        if (m_IsFinish)
        {
            BookAnim.SetActive(false);
            SelectedIcon.SetActive(false);
        }

        ShowPanel();

        // Bonus music is stopped here only when both flags are set; the finish-only path leaves it
        // playing.
        if (m_IsActive && m_IsFinish)
        {
            BonusBackgroundGroup.GetComponent<AudioSource>().Stop();
        }
    }
    
    /// <summary>
    /// Restores the bonus screen without the panel, taking the HUD and reel icon from the symbol
    /// whose type matches the slot machine's stored bonus type.
    /// </summary>
    public void LoadGame()
    {
        BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimInvisible");

        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);

        HideUI();

        ESymbolTypeScrollOfAdventure iconType = m_SlotMachine.GetBonusIconType();
        CSymbolScrollOfAdventure symbol = AllIcons[GetRandomBonusIconIndex()];
        // The first matching symbol wins; the random symbol picked above is kept only when no type
        // matches.
        foreach (CSymbolScrollOfAdventure currentSymbol in AllIcons)
        {
            if (currentSymbol.GetSymbolType() == iconType)
            {
                symbol = currentSymbol;
                break;
            }
        }

        SelectedIcon.GetComponent<SpriteRenderer>().sprite = symbol.GetBonusIconOnReeel();
        IconImage.sprite = symbol.GetBonusIconOnHUD();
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
        return Random.Range(0, AllIcons.Count - 1);
    }

    /// <summary>
    /// Each of the four timers fires its callback once its flag is set and its elapsed time passes
    /// the timeout; each callback clears its own flag, so it fires once per start.
    /// </summary>
    void Update()
    {
        if (m_IsNeedOpenBook)
        {
            m_BookTime += Time.deltaTime;
            if (m_BookTime > BookTimeout)
            {
                OnOpenedBook();
            }
        }

        if (m_IsNeedSelectIcon)
        {
            m_SelectIconTime += Time.deltaTime;
            if (m_SelectIconTime > SelectIconTimeout)
            {
                OnSelectedIcon();
            }
        }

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

        // This is an exponential ease: each frame covers MovePanelSpeed*deltaTime of the remaining
        // gap, capped at 1 so a long frame lands exactly. With speed 7 at 60 fps, that is about
        // 0.117 of the gap per frame.
        Vector3 transform = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, transform, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));
        if (Vector3.SqrMagnitude(Panel.transform.position - transform) >= MinTransformOffset)
            return;

        // Snapping to the exact target means the arrival callback below runs only once per slide.
        Panel.transform.position = transform;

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

    /// <summary>
    /// Always starts from the hidden position, so a repeated call restarts the slide. The finish
    /// sprite overrides the active one. In the non-active modes the bonus scene fades in over the
    /// base UI while SetCurrentReel(true) is sent.
    /// </summary>
    private void ShowPanel()
    {
        Panel.transform.position = PanelHidePosition;
        Panel.SetActive(true);

        Sprite sprite = PanelSelect;
        if (m_IsActive)
            sprite = PanelSelected;
        if (m_IsFinish)
            sprite = PanelEnd;

        Panel.GetComponent<SpriteRenderer>().sprite = sprite;

        m_TransType = ETransType.PTT_SHOW;

        m_Audio.PlayOneShot(MovePanel);

        if (!m_IsActive)
        {
            BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");
            BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");

            m_SlotMachine.SetCurrentReel(true);
        }
    }

    private void HidePanel()
    {
        HideUI();

        m_TransType = ETransType.PTT_HIDE;

        m_Audio.PlayOneShot(MovePanel);
    }

    /// <summary>
    /// Shuffles the icon indices by swapping each position with a random one, then schedules one
    /// page per icon in the shuffled order. The chosen index is the last shuffled entry, which is
    /// also the last page shown, so the book stops on the icon that OnSelectedIcon will use.
    /// </summary>
    private void OpenBook()
    {
        m_IsNeedOpenBook = true;
        m_BookTime = 0f;

        int newBonusIconIndex = AllIcons.Count;
        List<int> ind = new List<int>();

        for (int i = 0; i < newBonusIconIndex; i++)
        {
            ind.Add(i);
        }

        for (int i = 0; i < newBonusIconIndex; i++)
        {
            int rnd = Random.Range(0, newBonusIconIndex);
            int tmp = ind[i];
            ind[i] = ind[rnd];
            ind[rnd] = tmp;
        }

        m_SelectedIconIndex = ind[newBonusIconIndex-1];

        // The book animation and its sound start 0.25 s after this call, independent of the page
        // schedule.
        StartCoroutine(DelayAction(0.25f, () =>
        {
            BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnim");
            m_Audio.PlayOneShot(Book);
        }));


        // The first page comes after fade-in, opening and one page time, and each later page
        // follows BookAnimPageTime after the one before. With the defaults the first page is at
        // 2.25 s, and with seven icons the last lands at 5.25 s, the same as BookTimeout.
        float pageTime = BookFadeInTime + BookOpenTime + BookAnimPageTime;
        for (int i = 0; i < AllIcons.Count; i++)
        {
            // Icon is declared inside the loop, so each closure keeps its own icon instead of
            // sharing the loop counter.
            CSymbolScrollOfAdventure Icon = AllIcons[ind[i]];

            StartCoroutine(DelayAction(pageTime, () =>
            {
                SelectedIcon.gameObject.SetActive(true);
                SelectedIcon.GetComponent<SpriteRenderer>().sprite = Icon.GetBonusIconOnReeel();

                m_Audio.PlayOneShot(Page);
            }));

            pageTime += BookAnimPageTime;
        }
    }

    private void SelectIcon()
    {
        m_IsNeedSelectIcon = true;
        m_SelectIconTime = 0f;
    }

    private void ShowSelectedIcon()
    {
        m_IsNeedShowSelectedIcon = true;
        m_ShowSelectedIconTime = 0f;
    }

    /// <summary>
    /// Starts both the count-up and the timer that hides the panel after ShowWinTextTimeout; the
    /// total is read from the slot machine at this moment.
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
    /// Counts up through repeated calls: each step shows the integer part, waits
    /// ShowWinTextTimeout/200 and adds a hundredth of the total, so it reaches the total after
    /// about 100 steps, half the timeout. Example: a total of 500 with the 7 s default rises by 5
    /// every 0.035 s and ends near 3.5 s. A total of 0 shows 0 at once.
    /// </summary>
    private void SetFeatureWinText(float _WinSum)
    {
        if (_WinSum >= m_TotalWinSum)
            FeatureWinValueText.text = m_TotalWinSum.ToString();
        else
        {
            string value = ((int) _WinSum).ToString();

            FeatureWinValueText.text = value;
            float deleyTime = ShowWinTextTimeout / 200.0f;

            StartCoroutine(DelayAction(deleyTime, () =>
            {
                SetFeatureWinText(_WinSum + m_TotalWinSum / 100f);
            }));
        }
    }

    /// <summary>
    /// The finish path runs two clocks at once: the count-up timer hides the panel after
    /// ShowWinTextTimeout, while this coroutine fades back to the base UI after HideBonusPanelDelay
    /// and calls SetCurrentReel(false) 2 s after that.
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
                    m_SlotMachine.SetCurrentReel(false);
                }));

                BaseUIGroup.SetActive(true);

                BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeOut");
                BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeOut");
                BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeIn");

                if (m_SlotMachine.m_IsTournamentActive)
                {
                    m_SlotMachine.m_TournamentGame.SetUIVisible(true, true);
                }
            }));
            return;
        }

        if (m_IsActive)
            ShowSelectedIcon();
        else
            OpenBook();
    }

    /// <summary>
    /// Bonus music starts here only after the book-choosing entry. The slot machine is told which
    /// mode just closed, and on finish the bonus UI is deactivated after that call.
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

    private void OnOpenedBook()
    {
        m_IsNeedOpenBook = false;
        m_BookTime = 0f;

        SelectIcon();
    }

    /// <summary>
    /// Row i of the pay table shows the payout for reelsCount - i matching symbols times the bet,
    /// and rows with a negative cost stay hidden. Example: with 5 reels and pays for 5, 4 and 3,
    /// three rows fill and the x3 label is shown.
    /// </summary>
    private void OnSelectedIcon()
    {
        m_IsNeedSelectIcon = false;
        m_SelectIconTime = 0f;

        CSymbolScrollOfAdventure symbol = AllIcons[m_SelectedIconIndex];
        IconImage.sprite = symbol.GetBonusIconOnHUD();
        IconImage.gameObject.SetActive(true);

        int count = m_SlotMachine.GetReelsCount();
        int insert = 0;
        for (int i = 0; i < PayDataValueTexts.Count; i++)
        {
            int cost = symbol.GetCost(count - i);

            if (cost < 0)
                continue;

            PayDataValueTexts[i].text = (cost * m_SlotMachine.GetBet()).ToString();
            PayDataValueTexts[i].gameObject.SetActive(true);
            insert += 1;
        }

        PayLabel_x3.SetActive(insert == 3);
        PayLabel_x4.SetActive(insert == 4);

        if (insert == 3)
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIShowPayLabelX3");

        if (insert == 4)
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIShowPayLabelX4");

        Panel.GetComponent<SpriteRenderer>().sprite = PanelSelected;

        // The chosen type is stored in the slot machine, and LoadGame reads it back through
        // GetBonusIconType.
        m_SlotMachine.SetBonusIconType(symbol.GetSymbolType());

        // Reuses the active-mode timer, so the chosen icon stays up for ShowSelectedIconTimeout
        // before the panel slides out.
        ShowSelectedIcon();

        m_Audio.PlayOneShot(SelectedIcons);
    }

    private void OnShowedSelectedIcon()
    {
        m_IsNeedShowSelectedIcon = false;
        m_ShowSelectedIconTime = 0f;

        HidePanel();
    }

    private void OnShowedFeatureWinText()
    {
        m_IsNeedShowWinText = false;
        m_ShowWinTextTime = 0;

        HidePanel();
    }

    /// <summary>
    /// Hides the pay rows, labels and feature-win value. ShowPanel, LoadGame and HidePanel call it
    /// so nothing from the previous mode stays visible.
    /// </summary>
    private void HideUI()
    {
        foreach (TextMeshProUGUI text in PayDataValueTexts)
            text.gameObject.SetActive(false);

        FeatureWinValueText.gameObject.SetActive(false);

        PayLabel_x3.SetActive(false);
        PayLabel_x4.SetActive(false);
    }

    /// <summary>
    /// Runs as a coroutine on this component, so the callback is lost if the object is deactivated
    /// before the wait ends.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);

        _Callback();
    }
}
