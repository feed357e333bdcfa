/*
 * Draws one slot pay line as a chain of dot sprites and line-renderer segments, from a left label
 * point, through a point on each cell, to a right label point, with one outline per cell and two
 * numbered UI labels. Init builds every piece once and leaves it hidden, and the show, hide and
 * colour methods only toggle or recolour those pieces. ShowOutLine pulls segment ends and dots to
 * the crossing points of chosen cells' outlines, and HideOutLines restores them from the stored
 * base positions. Scatter lines get only outlines.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CPayLine : MonoBehaviour
{
    /// <summary>
    /// Shared by every pay line: a segment width of 0.05 * 1.1 = 0.055 and a dot scale of 0.31 *
    /// 1.1 = 0.341.
    /// </summary>
    public static float          LineWidthFactor                 = 1.1f;
    public static float          BaseSegmentWidth                = 0.05f;
    public static float          BaseDotWidth                    = 0.31f;
                                                                 
    public GameObject            SegmentBase;                    
    public GameObject            DotBase;                        
    public COutLine              OutLineBase;                    
    public Image                 LabelImageBase;                 
    public Text                  LabelTextBase;                  
                                                                 
    [HideInInspector]            
    public int                   m_Index;                        
                                                                 
    /// <summary>
    /// Base depth step: Init multiplies it by the line's number, so each line gets its own z values
    /// for dots and segments.
    /// </summary>
    private float                DotOrder                        = 11.0f;
    private float                SegmentOrder                    = 10.0f;
                                                                 
    public  float                LeftLabelX                      = -3.86f;
    public  float                RighLabelX                      = 3.86f;
             /// <summary>
             /// Fraction of the left label's Y offset that is added to every point drawn through a
             /// cell.
             /// </summary>
             float                LineOfsetFactor                 = 0.5f;

    /// <summary>
    /// Holds DotsCount entries: [0] is the left label point, [1..CellsCount] are the offset cell
    /// points, and the last is the right label point. Segment k runs from entry k to entry k + 1.
    /// </summary>
    private Vector2[]            m_BasePositions;

    private Color                m_BaseColor;
    private GameObject[]         m_Segments;
    private GameObject[]         m_Dots;

    private COutLine[]           m_OutLines;
    private Image[]              m_LabelImages;
    private Text[]               m_LabelTexts;


    private float                m_DotOrder;
    private float                m_SegmentOrder;

    private bool                 m_IsScatter;
    
    [HideInInspector]
    public Vector2[]             Cells;

    /// <summary>
    /// _Cells must hold at least one coordinate, because its first and last entries are read
    /// without checks. Non-scatter lines also need a scene object named Canvas that has a Canvas
    /// component. Each call instantiates a new set of child objects.
    /// </summary>
    public void Init(CSlotMachineBase _SlotMachine, int _Index, int _LinesCount, Color _Color, Vector2[] _Cells, bool _IsScatter, float _LeftLabelX, float _RighLabelX, bool ShowIndicator = true, bool UseOffsetY = true )
    {
        Cells                   = _Cells;
        LeftLabelX              = _LeftLabelX;
        RighLabelX              = _RighLabelX;
        m_Index                 = _Index;
        // Lower indices get larger depths. With 20 lines, index 0 gives number 20, so dots sit at
        // z 220 and segments at z 200; index 19 gives 11 and 10.
        int LineNameNumber      = _LinesCount - m_Index;

        m_DotOrder              = DotOrder * LineNameNumber;
        m_SegmentOrder          = SegmentOrder * LineNameNumber;

        m_BaseColor             = _Color;
        m_IsScatter             = _IsScatter;

        // Pieces are placed by world position and then parented here, so the root is moved to the
        // origin first.
        transform.position      = new Vector3(0.0f, 0.0f, 0.0f);

        int CellsCount          = _Cells.Length;
        // The two extra dots are the label end points; for example, 5 cells give 7 dots joined by
        // 6 segments.
        int CornerDotsCount     = 2;
        int DotsCount           = CellsCount + CornerDotsCount;
        int SegmentsCount       = DotsCount - 1;

        m_OutLines              = new COutLine[CellsCount];

        if (m_IsScatter)
        {
            for (int i = 0; i < CellsCount; ++i)
            {
                Vector3 OutLinePosition     = _SlotMachine.CoordToPos(_Cells[i]);
                COutLine OutLine            = Instantiate(OutLineBase) as COutLine;
                OutLine.Init(new Vector3(OutLinePosition.x, OutLinePosition.y, 12.0f), _Color);
                OutLine.GetComponent<Transform>().SetParent(transform);

                m_OutLines[i]               = OutLine;
            }

            // Scatter lines stop here after hiding their outlines, so their base position, dot,
            // segment and label arrays stay unset.
            HideOutLines();
            return;
        }

        m_BasePositions         = new Vector2[DotsCount];
        m_Dots                  = new GameObject[DotsCount];
        m_Segments              = new GameObject[SegmentsCount];

        // Despite the variable's name, this is the left label offset, looked up by the first
        // cell's row rounded up. UseOffsetY false discards it, but the right label offset below is
        // always used.
        float RightLabelOffset  = _SlotMachine.GetLeftLabelPositionYOffset(Mathf.CeilToInt(_Cells[0].y));
        if( !UseOffsetY )
        {
            RightLabelOffset        = 0.0f;
        }
        Vector2 FirstPosition   = new Vector2(LeftLabelX, _SlotMachine.CoordToPos(_Cells[0]).y + RightLabelOffset);
        // Only half of the offset moves the cell points: a label offset of 0.4 gives 0.2.
        float   OfsetY          = RightLabelOffset * LineOfsetFactor;

        m_BasePositions[0]      = FirstPosition;
        m_Dots[0]               = CreateDot(FirstPosition, 0.0f, _Color);

        m_Segments[0]           = CreateSegment(FirstPosition.x, FirstPosition.y, _SlotMachine.CoordToPos(_Cells[0]).x, _SlotMachine.CoordToPos(_Cells[0]).y + OfsetY, _Color);

        for (int i = 0; i < CellsCount; ++i)
        {
            Vector3 Position    = _SlotMachine.CoordToPos(_Cells[i]);

            COutLine OutLine    = Instantiate(OutLineBase) as COutLine;
            OutLine.Init(new Vector3(Position.x, Position.y, 12.0f), _Color);
            OutLine.GetComponent<Transform>().SetParent(transform);

            m_OutLines[i]           = OutLine;

            m_BasePositions[i+1]    = new Vector2(Position.x, Position.y + OfsetY);

            m_Dots[i + 1]           = CreateDot(Position, OfsetY, _Color);

            // The last cell has no following cell; its segment to the right label is built after
            // the loop.
            if (i == CellsCount-1)
            {
                continue;
            }

            Vector3 NextCell = _SlotMachine.CoordToPos(_Cells[i+1]);
            m_Segments[i + 1] = CreateSegment(Position.x, Position.y + OfsetY, NextCell.x, NextCell.y + OfsetY, _Color);
        }

        float LeftLabelOffset   = _SlotMachine.GetRightLabelPositionYOffset(Mathf.CeilToInt(_Cells[CellsCount - 1].y));
        Vector2 LastPosition    = new Vector2(RighLabelX, _SlotMachine.CoordToPos(_Cells[CellsCount - 1]).y + LeftLabelOffset);

        m_BasePositions[DotsCount-1] = LastPosition;
        m_Dots[DotsCount - 1]        = CreateDot(LastPosition, 0.0f, _Color);

        // The final segment sits at index CellsCount and ends at the right label point.
        m_Segments[SegmentsCount - 1] = CreateSegment(_SlotMachine.CoordToPos(_Cells[CellsCount - 1]).x, _SlotMachine.CoordToPos(_Cells[CellsCount - 1]).y + OfsetY, LastPosition.x, LastPosition.y, _Color);

        Canvas CurrentCanvas    = GameObject.Find("Canvas").GetComponent<Canvas>();

        m_LabelImages           = new Image[CornerDotsCount];
        m_LabelImages[0]        = CreateImage(CurrentCanvas, FirstPosition, _Color, LabelImageBase);
        m_LabelImages[1]        = CreateImage(CurrentCanvas, LastPosition,  _Color, LabelImageBase);

        m_LabelImages[0].gameObject.SetActive(false);
        m_LabelImages[1].gameObject.SetActive(false);

        m_LabelTexts            = new Text[CornerDotsCount];
        // Label text is the 1-based line number, so index 0 shows 1.
        m_LabelTexts[0]         = CreateText(CurrentCanvas, FirstPosition, _Color, LabelTextBase, (m_Index + 1).ToString());
        m_LabelTexts[1]         = CreateText(CurrentCanvas, LastPosition,  _Color, LabelTextBase, (m_Index + 1).ToString());

        m_LabelTexts[0].gameObject.SetActive(false);
        m_LabelTexts[1].gameObject.SetActive(false);

        // Besides hiding the outlines, this also hides all dots and segments, so a new line starts
        // fully invisible.
        HideOutLines();
    }

    /// <summary>
    /// With _OnlyLabels true, dots and segments keep their current visibility and only the labels
    /// are shown.
    /// </summary>
    public void ShowLine(bool _OnlyLabels)
    {
        if (!_OnlyLabels)
        {
            SetLineVisible(true);
        }

        SetLabelVisible(true);
    }

    public void HideLine()
    {
        SetLineVisible(false);
        SetLabelVisible(false);
    }

    public void SetLabelBaseColor()
    {
        SetLabelColor(m_BaseColor);
    }

    /// <summary>
    /// Halves red, green and blue and keeps alpha, so (1, 0.6, 0.2) becomes (0.5, 0.3, 0.1). Only
    /// the label images take the colour.
    /// </summary>
    public void SetLabelDarkColor()
    {
        Color BackgroundColor = m_BaseColor;
        BackgroundColor.r /= 2.0f;
        BackgroundColor.g /= 2.0f;
        BackgroundColor.b /= 2.0f;

        SetLabelColor(BackgroundColor);
    }

    /// <summary>
    /// _Cells holds positions along this line (indices into Cells), not reel coordinates, and must
    /// be in range. The score label appears only on the first listed cell. For each listed cell,
    /// the incoming segment ends at the outline's crossing point for the span entering the cell.
    /// The cell's dot and the outgoing segment's start move to the crossing point for the span
    /// leaving it.
    /// </summary>
    public void ShowOutLine(int _ScoreValue, List<int> _Cells, bool ShowLines = true)
    {
        m_OutLines[_Cells[0]].ShowScoreLabel(_ScoreValue);
        for (int i = 0, l = _Cells.Count; i < l; ++i)
        {
            COutLine OutLine     = m_OutLines[_Cells[i]];
            if (!m_IsScatter)
            {
                //left point
                Vector2 FirstPoint   = OutLine.GetCrossingPoint(m_BasePositions[_Cells[i]], m_BasePositions[_Cells[i] + 1]);
                // Segment _Cells[i] is the one that ends at this cell's base point, so only its
                // end (position 1) moves.
                m_Segments[_Cells[i]].GetComponent<LineRenderer>().SetPosition(1, new Vector3(FirstPoint.x, FirstPoint.y, m_SegmentOrder));

                Debug.Log("ShowLines=" + ShowLines.ToString());

                Vector2 SecondPoint = OutLine.GetCrossingPoint(m_BasePositions[_Cells[i] + 1], m_BasePositions[_Cells[i] + 2]);

                //left dot new point
                m_Dots[_Cells[i] + 1].gameObject.transform.position = new Vector3(SecondPoint.x, SecondPoint.y, m_DotOrder);
                m_Dots[_Cells[i] + 1].gameObject.name = m_Dots[_Cells[i] + 1].gameObject.name + i.ToString();
                m_Segments[_Cells[i] + 1].GetComponent<LineRenderer>().SetPosition(0, new Vector3(SecondPoint.x, SecondPoint.y, m_SegmentOrder));

            }

            OutLine.gameObject.SetActive(true);
        }
        // With ShowLines false, the outlines appear and the line keeps whatever visibility it
        // already had.
        if (ShowLines)
        {
            SetLineVisible(true);
        }
    }

    /// <summary>
    /// Undoes ShowOutLine: for every cell, the incoming segment's end, the dot and the outgoing
    /// segment's start return to the stored cell point. It then hides the outlines, their score
    /// labels and the whole line.
    /// </summary>
    public void HideOutLines()
    {
        for (int i = 0, l = m_OutLines.Length; i < l; ++i)
        {
            if (!m_IsScatter)
            {
                Vector2 OutLine      = m_BasePositions[i + 1];
                m_Segments[i].GetComponent<LineRenderer>().SetPosition(1, new Vector3(OutLine.x, OutLine.y, m_SegmentOrder));

                m_Dots[i + 1].gameObject.transform.position = new Vector3(OutLine.x, OutLine.y, m_DotOrder);

                m_Segments[i+1].GetComponent<LineRenderer>().SetPosition(0, new Vector3(OutLine.x, OutLine.y, m_SegmentOrder));
            }

            m_OutLines[i].gameObject.SetActive(false);
            m_OutLines[i].HideScoreLabel();
        }

        SetLineVisible(false);
    }

    private void SetLineVisible(bool _IsVisible)
    {
        if (m_IsScatter)
            return;

        foreach (GameObject Segment in m_Segments)
        {
            Segment.SetActive(_IsVisible);
        }

        foreach (GameObject Dot in m_Dots)
        {
            Dot.SetActive(_IsVisible);
        }
    }

    private void SetLabelVisible(bool _IsVisible)
    {
        if (m_IsScatter)
            return;

        if (m_LabelImages != null)
        {
            foreach (Image LabelImage in m_LabelImages)
            {
                LabelImage.gameObject.SetActive(_IsVisible);
            }
        }

        if (m_LabelTexts != null)
        {
            foreach (Text LabelText in m_LabelTexts)
            {
                LabelText.gameObject.SetActive(_IsVisible);
            }
        }
    }

    /// <summary>
    /// Only the label images are recoloured; the label texts keep their own colour.
    /// </summary>
    private void SetLabelColor(Color _Color)
    {
        if (m_IsScatter)
            return;

        if (m_LabelImages != null)
        {
            foreach (Image LabelImage in m_LabelImages)
            {
                LabelImage.color = _Color;
            }
        }
    }

    /// <summary>
    /// Uses m_DotOrder as z, so this only makes sense after Init has set that depth.
    /// </summary>
    private GameObject CreateDot(Vector2 _Positon, float _OffsetY, Color _Color)
    {
        GameObject DotObject = Instantiate(DotBase) as GameObject;

        float DotWidth = BaseDotWidth * LineWidthFactor;

        //set color
        DotObject.gameObject.GetComponent<SpriteRenderer>().color = _Color;

        //set width
        DotObject.gameObject.transform.localScale = new Vector3(DotWidth, DotWidth, 1.0f);

        //set position
        DotObject.gameObject.transform.position = new Vector3(_Positon.x, _Positon.y + _OffsetY, m_DotOrder);

        //set parent
        DotObject.GetComponent<Transform>().SetParent(transform);

        return DotObject; 
    }

    /// <summary>
    /// Both end points use m_SegmentOrder as z, so Init must set it first.
    /// </summary>
    private GameObject CreateSegment(float _FirstPositonX, float _FirstPositonY, float _SecondPositonX, float _SecondPositonY, Color _Color)
    {
        GameObject SegmentObject    = Instantiate(SegmentBase) as GameObject;
        LineRenderer Segment        = SegmentObject.GetComponent<LineRenderer>();

        float SegmentWidth          = BaseSegmentWidth * LineWidthFactor;
        
        //set color
        Segment.SetColors(_Color, _Color);
        //set width
        Segment.SetWidth(SegmentWidth, SegmentWidth);

        Segment.SetPosition(0, new Vector3(_FirstPositonX,  _FirstPositonY, m_SegmentOrder));
        Segment.SetPosition(1, new Vector3(_SecondPositonX, _SecondPositonY, m_SegmentOrder));

        SegmentObject.GetComponent<Transform>().SetParent(transform);

        return SegmentObject;
    }

    /// <summary>
    /// Label images use a fixed z of 5 whatever the line. The scale is reset to 1 after parenting
    /// into the canvas.
    /// </summary>
    public static Image CreateImage(Canvas _CurrentCanvas, Vector2 _Position, Color _Color, Image _ImageBase)
    {
        float LabelOrder        = 5.0f;

        Image ImageObject       = Instantiate(_ImageBase) as Image;
        ImageObject.GetComponent<RectTransform>().SetParent(_CurrentCanvas.transform);
        ImageObject.color       = _Color;
        ImageObject.transform.position = new Vector3(_Position.x, _Position.y, LabelOrder);
        ImageObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        return ImageObject;
    }

    public static Text CreateText(Canvas _CurrentCanvas, Vector2 _Position, Color _Color, Text _TextBase, string _Text)
    {
        float LabelOrder = 6.0f;

        Text TextObject = Instantiate(_TextBase) as Text;
        TextObject.GetComponent<RectTransform>().SetParent(_CurrentCanvas.transform);
        TextObject.transform.position = new Vector3(_Position.x, _Position.y, LabelOrder);
        TextObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        TextObject.text = _Text;

        return TextObject;
    }
}
