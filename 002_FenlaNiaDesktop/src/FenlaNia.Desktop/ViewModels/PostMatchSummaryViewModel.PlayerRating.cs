/*
 * Builds post-match summary rows. PostMatchPlayerRatingViewModel turns one PlayerMatchReport into
 * minutes, energy and rating text, sector-coloured position brushes, and icon lists passed to
 * PlayerStatusIndicatorsViewModel. PostMatchOtherFixtureViewModel copies each club's identity, the
 * score and the derby flag from a fixture snapshot, together with the pack directory. Both do all
 * their work in the constructor and expose read-only properties. Every brush here is a new
 * instance per row, not a shared static.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Media;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

public sealed class PostMatchPlayerRatingViewModel
{
    public PostMatchPlayerRatingViewModel(PlayerMatchReport report)
    {
        PlayerId = report.PlayerId;
        Name = report.Name;
        ShortName = SquadFormationLayout.FormatShortPlayerName(report.Name);
        PositionCode = report.Position.ToString();
        MinutesText = $"{report.MinutesPlayed}'";
        // The value is clamped to 0–100 and then rounded half away from zero, so 72.5 becomes 73,
        // 104.2 becomes 100 and -3 becomes 0.
        FinalEnergyPercent = (int)Math.Round(Math.Clamp(report.FinalEnergy, 0d, 100d), MidpointRounding.AwayFromZero);
        EnergyText = $"{FinalEnergyPercent}%";
        Rating = report.Rating;
        // The rating is always present here and uses pt-BR formatting with one decimal, so 6.8
        // shows "6,8".
        RatingText = report.Rating.ToString("0.0", CultureInfo.GetCultureInfo("pt-BR"));
        IsManOfTheMatch = report.IsManOfTheMatch;

        // Cores do setor da posição do jogador
        var posFamily = report.Position;
        PositionBadgeBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(posFamily)));
        PositionBorderBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorColorHex(posFamily)));
        PositionTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(posFamily)));

        // Uses the same thresholds as the live row but has no null case, so anything below 5.8
        // gets the low brush.
        RatingBrush = report.Rating switch
        {
            >= 7.5 => new SolidColorBrush(Color.Parse("#6EE7B7")),
            >= 6.5 => new SolidColorBrush(Color.Parse("#7DD3FC")),
            >= 5.8 => new SolidColorBrush(Color.Parse("#E2E8F0")),
            _ => new SolidColorBrush(Color.Parse("#FCA5A5")),
        };

        // The man of the match gets a distinct background; every other player gets the default row
        // background.
        RowBackgroundBrush = report.IsManOfTheMatch
            ? new SolidColorBrush(Color.Parse("#2B210B"))
            : new SolidColorBrush(Color.Parse("#11192B"));

        // The order is star, goals, then assists, and a count is added only above one: two goals
        // give "⚽×2" and one goal gives "⚽".
        var badges = new List<string>(3);
        if (report.IsManOfTheMatch)
            badges.Add("★");
        if (report.Goals > 0)
            badges.Add(report.Goals > 1 ? $"⚽×{report.Goals}" : "⚽");
        if (report.Assists > 0)
            badges.Add(report.Assists > 1 ? $"🎯×{report.Assists}" : "🎯");

        // Red card and injury (InjuryRounds above zero) are separate checks, so both icons can
        // appear together.
        var status = new List<string>(2);
        if (report.RedCard)
            status.Add("🟥");
        if (report.InjuryRounds > 0)
            status.Add("🤕");

        // The yellow flag is cleared when there is a red card. A report with two yellows and
        // RedCard shows only the red icon.
        BadgeIndicators = new PlayerStatusIndicatorsViewModel(badges, report.YellowCards > 0 && !report.RedCard, status);
    }

    public int PlayerId { get; }

    public string Name { get; }

    public string ShortName { get; }

    public string PositionCode { get; }

    public string MinutesText { get; }

    public int FinalEnergyPercent { get; }

    public string EnergyText { get; }

    public double Rating { get; }

    public string RatingText { get; }

    public bool IsManOfTheMatch { get; }

    public PlayerStatusIndicatorsViewModel BadgeIndicators { get; }

    public IBrush PositionBadgeBrush { get; }

    public IBrush PositionBorderBrush { get; }

    public IBrush PositionTextBrush { get; }

    public IBrush RatingBrush { get; }

    public IBrush RowBackgroundBrush { get; }
}

public sealed class PostMatchOtherFixtureViewModel
{
    /// <summary>
    /// packDirectory is stored exactly as given next to each club's CrestFile; this class does not
    /// combine the two.
    /// </summary>
    public PostMatchOtherFixtureViewModel(PostMatchFixtureSummarySnapshot fixture, string packDirectory)
    {
        FixtureId = fixture.FixtureId;

        HomeShortName = fixture.HomeClub.ShortName;
        HomeAbbreviation = fixture.HomeClub.Abbreviation;
        HomePrimaryColor = fixture.HomeClub.PrimaryColor;
        HomeSecondaryColor = fixture.HomeClub.SecondaryColor;
        HomeCrestFile = fixture.HomeClub.CrestFile;

        AwayShortName = fixture.AwayClub.ShortName;
        AwayAbbreviation = fixture.AwayClub.Abbreviation;
        AwayPrimaryColor = fixture.AwayClub.PrimaryColor;
        AwaySecondaryColor = fixture.AwayClub.SecondaryColor;
        AwayCrestFile = fixture.AwayClub.CrestFile;

        PackDirectory = packDirectory;
        // The home score comes first, so 2 home goals and 1 away goal give "2 × 1".
        ScoreText = $"{fixture.HomeGoals} × {fixture.AwayGoals}";
        IsDerby = fixture.IsDerby;
    }

    public int FixtureId { get; }

    public string HomeShortName { get; }

    public string HomeAbbreviation { get; }

    public string HomePrimaryColor { get; }

    public string HomeSecondaryColor { get; }

    public string HomeCrestFile { get; }

    public string AwayShortName { get; }

    public string AwayAbbreviation { get; }

    public string AwayPrimaryColor { get; }

    public string AwaySecondaryColor { get; }

    public string AwayCrestFile { get; }

    public string PackDirectory { get; }

    public string ScoreText { get; }

    public bool IsDerby { get; }
}
