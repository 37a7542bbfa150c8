/*
 * A part attached to one entity, which updates it each frame while Enabled is true.
 */
namespace Engine;

public abstract class Component
{
    public Entity? Entity { get; internal set; }
    public Transform Transform => Entity!.Transform;
    public bool Enabled { get; set; } = true;

    public virtual void Update(float deltaTime) { }
}
