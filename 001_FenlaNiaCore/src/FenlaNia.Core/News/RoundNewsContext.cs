/*
 * Gathers one round's career state, results, standings and optional finance, sacking and record
 * events as an immutable input for round news.
 */
using FenlaNia.Core.Competitions;
using FenlaNia.Core.Finance;

namespace FenlaNia.Core.News;

/// <summary>
/// The trailing parameters default to null or false, so callers can leave out the closing, prize,
/// sackings, records and player sacking when they do not apply.
/// </summary>
public sealed record RoundNewsContext(
    ulong CareerSeed,
    int SeasonNumber,
    int RoundNumber,
    int TotalRounds,
    int PlayerClubId,
    string PlayerClubName,
    IReadOnlyList<RoundMatchSummary> Matches,
    IReadOnlyList<StandingsEntry> Standings,
    MonthlyClosingResult? PlayerMonthlyClosing = null,
    long? PlayerPrizeAmount = null,
    IReadOnlyList<AiManagerSackingNewsInput>? AiSackings = null,
    IReadOnlyList<SeasonRecordNewsInput>? RecordsBroken = null,
    bool PlayerSacked = false);
