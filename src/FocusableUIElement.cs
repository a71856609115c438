/*
 * Makes a UI element usable by SmartFocusNavigator. It registers while enabled, tints its Image
 * yellow when focused, and restores the colour read in Awake when unfocused. It also reports its
 * screen position and can be clicked from code.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class FocusableUIElement : MonoBehaviour
{
    private Image img;
    private Color baseColor;
    private RectTransform rect;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
        img = GetComponent<Image>();
        if (img) baseColor = img.color;
    }

    private void Start()
    {
        // Registers again here in case the navigator's Instance was still null when OnEnable ran.
        SmartFocusNavigator.Instance?.Register(this);
    }

    void OnEnable() => SmartFocusNavigator.Instance?.Register(this);

    void OnDisable() => SmartFocusNavigator.Instance?.Unregister(this);

    public void OnFocus(){ if (img) img.color = Color.yellow;}

    public void OnUnfocus(){if (img) img.color = baseColor;}

    public Vector2 GetScreenPosition()
    {
        // A null camera treats the rect's world position as screen-space overlay coordinates.
        return RectTransformUtility.WorldToScreenPoint(null, rect.position);
    }

    public void InvokeClick()
    {
        // Try Unity UI Button first
        var button = GetComponent<Button>();
        if (button)
        {
            button.onClick.Invoke();
            return;
        }

        // Otherwise, fire a pointer-click event
        ExecuteEvents.Execute(
            gameObject,
            new PointerEventData(EventSystem.current),
            ExecuteEvents.pointerClickHandler
        );
    }
}
