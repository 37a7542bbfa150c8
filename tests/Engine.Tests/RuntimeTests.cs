/*
 * Runs whole frames through EngineRuntime by way of Host and checks the records written: start-up,
 * sprites and rectangles, particles, rigid bodies, collisions and triggers, camera following,
 * debug outlines, input edges, profiler reports and log output. Most assertions compare exact
 * record text, so field order and number formatting in the engine's output are fixed by these
 * tests.
 */
namespace Engine.Tests;

public class RuntimeTests
{
    private static float Field(string record, int index) => float.Parse(record.Split('|')[index], System.Globalization.CultureInfo.InvariantCulture);

    [Fact]
    public void StartSpawnsTheSceneAndRunsOneFramePerLine()
    {
        Probe? probe = null;
        var output = Host.Run(() => probe = Scene.Spawn(new Probe()), Host.Frames(3));
        Assert.Equal(".", Project.RootPath);
        Assert.Equal(typeof(TestScene).FullName, Project.StartScene);
        // The two entities are the TestScene itself and the probe spawned in its setup.
        Assert.Equal(2, Scene.EntityCount);
        Assert.Equal(3, output.Count(record => record.StartsWith("CAMERA|")));
        Assert.Equal(3, probe!.Calls.Count(call => call == "Update"));

        // An unknown scene yields only the error record, and none of the frame lines is read.
        Assert.Equal(["LOG|Error|Start scene not found: No.Such.Scene"], Host.Run("No.Such.Scene", Host.Frames(2)));
    }

    [Fact]
    public void SpritesAndRectanglesGiveTheirRecords()
    {
        var output = Host.Run(() =>
        {
            var probe = Host.Spawn(new(100, 50), new SpriteRenderer("hero.png") { Size = new(32, 16), FallbackColor = new(1, 2, 3), FlipX = true });
            probe.OnUpdate = _ => Render2D.DrawRectangle(1, 2, 3, 4, new(5, 6, 7));
        }, [Host.Frame()]);
        // The rectangle drawn in Update comes before the CAMERA record. The sprite's top-left is
        // its position minus half its size: 100 - 16 = 84 and 50 - 8 = 42.
        Assert.Equal(["RECT|1|2|3|4|5|6|7", "CAMERA|0|0|1|1280|720", "SPRITE|84|42|32|16|1|2|3|hero.png|True|False"], output);
    }

    [Fact]
    public void ParticlesMoveOutwardAndDieAfterLifetime()
    {
        var output = Host.Run(() =>
        {
            var emitter = new ParticleEmitter { EmitRate = 20, Lifetime = 0.12f, Speed = 100 };
            Host.Spawn(Vector2.Zero, emitter).OnUpdate = frame => { if (frame == 3) emitter.Stop(); };
            emitter.Play();
        }, Host.Frames(5, "0.05"));
        // Treats the text after each CAMERA record, up to the next one, as one frame, and keeps
        // that frame's RECT records.
        var frames = string.Join('\n', output).Split("CAMERA|")[1..].Select(frame => frame.Split('\n').Where(record => record.StartsWith("RECT|")).ToArray()).ToArray();
        // At 20 per second with 0.05 s frames, one particle is emitted per frame, and a 0.12 s
        // lifetime allows two at most. The emitter stops in update 3, so that frame adds none and
        // the rest die off.
        Assert.Equal([1, 2, 1, 0, 0], frames.Select(rects => rects.Length));
        // Field 1 grows by 100 × 0.05 = 5 per frame.
        Assert.Equal(5, Field(frames[0][0], 1), 3);
        Assert.Equal(10, Field(frames[1][0], 1), 3);
        Assert.Equal("6|6|210|220|235", frames[0][0].Split('|', 4)[3]);
    }

    [Fact]
    public void RigidBodiesFallAreForcedAndMovedOrStayPut()
    {
        Rigidbody2D falling = null!, forced = null!, moved = null!;
        Probe still = null!, kinematic = null!;
        Host.Run(() =>
        {
            Physics2D.SetGravity(new(0, 600));
            falling = Host.Spawn(Vector2.Zero, new Rigidbody2D { UseGravity = true }).GetComponent<Rigidbody2D>()!;
            still = Host.Spawn(Vector2.Zero, new Rigidbody2D { UseGravity = true, IsStatic = true });
            kinematic = Host.Spawn(Vector2.Zero, new Rigidbody2D { UseGravity = true, IsKinematic = true, Velocity = new(50, 50) });
            forced = Host.Spawn(Vector2.Zero, new Rigidbody2D()).GetComponent<Rigidbody2D>()!;
            forced.AddForce(new(6000, 0));
            moved = Host.Spawn(Vector2.Zero, new Rigidbody2D()).GetComponent<Rigidbody2D>()!;
            moved.MovePosition(new(50, 60));
        }, Host.Frames(10));
        Assert.True(falling.Transform.Position.Y > 1 && falling.Velocity.Y > 50);
        Assert.Equal(Vector2.Zero, still.Transform.Position);
        Assert.Equal(Vector2.Zero, kinematic.Transform.Position);
        Assert.True(forced.Transform.Position.X > 10);
        Assert.Equal(100, forced.Velocity.X, 3);
        Assert.Equal(new(50, 60), moved.Transform.Position);
        Assert.True(moved.IsSleeping);
    }

    [Fact]
    public void CollisionsSeparateAndTriggersOnlyReport()
    {
        Probe ball = null!, ground = null!;
        var output = Host.Run(() =>
        {
            Physics2D.SetGravity(new(0, 600));
            var body = new Rigidbody2D { UseGravity = true };
            // The ground's top is 100 - 10 = 90, so the resting 20-high ball has its centre at 80
            // and its top-left at -10,70.
            ball = Host.Spawn(new(0, 50), body, new BoxCollider2D { Size = new(20, 20) });
            // On update 40 the ball moves to y -100, clear of the ground and the trigger, so both
            // contacts end with an Exit.
            ball.OnUpdate = frame => { if (frame == 40) body.MovePosition(new(0, -100)); };
            ground = Host.Spawn(new(0, 100), new BoxCollider2D { Size = new(200, 20) });
            // The trigger band spans y 65 to 75, which overlaps the resting ball's box from 70 to
            // 90, so trigger Stay events continue while the ball rests.
            Host.Spawn(new(0, 70), new BoxCollider2D { Size = new(200, 10), IsTrigger = true });
        }, Host.Frames(44));
        Assert.Contains($"COLLIDER|{ground.Id}|-100|90|200|20", output);
        // Assumes four records per frame, so these are frame 39, before the ball is moved.
        var restingFrame = output.Take(39 * 4).TakeLast(4).ToArray();
        Assert.Equal(3, restingFrame.Count(record => record.StartsWith("COLLIDER|")));
        Assert.Contains($"COLLIDER|{ball.Id}|-10|70|20|20", restingFrame);
        foreach (var kind in new[] { "Collision", "Trigger" })
        {
            var events = ball.Calls.Where(call => call.StartsWith(kind)).ToArray();
            Assert.Equal([kind + "Enter", .. Enumerable.Repeat(kind + "Stay", events.Length - 2), kind + "Exit"], events);
        }
    }

    [Fact]
    public void CameraFollowsThroughItsDeadZoneWithinItsBounds()
    {
        var output = Host.Run(() =>
        {
            Camera.Main.ViewportSize = new(200, 100);
            Camera.Main.Zoom = 2;
            var target = Host.Spawn(new(1000, 500));
            Camera.Main.Follow(target, 0);
            target.OnUpdate = frame =>
            {
                if (frame == 2) { Camera.Main.DeadZone = new(100, 100); target.Transform.Position = new(1040, 500); }
                if (frame == 3) target.Transform.Position = new(1080, 500);
                if (frame == 4) Camera.Main.SetBounds(0, 0, 950, 1000);
            };
        }, Host.Frames(4));
        // A 200×100 viewport at zoom 2 shows 100×50 world units, and the record gives the view's
        // top-left: 1000 - 50 = 950 and 500 - 25 = 475. At 1040 the target is 40 from the centre,
        // inside the 100-wide dead zone, so the camera holds. At 1080 it is 30 past the zone's
        // edge, so the left moves to 980. The bounds then clamp the right edge to 950, which puts
        // the left at 850.
        Assert.Equal(["CAMERA|950|475|2|200|100", "CAMERA|950|475|2|200|100", "CAMERA|980|475|2|200|100", "CAMERA|850|475|2|200|100"], output.Where(record => record.StartsWith("CAMERA|")));
    }

    [Fact]
    public void DebugDrawOutlinesCollidersAndTheCentreWhileEnabled()
    {
        var output = Host.Run(() =>
        {
            DebugDraw.Enabled = true;
            Camera.Main.Zoom = 2;
            Host.Spawn(Vector2.Zero, new BoxCollider2D()).OnUpdate = frame => DebugDraw.Enabled = frame == 1;
            Host.Spawn(new(200, 0), new BoxCollider2D { IsTrigger = true });
        }, Host.Frames(2));
        // Only frame 1 draws, because frame 2's Update turns DebugDraw off before rendering. The
        // default box is 64×64 and centred on its entity, with a different colour for a trigger.
        // The cross marks the view centre: 1280×720 at zoom 2 covers 640×360 from 0,0, so the
        // centre is 320,180.
        Assert.Equal(["DEBUG_RECT|-32|-32|64|64|255|220|92", "DEBUG_RECT|168|-32|64|64|74|144|226", "DEBUG_RECT|312|179|16|2|255|255|255", "DEBUG_RECT|319|172|2|16|255|255|255"],
            output.Where(record => record.StartsWith("DEBUG_RECT|")));
    }

    [Fact]
    public void InputGivesDownPressedAndReleasedFromTheHostsFrames()
    {
        var seen = new List<string>();
        static string Edges(bool down, bool pressed, bool released) => (down ? "D" : "-") + (pressed ? "P" : "-") + (released ? "R" : "-");
        Host.Run(() => Host.Spawn(Vector2.Zero).OnUpdate = _ => seen.Add(
            Edges(Input.IsKeyDown(KeyCode.Space), Input.IsKeyPressed(KeyCode.Space), Input.IsKeyReleased(KeyCode.Space)) + " " +
            Edges(Input.IsMouseButtonDown(MouseButton.Right), Input.IsMouseButtonPressed(MouseButton.Right), Input.IsMouseButtonReleased(MouseButton.Right)) +
            FormattableString.Invariant($" {Input.MousePosition.X},{Input.MousePosition.Y}")),
            [Host.Frame(), Host.Frame(keys: "32", mouse: "10|20", buttons: "1"), Host.Frame(keys: "65,32", mouse: "10|20", buttons: "0,1"), Host.Frame(mouse: "30.5|40")]);
        // Space (32) and button 1 go down together, so they are also pressed. Next frame they stay
        // held while 65 and 0 are added, so they are only down. Then both are gone, so they are
        // released. The position 30.5,40 shows that fractional mouse values come through.
        Assert.Equal(["--- --- 0,0", "DP- DP- 10,20", "D-- D-- 10,20", "--R --R 30.5,40"], seen);
    }

    [Fact]
    public void ProfilerReportsEachSecondAndLogRecordsAreSanitized()
    {
        var output = Host.Run(() =>
        {
            Profiler.Enabled = true;
            Host.Spawn(Vector2.Zero).OnUpdate = frame =>
            {
                if (frame != 1) return;
                Log.Info("a|b\nc");
                Log.Warn("careful");
                Log.Error("broken");
            };
        }, Host.Frames(8, "0.25"));
        var logs = output.Where(record => record.StartsWith("LOG|")).ToArray();
        // The pipe becomes a slash and the newline a space, so each log stays one three-field
        // record.
        Assert.Equal(["LOG|Info|a/b c", "LOG|Warn|careful", "LOG|Error|broken"], logs[..3]);
        // Eight 0.25 s frames make two seconds, so there are two once-per-second reports of 4
        // frames per second.
        Assert.Equal(2, logs.Count(record => record.StartsWith("LOG|Info|[Profiler] FPS: 4 / ")));
        Assert.All(logs, record => Assert.Equal(3, record.Split('|').Length));
    }
}
