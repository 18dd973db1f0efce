using FenlaNia.Engine;

namespace FenlaNia.Core.Market;

/// <summary>
/// Dados de um jogador vistos pelo mercado de transferências.
/// </summary>
public sealed record MarketPlayerSnapshot(
    int Id,
    string Name,
    int Age,
    Position PrimaryPosition,
    Position? SecondaryPosition,
    int Overall,
    int Potential,
    int? ClubId,
    long MonthlySalary,
    int ContractEndSeason,
    long MarketValue,
    bool IsListedForSale,
    // Estado de simulação: aposentadoria, energia, moral e disponibilidade.
    bool IsRetired = false,
    double Energy = 100.0,
    double Morale = 50.0,
    int SuspendedRounds = 0,
    int InjuryRounds = 0,
    int? LineupSlot = null,
    // Campos de empréstimo. LoanOriginClubId == null = jogador não
    // está emprestado. LoanEndSeason = temporada em que o empréstimo expira.
    // LoanWageSharePercent = percentual do salário pago pelo clube de destino.
    int? LoanOriginClubId = null,
    int? LoanEndSeason = null,
    int LoanWageSharePercent = 0)
{
    /// <summary>
    /// Indica se o jogador está atualmente emprestado (não pertence ao ClubId).
    /// </summary>
    public bool IsOnLoan => LoanOriginClubId.HasValue;
}
