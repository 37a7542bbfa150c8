/*
 * Sets up a scene in which gravity pulls a player onto a 1280-wide ground collider, the main
 * camera follows that player, and the arrow keys drive its horizontal speed.
 */
using Engine;

namespace Example;

/// <summary>
/// A player moved by the arrow keys over a ground collider, followed by the camera.
/// </summary>
public sealed class PlayerScene : Entity
{
    public override void Awake()
    {
        Physics2D.SetGravity(new(0, 900));
        var ground = Scene.Spawn(new Entity());
        ground.Transform.Position = new(640, 700);
        ground.AddComponent(new BoxCollider2D { Size = new(1280, 40) });
        Camera.Main.Follow(Scene.Spawn(new Player()));
    }
}

public sealed class Player : Entity
{
    private Rigidbody2D _body = null!;

    public override void Awake()
    {
        Transform.Position = new(640, 600);
        AddComponent(new SpriteRenderer("player.png"));
        _body = AddComponent(new Rigidbody2D { UseGravity = true });
        AddComponent(new BoxCollider2D());
    }

    /// <summary>
    /// Holding both arrows gives 300 - 300 = 0, and the vertical velocity is kept so that gravity
    /// keeps acting on the player.
    /// </summary>
    public override void FixedUpdate(float fixedDeltaTime) =>
        _body.Velocity = new((Input.IsKeyDown(KeyCode.Right) ? 300 : 0) - (Input.IsKeyDown(KeyCode.Left) ? 300 : 0), _body.Velocity.Y);
}
