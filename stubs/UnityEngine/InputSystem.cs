// Part of the engine stand-in (not Unity): the Input System's Keyboard and Mouse, reading the same key
// and mouse state as the legacy Input class.
namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        readonly KeyCode _key;
        internal ButtonControl(KeyCode key) => _key = key;
        public bool isPressed => Input.GetKey(_key);
        public bool wasPressedThisFrame => Input.GetKeyDown(_key);
        public bool wasReleasedThisFrame => Input.GetKeyUp(_key);
    }

    public class KeyControl : ButtonControl { internal KeyControl(KeyCode key) : base(key) { } }

    public class Vector2Control
    {
        public Vector2 ReadValue() => Input.MouseDelta;
    }

    public class Keyboard
    {
        /// <summary>
        /// Never null here, unlike the Input System, where it is null with no keyboard connected;
        /// only six keys exist.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
        public KeyControl eKey => new KeyControl(KeyCode.E);
        public KeyControl fKey => new KeyControl(KeyCode.F);
        public KeyControl qKey => new KeyControl(KeyCode.Q);
        public KeyControl rKey => new KeyControl(KeyCode.R);
        public KeyControl spaceKey => new KeyControl(KeyCode.Space);
        public KeyControl leftShiftKey => new KeyControl(KeyCode.LeftShift);
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl(KeyCode.Mouse0);
        public ButtonControl rightButton { get; } = new ButtonControl(KeyCode.Mouse1);
        public Vector2Control delta { get; } = new Vector2Control();
    }
}
