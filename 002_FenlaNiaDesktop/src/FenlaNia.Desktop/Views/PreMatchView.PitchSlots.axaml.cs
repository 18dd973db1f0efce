/*
 * Builds, in code rather than markup, the card shown for each pitch slot in the pre-match view. It
 * supplies a data template that creates one card per PreMatchPitchSlotViewModel and an items panel
 * that lays the cards out in wrapping rows. BuildPitchSlot nests a header (position badge and
 * jersey), a name line and an energy bar inside a fixed-size bordered card. Every changing value
 * comes from a binding by property name against the card's DataContext, so one control tree serves
 * any slot. The name colour is the only value read from application resources, and it is read
 * once.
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

public partial class PreMatchView : UserControl
{
    /// <summary>
    /// Both lambda arguments are ignored, so each card is built the same way; the slot view model
    /// reaches it only as DataContext, which the name-based bindings below resolve against.
    /// </summary>
    internal static IDataTemplate CreatePitchSlotTemplate() =>
        new FuncDataTemplate<PreMatchPitchSlotViewModel>((_, _) => BuildPitchSlot());

    /// <summary>
    /// A horizontal WrapPanel places cards left to right and starts a new row when the available
    /// width runs out.
    /// </summary>
    internal static ITemplate<Panel?> CreatePitchSlotItemsPanel() =>
        new FuncTemplate<Panel?>(() => new WrapPanel { Orientation = Orientation.Horizontal });

    private static Control BuildPitchSlot()
    {
        var specialityText = new TextBlock
        {
            FontSize = 9,
            FontWeight = FontWeight.Bold
        };
        // The nameof paths make the compiler catch a renamed view model property instead of
        // leaving a silently broken binding.
        specialityText.Bind(TextBlock.TextProperty, new Binding(nameof(PreMatchPitchSlotViewModel.SlotPositionLabel)));
        specialityText.Bind(TextBlock.ForegroundProperty, new Binding(nameof(PreMatchPitchSlotViewModel.SlotTagTextBrush)));

        var specialityBadge = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(3, 1, 3, 1),
            VerticalAlignment = VerticalAlignment.Top,
            Child = specialityText
        };
        Grid.SetColumn(specialityBadge, 0);
        specialityBadge.Bind(Border.BackgroundProperty, new Binding(nameof(PreMatchPitchSlotViewModel.SlotTagBrush)));

        var jersey = new JerseyBadgeControl
        {
            BadgeSize = 30,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        Grid.SetColumn(jersey, 1);
        jersey.Bind(JerseyBadgeControl.PrimaryColorProperty, new Binding(nameof(PreMatchPitchSlotViewModel.ClubPrimaryColor)));
        jersey.Bind(JerseyBadgeControl.SecondaryColorProperty, new Binding(nameof(PreMatchPitchSlotViewModel.ClubSecondaryColor)));
        jersey.Bind(JerseyBadgeControl.CenterTextProperty, new Binding(nameof(PreMatchPitchSlotViewModel.OverallText)));
        jersey.Bind(JerseyBadgeControl.IsGoalkeeperProperty, new Binding(nameof(PreMatchPitchSlotViewModel.IsGoalkeeperSlot)));

        // The two equal star columns on either side of the Auto column keep the jersey centred
        // however wide the position badge is.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,*")
        };
        Grid.SetRow(header, 0);
        header.Children.Add(specialityBadge);
        header.Children.Add(jersey);

        var effortText = new TextBlock
        {
            FontSize = 10.5,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            LineHeight = 11.5,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetRow(effortText, 1);
        effortText.Bind(TextBlock.TextProperty, new Binding(nameof(PreMatchPitchSlotViewModel.DisplayName)));
        // This lookup runs only once, when the card is built, so a later theme change does not
        // update it; if the resource is missing or is not a brush, the inherited foreground stays.
        if (Application.Current?.TryFindResource("TextPrimaryBrush", out var textPrimary) == true && textPrimary is IBrush textPrimaryBrush)
        {
            effortText.Foreground = textPrimaryBrush;
        }

        var effortBar = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Height = 4,
            CornerRadius = new CornerRadius(2)
        };
        // The width is taken as-is in layout units against the 74-wide track, so an EnergyBarWidth
        // of 37 fills half of it from the left.
        effortBar.Bind(Layoutable.WidthProperty, new Binding(nameof(PreMatchPitchSlotViewModel.EnergyBarWidth)));
        effortBar.Bind(Border.BackgroundProperty, new Binding(nameof(PreMatchPitchSlotViewModel.EnergyBrush)));

        // The track colour is fixed rather than bound, so it shows as the unfilled part behind the
        // bar.
        var effortTrack = new Border
        {
            Height = 4,
            Width = 74,
            CornerRadius = new CornerRadius(2),
            Background = new ImmutableSolidColorBrush(0xFF0A0F1Au),
            HorizontalAlignment = HorizontalAlignment.Center,
            Child = effortBar
        };
        Grid.SetRow(effortTrack, 2);

        // Header and bar rows size to their content, and the name row takes what is left of the
        // card's height.
        var content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 1
        };
        content.Children.Add(header);
        content.Children.Add(effortText);
        content.Children.Add(effortTrack);

        // The fixed 108 by 86 size gives every card the same footprint, so cards line up evenly in
        // the wrap panel.
        var slot = new Border
        {
            Width = 108,
            Height = 86,
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(4, 3, 4, 3),
            Child = content
        };
        slot.Bind(Border.BackgroundProperty, new Binding(nameof(PreMatchPitchSlotViewModel.CardBackgroundBrush)));
        slot.Bind(Border.BorderBrushProperty, new Binding(nameof(PreMatchPitchSlotViewModel.CardBorderBrush)));
        slot.Bind(ToolTip.TipProperty, new Binding(nameof(PreMatchPitchSlotViewModel.TooltipText)));

        return slot;
    }
}
