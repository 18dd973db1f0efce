/*
 * Builds one row of a championship leaders table as a control tree made in code. A rounded, padded
 * Border holds a nine-column grid: position, team name, a crest with a caption, progress, points,
 * wins, draws, losses and goals. Every value and the row background come from bindings with no
 * explicit source, so they resolve against the data context the returned Border receives or
 * inherits. Each call builds a fresh tree and keeps no state between calls.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenlaNia.Desktop.Controls;

namespace FenlaNia.Desktop.Views;

public partial class ChampionshipView : UserControl
{
    private partial class z
    {
        /// <summary>
        /// Each call returns a separate Border, so no controls are shared between rows; the caller
        /// must give it a data context exposing the bound property names, or those bindings have
        /// nothing to resolve against.
        /// </summary>
        public static object Build_18(IServiceProvider service_)
        {
            var rootInstance_ = new Border
            {
                CornerRadius = new CornerRadius(6d, 6d, 6d, 6d),
                Padding = new Thickness(6d, 6d, 6d, 6d)
            };
            // The row background is read from the bound item, so each row can be tinted on its own
            // rather than by a shared style.
            rootInstance_.Bind(Border.BackgroundProperty, new Binding("LeaderRowBackground"));

            // Every column except column 1 has a fixed width: 32+120+44+4×48+38 = 426 px, so the
            // team name column gets whatever width the row has beyond 426 px.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(32d, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(120d, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(44d, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(48d, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(48d, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(48d, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(48d, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(38d, GridUnitType.Pixel))
                },
                VerticalAlignment = VerticalAlignment.Center
            };
            // Every cell below is added to this grid and given a column index from 0 to 8,
            // matching the order of the nine definitions above.
            rootInstance_.Child = grid;

            var position = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 12d,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(position);
            Grid.SetColumn(position, 0);
            position.Bind(TextBlock.TextProperty, new Binding("Position"));

            var teamName = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                FontSize = 13d,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(teamName);
            Grid.SetColumn(teamName, 1);
            // TeamName is bound here in the star column and again as the caption beside the crest
            // in column 2.
            teamName.Bind(TextBlock.TextProperty, new Binding("TeamName"));

            // This panel fills the 120 px column with the 20 px crest, a 6 px gap and the caption,
            // leaving 94 px for the caption text.
            var teamPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6d,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(teamPanel);
            Grid.SetColumn(teamPanel, 2);

            var crest = new ClubCrestControl
            {
                CrestSize = 20d
            };
            teamPanel.Children.Add(crest);
            // The crest takes its colours, abbreviation, crest file and pack directory from the
            // same item; how it combines them is handled inside ClubCrestControl.
            crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding("TeamPrimaryColor"));
            crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding("TeamSecondaryColor"));
            crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding("TeamAbbreviation"));
            crest.Bind(ClubCrestControl.CrestFileProperty, new Binding("TeamCrestFile"));
            crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("TeamPackDirectory"));

            var crestCaption = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            teamPanel.Children.Add(crestCaption);
            crestCaption.Bind(TextBlock.TextProperty, new Binding("TeamName"));
            // The "caption" class lets styles that target that class set this text's look;
            // progress uses the same class.
            crestCaption.Classes.Add("caption");

            var progress = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(progress);
            Grid.SetColumn(progress, 3);
            progress.Bind(TextBlock.TextProperty, new Binding("ProgressLabel"));
            progress.Classes.Add("caption");

            var points = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 14d,
                Foreground = new ImmutableSolidColorBrush(4285458359u),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(points);
            Grid.SetColumn(points, 4);
            points.Bind(TextBlock.TextProperty, new Binding("Points"));

            var wins = new TextBlock
            {
                FontSize = 12d,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(wins);
            Grid.SetColumn(wins, 5);
            wins.Bind(TextBlock.TextProperty, new Binding("Wins"));
            // GetResourceObservable looks up the key from this control through its ancestors and
            // pushes a new brush whenever the resolved resource changes, such as on a theme
            // switch.
            wins.Bind(TextBlock.ForegroundProperty, wins.GetResourceObservable("TextSecondaryBrush"));

            var draws = new TextBlock
            {
                FontSize = 12d,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(draws);
            Grid.SetColumn(draws, 6);
            draws.Bind(TextBlock.TextProperty, new Binding("Draws"));
            draws.Bind(TextBlock.ForegroundProperty, draws.GetResourceObservable("TextSecondaryBrush"));

            var losses = new TextBlock
            {
                FontSize = 12d,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(losses);
            Grid.SetColumn(losses, 7);
            losses.Bind(TextBlock.TextProperty, new Binding("Losses"));
            losses.Bind(TextBlock.ForegroundProperty, losses.GetResourceObservable("TextSecondaryBrush"));

            var goals = new TextBlock
            {
                FontSize = 12d,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(goals);
            Grid.SetColumn(goals, 8);
            goals.Bind(TextBlock.TextProperty, new Binding("Goals"));
            // Goals use a different resource key from wins, draws and losses, so they can be
            // coloured separately.
            goals.Bind(TextBlock.ForegroundProperty, goals.GetResourceObservable("TextMutedBrush"));

            // The Border is returned as object, and the caller decides where to place it.
            return rootInstance_;
        }
    }
}
