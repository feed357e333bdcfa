/*
 * Fills one leaderboard row of the tournament game with place, name and score, and loads the
 * participant's Facebook avatar, keeping the current sprite if none arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CTournamentParticipantUI : MonoBehaviour
{
    public Text PositionNameText;
    public Text ScoreText;
    public Image AvatarImage;

    private string m_FBId;

    private static Dictionary<string, Sprite> CashFBAvatar;

    public void SetData(int _Position, string _Name, string _FBId, int _Score)
    {
        PositionNameText.text = _Position + "." + _Name;
        m_FBId = _FBId;
        ScoreText.text = _Score.ToString();

        UserManager.Instance.GetFBAvatar(m_FBId, (Avatar) =>
        {
            if (Avatar)
            {
                AvatarImage.sprite = Avatar;
            }
        }, 210);
    }
}
