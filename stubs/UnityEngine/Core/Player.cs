// Stand-in only (no Unity counterpart): the player loop that the host and the tests drive. Step() runs one frame in Unity's order
// (scene loads, Start, FixedUpdate steps, Update, coroutines, Invoke timers, LateUpdate, end-of-frame yields, end-of-frame destroys);
// Reset() destroys every object and clears scenes, time, timers, registered resources and the platform state.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Player
    {
        /// <summary>Unscaled seconds that one frame lasts (default one FixedUpdate step, 1/50 s).</summary>
        public static float FrameDeltaTime { get; set; } = 0.02f;

        /// <summary>Name of the scene that is active before any load.</summary>
        public static string FirstSceneName { get; set; } = "FirstScene";

        /// <summary>Called while a loaded scene is being made, before sceneLoaded; objects created in it belong to that scene.</summary>
        public static Action<Scene> SceneLoading;

        /// <summary>True while a LoadScene / LoadSceneAsync has not completed.</summary>
        public static bool SceneLoadPending => SceneManager.LoadPending;

        public static void Step() => Engine.Step(FrameDeltaTime);

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Steps frames until the condition holds (checked before each frame); false if maxFrames ran out first.</summary>
        public static bool StepUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// <summary>Makes an asset available to Resources.Load under a path (as if it sat in a Resources folder).</summary>
        public static void RegisterResource(string path, Object asset) => Resources.s_Assets[path] = asset;

        public static void Reset()
        {
            Engine.Reset();
            Platform.Reset();
        }
    }
}
