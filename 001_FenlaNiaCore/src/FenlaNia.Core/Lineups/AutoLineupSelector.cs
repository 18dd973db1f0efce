using System.Collections.Immutable;
using FenlaNia.Engine.Calculations;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Core.Lineups;

/// <summary>
/// Selecionador automático de escalação (Auto-Lineup).
/// Escolhe um XI "ótimo" considerando os slots canônicos da formação (<see cref="FormationDefinition"/>),
/// e preenche o restante com um banco explícito.
/// </summary>
public static class AutoLineupSelector
{
    /// <summary>
    /// Seleciona os melhores de um elenco para uma formação.
    /// Regras:
    /// - Usa apenas jogadores disponíveis (<see cref="LineupCandidate.IsAvailable"/>).
    /// - Maximiza compatibilidade de posição por slot com a mesma heurística canônica do motor de performance.
    /// - Seleciona banco com no máximo <paramref name="maxBench"/>, incluindo GOL no banco quando disponível.
    /// </summary>
    public static AutoLineupResult SelectBestLineup(
        IReadOnlyList<LineupCandidate> squad,
        Formation formation = default,
        int maxBench = 7)
    {
        ArgumentNullException.ThrowIfNull(squad);
        ArgumentOutOfRangeException.ThrowIfNegative(maxBench);

        var available = squad.Where(p => p.IsAvailable).ToList();

        var slotsArray = FormationDefinition.GetSlots(formation);
        var slotPositions = slotsArray.Select(ToCorePosition).ToArray();
        // With fewer available players than slots, only that many slots are filled. The rest stay
        // empty.
        var starterCount = Math.Min(slotPositions.Length, available.Count);

        if (starterCount == 0)
        {
            return new AutoLineupResult(
                formation,
                Array.Empty<LineupSlotAssignment>(),
                Array.Empty<LineupCandidate>(),
                HasFullEleven: false,
                HasGoalkeeperInGoal: false);
        }

        // Players are tracked by PlayerId, so candidates that share an id are treated as one.
        var assigned = AssignInitialSlots(available, slotPositions, starterCount);

        // ── etapa 2: melhora local (troca pares + troca com disponíveis) ──
        OptimizeAssignments(assigned, available, slotPositions);

        // ── montar resultado dos titulares ──
        var starters = assigned
            .OrderBy(a => a.SlotIndex)
            .Select(a => new LineupSlotAssignment(
                a.SlotIndex,
                slotPositions[a.SlotIndex],
                a.Player,
                ScoreForSlot(a.Player, slotPositions[a.SlotIndex])))
            .ToList();

        var starterIds = starters.Select(s => s.Player.PlayerId).ToHashSet();

        // ── selecionar banco ──
        var remaining = available
            .Where(p => !starterIds.Contains(p.PlayerId))
            .ToList();

        var bench = SelectBench(remaining, maxBench);

        // ── sinalizadores ──
        var isComplete = starters.Count == 11;
        // This is true only when the goal slot holds a player whose primary position is GOL. An
        // outfield player in goal makes it false.
        var gkPresent = starters.Any(s => s.SlotPosition == Position.GOL && s.Player.PrimaryPosition == Position.GOL);

        return new AutoLineupResult(formation, starters, bench, isComplete, gkPresent);
    }

    /// <summary>
    /// Atribuição inicial slot por slot: primeiro GOL, depois os slots mais restritos.
    /// </summary>
    private static List<(int SlotIndex, LineupCandidate Player)> AssignInitialSlots(
        List<LineupCandidate> available,
        Position[] slotPositions,
        int starterCount)
    {
        // ── etapa 1: atribuição inicial slot por slot ──
        // primeiro GOL, depois os mais restritos.
        var slotOrder = Enumerable.Range(0, slotPositions.Length)
            .OrderBy(idx => slotPositions[idx] == Position.GOL ? 0 : 1)
            .ThenBy(idx => available.Count(p => p.PrimaryPosition == slotPositions[idx]))
            .ThenBy(idx => idx)
            .ToList();

        var assigned = new List<(int SlotIndex, LineupCandidate Player)>(starterCount);
        var usedIds = new HashSet<int>();

        foreach (var idx in slotOrder)
        {
            // When players run short, the slots last in this order are the ones left empty.
            if (assigned.Count >= starterCount)
            {
                break;
            }

            var pos = slotPositions[idx];
            // First() can't fail here, because fewer than starterCount ≤ available.Count players
            // have been used. Ties fall to overall, then to the lowest PlayerId.
            var candidate = available
                .Where(p => !usedIds.Contains(p.PlayerId))
                .OrderByDescending(p => ScoreForSlot(p, pos))
                .ThenByDescending(p => p.Overall)
                .ThenBy(p => p.PlayerId)
                .First();

            usedIds.Add(candidate.PlayerId);
            assigned.Add((idx, candidate));
        }

        return assigned;
    }

    /// <summary>
    /// Melhora a atribuição por (1) troca de pares entre slots e
    /// (2) substituição por disponíveis ainda não usados.
    /// Loop determinístico até nenhuma melhoria adicional.
    /// </summary>
    private static void OptimizeAssignments(
        List<(int SlotIndex, LineupCandidate Player)> assigned,
        List<LineupCandidate> available,
        Position[] slotPositions)
    {
        // Only slots filled in step 1 are improved here. Empty slots are never filled.
        var usedIds = assigned.Select(a => a.Player.PlayerId).ToHashSet();
        var changed = true;

        while (changed)
        {
            changed = false;

            // (1) pair-swap: testar todos os pares de slots (O(n²), n ≤ 11)
            for (var i = 0; i < assigned.Count; i++)
            {
                for (var j = i + 1; j < assigned.Count; j++)
                {
                    // Pairs are re-read on each pass, so a swap made earlier in this pass is seen
                    // by later pairs.
                    var (si, pi) = assigned[i];
                    var (sj, pj) = assigned[j];
                    var currentTotal =
                        ScoreForSlot(pi, slotPositions[si]) +
                        ScoreForSlot(pj, slotPositions[sj]);
                    var swappedTotal =
                        ScoreForSlot(pi, slotPositions[sj]) +
                        ScoreForSlot(pj, slotPositions[si]);

                    // A change needs a gain above 1e-6, so floating-point ties never swap. Because
                    // each change raises the total strictly, the loop ends.
                    if (swappedTotal > currentTotal + 1e-6)
                    {
                        assigned[i] = (si, pj);
                        assigned[j] = (sj, pi);
                        changed = true;
                    }
                }
            }

            // (2) substituir por disponíveis ainda não usados
            for (var i = 0; i < assigned.Count; i++)
            {
                var (slotIdx, player) = assigned[i];
                var pos = slotPositions[slotIdx];
                var currentScore = ScoreForSlot(player, pos);
                LineupCandidate? best = null;
                var bestScore = currentScore + 1e-6;

                foreach (var candidate in available)
                {
                    if (usedIds.Contains(candidate.PlayerId))
                    {
                        continue;
                    }

                    var s = ScoreForSlot(candidate, pos);
                    if (s > bestScore)
                    {
                        bestScore = s;
                        best = candidate;
                    }
                }

                if (best is not null)
                {
                    // The replaced player goes back into the unused pool and can take another slot
                    // later in this pass.
                    usedIds.Remove(player.PlayerId);
                    usedIds.Add(best.PlayerId);
                    assigned[i] = (slotIdx, best);
                    changed = true;
                }
            }
        }
    }

    /// <summary>
    /// Seleciona o banco com regras do contrato (ordem fixa):
    /// GOL primeiro, depois os mais fortes gerais.
    /// </summary>
    private static List<LineupCandidate> SelectBench(
        List<LineupCandidate> remaining,
        int maxBench)
    {
        // A zero maxBench or no remaining players gives an empty bench.
        if (maxBench == 0 || remaining.Count == 0)
        {
            return new List<LineupCandidate>();
        }

        var bench = new List<LineupCandidate>(Math.Min(maxBench, remaining.Count));
        var usedIds = new HashSet<int>();

        // regra de ouro: GOL PRIMEIRO
        var gk = remaining
            .Where(p => p.PrimaryPosition == Position.GOL)
            .OrderByDescending(GeneralScore)
            .ThenBy(p => p.PlayerId)
            .FirstOrDefault();

        // The best goalkeeper takes the first bench place even if outfield players score higher.
        // Further goalkeepers only get in on general score.
        if (gk is not null)
        {
            bench.Add(gk);
            usedIds.Add(gk.PlayerId);
        }

        // completar os mais fortes gerais
        var filler = remaining
            .Where(p => !usedIds.Contains(p.PlayerId))
            .OrderByDescending(GeneralScore)
            .ThenBy(p => p.PlayerId);

        foreach (var p in filler)
        {
            if (bench.Count >= maxBench)
            {
                break;
            }

            bench.Add(p);
            usedIds.Add(p.PlayerId);
        }

        return bench;
    }

    /// <summary>
    /// Heurística de score para uma ocupação de slot, reutiliza a mesma matemática do motor.
    /// </summary>
    private static double ScoreForSlot(LineupCandidate player, Position slotPosition)
    {
        var engineCandidatePrimary = ToEnginePosition(player.PrimaryPosition);
        var engineCandidateSecondary = player.SecondaryPosition.HasValue
            ? ToEnginePosition(player.SecondaryPosition.Value)
            : (PlayerPosition?)null;

        var positionFactor = PlayerPerformanceCalculator.CalculatePositionFactor(
            engineCandidatePrimary,
            engineCandidateSecondary,
            ToEnginePosition(slotPosition));

        var energyFactor = PlayerPerformanceCalculator.CalculateEnergyFactor(player.Energy);
        var moraleFactor = PlayerPerformanceCalculator.CalculateMoraleFactor(player.Morale);

        // This is a product of factors, so a zero factor from the calculator zeroes the score
        // whatever the overall.
        return player.Overall * positionFactor * energyFactor * moraleFactor;
    }

    /// <summary>
    /// Força geral do jogador, ponderada pela energia (reserva).
    /// </summary>
    private static double GeneralScore(LineupCandidate player)
    {
        var energyFactor = PlayerPerformanceCalculator.CalculateEnergyFactor(player.Energy);
        // Position and morale are ignored here, unlike ScoreForSlot.
        return player.Overall * energyFactor;
    }

    /// <summary>
    /// These casts map by numeric value, so Position and PlayerPosition must keep the same
    /// underlying values.
    /// </summary>
    private static Position ToCorePosition(PlayerPosition pos) => (Position)pos;

    private static PlayerPosition ToEnginePosition(Position pos) => (PlayerPosition)pos;
}
