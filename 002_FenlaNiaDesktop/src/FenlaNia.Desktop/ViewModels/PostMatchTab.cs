namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// Abas do resumo pós-partida: "Resumo" e "Narração e números".
/// </summary>
public enum PostMatchTab
{
    /// <summary>Resumo da partida.</summary>
    Summary,

    /// <summary>Narração e estatísticas.</summary>
    EventsAndStats
}
