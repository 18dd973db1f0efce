using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Calculations;

/// <summary>
/// Camada 4: Desgaste Físico NÃO aditivo.
/// </summary>
public static class FatigueCalculator
{
    /// <summary>
    /// Calcula o fator de resistência baseado na resistência do jogador.
    /// Usa interpolação linear com pontos de referência.
    /// </summary>
    public static double CalculateResistanceFactor(int resistencia, BalanceConfig? balance = null)
    {
        var b = balance ?? BalanceConfig.Default;
        var span = b.FatigueResistanceHigh - b.FatigueResistanceReference;
        double factor = 1 - b.FatigueResistanceHighReduction * ((resistencia - b.FatigueResistanceReference) / span);
        return Math.Clamp(factor, b.MinFatigueResistanceFactor, b.MaxFatigueResistanceFactor);
    }

    /// <summary>
    /// Calcula o multiplicador tático de desgaste.
    /// </summary>
    public static double CalculateTacticalFatigueMultiplier(
        TacticalStyle style,
        TacticalIntensity intensity,
        BalanceConfig? balance = null)
    {
        var b = balance ?? BalanceConfig.Default;
        double multiplier = 1.0;

        // Pressão alta
        if (style == TacticalStyle.PressaoAlta)
            multiplier *= b.HighPressFatigueMultiplier;

        // Intensidade
        multiplier *= intensity switch
        {
            TacticalIntensity.Conservadora => b.ConservativeFatigueMultiplier,
            TacticalIntensity.Normal => 1.0,
            TacticalIntensity.Intensa => b.IntenseFatigueMultiplier,
            _ => throw new ArgumentOutOfRangeException(nameof(intensity), intensity, "Intensidade inválida.")
        };

        return multiplier;
    }

    /// <summary>
    /// Calcula o consumo de energia por minuto.
    /// </summary>
    public static double CalculateEnergyDrainPerMinute(
        int resistencia,
        TacticalStyle style,
        TacticalIntensity intensity,
        BalanceConfig? balance = null)
    {
        var b = balance ?? BalanceConfig.Default;
        double resistanceFactor = CalculateResistanceFactor(resistencia, b);
        double tacticalMultiplier = CalculateTacticalFatigueMultiplier(style, intensity, b);

        return b.BaseFatiguePerMinute * resistanceFactor * tacticalMultiplier;
    }

    /// <summary>
    /// Aplica o desgaste de um minuto à energia atual do jogador (nunca negativo).
    /// </summary>
    public static double ApplyMinuteFatigue(
        double currentEnergy,
        int resistencia,
        TacticalStyle style,
        TacticalIntensity intensity,
        BalanceConfig? balance = null)
    {
        double drain = CalculateEnergyDrainPerMinute(resistencia, style, intensity, balance);
        return Math.Clamp(currentEnergy - drain, 0.0, 100.0);
    }
}
