// Stand-in engine internals (no Unity counterpart): finds a script's message methods (Awake, Update, ...) by name through reflection, once per type.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal sealed class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly ConcurrentDictionary<Type, Messages> s_Cache = new ConcurrentDictionary<Type, Messages>();

        public readonly MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy;

        Messages(Type t)
        {
            Awake = FindMethod(t, "Awake", false);
            OnEnable = FindMethod(t, "OnEnable", false);
            Start = FindMethod(t, "Start", false);
            Update = FindMethod(t, "Update", false);
            LateUpdate = FindMethod(t, "LateUpdate", false);
            FixedUpdate = FindMethod(t, "FixedUpdate", false);
            OnDisable = FindMethod(t, "OnDisable", false);
            OnDestroy = FindMethod(t, "OnDestroy", false);
        }

        public static Messages For(Type t) => s_Cache.GetOrAdd(t, x => new Messages(x));

        /// <summary>The most derived instance method of that name with no parameters (or one, when oneArg), of any access,
        /// declared below MonoBehaviour / ScriptableObject.</summary>
        public static MethodInfo FindMethod(Type t, string name, bool oneArg)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == (oneArg ? 1 : 0)) return m;
            }
            return null;
        }

        /// <summary>Calls a message; an exception is logged, as Unity does, and the caller carries on.
        /// A Start that returns IEnumerator runs as a coroutine.</summary>
        public static void Call(Object target, MethodInfo m, object arg = null)
        {
            if (m == null) return;
            try
            {
                object r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 1 ? new[] { arg } : null, null);
                if (r is IEnumerator e && m.Name == "Start" && target is MonoBehaviour mb) Engine.StartCoroutine(mb, e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
