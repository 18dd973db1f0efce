/*
 * Immutable records describing each team before a match (standing, formation, line strengths,
 * recent form, starters, bench) and the starters missing through injury or suspension, with a
 * display reason label.
 */
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.Services;

public sealed record PreMatchTeamSnapshot(
    ClubVisualIdentity Club,
    bool IsPlayerClub,
    bool IsHome,
    int? LeaguePosition,
    int? LeaguePoints,
    int LeaguePlayed,
    string LeagueLabel,
    Formation Formation,
    string FormationLabel,
    double AverageOverall,
    int DefenseStrength,
    int MidfieldStrength,
    int AttackStrength,
    IReadOnlyList<PreMatchRecentFormEntry> RecentForm,
    IReadOnlyList<PreMatchPlayerEntry> Starters,
    IReadOnlyList<PreMatchPlayerEntry> Bench);

public sealed record UnavailableStarterSnapshot(
    int PlayerId,
    string Name,
    int InjuryRounds,
    int SuspendedRounds)
{
    public string ReasonLabel
    {
        get
        {
            var injury = InjuryRounds > 0;
            var suspension = SuspendedRounds > 0;
            if (injury && suspension)
            {
                return $"lesionado ({InjuryRounds} {Plural(InjuryRounds)}) e suspenso ({SuspendedRounds} {Plural(SuspendedRounds)})";
            }

            // When neither count is positive, the suspension text is still returned; for example,
            // 0 and 0 gives "suspenso (0 rodadas)".
            return injury
                ? $"lesionado ({InjuryRounds} {Plural(InjuryRounds)})"
                : $"suspenso ({SuspendedRounds} {Plural(SuspendedRounds)})";
        }
    }

    /// <summary>
    /// Only exactly 1 takes the singular, so 0 or 3 rounds both read "rodadas".
    /// </summary>
    private static string Plural(int rounds) => rounds == 1 ? "rodada" : "rodadas";
}

/// <summary>
/// Pairs two lists of unavailable starters: those in the saved lineup and those still out after the
/// automatic lineup.
/// </summary>
public sealed record StarterAvailabilitySnapshot(
    IReadOnlyList<UnavailableStarterSnapshot> SavedStarters,
    IReadOnlyList<UnavailableStarterSnapshot> StillUnavailableAfterAutoLineup);
