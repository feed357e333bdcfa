/*
 * Relays two animation-event callbacks to the bonus game controller, and does nothing if no
 * controller is assigned.
 */
using UnityEngine;

public class CBonusGameAnimDelegateBookOfMaya : MonoBehaviour
{
	public CBonusGameBookOfMaya BonusGameController;

	public void AnimationOpenBookCompleted()
	{
		if (BonusGameController != null) {
			BonusGameController.AnimationOpenBookCompleted ();
		}
	}

	public void AnimationOpenPageCompleted()
	{
		if (BonusGameController != null) {
			BonusGameController.AnimationOpenPageCompleted ();
		}
	}
}
