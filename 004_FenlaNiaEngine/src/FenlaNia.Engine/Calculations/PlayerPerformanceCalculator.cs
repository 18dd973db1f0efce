/*
 * Computes how well a player performs in an assigned position as the product of four parts: a
 * weighted attribute rating for that position, a factor for how far the position is from the
 * player's own positions, an energy factor and a morale factor. Each method takes an optional
 * BalanceConfig and falls back to BalanceConfig.Default when it is null, and the methods pass the
 * same config down to the helpers they call.
 */
using System;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Calculations;

public static class PlayerPerformanceCalculator
{
    /// <summary>
    /// Scales height linearly over the configured span and clamps it to 0–100, so heights below
    /// HeightMinCm give 0 and heights beyond the minimum plus the span give 100.
    /// </summary>
    public static double CalculateNormalizedHeight(int heightCm, BalanceConfig? balance = null)
    {
        var cfg = balance ?? BalanceConfig.Default;
        return Math.Clamp((heightCm - cfg.HeightMinCm) / cfg.HeightSpanCm * 100.0, 0, 100);
    }

    /// <summary>
    /// Mixes normalized height with the forca attribute clamped to 0–100, using the two configured
    /// aerial weights.
    /// </summary>
    public static double CalculateOutfieldAerialRating(int heightCm, int forca, BalanceConfig? balance = null)
    {
        var cfg = balance ?? BalanceConfig.Default;
        var normalized = CalculateNormalizedHeight(heightCm, cfg);
        return cfg.AerialHeightWeight * normalized + cfg.AerialSecondaryWeight * Math.Clamp(forca, 0, 100);
    }

    /// <summary>
    /// Uses the same formula as the outfield rating, but the goleiro attribute takes the place of
    /// forca.
    /// </summary>
    public static double CalculateGoalkeeperAerialRating(int heightCm, int goleiro, BalanceConfig? balance = null)
    {
        var cfg = balance ?? BalanceConfig.Default;
        var normalized = CalculateNormalizedHeight(heightCm, cfg);
        return cfg.AerialHeightWeight * normalized + cfg.AerialSecondaryWeight * Math.Clamp(goleiro, 0, 100);
    }

    public static double CalculatePositionBaseRating(
        PlayerAttributes attributes,
        int heightCm,
        PlayerPosition evaluatedPosition,
        BalanceConfig? balance = null)
    {
        ArgumentNullException.ThrowIfNull(attributes);

        var cfg = balance ?? BalanceConfig.Default;
        var weights = PositionWeights.GetProfile(evaluatedPosition);
        var normalizedHeight = CalculateNormalizedHeight(heightCm, cfg);

        // Every attribute counts under the weights of the evaluated position, not the player's own
        // position, so the same player rates differently in each slot.
        return attributes.Velocidade * weights.Velocidade
             + attributes.Finalizacao * weights.Finalizacao
             + attributes.Passe * weights.Passe
             + attributes.Tecnica * weights.Tecnica
             + attributes.Defesa * weights.Defesa
             + attributes.Forca * weights.Forca
             + attributes.Resistencia * weights.Resistencia
             + attributes.Goleiro * weights.Goleiro
             + normalizedHeight * weights.AlturaNorm;
    }

    public static double CalculatePositionFactor(
        PlayerPosition primaryPosition,
        PlayerPosition? secondaryPosition,
        PlayerPosition assignedPosition,
        BalanceConfig? balance = null)
    {
        var cfg = balance ?? BalanceConfig.Default;

        if (assignedPosition == primaryPosition)
        {
            return cfg.PrimaryPositionFactor;
        }

        // This check runs before the secondary check, so a player whose secondary position is GOL
        // still gets the goalkeeper mismatch factor there; only an exact primary match escapes it.
        if (primaryPosition == PlayerPosition.GOL || assignedPosition == PlayerPosition.GOL)
        {
            return cfg.GoalkeeperMismatchFactor;
        }

        if (secondaryPosition.HasValue && assignedPosition == secondaryPosition.Value)
        {
            return cfg.SecondaryPositionFactor;
        }

        // Both arguments are outfield positions here, since GOL was handled above.
        if (AreNaturalNeighbors(primaryPosition, assignedPosition))
        {
            return cfg.NaturalNeighborPositionFactor;
        }

        return cfg.OutOfPositionFactor;
    }

    /// <summary>
    /// The neighbor table is symmetric (for example VOL–ZAG in both directions), so argument order
    /// does not matter, and GOL has no neighbors.
    /// </summary>
    public static bool AreNaturalNeighbors(PlayerPosition a, PlayerPosition b)
    {
        if (a == b)
        {
            return false;
        }

        return a switch
        {
            PlayerPosition.VOL => b is PlayerPosition.MEI or PlayerPosition.ZAG,
            PlayerPosition.MEI => b is PlayerPosition.VOL or PlayerPosition.PON or PlayerPosition.CA,
            PlayerPosition.ZAG => b is PlayerPosition.LD or PlayerPosition.LE or PlayerPosition.VOL,
            PlayerPosition.LD => b is PlayerPosition.ZAG or PlayerPosition.LE or PlayerPosition.PON,
            PlayerPosition.LE => b is PlayerPosition.ZAG or PlayerPosition.LD or PlayerPosition.PON,
            PlayerPosition.PON => b is PlayerPosition.LD or PlayerPosition.LE or PlayerPosition.MEI or PlayerPosition.CA,
            PlayerPosition.CA => b is PlayerPosition.MEI or PlayerPosition.PON,
            _ => false
        };
    }

    public static double CalculateEnergyFactor(double energy, BalanceConfig? balance = null)
    {
        var cfg = balance ?? BalanceConfig.Default;
        if (energy >= cfg.EnergyFullThreshold)
        {
            return 1.0;
        }

        if (energy <= cfg.EnergyMinClamp)
        {
            return cfg.EnergyMinFactor;
        }

        // Interpolates linearly between EnergyMinClamp and EnergyFullThreshold; if they were 20
        // and 80 with EnergyMinFactor 0.5, energy 50 gives fraction 0.5 and a factor of 0.75.
        var fraction = (energy - cfg.EnergyMinClamp) / (cfg.EnergyFullThreshold - cfg.EnergyMinClamp);
        return cfg.EnergyMinFactor + fraction * (1.0 - cfg.EnergyMinFactor);
    }

    public static double CalculateMoraleFactor(double morale, BalanceConfig? balance = null)
    {
        var cfg = balance ?? BalanceConfig.Default;
        var clamped = Math.Clamp(morale, 0, 100);
        // With MoraleMinFactor 0.8 and MoraleMaxFactor 1.2, morale 50 gives 0.8 + 0.5 × 0.4 = 1.0;
        // values outside 0–100 are clamped first.
        return cfg.MoraleMinFactor + clamped / 100.0 * (cfg.MoraleMaxFactor - cfg.MoraleMinFactor);
    }

    public static double CalculateEffectivePerformance(
        PlayerSnapshot player,
        PlayerPosition assignedSlotPosition,
        double currentEnergy,
        double morale,
        BalanceConfig? balance = null)
    {
        ArgumentNullException.ThrowIfNull(player);

        var cfg = balance ?? BalanceConfig.Default;
        var positionBaseRating = CalculatePositionBaseRating(player.Attributes, player.HeightCm, assignedSlotPosition, cfg);
        var positionFactor = CalculatePositionFactor(player.PrimaryPosition, player.SecondaryPosition, assignedSlotPosition, cfg);
        var energyFactor = CalculateEnergyFactor(currentEnergy, cfg);
        var moraleFactor = CalculateMoraleFactor(morale, cfg);

        // Any factor of zero makes the whole product zero.
        return positionBaseRating * positionFactor * energyFactor * moraleFactor;
    }

    public static double CalculateEffectivePerformance(
        PitchPlayerState state,
        BalanceConfig? balance = null)
    {
        ArgumentNullException.ThrowIfNull(state);
        // A sent-off player returns 0 at once, without evaluating the player's rating.
        return state.IsSentOff
            ? 0
            : CalculateEffectivePerformance(state.Player, state.SlotPosition, state.CurrentEnergy, state.Morale, balance);
    }
}
