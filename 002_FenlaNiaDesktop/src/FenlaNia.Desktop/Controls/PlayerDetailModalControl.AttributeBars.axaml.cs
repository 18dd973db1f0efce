/*
 * Builds the rows of the player detail modal's attribute list. The two static templates work as a
 * pair: the panel template stacks the rows with 6 units of spacing, and the data template calls
 * BuildAttributeBar once per AttributeBarViewModel item. Row content binds by property path to
 * that item's properties, while theme brushes come from resource lookups.
 */
namespace FenlaNia.Desktop.Controls {
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Media;
    using FenlaNia.Desktop.ViewModels;
    
    
    public partial class PlayerDetailModalControl : UserControl {

        /// <summary>
        /// Panel that stacks the attribute bars.
        /// </summary>
        private static readonly ITemplate<Panel?> AttributeBarsPanelTemplate =
            new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 6d });

        /// <summary>
        /// Row showing one attribute: name, value and a filled bar.
        /// </summary>
        private static readonly IDataTemplate AttributeBarTemplate =
            new FuncDataTemplate<AttributeBarViewModel>((_, _) => BuildAttributeBar());

        private static Control BuildAttributeBar() {
            // The fixed 84 and 30 columns give every row the same label and value widths, so all
            // bars start at the same horizontal position; the star column gives the bar the
            // remaining width.
            var row = new Grid {
                ColumnDefinitions = new ColumnDefinitions("84,30,*"),
                ColumnSpacing = 8d,
                VerticalAlignment = VerticalAlignment.Center
            };

            var label = new TextBlock {
                FontSize = 12d
            };
            Grid.SetColumn(label, 0);
            // This binding has no explicit source, so it resolves against the row's DataContext,
            // which the data template host sets to the item.
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            // The resource observable pushes the brush again whenever the resource changes, such
            // as on a theme switch.
            label.Bind(TextBlock.ForegroundProperty, label.GetResourceObservable("TextSecondaryBrush"));
            row.Children.Add(label);

            var value = new TextBlock {
                FontSize = 12d,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(value, 1);
            value.Bind(TextBlock.TextProperty, new Binding("Value"));
            row.Children.Add(value);

            var track = new Border {
                Height = 7d,
                CornerRadius = new CornerRadius(4d),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(track, 2);
            track.Bind(Border.BackgroundProperty, track.GetResourceObservable("BgInputBrush"));

            var fill = new Border {
                HorizontalAlignment = HorizontalAlignment.Left,
                Height = 7d,
                CornerRadius = new CornerRadius(4d)
            };
            // Width is set directly from BarWidth as an absolute size, not as a fraction of the
            // track. Left alignment keeps the fill anchored at the track's start instead of
            // centred.
            fill.Bind(Layoutable.WidthProperty, new Binding("BarWidth"));
            fill.Bind(Border.BackgroundProperty, new Binding("BarBrush"));
            // Nesting the fill inside the track draws it over the track background; both share the
            // 7 height and 4 corner radius.
            track.Child = fill;

            row.Children.Add(track);
            return row;
        }
    }
}
