namespace Phoenotopia.ModSupport
{
    /// <summary>
    /// Mod manager hook. No mod manager ships with this build, so Initialize finds none and its
    /// menu is never open; ControlAdapter skips input only while that menu is open.
    /// </summary>
    public static class ModManagerDetector
    {
        public static bool IsModManagerMenuOpen { get; private set; }

        public static void Initialize()
        {
            IsModManagerMenuOpen = false;
        }
    }
}
