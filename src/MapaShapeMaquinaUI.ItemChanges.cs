/*
 * Event handlers that keep the map component in step with observable telemetry, alarm, vehicle and
 * implement collections. The collection-changed handlers for summarized report data append newly
 * arrived items to primitive layers that already hold entries, or clear the whole primitive layer
 * when the backing collection is null. The property-changed handlers switch on the property name.
 * Visibility looks up the collection's layer index by its identity in a per-kind dictionary and
 * shows or hides that layer; legend and sensor changes are forwarded to setters on
 * MapaComponentMaquina. Vehicle and implement handlers add and remove map objects, keep
 * SelectedVehicle consistent and manage per-implement subscriptions whose section changes end up
 * as section status updates on the map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Presentation.View.Components.Avalonia;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina
{

    public partial class MapaShapeMaquinaUI : MapaShapeUI
    {

        /// <summary>
        /// Handles changes to the summarized point-telemetry report collection. Only additions are
        /// turned into map updates.
        /// </summary>
        private void TelemetriaPontualResumidaRelatorio_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // A null collection of collections means there is nothing to show, so every
            // point-array primitive is cleared and the event itself is not examined.
            if (ColecaoDeColecaoTelemetriaPontualResumidaRelatorio is null)
            {
                MapaComponentMaquina.ClearPontosArrayPrimitives(true);
                return;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only the first new item is type-checked, and GetType() must match exactly,
                    // so a derived type fails the test. The remaining items are taken to be of the
                    // same type by the Cast below.
                    if (e.NewItems is not null && e.NewItems.Count > 0 && e.NewItems[0]?.GetType() == typeof(Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados.TelemetriaPontualResumida))
                    {
                        // New items are appended only when the point-array layer already has
                        // entries; if it is empty, the added items are not drawn by this handler.
                        if (MapaComponentMaquina.LayerPrimitiveKdTree.LayerPontosArray.Count > 0)
                        {
                            // Cast is lazy, so the items are converted only when
                            // AddToTelemetriaPontualResumida enumerates them.
                            var newColecaoList = e.NewItems.Cast<Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados.TelemetriaPontualResumida>();
                            MapaComponentMaquina.AddToTelemetriaPontualResumida(newColecaoList);
                        }
                    }
                    // Remove, Replace, Move and Reset are not handled, so removing report items
                    // leaves their primitives on the map.
                    break;
            }
        }

        /// <summary>
        /// Same pattern as the summarized point handler, applied to summarized intermittent
        /// telemetry, which is drawn as a polyline array.
        /// </summary>
        private void TelemetriaIntermitenteResumidaRelatorio_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // A null report collection clears every polyline-array primitive before the event is
            // examined.
            if (ColecaoDeColecaoTelemetriaIntermitenteResumidaRelatorio is null)
            {
                MapaComponentMaquina.ClearPolylinesArrayPrimitives(true);
                return;
            }
            switch (e.Action)
            {

                case NotifyCollectionChangedAction.Add:
                    // Exact type match on the first new item only; if it fails, the add is
                    // ignored.
                    if (e.NewItems is not null && e.NewItems.Count > 0 && e.NewItems[0]?.GetType() == typeof(Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados.TelemetriaIntermitenteResumida))
                    {
                        // Items are appended only while the polyline-array layer is non-empty.
                        if (MapaComponentMaquina.LayerPrimitiveKdTree.LayerPolylineArray.Count > 0)
                        {
                            var newColecaoList = e.NewItems.Cast<Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados.TelemetriaIntermitenteResumida>();
                            MapaComponentMaquina.AddTelemetriaIntermitenteResumida(newColecaoList);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Same pattern for summarized continuous telemetry. Its items are geometry objects and are
        /// drawn in the summarized polygon layer.
        /// </summary>
        private void TelemetriaContinuaResumidaRelatorio_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (ColecaoDeColecaoTelemetriaContinuaResumidaRelatorio is null)
            {
                // A null report collection clears every polygon primitive and returns.
                MapaComponentMaquina.ClearPolygonArrayPrimitives(true);
                return;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems is not null && e.NewItems.Count > 0 && e.NewItems[0]?.GetType() == typeof(Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados.TelemetriaContinuaResumidaGeometria))
                    {
                        // The check uses LayerPolygonResumido, which is also the layer the
                        // summarized continuous visibility handlers target.
                        if (MapaComponentMaquina.LayerPrimitiveKdTree.LayerPolygonResumido.Count > 0)
                        {
                            var newColecaoList = e.NewItems.Cast<Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados.TelemetriaContinuaResumidaGeometria>();
                            MapaComponentMaquina.AddTelemetriaContinuaResumida(newColecaoList);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reacts to property changes on one alarm pointer collection. Senders of any other type
        /// are ignored.
        /// </summary>
        private void ApontamentoAlarme_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is not ColecaoApontamentoAlarme colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoApontamentoAlarme.Visivel):
                    // Alarm pointers share the point-layer index dictionary with point telemetry.
                    // An identity without a registered layer is a no-op, so hiding only works
                    // after CriarApontamentoAlarme has assigned an index.
                    if (MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPontos(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoApontamentoAlarme.Legenda):
                    // The legend setter is shared with point telemetry; the identity selects the
                    // target.
                    MapaComponentMaquina.SetNewLegendaTelemetriaPontualOrApontamentoAlarme(colecao.Identidade, colecao.Legenda);
                    break;
                case nameof(ColecaoApontamentoAlarme.IdentidadeSensor):
                    // The collection is passed along with its new sensor identity, so the setter
                    // can resolve the layer itself.
                    MapaComponentMaquina.SetNewSensorIndexApontamentoAlarme(colecao, colecao.IdentidadeSensor);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same dispatch as the alarm handler, except that the sensor change uses the
        /// point-telemetry setter.
        /// </summary>
        private void ColecaoTelemetriaPontual_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (sender is not ColecaoTelemetriaPontual colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoTelemetriaPontual.Visivel):
                    // The layer index exists only once CriarTelemetriaPontoal has registered this
                    // identity.
                    if (MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPontos(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoTelemetriaPontual.Legenda):
                    MapaComponentMaquina.SetNewLegendaTelemetriaPontualOrApontamentoAlarme(colecao.Identidade, colecao.Legenda);
                    break;
                case nameof(ColecaoTelemetriaPontual.IdentidadeSensor):
                    MapaComponentMaquina.SetNewSensorIndexTelemetriaPontual(colecao, colecao.IdentidadeSensor);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Intermittent telemetry is drawn as polylines, so visibility uses the polyline index
        /// dictionary and the polyline show or hide method.
        /// </summary>
        private void TelemetriaIntermitente_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is not ColecaoTelemetriaIntermitente colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoTelemetriaIntermitente.Visivel):
                    if (MapaComponentMaquina.TelemetriaIntermitenteLayerPolylineIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPolyline(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoTelemetriaIntermitente.Legenda):
                    MapaComponentMaquina.SetNewLegendaTelemetriaIntermitente(colecao.Identidade, colecao.Legenda);
                    break;
                case nameof(ColecaoTelemetriaIntermitente.IdentidadeSensor):
                    MapaComponentMaquina.SetNewSensorIndexTelemetriaIntermitente(colecao, colecao.IdentidadeSensor);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Continuous telemetry is drawn as polygons. Besides visibility, legend and sensor, it
        /// also reacts to a section legend change.
        /// </summary>
        private void TelemetriaContinua_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is not ColecaoTelemetriaContinua colecao)
                return;

            switch (e.PropertyName)
            {
                case nameof(ColecaoTelemetriaContinua.Visivel):
                    if (MapaComponentMaquina.TelemetriaContinuaLayerPolygonIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPolygono(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoTelemetriaContinua.Legenda):
                    MapaComponentMaquina.SetNewLegendaTelemetriaContinua(colecao.Identidade, colecao.Legenda);
                    break;
                case nameof(ColecaoTelemetriaContinua.IdentidadeSensor):
                    MapaComponentMaquina.SetNewSensorIndexTelemetriaContinua(colecao, colecao.IdentidadeSensor);
                    break;
                // A section legend change is not applied in place. CriarTelemetriaContinua
                // rebuilds the telemetry for this collection.
                case nameof(ColecaoTelemetriaContinua.LegendaSecao):
                    CriarTelemetriaContinua(colecao);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Report variant of the point-telemetry handler. It dispatches exactly like
        /// ColecaoTelemetriaPontual_PropertyChanged, so both must change together.
        /// </summary>
        private void ColecaoTelemetriaPontualRelatorio_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (sender is not ColecaoTelemetriaPontual colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoTelemetriaPontual.Visivel):
                    if (MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPontos(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoTelemetriaPontual.Legenda):
                    MapaComponentMaquina.SetNewLegendaTelemetriaPontualOrApontamentoAlarme(colecao.Identidade, colecao.Legenda);
                    break;
                case nameof(ColecaoTelemetriaPontual.IdentidadeSensor):

                    MapaComponentMaquina.SetNewSensorIndexTelemetriaPontual(colecao, colecao.IdentidadeSensor);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Report variant of the intermittent handler, with identical dispatch to
        /// TelemetriaIntermitente_PropertyChanged.
        /// </summary>
        private void TelemetriaIntermitenteRelatorio_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (sender is not ColecaoTelemetriaIntermitente colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoTelemetriaIntermitente.Visivel):
                    if (MapaComponentMaquina.TelemetriaIntermitenteLayerPolylineIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPolyline(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoTelemetriaIntermitente.Legenda):
                    MapaComponentMaquina.SetNewLegendaTelemetriaIntermitente(colecao.Identidade, colecao.Legenda);
                    break;
                case nameof(ColecaoTelemetriaIntermitente.IdentidadeSensor):

                    MapaComponentMaquina.SetNewSensorIndexTelemetriaIntermitente(colecao, colecao.IdentidadeSensor);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Report variant of the continuous handler. It also rebuilds on a section legend change,
        /// like TelemetriaContinua_PropertyChanged.
        /// </summary>
        private void TelemetriaContinuaRelatorio_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (sender is not ColecaoTelemetriaContinua colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoTelemetriaContinua.Visivel):
                    if (MapaComponentMaquina.TelemetriaContinuaLayerPolygonIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPolygono(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoTelemetriaContinua.Legenda):
                    MapaComponentMaquina.SetNewLegendaTelemetriaContinua(colecao.Identidade, colecao.Legenda);
                    break;
                case nameof(ColecaoTelemetriaContinua.IdentidadeSensor):

                    MapaComponentMaquina.SetNewSensorIndexTelemetriaContinua(colecao, colecao.IdentidadeSensor);
                    break;
                case nameof(ColecaoTelemetriaContinua.LegendaSecao):
                    CriarTelemetriaContinua(colecao);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Summarized alarm pointers are point layers registered in the point dictionary; their
        /// legend goes through the summarized legend setter. A sensor change is not handled here.
        /// </summary>
        private void ApontamentoAlarmeResumido_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (sender is not ColecaoApontamentoAlarmeResumido colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoApontamentoAlarmeResumido.Visivel):
                    // The lookup uses the non-summarized point dictionary, not the summarized
                    // point-array dictionary used by TelemetriaPontualResumida.
                    if (MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPontos(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoApontamentoAlarmeResumido.Legenda):
                    MapaComponentMaquina.SetNewLegendaTelemetriaPontualOrApontamentoAlarmeResumido(colecao.Identidade, colecao.Legenda);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Flags are driven by a summarized alarm collection, but visibility applies to every image
        /// at once instead of one layer found by identity.
        /// </summary>
        private void Bandeiras_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (sender is not ColecaoApontamentoAlarmeResumido colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoApontamentoAlarmeResumido.Visivel):
                    HideShowAllImages(colecao.Visivel);
                    break;
                // A legend change is accepted and deliberately has no map effect.
                case nameof(ColecaoApontamentoAlarmeResumido.Legenda):

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Summarized point telemetry lives in its own point-array layers, found through a separate
        /// dictionary and shown or hidden with the array variant.
        /// </summary>
        private void TelemetriaPontualResumida_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (sender is not ColecaoTelemetriaPontualResumida colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoTelemetriaPontualResumida.Visivel):
                    if (MapaComponentMaquina.TelemetriaPontualResumidaLayerPontosArrayIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPontosArray(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoTelemetriaPontualResumida.Legenda):
                    // The legend goes through the summarized setter that is shared with summarized
                    // alarm pointers.
                    MapaComponentMaquina.SetNewLegendaTelemetriaPontualOrApontamentoAlarmeResumido(colecao.Identidade, colecao.Legenda);
                    break;
                case nameof(ColecaoTelemetriaPontualResumida.IdentidadeSensor):

                    MapaComponentMaquina.SetNewSensorIndexTelemetriaPontualResumida(colecao, colecao.IdentidadeSensor);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Summarized intermittent telemetry uses the polyline-array dictionary and the array show
        /// or hide method.
        /// </summary>
        private void TelemetriaIntermitenteResumida_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (sender is not ColecaoTelemetriaIntermitenteResumida colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoTelemetriaIntermitenteResumida.Visivel):
                    if (MapaComponentMaquina.TelemetriaIntermitenteResumidaLayerPolylineArrayIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPolylineArray(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoTelemetriaIntermitenteResumida.Legenda):
                    MapaComponentMaquina.SetNewLegendaTelemetriaIntermitenteResumida(colecao.Identidade, colecao.Legenda);
                    break;
                case nameof(ColecaoTelemetriaIntermitenteResumida.IdentidadeSensor):

                    MapaComponentMaquina.SetNewSensorIndexTelemetriaIntermitenteResumida(colecao, colecao.IdentidadeSensor);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Summarized continuous telemetry uses the summarized polygon dictionary, matching the
        /// layer that TelemetriaContinuaResumidaRelatorio_CollectionChanged appends to.
        /// </summary>
        private void TelemetriaContinuaResumida_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (sender is not ColecaoTelemetriaContinuaResumida colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoTelemetriaContinuaResumida.Visivel):
                    if (MapaComponentMaquina.TelemetriaContinuaResumidaLayerPolygonResumidoIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPolygonResumido(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoTelemetriaContinuaResumida.Legenda):
                    MapaComponentMaquina.SetNewLegendaTelemetriaContinuaResumida(colecao.Identidade, colecao.Legenda);
                    break;
                case nameof(ColecaoTelemetriaContinuaResumida.IdentidadeSensor):

                    MapaComponentMaquina.SetNewSensorIndexTelemetriaContinuaResumida(colecao, colecao.IdentidadeSensor);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Report variant of TelemetriaPontualResumida_PropertyChanged, with identical dispatch.
        /// </summary>
        private void TelemetriaPontualResumidaRelatorio_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (sender is not ColecaoTelemetriaPontualResumida colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoTelemetriaPontualResumida.Visivel):
                    if (MapaComponentMaquina.TelemetriaPontualResumidaLayerPontosArrayIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPontosArray(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoTelemetriaPontualResumida.Legenda):
                    MapaComponentMaquina.SetNewLegendaTelemetriaPontualOrApontamentoAlarmeResumido(colecao.Identidade, colecao.Legenda);
                    break;
                case nameof(ColecaoTelemetriaPontualResumida.IdentidadeSensor):

                    MapaComponentMaquina.SetNewSensorIndexTelemetriaPontualResumida(colecao, colecao.IdentidadeSensor);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Report variant of TelemetriaIntermitenteResumida_PropertyChanged, with identical
        /// dispatch.
        /// </summary>
        private void TelemetriaIntermitenteResumidaRelatorio_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (sender is not ColecaoTelemetriaIntermitenteResumida colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoTelemetriaIntermitenteResumida.Visivel):
                    if (MapaComponentMaquina.TelemetriaIntermitenteResumidaLayerPolylineArrayIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPolylineArray(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoTelemetriaIntermitenteResumida.Legenda):
                    MapaComponentMaquina.SetNewLegendaTelemetriaIntermitenteResumida(colecao.Identidade, colecao.Legenda);
                    break;
                case nameof(ColecaoTelemetriaIntermitenteResumida.IdentidadeSensor):

                    MapaComponentMaquina.SetNewSensorIndexTelemetriaIntermitenteResumida(colecao, colecao.IdentidadeSensor);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Report variant of TelemetriaContinuaResumida_PropertyChanged, with identical dispatch.
        /// </summary>
        private void TelemetriaContinuaResumidaRelatorio_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (sender is not ColecaoTelemetriaContinuaResumida colecao)
                return;

            switch (e.PropertyName)
            {

                case nameof(ColecaoTelemetriaContinuaResumida.Visivel):
                    if (MapaComponentMaquina.TelemetriaContinuaResumidaLayerPolygonResumidoIndexDictionary.TryGetValue(colecao.Identidade, out var value))
                    {
                        ShowHideSpecificLayerPolygonResumido(value, colecao.Visivel);
                    }
                    break;
                case nameof(ColecaoTelemetriaContinuaResumida.Legenda):
                    MapaComponentMaquina.SetNewLegendaTelemetriaContinuaResumida(colecao.Identidade, colecao.Legenda);
                    break;
                case nameof(ColecaoTelemetriaContinuaResumida.IdentidadeSensor):

                    MapaComponentMaquina.SetNewSensorIndexTelemetriaContinuaResumida(colecao, colecao.IdentidadeSensor);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Mirrors the vehicle collection on the map and keeps SelectedVehicle pointing at a
        /// vehicle that is still present, or null.
        /// </summary>
        private void Veiculos_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    if (e.NewItems is not null)
                    {
                        // The typed foreach casts each new item to DispositivoTrabalhando, so a
                        // non-vehicle item throws InvalidCastException.
                        foreach (DispositivoTrabalhando? newVehicle in e.NewItems)
                        {
                            AddVehicle(newVehicle);
                            // Only fills an empty selection. Adding A then B with nothing selected
                            // selects A, and B does not replace it.
                            SelectedVehicle ??= newVehicle;
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:

                    // On a Remove notification NewItems is null, so this list normally stays empty
                    // and the difference below is simply every removed item.
                    var newVehiclesList = new System.Collections.ObjectModel.Collection<DispositivoTrabalhando>();

                    if (e.NewItems is not null)
                    {
                        foreach (var item in e.NewItems)
                        {
                            newVehiclesList.Add((DispositivoTrabalhando)item);
                        }
                    }

                    var oldVehiclesList = new System.Collections.ObjectModel.Collection<DispositivoTrabalhando>();

                    if (e.OldItems is not null)
                    {
                        foreach (var item in e.OldItems)
                        {
                            oldVehiclesList.Add((DispositivoTrabalhando)item);
                        }
                    }

                    // Except uses default equality and set semantics, so a vehicle listed twice
                    // among the removed items is processed once.
                    var difference = oldVehiclesList.Except(newVehiclesList);

                    foreach (var item in difference)
                    {
                        // Map objects are removed by identity, not by reference.
                        RemoveSpecificVehicle(item.Identidade);

                        // Removing the selected vehicle leaves the selection null. Another vehicle
                        // is not picked until the next Add.
                        if (SelectedVehicle is not null && SelectedVehicle.Identidade == item.Identidade)
                        {
                            SelectedVehicle = null;
                        }
                    }


                    break;
                // Replace and Move are ignored, so a replaced vehicle keeps its old map object.
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                // Reset clears every vehicle and the selection together, so the selection never
                // refers to a vehicle that is gone from the map.
                case NotifyCollectionChangedAction.Reset:
                    ClearAllVehicles();
                    SelectedVehicle = null;
                    break;
            }
        }

        /// <summary>
        /// Mirrors the implement collection on the map and manages the section subscriptions that
        /// feed section status.
        /// </summary>
        private void Implements_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // For each new implement, the handler is removed before it is added, so an
                    // implement added twice still gets one subscription per identity.
                    if (e.NewItems is not null)
                        foreach (Controlador? newImplement in e.NewItems)
                        {
                            ((INotifyCollectionChanged)newImplement!.Secoes).CollectionChanged -= OnSecoesControlador_CollectionChanged(newImplement.Identidade);
                            ((INotifyCollectionChanged)newImplement.Secoes).CollectionChanged += OnSecoesControlador_CollectionChanged(newImplement.Identidade);

                            // The implement is drawn only after its section subscription is in
                            // place.
                            AddImplement(newImplement);
                        }
                    break;
                case NotifyCollectionChangedAction.Remove:

                    // A removal rebuilds instead of deleting selectively: every map implement is
                    // cleared, the removed ones are unsubscribed, then each remaining implement is
                    // re-subscribed and drawn again.
                    ClearAllImplements();
                    foreach (Controlador item in e.OldItems!)
                        ((INotifyCollectionChanged)item.Secoes).CollectionChanged -= OnSecoesControlador_CollectionChanged(item.Identidade);

                    // If the source collection is null, the map is left with no implements after
                    // the clear.
                    if (Implements is null)
                        break;

                    foreach (var item in Implements)
                    {
                        ((INotifyCollectionChanged)item.Secoes).CollectionChanged -= OnSecoesControlador_CollectionChanged(item.Identidade);
                        ((INotifyCollectionChanged)item.Secoes).CollectionChanged += OnSecoesControlador_CollectionChanged(item.Identidade);
                        // Redrawing in collection order lets AddImplement rebuild its map indexes
                        // from the current contents.
                        AddImplement(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                // Reset clears the map implements without walking the collection.
                case NotifyCollectionChangedAction.Reset:
                    ClearAllImplements();
                    break;
            }
        }


        /// <summary>
        /// Builds a handler bound to one implement's identity, so a section change can be routed to
        /// that implement's map index. The same identity gives the same handler, so "-=" before
        /// "+=" keeps a single subscription.
        /// </summary>
        private NotifyCollectionChangedEventHandler OnSecoesControlador_CollectionChanged(IdentidadeDispositivoControlando identidadeControlador)
        {
            // The lambda ignores null senders and passes along the identity captured when the
            // handler was built. That captured identity is what ties a section event to one
            // implement.
            return Handler<NotifyCollectionChangedEventHandler>(nameof(OnSecoesControlador_CollectionChanged), identidadeControlador, () => (sender, args) =>
            {
                if (sender is null)
                    return;
                OnSecoesControladorCollectionChanged(sender, args, identidadeControlador);
            });
        }

        /// <summary>
        /// Translates a section collection change into status updates for the map's copy of that
        /// implement's sections.
        /// </summary>
        private void OnSecoesControladorCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, IdentidadeDispositivoControlando identidadeControlador)
        {
            // Events for implements not yet registered in ImplementIndexDictionary are dropped,
            // because there is no map index to update.
            if (!MapaComponentMaquina.ImplementIndexDictionary.ContainsKey(identidadeControlador))
                return;

            // Get a raw list of sections
            var secoes = sender as IEnumerable<ControladorSecao>;
            // A sender that is not a sequence of ControladorSecao cannot be indexed, so nothing is
            // updated.
            if (secoes is null)
            {
                return;
            }

            // Null entries in NewItems are skipped here, which makes the list shorter than
            // NewItems.
            Collection<ControladorSecao> newObjectsList = [];
            if (e.NewItems is not null)
            {
                foreach (ControladorSecao? newObj in e.NewItems)
                {
                    if (newObj is not null)
                        newObjectsList.Add(newObj);
                }

                // Maps each new section to the positions in the full list where an equal section
                // sits, then flattens the result. Example: new items [s1, s2], with s1 at position
                // 3 and s2 at position 5, give [3, 5].
                var filteredSections = newObjectsList.Select(x => secoes!.IndexesOf(y => y!.Equals(x))).SelectMany(x => x).ToArray();

                // Verify
                if (filteredSections.Length != e.NewItems.Count)
                    return;

                // Reaching here requires one position per new item. A section equal to two
                // entries, or a skipped null, changes the length, and the length check above
                // returns, because pairing positions with NewItems by index would mismatch.
                switch (e.Action)
                {
                    // Each position filteredSections[i] is paired with NewItems[i]; a null section
                    // sets the status to false.
                    case NotifyCollectionChangedAction.Add:
                        for (int i = 0; i < filteredSections.Length; i++)
                        {
                            var sectionIndex = filteredSections[i];
                            ControladorSecao? secao = (ControladorSecao?)e.NewItems[i];

                            // The implement's map index comes from the dictionary, which the guard
                            // at the top has already shown to contain the identity.
                            MapaComponentMaquina.SetStatusFromSectionFromSelectedVehicle(MapaComponentMaquina.ImplementIndexDictionary[identidadeControlador], sectionIndex, secao is not null && secao.Status);
                        }
                        break;
                    // Remove and Reset carry a null NewItems, so they never reach this switch.
                    // Move is listed but makes no map update.
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        // Replace is handled like Add. The loop bound NewItems.Count equals
                        // filteredSections.Length after the length check.
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            var sectionIndex = filteredSections[i];
                            ControladorSecao? secao = (ControladorSecao?)e.NewItems[i];

                            MapaComponentMaquina.SetStatusFromSectionFromSelectedVehicle(MapaComponentMaquina.ImplementIndexDictionary[identidadeControlador], sectionIndex, secao is not null && secao.Status);
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        break;
                }
            }
        }


        /// <summary>
        /// Creates the map objects for an alarm pointer and, only the first time an identity is
        /// seen, gives it the next point-layer index.
        /// </summary>
        private void CriarApontamentoAlarme(ColecaoApontamentoAlarme apontamentoAlarme)
        {

            // Creation runs on every call, even when the identity already has an index.
            MapaComponentMaquina.CriarApontamentoAlarme(apontamentoAlarme);

            if (MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary.ContainsKey(apontamentoAlarme.Identidade))
                return;

            // The shared counter is incremented before use. If it was 4, this identity is
            // registered with 5. Alarm pointers and point telemetry draw from the same counter and
            // dictionary.
            MapaComponent.CurrentLayerPontosIndex++;
            MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary.Add(apontamentoAlarme.Identidade, MapaComponent.CurrentLayerPontosIndex);
        }

        /// <summary>
        /// Same as CriarApontamentoAlarme for point telemetry. The index it registers is what the
        /// visibility handlers look up later.
        /// </summary>
        private void CriarTelemetriaPontoal(ColecaoTelemetriaPontual telemetriasPontual)
        {

            MapaComponentMaquina.CriarTelemetriaPontoal(telemetriasPontual);

            if (MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary.ContainsKey(telemetriasPontual.Identidade))
                return;

            // Because the counter is shared, creating an alarm and then a point telemetry yields
            // consecutive indexes, for example 5 and 6.
            MapaComponent.CurrentLayerPontosIndex++;
            MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary.Add(telemetriasPontual.Identidade, MapaComponent.CurrentLayerPontosIndex);
        }
    }
}
