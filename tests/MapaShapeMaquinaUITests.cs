/*
 * Headless UI tests for the machine shape map control. Vehicles, implements, telemetry and alarm
 * groups, flags and shape layers are given to it through bindable collections, and the tests
 * inspect the layers and primitives of its inner map component. Each group has a legend and a
 * selected sensor or column, and the tests change legend, sensor, column, visibility and
 * membership, then check the resulting paints, primitives and visibility. For the report
 * properties, items added to a group after the control is built still appear in the layer, in the
 * order they were added.
 */
using System.Collections.ObjectModel;
using Avalonia.Headless.XUnit;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View.Components.MapaShape;
using Xunit;
using static Solribex.Presentation.View.Components.Avalonia.Maquina.Tests.Helpers;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina.Tests;

public class MapaShapeMaquinaUITests
{
    /// <summary>
    /// A segment 0.001° long running east at the given north offset.
    /// </summary>
    static GeoPolyLine2D Linha(double north) => new(At(north, 0), At(north, 0.001));

    static GeoPolygon2D Quadrado(double north, double east)
    {
        var contorno = new GeoPolyLine2D(At(north, east), At(north, east + 0.001), At(north + 0.001, east + 0.001), At(north + 0.001, east));
        return new GeoPolygon2D(ref contorno);
    }

    /// <summary>
    /// Paint colours in layer order, one per drawn item, so the assertions compare per-item
    /// colours.
    /// </summary>
    static Color[] Cores(Layer layer) => layer.Paints.Select(p => p.Color).ToArray();

    [AvaloniaFact]
    public void Vehicles_are_added_the_first_selected_and_a_removed_one_drops_its_index()
    {
        var (first, second) = (Veiculo(), Veiculo());
        var map = new MapaShapeMaquinaUI { Veiculos = [first, second] };
        Show(map);

        // The first vehicle becomes selected, and the inner component records the selection as its
        // index, 0.
        Assert.Same(first, map.SelectedVehicle);
        Assert.Equal(2, map.MapaComponent.Vehicles.Count);
        Assert.Equal(0, map.MapaComponent.SelectedVehicle);

        // Removing the selected vehicle clears the selection and moves second to index 0.
        // Re-adding first appends it at index 1, keyed by its identity.
        map.Veiculos!.Remove(first);
        Assert.Null(map.SelectedVehicle);
        Assert.Single(map.MapaComponent.Vehicles);
        Assert.Equal(0, map.MapaComponentMaquina.VehiclesIndexDictionary[second.Identidade]);
        map.Veiculos.Add(first);
        Assert.Equal(1, map.MapaComponentMaquina.VehiclesIndexDictionary[first.Identidade]);

        // A new collection replaces the vehicles and a selection that is not in it.
        var third = Veiculo();
        map.Veiculos = [third];
        Assert.Single(map.MapaComponent.Vehicles);
        Assert.Same(third, map.SelectedVehicle);
        Assert.Equal(0, map.MapaComponent.SelectedVehicle);
    }

    [AvaloniaFact]
    public void Adding_vehicles_refuses_null_duplicates_and_a_selection_outside_the_list()
    {
        var vehicle = Veiculo();
        // Assert.Throws matches the exact type, so null entries, the same vehicle twice and a
        // selection outside the list must each throw Exception itself.
        Assert.Throws<Exception>(() => new MapaShapeMaquinaUI { Veiculos = [null!] });
        Assert.Throws<Exception>(() => new MapaShapeMaquinaUI { Veiculos = [vehicle, vehicle] });
        var map = new MapaShapeMaquinaUI { Veiculos = [vehicle] };
        Assert.Throws<Exception>(() => map.SelectedVehicle = Veiculo());
    }

    [AvaloniaFact]
    public void Two_maps_in_one_process_each_take_their_vehicle()
    {
        // Each instance keeps its own vehicle list, so both hold exactly one.
        var (a, b) = (new MapaShapeMaquinaUI { Veiculos = [Veiculo()] }, new MapaShapeMaquinaUI { Veiculos = [Veiculo()] });
        Assert.Single(a.MapaComponent.Vehicles);
        Assert.Single(b.MapaComponent.Vehicles);
    }

    [AvaloniaFact]
    public void The_selected_vehicle_follows_its_status_turning_only_above_the_minimum_speed()
    {
        var vehicle = Veiculo();
        var map = new MapaShapeMaquinaUI { Veiculos = [vehicle] };
        Show(map);
        var marker = map.MapaComponent.Vehicles[0];

        // Moving 0.0001° north puts the marker 11.07 m up Y with X at 0. Heading 90 becomes π/2 on
        // the marker, and each accepted status adds a track point, giving 2.
        vehicle.Status = Status(10, At(0, 0), 90);
        vehicle.Status = Status(10, At(0.0001, 0), 90);
        Assert.Equal(11.07, marker.Position.Y, 1);
        Assert.Equal(0, marker.Position.X, 1);
        Assert.Equal(MathF.PI / 2, marker.Heading, 3);
        Assert.Equal(2, map.MapaComponent.Track.Count);

        // At exactly the minimum speed the track grows but the heading is kept; below it neither.
        vehicle.Status = Status(1, At(0.0002, 0), 0);
        Assert.Equal(MathF.PI / 2, marker.Heading, 3);
        Assert.Equal(3, map.MapaComponent.Track.Count);
        vehicle.Status = Status(0.5f, At(0.0003, 0), 180);
        // The position still follows below the minimum speed: three steps of 0.0001° north give 3
        // × 11.07 = 33.2 m.
        Assert.Equal(33.2, marker.Position.Y, 1);
        Assert.Equal(MathF.PI / 2, marker.Heading, 3);
        Assert.Equal(3, map.MapaComponent.Track.Count);
    }

    [AvaloniaFact]
    public void An_implement_section_switching_off_is_drawn_off()
    {
        // With all three sections on, no grey (120,120,120) is drawn. Replacing the middle section
        // with an off one passes [true,false,true] to the implement, and grey appears.
        var secoes = new ObservableCollection<ControladorSecao>([new(true), new(true), new(true)]);
        var implemento = new Controlador(new IdentidadeDispositivoControlando(Guid.NewGuid()), secoes);
        var map = new MapaShapeMaquinaUI { Veiculos = [Veiculo()], Implements = [implemento] };
        var window = Show(map);
        var desligada = new Color(120, 120, 120, 255);
        Assert.False(HasColour(Frame(window), desligada));

        secoes[1] = new ControladorSecao(false);
        Assert.Equal([true, false, true], map.MapaComponent.Implements[0].Secoes);
        Assert.True(HasColour(Frame(window), desligada));
    }

    [AvaloniaFact]
    public void Point_telemetry_draws_hides_and_recolours_and_its_report_grows_bound_alone()
    {
        var colecao = new ColecaoTelemetriaPontual(Legenda(), Dose);
        // Dose readings of 10 and 60 give red and blue. Both Vazao readings are 60, so switching
        // the sensor turns both points blue.
        colecao.Telemetrias.Add(new TelemetriaPontual(At(0, 0), Leituras(10, 60)));
        colecao.Telemetrias.Add(new TelemetriaPontual(At(0.001, 0), Leituras(60, 60)));
        var map = new MapaShapeMaquinaUI { ColecaoDeColecaoTelemetriaPontual = [colecao] };
        var window = Show(map);
        var layer = map.MapaComponent.LayerPrimitiveKdTree.LayerPontos[0];

        var frame = Frame(window);
        Assert.True(HasColour(frame, Red) && HasColour(frame, Blue));
        colecao.IdentidadeSensor = Vazao;
        Assert.Equal([Blue, Blue], Cores(map.MapaComponent.LayerPrimitiveKdTree.LayerPontos[0]));
        colecao.Visivel = false;
        Assert.False(map.MapaComponent.LayerPrimitiveKdTree.LayerPontos[0].Visible);
        Assert.False(HasColour(Frame(window), Blue));
        // Removing the group empties layer 0 but keeps the layer at index 0.
        map.ColecaoDeColecaoTelemetriaPontual.Remove(colecao);
        Assert.Empty(map.MapaComponent.LayerPrimitiveKdTree.LayerPontos[0].Primitivas);

        var relatorio = new ColecaoTelemetriaPontual(Legenda(), Dose);
        relatorio.Telemetrias.Add(new TelemetriaPontual(At(0, 0), Leituras(10)));
        // The report is built before the second point is added, and that later point still appears
        // after the first: red, then blue.
        var report = new MapaShapeMaquinaUI { ColecaoDeColecaoTelemetriaPontualRelatorio = [relatorio] };
        relatorio.Telemetrias.Add(new TelemetriaPontual(At(0.001, 0), Leituras(60)));
        Assert.Equal([Red, Blue], Cores(report.MapaComponent.LayerPrimitiveKdTree.LayerPontos[0]));
    }

    [AvaloniaFact]
    public void A_legend_gives_each_range_its_paint_from_its_minimum_up_to_its_maximum()
    {
        var colecao = new ColecaoTelemetriaPontual(Legenda(), Dose);
        // Minimums are inclusive: 0 and 49.9 are red, 50 and 99.9 blue. Maximums are exclusive, so
        // 100 falls outside every range and, like -1, takes the default green.
        foreach (var valor in new[] { 0, 49.9, 50, 99.9, 100, -1 })
            colecao.Telemetrias.Add(new TelemetriaPontual(At(0, 0), Leituras(valor)));
        var map = new MapaShapeMaquinaUI { ColecaoDeColecaoTelemetriaPontual = [colecao] };

        Assert.Equal([Red, Red, Blue, Blue, Green, Green], Cores(map.MapaComponent.LayerPrimitiveKdTree.LayerPontos[0]));
    }

    [AvaloniaFact]
    public void Intermittent_telemetry_draws_lines_hides_and_recolours_and_its_report_grows_bound_alone()
    {
        var colecao = new ColecaoTelemetriaIntermitente(Legenda(), Dose);
        colecao.Telemetrias.Add(new TelemetriaIntermitente(Linha(0), Leituras(10, 60)));
        var map = new MapaShapeMaquinaUI { ColecaoDeColecaoTelemetriaIntermitente = [colecao] };
        var window = Show(map);

        Assert.True(HasColour(Frame(window), Red));
        // Switching to Vazao, whose reading is 60, recolours the line blue.
        colecao.IdentidadeSensor = Vazao;
        Assert.Equal([Blue], Cores(map.MapaComponent.LayerPrimitiveKdTree.LayerPolyLine[0]));
        colecao.Visivel = false;
        Assert.False(HasColour(Frame(window), Blue));
        // Removing the group empties layer 0 but keeps its slot.
        map.ColecaoDeColecaoTelemetriaIntermitente.Remove(colecao);
        Assert.Empty(map.MapaComponent.LayerPrimitiveKdTree.LayerPolyLine[0].Primitivas);

        var relatorio = new ColecaoTelemetriaIntermitente(Legenda(), Dose);
        relatorio.Telemetrias.Add(new TelemetriaIntermitente(Linha(0), Leituras(10)));
        var report = new MapaShapeMaquinaUI { ColecaoDeColecaoTelemetriaIntermitenteRelatorio = [relatorio] };
        relatorio.Telemetrias.Add(new TelemetriaIntermitente(Linha(0.001), Leituras(60)));
        Assert.Equal([Red, Blue], Cores(report.MapaComponent.LayerPrimitiveKdTree.LayerPolyLine[0]));
    }

    [AvaloniaFact]
    public void Continuous_telemetry_is_drawn_per_section_when_a_record_has_several_and_its_report_grows_bound_alone()
    {
        var colecao = new ColecaoTelemetriaContinua(Legenda(), Dose);
        // This record has two sections, so each section is drawn with its own reading, 10 red and
        // 60 blue, instead of the record's 75. LegendaSecao reports that mode.
        colecao.Telemetrias.Add(new TelemetriaContinuaGeometria(Quadrado(0, 0), Leituras(75),
            [new(Quadrado(0, 0), Leituras(10)), new(Quadrado(0, 0.001), Leituras(60))]));
        var map = new MapaShapeMaquinaUI { ColecaoDeColecaoTelemetriaContinua = [colecao] };
        var window = Show(map);

        Assert.True(colecao.LegendaSecao);
        Assert.Equal([Red, Blue], Cores(map.MapaComponent.LayerPrimitiveKdTree.LayerPolygono[0]));
        var frame = Frame(window);
        Assert.True(HasColour(frame, Red) && HasColour(frame, Blue));
        colecao.Visivel = false;
        Assert.False(HasColour(Frame(window), Red));

        var relatorio = new ColecaoTelemetriaContinua(Legenda(), Dose);
        // With a single section, the colour follows the record's reading, not the section's: the
        // first record is 10, red, and the second 60, blue.
        relatorio.Telemetrias.Add(new TelemetriaContinuaGeometria(Quadrado(0, 0), Leituras(10), [new(Quadrado(0, 0), Leituras(60))]));
        var report = new MapaShapeMaquinaUI { ColecaoDeColecaoTelemetriaContinuaRelatorio = [relatorio] };
        relatorio.Telemetrias.Add(new TelemetriaContinuaGeometria(Quadrado(0.001, 0), Leituras(60), [new(Quadrado(0, 0), Leituras(10))]));
        Assert.Equal([Red, Blue], Cores(report.MapaComponent.LayerPrimitiveKdTree.LayerPolygono[0]));
    }

    [AvaloniaFact]
    public void Alarms_are_point_layers_recoloured_by_a_new_legend_and_emptied_when_removed()
    {
        var colecao = new ColecaoApontamentoAlarme(Legenda(), Dose);
        colecao.Alarmes.Add(new ApontamentoAlarme(At(0, 0), Leituras(10)));
        var map = new MapaShapeMaquinaUI { ColecaoDeColecaoApontamentoAlarme = [colecao] };

        Assert.Equal([Red], Cores(map.MapaComponent.LayerPrimitiveKdTree.LayerPontos[0]));
        // A legend with no ranges paints the alarm in its default, green.
        colecao.Legenda = new LegendWithPaint([], new Paint(4, Green));
        Assert.Equal([Green], Cores(map.MapaComponent.LayerPrimitiveKdTree.LayerPontos[0]));
        map.ColecaoDeColecaoApontamentoAlarme.Remove(colecao);
        Assert.Empty(map.MapaComponent.LayerPrimitiveKdTree.LayerPontos[0].Primitivas);
    }

    [AvaloniaFact]
    public void Summarised_alarms_are_a_point_layer_that_Visivel_hides()
    {
        var colecao = new ColecaoApontamentoAlarmeResumido(Legenda());
        // The alarm identity is not the flag one, so it becomes a point primitive.
        colecao.Alarmes.Add(new ApontamentoAlarmeResumido(new(new IdentidadeAlarme("Outro")), At(0, 0)));
        // Only groups added to the bound collection are watched for property changes.
        var map = new MapaShapeMaquinaUI { ColecaoDeColecaoApontamentoAlarmeResumido = [] };
        map.ColecaoDeColecaoApontamentoAlarmeResumido.Add(colecao);

        Assert.Equal([Red], Cores(map.MapaComponent.LayerPrimitiveKdTree.LayerPontos[0]));
        colecao.Legenda = new LegendWithPaint([], new Paint(4, Green));
        Assert.Equal([Green], Cores(map.MapaComponent.LayerPrimitiveKdTree.LayerPontos[0]));
        colecao.Visivel = false;
        Assert.False(map.MapaComponent.LayerPrimitiveKdTree.LayerPontos[0].Visible);
    }

    [AvaloniaFact]
    public void Summarised_telemetry_gets_its_array_layers_and_its_reports_grow_bound_alone()
    {
        // Each summarised kind gets its own array layer: points in LayerPontosArray, lines in
        // LayerPolylineArray, polygons in LayerPolygonResumido. The line's reading of 60 makes it
        // blue.
        var pontual = new ColecaoTelemetriaPontualResumida(Legenda(), Dose);
        pontual.Telemetrias.Add(new TelemetriaPontualResumida(At(0, 0), Leituras(10)));
        var intermitente = new ColecaoTelemetriaIntermitenteResumida(Legenda(), Dose);
        intermitente.Telemetrias.Add(new TelemetriaIntermitenteResumida(Linha(0), Leituras(60)));
        var continua = new ColecaoTelemetriaContinuaResumida(Legenda(), Dose);
        continua.Telemetrias.Add(new TelemetriaContinuaResumidaGeometria(Quadrado(0, 0), Leituras(10)));
        var map = new MapaShapeMaquinaUI
        {
            ColecaoDeColecaoTelemetriaPontualResumida = [pontual],
            ColecaoDeColecaoTelemetriaIntermitenteResumida = [intermitente],
            ColecaoDeColecaoTelemetriaContinuaResumida = [continua],
        };
        var layers = map.MapaComponent.LayerPrimitiveKdTree;
        Assert.Equal([Red], Cores(layers.LayerPontosArray[0]));
        Assert.Equal([Blue], Cores(layers.LayerPolylineArray[0]));
        Assert.Equal([Red], Cores(layers.LayerPolygonResumido[0]));
        continua.Visivel = false;
        Assert.False(layers.LayerPolygonResumido[0].Visible);

        // The same groups are bound to a second control's report properties and then grown. Each
        // report layer lists the first item, then the new one; the polylines go from blue (60) to
        // red (10).
        var report = new MapaShapeMaquinaUI
        {
            ColecaoDeColecaoTelemetriaPontualResumidaRelatorio = [pontual],
            ColecaoDeColecaoTelemetriaIntermitenteResumidaRelatorio = [intermitente],
            ColecaoDeColecaoTelemetriaContinuaResumidaRelatorio = [continua],
        };
        pontual.Telemetrias.Add(new TelemetriaPontualResumida(At(0.001, 0), Leituras(60)));
        intermitente.Telemetrias.Add(new TelemetriaIntermitenteResumida(Linha(0.001), Leituras(10)));
        continua.Telemetrias.Add(new TelemetriaContinuaResumidaGeometria(Quadrado(0.001, 0), Leituras(60)));
        var reportLayers = report.MapaComponent.LayerPrimitiveKdTree;
        Assert.Equal([Red, Blue], Cores(reportLayers.LayerPontosArray[0]));
        Assert.Equal([Blue, Red], Cores(reportLayers.LayerPolylineArray[0]));
        Assert.Equal([Red, Blue], Cores(reportLayers.LayerPolygonResumido[0]));

        var outra = new ColecaoTelemetriaContinuaResumida(Legenda(), Dose);
        outra.Telemetrias.Add(new TelemetriaContinuaResumidaGeometria(Quadrado(0.002, 0), Leituras(60)));
        // Replacing the report collection empties layer 0 and puts the new group's polygon in a
        // new layer at index 1.
        report.ColecaoDeColecaoTelemetriaContinuaResumidaRelatorio = [outra];
        Assert.Empty(reportLayers.LayerPolygonResumido[0].Primitivas);
        Assert.Equal([Blue], Cores(reportLayers.LayerPolygonResumido[1]));
    }

    [AvaloniaFact]
    public void A_flag_alarm_set_through_Bandeiras_places_a_flag_that_HideShowBandera_hides()
    {
        var colecao = new ColecaoApontamentoAlarmeResumido(Legenda());
        colecao.Alarmes.Add(new ApontamentoAlarmeResumido(new(FabricaIdentidadeAlarmeVeiculo.Bandeira), At(0, 0)));
        colecao.Alarmes.Add(new ApontamentoAlarmeResumido(new(new IdentidadeAlarme("Outro")), At(0.001, 0)));
        var map = new MapaShapeMaquinaUI { Bandeiras = [colecao] };
        // The flag image is found through the image index dictionary under the key Bandeira.
        var bandeiras = map.MapaComponent.Images[map.MapaComponentMaquina.ImageIndexDictionary["Bandeira"]];

        // Only the alarm with the flag identity becomes a position; the Outro alarm does not.
        Assert.Single(bandeiras.Posicoes);
        colecao.Alarmes.Add(new ApontamentoAlarmeResumido(new(FabricaIdentidadeAlarmeVeiculo.Bandeira), At(0.002, 0)));
        Assert.Equal(2, bandeiras.Posicoes.Count);
        map.HideShowBandera(false);
        Assert.False(bandeiras.Visible);

        var outra = new ColecaoApontamentoAlarmeResumido(Legenda());
        outra.Alarmes.Add(new ApontamentoAlarmeResumido(new(FabricaIdentidadeAlarmeVeiculo.Bandeira), At(0.003, 0)));
        map.Bandeiras.Add(outra);
        Assert.Equal(3, bandeiras.Posicoes.Count);
        // Removing a group drops its flags and stops watching it, so the alarm added next adds
        // nothing. Reassigning Bandeiras with that group counts all three of its flag alarms,
        // including the one added while it was unbound.
        map.Bandeiras.Remove(colecao);
        Assert.Single(bandeiras.Posicoes);
        colecao.Alarmes.Add(new ApontamentoAlarmeResumido(new(FabricaIdentidadeAlarmeVeiculo.Bandeira), At(0.004, 0)));
        Assert.Single(bandeiras.Posicoes);
        map.Bandeiras = [colecao];
        Assert.Equal(3, bandeiras.Posicoes.Count);
    }

    [AvaloniaFact]
    public void Fixed_shape_layers_are_drawn_grown_hidden_recoloured_and_removed()
    {
        var (a, b) = (new InformacaoShapePonto(Legenda()), new InformacaoShapePonto(Legenda()));
        // a's point reads 10 in Coluna1 (red), b's reads 60 (blue) and the polygon 150 (green), so
        // all three colours are drawn.
        a.Pontos.Add(new ShapePonto { Ponto = At(0, 0), Coluna1 = 10, Coluna2 = 70 });
        b.Pontos.Add(new ShapePonto { Ponto = At(0.001, 0), Coluna1 = 60 });
        var poligono = new InformacaoShapePoligono(Legenda());
        poligono.Poligonos.Add(new ShapePoligono { Poligono = Quadrado(0.002, 0), Coluna1 = 150 });
        var map = new MapaShapeMaquinaUI { ColecaoDeInformacaoShapePonto = [a, b], ColecaoDeInformacaoShapePoligono = [poligono] };
        var window = Show(map);
        var layers = map.MapaComponent.LayerPrimitiveKdTree;

        var frame = Frame(window);
        Assert.True(HasColour(frame, Red) && HasColour(frame, Blue) && HasColour(frame, Green));
        // The added point has no column value yet still becomes a second primitive in a's layer.
        a.Pontos.Add(new ShapePonto { Ponto = At(0, 0.001) });
        Assert.Equal(2, layers.LayerPontos[0].Primitivas.Count);
        b.Visivel = false;
        Assert.False(HasColour(Frame(window), Blue));
        // Coluna2 selects a's value of 70, which is blue; an empty legend then paints it green.
        a.Coluna = ColunaSelecionada.Coluna2;
        Assert.Equal(Blue, layers.LayerPontos[0].Paints[0].Color);
        a.Legenda = new LegendWithPaint([], new Paint(4, Green));
        Assert.Equal(Green, layers.LayerPontos[0].Paints[0].Color);

        // RemoveAt empties point layer 0 but keeps its slot, while Clear drops every point layer;
        // the polygon layer is left alone.
        map.ColecaoDeInformacaoShapePonto!.RemoveAt(0);
        Assert.Empty(layers.LayerPontos[0].Primitivas);
        Assert.Single(layers.LayerPolygono[0].Primitivas);
        map.ColecaoDeInformacaoShapePonto.Clear();
        Assert.Empty(layers.LayerPontos);

        // A replacing layer info is followed, and the one it replaced no longer is.
        var novo = new InformacaoShapePoligono(Legenda());
        novo.Poligonos.Add(new ShapePoligono { Poligono = Quadrado(0.002, 0), Coluna1 = 10 });
        map.ColecaoDeInformacaoShapePoligono![0] = novo;
        poligono.Visivel = false;
        Assert.True(layers.LayerPolygono[0].Visible);
        novo.Legenda = new LegendWithPaint([], new Paint(4, Blue));
        Assert.Equal([Blue], Cores(layers.LayerPolygono[0]));
        map.ColecaoDeInformacaoShapePoligono.RemoveAt(0);
        Assert.Empty(layers.LayerPolygono[0].Primitivas);
    }

    [AvaloniaFact]
    public void Mutable_shape_layers_replace_remove_and_clear_single_shapes()
    {
        var poligonos = new InformacaoShapePoligono(Legenda());
        poligonos.Poligonos.Add(new ShapePoligono { Poligono = Quadrado(0, 0), Coluna1 = 10 });
        poligonos.Poligonos.Add(new ShapePoligono { Poligono = Quadrado(0.002, 0), Coluna1 = 60 });
        var map = new MapaShapeMaquinaUI { ColecaoDeInformacaoShapePoligonoMutable = [poligonos] };
        var window = Show(map);
        // A mutable layer keeps one primitive list per shape, Primitivas[i], and one paint per
        // shape.
        var layer = map.MapaComponent.LayerPolygonMutable[0];

        var frame = Frame(window);
        Assert.True(HasColour(frame, Red) && HasColour(frame, Blue));
        var antes = layer.Primitivas[1][0];
        // Replacing shape 1 swaps its primitive but keeps its blue paint, even though the new
        // shape has no column value.
        poligonos.Poligonos[1] = new ShapePoligono { Poligono = Quadrado(0.004, 0) };
        Assert.NotEqual(antes, layer.Primitivas[1][0]);
        Assert.Equal(Blue, layer.Paints[1].Color);
        poligonos.Visivel = false;
        Assert.False(HasColour(Frame(window), Blue));
        // After shape 0 is removed, the layer holds a single red paint and stays hidden.
        poligonos.Poligonos.RemoveAt(0);
        Assert.Equal([Red], Cores(map.MapaComponent.LayerPolygonMutable[0]));
        Assert.False(map.MapaComponent.LayerPolygonMutable[0].Visible);
        map.ColecaoDeInformacaoShapePoligonoMutable!.RemoveAt(0);
        Assert.Empty(map.MapaComponent.LayerPolygonMutable[0].Primitivas);
    }

    [AvaloniaFact]
    public void A_new_KD_tree_distance_regroups_the_cells_and_null_keeps_it()
    {
        var pontos = new InformacaoShapePonto(Legenda());
        // Eight points lie 0.005° apart, about 553 m each, so the default distance groups them
        // into fewer than 8 cells.
        for (int i = 0; i < 8; i++) pontos.Pontos.Add(new ShapePonto { Ponto = At(0.005 * i, 0) });
        var map = new MapaShapeMaquinaUI { ColecaoDeInformacaoShapePonto = [pontos] };
        var layer = map.MapaComponent.LayerPrimitiveKdTree.LayerPontos[0];

        int cells = layer.Tree.Cells.Count;
        // With a 100 m minimum distance, no two points share a cell. Setting null keeps the 100 m,
        // and every cell stays at most 100 high.
        map.DistanciaMinimaKdTreeEnMetros = 100;
        Assert.Equal(8, layer.Tree.Cells.Count);
        Assert.True(cells < 8);
        map.DistanciaMinimaKdTreeEnMetros = null;
        Assert.Equal(100, map.MapaComponent.DistanciaMinimaKdTree);
        Assert.All(layer.Tree.Cells, c => Assert.True(c.Bounds.Height <= 100));
    }

    [AvaloniaFact]
    public void A_manoeuvre_draws_its_arrow()
    {
        var map = new MapaShapeMaquinaUI();
        var window = Show(map);
        // No green is drawn before a manoeuvre is set; assigning ManobraInfo with a green paint
        // draws its arrow in green.
        Assert.False(HasColour(Frame(window), Green));

        map.ManobraInfo = new ManobraInfo { Size = 20, Paint = new Paint(6, Green), Position = At(0, 0), Angle = 45, Direita = true };
        Assert.True(HasColour(Frame(window), Green));
    }
}
