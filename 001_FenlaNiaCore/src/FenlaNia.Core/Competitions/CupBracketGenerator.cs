using System;
using System.Collections.Generic;
using System.Linq;
using FenlaNia.Engine.Random;

namespace FenlaNia.Core.Competitions;

/// <summary>
/// Sorteio e avanço de rodadas do mata-mata no mesmo seed: participantes e chaves independentes do MatchSeed do motor.
/// </summary>
public static class CupBracketGenerator
{
    /// <summary>
    /// Seleciona participantes: ordena pelo nível (asc), posição anterior (asc; posição 0 ou menor vai por último),
    /// reputação (desc) e clube (asc); o clube do jogador entra na última vaga se ficar de fora.
    /// </summary>
    public static IReadOnlyList<int> SelectParticipants(
        IReadOnlyList<CupCandidateClub> candidates,
        int targetCount,
        int playerClubId)
    {
        ArgumentNullException.ThrowIfNull(candidates);

        // x & (x - 1) clears the lowest set bit, so it is zero only for powers of two; e.g. 8 & 7
        // = 0 but 12 & 11 = 8.
        if (targetCount < 2 || (targetCount & (targetCount - 1)) != 0)
        {
            throw new ArgumentException("Quantidade de participantes da Copa deve ser potência de 2.", nameof(targetCount));
        }

        if (candidates.Count < targetCount)
        {
            throw new InvalidOperationException(
                $"Clubes insuficientes ({candidates.Count}) para preencher Copa com {targetCount} participantes.");
        }

        var selected = candidates
            .OrderBy(c => c.DivisionLevel)
            .ThenBy(c => c.PreviousSeasonPosition <= 0 ? int.MaxValue : c.PreviousSeasonPosition)
            .ThenByDescending(c => c.Reputation)
            .ThenBy(c => c.ClubId)
            .Select(c => c.ClubId)
            .Take(targetCount)
            .ToList();

        // Applies only when the player's club is among the candidates. It takes the lowest-ranked
        // selected spot, so the count stays at targetCount.
        if (!selected.Contains(playerClubId) && candidates.Any(c => c.ClubId == playerClubId))
        {
            selected[^1] = playerClubId;
        }

        return selected;
    }

    /// <summary>
    /// Gera a rodada 1 do mata-mata com pareamento e mando deterministas.
    /// </summary>
    public static IReadOnlyList<CupMatchup> GenerateFirstRound(IReadOnlyList<int> participantClubIds, ulong seed)
    {
        ArgumentNullException.ThrowIfNull(participantClubIds);

        if (participantClubIds.Count < 2 || (participantClubIds.Count & (participantClubIds.Count - 1)) != 0)
        {
            throw new ArgumentException(
                "Participantes da Copa devem ser uma potência de 2 (>= 2).",
                nameof(participantClubIds));
        }

        // Sorting first makes the draw depend only on the set of ids and the seed, not on the
        // order the caller passed them in.
        var list = participantClubIds.OrderBy(id => id).ToList();
        // A zero seed is replaced by 1, so seeds 0 and 1 give the same draw.
        var rng = new Xoshiro256StarStar(seed == 0UL ? 1UL : seed);
        // Shuffles in place; the result is then paired as adjacent entries, 0 with 1, 2 with 3.
        for (var i = list.Count - 1; i > 0; i--)
        {
            var j = rng.NextInt(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }

        var matchups = new List<CupMatchup>(list.Count / 2);
        for (var i = 0; i < list.Count; i += 2)
        {
            // Home flips come from the same generator after the shuffle, so they also depend on
            // the participant count.
            var swap = rng.NextInt(0, 2) == 1;
            matchups.Add(swap
                ? new CupMatchup(HomeClubId: list[i + 1], AwayClubId: list[i])
                : new CupMatchup(HomeClubId: list[i], AwayClubId: list[i + 1]));
        }

        return matchups;
    }

    /// <summary>
    /// Gera a rodada seguinte a partir dos vencedores ordenados pelo confronto da fase anterior.
    /// </summary>
    public static IReadOnlyList<CupMatchup> GenerateNextRound(IReadOnlyList<int> orderedWinners, ulong seed)
    {
        ArgumentNullException.ThrowIfNull(orderedWinners);

        // Only evenness is checked here. Winners are paired in the given order, so entries (0,1),
        // (2,3) and so on meet.
        if (orderedWinners.Count < 2 || orderedWinners.Count % 2 != 0)
        {
            throw new ArgumentException("Vencedores da fase devem estar em quantidade par (>= 2).", nameof(orderedWinners));
        }

        // The same seed always gives the same home flips for the same winners list.
        var rng = new Xoshiro256StarStar(seed == 0UL ? 1UL : seed);
        var matchups = new List<CupMatchup>(orderedWinners.Count / 2);
        for (var i = 0; i < orderedWinners.Count; i += 2)
        {
            var swap = rng.NextInt(0, 2) == 1;
            matchups.Add(swap
                ? new CupMatchup(HomeClubId: orderedWinners[i + 1], AwayClubId: orderedWinners[i])
                : new CupMatchup(HomeClubId: orderedWinners[i], AwayClubId: orderedWinners[i + 1]));
        }

        return matchups;
    }

    /// <summary>
    /// Define vencedor do confronto mata-mata (gols + pênaltis).
    /// </summary>
    public static int ResolveKnockoutWinner(
        int homeClubId,
        int awayClubId,
        int homeGoals,
        int awayGoals,
        int? homePenaltyGoals,
        int? awayPenaltyGoals)
    {
        if (homeGoals > awayGoals)
        {
            return homeClubId;
        }

        if (awayGoals > homeGoals)
        {
            return awayClubId;
        }

        // A draw is settled only when both penalty scores are present and differ. Otherwise the
        // method throws instead of picking a side.
        if (homePenaltyGoals is { } home && awayPenaltyGoals is { } away)
        {
            if (home > away)
            {
                return homeClubId;
            }

            if (away > home)
            {
                return awayClubId;
            }
        }

        throw new InvalidOperationException(
            $"Empate sem vencedor definido nos pênaltis para {homeClubId} x {awayClubId} ({homeGoals}x{awayGoals}).");
    }

    /// <summary>
    /// Rótulo curto da fase pelo número de clubes na rodada (2 = Final).
    /// </summary>
    public static string GetStageLabel(int teamsInRound) =>
        teamsInRound switch
        {
            32 => "1ª Fase",
            16 => "Oitavas de Final",
            8 => "Quartas de Final",
            4 => "Semifinal",
            2 => "Final",
            _ => $"Fase ({teamsInRound} clubes)"
        };
}

/// <summary>
/// Candidato a Copa, com nível, posição anterior e reputação.
/// </summary>
public sealed record CupCandidateClub(
    int ClubId,
    int DivisionLevel,
    int PreviousSeasonPosition,
    int Reputation);

/// <summary>
/// Confronto do mata-mata: HomeClubId joga em casa.
/// </summary>
public sealed record CupMatchup(int HomeClubId, int AwayClubId);
