/*
 * Relays the book-opening and page-turning animation callbacks raised on this object to the
 * assigned bonus-game controller.
 */
using UnityEngine;

public class CBonusGameAnimDelegatePharaohsRing : MonoBehaviour
{
    /// <summary>
    /// Set outside this code; all three relays read it.
    /// </summary>
    public CBonusGamePharaohsRing BonusGameController;

    // Конец анимации открытия книги
    public void AnimationOpenBookCompleted()
    {
        // Each relay is skipped while no controller is assigned.
        if (BonusGameController != null)
        {
            BonusGameController.AnimationOpenBookCompleted();
        }
    }


    // Начало анимации открытия страницы
    public void AnimationOpenPageStart() 
    {
        if (BonusGameController != null)
        {
            BonusGameController.AnimationOpenPageStart();
        }
    }

    // Конец анимации открытия страницы
    public void AnimationOpenPageCompleted()
    {
        if (BonusGameController != null)
        {
            BonusGameController.AnimationOpenPageCompleted();
        }
    }
}
