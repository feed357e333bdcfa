/*
 * Runs the card-risk panel: one dealer card against a row of player cards. ShowPanel deals new
 * card data, then slides the panel in, or redeals in place if the panel is already up. Update
 * eases the panel, and on arrival it either shows the start cards or deactivates the panel and
 * calls OnRiskGameHided. Card clicks come back through OnCardSelected and OnCardOpened, which
 * reveal the remaining cards and, after OpeningCardTime, report won, lost or dead heat to the slot
 * machine.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class CRiskGameFruitsAndStars : CRiskGameBase
{
	public float MovePanelSpeed = 7f;
	public float OpeningCardTime = 0.3f;
	public float OpeningCardDelayTime = 0.2f;
	public List<CCardData> CardsList;
	public Sprite BackCardSprite;
	public GameObject Panel;
	public CCard DealerCard;

    public  List<CCard> PlayerCards = new List<CCard>();

	private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);
	private Vector3 PanelShowPosition = new Vector3(0, 0, 1);
	private float MinTransformOffset = 0.0005f;
	private ETransType m_TransType;
	private CSlotMachineFruitsAndStars m_SlotMachine;

	public void Init(CSlotMachineFruitsAndStars _SlotMachine)
	{
		m_SlotMachine = _SlotMachine;
		m_TransType = ETransType.PTT_INACTIVE;
		DealerCard.Init(this, BackCardSprite, true);
		foreach (CCard card in PlayerCards)
		{
			card.Init(this, BackCardSprite, false);
		}
	}
	public void ShowPanel()
	{
		SetCardsData();
		// A panel already on screen skips the slide and the reset, and only replays the start-card
		// sequence.
		if (!Panel.activeSelf)
		{
			DealerCard.SetStartState();
			foreach (CCard card in PlayerCards)
			{
				card.SetStartState();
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
		return OpeningCardTime;
	}

	private void Update()
	{
		if (m_TransType == ETransType.PTT_INACTIVE)
		{
			return;
		}

		Vector3 finishPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;

		Panel.transform.position = Vector3.Lerp(
			Panel.transform.position,
			finishPosition,
			Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));

		if (Vector3.SqrMagnitude(Panel.transform.position - finishPosition) < MinTransformOffset)
		{
			Panel.transform.position = finishPosition;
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

	private void SetCardsData()
	{
		int cardCount = CardsList.Count;
		// The dealer index lies in [2, count-3). The four candidate indexes come from disjoint
		// ranges, two below the dealer and two above; with 13 cards and dealer 6 the ranges are
		// [0,2), [3,5), [7,9) and [10,12).
		int dealerCardIndex = Random.Range(2, cardCount - 3);
		DealerCard.SetData(CardsList[dealerCardIndex]);
		List<int> avaibleCardIndexes = new List<int>();
		avaibleCardIndexes.Add(Random.Range(0, (dealerCardIndex - 1) / 2));
		avaibleCardIndexes.Add(Random.Range(dealerCardIndex / 2, dealerCardIndex - 1));
		avaibleCardIndexes.Add(Random.Range(dealerCardIndex + 1, (cardCount - dealerCardIndex) / 2 + dealerCardIndex));
		avaibleCardIndexes.Add(Random.Range((cardCount - dealerCardIndex) / 2 + dealerCardIndex + 1, cardCount - 1));
		foreach (CCard card in PlayerCards)
		{
			// Each player card draws one candidate and removes it, so no two cards share data and
			// at most four player cards can be dealt.
			int index = Random.Range(0, avaibleCardIndexes.Count);
			card.SetData(CardsList[avaibleCardIndexes[index]]);
			avaibleCardIndexes.RemoveAt(index);
		}
	}
	private void ShowStartCards(bool _IsFirstGame)
	{
		float deltaTime = 0f;
		// The dealer card opens at once; the player cards then close one after another,
		// OpeningCardDelayTime apart.
		StartCoroutine(DelayAction(deltaTime, () => { DealerCard.OpenCard(); }));
		for (int i = 0; i < PlayerCards.Count; i++)
		{
			deltaTime += OpeningCardDelayTime;
			// Copied into a local so each delayed lambda captures its own card.
			CCard Card = PlayerCards[i];
			StartCoroutine(DelayAction(deltaTime, () => { Card.CloseCard(); }));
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
	public override void OnCardSelected()
	{
		foreach (CCard card in PlayerCards)
		{
			// Clicks are disabled on all player cards, so only one choice counts.
			card.SetClickEnabled(false);
		}
		m_SlotMachine.OnRiskGameCardSelected();
	}
	public override void OnCardOpened(ECardType _SeceldetCardType)
	{
		float deltaTime = 0f;
		for (int i = 0; i < PlayerCards.Count; i++)
		{
			CCard Card = PlayerCards[i];
			if (Card.IsOpen()) { continue; }
			// deltaTime is not advanced in this loop, so all remaining closed cards open together.
			StartCoroutine(DelayAction(deltaTime, () => { Card.OpenCard(); }));
		}
		ERiskResult Result = ERiskResult.RR_DeadHeat;
		// Compares card types by enum order: a selected card above the dealer's wins, one below
		// loses, and an equal one is a dead heat.
		if (DealerCard.GetCardType() < _SeceldetCardType)
		{
			Result = ERiskResult.RR_Won;
		}
		else if (DealerCard.GetCardType() > _SeceldetCardType)
		{
			Result = ERiskResult.RR_Lost;
		}
		deltaTime += OpeningCardTime;
		// The result is reported once the reveal has had OpeningCardTime to play.
		StartCoroutine(DelayAction(deltaTime, () => { m_SlotMachine.OnRiskGameFinished(Result); }));
	}

	private enum ETransType
	{
		PTT_INACTIVE,
		PTT_SHOW,
		PTT_HIDE
	}
}
