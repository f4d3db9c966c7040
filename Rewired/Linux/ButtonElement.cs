/// <summary>
/// Tracks one button's state through a single-slot ButtonLoopSet tied to the configured update
/// loop; any positive value counts as pressed and zero or less as released, and IsPressed reads the
/// current loop's effective state.
/// </summary>
internal class ButtonElement : KeyBindingBase
{
    private Rewired.ButtonLoopSet buttonLoopSet;
    public bool IsPressed
    {
        get
        {
            return buttonLoopSet.Current.effectiveValue[0];
        }
    }
    public ButtonElement(int keyCode, int initialValue) : base(keyCode)
    {
        // Slot 0 is the only slot and holds this button's state.
        buttonLoopSet = new Rewired.ButtonLoopSet(Rewired.ReInput.configVars.updateLoop, 1);
        SetButtonValue(initialValue, Rewired.ReInput.realTime);
    }
    public void SetUpdateLoop(Rewired.UpdateLoopType updateLoop)
    {
        buttonLoopSet.SetUpdateLoop(updateLoop);
    }
    public void ClearPressedThisFrame()
    {
        buttonLoopSet.Current.ClearWasTrueThisFrame();
    }
    public void SetButtonValue(int value, double time)
    {
        rawValue = value;
        // Like the axes, wasActive stays true after the first press.
        if (!wasActive && value > 0)
        {
            wasActive = true;
        }
        buttonLoopSet.SetValue(0, value > 0, time);
    }
}
