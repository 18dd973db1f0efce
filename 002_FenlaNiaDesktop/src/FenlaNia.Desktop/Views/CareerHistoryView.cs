/*
 * Builds the career-history screen entirely in code: a scrolling, width-capped column holding a
 * title and a five-tab TabControl for seasons, champions, trophy room, clubs and players. Populate
 * registers a shared trophy-row template and then calls one builder per tab, handing each either
 * the service provider, the shared template, or both. Every builder returns a TabItem whose
 * controls bind by name to properties of the view's inherited DataContext, so list contents,
 * empty-state hints and selection state come from the view model. Row visuals for the other lists
 * come from the generic Template helper, which invokes an ItemTemplates factory with the service
 * provider each time a row control is needed.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.Views
{
    public partial class CareerHistoryView : UserControl
    {
        /// <summary>
        /// Assembles the whole visual tree and assigns it to view.Content. The resource must be
        /// registered before FindResource runs, and FindResource must run before the tab builders,
        /// because three of them receive the resolved template as an argument rather than looking
        /// it up themselves.
        /// </summary>
        private static void Populate(IServiceProvider serviceProvider, CareerHistoryView view)
        {
            ((ResourceDictionary)view.Resources).AddDeferred("TrophyRow", ItemTemplates.TrophyRow);
            // The deferred entry is resolved here, so this one instance is reused as the item
            // template for the champions list, the trophy list and the club-titles list. The
            // explicit cast yields null only if no resource is found; a resource that exists but
            // is not an IDataTemplate throws an InvalidCastException at this point instead of
            // failing later.
            var trophyRow = (IDataTemplate?)view.FindResource("TrophyRow");

            // Horizontal scrolling is disabled, so the content gets the viewport's width and
            // wrapping text reflows instead of overflowing sideways; only vertical scrolling
            // appears. The 28-pixel side margins sit outside the StackPanel's 1040-pixel MaxWidth,
            // so on a wide window the tabs never grow past that width.
            view.Content = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = new StackPanel
                {
                    Margin = new Thickness(28, 24, 28, 24),
                    Spacing = 16,
                    MaxWidth = 1040,
                    Children =
                    {
                        new TextBlock { Text = "Histórico da carreira", Classes = { "h1" } },
                        new TabControl
                        {
                            Items =
                            {
                                BuildSeasonsTab(serviceProvider),
                                BuildChampionsTab(trophyRow),
                                BuildTrophyRoomTab(trophyRow),
                                BuildClubsTab(serviceProvider, trophyRow),
                                BuildPlayersTab(serviceProvider),
                            },
                        },
                    },
                },
            };
        }

        /// <summary>
        /// The season selector, the column header row and the standings list all work off the same
        /// DataContext. HasEditions decides whether the hint or the selector and header are shown,
        /// while the standings list has no visibility binding and simply renders whatever Standings
        /// holds, which is nothing when it is empty.
        /// </summary>
        private static TabItem BuildSeasonsTab(IServiceProvider serviceProvider)
        {
            // The ComboBox's SelectedItem binding is two-way by default in Avalonia, so picking an
            // edition writes SelectedEdition back. Any change to Standings that follows must come
            // from the view model reacting to that write.
            return new TabItem
            {
                Header = "Temporadas",
                Content = new StackPanel
                {
                    Spacing = 12,
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        new TextBlock
                        {
                            // The leading "!" in the binding path negates the boolean. This hint
                            // and the selector block below are therefore mutually exclusive: when
                            // HasEditions is false, only this message is visible.
                            Text = "A classificação final fica disponível depois da virada de temporada.",
                            Classes = { "subtitle" },
                            TextWrapping = TextWrapping.Wrap,
                            [!Visual.IsVisibleProperty] = new Binding("!HasEditions"),
                        },
                        new StackPanel
                        {
                            Spacing = 4,
                            [!Visual.IsVisibleProperty] = new Binding("HasEditions"),
                            Children =
                            {
                                new TextBlock { Text = "Temporada e competição", Classes = { "field-label" } },
                                new ComboBox
                                {
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("Editions"),
                                    [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedEdition"),
                                    [AutomationProperties.NameProperty] = "Temporada e competição",
                                    MinWidth = 220,
                                    ItemTemplate = Template<HistoryEdition>(serviceProvider, ItemTemplates.EditionItem),
                                },
                            },
                        },
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("38,*,44,44,44,44,56,54"),
                            ColumnSpacing = 6,
                            Margin = new Thickness(12, 0, 12, 0),
                            [!Visual.IsVisibleProperty] = new Binding("HasEditions"),
                            Children =
                            {
                                new TextBlock { Text = "Pos.", Classes = { "caption" } },
                                new TextBlock { [Grid.ColumnProperty] = 1, Text = "Clube", Classes = { "caption" } },
                                new TextBlock { [Grid.ColumnProperty] = 2, Text = "Jogos", Classes = { "caption" } },
                                new TextBlock { [Grid.ColumnProperty] = 3, Text = "V", Classes = { "caption" }, [ToolTip.TipProperty] = "Vitórias" },
                                new TextBlock { [Grid.ColumnProperty] = 4, Text = "E", Classes = { "caption" }, [ToolTip.TipProperty] = "Empates" },
                                new TextBlock { [Grid.ColumnProperty] = 5, Text = "D", Classes = { "caption" }, [ToolTip.TipProperty] = "Derrotas" },
                                new TextBlock { [Grid.ColumnProperty] = 6, Text = "Saldo", Classes = { "caption" }, [ToolTip.TipProperty] = "Saldo de gols" },
                                new TextBlock { [Grid.ColumnProperty] = 7, Text = "Pontos", Classes = { "caption" } },
                            },
                        },
                        new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Standings"),
                            ItemTemplate = Template<HistoryStanding>(serviceProvider, ItemTemplates.StandingRow),
                        },
                    },
                },
            };
        }

        /// <summary>
        /// Champions are rendered with the shared trophy-row template. The explanatory text is
        /// visible only while HasChampions is false. The list itself is always present, so an empty
        /// Champions collection leaves just the heading and the hint.
        /// </summary>
        private static TabItem BuildChampionsTab(IDataTemplate? trophyRow)
        {
            // With a null trophyRow, as FindResource can return, ItemTemplate is unset and each
            // item falls back to Avalonia's default presentation.
            return new TabItem
            {
                Header = "Campeões",
                Content = new StackPanel
                {
                    Spacing = 12,
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        new TextBlock { Text = "Campeões anteriores", Classes = { "h2" } },
                        new TextBlock
                        {
                            Text = "O primeiro campeão aparece após a final da Copa ou a virada de temporada.",
                            Classes = { "subtitle" },
                            TextWrapping = TextWrapping.Wrap,
                            [!Visual.IsVisibleProperty] = new Binding("!HasChampions"),
                        },
                        new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Champions"),
                            ItemTemplate = trophyRow,
                        },
                    },
                },
            };
        }

        /// <summary>
        /// The trophy room uses the same shared row template as the champions list. Unlike that
        /// tab, its heading is not fixed text: it is bound to TrophyRoomTitle, so the view model
        /// controls the wording.
        /// </summary>
        private static TabItem BuildTrophyRoomTab(IDataTemplate? trophyRow)
        {
            // The empty-state message keys off HasTrophies, not off the Trophies collection. Those
            // two properties must stay consistent in the view model, or the message and a
            // non-empty list can appear together.
            return new TabItem
            {
                Header = "Sala de Troféus",
                Content = new StackPanel
                {
                    Spacing = 12,
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        new TextBlock
                        {
                            // If TrophyRoomTitle is null or the DataContext has no such property,
                            // the heading renders empty but still takes up its row in the panel.
                            [!TextBlock.TextProperty] = new Binding("TrophyRoomTitle"),
                            Classes = { "h2" },
                            TextWrapping = TextWrapping.Wrap,
                        },
                        new TextBlock
                        {
                            Text = "Seu clube ainda não conquistou um título. As taças da Liga e da Copa aparecem aqui.",
                            Classes = { "subtitle" },
                            TextWrapping = TextWrapping.Wrap,
                            [!Visual.IsVisibleProperty] = new Binding("!HasTrophies"),
                        },
                        new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Trophies"),
                            ItemTemplate = trophyRow,
                        },
                    },
                },
            };
        }

        /// <summary>
        /// The clubs tab is a search-then-pick flow. Text typed into the search box is pushed into
        /// ClubSearch, the view model exposes the matching Clubs list, and the chosen club drives a
        /// detail panel of standings, cup runs and titles. The picker is disabled and a "no club
        /// found" notice appears whenever HasClubs is false.
        /// </summary>
        private static TabItem BuildClubsTab(IServiceProvider serviceProvider, IDataTemplate? trophyRow)
        {
            // The detail section is gated only by HasSelectedClub. Its nested bindings such as
            // SelectedClub.Name produce no value while SelectedClub is null, so the panel would
            // show blank headings if HasSelectedClub were true without a selection.
            return new TabItem
            {
                Header = "Clubes",
                Content = new StackPanel
                {
                    Spacing = 10,
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        new Grid
                        {
                            // There are two equal star columns under a 640-pixel cap with 12
                            // pixels of spacing. When the cap applies, each column is (640 − 12) /
                            // 2 = 314 pixels wide, which leaves room for the 235-pixel search box
                            // and the picker's 235-pixel minimum. Left alignment keeps the pair at
                            // the panel's edge rather than centred.
                            ColumnDefinitions = new ColumnDefinitions("*,*"),
                            ColumnSpacing = 12,
                            MaxWidth = 640,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            Children =
                            {
                                new StackPanel
                                {
                                    // TextBox.Text binds two-way by default. Each edit therefore
                                    // updates ClubSearch, and that update is what changes Clubs
                                    // and HasClubs for the controls next to it.
                                    Spacing = 4,
                                    Children =
                                    {
                                        new TextBlock { Text = "Buscar clube", Classes = { "field-label" } },
                                        new TextBox
                                        {
                                            Width = 235,
                                            [!TextBox.TextProperty] = new Binding("ClubSearch"),
                                            PlaceholderText = "Nome do clube",
                                            [AutomationProperties.NameProperty] = "Buscar clube",
                                        },
                                    },
                                },
                                new StackPanel
                                {
                                    [Grid.ColumnProperty] = 1,
                                    Spacing = 4,
                                    Children =
                                    {
                                        new TextBlock { Text = "Clube", Classes = { "field-label" } },
                                        new ComboBox
                                        {
                                            [!ItemsControl.ItemsSourceProperty] = new Binding("Clubs"),
                                            [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedClub"),
                                            [!InputElement.IsEnabledProperty] = new Binding("HasClubs"),
                                            MinWidth = 235,
                                            MaxDropDownHeight = 300,
                                            [AutomationProperties.NameProperty] = "Clube para consultar",
                                            PlaceholderText = "Selecione um clube",
                                            ItemTemplate = Template<HistoryClub>(serviceProvider, ItemTemplates.ClubItem),
                                        },
                                    },
                                },
                            },
                        },
                        new TextBlock
                        {
                            Text = "Nenhum clube encontrado. Tente outro nome.",
                            Classes = { "subtitle" },
                            [!Visual.IsVisibleProperty] = new Binding("!HasClubs"),
                            [AutomationProperties.LiveSettingProperty] = AutomationLiveSetting.Polite,
                        },
                        new StackPanel
                        {
                            Spacing = 6,
                            [!Visual.IsVisibleProperty] = new Binding("HasSelectedClub"),
                            Children =
                            {
                                new TextBlock
                                {
                                    // The club name, the optional status line and the three lists
                                    // all read from the DataContext rather than from the selected
                                    // item. ClubHistoryStatus is hidden by
                                    // StringConverters.IsNotNullOrEmpty whenever it is null or an
                                    // empty string, so an empty status leaves no gap in the
                                    // layout.
                                    [!TextBlock.TextProperty] = new Binding("SelectedClub.Name"),
                                    Classes = { "h2" },
                                    TextWrapping = TextWrapping.Wrap,
                                },
                                new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("ClubHistoryStatus"),
                                    Classes = { "subtitle" },
                                    TextWrapping = TextWrapping.Wrap,
                                    [!Visual.IsVisibleProperty] = new Binding("ClubHistoryStatus") { Converter = StringConverters.IsNotNullOrEmpty },
                                },
                                new ItemsControl
                                {
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("ClubStandings"),
                                    ItemTemplate = Template<HistoryStanding>(serviceProvider, ItemTemplates.ClubStandingRow),
                                },
                                new ItemsControl
                                {
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("CupRuns"),
                                    ItemTemplate = Template<HistoryCupRun>(serviceProvider, ItemTemplates.CupRunRow),
                                },
                                new TextBlock
                                {
                                    Text = "Títulos",
                                    Classes = { "h3" },
                                    [!Visual.IsVisibleProperty] = new Binding("HasClubTitles"),
                                },
                                new ItemsControl
                                {
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("ClubTitles"),
                                    ItemTemplate = trophyRow,
                                },
                            },
                        },
                    },
                },
            };
        }

        /// <summary>
        /// The players tab mirrors the clubs tab. PlayerSearch filters Players, SelectedPlayer
        /// drives a detail panel with per-competition performance and transfers, and each of those
        /// two lists has its own empty-state line controlled by a Has* flag. PlayerSearchStatus is
        /// shown whatever the search result, acting as a running caption.
        /// </summary>
        private static TabItem BuildPlayersTab(IServiceProvider serviceProvider)
        {
            // That caption is a polite live region, so screen readers announce changes to
            // PlayerSearchStatus without interrupting the user. The clubs tab's "no club found"
            // line uses the same setting.
            return new TabItem
            {
                Header = "Jogadores",
                Content = new StackPanel
                {
                    Spacing = 10,
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        new Grid
                        {
                            // The search field gets a fixed 200-pixel column and the stretching
                            // picker takes the star column. When the 640-pixel cap applies, that
                            // gives the picker 640 − 200 − 12 = 428 pixels. Unlike the clubs grid,
                            // no left alignment is set here.
                            ColumnDefinitions = new ColumnDefinitions("200,*"),
                            ColumnSpacing = 12,
                            MaxWidth = 640,
                            Children =
                            {
                                new StackPanel
                                {
                                    // The player search box has no fixed width, so it fills its
                                    // 200-pixel column. The clubs search box, by contrast, is
                                    // pinned to 235 pixels.
                                    Spacing = 4,
                                    Children =
                                    {
                                        new TextBlock { Text = "Buscar jogador", Classes = { "field-label" } },
                                        new TextBox
                                        {
                                            [!TextBox.TextProperty] = new Binding("PlayerSearch"),
                                            PlaceholderText = "Nome do jogador",
                                            [AutomationProperties.NameProperty] = "Buscar jogador",
                                        },
                                    },
                                },
                                new StackPanel
                                {
                                    [Grid.ColumnProperty] = 1,
                                    Spacing = 4,
                                    Children =
                                    {
                                        new TextBlock { Text = "Jogador", Classes = { "field-label" } },
                                        new ComboBox
                                        {
                                            [!ItemsControl.ItemsSourceProperty] = new Binding("Players"),
                                            [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedPlayer"),
                                            [!InputElement.IsEnabledProperty] = new Binding("HasPlayers"),
                                            MaxDropDownHeight = 300,
                                            HorizontalAlignment = HorizontalAlignment.Stretch,
                                            [AutomationProperties.NameProperty] = "Jogador para consultar",
                                            PlaceholderText = "Selecione um jogador",
                                            ItemTemplate = Template<HistoryPlayer>(serviceProvider, ItemTemplates.PlayerItem),
                                        },
                                    },
                                },
                            },
                        },
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("PlayerSearchStatus"),
                            Classes = { "caption" },
                            [AutomationProperties.LiveSettingProperty] = AutomationLiveSetting.Polite,
                        },
                        new StackPanel
                        {
                            Spacing = 10,
                            [!Visual.IsVisibleProperty] = new Binding("HasSelectedPlayer"),
                            Children =
                            {
                                new TextBlock
                                {
                                    // Name and Status are read through SelectedPlayer, so the
                                    // selected item itself must expose both. They render blank
                                    // when SelectedPlayer is null, but the whole panel is hidden
                                    // in that case by the HasSelectedPlayer binding above.
                                    [!TextBlock.TextProperty] = new Binding("SelectedPlayer.Name"),
                                    Classes = { "h2" },
                                    TextWrapping = TextWrapping.Wrap,
                                },
                                new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("SelectedPlayer.Status"),
                                    Classes = { "subtitle" },
                                    TextWrapping = TextWrapping.Wrap,
                                },
                                new TextBlock { Text = "Desempenho por competição", Classes = { "h3" } },
                                new TextBlock
                                {
                                    Text = "Nenhuma partida registrada.",
                                    Classes = { "subtitle" },
                                    [!Visual.IsVisibleProperty] = new Binding("!HasPlayerSeasons"),
                                },
                                new ItemsControl
                                {
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("PlayerSeasons"),
                                    ItemTemplate = Template<HistoryPlayerSeason>(serviceProvider, ItemTemplates.PlayerSeasonRow),
                                },
                                new TextBlock { Text = "Transferências", Classes = { "h3" } },
                                new TextBlock
                                {
                                    Text = "Nenhuma transferência registrada.",
                                    Classes = { "subtitle" },
                                    [!Visual.IsVisibleProperty] = new Binding("!HasPlayerTransfers"),
                                },
                                new ItemsControl
                                {
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("PlayerTransfers"),
                                    ItemTemplate = Template<HistoryTransfer>(serviceProvider, ItemTemplates.TransferRow),
                                },
                            },
                        },
                    },
                },
            };
        }

        /// <summary>
        /// Wraps an ItemTemplates factory as a template that matches only items of type T. The
        /// service provider is captured once, when the tab is built, rather than looked up per row.
        /// </summary>
        private static FuncDataTemplate<T> Template<T>(IServiceProvider serviceProvider, Func<IServiceProvider, object> build)
        {
            // Both lambda arguments, the item and the name scope, are ignored. The factory is
            // called afresh for every realized item, so each row gets its own control tree and
            // reads its values through bindings to its DataContext. A factory returning anything
            // other than a Control throws an InvalidCastException when a row is created.
            return new FuncDataTemplate<T>((_, _) => (Control)build(serviceProvider));
        }
    }
}
