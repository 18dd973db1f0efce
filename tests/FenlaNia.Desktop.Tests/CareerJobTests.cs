/*
 * Drives CareerSessionService through the jobs its view models call: dashboard, saves menu, squad
 * and tactics, a live match, the championship and the market. Each test starts its own career from
 * the shared SessionFixture, changes it through the service or a view model, then reloads through
 * the service to check that the change persisted. The live match is stepped with ManualTimer,
 * whose Tick fires only when the test calls Fire, so the match advances one tick per loop step.
 */
using Avalonia.Headless.XUnit;
using FenlaNia.Core;
using FenlaNia.Core.Market;
using FenlaNia.Core.Seasons;
using FenlaNia.Desktop.Services;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.Tests;

/// <summary>The jobs of a career through CareerSessionService, as the view models call it.</summary>
public sealed class CareerJobTests(SessionFixture f) : IClassFixture<SessionFixture>
{
    [Fact]
    public void NewCareer_DashboardShowsClubNextMatchAndBoardObjective()
    {
        // The assertions below expect the pack's first club to be the career's club.
        var (service, saveId) = f.NewCareer();
        var club = service.LoadClubPack().Clubs[0];

        var dashboard = service.LoadClubDashboard(saveId);

        Assert.Equal(club.Name, dashboard.Context.ClubFullName);
        Assert.Equal(club.Id, dashboard.NextChallenge.PlayerClub.ClubId);
        // The opponent must be a different club, and a new career starts at round 1.
        Assert.NotEqual(club.Id, dashboard.NextChallenge.OpponentClub.ClubId);
        Assert.Equal(1, dashboard.NextChallenge.RoundNumber);
        Assert.False(string.IsNullOrWhiteSpace(dashboard.BoardStatus?.ObjectiveTitle));
    }

    [AvaloniaFact]
    public void MainMenu_ListsLoadsSavesAndDeletesCareers()
    {
        var (service, saveId) = f.NewCareer();
        ActiveCareerContext? opened = null;
        // The first callback is ignored. The second stores the context the menu opens, so the test
        // can check which save was loaded.
        var menu = new MainMenuViewModel(service, () => { }, context => opened = context);
        // Single fails unless this career is the only save the menu lists.
        var card = Assert.Single(menu.Saves);

        menu.LoadCareerCommand.Execute(card);
        // Saving after loading may keep the same timestamp, so the checks use >= rather than >.
        var savedAt = service.SaveCareer(saveId);

        Assert.Equal(saveId, opened?.Summary.SaveId);
        Assert.True(Assert.Single(service.ListCareers()).LastSavedAtUtc >= opened!.Summary.LastSavedAtUtc);
        Assert.True(savedAt >= opened.Summary.LastSavedAtUtc);

        // Deleting takes two steps: the request marks the card, and the confirm command, run with
        // a null parameter, removes it.
        menu.RequestDeleteCareerCommand.Execute(card);
        menu.ConfirmDeleteCareerCommand.Execute(null);

        Assert.Null(menu.ErrorMessage);
        Assert.Empty(menu.Saves);
        Assert.Empty(service.ListCareers());
    }

    [Fact]
    public void SquadAndTactics_ChangesArePersisted()
    {
        var (service, saveId) = f.NewCareer();
        var squad = service.LoadSquadAndTactics(saveId);
        // Slots are numbered from 1, so slot 11 is the last starter and slot 12 the first reserve.
        var starter = squad.Players.First(p => p.LineupSlot == 11);
        var reserve = squad.Players.First(p => p.LineupSlot == 12);

        var swap = service.SwapLineupPlayers(saveId, starter.PlayerId, 11, reserve.PlayerId, 12);
        Assert.True(swap.Succeeded, swap.Message);
        // After the swap, the former reserve must hold slot 11.
        Assert.Equal(11, swap.Snapshot!.Players.Single(p => p.PlayerId == reserve.PlayerId).LineupSlot);

        squad = service.ApplyAutoLineup(saveId);
        // Auto lineup must fill slots 1 to 18, that is eleven starters and seven reserves.
        Assert.Equal(18, squad.Players.Count(p => p.LineupSlot is >= 1 and <= 18));

        // The id 999_999 matches no player, and the checks below expect the penalty taker to be
        // kept and the corner taker to come back null.
        squad = service.UpdateTactics(saveId, Formation.F352, TacticalPosture.Ofensiva, TacticalStyle.PressaoAlta,
            TacticalIntensity.Intensa, starter.PlayerId, starter.PlayerId, 999_999);
        Assert.Equal((Formation.F352, TacticalPosture.Ofensiva, TacticalStyle.PressaoAlta, TacticalIntensity.Intensa),
            (squad.Formation, squad.Posture, squad.Style, squad.Intensity));
        Assert.Equal(starter.PlayerId, squad.PenaltyTakerId);
        Assert.Null(squad.CornerTakerId);

        Assert.Equal(WeeklyTrainingFocus.Fisico, service.SaveTrainingFocus(saveId, WeeklyTrainingFocus.Fisico).TrainingFocus);
        // The name is trimmed, so "  Novo Nome " is stored as "Novo Nome".
        Assert.Equal("Novo Nome", service.RenamePlayer(saveId, starter.PlayerId, "  Novo Nome ").Players.Single(p => p.PlayerId == starter.PlayerId).Name);
        Assert.True(service.SetPlayerListedForSale(saveId, starter.PlayerId, true).Players.Single(p => p.PlayerId == starter.PlayerId).IsListedForSale);

        // Offering three times the current salary is expected to be accepted; if not, the
        // evaluation message explains why.
        var renewal = service.SubmitContractRenewal(saveId,
            new ContractRenewalOffer(squad.ClubId, starter.PlayerId, starter.MonthlySalary * 3, 3));
        Assert.True(renewal.Succeeded, renewal.Evaluation.Message);
        // The end season returned by the renewal must be the one the reloaded squad shows.
        Assert.Equal(renewal.NewContractEndSeason, service.LoadSquadAndTactics(saveId).Players.Single(p => p.PlayerId == starter.PlayerId).ContractEndSeason);
    }

    [AvaloniaFact]
    public void PlayRound_LiveMatchFromKickOffToFullTimeWithASubstitution()
    {
        var (service, saveId) = f.NewCareer();
        var preMatch = service.LoadPreMatch(saveId);
        Assert.Equal(11, preMatch.HomeTeam.Starters.Count);
        // A new career reports no saved starters before its first match.
        Assert.Empty(service.LoadStarterAvailability(saveId, preMatch).SavedStarters);

        var timer = new ManualTimer();
        var consolidated = false;
        // The consolidation callback only sets a flag, so the test can check that
        // ContinueToDashboard triggered it.
        using var live = new LiveMatchViewModel(service, preMatch.Launch, () => consolidated = true, _ => { },
            timer, NullMatchSoundService.Instance, new ManualTimer());
        // The 400-step cap makes a stalled match fail the checks below instead of looping forever.
        for (var step = 0; step < 400 && !live.IsMatchFinished; step++)
        {
            // An open modal or the half-time pause would block ticks, so they are dismissed first.
            if (live.IsTacticsModalOpen)
            {
                live.CancelTacticsModalCommand.Execute(null);
            }
            else if (live.IsAwaitingHalfTimeResume)
            {
                live.StartSecondHalfCommand.Execute(null);
            }
            else if (step == 20)
            {
                live.OpenTacticsModalCommand.Execute(null);
                live.ClickDraftPitchSlotCommand.Execute(live.DraftPitchSlots[10]);
                live.ClickDraftBenchPlayerCommand.Execute(live.DraftBenchPlayers.First(b => b.CanSelect));
                live.ConfirmTacticsModalCommand.Execute(null);
                Assert.Equal(1, live.SubstitutionsUsed);
            }
            else
            {
                // Whenever nothing blocks the match the timer must be running, and each Fire
                // advances it one tick.
                Assert.True(timer.IsEnabled);
                timer.Fire();
            }
        }

        Assert.True(live.IsAwaitingPostMatchSummary);
        Assert.NotNull(live.PostMatchSnapshot);
        live.GoToPostMatchSummaryCommand.Execute(null);
        live.ContinueToDashboardCommand.Execute(null);
        Assert.True(consolidated);
        var fixture = service.LoadFixtureDetail(saveId, preMatch.Launch.FixtureId);
        // The score stored for the fixture must match the live scoreboard, and the career moves on
        // to round 2.
        Assert.Equal((live.HomeGoals, live.AwayGoals), (fixture.HomeGoals, fixture.AwayGoals));
        Assert.Equal(2, service.LoadCareer(saveId).Summary.CurrentRound);
    }

    [Fact]
    public void Championship_StandingsFixtureDetailAndClubInspection()
    {
        var (service, saveId) = f.NewCareer();
        // Plays round 1, the player's fixture included, without a live match.
        service.AdvanceRoundWithoutPlayerMatch(saveId);

        var championship = service.LoadChampionship(saveId);
        // Each of the 20 clubs must have played exactly once.
        Assert.Equal(20, championship.Standings.Count);
        Assert.All(championship.Standings, row => Assert.Equal(1, row.Played));
        var round = championship.Rounds.Single(r => r.RoundNumber == 1);
        Assert.True(round.IsAllCompleted);
        var played = round.Fixtures.Single(x => x.IsPlayerMatch);

        var detail = service.LoadFixtureDetail(saveId, played.FixtureId);
        Assert.Equal((played.HomeGoals, played.AwayGoals), (detail.HomeGoals, detail.AwayGoals));

        // The opponent is whichever side of the played fixture is not the player's club.
        var opponent = played.HomeClub.ClubId == championship.Context.Summary.PlayerClubId ? played.AwayClub : played.HomeClub;
        var inspection = service.LoadClubInspection(saveId, opponent.ClubId, championship.SelectedCompetitionId);
        Assert.NotNull(inspection);
        Assert.Equal(opponent.Name, inspection.Name);
        Assert.Equal(1, inspection.LeaguePlayed);
        Assert.True(inspection.HasPlayedLastMatch);
        Assert.Equal(11, inspection.LastMatchPitchSlots.Count(s => s.Player is not null));
        // An unknown club id such as -1 gives null.
        Assert.Null(service.LoadClubInspection(saveId, -1, championship.SelectedCompetitionId));
    }

    [Fact]
    public void Market_BuysLoansAndAnswersIncomingOffers()
    {
        var (service, saveId) = f.NewCareer();
        var market = service.LoadMarket(saveId);
        // The purchase target is a club player whose doubled fair value is below the balance, so
        // the doubled fee is affordable.
        var buy = market.AvailablePlayers.First(p => !p.IsFreeAgent && p.FairValue * 2 < market.Balance);
        // The loan target is the lowest-rated club player other than the purchase target.
        var loan = market.AvailablePlayers.Where(p => !p.IsFreeAgent && p.PlayerId != buy.PlayerId).MinBy(p => p.Overall)!;

        // The fee and the salary are both doubled, so the selling side is expected to accept.
        var bought = service.SubmitMarketOffer(saveId,
            new TransferOffer(market.PlayerClubId, buy.ClubId, buy.PlayerId, buy.FairValue * 2, buy.ExpectedSalary * 2, 3));
        var loaned = service.SubmitLoanOffer(saveId,
            new LoanOffer(market.PlayerClubId, loan.ClubId!.Value, loan.PlayerId, loan.SuggestedLoanFee * 2, 100, market.CurrentSeasonNumber));

        Assert.True(bought.Succeeded, bought.Evaluation.Message);
        Assert.True(loaned.Succeeded, loaned.Evaluation.Message);
        var squad = service.LoadSquadAndTactics(saveId);
        Assert.Contains(squad.Players, p => p.PlayerId == buy.PlayerId);
        Assert.Equal(loan.ClubId, squad.Players.Single(p => p.PlayerId == loan.PlayerId).LoanOriginClubId);

        // Up to eight of the club's own players are listed; loaned-in players are skipped because
        // their LoanOriginClubId is set. The reloaded market must then hold at least two incoming
        // offers.
        foreach (var player in squad.Players.Where(p => p.LoanOriginClubId is null).Take(8))
        {
            service.SetPlayerListedForSale(saveId, player.PlayerId, true);
        }

        market = service.LoadMarket(saveId);
        Assert.True(market.IncomingOffers.Count >= 2);
        var countered = market.IncomingOffers[0].Offer;
        // The counter asks 10% more using integer division, so 1,000,001 becomes 1,100,001.
        var counterFee = countered.OfferedFee * 11 / 10;
        var counter = service.CounterIncomingMarketOffer(saveId, countered, counterFee);
        var sold = market.IncomingOffers[^1].Offer;
        var accepted = service.AcceptIncomingMarketOffer(saveId, sold);

        Assert.True(counter.Succeeded, counter.Evaluation.Message);
        Assert.True(accepted.Succeeded, accepted.Evaluation.Message);
        Assert.DoesNotContain(service.LoadSquadAndTactics(saveId).Players, p => p.PlayerId == sold.PlayerId || p.PlayerId == countered.PlayerId);
        // The balance must rise by the countered fee plus the accepted fee, so the counter must
        // have closed at its own price.
        Assert.Equal(market.Balance + counterFee + sold.OfferedFee, service.LoadMarket(saveId).Balance);
    }
}

/// <summary>A live-match clock the test ticks by hand.</summary>
internal sealed class ManualTimer : ILiveMatchTimer
{
    /// <summary>
    /// Tick is raised only by Fire. StartTimer and StopTimer just flip IsEnabled, which the live
    /// loop checks before each Fire.
    /// </summary>
    public event EventHandler? Tick;
    public TimeSpan Interval { get; set; }
    public bool IsEnabled { get; private set; }
    public void StartTimer() => IsEnabled = true;
    public void StopTimer() => IsEnabled = false;
    public void Fire() => Tick?.Invoke(this, EventArgs.Empty);
    /// <summary>
    /// Disposing only disables the timer.
    /// </summary>
    public void Dispose() => IsEnabled = false;
}
