using System.Collections.Generic;

namespace FenlaNia.Core.News;

/// <summary>
/// Resumo pós-rodada de uma partida para alimentar notícias.
/// É um fato consolidado, não pedido de IA: esta entrada vem pronta do motor/pipeline do jogo.
/// <para>
/// Clube do jogador: comparar IDs de clube (<see cref="HomeClubId"/>, <see cref="AwayClubId"/>),
/// nunca nomes.
/// </para>
/// </summary>
/// <param name="FixtureId">Id da partida em avatar.fixture; fato principal para rastreio.</param>
/// <param name="HomeClubId">Clube mandante; chave estável para relacionar eventos e destaques.</param>
/// <param name="HomeClubName">Nome já resolvido para a UI pelo pipeline atual.</param>
/// <param name="AwayClubId">Clube visitante; chave estável para relacionar eventos e destaques.</param>
/// <param name="AwayClubName">Nome já resolvido para a UI pelo pipeline atual.</param>
/// <param name="HomeGoals">Gols do mandante confirmados pelo motor.</param>
/// <param name="AwayGoals">Gols visitantes confirmados pelo motor.</param>
/// <param name="IsDerby">Indica se a partida é um derby.</param>
/// <param name="ManOfTheMatchPlayerId">Null quando a rodada ainda não calcula MOTM.</param>
/// <param name="ManOfTheMatchPlayerName">Null quando ainda não há jogador destacado.</param>
/// <param name="ManOfTheMatchRating">Nota consolidada da partida; não é comando de IA.</param>
/// <param name="Highlights">Destaques individuais opcionais.</param>
public sealed record RoundMatchSummary(
    int FixtureId,
    int HomeClubId,
    string HomeClubName,
    int AwayClubId,
    string AwayClubName,
    int HomeGoals,
    int AwayGoals,
    bool IsDerby,
    int? ManOfTheMatchPlayerId,
    string? ManOfTheMatchPlayerName,
    double? ManOfTheMatchRating,
    IReadOnlyList<PlayerMatchHighlight> Highlights);
