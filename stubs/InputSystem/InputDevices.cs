// Stand-in for UnityEngine.InputSystem.InputDevice, Mouse, Keyboard and Gamepad (Input System package): one device of each kind, always connected, driven by the host.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
        protected InputDevice(string deviceName) : base(deviceName)
        {
        }
    }

    public class Mouse : InputDevice
    {
        /// <summary>
        /// Set from the start here, unlike the Input System, where current stays null until a mouse
        /// is connected.
        /// </summary>
        public static Mouse current { get; internal set; } = new Mouse();

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control position { get; }

        internal Mouse() : base("Mouse")
        {
            leftButton = AddControl("leftButton", new ButtonControl());
            rightButton = AddControl("rightButton", new ButtonControl());
            middleButton = AddControl("middleButton", new ButtonControl());
            position = AddControl("position", new Vector2Control());
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        public ButtonControl upArrowKey { get; }
        public ButtonControl downArrowKey { get; }
        public ButtonControl leftArrowKey { get; }
        public ButtonControl rightArrowKey { get; }
        public ButtonControl enterKey { get; }

        internal Keyboard() : base("Keyboard")
        {
            upArrowKey = AddControl("upArrow", new ButtonControl());
            downArrowKey = AddControl("downArrow", new ButtonControl());
            leftArrowKey = AddControl("leftArrow", new ButtonControl());
            rightArrowKey = AddControl("rightArrow", new ButtonControl());
            enterKey = AddControl("enter", new ButtonControl());
            // Has no property of its own, while the public Keyboard exposes this key as escapeKey.
            AddControl("escape", new ButtonControl());
        }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; } = new Gamepad();

        public Vector2Control leftStick { get; }
        public DpadControl dpad { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl startButton { get; }

        internal Gamepad() : base("Gamepad")
        {
            leftStick = AddControl("leftStick", new Vector2Control());
            dpad = AddControl("dpad", new DpadControl());
            buttonSouth = AddControl("buttonSouth", new ButtonControl());
            // The public Gamepad has a property for each of these three buttons; here they have
            // none.
            AddControl("buttonEast", new ButtonControl());
            AddControl("buttonWest", new ButtonControl());
            AddControl("buttonNorth", new ButtonControl());
            startButton = AddControl("start", new ButtonControl());
        }
    }
}
