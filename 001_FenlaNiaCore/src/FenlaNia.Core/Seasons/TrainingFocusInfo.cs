/*
 * Holds the display text and numeric effects of one weekly training focus.
 */
namespace FenlaNia.Core.Seasons;

public sealed record TrainingFocusInfo(
    WeeklyTrainingFocus Focus,
    string Label,
    string ShortEffect,
    double EnergyRecoveryDelta,
    int TrainingPointsPerRound,
    string AttributeSummary);
