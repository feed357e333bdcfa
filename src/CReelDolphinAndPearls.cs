/*
 * Builds one reel column of symbols and passes spin commands to every symbol in it. Init places
 * the reel horizontally by index around the centre. It then instantiates each BaseSymbols prefab
 * one cell apart, parented to the reel, and gives each symbol its wrap bounds. FillDatainReel
 * fills BaseSymbols by matching PrefixSymbols against the Prefix of symbols found under the reel's
 * parent.
 */
using UnityEngine;

public class CReelDolphinAndPearls : MonoBehaviour
{
    public CSymbolDolphinAndPearls[] BaseSymbols;
    public string[] PrefixSymbols;

    private CSlotMachineDolphinAndPearls m_SlotMachine;

    [HideInInspector]
    public CSymbolDolphinAndPearls[] m_Symbols;

    /// <summary>
    /// Fixed shift subtracted from a scatter's reel index in GetSpinOffsetWithoutScatter.
    /// </summary>
    private int SymbolShiftedOnMove = 44;

    public void Init(CSlotMachineDolphinAndPearls _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;
        Vector2 cellSize = m_SlotMachine.GetCellSize();
        int countReel = m_SlotMachine.GetReelsCount();
        // Example with 5 reels: countReel / 2 is 2, so reel indices 0 to 4 sit at -2 to 2 cells
        // from the centre.
        transform.position = new Vector3((_ReelIndex - countReel / 2) * cellSize.x, transform.position.y, transform.position.z);
        int countSymbols = BaseSymbols.GetLength(0);
        // Centres the stack: 8 symbols give startIndex -4, symbols at -4 to 3 cells, a wrap start
        // of 4 cells and a finish of -4 cells.
        int startIndex = -countSymbols / 2;
        m_Symbols = new CSymbolDolphinAndPearls[countSymbols];
        for (int symbolIndex = 0; symbolIndex < countSymbols; symbolIndex++)
        {
            CSymbolDolphinAndPearls symbol = Instantiate(BaseSymbols[symbolIndex]);
            symbol.Init(m_SlotMachine, _ReelIndex, cellSize.y * (countSymbols + startIndex), cellSize.y * startIndex);
            symbol.SetPosition(new Vector2(transform.position.x, (symbolIndex + startIndex) * cellSize.y));
            
            symbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[symbolIndex] = symbol;
        }
    }

    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (var symbol in m_Symbols)
        {
            symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }
        // Returns how many symbols were started.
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
    /// For each scatter, computes its reel index minus 44 minus the random offset; the first result
    /// in 0 to SymbolsCount-1 is returned plus one, otherwise the random offset comes back
    /// unchanged. Example: index 50, offset 3 gives 3 and returns 4 if SymbolsCount exceeds 3.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (var symbol in m_Symbols)
        {
            if (symbol.GetSymbolType() == ESymbolTypeDolphinAndPearls.ST_SCATTER)
            {
                int index = symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (index >= 0 && index < CSlotMachineBase.SymbolsCount)
                {
                    return index + 1;
                }
            }
        }
        return _RandomizeMoveIndex;
    }

    public void FillDatainReel()
    {
        // Searches every symbol under the reel's parent, so when prefixes repeat the first in
        // hierarchy order wins.
        CSymbolDolphinAndPearls[] allSymbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolDolphinAndPearls>();
        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolDolphinAndPearls foundSymbol = null;
            for(int j = 0; j < allSymbols.Length; j++)
            {
                if(allSymbols[j].Prefix == PrefixSymbols[i])
                {
                    foundSymbol = allSymbols[j];
                    break;
                }
            }
            // An unmatched prefix leaves that BaseSymbols slot unchanged and logs an error;
            // BaseSymbols must be at least as long as PrefixSymbols.
            if (foundSymbol != null)
            {
                BaseSymbols[i] = foundSymbol;
            }
            else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }
    }
}
