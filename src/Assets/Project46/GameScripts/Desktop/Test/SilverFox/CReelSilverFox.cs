/*
 * Builds one reel column of symbol instances and forwards spin commands to each of them. Init
 * places the reel by its index around the centre and stacks cloned symbols vertically, passing
 * each one the wrap limits it scrolls between. FillDatainReel can fill BaseSymbols in the editor
 * by matching prefixes, and Init later clones that array.
 */
using UnityEngine;

public class CReelSilverFox : MonoBehaviour
{
	public CSymbolSilverFox[]   BaseSymbols;
	public string[] 			PrefixSymbols;

    private int SymbolShiftedOnMove = 44;

	private CSlotMachineSilverFox m_SlotMachine;
	[HideInInspector]
	public CSymbolSilverFox[]   m_Symbols;

	public void Init(CSlotMachineSilverFox _SlotMachine, int _ReelIndex) {
		m_SlotMachine = _SlotMachine;

        Vector2 CellSize = m_SlotMachine.GetCellSize();

        int ReelsCount = m_SlotMachine.GetReelsCount();
        // Centres the reels on x = 0, e.g. with 5 reels and ReelsCount/2 = 2, reel 0 sits at −2
        // cell widths and reel 4 at +2.
        transform.position = new Vector3((_ReelIndex - (ReelsCount / 2)) * CellSize.x, transform.position.y, transform.position.z);

        int SymbolsCount = BaseSymbols.GetLength(0);

        // With 10 symbols HalfCount is −5, so the symbols start at −5 … +4 cells and wrap between
        // +5 cells (start) and −5 cells (finish).
        int HalfCount = -(SymbolsCount / 2);

		m_Symbols = new CSymbolSilverFox[SymbolsCount];
        for (int SymbolIdx = 0; SymbolIdx < SymbolsCount; ++SymbolIdx) {
			CSymbolSilverFox Symbol = Instantiate(BaseSymbols[SymbolIdx]);
			Symbol.Init(m_SlotMachine, _ReelIndex, CellSize.y * (SymbolsCount + HalfCount), CellSize.y * HalfCount);
			Symbol.SetPosition(new Vector2(transform.position.x, (SymbolIdx + HalfCount) * CellSize.y));
			Symbol.GetComponent<Transform>().SetParent(transform);

			m_Symbols[SymbolIdx] = Symbol;
		}
	}

	/// <summary>
	/// Returns the number of symbols started, so the caller can count symbol callbacks per reel.
	/// </summary>
	public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (CSymbolSilverFox Symbol in m_Symbols)
        {
			Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }
		return m_Symbols.Length;
	}

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolSilverFox Symbol in m_Symbols)
        {
            Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach (CSymbolSilverFox Symbol in m_Symbols)
        {
            Symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index)
    {
        foreach (CSymbolSilverFox Symbol in m_Symbols)
        {
            Symbol.MoveOn(_Index);
        }
    }

    /// <summary>
    /// Scans for the first scatter whose reel index, shifted by 44 and by the random move, lands
    /// inside the visible rows, and returns one past that row. E.g. index 50 with a random move of
    /// 3 gives 3, so 4 is returned when SymbolsCount exceeds 3. If no scatter matches, the input is
    /// returned unchanged.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        foreach (CSymbolSilverFox Symbol in m_Symbols)
        {
            if(Symbol.GetSymbolType() == ESymbolTypeSilverFox.ST_SCATTER)
            {
                int IndexOnReel = Symbol.GetIndexOnReel()  - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (IndexOnReel >= 0 && IndexOnReel < CSlotMachineBase.SymbolsCount)
                {
                    return IndexOnReel + 1;
                }
            }
        }
        return _RandomizeMoveIndex;
    }

	/// <summary>
	/// Replaces each BaseSymbols slot k with the first sibling-tree symbol whose Prefix equals
	/// PrefixSymbols[k]. BaseSymbols must be at least as long as PrefixSymbols. A missing match
	/// only logs an error and leaves that slot as it was.
	/// </summary>
	public void FillDatainReel()
	{
		CSymbolSilverFox[] AllSymbolPrefabs = gameObject.transform.parent.GetComponentsInChildren<CSymbolSilverFox> ();

		for (int k = 0; k < PrefixSymbols.Length; k++) {
			CSymbolSilverFox CurentSymbol = null;
			for (int i = 0; i < AllSymbolPrefabs.Length; i++) {
				if (AllSymbolPrefabs [i].Prefix == PrefixSymbols [k]) {
					CurentSymbol = AllSymbolPrefabs [i];
					break;
				}
			}
			if (CurentSymbol != null) {
				BaseSymbols [k] = CurentSymbol;
			} else {
				Debug.LogError("Не найден символ с префиксом " + PrefixSymbols [k] );
			}
		}
	}
}
