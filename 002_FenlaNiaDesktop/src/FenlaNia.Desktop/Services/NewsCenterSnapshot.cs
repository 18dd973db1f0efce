/*
 * An immutable record carries a career's news headlines, unread count and round position; the cup
 * fields default to false and null.
 */
namespace FenlaNia.Desktop.Services;

public sealed record NewsCenterSnapshot(
    ActiveCareerContext Context,
    string SeasonYearLabel,
    int CurrentRound,
    int TotalRounds,
    int UnreadCount,
    IReadOnlyList<NewsHeadlineSnapshot> Items,
    bool IsCurrentRoundCup = false,
    string? CurrentCupStageLabel = null);
