using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Calculations;

/// <summary>
/// Notas gerais agregadas por setor (Goleiro, Defesa, Meio, Ataque) com mesma escala 0-100
/// de <see cref="SectorStrengths"/>.
/// </summary>
public sealed record EffectiveTeamRatings(
    double Goalkeeper,
    double Defense,
    double DefenseVsThroughBallAndCounter,
    double Midfield,
    double Attack,
    double ThroughBallWeightMultiplier,
    double WingPlayWeightMultiplier,
    double SetPieceWeightMultiplier,
    double CounterAttackWeightMultiplier,
    double CounterAttackConcededMultiplier,
    double StealOnBuildupMultiplier,
    double FatigueMultiplier,
    double FoulRateMultiplier,
    double CardRateMultiplier,
    double EmotionalVariance);
