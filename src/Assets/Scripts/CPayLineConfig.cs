/*
 * Holds colours set in the Inspector and a flat flag grid that marks one cell per reel for each
 * pay line, and turns a line's flags into cell coordinates. The line count comes from UserManager,
 * not from the LinesCount field.
 */
using UnityEngine;

public class CPayLineConfig : MonoBehaviour
{
    public static int               MaxLinesCount = 1024;
    
    public int                      CurrentMaxLinesCount = 20;
    
    public float                    LeftLabelX      = -3.86f;
    public float                    RighLabelX      = 3.64f;
    
    public int                      LinesCount      = 15;
                                                    
    public Color                    m_ScatterColor; 
    public Color[]                  m_Colors        = new Color[MaxLinesCount];
    public bool[]                   m_Cells         = new bool[MaxLinesCount * CSlotMachineBase.ReelsCount * CSlotMachineBase.SymbolsCount];

    public int GetLinesCount()
    {
        return UserManager.Instance.MaxLines;
    }

    public Color GetLineColor(int _LineIndex)
    {
        return m_Colors[_LineIndex];
    }

    public Color GetScatterColor()
    {
        return m_ScatterColor;
    }


    public Vector2[] GetLineCells(int _LineIndex)
    {
        //list of cells
        Vector2[] Cells = new Vector2[CSlotMachineBase.ReelsCount];

        for (int j = 0; j < CSlotMachineBase.ReelsCount; ++j)
        {
            int Value = 0;
            for (int i = 0; i < CSlotMachineBase.SymbolsCount; ++i)
            {
                int GlobalLineIndex = _LineIndex * CSlotMachineBase.ReelsCount * CSlotMachineBase.SymbolsCount + (j + i * CSlotMachineBase.ReelsCount);

                if (m_Cells[GlobalLineIndex])
                {
                    Value = (CSlotMachineBase.SymbolsCount - 1) - i;
                    break;
                }
            }

            Cells[j] = new Vector2(j, Value);
        }

        return Cells;
    }
}
