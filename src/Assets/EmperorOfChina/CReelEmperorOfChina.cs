/*
 * Builds one vertical reel column. Init places the reel horizontally by its index and clones each
 * BaseSymbols prefab into a centred vertical stack, and the spin methods forward to every cloned
 * symbol. FillDatainReel rewrites BaseSymbols from matching symbols under the parent, so it only
 * affects a reel if it runs before Init.
 */
using UnityEngine;

public class CReelEmperorOfChina : MonoBehaviour
{
	public CSymbolEmperorOfChina[] BaseSymbols;
	public string[] PrefixSymbols;

	CSlotMachineEmperorOfChina m_SlotMachine;

	/// <summary>
	/// Subtracted from a scatter's reel index in GetSpinOffsetWithoutScatter.
	/// </summary>
	int SymbolShiftedOnMove = 44;

	[HideInInspector]
	public CSymbolEmperorOfChina[] m_Symbols;

	public void Init(CSlotMachineEmperorOfChina _SlotMachine, int _ReelIndex)
	{
		m_SlotMachine = _SlotMachine;
		
		Vector2 CellSize = m_SlotMachine.GetCellSize();
		int ReelCount = m_SlotMachine.GetReelsCount();
		// Centres the reels on x = 0 by integer division: with 5 reels, index 0 sits at -2 cells
		// and index 4 at +2.
		transform.position = new Vector3((_ReelIndex - ReelCount / 2) * CellSize.x, transform.position.y, transform.position.z);
		
		int SymbolsCount = BaseSymbols.GetLength(0);
		// Centres the symbols vertically: 8 symbols give rows -4 to 3, and each symbol wraps
		// between 4 cells (top) and -4 cells (bottom).
		int BeginSymbolIndex = -SymbolsCount / 2;

		m_Symbols = new CSymbolEmperorOfChina[SymbolsCount];

		for (int i = 0; i < SymbolsCount; ++i)
		{
			CSymbolEmperorOfChina NewSymbol = Instantiate(BaseSymbols[i]);
			NewSymbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsCount + BeginSymbolIndex), CellSize.y * BeginSymbolIndex);
			NewSymbol.SetPosition(new Vector2(transform.position.x, (i + BeginSymbolIndex) * CellSize.y));
			NewSymbol.GetComponent<Transform>().SetParent(transform);

			m_Symbols[i] = NewSymbol;
		}
	}

	public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
	{
		foreach (CSymbolEmperorOfChina Symbol in m_Symbols)
			Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);

		return m_Symbols.Length;
	}

	public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
	{
		foreach (CSymbolEmperorOfChina Symbol in m_Symbols)
			Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
	}

	public void StopSpin()
	{
		foreach (CSymbolEmperorOfChina Symbol in m_Symbols)
			Symbol.StopSpin();
	}

	public void MoveOn(int _Index)
	{
		foreach (CSymbolEmperorOfChina Symbol in m_Symbols)
			Symbol.MoveOn(_Index);
	}

	/// <summary>
	/// Uses the first scatter whose index minus the shift and the random offset falls in [0,
	/// SymbolsCount), returning that value plus 1. Example: index 60 and offset 10 give 6, so it
	/// returns 7. With no such scatter, the given offset is returned unchanged.
	/// </summary>
	public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
	{
		foreach (CSymbolEmperorOfChina Symbol in m_Symbols)
		{
			if (Symbol.GetSymbolType() != ESymbolTypeEmperorOfChina.ST_SCATTER)
				continue;

			int SpinIndex = Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
			if (SpinIndex < 0 || SpinIndex >= CSlotMachineBase.SymbolsCount)
				continue;

			return SpinIndex + 1;
		}

		return _RandomizeMoveIndex;
	}

	/// <summary>
	/// Searches every CSymbolEmperorOfChina under the parent, including other reels, and takes the
	/// first with a matching Prefix. An unmatched entry keeps its old prefab and logs an error.
	/// BaseSymbols must be at least as long as PrefixSymbols.
	/// </summary>
	public void FillDatainReel()
	{
		CSymbolEmperorOfChina[] symbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolEmperorOfChina>();

		for (int i = 0; i < PrefixSymbols.Length; i++)
		{
			CSymbolEmperorOfChina symbol_ = null;
			for (int j=0; j < symbols.Length; j++)
			{
				if (symbols[j].Prefix == PrefixSymbols[i])
				{
					symbol_ = symbols[j];
					break;
				}
			}

			if(symbol_ != null)
			{
				BaseSymbols[i] = symbol_;
			}
			else
			{
				Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
			}
		}
	}
}
