/*
 * Holds one win from a spin and plays it back: the constructor fixes the win's symbols, payline
 * cells, type and sound, ShowWonEffect highlights them and plays the clip, HideWonEffect clears
 * them, and GetShowTime tells the caller how long to display it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CWonLineCindereela {

    private int m_ScoreValue;
    private CPayLine m_PayLine;
    private List<int> m_OutLineCells;
    private List<CSymbolCindereela> m_Symbols;

    private float m_ShowTime;
    private float MinShowingTime = .7f;

    private int MinBonusScatterCount = 3;
    
    private EWonType m_WonType;

    private AudioSource m_Audio;
    private AudioClip   m_WonClip;

    public CWonLineCindereela(int _ScoreValue, CPayLine _PayLine, List<int> _OutLineCells, List<CSymbolCindereela> _Symbols, float _ShowTime,
        EWonType _WonType, AudioSource _Audio, AudioClip _WonClip)
    {
        m_ScoreValue = _ScoreValue;
        m_PayLine = _PayLine;
        m_OutLineCells = _OutLineCells;
        m_Symbols = _Symbols;

        m_WonType = _WonType;

        m_Audio = _Audio;
        // Base wins last at least 0.7 s, so a 0.4 s clip still shows for 0.7 s; other types use
        // the clip length as is.
        m_ShowTime = m_WonType == EWonType.WT_BASE ? Mathf.Max(_WonClip.length, MinShowingTime) : _WonClip.length;
        m_WonClip = _WonClip;
    }

    public void ShowWonEffect(bool _IsFirstTime)
    {
        foreach (CSymbolCindereela symbol in m_Symbols)
        {
            symbol.SetBaseColor();
            if(m_WonType == EWonType.WT_SCATTER)
            {
                // Only scatter wins get the per-symbol effect; other types just restore the
                // symbols' base color.
                symbol.ShowWonEffect(m_WonType);
            }
        }

        m_PayLine.ShowOutLine(m_ScoreValue, m_OutLineCells, true);
        m_PayLine.SetLabelBaseColor();

        //if it's the first win of this data, play sound
        if (_IsFirstTime || m_WonType == EWonType.WT_BONUS)
        {
            m_Audio.PlayOneShot(m_WonClip);
        }
    }

    public void HideWonEffect(bool _IsFirstTime)
    {
        // Symbol effects are hidden for scatters on every pass, and for other types only on the
        // first.
        if (m_WonType == EWonType.WT_SCATTER || _IsFirstTime)
        {
            foreach (CSymbolCindereela symbol in m_Symbols)
            {
                symbol.HideWonEffect();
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
        // A scatter win with only two symbols returns false; three or more return true.
        return m_WonType == EWonType.WT_SCATTER && !(m_Symbols.Count < MinBonusScatterCount);
    }
}
