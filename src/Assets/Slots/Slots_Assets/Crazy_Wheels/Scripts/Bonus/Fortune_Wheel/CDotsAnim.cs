/*
 * Cycles a text between one and MaxDots dots, advancing one step every IncDotsDelay seconds.
 */
using UnityEngine;
using UnityEngine.UI;

//========================================================================
public class CDotsAnim : MonoBehaviour
{
	public Text DotsText;
	public int MaxDots = 3;
	public float IncDotsDelay = 0.5f;

	private int CurrentDots;
	private float IncDotsCurrent;

	//------------------------------------------------------------------------
	void Start ()
	{
		IncDotsCurrent = 0.0f;
		CurrentDots = 1;
	}
	
	//------------------------------------------------------------------------
	void Update ()
	{
		IncDotsCurrent += Time.deltaTime;
		if (IncDotsCurrent >= IncDotsDelay)
		{
			IncDotsCurrent = 0.0f;
			// The count starts at 1, so the first tick shows two dots. With MaxDots 3 the text
			// then runs "...", ".", "..".
			CurrentDots ++;

			if (CurrentDots > MaxDots)
			{
				CurrentDots = 1;
			}

			string Line = string.Empty;
			for (int i = 0; i < CurrentDots; i ++)
			{
				Line += ".";
			}

			if (DotsText != null)
			{
				DotsText.text = Line;
			}
		}
	}
}
