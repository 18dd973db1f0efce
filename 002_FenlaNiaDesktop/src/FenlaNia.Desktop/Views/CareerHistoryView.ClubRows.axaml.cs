/*
 * Builds, in code, the row controls for career history lists: a card row for a league standing, a
 * card row for a cup run and a plain text block for a player name. Each Build method returns a new
 * control tree on every call. Its text blocks take their values by binding to properties of
 * whatever data context the control is given, so one method can serve every item. Both card rows
 * share the card class, margin, padding, 12-pixel column spacing and a 72-pixel year column, so
 * their years line up.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.Views;

public partial class CareerHistoryView : UserControl
{
    private static partial class v
    {
        /// <summary>
        /// The standing row has four columns: 72 pixels for the year, a star column that takes the
        /// remaining width for the competition, then fixed 110- and 100-pixel columns for position
        /// and points. Only the competition wraps, so a long name makes the row taller instead of
        /// pushing the fixed columns aside.
        /// </summary>
        public static object Build_6(IServiceProvider? param = null) => new Border
        {
            Classes = { "card" },
            Margin = new global::Avalonia.Thickness(0, 0, 0, 6),
            Padding = new global::Avalonia.Thickness(14, 10),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    { new ColumnDefinition(new global::Avalonia.Controls.GridLength(72, global::Avalonia.Controls.GridUnitType.Pixel)) },
                    { new ColumnDefinition(new global::Avalonia.Controls.GridLength(1, global::Avalonia.Controls.GridUnitType.Star)) },
                    { new ColumnDefinition(new global::Avalonia.Controls.GridLength(110, global::Avalonia.Controls.GridUnitType.Pixel)) },
                    { new ColumnDefinition(new global::Avalonia.Controls.GridLength(100, global::Avalonia.Controls.GridUnitType.Pixel)) }
                },
                ColumnSpacing = 12,
                Children =
                {
                    new TextBlock
                    {
                        // No Grid.Column is set here, so the year falls in column 0. Paths come
                        // from nameof, so renaming a HistoryStanding property also renames the
                        // path. The position and points below add text around the bound value:
                        // Position 3 shows "3º lugar" and Points 45 shows "45 pontos".
                        [!TextBlock.TextProperty] = new Binding(nameof(HistoryStanding.Year))
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 1,
                        [!TextBlock.TextProperty] = new Binding(nameof(HistoryStanding.Competition)),
                        TextWrapping = global::Avalonia.Media.TextWrapping.Wrap
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 2,
                        [!TextBlock.TextProperty] = new Binding(nameof(HistoryStanding.Position)) { StringFormat = "{0}º lugar" }
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 3,
                        [!TextBlock.TextProperty] = new Binding(nameof(HistoryStanding.Points)) { StringFormat = "{0} pontos" }
                    }
                }
            }
        };

        /// <summary>
        /// The cup run row keeps the same card and 72-pixel year column. Competition and stage
        /// split the leftover width equally between two star columns, and the result gets 110
        /// pixels. Competition, stage and result all wrap, so any of them can make the row taller.
        /// </summary>
        public static object Build_7(IServiceProvider? param = null) => new Border
        {
            Classes = { "card" },
            Margin = new global::Avalonia.Thickness(0, 0, 0, 6),
            Padding = new global::Avalonia.Thickness(14, 10),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    { new ColumnDefinition(new global::Avalonia.Controls.GridLength(72, global::Avalonia.Controls.GridUnitType.Pixel)) },
                    { new ColumnDefinition(new global::Avalonia.Controls.GridLength(1, global::Avalonia.Controls.GridUnitType.Star)) },
                    { new ColumnDefinition(new global::Avalonia.Controls.GridLength(1, global::Avalonia.Controls.GridUnitType.Star)) },
                    { new ColumnDefinition(new global::Avalonia.Controls.GridLength(110, global::Avalonia.Controls.GridUnitType.Pixel)) }
                },
                ColumnSpacing = 12,
                Children =
                {
                    new TextBlock
                    {
                        // The year again defaults to column 0. Unlike the standing row, no binding
                        // here has a StringFormat, so stage and result show their bound values
                        // with no added text.
                        [!TextBlock.TextProperty] = new Binding(nameof(HistoryCupRun.Year))
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 1,
                        [!TextBlock.TextProperty] = new Binding(nameof(HistoryCupRun.Competition)),
                        TextWrapping = global::Avalonia.Media.TextWrapping.Wrap
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 2,
                        [!TextBlock.TextProperty] = new Binding(nameof(HistoryCupRun.Stage)),
                        TextWrapping = global::Avalonia.Media.TextWrapping.Wrap
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 3,
                        [!TextBlock.TextProperty] = new Binding(nameof(HistoryCupRun.Result)),
                        TextWrapping = global::Avalonia.Media.TextWrapping.Wrap
                    }
                }
            }
        };

        /// <summary>
        /// The player entry is a single wrapping text block bound to Name, with no card or grid
        /// around it.
        /// </summary>
        public static object Build_8(IServiceProvider? param = null) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(nameof(HistoryPlayer.Name)),
            TextWrapping = global::Avalonia.Media.TextWrapping.Wrap
        };
    }
}
