/*
 * Drives Scene directly, without EngineRuntime, to check the hook order over two passes. It also
 * checks that an inactive entity gets only Awake, that a destroyed entity leaves the count at once
 * but is removed later with a single OnDestroy, and that a disabled component stops updating.
 */
namespace Engine.Tests;

public class SceneTests
{
    private sealed class Counter : Component
    {
        public int Updates { get; private set; }
        public override void Update(float deltaTime) => Updates++;
    }

    /// <summary>
    /// The Scene passes in the frame's order.
    /// </summary>
    private static void Pass()
    {
        Scene.StartPending();
        Scene.UpdateEntities(0.016f);
        Scene.FixedUpdateEntities(1f / 60f);
        Scene.LateUpdateEntities(0.016f);
        Scene.DestroyQueuedEntities();
    }

    [Fact]
    public void EntityLifecycle()
    {
        Scene.Reset();
        var probe = Scene.Spawn(new Probe());
        var inactive = Scene.Spawn(new Probe { Active = false });
        Scene.Spawn(new Tilemap());
        Assert.Equal(["Awake"], probe.Calls);
        // StartPending runs here and again inside each Pass, yet Start appears only once.
        Scene.StartPending();
        Pass();
        Pass();
        Assert.Equal(["Awake", "Start", "Update", "FixedUpdate", "LateUpdate", "Update", "FixedUpdate", "LateUpdate"], probe.Calls);
        Assert.Equal(["Awake"], inactive.Calls);

        Assert.Equal(3, Scene.EntityCount);
        probe.Destroy();
        // EntityCount drops as soon as Destroy marks the entity, before the queue is processed.
        Assert.Equal(2, Scene.EntityCount);
        Scene.DestroyQueuedEntities();
        // The second call must not run OnDestroy again.
        Scene.DestroyQueuedEntities();
        Assert.DoesNotContain(probe, Scene.AllEntities);
        Assert.Single(probe.Calls, "OnDestroy");
    }

    [Fact]
    public void ComponentsAttachAndUpdateWhileEnabled()
    {
        Scene.Reset();
        var entity = Scene.Spawn(new Entity());
        var counter = entity.AddComponent(new Counter());
        Assert.Same(entity, counter.Entity);
        Assert.Same(entity.Transform, counter.Transform);
        Assert.Same(counter, entity.GetComponent<Counter>());
        Pass();
        Pass();
        counter.Enabled = false;
        Pass();
        // Two of the three passes ran while the counter was enabled.
        Assert.Equal(2, counter.Updates);
    }
}
