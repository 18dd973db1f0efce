/*
 * Renders championship and market view models in a headless Avalonia window, where ViewLocator
 * picks each view, and clicks through them with simulated mouse presses at the controls' centres.
 * OpenSection starts a career, optionally plays round 1 without a live match, opens the shell
 * through MainWindowViewModel and navigates to the section before showing that section's view
 * model. After each change, Pump runs dispatcher jobs and forces a render tick so bindings and
 * rendering catch up. Checks read either the view models or the visible TextBlock texts that Texts
 * collects.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Desktop.Views;

namespace FenlaNia.Desktop.Tests;

/// <summary>Championship, club inspection and market screens: a shell's section rendered by the ViewLocator and clicked.</summary>
public sealed class ChampionshipMarketScreenTests(SessionFixture f) : IClassFixture<SessionFixture>
{
    [AvaloniaFact]
    public void Championship_ShowsTableAndRoundOneFixtures_AndAClubOpensItsInspection()
    {
        var (shell, window) = OpenSection(ShellSection.Campeonato, playRound: false);
        Assert.IsType<ChampionshipView>(window.GetVisualDescendants().OfType<ChampionshipView>().Single());

        var rows = Visible<Button>(window).Where(b => b.Classes.Contains("standings-row")).ToList();
        // One standings row per club, 20 in total.
        Assert.Equal(20, rows.Count);

        Click(window, Visible<Button>(window).Single(b => b.Content as string == "Rodadas"));
        Assert.Contains(Texts(window), t => t.StartsWith("Rodada 1 de"));
        // Before any play, each of round 1's ten fixtures shows the waiting label.
        Assert.Equal(10, Texts(window).Count(t => t == "Aguardando simulação da rodada"));
        var first = shell.Championship.SelectedRoundFixtures[0];
        Assert.Contains(first.HomeClubShortName, Texts(window));
        Assert.Contains(first.AwayClubShortName, Texts(window));

        Click(window, Visible<Button>(window).Single(b => b.Content as string == "Classificação"));
        // The fourth row is picked, and the club it is bound to is kept to check what the
        // inspection opens.
        var row = Visible<Button>(window).Where(b => b.Classes.Contains("standings-row")).ElementAt(3);
        var club = (StandingsFullRowViewModel)row.DataContext!;
        Click(window, row);

        var inspection = Visible<ClubInspectionView>(window).Single();
        Assert.Equal(club.ClubId, shell.Championship.SelectedClub!.ClubId);
        Assert.Contains(shell.Championship.SelectedClub.ClubName, Texts(inspection));
        Assert.Equal(shell.Championship.SelectedClub.FilteredPlayers.Count,
            Visible<Button>(inspection).Count(b => b.DataContext is ClubInspectionPlayerItemViewModel));
        Assert.Equal(11, Visible<Button>(inspection).Count(b => b.DataContext is ClubInspectionPitchSlotViewModel));

        // The chip's label is "ZAG (n)", so the button is found by rebuilding that label from the
        // chip's count.
        Click(window, Visible<Button>(inspection).First(b => b.Content as string == "ZAG (" + shell.Championship.SelectedClub.PositionFilterChips.Single(c => c.Label == "ZAG").Count + ")"));
        Assert.All(shell.Championship.SelectedClub.FilteredPlayers, p => Assert.Equal("ZAG", p.PositionCode));
        Click(window, Visible<Button>(inspection).First(b => b.DataContext is ClubInspectionPlayerItemViewModel));
        Assert.True(shell.Championship.SelectedClub.HasSelectedPlayerDetail);
        Assert.Contains(shell.Championship.SelectedClub.SelectedPlayerDetail!.Name, Texts(inspection));
        // Fechar closes only the player detail; the inspection stays open.
        Click(window, Visible<Button>(inspection).Single(b => b.Content as string == "Fechar"));
        Assert.False(shell.Championship.SelectedClub.HasSelectedPlayerDetail);

        // Going back removes the inspection and shows the 20 standings rows again.
        Click(window, Visible<Button>(inspection).Single(b => b.Content as string == "← Voltar"));
        Assert.Empty(Visible<ClubInspectionView>(window));
        Assert.Equal(20, Visible<Button>(window).Count(b => b.Classes.Contains("standings-row")));

        // "Fazer Oferta" on another club's player opens him in the market, where the offer is made.
        Click(window, Visible<Button>(window).First(b => b.DataContext is StandingsFullRowViewModel { IsPlayerClub: false }));
        inspection = Visible<ClubInspectionView>(window).Single();
        Click(window, Visible<Button>(inspection).First(b => b.DataContext is ClubInspectionPlayerItemViewModel));
        var player = shell.Championship.SelectedClub!.SelectedPlayerDetail!;
        Click(window, Visible<Button>(inspection).Single(b => b.Content as string == "Fazer Oferta"));
        // The offer button switches the shell to the market, with the same player selected there
        // and able to receive an offer.
        Assert.Equal(ShellSection.Mercado, shell.ActiveSection);
        Assert.Equal(player.PlayerId, shell.Market.SelectedPlayerDetail!.PlayerId);
        Assert.True(shell.Market.SelectedPlayerDetail.CanMakeOffer);
    }

    [AvaloniaFact]
    public void Championship_AfterARound_OpensAMatchDetailAndListsLeaders()
    {
        var (shell, window) = OpenSection(ShellSection.Campeonato, playRound: true);
        Click(window, Visible<Button>(window).Single(b => b.Content as string == "Rodadas"));
        // Stepping back once must land on round 1, as the next check confirms.
        Click(window, Visible<Button>(window).Single(b => b.Content as string == "‹ Anterior"));
        Assert.Contains(Texts(window), t => t.StartsWith("Rodada 1 de"));

        var played = Visible<Button>(window).Where(b => b.Classes.Contains("fixture-row")).ToList();
        // All ten played fixtures of round 1 now appear as clickable fixture rows.
        Assert.Equal(10, played.Count);
        Click(window, played[0]);

        var detail = shell.Championship.SelectedMatchDetail!;
        Assert.Contains(detail.ScoreLabel, Texts(window));
        Assert.Contains("Posse de bola", Texts(window));
        Click(window, Visible<Button>(window).Single(b => b.Content as string == "Fechar"));
        Assert.False(shell.Championship.HasSelectedMatchDetail);

        Click(window, Visible<Button>(window).Single(b => b.Content as string == "Artilharia e Líderes"));
        // The leading scorer's name and goal count must both be on screen.
        var scorer = shell.Championship.TopScorers[0];
        Assert.Contains(scorer.PlayerName, Texts(window));
        Assert.Contains(scorer.Goals.ToString(), Texts(window));
    }

    [AvaloniaFact]
    public void Market_SearchListsPlayers_AndAnOfferIsAnsweredOnScreen()
    {
        var (shell, window) = OpenSection(ShellSection.Mercado, playRound: false);
        var market = shell.Market;
        Assert.NotEmpty(market.FilteredPlayers);
        Assert.Contains(market.FilteredCountLabel, Texts(window));

        var minOverall = Visible<ComboBox>(window).Single(c => ReferenceEquals(c.ItemsSource, market.MinOverallOptions));
        // The check below expects the option at index 3 to keep only players rated 70 or more.
        minOverall.SelectedIndex = 3;
        // Pumps so the combo box selection reaches the view model before it is read.
        Pump();
        Assert.NotEmpty(market.FilteredPlayers);
        Assert.All(market.FilteredPlayers, p => Assert.True(p.Overall >= 70));
        // Each listed player has exactly one action button: "Fazer Oferta" for club players,
        // "Contratar" for the others.
        Assert.Equal(market.FilteredPlayers.Count, Visible<Button>(window).Count(b => b.Content as string == "Fazer Oferta" || b.Content as string == "Contratar"));

        var target = market.FilteredPlayers.First(p => p.CanMakeOffer && !p.IsFreeAgent);
        Click(window, Visible<Button>(window).Single(b => b.Content as string == "Fazer Oferta" && b.DataContext == target));
        Assert.True(market.IsOfferModalOpen);
        Assert.Contains(market.ModalPlayerHeader, Texts(window));

        var feeBox = Visible<TextBox>(window).Single(t => t.Text == market.OfferFeeText);
        // A fee of 1 is expected to be refused, leaving the modal open with its error message
        // shown.
        feeBox.Text = "1";
        Pump();
        Click(window, Visible<Button>(window).Single(b => b.Content as string == "Enviar Oferta"));
        Assert.True(market.IsOfferModalOpen);
        Assert.False(string.IsNullOrWhiteSpace(market.ModalErrorMessage));
        Assert.Contains(market.ModalErrorMessage, Texts(window));

        Click(window, Visible<Button>(window).Single(b => b.Content as string == "Cancelar"));
        Assert.False(market.IsOfferModalOpen);
    }

    private (ShellViewModel Shell, Window Window) OpenSection(ShellSection section, bool playRound)
    {
        var (service, saveId) = f.NewCareer();
        if (playRound)
        {
            service.AdvanceRoundWithoutPlayerMatch(saveId);
        }

        var main = new MainWindowViewModel(service);
        main.OpenShell(service.LoadCareer(saveId));
        var shell = Assert.IsType<ShellViewModel>(main.CurrentViewModel);
        // Navigates before building the window. The window shows the section's view model itself,
        // not the shell.
        shell.NavigateToCommand.Execute(section);

        var window = new Window
        {
            Width = 1400,
            Height = 900,
            Content = section == ShellSection.Campeonato ? shell.Championship : shell.Market
        };
        // FluentTheme supplies the control templates, so buttons and text blocks get content and
        // sizes to click and read.
        window.Styles.Add(new FluentTheme());
        window.DataTemplates.Add(new ViewLocator());
        window.Show();
        Pump();
        return (shell, window);
    }

    private static void Pump()
    {
        // Runs queued jobs, forces a render tick, then runs the jobs that tick queued.
        Dispatcher.UIThread.RunJobs();
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
    }

    private static void Click(Window window, Control control)
    {
        // Scrolls the control into view first, so its centre falls inside the window.
        control.BringIntoView();
        Pump();
        // TranslatePoint returns null if the control is not in the window's tree, and .Value then
        // throws.
        var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Pump();
    }

    private static IEnumerable<T> Visible<T>(Visual root) where T : Visual =>
        root.GetVisualDescendants().OfType<T>().Where(v => v.IsEffectivelyVisible);

    private static List<string> Texts(Visual root) =>
        Visible<TextBlock>(root).Select(t => t.Inlines is { Count: > 0 } inlines ? string.Concat(inlines.OfType<Avalonia.Controls.Documents.Run>().Select(r => r.Text)) : t.Text ?? string.Empty).ToList();
}
