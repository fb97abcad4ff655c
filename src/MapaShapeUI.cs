/*
 * Puts a MapaComponent on screen as an Avalonia control. On each Render the control paints a dark
 * background and then lets the component draw into a rectangle the size of the control. Redraws
 * are driven by the component's RedrawRequested event. That event either invalidates the control
 * at once or posts the invalidation to the UI dispatcher. The protected helpers are one-line
 * forwards for subclasses. The per-layer ones pair a layer, taken from the component or its
 * LayerPrimitiveKdTree, with a caller-supplied index.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View.Components.MapaShape;

namespace Solribex.Presentation.View.Components.Avalonia;

/// <summary>
/// A control that shows a MapaComponent: it forwards the clear, show/hide and vehicle calls to the
/// component, redraws when the component changes and draws it in Render.
/// </summary>
public class MapaShapeUI : Control
{
    /// <summary>
    /// Static, so every instance shares one immutable brush instead of allocating a new one per
    /// Render.
    /// </summary>
    private static readonly IBrush Fundo = new SolidColorBrush(Color.FromRgb(32, 32, 32));

    public MapaShapeUI(MapaComponent mapaComponent)
    {
        MapaComponent = mapaComponent;
        // With now set to true, InvalidateVisual runs on whatever thread raised the event. With
        // now set to false, Post queues it on the UI thread at Background priority, so the repaint
        // waits behind higher-priority dispatcher work and the event can be raised from any
        // thread.
        mapaComponent.RedrawRequested += now =>
        {
            if (now) InvalidateVisual();
            else Dispatcher.UIThread.Post(InvalidateVisual, DispatcherPriority.Background);
        };
    }

    public MapaComponent MapaComponent { get; }

    public int CurrentVehiclesIndex { get; set; } = -1;

    public int CurrentImplementIndex { get; set; } = -1;

    public override void Render(DrawingContext context)
    {
        // Bounds is in the parent's coordinates, but drawing coordinates are local to the control.
        // So the rectangle is rebuilt from the size alone, starting at 0,0.
        context.FillRectangle(Fundo, new Rect(Bounds.Size));
        // Drawn after the fill so the map lies on top of the background. The component gets the
        // same local rectangle.
        MapaComponent.Draw(context, new Rect(Bounds.Size));
    }

    /// <summary>
    /// The only forward declared virtual, so a subclass can override this one while every other
    /// helper stays a fixed pass-through.
    /// </summary>
    protected virtual void ClearAllVehicles() => MapaComponent.ClearAllVehicles();

    protected void ClearAllImages() => MapaComponent.ClearAllImages();

    protected void AddBandeira(Position2D position) => MapaComponent.AddBandeira(position);

    protected void SetSelectedVehiclePositionAndHeading(Position2D position, ArcDegree heading) =>
        MapaComponent.SetSelectedVehiclePositionAndHeading(position, heading);

    protected void ClearPontosPrimitives(bool invalidateDraw) => MapaComponent.ClearPontosPrimitives(invalidateDraw);
    protected void ClearPolyLinePrimitives(bool invalidateDraw) => MapaComponent.ClearPolyLinePrimitives(invalidateDraw);
    protected void ClearPolygonoPrimitives(bool invalidateDraw) => MapaComponent.ClearPolygonoPrimitives(invalidateDraw);
    protected void ClearPontosArrayPrimitives(bool invalidateDraw) => MapaComponent.ClearPontosArrayPrimitives(invalidateDraw);
    protected void ClearPolylinesArrayPrimitives(bool invalidateDraw) => MapaComponent.ClearPolylinesArrayPrimitives(invalidateDraw);
    protected void ClearPolygonArrayPrimitives(bool invalidateDraw) => MapaComponent.ClearPolygonArrayPrimitives(invalidateDraw);

    /// <summary>
    /// Read from the component on every use rather than cached, so each helper below uses whatever
    /// tree the component holds at the time of the call.
    /// </summary>
    private LayerPrimitiveKdTree Layers => MapaComponent.LayerPrimitiveKdTree;

    /// <summary>
    /// Each ClearSpecific helper hands one layer and the index to ClearLayer. The layers without
    /// Mutable in the name come from Layers; the Mutable ones are read directly from the component.
    /// </summary>
    protected void ClearSpecificLayerPontos(int index) => MapaComponent.ClearLayer(Layers.LayerPontos, index);
    protected void ClearSpecificLayerPolyline(int index) => MapaComponent.ClearLayer(Layers.LayerPolyLine, index);
    protected void ClearSpecificLayerPolygon(int index) => MapaComponent.ClearLayer(Layers.LayerPolygono, index);
    protected void ClearSpecificLayerPontosArray(int index) => MapaComponent.ClearLayer(Layers.LayerPontosArray, index);
    protected void ClearSpecificLayerPolylineArray(int index) => MapaComponent.ClearLayer(Layers.LayerPolylineArray, index);
    protected void ClearSpecificLayerPolygonResumido(int index) => MapaComponent.ClearLayer(Layers.LayerPolygonResumido, index);
    protected void ClearSpecificColecaoApontamentoAlarme(int index) => MapaComponent.ClearLayer(Layers.LayerPontos, index);
    protected void ClearSpecificColecaoApontamentoAlarmeResumido(int index) => MapaComponent.ClearLayer(Layers.LayerPontos, index);
    protected void ClearSpecificLayerPontosMutable(int index) => MapaComponent.ClearLayer(MapaComponent.LayerPontosMutable, index);
    protected void ClearSpecificLayerPolylineMutable(int index) => MapaComponent.ClearLayer(MapaComponent.LayerPolylineMutable, index);
    protected void ClearSpecificLayerPolygonMutable(int index) => MapaComponent.ClearLayer(MapaComponent.LayerPolygonMutable, index);
    protected void ClearSpecificLayerPontosMutablePontos(int index) => MapaComponent.ClearLayer(MapaComponent.LayerPontosMutable, index);
    protected void ClearSpecificLayerPolylineMutablePolyline(int index) => MapaComponent.ClearLayer(MapaComponent.LayerPolylineMutable, index);
    protected void ClearSpecificLayerPolygonMutablePolygon(int index) => MapaComponent.ClearLayer(MapaComponent.LayerPolygonMutable, index);

    /// <summary>
    /// The visible flag goes to ShowHideLayer unchanged. Each ShowHide helper picks the same layer
    /// as the matching ClearSpecific helper.
    /// </summary>
    protected void ShowHideSpecificLayerPontos(int index, bool visible) => MapaComponent.ShowHideLayer(Layers.LayerPontos, index, visible);
    protected void ShowHideSpecificLayerPolyline(int index, bool visible) => MapaComponent.ShowHideLayer(Layers.LayerPolyLine, index, visible);
    protected void ShowHideSpecificLayerPolygono(int index, bool visible) => MapaComponent.ShowHideLayer(Layers.LayerPolygono, index, visible);
    protected void ShowHideSpecificLayerPontosArray(int index, bool visible) => MapaComponent.ShowHideLayer(Layers.LayerPontosArray, index, visible);
    protected void ShowHideSpecificLayerPolylineArray(int index, bool visible) => MapaComponent.ShowHideLayer(Layers.LayerPolylineArray, index, visible);
    protected void ShowHideSpecificLayerPolygonResumido(int index, bool visible) => MapaComponent.ShowHideLayer(Layers.LayerPolygonResumido, index, visible);
    protected void ShowHideSpecificLayerPontualMutable(int index, bool visible) => MapaComponent.ShowHideLayer(MapaComponent.LayerPontosMutable, index, visible);
    protected void ShowHideSpecificLayerPolylineMutable(int index, bool visible) => MapaComponent.ShowHideLayer(MapaComponent.LayerPolylineMutable, index, visible);
    protected void ShowHideSpecificLayerPolygonoMutable(int index, bool visible) => MapaComponent.ShowHideLayer(MapaComponent.LayerPolygonMutable, index, visible);
}
