/*
 * Turns snapshot records from the core layer into display objects for Avalonia views: standings
 * rows, competition and round pickers, fixture cards, the match detail screen and player leader
 * rows. Each constructor copies the snapshot fields it needs and computes every display string and
 * brush up front, so views bind only to get-only properties that are set once and have no logic
 * behind them. MatchDetailViewModel builds its goal lines, timeline rows and stat comparison rows
 * by passing each child snapshot to the smaller classes in this file. Club colours and crest file
 * names are passed through unchanged, together with the pack directory that the views use to find
 * crests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Media;
using FenlaNia.Core;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// One league table row. Every value is fixed at construction, so a changed table needs new
/// instances rather than updates to old ones.
/// </summary>
public sealed class StandingsFullRowViewModel
{
    public StandingsFullRowViewModel(StandingsRowSnapshot row, string packDirectory)
    {
        Position = row.Position;
        ClubId = row.Club.ClubId;
        ClubShortName = row.Club.ShortName;
        Abbreviation = row.Club.Abbreviation;
        PrimaryColor = row.Club.PrimaryColor;
        SecondaryColor = row.Club.SecondaryColor;
        CrestFile = row.Club.CrestFile;
        PackDirectory = packDirectory;

        Played = row.Played;
        Wins = row.Wins;
        Draws = row.Draws;
        Losses = row.Losses;
        GoalsFor = row.GoalsFor;
        GoalsAgainst = row.GoalsAgainst;
        GoalDifference = row.GoalDifference;
        // Only positive differences get an explicit plus sign; negative ones already carry their
        // minus from ToString. For example, 3 gives "+3", 0 gives "0" and -2 gives "-2".
        GoalDifferenceText = row.GoalDifference > 0 ? "+" + row.GoalDifference.ToString(CultureInfo.InvariantCulture) : row.GoalDifference.ToString(CultureInfo.InvariantCulture);
        Points = row.Points;
        IsPlayerClub = row.IsPlayerClub;
        Zone = row.Zone;

        // One badge per recent result, in the order the snapshot gives them. HasRecentForm lets
        // the view hide the form strip when the list is empty.
        RecentForm = row.RecentForm.Select(o => new FormBadgeViewModel(o)).ToList();
        HasRecentForm = RecentForm.Count > 0;

        // Leader, top-four and relegation zones each get their own accent colour; any other zone
        // value falls back to the neutral slate colour. A new brush is created for every row.
        ZoneBrush = row.Zone switch
        {
            StandingsZoneKind.Leader => new SolidColorBrush(Color.Parse("#F59E0B")),
            StandingsZoneKind.TopFour => new SolidColorBrush(Color.Parse("#10B981")),
            StandingsZoneKind.Relegation => new SolidColorBrush(Color.Parse("#EF4444")),
            _ => new SolidColorBrush(Color.Parse("#334155"))
        };

        // The player's own club gets a green-tinted background; all other clubs share the default
        // dark row colour.
        RowBackgroundBrush = row.IsPlayerClub ? new SolidColorBrush(Color.Parse("#14322B")) : new SolidColorBrush(Color.Parse("#11192B"));
    }

    public int Position { get; }
    public int ClubId { get; }
    public string ClubShortName { get; }
    public string Abbreviation { get; }
    public string PrimaryColor { get; }
    public string SecondaryColor { get; }
    public string CrestFile { get; }
    public string PackDirectory { get; }

    public int Played { get; }
    public int Wins { get; }
    public int Draws { get; }
    public int Losses { get; }
    public int GoalsFor { get; }
    public int GoalsAgainst { get; }
    public int GoalDifference { get; }
    public string GoalDifferenceText { get; }
    public int Points { get; }
    public bool IsPlayerClub { get; }
    public StandingsZoneKind Zone { get; }

    public IReadOnlyList<FormBadgeViewModel> RecentForm { get; }
    public bool HasRecentForm { get; }
    public IBrush ZoneBrush { get; }
    public IBrush RowBackgroundBrush { get; }
}

/// <summary>
/// IsSelected is fixed when the object is built, so showing a different selection means building
/// new option objects.
/// </summary>
public sealed class CompetitionOptionViewModel
{
    public CompetitionOptionViewModel(CompetitionOptionSnapshot option, bool isSelected)
    {
        CompetitionId = option.CompetitionId;
        Name = option.Name;
        Type = option.Type;
        DivisionLevel = option.DivisionLevel;
        IsPlayerCompetition = option.IsPlayerCompetition;
        IsSelected = isSelected;
    }

    public int CompetitionId { get; }
    public string Name { get; }
    public CompetitionType Type { get; }
    public int DivisionLevel { get; }
    public bool IsPlayerCompetition { get; }
    public bool IsSelected { get; }
}

public sealed class RoundOptionItemViewModel
{
    public RoundOptionItemViewModel(RoundScheduleSnapshot round)
    {
        RoundNumber = round.RoundNumber;
        IsCurrentRound = round.IsCurrentRound;
        IsAllCompleted = round.IsAllCompleted;
        // Uses the stage label when one is present, otherwise "Rodada N". The current-round marker
        // takes precedence over the completed tick. For example, stage "Final" in the current
        // round gives "Final (Atual)", and round 5 with every match completed gives "Rodada 5 ✓".
        Label = !string.IsNullOrWhiteSpace(round.StageLabel)
            ? round.StageLabel + (round.IsCurrentRound ? " (Atual)" : round.IsAllCompleted ? " ✓" : string.Empty)
            : $"Rodada {round.RoundNumber}{(round.IsCurrentRound ? " (Atual)" : round.IsAllCompleted ? " ✓" : string.Empty)}";
    }

    public int RoundNumber { get; }
    public bool IsCurrentRound { get; }
    public bool IsAllCompleted { get; }
    public string Label { get; }

    /// <summary>
    /// Returning Label means any control that shows the item by its string form displays the same
    /// text as templated views.
    /// </summary>
    public override string ToString() => Label;
}

public sealed class RoundFixtureItemViewModel
{
    public RoundFixtureItemViewModel(RoundFixtureSummarySnapshot fixture, string packDirectory)
    {
        FixtureId = fixture.FixtureId;
        RoundNumber = fixture.RoundNumber;

        HomeClubShortName = fixture.HomeClub.ShortName;
        HomeAbbreviation = fixture.HomeClub.Abbreviation;
        HomePrimaryColor = fixture.HomeClub.PrimaryColor;
        HomeSecondaryColor = fixture.HomeClub.SecondaryColor;
        HomeCrestFile = fixture.HomeClub.CrestFile;

        AwayClubShortName = fixture.AwayClub.ShortName;
        AwayAbbreviation = fixture.AwayClub.Abbreviation;
        AwayPrimaryColor = fixture.AwayClub.PrimaryColor;
        AwaySecondaryColor = fixture.AwayClub.SecondaryColor;
        AwayCrestFile = fixture.AwayClub.CrestFile;
        PackDirectory = packDirectory;

        // Any status other than Completed counts as scheduled, so IsScheduled and IsCompleted are
        // always opposites.
        IsCompleted = fixture.Status == FixtureStatus.Completed;
        IsScheduled = !IsCompleted;
        IsDerby = fixture.IsDerby;
        IsPlayerMatch = fixture.IsPlayerMatch;

        // A completed match shows its goals, plus the shootout score when both penalty counts are
        // present. For example, 2, 1 with penalties 4 and 3 gives "2 × 1 (4×3 pên.)". A match that
        // is not completed, or a completed one without both goal counts, shows a bare "×".
        ScoreDisplay = IsCompleted
            ? fixture.HomeGoals is int hg && fixture.AwayGoals is int ag
                ? $"{hg} × {ag}{(fixture.HomePenaltyGoals is int hpen && fixture.AwayPenaltyGoals is int apen ? $" ({hpen}×{apen} pên.)" : string.Empty)}"
                : "×"
            : "×";

        StatusLabel = IsCompleted ? "Ver resumo ›" : "Agendada";
        SubtitleText = IsCompleted
            ? BuildCompletedSubtitle(fixture.Attendance, fixture.ManOfTheMatchName)
            : "Aguardando simulação da rodada";
    }

    public int FixtureId { get; }
    public int RoundNumber { get; }
    public string HomeClubShortName { get; }
    public string HomeAbbreviation { get; }
    public string HomePrimaryColor { get; }
    public string HomeSecondaryColor { get; }
    public string HomeCrestFile { get; }
    public string AwayClubShortName { get; }
    public string AwayAbbreviation { get; }
    public string AwayPrimaryColor { get; }
    public string AwaySecondaryColor { get; }
    public string AwayCrestFile { get; }
    public string PackDirectory { get; }

    public bool IsCompleted { get; }
    public bool IsScheduled { get; }
    public bool IsDerby { get; }
    public bool IsPlayerMatch { get; }

    public string ScoreDisplay { get; }
    public string StatusLabel { get; }
    public string SubtitleText { get; }

    /// <summary>
    /// Builds the card subtitle for a finished match from the parts that are available. Null or
    /// zero attendance is left out. The attendance count uses the current culture's thousands
    /// separator through N0. If both parts are present they are joined with " • ", and if neither
    /// is present the text falls back to "Partida encerrada".
    /// </summary>
    private static string BuildCompletedSubtitle(int? attendance, string? motmName)
    {
        // Capacity 2 matches the two possible parts.
        var parts = new List<string>(2);
        if (attendance is int a && a > 0)
        {
            parts.Add($"Público: {a:N0}");
        }

        if (!string.IsNullOrWhiteSpace(motmName))
        {
            parts.Add($"Craque: {motmName}");
        }

        return parts.Count > 0 ? string.Join(" • ", parts) : "Partida encerrada";
    }
}

/// <summary>
/// Both values arrive as formatted strings, so each row can mix percentages and plain counts.
/// </summary>
public sealed class MatchStatComparisonRowViewModel
{
    public MatchStatComparisonRowViewModel(string label, string homeValue, string awayValue)
    {
        Label = label;
        HomeValue = homeValue;
        AwayValue = awayValue;
    }

    public string Label { get; }
    public string HomeValue { get; }
    public string AwayValue { get; }
}

public sealed class MatchGoalLineViewModel
{
    public MatchGoalLineViewModel(MatchGoalSummarySnapshot goal)
    {
        // Stoppage time is written after a plus sign only when it is positive. For example, minute
        // 45 with 2 stoppage minutes gives "45+2'", and with 0 it gives "45'".
        MinuteLabel = goal.StoppageMinute > 0 ? $"{goal.Minute}+{goal.StoppageMinute}'" : $"{goal.Minute}'";
        ScorerName = goal.ScorerName;
        // Without an assister the detail is just the goal origin. With one, the assister comes
        // first, for example "Assist.: Name • " followed by the origin label.
        DetailText = string.IsNullOrWhiteSpace(goal.AssisterName)
            ? goal.OriginLabel
            : "Assist.: " + goal.AssisterName + " • " + goal.OriginLabel;
    }

    public string MinuteLabel { get; }
    public string ScorerName { get; }
    public string DetailText { get; }
}

public sealed class MatchTimelineRowViewModel
{
    public MatchTimelineRowViewModel(MatchTimelineEventSnapshot ev)
    {
        // Uses the same minute format as goal lines, so the timeline and the goal lists show
        // identical stamps.
        MinuteLabel = ev.StoppageMinute > 0 ? $"{ev.Minute}+{ev.StoppageMinute}'" : $"{ev.Minute}'";
        BadgeText = ev.BadgeText;
        ClubAbbreviation = ev.ClubAbbreviation;
        Description = ev.Description;

        // Event types are grouped into four colour families: goals (including scored penalties and
        // rebound goals), red cards (direct or second yellow), yellow cards together with fouls,
        // and a blue default for everything else.
        BadgeBackground = ev.EventType switch
        {
            FenlaNia.Engine.Contracts.MatchEventType.Goal or FenlaNia.Engine.Contracts.MatchEventType.PenaltyScored or FenlaNia.Engine.Contracts.MatchEventType.PenaltyReboundGoal
                => new SolidColorBrush(Color.Parse("#11382D")),
            FenlaNia.Engine.Contracts.MatchEventType.DirectRedCard or FenlaNia.Engine.Contracts.MatchEventType.SecondYellowRedCard
                => new SolidColorBrush(Color.Parse("#3B1822")),
            FenlaNia.Engine.Contracts.MatchEventType.YellowCard or FenlaNia.Engine.Contracts.MatchEventType.Foul
                => new SolidColorBrush(Color.Parse("#3A280A")),
            _ => new SolidColorBrush(Color.Parse("#102C42"))
        };

        // The text colour uses exactly the same grouping as the background, so when an event type
        // is added to one switch it must be added to the other to keep each badge's colours
        // matched.
        BadgeForeground = ev.EventType switch
        {
            FenlaNia.Engine.Contracts.MatchEventType.Goal or FenlaNia.Engine.Contracts.MatchEventType.PenaltyScored or FenlaNia.Engine.Contracts.MatchEventType.PenaltyReboundGoal
                => new SolidColorBrush(Color.Parse("#6EE7B7")),
            FenlaNia.Engine.Contracts.MatchEventType.DirectRedCard or FenlaNia.Engine.Contracts.MatchEventType.SecondYellowRedCard
                => new SolidColorBrush(Color.Parse("#FCA5A5")),
            FenlaNia.Engine.Contracts.MatchEventType.YellowCard or FenlaNia.Engine.Contracts.MatchEventType.Foul
                => new SolidColorBrush(Color.Parse("#FCD34D")),
            _ => new SolidColorBrush(Color.Parse("#7DD3FC"))
        };
    }

    public string MinuteLabel { get; }
    public string BadgeText { get; }
    public string ClubAbbreviation { get; }
    public string Description { get; }
    public IBrush BadgeBackground { get; }
    public IBrush BadgeForeground { get; }
}

public sealed class MatchDetailViewModel
{
    public MatchDetailViewModel(FixtureMatchDetailSnapshot detail, string packDirectory)
    {
        FixtureId = detail.FixtureId;
        // Cup matches use "Copa • stage • stadium" only when a stage label exists. Otherwise,
        // including a cup match with a blank stage, the header shows the round number and stadium.
        RoundHeader = detail.IsCup && !string.IsNullOrWhiteSpace(detail.StageLabel)
            ? "Copa • " + detail.StageLabel + " • " + detail.StadiumName
            : $"Rodada {detail.RoundNumber} • {detail.StadiumName}";
        // Attendance is always shown here, even when it is zero, unlike the fixture card subtitle,
        // which leaves zero out.
        AttendanceLabel = $"Público: {detail.Attendance:N0} torcedores";
        IsDerby = detail.IsDerby;

        HomeClubName = detail.HomeClub.ShortName;
        HomeAbbreviation = detail.HomeClub.Abbreviation;
        HomePrimaryColor = detail.HomeClub.PrimaryColor;
        HomeSecondaryColor = detail.HomeClub.SecondaryColor;
        HomeCrestFile = detail.HomeClub.CrestFile;

        AwayClubName = detail.AwayClub.ShortName;
        AwayAbbreviation = detail.AwayClub.Abbreviation;
        AwayPrimaryColor = detail.AwayClub.PrimaryColor;
        AwaySecondaryColor = detail.AwayClub.SecondaryColor;
        AwayCrestFile = detail.AwayClub.CrestFile;
        PackDirectory = packDirectory;

        // Shows only regular goals; any shootout score that the fixture card displays is not
        // included here.
        ScoreLabel = $"{detail.HomeGoals} × {detail.AwayGoals}";
        // Visibility depends only on the name. The label adds the club abbreviation in parentheses
        // when one is present, and otherwise falls back to the name, or to an empty string if the
        // name is null.
        HasManOfTheMatch = !string.IsNullOrWhiteSpace(detail.ManOfTheMatchName);
        ManOfTheMatchLabel = !string.IsNullOrWhiteSpace(detail.ManOfTheMatchClubAbbreviation)
            ? detail.ManOfTheMatchName + " (" + detail.ManOfTheMatchClubAbbreviation + ")"
            : detail.ManOfTheMatchName ?? string.Empty;

        HomeGoalsList = detail.HomeGoalsList.Select(g => new MatchGoalLineViewModel(g)).ToList();
        AwayGoalsList = detail.AwayGoalsList.Select(g => new MatchGoalLineViewModel(g)).ToList();
        // Lets the view hide the goals section only when both teams have no goal lines.
        HasAnyGoals = HomeGoalsList.Count > 0 || AwayGoalsList.Count > 0;

        TimelineEvents = detail.KeyEvents.Select(e => new MatchTimelineRowViewModel(e)).ToList();
        HasTimelineEvents = TimelineEvents.Count > 0;

        var rows = new List<MatchStatComparisonRowViewModel>();
        // Statistic rows are built only when both teams have stats; if either side is missing,
        // StatRows stays empty and HasStats is false.
        if (detail.HomeStats is { } home && detail.AwayStats is { } away)
        {
            var inv = CultureInfo.InvariantCulture;
            // The "0" format rounds possession to a whole number with invariant culture, so a
            // value of 54.6 would show as "55%". The remaining rows print plain counts.
            rows.Add(new MatchStatComparisonRowViewModel("Posse de bola", home.PossessionPercent.ToString("0", inv) + "%", away.PossessionPercent.ToString("0", inv) + "%"));
            rows.Add(new MatchStatComparisonRowViewModel("Finalizações", home.Shots.ToString(inv), away.Shots.ToString(inv)));
            rows.Add(new MatchStatComparisonRowViewModel("Chutes no alvo", home.ShotsOnTarget.ToString(inv), away.ShotsOnTarget.ToString(inv)));
            rows.Add(new MatchStatComparisonRowViewModel("Grandes chances", home.BigChances.ToString(inv), away.BigChances.ToString(inv)));
            rows.Add(new MatchStatComparisonRowViewModel("Escanteios", home.Corners.ToString(inv), away.Corners.ToString(inv)));
            rows.Add(new MatchStatComparisonRowViewModel("Faltas", home.Fouls.ToString(inv), away.Fouls.ToString(inv)));
            rows.Add(new MatchStatComparisonRowViewModel("Defesas do goleiro", home.Saves.ToString(inv), away.Saves.ToString(inv)));
            rows.Add(new MatchStatComparisonRowViewModel("Cartões amarelos", home.YellowCards.ToString(inv), away.YellowCards.ToString(inv)));
            rows.Add(new MatchStatComparisonRowViewModel("Cartões vermelhos", home.RedCards.ToString(inv), away.RedCards.ToString(inv)));
        }

        StatRows = rows;
        HasStats = rows.Count > 0;
    }

    public int FixtureId { get; }
    public string RoundHeader { get; }
    public string AttendanceLabel { get; }
    public bool IsDerby { get; }

    public string HomeClubName { get; }
    public string HomeAbbreviation { get; }
    public string HomePrimaryColor { get; }
    public string HomeSecondaryColor { get; }
    public string HomeCrestFile { get; }

    public string AwayClubName { get; }
    public string AwayAbbreviation { get; }
    public string AwayPrimaryColor { get; }
    public string AwaySecondaryColor { get; }
    public string AwayCrestFile { get; }
    public string PackDirectory { get; }

    public string ScoreLabel { get; }
    public bool HasManOfTheMatch { get; }
    public string ManOfTheMatchLabel { get; }

    public IReadOnlyList<MatchGoalLineViewModel> HomeGoalsList { get; }
    public IReadOnlyList<MatchGoalLineViewModel> AwayGoalsList { get; }
    public bool HasAnyGoals { get; }

    public IReadOnlyList<MatchStatComparisonRowViewModel> StatRows { get; }
    public bool HasStats { get; }

    public IReadOnlyList<MatchTimelineRowViewModel> TimelineEvents { get; }
    public bool HasTimelineEvents { get; }
}

/// <summary>
/// Rank comes from the caller rather than from the entry, so the caller decides how rows are
/// numbered.
/// </summary>
public sealed class LeaderPlayerRowViewModel
{
    public LeaderPlayerRowViewModel(int displayRank, LeaderEntrySnapshot entry, string packDirectory)
    {
        Rank = displayRank;
        PlayerId = entry.PlayerId;
        PlayerName = entry.PlayerName;
        // The position label is the enum member name as given by ToString, with no translation.
        PositionLabel = entry.Position.ToString();
        ClubShortName = entry.Club.ShortName;
        ClubAbbreviation = entry.Club.Abbreviation;
        PrimaryColor = entry.Club.PrimaryColor;
        SecondaryColor = entry.Club.SecondaryColor;
        CrestFile = entry.Club.CrestFile;
        PackDirectory = packDirectory;
        IsPlayerClub = entry.IsPlayerClub;

        MatchesPlayed = entry.MatchesPlayed;
        Goals = entry.Goals;
        HeaderGoals = entry.HeaderGoals;
        FreeKickGoals = entry.FreeKickGoals;
        PenaltyGoals = entry.PenaltyGoals;
        Assists = entry.Assists;
        // The average rating is always formatted with Brazilian Portuguese rules, which use a
        // decimal comma, whatever the current culture. For example, 7.456 gives "7,46".
        AverageRatingText = entry.AverageRating.ToString("0.00", CultureInfo.GetCultureInfo("pt-BR"));

        // Uses the same pair of row colours as the standings table, so the player's club is
        // highlighted the same way in both lists.
        RowBackgroundBrush = entry.IsPlayerClub ? new SolidColorBrush(Color.Parse("#14322B")) : new SolidColorBrush(Color.Parse("#11192B"));
    }

    public int Rank { get; }
    public int PlayerId { get; }
    public string PlayerName { get; }
    public string PositionLabel { get; }
    public string ClubShortName { get; }
    public string ClubAbbreviation { get; }
    public string PrimaryColor { get; }
    public string SecondaryColor { get; }
    public string CrestFile { get; }
    public string PackDirectory { get; }
    public bool IsPlayerClub { get; }

    public int MatchesPlayed { get; }
    public int Goals { get; }
    public int HeaderGoals { get; }
    public int FreeKickGoals { get; }
    public int PenaltyGoals { get; }
    public int Assists { get; }
    public string AverageRatingText { get; }
    public IBrush RowBackgroundBrush { get; }
}
