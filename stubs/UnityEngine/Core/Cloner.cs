// Stand-in engine internals (no Unity counterpart): Object.Instantiate. A GameObject is copied with its children and components;
// fields are copied the way Unity serializes them (the serialized fields of the game's classes, by the rule in Serializer.cs;
// every field of the stand-in's own classes), lists, arrays and [Serializable] objects are copied deeply, and references to objects
// inside the copied hierarchy are pointed at the copy. A ScriptableObject (or other asset) copy is a field copy of the same kind.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = Serializer.MaxDepth;

        sealed class Context
        {
            public readonly Dictionary<object, object> Map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (Object.IsNull(parent)) parent = null;
            switch (original)
            {
                case GameObject go:
                    return CloneGameObject(go, parent, worldSpace, position, rotation, new Context());
                case Component c:
                {
                    var ctx = new Context();
                    CloneGameObject(c.gameObject, parent, worldSpace, position, rotation, ctx);
                    return (Object)ctx.Map[c];
                }
                default:
                {
                    var ctx = new Context();
                    Object copy = (Object)Serializer.New(original.GetType());
                    ctx.Map[original] = copy;
                    CopyFields(original, copy, ctx, 0);
                    copy.name = original.name + "(Clone)";
                    if (copy is ScriptableObject so) Engine.ScriptableObjectCreated(so);
                    return copy;
                }
            }
        }

        static GameObject CloneGameObject(GameObject original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation, Context ctx)
        {
            GameObject root = CloneTree(original, ctx);
            root.name = original.name + "(Clone)";
            foreach (var pair in ctx.Map.ToArray())
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, ctx, 0);

            Transform t = root.transform, o = original.transform;
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
                if (worldSpace && position == null) { t.rotation = o.rotation; t.position = o.position; }
            }
            else
            {
                Engine.RegisterRoot(root);
                t.m_LocalRotation = o.rotation;
                t.localPosition = o.position;
            }
            if (position != null) t.position = position.Value;
            if (rotation != null) t.rotation = rotation.Value;

            if (root.activeInHierarchy) Engine.Activate(root);
            return root;
        }

        /// <summary>Creates the copy's objects, transforms and components (constructors run, no messages yet).</summary>
        static GameObject CloneTree(GameObject original, Context ctx)
        {
            var go = new GameObject(original.name, false) { tag = original.tag, layer = original.layer };
            go.m_ActiveSelf = original.m_ActiveSelf;
            ctx.Map[original] = go;

            Transform src = original.transform;
            Transform dst = src is RectTransform ? Engine.SwapToRectTransform(go) : go.transform;
            dst.m_LocalPosition = src.m_LocalPosition;
            dst.m_LocalRotation = src.m_LocalRotation;
            dst.m_LocalScale = src.m_LocalScale;
            if (src is RectTransform rs && dst is RectTransform rd)
            {
                rd.m_AnchorMin = rs.m_AnchorMin; rd.m_AnchorMax = rs.m_AnchorMax; rd.m_Pivot = rs.m_Pivot;
                rd.m_SizeDelta = rs.m_SizeDelta; rd.m_AnchoredPosition = rs.m_AnchoredPosition; rd.m_Z = rs.m_Z;
            }
            ctx.Map[src] = dst;

            foreach (Component c in original.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = Engine.AttachComponent(go, c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                ctx.Map[c] = copy;
            }
            foreach (Transform child in src.m_Children.ToArray())
            {
                if (child.m_Destroyed) continue;
                GameObject cc = CloneTree(child.gameObject, ctx);
                cc.transform.m_Parent = dst;
                dst.m_Children.Add(cc.transform);
            }
            return go;
        }

        static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ||
            t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject) || t == typeof(object);

        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Copied = new ConcurrentDictionary<Type, FieldInfo[]>();

        static void CopyFields(object src, object dst, Context ctx, int depth)
        {
            foreach (FieldInfo f in s_Copied.GetOrAdd(src.GetType(), CopiedFields))
                f.SetValue(dst, CopyValue(f.GetValue(src), ctx, depth));
        }

        /// <summary>The fields a copy takes over: all of the stand-in's own classes, the serialized ones of the game's classes.</summary>
        static FieldInfo[] CopiedFields(Type type)
        {
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool stub = Serializer.IsStub(t);
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (stub || Serializer.IsSerializedField(f)) list.Add(f);
                }
            }
            return list.ToArray();
        }

        static object CopyValue(object v, Context ctx, int depth)
        {
            // A null stays null here, whereas Unity's serializer gives a null field of a
            // [Serializable] class type a new instance in the copy.
            if (v == null) return null;
            if (v is Object o) return ctx.Map.TryGetValue(o, out object mapped) ? mapped : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Delegate) return null;
            if (depth >= MaxDepth) return t.IsValueType ? v : null;
            // An object met twice maps to its one copy here, so shared references and cycles carry
            // over, whereas Unity's serializer stores [Serializable] class fields by value (unless
            // marked [SerializeReference]), so each field of the copy gets its own object.
            if (!t.IsValueType && ctx.Map.TryGetValue(v, out object done)) return done;

            if (v is Array a)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                ctx.Map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), ctx, depth + 1), i);
                return na;
            }
            if (Serializer.IsList(t))
            {
                var nl = (IList)Activator.CreateInstance(t);
                ctx.Map[v] = nl;
                if (typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0])) return nl;
                foreach (object item in (IList)v) nl.Add(CopyValue(item, ctx, depth + 1));
                return nl;
            }
            if (t.IsValueType)
            {
                if (Serializer.IsStub(t) || t.IsPrimitive) return v;
                object boxed = v; // GetValue returned a fresh box
                CopyFields(v, boxed, ctx, depth + 1);
                return boxed;
            }
            if (!Serializer.IsSerializable(t, false)) return v;
            object copy = Serializer.New(t);
            ctx.Map[v] = copy;
            CopyFields(v, copy, ctx, depth + 1);
            return copy;
        }
    }
}
