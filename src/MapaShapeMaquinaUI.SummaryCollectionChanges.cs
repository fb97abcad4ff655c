/*
 * Keeps the machine map's drawn primitives in step with observable telemetry and alarm collections
 * by reacting to their CollectionChanged events. Handlers for outer collections of summarized
 * groups subscribe to each added group, create its drawing, and on removal clear the layer slot
 * found by the group's Identidade in an index dictionary on MapaComponentMaquina. The report
 * variants also subscribe to each group's inner Telemetrias list. Handlers for item lists pass
 * newly added items in one batch to an AddTo method on MapaComponentMaquina, but only when the
 * first item has the exact expected type and the target layer already holds entries. When an
 * owning collection property is null, the matching primitives are cleared whatever the action, and
 * most item-list handlers ignore Remove, Replace, Move and Reset.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados;


namespace Solribex.Presentation.View.Components.Avalonia.Maquina
{
    public partial class MapaShapeMaquinaUI : MapaShapeUI
    {
        /// <summary>
        /// Reacts to changes in the outer collection of summarized intermittent groups. Add wires
        /// up and draws each group, Remove clears the polyline-array slot of each group that left,
        /// and Reset clears every polyline-array primitive at once. Replace and Move fall to
        /// default and leave the map unchanged.
        /// </summary>
        private void ColecaoTelemetriaIntermitenteResumida_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // A null NewItems means nothing is subscribed or drawn.
                    if (e.NewItems != null)
                    {
                        // The typed foreach casts each element, so an element of another type
                        // throws InvalidCastException and the elements after it are not handled.
                        foreach (ColecaoTelemetriaIntermitenteResumida newItem in e.NewItems)
                        {
                            // Detaching before attaching keeps at most one subscription of this
                            // handler per group, so a group that is added twice does not raise its
                            // property handler twice. Removing a handler that was never attached
                            // does nothing.
                            newItem.PropertyChanged -= TelemetriaIntermitenteResumida_PropertyChanged;
                            newItem.PropertyChanged += TelemetriaIntermitenteResumida_PropertyChanged;
                            // The drawing is created after the subscription, so later property
                            // changes of an already drawn group reach the property handler.
                            CriarTelemetriaIntermitenteResumida(newItem);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Items listed as new are gathered so they can be excluded from the clearing
                    // below. For an ordinary Remove event NewItems is null, so this stays empty
                    // and every removed group is cleared.
                    Collection<ColecaoTelemetriaIntermitenteResumida> newColecaoTelemetriaIntermitenteResumida = new();
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaIntermitenteResumida residual in e.NewItems)
                        {
                            newColecaoTelemetriaIntermitenteResumida.Add(residual);
                        }
                    }
                    Collection<ColecaoTelemetriaIntermitenteResumida> oldColecaoTelemetriaIntermitenteResumida = new();
                    // OldItems holds the groups that left the collection; a null value leaves the
                    // list empty, and nothing is cleared.
                    if (e.OldItems != null)
                    {
                        foreach (ColecaoTelemetriaIntermitenteResumida residual in e.OldItems)
                        {
                            oldColecaoTelemetriaIntermitenteResumida.Add(residual);
                        }
                    }
                    // Except yields each distinct old group that is not in the new list, using
                    // default equality, so a group listed twice in OldItems is cleared only once.
                    // Example: OldItems {A, B, A} with NewItems null yields A then B.
                    foreach (ColecaoTelemetriaIntermitenteResumida Telemetria in oldColecaoTelemetriaIntermitenteResumida.Except(newColecaoTelemetriaIntermitenteResumida))
                    {
                        // The indexer throws KeyNotFoundException when the group's Identidade has
                        // no entry, so a group can only be removed cleanly after its slot has been
                        // recorded in this dictionary.
                        ClearSpecificLayerPolylineArray(MapaComponentMaquina.TelemetriaIntermitenteResumidaLayerPolylineArrayIndexDictionary[Telemetria.Identidade]);
                    }
                    break;
                // Reset event args carry no OldItems, so individual slots cannot be looked up; the
                // whole polyline-array set is cleared instead.
                case NotifyCollectionChangedAction.Reset:
                    ClearPolylinesArrayPrimitives(true);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Same flow as the intermittent handler above, but for summarized continuous groups, whose
        /// drawings live in the summarized polygon layer and are indexed by
        /// TelemetriaContinuaResumidaLayerPolygonResumidoIndexDictionary.
        /// </summary>
        private void ColecaoTelemetriaContinuaResumida_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaContinuaResumida newItem in e.NewItems)
                        {
                            // The same detach-then-attach pattern, so a repeated add leaves one
                            // PropertyChanged subscription per group.
                            newItem.PropertyChanged -= TelemetriaContinuaResumida_PropertyChanged;
                            newItem.PropertyChanged += TelemetriaContinuaResumida_PropertyChanged;
                            CriarTelemetriaContinuaResumida(newItem);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Stays empty for a normal Remove because NewItems is null then, so all
                    // removed groups pass the Except below.
                    Collection<ColecaoTelemetriaContinuaResumida> newColecaoTelemetriaContinuaResumida = new();
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaContinuaResumida residual in e.NewItems)
                        {
                            newColecaoTelemetriaContinuaResumida.Add(residual);
                        }
                    }
                    Collection<ColecaoTelemetriaContinuaResumida> oldColecaoTelemetriaContinuaResumida = new();
                    if (e.OldItems != null)
                    {
                        foreach (ColecaoTelemetriaContinuaResumida residual in e.OldItems)
                        {
                            oldColecaoTelemetriaContinuaResumida.Add(residual);
                        }
                    }
                    // Except removes duplicates, so each distinct removed group clears its polygon
                    // slot exactly once.
                    foreach (ColecaoTelemetriaContinuaResumida Telemetria in oldColecaoTelemetriaContinuaResumida.Except(newColecaoTelemetriaContinuaResumida))
                    {
                        // The lookup throws if the group's Identidade was never indexed, which
                        // stops the loop part way through.
                        ClearSpecificLayerPolygonResumido(MapaComponentMaquina.TelemetriaContinuaResumidaLayerPolygonResumidoIndexDictionary[Telemetria.Identidade]);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A Reset gives no list of removed groups, so all summarized polygon
                    // primitives are cleared.
                    ClearPolygonArrayPrimitives(true);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Forwards newly added alarm records to the map's point layer. While
        /// ColecaoDeColecaoApontamentoAlarme is null, any event empties the point primitives,
        /// whatever its action.
        /// </summary>
        private void ApontamentoAlarme_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (ColecaoDeColecaoApontamentoAlarme == null)
            {
                MapaComponentMaquina.ClearPontosPrimitives(true);
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // Empty or null NewItems leaves the map unchanged.
                        IList? NewItems_Pontos = e.NewItems;
                        if (NewItems_Pontos != null && NewItems_Pontos.Count > 0)
                        {
                            // Only the first item's runtime type is checked, and GetType equality
                            // excludes subclasses. When it matches, Cast converts every item
                            // lazily, so a later item of another type throws only when
                            // AddToApontamentoAlarme enumerates the sequence.
                            if (e.NewItems[0]?.GetType() == typeof(ApontamentoAlarme))
                            {
                                // The batch is forwarded only when the point layer already has
                                // entries; when the layer is empty, the added items are not drawn
                                // by this handler.
                                if (MapaComponentMaquina.LayerPrimitiveKdTree.LayerPontos.Count > 0)
                                {
                                    MapaComponentMaquina.AddToApontamentoAlarme(e.NewItems.Cast<ApontamentoAlarme>());
                                }
                            }
                        }
                        break;
                    // Remove, Replace, Move and Reset leave the drawn points as they are.
                    case NotifyCollectionChangedAction.Remove:
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Same pattern as the alarm handler, for individual point telemetries of a report: a null
        /// ColecaoDeColecaoTelemetriaPontualResumida...
        /// </summary>
        private void TelemetriasPontoalRelatorio_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // A null report collection clears the point primitives, whatever kind of change was
            // raised.
            if (ColecaoDeColecaoTelemetriaPontualRelatorio == null)
            {
                MapaComponentMaquina.ClearPontosPrimitives(true);
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        IList? NewItems_Pontos = e.NewItems;
                        if (NewItems_Pontos != null && NewItems_Pontos.Count > 0)
                        {
                            // The exact type TelemetriaPontual is required of the first item; an
                            // item list whose first element is a subclass is skipped entirely.
                            if (e.NewItems[0]?.GetType() == typeof(TelemetriaPontual))
                            {
                                // This shares the point layer and its non-empty guard with the
                                // alarm handler, so both kinds of records draw only after the
                                // layer holds entries.
                                if (MapaComponentMaquina.LayerPrimitiveKdTree.LayerPontos.Count > 0)
                                {
                                    MapaComponentMaquina.AddToTelemetriaPontoal(e.NewItems.Cast<TelemetriaPontual>());
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Intermittent telemetries of a report go to the polyline layer. A null
        /// ColecaoDeColecaoTelemetriaIntermitenteRelatorio clears the polyline primitives.
        /// </summary>
        private void TelemetriasIntermitenteRelatorio_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (ColecaoDeColecaoTelemetriaIntermitenteRelatorio == null)
            {
                MapaComponentMaquina.ClearPolyLinePrimitives(true);
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        IList? NewItems_Pontos = e.NewItems;
                        if (NewItems_Pontos != null && NewItems_Pontos.Count > 0)
                        {
                            if (e.NewItems[0]?.GetType() == typeof(TelemetriaIntermitente))
                            {
                                // The guard looks at LayerPolyLine, not the polyline-array layer
                                // used by the summarized handlers, so the two sets fill
                                // independently.
                                if (MapaComponentMaquina.LayerPrimitiveKdTree.LayerPolyLine.Count > 0)
                                {
                                    MapaComponentMaquina.AddToTelemetriaIntermitente(e.NewItems.Cast<TelemetriaIntermitente>());
                                }
                            }
                        }
                        break;
                    // Only Add changes the map; every other action is ignored.
                    case NotifyCollectionChangedAction.Remove:
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Handles continuous telemetry by section. It checks the same
        /// ColecaoDeColecaoTelemetriaContinuaRelatorio and polygon layer as the next handler, but
        /// passes the added geometries to AddToTelemetriaContinuaPorSecao instead of
        /// AddToTelemetriaContinua.
        /// </summary>
        private void TelemetriasContinuasSecaoRelatorio_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (ColecaoDeColecaoTelemetriaContinuaRelatorio == null)
            {
                // A null collection clears the polygon primitives, which also removes what the
                // other continuous handler drew, because both use the same layer.
                MapaComponentMaquina.ClearPolygonoPrimitives(true);
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        IList? NewItems_Pontos = e.NewItems;
                        if (NewItems_Pontos != null && NewItems_Pontos.Count > 0)
                        {
                            // Items must be exactly TelemetriaContinuaGeometria, judged by the
                            // first item alone.
                            if (e.NewItems[0]?.GetType() == typeof(TelemetriaContinuaGeometria))
                            {
                                if (MapaComponentMaquina.LayerPrimitiveKdTree.LayerPolygono.Count > 0)
                                {
                                    MapaComponentMaquina.AddToTelemetriaContinuaPorSecao(e.NewItems.Cast<TelemetriaContinuaGeometria>());
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// The plain continuous counterpart of the section handler above. It has the same null
        /// guard, type check and polygon layer guard, and only the AddTo method it calls differs.
        /// </summary>
        private void TelemetriasContinuasRelatorio_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (ColecaoDeColecaoTelemetriaContinuaRelatorio == null)
            {
                MapaComponentMaquina.ClearPolygonoPrimitives(true);
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        IList? NewItems_Pontos = e.NewItems;
                        if (NewItems_Pontos != null && NewItems_Pontos.Count > 0)
                        {
                            if (e.NewItems[0]?.GetType() == typeof(TelemetriaContinuaGeometria))
                            {
                                // Geometries are forwarded only after the polygon layer holds
                                // entries.
                                if (MapaComponentMaquina.LayerPrimitiveKdTree.LayerPolygono.Count > 0)
                                {
                                    MapaComponentMaquina.AddToTelemetriaContinua(e.NewItems.Cast<TelemetriaContinuaGeometria>());
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        break;
                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// Report variant for summarized point groups. Besides PropertyChanged, it subscribes to
        /// each group's inner Telemetrias collection, so changes inside a group reach the report
        /// handlers too. Removed groups clear their slot in the point-array layer, and Reset clears
        /// the whole point-array set.
        /// </summary>
        private void ColecaoTelemetriaPontualResumidaRelatorio_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        // The typed foreach casts each added element to
                        // ColecaoTelemetriaPontualResumida and throws on any other type.
                        foreach (ColecaoTelemetriaPontualResumida newItem in e.NewItems)
                        {
                            // Both subscriptions are removed before they are added again, so
                            // re-adding a group cannot attach either handler twice.
                            newItem.Telemetrias.CollectionChanged -= TelemetriaPontualResumidaRelatorio_CollectionChanged;
                            newItem.PropertyChanged -= TelemetriaPontualResumidaRelatorio_PropertyChanged;
                            newItem.Telemetrias.CollectionChanged += TelemetriaPontualResumidaRelatorio_CollectionChanged;
                            newItem.PropertyChanged += TelemetriaPontualResumidaRelatorio_PropertyChanged;
                            // The group is drawn after both subscriptions are in place.
                            CriarTelemetriaPontualResumida(newItem);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // NewItems is null for an ordinary Remove, so this list normally stays empty
                    // and all removed groups are cleared.
                    Collection<ColecaoTelemetriaPontualResumida> newColecaoTelemetriaPontualResumida = new();
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaPontualResumida residual in e.NewItems)
                        {
                            newColecaoTelemetriaPontualResumida.Add(residual);
                        }
                    }
                    Collection<ColecaoTelemetriaPontualResumida> oldColecaoTelemetriaPontualResumida = new();
                    if (e.OldItems != null)
                    {
                        foreach (ColecaoTelemetriaPontualResumida residual in e.OldItems)
                        {
                            oldColecaoTelemetriaPontualResumida.Add(residual);
                        }
                    }
                    // Except yields each distinct removed group once. Example: OldItems {P, P}
                    // yields only P, so its slot is cleared a single time.
                    foreach (ColecaoTelemetriaPontualResumida Telemetria in oldColecaoTelemetriaPontualResumida.Except(newColecaoTelemetriaPontualResumida))
                    {
                        // TelemetriaPontualResumidaLayerPontosArrayIndexDictionary maps the
                        // group's Identidade to its slot; a missing key throws
                        // KeyNotFoundException.
                        ClearSpecificLayerPontosArray(MapaComponentMaquina.TelemetriaPontualResumidaLayerPontosArrayIndexDictionary[Telemetria.Identidade]);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // The point-array primitives are cleared in bulk because Reset carries no
                    // removed items.
                    ClearPontosArrayPrimitives(true);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Report counterpart of the first handler. It draws and clears through the same
        /// CriarTelemetriaIntermitenteResumida call and the same polyline-array index dictionary,
        /// but it also watches each group's Telemetrias list and uses the report property handler.
        /// </summary>
        private void ColecaoTelemetriaIntermitenteResumidaRelatorio_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaIntermitenteResumida newItem in e.NewItems)
                        {
                            // Detaching both handlers first prevents duplicate subscriptions when
                            // a group is added again.
                            newItem.Telemetrias.CollectionChanged -= TelemetriaIntermitenteResumidaRelatorio_CollectionChanged;
                            newItem.PropertyChanged -= TelemetriaIntermitenteResumidaRelatorio_PropertyChanged;
                            newItem.Telemetrias.CollectionChanged += TelemetriaIntermitenteResumidaRelatorio_CollectionChanged;
                            newItem.PropertyChanged += TelemetriaIntermitenteResumidaRelatorio_PropertyChanged;
                            // The drawing is created once per add, after the subscriptions are
                            // attached.
                            CriarTelemetriaIntermitenteResumida(newItem);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    Collection<ColecaoTelemetriaIntermitenteResumida> newColecaoTelemetriaIntermitenteResumida = new();
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaIntermitenteResumida residual in e.NewItems)
                        {
                            newColecaoTelemetriaIntermitenteResumida.Add(residual);
                        }
                    }
                    Collection<ColecaoTelemetriaIntermitenteResumida> oldColecaoTelemetriaIntermitenteResumida = new();
                    if (e.OldItems != null)
                    {
                        foreach (ColecaoTelemetriaIntermitenteResumida residual in e.OldItems)
                        {
                            oldColecaoTelemetriaIntermitenteResumida.Add(residual);
                        }
                    }
                    // Each distinct group leaving the collection, and not also listed as new, has
                    // its polyline slot cleared.
                    foreach (ColecaoTelemetriaIntermitenteResumida Telemetria in oldColecaoTelemetriaIntermitenteResumida.Except(newColecaoTelemetriaIntermitenteResumida))
                    {
                        // The lookup requires the group's Identidade to be indexed already;
                        // otherwise the indexer throws and the remaining groups are not cleared.
                        ClearSpecificLayerPolylineArray(MapaComponentMaquina.TelemetriaIntermitenteResumidaLayerPolylineArrayIndexDictionary[Telemetria.Identidade]);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A Reset clears every polyline-array primitive, including any drawn through
                    // the non-report handler, because both clear the same set.
                    ClearPolylinesArrayPrimitives(true);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Report counterpart of the summarized continuous handler. It uses the same creation call
        /// and polygon index dictionary, plus subscriptions to each group's Telemetrias list and
        /// the report property handler.
        /// </summary>
        private void ColecaoTelemetriaContinuaResumidaRelatorio_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaContinuaResumida newItem in e.NewItems)
                        {
                            // The detach-then-attach order keeps exactly one subscription of each
                            // handler per group.
                            newItem.Telemetrias.CollectionChanged -= TelemetriaContinuaResumidaRelatorio_CollectionChanged;
                            newItem.PropertyChanged -= TelemetriaContinuaResumidaRelatorio_PropertyChanged;
                            newItem.Telemetrias.CollectionChanged += TelemetriaContinuaResumidaRelatorio_CollectionChanged;
                            newItem.PropertyChanged += TelemetriaContinuaResumidaRelatorio_PropertyChanged;
                            CriarTelemetriaContinuaResumida(newItem);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    Collection<ColecaoTelemetriaContinuaResumida> newColecaoTelemetriaContinuaResumida = new();
                    if (e.NewItems != null)
                    {
                        foreach (ColecaoTelemetriaContinuaResumida residual in e.NewItems)
                        {
                            newColecaoTelemetriaContinuaResumida.Add(residual);
                        }
                    }
                    Collection<ColecaoTelemetriaContinuaResumida> oldColecaoTelemetriaContinuaResumida = new();
                    if (e.OldItems != null)
                    {
                        foreach (ColecaoTelemetriaContinuaResumida residual in e.OldItems)
                        {
                            oldColecaoTelemetriaContinuaResumida.Add(residual);
                        }
                    }
                    // Except leaves out groups that are also in NewItems and duplicates, so each
                    // slot is cleared at most once per event.
                    foreach (ColecaoTelemetriaContinuaResumida Telemetria in oldColecaoTelemetriaContinuaResumida.Except(newColecaoTelemetriaContinuaResumida))
                    {
                        // The slot index comes from the group's Identidade; a missing key throws.
                        ClearSpecificLayerPolygonResumido(MapaComponentMaquina.TelemetriaContinuaResumidaLayerPolygonResumidoIndexDictionary[Telemetria.Identidade]);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A Reset gives no removed groups, so all summarized polygon primitives are
                    // cleared.
                    ClearPolygonArrayPrimitives(true);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Forwards summarized alarm records to the point layer, like the full alarm handler. A
        /// null ColecaoDeColecaoApontamentoAlarmeResumido clears the point primitives, whatever the
        /// action.
        /// </summary>
        private void ApontamentoAlarmeResumido_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (ColecaoDeColecaoApontamentoAlarmeResumido == null)
            {
                MapaComponentMaquina.ClearPontosPrimitives(true);
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        IList? NewItems_Pontos = e.NewItems;
                        if (NewItems_Pontos != null && NewItems_Pontos.Count > 0)
                        {
                            // Only the first item's exact type is tested; Cast then assumes every
                            // item is ApontamentoAlarmeResumido.
                            if (e.NewItems[0]?.GetType() == typeof(ApontamentoAlarmeResumido))
                            {
                                // Nothing is forwarded while the point layer is empty.
                                if (MapaComponentMaquina.LayerPrimitiveKdTree.LayerPontos.Count > 0)
                                {
                                    MapaComponentMaquina.AddToApontamentoAlarmeResumido(e.NewItems.Cast<ApontamentoAlarmeResumido>());
                                }
                            }
                        }
                        break;
                    // Removals and other non-Add actions do not touch the drawn points.
                    case NotifyCollectionChangedAction.Remove:
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Keeps the flag images in step with summarized alarm records. A null Bandeiras clears all
        /// base images, and Add places one flag per record through AddBandeira. Reset clears all
        /// images because Reset args give no removed items, while Remove, Replace and Move leave
        /// the images untouched.
        /// </summary>
        private void BandeirasAlarmes_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (Bandeiras == null)
            {
                base.ClearAllImages();
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            // Unlike the point handlers, there is no first-item type check or
                            // layer guard: every added element is cast to
                            // ApontamentoAlarmeResumido, and one of another type throws
                            // InvalidCastException.
                            foreach (ApontamentoAlarmeResumido newItem in e.NewItems)
                            {
                                AddBandeira(newItem);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // Clears every image held by the base map, not only flags.
                        base.ClearAllImages();
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Handles changes to an inner list of summarized point telemetries. If
        /// ColecaoDeColecaoTelemetriaPontualResumida is null, the point-array primitives are
        /// cleared. Otherwise only Add is acted on, and the batch is forwarded to the map
        /// component.
        /// </summary>
        private void TelemetriaPontualResumida_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (ColecaoDeColecaoTelemetriaPontualResumida == null)
            {
                MapaComponentMaquina.ClearPontosArrayPrimitives(true);
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        IList? NewItems_Pontos = e.NewItems;
                        if (NewItems_Pontos != null && NewItems_Pontos.Count > 0)
                        {
                            // Only the first item's exact type is checked before all items are
                            // cast to TelemetriaPontualResumida.
                            if (e.NewItems[0]?.GetType() == typeof(TelemetriaPontualResumida))
                            {
                                // The point-array layer must already hold entries; otherwise the
                                // added telemetries are not forwarded.
                                if (MapaComponentMaquina.LayerPrimitiveKdTree.LayerPontosArray.Count > 0)
                                {
                                    MapaComponentMaquina.AddToTelemetriaPontualResumida(e.NewItems.Cast<TelemetriaPontualResumida>());
                                }
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Inner-list handler for summarized intermittent telemetries. A null
        /// ColecaoDeColecaoTelemetriaIntermitenteResumida clears the polyline-array primitives, and
        /// added items go to AddTelemetriaIntermitenteResumida.
        /// </summary>
        private void TelemetriaIntermitenteResumida_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (ColecaoDeColecaoTelemetriaIntermitenteResumida == null)
            {
                MapaComponentMaquina.ClearPolylinesArrayPrimitives(true);
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        IList? NewItems_Pontos = e.NewItems;
                        if (NewItems_Pontos != null && NewItems_Pontos.Count > 0)
                        {

                            // The exact-type test on the first item decides for the whole batch;
                            // subclasses of TelemetriaIntermitenteResumida do not match.
                            if (e.NewItems[0]?.GetType() == typeof(TelemetriaIntermitenteResumida))
                            {
                                // The batch is forwarded only when LayerPolylineArray is
                                // non-empty.
                                if (MapaComponentMaquina.LayerPrimitiveKdTree.LayerPolylineArray.Count > 0)
                                {
                                    MapaComponentMaquina.AddTelemetriaIntermitenteResumida(e.NewItems.Cast<TelemetriaIntermitenteResumida>());
                                }
                            }
                        }
                        break;
                    // Removals from an inner list do not clear anything here; slots are cleared
                    // only when a whole group leaves the outer collection.
                    case NotifyCollectionChangedAction.Remove:
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Inner-list handler for summarized continuous telemetries. A null
        /// ColecaoDeColecaoTelemetriaContinuaResumida clears the summarized polygon primitives, and
        /// added geometries go to AddTelemetriaContinuaResumida.
        /// </summary>
        private void TelemetriaContinuaResumida_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (ColecaoDeColecaoTelemetriaContinuaResumida == null)
            {
                MapaComponentMaquina.ClearPolygonArrayPrimitives(true);
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        IList? NewItems_Pontos = e.NewItems;
                        if (NewItems_Pontos != null && NewItems_Pontos.Count > 0)
                        {
                            // The first item must be exactly TelemetriaContinuaResumidaGeometria;
                            // Cast then converts the rest lazily and throws on a mismatch when
                            // enumerated.
                            if (e.NewItems[0]?.GetType() == typeof(TelemetriaContinuaResumidaGeometria))
                            {
                                // Nothing is forwarded while the summarized polygon layer is
                                // empty.
                                if (MapaComponentMaquina.LayerPrimitiveKdTree.LayerPolygonResumido.Count > 0)
                                {
                                    MapaComponentMaquina.AddTelemetriaContinuaResumida(e.NewItems.Cast<TelemetriaContinuaResumidaGeometria>());
                                }
                            }
                        }
                        break;
                    // Remove, Replace, Move and Reset on an inner list leave the polygons
                    // unchanged.
                    case NotifyCollectionChangedAction.Remove:
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
