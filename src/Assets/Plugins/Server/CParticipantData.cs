/// <summary>
/// Holds a participant's name, m_FBId string and integer score in public fields filled by the
/// constructor.
/// </summary>
public class CParticipantData
{
    public string m_Name;
    public string m_FBId;
    public int m_Score;

    public CParticipantData(string _Name, string _FBId, int _Score)
    {
        m_Name = _Name;
        m_FBId = _FBId;
        m_Score = _Score;
    }
}
