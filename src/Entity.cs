/*
 * Holds an entity's transform, its components and its lifecycle hooks, which Scene reaches through
 * internal wrappers. UpdateInternal runs the entity's own Update first, then the Update of each
 * enabled component in the order the components were added. A flag keeps Start to one run per
 * entity, and Destroy only sets a flag.
 */
namespace Engine;

/// <summary>
/// Game code overrides the hooks; Scene calls them through the Internal entry points.
/// </summary>
public class Entity
{
    /// <summary>
    /// Set on the first StartInternal call, so that repeated calls from the scene never rerun
    /// Start.
    /// </summary>
    private bool _started;

    public int Id { get; internal set; }
    public Transform Transform { get; } = new();
    public bool Active { get; set; } = true;
    public bool IsDestroyed { get; private set; }
    internal List<Component> Components { get; } = [];

    /// <summary>
    /// Marks the entity; Scene.DestroyQueuedEntities removes it at the end of the frame.
    /// </summary>
    public void Destroy() => IsDestroyed = true;
    /// <summary>
    /// Returns the first component of type T or a subclass, in the order they were added, or null
    /// if there is none.
    /// </summary>
    public T? GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();
    /// <summary>
    /// Nothing stops the same component from being added twice. The method returns the instance it
    /// was given, so a caller can keep a typed reference, as Player does with its Rigidbody2D.
    /// </summary>
    public T AddComponent<T>(T component) where T : Component
    {
        component.Entity = this;
        Components.Add(component);
        return component;
    }

    internal void AwakeInternal() => Awake();
    internal void StartInternal() { if (_started) return; _started = true; Start(); }
    internal void UpdateInternal(float deltaTime)
    {
        Update(deltaTime);
        // Iterates the live list, so adding a component from inside a component's Update would
        // throw.
        foreach (var component in Components)
            if (component.Enabled) component.Update(deltaTime);
    }
    internal void FixedUpdateInternal(float fixedDeltaTime) => FixedUpdate(fixedDeltaTime);
    internal void LateUpdateInternal(float deltaTime) => LateUpdate(deltaTime);
    internal void OnDestroyInternal() => OnDestroy();

    public virtual void Awake() { }
    public virtual void Start() { }
    public virtual void Update(float deltaTime) { }
    public virtual void FixedUpdate(float fixedDeltaTime) { }
    public virtual void LateUpdate(float deltaTime) { }
    public virtual void OnDestroy() { }
    public virtual void OnCollisionEnter(Entity other) { }
    public virtual void OnCollisionStay(Entity other) { }
    public virtual void OnCollisionExit(Entity other) { }
    public virtual void OnTriggerEnter(Entity other) { }
    public virtual void OnTriggerStay(Entity other) { }
    public virtual void OnTriggerExit(Entity other) { }
}
