using System;
using FenlaNia.Core;

namespace FenlaNia.Persistence.Entities;

/// <summary>
/// Transação financeira de um clube em uma temporada.
/// Cada crédito/débito vira uma linha.
/// </summary>
public sealed class FinancialTransactionEntity
{
    public int Id { get; set; }
    public int SeasonId { get; set; }
    public int RoundNumber { get; set; }
    public int ClubId { get; set; }
    public string Description { get; set; } = string.Empty;
    public FinancialCategory Category { get; set; }

    /// <summary>Positivo = recebimento; negativo = despesa.</summary>
    public long Amount { get; set; }

    public DateTime CreatedAtUtc { get; set; }

    public SeasonEntity Season { get; set; } = null!;
    public ClubEntity Club { get; set; } = null!;
}
