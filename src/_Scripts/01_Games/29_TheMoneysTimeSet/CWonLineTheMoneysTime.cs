/*
 * Holds one win and runs its effect: the constructor fixes the score, pay line, outline cells,
 * symbols and a display time taken from the win sound. ShowWonEffect draws the pay-line outline
 * with the score and plays the sound, and HideWonEffect hides it. GetShowTime tells callers how
 * long the outline stays up, and IsScatter picks out scatter wins.
 */
using UnityEngine;
using System.Collections.Generic;

public class CWonLineTheMoneysTime
{
    // 点数 
    private int m_ScoreValue;

    // 払い出しライン 
    private CPayLine m_PayLine;

    // 外付けラインに使用するセル番号リストの記録 
    private List<int> m_OutLineCells;

    // 当選に関与したシンボルリスト 
    private List<CSymbolTheMoneysTime> m_Symbols;

    // アウトライン表示時間 
    private float m_ShowTime;

    // 当選タイプ 
    private EWonType m_WonType;

    // 当選SE再生用オーディオ 
    private AudioSource m_Audio;

    // 当選SEクリップ 
    private AudioClip m_WonClip;

    // アウトライン表示最短時間 
    private float MinShowingTime = 0.7f;

    // ボーナス演出成立の最小数 
    private int MinBonusScatterCount = 3;

    // コンストラクタ 
    public CWonLineTheMoneysTime(int _ScoreValue, CPayLine _PayLine, List<int> _OutLineCells, List<CSymbolTheMoneysTime> _Symbols, float _ShowTime, EWonType _WonType, AudioSource _Audio, AudioClip _WonClip)
    {
        m_ScoreValue = _ScoreValue;
        m_PayLine = _PayLine;
        m_OutLineCells = _OutLineCells;
        m_Symbols = _Symbols;
        m_WonType = _WonType;
        m_Audio = _Audio;
        // Scatter wins show for at least 0.7 s, so a 0.4 s clip gives 0.7 and a 1.2 s clip gives
        // 1.2; other wins use the clip length as is, and the clip must not be null.
        m_ShowTime = (_WonType == EWonType.WT_SCATTER ? Mathf.Max(_WonClip.length, MinShowingTime) : _WonClip.length);
        m_WonClip = _WonClip;
    }

    // 当選演出表示 
    public void ShowWonEffect(bool _IsFirstTime)
    {
        foreach (CSymbolTheMoneysTime _Symbol in m_Symbols)
        {
            _Symbol.SetBaseColor();

            // Only scatter wins start the symbols' own win animation here; other types only get
            // their base color reset.
            if (m_WonType == EWonType.WT_SCATTER)
            {
                _Symbol.ShowWonEffect(m_WonType);
            }
        }

        m_PayLine.ShowOutLine(m_ScoreValue, m_OutLineCells, true);

        m_PayLine.SetLabelBaseColor();

        // The sound plays on the first showing, and on every showing for bonus wins.
        if (_IsFirstTime || m_WonType == EWonType.WT_BONUS)
        {
            // SEを鳴らす 
            m_Audio.PlayOneShot(m_WonClip);
        }
    }

    // 当選演出非表示 
    public void HideWonEffect(bool _IsFirstTime)
    {
        // ボーナスはここでアニメーション停止しない 
        if (m_WonType == EWonType.WT_SCATTER || _IsFirstTime)
        {
            // Non-scatter symbol animations are stopped only on the first call.
            foreach (CSymbolTheMoneysTime _Symbol in m_Symbols)
            {
                _Symbol.HideWonEffect();
            }
        }

        // 外枠非表示 
        m_PayLine.HideOutLines();
    }

    // アウトライン表示時間を取得する 
    public float GetShowTime()
    {
        return m_ShowTime;
    }

    // スキャッター演出判定 
    public bool IsScatter()
    {
        // Two scatter symbols return false, and three or more return true.
        if (m_WonType == EWonType.WT_SCATTER && m_Symbols.Count >= MinBonusScatterCount)
        {
            return true;
        }
        return false;
    }
}
