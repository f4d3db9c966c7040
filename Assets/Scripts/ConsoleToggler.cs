/// <summary>
/// Whether the in-game debug console is open. While it is, ControlAdapter skips input detection.
/// </summary>
public static class ConsoleToggler
{
    public static bool consoleEnabled = false;
}
