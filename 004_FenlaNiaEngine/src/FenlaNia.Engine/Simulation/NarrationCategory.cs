/*
 * Lists the narration categories the simulation can emit, grouped by event kind: match phases,
 * goals by play type, aerial claims, saves, woodwork, misses, set-piece setups, penalties, fouls,
 * cards and injuries.
 */
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Random;

namespace FenlaNia.Engine.Simulation;

/// <summary>
/// Categoria de narração (uma frase escolhida de um pool é atribuída por evento).
/// </summary>
internal enum NarrationCategory
{
    /// <summary>
    /// Values are implicit, counting from zero in declaration order, so inserting or reordering
    /// members renumbers every later one.
    /// </summary>
    KickOff,
    HalfTime,
    FullTimeDraw,
    FullTimeWin,
    FullTimeAfterShootout,
    /// <summary>
    /// Most goal plays come in Assist and Solo pairs; direct free kick, possession-error steal and
    /// generic goals have one category each.
    /// </summary>
    GoalCrossHeaderAssist,
    GoalCrossHeaderSolo,
    GoalCrossVolleyAssist,
    GoalCrossVolleySolo,
    GoalCornerHeaderAssist,
    GoalCornerHeaderSolo,
    GoalIndirectFreeKickHeaderAssist,
    GoalIndirectFreeKickHeaderSolo,
    GoalThroughBallAssist,
    GoalThroughBallSolo,
    GoalCounterAttackAssist,
    GoalCounterAttackSolo,
    GoalLongShotAssist,
    GoalLongShotSolo,
    GoalDirectFreeKick,
    GoalPossessionErrorSteal,
    GoalGeneric,
    AerialClaimCorner,
    AerialClaimIndirectFreeKick,
    AerialClaimCross,
    SaveHard,
    SaveLongShot,
    SaveDirectFreeKick,
    SaveHeader,
    SaveGeneral,
    WoodworkDirectFreeKick,
    WoodworkLongShot,
    WoodworkHeader,
    WoodworkGeneral,
    ShotOffTargetHeader,
    ShotOffTargetDirectFreeKick,
    ShotOffTargetLongShot,
    ShotOffTargetGeneral,
    BuildupErrorSteal,
    DirectFreeKickSetup,
    CornerSetup,
    PenaltyAwarded,
    /// <summary>
    /// Only scored and saved penalties split regular time from the shootout.
    /// </summary>
    PenaltyScoredRegular,
    PenaltyScoredShootout,
    PenaltySavedRegular,
    PenaltySavedShootout,
    PenaltyReboundGoal,
    PenaltyWoodwork,
    PenaltyMissed,
    FoulLateral,
    FoulMidfield,
    YellowCard,
    SecondYellowRedCard,
    DirectRedCard,
    InjuryLight,
    InjuryMedium,
    InjurySevere
}
