/*
 * Plays the gain or lose arrow animation by firing the matching Animator trigger. Both methods are
 * also in the editor context menu for testing.
 */
using UnityEngine;

public class GainLoseArrow : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    [ContextMenu("Gain Arrow Test")]
    public void GainArrow()
    {
        animator.SetTrigger("Gain");
    }

    [ContextMenu("Lose Arrow Test")]
    public void LoseArrow()
    {
        animator.SetTrigger("Lose");
    }
}
