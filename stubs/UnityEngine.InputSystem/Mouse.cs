// Plain stand-in for Unity's Input System package (UnityEngine.InputSystem). There are no input
// devices here: Mouse.current is null, so nothing reads a click that no one made.
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        public bool isPressed { get; internal set; }
        public bool wasPressedThisFrame { get; internal set; }
    }

    public class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class Mouse
    {
        public static Mouse current { get; internal set; }
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
    }
}
