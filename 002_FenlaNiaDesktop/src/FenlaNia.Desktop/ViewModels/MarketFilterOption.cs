namespace FenlaNia.Desktop.ViewModels;

/// <summary>Opção genérica de filtro com valor.</summary>
public sealed record MarketFilterOption<T>(T Value, string Label)
{
    /// <summary>
    /// Controls that show the option through ToString display its Label.
    /// </summary>
    public override string ToString() => Label;
}
