/*
 * Keeps the machine map in step with its bindable collection properties. Each static handler gets
 * the control and the old and new values of a replaced collection. It moves the CollectionChanged
 * and per-item PropertyChanged subscriptions from the old collection to the new one, empties the
 * old layers through ClearLayers, then either clears a primitive group when the property is null
 * or draws every item again. The alarm, point and point-report handlers all use
 * TelemetriaPontualLayerPontosIndexDictionary and the point primitives. The remaining members are
 * CLR wrappers over styled properties and small helpers that toggle images and drop all vehicles.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Text.Json;
using Arch.Core;
using Arch.Core.Extensions;
using Avalonia;
using Avalonia.Data;
using Solribex.Mathematics.Precisao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Presentation.View.Components.MapaShape;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina;

using Mathematics = Solribex.Mathematics.Precisao.Mathematics;

public partial class MapaShapeMaquinaUI : MapaShapeUI
{
    /// <summary>
    /// The event arguments are not used, so every change of the property, including a change to
    /// null, leads to the same parameterless SetSelectedVehicle call.
    /// </summary>
    private static void SelectedVehiclePropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi,
        AvaloniaPropertyChangedEventArgs e)
    {
        mapaShapeMaquinaUi.SetSelectedVehicle();
    }

    private static void ColecaoDeColecaoApontamentoAlarmePropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi,
        AvaloniaPropertyChangedEventArgs e)
    {
        // Both values are cast to nullable types because either side of the change can be null,
        // for example OldValue when the property goes from null to a collection.
        var newItem = (ObservableCollection<ColecaoApontamentoAlarme>?)e.NewValue;
        var item = (ObservableCollection<ColecaoApontamentoAlarme>?)e.OldValue;

        // The old outer collection is unhooked so later adds or removes on it stop reaching this
        // control; the subscribed delegate would otherwise also keep the control reachable from
        // that collection.
        if (item != null)
            item.CollectionChanged -= mapaShapeMaquinaUi.ColecaoApontamentoAlarme_CollectionChanged;

        if (newItem != null)
            newItem.CollectionChanged += mapaShapeMaquinaUi.ColecaoApontamentoAlarme_CollectionChanged;

        // Each item's inner Alarmes collection and the item itself carry their own subscriptions,
        // so they are removed item by item; removing only the outer handler would leave edits to
        // an old item's alarms still calling into this control.
        if (item != null)
            foreach (var colecaoApontamentoAlarme in item)
            {
                colecaoApontamentoAlarme.Alarmes.CollectionChanged -=
                    mapaShapeMaquinaUi.ApontamentoAlarme_CollectionChanged;
                colecaoApontamentoAlarme.PropertyChanged -= mapaShapeMaquinaUi.ApontamentoAlarme_PropertyChanged;
            }

        // Mirrors the removal loop for every item already in the new collection; items added to it
        // afterwards are not reached by this loop.
        if (newItem != null)
            foreach (var colecaoApontamentoAlarme in newItem)
            {
                colecaoApontamentoAlarme.Alarmes.CollectionChanged +=
                    mapaShapeMaquinaUi.ApontamentoAlarme_CollectionChanged;
                colecaoApontamentoAlarme.PropertyChanged += mapaShapeMaquinaUi.ApontamentoAlarme_PropertyChanged;
            }

        // The old collection's layers are emptied before the new one is drawn.
        mapaShapeMaquinaUi.ClearLayers(item, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPontos);

        // By the time this callback runs, the property getter already returns the new value, so
        // null here means the property was cleared and all point primitives are cleared instead of
        // drawn. Otherwise CriarApontamentoAlarme runs once per outer item, so an empty collection
        // draws nothing.
        if (mapaShapeMaquinaUi.ColecaoDeColecaoApontamentoAlarme == null)
            mapaShapeMaquinaUi.MapaComponentMaquina.ClearPontosPrimitives(true);
        else
            foreach (var apontamentoAlarmeMaquina in mapaShapeMaquinaUi.ColecaoDeColecaoApontamentoAlarme)
                mapaShapeMaquinaUi.CriarApontamentoAlarme(apontamentoAlarmeMaquina);
    }

    /// <summary>
    /// Same steps as the alarm handler, but each point collection carries only a PropertyChanged
    /// subscription, with no inner collection to unhook.
    /// </summary>
    private static void ColecaoDeColecaoTelemetriaPontualPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi,
        AvaloniaPropertyChangedEventArgs e)
    {
        var newItem = (ObservableCollection<ColecaoTelemetriaPontual>?)e.NewValue;
        var item = (ObservableCollection<ColecaoTelemetriaPontual>?)e.OldValue;

        if (item != null)
            item.CollectionChanged -= mapaShapeMaquinaUi.ColecaoTelemetriaPontual_CollectionChanged;

        if (newItem != null)
            newItem.CollectionChanged += mapaShapeMaquinaUi.ColecaoTelemetriaPontual_CollectionChanged;

        if (item != null)
        {
            foreach (var colecaoTelemetriaPontualContinua in item)
                colecaoTelemetriaPontualContinua.PropertyChanged -=
                    mapaShapeMaquinaUi.ColecaoTelemetriaPontual_PropertyChanged;
        }

        if (newItem != null)
            foreach (var colecaoTelemetriaPontualContinua in newItem)
                colecaoTelemetriaPontualContinua.PropertyChanged +=
                    mapaShapeMaquinaUi.ColecaoTelemetriaPontual_PropertyChanged;

        // The old collection's layers are emptied before the new one is drawn.
        mapaShapeMaquinaUi.ClearLayers(item, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPontos);

        // Setting this property to null calls ClearPontosPrimitives(true), the same call the alarm
        // and point-report handlers make when their own property is null.
        if (mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaPontual == null)
            mapaShapeMaquinaUi.MapaComponentMaquina.ClearPontosPrimitives(true);
        else
            foreach (var telemetriaPontualMaquina in mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaPontual)
                mapaShapeMaquinaUi.CriarTelemetriaPontoal(telemetriaPontualMaquina);
    }

    /// <summary>
    /// Intermittent telemetry goes to polylines: it uses
    /// TelemetriaIntermitenteLayerPolylineIndexDictionary with ClearSpecificLayerPolyline, and a
    /// null value clears the polyline primitives.
    /// </summary>
    private static void ColecaoDeColecaoTelemetriaIntermitentePropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi,
        AvaloniaPropertyChangedEventArgs e)
    {
        var newItem = (ObservableCollection<ColecaoTelemetriaIntermitente>?)e.NewValue;
        var item = (ObservableCollection<ColecaoTelemetriaIntermitente>?)e.OldValue;

        if (item != null)
            item.CollectionChanged -= mapaShapeMaquinaUi.ColecaoTelemetriaIntermitente_CollectionChanged;

        if (newItem != null)
            newItem.CollectionChanged += mapaShapeMaquinaUi.ColecaoTelemetriaIntermitente_CollectionChanged;

        if (item != null)
            foreach (var colecaoTelemetriaIntermitenteContinua in item)
                colecaoTelemetriaIntermitenteContinua.PropertyChanged -=
                    mapaShapeMaquinaUi.TelemetriaIntermitente_PropertyChanged;

        if (newItem != null)
            foreach (var colecaoTelemetriaIntermitenteContinua in newItem)
                colecaoTelemetriaIntermitenteContinua.PropertyChanged +=
                    mapaShapeMaquinaUi.TelemetriaIntermitente_PropertyChanged;

        // The old collection's layers are emptied before the new one is drawn.
        mapaShapeMaquinaUi.ClearLayers(item, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaIntermitenteLayerPolylineIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPolyline);

        if (mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaIntermitente == null)
            mapaShapeMaquinaUi.MapaComponentMaquina.ClearPolyLinePrimitives(true);
        else
            foreach (var telemetriaIntermitenteMaquina in mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaIntermitente)
                mapaShapeMaquinaUi.CriarTelemetriaIntermitente(telemetriaIntermitenteMaquina);
    }

    /// <summary>
    /// Continuous telemetry follows the same steps with the polygon index dictionary,
    /// ClearSpecificLayerPolygon and ClearPolygonoPrimitives.
    /// </summary>
    private static void ColecaoDeColecaoTelemetriaContinuaPropertyChanged(MapaShapeMaquinaUI mapaShapeMaquinaUi,
        AvaloniaPropertyChangedEventArgs e)
    {
        var newItem = (ObservableCollection<ColecaoTelemetriaContinua>?)e.NewValue;
        var item = (ObservableCollection<ColecaoTelemetriaContinua>?)e.OldValue;

        if (item != null)
            item.CollectionChanged -= mapaShapeMaquinaUi.ColecaoTelemetriaContinuas_CollectionChanged;

        if (newItem != null)
            newItem.CollectionChanged += mapaShapeMaquinaUi.ColecaoTelemetriaContinuas_CollectionChanged;

        if (item != null)
            foreach (var colecaoTelemetriaContinua in item)
                colecaoTelemetriaContinua.PropertyChanged -= mapaShapeMaquinaUi.TelemetriaContinua_PropertyChanged;

        if (newItem != null)
            foreach (var colecaoTelemetriaContinua in newItem)
                colecaoTelemetriaContinua.PropertyChanged += mapaShapeMaquinaUi.TelemetriaContinua_PropertyChanged;

        // The old collection's layers are emptied before the new one is drawn.
        mapaShapeMaquinaUi.ClearLayers(item, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaContinuaLayerPolygonIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPolygon);

        // When the property is set to a collection, each item is passed to CriarTelemetriaContinua
        // in order; when it is set to null nothing is drawn and ClearPolygonoPrimitives(true) runs
        // instead.
        if (mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaContinua == null)
            mapaShapeMaquinaUi.MapaComponentMaquina.ClearPolygonoPrimitives(true);
        else
            foreach (var telemetriaContinuaMaquina in mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaContinua)
                mapaShapeMaquinaUi.CriarTelemetriaContinua(telemetriaContinuaMaquina);
    }

    /// <summary>
    /// Report variant of the point handler: it uses the same element type but its own collection
    /// and item handlers, and it also moves each item's Telemetrias subscription.
    /// </summary>
    private static void ColecaoDeColecaoTelemetriaPontualRelatorioPropertyChanged(
        MapaShapeMaquinaUI mapaShapeMaquinaUi,
        AvaloniaPropertyChangedEventArgs e)
    {
        var newItem = (ObservableCollection<ColecaoTelemetriaPontual>?)e.NewValue;
        var item = (ObservableCollection<ColecaoTelemetriaPontual>?)e.OldValue;

        if (item != null)
            item.CollectionChanged -= mapaShapeMaquinaUi.ColecaoTelemetriaPontualRelatorio_CollectionChanged;

        if (newItem != null)
            newItem.CollectionChanged += mapaShapeMaquinaUi.ColecaoTelemetriaPontualRelatorio_CollectionChanged;

        if (item != null)
        {
            foreach (var colecaoTelemetriaPontualContinua in item)
            {
                // Each report item's Telemetrias collection is unhooked as well, so edits to the
                // inner telemetry of a replaced report no longer call
                // TelemetriasPontoalRelatorio_CollectionChanged.
                colecaoTelemetriaPontualContinua.Telemetrias.CollectionChanged -=
                    mapaShapeMaquinaUi.TelemetriasPontoalRelatorio_CollectionChanged;
                colecaoTelemetriaPontualContinua.PropertyChanged -=
                    mapaShapeMaquinaUi.ColecaoTelemetriaPontualRelatorio_PropertyChanged;
            }
        }

        if (newItem != null)
            foreach (var colecaoTelemetriaPontualContinua in newItem)
            {
                colecaoTelemetriaPontualContinua.Telemetrias.CollectionChanged +=
                    mapaShapeMaquinaUi.TelemetriasPontoalRelatorio_CollectionChanged;
                colecaoTelemetriaPontualContinua.PropertyChanged +=
                    mapaShapeMaquinaUi.ColecaoTelemetriaPontualRelatorio_PropertyChanged;
            }

        // The old collection's layers are emptied before the new one is drawn.
        mapaShapeMaquinaUi.ClearLayers(item, mapaShapeMaquinaUi.MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary, mapaShapeMaquinaUi.ClearSpecificLayerPontos);

        // The redraw step reads the report property whose change triggered this handler.
        if (mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaPontualRelatorio == null)
            mapaShapeMaquinaUi.MapaComponentMaquina.ClearPontosPrimitives(true);
        else
            foreach (var telemetriaPontualMaquina in mapaShapeMaquinaUi.ColecaoDeColecaoTelemetriaPontualRelatorio)
                mapaShapeMaquinaUi.CriarTelemetriaPontoal(telemetriaPontualMaquina);
    }

    /// <summary>
    /// GetValue and SetValue route through the Avalonia property system, so a value supplied by a
    /// binding or style on the styled property is what this getter returns.
    /// </summary>
    public ObservableCollection<ColecaoTelemetriaIntermitenteResumida>?
        ColecaoDeColecaoTelemetriaIntermitenteResumida
    {
        get => GetValue(ColecaoDeColecaoTelemetriaIntermitenteResumidaProperty);
        set => SetValue(ColecaoDeColecaoTelemetriaIntermitenteResumidaProperty, value);
    }

    public ObservableCollection<ColecaoTelemetriaContinuaResumida>?
        ColecaoDeColecaoTelemetriaContinuaResumida
    {
        get => GetValue(ColecaoDeColecaoTelemetriaContinuaResumidaProperty);
        set => SetValue(ColecaoDeColecaoTelemetriaContinuaResumidaProperty, value);
    }

    public ObservableCollection<ColecaoTelemetriaPontualResumida>?
        ColecaoDeColecaoTelemetriaPontualResumidaRelatorio
    {
        get => GetValue(ColecaoDeColecaoTelemetriaPontualResumidaRelatorioProperty);
        set => SetValue(ColecaoDeColecaoTelemetriaPontualResumidaRelatorioProperty, value);
    }

    public ObservableCollection<ColecaoTelemetriaIntermitenteResumida>?
        ColecaoDeColecaoTelemetriaIntermitenteResumidaRelatorio
    {
        get => GetValue(ColecaoDeColecaoTelemetriaIntermitenteResumidaRelatorioProperty);
        set => SetValue(ColecaoDeColecaoTelemetriaIntermitenteResumidaRelatorioProperty, value);
    }

    public ObservableCollection<ColecaoTelemetriaContinuaResumida>?
        ColecaoDeColecaoTelemetriaContinuaResumidaRelatorio
    {
        get => GetValue(ColecaoDeColecaoTelemetriaContinuaResumidaRelatorioProperty);
        set => SetValue(ColecaoDeColecaoTelemetriaContinuaResumidaRelatorioProperty, value);
    }

    /// <summary>
    /// Like the other wrappers, the setter replaces the whole collection through SetValue; adding
    /// or removing items inside the collection does not pass through this setter.
    /// </summary>
    public ObservableCollection<DispositivoTrabalhando>? Veiculos
    {
        get => GetValue(VeiculosProperty);
        set => SetValue(VeiculosProperty, value);
    }

    public ObservableCollection<Controlador>? Implements
    {
        get => GetValue(ImplementsProperty);
        set => SetValue(ImplementsProperty, value);
    }

    public ObservableCollection<InformacaoShapePonto>? ColecaoDeInformacaoShapePonto
    {
        get => GetValue(ColecaoDeInformacaoShapePontoProperty);
        set => SetValue(ColecaoDeInformacaoShapePontoProperty, value);
    }

    public ObservableCollection<InformacaoShapeLinha>? ColecaoDeInformacaoShapeLinha
    {
        get => GetValue(ColecaoDeInformacaoShapeLinhaProperty);
        set => SetValue(ColecaoDeInformacaoShapeLinhaProperty, value);
    }

    public ObservableCollection<InformacaoShapePoligono>? ColecaoDeInformacaoShapePoligono
    {
        get => GetValue(ColecaoDeInformacaoShapePoligonoProperty);
        set => SetValue(ColecaoDeInformacaoShapePoligonoProperty, value);
    }

    /// <summary>
    /// The Mutable variants use the same element types as the three collections above but separate
    /// styled properties, so each pair can be bound to different sources.
    /// </summary>
    public ObservableCollection<InformacaoShapePonto>? ColecaoDeInformacaoShapePontoMutable
    {
        get => GetValue(ColecaoDeInformacaoShapePontoMutableProperty);
        set => SetValue(ColecaoDeInformacaoShapePontoMutableProperty, value);
    }

    public ObservableCollection<InformacaoShapeLinha>? ColecaoDeInformacaoShapeLinhaMutable
    {
        get => GetValue(ColecaoDeInformacaoShapeLinhaMutableProperty);
        set => SetValue(ColecaoDeInformacaoShapeLinhaMutableProperty, value);
    }

    public ObservableCollection<InformacaoShapePoligono>? ColecaoDeInformacaoShapePoligonoMutable
    {
        get => GetValue(ColecaoDeInformacaoShapePoligonoMutableProperty);
        set => SetValue(ColecaoDeInformacaoShapePoligonoMutableProperty, value);
    }

    /// <summary>
    /// Being nullable, the property can hold null, which is a different value from a distance of 0.
    /// </summary>
    public double? DistanciaMinimaKdTreeEnMetros
    {
        get => GetValue(DistanciaMinimaKdTreeEnMetrosProperty);
        set => SetValue(DistanciaMinimaKdTreeEnMetrosProperty, value);
    }

    public ManobraInfo? ManobraInfo
    {
        get => GetValue(ManobraInfoProperty);
        set => SetValue(ManobraInfoProperty, value);
    }

    /// <summary>
    /// Applies one visibility flag to every image through MapaComponentMaquina, unlike
    /// HideShowBandera, which targets a single index.
    /// </summary>
    public void HideShowAllImages(bool show)
    {
        MapaComponentMaquina.HideShowAllImages(show);
    }

    public void HideShowBandera(bool show)
    {
        // The image index is looked up by the key "Bandeira"; if that key is not in
        // ImageIndexDictionary, TryGetValue returns false and the call does nothing instead of
        // throwing.
        if (MapaComponentMaquina.ImageIndexDictionary.TryGetValue("Bandeira", out int index))
        {
            MapaComponentMaquina.HideShowSpecificImage(show, index);
        }
    }

    /// <summary>
    /// The drawn vehicles and the key-to-index map are cleared together so no dictionary entry is
    /// left pointing at a removed vehicle; CurrentVehiclesIndex is reset to -1 because the index it
    /// held referred to a vehicle that was just removed, and -1 cannot be a position in a list.
    /// </summary>
    protected override void ClearAllVehicles()
    {
        MapaComponentMaquina.ClearAllVehicles();
        MapaComponentMaquina.VehiclesIndexDictionary.Clear();
        CurrentVehiclesIndex = -1;
    }
}
