/*
 * Before the first scene loads, applies the saved width, height and fullscreen flag from
 * PlayerPrefs, defaulting to a 1280x720 window, and uses borderless FullScreenWindow mode when
 * fullscreen.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using FullScreenMode = UnityEngine.FullScreenMode;

public class BootManager
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void SetupResolution()
    {
        Screen.SetResolution(PlayerPrefs.GetInt("SCREEN_WIDTH", 1280),
            PlayerPrefs.GetInt("SCREEN_HEIGHT", 720),
            PlayerPrefs.GetInt("FULLSCREEN", 0) == 1);

        if (Screen.fullScreen)
        {
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
        }
    }
}
