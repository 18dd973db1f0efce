/*
 * Builds, in code rather than markup, the card that shows one player slot on the live-match
 * tactics pitch. Almost every visual property is bound by name to a LiveTacticsPitchSlotViewModel
 * that is expected as the card's DataContext, so the card redraws itself when that slot's values
 * change. Clicks go to a single command on the hosting view's ViewModel, and the slot's own view
 * model is passed as the command parameter. The card stacks a header (position tag, jersey badge,
 * energy text), the player's name, and a footer (energy bar, alert badge, yellow-card indicator)
 * in a three-row grid.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views
{
    public partial class LiveMatchView : UserControl
    {
        /// <summary>
        /// Holds the factory that produces a fresh control tree for each pitch slot; it keeps no
        /// state between calls.
        /// </summary>
        private static class PitchSlotTemplate
        {
            /// <summary>
            /// Creates one independent card per call, with root used only to resolve the click
            /// command and to look up the theme brush for the name text.
            /// </summary>
            public static Control Build(LiveMatchView root)
            {
                // The card has a fixed size of 108 by 86, and content is stretched so the inner
                // grid fills the whole area inside the padding.
                var button = new Button
                {
                    BorderThickness = new Thickness(1.5, 1.5, 1.5, 1.5),
                    CornerRadius = new CornerRadius(8, 8, 8, 8),
                    Padding = new Thickness(4, 3, 4, 3),
                    Width = 108,
                    Height = 86,
                    Cursor = new Cursor(StandardCursorType.Hand),
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    VerticalContentAlignment = VerticalAlignment.Stretch
                };
                // Bindings with no Source resolve against the button's DataContext, so these paths
                // must exist on the slot view model or the binding quietly yields no value.
                button.Bind(TemplatedControl.BackgroundProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.CardBackgroundBrush)));
                button.Bind(TemplatedControl.BorderBrushProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.CardBorderBrush)));
                button.Bind(ToolTip.TipProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.ToolTipText)));
                // Tag carries the slot's DragPayloadKey, and AllowDrop lets the card act as a drop
                // target; together they let the slot under a drop be identified.
                button.Bind(Control.TagProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.DragPayloadKey)));
                DragDrop.SetAllowDrop(button, true);
                // Source = root makes this path resolve on the view itself rather than on the
                // slot, so every card invokes the same view-level command.
                button.Bind(Button.CommandProperty, new Binding("ViewModel.ClickDraftPitchSlotCommand") { Source = root });
                // An empty Binding resolves to the DataContext itself, so the command receives the
                // slot view model that was clicked.
                button.Bind(Button.CommandParameterProperty, new Binding());

                // Header and footer rows take only the height they need, and the name row gets
                // whatever height is left over.
                var layout = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                    RowSpacing = 1
                };
                button.Content = layout;

                // The two star columns split the spare width equally, which keeps the jersey in
                // the Auto column centred whatever the widths of the tag and the energy text.
                var header = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto,*")
                };
                Grid.SetRow(header, 0);
                layout.Children.Add(header);

                var markerBorder = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    CornerRadius = new CornerRadius(4, 4, 4, 4),
                    Padding = new Thickness(3, 1, 3, 1),
                    VerticalAlignment = VerticalAlignment.Top
                };
                Grid.SetColumn(markerBorder, 0);
                markerBorder.Bind(Border.BackgroundProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.SlotTagBrush)));
                header.Children.Add(markerBorder);

                var markerText = new TextBlock
                {
                    FontSize = 9,
                    FontWeight = FontWeight.Bold
                };
                markerText.Bind(TextBlock.TextProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.SlotPositionLabel)));
                markerText.Bind(TextBlock.ForegroundProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.SlotTagTextBrush)));
                markerBorder.Child = markerText;

                // The jersey shows the club colours, with OverallText as its centre label, and a
                // separate look when IsGoalkeeperSlot is true.
                var jersey = new JerseyBadgeControl
                {
                    BadgeSize = 30,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                Grid.SetColumn(jersey, 1);
                jersey.Bind(JerseyBadgeControl.PrimaryColorProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.ClubPrimaryColor)));
                jersey.Bind(JerseyBadgeControl.SecondaryColorProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.ClubSecondaryColor)));
                jersey.Bind(JerseyBadgeControl.CenterTextProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.OverallText)));
                jersey.Bind(JerseyBadgeControl.IsGoalkeeperProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.IsGoalkeeperSlot)));
                header.Children.Add(jersey);

                // tacticNumber displays EnergyText and shares EnergyBrush with the bar fill below,
                // so the number and the bar stay the same colour.
                var tacticNumber = new TextBlock
                {
                    FontSize = 8,
                    FontWeight = FontWeight.Bold,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top
                };
                Grid.SetColumn(tacticNumber, 2);
                tacticNumber.Bind(TextBlock.TextProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.EnergyText)));
                tacticNumber.Bind(TextBlock.ForegroundProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.EnergyBrush)));
                header.Children.Add(tacticNumber);

                // Long names wrap onto at most two lines of 11.5 units each and are then cut with
                // an ellipsis, so the name row cannot push the footer out of the fixed-height
                // card.
                var nameText = new TextBlock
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
                Grid.SetRow(nameText, 1);
                nameText.Bind(TextBlock.TextProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.DisplayName)));
                // The brush is looked up once when the card is built and assigned as a plain
                // value; if the resource is absent, the text keeps its inherited foreground.
                if (root.TryFindResource("TextPrimaryBrush", out var textPrimaryBrush))
                {
                    nameText.Foreground = textPrimaryBrush as IBrush;
                }
                layout.Children.Add(nameText);

                var footer = new StackPanel
                {
                    Spacing = 2
                };
                Grid.SetRow(footer, 2);
                layout.Children.Add(footer);

                // The track has a fixed width of 74, which is the scale for the bound fill width
                // below.
                var injuryBarTrack = new Border
                {
                    Height = 4,
                    Width = 74,
                    CornerRadius = new CornerRadius(2, 2, 2, 2),
                    Background = new ImmutableSolidColorBrush(0xFF0A0F1Au),
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                footer.Children.Add(injuryBarTrack);

                var injuryBarFill = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Height = 4,
                    CornerRadius = new CornerRadius(2, 2, 2, 2)
                };
                // The fill is left-aligned, and its width is taken directly from EnergyBarWidth in
                // the same units as the track, so a value of 37 covers half of the 74-wide track.
                injuryBarFill.Bind(Layoutable.WidthProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.EnergyBarWidth)));
                injuryBarFill.Bind(Border.BackgroundProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.EnergyBrush)));
                injuryBarTrack.Child = injuryBarFill;

                var indicators = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 3,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                footer.Children.Add(indicators);

                var injuryBadge = new Border
                {
                    CornerRadius = new CornerRadius(3, 3, 3, 3),
                    Padding = new Thickness(4, 0, 4, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                injuryBadge.Bind(Border.BackgroundProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.AlertBadgeBrush)));
                // The badge is shown only while HasAlert is true; its text, colours and accessible
                // name all come from the slot.
                injuryBadge.Bind(Visual.IsVisibleProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.HasAlert)));
                indicators.Children.Add(injuryBadge);

                var injuryBadgeText = new TextBlock
                {
                    FontSize = 8,
                    FontWeight = FontWeight.Bold
                };
                injuryBadgeText.Bind(TextBlock.TextProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.AlertBadgeText)));
                // The badge text gets an automation name, so assistive tools can read
                // AlertBadgeAccessibleName in place of the short visible text.
                injuryBadgeText.Bind(AutomationProperties.NameProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.AlertBadgeAccessibleName)));
                injuryBadgeText.Bind(TextBlock.ForegroundProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.AlertBadgeTextBrush)));
                injuryBadge.Child = injuryBadgeText;

                var statusIndicators = new ContentControl
                {
                    VerticalAlignment = VerticalAlignment.Center
                };
                // Whatever object YellowCardIndicator supplies is shown as content, and
                // HasYellowCard controls whether it is visible.
                statusIndicators.Bind(ContentControl.ContentProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.YellowCardIndicator)));
                statusIndicators.Bind(Visual.IsVisibleProperty, new Binding(nameof(LiveTacticsPitchSlotViewModel.HasYellowCard)));
                indicators.Children.Add(statusIndicators);

                // The button is the root of the card's tree, and all other elements reach it only
                // through its Content.
                return button;
            }
        }
    }
}
