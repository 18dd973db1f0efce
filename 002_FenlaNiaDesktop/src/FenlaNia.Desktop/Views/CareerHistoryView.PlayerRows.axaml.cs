/*
 * Builds two list-row templates in code: one for a player's season statistics and one for a
 * transfer. Each builder lays out a Grid of fixed-pixel and star-sized columns. It fills the Grid
 * with TextBlocks that BoundText binds by property name to the row's data context. CardRow then
 * wraps the Grid in a card-styled Border. Neither builder reads its IServiceProvider argument.
 */
namespace FenlaNia.Desktop.Views {
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Media;
    using FenlaNia.Desktop.Services;
    
    
    /// <summary>
    /// CareerHistoryView
    /// </summary>
    public partial class CareerHistoryView : Avalonia.Controls.UserControl {
        
        private partial class v {
            
            /// <summary>
            /// Row template for a <see cref="HistoryPlayerSeason"/>.
            /// </summary>
            public static object Build_9(System.IServiceProvider a) {
                Grid grid = new Grid();
                grid.ColumnDefinitions = new ColumnDefinitions();
                grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(60d, GridUnitType.Pixel)));
                // This star column takes the width left after the five pixel columns
                // (60+80+78+62+84 = 364) and five 8-pixel gaps (40), so the competition gets the
                // row width minus 404 and wraps inside it.
                grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1d, GridUnitType.Star)));
                grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(80d, GridUnitType.Pixel)));
                grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(78d, GridUnitType.Pixel)));
                grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(62d, GridUnitType.Pixel)));
                grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(84d, GridUnitType.Pixel)));
                grid.ColumnSpacing = 8d;

                grid.Children.Add(BoundText(nameof(HistoryPlayerSeason.Year), 0, null));

                TextBlock team = BoundText(nameof(HistoryPlayerSeason.Competition), 1, null);
                team.TextWrapping = TextWrapping.Wrap;
                grid.Children.Add(team);

                // StringFormat puts the bound value into the slot, so Games = 12 shows "12 jogos";
                // the other numeric columns follow the same pattern.
                grid.Children.Add(BoundText(nameof(HistoryPlayerSeason.Games), 2, "{0} jogos"));
                grid.Children.Add(BoundText(nameof(HistoryPlayerSeason.Minutes), 3, "{0} min"));
                grid.Children.Add(BoundText(nameof(HistoryPlayerSeason.Goals), 4, "{0} gols"));
                grid.Children.Add(BoundText(nameof(HistoryPlayerSeason.Assists), 5, "{0} assist."));

                return CardRow(grid);
            }
            
            /// <summary>
            /// Row template for a <see cref="HistoryTransfer"/>.
            /// </summary>
            public static object Build_10(System.IServiceProvider a) {
                Grid grid = new Grid();
                grid.ColumnDefinitions = new ColumnDefinitions();
                grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(60d, GridUnitType.Pixel)));
                grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(88d, GridUnitType.Pixel)));
                grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1d, GridUnitType.Star)));
                // The Auto column is sized to the arrow glyph, and the two equal star columns on
                // either side split the remaining width evenly between origin and destination.
                grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0d, GridUnitType.Auto)));
                grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1d, GridUnitType.Star)));
                grid.ColumnSpacing = 8d;

                grid.Children.Add(BoundText(nameof(HistoryTransfer.Year), 0, null));
                grid.Children.Add(BoundText(nameof(HistoryTransfer.Round), 1, "Rodada {0}"));

                TextBlock fromTeam = BoundText(nameof(HistoryTransfer.Origin), 2, null);
                fromTeam.TextWrapping = TextWrapping.Wrap;
                grid.Children.Add(fromTeam);

                // The arrow is fixed text with no binding, so it is built directly instead of
                // through BoundText.
                TextBlock arrow = new TextBlock();
                Grid.SetColumn(arrow, 3);
                arrow.Text = "→";
                grid.Children.Add(arrow);

                TextBlock toTeam = BoundText(nameof(HistoryTransfer.Destination), 4, null);
                toTeam.TextWrapping = TextWrapping.Wrap;
                grid.Children.Add(toTeam);

                return CardRow(grid);
            }

            /// <summary>
            /// The "card" class lets any style selector for that class style every row alike, and
            /// the 6-pixel bottom margin separates stacked rows.
            /// </summary>
            private static Border CardRow(Control content) {
                Border border = new Border();
                border.Classes.Add("card");
                border.Margin = new Thickness(0d, 0d, 0d, 6d);
                border.Padding = new Thickness(14d, 10d, 14d, 10d);
                border.Child = content;
                return border;
            }

            private static TextBlock BoundText(string path, int column, string format) {
                TextBlock text = new TextBlock();
                // Column 0 is the Grid default, so skipping SetColumn here places the text in the
                // same column.
                if (column != 0) {
                    Grid.SetColumn(text, column);
                }
                // A path-only Binding resolves against the TextBlock's DataContext, which it
                // inherits from the row's item.
                Binding binding = new Binding(path);
                // With a null format, no StringFormat is set and the value shows as its default
                // string conversion.
                if (format != null) {
                    binding.StringFormat = format;
                }
                text.Bind(TextBlock.TextProperty, binding);
                return text;
            }
        }
    }
}
