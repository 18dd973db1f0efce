using Avalonia;
using Avalonia.Headless;
using FenlaNia.Desktop.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace FenlaNia.Desktop.Tests;

/// <summary>Headless Avalonia for the view models (brushes, dispatcher).</summary>
public sealed class TestApp : Application
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
