/*
 * Runs the card risk game: a panel slides in, a dealer card and the player's cards are dealt, the
 * player picks one, and the result goes back to the slot machine. Init must run first, because it
 * stores the slot machine that the later callbacks use. ShowPanel starts a slide that Update moves
 * each frame; when the slide ends, the cards are dealt. OnCardSelected and OnCardOpened are called
 * back by the cards, and the coroutines from DelayAction stagger the card flips and the final
 * report.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRiskGamePharaohsRing : CRiskGameBase
{
    public List<CCardData> CardsList;
    public float MovePanelSpeed = 7f;
    public float OpeningCardTime = 0.3f; // Delay for show result
    public float OpeningCardDelayTime = 0.2f;
    public Sprite BackCardSprite;
    public GameObject Panel;
    public CCard DealerCard;

    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }

    /// <summary>
    /// Says which way the panel is sliding; Update does nothing while it is PTT_INACTIVE.
    /// </summary>
    private ETransType m_TransType;
    public List<CCard> PlayerCards = new List<CCard>();
    private CSlotMachinePharaohsRing m_SlotMachine;
    private Vector3 PanelHidePosition = new Vector3(0f, 4.5f, 1f);
    private Vector3 PanelShowPosition = new Vector3(0f, 0f, 1f);
    /// <summary>
    /// Squared distance below which the slide snaps to its end point and stops.
    /// </summary>
    private float MinTransformOffset = 0.0005f;

    public void Init(CSlotMachinePharaohsRing _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        // Init cards
        DealerCard.Init(this, BackCardSprite, true);
        foreach (CCard Card in PlayerCards)
        {
            Card.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel()
    {
        SetCardsData();
        // If the panel is already on screen, there is no slide, so the cards are redealt at once.
        if (!Panel.activeSelf)
        {
            // Reset cards positions
            DealerCard.SetStartState();
            foreach (CCard Card in PlayerCards)
            {
                Card.SetStartState();
            }

            Panel.transform.position = PanelHidePosition;
            Panel.SetActive(true);
            m_TransType = ETransType.PTT_SHOW;

            // Play show sound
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

    public override float GetOpeningCardTime()
    {
        return OpeningCardTime;
    }

    private void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE) return;

        Vector3 EndPos = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
        // Moves the panel a share of the remaining distance each frame, so it eases out; capping
        // at 1 keeps a long frame from overshooting.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, EndPos, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1f));
        if ((Panel.transform.position - EndPos).sqrMagnitude < MinTransformOffset)
        {
            Panel.transform.position = EndPos;
            if (m_TransType == ETransType.PTT_SHOW)
            {
                OnPanelShowed();
            }
            else if (m_TransType == ETransType.PTT_HIDE)
            {
                OnPanelHided();
            }
            // Reset after the callback, so the end of a slide fires only once.
            m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    private void SetCardsData()
    {
        int CardsCount = CardsList.Count;

        // Выбираем карту для дилера
        int DealerCardNumber = Random.Range(2, CardsCount - 3);
        DealerCard.SetData(CardsList[DealerCardNumber]);

        // Выбираем карточки для игрока
        List<int> ChoicesList = new List<int>();
        // Four candidate indices, two below the dealer's and two above, never equal to it; e.g. 13
        // cards and dealer 6 give ranges 0-1, 3-4, 7-8 and 10-11.
        ChoicesList.Add(Random.Range(0, (DealerCardNumber - 1) / 2));
        ChoicesList.Add(Random.Range(DealerCardNumber / 2, DealerCardNumber - 1));
        ChoicesList.Add(Random.Range(DealerCardNumber + 1, (CardsCount - DealerCardNumber) / 2 + DealerCardNumber));
        ChoicesList.Add(Random.Range((CardsCount - DealerCardNumber) / 2 + DealerCardNumber + 1, CardsCount - 1));

        foreach (CCard Card in PlayerCards)
        {
            // Each candidate is removed once used, so the player cards get distinct cards.
            int CurrChoice = Random.Range(0, ChoicesList.Count);
            Card.SetData(CardsList[ChoicesList[CurrChoice]]);
            ChoicesList.RemoveAt(CurrChoice);
        }
    }

    private void ShowStartCards(bool _IsFirstGame)
    {
        float CurrDelayTime = 0f;
        StartCoroutine(DelayAction(CurrDelayTime, delegate
        {
            DealerCard.OpenCard();
        }));
        // Player cards are turned face down one after another, e.g. at 0.2, 0.4, 0.6 and 0.8 s
        // with the default delay, after the dealer card opens at 0.
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CurrDelayTime += OpeningCardDelayTime;
            // Declared inside the loop so each delegate captures its own card rather than the last
            // one.
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(CurrDelayTime, delegate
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

    public override void OnCardSelected()
    {
        // Disables every player card so only the first pick counts.
        foreach (CCard Card in PlayerCards)
        {
            Card.SetClickEnabled(false);
        }
        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float CurrDelayTime = 0f;
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];
            // CurrDelayTime is not raised here, so all remaining cards open together.
            if (Card.IsOpen()) continue;
            StartCoroutine(DelayAction(CurrDelayTime, delegate
            {
                Card.OpenCard();
            }));
        }

        ERiskResult Result = ERiskResult.RR_DeadHeat;
        // A dealer card of lower type than the chosen card means a win, a higher one a loss, and
        // an equal one a draw.
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        // The result is reported only after the card-opening time, once the flips have had time to
        // play.
        CurrDelayTime += OpeningCardTime;
        StartCoroutine(DelayAction(CurrDelayTime, delegate
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
