/*
 * Enumerates match phases, from pre-match through both halves, a shootout and full time.
 */
namespace FenlaNia.Engine.Contracts;

public enum MatchPhase
{
    PreMatch,
    FirstHalf,
    HalfTime,
    SecondHalf,
    PenaltyShootout,
    FullTime
}
