/*
 * Builds the Avalonia templates for the championship leader lists in code rather than markup. Two
 * panel templates stack rows 4 pixels apart, and a data template turns each
 * LeaderPlayerRowViewModel into a row made by BuildLeaderPlayerRow. Every value in a row comes
 * from a string-path binding resolved against that row's data context, so renaming a view-model
 * property needs the matching path here changed too.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class ChampionshipView : UserControl
{
    private static readonly FuncTemplate<Panel?> LeaderRowsPanelTemplate =
        new(() => new StackPanel { Spacing = 4 });

    /// <summary>
    /// The row builder is told which property fills the value column, and this template shows
    /// "Goals".
    /// </summary>
    private static readonly FuncDataTemplate<LeaderPlayerRowViewModel> LeaderPlayerRowTemplate =
        new((_, _) => BuildLeaderPlayerRow("Goals"));

    private static readonly FuncTemplate<Panel?> SecondaryLeaderRowsPanelTemplate =
        new(() => new StackPanel { Spacing = 4 });

    /// <summary>
    /// Returns a rounded Border around a four-column grid: rank, name with caption, club crest, and
    /// the value named by valuePath.
    /// </summary>
    private static Control BuildLeaderPlayerRow(string valuePath)
    {
        var border = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 6, 8, 6)
        };
        // The background is bound rather than fixed, so each view model picks its own row colour.
        border.Bind(Border.BackgroundProperty, new Binding("RowBackgroundBrush"));

        // Columns are 26 px for rank, the rest for details, the crest's own width, and 44 px for
        // the right-aligned value. In a 300 px row with three 8 px gaps and a 22 px crest, details
        // get 300 - 26 - 22 - 44 - 24 = 184 px.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("26,*,Auto,44"),
            ColumnSpacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        border.Child = grid;

        var rank = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(rank, 0);
        rank.Bind(TextBlock.TextProperty, new Binding("Rank"));
        grid.Children.Add(rank);

        var details = new StackPanel { Spacing = 1 };
        Grid.SetColumn(details, 1);
        grid.Children.Add(details);

        var name = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 13
        };
        name.Bind(TextBlock.TextProperty, new Binding("PlayerName"));
        details.Children.Add(name);

        // One TextBlock holds bound runs, so club and position share a line with a bullet between
        // them.
        var caption = new TextBlock();
        caption.Classes.Add("caption");
        var clubRun = new Run();
        clubRun.Bind(Run.TextProperty, new Binding("ClubShortName"));
        caption.Inlines!.Add(clubRun);
        caption.Inlines.Add(" ");
        caption.Inlines.Add(new Run { Text = " • " });
        caption.Inlines.Add(" ");
        var detailRun = new Run();
        detailRun.Bind(Run.TextProperty, new Binding("PositionLabel"));
        caption.Inlines.Add(detailRun);
        details.Children.Add(caption);

        var crest = new ClubCrestControl { CrestSize = 22 };
        Grid.SetColumn(crest, 2);
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding("PrimaryColor"));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding("SecondaryColor"));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding("ClubAbbreviation"));
        crest.Bind(ClubCrestControl.CrestFileProperty, new Binding("CrestFile"));
        crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));
        grid.Children.Add(crest);

        var value = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 14,
            Foreground = new SolidColorBrush(Color.FromUInt32(0xFF7DD3FC)),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(value, 3);
        value.Bind(TextBlock.TextProperty, new Binding(valuePath));
        grid.Children.Add(value);

        return border;
    }
}
