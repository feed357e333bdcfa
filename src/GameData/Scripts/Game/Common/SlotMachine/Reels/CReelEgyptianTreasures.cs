/*
 * Builds one reel column: it creates copies of its symbol prefabs, stacks them one cell apart
 * around the reel's centre, and passes each spin command on to every symbol. Init places the reel
 * by its index and must run before the spin calls. FillDatainReel fills BaseSymbols by matching
 * prefixes, and GetSpinOffsetWithoutScatter computes a spin offset from where a wild currently
 * sits.
 */
using UnityEngine;

//------------------------------------------------------------------------------
public class CReelEgyptianTreasures : MonoBehaviour
{
    public CSymbolEgyptianTreasures[]   BaseSymbols                 = null;
    [HideInInspector]
    public CSymbolEgyptianTreasures[]   m_Symbols                   = null;
    private CSlotMachineEgyptianTreasures    m_SlotMachine                   = null;
    public string[]                     PrefixSymbols               = null;
    /// <summary>
    /// Fixed cell shift used in GetSpinOffsetWithoutScatter.
    /// </summary>
    private int                         SymbolShiftedOnMove         = 44;
    //----------------------------------------------------------------------------
    public void Init(CSlotMachineEgyptianTreasures _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;

        Vector2 CellSize = m_SlotMachine.GetCellSize();
        int ReelsCount = m_SlotMachine.GetReelsCount();
        // Centres the row on x = 0; with 5 reels, reel 0 sits at (0 − 2) × cell width.
        transform.position = new Vector3((_ReelIndex - ReelsCount / 2) * CellSize.x, transform.position.y, transform.position.z);

        int Length = BaseSymbols.GetLength(0);
        // With 10 symbols TopBorder is −5, so symbol i is placed at (i − 5) × cell height, and
        // Init receives 5h and −5h as the column's bounds.
        int TopBorder = -Length / 2;
        m_Symbols = new CSymbolEgyptianTreasures[Length];

        for (int i = 0; i < Length; i++)
        {
            CSymbolEgyptianTreasures Symbol = (CSymbolEgyptianTreasures)Instantiate(BaseSymbols[i]);
            Symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (Length + TopBorder), CellSize.y * TopBorder);            
            Symbol.SetPosition(new Vector2(transform.position.x, (i + TopBorder) * CellSize.y));
            Symbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i] = Symbol;
        }        
    }
    //----------------------------------------------------------------------------
    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (CSymbolEgyptianTreasures Symbol in m_Symbols)
        {
            Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }
        // Returns how many symbols were started on this reel.
        return m_Symbols.Length;
    }
    //----------------------------------------------------------------------------
    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolEgyptianTreasures Symbol in m_Symbols)
        {
            Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }
    //----------------------------------------------------------------------------
    public void StopSpin()
    {
        foreach (CSymbolEgyptianTreasures Symbol in m_Symbols)
        {
            Symbol.StopSpin();
        }
    }
    //----------------------------------------------------------------------------
    public void MoveOn(int _Index)
    {
        foreach (CSymbolEgyptianTreasures Symbol in m_Symbols)
        {
            Symbol.MoveOn(_Index);
        }
    }
    //----------------------------------------------------------------------------
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        // Looks for the first wild whose reel index, minus 44 and the random index, falls in [0,
        // SymbolsCount) and returns that value plus 1. For example index 50 with random index 3
        // gives 3 and returns 4. With no such wild, the random index comes back unchanged.
        foreach (CSymbolEgyptianTreasures Symbol in m_Symbols)
        {
            if (Symbol.GetSymbolType() == ESymbolTypeEgyptianTreasures.ST_WILD)
            {
                int Offset = Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;

                if (Offset >= 0 && Offset < CSlotMachineBase.SymbolsCount)
                {
                    return Offset + 1;
                }
            }
        }

        return _RandomizeMoveIndex; 
    }
    //----------------------------------------------------------------------------
    public void FillDatainReel()
    {
        // Searches every symbol under the reel's parent and, for each prefix, writes the first
        // match into the same slot of BaseSymbols. A prefix with no match logs an error and leaves
        // that slot as it was.
        CSymbolEgyptianTreasures[] Symbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolEgyptianTreasures>();
        
        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolEgyptianTreasures SelectedSymbol = null;

            for (int j = 0; j < Symbols.Length; j++)
            {
                if (Symbols[j].Prefix == PrefixSymbols[i])
                {
                    SelectedSymbol = Symbols[j];
                    break;
                }
            }

            if (SelectedSymbol != null)
            {
                BaseSymbols[i] = SelectedSymbol;
            }
            else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }
    }
    //----------------------------------------------------------------------------
}
