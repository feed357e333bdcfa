/*
 * Forwards animation events from the book animation to the bonus game controller by calling its
 * matching methods; each method does nothing while no controller is assigned.
 */
using UnityEngine;
using TMPro;

public class CBonusGameAnimDelegateBookOfStars : MonoBehaviour
{
    public CBonusGameBookOfStars BonusGameController;
    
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

    public void AnimationFirstCompleted()
    {
        if (BonusGameController != null)
        {
            BonusGameController.AnimationFirstCompleted();
        }
    }

}
