/*
 * Advances a career by one round inside a single database transaction. It loads the career
 * metadata, current season, fixtures, clubs and season stats through one tracked context. It then
 * simulates each scheduled fixture of the round, or takes a caller's pre-played result, and writes
 * scores, events, ticket revenue and per-competition player stats. Afterwards it updates player
 * condition and training, settles the cup, monthly closings and season prizes, board confidence,
 * sackings, job offers and news, and can run the AI transfer market. All changes are saved once
 * just before the commit, and BuildMatchSetupForFixture reuses the same lineup builder for a
 * read-only preview.
 */
using System.Collections.Immutable;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Core.Competitions;
using FenlaNia.Core.Finance;
using FenlaNia.Core.Lineups;
using FenlaNia.Core.Market;
using FenlaNia.Core.News;
using FenlaNia.Core.Seasons;
using FenlaNia.Engine;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Random;
using FenlaNia.Engine.Simulation;
using FenlaNia.Persistence.Entities;
using FenlaNia.Persistence.Market;

namespace FenlaNia.Persistence.Orchestration;

/// <summary>
/// Holds no per-round state besides the balance configuration, so every call works only on the
/// context it is given.
/// </summary>
public sealed class MatchDayOrchestrator
{
    /// <summary>
    /// Passed as Balance into every MatchSetup this class builds, so previews and simulated matches
    /// use the same tuning values.
    /// </summary>
    private readonly BalanceConfig _balanceConfig;
    /// <summary>
    /// Web defaults (camelCase names, case-insensitive reading) are used for the stats payload,
    /// replay commands and job offers, so anything reading those JSON columns must use matching
    /// options.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public MatchDayOrchestrator(BalanceConfig? balanceConfig = null)
    {
        // A null argument falls back to BalanceConfig.Default, so the field is never null.
        _balanceConfig = balanceConfig ?? BalanceConfig.Default;
    }

    /// <summary>Build MatchSetup without executing anything (used for pre-jogo preview).</summary>
    public MatchSetup BuildMatchSetupForFixture(CareerDbContext db, int fixtureId)
    {
        // All queries in this method use AsNoTracking, so lineups built here cannot leak changes
        // into a later SaveChanges on the same context.
        ArgumentNullException.ThrowIfNull(db);
        // Competition is included because the cup flag passed to MatchSetup is read from it; an
        // unknown id throws instead of returning a null setup.
        var fixture = db.Fixtures.AsNoTracking().Include(f => f.Competition).SingleOrDefault(f => f.Id == fixtureId) ?? throw new InvalidOperationException($"Partida Id={fixtureId} não encontrada.");
        // The career is stored as a single metadata row with Id 1; Single throws if it is missing.
        var metadata = db.CareerMetadata.AsNoTracking().Single(m => m.Id == 1);
        var homeClub = db.Clubs.AsNoTracking().Include(c => c.Players).Single(c => c.Id == fixture.HomeClubId);
        var awayClub = db.Clubs.AsNoTracking().Include(c => c.Players).Single(c => c.Id == fixture.AwayClubId);
        // Rivalry rows are looked up with the smaller club id first, so home 7 against away 3 is
        // searched as (3, 7).
        var pair = OrderedPair(fixture.HomeClubId, fixture.AwayClubId);
        var isRival = db.ClubRivalries.Any(r => r.ClubAId == pair.Item1 && r.ClubBId == pair.Item2);
        // The Easy-difficulty bonus is only ever passed as true for the club the player manages.
        var applyDiffBonus = metadata.Difficulty == DifficultyLevel.Easy;

        // updateEntitySlots is false so a preview never rewrites LineupSlot values; a
        // player-controlled club keeps its saved lineup when that lineup is valid.
        var homeSetup = BuildTeamSetup(homeClub, preserveSavedLineup: homeClub.IsPlayerControlled, updateEntitySlots: false, applyEasyDifficultyBonus: applyDiffBonus && homeClub.Id == metadata.PlayerClubId);
        var awaySetup = BuildTeamSetup(awayClub, preserveSavedLineup: awayClub.IsPlayerControlled, updateEntitySlots: false, applyEasyDifficultyBonus: applyDiffBonus && awayClub.Id == metadata.PlayerClubId);

        // A fixture whose Competition is null is treated as a non-cup match.
        return new MatchSetup(homeSetup, awaySetup, fixture.MatchSeed, isRival, fixture.Competition?.Type == CompetitionType.Cup, EngineVersion: fixture.EngineVersion, Balance: _balanceConfig);
    }

    /// <summary>
    /// Runs the round named by metadata.CurrentRound. It requires the InSeason phase, at least one
    /// league competition, a round number within 1 and the season's highest round number, and every
    /// fixture of that round still Scheduled; any failed check throws before anything is saved.
    /// </summary>
    public MatchDayResult ExecuteRound(CareerDbContext db, MatchDayExecutionOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(db);
        // Every row written during the round shares this single timestamp; an Unspecified or Local
        // value is converted to UTC first.
        var nowUtc = NormalizeUtc(options?.UtcNow ?? DateTime.UtcNow);
        // Disposing the transaction without reaching Commit rolls it back, so an exception
        // anywhere below leaves the round unplayed.
        using var transaction = db.Database.BeginTransaction();

        var metadata = db.CareerMetadata.SingleOrDefault(m => m.Id == 1)
                       ?? throw new InvalidOperationException("Registro CareerMetadata não encontrado.");

        // Blocks simulation during season transition and other phases, so a finished season cannot
        // be advanced past its last round.
        if (metadata.Phase != CareerPhase.InSeason)
        {
            throw new InvalidOperationException($"Não é possível simular rodada enquanto a carreira está na fase '{metadata.Phase}'.");
        }

        var season = db.Seasons.SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber)
                     ?? throw new InvalidOperationException($"Temporada {metadata.CurrentSeasonNumber} não encontrada.");

        // Sorting by type, division level and id makes later FirstOrDefault picks deterministic,
        // for example the cup chosen for bracket handling is the first one in this order.
        var competitions = db.Competitions
            .OrderBy(c => c.Type)
            .ThenBy(c => c.DivisionLevel)
            .ThenBy(c => c.Id)
            .ToList();
        var competitionsById = competitions.ToDictionary(c => c.Id);
        // Leagues are sorted by ascending division level, so leagueCompetitions[0] is the
        // lowest-numbered division and serves as the fallback league further down.
        var leagueCompetitions = competitions.Where(c => c.Type == CompetitionType.League).OrderBy(c => c.DivisionLevel).ToList();
        if (leagueCompetitions.Count == 0)
        {
            throw new InvalidOperationException("Competição de liga não encontrada.");
        }

        // These tracked instances are mutated as the round is played, so later filters on Status
        // == Completed over this same list already include this round's results. Fixtures added
        // later for the next cup round are not in it.
        var fixtures = db.Fixtures
            .Where(f => f.SeasonId == season.Id)
            .OrderBy(f => f.RoundNumber)
            .ThenBy(f => f.Id)
            .ToList();
        if (fixtures.Count == 0)
        {
            throw new InvalidOperationException("Nenhuma partida encontrada para a temporada atual.");
        }

        // The highest round number across all competitions, cup included, defines both the valid
        // range and which round ends the season.
        var totalRounds = fixtures.Max(f => f.RoundNumber);
        var roundNumber = metadata.CurrentRound;

        // For example, with 38 rounds a stored CurrentRound of 39 or 0 throws here.
        if (roundNumber < 1 || roundNumber > totalRounds)
        {
            throw new InvalidOperationException($"Rodada atual ({roundNumber}) fora do intervalo válido (1..{totalRounds}).");
        }

        // Fixtures of every competition that share this round number are played together.
        var roundFixtures = fixtures.Where(f => f.RoundNumber == roundNumber).OrderBy(f => f.Id).ToList();

        // A round with any fixture already completed or in another status is rejected rather than
        // partly replayed.
        if (roundFixtures.Count == 0 || roundFixtures.Any(static f => f.Status != FixtureStatus.Scheduled))
        {
            throw new InvalidOperationException($"A rodada {roundNumber} não possui todas as partidas agendadas.");
        }

        // Clubs and their players are tracked, so energy, morale, balances and lineup slots
        // changed below are persisted by the final SaveChanges.
        var clubs = db.Clubs.Include(c => c.Players).OrderBy(c => c.Id).ToList();
        var clubsById = clubs.ToDictionary(c => c.Id);
        // Pairs are kept as stored; a lookup only matches when the row holds the smaller club id
        // in ClubAId, matching OrderedPair.
        var rivalries = db.ClubRivalries
            .AsNoTracking()
            .Select(r => new ValueTuple<int, int>(r.ClubAId, r.ClubBId))
            .ToHashSet();
        // Stats are kept per competition, so one player can have separate league and cup rows in
        // the same season; ToDictionary throws if two rows share a key.
        var seasonStatsByKey = db.PlayerSeasonStats
            .Where(s => s.SeasonId == season.Id)
            .ToDictionary(s => (s.CompetitionId, s.PlayerId), s => s);

        // Positions are computed from results before this round, so ticket demand reflects the
        // table as it stood entering the match.
        var currentLeaguePositions = new Dictionary<int, int>(clubs.Count);
        var divisionLeagueSizes = new Dictionary<int, int>();
        // Positions from every division go into one map, keyed by club id.
        foreach (var leagueComp in leagueCompetitions)
        {
            var divisionClubs = clubs.Where(c => c.DivisionLevel == leagueComp.DivisionLevel).ToList();
            // The size is floored at 2, so a division with a single club still passes a usable
            // league size to the ticket calculation.
            divisionLeagueSizes[leagueComp.DivisionLevel] = Math.Max(2, divisionClubs.Count);
            // The previous-season fallback is only allowed in round 1; later rounds with no
            // completed league games still go through the standings calculator.
            var positions = ComputeStandingsPositions(
                divisionClubs,
                fixtures.Where(f => f.CompetitionId == leagueComp.Id && f.Status == FixtureStatus.Completed),
                usePreviousSeasonFallback: roundNumber == 1);
            foreach (var kvp in positions)
            {
                currentLeaguePositions[kvp.Key] = kvp.Value;
            }
        }

        // At most one fixture per round can come pre-played, normally the match the player watched
        // live.
        PrePlayedMatchInput? prePlayed = options?.PlayerMatch;

        // A pre-played result for a fixture outside this round is refused before any other fixture
        // is simulated.
        if (prePlayed is not null && roundFixtures.All(f => f.Id != prePlayed.FixtureId))
        {
            throw new InvalidOperationException(
                $"Partida pré-jogada (FixtureId={prePlayed.FixtureId}) não pertence à rodada {roundNumber}.");
        }

        var roundResults = new List<RoundFixtureOutcome>(roundFixtures.Count);
        var matchSummaries = new List<RoundMatchSummary>(roundFixtures.Count);
        var playerMatchOutcomes = new Dictionary<int, (PlayerMatchReport Report, MatchOutcome Outcome)>();
        // Only clubs recorded here get the energy, morale and training pass after the matches;
        // clubs without a fixture this round are left unchanged.
        var clubsInRoundMatch = new HashSet<int>();

        foreach (var fixture in roundFixtures)
        {
            var homeClub = clubsById[fixture.HomeClubId];
            var awayClub = clubsById[fixture.AwayClubId];
            var fixtureCompetition = competitionsById[fixture.CompetitionId];

            var cup = fixtureCompetition.Type == CompetitionType.Cup;
            clubsInRoundMatch.Add(homeClub.Id);
            clubsInRoundMatch.Add(awayClub.Id);
            var pair = OrderedPair(homeClub.Id, awayClub.Id);
            var isRival = rivalries.Contains(pair);

            MatchResult matchResult;
            MatchSetup matchSetup;
            // A pre-played match uses the caller's setup and result as given, so no lineup slots
            // are rewritten for those two clubs.
            if (prePlayed is not null && prePlayed.FixtureId == fixture.Id)
            {
                matchSetup = prePlayed.Setup;
                matchResult = prePlayed.Result ?? throw new InvalidOperationException("Resultado da partida pré-jogada é nulo.");
            }
            else
            {
                var applyDiffBonus = metadata.Difficulty == DifficultyLevel.Easy;
                // updateEntitySlots is true here, so an auto-picked lineup is written back to each
                // player's LineupSlot and becomes the saved lineup for next time.
                var homeSetup = BuildTeamSetup(homeClub, preserveSavedLineup: homeClub.IsPlayerControlled, updateEntitySlots: true, applyEasyDifficultyBonus: applyDiffBonus && homeClub.Id == metadata.PlayerClubId);
                var awaySetup = BuildTeamSetup(awayClub, preserveSavedLineup: awayClub.IsPlayerControlled, updateEntitySlots: true, applyEasyDifficultyBonus: applyDiffBonus && awayClub.Id == metadata.PlayerClubId);
                // The stored per-fixture seed and engine version are handed to the engine together
                // with the rivalry and cup flags.
                matchSetup = new MatchSetup(homeSetup, awaySetup, fixture.MatchSeed, isRival, cup, EngineVersion: fixture.EngineVersion, Balance: _balanceConfig);
                matchResult = MatchSession.Simulate(matchSetup);
            }

            // The home club's division size drives ticket demand; 20 is used when that division
            // has no league entry.
            var divisionLeagueSize = divisionLeagueSizes.GetValueOrDefault(homeClub.DivisionLevel, 20);
            // A club missing from the position map falls back to its previous-season position
            // clamped into the division, for example 25 in a 20-club division becomes 20.
            var homeCurrentPos = currentLeaguePositions.GetValueOrDefault(
                homeClub.Id, Math.Clamp(homeClub.PreviousSeasonPosition, 1, divisionLeagueSize));

            // ----- Bilheteria -----
            var ticketSales = FinancialEngine.CalculateTicketSales(new TicketSalesInput(
                StadiumCapacity: homeClub.StadiumCapacity,
                HomeReputation: homeClub.Reputation,
                HomePosition: homeCurrentPos,
                AwayReputation: awayClub.Reputation,
                divisionLeagueSize,
                IsDerby: isRival,
                IsPlayerControlled: homeClub.IsPlayerControlled,
                Difficulty: metadata.Difficulty));

            // Ticket revenue is credited to the home club only and mirrored by a TicketSales
            // transaction with the same amount.
            homeClub.Balance += ticketSales.GrossRevenue;
            db.FinancialTransactions.Add(new FinancialTransactionEntity
            {
                SeasonId = season.Id,
                RoundNumber = roundNumber,
                ClubId = homeClub.Id,
                Category = FinancialCategory.TicketSales,
                Amount = ticketSales.GrossRevenue,
                Description = $"Bilheteria R{roundNumber}: {homeClub.ShortName} x {awayClub.ShortName} ({ticketSales.Attendance:N0} torcedores)",
                CreatedAtUtc = nowUtc
            });

            // Marking the fixture Completed also changes the instance inside the fixtures list, so
            // the standings and cup checks later in this method see this result.
            fixture.Status = FixtureStatus.Completed;
            fixture.HomeGoals = matchResult.HomeGoals;
            fixture.AwayGoals = matchResult.AwayGoals;
            fixture.HomePenaltyGoals = matchResult.HomePenaltyShootoutGoals;
            fixture.AwayPenaltyGoals = matchResult.AwayPenaltyShootoutGoals;
            fixture.Attendance = ticketSales.Attendance;
            fixture.ManOfTheMatchPlayerId = matchResult.ManOfTheMatchPlayerId;
            // The fixture stores the engine version reported by the replay, not the one it was
            // scheduled with.
            fixture.EngineVersion = matchResult.Replay.EngineVersion;
            // The lineups are taken from the setup that actually played, including a
            // caller-supplied one for a pre-played match.
            fixture.StatsJson = JsonSerializer.Serialize(new FixtureStatsPayload(
                Home: matchResult.HomeStats,
                Away: matchResult.AwayStats,
                HomeLineup: matchSetup is null ? null : FixtureLineup.FromSetup(matchSetup.Home),
                AwayLineup: matchSetup is null ? null : FixtureLineup.FromSetup(matchSetup.Away)), JsonOptions);
            fixture.ReplayCommandsJson = JsonSerializer.Serialize(matchResult.Replay.Commands, JsonOptions);

            foreach (var evt in matchResult.Events)
            {
                // Events without a home or away side are stored with a null ClubId.
                var clubId = evt.Side switch
                {
                    TeamSide.Home => homeClub.Id,
                    TeamSide.Away => awayClub.Id,
                    _ => (int?)null
                };

                // One FixtureEvent row is added per engine event, with the narrative cut to at
                // most 400 characters.
                db.FixtureEvents.Add(new FixtureEventEntity
                {
                    FixtureId = fixture.Id,
                    Minute = evt.Minute,
                    StoppageMinute = evt.StoppageMinute,
                    EventType = evt.EventType,
                    GoalOrigin = evt.GoalOrigin,
                    ClubId = clubId,
                    PrimaryPlayerId = evt.PrimaryPlayerId,
                    SecondaryPlayerId = evt.SecondaryPlayerId,
                    Description = Truncate(evt.Narrative, 400)
                });
            }

            // Header, free-kick and penalty counts per scorer come from the event log, since
            // player reports only carry total goals.
            var goalOriginsByPlayer = ExtractGoalOrigins(matchResult);
            // Outcomes use regular-play goals only, so a cup tie decided on penalties counts as a
            // draw for both sides' morale.
            var homeOutcome = ResolveOutcome(matchResult.HomeGoals, matchResult.AwayGoals);
            var awayOutcome = ResolveOutcome(matchResult.AwayGoals, matchResult.HomeGoals);
            var fixtureHighlights = new List<PlayerMatchHighlight>();

            foreach (var report in matchResult.PlayerReports)
            {
                var playerClubId = report.Side == TeamSide.Home ? homeClub.Id : awayClub.Id;
                var outcome = report.Side == TeamSide.Home ? homeOutcome : awayOutcome;

                // Only players with at least one minute count as having played; unused substitutes
                // still get a stats row but with zero appearances.
                var matchesPlayedIncrement = report.MinutesPlayed > 0 ? 1 : 0;

                // A player without goals gets the default (0, 0, 0) tuple.
                var origins = goalOriginsByPlayer.GetValueOrDefault(report.PlayerId);

                if (matchesPlayedIncrement > 0)
                {
                    // Players stored here get the post-match energy and morale treatment; everyone
                    // else in a playing club is treated as having rested.
                    playerMatchOutcomes[report.PlayerId] = (report, outcome);
                }
                var statsKey = (fixture.CompetitionId, report.PlayerId);

                // A missing row is created once and registered in the dictionary, so the same
                // player appearing again in the same competition reuses it.
                if (!seasonStatsByKey.TryGetValue(statsKey, out var seasonStats))
                {
                    seasonStats = new PlayerSeasonStatEntity
                    {
                        SeasonId = season.Id,
                        CompetitionId = fixture.CompetitionId,
                        PlayerId = report.PlayerId,
                        ClubId = playerClubId,
                    };
                    seasonStatsByKey[statsKey] = seasonStats;
                    db.PlayerSeasonStats.Add(seasonStats);
                }

                // ClubId is overwritten each match, so the row follows the club the player last
                // played for in this competition.
                seasonStats.ClubId = playerClubId;
                seasonStats.MatchesPlayed += matchesPlayedIncrement;
                seasonStats.MinutesPlayed += report.MinutesPlayed;
                seasonStats.Goals += report.Goals;
                seasonStats.HeaderGoals += origins.HeaderGoals;
                seasonStats.FreeKickGoals += origins.FreeKickGoals;
                seasonStats.PenaltyGoals += origins.PenaltyGoals;
                seasonStats.Assists += report.Assists;
                seasonStats.ShotsOnTarget += report.ShotsOnTarget;
                seasonStats.Saves += report.Saves;
                seasonStats.YellowCards += report.YellowCards;
                seasonStats.RedCards += report.RedCard ? 1 : 0;
                if (matchesPlayedIncrement > 0)
                {
                    // Averages cover rated appearances only; for example ratings 7.0 and 8.0 give
                    // a sum of 15, a count of 2 and an average of 7.5.
                    seasonStats.RatingSum += report.Rating;
                    seasonStats.RatedMatchesCount += 1;
                    seasonStats.AverageRating = seasonStats.RatingSum / seasonStats.RatedMatchesCount;
                }

                if (report.IsManOfTheMatch)
                {
                    seasonStats.ManOfTheMatchAwards += 1;
                }

                // A hat-trick or any injury makes a highlight; these highlights are also the only
                // source CollectRoundRecords reads goals from.
                if (report.Goals >= 3 || report.InjuryRounds > 0)
                {
                    fixtureHighlights.Add(new PlayerMatchHighlight(
                        report.PlayerId, report.Name, playerClubId, report.Goals, report.Assists, report.InjuryRounds));
                }
            }

            // The man of the match is looked up in the reports so the summary can carry the
            // player's name and rating.
            var motm = matchResult.ManOfTheMatchPlayerId is { } motmId
                ? matchResult.PlayerReports.FirstOrDefault(r => r.PlayerId == motmId)
                : null;
            // Per-fixture outcome returned to the caller in MatchDayResult.Fixtures.
            roundResults.Add(new RoundFixtureOutcome(
                FixtureId: fixture.Id,
                HomeClubId: homeClub.Id,
                HomeClubName: homeClub.ShortName,
                AwayClubId: awayClub.Id,
                AwayClubName: awayClub.ShortName,
                HomeGoals: matchResult.HomeGoals,
                AwayGoals: matchResult.AwayGoals,
                Attendance: ticketSales.Attendance,
                TicketRevenue: ticketSales.GrossRevenue,
                IsDerby: isRival,
                ManOfTheMatchPlayerId: matchResult.ManOfTheMatchPlayerId));
            // This summary feeds round news and record detection later in the method.
            matchSummaries.Add(new RoundMatchSummary(
                fixture.Id,
                homeClub.Id,
                homeClub.ShortName,
                awayClub.Id,
                awayClub.ShortName,
                matchResult.HomeGoals,
                matchResult.AwayGoals,
                isRival,
                matchResult.ManOfTheMatchPlayerId,
                motm?.Name,
                motm?.Rating,
                fixtureHighlights));
        }

        // Energia, Moral, punição e desgaste.
    foreach (var club in clubs)
    {
        // Clubs without a fixture this round keep their players' energy, suspensions, injuries and
        // training points unchanged.
        if (!clubsInRoundMatch.Contains(club.Id)) continue;
        foreach (var player in club.Players)
        {
            // Retired players still attached to a club are skipped entirely.
            if (player.IsRetired) continue;
            // Both the recovery delta and training points depend only on the club's training
            // focus.
            var recoveryDelta = TrainingEngine.GetEnergyRecoveryDelta(club.TrainingFocus);
            var trainingPoints = TrainingEngine.GetTrainingPointsPerRound(club.TrainingFocus);

            if (playerMatchOutcomes.TryGetValue(player.Id, out var outcome))
            {
                var (report, matchOutcome) = outcome;
                // For example, Stamina 80 and a recovery delta of 2 give 18 + 4.8 + 2 = 24.8,
                // added to a final match energy of 50 for 74.8, then clamped to 0..100.
                var matchEnergyCost = 18.0 + (player.Stamina / 100.0 * 6.0) + recoveryDelta;
                player.Energy = Math.Clamp(report.FinalEnergy + matchEnergyCost, 0d, 100d);
                // For example, a win with one goal and a 7.8 rating, without the man-of-the-match
                // award, gives 3 + 2 + 2.5 = 7.5.
                var moraleDelta = matchOutcome switch
                {
                    MatchOutcome.Win => 3.0,
                    MatchOutcome.Draw => 0.5,
                    MatchOutcome.Loss => -3.0,
                    _ => 0.0
                };
                moraleDelta += report.Goals * 2.0;
                moraleDelta += report.Assists * 1.5;
                if (report.Rating >= 7.5) moraleDelta += 2.5;
                else if (report.Rating <= 5.5) moraleDelta -= 2.0;
                if (report.IsManOfTheMatch) moraleDelta += 3.0;
                // Morale is kept between 10 and 100, so a bad run never takes it below 10.
                player.Morale = Math.Clamp(player.Morale + moraleDelta, 10d, 100d);
                // A red card adds one suspended round, and yellows from that same match are then
                // not added to the accumulated count.
                if (report.RedCard)
                {
                    player.SuspendedRounds += 1;
                }
                else if (report.YellowCards > 0)
                {
                    player.YellowCardsAccumulated += report.YellowCards;
                    if (player.YellowCardsAccumulated >= 3)
                    {
                        // For example, 2 accumulated plus 2 new yellows make 4: one round
                        // suspended and 1 carried forward.
                        player.SuspendedRounds += player.YellowCardsAccumulated / 3;
                        player.YellowCardsAccumulated %= 3;
                    }
                }
                if (report.InjuryRounds > 0)
                {
                    // A new injury keeps whichever is longer, the existing one or the new one.
                    player.InjuryRounds = Math.Max(player.InjuryRounds, report.InjuryRounds);
                }
            }
            else
            {
                // Suspensions and injuries only count down for players who did not play, and these
                // players recover 35 energy plus the focus delta.
                if (player.SuspendedRounds > 0) player.SuspendedRounds -= 1;
                if (player.InjuryRounds > 0) player.InjuryRounds -= 1;
                player.Energy = Math.Clamp(player.Energy + 35.0 + recoveryDelta, 0d, 100d);
            }

            // Injured players gain no training points; at most one milestone is applied per round,
            // with any excess above 16 kept for later.
            if (player.InjuryRounds == 0 && trainingPoints > 0)
            {
                player.TrainingPoints += trainingPoints;
                if (player.TrainingPoints >= 16)
                {
                    ApplyTrainingMilestone(player, club.TrainingFocus);
                }
            }
        }
    }

    // Premiação e chaveamento da copa
    var cupCompetition = competitions.FirstOrDefault(c => c.Type == CompetitionType.Cup);
    // Only a cup that has fixtures in this round is settled or advanced.
    if (cupCompetition is not null)
    {
        // These fixtures were completed earlier in this method, so their goal values are already
        // filled.
        var cupFixtures = fixtures
            .Where(f => f.CompetitionId == cupCompetition.Id && f.RoundNumber == roundNumber)
            .OrderBy(f => f.Id)
            .ToList();
        if (cupFixtures.Count > 0)
        {
            // Each completed tie yields one winner, with shootout goals passed in for ties level
            // after regular play.
            var winnerIds = cupFixtures
                .Select(f => CupBracketGenerator.ResolveKnockoutWinner(
                    f.HomeClubId, f.AwayClubId,
                    f.HomeGoals!.Value, f.AwayGoals!.Value,
                    f.HomePenaltyGoals, f.AwayPenaltyGoals))
                .ToList();
            // A single tie in the round is treated as the final: prizes, trophy and news are
            // written and no further cup fixtures are drawn.
            if (winnerIds.Count == 1)
            {
                // Final da copa — paga a premiação e registra o título.
                var finalFixture = cupFixtures[0];
                var winnerId = winnerIds[0];
                // The loser is whichever side of the final is not the winner.
                var loserId = winnerId == finalFixture.HomeClubId ? finalFixture.AwayClubId : finalFixture.HomeClubId;
                var winnerClub = clubsById[winnerId];
                var loserClub = clubsById[loserId];
                var winnerPrize = FinancialEngine.CalculateCupPrize(
                    isChampion: true, isPlayerControlled: winnerClub.IsPlayerControlled, difficulty: metadata.Difficulty);
                var loserPrize = FinancialEngine.CalculateCupPrize(
                    isChampion: false, isPlayerControlled: loserClub.IsPlayerControlled, difficulty: metadata.Difficulty);
                winnerClub.Balance += winnerPrize;
                // Only the champion gains reputation, clamped to 45..92; for example 91 becomes 92
                // and 92 stays 92.
                winnerClub.Reputation = Math.Clamp(winnerClub.Reputation + 2, 45, 92);
                loserClub.Balance += loserPrize;
                db.FinancialTransactions.Add(new FinancialTransactionEntity
                {
                    SeasonId = season.Id,
                    RoundNumber = roundNumber,
                    ClubId = winnerClub.Id,
                    Category = FinancialCategory.Prize,
                    Amount = winnerPrize,
                    Description = $"Premiação de Campeão — {cupCompetition.Name}",
                    CreatedAtUtc = nowUtc
                });
                db.FinancialTransactions.Add(new FinancialTransactionEntity
                {
                    SeasonId = season.Id,
                    RoundNumber = roundNumber,
                    ClubId = loserClub.Id,
                    Category = FinancialCategory.Prize,
                    Amount = loserPrize,
                    Description = $"Premiação de Vice-Campeão — {cupCompetition.Name}",
                    CreatedAtUtc = nowUtc
                });
                db.Trophies.Add(new TrophyEntity
                {
                    SeasonId = season.Id,
                    CompetitionId = cupCompetition.Id,
                    ClubId = winnerClub.Id,
                    TitleName = cupCompetition.Name,
                    SeasonYearLabel = season.YearLabel,
                    AwardedAtUtc = nowUtc
                });
                // The shootout score is added to the story only when both shootout values are
                // present.
                var penaltyLabel = finalFixture.HomePenaltyGoals is { } hp && finalFixture.AwayPenaltyGoals is { } ap
                    ? $" (pênaltis {hp}x{ap})"
                    : string.Empty;
                db.NewsItems.Add(new NewsItemEntity
                {
                    SeasonId = season.Id,
                    RoundNumber = roundNumber,
                    Category = NewsCategory.Milestone,
                    Headline = $"{winnerClub.ShortName} é campeão da {cupCompetition.Name}!",
                    Body = $"Em final emocionante contra o {loserClub.ShortName} ({finalFixture.HomeGoals}x{finalFixture.AwayGoals}{penaltyLabel}), " +
                           $"o {winnerClub.ShortName} levantou a taça da {cupCompetition.Name} {season.YearLabel}!",
                    RelatedClubId = winnerClub.Id,
                    IsRead = false,
                    CreatedAtUtc = nowUtc
                });
            }
            else
            {
                // The number of distinct league round numbers sizes the cup calendar, which is
                // rebuilt here to find the next cup date.
                var leagueRoundCount = fixtures.Where(f => competitionsById[f.CompetitionId].Type == CompetitionType.League).Select(f => f.RoundNumber).Distinct().Count();
                // The league round count is floored at 1 before it is passed to the calendar
                // builder.
                var cupCalendar = SeasonCalendarBuilder.Build(Math.Max(1, leagueRoundCount), cupCompetition.TeamsCount);
                // FirstOrDefault gives 0 when no later cup round exists, and the check below then
                // draws nothing.
                var nextCupRound = cupCalendar.CupCalendarRounds.FirstOrDefault(r => r > roundNumber);
                if (nextCupRound > 0)
                {
                    // The draw seed combines the career seed, a fixed constant XORed with the
                    // season number, and the target round, so the same career replays the same
                    // bracket.
                    var cupRoundSeed = SeedDerivation.DeriveSubSeed(metadata.CareerSeed,
                        unchecked(4851872470662665298UL ^ (ulong)season.SeasonNumber), (ulong)nextCupRound);
                    // Winners are paired into new ties using that seed.
                    var cupMatchups = CupBracketGenerator.GenerateNextRound(winnerIds, cupRoundSeed);
                    // The stage label is derived from how many clubs remain in the cup.
                    var stageLabel = CupBracketGenerator.GetStageLabel(winnerIds.Count);
                    for (var mi = 0; mi < cupMatchups.Count; mi++)
                    {
                        var m = cupMatchups[mi];
                        // Each new tie gets a seed from its position mi in the draw and is
                        // scheduled with the current engine version. It is added to the context
                        // only, so it will not be in the fixtures list read later in this method.
                        db.Fixtures.Add(new FixtureEntity
                        {
                            SeasonId = season.Id,
                            CompetitionId = cupCompetition.Id,
                            RoundNumber = nextCupRound,
                            HomeClubId = m.HomeClubId,
                            AwayClubId = m.AwayClubId,
                            StageLabel = stageLabel,
                            MatchSeed = SeedDerivation.DeriveMatchSeed(metadata.CareerSeed, season.SeasonNumber, nextCupRound, mi),
                            EngineVersion = EngineConstants.CurrentVersion,
                            Status = FixtureStatus.Scheduled
                        });
                    }
                }
            }
        }
    }

    // Classificação da liga do clube do jogador.
    var playerClub = clubsById[metadata.PlayerClubId];
    // If no league matches the player club's division, the first league in division order is used.
    var playerLeague = leagueCompetitions.FirstOrDefault(c => c.DivisionLevel == playerClub.DivisionLevel) ?? leagueCompetitions[0];
    // These standings include this round's results, because the tracked fixtures were updated in
    // memory above.
    var standings = StandingsCalculator.Calculate(
        clubs
            .Where(c => c.DivisionLevel == playerLeague.DivisionLevel)
            .ToList()
            .Select(c => new StandingsClub(c.Id, c.ShortName))
            .ToList(),
        fixtures.Where(f => f.CompetitionId == playerLeague.Id && f.Status == FixtureStatus.Completed
                            && f.HomeGoals.HasValue && f.AwayGoals.HasValue)
            .Select(f => new PlayedMatchResult(f.HomeClubId, f.AwayClubId, f.HomeGoals!.Value, f.AwayGoals!.Value))
            .ToList());
    var monthlyClosingFinalResults = new List<MonthlyClosingResult>();
    // A closing factor is only produced on some rounds; when it is, every club, not only those
    // that played, is charged and paid for the period.
    var hasMonthlyClosingFinalFactor = FinancialEngine.TryGetMonthlyClosingFactor(roundNumber, totalRounds, out var monthlyClosingFinalFactor);
    if (hasMonthlyClosingFinalFactor)
    {
        // A factor of at least 0.999 counts as a full month; a partial one shows as a percentage,
        // for example 0.5 gives "(50%)".
        var finalLabel = monthlyClosingFinalFactor >= 0.999
            ? $"Fechamento mensal R{roundNumber}"
            : $"Acerto final R{roundNumber} ({Math.Round(monthlyClosingFinalFactor * 100):0}%)";
        // Loaned-out players are grouped by their origin club, so that club's payroll can include
        // its share of their wages.
        var loanedOutByOriginClubId = clubs
            .SelectMany(c => c.Players)
            .Where(p => !p.IsRetired && p.LoanOriginClubId.HasValue)
            .GroupBy(p => p.LoanOriginClubId!.Value)
            .ToDictionary(g => g.Key, g => g.ToList());
        foreach (var club in clubs)
        {
            // Clubs with nobody out on loan get an empty list.
            var loanedOutPlayers = loanedOutByOriginClubId.GetValueOrDefault(club.Id, new List<PlayerEntity>());
            // The payroll combines the club's own squad, loan terms included, with the wage share
            // still owed on players loaned out.
            var finalMonthlyClosing = FinancialEngine.CalculateMonthlyClosing(new MonthlyClosingInput(
                ClubId: club.Id,
                Reputation: club.Reputation,
                MonthlySponsorAmount: club.MonthlySponsorAmount,
                MonthlyTvRightsAmount: club.MonthlyTvRightsAmount,
                TotalMonthlyWages: TransferMarketService.CalculateClubMonthlyPayroll(
                    club.Players.Select(p => (p.MonthlySalary, p.IsRetired, p.LoanOriginClubId, p.LoanWageSharePercent)),
                    loanedOutPlayers.Select(p => (p.MonthlySalary, p.IsRetired, p.LoanWageSharePercent))),
                IsPlayerControlled: club.IsPlayerControlled,
                Difficulty: metadata.Difficulty,
                PeriodFactor: monthlyClosingFinalFactor));
            monthlyClosingFinalResults.Add(finalMonthlyClosing);
            // The balance changes by the net result only, while the four transactions below record
            // the components, with wages and maintenance stored as negative amounts.
            club.Balance += finalMonthlyClosing.NetResult;
            db.FinancialTransactions.Add(new FinancialTransactionEntity
            {
                SeasonId = season.Id,
                RoundNumber = roundNumber,
                ClubId = club.Id,
                Category = FinancialCategory.Sponsorship,
                Amount = finalMonthlyClosing.SponsorshipRevenue,
                Description = $"Patrocínio — {finalLabel}",
                CreatedAtUtc = nowUtc
            });
            db.FinancialTransactions.Add(new FinancialTransactionEntity
            {
                SeasonId = season.Id,
                RoundNumber = roundNumber,
                ClubId = club.Id,
                Category = FinancialCategory.TvRights,
                Amount = finalMonthlyClosing.TvRightsRevenue,
                Description = $"Direitos de TV (60/40) — {finalLabel}",
                CreatedAtUtc = nowUtc
            });
            db.FinancialTransactions.Add(new FinancialTransactionEntity
            {
                SeasonId = season.Id,
                RoundNumber = roundNumber,
                ClubId = club.Id,
                Category = FinancialCategory.Wages,
                Amount = -finalMonthlyClosing.WagesExpense,
                Description = $"Folha salarial — {finalLabel}",
                CreatedAtUtc = nowUtc
            });
            db.FinancialTransactions.Add(new FinancialTransactionEntity
            {
                SeasonId = season.Id,
                RoundNumber = roundNumber,
                ClubId = club.Id,
                Category = FinancialCategory.Maintenance,
                Amount = -finalMonthlyClosing.MaintenanceExpense,
                Description = $"Manutenção do clube — {finalLabel}",
                CreatedAtUtc = nowUtc
            });
        }
    }

    // The season ends on the highest round of any competition, which may be a cup round.
    var isFinalRound = roundNumber == totalRounds;

    // Premiação final para todas as divisões.
    var leaguePrizeResults = new Dictionary<int, long>();
    // League prizes are paid only on the final round, to every club of every league division.
    if (isFinalRound)
    {
        foreach (var leagueComp in leagueCompetitions)
        {
            var divisionClubs = clubs.Where(c => c.DivisionLevel == leagueComp.DivisionLevel).ToList();
            // The player's league reuses the standings computed above; other divisions are
            // calculated the same way from their completed fixtures.
            var divisionStandings = leagueComp.Id == playerLeague.Id
                ? standings
                : StandingsCalculator.Calculate(
                    divisionClubs.Select(c => new StandingsClub(c.Id, c.ShortName)).ToList(),
                    fixtures.Where(f => f.CompetitionId == leagueComp.Id && f.Status == FixtureStatus.Completed
                                        && f.HomeGoals.HasValue && f.AwayGoals.HasValue)
                        .Select(f => new PlayedMatchResult(f.HomeClubId, f.AwayClubId, f.HomeGoals!.Value, f.AwayGoals!.Value))
                        .ToList());
            foreach (var entry in divisionStandings)
            {
                var divisionClub = clubsById[entry.ClubId];
                // The prize depends on final position, division size, division level, difficulty
                // and whether the club is player-controlled.
                var prize = FinancialEngine.CalculateLeaguePrize(
                    finalPosition: entry.Position,
                    totalClubs: divisionClubs.Count,
                    isPlayerControlled: divisionClub.IsPlayerControlled,
                    difficulty: metadata.Difficulty,
                    divisionLevel: leagueComp.DivisionLevel);
                // Each club id appears once in the prize map, which is returned as SeasonPrizes.
                leaguePrizeResults[divisionClub.Id] = prize;
                divisionClub.Balance += prize;
                db.FinancialTransactions.Add(new FinancialTransactionEntity
                {
                    SeasonId = season.Id,
                    RoundNumber = roundNumber,
                    ClubId = divisionClub.Id,
                    Category = FinancialCategory.Prize,
                    Amount = prize,
                    Description = $"Premiação final — {leagueComp.Name} ({entry.Position}º lugar)",
                    CreatedAtUtc = nowUtc
                });
            }
            // Only division 1's leader is recorded as the season champion.
            if (leagueComp.DivisionLevel == 1 && divisionStandings.Count > 0)
            {
                season.ChampionClubId = divisionStandings[0].ClubId;
            }
        }
        // On the final round the phase changes and CurrentRound is not advanced, so
        // NextRoundNumber in the result equals the round just played.
        metadata.Phase = CareerPhase.SeasonTransition;
    }
    else
    {
        metadata.CurrentRound = roundNumber + 1;
    }

    // Expectativa da diretoria baseada no que de fato foi decidido na rodada.
    var playerLeagueSize = clubs.Count(c => c.DivisionLevel == playerClub.DivisionLevel);
    // This can be null when the player's club is not in the standings, for example after the
    // fallback league was chosen; the board evaluation is then skipped.
    var playerStanding = standings.FirstOrDefault(s => s.ClubId == playerClub.Id);

    var playerWasSacked = false;
    if (playerStanding is not null)
    {
        var objective = BoardObjectiveService.BuildObjective(
            metadata.BoardObjectiveType,
            playerLeagueSize);
        // Confidence is updated every round from the current position against the objective built
        // from the board objective type and league size.
        var evaluation = BoardObjectiveService.EvaluateProgress(
            objective,
            currentPosition: playerStanding.Position,
            roundNumber: roundNumber,
            totalRounds: totalRounds,
            currentConfidence: metadata.BoardConfidence,
            allowSacking: metadata.AllowSacking,
            difficulty: metadata.Difficulty);
        metadata.BoardConfidence = evaluation.NewConfidence;
        // Sacking is only flagged once; a career already marked sacked does not raise
        // playerWasSacked again.
        if (evaluation.ShouldSack && !metadata.IsSacked)
        {
            metadata.IsSacked = true;
            playerWasSacked = true;
        }
    }

    // Only clubs in the player's league standings can become AI sacking candidates or job offer
    // sources.
    var standingPosByClubId = standings.ToDictionary(s => s.ClubId, s => s.Position);
    // Each candidate's wage budget is the sum of its active players' monthly salaries.
    var candidates = clubs
        .Where(c => c.Id != playerClub.Id && standingPosByClubId.ContainsKey(c.Id))
        .Select(c => new BoardClubCandidate(
            ClubId: c.Id,
            ClubName: c.Name,
            ClubShortName: c.ShortName,
            Abbreviation: c.Abbreviation,
            PrimaryColor: c.PrimaryColor,
            SecondaryColor: c.SecondaryColor,
            DivisionLevel: c.DivisionLevel,
            Reputation: c.Reputation,
            TargetSquadLevel: c.TargetSquadLevel,
            CurrentPosition: standingPosByClubId[c.Id],
            TotalClubsInDivision: clubs.Count(x => x.DivisionLevel == c.DivisionLevel),
            MonthlyWageBudget: c.Players.Where(p => !p.IsRetired).Sum(p => p.MonthlySalary)))
        .ToList();
    // Possible AI manager sackings are evaluated for this season and round from the career seed.
    var aiManagerSackingsInSeason = BoardObjectiveService.EvaluateAiClubSackings(
        metadata.CareerSeed,
        season.SeasonNumber,
        roundNumber,
        candidates);
    // Each AI sacking is turned into a news input carrying its current position.
    var aiManagerSackingNewsInputs = aiManagerSackingsInSeason
        .Select(c => new AiManagerSackingNewsInput(
            ClubId: c.ClubId,
            ClubName: c.ClubShortName,
            CurrentPosition: c.CurrentPosition,
            Reason: $"campanha abaixo do esperado na {c.CurrentPosition}ª posição"))
        .ToList();
    var sackedClubIds = aiManagerSackingsInSeason.Select(c => c.ClubId).ToHashSet();
    // Offers are generated when the player was sacked, or when AI clubs sacked managers while the
    // player has a standing and no offers are pending, so pending offers are only replaced after
    // the player's own sacking.
    if (playerWasSacked
        || (sackedClubIds.Count > 0 && playerStanding is not null && string.IsNullOrWhiteSpace(metadata.PendingJobOffersJson)))
    {
        var offers = BoardObjectiveService.GenerateJobOffers(
            careerSeed: metadata.CareerSeed,
            seasonNumber: season.SeasonNumber,
            roundNumber: roundNumber,
            currentClubId: playerClub.Id,
            currentClubPosition: playerStanding?.Position ?? playerLeagueSize,
            wasSacked: playerWasSacked,
            aiClubs: candidates,
            aiSackedClubIds: sackedClubIds);
        // An empty offer list leaves any earlier pending offers in place.
        if (offers.Count > 0)
        {
            metadata.PendingJobOffersJson = JsonSerializer.Serialize(offers, JsonOptions);
        }
    }

    // Records are read from the context's local stats, which already include this round's
    // increments.
    var seasonRecordNewsInputs = CollectRoundRecords(db, season.Id, roundNumber, matchSummaries, clubsById);
    // The prize is null unless this was the final round.
    var playerLeaguePrize = leaguePrizeResults.TryGetValue(playerClub.Id, out var _prize) ? (long?)_prize : null;
    // The closing result is null on rounds without a monthly closing.
    var playerMonthlyClosingResult = monthlyClosingFinalResults.FirstOrDefault(r => r.ClubId == playerClub.Id);

    // News generation receives everything decided in the round, and each draft is stored unread
    // below.
    var roundNews = NewsGenerator.GenerateRoundNews(new RoundNewsContext(
        CareerSeed: metadata.CareerSeed,
        SeasonNumber: season.SeasonNumber,
        RoundNumber: roundNumber,
        TotalRounds: totalRounds,
        PlayerClubId: playerClub.Id,
        PlayerClubName: playerClub.ShortName,
        Matches: matchSummaries,
        Standings: standings,
        PlayerMonthlyClosing: playerMonthlyClosingResult,
        PlayerPrizeAmount: playerLeaguePrize,
        AiSackings: aiManagerSackingNewsInputs,
        RecordsBroken: seasonRecordNewsInputs,
        PlayerSacked: playerWasSacked));

    foreach (var draft in roundNews)
    {
        db.NewsItems.Add(new NewsItemEntity
        {
            SeasonId = season.Id,
            RoundNumber = roundNumber,
            Category = draft.Category,
            Headline = draft.Headline,
            Body = draft.Body,
            RelatedClubId = draft.RelatedClubId,
            RelatedPlayerId = draft.RelatedPlayerId,
            IsRead = false,
            CreatedAtUtc = nowUtc
        });
    }

    // Stays empty when the caller disables the AI market.
    IReadOnlyList<ExecutedTransferRecord> completedTransfers = Array.Empty<ExecutedTransferRecord>();
    // The AI market runs unless the caller explicitly sets RunAiTransferMarket to false.
    if (options?.RunAiTransferMarket ?? true)
    {
        // The list of league round numbers lets the market map this round onto a league round for
        // window checks.
        var nonByeRoundsLeague = fixtures
            .Where(f => competitionsById[f.CompetitionId].Type == CompetitionType.League)
            .Select(f => f.RoundNumber).Distinct().ToList();
        completedTransfers = CareerTransferService.ExecuteAiMarketRoundInTransaction(
            db,
            season,
            roundNumber,
            metadata.Difficulty,
            metadata.CareerSeed,
            clubs,
            rivalries,
            nowUtc,
            windowLeagueRound: TransferMarketService.ResolveLeagueRound(roundNumber, nonByeRoundsLeague)).CompletedTransfers;
    }

    // SaveChanges runs before the hook, so the hook sees persisted but uncommitted data; an
    // exception thrown from it prevents the commit.
    metadata.LastSavedAtUtc = nowUtc;
    db.SaveChanges();
    options?.BeforeCommitHook?.Invoke(db);
    transaction.Commit();

    // NextRoundNumber and PhaseAfterRound are read after the updates above, so they show the state
    // the career is now in.
    return new MatchDayResult(
        SeasonNumber: season.SeasonNumber,
        RoundNumber: roundNumber,
        NextRoundNumber: metadata.CurrentRound,
        PhaseAfterRound: metadata.Phase,
        WasMonthlyClosing: hasMonthlyClosingFinalFactor,
        MonthlyClosingFactor: hasMonthlyClosingFinalFactor ? monthlyClosingFinalFactor : null,
        WasSeasonFinalRound: isFinalRound,
        Fixtures: roundResults,
        MonthlyClosings: monthlyClosingFinalResults,
        SeasonPrizes: leaguePrizeResults,
        roundNews,
        AiTransfers: completedTransfers);
}

    // ---- Helpers ------------------------------------------------------------

    private static TeamSetup BuildTeamSetup(
        ClubEntity club,
        bool preserveSavedLineup,
        bool updateEntitySlots,
        bool applyEasyDifficultyBonus)
    {
        // Retired players are excluded from both the saved and the automatic lineup.
        var active = club.Players.Where(p => !p.IsRetired).ToList();
        // Slot positions are indexed 0..10 and give each starter its assigned position.
        var slots = FormationDefinition.GetSlots(club.Formation);

        List<(int SlotIndex, PlayerEntity Player)> starters;
        List<PlayerEntity> bench;

        // A saved lineup is used only for player-controlled clubs and only when every rule in
        // TryReadValidSavedLineup holds; otherwise the automatic pick takes over.
        if (preserveSavedLineup && TryReadValidSavedLineup(active, out var parsedStarters, out var parsedBench))
        {
            starters = parsedStarters;
            bench = parsedBench;
        }
        else
        {
            // Only the first parsable secondary position is passed to the selector.
            var autoCandidates = active
                .Select(p => new LineupCandidate(
                    PlayerId: p.Id,
                    Name: p.Name,
                    PrimaryPosition: p.PrimaryPosition,
                    SecondaryPosition: ParseFirstSecondaryPosition(p.SecondaryPositions),
                    Overall: p.Overall,
                    Energy: p.Energy,
                    Morale: p.Morale,
                    SuspendedRounds: p.SuspendedRounds,
                    InjuryRounds: p.InjuryRounds,
                    IsRetired: p.IsRetired))
                .ToList();
            // The selector may return fewer than 11 starters, for example when too many players
            // are suspended or injured.
            var autoResult = AutoLineupSelector.SelectBestLineup(autoCandidates, club.Formation, maxBench: 7);
            // Selector results are mapped back to tracked entities by id.
            var byId = active.ToDictionary(p => p.Id, p => p);
            starters = autoResult.Starters
                .Select(s => (s.SlotIndex, byId[s.Player.PlayerId]))
                .ToList();
            bench = autoResult.Bench
                .Select(b => byId[b.PlayerId])
                .ToList();

            // CONTRATO ESTRITO 11 TITULARES + 7 RESERVAS.
            if (starters.Count < 11)
            {
                // Missing starters are filled from unused players, available ones first (lowest
                // suspension plus injury rounds), then by higher Overall, then by lower id.
                var used = starters.Select(s => s.Player.Id).ToHashSet();
                // This fill may field suspended or injured players when nobody fit is left.
                foreach (var extra in active.Where(p => !used.Contains(p.Id)).OrderBy(p => p.SuspendedRounds + p.InjuryRounds).ThenByDescending(p => p.Overall).ThenBy(p => p.Id))
                {
                    if (starters.Count >= 11) break;
                    // Acha o primeiro slot livre entre 0 e 10.
                    int newSlot = Enumerable.Range(0, 11).First(idx => starters.All(s => s.SlotIndex != idx));
                    // Each extra player takes the lowest slot index between 0 and 10 that is still
                    // free.
                    starters.Add((newSlot, extra));
                    used.Add(extra.Id);
                    // A player moved into the starting eleven is removed from the bench, so nobody
                    // is listed twice.
                    bench.RemoveAll(b => b.Id == extra.Id);
                }

                // Ordena os titulares por SlotIndex.
                starters.Sort((a, b) => a.SlotIndex.CompareTo(b.SlotIndex));
            }

            // Grava a escalação nas entidades.
            if (updateEntitySlots)
            {
                // Stored slots are 1-based: starters use 1..11 and the bench uses 12..18.
                var slotsByPlayerId = new Dictionary<int, int>(starters.Count + 7);

                foreach (var (slotIndex, player) in starters)
                {
                    // Titulares ocupam os slots 1 a 11.
                    slotsByPlayerId[player.Id] = slotIndex + 1;
                }
                // Banco de reservas (máximo 7 jogadores).
                for (var i = 0; i < bench.Count && i < 7; i++)
                {
                    // For example, the third bench player (i = 2) is stored as slot 14.
                    slotsByPlayerId[bench[i].Id] = 12 + i; // 12 até 18
                }

                foreach (var p in active)
                {
                    // Every other active player is cleared to null, so any earlier saved slot
                    // stops counting.
                    p.LineupSlot = slotsByPlayerId.TryGetValue(p.Id, out var val) ? val : null;
                }
            }
        }

        // Starters are snapshotted in slot order, each with the position of the slot it fills.
        var starterSnapshots = ImmutableArray.ToImmutableArray(
            starters
                .OrderBy(s => s.SlotIndex)
                .Select(s =>
                {
                    return ToPlayerSnapshot(s.Player, slots[s.SlotIndex]);
                }));

        // Bench players carry their primary position as assigned position, and only the first
        // seven are used.
        var benchSnapshots = ImmutableArray.ToImmutableArray(
            bench.Take(7).Select(p => ToPlayerSnapshot(p, (PlayerPosition)p.PrimaryPosition)));

        // Tactics and set-piece takers are copied straight from the club.
        var tactics = new TacticsSnapshot(
            Formation: club.Formation,
            Posture: club.Posture,
            Style: club.Style,
            Intensity: club.Intensity,
            SetPieceTakers: new SetPieceTakers(
                club.PenaltyTakerId,
                club.FreeKickTakerId,
                club.CornerTakerId));

        return new TeamSetup(
            club.Id,
            club.ShortName,
            starterSnapshots,
            benchSnapshots,
            tactics,
            club.IsPlayerControlled,
            applyEasyDifficultyBonus);
    }

    /// <summary>
    /// Rebuilds a saved lineup from LineupSlot values. It returns false when a starter in slots
    /// 1..11 is suspended or injured, when a starter slot is taken twice, or when the count is not
    /// exactly 11. Unavailable bench players are dropped without invalidating the lineup.
    /// </summary>
    private static bool TryReadValidSavedLineup(
        List<PlayerEntity> activePlayers,
        out List<(int SlotIndex, PlayerEntity Player)> starters,
        out List<PlayerEntity> bench)
    {
        starters = new List<(int, PlayerEntity)>();
        bench = new List<PlayerEntity>();
        var startersById = new Dictionary<int, PlayerEntity>();
        var benchRows = new List<(int SlotIndex, PlayerEntity Player)>();

        foreach (var p in activePlayers)
        {
            // Players without a saved slot are ignored.
            if (p.LineupSlot is not { } slot)
            {
                continue;
            }

            // Stored starter slots are 1-based and are turned into 0-based indexes below.
            if (slot is >= 1 and <= 11)
            {
                // A single unavailable starter rejects the whole saved lineup rather than only
                // that player.
                if (p.SuspendedRounds > 0 || p.InjuryRounds > 0)
                {
                    return false;
                }

                // Two players claiming the same slot make the saved lineup invalid.
                if (!startersById.TryAdd(slot - 1, p))
                {
                    return false;
                }
            }
            else if (slot is > 11 and <= 18 && p.SuspendedRounds <= 0 && p.InjuryRounds <= 0)
            {
                // Bench slots 12..18 are kept only for available players; slots outside 1..18 are
                // ignored.
                benchRows.Add((slot, p));
            }
        }

        // Fewer than 11 distinct starter slots send the caller to the automatic selection.
        if (startersById.Count != 11)
        {
            return false;
        }

        // Starters come out ordered by 0-based slot index.
        starters = startersById
            .OrderBy(kv => kv.Key)
            .Select(kv => (kv.Key, kv.Value))
            .ToList();
        // The bench keeps the order of its stored slots.
        bench = benchRows.OrderBy(x => x.SlotIndex).Select(x => x.Player).ToList();
        return true;
    }

    /// <summary>
    /// Clamps every value to the engine's ranges: height to 140..230 cm, attributes to 0..100,
    /// energy and morale to 0..100.
    /// </summary>
    private static PlayerSnapshot ToPlayerSnapshot(PlayerEntity player, PlayerPosition assignedSlotPosition)
    {
        var secondaryParsed = ParseFirstSecondaryPosition(player.SecondaryPositions);

        return new PlayerSnapshot(
            PlayerId: player.Id,
            Name: player.Name,
            PrimaryPosition: (PlayerPosition)player.PrimaryPosition,
            SecondaryPosition: secondaryParsed.HasValue ? (PlayerPosition)secondaryParsed.Value : null,
            AssignedSlotPosition: assignedSlotPosition,
            HeightCm: Math.Clamp(player.HeightCm, 140, 230),
            Attributes: new PlayerAttributes(
                Velocidade: Math.Clamp(player.Velocity, 0, 100),
                Finalizacao: Math.Clamp(player.Finishing, 0, 100),
                Passe: Math.Clamp(player.Passing, 0, 100),
                Tecnica: Math.Clamp(player.Technique, 0, 100),
                Defesa: Math.Clamp(player.Defense, 0, 100),
                Forca: Math.Clamp(player.Strength, 0, 100),
                Resistencia: Math.Clamp(player.Stamina, 0, 100),
                Goleiro: Math.Clamp(player.Goalkeeping, 0, 100)),
            InitialEnergy: Math.Clamp(player.Energy, 0d, 100d),
            Morale: Math.Clamp(player.Morale, 0d, 100d),
            PreferredFoot: player.PreferredFoot);
    }

    /// <summary>
    /// Returns the first comma-separated token that parses case-insensitively as a Position, for
    /// example "xyz, mc" skips xyz and tries MC; null when nothing parses.
    /// </summary>
    private static Position? ParseFirstSecondaryPosition(string secondaryPositions)
    {
        if (string.IsNullOrWhiteSpace(secondaryPositions))
        {
            return null;
        }

        foreach (var token in secondaryPositions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (Enum.TryParse<Position>(token, ignoreCase: true, out var parsed))
            {
                return parsed;
            }
        }

        return null;
    }

    /// <summary>
    /// Turns completed fixtures into positions keyed by club id. Fixtures missing either score are
    /// ignored.
    /// </summary>
    private static Dictionary<int, int> ComputeStandingsPositions(
        List<ClubEntity> clubs,
        IEnumerable<FixtureEntity> completedFixtures,
        bool usePreviousSeasonFallback)
    {
        var played = completedFixtures
            .Where(f => f.HomeGoals.HasValue && f.AwayGoals.HasValue)
            .Select(f => new PlayedMatchResult(f.HomeClubId, f.AwayClubId, f.HomeGoals!.Value, f.AwayGoals!.Value))
            .ToList();

        // The previous-season fallback applies only when nothing has been played yet and the
        // caller allows it.
        if (played.Count == 0 && usePreviousSeasonFallback)
        {
            // Positions are clamped to the division size, for example a previous position of 25 in
            // 20 clubs becomes 20, and ties are possible.
            return clubs.ToDictionary(c => c.Id, c => Math.Clamp(c.PreviousSeasonPosition, 1, clubs.Count));
        }

        var standings = StandingsCalculator.Calculate(
            clubs.Select(c => new StandingsClub(c.Id, c.ShortName)).ToList(),
            played);

        return standings.ToDictionary(s => s.ClubId, s => s.Position);
    }

    /// <summary>
    /// Counts, per scorer, headed, direct free-kick and penalty goals from the match events.
    /// </summary>
    private static Dictionary<int, (int HeaderGoals, int FreeKickGoals, int PenaltyGoals)> ExtractGoalOrigins(MatchResult result)
    {
        var dict = new Dictionary<int, (int Header, int FreeKick, int Penalty)>();

        // A default or empty event array yields an empty map.
        if (result.Events.IsDefaultOrEmpty)
        {
            return dict;
        }

        foreach (var evt in result.Events)
        {
            if (evt.PrimaryPlayerId is not { } playerId)
            {
                continue;
            }

            // Shootout goals and events that are neither a goal nor a scored penalty are skipped,
            // so a shootout conversion does not count as a penalty goal.
            if (evt.Phase == MatchPhase.PenaltyShootout || evt.EventType is not (MatchEventType.Goal or MatchEventType.PenaltyScored))
            {
                continue;
            }

            // A scorer not yet in the map starts at (0, 0, 0).
            dict.TryGetValue(playerId, out var current);
            // Goals with any other origin are counted nowhere here, though they still count as
            // total goals in the player report.
            switch (evt.GoalOrigin)
            {
                case GoalOrigin.CrossHeader:
                case GoalOrigin.CornerHeader:
                case GoalOrigin.IndirectFreeKickHeader:
                    current.Header++;
                    break;
                case GoalOrigin.DirectFreeKick:
                    current.FreeKick++;
                    break;
                case GoalOrigin.Penalty:
                    current.Penalty++;
                    break;
            }

            // The tuple is a value type, so it must be written back for the increment to stick.
            dict[playerId] = current;
        }
        return dict;
    }

    /// <summary>
    /// For example, 2 against 1 is a Win, 1 against 1 a Draw and 0 against 1 a Loss.
    /// </summary>
    private static MatchOutcome ResolveOutcome(int goalsFor, int goalsAgainst) =>
        goalsFor > goalsAgainst ? MatchOutcome.Win :
        goalsFor == goalsAgainst ? MatchOutcome.Draw : MatchOutcome.Loss;

    /// <summary>
    /// Puts the smaller id first, so (9, 4) and (4, 9) both become (4, 9).
    /// </summary>
    private static ValueTuple<int, int> OrderedPair(int a, int b) =>
        a < b ? new ValueTuple<int, int>(a, b) : new ValueTuple<int, int>(b, a);

    private static DateTime NormalizeUtc(DateTime value)
    {
        // A Kind of Unspecified is treated as local time by ToUniversalTime.
        return value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime();
    }

    /// <summary>
    /// Spends one 16-point milestone to raise one attribute by 1, then recalculates Overall.
    /// </summary>
    private static void ApplyTrainingMilestone(PlayerEntity player, WeeklyTrainingFocus focus)
    {
        // Points above 16 carry over, for example 19 leaves 3.
        player.TrainingPoints -= 16;
        var targetKey = TrainingEngine.GetTargetAttributeKey(
            focus, player.PrimaryPosition, player.TrainingCyclesCompleted);
        // The count is raised after the target is chosen, so the next milestone asks for the
        // target of the following cycle.
        player.TrainingCyclesCompleted++;
        // The cap is the larger of Overall and Potential plus 3, clamped to 50..99; for example
        // Overall 70 and Potential 75 give a cap of 78.
        var cap = Math.Clamp(Math.Max(player.Overall, player.Potential) + 3, 50, 99);
        // An unrecognised key raises nothing, yet the points and the cycle count are still
        // consumed.
        switch (targetKey)
        {
            case "Velocity": player.Velocity = Math.Min(cap, player.Velocity + 1); break;
            case "Finishing": player.Finishing = Math.Min(cap, player.Finishing + 1); break;
            case "Passing": player.Passing = Math.Min(cap, player.Passing + 1); break;
            case "Technique": player.Technique = Math.Min(cap, player.Technique + 1); break;
            case "Defense": player.Defense = Math.Min(cap, player.Defense + 1); break;
            case "Strength": player.Strength = Math.Min(cap, player.Strength + 1); break;
            case "Stamina": player.Stamina = Math.Min(cap, player.Stamina + 1); break;
            case "Goalkeeping": player.Goalkeeping = Math.Min(cap, player.Goalkeeping + 1); break;
        }
        var updatedOverall = SeasonDevelopmentEngine.CalculateOverallFromAttributes(
            player.PrimaryPosition, player.HeightCm,
            player.Velocity, player.Finishing, player.Passing, player.Technique,
            player.Defense, player.Strength, player.Stamina, player.Goalkeeping);
        // The recalculated Overall can never exceed the larger of the previous Overall and
        // Potential.
        player.Overall = Math.Min(updatedOverall, Math.Max(player.Overall, player.Potential));
    }

    /// <summary>
    /// Produces at most two news items for players whose season goal total passed 15, 20, 25 or 30
    /// this round. Only goals from highlights (hat-tricks or injured scorers) are considered.
    /// </summary>
    private static List<SeasonRecordNewsInput> CollectRoundRecords(
        CareerDbContext db, int seasonId, int roundNumber,
        IReadOnlyList<RoundMatchSummary> matchSummaries, Dictionary<int, ClubEntity> clubsById)
    {
        var result = new List<SeasonRecordNewsInput>();
        // Goals are summed per player across every match summary of the round.
        var thisRoundGoals = matchSummaries.SelectMany(m => m.Highlights).Where(h => h.Goals > 0)
            .GroupBy(h => h.PlayerId).ToDictionary(g => g.Key, g => g.Sum(x => x.Goals));
        if (thisRoundGoals.Count == 0) return result;

        var scorerIds = thisRoundGoals.Keys.ToList();
        // Local is used so the totals include the unsaved increments made earlier; totals span
        // every competition of the season.
        var totalGoalsAfter = db.PlayerSeasonStats.Local
            .Where(s => s.SeasonId == seasonId && scorerIds.Contains(s.PlayerId))
            .GroupBy(s => s.PlayerId)
            .Select(g => new { PlayerId = g.Key, TotalGoals = g.Sum(x => x.Goals) })
            .ToList();

        int[] thresholds = [15, 20, 25, 30];
        foreach (var item in totalGoalsAfter)
        {
            // Subtracting this round's goals gives the total before the round.
            var goalsBefore = item.TotalGoals - thisRoundGoals[item.PlayerId];
            // The highest threshold crossed is chosen; for example 13 before and 17 after crosses
            // 15, and 18 before and 21 after crosses 20.
            var crossed = thresholds.LastOrDefault(m => goalsBefore < m && item.TotalGoals >= m);
            // LastOrDefault gives 0 when no threshold was crossed.
            if (crossed <= 0) continue;
            // The first highlight of that player supplies the name and club used in the story.
            var highlight = matchSummaries.SelectMany(m => m.Highlights).First(h => h.PlayerId == item.PlayerId);
            var clubShort = clubsById.TryGetValue(highlight.ClubId, out var c) ? c.ShortName : string.Empty;
            result.Add(new SeasonRecordNewsInput(
                $"Marca histórica! {highlight.PlayerName} chega a {item.TotalGoals} gols na temporada",
                $"Com o desempenho na rodada {roundNumber}, {highlight.PlayerName} ({clubShort}) ultrapassou a marca de {crossed} gols na temporada e entra na lista de recordistas da edição.",
                highlight.ClubId, highlight.PlayerId));
        }
        // Extra records beyond the first two are dropped.
        return result.Take(2).ToList();
    }

    private static string Truncate(string text, int maxLength)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        // The cut keeps maxLength - 1 characters plus an ellipsis, so for example a 500-character
        // text becomes exactly 400; null or empty text returns an empty string.
        return text.Length <= maxLength ? text : text[..(maxLength - 1)] + "…";
    }
}
