namespace FenlaNia.Desktop.ViewModels;

// Abas do elenco/tática: o elenco e a tela de tática + cobradores.
public enum SquadSubTab
{
    Elenco,
    TaticaECobradores
}
