/*
 * Builds, in code, the visual tree for one post-match player rating row and for the stack panel
 * that holds such rows. Every changing value is bound by property path to
 * PostMatchPlayerRatingViewModel through the DataContext the row inherits. The row is a bordered
 * four-column grid holding a badge, the name with status indicators, assist text and a
 * right-aligned score. A helper reads one brush from the application resources for the current
 * theme variant.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class LiveMatchView : UserControl
{
    private partial class PlayerRatingTemplates
    {
        /// <summary>
        /// Each call returns a new Border with its own bindings, so rows never share controls.
        /// Path-only bindings mean nothing resolves until a view model arrives as DataContext.
        /// </summary>
        public static object? BuildPlayerRatingRow(IServiceProvider? serviceProvider)
        {
            var row = new Border
            {
                BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0),
                CornerRadius = new CornerRadius(6.0, 6.0, 6.0, 6.0),
                Padding = new Thickness(8.0, 5.0, 8.0, 5.0)
            };
            row.Bind(Border.BackgroundProperty, new Binding(nameof(PostMatchPlayerRatingViewModel.ResolvedBackgroundWash)));
            // The border brush is read once, at build time. If the key is missing or the value is
            // not an IBrush, no brush is set and the 1-unit border draws nothing.
            if (FindStaticResource("BorderSubtleBrush") is IBrush borderBrush)
            {
                row.BorderBrush = borderBrush;
            }

            // The Auto badge, assist and score columns size to their content. The star column
            // gives the name all remaining width, so long names wrap rather than push the score
            // out.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
                ColumnSpacing = 6.0,
                VerticalAlignment = VerticalAlignment.Center
            };
            row.Child = grid;

            // The fixed 34 width keeps badges the same size on every row, so the name column
            // starts at the same x in a list.
            var badge = new Border
            {
                BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0),
                CornerRadius = new CornerRadius(4.0, 4.0, 4.0, 4.0),
                Width = 34.0,
                Padding = new Thickness(0.0, 1.0, 0.0, 1.0)
            };
            Grid.SetColumn(badge, 0);
            badge.Bind(Border.BackgroundProperty, new Binding(nameof(PostMatchPlayerRatingViewModel.ResolvedLeadingBadgeBackgroundBrush)));
            badge.Bind(Border.BorderBrushProperty, new Binding(nameof(PostMatchPlayerRatingViewModel.ResolvedLeadingBadgeBorderBrush)));

            var badgeText = new TextBlock
            {
                FontSize = 9.0,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            badgeText.Bind(TextBlock.TextProperty, new Binding(nameof(PostMatchPlayerRatingViewModel.LeadingBadgeText)));
            badgeText.Bind(TextBlock.ForegroundProperty, new Binding(nameof(PostMatchPlayerRatingViewModel.ResolvedLeadingBadgeForegroundBrush)));
            badge.Child = badgeText;
            grid.Children.Add(badge);

            var nameStack = new StackPanel
            {
                Spacing = 0.0
            };
            Grid.SetColumn(nameStack, 1);

            // The name wraps to at most two lines and then ends in an ellipsis. With a 14.5 line
            // height, the block stays under about 29 units.
            var nameText = new TextBlock
            {
                FontSize = 12.0,
                FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                MaxLines = 2,
                LineHeight = 14.5,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            nameText.Bind(TextBlock.TextProperty, new Binding(nameof(PostMatchPlayerRatingViewModel.DisplayName)));
            nameStack.Children.Add(nameText);

            var statusIndicators = new ContentControl();
            statusIndicators.Bind(ContentControl.ContentProperty, new Binding(nameof(PostMatchPlayerRatingViewModel.PlayerStatusIndicators)));
            // Visibility follows the nested HasIndicators path, so a row without indicators takes
            // no extra height in the stack.
            statusIndicators.Bind(Visual.IsVisibleProperty, new Binding($"{nameof(PostMatchPlayerRatingViewModel.PlayerStatusIndicators)}.HasIndicators"));
            nameStack.Children.Add(statusIndicators);
            grid.Children.Add(nameStack);

            var assistText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(assistText, 2);
            assistText.Bind(TextBlock.TextProperty, new Binding(nameof(PostMatchPlayerRatingViewModel.AssistText)));
            assistText.Classes.Add("caption");
            grid.Children.Add(assistText);

            // MinWidth 28 with right alignment keeps short and long scores flush on the right edge
            // across rows.
            var scoreText = new TextBlock
            {
                FontSize = 12.0,
                FontWeight = FontWeight.Bold,
                MinWidth = 28.0,
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(scoreText, 3);
            scoreText.Bind(TextBlock.TextProperty, new Binding(nameof(PostMatchPlayerRatingViewModel.DisplayScoreText)));
            scoreText.Bind(TextBlock.ForegroundProperty, new Binding(nameof(PostMatchPlayerRatingViewModel.ResolvedNumericScoreBrush)));
            grid.Children.Add(scoreText);

            return row;
        }

        public static object? BuildRatingsPanel(IServiceProvider? serviceProvider)
        {
            var panel = new StackPanel();
            // Spacing is set at Template priority, so a local value set on the panel overrides
            // this default.
            panel.SetValue(StackPanel.SpacingProperty, 6.0, BindingPriority.Template);
            return panel;
        }

        private static object? FindStaticResource(string key)
        {
            var application = Application.Current;
            // Lookup uses the active theme variant. It yields null when there is no running
            // application or the key is not found.
            return application is not null && application.TryFindResource(key, application.ActualThemeVariant, out var value)
                ? value
                : null;
        }
    }
}
