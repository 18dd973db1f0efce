/*
 * Opens a career's finances, news, history and season-transition view models through the shell and
 * shows each in its own headless window, where ViewLocator picks the view. The first test builds a
 * fresh career from f.Sessions and plays four rounds without live matches. The second works on a
 * copy of the fixture's finished season through CopyCareer and the fixture's SaveId. After every
 * change, Settle flushes dispatcher jobs, layout and a render tick. Shows compares TextBlock.Text
 * exactly.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FenlaNia.Core;
using FenlaNia.Desktop.Services;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Desktop.Views;

namespace FenlaNia.Desktop.Tests;

/// <summary>The finances, news, history and season-transition screens of a career, opened from the shell and clicked as a user would.</summary>
public sealed class FinancesNewsHistoryTransitionScreenTests(PlayedSeasonFixture f) : IClassFixture<PlayedSeasonFixture>
{
    [AvaloniaFact]
    public void FinancesAndNews_ShowTheLedgerAndHeadlinesAndMarkOneRead()
    {
        var (service, saveId) = f.Sessions.NewCareer();
        // Four rounds without live matches give the ledger and the news centre entries to show.
        for (var round = 0; round < 4; round++)
        {
            service.AdvanceRoundWithoutPlayerMatch(saveId);
        }

        var shell = OpenShell(service, saveId);

        shell.NavigateToCommand.Execute(ShellSection.Financas);
        var finances = service.LoadFinances(saveId);
        var window = Show(shell.Finances);
        Assert.Single(Visible<FinancesView>(window));
        Assert.True(Shows(window, shell.Finances.BalanceDisplay));
        Assert.All(finances.Transactions, t => Assert.True(Shows(window, t.Description!)));
        var wages = shell.Finances.CategoryFilterOptions.Single(o => o.Category == FinancialCategory.Wages);
        // The screen has one combo box, the category filter, and setting its item applies the
        // filter.
        Visible<ComboBox>(window).Single().SelectedItem = wages;
        Settle(window);
        Assert.All(shell.Finances.FilteredTransactions, t => Assert.Equal(FinancialCategory.Wages, t.Snapshot.Category));
        Assert.True(Shows(window, finances.Transactions.First(t => t.Category == FinancialCategory.Wages).Description!));
        // After filtering, a non-wage entry must disappear from view.
        Assert.False(Shows(window, finances.Transactions.First(t => t.Category != FinancialCategory.Wages).Description!));

        shell.NavigateToCommand.Execute(ShellSection.Noticias);
        var news = service.LoadNewsCenter(saveId);
        window = Show(shell.NewsCenter);
        Assert.Single(Visible<NewsCenterView>(window));
        Assert.All(news.Items, n => Assert.True(Shows(window, n.Headline)));
        var first = news.Items.First(n => !n.IsRead);
        // The headline's card is found as the Border bound to that news item's id.
        var card = Visible<Border>(window).First(b => b.DataContext is NewsItemViewModel item && item.Id == first.Id);
        Click(window, Visible<Button>(card).Single(b => Equals(b.Content, "Marcar como lida")));
        Assert.True(service.LoadNewsCenter(saveId).Items.Single(n => n.Id == first.Id).IsRead);
        // Marking the item read updates the stored news and lowers the shell's unread count by
        // one.
        Assert.Equal(news.UnreadCount - 1, shell.UnreadNewsCount);
        // The read card no longer shows any button bound to that item.
        Assert.DoesNotContain(Visible<Button>(window), b => b.DataContext is NewsItemViewModel item && item.Id == first.Id);

        // The "Só não lidas" filter hides the headline that was just read.
        Click(window, Visible<CheckBox>(window).Single(c => Equals(c.Content, "Só não lidas")));
        Assert.False(Shows(window, first.Headline));
    }

    [AvaloniaFact]
    public void SeasonTransition_ShowsTheChampionStartsSeasonTwoAndTheHistoryArchivesTheSeason()
    {
        var service = f.CopyCareer();
        var shell = OpenShell(service, f.SaveId);
        var preview = service.LoadSeasonTransitionPreview(f.SaveId);

        // The first PlayRound opens the transition. "Voltar ao clube" closes it while the shell
        // stays in the transition phase, so the next PlayRound reopens it.
        shell.PlayRoundCommand.Execute(null);
        var window = Show(shell.ActiveSeasonTransition!);
        Click(window, Visible<Button>(window).Single(b => Equals(b.Content, "Voltar ao clube")));
        Assert.Null(shell.ActiveSeasonTransition);
        Assert.True(shell.IsSeasonTransitionPhase);

        shell.PlayRoundCommand.Execute(null);
        window = Show(shell.ActiveSeasonTransition!);
        var view = Visible<SeasonTransitionView>(window).Single();
        // The first page must show the champion and the top scorer from the preview loaded before
        // the transition.
        Assert.True(Shows(view, preview.Champion.ClubName));
        Assert.True(Shows(view, preview.TopScorer.PlayerName));

        // Each "Próximo ▶" turns a page: first to the youth intake, then to the expiring
        // contracts.
        Click(window, Visible<Button>(view).Single(b => Equals(b.Content, "Próximo ▶")));
        Assert.All(preview.PlayerClubYouthIntake, y => Assert.True(Shows(view, y.Name)));
        Click(window, Visible<Button>(view).Single(b => Equals(b.Content, "Próximo ▶")));
        // Renews every expiring contract, then clicks the first row to deselect it, so that player
        // leaves when the season starts.
        Click(window, Visible<Button>(view).Single(b => Equals(b.Content, "Renovar todos")));
        var row = shell.ActiveSeasonTransition!.ExpiringContracts[0];
        Click(window, Visible<Button>(view).Single(b => b.DataContext == row));
        Assert.False(row.IsRenewSelected);
        // The start button's label includes the next season's year label.
        Click(window, Visible<Button>(view).Single(b => Equals(b.Content, $"▶ Iniciar Temporada {preview.NextSeasonYearLabel}")));

        Assert.Null(shell.ActiveSeasonTransition);
        Assert.Equal(2, shell.Context.Summary.CurrentSeasonNumber);
        Assert.StartsWith($"Temp. {preview.NextSeasonYearLabel} • Rodada 1/", shell.SeasonAndRoundLabel);
        Assert.Equal(ShellSection.Painel, shell.ActiveSection);
        // The deselected player must be gone from the squad of season 2.
        Assert.DoesNotContain(service.LoadSquadAndTactics(f.SaveId).Players, p => p.PlayerId == row.PlayerId);

        shell.NavigateToCommand.Execute(ShellSection.Historico);
        window = Show(shell.History);
        Assert.Single(Visible<CareerHistoryView>(window));
        // The history must hold a single archived edition, with a standings text for each of the
        // 20 clubs.
        Assert.True(Shows(window, Assert.Single(shell.History.Editions).Label));
        Assert.Equal(20, Visible<TextBlock>(window).Count(t => t.DataContext is HistoryStanding s && t.Text == s.ClubName));
        Assert.True(Shows(window, preview.Champion.ClubName));
    }

    /// <summary>The shell of a saved career, as MainWindowViewModel opens it.</summary>
    private static ShellViewModel OpenShell(CareerSessionService service, string saveId)
    {
        var main = new MainWindowViewModel(service);
        main.OpenShell(service.LoadCareer(saveId));
        return Assert.IsType<ShellViewModel>(main.CurrentViewModel);
    }

    /// <summary>A section view model in a window whose view the ViewLocator finds.</summary>
    private static Window Show(object section)
    {
        // The tall window fits longer lists without scrolling. The window shows the view model
        // itself, and ViewLocator picks its view.
        var window = new Window { Width = 1400, Height = 2400, Content = section };
        window.DataTemplates.Add(new ViewLocator());
        window.Styles.Add(new FluentTheme());
        window.Show();
        Settle(window);
        return window;
    }

    private static void Click(Window window, Control control)
    {
        control.BringIntoView();
        Settle(window);
        var center = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(center, MouseButton.Left);
        window.MouseUp(center, MouseButton.Left);
        Settle(window);
    }

    private static void Settle(Window window)
    {
        // Unlike Pump in the screen tests, this also forces a layout pass before the render tick.
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
    }

    private static IEnumerable<T> Visible<T>(Visual root) where T : Visual =>
        root.GetVisualDescendants().OfType<T>().Where(v => v.IsEffectivelyVisible);

    /// <summary>
    /// Only the Text property is compared, and only exact matches count.
    /// </summary>
    private static bool Shows(Visual root, string text) => Visible<TextBlock>(root).Any(t => t.Text == text);
}
