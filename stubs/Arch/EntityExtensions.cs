// Stand-in for the Arch ECS library (Arch.Core.Extensions): component access on an entity.
namespace Arch.Core.Extensions;

/// <summary>
/// Component access goes to static per-type stores keyed only by entity id.
/// </summary>
public static class EntityExtensions
{
    public static ref T Get<T>(this Entity entity) => ref ComponentStore<T>.Get(entity.Id);

    public static bool Has<T>(this Entity entity) => ComponentStore<T>.Has(entity.Id);

    public static void Add<T>(this Entity entity, in T component)
    {
        if (ComponentStore<T>.Has(entity.Id)) throw new InvalidOperationException($"Entity {entity.Id} already has {typeof(T).Name}.");
        ComponentStore<T>.Set(entity.Id, component);
    }

    public static void Set<T>(this Entity entity, in T component) => ComponentStore<T>.Set(entity.Id, component);
}
