/*
 * Runs the free-spins bonus screen. ShowPanel turns on the bonus groups, picks captions and the
 * panel sprite for a start, a retrigger or a finish, and slides the panel in. Update eases the
 * panel toward its target and, on arrival, calls OnPanelShowed or OnPanelHided. On a start the
 * panel hides after ShowPanelTime. On a finish the feature win counts up, the panel hides after
 * ShowWinTextTimeout, the base UI fades back after HideBonusPanelDelay, and two seconds later reel
 * control returns to the slot machine. m_IsActive and m_IsFinish, set by each ShowPanel call,
 * steer every later branch, and Init must run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Механика бонусной игры "Free Spins Cindereela"
/// </summary>
public class CBonusGameCindereela : MonoBehaviour
{
	/// <summary>
	/// Типы перемещения панельки
	/// </summary>
	private enum ETransType
	{
		PTT_INACTIVE,
		PTT_SHOW,
		PTT_HIDE,
	}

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
	public TextMeshProUGUI SpinCountText;
	public TextMeshProUGUI WinText;
	public TextMeshProUGUI FeatureWinValueText;
	/// <summary>
	/// Lerp factor per second: at 7 and a 60 fps frame, each frame closes about 0.117 of the
	/// remaining distance, and the factor is clamped to 1 so a long frame snaps straight to the
	/// target.
	/// </summary>
	public float MovePanelSpeed = 7f;
	public int SpinCount = 15;
	/// <summary>
	/// Seconds the feature win stays up before Update hides the panel; it also sets the count-up
	/// step, ShowWinTextTimeout / 200 seconds.
	/// </summary>
	public float ShowWinTextTimeout = 7f;
	public float HideBonusPanelDelay = 4f;
	public AudioClip MovePanel;
	public AudioClip Finish;

	/// <summary>
	/// The panel slides between y = 4.5, above the view, and y = 0.
	/// </summary>
	private Vector3 PanelHidePosition = new Vector3(0f, 4.5f, 1f);
	private Vector3 PanelShowPosition = new Vector3(0f, 0f, 1f);
	/// <summary>
	/// Compared with the squared distance, so the panel counts as arrived once it is closer than
	/// about 0.022 units.
	/// </summary>
	private float MinTransformOffset = 0.0005f;
	/// <summary>
	/// Seconds the panel stays visible before it hides itself on a start or a retrigger.
	/// </summary>
	private float ShowPanelTime = 3f;

	private ETransType m_TransType;

	private CSlotMachineCindereela m_SlotMachine;

	/// <summary>
	/// Feature win timer, advanced by Update only while m_IsNeedShowWinText is set.
	/// </summary>
	private bool m_IsNeedShowWinText = false;
	private float m_ShowWinTextTime = 0;
	private bool m_IsActive = false;
	private bool m_IsFinish = false;

	private AudioSource m_Audio;

	/// <summary>
	/// Captured when the count-up starts; SetFeatureWinText stops at this value.
	/// </summary>
	private int m_TotalWinSum;
	private int m_SelectedIconIndex = -1;

	/// <summary>
	/// инициализация
	/// </summary>
	public void Init(CSlotMachineCindereela _SlotMachine)
	{
		m_SlotMachine = _SlotMachine;
		m_TransType = ETransType.PTT_INACTIVE;

		m_Audio = GetComponent<AudioSource>();
	}

	/// <summary>
	/// Показываем бонусную панель
	/// </summary>
	public void ShowPanel(bool _IsActive, bool _IsFinish)
	{
		m_IsActive = _IsActive;
		m_IsFinish = _IsFinish;

		BonusBackgroundGroup.SetActive(true);
		BonusUIGroup.SetActive(true);

		// Keeps the feature win value hidden until ShowFeatureWinText turns it on.
		HideUI();

		// Start (neither flag) shows FreeGamesText, retrigger (active, not finish) shows
		// MoreFreeGamesText, finish shows FeatureWinText; the multiplier caption is shown unless
		// finishing.
		FreeGamesText.SetActive(!m_IsFinish && !m_IsActive);
		MoreFreeGamesText.SetActive(!m_IsFinish && m_IsActive);
		FreeGamesMultipleText.SetActive(!m_IsFinish);
		FeatureWinText.SetActive(m_IsFinish);
		SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
		SetWinText(m_SlotMachine.GetWinSum());

		ShowPanel();

		// With both flags set, the bonus background music is stopped while the panel comes in.
		if (m_IsActive && m_IsFinish)
        {
			BonusBackgroundGroup.GetComponent<AudioSource>().Stop();
		}
	}

	/// <summary>
	/// Restores the bonus screen directly, without the panel: base UI made invisible, bonus groups
	/// shown with the current counts, bonus music started; no reel change is made.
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

	private void Update()
	{
		// Once the timer passes ShowWinTextTimeout, OnShowedFeatureWinText clears the flag and
		// starts hiding the panel.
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

		Vector3 TargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
		Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));

		// Stay in the move until inside the arrival threshold.
		if ((Panel.transform.position - TargetPosition).sqrMagnitude >= MinTransformOffset)
		{
			return;
		}

		// Snap exactly onto the target so the next slide starts from a known position.
		Panel.transform.position = TargetPosition;
		if (m_TransType == ETransType.PTT_SHOW)
		{
			OnPanelShowed();
		}
		else if(m_TransType == ETransType.PTT_HIDE)
		{
			OnPanelHided();
		}
		// OnPanelShowed and OnPanelHided start any next move through delayed coroutines, so this
		// reset ends only the move just finished; a callback that set m_TransType directly would
		// be overwritten here.
		m_TransType = ETransType.PTT_INACTIVE;
	}

	private void ShowPanel()
	{
		// Every show starts from the hidden position, so the panel always drops in from above.
		Panel.transform.position = PanelHidePosition;
		Panel.SetActive(true);

		// PanelSelect is used only for a start; a retrigger or a finish uses PanelEnd.
		Sprite CurrentPanelSprite = PanelSelect;
		if (m_IsFinish || m_IsActive)
		{
			CurrentPanelSprite = PanelEnd;
		}

		Panel.GetComponent<SpriteRenderer>().sprite = CurrentPanelSprite;

		m_TransType = ETransType.PTT_SHOW;
		m_Audio.PlayOneShot(MovePanel);

		// Only a start fades the bonus scene in and the base UI out. Its hide timer runs from the
		// start of the slide, not from arrival, and marks the current reel before hiding;
		// retrigger and finish schedule their hides in OnPanelShowed.
		if (!m_IsActive)
		{
			BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
			BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");
			BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");

			// Прячем панель через какое-то время
			StartCoroutine(DelayAction(ShowPanelTime, () => {
				m_SlotMachine.SetCurrentReel(true);
				HidePanel();
			}));
		}
	}

	private void HidePanel()
	{
		HideUI();

		// Only sets the direction; Update performs the slide and calls OnPanelHided on arrival.
		m_TransType = ETransType.PTT_HIDE;
		m_Audio.PlayOneShot(MovePanel);
	}

	private void ShowFeatureWinText()
	{
		m_Audio.PlayOneShot(Finish);

		// Starts the Update timer that later hides the panel.
		m_IsNeedShowWinText = true;
		m_ShowWinTextTime = 0;

		FeatureWinValueText.gameObject.SetActive(true);

		m_TotalWinSum = m_SlotMachine.GetWinSum();
		SetFeatureWinText(0);
	}

	/// <summary>
	/// Shows the truncated value, then calls itself again after ShowWinTextTimeout / 200 seconds,
	/// adding 1% of the total each time. For a total of 250 it shows 0, 2, 5, 7 and so on, then
	/// exactly 250 once the sum reaches it; that is about 100 steps, roughly half the timeout.
	/// </summary>
	private void SetFeatureWinText(float _WinSum)
	{
		if (_WinSum >= m_TotalWinSum)
		{
			FeatureWinValueText.text = m_TotalWinSum.ToString();
			return;
		}
	
		string WinValue = ((int)_WinSum).ToString();
		FeatureWinValueText.text = WinValue;

		float DeltaTime = ShowWinTextTimeout / 200;
		StartCoroutine(DelayAction(DeltaTime, () => {
			SetFeatureWinText(_WinSum + (float)m_TotalWinSum / 100);
		}));
	}

	/// <summary>
	/// Finish: count-up, then after HideBonusPanelDelay base UI fades in, bonus fades out,
	/// tournament UI returns if active, and two seconds later SetCurrentReel(false). Retrigger:
	/// hide after ShowPanelTime. Start: nothing here.
	/// </summary>
	private void OnPanelShowed()
	{
		if (m_IsFinish)
		{
			ShowFeatureWinText();

			// Прячем панель через какое-то время
			StartCoroutine(DelayAction(HideBonusPanelDelay, () => {
				StartCoroutine(DelayAction(2f, () => {
					// возлагаем обязанность за возвращение текущего рила на базовую механику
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
		}
		else if(m_IsActive)
		{
			// Прячем панель через какое-то время
			StartCoroutine(DelayAction(ShowPanelTime, () => {
				HidePanel();
			}));
		}
	}

	/// <summary>
	/// On a start, bonus music begins only once the panel is gone. The machine is notified with
	/// both flags before the bonus UI is switched off on a finish.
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

	/// <summary>
	/// Clearing the flag stops Update from calling this again every frame.
	/// </summary>
	private void OnShowedFeatureWinText() 
	{
		m_IsNeedShowWinText = false;
		m_ShowWinTextTime = 0;

		HidePanel();
	}

	private void HideUI()
	{
		FeatureWinValueText.gameObject.SetActive(false);
	}

	/// <summary>
	/// Waits in scaled time with WaitForSeconds, then runs the callback; deactivating this
	/// GameObject stops any pending callbacks.
	/// </summary>
	private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}
}
