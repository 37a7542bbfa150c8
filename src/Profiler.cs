/*
 * Holds timings for the update, physics and render sections. When enabled, it logs an FPS line
 * with those timings and the scene counts about once per second of frame time.
 */
using System.Diagnostics;

namespace Engine;

public static class Profiler
{
    private static readonly Stopwatch Watch = new();
    private static double _reportTimer;
    private static int _frames;

    public static bool Enabled { get; set; }
    public static double UpdateMs { get; private set; }
    public static double PhysicsMs { get; private set; }
    public static double RenderMs { get; private set; }
    public static int Sprites { get; set; }

    public static void Reset()
    {
        Enabled = false;
        _reportTimer = 0;
        _frames = 0;
        UpdateMs = PhysicsMs = RenderMs = 0;
        Sprites = 0;
    }

    internal static long StartSection() => Stopwatch.GetTimestamp();

    /// <summary>
    /// Converts elapsed Stopwatch ticks to milliseconds using the timer's frequency.
    /// </summary>
    internal static double EndSectionMs(long start)
        => (Stopwatch.GetTimestamp() - start) * 1000.0 / Stopwatch.Frequency;

    internal static void SetUpdateMs(double value) => UpdateMs = value;
    internal static void SetPhysicsMs(double value) => PhysicsMs = value;
    internal static void SetRenderMs(double value) => RenderMs = value;

    /// <summary>
    /// FPS is frames divided by accumulated time, so 120 frames over 2.0 s logs 60 fps and a 16.67
    /// ms frame. The section timings are the last values set, not averages. Counters reset after
    /// each report.
    /// </summary>
    internal static void EndFrame(float deltaTime)
    {
        if (!Enabled) return;
        _frames++;
        _reportTimer += deltaTime;
        if (_reportTimer < 1.0) return;

        double fps = _frames / _reportTimer;
        Log.Info($"[Profiler] FPS: {fps:F0} | Frame: {1000.0 / Math.Max(1, fps):F2} ms | Update: {UpdateMs:F2} ms | Physics: {PhysicsMs:F2} ms | Render: {RenderMs:F2} ms | Entities: {Scene.EntityCount} | Sprites: {Sprites} | Colliders: {Physics2D.ColliderCount} | Collision Checks: {Physics2D.CollisionChecks}");
        _frames = 0;
        _reportTimer = 0;
    }
}
