using FenlaNia.Core;

namespace FenlaNia.Persistence.Entities;

/// <summary>Temporada da carreira (ano e estado da fase).</summary>
public sealed class SeasonEntity
{
    public int Id { get; set; }

    /// <summary>Número sequencial da temporada (1, 2, 3...).</summary>
    public int SeasonNumber { get; set; }

    /// <summary>Nome exibido ao usuário (ex.: "Temporada 2026").</summary>
    public string YearLabel { get; set; } = string.Empty;

    public SeasonStatus Status { get; set; } = SeasonStatus.Active;
    public int? ChampionClubId { get; set; }
    public ClubEntity? ChampionClub { get; set; }
}
