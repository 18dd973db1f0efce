namespace FenlaNia.Core.News;

/// <summary>
/// Entrada consolidada para notícia de demissão de IA.
/// </summary>
/// <param name="ClubId">Id estável do clube; não usar nome para resolver derby ou dono humano.</param>
/// <param name="ClubName">Nome já resolvido para UI/narrativa.</param>
/// <param name="CurrentPosition">Posição atual na tabela em 1..N.</param>
/// <param name="Reason">Motivo da demissão, como zona de rebaixamento, queda de desempenho ou instabilidade.</param>
public sealed record AiManagerSackingNewsInput(
    int ClubId,
    string ClubName,
    int CurrentPosition,
    string Reason);
