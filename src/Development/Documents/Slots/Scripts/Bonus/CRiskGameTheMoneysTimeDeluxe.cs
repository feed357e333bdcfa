/*
 * Runs a card risk round. ShowPanel deals a dealer card and the player cards and slides the panel
 * in when it is not yet up; on arrival the dealer card opens and the player cards close in turn.
 * Picking a card disables clicks and tells the slot machine. Once that card is opened, the rest
 * are revealed and the dealer's type is compared with it to report a win, loss or dead heat.
 * HidePanel slides the panel out, after which it is deactivated and the slot machine notified.
 * Init must be called before ShowPanel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameTheMoneysTimeDeluxe : CRiskGameBase
{
    public List<CCardData>   CardsList;
	public Sprite            BackCardSprite;
    public GameObject        Panel;
	public List<CCard>       PlayerCards = new List<CCard>();
	public CCard             DealerCard;

    public float MovePanelSpeed = 7.0f;
	public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    private enum ETransType {
        PTT_INACTIVE = 0,
        PTT_SHOW,
        PTT_HIDE
    }

    private ETransType       m_TransType;

    private Vector3 PanelHidePosition = new Vector3( 0f, 4.5f, 1.0f );
    private Vector3 PanelShowPosition = new Vector3( 0f, 0f, 1.0f );
    private float   MinTransformOffset = 0.0005f;
	private CSlotMachineTheMoneysTimeDeluxe m_SlotMachine;

	public void Init( CSlotMachineTheMoneysTimeDeluxe _SlotMachine ) {
		this.m_SlotMachine = _SlotMachine;
        this.m_TransType  = ETransType.PTT_INACTIVE;
	
		DealerCard.Init(this, BackCardSprite, true);
		foreach (var Card in PlayerCards)
		{
            Card.Init(this, BackCardSprite, false);
		}
    }

    /// <summary>
    /// With the panel already up, the round restarts without a slide: the cards are re-dealt and
    /// the start sequence runs at once.
    /// </summary>
    public void ShowPanel() {
		SetCardsData();

		if ( !Panel.activeSelf ) {
			DealerCard.SetStartState();
			foreach (var Card in PlayerCards)
			{
                Card.SetStartState();
			}

			Panel.transform.position = this.PanelHidePosition;
			Panel.SetActive( true );

			this.m_TransType = ETransType.PTT_SHOW;
			m_SlotMachine.m_ButtonsAudio.PlayOneShot( m_SlotMachine.InfoClose );
		} else {
		    ShowStartCards( false );
		}
	 }

	public void HidePanel() {
		this.m_TransType = ETransType.PTT_HIDE;
    }

	public override float GetOpeningCardTime() {
		return OpeningCardTime;
	}

	private void Update() {
        if ( this.m_TransType == ETransType.PTT_INACTIVE ) {
            return;
        }

        // Moves a clamped share of the remaining distance each frame and snaps once the squared
        // distance falls below MinTransformOffset; the arrival callback runs before the state is
        // cleared.
        Vector3 DestinationPos = this.m_TransType == ETransType.PTT_SHOW? this.PanelShowPosition : this.PanelHidePosition;
        this.Panel.transform.position = Vector3.Lerp( this.Panel.transform.position, DestinationPos, Mathf.Min( this.MovePanelSpeed * Time.deltaTime, 1 ) );

        if ( Vector3.SqrMagnitude( this.Panel.transform.position - DestinationPos ) < this.MinTransformOffset ) {
            this.Panel.transform.position = DestinationPos;

            if ( this.m_TransType == ETransType.PTT_SHOW ) {
                this.OnPanelShowed();
            }
            else if ( this.m_TransType == ETransType.PTT_HIDE ) {
                this.OnPanelHided();
            }
            this.m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    /// <summary>
    /// Picks a dealer index from 2 to numCard−4, then four player indices from four bands: two
    /// below the dealer and two above it, none equal to the dealer or to one another. Example with
    /// 13 cards and dealer 6: the bands are 0–1, 3–4, 7–8 and 10–11. The player cards then take
    /// these indices in random order, each used once.
    /// </summary>
    private void SetCardsData() {
        int numCard = CardsList.Count;
        int dealerIndex = UnityEngine.Random.Range(2, numCard - 3);
		DealerCard.SetData(CardsList[dealerIndex]);
		List<int> playerIndex = new List<int>();
		playerIndex.Add(UnityEngine.Random.Range(0, (dealerIndex - 1)/2));
		playerIndex.Add(UnityEngine.Random.Range(dealerIndex / 2, dealerIndex - 1));
		playerIndex.Add(UnityEngine.Random.Range(dealerIndex + 1, (numCard - dealerIndex) / 2 + dealerIndex));
		playerIndex.Add(UnityEngine.Random.Range((numCard - dealerIndex) / 2 + dealerIndex + 1, numCard - 1));
		foreach (var Card in PlayerCards)
		{
			int index = UnityEngine.Random.Range(0, playerIndex.Count);
			Card.SetData(CardsList[playerIndex[index]]);
			playerIndex.RemoveAt(index);
		}
	}

	/// <summary>
	/// The dealer card opens at once and the player cards close at OpeningCardDelayTime steps, e.g.
	/// 0.2, 0.4, 0.6 and 0.8 s for four cards.
	/// </summary>
	private void ShowStartCards( bool _IsFirstGame ) {
	    float DelayTime = 0;
        StartCoroutine(DelayAction(DelayTime, () => DealerCard.OpenCard()));
        for (int i = 0; i < PlayerCards.Count; i++) {
	        DelayTime += OpeningCardDelayTime;
            // Declared inside the loop so each delayed lambda keeps its own card.
            CCard Card = PlayerCards[i];
            StartCoroutine( DelayAction(DelayTime, () => Card.CloseCard() ) );
        }
	}

    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback) {
		yield return new WaitForSeconds(_DeltaTime);
		_Callback();
	}

    private void OnPanelShowed() {
        ShowStartCards(true);
    }

    private void OnPanelHided() {
        this.Panel.SetActive( false );
		this.m_SlotMachine.OnRiskGameHided();
	}

	/// <summary>
	/// Clicking is turned off on every player card before the slot machine is notified of the pick.
	/// </summary>
	public override void OnCardSelected() {
		foreach (var Card in PlayerCards)
		{
            Card.SetClickEnabled( false );
        }

		this.m_SlotMachine.OnRiskGameCardSelected();
	}

	/// <summary>
	/// All unopened player cards open together, since DelayTime stays 0 in the loop. Card types
	/// compare by enum order: a dealer type below the pick wins, above it loses, and equal is a
	/// dead heat. The result goes to the slot machine after OpeningCardTime, once the openings have
	/// had time to play.
	/// </summary>
	public override void OnCardOpened(ECardType _SeceldetCardType)
	{
        float DelayTime = 0;
		for (int i = 0; i < PlayerCards.Count; i++)
		{
			CCard Card = PlayerCards[i];
			if (Card.IsOpen() == false)
			{
                StartCoroutine(DelayAction(DelayTime, () => Card.OpenCard()));
			}
		}

		ERiskResult Result = ERiskResult.RR_DeadHeat;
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
