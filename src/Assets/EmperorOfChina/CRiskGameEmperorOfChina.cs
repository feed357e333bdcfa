/*
 * Runs the card risk round. ShowPanel deals a dealer card and player cards, then slides the panel
 * in, or on a repeat round simply re-runs the opening sequence. Player choices return through the
 * CRiskGameBase overrides: OnCardSelected disables clicks, and OnCardOpened reveals the remaining
 * cards and reports won, lost or dead heat to the slot machine after OpeningCardTime. HidePanel
 * slides the panel up, and Update's arrival handling deactivates it and notifies the slot machine.
 * Init must run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameEmperorOfChina : CRiskGameBase {

	enum ETransType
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

	ETransType m_TransType;
	CSlotMachineEmperorOfChina m_SlotMachine;

	/// <summary>
	/// Same slide and snap scheme as the bonus panel: ease toward the target each frame, snap once
	/// close.
	/// </summary>
	Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);
	Vector3 PanelShowPosition = new Vector3(0, 0, 1);
	float MinTransformOffset = 0.0005f;

	public void Init(CSlotMachineEmperorOfChina _SlotMachine)
	{
		m_SlotMachine = _SlotMachine;
		m_TransType = ETransType.PTT_INACTIVE;

		DealerCard.Init(this, BackCardSprite, true);

		foreach (CCard Card in PlayerCards)
		{
			Card.Init(this, BackCardSprite, false);
		}
	}

	/// <summary>
	/// If the panel is already visible, it only redeals and reopens, with no reset, slide or sound.
	/// </summary>
	public void ShowPanel()
	{
		SetCardsData();

		if (!Panel.activeSelf) {
			DealerCard.SetStartState();
			
			foreach (CCard Card in PlayerCards)
			{
				Card.SetStartState();
			}

			Panel.transform.position = PanelHidePosition;
			Panel.SetActive(true);

			m_TransType = ETransType.PTT_SHOW;

			m_SlotMachine.m_ButtonsAudio.PlayOneShot(m_SlotMachine.InfoClose);
		}
		else {
			ShowStartCards(false);
		}
	}

	public void HidePanel()
	{
		m_TransType = ETransType.PTT_HIDE;
	}

	public override float GetOpeningCardTime() {
		return OpeningCardTime;
	}

	void Update()
	{
		if (m_TransType == ETransType.PTT_INACTIVE)
			return;

		Vector3 TargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
		Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

		if (Vector3.SqrMagnitude(Panel.transform.position - TargetPosition) < MinTransformOffset)
		{
			Panel.transform.position = TargetPosition;

			if (m_TransType == ETransType.PTT_SHOW)
				OnPanelShowed();
			else if (m_TransType == ETransType.PTT_HIDE)
				OnPanelHided();

			m_TransType = ETransType.PTT_INACTIVE;
		}
	}

	/// <summary>
	/// The dealer index comes from [2, Count-3), with the upper bound excluded. Four candidates
	/// follow, two below the dealer and two above, one per band. Example: Count 13 and dealer 6
	/// give [0,2), [3,5), [7,9) and [10,12). Each player card takes a random remaining candidate,
	/// which is then removed, so no two player cards share an index.
	/// </summary>
	void SetCardsData()
	{
		int CardsCount = CardsList.Count;
		int DealCardIndex = Random.Range(2, CardsCount - 3);

		DealerCard.SetData(CardsList[DealCardIndex]);

		List<int> CardIndexes = new List<int>();
		CardIndexes.Add(Random.Range(0, (DealCardIndex - 1) / 2));
		CardIndexes.Add(Random.Range(DealCardIndex / 2, DealCardIndex - 1));
		CardIndexes.Add(Random.Range(DealCardIndex + 1, (CardsCount - DealCardIndex) / 2 + DealCardIndex));
		CardIndexes.Add(Random.Range((CardsCount - DealCardIndex) / 2 + DealCardIndex + 1, CardsCount - 1));

		foreach (CCard Card in PlayerCards)
		{
			int Index = Random.Range(0, CardIndexes.Count);
			Card.SetData(CardsList[CardIndexes[Index]]);
			CardIndexes.RemoveAt(Index);
		}
	}

	/// <summary>
	/// The dealer card opens at once, and each player card closes OpeningCardDelayTime after the
	/// previous one: 0.2, 0.4, 0.6 and 0.8 s with four cards.
	/// </summary>
	void ShowStartCards(bool _IsFirstGame)
	{
		float DelayTime = 0.0f;

		StartCoroutine(DelayAction(DelayTime, () =>
		{
			DealerCard.OpenCard();
		}));

		for (int i = 0; i < PlayerCards.Count; ++i)
		{
			DelayTime += OpeningCardDelayTime;
			// Declared inside the loop so each closure captures its own card rather than the last
			// one.
			CCard Card = PlayerCards[i];

			StartCoroutine(DelayAction(DelayTime, () =>
			{
				Card.CloseCard();
			}));

		}
	}

	IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

	void OnPanelShowed()
	{
		ShowStartCards(true);
	}

	void OnPanelHided()
	{
		Panel.SetActive(false);

		m_SlotMachine.OnRiskGameHided();
	}

	/// <summary>
	/// Blocks further clicks before the slot machine handles the choice.
	/// </summary>
	public override void OnCardSelected()
	{
		foreach (CCard Card in PlayerCards)
		{
			Card.SetClickEnabled(false);
		}

		m_SlotMachine.OnRiskGameCardSelected();
	}

	/// <summary>
	/// Opens every card still closed. Card types are then compared: a dealer type below the chosen
	/// card wins, above it loses, and equal is a dead heat.
	/// </summary>
	public override void OnCardOpened(ECardType _SeceldetCardType)
	{
		float DelayTime = 0.0f;

		for (int i = 0; i < PlayerCards.Count; ++i)
		{
			CCard Card = PlayerCards[i];
			if (Card.IsOpen())
				continue;
			
			StartCoroutine(DelayAction(DelayTime, () =>
			{
				Card.OpenCard();
			}));
		}

		ERiskResult Result = ERiskResult.RR_DeadHeat;
		if (DealerCard.GetCardType() < _SeceldetCardType)
			Result = ERiskResult.RR_Won;
		else if (DealerCard.GetCardType() > _SeceldetCardType)
			Result = ERiskResult.RR_Lost;
		
		// The result is reported OpeningCardTime seconds later, 0.3 s by default.
		DelayTime += OpeningCardTime;
		StartCoroutine(DelayAction(DelayTime, () =>
		{
			m_SlotMachine.OnRiskGameFinished(Result);
		}));
	}
}
