// Stand-in engine internals (no Unity counterpart): Unity's rule for which fields it serializes (shared with Instantiate's copy), and the
// state it gives them on an object made at runtime (AddComponent, CreateInstance): in the game's classes a
// null serialized string becomes "", a null list or array an empty one, a null [Serializable] class (not a UnityEngine.Object, not a .NET
// library type) a new instance filled the same way, down to a nesting depth of 10; [Serializable] structs are filled in place. The
// stand-in's own classes are created when null but never filled (their fields are engine-internal). Values already set are kept.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class Serializer
    {
        internal const int MaxDepth = 10;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Stubs = typeof(Serializer).Assembly;
        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_GameFields = new ConcurrentDictionary<Type, FieldInfo[]>();

        internal static bool IsStub(Type t) => t.Assembly == s_Stubs;

        /// <summary>Public or [SerializeField]/[SerializeReference], not const, readonly or [NonSerialized], of a type Unity serializes.</summary>
        internal static bool IsSerializedField(FieldInfo f) =>
            !f.IsStatic && !f.IsLiteral && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) &&
            (f.IsPublic || HasAttribute(f, "SerializeField") || HasAttribute(f, "SerializeReference")) && IsSerializable(f.FieldType, HasAttribute(f, "SerializeReference"));

        static bool HasAttribute(FieldInfo f, string name) => f.GetCustomAttributes(false).Any(a => a.GetType().Name == name || a.GetType().Name == name + "Attribute");

        internal static bool IsSerializable(Type t, bool byReference)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType(), byReference);
            if (IsList(t)) return IsElement(t.GetGenericArguments()[0], byReference);
            if (byReference) return !t.IsValueType;
            if (IsStub(t)) return !typeof(IDictionary).IsAssignableFrom(t);
            if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsElement(Type e, bool byReference) => !e.IsArray && !IsList(e) && IsSerializable(e, byReference);

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>Creates an object with its parameterless constructor, or without one when it has none (as Unity's serializer does).</summary>
        internal static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
            catch (TargetInvocationException e) when (e.InnerException != null) { throw e.InnerException; }
        }

        /// <summary>Gives a newly made component or ScriptableObject the serialized state Unity gives it; call before Awake/OnEnable.</summary>
        internal static void FillNew(object obj) => Fill(obj, 0);

        static void Fill(object obj, int depth)
        {
            foreach (FieldInfo f in s_GameFields.GetOrAdd(obj.GetType(), GameFields))
            {
                Type t = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (IsList(t)) v = Activator.CreateInstance(t);
                    else if (depth + 1 < MaxDepth && IsValueClass(t) && !HasAttribute(f, "SerializeReference"))
                    {
                        v = New(t);
                        if (!IsStub(t)) Fill(v, depth + 1);
                    }
                    if (v != null) f.SetValue(obj, v);
                }
                else if (t.IsValueType && !t.IsPrimitive && !t.IsEnum && depth + 1 < MaxDepth && s_GameFields.GetOrAdd(t, GameFields).Length > 0)
                {
                    Fill(v, depth + 1); // v is a box of the struct: fill it, then store it back
                    f.SetValue(obj, v);
                }
            }
        }

        /// <summary>A [Serializable] class that Unity keeps inline: not a UnityEngine.Object, not abstract, not a .NET library type.</summary>
        static bool IsValueClass(Type t) =>
            !t.IsValueType && !t.IsAbstract && !t.IsInterface && !typeof(Object).IsAssignableFrom(t) && !IsDotNet(t) && t.IsDefined(typeof(SerializableAttribute), false);

        static bool IsDotNet(Type t) => t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System."));

        /// <summary>The serialized fields declared by the game's classes and structs in the type's hierarchy.</summary>
        static FieldInfo[] GameFields(Type type)
        {
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsStub(t) && !IsDotNet(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (IsSerializedField(f)) list.Add(f);
            return list.ToArray();
        }
    }
}
