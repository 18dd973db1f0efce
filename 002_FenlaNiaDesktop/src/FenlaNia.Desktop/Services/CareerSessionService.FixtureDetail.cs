/*
 * Builds read-only snapshots for the desktop UI from one save's database: the full detail of a
 * completed fixture, and the player club's squad and tactics. Each method opens its own context
 * for the given save and reads entities without change tracking. The fixture detail walks the
 * match events once in time order, filling per-side goal lists and a badge timeline, then maps the
 * stored round number to a display round through a per-season map. The squad view picks the league
 * whose season stats feed the player snapshots, falling back to another league when the club's
 * division has none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Engine.Contracts;
using FenlaNia.Persistence;
using FenlaNia.Persistence.Entities;
using FenlaNia.Persistence.Orchestration;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Orchestrates the core gameplay loops directly against the active career database.
/// </summary>
public sealed partial class CareerSessionService
{
    /// <summary>Carrega detalhes completos de uma fixture concluída para a UI do Desktop.</summary>
    public FixtureMatchDetailSnapshot LoadFixtureDetail(string saveId, int fixtureId)
    {
        using var db = _saveGameManager.OpenDbContext(saveId);
        var fixture = db.Fixtures.AsNoTracking()
            .Include(f => f.Competition)
            .Include(f => f.HomeClub)
            .Include(f => f.AwayClub)
            .Include(f => f.ManOfTheMatchPlayer)
            .Include(f => f.Events).ThenInclude(e => e.PrimaryPlayer)
            .Include(f => f.Events).ThenInclude(e => e.SecondaryPlayer)
            .SingleOrDefault(f => f.Id == fixtureId);

        // Returns null for a missing fixture, one not yet completed, or one without both clubs
        // loaded, so callers must handle null. The later code reads HomeClub and AwayClub without
        // checks because of this guard.
        if (fixture == null || fixture.Status != FixtureStatus.Completed ||
            fixture.HomeClub == null || fixture.AwayClub == null)
            return null;

        // Rivalries are matched with the smaller club id as ClubAId. For clubs 12 and 7 the query
        // looks for (7, 12), so a row stored as (12, 7) is not found.
        int minId = Math.Min(fixture.HomeClubId, fixture.AwayClubId);
        int maxId = Math.Max(fixture.HomeClubId, fixture.AwayClubId);
        bool isDerby = db.ClubRivalries.AsNoTracking().Any(r =>
            r.ClubAId == minId && r.ClubBId == maxId);

        FixtureStatsPayload stats = null;
        if (!string.IsNullOrWhiteSpace(fixture.StatsJson))
        {
            // Malformed stats JSON leaves stats null, so the snapshot carries null stat blocks
            // instead of throwing.
            try { stats = JsonSerializer.Deserialize<FixtureStatsPayload>(fixture.StatsJson, JsonOptions); }
            catch (JsonException) { stats = null; }
        }

        // Events are sorted by minute, then stoppage minute, then id as the final tiebreak. For
        // example, 45+1 comes before 45+2, which comes before 46.
        var ordered = fixture.Events.OrderBy(e => e.Minute).ThenBy(e => e.StoppageMinute).ThenBy(e => e.Id).ToList();
        var homeGoals = new List<MatchGoalSummarySnapshot>();
        var awayGoals = new List<MatchGoalSummarySnapshot>();
        var timeline = new List<MatchTimelineEventSnapshot>();

        foreach (var ev in ordered)
        {
            // An event whose club is neither side gets an empty abbreviation and isHome false, so
            // it follows the away branch below.
            bool isHome = ev.ClubId == fixture.HomeClubId;
            string clubAbbr = isHome ? fixture.HomeClub.Abbreviation
                : ev.ClubId == fixture.AwayClubId ? fixture.AwayClub.Abbreviation
                : string.Empty;

            bool isGoal = ev.EventType is MatchEventType.Goal or MatchEventType.PenaltyReboundGoal or MatchEventType.PenaltyScored;
            // Shoot-out kicks are saved as PenaltyScored after every goal of the match: a side's goals stop at its score.
            if (isGoal && (isHome ? homeGoals.Count < fixture.HomeGoals : awayGoals.Count < fixture.AwayGoals))
            {
                // Penalties never list a second player. A goal with no primary player is shown as
                // "Jogador".
                var goal = new MatchGoalSummarySnapshot(
                    ev.Minute,
                    ev.StoppageMinute,
                    ev.PrimaryPlayer?.Name ?? "Jogador",
                    ev.GoalOrigin == GoalOrigin.Penalty ? null : ev.SecondaryPlayer?.Name,
                    FormatGoalOrigin(ev.GoalOrigin));
                if (isHome) homeGoals.Add(goal);
                else awayGoals.Add(goal);
            }

            // The timeline check is independent of the goal cap, so capped kicks still appear here
            // if their type has a badge. Types without a badge are left out.
            if (TryGetTimelineBadge(ev.EventType, out var badge))
            {
                timeline.Add(new MatchTimelineEventSnapshot(
                    ev.Minute,
                    ev.StoppageMinute,
                    ev.EventType,
                    badge,
                    clubAbbr,
                    isHome,
                    ev.Description));
            }
        }

        // The man-of-the-match abbreviation stays null when there is no such player or when his
        // club is neither side.
        string motm = null;
        if (fixture.ManOfTheMatchPlayer != null)
        {
            if (fixture.ManOfTheMatchPlayer.ClubId == fixture.HomeClubId)
                motm = fixture.HomeClub.Abbreviation;
            else if (fixture.ManOfTheMatchPlayer.ClubId == fixture.AwayClubId)
                motm = fixture.AwayClub.Abbreviation;
        }

        // The map is built per season and turns the raw RoundNumber into a cup phase index or a
        // league round, depending on the competition type.
        var cupPhaseMap = SeasonRoundDisplayMap.Build(db, fixture.SeasonId);
        bool cupMatch = fixture.Competition is { Type: CompetitionType.Cup };
        int displayRound = cupMatch
            ? cupPhaseMap.ToCupPhaseIndex(fixture.RoundNumber)
            : cupPhaseMap.ToLeagueRound(fixture.RoundNumber);
        // A non-blank StageLabel on the fixture overrides the map's label. League fixtures get no
        // phase label.
        string cupPhaseLabel = cupMatch
            ? (string.IsNullOrWhiteSpace(fixture.StageLabel)
                ? cupPhaseMap.GetCupStageLabel(fixture.RoundNumber)
                : fixture.StageLabel)
            : null;

        // A null attendance or null goal count is reported as 0.
        return new FixtureMatchDetailSnapshot(
            fixture.Id,
            displayRound,
            fixture.HomeClub.StadiumName,
            fixture.Attendance ?? 0,
            isDerby,
            ToClubVisualIdentity(fixture.HomeClub),
            ToClubVisualIdentity(fixture.AwayClub),
            fixture.HomeGoals ?? 0,
            fixture.AwayGoals ?? 0,
            fixture.ManOfTheMatchPlayer?.Name,
            motm,
            stats?.Home,
            stats?.Away,
            homeGoals,
            awayGoals,
            timeline,
            cupMatch,
            cupPhaseLabel);
    }

    public SquadAndTacticsSnapshot LoadSquadAndTactics(string saveId)
    {
        var career = LoadCareer(saveId);
        using var db = _saveGameManager.OpenDbContext(saveId);

        // Career metadata is the single row with Id 1. Single throws if that row is absent.
        var metadata = db.CareerMetadata.AsNoTracking().Single(m => m.Id == 1);

        var playerClub = db.Clubs.AsNoTracking()
            .Include(c => c.Players)
            .Single(c => c.Id == metadata.PlayerClubId);

        var season = db.Seasons.AsNoTracking()
            .SingleOrDefault(s => s.SeasonNumber == metadata.CurrentSeasonNumber);

        // Takes the lowest-id league at the club's own division level.
        var competition = db.Competitions.AsNoTracking()
            .Where(c => c.Type == CompetitionType.League && c.DivisionLevel == playerClub.DivisionLevel)
            .OrderBy(c => c.Id)
            .FirstOrDefault();

        if (competition == null)
        {
            // If no league exists at that level, it falls back to the league with the lowest
            // DivisionLevel, breaking ties by id.
            competition = db.Competitions.AsNoTracking()
                .Where(c => c.Type == CompetitionType.League)
                .OrderBy(c => c.DivisionLevel)
                .ThenBy(c => c.Id)
                .FirstOrDefault();
        }

        // The stats are limited to the current season, the chosen league and the player's club.
        // ToList runs the query before grouping by player in memory. If the season or league is
        // missing, an empty lookup is used instead.
        var standingsLookup = season != null && competition != null
            ? db.PlayerSeasonStats.AsNoTracking()
                .Where(s => s.SeasonId == season.Id && s.CompetitionId == competition.Id
                    && s.ClubId == playerClub.Id)
                .ToList()
                .GroupBy(s => s.PlayerId)
                .ToDictionary(g => g.Key, g => g.ToList())
            : new Dictionary<int, List<PlayerSeasonStatEntity>>();

        var snapshots = BuildSquadPlayerSnapshots(db, playerClub.Players, standingsLookup);
        // When no season row matches, the year label is the season number formatted with the
        // invariant culture, for example "3".
        return new SquadAndTacticsSnapshot(
            career,
            playerClub.Id,
            playerClub.ShortName,
            playerClub.PrimaryColor,
            playerClub.SecondaryColor,
            metadata.CurrentSeasonNumber,
            season?.YearLabel ?? metadata.CurrentSeasonNumber.ToString(CultureInfo.InvariantCulture),
            playerClub.Formation,
            playerClub.Posture,
            playerClub.Style,
            playerClub.Intensity,
            playerClub.PenaltyTakerId,
            playerClub.FreeKickTakerId,
            playerClub.CornerTakerId,
            snapshots,
            playerClub.TrainingFocus);
    }
}
