/*
 * Builds the code-defined row shown for each other fixture in the post-match list: a bordered
 * three-column grid with the home name and crest, a centred score badge, then the away crest, name
 * and a derby badge. OtherFixtureRowTemplate wraps BuildOtherFixtureRow in a data template for
 * PostMatchOtherFixtureViewModel, and every control gets its data through bindings resolved
 * against the row's DataContext. CreateOtherFixtureCrest serves both sides, which differ only in
 * the binding paths passed in.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Core;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.Services;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

/// <summary>
/// Live match viewer with pitch, speed selector, and commentary line.
/// </summary>
public partial class LiveMatchView : UserControl
{
    /// <summary>Row template for another fixture: home side, score badge, away side.</summary>
    internal IDataTemplate OtherFixtureRowTemplate =>
        new FuncDataTemplate<PostMatchOtherFixtureViewModel>((_, _) => BuildOtherFixtureRow());

    /// <summary>
    /// Creates a new control tree on every call, so each templated item gets its own controls. No
    /// data is set here: the relative binding paths resolve once the template host assigns the
    /// fixture as DataContext.
    /// </summary>
    private Control BuildOtherFixtureRow()
    {
        var row = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 7, 10, 7)
        };
        // The lookup searches resources reachable from this view. If a key is missing, the
        // property keeps its default. If the resource is not a brush, the `as` cast gives null.
        if (this.TryFindResource("BgSurfaceBrush", out var background))
            row.Background = background as IBrush;
        if (this.TryFindResource("BorderSubtleBrush", out var borderBrush))
            row.BorderBrush = borderBrush as IBrush;

        // With "*,Auto,*" the side columns split the leftover width equally, so the badge stays
        // centred. For example, a 300-wide row with a 60-wide badge and two 8-pixel gaps gives
        // each side (300 - 60 - 16) / 2 = 112.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,*"),
            ColumnSpacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        row.Child = grid;

        // Right alignment pushes the home name and crest against the score badge. Adding the name
        // before the crest puts the crest nearest the score.
        var home = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(home, 0);
        var homeName = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        homeName.Bind(TextBlock.TextProperty, new Binding("HomeAbbreviation"));
        home.Children.Add(homeName);
        home.Children.Add(CreateOtherFixtureCrest(
            "HomePrimaryColor", "HomeSecondaryColor", "HomeAbbreviation", "HomeCrestFile"));
        grid.Children.Add(home);

        // MinWidth keeps badges the same width for short scores, so badges line up across rows.
        var scoreBadge = new Border
        {
            Padding = new Thickness(8, 2, 8, 2),
            MinWidth = 56
        };
        scoreBadge.Classes.Add("badge");
        Grid.SetColumn(scoreBadge, 1);
        var score = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        score.Bind(TextBlock.TextProperty, new Binding("ScoreText"));
        scoreBadge.Child = score;
        grid.Children.Add(scoreBadge);

        // Mirrors the home side: left aligned, with the crest added first so it sits beside the
        // score.
        var away = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(away, 2);
        away.Children.Add(CreateOtherFixtureCrest(
            "AwayPrimaryColor", "AwaySecondaryColor", "AwayAbbreviation", "AwayCrestFile"));
        var awayName = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        awayName.Bind(TextBlock.TextProperty, new Binding("AwayAbbreviation"));
        away.Children.Add(awayName);

        // The text colour is a fixed hex value rather than a theme resource.
        var goldBadge = new Border
        {
            Padding = new Thickness(4, 1, 4, 1),
            Child = new TextBlock
            {
                Text = "C",
                FontSize = 9,
                FontWeight = FontWeight.Bold,
                Foreground = new SolidColorBrush(Color.Parse("#FCD34D"))
            }
        };
        goldBadge.Classes.Add("badge-gold");
        // The badge shows only while IsDerby is true; otherwise it is hidden.
        goldBadge.Bind(Visual.IsVisibleProperty, new Binding("IsDerby"));
        away.Children.Add(goldBadge);
        grid.Children.Add(away);

        return row;
    }

    /// <summary>
    /// Returns a 22-pixel crest bound to four caller-chosen paths for colours, abbreviation and
    /// crest file.
    /// </summary>
    private static ClubCrestControl CreateOtherFixtureCrest(
        string primaryColorPath,
        string secondaryColorPath,
        string abbreviationPath,
        string crestFilePath)
    {
        var crest = new ClubCrestControl { CrestSize = 22 };
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding(primaryColorPath));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding(secondaryColorPath));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding(abbreviationPath));
        crest.Bind(ClubCrestControl.CrestFileProperty, new Binding(crestFilePath));
        // Both crests bind to the same PackDirectory path, unlike the side-specific paths above.
        crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));
        return crest;
    }
}
