/*
 * Immutable record types carry career history data: ClubHistory, PlayerHistory and
 * CareerHistoryIndex each bundle read-only lists of the smaller records declared below. Records
 * compare by value, but list members compare by reference, so two instances holding equal-content
 * lists are unequal.
 */
namespace FenlaNia.Desktop.Services;

public sealed record ClubHistory(
    IReadOnlyList<HistoryStanding> Standings,
    IReadOnlyList<HistoryCupRun> CupRuns);

public sealed record PlayerHistory(
    IReadOnlyList<HistoryPlayerSeason> Seasons,
    IReadOnlyList<HistoryTransfer> Transfers);

public sealed record HistoryTransfer(string Year, int Round, string Origin, string Destination);

public sealed record HistoryCupRun(string Year, string Competition, string Stage, string Result);

public sealed record CareerHistoryIndex(
    IReadOnlyList<HistoryEdition> Editions,
    IReadOnlyList<HistoryTrophy> Champions,
    IReadOnlyList<HistoryClub> Clubs,
    IReadOnlyList<HistoryPlayer> Players);

public sealed record HistoryEdition(int SeasonId, int CompetitionId, string Label);

public sealed record HistoryTrophy(int ClubId, string ClubName, string Title, string Year);

public sealed record HistoryClub(int Id, string Name);

public sealed record HistoryPlayer(int Id, string Name, string Position, string Status);

public sealed record HistoryPlayerSeason(string Year, string Competition, int Games, int Minutes, int Goals, int Assists);

/// <summary>
/// GoalDifference is a signed int and can be negative.
/// </summary>
public sealed record HistoryStanding(
    string ClubName,
    string Year,
    string Competition,
    int Position,
    int Played,
    int Won,
    int Drawn,
    int Lost,
    int GoalDifference,
    int Points);

/// <summary>
/// CrestFile is nullable, so a club may carry no crest, and readers must handle null.
/// </summary>
public sealed record ClubVisualIdentity(
    int ClubId,
    string Name,
    string ShortName,
    string Abbreviation,
    string PrimaryColor,
    string SecondaryColor,
    string? CrestFile);
