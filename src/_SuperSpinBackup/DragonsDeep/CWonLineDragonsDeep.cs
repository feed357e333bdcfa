/*
 * Holds one winning result and drives how it is shown. The constructor stores the symbols, outline
 * cells, pay line and audio, and fixes how long the win stays on screen. ShowWonEffect lights up
 * the win and plays its clip, HideWonEffect clears it, and GetShowTime gives the time between the
 * two. IsScatter and GetWinQtyScatters report on scatter wins.
 */
using UnityEngine;
using System.Collections.Generic;

public class CWonLineDragonsDeep{
	int m_ScoreValue ;						//import if it is scoring line
	System.Collections.Generic.List<int> m_OutLineCells;		//import to draw outline
	System.Collections.Generic.List<CSymbolDragonsDeep> m_Symbols;
	float m_ShowTime ;	//Win line will expired after this time
	EWonType m_WonType ;
	float MinShowingTime = 0.7f;
	int MinBonusScatterCount = 3;

	AudioSource m_Audio;
	AudioClip m_WonClip;
	CPayLine m_PayLine;


	public CWonLineDragonsDeep(int _ScoreValue, CPayLine _PayLine, List<int> _OutLineCells, List<CSymbolDragonsDeep> _Symbols, 
	                 float _ShowTime, EWonType _WonType, AudioSource _Audio, AudioClip _WonClip)
	{
		m_ScoreValue = _ScoreValue; 
		m_PayLine = _PayLine;
		m_OutLineCells = _OutLineCells;
		m_Symbols = _Symbols;
		m_WonType = _WonType;

		m_Audio = _Audio;
		
        // A bonus win stays up for at least 0.7 seconds, so a 0.4 second clip still shows for 0.7.
        // Every other win lasts exactly as long as its clip.
        m_ShowTime = _WonType == EWonType.WT_BONUS ? Mathf.Max(_WonClip.length, MinShowingTime) : _WonClip.length ;
		m_WonClip = _WonClip;
	}

	public void ShowWonEffect(bool _IsFirstTime){
		foreach (CSymbolDragonsDeep i in m_Symbols) {
			i.SetBaseColor();
			// Every symbol gets its base colour reset, but only scatter wins also play the
			// per-symbol won effect.
			if(m_WonType == EWonType.WT_SCATTER){
				i.ShowWonEffect(m_WonType);
			}
        }

		//all symbols of the line will be displayed
		m_PayLine.ShowOutLine(m_ScoreValue, m_OutLineCells, true);
		m_PayLine.SetLabelBaseColor ();
		
		//play sound if it is the first time played or just is a Bonus
		if(_IsFirstTime || m_WonType == EWonType.WT_BONUS)
			m_Audio.PlayOneShot(m_WonClip);
		
	}
	public void HideWonEffect(bool _IsFirstTime){
		// Symbol effects are cleared for scatters always, and for other win types only on the
		// first pass.
		if (m_WonType == EWonType.WT_SCATTER || _IsFirstTime) {
			foreach (CSymbolDragonsDeep i in m_Symbols) {
				i.HideWonEffect();
			}
		}

		m_PayLine.HideOutLines();
	}

	public float GetShowTime()   {  return m_ShowTime ;}
    public bool IsScatter()   
    {
        // A scatter win needs at least three symbols, so two scatters return false.
        if ( m_WonType == EWonType.WT_SCATTER && m_Symbols.Count >= MinBonusScatterCount) 
        {
            return true;
        }
        else
        {
            return false;
        }
        
    }

    public int GetWinQtyScatters()
    {
        if (m_WonType == EWonType.WT_SCATTER)
        {
            return m_Symbols.Count;
        }
        else
        {
            return 0;
        }
    }
};
