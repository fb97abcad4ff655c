// Stand-in for the SolribexEngine 3D engine (SolribexEngine.Components): the components its
// entities carry.
using System.Numerics;
using SolribexEngine.Renderer;
using SolribexEngine.Util;

namespace SolribexEngine.Components;

public struct TransformComponent
{
    public Transform localTransform;
    public Transform worldTransform;
}

public struct TagComponent
{
    public string? Name;
}

/// <summary>Relationship from a parent entity to each of its children.</summary>
public struct ParentOf
{
}

public struct ScriptComponet
{
    public Behaviour behaviour;
}

public struct EmitterComponent
{
    public Emitter Emitter;
    public Texture Texture;
    public Vector4 Color;
    public Vector3 MinPosition;
    public Vector3 PositionRange;
    public Vector3 MinVelocity;
    public Vector3 VelocityRange;
    public float MinLife;
    public float LifeRange;
    public float MinSize;
    public float SizeRange;
    public bool Visible;
    public bool Running;
}
