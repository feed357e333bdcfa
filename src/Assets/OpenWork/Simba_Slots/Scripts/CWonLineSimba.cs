/*
 * Holds one winning result (score, pay line, outline cells, symbols, won type and sound) and shows
 * or hides it. ShowWonEffect and HideWonEffect can be called repeatedly, with _IsFirstTime marking
 * the first pass. GetShowTime tells how long to hold the result.
 */
using System.Collections.Generic;
using UnityEngine;

//------------------------------------------------------------------
public class CWonLineSimba
{
    public int m_ScoreValue;
    public CPayLine m_PayLine;
    public List<int> m_OutLineCells;
    public List<CSymbolSimba> m_Symbols;
    float m_ShowTime;
    public EWonType m_WonType;
    AudioSource m_Audio;
    AudioClip m_WonClip;
    public ESymbolTypeSimba m_CheckingSymbolType;

    private float MinShowingTime = 0.7f;
    /// <summary>
    /// Scatter symbols needed before IsScatter reports true.
    /// </summary>
    private int MinBonusScatterCount = 3;

    //-------------------------------------------------------------
    public CWonLineSimba(int _ScoreValue, CPayLine _PayLine, List<int> _OutLineCells, List<CSymbolSimba> _Symbols, float _ShowTime,
        EWonType _WonType, AudioSource _Audio, AudioClip _WonClip, ESymbolTypeSimba CheckingSymbolType)
    {
        InitWonLineSimba(_ScoreValue, _PayLine, _OutLineCells, _Symbols, _ShowTime, _WonType, _Audio, _WonClip, CheckingSymbolType);
    }

    public void InitWonLineSimba(int _ScoreValue, CPayLine _PayLine, List<int> _OutLineCells, List<CSymbolSimba> _Symbols, float _ShowTime,
        EWonType _WonType, AudioSource _Audio, AudioClip _WonClip, ESymbolTypeSimba CheckingSymbolType)
    {
        m_ScoreValue = _ScoreValue;
        m_PayLine = _PayLine;
        m_OutLineCells = _OutLineCells;
        m_Symbols = _Symbols;
        m_WonType = _WonType;
        m_Audio = _Audio;
        // The won type whose enum value is 0 lasts at least 0.7 s: a 0.4 s clip gives 0.7 and a
        // 1.2 s clip gives 1.2. Other types use the clip length exactly; _WonClip must not be
        // null.
        m_ShowTime = (_WonType == 0) ? Mathf.Max(_WonClip.length, MinShowingTime) : _WonClip.length;
        m_WonClip = _WonClip;
        m_CheckingSymbolType = CheckingSymbolType;
    }

    public void ShowWonEffect(bool _IsFirstTime)
    {
        foreach (CSymbolSimba symbol in m_Symbols)
        {
            // Every symbol gets its base color back; only scatter wins also play the symbol
            // animation.
            symbol.SetBaseColor();

            if (m_WonType == EWonType.WT_SCATTER)
            {
                symbol.ShowWonEffect(m_WonType);
            }
        }

        m_PayLine.ShowOutLine(m_ScoreValue, m_OutLineCells, false);

        m_PayLine.SetLabelBaseColor();

        // The sound plays on the first showing, and on every showing of a bonus win.
        if (_IsFirstTime || m_WonType == EWonType.WT_BONUS)
        {
            m_Audio.PlayOneShot(m_WonClip);
        }
    }

    public void HideWonEffect(bool _IsFirstTime)
    {
        // Symbol animations are reset on the first hide or for scatter wins; the outlines are
        // hidden every time.
        if (m_WonType == EWonType.WT_SCATTER || _IsFirstTime)
        {
            foreach (CSymbolSimba symbol in m_Symbols)
            {
                symbol.HideWonEffect();
            }
        }

        m_PayLine.HideOutLines();
    }

    public float GetShowTime() { return m_ShowTime; }

    public bool IsScatter()
    {
        // Requires both the scatter type and at least three symbols.
        return m_WonType == EWonType.WT_SCATTER && m_Symbols.Count >= MinBonusScatterCount;
    }
}
