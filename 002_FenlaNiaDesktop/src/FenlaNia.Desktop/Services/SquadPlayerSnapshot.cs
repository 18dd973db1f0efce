/*
 * Immutable per-player snapshot carrying attributes, condition, discipline, contract, market and
 * match figures, plus optional loan details. As a positional record it compares by value across
 * every field.
 */
using FenlaNia.Core;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// The trailing loan, preferred-foot and full-name parameters have defaults, so callers without
/// loan data can omit them and get null loan fields and a zero wage share.
/// </summary>
public sealed record SquadPlayerSnapshot(
    int PlayerId,
    string Name,
    int Age,
    int HeightCm,
    Position PrimaryPosition,
    string SecondaryPositions,
    int Velocity,
    int Finishing,
    int Passing,
    int Technique,
    int Defense,
    int Strength,
    int Stamina,
    int Goalkeeping,
    int Overall,
    int Potential,
    double Energy,
    double Morale,
    int InjuryRounds,
    int YellowCardsAccumulated,
    int SuspendedRounds,
    long MonthlySalary,
    int ContractEndSeason,
    long MarketValue,
    bool IsListedForSale,
    int? LineupSlot,
    int MatchesPlayed,
    int MinutesPlayed,
    int Goals,
    int Assists,
    int YellowCards,
    int RedCards,
    double AverageRating,
    int ManOfTheMatchAwards,
    int? LoanOriginClubId = null,
    string? LoanOriginClubShortName = null,
    int? LoanEndSeason = null,
    int LoanWageSharePercent = 0,
    PreferredFoot PreferredFoot = PreferredFoot.Destro,
    string FullName = "")
{
    /// <summary>
    /// Loan status depends only on LoanOriginClubId. A snapshot with LoanEndSeason or
    /// LoanWageSharePercent set but no origin club id still reports false.
    /// </summary>
    public bool IsOnLoan => LoanOriginClubId is not null;
}
