namespace FenlaNia.Desktop.ViewModels;

// Seções do shell principal.
public enum ShellSection
{
    Painel,
    ElencoETatica,
    Campeonato,
    Mercado,
    Financas,
    Noticias,
    Historico
}
