// Stand-in for the Arch ECS library (Arch.Core): entities made by a world, with components stored
// per type and handed out by reference. Written from this project's callers only.
namespace Arch.Core;

public readonly record struct Entity(int Id) : IComparable<Entity>
{
    public int CompareTo(Entity other) => Id.CompareTo(other.Id);
}

/// <summary>Makes entities; ids are unique in the process, so component storage can be shared.</summary>
public sealed class World
{
    private static int nextId;

    public Entity Create() => new(Interlocked.Increment(ref nextId));
}

/// <summary>Components of one type, kept in fixed-size chunks so references stay valid while it grows.</summary>
internal static class ComponentStore<T>
{
    private const int ChunkSize = 256;
    private static readonly List<(T[] Items, bool[] Has)> chunks = new();

    public static bool Has(int id) => id / ChunkSize < chunks.Count && chunks[id / ChunkSize].Has[id % ChunkSize];

    public static ref T Get(int id)
    {
        if (!Has(id)) throw new InvalidOperationException($"Entity {id} has no {typeof(T).Name}.");
        return ref chunks[id / ChunkSize].Items[id % ChunkSize];
    }

    public static void Set(int id, in T component)
    {
        while (chunks.Count <= id / ChunkSize) chunks.Add((new T[ChunkSize], new bool[ChunkSize]));
        var chunk = chunks[id / ChunkSize];
        chunk.Items[id % ChunkSize] = component;
        chunk.Has[id % ChunkSize] = true;
    }
}
