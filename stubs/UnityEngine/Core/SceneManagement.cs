// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): scenes are named containers of root objects with no content
// of their own. A load finishes on a later frame: a Single load destroys every root not kept with DontDestroyOnLoad, makes the new scene
// active and raises sceneLoaded; an Additive load adds the scene. StandIn.Player.SceneLoading may fill a scene as it loads.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        static int s_NextHandle;
        public readonly int Handle = ++s_NextHandle;
        public string Name;
        public readonly List<Transform> RootTransforms = new List<Transform>();
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }

        public int handle => m_Data?.Handle ?? 0;
        public string name => m_Data?.Name;

        public static bool operator ==(Scene a, Scene b) => ReferenceEquals(a.m_Data, b.m_Data);
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public bool Equals(Scene other) => this == other;
        public override bool Equals(object o) => o is Scene s && this == s;
        public override int GetHashCode() => handle;
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        sealed class PendingLoad
        {
            public string Name;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
            public int FramesLeft;
        }

        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        static SceneData s_Active, s_DontDestroy, s_Creation;

        /// <summary>Frames an asynchronous load takes before it completes.</summary>
        internal const int AsyncLoadFrames = 3;

        static SceneManager() => ResetScenes();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(s_Active);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, 0);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, AsyncLoadFrames);

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // A null object, a default Scene or an object that has a parent makes this return
            // silently. Unity instead rejects each of these arguments with an error.
            if (go == null || scene.m_Data == null || !ReferenceEquals(go.transform.m_Parent, null)) return;
            go.m_Scene?.RootTransforms.Remove(go.transform);
            go.m_Scene = scene.m_Data;
            scene.m_Data.RootTransforms.Add(go.transform);
        }

        // ---- stand-in internals ----

        internal static SceneData CreationScene => s_Creation ?? s_Active;
        internal static bool LoadPending => s_Pending.Count > 0;

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (root.m_Scene == s_DontDestroy) return;
            if (s_DontDestroy == null)
            {
                s_DontDestroy = new SceneData { Name = "DontDestroyOnLoad" };
                s_Loaded.Add(s_DontDestroy);
            }
            MoveGameObjectToScene(root, new Scene(s_DontDestroy));
        }

        static AsyncOperation Queue(string name, LoadSceneMode mode, int frames)
        {
            // Any name is accepted here and later becomes a new, empty scene. Unity instead
            // refuses a scene that is not in the build settings and logs an error.
            var load = new PendingLoad { Name = name, Mode = mode, Operation = new AsyncOperation(), FramesLeft = frames };
            s_Pending.Add(load);
            return load.Operation;
        }

        /// <summary>Called by the frame step: advances the first pending load and completes it when its frames are up.</summary>
        internal static void ProcessLoads()
        {
            while (s_Pending.Count > 0)
            {
                PendingLoad load = s_Pending[0];
                AsyncOperation op = load.Operation;
                if (load.FramesLeft > 0)
                {
                    load.FramesLeft--;
                    op.m_Progress = Math.Min(0.9f, 0.9f * (AsyncLoadFrames - load.FramesLeft) / AsyncLoadFrames);
                    return;
                }
                if (!op.allowSceneActivation) { op.m_Progress = 0.9f; return; }
                s_Pending.RemoveAt(0);
                Complete(load);
                if (!load.Operation.isDone) return;
            }
        }

        static void Complete(PendingLoad load)
        {
            var scene = new SceneData { Name = load.Name };
            if (load.Mode == LoadSceneMode.Single)
                foreach (SceneData old in s_Loaded.ToArray())
                    if (old != s_DontDestroy) Unload(old);
            s_Loaded.Add(scene);
            if (load.Mode == LoadSceneMode.Single) s_Active = scene;

            SceneData creation = s_Creation;
            s_Creation = scene;
            try { Player.SceneLoading?.Invoke(new Scene(scene)); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_Creation = creation; }

            try { sceneLoaded?.Invoke(new Scene(scene), load.Mode); }
            catch (Exception e) { Debug.LogException(e); }
            load.Operation.Finish();
        }

        static void Unload(SceneData scene)
        {
            foreach (Transform t in scene.RootTransforms.ToArray())
                if (!t.m_Destroyed) Object.DestroyImmediate(t.gameObject);
            scene.RootTransforms.Clear();
            s_Loaded.Remove(scene);
        }

        internal static void ResetScenes()
        {
            s_Loaded.Clear();
            s_Pending.Clear();
            s_DontDestroy = null;
            s_Creation = null;
            sceneLoaded = null;
            s_Active = new SceneData { Name = Player.FirstSceneName };
            s_Loaded.Add(s_Active);
        }
    }
}
