// Stand-in for UnityEngine.Cursor, CursorLockMode and CursorMode: the cursor's visibility, lock state and image are kept as data.
namespace UnityEngine
{
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        static Texture2D s_Texture;
        static Vector2 s_Hotspot;
        static CursorMode s_Mode;

        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            s_Texture = texture;
            s_Hotspot = hotspot;
            s_Mode = cursorMode;
        }

        internal static void Reset()
        {
            visible = true;
            lockState = CursorLockMode.None;
            SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }
}
