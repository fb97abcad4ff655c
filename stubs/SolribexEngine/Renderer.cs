// Stand-in for the SolribexEngine renderer (SolribexEngine.Renderer). No GPU is driven: the
// control calls its hooks like the real one, the clear colour is painted, and the rest only
// records what it is given (the triangles of a frame are counted).
using System.Numerics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Transform = SolribexEngine.Util.Transform;

namespace SolribexEngine.Renderer;

/// <summary>An Avalonia control that calls OnInit once it has a size, OnResize when the size changes and OnRender every frame.</summary>
public abstract class GPUAcceleratedComponent : Control
{
    private bool initialized;
    private Size size;

    protected abstract void OnInit();
    protected abstract void OnRender();
    protected abstract void OnResize(float width, float height);

    public override void Render(DrawingContext context)
    {
        if (Bounds.Width <= 0 || Bounds.Height <= 0) return;
        ScreenMetrics.PixelDensity = (float)(TopLevel.GetTopLevel(this)?.RenderScaling ?? 1);
        if (!initialized)
        {
            initialized = true;
            size = Bounds.Size;
            OnInit();
        }
        else if (size != Bounds.Size)
        {
            size = Bounds.Size;
            OnResize((float)size.Width, (float)size.Height);
        }

        OnRender();
        var c = RendererCommand.ClearColor;
        context.FillRectangle(new ImmutableSolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B)), new Rect(Bounds.Size));
        TopLevel.GetTopLevel(this)?.RequestAnimationFrame(_ => InvalidateVisual());
    }
}

public static class RendererCommand
{
    internal static (byte R, byte G, byte B, byte A) ClearColor { get; private set; }

    public static void ClearBuffers(byte r, byte g, byte b, byte a) => ClearColor = (r, g, b, a);

    internal static int DispatchedTriangles { get; private set; }

    public static void DispatchTriangles(int count) => DispatchedTriangles += count;
}

public static class GPUContext
{
    public static Silk.NET.OpenGLES.GL GL { get; } = new();
}

public static class Renderer2D
{
    private static int frameTriangles;

    /// <summary>Triangles drawn between the last Begin and End.</summary>
    public static int TrianglesInLastFrame { get; private set; }

    public static void Begin(Camera camera, Transform cameraTransform) => frameTriangles = 0;

    /// <summary>Vertices are x, y, z, r, g, b, a: seven floats each, three per triangle.</summary>
    public static void DrawTriangles(float[]? vertices) => frameTriangles += (vertices?.Length ?? 0) / 21;

    public static void Draw()
    {
    }

    public static void End() => TrianglesInLastFrame = frameTriangles;
}

public class Shader
{
    private readonly Dictionary<string, object> uniforms = new();

    public Shader(string vertexSource, string fragmentSource, IEnumerable<string>? varyings = null)
    {
        Sources = (vertexSource, fragmentSource, varyings?.ToArray() ?? []);
    }

    internal (string Vertex, string Fragment, string[] Varyings) Sources { get; }

    public void Bind()
    {
    }

    public void Unbind()
    {
    }

    public void SetMatrix4f(string name, Matrix4x4 value) => uniforms[name] = value;

    public void SetVector4f(string name, Vector4 value) => uniforms[name] = value;
}

public sealed class TextureSampling
{
    public static TextureSampling Smooth() => new();
}

public class Texture(ImageData image, TextureSampling sampling)
{
    internal ImageData Image { get; } = image;
}

public class Emitter(int particleCount)
{
    internal int ParticleCount { get; } = particleCount;
}

public class Camera
{
    protected Matrix4x4 Projection { get; init; } = Matrix4x4.Identity;

    public Matrix4x4 GetProjectionViewMatrix(Transform transform)
    {
        Matrix4x4.Invert(transform.Matrix, out var view);
        return view * Projection;
    }

    public static float DegreesToRadians(float degrees) => degrees * MathF.PI / 180;
}

public class PerspectiveCamera : Camera
{
    public PerspectiveCamera(float fieldOfView, float aspect, float near, float far)
    {
        Projection = Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspect, near, far);
    }
}
