/*
 * Builds in code the row template for the market's player list, with no XAML.
 * CreatePlayerRowTemplate wraps BuildPlayerRow in a FuncDataTemplate, so each row built from it
 * gets its own control tree. Data fields bind by path against the row's DataContext, which is a
 * MarketPlayerItemViewModel. The two buttons get their commands through RootBinding from the
 * enclosing MarketView's DataContext and pass the row's item as the parameter. FindStaticResource
 * reads brushes once at build time, checking the view's resource scopes before the application's.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class MarketView : UserControl
{
    /// <summary>
    /// The lambda ignores both the item and the name scope. The bindings created inside resolve
    /// later, once the host sets the built row's DataContext to the item.
    /// </summary>
    private IDataTemplate CreatePlayerRowTemplate() =>
        new FuncDataTemplate<MarketPlayerItemViewModel>((_, _) => BuildPlayerRow());

    /// <summary>
    /// The outer grid has two columns. Column 0 is a ghost button whose content is a five-column
    /// info grid: position, overall, name with badges and details, club, and money. Column 1 holds
    /// the offer action. The action button sits beside the details button rather than inside it, so
    /// a click on it runs only OpenOfferModalCommand and never opens the profile.
    /// </summary>
    private Control BuildPlayerRow()
    {
        var root = new Border { Padding = new Thickness(10, 8, 10, 8) };
        root.Classes.Add("surface-panel");

        // The star column takes whatever width is left after the fixed 150-pixel action column.
        // For example, in an 800-pixel grid the star column gets 800 − 150 − 12 spacing = 638
        // pixels.
        var layout = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,150"),
            ColumnSpacing = 12,
            VerticalAlignment = VerticalAlignment.Center,
        };
        root.Child = layout;

        // Whole row opens the player's profile.
        var detailsButton = new Button
        {
            Padding = new Thickness(4),
            MinHeight = 40,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
        };
        detailsButton.Classes.Add("ghost");
        ToolTip.SetTip(detailsButton, "Ver ficha completa do jogador");
        // The command lives on the view's view model, not on the item. The empty Binding on the
        // next line binds to the DataContext itself, so the command receives this row's
        // MarketPlayerItemViewModel.
        detailsButton.Bind(Button.CommandProperty, RootBinding("OpenPlayerDetailCommand"));
        detailsButton.Bind(Button.CommandParameterProperty, new Binding());
        Grid.SetColumn(detailsButton, 0);
        layout.Children.Add(detailsButton);

        // Only the name column stretches; the other four are fixed widths. Each child below picks
        // its slot with Grid.SetColumn, so changing this list means updating those indices as
        // well.
        var info = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("54,48,*,170,130"),
            ColumnSpacing = 12,
            VerticalAlignment = VerticalAlignment.Center,
        };
        detailsButton.Content = info;

        // Position badge
        var positionBorder = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(6, 4, 6, 4),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The badge fill comes from the item, but the label colour is fixed. This keeps the text
        // dark whatever PositionBrush is.
        positionBorder.Bind(Border.BackgroundProperty, new Binding("PositionBrush"));
        var positionText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Bold,
            Foreground = new SolidColorBrush(Color.Parse("#0B111E")),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        positionText.Bind(TextBlock.TextProperty, new Binding("PositionLabel"));
        positionBorder.Child = positionText;
        Grid.SetColumn(positionBorder, 0);
        info.Children.Add(positionBorder);

        // Overall rating
        var ratingBorder = new Border
        {
            Background = FindStaticResource("BgCardBrush") as IBrush,
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(6, 4, 6, 4),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // OverallBrush colours both this border and the number inside it, so the two always match.
        ratingBorder.Bind(Border.BorderBrushProperty, new Binding("OverallBrush"));
        var ratingText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        ratingText.Bind(TextBlock.TextProperty, new Binding("Overall"));
        ratingText.Bind(TextBlock.ForegroundProperty, new Binding("OverallBrush"));
        ratingBorder.Child = ratingText;
        Grid.SetColumn(ratingBorder, 1);
        info.Children.Add(ratingBorder);

        // Name, badges and details
        var playerColumn = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2,
        };
        Grid.SetColumn(playerColumn, 2);
        info.Children.Add(playerColumn);

        var nameRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
        };
        playerColumn.Children.Add(nameRow);

        var nameText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            Foreground = FindStaticResource("TextPrimaryBrush") as IBrush,
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        nameRow.Children.Add(nameText);

        var forSaleBadge = new Border { Padding = new Thickness(6, 1, 6, 1) };
        forSaleBadge.Classes.Add("badge-gold");
        // Each badge shows only while its flag is true. A hidden child of a StackPanel takes no
        // space, so the visible badges close up next to the name.
        forSaleBadge.Bind(Visual.IsVisibleProperty, new Binding("IsListedForSale"));
        forSaleBadge.Child = new TextBlock
        {
            Text = "À VENDA",
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            Foreground = new SolidColorBrush(Color.Parse("#FCD34D")),
        };
        nameRow.Children.Add(forSaleBadge);

        var rivalBadge = new Border { Padding = new Thickness(6, 1, 6, 1) };
        rivalBadge.Classes.Add("badge");
        rivalBadge.Bind(Visual.IsVisibleProperty, new Binding("IsRivalClub"));
        rivalBadge.Child = new TextBlock
        {
            Text = "RIVAL",
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            Foreground = new SolidColorBrush(Color.Parse("#FCA5A5")),
        };
        nameRow.Children.Add(rivalBadge);

        var loanBadge = new Border
        {
            Background = new SolidColorBrush(Color.Parse("#1E3A5F")),
            BorderBrush = new SolidColorBrush(Color.Parse("#38BDF8")),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(6, 1, 6, 1),
        };
        loanBadge.Bind(Visual.IsVisibleProperty, new Binding("IsOnLoan"));
        loanBadge.Child = new TextBlock
        {
            Text = "EMPRESTADO",
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            Foreground = new SolidColorBrush(Color.Parse("#7DD3FC")),
        };
        nameRow.Children.Add(loanBadge);

        var detailsRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
        };
        playerColumn.Children.Add(detailsRow);

        // The caption is assembled from separate inlines, and each bound Run updates on its own.
        // With Age 23, PreferredFootLabel "L" and Potential 85, it reads the age, then " anos • ",
        // then "L", then " • Pot. ", then 85. The extra " " inlines add to the spacing between the
        // parts.
        var detailsText = new TextBlock();
        detailsText.Classes.Add("caption");
        var ageRun = new Run();
        ageRun.Bind(Run.TextProperty, new Binding("Age"));
        detailsText.Inlines!.Add(ageRun);
        detailsText.Inlines.Add(" ");
        detailsText.Inlines.Add(new Run { Text = " anos • " });
        detailsText.Inlines.Add(" ");
        var nationalityRun = new Run();
        // This run shows PreferredFootLabel, whatever the variable's name suggests.
        nationalityRun.Bind(Run.TextProperty, new Binding("PreferredFootLabel"));
        detailsText.Inlines.Add(nationalityRun);
        detailsText.Inlines.Add(" ");
        detailsText.Inlines.Add(new Run { Text = " • Pot. " });
        detailsText.Inlines.Add(" ");
        var potentialRun = new Run();
        potentialRun.Bind(Run.TextProperty, new Binding("Potential"));
        detailsText.Inlines.Add(potentialRun);
        detailsRow.Children.Add(detailsText);

        var statusText = new TextBlock();
        statusText.Bind(TextBlock.TextProperty, new Binding("SecondaryPositionsText"));
        statusText.Classes.Add("caption");
        // The secondary-positions caption takes space in the details row only when
        // HasSecondaryPositions is true.
        statusText.Bind(Visual.IsVisibleProperty, new Binding("HasSecondaryPositions"));
        detailsRow.Children.Add(statusText);

        // Club
        var clubColumn = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(clubColumn, 3);
        info.Children.Add(clubColumn);

        // The crest gets its colours, abbreviation, crest file and pack directory from the item,
        // at a fixed size of 26.
        var crest = new ClubCrestControl { CrestSize = 26 };
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding("ClubPrimaryColor"));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding("ClubSecondaryColor"));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding("ClubAbbreviation"));
        crest.Bind(ClubCrestControl.CrestFileProperty, new Binding("ClubCrestFile"));
        crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));
        clubColumn.Children.Add(crest);

        var clubText = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 1,
        };
        clubColumn.Children.Add(clubText);

        var clubName = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Foreground = FindStaticResource("TextPrimaryBrush") as IBrush,
        };
        clubName.Bind(TextBlock.TextProperty, new Binding("ClubShortName"));
        clubText.Children.Add(clubName);

        var leagueName = new TextBlock();
        // The caption under the club name shows ContractDisplay, whatever the variable's name
        // suggests.
        leagueName.Bind(TextBlock.TextProperty, new Binding("ContractDisplay"));
        leagueName.Classes.Add("caption");
        clubText.Children.Add(leagueName);

        // Value and wage
        var moneyColumn = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 1,
        };
        Grid.SetColumn(moneyColumn, 4);
        info.Children.Add(moneyColumn);

        // The value is green and right-aligned, and the wage caption sits beneath it. The column's
        // Right alignment keeps both flush with the grid's right edge.
        var valueText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.Bold,
            Foreground = new SolidColorBrush(Color.Parse("#34D399")),
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        valueText.Bind(TextBlock.TextProperty, new Binding("MarketValueDisplay"));
        moneyColumn.Children.Add(valueText);

        var wageText = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
        wageText.Bind(TextBlock.TextProperty, new Binding("SalaryDisplay"));
        wageText.Classes.Add("caption");
        moneyColumn.Children.Add(wageText);

        // Market action
        var actionColumn = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2,
        };
        // This column goes in the outer layout's column 1, not in the info grid.
        Grid.SetColumn(actionColumn, 1);
        layout.Children.Add(actionColumn);

        var actionButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            MinHeight = 36,
            Padding = new Thickness(10, 6, 10, 6),
        };
        actionButton.Classes.Add("primary");
        actionButton.Bind(ContentControl.ContentProperty, new Binding("ActionLabel"));
        // IsEnabled and the note's visibility below both come from CanMakeOffer. While it is
        // false, the button is disabled and the reason shows. While it is true, the button works
        // and the note is hidden.
        actionButton.Bind(InputElement.IsEnabledProperty, new Binding("CanMakeOffer"));
        // As with the details button, the command comes from the view, and the parameter is the
        // row item.
        actionButton.Bind(Button.CommandProperty, RootBinding("OpenOfferModalCommand"));
        actionButton.Bind(Button.CommandParameterProperty, new Binding());
        actionColumn.Children.Add(actionButton);

        var actionNote = new TextBlock
        {
            FontSize = 10,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        actionNote.Bind(TextBlock.TextProperty, new Binding("OfferDisabledReason"));
        actionNote.Classes.Add("caption");
        // The leading "!" tells the binding to negate the boolean, so the reason is visible
        // exactly when no offer can be made.
        actionNote.Bind(Visual.IsVisibleProperty, new Binding("!CanMakeOffer"));
        actionColumn.Children.Add(actionNote);

        return root;
    }

    /// <summary>
    /// Walks up from the bound control to the nearest MarketView ancestor and reads a path under
    /// its DataContext. For example, "OpenOfferModalCommand" becomes
    /// "DataContext.OpenOfferModalCommand". The binding can resolve only once the row sits inside a
    /// MarketView, so until then the command stays unset.
    /// </summary>
    private Binding RootBinding(string path) => new Binding("DataContext." + path)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(MarketView) },
    };

    /// <summary>
    /// Searches this view and its resource scopes first. Only when the key is not found there does
    /// it ask Application.Current, and it returns null if neither has the key or no application
    /// exists. Callers assign the result directly instead of binding it, so later resource changes
    /// do not reach rows already built.
    /// </summary>
    private object? FindStaticResource(string key) =>
        this.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key);
}
