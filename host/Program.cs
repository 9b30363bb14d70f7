// Starts the game as the Unity player does: boot to the main menu, exit 0 when it got there.
public static class Program
{
    public static int Main()
    {
        return Boot.Run() ? 0 : 1;
    }
}
