namespace FenlaNia.Core.News;

/// <summary>
/// Destaque individual derivado de um evento de partida.
/// </summary>
/// <param name="PlayerId">Id do jogador na avatar.player.</param>
/// <param name="PlayerName">Nome exibido na narrativa.</param>
/// <param name="ClubId">Clube vinculado ao fato.</param>
/// <param name="Goals">Gols no fato consolidado.</param>
/// <param name="Assists">Assistências no fato consolidado; zero quando ainda não há evento de assistência.</param>
/// <param name="InjuryRounds">Rodadas de lesão associadas ao mesmo fato, quando existir.</param>
public sealed record PlayerMatchHighlight(
    int PlayerId,
    string PlayerName,
    int ClubId,
    int Goals,
    int Assists,
    int InjuryRounds);
