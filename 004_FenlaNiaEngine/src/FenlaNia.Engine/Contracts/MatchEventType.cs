/*
 * Enumerates match event kinds, covering kick-off, half and full time, shots, saves, penalties,
 * free kicks, corners, steals, fouls, cards, injuries, substitutions and tactical changes.
 */
namespace FenlaNia.Engine.Contracts;

public enum MatchEventType
{
    KickOff,
    HalfTime,
    FullTime,
    Goal,
    ShotOnTarget,
    ShotOffTarget,
    ShotWoodwork,
    Save,
    PenaltyAwarded,
    PenaltyScored,
    PenaltySaved,
    PenaltyReboundGoal,
    PenaltyWoodwork,
    PenaltyMissed,
    DirectFreeKick,
    Corner,
    PossessionErrorSteal,
    Foul,
    YellowCard,
    SecondYellowRedCard,
    DirectRedCard,
    Injury,
    Substitution,
    TacticalChange
}
