/*
 * Builds the map layers for telemetry, alarm, vehicle and implement collections and records, per
 * identity, which layer index each one occupies. Each Criar method first passes the collection to
 * MapaComponentMaquina and only then checks the matching dictionary. A new identity takes the next
 * value of a counter on MapaComponent, while a known identity keeps its index and the build call
 * still runs. Vehicles and implements throw instead on null or duplicate identities, and use
 * counters held on this class. Selecting a vehicle attaches a PropertyChanged handler that keeps
 * its floor lines and position in step with its status.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Presentation.View.Components.Maquina.MapaShape;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina;

public partial class MapaShapeMaquinaUI : MapaShapeUI
{
    /// <summary>
    /// The build call runs before the dictionary check, so a collection that is already registered
    /// is passed to the component again but keeps the polyline index it was first given.
    /// </summary>
    private void CriarTelemetriaIntermitente(ColecaoTelemetriaIntermitente telemetriasIntermitente)
    {
        MapaComponentMaquina.CriarTelemetriaIntermitente(telemetriasIntermitente);

        if (MapaComponentMaquina.TelemetriaIntermitenteLayerPolylineIndexDictionary.ContainsKey(telemetriasIntermitente.Identidade))
        {
            return;
        }

        // The counter is incremented before it is stored. If CurrentLayerPolylineIndex is 3, the
        // new identity is saved with 4 and the counter stays at 4.
        MapaComponent.CurrentLayerPolylineIndex++;
        MapaComponentMaquina.TelemetriaIntermitenteLayerPolylineIndexDictionary.Add(telemetriasIntermitente.Identidade, MapaComponent.CurrentLayerPolylineIndex);
    }

    private void CriarTelemetriaContinua(ColecaoTelemetriaContinua telemetriasContinuas)
    {
        // LegendaSecao is only ever set to true here, never cleared. Once any telemetry in the
        // collection has two or more sections, that collection object keeps using the per-section
        // build on later calls.
        if (telemetriasContinuas.Telemetrias.Any(x => x.Secoes.Count > 1))
        {
            telemetriasContinuas.LegendaSecao = true;
        }

        if (telemetriasContinuas.LegendaSecao)
        {
            MapaComponentMaquina.CriarTelemetriaContinuaPorSecao(telemetriasContinuas);
        }
        else
        {
            MapaComponentMaquina.CriarTelemetriaContinua(telemetriasContinuas);
        }

        // The index is assigned after either build path, using the polygon counter, with the same
        // pre-increment as the intermittent case.
        if (MapaComponentMaquina.TelemetriaContinuaLayerPolygonIndexDictionary.ContainsKey(telemetriasContinuas.Identidade))
        {
            return;
        }

        MapaComponent.CurrentLayerPolygonIndex++;
        MapaComponentMaquina.TelemetriaContinuaLayerPolygonIndexDictionary.Add(telemetriasContinuas.Identidade, MapaComponent.CurrentLayerPolygonIndex);
    }

    private void CriarApontamentoAlarmeResumido(ColecaoApontamentoAlarmeResumido apontamentoAlarmeResumido)
    {
        MapaComponentMaquina.CriarApontamentoAlarmeResumido(apontamentoAlarmeResumido);

        // Alarm summaries are stored in the dictionary named for point telemetry and draw from
        // CurrentLayerPontosIndex.
        if (MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary.ContainsKey(apontamentoAlarmeResumido.Identidade))
        {
            return;
        }

        MapaComponent.CurrentLayerPontosIndex++;
        MapaComponentMaquina.TelemetriaPontualLayerPontosIndexDictionary.Add(apontamentoAlarmeResumido.Identidade, MapaComponent.CurrentLayerPontosIndex);
    }

    private void AddBandeira(Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados.ApontamentoAlarmeResumido apontamentoAlarmeResumido)
    {
        // Only alarms whose identity equals the Bandeira alarm identity become flags. Any other
        // alarm returns without touching the map.
        if (apontamentoAlarmeResumido.Identidade.IdentidadeAlarme != Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes.FabricaIdentidadeAlarmeVeiculo.Bandeira)
        {
            return;
        }

        // The base method receives only the geometry, not the alarm itself.
        base.AddBandeira(apontamentoAlarmeResumido.Geometria);
    }

    private void CriarTelemetriaPontualResumida(ColecaoTelemetriaPontualResumida telemetriasPontualResumida)
    {
        // The collection's Visivel value is handed to the component at creation time.
        MapaComponentMaquina.CriarTelemetriaPontualResumida(telemetriasPontualResumida, telemetriasPontualResumida.Visivel);

        if (MapaComponentMaquina.TelemetriaPontualResumidaLayerPontosArrayIndexDictionary.ContainsKey(telemetriasPontualResumida.Identidade))
        {
            return;
        }

        MapaComponent.CurrentLayerPontosArrayIndex++;
        MapaComponentMaquina.TelemetriaPontualResumidaLayerPontosArrayIndexDictionary.Add(telemetriasPontualResumida.Identidade, MapaComponent.CurrentLayerPontosArrayIndex);
    }

    private void CriarTelemetriaIntermitenteResumida(ColecaoTelemetriaIntermitenteResumida telemetriasIntermitenteResumida)
    {
        // Visibility is forwarded here in the same way as for the point summaries, and the index
        // comes from the polyline-array counter.
        MapaComponentMaquina.CriarTelemetriaIntermitenteResumida(telemetriasIntermitenteResumida, telemetriasIntermitenteResumida.Visivel);

        if (MapaComponentMaquina.TelemetriaIntermitenteResumidaLayerPolylineArrayIndexDictionary.ContainsKey(telemetriasIntermitenteResumida.Identidade))
        {
            return;
        }

        MapaComponent.CurrentLayerPolylineArrayIndex++;
        MapaComponentMaquina.TelemetriaIntermitenteResumidaLayerPolylineArrayIndexDictionary.Add(telemetriasIntermitenteResumida.Identidade, MapaComponent.CurrentLayerPolylineArrayIndex);
    }

    private void CriarTelemetriaContinuaResumida(ColecaoTelemetriaContinuaResumida telemetriasContinuaResumida)
    {
        // Unlike the other summarized kinds, no visibility argument is passed to this build call.
        MapaComponentMaquina.CriarTelemetriaContinuaResumida(telemetriasContinuaResumida);

        if (MapaComponentMaquina.TelemetriaContinuaResumidaLayerPolygonResumidoIndexDictionary.ContainsKey(telemetriasContinuaResumida.Identidade))
        {
            return;
        }

        MapaComponent.CurrentLayerPolygonResumidoIndex++;
        MapaComponentMaquina.TelemetriaContinuaResumidaLayerPolygonResumidoIndexDictionary.Add(telemetriasContinuaResumida.Identidade, MapaComponent.CurrentLayerPolygonResumidoIndex);
    }

    /// <summary>
    /// Vehicles must be unique, so a repeated identity is an error here rather than a rebuild.
    /// </summary>
    private void AddVehicle(DispositivoTrabalhando vehicle)
    {
        if (vehicle == null)
        {
            throw new Exception("Dispositivo Trabalhando is null");
        }

        if (MapaComponentMaquina.VehiclesIndexDictionary.ContainsKey(vehicle.Identidade))
        {
            throw new Exception("You are trying to add the same vehicle twice");
        }

        // The component is updated before the counter. If AddVehicle throws, neither the counter
        // nor the dictionary changes.
        MapaComponentMaquina.AddVehicle(vehicle);

        CurrentVehiclesIndex++;

        MapaComponentMaquina.VehiclesIndexDictionary.Add(vehicle.Identidade, CurrentVehiclesIndex);
    }

    private void AddImplement(Controlador implement)
    {
        if (implement == null)
        {
            throw new Exception("Controlador is null");
        }

        if (MapaComponentMaquina.ImplementIndexDictionary.ContainsKey(implement.Identidade))
        {
            throw new Exception("You are trying to add the same controlador twice");
        }

        // Each implement is created with a fixed 1f argument.
        MapaComponentMaquina.CreateVehicleImplement(implement, 1f);

        CurrentImplementIndex++;

        MapaComponentMaquina.ImplementIndexDictionary.Add(implement.Identidade, CurrentImplementIndex);
    }

    private void RemoveSpecificVehicle(IdentidadeDispositivo identidadeDispositivo)
    {
        MapaComponentMaquina.RemoveSpecificVehicle(identidadeDispositivo);
        // Decrementing lets the next AddVehicle reuse the number. With the counter at 3, removal
        // leaves 2, and the next added vehicle is stored with 3.
        CurrentVehiclesIndex--;
    }

    /// <summary>
    /// There are three cases: no selection clears every highlight, a known vehicle is selected by
    /// its stored index, and an unknown vehicle throws. An unknown vehicle throws only if the
    /// vehicle list is non-empty.
    /// </summary>
    private void SetSelectedVehicle()
    {
        if (SelectedVehicle == null)
        {
            MapaComponentMaquina.UnselectAllVehicles();
        }
        else if (MapaComponentMaquina.VehiclesIndexDictionary.TryGetValue(SelectedVehicle.Identidade, out int value))
        {
            // Removing the handler before adding it keeps exactly one subscription when the same
            // vehicle is selected repeatedly.
            SelectedVehicle.PropertyChanged -= VeiculoSelecionadoPropertyChanged;
            SelectedVehicle.PropertyChanged += VeiculoSelecionadoPropertyChanged;
            MapaComponentMaquina.SelectVehicle(value);
        }
        else if (Veiculos?.Count > 0)
        {
            // When Veiculos is null or empty, an unmatched selection is ignored without any change
            // to the map.
            throw new Exception("The selected vehicle is not in the vehicle list");
        }
    }

    /// <summary>
    /// The handler reads SelectedVehicle rather than sender and reacts only to Status changes.
    /// </summary>
    private void VeiculoSelecionadoPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (SelectedVehicle == null)
        {
            return;
        }

        if (e.PropertyName != nameof(DispositivoTrabalhando.Status))
        {
            return;
        }

        // Floor lines are enabled at speeds of velocidadeMinima or above.
        MapaComponentMaquina.SetUpdateSelectedVehicleFloorLines(SelectedVehicle.Status.StatusSensorPosicao.Velocidade.Value >= velocidadeMinima);

        // Heading is applied only above velocidadeMinima. At a speed exactly equal to it, floor
        // lines are on but only the position is updated.
        if (!(SelectedVehicle.Status.StatusSensorPosicao.Velocidade.Value > velocidadeMinima))
        {
            MapaComponent.SetSelectedVehiclePosition(SelectedVehicle.Status.StatusSensorPosicao.Posicao);
        }
        else
        {
            SetSelectedVehiclePositionAndHeading(SelectedVehicle.Status.StatusSensorPosicao.Posicao, SelectedVehicle.Status.StatusSensorPosicao.Heading);
        }
    }
}
