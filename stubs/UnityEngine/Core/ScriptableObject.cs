// Stand-in for UnityEngine.ScriptableObject: data objects made with CreateInstance (by type or by class name in any loaded assembly);
// its serialized fields get Unity's defaults (Serializer.FillNew), then Awake and OnEnable run; OnDisable and OnDestroy on destruction.
using System;
using System.Collections.Concurrent;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        static readonly ConcurrentDictionary<string, Type> s_ByName = new ConcurrentDictionary<string, Type>();
        internal bool m_OnEnableCalled;

        public ScriptableObject() { Engine.RegisterObject(this); }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(string className)
        {
            Type t = s_ByName.GetOrAdd(className, FindType);
            if (t == null) { Engine.LogError("Instance of " + className + " couldn't be created because there is no script with that name."); return null; }
            return CreateInstance(t);
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.FillNew(so);
            Engine.ScriptableObjectCreated(so);
            return so;
        }

        static Type FindType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && (t.FullName == name || t.Name == name) && typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract) return t;
            }
            return null;
        }
    }
}
