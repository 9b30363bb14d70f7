// Stand-in only (no Unity counterpart): the platform state the host and tests read or reset (quit request, screen, cursor, cached preferences).
namespace UnityEngine.StandIn
{
    public static class Platform
    {
        // Set by Application.Quit; the host ends its frame loop when it sees this.
        public static bool QuitRequested { get; internal set; }
        public static int ExitCode { get; internal set; }

        public static void Reset()
        {
            QuitRequested = false;
            ExitCode = 0;
            Screen.Reset();
            Cursor.Reset();
            Application.runInBackground = true;
            PlayerPrefs.Unload();
        }
    }
}
