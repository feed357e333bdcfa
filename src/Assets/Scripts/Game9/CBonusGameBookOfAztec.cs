using UnityEngine;
using System.Collections;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI;
/// <summary>
/// Представляет поведение бонусной игры для игрового автомата "Book of Aztec"
/// </summary>
public class CBonusGameBookOfAztec : MonoBehaviour
{
    // Типы событий для панели бонусной игры
    private enum ETransType
    {
        PTT_INACTIVE, // неактивный режим - панель бонусной игры никак не влияет на ход игры
        PTT_SHOW,     // показать панель бонусной игры
        PTT_HIDE      // скрыть панель бонусной игры
    }

    // =========================================
    // Публичные переменные (свойства)
    // =========================================
    // Группа элементов отвечающих за фон игры
    public GameObject BaseBackgroundGroup;
    // Группа элементов отвечающих за UI игры
    public GameObject BaseUIGroup;
    // Группа элементов отвечающих за фон бонусной игры
    public GameObject BonusBackgroundGroup;
    // Группа элементов отвечающих за UI бонусной игры
    public GameObject BonusUIGroup;
    // спрайт-рендер панели для бонусной игры
    public GameObject Panel;
    // спрайт-рендер анимации появления книги
    public GameObject BookAnim;
    // спрайт-рендер строки - сколько начислено бесплатных игр
    public GameObject FreeGamesText;
    // спрайт-рендер строки - Feature Win
    public GameObject FeatureWinText;
    // спрайт-рендер строки - еще по столько то бесплатных игр начисляется за каждые 3 символа "Scatter"
    public GameObject MoreFreeGamesText;
    // спрайт-рендер выбранного символа
    public GameObject SelectedIcon;
    // спрайт-рендер строки - столько то выигрыша начисляется за каждые x3 символа "символ бонусной игры"
    public GameObject PayLabel_x3;
    // спрайт-рендер строки - столько то выигрыша начисляется за каждые x3 символа "символ бонусной игры"
    public GameObject PayLabel_x4;
    // спрайт фона панели
	public Sprite PanelSelect;
    // спрайт фона панели при выбранном символе
    public Sprite PanelSelected;
    // спрайт фона панели при завершении
    public Sprite PanelEnd;
    // итконка выбранного предложения бонуса
    public Image IconImage;
    // текст количества оставшихся бесплатных игр
    public TextMeshProUGUI SpinCountText;
    // текст выигрыша
    public TextMeshProUGUI WinText;
    // текст Feature Win
    public TextMeshProUGUI FeatureWinValueText;
    // текст для вывода информации о выигрыше
    public List<TextMeshProUGUI> PayDataValueTexts;
    // все доступные символы
	public List<CSymbolBookOfAztec> AllIcons;
    // скорость передвижения панели
    public float MovePanelSpeed = 7f;
    // звуковые эффекты
    public AudioClip MovePanel;
    public AudioClip Book;
    public AudioClip Page;
    public AudioClip Finish;
    public AudioClip SelectedIcons;

    // Количество дополнительных прокруток
    public int SpinCount = 10;
    // Время, на протяжении которлого будет открываться книга
    public float BookTimeout = 5.25f;
    // Время, которое будет исправлена прозрачность картинки книги сразу после появления бонусной панели
    public float BookFadeInTime = 1f;
    // Время, в течении которого книга будет открываться
    public float BookOpenTime = 0.75f;
    // Время, в течении которого страница будет переключаться
    public float BookAnimPageTime = 0.5f;
	// Время, которое будет выбираться бонусный символ
    public float SelectIconTimeout = 0.3f;
    // Время, которое будет показана выбранная иконка
    public float ShowSelectedIconTimeout = 2f;
    // Время, которое будет показано дополнительное количество бонусных прокруток
    public float ShowWinTextTimeout = 7f;
    // Время, через которое после завершения бонусной игры будет скрыта панель с бонусной игрой
    public float HideBonusPanelDelay = 4f;

	// ==================================
    // Приватные переменные
    // ==================================
    // Позиция скрытой панели
    private Vector3 PanelHidePosition = new Vector3(0f, 4.5f, 1f);
    // Позиция открытой панели
    private Vector3 PanelShowPosition = new Vector3(0f, 0f, 1f);
	// Тип обработчика для панели
    private ETransType m_TransType;
    // offset для определения того, что панель находится в крайней точке
    private float MinTransformOffset = 0.0005f;
    // Ссылка на объект автомата
    private CSlotMachineBookOfAztec m_SlotMachine;
    // Активна ли бонусная игра
    private bool m_IsActive;
    // Последнее ли это бонусное вращение
    private bool m_IsFinish;
    // Ссылка на компонент для воспроизведения звуков
    private AudioSource m_Audio;

    // Индек выбранного символа
    private int m_SelectedIconIndex = -1;

    // Нужно ли открывать книгу
    private bool m_IsNeedOpenBook;
    // Сколько времени уже идёт открытие книги
    private float m_BookTime;

    // Нужно ли выбирать символ
    private bool m_IsNeedSelectIcon;
    // Сколько времени уже идёт процесс выбора
    private float m_SelectIconTime;

    // Нужно ли показывать выбранный символ
    private bool m_IsNeedShowSelectedIcon;
    // Сколько времени уже идёт процесс показа выбранного символа
    private float m_ShowSelectedIconTime;

    // Нужно ли показывать сообщение о выигрыше и дополнительных бонусых спинах
    private bool m_IsNeedShowWinText;
    // Сколько времени уже идёт показ сообщения
    private float m_ShowWinTextTime;

    // Сумма выигрыша, который получил игрок
    private int m_TotalWinSum;

    // =========================================
    /// <summary>
    /// Инициализация бонусной игры
    /// </summary>
    /// <param name="_SlotMachine">Ссылка на объект автомата</param>
    public void Init(CSlotMachineBookOfAztec _SlotMachine)
    {
        // Инициализируем ссылку на объект автомата
        m_SlotMachine = _SlotMachine;
        // Устанавливаем тип события
        m_TransType = ETransType.PTT_INACTIVE;
        // запоминаем компонент для вопсроизведения звуков
        m_Audio = GetComponent<AudioSource>();
    }
    // =========================================
    /// <summary>
    /// Показывает столько-то событие (активность или завершение)
    /// </summary>
    /// <param name="_IsActive">Активна ли бонусная игра</param>
    /// <param name="_IsFinish">Последнее ли это бонусное вращение</param>
    public void ShowPanel(bool _IsActive, bool _IsFinish)
    {
        // запоминаем параметры бонусной игры
        m_IsActive = _IsActive;
        // The two flags pick one of three scenes. Neither set is the first entry into the bonus,
        // with the book and the free games text. Only _IsActive set is a repeat award during the
        // bonus, with the more free games text. _IsFinish set is the final Feature Win screen,
        // whatever _IsActive is.
        m_IsFinish = _IsFinish;
        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);
        // скрываем все тексты
        HideUI();
        // отображаем иконку выборанного символа
	    IconImage.gameObject.SetActive(m_IsActive);
        // расчитываем, какой текст по окончании события нужно вывести
        FreeGamesText.SetActive(!m_IsFinish && !m_IsActive);
        // Together with the line above, exactly one of FreeGamesText, MoreFreeGamesText and
        // FeatureWinText is active for any pair of flags.
        MoreFreeGamesText.SetActive(!m_IsFinish && m_IsActive);
        FeatureWinText.SetActive(m_IsFinish);
        // устанавливаем количество оставшихся бонусных свинов
        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        // устанавливаем суммарный выигрыш
        SetWinText(m_SlotMachine.GetWinSum());
        // расчитываем какую анимацию нужно вывести для книги и для иконки
        if (!m_IsFinish && !m_IsActive)
        {
            // Only the first entry plays the book. On a repeat award, BookAnim and SelectedIcon
            // keep whatever state they already had.
            BookAnim.SetActive(true);
            SelectedIcon.SetActive(false);
            BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnimStart");
        }
        // скрываем книгу и иконку, так как необходио показать Feture Win
        if (m_IsFinish)
        {
            BookAnim.SetActive(false);
            SelectedIcon.SetActive(false);
        }
        // ShowPanel() puts the panel back at PanelHidePosition and starts the slide in, so each
        // call replays the whole entrance.
        ShowPanel();

        // Background audio is stopped only when both flags are set. A finish with _IsActive false
        // leaves it playing.
        if (m_IsActive && m_IsFinish)
        {
            BonusBackgroundGroup.GetComponent<AudioSource>().Stop();

        }
    }

    // =========================================
    /// <summary>
    /// Отображает графику для начала бонусной игры
    /// </summary>
    public void LoadGame()
    {
        // LoadGame switches straight to the bonus look, without the fade-in and book sequence of
        // ShowPanel. It takes the symbol type from the slot machine instead of drawing a new one.
        BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimInvisible");
        BonusBackgroundGroup.SetActive(true);
        BonusUIGroup.SetActive(true);
        // скрываем все тексты
        HideUI();
        // определяем, какая иконка была собрана игроком
        ESymbolTypeBookOfAztec WantType = m_SlotMachine.GetBonusIconType();
        // расчитываем спрайт для предложения бонуса
        CSymbolBookOfAztec Symbol = AllIcons[GetRandomBonusIconIndex()];
        // A symbol whose type matches WantType replaces the random pick. The random one is kept
        // only when no symbol in AllIcons has that type.
        foreach (CSymbolBookOfAztec Icon in AllIcons)
        {
            if (Icon.GetSymbolType() == WantType)
            {
                Symbol = Icon;
                break;
            }
        }
        // устанавливаем спрайт для выбранного бонуса
        SelectedIcon.GetComponent<SpriteRenderer>().sprite = Symbol.GetBonusIconOnReeel();
        // устанавливаем спрайт для выбранного бонуса в аплэй
        IconImage.sprite = Symbol.GetBonusIconOnHUD();
        IconImage.gameObject.SetActive(true);
        // устанавливаем количество оставшихся бонусных свинов
        SetSpinCountText(m_SlotMachine.GetBonusSpinCount());
        // устанавливаем суммарный выигрыш
        SetWinText(m_SlotMachine.GetWinSum());
        // начинаем воспроизведение звуков
        BonusBackgroundGroup.GetComponent<AudioSource>().Play();
    }

    // ==================================
    /// <summary>
    /// Отображает независимый счётчик количества бонусных вращения
    /// </summary>
    /// <param name="_SpinCount">Текущее количество бонусных вращений</param>
    public void SetSpinCountText(int _SpinCount)
    {
        SpinCountText.text = _SpinCount.ToString();
    }

    // ==================================
    /// <summary>
    /// Отображает независимый счётчик Feature Win
    /// </summary>
    /// <param name="_WinSum">Текущий выигрыш</param>
    public void SetWinText(int _WinSum)
    {
        WinText.text = _WinSum.ToString();
    }

    // ==================================
    /// <summary>
    /// Возвращает индекс случайного символа для бонусной игры
    /// </summary>
    /// <returns>Случайный индекс из списка всех символов</returns>
    public int GetRandomBonusIconIndex()
    {
        return Random.Range(0, AllIcons.Count - 1);
    }

    // ==================================
    /// <summary>
    /// Обновляет состояние элемента (вызывается каждый кадр)
    /// </summary>
    void Update()
    {
        // если нужно открыть книгу, то увеличиваем время открытия книги
        if (m_IsNeedOpenBook)
        {
            // The four timers below form a chain. Each handler clears its own flag and sets the
            // next: OpenBook, OnOpenedBook, SelectIcon, OnSelectedIcon, ShowSelectedIcon,
            // OnShowedSelectedIcon, HidePanel. With defaults, a first entry waits 5.25 s, then 0.3
            // s, then 2 s before the panel leaves.
            m_BookTime += Time.deltaTime;
            // если время открытия книги истекло, то переключаем внимание на иконку бонуса
            if (m_BookTime > BookTimeout)
                OnOpenedBook();
        }
        // если нужно выбирать бонусную иконку, то увеличиваем счётчик выбора символа
        if (m_IsNeedSelectIcon)
        {
            m_SelectIconTime += Time.deltaTime;
            // если время выбора символа истекло, то переключаем внимание на вывод информации о символе
            if (m_SelectIconTime > SelectIconTimeout)
                OnSelectedIcon();
        }
        // если нужно показывать выбранную иконку, то увеличиваем счётчик показа символа
        if (m_IsNeedShowSelectedIcon)
        {
            m_ShowSelectedIconTime += Time.deltaTime;
            // если время показа символа истекло, то частично скрываем панель и показываем количество бонусных спинов
            if (m_ShowSelectedIconTime > ShowSelectedIconTimeout)
                OnShowedSelectedIcon();
        }
        // если нужно показывать текст о выигрыше и дополнительных спинах, то увеличиваем счётчик показа информации
        if (m_IsNeedShowWinText)
        {
            // This runs alongside the DelayAction coroutines started in OnPanelShowed. After
            // ShowWinTextTimeout (7 s by default) the panel hides.
            m_ShowWinTextTime += Time.deltaTime;
            // если время вывода бонуса истекло, то частично скрываем панель и переключаемся к события бонусной игры
            if (m_ShowWinTextTime > ShowWinTextTimeout)
                OnShowedFeatureWinText();
        }
        // The timers above advance even while the panel stands still, so this return has to stay
        // after them.
        if (m_TransType == ETransType.PTT_INACTIVE)
            return;
        // определяем позицию панели
        Vector3 Position = m_TransType == ETransType.PTT_SHOW ? PanelShowPosition : PanelHidePosition;
        // перемещаем панель
        Panel.transform.position = Vector3.Lerp(Panel.transform.position, Position, Mathf.Min(MovePanelSpeed * Time.deltaTime, 1f));
        // если панель достигла своего конца пути, то прекращаем всяко перемещение и уведомляем об этом скрипт управления автоматом
        if (Vector3.SqrMagnitude(Panel.transform.position - Position) < MinTransformOffset)
        {
            // Each frame the Lerp closes min(MovePanelSpeed·dt, 1) of the remaining gap, e.g.
            // 7·(1/60) ≈ 0.117 at 60 fps, so the panel slows as it arrives. The cap at 1 stops
            // overshoot on frames longer than 1/7 s. A squared distance below 0.0005 (about 0.022
            // units) counts as arrived, and the panel is snapped.
            Panel.transform.position = Position;
            // сообщаем игре о том, что панель появилась полностьб
            if (m_TransType == ETransType.PTT_SHOW)
                OnPanelShowed();
            // сообщаем игре о том, что панель исчезла полностью
            else if (m_TransType == ETransType.PTT_HIDE)
                OnPanelHided();
            // This is assigned after the callbacks, so any transition type set from inside them is
            // replaced by PTT_INACTIVE.
            m_TransType = ETransType.PTT_INACTIVE;
        }
    }

    // ==================================
    /// <summary>
    /// Отображает панель
    /// </summary>
    private void ShowPanel()
    {
        // устанавливаем панель в начальное положение
        Panel.transform.position = PanelHidePosition;
        Panel.SetActive(true);
        // Выбираем правильную панель
        Sprite m_Sprite = PanelSelect;
        // Sprite priority is PanelEnd when finishing, else PanelSelected when active, else
        // PanelSelect.
        if (m_IsActive)
        {
            m_Sprite = PanelSelected;
        }
        if(m_IsFinish)
        {
            m_Sprite = PanelEnd;
        }
        Panel.GetComponent<SpriteRenderer>().sprite = m_Sprite;
        // определяем тип перемещения панели
        m_TransType = ETransType.PTT_SHOW;
        // Запускаем воспризведение звука для Панели
        m_Audio.PlayOneShot(MovePanel);
        // Only the first entry fades the base UI out, fades the bonus groups in and switches the
        // reels with SetCurrentReel(true). Repeat awards and the finish keep the bonus look
        // already on screen.
        if (!m_IsActive)
        {
            BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeIn");
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeIn");
            BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeOut");
            m_SlotMachine.SetCurrentReel(true);
        }
    }

    // ==================================
    /// <summary>
    /// Скрывает панель
    /// </summary>
    private void HidePanel()
    {
        // скрываем все тексты
        HideUI();
        // определяем тип перемещения панели
        m_TransType = ETransType.PTT_HIDE;
        // Запускаем воспризведение звука для Панели
        m_Audio.PlayOneShot(MovePanel);
    }

    // ==================================
    /// <summary>
    /// Переключает внимания с книги - на иконку бонуса
    /// </summary>
    private void OpenBook()
    {
        // начинаем открытие книги
        m_IsNeedOpenBook = true;
        // обнуляем все счётчики
        m_BookTime = 0;

        // This builds an order of all icon indices by swapping each position with a randomly
        // chosen one. The last entry becomes the selected icon.
        int IconsCount = AllIcons.Count;
        List<int> Order = new List<int>();
        for (int i = 0; i < IconsCount; i++)
        {
            Order.Add(i);
        }
        for (int i = 0; i < IconsCount; i++)
        {
            int Index = Random.Range(0, IconsCount);
            int tmp = Order[i];
            Order[i] = Order[Index];
            Order[Index] = tmp;
        }
        // The selected icon is the one the page flips show last, so the page left on the book
        // matches the symbol applied in OnSelectedIcon.
        m_SelectedIconIndex = Order[IconsCount - 1];

        // воспроизводим анимацию открытия книги
        BookAnim.GetComponent<Animator>().PlayInFixedTime("BookAnim");
        StartCoroutine(DelayAction(BookFadeInTime, () => { return; }));
        // обновляем иконку бонусной игры после открытия книги
        float Delay = BookFadeInTime + BookOpenTime + BookAnimPageTime;
        // The first page appears at BookFadeInTime + BookOpenTime + BookAnimPageTime, which is 1 +
        // 0.75 + 0.5 = 2.25 s with defaults. After that, one page comes every BookAnimPageTime.
        // The last of N pages lands at 2.25 + (N − 1)·0.5 s, which stays within the 5.25 s
        // BookTimeout for N up to 7.
        for(int i = 0; i < IconsCount; i++)
        {
            // Icon is a fresh local on each iteration, so each delayed callback shows its own
            // symbol. The for variable i is one shared variable and would hold its final value in
            // every callback.
            CSymbolBookOfAztec Icon = AllIcons[Order[i]];
            StartCoroutine(DelayAction(Delay, () =>
            {
                // устанавливаем спрайт для выбранного бонуса
                SelectedIcon.gameObject.SetActive(true);
                SelectedIcon.GetComponent<SpriteRenderer>().sprite = Icon.GetBonusIconOnReeel();
                // Запускаем воспризведение звука для Страницы
                m_Audio.PlayOneShot(Page);
            }));
            Delay += BookAnimPageTime;
        }
    }

    // ==================================
    /// <summary>
    /// Инициализирует выбор символа
    /// </summary>
    private void SelectIcon()
    {
        // начинаем процесс выбора бонусного символа
        m_IsNeedSelectIcon = true;
        // обнуляем счётчик времени для выбора символа
        m_SelectIconTime = 0;
    }

    // ==================================
    /// <summary>
    /// Подготовка к сохранению выбранного символа
    /// </summary>
    private void ShowSelectedIcon()
    {
        // начинаем процесс сохранения выбраного бонусного символа
        m_IsNeedShowSelectedIcon = true;
        // обнуляем счётчик времени для сохранения выбранного бонусного символа
        m_ShowSelectedIconTime = 0;
    }

    // ==================================
    /// <summary>
    /// Подготовка к выводу набранного выигрыша
    /// </summary>
    private void ShowFeatureWinText()
    {
        // Запускаем воспризведение звука для Счёта
        m_Audio.PlayOneShot(Finish);
        // начинаем процесс вывода бонусного сообщения
        m_IsNeedShowWinText = true;
        // обнуляем счётчик времени для вывода бонусного сообщения
        m_ShowWinTextTime = 0;
        // устанавливаем общий выигрыш теущий выигрыш равным нулю
        FeatureWinValueText.gameObject.SetActive(true);
        // The total is read once here. The count-up ends at this value even if the machine's sum
        // changes later.
        m_TotalWinSum = m_SlotMachine.GetWinSum();
        SetFeatureWinText(0);
    }

    // ==================================
    /// <summary>
    /// Устанавливает текст выигрыша
    /// </summary>
    /// <param name="_WinSum">Собранный выигрыш</param>
    private void SetFeatureWinText(float _WinSum)
    {
        // если собранный выигрыш достиг итогового значения, то устанавлмваем итоговое значение как текущее без дополнительных обработок
        if (_WinSum >= m_TotalWinSum)
        {
            // Reaching or passing the total prints the exact total and ends the recursion. A total
            // of 0 stops on the first call.
            FeatureWinValueText.text = m_TotalWinSum.ToString();
            return;
        }
        // иннаце устанавливаем текущий выигрыш как целочисленное значение
        string s = ((int)_WinSum).ToString();
        FeatureWinValueText.text = s;
        // Each step waits ShowWinTextTimeout / 200 (0.035 s by default) and adds 1% of the total.
        // The count-up therefore takes about 100 steps, roughly half of ShowWinTextTimeout. For
        // example, a total of 500 goes 0, 5, 10, … 500 over about 3.5 s.
        float DeltaTime = ShowWinTextTimeout / 200.0f;
        // и обновляем константу общего выигрыша с небольшим смещением
        StartCoroutine(DelayAction(DeltaTime, () =>
        {
            SetFeatureWinText(_WinSum + m_TotalWinSum / 100.0f);
        }));
    }

    // ==================================
    /// <summary>
    /// Обработчик отображения панели на сцене
    /// </summary>
    private void OnPanelShowed()
    {
        // если это последнее бонусное вращение, то показываем конечный результат
        if (m_IsFinish)
        {
            // Finish timeline from the moment the panel is in place, with defaults: the count-up
            // runs for about 3.5 s. At 4 s the bonus groups fade out and the base UI fades in. At
            // 6 s the reels switch back with SetCurrentReel(false). At 7 s the timer in Update
            // hides the panel.
            ShowFeatureWinText();
            // скрываем бонусную панель
            StartCoroutine(DelayAction(HideBonusPanelDelay, () =>
            {
                // завершаем бонусную игру
                StartCoroutine(DelayAction(2, () =>
                {
                    m_SlotMachine.SetCurrentReel(false);
                    
                }));
                // BaseUIGroup is activated before its fade-in is played, since an Animator on an
                // inactive object does not play.
                BaseUIGroup.SetActive(true);
                BonusBackgroundGroup.GetComponent<Animator>().PlayInFixedTime("BackgroungFadeOut");
                BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIAnimFadeOut");
                BaseUIGroup.GetComponent<Animator>().PlayInFixedTime("BaseUIAnimFadeIn");
                // запускаем расчёт турнирных очков за бонусную игру
		        if(m_SlotMachine.m_IsTournamentActive)
                {
                    m_SlotMachine.m_TournamentGame.SetUIVisible(true, true);
                }
            }));
        }
        // иначе если бонусная игра активна, то запускаем на вывод листа символом
        else if (m_IsActive)
            ShowSelectedIcon();
        // иначе (бонус ещё не достигнут, а панель полностьб настроена) запускаем на открытие книги
        else
            OpenBook();
    }

    // ==================================
    /// <summary>
    /// Обработчик сокрытия панели со сцены
    /// </summary>
    private void OnPanelHided()
    {
        // Background audio restarts here only after the first-entry panel leaves. LoadGame starts
        // it directly instead.
        if (!m_IsActive && !m_IsFinish)
        {
            BonusBackgroundGroup.GetComponent<AudioSource>().Play();
        }
        // возвращаем панель в неактивное состояние
        m_SlotMachine.OnHidedBonusPanel(m_IsActive, m_IsFinish);
        // BonusUIGroup is turned off only at the finish, and only after the slot machine has been
        // told the panel is gone.
        if(m_IsFinish)
        {
            BonusUIGroup.SetActive(false);
        }
    }

    // ==================================
    /// <summary>
    /// Обработчик сокрытия части панели со сцены в связи с заверешением процесса анимации открытия книги
    /// </summary>
    private void OnOpenedBook()
    {
        // завершаем поцесс открытия бонусной книги
        m_IsNeedOpenBook = false;
        // обнуляем счётчик времени открытия книги
        m_BookTime = 0;
        // запускаем процесс вывода бонусного символа
        SelectIcon();
    }

    // ==================================
    /// <summary>
    /// Обработчик сокрытия части панели со сцены в связи с заверешением процесса выбора символа
    /// </summary>
    private void OnSelectedIcon()
    {
        // завершаем поцесс выбора бонусного символа
        m_IsNeedSelectIcon = false;
        // обнуляем счётчик времени для выбора символа
        m_SelectIconTime = 0;
        // отображаем иконку выбранного символа в аплэе
        CSymbolBookOfAztec Symbol = AllIcons[m_SelectedIconIndex];
        IconImage.sprite = Symbol.GetBonusIconOnHUD();
        IconImage.gameObject.SetActive(true);
        // определяем количество линий символов на барабанах
        int Count = m_SlotMachine.GetReelsCount();
        // отображаем информацию о количестве выигрыша за выбранный символ для HUD
        int n = 0;
        // PayDataValueTexts[i] holds the payout for a line of Count − i symbols. For example, with
        // 5 reels slot 0 is five of a kind, slot 1 is four, and so on. A length with a negative
        // cost leaves its slot hidden by HideUI, so shown slots are not packed together.
        for (int i = 0; i < PayDataValueTexts.Count; i++)
        {
            int Cost = Symbol.GetCost(Count - i);
            if (Cost < 0)
                continue;
            // The amount shown is the table cost multiplied by the current bet.
            PayDataValueTexts[i].text = (Cost * m_SlotMachine.GetBet()).ToString();
            PayDataValueTexts[i].gameObject.SetActive(true);
            n++;
        }
        // отображаем количество линий символов для которых выигрывает символ на барабанах
        PayLabel_x3.SetActive(n == 3);
        // n is the number of paying lengths. The x3 or x4 label and its animation appear only when
        // n is 3 or 4; any other count shows neither.
        PayLabel_x4.SetActive(n == 4);
        if(n == 3)
        {
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIShowPayLabelX3");
        }
        if (n == 4)
        {
            BonusUIGroup.GetComponent<Animator>().PlayInFixedTime("BonusUIShowPayLabelX4");
        }

        // обновляем спрайт для панели в аплэе
        Panel.GetComponent<SpriteRenderer>().sprite = PanelSelected;
        // сохраняем тип выбранного символа как тип бонусного символа
        m_SlotMachine.SetBonusIconType(Symbol.GetSymbolType());
        // запускаем процесс сохранения выбранного символа с аплэя
        ShowSelectedIcon();
        // Запускаем воспризведение звука для Символа
        m_Audio.PlayOneShot(SelectedIcons);
    }

    // ==================================
    /// <summary>
    /// Обработчик сокрытия части панели со сцены в связи с заверешением процесса сохранения выбранного символа
    /// </summary>
    private void OnShowedSelectedIcon()
    {
        // завершаем поцесс выбора бонусного символа
        m_IsNeedShowSelectedIcon = false;
        // обнуляем счётчик времени для сохранения символа
        m_ShowSelectedIconTime = 0;
        // переходим к событию частичного сокрытия панели
        HidePanel();
    }

    // ==================================
    /// <summary>
    /// Обработчик сокрытия части панели со сцены в связи с заверешением процесса вывода информации
    /// </summary>
    private void OnShowedFeatureWinText()
    {
        // завершаем поцесс вывода информации
        m_IsNeedShowWinText = false;
        // обнуляем счётчик времени для сохранения символа
        m_ShowWinTextTime = 0;
        // переходим к событию частичного сокрытия панели
        HidePanel();
    }

    // ==================================
    /// <summary>
    /// Скрывает информацию о бонусе со сцены
    /// </summary>
    private void HideUI()
    {
        // HideUI leaves FreeGamesText, MoreFreeGamesText, FeatureWinText, BookAnim and
        // SelectedIcon alone; those are set in ShowPanel(bool, bool).
        foreach (TextMeshProUGUI PayDataValueText in PayDataValueTexts)
            PayDataValueText.gameObject.SetActive(false);
        FeatureWinValueText.gameObject.SetActive(false);
        PayLabel_x3.SetActive(false);
        PayLabel_x4.SetActive(false);
    }

    // ==================================
    /// <summary>
    /// Позволяет вызвать указанный делегат с указанной задежкой
    /// </summary>
    /// <param name="_DeltaTime">Задержка</param>
    /// <param name="_Callback">Делегат на вызов</param>
    /// <returns>Корун-объект</returns>
    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
        // WaitForSeconds follows Time.timeScale. Coroutines started here end without calling
        // _Callback if this GameObject is deactivated first.
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }
}
