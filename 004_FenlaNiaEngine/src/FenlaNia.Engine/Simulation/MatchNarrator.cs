/*
 * Builds Portuguese commentary lines for match events by choosing one of several templates for
 * each kind of event and filling in clubs, players, scores or injury lengths. Each event method
 * maps its inputs to a NarrationCategory and that category's template array, then calls Pick. Pick
 * asks PickIndex for an index drawn from the injected generator. PickIndex avoids indices used
 * recently in the category and, when a goal origin is passed, the last index used for that
 * category and origin. Because this history lives on the instance, the output depends on the seed
 * and the order of calls; the static helpers use no randomness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Random;

namespace FenlaNia.Engine.Simulation;

/// <summary>
/// Instance state is the generator reference, the two history dictionaries and
/// LastSelectedTemplateIndex; the template arrays are static and shared by every instance, so two
/// narrators differ only in seed and history.
/// </summary>
internal sealed class MatchNarrator
{
    /// <summary>
    /// The only source of randomness here. PickIndex draws from it once per pick when a category
    /// has more than one template, and not at all otherwise. The field keeps the passed reference,
    /// so any other code using the same instance sees its sequence moved on by every narration
    /// call.
    /// </summary>
    private readonly Xoshiro256StarStar _rng;
    /// <summary>
    /// Recently chosen indices per category, oldest first, kept to the category's cooldown length
    /// of 1, 2 or 3. Keyed by category alone, so picks for different goal origins that land in the
    /// same category share one history.
    /// </summary>
    private readonly Dictionary<NarrationCategory, Queue<int>> _recentIndicesByCategory = new();
    /// <summary>
    /// Last index chosen for each category and goal origin pair. It is written only when a non-None
    /// origin reaches PickIndex, and that index is left out of the candidates on the next pick for
    /// the same pair.
    /// </summary>
    private readonly Dictionary<(NarrationCategory Category, GoalOrigin Origin), int> _lastIndexByCategoryOrigin = new();

    /// <summary>
    /// Index chosen by the most recent Pick in any category, or -1 before the first pick. Every
    /// event method that goes through Pick overwrites it, so read it right after the call it should
    /// describe; together with that call's category, it lets RenderGoalTemplate rebuild the same
    /// line.
    /// </summary>
    internal int LastSelectedTemplateIndex { get; private set; } = -1;

    /// <summary>
    /// Rejects a null generator at construction so PickIndex can draw without checking it.
    /// </summary>
    public MatchNarrator(Xoshiro256StarStar rng)
    {
        _rng = rng ?? throw new ArgumentNullException(nameof(rng));
    }

    /// <summary>
    /// Home club first, then away. Six kickoff lines give a cooldown of 3, so a line can come back
    /// only after three other kickoff picks on this instance.
    /// </summary>
    public string KickOff(string homeClub, string awayClub)
    {
        return Pick(NarrationCategory.KickOff, KickOffTemplates)(homeClub, awayClub);
    }

    /// <summary>
    /// Arguments run home name, home goals, away name, away goals; the templates print the score as
    /// home goals x away goals, whatever the argument order.
    /// </summary>
    public string HalfTime(string homeClub, int homeGoals, string awayClub, int awayGoals)
    {
        return Pick(NarrationCategory.HalfTime, HalfTimeTemplates)(homeClub, homeGoals, awayClub, awayGoals);
    }

    /// <summary>
    /// Picks the draw or win category from the final score alone; shootout results have their own
    /// method and category.
    /// </summary>
    public string FullTime(string homeClub, int homeGoals, string awayClub, int awayGoals)
    {
        // Equal scores, 0 x 0 included, use the draw lines, which take no winner argument.
        if (homeGoals == awayGoals)
        {
            return Pick(NarrationCategory.FullTimeDraw, FullTimeDrawTemplates)(homeClub, homeGoals, awayClub, awayGoals);
        }

        // The side with more goals is named as winner, e.g. 1 x 3 gives the away club. The score
        // arguments stay in home/away order so the printed score still shows the home side first.
        var winnerClub = homeGoals > awayGoals ? homeClub : awayClub;
        return Pick(NarrationCategory.FullTimeWin, FullTimeWinTemplates)(winnerClub, homeClub, homeGoals, awayClub, awayGoals);
    }

    /// <summary>
    /// Regular-time goals and shootout penalties are passed side by side for each club. The lines
    /// print the regular score first, then the penalty score. Four templates give a cooldown of 2.
    /// </summary>
    public string FullTimeAfterShootout(string homeClub, int homeGoals, int homePenalties, string awayClub, int awayGoals, int awayPenalties)
    {
        return Pick(NarrationCategory.FullTimeAfterShootout, FullTimeAfterShootoutTemplates)(
            homeClub, homeGoals, homePenalties, awayClub, awayGoals, awayPenalties);
    }

    /// <summary>
    /// The category comes from the origin and, for seven origins, from whether there is an
    /// assister. No origin is passed to Pick here, so goals keep only the per-category history and
    /// no per-origin memory.
    /// </summary>
    public string Goal(GoalOrigin origin, string scoringClub, string concedingClub, string scorer, string? assister)
    {
        // A null assister selects the Solo array, so the Assist templates always receive a
        // non-null assister. DirectFreeKick and PossessionErrorSteal ignore the assister, and
        // every other origin, None included, uses the generic lines. Example: CounterAttack with
        // no assister uses GoalCounterAttackSolo, five lines with a cooldown of 2.
        return origin switch
        {
            GoalOrigin.CrossHeader => assister is null
                ? Pick(NarrationCategory.GoalCrossHeaderSolo, GoalCrossHeaderSoloTemplates)(scoringClub, concedingClub, scorer)
                : Pick(NarrationCategory.GoalCrossHeaderAssist, GoalCrossHeaderAssistTemplates)(scoringClub, concedingClub, scorer, assister),
            GoalOrigin.CrossVolley => assister is null
                ? Pick(NarrationCategory.GoalCrossVolleySolo, GoalCrossVolleySoloTemplates)(scoringClub, concedingClub, scorer)
                : Pick(NarrationCategory.GoalCrossVolleyAssist, GoalCrossVolleyAssistTemplates)(scoringClub, concedingClub, scorer, assister),
            GoalOrigin.CornerHeader => assister is null
                ? Pick(NarrationCategory.GoalCornerHeaderSolo, GoalCornerHeaderSoloTemplates)(scoringClub, concedingClub, scorer)
                : Pick(NarrationCategory.GoalCornerHeaderAssist, GoalCornerHeaderAssistTemplates)(scoringClub, concedingClub, scorer, assister),
            GoalOrigin.IndirectFreeKickHeader => assister is null
                ? Pick(NarrationCategory.GoalIndirectFreeKickHeaderSolo, GoalIndirectFreeKickHeaderSoloTemplates)(scoringClub, concedingClub, scorer)
                : Pick(NarrationCategory.GoalIndirectFreeKickHeaderAssist, GoalIndirectFreeKickHeaderAssistTemplates)(scoringClub, concedingClub, scorer, assister),
            GoalOrigin.ThroughBall => assister is null
                ? Pick(NarrationCategory.GoalThroughBallSolo, GoalThroughBallSoloTemplates)(scoringClub, concedingClub, scorer)
                : Pick(NarrationCategory.GoalThroughBallAssist, GoalThroughBallAssistTemplates)(scoringClub, concedingClub, scorer, assister),
            GoalOrigin.CounterAttack => assister is null
                ? Pick(NarrationCategory.GoalCounterAttackSolo, GoalCounterAttackSoloTemplates)(scoringClub, concedingClub, scorer)
                : Pick(NarrationCategory.GoalCounterAttackAssist, GoalCounterAttackAssistTemplates)(scoringClub, concedingClub, scorer, assister),
            GoalOrigin.LongShot => assister is null
                ? Pick(NarrationCategory.GoalLongShotSolo, GoalLongShotSoloTemplates)(scoringClub, concedingClub, scorer)
                : Pick(NarrationCategory.GoalLongShotAssist, GoalLongShotAssistTemplates)(scoringClub, concedingClub, scorer, assister),
            GoalOrigin.DirectFreeKick => Pick(NarrationCategory.GoalDirectFreeKick, GoalDirectFreeKickTemplates)(scoringClub, concedingClub, scorer),
            GoalOrigin.PossessionErrorSteal => Pick(NarrationCategory.GoalPossessionErrorSteal, GoalPossessionErrorStealTemplates)(scoringClub, concedingClub, scorer),
            _ => Pick(NarrationCategory.GoalGeneric, GoalGenericTemplates)(scoringClub, concedingClub, scorer)
        };
    }

    /// <summary>
    /// The origin is passed to Pick, so besides the category history, the last line used for this
    /// exact origin is held back on the next call with it.
    /// </summary>
    public string GoalkeeperAerialClaim(string goalkeeper, string crosser, GoalOrigin origin)
    {
        // Corner and indirect free kick origins have their own lines; every other origin,
        // CrossHeader and None included, uses the cross lines. The origins sharing
        // AerialClaimCross share its recent queue but each keeps its own blocked index.
        return origin switch
        {
            GoalOrigin.CornerHeader => Pick(NarrationCategory.AerialClaimCorner, AerialClaimCornerTemplates, origin)(goalkeeper, crosser),
            GoalOrigin.IndirectFreeKickHeader => Pick(NarrationCategory.AerialClaimIndirectFreeKick, AerialClaimIndirectFreeKickTemplates, origin)(goalkeeper, crosser),
            _ => Pick(NarrationCategory.AerialClaimCross, AerialClaimCrossTemplates, origin)(goalkeeper, crosser)
        };
    }

    /// <summary>
    /// The origin always reaches Pick, so even the single hard-save category remembers a separate
    /// last index for each origin.
    /// </summary>
    public string Save(string goalkeeper, string shooter, GoalOrigin origin, bool isHardSave)
    {
        // Hard saves skip every origin-specific category. With eight lines the cooldown is 3, and
        // with one more index blocked for the origin at least four candidates remain.
        if (isHardSave)
        {
            return Pick(NarrationCategory.SaveHard, SaveHardTemplates, origin)(goalkeeper, shooter);
        }

        // Header origins from crosses, corners and indirect free kicks share SaveHeader; any
        // origin not listed, such as ThroughBall or None, uses SaveGeneral. SaveLongShot and
        // SaveDirectFreeKick are each reached by one origin, so their blocked index is always the
        // category's previous pick.
        return origin switch
        {
            GoalOrigin.LongShot => Pick(NarrationCategory.SaveLongShot, SaveLongShotTemplates, origin)(goalkeeper, shooter),
            GoalOrigin.DirectFreeKick => Pick(NarrationCategory.SaveDirectFreeKick, SaveDirectFreeKickTemplates, origin)(goalkeeper, shooter),
            GoalOrigin.CrossHeader or GoalOrigin.CornerHeader or GoalOrigin.IndirectFreeKickHeader =>
                Pick(NarrationCategory.SaveHeader, SaveHeaderTemplates, origin)(goalkeeper, shooter),
            _ => Pick(NarrationCategory.SaveGeneral, SaveGeneralTemplates, origin)(goalkeeper, shooter)
        };
    }

    /// <summary>
    /// Uses the same origin grouping as non-hard saves and forwards the origin, so each origin
    /// holds back its previous woodwork line.
    /// </summary>
    public string Woodwork(string shooter, GoalOrigin origin)
    {
        // The three five-line categories run with a cooldown of 2; a blocked origin index as well
        // can exclude three of five lines, which leaves two to choose from.
        return origin switch
        {
            GoalOrigin.DirectFreeKick => Pick(NarrationCategory.WoodworkDirectFreeKick, WoodworkDirectFreeKickTemplates, origin)(shooter),
            GoalOrigin.LongShot => Pick(NarrationCategory.WoodworkLongShot, WoodworkLongShotTemplates, origin)(shooter),
            GoalOrigin.CrossHeader or GoalOrigin.CornerHeader or GoalOrigin.IndirectFreeKickHeader =>
                Pick(NarrationCategory.WoodworkHeader, WoodworkHeaderTemplates, origin)(shooter),
            _ => Pick(NarrationCategory.WoodworkGeneral, WoodworkGeneralTemplates, origin)(shooter)
        };
    }

    /// <summary>
    /// Uses the same grouping as Woodwork with the header arm tested first. The arms never overlap,
    /// so their order does not change which category is chosen.
    /// </summary>
    public string ShotOffTarget(string shooter, GoalOrigin origin)
    {
        // ShotOffTargetGeneral has eight lines and takes every origin not matched above, so many
        // origins share its queue while each keeps its own blocked index.
        return origin switch
        {
            GoalOrigin.CrossHeader or GoalOrigin.CornerHeader or GoalOrigin.IndirectFreeKickHeader =>
                Pick(NarrationCategory.ShotOffTargetHeader, ShotOffTargetHeaderTemplates, origin)(shooter),
            GoalOrigin.DirectFreeKick => Pick(NarrationCategory.ShotOffTargetDirectFreeKick, ShotOffTargetDirectFreeKickTemplates, origin)(shooter),
            GoalOrigin.LongShot => Pick(NarrationCategory.ShotOffTargetLongShot, ShotOffTargetLongShotTemplates, origin)(shooter),
            _ => Pick(NarrationCategory.ShotOffTargetGeneral, ShotOffTargetGeneralTemplates, origin)(shooter)
        };
    }

    /// <summary>
    /// Stealer first, then the defender who lost the ball; swapping the arguments swaps their roles
    /// in the printed line.
    /// </summary>
    public string BuildupErrorSteal(string stealer, string erringDefender)
    {
        return Pick(NarrationCategory.BuildupErrorSteal, BuildupErrorStealTemplates)(stealer, erringDefender);
    }

    /// <summary>
    /// Taker, then club. No origin is passed, so only the category cooldown of 3 for its six lines
    /// applies.
    /// </summary>
    public string DirectFreeKickSetup(string taker, string club)
    {
        return Pick(NarrationCategory.DirectFreeKickSetup, DirectFreeKickSetupTemplates)(taker, club);
    }

    /// <summary>
    /// Taker, then club; seven lines give a cooldown of 3.
    /// </summary>
    public string CornerSetup(string taker, string club)
    {
        return Pick(NarrationCategory.CornerSetup, CornerSetupTemplates)(taker, club);
    }

    /// <summary>
    /// Arguments run club awarded the penalty, fouled player, fouler, which is the order the
    /// template lambdas take them.
    /// </summary>
    public string PenaltyAwarded(string club, string fouledPlayer, string fouler)
    {
        return Pick(NarrationCategory.PenaltyAwarded, PenaltyAwardedTemplates)(club, fouledPlayer, fouler);
    }

    /// <summary>
    /// The shootout flag only switches template arrays. Both have the same three-string shape as
    /// goal templates, and RenderGoalTemplate covers both categories.
    /// </summary>
    public string PenaltyScored(string scoringClub, string concedingClub, string taker, bool isShootout = false)
    {
        return isShootout
            ? Pick(NarrationCategory.PenaltyScoredShootout, PenaltyScoredShootoutTemplates)(scoringClub, concedingClub, taker)
            : Pick(NarrationCategory.PenaltyScoredRegular, PenaltyScoredRegularTemplates)(scoringClub, concedingClub, taker);
    }

    /// <summary>
    /// Goalkeeper first, then taker, for both regular and shootout saves; the flag chooses between
    /// seven regular and six shootout lines.
    /// </summary>
    public string PenaltySaved(string goalkeeper, string taker, bool isShootout = false)
    {
        return isShootout
            ? Pick(NarrationCategory.PenaltySavedShootout, PenaltySavedShootoutTemplates)(goalkeeper, taker)
            : Pick(NarrationCategory.PenaltySavedRegular, PenaltySavedRegularTemplates)(goalkeeper, taker);
    }

    /// <summary>
    /// Same three-string shape as goal templates, and included in RenderGoalTemplate's catalogue,
    /// so a rebound goal line can be rebuilt from its category and index.
    /// </summary>
    public string PenaltyReboundGoal(string scoringClub, string concedingClub, string scorer)
    {
        return Pick(NarrationCategory.PenaltyReboundGoal, PenaltyReboundGoalTemplates)(scoringClub, concedingClub, scorer);
    }

    /// <summary>
    /// One argument, the taker; six lines give a cooldown of 3.
    /// </summary>
    public string PenaltyWoodwork(string taker)
    {
        return Pick(NarrationCategory.PenaltyWoodwork, PenaltyWoodworkTemplates)(taker);
    }

    /// <summary>
    /// Same shape and cooldown as PenaltyWoodwork, with its own history because the category
    /// differs.
    /// </summary>
    public string PenaltyMissed(string taker)
    {
        return Pick(NarrationCategory.PenaltyMissed, PenaltyMissedTemplates)(taker);
    }

    /// <summary>
    /// isLateral chooses the wide-area lines, which lead into a cross into the box; otherwise the
    /// eight midfield lines are used, with a cooldown of 3.
    /// </summary>
    public string Foul(string fouler, string fouled, bool isLateral)
    {
        return isLateral
            ? Pick(NarrationCategory.FoulLateral, FoulLateralTemplates)(fouler, fouled)
            : Pick(NarrationCategory.FoulMidfield, FoulMidfieldTemplates)(fouler, fouled);
    }

    /// <summary>
    /// Player, then club; eight lines give a cooldown of 3.
    /// </summary>
    public string YellowCard(string player, string club)
    {
        return Pick(NarrationCategory.YellowCard, YellowCardTemplates)(player, club);
    }

    /// <summary>
    /// Player, then club; this method does not check how many cards the player already has.
    /// </summary>
    public string SecondYellowRedCard(string player, string club)
    {
        return Pick(NarrationCategory.SecondYellowRedCard, SecondYellowRedCardTemplates)(player, club);
    }

    /// <summary>
    /// Player, then club; six lines give a cooldown of 3.
    /// </summary>
    public string DirectRedCard(string player, string club)
    {
        return Pick(NarrationCategory.DirectRedCard, DirectRedCardTemplates)(player, club);
    }

    /// <summary>
    /// Rounds is printed exactly as given, with no range check.
    /// </summary>
    public string Injury(string player, string club, InjurySeverity severity, int rounds)
    {
        // Severe and Medium have their own lines; any other severity value falls to the light
        // lines. Each array has four lines, so the cooldown is 2.
        return severity switch
        {
            InjurySeverity.Severe => Pick(NarrationCategory.InjurySevere, InjurySevereTemplates)(player, club, rounds),
            InjurySeverity.Medium => Pick(NarrationCategory.InjuryMedium, InjuryMediumTemplates)(player, club, rounds),
            _ => Pick(NarrationCategory.InjuryLight, InjuryLightTemplates)(player, club, rounds)
        };
    }

    /// <summary>
    /// Static and fixed: no template choice, so it leaves the generator, the history and
    /// LastSelectedTemplateIndex untouched.
    /// </summary>
    public static string Substitution(string club, string playerIn, string playerOut)
    {
        return $"Substituição no {club}: entra {playerIn} no lugar de {playerOut}.";
    }

    /// <summary>
    /// Static and fixed like Substitution; detail is inserted exactly as given for formation,
    /// posture, style and intensity changes.
    /// </summary>
    public static string TacticalChange(string club, MatchCommandType commandType, string detail)
    {
        // Set-piece taker changes and position swaps ignore detail. Any other command type prints
        // detail in parentheses, so the change is still named.
        return commandType switch
        {
            MatchCommandType.ChangeFormation => $"Mudança tática no {club}: a equipe passa a jogar no esquema {detail}.",
            MatchCommandType.ChangePosture => $"Ajuste no {club}: postura alterada para {detail}.",
            MatchCommandType.ChangeStyle => $"Ajuste no {club}: estilo de jogo alterado para {detail}.",
            MatchCommandType.ChangeIntensity => $"Ajuste no {club}: intensidade alterada para {detail}.",
            MatchCommandType.ChangeSetPieceTakers => $"Ajuste no " + club + ": cobradores de bola parada atualizados.",
            MatchCommandType.SwapPositions => "Ajuste tático no " + club + ": posicionamento em campo reorganizado.",
            _ => $"Ajuste tático realizado pelo {club} ({detail})."
        };
    }

    /// <summary>
    /// Returns FormationDefinition's display name unchanged.
    /// </summary>
    public static string FormatFormationName(Formation formation)
    {
        return FormationDefinition.GetDisplayName(formation);
    }

    /// <summary>
    /// The five known postures get display labels with spaces and accents; any other value falls
    /// back to the enum name from ToString.
    /// </summary>
    public static string FormatPostureName(TacticalPosture posture)
    {
        return posture switch
        {
            TacticalPosture.RetrancaMaxima => "Retranca Máxima",
            TacticalPosture.Defensiva => "Defensiva",
            TacticalPosture.Equilibrada => "Equilibrada",
            TacticalPosture.Ofensiva => "Ofensiva",
            TacticalPosture.TudoOuNada => "Tudo ou Nada",
            _ => posture.ToString()
        };
    }

    /// <summary>
    /// Rebuilds a goal or penalty-goal line from a category and index without touching the
    /// generator or the history, for example using the category and LastSelectedTemplateIndex of an
    /// earlier call. An index outside the category's array throws IndexOutOfRangeException on the
    /// array access.
    /// </summary>
    internal static string RenderGoalTemplate(NarrationCategory category, int index, string scoringClub, string concedingClub, string scorer, string? assister)
    {
        // Assist categories pass assister with the null-forgiving operator, so callers must supply
        // a non-null assister for them; Solo, free-kick, generic and penalty categories ignore it.
        // Any non-goal category, such as SaveHard, throws ArgumentOutOfRangeException.
        return category switch
        {
            NarrationCategory.GoalCrossHeaderAssist => GoalCrossHeaderAssistTemplates[index](scoringClub, concedingClub, scorer, assister!),
            NarrationCategory.GoalCrossHeaderSolo => GoalCrossHeaderSoloTemplates[index](scoringClub, concedingClub, scorer),
            NarrationCategory.GoalCrossVolleyAssist => GoalCrossVolleyAssistTemplates[index](scoringClub, concedingClub, scorer, assister!),
            NarrationCategory.GoalCrossVolleySolo => GoalCrossVolleySoloTemplates[index](scoringClub, concedingClub, scorer),
            NarrationCategory.GoalCornerHeaderAssist => GoalCornerHeaderAssistTemplates[index](scoringClub, concedingClub, scorer, assister!),
            NarrationCategory.GoalCornerHeaderSolo => GoalCornerHeaderSoloTemplates[index](scoringClub, concedingClub, scorer),
            NarrationCategory.GoalIndirectFreeKickHeaderAssist => GoalIndirectFreeKickHeaderAssistTemplates[index](scoringClub, concedingClub, scorer, assister!),
            NarrationCategory.GoalIndirectFreeKickHeaderSolo => GoalIndirectFreeKickHeaderSoloTemplates[index](scoringClub, concedingClub, scorer),
            NarrationCategory.GoalThroughBallAssist => GoalThroughBallAssistTemplates[index](scoringClub, concedingClub, scorer, assister!),
            NarrationCategory.GoalThroughBallSolo => GoalThroughBallSoloTemplates[index](scoringClub, concedingClub, scorer),
            NarrationCategory.GoalCounterAttackAssist => GoalCounterAttackAssistTemplates[index](scoringClub, concedingClub, scorer, assister!),
            NarrationCategory.GoalCounterAttackSolo => GoalCounterAttackSoloTemplates[index](scoringClub, concedingClub, scorer),
            NarrationCategory.GoalLongShotAssist => GoalLongShotAssistTemplates[index](scoringClub, concedingClub, scorer, assister!),
            NarrationCategory.GoalLongShotSolo => GoalLongShotSoloTemplates[index](scoringClub, concedingClub, scorer),
            NarrationCategory.GoalDirectFreeKick => GoalDirectFreeKickTemplates[index](scoringClub, concedingClub, scorer),
            NarrationCategory.GoalPossessionErrorSteal => GoalPossessionErrorStealTemplates[index](scoringClub, concedingClub, scorer),
            NarrationCategory.GoalGeneric => GoalGenericTemplates[index](scoringClub, concedingClub, scorer),
            NarrationCategory.PenaltyScoredRegular => PenaltyScoredRegularTemplates[index](scoringClub, concedingClub, scorer),
            NarrationCategory.PenaltyScoredShootout => PenaltyScoredShootoutTemplates[index](scoringClub, concedingClub, scorer),
            NarrationCategory.PenaltyReboundGoal => PenaltyReboundGoalTemplates[index](scoringClub, concedingClub, scorer),
            _ => throw new ArgumentOutOfRangeException(nameof(category), category, "Categoria não pertence ao catálogo de gols.")
        };
    }

    /// <summary>
    /// Reports the template count for a category, which is the exclusive upper bound for an index
    /// given to RenderGoalTemplate. Categories not listed return 0 instead of throwing.
    /// </summary>
    internal static int GetTemplateCount(NarrationCategory category)
    {
        // Each arm must name the same array the matching event method passes to Pick, or counts
        // and recorded indices would describe different lists.
        return category switch
        {
            NarrationCategory.KickOff => KickOffTemplates.Length,
            NarrationCategory.HalfTime => HalfTimeTemplates.Length,
            NarrationCategory.FullTimeDraw => FullTimeDrawTemplates.Length,
            NarrationCategory.FullTimeWin => FullTimeWinTemplates.Length,
            NarrationCategory.FullTimeAfterShootout => FullTimeAfterShootoutTemplates.Length,
            NarrationCategory.GoalCrossHeaderAssist => GoalCrossHeaderAssistTemplates.Length,
            NarrationCategory.GoalCrossHeaderSolo => GoalCrossHeaderSoloTemplates.Length,
            NarrationCategory.GoalCrossVolleyAssist => GoalCrossVolleyAssistTemplates.Length,
            NarrationCategory.GoalCrossVolleySolo => GoalCrossVolleySoloTemplates.Length,
            NarrationCategory.GoalCornerHeaderAssist => GoalCornerHeaderAssistTemplates.Length,
            NarrationCategory.GoalCornerHeaderSolo => GoalCornerHeaderSoloTemplates.Length,
            NarrationCategory.GoalIndirectFreeKickHeaderAssist => GoalIndirectFreeKickHeaderAssistTemplates.Length,
            NarrationCategory.GoalIndirectFreeKickHeaderSolo => GoalIndirectFreeKickHeaderSoloTemplates.Length,
            NarrationCategory.GoalThroughBallAssist => GoalThroughBallAssistTemplates.Length,
            NarrationCategory.GoalThroughBallSolo => GoalThroughBallSoloTemplates.Length,
            NarrationCategory.GoalCounterAttackAssist => GoalCounterAttackAssistTemplates.Length,
            NarrationCategory.GoalCounterAttackSolo => GoalCounterAttackSoloTemplates.Length,
            NarrationCategory.GoalLongShotAssist => GoalLongShotAssistTemplates.Length,
            NarrationCategory.GoalLongShotSolo => GoalLongShotSoloTemplates.Length,
            NarrationCategory.GoalDirectFreeKick => GoalDirectFreeKickTemplates.Length,
            NarrationCategory.GoalPossessionErrorSteal => GoalPossessionErrorStealTemplates.Length,
            NarrationCategory.GoalGeneric => GoalGenericTemplates.Length,
            NarrationCategory.AerialClaimCorner => AerialClaimCornerTemplates.Length,
            NarrationCategory.AerialClaimIndirectFreeKick => AerialClaimIndirectFreeKickTemplates.Length,
            NarrationCategory.AerialClaimCross => AerialClaimCrossTemplates.Length,
            NarrationCategory.SaveHard => SaveHardTemplates.Length,
            NarrationCategory.SaveLongShot => SaveLongShotTemplates.Length,
            NarrationCategory.SaveDirectFreeKick => SaveDirectFreeKickTemplates.Length,
            NarrationCategory.SaveHeader => SaveHeaderTemplates.Length,
            NarrationCategory.SaveGeneral => SaveGeneralTemplates.Length,
            NarrationCategory.WoodworkDirectFreeKick => WoodworkDirectFreeKickTemplates.Length,
            NarrationCategory.WoodworkLongShot => WoodworkLongShotTemplates.Length,
            NarrationCategory.WoodworkHeader => WoodworkHeaderTemplates.Length,
            NarrationCategory.WoodworkGeneral => WoodworkGeneralTemplates.Length,
            NarrationCategory.ShotOffTargetHeader => ShotOffTargetHeaderTemplates.Length,
            NarrationCategory.ShotOffTargetDirectFreeKick => ShotOffTargetDirectFreeKickTemplates.Length,
            NarrationCategory.ShotOffTargetLongShot => ShotOffTargetLongShotTemplates.Length,
            NarrationCategory.ShotOffTargetGeneral => ShotOffTargetGeneralTemplates.Length,
            NarrationCategory.BuildupErrorSteal => BuildupErrorStealTemplates.Length,
            NarrationCategory.DirectFreeKickSetup => DirectFreeKickSetupTemplates.Length,
            NarrationCategory.CornerSetup => CornerSetupTemplates.Length,
            NarrationCategory.PenaltyAwarded => PenaltyAwardedTemplates.Length,
            NarrationCategory.PenaltyScoredRegular => PenaltyScoredRegularTemplates.Length,
            NarrationCategory.PenaltyScoredShootout => PenaltyScoredShootoutTemplates.Length,
            NarrationCategory.PenaltySavedRegular => PenaltySavedRegularTemplates.Length,
            NarrationCategory.PenaltySavedShootout => PenaltySavedShootoutTemplates.Length,
            NarrationCategory.PenaltyReboundGoal => PenaltyReboundGoalTemplates.Length,
            NarrationCategory.PenaltyWoodwork => PenaltyWoodworkTemplates.Length,
            NarrationCategory.PenaltyMissed => PenaltyMissedTemplates.Length,
            NarrationCategory.FoulLateral => FoulLateralTemplates.Length,
            NarrationCategory.FoulMidfield => FoulMidfieldTemplates.Length,
            NarrationCategory.YellowCard => YellowCardTemplates.Length,
            NarrationCategory.SecondYellowRedCard => SecondYellowRedCardTemplates.Length,
            NarrationCategory.DirectRedCard => DirectRedCardTemplates.Length,
            NarrationCategory.InjuryLight => InjuryLightTemplates.Length,
            NarrationCategory.InjuryMedium => InjuryMediumTemplates.Length,
            NarrationCategory.InjurySevere => InjurySevereTemplates.Length,
            _ => 0
        };
    }

    /// <summary>
    /// Generic over the delegate type so one picker serves every template shape. It returns the
    /// delegate without calling it, and the caller applies the arguments.
    /// </summary>
    private T Pick<T>(NarrationCategory category, T[] templates, GoalOrigin origin = GoalOrigin.None)
    {
        int index = PickIndex(category, templates.Length, origin);
        // Set before returning so LastSelectedTemplateIndex matches the delegate handed back, also
        // when the single-template path returns 0.
        LastSelectedTemplateIndex = index;
        return templates[index];
    }

    /// <summary>
    /// Uses two memories: the category's recent queue and, for a non-None origin, the last index
    /// for the category and origin pair. It counts the indices free of both and takes one of them
    /// by position. If none is free, it draws from every index except the blocked one and clears
    /// the queue. The result is then queued and stored for the origin.
    /// </summary>
    private int PickIndex(NarrationCategory category, int count, GoalOrigin origin)
    {
        // An empty array leaves nothing to return, so it throws ArgumentOutOfRangeException naming
        // count.
        if (count <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(count), "A categoria de narração precisa ter ao menos um template.");
        }

        // A single template needs no draw: it returns 0 without using the generator and without
        // writing the queue or the origin memory.
        if (count == 1)
        {
            return 0;
        }

        // Queues are created the first time a category is picked, so a new instance starts with no
        // history and every index free.
        if (!_recentIndicesByCategory.TryGetValue(category, out var recent))
        {
            recent = new Queue<int>(capacity: 4);
            _recentIndicesByCategory[category] = recent;
        }

        // The cooldown grows with the pool: 2 or 3 templates keep 1 recent index, 4 or 5 keep 2, 6
        // or more keep 3. Example: 7 templates keep 3, so at least 4 indices stay free, or 3 if an
        // origin index is also blocked.
        int recentCooldown = count switch
        {
            >= 6 => 3,
            >= 4 => 2,
            _ => 1
        };

        // Shortens the queue to the cooldown before it is read, so only the newest recentCooldown
        // entries block a choice.
        while (recent.Count > recentCooldown)
        {
            recent.Dequeue();
        }

        // -1 means nothing is blocked, since no loop index can equal it.
        int blockedOriginIndex = -1;
        // Only calls with a real origin read the pair memory; None skips the lookup here and the
        // write at the end.
        if (origin != GoalOrigin.None && _lastIndexByCategoryOrigin.TryGetValue((category, origin), out var lastIndex))
        {
            blockedOriginIndex = lastIndex;
        }

        // The first pass counts indices that are neither blocked nor queued. The queue holds
        // distinct values, because an index is queued only if it was free or right after the queue
        // was cleared.
        int availableCount = 0;
        for (int i = 0; i < count; i++)
        {
            if (i == blockedOriginIndex)
            {
                continue;
            }

            if (!recent.Contains(i))
            {
                availableCount++;
            }
        }

        int selected;
        // The normal path: at least one free index exists, so the choice comes from the free set
        // alone.
        if (availableCount > 0)
        {
            // The drawn value is a position among the free indices, not an index itself; the
            // second pass turns it into one.
            int choice = _rng.NextInt(0, availableCount);
            // Gives selected a definite value before the walk assigns the real one.
            selected = 0;
            // Walks indices in ascending order, skipping exactly what the first pass skipped, and
            // stops at the free index whose zero-based position equals choice. Example: 7
            // templates, queue {1, 4, 6}, blocked 2: the free indices are 0, 3 and 5, and choice 1
            // passes 0 and lands on 3.
            for (int i = 0; i < count; i++)
            {
                if (i == blockedOriginIndex)
                {
                    continue;
                }

                if (recent.Contains(i))
                {
                    continue;
                }

                if (choice == 0)
                {
                    selected = i;
                    break;
                }

                choice--;
            }
        }
        else
        {
            // Fallback when every index is queued or blocked. If the blocked index lies inside the
            // array, the draw range shrinks by one so that index can be skipped; otherwise every
            // index is a candidate.
            int upper = blockedOriginIndex is >= 0 && blockedOriginIndex < count ? count - 1 : count;
            int candidate = _rng.NextInt(0, upper);
            // Candidates at or above the blocked index move up by one, which maps the shorter
            // range onto all other indices. Example: count 5, blocked 2, upper 4: candidate 1
            // stays 1, candidate 2 becomes 3, candidate 3 becomes 4.
            selected = blockedOriginIndex is >= 0 && blockedOriginIndex < count && candidate >= blockedOriginIndex
                ? candidate + 1
                : candidate;

            // The history is dropped so the next pick starts from a free pool; only the index
            // chosen here is queued afterwards.
            recent.Clear();
        }

        // Makes room so the queue holds at most recentCooldown entries after the enqueue, dropping
        // the oldest first. Example: cooldown 3, queue {1, 4, 6}, selected 3: 1 leaves and the
        // queue becomes {4, 6, 3}.
        while (recent.Count >= recentCooldown)
        {
            recent.Dequeue();
        }

        recent.Enqueue(selected);
        // The pair memory is overwritten, not added to, so only the line used last for the same
        // origin is held back.
        if (origin != GoalOrigin.None)
        {
            _lastIndexByCategoryOrigin[(category, origin)] = selected;
        }
        return selected;
    }

    // ── Texto de partida ───────────────────────────────────────────────────

    private static readonly Func<string, string, string>[] KickOffTemplates =
    {
        (home, away) => $"Apita o árbitro! Começa {home} x {away}!",
        (home, away) => $"Bola rolando para {home} contra {away}!",
        (home, away) => $"Início de jogo! {home} e {away} medem forças em campo.",
        (home, away) => $"Autoriza a arbitragem! Está valendo {home} x {away}!",
        (home, away) => $"Saída dada no círculo central! Começa a batalha entre {home} e {away}!",
        (home, away) => $"Rola a pelota no gramado! {home} recebe o {away} com casa cheia!"
    };

    /// <summary>
    /// Six lines with a cooldown of 3; every line prints home name, home goals, away goals, away
    /// name in that order.
    /// </summary>
    private static readonly Func<string, int, string, int, string>[] HalfTimeTemplates =
    {
        (home, hg, away, ag) => $"Fim do primeiro tempo! {home} {hg} x {ag} {away}.",
        (home, hg, away, ag) => $"Intervalo de partida: {home} {hg} x {ag} {away}.",
        (home, hg, away, ag) => $"Apita o árbitro, fim dos 45 minutos iniciais! {home} {hg} x {ag} {away}.",
        (home, hg, away, ag) => $"Hora de ir para o vestiário! Placar parcial: {home} {hg} x {ag} {away}.",
        (home, hg, away, ag) => $"Encerrada a primeira etapa! Por enquanto, {home} {hg} x {ag} {away}.",
        (home, hg, away, ag) => $"Descanso merecido no intervalo: {home} {hg} x {ag} {away}."
    };

    /// <summary>
    /// Draw lines with the same four-argument shape as HalfTime; six lines give a cooldown of 3.
    /// </summary>
    private static readonly Func<string, int, string, int, string>[] FullTimeDrawTemplates =
    {
        (home, hg, away, ag) => $"APITA O ÁRBITRO, FIM DE JOGO! Tudo igual após grande batalha: {home} {hg} x {ag} {away}!",
        (home, hg, away, ag) => $"TERMINA A PARTIDA! Empate emocionante até o último minuto: {home} {hg} x {ag} {away}!",
        (home, hg, away, ag) => $"SOAM OS TRÊS APITOS! Divisão de pontos no placar final: {home} {hg} x {ag} {away}!",
        (home, hg, away, ag) => $"ACABOU! Duelo eletrizante sem vencedor — placar fechado em {home} {hg} x {ag} {away}!",
        (home, hg, away, ag) => $"FIM DE PAPO NO GRAMADO! Ninguém se rendeu e termina tudo igual: {home} {hg} x {ag} {away}!",
        (home, hg, away, ag) => $"ENCERRA A PARTIDA O ÁRBITRO! Equilíbrio total até o último suspiro: {home} {hg} x {ag} {away}!"
    };

    /// <summary>
    /// The winner comes first and is named in the line; the score part keeps home/away order
    /// whoever won. Six lines, cooldown 3.
    /// </summary>
    private static readonly Func<string, string, int, string, int, string>[] FullTimeWinTemplates =
    {
        (winner, home, hg, away, ag) => $"APITA O ÁRBITRO, FIM DE JOGO! Vitória do {winner}! Placar final: {home} {hg} x {ag} {away}!",
        (winner, home, hg, away, ag) => $"TERMINA A PARTIDA! O {winner} confirma o resultado até o apito final: {home} {hg} x {ag} {away}!",
        (winner, home, hg, away, ag) => $"SOAM OS TRÊS APITOS! Grande triunfo do {winner} — {home} {hg} x {ag} {away}!",
        (winner, home, hg, away, ag) => $"ACABOU! Festa absoluta do {winner} ao som do apito final: {home} {hg} x {ag} {away}!",
        (winner, home, hg, away, ag) => $"FIM DE JOGO! O {winner} leva a melhor em campo e fecha o placar: {home} {hg} x {ag} {away}!",
        (winner, home, hg, away, ag) => $"ENCERRA A PARTIDA! Missão cumprida pelo {winner} diante da torcida: {home} {hg} x {ag} {away}!"
    };

    /// <summary>
    /// Six arguments: home, home goals, home penalties, away, away goals, away penalties. Each line
    /// prints the regular score and then the penalty score; four lines give a cooldown of 2.
    /// </summary>
    private static readonly Func<string, int, int, string, int, int, string>[] FullTimeAfterShootoutTemplates =
    {
        (home, hg, hp, away, ag, ap) => $"APITA O ÁRBITRO, FIM DAS PENALIDADES! Emoção até o último chute: após {hg} x {ag} no tempo normal, {home} {hp} x {ap} {away} nos pênaltis!",
        (home, hg, hp, away, ag, ap) => $"ACABOU O DRAMA NA MARCA DA CAL! Depois do {hg} x {ag} nos 90 minutos, {home} {hp} x {ap} {away} na disputa de pênaltis!",
        (home, hg, hp, away, ag, ap) => $"TESTE PARA CARDÍACO ENCERRADO! Após {hg} x {ag} no tempo regulamentar, placar final das penalidades: {home} {hp} x {ap} {away}!",
        (home, hg, hp, away, ag, ap) => $"EXPLODE O ESTÁDIO! Com {hg} x {ag} no tempo normal, a decisão nos pênaltis termina em {home} {hp} x {ap} {away}!"
    };

    /// <summary>
    /// Header-from-cross goals with an assister; arguments are scoringClub, concedingClub, scorer,
    /// assister. All seven discard concedingClub. Uppercase club names use ToUpperInvariant, so the
    /// casing does not depend on the current culture.
    /// </summary>
    private static readonly Func<string, string, string, string, string>[] GoalCrossHeaderAssistTemplates =
    {
        (club, _, scorer, assister) => $"GOL DO {club.ToUpperInvariant()}! {assister} cruza na medida e {scorer} testa firme para o fundo da rede!",
        (club, _, scorer, assister) => $"GOL! Levantamento perfeito de {assister} e {scorer} sobe mais alto que a zaga para marcar de cabeça pelo {club}!",
        (club, _, scorer, assister) => $"NO CAPRICHO! {assister} coloca a bola na cabeça de {scorer}, que manda pro chão e faz o gol do {club}!",
        (club, _, scorer, assister) => $"GOLAÇO DE CABEÇA DO {club.ToUpperInvariant()}! {assister} capricha no cruzamento da ponta e {scorer} acerta o ângulo!",
        (club, _, scorer, assister) => $"SUBIU NO TERCEIRO ANDAR! {assister} levanta na medida exata e {scorer} testa no contrapé do goleiro: é gol do {club}!",
        (club, _, scorer, assister) => $"GOL DO {club.ToUpperInvariant()}! {assister} acha espaço na linha de fundo, cruza fechado e {scorer} completa de cabeça!",
        (club, _, scorer, assister) => $"GOL NA TESTA! Cruzamento açucarado de {assister} e {scorer} entra voando na pequena área para marcar pelo {club}!"
    };

    /// <summary>
    /// Header-from-cross goals without an assister; five lines with a cooldown of 2, and only the
    /// third uses concedingClub.
    /// </summary>
    private static readonly Func<string, string, string, string>[] GoalCrossHeaderSoloTemplates =
    {
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} aparece livre na área e cabeceia sem chance para o goleiro!",
        (club, _, scorer) => $"GOL! {scorer} antecipa a marcação pelo alto e testa firme no cantinho para o {club}!",
        (club, concedingClub, scorer) => $"É GOL! {scorer} sobe como um gigante na área e manda de cabeça para o gol do {concedingClub}, marcando pelo {club}!",
        (club, _, scorer) => $"GOL DE CABEÇA DO {club.ToUpperInvariant()}! {scorer} aproveita a bola alçada e fuzila no canto!",
        (club, _, scorer) => $"NA REDE, É GOL! {scorer} se livra da zaga e testa com precisão para fazer a alegria do {club}!"
    };

    /// <summary>
    /// Volleys from crosses with an assister; seven lines with a cooldown of 3, and only the fifth
    /// names the conceding club.
    /// </summary>
    private static readonly Func<string, string, string, string, string>[] GoalCrossVolleyAssistTemplates =
    {
        (club, _, scorer, assister) => $"GOLAÇO DO {club.ToUpperInvariant()}! {assister} cruza rasteiro e {scorer} emenda de primeira para as redes!",
        (club, _, scorer, assister) => $"GOL! {scorer} desvia de voleio o cruzamento de {assister} e faz a festa do {club}!",
        (club, _, scorer, assister) => $"GOL DE PRIMEIRA! {assister} encontra {scorer} livre na marca do pênalti para chapar com categoria e marcar pelo {club}!",
        (club, _, scorer, assister) => $"GOLAÇO, PINTURA DO {club.ToUpperInvariant()}! {assister} levanta na segunda trave e {scorer} pega de sem-pulo no cantinho!",
        (club, concedingClub, scorer, assister) => $"GOL! {assister} cruza tenso na área e {scorer} chega batendo de chapa pelo {club}, sem chance de defesa para o {concedingClub}!",
        (club, _, scorer, assister) => $"GOL DE VOLEIO! {assister} serve {scorer} na medida, a chicotada morre no fundo da rede e o gol é do {club}!",
        (club, _, scorer, assister) => $"GOL DO {club.ToUpperInvariant()}! Bola cruzada por {assister}, batida seca de primeira de {scorer} — golaço!"
    };

    /// <summary>
    /// Volleys from crosses without an assister; five lines with a cooldown of 2, none using
    /// concedingClub.
    /// </summary>
    private static readonly Func<string, string, string, string>[] GoalCrossVolleySoloTemplates =
    {
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} acerta um voleio preciso dentro da área!",
        (club, _, scorer) => $"GOLAÇO! {scorer} pega a sobra de primeira e estufa as redes pelo {club}!",
        (club, _, scorer) => $"GOL DE SEM-PULO! {scorer} gira bonito na área e solta o pé para marcar pelo {club}!",
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} emenda de chapa no ar e não dá a menor chance ao goleiro!",
        (club, _, scorer) => $"GOLAÇO ESPETACULAR! {scorer} acerta um voleio plástico dentro da área e faz a festa da torcida do {club}!"
    };

    /// <summary>
    /// Corner headers with the corner taker as assister; seven lines with a cooldown of 3, none
    /// using concedingClub.
    /// </summary>
    private static readonly Func<string, string, string, string, string>[] GoalCornerHeaderAssistTemplates =
    {
        (club, _, scorer, assister) => $"GOL DE ESCANTEIO DO {club.ToUpperInvariant()}! {assister} cobra fechado e {scorer} cabeceia no canto!",
        (club, _, scorer, assister) => $"GOL! Na cobrança de escanteio de {assister}, {scorer} ganha pelo alto e marca para o {club}!",
        (club, _, scorer, assister) => $"BOLA PARADA LETAL E GOL DO {club.ToUpperInvariant()}! {assister} bate o escanteio na primeira trave e {scorer} desvia de cabeça para as redes!",
        (club, _, scorer, assister) => $"GOL DO {club.ToUpperInvariant()}! {assister} coloca efeito no escanteio e {scorer} sobe soberano para mandar às redes!",
        (club, _, scorer, assister) => $"GOL! Subiu mais que todo mundo: escanteio perfeito de {assister} e testada mortal de {scorer} para marcar pelo {club}!",
        (club, _, scorer, assister) => $"GOL DE BOLA PARADA! {assister} levanta no miolo da área e {scorer} testa para o chão, marcando pelo {club}!",
        (club, _, scorer, assister) => $"GOL E EXPLOSÃO DA TORCIDA DO {club.ToUpperInvariant()}! {assister} cobra o tiro de canto com veneno e {scorer} completa de cabeça para as redes!"
    };

    /// <summary>
    /// Corner headers without an assister; five lines with a cooldown of 2, only the third using
    /// concedingClub.
    /// </summary>
    private static readonly Func<string, string, string, string>[] GoalCornerHeaderSoloTemplates =
    {
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} aproveita o escanteio e testa para o gol!",
        (club, _, scorer) => $"GOL! No bate-rebate após o escanteio, {scorer} sobe firme e manda de cabeça pelo {club}!",
        (club, concedingClub, scorer) => $"GOL NA BOLA PARADA! {scorer} antecipa o zagueiro no tiro de canto e marca pelo {club} na rede do {concedingClub}!",
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} aparece solto na segunda trave após o escanteio e cabeceia firme!",
        (club, _, scorer) => $"GOL! Testada certeira: {scorer} domina o espaço aéreo no escanteio e marca para o {club}!"
    };

    /// <summary>
    /// Headers from indirect free kicks with an assister; seven lines, cooldown 3, only the fifth
    /// using concedingClub.
    /// </summary>
    private static readonly Func<string, string, string, string, string>[] GoalIndirectFreeKickHeaderAssistTemplates =
    {
        (club, _, scorer, assister) => $"GOL DO {club.ToUpperInvariant()}! Falta alçada por {assister} na área e {scorer} manda de cabeça para o gol!",
        (club, _, scorer, assister) => $"GOL! {assister} levanta na medida na bola parada e {scorer} desvia de cabeça para o {club}!",
        (club, _, scorer, assister) => $"GOL DE JOGADA ENSAIADA! {assister} cruza a falta lateral com curva e {scorer} testa no cantinho pelo {club}!",
        (club, _, scorer, assister) => $"GOL DO {club.ToUpperInvariant()}! {assister} capricha no levantamento da falta e {scorer} entra livre para cabecear!",
        (club, concedingClub, scorer, assister) => $"BOLA PARADA PERFEITA! {assister} acha {scorer} nas costas da zaga e a testada morre na rede do {concedingClub} — gol do {club}!",
        (club, _, scorer, assister) => $"GOL! Falta batida com veneno por {assister}, e {scorer} só raspa de cabeça para tirar do goleiro pelo {club}!",
        (club, _, scorer, assister) => $"GOL DE CABEÇA! {assister} ergue a bola da intermediária e {scorer} sobe com estilo para marcar para o {club}!"
    };

    /// <summary>
    /// Headers from indirect free kicks without an assister; five lines, cooldown 2, none using
    /// concedingClub.
    /// </summary>
    private static readonly Func<string, string, string, string>[] GoalIndirectFreeKickHeaderSoloTemplates =
    {
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} aproveita a falta levantada na área e marca de cabeça!",
        (club, _, scorer) => $"GOL! Após cobrança de falta para a área, {scorer} vence pelo alto e anota pelo {club}!",
        (club, _, scorer) => $"TESTADA FULMINANTE! {scorer} se antecipa na falta alçada e faz o gol do {club}!",
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} surge de surpresa na segunda trave na bola parada e cabeceia firme!",
        (club, _, scorer) => $"GOL NO FUNDO DA REDE! {scorer} ganha a disputa aérea na falta lateral e comemora pelo {club}!"
    };

    /// <summary>
    /// Through-ball goals with an assister; seven lines, cooldown 3, only the fifth naming the
    /// conceding club.
    /// </summary>
    private static readonly Func<string, string, string, string, string>[] GoalThroughBallAssistTemplates =
    {
        (club, _, scorer, assister) => $"GOL DO {club.ToUpperInvariant()}! {assister} acha um passe espetacular em profundidade e {scorer} finaliza colocado!",
        (club, _, scorer, assister) => $"GOL! Linda tabela! {assister} deixa {scorer} na cara do gol para tocar com categoria e marcar pelo {club}!",
        (club, _, scorer, assister) => $"É GOL! Passe de mestre: {assister} fatia a zaga com uma enfiada cirúrgica e {scorer} toca na saída do goleiro pelo {club}!",
        (club, _, scorer, assister) => $"GOLAÇO, JOGADAÇA DO {club.ToUpperInvariant()}! {assister} pifa {scorer} entre os zagueiros, que bate cruzado sem chance e marca!",
        (club, concedingClub, scorer, assister) => $"GOL! Que visão de jogo! {assister} encontra o corredor perfeito para {scorer} invadir a área pelo {club} e estufar a rede do {concedingClub}!",
        (club, _, scorer, assister) => $"GOL DE ALMANAQUE! Troca de passes envolvente, assistência açucarada de {assister} e finalização fria de {scorer} para o {club}!",
        (club, _, scorer, assister) => $"GOL DO {club.ToUpperInvariant()}! {assister} quebra a linha defensiva no passe rasteiro e {scorer} chapa no canto oposto!"
    };

    /// <summary>
    /// Through-ball goals without an assister; five lines, cooldown 2, none using concedingClub.
    /// </summary>
    private static readonly Func<string, string, string, string>[] GoalThroughBallSoloTemplates =
    {
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} invade a área em velocidade e toca na saída do goleiro!",
        (club, _, scorer) => $"GOL! {scorer} limpa a marcação na entrada da área e bate colocado no cantinho pelo {club}!",
        (club, _, scorer) => $"GOL! Frieza total de {scorer}, que fica cara a cara com o goleiro e desloca com categoria para marcar para o {club}!",
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} dribla o marcador em espaço curto e finaliza rasteiro no canto!",
        (club, _, scorer) => $"GOL EM JOGADA INDIVIDUAL! {scorer} costura a zaga e toca com sutileza para balançar as redes pelo {club}!"
    };

    /// <summary>
    /// Counter-attack goals with an assister; seven lines with a cooldown of 3, none using
    /// concedingClub.
    /// </summary>
    private static readonly Func<string, string, string, string, string>[] GoalCounterAttackAssistTemplates =
    {
        (club, _, scorer, assister) => $"GOL DE CONTRA-ATAQUE DO {club.ToUpperInvariant()}! {assister} lança em velocidade e {scorer} marca na corrida!",
        (club, _, scorer, assister) => $"GOL! Contragolpe fulminante do {club}: {assister} aciona {scorer}, que bate firme e marca sem dar chance!",
        (club, _, scorer, assister) => $"TRANSIÇÃO RELÂMPAGO E GOL DO {club.ToUpperInvariant()}! {assister} estica a bola no espaço vazio e {scorer} dispara até marcar!",
        (club, _, scorer, assister) => $"CONTRA-ATAQUE DE MANUAL! {assister} puxa a velocidade, serve {scorer} livre e sai o gol do {club}!",
        (club, _, scorer, assister) => $"GOL DO {club.ToUpperInvariant()}! Em três toques após retomar a bola, {assister} deixa {scorer} na cara do gol para marcar!",
        (club, _, scorer, assister) => $"NA VELOCIDADE É GOL! {assister} manda o lançamento longo nas costas da zaga e {scorer} dá uma cavadinha linda para marcar pelo {club}!",
        (club, _, scorer, assister) => $"GOL! Pegou a defesa desarrumada! {assister} enfia para {scorer} acelerar e marcar no canto pelo {club}!"
    };

    /// <summary>
    /// Counter-attack goals without an assister; five lines with a cooldown of 2, none using
    /// concedingClub.
    /// </summary>
    private static readonly Func<string, string, string, string>[] GoalCounterAttackSoloTemplates =
    {
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} dispara no contra-ataque e encobre o goleiro com categoria!",
        (club, _, scorer) => $"GOL EM ARRANCADA MORTAL! {scorer} deixa a zaga comendo poeira, solta o pé na corrida e marca pelo {club}!",
        (club, _, scorer) => $"GOL DE CONTRAGOLPE! {scorer} atravessa o campo em alta velocidade e finaliza cruzado pelo {club}!",
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} puxa o contra-ataque sozinho, invade a área e bate seco no cantinho!",
        (club, _, scorer) => $"GOL! Ninguém alcança {scorer}, que dispara livre na transição rápida e toca por baixo do goleiro para marcar pelo {club}!"
    };

    /// <summary>
    /// Long-shot goals with an assister; seven lines, cooldown 3, only the sixth using
    /// concedingClub.
    /// </summary>
    private static readonly Func<string, string, string, string, string>[] GoalLongShotAssistTemplates =
    {
        (club, _, scorer, assister) => $"GOLAÇO DE FORA DA ÁREA! {assister} ajeita e {scorer} solta uma bomba no ângulo para o {club}!",
        (club, _, scorer, assister) => $"QUE PINTURA! {scorer} recebe de {assister}, arrisca de longe e marca um golaço pelo {club}!",
        (club, _, scorer, assister) => $"GOLAÇO ONDE A CORUJA DORME! {assister} rola na entrada da meia-lua e {scorer} acerta a gaveta e marca para o {club}!",
        (club, _, scorer, assister) => $"GOL, UM FOGUETE DO {club.ToUpperInvariant()}! {assister} toca para trás e {scorer} manda um petardo indefensável para as redes!",
        (club, _, scorer, assister) => $"GOLAÇO ESPETACULAR! {assister} abre espaço para {scorer}, que bate com curva da intermediária e faz o gol do {club}!",
        (club, concedingClub, scorer, assister) => $"GOLAÇO, TIRO DE CANHÃO DO {club.ToUpperInvariant()}! {assister} serve {scorer} fora da área, que enche o pé e estufa o ângulo do {concedingClub}!",
        (club, _, scorer, assister) => $"GOL DO {club.ToUpperInvariant()}! {assister} encontra {scorer} livre na intermediária para mandar uma pancada seca na rede!"
    };

    /// <summary>
    /// Long-shot goals without an assister; six lines, so the cooldown is 3 even though the other
    /// Solo arrays with five lines have 2.
    /// </summary>
    private static readonly Func<string, string, string, string>[] GoalLongShotSoloTemplates =
    {
        (club, _, scorer) => $"GOLAÇO DO {club.ToUpperInvariant()}! {scorer} solta o pé de fora da área e acerta o canto superior!",
        (club, _, scorer) => $"GOL! Bomba de longe: {scorer} finaliza da intermediária e balança as redes pelo {club}!",
        (club, _, scorer) => $"GOLAÇO! Que chutaço! {scorer} arrisca do meio da rua e surpreende o goleiro para marcar pelo {club}!",
        (club, _, scorer) => $"GOL NA GAVETA! {scorer} corta para o meio, solta a pancada de fora e faz uma pintura pelo {club}!",
        (club, _, scorer) => $"GOLAÇO DE PLACA DO {club.ToUpperInvariant()}! {scorer} pega na veia de longa distância e a bola morre no ângulo!",
        (club, _, scorer) => $"GOL! Petardo indefensável: {scorer} não pensa duas vezes fora da área, acerta o canto e marca pelo {club}!"
    };

    /// <summary>
    /// Direct free kick goals, chosen whether or not an assister was given; seven lines with a
    /// cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string, string>[] GoalDirectFreeKickTemplates =
    {
        (club, _, scorer) => $"GOLAÇO DE FALTA! {scorer} cobra com perfeição por cima da barreira e marca para o {club}!",
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! Cobrança magistral de falta de {scorer}, direto no ângulo!",
        (club, _, scorer) => $"GOL COM A MÃO! {scorer} coloca uma curva absurda na falta frontal e faz a torcida do {club} explodir!",
        (club, _, scorer) => $"OBRA DE ARTE! {scorer} bate a falta na gaveta, sem a menor chance de defesa — gol do {club}!",
        (club, _, scorer) => $"GOL DE FALTA PERFEITA DO {club.ToUpperInvariant()}! {scorer} solta uma bomba seca no canto do goleiro e estufa a rede!",
        (club, _, scorer) => $"GOLAÇO DE BOLA PARADA! {scorer} manda por cima da barreira com efeito de cinema para o {club}!",
        (club, _, scorer) => $"NO ÂNGULO! {scorer} mostra categoria na cobrança direta e anota um gol inesquecível pelo {club}!"
    };

    /// <summary>
    /// Goals after a possession error, chosen whether or not an assister was given; seven lines
    /// with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string, string>[] GoalPossessionErrorStealTemplates =
    {
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} aproveita o erro na saída de bola, rouba e toca na saída do goleiro!",
        (club, _, scorer) => $"GOL! Pressão fatal! {scorer} intercepta o passe errado da defesa e marca cara a cara pelo {club}!",
        (club, _, scorer) => $"VACILO FATAL! {scorer} desarma na boca da área e não perdoa, fazendo o gol do {club}!",
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! Marcação pressão dá resultado: {scorer} rouba a bola e fuzila no canto!",
        (club, _, scorer) => $"GOL EM PRESENTAÇO APROVEITADO! {scorer} lê o passe equivocado na saída, invade livre e marca pelo {club}!",
        (club, _, scorer) => $"GOL! {scorer} aperta a zaga, toma a bola na entrada da área e desloca o goleiro com frieza para o {club}!",
        (club, _, scorer) => $"PRESSÃO QUE RENDE GOL! {scorer} intercepta na intermediária defensiva rival e crava para o {club}!"
    };

    /// <summary>
    /// Used by Goal for every origin without its own arm, None included; five lines with a cooldown
    /// of 2.
    /// </summary>
    private static readonly Func<string, string, string, string>[] GoalGenericTemplates =
    {
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} coloca a bola no fundo das redes!",
        (club, _, scorer) => $"É GOL! {scorer} finaliza com precisão e faz a festa da torcida do {club}!",
        (club, _, scorer) => $"BALANÇA A REDE, É GOL! {scorer} conclui bem na área e marca pelo {club}!",
        (club, _, scorer) => $"GOL DO {club.ToUpperInvariant()}! {scorer} aproveita a brecha e manda para o gol!",
        (club, _, scorer) => $"ESTUFA A REDE! {scorer} marca um belo gol para o {club}!"
    };

    /// <summary>
    /// Goalkeeper then crosser, for corner origins; six lines give a cooldown of 3 before any
    /// origin block.
    /// </summary>
    private static readonly Func<string, string, string>[] AerialClaimCornerTemplates =
    {
        (gk, crosser) => $"Sai bem do gol {gk}! O goleiro sobe soberano e segura o escanteio cobrado por {crosser}.",
        (gk, crosser) => $"{gk} mostra autoridade pelo alto e intercepta o escanteio de {crosser}.",
        (gk, crosser) => $"Saída perfeita de {gk}! Agarra firme na pequena área o escanteio fechado de {crosser}.",
        (gk, crosser) => $"Pelo alto não passa nada! {gk} sai de soco e afasta o escanteio cobrado por {crosser}.",
        (gk, crosser) => $"Domínio aéreo de {gk}! O goleiro sai com segurança e fica com a bola no escanteio de {crosser}.",
        (gk, crosser) => $"Saída corajosa de {gk}, subindo no meio da confusão para segurar o escanteio de {crosser}!"
    };

    /// <summary>
    /// Goalkeeper then crosser, for indirect free kick origins; six lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string>[] AerialClaimIndirectFreeKickTemplates =
    {
        (gk, crosser) => $"{gk} sai na bola alçada por {crosser} e afasta o perigo pelo alto!",
        (gk, crosser) => $"Saída segura de {gk}, ficando com o levantamento de {crosser}.",
        (gk, crosser) => $"Pelo alto é do goleiro! {gk} sai firme e encaixa a falta levantada por {crosser}.",
        (gk, crosser) => $"{gk} lê bem a trajetória da falta de {crosser}, sai do gol e tira de soco!",
        (gk, crosser) => $"Autoridade de {gk} pelo alto! Intercepta o cruzamento da falta cobrada por {crosser}.",
        (gk, crosser) => $"Boa saída de {gk}, antecipando os atacantes na bola parada de {crosser}!"
    };

    /// <summary>
    /// Goalkeeper then crosser, for every other origin; because many origins share it, each keeps
    /// its own blocked index on top of the shared cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string>[] AerialClaimCrossTemplates =
    {
        (gk, crosser) => $"{gk} sai firme do gol e agarra o cruzamento de {crosser} antes da chegada do ataque!",
        (gk, crosser) => $"Pelo alto é dele! {gk} antecipa o cruzamento de {crosser} e tranquiliza a defesa.",
        (gk, crosser) => $"Saída precisa de {gk}! O goleiro corta o levantamento de {crosser} na pequena área.",
        (gk, crosser) => $"{gk} sai do gol com segurança e encaixa o cruzamento fechado de {crosser}.",
        (gk, crosser) => $"Domínio pelo alto! {gk} intercepta a bola cruzada por {crosser} sem dar chance ao atacante.",
        (gk, crosser) => $"Saída oportuna de {gk}, tirando de soco o cruzamento venenoso de {crosser}!"
    };

    /// <summary>
    /// Goalkeeper then shooter for any hard save; several lines uppercase the goalkeeper with
    /// ToUpperInvariant. Eight lines give a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string>[] SaveHardTemplates =
    {
        (gk, shooter) => $"DEFESAÇA DE {gk.ToUpperInvariant()}! {shooter} finaliza com perigo e o goleiro voa para evitar o gol!",
        (gk, shooter) => $"ESPETACULAR {gk}! Salva à queima-roupa o arremate de {shooter}!",
        (gk, shooter) => $"MILAGRE DE {gk.ToUpperInvariant()}! {shooter} bate no cantinho, mas o goleiro busca com a ponta dos dedos!",
        (gk, shooter) => $"QUE REFLEXO DE {gk.ToUpperInvariant()}! {shooter} enche o pé de dentro da área e o paredão espalma para longe!",
        (gk, shooter) => $"PONTE SENSACIONAL DE {gk.ToUpperInvariant()}! O goleiro se estica inteiro para tirar a finalização venenosa de {shooter}!",
        (gk, shooter) => $"INCRÍVEL {gk}! {shooter} já corria para o abraço, mas o goleiro faz uma intervenção heroica em cima da linha!",
        (gk, shooter) => $"PAREDÃO! {gk} mergulha no canto inferior e nega um gol feito de {shooter}!",
        (gk, shooter) => $"DEFESA MONSTRUOSA DE {gk.ToUpperInvariant()}! Fecha o ângulo com perfeição e trava o chute mortal de {shooter}!"
    };

    /// <summary>
    /// Non-hard saves of long shots; six lines, cooldown 3.
    /// </summary>
    private static readonly Func<string, string, string>[] SaveLongShotTemplates =
    {
        (gk, shooter) => $"{shooter} arrisca de fora da área e {gk} espalma com segurança.",
        (gk, shooter) => $"Bomba de longe de {shooter}, mas {gk} cai firme no canto e desvia pela linha de fundo!",
        (gk, shooter) => $"{shooter} solta o pé da intermediária e {gk} defende em dois tempos sem susto.",
        (gk, shooter) => $"Chute colocado de fora da área de {shooter}! {gk} acompanha o lance e segura com firmeza.",
        (gk, shooter) => $"{shooter} experimenta de média distância, obrigando {gk} a espalmar de manchete!",
        (gk, shooter) => $"Pancada seca de {shooter} de longe, mas {gk} encaixa no peito e acalma a torcida."
    };

    /// <summary>
    /// Non-hard saves of direct free kicks; six lines, cooldown 3.
    /// </summary>
    private static readonly Func<string, string, string>[] SaveDirectFreeKickTemplates =
    {
        (gk, shooter) => $"{shooter} bate a falta direta com efeito, mas {gk} se estica e defende!",
        (gk, shooter) => $"Cobrança venenosa de {shooter} por cima da barreira, e {gk} voa para espalmar!",
        (gk, shooter) => $"{shooter} tenta o canto do goleiro na falta, mas {gk} estava ligado e segura firme!",
        (gk, shooter) => $"Bola parada perigosa de {shooter}! {gk} faz a ponte e tira do ângulo com categoria!",
        (gk, shooter) => $"{shooter} solta a bomba na falta frontal, e {gk} soca a bola para longe da área!",
        (gk, shooter) => $"Batida colocada de {shooter} na falta, mas {gk} acompanha bem e encaixa sem dar rebote!"
    };

    /// <summary>
    /// Non-hard saves of headers from crosses, corners and indirect free kicks; six lines, cooldown
    /// 3, with a separate blocked index for each of those three origins.
    /// </summary>
    private static readonly Func<string, string, string>[] SaveHeaderTemplates =
    {
        (gk, shooter) => $"Testada firme de {shooter}, mas {gk} mostra reflexo rápido e segura no canto!",
        (gk, shooter) => $"{shooter} cabeceia para o chão, e {gk} cai bem para fazer a defesa!",
        (gk, shooter) => $"Cabeceio perigoso de {shooter}! {gk} espalma por cima do travessão!",
        (gk, shooter) => $"{shooter} desvia de cabeça na pequena área, mas {gk} fecha o gol com firmeza!",
        (gk, shooter) => $"Firme no lance! {gk} encaixa a cabeçada colocada de {shooter} sem dar sobra.",
        (gk, shooter) => $"{shooter} acerta uma boa testada no cantinho, mas {gk} se estica todo e evita o gol!"
    };

    /// <summary>
    /// Non-hard saves for every origin not matched by the other arms; seven lines, cooldown 3.
    /// </summary>
    private static readonly Func<string, string, string>[] SaveGeneralTemplates =
    {
        (gk, shooter) => $"Defende {gk}! {shooter} finaliza no alvo, mas o goleiro faz a intervenção.",
        (gk, shooter) => $"{shooter} tenta a finalização e {gk} segura firme sem dar rebote.",
        (gk, shooter) => $"Boa defesa de {gk}, abafando o chute cruzado de {shooter}!",
        (gk, shooter) => $"{shooter} bate rasteiro no canto, mas {gk} cai rápido e encaixa a bola.",
        (gk, shooter) => $"Firme {gk}! O goleiro acompanha o arremate de {shooter} e espalma para a lateral.",
        (gk, shooter) => $"{shooter} solta o chute colocado, mas {gk} defende em dois tempos com tranquilidade.",
        (gk, shooter) => $"Não passa por {gk}! O goleiro bloqueia a batida de {shooter} e protege a meta."
    };

    /// <summary>
    /// Only the shooter is passed; five lines give a cooldown of 2, so with an origin block two
    /// candidates remain.
    /// </summary>
    private static readonly Func<string, string>[] WoodworkDirectFreeKickTemplates =
    {
        shooter => $"NA TRAVE! A cobrança de falta de {shooter} explode no poste!",
        shooter => $"NO TRAVESSÃO! {shooter} bate a falta com perfeição, mas o ferro salva o goleiro!",
        shooter => $"EXPLODE NA FORQUILHA! Que cobrança sensacional de {shooter} — por centímetros não foi um golaço!",
        shooter => $"CARIMBA A TRAVE! A falta venenosa de {shooter} tira o fôlego do estádio inteiro!",
        shooter => $"QUASE GOLAÇO DE FALTA! {shooter} supera a barreira, mas a bola bate no poste e sai!"
    };

    /// <summary>
    /// Long-shot woodwork; five lines with a cooldown of 2.
    /// </summary>
    private static readonly Func<string, string>[] WoodworkLongShotTemplates =
    {
        shooter => $"EXPLODE NO TRAVESSÃO! Que chute de longe de {shooter}!",
        shooter => $"NA TRAVE! {shooter} solta uma bomba da intermediária que estremece a baliza!",
        shooter => $"POR UM TRIZ! O petardo de fora da área de {shooter} carimba o poste direito!",
        shooter => $"QUE PANCADA! {shooter} arrisca de longa distância e a bola explode no travessão!",
        shooter => $"TREME O ESTÁDIO! O chutaço de {shooter} acerta a junção da trave com o travessão!"
    };

    /// <summary>
    /// Header woodwork, shared by the three header origins; five lines with a cooldown of 2, and
    /// each origin blocks its own last line.
    /// </summary>
    private static readonly Func<string, string>[] WoodworkHeaderTemplates =
    {
        shooter => $"NA TRAVE! {shooter} testa firme na área e a bola carimba o poste!",
        shooter => $"NO TRAVESSÃO! Cabeceio espetacular de {shooter} que explode no ferro!",
        shooter => $"QUASE DE CABEÇA! {shooter} sobe livre, mas a testada bate no poste e volta para o campo!",
        shooter => $"SALVA A TRAVE! {shooter} desvia de cabeça no contrapé do goleiro, mas a bola acerta a baliza!",
        shooter => $"INACREDITÁVEL! A cabeçada à queima-roupa de {shooter} estremece o travessão!"
    };

    /// <summary>
    /// Woodwork for every other origin; seven lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string>[] WoodworkGeneralTemplates =
    {
        shooter => $"NA TRAVE! {shooter} finaliza muito bem, mas a bola carimba o poste!",
        shooter => $"QUASE! O arremate de {shooter} bate no travessão e assusta o goleiro!",
        shooter => $"EXPLODE NO POSTE! {shooter} já levantava os braços, mas a trave evita o gol!",
        shooter => $"NO FERRO! {shooter} chapa colocado no ângulo, e a bola beija a trave antes de sair!",
        shooter => $"QUE SUSTO! {shooter} solta a bomba cruzada e carimba o pé da trave!",
        shooter => $"POR CENTÍMETROS! A finalização de {shooter} acerta o travessão e faz o estádio gelar!",
        shooter => $"BATE NA TRAVE! {shooter} faz tudo certo na conclusão, menos contar com o poste no caminho!"
    };

    /// <summary>
    /// Headers off target, shared by the three header origins; seven lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string>[] ShotOffTargetHeaderTemplates =
    {
        shooter => $"{shooter} sobe para o cabeceio, mas manda por cima do travessão.",
        shooter => $"Testada perigosa de {shooter}, tirando tinta da trave pela linha de fundo!",
        shooter => $"{shooter} ganha pelo alto, mas não consegue direcionar o cabeceio e a bola sai à direita.",
        shooter => $"Passou perto! {shooter} desvia de cabeça na área e a bola raspa o travessão.",
        shooter => $"{shooter} antecipa a zaga pelo alto, mas testa sem direção pela linha de fundo.",
        shooter => $"Subiu bonito {shooter}, porém a cabeçada sai forte demais por cima da meta!",
        shooter => $"Quase! {shooter} tenta a testada no cantinho e manda raspando a trave!"
    };

    /// <summary>
    /// Direct free kicks off target; six lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string>[] ShotOffTargetDirectFreeKickTemplates =
    {
        shooter => $"{shooter} cobra a falta direta, mas a bola passa por cima da meta.",
        shooter => $"Passou tirando tinta! A falta batida por {shooter} sai à esquerda do ângulo.",
        shooter => $"{shooter} tenta colocar por cima da barreira, mas pega forte demais e isola pela linha de fundo.",
        shooter => $"Cobrança com veneno de {shooter}, mas a curva não fecha o suficiente e a bola sai!",
        shooter => $"{shooter} solta o pé na falta frontal e a bola passa raspando o travessão!",
        shooter => $"Faltou capricho na pontaria: {shooter} bate a falta para fora sem assustar o goleiro."
    };

    /// <summary>
    /// Long shots off target; seven lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string>[] ShotOffTargetLongShotTemplates =
    {
        shooter => $"{shooter} experimenta de fora da área e a bola sai à esquerda do gol.",
        shooter => $"Bomba de longe de {shooter}, passando muito perto do ângulo!",
        shooter => $"{shooter} arrisca da intermediária, mas pega embaixo demais e manda por cima.",
        shooter => $"Chute cruzado de longa distância de {shooter} que sai pela linha de fundo.",
        shooter => $"{shooter} puxa para o meio e solta o pé de longe, tirando tinta da trave direita!",
        shooter => $"Tentativa ambiciosa de {shooter} de fora da área — a bola sobe demais e vai fora.",
        shooter => $"{shooter} enche o pé da meia-lua, mas a finalização desvia do alvo e sai à direita."
    };

    /// <summary>
    /// Off-target shots for every other origin; eight lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string>[] ShotOffTargetGeneralTemplates =
    {
        shooter => $"{shooter} finaliza com perigo, mas a bola sai pela linha de fundo.",
        shooter => $"Pra fora! {shooter} tenta o arremate, mas não acerta o alvo.",
        shooter => $"Passou raspando! {shooter} bate cruzado e a bola tira tinta da trave!",
        shooter => $"{shooter} invade a área e finaliza colocado, mas a bola sai à direita do gol.",
        shooter => $"Isolou! {shooter} pega mal na bola e manda por cima do travessão.",
        shooter => $"Que chance perdida! {shooter} aparece em boa condição, mas chuta para fora.",
        shooter => $"{shooter} gira rápido e solta o chute, porém a bola sai pela linha de fundo sem direção.",
        shooter => $"Quase! {shooter} tenta tirar do goleiro e manda rente à trave esquerda!"
    };

    /// <summary>
    /// Stealer then erring defender; seven lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string>[] BuildupErrorStealTemplates =
    {
        (stealer, erring) => $"Erro na saída de bola! {erring} erra o passe e {stealer} rouba partindo livre para o gol!",
        (stealer, erring) => $"Pressão funciona! {stealer} toma a bola de {erring} na entrada da área e fica cara a cara!",
        (stealer, erring) => $"Bobeira na saída! {erring} entrega nos pés de {stealer}, que acelera em direção à meta!",
        (stealer, erring) => $"Desarme mortal! {stealer} pressiona {erring}, rouba na intermediária e entra livre!",
        (stealer, erring) => $"Passe na fogueira! {erring} se atrapalha com a bola e {stealer} intercepta com perigo real!",
        (stealer, erring) => $"Blitz ofensiva! {stealer} antecipa a saída de {erring} e dispara sozinho para finalizar!",
        (stealer, erring) => $"Vacilo perigoso da defesa! {erring} falha no domínio e {stealer} parte em velocidade para o gol!"
    };

    /// <summary>
    /// Taker then club; six lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string>[] DirectFreeKickSetupTemplates =
    {
        (taker, club) => $"Falta perigosa na entrada da área para o {club}! {taker} ajeita a bola para a cobrança direta.",
        (taker, club) => $"Bola parada venenosa a favor do {club}! Barreira armada e {taker} toma distância para bater.",
        (taker, club) => $"Falta frontal de grande perigo para o {club}! {taker} mede o ângulo e se prepara para o chute.",
        (taker, club) => $"Clima de tensão na meia-lua! {taker} coloca a bola com carinho para cobrar a falta do {club}.",
        (taker, club) => $"Boa oportunidade na bola parada para o {club}! {taker} respira fundo antes da batida direta.",
        (taker, club) => $"Falta na medida para especialista! {taker} se posiciona para soltar o pé pelo {club}."
    };

    /// <summary>
    /// Taker then club; seven lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string>[] CornerSetupTemplates =
    {
        (taker, club) => $"Escanteio para o {club}! {taker} vai para a cobrança na área.",
        (taker, club) => $"{taker} se prepara para cobrar o escanteio a favor do {club}.",
        (taker, club) => $"Tiro de canto para o {club}! Zagueiros sobem para a área enquanto {taker} ajeita a bola.",
        (taker, club) => $"Bola na bandeirinha! {taker} levanta o braço e chama a jogada no escanteio do {club}.",
        (taker, club) => $"Mais um escanteio para o {club}! {taker} olha o posicionamento na área antes do levantamento.",
        (taker, club) => $"Pressão na bola parada! {taker} vai mandar o escanteio fechado para o ataque do {club}.",
        (taker, club) => $"Vem bola na área! {taker} toma distância para cobrar o tiro de canto pelo {club}."
    };

    /// <summary>
    /// Arguments are club, fouled player, fouler; several lines uppercase the club. Seven lines
    /// with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string, string>[] PenaltyAwardedTemplates =
    {
        (club, fouled, fouler) => $"PÊNALTI PARA O {club.ToUpperInvariant()}! {fouler} derruba {fouled} dentro da área e o estádio explode em tensão — vem cobrança!",
        (club, fouled, fouler) => $"APITA O ÁRBITRO, É PÊNALTI! {fouled} é derrubado por {fouler} na área! Grande chance para o {club} na marca da cal!",
        (club, fouled, fouler) => $"NA MARCA DA CAL! Falta de {fouler} em {fouled} dentro da área! Coração na boca para a cobrança do {club}!",
        (club, fouled, fouler) => $"PENALIDADE MÁXIMA PARA O {club.ToUpperInvariant()}! {fouler} chega atrasado em {fouled} dentro da área e o juiz aponta a cal sem hesitar!",
        (club, fouled, fouler) => $"É PÊNALTI! O árbitro crava o dedo na marca da cal após carrinho imprudente de {fouler} sobre {fouled}! Momento de pura adrenalina para o {club}!",
        (club, fouled, fouler) => $"DRAMA NA ÁREA! {fouler} calça {fouled} na hora do drible e o juiz marca pênalti para o {club}! Silêncio tenso na arquibancada!",
        (club, fouled, fouler) => $"CHANCE DE OURO PARA O {club.ToUpperInvariant()}! {fouled} sofre falta clara de {fouler} dentro da área — tudo parado para a cobrança de pênalti!"
    };

    /// <summary>
    /// Regular-time penalty goals with the goal-template shape; concedingClub is discarded by all
    /// seven lines.
    /// </summary>
    private static readonly Func<string, string, string, string>[] PenaltyScoredRegularTemplates =
    {
        (club, _, taker) => $"GOOOOL DE PÊNALTI DO {club.ToUpperInvariant()}! {taker} corre, bate com categoria e estufa as redes!",
        (club, _, taker) => $"GOL! Bola de um lado, goleiro do outro: {taker} converte o pênalti com perfeição e faz explodir a torcida do {club}!",
        (club, _, taker) => $"GOL NO ÂNGULO! {taker} solta uma cobrança indefensável da marca da cal, converte o pênalti e marca para o {club}!",
        (club, _, taker) => $"GOL! Frieza de gelo: {taker} dá a paradinha no pênalti, desloca o goleiro e corre pro abraço pelo {club}!",
        (club, _, taker) => $"É REDE! {taker} solta uma pancada seca no canto, sem chance de defesa, e faz o gol de pênalti do {club}!",
        (club, _, taker) => $"GOL! Categoria pura na marca da cal: {taker} bate colocado rente à trave e incendeia o estádio pelo {club}!",
        (club, _, taker) => $"GOOOOL DO {club.ToUpperInvariant()}! {taker} assume a responsabilidade, crava no cantinho e explode a arquibancada!"
    };

    /// <summary>
    /// Shootout penalty goals with the same shape; six lines with a cooldown of 3, none using
    /// concedingClub.
    /// </summary>
    private static readonly Func<string, string, string, string>[] PenaltyScoredShootoutTemplates =
    {
        (club, _, taker) => $"GOOOOL! {taker} desloca o goleiro com frieza e converte para o {club} na disputa de pênaltis!",
        (club, _, taker) => $"GOL! {taker} estufa a rede com uma batida firme no canto e converte a cobrança do {club} nas penalidades!",
        (club, _, taker) => $"GOL! Nervos de aço: {taker} solta a bomba no ângulo e converte com perfeição pelo {club}!",
        (club, _, taker) => $"GOL! Bola pra um lado, goleiro pro outro: {taker} mostra sangue-frio e marca para o {club} na marca da cal!",
        (club, _, taker) => $"GOL PERFEITO! {taker} chapa no cantinho indefensável, converte e vibra com a torcida do {club}!",
        (club, _, taker) => $"GOL CONVERTIDO! {taker} não treme sob pressão e coloca o {club} em festa na cobrança!"
    };

    /// <summary>
    /// Goalkeeper then taker for regular-time saves; seven lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string>[] PenaltySavedRegularTemplates =
    {
        (gk, taker) => $"DEFENDEU {gk.ToUpperInvariant()}! O goleiro cresce na frente de {taker}, acerta o canto e salva o pênalti!",
        (gk, taker) => $"MILAGRE DE {gk.ToUpperInvariant()}! Salto espetacular para espalmar a cobrança de {taker} e incendiar a torcida!",
        (gk, taker) => $"PEGOU! {gk} lê a batida de {taker} e faz uma defesa gigante na marca da cal!",
        (gk, taker) => $"GIGANTE {gk.ToUpperInvariant()}! Voa no cantinho inferior, espalma o pênalti de {taker} e vira herói no estádio!",
        (gk, taker) => $"NÃO PASSA! {gk} espera até o último segundo, adivinha o canto de {taker} e salva o pênalti com autoridade!",
        (gk, taker) => $"PAREDÃO NA MARCA DA CAL! {gk} estica o braço e tira a cobrança venenosa de {taker}!",
        (gk, taker) => $"DEFESA HEROICA DE {gk.ToUpperInvariant()}! Segura firme a penalidade de {taker} e faz a torcida ir ao delírio!"
    };

    /// <summary>
    /// Goalkeeper then taker for shootout saves; six lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string>[] PenaltySavedShootoutTemplates =
    {
        (gk, taker) => $"DEFENDEU {gk.ToUpperInvariant()}! Voa gigante no canto e segura a cobrança de {taker}!",
        (gk, taker) => $"HERÓI DAS PENALIDADES! {gk} lê os olhos de {taker} e espalma a batida com categoria!",
        (gk, taker) => $"PEGOU {gk.ToUpperInvariant()}! Salto monstruoso no cantinho para parar a cobrança de {taker}!",
        (gk, taker) => $"PAREDÃO! {gk} acerta o lado, fecha o gol para {taker} e levanta o estádio inteiro!",
        (gk, taker) => $"MILAGRE NA DISPUTA! {gk} tira a batida de {taker} com a ponta dos dedos!",
        (gk, taker) => $"BRILHA {gk.ToUpperInvariant()}! Firme na bola, defende o pênalti de {taker} sob pressão máxima!"
    };

    /// <summary>
    /// Rebound goals after a penalty; only the fourth of six lines uses concedingClub.
    /// </summary>
    private static readonly Func<string, string, string, string>[] PenaltyReboundGoalTemplates =
    {
        (club, _, scorer) => $"GOOOOL NO REBOTE! O goleiro dá rebote na área, {scorer} chega voando e empurra para o fundo da rede pelo {club}!",
        (club, _, scorer) => $"NO REBOTE É GOL DO {club.ToUpperInvariant()}! {scorer} não desperdiça a sobra e explode o estádio!",
        (club, _, scorer) => $"GOL! Sobrou limpa: depois da defesa parcial, {scorer} confere na pequena área e marca pelo {club}!",
        (club, concedingClub, scorer) => $"GOL! Não perdoou a sobra! {scorer} acompanha o lance, pega o rebote do pênalti e marca pelo {club}, estufando a rede do {concedingClub}!",
        (club, _, scorer) => $"DRAMA E GOOOOL DO {club.ToUpperInvariant()}! O goleiro espalma no meio da área e {scorer} fuzila no rebote!",
        (club, _, scorer) => $"EM DOIS LANCES É GOL! {scorer} chega antes da zaga no rebote do pênalti e faz a festa do {club}!"
    };

    /// <summary>
    /// Taker only; six lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string>[] PenaltyWoodworkTemplates =
    {
        taker => $"EXPLODE NA TRAVE! {taker} solta a bomba no pênalti, a bola carimba o poste e sai — que drama!",
        taker => $"NO TRAVESSÃO! {taker} desloca o goleiro, mas a cobrança explode no ferro!",
        taker => $"INACREDITÁVEL! {taker} tenta o ângulo da marca da cal e a bola estremece a trave!",
        taker => $"O POSTE SALVA! {taker} bate forte demais, carimba a baliza e leva as mãos à cabeça!",
        taker => $"QUE DRAMATURGIA! O goleiro já estava batido, mas o pênalti de {taker} explode no travessão!",
        taker => $"NO FERRO! {taker} arrisca no cantinho extremo e a trave devolve a cobrança!"
    };

    /// <summary>
    /// Taker only, for penalties that miss the goal; six lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string>[] PenaltyMissedTemplates =
    {
        taker => $"PRA FORA! {taker} pega embaixo demais da bola e isola o pênalti por cima do travessão!",
        taker => $"DESPERDIÇOU! {taker} tira demais do goleiro e manda a cobrança pela linha de fundo — inacreditável!",
        taker => $"MANDOU NA ARQUIBANCADA! {taker} solta o pé sem direção e perde uma chance de ouro na marca da cal!",
        taker => $"PRA FORA DO ESTÁDIO! {taker} se afoba na batida do pênalti e erra o alvo por muito!",
        taker => $"QUE LAMENTO! {taker} tenta tirar demais do canto e a cobrança sai rente ao poste, pela linha de fundo!",
        taker => $"PERDEU O PÊNALTI! {taker} bate mascado, a bola sai à esquerda e o estádio fica incrédulo!"
    };

    /// <summary>
    /// Fouler then fouled, for wide fouls; six lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string>[] FoulLateralTemplates =
    {
        (fouler, fouled) => $"Falta lateral cometida por {fouler} em {fouled}. Bola parada perigosa para cruzar na área.",
        (fouler, fouled) => $"{fouler} mata a jogada pela ponta em cima de {fouled}; vem bola alçada na área!",
        (fouler, fouled) => $"Infração perto da linha lateral! {fouler} derruba {fouled} e cede ótima chance de cruzamento.",
        (fouler, fouled) => $"{fouled} escapava em velocidade pelo lado, mas {fouler} faz a falta na lateral da área.",
        (fouler, fouled) => $"Falta na beirada da área de {fouler} sobre {fouled}! Oportunidade para o jogo aéreo.",
        (fouler, fouled) => $"O árbitro marca falta de {fouler} em {fouled} pelo flanco; zagueiros já sobem para a área."
    };

    /// <summary>
    /// Fouler then fouled, for central fouls; eight lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string>[] FoulMidfieldTemplates =
    {
        (fouler, fouled) => $"Falta no meio-campo de {fouler} sobre {fouled}.",
        (fouler, fouled) => $"{fouler} chega atrasado e derruba {fouled}; o árbitro marca a infração.",
        (fouler, fouled) => $"Jogo parado! {fouler} segura {fouled} no círculo central para matar o avanço.",
        (fouler, fouled) => $"Falta tática de {fouler} em {fouled} na intermediária, travando a transição.",
        (fouler, fouled) => $"{fouler} deixa o pé na dividida com {fouled} e a arbitragem apita falta.",
        (fouler, fouled) => $"Dividida ríspida no meio! {fouler} acerta {fouled} e o juiz interrompe o lance.",
        (fouler, fouled) => $"Puxão de camisa de {fouler} em {fouled} no meio de campo; falta marcada.",
        (fouler, fouled) => $"{fouled} tenta girar na marcação, sofre o calço de {fouler} e ganha a falta."
    };

    /// <summary>
    /// Player then club; eight lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string>[] YellowCardTemplates =
    {
        (player, club) => $"Cartão amarelo para {player} ({club}) pela falta dura.",
        (player, club) => $"O árbitro mostra o amarelo para {player}, do {club}.",
        (player, club) => $"Amarelado! {player} ({club}) entra no caderninho da arbitragem após a entrada atrasada.",
        (player, club) => $"Sobe o cartão amarelo para {player}, do {club}, por matar jogada promissora.",
        (player, club) => $"Advertência severa! {player} ({club}) recebe o cartão amarelo e passa a jogar pendurado.",
        (player, club) => $"Sem conversa: o juiz saca o amarelo para {player}, do {club}!",
        (player, club) => $"Falta ríspida demais! Cartão amarelo merecido para {player} ({club}).",
        (player, club) => $"{player} ({club}) leva o amarelo pela chegada forte e reclama com o árbitro."
    };

    /// <summary>
    /// Player then club; six lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string>[] SecondYellowRedCardTemplates =
    {
        (player, club) => $"EXPULSO! Segundo cartão amarelo e vermelho para {player}! O {club} fica com um jogador a menos.",
        (player, club) => $"FORA DE CAMPO! {player} leva o segundo amarelo e recebe o vermelho — {club} em inferioridade numérica!",
        (player, club) => $"CHUVEIRO MAIS CEDO! {player} exagera já pendurado, leva o segundo amarelo e desfalca o {club}!",
        (player, club) => $"VERMELHO POR ACÚMULO! Segundo amarelo para {player}! Momento complicadíssimo para o {club}.",
        (player, club) => $"IMPRUDÊNCIA CARA! {player} comete nova falta dura, recebe o segundo amarelo e está expulso pelo {club}!",
        (player, club) => $"NÃO TEVE JEITO! O árbitro exibe o segundo amarelo seguido do vermelho para {player}, complicando o {club}!"
    };

    /// <summary>
    /// Player then club; six lines with a cooldown of 3.
    /// </summary>
    private static readonly Func<string, string, string>[] DirectRedCardTemplates =
    {
        (player, club) => $"CARTÃO VERMELHO DIRETO! Entrada duríssima de {player}! O {club} perde um jogador imediatamente.",
        (player, club) => $"EXPULSÃO DIRETA! {player} passa do ponto na entrada e o árbitro mostra o vermelho sem pensar duas vezes — {club} com um a menos!",
        (player, club) => $"VERMELHO NA HORA! Carrinho violentíssimo de {player}! O {club} sofre um golpe pesado na partida.",
        (player, club) => $"FORA DO JOGO! Entrada temerária de {player} rende expulsão direta e revolta no banco do {club}!",
        (player, club) => $"CLIMA QUENTE! O árbitro saca o cartão vermelho direto para {player}, deixando o {club} em apuros!",
        (player, club) => $"ENTRADA CRIMINOSA! {player} vai direto para o vestiário e o {club} terá de se virar com um a menos!"
    };

    /// <summary>
    /// Player, club, then rounds printed as given; four lines give a cooldown of 2.
    /// </summary>
    private static readonly Func<string, string, int, string>[] InjurySevereTemplates =
    {
        (player, club, rounds) => $"Preocupação no {club}! {player} sente uma lesão grave (estimativa de {rounds} rodadas fora).",
        (player, club, rounds) => $"Cena preocupante no gramado: {player}, do {club}, cai sentindo fortes dores em lesão séria ({rounds} rodadas fora).",
        (player, club, rounds) => $"Departamento médico acionado com urgência no {club}! {player} sofre lesão grave (cerca de {rounds} rodadas de recuperação).",
        (player, club, rounds) => $"Péssima notícia para o {club}: {player} machuca feio e pode ficar {rounds} rodadas afastado."
    };

    /// <summary>
    /// Same shape and cooldown as the severe lines, with a separate history.
    /// </summary>
    private static readonly Func<string, string, int, string>[] InjuryMediumTemplates =
    {
        (player, club, rounds) => $"{player} ({club}) sente uma lesão muscular moderada (estimativa de {rounds} rodadas fora).",
        (player, club, rounds) => $"Mão na coxa! {player}, do {club}, acusa estiramento muscular (previsão de {rounds} rodadas fora).",
        (player, club, rounds) => $"Baixa no {club}: {player} sofre lesão de grau médio e deve desfalcar o time por {rounds} rodadas.",
        (player, club, rounds) => $"{player} ({club}) sente fisgada forte e recebe atendimento médico (estimativa de {rounds} rodadas fora)."
    };

    /// <summary>
    /// Same shape as the other injury arrays; the lines print rounds with a parenthesized plural,
    /// so a count of 1 also reads correctly.
    /// </summary>
    private static readonly Func<string, string, int, string>[] InjuryLightTemplates =
    {
        (player, club, rounds) => $"{player} ({club}) leva uma pancada e sente um incômodo leve (estimativa de {rounds} rodada(s)).",
        (player, club, rounds) => $"Tornozelo torcido de leve! {player}, do {club}, sente o choque (estimativa de {rounds} rodada(s)).",
        (player, club, rounds) => $"Susto controlado no {club}: {player} acusa desconforto muscular leve ({rounds} rodada(s)).",
        (player, club, rounds) => $"{player} ({club}) manca após dividida dura e sofre contusão leve (estimativa de {rounds} rodada(s))."
    };
}
