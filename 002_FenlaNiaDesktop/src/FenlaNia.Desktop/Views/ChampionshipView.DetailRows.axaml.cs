/*
 * Builds Avalonia controls in code for match detail lists: plain vertical list panels, two
 * goal-line layouts and a three-column statistics comparison row. Every method is static and
 * returns a new control on each call, so no instances share state. The row builders attach
 * string-path bindings named after view-model properties. These resolve against whatever
 * DataContext the returned control receives later, so that object must expose the named
 * properties. The two goal-line builders differ only in the brush used for the minute text.
 */
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views
{
    public partial class ChampionshipView : UserControl
    {
        /// <summary>
        /// Returns an empty vertical StackPanel with 6 units between its children. The spacing is
        /// set at Template priority, so a local value assigned afterwards takes precedence over it.
        /// </summary>
        private static StackPanel CreateFirstGoalListPanel()
        {
            var panel = new StackPanel();
            panel.SetValue(StackPanel.SpacingProperty, 6d, BindingPriority.Template);
            return panel;
        }

        /// <summary>
        /// Builds a two-line goal entry: a semi-bold, wrapping heading made of inline runs, then a
        /// caption-classed detail line, stacked 1 unit apart.
        /// </summary>
        private static StackPanel CreateFirstGoalLine()
        {
            var panel = new StackPanel { Spacing = 1 };

            var scorers = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap
            };
            panel.Children.Add(scorers);

            var homeRun = new Run();
            homeRun.Bind(Run.TextProperty, new Binding(nameof(MatchGoalLineViewModel.MinuteLabel)));
            // An opaque ARGB brush (alpha byte 0xFF) that colours only the minute run; the rest of
            // the heading keeps the TextBlock's foreground.
            homeRun.Foreground = new ImmutableSolidColorBrush(0xFF6EE7B7);
            scorers.Inlines.Add(homeRun);
            // Literal spaces sit on both sides of a bullet run that already carries its own
            // spaces, so the heading reads MinuteLabel, two spaces, the bullet, two spaces, then
            // ScorerName.
            scorers.Inlines.Add(" ");
            scorers.Inlines.Add(new Run(" • "));
            scorers.Inlines.Add(" ");

            var awayRun = new Run();
            awayRun.Bind(Run.TextProperty, new Binding(nameof(MatchGoalLineViewModel.ScorerName)));
            scorers.Inlines.Add(awayRun);

            var detail = new TextBlock();
            panel.Children.Add(detail);
            // Binds DetailText beneath the heading; the caption class lets any style selector
            // targeting .caption apply to this line.
            detail.Bind(TextBlock.TextProperty, new Binding(nameof(MatchGoalLineViewModel.DetailText)));
            detail.Classes.Add("caption");
            detail.TextWrapping = TextWrapping.Wrap;

            return panel;
        }

        /// <summary>
        /// Same construction as CreateFirstGoalListPanel: an empty StackPanel with 6-unit spacing
        /// set at Template priority.
        /// </summary>
        private static StackPanel CreateSecondGoalListPanel()
        {
            var panel = new StackPanel();
            panel.SetValue(StackPanel.SpacingProperty, 6d, BindingPriority.Template);
            return panel;
        }

        /// <summary>
        /// Same structure as CreateFirstGoalLine; only the minute run's brush value differs.
        /// </summary>
        private static StackPanel CreateSecondGoalLine()
        {
            var panel = new StackPanel { Spacing = 1 };

            var scorers = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap
            };
            panel.Children.Add(scorers);

            var homeRun = new Run();
            homeRun.Bind(Run.TextProperty, new Binding(nameof(MatchGoalLineViewModel.MinuteLabel)));
            homeRun.Foreground = new ImmutableSolidColorBrush(0xFF7DD3FC);
            scorers.Inlines.Add(homeRun);
            scorers.Inlines.Add(" ");
            scorers.Inlines.Add(new Run(" • "));
            scorers.Inlines.Add(" ");

            var awayRun = new Run();
            awayRun.Bind(Run.TextProperty, new Binding(nameof(MatchGoalLineViewModel.ScorerName)));
            scorers.Inlines.Add(awayRun);

            var detail = new TextBlock();
            panel.Children.Add(detail);
            detail.Bind(TextBlock.TextProperty, new Binding(nameof(MatchGoalLineViewModel.DetailText)));
            detail.Classes.Add("caption");
            detail.TextWrapping = TextWrapping.Wrap;

            return panel;
        }

        /// <summary>
        /// Another empty StackPanel with 6-unit spacing set at Template priority, matching the goal
        /// list panels.
        /// </summary>
        private static StackPanel CreateStatListPanel()
        {
            var panel = new StackPanel();
            panel.SetValue(StackPanel.SpacingProperty, 6d, BindingPriority.Template);
            return panel;
        }

        /// <summary>
        /// Lays out one statistic as home value, label and away value across three columns: two
        /// fixed 56-pixel edges and a star middle that takes what remains. For example, a
        /// 300-pixel-wide row leaves 188 pixels for the centred label.
        /// </summary>
        private static Grid CreateStatComparisonRow()
        {
            var grid = new Grid();
            var columns = new ColumnDefinitions();
            columns.Add(new ColumnDefinition(new GridLength(56, GridUnitType.Pixel)));
            columns.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));
            columns.Add(new ColumnDefinition(new GridLength(56, GridUnitType.Pixel)));
            grid.ColumnDefinitions = columns;

            var homeValue = new TextBlock();
            grid.Children.Add(homeValue);
            Grid.SetColumn(homeValue, 0);
            homeValue.Bind(TextBlock.TextProperty, new Binding(nameof(MatchStatComparisonRowViewModel.HomeValue)));
            homeValue.FontWeight = FontWeight.Bold;
            homeValue.FontSize = 13;
            // The home figure hugs the left edge and the away figure the right, so the two values
            // sit at opposite ends of the row.
            homeValue.HorizontalAlignment = HorizontalAlignment.Left;

            var label = new TextBlock();
            grid.Children.Add(label);
            Grid.SetColumn(label, 1);
            label.Bind(TextBlock.TextProperty, new Binding(nameof(MatchStatComparisonRowViewModel.Label)));
            label.Classes.Add("caption");
            label.HorizontalAlignment = HorizontalAlignment.Center;
            label.VerticalAlignment = VerticalAlignment.Center;

            var awayValue = new TextBlock();
            grid.Children.Add(awayValue);
            Grid.SetColumn(awayValue, 2);
            awayValue.Bind(TextBlock.TextProperty, new Binding(nameof(MatchStatComparisonRowViewModel.AwayValue)));
            awayValue.FontWeight = FontWeight.Bold;
            awayValue.FontSize = 13;
            awayValue.HorizontalAlignment = HorizontalAlignment.Right;

            return grid;
        }

        /// <summary>
        /// An empty StackPanel with the same 6-unit Template-priority spacing as the other list
        /// panels.
        /// </summary>
        private static StackPanel CreateExtraListPanel()
        {
            var panel = new StackPanel();
            panel.SetValue(StackPanel.SpacingProperty, 6d, BindingPriority.Template);
            return panel;
        }
    }
}
