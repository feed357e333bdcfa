/*
 * Holds one winning combination and shows or clears it on demand: it highlights the symbols, draws
 * the pay-line outline and plays the win sound. GetShowTime tells the caller how long the win
 * stays on screen.
 */
using System.Collections.Generic;
using UnityEngine;

public class CWonLineIdolsOfAztecs
{
	private int m_ScoreValue;
	private CPayLine m_PayLine;
	private List<int> m_OutLineCells;
	
	private List<CSymbolIdolsOfAztecs> m_Symbols;
	
	private float m_ShowTime;
	private EWonType m_WonType;

	private AudioSource m_Audio;
	private AudioClip m_WonClip;

	private float MinShowingTime = 0.7f;
	private int MinBonusScatterCount = 3;
	
	public CWonLineIdolsOfAztecs(int _ScoreValue, CPayLine _PayLine, List<int> _OutLineCells, List<CSymbolIdolsOfAztecs> _Symbols, float _ShowTime, EWonType _WonType, AudioSource _Audio, AudioClip _WonClip)
	{
		m_ScoreValue = _ScoreValue;
		m_PayLine = _PayLine;
		m_OutLineCells = _OutLineCells;
		m_Symbols = _Symbols;
		m_WonType = _WonType;
		m_Audio = _Audio;
		// Base wins stay at least 0.7 s even if their clip is shorter; other types last exactly as
		// long as the clip.
		m_ShowTime = _WonType == EWonType.WT_BASE ? Mathf.Max(_WonClip.length, MinShowingTime) : _WonClip.length;
		m_WonClip = _WonClip;
	}

	public void ShowWonEffect( bool _IsFirstTime )
	{
		foreach (CSymbolIdolsOfAztecs _Symbol in m_Symbols)
		{
			_Symbol.SetBaseColor();
			if (m_WonType == EWonType.WT_SCATTER)
			{
				_Symbol.ShowWonEffect(m_WonType);
			}
		}
		m_PayLine.ShowOutLine(m_ScoreValue, m_OutLineCells, true);
		m_PayLine.SetLabelBaseColor();

		// Bonus wins replay their sound on every showing, while other wins play it only the first
		// time.
		if(_IsFirstTime || m_WonType == EWonType.WT_BONUS)
		{
			m_Audio.PlayOneShot(m_WonClip);
		}
	}
	
	public void HideWonEffect(bool _IsFirstTime)
	{
		// Symbol animations are reset for scatter wins, which started them, and on the first hide.
		if (m_WonType == EWonType.WT_SCATTER || _IsFirstTime)
		{
			foreach (CSymbolIdolsOfAztecs _Symbol in m_Symbols)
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
		// A scatter win counts as a bonus trigger only with at least three symbols.
		return (m_WonType == EWonType.WT_SCATTER) && (m_Symbols.Count >= MinBonusScatterCount);
	}
}
