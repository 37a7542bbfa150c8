namespace Engine;

/// <summary>
/// Values are Windows virtual-key codes, the numbers the host sends.
/// </summary>
public enum KeyCode
{
    Enter = 13,
    Shift = 16,
    Control = 17,
    Escape = 27,
    Space = 32,
    Left = 37,
    Up = 38,
    Right = 39,
    Down = 40,
    A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
}
