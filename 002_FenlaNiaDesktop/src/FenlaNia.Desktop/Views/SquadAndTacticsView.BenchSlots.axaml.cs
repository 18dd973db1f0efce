/*
 * Builds, in code, the card shown for each bench slot: a data template creates a fresh control
 * tree per BenchSlotViewModel, and its visuals bind to that item. The two buttons instead reach
 * commands on the view's own DataContext, through a binding sourced on the view. The slot button
 * carries a drag key in its Tag and accepts drops, and a small info button sits over its corner to
 * run the inspect command.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.Services;
using FenlaNia.Desktop.ViewModels;
using CommunityToolkit.Mvvm.Input;


namespace FenlaNia.Desktop.Views;

public partial class SquadAndTacticsView : UserControl
{
    /// <summary>
    /// Each use of the template runs BuildBenchSlot again, so every slot gets its own controls;
    /// both lambda arguments are ignored because the bindings resolve against the slot's
    /// DataContext.
    /// </summary>
    private IDataTemplate CreateBenchSlotTemplate() =>
        new FuncDataTemplate<BenchSlotViewModel>((_, _) => BuildBenchSlot());

    /// <summary>
    /// Sources the binding on the view itself instead of the inherited DataContext, which inside a
    /// templated item is the BenchSlotViewModel; a path such as DataContext.ClickBenchSlotCommand
    /// therefore reads the command from the view's model.
    /// </summary>
    private Binding RootBinding(string path) => new Binding(path)
    {
        Source = this
    };

    private Control BuildBenchSlot()
    {
        // A Panel places its children in the same space, so the info button added last is drawn
        // over the slot button's bottom-right corner rather than inside it.
        var slotPanel = new Panel
        {
            Margin = new Thickness(0, 0, 6, 6)
        };

        var slotButton = new Button
        {
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(5, 6, 5, 6),
            MinHeight = 82,
            Cursor = new Cursor(StandardCursorType.Hand),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        slotButton.Bind(Button.BackgroundProperty, new Binding("CardBackgroundBrush"));
        slotButton.Bind(Button.BorderBrushProperty, new Binding("CardBorderBrush"));
        // Tag holds the item's DragPayloadKey, and AllowDrop lets the slot act as a drop target.
        slotButton.Bind(Control.TagProperty, new Binding("DragPayloadKey"));
        DragDrop.SetAllowDrop(slotButton, true);
        slotButton.Bind(Button.CommandProperty, RootBinding("DataContext.ClickBenchSlotCommand"));
        // An empty Binding passes the current DataContext, the BenchSlotViewModel itself, as the
        // command parameter.
        slotButton.Bind(Button.CommandParameterProperty, new Binding());

        var content = new StackPanel { Spacing = 3 };

        // The star column gives the position badge the remaining width, while the Auto column
        // keeps the overall rating at its own width on the right.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };

        var positionBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(4, 1, 4, 1),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        positionBadge.Bind(Border.BackgroundProperty, new Binding("PositionBadgeBrush"));

        var positionText = new TextBlock
        {
            FontSize = 9,
            FontWeight = FontWeight.Bold
        };
        positionText.Bind(TextBlock.TextProperty, new Binding("PositionLabel"));
        positionText.Bind(TextBlock.ForegroundProperty, new Binding("PositionTextBrush"));
        positionBadge.Child = positionText;
        header.Children.Add(positionBadge);

        var overallText = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.Bold,
            Foreground = (IBrush?)this.FindResource("TextPrimaryBrush")
        };
        Grid.SetColumn(overallText, 1);
        overallText.Bind(TextBlock.TextProperty, new Binding("OverallText"));
        header.Children.Add(overallText);

        content.Children.Add(header);

        // Long names wrap to at most two lines, and anything beyond that is cut with an ellipsis.
        var nameText = new TextBlock
        {
            FontSize = 10.5,
            FontWeight = FontWeight.SemiBold,
            Foreground = (IBrush?)this.FindResource("TextPrimaryBrush"),
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            LineHeight = 12,
            TextTrimming = TextTrimming.CharacterEllipsis,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        content.Children.Add(nameText);

        // A 36-wide track with a left-aligned bar inside; the bar's width comes straight from
        // EnergyBarWidth, so a value of 18 fills half the track. The whole track is hidden when
        // HasPlayer is false.
        var fitnessTrack = new Border
        {
            Height = 4,
            Width = 36,
            CornerRadius = new CornerRadius(2),
            Background = (IBrush?)this.FindResource("BgInputBrush"),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        fitnessTrack.Bind(Visual.IsVisibleProperty, new Binding("HasPlayer"));

        var fitnessBar = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Height = 4,
            CornerRadius = new CornerRadius(2)
        };
        fitnessBar.Bind(Layoutable.WidthProperty, new Binding("EnergyBarWidth"));
        fitnessBar.Bind(Border.BackgroundProperty, new Binding("EnergyBrush"));
        fitnessTrack.Child = fitnessBar;
        content.Children.Add(fitnessTrack);

        var injuryBadge = new Border
        {
            Background = Brush.Parse("#7F1D1D"),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(3, 0, 3, 0),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // Shown only while HasUnavailableAlert is true, with its text taken from UnavailableBadge.
        injuryBadge.Bind(Visual.IsVisibleProperty, new Binding("HasUnavailableAlert"));

        var injuryText = new TextBlock
        {
            FontSize = 8,
            FontWeight = FontWeight.Bold,
            Foreground = Brush.Parse("#FECACA")
        };
        injuryText.Bind(TextBlock.TextProperty, new Binding("UnavailableBadge"));
        injuryBadge.Child = injuryText;
        content.Children.Add(injuryBadge);

        slotButton.Content = content;
        slotPanel.Children.Add(slotButton);

        // This button is a sibling of the slot button, so a click here runs only the inspect
        // command and not the slot click command. Its Tag is the fixed string "no-drag" instead of
        // a payload key, and it is hidden when there is no player.
        var infoButton = new Button
        {
            Tag = "no-drag",
            Width = 16,
            Height = 16,
            Padding = new Thickness(0),
            CornerRadius = new CornerRadius(8),
            Background = Brush.Parse("#1E293B"),
            BorderBrush = Brush.Parse("#475569"),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 2, 2)
        };
        infoButton.Bind(Visual.IsVisibleProperty, new Binding("HasPlayer"));
        ToolTip.SetTip(infoButton, "Abrir ficha do jogador");
        infoButton.Bind(Button.CommandProperty, RootBinding("DataContext.InspectBenchSlotCommand"));
        infoButton.Bind(Button.CommandParameterProperty, new Binding());
        infoButton.Content = new TextBlock
        {
            Text = "i",
            FontSize = 9,
            FontWeight = FontWeight.Bold,
            Foreground = Brush.Parse("#CBD5E1"),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        slotPanel.Children.Add(infoButton);

        return slotPanel;
    }
}
