/*
 * Enumerates the play types a goal can come from, with None as the default zero value.
 */
namespace FenlaNia.Engine.Contracts;

public enum GoalOrigin
{
    None,
    CrossHeader,
    CrossVolley,
    CornerHeader,
    IndirectFreeKickHeader,
    ThroughBall,
    CounterAttack,
    LongShot,
    DirectFreeKick,
    Penalty,
    PenaltyRebound,
    PossessionErrorSteal,
    FullBackFoul,
    Corner
}
