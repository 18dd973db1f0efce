/*
 * Turns a ChampionshipSnapshot from CareerSessionService into bindable collections and flags for a
 * championship screen: standings, the fixtures of one selected round, and player leader tables.
 * Refresh is the central path. The constructor and competition switching both call it, and it
 * rebuilds every collection, keeps or resets the selected round, and reloads any open match or
 * club detail through the session service. Round navigation commands and the SelectedRoundOption
 * setter all settle on SelectedRoundNumber and then repopulate the fixture list. Computed
 * properties read the shared _snapshot field, so Refresh replaces it before raising their change
 * notifications.
 */
using System.Collections.ObjectModel;
using FenlaNia.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class ChampionshipViewModel : ObservableObject
{
    private readonly CareerSessionService _sessionService;
    private readonly string _saveId;
    /// <summary>
    /// May be null; it is only handed on to each ClubInspectionViewModel this class creates.
    /// </summary>
    private readonly Action<int>? _onMakeOffer;
    /// <summary>
    /// Replaced on every Refresh; SelectedRoundTitle, SelectedRoundStatusBadge,
    /// IsSelectedRoundCompleted and the populate methods all read it.
    /// </summary>
    private ChampionshipSnapshot _snapshot;
    /// <summary>
    /// Stays false until the first Refresh picks a default round. SelectCompetition clears it so a
    /// newly chosen competition starts at its own default round rather than keeping the previous
    /// competition's round number.
    /// </summary>
    private bool _hasInitializedRoundSelection;

    public ChampionshipViewModel(
        CareerSessionService sessionService,
        string saveId,
        ChampionshipSnapshot initialSnapshot,
        Action<int>? onMakeOffer = null)
    {
        _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
        if (string.IsNullOrWhiteSpace(saveId))
        {
            throw new ArgumentException("Identificador de carreira é obrigatório.", nameof(saveId));
        }

        _saveId = saveId;
        _onMakeOffer = onMakeOffer;
        _snapshot = initialSnapshot ?? throw new ArgumentNullException(nameof(initialSnapshot));

        // The collections must exist before Refresh runs, because Refresh clears and refills them
        // rather than creating them.
        Competitions = new ObservableCollection<CompetitionOptionViewModel>();
        Standings = new ObservableCollection<StandingsFullRowViewModel>();
        RoundOptions = new ObservableCollection<RoundOptionItemViewModel>();
        SelectedRoundFixtures = new ObservableCollection<RoundFixtureItemViewModel>();
        TopScorers = new ObservableCollection<LeaderPlayerRowViewModel>();
        TopAssisters = new ObservableCollection<LeaderPlayerRowViewModel>();
        TopRatedPlayers = new ObservableCollection<LeaderPlayerRowViewModel>();

        Refresh(initialSnapshot);
    }

    public ObservableCollection<CompetitionOptionViewModel> Competitions { get; }
    public ObservableCollection<StandingsFullRowViewModel> Standings { get; }
    public ObservableCollection<RoundOptionItemViewModel> RoundOptions { get; }
    public ObservableCollection<RoundFixtureItemViewModel> SelectedRoundFixtures { get; }
    public ObservableCollection<LeaderPlayerRowViewModel> TopScorers { get; }
    public ObservableCollection<LeaderPlayerRowViewModel> TopAssisters { get; }
    public ObservableCollection<LeaderPlayerRowViewModel> TopRatedPlayers { get; }

    public bool IsClassificacaoActive => ActiveTab == ChampionshipTab.Classificacao;
    public bool IsRodadasActive => ActiveTab == ChampionshipTab.Rodadas;
    public bool IsLideresActive => ActiveTab == ChampionshipTab.ArtilhariaELideres;

    /// <summary>
    /// Compares numbers rather than checking for an adjacent round, so gaps are allowed: with
    /// rounds 1 and 3 and round 3 selected this is true, and PreviousRound jumps to 1.
    /// </summary>
    public bool CanGoPreviousRound => RoundOptions.Any(o => o.RoundNumber < SelectedRoundNumber);
    public bool CanGoNextRound => RoundOptions.Any(o => o.RoundNumber > SelectedRoundNumber);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsClassificacaoActive))]
    [NotifyPropertyChangedFor(nameof(IsRodadasActive))]
    [NotifyPropertyChangedFor(nameof(IsLideresActive))]
    private ChampionshipTab _activeTab;

    [ObservableProperty]
    private bool _isCupSelected;

    [ObservableProperty]
    private string? _cupChampionName;

    [ObservableProperty]
    private bool _hasCupChampion;

    [ObservableProperty]
    private string _competitionTitle = string.Empty;

    [ObservableProperty]
    private string _roundStatusSubtitle = string.Empty;

    /// <summary>
    /// Placeholder legend text; Refresh overwrites both legends from the snapshot's promotion and
    /// relegation slot counts.
    /// </summary>
    [ObservableProperty]
    private string _topFourZoneLegend = "G4 (1º–4º)";

    [ObservableProperty]
    private string _relegationZoneLegend = "Z4 Rebaixamento (17º–20º)";

    [ObservableProperty]
    private bool _isLeagueSelected = true;

    [ObservableProperty]
    private bool _hasRelegationZone = true;

    /// <summary>
    /// Starts at 1 only until the first Refresh resolves a default round through
    /// ResolveDefaultRound.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoPreviousRound))]
    [NotifyPropertyChangedFor(nameof(CanGoNextRound))]
    [NotifyPropertyChangedFor(nameof(SelectedRoundTitle))]
    [NotifyPropertyChangedFor(nameof(SelectedRoundStatusBadge))]
    [NotifyPropertyChangedFor(nameof(IsSelectedRoundCompleted))]
    private int _selectedRoundNumber = 1;

    /// <summary>
    /// Mirrors SelectedRoundNumber for a selector binding; changes made from the view flow back
    /// through OnSelectedRoundOptionChanged.
    /// </summary>
    [ObservableProperty]
    private RoundOptionItemViewModel? _selectedRoundOption;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedMatchDetail))]
    [NotifyPropertyChangedFor(nameof(IsShowingRoundList))]
    private MatchDetailViewModel? _selectedMatchDetail;

    public bool HasSelectedMatchDetail => SelectedMatchDetail is not null;
    public bool IsShowingRoundList => SelectedMatchDetail is null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedClub))]
    private ClubInspectionViewModel? _selectedClub;

    public bool HasSelectedClub => SelectedClub is not null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OnlyPlayerClubLabel))]
    private bool _onlyPlayerClub;

    [ObservableProperty]
    private bool _hasAnyLeaderStats;

    [ObservableProperty]
    private bool _hasNoLeaderStats;

    [ObservableProperty]
    private bool _hasTopScorers;

    [ObservableProperty]
    private bool _hasTopAssisters;

    [ObservableProperty]
    private bool _hasTopRatedPlayers;

    /// <summary>
    /// Cup rounds carry a StageLabel and show it. Rounds without a label, and round numbers missing
    /// from the snapshot, fall back to "Rodada N de total".
    /// </summary>
    public string SelectedRoundTitle
    {
        get
        {
            var round = _snapshot.Rounds.FirstOrDefault(r => r.RoundNumber == SelectedRoundNumber);
            if (!string.IsNullOrWhiteSpace(round?.StageLabel))
            {
                return $"Copa • {round.StageLabel}";
            }

            return $"Rodada {SelectedRoundNumber} de {_snapshot.TotalRounds}";
        }
    }

    /// <summary>
    /// False when the selected number matches no round in the snapshot.
    /// </summary>
    public bool IsSelectedRoundCompleted =>
        _snapshot.Rounds.FirstOrDefault(r => r.RoundNumber == SelectedRoundNumber)?.IsAllCompleted ?? false;

    /// <summary>
    /// Checks are ordered so a completed round reads "Encerrada" even if it is also flagged
    /// current; a missing round reads as scheduled.
    /// </summary>
    public string SelectedRoundStatusBadge
    {
        get
        {
            var round = _snapshot.Rounds.FirstOrDefault(r => r.RoundNumber == SelectedRoundNumber);
            if (round is null)
            {
                return "Agendada";
            }

            if (round.IsAllCompleted)
            {
                return "Encerrada";
            }

            if (!round.IsCurrentRound)
            {
                return "Agendada";
            }

            return "Rodada atual";
        }
    }

    public string OnlyPlayerClubLabel => OnlyPlayerClub
        ? "Mostrando: Meu clube"
        : "Mostrando: Todos os clubes";

    public void Refresh(ChampionshipSnapshot snapshot)
    {
        _snapshot = snapshot ?? throw new ArgumentNullException(nameof(snapshot));

        // Both flags end up false when the snapshot's competition type is neither League nor Cup.
        IsLeagueSelected = snapshot.SelectedCompetitionType == CompetitionType.League;
        IsCupSelected = snapshot.SelectedCompetitionType == CompetitionType.Cup;
        CupChampionName = snapshot.CupChampionName;
        HasCupChampion = !string.IsNullOrWhiteSpace(snapshot.CupChampionName);

        // A cup has no standings table, so a stale Classificacao tab is moved to Rodadas;
        // SelectTab blocks switching back to it.
        if (IsCupSelected && ActiveTab == ChampionshipTab.Classificacao)
        {
            ActiveTab = ChampionshipTab.Rodadas;
        }

        Competitions.Clear();
        if (snapshot.Competitions is not null)
        {
            foreach (var option in snapshot.Competitions)
            {
                // The option whose id matches SelectedCompetitionId is built as the selected one.
                Competitions.Add(new CompetitionOptionViewModel(
                    option,
                    option.CompetitionId == snapshot.SelectedCompetitionId));
            }
        }

        CompetitionTitle = $"{snapshot.CompetitionName} • Temporada {snapshot.SeasonYearLabel}";
        if (IsCupSelected)
        {
            // Priority: a finished season shows the total phase count; otherwise the current cup
            // stage is named if it has a label; otherwise the number of knockout phases is shown.
            RoundStatusSubtitle = snapshot.IsSeasonFinished
                ? $"Temporada concluída ({snapshot.TotalRounds} fases)"
                : snapshot.IsCurrentRoundCup && !string.IsNullOrWhiteSpace(snapshot.CurrentCupStageLabel)
                    ? $"Fase atual: {snapshot.CurrentCupStageLabel}"
                    : $"{snapshot.TotalRounds} fases eliminatórias";
        }
        else
        {
            RoundStatusSubtitle = snapshot.IsSeasonFinished
                ? $"Temporada concluída ({snapshot.TotalRounds} rodadas)"
                : $"Rodada atual: {snapshot.CurrentRound} de {snapshot.TotalRounds}";
        }

        var totalTeams = snapshot.Standings.Count;
        // Example: 20 teams with 4 relegation slots gives 20 − 4 + 1 = 17, so the legend reads "Z4
        // Rebaixamento (17º–20º)". Math.Max keeps the value at least 1 when there are more slots
        // than teams, e.g. 3 teams and 5 slots gives −1, raised to 1.
        var firstRelegationPosition = Math.Max(1, totalTeams - snapshot.RelegationSlots + 1);
        HasRelegationZone = snapshot.RelegationSlots > 0;
        // With 2 promotion slots this reads "G2 Acesso (1º–2º)"; with none it falls back to the
        // fixed G4 text.
        TopFourZoneLegend = snapshot.PromotionSlots > 0
            ? $"G{snapshot.PromotionSlots} Acesso (1º–{snapshot.PromotionSlots}º)"
            : "G4 (1º–4º)";
        RelegationZoneLegend = snapshot.RelegationSlots > 0
            ? $"Z{snapshot.RelegationSlots} Rebaixamento ({firstRelegationPosition}º–{totalTeams}º)"
            : "Sem zona de rebaixamento";

        Standings.Clear();
        foreach (var row in snapshot.Standings)
        {
            Standings.Add(new StandingsFullRowViewModel(row, _sessionService.PackDirectory));
        }

        RoundOptions.Clear();
        foreach (var round in snapshot.Rounds)
        {
            RoundOptions.Add(new RoundOptionItemViewModel(round));
        }

        // Keeps the user's chosen round across refreshes unless this is the first selection or
        // that round number no longer exists in the new snapshot.
        if (!_hasInitializedRoundSelection || RoundOptions.All(o => o.RoundNumber != SelectedRoundNumber))
        {
            SelectedRoundNumber = ResolveDefaultRound(snapshot);
            _hasInitializedRoundSelection = true;
        }

        // This assignment also runs OnSelectedRoundOptionChanged, but the option's number already
        // equals SelectedRoundNumber, so the handler does nothing. The notifications that follow
        // are raised by hand because the snapshot changed even when SelectedRoundNumber did not,
        // and the generated notifications fire only when the number changes.
        SelectedRoundOption = RoundOptions.FirstOrDefault(o => o.RoundNumber == SelectedRoundNumber);
        OnPropertyChanged(nameof(CanGoPreviousRound));
        OnPropertyChanged(nameof(CanGoNextRound));
        OnPropertyChanged(nameof(SelectedRoundTitle));
        OnPropertyChanged(nameof(SelectedRoundStatusBadge));
        OnPropertyChanged(nameof(IsSelectedRoundCompleted));

        PopulateSelectedRoundFixtures();

        // An open match detail is reloaded from the service and closed if the fixture can no
        // longer be found.
        if (SelectedMatchDetail is not null)
        {
            var refreshed = _sessionService.LoadFixtureDetail(_saveId, SelectedMatchDetail.FixtureId);
            SelectedMatchDetail = refreshed is null
                ? null
                : new MatchDetailViewModel(refreshed, _sessionService.PackDirectory);
        }

        PopulateLeaders();

        // An open club panel is refreshed in place, keeping the same view model with its close
        // callback, and is closed if the club can no longer be loaded for the current competition.
        if (SelectedClub is not null)
        {
            var refreshedClub = _sessionService.LoadClubInspection(
                _saveId, SelectedClub.ClubId, snapshot.SelectedCompetitionId);
            if (refreshedClub is null)
            {
                SelectedClub = null;
            }
            else
            {
                SelectedClub.Refresh(refreshedClub);
            }
        }
    }

    [RelayCommand]
    private void OpenClubDetail(StandingsFullRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        var club = _sessionService.LoadClubInspection(
            _saveId, row.ClubId, _snapshot.SelectedCompetitionId);
        if (club is null)
        {
            return;
        }

        SelectedClub = new ClubInspectionViewModel(_sessionService, _saveId, club, CloseClubDetail, _onMakeOffer);
    }

    [RelayCommand]
    private void CloseClubDetail()
    {
        SelectedClub = null;
    }

    [RelayCommand]
    private void SelectCompetition(CompetitionOptionViewModel? option)
    {
        if (option is null || option.CompetitionId == _snapshot.SelectedCompetitionId)
        {
            return;
        }

        _hasInitializedRoundSelection = false;
        SelectedMatchDetail = null;
        SelectedClub = null;
        var refreshed = _sessionService.LoadChampionship(_saveId, option.CompetitionId);
        Refresh(refreshed);
    }

    [RelayCommand]
    private void SelectTab(ChampionshipTab tab)
    {
        if (IsCupSelected && tab == ChampionshipTab.Classificacao)
        {
            return;
        }

        ActiveTab = tab;
    }

    [RelayCommand]
    private void PreviousRound()
    {
        var previous = RoundOptions
            .Where(o => o.RoundNumber < SelectedRoundNumber)
            .OrderByDescending(o => o.RoundNumber)
            .FirstOrDefault();
        if (previous is not null)
        {
            SelectRound(previous.RoundNumber);
        }
    }

    [RelayCommand]
    private void NextRound()
    {
        var next = RoundOptions
            .Where(o => o.RoundNumber > SelectedRoundNumber)
            .OrderBy(o => o.RoundNumber)
            .FirstOrDefault();
        if (next is not null)
        {
            SelectRound(next.RoundNumber);
        }
    }

    [RelayCommand]
    private void GoToCurrentRound()
    {
        SelectRound(ResolveDefaultRound(_snapshot));
    }

    [RelayCommand]
    private void OpenMatchDetail(RoundFixtureItemViewModel? fixture)
    {
        if (fixture is null || !fixture.IsCompleted)
        {
            return;
        }

        var detail = _sessionService.LoadFixtureDetail(_saveId, fixture.FixtureId);
        if (detail is null)
        {
            return;
        }

        SelectedMatchDetail = new MatchDetailViewModel(detail, _sessionService.PackDirectory);
    }

    [RelayCommand]
    private void CloseMatchDetail()
    {
        SelectedMatchDetail = null;
    }

    [RelayCommand]
    private void ToggleOnlyPlayerClub()
    {
        OnlyPlayerClub = !OnlyPlayerClub;
    }

    /// <summary>
    /// Clamps to 1..TotalRounds, with an upper bound of at least 1: 0 becomes 1, and 40 becomes 38
    /// when there are 38 rounds. A clamped number absent from RoundOptions leaves
    /// SelectedRoundOption null and the fixture list empty.
    /// </summary>
    public void SelectRound(int roundNumber)
    {
        var clamped = Math.Clamp(roundNumber, 1, Math.Max(1, _snapshot.TotalRounds));
        SelectedRoundNumber = clamped;
        SelectedMatchDetail = null;
        // The option set here has the same number, so the change handler does nothing and the
        // fixtures are populated once, on the next line.
        SelectedRoundOption = RoundOptions.FirstOrDefault(o => o.RoundNumber == clamped);
        PopulateSelectedRoundFixtures();
    }

    /// <summary>
    /// Handles selections made through the bound selector. The number check ignores the echo caused
    /// when SelectRound or Refresh set the option, and a null option is ignored.
    /// </summary>
    partial void OnSelectedRoundOptionChanged(RoundOptionItemViewModel? value)
    {
        if (value is not null && value.RoundNumber != SelectedRoundNumber)
        {
            SelectedRoundNumber = value.RoundNumber;
            SelectedMatchDetail = null;
            PopulateSelectedRoundFixtures();
        }
    }

    private void PopulateSelectedRoundFixtures()
    {
        // Cleared first, so a round number missing from the snapshot leaves an empty list.
        SelectedRoundFixtures.Clear();

        var round = _snapshot.Rounds.FirstOrDefault(r => r.RoundNumber == SelectedRoundNumber);
        if (round is null)
        {
            return;
        }

        foreach (var fixture in round.Fixtures)
        {
            SelectedRoundFixtures.Add(new RoundFixtureItemViewModel(fixture, _sessionService.PackDirectory));
        }

        OnPropertyChanged(nameof(SelectedRoundTitle));
        OnPropertyChanged(nameof(SelectedRoundStatusBadge));
        OnPropertyChanged(nameof(IsSelectedRoundCompleted));
    }

    /// <summary>
    /// Toggling the "my club" filter rebuilds all three leader tables.
    /// </summary>
    partial void OnOnlyPlayerClubChanged(bool value) => PopulateLeaders();

    private void PopulateLeaders()
    {
        TopScorers.Clear();
        TopAssisters.Clear();
        TopRatedPlayers.Clear();

        // The filter is applied before Take, so "my club" mode shows up to 15 of the club's own
        // players. The rank i + 1 is the position within the filtered list: a club's best scorer
        // ranked 7th overall is shown as 1.
        var scorers = (OnlyPlayerClub ? _snapshot.TopScorers.Where(s => s.IsPlayerClub) : _snapshot.TopScorers)
            .Take(15).ToList();
        for (var i = 0; i < scorers.Count; i++)
        {
            TopScorers.Add(new LeaderPlayerRowViewModel(i + 1, scorers[i], _sessionService.PackDirectory));
        }

        var assisters = (OnlyPlayerClub ? _snapshot.TopAssisters.Where(s => s.IsPlayerClub) : _snapshot.TopAssisters)
            .Take(10).ToList();
        for (var i = 0; i < assisters.Count; i++)
        {
            TopAssisters.Add(new LeaderPlayerRowViewModel(i + 1, assisters[i], _sessionService.PackDirectory));
        }

        var rated = (OnlyPlayerClub ? _snapshot.TopRatedPlayers.Where(s => s.IsPlayerClub) : _snapshot.TopRatedPlayers)
            .Take(10).ToList();
        for (var i = 0; i < rated.Count; i++)
        {
            TopRatedPlayers.Add(new LeaderPlayerRowViewModel(i + 1, rated[i], _sessionService.PackDirectory));
        }

        HasTopScorers = TopScorers.Count > 0;
        HasTopAssisters = TopAssisters.Count > 0;
        HasTopRatedPlayers = TopRatedPlayers.Count > 0;

        // Computed from the unfiltered snapshot lists, so a filter that empties the tables does
        // not switch the screen to its "no stats" state.
        HasAnyLeaderStats = _snapshot.TopScorers.Count > 0
            || _snapshot.TopAssisters.Count > 0
            || _snapshot.TopRatedPlayers.Count > 0;
        HasNoLeaderStats = !HasAnyLeaderStats;
    }

    /// <summary>
    /// With no rounds, the current round is clamped into 1..TotalRounds. A finished season picks
    /// the last round in list order. Otherwise the first listed round numbered at or above
    /// CurrentRound is chosen, e.g. current round 5 with rounds 1 to 38 gives 5, and the last
    /// listed round is used when none qualifies.
    /// </summary>
    private static int ResolveDefaultRound(ChampionshipSnapshot snapshot)
    {
        if (snapshot.Rounds.Count == 0)
        {
            return Math.Clamp(snapshot.CurrentRound, 1, Math.Max(1, snapshot.TotalRounds));
        }

        if (snapshot.IsSeasonFinished)
        {
            return snapshot.Rounds[^1].RoundNumber;
        }

        var current = snapshot.Rounds.FirstOrDefault(r => r.RoundNumber >= snapshot.CurrentRound);
        return current?.RoundNumber ?? snapshot.Rounds[^1].RoundNumber;
    }
}
