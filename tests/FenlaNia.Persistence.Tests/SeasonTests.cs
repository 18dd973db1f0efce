/*
 * Tests a whole season through PlayedSeasonFixture, which plays season 1 once per test class,
 * reopening the save each round. The first test only reads the played save. The transition tests
 * work on a copy taken from the played manager, or on a separate small career, so the shared save
 * stays at the end of season 1. Checks cover fixture, money and goal totals, the champion against
 * points rebuilt from scores, the cup winner and prizes. They go on to the transition preview, a
 * transition with backup and renewals, and the calendar and first round of season 2.
 */
using FenlaNia.Core;
using FenlaNia.Persistence.Orchestration;

namespace FenlaNia.Persistence.Tests;

/// <summary>Season 1 played round by round (shared), then the season transition and round 1 of season 2 on a copy.</summary>
public sealed class SeasonTests(PlayedSeasonFixture fx) : IClassFixture<PlayedSeasonFixture>
{
    private string Id => fx.Career.Career.SaveId;

    [Fact]
    public void WholeSeason_PlaysEveryLeagueAndCupRoundToChampionsAndPaysPrizesOnce()
    {
        using var db = fx.Manager.OpenDbContext(Id);
        int clubs = fx.Career.Pack.Clubs.Count, cupClubs = fx.Career.Pack.Info.Cup!.ClubCount;
        // The last round is taken over all fixtures, cup included.
        int lastRound = db.Fixtures.Max(f => f.RoundNumber);

        // The fixture ran the rounds 1 to lastRound in order, none skipped.
        Assert.Equal(Enumerable.Range(1, lastRound), fx.Rounds.Select(r => r.RoundNumber));
        // A knockout cup of c clubs needs c - 1 matches, so 16 clubs give 15. Added to the
        // league's n(n - 1), that is every fixture played with a score.
        Assert.Equal(clubs * (clubs - 1) + cupClubs - 1, db.Fixtures.Count(f => f.Status == FixtureStatus.Completed && f.HomeGoals != null));
        // Each fixture, league and cup alike, left exactly one ticket-sales row.
        Assert.Equal(db.Fixtures.Count(), db.FinancialTransactions.Count(t => t.Category == FinancialCategory.TicketSales));
        // Every goal scored is credited to some player's season stats.
        Assert.Equal(db.Fixtures.Sum(f => f.HomeGoals + f.AwayGoals), db.PlayerSeasonStats.Sum(s => s.Goals));
        // Wages are one row per club at each round flagged as a monthly closing.
        Assert.Equal(clubs * fx.Rounds.Count(r => r.WasMonthlyClosing), db.FinancialTransactions.Count(t => t.Category == FinancialCategory.Wages));
        Assert.True(db.Players.Any(p => p.InjuryRounds > 0) && db.Players.Any(p => p.SuspendedRounds > 0));
        // Every transfer record came from the AI transfers the rounds reported.
        Assert.Equal(fx.Rounds.Sum(r => r.AiTransfers.Count), db.TransferRecords.Count());
        Assert.NotEmpty(db.TransferRecords);

        var metadata = db.CareerMetadata.Single();
        // After the final round the phase turns to SeasonTransition and the round stays at the
        // last one. A further ExecuteRound must throw.
        Assert.Equal((CareerPhase.SeasonTransition, lastRound), (metadata.Phase, metadata.CurrentRound));
        // The board's confidence moved away from its starting 75 during the season.
        Assert.NotEqual(75, metadata.BoardConfidence);
        Assert.Throws<InvalidOperationException>(() => new MatchDayOrchestrator().ExecuteRound(db));

        var league = db.Competitions.Single(c => c.Type == CompetitionType.League);
        // The table is rebuilt in memory from the stored scores, with each fixture adding points
        // for both home and away sides.
        var points = db.Fixtures.Where(f => f.CompetitionId == league.Id).AsEnumerable()
            .SelectMany(f => new[] { (f.HomeClubId, Points(f.HomeGoals, f.AwayGoals)), (f.AwayClubId, Points(f.AwayGoals, f.HomeGoals)) })
            .GroupBy(x => x.Item1).ToDictionary(g => g.Key, g => g.Sum(x => x.Item2));
        // The champion must have the top points. A tie for first still passes.
        Assert.Equal(points.Values.Max(), points[db.Seasons.Single().ChampionClubId!.Value]);
        var cup = db.Competitions.Single(c => c.Type == CompetitionType.Cup);
        // The cup fixture with the highest round number is the final, and the trophy holder must
        // be one of its two clubs.
        var final = db.Fixtures.Where(f => f.CompetitionId == cup.Id).OrderBy(f => f.RoundNumber).Last();
        Assert.Contains(db.Trophies.Single(t => t.CompetitionId == cup.Id).ClubId, new[] { final.HomeClubId, final.AwayClubId });

        // The final round reports one season prize per club.
        Assert.Equal(clubs, fx.Rounds[^1].SeasonPrizes.Count);
        Assert.Equal(clubs + 2, db.FinancialTransactions.Count(t => t.Category == FinancialCategory.Prize));
    }

    [Fact]
    public void Transition_PreviewsThenOpensSeason2WithTheChosenRenewalsAfterABackup_AndRound1Plays()
    {
        // The copy is taken from the played save, not from the career as first created.
        var manager = fx.Career.CopyCareer(from: fx.Manager);
        int clubId = fx.Career.Career.PlayerClubId;
        SeasonTransitionPreview preview;
        Dictionary<int, int> ages;
        int playerCount, prizeRows, lastRound;
        using (var db = manager.OpenDbContext(Id))
        {
            preview = SeasonTransitionService.BuildPreview(db);
            Assert.Equal(db.Seasons.Single().ChampionClubId, preview.Champion.ClubId);
            // Ages of active players are recorded, so the ageing can be checked after the
            // transition.
            ages = db.Players.Where(p => !p.IsRetired).ToDictionary(p => p.Id, p => p.Age);
            playerCount = db.Players.Count();
            prizeRows = db.FinancialTransactions.Count(t => t.Category == FinancialCategory.Prize);
            lastRound = db.Fixtures.Max(f => f.RoundNumber);
        }

        Assert.Equal((1, 2, "2027", 3), (preview.FinishedSeasonNumber, preview.NextSeasonNumber, preview.NextSeasonYearLabel, preview.Podium.Count));
        Assert.True(preview.TopScorer!.Goals > 0 && preview.PlayerOfTheSeason is not null);
        Assert.NotEmpty(preview.PlayerClubYouthIntake);
        Assert.Equal(preview.PlayerFinalPosition, preview.FinanceProjection.PreviousPosition);
        Assert.True(preview.ExpiringContracts.Count >= 2);

        var renew = preview.ExpiringContracts[0];
        // Only the first expiring contract is renewed. The transition runs a year after the season
        // was played.
        var result = SeasonTransitionService.ExecuteTransitionWithBackup(manager, Id,
            new SeasonTransitionOptions([renew.PlayerId], PlayedSeasonFixture.PlayedAt.AddYears(1)));

        // One contract is renewed and every other expiring one is released.
        Assert.Equal((1, preview.ExpiringContracts.Count - 1), (result.PlayerClubRenewedCount, result.PlayerClubReleasedCount));
        var backup = Assert.Single(manager.ListBackups(Id));
        Assert.Equal((result.PreTransitionBackupPath, BackupReason.PreSeasonTransition), (backup.FilePath, backup.Reason));
        using (var db = manager.OpenDbContext(Id))
        {
            var players = db.Players.ToDictionary(p => p.Id);
            // Every player active before the transition is one year older.
            Assert.All(ages, a => Assert.Equal(a.Value + 1, players[a.Key].Age));
            // Each retirement leaves the player retired and without a club.
            Assert.Equal(result.TotalLeagueRetirements, players.Values.Count(p => p.IsRetired && p.ClubId == null));
            // Retired players keep their rows, so the count grows by exactly the youth players
            // promoted.
            Assert.Equal(playerCount + result.TotalLeagueYouthPromoted, players.Count);
            Assert.True(result.PlayerClubYouthPromotedCount > 0);
            // The renewed player stays at the club on the terms the preview offered.
            Assert.Equal((clubId, renew.NewContractEndSeason, renew.RenewalMonthlySalary),
                (players[renew.PlayerId].ClubId, players[renew.PlayerId].ContractEndSeason, players[renew.PlayerId].MonthlySalary));
            Assert.All(preview.ExpiringContracts.Skip(1), e => Assert.Null(players[e.PlayerId].ClubId));
            // The transition pays no further prizes.
            Assert.Equal(prizeRows, db.FinancialTransactions.Count(t => t.Category == FinancialCategory.Prize));

            var season2 = db.Seasons.Single(s => s.SeasonNumber == 2);
            var fixtures2 = db.Fixtures.Where(f => f.SeasonId == season2.Id).ToList();
            Assert.Equal(result.GeneratedFixturesCount, fixtures2.Count);
            // The season 2 calendar ends on the same round number as season 1.
            Assert.Equal(lastRound, fixtures2.Max(f => f.RoundNumber));
            Assert.All(fixtures2, f => Assert.Equal(FixtureStatus.Scheduled, f.Status));
            var metadata = db.CareerMetadata.Single();
            // The career is back InSeason, in season 2, at round 1.
            Assert.Equal((CareerPhase.InSeason, 2, 1), (metadata.Phase, metadata.CurrentSeasonNumber, metadata.CurrentRound));

            var round1 = new MatchDayOrchestrator().ExecuteRound(db, new MatchDayExecutionOptions(UtcNow: PlayedSeasonFixture.PlayedAt.AddYears(1)));
            // Round 1 of season 2 plays, and the next round is 2.
            Assert.Equal((2, 1, 2), (round1.SeasonNumber, round1.RoundNumber, round1.NextRoundNumber));
            Assert.All(fixtures2.Where(f => f.RoundNumber == 1), f => Assert.Equal(FixtureStatus.Completed, f.Status));
        }
    }

    [Fact]
    public void Transition_BuildsTheNextCalendarOnTheLeaguesOwnRoundCount()
    {
        var pack = fx.Career.Pack;
        // The first ten clubs are kept, and their rival lists are cut to those ten so that no
        // rivalry points at a removed club.
        var ids = pack.Clubs.Take(10).Select(c => c.Id).ToHashSet();
        var small = pack with
        {
            Clubs = pack.Clubs.Where(c => ids.Contains(c.Id)).Select(c => c with { RivalIds = c.RivalIds.Where(ids.Contains).ToArray() }).ToList(),
            Players = pack.Players.Where(p => ids.Contains(p.ClubId)).ToList(),
            Info = pack.Info with { League = new(10, 18), Divisions = [pack.Info.Divisions![0] with { ClubCount = 10 }], Cup = pack.Info.Cup! with { ClubCount = 8 } },
        };
        var manager = new SaveGameManager(Path.Combine(fx.Career.Root, "small"));
        using var db = manager.OpenDbContext(manager.CreateCareer(new NewCareerOptions("Pequena", "Técnico", ids.First(), 7UL), small).SaveId);
        // The season is not played. The phase is set straight to SeasonTransition, so
        // ExecuteTransition can run.
        db.CareerMetadata.Single().Phase = CareerPhase.SeasonTransition;
        db.SaveChanges();

        SeasonTransitionService.ExecuteTransition(db);

        // This gives the set of distinct round numbers for each season.
        var rounds = db.Fixtures.AsEnumerable().GroupBy(f => f.SeasonId).Select(g => g.Select(f => f.RoundNumber).Distinct().Order()).ToList();
        Assert.Equal(2, rounds.Count);
        // Season 2 uses exactly the round numbers of season 1, taken from this league rather than
        // the full pack.
        Assert.Equal(rounds[0], rounds[1]);
    }

    /// <summary>
    /// A win is worth 3 points, a draw 1 and a loss 0. By lifted comparison, two null scores count
    /// as a draw and one null score gives 0.
    /// </summary>
    private static int Points(int? goalsFor, int? goalsAgainst) => goalsFor > goalsAgainst ? 3 : goalsFor == goalsAgainst ? 1 : 0;
}
