/*
 * Builds the pre-match screen's bound data from a PreMatchSnapshot. The page model wraps the
 * snapshot, creates one team model for home and one for away, and picks the header stripe brush
 * from the player's club. Each team model turns its team snapshot into display strings, brushes
 * and player lists: pitch slots paired with formation coordinates, starter rows, bench rows, and
 * recent-form badges. Everything except the layout flags is computed once in constructors.
 * UpdateResponsiveLayout pushes one width decision into the page and both team models, and the
 * Continue command hands the snapshot's launch data to the caller's callback.
 */
using System.Globalization;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class PreMatchViewModel : ObservableObject
{
    /// <summary>
    /// Inclusive threshold: UpdateResponsiveLayout(1120) selects side-by-side teams, while 1119
    /// selects the stacked layout.
    /// </summary>
    public const double SideBySideLayoutMinWidth = 1120;

    private readonly PreMatchSnapshot _snapshot;
    /// <summary>
    /// Callback supplied by the owner; this model does not navigate itself and only forwards the
    /// launch data when Continue runs.
    /// </summary>
    private readonly Action<LiveMatchLaunchSnapshot> _onContinue;

    /// <summary>
    /// The source generator turns this field into the UseSideBySideTeamLayout property with change
    /// notification; it starts true until a positive width arrives.
    /// </summary>
    [ObservableProperty]
    private bool _useSideBySideTeamLayout = true;

    public PreMatchViewModel(
        string packDirectory,
        PreMatchSnapshot snapshot,
        Action<LiveMatchLaunchSnapshot> onContinue)
    {
        // Whitespace-only paths are rejected along with null and empty ones, so both team models
        // receive a non-blank pack directory.
        if (string.IsNullOrWhiteSpace(packDirectory))
        {
            throw new ArgumentException("Diretório do pacote é obrigatório.", nameof(packDirectory));
        }

        _snapshot = snapshot ?? throw new ArgumentNullException(nameof(snapshot));
        _onContinue = onContinue ?? throw new ArgumentNullException(nameof(onContinue));
        PackDirectory = packDirectory;

        // Both team models share the same pack directory and read their team snapshot only during
        // construction.
        HomeTeam = new PreMatchTeamViewModel(snapshot.HomeTeam, packDirectory);
        AwayTeam = new PreMatchTeamViewModel(snapshot.AwayTeam, packDirectory);

        // If the home team is not flagged as the player's club, the away team is used, even when
        // neither team carries the flag.
        PreMatchTeamSnapshot playerTeam = snapshot.HomeTeam.IsPlayerClub ? snapshot.HomeTeam : snapshot.AwayTeam;
        // The stripe comes from the player's club colors only, not from both teams; Color.Parse
        // must accept the returned string, or the constructor fails.
        string stripeHex = ClubVisualHelper.GetHeaderStripeHex(playerTeam.Club.PrimaryColor, playerTeam.Club.SecondaryColor);
        ClubStripeBrush = new SolidColorBrush(Color.Parse(stripeHex));
    }

    public string PackDirectory { get; }

    public PreMatchSnapshot Snapshot => _snapshot;

    public LiveMatchLaunchSnapshot Launch => _snapshot.Launch;

    public string CompetitionName => _snapshot.CompetitionName;

    public string RoundOrStageLabel => _snapshot.RoundOrStageLabel;

    public string StadiumName => _snapshot.StadiumName;

    public bool IsDerby => _snapshot.IsDerby;

    public bool IsCup => _snapshot.IsCup;

    /// <summary>
    /// Cup matches show only the round or stage label; league matches prefix the competition name,
    /// so competition "Liga" and round "Rodada 5" give "Liga • Rodada 5".
    /// </summary>
    public string HeaderContextText =>
        _snapshot.IsCup
            ? _snapshot.RoundOrStageLabel
            : $"{_snapshot.CompetitionName} • {_snapshot.RoundOrStageLabel}";

    public IBrush ClubStripeBrush { get; }

    public PreMatchTeamViewModel HomeTeam { get; }

    public PreMatchTeamViewModel AwayTeam { get; }

    /// <summary>
    /// Writes the same decision to the page flag and to both team models, so the page and the two
    /// cards always agree after a call.
    /// </summary>
    public void UpdateResponsiveLayout(double availableWidth)
    {
        // Zero or negative widths leave all three flags unchanged instead of falling back to the
        // stacked layout.
        if (availableWidth <= 0)
        {
            return;
        }

        bool useSideBySide = availableWidth >= SideBySideLayoutMinWidth;
        UseSideBySideTeamLayout = useSideBySide;
        HomeTeam.UseSideBySideLayout = useSideBySide;
        AwayTeam.UseSideBySideLayout = useSideBySide;
    }

    /// <summary>
    /// The generator exposes this to the view as ContinueCommand; it passes the snapshot's launch
    /// data unchanged to the owner's callback.
    /// </summary>
    [RelayCommand]
    private void Continue()
    {
        _onContinue(_snapshot.Launch);
    }
}

public sealed partial class PreMatchTeamViewModel : ObservableObject
{
    /// <summary>
    /// pt-BR formatting uses a decimal comma, so 72.46 formatted with "0.0" becomes "72,5".
    /// </summary>
    private static readonly CultureInfo PtBr = CultureInfo.GetCultureInfo("pt-BR");

    /// <summary>
    /// Set only from outside by PreMatchViewModel.UpdateResponsiveLayout; the generated
    /// UseSideBySideLayout property notifies bindings when it changes.
    /// </summary>
    [ObservableProperty]
    private bool _useSideBySideLayout = true;
    public PreMatchTeamViewModel(PreMatchTeamSnapshot team, string packDirectory)
    {
        PackDirectory = packDirectory;

        ClubId = team.Club.ClubId;
        Name = team.Club.Name;
        ShortName = team.Club.ShortName;
        Abbreviation = team.Club.Abbreviation;
        PrimaryColor = team.Club.PrimaryColor;
        SecondaryColor = team.Club.SecondaryColor;
        CrestFile = team.Club.CrestFile;
        IsPlayerClub = team.IsPlayerClub;
        IsHome = team.IsHome;
        SideBadgeText = team.IsHome ? "MANDANTE" : "VISITANTE";

        LeaguePosition = team.LeaguePosition;
        LeaguePoints = team.LeaguePoints;
        LeaguePlayed = team.LeaguePlayed;
        LeagueLabel = team.LeagueLabel;
        // Both position and points must be present. Position 3 with 20 points gives "3º lugar • 20
        // pts"; a missing value on either side gives the no-standing text.
        StandingSummaryText =
            team.LeaguePosition is { } position && team.LeaguePoints is { } points
                ? $"{position}º lugar • {points} pts"
                : "Sem classificação na liga";
        // Same rule in short form: "3º • 20 pts", or a dash when either value is missing.
        CompactStandingText =
            team.LeaguePosition is { } pos && team.LeaguePoints is { } pts
                ? $"{pos}º • {pts} pts"
                : "—";

        Formation = team.Formation;
        FormationLabel = team.FormationLabel;
        AverageOverall = team.AverageOverall;
        AverageOverallText = team.AverageOverall.ToString("0.0", PtBr);
        DefenseStrength = team.DefenseStrength;
        MidfieldStrength = team.MidfieldStrength;
        AttackStrength = team.AttackStrength;

        // One badge per form entry, in the snapshot's order; the two flags below are
        // complementary, so exactly one of them is true.
        RecentForm = team.RecentForm.Select(e => new PreMatchFormBadgeViewModel(e)).ToList();
        HasRecentForm = RecentForm.Count > 0;
        HasNoRecentForm = !HasRecentForm;

        // Starters are paired with formation coordinates by index: starter i is drawn at
        // coordinate i, so the starter order must follow the formation's slot order.
        var coordinates = SquadFormationLayout.GetSlotCoordinates(team.Formation);
        var pitchSlots = new List<PreMatchPitchSlotViewModel>(coordinates.Count);
        // The loop stops at the shorter list. With 11 coordinates and 10 starters only 10 pitch
        // slots exist, and starters beyond the coordinate count appear only in the Starters rows.
        for (int index = 0; index < coordinates.Count && index < team.Starters.Count; index++)
        {
            pitchSlots.Add(new PreMatchPitchSlotViewModel(
                coordinates[index],
                team.Starters[index],
                team.Club.PrimaryColor,
                team.Club.SecondaryColor));
        }

        PitchSlots = pitchSlots;
        // Unlike PitchSlots, the row lists include every starter and bench player, whatever the
        // coordinate count.
        Starters = team.Starters.Select(p => new PreMatchLineupRowViewModel(p)).ToList();
        Bench = team.Bench.Select(p => new PreMatchLineupRowViewModel(p)).ToList();
        HasBench = Bench.Count > 0;

        // The player's own club gets one fixed border color and the other team gets a second.
        CardBorderBrush = team.IsPlayerClub
            ? new SolidColorBrush(Color.Parse("#10B981"))
            : new SolidColorBrush(Color.Parse("#263552"));
    }

    public string PackDirectory { get; }

    public int ClubId { get; }

    public string Name { get; }

    public string ShortName { get; }

    public string Abbreviation { get; }

    public string PrimaryColor { get; }

    public string SecondaryColor { get; }

    public string CrestFile { get; }

    public bool IsPlayerClub { get; }

    public bool IsHome { get; }

    public string SideBadgeText { get; }

    public int? LeaguePosition { get; }

    public int? LeaguePoints { get; }

    public int LeaguePlayed { get; }

    public string LeagueLabel { get; }

    public string StandingSummaryText { get; }

    public string CompactStandingText { get; }

    public Formation Formation { get; }

    public string FormationLabel { get; }

    public double AverageOverall { get; }

    public string AverageOverallText { get; }

    public int DefenseStrength { get; }

    public int MidfieldStrength { get; }

    public int AttackStrength { get; }

    public IReadOnlyList<PreMatchFormBadgeViewModel> RecentForm { get; }

    public bool HasRecentForm { get; }

    public bool HasNoRecentForm { get; }

    public IReadOnlyList<PreMatchPitchSlotViewModel> PitchSlots { get; }

    public IReadOnlyList<PreMatchLineupRowViewModel> Starters { get; }

    public IReadOnlyList<PreMatchLineupRowViewModel> Bench { get; }

    public bool HasBench { get; }

    public IBrush CardBorderBrush { get; }
}

public sealed class PreMatchFormBadgeViewModel
{
    /// <summary>
    /// Win and Draw each have their own letter and brushes; any other outcome value takes the third
    /// style and the letter D.
    /// </summary>
    public PreMatchFormBadgeViewModel(PreMatchRecentFormEntry entry)
    {
        Outcome = entry.Outcome;
        Letter = entry.Outcome switch
        {
            FenlaNia.Core.Competitions.MatchOutcome.Win => "V",
            FenlaNia.Core.Competitions.MatchOutcome.Draw => "E",
            _ => "D"
        };

        BackgroundBrush = entry.Outcome switch
        {
            FenlaNia.Core.Competitions.MatchOutcome.Win => new SolidColorBrush(Color.Parse("#11382D")),
            FenlaNia.Core.Competitions.MatchOutcome.Draw => new SolidColorBrush(Color.Parse("#3A280A")),
            _ => new SolidColorBrush(Color.Parse("#3B1822"))
        };

        BorderBrush = entry.Outcome switch
        {
            FenlaNia.Core.Competitions.MatchOutcome.Win => new SolidColorBrush(Color.Parse("#10B981")),
            FenlaNia.Core.Competitions.MatchOutcome.Draw => new SolidColorBrush(Color.Parse("#F59E0B")),
            _ => new SolidColorBrush(Color.Parse("#EF4444"))
        };

        ForegroundBrush = entry.Outcome switch
        {
            FenlaNia.Core.Competitions.MatchOutcome.Win => new SolidColorBrush(Color.Parse("#6EE7B7")),
            FenlaNia.Core.Competitions.MatchOutcome.Draw => new SolidColorBrush(Color.Parse("#FCD34D")),
            _ => new SolidColorBrush(Color.Parse("#FCA5A5"))
        };

        string homeAway = entry.WasHome ? "Casa" : "Fora";
        // The club's goals always come first, whether it played at home or away. For example, 2
        // goals for and 1 against away gives "… : 2 × 1 vs … (Fora)".
        TooltipText = $"{entry.RoundBadgeLabel}: {entry.ClubGoals} × {entry.OpponentGoals} vs {entry.OpponentShortName} ({homeAway})";
    }

    public FenlaNia.Core.Competitions.MatchOutcome Outcome { get; }

    public string Letter { get; }

    public IBrush BackgroundBrush { get; }

    public IBrush BorderBrush { get; }

    public IBrush ForegroundBrush { get; }

    public string TooltipText { get; }
}

public sealed class PreMatchPitchSlotViewModel
{
    public PreMatchPitchSlotViewModel(
        PitchSlotCoordinate coord,
        PreMatchPlayerEntry player,
        string clubPrimaryColor,
        string clubSecondaryColor)
    {
        SlotIndex = coord.SlotIndex;
        LineupSlot = coord.LineupSlot;
        SlotPosition = coord.SlotPosition;
        // The label is the enum member name of the slot position, not a full position name.
        SlotPositionLabel = coord.SlotPosition.ToString();
        IsGoalkeeperSlot = coord.SlotPosition == FenlaNia.Engine.Contracts.PlayerPosition.GOL;
        // Scales the normalized coordinates by fixed factors and subtracts fixed offsets:
        // NormalizedX 0.5 gives 0.5 × 520 − 54 = 206, and NormalizedY 0.5 gives 0.5 × 560 − 43 =
        // 237.
        CanvasLeft = (coord.NormalizedX * 520) - 54;
        CanvasTop = (coord.NormalizedY * 560) - 43;
        ClubPrimaryColor = clubPrimaryColor;
        ClubSecondaryColor = clubSecondaryColor;

        PlayerId = player.PlayerId;
        Name = player.Name;
        DisplayName = SquadFormationLayout.FormatShortPlayerName(player.Name);
        Overall = player.Overall;
        OverallText = player.Overall.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // Energy is clamped to 0..100 and then rounded half away from zero, so 44.5 becomes 45 and
        // 120 becomes 100.
        EnergyPercent = (int)Math.Round(Math.Clamp(player.Energy, 0, 100), MidpointRounding.AwayFromZero);
        // Width is proportional to the percent over 74 but never below 4: 50% gives 37, 3% gives 4
        // rather than 2.22, and 0% still gives 4.
        EnergyBarWidth = Math.Clamp(EnergyPercent / 100.0 * 74, 4, 74);
        // The thresholds use the rounded percent: 70 and above, 45 to 69, and below 45 each get
        // their own brush.
        EnergyBrush = EnergyPercent >= 70
            ? new SolidColorBrush(Color.Parse("#10B981"))
            : EnergyPercent >= 45
                ? new SolidColorBrush(Color.Parse("#F59E0B"))
                : new SolidColorBrush(Color.Parse("#EF4444"));

        SlotTagBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(coord.SlotPosition)));
        SlotTagTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(coord.SlotPosition)));

        // A player counts as improvised when their primary position, cast to the slot's position
        // type, differs from the slot position; this only changes the card border.
        bool isImprovised = (FenlaNia.Engine.Contracts.PlayerPosition)player.PrimaryPosition != coord.SlotPosition;
        CardBackgroundBrush = new SolidColorBrush(Color.Parse("#DE0B1526"));
        CardBorderBrush = isImprovised
            ? new SolidColorBrush(Color.Parse("#F59E0B"))
            : new SolidColorBrush(Color.Parse("#475569"));

        // The tooltip names the player's primary position, not the slot's, and reuses the rounded
        // energy percent.
        TooltipText = $"{player.Name} • {SquadFormationLayout.GetPositionFullName(player.PrimaryPosition)} • OVR {player.Overall} • Energia {EnergyPercent}%";
    }

    public int SlotIndex { get; }

    public int LineupSlot { get; }

    public FenlaNia.Engine.Contracts.PlayerPosition SlotPosition { get; }

    public string SlotPositionLabel { get; }

    public bool IsGoalkeeperSlot { get; }

    public double CanvasLeft { get; }

    public double CanvasTop { get; }

    public string ClubPrimaryColor { get; }

    public string ClubSecondaryColor { get; }

    public int PlayerId { get; }

    public string Name { get; }

    public string DisplayName { get; }

    public int Overall { get; }

    public string OverallText { get; }

    public int EnergyPercent { get; }

    public double EnergyBarWidth { get; }

    public IBrush EnergyBrush { get; }

    public IBrush SlotTagBrush { get; }

    public IBrush SlotTagTextBrush { get; }

    public IBrush CardBackgroundBrush { get; }

    public IBrush CardBorderBrush { get; }

    public string TooltipText { get; }
}

public sealed class PreMatchLineupRowViewModel
{
    public PreMatchLineupRowViewModel(PreMatchPlayerEntry player)
    {
        PlayerId = player.PlayerId;
        LineupSlot = player.LineupSlot;
        Name = player.Name;
        ShortName = SquadFormationLayout.FormatShortPlayerName(player.Name);
        IsStarter = player.IsStarter;

        // Titular mostra a posição do slot; reserva, a posição natural.
        PlayerPosition shownPosition = player.IsStarter ? player.AssignedSlotPosition : (PlayerPosition)player.PrimaryPosition;
        PositionCode = shownPosition.ToString();
        // Only starters can be improvised; bench rows always get empty hint and suffix strings.
        IsImprovised = player.IsStarter && (PlayerPosition)player.PrimaryPosition != player.AssignedSlotPosition;
        NaturalPositionHint = IsImprovised
            ? $"Improvisado • posição natural: {SquadFormationLayout.GetPositionFullName(player.PrimaryPosition)}"
            : string.Empty;
        // The suffix shows the primary position's enum name in parentheses, next to the slot code
        // shown in PositionCode.
        NaturalPositionSuffix = IsImprovised ? $"({player.PrimaryPosition})" : string.Empty;

        Overall = player.Overall;
        OverallText = player.Overall.ToString(CultureInfo.InvariantCulture);
        // Uses the same clamp-and-round rule as the pitch cards, so a player's percent matches in
        // both places.
        EnergyPercent = (int)Math.Round(Math.Clamp(player.Energy, 0, 100), MidpointRounding.AwayFromZero);
        EnergyText = $"{EnergyPercent}%";

        PositionBadgeBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(shownPosition)));
        // An improvised starter's border takes the same fixed color used for improvised pitch
        // cards, while badge background and text still follow the shown position's sector.
        PositionBorderBrush = IsImprovised
            ? new SolidColorBrush(Color.Parse("#F59E0B"))
            : new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorColorHex(shownPosition)));
        PositionTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(shownPosition)));
    }

    public int PlayerId { get; }

    public int LineupSlot { get; }

    public string Name { get; }

    public string ShortName { get; }

    public string PositionCode { get; }

    public int Overall { get; }

    public string OverallText { get; }

    public int EnergyPercent { get; }

    public string EnergyText { get; }

    public bool IsStarter { get; }

    public bool IsImprovised { get; }

    public string NaturalPositionHint { get; }

    public string NaturalPositionSuffix { get; }

    public IBrush PositionBadgeBrush { get; }

    public IBrush PositionBorderBrush { get; }

    public IBrush PositionTextBrush { get; }
}
