/*
 * Enumerates four career phases: pre-season, in-season, season transition and finished.
 */
namespace FenlaNia.Core;

public enum CareerPhase
{
    PreSeason,
    InSeason,
    SeasonTransition,
    Finished,
}
