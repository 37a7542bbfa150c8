namespace Engine;

public enum CollisionLayer
{
    /// <summary>
    /// CanCollide treats Trigger specially; Player, Wall and Enemy currently collide like any other
    /// layer.
    /// </summary>
    Default,
    Player,
    Wall,
    Enemy,
    Trigger
}
