/*
 * Builds, in code, the templates for the season-transition podium list: one panel template that
 * stacks the rows 8 units apart, and one data template that turns each
 * TransitionPodiumItemViewModel into a bordered card. Each card lays out a crest, the club name
 * with a caption, and a position badge across three grid columns. Every value comes from a binding
 * by property name, so the card updates when the item's properties change.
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

public partial class SeasonTransitionView : UserControl
{
    private static FuncTemplate<Panel?> CreateSpacedItemsPanel()
    {
        return new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 8 });
    }

    private static FuncDataTemplate<TransitionPodiumItemViewModel> CreatePodiumItemTemplate()
    {
        // The item argument goes unused; each binding below resolves its path against the card's
        // data context, so the names must match the view model's properties and are not checked
        // when compiling.
        return new FuncDataTemplate<TransitionPodiumItemViewModel>((item, _) =>
        {
            var card = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 8, 12, 8)
            };
            card.Bind(Border.BackgroundProperty, new Binding("RowBackgroundBrush"));
            card.Bind(Border.BorderBrushProperty, new Binding("AccentBorderBrush"));

            // Auto,*,Auto keeps the crest and badge at their natural widths, while the middle text
            // column takes all leftover width.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                ColumnSpacing = 10
            };
            card.Child = grid;

            // With no Grid.SetColumn call, the crest stays in column 0.
            var crest = new ClubCrestControl { CrestSize = 32 };
            crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding("PrimaryColor"));
            crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding("SecondaryColor"));
            crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding("ClubAbbreviation"));
            crest.Bind(ClubCrestControl.CrestFileProperty, new Binding("CrestFile"));
            crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));
            grid.Children.Add(crest);

            var texts = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 1
            };
            Grid.SetColumn(texts, 1);
            grid.Children.Add(texts);

            var name = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.Bold
            };
            name.Bind(TextBlock.TextProperty, new Binding("ClubName"));
            texts.Children.Add(name);

            var caption = new TextBlock();
            caption.Bind(TextBlock.TextProperty, new Binding("CampaignText"));
            // The class lets a style selector for "caption" format this line, since no font is set
            // here.
            caption.Classes.Add("caption");
            texts.Children.Add(caption);

            var badge = new TextBlock
            {
                FontSize = 11,
                FontWeight = FontWeight.Bold,
                Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFFCD34D)),
                VerticalAlignment = VerticalAlignment.Center
            };
            badge.Bind(TextBlock.TextProperty, new Binding("PositionLabel"));
            Grid.SetColumn(badge, 2);
            grid.Children.Add(badge);

            return card;
        });
    }
}
