// Stand-in for Unity's legacy UnityEngine.Input (not Unity's code); it reads the Input System stand-in's devices.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static class Input
    {
        static readonly Dictionary<KeyCode, int> s_Codes = new Dictionary<KeyCode, int>();

        static ButtonControl Control(KeyCode k)
        {
            if (!s_Codes.TryGetValue(k, out int code)) s_Codes[k] = code = Code(k.ToString());
            return code < 0 ? Mouse.current.Button(-code - 1) : code == 0 ? null : Keyboard.current[(Key)code];
        }

        static int Code(string n)
        {
            if (n.StartsWith("Mouse")) return -int.Parse(n.Substring(5)) - 1;
            n = n.Replace("Alpha", "Digit").Replace("Keypad", "Numpad").Replace("Control", "Ctrl")
                 .Replace("Windows", "Meta").Replace("Command", "Meta").Replace("Apple", "Meta");
            n = n switch { "Return" => "Enter", "Menu" => "ContextMenu", "Print" => "PrintScreen", "AltGr" => "RightAlt", _ => n };
            return Enum.TryParse(n, true, out Key key) ? (int)key : 0;
        }

        public static bool GetKey(KeyCode key) => Control(key)?.isPressed ?? false;
        public static bool GetKeyDown(KeyCode key) => Control(key)?.wasPressedThisFrame ?? false;
        public static bool GetMouseButtonDown(int button) => Mouse.current.Button(button)?.wasPressedThisFrame ?? false;

        public static Vector3 mousePosition
        {
            get { var p = Mouse.current.position.ReadValue(); return new Vector3(p.x, p.y, 0f); }
        }

        /// <summary>
        /// Mouse X and Mouse Y always give 0 here, and Horizontal and Vertical jump straight to -1,
        /// 0 or 1. Unity's default axes give mouse movement and smoothed keyboard input.
        /// </summary>
        public static float GetAxis(string axisName) => axisName switch
        {
            "Mouse X" or "Mouse Y" => 0f,
            "Horizontal" => Held(Key.D, Key.RightArrow) - Held(Key.A, Key.LeftArrow),
            "Vertical" => Held(Key.W, Key.UpArrow) - Held(Key.S, Key.DownArrow),
            _ => throw new ArgumentException("Input Axis " + axisName + " is not setup.")
        };

        static float Held(Key a, Key b) => Keyboard.current[a].isPressed || Keyboard.current[b].isPressed ? 1f : 0f;
    }
}
