namespace Engine;

public enum MouseButton
{
    /// <summary>
    /// Values are fixed numbers, so renumbering changes the button each one names.
    /// </summary>
    Left = 0,
    Right = 1,
    Middle = 2
}
