/*
 * Holds one reel column. Init places it by reel index and creates its symbols stacked one cell
 * apart, and each spin call passes the command to every symbol, which then moves on its own.
 * FillDatainReel fills BaseSymbols from the scene by prefix.
 */
using UnityEngine;

public class CReelTheMoneysTimeDeluxe : MonoBehaviour {
	public CSymbolTheMoneysTimeDeluxe[] BaseSymbols;
	public string[] PrefixSymbols;

	private CSlotMachineTheMoneysTimeDeluxe m_SlotMachine;

    [HideInInspector]
	public CSymbolTheMoneysTimeDeluxe[] m_Symbols;

	private int SymbolShiftedOnMove = 44;

	/// <summary>
	/// The reel's x is (index − ReelsCount/2) cell widths, e.g. −2 to 2 for five reels. With 10
	/// symbols the offset is −5, so symbols sit at −5 to 4 cells and wrap between 5 and −5 cells.
	/// With 9 symbols the offset is −4, positions run from −4 to 4, and the bounds are 5 and −4.
	/// </summary>
	public void Init( CSlotMachineTheMoneysTimeDeluxe _SlotMachine, int _ReelIndex ) {
		this.m_SlotMachine = _SlotMachine;
		Vector2 CellSize = this.m_SlotMachine.GetCellSize();
		int ReelsCount = this.m_SlotMachine.GetReelsCount();
		this.transform.position = new Vector3( (_ReelIndex - ReelsCount/2) * CellSize.x, this.transform.position.y, this.transform.position.z );
		int SymbolsCount = BaseSymbols.GetLength( 0 );
        int StartPositionOffset = -SymbolsCount / 2;
        this.m_Symbols = new CSymbolTheMoneysTimeDeluxe[ SymbolsCount ];
		for ( int Index = 0; Index < SymbolsCount; Index++ ) {
			var Symbol = Instantiate( this.BaseSymbols[ Index ] );
			Symbol.Init( this.m_SlotMachine, _ReelIndex, CellSize.y * ( SymbolsCount + StartPositionOffset ), CellSize.y * StartPositionOffset );
			Symbol.SetPosition( new Vector2( this.transform.position.x, ( Index + StartPositionOffset ) * CellSize.y ) );
			Symbol.GetComponent<Transform>().SetParent( this.transform );
			this.m_Symbols[ Index ] = Symbol;
		}
	}

	/// <summary>
	/// Returns the number of symbols started.
	/// </summary>
	public int StartSpin( float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex ) {
		foreach ( var Symbol in this.m_Symbols ) {
			Symbol.StartSpin( _MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex );
		}

		return this.m_Symbols.Length;
	}
	
	public void СontinueSpin( float _ScrollTime, float _ScrollSpeed ) {
		foreach ( var Symbol in this.m_Symbols ) {
			Symbol.СontinueSpin( _ScrollTime, _ScrollSpeed );
		}
	}

	public void StopSpin() {
		foreach ( var Symbol in this.m_Symbols ) {
			Symbol.StopSpin();
		}
	}

	public void MoveOn( int _Index ) {
		foreach ( var Symbol in this.m_Symbols ) {
			Symbol.MoveOn( _Index );
		}
	}

	/// <summary>
	/// For each scatter, subtracts 44 and the given offset from its index on the reel. The first
	/// result from 0 to SymbolsCount−1 is returned plus one; if no scatter gives one, the offset
	/// comes back unchanged. Example: index 50, offset 3 and SymbolsCount 5 give 3, returned as 4.
	/// </summary>
	public int GetSpinOffsetWithoutScatter( int _RandomizeMoveIndex ) {
		foreach ( CSymbolTheMoneysTimeDeluxe Symbol in m_Symbols ) {
			if ( Symbol.GetSymbolType() == ESymbolTypeTheMoneysTimeDeluxe.ST_SCATTER ) {
				int MoveIndex = ( Symbol.GetIndexOnReel() - this.SymbolShiftedOnMove ) - _RandomizeMoveIndex;
				if ( MoveIndex >= 0 && MoveIndex < CSlotMachineBase.SymbolsCount ) {
					return MoveIndex + 1;
				}
			}
		}

		return _RandomizeMoveIndex;
	}

    /// <summary>
    /// For each entry of PrefixSymbols, searches every symbol under this reel's parent and takes
    /// the first whose Prefix matches. A miss logs an error and leaves that BaseSymbols slot as it
    /// was. BaseSymbols must already be at least as long as PrefixSymbols.
    /// </summary>
    public void FillDatainReel()
    {
        CSymbolTheMoneysTimeDeluxe[] ChildSymbols = this.gameObject.transform.parent.GetComponentsInChildren<CSymbolTheMoneysTimeDeluxe>();
        for ( int i = 0; i < PrefixSymbols.Length; i++ ) {
            CSymbolTheMoneysTimeDeluxe reel = null;
            for ( int j = 0; j < ChildSymbols.Length; j++ ) {
                if(ChildSymbols[j].Prefix == PrefixSymbols[i] ) {
                    reel = ChildSymbols[j];
                    break;
                }
            }

            if(reel != null ) {
                BaseSymbols[i] = reel;
            }
            else
            {
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);  
            }

        }
    }
}
