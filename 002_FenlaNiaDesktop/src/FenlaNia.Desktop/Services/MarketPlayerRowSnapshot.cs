using FenlaNia.Core;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Linha da aba Mercado, com dados do elenco e o clube atual do atleta.
/// </summary>
/// <param name="PlayerId">Id do atleta.</param>
/// <param name="Name">Nome do atleta.</param>
/// <param name="Age">Idade do atleta.</param>
/// <param name="PrimaryPosition">Posição mais representativa do atleta.</param>
/// <param name="SecondaryPositions">Posições secundárias formatadas.</param>
/// <param name="Overall">Overall do atleta.</param>
/// <param name="Potential">Potencial do atleta.</param>
/// <param name="ClubId">Clube atual do atleta.</param>
/// <param name="ClubShortName">Nome curto do clube atual.</param>
/// <param name="ClubAbbreviation">Sigla do clube atual.</param>
/// <param name="ClubPrimaryColor">Cor primária do clube.</param>
/// <param name="ClubSecondaryColor">Cor secundária do clube.</param>
/// <param name="ClubCrestFile">Escudo do clube.</param>
/// <param name="MonthlySalary">Salário mensal atual.</param>
/// <param name="ContractEndSeason">Temporada final do contrato.</param>
/// <param name="MarketValue">Valor de mercado atual.</param>
/// <param name="FairValue">Valor justo calculado.</param>
/// <param name="ExpectedSalary">Salário esperado pelo atleta.</param>
/// <param name="IsListedForSale">Indica se há lista aberta de venda.</param>
/// <param name="IsFreeAgent">Indica se o atleta está sem clube.</param>
/// <param name="IsRivalClub">Indica se o atleta pertence a um rival.</param>
/// <param name="IsOnLoan">Indica se o atleta está emprestado para outro clube.</param>
/// <param name="SuggestedLoanFee">Taxa sugerida para empréstimo a partir do valor de mercado.</param>
/// <param name="SuggestedLoanWageSharePercent">Percentual sugerido do salário que o empregador paga (0 a 100); o complemento é o que o destino costuma arcar.</param>
/// <param name="PreferredFoot">Perna preferida do atleta.</param>
public sealed record MarketPlayerRowSnapshot(
    int PlayerId,
    string Name,
    int Age,
    Position PrimaryPosition,
    string SecondaryPositions,
    int Overall,
    int Potential,
    int? ClubId,
    string ClubShortName,
    string ClubAbbreviation,
    string ClubPrimaryColor,
    string ClubSecondaryColor,
    string ClubCrestFile,
    long MonthlySalary,
    int ContractEndSeason,
    long MarketValue,
    long FairValue,
    long ExpectedSalary,
    bool IsListedForSale,
    bool IsFreeAgent,
    bool IsRivalClub,
    bool IsOnLoan = false,
    long SuggestedLoanFee = 0,
    int SuggestedLoanWageSharePercent = 70,
    PreferredFoot PreferredFoot = PreferredFoot.Destro);
