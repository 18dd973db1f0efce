/*
 * Reads archived career data from one save's database for history screens: season editions,
 * trophies, clubs and players, per-club league finishes and cup runs, and per-player season stats
 * and transfers. Each public method opens its own context for the given save id, runs projected
 * queries, materialises the results and disposes the context before returning. Archived standings
 * rows pass through one shared helper, so edition and club views produce the same record shape. A
 * nested map relates calendar round numbers to league rounds and cup phases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using FenlaNia.Core;
using FenlaNia.Core.Competitions;
using FenlaNia.Engine.Simulation;
using FenlaNia.Persistence;
using FenlaNia.Persistence.Entities;

namespace FenlaNia.Desktop.Services;

public sealed partial class CareerSessionService
{
    public CareerHistoryIndex LoadCareerHistory(string saveId)
    {
        using CareerDbContext context = _saveGameManager.OpenDbContext(saveId);

        // Distinct collapses the per-club archive rows into one entry per season and competition,
        // newest season first, then by division level; AsEnumerable moves to memory so the display
        // label is built client-side.
        var editions = context.SeasonStandingsArchive
            .Select(row => new
            {
                row.SeasonId,
                row.CompetitionId,
                row.Season.SeasonNumber,
                row.Season.YearLabel,
                row.Competition.Name,
                row.Competition.DivisionLevel
            })
            .Distinct()
            .OrderByDescending(row => row.SeasonNumber)
            .ThenBy(row => row.DivisionLevel)
            .AsEnumerable()
            .Select(row => new HistoryEdition(row.SeasonId, row.CompetitionId, $"{row.YearLabel} • {row.Name}"))
            .ToArray();

        // Newest season first, then by competition type and division level.
        var trophies = context.Trophies
            .OrderByDescending(t => t.Season.SeasonNumber)
            .ThenBy(t => t.Competition.Type)
            .ThenBy(t => t.Competition.DivisionLevel)
            .Select(t => new HistoryTrophy(t.ClubId, t.Club.Name, t.TitleName, t.SeasonYearLabel))
            .ToList();

        var clubs = context.Clubs
            .OrderBy(c => c.Name)
            .Select(c => new HistoryClub(c.Id, c.Name))
            .ToList();

        // Ordering by Id after Name keeps players with equal names in a stable order; a retired
        // status takes precedence over any club, and no club shows "Sem clube".
        var players = context.Players
            .OrderBy(p => p.Name)
            .ThenBy(p => p.Id)
            .Select(p => new HistoryPlayer(
                p.Id,
                p.Name,
                p.PrimaryPosition.ToString(),
                p.IsRetired ? "Aposentado" : p.Club == null ? "Sem clube" : p.Club.Name))
            .ToList();

        return new CareerHistoryIndex(editions, trophies, clubs, players);
    }

    public IReadOnlyList<HistoryStanding> LoadArchivedStandings(string saveId, HistoryEdition edition)
    {
        using CareerDbContext context = _saveGameManager.OpenDbContext(saveId);
        // One edition's table, in final position order.
        return ReadArchivedStandings(context.SeasonStandingsArchive
            .Where(row => row.SeasonId == edition.SeasonId && row.CompetitionId == edition.CompetitionId)
            .OrderBy(row => row.Position));
    }

    public ClubHistory LoadClubHistory(string saveId, int clubId)
    {
        using CareerDbContext context = _saveGameManager.OpenDbContext(saveId);

        // The club's league finishes across all seasons, newest first.
        var standings = ReadArchivedStandings(context.SeasonStandingsArchive
            .Where(row => row.ClubId == clubId)
            .OrderByDescending(row => row.Season.SeasonNumber));

        // Only completed cup fixtures involving the club; sorting by season then round, both
        // descending, makes DistinctBy keep the club's latest-round tie in each cup edition, so a
        // club that played rounds 1, 2 and 3 in one cup keeps only round 3.
        var cupFixtures = context.Fixtures
            .Where(f => f.Competition.Type == CompetitionType.Cup
                        && f.Status == FixtureStatus.Completed
                        && (f.HomeClubId == clubId || f.AwayClubId == clubId))
            .OrderByDescending(f => f.Season.SeasonNumber)
            .ThenByDescending(f => f.RoundNumber)
            .Select(f => new
            {
                f.SeasonId,
                f.CompetitionId,
                f.Season.YearLabel,
                f.Competition.Name,
                f.StageLabel,
                f.HomeClubId,
                f.AwayClubId,
                f.HomeGoals,
                f.AwayGoals,
                f.HomePenaltyGoals,
                f.AwayPenaltyGoals
            })
            .AsEnumerable()
            .DistinctBy(f => (f.SeasonId, f.CompetitionId))
            .Select(f =>
            {
                // Completed fixtures must carry both goal counts, since .Value throws on a null
                // score.
                int winner = CupBracketGenerator.ResolveKnockoutWinner(
                    f.HomeClubId,
                    f.AwayClubId,
                    f.HomeGoals!.Value,
                    f.AwayGoals!.Value,
                    f.HomePenaltyGoals,
                    f.AwayPenaltyGoals);

                // The stage label the generator gives for 2 marks the final here, so winning it
                // means champion and losing means runner-up; any other stage reads as qualified or
                // eliminated.
                string result = f.StageLabel == CupBracketGenerator.GetStageLabel(2)
                    ? winner == clubId ? "Campeão" : "Vice-campeão"
                    : winner == clubId ? "Classificado" : "Eliminado";

                // A fixture without a stage label is shown as "Mata-mata".
                return new HistoryCupRun(f.YearLabel, f.Name, f.StageLabel ?? "Mata-mata", result);
            })
            .ToList();

        return new ClubHistory(standings, cupFixtures);
    }

    public PlayerHistory LoadPlayerHistory(string saveId, int playerId)
    {
        using CareerDbContext context = _saveGameManager.OpenDbContext(saveId);

        // Newest season first, then alphabetical by competition within a season.
        var competitions = context.PlayerSeasonStats
            .Where(s => s.PlayerId == playerId)
            .OrderByDescending(s => s.Season.SeasonNumber)
            .ThenBy(s => s.Competition.Name)
            .Select(s => new HistoryPlayerSeason(
                s.Season.YearLabel,
                s.Competition.Name,
                s.MatchesPlayed,
                s.MinutesPlayed,
                s.Goals,
                s.Assists))
            .ToList();

        // Newest first; Id breaks ties between transfers in the same round, and a missing club on
        // either side shows as "Sem clube".
        var transfers = context.TransferRecords
            .Where(t => t.PlayerId == playerId)
            .OrderByDescending(t => t.Season.SeasonNumber)
            .ThenByDescending(t => t.RoundNumber)
            .ThenByDescending(t => t.Id)
            .Select(t => new HistoryTransfer(
                t.Season.YearLabel,
                t.RoundNumber,
                t.FromClub == null ? "Sem clube" : t.FromClub.Name,
                t.ToClub == null ? "Sem clube" : t.ToClub.Name))
            .ToList();

        return new PlayerHistory(competitions, transfers);
    }

    /// <summary>
    /// Takes an already filtered and ordered query and only projects and executes it, so the
    /// caller's ordering is kept.
    /// </summary>
    private static List<HistoryStanding> ReadArchivedStandings(IQueryable<SeasonStandingsArchiveEntity> rows)
    {
        return rows.Select(row => new HistoryStanding(
                row.Club.Name,
                row.Season.YearLabel,
                row.Competition.Name,
                row.Position,
                row.Played,
                row.Wins,
                row.Draws,
                row.Losses,
                row.GoalDifference,
                row.Points))
            .ToList();
    }

    /// <summary>
    /// Web defaults use camelCase property names and case-insensitive matching when reading.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private sealed partial class SeasonRoundDisplayMap
    {
        /// <summary>
        /// Calendar rounds that hold league matches; its count sets LeagueTotalRounds.
        /// </summary>
        private readonly List<int> _leagueCalendarRounds;
        /// <summary>
        /// Calendar round to league round number.
        /// </summary>
        private readonly Dictionary<int, int> _calendarToLeagueRound;
        /// <summary>
        /// Calendar round to zero-or-one-based cup phase position, as supplied by the caller.
        /// </summary>
        private readonly Dictionary<int, int> _calendarToCupPhaseIndex;
        /// <summary>
        /// Calendar round to the cup stage label shown for it.
        /// </summary>
        private readonly Dictionary<int, string> _cupCalendarToStageLabel;

        private SeasonRoundDisplayMap(
            List<int> leagueCalendarRounds,
            Dictionary<int, int> calendarToLeagueRound,
            Dictionary<int, int> calendarToCupPhaseIndex,
            Dictionary<int, string> cupCalendarToStageLabel,
            int cupTotalPhases)
        {
            _leagueCalendarRounds = leagueCalendarRounds;
            _calendarToLeagueRound = calendarToLeagueRound;
            _calendarToCupPhaseIndex = calendarToCupPhaseIndex;
            _cupCalendarToStageLabel = cupCalendarToStageLabel;
            // Both totals are clamped to at least 1, so a season with no league rounds or no cup
            // phases still reports a total of 1.
            LeagueTotalRounds = Math.Max(1, leagueCalendarRounds.Count);
            CupTotalPhases = Math.Max(1, cupTotalPhases);
        }

        public int LeagueTotalRounds { get; }

        public int CupTotalPhases { get; }

        /// <summary>
        /// A round counts as cup if it has a stage label, or, when the season has any league
        /// rounds, if it is not one of them; with league rounds 1, 2 and 4 and no labels, round 3
        /// is a cup round, while with no league rounds only labelled rounds are.
        /// </summary>
        public bool IsCupRound(int calendarRound)
        {
            return _cupCalendarToStageLabel.ContainsKey(calendarRound)
                   || (!_calendarToLeagueRound.ContainsKey(calendarRound) && _leagueCalendarRounds.Count > 0);
        }
    }
}
