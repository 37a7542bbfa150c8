[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Engine.Tests;

/// <summary>
/// An entity that records each hook it gets.
/// </summary>
public class Probe : Entity
{
    public List<string> Calls { get; } = [];
    public override void Awake() => Calls.Add("Awake");
    public override void Start() => Calls.Add("Start");
    public override void Update(float deltaTime) => Calls.Add("Update");
    public override void FixedUpdate(float fixedDeltaTime) => Calls.Add("FixedUpdate");
    public override void LateUpdate(float deltaTime) => Calls.Add("LateUpdate");
    public override void OnDestroy() => Calls.Add("OnDestroy");
}
