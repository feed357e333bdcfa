/*
 * Runs the card risk game. ShowPanel deals a dealer card from the middle of CardsList and player
 * cards from ranges around it, then slides the panel in; if the panel is already visible, it only
 * resets the cards shown. Update eases the panel and, on arrival, shows the starting cards, or
 * after a hide deactivates the panel and notifies the slot machine. Cards call back through
 * OnCardSelected and OnCardOpened, which reveals the rest, compares card types and reports won,
 * lost or dead heat. Init must run first to bind the cards and the machine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Механика игры "Риск" для игры "Fiesta El Pollo Pepper"
/// </summary>
public class CRiskGameCindereela : CRiskGameBase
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

	public List<CCardData> CardsList;
	/// <summary>
	/// SetCardsData builds exactly four candidate indices and each player card removes one, so at
	/// most four player cards can be dealt.
	/// </summary>
	public List<CCard> PlayerCards = new List<CCard>();
	public Sprite BackCardSprite;
	public GameObject Panel;
	public CCard DealerCard;
	public float MovePanelSpeed = 7f;
	public float OpeningCardTime = 0.3f;
	public float OpeningCardDelayTime = 0.2f;

	private Vector3 PanelHidePosition = new Vector3(0f, 4.5f, 1f);
	private Vector3 PanelShowPosition = new Vector3(0f, 0f, 1f);
	private float MinTransformOffset = 0.0005f;

	private ETransType m_TransType;

	private CSlotMachineCindereela m_SlotMachine;

	/// <summary>
	/// инициализация
	/// </summary>
	public void Init(CSlotMachineCindereela _SlotMachine)
	{
		m_SlotMachine = _SlotMachine;
		m_TransType = ETransType.PTT_INACTIVE;

		DealerCard.Init(this, BackCardSprite, true);
		foreach(CCard cCard in PlayerCards)
		{
			cCard.Init(this, BackCardSprite, false);
		}
	}

	/// <summary>
	/// Показываем панель выбора риск игры
	/// </summary>
	public void ShowPanel()
	{
		SetCardsData();

		if (!Panel.activeSelf)
		{
			DealerCard.SetStartState();
			foreach (CCard cCard in PlayerCards)
			{
				cCard.SetStartState();
			}

			Panel.transform.position = PanelHidePosition;
			Panel.SetActive(true);
			m_TransType = ETransType.PTT_SHOW;

			// The sound plays only when the panel is newly shown, not on a redeal.
			m_SlotMachine.m_ButtonsAudio.PlayOneShot(m_SlotMachine.InfoClose);
		}
		else
		{
			ShowStartCards(false);
		}
	}

	/// <summary>
	/// Прячем панель выбора риск игры
	/// </summary>
	public void HidePanel()
	{
		// Only sets the direction; Update performs the slide and deactivates the panel on arrival.
		m_TransType = ETransType.PTT_HIDE;
	}

	public override float GetOpeningCardTime()
	{
		return OpeningCardTime;
	}

	private void Update()
	{
		if (m_TransType == ETransType.PTT_INACTIVE)
		{
			return;
		}

		Vector3 TargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
		Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));

		if ((Panel.transform.position - TargetPosition).sqrMagnitude >= MinTransformOffset)
		{
			return;
		}

		Panel.transform.position = TargetPosition;
		if (m_TransType == ETransType.PTT_SHOW)
		{
			OnPanelShowed();
		}
		else
		{
			OnPanelHided();
		}
		m_TransType = ETransType.PTT_INACTIVE;
	}

	private void SetCardsData()
	{
		int cardCount = CardsList.Count;
		// Random.Range on ints excludes the maximum, so with 13 cards the dealer index falls in
		// 2..9.
		int BetweenCard = Random.Range(2, cardCount - 3);

		DealerCard.SetData(CardsList[BetweenCard]);

		List<int> ShSelCardIndices = new List<int>();
		// Two ranges lie below the dealer index and two above it. With 13 cards and dealer 6 they
		// are 0..1, 3..4, 7..8 and 10..11, so in that case no player card equals the dealer's
		// index.
		ShSelCardIndices.Add(Random.Range(0, (BetweenCard - 1) / 2));
		ShSelCardIndices.Add(Random.Range(BetweenCard / 2, BetweenCard - 1));
		ShSelCardIndices.Add(Random.Range(BetweenCard + 1, (cardCount - BetweenCard) / 2 + BetweenCard));
		ShSelCardIndices.Add(Random.Range((cardCount - BetweenCard) / 2 + BetweenCard + 1, cardCount - 1));

		foreach (CCard cCard in PlayerCards)
		{
			// Which range a player card draws from is random, and removing the drawn entry stops
			// two player cards from sharing a range.
			int cardIndexItem = Random.Range(0, ShSelCardIndices.Count);
			cCard.SetData(CardsList[ShSelCardIndices[cardIndexItem]]);
			ShSelCardIndices.RemoveAt(cardIndexItem);
		}
	}

	/// <summary>
	/// The dealer card opens at zero delay and player cards close one by one: with a delay of 0.2
	/// and four cards, at 0.2, 0.4, 0.6 and 0.8 seconds.
	/// </summary>
	private void ShowStartCards(bool _IsFirstGame)
	{
		float DeltaTime = 0.0f;

		StartCoroutine(DelayAction(DeltaTime, () => {
			DealerCard.OpenCard();
		}));

		for (int i = 0; i < PlayerCards.Count; i++)
		{
			DeltaTime += OpeningCardDelayTime;
			// Copied per iteration so each lambda captures its own card rather than the shared
			// loop index.
			CCard Card = PlayerCards[i];

			StartCoroutine(DelayAction(DeltaTime, () => {
				Card.CloseCard();
			}));
		}
	}

	private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

	private void OnPanelShowed()
	{
		ShowStartCards(true);
	}

	private void OnPanelHided()
	{
		Panel.SetActive(false);
		m_SlotMachine.OnRiskGameHided();
	}

	/// <summary>
	/// Clicks are turned off on every player card before the machine is told, so no second card can
	/// be picked.
	/// </summary>
	public override void OnCardSelected()
	{
		foreach (CCard cCard in PlayerCards)
		{
			cCard.SetClickEnabled(false);
		}

		m_SlotMachine.OnRiskGameCardSelected();
	}

	public override void OnCardOpened(ECardType _SeceldetCardType)
	{
		float DeltaTime = 0.0f;

		// DeltaTime is not advanced in this loop, so all closed player cards open together.
		for (int i = 0; i < PlayerCards.Count; i++)
		{
			CCard Card = PlayerCards[i];

			if (Card.IsOpen())
				continue;

			StartCoroutine(DelayAction(DeltaTime, () => {
				Card.OpenCard();
			}));
		}

		// Compares by ECardType order: a selected type above the dealer's wins, below it loses,
		// and equal is a dead heat.
		ERiskResult Result = ERiskResult.RR_DeadHeat;
		if (DealerCard.GetCardType() < _SeceldetCardType)
		{
			Result = ERiskResult.RR_Won;
		}
		else if (DealerCard.GetCardType() > _SeceldetCardType)
		{
			Result = ERiskResult.RR_Lost;
		}

		// The result is reported OpeningCardTime after the openings start, leaving time for the
		// flip.
		DeltaTime += OpeningCardTime;

		StartCoroutine(DelayAction(DeltaTime, () => {
			m_SlotMachine.OnRiskGameFinished(Result);
		}));
	}
}
