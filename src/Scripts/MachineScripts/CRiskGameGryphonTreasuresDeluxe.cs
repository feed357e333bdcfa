/*
 * Runs the card gamble round. A panel slides in, a dealer card and the player cards are dealt at
 * random from CardsList, and the dealer card opens first while the player cards are set face down
 * in turn. When the player picks a card, all cards become unclickable and the rest open. The
 * dealer's card type is compared with the chosen one, and the result reaches the slot machine
 * after OpeningCardTime. The panel slides out through HidePanel, and OnRiskGameHided is sent on
 * arrival. Init must run before ShowPanel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGameGryphonTreasuresDeluxe : CRiskGameBase
{
    public List<CCardData>  CardsList           = null;
    public Sprite           BackCardSprite;
    public GameObject       Panel               = null;
    public CCard            DealerCard          = null;

    [SerializeField] public float MovePanelSpeed = 7f;
    [SerializeField] public float OpeningCardTime = 0.3f;       //Время переворотов карты
    [SerializeField] public float OpeningCardDelayTime = 0.2f;       //Задержка между переворотами карт на столе

    public List<CCard>   PlayerCards = new List<CCard>();

    private enum ETransType
    {
        PTT_INACTIVE = 0,
        PTT_SHOW = 1,
        PTT_HIDE = 2
    };

    /// <summary>
    /// Same slide geometry as the bonus panel: 4.5 units above the shown spot, snapping at a
    /// squared distance of 0.0005.
    /// </summary>
    private Vector3     PanelHidePosition = new Vector3(0f, 4.5f, 1f);
    private Vector3     PanelShowPosition = new Vector3(0f, 0f, 1f);
    private float       MinTransformOffset = 0.0005f;

    private ETransType  m_TransType                 = ETransType.PTT_INACTIVE;

    private CSlotMachineGryphonTreasuresDeluxe    m_SlotMachine   = null;

    public void Init(CSlotMachineGryphonTreasuresDeluxe _SlotMachine)
    {
        m_SlotMachine   = _SlotMachine;
        m_TransType     = ETransType.PTT_INACTIVE;

        DealerCard.Init(this, BackCardSprite, true);

        foreach(CCard PlayerCard in PlayerCards)
        {
            PlayerCard.Init(this, BackCardSprite, false);
        }
    }

    /// <summary>
    /// The first call deals and slides the panel in. The cards are revealed only when the slide
    /// ends, in OnPanelShowed. If the panel is already up, the new deal is revealed at once.
    /// </summary>
    public void ShowPanel()
    {
        SetCardsData();

        if (!Panel.activeSelf)
        {
            DealerCard.SetStartState();
            foreach (CCard PlayerCard in PlayerCards)
            {
                PlayerCard.SetStartState();
            }

            Panel.transform.position = PanelHidePosition;
            Panel.SetActive(true);
            m_TransType             = ETransType.PTT_SHOW;
            // The slide-in sound is the slot machine's InfoClose clip, played through its buttons
            // AudioSource.
            m_SlotMachine.m_ButtonsAudio.PlayOneShot(m_SlotMachine.InfoClose);
        }
        else
        {
            ShowStartCards(false);
        }
    }

    /// <summary>
    /// Only starts the slide; OnPanelHided turns the panel off and notifies the slot machine.
    /// </summary>
    public void HidePanel()
    {
        m_TransType = ETransType.PTT_HIDE;
    }

    public override float GetOpeningCardTime()
    {
        return OpeningCardTime;
    }

    //---------------------------------------------------------

    private void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
        {
            return;
        }

        Vector3 TargetPosition = ((m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition);
        // Exponential easing toward the target; the clamp keeps long frames from overshooting.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1f));
        // Snaps and fires the matching callback once, then goes back to INACTIVE.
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
        int CardsCount = CardsList.Count;
        // The dealer index is drawn from 2 to CardsCount−4, since the int Range upper bound is
        // exclusive. This leaves room for cards below and above it in the list.
        int DealerCardIndexInList = UnityEngine.Random.Range(2, CardsCount - 3);
        DealerCard.SetData(CardsList[DealerCardIndexInList]);

        List<int> RangeIndexes = new List<int>();
        // The four entries split the indices below and above the dealer. With 13 cards and the
        // dealer at 6, they come from {0,1}, {3,4}, {7,8} and {10,11}. None equals the dealer
        // index or another entry.
        RangeIndexes.Add(UnityEngine.Random.Range(0, (DealerCardIndexInList - 1) / 2));                                         //Меньше дилера, шестерка левая
        RangeIndexes.Add(UnityEngine.Random.Range(DealerCardIndexInList / 2, DealerCardIndexInList - 1));                       //Меньше дилера, шестерка правая
        RangeIndexes.Add(UnityEngine.Random.Range(DealerCardIndexInList + 1, (CardsCount - DealerCardIndexInList) / 2 + DealerCardIndexInList));            //Больше, шестерка левая
        RangeIndexes.Add(UnityEngine.Random.Range((CardsCount - DealerCardIndexInList) / 2 + DealerCardIndexInList + 1, CardsCount - 1));                 //Больше, шестерка правая

        // Each player card takes one of the four indices, and that index is removed, so no two
        // cards share an index. PlayerCards can hold at most four cards.
        foreach (CCard PlayerCard in PlayerCards)
        {
            int RangeIndex = UnityEngine.Random.Range(0, RangeIndexes.Count);
            PlayerCard.SetData(CardsList[RangeIndexes[RangeIndex]]);
            RangeIndexes.RemoveAt(RangeIndex);
        }
    }

    private void ShowStartCards(bool _IsFirstGame)
    {
        // The dealer card opens with no delay; each player card closes OpeningCardDelayTime after
        // the previous one.
        float CurrentDelay = 0f;        //Начинаем с дилера

        StartCoroutine(DelayAction(CurrentDelay, () =>
        {
            DealerCard.OpenCard();
        }));

        for (int i = 0; i < PlayerCards.Count; ++i)
        {
            CurrentDelay += OpeningCardDelayTime;
            // Declaring the card inside the loop gives each delayed lambda its own card, not the
            // last one.
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(CurrentDelay, () =>
            {
                Card.CloseCard();
            }));
        }
    }

    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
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
    /// Disables clicks on every player card so only one choice counts, then tells the slot machine.
    /// </summary>
    public override void OnCardSelected()
    {
        foreach (CCard Card in PlayerCards)
        {
            Card.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float CurrentDelay = 0f;
        // All unopened player cards open together, since the delay stays 0 in this loop. Each
        // lambda captures its own card.
        for (int i = 0; i < PlayerCards.Count; ++i)
        {
            CCard Card = PlayerCards[i];
            if (Card.IsOpen())
            {
                continue;
            }

            StartCoroutine(DelayAction(CurrentDelay, () =>
            {
                Card.OpenCard();
            }));
        }

        // The result comes from the ECardType enum order. A dealer type below the chosen type
        // wins, above it loses, and an equal type is a dead heat.
        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if(DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if(DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        // The result is reported after one card-flip time, once the flips started above have had
        // time to finish.
        CurrentDelay += OpeningCardTime;
        StartCoroutine(DelayAction(CurrentDelay, () =>
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
