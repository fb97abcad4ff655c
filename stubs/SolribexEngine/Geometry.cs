// Stand-in for the SolribexEngine geometry (SolribexEngine.Geometry): lines and polygons on the
// ground plane turned into triangles. Vertices are x, y, z, r, g, b, a; points are (x, z).
using System.Numerics;

namespace SolribexEngine.Geometry;

internal static class VertexList
{
    public static void Add(List<float> to, Vector2 p, Vector4 c) => to.AddRange([p.X, 0, p.Y, c.X, c.Y, c.Z, c.W]);
}

public struct Polyline3D
{
    /// <summary>A strip of the given thickness along the points: two triangles per segment.</summary>
    public Polyline3D(Vector2[] points, Vector4 color, float thickness)
    {
        Color = color;
        Thickness = thickness;
        var v = new List<float>();
        for (int i = 0; i + 1 < points.Length; i++)
        {
            var d = points[i + 1] - points[i];
            if (d == Vector2.Zero) continue;
            var n = Vector2.Normalize(new Vector2(-d.Y, d.X)) * thickness / 2;
            Vector2 a = points[i] + n, b = points[i] - n, c = points[i + 1] + n, e = points[i + 1] - n;
            foreach (var p in new[] { a, b, c, c, b, e }) VertexList.Add(v, p, color);
        }
        this.Vertices = v.ToArray();
    }

    public float Thickness { get; }
    public Vector4 Color { get; }
    public float[] Vertices { get; }
}

public struct Polygon3D
{
    /// <summary>Triangulates the outline given as x0, y0, x1, y1, … by ear clipping.</summary>
    public Polygon3D(double[] xy, Vector4 color)
    {
        Color = color;
        var points = Enumerable.Range(0, xy.Length / 2).Select(i => new Vector2((float)xy[2 * i], (float)xy[2 * i + 1])).ToList();
        if (points.Count > 1 && points[0] == points[^1]) points.RemoveAt(points.Count - 1);
        float area = 0;
        for (int i = 0; i < points.Count; i++) area += Cross(points[i], points[(i + 1) % points.Count]);
        if (area < 0) points.Reverse();

        var v = new List<float>();
        while (points.Count >= 3)
        {
            int ear = Enumerable.Range(0, points.Count).FirstOrDefault(i => IsEar(points, i), -1);
            if (ear < 0) break;
            var (a, b, c) = (points[(ear + points.Count - 1) % points.Count], points[ear], points[(ear + 1) % points.Count]);
            foreach (var p in new[] { a, b, c }) VertexList.Add(v, p, color);
            points.RemoveAt(ear);
        }
        this.Vertices = v.ToArray();
    }

    public Vector4 Color { get; }
    public float[] Vertices { get; }

    private static float Cross(Vector2 a, Vector2 b) => a.X * b.Y - a.Y * b.X;

    private static bool IsEar(List<Vector2> p, int i)
    {
        var (a, b, c) = (p[(i + p.Count - 1) % p.Count], p[i], p[(i + 1) % p.Count]);
        if (Cross(b - a, c - b) <= 0) return false;
        return !p.Where(q => q != a && q != b && q != c).Any(q =>
            Cross(b - a, q - a) >= 0 && Cross(c - b, q - b) >= 0 && Cross(a - c, q - c) >= 0);
    }
}
