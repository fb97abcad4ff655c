// Stand-in for Silk.NET.OpenGLES: the GL capability switches the 3D view uses. No GPU is driven;
// the switches are only recorded.
namespace Silk.NET.OpenGLES;

public enum EnableCap
{
    DepthTest = 0x0B71,
}

public class GL
{
    private readonly HashSet<EnableCap> enabled = new();

    public void Enable(EnableCap cap) => enabled.Add(cap);

    public void Disable(EnableCap cap) => enabled.Remove(cap);
}
