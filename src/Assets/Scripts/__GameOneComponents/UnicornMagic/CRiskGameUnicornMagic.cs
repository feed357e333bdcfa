/*
 * Runs the card gamble: it draws a dealer card and player cards from CardsList, slides the panel
 * in, and opens the dealer card while closing the player cards in sequence. Once a card is picked,
 * it compares types and reports the result after a delay. Repeat gambles reuse the visible panel
 * and only redeal. Init must run first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System;


public class CRiskGameUnicornMagic : CRiskGameBase
{
	private enum ETransType 
	{
		PTT_INACTIVE,
		PTT_SHOW,
		PTT_HIDE
	}

	public List<CCardData> CardsList;
	public Sprite BackCardSprite;
	public GameObject Panel;
	public float MovePanelSpeed = 7.0f;
	public float OpeningCardTime = 0.3f;
	public float OpeningCardDelayTime = 0.2f;
	public CCard DealerCard;
	public List<CCard> PlayerCards = new List<CCard>();
	
	private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
	private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
	private float MinTransformOffset = 0.0005f;
	private ETransType m_TransType;
	private CSlotMachineUnicornMagic m_SlotMachine;

	public void Init(CSlotMachineUnicornMagic _SlotMachine)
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
		// A visible panel means a repeat gamble, so the slide is skipped and cards are redealt
		// directly.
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

	void Update() 
	{
		if (m_TransType == ETransType.PTT_INACTIVE)
		{
			return;
		}
		
		Vector3 targetPosition = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;
		Panel.transform.position = Vector3.Lerp(Panel.transform.position, targetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));
		if (Vector3.SqrMagnitude(Panel.transform.position - targetPosition) < MinTransformOffset)
		{
			Panel.transform.position = targetPosition;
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
		int cardsCount = CardsList.Count;
		// Int Random.Range excludes its upper bound. Example: 13 cards give dealer index 2 through
		// 9.
		int dealerIndex = UnityEngine.Random.Range(2, cardsCount - 3);
		DealerCard.SetData(CardsList[dealerIndex]);

		List<int> playerIndicies = new List<int>();
		// Four bands, two below and two above the dealer. Example: 13 cards, dealer 6 gives 0–1,
		// 3–4, 7–8 and 10–11.
		playerIndicies.Add(UnityEngine.Random.Range(0, (dealerIndex - 1) / 2));
		playerIndicies.Add(UnityEngine.Random.Range(dealerIndex / 2, dealerIndex - 1));
		playerIndicies.Add(UnityEngine.Random.Range(dealerIndex + 1, (cardsCount - dealerIndex) / 2 + dealerIndex));
		playerIndicies.Add(UnityEngine.Random.Range((cardsCount - dealerIndex) / 2 + dealerIndex + 1, cardsCount - 1));

		foreach (CCard card in PlayerCards)
		{
			// Each player card takes a random remaining band, removed after use, so no two share
			// one; this assumes at most four player cards.
			int listIndex = UnityEngine.Random.Range(0, playerIndicies.Count);
			card.SetData(CardsList[playerIndicies[listIndex]]);
			playerIndicies.RemoveAt(listIndex);
		}
	}

	private void ShowStartCards(bool _IsFirstGame)
	{
		// The dealer card opens at once, and player cards close one after another,
		// OpeningCardDelayTime apart.
		float delay = 0.0f;
		StartCoroutine(DelayAction(delay, () => 
        {
            DealerCard.OpenCard();
        }));
		for (int i = 0; i < PlayerCards.Count; i++)
		{
			delay += OpeningCardDelayTime;
			// Copying into a per-iteration local makes each delayed callback close the card it was
			// scheduled for.
			CCard Card = PlayerCards[i];
			StartCoroutine(DelayAction(delay, () => 
            {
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

	public override void OnCardSelected()
	{
		foreach (CCard card in PlayerCards)
		{
			card.SetClickEnabled(false);
		}
		m_SlotMachine.OnRiskGameCardSelected();
	}

	override public void OnCardOpened(ECardType _SeceldetCardType)
	{
		// Delay stays 0 in this loop, so every unopened card opens at once.
		float delay = 0.0f;
		for (int i = 0; i < PlayerCards.Count; i++)
		{
			CCard Card = PlayerCards[i];
			if (Card.IsOpen())
			{
				continue;
			}
			StartCoroutine(DelayAction(delay, () => 
            {
                Card.OpenCard();
            }));
		}
		ERiskResult Result = ERiskResult.RR_DeadHeat;


        // A higher selected card type wins, a lower one loses, and an equal one is a dead heat.
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

		// The result is reported after one card-opening time, letting the reveal finish first.
		delay += OpeningCardTime;
		StartCoroutine(DelayAction(delay, () => 
        {
		    m_SlotMachine.OnRiskGameFinished(Result);
        }));
	}
}
