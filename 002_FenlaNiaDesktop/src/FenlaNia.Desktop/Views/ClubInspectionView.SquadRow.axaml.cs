/*
 * Builds in code one clickable row for a squad player, made as a button whose whole surface is a
 * rounded, bordered three-column grid. Column 0 holds a lineup-role tag, column 1 the name, a row
 * of badges and a stats caption, and column 2 the overall rating. Nearly every text and colour is
 * bound to the row's data context, so one built tree can show any player item assigned to it. A
 * few brushes are read once from the application's resources through FindBrush while the tree is
 * built. A click runs a command taken from the enclosing ClubInspectionView's data context and
 * passes the row's own item to it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using AControls = Avalonia.Controls;

namespace FenlaNia.Desktop.Views;

public partial class ClubInspectionView : AControls.UserControl
{
    private partial class ab
    {
        /// <summary>
        /// Looks the key up in Application.Current's resources and casts the result. The result is
        /// null when no application is running, when nothing is found, or when the resource found
        /// is not a brush. The lookup runs once, at build time, and the result is assigned as a
        /// plain value rather than bound, so later changes to that resource do not reach rows that
        /// are already built.
        /// </summary>
        private static Avalonia.Media.IBrush? FindBrush(string key) =>
            Application.Current?.FindResource(key) as Avalonia.Media.IBrush;

        /// <summary>
        /// Each call creates a new control tree, so rows never share control instances. The return
        /// type is object, so the caller must cast the result to use it as a control.
        /// </summary>
        public static object Build_4(System.IServiceProvider serviceProvider)
        {
            // The command binding walks up the ancestors to the first ClubInspectionView and reads
            // OpenPlayerDetailCommand from that view's DataContext, not from the row's. The empty
            // Binding() for CommandParameter has no path, so it yields the row's data context
            // itself, meaning the player item. Outside a ClubInspectionView no ancestor is found
            // and the button gets no command. Zero padding and the Stretch alignments let the
            // inner border fill the full width. The grid's star column takes whatever width
            // remains after the 42-pixel column, the Auto column and two 10-pixel spacings.
            var obj = new AControls.Button
            {
                Classes = { "ghost" },
                Padding = new Avalonia.Thickness(0, 0, 0, 0),
                MinHeight = 44,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand),
                [AControls.ToolTip.TipProperty] = "Clique para abrir a ficha do atleta",
                [!AControls.Button.CommandProperty] = new Binding("DataContext.OpenPlayerDetailCommand") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ClubInspectionView) } },
                [!AControls.Button.CommandParameterProperty] = new Binding(),
                Content = new AControls.Border
                {
                    [!AControls.Border.BackgroundProperty] = new Binding("RowBackgroundBrush"),
                    BorderBrush = FindBrush("BorderSubtleBrush"),
                    BorderThickness = new Avalonia.Thickness(1, 1, 1, 1),
                    CornerRadius = new Avalonia.CornerRadius(8, 8, 8, 8),
                    Padding = new Avalonia.Thickness(10, 7, 10, 7),
                    Child = new AControls.Grid
                    {
                        ColumnDefinitions = new AControls.ColumnDefinitions
                        {
                            new AControls.ColumnDefinition(new AControls.GridLength(42, AControls.GridUnitType.Pixel)),
                            new AControls.ColumnDefinition(new AControls.GridLength(1, AControls.GridUnitType.Star)),
                            new AControls.ColumnDefinition(AControls.GridLength.Auto),
                        },
                        ColumnSpacing = 10,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        Children =
                        {
                            new AControls.Border
                            {
                                // The role tag sits in a fixed 42-pixel column. Its fill, border
                                // and text brushes are all bound, so the item decides the colours
                                // for each lineup role. After padding of 4 on each side and a
                                // 1-pixel border on each side, the centred label has 42 − 8 − 2 =
                                // 32 pixels of width.
                                [AControls.Grid.ColumnProperty] = 0,
                                [!AControls.Border.BackgroundProperty] = new Binding("LineupRoleBrush"),
                                [!AControls.Border.BorderBrushProperty] = new Binding("LineupRoleBorderBrush"),
                                BorderThickness = new Avalonia.Thickness(1, 1, 1, 1),
                                CornerRadius = new Avalonia.CornerRadius(6, 6, 6, 6),
                                Padding = new Avalonia.Thickness(4, 4, 4, 4),
                                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                                Child = new AControls.TextBlock
                                {
                                    [!AControls.TextBlock.TextProperty] = new Binding("LineupRoleLabel"),
                                    FontSize = 11,
                                    FontWeight = Avalonia.Media.FontWeight.Bold,
                                    [!AControls.TextBlock.ForegroundProperty] = new Binding("LineupRoleTextBrush"),
                                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                                },
                            },
                            new AControls.StackPanel
                            {
                                [AControls.Grid.ColumnProperty] = 1,
                                Spacing = 3,
                                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                                Children =
                                {
                                    new AControls.TextBlock
                                    {
                                        // The name wraps to at most two lines of 16 pixels each,
                                        // which caps its height at 32 pixels. Text beyond that is
                                        // cut with an ellipsis. Because only this column is
                                        // star-sized, long names wrap here instead of pushing the
                                        // overall badge out of view.
                                        [!AControls.TextBlock.TextProperty] = new Binding("Name"),
                                        FontSize = 13,
                                        FontWeight = Avalonia.Media.FontWeight.SemiBold,
                                        Foreground = FindBrush("TextPrimaryBrush"),
                                        TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                                        MaxLines = 2,
                                        LineHeight = 16,
                                        TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
                                    },
                                    new AControls.WrapPanel
                                    {
                                        Orientation = Avalonia.Layout.Orientation.Horizontal,
                                        Children =
                                        {
                                            new AControls.Border
                                            {
                                                // The badges share a WrapPanel, so they move to a
                                                // new line when the row is too narrow. The right
                                                // margin of 5 on the first two badges spaces them
                                                // apart. The position badge is always shown and
                                                // takes its colours from the item. The unavailable
                                                // badge uses fixed colours. Its IsVisible binding
                                                // and the for-sale badge's IsVisible binding both
                                                // read the item's flags, and a hidden badge takes up
                                                // no space in the panel. The for-sale label is fixed
                                                // text, and its look comes from the badge-gold style
                                                // class.
                                                [!AControls.Border.BackgroundProperty] = new Binding("PositionBadgeBrush"),
                                                [!AControls.Border.BorderBrushProperty] = new Binding("PositionBorderBrush"),
                                                BorderThickness = new Avalonia.Thickness(1, 1, 1, 1),
                                                CornerRadius = new Avalonia.CornerRadius(4, 4, 4, 4),
                                                Padding = new Avalonia.Thickness(5, 1, 5, 1),
                                                Margin = new Avalonia.Thickness(0, 0, 5, 0),
                                                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                                                Child = new AControls.TextBlock
                                                {
                                                    [!AControls.TextBlock.TextProperty] = new Binding("PositionCode"),
                                                    FontSize = 9,
                                                    FontWeight = Avalonia.Media.FontWeight.Bold,
                                                    [!AControls.TextBlock.ForegroundProperty] = new Binding("PositionTextBrush"),
                                                },
                                            },
                                            new AControls.Border
                                            {
                                                Background = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4282062882),
                                                BorderBrush = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4293870660),
                                                BorderThickness = new Avalonia.Thickness(1, 1, 1, 1),
                                                CornerRadius = new Avalonia.CornerRadius(4, 4, 4, 4),
                                                Padding = new Avalonia.Thickness(5, 1, 5, 1),
                                                Margin = new Avalonia.Thickness(0, 0, 5, 0),
                                                [!Avalonia.Visual.IsVisibleProperty] = new Binding("IsUnavailable"),
                                                Child = new AControls.TextBlock
                                                {
                                                    [!AControls.TextBlock.TextProperty] = new Binding("UnavailableLabel"),
                                                    FontSize = 9,
                                                    FontWeight = Avalonia.Media.FontWeight.Bold,
                                                    Foreground = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294888138),
                                                },
                                            },
                                            new AControls.Border
                                            {
                                                Classes = { "badge-gold" },
                                                Padding = new Avalonia.Thickness(5, 1, 5, 1),
                                                [!Avalonia.Visual.IsVisibleProperty] = new Binding("IsListedForSale"),
                                                Child = new AControls.TextBlock
                                                {
                                                    Text = "À VENDA",
                                                    FontSize = 9,
                                                    FontWeight = Avalonia.Media.FontWeight.Bold,
                                                    Foreground = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294759245),
                                                },
                                            },
                                        },
                                    },
                                    new AControls.TextBlock
                                    {
                                        [!AControls.TextBlock.TextProperty] = new Binding("StatsSummaryText"),
                                        Classes = { "caption" },
                                        TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
                                    },
                                },
                            },
                            new AControls.Border
                            {
                                [AControls.Grid.ColumnProperty] = 2,
                                Classes = { "badge" },
                                Padding = new Avalonia.Thickness(9, 4, 9, 4),
                                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                                Child = new AControls.TextBlock
                                {
                                    [!AControls.TextBlock.TextProperty] = new Binding("Overall"),
                                    FontSize = 13,
                                    FontWeight = Avalonia.Media.FontWeight.Bold,
                                    Foreground = FindBrush("TextPrimaryBrush"),
                                },
                            },
                        },
                    },
                },
            };
            // The stats caption below the badges stays on one line and is trimmed with an
            // ellipsis. The overall badge in the Auto column grows to fit its text. Until the
            // returned button receives a data context, its bindings have no source and show
            // default values.
            return obj;
        }
    }
}
