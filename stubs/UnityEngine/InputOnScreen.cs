// Stand-in for Unity's Input System on-screen controls (UnityEngine.InputSystem.OnScreen) (not Unity's code).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.OnScreen
{
    public abstract class OnScreenControl : MonoBehaviour
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static OnScreenControl() { Engine.Resetting += s_Values.Clear; }

        protected abstract string controlPathInternal { get; set; }
        public string controlPath { get => controlPathInternal; set => controlPathInternal = value; }

        public static object GetControlValue(string path) => path != null && s_Values.TryGetValue(path, out var v) ? v : null;

        protected void SendValueToControl<TValue>(TValue value) where TValue : struct
        {
            string path = controlPath;
            if (string.IsNullOrEmpty(path)) return;
            // Unity queues this as an event on a virtual device; this stub stores it and sets the
            // control directly.
            s_Values[path] = value;
            switch (InputDevices.Resolve(path))
            {
                case ButtonControl b when value is IConvertible: b.Set(Convert.ToSingle(value) >= 0.5f); break;
                case Vector2Control v when value is Vector2 p: v.Set(p); break;
            }
        }
    }
}
