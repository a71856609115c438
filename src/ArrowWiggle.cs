/*
 * Wiggles a UI element around its starting anchored position forever, using half-second eased
 * tweens that alternate between base plus moveVector and base minus moveVector.
 */
using PrimeTween;
using UnityEngine;

public class ArrowWiggle : MonoBehaviour
{
    [SerializeField] Vector2 moveVector;

    private RectTransform rectTransform;
    private Vector2 basePos;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        basePos = rectTransform.anchoredPosition;
        StartCoroutine(MoveCoroutine(moveVector));
    }

    System.Collections.IEnumerator MoveCoroutine(Vector2 direction)
    {
        Tween.Custom(rectTransform.anchoredPosition, basePos+direction, 0.5f, newVal =>
        {
            rectTransform.anchoredPosition = newVal;
        }, Ease.InOutQuad);

        yield return new WaitForSeconds(0.5f);
        // Each call starts the next with the direction negated; the first tween covers moveVector
        // once, and every later one starts at the opposite extreme, so it covers twice that
        // distance.
        StartCoroutine(MoveCoroutine(-direction));
    }
}
