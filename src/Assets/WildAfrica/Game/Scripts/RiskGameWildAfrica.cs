/*
 * Runs the card-comparison risk round: a dealer card and a row of player cards on a panel that
 * slides down into view and back up. ShowPanel deals random card data. Update eases the panel
 * toward its target and, on arrival, opens the dealer card and closes the player cards one by one
 * on a timer. OnCardSelected disables clicks and notifies CSlotMachineWildAfrica. OnCardOpened
 * reveals the other cards, ranks the chosen card against the dealer and reports the result. The
 * machine is also told when the panel has hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CRiskGameWildAfrica : CRiskGameBase
{

    public List<CCardData> CardsList;
    public Sprite           BackCardSprite;
    public GameObject       Panel;
    public List<CCard>      PlayerCards     = new List<CCard>();
    public CCard            DealerCard;

    /// <summary>
    /// Current slide direction of Panel; PTT_INACTIVE stops Update from moving it.
    /// </summary>
    private ETransType      m_TransType;
    private CSlotMachineWildAfrica m_SlotMachine;

    public float            MovePanelSpeed      = 7;
    public float            OpeningCardTime     = 0.3f;
    public float            OpeningCardDelayTime = 0.2f;

    /// <summary>
    /// When hidden the panel rests 4.5 units above the centre; when shown it sits at the centre.
    /// </summary>
    private Vector3         PanelHidePosition   = new Vector3(0, 4.5f, 1);
    private Vector3         PanelShowPosition   = new Vector3(0, 0, 1);
    /// <summary>
    /// Squared distance below which the slide counts as done and the panel snaps to its target.
    /// </summary>
    private float           MinTransformOffset  = 0.0005f;


    // -------------------------------------------------------------------------------------
    // Общие методы
    // -------------------------------------------------------------------------------------

    public void Init(CSlotMachineWildAfrica _SlotMachine)
    {
        m_SlotMachine   = _SlotMachine;
        m_TransType     = ETransType.PTT_INACTIVE;
        // The dealer card is initialised with true and the player cards with false; this must
        // happen before ShowPanel.
        DealerCard.Init(this, BackCardSprite, true);
        foreach (CCard Card in PlayerCards)
        {
            Card.Init(this, BackCardSprite, false);
        }
    }

    public void ShowPanel()
    {
        // Card data is dealt anew on every call, whether the panel slides in or is already open.
        SetCardsData();
        if (!Panel.activeSelf)
        {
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
        else
        {
            // The panel is already open, so the slide is skipped and the start-card sequence
            // replays at once.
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

    // -------------------------------------------------------------------------------------
    // Приватные методы
    // -------------------------------------------------------------------------------------
    void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
        {
            return;
        }

        Vector3 EndPosition = m_TransType == ETransType.PTT_SHOW? PanelShowPosition: PanelHidePosition;
        // A Lerp factor of min(speed × dt, 1) covers a fixed share of the remaining distance each
        // frame, about 12% at speed 7 and 60 fps, so the motion eases out. The cap keeps a long
        // frame from passing the target.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, EndPosition, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));
        if(Vector3.SqrMagnitude(Panel.transform.position - EndPosition) >= MinTransformOffset)
        {
            return;
        }

        // Snaps onto the target, fires the arrival handler once, then goes idle.
        Panel.transform.position = EndPosition;
        if(m_TransType == ETransType.PTT_SHOW)
        {
            OnPanelShowed();
        }
        else if(m_TransType == ETransType.PTT_HIDE)
        {
            OnPanelHided();
        }
        m_TransType = ETransType.PTT_INACTIVE;
    }

    void SetCardsData()
    {
        int Size        = CardsList.Count;
        // Random.Range with ints excludes its upper bound, so the dealer index lies from 2 to Size
        // - 4, leaving room for cards on both sides.
        int DealerIndex = UnityEngine.Random.Range(2, Size - 3);
        DealerCard.SetData(CardsList[DealerIndex]);
        List<int> PlayerCardsData = new List<int>();
        // Four bands, two below the dealer and two above. With Size 13 and dealer 6 they give
        // 0..1, 3..4, 7..8 and 10..11.
        PlayerCardsData.Add(UnityEngine.Random.Range(0, (DealerIndex - 1) / 2));                    // Слева
        PlayerCardsData.Add(UnityEngine.Random.Range((DealerIndex) / 2, DealerIndex - 1));          // По середине Слева
        PlayerCardsData.Add(UnityEngine.Random.Range(DealerIndex + 1, (Size - DealerIndex) / 2 + DealerIndex));       // По середине справа
        PlayerCardsData.Add(UnityEngine.Random.Range((Size - DealerIndex) / 2 + DealerIndex + 1, Size - 1));           // Справа
        foreach (CCard Card in PlayerCards)
        {
            // Each player card takes a random remaining band value and removes it, which shuffles
            // the four values over the cards, so PlayerCards must hold at most four cards.
            int ListRandomIndex = UnityEngine.Random.Range(0, PlayerCardsData.Count);
            Card.SetData(CardsList[PlayerCardsData[ListRandomIndex]]);
            PlayerCardsData.RemoveAt(ListRandomIndex);
        }
    }

    void ShowStartCards(bool _IsFirstGame)
    {
        float DelayTime = 0.0f;
        // The dealer card opens at once; the player cards then close one after another,
        // OpeningCardDelayTime apart (0.2 s, 0.4 s, and so on).
        StartCoroutine(DelayAction(DelayTime, () =>
        {
            DealerCard.OpenCard();
        }));
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            DelayTime += OpeningCardDelayTime;
            // Card is declared inside the loop, so each lambda captures its own card rather than
            // the shared index.
            CCard Card = PlayerCards[i];
            StartCoroutine(DelayAction(DelayTime, () =>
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
        // The panel is deactivated before the machine is notified.
        Panel.SetActive(false);
        m_SlotMachine.OnRiskGameHided();
    }

    public override void      OnCardSelected()
    {
        foreach (CCard Card in PlayerCards)
        {
            // Clicks are turned off on every player card, so no second pick can arrive before the
            // round resolves.
            Card.SetClickEnabled(false);
        }
        m_SlotMachine.OnRiskGameCardSelected();
    }

    public override void      OnCardOpened(ECardType _SeceldetCardType)
    {
        float DelayTime = 0.0f;
        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard Card = PlayerCards[i];
            if (Card.IsOpen())
            {
                continue;
            }
            // DelayTime stays 0 in this loop, so every card still closed starts opening on the
            // next coroutine step.
            StartCoroutine(DelayAction(DelayTime, () =>
            {
                Card.OpenCard();
            }));
        }

        ERiskResult Result = ERiskResult.RR_DeadHeat;
        // Compares card types by the enum's underlying order: a higher chosen card wins, a lower
        // one loses, and equal cards are a dead heat.
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            Result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            Result = ERiskResult.RR_Lost;
        }

        // The result is reported OpeningCardTime after the reveal starts, so the cards are open
        // when the machine handles it.
        DelayTime += OpeningCardTime;
        StartCoroutine(DelayAction(DelayTime, () =>
        {
            m_SlotMachine.OnRiskGameFinished(Result);
        }));
    }

    private enum ETransType
    {
        PTT_INACTIVE,
        PTT_SHOW,
        PTT_HIDE
    }
}
