/*
 * Builds one reel column and fans spin commands out to its symbols. Init centers the reel
 * horizontally by index, clones each BaseSymbols entry, stacks the clones one cell apart around y
 * = 0 and gives each the wrap bounds just above and below the stack. FillDatainReel can refill
 * BaseSymbols beforehand by matching prefixes.
 */
using UnityEngine;

public class CReelPoseidonsTreasures : MonoBehaviour
{
	public CSymbolPoseidonsTreasures[] BaseSymbols;
	public string[] PrefixSymbols;

	[HideInInspector]
	public CSymbolPoseidonsTreasures[] m_Symbols;

	private CSlotMachinePoseidonsTreasures m_SlotMachine;
    private int SymbolShiftedOnMove = 44;

	public void Init(CSlotMachinePoseidonsTreasures _SlotMachine, int _ReelIndex)
	{
		m_SlotMachine = _SlotMachine;

		Vector2 cellSize= m_SlotMachine.GetCellSize();
		int reelsCount = m_SlotMachine.GetReelsCount();

        // Integer division centers the reels; e.g. 5 reels of width 2 put reel 0 at x = -4 and
        // reel 4 at x = 4.
        transform.position = new Vector3((_ReelIndex-reelsCount/2)*cellSize.x, transform.position.y, transform.position.z);

		int count = BaseSymbols.GetLength(0);
		// E.g. 6 symbols and cell 1 give halfCount -3, positions -3 to 2, a top bound of 3 and a
		// bottom bound of -3.
		int halfCount = -count / 2;

		m_Symbols = new CSymbolPoseidonsTreasures[count];

		for(int  i = 0; i < count; ++i)
		{
			CSymbolPoseidonsTreasures symbol = Instantiate(BaseSymbols[i]);
			symbol.Init(m_SlotMachine, _ReelIndex, cellSize.y * (count + halfCount), cellSize.y * halfCount);
			symbol.SetPosition(new Vector2(transform.position.x, (i + halfCount) * cellSize.y));
			symbol.GetComponent<Transform>().SetParent(transform);
			m_Symbols[i] = symbol;
		}
	}

	public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
	{
		foreach(var sym in m_Symbols)
			sym.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
		return m_Symbols.Length;
	}

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (var sym in m_Symbols)
            sym.СontinueSpin(_ScrollTime, _ScrollSpeed);
    }

    public void StopSpin()
	{
		foreach(var sym in m_Symbols)
			sym.StopSpin();
	}

	public void MoveOn(int _Index)
	{
		foreach (var sym in m_Symbols)
		{
			sym.MoveOn(_Index);
		}
	}

    /// <summary>
    /// Finds a wild whose reel index, less the fixed shift and the requested move, lies inside the
    /// visible count and returns that offset plus one; otherwise returns the requested move
    /// unchanged.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (var sm in m_Symbols)
        {
            if (sm.GetSymbolType() == ESymbolTypePoseidonsTreasures.ST_WILD)
            {
                var mm = sm.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (mm >= 0 && mm < CSlotMachineBase.SymbolsCount)
                {
                    return ++mm;
                }              
            }
        }
        return _RandomizeMoveIndex;
    }

    public void FillDatainReel()
    {
        // For each prefix the first symbol under the reel's parent with that Prefix fills the same
        // BaseSymbols slot; a miss logs an error and keeps the old entry, and BaseSymbols must be
        // at least as long as PrefixSymbols.
        CSymbolPoseidonsTreasures[] symbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolPoseidonsTreasures>();

        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolPoseidonsTreasures symbol = null;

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
