/*
 * Translates a season's calendar round numbers into display values: league round ordinals, cup
 * phase indexes, cup stage labels and a short news badge. Build reads the season's fixtures once
 * and numbers the distinct league rounds in order. When a cup with at least two teams and some
 * league rounds exist, it places cup phases using SeasonCalendarBuilder's plan. Cup rounds found
 * in fixtures but not in that plan are appended as extra phases. The lookups estimate a value for
 * rounds missing from these maps.
 */
using Microsoft.EntityFrameworkCore;
using FenlaNia.Core;
using FenlaNia.Core.Competitions;
using FenlaNia.Persistence;

namespace FenlaNia.Desktop.Services;

public sealed partial class CareerSessionService
{
    private sealed partial class SeasonRoundDisplayMap
    {
        /// <summary>
        /// For a round not in the map, with no league rounds the result is clamped to 1..38;
        /// otherwise it is the count of earlier league rounds plus one. For example, league rounds
        /// {2,4,6} and round 5 give 2+1=3, clamped to LeagueTotalRounds.
        /// </summary>
        public int ToLeagueRound(int calendarRound)
            => _calendarToLeagueRound.TryGetValue(calendarRound, out var league)
                ? league
                : _leagueCalendarRounds.Count == 0
                    ? Math.Clamp(calendarRound, 1, 38)
                    : Math.Clamp(
                        _leagueCalendarRounds.Count(r => r < calendarRound) + 1,
                        1,
                        LeagueTotalRounds);

        /// <summary>
        /// An unknown round falls back to the number of labelled cup rounds, and never less than 1.
        /// </summary>
        public int ToCupPhaseIndex(int calendarRound)
            => _calendarToCupPhaseIndex.TryGetValue(calendarRound, out var index) ? index : Math.Max(1, _cupCalendarToStageLabel.Count);

        public string? GetCupStageLabel(int calendarRound)
            => _cupCalendarToStageLabel.TryGetValue(calendarRound, out var label) ? label : null;

        /// <summary>
        /// A league round wins over a cup stage. A round in neither map gets the estimated league
        /// ordinal.
        /// </summary>
        public string FormatNewsRoundBadge(int calendarRound)
        {
            if (_calendarToLeagueRound.TryGetValue(calendarRound, out var league))
                return $"R{league}";

            return _cupCalendarToStageLabel.TryGetValue(calendarRound, out var stage)
                ? stage
                : $"R{ToLeagueRound(calendarRound)}";
        }

        public static SeasonRoundDisplayMap Build(CareerDbContext db, int seasonId)
        {
            var fixtures = db.Fixtures.AsNoTracking()
                .Where(f => f.SeasonId == seasonId && f.Competition != null)
                .Select(f => new
                {
                    f.RoundNumber,
                    CompetitionType = f.Competition!.Type,
                    f.StageLabel
                })
                .ToList();

            var leagueCalendarRounds = fixtures
                .Where(r => r.CompetitionType == CompetitionType.League)
                .Select(r => r.RoundNumber)
                .Distinct()
                .OrderBy(r => r)
                .ToList();

            // Calendar rounds become 1-based ordinals, so {3,5,9} map to 1, 2 and 3.
            var calendarToLeague = new Dictionary<int, int>(leagueCalendarRounds.Count);
            for (var i = 0; i < leagueCalendarRounds.Count; i++)
                calendarToLeague[leagueCalendarRounds[i]] = i + 1;

            // This query does not filter by season. It takes the first cup competition's team
            // count, which is 0 when there is no cup, and that skips the plan.
            var teamSize = db.Competitions.AsNoTracking()
                .Where(c => c.Type == CompetitionType.Cup)
                .Select(c => c.TeamsCount)
                .FirstOrDefault();

            var cupCalendarToStage = new Dictionary<int, string>();
            var calendarToCupPhase = new Dictionary<int, int>();
            var cupPhaseCount = 0;

            if (teamSize >= 2 && leagueCalendarRounds.Count > 0)
            {
                var plan = SeasonCalendarBuilder.Build(leagueCalendarRounds.Count, teamSize);
                cupPhaseCount = plan.CupRoundsCount;
                for (var i = 0; i < plan.CupCalendarRounds.Count; i++)
                {
                    var calRound = plan.CupCalendarRounds[i];
                    calendarToCupPhase[calRound] = i + 1;
                    var label = fixtures
                        .Where(r => r.CompetitionType == CompetitionType.Cup && r.RoundNumber == calRound
                            && !string.IsNullOrWhiteSpace(r.StageLabel))
                        .Select(r => r.StageLabel)
                        .FirstOrDefault();
                    // Each phase halves the bracket: 16 teams give 16, 8, 4, 2, and the size never
                    // drops below 2. It is used only when no fixture in that round has a stage
                    // label.
                    var bracketSize = Math.Max(2, teamSize >> i);
                    cupCalendarToStage[calRound] = label ?? CupBracketGenerator.GetStageLabel(bracketSize);
                }
            }

            // Phase numbers here continue after the plan's count. The label comes from the
            // fixtures, or else "Fase n".
            foreach (var group in fixtures
                .Where(r => r.CompetitionType == CompetitionType.Cup && !cupCalendarToStage.ContainsKey(r.RoundNumber))
                .GroupBy(r => r.RoundNumber)
                .OrderBy(g => g.Key))
            {
                cupPhaseCount++;
                calendarToCupPhase[group.Key] = cupPhaseCount;
                var stageLabel = group.Select(x => x.StageLabel).FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
                cupCalendarToStage[group.Key] = stageLabel ?? $"Fase {cupPhaseCount}";
            }

            return new SeasonRoundDisplayMap(leagueCalendarRounds, calendarToLeague, calendarToCupPhase, cupCalendarToStage, cupPhaseCount);
        }
    }
}
