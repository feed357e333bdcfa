using System.Collections.Generic;
using UnityEngine;

public class CWonLineLuckyCoin
{
	private int						m_ScoreValue;			//  очки за выигрыш
	private CPayLine					m_PayLine;				//  выигрышная линия
	private	List<int>				m_OutLineCells;			//  окантовка выигрыша
	private List<CSymbolLuckyCoin>		m_Symbols;				//  задействованные символы
	private float					m_ShowTime;				//  время в течении которого отображается выигрыш
	private EWonType				m_WonType;				//  тип выигрыша
	private	float					MinShowingTime = 0.7f;	//  минимальное время показа выигрыша
	//  Количество Scatter для бонусной игры
	private	int						MinBonusScatterCount = 3;
	private	AudioSource				m_Audio;				//  Аудио для выигрыша
	private	AudioClip				m_WonClip;				//  Аудио для выигрыша

	//  Конструктор выигрышной линии
	public CWonLineLuckyCoin(int _ScoreValue, CPayLine _PayLine, List<int> _OutLineCells, List<CSymbolLuckyCoin> _Symbols, float _ShowTime, EWonType _WonType, AudioSource _Audio, AudioClip _WonClip)
	{
		m_ScoreValue = _ScoreValue;
		m_PayLine = _PayLine;
		m_OutLineCells = _OutLineCells;
		m_Symbols = _Symbols;
		m_WonType = _WonType;
		m_Audio = _Audio;
		// Scatter wins show for at least MinShowingTime, other wins for exactly the clip length.
		// Example: a 0.4 s clip gives 0.7 s for a scatter and 0.4 s otherwise.
		m_ShowTime = (_WonType == EWonType.WT_SCATTER) ? Mathf.Max(_WonClip.length, MinShowingTime) : _WonClip.length;
		m_WonClip = _WonClip;
	}
	
	//  Показывает эффект выигрыша
	public	void	ShowWonEffect( bool _IsFirstTime )
	{
		foreach( CSymbolLuckyCoin Symbol in m_Symbols )
		{
			// Every symbol on the line gets its base colour back; only scatter symbols also play
			// their win animation.
			Symbol.SetBaseColor();
			if( m_WonType == EWonType.WT_SCATTER )
				Symbol.ShowWonEffect( m_WonType );
		}
		m_PayLine.ShowOutLine( m_ScoreValue, m_OutLineCells, true );
		m_PayLine.SetLabelBaseColor();
		// The sound plays on the first showing; bonus wins replay it every time.
		if (_IsFirstTime || m_WonType == EWonType.WT_BONUS)
			m_Audio.PlayOneShot( m_WonClip );
	}
	
	//  Скрывает эффект выигрыша
	public	void	HideWonEffect(bool _IsFirstTime)
	{
		// Symbol animations are reset only for scatters or on the first pass; the outline is
		// always hidden.
		if( m_WonType == EWonType.WT_SCATTER || _IsFirstTime )
		{
			foreach( CSymbolLuckyCoin Symbol in m_Symbols )
			{
				Symbol.HideWonEffect();
			}
		}
		m_PayLine.HideOutLines();
	}
	
	//  возвращает время отображения выигрыша в секундах
	public	float	GetShowTime()
	{
		return m_ShowTime;
	}
	
	//  проверяет является ли этот выигрыш Скаттерным
	public	bool	IsScatter()
	{
		// A scatter win counts only with at least MinBonusScatterCount symbols.
		return (m_WonType == EWonType.WT_SCATTER) && !(m_Symbols.Count < MinBonusScatterCount);
	}
}
