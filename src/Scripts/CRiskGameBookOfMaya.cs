/*
 * Runs the card risk round: it picks one dealer card and the player cards from CardsList, slides
 * the panel in or out frame by frame, and reveals cards on staggered coroutine timers. Init must
 * come first, since every path reports to m_SlotMachine. ShowPanel leads to Update sliding the
 * panel down, then OnPanelShowed and ShowStartCards. A click on a card leads to OnCardSelected,
 * then OnCardOpened, which reports the result after a delay. HidePanel slides the panel up, then
 * OnPanelHided deactivates it and notifies the machine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameBookOfMaya : CRiskGameBase
{
	public List<CCardData> CardsList;
	public Sprite BackCardSprite;
	public GameObject Panel;
	public CCard DealerCard;
	public List<CCard> PlayerCards = new List<CCard>();

	enum ETransType
	{
		PTT_INACTIVE,
		PTT_SHOW,
		PTT_HIDE
	}
	ETransType m_TransType;
	Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1.0f);
	Vector3 PanelShowPosition = new Vector3(0, 0, 1.0f);
	public float MovePanelSpeed = 7.0f;
	float MinTransformOffset = 0.0005f;

	CSlotMachineBookOfMaya m_SlotMachine;

	public float OpeningCardTime = 0.3f;
	public float OpeningCardDelayTime = 0.2f;

	public void Init(CSlotMachineBookOfMaya _SlotMachine)
	{
		m_SlotMachine = _SlotMachine;
		m_TransType = ETransType.PTT_INACTIVE;

		// The true flag marks the dealer card; player cards get false.
		DealerCard.Init(this, BackCardSprite, true);
		foreach (CCard Card in PlayerCards)
			Card.Init(this, BackCardSprite, false);
	}

	public void ShowPanel()
	{
		// определяем карты для раздачи
		SetCardsData();

		// If the panel is already on screen, the new deal is revealed straight away with no slide
		// and no card reset.
		if (!Panel.activeSelf)
		{
			// сбрасываем состояния карт
			DealerCard.SetStartState();
			foreach (CCard Card in PlayerCards)
				Card.SetStartState();

			// устанавливаем начальное местоположение панели по оси Y
			Panel.transform.position = PanelHidePosition;

			// выводим панель на экран
			Panel.SetActive(true);

			// запускаем таймер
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
		// запускаем таймер
		m_TransType = ETransType.PTT_HIDE;
	}

	public override float GetOpeningCardTime()
	{
		return OpeningCardTime;
	}

	//---------------------------------------------------------------------------

	void Update()
	{
		if (m_TransType == ETransType.PTT_INACTIVE)
			return;

		Vector3 TargetPosition = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;
		// This is an exponential approach: at speed 7 and 0.016 s per frame the panel covers about
		// 11% of the remaining distance each frame, and the clamp to 1 stops a long frame from
		// overshooting.
		Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));
		// The threshold is compared with the squared distance, so the panel snaps once it is
		// within about 0.022 units.
		if (Vector3.SqrMagnitude(Panel.transform.position - TargetPosition) < MinTransformOffset)
		{
			Panel.transform.position = TargetPosition;

			if (m_TransType == ETransType.PTT_SHOW)
				OnPanelShowed();
			else if (m_TransType == ETransType.PTT_HIDE)
				OnPanelHided();

			// Resetting the state stops Update from moving the panel until ShowPanel or HidePanel
			// runs again.
			m_TransType = ETransType.PTT_INACTIVE;
		}
	}

	void SetCardsData()
	{
		int Count = CardsList.Count;
		// The integer Random.Range excludes its maximum, so the dealer index lies in 2..Count-4.
		int DealerIndex = Random.Range(2, Count - 3);
		DealerCard.SetData(CardsList[DealerIndex]);

		List<int> Indexes = new List<int>();
		// These four ranges put two candidates below the dealer index and two above it. For
		// example, with Count 13 and dealer index 6 the candidates come from 0..1, 3..4, 7..8 and
		// 10..11.
		Indexes.Add(Random.Range(0, (DealerIndex - 1) / 2));
		Indexes.Add(Random.Range(DealerIndex / 2, DealerIndex - 1));
		Indexes.Add(Random.Range(DealerIndex + 1, (Count - DealerIndex) / 2 + DealerIndex));
		Indexes.Add(Random.Range((Count - DealerIndex) / 2 + DealerIndex + 1, Count - 1));

		foreach (CCard Card in PlayerCards)
		{
			// Removing each chosen index keeps player cards distinct, so the deal assumes no more
			// than four player cards.
			int Index = Random.Range(0, Indexes.Count);
			Card.SetData(CardsList[Indexes[Index]]);
			Indexes.RemoveAt(Index);
		}
	}

	void ShowStartCards(bool _IsFirstGame)
	{
		float DeltaTime = 0.0f;

		// вскрываем дилерскую карту
		StartCoroutine(DelayAction(DeltaTime, () => { DealerCard.OpenCard(); }));

		// закрываем игровые карты
		for (int i = 0; i < PlayerCards.Count; i++)
		{
			// The dealer card opens at 0 s and player card i closes at (i+1) times
			// OpeningCardDelayTime.
			DeltaTime += OpeningCardDelayTime;
			// The local copy gives each lambda its own card instead of sharing the loop variable.
			CCard Card = PlayerCards[i];
			StartCoroutine(DelayAction(DeltaTime, () => { Card.CloseCard(); }));
		}
	}

	IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
	{
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

	// EVENT

	void OnPanelShowed()
	{
		ShowStartCards(true);
	}

	void OnPanelHided()
	{
		Panel.SetActive(false);
		m_SlotMachine.OnRiskGameHided();
	}

	public override void OnCardSelected()
	{
		// блокируем клик по всем картам
		foreach (CCard Card in PlayerCards)
			Card.SetClickEnabled(false);

		// сообщаем об этом
		m_SlotMachine.OnRiskGameCardSelected();
	}

	public override void OnCardOpened(ECardType _SeceldetCardType)
	{
		float DeltaTime = 0.0f;
		for (int i = 0; i < PlayerCards.Count; i++)
		{
			CCard Card = PlayerCards[i];
			if (Card.IsOpen())
				continue;

			// DeltaTime is never raised inside this loop, so all remaining cards open together.
			StartCoroutine(DelayAction(DeltaTime, () => { Card.OpenCard(); }));
		}
			
		// определяем победителя
		ERiskResult Result = ERiskResult.RR_DeadHeat;
		// The result depends on the order of the card-type enum: a dealer type below the chosen
		// one wins and an equal type is a dead heat.
		if (DealerCard.GetCardType() < _SeceldetCardType)
			Result = ERiskResult.RR_Won;
		else if (DealerCard.GetCardType() > _SeceldetCardType)
			Result = ERiskResult.RR_Lost;

		// выполняем отсроченное действие
		DeltaTime += OpeningCardTime;
		StartCoroutine(DelayAction(DeltaTime, () => { m_SlotMachine.OnRiskGameFinished(Result); }));
	}
}
