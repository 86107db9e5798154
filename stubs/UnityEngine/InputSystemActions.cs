// Stand-in for Unity's Input System actions (InputAction, InputBinding, CallbackContext, ReadOnlyArray) (not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    [Serializable]
    public struct InputBinding
    {
        public string path;
        public string overridePath;
        public string groups;
        public InputBinding(string path) { this.path = path; overridePath = null; groups = null; }
        public string effectivePath => overridePath ?? path;
    }

    [Serializable]
    public class InputAction
    {
        static readonly List<InputAction> s_Enabled = new List<InputAction>();
        static InputAction()
        {
            Engine.Resetting += () =>
            {
                foreach (var a in s_Enabled) { a.m_Enabled = false; a.m_InProgress = false; a.m_Active = null; }
                s_Enabled.Clear();
            };
        }

        [SerializeField] string m_Name;
        [SerializeField] InputActionType m_Type;
        [SerializeField] List<InputBinding> m_Bindings = new List<InputBinding>();
        [NonSerialized] bool m_Enabled, m_InProgress;
        [NonSerialized] InputControl m_Active;
        [NonSerialized] int m_PerformedFrame;
        List<InputBinding> B => m_Bindings ??= new List<InputBinding>();

        /// <summary>
        /// The interactions, processors and expectedControlType arguments are ignored here, while
        /// Unity's InputAction applies them.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            m_Name = name;
            m_Type = type;
            if (binding != null) AddBinding(binding);
        }

        public string name => m_Name;
        public InputActionType type => m_Type;
        public bool enabled => m_Enabled;
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(B.ToArray());

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>
        /// Interactions and processors are dropped here too, and nothing is returned, whereas Unity
        /// returns a BindingSyntax.
        /// </summary>
        public void AddBinding(string path, string interactions = null, string processors = null, string groups = null)
            => AddBinding(new InputBinding(path) { groups = groups });
        public void AddBinding(InputBinding binding) => B.Add(binding);

        public void ApplyBindingOverride(string newPath, string group = null, string path = null)
        {
            for (int i = 0; i < B.Count; i++)
            {
                var b = B[i];
                if (path != null && b.path != path) continue;
                if (group != null && (b.groups == null || Array.IndexOf(b.groups.Split(';'), group) < 0)) continue;
                b.overridePath = newPath;
                B[i] = b;
            }
        }

        public void Enable()
        {
            if (m_Enabled) return;
            m_Enabled = true;
            s_Enabled.Add(this);
        }

        public void Disable()
        {
            if (!m_Enabled) return;
            m_Enabled = false;
            // Disabling mid-press only resets state here; Unity raises canceled when it disables
            // an action that is in progress.
            m_InProgress = false;
            m_Active = null;
            s_Enabled.Remove(this);
        }


        public TValue ReadValue<TValue>() where TValue : struct
            => m_Enabled && m_Active != null ? CallbackContext.Convert<TValue>(m_Active.ReadValueAsObject()) : default;

        public bool IsPressed() => m_Enabled && B.Exists(b => InputDevices.Resolve(b.effectivePath)?.IsPressed() == true);

        internal static void OnControlChanged(InputControl c)
        {
            foreach (var a in s_Enabled.ToArray())
                if (a.m_Enabled && a.B.Exists(b => InputDevices.Resolve(b.effectivePath) == c)) a.Process(c);
        }

        void Process(InputControl c)
        {
            m_Active = c;
            if (m_Type == InputActionType.PassThrough) { Perform(c); return; }
            if (!(c is ButtonControl))
            {
                // A non-button Value action starts once and then only performs; this stub never
                // cancels it, whereas Unity cancels a Value action when its control returns to its
                // default value.
                if (m_Type == InputActionType.Value && !m_InProgress) { m_InProgress = true; Raise(started, InputActionPhase.Started, c); }
                Perform(c);
            }
            else if (c.IsPressed())
            {
                if (m_InProgress) return;
                m_InProgress = true;
                Raise(started, InputActionPhase.Started, c);
                Perform(c);
            }
            else if (m_InProgress && !IsPressed())
            {
                m_InProgress = false;
                Raise(canceled, InputActionPhase.Canceled, c);
            }
        }

        void Perform(InputControl c)
        {
            m_PerformedFrame = InputDevices.Stamp;
            Raise(performed, InputActionPhase.Performed, c);
        }

        void Raise(Action<CallbackContext> e, InputActionPhase phase, InputControl c)
            => e?.Invoke(new CallbackContext(this, c, phase, c?.ReadValueAsObject()));

        public readonly struct CallbackContext
        {
            readonly object m_Value;
            internal CallbackContext(InputAction action, InputControl control, InputActionPhase phase, object value)
            {
                this.action = action; this.control = control; this.phase = phase; m_Value = value;
            }
            public InputAction action { get; }
            public InputControl control { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value);

            /// <summary>
            /// A value of another type yields default or a ChangeType conversion here, whereas
            /// Unity's ReadValue throws InvalidOperationException when the requested type does not
            /// match.
            /// </summary>
            internal static T Convert<T>(object v)
            {
                if (v is T t) return t;
                if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T))) return (T)System.Convert.ChangeType(v, typeof(T));
                return default;
            }
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] m_Array;
        public ReadOnlyArray(TValue[] array) { m_Array = array; }
        public int Count => m_Array?.Length ?? 0;
        public TValue this[int index] => m_Array[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(m_Array ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
