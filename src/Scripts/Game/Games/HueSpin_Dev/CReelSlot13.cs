/*
 * Builds one reel column. It places the reel horizontally by its index and instantiates each
 * prefab in BaseSymbols as a vertically centred stack. It then passes spin, stop and move commands
 * on to every symbol. Init must run before any other call, because it creates m_Symbols.
 * FillDatainReel fills BaseSymbols by matching PrefixSymbols against the Prefix of symbols under
 * the reel's parent.
 */
using System;
using UnityEngine;

public class CReelSlot13 : MonoBehaviour
{
    // PRIVATE DATA

    private CSlotMachineSlot13 m_SlotMachine;
    /// <summary>
    /// Cell shift subtracted from a scatter's index in GetSpinOffsetWithoutScatter.
    /// </summary>
    private int SymbolShiftedOnMove = 44;

    // PUBLIC DATA

    public CSymbolSlot13[] BaseSymbols;
    public string[] PrefixSymbols;
    [HideInInspector] public CSymbolSlot13[] m_Symbols;

    // PUBLIC FUNCTION    

    public void Init(CSlotMachineSlot13 _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;

        Vector2 CellSize = m_SlotMachine.GetCellSize();
        int ReelsCount = m_SlotMachine.GetReelsCount();

        // Integer division centres the reels. With 5 reels, index 0 sits 2 cells left, index 2 at
        // the centre and index 4 at 2 cells right.
        transform.position = new Vector3((_ReelIndex - ReelsCount / 2) * CellSize.x,
                                         transform.position.y,
                                         transform.position.z);

        int SymbolsCount = BaseSymbols.GetLength(0);
        // With 6 symbols, OffsetIndex is -3, so the rows span -3 to 2 cells. Each symbol gets a
        // wrap start of +3 cells and a wrap finish of -3 cells.
        int OffsetIndex = -SymbolsCount / 2;        

        m_Symbols = new CSymbolSlot13[SymbolsCount];

        for (int Index = 0; Index < SymbolsCount; Index++)
        {
            CSymbolSlot13 Symbol = Instantiate(BaseSymbols[Index]);
            Symbol.Init(m_SlotMachine,
                        _ReelIndex,
                        CellSize.y * (SymbolsCount + OffsetIndex),                        
                        CellSize.y * OffsetIndex);

            Symbol.SetPosition(new Vector2(transform.position.x, (Index + OffsetIndex) * CellSize.y));
            Symbol.GetComponent<Transform>().SetParent(transform);

            m_Symbols[Index] = Symbol;
        }
    }

    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (CSymbolSlot13 Symbol in m_Symbols)
        {
            Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        // Number of symbols started.
        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolSlot13 Symbol in m_Symbols)
        {
            Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach (CSymbolSlot13 Symbol in m_Symbols)
        {
            Symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index)
    {
        foreach (CSymbolSlot13 Symbol in m_Symbols)
        {
            Symbol.MoveOn(_Index);
        }
    }

    /// <summary>
    /// Returns Offset+1 for the first scatter whose index minus 44 minus the given index lands in
    /// 0..SymbolsCount-1. Otherwise it returns the given index unchanged. Example: a scatter at
    /// index 50 and an input of 3 give 50-44-3 = 3, which returns 4 if SymbolsCount exceeds 3.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (CSymbolSlot13 Symbol in m_Symbols)
        {
            if (Symbol.GetSymbolType() == ESymbolTypeSlot13.ST_SCATTER)
            {
                int ScatterIndex = Symbol.GetIndexOnReel();

                int Offset = ScatterIndex - SymbolShiftedOnMove - _RandomizeMoveIndex;

                if (Offset >= 0 && Offset < CSlotMachineBase.SymbolsCount)
                {
                    return Offset + 1;
                }
            }
        }

        return _RandomizeMoveIndex;
    }

    public void FillDatainReel()
    {
        // Finds every CSymbolSlot13 under the reel's parent, and the first one with a matching
        // Prefix wins. BaseSymbols must be at least as long as PrefixSymbols. An unmatched slot
        // keeps its old value, and an error is logged.
        CSymbolSlot13[] AllSymbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolSlot13>();

        for (var i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolSlot13 Symbol = null;
            for (var j = 0; j < AllSymbols.Length; j++)
            {
                if (AllSymbols[j].Prefix == PrefixSymbols[i])
                {
                    Symbol = AllSymbols[j];
                    break;
                }
            }
            if (Symbol != null)
            {
                BaseSymbols[i] = Symbol;
            }
            else Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
        }
    }

} // End of CReelSlot13
