// Stand-in for the SolribexEngine systems (SolribexEngine.Systems): the script system advances
// the clock, runs the behaviours and computes world poses; the render system records what it
// would draw.
using System.Diagnostics;
using Arch.Core;
using Arch.Core.Extensions;
using SolribexEngine.Components;
using SolribexEngine.Util;

namespace SolribexEngine.Systems;

public static class ScriptSystem
{
    private static readonly Stopwatch clock = new();

    public static void Update()
    {
        Time.DeltaTime = clock.IsRunning ? (float)clock.Elapsed.TotalSeconds : 0f;
        clock.Restart();
        if (Scene.CurrentScene is not { } scene) return;

        foreach (var entity in scene.Entities.Where(e => e.Has<ScriptComponet>()).ToList())
            entity.Get<ScriptComponet>().behaviour?.OnUpdate();

        foreach (var entity in scene.Entities.Where(e => scene.ParentOf(e) is null))
            UpdateWorld(scene, entity, System.Numerics.Matrix4x4.Identity);
    }

    private static void UpdateWorld(Scene scene, Entity entity, System.Numerics.Matrix4x4 parent)
    {
        ref var transform = ref entity.Get<TransformComponent>();
        var world = transform.localTransform.Matrix * parent;
        transform.worldTransform = Transform.FromMatrix(world);
        foreach (var child in Scene.Children(entity))
            UpdateWorld(scene, child, world);
    }
}

public static class RenderSystem
{
    /// <summary>The visible entities of the current scene at the last update, in scene order.</summary>
    public static IReadOnlyList<Entity> Drawn { get; private set; } = [];

    public static void Update() =>
        Drawn = Scene.CurrentScene?.Entities.Where(Scene.CurrentScene.IsVisible).ToList() ?? [];
}
