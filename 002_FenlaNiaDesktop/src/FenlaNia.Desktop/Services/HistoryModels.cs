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

public sealed record ClubVisualIdentity(
    int ClubId,
    string Name,
    string ShortName,
    string Abbreviation,
    string PrimaryColor,
    string SecondaryColor,
    string? CrestFile);
