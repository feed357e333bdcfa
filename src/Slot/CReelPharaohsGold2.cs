/*
 * Builds one reel column. Init centres the reel horizontally by its index and instantiates each
 * BaseSymbols prefab as a child, stacked one cell apart around y = 0, giving every symbol the same
 * wrap-around start and finish heights. Spin, continue, stop and MoveOn calls are forwarded to
 * each symbol in turn. FillDatainReel rewrites BaseSymbols by Prefix, so it affects the built
 * symbols only if it runs before Init.
 */
using UnityEngine;

public class CReelPharaohsGold2 : MonoBehaviour
{
    public CSymbolPharaohsGold2[] BaseSymbols;
    public string[] PrefixSymbols;

    CSlotMachinePharaohsGold2 m_SlotMachine;
    [HideInInspector] public CSymbolPharaohsGold2[] m_Symbols;
    /// <summary>
    /// Fixed shift subtracted in GetSpinOffsetWithoutScatter.
    /// </summary>
    int SymbolShiftedOnMove = 44;

    public void Init(CSlotMachinePharaohsGold2 _SlotMachine, int _ReelIndex)
    {
        m_SlotMachine = _SlotMachine;

        var _CellSize = m_SlotMachine.GetCellSize();

        var _ReelCount = m_SlotMachine.GetReelsCount();
        // Integer division centres the reels: with 5 reels, index 0 sits at -2 cells and index 4
        // at +2. With an even count the layout extends one cell further left than right (4 reels
        // span -2 to +1).
        transform.position = new Vector3((_ReelIndex - _ReelCount / 2) * _CellSize.x,
            transform.position.y, transform.position.z);

        int _SymbolsCount = BaseSymbols.GetLength(0);

        // With 7 symbols the start index is -3, so symbols sit at -3..3 cells and wrap from -3
        // cells (finish) back to 4 cells (start), a 7-cell loop.
        int _StartCellIndex = -_SymbolsCount / 2;
        m_Symbols = new CSymbolPharaohsGold2[_SymbolsCount];

        // Инициализируем элементы
        for (int i = 0; i < _SymbolsCount; ++i)
        {
            CSymbolPharaohsGold2 _Symbol = Instantiate(BaseSymbols[i]);

            float _StartPositionY = _CellSize.y * (_SymbolsCount + _StartCellIndex);
            float _FinishPositionY = _CellSize.y * _StartCellIndex;
            _Symbol.Init(m_SlotMachine, _ReelIndex, _StartPositionY, _FinishPositionY);
            _Symbol.SetPosition(new Vector2(transform.position.x, (i + _StartCellIndex) * _CellSize.y));

            _Symbol.GetComponent<Transform>().SetParent(transform);

            m_Symbols[i] = _Symbol;
        }
    }

    /// <summary>
    /// Returns how many symbols were told to spin.
    /// </summary>
    public int StartSpin(float _MaxSpinTime, float _ScrollSpeed, float _SpinDelay, int _RandomIndex)
    {
        foreach (var _Symbol in m_Symbols)
        {
            _Symbol.StartSpin(_MaxSpinTime, _ScrollSpeed, _SpinDelay, _RandomIndex);
        }

        return m_Symbols.Length;
    }

    public void СontinueSpin(float _ScrollTime, float _ScrollSpeed)
    {
        foreach (var _Symbol in m_Symbols)
        {
            _Symbol.СontinueSpin(_ScrollTime, _ScrollSpeed);
        }
    }

    public void StopSpin()
    {
        foreach (var _Symbol in m_Symbols)
        {
            _Symbol.StopSpin();
        }
    }

    public void MoveOn(int _Index)
    {
        foreach (var _Symbol in m_Symbols)
        {
            _Symbol.MoveOn(_Index);
        }
    }

    /// <summary>
    /// Looks for the first scatter whose index on the reel, less 44 and the random move, lands in
    /// 0..SymbolsCount-1, and returns that result plus one instead of the move; if none does, the
    /// move is returned unchanged. Example: scatter index 50 and move 3 give 3, which is returned
    /// as 4 when SymbolsCount exceeds 3.
    /// </summary>
    public int GetSpinOffsetWithoutScatter(int _RandomizeMoveIndex)
    {
        //Проверяем Scatter c учетом смещения
        foreach (var _Symbol in m_Symbols)
        {
            if (_Symbol.GetSymbolType() == ESymbolTypePharaohsGold2.ST_SCATTER)
            {
                int _Offset = _Symbol.GetIndexOnReel() - SymbolShiftedOnMove - _RandomizeMoveIndex;
                if (_Offset >= 0 && _Offset < CSlotMachineBase.SymbolsCount)
                {
                    return _Offset + 1;
                }
            }
        }
        return _RandomizeMoveIndex;
    }

    /// <summary>
    /// For each prefix, takes the first matching symbol among active components under the reel's
    /// parent (other reels included) and stores it at the same index of BaseSymbols, which must be
    /// at least as long as PrefixSymbols.
    /// </summary>
    public void FillDatainReel()
    {
        var allSymbols = gameObject.transform.parent.GetComponentsInChildren<CSymbolPharaohsGold2>();

        for(int i = 0; i < PrefixSymbols.Length; i++)
        {
            CSymbolPharaohsGold2 tempSymbol = null;

            for (int y = 0; y < allSymbols.Length; y++)
            {
                if(allSymbols[y].Prefix == PrefixSymbols[i])
                {
                    tempSymbol = allSymbols[y];
                    break;
                } 
            }
            if (tempSymbol != null)
            {
                BaseSymbols[i] = tempSymbol;
            }
            else 
            {
                // A missing prefix is only logged, and the previous BaseSymbols entry stays.
                Debug.LogError("Не найден символ с префиксом " + PrefixSymbols[i]);
            }
        }
    }
}
