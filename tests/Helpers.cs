/*
 * Shared fixtures for the headless Avalonia UI tests: colours, sensor identities, a three-band
 * legend, positions offset from one origin, vehicles and their status, and a way to show a
 * control, render a frame and search the captured pixels for a colour. Tests call Frame after each
 * change so that a fresh frame is captured before HasColour reads it. The assembly attribute turns
 * off test parallelisation, so tests run one at a time.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Sensores.Dados;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Solribex.Presentation.View.Components.Avalonia.Maquina.Tests;

static class Helpers
{
    public static readonly Color Red = new(220, 30, 30, 255);
    public static readonly Color Blue = new(30, 60, 220, 255);
    public static readonly Color Green = new(30, 200, 60, 255);
    public static readonly IdentidadeSensor Dose = new("Dose");
    public static readonly IdentidadeSensor Vazao = new("Vazao");

    /// <summary>Values below 50 red, from 50 to 100 blue, anything else green.</summary>
    public static LegendWithPaint Legenda(float size = 10) =>
        new([new(0, 50, new Paint(size, Red)), new(50, 100, new Paint(size, Blue))], new Paint(size, Green));

    /// <summary>A position offset from latitude -23.5, longitude -51 (zone 22's central meridian) by degrees.</summary>
    public static Position2D At(double north, double east) => new(-23.5 + north, -51.0 + east);

    /// <summary>
    /// Each reading set holds both sensors, Dose first, so switching a collection's sensor from
    /// Dose to Vazao recolours its items by the second value.
    /// </summary>
    public static LeituraSensor[] Leituras(double dose, double vazao = 0) => [new(Dose, dose), new(Vazao, vazao)];

    public static DispositivoTrabalhando Veiculo() => new(new IdentidadeDispositivo(Guid.NewGuid()));

    public static StatusDispositivoTrabalhando Status(float kmh, Position2D position, double heading) =>
        new(new StatusSensorPosicao(new KilometrePerHour(kmh), position, new ArcDegree(heading)));

    public static Window Show(Control control)
    {
        var window = new Window { Width = 400, Height = 400, Content = control };
        window.Show();
        Frame(window);
        return window;
    }

    public static WriteableBitmap Frame(Window window)
    {
        // Queued dispatcher jobs run first, so that property changes reach the view before the
        // forced timer tick renders the frame that CaptureRenderedFrame returns.
        Dispatcher.UIThread.RunJobs();
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        return window.CaptureRenderedFrame()!;
    }

    public static bool HasColour(WriteableBitmap frame, Color colour)
    {
        using var buffer = frame.Lock();
        // The whole locked buffer is copied, row padding included. The loop steps 4 bytes per
        // pixel and, for Bgra8888, takes red and blue from swapped places; red (220,30,30) is
        // stored there as 30,30,220. Alpha is never compared.
        var bytes = new byte[buffer.RowBytes * buffer.Size.Height];
        Marshal.Copy(buffer.Address, bytes, 0, bytes.Length);
        bool bgra = buffer.Format == PixelFormat.Bgra8888;
        for (int i = 0; i < bytes.Length; i += 4)
        {
            byte r = bgra ? bytes[i + 2] : bytes[i], b = bgra ? bytes[i] : bytes[i + 2];
            if (r == colour.Red && bytes[i + 1] == colour.Green && b == colour.Blue) return true;
        }
        return false;
    }

    /// <summary>
    /// Reads a private instance field by name through reflection, so tests can inspect a control's
    /// internal entities and lists. A wrong name or type throws.
    /// </summary>
    public static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(target)!;
}
