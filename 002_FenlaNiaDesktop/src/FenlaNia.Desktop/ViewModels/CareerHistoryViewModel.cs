/*
 * Backs a career history screen for one save. Refresh reloads a history index from the session
 * service and rebuilds the editions, champions, the player club's trophies, the filtered club list
 * and the player search results, keeping earlier selections where they still appear. Selection and
 * search changes run the generated partial hooks, which load standings, club history or player
 * history from the session. Until Refresh runs, every list holds an empty array.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class CareerHistoryViewModel : ObservableObject
{
    /// <summary>
    /// Comparer for MatchesSearch with Portuguese culture rules, so a search ignores case and
    /// accents: "joao" finds "João".
    /// </summary>
    private static readonly CompareInfo NameComparer =
        CultureInfo.GetCultureInfo("pt-BR").CompareInfo;

    private readonly CareerSessionService _session;
    private readonly string _saveId;
    private readonly int _playerClubId;
    private readonly string _playerClubName;
    /// <summary>
    /// Starts as an empty index so hooks that read it before the first Refresh see empty lists
    /// rather than null.
    /// </summary>
    private CareerHistoryIndex _index;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasEditions))]
    private IReadOnlyList<HistoryEdition> _editions;

    [ObservableProperty]
    private HistoryEdition? _selectedEdition;

    [ObservableProperty]
    private IReadOnlyList<HistoryStanding> _standings;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChampions))]
    private IReadOnlyList<HistoryTrophy> _champions;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTrophies))]
    private IReadOnlyList<HistoryTrophy> _trophies;

    [ObservableProperty]
    private string _clubSearch;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasClubs))]
    private IReadOnlyList<HistoryClub> _clubs;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedClub))]
    private HistoryClub? _selectedClub;

    [ObservableProperty]
    private IReadOnlyList<HistoryStanding> _clubStandings;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasClubTitles))]
    private IReadOnlyList<HistoryTrophy> _clubTitles;

    [ObservableProperty]
    private IReadOnlyList<HistoryCupRun> _cupRuns;

    [ObservableProperty]
    private string _clubHistoryStatus;

    [ObservableProperty]
    private string _playerSearch;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPlayers))]
    private IReadOnlyList<HistoryPlayer> _players;

    [ObservableProperty]
    private string _playerSearchStatus;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedPlayer))]
    private HistoryPlayer? _selectedPlayer;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPlayerSeasons))]
    private IReadOnlyList<HistoryPlayerSeason> _playerSeasons;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPlayerTransfers))]
    private IReadOnlyList<HistoryTransfer> _playerTransfers;

    public CareerHistoryViewModel(
        CareerSessionService session,
        string saveId,
        int playerClubId,
        string playerClubName)
    {
        _session = session;
        _saveId = saveId;
        _playerClubId = playerClubId;
        _playerClubName = playerClubName;
        _index = new(
            Array.Empty<HistoryEdition>(),
            Array.Empty<HistoryTrophy>(),
            Array.Empty<HistoryClub>(),
            Array.Empty<HistoryPlayer>());
        _editions = Array.Empty<HistoryEdition>();
        _standings = Array.Empty<HistoryStanding>();
        _champions = Array.Empty<HistoryTrophy>();
        _trophies = Array.Empty<HistoryTrophy>();
        _clubSearch = string.Empty;
        _clubs = Array.Empty<HistoryClub>();
        _clubStandings = Array.Empty<HistoryStanding>();
        _clubTitles = Array.Empty<HistoryTrophy>();
        _cupRuns = Array.Empty<HistoryCupRun>();
        _clubHistoryStatus = string.Empty;
        _playerSearch = string.Empty;
        _players = Array.Empty<HistoryPlayer>();
        _playerSearchStatus = string.Empty;
        _playerSeasons = Array.Empty<HistoryPlayerSeason>();
        _playerTransfers = Array.Empty<HistoryTransfer>();
    }

    public string TrophyRoomTitle => $"Troféus de {_playerClubName}";
    public bool HasEditions => Editions.Count > 0;
    public bool HasChampions => Champions.Count > 0;
    public bool HasTrophies => Trophies.Count > 0;
    public bool HasClubs => Clubs.Count > 0;
    public bool HasSelectedClub => SelectedClub is not null;
    public bool HasClubTitles => ClubTitles.Count > 0;
    public bool HasPlayers => Players.Count > 0;
    public bool HasSelectedPlayer => SelectedPlayer is not null;
    public bool HasPlayerSeasons => PlayerSeasons.Count > 0;
    public bool HasPlayerTransfers => PlayerTransfers.Count > 0;

    public void Refresh()
    {
        var selectedEdition = SelectedEdition;
        // Without a current club selection, this falls back to the player's own club, so the first
        // Refresh opens on that club if the search filter keeps it.
        var selectedClubId = SelectedClub?.Id ?? _playerClubId;
        var selectedPlayerId = SelectedPlayer?.Id;
        _index = _session.LoadCareerHistory(_saveId);
        Editions = _index.Editions;
        // Keeps the previous edition if the reloaded list holds an equal one. Otherwise it takes
        // the first edition, or null when there are none.
        var nextEdition = Editions.FirstOrDefault(edition =>
            edition == selectedEdition)
            ?? (HasEditions ? Editions[0] : null);
        // The generated setter does nothing when the new value equals the old one. Calling the
        // hook directly still reloads standings from the fresh save data.
        if (Equals(nextEdition, SelectedEdition))
            OnSelectedEditionChanged(nextEdition);
        else
            SelectedEdition = nextEdition;
        Champions = _index.Champions;
        // The trophy room is the subset of champion entries whose club is the player's club.
        Trophies = Champions
            .Where(t => t.ClubId == _playerClubId)
            .ToArray();
        UpdateClubs(selectedClubId);
        UpdatePlayers(selectedPlayerId);
    }

    private void UpdateClubs(int? selectedId)
    {
        // A blank or whitespace-only search keeps every club.
        Clubs = _index.Clubs
            .Where(club => MatchesSearch(club.Name, ClubSearch.Trim()))
            .ToArray();
        // If the filter drops the selected club, nextClub is null. Assigning it clears the
        // selection and empties the club panels.
        var nextClub = Clubs.FirstOrDefault(c => c.Id == selectedId);
        if (Equals(nextClub, SelectedClub))
            OnSelectedClubChanged(nextClub);
        else
            SelectedClub = nextClub;
    }

    private void UpdatePlayers(int? selectedId)
    {
        var term = PlayerSearch.Trim();
        // Fewer than two characters gives no results. Taking 31 shows whether more than 30 match
        // without scanning every player. With 45 matches, 31 are taken, 30 are shown and the
        // status says only the first 30 appear.
        var matches = term.Length < 2
            ? Array.Empty<HistoryPlayer>()
            : _index.Players
                .Where(p => MatchesSearch(p.Name, term))
                .Take(31)
                .ToArray();
        Players = matches.Take(30).ToArray();
        PlayerSearchStatus = term.Length < 2
            ? "Digite pelo menos 2 letras do nome."
            : matches.Length == 0
                ? "Nenhum jogador encontrado. Tente outro nome."
                : matches.Length > 30
                    ? "Exibindo os primeiros 30. Digite mais letras para refinar a busca."
                    : $"{matches.Length} jogador(es) encontrado(s).";
        // The selected player survives only if it is among the 30 shown. Otherwise the selection
        // clears.
        var nextPlayer = Players.FirstOrDefault(p => p.Id == selectedId);
        if (Equals(nextPlayer, SelectedPlayer))
            OnSelectedPlayerChanged(nextPlayer);
        else
            SelectedPlayer = nextPlayer;
    }

    private static bool MatchesSearch(string name, string term)
    {
        // An empty term matches every name. Otherwise the term must appear somewhere in the name
        // under the culture-aware comparison.
        return term.Length == 0 || NameComparer.IndexOf(
            name,
            term,
            CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;
    }

    partial void OnSelectedEditionChanged(HistoryEdition? value)
    {
        // Clearing the edition empties the standings without a call to the session.
        Standings = value is null
            ? Array.Empty<HistoryStanding>()
            : _session.LoadArchivedStandings(_saveId, value);
    }

    partial void OnClubSearchChanged(string value)
    {
        // Passes the current club id so that filtering keeps the selection when the club still
        // matches.
        UpdateClubs(SelectedClub?.Id);
    }

    partial void OnSelectedClubChanged(HistoryClub? value)
    {
        // Standings and cup runs come from the session per club, while titles are filtered from
        // the index already loaded.
        var history = value is null
            ? null
            : _session.LoadClubHistory(_saveId, value.Id);
        ClubStandings = history?.Standings ?? Array.Empty<HistoryStanding>();
        CupRuns = history?.CupRuns ?? Array.Empty<HistoryCupRun>();
        ClubTitles = _index.Champions.Where(t => t.ClubId == value?.Id).ToArray();
        // The explanatory message appears only when standings, cup runs and titles are all empty.
        ClubHistoryStatus = ClubStandings.Count + CupRuns.Count + ClubTitles.Count == 0
            ? "O clube ainda não tem campanhas registradas. Consulte a Copa após a estreia e a Liga após a virada."
            : string.Empty;
    }

    partial void OnPlayerSearchChanged(string value)
    {
        // Passes the current player id so that narrowing the search keeps the selection when that
        // player is still listed.
        UpdatePlayers(SelectedPlayer?.Id);
    }

    partial void OnSelectedPlayerChanged(HistoryPlayer? value)
    {
        // With no player selected, both season and transfer lists fall back to empty arrays.
        var history = value is null
            ? null
            : _session.LoadPlayerHistory(_saveId, value.Id);
        PlayerSeasons = history?.Seasons ?? Array.Empty<HistoryPlayerSeason>();
        PlayerTransfers = history?.Transfers ?? Array.Empty<HistoryTransfer>();
    }
}
