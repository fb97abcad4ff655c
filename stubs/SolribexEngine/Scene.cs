// Stand-in for the SolribexEngine 3D engine (SolribexEngine root): scenes of entities built from
// models, parent/child links, visibility, and the behaviours scripts derive from.
using Arch.Core;
using Arch.Core.Extensions;
using Arch.Relationships;
using SolribexEngine.Components;
using SolribexEngine.Util;

namespace SolribexEngine;

public abstract class Behaviour
{
    protected Entity entity;

    public void SetEntity(Entity entity) => this.entity = entity;

    public virtual void OnCreate()
    {
    }

    public virtual void OnUpdate()
    {
    }

    protected ref T Get<T>() => ref entity.Get<T>();
}

public class Scene
{
    private readonly World world = new();
    private readonly List<Entity> entities = new();
    private readonly Dictionary<Entity, Entity> parents = new();
    private readonly HashSet<Entity> hidden = new();

    public static Scene? CurrentScene { get; private set; }

    public Entity MainCamera { get; set; }

    internal IReadOnlyList<Entity> Entities => entities;

    public void Bind() => CurrentScene = this;

    public Entity CreateEntity(string name)
    {
        var entity = world.Create();
        entity.Add(new TagComponent { Name = name });
        entity.Add(new TransformComponent { localTransform = new Transform(), worldTransform = new Transform() });
        entities.Add(entity);
        return entity;
    }

    /// <summary>Makes one entity per node of the model's first root, children linked by ParentOf; returns that root.</summary>
    public Entity Append(ModelData model) => Append(model, model.Roots[0]);

    private Entity Append(ModelData model, int index)
    {
        var node = model.Nodes[index];
        var entity = CreateEntity(node.Name);
        entity.Get<TransformComponent>().localTransform = node.Transform;
        foreach (var child in node.Children)
            MakeParent(Append(model, child), entity);
        return entity;
    }

    public void MakeParent(Entity child, Entity parent)
    {
        if (parents.TryGetValue(child, out var old)) old.RemoveRelationship<ParentOf>(child);
        parents[child] = parent;
        parent.AddRelationship(child, new ParentOf());
    }

    internal Entity? ParentOf(Entity entity) => parents.TryGetValue(entity, out var parent) ? parent : null;

    internal bool IsVisible(Entity entity) => !hidden.Contains(entity);

    /// <summary>Shows or hides the entity and everything under it.</summary>
    public void SetVisible(Entity entity, bool visible)
    {
        if (visible) hidden.Remove(entity);
        else hidden.Add(entity);
        foreach (var child in Children(entity)) SetVisible(child, visible);
    }

    public List<Entity> FindEntitiesStartsWith(Entity root, string prefix)
    {
        var found = new List<Entity>();
        if (root.Get<TagComponent>().Name?.StartsWith(prefix) == true) found.Add(root);
        foreach (var child in Children(root)) found.AddRange(FindEntitiesStartsWith(child, prefix));
        return found;
    }

    internal static IEnumerable<Entity> Children(Entity entity)
    {
        if (!entity.HasRelationship<ParentOf>()) return [];
        var children = new List<Entity>();
        var e = entity.GetRelationships<ParentOf>().GetEnumerator();
        while (e.MoveNext()) children.Add(e.Current.Key);
        return children;
    }
}

public static class ScreenMetrics
{
    /// <summary>Physical pixels per layout unit.</summary>
    public static float PixelDensity { get; internal set; } = 1f;
}
