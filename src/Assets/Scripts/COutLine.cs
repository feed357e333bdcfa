using UnityEngine;
using UnityEngine.UI;

// Frame drawn around one winning cell of a pay line, in the line's color
public class COutLine : MonoBehaviour
{
    public SpriteRenderer       FrameSprite;
    public Text                 ScoreText;

    // Size of the frame in world units (the cell size)
    public Vector2              FrameSize       = new Vector2(1.0f, 1.0f);

    public void Init(Vector3 _Position, Color _Color)
    {
        transform.position      = _Position;
        FrameSprite.color       = _Color;

        HideScoreLabel();
    }

    public void ShowScoreLabel(int _Score)
    {
        ScoreText.text          = _Score.ToString();
        ScoreText.gameObject.SetActive(true);
    }

    public void HideScoreLabel()
    {
        ScoreText.gameObject.SetActive(false);
    }

    // Point where the segment _From -> _To meets the edge of the frame:
    // where it comes in when _From is outside the frame, where it goes out when _From is inside
    public Vector2 GetCrossingPoint(Vector2 _From, Vector2 _To)
    {
        Vector2 Center          = transform.position;
        Vector2 Min             = Center - FrameSize * 0.5f;
        Vector2 Max             = Center + FrameSize * 0.5f;
        Vector2 Direction       = _To - _From;

        float EnterTime         = 0.0f;
        float ExitTime          = 1.0f;

        if (!ClipAxis(_From.x, Direction.x, Min.x, Max.x, ref EnterTime, ref ExitTime) ||
            !ClipAxis(_From.y, Direction.y, Min.y, Max.y, ref EnterTime, ref ExitTime) ||
            EnterTime > ExitTime)
        {
            return _To;
        }

        return _From + Direction * (EnterTime > 0.0f ? EnterTime : ExitTime);
    }

    private static bool ClipAxis(float _Start, float _Delta, float _Min, float _Max, ref float _EnterTime, ref float _ExitTime)
    {
        if (Mathf.Abs(_Delta) < 0.00001f)
            return _Start >= _Min && _Start <= _Max;

        float FirstTime         = (_Min - _Start) / _Delta;
        float SecondTime        = (_Max - _Start) / _Delta;

        _EnterTime              = Mathf.Max(_EnterTime, Mathf.Min(FirstTime, SecondTime));
        _ExitTime               = Mathf.Min(_ExitTime, Mathf.Max(FirstTime, SecondTime));
        return true;
    }
}
