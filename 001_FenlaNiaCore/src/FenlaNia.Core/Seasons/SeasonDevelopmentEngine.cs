/*
 * Ages a player by one season and generates youth players for a club whose squad has fallen short.
 * Each public entry point builds its own Xoshiro256StarStar from SeedDerivation.DeriveSubSeed,
 * using the career seed, a domain tag, and a key that packs the season number into the high 32
 * bits and the player or club id into the low 32. EvaluatePlayer first rolls retirement. It then
 * computes a target overall delta, changes attributes according to the age bracket, recomputes an
 * attribute-based overall and reconciles it with the target. Every draw comes from one generator
 * in a fixed order, so adding, removing or reordering draws changes the results for the same seed.
 */
using FenlaNia.Core.Squads;
using FenlaNia.Core.Finance;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Random;

namespace FenlaNia.Core.Seasons;

/// <summary>
/// Model remoto de progressão/declínio por idade + jovens, usado durante a
/// auto-simulação de outros clubes (entre temporadas).
///
/// Determinístico, puro (sem estado) e sem I/O. Cada (career, playerId,
/// season) produz SEMPRE o mesmo resultado, independentemente de quantos
/// outros jogadores/clubes são processados.
/// </summary>
/// <remarks>
/// O nível de base/atributos ainda usa o motor de avaliação direto
/// (<see cref="PlayerPerformanceCalculator"/>); toda variação de carreira vem
/// de <see cref="Xoshiro256StarStar"/> derivado com <see cref="SeedDerivation"/>.
/// </remarks>
public static class SeasonDevelopmentEngine
{
    // Uniquificadores pertencentes a esta engine.
    private const ulong DevelopmentDomainTag = 4919433023605133361UL;
    /// <summary>
    /// The two tags give the development and youth-intake streams different sub-seeds even when
    /// their season and id keys coincide.
    /// </summary>
    private const ulong YouthIntakeDomainTag = 6435456213013643603UL;

    /// <summary>
    /// Each generated youth gets one independent roll against this chance. A wonderkid's potential
    /// is clamped to 85–94, which GetPotentialStars maps to five stars.
    /// </summary>
    public const double WonderkidChance = 0.05;
    public const int WonderkidMinPotential = 85;
    /// <summary>
    /// These bounds are applied after the random bump in GenerateClubYouthIntake and are further
    /// capped by the number of free squad places.
    /// </summary>
    public const int MinYouthIntakePerClub = 1;
    public const int MaxYouthIntakePerClub = 3;

    /// <summary>Probabilidade de aposentadoria por idade.</summary>
    public static double GetRetirementProbability(int newAge)
    {
        // Arms are tested top to bottom, so 40+ matches before 37+. For example, age 36 gives 0.5,
        // and any age of 33 or below gives 0.
        return newAge switch
        {
            >= 40 => 1.0,
            >= 37 => 0.75,
            36 => 0.5,
            35 => 0.3,
            34 => 0.15,
            _ => 0d,
        };
    }

    /// <summary>Estrelas derivadas do potencial.</summary>
    public static int GetPotentialStars(int potential)
    {
        // The thresholds are inclusive lower bounds: potential 80 gives 4 stars, 73 gives 3, and
        // 66 or lower gives 1.
        return potential switch
        {
            >= WonderkidMinPotential => 5,
            >= 79 => 4,
            >= 73 => 3,
            >= 67 => 2,
            _ => 1,
        };
    }

    /// <summary>
    /// Returns a fresh outcome and leaves the input untouched. With the same career seed, player id
    /// and season, the result is identical no matter how many other players are evaluated.
    /// </summary>
    public static PlayerDevelopmentOutcome EvaluatePlayer(
        PlayerDevelopmentInput input, ulong careerSeed, int finishedSeasonNumber)
    {
        ArgumentNullException.ThrowIfNull(input);

        // The shift binds tighter than the OR, so season 3 and player 42 give (3 << 32) | 42. The
        // uint cast keeps only the low 32 bits of the id, so a negative id cannot spill into the
        // season bits.
        var entityKey = (ulong)finishedSeasonNumber << 32 | (uint)input.PlayerId;
        var rng = new Xoshiro256StarStar(
            SeedDerivation.DeriveSubSeed(careerSeed, DevelopmentDomainTag, entityKey));

        var newAge = input.Age + 1;

        // Aposentadoria por idade: certa aos 40; jogadores sem clube, com 33+
        // e overall até 62 têm chance mínima de 55%.
        var retirementChance = GetRetirementProbability(newAge);
        // Free agents aged 33+ with overall at most 62 get a floor of 0.55; for example, at 34 the
        // table's 0.15 becomes 0.55.
        if (!input.ClubId.HasValue && newAge >= 33 && input.Overall <= 62)
        {
            retirementChance = Math.Max(retirementChance, 0.55);
        }

        // No draw is consumed when the chance is exactly 1.0 or 0, which shifts every later draw
        // for that player. A retiring player still ages, but keeps every attribute and the old
        // overall.
        if (retirementChance >= 1.0 || (retirementChance > 0d && rng.NextDouble() < retirementChance))
        {
            return new PlayerDevelopmentOutcome(
                input.PlayerId, input.Name, input.ClubId, input.PrimaryPosition, input.Age, newAge,
                IsRetiring: true,
                OldOverall: input.Overall, NewOverall: input.Overall, OverallDelta: 0,
                Velocity: input.Velocity, Finishing: input.Finishing, Passing: input.Passing,
                Technique: input.Technique, Defense: input.Defense, Strength: input.Strength,
                Stamina: input.Stamina, Goalkeeping: input.Goalkeeping,
                Potential: input.Potential);
        }

        // Local copies let the ref helpers and the age branches mutate values freely before they
        // are written into the outcome.
        var velocity = input.Velocity;
        var finishing = input.Finishing;
        var passing = input.Passing;
        var technique = input.Technique;
        var defense = input.Defense;
        var strength = input.Strength;
        var stamina = input.Stamina;
        var goalkeeping = input.Goalkeeping;

        var isGoalkeeper = input.PrimaryPosition == Position.GOL;
        var profile = PositionWeights.GetProfile((PlayerPosition)input.PrimaryPosition);
        // The delta is computed before branching and consumes draws. For ages up to 23 it is never
        // negative, because it is clamped to at least 1 unless there is no headroom, in which case
        // it is 0.
        var targetDelta = ComputeTargetOverallDelta(input, newAge, isGoalkeeper, rng);

        // Ages 23 and under only grow; a zero delta leaves every attribute unchanged.
        if (newAge <= 23)
        {
            if (targetDelta > 0)
            {
                ApplyPositiveGrowth(
                    ref velocity,
                    ref finishing,
                    ref passing,
                    ref technique,
                    ref defense,
                    ref strength,
                    ref stamina,
                    ref goalkeeping,
                    profile: profile,
                    isGoalkeeper: isGoalkeeper,
                    targetDelta: targetDelta,
                    rng: rng);
            }
        }
        else if (newAge <= 29)
        {
            // Ages 24–29 grow on a positive delta, lose a point on a delta of -1, and change
            // nothing on 0.
            if (targetDelta > 0)
            {
                ApplyPositiveGrowth(
                    ref velocity,
                    ref finishing,
                    ref passing,
                    ref technique,
                    ref defense,
                    ref strength,
                    ref stamina,
                    ref goalkeeping,
                    profile: profile,
                    isGoalkeeper: isGoalkeeper,
                    targetDelta: targetDelta,
                    rng: rng);
            }
            else if (targetDelta < 0)
            {
                // Decaimento leve de consolidação — concentrado em velocidade/
                // resistência.
                ApplyUniformDecay(
                    ref velocity,
                    ref finishing,
                    ref passing,
                    ref technique,
                    ref defense,
                    ref strength,
                    ref stamina,
                    ref goalkeeping,
                    isGoalkeeper: isGoalkeeper,
                    magnitude: Math.Abs(targetDelta),
                    rng: rng);
            }
        }
        else if (newAge <= 33)
        {
            // Início do declínio: goleiros só começam a declinar aos 33.
            if (isGoalkeeper)
            {
                // Goalkeepers aged 30–32 keep all attributes. At 33 the delta is 0, -1 or -2, and
                // only a negative value lowers goalkeeping by that amount.
                if (newAge >= 33 && targetDelta < 0)
                {
                    goalkeeping = ClampAttr(goalkeeping + targetDelta);
                    velocity = ClampAttr(velocity - rng.NextIntInclusive(1, 2));
                    stamina = ClampAttr(stamina - rng.NextIntInclusive(0, 1));
                }
            }
            else
            {
                // Outfield players aged 30–33 lose 1–3 speed and 1–3 stamina whatever the delta.
                // The delta here is -1 or -2, so strength can only drop when it is -2.
                velocity = ClampAttr(velocity - rng.NextIntInclusive(1, 3));
                stamina = ClampAttr(stamina - rng.NextIntInclusive(1, 3));
                if (targetDelta < -1)
                {
                    strength = ClampAttr(strength - rng.NextIntInclusive(0, 1));
                }
            }
        }
        else
        {
            // newAge >= 34: declínio forte.
            var velDrop = rng.NextIntInclusive(2, 5);
            // Draw order is speed, stamina, strength, then the position-specific drops.
            var staminaDrop = rng.NextIntInclusive(2, 5);
            var strengthDrop = rng.NextIntInclusive(1, 3);
            velocity = ClampAttr(velocity - velDrop);
            stamina = ClampAttr(stamina - staminaDrop);
            strength = ClampAttr(strength - strengthDrop);

            if (isGoalkeeper)
            {
                goalkeeping = ClampAttr(goalkeeping - rng.NextIntInclusive(2, 4));
                passing = ClampAttr(passing - rng.NextIntInclusive(0, 2));
            }
            else
            {
                // finishingDrop is drawn once and reused for defense when the defense weight is at
                // least 0.2. Each conditional draws only in the branch it takes, so position
                // weights also change how many draws are consumed.
                var finishingDrop = rng.NextIntInclusive(1, 2);

                // For example, a finishing weight of 0.10 takes 0–1 from finishing instead of
                // finishingDrop's 1–2.
                finishing = ClampAttr(finishing - (profile.Finalizacao >= 0.15 ? finishingDrop : rng.NextIntInclusive(0, 1)));
                passing = ClampAttr(passing - (profile.Passe >= 0.15 ? rng.NextIntInclusive(0, 1) : 0));
                technique = ClampAttr(technique - (profile.Tecnica >= 0.15 ? rng.NextIntInclusive(0, 1) : 0));
                defense = ClampAttr(defense - (profile.Defesa >= 0.2 ? finishingDrop : rng.NextIntInclusive(0, 1)));
            }
        }

        // This attribute-based rating only affects the result for ages 30+, where ReconcileOverall
        // blends it in; younger players use the target delta alone.
        var computedOverall = CalculateOverallFromAttributes(
            input.PrimaryPosition,
            input.HeightCm,
            velocity,
            finishing,
            passing,
            technique,
            defense,
            strength,
            stamina,
            goalkeeping);

        var newOverall = ReconcileOverall(input.Overall, computedOverall, targetDelta, newAge, input.Potential);
        // Potential never decreases and is raised to the new overall whenever the player outgrows
        // it.
        var newPotential = Math.Max(input.Potential, newOverall);

        return new PlayerDevelopmentOutcome(
            input.PlayerId, input.Name, input.ClubId, input.PrimaryPosition, input.Age, newAge,
            IsRetiring: false,
            OldOverall: input.Overall, NewOverall: newOverall, OverallDelta: newOverall - input.Overall,
            velocity, finishing, passing, technique, defense, strength, stamina, goalkeeping,
            newPotential);
    }

    /// <summary>
    /// Jovens da base gerados para um clube cujo elenco ficou curto (ver
    /// <see cref="YouthIntakePlayer"/>). Tudo derivado de (career, club,
    /// seasonNumber) — sem estado.
    /// </summary>
    public static IReadOnlyList<YouthIntakePlayer> GenerateClubYouthIntake(
        YouthIntakeClubInput input,
        ulong careerSeed,
        int newSeasonNumber)
    {
        ArgumentNullException.ThrowIfNull(input);

        // Só gera jovens enquanto o elenco tiver menos de 28 jogadores ativos.
        var needed = Math.Max(0, 28 - input.ActivePlayersAfterDepartures);
        // A club with 28 or more active players gets an empty list, and no generator is built.
        if (needed == 0)
        {
            return [];
        }

        var youthEntityKey = (ulong)newSeasonNumber << 32 | (uint)input.ClubId;
        var rng = new Xoshiro256StarStar(
            SeedDerivation.DeriveSubSeed(careerSeed, YouthIntakeDomainTag, youthEntityKey));

        // Piso de 23: falta até esse mínimo de elenco.
        var shortfall = Math.Max(0, 23 - input.ActivePlayersAfterDepartures);
        // Examples: 21 active with 0 retirements gives a shortfall of 2, so 2 are desired; with 4
        // retirements, 4 are desired before the later clamp to 3; 25 active gives a shortfall of
        // 0, so 1 is desired.
        var desiredCount = Math.Max(input.RetirementsCount, shortfall > 0 ? Math.Min(MaxYouthIntakePerClub, shortfall) : MinYouthIntakePerClub);
        // At most one draw happens here: a desired count of 1 or less rolls only the 45% chance, 2
        // rolls only the 25% chance, and 3 or more consumes nothing.
        if (desiredCount <= 1 && rng.NextDouble() < 0.45)
        {
            // Chance extra de um segundo jovem na temporada.
            desiredCount = 2;
        }
        else if (desiredCount == 2 && rng.NextDouble() < 0.25)
        {
            desiredCount = 3;
        }

        // needed is at least 1 here, so the lower bound is 1. With 27 active players needed is 1,
        // and the count becomes 1 even if 3 were desired.
        var count = Math.Clamp(
            desiredCount,
            Math.Min(MinYouthIntakePerClub, needed),
            Math.Min(MaxYouthIntakePerClub, needed));
        // A copy is taken so the input's counts are not altered. It is incremented per pick, so
        // later picks see the positions already filled.
        var workingCounts = new Dictionary<Position, int>(input.PositionCountsAfterDepartures);
        var usedDisplayNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var usedFirstWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var usedIsolatedFirstWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // The three name sets are filled from the club's existing names and then shared with
        // ResolveUniqueYouthName across all iterations of the loop.
        BrazilianNameGenerator.SeedExistingClubNames(input.ExistingNames, usedDisplayNames, usedFirstWords, usedIsolatedFirstWords);

        var results = new List<YouthIntakePlayer>(count);

        for (var i = 0; i < count; i++)
        {
            var position = PickYouthPosition(workingCounts, rng);
            workingCounts[position] = workingCounts.GetValueOrDefault(position) + 1;

            var age = rng.NextIntInclusive(17, 19);
            var (minCm, maxCm) = SquadComposition.HeightRange(position);
            // Averaging two uniform draws pulls heights toward the middle of the position range,
            // and integer division truncates; for example, 170 and 185 give 177.
            var heightCm = (rng.NextIntInclusive(minCm, maxCm) + rng.NextIntInclusive(minCm, maxCm)) / 2;

            var isWonderkid = rng.NextDouble() < WonderkidChance;
            int overall;
            int potential;
            if (isWonderkid)
            {
                // Example: squad level 80 and a draw of 4 give 76, clamped to 75. A potential draw
                // of 18 then gives max(85, 93) = 93.
                overall = Math.Clamp(input.TargetSquadLevel - rng.NextIntInclusive(2, 6), 63, 75);
                potential = Math.Clamp(Math.Max(WonderkidMinPotential, overall + rng.NextIntInclusive(14, 22)), WonderkidMinPotential, 94);
            }
            else
            {
                // Reputação alta (>= 72) eleva levemente o nível inicial dos jovens.
                var reputationNudge = input.Reputation >= 80 ? 2 : input.Reputation >= 72 ? 1 : 0;
                // Example: level 75, a draw of 10 and reputation 81 (nudge 2) give 67. A potential
                // draw of 9 gives 76, kept within 71–84.
                overall = Math.Clamp(input.TargetSquadLevel - rng.NextIntInclusive(7, 13) + reputationNudge, 54, 70);
                potential = Math.Clamp(overall + rng.NextIntInclusive(6, 15), overall + 4, 84);
            }

            var (velocity, finishing, passing, technique, defense, strength, stamina, goalkeeping) =
                GenerateAttributesForPosition(position, overall, rng);

            var preferredFoot = SquadComposition.RollPreferredFoot(position, rng.NextInt(0, 100));
            var (name, fullName) = BrazilianNameGenerator.ResolveUniqueYouthName(heightCm, usedDisplayNames, usedFirstWords, usedIsolatedFirstWords, rng);

            // Youth contracts end two seasons after the new one. Market value is computed with a
            // fixed salary decile of 3.
            var contractEndSeason = newSeasonNumber + 2;
            var contractSalaryDecile = 3;
            var marketValue = FinancialEngine.CalculateMarketValue(overall, age, potential, contractSalaryDecile);
            var monthlySalary = FinancialEngine.CalculateMonthlySalary(
                overall, age, input.IsPlayerControlled, input.Difficulty);

            results.Add(new YouthIntakePlayer(
                ClubId: input.ClubId,
                Name: name,
                Age: age,
                HeightCm: heightCm,
                PrimaryPosition: position,
                Velocity: velocity,
                Finishing: finishing,
                Passing: passing,
                Technique: technique,
                Defense: defense,
                Strength: strength,
                Stamina: stamina,
                Goalkeeping: goalkeeping,
                Overall: overall,
                Potential: potential,
                PotentialStars: GetPotentialStars(potential),
                IsWonderkid: isWonderkid,
                MonthlySalary: monthlySalary,
                MarketValue: marketValue,
                ContractEndSeason: contractEndSeason,
                PreferredFoot: preferredFoot,
                FullName: fullName));
        }

        return results;
    }

    /// <summary>
    /// Rounds half away from zero before clamping to 40–99, so a rating of 72.5 gives 73 and 38.2
    /// gives 40.
    /// </summary>
    public static int CalculateOverallFromAttributes(
        Position primaryPosition,
        int heightCm,
        int velocity,
        int finishing,
        int passing,
        int technique,
        int defense,
        int strength,
        int stamina,
        int goalkeeping)
    {
        var attributes = new PlayerAttributes(
            velocity, finishing, passing, technique, defense, strength, stamina, goalkeeping);
        var rating = PlayerPerformanceCalculator.CalculatePositionBaseRating(attributes, heightCm, (PlayerPosition)primaryPosition, null);
        return Math.Clamp((int)Math.Round(rating, MidpointRounding.AwayFromZero), 40, 99);
    }

    private static int ComputeTargetOverallDelta(PlayerDevelopmentInput input, int newAge, bool isGoalkeeper, Xoshiro256StarStar rng)
    {
        // Headroom to potential; it is 0 when the overall already meets or exceeds potential.
        var ceiling = Math.Max(0, input.Potential - input.Overall);

        if (newAge <= 23)
        {
            if (ceiling == 0)
            {
                return 0;
            }

            // Example: 2000 minutes, 12 matches at 7.3 and a draw of 1 give 1+2+1+1 = 5, which a
            // ceiling of 3 cuts to 3.
            var delta = 1;
            if (input.MinutesPlayed >= 1800)
            {
                delta += 2;
            }
            else if (input.MinutesPlayed >= 800)
            {
                delta++;
            }

            if (input.MatchesPlayed >= 10 && input.AverageRating >= 7.1)
            {
                delta++;
            }

            delta += rng.NextIntInclusive(0, 1);
            return Math.Min(Math.Clamp(delta, 1, 5), ceiling);
        }

        if (newAge <= 29)
        {
            // The rules are tried in order and the first match returns, so strong minutes and
            // rating override the penalty rules below.
            if (input.MinutesPlayed >= 1400 && input.AverageRating >= 7.0 && ceiling > 0)
            {
                return Math.Min(rng.NextIntInclusive(1, 2), ceiling);
            }

            // This branch returns 1 without a ceiling cap; ceiling > 0 already guarantees 1 fits.
            if (input.MinutesPlayed >= 900 && input.AverageRating >= 6.6 && ceiling > 0)
            {
                return rng.NextDouble() < 0.55 ? 1 : 0;
            }

            // A poor rating over 5+ matches returns -1 without consuming a draw; the 35% roll
            // below is drawn only when minutes are under 250.
            if (input.MatchesPlayed >= 5 && input.AverageRating < 5.9)
            {
                return -1;
            }

            if (input.MinutesPlayed < 250 && rng.NextDouble() < 0.35)
            {
                return -1;
            }

            // The draw happens before the ceiling test, so it is consumed even when there is no
            // headroom.
            return rng.NextDouble() < 0.20 && ceiling > 0 ? 1 : 0;
        }

        if (newAge <= 33)
        {
            if (isGoalkeeper)
            {
                // Keepers under 33 return 0 without drawing; at 33 they return 0, -1 or -2.
                return newAge < 33 ? 0 : -rng.NextIntInclusive(0, 2);
            }

            return -rng.NextIntInclusive(1, 2);
        }

        // newAge >= 34
        if (isGoalkeeper)
        {
            // Goleiros declinam mais devagar.
            return -rng.NextIntInclusive(2, 3);
        }

        // Outfield players aged 34+ target a drop of 2–4.
        return -rng.NextIntInclusive(2, 4);
    }

    private static void ApplyPositiveGrowth(
        ref int vel, ref int fin, ref int pas, ref int tec, ref int def, ref int str, ref int sta, ref int gk,
        PositionWeightProfile profile,
        bool isGoalkeeper,
        int targetDelta,
        Xoshiro256StarStar rng)
    {
        if (isGoalkeeper)
        {
            // Example: a delta of 3 raises goalkeeping by 3–4, passing by 2, and strength and
            // speed by 1 each.
            gk = ClampAttr(gk + targetDelta + rng.NextIntInclusive(0, 1));
            pas = ClampAttr(pas + Math.Max(0, targetDelta - 1));
            str = ClampAttr(str + (targetDelta >= 2 ? 1 : 0));
            vel = ClampAttr(vel + (targetDelta >= 3 ? 1 : 0));
            return;
        }

        // Outfield growth never touches goalkeeping. Each gain is scaled by how much that
        // attribute weighs in the position profile.
        vel = ClampAttr(vel + ScaleGain(profile.Velocidade, targetDelta, rng));
        fin = ClampAttr(fin + ScaleGain(profile.Finalizacao, targetDelta, rng));
        pas = ClampAttr(pas + ScaleGain(profile.Passe, targetDelta, rng));
        tec = ClampAttr(tec + ScaleGain(profile.Tecnica, targetDelta, rng));
        def = ClampAttr(def + ScaleGain(profile.Defesa, targetDelta, rng));
        str = ClampAttr(str + ScaleGain(profile.Forca, targetDelta, rng));
        sta = ClampAttr(sta + ScaleGain(profile.Resistencia, targetDelta, rng));
    }

    private static int ScaleGain(double weight, int targetDelta, Xoshiro256StarStar rng)
    {
        // Example with a delta of 2: weight 0.20 gives 2 or 3, weight 0.10 gives 1 or 2, and a
        // small positive weight gives 0, since it needs a delta of 3 or more to give 1.
        if (weight >= 0.18)
        {
            return targetDelta + (rng.NextDouble() < 0.35 ? 1 : 0);
        }

        if (weight >= 0.08)
        {
            return Math.Max(1, targetDelta - (rng.NextDouble() < 0.40 ? 1 : 0));
        }

        if (weight > 0d && targetDelta >= 3)
        {
            return 1;
        }

        return 0;
    }

    private static void ApplyUniformDecay(
        ref int vel, ref int fin, ref int pas, ref int tec, ref int def, ref int str, ref int sta, ref int gk,
        bool isGoalkeeper,
        int magnitude,
        Xoshiro256StarStar rng)
    {
        // A keeper loses the full magnitude in goalkeeping and a random 0..magnitude in speed.
        if (isGoalkeeper)
        {
            gk = ClampAttr(gk - magnitude);
            vel = ClampAttr(vel - rng.NextIntInclusive(0, magnitude));
            return;
        }

        // Outfield decay hits speed and stamina by the full magnitude, with a 50% chance of losing
        // one technique point.
        vel = ClampAttr(vel - magnitude);
        sta = ClampAttr(sta - magnitude);
        if (rng.NextDouble() < 0.5)
        {
            tec = ClampAttr(tec - 1);
        }
    }

    private static int ReconcileOverall(int oldOverall, int computedOverall, int targetDelta, int newAge, int potential)
    {
        // Young players never drop, and they are capped at potential, or at the old overall if
        // that is already higher; computedOverall is ignored.
        if (newAge <= 23)
        {
            var cap = Math.Min(99, Math.Max(oldOverall, potential));
            return Math.Clamp(oldOverall + targetDelta, oldOverall, cap);
        }

        if (newAge <= 29)
        {
            // Ages 24–29 stay within one point below the old overall and at most max(potential,
            // old+2); for example, old 70, potential 68 and a delta of 2 give 72.
            return Math.Clamp(oldOverall + targetDelta, Math.Max(40, oldOverall - 1), Math.Min(99, Math.Max(potential, oldOverall + 2)));
        }

        // newAge 30+ — sinal de atributos alinhado com o alvo por idade, mas
        // o overall não pode destruir bruscamente o nível prático.
        var blended = (int)Math.Round((oldOverall + targetDelta) * 0.65 + computedOverall * 0.35, MidpointRounding.AwayFromZero);
        // Example: old 80, delta -2 and computed 70 blend to 78×0.65 + 70×0.35 = 75.2, giving 75.
        // At 31 the floor of 77 lifts this to 77; at 34+ the floor is 75. The ceiling is the old
        // overall, so players 30+ never rise.
        var floor = Math.Max(40, oldOverall - (newAge >= 34 ? 5 : 3));
        var ceiling = oldOverall;

        return Math.Clamp(blended, floor, ceiling);
    }

    private static Position PickYouthPosition(Dictionary<Position, int> currentCounts, Xoshiro256StarStar rng)
    {
        // Primeiro suprir goleiros obrigatórios.
        if (currentCounts.GetValueOrDefault(Position.GOL) < 2)
        {
            return Position.GOL;
        }

        // A club with fewer than two goalkeepers always gets a goalkeeper first. Otherwise the
        // position with the largest gap to its quota wins, and ties are broken by a uniform draw.
        var deficits = new List<(Position Pos, int Deficit)>();
        var topDeficit = int.MinValue;
        foreach (var (pos, quota) in SquadComposition.Quota)
        {
            // A negative deficit means the position is above quota. The running maximum restarts
            // the tie list whenever a larger deficit appears.
            var deficit = quota - currentCounts.GetValueOrDefault(pos);
            if (deficit > topDeficit)
            {
                topDeficit = deficit;
                deficits.Clear();
                deficits.Add((pos, deficit));
            }
            else if (deficit == topDeficit)
            {
                deficits.Add((pos, deficit));
            }
        }

        if (topDeficit > 0 && deficits.Count > 0)
        {
            var pick = deficits[rng.NextInt(0, deficits.Count)];
            return pick.Pos;
        }

        // Sem déficit: sorteio uniforme entre as posições da cota.
        var positions = SquadComposition.Quota.Keys.ToList();
        // When every position is at or above quota, any quota position can be picked with equal
        // chance, ignoring the current counts.
        return positions[rng.NextInt(0, positions.Count)];
    }

    private static (int Velocity, int Finishing, int Passing, int Technique, int Defense, int Strength, int Stamina, int Goalkeeping) GenerateAttributesForPosition(
        Position position,
        int overall,
        Xoshiro256StarStar rng)
    {
        var profile = PositionWeights.GetProfile((PlayerPosition)position);
        var isKeeper = position == Position.GOL;

        if (isKeeper)
        {
            // Keeper outfield stats sit 4–14 below the overall where the profile weight is at
            // least 0.08, and 18–32 below otherwise. Goalkeeping sits −2 to +3 around the overall.
            return (
                DeriveKeeperOutfieldStat(overall, profile.Velocidade, rng),
                DeriveKeeperOutfieldStat(overall, profile.Finalizacao, rng),
                DeriveKeeperOutfieldStat(overall, profile.Passe, rng),
                DeriveKeeperOutfieldStat(overall, profile.Tecnica, rng),
                DeriveKeeperOutfieldStat(overall, profile.Defesa, rng),
                DeriveKeeperOutfieldStat(overall, profile.Forca, rng),
                DeriveKeeperOutfieldStat(overall, profile.Resistencia, rng),
                ClampAttr(overall + rng.NextIntInclusive(-2, 3)));
        }

        // Outfield youths get a goalkeeping value of 15–24, whatever their overall.
        return (
            DeriveOutfieldStat(overall, profile.Velocidade, rng),
            DeriveOutfieldStat(overall, profile.Finalizacao, rng),
            DeriveOutfieldStat(overall, profile.Passe, rng),
            DeriveOutfieldStat(overall, profile.Tecnica, rng),
            DeriveOutfieldStat(overall, profile.Defesa, rng),
            DeriveOutfieldStat(overall, profile.Forca, rng),
            DeriveOutfieldStat(overall, profile.Resistencia, rng),
            rng.NextIntInclusive(15, 24));
    }

    private static int DeriveOutfieldStat(int overall, double weight, Xoshiro256StarStar rng)
    {
        // Example at overall 65: weight 0.25 gives 62–70, weight 0.12 gives 58–68, weight 0.05
        // gives 50–61, and weight 0 gives 40–53.
        if (weight >= 0.20)
        {
            return ClampAttr(overall + rng.NextIntInclusive(-3, 5));
        }

        if (weight >= 0.10)
        {
            return ClampAttr(overall + rng.NextIntInclusive(-7, 3));
        }

        if (weight > 0d)
        {
            return ClampAttr(overall - rng.NextIntInclusive(4, 15));
        }

        return ClampAttr(overall - rng.NextIntInclusive(12, 25));
    }

    private static int DeriveKeeperOutfieldStat(int overall, double weight, Xoshiro256StarStar rng)
    {
        if (weight >= 0.08)
        {
            return ClampAttr(overall - rng.NextIntInclusive(4, 14));
        }

        return ClampAttr(overall - rng.NextIntInclusive(18, 32));
    }

    /// <summary>
    /// Every attribute is kept within 15–99, while the overall has its own 40–99 clamp.
    /// </summary>
    private static int ClampAttr(int value) => Math.Clamp(value, 15, 99);
}
