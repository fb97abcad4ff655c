/*
 * Reacts to a new value on the map control's collection-of-collections properties by moving event
 * subscriptions from the outgoing collection to the incoming one and redrawing the matching map
 * content. Each static handler receives the control and the change args and swaps the outer
 * CollectionChanged handler. It then walks the old items to detach, and the new items to attach,
 * per-item handlers: inner Telemetrias or Alarmes CollectionChanged, PropertyChanged, or both. The
 * layer handlers then empty the old items' layers through ClearLayers, using a layer-specific
 * index dictionary and clear delegate. Finally they either clear the layer's primitives when the
 * property is now null or call the matching Criar method for each item, while the flags handler
 * clears and re-adds images instead.
 */
namespace Solribex.Presentation.View.Components.Avalonia.Maquina;

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using global::Avalonia;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;

public partial class MapaShapeMaquinaUI : MapaShapeUI
{
    /// <summary>
    /// Runs when the intermittent report property gets a new value. e.OldValue and e.NewValue are
    /// cast directly, so null passes through as null, but any value that is not an
    /// ObservableCollection of ColecaoTelemetriaIntermitente throws InvalidCastException.
    /// </summary>
    private static void ColecaoDeColecaoTelemetriaIntermitenteRelatorioPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
    {
        var newCollection = (ObservableCollection<ColecaoTelemetriaIntermitente>)e.NewValue;
        var oldCollection = (ObservableCollection<ColecaoTelemetriaIntermitente>)e.OldValue;

        // The type pattern is false for null, so a change from null to a collection only
        // subscribes and a change to null only unsubscribes. Detaching the outer handler first
        // means edits to the outgoing collection stop reaching this control.
        if (oldCollection is INotifyCollectionChanged oldNotify)
            oldNotify.CollectionChanged -= mapaShapeMaquinaUi.ColecaoTelemetriaIntermitenteRelatorio_CollectionChanged;
        if (newCollection is INotifyCollectionChanged newNotify)
            newNotify.CollectionChanged += mapaShapeMaquinaUi.ColecaoTelemetriaIntermitenteRelatorio_CollectionChanged;

        // Every old item is detached with the same two handlers the loop below attaches, so a
        // replaced item no longer drives redraws. A null item would throw NullReferenceException,
        // and the hard cast requires Telemetrias to implement INotifyCollectionChanged.
        if (oldCollection != null)
            foreach (var colecao in oldCollection)
            {
                ((INotifyCollectionChanged)colecao.Telemetrias).CollectionChanged -=
                    mapaShapeMaquinaUi.TelemetriasIntermitenteRelatorio_CollectionChanged;

                colecao.PropertyChanged -= mapaShapeMaquinaUi.TelemetriaIntermitenteRelatorio_PropertyChanged;
            }

        // Items present at assignment get their handlers here; items added later are left to the
        // outer CollectionChanged handler attached above.
        if (newCollection != null)
            foreach (var colecao in newCollection)
            {
                ((INotifyCollectionChanged)colecao.Telemetrias).CollectionChanged +=
                    mapaShapeMaquinaUi.TelemetriasIntermitenteRelatorio_CollectionChanged;

                colecao.PropertyChanged += mapaShapeMaquinaUi.TelemetriaIntermitenteRelatorio_PropertyChanged;
            }

        // The old collection's layers are emptied before the new one is drawn.
        mapaShapeMaquinaUi.ClearLayers(oldCollection, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaIntermitenteLayerPolylineIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPolyline);

        // Reads the property rather than newCollection; by the time this callback runs it already
        // holds e.NewValue. An empty collection takes the else branch and draws nothing, so only
        // the old items' layers are cleared.
        if (mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaIntermitenteRelatorio == null)
        {
            mapaShapeMaquinaUi.MapaComponentMaquina.ClearPolyLinePrimitives(true);
        }
        else
        {
            // Example: replacing items A and B with C, D and E detaches A and B, clears their
            // layers, then calls CriarTelemetriaIntermitente three times, once per new item in
            // collection order. The variable named telemetria holds a whole
            // ColecaoTelemetriaIntermitente.
            foreach (var telemetria in mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaIntermitenteRelatorio)
            {
                mapaShapeMaquinaUi.CriarTelemetriaIntermitente(telemetria);
            }
        }
    }

    /// <summary>
    /// Follows the same sequence as the intermittent report handler, for continuous report data,
    /// with the inner handler chosen per item by LegendaSecao.
    /// </summary>
    private static void ColecaoDeColecaoTelemetriaContinuaRelatorioPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
    {
        var newCollection = (ObservableCollection<ColecaoTelemetriaContinua>)e.NewValue;
        var oldCollection = (ObservableCollection<ColecaoTelemetriaContinua>)e.OldValue;

        if (oldCollection is INotifyCollectionChanged oldNotify)
            oldNotify.CollectionChanged -= mapaShapeMaquinaUi.ColecaoTelemetriaContinuasRelatorio_CollectionChanged;
        if (newCollection is INotifyCollectionChanged newNotify)
            newNotify.CollectionChanged += mapaShapeMaquinaUi.ColecaoTelemetriaContinuasRelatorio_CollectionChanged;

        if (oldCollection != null)
            foreach (var colecao in oldCollection)
            {
                // Detaching tests LegendaSecao the same way attaching did, so the handler removed
                // is the one matching the flag's current value. The flag must read the same as
                // when the item was attached for that subscription to be the one removed.
                if (colecao.LegendaSecao)
                    ((INotifyCollectionChanged)colecao.Telemetrias).CollectionChanged -= mapaShapeMaquinaUi.TelemetriasContinuasSecaoRelatorio_CollectionChanged;
                else
                    ((INotifyCollectionChanged)colecao.Telemetrias).CollectionChanged -= mapaShapeMaquinaUi.TelemetriasContinuasRelatorio_CollectionChanged;

                colecao.PropertyChanged -= mapaShapeMaquinaUi.TelemetriaContinuaRelatorio_PropertyChanged;
            }

        if (newCollection != null)
            foreach (var colecao in newCollection)
            {
                // Items with LegendaSecao set get the section inner handler and all others the
                // plain continuous one. Both kinds share the single PropertyChanged handler
                // attached just after.
                if (colecao.LegendaSecao)
                    ((INotifyCollectionChanged)colecao.Telemetrias).CollectionChanged += mapaShapeMaquinaUi.TelemetriasContinuasSecaoRelatorio_CollectionChanged;
                else
                    ((INotifyCollectionChanged)colecao.Telemetrias).CollectionChanged += mapaShapeMaquinaUi.TelemetriasContinuasRelatorio_CollectionChanged;

                colecao.PropertyChanged += mapaShapeMaquinaUi.TelemetriaContinuaRelatorio_PropertyChanged;
            }

        // The old collection's layers are emptied before the new one is drawn.
        mapaShapeMaquinaUi.ClearLayers(oldCollection, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaContinuaLayerPolygonIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPolygon);

        // A null value clears the polygon primitives; otherwise each item is passed to
        // CriarTelemetriaContinua in collection order.
        if (mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaContinuaRelatorio == null)
        {
            mapaShapeMaquinaUi.MapaComponentMaquina.ClearPolygonoPrimitives(true);
        }
        else
        {
            foreach (var telemetria in mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaContinuaRelatorio)
            {
                mapaShapeMaquinaUi.CriarTelemetriaContinua(telemetria);
            }
        }
    }

    /// <summary>
    /// Summarised alarm entries are tracked only through their Alarmes collections; unlike the
    /// telemetry handlers, no PropertyChanged handler is attached to the items themselves.
    /// </summary>
    private static void ColecaoDeColecaoApontamentoAlarmeResumidoPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
    {
        var newCollection = (ObservableCollection<ColecaoApontamentoAlarmeResumido>)e.NewValue;
        var oldCollection = (ObservableCollection<ColecaoApontamentoAlarmeResumido>)e.OldValue;

        if (oldCollection is INotifyCollectionChanged oldNotify)
            oldNotify.CollectionChanged -= mapaShapeMaquinaUi.ColecaoApontamentoAlarmeResumido_CollectionChanged;
        if (newCollection is INotifyCollectionChanged newNotify)
            newNotify.CollectionChanged += mapaShapeMaquinaUi.ColecaoApontamentoAlarmeResumido_CollectionChanged;

        // The hard cast requires each item's Alarmes to implement INotifyCollectionChanged, and a
        // null item would throw before any later step runs.
        if (oldCollection != null)
            foreach (var colecao in oldCollection)
            {
                ((INotifyCollectionChanged)colecao.Alarmes).CollectionChanged -= mapaShapeMaquinaUi.ApontamentoAlarmeResumido_CollectionChanged;
            }

        if (newCollection != null)
            foreach (var colecao in newCollection)
            {
                ((INotifyCollectionChanged)colecao.Alarmes).CollectionChanged += mapaShapeMaquinaUi.ApontamentoAlarmeResumido_CollectionChanged;
            }

        // The old collection's layers are emptied before the new one is drawn.
        mapaShapeMaquinaUi.ClearLayers(oldCollection, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPontos);

        // A null value clears the point primitives; otherwise CriarApontamentoAlarmeResumido draws
        // each collection in order.
        if (mapaShapeMaquinaUi.ColecaoDeColecaoApontamentoAlarmeResumido == null)
        {
            mapaShapeMaquinaUi.MapaComponentMaquina.ClearPontosPrimitives(true);
        }
        else
        {
            foreach (var colecao in mapaShapeMaquinaUi.ColecaoDeColecaoApontamentoAlarmeResumido)
            {
                mapaShapeMaquinaUi.CriarApontamentoAlarmeResumido(colecao);
            }
        }
    }

    /// <summary>
    /// The flags property holds the same element type as the summarised alarm property but uses its
    /// own pair of handlers. Assigning one collection to both properties therefore attaches both
    /// pairs, and each property's handlers are detached independently.
    /// </summary>
    private static void BandeirasPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
    {
        var newCollection = (ObservableCollection<ColecaoApontamentoAlarmeResumido>)e.NewValue;
        var oldCollection = (ObservableCollection<ColecaoApontamentoAlarmeResumido>)e.OldValue;

        if (oldCollection is INotifyCollectionChanged oldNotify)
            oldNotify.CollectionChanged -= mapaShapeMaquinaUi.Bandeiras_CollectionChanged;
        if (newCollection is INotifyCollectionChanged newNotify)
            newNotify.CollectionChanged += mapaShapeMaquinaUi.Bandeiras_CollectionChanged;

        // The old flag collections lose their Alarmes handler so that later alarm edits there no
        // longer reach this control.
        if (oldCollection != null)
            foreach (var colecao in oldCollection)
            {
                ((INotifyCollectionChanged)colecao.Alarmes).CollectionChanged -= mapaShapeMaquinaUi.BandeirasAlarmes_CollectionChanged;
            }

        if (newCollection != null)
            foreach (var colecao in newCollection)
            {
                ((INotifyCollectionChanged)colecao.Alarmes).CollectionChanged += mapaShapeMaquinaUi.BandeirasAlarmes_CollectionChanged;
            }

        // What gets drawn comes from Bandeiras, which holds the same value as e.NewValue.
        if (mapaShapeMaquinaUi.Bandeiras == null)
        {
            // ClearAllImages runs in both branches and takes no collection argument, so unlike the
            // layer handlers the removal is not scoped to the old collection's items.
            mapaShapeMaquinaUi.ClearAllImages();
        }
        else
        {
            // The old collection's flags are removed before the new ones are drawn.
            mapaShapeMaquinaUi.ClearAllImages();
            // Flags are flattened across collections. Two collections holding 3 and 2 alarms
            // produce five AddBandeira calls, in collection order and then alarm order. The loop
            // variable secaoUi is an element of Alarmes.
            foreach (var colecao in mapaShapeMaquinaUi.Bandeiras)
            {
                foreach (var secaoUi in colecao.Alarmes)
                {
                    mapaShapeMaquinaUi.AddBandeira(secaoUi);
                }
            }
        }
    }
    
    /// <summary>
    /// Handles non-report summarised point telemetry. Only item PropertyChanged is subscribed here,
    /// with no inner Telemetrias subscription as in the report variant further down.
    /// </summary>
    private static void ColecaoDeColecaoTelemetriaPontualResumidaPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
    {
        var newCollection = (ObservableCollection<ColecaoTelemetriaPontualResumida>)e.NewValue;
        var oldCollection = (ObservableCollection<ColecaoTelemetriaPontualResumida>)e.OldValue;

        if (oldCollection is INotifyCollectionChanged oldNotify)
            oldNotify.CollectionChanged -= mapaShapeMaquinaUi.ColecaoTelemetriaPontualResumida_CollectionChanged;
        if (newCollection is INotifyCollectionChanged newNotify)
            newNotify.CollectionChanged += mapaShapeMaquinaUi.ColecaoTelemetriaPontualResumida_CollectionChanged;

        // Detaches PropertyChanged from each outgoing item; a null item would throw
        // NullReferenceException here.
        if (oldCollection != null)
            foreach (var colecao in oldCollection)
            {
                colecao.PropertyChanged -= mapaShapeMaquinaUi.TelemetriaPontualResumida_PropertyChanged;
            }

        if (newCollection != null)
            foreach (var colecao in newCollection)
            {
                colecao.PropertyChanged += mapaShapeMaquinaUi.TelemetriaPontualResumida_PropertyChanged;
            }

        // The old collection's layers are emptied before the new one is drawn.
        mapaShapeMaquinaUi.ClearLayers(oldCollection, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaPontualResumidaLayerPontosArrayIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPontosArray);

        // A null value makes the same ClearPontosArrayPrimitives call that the report variant
        // makes. Otherwise each item goes through CriarTelemetriaPontualResumida, the method the
        // report variant also uses.
        if (mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaPontualResumida == null)
        {
            mapaShapeMaquinaUi.MapaComponentMaquina.ClearPontosArrayPrimitives(true);
        }
        else
        {
            foreach (var colecao in mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaPontualResumida)
            {
                mapaShapeMaquinaUi.CriarTelemetriaPontualResumida(colecao);
            }
        }
    }
    
    /// <summary>
    /// Handles non-report summarised intermittent telemetry, tracking only each item's
    /// PropertyChanged and clearing through the polyline-array dictionary and clear delegate.
    /// </summary>
    private static void ColecaoDeColecaoTelemetriaIntermitenteResumidaPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
    {
        var newCollection = (ObservableCollection<ColecaoTelemetriaIntermitenteResumida>)e.NewValue;
        var oldCollection = (ObservableCollection<ColecaoTelemetriaIntermitenteResumida>)e.OldValue;

        if (oldCollection is INotifyCollectionChanged oldNotify)
            oldNotify.CollectionChanged -= mapaShapeMaquinaUi.ColecaoTelemetriaIntermitenteResumida_CollectionChanged;
        if (newCollection is INotifyCollectionChanged newNotify)
            newNotify.CollectionChanged += mapaShapeMaquinaUi.ColecaoTelemetriaIntermitenteResumida_CollectionChanged;

        // Detaching mirrors the attach loop handler for handler, so an item moved out of view
        // stops raising redraws here.
        if (oldCollection != null)
            foreach (var colecao in oldCollection)
            {
                colecao.PropertyChanged -= mapaShapeMaquinaUi.TelemetriaIntermitenteResumida_PropertyChanged;
            }

        if (newCollection != null)
            foreach (var colecao in newCollection)
            {
                colecao.PropertyChanged += mapaShapeMaquinaUi.TelemetriaIntermitenteResumida_PropertyChanged;
            }

        // The old collection's layers are emptied before the new one is drawn.
        mapaShapeMaquinaUi.ClearLayers(oldCollection, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaIntermitenteResumidaLayerPolylineArrayIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPolylineArray);

        // A null value calls ClearPolylinesArrayPrimitives, the same call the intermittent report
        // variant makes. Otherwise CriarTelemetriaIntermitenteResumida draws each item in
        // collection order.
        if (mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaIntermitenteResumida == null)
        {
            mapaShapeMaquinaUi.MapaComponentMaquina.ClearPolylinesArrayPrimitives(true);
        }
        else
        {
            foreach (var colecao in mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaIntermitenteResumida)
            {
                mapaShapeMaquinaUi.CriarTelemetriaIntermitenteResumida(colecao);
            }
        }
    }
    
    /// <summary>
    /// Handles non-report summarised continuous telemetry. Only PropertyChanged is tracked per
    /// item, and old layers are cleared through the summarised polygon dictionary and
    /// ClearSpecificLayerPolygonResumido.
    /// </summary>
    private static void ColecaoDeColecaoTelemetriaContinuaResumidaPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
    {
        var newCollection = (ObservableCollection<ColecaoTelemetriaContinuaResumida>)e.NewValue;
        var oldCollection = (ObservableCollection<ColecaoTelemetriaContinuaResumida>)e.OldValue;

        if (oldCollection is INotifyCollectionChanged oldNotify)
            oldNotify.CollectionChanged -= mapaShapeMaquinaUi.ColecaoTelemetriaContinuaResumida_CollectionChanged;
        if (newCollection is INotifyCollectionChanged newNotify)
            newNotify.CollectionChanged += mapaShapeMaquinaUi.ColecaoTelemetriaContinuaResumida_CollectionChanged;

        // Each outgoing item loses its PropertyChanged handler before the layers are cleared, so
        // no redraw is triggered from an item that is being removed.
        if (oldCollection != null)
            foreach (var colecao in oldCollection)
            {
                colecao.PropertyChanged -= mapaShapeMaquinaUi.TelemetriaContinuaResumida_PropertyChanged;
            }

        if (newCollection != null)
            foreach (var colecao in newCollection)
            {
                colecao.PropertyChanged += mapaShapeMaquinaUi.TelemetriaContinuaResumida_PropertyChanged;
            }

        // The old collection's layers are emptied before the new one is drawn.
        mapaShapeMaquinaUi.ClearLayers(oldCollection, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaContinuaResumidaLayerPolygonResumidoIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPolygonResumido);

        // A null value clears the polygon-array primitives; otherwise
        // CriarTelemetriaContinuaResumida draws each item.
        if (mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaContinuaResumida == null)
        {
            mapaShapeMaquinaUi.MapaComponentMaquina.ClearPolygonArrayPrimitives(true);
        }
        else
        {
            foreach (var colecao in mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaContinuaResumida)
            {
                mapaShapeMaquinaUi.CriarTelemetriaContinuaResumida(colecao);
            }
        }
    }
    
    /// <summary>
    /// The report variant of summarised point telemetry uses its own report-specific handlers for
    /// the outer collection, for each item's Telemetrias and for PropertyChanged. They are separate
    /// from those of the non-report property.
    /// </summary>
    private static void ColecaoDeColecaoTelemetriaPontualResumidaRelatorioPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
    {
        var newCollection = (ObservableCollection<ColecaoTelemetriaPontualResumida>)e.NewValue;
        var oldCollection = (ObservableCollection<ColecaoTelemetriaPontualResumida>)e.OldValue;

        if (oldCollection is INotifyCollectionChanged oldNotify)
            oldNotify.CollectionChanged -= mapaShapeMaquinaUi.ColecaoTelemetriaPontualResumidaRelatorio_CollectionChanged;
        if (newCollection is INotifyCollectionChanged newNotify)
            newNotify.CollectionChanged += mapaShapeMaquinaUi.ColecaoTelemetriaPontualResumidaRelatorio_CollectionChanged;

        // Both inner subscriptions are removed per old item, and the hard cast requires
        // Telemetrias to implement INotifyCollectionChanged.
        if (oldCollection != null)
            foreach (var colecao in oldCollection)
            {
                ((INotifyCollectionChanged)colecao.Telemetrias).CollectionChanged -= mapaShapeMaquinaUi.TelemetriaPontualResumidaRelatorio_CollectionChanged;
                colecao.PropertyChanged -= mapaShapeMaquinaUi.TelemetriaPontualResumidaRelatorio_PropertyChanged;
            }

        // Attaches the Telemetrias and PropertyChanged handlers to every incoming item, matching
        // the detach loop above.
        if (newCollection != null)
            foreach (var colecao in newCollection)
            {
                ((INotifyCollectionChanged)colecao.Telemetrias).CollectionChanged += mapaShapeMaquinaUi.TelemetriaPontualResumidaRelatorio_CollectionChanged;
                colecao.PropertyChanged += mapaShapeMaquinaUi.TelemetriaPontualResumidaRelatorio_PropertyChanged;
            }

        // The old collection's layers are emptied before the new one is drawn.
        mapaShapeMaquinaUi.ClearLayers(oldCollection, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaPontualResumidaLayerPontosArrayIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPontosArray);

        // The clear-or-draw choice reads the report property and draws into the same point-array
        // layer as the non-report handler. Either property change redraws that layer.
        if (mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaPontualResumidaRelatorio == null)
        {
            mapaShapeMaquinaUi.MapaComponentMaquina.ClearPontosArrayPrimitives(true);
        }
        else
        {
            // Items are drawn with CriarTelemetriaPontualResumida, the same method the non-report
            // handler uses, so drawing does not depend on which property supplied the item.
            foreach (var colecao in mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaPontualResumidaRelatorio)
            {
                mapaShapeMaquinaUi.CriarTelemetriaPontualResumida(colecao);
            }
        }
    }
    
    /// <summary>
    /// The report variant of summarised intermittent telemetry subscribes to both each item's
    /// Telemetrias and PropertyChanged, unlike the non-report handler, which tracks PropertyChanged
    /// alone.
    /// </summary>
    private static void ColecaoDeColecaoTelemetriaIntermitenteResumidaRelatorioPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi, AvaloniaPropertyChangedEventArgs e)
    {
        var newCollection = (ObservableCollection<ColecaoTelemetriaIntermitenteResumida>)e.NewValue;
        var oldCollection = (ObservableCollection<ColecaoTelemetriaIntermitenteResumida>)e.OldValue;

        if (oldCollection is INotifyCollectionChanged oldNotify)
            oldNotify.CollectionChanged -= mapaShapeMaquinaUi.ColecaoTelemetriaIntermitenteResumidaRelatorio_CollectionChanged;
        if (newCollection is INotifyCollectionChanged newNotify)
            newNotify.CollectionChanged += mapaShapeMaquinaUi.ColecaoTelemetriaIntermitenteResumidaRelatorio_CollectionChanged;

        // Every outgoing item has both its Telemetrias and PropertyChanged handlers removed; a
        // null item or a Telemetrias without INotifyCollectionChanged throws.
        if (oldCollection != null)
            foreach (var colecao in oldCollection)
            {
                ((INotifyCollectionChanged)colecao.Telemetrias).CollectionChanged -=
                    mapaShapeMaquinaUi.TelemetriaIntermitenteResumidaRelatorio_CollectionChanged;

                colecao.PropertyChanged -= mapaShapeMaquinaUi.TelemetriaIntermitenteResumidaRelatorio_PropertyChanged;
            }

        if (newCollection != null)
            foreach (var colecao in newCollection)
            {
                ((INotifyCollectionChanged)colecao.Telemetrias).CollectionChanged +=
                    mapaShapeMaquinaUi.TelemetriaIntermitenteResumidaRelatorio_CollectionChanged;

                colecao.PropertyChanged += mapaShapeMaquinaUi.TelemetriaIntermitenteResumidaRelatorio_PropertyChanged;
            }

        // The old collection's layers are emptied before the new one is drawn.
        mapaShapeMaquinaUi.ClearLayers(oldCollection, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaIntermitenteResumidaLayerPolylineArrayIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPolylineArray);

        // The choice reads the report property and draws into the polyline-array layer shared
        // with the non-report handler.
        if (mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaIntermitenteResumidaRelatorio == null)
        {
            mapaShapeMaquinaUi.MapaComponentMaquina.ClearPolylinesArrayPrimitives(true);
        }
        else
        {
            // Each item is drawn by CriarTelemetriaIntermitenteResumida, shared with the
            // non-report handler. The variable named telemetria holds a whole
            // ColecaoTelemetriaIntermitenteResumida.
            foreach (var telemetria in mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaIntermitenteResumidaRelatorio)
            {
                mapaShapeMaquinaUi.CriarTelemetriaIntermitenteResumida(telemetria);
            }
        }
    }
}
