/*
 * Builds one reel column of symbols and forwards spin commands to each of them. Init places the
 * reel horizontally by its index, then instantiates every prefab in BaseSymbols as a child,
 * stacked vertically around the reel centre. StartSpin, СontinueSpin, StopSpin and MoveOn then
 * loop over the created m_Symbols. FillDatainReel fills BaseSymbols from sibling symbols by
 * prefix, so it has to run before Init to affect the created symbols.
 */
using UnityEngine;

public class CReelTreasuresOfCleopatra : MonoBehaviour
{    
    // public members
    public CSymbolTreasuresOfCleopatra[]       BaseSymbols;
    public string[]     PrefixSymbols;
    // private members
    private CSlotMachineTreasuresOfCleopatra    m_SlotMachine;
    [HideInInspector]
    public CSymbolTreasuresOfCleopatra[]        m_Symbols;

    /// <summary>
    /// Fixed offset subtracted from a scatter's reel index in GetSpinOffsetWithoutScatter.
    /// </summary>
    private int         SymbolShiftedOnMove = 44;
    
    // public methods
    public void Init(CSlotMachineTreasuresOfCleopatra _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;
        Vector2 CellSize = m_SlotMachine.GetCellSize();

        int ReelsCount = m_SlotMachine.GetReelsCount();
        // Reels are centred on x = 0 using the integer half of the reel count: with 5 reels, index
        // 0 sits at -2 cells and index 4 at +2 cells.
        transform.position = new Vector3((_ReelIndex - ReelsCount / 2) * CellSize.x, transform.position.y, transform.position.z);
        
        int SymbolsCount = BaseSymbols.GetLength(0);
        // Symbols are centred vertically as well: with 10 symbols HalfIndex is -5, so symbol i
        // sits at (i - 5) cells and the rows run from -5 to 4, and each symbol gets 5 cells as its
        // start bound and -5 cells as its finish bound.
        int HalfIndex = - SymbolsCount / 2;
        m_Symbols = new CSymbolTreasuresOfCleopatra[SymbolsCount];
        for (int i = 0; i < SymbolsCount; i++)
        {
            // Создаем новый символ
            CSymbolTreasuresOfCleopatra NewSymbol = Instantiate(BaseSymbols[i]) as CSymbolTreasuresOfCleopatra;
            NewSymbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsCount + HalfIndex), CellSize.y * (HalfIndex));
            
            // Проставляем его позиции
            NewSymbol.SetPosition(new Vector2(transform.position.x, (i + HalfIndex) * CellSize.y));

            // Проставляем родителей для символов
            NewSymbol.GetComponent<Transform>().SetParent(transform);

            // Записываем символ в список
            m_Symbols[i] = NewSymbol;
        }
    }

    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach(CSymbolTreasuresOfCleopatra Symbol in m_Symbols)
        {
            Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        // Returns how many symbols were started, one per entry in m_Symbols.
        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach(CSymbolTreasuresOfCleopatra Symbol in m_Symbols)
        {
            Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach(CSymbolTreasuresOfCleopatra Symbol in m_Symbols)
        {
            Symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index)
    {
        foreach (CSymbolTreasuresOfCleopatra Symbol in m_Symbols)
        {
            Symbol.MoveOn(_Index);
        }
    }

    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        // Only scatter symbols are checked, and the first one whose shifted index lands in
        // 0..SymbolsCount-1 decides the result.
        foreach (CSymbolTreasuresOfCleopatra Symbol in m_Symbols)
        {
            if(Symbol.GetSymbolType() != ESymbolTypeTreasuresOfCleopatra.ST_SCATTER)
            {
                continue;
            }

            // Example: a scatter at index 50 with _RandomizeMoveIndex 3 gives 50 - 44 - 3 = 3; if
            // that is below CSlotMachineBase.SymbolsCount the method returns 4, otherwise the next
            // scatter is tried, and if none fits the input is returned unchanged.
            int ScatterIndex = (Symbol.GetIndexOnReel() - SymbolShiftedOnMove) - _RandomizeMoveIndex;
            if (ScatterIndex >= 0 && ScatterIndex < CSlotMachineBase.SymbolsCount)
            {
                return ScatterIndex + 1;
            }
        }

        return _RandomizeMoveIndex;
    }

    public void FillDatainReel()
    {
        // Searches every symbol under the reel's parent, so a prefix can match a symbol on another
        // reel; for each prefix, the first match wins.
        CSymbolTreasuresOfCleopatra[] ListAllSymbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolTreasuresOfCleopatra>();

        for( int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolTreasuresOfCleopatra currentSymbol = null;
            for ( int j = 0; j < ListAllSymbols.Length; j++ )
            {
                if( ListAllSymbols[j].Prefix == PrefixSymbols[i])
                {
                    currentSymbol = ListAllSymbols[j];
                    break;
                }
            }
            if( currentSymbol != null)
            {
                // Entry i of BaseSymbols is overwritten, so BaseSymbols needs at least as many
                // entries as PrefixSymbols; when nothing matches, the old entry stays and an error
                // is logged.
                BaseSymbols[i] = currentSymbol;
                
            } else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }
    }
}
