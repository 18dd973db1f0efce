/*
 * Immutable record holding a board-confidence result: the new score, its change, a status label
 * and three boolean flags.
 */
namespace FenlaNia.Core.Seasons;

public sealed record BoardConfidenceEvaluation(
    int NewConfidence,
    int ConfidenceDelta,
    string StatusLabel,
    bool IsMeetingObjective,
    bool SackingRisk,
    bool ShouldSack);
