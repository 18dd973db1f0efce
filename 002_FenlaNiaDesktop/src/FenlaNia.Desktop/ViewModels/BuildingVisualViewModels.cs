/*
 * Wraps core data (club definitions, match outcomes, standings rows, alerts, sector ratings, news
 * and job offers) as view models that expose display strings and Avalonia brushes. Most classes
 * work out every value once in the constructor and never change it afterwards. ClubChoiceViewModel
 * also carries a selection flag that raises change notifications. JobOfferItemViewModel instead
 * reads through to its wrapped offer on each property access. Colours are picked with switches
 * over core enums or flags, and any case without its own arm falls to a shared default palette.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using FenlaNia.Core.Packs;
using FenlaNia.Desktop.Services;
using FenlaNia.Core.Competitions;
using FenlaNia.Core.Finance;
using FenlaNia.Core.Seasons;
using System.Globalization;

namespace FenlaNia.Desktop.ViewModels;

public sealed partial class ClubChoiceViewModel : ObservableObject
{
    public ClubChoiceViewModel(ClubDefinition club, string packDirectory)
    {
        // A null club throws at once, but packDirectory is stored as given with no check.
        Club = club ?? throw new ArgumentNullException(nameof(club));
        PackDirectory = packDirectory;

        // The rating, star text, cash text and stadium text are computed once from the
        // definition's initial values and are not refreshed later.
        StarRating = ClubVisualHelper.CalculateStarRating(club.TargetSquadLevel, club.InitialReputation);
        StarsDisplay = ClubVisualHelper.FormatStars(StarRating);
        InitialCashDisplay = FinancialEngine.FormatCurrency(club.InitialCash);
        // N0 adds group separators using the current culture and drops decimals, so a capacity of
        // 45000 shows as "45,000" under en-US.
        StadiumDisplay = $"{club.StadiumName} ({club.StadiumCapacity:N0})";
    }

    public ClubDefinition Club { get; }
    public string PackDirectory { get; }

    public int Id => Club.Id;
    public string Name => Club.Name;
    public string ShortName => Club.ShortName;
    public string Abbreviation => Club.Abbreviation;
    public string State => Club.State;
    /// <summary>
    /// A level of zero or below is treated as level 1, so the label below always has a valid
    /// starting letter.
    /// </summary>
    public int DivisionLevel =>
        Club.DivisionLevel > 0
            ? Club.DivisionLevel
            : 1;
    /// <summary>
    /// The letter is an offset from 'A', so level 2 gives 'B' and level 3 gives 'C'. Level 1 is
    /// written out directly, although the formula would give the same "Série A".
    /// </summary>
    public string DivisionLabel => DivisionLevel == 1 ? "Série A" : $"Série {(char)('A' + (DivisionLevel - 1))}";
    public string ShortNameWithState => $"{Club.ShortName} • {Club.State} ({DivisionLabel})";

    public string PrimaryColor => Club.PrimaryColor;
    public string SecondaryColor => Club.SecondaryColor;
    public string CrestFile => Club.CrestFile;

    public int Reputation => Club.InitialReputation;
    public int TargetSquadLevel => Club.TargetSquadLevel;

    public int StarRating { get; }
    public string StarsDisplay { get; }
    public string InitialCashDisplay { get; }
    public string StadiumDisplay { get; }

    /// <summary>
    /// The toolkit generates a public IsSelected property from this field. Its setter raises
    /// PropertyChanged, so views bound to it update when a club is chosen or cleared.
    /// </summary>
    [ObservableProperty]
    [SuppressMessage(
        "Design",
        "MVVMTK0034:Direct field reference to [ObservableProperty] backing field",
        Justification = "The shared view source uses the generated property setter to raise change notifications.")]
    private bool _isSelected;
}

public sealed class FormBadgeViewModel
{
    public FormBadgeViewModel(MatchOutcome outcome)
    {
        Outcome = outcome;
        // Only Win and Draw have their own arms. Loss and any other outcome value fall to the
        // default "D" and take the same palette in all three brush switches.
        Letter = outcome switch
        {
            MatchOutcome.Win => "V",
            MatchOutcome.Draw => "E",
            _ => "D"
        };

        BackgroundBrush = outcome switch
        {
            MatchOutcome.Win => new SolidColorBrush(Color.Parse("#11382D")),
            MatchOutcome.Draw => new SolidColorBrush(Color.Parse("#3A280A")),
            _ => new SolidColorBrush(Color.Parse("#3B1822"))
        };
        BorderBrush = outcome switch
        {
            MatchOutcome.Win => new SolidColorBrush(Color.Parse("#10B981")),
            MatchOutcome.Draw => new SolidColorBrush(Color.Parse("#F59E0B")),
            _ => new SolidColorBrush(Color.Parse("#EF4444"))
        };
        ForegroundBrush = outcome switch
        {
            MatchOutcome.Win => new SolidColorBrush(Color.Parse("#6EE7B7")),
            MatchOutcome.Draw => new SolidColorBrush(Color.Parse("#FCD34D")),
            _ => new SolidColorBrush(Color.Parse("#FCA5A5"))
        };
    }

    public MatchOutcome Outcome { get; }
    public string Letter { get; }
    public IBrush BackgroundBrush { get; }
    public IBrush BorderBrush { get; }
    public IBrush ForegroundBrush { get; }
}

public sealed class StandingsMiniRowViewModel
{
    /// <summary>
    /// The constructor dereferences row.Club, so a snapshot whose club is null throws here.
    /// </summary>
    public StandingsMiniRowViewModel(
        StandingsRowSnapshot row,
        string packDirectory)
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
        GoalDifference = row.GoalDifference;
        Points = row.Points;
        IsPlayerClub = row.IsPlayerClub;
        Zone = row.Zone;
        // Only a positive difference gets a plus sign, so 3 becomes "+3", 0 stays "0" and -2
        // becomes "-2". The invariant culture keeps the digits and minus sign the same under every
        // user culture.
        GoalDifferenceText = row.GoalDifference > 0
            ? "+" + row.GoalDifference.ToString(CultureInfo.InvariantCulture)
            : row.GoalDifference.ToString(CultureInfo.InvariantCulture);
        // Leader, TopFour and Relegation each get a distinct stripe colour. Every other zone
        // shares the neutral default.
        ZoneBrush = row.Zone switch
        {
            StandingsZoneKind.Leader => new SolidColorBrush(Color.Parse("#F59E0B")),
            StandingsZoneKind.TopFour => new SolidColorBrush(Color.Parse("#10B981")),
            StandingsZoneKind.Relegation => new SolidColorBrush(Color.Parse("#EF4444")),
            _ => new SolidColorBrush(Color.Parse("#334155"))
        };
        // The row background depends only on IsPlayerClub, which sets the player's club apart from
        // the rest of the table.
        RowBackgroundBrush = row.IsPlayerClub
            ? new SolidColorBrush(Color.Parse("#14322B"))
            : new SolidColorBrush(Color.Parse("#11192B"));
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
    public int GoalDifference { get; }
    public string GoalDifferenceText { get; }
    public int Points { get; }
    public bool IsPlayerClub { get; }
    public StandingsZoneKind Zone { get; }
    public IBrush ZoneBrush { get; }
    public IBrush RowBackgroundBrush { get; }
}

public sealed class DashboardAlertItemViewModel
{
    public DashboardAlertItemViewModel(string badge, string title, string detail, bool isCritical)
    {
        Badge = badge;
        Title = title;
        Detail = detail;
        IsCritical = isCritical;
        // The isCritical flag picks between two fixed palettes for the fill, border and text
        // brushes, always together.
        BadgeBrush = isCritical
            ? new SolidColorBrush(Color.Parse("#3B1822"))
            : new SolidColorBrush(Color.Parse("#3A280A"));
        BadgeBorderBrush = isCritical
            ? new SolidColorBrush(Color.Parse("#EF4444"))
            : new SolidColorBrush(Color.Parse("#F59E0B"));
        BadgeTextBrush = isCritical
            ? new SolidColorBrush(Color.Parse("#FCA5A5"))
            : new SolidColorBrush(Color.Parse("#FCD34D"));
    }

    public string Badge { get; }
    public string Title { get; }
    public string Detail { get; }
    public bool IsCritical { get; }
    public IBrush BadgeBrush { get; }
    public IBrush BadgeBorderBrush { get; }
    public IBrush BadgeTextBrush { get; }
}

public sealed class SectorComparisonRowViewModel
{
    public SectorComparisonRowViewModel(string sectorLabel, int playerValue, int opponentValue)
    {
        SectorLabel = sectorLabel;
        PlayerValue = playerValue;
        OpponentValue = opponentValue;

        // The floor of 1 prevents division by zero. When both values are 0, the player share is 0
        // and the opponent share is 100.
        var total = Math.Max(1, playerValue + opponentValue);
        PlayerSharePercent = Math.Round(playerValue / (double)total * 100d, 1);
        // The opponent share is derived by subtraction, so the two shares always add up to 100.
        // For example, values 1 and 2 give a total of 3, a player share of 33.3 and an opponent
        // share of 66.7.
        OpponentSharePercent = Math.Round(100d - PlayerSharePercent, 1);

        // A value of 95 maps to the full 110-unit width. The result is then clamped to between 12
        // and 110: 47.5 gives 55, 5 gives about 5.8 and is raised to 12, and 100 gives about 115.8
        // and is capped at 110.
        const double maxDisplayValue = 95d;
        PlayerBarWidth = Math.Clamp(playerValue / maxDisplayValue * 110d, 12d, 110d);
        OpponentBarWidth = Math.Clamp(opponentValue / maxDisplayValue * 110d, 12d, 110d);

        // On a tie, only the player's value is highlighted. The opponent's value is highlighted
        // only when it is strictly greater.
        PlayerValueBrush = playerValue >= opponentValue
            ? new SolidColorBrush(Color.Parse("#34D399"))
            : new SolidColorBrush(Color.Parse("#CBD5E1"));
        OpponentValueBrush = opponentValue > playerValue
            ? new SolidColorBrush(Color.Parse("#38BDF8"))
            : new SolidColorBrush(Color.Parse("#CBD5E1"));
    }

    public string SectorLabel { get; }
    public int PlayerValue { get; }
    public int OpponentValue { get; }
    public double PlayerSharePercent { get; }
    public double OpponentSharePercent { get; }
    public double PlayerBarWidth { get; }
    public double OpponentBarWidth { get; }
    public IBrush PlayerValueBrush { get; }
    public IBrush OpponentValueBrush { get; }
}

public sealed class DashboardHeadlineItemViewModel
{
    public DashboardHeadlineItemViewModel(NewsHeadlineSnapshot news)
    {
        // When the snapshot has no badge label, a label is built from the round number, so round 7
        // becomes "R7".
        RoundLabel = news.RoundBadgeLabel ?? $"R{news.RoundNumber}";
        CategoryLabel = news.CategoryLabel;
        Headline = news.Headline;
        Body = news.Body;
        IsPlayerRelated = news.IsPlayerRelated;
        // Transfer and Injury news get their own fill and text colours. Every other category
        // shares the default pair.
        CategoryBrush = news.Category switch
        {
            FenlaNia.Core.NewsCategory.Transfer => new SolidColorBrush(Color.Parse("#3A280A")),
            FenlaNia.Core.NewsCategory.Injury => new SolidColorBrush(Color.Parse("#3B1822")),
            _ => new SolidColorBrush(Color.Parse("#11382D"))
        };
        CategoryTextBrush = news.Category switch
        {
            FenlaNia.Core.NewsCategory.Transfer => new SolidColorBrush(Color.Parse("#FCD34D")),
            FenlaNia.Core.NewsCategory.Injury => new SolidColorBrush(Color.Parse("#FCA5A5")),
            _ => new SolidColorBrush(Color.Parse("#6EE7B7"))
        };
    }

    public string RoundLabel { get; }
    public string CategoryLabel { get; }
    public string Headline { get; }
    public string Body { get; }
    public bool IsPlayerRelated { get; }
    public IBrush CategoryBrush { get; }
    public IBrush CategoryTextBrush { get; }
}

public sealed class JobOfferItemViewModel
{
    /// <summary>
    /// The offer is kept by reference with no null check. Each property reads from it when
    /// accessed, no change notifications are raised, and a null offer throws on the first property
    /// read.
    /// </summary>
    private readonly ClubJobOffer _offer;

    public JobOfferItemViewModel(ClubJobOffer offer)
    {
        _offer = offer;
    }

    public int ClubId => _offer.ClubId;
    public string ClubName => _offer.ClubName;
    public string ClubShortName => _offer.ClubShortName;
    /// <summary>
    /// This uses the same letter offset as ClubChoiceViewModel, but the level is taken as given,
    /// with no floor of 1. Level 2 gives "Série B".
    /// </summary>
    public string DivisionLabel =>
        _offer.DivisionLevel == 1
            ? "Série A"
            : $"Série {(char)('A' + _offer.DivisionLevel - 1)}";
    public string ObjectiveDescription => _offer.ObjectiveDescription;
    public string Reason => _offer.Reason;
}
