// The player's start-up: the [RuntimeInitializeOnLoadMethod] methods in Unity's order around the first scene,
// then frames until the scene loads that the boot starts are done.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

public static class Boot
{
    public const string MainMenuScene = "MainMenuScene";

    // Unity runs the before-scene kinds in this order, then AfterSceneLoad once the first scene's objects are awake.
    static readonly RuntimeInitializeLoadType[] BeforeScene =
    {
        RuntimeInitializeLoadType.SubsystemRegistration,
        RuntimeInitializeLoadType.AfterAssembliesLoaded,
        RuntimeInitializeLoadType.BeforeSplashScreen,
        RuntimeInitializeLoadType.BeforeSceneLoad,
    };

    /// <summary>Boots the game up to the main menu; true when MainMenuScene is active with no load pending within maxFrames.</summary>
    public static bool Run(int maxFrames = 3000)
    {
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("host: scene loaded: " + scene.name);
        FirstScene.RegisterResources();
        foreach (RuntimeInitializeLoadType loadType in BeforeScene)
        {
            RunInitializeMethods(loadType);
        }
        FirstScene.Create();
        RunInitializeMethods(RuntimeInitializeLoadType.AfterSceneLoad);
        Console.WriteLine("host: screen " + Screen.width + "x" + Screen.height + " " + (Screen.fullScreen ? Screen.fullScreenMode.ToString() : "windowed"));

        bool done = Player.StepUntil(() => SceneManager.GetActiveScene().name == MainMenuScene && !Player.SceneLoadPending, maxFrames);
        Console.WriteLine("host: locale " + LocalizationSettings.SelectedLocale.Identifier.Code);
        string templates = Application.dataPath + "/CustomTranslationTemplate";
        if (Directory.Exists(templates))
        {
            Console.WriteLine("host: translation templates in " + templates + " (" + Directory.GetFiles(templates, "*.csv").Length + " files)");
        }
        if (!done)
        {
            Console.WriteLine("host: boot did not reach " + MainMenuScene + " in " + maxFrames + " frames");
        }
        return done;
    }

    /// <summary>Runs the game's static methods marked [RuntimeInitializeOnLoadMethod] with this load type; an exception is logged, as Unity does.</summary>
    public static void RunInitializeMethods(RuntimeInitializeLoadType loadType)
    {
        var methods = typeof(LightweightFirstscene).Assembly.GetTypes()
            .Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(m => m.GetParameters().Length == 0 && m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == loadType);
        foreach (MethodInfo method in methods)
        {
            try
            {
                method.Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
