// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityEvent<T0>, UnityAction) (not Unity's code).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> s_Runtime = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();
        static UnityEventBase() { Engine.Resetting += s_Runtime.Clear; }

        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected List<Delegate> Runtime => s_Runtime.GetValue(this, _ => new List<Delegate>());

        protected void AddPersistent(Delegate call)
        {
            if (!(call.Target is Object target)) throw new ArgumentException("A persistent listener needs a UnityEngine.Object target.");
            (m_PersistentCalls ??= new List<PersistentCall>()).Add(new PersistentCall { target = target, methodName = call.Method.Name });
        }

        public void RemoveAllListeners() => Runtime.Clear();

        protected void InvokePersistent(object[] args)
        {
            if (m_PersistentCalls == null) return;
            foreach (var p in m_PersistentCalls.ToArray())
            {
                if (p.target == null) continue;
                for (var t = p.target.GetType(); t != null; t = t.BaseType)
                {
                    var m = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        x => x.Name == p.methodName && (x.GetParameters().Length == args.Length || x.GetParameters().Length == 0));
                    if (m == null) continue;
                    m.Invoke(p.target, m.GetParameters().Length == 0 ? null : args);
                    break;
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Runtime.Add(call);
        public void RemoveListener(UnityAction call) => Runtime.Remove(call);
        public void AddPersistentListener(UnityAction call) => AddPersistent(call);
        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (UnityAction a in Runtime.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Runtime.Add(call);
        public void RemoveListener(UnityAction<T0> call) => Runtime.Remove(call);
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> a in Runtime.ToArray()) a(arg0);
        }
    }
}
