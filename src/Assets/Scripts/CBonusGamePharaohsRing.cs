using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Drives the bonus panel. It slides the panel in, runs the book sequence that picks the bonus
/// icon, and shows the pay rows or the final feature win. It then slides the panel out and reports
/// back to the slot machine. Progress is split between Update timers, coroutines and Animator
/// events.
/// </summary>
public class CBonusGamePharaohsRing : MonoBehaviour
{
    // Настройки задержек
    public float MovePanelSpeed = 7.0f;                 // Скорость перемещения панели
    public int SpinCount = 10;                          // Кол-во доп. спинов

    public float DelayBeforeOpenBook;
    public float BookTimeout = 5.25f;
    public float BookFadeInTime = 1.0f;
    public float BookOpenTime = 0.75f;

    public float BookAnimPageTime = 0.5f;

    public float SelectIconTimeout = 0.30f;
    public float ShowSelectedIconTimeout = 2.0f;
    public float ShowWinTextTimeout = 7.0f;

    public float HideBonusPanelDelay = 4.0f;


    // GUI
    public GameObject BaseBackgroundGroup;              // Фон игры
    public GameObject BaseUIGroup;                      // ГУИ игры

    public GameObject BonusBackgroundGroup;             // Фон бонуса
    public GameObject BonusUIGroup;                     // Контейнер для интерфейса бонусной игры

    public GameObject Panel;                            // Указатель на саму доску
    public GameObject BookAnim;                         // Анимация книги
    public GameObject PageAnim;                         // Анимация страницы


    public GameObject FreeGamesText;                    // Текст фриспинов (Free games)
    public GameObject FeatureWinText;                   // Текст фич (Feature win)
    public GameObject MoreFreeGamesText;                // Текст мур фриспинов (More free games)

    public GameObject SelectedIcon;                     // Иконка на доске
    public GameObject FirstPageOpened;                  // Колаж ракрывшихся иконок на книге

    public GameObject PayLabel_x3;
    public GameObject PayLabel_x4;

    public Sprite PanelSelect;                          // Спрайт панели - первый ход
    public Sprite PanelSelected;                        // Спрайт панели - ход с фриспинами
    public Sprite PanelEnd;                             // Спрайт панели - вывод фич

    public Image IconImage;                             // Иконка над слот-машиной
    public TextMeshProUGUI SpinCountText;               // Текст кол-ва ходов
    public TextMeshProUGUI WinText;                     // Текст последнего выигрыша

    public TextMeshProUGUI FeatureWinValueText;         // Текст выигрыша фичей (Имеется ввиду итоговый выигрыш)
    public List<TextMeshProUGUI> PayDataValueTexts;     // Сумма выигрыша
    public List<CSymbolPharaohsRing> AllIcons;          // Все символы, которые могут выпасть в книге

    private enum ETransType 
    {
        PTT_INACTIVE = 0,                               // Неактивное состояние
        PTT_SHOW,                                       // Панель выезжает
        PTT_HIDE,                                       // Панель убирается
    }

    
    /// <summary>
    /// The panel slides between these two points, and every show starts from PanelHidePosition.
    /// </summary>
    private Vector3 PanelHidePosition = new Vector3 (0.0f, 4.5f, 1.0f);
    private Vector3 PanelShowPosition = new Vector3(0.0f, 0.0f, 1.0f);
    /// <summary>
    /// This is compared against the squared distance, so the snap happens within about 0.022 units
    /// (the square root of 0.0005).
    /// </summary>
    private float MinTransformOffset = 0.0005f;

    private ETransType m_TransType;                                 // Тип транзакции выброса на экран

    private CSlotMachinePharaohsRing m_SlotMachine;                      // Слот-машина, которой пренадлежит бонусная игра
    private bool m_IsNeedOpenBook;                                  // Флаг, что надо открывать книгу после перемещения
    private float m_BookTime;                                       // Таймер до последующей открытии злополучной книги

    private bool m_IsNeedSelectIcon;                                // Флаг, что надо выбрать иконку
    private float m_SelectIconTime;                                 // Таймер до выбора символа

    private bool m_IsNeedShowSelectedIcon;                          // Флаг, что надо показать выбранную иконку
    private float m_ShowSelectedIconTime;                           // Таймер до следующего хода

    private bool m_IsNeedShowWinText;                               // Флаг, что надо показать итоговый выигрыш фич
    private float m_ShowWinTextTime;                                // Таймер до вывода результатов фич-раунда

    private bool m_IsActive;                                        // Бонусная игра имеет дополнительные спины
    private bool m_IsFinish;                                        // Бонусная игра закончилась

    private AudioSource m_Audio;
    public AudioClip MovePanel;                                     // Звук подъёма панели
    public AudioClip Book;                                          // Звук закрытия книги
    public AudioClip Page;                                          // Звук переворота страницы

    public AudioClip Finish;                                        // Звук перехода на базовый режим книги (Feature win раунд закончился).

    public AudioClip SelectedIcons;
    public AudioClip Flash;

    private int m_TotalWinSum;                                      // Выигрыш с фич
    int m_SelectedIconIndex = -1;

    /// <summary>
    /// Shuffled page order. Its last entry is the icon the book lands on. It is cleared on every
    /// ShowPanel.
    /// </summary>
    List<int> RandomIndex = new List<int>();
    private int m_PlayingIconIndex;
    

    // Инициализация
    public void Init(CSlotMachinePharaohsRing _SlotMachine) 
    {
        m_SlotMachine = _SlotMachine;
        m_TransType = ETransType.PTT_INACTIVE;

        m_Audio = GetComponent<AudioSource>();
    }

    // Вывод панели бонусной игры
    public void ShowPanel(bool _IsActive, bool _IsFinish) {
        // There are three modes. Neither flag set is the first entry, which opens the book.
        // _IsActive alone only shows the current icon again. _IsFinish shows the feature win. The
        // panel sprite gives _IsFinish priority over _IsActive.
        m_IsActive = _IsActive;
        m_IsFinish = _IsFinish;

        // Reset so the page events never use a shuffle from an earlier round.
        RandomIndex.Clear();
        m_PlayingIconIndex = 0;

        // Показываем фоны и группы интерфейса
        BonusBackgroundGroup.SetActive(true);                               // Вывод фона бонусной игры
        BonusUIGroup.SetActive(true);                                       // Вывод интерфейса бонусной игры
    
        // Прячем все лишние тексты
        HideUI();

        // Регулируем видимость окоша, иконок и т.д.
        IconImage.gameObject.SetActive(m_IsActive);                         // Иконка в окованцах
        FreeGamesText.SetActive(!m_IsFinish && !m_IsActive);                // To-Free games
        MoreFreeGamesText.SetActive(!m_IsFinish && m_IsActive);             // More free games
        FeatureWinText.SetActive(m_IsFinish);                               // Feature win раунд подъехал

        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());                // Задаём кол-во вращений
        SetWinText(m_SlotMachine.GetWinSum());                              // Задаём последний выигрыш
        FirstPageOpened.SetActive(false);                                   // Коллаж открытых иконок в книге

        // Подготовка книги 
        if (!m_IsFinish && !m_IsActive)                                     // Если feature win раунд не закончился и не активные дополнительные спины => готовим книгу к раскрытию
        {
            BookAnim.SetActive(true);                                       // Книга
            PageAnim.SetActive(false);                                      // Страница (анимация переворота страницы)
            
            SelectedIcon.SetActive(false);                                  // Выбранная иконка скрывается 

            SelectedIcon.SetActive(false);

            // запускаем анимацию раскрытия книги
            StartCoroutine(DelayAction(DelayBeforeOpenBook, () =>           // Задержка
            {
                    // The book opens after DelayBeforeOpenBook. Its end event calls
                    // AnimationOpenBookCompleted, which starts the page flips.
                    BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnimStart"); // Запуск анимации раскрытия книги 
            }));
        }

        // Исчезновение
        if (m_IsFinish)                                                     // Если feature win раунд закончился => прячем книгу и иконку 
        {
            BookAnim.SetActive(false);
            PageAnim.SetActive(false);

            SelectedIcon.SetActive(false);

            SelectedIcon.SetActive(false);
        }
           

        // Must run after the flags are stored, because the panel sprite and the fade-in depend on
        // them.
        ShowPanel();                                                              // Вывод анимации выброса панели

        // Окончатиельное выключение фонового звук 
        if (m_IsActive && m_IsFinish) 
        {
            // Background music stops only when both flags are set.
            BonusBackgroundGroup.GetComponent<AudioSource>().Stop();             // Отключение фонового звука
        }
    }

    // Загрузка сохранённого состояния бонусной игры (подъём панели без анимаций)
    public void LoadGame() 
    {
        // Исчезновение UI base-режима в бонус игре
        BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimInvisible");

        BonusBackgroundGroup.SetActive(true);                               // Вывод фона бонусной игры
        BonusUIGroup.SetActive(true);                                       // Вывод интерфейса бонусной игры

        HideUI();

        // Restores the chosen icon without running the book. If no entry of AllIcons matches the
        // saved type, the random pick stays.
        ESymbolTypePharaohsRing SymbolType = m_SlotMachine.GetBonusIconType();

        CSymbolPharaohsRing Icons = AllIcons[GetRandomBonusIconIndex()];
        foreach (CSymbolPharaohsRing BonusIcon in AllIcons)
        {
            if (BonusIcon.GetSymbolType() == SymbolType)
            {
                Icons = BonusIcon;
                break;
            }
        }

        SelectedIcon.GetComponent<SpriteRenderer>().sprite = Icons.GetBonusIconOnReeel();
        IconImage.sprite = Icons.GetBonusIconOnHUD();
        IconImage.gameObject.SetActive(true);


        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        SetWinText(m_SlotMachine.GetWinSum());

        // Starts the music here because the start normally done in OnPanelHided after the first
        // entry is skipped on load.
        BonusBackgroundGroup.GetComponent<AudioSource>().Play();
    }

    // Установка значений счётчику
    public void SetSpinCountText(int _SpinCount)
    {
        SpinCountText.text = _SpinCount.ToString();
    }

    // Установка выигрыша за последний спин
    public void SetWinText(int _WinSum) 
    {
        WinText.text = _WinSum.ToString();
    }

    // Получение случайного символа
    public int GetRandomBonusIconIndex() 
    {
        return Random.Range(0, AllIcons.Count - 1);
    }


    // Обновление бонусной игры
    void Update() 
    {
        // Показываем выбранную иконку
        if (m_IsNeedShowSelectedIcon) {
            // Both timers are advanced before the transition early return, so they keep running
            // while the panel is idle.
            m_ShowSelectedIconTime += Time.deltaTime;
            if (m_ShowSelectedIconTime > ShowSelectedIconTimeout) {
                OnShowedSelectedIcon();
            }
        }

        // Вывод фич
        if (m_IsNeedShowWinText) {
            m_ShowWinTextTime += Time.deltaTime;
            if (m_ShowWinTextTime > ShowWinTextTimeout) {
                OnShowedFeatureWinText();
            }
        }


        // Панелька выезжает или прячется
        if (m_TransType == ETransType.PTT_INACTIVE) {
            return;
        }

        // Each frame the panel covers a fixed fraction of the remaining distance. The fraction is
        // capped at 1 so a long frame cannot overshoot. With MovePanelSpeed 7 at 60 fps that is
        // about 0.117 per frame, so the 4.5 unit slide takes about 43 frames, roughly 0.7 s.
        Vector3 TargetVector3 = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;

        // Перемещение панели 
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, TargetVector3,
            Mathf.Min(MovePanelSpeed * Time.deltaTime, 1.0f));

        if (Vector3.SqrMagnitude(Panel.transform.position - TargetVector3) < MinTransformOffset) 
        {
            // Snaps to the exact target and runs the completion handler once.
            Panel.transform.position = TargetVector3;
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

    // Выводим таблицу в HUD
    private void ShowPanel() 
    {
        // Every show starts from the hidden position, so the panel always slides in from above.
        Panel.transform.position = PanelHidePosition;
        Panel.SetActive(true);

        Sprite TargetSprite = PanelSelect;
        if (m_IsActive) 
        {
            TargetSprite = PanelSelected;
        }

        if (m_IsFinish) 
        {
            TargetSprite = PanelEnd;
        }

        Panel.GetComponent<SpriteRenderer>().sprite = TargetSprite;

        m_TransType = ETransType.PTT_SHOW;

        m_Audio.PlayOneShot(MovePanel);

        // The fades and the reel switch run for every show except the _IsActive repeat, including
        // the finish show.
        if (!m_IsActive) 
        {
            // Растушёвываем фон
            BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
            // UI бонусной игры
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");
            // Раcтушёвка UI базового режима
            BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");
            // Переключение роликов на бонусный режим
            m_SlotMachine.SetCurrentReel(true);
        }
    }

    // Прячем таблицу
    private void HidePanel() 
    {
        // Pay rows and labels are hidden before the slide out starts.
        HideUI();
        m_TransType = ETransType.PTT_HIDE;
        m_Audio.PlayOneShot(MovePanel);
    }


    // Открытие книги
    private void OpenBook() 
    {
        m_IsNeedOpenBook = true;
        m_BookTime = 0.0f;


        // Builds a permutation of 0..Count-1 by swapping each position with a randomly chosen one.
        int Count = AllIcons.Count;
        RandomIndex.Clear();                       // Массив с номерами страниц и иконок

        for (int i = 0; i < Count; i++)        
            RandomIndex.Add(i);
        for (int i = 0; i < Count; i++) 
        {
            int Index = Random.Range(0, Count);
            int Temp = RandomIndex[i];
            RandomIndex[i] = RandomIndex[Index];    // Одна иконка
            RandomIndex[Index] = Temp;              // Заменяется на другую из массива
        }

        // The last page flipped shows this entry, so the book ends on the same icon that
        // OnSelectedIcon applies.
        m_SelectedIconIndex = RandomIndex[Count - 1];  // Иконка, которая будет выбрана

        m_Audio.PlayOneShot(Flash);

        // Запуск анимации книги
        StartCoroutine(DelayAction(0.5f, () =>
        {
                    // The book animation starts 0.5 s after the flash sound, and the book sound
                    // follows BookFadeInTime later.
                    BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnim");

                    StartCoroutine(DelayAction(BookFadeInTime, () =>
                    {
                        m_Audio.PlayOneShot(Book);
                    }));              
        }));
    }

    // Выбор иконки
    private void SelectIcon() 
    {
        m_IsNeedSelectIcon = true;
        m_SelectIconTime = 0.0f;
    }

    // Показ селектед иконки
    private void ShowSelectedIcon() 
    {
        m_IsNeedShowSelectedIcon = true;
        m_ShowSelectedIconTime = 0.0f;
    }

    // Показ выигрышных фич
    private void ShowFeatureWinText() 
    {
        m_Audio.PlayOneShot(Finish);

        m_IsNeedShowWinText = true;
        m_ShowWinTextTime = 0.0f;
        FeatureWinValueText.gameObject.SetActive(true);

        // The total is read once here, and SetFeatureWinText counts up to it.
        m_TotalWinSum = m_SlotMachine.GetWinSum();
        SetFeatureWinText(0.0f);
    }

    // Set деньги за выигрыш используется в ShowFeatureWinText
    void SetFeatureWinText(float _WinSum) {
        // Stops the count-up once it passes the total. When the total is zero or negative, it
        // shows the total at once.
        if (_WinSum > m_TotalWinSum || m_TotalWinSum <= 0) {
            FeatureWinValueText.text = m_TotalWinSum.ToString();
            return;
        }
        string WinText = ((int)_WinSum).ToString();
        FeatureWinValueText.text = WinText;

        // Each step adds 1% of the total after ShowWinTextTimeout / 200 seconds. About 101 steps
        // therefore take at least half the timeout. With 7 s that is 0.035 s per step and about
        // 3.5 s in all, before the 7 s hide.
        float Delay = ShowWinTextTimeout / 200.0f;
        StartCoroutine(DelayAction(Delay, () =>
        {
            SetFeatureWinText(_WinSum + m_TotalWinSum / 100.0f);
        }));
    }

    // Панель выехала 
    void OnPanelShowed()
    {
        // Two timers run side by side here. The win text timer hides the panel after
        // ShowWinTextTimeout. Separately, after HideBonusPanelDelay the bonus layers fade back to
        // the base UI, and the reels switch back 2 s after that.
        if (m_IsFinish)                                // Если бонусная игра закончилась, показываем итоговый выигрыш 
        {
            ShowFeatureWinText();

            // Прячем панельку
            StartCoroutine(DelayAction(HideBonusPanelDelay, () =>
            {               
                            StartCoroutine(DelayAction(2.0f, () =>
                            {
                                    m_SlotMachine.SetCurrentReel(false);
                            }));

                            BaseUIGroup.SetActive(true);                             
                            BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeOut");
                            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeOut");
                            BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeIn");

                            // Турнир обновляем инфу
                            if (m_SlotMachine.m_IsTournamentActive)
                            {
                                m_SlotMachine.m_TournamentGame.SetUIVisible(true, true);
                            }
            }));

        }
        else if (m_IsActive)                        // Если бонусная игра идёт
        {
            // Repeat entry: the icon stays for ShowSelectedIconTimeout, then the panel hides.
            ShowSelectedIcon();
        }
        else                                        // Первый вывод панели
        {
            // First entry: the book runs, and the panel hides only after OnSelectedIcon.
            OpenBook();
        }
    }

    // Панель убегает
    private void OnPanelHided()
    {
        // Music starts when the first entry's panel leaves.
        if (!m_IsActive && !m_IsFinish)           // Запуск фонового звука
        {
           BonusBackgroundGroup.GetComponent<AudioSource>().Play();
        }

        // The slot machine is notified before the bonus UI is turned off on finish.
        m_SlotMachine.OnHidedBonusPanel(m_IsActive, m_IsFinish);

        if (m_IsFinish)
        {
            BonusUIGroup.SetActive(false);
        }
    
        }
        
    // Книга раскрылась
    private void OnOpenedBook() 
        {
            m_IsNeedOpenBook = false;
            m_BookTime = 0.0f;
            SelectIcon();
        }

    // Выбрался случайный символ из книги
    private void OnSelectedIcon() 
        {
             m_IsNeedSelectIcon = false;
             m_SelectIconTime = 0.0f;

             CSymbolPharaohsRing Icons = AllIcons[m_SelectedIconIndex];

        
       
             IconImage.sprite = Icons.GetBonusIconOnHUD();           // Показ символа над слотом
             IconImage.gameObject.SetActive(true);


           
            // Row i shows the pay for ReelsCount - i matching symbols, times the bet. With 5
            // reels, rows 0..3 are 5, 4, 3 and 2 symbols. Rows without a pay entry (GetCost
            // returns -1) stay hidden from HideUI and are not counted.
            int ReelsCount = m_SlotMachine.GetReelsCount();
            int PayDataCounter = 0;
            for (var i = 0; i < PayDataValueTexts.Count; i++)
            {
                int Cost = Icons.GetCost(ReelsCount - i);               // Выплата за указанное количество символов
                if (Cost < 0)
                {
                    continue;
                }
                PayDataValueTexts[i].text = (Cost * m_SlotMachine.GetBet()).ToString(); // Сумма выигрыша с учётом ставки                   
                PayDataValueTexts[i].gameObject.SetActive(true);
                PayDataCounter++;
            }


        // Включаем таблицу выигрышей и огоньки по краям
        PayLabel_x3.SetActive(PayDataCounter == 3);
        // The x3 and x4 labels and their animations appear only when exactly 3 or 4 rows were
        // filled. Any other count shows neither.
        PayLabel_x4.SetActive(PayDataCounter == 4);

            if (PayDataCounter == 3)
            {
                BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIShowPayLabelX3"); // Анимация для 3 выплат
            }

            if (PayDataCounter == 4)
            {
                BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIShowPayLabelX4"); // Анимация для 4 выплат
            }

            Sprite TargetSprite = PanelSelected;    
            Panel.GetComponent<SpriteRenderer>().sprite = TargetSprite;

            // The slot machine receives the icon before the panel starts its timed exit.
            m_SlotMachine.SetBonusIconType(Icons.GetSymbolType());                             // Выбранный символ из книги передаёт в слотмашину
            ShowSelectedIcon();
            m_Audio.PlayOneShot(SelectedIcons);

        }

        // Показали выбранный символ
        private void OnShowedSelectedIcon() 
        {
            m_IsNeedShowSelectedIcon = false;
            m_ShowSelectedIconTime = 0.0f;

            HidePanel();
        }

        // Показали выигрыш фич
        private void OnShowedFeatureWinText() 
        {
            m_IsNeedShowWinText = false;
            m_ShowWinTextTime = 0.0f;
            HidePanel();
        }

        // Лишние инфа и выигрышные лучи скрываются 
        private void HideUI() 
        {
            foreach (var PayDataValueText in PayDataValueTexts) {
                PayDataValueText.gameObject.SetActive(false);
            }
            FeatureWinValueText.gameObject.SetActive(false); // Итоговый выигрыш фич
        
            PayLabel_x3.SetActive(false); // Отключение огоньков за 3 выплаты
            PayLabel_x4.SetActive(false); // за 4 

        }

        // Делегат, который просто задерживает выполнение
        private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback) {
            // Unity stops coroutines when this GameObject is deactivated, so a pending callback is
            // then never run.
            yield return new WaitForSeconds(_DeltaTime);
            _Callback();
        }

    // Конец анимации открытия книги: запуск переворота первой страницы
    public void AnimationOpenBookCompleted()
    {
        // The first flip always uses state OpenPageIcon0. Later flips use OpenPageIcon1 up to
        // OpenPageIcon{Count}, so the page Animator needs all of these states.
        m_PlayingIconIndex = 0;
        PageAnim.SetActive(true);
        PageAnim.GetComponent<Animator>().PlayInFixedTime("OpenPageIcon0"); // Переворот первой страницы 
        m_Audio.PlayOneShot(Page);
}

    // Начало анимации открытия страницы
    public void AnimationOpenPageStart()
    {
        SetSelectedIcon();
}

    // Конец анимации открытия страницы. Запускается после конца анимации OpenPageIcon(N)
    public void AnimationOpenPageCompleted() 
            {
                FirstPageOpened.SetActive(true);                                     // Включается коллаж открытых иконок  
                // With Count icons there are Count flips in all: OpenPageIcon0 plus Count - 1
                // here. When the index reaches Count - 1, the page just shown was
                // RandomIndex[Count - 1], the selected icon.
                if (m_PlayingIconIndex < RandomIndex.Count - 1)                      // После последней страницы выбирается иконка 
                {
                    // The state name comes from the current page's icon index plus one, while the
                    // sprite on the next page comes from the following entry.
                    int Index = RandomIndex[m_PlayingIconIndex];
                    m_Audio.PlayOneShot(Page);                                       // Звук переворота старицы книги
                    m_PlayingIconIndex++;
                    string StateName = "OpenPageIcon" + (Index + 1).ToString();
                    PageAnim.GetComponent<Animator>().PlayInFixedTime(StateName);    // Вход в анимация переворота страницы
                }
                else {
                    OnSelectedIcon();
                }
            }

        // Установка символа на открывающуюся страницу
        private void SetSelectedIcon()
        {
            // Sets the sprite of the page being flipped. The guard ignores events that arrive
            // after the shuffle was cleared.
            if (m_PlayingIconIndex < RandomIndex.Count)
            {
                int Index = RandomIndex[m_PlayingIconIndex];
                CSymbolPharaohsRing Icons = AllIcons[Index];
                SelectedIcon.GetComponent<SpriteRenderer>().sprite = Icons.GetBonusIconOnReeel(); // Иконка на открывающейся странице
                SelectedIcon.SetActive(true);
            }
        }
    }
