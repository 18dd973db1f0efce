/*
 * Builds, in code, the row shown for each player in the live match list. Each row is a pressable
 * button holding a position badge, the name with status indicators, a stamina bar and a rating
 * badge. CreateLivePlayerRowTemplate wraps BuildLivePlayerRow in a data template, so every item
 * gets its own fresh control tree whose bindings resolve against that item's
 * LivePitchPlayerViewModel. Theme brushes go through BindResource and so follow resource changes,
 * while per-player colours come from the item's own brush properties.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class LiveMatchView : UserControl
{
    private FuncDataTemplate<LivePitchPlayerViewModel> CreateLivePlayerRowTemplate()
    {
        // Both lambda arguments, the item and the name scope, are ignored; the row gets its data
        // only through the DataContext bindings set up in BuildLivePlayerRow.
        return new FuncDataTemplate<LivePitchPlayerViewModel>((_, _) => BuildLivePlayerRow());
    }

    private Control BuildLivePlayerRow()
    {
        // Press mode fires the command as soon as the pointer goes down, rather than on release.
        var row = new Button
        {
            ClickMode = ClickMode.Press
        };
        row.Classes.Add("live-player-row");
        row.Bind(Button.BackgroundProperty, new Binding("RowBackgroundBrush"));
        // Source = this makes the path resolve from the view itself, so the command is the view's
        // DataContext command and not a property of the player item.
        row.Bind(Button.CommandProperty, new Binding("DataContext.OpenPlayerDetailCommand") { Source = this });
        // An empty binding passes the row's DataContext, the player item itself, as the parameter
        // of the detail command.
        row.Bind(Button.CommandParameterProperty, new Binding());
        row.Bind(AutomationProperties.NameProperty, new Binding("Name"));
        row.Bind(ToolTip.TipProperty, new Binding("Name"));

        // The columns hold the position badge, the name, the stamina and the rating. Only the
        // name's star column gives up width, which is why the name wraps and trims.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            ColumnSpacing = 7,
            VerticalAlignment = VerticalAlignment.Center
        };
        row.Content = grid;

        // Position badge
        var positionBadge = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Width = 36,
            Padding = new Thickness(0, 2, 0, 2)
        };
        Grid.SetColumn(positionBadge, 0);
        positionBadge.Bind(Border.BackgroundProperty, new Binding("PositionBadgeBrush"));
        positionBadge.Bind(Border.BorderBrushProperty, new Binding("PositionBorderBrush"));

        var positionText = new TextBlock
        {
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        positionText.Bind(TextBlock.TextProperty, new Binding("PositionCode"));
        positionText.Bind(TextBlock.ForegroundProperty, new Binding("PositionTextBrush"));
        positionBadge.Child = positionText;
        grid.Children.Add(positionBadge);

        // Name and status indicators
        var namePanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 1
        };
        Grid.SetColumn(namePanel, 1);

        // With MaxLines 2, a long name wraps once and the rest is cut with an ellipsis.
        var nameText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            LineHeight = 15,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        BindResource(nameText, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        namePanel.Children.Add(nameText);

        var statusIndicators = new ContentControl();
        statusIndicators.Bind(ContentControl.ContentProperty, new Binding("StatusIndicators"));
        // The indicators stay hidden unless the indicators object reports HasAny, so a player with
        // none adds no empty line under the name.
        statusIndicators.Bind(Visual.IsVisibleProperty, new Binding("StatusIndicators.HasAny"));
        namePanel.Children.Add(statusIndicators);
        grid.Children.Add(namePanel);

        // Stamina bar
        var staminaPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2,
            Width = 48
        };
        Grid.SetColumn(staminaPanel, 2);

        // The track has a fixed width of 44 and a brush that is not bound to a resource. The fill
        // sits left-aligned inside it.
        var staminaTrack = new Border
        {
            Background = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF0B111E)),
            CornerRadius = new CornerRadius(3),
            Height = 6,
            Width = 44,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        var staminaFill = new Border
        {
            CornerRadius = new CornerRadius(3),
            Height = 6,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        staminaFill.Bind(Border.BackgroundProperty, new Binding("EnergyBrush"));
        // The fill's width comes straight from EnergyBarWidth in pixels, so a value of 22 fills
        // half of the 44-pixel track.
        staminaFill.Bind(Layoutable.WidthProperty, new Binding("EnergyBarWidth"));
        staminaTrack.Child = staminaFill;
        staminaPanel.Children.Add(staminaTrack);

        var staminaText = new TextBlock
        {
            FontSize = 10,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        staminaText.Bind(TextBlock.TextProperty, new Binding("EnergyText"));
        BindResource(staminaText, TextBlock.ForegroundProperty, "TextMutedBrush");
        staminaPanel.Children.Add(staminaText);
        grid.Children.Add(staminaPanel);

        // Rating badge
        var ratingBadge = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(6, 3, 6, 3),
            MinWidth = 34
        };
        Grid.SetColumn(ratingBadge, 3);
        BindResource(ratingBadge, Border.BackgroundProperty, "BgCardBrush");
        BindResource(ratingBadge, Border.BorderBrushProperty, "BorderSubtleBrush");

        var ratingText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        ratingText.Bind(TextBlock.TextProperty, new Binding("RatingText"));
        ratingText.Bind(TextBlock.ForegroundProperty, new Binding("RatingBrush"));
        ratingBadge.Child = ratingText;
        grid.Children.Add(ratingBadge);

        return row;
    }

    /// <summary>
    /// GetResourceObservable looks the key up from the control's place in the tree and pushes a new
    /// value whenever that resource changes, so theme brushes update without rebuilding the row.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        control.Bind(property, control.GetResourceObservable(key));
    }
}
