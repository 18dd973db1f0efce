using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace FenlaNia.Desktop.Views;

/// <summary>Transição de temporada. Cada aposentadoria é mostrada numa linha com etiqueta de tipo, nome
/// do jogador e detalhe.</summary>
public partial class SeasonTransitionView : UserControl
{
    /// <summary>
    /// Loads the paired XAML into this control; without it, the view renders nothing.
    /// </summary>
    public SeasonTransitionView() => AvaloniaXamlLoader.Load(this);
}
