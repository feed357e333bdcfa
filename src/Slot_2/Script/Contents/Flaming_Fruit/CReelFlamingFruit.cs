/*
 * Builds one reel column from the BaseSymbols prefabs. It places the column horizontally by reel
 * index and stacks one instance per prefab, centered on zero. Each symbol gets wrap bounds that
 * span the whole stack. Spin commands are passed to every symbol.
 */
using UnityEngine;

public class CReelFlamingFruit : MonoBehaviour
{
    public CSymbolFlamingFruit[] BaseSymbols;
    public string[] PrefixSymbols;

    CSlotMachineFlamingFruit m_SlotMachine;
    CSymbolFlamingFruit[] m_Symbols;
    int SymbolShiftedOnMove = 44;

    public void Init(CSlotMachineFlamingFruit _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;

        Vector2 cellSize = m_SlotMachine.GetCellSize();
        int reelsCount = m_SlotMachine.GetReelsCount();

        // Integer division centers the columns: with 5 reels, indices 0 to 4 land at -2 to 2 cell
        // widths.
        transform.position = new Vector3((_ReelIndex - reelsCount/2 ) * cellSize.x, transform.position.y, transform.position.z );

        int lenght = BaseSymbols.GetLength(0);
        // With 7 symbols, startIndex is -3. Symbols sit at -3 to 3 cells, with an upper bound of 4
        // cells and a lower bound of -3 cells, a span of exactly 7 cells.
        int startIndex = - lenght / 2;

        m_Symbols = new CSymbolFlamingFruit[lenght];

        for (int index = 0; index < lenght; ++index)
        {
            CSymbolFlamingFruit smb = Instantiate(BaseSymbols[index]);
            smb.Init(m_SlotMachine, _ReelIndex, cellSize.y * (lenght + startIndex), cellSize.y * startIndex);
            smb.SetPosition(new Vector2(transform.position.x, (index + startIndex) * cellSize.y));

            smb.GetComponent<Transform>().SetParent(transform);
            m_Symbols[index] = smb;
        }
    }

    public int StartSpin(float _MaxSpinTime,  float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (CSymbolFlamingFruit smb in m_Symbols)
        {
            smb.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        // Returns the number of symbols started.
        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolFlamingFruit smb in m_Symbols)
        {
            smb.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach (CSymbolFlamingFruit smb in m_Symbols)
        {
            smb.StopSpin();
        }
    }

    public void MoveOn(int _Index)
    {
        foreach (CSymbolFlamingFruit smb in m_Symbols)
        {
            smb.MoveOn(_Index);
        }
    }

    /// <summary>
    /// For the first scatter whose row, minus 44 and minus _RandomizeMoveIndex, falls in [0,
    /// SymbolsCount), returns that value plus 1. For example, row 50 with move 4 gives 2, which
    /// becomes 3. If no scatter qualifies, the move index comes back unchanged.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (CSymbolFlamingFruit smb in m_Symbols)
        {
            if (smb.GetSymbolType() == ESymbolTypeFlamingFruit.ST_SCATTER)
            {
                int index = smb.GetIndexOnReel()  - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (index >= 0 && index < CSlotMachineBase.SymbolsCount)
                {
                    return  index + 1;
                }
            } 
        }

        return _RandomizeMoveIndex;
    }

    /// <summary>
    /// Searches every symbol under the reel's parent and takes the first whose Prefix matches.
    /// BaseSymbols must be at least as long as PrefixSymbols, and slots with no match keep their
    /// old entry after an error is logged.
    /// </summary>
    public void FillDatainReel()
    {
        CSymbolFlamingFruit[] Symboles = gameObject.transform.parent.GetComponentsInChildren<CSymbolFlamingFruit>();
        for (int index = 0; index < PrefixSymbols.Length; index++)
        {
            CSymbolFlamingFruit Symbole = null;
            for (int j = 0; j < Symboles.Length; j++)
            {
                if (Symboles[j].Prefix == PrefixSymbols[index])
                {
                    Symbole = Symboles[j];
                    break;
                }
            }

            if (Symbole != null)
            {
                BaseSymbols[index] = Symbole;
            }
            else
            {
                UnityEngine.Debug.LogError("Не найден символ с префиксом "+PrefixSymbols[index]);
            }
        }
    }
}
