using FenlaNia.Core;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Persistence.Entities;

/// <summary>
/// Jogador de carreira persistido.
/// </summary>
public sealed class PlayerEntity
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public int Age { get; set; }
    public int HeightCm { get; set; }
    public PreferredFoot PreferredFoot { get; set; }

    /// <summary>Posição principal do jogador.</summary>
    public Position PrimaryPosition { get; set; }

    /// <summary>Posições secundárias em CSV ("ML,MD").</summary>
    public string SecondaryPositions { get; set; } = string.Empty;

    public int Velocity { get; set; }
    public int Finishing { get; set; }
    public int Passing { get; set; }
    public int Technique { get; set; }
    public int Defense { get; set; }
    public int Strength { get; set; }
    public int Stamina { get; set; }
    public int Goalkeeping { get; set; }

    /// <summary>Energia persistida entre partidas (0-100).</summary>
    public double Energy { get; set; } = 100;

    /// <summary>Moral persistida entre temporadas (0-100).</summary>
    public double Morale { get; set; } = 50;

    public int Overall { get; set; }

    public int Potential { get; set; }

    public int InjuryRounds { get; set; }

    /// <summary>Cartões amarelos acumulados para suspensão.</summary>
    public int YellowCardsAccumulated { get; set; }

    /// <summary>Rodadas de suspensão ativa.</summary>
    public int SuspendedRounds { get; set; }

    public bool IsRetired { get; set; }

    /// <summary>FK para clube; null = agente livre.</summary>
    public int? ClubId { get; set; }

    /// <summary>Slot na escalação. Null = reserva no banco de suplentes.</summary>
    public int? LineupSlot { get; set; }

    /// <summary>
    /// Clube de origem em caso de empréstimo; null = contrato direto.
    /// </summary>
    public int? LoanOriginClubId { get; set; }

    /// <summary>Temporada em que o empréstimo termina. Null = não é empréstimo.</summary>
    public int? LoanEndSeason { get; set; }

    /// <summary>Porcentual do salário original pago pelo clube destino — registro da negociação.</summary>
    public int LoanWageSharePercent { get; set; }

    public long MonthlySalary { get; set; }

    public int ContractEndSeason { get; set; }
    public long MarketValue { get; set; }

    public bool IsListedForSale { get; set; }

    public int TrainingPoints { get; set; }

    public int TrainingCyclesCompleted { get; set; }

    public ClubEntity? Club { get; set; }
    public ClubEntity? LoanOriginClub { get; set; }
}
