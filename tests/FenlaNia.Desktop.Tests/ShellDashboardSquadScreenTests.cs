/*
 * Opens a created career in the real MainWindow with the program's own templates, styles and
 * resources, and drives it with pointer and drag-and-drop input. ShowShell builds the window.
 * Settle flushes dispatcher jobs and layout and forces a render tick, and every Click ends with
 * it, so the next lookup sees the updated tree. Visible, Shows and Tagged search effectively
 * visible descendants only. The tests visit every shell section, follow the dashboard link to the
 * squad screen, and check that lineup swaps and a formation change survive going back to the menu
 * and reloading the save.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FenlaNia.Desktop.Services;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Desktop.Views;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.Tests;

/// <summary>The shell, dashboard and squad &amp; tactics screens of a created career, in the MainWindow, clicked as a user would.</summary>
public sealed class ShellDashboardSquadScreenTests(SessionFixture f) : IClassFixture<SessionFixture>
{
    [AvaloniaFact]
    public void Shell_ShowsTheClubAndNavigatesEverySection()
    {
        var (service, saveId) = f.NewCareer();
        var (window, main) = ShowShell(service, saveId);
        var shell = Assert.IsType<ShellViewModel>(main.CurrentViewModel);

        Assert.True(Shows(window, service.LoadClubPack().Clubs[0].Name));
        // Each section maps to the exact view model instance the shell should display for it.
        // Painel is last, so the dashboard is active when the loop ends.
        var sections = new Dictionary<ShellSection, object>
        {
            [ShellSection.ElencoETatica] = shell.SquadAndTactics,
            [ShellSection.Campeonato] = shell.Championship,
            [ShellSection.Mercado] = shell.Market,
            [ShellSection.Financas] = shell.Finances,
            [ShellSection.Noticias] = shell.NewsCenter,
            [ShellSection.Historico] = shell.History,
            [ShellSection.Painel] = shell.Dashboard,
        };
        foreach (var (section, content) in sections)
        {
            var nav = Visible<Button>(window).Single(b => b.Classes.Contains("nav-item") && Equals(b.CommandParameter, section));
            Click(window, nav);

            Assert.Equal(section, shell.ActiveSection);
            Assert.Contains("active", nav.Classes);
            // The section host is the first plain ContentControl whose content is not the shell
            // itself, and it must hold that very instance.
            Assert.Same(content, Visible<ContentControl>(window).First(c => c.GetType() == typeof(ContentControl) && c.Content != shell).Content);
        }

        Assert.Single(Visible<ClubDashboardView>(window));
    }

    [AvaloniaFact]
    public void Dashboard_ShowsTheNextOpponentAndGoesToSquad()
    {
        var (service, saveId) = f.NewCareer();
        var opponent = service.LoadClubDashboard(saveId).NextChallenge!.OpponentClub.ShortName;
        var (window, _) = ShowShell(service, saveId);

        var dashboard = Visible<ClubDashboardView>(window).Single();
        Assert.True(Shows(dashboard, opponent));

        Click(window, Visible<Button>(dashboard).Single(b => Equals(b.Content, "Ajustar Elenco & Tática")));
        Assert.Single(Visible<SquadAndTacticsView>(window));
    }

    [AvaloniaFact]
    public void SquadAndTactics_SwapsAndFormationShowAndPersistAfterReloadingTheCareer()
    {
        var (service, saveId) = f.NewCareer();
        var squad = service.LoadSquadAndTactics(saveId);
        // The reserve in slot 12 and a player with no slot are read before the UI changes
        // anything. Names are compared in the short form the pitch shows.
        var reserve = SquadFormationLayout.FormatShortPlayerName(squad.Players.First(p => p.LineupSlot == 12).Name);
        var outsider = squad.Players.First(p => p.LineupSlot is null);
        // The target is F442 when the current formation is F433, else F433, so picking it always
        // changes something.
        var formation = FormationDefinition.GetDisplayName(squad.Formation == Formation.F433 ? Formation.F442 : Formation.F433);
        var (window, main) = ShowShell(service, saveId);
        var view = OpenSquad(window);

        // Swap by click: a starter, then a reserve; swap by drag: a player of the list dropped on a pitch slot.
        Click(window, Tagged(view, "slot:11"));
        Click(window, Tagged(view, "slot:12"));
        var transfer = new DataTransfer();
        // The payload is the string player: followed by the outsider's id, under a custom
        // application format.
        transfer.Add(DataTransferItem.Create(DataFormat.CreateStringApplicationFormat("FenlaNia.LineupEndpoint"), $"player:{outsider.PlayerId}"));
        var target = Center(window, Tagged(view, "slot:10"));
        // Enter, over and drop are raised in that order at the centre of slot 10.
        foreach (var step in new[] { RawDragEventType.DragEnter, RawDragEventType.DragOver, RawDragEventType.Drop })
        {
            window.DragDrop(target, step, transfer, DragDropEffects.Move, RawInputModifiers.None);
        }

        Settle(window);
        Click(window, Visible<Button>(view).Single(b => Equals(b.Content, "Tática & Cobradores")));
        Click(window, Visible<Button>(view).Single(b => Shows(b, formation)));

        AssertSquadScreen(view);

        Click(window, Visible<Button>(window).Single(b => Equals(b.Content, "Menu Inicial")));
        var menu = Assert.IsType<MainMenuViewModel>(main.CurrentViewModel);
        // Loading the only save rebuilds the shell from disk, so the second set of checks shows
        // the changes were persisted.
        menu.LoadCareerCommand.Execute(Assert.Single(menu.Saves));
        Settle(window);
        AssertSquadScreen(OpenSquad(window));

        void AssertSquadScreen(SquadAndTacticsView screen)
        {
            Assert.True(Shows(Tagged(screen, "slot:11"), reserve));
            Assert.True(Shows(Tagged(screen, "slot:10"), SquadFormationLayout.FormatShortPlayerName(outsider.Name)));
            Assert.True(Shows(screen, formation));
        }
    }

    /// <summary>The MainWindow showing the shell, as MainWindowViewModel opens it after loading a career.</summary>
    private static (Window Window, MainWindowViewModel Main) ShowShell(CareerSessionService service, string saveId)
    {
        var main = new MainWindowViewModel(service);
        main.OpenShell(service.LoadCareer(saveId));
        var window = new MainWindow { DataContext = main, Width = 1400, Height = 1600 };
        // The program's view lookup, theme and brushes (App.axaml) on the window: TestApp carries none.
        var app = new App();
        app.Initialize();
        window.DataTemplates.AddRange(app.DataTemplates);
        // ToList takes a snapshot, so styles can be removed from the app while looping. Each style
        // is taken off the app before it is added to the window.
        foreach (var style in app.Styles.ToList())
        {
            app.Styles.Remove(style);
            window.Styles.Add(style);
        }

        foreach (var (key, value) in app.Resources)
        {
            window.Resources.Add(key, value);
        }

        window.Show();
        Settle(window);
        return (window, main);
    }

    private static SquadAndTacticsView OpenSquad(Window window)
    {
        Click(window, Visible<Button>(window).Single(b => Equals(b.CommandParameter, ShellSection.ElencoETatica)));
        return Visible<SquadAndTacticsView>(window).Single();
    }

    private static void Settle(Window window)
    {
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        // Forcing the render timer runs a headless frame, and the jobs after it handle work that
        // frame queued.
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
    }

    private static IEnumerable<T> Visible<T>(Visual root) where T : Visual =>
        root.GetVisualDescendants().OfType<T>().Where(v => v.IsEffectivelyVisible);

    private static bool Shows(Visual root, string text) =>
        Visible<TextBlock>(root).Any(t => t.Text == text);

    private static Control Tagged(Visual root, string tag) =>
        Visible<Control>(root).Single(c => Equals(c.Tag, tag));

    private static Point Center(Window window, Control control) =>
        control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;

    private static void Click(Window window, Control control)
    {
        var point = Center(window, control);
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Settle(window);
    }
}
