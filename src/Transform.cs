/*
 * Holds an entity's 2D position and adds a normalizing helper for vectors.
 */
namespace Engine;

public sealed class Transform
{
    public Vector2 Position { get; set; }
}

public static class Vector2Extensions
{
    public static Vector2 Normalized(this Vector2 vector) => Vector2.Normalize(vector);
}
