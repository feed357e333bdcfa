/*
 * Runs the card risk game on a sliding panel: a dealer card and player cards are dealt from random
 * ranges of CardsList, the dealer card opens and the player cards are shown closed. A pick
 * disables further clicks, the rest are revealed, and comparing card types gives a win, loss or
 * dead heat that is passed to the slot machine. Update moves the panel with the same eased lerp
 * and snap as the bonus panel. Init must run before ShowPanel so every card is bound to this game
 * and the back sprite.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class CRiskGameHeraldsOfLuck : CRiskGameBase
{
	public List<CCardData> CardsList;
	public Sprite BackCardSprite;
	public GameObject Panel;
	public CCard DealerCard;
	
	public float MovePanelSpeed = 7f;
	public float OpeningCardTime = 0.3f;
	public float OpeningCardDelayTime = 0.2f; 
	public List<CCard> PlayerCards = new List<CCard>();

	private Vector3 PanelHidePosition = new Vector3(0f, 4.5f, 1f);
	private Vector3 PanelShowPosition = new Vector3(0f, 0f, 1f);
	private float MinTransformOffset = 0.0005f;
	
	private enum ETransType
	{
		PTT_INACTIVE = 0,
		PTT_SHOW,
		PTT_HIDE
	}

	private ETransType m_TransType;
	private CSlotMachineHeraldsOfLuck m_SlotMachine;

	public void Init(CSlotMachineHeraldsOfLuck _SlotMachine)
	{
		m_SlotMachine = _SlotMachine;
		m_TransType = ETransType.PTT_INACTIVE;
		
		DealerCard.Init(this, BackCardSprite, true);
		foreach (var Card in PlayerCards)
		{
			Card.Init(this, BackCardSprite, false);
		}
	}

	public void ShowPanel()
	{
		SetCardsData();
	
		// A panel that is already showing is redealt and reopened in place; otherwise the cards
		// reset, the panel slides in, and OnPanelShowed opens them.
		if (!Panel.activeSelf)
		{
			DealerCard.SetStartState();
			foreach (var Card in PlayerCards)
			{
				Card.SetStartState();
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

	/// <summary>
	/// Only sets the direction; Update moves the panel up, and OnPanelHided deactivates it and
	/// notifies the slot machine.
	/// </summary>
	public void HidePanel()
	{
		m_TransType = ETransType.PTT_HIDE;
	}

	override public float GetOpeningCardTime()
	{
		return OpeningCardTime;
	}

	void Update()
	{
		if (m_TransType == ETransType.PTT_INACTIVE)
			return;

		Vector3 TargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
		Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1f));

		if (Vector3.SqrMagnitude(Panel.transform.position - TargetPosition) < MinTransformOffset)
		{
			Panel.transform.position = TargetPosition;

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
		int Length = CardsList.Count;
		// The index of dealer card exludes infinite cycle after the game finished on invisible panel.
		int DealerCardIndex = Random.Range(2, Length - 3);

		DealerCard.SetData(CardsList[DealerCardIndex]);

		// Four ranges, two below and two above the dealer card; with 13 cards and dealer index 6
		// they are 0–1, 3–4, 7–8 and 10–11, so player cards never repeat or match the dealer.
		List<int> Segments = new List<int>();
		Segments.Add(Random.Range(0, (DealerCardIndex - 1) / 2));
		Segments.Add(Random.Range(DealerCardIndex / 2, DealerCardIndex - 1));
		Segments.Add(Random.Range(DealerCardIndex + 1, (Length - DealerCardIndex) / 2 + DealerCardIndex));
		Segments.Add(Random.Range((Length - DealerCardIndex) / 2 + DealerCardIndex + 1, Length - 1));

		// Each card takes and removes one random range, so there must be no more player cards than
		// the four ranges.
		foreach (var Card in PlayerCards)
		{
			int index = Random.Range(0, Segments.Count);
			Card.SetData(CardsList[Segments[index]]);
			Segments.RemoveAt(index);
		}
	}

	/// <summary>
	/// The dealer card opens at once and player cards close one after another, at 0.2 s, 0.4 s and
	/// so on with the default delay.
	/// </summary>
	private void ShowStartCards(bool _IsFirstGame)
	{
		float DelayTime = 0.0f;
		
		// Dealer card
		StartCoroutine(DelayAction(DelayTime, () =>
		{
			DealerCard.OpenCard();
		}));
		
		for (int i = 0; i < PlayerCards.Count; ++i)
		{
			DelayTime += OpeningCardDelayTime;
			var Card = PlayerCards[i];
			StartCoroutine(DelayAction(DelayTime, () =>
			{
				Card.CloseCard();
			}));
		}
	}

	private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback.Invoke();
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
	/// Disabling every player card makes only the first pick count.
	/// </summary>
	override public void OnCardSelected()
	{
		foreach (var Card in PlayerCards)
		{
			Card.SetClickEnabled(false);
		}

		m_SlotMachine.OnRiskGameCardSelected();
	}

	/// <summary>
	/// All unopened cards are revealed together with delay 0, and the result is sent after
	/// OpeningCardTime so the flips can finish.
	/// </summary>
	override public void OnCardOpened(ECardType _SeceldetCardType)
	{
		float DelayTime = 0.0f;

		for (int i = 0; i < PlayerCards.Count; ++i)
		{
			var Card = PlayerCards[i];
			if (!Card.IsOpen())
			{
				StartCoroutine(DelayAction(DelayTime, () =>
				{
					Card.OpenCard();
				}));
			}
		}

		ERiskResult Result = ERiskResult.RR_DeadHeat;
		// Types compare by enum order: a selected card above the dealer's wins, one below loses,
		// and an equal one is a dead heat.
		if (DealerCard.GetCardType() < _SeceldetCardType)
		{
			Result = ERiskResult.RR_Won;
		}
		else if (DealerCard.GetCardType() > _SeceldetCardType)
		{
			Result = ERiskResult.RR_Lost;
		}

		DelayTime += OpeningCardTime;
		StartCoroutine(DelayAction(DelayTime, () =>
		{
			m_SlotMachine.OnRiskGameFinished(Result);
		}));
	}
}
