/*
 * Runs the red-lady risk round: a panel slides in, a dealer card is revealed, and the player picks
 * one of several face-down cards that is compared with it. Init must be called first to link the
 * slot machine and set up the cards. ShowPanel deals new card data and starts a slide that Update
 * drives each frame until the panel settles and triggers the card sequence. The card callbacks
 * OnCardSelected and OnCardOpened lock input, reveal the rest and report the result back to the
 * slot machine after a delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CRiskGameRedLady : CRiskGameBase 
{
	/// <summary>
	/// State of the panel slide read by Update; PTT_INACTIVE means no movement is in progress.
	/// </summary>
	private enum ETransType
	{
		PTT_INACTIVE,
		PTT_SHOW,
		PTT_HIDE,
	};

	public float MovePanelSpeed = 7.0f;

	public List<CCardData> CardsList;
	public Sprite BackCardSprite;

	public GameObject Panel;

	public float OpeningCardTime = 0.3f;
	public float OpeningCardDelayTime = 0.2f;

    public CCard DealerCard;
	public List<CCard> PlayerCards = new List<CCard>();

	Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
	Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
	/// <summary>
	/// Threshold on squared distance, not distance, below which the panel snaps to its target.
	/// </summary>
	float MinTransformOffset = 0.0005f;

	ETransType m_TransType;
	CSlotMachineRedLady m_SlotMachine;

	public void Init(CSlotMachineRedLady _SlotMachine)
	{
		m_SlotMachine = _SlotMachine;
		m_TransType = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);
        foreach (var Card in PlayerCards)
		{
			Card.Init(this, BackCardSprite, false);
		}
	}

	/// <summary>
	/// If the panel is already visible, the new cards are revealed in place without sliding it in
	/// again.
	/// </summary>
	public void ShowPanel()
	{
		SetCardsData();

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
			return;
		}

		ShowStartCards(false);
	}

	public void HidePanel()
	{
		m_TransType = ETransType.PTT_HIDE;
	}

	public override float GetOpeningCardTime()
    {
        return OpeningCardTime;
    }

	/// <summary>
	/// Each frame moves the panel a fraction of its remaining distance, clamped to 1 so a long
	/// frame cannot overshoot, then snaps and fires the show or hide callback once it is close
	/// enough.
	/// </summary>
	void Update()
	{
		if (m_TransType == ETransType.PTT_INACTIVE)
		{
			return;
		}

		Vector3 FinalPosition = (m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition);
		Panel.transform.position = Vector3.Lerp(Panel.transform.position, FinalPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

		if (Vector3.SqrMagnitude(Panel.transform.position - FinalPosition) < MinTransformOffset)
		{
			Panel.transform.position = FinalPosition;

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
	/// With 13 cards, a dealer index of 6 gives player ranges 0..1, 3..4, 7..8 and 10..11 (int
	/// maximums are exclusive), so two candidates lie below the dealer's index and two above.
	/// </summary>
	void SetCardsData()
	{
        int CardsCount = CardsList.Count;
		int DealerCardId = Random.Range(2, CardsCount - 3);

		DealerCard.SetData(CardsList[DealerCardId]);

		List<int> PlayersCardsId = new List<int>();
		PlayersCardsId.Add(Random.Range(0, ((DealerCardId - 1) / 2))); PlayersCardsId.Add(Random.Range(DealerCardId / 2, DealerCardId - 1));
		PlayersCardsId.Add(Random.Range(DealerCardId + 1, ((CardsCount - DealerCardId) / 2) + DealerCardId)); PlayersCardsId.Add(Random.Range(((CardsCount - DealerCardId) / 2) + DealerCardId + 1, CardsCount - 1));

		// Each player card takes a random remaining candidate, which is then removed so no two
		// cards share an index.
		foreach (var Card in PlayerCards)
		{
			int RandomId = Random.Range(0, PlayersCardsId.Count);
			Card.SetData(CardsList[PlayersCardsId[RandomId]]);
			PlayersCardsId.RemoveAt(RandomId);
		}
	}

	/// <summary>
	/// The dealer card opens at once and each player card is closed OpeningCardDelayTime after the
	/// previous one, so the cards animate in turn.
	/// </summary>
	void ShowStartCards(bool _IsFirstGame)
	{
		float DeltaTime = 0.0f;

		StartCoroutine(DelayAction(DeltaTime, () => DealerCard.OpenCard()));
		for (int i = 0; i < PlayerCards.Count; i++)
		{
			DeltaTime += OpeningCardDelayTime;
			var Card = PlayerCards[i];

			StartCoroutine(DelayAction(DeltaTime, () => Card.CloseCard()));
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

	public override void OnCardSelected()
	{
		foreach (var Card in PlayerCards)
		{
			Card.SetClickEnabled(false);
		}

		m_SlotMachine.OnRiskGameCardSelected();
	}

	/// <summary>
	/// DeltaTime is not advanced in the loop, so every unopened card starts opening at the same
	/// time.
	/// </summary>
	public override void OnCardOpened(ECardType _SeceldetCardType)
	{
		float DeltaTime = 0.0f;

        for (int i = 0; i < PlayerCards.Count; i++)
        {
            var Card = PlayerCards[i];
            if (Card.IsOpen())
            {
                continue;
            }

            StartCoroutine(DelayAction(DeltaTime, () => Card.OpenCard()));
        }

        // A higher selected card type wins, a lower one loses, and an equal one is a dead heat.
        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }
		
        // The result is reported only after one card-opening time, once the remaining cards have
        // had time to turn over.
        DeltaTime += OpeningCardTime;
        StartCoroutine(DelayAction(DeltaTime, () => m_SlotMachine.OnRiskGameFinished(Result)));
	}
}
