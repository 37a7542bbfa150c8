/*
 * A component that emits a sprite centered on its entity's position, with a fallback color and
 * flip flags.
 */
namespace Engine;

public class SpriteRenderer : Component
{
    public string TexturePath { get; set; } = "";
    public Vector2 Size { get; set; } = new Vector2(64, 64);
    public Color FallbackColor { get; set; } = Color.Green;

    public SpriteRenderer()
    {
    }

    public SpriteRenderer(string texturePath)
    {
        TexturePath = texturePath;
    }
    public bool FlipX { get; set; }
    public bool FlipY { get; set; }

    internal virtual void Render()
    {
        if (!Enabled) return;
        // Size 64×64 at position (100, 100) gives a top-left corner of (68, 68).
        var position = Transform.Position - Size * 0.5f;
        EngineRuntimeBridge.EmitSprite(position.X, position.Y, Size.X, Size.Y, FallbackColor, TexturePath, FlipX, FlipY);
    }
}
