// Stand-in for UnityEngine.InputSystem.PlayerInput (Input System package): the player's actions and control scheme, which switches when a device of the other scheme is used.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        internal const string KeyboardMouseScheme = "Keyboard&Mouse";
        internal const string GamepadScheme = "Gamepad";

        private static readonly List<PlayerInput> enabledPlayers = new List<PlayerInput>();
        // The scheme of the device last used: a PlayerInput made later (the next scene's) starts on it.
        private static string lastScheme = KeyboardMouseScheme;

        // The actions asset set in the inspector (the host's scene builder).
        [SerializeField] private InputActionAsset actionAsset;

        public InputActionAsset actions => actionAsset;
        public string currentControlScheme { get; private set; } = lastScheme;

        public event Action<PlayerInput> onControlsChanged;

        // Raises onControlsChanged when the scheme really changes.
        public void SwitchControlScheme(string scheme)
        {
            lastScheme = scheme;
            if (scheme == currentControlScheme)
            {
                return;
            }
            currentControlScheme = scheme;
            onControlsChanged?.Invoke(this);
        }

        internal static void SwitchAll(string scheme)
        {
            foreach (PlayerInput player in enabledPlayers.ToArray())
            {
                player.SwitchControlScheme(scheme);
            }
        }

        internal static void ClearAll()
        {
            enabledPlayers.Clear();
            lastScheme = KeyboardMouseScheme;
        }

        private void OnEnable()
        {
            enabledPlayers.Add(this);
            foreach (InputAction action in actionAsset.allActions)
            {
                action.Enable();
            }
        }

        private void OnDisable()
        {
            enabledPlayers.Remove(this);
        }

        private void OnDestroy()
        {
            foreach (InputAction action in actionAsset.allActions)
            {
                action.Disable();
            }
        }
    }
}
