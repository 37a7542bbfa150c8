/*
 * Plays an asset file through the Windows PlaySound API, asynchronously and optionally looping.
 * Play resolves the clip name to a path and checks the file once per path through a process-wide
 * cache. It remembers the resolved path, so Stop calls PlaySound only once something has been
 * resolved.
 */
using System.Runtime.InteropServices;

namespace Engine;

public sealed class AudioSource : Component
{
    private const int SndAsync = 0x0001;
    private const int SndFilename = 0x00020000;
    private const int SndLoop = 0x0008;
    /// <summary>
    /// Maps a resolved path to whether the file existed when first checked. A missing-file warning
    /// is therefore logged once per path, and a file added later stays treated as missing.
    /// </summary>
    private static readonly Dictionary<string, bool> ClipCache = [];
    [DllImport("winmm.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool PlaySound(string? pszSound, nint hmod, int fdwSound);
    private string _resolvedClip = "";

    public string Clip { get; set; } = "";
    public float Volume { get; set; } = 1.0f;
    public bool Loop { get; set; }
    public bool IsPlaying { get; private set; }

    public void Play()
    {
        if (!TryResolveClip(Clip, out var path)) return;
        _resolvedClip = path;
        var flags = SndAsync | SndFilename | (Loop ? SndLoop : 0);
        IsPlaying = PlaySound(path, nint.Zero, flags);
        if (!IsPlaying) Log.Warn("Audio clip could not be played: " + Clip);
    }
    public void Stop() { if (!string.IsNullOrEmpty(_resolvedClip)) PlaySound(null, nint.Zero, 0); IsPlaying = false; }
    public void Pause() => Stop();
    private static bool TryResolveClip(string clip, out string path)
    {
        path = "";
        if (string.IsNullOrWhiteSpace(clip)) return false;
        path = Project.ResolveAssetPath(clip);
        if (ClipCache.TryGetValue(path, out var cached)) return cached;
        cached = File.Exists(path);
        ClipCache[path] = cached;
        if (!cached) Log.Warn("Audio clip not found: " + clip);
        return cached;
    }
}
