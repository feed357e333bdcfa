/*
 * Builds and drives one reel. Init places the reel horizontally by its index and instantiates a
 * copy of each BaseSymbols entry in a vertical column around zero. The spin, continue, stop and
 * MoveOn calls then forward to every created symbol. Init must run first because it creates
 * m_Symbols. FillDatainReel can refill BaseSymbols by prefix from symbols found under the parent.
 */
using UnityEngine;




public class CReelPharaohsRing : MonoBehaviour 
{
    public CSymbolPharaohsRing[] BaseSymbols;                               // Список базовых символов
    public string[] PrefixSymbols;                                          // Список префиксов символов для выбора базовых в префабе

    [HideInInspector]
    public CSymbolPharaohsRing[] m_Symbols;                                      // Массив символов ролика

    CSlotMachinePharaohsRing m_SlotMachine;                                     // Ссылка на слот-машину, к которой пренадлежит ролик

    /// <summary>
    /// Subtracted from a wild symbol's reel index in GetSpinOffsetWithoutScatter.
    /// </summary>
    int SymbolShiftedOnMove = 44; // кол-во сдвинувшихся символов на 1-ом месте

    // Инициализация
    public void Init(CSlotMachinePharaohsRing _SlotMachine, int _ReelIndex)
    {       
        m_SlotMachine = _SlotMachine;       
        Vector2 CellSize = m_SlotMachine.GetCellSize(); 	// Получение размера ячейки для символа

        int ReelsCount = m_SlotMachine.GetReelsCount();     // Количество роликов
        // Integer division centres the reels: with 5 reels, index 0 sits at -2 cell widths, index
        // 2 at 0 and index 4 at 2.
        transform.position = new Vector3((_ReelIndex - ReelsCount / 2) * CellSize.x, transform.position.y, transform.position.z);

        int SymbolCount = BaseSymbols.GetLength(0);
        // Negating before dividing truncates toward zero: 10 symbols give -5, and 9 give -4.
        int MinusCountIn2 = -SymbolCount / 2;

        m_Symbols = new CSymbolPharaohsRing[SymbolCount];

        for (int i = 0; i < SymbolCount; i++)
        {
            CSymbolPharaohsRing NewSymbol = Instantiate(BaseSymbols[i]);
            // The third and fourth arguments are SymbolCount cells apart; for 10 symbols they are
            // 5 and -5 cell heights.
            NewSymbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolCount + MinusCountIn2), CellSize.y * MinusCountIn2);
            // Symbol i sits at (i + MinusCountIn2) cells, so with 10 symbols the column runs
            // upward from -5 to 4 cell heights.
            NewSymbol.SetPosition(new Vector2(transform.position.x, (i + MinusCountIn2) * CellSize.y));
            NewSymbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i] = NewSymbol;
        }

    }

    // Запуск кручения барабана
    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex) 
    {
        foreach (CSymbolPharaohsRing Symbol in m_Symbols) 
        {
            Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        // Returns the number of symbols set spinning.
        return m_Symbols.Length;
    }

    // Продолжение кручения барабана
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed) 
    {
        foreach (CSymbolPharaohsRing Symbol in m_Symbols) 
        {
            Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    // Остановка кручения барабана
    public void StopSpin() 
    {
        foreach (CSymbolPharaohsRing Symbol in m_Symbols) 
        {
            Symbol.StopSpin();
        }
    }

    // Сразу перемещаем символы ролика на указанный индекс
    public void MoveOn(int _Index) 
    {
        foreach (CSymbolPharaohsRing _Symbol in m_Symbols)
        {
            _Symbol.MoveOn(_Index);
        }
    }

    // Получение смещения без учёта scatter-символов
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (CSymbolPharaohsRing _Symbol in m_Symbols)
        {
            if (_Symbol.GetSymbolType() == ESymbolTypePharaohsRing.ST_WILD) 
            {
                // For example, a wild at reel index 50 with _RandomizeMoveIndex 3 gives an Offset
                // of 3, and if that is below SymbolsCount the method returns 4. The first wild in
                // array order that lands in range wins; otherwise the input index is returned
                // unchanged.
                int Offset = _Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (Offset >= 0 && Offset < CSlotMachineBase.SymbolsCount)      // кол-во символов на 1 барабане
                {
                    return Offset + 1;
                }
            }
        }

        return _RandomizeMoveIndex;
    }

    // Отладочный метод, который заполняет ролик тем, что было проставлено в настройках
    public void FillDatainReel()
    {
        // Searches the parent and all its descendants, so symbols under sibling objects are found
        // too; inactive objects are skipped by this call.
        CSymbolPharaohsRing[] SlotSymboles = gameObject.transform.parent.GetComponentsInChildren<CSymbolPharaohsRing>();	// Находим все верхние символы
        for (int i = 0; i < PrefixSymbols.Length; i++) 
        {
            CSymbolPharaohsRing FoundSymbol = null;
            for (int j = 0; j < SlotSymboles.Length; j++) 
            {
                // The first match wins, and later symbols with the same prefix are ignored.
                if (SlotSymboles[j].Prefix == PrefixSymbols[i]) 
                {
                    FoundSymbol = SlotSymboles[j];
                    break;
                }
            }
            if (FoundSymbol != null) 
            {
                BaseSymbols[i] = FoundSymbol;
            }
            else 
            {
                // An unmatched prefix leaves the existing BaseSymbols entry in place.
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }
    }
}
