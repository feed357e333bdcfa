/*
 * Runs the Book of Ra Deluxe free-games panel. The machine calls ShowPanel with two flags that
 * choose the mode: the start with the book, more free games, or the finish. The panel slides in
 * from PanelHidePosition in Update, and on arrival OnPanelShowed starts that mode's sequence,
 * timed by flag-and-timer pairs in Update and by DelayAction coroutines. Each sequence ends in
 * HidePanel, and the slide-out ends in OnPanelHided, which reports the finished mode back through
 * OnHidedBonusPanel. LoadGame rebuilds the bonus UI for a bonus already in progress, without the
 * slide.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class CBonusGameBookOfRaDeluxe : MonoBehaviour
{
	/// <summary>
	/// Lerp factor per second; at 7 and 60 fps, each frame closes 7/60 ≈ 11.7% of the remaining
	/// distance, and the factor is capped at 1 for long frames.
	/// </summary>
	public float MovePanelSpeed = 7.0f;

	/// <summary>
	/// Measured from OpenBook until OnOpenedBook, independently of the page-flip coroutines, which
	/// run on their own delays.
	/// </summary>
	public float BookTimeout = 5.25f;
	public float BookFadeInTime = 1.0f;
	public float BookOpenTime = 0.75f;
	public float BookAnimPageTime = 0.5f;
	public float SelectIconTimeout = 0.3f;
	public float ShowSelectedIconTimeout = 2.0f;
	public float ShowWinTextTimeout = 7.0f;
	public float HideBonusPanelDelay = 4.0f;

	public GameObject BaseUIGroup;
	public GameObject BonusBackgroundGroup;
	public GameObject BonusUIGroup;

	public GameObject Panel;

	public GameObject BookAnim;
	public GameObject FreeGamesText;
	public GameObject FeatureWinText;
	public GameObject MoreFreeGamesText;

	public GameObject SelectedIcon;

	public Sprite PanelSelect;
	public Sprite PanelSelected;
	public Sprite PanelEnd;

	public Image IconImage;
	public TextMeshProUGUI SpinCountText;
	public TextMeshProUGUI WinText;
	public TextMeshProUGUI FeatureWinValueText;

	public GameObject PayLabel_x3;
	public GameObject PayLabel_x4;

	public List<TextMeshProUGUI> PayDataValueTexts;

	public List<CSymbolBookOfRaDeluxe> AllIcons;

	public AudioClip MovePanel;
	public AudioClip Book;
	public AudioClip Page;
	public AudioClip Finish;
	public AudioClip SelectedIcons;

	/// <summary>
	/// Panel slide state; Update moves the panel only while it is not PTT_INACTIVE.
	/// </summary>
	private enum ETransType
	{
		PTT_INACTIVE = 0,
		PTT_SHOW,
		PTT_HIDE
	}

	/// <summary>
	/// The panel rests here off screen and always starts its slide-in from this point.
	/// </summary>
	private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
	private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
	/// <summary>
	/// Compared with the squared distance, so the snap happens within about sqrt(0.0005) ≈ 0.022
	/// units.
	/// </summary>
	private float MinTransformOffset = 0.0005f;

	private ETransType m_TransType;

	private CSlotMachineBookOfRaDeluxe m_SlotMachine;

	/// <summary>
	/// Each flag-and-timer pair drives one timed step in Update; the matching On handler clears the
	/// flag and zeroes the timer, so each step fires once per start.
	/// </summary>
	private bool m_IsNeedOpenBook = false;
	private float m_BookTime = 0.0f;

	private bool m_IsNeedSelectIcon = false;
	private float m_SelectIconTime = 0.0f;
	/// <summary>
	/// Picked in OpenBook as an index into AllIcons, and read by OnSelectedIcon.
	/// </summary>
	private int m_SelectedIconIndex = -1;

	private bool m_IsNeedShowSelectedIcon = false;
	private float m_ShowSelectedIconTime= 0.0f;

	private bool m_IsNeedShowWinText = false;
	private float m_ShowWinTextTime= 0.0f;

	private bool m_IsActive = false;
	private bool m_IsFinish = false;

	AudioSource m_Audio;
	/// <summary>
	/// Target of the feature-win count-up, taken from the machine when the finish text starts.
	/// </summary>
	private int m_TotalWinSum = 0;

	public void Init(CSlotMachineBookOfRaDeluxe _SlotMachine)
	{
		m_SlotMachine = _SlotMachine;
		m_TransType = CBonusGameBookOfRaDeluxe.ETransType.PTT_INACTIVE;
		m_Audio = GetComponent<AudioSource>();
	}

	public void ShowPanel(bool _IsActive, bool _IsFinish)
	{
		m_IsActive = _IsActive;
		m_IsFinish = _IsFinish;

		BonusBackgroundGroup.SetActive(true);
		BonusUIGroup.SetActive(true);
		HideUI();

		// When both flags are true the finish wins: only FeatureWinText shows, along with the
		// icon.
		IconImage.gameObject.SetActive(m_IsActive);
		FreeGamesText.SetActive(!m_IsFinish && !m_IsActive);
		MoreFreeGamesText.SetActive(!m_IsFinish && m_IsActive);
		FeatureWinText.SetActive(m_IsFinish);

		// Only the start mode resets the book and the selected icon; the more-free-games mode
		// keeps them as they were.
		if(!m_IsFinish && !m_IsActive)
		{
			BookAnim.SetActive(true);
			SelectedIcon.SetActive(false);
			PayLabel_x3.SetActive(false);
			PayLabel_x4.SetActive(false);
		}

        if(m_IsFinish)
		{
			BookAnim.SetActive(false);
			SelectedIcon.SetActive(false);
			PayLabel_x3.SetActive(false);
			PayLabel_x4.SetActive(false);
		}

		SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        SetWinText(m_SlotMachine.GetWinSum());

        ShowPanel();

		// The bonus background audio is stopped only when both flags are set.
		if(m_IsActive && m_IsFinish)
		{
			BonusBackgroundGroup.GetComponent<AudioSource>().Stop();
		}
    }

	public void LoadGame()
	{
		BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimInvisible");

		BonusBackgroundGroup.SetActive(true);
		BonusUIGroup.SetActive(true);
		HideUI();

		ESymbolTypeBookOfRaDeluxe bonusIconType = m_SlotMachine.GetBonusIconType();
		// A random icon is the fallback, used only if no icon in AllIcons matches the machine's
		// bonus type.
		CSymbolBookOfRaDeluxe sBonusIcon = AllIcons[GetRandomBonusIconIndex()];
		foreach (CSymbolBookOfRaDeluxe item in AllIcons)
		{
            if (item.GetSymbolType() == bonusIconType)
            {
                sBonusIcon = item;
                break;
            }
        }

		SelectedIcon.GetComponent<SpriteRenderer>().sprite = sBonusIcon.GetBonusIconOnReeel();
		IconImage.sprite = sBonusIcon.GetBonusIconOnHUD();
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
		// Random.Range with ints excludes the upper bound, so this gives 0 to Count-2; with one
		// icon it gives 0.
		return UnityEngine.Random.Range(0, AllIcons.Count - 1);
	}

	private void Update()
	{
		if(m_IsNeedOpenBook)
		{
			m_BookTime += Time.deltaTime;
			if(m_BookTime > BookTimeout)
				OnOpenedBook();
		}

		if(m_IsNeedSelectIcon)
		{
			m_SelectIconTime += Time.deltaTime;
			if(m_SelectIconTime > SelectIconTimeout)
				OnSelectedIcon();
		}

		if(m_IsNeedShowSelectedIcon)
		{
			m_ShowSelectedIconTime += Time.deltaTime;
			if(m_ShowSelectedIconTime > ShowSelectedIconTimeout)
				OnShowedSelectedIcon();
		}

		if(m_IsNeedShowWinText)
		{
			m_ShowWinTextTime += Time.deltaTime;
			if(m_ShowWinTextTime > ShowWinTextTimeout)
				OnShowedFeatureWinText();
		}

		// The timers above run every frame, but the panel moves only during a transition.
		if(m_TransType == ETransType.PTT_INACTIVE)
			return;

		Vector3 taskPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;

		// Lerp eases toward the target and never lands on it exactly, hence the snap below.
		Panel.transform.position = Vector3.Lerp( Panel.transform.position,
		                                         taskPosition,
		                                         Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));


		if(Vector3.SqrMagnitude(Panel.transform.position - taskPosition) < MinTransformOffset)
		{
			Panel.transform.position = taskPosition;
			if(m_TransType == ETransType.PTT_SHOW)
			{
				OnPanelShowed();
			}
			else if(m_TransType == ETransType.PTT_HIDE)
			{
				OnPanelHided();
			}

			// Reset after the callbacks, so a transition started from inside them would be cleared
			// here.
			m_TransType = ETransType.PTT_INACTIVE;
		}
	}

	private void ShowPanel()
	{
		Panel.transform.position = PanelHidePosition;
		Panel.SetActive(true);

		// Priority: PanelEnd when finishing, else PanelSelected when active, else PanelSelect.
		Sprite sPanelSprite = PanelSelect;

		if(m_IsActive)
		{
			sPanelSprite = PanelSelected;
		}
		if(m_IsFinish)
		{
			sPanelSprite = PanelEnd;
		}

		Panel.GetComponent<SpriteRenderer>().sprite = sPanelSprite;


		m_TransType = ETransType.PTT_SHOW;

		m_Audio.PlayOneShot(MovePanel);

		if(!m_IsFinish && !m_IsActive)
		{
			BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnimStart");
		}

		// Runs whenever active is false, including a finish with active false: it fades in the
		// bonus scene and switches the machine's reels.
		if(!m_IsActive)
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

	private void OpenBook()
	{
		m_IsNeedOpenBook = true;
		m_BookTime = 0.0f;

		int aSize = AllIcons.Count;
		List<int> list = new List<int>();

        for (int i = 0; i < aSize; i++)
        {
            list.Add(i);
        }

        // Swaps each position with a random one from the whole list (int Range excludes aSize).
        for (int k = 0; k < aSize; k++)
        {
            int i = UnityEngine.Random.Range(0, aSize);
            var temp = list[k];
            list[k] = list[i];
            list[i] = temp;
        }

        // The last shuffled entry is the pick, and the loop below also flips to it last, so the
        // page sequence ends on the chosen symbol.
        m_SelectedIconIndex = list[aSize - 1];

        BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnim");

        StartCoroutine(DelayAction(BookFadeInTime, () =>
                                   {
									   m_Audio.PlayOneShot(Book);
								   }));

        // With the defaults the first page shows at 1.0+0.75+0.5 = 2.25 s and each next page 0.5 s
        // later, so page k shows at 2.25+0.5k s.
        float delayTime = BookFadeInTime + BookOpenTime + BookAnimPageTime;
		for (int i = 0; i < aSize; i++)
		{
			// Declared inside the loop, so each closure keeps its own symbol.
			CSymbolBookOfRaDeluxe Icon = AllIcons[list[i]];
            StartCoroutine(DelayAction(delayTime, () =>
                                       {
									       SelectedIcon.gameObject.SetActive(true);
									       SelectedIcon.GetComponent<SpriteRenderer>().sprite = Icon.GetBonusIconOnReeel();
									       m_Audio.PlayOneShot(Page);
								       }));
			delayTime += BookAnimPageTime;
		}
	}

	private void SelectIcon()
	{
		m_IsNeedSelectIcon = true;
		m_SelectIconTime = 0.0f;
	}

	private void ShowSelectedIcon()
	{
		m_IsNeedShowSelectedIcon = true;
		m_ShowSelectedIconTime = 0.0f;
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
	/// Counts up by 1% of the total per step, every ShowWinTextTimeout/200 s: with 7 s, a step
	/// every 0.035 s and about 3.5 s in all. Shown values are truncated, e.g. a total of 250 shows
	/// 0, 2, 5, 7…, and the last step prints the exact total. A total of 0 prints at once.
	/// </summary>
	private void SetFeatureWinText(float _WinSum)
	{

		if(_WinSum >= m_TotalWinSum)
		{
			FeatureWinValueText.text = m_TotalWinSum.ToString();
			return;
		}
		string displayScore = ((int)(_WinSum)).ToString();
		FeatureWinValueText.text = displayScore;

		float time = ShowWinTextTimeout / 200;
		StartCoroutine(DelayAction(time, () => { SetFeatureWinText(_WinSum + (m_TotalWinSum / 100f)); }));
	}

    private void OnPanelShowed()
    {
	    // The finish timeline with the defaults: the count-up starts, the fade back to the base UI
	    // comes at 4 s, the reel switch at 6 s, and the Update timer hides the panel at 7 s.
	    if(m_IsFinish)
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
				// In a tournament the tournament overlay is shown again with the base UI.
				if((bool)m_SlotMachine.m_IsTournamentActive)
				{
					m_SlotMachine.m_TournamentGame.SetUIVisible(true,true);
				}
            }));
	    }
	    else if(m_IsActive)
	    {
		    ShowSelectedIcon();
	    }
	    else
	    {
		    OpenBook();
	    }
    }

    private void OnPanelHided()
    {
		// Bonus music starts here only after the start mode; LoadGame starts it directly.
		if(!m_IsActive && !m_IsFinish)
		{
			BonusBackgroundGroup.GetComponent<AudioSource>().Play();
		}
        m_SlotMachine.OnHidedBonusPanel(m_IsActive, m_IsFinish);
		if(m_IsFinish)
		{
			BonusUIGroup.SetActive(false);
		}
	}

	private void OnOpenedBook()
	{
		m_IsNeedOpenBook = false;
		m_BookTime = 0.0f;

		SelectIcon();
	}

	private void OnSelectedIcon()
	{
		m_IsNeedSelectIcon = false;
		m_SelectIconTime = 0.0f;

		CSymbolBookOfRaDeluxe item = AllIcons[m_SelectedIconIndex];
		IconImage.sprite = item.GetBonusIconOnHUD();
		IconImage.gameObject.SetActive(true);

		int reelCount = m_SlotMachine.GetReelsCount();
        int payLabelCount = 0;
		for(int i = 0; i < PayDataValueTexts.Count; i ++)
		{
			// Slot i shows the pay for reelCount-i symbols; with 5 reels, for 5, 4, 3… A negative
			// cost means no pay for that count, and that slot stays hidden.
			int cost = item.GetCost(reelCount - i);

			if(cost < 0)
				continue;

			// The shown pay is cost times bet, e.g. 10 × 5 = 50.
			PayDataValueTexts[i].text = (cost * m_SlotMachine.GetBet()).ToString();
			PayDataValueTexts[i].gameObject.SetActive(true);
            payLabelCount++;
        }
        // The number of visible pays picks the x3 or x4 label and its animation; any other count
        // shows neither.
        PayLabel_x3.SetActive(payLabelCount == 3);
        PayLabel_x4.SetActive(payLabelCount == 4);
        if (payLabelCount == 3)
        {
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIShowPayLabelX3");
        }
        if (payLabelCount == 4)
        {
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIShowPayLabelX4");
        }
        Panel.GetComponent<SpriteRenderer>().sprite = PanelSelected;
        m_SlotMachine.SetBonusIconType(item.GetSymbolType());

        ShowSelectedIcon();

		m_Audio.PlayOneShot(SelectedIcons);
	}

	private void OnShowedSelectedIcon()
	{
		m_IsNeedShowSelectedIcon = false;
		m_ShowSelectedIconTime = 0.0f;

		HidePanel();
	}

	private void OnShowedFeatureWinText()
	{
		m_IsNeedShowWinText = false;
		m_ShowWinTextTime = 0.0f;

		HidePanel();
	}

	/// <summary>
	/// Clears only the pay values, the win value and the pay labels; the icon and the counters are
	/// left as they are.
	/// </summary>
	private void HideUI()
	{
		foreach(TextMeshProUGUI item in PayDataValueTexts)
		{
			item.gameObject.SetActive(false);
		}

		FeatureWinValueText.gameObject.SetActive(false);

		PayLabel_x3.SetActive(false);
		PayLabel_x4.SetActive(false);
	}

	/// <summary>
	/// WaitForSeconds uses scaled time, and a coroutine stops if its object is deactivated, which
	/// would drop the callback.
	/// </summary>
	private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}
}
