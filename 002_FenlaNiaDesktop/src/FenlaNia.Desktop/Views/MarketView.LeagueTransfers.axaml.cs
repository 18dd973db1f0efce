/*
 * Builds, in code, the visual row for one league transfer: a bordered five-column grid showing a
 * round badge, a coloured kind chip, a clickable player summary, the route text and the fee with a
 * salary caption. Nearly every value is a binding by property name against the row's data context,
 * so the same control tree works for whatever transfer object it is given. Clicking the player
 * goes up to the enclosing MarketView's data context for the command and passes the row's own data
 * context as the parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class MarketView : UserControl
{
    /// <summary>
    /// Linha de uma transferência da liga (LeagueTransferItemViewModel).
    /// </summary>
    private Control BuildTransferItem()
    {
        // Looked up once when the row is built, so a later resource change does not reach it; the
        // `as` cast gives null if the key is missing or the value is not a brush.
        var mutedBrush = this.FindResource("TextMutedBrush") as IBrush;

        // Returns the same run it was given, so it can be used inline inside the collection
        // initializer below.
        Run Muted(Run run)
        {
            run.Foreground = mutedBrush;
            return run;
        }

        // The fixed columns take 48 + 92 + 220 + 145 = 505 px, plus four 10 px gaps = 545 px; the
        // star column (the player) gets whatever width is left.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(48, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(92, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(220, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(145, GridUnitType.Pixel))
            },
            ColumnSpacing = 10,
            VerticalAlignment = VerticalAlignment.Center
        };

        // Coluna 0: tipo da transferência
        var badgeText = new TextBlock { FontSize = 11, FontWeight = FontWeight.Bold };
        // The `[!Property]` indexer binds the property to the named member of the data context.
        badgeText[!TextBlock.TextProperty] = new Binding("RoundBadge");
        var badge = new Border { HorizontalAlignment = HorizontalAlignment.Center, Child = badgeText };
        badge.Classes.Add("badge");
        Grid.SetColumn(badge, 0);
        grid.Children.Add(badge);

        // Coluna 1: chip de posição
        var positionText = new TextBlock
        {
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // Text, foreground and background of the chip all come from the data, so each kind can
        // carry its own colours.
        positionText[!TextBlock.TextProperty] = new Binding("KindBadge");
        positionText[!TextBlock.ForegroundProperty] = new Binding("KindBadgeTextBrush");
        var positionChip = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(6, 3, 6, 3),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Child = positionText
        };
        positionChip[!Border.BackgroundProperty] = new Binding("KindBadgeBrush");
        Grid.SetColumn(positionChip, 1);
        grid.Children.Add(positionChip);

        // Coluna 2: jogador (abre a ficha)
        var nameRun = new Run();
        nameRun[!Run.TextProperty] = new Binding("PlayerName");
        var detailRun = Muted(new Run());
        detailRun[!Run.TextProperty] = new Binding("PositionLabel");
        var overallRun = Muted(new Run());
        overallRun[!Run.TextProperty] = new Binding("Overall");

        // Each bare " " string is added as its own plain run, so only the runs passed through
        // Muted take the muted brush. Reading order: name, opening bracket, position label, OVR
        // label, overall, closing bracket.
        var nameText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Inlines = new InlineCollection
            {
                nameRun,
                " ",
                Muted(new Run(" (")),
                " ",
                detailRun,
                " ",
                Muted(new Run(" • OVR ")),
                " ",
                overallRun,
                " ",
                Muted(new Run(")"))
            }
        };

        var playerButton = new Button
        {
            Padding = new Thickness(6, 2, 6, 2),
            MinHeight = 28,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Content = nameText
        };
        playerButton.Classes.Add("ghost");
        ToolTip.SetTip(playerButton, "Ver ficha completa do jogador");
        // The row's data context is the transfer, not the view model holding the command, so the
        // binding climbs to the nearest MarketView ancestor; outside a MarketView it finds no
        // source and the button has no command.
        playerButton[!Button.CommandProperty] = new Binding("DataContext.OpenTransferPlayerDetailCommand") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(MarketView) } };
        // A path-less binding passes the row's whole data context, telling the command which
        // transfer was clicked.
        playerButton[!Button.CommandParameterProperty] = new Binding();
        Grid.SetColumn(playerButton, 2);
        grid.Children.Add(playerButton);

        // Coluna 3: origem e destino
        var routeText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        routeText[!TextBlock.TextProperty] = new Binding("RouteText");
        routeText.Classes.Add("subtitle");
        Grid.SetColumn(routeText, 3);
        grid.Children.Add(routeText);

        // Coluna 4: valor e legenda
        var feeText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.Bold,
            Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF34D399)),
            HorizontalAlignment = HorizontalAlignment.Right
        };
        // Unlike the other brushes, the fee colour is a fixed brush set here, not a resource or a
        // binding.
        feeText[!TextBlock.TextProperty] = new Binding("FeeDisplay");

        var captionText = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
        captionText[!TextBlock.TextProperty] = new Binding("SalaryDisplay");
        captionText.Classes.Add("caption");

        // Stacks the fee above the salary caption, both right-aligned in the last column.
        var amountPanel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        amountPanel.Children.Add(feeText);
        amountPanel.Children.Add(captionText);
        Grid.SetColumn(amountPanel, 4);
        grid.Children.Add(amountPanel);

        // The grid is wrapped in a rounded border whose outline brush is read once from resources
        // at build time.
        var row = new Border
        {
            BorderBrush = this.FindResource("BorderSubtleBrush") as IBrush,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 9, 12, 9),
            Child = grid
        };
        // The fill is bound per row, so the data decides each row's background.
        row[!Border.BackgroundProperty] = new Binding("RowBackgroundBrush");

        return row;
    }
}
