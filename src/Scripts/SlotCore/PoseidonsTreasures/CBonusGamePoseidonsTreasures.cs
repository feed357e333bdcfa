/*
 * Runs the bonus-game panel: a sprite panel slides in, then either animates a book that picks a
 * random bonus icon, shows the icon already chosen, or counts up the total feature win, and
 * finally slides out and hands control back through OnHidedBonusPanel. ShowPanel's flags choose
 * the mode: neither set starts a new bonus, active alone shows the more-free-games text, and
 * finish ends the feature. Timed steps run in Update as pairs of a flag and an elapsed-time field,
 * each armed by a small method and ended by an On handler, while one-off delays use the
 * DelayAction coroutine. Init must run before ShowPanel or LoadGame, since both use the cached
 * machine and audio source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CBonusGamePoseidonsTreasures : MonoBehaviour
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
	public float MovePanelSpeed = 7.0f;
	public Sprite PanelSelect;
	public Sprite PanelSelected;
	public Sprite PanelEnd;
	public Image IconImage;
	public TMPro.TextMeshProUGUI SpinCountText;
	public TMPro.TextMeshProUGUI WinText;
	public TMPro.TextMeshProUGUI FeatureWinValueText;
	public List<TMPro.TextMeshProUGUI> PayDataValueTexts;
	public List<CSymbolPoseidonsTreasures> AllIcons;
	public AudioClip MovePanel;
	public AudioClip Book;
	public AudioClip Page;
	public AudioClip Finish;
    public AudioClip FirstSelectIcons;
    public AudioClip SelectIcons;
    public AudioClip SelectedIcons;

	public int SpinCount = 10;
	public float BookTimeout = 5.25f;
	public float BookFadeInTime = 1.0f;
	public float BookOpenTime = 4.75f;
	public float BookAnimPageTime = 0.5f;
	public float SelectIconTimeout = 0.3f;
	public float ShowSelectedIconTimeout = 2.0f;
	public float ShowWinTextTimeout = 7.0f;
	public float HideBonusPanelDelay = 4.0f;

	/// <summary>
	/// The panel slides between these; Update snaps it once the squared distance is under
	/// MinTransformOffset, about 0.022 units.
	/// </summary>
	private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
	private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
	private float MinTransformOffset = 0.0005f;

	/// <summary>
	/// Direction of the current panel slide; inactive stops the movement in Update.
	/// </summary>
	private enum ETransType : int
	{
		PTT_INACTIVE,
		PTT_SHOW,
		PTT_HIDE
	};

	private ETransType  m_TransType;
	private CSlotMachinePoseidonsTreasures m_SlotMachine;
	private bool m_IsNeedOpenBook;
	private float m_BookTime;
	private bool m_IsNeedSelectIcon;
	private float m_SelectIconTime;
	private bool m_IsNeedShowSelectedIcon;
	private float m_ShowSelectedIconTime;
	private bool m_IsNeedShowWinText;
	private float m_ShowWinTextTime;
	/// <summary>
	/// Index into AllIcons chosen by OpenBook and read by OnSelectedIcon; -1 until a book has been
	/// opened.
	/// </summary>
	private int m_SelectedIconIndex = -1;
	private bool  m_IsActive;
	private bool  m_IsFinish;
	private AudioSource m_Audio;
	/// <summary>
	/// Target value for the feature-win count-up, read from the machine when it starts.
	/// </summary>
	private int m_TotalWinSum;
    /// <summary>
    /// Set when the more-free-games text is shown; it keeps the book visible but skips its start
    /// animation.
    /// </summary>
    bool IsMore10SlotGame = false;
	
	public void Init(CSlotMachinePoseidonsTreasures _SlotMachine)
	{
		m_SlotMachine = _SlotMachine;
		m_TransType = ETransType.PTT_INACTIVE;
		m_Audio = GetComponent<AudioSource>();
	}

	public void ShowPanel(bool _IsActive, bool _IsFinish)
	{
        IsMore10SlotGame = false;
		m_IsActive = _IsActive;
		m_IsFinish = _IsFinish;
		BonusBackgroundGroup.SetActive(true);
		BonusUIGroup.SetActive(true);
		HideUI();
		SelectedIcon.SetActive(false);
		IconImage.gameObject.SetActive(m_IsActive);
		FreeGamesText.SetActive(!m_IsFinish && !m_IsActive);
		MoreFreeGamesText.SetActive(!m_IsFinish && m_IsActive);
		
        
        // activeInHierarchy also requires the text's parents to be active, so this reflects
        // whether it is actually shown.
        if(MoreFreeGamesText.activeInHierarchy )
        {
            BookAnim.SetActive(true);
            IsMore10SlotGame = true;
        }
        else
        {
            BookAnim.SetActive(!m_IsFinish && !_IsActive);
        }
               
		FeatureWinText.SetActive(m_IsFinish);
		SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
		SetWinText(m_SlotMachine.GetWinSum());
		
		ShowPanel();

		// Stops the bonus background sound when active and finish are both set.
		if(m_IsActive && m_IsFinish)
		{
			BonusBackgroundGroup.GetComponent<AudioSource>().Stop();
		}
	}

	/// <summary>
	/// Restores the bonus screen without the panel: the base UI is hidden and the HUD and reel icon
	/// show the machine's current bonus icon.
	/// </summary>
	public void LoadGame()
	{
		BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimInvisible");
		
		BonusBackgroundGroup.SetActive(true);
		BonusUIGroup.SetActive(true);
		HideUI();
		
		ESymbolTypePoseidonsTreasures iconType = m_SlotMachine.GetBonusIconType();
		// A random icon is picked first as the fallback when no icon matches the machine's bonus
		// type.
		CSymbolPoseidonsTreasures icon = AllIcons[GetRandomBonusIconIndex()];
		foreach(CSymbolPoseidonsTreasures currentIcon in AllIcons)
		{
			if(currentIcon.GetSymbolType() == iconType)
			{
				icon = currentIcon;
				break;
			}
		}
		
		SelectedIcon.GetComponent<SpriteRenderer>().sprite = icon.GetBonusIconOnReeel();
		IconImage.sprite = icon.GetBonusIconOnHUD();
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

	void Update() 
	{
		// Each timer runs its handler once its timeout is exceeded; the handler clears the flag,
		// so it fires only once.
		if(m_IsNeedOpenBook)
		{
			m_BookTime += Time.deltaTime;
			if(m_BookTime > BookTimeout)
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
			if(m_ShowSelectedIconTime > ShowSelectedIconTimeout)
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
		
		if(m_TransType == ETransType.PTT_INACTIVE)
			return;
		
		Vector3 dstPosition = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;
		// The lerp factor is capped at 1 so a long frame cannot overshoot; e.g. speed 7 and delta
		// 0.02 cover 14% of the remaining distance.
		Panel.transform.position = Vector3.Lerp(Panel.transform.position, dstPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));
		
		if(Vector3.SqrMagnitude(Panel.transform.position - dstPosition) < MinTransformOffset)
		{
			// Snapping exactly to the target comes before the handler, and the slide ends after
			// it.
			Panel.transform.position = dstPosition;

			if(m_TransType == ETransType.PTT_SHOW)
			{
				OnPanelShowed();
			}
			else if(m_TransType == ETransType.PTT_HIDE)
			{
				OnPanelHided();
			}

			m_TransType = ETransType.PTT_INACTIVE;
		}
	}

	void ShowPanel()
	{
		// Each show starts from the hidden position.
		Panel.transform.position = PanelHidePosition;
		Panel.SetActive(true);
		
		Sprite spr = PanelSelect;
		
		if(m_IsActive)
		{
			spr = PanelSelected;
		}
		
		// The finish sprite overrides the selected one, which overrides the default select sprite.
		if(m_IsFinish)
		{
			spr = PanelEnd;
		}
		
		Panel.GetComponent<SpriteRenderer>().sprite = spr;
		
		m_TransType = ETransType.PTT_SHOW;
		m_Audio.PlayOneShot(MovePanel);
		if (!IsMore10SlotGame)
		{
		    BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnimStart");
		}
		// Only a new bonus fades in the bonus backgrounds, fades out the base UI and calls
		// SetCurrentReel(true).
		if(!m_IsActive)
		{
			BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
			BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");
			BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");

			m_SlotMachine.SetCurrentReel (true);
		}
	}

	void HidePanel()
	{
		HideUI();
		
		m_TransType = ETransType.PTT_HIDE;
		m_Audio.PlayOneShot(MovePanel);
	}

	void OpenBook()
	{
		m_IsNeedOpenBook = true;
		m_BookTime = 0.0f;
		
		int iconsCount = AllIcons.Count;
		List<int> indexes = new List<int>();
		for(int i = 0; i < iconsCount; ++i)
		{
			indexes.Add(i);
		}
		
		for(int i = 0; i < iconsCount; ++i)
		{
			// Each slot swaps with a random one, and the last slot gives the icon; e.g. 5 icons
			// give an index 0 to 4 and animations bonus_anim_1 to bonus_anim_5.
			int rand = Random.Range(0, iconsCount);
			int t = indexes[i];
			indexes[i] = indexes[rand];
			indexes[rand] = t;
		}
		
		m_SelectedIconIndex = indexes[iconsCount - 1];
		string animName = "bonus_anim_" + (m_SelectedIconIndex + 1).ToString();

		// Half a second later the sound and book animation start, and the book sound follows after
		// BookFadeInTime more; OnOpenedBook fires after BookTimeout regardless.
		StartCoroutine(DelayAction(0.5f, () => {
		
			m_Audio.PlayOneShot(FirstSelectIcons);
			BookAnim.GetComponent<Animator>().PlayInFixedTime(animName);
			StartCoroutine (DelayAction (BookFadeInTime, () => {  m_Audio.PlayOneShot(Book); }));
		}));
		
		
	}

	void SelectIcon()
	{
		// Arms the timer that calls OnSelectedIcon after SelectIconTimeout.
		m_IsNeedSelectIcon = true;
		m_SelectIconTime = 0.0f;
	}

	void ShowSelectedIcon()
	{
		m_IsNeedShowSelectedIcon = true;
		m_ShowSelectedIconTime = 0.0f;
	}

	void ShowFeatureWinText()
	{
		m_Audio.PlayOneShot(Finish);
		
		m_IsNeedShowWinText = true;
		m_ShowWinTextTime = 0.0f;
		FeatureWinValueText.gameObject.SetActive(true);
		m_TotalWinSum = m_SlotMachine.GetWinSum();
		SetFeatureWinText(0);
	}
	
	void SetFeatureWinText(float _WinSum)
	{
		// Counts up by 1% of the total every ShowWinTextTimeout/200 seconds, so it takes about
		// half the timeout; e.g. total 500 and timeout 7 add 5 every 0.035 s and reach 500 after
		// 100 steps. A zero total shows 0 at once.
		if(_WinSum >= m_TotalWinSum)
		{
			FeatureWinValueText.text = m_TotalWinSum.ToString();
		}
		else
		{
			string valueStr = ((int)_WinSum).ToString();
			FeatureWinValueText.text = valueStr;
			float delta = ShowWinTextTimeout / 200.0f;
			StartCoroutine(
				DelayAction(
					delta, 
					() => { SetFeatureWinText(_WinSum + m_TotalWinSum / 100.0f); }
				));
		}
	}

	//------------------------------------------------------------------------------
	// OnEvent
	//------------------------------------------------------------------------------
	void OnPanelShowed()
	{
		if(m_IsFinish)
		{
			// The count-up runs alongside the win-text timer, whose end calls HidePanel on its own
			// schedule.
			ShowFeatureWinText();
			// After HideBonusPanelDelay the bonus visuals fade out and the base UI fades in, with
			// SetCurrentReel(false) following 2 s later.
			StartCoroutine(DelayAction(HideBonusPanelDelay, () => {
				StartCoroutine(
					DelayAction(
				2.0f, 
				() => { m_SlotMachine.SetCurrentReel (false); }
						));
				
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
			if(m_IsActive)
			{
				ShowSelectedIcon();
			}
			else
			{
				OpenBook();
			}
		}
	}

	void OnPanelHided()
	{
		if(!m_IsActive && !m_IsFinish)
		{
			// Only a new bonus restarts the bonus background sound, since the panel interrupted
			// it.
			BonusBackgroundGroup.GetComponent<AudioSource>().Play();
		}
		m_SlotMachine.OnHidedBonusPanel(m_IsActive, m_IsFinish);

		if(m_IsFinish)
		{
			BonusUIGroup.SetActive(false);
		}
	}

	void OnOpenedBook()
	{
		m_IsNeedOpenBook = false;
		m_BookTime = 0.0f;

		// Goes straight to the icon selection; the SelectIcon timer is not used on this path.
		OnSelectedIcon();
	}

	void OnSelectedIcon()
	{
		m_IsNeedSelectIcon = false;
		m_SelectIconTime = 0.0f;
		
		CSymbolPoseidonsTreasures icon = AllIcons[m_SelectedIconIndex];
		
		IconImage.sprite = icon.GetBonusIconOnHUD();
		IconImage.gameObject.SetActive(true);
		
		Panel.GetComponent<SpriteRenderer>().sprite = PanelSelected;

		// Tells the machine the chosen type, which the shown-icon timer then keeps on screen until
		// HidePanel.
		m_SlotMachine.SetBonusIconType(icon.GetSymbolType());
		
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

	void HideUI()
	{
		foreach(TMPro.TextMeshProUGUI text in PayDataValueTexts)
		{
			text.gameObject.SetActive(false);
		}
		FeatureWinValueText.gameObject.SetActive(false);
        PayLabel_x3.SetActive(false);
        PayLabel_x4.SetActive(false);
	}

	/// <summary>
	/// WaitForSeconds uses scaled time, and the coroutine stops if this object is deactivated, so
	/// the callback is then never run.
	/// </summary>
	private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

    public void PlaySelectIconsSound()
    {
        m_Audio.PlayOneShot(SelectIcons);
    }
}
