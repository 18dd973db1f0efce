/*
 * Builds per-player season totals from match results and ranks players from those totals.
 * RecordMatch walks each player report and either adds it to the stored record or creates a new
 * one. It merges in header, free-kick and penalty goal counts that ExtractGoalOrigins tallies from
 * the match event list, keyed by player id. The three ranking methods read the same dictionary,
 * filter it, sort it and end every ordering with PlayerId, so tied players come out in a
 * repeatable order.
 */
namespace FenlaNia.Core.Competitions;

public sealed record PlayerSeasonStats(
    int PlayerId,
    string PlayerName,
    int ClubId,
    int MatchesPlayed,
    int MinutesPlayed,
    int Goals,
    int HeaderGoals,
    int FreeKickGoals,
    int PenaltyGoals,
    int Assists,
    int ShotsOnTarget,
    int Saves,
    int YellowCards,
    int RedCards,
    double RatingSum,
    int RatedMatchesCount,
    int ManOfTheMatchAwards)
{
    /// <summary>
    /// Returns zero when there are no rated matches, which avoids dividing by zero; for example, a
    /// RatingSum of 21.0 over 3 rated matches gives 7.0.
    /// </summary>
    public double AverageRating => RatedMatchesCount > 0 ? RatingSum / RatedMatchesCount : 0;
}

public sealed class SeasonStatsAggregator
{
    /// <summary>
    /// Holds one immutable record per player id; each recorded match replaces the whole record
    /// rather than changing it in place.
    /// </summary>
    private readonly Dictionary<int, PlayerSeasonStats> _stats = new();

    public IReadOnlyDictionary<int, PlayerSeasonStats> AllStats => _stats;

    public PlayerSeasonStats? GetPlayerStats(int playerId)
        => _stats.GetValueOrDefault(playerId);

    public void RecordMatch(int homeClubId, int awayClubId, FenlaNia.Engine.Contracts.MatchResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        var goalOriginsByPlayer = ExtractGoalOrigins(result);

        foreach (var report in result.PlayerReports)
        {
            var clubId = report.Side == FenlaNia.Engine.Contracts.TeamSide.Home ? homeClubId : awayClubId;
            // A report counts as an appearance only with positive minutes, so a zero-minute report
            // adds no match, rating or rated-match count.
            var played = report.MinutesPlayed > 0 ? 1 : 0;
            // A player with no scored goal events keeps the default (0, 0, 0) tuple, so the origin
            // additions below add nothing.
            goalOriginsByPlayer.TryGetValue(report.PlayerId, out var origins);

            if (_stats.TryGetValue(report.PlayerId, out var existing))
            {
                // Name and club are overwritten with this match's values, so ClubId follows the
                // most recently recorded match while every count is summed.
                _stats[report.PlayerId] = existing with
                {
                    PlayerName = report.Name,
                    ClubId = clubId,
                    MatchesPlayed = existing.MatchesPlayed + played,
                    MinutesPlayed = existing.MinutesPlayed + report.MinutesPlayed,
                    Goals = existing.Goals + report.Goals,
                    HeaderGoals = existing.HeaderGoals + origins.Header,
                    FreeKickGoals = existing.FreeKickGoals + origins.FreeKick,
                    PenaltyGoals = existing.PenaltyGoals + origins.Penalty,
                    Assists = existing.Assists + report.Assists,
                    ShotsOnTarget = existing.ShotsOnTarget + report.ShotsOnTarget,
                    Saves = existing.Saves + report.Saves,
                    YellowCards = existing.YellowCards + report.YellowCards,
                    RedCards = existing.RedCards + (report.RedCard ? 1 : 0),
                    RatingSum = existing.RatingSum + (played > 0 ? report.Rating : 0),
                    RatedMatchesCount = existing.RatedMatchesCount + played,
                    ManOfTheMatchAwards = existing.ManOfTheMatchAwards + (report.IsManOfTheMatch ? 1 : 0),
                };
                // Skips the creation branch below, which handles only a player's first report.
                continue;
            }

            _stats[report.PlayerId] = new PlayerSeasonStats(
                report.PlayerId,
                report.Name,
                clubId,
                played,
                report.MinutesPlayed,
                report.Goals,
                origins.Header,
                origins.FreeKick,
                origins.Penalty,
                report.Assists,
                report.ShotsOnTarget,
                report.Saves,
                report.YellowCards,
                report.RedCard ? 1 : 0,
                played > 0 ? report.Rating : 0,
                played,
                report.IsManOfTheMatch ? 1 : 0);
        }
    }

    public IReadOnlyList<PlayerSeasonStats> GetTopScorers(int count = 10)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        // Orders by goals, then assists, then fewer minutes, then rating, then id. Two 10-goal,
        // 3-assist players with 900 and 1200 minutes rank with the 900-minute player first. A
        // count of zero returns an empty list.
        return _stats.Values
            .Where(s => s.Goals > 0)
            .OrderByDescending(s => s.Goals)
            .ThenByDescending(s => s.Assists)
            .ThenBy(s => s.MinutesPlayed)
            .ThenByDescending(s => s.AverageRating)
            .ThenBy(s => s.PlayerId)
            .Take(count)
            .ToList();
    }

    public IReadOnlyList<PlayerSeasonStats> GetTopAssisters(int count = 10)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        return _stats.Values
            .Where(s => s.Assists > 0)
            .OrderByDescending(s => s.Assists)
            .ThenByDescending(s => s.Goals)
            .ThenByDescending(s => s.AverageRating)
            .ThenBy(s => s.PlayerId)
            .Take(count)
            .ToList();
    }

    public IReadOnlyList<PlayerSeasonStats> GetTopRatedPlayers(int count = 10, int minMatches = 1)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        ArgumentOutOfRangeException.ThrowIfNegative(minMatches);
        // Because of the filter, a minMatches of zero also lets in players with no rated matches,
        // and they sort with an average of zero.
        return _stats.Values
            .Where(s => s.RatedMatchesCount >= minMatches)
            .OrderByDescending(s => s.AverageRating)
            .ThenByDescending(s => s.MatchesPlayed)
            .ThenByDescending(s => s.Goals)
            .ThenBy(s => s.PlayerId)
            .Take(count)
            .ToList();
    }

    private static Dictionary<int, (int Header, int FreeKick, int Penalty)> ExtractGoalOrigins(
        FenlaNia.Engine.Contracts.MatchResult result)
    {
        var goalsByPlayer = new Dictionary<int, (int Header, int FreeKick, int Penalty)>();
        // Iterating a default ImmutableArray throws, so this check guards that case as well as an
        // empty list.
        if (result.Events.IsDefaultOrEmpty)
        {
            return goalsByPlayer;
        }

        foreach (var evt in result.Events)
        {
            if (evt.PrimaryPlayerId is not int playerId)
            {
                continue;
            }

            // Shootout kicks are excluded, and only Goal or PenaltyScored events count, so origin
            // totals match goals scored in play.
            if (evt.Phase == FenlaNia.Engine.Contracts.MatchPhase.PenaltyShootout ||
                (evt.EventType != FenlaNia.Engine.Contracts.MatchEventType.Goal &&
                evt.EventType != FenlaNia.Engine.Contracts.MatchEventType.PenaltyScored))
            {
                continue;
            }

            // The tuple is a value type, so this copy is changed and then written back below;
            // without the write-back, the increments would be lost.
            goalsByPlayer.TryGetValue(playerId, out var origins);
            // Origins not listed here leave the tuple unchanged, so those goals count toward Goals
            // only and add to none of the three origin totals.
            switch (evt.GoalOrigin)
            {
                case FenlaNia.Engine.Contracts.GoalOrigin.CrossHeader:
                case FenlaNia.Engine.Contracts.GoalOrigin.CornerHeader:
                case FenlaNia.Engine.Contracts.GoalOrigin.IndirectFreeKickHeader:
                    origins.Header++;
                    break;
                case FenlaNia.Engine.Contracts.GoalOrigin.DirectFreeKick:
                    origins.FreeKick++;
                    break;
                case FenlaNia.Engine.Contracts.GoalOrigin.Penalty:
                    origins.Penalty++;
                    break;
            }

            goalsByPlayer[playerId] = origins;
        }

        return goalsByPlayer;
    }
}
