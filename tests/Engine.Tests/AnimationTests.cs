/*
 * Checks that an animated sprite loops its added frames at its frame rate, that a non-looping clip
 * holds its last frame, that an unknown clip name leaves the current clip playing, and that Stop
 * freezes the sprite.
 */
namespace Engine.Tests;

public class AnimationTests
{
    [Fact]
    public void AddedFramesLoopWhileNamedClipsHoldAndStopFreezes()
    {
        AnimatedSpriteRenderer added = new() { Fps = 8 }, named = new(), stopped = new() { Fps = 8 };
        var output = Host.Run(() =>
        {
            foreach (var frame in new[] { "a", "b", "c" }) added.AddFrame(frame);
            named.AddAnimation("Idle", ["idle"], 8, true);
            named.AddAnimation("Jump", ["up", "mid", "down"], 8, false);
            named.Play("Jump");
            named.Play("Fly");
            foreach (var frame in new[] { "x", "y", "z" }) stopped.AddFrame(frame);
            Host.Spawn(Vector2.Zero, added, named, stopped).OnUpdate = frame => { if (frame == 4) stopped.Stop(); };
        }, Host.Frames(8, "0.05"));
        // Each frame writes three SPRITE records in component order, and field 8 is the texture.
        // At 8 fps a texture lasts 0.125 s, so elapsed times of 0.05, 0.15, 0.30 and 0.40 s give
        // textures 0, 1, 2 and 3 mod 3.
        var textures = output.Where(record => record.StartsWith("SPRITE|")).Select(record => record.Split('|')[8]).Chunk(3).ToArray();
        Assert.Equal(["a up x", "b mid y", "c down y", "a down y"], new[] { 0, 2, 5, 7 }.Select(frame => string.Join(' ', textures[frame])));
    }
}
