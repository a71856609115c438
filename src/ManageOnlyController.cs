using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using UnityEngine.EventSystems;

/// <summary>
/// Global record of whether the "Gamepad" scheme is active. On each controls change, it toggles
/// registered objects and cursor visibility.
/// </summary>
public static class ManageOnlyController
{
    private static List<SetActiveOnControllerOnly> controllerOnlyObjects = new List<SetActiveOnControllerOnly>();
    private static PlayerInput playerInput;
    private static bool isControllerActive = false;

    public static bool IsControllerActive() => isControllerActive;

    // Register a new object
    public static void AddObject(SetActiveOnControllerOnly obj)
    {
        // Duplicates are ignored. A new object is hidden at once under keyboard and mouse, but it
        // is not forced active under gamepad.
        if (!controllerOnlyObjects.Contains(obj))
        {
            controllerOnlyObjects.Add(obj);
            // If currently KBM, hide immediately
            if (!isControllerActive)
                SafeSetActive(obj, false);
        }
    }

    // Unregister an object
    public static void RemoveObject(SetActiveOnControllerOnly obj)
    {
        if (controllerOnlyObjects.Contains(obj))
        {
            controllerOnlyObjects.Remove(obj);
        }
    }

    // Call this from any GameObject to assign the PlayerInput reference
    public static void SetPlayerInput(PlayerInput pi)
    {
        // Unsubscribe from old one
        if (playerInput != null)
            playerInput.onControlsChanged -= OnDeviceChange;

        // The old PlayerInput is unsubscribed first, so passing the same one again does not add a
        // second handler.
        playerInput = pi;

        // Subscribe to new one
        if (playerInput != null)
        {
            playerInput.onControlsChanged += OnDeviceChange;
            // Applies the current scheme immediately, because onControlsChanged only fires on
            // later changes.
            OnDeviceChange(playerInput);
        }
    }

    private static void OnDeviceChange(PlayerInput pi)
    {
        // The scheme name must match the actions asset exactly; any other scheme counts as
        // keyboard and mouse.
        bool controllerActive = pi.currentControlScheme == "Gamepad";
        SetActiveAllObjects(controllerActive);

        // Clearing the selection removes the highlight that gamepad navigation left behind.
        if (!controllerActive)
        {
            // If KBM, clear selected UI object
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    private static void SetActiveAllObjects(bool active)
    {
        isControllerActive = active;

        // Cursor visibility
        Cursor.visible = !active;

        // Go through list backwards (so removals are safe)
        for (int i = controllerOnlyObjects.Count - 1; i >= 0; i--)
        {
            SafeSetActive(controllerOnlyObjects[i], active);
        }
    }

    private static void SafeSetActive(SetActiveOnControllerOnly obj, bool active)
    {
        // Unity's overloaded null check makes this skip destroyed components still in the list.
        if (obj != null && obj.gameObject != null)
            obj.SetActive(active);
    }
}
