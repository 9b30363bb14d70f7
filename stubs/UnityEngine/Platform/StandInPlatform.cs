// Stand-in only (no Unity counterpart): the platform state the host and tests read or reset (screen, cursor, cached preferences).
namespace UnityEngine.StandIn
{
    public static class Platform
    {
        public static void Reset()
        {
            Screen.Reset();
            Cursor.Reset();
            Application.runInBackground = true;
            PlayerPrefs.Unload();
        }
    }
}
