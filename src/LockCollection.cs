/*
 * A lock icon with a settable fill amount that wiggles with a punch rotation when the pointer
 * enters it.
 */
using PrimeTween;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LockCollection : MonoBehaviour, IPointerEnterHandler
{
    [SerializeField] private Image lockFill;

    private Tween wiggleTween;

    public void SetFill(float fillAmount)
    {
        lockFill.fillAmount = fillAmount;
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        Wiggle();
    }

    private void Wiggle()
    {
        // A wiggle that is still running is not restarted when the pointer enters again; a default
        // tween is not alive, so the first hover always wiggles.
        if (!wiggleTween.isAlive)
        {
            wiggleTween = Tween.PunchLocalRotation(transform, Vector3.forward * 20, 1f, 4, true, Ease.InOutQuad);
        }
    }
}
