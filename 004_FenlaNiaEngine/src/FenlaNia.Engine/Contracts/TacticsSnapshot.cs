/*
 * Records a team's formation, its tactical settings and optional ids for set-piece takers.
 */
namespace FenlaNia.Engine.Contracts;

public sealed record SetPieceTakers(
    int? PenaltyTakerId = null,
    int? FreeKickTakerId = null,
    int? CornerTakerId = null);

public sealed record TacticsSnapshot(
    Formation Formation,
    TacticalPosture Posture = TacticalPosture.Equilibrada,
    TacticalStyle Style = TacticalStyle.Equilibrado,
    TacticalIntensity Intensity = TacticalIntensity.Normal,
    SetPieceTakers? SetPieceTakers = null)
{
    /// <summary>
    /// This always returns a non-null object. When no takers are given, every id in it is null, and
    /// a new instance is built on each read.
    /// </summary>
    public SetPieceTakers EffectiveSetPieceTakers => SetPieceTakers ?? new SetPieceTakers();
}
