/*
 * Runs a risk round in which the player picks one of several face-down cards to beat a dealer
 * card, and reports the outcome to the slot machine. Init must run first to store the slot machine
 * and set up the cards with the shared back sprite. ShowPanel deals random card data, then either
 * slides a hidden panel in from above, moved by Update each frame until OnPanelShowed flips the
 * cards, or flips them at once if the panel is already visible. A pick disables further clicks,
 * and OnCardOpened compares types, reveals the rest and reports the result after a delay.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

// -----------------------------------------------
// Risk card game
// -----------------------------------------------
public class CRiskGameBookOfEgypt : CRiskGameBase
{
    // INTERNAL CLASSES SECTION

    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }

    // PROPERTIES SECTION

    public List<CCardData> CardsList;
    public Sprite BackCardSprite;
    public GameObject Panel;
    public CCard DealerCard;
    public List<CCard> PlayerCards = new List<CCard>();

    // MEMBERS SECTION

    private ETransType m_TransType;
    private CSlotMachineBookOfEgypt m_SlotMachine;
    public float MovePanelSpeed = 7f;
    public float OpeningCardTime = .3f;
    public float OpeningCardDelayTime = .2f;

    private Vector3 PanelHidePosition = new Vector3(0f, 4.5f, 1f);
    private Vector3 PanelShowPosition = new Vector3(0f, 0f, 1f);
    /// <summary>
    /// Compared against a squared distance, so the panel snaps once it is within about 0.022 units
    /// of its target.
    /// </summary>
    private float MinTransformOffset = .0005f;

    // FUNCTIONS SECTION

    public void Init(CSlotMachineBookOfEgypt _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        // Init cards data

        DealerCard.Init(this, BackCardSprite, true);

        foreach (CCard c in PlayerCards)
        {
            c.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel()
    {
        SetCardsData();
        
        // Only a hidden panel gets reset cards and a slide-in; a visible one just replays the
        // opening sequence for the newly dealt cards.
        if (!Panel.activeSelf)
        {
            DealerCard.SetStartState();

            foreach(CCard c in PlayerCards)
            {
                c.SetStartState();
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

        Vector3 aFinishPos = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
        // Each frame covers MovePanelSpeed * deltaTime of the remaining distance, about 0.12 at 60
        // fps with the default 7, and the Min keeps that factor at 1 or below.
        Panel.transform.position = Vector3.Lerp(
            Panel.transform.position, 
            aFinishPos,
            Mathf.Min(MovePanelSpeed * Time.deltaTime, 1f));

        if (Vector3.SqrMagnitude(Panel.transform.position - aFinishPos) < MinTransformOffset)
        {
            // Snapping closes the last small gap that the easing would otherwise keep shrinking
            // without reaching.
            Panel.transform.position = aFinishPos;

            if (m_TransType == ETransType.PTT_SHOW)
            {
                OnPanelShowed();
            } else if (m_TransType == ETransType.PTT_HIDE)
            {
                OnPanelHided();
            }

            m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    private void SetCardsData()
    {
        int aCardsCount = CardsList.Count;
        // Integer Random.Range excludes its upper bound, so the dealer index lies in 2..count-4,
        // leaving room for cards on both sides.
        int aDealerCardIndex = UnityEngine.Random.Range(2, aCardsCount - 3);

        DealerCard.SetData(CardsList[aDealerCardIndex]);

        // Example with 13 cards and dealer index 6: the ranges give 0..1, 3..4, 7..8 and 10..11,
        // two indices below the dealer and two above.
        List<int> aPlayerCardsIndeces = new List<int>()
        {
            UnityEngine.Random.Range(0, (aDealerCardIndex - 1) / 2),
            UnityEngine.Random.Range(aDealerCardIndex / 2, aDealerCardIndex - 1),
            UnityEngine.Random.Range(aDealerCardIndex + 1, (aCardsCount - aDealerCardIndex) / 2 + aDealerCardIndex),
            UnityEngine.Random.Range((aCardsCount - aDealerCardIndex) / 2 + aDealerCardIndex + 1, aCardsCount - 1)
        };
        
        foreach (CCard c in PlayerCards)
        {
            // Removing each chosen index keeps it from being dealt twice, so the player cards get
            // the picked indices in shuffled order.
            int aRandomIndex = UnityEngine.Random.Range(0, aPlayerCardsIndeces.Count);
            c.SetData(CardsList[aPlayerCardsIndeces[aRandomIndex]]);
            aPlayerCardsIndeces.RemoveAt(aRandomIndex);
        }
    }

    private void ShowStartCards(bool _IsFirstGame)
    {
        // The dealer card opens at once, then the player cards close 0.2, 0.4, 0.6 and 0.8 seconds
        // later with four cards and the default delay.
        float aSubSeqCardDelay = 0f;

        // First open Dealer's Card
        StartCoroutine(DelayAction(aSubSeqCardDelay, () =>
        {
            DealerCard.OpenCard();
        }));

        // Then close player card
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            aSubSeqCardDelay += OpeningCardDelayTime;
            // Declared inside the loop so each delayed lambda captures its own card rather than
            // the shared counter.
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(aSubSeqCardDelay, () =>
            {
                Card.CloseCard();
            }));
        }
    }

    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        // WaitForSeconds counts scaled time, so these delays follow Time.timeScale.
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
        foreach(CCard c in PlayerCards)
        {
            c.SetClickEnabled(false);
        }

        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void OnCardOpened(ECardType _SeceldetCardType)
    {
        float aDeltaTime = 0f;
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];
            // Only the cards not yet open are revealed here.
            if (Card.IsOpen())
            {
                continue;
            }

            StartCoroutine(DelayAction(aDeltaTime, () =>
            {
                Card.OpenCard();
            }));
        }

        // A lower dealer card type means a win, a higher one a loss and an equal one a dead heat,
        // by ECardType's ordering.
        ERiskResult Result = ERiskResult.RR_DeadHeat;
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        // The result is reported one OpeningCardTime after the reveals start, 0.3 seconds by
        // default.
        aDeltaTime += OpeningCardTime;
        StartCoroutine(DelayAction(aDeltaTime, () =>
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }
}
