/*
 * Builds the small controls and panels that InitializeComponent uses for position filters, squad
 * rows and pitch slots. Each filter chip takes its text, active state and command parameter from
 * its own item. Its command comes from the view's DataContext, because the chip's own DataContext
 * is the filter item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace FenlaNia.Desktop.Views;

/// <summary>Painéis e modelos de item que InitializeComponent usa (filtros, elenco, campo).</summary>
public partial class ClubInspectionView
{
    private static Panel BuildPositionFilterPanel() => new WrapPanel();

    private Control BuildPositionFilterChip()
    {
        var chip = new Button { Margin = new Avalonia.Thickness(0, 0, 6, 6) };
        chip.Classes.Add("filter-chip");
        chip.BindClass("active", new Binding("IsSelected"), null!);
        chip.Bind(ContentControl.ContentProperty, new Binding("DisplayText"));
        // Source = this makes the path start at the view, so "DataContext." reaches the view's
        // model rather than the filter item bound to the chip.
        chip.Bind(Button.CommandProperty, new Binding("DataContext.SelectPositionFilterCommand") { Source = this });
        chip.Bind(Button.CommandParameterProperty, new Binding("Filter"));
        return chip;
    }

    private static Panel BuildSquadListPanel() => new StackPanel { Spacing = 6 };

    private static Control BuildSquadPlayerRow() => (Control)ab.Build_4(null!);

    private static Panel BuildPitchPanel() => BuildPitchCanvas();

    /// <summary>
    /// The slot chip is handed the view's name scope, so it needs InitializeComponent to have set
    /// one on this view first.
    /// </summary>
    private Control BuildPitchSlot() => BuildPitchSlotChip(NameScope.GetNameScope(this)!);
}
