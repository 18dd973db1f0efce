/*
 * Holds the full set of engine tuning numbers as one immutable record. Every property is init-only
 * with a default, so a config cannot change once built, and variants come from object initializers
 * or with-expressions on Default. The members are plain doubles and ints grouped by topic, with no
 * logic, validation or cross-checks between them. Several groups are weighted splits whose
 * defaults sum to exactly 1.00, and others are Min/Max pairs, so overriding one member of a group
 * changes how it relates to the rest. As a record, two configs holding equal values compare equal.
 */
namespace FenlaNia.Engine.Contracts
{
    public sealed record BalanceConfig
    {
        /// <summary>
        /// Built once, when the type is first used, and shared by every reader. Since no property
        /// has a setter it cannot be altered in place, and `Default with { HomeAdvantageBonus = 0.0
        /// }` yields a separate instance with only that value changed.
        /// </summary>
        public static BalanceConfig Default { get; } = new();
        
        /// <summary>
        /// Defaults give 165.0 + 35.0 = 200.0 for the sum of these two. The second is stored as a
        /// span rather than an upper value, so raising HeightMinCm alone moves that sum too.
        /// </summary>
        public double HeightMinCm { get; init; } = 165.0;
        public double HeightSpanCm { get; init; } = 35.0;

        /// <summary>
        /// The two weights sum to 0.60 + 0.40 = 1.00, and changing one without the other moves that
        /// total away from 1.
        /// </summary>
        public double AerialHeightWeight { get; init; } = 0.60;
        public double AerialSecondaryWeight { get; init; } = 0.40;
        /// <summary>
        /// The five factors descend 1.00, 0.92, 0.82, 0.65, 0.30, and only the first is exactly
        /// 1.00.
        /// </summary>
        public double PrimaryPositionFactor { get; init; } = 1.00;
        public double SecondaryPositionFactor { get; init; } = 0.92;
        public double NaturalNeighborPositionFactor { get; init; } = 0.82;
        public double OutOfPositionFactor { get; init; } = 0.65;
        public double GoalkeeperMismatchFactor { get; init; } = 0.30;

        /// <summary>
        /// EnergyMinClamp (10.0) sits 60 points below this threshold (70.0). Keep that order when
        /// overriding, because nothing here enforces it.
        /// </summary>
        public double EnergyFullThreshold { get; init; } = 70.0;
        public double EnergyMinClamp { get; init; } = 10.0;
        public double EnergyMinFactor { get; init; } = 0.72;
        /// <summary>
        /// 0.94 and 1.06 sit symmetrically, 0.06 either side of 1.0.
        /// </summary>
        public double MoraleMinFactor { get; init; } = 0.94;
        public double MoraleMaxFactor { get; init; } = 1.06;

        public double NoVolanteDefensePenalty { get; init; } = 0.06;
        public double NoMeiaThroughBallMultiplier { get; init; } = 0.65;
        public double NoMeiaWingPlayMultiplier { get; init; } = 1.20;
        public double NoMeiaSetPieceMultiplier { get; init; } = 1.15;

        /// <summary>
        /// The attack bonus of 0.18 is twice the defense penalty of 0.09.
        /// </summary>
        public double Formation424AttackBonus { get; init; } = 0.18;
        public double Formation424DefensePenalty { get; init; } = 0.09;
        public double Formation424MidfieldPenalty { get; init; } = 0.01;
        public double Formation424CounterConcededMultiplier { get; init; } = 1.30;

        /// <summary>
        /// The four posture groups pair a bonus and a penalty of equal size: 0.22/0.22 here and for
        /// AllOut, 0.08/0.08 for Defensive and Offensive. Their counter multipliers climb 0.40,
        /// 0.75, 1.25 and 1.85 from this group to AllOut.
        /// </summary>
        public double UltraDefensiveDefenseBonus { get; init; } = 0.22;
        public double UltraDefensiveAttackPenalty { get; init; } = 0.22;
        public double UltraDefensiveCounterConcededMultiplier { get; init; } = 0.40;

        public double DefensiveDefenseBonus { get; init; } = 0.08;
        public double DefensiveAttackPenalty { get; init; } = 0.08;
        public double DefensiveCounterConcededMultiplier { get; init; } = 0.75;

        public double OffensiveAttackBonus { get; init; } = 0.08;
        public double OffensiveDefensePenalty { get; init; } = 0.08;
        public double OffensiveCounterConcededMultiplier { get; init; } = 1.25;

        public double AllOutAttackBonus { get; init; } = 0.22;
        public double AllOutDefensePenalty { get; init; } = 0.22;
        public double AllOutCounterConcededMultiplier { get; init; } = 1.85;

        public double PossessionMidfieldBonus { get; init; } = 0.06;
        public double PossessionThroughBallMultiplier { get; init; } = 1.25;
        public double PossessionDefensePenaltyVsCounter { get; init; } = 0.04;

        public double CounterAttackMaxAttackBonus { get; init; } = 0.07;
        public double CounterAttackFrequencyMultiplier { get; init; } = 1.35;

        public double HighPressMidfieldBonus { get; init; } = 0.05;
        public double HighPressDefenseBonus { get; init; } = 0.04;
        public double HighPressStealMultiplier { get; init; } = 2.00;
        public double HighPressFatigueMultiplier { get; init; } = 1.25;
        public double HighPressFoulMultiplier { get; init; } = 1.15;

        /// <summary>
        /// This is the only negative default outside the rating group: -0.03 here against
        /// IntenseOverallModifier at +0.04. The sign is part of the stored value.
        /// </summary>
        public double ConservativeOverallModifier { get; init; } = -0.03;
        public double ConservativeFatigueMultiplier { get; init; } = 0.80;
        public double ConservativeFoulMultiplier { get; init; } = 0.75;

        public double IntenseOverallModifier { get; init; } = 0.04;
        public double IntenseFatigueMultiplier { get; init; } = 1.30;
        public double IntenseFoulMultiplier { get; init; } = 1.30;
        public double IntenseCardMultiplier { get; init; } = 1.30;

        public double EasyDifficultyStrengthBonus { get; init; } = 0.06;
        public double HomeAdvantageBonus { get; init; } = 0.05;
        public double DerbyFoulAndCardMultiplier { get; init; } = 1.15;
        public double DerbyEmotionalVariance { get; init; } = 0.02;

        public double ManDownSectorPenaltyPerPlayer { get; init; } = 0.14;
        public double ManDownFatigueMultiplierPerPlayer { get; init; } = 0.18;

        public double BaseFatiguePerMinute { get; init; } = 0.30;
        public double FatigueResistanceReference { get; init; } = 50.0;
        /// <summary>
        /// The reference of 50.0 is below the high mark of 90.0, and the factor bounds 0.55 and
        /// 1.40 bracket 1.0.
        /// </summary>
        public double FatigueResistanceHigh { get; init; } = 90.0;
        public double FatigueResistanceHighReduction { get; init; } = 0.30;
        public double MinFatigueResistanceFactor { get; init; } = 0.55;
        public double MaxFatigueResistanceFactor { get; init; } = 1.40;
        public double GoalkeeperFatigueMultiplier { get; init; } = 0.35;

        public double EventTriggerProbabilityPerMinute { get; init; } = 0.295;
        public double InitiativeLogisticSlope { get; init; } = 0.057;

        /// <summary>
        /// Each Min is below its Max by default (1 to 4, and 2 to 6). These are ints, so overrides
        /// must be whole numbers, and values are stored as given, so keep each Min at or below its
        /// Max.
        /// </summary>
        public int FirstHalfStoppageMin { get; init; } = 1;
        public int FirstHalfStoppageMax { get; init; } = 4;
        public int SecondHalfStoppageMin { get; init; } = 2;
        public int SecondHalfStoppageMax { get; init; } = 6;
        public int PostGoalCooldownMinutes { get; init; } = 2;

        /// <summary>
        /// These two per-minute pairs line up with the default PostGoalCooldownMinutes of 2.
        /// Raising that value adds no third multiplier here.
        /// </summary>
        public double PostGoalMinute1TriggerMultiplier { get; init; } = 0.20;
        public double PostGoalMinute2TriggerMultiplier { get; init; } = 0.60;
        public double PostGoalMinute1GoalConversionMultiplier { get; init; } = 0.30;
        public double PostGoalMinute2GoalConversionMultiplier { get; init; } = 0.75;

        /// <summary>
        /// With the base weights, the five categories sum to 0.540 + 0.035 + 0.285 + 0.120 + 0.020
        /// = 1.000. Swapping in both max weights (0.085 and 0.060) gives 1.090 instead.
        /// </summary>
        public double CategoryOffensivePlayWeight { get; init; } = 0.540;
        public double CategoryBuildupErrorBaseWeight { get; init; } = 0.035;
        public double CategoryBuildupErrorMaxWeight { get; init; } = 0.085;
        public double CategoryFoulWeight { get; init; } = 0.285;
        public double CategoryCornerWeight { get; init; } = 0.120;
        public double CategoryInjuryBaseWeight { get; init; } = 0.020;
        public double CategoryInjuryLowEnergyMaxWeight { get; init; } = 0.060;
        public double InjuryLowEnergyThreshold { get; init; } = 35.0;

        /// <summary>
        /// The four weights sum to 0.30 + 0.32 + 0.18 + 0.20 = 1.00.
        /// </summary>
        public double OffensiveCrossWeight { get; init; } = 0.30;
        public double OffensiveThroughBallWeight { get; init; } = 0.32;
        public double OffensiveCounterAttackWeight { get; init; } = 0.18;
        public double OffensiveLongShotWeight { get; init; } = 0.20;

        /// <summary>
        /// The natural-foot and inverted-foot sets mirror each other. Cross is 1.18 against 0.82,
        /// and assist and finish are 1.12 against 0.88, each pair lying the same distance either
        /// side of 1.0. Finish moves opposite to cross and assist in both sets.
        /// </summary>
        public double WingerNaturalFootCrossMultiplier { get; init; } = 1.18;
        public double WingerNaturalFootAssistMultiplier { get; init; } = 1.12;
        public double WingerNaturalFootFinishMultiplier { get; init; } = 0.88;
        public double WingerInvertedFootCrossMultiplier { get; init; } = 0.82;
        public double WingerInvertedFootAssistMultiplier { get; init; } = 0.88;
        public double WingerInvertedFootFinishMultiplier { get; init; } = 1.12;

        public double GoalkeeperAerialClaimBaseChance { get; init; } = 0.15;
        public double GoalkeeperAerialClaimSlope { get; init; } = 0.0035;
        public double GoalkeeperReachImpactFactor { get; init; } = 0.18;
        public double CrossHeaderShare { get; init; } = 0.70;

        public double CrossShotCreationBaseChance { get; init; } = 0.62;
        public double CrossGoalBaseConversion { get; init; } = 0.16;
        public double ThroughBallShotCreationBaseChance { get; init; } = 0.62;
        public double ThroughBallGoalBaseConversion { get; init; } = 0.184;
        public double CounterAttackShotCreationBaseChance { get; init; } = 0.63;
        public double CounterAttackGoalBaseConversion { get; init; } = 0.194;
        public double LongShotGoalBaseConversion { get; init; } = 0.083;
        public double CornerShotCreationBaseChance { get; init; } = 0.54;
        public double CornerGoalBaseConversion { get; init; } = 0.128;
        public double IndirectFreeKickShotCreationBaseChance { get; init; } = 0.52;
        public double IndirectFreeKickGoalBaseConversion { get; init; } = 0.118;
        public double DirectFreeKickGoalBaseConversion { get; init; } = 0.114;
        public double BuildupErrorConversionBonus { get; init; } = 0.115;
        public double ShotWoodworkChanceOnMiss { get; init; } = 0.12;
        public double RatingDiffConversionSlope { get; init; } = 0.00035;
        public double SectorDiffConversionSlope { get; init; } = 0.0015;
        public double RatingDiffCreationSlope { get; init; } = 0.0007;

        /// <summary>
        /// The four weights sum to 0.644 + 0.18 + 0.14 + 0.036 = 1.000, so adjusting one needs an
        /// offsetting change elsewhere to keep that total.
        /// </summary>
        public double FoulMidfieldWeight { get; init; } = 0.644;
        public double FoulLateralWeight { get; init; } = 0.18;
        public double FoulDirectFreeKickWeight { get; init; } = 0.14;
        public double FoulPenaltyWeight { get; init; } = 0.036;

        public double YellowCardBaseProbability { get; init; } = 0.50;
        public double SecondYellowCardProbabilityMultiplier { get; init; } = 0.32;
        public double DirectRedCardBaseProbability { get; init; } = 0.010;

        /// <summary>
        /// The four rates sum to 0.76 + 0.14 + 0.05 + 0.05 = 1.00. PenaltyReboundGoalProbability is
        /// not part of that total.
        /// </summary>
        public double PenaltyGoalBaseRate { get; init; } = 0.76;
        public double PenaltySaveBaseRate { get; init; } = 0.14;
        public double PenaltyReboundGoalProbability { get; init; } = 0.20;
        public double PenaltyWoodworkBaseRate { get; init; } = 0.05;
        public double PenaltyMissBaseRate { get; init; } = 0.05;

        /// <summary>
        /// The two shares sum to 0.93, leaving 0.07 outside both. The round ranges 1–2, 3–5 and
        /// 6–10 are contiguous and do not overlap.
        /// </summary>
        public double InjuryLightShare { get; init; } = 0.65;
        public double InjuryMediumShare { get; init; } = 0.28;
        public int InjuryLightMinRounds { get; init; } = 1;
        public int InjuryLightMaxRounds { get; init; } = 2;
        public int InjuryMediumMinRounds { get; init; } = 3;
        public int InjuryMediumMaxRounds { get; init; } = 5;
        public int InjurySevereMinRounds { get; init; } = 6;
        public int InjurySevereMaxRounds { get; init; } = 10;

        /// <summary>
        /// RatingBase 6.0 lies between RatingMin 3.0 and RatingMax 10.0. Each penalty below is
        /// stored with its negative sign already applied.
        /// </summary>
        public double RatingBase { get; init; } = 6.0;
        public double RatingMin { get; init; } = 3.0;
        public double RatingMax { get; init; } = 10.0;
        public double RatingGoalBonus { get; init; } = 1.1;
        public double RatingAssistBonus { get; init; } = 0.6;
        public double RatingShotOnTargetBonus { get; init; } = 0.25;
        public double RatingSaveBonus { get; init; } = 0.10;
        public double RatingHardSaveBonus { get; init; } = 0.25;
        public double RatingPenaltySavedBonus { get; init; } = 1.20;
        public double RatingGoalConcededPenalty { get; init; } = -0.20;
        public double RatingPenaltyMissedPenalty { get; init; } = -0.80;
        /// <summary>
        /// At -1.0 this is the largest negative after RatingRedCardPenalty at -1.50.
        /// </summary>
        public double RatingBuildupErrorGoalConcededPenalty { get; init; } = -1.0;
        public double RatingCleanSheetBonus { get; init; } = 0.50;
        public double RatingYellowCardPenalty { get; init; } = -0.30;
        public double RatingRedCardPenalty { get; init; } = -1.50;
        /// <summary>
        /// Win and loss values are equal in size, +0.30 and -0.30.
        /// </summary>
        public double RatingTeamWinBonus { get; init; } = 0.30;
        public double RatingTeamLossPenalty { get; init; } = -0.30;
    }
}
