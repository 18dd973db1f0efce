/*
 * Builds in code, not XAML, the card shown for each incoming transfer offer in the market view.
 * CreateIncomingOfferTemplate wraps BuildIncomingOfferCard in a FuncDataTemplate, so a fresh card
 * is built for each item. Text and crest values bind by relative path to the
 * IncomingOfferItemViewModel that becomes the card's data context. Buttons go through
 * BindOfferCommand, which reads each command from the view's own DataContext and passes the offer
 * item as the parameter, so one command serves every card.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class MarketView : UserControl
{
    private IDataTemplate CreateIncomingOfferTemplate()
    {
        // Both lambda arguments are ignored. The item reaches the card only as its inherited
        // DataContext, which is what every relative Binding path below resolves against.
        return new FuncDataTemplate<IncomingOfferItemViewModel>((_, _) => BuildIncomingOfferCard());
    }

    private Control BuildIncomingOfferCard()
    {
        var crest = new ClubCrestControl { CrestSize = 40 };
        Grid.SetColumn(crest, 0);
        // Each crest property binds to a field of the offer item, so the crest follows the buyer
        // club.
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding("BuyerPrimaryColor"));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding("BuyerSecondaryColor"));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding("BuyerClubAbbreviation"));
        crest.Bind(ClubCrestControl.CrestFileProperty, new Binding("BuyerCrestFile"));
        crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));

        var buyerName = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        buyerName.Bind(TextBlock.TextProperty, new Binding("BuyerClubName"));
        buyerName.Classes.Add("h3");

        var wantsToHire = new TextBlock
        {
            Text = "quer contratar",
            VerticalAlignment = VerticalAlignment.Center
        };
        wantsToHire.Classes.Add("subtitle");

        var playerName = new TextBlock
        {
            Foreground = Brush.Parse("#6EE7B7"),
            VerticalAlignment = VerticalAlignment.Center
        };
        playerName.Bind(TextBlock.TextProperty, new Binding("PlayerName"));
        playerName.Classes.Add("h3");

        var badgeText = new TextBlock { FontSize = 11, FontWeight = FontWeight.Bold };
        // Inlines are added in order: bound position, a literal separator, then bound overall.
        // Each plain string added becomes an extra single-space run between those pieces.
        badgeText.Inlines!.Add(BoundRun("PositionLabel"));
        badgeText.Inlines.Add(" ");
        badgeText.Inlines.Add(new Run { Text = " • OVR " });
        badgeText.Inlines.Add(" ");
        badgeText.Inlines.Add(BoundRun("PlayerOverall"));

        var badge = new Border
        {
            Padding = new Thickness(6, 1, 6, 1),
            VerticalAlignment = VerticalAlignment.Center,
            Child = badgeText
        };
        badge.Classes.Add("badge");

        var playerContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        playerContent.Children.Add(playerName);
        playerContent.Children.Add(badge);

        var playerButton = new Button
        {
            Padding = new Thickness(6, 2, 6, 2),
            MinHeight = 28,
            VerticalAlignment = VerticalAlignment.Center,
            Content = playerContent
        };
        playerButton.Classes.Add("ghost");
        ToolTip.SetTip(playerButton, "Ver ficha completa do jogador");
        // The ghost-styled button makes the player name and badge one clickable area. Its command
        // receives the offer item.
        BindOfferCommand(playerButton, "OpenIncomingOfferPlayerDetailCommand");

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        header.Children.Add(buyerName);
        header.Children.Add(wantsToHire);
        header.Children.Add(playerButton);

        // The offered fee is the only value styled bold and green, so it stands out from the other
        // caption values in the details line.
        var offerAmount = BoundRun("OfferedFeeDisplay");
        offerAmount.FontWeight = FontWeight.Bold;
        offerAmount.Foreground = Brush.Parse("#34D399");

        var details = new TextBlock();
        details.Classes.Add("caption");
        details.Inlines!.Add(new Run { Text = "Oferta: " });
        details.Inlines.Add(" ");
        details.Inlines.Add(offerAmount);
        details.Inlines.Add(" ");
        details.Inlines.Add(new Run { Text = "  •  Valor justo: " });
        details.Inlines.Add(" ");
        details.Inlines.Add(BoundRun("FairValueDisplay"));
        details.Inlines.Add(" ");
        details.Inlines.Add(new Run { Text = "  •  Salário proposto: " });
        details.Inlines.Add(" ");
        details.Inlines.Add(BoundRun("OfferedSalaryDisplay"));
        details.Inlines.Add(" ");
        details.Inlines.Add(new Run { Text = " (" });
        details.Inlines.Add(" ");
        details.Inlines.Add(BoundRun("ContractDisplay"));
        details.Inlines.Add(" ");
        details.Inlines.Add(new Run { Text = ")" });

        var info = new StackPanel { Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(info, 1);
        info.Children.Add(header);
        info.Children.Add(details);

        var acceptButton = new Button { Content = "Aceitar Venda" };
        Grid.SetColumn(acceptButton, 2);
        acceptButton.Classes.Add("primary");
        BindOfferCommand(acceptButton, "AcceptIncomingOfferCommand");

        var counterButton = new Button { Content = "Contrapropor" };
        Grid.SetColumn(counterButton, 3);
        counterButton.Classes.Add("secondary");
        BindOfferCommand(counterButton, "OpenIncomingCounterModalCommand");

        var rejectButton = new Button { Content = "Recusar" };
        Grid.SetColumn(rejectButton, 4);
        rejectButton.Classes.Add("danger");
        BindOfferCommand(rejectButton, "RejectIncomingOfferCommand");

        // The crest sits in Auto column 0 and the info panel takes the remaining star width in
        // column 1. The three action buttons use Auto columns 2 to 4. Each child's column was set
        // earlier with Grid.SetColumn; without that, every child would fall into column 0.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto"),
            ColumnSpacing = 10,
            VerticalAlignment = VerticalAlignment.Center
        };
        grid.Children.Add(crest);
        grid.Children.Add(info);
        grid.Children.Add(acceptButton);
        grid.Children.Add(counterButton);
        grid.Children.Add(rejectButton);

        var card = new Border
        {
            Padding = new Thickness(16),
            Child = grid
        };
        card.Classes.Add("card");
        return card;
    }

    /// <summary>
    /// Returns a Run whose Text binds to the path on the inherited data context. This lets bound
    /// values sit inline with literal text inside a single TextBlock.
    /// </summary>
    private static Run BoundRun(string path)
    {
        var run = new Run();
        run.Bind(Run.TextProperty, new Binding(path));
        return run;
    }

    private void BindOfferCommand(Button button, string commandName)
    {
        // Setting Source to this makes the path start at the MarketView itself. "DataContext.X"
        // then finds the command on the view's view model rather than on the offer item, which the
        // button inherits as its own DataContext.
        button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName) { Source = this });
        // A path-less Binding yields the button's own DataContext, the offer item. That item
        // becomes the CommandParameter, telling the shared command which offer was clicked.
        button.Bind(Button.CommandParameterProperty, new Binding());
    }
}
