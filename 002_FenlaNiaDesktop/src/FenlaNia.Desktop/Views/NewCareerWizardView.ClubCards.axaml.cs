/*
 * Builds, in code rather than markup, the data template for the club cards in the new-career
 * wizard, one card per ClubChoiceViewModel. CreateClubCardTemplate wraps BuildClubCard in a
 * template, and each card then reads its text, crest and selection state from the item through
 * bindings. Clicking a card runs the view's SelectClubCommand with that item. Named brushes are
 * looked up once, when each card is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class NewCareerWizardView : UserControl
{
    /// <summary>
    /// The true argument allows card recycling, so one built card may be shown for another item;
    /// this works because every item value comes through a binding, never a copied value.
    /// </summary>
    private IDataTemplate CreateClubCardTemplate() =>
        new FuncDataTemplate<ClubChoiceViewModel>((_, _) => BuildClubCard(), true);

    /// <summary>
    /// Returns a card with no DataContext of its own, so each relative binding below resolves
    /// against the ClubChoiceViewModel that the template's host assigns.
    /// </summary>
    private Control BuildClubCard()
    {
        var card = new Button
        {
            Width = 248,
            Margin = new Thickness(0, 0, 12, 12)
        };
        card.Classes.Add("club-card");
        // Toggles the "selected" style class as IsSelected changes, letting styles highlight the
        // chosen card without any code here.
        card.BindClass("selected", new Binding("IsSelected"), null);
        // The card's DataContext is the item, so Source = this reaches the view's own DataContext
        // to find the command shared by all cards.
        card.Bind(Button.CommandProperty, new Binding("DataContext.SelectClubCommand") { Source = this });
        // An empty Binding passes the whole item, so the command learns which club was clicked.
        card.Bind(Button.CommandParameterProperty, new Binding());

        var content = new StackPanel { Spacing = 10 };
        card.Content = content;

        // Auto sizes the column to the crest and star gives the titles the remaining width, which
        // lets the name trim with an ellipsis instead of overflowing.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 12
        };
        content.Children.Add(header);

        var crest = new ClubCrestControl { CrestSize = 48 };
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding("PrimaryColor"));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding("SecondaryColor"));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding("Abbreviation"));
        crest.Bind(ClubCrestControl.CrestFileProperty, new Binding("CrestFile"));
        crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));
        header.Children.Add(crest);

        var titles = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2
        };
        Grid.SetColumn(titles, 1);
        header.Children.Add(titles);

        var nameText = new TextBlock
        {
            FontSize = 15,
            FontWeight = FontWeight.Bold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        // FindResource runs once here, so a later change to the resource doesn't reach built
        // cards; if the key isn't found, the text keeps its inherited foreground.
        if (this.FindResource("TextPrimaryBrush") is IBrush nameBrush)
        {
            nameText.Foreground = nameBrush;
        }
        titles.Children.Add(nameText);

        var leagueText = new TextBlock { FontSize = 14 };
        leagueText.Bind(TextBlock.TextProperty, new Binding("DivisionLabel"));
        if (this.FindResource("AccentGoldBrush") is IBrush leagueBrush)
        {
            leagueText.Foreground = leagueBrush;
        }
        titles.Children.Add(leagueText);

        // Star then Auto keeps the cash figure on the left and pushes reputation to the right
        // edge.
        var stats = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 8
        };
        content.Children.Add(stats);

        var cashPanel = new StackPanel { Spacing = 2 };
        stats.Children.Add(cashPanel);

        var cashCaption = new TextBlock { Text = "Caixa inicial" };
        cashCaption.Classes.Add("caption");
        cashPanel.Children.Add(cashCaption);

        var cashText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Foreground = new ImmutableSolidColorBrush(0xFF34D399)
        };
        cashText.Bind(TextBlock.TextProperty, new Binding("InitialCashDisplay"));
        cashPanel.Children.Add(cashText);

        var reputationPanel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 2
        };
        Grid.SetColumn(reputationPanel, 1);
        stats.Children.Add(reputationPanel);

        var reputationCaption = new TextBlock
        {
            Text = "Reputação",
            HorizontalAlignment = HorizontalAlignment.Right
        };
        reputationCaption.Classes.Add("caption");
        reputationPanel.Children.Add(reputationCaption);

        var reputationText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        reputationText.Bind(TextBlock.TextProperty, new Binding("Reputation"));
        if (this.FindResource("TextPrimaryBrush") is IBrush reputationBrush)
        {
            reputationText.Foreground = reputationBrush;
        }
        reputationPanel.Children.Add(reputationText);

        var descriptionText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        // The bottom caption shows the stadium text and trims with an ellipsis when the text is
        // wider than the 248-pixel card.
        descriptionText.Bind(TextBlock.TextProperty, new Binding("StadiumDisplay"));
        descriptionText.Classes.Add("caption");
        content.Children.Add(descriptionText);

        return card;
    }
}
