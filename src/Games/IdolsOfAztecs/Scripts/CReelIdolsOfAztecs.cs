/*
 * Builds one reel column from a template list of symbols and forwards each spin command to every
 * symbol on it. Init places the column and instantiates the symbols, and the spin calls fan out
 * unchanged to each of them. FillDatainReel fills the template list by matching prefixes and has
 * to run before Init.
 */
using UnityEngine;

public class CReelIdolsOfAztecs : MonoBehaviour
{
	public CSymbolIdolsOfAztecs[] BaseSymbols;
	public string[] PrefixSymbols;

	/// <summary>
	/// The symbol's reel index is offset by this fixed count in GetSpinOffsetWithoutScatter.
	/// </summary>
	private int SymbolShiftedOnMove = 44;

	private CSlotMachineIdolsOfAztecs m_SlotMachine;

	[HideInInspector]
	public CSymbolIdolsOfAztecs[] m_Symbols;

	public void Init(CSlotMachineIdolsOfAztecs _SlotMachine, int _ReelIndex)
	{
		m_SlotMachine = _SlotMachine;
		Vector2 CellSize = m_SlotMachine.GetCellSize();
		int ReelsCount = m_SlotMachine.GetReelsCount();
		// Centres the columns on x = 0: with 5 reels, index 0 sits two cell widths left and index
		// 2 sits at zero.
		transform.position = new Vector3((_ReelIndex - (ReelsCount / 2)) * CellSize.x, transform.position.y, transform.position.z);
		int SymbolsLength = BaseSymbols.GetLength(0);
		// Symbols are stacked around y = 0. With 8 symbols they fill cells -4 to 3, and each
		// symbol wraps between +4 and -4 cells.
		int StartPos = -(SymbolsLength / 2);
		m_Symbols = new CSymbolIdolsOfAztecs[SymbolsLength];
		for (int i = 0; i < SymbolsLength; ++i)
		{
			CSymbolIdolsOfAztecs _Symbol = Instantiate(BaseSymbols[i]);
			_Symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsLength + StartPos), CellSize.y * StartPos);
			_Symbol.SetPosition(new Vector2(transform.position.x, (i + StartPos) * CellSize.y));
			_Symbol.GetComponent<Transform>().SetParent(transform);
			m_Symbols[i] = _Symbol;
		}
	}

	public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
	{
		foreach (CSymbolIdolsOfAztecs _Symbol in m_Symbols)
		{
			_Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
		}
		// The symbol count is returned so the caller knows how many symbol-finished callbacks to
		// expect.
		return m_Symbols.Length;
	}

	public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
	{
		foreach (CSymbolIdolsOfAztecs _Symbol in m_Symbols)
		{
			_Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
		}
	}

	public void StopSpin()
	{
		foreach (CSymbolIdolsOfAztecs _Symbol in m_Symbols)
		{
			_Symbol.StopSpin();
		}
	}

	public void MoveOn(int _Index)
	{
		foreach (CSymbolIdolsOfAztecs _Symbol in m_Symbols)
		{
			_Symbol.MoveOn(_Index);
		}
	}

	/// <summary>
	/// Checks the scatter symbols in order and returns the first in-range adjusted offset plus one;
	/// if none is in range, the input comes back unchanged.
	/// </summary>
	public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
	{
		foreach (CSymbolIdolsOfAztecs _Symbol in m_Symbols)
		{
			if (_Symbol.GetSymbolType() == ESymbolTypeIdolsOfAztecs.ST_SCATTER)
			{
				int RandIndex = _Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
				if (RandIndex >= 0 && RandIndex < CSlotMachineIdolsOfAztecs.SymbolsCount)
				{
					return (RandIndex + 1);
				}
			}
		}
		return _RandomizeMoveIndex;
	}
	
	public void FillDatainReel()
	{
		// Searches every symbol under the reel's parent, so the prefix pool is shared by all
		// reels. The first match wins, and a prefix with no match leaves its BaseSymbols slot
		// unchanged and logs an error.
		CSymbolIdolsOfAztecs[] AllSymbols = this.gameObject.transform.parent.GetComponentsInChildren<CSymbolIdolsOfAztecs>();
		
		for (int i = 0; i < PrefixSymbols.Length; ++i)
		{
			CSymbolIdolsOfAztecs _Symbol = null;
			
			for (int j = 0; j < AllSymbols.Length; j++)
			{
				if (AllSymbols[j].Prefix == PrefixSymbols[i])
				{
					_Symbol = AllSymbols[j];
					break;
				}
			}
			
			if (_Symbol != null)
			{
				BaseSymbols[i] = _Symbol;
			}
			else
			{
				Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
			}
		}
	}
}
