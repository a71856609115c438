/*
 * Slides this object's RectTransform along y between slots, one cell per step, and punches the
 * scale of each slot it passes. MoveToIndex queues one delayed tween per step, and ResetIndex
 * stops those tweens and snaps back to the origin.
 */
using System.Collections.Generic;
using UnityEngine;
using PrimeTween;

public class SelectedSlotVerticalLine : MonoBehaviour
{
    [SerializeField]
    float cellYSize = 10;

    [SerializeField]
    float durationByIndex = 1;

    [SerializeField]
    RectTransform[] allIndexRectTransform = new RectTransform[9];

    [SerializeField]
    RectTransform rectTransform;

    int currentIndex;
    // The step tweens of the moves since the last reset, so a reset can stop them.
    List<Tween> moveTweens = new List<Tween>();

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    public void ResetIndex()
    {
        foreach (Tween moveTween in moveTweens)
        {
            moveTween.Stop();
        }
        moveTweens.Clear();
        currentIndex = 0;
        rectTransform.anchoredPosition = Vector2.zero;
    }

    public void MoveToNextIndex()
    {
        // Stops at the last slot, so the array length bounds the index.
        if (currentIndex != allIndexRectTransform.Length - 1)
        {
            MoveToIndex(currentIndex + 1);
        }
    }

    public void MoveToIndex(int index)
    {
        int length = Mathf.Abs(index - currentIndex);
        int step = index > currentIndex ? 1 : -1;

        for (int i = 0; i < length; i++)
        {
            // Moving from 2 to 5 with cellYSize 10 gives three tweens, 20→30, 30→40 and 40→50,
            // delayed by 0, 1 and 2 step durations.
            float from = cellYSize * Mathf.Lerp(currentIndex, index, (float)i / length);
            float to = cellYSize * Mathf.Lerp(currentIndex, index, (float)(i + 1) / length);
            float localDelay = i * durationByIndex;

            moveTweens.Add(Tween.Custom(from, to, durationByIndex, (newVal) =>
            {
                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, newVal);
            },cycles: 1, ease: Ease.OutBack, startDelay: localDelay));

            // Punches slots 3, 4 and 5 in that move, all at once, without the step's delay.
            Tween.PunchScale(allIndexRectTransform[currentIndex + step * (1 + i)], Vector3.one * 2, 0.5f, 10, true);

        }

        // Set before the tweens finish, so a following call plans from the target, not the
        // on-screen position.
        currentIndex = index;
    }

    public float GetDurationByIndex()
    {
        return durationByIndex;
    }

    [ContextMenu("Move To 8")]
    public void MoveTo8()
    {
        MoveToIndex(8);
    }

    [ContextMenu("Move To 0")]
    public void MoveTo0()
    {
        MoveToIndex(0);
    }
}
