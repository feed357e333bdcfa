/*
 * Builds one reel column of symbols and forwards each spin command to all of them. Init must run
 * first, because it creates m_Symbols from BaseSymbols. FillDatainReel is a setup helper that
 * fills BaseSymbols by matching prefixes among the symbols under this reel's parent.
 */
using UnityEngine;

public class CReelBookOfStars : MonoBehaviour
{
    private CSlotMachineBookOfStars m_SlotMachine;
    public  CSymbolBookOfStars[]    BaseSymbols;
    public  string[]                PrefixSymbols;
    /// <summary>
    /// Fixed shift that GetSpinOffsetWithoutScatter subtracts along with the requested offset.
    /// </summary>
    private int SymbolShiftedOnMove = 44;

    [HideInInspector]
	public  CSymbolBookOfStars[]    m_Symbols;
    
    /// <summary>
    /// Centres the reels on x using integer division: with 5 reels, reel 0 sits at -2 cell widths
    /// and reel 4 at +2. With 9 symbols, _StartIndex is -4, so the symbols fill cells -4 to 4, and
    /// each gets the values 5 and -4 cell heights.
    /// </summary>
    public void Init(CSlotMachineBookOfStars _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine   = _SlotMachine;
        Vector2 _CellSize = m_SlotMachine.GetCellSize();
        int _ReelsCount = m_SlotMachine.GetReelsCount();
        transform.position = new Vector3((_ReelIndex - _ReelsCount / 2) * _CellSize.x, transform.position.y, transform.position.z);
        
        int _SymbolsCount   = BaseSymbols.GetLength(0);
        int _StartIndex     = -_SymbolsCount / 2;
        m_Symbols           = new CSymbolBookOfStars[_SymbolsCount];
        for (int i = 0; i < _SymbolsCount; ++i)
        {
            CSymbolBookOfStars _Symbol = Instantiate<CSymbolBookOfStars>(BaseSymbols[i]);
            _Symbol.Init(m_SlotMachine, _ReelIndex, _CellSize.y * (_SymbolsCount + _StartIndex), _CellSize.y * _StartIndex);
            _Symbol.SetPosition(new Vector2(transform.position.x, (i + _StartIndex) * _CellSize.y));
            _Symbol.GetComponent<Transform>().SetParent(transform);
            m_Symbols[i] = _Symbol;
        }
    }

    /// <summary>
    /// Returns how many symbols were started, one for each entry in m_Symbols.
    /// </summary>
    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (CSymbolBookOfStars _Symbol in m_Symbols)
        {
            _Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }
        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach(CSymbolBookOfStars _Symbol in m_Symbols)
        {
            _Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach (CSymbolBookOfStars _Symbol in m_Symbols)
        {
            _Symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index)
    {
        foreach (CSymbolBookOfStars _Symbol in m_Symbols)
        {
            _Symbol.MoveOn(_Index);
        }
    }

    /// <summary>
    /// Looks for the first wild symbol whose index minus 44 and the requested offset falls in 0 to
    /// SymbolsCount-1, and returns that value plus one. For example, a wild at index 50 with offset
    /// 3 gives 4 when SymbolsCount exceeds 3. If no wild qualifies, the requested offset comes back
    /// unchanged.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (CSymbolBookOfStars _Symbol in m_Symbols)
        {
            if (_Symbol.GetSymbolType() == ESymbolTypeBookOfStars.ST_WILD)
            {
                int targetIndex = _Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (targetIndex >= 0 && targetIndex < CSlotMachineBase.SymbolsCount)
                {
                    return targetIndex + 1;
                }
            }
        }
        return _RandomizeMoveIndex;
    }

    /// <summary>
    /// Fills BaseSymbols slot by slot, in PrefixSymbols order, with the first active symbol under
    /// the parent whose Prefix matches, which includes symbols under other reels. An unmatched
    /// prefix is logged and its slot is left as it was. BaseSymbols must be at least as long as
    /// PrefixSymbols.
    /// </summary>
    public void FillDatainReel()
    {
        CSymbolBookOfStars[] symbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolBookOfStars>();
        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolBookOfStars symbol = null;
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
