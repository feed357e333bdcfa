using UnityEngine;

/// <summary>
/// One reel column. It builds its symbols from BaseSymbols in Init and forwards each spin command
/// to every symbol.
/// </summary>
public class CReelBookOfAztec : MonoBehaviour
{
    // ссылка на объект автомата
    private CSlotMachineBookOfAztec m_SlotMachine;
    // список символов - префиксы для выбора символов из уже доступных
    public string[] PrefixSymbols;
    // список символов, которые нужно использовать
    [HideInInspector]
    public CSymbolBookOfAztec[] m_Symbols;

    // список базовых символов (устанваливаются для каждого индивидуального символа в поле Unity "Base Symbols")
    public CSymbolBookOfAztec[] BaseSymbols;
    // число символов, на которое будет сдвигаться символов, элемент у верхней границы пайплана, согласно расчитанной комбинации
    private int SymbolShiftedOnMove = 44;

    // ==================================
    /// <summary>
    /// Инициализирует действия на барабане
    /// </summary>
    /// <param name="_SlotMachine">Ссылка на объект автомата</param>
    /// <param name="_ReelIndex">Индекс вращаемого барабана</param>
    public void Init(CSlotMachineBookOfAztec _SlotMachine, int _ReelIndex)
    {
        // запоминаем ссылку на объект автомата
        m_SlotMachine = _SlotMachine;
        // определяем размер барабана
        Vector2 ReelSize = m_SlotMachine.GetCellSize();
        // определяем, построчную верстку для барабана
        int ReelsCount = m_SlotMachine.GetReelsCount();
        // Reels are placed around x = 0 in cell widths. With 5 reels, ReelsCount / 2 is 2, so
        // indices 0..4 sit at −2..2 cells.
        transform.position = new Vector3((_ReelIndex - ReelsCount / 2) * ReelSize.x, transform.position.y, transform.position.z);
        // создаём символы на всех ровнях указанного барабана
        int SymbolCount = BaseSymbols.GetLength(0);
        // Symbols are stacked starting Shift cells from the centre. For example, 45 symbols give
        // Shift −22, positions −22h..22h, a wrap start of 23h and a finish of −22h. The wrap span
        // is then exactly 45 cells, one per symbol.
        int Shift = -SymbolCount / 2;
        m_Symbols = new CSymbolBookOfAztec[SymbolCount];
        for (int i = 0; i < SymbolCount; i++)
        {
            // создаем символ
            CSymbolBookOfAztec Symbol = Instantiate(BaseSymbols[i]);
            // устанавливаем его параметры
            Symbol.Init(m_SlotMachine, _ReelIndex, ReelSize.y * (SymbolCount + Shift), ReelSize.y * Shift);
            // устанавливаем позицию символа
            Symbol.SetPosition(new Vector2(transform.position.x, (i + Shift) * ReelSize.y));
            // делаем создавший объект потомком указанного барабана
            Symbol.GetComponent<Transform>().SetParent(transform);
            // запоминаем символ в списке
            m_Symbols[i] = Symbol;
        }
    }

    // ==================================
    /// <summary>
    /// Запускает вращение символа на указанном барабане
    /// </summary>
    /// <param name="_MaxSpinTime">Максимальное время вращения барабана</param>
    /// <param name="_ScrollSpeed">Скорость вращения</param>
    /// <param name="_SpinDelay">Задержка вращения</param>
    /// <param name="_RandomIndex">Случайный индекс.  Результат выпадет по нему</param>
    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        // для каждого символа
        foreach (CSymbolBookOfAztec Symbol in m_Symbols)
        {
            // заставляем его прокрутиться несколько раз и потом остановиться
            Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }
        // возвращаем количество символов, установленных на барабане
        return m_Symbols.Length;
    }

    // ==================================
    /// <summary>
    /// Продлевает вращение символов на барабане
    /// </summary>
    /// <param name="_ScrollTime">Дополнительное время вращения барабана</param>
    /// <param name="_ScrollSpeed">Скорость вращения</param>
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolBookOfAztec Symbol in m_Symbols)
        {
            Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    // ==================================
    /// <summary>
    /// Позволяет вызвать остановку вращения барабана
    /// </summary>
    public void StopSpin()
    {
        // для каждого символа
        foreach (CSymbolBookOfAztec Symbol in m_Symbols)
        {
            // вызываем команду на остановку вращения
            Symbol.StopSpin();
        }
    }

    // ==================================
    /// <summary>
    /// Устанавливает указанный символа на указанный барабан
    /// </summary>
    /// <param name="_Index">Индекс вращаемого символа</param>
    public void MoveOn(int _Index)
    {
        // для каждого символа
        foreach (CSymbolBookOfAztec Symbol in m_Symbols)
        {
            // перемещаем символ на указанный индекс
            Symbol.MoveOn(_Index);
        }
    }

    // ==================================
    /// <summary>
    /// Возвращает, сколько перепрыгнуть символов, чтобы не учитывался Scatter
    /// </summary>
    /// <param name="_RandomizeMoveIndex">Выбранный индекс символа</param>
    /// <returns>Расчитанный индекс</returns>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        // This returns one more than the value for the first ST_WILD, in m_Symbols order, whose
        // GetIndexOnReel() − SymbolShiftedOnMove − _RandomizeMoveIndex falls in 0..SymbolsCount −
        // 1. When none does, _RandomizeMoveIndex is returned unchanged.
        foreach (CSymbolBookOfAztec Symbol in m_Symbols)
        {
            if (Symbol.GetSymbolType() == ESymbolTypeBookOfAztec.ST_WILD)
            {
                int Result = Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (0 <= Result && Result < CSlotMachineBase.SymbolsCount)
                    return Result + 1;
            }
        }
        return _RandomizeMoveIndex;
    }

    // ==================================
    // Заполняем указанный барабан префабами символов
    public void FillDatainReel()
    {
        // находим все символы, находящиеся на сцене
        CSymbolBookOfAztec[] AllSymbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolBookOfAztec>();
        // Matching is by Prefix among all CSymbolBookOfAztec under the parent, and the first match
        // wins. BaseSymbols must already have at least PrefixSymbols.Length entries. An unmatched
        // prefix only logs an error and leaves that entry as it was.
        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            // ищем префаб для указанного префикса
            CSymbolBookOfAztec Symbol = null;
            for (int j = 0; j < AllSymbols.Length; j++)
            {
                if (AllSymbols[j].Prefix == PrefixSymbols[i])
                {
                    Symbol = AllSymbols[j];
                    break;
                }
            }
            // если префаб существует заполняем ссылку на префаб
            if (Symbol != null)
                BaseSymbols[i] = Symbol;
            else
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
        }
    }
}
