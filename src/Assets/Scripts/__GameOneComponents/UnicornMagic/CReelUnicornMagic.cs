/*
 * Builds one reel column and forwards spin commands to its symbols. FillDatainReel fills
 * BaseSymbols by matching prefixes among the parent's symbols, so it must run before Init, which
 * instantiates those entries. Init stacks the copies vertically around the reel centre and gives
 * each the wrap bounds of the column.
 */
using UnityEngine;

public class CReelUnicornMagic : MonoBehaviour
{
	public CSymbolUnicornMagic[] BaseSymbols;
	public string[] PrefixSymbols;

	[HideInInspector]
	public CSymbolUnicornMagic[] m_Symbols;

	/// <summary>
	/// Fixed cell offset subtracted when converting a scatter's index into a spin offset.
	/// </summary>
	private int SymbolShiftedOnMove = 44;
	private CSlotMachineUnicornMagic m_SlotMachine;

	public void Init(CSlotMachineUnicornMagic _SlotMachine, int _ReelIndex)
	{
		m_SlotMachine = _SlotMachine;
		Vector2 cellSize = m_SlotMachine.GetCellSize();
		int reelsCount = m_SlotMachine.GetReelsCount();
		// Centres the reels horizontally with integer division. Example: 5 reels put reel 0 at -2
		// cells and reel 4 at +2.
		transform.position = new Vector3((_ReelIndex - reelsCount / 2) * cellSize.x, transform.position.y, transform.position.z);
		int symbolsCountSix = BaseSymbols.GetLength(0);
		// Example: 6 symbols give start -3, so symbols sit at -3 through 2 cells, with wrap bounds
		// top 3 and bottom -3 cells.
		int start = -symbolsCountSix / 2;
		m_Symbols = new CSymbolUnicornMagic[symbolsCountSix];
		for (int i = 0; i < symbolsCountSix; i++)
		{
			var symbol = Instantiate(BaseSymbols[i]);
			symbol.Init(m_SlotMachine, _ReelIndex, cellSize.y * (symbolsCountSix + start), cellSize.y * start);
			symbol.SetPosition(new Vector2(transform.position.x, (i + start) * cellSize.y));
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
	/// Если хоть одно поле рандомного спина содержит scatter - возвращает скрол с этим scatter,
	/// если нет - рандомный скролл.
	/// </summary>
	public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
	{
		foreach (var symbol in m_Symbols)
		{
			if (symbol.GetSymbolType() == ESymbolTypeUnicornMagic.ST_SCATTER)
			{
				// Offset that would bring this scatter into view; the first scatter in range [0,
				// SymbolsCount) wins and is returned plus 1, otherwise the random offset is
				// returned unchanged.
				int targetIndex = symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
				if (targetIndex >= 0 && targetIndex < CSlotMachineBase.SymbolsCount)
				{
					return targetIndex + 1;
				}
			}
		}

		return _RandomizeMoveIndex;
	}

    public void FillDatainReel()
    {
        // Searches every CSymbolUnicornMagic under the parent and takes the first prefix match; an
        // unmatched prefix logs an error and leaves its BaseSymbols entry as it was.
        var l_allSymbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolUnicornMagic>();
        for (int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolUnicornMagic l_symbol = null;
            for (int j = 0; j < l_allSymbols.Length; j ++)
            {
                if (l_allSymbols[j].Prefix == PrefixSymbols[i])
                {
                    l_symbol = l_allSymbols[j];
                    break;
                }
            }
            if (l_symbol != null)
            {
                BaseSymbols[i] = l_symbol;
            }
            else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }

    }
}
