/*
 * Template factories for the career history view, kept as static fields. TrophyRow yields a data
 * template that produces a new trophy card for each HistoryTrophy item. The other fields are
 * factories that build one control each time they are called.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.Views;

public partial class CareerHistoryView
{
    /// <summary>The row and item templates Populate lays out (the trophy card of CareerHistoryView.axaml, the rows of the other pieces).</summary>
    private static class ItemTemplates
    {
        /// <summary>
        /// Unlike the other fields, this factory returns a whole data template; each item it
        /// renders gets a fresh card from BuildTrophyRow.
        /// </summary>
        public static readonly Func<IServiceProvider?, object?> TrophyRow = _ => new FuncDataTemplate<HistoryTrophy>((_, _) => BuildTrophyRow());
        /// <summary>
        /// EditionItem and ClubItem are single text blocks bound to the item's Label or Name;
        /// StandingRow delegates to BuildStandingRow.
        /// </summary>
        public static readonly Func<IServiceProvider, object> EditionItem = _ => BindText(new TextBlock(), nameof(HistoryEdition.Label));
        public static readonly Func<IServiceProvider, object> StandingRow = _ => BuildStandingRow();
        public static readonly Func<IServiceProvider, object> ClubItem = _ => BindText(new TextBlock(), nameof(HistoryClub.Name));
        public static readonly Func<IServiceProvider, object> ClubStandingRow = v.Build_6;
        public static readonly Func<IServiceProvider, object> CupRunRow = v.Build_7;
        public static readonly Func<IServiceProvider, object> PlayerItem = v.Build_8;
        public static readonly Func<IServiceProvider, object> PlayerSeasonRow = v.Build_9;
        public static readonly Func<IServiceProvider, object> TransferRow = v.Build_10;

        /// <summary>
        /// The year takes its colour from the AccentGoldBrush resource through a resource
        /// observable, so it follows that resource rather than a fixed brush. The grid gives the
        /// year a fixed 72 units and splits the rest equally between club and title, which both
        /// wrap. The bottom margin of 6 spaces out stacked cards.
        /// </summary>
        private static Control BuildTrophyRow()
        {
            var year = BindText(new TextBlock(), nameof(HistoryTrophy.Year));
            year.Bind(TextBlock.ForegroundProperty, year.GetResourceObservable("AccentGoldBrush"));
            var club = Cell(nameof(HistoryTrophy.ClubName), 1);
            club.TextWrapping = TextWrapping.Wrap;
            var title = Cell(nameof(HistoryTrophy.Title), 2);
            title.FontWeight = FontWeight.SemiBold;
            title.TextWrapping = TextWrapping.Wrap;
            return new Border
            {
                Classes = { "card" },
                Margin = new Thickness(0, 0, 0, 6),
                Padding = new Thickness(14, 10),
                Child = new Grid { ColumnDefinitions = new ColumnDefinitions("72,*,*"), ColumnSpacing = 12, Children = { year, club, title } },
            };
        }
    }
}
