using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

/// <summary>
/// Tab 01 · Elenco &amp; Tático. Coluna esquerda lista o elenco (posição,
/// nome curto, overall, dois mini-atributos, barra de energia) com a linha
/// selecionada destacada em amber; coluna direita mostra o perfil expandido do
/// jogador escolhido — nome, clube, posição, OVR/Pot/idade, barras completas
/// de Passe/Marcação/Mental e a flame strip dos útimos cinco jogos.
/// </summary>
public partial class SquadAndTacticsView : UserControl
{
    /// <summary>
    /// Aplica o painel e o template das barras de atributo do perfil.
    /// </summary>
    private void ApplyAttributeBarTemplates(ItemsControl attributeBars)
    {
        attributeBars.ItemsPanel = new FuncTemplate<Panel?>(CreateAttributeBarsPanel);
        // The factory ignores the item; the bindings resolve through the DataContext each row
        // receives.
        attributeBars.ItemTemplate = new FuncDataTemplate<AttributeBarViewModel>((_, _) => CreateAttributeBarRow());
    }

    private static Panel CreateAttributeBarsPanel()
    {
        var panel = new StackPanel();
        // Set at template priority rather than as a local value, so a spacing assigned directly on
        // the panel still wins.
        panel.SetValue(StackPanel.SpacingProperty, 6d, BindingPriority.Template);
        return panel;
    }

    /// <summary>
    /// Linha de atributo: rótulo (84px), valor (30px) e barra no espaço restante.
    /// </summary>
    private Control CreateAttributeBarRow()
    {
        // With 8px spacing between the three columns, a 300px row leaves 300 - 84 - 30 - 16 =
        // 170px for the bar.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("84,30,*"),
            ColumnSpacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
        };

        var label = new TextBlock { FontSize = 12 };
        Grid.SetColumn(label, 0);
        label.Bind(TextBlock.TextProperty, new Binding(nameof(AttributeBarViewModel.Label)));
        // Looked up once when the row is built; without the resource the default foreground stays,
        // and a later theme change is not picked up.
        if (this.FindResource("TextSecondaryBrush") is IBrush secondaryBrush)
        {
            label.Foreground = secondaryBrush;
        }
        row.Children.Add(label);

        var value = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        Grid.SetColumn(value, 1);
        value.Bind(TextBlock.TextProperty, new Binding(nameof(AttributeBarViewModel.Value)));
        row.Children.Add(value);

        var track = new Border
        {
            Height = 7,
            CornerRadius = new CornerRadius(4),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(track, 2);
        if (this.FindResource("BgInputBrush") is IBrush inputBrush)
        {
            track.Background = inputBrush;
        }

        var fill = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Height = 7,
            CornerRadius = new CornerRadius(4),
        };
        // Width is an absolute size, not a fraction of the track; left alignment anchors the fill
        // at the track start instead of centering it.
        fill.Bind(Layoutable.WidthProperty, new Binding(nameof(AttributeBarViewModel.BarWidth)));
        fill.Bind(Border.BackgroundProperty, new Binding(nameof(AttributeBarViewModel.BarBrush)));
        track.Child = fill;

        row.Children.Add(track);
        return row;
    }
}
