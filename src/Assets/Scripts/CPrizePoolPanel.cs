/*
 * Fills one row with a rank and a formatted prize pool, then parents it under a page at unit
 * scale.
 */
using UnityEngine;
using UnityEngine.UI;


public class CPrizePoolPanel : MonoBehaviour
{
    public Text RankText;
    public Text PrizePoolText;
    
    public void Init(int _Rank, int _PrizePool, int _PositnionOffsetY, RectTransform _ParentPage)
    {
        RankText.text         = "Rank: " + _Rank.ToString();
        PrizePoolText.text    = UserManager.Instance.FormatCredits(_PrizePool);

        gameObject.GetComponent<Transform>().SetParent(_ParentPage);
        transform.localScale = new Vector3(1.0f,1.0f,1.0f);
        // The offset is negated, so larger values place the row lower.
        transform.localPosition = new Vector3(0.0f, -_PositnionOffsetY, 0.0f);
    }
}
