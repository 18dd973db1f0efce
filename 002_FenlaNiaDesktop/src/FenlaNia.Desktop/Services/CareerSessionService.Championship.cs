/*
 * Builds a read-only championship view for one save by loading the career context, opening the
 * save's database and assembling standings, a round-by-round schedule, cup status and player
 * leaderboards into one ChampionshipSnapshot. Every query is a no-tracking read against a single
 * context, which is disposed when the method returns. The club visual table keyed by club id is
 * built once and reused by the schedule, the leaderboards and the cup-winner lookup. Global round
 * numbers from the career metadata are turned into league rounds or cup phases through a
 * per-season round map.
 */
using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Engine;
using FenlaNia.Persistence;
using FenlaNia.Persistence.Entities;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Service to orchestrate interactions between the Desktop UI, Engine, and Persistence layers.
/// Decouples client presentation from raw EF-Core concerns.
/// </summary>
public sealed partial class CareerSessionService
{
    /// <summary>
    /// Loads the requested competition, or a default league when competitionId is null or matches
    /// no stored competition.
    /// </summary>
    public ChampionshipSnapshot LoadChampionship(string saveId, int? competitionId = null)
    {
        var context = LoadCareer(saveId);
        using var db = _saveGameManager.OpenDbContext(saveId);
        // The career metadata row is expected to have id 1; Single throws if it is missing.
        var metadata = db.CareerMetadata.AsNoTracking().Single(m => m.Id == 1);
        var clubEntities = db.Clubs
            .AsNoTracking()
            .OrderBy(c => c.Id)
            .ToList();
        // Throws unless exactly one club matches the player's club id, so later lookups can rely
        // on playerClub.
        var playerClub = clubEntities.Single(c => c.Id == metadata.PlayerClubId);
        var clubVisuals = clubEntities.ToDictionary(c => c.Id, ToClubVisualIdentity);
        var competitionEntities = db.Competitions
            .AsNoTracking()
            .OrderBy(c => c.Type)
            .ThenBy(c => c.DivisionLevel)
            .ThenBy(c => c.Id)
            .ToList();
        var competition = competitionId.HasValue
            ? competitionEntities.FirstOrDefault(c => c.Id == competitionId.Value)
            : null;
        // The fallback order is the player's own division league first, then the first league in
        // the Type/DivisionLevel/Id ordering; First throws if the save has no league at all.
        competition ??= competitionEntities.FirstOrDefault(c =>
            c.Type == CompetitionType.League && c.DivisionLevel == playerClub.DivisionLevel)
            ?? competitionEntities.First(c => c.Type == CompetitionType.League);
        // The last argument marks the player's own division league, which is the same league the
        // fallback above would pick.
        var competitionOptions = competitionEntities
            .Select(c => new CompetitionOptionSnapshot(
                c.Id,
                c.Name,
                c.Type,
                c.DivisionLevel,
                c.Type == CompetitionType.League && c.DivisionLevel == playerClub.DivisionLevel))
            .ToList();
        var season = db.Seasons.AsNoTracking().Single(s => s.SeasonNumber == metadata.CurrentSeasonNumber);
        var competitionFixtureEntities = db.Fixtures.AsNoTracking()
            .Where(f => f.SeasonId == season.Id && f.CompetitionId == competition.Id)
            .OrderBy(f => f.RoundNumber)
            .ThenBy(f => f.Id)
            .ToList();
        // The map translates the season's global round numbers into league round numbers or cup
        // phase indexes for display.
        var roundMap = SeasonRoundDisplayMap.Build(db, season.Id);
        var isCupCompetition = competition.Type == CompetitionType.Cup;
        // Cup totals are floored at 1 so the Math.Clamp below always has an upper bound of at
        // least its lower bound of 1.
        var totalRounds = isCupCompetition
            ? Math.Max(1, roundMap.CupTotalPhases)
            : roundMap.LeagueTotalRounds;
        // Outside a cup round, the cup phase is estimated from how many distinct rounds already
        // hold fixtures. For example, fixtures in rounds 5, 12 and 20 give 3, which becomes 2 if
        // totalRounds is 2, and no fixtures at all gives 1.
        var currentRound = isCupCompetition
            ? roundMap.IsCupRound(metadata.CurrentRound)
                ? roundMap.ToCupPhaseIndex(metadata.CurrentRound)
                : Math.Clamp(
                    competitionFixtureEntities
                        .Select(f => f.RoundNumber)
                        .Distinct()
                        .Count(),
                    1,
                    totalRounds)
            : roundMap.ToLeagueRound(metadata.CurrentRound);
        // This flag depends only on the career's current round and phase, not on which competition
        // is being shown.
        var isCupKnockoutPending = roundMap.IsCupRound(metadata.CurrentRound)
            && metadata.Phase == CareerPhase.InSeason;
        var currentStageLabel = isCupKnockoutPending
            ? roundMap.GetCupStageLabel(metadata.CurrentRound)
            : null;

        // Standings are built only for leagues, from the clubs sitting at that league's division
        // level; cups get an empty list.
        var standings = competition.Type == CompetitionType.League
            ? BuildStandingsRows(
                clubEntities.Where(c => c.DivisionLevel == competition.DivisionLevel).ToList(),
                competitionFixtureEntities,
                metadata.PlayerClubId,
                competition.RelegationSlots)
            : new List<StandingsRowSnapshot>();

        string? currentCupChampionShortName = null;
        if (competition.Type == CompetitionType.Cup)
        {
            var trophy = db.Trophies.AsNoTracking()
                .FirstOrDefault(t => t.SeasonId == season.Id && t.CompetitionId == competition.Id);
            // The winner name is left null when no trophy is recorded yet or its club is missing
            // from the visuals table.
            if (trophy is not null && clubVisuals.TryGetValue(trophy.ClubId, out var winnerVisual))
            {
                currentCupChampionShortName = winnerVisual.ShortName;
            }
        }

        // Pairs keep their stored (ClubAId, ClubBId) order. The fixture lookup below uses (smaller
        // id, larger id), so a rivalry matches only when it is stored in that order.
        var rivalryPairs = db.ClubRivalries.AsNoTracking()
            .Select(r => new ValueTuple<int, int>(r.ClubAId, r.ClubBId))
            .ToHashSet();

        var motmIds = competitionFixtureEntities
            .Where(f => f.ManOfTheMatchPlayerId is not null)
            .Select(f => f.ManOfTheMatchPlayerId!.Value)
            .Distinct()
            .ToList();
        // A single player query resolves all man-of-the-match names, and it is skipped when no
        // fixture has one.
        var motmNames = motmIds.Count == 0
            ? new Dictionary<int, string>()
            : db.Players.AsNoTracking()
                .Where(p => motmIds.Contains(p.Id))
                .ToDictionary(p => p.Id, p => p.Name);

        var schedule = competitionFixtureEntities
            .GroupBy(f => f.RoundNumber)
            .OrderBy(g => g.Key)
            .Select(g =>
            {
                var displayRoundNumber = isCupCompetition
                    ? roundMap.ToCupPhaseIndex(g.Key)
                    : roundMap.ToLeagueRound(g.Key);

                var fixtures = g
                    .OrderBy(f => f.Id)
                    .Select(f =>
                    {
                        var pairMin = Math.Min(f.HomeClubId, f.AwayClubId);
                        var pairMax = Math.Max(f.HomeClubId, f.AwayClubId);
                        var isRivalryFixture = rivalryPairs.Contains((pairMin, pairMax));
                        // Resolves to null when the player id is not among the loaded names.
                        string? motmName = f.ManOfTheMatchPlayerId is not null
                            ? motmNames.GetValueOrDefault(f.ManOfTheMatchPlayerId.Value)
                            : null;
                        // The clubVisuals indexer throws if a fixture references a club id that is
                        // not in the loaded clubs.
                        return new RoundFixtureSummarySnapshot(
                            f.Id,
                            displayRoundNumber,
                            clubVisuals[f.HomeClubId],
                            clubVisuals[f.AwayClubId],
                            f.Status,
                            f.HomeGoals,
                            f.AwayGoals,
                            isRivalryFixture,
                            f.HomeClubId == metadata.PlayerClubId || f.AwayClubId == metadata.PlayerClubId,
                            f.Attendance,
                            motmName,
                            f.HomePenaltyGoals,
                            f.AwayPenaltyGoals,
                            f.StageLabel);
                    })
                    .ToList();

                // A round counts as complete only when it has at least one fixture and every
                // fixture in it is Completed.
                var playedCount = fixtures.Count(x => x.Status == FixtureStatus.Completed);
                // The round's stage label is the first non-blank label among its fixtures, ordered
                // by id.
                var roundStageLabel = fixtures
                    .Select(x => x.StageLabel)
                    .FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
                // The current-round flag compares the raw global round number, not the display
                // number, and is set only during InSeason.
                return new RoundScheduleSnapshot(
                    displayRoundNumber,
                    g.Key == metadata.CurrentRound && metadata.Phase == CareerPhase.InSeason,
                    fixtures.Count > 0 && playedCount == fixtures.Count,
                    playedCount,
                    fixtures,
                    roundStageLabel);
            })
            .ToList();

        // Loaded once and reused by all three leaderboards; rows whose player did not load are
        // dropped.
        var playerStatsQuery = db.PlayerSeasonStats.AsNoTracking()
            .Include(s => s.Player)
            .Where(s => s.SeasonId == season.Id && s.CompetitionId == competition.Id && s.Player != null)
            .ToList();

        // Ranks are 1-based from the sorted position. For goal leaders, ties go to more assists,
        // then fewer minutes played, then higher rating, then lower player id.
        var goalLeaders = playerStatsQuery
            .Where(s => s.Goals > 0)
            .OrderByDescending(s => s.Goals)
            .ThenByDescending(s => s.Assists)
            .ThenBy(s => s.MinutesPlayed)
            .ThenByDescending(s => s.AverageRating)
            .ThenBy(s => s.PlayerId)
            .Select((s, index) => ToLeaderEntry(index + 1, s, clubVisuals, metadata.PlayerClubId))
            .ToList();

        var assistLeaders = playerStatsQuery
            .Where(s => s.Assists > 0)
            .OrderByDescending(s => s.Assists)
            .ThenByDescending(s => s.Goals)
            .ThenByDescending(s => s.AverageRating)
            .ThenBy(s => s.PlayerId)
            .Select((s, index) => ToLeaderEntry(index + 1, s, clubVisuals, metadata.PlayerClubId))
            .ToList();

        // Only players with at least one rated match appear, so an unrated average cannot top the
        // table.
        var ratingLeaders = playerStatsQuery
            .Where(s => s.RatedMatchesCount >= 1)
            .OrderByDescending(s => s.AverageRating)
            .ThenByDescending(s => s.MatchesPlayed)
            .ThenByDescending(s => s.Goals)
            .ThenBy(s => s.PlayerId)
            .Select((s, index) => ToLeaderEntry(index + 1, s, clubVisuals, metadata.PlayerClubId))
            .ToList();

        // The seventh argument is true whenever the career is in any phase other than InSeason.
        return new ChampionshipSnapshot(
            context,
            competition.Name,
            season.YearLabel,
            currentRound,
            totalRounds,
            competition.RelegationSlots,
            metadata.Phase != CareerPhase.InSeason,
            standings,
            schedule,
            goalLeaders,
            assistLeaders,
            ratingLeaders,
            competition.Id,
            competition.Type,
            competition.PromotionSlots,
            competitionOptions,
            currentCupChampionShortName,
            isCupKnockoutPending,
            currentStageLabel);
    }
}
