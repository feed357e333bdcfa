/*
 * Forwards a call to the bonus-game controller's icon-selection sound, doing nothing when no
 * controller is assigned.
 */
using UnityEngine;

public class CBonusSymbolAnimPoseidonsTreasures : MonoBehaviour
{
    public CBonusGamePoseidonsTreasures BonusGameController;

    public void PlaySelectIconsSound()
    {
        if (BonusGameController != null)
        {
            BonusGameController.PlaySelectIconsSound();
        }
    }
}
