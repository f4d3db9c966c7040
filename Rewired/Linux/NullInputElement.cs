/// <summary>
/// An input element with key code 0 and no behavior of its own.
/// </summary>
internal class NullInputElement : KeyBindingBase
{
    public NullInputElement() : base(0)
    {
    }
}
