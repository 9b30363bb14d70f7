// Stand-in for Steamworks.NET (namespace Steamworks): the calls the scripts make, answering as when the Steam client is not running.
namespace Steamworks
{
    public enum EFloatingGamepadTextInputMode
    {
        k_EFloatingGamepadTextInputModeModeSingleLine = 0,
        k_EFloatingGamepadTextInputModeModeMultipleLines = 1,
    }

    /// <summary>Sent by Steam when the floating gamepad keyboard closes; never sent here.</summary>
    public struct FloatingGamepadTextInputDismissed_t
    {
    }

    /// <summary>Achievements: no Steam, so nothing is set, stored or found (every call answers false).</summary>
    public static class SteamUserStats
    {
        public static bool SetAchievement(string pchName) => false;

        public static bool StoreStats() => false;

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }
    }

    public static class SteamUtils
    {
        public static bool IsSteamRunningOnSteamDeck() => false;

        public static bool ShowFloatingGamepadTextInput(EFloatingGamepadTextInputMode eKeyboardMode, int nTextFieldXPosition, int nTextFieldYPosition, int nTextFieldWidth, int nTextFieldHeight) => false;
    }

    /// <summary>A registration for one kind of Steam callback; Steam never calls the handler here, so it is not kept.</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        Callback() { }

        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>();
    }
}
