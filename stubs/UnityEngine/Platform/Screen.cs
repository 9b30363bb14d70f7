// Stand-in for UnityEngine.Screen, Resolution and FullScreenMode: one fixed 1920x1080 display; SetResolution changes the window's size and mode as data.
using System;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        Windowed = 3,
    }

    [Serializable]
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        // The modes the stand-in display offers, lowest first (as Unity lists them).
        static readonly Resolution[] s_Modes =
        {
            Mode(800, 600), Mode(1024, 768), Mode(1280, 720), Mode(1280, 800), Mode(1280, 1024), Mode(1366, 768),
            Mode(1440, 900), Mode(1600, 900), Mode(1680, 1050), Mode(1920, 1080),
        };

        static Resolution Mode(int w, int h) => new Resolution { width = w, height = h, refreshRate = 60 };

        static int s_Width, s_Height;
        static FullScreenMode s_Mode;

        static Screen() => Reset();

        internal static void Reset()
        {
            s_Width = 1920;
            s_Height = 1080;
            s_Mode = FullScreenMode.FullScreenWindow;
        }

        public static int width => s_Width;
        public static int height => s_Height;
        public static Resolution[] resolutions => (Resolution[])s_Modes.Clone();

        public static FullScreenMode fullScreenMode { get => s_Mode; set => s_Mode = value; }

        public static bool fullScreen
        {
            get => s_Mode != FullScreenMode.Windowed;
            set => s_Mode = value ? (s_Mode == FullScreenMode.Windowed ? FullScreenMode.FullScreenWindow : s_Mode) : FullScreenMode.Windowed;
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            s_Width = width;
            s_Height = height;
            s_Mode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }
}
