/*
 * Builds and drives one reel of symbol instances. Init centres the reel by its index, instantiates
 * each BaseSymbols prefab and stacks the copies one cell apart around y = 0. Every copy gets the
 * same wrap bounds. Spin commands are forwarded to every symbol. GetSpinOffsetWithoutScatter
 * chooses a jump distance from a scatter's position, and FillDatainReel fills BaseSymbols from
 * scene symbols by prefix.
 */
using UnityEngine;

public class CReelDolphinAndPearlsDeluxe : MonoBehaviour
{
    public CSymbolDolphinAndPearlsDeluxe[] BaseSymbols;
    public string[] PrefixSymbols;
    private CSlotMachineDolphinAndPearlsDeluxe m_SlotMachine;
    [HideInInspector]
    public CSymbolDolphinAndPearlsDeluxe[] m_Symbols;
    private int SymbolShiftedOnMove = 44;

    public void Init(CSlotMachineDolphinAndPearlsDeluxe _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;
        Vector2 cellSize = m_SlotMachine.GetCellSize();
        int reelsCount = m_SlotMachine.GetReelsCount();
        
        // Integer division centres the reels: with 5 reels, 5/2 = 2, so reel 0 sits 2 cells left,
        // reel 2 at x = 0 and reel 4 2 cells right.
        transform.position = new Vector3((_ReelIndex - (reelsCount / 2)) * cellSize.x, transform.position.y, transform.position.z);

        int symbolsCount = BaseSymbols.GetLength(0);
        // With 10 symbols, currStep is -5, symbols sit at -5 to 4 cells, and the bounds are 5 and
        // -5 cells, so the wrap range equals the whole stack and it loops seamlessly.
        int currStep = -symbolsCount / 2;

        m_Symbols = new CSymbolDolphinAndPearlsDeluxe[symbolsCount];

        for (int i = 0; i < symbolsCount; ++i)
        {
            CSymbolDolphinAndPearlsDeluxe symbol = Instantiate(BaseSymbols[i]);
            symbol.Init(m_SlotMachine, _ReelIndex, cellSize.y * (symbolsCount + currStep), cellSize.y * currStep);
            symbol.SetPosition(new Vector2(transform.position.x, (i + currStep) * cellSize.y));
            symbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i] = symbol;
        }        
    }

    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {   
        foreach (CSymbolDolphinAndPearlsDeluxe symbol in m_Symbols)
        {
            symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        // Returns how many symbols were told to spin.
        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolDolphinAndPearlsDeluxe symbol in m_Symbols)
        {   
            symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach (CSymbolDolphinAndPearlsDeluxe symbol in m_Symbols)
        {
            symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index)
    {
        foreach (CSymbolDolphinAndPearlsDeluxe symbol in m_Symbols)
        {
            symbol.MoveOn(_Index);
        }
    }


    /// <summary>
    /// For the first scatter whose index minus 44 minus the given offset falls in [0,
    /// SymbolsCount), returns that value plus one; otherwise returns the offset unchanged. E.g.
    /// index 50 and offset 2 give 4, returned as 5 if SymbolsCount is 5.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (CSymbolDolphinAndPearlsDeluxe symbol in m_Symbols)
        {
            if(symbol.GetSymbolType() == ESymbolTypeDolphinAndPearlsDeluxe.ST_SCATTER)
            {
                int anotherRandomIndex = symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if(anotherRandomIndex >= 0 && anotherRandomIndex < CSlotMachineBase.SymbolsCount)
                {
                    return (anotherRandomIndex+1);
                }
            }
        }
        return _RandomizeMoveIndex;
    }

    public void FillDatainReel()
    {
        // Searches every symbol under the reel's parent; the first with a matching Prefix fills
        // slot i, and an unmatched prefix leaves the slot as it was and logs an error. BaseSymbols
        // must be at least as long as PrefixSymbols.
        CSymbolDolphinAndPearlsDeluxe[] tempSymbol = gameObject.transform.parent.GetComponentsInChildren<CSymbolDolphinAndPearlsDeluxe>();
        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolDolphinAndPearlsDeluxe symbol = null;
            for (int j = 0; j < tempSymbol.Length; j++)
            {
                if (tempSymbol[j].Prefix == PrefixSymbols[i])
                {
                    symbol = tempSymbol[j];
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
