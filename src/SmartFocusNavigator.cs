/*
 * Moves a single focus among registered UI elements using a gamepad's left stick or d-pad, or the
 * arrow keys when no gamepad was found at enable. Elements join through Register, and the first
 * registered one gets focus at Start or on the first move. Each move picks the best mix of
 * distance and alignment inside an angle cone, a cooldown throttles repeats, submit clicks the
 * focused element, and a highlight eases toward it every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Collections.Generic;

public class SmartFocusNavigator : MonoBehaviour
{
    /// <summary>
    /// Overwritten in Awake by each new instance.
    /// </summary>
    public static SmartFocusNavigator Instance;

    [SerializeField] private RectTransform focusHighlight;
    [SerializeField] private float inputThreshold = 0.6f;
    [SerializeField] private float stickCooldown = 0.2f;
    [SerializeField] private float angleThreshold = 75f;

    private List<FocusableUIElement> elements = new();
    private FocusableUIElement current;
    private float stickTimer;

    private Gamepad gamepad;
    private Keyboard keyboard;

    private void Awake() => Instance = this;

    private void OnEnable()
    {
        gamepad = Gamepad.current;
        keyboard = Keyboard.current;
    }

    private void Start()
    {
        // Elements registered after Start get no initial focus here; TryMoveFocus covers that on
        // the first move.
        if (elements.Count > 0)
        {
            current = elements[0];
            current.OnFocus();
        }
    }

    private void Update()
    {
        Vector2 input = Vector2.zero;

        // Read stick or keyboard
        if (gamepad != null)
        {
            input = gamepad.leftStick.ReadValue();
            if (input == Vector2.zero)
                input = gamepad.dpad.ReadValue();
        }
        else if (keyboard != null)
        {
            input.x = (keyboard.rightArrowKey.isPressed ? 1 : 0) - (keyboard.leftArrowKey.isPressed ? 1 : 0);
            input.y = (keyboard.upArrowKey.isPressed ? 1 : 0) - (keyboard.downArrowKey.isPressed ? 1 : 0);
        }

        // The timer keeps falling while input is idle, so a fresh push moves at once; holding
        // repeats every stickCooldown seconds.
        if (input.magnitude > inputThreshold && stickTimer <= 0f)
        {
            TryMoveFocus(input.normalized);
            stickTimer = stickCooldown;
        }
        else
        {
            stickTimer -= Time.unscaledDeltaTime;
        }

        if ((gamepad != null && gamepad.buttonSouth.wasPressedThisFrame) ||
            (keyboard != null && keyboard.enterKey.wasPressedThisFrame))
        {
            current?.InvokeClick();
        }

        // Animate highlight "blob"
        if (focusHighlight && current)
        {
            // Factor 12 × frame time eases about 20% of the gap per frame at 60 fps.
            focusHighlight.position = Vector3.Lerp(focusHighlight.position, current.GetScreenPosition(), Time.unscaledDeltaTime * 12f);
        }
    }

    public void Register(FocusableUIElement e)
    {
        if (!elements.Contains(e)) elements.Add(e);
    }

    public void Unregister(FocusableUIElement e)
    {
        elements.Remove(e);
        // A focused element that leaves drops the focus, so submit and the highlight skip it.
        if (current == e) current = null;
    }

    private void TryMoveFocus(Vector2 direction)
    {
        if (elements.Count == 0) return;

        if (current == null)
        {
            current = elements[0];
            current.OnFocus();
            return;
        }

        FocusableUIElement best = null;
        float bestScore = float.MaxValue;
        Vector2 origin = current.GetScreenPosition();

        foreach (var e in elements)
        {
            if (e == current) continue;

            Vector2 dir = e.GetScreenPosition() - origin;
            float angle = Vector2.Angle(direction, dir);

            if (angle > angleThreshold) continue;

            // Example: 100 px at 10° scores 105 and beats 80 px at 60°, which scores 110.
            float score = dir.magnitude + angle * 0.5f; // Prefer closer + aligned
            if (score < bestScore)
            {
                best = e;
                bestScore = score;
            }
        }

        // With nothing inside the cone, focus stays put.
        if (best != null)
        {
            current.OnUnfocus();
            current = best;
            current.OnFocus();
        }
    }

    /// <summary>
    /// Focuses e even if it was never registered; e must not be null.
    /// </summary>
    public void ForceFocus(FocusableUIElement e)
    {
        if (current != null) current.OnUnfocus();
        current = e;
        e.OnFocus();
    }
}
