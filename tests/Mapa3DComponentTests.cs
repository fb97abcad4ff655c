/*
 * Headless UI tests for the 3D map control. Each test calls Iniciar first, which shows a fresh
 * control and asserts that its initialised event fired while the window first rendered. The tests
 * then drive bound properties and check the results through the current scene's entities,
 * RenderSystem.Drawn, the 2D renderer's triangle count, and private fields read by reflection.
 * Positions are compared with the entities' local transforms.
 */
using System.Collections.ObjectModel;
using System.Numerics;
using Arch.Core;
using Arch.Core.Extensions;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using SolribexEngine;
using SolribexEngine.Components;
using SolribexEngine.Geometry;
using SolribexEngine.Renderer;
using SolribexEngine.Systems;
using Xunit;
using static Solribex.Presentation.View.Components.Avalonia.Maquina.Tests.Helpers;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina.Tests;

public class Mapa3DComponentTests : IDisposable
{
    /// <summary>
    /// Iniciar sets both fields. Dispose closes the window on the UI thread after each test, and
    /// the null-conditional covers a test that never showed it.
    /// </summary>
    private Mapa3DComponent map = null!;
    private Window window = null!;

    private void Iniciar()
    {
        map = new Mapa3DComponent();
        bool initialized = false;
        // The handler is attached before Show, because the assertion right after Show expects the
        // event to have fired during the first frame.
        map.Map3DInitialized += (_, _) => initialized = true;
        window = Show(map);
        Assert.True(initialized);
    }

    public void Dispose() => Dispatcher.UIThread.Invoke(() => window?.Close());

    private Entity Entidade(string field) => Field<Entity>(map, field);

    private static Vector3 Posicao(Entity e) => e.Get<TransformComponent>().localTransform.Position;

    private static Quaternion Rotacao(Entity e) => e.Get<TransformComponent>().localTransform.Rotation;

    /// <summary>
    /// Takes the first entity under root whose name starts with the prefix; it throws if none
    /// matches.
    /// </summary>
    private static Entity Filho(Entity root, string name) => Scene.CurrentScene!.FindEntitiesStartsWith(root, name)[0];

    private bool Visivel(string field)
    {
        // RenderSystem.Drawn is only rebuilt on an update, so without this frame it would still
        // list the entities from before the last change.
        Frame(window);
        return RenderSystem.Drawn.Contains(Entidade(field));
    }

    private static GeoPolygon2D Quadrado(double north)
    {
        // A square with sides of 0.0001°, traced east then north. The north argument shifts the
        // whole square; Quadrado(0.0002) lies two sides north of Quadrado(0).
        var contorno = new GeoPolyLine2D(At(north, 0), At(north, 0.0001), At(north + 0.0001, 0.0001), At(north + 0.0001, 0));
        return new GeoPolygon2D(ref contorno);
    }

    /// <summary>
    /// Positions match within 0.02 scene units, which absorbs rounding in the degree-to-metre
    /// conversion.
    /// </summary>
    private static void Proximo(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.02f, $"{expected} != {actual}");

    [AvaloniaFact]
    public void The_view_initialises_renders_its_clear_colour_and_replaces_its_camera_on_resize()
    {
        Iniciar();
        Assert.True(HasColour(Frame(window), new Color(22, 22, 22, 255)));

        // The camera component is captured before the resize; after the new frame the main camera
        // must hold a different instance.
        var camera = Scene.CurrentScene!.MainCamera.Get<Camera>();
        window.Width = 300;
        Frame(window);
        Assert.NotSame(camera, Scene.CurrentScene.MainCamera.Get<Camera>());
    }

    [AvaloniaFact]
    public void The_selected_vehicle_moves_turns_above_the_minimum_speed_spins_its_wheels_and_steers()
    {
        Iniciar();
        var vehicle = Veiculo();
        map.SelectedVehicle = vehicle;
        // The first status sets the starting point, and the second, at 10 km/h, moves all three
        // cursors to the scaled offset checked below.
        vehicle.Status = Status(10, At(0, 0), 90);
        vehicle.Status = Status(10, At(0.0001, 0.0001), 0);

        // (-north, 0, -east) × 0.3 from the first position: 0.0001° is 11.07 m north, 10.21 m east.
        var expected = new Vector3(-11.07f, 0, -10.21f) * 0.3f;
        foreach (var field in new[] { "arrow", "genericTractor", "sprayer" }) Proximo(expected, Posicao(Entidade(field)));
        var turned = Quaternion.CreateFromYawPitchRoll(MathF.PI / 2, 0, 0);
        // A dot product above 0.9999 means the sprayer's rotation is essentially a yaw of π/2.
        Assert.True(Quaternion.Dot(turned, Rotacao(Entidade("sprayer"))) > 0.9999f);

        // At 0.5 km/h the vehicle is below the minimum speed, so the arrow keeps its earlier
        // rotation even though the heading is now 180.
        vehicle.Status = Status(0.5f, At(0.0002, 0.0001), 180);
        Assert.True(Quaternion.Dot(turned, Rotacao(Entidade("arrow"))) > 0.9999f);
        vehicle.Status = Status(0.5f, At(0.0002, 0.0003), 180);
        // The sleep gives the next script update a non-zero DeltaTime, since that is the stopwatch
        // time between updates. The two frames let the wheel and axle behaviours turn.
        Thread.Sleep(20);
        Frame(window);
        Frame(window);
        var sprayer = Entidade("sprayer");
        Assert.NotEqual(Quaternion.Identity, Rotacao(Filho(sprayer, "Rodas frontais")));
        Assert.NotEqual(Quaternion.Identity, Rotacao(Filho(sprayer, "Eixo")));
    }

    [AvaloniaFact]
    public void The_front_axle_steers_to_the_side_the_vehicle_turns()
    {
        Iniciar();
        var vehicle = Veiculo();
        map.SelectedVehicle = vehicle;
        // Three statuses due north set a straight heading, and a fourth, offset east by the given
        // degrees, makes the turn. After one frame the axle rotation's Y component is read. Each
        // call replays the run from north 0.
        float Eixo(double east)
        {
            foreach (var north in new[] { 0, 0.0001, 0.0002 }) vehicle.Status = Status(0.5f, At(north, 0), 0);
            vehicle.Status = Status(0.5f, At(0.0003, east), 0);
            Frame(window);
            return Rotacao(Filho(Entidade("sprayer"), "Eixo")).Y;
        }

        // Heading north, a turn to the west is a left turn: a positive yaw.
        Assert.True(Eixo(-0.00005) > 0.01f);
        // A positive east offset is a right turn, so the yaw goes negative.
        Assert.True(Eixo(0.00005) < -0.01f);
    }

    [AvaloniaFact]
    public void Marks_A_and_B_show_where_they_are_set_and_hide_on_null()
    {
        // This control is never shown and so has no scene; setting and clearing a mark and
        // changing the cursor on it must not throw.
        var semCena = new Mapa3DComponent { PontoA = At(0, 0) };
        semCena.PontoA = null;
        semCena.ChangeCursor();
        Iniciar();
        Assert.False(Visivel("markA"));
        map.PontoA = At(0, 0);
        map.PontoB = At(0.0001, 0);

        Assert.True(Visivel("markA") && Visivel("markB"));
        // Mark B lies 0.0001° north of At(0,0), which lands at X = -3.32 with Z = 0.
        Proximo(new Vector3(-11.07f * 0.3f, 0, 0), Posicao(Entidade("markB")));
        map.PontoA = null;
        Assert.False(Visivel("markA"));
        Assert.True(Visivel("markB"));
    }

    [AvaloniaFact]
    public void A_flag_alarm_places_the_flag_that_Visivel_hides()
    {
        Iniciar();
        var colecao = new ColecaoApontamentoAlarmeResumido(Legenda());
        colecao.Alarmes.Add(new ApontamentoAlarmeResumido(new(FabricaIdentidadeAlarmeVeiculo.Bandeira), At(0, 0)));
        // Bandeiras is first set empty and the group added afterwards, so the flag must come from
        // the collection's add handling, not from the setter.
        map.Bandeiras = [];
        map.Bandeiras.Add(colecao);
        Assert.True(Visivel("flag"));

        colecao.Alarmes.Add(new ApontamentoAlarmeResumido(new(FabricaIdentidadeAlarmeVeiculo.Bandeira), At(0.0001, 0)));
        // The second flag alarm, 0.0001° north, moves the flag entity to that position.
        Proximo(new Vector3(-11.07f * 0.3f, 0, 0), Posicao(Entidade("flag")));
        colecao.Visivel = false;
        Assert.False(Visivel("flag"));

        map.Bandeiras = [colecao];
        Assert.True(Visivel("flag"));
        // Once it is removed from the bound collection, the group is no longer watched, so the
        // alarm added after that leaves the flag hidden.
        map.Bandeiras.Remove(colecao);
        Assert.False(Visivel("flag"));
        colecao.Alarmes.Add(new ApontamentoAlarmeResumido(new(FabricaIdentidadeAlarmeVeiculo.Bandeira), At(0, 0)));
        Assert.False(Visivel("flag"));
    }

    [AvaloniaFact]
    public void The_camera_zooms_and_animates_a_view_change_ignoring_input_meanwhile()
    {
        Iniciar();
        var camera = Scene.CurrentScene!.MainCamera;
        // Zooming out from (0,5.4,9) gives (0,5.94,9.9), a factor of 1.1 on both Y and Z.
        map.ZoomIn();
        Proximo(new Vector3(0, 5.4f, 9), Posicao(camera));
        map.ZoomOut();
        Proximo(new Vector3(0, 5.94f, 9.9f), Posicao(camera));

        // Switching to perspective starts an animated move. Two frames into it, ZoomIn must leave
        // the camera where it is.
        map.PerspectiveMode = true;
        var started = DateTime.UtcNow;
        Frame(window);
        Frame(window);
        var during = Posicao(camera);
        map.ZoomIn();
        Assert.Equal(during, Posicao(camera));
        // Polls until the camera is within 0.001 of the top view (0,20,0.1) or 3 s have passed.
        // The measured time must lie between 0.3 and 1.5 s, so the move is neither instant nor
        // stuck.
        while (Vector3.Distance(new Vector3(0, 20, 0.1f), Posicao(camera)) > 0.001f && DateTime.UtcNow - started < TimeSpan.FromSeconds(3))
        {
            Thread.Sleep(20);
            Frame(window);
        }
        var took = DateTime.UtcNow - started;
        Proximo(new Vector3(0, 20, 0.1f), Posicao(camera));
        Assert.InRange(took.TotalSeconds, 0.3, 1.5);
    }

    [AvaloniaFact]
    public void The_cursor_cycles_tractor_sprayer_and_arrow()
    {
        Iniciar();
        // The cursor starts as the arrow; each ChangeCursor call shows the next one and wraps back
        // after the sprayer.
        Assert.Equal((true, false, false), (Visivel("arrow"), Visivel("genericTractor"), Visivel("sprayer")));
        map.ChangeCursor();
        Assert.Equal((false, true, false), (Visivel("arrow"), Visivel("genericTractor"), Visivel("sprayer")));
        map.ChangeCursor();
        Assert.Equal((false, false, true), (Visivel("arrow"), Visivel("genericTractor"), Visivel("sprayer")));
        map.ChangeCursor();
        Assert.Equal((true, false, false), (Visivel("arrow"), Visivel("genericTractor"), Visivel("sprayer")));
    }

    [AvaloniaFact]
    public void Mutable_lines_and_polygons_are_drawn_keep_their_colour_when_replaced_and_follow_their_layer()
    {
        Iniciar();
        var linhas = new InformacaoShapeLinha(Legenda(2));
        linhas.Linhas.Add(new ShapeLinha { Linha = new GeoPolyLine2D(At(0, 0), At(0.0001, 0), At(0.0001, 0.0001)), Coluna1 = 60 });
        var poligonos = new InformacaoShapePoligono(Legenda());
        poligonos.Poligonos.Add(new ShapePoligono { Poligono = Quadrado(0), Coluna1 = 10 });
        map.ColecaoDeInformacaoShapeLinhaMutable = [linhas];
        map.ColecaoDeInformacaoShapePoligonoMutable = [poligonos];
        Frame(window);
        // The three-point line accounts for 4 triangles and the square for 2, as the counts after
        // hiding the line confirm.
        Assert.Equal(4 + 2, Renderer2D.TrianglesInLastFrame);

        var lines = Field<List<List<Polyline3D>>>(map, "lines");
        var polygons = Field<List<List<Polygon3D>>>(map, "polygons");
        var (lineColour, polygonColour) = (lines[0][0].Color, polygons[0][0].Color);
        // The replacements carry no Coluna1, yet each must keep the colour its predecessor's
        // column value chose.
        linhas.Linhas[0] = new ShapeLinha { Linha = new GeoPolyLine2D(At(0, 0), At(0.0002, 0)) };
        poligonos.Poligonos[0] = new ShapePoligono { Poligono = Quadrado(0.0002) };
        Assert.True(Vector4.Distance(lineColour, lines[0][0].Color) < 0.01f);
        Assert.True(Vector4.Distance(polygonColour, polygons[0][0].Color) < 0.01f);

        // A legend with no ranges paints everything in its default, green. Switching the polygons
        // to the unset Coluna2 gives red, drawn at alpha 0.5.
        linhas.Legenda = new LegendWithPaint([], new Paint(2, Green));
        Assert.True(Vector4.Distance(new Vector4(30, 200, 60, 255) / 255, lines[0][0].Color) < 0.01f);
        poligonos.Coluna = ColunaSelecionada.Coluna2;
        Assert.True(Vector4.Distance(new Vector4(220 / 255f, 30 / 255f, 30 / 255f, 0.5f), polygons[0][0].Color) < 0.01f);
        linhas.Visivel = false;
        Frame(window);
        // With the line hidden, only the square's 2 triangles remain. Shown again, the replacement
        // line has a single segment, so the count is 2 + 2.
        Assert.Equal(2, Renderer2D.TrianglesInLastFrame);
        linhas.Visivel = true;
        Frame(window);
        Assert.Equal(2 + 2, Renderer2D.TrianglesInLastFrame);

        // A line or polygon added to, or removed from, a shape keeps the shape's others.
        linhas.Linhas.Add(new ShapeLinha { Linha = new GeoPolyLine2D(At(0, 0), At(0, 0.0001)), Coluna1 = 60 });
        Assert.Equal(2, lines[0].Count);
        linhas.Linhas.RemoveAt(0);
        // Removing a line keeps the shape's inner list, which holds the remaining line.
        Assert.Single(lines);
        Assert.Single(lines[0]);
        poligonos.Poligonos.Add(new ShapePoligono { Poligono = Quadrado(0.0004), Coluna1 = 60 });
        Assert.Equal(2, polygons[0].Count);
        poligonos.Poligonos.RemoveAt(0);
        Assert.Single(polygons);
        Assert.Single(polygons[0]);

        // After an earlier shape is removed, a later shape's edits reach its new index.
        var segunda = new InformacaoShapeLinha(Legenda(2));
        segunda.Linhas.Add(new ShapeLinha { Linha = new GeoPolyLine2D(At(0, 0), At(0.0001, 0)), Coluna1 = 60 });
        map.ColecaoDeInformacaoShapeLinhaMutable.Add(segunda);
        map.ColecaoDeInformacaoShapeLinhaMutable.RemoveAt(0);
        segunda.Legenda = new LegendWithPaint([], new Paint(2, Red));
        // Index 0 is checked because the removal moved segunda there.
        Assert.True(Vector4.Distance(new Vector4(220, 30, 30, 255) / 255, lines[0][0].Color) < 0.01f);

        // Once the collection is replaced, the old shapes no longer change the map.
        map.ColecaoDeInformacaoShapeLinhaMutable = [linhas];
        segunda.Visivel = false;
        Assert.Single(lines[0]);
    }

    [AvaloniaFact]
    public void Summarised_continuous_telemetry_polygons_follow_removal_and_visibility()
    {
        Iniciar();
        ColecaoTelemetriaContinuaResumida Colecao(double north)
        {
            // Each group holds one square at the given north offset with a Dose reading of 10.
            var colecao = new ColecaoTelemetriaContinuaResumida(Legenda(), Dose);
            colecao.Telemetrias.Add(new TelemetriaContinuaResumidaGeometria(Quadrado(north), Leituras(10)));
            return colecao;
        }
        var (first, second) = (Colecao(0), Colecao(0.0002));
        // Another control is created but never shown; the counts that follow must come only from
        // map's own bindings.
        _ = new Mapa3DComponent();
        map.ColecaoDeColecaoTelemetriaContinuaResumida = [first, second];
        Frame(window);
        // Two squares give 4 triangles, and assigning the same groups again must not duplicate
        // them.
        Assert.Equal(4, Renderer2D.TrianglesInLastFrame);
        map.ColecaoDeColecaoTelemetriaContinuaResumida = [first, second];
        Frame(window);
        Assert.Equal(4, Renderer2D.TrianglesInLastFrame);

        map.ColecaoDeColecaoTelemetriaContinuaResumida.Remove(first);
        Frame(window);
        // Removing the first group drops its square; hiding the second leaves nothing drawn.
        Assert.Equal(2, Renderer2D.TrianglesInLastFrame);
        second.Visivel = false;
        Frame(window);
        Assert.Equal(0, Renderer2D.TrianglesInLastFrame);
    }

    [AvaloniaFact]
    public void A_section_switching_turns_its_nozzles_on_and_only_allowed_section_counts_are_taken()
    {
        Iniciar();
        // The nozzles are sorted by tag name so that list positions line up with section order;
        // the sprayer has 18 of them.
        var nozzles = Scene.CurrentScene!.FindEntitiesStartsWith(Entidade("sprayer"), "Point").OrderBy(e => e.Get<TagComponent>().Name).ToList();
        Assert.Equal(18, nozzles.Count);
        var secoes = new ObservableCollection<ControladorSecao>(Enumerable.Range(0, 6).Select(_ => new ControladorSecao(false)));
        map.Secoes = new(secoes);

        secoes[1] = new ControladorSecao(true);
        // With 6 sections over 18 nozzles, each section drives 3, so switching section 1 on runs
        // nozzles 3 to 5 only.
        Assert.Equal(Enumerable.Range(0, 18).Select(i => i is >= 3 and < 6), nozzles.Select(n => n.Get<EmitterComponent>().Running));

        var quatro = new ObservableCollection<ControladorSecao>(Enumerable.Range(0, 4).Select(_ => new ControladorSecao(false)));
        // Four sections cannot split 18 nozzles evenly, so the count is refused and turning
        // section 0 on leaves nozzle 0 off.
        map.Secoes = new(quatro);
        quatro[0] = new ControladorSecao(true);
        Assert.False(nozzles[0].Get<EmitterComponent>().Running);
        // After a new collection is bound, edits to the earlier secoes collection no longer reach
        // the nozzles.
        map.Secoes = new(new ObservableCollection<ControladorSecao>(Enumerable.Range(0, 6).Select(_ => new ControladorSecao(false))));
        secoes[2] = new ControladorSecao(true);
        Assert.False(nozzles[6].Get<EmitterComponent>().Running);
        // The accepted counts are the divisors of 18, and 4 is refused.
        Assert.All(new[] { 1, 2, 3, 6, 9, 18 }, n => Assert.True(map.ValidateNumberOfSections(n)));
        Assert.False(map.ValidateNumberOfSections(4));
    }
}
