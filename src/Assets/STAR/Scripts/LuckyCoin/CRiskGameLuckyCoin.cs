/*
 * Runs the card risk game: the panel slides in, a dealer card and the player cards are dealt, and
 * the player's pick is compared with the dealer card to report a win, a loss or a draw to the slot
 * machine. Init must run first to bind the cards to this game and to the back sprite. Sliding uses
 * the same Update pattern as the bonus panel, and card timing uses DelayAction coroutines.
 */
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameLuckyCoin : CRiskGameBase
{
	public List<CCardData> CardsList;
	public Sprite BackCardSprite;
	
	public GameObject Panel;
	public List<CCard> PlayerCards = new List<CCard>();
	public CCard DealerCard;

	public float MovePanelSpeed = 7.0f;
	public float OpeningCardTime = 0.3f;
	public float OpeningCardDelayTime = 0.2f;

	private Vector3			PanelHidePosition = new Vector3(0, 4.5f, 1);
	private Vector3			PanelShowPosition = new Vector3(0, 0, 1);
	private float			MinTransformOffset = 0.0005f;

	private ETransType			m_TransType;
	private CSlotMachineLuckyCoin		m_SlotMachine;

	//  Состояние перемещения панели
	private enum ETransType
	{
		PTT_INACTIVE,
		PTT_SHOW,
		PTT_HIDE,
	}

	//  Инициализация
	public void	Init( CSlotMachineLuckyCoin _SlotMachine )
	{
		m_SlotMachine = _SlotMachine;
		m_TransType = ETransType.PTT_INACTIVE;
		DealerCard.Init( this, BackCardSprite, true );
		foreach( CCard Card in PlayerCards )
		{
			Card.Init( this, BackCardSprite, false);
		}
	}
	//  Показывает панельку
	public void	ShowPanel()
	{
		// New cards are dealt on every call. A closed panel resets the cards and slides in, and
		// opens them on arrival; an open panel deals again at once.
		SetCardsData();
		if ( !Panel.activeSelf )
		{
			DealerCard.SetStartState();
			foreach( CCard Card in PlayerCards )
			{
				Card.SetStartState();
			}
			Panel.transform.position = PanelHidePosition;
			Panel.SetActive( true );
			m_TransType = ETransType.PTT_SHOW;
			m_SlotMachine.m_ButtonsAudio.PlayOneShot( m_SlotMachine.InfoClose ); 
		}
		else
		{
			ShowStartCards(false);
		}
	}
	
	//  Скрывает панель
	public void	HidePanel()
	{
		// Only sets the state; the panel slides up from wherever it is, and OnPanelHided
		// deactivates it, so the next ShowPanel slides it in again.
		m_TransType = ETransType.PTT_HIDE;
	}
	
	//  возвращает время открытия карты
	public override float GetOpeningCardTime()
	{
		return OpeningCardTime; 
	}

	// обработка состояния таймера
	void	Update()
	{
		if( m_TransType == ETransType.PTT_INACTIVE )
			return;

		Vector3 TargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
		Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1));
		
		//  окончательно ставим туда куда нужно и выходим
		if( Vector3.SqrMagnitude(Panel.transform.position - TargetPosition) < MinTransformOffset )
		{
			Panel.transform.position = TargetPosition;
			if( m_TransType == ETransType.PTT_SHOW )
			{
				OnPanelShowed();
			}
			else if( m_TransType == ETransType.PTT_HIDE )
			{
				OnPanelHided();
			}
			m_TransType = ETransType.PTT_INACTIVE;
		}
	}
	
	private void SetCardsData()
	{
		int CardCnt = CardsList.Count;
		// Picks the dealer's list index from 2 to CardCnt-4 (the int Random.Range max is
		// exclusive). The player indices are then drawn two below and two above it, none equal to
		// it. With 13 cards and dealer 6, the draws come from 0..1, 3..4, 7..8 and 10..11.
		int DealerCardIndex = Random.Range( 2 , CardCnt - 3);
		DealerCard.SetData( CardsList[DealerCardIndex] );

		List<int> CardsOnTheHand = new List<int>();
		CardsOnTheHand.Add(Random.Range(0, (DealerCardIndex - 1) / 2));
		CardsOnTheHand.Add(Random.Range(DealerCardIndex / 2, DealerCardIndex - 1));
		CardsOnTheHand.Add(Random.Range(DealerCardIndex + 1, (CardCnt - DealerCardIndex) / 2 + DealerCardIndex));
		CardsOnTheHand.Add(Random.Range((CardCnt - DealerCardIndex) / 2 + DealerCardIndex + 1, CardCnt - 1));
		// Each player card takes a random remaining index, which is then removed, so the below and
		// above cards land in random slots and no index is used twice.
		foreach(CCard Card in PlayerCards)
		{
			int index = Random.Range(0, CardsOnTheHand.Count);
			Card.SetData(CardsList[CardsOnTheHand[index]]);
			CardsOnTheHand.RemoveAt(index);
		}
	}

	private void ShowStartCards(bool _IsFirstGame)
	{
		float DelayTime = 0;
		StartCoroutine(DelayAction(DelayTime, () =>
		{
			DealerCard.OpenCard();
		}));

		// The dealer card opens with zero delay, and the player cards close one after another at
		// 0.2, 0.4, 0.6 s and so on.
		for(int CardIndex = 0; CardIndex < PlayerCards.Count; CardIndex++)
		{
			DelayTime += OpeningCardDelayTime;
			// Card is declared inside the loop so each lambda captures its own card rather than
			// the last one.
			CCard Card = PlayerCards[CardIndex];
			StartCoroutine(DelayAction(DelayTime, () =>
			{
				Card.CloseCard();
			}));
		}
	}
	
	private System.Collections.IEnumerator	DelayAction( float _DeltaTime, System.Action _Callback )
	{
		yield return new WaitForSeconds( _DeltaTime );
		_Callback();
	}

	void	OnPanelShowed()
	{
		ShowStartCards(true);
	}

	void	OnPanelHided()
	{
		Panel.SetActive( false );
		m_SlotMachine.OnRiskGameHided();
	}

	//  обработка события окончательного выбора карт
	public override	void OnCardSelected()
	{
		foreach( CCard Card in PlayerCards )
		{
			Card.SetClickEnabled( false );
		}
		m_SlotMachine.OnRiskGameCardSelected();
	}
	
	//  Обработка события открытия карты
	public override void OnCardOpened( ECardType _SeceldetCardType )
	{
		float DelayTime = 0;
		for(int CardIndex = 0; CardIndex < PlayerCards.Count; CardIndex++)
		{
			CCard Card = PlayerCards[CardIndex];
			if(Card.IsOpen())
				continue;

			// DelayTime is never increased in this loop, so all the unopened cards open together.
			StartCoroutine(DelayAction(DelayTime, () =>
			{
				Card.OpenCard();
			}));
		}
		
		// The comparison uses the ECardType ordering: a selected type above the dealer's wins,
		// below it loses, and an equal type is a draw.
		ERiskResult Result = ERiskResult.RR_DeadHeat;
		if ( DealerCard.GetCardType() < _SeceldetCardType )
		{
			Result = ERiskResult.RR_Won;
		}
		else if ( DealerCard.GetCardType() > _SeceldetCardType )
		{
			Result = ERiskResult.RR_Lost;
		}

		// The result is reported only after one card-opening time, so the reveal finishes first.
		DelayTime += OpeningCardTime;
		StartCoroutine(DelayAction(DelayTime, () =>
		{
			m_SlotMachine.OnRiskGameFinished( Result );
		}));
	}
}
