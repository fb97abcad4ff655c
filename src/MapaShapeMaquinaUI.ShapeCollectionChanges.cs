/*
 * Mirrors changes in the map's shape-info collections onto the map component's point, line and
 * polygon layers. The outer collection handlers attach a per-item list handler and a property
 * handler to each added or replacing item, and detach them from removed ones. Each handler is
 * keyed by the item's position in its collection. That position later selects the layer when
 * points, lines or polygons are added, replaced or removed, or when Visivel, Legenda or Coluna
 * changes. Handler caches every delegate by name and position, so a "-=" always reaches the
 * delegate that an earlier "+=" attached for the same position.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina;

public partial class MapaShapeMaquinaUI : MapaShapeUI
{
    #region InformacaoShape
    /// <summary>
    /// Handles changes to the top-level polygon-info collection. Each incoming item is wired to its
    /// own Poligonos list and to its property changes, and then drawn. Outgoing items are unwired
    /// and their layer is cleared.
    /// </summary>
    private void ColecaoInformacaoShapePoligono_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // An Add event with no NewItems does nothing; the map is touched only when there
                // are items to wire and draw.
                if (e.NewItems != null)
                {
                    // Every item in a multi-item Add is keyed by the same NewStartingIndex,
                    // because the position is taken from the event and not per item.
                    foreach (InformacaoShapePoligono informacaoShapePoligono in e.NewItems)
                    {
                        // The cached delegate for this position is removed before it is added, so
                        // the item ends up subscribed to it exactly once. Removing a delegate that
                        // is not subscribed leaves the event unchanged.
                        informacaoShapePoligono.Poligonos.CollectionChanged -= InformacaoShapePoligono_CollectionChanged(e.NewStartingIndex);
                        informacaoShapePoligono.PropertyChanged -= InformacaoShapePoligono_PropertyChanged(e.NewStartingIndex);

                        informacaoShapePoligono.Poligonos.CollectionChanged += InformacaoShapePoligono_CollectionChanged(e.NewStartingIndex);
                        informacaoShapePoligono.PropertyChanged += InformacaoShapePoligono_PropertyChanged(e.NewStartingIndex);

                        // Add passes -1 as the position argument, while the Replace branch below
                        // passes e.NewStartingIndex.
                        CriarInformacaoShapePoligono(informacaoShapePoligono, -1);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                // OldStartingIndex looks up the same cached delegates that Add attached under that
                // position, so these removals detach them. The null-forgiving OldItems relies on
                // Remove events carrying the removed items, as ObservableCollection provides.
                foreach (InformacaoShapePoligono informacaoShapePoligono in e.OldItems!)
                {
                    informacaoShapePoligono.Poligonos.CollectionChanged -= InformacaoShapePoligono_CollectionChanged(e.OldStartingIndex);
                    informacaoShapePoligono.PropertyChanged -= InformacaoShapePoligono_PropertyChanged(e.OldStartingIndex);
                }
                // The layer is cleared once per event, at the first removed position, after all
                // removed items have been unwired.
                ClearSpecificLayerPolygon(e.OldStartingIndex);
                break;
            case NotifyCollectionChangedAction.Reset:
                // A Reset event carries no OldItems, so only the map side is cleared here; every
                // polygon primitive goes.
                ClearPolygonoPrimitives(true);
                break;
            // Replace moves the shape-list and property handlers from the old item to the new one
            // and builds the new item into the map.
            case NotifyCollectionChangedAction.Replace:
                // The old item is unwired under its old position before the new item is wired, so
                // the delegates for that position end up on the new item.
                foreach (InformacaoShapePoligono informacaoShapePoligono in e.OldItems!)
                {
                    informacaoShapePoligono.Poligonos.CollectionChanged -= InformacaoShapePoligono_CollectionChanged(e.OldStartingIndex);
                    informacaoShapePoligono.PropertyChanged -= InformacaoShapePoligono_PropertyChanged(e.OldStartingIndex);
                }
                if (e.NewItems != null)
                {
                    foreach (InformacaoShapePoligono informacaoShapePoligono in e.NewItems)
                    {
                        informacaoShapePoligono.Poligonos.CollectionChanged += InformacaoShapePoligono_CollectionChanged(e.NewStartingIndex);
                        informacaoShapePoligono.PropertyChanged += InformacaoShapePoligono_PropertyChanged(e.NewStartingIndex);
                        // Unlike Add, Replace passes the real position, so the drawing targets the
                        // slot that the replaced item occupied.
                        CriarInformacaoShapePoligono(informacaoShapePoligono, e.NewStartingIndex);
                    }
                }
                break;
        }
    }
    #endregion InformacaoShape

    #region InformacaoShapeMutable
    /// <summary>
    /// Handles the editable point-info collection with the same Add, Remove, Reset and Replace
    /// pattern as the polygon handler. Here each item's Pontos list and properties route to the
    /// mutable point handlers.
    /// </summary>
    private void ColecaoInformacaoShapePontoMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    foreach (InformacaoShapePonto informacaoShapePonto in e.NewItems)
                    {
                        informacaoShapePonto.Pontos.CollectionChanged -= InformacaoShapePontoMutable_CollectionChanged(e.NewStartingIndex);
                        informacaoShapePonto.PropertyChanged -= InformacaoShapePontoMutable_PropertyChanged(e.NewStartingIndex);

                        informacaoShapePonto.Pontos.CollectionChanged += InformacaoShapePontoMutable_CollectionChanged(e.NewStartingIndex);
                        informacaoShapePonto.PropertyChanged += InformacaoShapePontoMutable_PropertyChanged(e.NewStartingIndex);

                        // As in the polygon Add, -1 is passed as the position for newly added
                        // items.
                        CriarInformacaoPontoMutable(informacaoShapePonto, -1);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (InformacaoShapePonto informacaoShapePonto in e.OldItems!)
                {
                    informacaoShapePonto.Pontos.CollectionChanged -= InformacaoShapePontoMutable_CollectionChanged(e.OldStartingIndex);
                    informacaoShapePonto.PropertyChanged -= InformacaoShapePontoMutable_PropertyChanged(e.OldStartingIndex);
                }
                // Clears only the mutable point layer at the first removed position.
                ClearSpecificLayerPontosMutable(e.OldStartingIndex);
                break;
            case NotifyCollectionChangedAction.Reset:

                // Reset clears all mutable point primitives, because the event names no individual
                // items.
                ClearPontosPrimitivesMutable(true);
                break;
            case NotifyCollectionChangedAction.Replace:

                foreach (InformacaoShapePonto informacaoShapePonto in e.OldItems!)
                {
                    informacaoShapePonto.Pontos.CollectionChanged -= InformacaoShapePontoMutable_CollectionChanged(e.OldStartingIndex);
                    informacaoShapePonto.PropertyChanged -= InformacaoShapePontoMutable_PropertyChanged(e.OldStartingIndex);
                }
                // In this Replace, the new items are also detached before being attached. If an
                // item is already subscribed under this position, it therefore still holds the
                // delegate only once.
                if (e.NewItems != null)
                    foreach (InformacaoShapePonto informacaoShapePonto in e.NewItems)
                    {
                        informacaoShapePonto.Pontos.CollectionChanged -= InformacaoShapePontoMutable_CollectionChanged(e.NewStartingIndex);
                        informacaoShapePonto.PropertyChanged -= InformacaoShapePontoMutable_PropertyChanged(e.NewStartingIndex);

                        informacaoShapePonto.Pontos.CollectionChanged += InformacaoShapePontoMutable_CollectionChanged(e.NewStartingIndex);
                        informacaoShapePonto.PropertyChanged += InformacaoShapePontoMutable_PropertyChanged(e.NewStartingIndex);

                        // The replaced slot is redrawn at e.NewStartingIndex with the new item's
                        // points.
                        CriarInformacaoPontoMutable(informacaoShapePonto, e.NewStartingIndex);
                    }
                break;
        }
    }
    /// <summary>
    /// Editable line-info counterpart of the point handler. Each item's Linhas list and property
    /// changes route to the mutable line handlers, keyed by position.
    /// </summary>
    private void ColecaoInformacaoShapeLinhaMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    foreach (InformacaoShapeLinha informacaoShapeLinha in e.NewItems)
                    {
                        informacaoShapeLinha.Linhas.CollectionChanged -= InformacaoShapeLinhaMutable_CollectionChanged(e.NewStartingIndex);
                        informacaoShapeLinha.PropertyChanged -= InformacaoShapeLinhaMutable_PropertyChanged(e.NewStartingIndex);

                        informacaoShapeLinha.Linhas.CollectionChanged += InformacaoShapeLinhaMutable_CollectionChanged(e.NewStartingIndex);
                        informacaoShapeLinha.PropertyChanged += InformacaoShapeLinhaMutable_PropertyChanged(e.NewStartingIndex);

                        // New line items are built with -1 as position, the same as the other Add
                        // branches.
                        CriarInformacaoLinhaMutable(informacaoShapeLinha, -1);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (InformacaoShapeLinha informacaoShapeLinha in e.OldItems!)
                {
                    informacaoShapeLinha.Linhas.CollectionChanged -= InformacaoShapeLinhaMutable_CollectionChanged(e.OldStartingIndex);
                    informacaoShapeLinha.PropertyChanged -= InformacaoShapeLinhaMutable_PropertyChanged(e.OldStartingIndex);
                }
                // Removal clears the mutable polyline layer at the first removed position only.
                ClearSpecificLayerPolylineMutable(e.OldStartingIndex);
                break;
            case NotifyCollectionChangedAction.Reset:

                // Reset wipes all mutable polyline primitives.
                ClearPolyLinePrimitivesMutable(true);
                break;
            case NotifyCollectionChangedAction.Replace:
                foreach (InformacaoShapeLinha informacaoShapeLinha in e.OldItems!)
                {
                    informacaoShapeLinha.Linhas.CollectionChanged -= InformacaoShapeLinhaMutable_CollectionChanged(e.OldStartingIndex);
                    informacaoShapeLinha.PropertyChanged -= InformacaoShapeLinhaMutable_PropertyChanged(e.OldStartingIndex);
                }
                if (e.NewItems != null)
                    foreach (InformacaoShapeLinha informacaoShapeLinha in e.NewItems)
                    {
                        informacaoShapeLinha.Linhas.CollectionChanged -= InformacaoShapeLinhaMutable_CollectionChanged(e.NewStartingIndex);
                        informacaoShapeLinha.PropertyChanged -= InformacaoShapeLinhaMutable_PropertyChanged(e.NewStartingIndex);

                        informacaoShapeLinha.Linhas.CollectionChanged += InformacaoShapeLinhaMutable_CollectionChanged(e.NewStartingIndex);
                        informacaoShapeLinha.PropertyChanged += InformacaoShapeLinhaMutable_PropertyChanged(e.NewStartingIndex);

                        // Replace rebuilds the line layer at the replaced item's position.
                        CriarInformacaoLinhaMutable(informacaoShapeLinha, e.NewStartingIndex);
                    }
                break;
        }
    }
    /// <summary>
    /// Editable polygon-info counterpart. It follows the same wiring and drawing order as the
    /// mutable point and line handlers, using each item's Poligonos list.
    /// </summary>
    private void ColecaoInformacaoShapePoligonoMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    foreach (InformacaoShapePoligono informacaoShapePoligono in e.NewItems)
                    {
                        informacaoShapePoligono.Poligonos.CollectionChanged -= InformacaoShapePoligonoMutable_CollectionChanged(e.NewStartingIndex);
                        informacaoShapePoligono.PropertyChanged -= InformacaoShapePoligonoMutable_PropertyChanged(e.NewStartingIndex);

                        informacaoShapePoligono.Poligonos.CollectionChanged += InformacaoShapePoligonoMutable_CollectionChanged(e.NewStartingIndex);
                        informacaoShapePoligono.PropertyChanged += InformacaoShapePoligonoMutable_PropertyChanged(e.NewStartingIndex);

                        // Newly added polygon items are created with -1 as position.
                        CriarInformacaoPoligonoMutable(informacaoShapePoligono, -1);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (InformacaoShapePoligono informacaoShapePoligono in e.OldItems!)
                {
                    informacaoShapePoligono.Poligonos.CollectionChanged -= InformacaoShapePoligonoMutable_CollectionChanged(e.OldStartingIndex);
                    informacaoShapePoligono.PropertyChanged -= InformacaoShapePoligonoMutable_PropertyChanged(e.OldStartingIndex);
                }
                // Removal clears the mutable polygon layer at the first removed position.
                ClearSpecificLayerPolygonMutable(e.OldStartingIndex);
                break;
            case NotifyCollectionChangedAction.Reset:

                // Reset clears all mutable polygon primitives.
                ClearPolygonoPrimitivesMutable(true);
                break;
            case NotifyCollectionChangedAction.Replace:
                foreach (InformacaoShapePoligono informacaoShapePoligono in e.OldItems!)
                {
                    informacaoShapePoligono.Poligonos.CollectionChanged -= InformacaoShapePoligonoMutable_CollectionChanged(e.OldStartingIndex);
                    informacaoShapePoligono.PropertyChanged -= InformacaoShapePoligonoMutable_PropertyChanged(e.OldStartingIndex);
                }
                if (e.NewItems != null)
                    foreach (InformacaoShapePoligono informacaoShapePoligono in e.NewItems)
                    {
                        informacaoShapePoligono.Poligonos.CollectionChanged -= InformacaoShapePoligonoMutable_CollectionChanged(e.NewStartingIndex);
                        informacaoShapePoligono.PropertyChanged -= InformacaoShapePoligonoMutable_PropertyChanged(e.NewStartingIndex);

                        informacaoShapePoligono.Poligonos.CollectionChanged += InformacaoShapePoligonoMutable_CollectionChanged(e.NewStartingIndex);
                        informacaoShapePoligono.PropertyChanged += InformacaoShapePoligonoMutable_PropertyChanged(e.NewStartingIndex);

                        // The replacing item's polygons are drawn into the slot at
                        // e.NewStartingIndex.
                        CriarInformacaoPoligonoMutable(informacaoShapePoligono, e.NewStartingIndex);
                    }
                break;
        }
    }
    #endregion InformacaoShapeMutable

    #region InformacaoShapeCollectionChanged
    /// <summary>
    /// Keyed by the factory's name plus the boxed position. This lets one position hold a separate
    /// delegate for each of the twelve factories, while two different items at the same position
    /// share a delegate. Nothing in this class removes entries.
    /// </summary>
    private readonly Dictionary<(string, object), Delegate> handlers = [];

    /// <summary>
    /// A handler factory called again with the same key returns the handler it made before, so a
    /// "-=" removes the handler that the matching "+=" added.
    /// </summary>
    private T Handler<T>(string factory, object key, Func<T> create) where T : Delegate
    {
        // Tuple keys compare their parts with Equals, so two separately boxed ints of equal value
        // match. For example, a later call with ("InformacaoShapePonto_CollectionChanged", 3)
        // finds the delegate stored by the first call and does not call create again.
        if (!handlers.TryGetValue((factory, key), out var handler)) handlers[(factory, key)] = handler = create();
        return (T)handler;
    }

    /// <summary>
    /// Returns the cached list handler for non-mutable point info at this position. The lambda
    /// captures index and forwards only events whose sender is not null.
    /// </summary>
    private NotifyCollectionChangedEventHandler InformacaoShapePonto_CollectionChanged(int index)
    {
        return Handler<NotifyCollectionChangedEventHandler>(nameof(InformacaoShapePonto_CollectionChanged), index, () => (sender, args) =>
        {
            if (sender != null)
            {
                InformacaoShapePontoCollectionChanged(sender, args, index);
            }
        });
    }
    /// <summary>
    /// Only Add is acted on. Removals, resets and replacements of the point list fall through the
    /// switch without touching the map.
    /// </summary>
    private void InformacaoShapePontoCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        // If the point-info collection is null, the handler clears all point primitives, passing
        // false, instead of applying the change.
        if (ColecaoDeInformacaoShapePonto == null)
        {
            ClearPontosPrimitives(false);
            return;
        }

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // When NewItems is null, an empty collection is still sent to the layer.
                Collection<Position2D> pontos = [];
                if (e.NewItems != null)
                {
                    foreach (ShapePonto shapePonto in e.NewItems)
                    {
                        pontos.Add(shapePonto.Ponto);
                    }
                }
                // All added points are gathered first and sent to the spatial layer at this
                // position in one call.
                MapaComponent.AddToLayerKdTreePontos(index, pontos);
                break;
        }
    }
    /// <summary>
    /// Returns the cached list handler for non-mutable line info at this position. Events with a
    /// null sender are dropped.
    /// </summary>
    private NotifyCollectionChangedEventHandler InformacaoShapeLinha_CollectionChanged(int index)
    {
        return Handler<NotifyCollectionChangedEventHandler>(nameof(InformacaoShapeLinha_CollectionChanged), index, () => (sender, args) =>
        {
            if (sender != null)
            {
                InformacaoShapeLinhaCollectionChanged(sender, args, index);
            }
        });
    }
    /// <summary>
    /// As with points, only Add reaches the map; other actions are ignored.
    /// </summary>
    private void InformacaoShapeLinhaCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        if (ColecaoDeInformacaoShapeLinha == null)
        {
            // A null line-info collection clears all polyline primitives with false and stops.
            ClearPolyLinePrimitives(false);
            return;
        }

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                Collection<GeoPolyLine2D> linhas = [];
                if (e.NewItems != null)
                {
                    foreach (ShapeLinha shapeLinha in e.NewItems)
                    {
                        linhas.Add(shapeLinha.Linha);
                    }
                }
                // Added lines are collected and handed to the spatial polyline layer for this
                // position in one call.
                MapaComponent.AddToLayerKdTreePolyline(index, linhas);
                break;
        }
    }
    /// <summary>
    /// Returns the cached list handler for non-mutable polygon info at this position. The lambda
    /// calls the worker only when sender is not null.
    /// </summary>
    private NotifyCollectionChangedEventHandler InformacaoShapePoligono_CollectionChanged(int index)
    {
        return Handler<NotifyCollectionChangedEventHandler>(nameof(InformacaoShapePoligono_CollectionChanged), index, () => (sender, args) =>
        {
            if (sender != null)
            {
                InformacaoShapePoligonoCollectionChanged(sender, args, index);
            }
        });
    }
    /// <summary>
    /// Only added polygons reach the map; other list actions are ignored here.
    /// </summary>
    private void InformacaoShapePoligonoCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        if (ColecaoDeInformacaoShapePoligono == null)
        {
            // A null polygon-info collection clears all polygon primitives with false and returns.
            ClearPolygonoPrimitives(false);
            return;
        }

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                Collection<GeoPolygon2D> poligonos = [];
                if (e.NewItems != null)
                {
                    foreach (ShapePoligono shapePoligono in e.NewItems)
                    {
                        poligonos.Add(shapePoligono.Poligono);
                    }
                }
                // The collected polygons, possibly none, go to the spatial polygon layer at this
                // position.
                MapaComponent.AddToLayerKdTreePolygonos(index, poligonos);
                break;
        }
    }
    #endregion InformacaoShapeCollectionChanged

    #region InformacaoShapeMutableCollectionChanged
    /// <summary>
    /// Returns the cached list handler for editable point info at this position.
    /// </summary>
    private NotifyCollectionChangedEventHandler InformacaoShapePontoMutable_CollectionChanged(int index)
    {
        return Handler<NotifyCollectionChangedEventHandler>(nameof(InformacaoShapePontoMutable_CollectionChanged), index, () => (sender, args) =>
        {
            if (sender != null)
            {
                InformacaoShapePontoMutableCollectionChanged(sender, args, index);
            }
        });
    }
    /// <summary>
    /// Unlike the non-mutable version, this handler reacts to Add, Remove, Reset and Replace on an
    /// item's point list.
    /// </summary>
    private void InformacaoShapePontoMutableCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        if (ColecaoDeInformacaoShapePontoMutable == null)
        {
            // With no editable point collection, this clears all mutable point primitives, passing
            // true instead of the false used by the non-mutable handlers.
            ClearPontosPrimitivesMutable(true);
            return;
        }

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                Collection<Position2D> pontos = [];
                if (e.NewItems != null)
                {
                    foreach (ShapePonto shapePonto in e.NewItems)
                    {
                        pontos.Add(shapePonto.Ponto);
                    }
                }
                // Add appends the new points to the existing mutable layer at this position; the
                // layer is not rebuilt.
                MapaComponent.AddToLayerPontosMutable(index, pontos);
                break;
            case NotifyCollectionChangedAction.Remove:
                // A Remove rebuilds this one layer from the points left in the list; a Reset
                // clears every point of it.
                if (ColecaoDeInformacaoShapePontoMutable.FirstOrDefault(x => x.Pontos == sender) is { } informacaoShapePonto)
                    CriarInformacaoPontoMutable(informacaoShapePonto, index);
                break;
            case NotifyCollectionChangedAction.Reset:
                // Clears the points of this one layer only, leaving other positions alone.
                ClearSpecificLayerPontosMutablePontos(index);
                break;
            // Each replaced point is written to its own slot, offset from NewStartingIndex. For
            // example, NewStartingIndex 4 with two new items updates slots 4 and 5 of this layer.
            case NotifyCollectionChangedAction.Replace:
                if (e.NewItems != null)
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        // Null entries in NewItems are skipped, so their slots keep their previous
                        // points.
                        ShapePonto? shapePonto = (ShapePonto?)e.NewItems[i];
                        if (shapePonto != null)
                            MapaComponent.ReplaceToLayerPontosMutable(index, e.NewStartingIndex + i, shapePonto.Ponto);
                    }
                break;
        }
    }
    /// <summary>
    /// Returns the cached list handler for editable line info at this position.
    /// </summary>
    private NotifyCollectionChangedEventHandler InformacaoShapeLinhaMutable_CollectionChanged(int index)
    {
        return Handler<NotifyCollectionChangedEventHandler>(nameof(InformacaoShapeLinhaMutable_CollectionChanged), index, () => (sender, args) =>
        {
            if (sender != null)
            {
                InformacaoShapeLinhaMutableCollectionChanged(sender, args, index);
            }
        });
    }
    /// <summary>
    /// Handles all four list actions on an item's Linhas list, mirroring the mutable point handler.
    /// </summary>
    private void InformacaoShapeLinhaMutableCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        if (ColecaoDeInformacaoShapeLinhaMutable == null)
        {
            // A null editable line collection clears every mutable polyline primitive and returns.
            ClearPolyLinePrimitivesMutable(true);
            return;
        }

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                Collection<GeoPolyLine2D> linhas = [];
                if (e.NewItems != null)
                {
                    foreach (ShapeLinha shapeLinha in e.NewItems)
                    {
                        linhas.Add(shapeLinha.Linha);
                    }
                }
                // Added lines are appended to the mutable polyline layer at this position.
                MapaComponent.AddToLayerPolylineMutable(index, linhas);
                break;
            case NotifyCollectionChangedAction.Remove:
                // Finds the item whose Linhas list raised the event and rebuilds its layer from
                // the lines still in it. Nothing happens if no item matches.
                if (ColecaoDeInformacaoShapeLinhaMutable.FirstOrDefault(x => x.Linhas == sender) is { } informacaoShapeLinha)
                    CriarInformacaoLinhaMutable(informacaoShapeLinha, index);
                break;
            case NotifyCollectionChangedAction.Reset:
                // Reset empties only this layer's polylines.
                ClearSpecificLayerPolylineMutablePolyline(index);
                break;
            case NotifyCollectionChangedAction.Replace:
                // Slot NewStartingIndex + i receives the i-th replacing line. Null entries leave
                // their slots unchanged.
                if (e.NewItems != null)
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        ShapeLinha? shapeLinha = (ShapeLinha?)e.NewItems[i];
                        if (shapeLinha != null)
                            MapaComponent.ReplaceToLayerPolylineMutable(index, e.NewStartingIndex + i, shapeLinha.Linha);
                    }
                break;
        }
    }
    /// <summary>
    /// Returns the cached list handler for editable polygon info at this position.
    /// </summary>
    private NotifyCollectionChangedEventHandler InformacaoShapePoligonoMutable_CollectionChanged(int index)
    {
        return Handler<NotifyCollectionChangedEventHandler>(nameof(InformacaoShapePoligonoMutable_CollectionChanged), index, () => (sender, args) =>
        {
            if (sender != null)
            {
                InformacaoShapePoligonoMutableCollectionChanged(sender, args, index);
            }
        });
    }
    /// <summary>
    /// Handles all four list actions on an item's Poligonos list, in the same way as the mutable
    /// point and line handlers.
    /// </summary>
    private void InformacaoShapePoligonoMutableCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        if (ColecaoDeInformacaoShapePoligonoMutable == null)
        {
            // With the editable polygon collection null, all mutable polygon primitives are
            // cleared.
            ClearPolygonoPrimitivesMutable(true);
            return;
        }

        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                Collection<GeoPolygon2D> poligonos = [];
                if (e.NewItems != null)
                {
                    foreach (ShapePoligono shapePoligono in e.NewItems)
                    {
                        poligonos.Add(shapePoligono.Poligono);
                    }
                }
                // Added polygons are appended to the mutable polygon layer at this position.
                MapaComponent.AddToLayerPolygonosMutable(index, poligonos);
                break;
            case NotifyCollectionChangedAction.Remove:
                // The item owning the sender list is located and its whole layer is redrawn from
                // its remaining polygons.
                if (ColecaoDeInformacaoShapePoligonoMutable.FirstOrDefault(x => x.Poligonos == sender) is { } informacaoShapePoligono)
                    CriarInformacaoPoligonoMutable(informacaoShapePoligono, index);
                break;
            case NotifyCollectionChangedAction.Reset:
                // Reset clears only the polygons of this position's layer.
                ClearSpecificLayerPolygonMutablePolygon(index);
                break;
            case NotifyCollectionChangedAction.Replace:
                // Polygons are replaced slot by slot from NewStartingIndex; a null entry is
                // skipped.
                if (e.NewItems != null)
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        ShapePoligono? shapePoligono = (ShapePoligono?)e.NewItems[i];
                        if (shapePoligono != null)
                            MapaComponent.ReplaceToLayerPolygonMutable(index, e.NewStartingIndex + i, shapePoligono.Poligono);
                    }
                break;
        }
    }
    #endregion InformacaoShapeMutableCollectionChanged

    #region Properties
    /// <summary>
    /// Returns the cached property handler for non-mutable point info at this position. The lambda
    /// ignores events whose sender is null.
    /// </summary>
    private PropertyChangedEventHandler InformacaoShapePonto_PropertyChanged(int index)
    {
        return Handler<PropertyChangedEventHandler>(nameof(InformacaoShapePonto_PropertyChanged), index, () => (sender, args) =>
        {
            if (sender != null)
            {
                InformacaoShapePontoPropertyChanged(sender, args, index);
            }
        });
    }
    /// <summary>
    /// Only Visivel, Legenda and Coluna are acted on. Any other property name, or a null name,
    /// matches no case and is ignored.
    /// </summary>
    private void InformacaoShapePontoPropertyChanged(object? sender, PropertyChangedEventArgs e, int index)
    {
        // The cast assumes the sender is an InformacaoShapePonto; the wrapper has already excluded
        // null.
        InformacaoShapePonto informacaoShapePonto = (InformacaoShapePonto)sender!;

        switch (e.PropertyName)
        {
            case nameof(informacaoShapePonto.Visivel):
                ShowHideSpecificLayerPontos(index, informacaoShapePonto.Visivel);
                break;
            case nameof(informacaoShapePonto.Legenda):
                MapaComponent.SetNewLegendaInformacaoShapePonto(index, informacaoShapePonto.Legenda);
                break;
            case nameof(informacaoShapePonto.Coluna):
                // Coluna is cast to int and reduced by one before it reaches the map. For example,
                // a Coluna of 3 is passed as 2.
                MapaComponent.SetNewColunaInformacaoShapePonto(index, (int)informacaoShapePonto.Coluna - 1);
                break;
        }
    }
    /// <summary>
    /// Returns the cached property handler for non-mutable line info at this position.
    /// </summary>
    private PropertyChangedEventHandler InformacaoShapeLinha_PropertyChanged(int index)
    {
        return Handler<PropertyChangedEventHandler>(nameof(InformacaoShapeLinha_PropertyChanged), index, () => (sender, args) =>
        {
            if (sender != null)
            {
                InformacaoShapeLinhaPropertyChanged(sender, args, index);
            }
        });
    }
    /// <summary>
    /// Routes Visivel, Legenda and Coluna changes of a line item to its layer at this position;
    /// other names are ignored.
    /// </summary>
    private void InformacaoShapeLinhaPropertyChanged(object? sender, PropertyChangedEventArgs e, int index)
    {
        InformacaoShapeLinha informacaoShapeLinha = (InformacaoShapeLinha)sender!;

        switch (e.PropertyName)
        {
            case nameof(informacaoShapeLinha.Visivel):
                ShowHideSpecificLayerPolyline(index, informacaoShapeLinha.Visivel);
                break;
            case nameof(informacaoShapeLinha.Legenda):
                MapaComponent.SetNewLegendaInformacaoShapeLinha(index, informacaoShapeLinha.Legenda);
                break;
            case nameof(informacaoShapeLinha.Coluna):
                // The column is sent as Coluna minus one, so a Coluna of 1 arrives as 0.
                MapaComponent.SetColunaInformacaoShapeLinha(index, (int)informacaoShapeLinha.Coluna - 1);
                break;
        }
    }
    /// <summary>
    /// Returns the cached property handler for non-mutable polygon info at this position.
    /// </summary>
    private PropertyChangedEventHandler InformacaoShapePoligono_PropertyChanged(int index)
    {
        return Handler<PropertyChangedEventHandler>(nameof(InformacaoShapePoligono_PropertyChanged), index, () => (sender, args) =>
        {
            if (sender != null)
            {
                InformacaoShapePoligonoPropertyChanged(sender, args, index);
            }
        });
    }
    /// <summary>
    /// Applies visibility, legend and column changes of a polygon item to the layer at this
    /// position.
    /// </summary>
    private void InformacaoShapePoligonoPropertyChanged(object? sender, PropertyChangedEventArgs e, int index)
    {
        InformacaoShapePoligono informacaoShapePoligono = (InformacaoShapePoligono)sender!;
        switch (e.PropertyName)
        {
            case nameof(informacaoShapePoligono.Visivel):
                ShowHideSpecificLayerPolygono(index, informacaoShapePoligono.Visivel);
                break;
            case nameof(informacaoShapePoligono.Legenda):
                MapaComponent.SetNewLegendaInformacaoShapePolygono(index, informacaoShapePoligono.Legenda);
                break;
            case nameof(informacaoShapePoligono.Coluna):
                // As in the other handlers, the column sent is Coluna minus one.
                MapaComponent.SetColunaInformacaoShapePolygono(index, (int)informacaoShapePoligono.Coluna - 1);
                break;
        }
    }

    /// <summary>
    /// Returns the cached property handler for editable point info at this position.
    /// </summary>
    private PropertyChangedEventHandler InformacaoShapePontoMutable_PropertyChanged(int index)
    {
        return Handler<PropertyChangedEventHandler>(nameof(InformacaoShapePontoMutable_PropertyChanged), index, () => (sender, args) =>
        {
            if (sender != null)
            {
                InformacaoShapePontoMutablePropertyChanged(sender, args, index);
            }
        });
    }
    /// <summary>
    /// Routes Visivel, Legenda and Coluna changes of an editable point item to its mutable layer;
    /// other names are ignored.
    /// </summary>
    private void InformacaoShapePontoMutablePropertyChanged(object? sender, PropertyChangedEventArgs e, int index)
    {
        InformacaoShapePonto informacaoShapePonto = (InformacaoShapePonto)sender!;

        switch (e.PropertyName)
        {
            case nameof(informacaoShapePonto.Visivel):
                ShowHideSpecificLayerPontualMutable(index, informacaoShapePonto.Visivel);
                break;
            case nameof(informacaoShapePonto.Legenda):
                MapaComponent.SetNewLegendaInformacaoShapePontoMutable(index, informacaoShapePonto.Legenda);
                break;
            case nameof(informacaoShapePonto.Coluna):
                // Coluna is lowered by one before being set, for example 5 becomes 4.
                MapaComponent.SetColunaInformacaoShapePontoMutable(index, (int)informacaoShapePonto.Coluna - 1);
                break;
        }
    }

    /// <summary>
    /// Returns the cached property handler for editable line info at this position.
    /// </summary>
    private PropertyChangedEventHandler InformacaoShapeLinhaMutable_PropertyChanged(int index)
    {
        return Handler<PropertyChangedEventHandler>(nameof(InformacaoShapeLinhaMutable_PropertyChanged), index, () => (sender, args) =>
        {
            if (sender != null)
            {
                InformacaoShapeLinhaMutablePropertyChanged(sender, args, index);
            }
        });
    }
    /// <summary>
    /// Applies visibility, legend and column changes of an editable line item to the mutable
    /// polyline layer at this position.
    /// </summary>
    private void InformacaoShapeLinhaMutablePropertyChanged(object? sender, PropertyChangedEventArgs e, int index)
    {
        InformacaoShapeLinha informacaoShapeLinha = (InformacaoShapeLinha)sender!;

        switch (e.PropertyName)
        {
            case nameof(informacaoShapeLinha.Visivel):
                ShowHideSpecificLayerPolylineMutable(index, informacaoShapeLinha.Visivel);
                break;
            case nameof(informacaoShapeLinha.Legenda):
                MapaComponent.SetNewLegendaInformacaoShapeLinhaMutable(index, informacaoShapeLinha.Legenda);
                break;
            case nameof(informacaoShapeLinha.Coluna):
                // The column passed is Coluna minus one.
                MapaComponent.SetColunaInformacaoShapeLinhaMutable(index, (int)informacaoShapeLinha.Coluna - 1);
                break;
        }
    }

    /// <summary>
    /// Returns the cached property handler for editable polygon info at this position. The lambda
    /// calls the overload with the extra index parameter, which shares this method's name.
    /// </summary>
    private PropertyChangedEventHandler InformacaoShapePoligonoMutable_PropertyChanged(int index)
    {
        return Handler<PropertyChangedEventHandler>(nameof(InformacaoShapePoligonoMutable_PropertyChanged), index, () => (sender, args) =>
        {
            if (sender != null)
            {
                InformacaoShapePoligonoMutable_PropertyChanged(sender, args, index);
            }
        });
    }
    /// <summary>
    /// Applies visibility, legend and column changes of an editable polygon item to the mutable
    /// polygon layer at this position. Unrecognised property names do nothing.
    /// </summary>
    private void InformacaoShapePoligonoMutable_PropertyChanged(object? sender, PropertyChangedEventArgs e, int index)
    {
        InformacaoShapePoligono informacaoShapePoligono = (InformacaoShapePoligono)sender!;

        switch (e.PropertyName)
        {
            case nameof(informacaoShapePoligono.Visivel):
                ShowHideSpecificLayerPolygonoMutable(index, informacaoShapePoligono.Visivel);
                break;
            case nameof(informacaoShapePoligono.Legenda):
                MapaComponent.SetNewLegendaInformacaoShapePolygonoMutable(index, informacaoShapePoligono.Legenda);
                break;
            case nameof(informacaoShapePoligono.Coluna):
                // The column reaches the map as Coluna minus one, so a Coluna of 2 is sent as 1.
                MapaComponent.SetColunaInformacaoShapePolygonoMutable(index, (int)informacaoShapePoligono.Coluna - 1);
                break;
        }
    }
    #endregion Properties
}
