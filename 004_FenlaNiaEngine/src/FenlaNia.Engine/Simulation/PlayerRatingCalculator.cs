using FenlaNia.Engine.Contracts;

namespace FenlaNia.Engine.Simulation;

/// <summary>
/// Parâmetros de entrada do cálculo de nota de um jogador em uma partida.
/// </summary>
public sealed record PlayerRatingInput(
    int PlayerId,
    TeamSide Side,
    PlayerPosition Position,
    int MinutesPlayed,
    int Goals,
    int Assists,
    int ShotsOnTarget,
    int Saves,
    int HardSaves,
    int PenaltiesSaved,
    int PenaltiesMissed,
    int GoalsConceded,
    int BuildupErrorsLeadingToGoal,
    int YellowCards,
    bool RedCard,
    bool TeamCleanSheet,
    int TeamGoalDifference // Positivo se o time venceu a partida.
);

/// <summary>
/// Calculador determinístico de notas pós-partida dos jogadores.
/// Utiliza parâmetros centralizados das chaves <c>Rating*</c> de <see cref="BalanceConfig"/>.
/// </summary>
public static class PlayerRatingCalculator
{
    /// <summary>
    /// Indica se a posição é elegível para o bônus de cartão limpo (goleiros e defensores).
    /// </summary>
    public static bool IsCleanSheetEligiblePosition(PlayerPosition position)
        => position is PlayerPosition.GOL
                    or PlayerPosition.ZAG
                    or PlayerPosition.LD
                    or PlayerPosition.LE;

    /// <summary>
    /// Calcula a nota de um jogador com base nas estatísticas de partida.
    /// O arredondamento preserva um decimal (<see cref="MidpointRounding.AwayFromZero"/>).
    /// </summary>
    public static double Calculate(PlayerRatingInput input, BalanceConfig? balance = null)
    {
        ArgumentNullException.ThrowIfNull(input);
        var balanceConfig = balance ?? BalanceConfig.Default;

        // Pontuação bruta = base + contribuições positivas
        double rating = balanceConfig.RatingBase;

        // Gols marcados
        rating += input.Goals * balanceConfig.RatingGoalBonus;

        // Assistências
        rating += input.Assists * balanceConfig.RatingAssistBonus;

        // Finalizações no gol além dos gols já pontuados
        int extraShotsOnTarget = Math.Max(0, input.ShotsOnTarget - input.Goals);
        rating += extraShotsOnTarget * balanceConfig.RatingShotOnTargetBonus;

        // Defesas comuns (descartando defesas difíceis e pênaltis já contabilizados separadamente)
        int baseSaves = Math.Max(0, input.Saves - input.HardSaves - input.PenaltiesSaved);
        rating += baseSaves * balanceConfig.RatingSaveBonus;

        // Defesas difíceis
        rating += input.HardSaves * balanceConfig.RatingHardSaveBonus;

        // Pênaltis defendidos
        rating += input.PenaltiesSaved * balanceConfig.RatingPenaltySavedBonus;

        // Penalidades: Gols sofridos, Pênaltis perdidos e erros de saída de bola
        rating += input.GoalsConceded * balanceConfig.RatingGoalConcededPenalty;
        rating += input.PenaltiesMissed * balanceConfig.RatingPenaltyMissedPenalty;
        rating += input.BuildupErrorsLeadingToGoal * balanceConfig.RatingBuildupErrorGoalConcededPenalty;

        // Cartão limpo (apenas goleiros e zagueiros/laterais com participação efetiva)
        if (input.TeamCleanSheet && input.MinutesPlayed > 0 && IsCleanSheetEligiblePosition(input.Position))
        {
            rating += balanceConfig.RatingCleanSheetBonus;
        }

        // Disciplina
        if (input.RedCard)
        {
            rating += balanceConfig.RatingRedCardPenalty;
            // Com cartão vermelho, amarelos recebidos contam uma única vez,
            // independentemente da quantidade.
            if (input.YellowCards > 0)
            {
                rating += balanceConfig.RatingYellowCardPenalty;
            }
        }
        else if (input.YellowCards > 0)
        {
            rating += input.YellowCards * balanceConfig.RatingYellowCardPenalty;
        }

        // Bônus/Penalidade vinculados ao resultado da partida (vitória ou derrota)
        if (input.TeamGoalDifference > 0)
        {
            rating += balanceConfig.RatingTeamWinBonus;
        }
        else if (input.TeamGoalDifference < 0)
        {
            rating += balanceConfig.RatingTeamLossPenalty;
        }

        // Limita entre RatingMin e RatingMax, e arredonda com 1 casa decimal usando AwayFromZero
        double clamped = Math.Clamp(rating, balanceConfig.RatingMin, balanceConfig.RatingMax);
        return Math.Round(clamped, 1, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Escolhe o melhor jogador em campo para ser o destaque da partida (Man of the Match).
    /// </summary>
    public static int? SelectManOfTheMatch(
        IReadOnlyList<PlayerMatchReport> reports,
        int homeGoals,
        int awayGoals)
    {
        ArgumentNullException.ThrowIfNull(reports);

        // Verificamos qual o lado vencedor da partida (Home ou Away)
        TeamSide? winningSide = homeGoals > awayGoals
            ? TeamSide.Home
            : awayGoals > homeGoals
                ? TeamSide.Away
                : null; // Empate: nenhum time recebe bônus de time vitorioso

        PlayerMatchReport? best = null;

        foreach (var candidate in reports)
        {
            if (candidate.MinutesPlayed <= 0) continue;

            if (best is null)
            {
                best = candidate;
                continue;
            }

            if (IsBetterCandidate(candidate, best, winningSide))
            {
                best = candidate;
            }
        }

        return best?.PlayerId;
    }

    /// <summary>
    /// Compara o <paramref name="candidate"/> com a <paramref name="currentBest"/> para decidir se é o melhor da partida.
    /// Critérios de desempate:
    /// 1. Maior nota.
    /// 2. Jogador do time vitorioso (Home ou Away).
    /// 3. Mais gols.
    /// 4. Mais assistências.
    /// 5. Mais defesas.
    /// 6. Mais minutos em campo.
    /// 7. Menor PlayerId (determinismo final para Golden Replays).
    /// </summary>
    private static bool IsBetterCandidate(
        PlayerMatchReport candidate,
        PlayerMatchReport currentBest,
        TeamSide? winningSide)
    {
        // 1. Maior nota
        if (candidate.Rating != currentBest.Rating)
        {
            return candidate.Rating > currentBest.Rating;
        }

        // 2. Jogador do time vitorioso (Home ou Away)
        bool candidateIsWinner = winningSide.HasValue && candidate.Side == winningSide.Value;
        bool bestIsWinner = winningSide.HasValue && currentBest.Side == winningSide.Value;

        if (candidateIsWinner != bestIsWinner)
        {
            return candidateIsWinner;
        }

        // 3. Mais gols
        if (candidate.Goals != currentBest.Goals)
        {
            return candidate.Goals > currentBest.Goals;
        }

        // 4. Mais assistências
        if (candidate.Assists != currentBest.Assists)
        {
            return candidate.Assists > currentBest.Assists;
        }

        // 5. Mais defesas (desempate útil para goleiros, que podem ter 0 gols e 0 assistências)
        if (candidate.Saves != currentBest.Saves)
        {
            return candidate.Saves > currentBest.Saves;
        }

        // 6. Mais minutos em campo
        if (candidate.MinutesPlayed != currentBest.MinutesPlayed)
        {
            return candidate.MinutesPlayed > currentBest.MinutesPlayed;
        }

        // 7. Menor PlayerId (desempate determinístico absoluto para Golden Replays)
        return candidate.PlayerId < currentBest.PlayerId;
    }
}
