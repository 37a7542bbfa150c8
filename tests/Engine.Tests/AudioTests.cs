/*
 * Checks that an AudioSource starts and stops a WAV clip, and that a clip which cannot be played,
 * or cannot be found, only logs a warning.
 */
namespace Engine.Tests;

public class AudioTests
{
    [Fact]
    public void AudioSourcePlaysWaveClipsAndWarnsOfOthers()
    {
        // A fresh project root; Host.Run passes it on, so clip names resolve against it.
        var root = Directory.CreateTempSubdirectory().FullName;
        // A mono 8 kHz 8-bit PCM WAV file with no samples.
        File.WriteAllBytes(Path.Combine(root, "beep.wav"),
            [.. "RIFF"u8, 36, 0, 0, 0, .. "WAVEfmt "u8, 16, 0, 0, 0, 1, 0, 1, 0, 0x40, 0x1F, 0, 0, 0x40, 0x1F, 0, 0, 1, 0, 8, 0, .. "data"u8, 0, 0, 0, 0]);
        // The file exists but holds no audio, so it takes the could-not-be-played path.
        File.WriteAllText(Path.Combine(root, "notes.txt"), "not a sound");
        bool playedWave = false, stopped = false;
        var output = Host.Run(() =>
        {
            var probe = Host.Spawn(Vector2.Zero);
            var wave = probe.AddComponent(new AudioSource { Clip = "beep.wav", Loop = true });
            wave.Play();
            playedWave = wave.IsPlaying;
            wave.Stop();
            stopped = !wave.IsPlaying;
            probe.AddComponent(new AudioSource { Clip = "notes.txt" }).Play();
            var missing = probe.AddComponent(new AudioSource { Clip = "missing.wav" });
            missing.Play();
            missing.Play();
        }, Host.Frames(1), root);
        Assert.True(playedWave);
        Assert.True(stopped);
        // There are exactly these two warnings in this order, so the second Play of the missing
        // clip adds no further warning.
        Assert.Equal(["LOG|Warn|Audio clip could not be played: notes.txt", "LOG|Warn|Audio clip not found: missing.wav"], output.Where(record => record.StartsWith("LOG|")));
        Directory.Delete(root, true);
    }
}
