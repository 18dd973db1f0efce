using Avalonia;
using Avalonia.Headless;
using FenlaNia.Desktop.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace FenlaNia.Desktop.Tests;

/// <summary>Headless Avalonia for the view models (brushes, dispatcher) and the screens (the program's App: theme, view lookup).</summary>
public sealed class TestApp : Application
{
    /// <summary>
    /// The headless harness calls this method. It builds the program's App, not TestApp, on the
    /// headless platform.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<FenlaNia.Desktop.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
