/*
 * Named collision categories that colliders use when pairs are filtered.
 */
namespace Engine;

public enum CollisionLayer
{
    Default,
    Player,
    Wall,
    Enemy,
    Trigger
}
