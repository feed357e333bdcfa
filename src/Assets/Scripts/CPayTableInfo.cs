/*
 * Writes each configured symbol's pay amounts into its text boxes, one per pay entry, scaled by
 * the current bet.
 */
using System.Collections.Generic;
using UnityEngine;

public class CPayTableInfo : MonoBehaviour
{
    [System.Serializable]
    public class CPayTableInfoObgect
    {
        public CSymbolBase m_Symbol;
        public List<TMPro.TextMeshProUGUI> m_PayDataTexts;
    }

    public List<CPayTableInfoObgect> m_PayInfoObjects;

    public void UpdatePayInfoControls( int _Bet, int _PayLinesCount)
    {
        foreach( var PayInfoObject in m_PayInfoObjects )
        {
            var PayDataTexts    = PayInfoObject.m_PayDataTexts;
            int PayCount        = PayDataTexts.Count;

            CSymbolBase Symbol  = PayInfoObject.m_Symbol;

            for (int i = 0; i < PayCount; ++i)
            {
                // Scatter amounts also scale by the pay line count: cost 10, bet 2 and 20 lines
                // show 400 for a scatter and 20 for other symbols. PayData needs at least as many
                // entries as there are texts.
                int LinesCount  = Symbol.IsScatter() ? _PayLinesCount : 1;

                var PayData     = Symbol.GetPayData();
                int InfoValue   = PayData[i].Cost * _Bet * LinesCount;

                PayDataTexts[i].text    = InfoValue.ToString();
            }
        }
    }
}
