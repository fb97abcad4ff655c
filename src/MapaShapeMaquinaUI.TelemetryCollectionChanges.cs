/*
 * Keeps the map's drawing in step with observable collections of point shapes, line shapes, alarm
 * groups and telemetry groups. Each handler switches on the change action. On Add it attaches
 * handlers to each new item's own change events, detaching them first, and then draws the item. On
 * Remove it clears the layer that belongs to each removed item, and on Reset it clears a whole
 * kind of primitive at once. Shape handlers find layers by the index the event reports, while the
 * Maquina handlers look up a layer index by the item's Identidade in dictionaries on
 * MapaComponentMaquina. Point layers serve shapes, alarms and pontual telemetry; polylines serve
 * lines and intermitente telemetry; polygons serve continua telemetry.
 */
using Arch.Core;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;
using Solribex.Presentation.View.Components.Avalonia;
using Solribex.Presentation.View.Components.Maquina.MapaShape;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina
{
    public partial class MapaShapeMaquinaUI : MapaShapeUI
    {
        #region InformacaoShapePonto/InformacaoShapeLinha
        /// <summary>
        /// Keeps the point layers for point shapes in step with the collection. Each added item
        /// gets its own handlers bound to the index where the item arrived. A removal clears only
        /// the layer at the index the event reports; a reset, which reports none, clears them all.
        /// </summary>
        private void ColecaoInformacaoShapePonto_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Move has no case, so reordering the collection leaves the layers and the indexes
            // already bound into item handlers as they were.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (InformacaoShapePonto informacaoShapePonto in e.NewItems)
                        {
                            // The counter on MapaComponent goes up once per added item, before the
                            // item is drawn, so a batch add of three items advances it by three.
                            // The line handler keeps no such counter.
                            MapaComponent.CurrentLayerPontosIndex++;
                            // The handlers are built from NewStartingIndex, so every item of a
                            // multi-item add is bound to that same starting index. Detaching
                            // before attaching keeps an item that is added again from getting a
                            // second handler pair.
                            informacaoShapePonto.Pontos.CollectionChanged -= InformacaoShapePonto_CollectionChanged(e.NewStartingIndex);
                            informacaoShapePonto.PropertyChanged -= InformacaoShapePonto_PropertyChanged(e.NewStartingIndex);

                            informacaoShapePonto.Pontos.CollectionChanged += InformacaoShapePonto_CollectionChanged(e.NewStartingIndex);
                            informacaoShapePonto.PropertyChanged += InformacaoShapePonto_PropertyChanged(e.NewStartingIndex);
                            // Drawn without an index, which differs from the Replace branch, where
                            // the slot to draw into is passed in.
                            CriarInformacaoShapePonto(informacaoShapePonto);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // The removed item's handlers are detached, so its later edits no longer reach
                    // the map.
                    foreach (InformacaoShapePonto informacaoShapePonto in e.OldItems!)
                    {
                        informacaoShapePonto.Pontos.CollectionChanged -= InformacaoShapePonto_CollectionChanged(e.OldStartingIndex);
                        informacaoShapePonto.PropertyChanged -= InformacaoShapePonto_PropertyChanged(e.OldStartingIndex);
                    }
                    // One layer is cleared per event, at OldStartingIndex, however many items the
                    // loop above detached. A removal of two items clears only the layer at the
                    // first index.
                    ClearSpecificLayerPontos(e.OldStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A Reset event carries no OldItems, so item handlers can't be detached here.
                    // Only the point drawing is cleared, and the true argument is passed through
                    // unchanged.
                    ClearPontosPrimitives(true);
                    break;

                // A replace redraws into the existing slot at the event's starting index, not into
                // a new layer, and moves the handlers from the old item to the new one.
                case NotifyCollectionChangedAction.Replace:
                    // OldItems is taken as present because a Replace event carries both the old
                    // items and the new ones.
                    foreach (InformacaoShapePonto informacaoShapePonto in e.OldItems!)
                    {
                        informacaoShapePonto.Pontos.CollectionChanged -= InformacaoShapePonto_CollectionChanged(e.OldStartingIndex);
                        informacaoShapePonto.PropertyChanged -= InformacaoShapePonto_PropertyChanged(e.OldStartingIndex);
                    }
                    if (e.NewItems != null)
                    {
                        foreach (InformacaoShapePonto informacaoShapePonto in e.NewItems)
                        {
                            // The replacing item is followed like an added one.
                            informacaoShapePonto.Pontos.CollectionChanged += InformacaoShapePonto_CollectionChanged(e.NewStartingIndex);
                            informacaoShapePonto.PropertyChanged += InformacaoShapePonto_PropertyChanged(e.NewStartingIndex);
                            // Passing NewStartingIndex makes the drawing overwrite the replaced
                            // item's slot instead of opening a new layer.
                            CriarInformacaoShapePonto(informacaoShapePonto, e.NewStartingIndex);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// This mirrors the point-shape handler for line shapes. It draws and clears polyline
        /// layers instead of point layers.
        /// </summary>
        private void ColecaoInformacaoShapeLinha_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Move has no case here either, so reordering leaves the polyline layers untouched.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (InformacaoShapeLinha informacaoShapeLinha in e.NewItems)
                        {
                            // The handlers are built from NewStartingIndex, so each item in a
                            // batch is bound to the batch's first index. Detaching first keeps one
                            // pair per item when it is added again.
                            informacaoShapeLinha.Linhas.CollectionChanged -= InformacaoShapeLinha_CollectionChanged(e.NewStartingIndex);
                            informacaoShapeLinha.PropertyChanged -= InformacaoShapeLinha_PropertyChanged(e.NewStartingIndex);

                            informacaoShapeLinha.Linhas.CollectionChanged += InformacaoShapeLinha_CollectionChanged(e.NewStartingIndex);
                            informacaoShapeLinha.PropertyChanged += InformacaoShapeLinha_PropertyChanged(e.NewStartingIndex);
                            // Drawn without an index, the same as the point-shape Add branch. No
                            // layer counter is advanced here.
                            CriarInformacaoShapeLinha(informacaoShapeLinha);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // The removed item's handlers are detached, so its later edits no longer reach
                    // the map.
                    foreach (InformacaoShapeLinha informacaoShapeLinha in e.OldItems!)
                    {
                        informacaoShapeLinha.Linhas.CollectionChanged -= InformacaoShapeLinha_CollectionChanged(e.OldStartingIndex);
                        informacaoShapeLinha.PropertyChanged -= InformacaoShapeLinha_PropertyChanged(e.OldStartingIndex);
                    }
                    // A single polyline layer is cleared, at OldStartingIndex, whatever the number
                    // of removed items.
                    ClearSpecificLayerPolyline(e.OldStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset has no OldItems, so only the polyline primitives are cleared and no
                    // item handlers are detached.
                    ClearPolyLinePrimitives(true);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // OldItems is assumed present because a Replace event carries the outgoing
                    // items.
                    foreach (InformacaoShapeLinha informacaoShapeLinha in e.OldItems!)
                    {
                        informacaoShapeLinha.Linhas.CollectionChanged -= InformacaoShapeLinha_CollectionChanged(e.OldStartingIndex);
                        informacaoShapeLinha.PropertyChanged -= InformacaoShapeLinha_PropertyChanged(e.OldStartingIndex);
                    }
                    if (e.NewItems != null)
                    {
                        foreach (InformacaoShapeLinha informacaoShapeLinha in e.NewItems)
                        {
                            // The replacing item is followed like an added one.
                            informacaoShapeLinha.Linhas.CollectionChanged += InformacaoShapeLinha_CollectionChanged(e.NewStartingIndex);
                            informacaoShapeLinha.PropertyChanged += InformacaoShapeLinha_PropertyChanged(e.NewStartingIndex);
                            // The index sends the redraw into the replaced line's slot, so no new
                            // layer is added.
                            CriarInformacaoShapeLinha(informacaoShapeLinha, e.NewStartingIndex);
                        }
                    }
                    break;
            }
        }
        #endregion

        #region Maquina
        /// <summary>
        /// Follows groups of summarised alarms that are drawn as point layers. Its handlers are
        /// plain method groups and aren't bound to an index, so detach-then-attach always leaves
        /// exactly one subscription per group. Replace and Move have no case and change nothing on
        /// the map.
        /// </summary>
        private void ColecaoApontamentoAlarmeResumido_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoApontamentoAlarmeResumido colecaoApontamentoAlarmeResumido in e.NewItems)
                        {
                            // Detaching first means a group that is added twice still raises each
                            // event only once.
                            colecaoApontamentoAlarmeResumido.Alarmes.CollectionChanged -= ApontamentoAlarmeResumido_CollectionChanged;
                            colecaoApontamentoAlarmeResumido.PropertyChanged -= ApontamentoAlarmeResumido_PropertyChanged;

                            colecaoApontamentoAlarmeResumido.Alarmes.CollectionChanged += ApontamentoAlarmeResumido_CollectionChanged;
                            colecaoApontamentoAlarmeResumido.PropertyChanged += ApontamentoAlarmeResumido_PropertyChanged;
                            // The group is drawn after its handlers are attached.
                            CriarApontamentoAlarmeResumido(colecaoApontamentoAlarmeResumido);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // A Remove event usually has no NewItems, which leaves this list empty so that
                    // every removed group gets cleared. A group is skipped only when it appears in
                    // both lists.
                    Collection<ColecaoApontamentoAlarmeResumido> collectionAdd = [];
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoApontamentoAlarmeResumido item in e.NewItems)
                        {
                            collectionAdd.Add(item);
                        }
                    }

                    Collection<ColecaoApontamentoAlarmeResumido> collectionRemove = [];
                    if (e.OldItems != null)
                    {
                        foreach (ColecaoApontamentoAlarmeResumido item in e.OldItems)
                        {
                            collectionRemove.Add(item);
                        }
                    }

                    // Except returns distinct items, so a group listed twice in OldItems is
                    // cleared once. Example: OldItems [A, B, A] with no NewItems gives
                    // collectionAdd empty and clears A, then B.
                    foreach (ColecaoApontamentoAlarmeResumido item in collectionRemove.Except(collectionAdd))
                    {
                        // The layer index is found by the group's Identidade in the pontual
                        // point-layer dictionary, which is the same dictionary the alarm and
                        // pontual telemetry handlers read.
                        ClearSpecificColecaoApontamentoAlarmeResumido(MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary[item.Identidade]);
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    // This is the same point-primitive clear the point-shape reset calls, and it
                    // takes the same argument.
                    ClearPontosPrimitives(true);
                    break;
            }
        }

        /// <summary>
        /// Follows groups of alarm records drawn as point layers. It keeps the same Add, Remove and
        /// Reset flow as the summarised-alarm handler, and Replace and Move are ignored.
        /// </summary>
        private void ColecaoApontamentoAlarme_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoApontamentoAlarme colecaoApontamentoAlarme in e.NewItems)
                        {
                            // Detaching first keeps a single subscription on both the Alarmes list
                            // and the group when a group is added again.
                            colecaoApontamentoAlarme.Alarmes.CollectionChanged -= ApontamentoAlarme_CollectionChanged;
                            colecaoApontamentoAlarme.PropertyChanged -= ApontamentoAlarme_PropertyChanged;

                            colecaoApontamentoAlarme.Alarmes.CollectionChanged += ApontamentoAlarme_CollectionChanged;
                            colecaoApontamentoAlarme.PropertyChanged += ApontamentoAlarme_PropertyChanged;
                            // The group is drawn once its handlers are in place.
                            CriarApontamentoAlarme(colecaoApontamentoAlarme);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // With no NewItems on a removal this list stays empty, so the difference below
                    // yields every removed group.
                    Collection<ColecaoApontamentoAlarme> collectionAdd = [];
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoApontamentoAlarme item in e.NewItems)
                        {
                            collectionAdd.Add(item);
                        }
                    }

                    Collection<ColecaoApontamentoAlarme> collectionRemove = [];
                    if (e.OldItems != null)
                    {
                        foreach (ColecaoApontamentoAlarme item in e.OldItems)
                        {
                            collectionRemove.Add(item);
                        }
                    }

                    // Except removes duplicates, so each distinct removed group is cleared exactly
                    // once.
                    foreach (ColecaoApontamentoAlarme item in collectionRemove.Except(collectionAdd))
                    {
                        // The layer index comes from the pontual point-layer dictionary keyed by
                        // Identidade and is handed to the alarm-specific clear.
                        ClearSpecificColecaoApontamentoAlarme(MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary[item.Identidade]);
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset clears point primitives in the same way as the shape and
                    // summarised-alarm handlers.
                    ClearPontosPrimitives(true);
                    break;
            }
        }

        /// <summary>
        /// Follows pontual telemetry groups drawn as point layers. Only each group's
        /// PropertyChanged is watched. Its Telemetrias list is not watched here, whereas the report
        /// variant below watches it.
        /// </summary>
        private void ColecaoTelemetriaPontual_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaPontual colecaoTelemetriaPontual in e.NewItems)
                        {
                            // Detaching before attaching leaves one PropertyChanged handler on a
                            // group that is added again.
                            colecaoTelemetriaPontual.PropertyChanged -= ColecaoTelemetriaPontual_PropertyChanged;

                            colecaoTelemetriaPontual.PropertyChanged += ColecaoTelemetriaPontual_PropertyChanged;
                            // Draws the group with the same method the report variant uses.
                            CriarTelemetriaPontoal(colecaoTelemetriaPontual);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // NewItems is normally null on removal, so this list is empty and nothing is
                    // excluded.
                    Collection<ColecaoTelemetriaPontual> collectionAdd = [];
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaPontual item in e.NewItems)
                        {
                            collectionAdd.Add(item);
                        }
                    }

                    Collection<ColecaoTelemetriaPontual> collectionRemove = [];
                    if (e.OldItems != null)
                    {
                        foreach (ColecaoTelemetriaPontual item in e.OldItems)
                        {
                            collectionRemove.Add(item);
                        }
                    }

                    // Each distinct removed group is cleared once, even when OldItems repeats it.
                    foreach (ColecaoTelemetriaPontual item in collectionRemove.Except(collectionAdd))
                    {
                        // The point layer to clear is found by the group's Identidade in the
                        // pontual dictionary.
                        ClearSpecificLayerPontos(MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary[item.Identidade]);
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset clears all point primitives through the same call used by the other
                    // point handlers.
                    ClearPontosPrimitives(true);
                    break;
            }
        }

        /// <summary>
        /// Follows intermitente telemetry groups drawn as polyline layers, watching only each
        /// group's PropertyChanged. Replace and Move have no case.
        /// </summary>
        private void ColecaoTelemetriaIntermitente_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaIntermitente colecaoTelemetriaIntermitente in e.NewItems)
                        {
                            // Detach-then-attach keeps a single PropertyChanged handler per group.
                            colecaoTelemetriaIntermitente.PropertyChanged -= TelemetriaIntermitente_PropertyChanged;

                            colecaoTelemetriaIntermitente.PropertyChanged += TelemetriaIntermitente_PropertyChanged;
                            // Draws the group's polyline layer.
                            CriarTelemetriaIntermitente(colecaoTelemetriaIntermitente);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // This list is usually empty on a removal because NewItems is null.
                    Collection<ColecaoTelemetriaIntermitente> collectionAdd = [];
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaIntermitente item in e.NewItems)
                        {
                            collectionAdd.Add(item);
                        }
                    }

                    Collection<ColecaoTelemetriaIntermitente> collectionRemove = [];
                    if (e.OldItems != null)
                    {
                        foreach (ColecaoTelemetriaIntermitente item in e.OldItems)
                        {
                            collectionRemove.Add(item);
                        }
                    }

                    // Except gives each removed group once, so duplicates in OldItems don't clear
                    // twice.
                    foreach (ColecaoTelemetriaIntermitente item in collectionRemove.Except(collectionAdd))
                    {
                        // The polyline layer index is looked up by Identidade in the intermitente
                        // dictionary, which is separate from the point dictionary.
                        ClearSpecificLayerPolyline(MapaComponentMaquina.TelemetriaIntermitenteLayerPolylineIndexDictionary[item.Identidade]);
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset clears the polyline primitives through the same call the line-shape
                    // reset uses.
                    ClearPolyLinePrimitives(true);
                    break;
            }
        }

        /// <summary>
        /// Follows continua telemetry groups drawn as polygon layers, watching only each group's
        /// PropertyChanged. Replace and Move have no case.
        /// </summary>
        private void ColecaoTelemetriaContinuas_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaContinua colecaoTelemetriaContinua in e.NewItems)
                        {
                            // Detaching first leaves one PropertyChanged handler on a group that
                            // is added again.
                            colecaoTelemetriaContinua.PropertyChanged -= TelemetriaContinua_PropertyChanged;

                            colecaoTelemetriaContinua.PropertyChanged += TelemetriaContinua_PropertyChanged;
                            // Draws the group's polygon layer.
                            CriarTelemetriaContinua(colecaoTelemetriaContinua);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // On a removal NewItems is normally null, so no group is excluded from
                    // clearing.
                    Collection<ColecaoTelemetriaContinua> collectionAdd = [];
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaContinua item in e.NewItems)
                        {
                            collectionAdd.Add(item);
                        }
                    }

                    Collection<ColecaoTelemetriaContinua> collectionRemove = [];
                    if (e.OldItems != null)
                    {
                        foreach (ColecaoTelemetriaContinua item in e.OldItems)
                        {
                            collectionRemove.Add(item);
                        }
                    }

                    // Each distinct removed group is cleared once.
                    foreach (ColecaoTelemetriaContinua item in collectionRemove.Except(collectionAdd))
                    {
                        // The polygon layer index comes from the continua dictionary keyed by
                        // Identidade.
                        ClearSpecificLayerPolygon(MapaComponentMaquina.TelemetriaContinuaLayerPolygonIndexDictionary[item.Identidade]);
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    ClearPolygonoPrimitives(true);
                    // Reset clears every polygon primitive, because no other handler here touches
                    // polygons on reset.
                    break;
            }
        }



        /// <summary>
        /// This is the report counterpart of the pontual handler. Besides the group's
        /// PropertyChanged, it also watches the group's Telemetrias list, so changes to single
        /// telemetry entries reach the report handlers.
        /// </summary>
        private void ColecaoTelemetriaPontualRelatorio_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaPontual colecaoTelemetriaPontual in e.NewItems)
                        {
                            // Both report handlers are detached before being attached, so each
                            // list and each group holds one of each.
                            colecaoTelemetriaPontual.Telemetrias.CollectionChanged -= TelemetriasPontoalRelatorio_CollectionChanged;
                            colecaoTelemetriaPontual.PropertyChanged -= ColecaoTelemetriaPontualRelatorio_PropertyChanged;

                            colecaoTelemetriaPontual.Telemetrias.CollectionChanged += TelemetriasPontoalRelatorio_CollectionChanged;
                            colecaoTelemetriaPontual.PropertyChanged += ColecaoTelemetriaPontualRelatorio_PropertyChanged;
                            // The drawing is shared with the non-report pontual handler. Only the
                            // attached handlers differ.
                            CriarTelemetriaPontoal(colecaoTelemetriaPontual);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // NewItems is usually null on a removal, which leaves this list empty.
                    Collection<ColecaoTelemetriaPontual> collectionAdd = [];
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaPontual item in e.NewItems)
                        {
                            collectionAdd.Add(item);
                        }
                    }

                    Collection<ColecaoTelemetriaPontual> collectionRemove = [];
                    if (e.OldItems != null)
                    {
                        foreach (ColecaoTelemetriaPontual item in e.OldItems)
                        {
                            collectionRemove.Add(item);
                        }
                    }

                    // Except yields distinct groups, so each removed group's point layer is
                    // cleared once.
                    foreach (ColecaoTelemetriaPontual item in collectionRemove.Except(collectionAdd))
                    {
                        // Uses the same pontual dictionary and point-layer clear as the non-report
                        // handler.
                        ClearSpecificLayerPontos(MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary[item.Identidade]);
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset clears point primitives just as the non-report pontual handler does.
                    ClearPontosPrimitives(true);
                    break;
            }
        }

        /// <summary>
        /// This is the report counterpart of the intermitente handler. It adds a handler on each
        /// group's Telemetrias list to the group's PropertyChanged handler.
        /// </summary>
        private void ColecaoTelemetriaIntermitenteRelatorio_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaIntermitente colecaoTelemetriaIntermitente in e.NewItems)
                        {
                            // Detaching both before attaching keeps a single list handler and a
                            // single group handler per group.
                            colecaoTelemetriaIntermitente.Telemetrias.CollectionChanged -= TelemetriasIntermitenteRelatorio_CollectionChanged;
                            colecaoTelemetriaIntermitente.PropertyChanged -= TelemetriaIntermitenteRelatorio_PropertyChanged;

                            colecaoTelemetriaIntermitente.Telemetrias.CollectionChanged += TelemetriasIntermitenteRelatorio_CollectionChanged;
                            colecaoTelemetriaIntermitente.PropertyChanged += TelemetriaIntermitenteRelatorio_PropertyChanged;
                            // Drawing goes through the same method as the non-report intermitente
                            // handler.
                            CriarTelemetriaIntermitente(colecaoTelemetriaIntermitente);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // On a removal this list is normally empty because NewItems is null.
                    Collection<ColecaoTelemetriaIntermitente> collectionAdd = [];
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaIntermitente item in e.NewItems)
                        {
                            collectionAdd.Add(item);
                        }
                    }

                    Collection<ColecaoTelemetriaIntermitente> collectionRemove = [];
                    if (e.OldItems != null)
                    {
                        foreach (ColecaoTelemetriaIntermitente item in e.OldItems)
                        {
                            collectionRemove.Add(item);
                        }
                    }

                    // Each distinct removed group is cleared once through its polyline index.
                    foreach (ColecaoTelemetriaIntermitente item in collectionRemove.Except(collectionAdd))
                    {
                        // The index is looked up by Identidade in the intermitente polyline
                        // dictionary.
                        ClearSpecificLayerPolyline(MapaComponentMaquina.TelemetriaIntermitenteLayerPolylineIndexDictionary[item.Identidade]);
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset clears polyline primitives in the same way as the non-report handler.
                    ClearPolyLinePrimitives(true);
                    break;
            }
        }

        /// <summary>
        /// This is the report counterpart of the continua handler. It watches each group's
        /// PropertyChanged and also its Telemetrias list, with one of two list handlers picked per
        /// group.
        /// </summary>
        private void ColecaoTelemetriaContinuasRelatorio_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaContinua colecaoTelemetriaContinua in e.NewItems)
                        {
                            // Detaching first leaves one report PropertyChanged handler on a group
                            // that is added again.
                            colecaoTelemetriaContinua.PropertyChanged -= TelemetriaContinuaRelatorio_PropertyChanged;

                            colecaoTelemetriaContinua.PropertyChanged += TelemetriaContinuaRelatorio_PropertyChanged;
                            // LegendaSecao is read once, at add time. If it changes later, the
                            // list stays with the handler chosen here. Both are detached first, so
                            // a group added again keeps one.
                            colecaoTelemetriaContinua.Telemetrias.CollectionChanged -= TelemetriasContinuasSecaoRelatorio_CollectionChanged;
                            colecaoTelemetriaContinua.Telemetrias.CollectionChanged -= TelemetriasContinuasRelatorio_CollectionChanged;
                            if (colecaoTelemetriaContinua.LegendaSecao)
                            {
                                colecaoTelemetriaContinua.Telemetrias.CollectionChanged += TelemetriasContinuasSecaoRelatorio_CollectionChanged;
                            }
                            else
                            {
                                colecaoTelemetriaContinua.Telemetrias.CollectionChanged += TelemetriasContinuasRelatorio_CollectionChanged;
                            }

                            // The polygon is drawn after the list handler has been chosen and
                            // attached.
                            CriarTelemetriaContinua(colecaoTelemetriaContinua);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // NewItems is usually null on a removal, so this list stays empty.
                    Collection<ColecaoTelemetriaContinua> collectionAdd = [];
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaContinua item in e.NewItems)
                        {
                            collectionAdd.Add(item);
                        }
                    }

                    Collection<ColecaoTelemetriaContinua> collectionRemove = [];
                    if (e.OldItems != null)
                    {
                        foreach (ColecaoTelemetriaContinua item in e.OldItems)
                        {
                            collectionRemove.Add(item);
                        }
                    }

                    // Except gives each removed group once, whichever list handler it was given.
                    foreach (ColecaoTelemetriaContinua item in collectionRemove.Except(collectionAdd))
                    {
                        // The polygon layer index comes from the continua dictionary keyed by
                        // Identidade.
                        ClearSpecificLayerPolygon(MapaComponentMaquina.TelemetriaContinuaLayerPolygonIndexDictionary[item.Identidade]);
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset clears polygon primitives just as the non-report continua handler
                    // does.
                    ClearPolygonoPrimitives(true);
                    break;
            }
        }
        #endregion

    }
}
