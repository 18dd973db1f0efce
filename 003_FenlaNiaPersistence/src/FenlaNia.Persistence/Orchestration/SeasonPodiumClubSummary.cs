/*
 * Immutable standings row for one club: position, points, results, goal difference, display
 * colours, crest file and IsPlayerClub flag.
 */
namespace FenlaNia.Persistence.Orchestration;

public sealed record SeasonPodiumClubSummary(
    int Position,
    int ClubId,
    string ClubName,
    string ClubShortName,
    string ClubAbbreviation,
    string PrimaryColor,
    string SecondaryColor,
    string CrestFile,
    int Points,
    int Wins,
    int Draws,
    int Losses,
    int GoalDifference,
    bool IsPlayerClub);
