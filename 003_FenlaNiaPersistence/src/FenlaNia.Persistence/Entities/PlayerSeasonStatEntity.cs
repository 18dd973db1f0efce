/*
 * Keeps one row of counting stats per player, season, competition and club, with a running rating
 * sum, a rated-match count and a stored average, plus navigations to each linked entity.
 */
namespace FenlaNia.Persistence.Entities;

/// <summary>
/// Estatística individual de um jogador em uma competição/temporada específicas.
/// </summary>
public sealed class PlayerSeasonStatEntity
{
    public int Id { get; set; }
    public int SeasonId { get; set; }
    public int CompetitionId { get; set; }
    public int PlayerId { get; set; }
    public int ClubId { get; set; }

    public int MatchesPlayed { get; set; }
    public int MinutesPlayed { get; set; }
    public int Goals { get; set; }
    public int HeaderGoals { get; set; }
    public int FreeKickGoals { get; set; }
    public int PenaltyGoals { get; set; }
    public int Assists { get; set; }
    public int ShotsOnTarget { get; set; }
    public int Saves { get; set; }
    public int YellowCards { get; set; }
    public int RedCards { get; set; }

    /// <summary>Soma acumulada das notas por partida.</summary>
    public double RatingSum { get; set; }
    /// <summary>
    /// Counted apart from MatchesPlayed, so only matches that got a rating feed the average.
    /// </summary>
    public int RatedMatchesCount { get; set; }
    /// <summary>
    /// Stored, not derived in this class; for example, a RatingSum of 21.0 over 3 rated matches
    /// corresponds to 7.0.
    /// </summary>
    public double AverageRating { get; set; }
    public int ManOfTheMatchAwards { get; set; }

    public SeasonEntity Season { get; set; } = null!;
    public CompetitionEntity Competition { get; set; } = null!;
    public PlayerEntity Player { get; set; } = null!;
    public ClubEntity Club { get; set; } = null!;
}
