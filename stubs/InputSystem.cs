// Stand-in for the Input System's Keyboard and Mouse: the host presses and releases the controls between frames,
// and a press counts as "this frame" in the frame that follows it.
namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        int pressFrame = -1;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => pressFrame == Time.frameCount;

        public void Press()
        {
            if (!isPressed) pressFrame = Time.frameCount + 1;
            isPressed = true;
        }

        public void Release() => isPressed = false;
    }

    public class Vector2Control
    {
        public Vector2 value;

        public Vector2 ReadValue() => value;
    }

    public class Keyboard
    {
        /// <summary>
        /// Unlike the Input System, where current is null while no keyboard is connected, this stub
        /// always starts with an instance; Mouse.current below is the same.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();

        public ButtonControl wKey { get; } = new ButtonControl();
        public ButtonControl aKey { get; } = new ButtonControl();
        public ButtonControl sKey { get; } = new ButtonControl();
        public ButtonControl dKey { get; } = new ButtonControl();
        public ButtonControl eKey { get; } = new ButtonControl();
        public ButtonControl upArrowKey { get; } = new ButtonControl();
        public ButtonControl downArrowKey { get; } = new ButtonControl();
        public ButtonControl leftArrowKey { get; } = new ButtonControl();
        public ButtonControl rightArrowKey { get; } = new ButtonControl();
        public ButtonControl leftShiftKey { get; } = new ButtonControl();
        public ButtonControl rightShiftKey { get; } = new ButtonControl();
        public ButtonControl escapeKey { get; } = new ButtonControl();
    }

    public class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control position { get; } = new Vector2Control { value = new Vector2(Screen.width / 2f, Screen.height / 2f) };
    }
}
