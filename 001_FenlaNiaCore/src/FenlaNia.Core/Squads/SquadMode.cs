/*
 * Enumerates the two squad modes, real and fictional.
 */
namespace FenlaNia.Core.Squads;

public enum SquadMode
{
    /// <summary>
    /// Real is zero, so an unset SquadMode defaults to it.
    /// </summary>
    Real,
    Fictional,
}
