/*
 * Represents one reel column. It instantiates its symbols from BaseSymbols, stacks them vertically
 * around the reel's centre and forwards each spin command to every symbol. FillDatainReel can fill
 * BaseSymbols by matching PrefixSymbols against symbols already in the scene, and Init then builds
 * the column.
 */
using UnityEngine;

public class CReelPharaohsGold3 : MonoBehaviour
{
	public CSymbolPharaohsGold3[] BaseSymbols;
	public string[] PrefixSymbols;

	[HideInInspector]
	public CSymbolPharaohsGold3[] m_Symbols;
	private CSlotMachinePharaohsGold3 m_SlotMachine;
    /// <summary>
    /// Offset subtracted from a scatter's reel index when a spin offset is chosen.
    /// </summary>
    private int SymbolShiftedOnMove = 44;

    public void Init(CSlotMachinePharaohsGold3 _SlotMachine, int _ReelIndex)
	{
		m_SlotMachine = _SlotMachine;
        Vector2 _CellSize = m_SlotMachine.GetCellSize();
		int _ReelsCount = m_SlotMachine.GetReelsCount();
		// Reels are centred by integer division: with 5 reels, index 0 sits at -2 cell widths and
		// index 4 at +2.
		transform.position = new Vector3((_ReelIndex - _ReelsCount / 2) * _CellSize.x, transform.position.y, transform.position.z);
		int _Length = BaseSymbols.GetLength(0);
		// With 8 symbols the start is -4, so symbols sit at -4h through 3h and wrap between 4h and
		// -4h. With 7 symbols, C# truncation gives -3.
		int _StartIndex = - _Length / 2;
		m_Symbols = new CSymbolPharaohsGold3[_Length];
		for (int _Index = 0; _Index < _Length; _Index++)
		{
            CSymbolPharaohsGold3 _Symbol = Instantiate(BaseSymbols[_Index]);
            _Symbol.Init(m_SlotMachine, _ReelIndex, _CellSize.y * (_Length + _StartIndex), _CellSize.y * _StartIndex);
			_Symbol.SetPosition(new Vector2(transform.position.x, (_Index + _StartIndex) * _CellSize.y));
			_Symbol.GetComponent<Transform>().SetParent(transform);
			m_Symbols[_Index] = _Symbol;
		}
	}

	/// <summary>
	/// Returns the symbol count so the caller knows how many per-symbol stop callbacks to expect.
	/// </summary>
	public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
	{
		foreach (CSymbolPharaohsGold3 _Symbol in m_Symbols)
		{
			_Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
		}
		return m_Symbols.Length;
	}

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (CSymbolPharaohsGold3 _Symbol in m_Symbols)
        {
            _Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
	{
		foreach (CSymbolPharaohsGold3 _Symbol in m_Symbols)
		{
			_Symbol.StopSpin();
		}
	}

	public void MoveOn(int _Index)
	{
		foreach (CSymbolPharaohsGold3 _Symbol in m_Symbols)
		{
			_Symbol.MoveOn(_Index);
		}
	}

	/// <summary>
	/// Takes the first scatter whose shifted index falls in 0..SymbolsCount-1 and returns that
	/// index plus 1. Example: index 50 and random 3 give 50-44-3=3, which returns 4. With no such
	/// scatter the random index is returned unchanged.
	/// </summary>
	public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
	{
		foreach (CSymbolPharaohsGold3 _Symbol in m_Symbols)
		{
			if (_Symbol.GetSymbolType() == ESymbolTypePharaohsGold3.ST_SCATTER)
			{
				int _Index = _Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
				if (_Index >= 0 && _Index < CSlotMachineBase.SymbolsCount)
				{
					return _Index + 1;
				}
			}
		}
		return _RandomizeMoveIndex;
	}
	public void FillDatainReel()
	{
		// Searches every symbol under the reel's parent, so symbols on other reels count too. The
		// first prefix match wins.
		CSymbolPharaohsGold3[] _AllSymbols= gameObject.transform.parent.GetComponentsInChildren<CSymbolPharaohsGold3>();

		// BaseSymbols must be at least as long as PrefixSymbols. A missing prefix only logs an
		// error and leaves that entry as it was.
		for (int _Index = 0; _Index < PrefixSymbols.Length; _Index++)
		{
			CSymbolPharaohsGold3 _SymbolPrefab=null;
			for (int _j = 0; _j < _AllSymbols.Length; _j++)
            {
				if (_AllSymbols[_j].Prefix == PrefixSymbols[_Index])
				{
					_SymbolPrefab = _AllSymbols[_j];
					break;
				}
			}
			if (_SymbolPrefab!=null) //exist symbol with prefix
            {
				BaseSymbols[_Index] = _SymbolPrefab;
            } else
            {
				Debug.LogError("Не найден символ с префиксом "+ PrefixSymbols[_Index]);
            }
		}	
	}
}
