/*
 * One row of the tournament history page, showing the match type, date, place and prize, counting
 * down a pending match and offering a take-prize button. The parent CTournamentHistory creates it
 * through Init and receives its prize and refresh requests.
 */
using UnityEngine;
using UnityEngine.UI;

public class CTournamentHistoryPanel : MonoBehaviour
{
    public Text NmeText;
    public Text DateText;
    public Text PlaceText;
    public Text PrizeText;

    public Button TakeButton;

    private float m_PendingTime;

    private CTournamentHistory m_ParentMenu;

    public CTournamentHistoryPanel()
    {
    }

    private string m_ID;

    private int m_Prize;
    private int m_Place;

    public void Init(string _Nme, int _PendingTime, string _Date, int _Place, int _Prize, int _PositnionOffsetY, bool _ShowTakeButton, string _ID,
        RectTransform _ParentPage, CTournamentHistory _ParentMenu)
    {
        m_ParentMenu = _ParentMenu;
        m_PendingTime = _PendingTime;
        m_ID = _ID;

        m_Prize = _Prize;
        m_Place = _Place;

        NmeText.text = _Nme;
        DateText.text = _Date;

        // A place or prize of -1 marks a match that is still pending; the prize label then shows
        // the pending countdown instead.
        PlaceText.text = _Place != -1 ? _Place.ToString() : "Pending";
        PrizeText.text = _Prize != -1 ? _Prize.ToString() : GetTimeText(_PendingTime);

        gameObject.GetComponent<Transform>().SetParent(_ParentPage);

        transform.localScale = new Vector3(1, 1, 1);
        // Rows stack downwards: with an offset of 160, the row sits at y -230.
        transform.localPosition = new Vector3(0, -_PositnionOffsetY - 70, 0);
        TakeButton.gameObject.SetActive(_ShowTakeButton);
        PrizeText.gameObject.SetActive(!_ShowTakeButton);
    }

    private void Update()
    {
        // A stopped countdown does nothing. When one crosses zero, the parent reloads the history,
        // which destroys and rebuilds every row, this one included.
        if (m_PendingTime <= 0)
        {
            return;
        }

        m_PendingTime -= Time.deltaTime;

        if (m_PendingTime >= 0)
        {
            PrizeText.text = GetTimeText(m_PendingTime);
        }

        if (m_PendingTime <= 0)
        {
            m_ParentMenu.UpdateHistory();
        }
    }

    public void OnTakePrizeButtonClick()
    {
        m_ParentMenu.MenuController.PlaySoundButtonClick();

        m_ParentMenu.TakePrize(m_ID, m_Prize, m_Place);

        // The take button is hidden at once, so the same row cannot be pressed a second time.
        TakeButton.gameObject.SetActive(false);
        PrizeText.gameObject.SetActive(true);
    }

    private string GetTimeText(float _Time)
    {
        string textMin = Mathf.Floor(_Time / 60).ToString("00");
        string textSec = Mathf.Floor(_Time % 60).ToString("00");

        return textMin + ":" + textSec;
    }
}
