// Stand-in for the Input System's per-frame update (Input System package): the host's frame step calls InputState.NextFrame() at the start of each frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputState
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        // A device set to null (none connected) is left out.
        internal static InputDevice[] devices => new InputDevice[] { Mouse.current, Keyboard.current, Gamepad.current }.Where(d => d != null).ToArray();

        // Latches what the host set since the last frame (wasPressedThisFrame holds for this frame
        // only), switches the control scheme to the device used, then updates the enabled actions.
        internal static void NextFrame()
        {
            string usedScheme = null;
            foreach (InputDevice device in devices)
            {
                device.Latch();
                if (device.actuatedThisFrame)
                {
                    usedScheme = device is Gamepad ? PlayerInput.GamepadScheme : PlayerInput.KeyboardMouseScheme;
                }
            }
            if (usedScheme != null)
            {
                PlayerInput.SwitchAll(usedScheme);
            }
            foreach (InputAction action in enabledActions.ToArray())
            {
                if (action.enabled)
                {
                    action.Update();
                }
            }
        }

        // Fresh devices with nothing held, and no live actions or players (for Engine.Reset).
        public static void Reset()
        {
            Mouse.current = new Mouse();
            Keyboard.current = new Keyboard();
            Gamepad.current = new Gamepad();
            enabledActions.Clear();
            PlayerInput.ClearAll();
        }
    }
}
