// Stand-in for UnityEngine.Cursor, CursorLockMode and CursorMode: the cursor's visibility and lock state are kept as data.
namespace UnityEngine
{
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;

        // Nothing is drawn: the image is not kept.
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }

        internal static void Reset()
        {
            visible = true;
            lockState = CursorLockMode.None;
        }
    }
}
