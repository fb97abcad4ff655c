/*
 * Holds everything the 2D map draws and turns geographic input into flat metre coordinates with
 * one shared UtmZoneRelative. That reference is fixed by the first position any method converts.
 * Layers sit in two groups: six lists inside LayerPrimitiveKdTree, whose layers are queried
 * through their trees, and three mutable lists drawn index by index. The public methods add,
 * replace, recolour, hide or clear layers, images, vehicles, implements and the manoeuvre, and
 * nearly all end by raising RedrawRequested. Draw then computes one square world rectangle
 * covering every visible item. It paints polygons, lines and points, then the track, implement
 * sections, manoeuvre arrow, images and vehicles, so later items cover earlier ones.
 */
using System.Collections.ObjectModel;
using System.Numerics;
using Avalonia;
using Avalonia.Media;
using Solribex.Drawing.Application;
using Solribex.Drawing.Application.Screens.SinglePrecision;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View.Components.Relatorio;
using Color = Solribex.Mathematics.Model.Drawing.Color;

namespace Solribex.Presentation.View.Components.MapaShape;

/// <summary>
/// A vehicle's marker in the metre coordinates that ToMetres produces.
/// </summary>
public sealed class VehicleMarker
{
    public Vector2 Position { get; set; }

    /// <summary>Radians clockwise from north.</summary>
    public float Heading { get; set; }
}

/// <summary>
/// A bar of equal sections, drawn behind the selected vehicle; each entry of Secoes gives one
/// section's on/off colour.
/// </summary>
public sealed class Implement(float larguraSecao, bool[] secoes)
{
    public float LarguraSecao { get; } = larguraSecao;
    public bool[] Secoes { get; } = secoes;
}

/// <summary>
/// Image is created from Name on first draw and then reused; Posicoes are in metres.
/// </summary>
public sealed class ImageKind(string name)
{
    public string Name { get; } = name;
    public IImage? Image { get; set; }
    public List<Vector2> Posicoes { get; } = new();
    public bool Visible { get; set; } = true;
}

/// <summary>
/// The 2D map: layers of points, lines and polygons by kind, images, vehicle markers with the
/// selected one's track and implement, and a manoeuvre arrow. Positions are kept in metres from
/// the first position converted; the map is drawn fitted to its bounds, north up.
/// </summary>
public class MapaComponent
{
    /// <summary>
    /// Translucent white, 2 wide, for the selected vehicle's track.
    /// </summary>
    private static readonly Paint TrackPaint = new(2, new Color(255, 255, 255, 160));
    private static readonly Paint SecaoLigada = new(0, new Color(0, 200, 0, 255));
    private static readonly Paint SecaoDesligada = new(0, new Color(120, 120, 120, 255));

    private readonly ISinglePrecisionScreenFactory screenFactory;
    private readonly IImageFactory imageFactory;
    /// <summary>
    /// Null until the first ToMetres call. Nothing in this class resets it, so clearing vehicles or
    /// layers keeps the same origin.
    /// </summary>
    private UtmZoneRelative? reference;
    /// <summary>
    /// Copied into every new layer by NovaLayer and pushed to all kd-tree layers by
    /// DistanciaMinimaKdTree.
    /// </summary>
    private double distanciaMinimaKdTree = 2000;
    /// <summary>
    /// Null until SetManobra; the angle is kept in radians.
    /// </summary>
    private (Vector2 Position, float Size, Paint Paint, float Angle, bool Direita)? manobra;
    /// <summary>
    /// Checked by SetSelectedVehiclePosition; set through the subclass.
    /// </summary>
    protected bool updateFloorLines;

    public MapaComponent(ISinglePrecisionScreenFactory screenFactory, IImageFactory imageFactory)
    {
        this.screenFactory = screenFactory;
        this.imageFactory = imageFactory;
        // AddBandeira looks up this key, so the flag kind must be registered before any flag is
        // added; it takes index 0 of Images.
        ImageIndexDictionary.Add("Bandeira", Images.Count);
        Images.Add(new ImageKind("Bandeira"));
    }

    /// <summary>Raised on every change; true asks for a redraw now, false for one once pending work is done.</summary>
    public event Action<bool>? RedrawRequested;

    /// <summary>
    /// These layers are drawn by querying each layer's tree with the world rectangle. The three
    /// mutable lists below draw every primitive by index.
    /// </summary>
    public LayerPrimitiveKdTree LayerPrimitiveKdTree { get; } = new();
    public List<Layer> LayerPontosMutable { get; } = new();
    public List<Layer> LayerPolylineMutable { get; } = new();
    public List<Layer> LayerPolygonMutable { get; } = new();

    /// <summary>
    /// -1 means no current layer; the subclass places and appends through these indexes.
    /// </summary>
    public int CurrentLayerPontosIndex { get; set; } = -1;
    public int CurrentLayerPolylineIndex { get; set; } = -1;
    public int CurrentLayerPolygonIndex { get; set; } = -1;
    public int CurrentLayerPontosArrayIndex { get; set; } = -1;
    public int CurrentLayerPolylineArrayIndex { get; set; } = -1;
    public int CurrentLayerPolygonResumidoIndex { get; set; } = -1;

    public Dictionary<string, int> ImageIndexDictionary { get; } = new();
    public List<ImageKind> Images { get; } = new();
    public List<VehicleMarker> Vehicles { get; } = new();
    /// <summary>
    /// -1 means none. Track, implement sections and heading updates all depend on a selection.
    /// </summary>
    public int SelectedVehicle { get; protected set; } = -1;
    public List<Vector2> Track { get; } = new();
    public List<Implement> Implements { get; } = new();

    /// <summary>The widest a KD-tree cell may be, in metres.</summary>
    public double DistanciaMinimaKdTree
    {
        get => distanciaMinimaKdTree;
        set
        {
            distanciaMinimaKdTree = value;
            // The CellSize setter drops each layer's tree, so the trees are rebuilt with the new
            // width on the next Draw. Mutable layers keep their old cell size.
            foreach (var layer in LayerPrimitiveKdTree.All.SelectMany(k => k)) layer.CellSize = value;
            Changed(true);
        }
    }

    protected void Changed(bool invalidateDraw) => RedrawRequested?.Invoke(invalidateDraw);

    #region Geometry

    protected Vector2 ToMetres(Position2D position)
    {
        // The first position converted by any method (a layer, flag, vehicle or manoeuvre) fixes
        // the reference; every later conversion uses it.
        reference ??= new UtmZoneRelative(position);
        var point = reference.ConvertGeoToUtm(position).ToMetrePoint().ToSinglePrecision();
        return new Vector2(point.X, point.Y);
    }

    protected Vector2[] Ponto(Position2D position) => [ToMetres(position)];

    /// <summary>
    /// Converts each vertex through the indexer, keeping the polyline's order.
    /// </summary>
    protected Vector2[] Linha(GeoPolyLine2D linha) => Enumerable.Range(0, linha.Length).Select(i => ToMetres(linha[i])).ToArray();

    /// <summary>
    /// A polygon is drawn from the vertices of its outline polyline.
    /// </summary>
    protected Vector2[] Poligono(GeoPolygon2D poligono) => Linha(poligono.GeoPolyLine2D);

    #endregion

    #region Layers

    /// <summary>
    /// Every new layer starts with the current KD-tree cell width.
    /// </summary>
    protected Layer NovaLayer(FormaLayer forma, LegendWithPaint? legenda, int coluna, bool visivel) =>
        new(forma) { Legenda = legenda, Coluna = coluna, Visible = visivel, CellSize = distanciaMinimaKdTree };

    /// <summary>
    /// Returns null for a negative or too-large index. Callers use that to ignore unknown layers
    /// instead of throwing.
    /// </summary>
    protected static Layer? At(List<Layer> kind, int index) => index >= 0 && index < kind.Count ? kind[index] : null;

    /// <summary>Puts the layer at the index, filling any gap before it with empty layers.</summary>
    protected void Place(List<Layer> kind, int index, Layer layer)
    {
        while (kind.Count <= index) kind.Add(NovaLayer(layer.Forma, null, 0, true));
        // For example, with one layer and index 3, empty layers are added at 1, 2 and 3, and then
        // slot 3 is overwritten.
        kind[index] = layer;
    }

    /// <summary>
    /// Builds a whole new layer and either appends it or swaps it into existingIndex, so any
    /// earlier contents of that slot are dropped.
    /// </summary>
    private void Criar(List<Layer> kind, FormaLayer forma, IEnumerable<Vector2[]> geometrias, Sensors[] colunas, LegendWithPaint legenda, int coluna, bool invalidateDraw, int existingIndex, bool visivel)
    {
        var layer = NovaLayer(forma, legenda, coluna, visivel);
        // Zip pairs geometries with value rows and stops at the shorter sequence, so extra
        // geometries or rows are ignored.
        foreach (var (geometria, sensors) in geometrias.Zip(colunas)) layer.Add(geometria, sensors.SensorsValue);
        if (existingIndex < 0) kind.Add(layer);
        else Place(kind, existingIndex, layer);
        Changed(invalidateDraw);
    }

    public void CriarLayerShapePontosKdTree(Position2D[] pontos, Sensors[] colunas, LegendWithPaint legenda, int coluna, bool invalidateDraw, int existingIndex, bool visivel) =>
        Criar(LayerPrimitiveKdTree.LayerPontos, FormaLayer.Ponto, pontos.Select(Ponto), colunas, legenda, coluna, invalidateDraw, existingIndex, visivel);

    public void CriarLayerShapePolyLineKdTree(GeoPolyLine2D[] linhas, Sensors[] colunas, LegendWithPaint legenda, int coluna, bool invalidateDraw, int existingIndex, bool visivel) =>
        Criar(LayerPrimitiveKdTree.LayerPolyLine, FormaLayer.Linha, linhas.Select(Linha), colunas, legenda, coluna, invalidateDraw, existingIndex, visivel);

    public void CriarLayerShapePolygonosKdTree(GeoPolygon2D[] poligonos, Sensors[] colunas, LegendWithPaint legenda, int coluna, bool invalidateDraw, int existingIndex, bool visivel) =>
        Criar(LayerPrimitiveKdTree.LayerPolygono, FormaLayer.Poligono, poligonos.Select(Poligono), colunas, legenda, coluna, invalidateDraw, existingIndex, visivel);

    public void CriarLayerPontosMutable(Position2D[] pontos, Sensors[] colunas, LegendWithPaint legenda, int coluna, bool invalidateDraw, int existingIndex, bool visivel) =>
        Criar(LayerPontosMutable, FormaLayer.Ponto, pontos.Select(Ponto), colunas, legenda, coluna, invalidateDraw, existingIndex, visivel);

    public void CriarLayerPolyLineMutable(GeoPolyLine2D[] linhas, Sensors[] colunas, LegendWithPaint legenda, int coluna, bool invalidateDraw, int existingIndex, bool visivel) =>
        Criar(LayerPolylineMutable, FormaLayer.Linha, linhas.Select(Linha), colunas, legenda, coluna, invalidateDraw, existingIndex, visivel);

    public void CriarLayerPolygonosMutable(GeoPolygon2D[] poligonos, Sensors[] colunas, LegendWithPaint legenda, int coluna, bool invalidateDraw, int existingIndex, bool visivel) =>
        Criar(LayerPolygonMutable, FormaLayer.Poligono, poligonos.Select(Poligono), colunas, legenda, coluna, invalidateDraw, existingIndex, visivel);

    /// <summary>Shapes added without values take the legend's paint for 0.</summary>
    private void AddTo(List<Layer> kind, int index, IEnumerable<Vector2[]> geometrias)
    {
        // An unknown index returns before Changed, so no redraw is asked for.
        if (At(kind, index) is not { } layer) return;
        foreach (var geometria in geometrias) layer.Add(geometria, []);
        Changed(true);
    }

    public void AddToLayerKdTreePontos(int index, Collection<Position2D> pontos) => AddTo(LayerPrimitiveKdTree.LayerPontos, index, pontos.Select(Ponto));
    public void AddToLayerKdTreePolyline(int index, Collection<GeoPolyLine2D> linhas) => AddTo(LayerPrimitiveKdTree.LayerPolyLine, index, linhas.Select(Linha));
    public void AddToLayerKdTreePolygonos(int index, Collection<GeoPolygon2D> poligonos) => AddTo(LayerPrimitiveKdTree.LayerPolygono, index, poligonos.Select(Poligono));
    public void AddToLayerPontosMutable(int index, Collection<Position2D> pontos) => AddTo(LayerPontosMutable, index, pontos.Select(Ponto));
    public void AddToLayerPolylineMutable(int index, Collection<GeoPolyLine2D> linhas) => AddTo(LayerPolylineMutable, index, linhas.Select(Linha));
    public void AddToLayerPolygonosMutable(int index, Collection<GeoPolygon2D> poligonos) => AddTo(LayerPolygonMutable, index, poligonos.Select(Poligono));

    /// <summary>
    /// Only the geometry is swapped; the primitive's values and paint stay as they were. Changed is
    /// raised even when the layer or position is out of range.
    /// </summary>
    private void Replace(List<Layer> kind, int layer, int position, Vector2[] geometria)
    {
        At(kind, layer)?.Replace(position, geometria);
        Changed(true);
    }

    public void ReplaceToLayerPontosMutable(int layer, int position, Position2D ponto) => Replace(LayerPontosMutable, layer, position, Ponto(ponto));
    public void ReplaceToLayerPolylineMutable(int layer, int position, GeoPolyLine2D linha) => Replace(LayerPolylineMutable, layer, position, Linha(linha));
    public void ReplaceToLayerPolygonMutable(int layer, int position, GeoPolygon2D poligono) => Replace(LayerPolygonMutable, layer, position, Poligono(poligono));

    /// <summary>
    /// Recolour recomputes every paint from the stored values, so the new legend applies to old and
    /// new primitives alike.
    /// </summary>
    protected void SetLegenda(List<Layer> kind, int index, LegendWithPaint legenda)
    {
        if (At(kind, index) is not { } layer) return;
        layer.Legenda = legenda;
        layer.Recolour();
        Changed(true);
    }

    /// <summary>
    /// The column picks which entry of each primitive's values array is coloured. Primitives with
    /// fewer values are coloured as 0.
    /// </summary>
    private void SetColuna(List<Layer> kind, int index, int coluna)
    {
        if (At(kind, index) is not { } layer) return;
        layer.Coluna = coluna;
        layer.Recolour();
        Changed(true);
    }

    public void SetNewLegendaInformacaoShapePonto(int index, LegendWithPaint legenda) => SetLegenda(LayerPrimitiveKdTree.LayerPontos, index, legenda);
    public void SetNewLegendaInformacaoShapeLinha(int index, LegendWithPaint legenda) => SetLegenda(LayerPrimitiveKdTree.LayerPolyLine, index, legenda);
    public void SetNewLegendaInformacaoShapePolygono(int index, LegendWithPaint legenda) => SetLegenda(LayerPrimitiveKdTree.LayerPolygono, index, legenda);
    public void SetNewLegendaInformacaoShapePontoMutable(int index, LegendWithPaint legenda) => SetLegenda(LayerPontosMutable, index, legenda);
    public void SetNewLegendaInformacaoShapeLinhaMutable(int index, LegendWithPaint legenda) => SetLegenda(LayerPolylineMutable, index, legenda);
    public void SetNewLegendaInformacaoShapePolygonoMutable(int index, LegendWithPaint legenda) => SetLegenda(LayerPolygonMutable, index, legenda);
    public void SetNewColunaInformacaoShapePonto(int index, int coluna) => SetColuna(LayerPrimitiveKdTree.LayerPontos, index, coluna);
    public void SetColunaInformacaoShapeLinha(int index, int coluna) => SetColuna(LayerPrimitiveKdTree.LayerPolyLine, index, coluna);
    public void SetColunaInformacaoShapePolygono(int index, int coluna) => SetColuna(LayerPrimitiveKdTree.LayerPolygono, index, coluna);
    public void SetColunaInformacaoShapePontoMutable(int index, int coluna) => SetColuna(LayerPontosMutable, index, coluna);
    public void SetColunaInformacaoShapeLinhaMutable(int index, int coluna) => SetColuna(LayerPolylineMutable, index, coluna);
    public void SetColunaInformacaoShapePolygonoMutable(int index, int coluna) => SetColuna(LayerPolygonMutable, index, coluna);

    /// <summary>Empties layer i and keeps its slot, so the other indexes stay valid.</summary>
    public void ClearLayer(List<Layer> kind, int index)
    {
        // Changed is raised even when the index names no layer.
        At(kind, index)?.Clear();
        Changed(true);
    }

    public void ShowHideLayer(List<Layer> kind, int index, bool visible)
    {
        if (At(kind, index) is { } layer) layer.Visible = visible;
        Changed(true);
    }

    /// <summary>Removes every layer of the kind.</summary>
    private void ClearKind(List<Layer> kind, bool invalidateDraw)
    {
        // Removes the layers themselves, so any index that pointed into this kind now resolves to
        // null through At.
        kind.Clear();
        Changed(invalidateDraw);
    }

    public void ClearPontosPrimitives(bool invalidateDraw) => ClearKind(LayerPrimitiveKdTree.LayerPontos, invalidateDraw);
    public void ClearPolyLinePrimitives(bool invalidateDraw) => ClearKind(LayerPrimitiveKdTree.LayerPolyLine, invalidateDraw);
    public void ClearPolygonoPrimitives(bool invalidateDraw) => ClearKind(LayerPrimitiveKdTree.LayerPolygono, invalidateDraw);
    public void ClearPontosArrayPrimitives(bool invalidateDraw) => ClearKind(LayerPrimitiveKdTree.LayerPontosArray, invalidateDraw);
    public void ClearPolylinesArrayPrimitives(bool invalidateDraw) => ClearKind(LayerPrimitiveKdTree.LayerPolylineArray, invalidateDraw);
    public void ClearPolygonArrayPrimitives(bool invalidateDraw) => ClearKind(LayerPrimitiveKdTree.LayerPolygonResumido, invalidateDraw);
    public void ClearPontosPrimitivesMutable(bool invalidateDraw) => ClearKind(LayerPontosMutable, invalidateDraw);
    public void ClearPolyLinePrimitivesMutable(bool invalidateDraw) => ClearKind(LayerPolylineMutable, invalidateDraw);
    public void ClearPolygonoPrimitivesMutable(bool invalidateDraw) => ClearKind(LayerPolygonMutable, invalidateDraw);

    #endregion

    #region Images, vehicles, manoeuvre

    public void AddBandeira(Position2D position)
    {
        // Throws if the "Bandeira" key is missing; the constructor adds it.
        Images[ImageIndexDictionary["Bandeira"]].Posicoes.Add(ToMetres(position));
        Changed(true);
    }

    public void HideShowSpecificImage(bool show, int index)
    {
        // Index goes straight into Images, so an out-of-range value throws.
        Images[index].Visible = show;
        Changed(true);
    }

    public void HideShowAllImages(bool show)
    {
        Images.ForEach(i => i.Visible = show);
        Changed(true);
    }

    public void ClearAllImages()
    {
        // Keeps each kind, its cached Image and its visibility; only the positions go.
        Images.ForEach(i => i.Posicoes.Clear());
        Changed(true);
    }

    public void ClearAllVehicles()
    {
        Vehicles.Clear();
        Track.Clear();
        SelectedVehicle = -1;
        Changed(true);
    }

    public void SetSelectedVehiclePosition(Position2D position)
    {
        // With no selection the position is not converted, so this call cannot fix the reference.
        if (SelectedVehicle < 0) return;
        var metres = ToMetres(position);
        // A track point is added per position update only while updateFloorLines is on.
        if (updateFloorLines) Track.Add(metres);
        Vehicles[SelectedVehicle].Position = metres;
        Changed(true);
    }

    public void SetSelectedVehiclePositionAndHeading(Position2D position, ArcDegree heading)
    {
        // The heading is set first, so the single Changed raised by SetSelectedVehiclePosition
        // covers both changes. With no selection, neither is set.
        if (SelectedVehicle >= 0) Vehicles[SelectedVehicle].Heading = (float)heading.ToRadian().Value;
        SetSelectedVehiclePosition(position);
    }

    /// <summary>One arrow of size metres at the position, along the angle (degrees clockwise from north), turning right or left.</summary>
    public void SetManobra(float size, Paint paint, Position2D position, double angle, bool direita)
    {
        // The angle is converted to radians: 90° becomes π/2, which points east in ManobraLines.
        manobra = (ToMetres(position), size, paint, (float)(angle * Math.PI / 180), direita);
        Changed(true);
    }

    #endregion

    #region Drawing

    /// <summary>
    /// Polygons come first, then lines, then points, so points are painted over lines and lines
    /// over polygons. The flag says whether a layer's tree is queried.
    /// </summary>
    private IEnumerable<(List<Layer> Kind, bool KdTree)> DrawOrder =>
    [
        (LayerPrimitiveKdTree.LayerPolygono, true), (LayerPrimitiveKdTree.LayerPolygonResumido, true), (LayerPolygonMutable, false),
        (LayerPrimitiveKdTree.LayerPolyLine, true), (LayerPrimitiveKdTree.LayerPolylineArray, true), (LayerPolylineMutable, false),
        (LayerPrimitiveKdTree.LayerPontos, true), (LayerPrimitiveKdTree.LayerPontosArray, true), (LayerPontosMutable, false),
    ];

    /// <summary>
    /// The arrow is a shaft and a two-stroke head. Size 10 at the origin, angle 0, turning right:
    /// bend (0,10), tip (5,10), head strokes meeting at the tip from (2.5,12.5) and (2.5,7.5).
    /// </summary>
    private IEnumerable<Vector2[]> ManobraLines()
    {
        if (manobra is not { } m) yield break;
        // Sin for X and cos for Y give 0 → north (0,1) and π/2 → east (1,0), matching clockwise
        // from north with Y north.
        var forward = new Vector2(MathF.Sin(m.Angle), MathF.Cos(m.Angle));
        var side = m.Direita ? new Vector2(forward.Y, -forward.X) : new Vector2(-forward.Y, forward.X);
        var bend = m.Position + forward * m.Size;
        var tip = bend + side * m.Size / 2;
        yield return [m.Position, bend, tip];
        yield return [tip - side * m.Size / 4 + forward * m.Size / 4, tip, tip - side * m.Size / 4 - forward * m.Size / 4];
    }

    /// <summary>
    /// Every implement is placed relative to the selected vehicle: implement k starts 3 + 2k metres
    /// behind it. The bar is centred across the heading, and each section is a 1.5 m deep
    /// quadrilateral. With width 3 and six sections the bar spans -9 m to 9 m.
    /// </summary>
    private IEnumerable<Vector2[]> ImplementSections(int implement)
    {
        if (SelectedVehicle < 0) yield break;
        var vehicle = Vehicles[SelectedVehicle];
        var forward = new Vector2(MathF.Sin(vehicle.Heading), MathF.Cos(vehicle.Heading));
        var right = new Vector2(forward.Y, -forward.X);
        var bar = Implements[implement];
        var front = vehicle.Position - forward * (3 + 2 * implement);
        float start = -bar.LarguraSecao * bar.Secoes.Length / 2;
        for (int i = 0; i < bar.Secoes.Length; i++)
        {
            var left = front + right * (start + i * bar.LarguraSecao);
            var r = left + right * bar.LarguraSecao;
            yield return [left, r, r - forward * 1.5f, left - forward * 1.5f];
        }
    }

    /// <summary>Everything visible, in metres, with a margin.</summary>
    private Rect World()
    {
        // Only visible layers and images count, but all vehicles, the track and the manoeuvre
        // always do.
        var points = DrawOrder.SelectMany(k => k.Kind).Where(l => l.Visible).SelectMany(l => l.Primitivas).SelectMany(p => p)
            .Concat(Vehicles.Select(v => v.Position))
            .Concat(Images.Where(i => i.Visible).SelectMany(i => i.Posicoes))
            .Concat(Track)
            .Concat(ManobraLines().SelectMany(l => l))
            .ToList();
        // With nothing to show, the view is a 100 m square around the origin.
        if (points.Count == 0) return new Rect(-50, -50, 100, 100);
        var bounds = KdTree.Bounds(points);
        // The view is a square 1.2 times the larger extent, at least 20 m. For example, content
        // 200 m × 50 m gives a 240 m square on the same centre; a single point gives 20 m.
        double size = Math.Max(20, Math.Max(bounds.Width, bounds.Height) * 1.2);
        return new Rect(bounds.Center.X - size / 2, bounds.Center.Y - size / 2, size, size);
    }

    public void Draw(DrawingContext context, Rect bounds)
    {
        var world = World();
        // The screen maps the world rectangle onto the control's bounds.
        var screen = screenFactory.CreateScreen(context, bounds, world);

        foreach (var (kind, kdTree) in DrawOrder)
        {
            foreach (var layer in kind.Where(l => l.Visible))
            {
                // A kd-tree layer builds its tree here on the first draw after any change; mutable
                // layers visit every index.
                var indexes = kdTree ? layer.Tree.Query(world) : Enumerable.Range(0, layer.Primitivas.Count);
                foreach (int i in indexes)
                {
                    var p = layer.Primitivas[i];
                    // Empty primitives are skipped; a point layer draws only its first vertex.
                    if (p.Length == 0) continue;
                    if (layer.Forma == FormaLayer.Ponto) screen.DrawDot(p[0], layer.Paints[i]);
                    else if (layer.Forma == FormaLayer.Linha) screen.DrawPolyline(p, layer.Paints[i]);
                    else screen.DrawPolygon(p, layer.Paints[i]);
                }
            }
        }

        // A track needs at least two points to form a line.
        if (Track.Count > 1) screen.DrawPolyline(Track, TrackPaint);
        for (int k = 0; k < Implements.Count; k++)
        {
            var secoes = ImplementSections(k).ToList();
            // ImplementSections yields one polygon per entry of Secoes, so i always indexes both
            // lists in step.
            for (int i = 0; i < secoes.Count; i++) screen.DrawPolygon(secoes[i], Implements[k].Secoes[i] ? SecaoLigada : SecaoDesligada);
        }

        // ManobraLines yields nothing when manobra is null, so Value is read only when it is set.
        foreach (var line in ManobraLines()) screen.DrawPolyline(line, manobra!.Value.Paint);

        foreach (var kind in Images.Where(i => i.Visible))
        {
            // The image is created once per kind and cached on it.
            kind.Image ??= imageFactory.CreateImage(kind.Name);
            foreach (var position in kind.Posicoes) screen.DrawImage(kind.Image, position);
        }

        // Vehicles are drawn last, on top; the selected one is flagged to the screen.
        for (int i = 0; i < Vehicles.Count; i++) screen.DrawVehicle(Vehicles[i].Position, Vehicles[i].Heading, i == SelectedVehicle);
    }

    #endregion
}
