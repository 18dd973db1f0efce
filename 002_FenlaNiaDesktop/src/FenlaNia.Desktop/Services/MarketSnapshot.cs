/*
 * Two immutable records carry market data for display. MarketSnapshot gathers the player club's
 * balance, squad limits, transfer window state, difficulty and season, plus three read-only lists
 * of rows. LeagueTransferSnapshot is the item type of the league transfers list.
 */
using FenlaNia.Core;
using FenlaNia.Core.Market;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Read-only snapshot of the transfer market state surfaced on the Mercado screen.
/// </summary>
public sealed record MarketSnapshot(
    ActiveCareerContext Context,
    int PlayerClubId,
    string PlayerClubShortName,
    long Balance,
    int SquadCount,
    int MaxSquadSize,
    int MinSquadSize,
    int GoalkeeperCount,
    TransferWindowStatus WindowStatus,
    TransferWindowStatusKind WindowKind,
    string WindowBadgeText,
    string WindowDetailText,
    DifficultyLevel Difficulty,
    int CurrentSeasonNumber,
    IReadOnlyList<MarketPlayerRowSnapshot> AvailablePlayers,
    IReadOnlyList<IncomingOfferSnapshot> IncomingOffers,
    IReadOnlyList<LeagueTransferSnapshot> LeagueTransfers);

/// <summary>
/// Each club id is nullable, so either side of a transfer can lack an id while its name and
/// abbreviation strings are still required. Kind defaults to Permanent when a caller omits it.
/// </summary>
public sealed record LeagueTransferSnapshot(
    int Id,
    int RoundNumber,
    int PlayerId,
    string PlayerName,
    Position Position,
    int Overall,
    int? FromClubId,
    string FromClubName,
    string FromClubAbbreviation,
    int? ToClubId,
    string ToClubName,
    string ToClubAbbreviation,
    long Fee,
    long MonthlySalary,
    bool InvolvesPlayerClub,
    TransferKind Kind = TransferKind.Permanent);
