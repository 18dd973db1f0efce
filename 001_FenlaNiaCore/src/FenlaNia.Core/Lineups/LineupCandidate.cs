/*
 * Describes a lineup pick, defaulting to fit: full energy, middling morale, no suspension, injury
 * or retirement.
 */
using FenlaNia.Core.Squads;

namespace FenlaNia.Core.Lineups;

public sealed record LineupCandidate(
    int PlayerId,
    string Name,
    Position PrimaryPosition,
    Position? SecondaryPosition,
    int Overall,
    double Energy = 100,
    double Morale = 50,
    int SuspendedRounds = 0,
    int InjuryRounds = 0,
    bool IsRetired = false)
{
    /// <summary>
    /// Counts of zero or below both mean cleared, so InjuryRounds 1 makes a candidate unavailable
    /// while -1 does not.
    /// </summary>
    public bool IsAvailable => SuspendedRounds <= 0 && InjuryRounds <= 0 && !IsRetired;

    /// <summary>
    /// Copies id, name, position and overall from the player; secondary position and condition come
    /// only from the arguments.
    /// </summary>
    public static LineupCandidate FromPlayer(Player player, Position? secondaryPosition = null, double energy = 100, double morale = 50, int suspendedRounds = 0, int injuryRounds = 0, bool isRetired = false)
    {
        ArgumentNullException.ThrowIfNull(player);
        return new LineupCandidate(player.Id, player.Name, player.Position, secondaryPosition, player.Overall, energy, morale, suspendedRounds, injuryRounds, isRetired);
    }
}
