// Stand-in for the SolribexEngine 3D engine (SolribexEngine.Util): poses with real vector maths
// and the frame clock.
using System.Numerics;

namespace SolribexEngine.Util;

public struct Transform
{
    public Transform()
    {
    }

    public Vector3 Position { get; set; } = Vector3.Zero;
    public Quaternion Rotation { get; set; } = Quaternion.Identity;
    public Vector3 Scale { get; set; } = Vector3.One;

    public readonly Matrix4x4 Matrix =>
        Matrix4x4.CreateScale(Scale) * Matrix4x4.CreateFromQuaternion(Rotation) * Matrix4x4.CreateTranslation(Position);

    /// <summary>Turns the pose so that its forward axis (-Z) points at the target.</summary>
    public void LookAt(Vector3 target, Vector3 up)
    {
        Matrix4x4.Invert(Matrix4x4.CreateLookAt(Position, target, up), out var world);
        Rotation = Quaternion.Normalize(Quaternion.CreateFromRotationMatrix(world));
    }

    /// <summary>The pose a fraction t of the way to the other one: position and scale lerped, rotation slerped.</summary>
    public readonly Transform Blend(Transform other, float t) => new()
    {
        Position = Vector3.Lerp(Position, other.Position, t),
        Rotation = Quaternion.Slerp(Rotation, other.Rotation, t),
        Scale = Vector3.Lerp(Scale, other.Scale, t),
    };

    internal static Transform FromMatrix(Matrix4x4 matrix)
    {
        Matrix4x4.Decompose(matrix, out var scale, out var rotation, out var position);
        return new Transform { Position = position, Rotation = rotation, Scale = scale };
    }
}

public static class Time
{
    /// <summary>Seconds between the last two script updates.</summary>
    public static float DeltaTime { get; internal set; }
}
