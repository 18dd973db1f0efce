namespace FenlaNia.Core.News;

/// <summary>
/// Entrada consolidada para notícia de recorde de temporada.
/// </summary>
/// <param name="Headline">Manchete pronta para UI.</param>
/// <param name="Body">Texto consolidado com os marcos da temporada.</param>
/// <param name="RelatedClubId">Chave estável do clube campeão/relacionado, quando existir.</param>
/// <param name="RelatedPlayerId">Chave estável de jogador, quando o recorde for de jogador individual.</param>
public sealed record SeasonRecordNewsInput(
    string Headline,
    string Body,
    int? RelatedClubId = null,
    int? RelatedPlayerId = null);
