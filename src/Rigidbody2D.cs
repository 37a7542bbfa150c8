/*
 * Moves a body each fixed step using queued forces, gravity, drag and a speed cap, or teleports it
 * to a queued position.
 */
using System.Linq;

namespace Engine;

public sealed class Rigidbody2D : Component
{
    private Vector2 _pendingForce;
    private Vector2? _pendingMovePosition;

    public Vector2 Velocity { get; set; } = Vector2.Zero;
    public float Mass { get; set; } = 1.0f;
    public float GravityScale { get; set; } = 1.0f;
    public bool IsStatic { get; set; }
    public bool IsKinematic { get; set; }
    public bool UseGravity { get; set; }
    public bool FreezeRotation { get; set; } = true;
    public float LinearDrag { get; set; }
    public float MaxSpeed { get; set; } = 900f;
    public bool NeverSleep { get; set; }
    public bool IsSleeping { get; private set; }

    public void AddForce(Vector2 force)
    {
        _pendingForce += force;
        IsSleeping = false;
    }

    public void MovePosition(Vector2 position)
    {
        _pendingMovePosition = position;
        IsSleeping = false;
    }

    /// <summary>
    /// A queued MovePosition wins: the entity is placed there and the step ends, leaving any
    /// pending force for later. Kinematic bodies return after that check, so forces added to them
    /// keep accumulating.
    /// </summary>
    internal void Integrate(float fixedDeltaTime, Vector2 gravity)
    {
        if (Entity == null || IsStatic) return;
        if (_pendingMovePosition.HasValue)
        {
            Entity.Transform.Position = _pendingMovePosition.Value;
            _pendingMovePosition = null;
            return;
        }
        if (IsKinematic) return;

        Vector2 vel = Velocity;
        float mass = Math.Max(0.0001f, Mass);
        // Force becomes a velocity change of F/m times dt: force (10, 0), mass 2 and dt 0.1 add
        // 0.5 on X. Mass is floored to avoid dividing by zero.
        vel += (_pendingForce / mass) * fixedDeltaTime;
        _pendingForce = Vector2.Zero;

        if (UseGravity)
            vel += gravity * GravityScale * fixedDeltaTime;

        if (LinearDrag > 0f)
            vel *= MathF.Max(0f, 1f - LinearDrag * fixedDeltaTime);

        float speed = vel.Length();
        if (speed > MaxSpeed)
            vel = vel.Normalized() * MaxSpeed;

        // Sleep is judged on the speed measured before capping; below 0.001 the velocity is
        // zeroed.
        if (!NeverSleep && speed < 0.001f)
        {
            vel = Vector2.Zero;
            IsSleeping = true;
        }
        else
        {
            IsSleeping = false;
        }

        Velocity = vel;
        Entity.Transform.Position += vel * fixedDeltaTime;
    }
}
