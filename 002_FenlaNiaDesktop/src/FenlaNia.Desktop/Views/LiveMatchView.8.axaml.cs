using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Core;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.Services;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

/// <summary>
/// Live match viewer with pitch, speed selector, and commentary line.
/// </summary>
public partial class LiveMatchView : UserControl
{
    private ClubCrestPickerWindow? _openHomeCrestPickerForCompare;
    private ClubCrestPickerWindow? _openAwayCrestPickerForCompare;

    /// <summary>Suppress ClubCustomizeOverlay crest dialogs while an offline on-field swap runs.</summary>
    internal static bool SuppressLiveMatchClubOverlayCrestDialogs { get; set; }

    public LiveMatchView()
    {
        InitializeComponent();
        LiveSquadSurface.CloseLive += (_, _) => ApplySquadPanelChrome();
        LiveReferenceCompareOverlay.ComparePutGuideCrestRequested += OnLiveComparePutGuideCrestRequested;
        LiveReferenceCompareOverlay.CompareReferencePitchCrestRequested += OnLiveCompareReferencePitchCrestRequested;
        LiveMatchClubCustomizeOverlay.HomePitchCrestRequested += OnLiveHomePitchCrestRequested;
        LiveMatchClubCustomizeOverlay.AwayPitchCrestRequested += OnLiveAwayPitchCrestRequested;
    }

    /// <summary>Row template for another fixture: home side, score badge, away side.</summary>
    internal IDataTemplate OtherFixtureRowTemplate =>
        new FuncDataTemplate<PostMatchOtherFixtureViewModel>((_, _) => BuildOtherFixtureRow());

    private Control BuildOtherFixtureRow()
    {
        var row = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 7, 10, 7)
        };
        if (this.TryFindResource("BgSurfaceBrush", out var background))
            row.Background = background as IBrush;
        if (this.TryFindResource("BorderSubtleBrush", out var borderBrush))
            row.BorderBrush = borderBrush as IBrush;

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,*"),
            ColumnSpacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        row.Child = grid;

        var home = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(home, 0);
        var homeName = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        homeName.Bind(TextBlock.TextProperty, new Binding("HomeAbbreviation"));
        home.Children.Add(homeName);
        home.Children.Add(CreateOtherFixtureCrest(
            "HomePrimaryColor", "HomeSecondaryColor", "HomeAbbreviation", "HomeCrestFile"));
        grid.Children.Add(home);

        var scoreBadge = new Border
        {
            Padding = new Thickness(8, 2, 8, 2),
            MinWidth = 56
        };
        scoreBadge.Classes.Add("badge");
        Grid.SetColumn(scoreBadge, 1);
        var score = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        score.Bind(TextBlock.TextProperty, new Binding("ScoreText"));
        scoreBadge.Child = score;
        grid.Children.Add(scoreBadge);

        var away = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(away, 2);
        away.Children.Add(CreateOtherFixtureCrest(
            "AwayPrimaryColor", "AwaySecondaryColor", "AwayAbbreviation", "AwayCrestFile"));
        var awayName = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        awayName.Bind(TextBlock.TextProperty, new Binding("AwayAbbreviation"));
        away.Children.Add(awayName);

        var goldBadge = new Border
        {
            Padding = new Thickness(4, 1, 4, 1),
            Child = new TextBlock
            {
                Text = "C",
                FontSize = 9,
                FontWeight = FontWeight.Bold,
                Foreground = new SolidColorBrush(Color.Parse("#FCD34D"))
            }
        };
        goldBadge.Classes.Add("badge-gold");
        goldBadge.Bind(Visual.IsVisibleProperty, new Binding("ShowAwayGoldBadge"));
        away.Children.Add(goldBadge);
        grid.Children.Add(away);

        return row;
    }

    private static ClubCrestControl CreateOtherFixtureCrest(
        string primaryColorPath,
        string secondaryColorPath,
        string abbreviationPath,
        string crestFilePath)
    {
        var crest = new ClubCrestControl { CrestSize = 22 };
        crest.Bind(ClubCrestControl.PrimaryColorProperty, new Binding(primaryColorPath));
        crest.Bind(ClubCrestControl.SecondaryColorProperty, new Binding(secondaryColorPath));
        crest.Bind(ClubCrestControl.AbbreviationProperty, new Binding(abbreviationPath));
        crest.Bind(ClubCrestControl.CrestFileProperty, new Binding(crestFilePath));
        crest.Bind(ClubCrestControl.PackDirectoryProperty, new Binding("CrestPackDirectory"));
        return crest;
    }

    private MatchReferenceFixtureSummary? ResolveLiveReferenceFixtureForCrest(
        ClubCrestPickerContext context)
    {
        if (DataContext is not LiveMatchViewModel vm)
            return null;
        if (vm.LiveMatchActive && vm.ReferenceFixtureSummary != null)
            return vm.ReferenceFixtureSummary;
        if (vm.ReferenceFixtureSummary == null
            && LiveReferenceCompareOverlay.IsVisible
            && context == ClubCrestPickerContext.ComparePutGuide)
            return LiveReferenceCompareOverlay.GetReferenceSummaryForSlot(vm.ActiveSlot);
        return null;
    }

    private async Task OpenLiveCrestPickerCoreAsync(
        ClubCrestPickerContext context,
        string teamKeyOrPitchLetter,
        string logBucket)
    {
        var fx = ResolveLiveReferenceFixtureForCrest(context);
        await App.OpenClubCrestPickerAsync(this, teamKeyOrPitchLetter, context,
            fx?.HomeTeamName,
            fx?.AwayTeamName);
        App.RefreshMatchReferenceClubVisualsAfterCrestPick();
        App.LiveCrestList(
            "Live",
            $"{logBucket} crest picker closed ({teamKeyOrPitchLetter})",
            new { fx?.HomeTeamName, fx?.AwayTeamName, fx?.HomeTeamId, fx?.AwayTeamId });
    }

    private async void OnLiveComparePutGuideCrestRequested(string teamNameKey)
    {
        _openAwayCrestPickerForCompare?.Close();
        _openAwayCrestPickerForCompare = null;
        try
        {
            await OpenLiveCrestPickerCoreAsync(
                ClubCrestPickerContext.ComparePutGuide,
                teamNameKey,
                "compare putguide-live");
        }
        catch (Exception ex)
        {
            App.LiveCrestList(
                "Live",
                "compare putguide-live crest FAILED",
                new { teamNameKey, ex.GetType().Name, ex.Message, ex.StackTrace });
        }
    }

    private async void OnLiveCompareReferencePitchCrestRequested(string pitchLetter)
    {
        _openHomeCrestPickerForCompare?.Close();
        _openHomeCrestPickerForCompare = null;
        try
        {
            await OpenLiveCrestPickerCoreAsync(
                ClubCrestPickerContext.CompareReferencePitch,
                pitchLetter,
                "compare reference-pitch-live");
        }
        catch (Exception ex)
        {
            App.LiveCrestList(
                "Live",
                "compare reference-pitch-live crest FAILED",
                new { pitchLetter, ex.GetType().Name, ex.Message, ex.StackTrace });
        }
    }

    private async void OnLiveHomePitchCrestRequested()
    {
        try
        {
            await OpenLiveCrestPickerCoreAsync(
                ClubCrestPickerContext.HomeMatchPitchPrimary,
                "H",
                "home pitch-live");
        }
        catch (Exception ex)
        {
            App.LiveCrestList(
                "Live",
                "home pitch-live crest FAILED",
                new { ex.GetType().Name, ex.Message, ex.StackTrace });
        }
    }

    private async void OnLiveAwayPitchCrestRequested()
    {
        try
        {
            await OpenLiveCrestPickerCoreAsync(
                ClubCrestPickerContext.AwayMatchPitchPrimary,
                "A",
                "away pitch-live");
        }
        catch (Exception ex)
        {
            App.LiveCrestList(
                "Live",
                "away pitch-live crest FAILED",
                new { ex.GetType().Name, ex.Message, ex.StackTrace });
        }
    }

    private void OnLiveSquadPanelClosed(object sender, RoutedEventArgs e) => ApplySquadPanelChrome();
}
