/*
 * Builds, in code, the control tree of one team card for the pre-match screen and returns its
 * outer Border. Every shown value arrives through a binding path on whatever DataContext the card
 * inherits, so the tree never touches a view model directly. Theme brushes come through
 * BindResource, and three texts use one fixed literal colour instead. Item panels and item
 * templates for the recent-form, starters, pitch-slot and bench lists are delegated to sibling
 * Build_N factories, which run only when each ItemsControl realises its panel or items, with
 * serviceProvider captured and passed on.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;
#nullable enable
namespace FenlaNia.Desktop.Views;

public partial class PreMatchView : UserControl
{
    private partial class XamlClosure
    {
        /// <summary>
        /// Each call creates a fresh, independent tree; nothing is cached between calls, and the
        /// return type is object, so callers cast it to a control.
        /// </summary>
        public static object Build_1(IServiceProvider serviceProvider)
        {
            var card = new Border();
            card.Classes.Add("card");
            // The border colour is taken per card from CardBorderBrush, while the "card" class
            // leaves the remaining look to styles.
            card.Bind(Border.BorderBrushProperty, new Binding("CardBorderBrush"));
            card.BorderThickness = new Thickness(1.5, 1.5, 1.5, 1.5);
            card.Padding = new Thickness(14, 10, 14, 10);

            var root = new StackPanel { Spacing = 8 };
            card.Child = root;

            // Header: crest, name and badges
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                ColumnSpacing = 10
            };
            root.Children.Add(header);

            var crest = new ClubCrestControl();
            header.Children.Add(crest);
            // Grid.SetColumn is an attached value, so setting it after the crest is already a
            // child still places it in column 0.
            Grid.SetColumn(crest, 0);
            crest.CrestSize = 40;
            crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding("PrimaryColor"));
            crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding("SecondaryColor"));
            crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding("Abbreviation"));
            crest.Bind(ClubCrestControl.CrestFileProperty, new Binding("CrestFile"));
            crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));

            var titleStack = new StackPanel();
            header.Children.Add(titleStack);
            Grid.SetColumn(titleStack, 1);
            titleStack.VerticalAlignment = VerticalAlignment.Center;
            titleStack.Spacing = 2;

            var nameRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            titleStack.Children.Add(nameRow);

            var nameText = new TextBlock();
            nameRow.Children.Add(nameText);
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            nameText.FontSize = 16;
            nameText.FontWeight = FontWeight.Bold;
            // Bound to a resource rather than a fixed brush, so the text follows the brush found
            // in its scope, including later changes.
            BindResource(nameText, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            nameText.TextTrimming = TextTrimming.CharacterEllipsis;

            var ownClubBadge = new Border();
            nameRow.Children.Add(ownClubBadge);
            ownClubBadge.Classes.Add("badge-emerald");
            ownClubBadge.Padding = new Thickness(6, 1, 6, 1);
            // The badge is only shown when IsPlayerClub is true; otherwise it takes no space in
            // the name row.
            ownClubBadge.Bind(Visual.IsVisibleProperty, new Binding("IsPlayerClub"));
            ownClubBadge.Child = new TextBlock
            {
                Text = "SEU CLUBE",
                FontSize = 9,
                FontWeight = FontWeight.Bold,
                Foreground = new ImmutableSolidColorBrush(Color.FromArgb(255, 110, 231, 183))
            };

            var subtitleText = new TextBlock();
            titleStack.Children.Add(subtitleText);
            subtitleText.Bind(TextBlock.TextProperty, new Binding("LeagueLabel"));
            subtitleText.Classes.Add("caption");

            var badgeStack = new StackPanel();
            header.Children.Add(badgeStack);
            Grid.SetColumn(badgeStack, 2);
            badgeStack.HorizontalAlignment = HorizontalAlignment.Right;
            badgeStack.VerticalAlignment = VerticalAlignment.Center;
            badgeStack.Spacing = 3;

            var positionBadge = new Border();
            badgeStack.Children.Add(positionBadge);
            positionBadge.Classes.Add("badge");
            positionBadge.HorizontalAlignment = HorizontalAlignment.Right;
            positionBadge.Padding = new Thickness(8, 2, 8, 2);
            var positionText = new TextBlock();
            positionBadge.Child = positionText;
            positionText.Bind(TextBlock.TextProperty, new Binding("FormationLabel"));
            positionText.FontSize = 10;
            positionText.FontWeight = FontWeight.Bold;
            BindResource(positionText, TextBlock.ForegroundProperty, "TextSecondaryBrush");

            var formScoreBadge = new Border();
            badgeStack.Children.Add(formScoreBadge);
            formScoreBadge.Classes.Add("badge-emerald");
            formScoreBadge.HorizontalAlignment = HorizontalAlignment.Right;
            formScoreBadge.Padding = new Thickness(8, 2, 8, 2);
            var formScoreText = new TextBlock();
            formScoreBadge.Child = formScoreText;
            // This badge's text comes from CompactStandingText, while the badge above it shows
            // FormationLabel.
            formScoreText.Bind(TextBlock.TextProperty, new Binding("CompactStandingText"));
            formScoreText.FontSize = 11;
            formScoreText.FontWeight = FontWeight.Bold;
            formScoreText.Foreground = new ImmutableSolidColorBrush(Color.FromArgb(255, 110, 231, 183));

            // Summary: recent form and average strength
            var summary = new Border();
            root.Children.Add(summary);
            BindResource(summary, Border.BackgroundProperty, "BgSurfaceBrush");
            BindResource(summary, Border.BorderBrushProperty, "BorderSubtleBrush");
            summary.BorderThickness = new Thickness(1, 1, 1, 1);
            summary.CornerRadius = new CornerRadius(8, 8, 8, 8);
            summary.Padding = new Thickness(10, 8, 10, 8);

            var summaryGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                ColumnSpacing = 12
            };
            summary.Child = summaryGrid;

            var formStack = new StackPanel();
            summaryGrid.Children.Add(formStack);
            Grid.SetColumn(formStack, 0);
            formStack.Spacing = 4;
            formStack.VerticalAlignment = VerticalAlignment.Center;

            var formCaption = new TextBlock { Text = "Últimos 5 jogos" };
            formStack.Children.Add(formCaption);
            formCaption.Classes.Add("caption");
            formCaption.FontWeight = FontWeight.SemiBold;

            var formItems = new ItemsControl();
            formStack.Children.Add(formItems);
            formItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("RecentForm"));
            // The list and the debut caption are driven by two separate flags, HasRecentForm and
            // HasNoRecentForm; the card never derives one from the other, so both show or both
            // hide if the view model sets them equal.
            formItems.Bind(Visual.IsVisibleProperty, new Binding("HasRecentForm"));
            // The ItemsControl invokes this lambda when it needs its panel, and the object from
            // Build_2 is cast to Panel, so any other type throws InvalidCastException at that
            // point.
            formItems.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)Build_2(serviceProvider));
            // Only items of type PreMatchFormBadgeViewModel match this template; both lambda
            // arguments are ignored, and the built control gets the item as its DataContext, so
            // bindings inside Build_3 resolve per badge.
            formItems.ItemTemplate = new FuncDataTemplate<PreMatchFormBadgeViewModel>((_, _) => (Control)Build_3(serviceProvider));

            var debutText = new TextBlock { Text = "Estreia na temporada" };
            formStack.Children.Add(debutText);
            debutText.Classes.Add("caption");
            debutText.Bind(Visual.IsVisibleProperty, new Binding("HasNoRecentForm"));

            var strengthStack = new StackPanel();
            summaryGrid.Children.Add(strengthStack);
            Grid.SetColumn(strengthStack, 1);
            strengthStack.HorizontalAlignment = HorizontalAlignment.Right;
            strengthStack.VerticalAlignment = VerticalAlignment.Center;
            strengthStack.Spacing = 3;

            var averageRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            strengthStack.Children.Add(averageRow);

            var averageLabel = new TextBlock { Text = "Força média:" };
            averageRow.Children.Add(averageLabel);
            averageLabel.Classes.Add("caption");
            averageLabel.VerticalAlignment = VerticalAlignment.Center;

            var averageValue = new TextBlock();
            averageRow.Children.Add(averageValue);
            averageValue.Bind(TextBlock.TextProperty, new Binding("AverageOverallText"));
            averageValue.FontSize = 15;
            averageValue.FontWeight = FontWeight.Black;
            averageValue.Foreground = new ImmutableSolidColorBrush(Color.FromArgb(255, 110, 231, 183));
            averageValue.VerticalAlignment = VerticalAlignment.Center;

            var sectorRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            strengthStack.Children.Add(sectorRow);
            // The label already ends with a space and CreateSectorText adds another, so a
            // DefenseStrength of 78 renders as "DEF  78".
            sectorRow.Children.Add(CreateSectorText("DEF ", "DefenseStrength"));
            sectorRow.Children.Add(CreateSectorText("MEI ", "MidfieldStrength"));
            sectorRow.Children.Add(CreateSectorText("ATA ", "AttackStrength"));

            // Team content: starters list and pitch
            var teamContent = new Grid();
            root.Children.Add(teamContent);
            teamContent.Classes.Add("team-content");
            // These classes are toggled whenever UseSideBySideLayout or IsHome change. Neither
            // pane sets Grid.Row or Grid.Column in this method, so unless a style matching these
            // classes places them, both panes sit in the first cell of the 2×2 grid.
            teamContent.BindClass("sideBySide", new Binding("UseSideBySideLayout"), null!);
            teamContent.BindClass("home", new Binding("IsHome"), null!);
            teamContent.ColumnDefinitions = new ColumnDefinitions("*,*");
            teamContent.RowDefinitions = new RowDefinitions("Auto,Auto");

            var startersPane = new StackPanel();
            teamContent.Children.Add(startersPane);
            startersPane.Classes.Add("starters-pane");
            startersPane.Spacing = 5;

            // The count in this caption is fixed text and is not derived from the Starters
            // collection.
            var startersLabel = new TextBlock { Text = "Titulares (11)" };
            startersPane.Children.Add(startersLabel);
            startersLabel.Classes.Add("field-label");
            startersLabel.Margin = new Thickness(0, 0, 0, 0);

            var starterItems = new ItemsControl();
            startersPane.Children.Add(starterItems);
            starterItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("Starters"));
            starterItems.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)Build_4(serviceProvider));
            starterItems.ItemTemplate = new FuncDataTemplate<PreMatchLineupRowViewModel>((_, _) => (Control)Build_5(serviceProvider));

            var pitchPane = new StackPanel();
            teamContent.Children.Add(pitchPane);
            pitchPane.Classes.Add("pitch-pane");
            pitchPane.Spacing = 5;

            // Uniform scaling keeps the 520×560 pitch's aspect ratio; with MaxHeight 380 the scale
            // is at most 380/560 ≈ 0.68, giving a width of about 353.
            var pitchViewbox = new Viewbox
            {
                Stretch = Stretch.Uniform,
                MaxHeight = 380,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            pitchPane.Children.Add(pitchViewbox);

            var pitch = new Grid { Width = 520, Height = 560 };
            pitchViewbox.Child = pitch;

            // Added before slotItems, so with equal ZIndex the background draws beneath the player
            // slots.
            pitch.Children.Add(new PitchBackgroundControl { Width = 520, Height = 560 });

            var slotItems = new ItemsControl();
            pitch.Children.Add(slotItems);
            slotItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("PitchSlots"));
            // Sizing the slot list to the background's exact 520×560 keeps CanvasLeft and
            // CanvasTop in the same coordinate space as the drawn pitch.
            slotItems.Width = 520;
            slotItems.Height = 560;
            // Canvas.Left and Canvas.Top set below only affect layout when the panel arranging the
            // containers is a Canvas; that panel comes from Build_6.
            slotItems.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)Build_6(serviceProvider));

            // The setters target each item container rather than the templated content, because
            // the items panel positions its direct children, which are those containers. The
            // setter bindings resolve against each container's DataContext, which is its slot view
            // model.
            var slotStyle = new Style(x => x.OfType<ItemsControl>().Child().OfType<ContentPresenter>());
            slotStyle.Setters.Add(new Setter(Canvas.LeftProperty, new Binding("CanvasLeft")));
            slotStyle.Setters.Add(new Setter(Canvas.TopProperty, new Binding("CanvasTop")));
            slotItems.Styles.Add(slotStyle);

            slotItems.ItemTemplate = new FuncDataTemplate<PreMatchPitchSlotViewModel>((_, _) => (Control)Build_7(serviceProvider));

            // Bench
            var benchStack = new StackPanel { Spacing = 5 };
            root.Children.Add(benchStack);
            // When HasBench is false, the caption and the bench list are hidden together.
            benchStack.Bind(Visual.IsVisibleProperty, new Binding("HasBench"));

            var benchLabel = new TextBlock { Text = "Banco de Reservas" };
            benchStack.Children.Add(benchLabel);
            benchLabel.Classes.Add("field-label");
            benchLabel.Margin = new Thickness(0, 0, 0, 0);

            var benchItems = new ItemsControl();
            benchStack.Children.Add(benchItems);
            benchItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("Bench"));
            benchItems.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)Build_8(serviceProvider));
            benchItems.ItemTemplate = new FuncDataTemplate<PreMatchLineupRowViewModel>((_, _) => (Control)Build_9(serviceProvider));

            // The returned card still has no DataContext; all of the bindings above resolve once
            // it inherits one.
            return card;
        }

        /// <summary>
        /// Builds a TextBlock of three inlines: a label run, a literal space and a bold run bound
        /// to valuePath. The block's TextSecondaryBrush is inherited by the space and value run,
        /// while the label run overrides it with TextMutedBrush.
        /// </summary>
        private static TextBlock CreateSectorText(string label, string valuePath)
        {
            var text = new TextBlock { FontSize = 11 };
            BindResource(text, TextBlock.ForegroundProperty, "TextSecondaryBrush");

            var inlines = text.Inlines!;

            var labelRun = new Run(label);
            BindResource(labelRun, TextElement.ForegroundProperty, "TextMutedBrush");
            inlines.Add(labelRun);

            // This inline is what adds the second space after label strings that already end with
            // one.
            inlines.Add(" ");

            var valueRun = new Run();
            // Bound on the Run itself, so the value updates without rebuilding the inline
            // collection.
            valueRun.Bind(Run.TextProperty, new Binding(valuePath));
            valueRun.FontWeight = FontWeight.Bold;
            inlines.Add(valueRun);

            return text;
        }

        /// <summary>
        /// Accepts any StyledElement, which lets it serve Runs as well as controls.
        /// </summary>
        private static void BindResource(StyledElement target, AvaloniaProperty property, string key)
        {
            // GetResourceObservable looks the key up from the target outward through its resource
            // scopes and pushes a new value when the resources in scope change, such as when the
            // element joins the tree or the theme changes.
            target.Bind(property, target.GetResourceObservable(key));
        }
    }
}
