/*
 * Builds the club inspection screen in code and binds every changing value by property-path string
 * to the view's DataContext. InitializeComponent wraps a header card and a two-column body in a
 * vertically scrolling stack, then layers a player-detail modal above it. The body has a squad
 * card with position filter chips and a player list, and a lineup card that places slots over a
 * pitch background. Item panels and item templates come from separate builder methods. Each item's
 * bindings resolve against that item's view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class ClubInspectionView : UserControl
{
    /// <summary>
    /// Static so every emerald badge and label shares one immutable brush instance. The leading FF
    /// of the packed ARGB value makes it fully opaque.
    /// </summary>
    private static readonly IBrush EmeraldTextBrush = new ImmutableSolidColorBrush(0xFF6EE7B7);

    /// <summary>
    /// The root Panel puts the scroll viewer and the modal layer in the same cell. The later child
    /// draws on top, so the modal covers the page whenever HasSelectedPlayerDetail is true. The
    /// modal's DataContext is the SelectedPlayerDetail object rather than the page's view model.
    /// The name scope is attached and completed only after the tree is built, and Complete stops
    /// further registrations.
    /// </summary>
    private void InitializeComponent()
    {
        Name = "Root";
        var nameScope = new NameScope();
        nameScope.Register("Root", this);

        var content = new StackPanel
        {
            Margin = new Thickness(28, 24, 28, 24),
            Spacing = 14,
            MaxWidth = 1040
        };
        content.Children.Add(BuildHeader());
        content.Children.Add(BuildBody());

        var scrollViewer = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = content
        };

        var modalLayer = new Panel();
        modalLayer.Bind(Visual.IsVisibleProperty, new Binding("HasSelectedPlayerDetail"));
        var playerDetailModal = new PlayerDetailModalControl();
        playerDetailModal.Bind(DataContextProperty, new Binding("SelectedPlayerDetail"));
        modalLayer.Children.Add(playerDetailModal);

        var root = new Panel();
        root.Children.Add(scrollViewer);
        root.Children.Add(modalLayer);
        Content = root;

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// The header is a three-column grid ("Auto,*,Auto"). The back button and the badges keep their
    /// natural widths, and the club identity takes whatever width is left.
    /// </summary>
    private Control BuildHeader()
    {
        var backButton = new Button { Content = "← Voltar" };
        backButton.Classes.Add("secondary");
        ToolTip.SetTip(backButton, "Voltar para a Classificação");
        backButton.Bind(Button.CommandProperty, new Binding("BackCommand"));
        Grid.SetColumn(backButton, 0);

        // The crest gets all its drawing inputs from five DataContext properties, so changing any
        // one of them redraws the crest.
        var crest = new ClubCrestControl { CrestSize = 46 };
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding("PrimaryColor"));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding("SecondaryColor"));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding("Abbreviation"));
        crest.Bind(ClubCrestControl.CrestFileProperty, new Binding("CrestFile"));
        crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("PackDirectory"));

        var clubName = new TextBlock();
        clubName.Bind(TextBlock.TextProperty, new Binding("ClubName"));
        clubName.Classes.Add("h1");

        var ownClubBadge = new Border
        {
            Padding = new Thickness(7, 2, 7, 2),
            Child = new TextBlock
            {
                Text = "SEU CLUBE",
                FontSize = 10,
                FontWeight = FontWeight.Bold,
                Foreground = EmeraldTextBrush
            }
        };
        ownClubBadge.Classes.Add("badge-emerald");
        // The badge collapses out of the title row unless IsPlayerClub is true.
        ownClubBadge.Bind(Visual.IsVisibleProperty, new Binding("IsPlayerClub"));

        var titleRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        titleRow.Children.Add(clubName);
        titleRow.Children.Add(ownClubBadge);

        // The subtitle is assembled from inlines so its two bound parts update independently. The
        // plain spaces plus the run's own padded bullet give double spacing. For example, "Liga"
        // and "3º" render as "Liga  •  3º".
        var subtitle = new TextBlock();
        subtitle.Classes.Add("subtitle");
        var leagueRun = new Run();
        leagueRun.Bind(Run.TextProperty, new Binding("CompetitionName"));
        subtitle.Inlines!.Add(leagueRun);
        subtitle.Inlines.Add(" ");
        subtitle.Inlines.Add(new Run { Text = " • " });
        subtitle.Inlines.Add(" ");
        var standingRun = new Run();
        standingRun.Bind(Run.TextProperty, new Binding("StandingBadgeText"));
        subtitle.Inlines.Add(standingRun);

        var titleStack = new StackPanel
        {
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center
        };
        titleStack.Children.Add(titleRow);
        titleStack.Children.Add(subtitle);

        var identity = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(identity, 1);
        identity.Children.Add(crest);
        identity.Children.Add(titleStack);

        var ratingBadge = new Border
        {
            VerticalAlignment = VerticalAlignment.Center,
            Child = CreateBoundText("ReputationBadgeText", 12, FontWeight.Bold, EmeraldTextBrush)
        };
        ratingBadge.Classes.Add("badge-emerald");

        // Despite its name, this badge shows StadiumSummaryText. Its colour is looked up once here
        // and is null if the resource can't be found.
        var recordBadge = new Border
        {
            VerticalAlignment = VerticalAlignment.Center,
            Child = CreateBoundText("StadiumSummaryText", 12, FontWeight.SemiBold, FindSecondaryTextBrush())
        };
        recordBadge.Classes.Add("badge");

        var badges = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(badges, 2);
        badges.Children.Add(ratingBadge);
        badges.Children.Add(recordBadge);

        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            ColumnSpacing = 14,
            VerticalAlignment = VerticalAlignment.Center
        };
        headerGrid.Children.Add(backButton);
        headerGrid.Children.Add(identity);
        headerGrid.Children.Add(badges);

        var headerCard = new Border
        {
            Padding = new Thickness(18, 14, 18, 14),
            Child = headerGrid
        };
        headerCard.Classes.Add("card");
        return headerCard;
    }

    /// <summary>
    /// The body splits its width in a 1.05 : 1.15 ratio. Of 2.2 total star units, the squad card
    /// gets about 47.7% and the lineup card about 52.3%. Each card sets its own column inside its
    /// builder.
    /// </summary>
    private Control BuildBody()
    {
        var body = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.05*,1.15*"),
            ColumnSpacing = 16
        };
        body.Children.Add(BuildSquadCard());
        body.Children.Add(BuildLineupCard());
        return body;
    }

    private Control BuildSquadCard()
    {
        var squadTitle = new TextBlock { Text = "Elenco do Clube" };
        squadTitle.Classes.Add("h2");

        var squadSummary = new TextBlock();
        squadSummary.Bind(TextBlock.TextProperty, new Binding("FilteredSquadSubtitle"));
        squadSummary.Classes.Add("caption");

        var titleStack = new StackPanel { Spacing = 2 };
        titleStack.Children.Add(squadTitle);
        titleStack.Children.Add(squadSummary);

        var squadCountBadge = new Border
        {
            VerticalAlignment = VerticalAlignment.Center,
            Child = CreateBoundText("SquadCountBadge", 12, FontWeight.SemiBold, FindSecondaryTextBrush())
        };
        squadCountBadge.Classes.Add("badge");
        Grid.SetColumn(squadCountBadge, 1);

        var titleGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 10
        };
        Grid.SetRow(titleGrid, 0);
        titleGrid.Children.Add(titleStack);
        titleGrid.Children.Add(squadCountBadge);

        // Both template lambdas ignore their arguments and build a fresh chip for each item. Each
        // chip's bindings then resolve against its PositionFilterChipViewModel.
        var positionFilters = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel>(() => BuildPositionFilterPanel()),
            ItemTemplate = new FuncDataTemplate<PositionFilterChipViewModel>((_, _) => BuildPositionFilterChip())
        };
        positionFilters.Bind(ItemsControl.ItemsSourceProperty, new Binding("PositionFilterChips"));
        Grid.SetRow(positionFilters, 1);

        var players = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel>(() => BuildSquadListPanel()),
            ItemTemplate = new FuncDataTemplate<ClubInspectionPlayerItemViewModel>((_, _) => BuildSquadPlayerRow())
        };
        players.Bind(ItemsControl.ItemsSourceProperty, new Binding("FilteredPlayers"));

        // MaxHeight keeps a long squad scrolling inside the card instead of stretching the page.
        // Disabling horizontal scrolling makes the rows wrap or shrink to the card width.
        var playersScroll = new ScrollViewer
        {
            MaxHeight = 560,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = players
        };
        Grid.SetRow(playersScroll, 2);

        // The rows are the title, then the filter chips, then the list, which takes the remaining
        // height.
        var cardGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*"),
            RowSpacing = 10
        };
        cardGrid.Children.Add(titleGrid);
        cardGrid.Children.Add(positionFilters);
        cardGrid.Children.Add(playersScroll);

        var card = new Border
        {
            Padding = new Thickness(16),
            Child = cardGrid
        };
        card.Classes.Add("card");
        Grid.SetColumn(card, 0);
        return card;
    }

    private Control BuildLineupCard()
    {
        var lineupTitle = new TextBlock();
        lineupTitle.Bind(TextBlock.TextProperty, new Binding("TacticsTitle"));
        lineupTitle.Classes.Add("h2");

        var lineupDescription = new TextBlock { TextWrapping = TextWrapping.Wrap };
        lineupDescription.Bind(TextBlock.TextProperty, new Binding("TacticalContextLabel"));
        lineupDescription.Classes.Add("caption");

        var titleStack = new StackPanel { Spacing = 2 };
        titleStack.Children.Add(lineupTitle);
        titleStack.Children.Add(lineupDescription);

        var formationBadge = new Border
        {
            VerticalAlignment = VerticalAlignment.Center,
            Child = CreateBoundText("FormationLabel", 13, FontWeight.Bold, EmeraldTextBrush)
        };
        formationBadge.Classes.Add("badge-emerald");
        Grid.SetColumn(formationBadge, 1);

        var titleGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 10
        };
        titleGrid.Children.Add(titleStack);
        titleGrid.Children.Add(formationBadge);

        var lineupRatingBadge = new Border
        {
            Padding = new Thickness(8, 3, 8, 3),
            Child = CreateBoundText("StyleLabel", 11, FontWeight.SemiBold, FindSecondaryTextBrush())
        };
        lineupRatingBadge.Classes.Add("badge");

        var tacticBadge = new Border
        {
            Padding = new Thickness(8, 3, 8, 3),
            Child = CreateBoundText("PostureLabel", 11, FontWeight.SemiBold, FindSecondaryTextBrush())
        };
        tacticBadge.Classes.Add("badge");
        // The posture badge is shown only while ShowPosture is true. The style badge beside it is
        // always visible.
        tacticBadge.Bind(Visual.IsVisibleProperty, new Binding("ShowPosture"));

        var lineupBadges = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        lineupBadges.Children.Add(lineupRatingBadge);
        lineupBadges.Children.Add(tacticBadge);

        // The slot area has the same fixed 520×560 size as the pitch background, so slot
        // coordinates map directly onto the drawn pitch.
        var pitchSlots = new ItemsControl
        {
            Width = 520,
            Height = 560,
            ItemsPanel = new FuncTemplate<Panel>(() => BuildPitchPanel()),
            ItemTemplate = new FuncDataTemplate<ClubInspectionPitchSlotViewModel>((_, _) => BuildPitchSlot())
        };
        pitchSlots.Bind(ItemsControl.ItemsSourceProperty, new Binding("PitchSlots"));

        // Each slot is wrapped in a ContentPresenter, and that presenter is the direct child of
        // the items panel. Canvas.Left and Canvas.Top are read from direct children, so the
        // position must be set on the presenter and not on the templated slot. The setters bind
        // them to the slot view model's CanvasLeft and CanvasTop.
        var slotPositionStyle = new Style(x => x.OfType<ItemsControl>().Child().OfType<ContentPresenter>());
        slotPositionStyle.Setters.Add(new Setter(Canvas.LeftProperty, new Binding("CanvasLeft")));
        slotPositionStyle.Setters.Add(new Setter(Canvas.TopProperty, new Binding("CanvasTop")));
        pitchSlots.Styles.Add(slotPositionStyle);

        // The background and the slot layer share one grid cell at identical sizes, so the slots
        // sit exactly over the pitch.
        var pitchGrid = new Grid
        {
            Width = 520,
            Height = 560
        };
        pitchGrid.Children.Add(new PitchBackgroundControl { Width = 520, Height = 560 });
        pitchGrid.Children.Add(pitchSlots);

        // Uniform stretch scales the fixed pitch as a whole, which keeps the slot positions
        // proportional. With MaxHeight 520, the 560-high pitch scales by about 0.929, giving a
        // width of about 483.
        var pitchViewbox = new Viewbox
        {
            Stretch = Stretch.Uniform,
            MaxHeight = 520,
            Child = pitchGrid
        };

        var hint = new TextBlock
        {
            Text = "Clique em qualquer atleta da lista ou do campo para ver a ficha completa.",
            HorizontalAlignment = HorizontalAlignment.Center
        };
        hint.Classes.Add("caption");

        var cardStack = new StackPanel { Spacing = 12 };
        cardStack.Children.Add(titleGrid);
        cardStack.Children.Add(lineupBadges);
        cardStack.Children.Add(pitchViewbox);
        cardStack.Children.Add(hint);

        var card = new Border
        {
            Padding = new Thickness(14),
            Child = cardStack
        };
        card.Classes.Add("card");
        Grid.SetColumn(card, 1);
        return card;
    }

    /// <summary>
    /// Applies the font and colour directly and binds only the text, so callers can mix bound text
    /// with fixed styling.
    /// </summary>
    private static TextBlock CreateBoundText(string path, double fontSize, FontWeight fontWeight, IBrush? foreground)
    {
        var text = new TextBlock
        {
            FontSize = fontSize,
            FontWeight = fontWeight,
            Foreground = foreground
        };
        text.Bind(TextBlock.TextProperty, new Binding(path));
        return text;
    }

    /// <summary>
    /// Returns null when there is no running Application, or when the resource is missing or isn't
    /// a brush. The value is read once at call time, so a later change to the resource doesn't
    /// reach controls already built.
    /// </summary>
    private static IBrush? FindSecondaryTextBrush() =>
        Application.Current?.FindResource("TextSecondaryBrush") as IBrush;
}
