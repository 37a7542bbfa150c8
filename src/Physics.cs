/*
 * Axis-aligned boxes for 2D collision. Bounds2D holds min and max corners and an overlap test, and
 * BoxCollider2D rebuilds its box on each read from the transform position, Offset and Size.
 */
namespace Engine;

public readonly struct Bounds2D
{
    public Bounds2D(Vector2 min, Vector2 max) { Min = min; Max = max; }
    public Vector2 Min { get; }
    public Vector2 Max { get; }
    public float Width => Max.X - Min.X;
    public float Height => Max.Y - Min.Y;
    public Vector2 Center => new((Min.X + Max.X) * 0.5f, (Min.Y + Max.Y) * 0.5f);
    /// <summary>
    /// The comparisons are strict, so boxes that only share an edge don't intersect: X ranges 0..10
    /// and 10..20 fail on 10 &gt; 10.
    /// </summary>
    public bool Intersects(Bounds2D other) =>
        Min.X < other.Max.X && Max.X > other.Min.X && Min.Y < other.Max.Y && Max.Y > other.Min.Y;
}

public sealed class BoxCollider2D : Component
{
    public Vector2 Size { get; set; } = new(64, 64);
    public Vector2 Offset { get; set; } = Vector2.Zero;
    public bool IsTrigger { get; set; }
    public CollisionLayer Layer { get; set; } = CollisionLayer.Default;
    /// <summary>
    /// Without an entity or a Rigidbody2D, the collider counts as static.
    /// </summary>
    public bool IsStatic => Entity?.GetComponent<Rigidbody2D>()?.IsStatic ?? true;

    public Bounds2D Bounds
    {
        get
        {
            var center = Transform.Position + Offset;
            var extents = Size * 0.5f;
            return new Bounds2D(center - extents, center + extents);
        }
    }

    internal void Emit()
    {
        if (!Enabled || Entity is null) return;
        var bounds = Bounds;
        EngineRuntimeBridge.EmitCollider(Entity.Id, bounds.Min.X, bounds.Min.Y, bounds.Width, bounds.Height);
    }
}
