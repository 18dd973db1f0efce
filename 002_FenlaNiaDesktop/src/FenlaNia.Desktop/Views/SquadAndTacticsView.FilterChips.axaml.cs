/*
 * Builds the filter and details panel templates in code, plus a data template that turns each
 * position filter chip view model into a styled button; label, selection class and command
 * parameter bind to the chip, while the command binds through the view.
 */
#pragma warning disable 1591

namespace FenlaNia.Desktop.Views;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.ViewModels;

public partial class SquadAndTacticsView : UserControl
{
    static readonly ITemplate<Panel?> FilterControlsPanelTemplate =
        new FuncTemplate<Panel?>(() => new WrapPanel { Orientation = Orientation.Horizontal });

    static readonly ITemplate<Panel?> SpecDetailsPanelTemplate =
        new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 6d });

    IDataTemplate CreatePositionFilterChipTemplate() =>
        new FuncDataTemplate<PositionFilterChipViewModel>((_, _) =>
        {
            var chip = new Button();
            chip.Classes.Add("filter-chip");
            // The active class follows IsSelected, so styles can mark the selected chip.
            chip.BindClass("active", new Binding("IsSelected"), null!);
            chip.Margin = new Thickness(0d, 0d, 6d, 6d);
            // Source = this resolves the path against the view, so the command comes from the
            // view's DataContext, not the chip's.
            chip.Bind(Button.CommandProperty, new Binding("DataContext.SelectPositionFilterCommand") { Source = this });
            chip.Bind(Button.CommandParameterProperty, new Binding("Filter"));

            var label = new TextBlock();
            chip.Content = label;
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            label.FontSize = 11d;
            label.FontWeight = FontWeight.SemiBold;

            return chip;
        });
}
