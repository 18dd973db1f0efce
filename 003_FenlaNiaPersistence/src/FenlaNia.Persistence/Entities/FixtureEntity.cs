/*
 * Holds one calendar match as a database row: its season, competition, round and both clubs by id,
 * the seed and engine version used to simulate it, nullable result fields, navigation properties
 * and its list of events.
 */
using System.Collections.Generic;
using FenlaNia.Core;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Persistence.Entities;

/// <summary>
/// Partida do calendário (pendente ou já finalizada).
/// </summary>
public sealed class FixtureEntity
{
    public int Id { get; set; }
    public int SeasonId { get; set; }
    public int CompetitionId { get; set; }
    public int RoundNumber { get; set; }
    public int HomeClubId { get; set; }
    public int AwayClubId { get; set; }

    /// <summary>Semente primária da partida.</summary>
    public ulong MatchSeed { get; set; }

    public FixtureStatus Status { get; set; }

    /// <summary>Versão do motor no momento da simulação.</summary>
    public string EngineVersion { get; set; } = EngineConstants.CurrentVersion;

    /// <summary>
    /// Nullable so that a fixture not yet played can have no score; penalty goals are stored apart
    /// from regular goals.
    /// </summary>
    public int? HomeGoals { get; set; }
    public int? AwayGoals { get; set; }
    public int? HomePenaltyGoals { get; set; }
    public int? AwayPenaltyGoals { get; set; }
    public string? StageLabel { get; set; }
    public int? Attendance { get; set; }

    public int? ManOfTheMatchPlayerId { get; set; }

    /// <summary>Estatísticas agregadas serializadas.</summary>
    public string? StatsJson { get; set; }

    public string? ReplayCommandsJson { get; set; }

    /// <summary>
    /// Initialized with null! because their foreign keys are non-nullable ints; only the man of the
    /// match may be absent.
    /// </summary>
    public SeasonEntity Season { get; set; } = null!;
    public CompetitionEntity Competition { get; set; } = null!;
    public ClubEntity HomeClub { get; set; } = null!;
    public ClubEntity AwayClub { get; set; } = null!;
    public PlayerEntity? ManOfTheMatchPlayer { get; set; }

    public ICollection<FixtureEventEntity> Events { get; set; } = new List<FixtureEventEntity>();
}
