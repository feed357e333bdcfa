/*
 * Drives the bonus-feature panel in three modes chosen by ShowPanel's flags. At bonus start, a
 * book flips through every icon in shuffled order and the last one becomes the bonus icon. On a
 * retrigger, the chosen icon is shown again, and at the finish the feature win counts up. Update
 * slides the panel in and out and runs the timers for the selected-icon and win-text displays;
 * each arrival calls OnPanelShowed or OnPanelHided, which start the next step or report back to
 * the slot machine. Delays between steps run through coroutines, and the book's pages advance
 * through the public animation callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class CBonusGameAncientArk : MonoBehaviour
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
    public List<CSymbolAncientArk> AllIcons;
    /// <summary>
    /// Lerp rate per second used by Update; the per-frame fraction is capped at 1, so a very long
    /// frame snaps the panel straight to its target.
    /// </summary>
    public float MovePanelSpeed = 7f;
    public int SpinCount = 10;
    
    public float BookTimeout = 5.25f;
    public float BookFadeInTime = 1.00f;
    public float BookOpenTime = 0.75f;
    public float BookAnimPageTime = 0.5f;
    public float SelectIconTimeout = 0.3f;
    /// <summary>
    /// Seconds the selected icon stays on the panel, in both the bonus-start and retrigger modes,
    /// before the panel hides.
    /// </summary>
    public float ShowSelectedIconTimeout = 2f;
    /// <summary>
    /// Seconds the feature win stays up before the panel hides; it also sets the count-up pace,
    /// since each of the roughly one hundred count steps waits a two-hundredth of this.
    /// </summary>
    public float ShowWinTextTimeout = 7f;
    /// <summary>
    /// Seconds after the finish panel arrives before the bonus groups fade out and the base UI
    /// fades back in; this runs alongside the win-text timer, not after it.
    /// </summary>
    public float HideBonusPanelDelay = 4f;

    enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }
    
    /// <summary>
    /// Shuffled icon order for the book: position k holds the AllIcons index flipped to k-th, and
    /// the last entry is the icon that gets selected.
    /// </summary>
    List<int> RandomIndex = new List<int>();

    /// <summary>
    /// Position in RandomIndex of the page currently playing, advanced by
    /// AnimationOpenIconCompleted.
    /// </summary>
    int m_PlayingIconIndex;

    /// <summary>
    /// Slide endpoints: the panel starts above at y 4.5 and drops to the origin, keeping z at 1 in
    /// both.
    /// </summary>
    Vector3 PanelHidePosition = new Vector3(0f, 4.5f, 1f);
    Vector3 PanelShowPosition = new Vector3(0f, 0f, 1f);
    /// <summary>
    /// Squared-distance threshold for snapping, about 0.022 units of real distance.
    /// </summary>
    float MinTransformOffset = 0.0005f;

    ETransType m_TransType;
    CSlotMachineAncientArk m_SlotMachine;

    bool m_IsNeedOpenBook = false;
    float m_BookTime = 0f;

    bool m_IsNeedSelectIcon = false;
    float m_SelectIconTime = 0f;

    bool m_IsNeedShowSelectedIcon = false;
    float m_ShowSelectedIconTime = 0f;
    /// <summary>
    /// AllIcons index chosen by OpenBook, -1 until a shuffle has run.
    /// </summary>
    int m_SelectedIconIndex = -1;

    bool m_IsNeedShowWinText = false;
    float m_ShowWinTextTime = 0f;

    bool m_IsActive = false;
    bool m_IsFinish = false;

    public AudioClip MovePanel;
    public AudioClip Book;
    public AudioClip Page;
    public AudioClip Finish;
    public AudioClip SelectedIcons;
    AudioSource m_Audio;

    /// <summary>
    /// Final win captured when the count-up starts; SetFeatureWinText counts toward it.
    /// </summary>
    int m_TotalWinSum = 0;

    /// <summary>
    /// Must run before any other call, since every mode reads the slot machine and plays sounds
    /// through the AudioSource found here.
    /// </summary>
    public void Init(CSlotMachineAncientArk _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;
        m_Audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Neither flag set starts the bonus (book, free-games text), _IsActive alone is a retrigger
    /// (chosen icon on the HUD, more-free-games text), and _IsFinish shows the feature win whatever
    /// _IsActive is.
    /// </summary>
    public void ShowPanel(bool _IsActive, bool _IsFinish)
    {
        RandomIndex.Clear();

        m_IsActive = _IsActive;
        m_IsFinish = _IsFinish;

        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);
        // Clears the pay values, pay labels and feature win value so each mode starts from a bare
        // panel; later steps turn the win value on again.
        HideUI();

        BookAnim.SetActive(!m_IsFinish && !_IsActive);
        SelectedIcon.SetActive(!m_IsFinish);
        IconImage.gameObject.SetActive(m_IsActive);
        FreeGamesText.SetActive(!m_IsFinish && !m_IsActive);
        MoreFreeGamesText.SetActive(!m_IsFinish && m_IsActive);
        FeatureWinText.SetActive(m_IsFinish);

        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        SetWinText(m_SlotMachine.GetWinSum());

        ShowPanel();

        // Bonus background music is stopped here only when both flags are set.
        if (m_IsActive && m_IsFinish)
        { 
            BonusBackgroundGroup.GetComponent<AudioSource>().Stop();
        }
    }

    /// <summary>
    /// Restores the bonus screen straight from the slot machine's stored state without the panel
    /// slide: the base UI is made invisible, the saved bonus icon is put on reel and HUD, and the
    /// bonus music starts.
    /// </summary>
    public void LoadGame()
    {
        BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimInvisible");

        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);
        HideUI();

        ESymbolTypeAncientArk Type = m_SlotMachine.GetBonusIconType();
        // The random pick is only a fallback, replaced by the first icon whose type matches the
        // stored bonus type.
        CSymbolAncientArk TypeIcon = AllIcons[GetRandomBonusIconIndex()];
        foreach (var i in AllIcons)
        {
            if (i.GetSymbolType() == Type)
            {
                TypeIcon = i;
                break;
            }
        }

        SelectedIcon.GetComponent<SpriteRenderer>().sprite = TypeIcon.GetBonusWinIconOnReeel();    
        IconImage.sprite = TypeIcon.GetBonusIconOnHUD();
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

    /// <summary>
    /// Integer Random.Range excludes its upper bound, so the result lies in 0 to AllIcons.Count -
    /// 2.
    /// </summary>
    public int GetRandomBonusIconIndex()
    {
        return Random.Range(0, AllIcons.Count - 1);
    }

    void Update()
    {
        // Timers run before the transition check so they keep counting while the panel is still;
        // each fires on the first frame past its timeout.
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
        {
            return;
        }

        // Exponential ease: each frame covers MovePanelSpeed * deltaTime of the remaining
        // distance, e.g. 7 * 0.016 is about 11 percent per frame at 60 fps.
        Vector3 vTargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, vTargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1f));
        // Once close enough the position snaps exactly, the arrival callback runs once, and the
        // transition goes inactive so it is not repeated.
        if (Vector3.SqrMagnitude(Panel.transform.position - vTargetPosition) < MinTransformOffset)
        {
            Panel.transform.position = vTargetPosition;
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
    /// Starts the slide from the hidden position and picks the panel sprite, with finish overriding
    /// active: both flags set gives PanelEnd.
    /// </summary>
    void ShowPanel()
    {
        Panel.transform.position = PanelHidePosition;
        Panel.SetActive(true);
        Sprite Sprite = PanelSelect;
        if (m_IsActive)
        {
            Sprite = PanelSelected;
        }
        if (m_IsFinish)
        {
            Sprite = PanelEnd;
        }
        Panel.GetComponent<SpriteRenderer>().sprite = Sprite;      
        m_TransType = ETransType.PTT_SHOW;

        m_Audio.PlayOneShot(MovePanel);

        BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnimStart");

        // The cross-fade from base UI to bonus groups runs whenever _IsActive is false, including
        // a finish with _IsActive false.
        if (!m_IsActive)
        {
            BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");
            BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");
        }
    }

    /// <summary>
    /// Reports to the slot machine first, clears the pay UI, then lets Update slide the panel up;
    /// OnPanelHided follows on arrival.
    /// </summary>
    void HidePanel()
    {
        m_SlotMachine.SetCurrentReel(true);

        HideUI();
        m_TransType = ETransType.PTT_HIDE;
        m_Audio.PlayOneShot(MovePanel);
    }

    /// <summary>
    /// Shuffles the icon order, fixes the selection as the last entry, and starts the page
    /// animations half a second later.
    /// </summary>
    void OpenBook()
    {
        m_IsNeedOpenBook = true;
        m_BookTime = 0f;

        int Count = AllIcons.Count;

        RandomIndex.Clear();
        for (int i = 0; i < Count; i ++)
        {
            RandomIndex.Add(i);
        }

        for (int i = 0; i < Count; i++)
        {
            // Each position swaps with any position in the full range. Example with three icons:
            // starting from 0,1,2, rolls 2,2,0 give 2,1,0 then 2,0,1 then 1,0,2, so icon 2 is
            // selected.
            int Rnd = Random.Range(0, Count);
            int R = RandomIndex[i];
            RandomIndex[i]  = RandomIndex[Rnd];
            RandomIndex[Rnd] = R;
        }

        m_SelectedIconIndex = RandomIndex[Count - 1];

        StartCoroutine(DelayAction(0.5f, () => { AnimOpenFirstIcon(); }));
    }
    
    void SelectIcon()
    {
        m_IsNeedSelectIcon = true;
        m_SelectIconTime = 0f;
    }

    void ShowSelectedIcon()
    {
        m_IsNeedShowSelectedIcon = true;
        m_ShowSelectedIconTime = 0f;
    }

    /// <summary>
    /// Reads the total win once here and starts the count-up at zero; the Update timer later hides
    /// the panel.
    /// </summary>
    void ShowFeatureWinText()
    {
        m_Audio.PlayOneShot(Finish);
        m_IsNeedShowWinText = true;
        m_ShowWinTextTime = 0f;
        FeatureWinValueText.gameObject.SetActive(true);
        m_TotalWinSum = m_SlotMachine.GetWinSum();
        SetFeatureWinText(0f);
    }

    /// <summary>
    /// Shows the truncated running value and re-schedules itself with one percent of the total
    /// added, until the value passes the total, when the exact total is shown. Example: total 500
    /// and timeout 7 give steps of 5 every 0.035 s, showing 0, 5, ... 500; 505 then overshoots and
    /// 500 is written. A total of zero or less is shown at once.
    /// </summary>
    void SetFeatureWinText(float _WinSum)
    {
        if (_WinSum > m_TotalWinSum || m_TotalWinSum <= 0)
        {
            FeatureWinValueText.text = m_TotalWinSum.ToString();
        }
        else
        {
            string sWinSum = ((int)_WinSum).ToString();
            FeatureWinValueText.text = sWinSum;
            float fDelay = ShowWinTextTimeout / 200f;
            StartCoroutine(DelayAction(fDelay, () => { SetFeatureWinText(_WinSum + m_TotalWinSum / 100f); }));
        }
    }

    /// <summary>
    /// Finish starts the win count-up; after HideBonusPanelDelay the screen fades back to base, and
    /// two seconds later the slot machine gets SetCurrentReel(false), while the win-text timer
    /// hides the panel on its own. Otherwise a retrigger shows the chosen icon and the bonus start
    /// opens the book.
    /// </summary>
    void OnPanelShowed()
    {
        if (m_IsFinish)
        {
            ShowFeatureWinText();

            StartCoroutine(DelayAction(HideBonusPanelDelay, () =>
            {
                StartCoroutine(DelayAction(2.00f, () => { m_SlotMachine.SetCurrentReel(false); }));

                BaseUIGroup.SetActive(true);

                BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeOut");
                BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeOut");
                BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeIn");

                if (m_SlotMachine.m_IsTournamentActive)
                    m_SlotMachine.m_TournamentGame.SetUIVisible(true, true);
            }));
        }
        else
        {
            if (m_IsActive)
            {
                ShowSelectedIcon();
            }
            else
            {
                OpenBook();
            }
        }   
    }

    /// <summary>
    /// Bonus music starts only after the bonus-start panel leaves; the slot machine is told the
    /// same mode flags, and the finish mode then disables the bonus UI group.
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
    /// Runs after the last page: the icon at m_SelectedIconIndex, which is the last one shown, is
    /// applied to reel and HUD, stored in the slot machine as the bonus type, and held for
    /// ShowSelectedIconTimeout before the panel hides.
    /// </summary>
    void OnSelectedIcon()
    {
        m_IsNeedSelectIcon = false;
        m_SelectIconTime = 0f;

        CSymbolAncientArk Symbol = AllIcons[m_SelectedIconIndex];
        SelectedIcon.GetComponent<SpriteRenderer>().sprite = Symbol.GetBonusWinIconOnReeel();

        IconImage.sprite = Symbol.GetBonusIconOnHUD();
        IconImage.gameObject.SetActive(true);

        Panel.GetComponent<SpriteRenderer>().sprite = PanelSelected;
        m_SlotMachine.SetBonusIconType(Symbol.GetSymbolType());

        ShowSelectedIcon();

        m_Audio.PlayOneShot(SelectedIcons);
    }

    void OnShowedSelectedIcon()
    {
        m_IsNeedShowSelectedIcon = false;
        m_ShowSelectedIconTime = 0f;
        HidePanel();
    }

    void OnShowedFeatureWinText()
    {
        m_IsNeedShowWinText = false;
        m_ShowWinTextTime = 0f;
        HidePanel();
    }

    void HideUI()
    {
        foreach (var t in PayDataValueTexts)
        {
            t.gameObject.SetActive(false);
        }
        FeatureWinValueText.gameObject.SetActive(false);
        PayLabel_x3.SetActive(false);
        PayLabel_x4.SetActive(false);
    }

    /// <summary>
    /// Calls the callback once after the given seconds; as a coroutine on this component it stops
    /// if this object is deactivated or destroyed first.
    /// </summary>
    IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    /// <summary>
    /// Begins the page chain at position 0 of the shuffled order.
    /// </summary>
    void AnimOpenFirstIcon()
    {
        m_PlayingIconIndex = 0;
        BookAnim.GetComponent<Animator>().PlayInFixedTime("OpenFirstSymbol");
    }

    public void AnimationOpenIconStart()
    {
        SetCurrentShowedIcon();
    }

    /// <summary>
    /// For every position but the last, plays the clip named from the icon just shown (1-based) and
    /// advances; e.g. RandomIndex 3,0,... at position 0 plays OpenSymbol4 and moves to 1. At the
    /// last position it applies the selection instead.
    /// </summary>
    public void AnimationOpenIconCompleted()
    {
        int IconIndex = RandomIndex[m_PlayingIconIndex];
        if (m_PlayingIconIndex < RandomIndex.Count - 1)
        {
            string anim = "OpenSymbol" + (IconIndex + 1).ToString();
            BookAnim.GetComponent<Animator>().PlayInFixedTime(anim);
            m_PlayingIconIndex ++;
        }
        else
        {
            OnSelectedIcon();
        }
    }

    /// <summary>
    /// Puts the plain reel sprite of the current page's icon on SelectedIcon with a page sound;
    /// OnSelectedIcon later swaps in the win sprite.
    /// </summary>
    void SetCurrentShowedIcon()
    {
        int IconIndex = RandomIndex[m_PlayingIconIndex];
        CSymbolAncientArk Symbol = AllIcons[IconIndex];

        SelectedIcon.GetComponent<SpriteRenderer>().sprite = Symbol.GetBonusIconOnReeel();
        m_Audio.PlayOneShot(Page);
    }
}
