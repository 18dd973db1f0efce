/*
 * Enumerates in-match commands: substitutions, tactic changes, set-piece taker changes and
 * position swaps.
 */
namespace FenlaNia.Engine.Contracts;

public enum MatchCommandType
{
    Substitute,
    ChangeFormation,
    ChangePosture,
    ChangeStyle,
    ChangeIntensity,
    ChangeSetPieceTakers,
    SwapPositions
}
