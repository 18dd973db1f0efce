/*
 * Acts as the window's navigation root: CurrentViewModel holds one screen at a time, switching
 * between the main menu, the new-career wizard and the career shell, with Title and menu music
 * updated alongside. Each screen receives these navigation methods as callbacks. The wizard's
 * cancel and the shell's exit return to a freshly built main menu, and career creation opens the
 * shell. Leaving the menu cancels its pending update and stops music before the next screen is
 * set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

public partial class MainWindowViewModel : ObservableObject, IDisposable
{
    private readonly CareerSessionService _sessionService;
    private readonly IMenuMusicService _menuMusicService;
    private readonly IUpdateService? _updateService;
    [ObservableProperty]
    private string _title = "3-5-2 — Manager de Futebol";

    [ObservableProperty]
    private ObservableObject _currentViewModel;

    public MainWindowViewModel()
        : this(
            CareerSessionService.CreateDefault(),
            new WindowsMenuMusicService(),
            UpdateService.CreateDefault())
    {
    }

    public MainWindowViewModel(
        CareerSessionService sessionService,
        IMenuMusicService? menuMusicService = null,
        IUpdateService? updateService = null)
    {
        _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
        _menuMusicService = menuMusicService ?? NullMenuMusicService.Instance;
        _updateService = updateService;
        // Sets the backing field rather than the generated property, so no change notification is
        // raised during construction.
        _currentViewModel = CreateMainMenu();
        _menuMusicService.StartLoop();
    }

    public void ShowMainMenu()
    {
        Title = "3-5-2 — Manager de Futebol";
        CurrentViewModel = CreateMainMenu();
        _menuMusicService.StartLoop();
    }

    public void ShowNewCareerWizard()
    {
        (CurrentViewModel as MainMenuViewModel)?.CancelUpdate();
        _menuMusicService.StopPlayback();
        Title = "3-5-2 — Nova Carreira";
        CurrentViewModel = new NewCareerWizardViewModel(
            _sessionService,
            onCancel: ShowMainMenu,
            onCareerCreated: OpenShell);
    }

    public void OpenShell(ActiveCareerContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        (CurrentViewModel as MainMenuViewModel)?.CancelUpdate();

        _menuMusicService.StopPlayback();

        Title = $"3-5-2 — {context.ClubShortName} ({context.Summary.CareerName})";
        CurrentViewModel = new ShellViewModel(_sessionService, context, ShowMainMenu);
    }

    public void Dispose()
    {
        _menuMusicService.StopPlayback();
        _menuMusicService.Dispose();
        GC.SuppressFinalize(this);
    }

    private MainMenuViewModel CreateMainMenu()
    {
        return new MainMenuViewModel(_sessionService, ShowNewCareerWizard, OpenShell, _menuMusicService, _updateService);
    }
}
