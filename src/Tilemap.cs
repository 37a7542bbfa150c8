/*
 * An entity carrying a world size and a tile size, 64 by default.
 */
namespace Engine;

public sealed class Tilemap : Entity
{
    public Vector2 WorldSize { get; set; }
    public int TileSize { get; set; } = 64;
}
