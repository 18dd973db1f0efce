using System.Collections.Generic;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Persistence.Entities;

/// <summary>
/// Clube da simulação. Atributos de UX (escudo, cores, estádio) vivem aqui porque
/// são dados de carreira, não da engine.
/// </summary>
public sealed class ClubEntity
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string ShortName { get; set; } = string.Empty;
    public string Abbreviation { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;

    /// <summary>Hexadecimal, ex.: "#1E90FF". Usado pela UI, nunca pela engine.</summary>
    public string PrimaryColor { get; set; } = "#000000";
    public string SecondaryColor { get; set; } = "#FFFFFF";

    /// <summary>Caminho relativo do escudo (ex.: "Assets/Squads/215/crest.png"); pode ser null.</summary>
    public string? CrestFile { get; set; }

    public string StadiumName { get; set; } = string.Empty;
    public int StadiumCapacity { get; set; }

    /// <summary>0..100. Reputação do clube.</summary>
    public int Reputation { get; set; }

    /// <summary>Saldo do clube.</summary>
    public long Balance { get; set; }

    /// <summary>Nível do elenco alvo da diretoria, 0..100.</summary>
    public int TargetSquadLevel { get; set; }

    /// <summary>Posição na temporada anterior (1 = campeão).</summary>
    public int PreviousSeasonPosition { get; set; }

    /// <summary>Receita mensal de patrocínio.</summary>
    public long MonthlySponsorAmount { get; set; }

    /// <summary>Receita mensal da cota de TV.</summary>
    public long MonthlyTvRightsAmount { get; set; }

    public int DivisionLevel { get; set; } = 1;

    public bool IsPlayerControlled { get; set; }

    /// <summary>Escalação persistida vai por slot em <see cref="PlayerEntity.LineupSlot"/>.</summary>
    public Formation Formation { get; set; }

    public TacticalStyle Style { get; set; }
    public TacticalPosture Posture { get; set; } = TacticalPosture.Equilibrada;
    public TacticalIntensity Intensity { get; set; } = TacticalIntensity.Normal;

    /// <summary>
    /// Foco de treino semanal do elenco (Core.Seasons.WeeklyTrainingFocus).
    /// </summary>
    public Core.Seasons.WeeklyTrainingFocus TrainingFocus { get; set; }

    /// <summary>Cobrador de pênalti escolhido manualmente; null = automático.</summary>
    public int? PenaltyTakerId { get; set; }
    public int? FreeKickTakerId { get; set; }
    public int? CornerTakerId { get; set; }

    public PlayerEntity? PenaltyTaker { get; set; }
    public PlayerEntity? FreeKickTaker { get; set; }
    public PlayerEntity? CornerTaker { get; set; }

    public ICollection<PlayerEntity> Players { get; set; } = new List<PlayerEntity>();
}
