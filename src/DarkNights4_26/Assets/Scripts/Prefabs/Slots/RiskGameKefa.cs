/*
 * Plays the card risk round: a panel slides in, a dealer card is shown face up beside face-down
 * player cards, and the player picks one to compare against the dealer. SetCardsData deals the
 * values, and Update drives the slide. The card callbacks OnCardSelected and OnCardOpened report
 * back to the slot machine, which learns the result through OnRiskGameFinished and the close
 * through OnRiskGameHided. Init must run before ShowPanel so the cards know this game and the back
 * sprite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameKefa : CRiskGameBase
{
    enum ETransType
    {
        PTT_INACTIVE = 0,
        PTT_SHOW = 1,
        PTT_HIDE = 2,
    }
    ETransType m_TransType = ETransType.PTT_INACTIVE;

    public List<CCardData> CardsList;
    public Sprite BackCardSprite;
    public GameObject Panel;
    public CCard DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();

    private CSlotMachineKefa m_SlotMachine;

    public float MovePanelSpeed = 7.0f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    private float MinTransformOffset = 0.0005f;

    public void Init(CSlotMachineKefa _SlotMachine)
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
    /// A new deal always happens first. If the panel is hidden, the cards are reset and it slides
    /// in, revealing cards on arrival; if it is already showing, the new deal is revealed at once.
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
        }
        else
        {
            ShowStartCards(false);
        }
    }
    public void HidePanel()
    {
        // Update slides the panel up, then deactivates it and notifies the slot machine.
        m_TransType = ETransType.PTT_HIDE;
    }

    public override float GetOpeningCardTime()
    {
        return OpeningCardTime;
    }

    private void Update()
    {
        // Событие перемещения
        if (m_TransType != ETransType.PTT_INACTIVE)
        {
            Vector3 EndPosition = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
            Panel.transform.position = Vector3.Lerp(Panel.transform.position, EndPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

            if (Vector3.SqrMagnitude(Panel.transform.position - EndPosition) < MinTransformOffset)
            {
                Panel.transform.position = EndPosition;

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
    }

    /// <summary>
    /// The dealer index is drawn from 2 to Count-4, then one player index from each of four bands:
    /// two below the dealer and two above. With 13 cards and dealer 6 the bands are [0,2), [3,5),
    /// [7,9) and [10,12), so no player card shares the dealer's index. The four indexes go to the
    /// player cards in random order without repeats, so there can be at most four player cards.
    /// </summary>
    private void SetCardsData()
    {
        // подготовка данных
        int CardsCount = CardsList.Count;
        int DealerCardIndex = UnityEngine.Random.Range(2, CardsCount - 3);

        DealerCard.SetData(CardsList[DealerCardIndex]);

        List<int> CardIdexesForPlayer = new List<int>();
        CardIdexesForPlayer.Add(UnityEngine.Random.Range(0, (DealerCardIndex - 1) / 2));
        CardIdexesForPlayer.Add(UnityEngine.Random.Range(DealerCardIndex / 2, DealerCardIndex - 1));
        CardIdexesForPlayer.Add(UnityEngine.Random.Range(DealerCardIndex + 1, (CardsCount - DealerCardIndex) / 2 + DealerCardIndex));
        CardIdexesForPlayer.Add(UnityEngine.Random.Range((CardsCount - DealerCardIndex) / 2 + DealerCardIndex + 1, CardsCount - 1));

        foreach (var Card in PlayerCards)
        {
            int Index = UnityEngine.Random.Range(0, CardIdexesForPlayer.Count);
            Card.SetData(CardsList[CardIdexesForPlayer[Index]]);
            CardIdexesForPlayer.RemoveAt(Index);
        }
    }

    /// <summary>
    /// The dealer card opens immediately, and player card i gets CloseCard after (i+1) ×
    /// OpeningCardDelayTime; with 0.2 that is 0.2, 0.4, 0.6 and 0.8 s.
    /// </summary>
    private void ShowStartCards(bool _IsFirstGame)
    {
        float CurrentCardTime = 0;
        StartCoroutine(DelayAction(CurrentCardTime, () =>
        {
            DealerCard.OpenCard();
        }));
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CurrentCardTime += OpeningCardDelayTime;
            // Copied into a loop-local so each delayed lambda keeps its own card rather than the
            // last one.
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(CurrentCardTime, () =>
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
    /// Clicks are disabled on every player card right away, so only one pick reaches the slot
    /// machine.
    /// </summary>
    public override void OnCardSelected()
    {
        foreach (var Card in PlayerCards)
        {
            Card.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    /// <summary>
    /// Opens every player card still face down, each through a coroutine with zero delay. It then
    /// compares the picked card type with the dealer's: higher wins, lower loses, equal is a dead
    /// heat. The result is sent after OpeningCardTime so the reveal can finish first.
    /// </summary>
    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float CurrentCardTime = 0;
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];
            if (Card.IsOpen()) continue;
            StartCoroutine(DelayAction(CurrentCardTime, () =>
            {
                Card.OpenCard();
            }));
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

        CurrentCardTime += OpeningCardTime;

        StartCoroutine(DelayAction(CurrentCardTime, () =>
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
