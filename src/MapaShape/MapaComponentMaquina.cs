/*
 * Maps machine records onto the base map's layers, vehicles and implements. Each Registro overload
 * turns one record into a metre geometry and its sensor readings. Criar keeps, per primitive, just
 * the reading of the chosen sensor, so the layer's legend colours by that value. A collection's
 * layer goes to the slot its identity is registered at in the matching dictionary, or else to the
 * slot after the kind's Current index. AddTo appends to the Current layer, and the sensor setters
 * rebuild a registered layer. These methods read the identity dictionaries and Current indexes;
 * only RemoveSpecificVehicle changes a dictionary, removing and shifting entries.
 */
using System.Numerics;
using Solribex.Drawing.Application;
using Solribex.Drawing.Application.Screens.SinglePrecision;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Presentation.View.Components.MapaShape;

namespace Solribex.Presentation.View.Components.Maquina.MapaShape;

/// <summary>
/// The machine data of the 2D map: each telemetry or alarm collection is a layer, coloured per
/// record by the collection's legend for the reading of its sensor; vehicles and implements are
/// markers indexed by their identities.
/// </summary>
public class MapaComponentMaquina(ISinglePrecisionScreenFactory screenFactory, IImageFactory imageFactory) : MapaComponent(screenFactory, imageFactory)
{
    /// <summary>
    /// Short names for the base class's kd-tree lists.
    /// </summary>
    private List<Layer> Pontos => LayerPrimitiveKdTree.LayerPontos;
    private List<Layer> Polylines => LayerPrimitiveKdTree.LayerPolyLine;
    private List<Layer> Poligonos => LayerPrimitiveKdTree.LayerPolygono;
    private List<Layer> PontosArray => LayerPrimitiveKdTree.LayerPontosArray;
    private List<Layer> PolylinesArray => LayerPrimitiveKdTree.LayerPolylineArray;
    private List<Layer> PoligonosResumidos => LayerPrimitiveKdTree.LayerPolygonResumido;

    /// <summary>Point layers of alarms, summarised alarms and point telemetry.</summary>
    public Dictionary<Guid, int> TelemetriaPontualLayerPontosIndexDictionary { get; } = new();
    /// <summary>
    /// Maps a collection identity to its layer index in the polyline list.
    /// </summary>
    public Dictionary<Guid, int> TelemetriaIntermitenteLayerPolylineIndexDictionary { get; } = new();
    public Dictionary<Guid, int> TelemetriaContinuaLayerPolygonIndexDictionary { get; } = new();
    public Dictionary<Guid, int> TelemetriaPontualResumidaLayerPontosArrayIndexDictionary { get; } = new();
    public Dictionary<Guid, int> TelemetriaIntermitenteResumidaLayerPolylineArrayIndexDictionary { get; } = new();
    public Dictionary<Guid, int> TelemetriaContinuaResumidaLayerPolygonResumidoIndexDictionary { get; } = new();
    /// <summary>
    /// Maps a vehicle identity to its index in Vehicles; RemoveSpecificVehicle keeps both in step.
    /// </summary>
    public Dictionary<IdentidadeDispositivo, int> VehiclesIndexDictionary { get; } = new();
    /// <summary>
    /// Maps a controller identity to an implement index.
    /// </summary>
    public Dictionary<IdentidadeDispositivoControlando, int> ImplementIndexDictionary { get; } = new();

    #region Layers

    /// <summary>
    /// Takes the first reading whose identity equals the sensor; when none matches, the value is 0.
    /// </summary>
    private static double Valor(IEnumerable<LeituraSensor> leituras, IdentidadeSensor? sensor) =>
        leituras.FirstOrDefault(l => l.IdentidadeSensor == sensor)?.Valor ?? 0;

    /// <summary>Rebuilds the collection's layer in place when its identity is registered, else puts it at the kind's next index.</summary>
    private void Criar(List<Layer> kind, FormaLayer forma, Dictionary<Guid, int> indexes, int current, Colecao colecao, IdentidadeSensor? sensor, bool visivel, IEnumerable<(Vector2[] Geometria, IEnumerable<LeituraSensor> Leituras)> registros)
    {
        // Each primitive carries a single value, so column 0 is always the one coloured.
        var layer = NovaLayer(forma, colecao.Legenda, 0, visivel);
        layer.Sensor = sensor;
        foreach (var (geometria, leituras) in registros) layer.Add(geometria, [Valor(leituras, sensor)]);
        // For example, with CurrentLayerPontosIndex at its default -1, an unregistered collection
        // goes to slot 0. Nothing here advances the Current index.
        Place(kind, indexes.TryGetValue(colecao.Identidade, out int index) ? index : current + 1, layer);
        Changed(true);
    }

    /// <summary>Appends to the kind's current layer, coloured with that layer's legend and sensor.</summary>
    private void AddTo(List<Layer> kind, int current, IEnumerable<(Vector2[] Geometria, IEnumerable<LeituraSensor> Leituras)> registros)
    {
        // An invalid Current index returns without Changed. The layer's stored Sensor makes new
        // records coloured by the same reading as the rest.
        if (At(kind, current) is not { } layer) return;
        foreach (var (geometria, leituras) in registros) layer.Add(geometria, [Valor(leituras, layer.Sensor)]);
        Changed(true);
    }

    private void SetNewLegenda(List<Layer> kind, Dictionary<Guid, int> indexes, Guid identidade, LegendWithPaint legenda)
    {
        // An unregistered identity is ignored and no redraw is requested.
        if (indexes.TryGetValue(identidade, out int index)) SetLegenda(kind, index, legenda);
    }

    /// <summary>
    /// Alarm collections share the point list and dictionary with point telemetry.
    /// </summary>
    private void Alarme(ColecaoApontamentoAlarme c, IdentidadeSensor? s) =>
        Criar(Pontos, FormaLayer.Ponto, TelemetriaPontualLayerPontosIndexDictionary, CurrentLayerPontosIndex, c, s, c.Visivel, c.Alarmes.Select(Registro));

    private void Pontual(ColecaoTelemetriaPontual c, IdentidadeSensor? s) =>
        Criar(Pontos, FormaLayer.Ponto, TelemetriaPontualLayerPontosIndexDictionary, CurrentLayerPontosIndex, c, s, c.Visivel, c.Telemetrias.Select(Registro));

    private void Intermitente(ColecaoTelemetriaIntermitente c, IdentidadeSensor? s) =>
        Criar(Polylines, FormaLayer.Linha, TelemetriaIntermitenteLayerPolylineIndexDictionary, CurrentLayerPolylineIndex, c, s, c.Visivel, c.Telemetrias.Select(Registro));

    /// <summary>
    /// With porSecao, each record becomes one polygon per section, each coloured by that section's
    /// own readings.
    /// </summary>
    private void Continua(ColecaoTelemetriaContinua c, IdentidadeSensor? s, bool porSecao) =>
        Criar(Poligonos, FormaLayer.Poligono, TelemetriaContinuaLayerPolygonIndexDictionary, CurrentLayerPolygonIndex, c, s, c.Visivel,
            porSecao ? c.Telemetrias.SelectMany(PorSecao) : c.Telemetrias.Select(Registro));

    /// <summary>
    /// Visibility comes from the argument, not from the collection.
    /// </summary>
    private void PontualResumida(ColecaoTelemetriaPontualResumida c, IdentidadeSensor? s, bool visivel) =>
        Criar(PontosArray, FormaLayer.Ponto, TelemetriaPontualResumidaLayerPontosArrayIndexDictionary, CurrentLayerPontosArrayIndex, c, s, visivel, c.Telemetrias.Select(Registro));

    private void IntermitenteResumida(ColecaoTelemetriaIntermitenteResumida c, IdentidadeSensor? s, bool visivel) =>
        Criar(PolylinesArray, FormaLayer.Linha, TelemetriaIntermitenteResumidaLayerPolylineArrayIndexDictionary, CurrentLayerPolylineArrayIndex, c, s, visivel, c.Telemetrias.Select(Registro));

    private void ContinuaResumida(ColecaoTelemetriaContinuaResumida c, IdentidadeSensor? s) =>
        Criar(PoligonosResumidos, FormaLayer.Poligono, TelemetriaContinuaResumidaLayerPolygonResumidoIndexDictionary, CurrentLayerPolygonResumidoIndex, c, s, c.Visivel, c.Telemetrias.Select(Registro));

    private (Vector2[], IEnumerable<LeituraSensor>) Registro(ApontamentoAlarme r) => (Ponto(r.Posicao), r.Sensores);
    /// <summary>
    /// Summarised alarms carry no readings, so every point is valued 0.
    /// </summary>
    private (Vector2[], IEnumerable<LeituraSensor>) Registro(ApontamentoAlarmeResumido r) => (Ponto(r.Geometria), []);
    private (Vector2[], IEnumerable<LeituraSensor>) Registro(TelemetriaPontual r) => (Ponto(r.Posicao), r.Sensores);
    private (Vector2[], IEnumerable<LeituraSensor>) Registro(TelemetriaIntermitente r) => (Linha(r.Linha), r.Sensores);
    private (Vector2[], IEnumerable<LeituraSensor>) Registro(TelemetriaContinuaGeometria r) => (Poligono(r.Geometria), r.Sensores);
    /// <summary>
    /// The cast gives the tuple the same element type as the other overloads.
    /// </summary>
    private IEnumerable<(Vector2[], IEnumerable<LeituraSensor>)> PorSecao(TelemetriaContinuaGeometria r) => r.Secoes.Select(s => (Poligono(s.Geometria), (IEnumerable<LeituraSensor>)s.Sensores));
    private (Vector2[], IEnumerable<LeituraSensor>) Registro(TelemetriaPontualResumida r) => (Ponto(r.Posicao), r.Sensores);
    private (Vector2[], IEnumerable<LeituraSensor>) Registro(TelemetriaIntermitenteResumida r) => (Linha(r.Linha), r.Sensores);
    /// <summary>
    /// The readings used are the section averages.
    /// </summary>
    private (Vector2[], IEnumerable<LeituraSensor>) Registro(TelemetriaContinuaResumidaGeometria r) => (Poligono(r.Geometria), r.MediaSensoresSecao);

    public void CriarApontamentoAlarme(ColecaoApontamentoAlarme colecao) => Alarme(colecao, colecao.IdentidadeSensor);
    public void CriarTelemetriaPontoal(ColecaoTelemetriaPontual colecao) => Pontual(colecao, colecao.IdentidadeSensor);
    public void CriarTelemetriaIntermitente(ColecaoTelemetriaIntermitente colecao) => Intermitente(colecao, colecao.IdentidadeSensor);

    /// <summary>One polygon per record; CriarTelemetriaContinuaPorSecao draws one per section.</summary>
    public void CriarTelemetriaContinua(ColecaoTelemetriaContinua colecao) => Continua(colecao, colecao.IdentidadeSensor, false);
    public void CriarTelemetriaContinuaPorSecao(ColecaoTelemetriaContinua colecao) => Continua(colecao, colecao.IdentidadeSensor, true);

    /// <summary>Summarised alarms have no sensor: their points take the legend's paint for 0.</summary>
    public void CriarApontamentoAlarmeResumido(ColecaoApontamentoAlarmeResumido colecao) =>
        Criar(Pontos, FormaLayer.Ponto, TelemetriaPontualLayerPontosIndexDictionary, CurrentLayerPontosIndex, colecao, null, colecao.Visivel, colecao.Alarmes.Select(Registro));

    public void CriarTelemetriaPontualResumida(ColecaoTelemetriaPontualResumida colecao, bool visivel) => PontualResumida(colecao, colecao.IdentidadeSensor, visivel);
    public void CriarTelemetriaIntermitenteResumida(ColecaoTelemetriaIntermitenteResumida colecao, bool visivel) => IntermitenteResumida(colecao, colecao.IdentidadeSensor, visivel);
    public void CriarTelemetriaContinuaResumida(ColecaoTelemetriaContinuaResumida colecao) => ContinuaResumida(colecao, colecao.IdentidadeSensor);

    public void AddToApontamentoAlarme(IEnumerable<ApontamentoAlarme> registros) => AddTo(Pontos, CurrentLayerPontosIndex, registros.Select(Registro));
    public void AddToTelemetriaPontoal(IEnumerable<TelemetriaPontual> registros) => AddTo(Pontos, CurrentLayerPontosIndex, registros.Select(Registro));
    public void AddToTelemetriaIntermitente(IEnumerable<TelemetriaIntermitente> registros) => AddTo(Polylines, CurrentLayerPolylineIndex, registros.Select(Registro));
    /// <summary>
    /// Appends one polygon per section, unlike AddToTelemetriaContinua, which appends one per
    /// record.
    /// </summary>
    public void AddToTelemetriaContinuaPorSecao(IEnumerable<TelemetriaContinuaGeometria> registros) => AddTo(Poligonos, CurrentLayerPolygonIndex, registros.SelectMany(PorSecao));
    public void AddToTelemetriaContinua(IEnumerable<TelemetriaContinuaGeometria> registros) => AddTo(Poligonos, CurrentLayerPolygonIndex, registros.Select(Registro));
    public void AddToApontamentoAlarmeResumido(IEnumerable<ApontamentoAlarmeResumido> registros) => AddTo(Pontos, CurrentLayerPontosIndex, registros.Select(Registro));
    public void AddToTelemetriaPontualResumida(IEnumerable<TelemetriaPontualResumida> registros) => AddTo(PontosArray, CurrentLayerPontosArrayIndex, registros.Select(Registro));
    public void AddTelemetriaIntermitenteResumida(IEnumerable<TelemetriaIntermitenteResumida> registros) => AddTo(PolylinesArray, CurrentLayerPolylineArrayIndex, registros.Select(Registro));
    public void AddTelemetriaContinuaResumida(IEnumerable<TelemetriaContinuaResumidaGeometria> registros) => AddTo(PoligonosResumidos, CurrentLayerPolygonResumidoIndex, registros.Select(Registro));

    public void SetNewLegendaTelemetriaPontualOrApontamentoAlarme(Guid identidade, LegendWithPaint legenda) => SetNewLegenda(Pontos, TelemetriaPontualLayerPontosIndexDictionary, identidade, legenda);
    public void SetNewLegendaTelemetriaIntermitente(Guid identidade, LegendWithPaint legenda) => SetNewLegenda(Polylines, TelemetriaIntermitenteLayerPolylineIndexDictionary, identidade, legenda);
    public void SetNewLegendaTelemetriaContinua(Guid identidade, LegendWithPaint legenda) => SetNewLegenda(Poligonos, TelemetriaContinuaLayerPolygonIndexDictionary, identidade, legenda);
    /// <summary>Summarised point telemetry is a point-array layer; summarised alarms are point layers.</summary>
    public void SetNewLegendaTelemetriaPontualOrApontamentoAlarmeResumido(Guid identidade, LegendWithPaint legenda)
    {
        // Both kinds are tried, so an identity registered in both has both layers recoloured.
        SetNewLegenda(PontosArray, TelemetriaPontualResumidaLayerPontosArrayIndexDictionary, identidade, legenda);
        SetNewLegenda(Pontos, TelemetriaPontualLayerPontosIndexDictionary, identidade, legenda);
    }
    public void SetNewLegendaTelemetriaIntermitenteResumida(Guid identidade, LegendWithPaint legenda) => SetNewLegenda(PolylinesArray, TelemetriaIntermitenteResumidaLayerPolylineArrayIndexDictionary, identidade, legenda);
    public void SetNewLegendaTelemetriaContinuaResumida(Guid identidade, LegendWithPaint legenda) => SetNewLegenda(PoligonosResumidos, TelemetriaContinuaResumidaLayerPolygonResumidoIndexDictionary, identidade, legenda);

    /// <summary>The sensor setters recolour a registered collection's layer by rebuilding it in place.</summary>
    public void SetNewSensorIndexApontamentoAlarme(ColecaoApontamentoAlarme colecao, IdentidadeSensor sensor)
    {
        // The rebuild takes the legend and visibility from the collection again, so a legend set
        // earlier through SetNewLegenda is replaced by the collection's own.
        if (TelemetriaPontualLayerPontosIndexDictionary.ContainsKey(colecao.Identidade)) Alarme(colecao, sensor);
    }

    public void SetNewSensorIndexTelemetriaPontual(ColecaoTelemetriaPontual colecao, IdentidadeSensor sensor)
    {
        if (TelemetriaPontualLayerPontosIndexDictionary.ContainsKey(colecao.Identidade)) Pontual(colecao, sensor);
    }

    public void SetNewSensorIndexTelemetriaIntermitente(ColecaoTelemetriaIntermitente colecao, IdentidadeSensor sensor)
    {
        if (TelemetriaIntermitenteLayerPolylineIndexDictionary.ContainsKey(colecao.Identidade)) Intermitente(colecao, sensor);
    }

    public void SetNewSensorIndexTelemetriaContinua(ColecaoTelemetriaContinua colecao, IdentidadeSensor sensor)
    {
        // LegendaSecao picks per-section or per-record polygons for the rebuilt layer.
        if (TelemetriaContinuaLayerPolygonIndexDictionary.ContainsKey(colecao.Identidade)) Continua(colecao, sensor, colecao.LegendaSecao);
    }

    public void SetNewSensorIndexTelemetriaPontualResumida(ColecaoTelemetriaPontualResumida colecao, IdentidadeSensor sensor)
    {
        if (TelemetriaPontualResumidaLayerPontosArrayIndexDictionary.ContainsKey(colecao.Identidade)) PontualResumida(colecao, sensor, colecao.Visivel);
    }

    public void SetNewSensorIndexTelemetriaIntermitenteResumida(ColecaoTelemetriaIntermitenteResumida colecao, IdentidadeSensor sensor)
    {
        if (TelemetriaIntermitenteResumidaLayerPolylineArrayIndexDictionary.ContainsKey(colecao.Identidade)) IntermitenteResumida(colecao, sensor, colecao.Visivel);
    }

    public void SetNewSensorIndexTelemetriaContinuaResumida(ColecaoTelemetriaContinuaResumida colecao, IdentidadeSensor sensor)
    {
        if (TelemetriaContinuaResumidaLayerPolygonResumidoIndexDictionary.ContainsKey(colecao.Identidade)) ContinuaResumida(colecao, sensor);
    }

    #endregion

    #region Vehicles and implements

    public void AddVehicle(DispositivoTrabalhando vehicle)
    {
        // With no status the marker sits at Vector2.Zero heading 0; otherwise the conversion may
        // fix the map's reference.
        var posicao = vehicle.Status?.StatusSensorPosicao;
        Vehicles.Add(new VehicleMarker
        {
            Position = posicao is null ? Vector2.Zero : ToMetres(posicao.Posicao),
            Heading = posicao is null ? 0 : (float)posicao.Heading.ToRadian().Value,
        });
        Changed(true);
    }

    /// <summary>Drops the vehicle's marker and its index, moving the later indexes down one.</summary>
    public void RemoveSpecificVehicle(IdentidadeDispositivo identidade)
    {
        // For example, with vehicles 0, 1, 2, vehicle 2 selected and vehicle 1 removed: the
        // selection becomes 1, and the entry that held 2 becomes 1.
        if (!VehiclesIndexDictionary.Remove(identidade, out int index)) return;
        Vehicles.RemoveAt(index);
        if (SelectedVehicle == index) SelectedVehicle = -1;
        else if (SelectedVehicle > index) SelectedVehicle--;
        foreach (var later in VehiclesIndexDictionary.Where(p => p.Value > index).Select(p => p.Key).ToList())
            VehiclesIndexDictionary[later]--;
        Changed(true);
    }

    public void SelectVehicle(int index)
    {
        // The index is not range-checked. The track is cleared so it starts from the new
        // selection's next position.
        SelectedVehicle = index;
        Track.Clear();
        Changed(true);
    }

    public void UnselectAllVehicles() => SelectVehicle(-1);

    /// <summary>While on, the selected vehicle leaves its track as it moves.</summary>
    public void SetUpdateSelectedVehicleFloorLines(bool update) => updateFloorLines = update;

    public void CreateVehicleImplement(Controlador controlador, float sectionWidth)
    {
        // ToArray copies the section states, so later changes to the controller show only through
        // SetStatusFromSectionFromSelectedVehicle.
        Implements.Add(new Implement(sectionWidth, controlador.Secoes.Select(s => s.Status).ToArray()));
        Changed(true);
    }

    public void SetStatusFromSectionFromSelectedVehicle(int implement, int section, bool status)
    {
        // Both indexes go straight into the lists and array, so out-of-range values throw.
        Implements[implement].Secoes[section] = status;
        Changed(true);
    }

    public void ClearAllImplements()
    {
        Implements.Clear();
        Changed(true);
    }

    #endregion
}
