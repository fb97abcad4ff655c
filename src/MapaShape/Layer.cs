using System.Numerics;
using Avalonia;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;

namespace Solribex.Presentation.View.Components.MapaShape;

public enum FormaLayer
{
    Ponto,
    Linha,
    Poligono,
}

/// <summary>
/// One layer of the map: its primitives in metres, each with its values, and the legend and
/// column that give each primitive its paint.
/// </summary>
public sealed class Layer(FormaLayer forma)
{
    private static readonly Paint SemLegenda = new(4, new Color(255, 255, 255, 255));
    private KdTree? tree;
    private double cellSize = 2000;

    public FormaLayer Forma { get; } = forma;
    public List<Vector2[]> Primitivas { get; } = new();
    public List<double[]> Valores { get; } = new();
    public List<Paint> Paints { get; } = new();
    public LegendWithPaint? Legenda { get; set; }
    public int Coluna { get; set; }
    public bool Visible { get; set; } = true;

    /// <summary>The sensor whose reading colours the primitives of a telemetry layer.</summary>
    public IdentidadeSensor? Sensor { get; set; }

    /// <summary>The widest a KD-tree cell may be, in metres; a change regroups the cells.</summary>
    public double CellSize { get => cellSize; set { cellSize = value; tree = null; } }

    public KdTree Tree => tree ??= new KdTree(Primitivas, cellSize);

    public void Add(Vector2[] primitiva, double[] valores)
    {
        Primitivas.Add(primitiva);
        Valores.Add(valores);
        Paints.Add(PaintOf(valores));
        tree = null;
    }

    public void Replace(int position, Vector2[] primitiva)
    {
        if (position < 0 || position >= Primitivas.Count) return;
        Primitivas[position] = primitiva;
        tree = null;
    }

    public void Clear()
    {
        Primitivas.Clear();
        Valores.Clear();
        Paints.Clear();
        tree = null;
    }

    public void Recolour()
    {
        for (int i = 0; i < Valores.Count; i++) Paints[i] = PaintOf(Valores[i]);
    }

    private Paint PaintOf(double[] valores) => Legenda?.GetPaint(Coluna < valores.Length ? valores[Coluna] : 0) ?? SemLegenda;
}

/// <summary>The layers drawn through a KD-tree, by kind.</summary>
public sealed class LayerPrimitiveKdTree
{
    public List<Layer> LayerPontos { get; } = new();
    public List<Layer> LayerPolyLine { get; } = new();
    public List<Layer> LayerPolygono { get; } = new();
    public List<Layer> LayerPontosArray { get; } = new();
    public List<Layer> LayerPolylineArray { get; } = new();
    public List<Layer> LayerPolygonResumido { get; } = new();

    public IEnumerable<List<Layer>> All =>
        [LayerPolygono, LayerPolygonResumido, LayerPolyLine, LayerPolylineArray, LayerPontos, LayerPontosArray];
}

/// <summary>
/// Groups a layer's primitives into cells no wider than the cell size (a single primitive may be
/// wider), splitting at the median along the wider axis, so drawing visits only cells in view.
/// </summary>
public sealed class KdTree
{
    private readonly IReadOnlyList<Vector2[]> primitivas;
    private readonly double cellSize;
    private readonly List<(Rect Bounds, int[] Primitivas)> cells = new();

    public KdTree(IReadOnlyList<Vector2[]> primitivas, double cellSize)
    {
        this.primitivas = primitivas;
        this.cellSize = cellSize;
        var all = Enumerable.Range(0, primitivas.Count).Where(i => primitivas[i].Length > 0).ToList();
        if (all.Count > 0) Split(all);
    }

    public IReadOnlyList<(Rect Bounds, int[] Primitivas)> Cells => cells;

    public IEnumerable<int> Query(Rect view) => cells.Where(c => Overlaps(c.Bounds, view)).SelectMany(c => c.Primitivas);

    public static Rect Bounds(IEnumerable<Vector2> points)
    {
        float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
        foreach (var p in points)
        {
            (minX, minY, maxX, maxY) = (Math.Min(minX, p.X), Math.Min(minY, p.Y), Math.Max(maxX, p.X), Math.Max(maxY, p.Y));
        }
        return minX > maxX ? default : new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    private static bool Overlaps(Rect a, Rect b) => a.X <= b.Right && b.X <= a.Right && a.Y <= b.Bottom && b.Y <= a.Bottom;

    private void Split(List<int> indexes)
    {
        var bounds = Bounds(indexes.SelectMany(i => primitivas[i]));
        if (indexes.Count == 1 || (bounds.Width <= cellSize && bounds.Height <= cellSize))
        {
            cells.Add((bounds, indexes.ToArray()));
            return;
        }

        bool alongX = bounds.Width >= bounds.Height;
        var sorted = indexes.OrderBy(i => Centre(i, alongX)).ToList();
        Split(sorted.GetRange(0, sorted.Count / 2));
        Split(sorted.GetRange(sorted.Count / 2, sorted.Count - sorted.Count / 2));
    }

    private double Centre(int index, bool alongX)
    {
        var b = Bounds(primitivas[index]);
        return alongX ? b.Center.X : b.Center.Y;
    }
}
