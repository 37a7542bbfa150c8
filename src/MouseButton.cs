/*
 * Mouse buttons with explicit values: left 0, right 1, middle 2.
 */
namespace Engine;

public enum MouseButton
{
    Left = 0,
    Right = 1,
    Middle = 2
}
