/*
 * Builds one reel column of symbol clones and passes spin commands on to them. Init places the
 * reel and clones BaseSymbols. StartSpin, СontinueSpin, StopSpin and MoveOn then forward to every
 * symbol in m_Symbols. FillDatainReel fills BaseSymbols by matching prefixes among nearby objects,
 * so it only affects reels initialised after it runs.
 */
using UnityEngine;

public class CReelRamses2 : MonoBehaviour
{
    public CSymbolRamses2[] BaseSymbols;
    public string[] PrefixSymbols;

    [HideInInspector]
    public CSymbolRamses2[] m_Symbols;

    private CSlotMachineRamses2 m_SlotMachine;
    private int SymbolShiftedOnMove = 44;

    /// <summary>
    /// Centres the reels on x = 0: with 5 reels, (index - 2) times the cell width puts reel 0 two
    /// cells left and reel 4 two cells right. With 10 symbols difInd is -5, so the clones sit from
    /// -5 to +4 cells, and each receives cellSize.y * 5 and cellSize.y * -5 as its two Init bounds.
    /// </summary>
    public void Init(CSlotMachineRamses2 _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;
        Vector2 cellSize = m_SlotMachine.GetCellSize();
        int ReelsCount = m_SlotMachine.GetReelsCount();
        transform.position = new Vector3((_ReelIndex - ReelsCount / 2) * cellSize.x, transform.position.y, transform.position.z);
        int symbolsCount = BaseSymbols.GetLength(0);
        int difInd = -symbolsCount / 2;
        m_Symbols = new CSymbolRamses2[symbolsCount];
        for (int i = 0; i < symbolsCount; i++)
        {
            var symbol = Instantiate<CSymbolRamses2>(BaseSymbols[i]);
            symbol.Init(m_SlotMachine, _ReelIndex, cellSize.y * (symbolsCount + difInd), cellSize.y * difInd);
            symbol.SetPosition(new Vector2(transform.position.x, (i + difInd) * cellSize.y));
            symbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i] = symbol;
        }
    }

    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (var symbol in m_Symbols)
        {
            symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }
        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (var symbol in m_Symbols)
        {
            symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach (var symbol in m_Symbols)
        {
            symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index)
    {
        foreach (var symbol in m_Symbols)
        {
            symbol.MoveOn(_Index);
        }
    }

    /// <summary>
    /// Finds a scatter whose reel index, minus 44 and the random offset, falls in 0 to SymbolsCount
    /// - 1, and returns that value plus one. The first such scatter in m_Symbols order wins. For
    /// example, a scatter at index 50 with offset 4 gives 2 and returns 3 when SymbolsCount is
    /// above 2. With no such scatter, the random offset comes back unchanged.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (var symbol in m_Symbols)
        {
            if (symbol.GetSymbolType() == ESymbolTypeRamses2.ST_SCATTER)
            {
                int index = symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if(index >=0 && index < CSlotMachineBase.SymbolsCount)
                {
                    return index + 1;
                }
            }
        }
        return _RandomizeMoveIndex;
    }

    /// <summary>
    /// Searches every active CSymbolRamses2 under the reel's parent, including those on other
    /// reels, and stores the first whose Prefix matches each PrefixSymbols entry. A prefix with no
    /// match logs an error and leaves that BaseSymbols slot as it was. BaseSymbols needs at least
    /// as many slots as PrefixSymbols.
    /// </summary>
    public void FillDatainReel()
    {
        CSymbolRamses2[] symbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolRamses2>();
        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolRamses2 symbol = null;
            for (int j = 0; j < symbols.Length; j++)
            {
                if (symbols[j].Prefix == PrefixSymbols[i])
                {
                    symbol = symbols[j];
                    break;
                }
            }
            if (symbol != null)
            {
                BaseSymbols[i] = symbol;
            }
            else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }
    }
}
