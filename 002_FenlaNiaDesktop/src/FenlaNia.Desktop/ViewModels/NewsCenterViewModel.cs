/*
 * Shows a save's news as a list that is rebuilt from a NewsCenterSnapshot whenever the snapshot or
 * any of the three filters changes. The constructor picks the first filter option ("all
 * categories") and then calls Refresh. Refresh stores the snapshot, raises notifications for the
 * header values and rebuilds FilteredNews. The mark-read commands write through
 * CareerSessionService, reload the snapshot for the same save id and then invoke the caller's
 * callback. NewsItemViewModel wraps one headline and fixes its unread state and card brushes when
 * it is created.
 */
using System.Collections.ObjectModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Core;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class NewsCenterViewModel : ObservableObject
{
    private readonly CareerSessionService _sessionService;
    private readonly string _saveId;
    /// <summary>
    /// Invoked after every successful mark-read, once the reloaded snapshot has been applied.
    /// </summary>
    private readonly Action _onNewsReadChanged;
    /// <summary>
    /// Set only through Refresh, and first set by the constructor before any filter hook can run.
    /// </summary>
    private NewsCenterSnapshot _snapshot;

    [ObservableProperty]
    private NewsCategoryFilterOption _selectedCategoryFilter;

    [ObservableProperty]
    private bool _onlyUnread;

    [ObservableProperty]
    private bool _onlyPlayerClub;

    public ObservableCollection<NewsItemViewModel> FilteredNews { get; } = [];

    public NewsCenterViewModel(
        CareerSessionService sessionService,
        string saveId,
        NewsCenterSnapshot initialSnapshot,
        Action onNewsReadChanged)
    {
        _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
        _saveId = saveId;
        _onNewsReadChanged = onNewsReadChanged ?? throw new ArgumentNullException(nameof(onNewsReadChanged));
        CategoryFilterOptions =
        [
            new NewsCategoryFilterOption(null, "Todas categorias"),
            new NewsCategoryFilterOption(NewsCategory.MatchResult, "Resultado"),
            new NewsCategoryFilterOption(NewsCategory.Derby, "Clássico"),
            new NewsCategoryFilterOption(NewsCategory.Transfer, "Mercado"),
            new NewsCategoryFilterOption(NewsCategory.Finance, "Finanças"),
            new NewsCategoryFilterOption(NewsCategory.Injury, "Departamento Médico"),
            new NewsCategoryFilterOption(NewsCategory.Milestone, "Marca Histórica"),
            new NewsCategoryFilterOption(NewsCategory.Title, "Título"),
            new NewsCategoryFilterOption(NewsCategory.General, "Liga")
        ];
        // Assigned to the backing field rather than the generated property, so
        // OnSelectedCategoryFilterChanged does not fire and rebuild the list before Refresh has
        // set _snapshot.
        _selectedCategoryFilter = CategoryFilterOptions[0];
        Refresh(initialSnapshot);
    }

    public IReadOnlyList<NewsCategoryFilterOption> CategoryFilterOptions { get; }

    /// <summary>
    /// The cup wording is used only when the current round is a cup round and the stage label is
    /// not blank. Otherwise the round counter is used, e.g. round 5 of 38 with 3 unread gives "...
    /// • Rodada 5/38 • 3 não lida(s)".
    /// </summary>
    public string HeaderSubtitle =>
        _snapshot.IsCurrentRoundCup && !string.IsNullOrWhiteSpace(_snapshot.CurrentCupStageLabel)
            ? $"Temporada {_snapshot.SeasonYearLabel} \u2022 Copa \u2022 {_snapshot.CurrentCupStageLabel} \u2022 {_snapshot.UnreadCount} não lida(s)"
            : $"Temporada {_snapshot.SeasonYearLabel} \u2022 Rodada {_snapshot.CurrentRound}/{_snapshot.TotalRounds} \u2022 {_snapshot.UnreadCount} não lida(s)";

    public int UnreadCount => _snapshot.UnreadCount;

    public bool HasUnreadNews => _snapshot.UnreadCount > 0;

    /// <summary>
    /// Derived from FilteredNews, so RebuildNews raises change notifications for this and for
    /// FilteredCountLabel itself. Adding items to the collection does not notify these properties.
    /// </summary>
    public bool HasNoNews => FilteredNews.Count == 0;

    public string FilteredCountLabel => $"{FilteredNews.Count} notícia(s)";

    public void Refresh(NewsCenterSnapshot snapshot)
    {
        // The snapshot must be replaced before the notifications fire, because each notified
        // property reads _snapshot.
        _snapshot = snapshot ?? throw new ArgumentNullException(nameof(snapshot));
        OnPropertyChanged(nameof(HeaderSubtitle));
        OnPropertyChanged(nameof(UnreadCount));
        OnPropertyChanged(nameof(HasUnreadNews));
        RebuildNews();
    }

    [RelayCommand]
    private void MarkAsRead(NewsItemViewModel? item)
    {
        // A null parameter or an already read item returns early, so there is no service call and
        // no callback.
        if (item is null || item.IsRead)
            return;

        _sessionService.MarkNewsAsRead(_saveId, item.Id);
        // The whole snapshot is reloaded instead of flipping one item. Each NewsItemViewModel
        // fixes IsUnread and its brushes at construction, so only a rebuild changes their
        // appearance.
        Refresh(_sessionService.LoadNewsCenter(_saveId));
        _onNewsReadChanged();
    }

    [RelayCommand]
    private void MarkAllAsRead()
    {
        // Uses the unread count of the current snapshot; when it is zero, the service is not
        // called and the callback does not run.
        if (!HasUnreadNews)
            return;

        _sessionService.MarkAllNewsAsRead(_saveId);
        Refresh(_sessionService.LoadNewsCenter(_saveId));
        _onNewsReadChanged();
    }

    [RelayCommand]
    private void ClearFilters()
    {
        // Each generated setter runs its change hook only when the value actually differs. That
        // gives up to three rebuilds, or none if the filters were already at their defaults.
        SelectedCategoryFilter = CategoryFilterOptions[0];
        OnlyUnread = false;
        OnlyPlayerClub = false;
    }

    partial void OnSelectedCategoryFilterChanged(NewsCategoryFilterOption value) => RebuildNews();

    partial void OnOnlyUnreadChanged(bool value) => RebuildNews();

    partial void OnOnlyPlayerClubChanged(bool value) => RebuildNews();

    /// <summary>
    /// The three filters combine with AND, and matching items are kept in snapshot order. Example:
    /// with the Mercado category and OnlyUnread on, a transfer item that is already read is skipped
    /// at the unread check, and an unread finance item is skipped at the category check.
    /// </summary>
    private void RebuildNews()
    {
        FilteredNews.Clear();
        if (_snapshot is null)
            return;

        // Yields null both when no option is selected and for the "Todas categorias" option, and
        // null disables the category check.
        var category = SelectedCategoryFilter?.Category;
        foreach (var item in _snapshot.Items)
        {
            if (category is not null && item.Category != category.Value)
                continue;

            if (OnlyUnread && item.IsRead)
                continue;

            if (OnlyPlayerClub && !item.IsPlayerRelated)
                continue;

            FilteredNews.Add(new NewsItemViewModel(item));
        }

        // Raised once after the loop rather than for each item.
        OnPropertyChanged(nameof(HasNoNews));
        OnPropertyChanged(nameof(FilteredCountLabel));
    }
}

/// <summary>
/// Read-only wrapper around one headline snapshot that the news list binds to.
/// </summary>
public sealed class NewsItemViewModel(NewsHeadlineSnapshot snapshot)
{
    public NewsHeadlineSnapshot Snapshot { get; } = snapshot;
    public int Id => Snapshot.Id;
    /// <summary>
    /// Falls back to "R" plus the round number when no badge label exists, e.g. round 7 gives "R7".
    /// </summary>
    public string RoundBadge { get; } = snapshot.RoundBadgeLabel ?? $"R{snapshot.RoundNumber}";
    public string CategoryLabel => Snapshot.CategoryLabel;
    public string Headline => Snapshot.Headline;
    public string Body => Snapshot.Body;
    public bool IsRead => Snapshot.IsRead;
    /// <summary>
    /// Computed once from the snapshot at construction, unlike IsRead, which reads through Snapshot
    /// on each access.
    /// </summary>
    public bool IsUnread { get; } = !snapshot.IsRead;
    public bool IsPlayerRelated => Snapshot.IsPlayerRelated;
    /// <summary>
    /// The read state chooses the background and the border pair, and both brushes are created once
    /// per item.
    /// </summary>
    public IBrush CardBackgroundBrush { get; } = snapshot.IsRead
        ? new SolidColorBrush(Color.Parse("#11192B"))
        : new SolidColorBrush(Color.Parse("#172238"));
    public IBrush CardBorderBrush { get; } = snapshot.IsRead
        ? new SolidColorBrush(Color.Parse("#263552"))
        : new SolidColorBrush(Color.Parse("#38BDF8"));
}
