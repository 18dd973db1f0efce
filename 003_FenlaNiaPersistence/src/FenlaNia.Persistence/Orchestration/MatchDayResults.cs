using System.Collections.Generic;
using System.Linq;
using FenlaNia.Core;
using FenlaNia.Core.Finance;
using FenlaNia.Core.Market;
using FenlaNia.Core.News;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Persistence.Orchestration;

/// <summary>
/// The team's lineup: formation, style, posture and the starters.
/// </summary>
public sealed record FixtureLineup(Formation Formation, TacticalStyle Style, TacticalPosture Posture, int[] StarterIds)
{
    /// <summary>Builds the lineup a <see cref="TeamSetup"/> stands on.</summary>
    public static FixtureLineup FromSetup(TeamSetup team)
        => new(team.Tactics.Formation, team.Tactics.Style, team.Tactics.Posture,
            team.Starters.Select(player => player.PlayerId).ToArray());
}

/// <summary>
/// The outcome of one fixture of the round.
/// </summary>
public sealed record RoundFixtureOutcome(int FixtureId, int HomeClubId, string HomeClubName, int AwayClubId,
    string AwayClubName, int HomeGoals, int AwayGoals, int Attendance, long TicketRevenue, bool IsDerby,
    int? ManOfTheMatchPlayerId);

/// <summary>
/// The result of advancing one round.
/// </summary>
public sealed record MatchDayResult(int SeasonNumber, int RoundNumber, int NextRoundNumber, CareerPhase PhaseAfterRound,
    bool WasMonthlyClosing, double? MonthlyClosingFactor, bool WasSeasonFinalRound, IReadOnlyList<RoundFixtureOutcome> Fixtures,
    IReadOnlyList<MonthlyClosingResult> MonthlyClosings, IReadOnlyDictionary<int, long> SeasonPrizes, IReadOnlyList<NewsDraft> GeneratedNews,
    IReadOnlyList<ExecutedTransferRecord> AiTransfers = null);
