/*
 * Builds in code the fixed-size card for one pitch position. Its parts bind by property name to
 * the slot item that becomes their DataContext. A Panel stacks two buttons: a full-size slot
 * button and a small info button drawn on top in the bottom-right corner. The slot button holds a
 * three-row grid: a header with position chip, jersey badge and set-piece chip; the player's name;
 * and a footer with a condition bar and alert chip. Commands are looked up on the view's own
 * DataContext, and each command receives the slot item as its parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class SquadAndTacticsView : UserControl
{
    /// <summary>
    /// Cartão de uma posição do campo (PitchSlotViewModel): botão clicável
    /// que aceita arrastar jogadores, mais o botão "i" da ficha do jogador.
    /// </summary>
    private Panel BuildPitchSlot()
    {
        // A Panel is used so its children overlap at the same 108x86 size. Children added later
        // draw on top, which is why the info button stays visible above the slot button.
        var slotPanel = new Panel { Width = 108, Height = 86 };

        var slotButton = new Button
        {
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(4, 3, 4, 3),
            Width = 108,
            Height = 86,
            Cursor = new Cursor(StandardCursorType.Hand),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
        };
        // These bindings have no Source, so they read from the inherited DataContext, the slot
        // item, and follow its changes.
        slotButton.Bind(TemplatedControl.BackgroundProperty, new Binding("CardBackgroundBrush"));
        slotButton.Bind(TemplatedControl.BorderBrushProperty, new Binding("CardBorderBrush"));
        // Tag carries the slot's DragPayloadKey, and AllowDrop lets this button act as a drop
        // target.
        slotButton.Bind(Control.TagProperty, new Binding("DragPayloadKey"));
        DragDrop.SetAllowDrop(slotButton, true);
        // Setting Source = this resolves the path against the view, so the command comes from the
        // view's own DataContext rather than the slot item. Without Source, the lookup would run
        // on the slot item and find no such command there.
        slotButton.Bind(Button.CommandProperty, new Binding("DataContext.ClickPitchSlotCommand") { Source = this });
        // An empty Binding() binds to the DataContext itself, so the command receives the whole
        // slot item as its parameter.
        slotButton.Bind(Button.CommandParameterProperty, new Binding());
        slotPanel.Children.Add(slotButton);

        // With rows set to Auto,*,Auto, the header and footer keep their natural height and the
        // name row takes whatever height is left.
        var slotGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 1,
        };
        slotButton.Content = slotGrid;

        // Cabeçalho: posição | camisa | papel
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,*") };
        Grid.SetRow(headerGrid, 0);
        slotGrid.Children.Add(headerGrid);

        var positionChip = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(3, 1, 3, 1),
            VerticalAlignment = VerticalAlignment.Top,
        };
        Grid.SetColumn(positionChip, 0);
        positionChip.Bind(Border.BackgroundProperty, new Binding("SlotTagBrush"));
        var positionText = new TextBlock
        {
            FontSize = 9,
            FontWeight = FontWeight.Bold,
        };
        positionText.Bind(TextBlock.TextProperty, new Binding("SlotPositionLabel"));
        positionText.Bind(TextBlock.ForegroundProperty, new Binding("SlotTagTextBrush"));
        positionChip.Child = positionText;
        headerGrid.Children.Add(positionChip);

        var jerseyBadge = new JerseyBadgeControl
        {
            BadgeSize = 30,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        Grid.SetColumn(jerseyBadge, 1);
        jerseyBadge.Bind(JerseyBadgeControl.PrimaryColorProperty, new Binding("ClubPrimaryColor"));
        jerseyBadge.Bind(JerseyBadgeControl.SecondaryColorProperty, new Binding("ClubSecondaryColor"));
        jerseyBadge.Bind(JerseyBadgeControl.CenterTextProperty, new Binding("OverallText"));
        jerseyBadge.Bind(JerseyBadgeControl.IsGoalkeeperProperty, new Binding("IsGoalkeeperSlot"));
        headerGrid.Children.Add(jerseyBadge);

        // This chip uses fixed colours rather than bound or themed ones.
        var roleChip = new Border
        {
            Background = Brush.Parse("#FF102C42"),
            HorizontalAlignment = HorizontalAlignment.Right,
            BorderBrush = Brush.Parse("#FF38BDF8"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(2, 0, 2, 0),
            VerticalAlignment = VerticalAlignment.Top,
        };
        Grid.SetColumn(roleChip, 2);
        roleChip.Bind(ToolTip.TipProperty, new Binding("SetPieceTooltip"));
        // The chip is hidden whenever HasSetPieceTags is false, so slots without set-piece duties
        // show only the position chip and jersey.
        roleChip.Bind(Visual.IsVisibleProperty, new Binding("HasSetPieceTags"));
        var roleText = new TextBlock
        {
            FontSize = 8,
            FontWeight = FontWeight.Bold,
            Foreground = Brush.Parse("#FF7DD3FC"),
        };
        roleText.Bind(TextBlock.TextProperty, new Binding("SetPieceTags"));
        roleChip.Child = roleText;
        headerGrid.Children.Add(roleChip);

        // Nome do jogador
        var nameText = new TextBlock
        {
            FontSize = 10.5,
            FontWeight = FontWeight.Bold,
            Foreground = this.FindResource("TextPrimaryBrush") as IBrush,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            LineHeight = 11.5,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetRow(nameText, 1);
        nameText.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        slotGrid.Children.Add(nameText);

        // Rodapé: barra de condição + status
        var footerPanel = new StackPanel { Spacing = 2 };
        Grid.SetRow(footerPanel, 2);
        slotGrid.Children.Add(footerPanel);

        // The track is a fixed 64 pixels wide and the bar inside it is left-aligned. The bound
        // EnergyBarWidth is therefore a pixel width: 32 fills half the track and 64 fills all of
        // it.
        var conditionTrack = new Border
        {
            Height = 4,
            Width = 64,
            CornerRadius = new CornerRadius(2),
            Background = Brush.Parse("#FF0A0F1A"),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        var conditionBar = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Height = 4,
            CornerRadius = new CornerRadius(2),
        };
        conditionBar.Bind(Layoutable.WidthProperty, new Binding("EnergyBarWidth"));
        conditionBar.Bind(Border.BackgroundProperty, new Binding("EnergyBrush"));
        conditionTrack.Child = conditionBar;
        footerPanel.Children.Add(conditionTrack);

        var statusChip = new Border
        {
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(4, 0, 4, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        statusChip.Bind(Border.BackgroundProperty, new Binding("AlertBadgeBrush"));
        // The alert chip is shown only when HasAlert is true. Otherwise the footer holds just the
        // condition bar.
        statusChip.Bind(Visual.IsVisibleProperty, new Binding("HasAlert"));
        var statusText = new TextBlock
        {
            FontSize = 8,
            FontWeight = FontWeight.Bold,
        };
        statusText.Bind(TextBlock.TextProperty, new Binding("AlertBadgeText"));
        statusText.Bind(TextBlock.ForegroundProperty, new Binding("AlertBadgeTextBrush"));
        statusChip.Child = statusText;
        footerPanel.Children.Add(statusChip);

        // Botão "i": abre a ficha do jogador sem iniciar arraste
        var infoButton = new Button
        {
            Tag = "no-drag",
            Width = 18,
            Height = 18,
            Padding = new Thickness(0),
            CornerRadius = new CornerRadius(9),
            Background = Brush.Parse("#FF1E293B"),
            BorderBrush = Brush.Parse("#FF475569"),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 2, 2),
        };
        // The button is hidden when the slot has no player, so empty positions have nothing to
        // inspect.
        infoButton.Bind(Visual.IsVisibleProperty, new Binding("HasPlayer"));
        ToolTip.SetTip(infoButton, "Abrir ficha do jogador");
        // Like the slot button, this binds to a command on the view's DataContext and passes the
        // slot item as the parameter.
        infoButton.Bind(Button.CommandProperty, new Binding("DataContext.InspectPitchSlotCommand") { Source = this });
        infoButton.Bind(Button.CommandParameterProperty, new Binding());
        infoButton.Content = new TextBlock
        {
            Text = "i",
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            Foreground = Brush.Parse("#FFCBD5E1"),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        slotPanel.Children.Add(infoButton);

        // The returned panel has no DataContext of its own. Every source-less binding above takes
        // effect once a slot item is inherited or assigned.
        return slotPanel;
    }
}
