namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// Sub-abas do hub do Campeonato.
/// </summary>
public enum ChampionshipTab
{
    /// <summary>Classificação do campeonato.</summary>
    Classificacao,

    /// <summary>Rodadas.</summary>
    Rodadas,

    /// <summary>Artilharia e Líderes.</summary>
    ArtilhariaELideres
}
