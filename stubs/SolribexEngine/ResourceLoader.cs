// Stand-in for the SolribexEngine 3D engine (SolribexEngine.ResourceLoader): reads embedded
// resources of an assembly; models are glTF files of which only the node tree is read.
using System.Numerics;
using System.Reflection;
using System.Text.Json;
using SolribexEngine.Util;

namespace SolribexEngine;

public sealed record ImageData(byte[] Bytes);

public sealed record ModelNode(string Name, int[] Children, Transform Transform);

public sealed record ModelData(IReadOnlyList<ModelNode> Nodes, IReadOnlyList<int> Roots);

public static class ResourceLoader
{
    private static Assembly? assembly;

    public static void Init(Assembly resources) => assembly = resources;

    private static Stream Open(string path) =>
        assembly?.GetManifestResourceStream(path) ?? throw new FileNotFoundException($"No embedded resource {path}.", path);

    public static string LoadText(string path)
    {
        using var reader = new StreamReader(Open(path));
        return reader.ReadToEnd();
    }

    public static ImageData LoadImage(string path)
    {
        using var stream = Open(path);
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        return new ImageData(copy.ToArray());
    }

    /// <summary>Reads a glTF file's nodes (name, children, translation, rotation, scale) and its scene's roots; meshes are ignored.</summary>
    public static ModelData LoadModel(string path)
    {
        using var document = JsonDocument.Parse(Open(path));
        var root = document.RootElement;
        var nodes = root.GetProperty("nodes").EnumerateArray().Select(n => new ModelNode(
            n.TryGetProperty("name", out var name) ? name.GetString() ?? "" : "",
            n.TryGetProperty("children", out var children) ? children.EnumerateArray().Select(c => c.GetInt32()).ToArray() : [],
            new Transform
            {
                Position = Floats(n, "translation") is { } t ? new Vector3(t[0], t[1], t[2]) : Vector3.Zero,
                Rotation = Floats(n, "rotation") is { } r ? new Quaternion(r[0], r[1], r[2], r[3]) : Quaternion.Identity,
                Scale = Floats(n, "scale") is { } s ? new Vector3(s[0], s[1], s[2]) : Vector3.One,
            })).ToList();
        int scene = root.TryGetProperty("scene", out var s) ? s.GetInt32() : 0;
        var roots = root.GetProperty("scenes")[scene].GetProperty("nodes").EnumerateArray().Select(r => r.GetInt32()).ToList();
        return new ModelData(nodes, roots);
    }

    private static float[]? Floats(JsonElement node, string name) =>
        node.TryGetProperty(name, out var values) ? values.EnumerateArray().Select(v => v.GetSingle()).ToArray() : null;
}
