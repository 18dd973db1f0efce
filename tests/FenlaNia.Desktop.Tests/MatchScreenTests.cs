/*
 * Plays one full round through the real views: the shell's play command, pre-match, the live match
 * with one substitution, the post-match summary, and the dashboard at round 2. A ManualTimer
 * stands in for the match clock, so the match only advances when the test fires it. Each loop step
 * reacts to the view model's current state. Show sets a view model as window content and lets the
 * ViewLocator pick its view. Click sends a real left press and release at a control's centre, so
 * hit testing decides what is clicked.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Desktop.Views;

namespace FenlaNia.Desktop.Tests;

/// <summary>Pre-match, live match and post-match screens, opened by the shell's play command.</summary>
public sealed class MatchScreenTests(SessionFixture f) : IClassFixture<SessionFixture>
{
    [AvaloniaFact]
    public void PlayRound_FromShellThroughPreMatchLiveMatchAndSummary_ToRoundTwo()
    {
        var (service, saveId) = f.NewCareer();
        var timer = new ManualTimer();
        // The last argument supplies the match clock, so the live match ticks on the test's
        // ManualTimer and not on real time.
        var shell = new ShellViewModel(service, service.LoadCareer(saveId), () => { }, () => timer);
        var window = new Window { Width = 1400, Height = 900, Styles = { new FluentTheme() }, DataTemplates = { new ViewLocator() } };
        window.Show();

        shell.PlayRoundCommand.Execute(null);
        var preMatch = Show<PreMatchView>(window, shell.ActivePreMatch);
        Assert.Contains(preMatch.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == shell.ActivePreMatch!.HomeTeam.Name);
        // 22 badges means both starting elevens, 11 per side.
        Assert.Equal(22, preMatch.GetVisualDescendants().OfType<JerseyBadgeControl>().Count());
        Click(window, preMatch.FindControl<Button>("ContinueButton")!);

        Assert.Null(shell.ActivePreMatch);
        var vm = shell.ActiveLiveMatch!;
        var live = Show<LiveMatchView>(window, vm);
        Assert.Equal(11, Rows(live, vm.HomePitchPlayers).OfType<Button>().Count());
        string? incoming = null, outgoing = null;
        // The 400-step cap makes a match that never reaches the summary fail at the asserts below
        // instead of looping forever.
        for (var step = 0; step < 400 && !vm.IsAwaitingPostMatchSummary; step++)
        {
            if (vm.IsTacticsModalOpen)
            {
                Click(window, Named(live, "CancelTacticsButton"));
            }
            else if (vm.IsAwaitingHalfTimeResume)
            {
                Click(window, Named(live, "BottomRightActionButton"));
            }
            else if (incoming is null && step >= 20)
            {
                Click(window, Named(live, "OpenTacticsButton"));
                var slot = live.GetVisualDescendants().OfType<Button>().Last(b => b.DataContext is LiveTacticsPitchSlotViewModel);
                outgoing = ((LiveTacticsPitchSlotViewModel)slot.DataContext!).Name;
                Click(window, slot);
                // Only a bench player with CanSelect true is picked. BringIntoView scrolls it into
                // view so the centre click lands on it.
                var bench = live.GetVisualDescendants().OfType<Button>().First(b => b.DataContext is LiveTacticsBenchPlayerViewModel { CanSelect: true });
                incoming = ((LiveTacticsBenchPlayerViewModel)bench.DataContext!).Name;
                bench.BringIntoView();
                Click(window, bench);
                Assert.Single(vm.PendingSubstitutions);
                Click(window, Named(live, "ConfirmTacticsButton"));
                Assert.False(vm.IsTacticsModalOpen);
                Assert.Equal(1, vm.SubstitutionsUsed);
                var side = vm.IsPlayerHome ? vm.HomePitchPlayers : vm.AwayPitchPlayers;
                Assert.Contains(Rows(live, side).OfType<TextBlock>(), t => t.Text == incoming);
                Assert.DoesNotContain(Rows(live, side).OfType<TextBlock>(), t => t.Text == outgoing);
            }
            else
            {
                // In every other state the clock must be running. Each Fire is one tick, and
                // running jobs applies the UI updates it queued.
                Assert.True(timer.IsEnabled);
                timer.Fire();
                Dispatcher.UIThread.RunJobs();
            }
        }

        Assert.NotNull(incoming);
        Assert.Contains(vm.FeedHistory, e => e.BadgeText.Contains("SUBST"));
        Click(window, Named(live, "BottomRightActionButton"));
        Assert.True(Named(live, "PostMatchSummary").IsEffectivelyVisible);
        // The final score reads as the two goal counts with two spaces and a multiplication sign
        // between them.
        Assert.Equal($"{vm.HomeGoals}  ×  {vm.AwayGoals}", ((TextBlock)Named(live, "FinalScoreText")).Text);
        Assert.Contains(incoming, live.GetVisualDescendants().OfType<TextBlock>().Where(t => t.DataContext is PostMatchPlayerRatingViewModel).Select(t => t.Text));

        Click(window, Named(live, "ContinueToDashboardButton"));
        Assert.Null(shell.ActiveLiveMatch);
        Assert.True(shell.IsPainelActive);
        Assert.Contains("Rodada 2 de", shell.Dashboard.NextMatchHeaderLabel);
        window.Close();
    }

    private static T Show<T>(Window window, object? viewModel) where T : Control
    {
        window.Content = viewModel;
        Dispatcher.UIThread.RunJobs();
        return window.GetVisualDescendants().OfType<T>().Single();
    }

    private static Control Named(Control view, string name) => view.GetLogicalDescendants().OfType<Control>().Single(c => c.Name == name);

    /// <summary>The texts shown in the rows of one team on the live pitch.</summary>
    private static IEnumerable<Visual> Rows(Control live, IEnumerable<LivePitchPlayerViewModel> players) =>
        live.GetVisualDescendants().OfType<ItemsControl>().Single(i => i.ItemsSource == players).GetVisualDescendants();

    /// <summary>A left click in the middle of the control, as a user makes it.</summary>
    private static void Click(Window window, Control control)
    {
        Dispatcher.UIThread.RunJobs();
        // The centre is mapped into window coordinates, the frame the headless pointer events use.
        // Value throws if the control has no common root with the window.
        var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }
}
