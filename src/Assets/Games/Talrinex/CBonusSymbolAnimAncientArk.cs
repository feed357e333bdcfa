/*
 * Forwards page-start and page-completion callbacks to the bonus controller, ignoring them while
 * no controller is assigned.
 */
using UnityEngine;

public class CBonusSymbolAnimAncientArk : MonoBehaviour
{
    public CBonusGameAncientArk BonusGameController;
    public void AnimationStart()
    {
        if (BonusGameController != null)
        {
            BonusGameController.AnimationOpenIconStart();
        }
    }

    public void AnimatopnCompleted()
    {
        if (BonusGameController != null)
        {
            BonusGameController.AnimationOpenIconCompleted();
        }
    }
}
