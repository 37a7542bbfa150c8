/*
 * Holds named frame sequences and steps the sprite's TexturePath through the active one over time.
 * AddAnimation registers a clip and starts it if nothing is current, and AddFrame grows the
 * "Default" clip one texture at a time. Play(name) switches clip and rewinds to frame 0, while
 * Update turns elapsed time into whole frame steps.
 */
namespace Engine;

public sealed class AnimatedSpriteRenderer : SpriteRenderer
{
    private readonly Dictionary<string, AnimationClip> _clips = [];
    private AnimationClip? _current;
    private float _time;
    private int _frameIndex;
    private bool _playing;

    public float Fps { get; set; } = 8;

    /// <summary>
    /// Appends to the Default clip; while it runs, the longer clip takes its place without a restart.
    /// </summary>
    public void AddFrame(string texturePath)
    {
        AddAnimation("Default", [.. _clips.GetValueOrDefault("Default")?.Frames ?? [], texturePath], Fps, true);
        // AddAnimation stored a new record, so the current reference is swapped to it. Without
        // this, playback would keep the shorter clip, because Play returns early for a clip that
        // is already running.
        if (_current?.Name == "Default") _current = _clips["Default"];
        Play("Default");
    }
    public void AddAnimation(string name, string[] frames, float fps, bool loop)
    {
        if (frames.Length == 0) throw new ArgumentException("Animation must have at least one frame.", nameof(frames));
        _clips[name] = new(name, frames, fps, loop);
        if (_current is null) Play(name);
    }
    public void Play() { if (_current is null && _clips.TryGetValue("Default", out var clip)) _current = clip; _playing = true; }
    public void Play(string name)
    {
        if (_current?.Name == name && _playing) return;
        if (!_clips.TryGetValue(name, out var clip)) return;
        _current = clip; _time = 0; _frameIndex = 0; TexturePath = clip.Frames[0]; _playing = true;
    }
    public void Stop() => _playing = false;

    public override void Update(float deltaTime)
    {
        if (!_playing || _current is null) return;
        // A clip rate of zero or less falls back to the renderer's Fps.
        var fps = _current.Fps > 0 ? _current.Fps : Fps;
        if (fps <= 0) return;
        // Each update counts at most 0.05 s. At 8 fps a frame lasts 0.125 s, so a stall advances
        // no more than one frame per update.
        _time += Math.Clamp(deltaTime, 0.0f, 0.05f);
        var frameTime = 1.0f / fps;
        while (_time >= frameTime)
        {
            _time -= frameTime;
            _frameIndex++;
            // Non-looping clips hold their last frame.
            if (_frameIndex >= _current.Frames.Length) _frameIndex = _current.Loop ? 0 : _current.Frames.Length - 1;
            TexturePath = _current.Frames[_frameIndex];
        }
    }
    private sealed record AnimationClip(string Name, string[] Frames, float Fps, bool Loop);
}
