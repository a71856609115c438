using EasyTextEffects;
using PrimeTween;
using TMPro;
using UnityEngine;

/// <summary>
/// One clue cell, with an overlay object that can cover its number.
/// </summary>
public class Indice : MonoBehaviour
{
    [SerializeField] private TextEffect textEffect;
    [SerializeField] private TextMeshProUGUI textMeshProUGUI;
    [SerializeField] private GameObject hideGO;

    public TextEffect GetTextEffect()
    {
        return textEffect;
    }

    public TextMeshProUGUI GetTextMeshProUGUI()
    {
        return textMeshProUGUI;
    }

    /// <summary>
    /// When hiding is turned off, the overlay is deactivated after the shrink tween ends: one
    /// second, or at once when instant. Turning it on again cancels that pending deactivation.
    /// </summary>
    public void HideIndice(bool active, bool instant = false)
    {
        if(active)
        {
            CancelInvoke(nameof(DisableHide));
            hideGO.SetActive(true);
        }
        else
        {
            Invoke(nameof(DisableHide), instant ? 0 : 1);
        }

        Tween.Scale(hideGO.transform, active ? Vector3.one : Vector3.zero, instant ? 0 : 1, Ease.OutBack);
    }

    public void SetHideDeltaSize(Vector2 size)
    {
        hideGO.GetComponent<RectTransform>().sizeDelta = size;
    }

    void DisableHide()
    {
        hideGO.SetActive(false);
    }
}
