/*
 * Runs a card risk round. CardsList supplies one dealer card and the player cards, and the panel
 * slides in from above. The dealer card then opens while the player cards close one by one. When a
 * card reports that it was selected and then opened, the other cards are revealed and the result
 * of comparing it with the dealer card goes back to the slot machine. Update drives the panel
 * slide, and Init must run before ShowPanel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CRiskGameEgyptianTreasures : CRiskGameBase
{

	public float MovePanelSpeed = 7.0f;

	public float OpeningCardTime = 0.3f;
	public float OpeningCardDelayTime = 0.2f;

	public List<CCardData> CardsList;

	public Sprite BackCardSprite;

	public GameObject Panel;

	public CCard DealerCard;

	public List<CCard> PlayerCards = new List<CCard>();

	/// <summary>
	/// The hidden position sits 4.5 units above the shown one, so showing slides the panel down and
	/// hiding slides it back up.
	/// </summary>
	private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
	private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);

	/// <summary>
	/// This compares against the squared distance: 0.0005 squared is about 0.022 units, and below
	/// that Update snaps the panel into place.
	/// </summary>
	private float MinTransformOffset = 0.0005f;

	private ETransType m_TransType;

	private CSlotMachineEgyptianTreasures m_SlotMachine;

	private enum ETransType
	{
		PTT_INACTIVE,
		PTT_SHOW,
		PTT_HIDE
	}

	public void Init(CSlotMachineEgyptianTreasures _SlotMachine)
	{
		m_SlotMachine = _SlotMachine;
		m_TransType = ETransType.PTT_INACTIVE;

		DealerCard.Init(this, BackCardSprite, true);
		foreach (var PlayerCard in PlayerCards)
		{
			PlayerCard.Init(this, BackCardSprite, false);
		}
	}

	public void ShowPanel()
	{
		// New card data is drawn on every call, both for a first round and for a repeat round on a
		// panel that is already visible.
		SetCardsData();

		// A hidden panel is reset and slides in, with the start cards shown once the slide ends. A
		// visible panel starts the next round at once.
		if (!Panel.activeSelf)
		{
			DealerCard.SetStartState();
			foreach (var PlayerCard in PlayerCards)
			{
				PlayerCard.SetStartState();
			}

			Panel.transform.position = PanelHidePosition;
			Panel.SetActive(true);

			m_TransType = ETransType.PTT_SHOW;
			m_SlotMachine.m_ButtonsAudio.PlayOneShot(m_SlotMachine.InfoClose);
		}
		else
		{
			ShowStartCards(false);
		}
	}

	public void HidePanel()
	{
		m_TransType = ETransType.PTT_HIDE;
	}

	public override float GetOpeningCardTime()
	{
		return (OpeningCardTime);
	}

	private void Update()
	{
		if (m_TransType == ETransType.PTT_INACTIVE)
		{
			return;
		}

		var PanelFinishPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition; 
		// Each frame covers MovePanelSpeed*deltaTime of the remaining gap, e.g. 7 * 0.016 ≈ 0.11.
		// The factor is capped at 1 so a long frame never overshoots.
		Panel.transform.position = Vector3.Lerp(Panel.transform.position, PanelFinishPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));
		if (Vector3.SqrMagnitude(Panel.transform.position - PanelFinishPosition) < MinTransformOffset)
		{
			Panel.transform.position = PanelFinishPosition;

			if (m_TransType == ETransType.PTT_SHOW)
			{
				OnPanelShowed();
			}
			else if (m_TransType == ETransType.PTT_HIDE)
			{
				OnPanelHided();
			}

			// Once inactive, Update returns early until ShowPanel or HidePanel starts another
			// slide.
			m_TransType = ETransType.PTT_INACTIVE;
		}
	}

	private void SetCardsData()
	{		
		int CardsCount = CardsList.Count;

		// Random.Range with ints excludes its upper bound, so the dealer index lies in
		// 2..CardsCount-4. That leaves room for two player cards on each side.
		int DealerCardIndex = Random.Range(2, CardsCount - 3);
		DealerCard.SetData(CardsList[DealerCardIndex]);

		List<int> PlayerCardsIndexesList = new List<int>();
		// With 13 cards and dealer index 6, the four ranges give 0-1, 3-4, 7-8 and 10-11: two
		// indexes below the dealer's and two above.
		PlayerCardsIndexesList.Add(Random.Range(0, (DealerCardIndex - 1) / 2));
		PlayerCardsIndexesList.Add(Random.Range(DealerCardIndex / 2, DealerCardIndex - 1));
		PlayerCardsIndexesList.Add(Random.Range(DealerCardIndex + 1, (CardsCount - DealerCardIndex) / 2 + DealerCardIndex));
		PlayerCardsIndexesList.Add(Random.Range((CardsCount - DealerCardIndex) / 2 + DealerCardIndex + 1, CardsCount - 1));

		// Each player card takes a random remaining index, which is then removed, so no two player
		// cards share an index.
		foreach (var PlayerCard in PlayerCards)
		{
			int TempCardIndex = Random.Range(0, PlayerCardsIndexesList.Count);
			PlayerCard.SetData(CardsList[PlayerCardsIndexesList[TempCardIndex]]);
			PlayerCardsIndexesList.RemoveAt(TempCardIndex);
		}
	}

	private void ShowStartCards(bool _IsFirstGame)
	{
		float WaitTime = 0.0f;
		// The dealer card opens at once, while player cards close at OpeningCardDelayTime steps,
		// e.g. 0.2, 0.4, 0.6 and 0.8 s for four cards.
		StartCoroutine(DelayAction(WaitTime, () =>
				{ DealerCard.OpenCard(); })
			);

		for (int i = 0; i < PlayerCards.Count; i++)
		{			
			WaitTime += OpeningCardDelayTime;
			// The card is copied into a per-iteration local so each lambda captures its own card
			// rather than the shared loop index.
			var Card = PlayerCards[i];

			StartCoroutine(DelayAction(WaitTime, () =>
					{ Card.CloseCard(); })
				);			
		}
	}

	IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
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

	public override void OnCardSelected()
	{
		// Clicks are disabled on every player card so no second card can be picked this round.
		foreach (var Card in PlayerCards)
		{
			Card.SetClickEnabled(false);
		}

		m_SlotMachine.OnRiskGameCardSelected();
	}

	public override void OnCardOpened(ECardType _SeceldetCardType)
	{
		float WaitTime = 0.0f;
		for (int i = 0; i < PlayerCards.Count; i++)
		{
			var Card = PlayerCards[i];
			if (Card.IsOpen())
			{
				continue;
			}

			// WaitTime stays zero in this loop, so all unopened cards start opening together.
			StartCoroutine(DelayAction(WaitTime, () =>
					{ Card.OpenCard(); })
				);			
		}

		// Card types are compared by enum order: a selected card above the dealer's wins, one
		// below loses, and an equal card is a dead heat.
		ERiskResult Result = ERiskResult.RR_DeadHeat;
		if (DealerCard.GetCardType() < _SeceldetCardType)
		{
			Result = ERiskResult.RR_Won;
		}
		else if (DealerCard.GetCardType() > _SeceldetCardType)
		{
			Result = ERiskResult.RR_Lost;
		}

		// The result is reported after one card opening time, 0.3 s by default, once the reveal
		// has played.
		WaitTime += OpeningCardTime;
		StartCoroutine(DelayAction(WaitTime, () =>
				{ m_SlotMachine.OnRiskGameFinished(Result); })
			);
	}
}
