// Stand-in for UnityEngine.InputSystem.InputAction, InputBinding, InputActionAsset and InputActionReference (Input System package): actions read their bound device controls once a frame.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    [Serializable]
    public struct InputBinding
    {
        public string name;
        public string path;
        public string processors;
        public string overrideProcessors;
        public bool isComposite;
        public bool isPartOfComposite;

        public string effectiveProcessors => overrideProcessors ?? processors;
    }

    [Serializable]
    public class InputAction
    {
        public struct CallbackContext
        {
            public InputAction action { get; internal set; }

            public T ReadValue<T>() where T : struct
            {
                return action.ReadValue<T>();
            }
        }

        private const float pressPoint = 0.5f;

        // Set from the actions asset; a composite binding ("2DVector") is followed by its parts
        // (named up, down, left, right).
        public string name;
        [SerializeField] private InputActionType type;
        [SerializeField] private List<InputBinding> bindings;
        [NonSerialized] private bool pressed;
        [NonSerialized] private Vector2 value;
        [NonSerialized] private bool simulatedPressed;

        public bool enabled { get; private set; }
        public bool triggered { get; private set; }

        public event Action<CallbackContext> performed;

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            InputState.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            enabled = false;
            pressed = false;
            triggered = false;
            value = Vector2.zero;
            InputState.enabledActions.Remove(this);
        }

        public bool IsPressed()
        {
            return pressed;
        }

        public T ReadValue<T>() where T : struct
        {
            object result;
            // In this stub every action holds a Vector2, a float read gives its magnitude and a
            // bool read the press state; the Input System reads the bound control's own value type
            // and throws when the requested type does not match it.
            if (typeof(T) == typeof(Vector2))
            {
                result = value;
            }
            else if (typeof(T) == typeof(float))
            {
                result = value.magnitude;
            }
            else if (typeof(T) == typeof(bool))
            {
                result = pressed;
            }
            else
            {
                throw new InvalidOperationException("Cannot read action '" + name + "' as " + typeof(T).Name);
            }
            return (T)result;
        }

        // The mask's path picks the bindings it applies to; no path means every binding.
        public void ApplyBindingOverride(InputBinding bindingOverride)
        {
            for (int i = 0; i < bindings.Count; i++)
            {
                InputBinding binding = bindings[i];
                if (binding.isPartOfComposite || (bindingOverride.path != null && bindingOverride.path != binding.path))
                {
                    continue;
                }
                // Only the processor override is copied here; the Input System also applies the
                // override's path and interactions.
                binding.overrideProcessors = bindingOverride.overrideProcessors;
                bindings[i] = binding;
            }
        }

        // Host side: holds the action as if a bound button were held, from the next frame on.
        public void Press()
        {
            simulatedPressed = true;
        }

        public void Release()
        {
            simulatedPressed = false;
        }

        // Called by InputState.NextFrame after the devices latched.
        internal void Update()
        {
            Vector2 newValue = simulatedPressed ? new Vector2(1f, 0f) : Vector2.zero;
            for (int i = 0; i < bindings.Count; i++)
            {
                InputBinding binding = bindings[i];
                if (binding.isPartOfComposite)
                {
                    continue;
                }
                Vector2 bindingValue = binding.isComposite ? ReadComposite(i) : ReadControl(binding.path);
                bindingValue = ApplyProcessors(bindingValue, binding.effectiveProcessors);
                if (bindingValue.magnitude > newValue.magnitude)
                {
                    newValue = bindingValue;
                }
            }

            bool wasPressed = pressed;
            Vector2 oldValue = value;
            value = newValue;
            // Press and release share the 0.5 point in this stub; the Input System by default
            // releases lower, at 0.75 of the press point.
            pressed = newValue.magnitude >= pressPoint;
            if (type == InputActionType.Button)
            {
                triggered = pressed && !wasPressed;
            }
            else
            {
                triggered = newValue != oldValue && (type == InputActionType.PassThrough || newValue != Vector2.zero);
            }
            if (triggered)
            {
                performed?.Invoke(new CallbackContext { action = this });
            }
        }

        private Vector2 ReadComposite(int headIndex)
        {
            Vector2 result = Vector2.zero;
            for (int i = headIndex + 1; i < bindings.Count && bindings[i].isPartOfComposite; i++)
            {
                if (ReadControl(bindings[i].path).magnitude < pressPoint)
                {
                    continue;
                }
                switch (bindings[i].name)
                {
                    case "up": result.y += 1f; break;
                    case "down": result.y -= 1f; break;
                    case "left": result.x -= 1f; break;
                    case "right": result.x += 1f; break;
                }
            }
            // Diagonals stay unnormalized here, e.g. up plus right gives (1, 1); the Input
            // System's 2DVector composite normalizes them by default, to about (0.71, 0.71).
            return result;
        }

        // Paths are "<Device>/control/child", e.g. "<Gamepad>/dpad/up".
        private static Vector2 ReadControl(string bindingPath)
        {
            string[] parts = bindingPath.Split('/');
            InputControl control = null;
            foreach (InputDevice device in InputState.devices)
            {
                if ("<" + device.name + ">" == parts[0])
                {
                    control = device;
                }
            }
            for (int i = 1; i < parts.Length && control != null; i++)
            {
                control = control.GetChild(parts[i]);
            }
            return control == null ? Vector2.zero : control.ReadVector2();
        }

        // Processors are "name(param=value,...)" separated by commas.
        private static Vector2 ApplyProcessors(Vector2 input, string processors)
        {
            if (string.IsNullOrEmpty(processors))
            {
                return input;
            }
            foreach (Match match in Regex.Matches(processors, @"(\w+)\s*(?:\(([^)]*)\))?"))
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                foreach (string pair in match.Groups[2].Value.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] keyValue = pair.Split('=');
                    parameters[keyValue[0].Trim()] = keyValue.Length > 1 ? keyValue[1].Trim() : "";
                }
                switch (match.Groups[1].Value)
                {
                    case "invertVector2":
                        bool invertX = !parameters.TryGetValue("invertX", out string x) || bool.Parse(x);
                        bool invertY = !parameters.TryGetValue("invertY", out string y) || bool.Parse(y);
                        input = new Vector2(invertX ? -input.x : input.x, invertY ? -input.y : input.y);
                        break;
                    default:
                        throw new NotSupportedException("Input processor '" + match.Groups[1].Value + "' is not in this stand-in");
                }
            }
            return input;
        }
    }

    // The game's actions asset, loaded from Resources like any ScriptableObject asset.
    public class InputActionAsset : ScriptableObject
    {
        [SerializeField] private List<InputAction> actions;

        // Throws KeyNotFoundException for a name the asset lacks.
        public InputAction this[string actionName]
        {
            get { return actions.Find(action => string.Equals(action.name, actionName, StringComparison.OrdinalIgnoreCase)) ?? throw new KeyNotFoundException(actionName); }
        }

        internal IEnumerable<InputAction> allActions => actions;
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }
}
