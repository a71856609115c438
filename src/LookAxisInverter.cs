/*
 * Inverts the X and Y axes of the UI "Navigate" action by overriding its binding processors, and
 * starts with neither axis inverted.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class LookAxisInverter : MonoBehaviour
{
    [SerializeField] private PlayerInput playerInput;
    private const string NavigateActionName = "Navigate";

    private void Start()
    {
        SetInvertUINavigation(false, false);
    }

    public void SetInvertUINavigation(bool invertX, bool invertY)
    {
        // For invertX true and invertY false, the processor is
        // "invertVector2(invertX=true,invertY=false)"; with neither set, an empty string is
        // passed.
        playerInput.actions[NavigateActionName].ApplyBindingOverride(new InputBinding
        {
            overrideProcessors =            invertX || invertY ? $"invertVector2(invertX={invertX.ToString().ToLower()},invertY={invertY.ToString().ToLower()})"
            : string.Empty
        });
    }
}
