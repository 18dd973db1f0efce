using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Calculations;

/// <summary>
/// Forças ponderadas de cada setor tático e sinais de adequação da formação aos jogadores presentes.
/// </summary>
public sealed record SectorStrengths(
    double Goalkeeper,
    double Defense,
    double Midfield,
    double Attack,
    bool HasActiveVolante,
    bool HasActiveMeia,
    int ActivePlayerCount,
    int SentOffCount,
    double AverageAttackSpeed);

/// <summary>
/// Calcula o peso de cada slot de posição nos setores táticos e agrega forças ponderadas de um elenco.
/// </summary>
public static class SectorStrengthCalculator
{
    /// <summary>
    /// Peso de uma posição no setor de defesa.
    /// </summary>
    public static double GetDefenseWeight(PlayerPosition position) => position switch
    {
        PlayerPosition.ZAG => 1.0,
        PlayerPosition.LD or PlayerPosition.LE => 0.7,
        PlayerPosition.VOL => 0.6,
        _ => 0.0,
    };

    /// <summary>
    /// Peso de uma posição no setor de meio-campo.
    /// </summary>
    public static double GetMidfieldWeight(PlayerPosition position) => position switch
    {
        PlayerPosition.MEI => 1.0,
        PlayerPosition.VOL => 0.8,
        PlayerPosition.LD or PlayerPosition.LE => 0.4,
        PlayerPosition.PON => 0.4,
        _ => 0.0,
    };

    /// <summary>
    /// Peso de uma posição no setor de ataque.
    /// </summary>
    public static double GetAttackWeight(PlayerPosition position) => position switch
    {
        PlayerPosition.CA => 1.0,
        PlayerPosition.PON => 0.85,
        PlayerPosition.MEI => 0.6,
        _ => 0.0,
    };

    /// <summary>
    /// Calcula as forças ponderadas por setor para o elenco em campo.
    /// </summary>
    /// <param name="lineup">Estado em campo dos jogadores usados na partida.</param>
    /// <param name="formation">Esquema tático com lista de posições ocupadas.</param>
    /// <param name="balance">Configuração de balanço; quando <see langword="null"/>, usa <see cref="BalanceConfig.Default"/>.</param>
    public static SectorStrengths Calculate(
        IReadOnlyList<PitchPlayerState> lineup,
        Formation formation,
        BalanceConfig? balance = null)
    {
        ArgumentNullException.ThrowIfNull(lineup);
        var config = balance ?? BalanceConfig.Default;

        var positions = FormationDefinition.GetSlots(formation);
        double goalkeeperWeight = 0.0;
        double formationDefenseWeight = 0.0;
        double formationMidfieldWeight = 0.0;
        double formationAttackWeight = 0.0;

        foreach (var position in positions)
        {
            if (position == PlayerPosition.GOL)
            {
                goalkeeperWeight += 1.0;
            }

            formationDefenseWeight += GetDefenseWeight(position);
            formationMidfieldWeight += GetMidfieldWeight(position);
            formationAttackWeight += GetAttackWeight(position);
        }

        double defenseSum = 0.0;
        double defenseDenom = 0.0;
        double midfieldSum = 0.0;
        double midfieldDenom = 0.0;
        double attackSum = 0.0;
        double attackDenom = 0.0;
        double goalkeeperSum = 0.0;
        double goalkeeperDenom = 0.0;
        bool hasVolante = false;
        bool hasMeia = false;
        int activePlayerCount = 0;
        int sentOffCount = 0;
        double mfSpeedSum = 0.0;
        int mfCount = 0;
        double attackSpeedFallbackSum = 0.0;
        int attackCount = 0;

        foreach (var entry in lineup)
        {
            ArgumentNullException.ThrowIfNull(entry);

            if (entry.IsSentOff)
            {
                sentOffCount++;
                continue;
            }

            activePlayerCount++;

            var position = entry.SlotPosition;
            var effectiveScore = PlayerPerformanceCalculator.CalculateEffectivePerformance(entry, config);

            if (position == PlayerPosition.GOL)
            {
                goalkeeperSum += effectiveScore;
                goalkeeperDenom += 1.0;
            }

            double defenseWeight = GetDefenseWeight(position);
            if (defenseWeight > 0)
            {
                defenseSum += effectiveScore * defenseWeight;
                defenseDenom += defenseWeight;
            }

            double midfieldWeight = GetMidfieldWeight(position);
            if (midfieldWeight > 0)
            {
                midfieldSum += effectiveScore * midfieldWeight;
                midfieldDenom += midfieldWeight;
            }

            double attackWeight = GetAttackWeight(position);
            if (attackWeight > 0)
            {
                attackSum += effectiveScore * attackWeight;
                attackDenom += attackWeight;
            }

            if (position == PlayerPosition.VOL)
            {
                hasVolante = true;
            }
            else if (position == PlayerPosition.MEI)
            {
                hasMeia = true;
                attackSpeedFallbackSum += entry.Player.Attributes.Velocidade;
                attackCount++;
            }

            if (position is PlayerPosition.PON or PlayerPosition.CA)
            {
                mfSpeedSum += entry.Player.Attributes.Velocidade;
                mfCount++;
            }
        }

        double denom = Math.Max(goalkeeperWeight, goalkeeperDenom);
        double defenseDenomFinal = Math.Max(formationDefenseWeight, defenseDenom);
        double midfieldDenomFinal = Math.Max(formationMidfieldWeight, midfieldDenom);
        double attackDenomFinal = Math.Max(formationAttackWeight, attackDenom);

        double averageAttackSpeed = mfCount > 0
            ? mfSpeedSum / mfCount
            : (attackCount > 0 ? attackSpeedFallbackSum / attackCount : 50.0);

        return new(
            Goalkeeper: denom > 0 ? goalkeeperSum / denom : 0.0,
            Defense: defenseDenomFinal > 0 ? defenseSum / defenseDenomFinal : 0.0,
            Midfield: midfieldDenomFinal > 0 ? midfieldSum / midfieldDenomFinal : 0.0,
            Attack: attackDenomFinal > 0 ? attackSum / attackDenomFinal : 0.0,
            HasActiveVolante: hasVolante,
            HasActiveMeia: hasMeia,
            ActivePlayerCount: activePlayerCount,
            SentOffCount: sentOffCount,
            AverageAttackSpeed: averageAttackSpeed);
    }

    /// <summary>
    /// Calcula forças a partir dos titulares do time e da formação de sua tática.
    /// </summary>
    public static SectorStrengths Calculate(
        TeamSetup team,
        BalanceConfig? balance = null)
    {
        ArgumentNullException.ThrowIfNull(team);

        var lineup = team.Starters
            .Select(PitchPlayerState.FromSnapshot)
            .ToArray();

        return Calculate(lineup, team.Tactics.Formation, balance);
    }
}
