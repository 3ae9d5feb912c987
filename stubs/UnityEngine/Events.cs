// Stand-in for UnityEngine.Events: UnityEvent with persistent listeners (the inspector's, read
// from prefab data, re-pointed into a clone by Instantiate) and run-time listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A listener set in the inspector: a method of a component, with an optional fixed argument.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public string argument;
        public bool hasArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public void AddPersistentListener(Object target, string methodName, string argument = null)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = argument != null });
        }

        protected void InvokePersistent(object value, bool hasValue)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (!call.target) continue;
                // The overload is picked by whether a fixed argument or an event value exists, so
                // a one-parameter method wins over a parameterless one of the same name. Unity
                // instead stores each listener's mode with the call.
                MethodInfo m = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(x => x.Name == call.methodName && x.GetParameters().Length <= 1)
                    .OrderByDescending(x => x.GetParameters().Length == (call.hasArgument || hasValue ? 1 : 0)).FirstOrDefault();
                if (m == null) { Debug.LogError("Missing listener " + call.methodName + " on " + call.target.name); continue; }
                object[] args = null;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1)
                    args = new[] { call.hasArgument ? ConvertArgument(call.argument, ps[0].ParameterType) : ConvertValue(value, ps[0].ParameterType) };
                try { m.Invoke(call.target, args); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            }
        }

        static object ConvertValue(object value, Type t)
        {
            if (value == null || t.IsInstanceOfType(value)) return value;
            try { return Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture); }
            catch { return t.IsValueType ? Activator.CreateInstance(t) : null; }
        }

        static object ConvertArgument(string arg, Type t)
        {
            if (t == typeof(string)) return arg;
            if (t.IsEnum) return Enum.Parse(t, arg);
            if (t == typeof(bool)) return bool.Parse(arg);
            return ConvertValue(arg, t);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            InvokePersistent(null, false);
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg)
        {
            InvokePersistent(arg, true);
            foreach (UnityAction<T0> a in listeners.ToArray()) a(arg);
        }
    }
}
