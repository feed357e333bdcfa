/*
 * Holds a scatter color and the pay line colors, set in the inspector.
 */
using UnityEngine;

public class CLineColorsSimba : MonoBehaviour
{
    public Color ScatterColor;
    public Color[] LineColors;
}
