namespace FenlaNia.Core.News;

/// <summary>
/// Proposta de notícia gerada por um provedor configurável.
/// O provedor sugere texto, mas o host do jogo valida tudo antes de exibir ou persistir.
/// </summary>
/// <param name="Category">Categoria curta para organizar o feed.</param>
/// <param name="Headline">Manchete pronta para UI.</param>
/// <param name="Body">Texto sintético; deve evitar inventar fatos fora do contexto enviado.</param>
public sealed record NewsDraft(
    NewsCategory Category,
    string Headline,
    string Body,
    int? RelatedClubId = null,
    int? RelatedPlayerId = null);
