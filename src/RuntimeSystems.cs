/*
 * Per-frame runtime services: an RGB color, keyboard and mouse state, the main camera, a collider
 * overlay and a pooled particle emitter. Input keeps the current and previous snapshots of held
 * keys and buttons, so the pressed and released queries compare two consecutive frames. Camera
 * eases its top-left Position toward a followed entity and keeps it inside optional bounds.
 * DebugDraw and ParticleEmitter produce their output as rectangles through EngineRuntimeBridge.
 */
namespace Engine;

public readonly struct Color
{
    public Color(byte r, byte g, byte b) { R = r; G = g; B = b; }
    public byte R { get; }
    public byte G { get; }
    public byte B { get; }
    public static Color White => new(255, 255, 255);
    public static Color Green => new(82, 196, 127);
    public static Color Blue => new(74, 144, 226);
}

public static class Input
{
    private static readonly HashSet<int> PressedKeys = [];
    private static readonly HashSet<int> PreviousKeys = [];
    private static readonly HashSet<int> PressedMouseButtons = [];
    private static readonly HashSet<int> PreviousMouseButtons = [];

    public static Vector2 MousePosition { get; private set; } = Vector2.Zero;

    public static bool IsKeyDown(KeyCode key) => PressedKeys.Contains((int)key);
    /// <summary>
    /// True only on the first frame a key is held, when it is in the current snapshot and absent
    /// from the previous one.
    /// </summary>
    public static bool IsKeyPressed(KeyCode key) { var value = (int)key; return PressedKeys.Contains(value) && !PreviousKeys.Contains(value); }
    public static bool IsKeyReleased(KeyCode key) { var value = (int)key; return !PressedKeys.Contains(value) && PreviousKeys.Contains(value); }
    public static bool IsMouseButtonDown(MouseButton button) => PressedMouseButtons.Contains((int)button);
    public static bool IsMouseButtonPressed(MouseButton button) { var value = (int)button; return PressedMouseButtons.Contains(value) && !PreviousMouseButtons.Contains(value); }
    public static bool IsMouseButtonReleased(MouseButton button) { var value = (int)button; return !PressedMouseButtons.Contains(value) && PreviousMouseButtons.Contains(value); }

    /// <summary>
    /// Expects one call per frame: the current set becomes the previous one, then the new codes
    /// replace it. Two calls in one frame with the same keys leave both sets equal, so IsKeyPressed
    /// turns false.
    /// </summary>
    public static void SetPressedKeys(IEnumerable<int> keyCodes)
    {
        PreviousKeys.Clear();
        foreach (var key in PressedKeys) PreviousKeys.Add(key);
        PressedKeys.Clear();
        foreach (var key in keyCodes) PressedKeys.Add(key);
    }

    /// <summary>
    /// Mouse buttons get the same snapshot shift, while the position is simply overwritten.
    /// </summary>
    public static void SetMouseState(Vector2 position, IEnumerable<int> buttons)
    {
        MousePosition = position;
        PreviousMouseButtons.Clear();
        foreach (var button in PressedMouseButtons) PreviousMouseButtons.Add(button);
        PressedMouseButtons.Clear();
        foreach (var button in buttons) PressedMouseButtons.Add(button);
    }

    internal static void Reset() { PressedKeys.Clear(); PreviousKeys.Clear(); PressedMouseButtons.Clear(); PreviousMouseButtons.Clear(); MousePosition = Vector2.Zero; }
}

public sealed class Camera
{
    private Entity? _followTarget;
    private float _smooth = 1.0f;

    public static Camera Main { get; } = new();
    public Vector2 Position { get; set; } = Vector2.Zero;
    public Vector2 ViewportSize { get; set; } = new(1280, 720);
    public Vector2 DeadZone { get; set; } = Vector2.Zero;
    public float Zoom { get; set; } = 1.0f;
    public Bounds2D Bounds { get; private set; } = new(Vector2.Zero, Vector2.Zero);
    public bool HasBounds { get; private set; }

    public void Follow(Entity target, float smooth = 8)
    {
        _followTarget = target;
        // A negative smoothing value is raised to 0, which Update treats as snapping straight to
        // the target.
        _smooth = Math.Max(0, smooth);
    }

    internal void Update(float deltaTime)
    {
        if (_followTarget is null || _followTarget.IsDestroyed) return;
        var dt = Math.Clamp(deltaTime, 0.0f, 0.05f);
        // Zoom is floored at 0.01 to avoid dividing by zero. At zoom 2, a 1280x720 viewport
        // becomes a 640x360 visible area.
        var visibleSize = ViewportSize / Math.Max(0.01f, Zoom);
        var currentCameraCenter = Position + visibleSize * 0.5f;
        var desiredCenter = _followTarget.Transform.Position;
        var offset = desiredCenter - currentCameraCenter;
        var target = currentCameraCenter;
        var halfDeadX = Math.Max(0, DeadZone.X * 0.5f);
        var halfDeadY = Math.Max(0, DeadZone.Y * 0.5f);
        // Outside the dead zone, the center moves only far enough to put the target on the zone's
        // edge. With DeadZone.X 100, center X 500 and target X 580, the offset 80 exceeds 50, so
        // the new center X is 530.
        if (MathF.Abs(offset.X) > halfDeadX) target.X = desiredCenter.X - MathF.Sign(offset.X) * halfDeadX;
        if (MathF.Abs(offset.Y) > halfDeadY) target.Y = desiredCenter.Y - MathF.Sign(offset.Y) * halfDeadY;
        var desiredPosition = target - visibleSize * 0.5f;
        // Exponential easing keeps the catch-up rate steady across frame rates. With smooth 8 at
        // dt 0.016, t = 1 - e^-0.128, which is about 0.12 of the remaining distance.
        var t = _smooth <= 0 ? 1.0f : 1.0f - MathF.Exp(-_smooth * dt);
        Position = Vector2.Lerp(Position, desiredPosition, t);
        ClampToBounds();
    }

    public void SetBounds(float x, float y, float width, float height)
    {
        HasBounds = true;
        Bounds = new Bounds2D(new(x, y), new(x + width, y + height));
        ClampToBounds();
    }

    internal void Reset() { _followTarget = null; _smooth = 1.0f; Position = Vector2.Zero; ViewportSize = new(1280, 720); DeadZone = Vector2.Zero; Zoom = 1.0f; HasBounds = false; Bounds = new(Vector2.Zero, Vector2.Zero); }

    private void ClampToBounds()
    {
        if (!HasBounds) return;
        var visibleSize = ViewportSize / Math.Max(0.01f, Zoom);
        // If the visible area is wider than the bounds, maxX falls back to Min.X and the camera
        // pins to the left edge. Bounds 0..1000 with 1280 visible give max(0, -280) = 0.
        var maxX = Math.Max(Bounds.Min.X, Bounds.Max.X - visibleSize.X);
        var maxY = Math.Max(Bounds.Min.Y, Bounds.Max.Y - visibleSize.Y);
        Position = new Vector2(Math.Clamp(Position.X, Bounds.Min.X, maxX), Math.Clamp(Position.Y, Bounds.Min.Y, maxY));
    }
}

public static class DebugDraw
{
    public static bool Enabled { get; set; }
    internal static void Render()
    {
        if (!Enabled) return;
        foreach (var collider in Scene.GetComponents<BoxCollider2D>())
        {
            var bounds = collider.Bounds;
            var color = collider.IsTrigger ? Color.Blue : new Color(255, 220, 92);
            EngineRuntimeBridge.EmitDebugRect(bounds.Min.X, bounds.Min.Y, bounds.Width, bounds.Height, color);
        }
        // Draws a 16-unit cross at the center of the visible area.
        var center = Camera.Main.Position + Camera.Main.ViewportSize / Math.Max(0.01f, Camera.Main.Zoom) * 0.5f;
        EngineRuntimeBridge.EmitDebugRect(center.X - 8, center.Y - 1, 16, 2, Color.White);
        EngineRuntimeBridge.EmitDebugRect(center.X - 1, center.Y - 8, 2, 16, Color.White);
    }
}

public sealed class ParticleEmitter : Component
{
    private struct Particle { public bool Alive; public Vector2 Position; public Vector2 Velocity; public float Age; public float Lifetime; }
    private Particle[] _particles = new Particle[128];
    private float _emitAccumulator;
    private bool _playing;

    public float EmitRate { get; set; } = 20;
    public float Lifetime { get; set; } = 0.5f;
    public float Speed { get; set; } = 120;
    public float Size { get; set; } = 6;
    public Color Color { get; set; } = new(210, 220, 235);
    public bool Loop { get; set; } = true;

    /// <summary>
    /// Assigning allocates a new pool of 1 to 4096 slots, discarding every live particle.
    /// </summary>
    public int MaxParticles { get => _particles.Length; set => _particles = new Particle[Math.Clamp(value, 1, 4096)]; }
    public void Play() => _playing = true;
    public void Stop() => _playing = false;
    /// <summary>
    /// Works whether or not the emitter is playing. Once every slot is alive, extra spawns are
    /// dropped.
    /// </summary>
    public void Emit(int count) { for (var i = 0; i < count; i++) SpawnParticle(); }

    public override void Update(float deltaTime)
    {
        var dt = Math.Clamp(deltaTime, 0.0f, 0.05f);
        // Continuous emission needs both Play and Loop; otherwise particles come only from Emit.
        if (_playing && Loop && EmitRate > 0)
        {
            // Fractions carry over between frames. EmitRate 20 at dt 0.016 adds 0.32, so a
            // particle spawns on about every fourth frame.
            _emitAccumulator += EmitRate * dt;
            var whole = (int)_emitAccumulator;
            if (whole > 0) { Emit(whole); _emitAccumulator -= whole; }
        }
        for (var i = 0; i < _particles.Length; i++)
        {
            if (!_particles[i].Alive) continue;
            _particles[i].Age += dt;
            // An expired particle is freed before it moves, leaving its slot for the next spawn.
            if (_particles[i].Age >= _particles[i].Lifetime) { _particles[i].Alive = false; continue; }
            _particles[i].Position += _particles[i].Velocity * dt;
        }
    }

    internal int RenderParticles()
    {
        var rendered = 0;
        for (var i = 0; i < _particles.Length; i++)
        {
            if (!_particles[i].Alive) continue;
            EngineRuntimeBridge.EmitRectangle(_particles[i].Position.X, _particles[i].Position.Y, Size, Size, Color);
            rendered++;
        }
        return rendered;
    }

    private void SpawnParticle()
    {
        for (var i = 0; i < _particles.Length; i++)
        {
            if (_particles[i].Alive) continue;
            // The direction depends only on the slot index, so a slot fires the same way each
            // time; slot 0 goes along +X.
            var angle = (i * 2.39996323f) % (MathF.PI * 2);
            // Particles start at the emitter's current position and then move on their own,
            // without following it.
            _particles[i] = new Particle { Alive = true, Position = Transform.Position, Velocity = new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * Speed, Age = 0, Lifetime = Lifetime };
            return;
        }
    }
}
