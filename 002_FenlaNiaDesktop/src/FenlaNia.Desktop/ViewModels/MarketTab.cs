namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// Abas do módulo Mercado: Buscar jogadores, Propostas e Movimentações da liga.
/// </summary>
public enum MarketTab
{
    /// <summary>Buscar jogadores.</summary>
    BuscarJogadores,

    /// <summary>Propostas recebidas.</summary>
    PropostasRecebidas,

    /// <summary>Movimentações da liga.</summary>
    MovimentacoesDaLiga
}
