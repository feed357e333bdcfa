/*
 * Builds one reel column and forwards spin commands to every symbol on it. Init clones the
 * BaseSymbols prefabs, stacks them one cell apart around zero and parents them to the reel.
 * FillDatainReel can first replace BaseSymbols entries with symbols found under the parent whose
 * Prefix matches PrefixSymbols. GetSpinOffsetWithoutScatter picks a stop offset from the positions
 * of scatter symbols.
 */
using UnityEngine;

public class CReelLuckyLadysCharm : MonoBehaviour
{
    [HideInInspector]
    public CSymbolLuckyLadysCharm[]      m_Symbols;

    public CSymbolLuckyLadysCharm[]      BaseSymbols;
    public string[]                PrefixSymbols;
        
    /// <summary>
    /// Cell offset subtracted from a scatter's reel index when computing a stop index.
    /// </summary>
    private int                    SymbolShiftedOnMove = 44;
    private CSlotMachineLuckyLadysCharm   m_SlotMachine;

    /// <summary>
    /// The reel's x is (index - count/2) cells, so with 5 reels index 0 sits at -2 cells and index
    /// 4 at +2. For 10 symbols ShiftIndex is -5, so the symbols sit at -5 to +4 cells, and each one
    /// wraps between +5 cells and -5 cells.
    /// </summary>
    public void Init(CSlotMachineLuckyLadysCharm _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;
        Vector2 CellSize = m_SlotMachine.GetCellSize();
        int ReelCount = m_SlotMachine.GetReelsCount();
        transform.position = new Vector3((_ReelIndex - ReelCount / 2) * CellSize.x,
                                          transform.position.y, transform.position.z);
        int SymbolsCount = BaseSymbols.GetLength(0);
        int ShiftIndex = -SymbolsCount / 2;
        m_Symbols = new CSymbolLuckyLadysCharm[SymbolsCount];
        for (int i = 0; i < SymbolsCount; i++)
        {
            CSymbolLuckyLadysCharm Symbol = Instantiate(BaseSymbols[i]);
            Symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsCount + ShiftIndex), CellSize.y * ShiftIndex);
            Symbol.SetPosition(new Vector2(transform.position.x, (i + ShiftIndex) * CellSize.y));
            Symbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i] = Symbol;
        }
    }

    /// <summary>
    /// Every symbol gets the same timing and random index. Returns how many symbols were started.
    /// </summary>
    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (CSymbolLuckyLadysCharm Symbol in m_Symbols)
        {
            Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }
        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolLuckyLadysCharm Symbol in m_Symbols)
        {
            Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach (CSymbolLuckyLadysCharm Symbol in m_Symbols)
        {
            Symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index)
    {
        foreach (CSymbolLuckyLadysCharm Symbol in m_Symbols)
        {
            Symbol.MoveOn(_Index);
        }
    }

    /// <summary>
    /// Returns one more than the stop index of the first scatter whose stop index falls in
    /// 0..SymbolsCount-1, or the given index unchanged if no scatter qualifies. For example, a
    /// scatter at reel index 50 with _RandomizeMoveIndex 3 gives 50-44-3 = 3, so 4 is returned.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (CSymbolLuckyLadysCharm Symbol in m_Symbols)
        {
            if (Symbol.GetSymbolType() == ESymbolTypeLuckyLadysCharm.ST_SCATTER)
            {
                int StopIndex = Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (StopIndex >= 0 && StopIndex < CSlotMachineBase.SymbolsCount)
                {
                    return StopIndex + 1;
                }
            }
        }
        return _RandomizeMoveIndex;
    }

    /// <summary>
    /// Affects only reels built by a later Init, since Init clones BaseSymbols. The search covers
    /// the parent and its children, and the first symbol with a matching Prefix is used. A missing
    /// prefix leaves the old entry in place and logs an error. BaseSymbols needs at least as many
    /// slots as PrefixSymbols.
    /// </summary>
    public void FillDatainReel()
    {
        CSymbolLuckyLadysCharm[] SymbolPrefabs =
          gameObject.transform.parent.GetComponentsInChildren<CSymbolLuckyLadysCharm>();
        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolLuckyLadysCharm ShowingSymbol = null;
            for (int j = 0; j < SymbolPrefabs.Length; j++)
            {
                if (SymbolPrefabs[j].Prefix == PrefixSymbols[i])
                {
                    ShowingSymbol = SymbolPrefabs[j];
                    break;
                }
            }
            if (ShowingSymbol != null)
            {
                BaseSymbols[i] = ShowingSymbol;
            }
            else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }
    }      
}
