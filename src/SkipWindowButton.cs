using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// The Skip button of a reward window, which turns into Continue once nothing is left to take.
/// </summary>
public class SkipWindowButton : MonoBehaviour
{
    [SerializeField] private LocalizedString ID_Skip;
    [SerializeField] private LocalizedString ID_Continue;
    [SerializeField] private Color warningTextColor = new Color(1f, 0.4f, 0.4f);
    [SerializeField] private Color disabledTextColor = new Color(1f, 1f, 1f, 0.5f);

    private Button button;
    private TextMeshProUGUI text;
    private Color baseTextColor;
    private bool warning;

    private void Awake()
    {
        button = GetComponent<Button>();
        text = GetComponentInChildren<TextMeshProUGUI>();
        baseTextColor = text.color;
    }

    public void SwapToContinue()
    {
        warning = false;
        text.text = ID_Continue.GetLocalizedString();
        UpdateTextColor();
    }

    /// <summary>
    /// warning tints the text, for a skip that leaves rewards behind.
    /// </summary>
    public void SwapToSkip(bool warning)
    {
        this.warning = warning;
        text.text = ID_Skip.GetLocalizedString();
        UpdateTextColor();
    }

    public void SetInteractable(bool interactable)
    {
        button.interactable = interactable;
        UpdateTextColor();
    }

    private void UpdateTextColor()
    {
        if (!button.interactable)
        {
            text.color = disabledTextColor;
            return;
        }
        text.color = warning ? warningTextColor : baseTextColor;
    }
}
