/*
 * Builds, in code rather than markup, the item panels and item templates for the squad and tactics
 * view's sector preview and tactical warning lists. Each data template creates a fresh control
 * tree whose properties are bound by name to the row's view model. Those bindings resolve through
 * the data context that the items control gives each generated item. Fixed colours are looked up
 * once from application resources when a row is built, while per-row colours, texts and widths
 * come from bindings.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views {
    /// <summary>
    /// SquadAndTacticsView
    /// </summary>
    public partial class SquadAndTacticsView : global::Avalonia.Controls.UserControl
    {
        /// <summary>
        /// The templates are static readonly fields, so they are created once and shared by every
        /// instance of the view, but each template invocation still builds new controls for its
        /// row.
        /// </summary>
        private static class Templates {

            public static readonly FuncTemplate<Panel?> SectorPreviewItemsPanel =
                new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 7 });

            /// <summary>
            /// The item and scope arguments are ignored; the built row gets its values only through
            /// bindings against its data context.
            /// </summary>
            public static readonly FuncDataTemplate<SectorPreviewItemViewModel> SectorPreviewItemTemplate =
                new FuncDataTemplate<SectorPreviewItemViewModel>((item, scope) => BuildSectorPreviewItem());

            public static readonly FuncTemplate<Panel?> TacticalWarningItemsPanel =
                new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 6, Margin = new Thickness(0, 4, 0, 0) });

            public static readonly FuncDataTemplate<TacticalWarningItemViewModel> TacticalWarningItemTemplate =
                new FuncDataTemplate<TacticalWarningItemViewModel>((item, scope) => BuildTacticalWarningItem());

            /// <summary>
            /// A three-column UniformGrid fills rows left to right, so seven items take three rows,
            /// the last holding one item.
            /// </summary>
            public static readonly FuncTemplate<Panel?> ThreeColumnItemsPanel =
                new FuncTemplate<Panel?>(() => new UniformGrid { Columns = 3 });

            /// <summary>
            /// Yields null when there is no current application, the key is not found, or the
            /// resource is not an IBrush; the caller then assigns null to the property.
            /// </summary>
            private static IBrush? FindBrush(string key) =>
                Application.Current?.FindResource(key) as IBrush;

            private static Control BuildSectorPreviewItem() {
                // Fixed columns of 40, 34 and 42 pixels hold the label, value and delta, and the
                // star column gives the bar all remaining width, with 8 pixels between columns.
                var grid = new Grid {
                    ColumnDefinitions = new ColumnDefinitions {
                        new ColumnDefinition(new GridLength(40, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(34, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(42, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(1, GridUnitType.Star))
                    },
                    ColumnSpacing = 8,
                    VerticalAlignment = VerticalAlignment.Center
                };

                var now = new TextBlock {
                    FontSize = 12,
                    FontWeight = FontWeight.Bold,
                    Foreground = FindBrush("TextSecondaryBrush"),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(now, 0);
                now.Bind(TextBlock.TextProperty, new Binding(nameof(SectorPreviewItemViewModel.SectorLabel)));
                grid.Children.Add(now);

                var then = new TextBlock {
                    FontSize = 15,
                    FontWeight = FontWeight.Bold,
                    Foreground = FindBrush("TextPrimaryBrush"),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(then, 1);
                then.Bind(TextBlock.TextProperty, new Binding(nameof(SectorPreviewItemViewModel.EffectiveValue)));
                grid.Children.Add(then);

                var thenTime = new TextBlock {
                    FontSize = 11,
                    FontWeight = FontWeight.Bold,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(thenTime, 2);
                thenTime.Bind(TextBlock.TextProperty, new Binding(nameof(SectorPreviewItemViewModel.DeltaText)));
                thenTime.Bind(TextBlock.ForegroundProperty, new Binding(nameof(SectorPreviewItemViewModel.DeltaBrush)));
                // When HasDelta is false the delta text is hidden, but its pixel-width column
                // keeps its 42 pixels, so the bars of rows with and without a delta start at the
                // same x position.
                thenTime.Bind(Visual.IsVisibleProperty, new Binding(nameof(SectorPreviewItemViewModel.HasDelta)));
                grid.Children.Add(thenTime);

                // The rail is the full-width track; its background shows wherever the progress bar
                // does not cover it.
                var rail = new Border {
                    Height = 9,
                    CornerRadius = new CornerRadius(5),
                    Background = FindBrush("BgInputBrush"),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(rail, 3);
                grid.Children.Add(rail);

                // Left alignment makes the bound width grow from the left edge; BarWidth is an
                // absolute width in pixels, not a fraction of the rail.
                var progress = new Border {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Height = 9,
                    CornerRadius = new CornerRadius(5)
                };
                progress.Bind(Layoutable.WidthProperty, new Binding(nameof(SectorPreviewItemViewModel.BarWidth)));
                progress.Bind(Border.BackgroundProperty, new Binding(nameof(SectorPreviewItemViewModel.AccentBrush)));
                rail.Child = progress;

                return grid;
            }

            /// <summary>
            /// Builds one warning row: a rounded border whose background and outline are bound per
            /// warning, wrapping its text so long messages take extra lines within the panel width.
            /// </summary>
            private static Control BuildTacticalWarningItem() {
                var border = new Border {
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(9, 6, 9, 6)
                };
                border.Bind(Border.BackgroundProperty, new Binding(nameof(TacticalWarningItemViewModel.BackgroundBrush)));
                border.Bind(Border.BorderBrushProperty, new Binding(nameof(TacticalWarningItemViewModel.BorderBrush)));

                var message = new TextBlock {
                    FontSize = 11,
                    FontWeight = FontWeight.SemiBold,
                    TextWrapping = TextWrapping.Wrap
                };
                message.Bind(TextBlock.TextProperty, new Binding(nameof(TacticalWarningItemViewModel.Text)));
                message.Bind(TextBlock.ForegroundProperty, new Binding(nameof(TacticalWarningItemViewModel.TextBrush)));
                border.Child = message;

                return border;
            }
        }
    }
}
