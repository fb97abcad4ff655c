/*
 * Builds a demo window that shows the same made-up field data in the 2D map control (left) and the
 * 3D map control (right). Positions come from At, which offsets a fixed latitude and longitude by
 * metres. The window holds twelve point readings, one rectangular field polygon, one flag, a
 * tractor and a six-section sprayer. Once the 3D view raises Map3DInitialized, it gets the
 * tractor, the sections, an A–B pair and the flags. A dispatcher timer then moves the tractor
 * round a circle and switches sections in turn. Both views are meant to follow these changes.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View.Components.Avalonia.Maquina;

AppBuilder.Configure<App>().UsePlatformDetect().StartWithClassicDesktopLifetime(args);

class App : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop) desktop.MainWindow = Example.CreateWindow();
    }
}

static class Example
{
    /// <summary>
    /// Both axes use the same factor, so an east offset is shorter than a north one: at latitude
    /// -23.5 a degree of longitude shrinks by cos 23.5° ≈ 0.92, so one unit east is about 0.92 m.
    /// </summary>
    const double Lat = -23.5, Lon = -51.0, Grau = 1 / 111_000.0; // about one metre in degrees

    /// <summary>
    /// North offsets shift the latitude and east offsets shift the longitude. For example, At(-60,
    /// 60) is 60 units south and 60 units east of (Lat, Lon).
    /// </summary>
    static Position2D At(double north, double east) => new(Lat + north * Grau, Lon + east * Grau);

    public static Window CreateWindow()
    {
        var sensor = new IdentidadeSensor("Dose");
        // Two ranges, 0–50 (red) and 50–100 (blue), each with an 8-wide paint, plus a grey paint
        // as the second argument.
        var legenda = new LegendWithPaint(
            [new(0, 50, new Paint(8, new Color(220, 40, 40, 255))), new(50, 100, new Paint(8, new Color(40, 120, 220, 255)))],
            new Paint(8, new Color(200, 200, 200, 255)));
        var pontos = new ColecaoTelemetriaPontual(legenda, sensor);
        // Reading i is i * 9, so the values run 0, 9, … 99 across both legend ranges. The points
        // run north from 30 m to 85 m (30 + 5 * 11), 40 m west.
        for (int i = 0; i < 12; i++)
            pontos.Telemetrias.Add(new TelemetriaPontual(At(30 + 5 * i, -40), [new LeituraSensor(sensor, i * 9)]));
        // The field polygon is coloured by its Coluna2 value, 75, which falls in the 50–100 range.
        var talhao = new InformacaoShapePoligono(legenda) { Coluna = ColunaSelecionada.Coluna2 };
        // The outline is a 120 m by 40 m rectangle, lying from 60 m to 20 m south of the centre.
        var contorno = new GeoPolyLine2D(At(-60, -60), At(-60, 60), At(-20, 60), At(-20, -60));
        talhao.Poligonos.Add(new ShapePoligono { Poligono = new GeoPolygon2D(ref contorno), Coluna2 = 75 });
        var bandeiras = new ColecaoApontamentoAlarmeResumido(legenda);
        bandeiras.Alarmes.Add(new ApontamentoAlarmeResumido(new IdentidadeApontamentoAlarme(FabricaIdentidadeAlarmeVeiculo.Bandeira), At(10, 40)));
        var trator = new DispositivoTrabalhando(new IdentidadeDispositivo(Guid.NewGuid()));
        // Six sections, all starting on; the timer replaces items of this collection.
        var secoes = new ObservableCollection<ControladorSecao>(Enumerable.Range(0, 6).Select(_ => new ControladorSecao(true)));
        var pulverizador = new Controlador(new IdentidadeDispositivoControlando(Guid.NewGuid()), secoes);

        var mapa = new MapaShapeMaquinaUI
        {
            Veiculos = [trator],
            Implements = [pulverizador],
            ColecaoDeColecaoTelemetriaPontual = [pontos],
            ColecaoDeInformacaoShapePoligono = [talhao],
            Bandeiras = [bandeiras],
        };
        var mapa3D = new Mapa3DComponent();
        // The 3D properties are set only after its own initialisation has finished.
        mapa3D.Map3DInitialized += (_, _) =>
        {
            mapa3D.SelectedVehicle = trator;
            mapa3D.Secoes = pulverizador.Secoes;
            mapa3D.PontoA = At(0, -30);
            mapa3D.PontoB = At(0, 30);
            mapa3D.Bandeiras = [bandeiras];
            mapa3D.ChangeCursor();
        };

        // The vehicle drives a 30 m circle, one step every 300 ms; the sections switch in turn.
        int passo = 0;
        DispatcherTimer.Run(() =>
        {
            // The angle grows by 0.1 rad per step, so a full lap takes about 63 steps, roughly 19
            // s at 300 ms. Adding 90° turns the heading along the circle: at step 0 the tractor is
            // 30 m north, heading 90°.
            double angulo = passo * 0.1;
            var posicao = new StatusSensorPosicao(new KilometrePerHour(12), At(30 * Math.Cos(angulo), 30 * Math.Sin(angulo)), new ArcDegree(angulo * 180 / Math.PI + 90));
            trator.Status = new StatusDispositivoTrabalhando(posicao);
            // For steps 0–5, passo / 6 is even, so each section is set on; for steps 6–11 each is
            // set off; then the cycle repeats. Replacing an item, rather than changing it, is what
            // raises the collection's replace notification.
            secoes[passo % 6] = new ControladorSecao(passo / 6 % 2 == 0);
            passo++;
            // Returning true keeps the dispatcher timer running.
            return true;
        }, TimeSpan.FromMilliseconds(300));

        // Two equal columns: the 2D map goes in column 0 by default and the 3D map in column 1.
        var grade = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
        grade.Children.Add(mapa);
        Grid.SetColumn(mapa3D, 1);
        grade.Children.Add(mapa3D);
        return new Window { Title = "MapaShapeMaquinaUI e Mapa3DComponent", Width = 1000, Height = 500, Content = grade };
    }
}
