// Stand-in for UnityEngine.InputSystem.InputControl and the controls of UnityEngine.InputSystem.Controls (Input System package): values the host sets, read back after the next frame starts.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        private readonly List<InputControl> children = new List<InputControl>();
        private InputControl parent;

        public string name { get; private set; }
        public InputDevice device => parent == null ? this as InputDevice : parent.device;
        public string path => parent == null ? "/" + name : parent.path + "/" + name;

        // True when the last latch moved this control (a press, or a new non-zero value).
        internal bool actuatedThisFrame;

        protected T AddControl<T>(string controlName, T control) where T : InputControl
        {
            control.name = controlName;
            control.parent = this;
            children.Add(control);
            return control;
        }

        protected InputControl(string controlName = null)
        {
            name = controlName;
        }

        internal InputControl GetChild(string controlName)
        {
            foreach (InputControl child in children)
            {
                if (child.name == controlName)
                {
                    return child;
                }
            }
            return null;
        }

        internal virtual void Latch()
        {
            actuatedThisFrame = false;
            foreach (InputControl child in children)
            {
                child.Latch();
                actuatedThisFrame |= child.actuatedThisFrame;
            }
        }

        // The control's value as a vector; a button reads (1, 0) while pressed.
        internal virtual Vector2 ReadVector2()
        {
            return Vector2.zero;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        /// <summary>
        /// Press and Release, like SetValue on Vector2Control, are host-side methods that the
        /// public ButtonControl does not have. There, state arrives through device input events;
        /// here nothing the host sets shows until Latch copies it.
        /// </summary>
        private bool pending;
        private bool pendingPress;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }

        // Host side: takes effect when the next frame starts.
        public void Press()
        {
            if (!pending)
            {
                pendingPress = true;
            }
            pending = true;
        }

        public void Release()
        {
            pending = false;
        }

        internal override void Latch()
        {
            isPressed = pending;
            wasPressedThisFrame = pendingPress;
            actuatedThisFrame = pendingPress;
            pendingPress = false;
        }

        internal override Vector2 ReadVector2()
        {
            return isPressed ? new Vector2(1f, 0f) : Vector2.zero;
        }
    }

    public class Vector2Control : InputControl
    {
        private Vector2 pending;
        private Vector2 value;

        public Vector2 ReadValue()
        {
            return value;
        }

        // Host side: takes effect when the next frame starts.
        public void SetValue(Vector2 newValue)
        {
            pending = newValue;
        }

        internal override void Latch()
        {
            actuatedThisFrame = pending != value && pending != Vector2.zero;
            value = pending;
        }

        internal override Vector2 ReadVector2()
        {
            return value;
        }
    }

    public class DpadControl : InputControl
    {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        public DpadControl()
        {
            up = AddControl("up", new ButtonControl());
            down = AddControl("down", new ButtonControl());
            left = AddControl("left", new ButtonControl());
            right = AddControl("right", new ButtonControl());
        }

        public Vector2 ReadValue()
        {
            return new Vector2((right.isPressed ? 1f : 0f) - (left.isPressed ? 1f : 0f), (up.isPressed ? 1f : 0f) - (down.isPressed ? 1f : 0f));
        }

        internal override Vector2 ReadVector2()
        {
            return ReadValue();
        }
    }
}
