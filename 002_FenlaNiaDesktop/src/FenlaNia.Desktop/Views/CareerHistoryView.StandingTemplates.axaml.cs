/*
 * Builds Avalonia data templates in code for a standings table: each HistoryStanding becomes a
 * bordered card around an eight-column grid of text cells, and each HistoryClub becomes a text
 * block showing Name. Cell places a bound text block in a grid column, and BindText attaches a
 * binding by property path.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.Views;

public partial class CareerHistoryView : Avalonia.Controls.UserControl
{
    /// <summary>
    /// Both template parameters are ignored, so the bindings resolve against the data context
    /// Avalonia gives each built control.
    /// </summary>
    public static readonly FuncDataTemplate<HistoryStanding> StandingRowTemplate =
        new((_, _) => BuildStandingRow());

    public static readonly FuncDataTemplate<HistoryClub> ClubNameTemplate =
        new((_, _) => BindText(new TextBlock(), "Name"));

    private static Control BuildStandingRow()
    {
        // Only column 1 is star-sized, so the club name takes the leftover width and wraps, while
        // the numeric columns keep fixed pixel widths.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("38,*,44,44,44,44,56,54"),
            ColumnSpacing = 6
        };

        grid.Children.Add(Cell("Position", 0));

        var club = Cell("ClubName", 1);
        club.TextWrapping = TextWrapping.Wrap;
        grid.Children.Add(club);

        grid.Children.Add(Cell("Played", 2));
        grid.Children.Add(Cell("Won", 3));
        grid.Children.Add(Cell("Drawn", 4));
        grid.Children.Add(Cell("Lost", 5));
        grid.Children.Add(Cell("GoalDifference", 6));

        var points = Cell("Points", 7);
        points.FontWeight = FontWeight.Bold;
        grid.Children.Add(points);

        var card = new Border
        {
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 0, 4),
            Child = grid
        };
        // The "card" class lets styles elsewhere select these rows.
        card.Classes.Add("card");
        return card;
    }

    private static TextBlock Cell(string path, int column)
    {
        var text = BindText(new TextBlock(), path);
        Grid.SetColumn(text, column);
        return text;
    }

    private static TextBlock BindText(TextBlock text, string path)
    {
        // The string path is not checked at compile time, so a renamed property on the bound item
        // leaves the cell empty.
        text.Bind(TextBlock.TextProperty, new Binding(path));
        return text;
    }
}
