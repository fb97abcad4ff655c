/*
 * Supplies the Avalonia application that the assembly attribute registers for headless tests.
 */
using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(Solribex.Presentation.View.Components.Avalonia.Maquina.Tests.TestApp))]

namespace Solribex.Presentation.View.Components.Avalonia.Maquina.Tests;

public class TestApp : global::Avalonia.Application
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
