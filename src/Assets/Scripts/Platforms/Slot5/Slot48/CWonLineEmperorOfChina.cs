using System.Collections.Generic;
using UnityEngine;

// Class to save the data and effects of the different kind of wins (scatter, bonus, pay line).
public class CWonLineEmperorOfChina
{
    private int m_ScoreValue; // score to show when showing scores...
    private CPayLine m_PayLine; // The table of reels to update.
    private List<int> m_OutLineCells;

    private List<CSymbolEmperorOfChina> m_Symbols; // The symbols of the line to make them bright/alpha
    private float m_ShowTime;
	private EWonType m_WonType;
	private AudioSource m_Audio;
	private AudioClip m_WonClip;

	private const float MinShowingTime = 0.7f;
	private const int MinBonusScatterCount = 3;

    public CWonLineEmperorOfChina(int _ScoreValue, CPayLine _PayLine, List<int> _OutLineCells, List<CSymbolEmperorOfChina> _Symbols,
                 float _ShowTime, EWonType _WonType, AudioSource _Audio, AudioClip _WonClip)
    {
        m_ScoreValue = _ScoreValue;
        m_PayLine = _PayLine;
        m_OutLineCells = _OutLineCells;
        m_Symbols = _Symbols;
        m_WonType = _WonType;
		m_Audio = _Audio;
		// Scatter wins stay up at least MinShowingTime even with a short clip: a 0.4 s clip gives
		// 0.7 s, a 1.2 s clip gives 1.2 s. Other wins last exactly the clip length. _WonClip is
		// read here, so it must not be null.
		m_ShowTime = _WonType == EWonType.WT_SCATTER ? Mathf.Max(_WonClip.length, MinShowingTime) : _WonClip.length;
		m_WonClip = _WonClip;
    }

    public void ShowWonEffect(bool _IsFirstTime)
    {
        foreach(CSymbolEmperorOfChina _Symbol in m_Symbols)
        {
            _Symbol.SetBaseColor();

            if (m_WonType == EWonType.WT_SCATTER)
            {
                // Show the effect for scatter but not for lines.
				_Symbol.ShowWonEffect(m_WonType);
            }
        }

        m_PayLine.ShowOutLine(m_ScoreValue, m_OutLineCells,true);
        m_PayLine.SetLabelBaseColor();

		// Line wins play their sound only on the first showing; bonus wins replay it on every
		// showing.
		if (_IsFirstTime || m_WonType == EWonType.WT_BONUS)
		{
			m_Audio.PlayOneShot(m_WonClip);
		}
    }

    public void HideWonEffect(bool _IsFirstTime)
    {
        // Hide the "won effect" for reels (lighting) and hide the outlines.
        if (m_WonType == EWonType.WT_SCATTER || _IsFirstTime)
        {
            // Line symbols are reset only on the first pass, while scatter symbols are reset every
            // time. Outlines are hidden on every call.
            foreach(CSymbolEmperorOfChina _Symbol in m_Symbols)
            {
                _Symbol.HideWonEffect();
            }
        }
		m_PayLine.HideOutLines();
    }

    public float GetShowTime()
    {
        return m_ShowTime;
    }

	public bool IsScatter()
	{
		// At least 3 scatters are required for the scatter win effect.
		return m_WonType == EWonType.WT_SCATTER && m_Symbols.Count >= MinBonusScatterCount;
	}
}
