/*
 * Runs the free-games panel: it slides a panel in, plays one of three sequences, slides the panel
 * out and notifies the slot machine. With neither flag set, a book flips through every icon page
 * in shuffled order and picks the last one. With only the active flag, it re-shows the chosen
 * icon. With the finish flag, it counts up the feature win. Control moves through Update (panel
 * easing and two timeouts), DelayAction coroutines and Animator events relayed by the delegate
 * component. Init must run before ShowPanel, since it sets m_SlotMachine and m_Audio.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class CBonusGameBookOfMaya : MonoBehaviour
{
	public GameObject BaseBackgroundGroup;
	public GameObject BaseUIGroup;

	public GameObject BonusBackgroundGroup;
	public GameObject BonusUIGroup;

	public GameObject Panel;
	public GameObject BookAnim;
	public GameObject PageAnim;
	public GameObject FreeGamesText;
	public GameObject FeatureWinText;
	public GameObject MoreFreeGamesText;
	public GameObject SelectedIcon;
	public GameObject PayLabel_x3;
	public GameObject PayLabel_x4;

	public Sprite PanelSelect;
	public Sprite PanelSelected;
	public Sprite PanelEnd;

	public float MovePanelSpeed = 7f;
	public int SpinCount = 10;

	public Image IconImage;
	public TextMeshProUGUI SpinCountText;
	public TextMeshProUGUI WinText;
	public TextMeshProUGUI FeatureWinValueText;
	public List<TextMeshProUGUI> PayDataValueTexts;
	public List<CSymbolBookOfMaya> AllIcons;

	public float BookTimeout                = 5.25f;
	public float BookFadeInTime             = 1f;
	public float BookOpenTime               = 0.75f;
	public float BookAnimPageTime           = 0.5f;

	public float SelectIconTimeout          = 0.3f;
	public float ShowSelectedIconTimeout    = 2f;
	public float ShowWinTextTimeout         = 7f;
	public float HideBonusPanelDelay        = 4f;

	private enum ETransType {
		PTT_INACTIVE,
		PTT_SHOW,
		PTT_HIDE,
	};
	private ETransType m_TransType;

	private Vector3 PanelHidePosition = new Vector3(0f, 4.5f, 1f);
	private Vector3 PanelShowPosition = new Vector3(0f, 0f, 1f);
	private float MinTransformOffset  = 0.0005f;

	private CSlotMachineBookOfMaya m_SlotMachine;

	private bool m_IsNeedOpenBook;
	private float m_BookTime;

	private bool m_IsNeedSelectIcon;
	private float m_SelectIconTime;

	private int m_SelectedIconIndex = -1;
	
	private bool m_IsNeedShowSelectedIcon;
	private float m_ShowSelectedIconTime;

	private bool m_IsNeedShowWinText;
	private float m_ShowWinTextTime;
	
	private bool m_IsActive;
	private bool m_IsFinish;

	private AudioSource m_Audio;
	public AudioClip MovePanel;
	public AudioClip Book;
	public AudioClip Page;
	public AudioClip Finish;
	public AudioClip SelectedIcons;
	public AudioClip Flash;
	
	private int m_TotalWinSum;

	[HideInInspector]
	public bool IsExtraBetSpinned;

	public void Init(CSlotMachineBookOfMaya _SlotMachine)
	{
		m_SlotMachine = _SlotMachine;
		m_TransType = ETransType.PTT_INACTIVE;
		m_Audio = GetComponent<AudioSource>();
	}

	private List<int> RandomIndex = new List<int>();
	private int m_PlayingIconIndex;

	/// <summary>
	/// Resets the page sequence, then picks texts and book state for one of three modes. The finish
	/// mode overrides the others.
	/// </summary>
	public void ShowPanel(bool _IsActive, bool _IsFinish)
	{
		m_IsActive = _IsActive;
		m_IsFinish = _IsFinish;
        
        RandomIndex.Clear();
        m_PlayingIconIndex = 0;

		BonusBackgroundGroup.SetActive(true);
		BonusUIGroup.SetActive(true);
		
        HideUI();
		
		IconImage.gameObject.SetActive(m_IsActive);

		FreeGamesText.SetActive(!m_IsFinish && !m_IsActive);
		MoreFreeGamesText.SetActive(!m_IsFinish && m_IsActive);
		FeatureWinText.SetActive(m_IsFinish);

		SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
		SetWinText(m_SlotMachine.GetWinSum());

		if (!m_IsFinish && !m_IsActive) {
			BookAnim.SetActive(true);
		    PageAnim.SetActive(false);
		    SelectedIcon.SetActive(false);
		    
		    SelectedIcon.SetActive(false);

            BookAnim.GetComponent<Animator>().PlayInFixedTime( "BookAnimStart");
		}

		if (m_IsFinish) {
			BookAnim.SetActive(false);
			PageAnim.SetActive(false);
			SelectedIcon.SetActive(false);
			SelectedIcon.SetActive(false);
		}

		ShowPanel();

		// Stops the bonus background audio only when both flags are set.
		if (m_IsActive && m_IsFinish)
		{
		    BonusBackgroundGroup.GetComponent<AudioSource>().Stop();
		}
	}

	/// <summary>
	/// Restores the bonus screen without the book sequence, using the slot machine's stored icon
	/// type. The random icon is used only when no icon matches that type.
	/// </summary>
	public void LoadGame()
	{
		BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimInvisible");

		BonusBackgroundGroup.SetActive(true);
		BonusUIGroup.SetActive(true);
		
		HideUI();

		ESymbolTypeBookOfMaya iconType = m_SlotMachine.GetBonusIconType();
		CSymbolBookOfMaya symbol = AllIcons[GetRandomBonusIconIndex()];
        foreach (CSymbolBookOfMaya data in AllIcons) {
            if (data.GetSymbolType() == iconType) {
                symbol = data;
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

	// --------------------------------------------------------------------------------------------
	// API
	// --------------------------------------------------------------------------------------------

	public int GetRandomBonusIconIndex()
	{
		// The integer Random.Range excludes its upper bound, so 10 icons give an index from 0 to
		// 8.
		return Random.Range(0, AllIcons.Count - 1);
	}
	
	// --------------------------------------------------------------------------------------------
	// CORE
	// --------------------------------------------------------------------------------------------

	private void Update()
	{
        // Each timeout fires its handler once; the handler clears the flag and calls HidePanel.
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
        
		if (m_TransType == ETransType.PTT_INACTIVE) {
			return;
		}

		Vector3 TargetPosition = m_TransType == ETransType.PTT_SHOW ? 
            PanelShowPosition : PanelHidePosition;

		// Exponential ease: each frame covers MovePanelSpeed·dt of the remaining distance, capped
		// at 1. At 7 and 60 fps, that is about 12%.
		Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, 
            Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

		// A squared-distance threshold of 0.0005 is roughly 0.022 units. Returning to inactive
		// afterwards makes the show or hide callback fire only once.
		if (Vector3.SqrMagnitude(Panel.transform.position - TargetPosition) >= MinTransformOffset) {
			return;
        }

		Panel.transform.position = TargetPosition;
		
		if (m_TransType == ETransType.PTT_SHOW) {
			OnPanelShowed();
		} else if (m_TransType == ETransType.PTT_HIDE) {
			OnPanelHided();
		}

		m_TransType = ETransType.PTT_INACTIVE;
	}

	//------------------------------------------------------------------------------------------------------------------
	// private methods

	private void ShowPanel()
	{
		// Every show starts from the hidden position above the screen.
		Panel.transform.position = PanelHidePosition;
		Panel.SetActive(true);

		Sprite Image = PanelSelect;
		if (m_IsActive) {
			Image = PanelSelected;
		}
		if (m_IsFinish) {
			Image = PanelEnd;
		}
		Panel.GetComponent<SpriteRenderer>().sprite = Image;

		m_TransType = ETransType.PTT_SHOW;

		m_Audio.PlayOneShot(MovePanel);

		// The base-to-bonus cross-fade runs only when the icon has not been chosen yet.
		if (!m_IsActive) {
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
		m_BookTime = 0f;

		// Swaps each slot with a random slot from the whole list. The last entry becomes the
		// selected icon, so it is also the last page flipped; the order [2,0,1] selects icon 1.
		int iconCount = AllIcons.Count;

		RandomIndex.Clear();
		for (int index = 0; index < iconCount; ++index ) {
			RandomIndex.Add( index );
		}
		for( int index = 0; index < iconCount; ++index ) {
			int randomIndex = Random.Range( 0, iconCount );
			int buffer = RandomIndex[index];
			RandomIndex[index] = RandomIndex[randomIndex];
			RandomIndex[randomIndex] = buffer;
		}

		m_SelectedIconIndex = RandomIndex[iconCount - 1];

        m_Audio.PlayOneShot(Flash);
		// The book animation starts after 0.5 s, and its sound plays BookFadeInTime later.
		StartCoroutine(DelayAction(0.5f, () => {
            BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnim");
            StartCoroutine(DelayAction(BookFadeInTime, () => {
                m_Audio.PlayOneShot(Book);
            }));
		}));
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

	private void ShowFeatureWinText()
	{
		m_Audio.PlayOneShot(Finish);

		m_IsNeedShowWinText = true;
		m_ShowWinTextTime = 0f;
		FeatureWinValueText.gameObject.SetActive(true);

		m_TotalWinSum = m_SlotMachine.GetWinSum();
		SetFeatureWinText(0f);
	}

	private void SetFeatureWinText(float _WinSum)
	{
		// Recursive count-up that adds 1% of the total every ShowWinTextTimeout/200 s. It takes
		// 100 steps, so a timeout of 7 reaches the total in about 3.5 s, half the timeout. A total
		// of 0 shows at once.
		if (_WinSum >= m_TotalWinSum) {
			FeatureWinValueText.text = m_TotalWinSum.ToString();
			return;
		}
		string text = ((int)_WinSum).ToString();
		FeatureWinValueText.text = text;

		float deltaTime = ShowWinTextTimeout / 200f;
		StartCoroutine(DelayAction(deltaTime, () => {
			SetFeatureWinText(_WinSum + m_TotalWinSum / 100f);
		}));
	}

	//------------------------------------------------------------------------------------------------------------------
	// delegate methods

	private void OnPanelShowed()
	{
		// Finish mode: after HideBonusPanelDelay the UI fades back to base, and 2 s later the reel
		// is switched back. The panel itself hides when the win-text timeout fires.
		if (m_IsFinish) {
			ShowFeatureWinText();
			
			StartCoroutine(DelayAction(HideBonusPanelDelay, () => {
                StartCoroutine(DelayAction(2f, () => {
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
		} else if (m_IsActive) {
			ShowSelectedIcon();
		} else {
			OpenBook();
		}
	}

	private void OnPanelHided()
	{
		// Background audio starts after the book intro only, and BonusUIGroup is disabled only
		// after the finish sequence.
		if (!m_IsActive && !m_IsFinish) {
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
	/// Reached through the delegate's animation event; it starts the page loop at index 0.
	/// </summary>
	public void AnimationOpenBookCompleted()
	{
		m_PlayingIconIndex = 0;
		PageAnim.SetActive( true );
		AnimationOpenPageCompleted();
	}

	public void AnimationOpenPageCompleted()
	{
		// Each page-complete event shows the icon of the page just played and starts the next one.
		// Icon 0 plays "OpenPageIcon1". After the final page, control passes to OnSelectedIcon.
		if ( m_PlayingIconIndex != 0 ) {
			int iconIndex = RandomIndex[m_PlayingIconIndex - 1];
			CSymbolBookOfMaya symbol = AllIcons[iconIndex];
			SelectedIcon.GetComponent<SpriteRenderer>().sprite = symbol.GetBonusIconOnReeel();
			SelectedIcon.SetActive(true);
		}

		if( m_PlayingIconIndex < RandomIndex.Count ) {
			int iconIndex = RandomIndex[m_PlayingIconIndex];

			m_Audio.PlayOneShot(Page);

			string animName = "OpenPageIcon" + (iconIndex+1);
			PageAnim.GetComponent<Animator>().PlayInFixedTime(animName);
			m_PlayingIconIndex++;
		} else {
			OnSelectedIcon();
		}
	}

	private void OnSelectedIcon()
	{
		m_IsNeedSelectIcon = false;
		m_SelectIconTime = 0f;

		CSymbolBookOfMaya symbol = AllIcons[m_SelectedIconIndex];
		IconImage.sprite = symbol.GetBonusIconOnHUD();
		IconImage.gameObject.SetActive(true);

		int reelsCount = m_SlotMachine.GetReelsCount();
		int showPayDataCount = 0;
		for (int index = 0; 
		     index < PayDataValueTexts.Count;
		     ++index) 
		{
			// Text slot i shows the cost for reelsCount − i symbols multiplied by the bet. With 5
			// reels, slot 0 is five of a kind and slot 1 is four. Counts without a pay entry stay
			// hidden.
			int cost = symbol.GetCost(reelsCount - index);
			if (cost < 0) {
				continue;
			}

			PayDataValueTexts[index].text = (cost * m_SlotMachine.GetBet()).ToString();
			PayDataValueTexts[index].gameObject.SetActive(true);
			++showPayDataCount;
		}
		
		// The x3 or x4 label shows only when exactly three or four pay texts are visible.
		PayLabel_x3.SetActive(showPayDataCount == 3);
		PayLabel_x4.SetActive(showPayDataCount == 4);
		if(showPayDataCount==3){
			BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIShowPayLabelX3");
		}
		if(showPayDataCount==4){
			BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIShowPayLabelX4");
		}
		
		Panel.GetComponent<SpriteRenderer>().sprite = PanelSelected;

		m_SlotMachine.SetBonusIconType(symbol.GetSymbolType());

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
		m_ShowWinTextTime = 0f;

		HidePanel();
	}

	private void HideUI()
	{
		foreach (TextMeshProUGUI Text in PayDataValueTexts) {
			Text.gameObject.SetActive(false);
		}
		FeatureWinValueText.gameObject.SetActive(false);
		PayLabel_x3.SetActive(false);
		PayLabel_x4.SetActive(false);
	}

	private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		// Invokes _Callback after a scaled-time wait; the coroutine ends if this component is
		// disabled.
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}
}
