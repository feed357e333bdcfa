/*
 * Runs the card gamble: a panel with a dealer card and player cards slides in, the cards are dealt
 * at random, and the picked card is compared with the dealer's card. ShowPanel deals and either
 * slides the panel in or, if it is already visible, just re-runs the opening sequence. The cards
 * report back through OnCardSelected and OnCardOpened, which notify the slot machine, and
 * HidePanel slides the panel out before OnPanelHided reports it closed. Init must run before
 * ShowPanel so the cards and the slot machine reference are set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CRiskGameIdolsOfAztecs : CRiskGameBase
{
	public List<CCardData> CardsList;

	public Sprite BackCardSprite;
	public GameObject Panel;
	public CCard DealerCard;
	public List<CCard> PlayerCards = new List<CCard>();

	public float MovePanelSpeed = 7.0f;
	public float OpeningCardTime = 0.3f;
	public float OpeningCardDelayTime = 0.2f;
	
	private Vector3 PanelHidePosition = new Vector3(0, 4.5f, 1);
	private Vector3 PanelShowPosition = new Vector3(0, 0, 1);
	private float MinTransformOffset = 0.0005f;
	
	private enum ETransType
	{
		PTT_INACTIVE,
		PTT_SHOW,
		PTT_HIDE
	}
	
	private ETransType m_TransType;
	
	private CSlotMachineIdolsOfAztecs m_SlotMachine;

	public void Init(CSlotMachineIdolsOfAztecs _SlotMachine)
	{
		m_SlotMachine = _SlotMachine;
		m_TransType = ETransType.PTT_INACTIVE;
		
		DealerCard.Init(this, BackCardSprite, true);
		foreach (CCard _Card in PlayerCards)
		{
			_Card.Init(this, BackCardSprite, false);
		}
	}
	
	/// <summary>
	/// A panel that is already active keeps its position and card state, and is only re-dealt and
	/// re-opened.
	/// </summary>
	public void ShowPanel()
	{
		SetCardsData();
		if (!Panel.activeSelf)
		{
			DealerCard.SetStartState();
			foreach (CCard _Card in PlayerCards)
			{
				_Card.SetStartState();
			}
			Panel.transform.position = PanelHidePosition;
			Panel.SetActive(true);
			m_TransType = ETransType.PTT_SHOW;
			// The slide-in sound is borrowed from the slot machine's button audio source.
			m_SlotMachine.m_ButtonsAudio.PlayOneShot(m_SlotMachine.InfoClose);
		}
		else
		{
			ShowStartCards(false);
		}
	}

	public void HidePanel()
	{
		// Only starts the slide up; the panel is deactivated and the slot machine is notified in
		// OnPanelHided.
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
		
		Vector3 TransformTargetPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
		// The same exponential slide as the bonus panel: each frame moves a capped fraction of the
		// remaining gap.
		Panel.transform.position = Vector3.Lerp(Panel.transform.position, TransformTargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));
		if (Vector3.SqrMagnitude(Panel.transform.position - TransformTargetPosition) < MinTransformOffset)
		{
			Panel.transform.position = TransformTargetPosition;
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

	/// <summary>
	/// Deals the dealer a card away from both ends of CardsList and gives each player card a
	/// distinct index: two below the dealer's and two above. Random.Range excludes its upper bound
	/// for ints, so with 13 cards the dealer gets 2 to 9. With a dealer at 6 the candidates are
	/// 0–1, 3–4, 7–8 and 10–11, and each player card removes the one it takes.
	/// </summary>
	private void SetCardsData()
    {
        int CardsCount = CardsList.Count;
        int DearlerCardIndex = Random.Range(2, CardsCount - 3);
        DealerCard.SetData(CardsList[DearlerCardIndex]);

        List<int> PossibleNumbers = new List<int>();
        PossibleNumbers.Add(Random.Range(0, (int)((DearlerCardIndex - 1) / 2)));
        PossibleNumbers.Add(Random.Range((int)(DearlerCardIndex / 2), (DearlerCardIndex - 1)));
        PossibleNumbers.Add(Random.Range(DearlerCardIndex + 1, (int)((CardsCount - DearlerCardIndex) / 2) + DearlerCardIndex));
        PossibleNumbers.Add(Random.Range((int)((CardsCount - DearlerCardIndex) / 2) + DearlerCardIndex + 1, (CardsCount - 1)));
        foreach (CCard _Card in PlayerCards)
        {
            int RandIndex = Random.Range(0, PossibleNumbers.Count);
            _Card.SetData(CardsList[PossibleNumbers[RandIndex]]);
            PossibleNumbers.RemoveAt(RandIndex);
        }
    }

    /// <summary>
    /// The dealer card opens at once, and the player cards are closed one after another,
    /// OpeningCardDelayTime apart.
    /// </summary>
    private void ShowStartCards(bool _IsFirstGame)
    {
        float Coroutinetime = 0;
        StartCoroutine(DelayAction(Coroutinetime, () =>
        {
            DealerCard.OpenCard();
        }));
        for (int i = 0; i < PlayerCards.Count; ++i)
        {
            Coroutinetime += OpeningCardDelayTime;
            // The card is copied into a local so each delayed lambda holds its own card and not
            // the loop variable.
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(Coroutinetime, () =>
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

	/// <summary>
	/// Clicks are disabled on every player card before the machine is told, so only one pick
	/// counts.
	/// </summary>
	public override void OnCardSelected()
	{
		foreach (CCard _Card in PlayerCards)
		{
			_Card.SetClickEnabled(false);
		}
		m_SlotMachine.OnRiskGameCardSelected();
	}

	public override void OnCardOpened(ECardType _SeceldetCardType)
	{
		float Coroutinetime = 0;
		for (int i = 0;i < PlayerCards.Count; ++i)
		{
			CCard Card = PlayerCards[i];
			if (Card.IsOpen())
			{
				continue;
			}
			// Coroutinetime is not advanced in this loop, so all unopened cards are scheduled to
			// open together.
			StartCoroutine(DelayAction(Coroutinetime, () =>
			{
				Card.OpenCard();
			}));
		}
		
		ERiskResult Result = ERiskResult.RR_DeadHeat;
		// Card types are compared by enum order: a higher selected type wins, a lower one loses,
		// and equal types are a dead heat.
		if (DealerCard.GetCardType() < _SeceldetCardType)
		{
			Result = ERiskResult.RR_Won;
		}
		else if (DealerCard.GetCardType() > _SeceldetCardType)
		{
			Result = ERiskResult.RR_Lost;
		}
		Coroutinetime += OpeningCardTime;
		// The result is reported only after one card-opening duration, so the reveal animation can
		// finish first.
		StartCoroutine(DelayAction(Coroutinetime, () =>
		{
			m_SlotMachine.OnRiskGameFinished(Result);
		}));
	}
}
