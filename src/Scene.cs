/*
 * Owns the entity list and an Id lookup, assigns Ids on spawn, and drives each lifecycle phase
 * over live, active entities. Phase methods iterate a copy of the list, so callbacks that spawn or
 * destroy entities do not disturb the loop. Destroyed entities are skipped and later removed by
 * DestroyQueuedEntities. Reset clears the scene plus the shared camera, physics, input, debug and
 * profiler state.
 */
using System.Linq;

namespace Engine;

public static class Scene
{
    private static readonly List<Entity> Entities = new();
    private static readonly Dictionary<int, Entity> EntitiesById = new();
    private static int _nextId = 1;

    public static int EntityCount => Entities.Count(entity => !entity.IsDestroyed);

    /// <summary>
    /// Ids start at 1, so Id 0 marks an entity never spawned; spawning one twice throws.
    /// </summary>
    public static T Spawn<T>(T entity) where T : Entity
    {
        if (entity.Id != 0)
            throw new InvalidOperationException("Entity has already been spawned.");

        entity.Id = _nextId++;
        Entities.Add(entity);
        EntitiesById[entity.Id] = entity;
        entity.AwakeInternal();
        return entity;
    }

    public static void Destroy(Entity entity)
    {
        entity.Destroy();
    }

    internal static IReadOnlyList<Entity> AllEntities => Entities;

    /// <summary>
    /// Lazily yields enabled components of type T from active, not-destroyed entities, in list
    /// order.
    /// </summary>
    internal static IEnumerable<T> GetComponents<T>() where T : Component
    {
        foreach (var entity in Entities)
        {
            if (entity.IsDestroyed || !entity.Active) continue;
            foreach (var component in entity.Components.OfType<T>())
                if (component.Enabled) yield return component;
        }
    }

    internal static void Reset()
    {
        Entities.Clear();
        EntitiesById.Clear();
        _nextId = 1;
        Camera.Main.Reset();
        Physics2D.Reset();
        DebugDraw.Enabled = false;
        Input.Reset();
        Profiler.Reset();
    }

    internal static void StartPending()
    {
        foreach (var entity in Entities.ToArray())
            if (!entity.IsDestroyed && entity.Active)
                entity.StartInternal();
    }

    internal static void UpdateEntities(float deltaTime)
    {
        foreach (var entity in Entities.ToArray())
            if (!entity.IsDestroyed && entity.Active)
                entity.UpdateInternal(deltaTime);
    }

    internal static void FixedUpdateEntities(float fixedDeltaTime)
    {
        foreach (var entity in Entities.ToArray())
            if (!entity.IsDestroyed && entity.Active)
                entity.FixedUpdateInternal(fixedDeltaTime);
    }

    internal static void LateUpdateEntities(float deltaTime)
    {
        foreach (var entity in Entities.ToArray())
            if (!entity.IsDestroyed && entity.Active)
                entity.LateUpdateInternal(deltaTime);
    }

    internal static void RenderEntities()
    {
        // The camera is emitted first, then sprites, particles and colliders. The sprite count is
        // one per renderer plus whatever each emitter reports.
        EngineRuntimeBridge.EmitCamera(Camera.Main.Position.X, Camera.Main.Position.Y, Camera.Main.Zoom, Camera.Main.ViewportSize.X, Camera.Main.ViewportSize.Y);
        int sprites = 0;
        foreach (var renderer in GetComponents<SpriteRenderer>())
        {
            renderer.Render();
            sprites++;
        }
        foreach (var emitter in GetComponents<ParticleEmitter>())
            sprites += emitter.RenderParticles();
        foreach (var collider in GetComponents<BoxCollider2D>())
            collider.Emit();
        Profiler.Sprites = sprites;
        DebugDraw.Render();
    }

    internal static Entity? FindById(int id)
    {
        EntitiesById.TryGetValue(id, out var entity);
        return entity;
    }

    /// <summary>
    /// Walks backwards and swap-removes: the last entity, already checked, moves into slot i. List
    /// order is not kept, but each removal takes constant time.
    /// </summary>
    internal static void DestroyQueuedEntities()
    {
        for (int i = Entities.Count - 1; i >= 0; i--)
        {
            if (!Entities[i].IsDestroyed) continue;
            Entities[i].OnDestroyInternal();
            EntitiesById.Remove(Entities[i].Id);
            int last = Entities.Count - 1;
            Entities[i] = Entities[last];
            Entities.RemoveAt(last);
        }
    }
}
