/*
 * Slides a controls-help panel between two anchored positions and fills its three labels with
 * block, cross and mark prompts. When a cancel index is given, after half a second the label at
 * that index keeps its action text and the other two show the cancel text. Passing -1 restores all
 * three prompts and stops the pending delay.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;
using PrimeTween;
using System.Collections;

public class PuzzleControlsHelp : MonoBehaviour
{
    [SerializeField] private Vector2 inPos;
    [SerializeField] private Vector2 outPos;

    [Space]

    [SerializeField] private TextMeshProUGUI leftText;
    [SerializeField] private TextMeshProUGUI rightText;
    [SerializeField] private TextMeshProUGUI middleText;

    [Space]

    [SerializeField] private LocalizedString ID_Block;
    [SerializeField] private LocalizedString ID_Cross;
    [SerializeField] private LocalizedString ID_Mark;
    [SerializeField] private LocalizedString ID_Cancel;

    private bool isOut;

    private bool isCancel;
    private Coroutine cancelCoroutine;

    private RectTransform rectTransform;

    private void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        rectTransform.anchoredPosition = inPos;
    }

    public void ExitDock(bool active)
    {
        isOut = active;

        UpdateOnlyText();

        Tween.Custom(rectTransform.anchoredPosition, active ? outPos : inPos, 1, newVal => rectTransform.anchoredPosition = newVal, Ease.InOutQuad);
    }

    public void SetActiveCancel(int index = -1)
    {
        if (index != -1)
        {
            // Only a call made while not already cancelling starts the delay, so repeated index
            // calls during the wait are ignored.
            if(!isCancel)
                cancelCoroutine = StartCoroutine(DelayCancelActive(index));
        }
        else
        {
            UpdateOnlyText();

            if(cancelCoroutine != null)
                StopCoroutine(cancelCoroutine);
        }

        // Set after the branch, so the first call still sees false above and the coroutine reads
        // true once its delay ends.
        isCancel = index != -1;
    }

    private IEnumerator DelayCancelActive(int index)
    {
        // Scaled time, so this delay does not elapse while the time scale is zero.
        yield return new WaitForSeconds(.5f);

        // A reset to -1 within the half second clears isCancel, so the cancel layout is never
        // applied.
        if (isCancel)
        {
            UpdateOnlyText(index);
        }
    }

    public void UpdateOnlyText(int index = -1)
    {
        string cancelText = ID_Cancel.GetLocalizedString();

        leftText.text = cancelText;
        rightText.text = cancelText;
        middleText.text = cancelText;

        // Index -1 restores every label; 0, 1 and 2 keep only the left, right or middle label
        // respectively.
        if (index == -1 || index == 0)
            leftText.text = ID_Block.GetLocalizedString();

        if (index == -1 || index == 1)
            rightText.text = ID_Cross.GetLocalizedString();

        if (index == -1 || index == 2)
            middleText.text = ID_Mark.GetLocalizedString();
    }
}
