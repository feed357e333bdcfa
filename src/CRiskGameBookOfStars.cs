/*
 * Runs the Book of Stars risk round: it deals a dealer card and player cards from CardsList,
 * slides the panel in and out, and reports the outcome to the slot machine. Init must be called
 * first, since it stores the slot machine and binds every card to this game. ShowPanel deals and
 * starts the slide-in. Update then moves the panel each frame; on arrival it triggers the card
 * reveal sequence, or after HidePanel it deactivates the panel and notifies the slot machine. Card
 * clicks come back through OnCardSelected and OnCardOpened, which compare the picked card with the
 * dealer's and report the result after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Аддон Book of Stars, логика игры "Риск"
/// </summary>
public class CRiskGameBookOfStars : CRiskGameBase
{
    public List<CCardData> CardsList;
    public List<CCard> PlayerCards = new List<CCard>();
    public Sprite BackCardSprite;
    public GameObject Panel;
    public CCard DealerCard;
    public float MovePanelSpeed = 7.0f;
    public float OpeningCardTime = 0.3f;
    public float OpeningCardDelayTime = 0.2f;

    private Vector3 PanelHidePosition = new Vector3(0.0f, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    private float MinTransformOffset = 0.0005f;
    
    private enum ETransType
    {
        PTT_INACTIVE = 0,
        PTT_SHOW = 1,
        PTT_HIDE = 2
    }
    /// <summary>
    /// Drives Update: PTT_INACTIVE stops the movement, and the other two values choose the target
    /// position.
    /// </summary>
    private ETransType m_TransType;
    private CSlotMachineBookOfStars m_SlotMachine;

    public void Init(CSlotMachineBookOfStars _SlotMachine)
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
    /// Показ модального окна
    /// </summary>
    public void ShowPanel()
    {
        SetCardsData();

        // If the panel is already up, the new deal is shown in place without another slide or
        // sound.
        if (!Panel.activeSelf)
        {
            DealerCard.SetStartState();
            foreach (CCard _Card in PlayerCards)
            {
                _Card.SetStartState();
            }

            // The panel starts from the hidden position above the screen so the show transition
            // has distance to cover.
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

    /// <summary>
    /// Скрыть модальное окно
    /// </summary>
    public void HidePanel()
    {
        m_TransType = ETransType.PTT_HIDE;
    }
       


    /// <summary>
    /// Данные касательно длительности показа карт
    /// </summary>
    override public float GetOpeningCardTime() { return OpeningCardTime; }

    /// <summary>
    /// Обновление анимации показа/скрытия модального окна
    /// </summary>
    private void Update()
    {
        if (m_TransType == ETransType.PTT_INACTIVE)
        {
            return;
        }

        Vector3 _TargetPos = (m_TransType == ETransType.PTT_SHOW) ? PanelShowPosition : PanelHidePosition;
        // With t = min(MovePanelSpeed * deltaTime, 1), the panel covers a fixed share of the
        // remaining distance each frame: at speed 7 and 0.016 s that is about 11%, so it eases in
        // and slows near the target.
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, _TargetPos, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

        // MinTransformOffset is compared with the squared distance, so the snap happens within
        // about 0.022 units; without the snap Lerp would only approach the target.
        if (Vector3.SqrMagnitude(Panel.transform.position - _TargetPos) < MinTransformOffset)
        {
            Panel.transform.position = _TargetPos;
 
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
    /// Выбор рандомных карт 
    /// </summary>
    private void SetCardsData()
    {
        int _Count = CardsList.Count;

        // Random.Range with ints excludes the maximum, so the dealer index lies in 2 … Count-4,
        // leaving room for indices on both sides.
        int _FirstRandValue = Random.Range(2, _Count - 3);
        DealerCard.SetData(CardsList[_FirstRandValue]);

        List<int> _Variants = new List<int>();
        // For Count 13 and dealer index 6 the four ranges give 0–1, 3–4, 7–8 and 10–11: two
        // indices below and two above the dealer's, none equal to it.
        _Variants.Add(Random.Range(0, (_FirstRandValue - 1) / 2));
        _Variants.Add(Random.Range(_FirstRandValue / 2, _FirstRandValue - 1));
        _Variants.Add(Random.Range(_FirstRandValue + 1, (_Count - _FirstRandValue) / 2 + _FirstRandValue));
        _Variants.Add(Random.Range((_Count - _FirstRandValue) / 2 + _FirstRandValue + 1, _Count - 1));

        foreach (CCard _Card in PlayerCards)
        {
            // Each player card takes one remaining index at random and removes it, so no two
            // player cards share an index.
            int _RandIndex = Random.Range(0, _Variants.Count);
            _Card.SetData(CardsList[_Variants[_RandIndex]]);
            _Variants.RemoveAt(_RandIndex);
        }
    }

    /// <summary>
    /// Показ рубашки карт
    /// </summary>
    private void ShowStartCards(bool _IsFirstGame)
    {
        float _DelayTime = 0.0f;

        StartCoroutine(DelayAction(_DelayTime, () =>
        {
            DealerCard.OpenCard();
        }));

        for (int i = 0; i < PlayerCards.Count; i++)
        {
            // Player card i fires at (i + 1) * OpeningCardDelayTime, e.g. 0.2, 0.4, 0.6, 0.8 s,
            // after the dealer card at 0.
            _DelayTime += OpeningCardDelayTime;
            // Copied into a per-iteration local so each delayed lambda captures its own card
            // rather than the shared loop index.
            CCard _Card = PlayerCards[i];

            StartCoroutine(DelayAction(_DelayTime, () =>
            {
              _Card.CloseCard();
            }));
        }
    }

    /// <summary>
    /// Инициализация открытия карт
    /// </summary>
    IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }
    
    /// <summary>
    /// Callback. Открытие окна закончено.
    /// </summary>
    private void OnPanelShowed()
    {
        ShowStartCards(true);
    }
    
    /// <summary>
    /// Callback. Закрытие окна закончено.
    /// </summary>
    private void OnPanelHided()
    {
        Panel.SetActive(false);
        m_SlotMachine.OnRiskGameHided();
    }
    


    /// <summary>
    /// Callback. Выбор карты (излавливается в игроке)
    /// </summary>
    override public void OnCardSelected()
    {
        foreach (CCard _Card in PlayerCards)
        {
            // Clicks are turned off on every player card so only one pick counts per round.
            _Card.SetClickEnabled(false);
        }
        
        m_SlotMachine.OnRiskGameCardSelected();
    }

    /// <summary>
    /// Callback. Прккратили выбор карты. открытие карты закончено.
    /// </summary>
    override public void OnCardOpened(ECardType _SeceldetCardType)
    {
        float _DelayTime = 0.0f;

        for (int i = 0; i < PlayerCards.Count; i++)
        {
            CCard _Card = PlayerCards[i];
            // Cards that are already open are skipped, so only unopened cards are revealed.
            if (_Card.IsOpen())
            {
                continue;
            }

            StartCoroutine(DelayAction(_DelayTime, () =>
            {
                _Card.OpenCard();
            }));
        }

        ERiskResult _Result = ERiskResult.RR_DeadHeat;

        // The result depends only on the ECardType ordering: a dealer type lower than the pick
        // wins, higher loses, equal is a draw.
        if (DealerCard.GetCardType() < _SeceldetCardType)
        {
            _Result = ERiskResult.RR_Won;
        }
        else if (DealerCard.GetCardType() > _SeceldetCardType)
        {
            _Result = ERiskResult.RR_Lost;
        }

        // The result is reported only after OpeningCardTime, once the reveals started here have
        // had time to play.
        _DelayTime += OpeningCardTime;
        StartCoroutine(DelayAction(_DelayTime, () =>
        {
            m_SlotMachine.OnRiskGameFinished(_Result);
        }));
    }
}
