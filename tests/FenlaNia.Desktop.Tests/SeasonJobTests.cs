/*
 * PlayedSeasonFixture plays a career's first season once by advancing rounds without a player
 * match until the phase leaves InSeason, and shares that save across the tests. It also records
 * the club dashboard before and after the first round in which the club had no next challenge.
 * Tests that change the save call CopyCareer, which gives them their own service over a copy of
 * the save file, so the shared season stays as played. Read-only tests use the fixture's service
 * directly.
 */
using Avalonia.Headless.XUnit;
using FenlaNia.Core;
using FenlaNia.Desktop.Services;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Persistence;
using FenlaNia.Persistence.Orchestration;

namespace FenlaNia.Desktop.Tests;

/// <summary>A career whose first season was played round by round with AdvanceRoundWithoutPlayerMatch.</summary>
public sealed class PlayedSeasonFixture : IDisposable
{
    public PlayedSeasonFixture()
    {
        (Service, SaveId) = Sessions.NewCareer();
        // The phase is reloaded on every pass, so the loop stops as soon as a round ends the
        // season.
        while (Service.LoadCareer(SaveId).Summary.Phase == CareerPhase.InSeason)
        {
            var before = Service.LoadClubDashboard(SaveId);
            Service.AdvanceRoundWithoutPlayerMatch(SaveId);
            // A null NextChallenge means the club had no fixture this round. DayOffBefore is set
            // only once, so the pair records the first such round.
            if (before.NextChallenge is null && DayOffBefore is null)
            {
                (DayOffBefore, DayOffAfter) = (before, Service.LoadClubDashboard(SaveId));
            }
        }
    }

    /// <summary>
    /// Property initializers run before the constructor body, so Sessions already exists when the
    /// constructor calls NewCareer.
    /// </summary>
    public SessionFixture Sessions { get; } = new();
    public CareerSessionService Service { get; }
    public string SaveId { get; }

    /// <summary>The dashboard before and after the first round the club had no match (a cup round after its exit).</summary>
    public ClubDashboardSnapshot? DayOffBefore { get; }
    public ClubDashboardSnapshot? DayOffAfter { get; }

    /// <summary>A service over a new saves folder holding a copy of the played season.</summary>
    public CareerSessionService CopyCareer()
    {
        var manager = new SaveGameManager(Path.Combine(Sessions.Root, Guid.NewGuid().ToString("N")));
        Directory.CreateDirectory(manager.SavesDirectory);
        // Only the save file is copied, under the same SaveId. The new service reuses the original
        // pack directory.
        File.Copy(Service.LoadCareer(SaveId).Summary.FilePath, manager.GetSaveFilePath(SaveId));
        return new CareerSessionService(manager, Service.PackDirectory);
    }

    public void Dispose() => Sessions.Dispose();
}

public sealed class SeasonJobTests(PlayedSeasonFixture f) : IClassFixture<PlayedSeasonFixture>
{
    [Fact]
    public void AdvanceRoundWithoutPlayerMatch_PlaysARoundTheClubSitsOut()
    {
        Assert.NotNull(f.DayOffBefore);
        Assert.True(f.DayOffBefore.Context.IsCurrentRoundCup);
        // The club sits this round out, yet the round counter still moves on by one and its
        // played-match count stays the same.
        Assert.Equal(f.DayOffBefore.Context.Summary.CurrentRound + 1, f.DayOffAfter!.Context.Summary.CurrentRound);
        Assert.Equal(f.DayOffBefore.PlayerPlayed, f.DayOffAfter.PlayerPlayed);
        // The inner call finds the cup's competition id. The outer call loads that competition,
        // and its round for the skipped stage must be fully completed.
        var cup = f.Service.LoadChampionship(f.SaveId, f.Service.LoadChampionship(f.SaveId).Competitions.Single(c => c.Type == CompetitionType.Cup).CompetitionId);
        Assert.All(cup.Rounds.Single(r => r.StageLabel == f.DayOffBefore.Context.CurrentCupStageLabel).Fixtures,
            fixture => Assert.Equal(FixtureStatus.Completed, fixture.Status));
    }

    [Fact]
    public void FinancesAndNews_ShowTheSeasonsLedgerAndMarkNewsRead()
    {
        var service = f.CopyCareer();
        var finances = service.LoadFinances(f.SaveId);
        Assert.NotNull(finances.LastMonthlyNetResult);
        Assert.Contains(finances.Transactions, t => t.Category == FinancialCategory.TicketSales && t.CategoryLabel == "Bilheteria" && t.Amount > 0);
        Assert.Contains(finances.Transactions, t => t.Category == FinancialCategory.Wages && t.Amount < 0);
        var gates = finances.Transactions.Where(t => t.Category == FinancialCategory.TicketSales).Select(t => t.Amount).ToList();
        // The monthly ticket estimate must lie between twice the smallest and twice the largest
        // recorded gate. For gates of 100 and 300, that range is 200 to 600.
        Assert.InRange(finances.EstimatedMonthlyTicketRevenue, 2 * gates.Min(), 2 * gates.Max());

        var news = service.LoadNewsCenter(f.SaveId);
        var unread = news.Items.Where(n => !n.IsRead).ToList();
        Assert.True(unread.Count >= 2);
        // Marking one item lowers the unread count by one. MarkAllNewsAsRead then returns how many
        // were still unread, and afterwards none remain.
        service.MarkNewsAsRead(f.SaveId, unread[0].Id);
        Assert.Equal(news.UnreadCount - 1, service.LoadNewsCenter(f.SaveId).UnreadCount);
        Assert.Equal(news.UnreadCount - 1, service.MarkAllNewsAsRead(f.SaveId));
        Assert.Equal(0, service.LoadNewsCenter(f.SaveId).UnreadCount);
    }

    [AvaloniaFact]
    public void SeasonTransition_RenewsContractsAndStartsTheNextSeason()
    {
        var service = f.CopyCareer();
        var preview = service.LoadSeasonTransitionPreview(f.SaveId);
        Assert.Equal("2026", preview.FinishedSeasonYearLabel);
        Assert.NotEmpty(preview.ExpiringContracts);

        SeasonTransitionResult? result = null;
        // The first callback stores the transition result so its renewal count can be compared
        // after confirming.
        var transition = new SeasonTransitionViewModel(service, f.SaveId, preview, r => result = r, () => { });
        transition.RenewAllCommand.Execute(null);
        transition.ConfirmAndStartNextSeasonCommand.Execute(null);

        Assert.Null(transition.ErrorMessage);
        Assert.Equal(preview.ExpiringContracts.Count, result?.PlayerClubRenewedCount);
        var career = service.LoadCareer(f.SaveId);
        Assert.Equal((2, 1, CareerPhase.InSeason), (career.Summary.CurrentSeasonNumber, career.Summary.CurrentRound, career.Summary.Phase));
        Assert.NotNull(service.LoadClubDashboard(f.SaveId).NextChallenge);
    }

    [Fact]
    public void History_ArchivesTheSeasonForClubsAndPlayers()
    {
        var service = f.CopyCareer();
        var clubId = service.LoadCareer(f.SaveId).Summary.PlayerClubId;
        var playerId = service.LoadSquadAndTactics(f.SaveId).Players.First(p => p.MatchesPlayed > 0).PlayerId;
        // The transition runs with an empty collection. The history checks only need the finished
        // season to be archived.
        service.ExecuteSeasonTransition(f.SaveId, []);

        var history = service.LoadCareerHistory(f.SaveId);
        var edition = Assert.Single(history.Editions);
        Assert.Equal(20, service.LoadArchivedStandings(f.SaveId, edition).Count);
        Assert.Contains(history.Champions, t => t.Year == "2026");
        Assert.Equal("2026", Assert.Single(service.LoadClubHistory(f.SaveId, clubId).Standings).Year);
        Assert.Contains(service.LoadPlayerHistory(f.SaveId, playerId).Seasons, s => s.Year == "2026" && s.Games > 0);
    }

    [Fact]
    public void JobOffers_AcceptMovesTheManagerAndDismissClearsThem()
    {
        var service = f.CopyCareer();
        var career = service.LoadCareer(f.SaveId);
        // Any club other than the player's, taken from the standings, serves as the job to accept.
        var other = service.LoadChampionship(f.SaveId).Standings.First(r => !r.IsPlayerClub).Club;

        var dashboard = service.AcceptJobOffer(f.SaveId, other.ClubId);

        Assert.Equal(other.ClubId, dashboard.Context.Summary.PlayerClubId);
        Assert.Empty(dashboard.BoardStatus!.PendingJobOffers);
        Assert.Empty(service.DismissJobOffers(f.SaveId).BoardStatus!.PendingJobOffers);
        Assert.NotEqual(career.Summary.PlayerClubId, service.LoadSquadAndTactics(f.SaveId).ClubId);
    }

    [AvaloniaFact]
    public void JobOffers_TakingTheJobShowsTheNewClubInTheShellsTopBar()
    {
        var service = f.CopyCareer();
        var shell = new ShellViewModel(service, service.LoadCareer(f.SaveId), () => { });
        var other = service.LoadChampionship(f.SaveId).Standings.First(r => !r.IsPlayerClub).Club;
        var changed = new List<string?>();
        // Every raised property name is recorded, so the test can check that the top bar was told
        // its club name and crest changed.
        shell.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        shell.Dashboard.AcceptJobOfferCommand.Execute(other.ClubId);

        Assert.Equal(other.Name, shell.ClubFullName);
        Assert.Contains(nameof(ShellViewModel.ClubFullName), changed);
        Assert.Contains(nameof(ShellViewModel.ClubCrestFile), changed);
    }

    [Fact]
    public void MatchDetail_ListsTheMatchsGoals_NotShootoutKicksNorThePenaltyGoalkeeperAsAssister()
    {
        var championship = f.Service.LoadChampionship(f.SaveId);
        var cupId = championship.Competitions.Single(c => c.Type == CompetitionType.Cup).CompetitionId;
        var details = championship.Rounds.Concat(f.Service.LoadChampionship(f.SaveId, cupId).Rounds)
            .SelectMany(r => r.Fixtures)
            .Select(x => (Fixture: x, Detail: f.Service.LoadFixtureDetail(f.SaveId, x.FixtureId)))
            .ToList();

        // At least one fixture went to a shootout, so the goal-list checks below really cover
        // shootout kicks.
        Assert.Contains(details, d => d.Fixture.HomePenaltyGoals is not null);
        // Each side's goal list must be exactly as long as its goal count, which keeps shootout
        // kicks out of the lists.
        Assert.All(details, d => Assert.Equal((d.Detail.HomeGoals, d.Detail.AwayGoals), (d.Detail.HomeGoalsList.Count, d.Detail.AwayGoalsList.Count)));
        var penaltyGoals = details.SelectMany(d => d.Detail.HomeGoalsList.Concat(d.Detail.AwayGoalsList)).Where(g => g.OriginLabel == "Pênalti").ToList();
        Assert.NotEmpty(penaltyGoals);
        Assert.All(penaltyGoals, g => Assert.Null(g.AssisterName));
    }
}
