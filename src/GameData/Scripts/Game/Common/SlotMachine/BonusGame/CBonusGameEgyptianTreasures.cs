/*
 * Runs the Egyptian Treasures free-games panel in one of three modes that ShowPanel chooses from
 * two flags. In the intro mode a book flips through every icon and picks the bonus icon at random.
 * In the continuation mode the stored icon is shown again. In the finish mode the total feature
 * win counts up and the screen fades back to the base UI. Update polls four timer flags that move
 * each mode forward step by step, and it slides the panel between the hidden and shown positions.
 * When a slide ends it calls OnPanelShowed or OnPanelHided, and the second reports back through
 * the slot machine's OnHidedBonusPanel. Init must run before ShowPanel, because both the slot
 * machine and the AudioSource it caches are used there.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Collections;

//------------------------------------------------------------------------------
public class CBonusGameEgyptianTreasures : MonoBehaviour
{
    public GameObject           BaseBackgroundGroup         = null;
    public GameObject           BaseUIGroup                 = null;
    public GameObject           BonusBackgroundGroup        = null;
    public GameObject           BonusUIGroup                = null;    
    public GameObject           Panel                       = null;
    public GameObject           BookAnim                    = null;
    public GameObject           FreeGamesText               = null;
    public GameObject           FeatureWinText              = null;
    public GameObject           MoreFreeGamesText           = null;
    public GameObject           SelectedIcon                = null;
    public GameObject           PayLabel_x3                 = null;
    public GameObject           PayLabel_x4                 = null;
    public Sprite               PanelSelect                 = null;
    public Sprite               PanelSelected               = null;
    public Sprite               PanelEnd                    = null;
    public Image                IconImage                   = null;
    public TextMeshProUGUI      SpinCountText               = null;
    public TextMeshProUGUI      WinText                     = null;      
    public TextMeshProUGUI      FeatureWinValueText         = null;
    public List<TextMeshProUGUI> PayDataValueTexts          = null;
    public List<CSymbolEgyptianTreasures> AllIcons               = null; 
    public AudioClip            MovePanel                   = null;
    public AudioClip            Book                        = null;
    public AudioClip            Page                        = null;
    public AudioClip            Finish                      = null;
    public AudioClip            SelectedIcons               = null;

    /// <summary>
    /// Direction of the current panel slide; PTT_INACTIVE makes Update skip all panel movement.
    /// </summary>
    private ETransType           m_TransType                 = ETransType.PTT_INACTIVE;
    private CSlotMachineEgyptianTreasures m_SlotMachine           = null;
    /// <summary>
    /// Each m_IsNeed flag works with the timer after it: while the flag is set, Update adds frame
    /// time to the timer, and once the timer passes its timeout the matching On handler clears both
    /// and moves to the next step.
    /// </summary>
    private bool                m_IsNeedOpenBook            = false;
    private float               m_BookTime                  = 0;
    private bool                m_IsNeedSelectIcon          = false;
    private float               m_SelectIconTime            = 0;
    private bool                m_IsNeedShowSelectedIcon    = false;
    private float               m_ShowSelectedIconTime      = 0;
    private bool                m_IsNeedShowWinText         = false;
    private float               m_ShowWinTextTime           = 0;
    /// <summary>
    /// Mode flags set by the public ShowPanel and read later by the slide callbacks, so they must
    /// stay unchanged until the panel has hidden again.
    /// </summary>
    private bool                m_IsActive                  = false;
    private bool                m_IsFinish                  = false;
    /// <summary>
    /// Index into AllIcons chosen by OpenBook and read by OnSelectedIcon; it stays -1 until a book
    /// round has run.
    /// </summary>
    private int                 m_SelectedIconIndex         = -1;
    private AudioSource         m_Audio                     = null;
    /// <summary>
    /// Total win taken from the slot machine when the finish count-up starts; each count-up step
    /// adds one hundredth of it.
    /// </summary>
    private int                 m_TotalWinSum               = 0;
    //---------------------------------------------------------------------------
    public float                MovePanelSpeed              = 7f;
    public int                  SpinCount                   = 10;
    /// <summary>
    /// Seconds from the start of OpenBook until the icon is committed, so it has to cover the book
    /// animation and all page flips.
    /// </summary>
    public float                BookTimeout                 = 5.25f;
    public float                BookFadeInTime              = 1f;
    public float                BookOpenTime                = 0.75f;
    /// <summary>
    /// With the defaults the first page appears at 1 + 0.75 + 0.5 = 2.25 s and each later page 0.5
    /// s after the one before.
    /// </summary>
    public float                BookAnimPageTime            = 0.5f;
    public float                SelectIconTimeout           = 0.3f;
    public float                ShowSelectedIconTimeout     = 2f;
    /// <summary>
    /// Also sets the count-up step interval: 7 / 200 = 0.035 s per step.
    /// </summary>
    public float                ShowWinTextTimeout          = 7f;
    public float                HideBonusPanelDelay         = 4f;
    /// <summary>
    /// The panel always enters from this point above the screen and leaves back to it.
    /// </summary>
    private Vector3             PanelHidePosition           = new Vector3(0f, 4.5f, 1f);
    private Vector3             PanelShowPosition           = new Vector3(0f, 0f, 1f);   
    /// <summary>
    /// Squared-distance threshold, so the panel snaps once it is within about 0.022 units of its
    /// target.
    /// </summary>
    private float               MinTransformOffset          = 0.0005f;
    //---------------------------------------------------------------------------
    private enum ETransType
    {
        PTT_INACTIVE            = 0,
        PTT_SHOW                = 1,
        PTT_HIDE                = 2
    }
    //---------------------------------------------------------------------------
    public void Init(CSlotMachineEgyptianTreasures _SlotMachine) 
    {
        // Called once before any ShowPanel; the AudioSource on this GameObject is used for every
        // one-shot sound below.
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;
        m_Audio = GetComponent<AudioSource>();
    }
    //---------------------------------------------------------------------------
    public void ShowPanel(bool _IsActive, bool _IsFinish) 
    {
        // Flag combinations: neither set is the intro (book), active only is the continuation,
        // finish set is the final win screen.
        m_IsActive = _IsActive;
        m_IsFinish = _IsFinish;

        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);
        // Clears pay values and labels left from an earlier round before the panel slides in.
        HideUI();

        IconImage.gameObject.SetActive(m_IsActive);
        // Exactly one heading is shown: FreeGamesText for the intro, MoreFreeGamesText for the
        // continuation, FeatureWinText for the finish.
        FreeGamesText.SetActive(!m_IsFinish && !m_IsActive);
        MoreFreeGamesText.SetActive(!m_IsFinish && m_IsActive);
        FeatureWinText.SetActive(m_IsFinish);

        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        SetWinText(m_SlotMachine.GetWinSum());

        if (!m_IsFinish && !m_IsActive)
        {
            // The intro rewinds the book and hides the selected icon until the page coroutines
            // started by OpenBook show it.
            BookAnim.SetActive(true);
            SelectedIcon.SetActive(false);
            BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnimStart");
        }

        if (m_IsFinish)
        {
            BookAnim.SetActive(false);    
            SelectedIcon.SetActive(false);        
        }

        // The overload with no arguments sets the sprite and starts the slide; the rest of the
        // mode runs from OnPanelShowed.
        ShowPanel();        

        // Bonus background music stops only when both flags are set.
        if (m_IsActive && m_IsFinish)
            BonusBackgroundGroup.GetComponent<AudioSource>().Stop();
    }
    //---------------------------------------------------------------------------
    public void LoadGame()
    {
        // Puts the screen straight into bonus view, with no slide-in and no book. The base UI is
        // made invisible at once instead of fading.
        BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimInvisible");
        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);

        HideUI();
        
        // The random icon is only a fallback; the first icon whose type matches the slot machine's
        // stored bonus type replaces it.
        ESymbolTypeEgyptianTreasures BonusIconType = m_SlotMachine.GetBonusIconType();
        CSymbolEgyptianTreasures Icon = AllIcons[GetRandomBonusIconIndex()];

        foreach (CSymbolEgyptianTreasures Symbol in AllIcons)
        {
            if (Symbol.GetSymbolType() == BonusIconType)
            {
                Icon = Symbol;
                break;
            }
        }

        // Both sprites come from the same icon: one for the selection marker on the reels and one
        // for the HUD image.
        SelectedIcon.GetComponent<SpriteRenderer>().sprite = Icon.GetBonusIconOnReeel();
        IconImage.sprite = Icon.GetBonusIconOnHUD();
        IconImage.gameObject.SetActive(true);

        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        SetWinText(m_SlotMachine.GetWinSum());

        BonusBackgroundGroup.GetComponent<AudioSource>().Play();
    }
    //---------------------------------------------------------------------------
    public void SetSpinCountText(int _SpinCount)
    {
        // Concatenating with an empty string turns the number into text.
        SpinCountText.text = "" + _SpinCount;
    }
    //---------------------------------------------------------------------------
    public void SetWinText(int _WinSum)
    {
        WinText.text = "" + _WinSum;
    }
    //---------------------------------------------------------------------------
    public int GetRandomBonusIconIndex()
    {
        return Random.Range(0, AllIcons.Count - 1);
    }
    //---------------------------------------------------------------------------
    private void Update() 
    {
        // The timer phases are checked in this order each frame; each handler clears its own flag,
        // so it fires only once per phase.
        if (m_IsNeedOpenBook)
        {
            m_BookTime += Time.deltaTime;
            if (m_BookTime > BookTimeout)
                OnOpenedBook();
        }

        if (m_IsNeedSelectIcon)
        {
            m_SelectIconTime += Time.deltaTime;
            if (m_SelectIconTime > SelectIconTimeout)
                OnSelectedIcon();
        }

        if (m_IsNeedShowSelectedIcon)
        {
            m_ShowSelectedIconTime += Time.deltaTime;
            if (m_ShowSelectedIconTime > ShowSelectedIconTimeout)
                OnShowedSelectedIcon();
        }

        if (m_IsNeedShowWinText)
        {
            m_ShowWinTextTime += Time.deltaTime;
            if (m_ShowWinTextTime > ShowWinTextTimeout)
                OnShowedFeatureWinText();
        }

        // Nothing below runs unless a slide is in progress.
        if (m_TransType == ETransType.PTT_INACTIVE)
            return;

        Vector3 VectorDelta = (m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition);
        // The lerp factor is capped at 1, so a very long frame lands on the target instead of
        // passing it.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, VectorDelta, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));

        // Close enough: snap exactly to the target, fire the matching callback once, then stop
        // sliding.
        if (((Panel.transform.position - VectorDelta).sqrMagnitude < MinTransformOffset))
        {
            Panel.transform.position = VectorDelta;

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
    //---------------------------------------------------------------------------
    private void ShowPanel() 
    {
        // Each show starts from the hidden point, so the panel slides down from y = 4.5 to y = 0.
        Panel.transform.position = PanelHidePosition;
        Panel.SetActive(true);

        Sprite PanelBase = PanelSelect;

        if (m_IsActive)
            PanelBase = PanelSelected;

        // The finish sprite overrides the selected sprite when both flags are set.
        if (m_IsFinish)
            PanelBase = PanelEnd;

        Panel.GetComponent<SpriteRenderer>().sprite = PanelBase;

        m_TransType = ETransType.PTT_SHOW;
        m_Audio.PlayOneShot(MovePanel);

        // Only a panel that is not active fades the bonus groups in, fades the base UI out and
        // switches the current reel with SetCurrentReel(true); an active panel keeps the view as
        // it is.
        if (!m_IsActive)
        {         
            BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");

            BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");
            m_SlotMachine.SetCurrentReel(true);
        }            
    }
    //---------------------------------------------------------------------------
    private void HidePanel() 
    {
        // Pay texts are hidden before the panel slides up to its hidden point.
        HideUI();

        m_TransType = ETransType.PTT_HIDE;
        m_Audio.PlayOneShot(MovePanel);
    }
    //---------------------------------------------------------------------------
    private void OpenBook()
    {
        // Starts the BookTimeout countdown that leads to OnOpenedBook → SelectIcon →
        // OnSelectedIcon.
        m_IsNeedOpenBook = true;
        m_BookTime = 0;

        int IconsCount = AllIcons.Count;

        // Builds the list 0..N-1 and swaps each position with a random one. The final entry
        // becomes the chosen icon and is also the last page shown, so the book stops on the icon
        // that gets committed.
        List<int> indexes = new List<int>();
        
        for (int i = 0; i < IconsCount; i++)
        {
            indexes.Add(i);
        }
        for (int i = 0; i < IconsCount; i++)
        {
            int rnd = Random.Range(0,IconsCount);
            int idx = indexes[i];
            indexes[i] = indexes[rnd];
            indexes[rnd] = idx;
        }

        m_SelectedIconIndex = indexes[IconsCount - 1];
        BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnim");

        // The book sound waits for the fade-in to end.
        StartCoroutine(DelayAction(BookFadeInTime, () =>
        {
            m_Audio.PlayOneShot(Book);
        }));

        float DelayTime = BookFadeInTime + BookOpenTime + BookAnimPageTime;

        // Schedules one page per icon at growing delays; with 3 icons and default times the pages
        // appear at 2.25 s, 2.75 s and 3.25 s. Icon is declared inside the loop, so each closure
        // keeps its own icon.
        for (int i = 0; i < IconsCount; i++)
        {
            CSymbolEgyptianTreasures Icon = AllIcons[indexes[i]];

            StartCoroutine(DelayAction(DelayTime, () =>
            {
                SelectedIcon.gameObject.SetActive(true);
                SelectedIcon.GetComponent<SpriteRenderer>().sprite = Icon.GetBonusIconOnReeel();
                m_Audio.PlayOneShot(Page);
            }));

            DelayTime += BookAnimPageTime;
        }
    }
    //---------------------------------------------------------------------------
    private void SelectIcon()
    {
        // Arms the short pause that comes before the chosen icon is committed.
        m_IsNeedSelectIcon = true;
        m_SelectIconTime = 0;
    }
    //---------------------------------------------------------------------------
    private void ShowSelectedIcon()
    {
        // Arms the hold timer; when it runs out, OnShowedSelectedIcon hides the panel.
        m_IsNeedShowSelectedIcon = true;
        m_ShowSelectedIconTime = 0;
    }
    //---------------------------------------------------------------------------
    private void ShowFeatureWinText()
    {
        // Starts the ShowWinTextTimeout hold, after which the panel hides, and starts the count-up
        // from 0.
        m_Audio.PlayOneShot(Finish);

        m_IsNeedShowWinText = true;
        m_ShowWinTextTime = 0;
        FeatureWinValueText.gameObject.SetActive(true);

        m_TotalWinSum = m_SlotMachine.GetWinSum();
        SetFeatureWinText(0f);
    }
    //----------------------------------------------------------------------------
    private void SetFeatureWinText(float _WinSum)
    {
        // Counts up by chaining delayed calls, each adding 1% of the total after waiting
        // ShowWinTextTimeout / 200. With the defaults that is about 100 steps of 0.035 s, roughly
        // 3.5 s. For a total of 250 the shown values go 0, 2, 5, 7 and so on until the value
        // reaches 250, which is then written exactly. A total of 0 or less is shown at once.
        if (_WinSum >= m_TotalWinSum)
        {
            FeatureWinValueText.text = "" + m_TotalWinSum;            
            return;
        }

        float Value = _WinSum;
        // Intermediate values are truncated to whole numbers for display.
        string StrValue = "" + ((int)Value);
        FeatureWinValueText.text = StrValue;

        float WaitTimer = ShowWinTextTimeout / 200;

        StartCoroutine(DelayAction(WaitTimer, () => 
        {
            SetFeatureWinText(_WinSum + m_TotalWinSum / 100f);    
        }));
    }
    //---------------------------------------------------------------------------
    private void OnPanelShowed()
    {
        // The next step depends on the mode: the finish runs the count-up and then returns to
        // base, the continuation shows the icon again, and the intro opens the book.
        if (m_IsFinish)
        {
            ShowFeatureWinText();
            // After HideBonusPanelDelay the bonus groups fade out and the base UI fades in; the
            // reel switches back 2 s after that. This runs alongside the ShowWinTextTimeout timer
            // that hides the panel.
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

                // The tournament UI is shown again only when the slot machine's tournament flag is
                // true.
                if (m_SlotMachine.m_IsTournamentActive != null && m_SlotMachine.m_IsTournamentActive == true)
                    m_SlotMachine.m_TournamentGame.SetUIVisible(true, true);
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
    //---------------------------------------------------------------------------
    private void OnPanelHided() 
    {
        // Background music starts only after the intro panel hides; the finish case stops it in
        // ShowPanel instead.
        if (!m_IsActive && !m_IsFinish)
            BonusBackgroundGroup.GetComponent<AudioSource>().Play();
        
        // The slot machine gets both mode flags so it can decide what follows the hidden panel.
        m_SlotMachine.OnHidedBonusPanel(m_IsActive, m_IsFinish);

        // After the finish the bonus UI group is turned off only after the slot machine has been
        // told.
        if (m_IsFinish)
            BonusUIGroup.SetActive(false);
    }
    //---------------------------------------------------------------------------
    private void OnOpenedBook() 
    {
        // Clears the book phase before arming the selection delay, so OnOpenedBook runs only once
        // per book.
        m_IsNeedOpenBook = false;
        m_BookTime = 0;

        SelectIcon();
    }
    //---------------------------------------------------------------------------
    private void OnSelectedIcon() 
    {   
        m_IsNeedSelectIcon = false;
        m_SelectIconTime = 0;

        // Commits the icon OpenBook picked and shows it on the HUD.
        CSymbolEgyptianTreasures Icon = AllIcons[m_SelectedIconIndex];     
        IconImage.sprite = Icon.GetBonusIconOnHUD();
        IconImage.gameObject.SetActive(true);

        // Row i shows the pay for (reel count − i) matching icons, multiplied by the bet. Rows
        // whose count has no pay entry (GetCost < 0) stay hidden. With 5 reels and pays for 5, 4
        // and 3, rows 0–2 are shown and the x3 label plays.
        int NextBonusSpinCount = m_SlotMachine.GetReelsCount();
        int NextBonusIconPayCount = 0;

        for (int i = 0; i < PayDataValueTexts.Count; i++)
        {
            int Cost = Icon.GetCost(NextBonusSpinCount - i);
            if (Cost < 0)
                continue;

            PayDataValueTexts[i].text = "" + Cost * m_SlotMachine.GetBet();
            PayDataValueTexts[i].gameObject.SetActive(true);
            NextBonusIconPayCount++;
        }

        // The pay labels exist only for exactly 3 or 4 shown rows; any other count shows neither.
        PayLabel_x3.SetActive(NextBonusIconPayCount == 3);
        PayLabel_x4.SetActive(NextBonusIconPayCount == 4);

        if (NextBonusIconPayCount == 3)
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIShowPayLabelX3");

        if (NextBonusIconPayCount == 4)
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIShowPayLabelX4");

        Panel.GetComponent<SpriteRenderer>().sprite = PanelSelected;

        // The chosen type is stored in the slot machine, which is where LoadGame reads it back
        // with GetBonusIconType.
        m_SlotMachine.SetBonusIconType(Icon.GetSymbolType());
        ShowSelectedIcon();

        m_Audio.PlayOneShot(SelectedIcons);
    }
    //---------------------------------------------------------------------------
    private void OnShowedSelectedIcon()
    {
        // The selected-icon hold is over, so the panel slides away and OnPanelHided takes over.
        m_IsNeedShowSelectedIcon = false;
        m_ShowSelectedIconTime = 0;

        HidePanel();
    }
    //---------------------------------------------------------------------------
    private void OnShowedFeatureWinText()
    {
        // The finish hold is over; the panel slides away while the fade back to base may still be
        // running.
        m_IsNeedShowWinText = false;
        m_ShowWinTextTime = 0;

        HidePanel();
    }
    //---------------------------------------------------------------------------
    private void HideUI()
    {
        // Only hides the dynamic values and labels; the headings and the icon image are set by
        // ShowPanel.
        foreach (TextMeshProUGUI ValueText in PayDataValueTexts)
        {
            ValueText.gameObject.SetActive(false);
        }        

        FeatureWinValueText.gameObject.SetActive(false);
        PayLabel_x3.SetActive(false);
        PayLabel_x4.SetActive(false);
    }
    //--------------------------------------------------------------------------
    IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        // WaitForSeconds counts scaled game time, so the Time.timeScale setting stretches or
        // shrinks these delays.
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }
    //---------------------------------------------------------------------------
}
//------------------------------------------------------------------------------
