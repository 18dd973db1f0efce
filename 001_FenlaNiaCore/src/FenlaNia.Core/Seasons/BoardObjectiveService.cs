/*
 * Picks a club's season objective from its division and reputation, tracks board confidence round
 * by round against that objective, and picks which computer-run clubs sack their coach and which
 * clubs offer the player a job. BuildObjective sets the target and tolerance positions that
 * EvaluateProgress compares the league position against, and the status label comes from the
 * clamped confidence. Random rolls use generators seeded from the career seed plus season, round
 * and club or sacked flag, so the same inputs give the same sackings and offers. GenerateJobOffers
 * reuses GenerateSeasonObjective at Normal difficulty to describe each offer's objective.
 */
using FenlaNia.Engine.Random;

namespace FenlaNia.Core.Seasons;

public static class BoardObjectiveService
{
    /// <summary>
    /// Domain tag passed to sub-seed derivation so the sacking rolls use their own stream from the
    /// career seed.
    /// </summary>
    private const ulong BoardDomainTag = 0x424F4152444F424AUL;

    public static BoardObjective GenerateSeasonObjective(
        int divisionLevel,
        int clubReputation,
        int totalClubsInDivision,
        bool hasUpperDivision,
        DifficultyLevel difficulty)
    {
        var size = Math.Max(4, totalClubsInDivision);
        // Difficulty moves reputation before the thresholds apply, clamped to 1..100; e.g.
        // reputation 84 on Hard becomes 87 and reaches Title instead of TopFour.
        int difficultyDelta = difficulty switch
        {
            DifficultyLevel.Easy => -3,
            DifficultyLevel.Hard => +3,
            _ => 0
        };
        var effectiveRep = Math.Clamp(clubReputation + difficultyDelta, 1, 100);

        // Clubs below the top tier with a division above them use the lower promotion ladder;
        // level 1 or no upper division falls through to the top-flight ladder.
        if (hasUpperDivision && divisionLevel > 1)
        {
            if (effectiveRep >= 70) return BuildObjective(BoardObjectiveType.Promotion, size);
            if (effectiveRep >= 60) return BuildObjective(BoardObjectiveType.TopHalf, size);
            return BuildObjective(BoardObjectiveType.AvoidRelegation, size);
        }

        if (effectiveRep >= 86) return BuildObjective(BoardObjectiveType.Title, size);
        if (effectiveRep >= 75) return BuildObjective(BoardObjectiveType.TopFour, size);
        if (effectiveRep >= 64) return BuildObjective(BoardObjectiveType.TopHalf, size);
        return BuildObjective(BoardObjectiveType.AvoidRelegation, size);
    }

    public static BoardObjective BuildObjective(BoardObjectiveType type, int totalClubsInDivision)
    {
        var size = Math.Max(4, totalClubsInDivision);

        // TargetMaxPosition is the worst position that meets the objective and TolerancePosition
        // the worst still tolerated before heavy penalties; size is floored at 4, and Title
        // ignores size. Example for 20 clubs: TopHalf targets 10th with tolerance min(18, 13) =
        // 13th, and AvoidRelegation targets 16th with tolerance 18th.
        return type switch
        {
            BoardObjectiveType.Title => new BoardObjective(
                BoardObjectiveType.Title,
                TargetMaxPosition: 1,
                TolerancePosition: 3,
                Title: "Título da competição",
                Description: "Conquistar o título (tolerância até 3º lugar)"),
            BoardObjectiveType.Promotion => new BoardObjective(
                BoardObjectiveType.Promotion,
                TargetMaxPosition: Math.Min(4, size),
                TolerancePosition: Math.Min(6, size),
                Title: "Acesso à Série A",
                Description: "Terminar no G4 para conquistar o acesso"),
            BoardObjectiveType.TopFour => new BoardObjective(
                BoardObjectiveType.TopFour,
                TargetMaxPosition: Math.Min(4, size),
                TolerancePosition: Math.Min(7, size),
                Title: "Vaga no G4",
                Description: "Terminar entre os 4 primeiros (G4)"),
            BoardObjectiveType.TopHalf => new BoardObjective(
                BoardObjectiveType.TopHalf,
                TargetMaxPosition: Math.Max(4, size / 2),
                TolerancePosition: Math.Min(size - 2, Math.Max(4, size / 2) + 3),
                Title: "Metade superior",
                Description: $"Terminar até o {Math.Max(4, size / 2)}º lugar na tabela"),
            _ => new BoardObjective(
                BoardObjectiveType.AvoidRelegation,
                TargetMaxPosition: Math.Max(4, size - 4),
                TolerancePosition: Math.Max(4, size - 2),
                Title: "Permanência na divisão",
                Description: $"Evitar o rebaixamento (terminar até {Math.Max(4, size - 4)}º)")
        };
    }

    public static BoardConfidenceEvaluation EvaluateProgress(
        BoardObjective objective,
        int currentPosition,
        int roundNumber,
        int totalRounds,
        int currentConfidence,
        bool allowSacking,
        DifficultyLevel difficulty)
    {
        ArgumentNullException.ThrowIfNull(objective);

        var onTrack = currentPosition <= objective.TargetMaxPosition;
        var inTolerance = currentPosition <= objective.TolerancePosition;

        int delta;
        // In the first four rounds confidence can only rise or stay, whatever the position.
        if (roundNumber <= 4)
        {
            delta = onTrack ? +1 : 0;
        }
        else if (onTrack)
        {
            delta = currentPosition == 1 ? +4 : +2;
        }
        else if (inTolerance)
        {
            delta = -1;
        }
        else
        {
            // Severity counts places below tolerance; e.g. tolerance 13 and position 18 gives
            // severity 5, base 6, plus 2 on Hard, so delta -8. Easy with severity under 4 gives 4
            // - 2 = 2, and the Max keeps every penalty at least 2.
            var severity = currentPosition - objective.TolerancePosition;
            var penalty = (severity >= 4 ? 6 : 4) + difficulty switch
            {
                DifficultyLevel.Easy => -2,
                DifficultyLevel.Hard => +2,
                _ => 0
            };
            delta = -Math.Max(2, penalty);
        }

        // With sacking off, confidence never drops below 20, so the board can't reach the warning
        // or sacking levels.
        var floor = allowSacking ? 0 : 20;
        var updated = Math.Clamp(currentConfidence + delta, floor, 100);
        // The reported delta is the change after clamping; e.g. confidence 98 with +4 reports +2.
        var normalized = updated - currentConfidence;

        var warning = allowSacking && updated <= 30;
        // Sacking needs confidence at most 15 and either round 12 or later or the final round, so
        // a competition shorter than 12 rounds can still sack on its last round.
        var sacking = allowSacking && updated <= 15 && (roundNumber >= 12 || roundNumber >= totalRounds);
        var label = GetConfidenceStatusLabel(updated, allowSacking);

        return new BoardConfidenceEvaluation(
            NewConfidence: updated,
            ConfidenceDelta: normalized,
            StatusLabel: label,
            IsMeetingObjective: onTrack,
            SackingRisk: warning,
            ShouldSack: sacking);
    }

    public static string GetConfidenceStatusLabel(int confidence, bool allowSacking)
    {
        // With sacking off, any confidence at or below 35 shows the protected label in place of
        // the alert and risk labels.
        if (!allowSacking && confidence <= 35)
            return "Protegido (em cobrança)";

        return confidence switch
        {
            >= 80 => "Muito satisfeitos",
            >= 55 => "Confiantes",
            >= 31 => "Em alerta",
            _ => "Risco de demissão"
        };
    }

    public static IReadOnlyList<BoardClubCandidate> EvaluateAiClubSackings(
        ulong careerSeed,
        int seasonNumber,
        int roundNumber,
        IReadOnlyList<BoardClubCandidate> aiClubs)
    {
        ArgumentNullException.ThrowIfNull(aiClubs);

        // Sackings are checked only from round 10 on multiples of 3, i.e. rounds 12, 15, 18 and so
        // on.
        if (roundNumber < 10 || roundNumber % 3 != 0)
            return Array.Empty<BoardClubCandidate>();

        var result = new List<BoardClubCandidate>();
        // Ordering by ClubId makes the rolls and the two-club cap independent of input order.
        foreach (var club in aiClubs.OrderBy(c => c.ClubId))
        {
            var strugglingThreshold = Math.Max(4, club.TotalClubsInDivision - 3);
            var isHighTargetZone = club.TargetSquadLevel >= 74;
            var isMidTargetStruggling = club.TargetSquadLevel >= 68;
            // A club is eligible only if it targets 74+ and sits at size - 3 or lower, or targets
            // 68+ and sits in the last two places; with 20 clubs that is 17th onward and 19th
            // onward.
            if (!(isHighTargetZone && club.CurrentPosition >= strugglingThreshold) &&
                !(isMidTargetStruggling && club.CurrentPosition >= club.TotalClubsInDivision - 1))
            {
                continue;
            }

            // Season, round and club id are packed into one value so each club gets its own roll
            // each round.
            var subSeed = ((ulong)seasonNumber << 32) | ((ulong)roundNumber << 16) | (uint)club.ClubId;
            var rng = new Xoshiro256StarStar(SeedDerivation.DeriveSubSeed(careerSeed, BoardDomainTag, subSeed));
            var sackChance = 0.35;
            // Each eligible club is sacked with probability 0.35.
            if (rng.NextDouble() >= sackChance)
                continue;

            result.Add(club);
        }

        // At most two clubs are returned, those with the lowest ClubIds among the ones that failed
        // the roll.
        return result.Take(2).ToList();
    }

    public static IReadOnlyList<ClubJobOffer> GenerateJobOffers(
        ulong careerSeed,
        int seasonNumber,
        int roundNumber,
        int currentClubId,
        int currentClubPosition,
        bool wasSacked,
        IReadOnlyList<BoardClubCandidate> aiClubs,
        IReadOnlySet<int> aiSackedClubIds)
    {
        ArgumentNullException.ThrowIfNull(aiClubs);
        ArgumentNullException.ThrowIfNull(aiSackedClubIds);

        // The player's current club is never offered; an empty pool yields no offers.
        var poolBase = aiClubs.Where(c => c.ClubId != currentClubId).ToList();
        if (poolBase.Count == 0)
            return Array.Empty<ClubJobOffer>();

        // The sacked flag sits in the low bit, so sacked and not-sacked calls in the same round
        // draw different streams.
        var subSeed = ((ulong)seasonNumber << 24) | ((ulong)roundNumber << 8) | (ulong)(wasSacked ? 1 : 0);
        var rng = new Xoshiro256StarStar(SeedDerivation.DeriveSubSeed(careerSeed, 4778109553771822067UL, subSeed));

        var candidates = new List<BoardClubCandidate>();
        if (wasSacked)
        {
            // Order: clubs that just sacked their coach first, then second-division clubs, then
            // those closest to mid-table (half the division, at least 8th), with a random
            // tiebreak; the first three become offers.
            candidates.AddRange(poolBase
                .OrderByDescending(c => aiSackedClubIds.Contains(c.ClubId))
                .ThenBy(c => c.DivisionLevel == 2 ? 0 : 1)
                .ThenBy(c => Math.Abs(c.CurrentPosition - Math.Max(8, c.TotalClubsInDivision / 2)))
                .ThenBy(_ => rng.NextDouble())
                .Take(3));
        }
        else
        {
            // Without a sacking, only a coach in the top six from round 12 on gets an offer, at
            // most one, from the highest-reputation club that sacked.
            if (aiSackedClubIds.Count > 0 && currentClubPosition <= 6 && roundNumber >= 12)
            {
                candidates.AddRange(poolBase
                    .Where(c => aiSackedClubIds.Contains(c.ClubId))
                    .OrderByDescending(c => c.Reputation)
                    .Take(1));
            }
        }

        return candidates.Select(c =>
        {
            // Offer objectives treat any division above level 1 as having an upper division.
            var objective = GenerateSeasonObjective(c.DivisionLevel, c.Reputation, c.TotalClubsInDivision, c.DivisionLevel > 1, DifficultyLevel.Normal);
            var reason = wasSacked
                ? "Convite para recomeçar o trabalho imediatamente"
                : "Clube busca novo treinador após demissão recente";

            return new ClubJobOffer(
                ClubId: c.ClubId,
                ClubName: c.ClubName,
                ClubShortName: c.ClubShortName,
                Abbreviation: c.Abbreviation,
                PrimaryColor: c.PrimaryColor,
                SecondaryColor: c.SecondaryColor,
                DivisionLevel: c.DivisionLevel,
                Reputation: c.Reputation,
                MonthlyWageBudget: c.MonthlyWageBudget,
                ObjectiveDescription: objective.Description,
                Reason: reason);
        }).ToList();
    }
}
