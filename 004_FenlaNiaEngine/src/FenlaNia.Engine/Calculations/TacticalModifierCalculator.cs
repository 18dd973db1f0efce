/*
 * Turns a team's base sector ratings into effective ratings for one match, plus multipliers for
 * play types, counters conceded, steals, fatigue, fouls and cards. Apply starts every multiplier
 * at 1.0 and emotional variance at 0. It then scales them in turn by formation, posture, style,
 * intensity, venue, derby and difficulty, all from a BalanceConfig. Each adjustment multiplies, so
 * reordering the steps changes results only by rounding. Sector-absence penalties come last and
 * feed the returned record. The method keeps no state between calls.
 */
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Calculations;

/// <summary>
/// Aplica tática, mando de campo, classicão e fatores psicológicos sobre as notas setoriais.
/// </summary>
public static class TacticalModifierCalculator
{
    /// <summary>
    /// Only the own team's tactics change the ratings. The opponent's tactics only decide whether
    /// some style bonuses or penalties apply. A null balance falls back to BalanceConfig.Default.
    /// Null sectors or tactics throw ArgumentNullException. An undefined posture, style or
    /// intensity value throws ArgumentOutOfRangeException, and nothing is returned.
    /// </summary>
    public static EffectiveTeamRatings Apply(
        SectorStrengths baseSectors,
        TacticsSnapshot ownTactics,
        TacticsSnapshot opponentTactics,
        bool isHome,
        bool isDerby = false,
        bool neutralVenue = false,
        BalanceConfig? balance = null,
        bool applyEasyDifficultyBonus = false)
    {
        ArgumentNullException.ThrowIfNull(baseSectors);
        ArgumentNullException.ThrowIfNull(ownTactics);
        ArgumentNullException.ThrowIfNull(opponentTactics);

        var bal = balance ?? BalanceConfig.Default;

        var goalkeeper = baseSectors.Goalkeeper;
        var defense = baseSectors.Defense;
        var midfield = baseSectors.Midfield;
        var attack = baseSectors.Attack;

        var throughBallWeight = 1.0;
        var wingPlayWeight = 1.0;
        var setPieceWeight = 1.0;
        var counterFrequency = 1.0;
        var counterConcededMultiplier = 1.0;
        var stealMultiplier = 1.0;
        var fatigueMultiplier = 1.0;
        var foulMultiplier = 1.0;
        var cardMultiplier = 1.0;
        var emotionalVariance = 0.0;

        // Formação
        if (ownTactics.Formation == Formation.F424)
        {
            // F424 is the only formation tested, so every other formation leaves the ratings and
            // multipliers untouched.
            attack *= 1.0 + bal.Formation424AttackBonus;
            defense *= 1.0 - bal.Formation424DefensePenalty;
            midfield *= 1.0 - bal.Formation424MidfieldPenalty;
            counterConcededMultiplier *= bal.Formation424CounterConcededMultiplier;
        }

        // Postura
        switch (ownTactics.Posture)
        {
            // Each non-balanced posture trades attack against defense and scales counters
            // conceded. Equilibrada changes nothing.
            case TacticalPosture.RetrancaMaxima:
                defense *= 1.0 + bal.UltraDefensiveDefenseBonus;
                attack *= 1.0 - bal.UltraDefensiveAttackPenalty;
                counterConcededMultiplier *= bal.UltraDefensiveCounterConcededMultiplier;
                break;
            case TacticalPosture.Defensiva:
                defense *= 1.0 + bal.DefensiveDefenseBonus;
                attack *= 1.0 - bal.DefensiveAttackPenalty;
                counterConcededMultiplier *= bal.DefensiveCounterConcededMultiplier;
                break;
            case TacticalPosture.Ofensiva:
                attack *= 1.0 + bal.OffensiveAttackBonus;
                defense *= 1.0 - bal.OffensiveDefensePenalty;
                counterConcededMultiplier *= bal.OffensiveCounterConcededMultiplier;
                break;
            case TacticalPosture.TudoOuNada:
                attack *= 1.0 + bal.AllOutAttackBonus;
                defense *= 1.0 - bal.AllOutDefensePenalty;
                counterConcededMultiplier *= bal.AllOutCounterConcededMultiplier;
                break;
            case TacticalPosture.Equilibrada:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(ownTactics), ownTactics.Posture, "Postura inválida.");
        }

        // Estilo
        switch (ownTactics.Style)
        {
            // The defense penalty applies only when the opponent's style is ContraAtaque. It lands
            // on the same defense value that the later no-volante penalty reduces again.
            case TacticalStyle.PosseDeBola:
                midfield *= 1.0 + bal.PossessionMidfieldBonus;
                throughBallWeight *= bal.PossessionThroughBallMultiplier;
                if (opponentTactics.Style == TacticalStyle.ContraAtaque)
                {
                    defense *= 1.0 - bal.PossessionDefensePenaltyVsCounter;
                }

                break;
            case TacticalStyle.ContraAtaque:
                counterFrequency *= bal.CounterAttackFrequencyMultiplier;
                if (opponentTactics.Posture == TacticalPosture.Ofensiva ||
                    opponentTactics.Posture == TacticalPosture.TudoOuNada ||
                    opponentTactics.Style == TacticalStyle.PressaoAlta)
                {
                    // Speed is read on a 0–100 scale and clamped. A speed of 80 gives 0.8, so
                    // attack is multiplied by 1 + 0.8 × CounterAttackMaxAttackBonus. A speed of
                    // 150 counts as 1.0, and a negative speed counts as 0, which leaves attack
                    // unchanged.
                    var normalizedSpeed = Math.Clamp(baseSectors.AverageAttackSpeed / 100.0, 0.0, 1.0);
                    attack *= 1.0 + (bal.CounterAttackMaxAttackBonus * normalizedSpeed);
                }

                break;
            case TacticalStyle.PressaoAlta:
                midfield *= 1.0 + bal.HighPressMidfieldBonus;
                defense *= 1.0 + bal.HighPressDefenseBonus;
                stealMultiplier *= bal.HighPressStealMultiplier;
                fatigueMultiplier *= bal.HighPressFatigueMultiplier;
                foulMultiplier *= bal.HighPressFoulMultiplier;
                break;
            case TacticalStyle.Equilibrado:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(ownTactics), ownTactics.Style, "Estilo inválido.");
        }

        // Intensidade
        switch (ownTactics.Intensity)
        {
            case TacticalIntensity.Conservadora:
            {
                // Unlike the home bonus, the intensity modifier also scales the goalkeeper. A
                // negative ConservativeOverallModifier lowers every sector.
                var overall = 1.0 + bal.ConservativeOverallModifier;
                goalkeeper *= overall;
                defense *= overall;
                midfield *= overall;
                attack *= overall;
                fatigueMultiplier *= bal.ConservativeFatigueMultiplier;
                foulMultiplier *= bal.ConservativeFoulMultiplier;
                break;
            }
            case TacticalIntensity.Intensa:
            {
                // The fatigue, foul and card factors here multiply with any high-press factors
                // already applied. Both PressaoAlta and Intensa therefore compound.
                var overall = 1.0 + bal.IntenseOverallModifier;
                goalkeeper *= overall;
                defense *= overall;
                midfield *= overall;
                attack *= overall;
                fatigueMultiplier *= bal.IntenseFatigueMultiplier;
                foulMultiplier *= bal.IntenseFoulMultiplier;
                cardMultiplier *= bal.IntenseCardMultiplier;
                break;
            }
            case TacticalIntensity.Normal:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(ownTactics), ownTactics.Intensity, "Intensidade inválida.");
        }

        // Mando de campo, classicão e dificuldade
        if (isHome && !neutralVenue)
        {
            // A neutral venue cancels the home bonus even when isHome is true. The goalkeeper is
            // excluded. With a bonus of 0.05, an attack of 70 becomes 73.5.
            var homeBonus = 1.0 + bal.HomeAdvantageBonus;
            defense *= homeBonus;
            midfield *= homeBonus;
            attack *= homeBonus;
        }

        if (isDerby)
        {
            // One config value scales both fouls and cards, on top of any intensity or press
            // multipliers.
            foulMultiplier *= bal.DerbyFoulAndCardMultiplier;
            cardMultiplier *= bal.DerbyFoulAndCardMultiplier;
            // Emotional variance is assigned, not multiplied, so it is either 0 or
            // DerbyEmotionalVariance.
            emotionalVariance = bal.DerbyEmotionalVariance;
        }

        if (applyEasyDifficultyBonus)
        {
            // This bonus scales all four sectors, the goalkeeper included, after the tactical and
            // venue factors.
            var easyBonus = 1.0 + bal.EasyDifficultyStrengthBonus;
            goalkeeper *= easyBonus;
            defense *= easyBonus;
            midfield *= easyBonus;
            attack *= easyBonus;
        }

        // Penalidades automáticas por setor ausente
        var effectiveDefense = baseSectors.HasActiveVolante
            ? defense
            : defense * (1.0 - bal.NoVolanteDefensePenalty);

        // Without an active meia, only the through-ball, wing-play and set-piece weights are
        // reduced. Sector ratings stay as they are.
        if (!baseSectors.HasActiveMeia)
        {
            throughBallWeight *= bal.NoMeiaThroughBallMultiplier;
            wingPlayWeight *= bal.NoMeiaWingPlayMultiplier;
            setPieceWeight *= bal.NoMeiaSetPieceMultiplier;
        }

        // Defense leaves out the no-volante penalty, while DefenseVsThroughBallAndCounter includes
        // it. The counter frequency multiplier is exported as CounterAttackWeightMultiplier.
        return new EffectiveTeamRatings(
            Goalkeeper: goalkeeper,
            Defense: defense,
            DefenseVsThroughBallAndCounter: effectiveDefense,
            Midfield: midfield,
            Attack: attack,
            ThroughBallWeightMultiplier: throughBallWeight,
            WingPlayWeightMultiplier: wingPlayWeight,
            SetPieceWeightMultiplier: setPieceWeight,
            CounterAttackWeightMultiplier: counterFrequency,
            CounterAttackConcededMultiplier: counterConcededMultiplier,
            StealOnBuildupMultiplier: stealMultiplier,
            FatigueMultiplier: fatigueMultiplier,
            FoulRateMultiplier: foulMultiplier,
            CardRateMultiplier: cardMultiplier,
            EmotionalVariance: emotionalVariance);
    }
}
