/*
 * Builds one reel column. Init places the reel by index around the machine's centre and
 * instantiates a symbol for each BaseSymbols prefab, stacked by cell height, giving each the wrap
 * bounds it scrolls between. Spin calls are forwarded to every symbol. GetSpinOffsetWithoutScatter
 * turns a scatter's position into a shift index. FillDatainReel fills BaseSymbols by prefix from
 * sibling symbols, so it has to run before Init to affect what is instantiated.
 */
using UnityEngine;

enum ESymbolAnimStateType
{
	SAST_Break,
	SAST_Normal,
}

enum ESymbolExtraStateType
{
	SEST_Run,
	SEST_Idle,
	SEST_Idle1,
	SEST_Idle2,
}

public class CReelCindereela : MonoBehaviour
{
	public CSymbolCindereela[] BaseSymbols;
	public string[] PrefixSymbols;

	// Параметры рандомизации на сдвиге ленты
	private int SymbolShiftedOnMove = 44;

	private CSlotMachineCindereela m_SlotMachine;
	[HideInInspector]
	public CSymbolCindereela[] m_Symbols;

	public void Init(CSlotMachineCindereela _SlotMachine, int _ReelIndex)
	{
		m_SlotMachine = _SlotMachine;

		Vector2 CellSize = m_SlotMachine.GetCellSize();
		int reelCount = m_SlotMachine.GetReelsCount();

		// Example with 5 reels and cell width 2: reel 0 sits at x = -4, reel 2 at 0 and reel 4 at
		// 4; with an even count the middle reel lands at x = 0, so the row is shifted.
		transform.position = new Vector3((_ReelIndex - (int)(reelCount / 2)) * CellSize.x, transform.position.y, transform.position.z);

		int SymbolCount = BaseSymbols.GetLength(0);

		// Количество ячеек сверху
		int SymbolCountHalf = -SymbolCount / 2;

		m_Symbols = new CSymbolCindereela[SymbolCount];

		for (int i = 0; i < SymbolCount; ++i)
		{
			CSymbolCindereela symbol = Instantiate(BaseSymbols[i]);
			// SymbolCountHalf is negative, -4 for 8 symbols. Symbols sit from -4 to 3 cells, the
			// start bound is 4 cells and the finish bound -4, so a symbol passing below -4
			// reappears at the top.
			symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolCount + SymbolCountHalf), CellSize.y * SymbolCountHalf);
			symbol.SetPosition(new Vector2(transform.position.x, (i + SymbolCountHalf) * CellSize.y));
			// Parented after positioning; SetParent keeps the world position by default.
			symbol.GetComponent<Transform>().SetParent(transform);
			m_Symbols[i] = symbol;
		}
	}

	/// <summary>
	/// Returns how many symbols were started.
	/// </summary>
	public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
	{
		foreach (CSymbolCindereela symbol in m_Symbols)
		{
			symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
		}

		return m_Symbols.Length;
	}

	public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
	{
		foreach (CSymbolCindereela symbol in m_Symbols)
		{
			symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
		}
	}

	public void StopSpin()
	{
		foreach (CSymbolCindereela symbol in m_Symbols)
		{
			symbol.StopSpin();
		}
	}

	/// <summary>
	/// Every symbol is shifted by the same index, so their order on the strip is kept.
	/// </summary>
	public void MoveOn(int _Index)
	{
		foreach (CSymbolCindereela symbol in m_Symbols)
		{
			symbol.MoveOn(_Index);
		}
	}

	// Делаем общую рандомизацию, а потом в конкретных ресурсах сдвигаем пустые символы
	public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
	{
		// The first scatter whose reel index minus SymbolShiftedOnMove and the requested index
		// lands in 0..SymbolsCount-1 gives that cell plus one. For example, index 50 and request 3
		// give cell 3 and return 4; with no such scatter the request comes back unchanged.
		foreach (CSymbolCindereela symbol in m_Symbols)
		{
			if (symbol.GetSymbolType() == ESymbolTypeCindereela.ST_SCATTER)
			{
				int cell = symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
				if (cell >= 0 && cell < CSlotMachineCindereela.SymbolsCount)
				{
					return cell + 1; // смещение 1, так как ряды отображаются с индекса 1
				}
			}
		}

		return _RandomizeMoveIndex;
	}

	public void FillDatainReel()
	{
		// Searches every active CSymbolCindereela under the reel's parent, other reels included,
		// and takes the first prefix match; inactive symbols are not found.
		CSymbolCindereela[] MyCCindereelaSymbol = gameObject.transform.parent.GetComponentsInChildren<CSymbolCindereela>();

		for (int i = 0; i < PrefixSymbols.Length; ++i)
		{
			CSymbolCindereela cachedReel = null;
			foreach (var Symbol in MyCCindereelaSymbol)
			{
				if (Symbol.Prefix == PrefixSymbols[i])
				{
					cachedReel = Symbol;
					break;
				}
			}

			if (cachedReel != null)
			{
				// BaseSymbols must be at least as long as PrefixSymbols; an entry with no match
				// keeps its previous value and an error is logged.
				BaseSymbols[i] = cachedReel;
			}
			else
			{
				Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
			}
		}
	}
}
