// Stand-in for the Arch.Relationships extension of the Arch ECS library: relationships from one
// entity to others, kept sorted by target entity and stored as a component of the source.
using Arch.Core;
using Arch.Core.Extensions;

namespace Arch.Relationships;

/// <summary>
/// Relationships of type T are a Relationship&lt;T&gt; component on the source, holding targets
/// sorted by entity; the first add creates the component.
/// </summary>
public struct Relationship<T>
{
    internal SortedList<Entity, T> Targets;

    public SortedListEnumerator<T> GetEnumerator() => new(Targets);
}

public struct SortedListEnumerator<T>
{
    private readonly IList<Entity> keys;
    private readonly IList<T> values;
    private int index;

    internal SortedListEnumerator(SortedList<Entity, T> list)
    {
        keys = list.Keys;
        values = list.Values;
        index = -1;
    }

    public bool MoveNext() => ++index < keys.Count;

    public KeyValuePair<Entity, T> Current => new(keys[index], values[index]);
}

public static class RelationshipExtensions
{
    public static bool HasRelationship<T>(this Entity source) =>
        source.Has<Relationship<T>>() && source.Get<Relationship<T>>().Targets.Count > 0;

    public static ref Relationship<T> GetRelationships<T>(this Entity source) => ref source.Get<Relationship<T>>();

    public static void AddRelationship<T>(this Entity source, Entity target, T relationship = default!)
    {
        if (!source.Has<Relationship<T>>()) source.Add(new Relationship<T> { Targets = new() });
        source.Get<Relationship<T>>().Targets[target] = relationship;
    }

    public static void RemoveRelationship<T>(this Entity source, Entity target)
    {
        if (source.Has<Relationship<T>>()) source.Get<Relationship<T>>().Targets.Remove(target);
    }
}
