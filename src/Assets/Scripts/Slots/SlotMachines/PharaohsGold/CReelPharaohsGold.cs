/*
 * Builds one Pharaoh's Gold reel as a vertical column of symbol instances and passes spin commands
 * on to each of them. Init places the reel by its index and instantiates BaseSymbols, which
 * FillDatainReel can fill beforehand by matching prefixes. The other methods loop over the created
 * symbols in array order.
 */
using UnityEngine;

public class CReelPharaohsGold : MonoBehaviour
{
    public CSymbolPharaohsGold[] BaseSymbols;
    public string[] PrefixSymbols;

    private CSlotMachinePharaohsGold m_SlotMachine;

    [HideInInspector]
    public CSymbolPharaohsGold[] m_Symbols;
    private int SymbolShiftedOnMove = 44;

    // Инициализация
    public void Init(CSlotMachinePharaohsGold _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;
        Vector2 cellSize = m_SlotMachine.GetCellSize();
        int reelsCount = m_SlotMachine.GetReelsCount();
        // Integer division centres the reels: with 5 reels, index 0 sits at -2 cells and index 2
        // at 0.
        transform.position = new Vector3((_ReelIndex - reelsCount/2) * cellSize.x, transform.position.y, transform.position.z);

        int count = BaseSymbols.GetLength(0);
        // Symbols are laid out upward from startIndex, and the wrap bounds span exactly count
        // cells. Example: 10 symbols with cell height 1 sit at Y -5 to 4, with bounds 5 and -5.
        int startIndex = -count/2;
        m_Symbols = new CSymbolPharaohsGold[count];
        for (int i = 0; i < count; i++)
        {
            CSymbolPharaohsGold symbol = Instantiate(BaseSymbols[i]);
            symbol.Init(m_SlotMachine, _ReelIndex, cellSize.y * ((float)count + startIndex), cellSize.y * ((float)startIndex));
            symbol.SetPosition(new Vector2(transform.position.x, (i + startIndex) * cellSize.y));
            symbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i] = symbol;
        }
    }

    // Запуск скролла барабана
    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (CSymbolPharaohsGold item in m_Symbols)
        {
            item.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        // Returns how many symbols were started.
        return m_Symbols.Length;
    }

    // Продолжить вращение
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolPharaohsGold item in m_Symbols)
        {
            item.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    // Остановить барабан
    public void StopSpin()
    {
        foreach (CSymbolPharaohsGold item in m_Symbols)
        {
            item.StopSpin();
        }
    }

    // Сдвинуть символы барабана на _Index ячеек
    public void MoveOn(int _Index)
    {
        foreach (CSymbolPharaohsGold item in m_Symbols)
        {
            item.MoveOn(_Index);
        }
    }

    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach(CSymbolPharaohsGold item in m_Symbols)
        {
            if (item.GetSymbolType() == ESymbolTypePharaohsGold.ST_SCATTER)
            {
                // Only the first scatter, in array order, whose computed value falls in [0,
                // SymbolsCount) is used, and that value plus one is returned. With no such
                // scatter, the input index comes back unchanged.
                int cornSymbseScatter = item.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (cornSymbseScatter >= 0 && cornSymbseScatter < CSlotMachineBase.SymbolsCount)
                    return cornSymbseScatter + 1;
            }
        }
        return _RandomizeMoveIndex;
    }

    // Заполняем массив с элементами
    public void FillDatainReel()
    {
        // Searches every symbol under the reel's parent; GetComponentsInChildren skips inactive
        // objects by default. BaseSymbols must be at least as long as PrefixSymbols, and a missing
        // prefix leaves its slot unchanged and logs an error.
        CSymbolPharaohsGold[] mass = gameObject.transform.parent.GetComponentsInChildren<CSymbolPharaohsGold>();

        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolPharaohsGold symbol = null;
            for (int j = 0; j < mass.Length; j++)
            {
                if (mass[j].Prefix == PrefixSymbols[i])
                {
                    symbol = mass[j];
                    break;
                }
            }
            if (symbol != null)
                BaseSymbols[i] = symbol;
            else
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
        }
    }
}
