/*
 * Runs a fixed-step 2D physics pass over the scene's rigidbodies and box colliders.
 * AccumulateAndStep turns variable frame time into whole fixed steps. Each step runs entity fixed
 * updates, then Step, which integrates bodies and then resolves collisions. Resolution rebuilds a
 * uniform spatial grid, tests each candidate pair once, separates solid overlaps and raises enter,
 * stay and exit callbacks. Active-pair sets persist between steps as packed 64-bit keys, so enter
 * can be told from stay.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine;

public static class Physics2D
{
    /// <summary>
    /// Pair keys that overlapped in the previous step; compared with this step's results to choose
    /// enter, stay or exit.
    /// </summary>
    private static readonly HashSet<long> ActiveCollisionPairs = new();
    private static readonly HashSet<long> ActiveTriggerPairs = new();
    /// <summary>
    /// Uniform grid of CellSize-square cells, mapping a cell coordinate to the colliders touching
    /// it; rebuilt from scratch each step.
    /// </summary>
    private static readonly Dictionary<(int X, int Y), List<BoxCollider2D>> Grid = new();
    /// <summary>
    /// Keys already tested this step, so a pair that shares several cells is checked only once.
    /// </summary>
    private static readonly HashSet<long> TestedPairs = new();
    private static Vector2 _gravity = Vector2.Zero;
    private static float _accumulator;
    private const float CellSize = 128f;

    public static float FixedDeltaTime { get; set; } = 1f / 60f;
    public static int CollisionChecks { get; private set; }
    public static int ColliderCount { get; private set; }

    public static void SetGravity(Vector2 gravity) => _gravity = gravity;

    /// <summary>
    /// Frame time is clamped to 0.05 s so a long stall cannot queue an unbounded number of steps.
    /// With FixedDeltaTime 1/60 and a 0.04 s frame, the loop runs twice and about 0.0067 s carries
    /// over. Returns the number of steps run.
    /// </summary>
    public static int AccumulateAndStep(float deltaTime)
    {
        _accumulator += Math.Clamp(deltaTime, 0f, 0.05f);
        int steps = 0;
        while (_accumulator >= FixedDeltaTime)
        {
            // Fixed updates run before integration, so forces and moves they queue apply in the
            // same step.
            Scene.FixedUpdateEntities(FixedDeltaTime);
            Step(FixedDeltaTime);
            _accumulator -= FixedDeltaTime;
            steps++;
        }
        return steps;
    }

    public static void Step(float fixedDeltaTime)
    {
        float dt = Math.Clamp(fixedDeltaTime, 0f, 0.05f);
        foreach (var body in Scene.GetComponents<Rigidbody2D>())
            body.Integrate(dt, _gravity);

        ResolveCollisions();
    }

    internal static void Reset()
    {
        ActiveCollisionPairs.Clear();
        ActiveTriggerPairs.Clear();
        Grid.Clear();
        TestedPairs.Clear();
        _accumulator = 0f;
        _gravity = Vector2.Zero;
        FixedDeltaTime = 1f / 60f;
        CollisionChecks = 0;
        ColliderCount = 0;
    }

    private static void ResolveCollisions()
    {
        var colliders = Scene.GetComponents<BoxCollider2D>().ToList();
        ColliderCount = colliders.Count;
        CollisionChecks = 0;
        Grid.Clear();
        TestedPairs.Clear();

        foreach (var collider in colliders)
            InsertCollider(collider);

        var currentCollisions = new HashSet<long>();
        var currentTriggers = new HashSet<long>();

        foreach (var a in colliders)
        {
            if (a.Entity == null) continue;
            foreach (var b in QueryNearby(a))
            {
                // The Id ordering skips self-pairs and handles each pair only from its lower-Id
                // side. CanCollide filters out inactive entities and pairs of static solids.
                if (b.Entity == null || a.Entity.Id >= b.Entity.Id || !CanCollide(a, b)) continue;
                long key = PairKey(a.Entity.Id, b.Entity.Id);
                if (!TestedPairs.Add(key)) continue;

                CollisionChecks++;
                if (!a.Bounds.Intersects(b.Bounds)) continue;

                // A pair counts as a trigger if either collider is flagged or on the Trigger
                // layer. Triggers get callbacks but are never pushed apart.
                bool trigger = a.IsTrigger || b.IsTrigger || a.Layer == CollisionLayer.Trigger || b.Layer == CollisionLayer.Trigger;
                if (trigger)
                {
                    currentTriggers.Add(key);
                    DispatchTrigger(a, b, ActiveTriggerPairs.Contains(key));
                }
                else
                {
                    currentCollisions.Add(key);
                    DispatchCollision(a, b, ActiveCollisionPairs.Contains(key));
                    // Separation runs after the callbacks, so handlers see positions from before
                    // the push.
                    ResolveSolid(a, b);
                }
            }
        }

        // Exits are raised only after all pairs are gathered, for keys that no cell produced this
        // step.
        DispatchExits(ActiveCollisionPairs, currentCollisions, false);
        DispatchExits(ActiveTriggerPairs, currentTriggers, true);

        ActiveCollisionPairs.Clear();
        foreach (long key in currentCollisions) ActiveCollisionPairs.Add(key);
        ActiveTriggerPairs.Clear();
        foreach (long key in currentTriggers) ActiveTriggerPairs.Add(key);
    }

    private static void InsertCollider(BoxCollider2D collider)
    {
        foreach (var cell in GetCells(collider.Bounds))
        {
            if (!Grid.TryGetValue(cell, out var bucket))
            {
                bucket = new List<BoxCollider2D>(8);
                Grid[cell] = bucket;
            }
            bucket.Add(collider);
        }
    }

    /// <summary>
    /// Yields colliders from every cell the given collider covers. Results are deduplicated by
    /// entity Id, so one spanning several cells is returned once; the collider itself is included
    /// and the caller skips it.
    /// </summary>
    private static IEnumerable<BoxCollider2D> QueryNearby(BoxCollider2D collider)
    {
        var yielded = new HashSet<int>();
        foreach (var cell in GetCells(collider.Bounds))
        {
            if (!Grid.TryGetValue(cell, out var bucket)) continue;
            foreach (var candidate in bucket)
            {
                if (candidate.Entity == null) continue;
                if (yielded.Add(candidate.Entity.Id)) yield return candidate;
            }
        }
    }

    /// <summary>
    /// Subtracting 0.001 from the max edge keeps a box that ends exactly on a cell boundary out of
    /// the next cell. Min.X 0 and Max.X 128 give columns 0 to floor(127.999 / 128) = 0, so one
    /// column.
    /// </summary>
    private static IEnumerable<(int X, int Y)> GetCells(Bounds2D bounds)
    {
        int minX = (int)MathF.Floor(bounds.Min.X / CellSize);
        int maxX = (int)MathF.Floor((bounds.Max.X - 0.001f) / CellSize);
        int minY = (int)MathF.Floor(bounds.Min.Y / CellSize);
        int maxY = (int)MathF.Floor((bounds.Max.Y - 0.001f) / CellSize);
        for (int y = minY; y <= maxY; y++)
            for (int x = minX; x <= maxX; x++)
                yield return (x, y);
    }

    private static void DispatchCollision(BoxCollider2D a, BoxCollider2D b, bool wasActive)
    {
        if (a.Entity == null || b.Entity == null) return;
        if (wasActive)
        {
            a.Entity.OnCollisionStay(b.Entity);
            b.Entity.OnCollisionStay(a.Entity);
        }
        else
        {
            a.Entity.OnCollisionEnter(b.Entity);
            b.Entity.OnCollisionEnter(a.Entity);
        }
    }

    private static void DispatchTrigger(BoxCollider2D a, BoxCollider2D b, bool wasActive)
    {
        if (a.Entity == null || b.Entity == null) return;
        if (wasActive)
        {
            a.Entity.OnTriggerStay(b.Entity);
            b.Entity.OnTriggerStay(a.Entity);
        }
        else
        {
            a.Entity.OnTriggerEnter(b.Entity);
            b.Entity.OnTriggerEnter(a.Entity);
        }
    }

    /// <summary>
    /// Looks up both entities by the Ids unpacked from each stale key. A pair where either entity
    /// is missing or destroyed gets no exit callback.
    /// </summary>
    private static void DispatchExits(HashSet<long> oldPairs, HashSet<long> currentPairs, bool trigger)
    {
        foreach (long key in oldPairs)
        {
            if (currentPairs.Contains(key)) continue;
            var (firstId, secondId) = ParsePair(key);
            var first = Scene.FindById(firstId);
            var second = Scene.FindById(secondId);
            if (first == null || second == null || first.IsDestroyed || second.IsDestroyed) continue;

            if (trigger)
            {
                first.OnTriggerExit(second);
                second.OnTriggerExit(first);
            }
            else
            {
                first.OnCollisionExit(second);
                second.OnCollisionExit(first);
            }
        }
    }

    /// <summary>
    /// Separates along the axis of smaller overlap. With overlap (4, 10) and a's center left of
    /// b's, a moves -4 on X and b moves +4. If both are dynamic, each moves half. A collider
    /// without a rigidbody counts as not dynamic.
    /// </summary>
    private static void ResolveSolid(BoxCollider2D a, BoxCollider2D b)
    {
        var bodyA = a.Entity?.GetComponent<Rigidbody2D>();
        var bodyB = b.Entity?.GetComponent<Rigidbody2D>();
        bool dynamicA = bodyA != null && !bodyA.IsStatic && !bodyA.IsKinematic;
        bool dynamicB = bodyB != null && !bodyB.IsStatic && !bodyB.IsKinematic;
        if (!dynamicA && !dynamicB) return;

        var boundsA = a.Bounds;
        var boundsB = b.Bounds;
        var overlap = new Vector2(
            MathF.Min(boundsA.Max.X, boundsB.Max.X) - MathF.Max(boundsA.Min.X, boundsB.Min.X),
            MathF.Min(boundsA.Max.Y, boundsB.Max.Y) - MathF.Max(boundsA.Min.Y, boundsB.Min.Y));
        if (overlap.X <= 0f || overlap.Y <= 0f) return;

        Vector2 aCenter = boundsA.Center;
        Vector2 bCenter = boundsB.Center;
        bool split = dynamicA && dynamicB;

        if (overlap.X < overlap.Y)
        {
            float push = aCenter.X < bCenter.X ? -overlap.X : overlap.X;
            ApplyPush(a, dynamicA, new Vector2(push, 0f), split);
            ApplyPush(b, dynamicB, new Vector2(-push, 0f), split);
            ZeroVelocityX(bodyA);
            ZeroVelocityX(bodyB);
        }
        else
        {
            float push = aCenter.Y < bCenter.Y ? -overlap.Y : overlap.Y;
            ApplyPush(a, dynamicA, new Vector2(0f, push), split);
            ApplyPush(b, dynamicB, new Vector2(0f, -push), split);
            ZeroVelocityY(bodyA);
            ZeroVelocityY(bodyB);
        }
    }

    /// <summary>
    /// Only dynamic entities move. Each takes half the push when both sides move, so the total
    /// separation still equals the overlap.
    /// </summary>
    private static void ApplyPush(BoxCollider2D collider, bool isDynamic, Vector2 push, bool split)
    {
        if (!isDynamic || collider.Entity == null) return;
        collider.Entity.Transform.Position += split ? push * 0.5f : push;
    }

    private static void ZeroVelocityX(Rigidbody2D? body)
    {
        if (body != null) body.Velocity = new Vector2(0f, body.Velocity.Y);
    }

    private static void ZeroVelocityY(Rigidbody2D? body)
    {
        if (body != null) body.Velocity = new Vector2(body.Velocity.X, 0f);
    }

    private static bool CanCollide(BoxCollider2D a, BoxCollider2D b)
    {
        if (a.Entity?.Active == false || b.Entity?.Active == false) return false;
        if (a.IsStatic && b.IsStatic && !a.IsTrigger && !b.IsTrigger) return false;

        if (a.Layer == CollisionLayer.Trigger || b.Layer == CollisionLayer.Trigger)
            return true;

        return (a.Layer, b.Layer) switch
        {
            (CollisionLayer.Player, CollisionLayer.Wall) => true,
            (CollisionLayer.Wall, CollisionLayer.Player) => true,
            (CollisionLayer.Enemy, CollisionLayer.Wall) => true,
            (CollisionLayer.Wall, CollisionLayer.Enemy) => true,
            _ => true
        };
    }

    /// <summary>
    /// Puts the smaller Id in the high 32 bits and the larger in the low 32 bits, so (7, 3) and (3,
    /// 7) give the same key. The uint cast stops the low half from sign-extending over the high
    /// half.
    /// </summary>
    private static long PairKey(int a, int b)
    {
        int low = Math.Min(a, b);
        int high = Math.Max(a, b);
        return ((long)low << 32) | (uint)high;
    }

    private static (int A, int B) ParsePair(long key) => ((int)(key >> 32), (int)(key & uint.MaxValue));
}
