/*
 * Runs the engine as the host does: it feeds FRAME lines through a string reader and captures what
 * is written to the console as records. Console output is swapped process-wide and TestScene.Setup
 * is static, so parallel test runs are turned off for the assembly. Probe logs each hook it
 * receives, which lets tests assert lifecycle and collision order.
 */
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Engine.Tests;

/// <summary>
/// An entity that records each hook it gets; OnUpdate runs from its Update with the update's number.
/// </summary>
public class Probe : Entity
{
    /// <summary>
    /// Counted from 1, so OnUpdate sees 1 on the first Update.
    /// </summary>
    private int _updates;
    public List<string> Calls { get; } = [];
    public Action<int>? OnUpdate { get; set; }
    public override void Awake() => Calls.Add("Awake");
    public override void Start() => Calls.Add("Start");
    public override void Update(float deltaTime) { Calls.Add("Update"); OnUpdate?.Invoke(++_updates); }
    public override void FixedUpdate(float fixedDeltaTime) => Calls.Add("FixedUpdate");
    public override void LateUpdate(float deltaTime) => Calls.Add("LateUpdate");
    public override void OnDestroy() => Calls.Add("OnDestroy");
    public override void OnCollisionEnter(Entity other) => Calls.Add("CollisionEnter");
    public override void OnCollisionStay(Entity other) => Calls.Add("CollisionStay");
    public override void OnCollisionExit(Entity other) => Calls.Add("CollisionExit");
    public override void OnTriggerEnter(Entity other) => Calls.Add("TriggerEnter");
    public override void OnTriggerStay(Entity other) => Calls.Add("TriggerStay");
    public override void OnTriggerExit(Entity other) => Calls.Add("TriggerExit");
}

/// <summary>
/// The start scene of the tests that run through EngineRuntime.Run; its Awake runs Setup.
/// </summary>
public class TestScene : Entity
{
    public static Action? Setup { get; set; }
    public override void Awake() => Setup?.Invoke();
}

public static class Host
{
    /// <summary>
    /// The defaults give about 60 fps, no keys, the mouse at 0,0 and no buttons; for example,
    /// Frame("0.05") is "FRAME|0.05||0|0|".
    /// </summary>
    public static string Frame(string deltaTime = "0.0166667", string keys = "", string mouse = "0|0", string buttons = "") =>
        $"FRAME|{deltaTime}|{keys}|{mouse}|{buttons}";

    public static string[] Frames(int count, string deltaTime = "0.0166667") => [.. Enumerable.Repeat(Frame(deltaTime), count)];

    /// <summary>
    /// Runs TestScene with setup as the host does and returns the records written.
    /// </summary>
    public static string[] Run(Action setup, string[] frames, string rootPath = ".")
    {
        // Stored statically because EngineRuntime creates TestScene itself by reflection; the
        // value stays set after the run.
        TestScene.Setup = setup;
        return Run(typeof(TestScene).FullName!, frames, rootPath);
    }

    public static string[] Run(string startScene, string[] frames, string rootPath = ".")
    {
        var output = new StringWriter();
        var stdout = Console.Out;
        // Restored in finally, so a run that throws never leaves later tests writing into this
        // buffer.
        Console.SetOut(output);
        try { EngineRuntime.Run(rootPath, startScene, new StringReader(string.Join('\n', frames))); }
        finally { Console.SetOut(stdout); }
        // Expects each record to end with Environment.NewLine and drops empty lines.
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    public static Probe Spawn(Vector2 position, params Component[] components)
    {
        // Spawn runs Awake before the position and components are set here, so they are only in
        // place from Start onward.
        var probe = Scene.Spawn(new Probe());
        probe.Transform.Position = position;
        foreach (var component in components) probe.AddComponent(component);
        return probe;
    }
}
