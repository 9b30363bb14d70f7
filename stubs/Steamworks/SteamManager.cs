// Stand-in for SteamManager, Steamworks.NET's helper MonoBehaviour (global namespace): Steam never starts here, so Initialized is false.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    /// <summary>Whether SteamAPI started; always false, which keeps every Steam call behind the game's own guard.</summary>
    public static bool Initialized => false;
}
