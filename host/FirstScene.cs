// The first scene as the player loads it: the GlobalVariableTable asset in Resources, and the start object
// LightweightFirstscene with its loading screen (the fields the scene sets on them).
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static class FirstScene
{
    /// <summary>
    /// The languages the game ships: the locales its code names (en, de, ja, zh). "custom" is not listed:
    /// the first scene adds it when a player translation is present.
    /// </summary>
    public static readonly string[] LanguageCodes = { "en", "de", "ja", "zh" };

    /// <summary>Makes the GlobalVariableTable asset available to Resources.Load, as the build's Resources folder does.</summary>
    public static GlobalVariableTable RegisterResources()
    {
        GlobalVariableTable table = ScriptableObject.CreateInstance<GlobalVariableTable>();
        table.name = nameof(GlobalVariableTable);
        table.SupportedLanguageCodes.AddRange(LanguageCodes);
        Player.RegisterResource(nameof(GlobalVariableTable), table);
        return table;
    }

    /// <summary>
    /// Creates the scene's objects with their fields set, then activates them, so Awake and OnEnable run
    /// on complete objects as on a scene load; Start follows on the first frame.
    /// </summary>
    public static LightweightFirstscene Create()
    {
        GameObject root = new GameObject("LightweightFirstscene");
        root.SetActive(false);
        LightweightFirstscene firstscene = root.AddComponent<LightweightFirstscene>();
        firstscene.SupportedLanguageCodes = new List<string>(LanguageCodes);

        GameObject screen = Child("LoadingScreen", root);
        LoadingScreen loadingScreen = screen.AddComponent<LoadingScreen>();
        loadingScreen.RectTransform = screen.AddComponent<RectTransform>();
        loadingScreen.RectTransform.sizeDelta = new Vector2(800, 450);
        loadingScreen.LoadingImage = Child("LoadingImage", screen).AddComponent<Image>();
        loadingScreen.ProgressBar = Child("ProgressBar", screen).AddComponent<Image>();
        loadingScreen.LoadingText = Child("LoadingText", screen).AddComponent<TextMeshProUGUI>();
        firstscene.LoadingScreen = loadingScreen;

        root.SetActive(true);
        return firstscene;
    }

    static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<RectTransform>();
        return go;
    }
}
