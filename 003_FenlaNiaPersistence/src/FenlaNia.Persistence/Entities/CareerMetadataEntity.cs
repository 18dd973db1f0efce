using System;
using FenlaNia.Core;
using FenlaNia.Engine.Contracts;
using FenlaNia.Core.Seasons;
using FenlaNia.Core.Squads;

namespace FenlaNia.Persistence.Entities;

/// <summary>
/// Metadados da carreira salva: identificação, dificuldade, temporada atual e flags de modo.
/// Linha única (<c>Id = 1</c>) — uma carreira por arquivo SQLite.
/// </summary>
public sealed class CareerMetadataEntity
{
    /// <summary>Sempre 1 — uma só carreira por banco.</summary>
    public int Id { get; set; } = 1;

    public string CareerName { get; set; } = string.Empty;
    public string ManagerName { get; set; } = string.Empty;

    /// <summary>FK para o clube controlado pelo jogador.</summary>
    public int PlayerClubId { get; set; }

    /// <summary>Versão do motor FenlaNia.Engine usada na criação (para migração de carreiras antigas).</summary>
    public string EngineVersion { get; set; } = EngineConstants.CurrentVersion;

    /// <summary>Versão do schema EF Core aplicada.</summary>
    public int SchemaVersion { get; set; } = 7;

    /// <summary>Seed primária desta carreira; sementes derivadas recriam universo e partidas.</summary>
    public ulong CareerSeed { get; set; }

    /// <summary>
    /// SquadMode has no initializer, so a new instance holds the enum's zero member until the
    /// caller assigns one.
    /// </summary>
    public DifficultyLevel Difficulty { get; set; } = DifficultyLevel.Normal;
    public bool AllowSacking { get; set; } = true;
    public SquadMode SquadMode { get; set; }

    /// <summary>
    /// A new career starts at season 1, round 1, in pre-season. Both counters are 1-based.
    /// </summary>
    public int CurrentSeasonNumber { get; set; } = 1;
    public int CurrentRound { get; set; } = 1;
    public CareerPhase Phase { get; set; } = CareerPhase.PreSeason;

    /// <summary>
    /// Objetivo de temporada imposto pela diretoria ao iniciar a temporada.
    /// </summary>
    public BoardObjectiveType BoardObjectiveType { get; set; } = BoardObjectiveType.TopHalf;

    /// <summary>
    /// Posição máxima aceitável (1 = campeão).
    /// </summary>
    public int BoardTargetMaxPosition { get; set; } = 10;

    /// <summary>0..100. Confiança da diretoria no treinador.</summary>
    public int BoardConfidence { get; set; } = 75;

    public bool IsSacked { get; set; }

    /// <summary>Propostas pendentes aguardando resposta do jogador (JSON).</summary>
    public string? PendingJobOffersJson { get; set; }

    /// <summary>
    /// No initializer here, so both timestamps stay DateTime.MinValue until the saving code sets
    /// them.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; }
    public DateTime LastSavedAtUtc { get; set; }

    /// <summary>
    /// Only non-null after EF loads or assigns it. PlayerClubId is the value that links the row.
    /// </summary>
    public ClubEntity PlayerClub { get; set; } = null!;
}
