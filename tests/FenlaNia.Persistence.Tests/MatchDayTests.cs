/*
 * Tests one match day of a new career copy through MatchDayOrchestrator.ExecuteRound, and the
 * guards against running it wrongly. The first test plays the player's round-1 fixture outside the
 * orchestrator and hands the result in as a PrePlayedMatchInput. It then checks that the score is
 * stored as given while every other fixture is simulated, and that stats, injuries, suspensions,
 * ticket income, transfers, news and metadata follow. The second test sets board confidence to
 * zero at round 13 with sacking allowed, then checks for the sacking, the job offers and the news.
 */
using System.Text.Json;
using FenlaNia.Core;
using FenlaNia.Core.Seasons;
using FenlaNia.Engine.Simulation;
using FenlaNia.Persistence.Orchestration;

namespace FenlaNia.Persistence.Tests;

/// <summary>One match day through MatchDayOrchestrator.ExecuteRound on a copy of a new career.</summary>
public sealed class MatchDayTests(CareerFixture fx) : IClassFixture<CareerFixture>
{
    /// <summary>
    /// LastSavedAtUtc must equal this fixed instant after the round.
    /// </summary>
    private static readonly DateTime Now = new(2026, 2, 1, 21, 0, 0, DateTimeKind.Utc);
    private string Id => fx.Career.SaveId;

    [Fact]
    public void ExecuteRound_AppliesThePrePlayedMatchSimulatesTheRestAndRefusesARepeatOrTheWrongPhase()
    {
        using var db = fx.CopyCareer().OpenDbContext(Id);
        int clubId = fx.Career.PlayerClubId;
        var fixture = db.Fixtures.Single(f => f.RoundNumber == 1 && (f.HomeClubId == clubId || f.AwayClubId == clubId));
        var orchestrator = new MatchDayOrchestrator();
        // The setup comes from the orchestrator, so the pre-played match uses the same squads and
        // teams it would use itself.
        var setup = orchestrator.BuildMatchSetupForFixture(db, fixture.Id);
        // Shifting the seed gives a match that the orchestrator's own run of this setup need not
        // reproduce. Matching goals and events therefore show that the given result was applied.
        var played = MatchSession.Simulate(setup with { MatchSeed = setup.MatchSeed + 1 });

        var result = orchestrator.ExecuteRound(db, new MatchDayExecutionOptions(new PrePlayedMatchInput(fixture.Id, played, setup), Now));

        var roundFixtures = db.Fixtures.Where(f => f.RoundNumber == 1).ToList();
        Assert.Equal(roundFixtures.Count, result.Fixtures.Count);
        Assert.All(roundFixtures, f => Assert.Equal(FixtureStatus.Completed, f.Status));
        // Goals and the stored event count must match the supplied match.
        Assert.Equal((played.HomeGoals, played.AwayGoals, played.Events.Length), (fixture.HomeGoals, fixture.AwayGoals, db.FixtureEvents.Count(e => e.FixtureId == fixture.Id)));
        var stats = db.PlayerSeasonStats.ToDictionary(s => s.PlayerId);
        var players = db.Players.ToDictionary(p => p.Id);
        Assert.All(played.PlayerReports, r =>
        {
            // Round 1 is the first stats row for each player, so season goals and minutes equal
            // the match report.
            Assert.Equal((r.Goals, r.MinutesPlayed), (stats[r.PlayerId].Goals, stats[r.PlayerId].MinutesPlayed));
            // A player injured or sent off in the report must be out for at least one round.
            Assert.True(r.InjuryRounds == 0 || players[r.PlayerId].InjuryRounds > 0, r.Name);
            Assert.True(!r.RedCard || players[r.PlayerId].SuspendedRounds > 0, r.Name);
        });
        // Every fixture of the round produced one positive ticket-sales row.
        Assert.Equal(roundFixtures.Count, db.FinancialTransactions.Count(t => t.Category == FinancialCategory.TicketSales && t.Amount > 0));
        // A new career has no transfer records, so every record comes from this round's AI
        // transfers.
        Assert.Equal(result.AiTransfers.Count, db.TransferRecords.Count());
        Assert.True(db.NewsItems.Count(n => n.RoundNumber == 1) >= result.GeneratedNews.Count && result.GeneratedNews.Count > 0);
        var metadata = db.CareerMetadata.Single();
        // The round advanced to 2, the phase stayed InSeason, and the save time is Now.
        Assert.Equal((2, CareerPhase.InSeason, Now), (metadata.CurrentRound, metadata.Phase, metadata.LastSavedAtUtc));

        // Rewinding to round 1, whose fixtures are already completed, must make ExecuteRound
        // throw.
        metadata.CurrentRound = 1;
        db.SaveChanges();
        Assert.Throws<InvalidOperationException>(() => orchestrator.ExecuteRound(db));
        (metadata.CurrentRound, metadata.Phase) = (2, CareerPhase.SeasonTransition);
        db.SaveChanges();
        Assert.Throws<InvalidOperationException>(() => orchestrator.ExecuteRound(db));
        Assert.Equal(0, db.Fixtures.Count(f => f.RoundNumber == 2 && f.Status != FixtureStatus.Scheduled));
    }

    [Fact]
    public void ExecuteRound_SacksTheManagerWhenTheBoardLosesConfidenceAndFilesJobOffers()
    {
        using var db = fx.CopyCareer().OpenDbContext(Id);
        var metadata = db.CareerMetadata.Single();
        (metadata.CurrentRound, metadata.BoardConfidence, metadata.AllowSacking) = (13, 0, true);
        db.SaveChanges();

        var result = new MatchDayOrchestrator().ExecuteRound(db, new MatchDayExecutionOptions(UtcNow: Now));

        Assert.True(metadata.IsSacked);
        Assert.InRange(metadata.BoardConfidence, 0, 15);
        // The pending offers are stored as JSON in Web (camelCase) form and must hold at least one
        // offer.
        Assert.NotEmpty(JsonSerializer.Deserialize<List<ClubJobOffer>>(metadata.PendingJobOffersJson!, JsonSerializerOptions.Web)!);
        Assert.Contains(result.GeneratedNews, n => n.Headline.Contains("demissão"));
    }
}
