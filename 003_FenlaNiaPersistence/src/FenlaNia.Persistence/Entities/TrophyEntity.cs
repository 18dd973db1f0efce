using System;

namespace FenlaNia.Persistence.Entities;

/// <summary>
/// Título conquistado pelo clube. Persiste o título por extenso (snapshot) para que troca de nomenclatura
/// ou reestruturação de divisões não apague a conquista.
/// O campo <see cref="TitleName"/> é o nome usado na apresentação — copiado de <see cref="CompetitionEntity.Name"/> no fechamento da temporada.
/// </summary>
public sealed class TrophyEntity
{
    public int Id { get; set; }
    public int SeasonId { get; set; }
    public int CompetitionId { get; set; }
    public int ClubId { get; set; }

    /// <summary>Nome da competição no momento do fechamento (ex.: "Brasileiro").</summary>
    public string TitleName { get; set; } = string.Empty;

    /// <summary>Rótulo da temporada persistido no fechamento (ex.: "Ano 1").</summary>
    public string SeasonYearLabel { get; set; } = string.Empty;

    /// <summary>
    /// Timestamp do fechamento da temporada.
    /// </summary>
    public DateTime AwardedAtUtc { get; set; }

    public SeasonEntity Season { get; set; } = null!;
    public CompetitionEntity Competition { get; set; } = null!;
    public ClubEntity Club { get; set; } = null!;
}
