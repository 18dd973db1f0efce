/*
 * Builds the pre-match form badges in code: a horizontal panel template lays them out, and each
 * badge is a 24x24 rounded border with a centred bold letter. Its colours, tooltip and letter bind
 * by name to a PreMatchFormBadgeViewModel. The static templates are shared, and FormBadgeTemplate
 * ignores its arguments, building a new badge for each item. A separate compact vertical panel
 * template sits alongside.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class PreMatchView : UserControl
{
    // Linha horizontal de distintivos de forma.
    private static readonly FuncTemplate<Panel?> FormBadgesPanelTemplate = new(() => new StackPanel
    {
        Orientation = Orientation.Horizontal,
        Spacing = 4
    });

    // Distintivo individual de forma (letra sobre fundo colorido).
    private static readonly FuncDataTemplate<PreMatchFormBadgeViewModel> FormBadgeTemplate =
        new((_, _) => BuildFormBadge());

    // Lista vertical compacta.
    private static readonly FuncTemplate<Panel?> CompactRowsPanelTemplate = new(() => new StackPanel
    {
        Spacing = 2.5
    });

    /// <summary>
    /// The bindings resolve against the badge's DataContext, which the items host sets to each
    /// badge view model.
    /// </summary>
    private static Control BuildFormBadge()
    {
        var badge = new Border
        {
            Width = 24,
            Height = 24,
            CornerRadius = new CornerRadius(6)
        };
        badge.Bind(Border.BackgroundProperty, new Binding(nameof(PreMatchFormBadgeViewModel.BackgroundBrush)));
        badge.Bind(Border.BorderBrushProperty, new Binding(nameof(PreMatchFormBadgeViewModel.BorderBrush)));
        badge.BorderThickness = new Thickness(1);
        // Attaching the tooltip to the border makes it show when hovering anywhere on the badge,
        // not only over the letter.
        badge.Bind(ToolTip.TipProperty, new Binding(nameof(PreMatchFormBadgeViewModel.TooltipText)));

        var letter = new TextBlock();
        badge.Child = letter;
        letter.Bind(TextBlock.TextProperty, new Binding(nameof(PreMatchFormBadgeViewModel.Letter)));
        letter.FontWeight = FontWeight.Bold;
        letter.FontSize = 11.5;
        letter.Bind(TextBlock.ForegroundProperty, new Binding(nameof(PreMatchFormBadgeViewModel.ForegroundBrush)));
        // Centring inside the fixed 24x24 border keeps the letter in the middle whatever its
        // measured width.
        letter.HorizontalAlignment = HorizontalAlignment.Center;
        letter.VerticalAlignment = VerticalAlignment.Center;

        return badge;
    }
}
