/*
 * Builds the Avalonia controls for the live match view's goal scorer lists in code. Stack panels
 * hold the scorer rows. Each row is a grid pairing a ball glyph with a text block bound to
 * DisplayText. Home rows put the ball on the left, and away rows mirror this with the ball on the
 * right and right-aligned text. Every call creates a new control tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace FenlaNia.Desktop.Views;

/// <summary>
/// LiveMatchView
/// </summary>
public partial class LiveMatchView : UserControl
{
    private static class ScorerTemplates
    {
        public static Control BuildHomeScorersPanel()
        {
            var panel = new StackPanel();
            // The 6-pixel gap is set at Template priority, so a local value the caller sets later
            // overrides it.
            panel.SetValue(StackPanel.SpacingProperty, 6d, BindingPriority.Template);
            return panel;
        }

        public static Control BuildHomeScorerLine()
        {
            // The Auto column shrinks to the ball's width, and the star column takes the rest of
            // the row, so long names wrap there instead of pushing the ball aside.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(1, GridUnitType.Star)
                },
                ColumnSpacing = 7
            };

            var ball = new TextBlock
            {
                Text = "⚽",
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 1, 0, 0)
            };
            Grid.SetColumn(ball, 0);
            grid.Children.Add(ball);

            // With wrapping, a 2-line cap and 18-pixel line height, a name occupies at most about
            // 36 pixels of height, and any overflow is cut with a character ellipsis.
            var scorer = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(0xFF6EE7B7),
                TextWrapping = TextWrapping.Wrap,
                MaxLines = 2,
                LineHeight = 18,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(scorer, 1);
            // No source is given, so the path resolves against the row's inherited DataContext.
            scorer.Bind(TextBlock.TextProperty, new Binding("DisplayText"));
            grid.Children.Add(scorer);

            return grid;
        }

        public static Control BuildAwayScorersPanel()
        {
            var panel = new StackPanel();
            panel.SetValue(StackPanel.SpacingProperty, 6d, BindingPriority.Template);
            return panel;
        }

        public static Control BuildAwayScorerLine()
        {
            // The columns are mirrored from the home row, and right alignment keeps short names
            // against the right edge.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(1, GridUnitType.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 7,
                HorizontalAlignment = HorizontalAlignment.Right
            };

            var scorer = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(0xFF7DD3FC),
                TextAlignment = TextAlignment.Right,
                TextWrapping = TextWrapping.Wrap,
                MaxLines = 2,
                LineHeight = 18,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(scorer, 0);
            scorer.Bind(TextBlock.TextProperty, new Binding("DisplayText"));
            grid.Children.Add(scorer);

            var ball = new TextBlock
            {
                Text = "⚽",
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 1, 0, 0)
            };
            Grid.SetColumn(ball, 1);
            grid.Children.Add(ball);

            return grid;
        }

        /// <summary>
        /// Uses the same construction as the scorer panels but with a tighter 4-pixel gap.
        /// </summary>
        public static Control BuildCompactPanel()
        {
            var panel = new StackPanel();
            panel.SetValue(StackPanel.SpacingProperty, 4d, BindingPriority.Template);
            return panel;
        }
    }
}
