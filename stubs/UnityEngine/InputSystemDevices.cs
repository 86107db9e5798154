// Stand-in for Unity's Input System devices and controls (UnityEngine.InputSystem, .Controls, .Layouts, .EnhancedTouch) (not Unity's code).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None = 0, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A = 15, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1 = 41, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift = 51, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow = 61, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock,
        PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0 = 84, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1 = 94, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public abstract class InputControl
    {
        protected InputControl(string name, InputControl parent) { this.name = name; this.parent = parent; device = parent?.device ?? this as InputDevice; }
        public string name { get; }
        public InputControl parent { get; }
        public InputDevice device { get; }
        public string path => parent?.path + "/" + name;
        public virtual bool IsPressed() => false;
        public virtual object ReadValueAsObject() => null;
    }

    public abstract class InputDevice : InputControl
    {
        internal readonly List<InputControl> controls = new List<InputControl>();
        protected InputDevice(string name) : base(name, null) { deviceId = ++InputDevices.lastId; }
        public int deviceId { get; }
        protected T Add<T>(T c) where T : InputControl { controls.Add(c); return c; }
        internal InputControl Find(string n) => controls.Find(c => c.name.Equals(n, StringComparison.OrdinalIgnoreCase)
            || c is KeyControl k && k.keyCode.ToString().Equals(n, StringComparison.OrdinalIgnoreCase));
    }

    public class Pointer : InputDevice
    {
        /// <summary>
        /// Only position is modelled. Unity's Pointer also has delta, press, pressure and radius
        /// controls.
        /// </summary>
        internal Pointer(string name) : base(name) { position = Add(new Vector2Control("position", this)); }
        public Vector2Control position { get; }
    }

    public class Mouse : Pointer
    {
        /// <summary>
        /// Only three buttons exist. Unity's Mouse also has scroll, back and forward controls.
        /// </summary>
        internal Mouse() : base("Mouse")
        {
            leftButton = Add(new ButtonControl("leftButton", this));
            rightButton = Add(new ButtonControl("rightButton", this));
            middleButton = Add(new ButtonControl("middleButton", this));
        }
        /// <summary>
        /// Never null here. Unity's Mouse.current is null when no mouse is connected.
        /// </summary>
        public static Mouse current => InputDevices.mouse;
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        internal ButtonControl Button(int b) => b == 0 ? leftButton : b == 1 ? rightButton : b == 2 ? middleButton : null;
        public void SetButton(int button, bool pressed) => (Button(button) ?? throw new ArgumentOutOfRangeException(nameof(button))).Set(pressed);
        public void SetPosition(Vector2 screenPixel) => position.Set(screenPixel);
    }

    public class Keyboard : InputDevice
    {
        readonly KeyControl[] keys;
        internal Keyboard() : base("Keyboard")
        {
            var all = (Key[])Enum.GetValues(typeof(Key));
            keys = new KeyControl[all.Length - 1];
            foreach (var k in all)
            {
                if (k == Key.None) continue;
                string s = k.ToString();
                s = k >= Key.Digit1 && k <= Key.Digit0 ? s.Substring(5) : char.ToLowerInvariant(s[0]) + s.Substring(1);
                keys[(int)k - 1] = Add(new KeyControl(s, this, k));
            }
        }
        /// <summary>
        /// Never null here. Unity's Keyboard.current is null when no keyboard is connected.
        /// </summary>
        public static Keyboard current => InputDevices.keyboard;
        public KeyControl this[Key key] => key > Key.None && (int)key <= keys.Length ? keys[(int)key - 1] : throw new ArgumentOutOfRangeException(nameof(key));
        public void SetKey(Key key, bool pressed) => this[key].Set(pressed);
    }

    internal static class InputDevices
    {
        internal static int lastId;
        internal static Keyboard keyboard;
        internal static Mouse mouse;
        static bool inFrame;
        internal static event Action<InputControl> ControlChanged;

        static InputDevices()
        {
            Engine.Resetting += Reset;
            Engine.FrameStarted += () => inFrame = true;
            Engine.FrameEnded += () => inFrame = false;
            Reset();
        }

        static void Reset() { lastId = 0; inFrame = false; keyboard = new Keyboard(); mouse = new Mouse(); }

        internal static int Stamp => inFrame ? Time.frameCount : Time.frameCount + 1;

        internal static void Changed(InputControl c)
        {
            InputAction.OnControlChanged(c);
            ControlChanged?.Invoke(c);
        }

        internal static InputControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) return null;
            string layout = parts[0].Trim('<', '>');
            foreach (InputDevice d in new InputDevice[] { keyboard, mouse })
                for (var t = d.GetType(); t != typeof(InputControl); t = t.BaseType)
                    if (t.Name.Equals(layout, StringComparison.OrdinalIgnoreCase)) return d.Find(parts[1]);
            return null;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        bool pressed;
        int downFrame = -1, upFrame = -1;
        internal ButtonControl(string name, InputControl parent) : base(name, parent) { }
        public bool isPressed => pressed;
        public bool wasPressedThisFrame => downFrame == Time.frameCount;
        public bool wasReleasedThisFrame => upFrame == Time.frameCount;
        public float ReadValue() => pressed ? 1f : 0f;
        public override bool IsPressed() => pressed;
        public override object ReadValueAsObject() => ReadValue();
        internal void Set(bool p)
        {
            if (p == pressed) return;
            pressed = p;
            if (p) downFrame = InputDevices.Stamp; else upFrame = InputDevices.Stamp;
            InputDevices.Changed(this);
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(string name, InputControl parent, Key key) : base(name, parent) { keyCode = key; }
        public Key keyCode { get; }
    }

    public class Vector2Control : InputControl
    {
        Vector2 value;
        internal Vector2Control(string name, InputControl parent) : base(name, parent) { }
        public Vector2 ReadValue() => value;
        public override object ReadValueAsObject() => value;
        internal void Set(Vector2 v)
        {
            if (v == value) return;
            value = v;
            InputDevices.Changed(this);
        }
    }

    public class TouchControl : InputControl
    {
        internal TouchControl(string name, InputControl parent) : base(name, parent) { position = new Vector2Control("position", this); }
        public Vector2Control position { get; }
        /// <summary>
        /// Always false here. In Unity this is true while the touch is ongoing.
        /// </summary>
        public bool isInProgress => false;
    }
}

namespace UnityEngine.InputSystem.Layouts
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InputControlAttribute : Attribute
    {
        public string layout { get; set; }
    }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        static EnhancedTouchSupport() { Engine.Resetting += () => enabled = false; }
        public static bool enabled { get; private set; }
        /// <summary>
        /// Only the flag is set. Unity's Enable also begins tracking touches for its Touch API.
        /// </summary>
        public static void Enable() => enabled = true;
    }

    public static class TouchSimulation
    {
        static TouchSimulation() { Engine.Resetting += () => enabled = false; }
        public static bool enabled { get; private set; }
        /// <summary>
        /// Only the flag is set. Unity's TouchSimulation.Enable adds a simulated touchscreen driven
        /// by mouse and pen input.
        /// </summary>
        public static void Enable() => enabled = true;
    }
}
