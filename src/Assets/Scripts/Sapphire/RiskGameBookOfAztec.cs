/*
 * Runs the card risk round shown on a sliding panel. Init wires the cards to this game and the
 * slot machine; ShowPanel deals new card data and either slides the panel down or, if it is
 * already visible, just resets the cards. Update moves the panel each frame and, on arrival,
 * triggers the dealing animation or deactivates the panel. Card callbacks then disable clicks,
 * reveal the rest and report won, lost or a draw to the slot machine after a delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CRiskGameBookOfAztec : CRiskGameBase
{
	public List<CCardData> CardsList;
	public Sprite BackCardSprite;
	public GameObject Panel;
	public CCard DealerCard;
	public float MovePanelSpeed = 7.0f;
	public float OpeningCardTime = 0.3f;
	public float OpeningCardDelayTime = 0.2f;
	public List<CCard> PlayerCards = new List<CCard>();

	/// <summary>
	/// PTT_INACTIVE stops Update from moving the panel; the other two pick the slide target.
	/// </summary>
	private enum ETransType { PTT_INACTIVE, PTT_SHOW, PTT_HIDE };
	private ETransType m_TransType;
	private CSlotMachineBookOfAztec m_SlotMachine;
	private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1.0f);
	private Vector3 PanelShowPosition = new Vector3(0, 0, 1.0f);
	/// <summary>
	/// Compared with a squared distance, so the snap happens within about 0.022 units.
	/// </summary>
	private float MinTransformOffset = 0.0005f;

	public void Init(CSlotMachineBookOfAztec _SlotMachine)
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
		// A visible panel skips the slide, so no OnPanelShowed callback fires and the start cards
		// are run directly.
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
	public void HidePanel()
	{
		m_TransType = ETransType.PTT_HIDE;
	}
	public override float GetOpeningCardTime ()
	{
		return OpeningCardTime;
	}
	void Update () 
	{
		if (m_TransType == ETransType.PTT_INACTIVE)
			return;
		Vector3 Destination = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
		// The blend factor is capped at 1 so a long frame cannot overshoot past the destination.
		Panel.transform.position = Vector3.Lerp(Panel.transform.position, Destination, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));
		if (Vector3.SqrMagnitude(Panel.transform.position - Destination) >= MinTransformOffset)
			return;
		// Snapping avoids an endless approach, since Lerp never quite reaches the target.
		Panel.transform.position = Destination;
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
	private void SetCardsData()
	{
		int CardsCount = CardsList.Count;
		// Random.Range with ints excludes the upper bound. For 13 cards this gives a dealer index
		// of 2 to 9.
		int DealerIndex = Random.Range(2, CardsCount - 3);
		DealerCard.SetData(CardsList[DealerIndex]);
		List<int> m_Indexes = new List<int>();
		// Two candidates come from below the dealer and two from above. For 13 cards and dealer 6
		// they are drawn from 0–1, 3–4, 7–8 and 10–11.
		m_Indexes.Add(Random.Range(0, (DealerIndex - 1) / 2));
		m_Indexes.Add(Random.Range(DealerIndex / 2, DealerIndex - 1));
		m_Indexes.Add(Random.Range(DealerIndex + 1, (CardsCount - DealerIndex) / 2 + DealerIndex));
		m_Indexes.Add(Random.Range((CardsCount - DealerIndex) / 2 + DealerIndex + 1, CardsCount - 1));
		foreach (var Card in PlayerCards)
		{
			// Picks without replacement, so each player card gets a different candidate.
			int Index = Random.Range(0, m_Indexes.Count);
			Card.SetData(CardsList[m_Indexes[Index]]);
			m_Indexes.RemoveAt(Index);
		}
	}
	private void ShowStartCards(bool _IsFirstGame)
	{
		float DelayTime = 0.0f;
		StartCoroutine(DelayAction(DelayTime, (System.Action)(() =>
		{
			DealerCard.OpenCard();
		})));
		// Each player card closes one OpeningCardDelayTime later than the previous one, after the
		// dealer opens at time 0.
		for (int Index = 0; Index < PlayerCards.Count; Index++)
		{
			DelayTime += OpeningCardDelayTime;
			// This per-iteration copy gives each delayed lambda its own card rather than the loop
			// variable.
			CCard Card = PlayerCards[Index];
			StartCoroutine(DelayAction(DelayTime, (System.Action)(() =>
			{
				Card.CloseCard();
			})));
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
		foreach (var Card in PlayerCards)
		{
			Card.SetClickEnabled(false);
		}
		m_SlotMachine.OnRiskGameCardSelected();
	}
	public override void OnCardOpened(ECardType _SeceldetCardType)
	{
		float DelayTime = 0.0f;
		for (int Index = 0; Index < PlayerCards.Count; Index++)
		{
			CCard Card = PlayerCards[Index];
			if (Card.IsOpen())
				continue;
			StartCoroutine(DelayAction(DelayTime, (System.Action)(() =>
			{
				Card.OpenCard();
			})));
		}
		ERiskResult Result = ERiskResult.RR_DeadHeat;
		// A dealer card type lower than the chosen one is a win, and equal types are a draw.
		if (DealerCard.GetCardType() < _SeceldetCardType)
		{
			Result = ERiskResult.RR_Won;
		}
		else if (DealerCard.GetCardType() > _SeceldetCardType)
		{
			Result = ERiskResult.RR_Lost;
		}
		// The result is delayed by one card-opening time so the reveals can play first.
		DelayTime += OpeningCardTime;
		StartCoroutine(DelayAction(DelayTime, (System.Action)(() =>
		{
			m_SlotMachine.OnRiskGameFinished(Result);
		})));
	}
}
