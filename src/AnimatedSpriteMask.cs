/*
 * Copies the renderer's current sprite into the mask every LateUpdate, after animation has run, so
 * the mask matches each animated frame.
 */
using PrimeTween;
using UnityEngine;
using UnityEngine.UI;

public class AnimatedSpriteMask : MonoBehaviour
{
    [SerializeField] private SpriteMask mask;
    [SerializeField] private SpriteRenderer animatedSpriteRenderer;

    void LateUpdate()
    {
        if (mask.sprite != animatedSpriteRenderer.sprite)
        {
            mask.sprite = animatedSpriteRenderer.sprite;
        }
    }
}
