using FenlaNia.Core.Market;

namespace FenlaNia.Desktop.Services;

/// <summary>
/// Representação da proposta recebida para a lista de mercado do módulo.
/// </summary>
/// <param name="Offer">Proposta recebida.</param>
/// <param name="BuyerClubAbbreviation">Sigla do clube comprador.</param>
/// <param name="BuyerPrimaryColor">Cor primária do clube comprador.</param>
/// <param name="BuyerSecondaryColor">Cor secundária do clube comprador.</param>
/// <param name="BuyerCrestFile">Arquivo do escudo do clube comprador.</param>
/// <param name="IsRivalry">Indica se o comprador é rival do clube controlado.</param>
public sealed record IncomingOfferSnapshot(
    IncomingTransferOffer Offer,
    string BuyerClubAbbreviation,
    string BuyerPrimaryColor,
    string BuyerSecondaryColor,
    string BuyerCrestFile,
    bool IsRivalry);
