/*
 * Avalonia application class. It loads its XAML resources and, only under the classic desktop
 * lifetime, builds the main view model, shows it in MainWindow and disposes it when the app exits.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // The parameterless constructor builds the default services (CareerSessionService.CreateDefault() etc.).
            var mainWindowViewModel = new MainWindowViewModel();
            desktop.MainWindow = new MainWindow { DataContext = mainWindowViewModel };
            // Ties the view model's lifetime to the application: it is disposed once the desktop
            // lifetime raises Exit.
            desktop.Exit += (_, _) => mainWindowViewModel.Dispose();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
