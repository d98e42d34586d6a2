// Stand-in for Unity's UnityEngine.Events: events whose listeners are called in the order added,
// after the persistent calls a scene or prefab sets (the views table's "onClick": [...] and the like).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>
    /// A call set in a scene or prefab: a method of the target by name, given the argument set with
    /// it (converted to the parameter's type), or else the event's own arguments.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public bool m_HasArgument;
        public string m_Argument;

        internal void Invoke(object[] args)
        {
            if (m_Target == null) return;
            MethodInfo method = m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == m_MethodName && m.GetParameters().Length <= 1)
                .OrderBy(m => m.GetParameters().Length == (m_HasArgument ? 1 : args.Length) ? 0 : 1)
                .ThenBy(m => Takes(m, args) ? 0 : 1).FirstOrDefault();
            if (method == null) throw new MissingMethodException(m_Target.GetType().Name, m_MethodName);
            ParameterInfo[] parameters = method.GetParameters();
            object[] given = parameters.Length == 0 ? new object[0]
                : new[] { m_HasArgument ? Convert(m_Argument, parameters[0].ParameterType) : args.Length > 0 ? args[0] : null };
            try { method.Invoke(m_Target, given); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        // Of overloads by the same name, the one whose parameter takes the argument set (a value
        // or text) or the event's own argument, as the scene names the call with its signature.
        bool Takes(MethodInfo method, object[] args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length == 0) return true;
            Type type = parameters[0].ParameterType;
            if (m_HasArgument) return type == typeof(string) || type.IsPrimitive || type.IsEnum;
            return args.Length > 0 && args[0] != null && type.IsInstanceOfType(args[0]);
        }

        static object Convert(string value, Type type)
        {
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> listeners = new List<Delegate>();
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public void RemoveAllListeners() { listeners.Clear(); }
        public int GetPersistentEventCount() { return m_PersistentCalls.Count; }

        /// <summary>Adds a call as a scene or prefab sets it (the views table does).</summary>
        public void AddPersistentCall(Object target, string method, string argument = null)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = method, m_HasArgument = argument != null, m_Argument = argument });
        }

        protected void CallPersistent(params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray()) call.Invoke(args);
        }

        protected void Call(params object[] args)
        {
            CallPersistent(args);
            foreach (Delegate d in listeners.ToArray()) d.DynamicInvoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void Invoke() { CallPersistent(); foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void Invoke(T0 arg0) { CallPersistent(arg0); foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { listeners.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { CallPersistent(arg0, arg1); foreach (UnityAction<T0, T1> a in listeners.ToArray()) a(arg0, arg1); }
    }
}
