namespace FenlaNia.Persistence.Entities;

/// <summary>
/// Snapshot estático de uma linha de classificação; preserva tabela final de temporadas
/// antigas mesmo após reclassificação em promoção/rebaixamento.
/// </summary>
public sealed class SeasonStandingsArchiveEntity
{
    public int Id { get; set; }
    public int SeasonId { get; set; }
    public int CompetitionId { get; set; }
    public int ClubId { get; set; }
    public int Position { get; set; }
    public int Played { get; set; }
    public int Wins { get; set; }
    public int Draws { get; set; }
    public int Losses { get; set; }
    public int GoalsFor { get; set; }
    public int GoalsAgainst { get; set; }
    public int GoalDifference { get; set; }
    public int Points { get; set; }

    public SeasonEntity Season { get; set; } = null!;
    public CompetitionEntity Competition { get; set; } = null!;
    public ClubEntity Club { get; set; } = null!;
}
