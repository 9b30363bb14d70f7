// Stand-in engine internals (no Unity counterpart): the registries of live objects, the MonoBehaviour lifecycle, coroutines,
// Invoke timers, deferred destruction and the frame step that StandIn.Player exposes. AddComponent gives the new component its
// serialized defaults (Serializer.FillNew) before Awake/OnEnable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    internal static class Engine
    {
        enum Phase { None, Fixed, Update, EndOfFrame }

        sealed class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public double Time;
            public float Repeat;
            public bool Cancelled;
        }

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<Object> s_PendingDestroys = new List<Object>();
        static readonly List<(Object obj, double time)> s_TimedDestroys = new List<(Object, double)>();
        static Phase s_Phase;
        static bool s_InStep;
        static long s_FixedSteps;

        [ThreadStatic] static GameObject s_ConstructingFor;
        internal static GameObject ConstructingFor => s_ConstructingFor;

        internal static void LogError(object message) => Debug.LogError(message);

        // ---------------------------------------------------------------- registries

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            for (int i = 0; i < s_GameObjects.Count; i++)
                if (!s_GameObjects[i].m_Destroyed) yield return s_GameObjects[i];
        }

        internal static void RegisterGameObject(GameObject go) => s_GameObjects.Add(go);

        internal static void RegisterRoot(GameObject go)
        {
            SceneData scene = SceneManager.CreationScene;
            go.m_Scene = scene;
            scene.RootTransforms.Add(go.transform);
        }

        internal static void RegisterObject(ScriptableObject so) => s_ScriptableObjects.Add(so);

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type.IsAssignableFrom(typeof(GameObject)))
                foreach (GameObject go in AllGameObjects().ToList())
                    if (includeInactive || go.activeInHierarchy) yield return go;
            foreach (GameObject go in AllGameObjects().ToList())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
                if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
        }

        internal static IEnumerable<Transform> Descendants(Transform t, bool includeSelf)
        {
            if (includeSelf) yield return t;
            foreach (Transform c in t.m_Children.ToArray())
                foreach (Transform d in Descendants(c, true)) yield return d;
        }

        internal static IEnumerable<Component> ComponentsInChildren(GameObject go, Type type, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) yield break;
            foreach (Component c in go.m_Components.ToArray())
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            foreach (Transform child in go.transform.m_Children.ToArray())
                foreach (Component c in ComponentsInChildren(child.gameObject, type, includeInactive)) yield return c;
        }

        internal static IEnumerable<Component> ComponentsInParent(GameObject go, Type type, bool includeInactive)
        {
            for (Transform t = go.transform; !ReferenceEquals(t, null); t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (Component c in t.gameObject.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---------------------------------------------------------------- components

        /// <summary>Creates a component on the object without running any message.</summary>
        internal static Component AttachComponent(GameObject go, Type type)
        {
            GameObject previous = s_ConstructingFor;
            s_ConstructingFor = go;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) when (e.InnerException != null) { throw e.InnerException; }
            finally { s_ConstructingFor = previous; }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (Object.IsNull(go)) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.transform is RectTransform)) return SwapToRectTransform(go);
                return go.transform;
            }
            foreach (Type required in RequiredComponents(type))
                if (go.GetComponent(required) == null) AddComponent(go, required);

            Component c = AttachComponent(go, type);
            Serializer.FillNew(c);
            if (c is MonoBehaviour mb) ActivateBehaviour(mb);
            return c;
        }

        static IEnumerable<Type> RequiredComponents(Type type)
        {
            foreach (object a in type.GetCustomAttributes(true))
            {
                // Attributes are matched by their type name alone, so a class called
                // RequireComponent in any namespace is honoured here, while Unity only honours its
                // own UnityEngine.RequireComponent.
                if (a.GetType().Name != "RequireComponent") continue;
                foreach (FieldInfo f in a.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.FieldType == typeof(Type) && f.GetValue(a) is Type t && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) yield return t;
            }
        }

        /// <summary>Replaces the object's Transform by a RectTransform in the same place of the hierarchy, as Unity does for UI components.</summary>
        internal static RectTransform SwapToRectTransform(GameObject go)
        {
            Transform old = go.transform;
            GameObject previous = s_ConstructingFor;
            s_ConstructingFor = go;
            RectTransform rt;
            try { rt = new RectTransform(); } finally { s_ConstructingFor = previous; }
            rt.m_GameObject = go;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            List<Transform> siblings = old.SiblingList;
            int index = siblings?.IndexOf(old) ?? -1;
            if (index >= 0) siblings[index] = rt;
            foreach (Transform c in old.m_Children) { c.m_Parent = rt; rt.m_Children.Add(c); }
            old.m_Children.Clear();
            go.m_Components[0] = rt;
            rt.LocalPositionCore = old.m_LocalPosition;
            old.m_Destroyed = true;
            return rt;
        }

        // ---------------------------------------------------------------- lifecycle

        static void CallAwake(MonoBehaviour mb)
        {
            if (mb.m_Awoken) return;
            mb.m_Awoken = true;
            Messages.Call(mb, Messages.For(mb.GetType()).Awake);
        }

        static void CallOnEnable(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = true;
            Messages.Call(mb, Messages.For(mb.GetType()).OnEnable);
        }

        static void CallOnDisable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            Messages.Call(mb, Messages.For(mb.GetType()).OnDisable);
        }

        /// <summary>Awake (once) and OnEnable when the behaviour is on an object active in the hierarchy.</summary>
        static void ActivateBehaviour(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
            CallAwake(mb);
            if (mb.m_Enabled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) CallOnEnable(mb);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
            if (mb.m_Enabled) ActivateBehaviour(mb);
            else CallOnDisable(mb);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) Activate(go);
            else Deactivate(go);
        }

        /// <summary>Runs Awake/OnEnable on an object that became active in the hierarchy, then on its active children.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c is MonoBehaviour mb) ActivateBehaviour(mb);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (go.activeInHierarchy && child.gameObject.m_ActiveSelf && !child.m_Destroyed) Activate(child.gameObject);
        }

        /// <summary>Runs OnDisable and stops the coroutines of an object that became inactive, then of its children that were active.</summary>
        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    CallOnDisable(mb);
                    StopAllCoroutines(mb);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf && !child.m_Destroyed) Deactivate(child.gameObject);
        }

        internal static void SetParent(Transform t, Transform p, bool worldPositionStays)
        {
            if (t.m_Destroyed) return;
            if (Object.IsNull(p)) p = null;
            if (ReferenceEquals(p, t.m_Parent)) return;
            if (p != null && p.IsChildOf(t)) { LogError("Cannot make '" + t.name + "' a child of its own descendant '" + p.name + "'."); return; }
            GameObject go = t.gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 wp = t.position, ws = t.lossyScale;
            Quaternion wr = t.rotation;
            SceneData scene = t.root.gameObject.m_Scene;

            if (ReferenceEquals(t.m_Parent, null)) scene?.RootTransforms.Remove(t);
            else t.m_Parent.m_Children.Remove(t);
            t.m_Parent = p;
            if (p != null) p.m_Children.Add(t);
            else { go.m_Scene = scene; scene?.RootTransforms.Add(t); }

            if (worldPositionStays)
            {
                t.rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                t.m_LocalScale = new Vector3(ps.x != 0f ? ws.x / ps.x : 0f, ps.y != 0f ? ws.y / ps.y : 0f, ps.z != 0f ? ws.z / ps.z : 0f);
                t.position = wp;
            }
            HierarchyActiveChanged(go, wasActive);
        }

        internal static void ScriptableObjectCreated(ScriptableObject so)
        {
            Messages m = Messages.For(so.GetType());
            Messages.Call(so, m.Awake);
            if (so.m_Destroyed) return;
            so.m_OnEnableCalled = true;
            Messages.Call(so, m.OnEnable);
        }

        // ---------------------------------------------------------------- destruction

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f) { s_TimedDestroys.Add((obj, Time.s_Time + t)); return; }
            if (obj.m_DestroyPending) return;
            obj.m_DestroyPending = true;
            s_PendingDestroys.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform tr: LogError("Destroying the transform component is not allowed."); break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    if (so.m_BeingDestroyed) break;
                    so.m_BeingDestroyed = true;
                    if (so.m_OnEnableCalled) { so.m_OnEnableCalled = false; Messages.Call(so, Messages.For(so.GetType()).OnDisable); }
                    Messages.Call(so, Messages.For(so.GetType()).OnDestroy);
                    so.DestroyCore();
                    break;
                default: obj.DestroyCore(); break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_BeingDestroyed) return;
            var tree = Descendants(go.transform, true).Select(t => t.gameObject).ToList();
            foreach (GameObject g in tree) g.m_BeingDestroyed = true;
            if (go.activeInHierarchy) Deactivate(go);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                    StopAllCoroutines(mb);
                    CancelInvoke(mb, null);
                    if (mb.m_Awoken) Messages.Call(mb, Messages.For(mb.GetType()).OnDestroy);
                }
            }
            Transform t = go.transform;
            if (ReferenceEquals(t.m_Parent, null)) t.root.gameObject.m_Scene?.RootTransforms.Remove(t);
            else t.m_Parent.m_Children.Remove(t);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_Components) c.DestroyCore();
                g.DestroyCore();
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_BeingDestroyed) return;
            c.m_BeingDestroyed = true;
            if (c is MonoBehaviour mb)
            {
                CallOnDisable(mb);
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
                if (mb.m_Awoken) Messages.Call(mb, Messages.For(mb.GetType()).OnDestroy);
            }
            c.DestroyCore();
            c.m_GameObject?.m_Components.Remove(c);
        }

        static void RunDestroys()
        {
            for (int i = s_TimedDestroys.Count - 1; i >= 0; i--)
            {
                if (s_TimedDestroys[i].time > Time.s_Time + 1e-6) continue;
                Object o = s_TimedDestroys[i].obj;
                s_TimedDestroys.RemoveAt(i);
                if (!Object.IsNull(o)) ScheduleDestroy(o, 0f);
            }
            while (s_PendingDestroys.Count > 0)
            {
                Object[] batch = s_PendingDestroys.ToArray();
                s_PendingDestroys.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        static void Compact()
        {
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_ScriptableObjects.RemoveAll(s => s.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
            s_Invokes.RemoveAll(i => i.Cancelled);
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) { LogError("Coroutine couldn't be started because the routine is null."); return null; }
            if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy)
            {
                LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = mb };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        /// <summary>Runs the coroutine up to its next yield, going into yielded IEnumerators, and records what it waits for.</summary>
        static void Advance(Coroutine co)
        {
            co.m_Wait = null;
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { Finish(co); return; }
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(co); return; }
                if (co.m_Done) return;
                if (!more) { co.m_Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                if (y is Coroutine other && other.m_Done) continue;
                co.m_Wait = y;
                co.m_WaitFrame = s_Phase == Phase.EndOfFrame && y is WaitForEndOfFrame ? Time.s_FrameCount + 1 : Time.s_FrameCount;
                co.m_WaitFixedStep = s_FixedSteps;
                if (y is WaitForSeconds w) co.m_WaitUntilTime = Time.s_Time + w.m_Seconds;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
            foreach (Coroutine waiting in s_Coroutines.ToArray())
                if (!waiting.m_Done && ReferenceEquals(waiting.m_Wait, co)) Advance(waiting);
        }

        static void Stop(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
        }

        internal static void StopCoroutine(MonoBehaviour mb, Coroutine co)
        {
            if (co != null && ReferenceEquals(co.m_Owner, mb)) Stop(co);
        }
        internal static void StopAllCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
                if (!co.m_Done && ReferenceEquals(co.m_Owner, mb)) Stop(co);
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            object w = co.m_Wait;
            switch (w)
            {
                case WaitForFixedUpdate _: return phase == Phase.Fixed && s_FixedSteps > co.m_WaitFixedStep;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame && Time.s_FrameCount >= co.m_WaitFrame;
                case Coroutine _: return false; // resumed by Finish
                default:
                    if (phase != Phase.Update || Time.s_FrameCount <= co.m_WaitFrame) return false;
                    if (w is WaitForSeconds) return Time.s_Time + 1e-6 >= co.m_WaitUntilTime;
                    if (w is AsyncOperation op) return op.isDone;
                    return true;
            }
        }

        static void RunCoroutines(Phase phase)
        {
            int count = s_Coroutines.Count;
            for (int i = 0; i < count && i < s_Coroutines.Count; i++)
            {
                Coroutine co = s_Coroutines[i];
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { Stop(co); continue; }
                if (Ready(co, phase)) Advance(co);
            }
        }

        // ---------------------------------------------------------------- Invoke

        internal static void Invoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { Target = mb, Method = method, Time = Time.s_Time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (ReferenceEquals(e.Target, mb) && (method == null || e.Method == method)) e.Cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method) =>
            s_Invokes.Any(e => !e.Cancelled && ReferenceEquals(e.Target, mb) && (method == null || e.Method == method));

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.Cancelled || e.Time > Time.s_Time + 1e-6) continue;
                if (e.Target.m_Destroyed) { e.Cancelled = true; continue; }
                if (e.Repeat > 0f) e.Time += e.Repeat;
                else if (e.Repeat == 0f) e.Time = Time.s_Time + 1e-9;
                else e.Cancelled = true;
                MethodInfo m = Messages.FindMethod(e.Target.GetType(), e.Method, false);
                if (m == null) { LogError("Trying to Invoke method: " + e.Target.GetType().Name + "." + e.Method + " couldn't be called."); continue; }
                Messages.Call(e.Target, m);
            }
        }

        // ---------------------------------------------------------------- frame

        internal static void Step(float unscaledDelta)
        {
            if (s_InStep) throw new InvalidOperationException("Player.Step was called from inside a frame.");
            s_InStep = true;
            try
            {
                Time.s_FrameCount++;
                Time.s_UnscaledDeltaTime = unscaledDelta;
                Time.s_Realtime += unscaledDelta;
                float dt = Math.Min(unscaledDelta, Time.maximumDeltaTime) * Time.timeScale;
                Time.s_DeltaTime = dt;
                Time.s_Time += dt;

                SceneManager.ProcessLoads();

                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started || mb.m_Destroyed || !mb.m_OnEnableCalled || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    Messages.Call(mb, Messages.For(mb.GetType()).Start);
                }

                s_Phase = Phase.Fixed;
                while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-6)
                {
                    Time.s_FixedTime += Time.fixedDeltaTime;
                    s_FixedSteps++;
                    Time.s_InFixedStep = true;
                    RunMessage(m => m.FixedUpdate);
                    RunCoroutines(Phase.Fixed);
                    Time.s_InFixedStep = false;
                }

                s_Phase = Phase.Update;
                RunMessage(m => m.Update);
                RunCoroutines(Phase.Update);
                RunInvokes();
                RunMessage(m => m.LateUpdate);

                s_Phase = Phase.EndOfFrame;
                RunCoroutines(Phase.EndOfFrame);
                // Pending destructions run after the end-of-frame coroutines here, so a coroutine
                // resumed by WaitForEndOfFrame still sees objects destroyed earlier in the same
                // frame. In Unity, destruction happens before rendering, and so before
                // WaitForEndOfFrame resumes.
                RunDestroys();
                Compact();
            }
            finally
            {
                Time.s_InFixedStep = false;
                s_Phase = Phase.None;
                s_InStep = false;
            }
        }

        static void RunMessage(Func<Messages, MethodInfo> pick)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started || mb.m_Destroyed || !mb.m_OnEnableCalled || !mb.isActiveAndEnabled) continue;
                Messages.Call(mb, pick(Messages.For(mb.GetType())));
            }
        }

        internal static void Reset()
        {
            if (s_InStep) throw new InvalidOperationException("Player.Reset was called from inside a frame.");
            // OnDestroy may create objects; a few passes take those too
            for (int pass = 0; pass < 3; pass++)
            {
                GameObject[] roots = s_GameObjects.Where(g => !g.m_Destroyed && ReferenceEquals(g.transform.m_Parent, null)).ToArray();
                ScriptableObject[] assets = s_ScriptableObjects.Where(so => !so.m_Destroyed).ToArray();
                if (roots.Length == 0 && assets.Length == 0) break;
                foreach (GameObject go in roots) DestroyGameObject(go);
                foreach (ScriptableObject so in assets) DestroyNow(so);
            }
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_ScriptableObjects.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroys.Clear();
            s_TimedDestroys.Clear();
            s_FixedSteps = 0;
            Time.ResetClocks();
            Resources.s_Assets.Clear();
            SceneManager.ResetScenes();
        }
    }
}
