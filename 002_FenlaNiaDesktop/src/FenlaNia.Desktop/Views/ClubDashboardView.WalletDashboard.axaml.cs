/*
 * Dashboard pointer and click handlers find the row or bar that was hit through the sender's
 * DataContext and pass it to the session on ClubDashboardWindowViewModel. A left press on a player
 * slot's name, or a click on the apply control, toggles that slot's info panel. A right-button
 * release on a name shows notifications filtered to that slot. Left and right clicks on a
 * standings tier bar open that tier's scoreboard page or its default team's player stats. Vacant
 * slots and unmatched data contexts are ignored.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using FenlaNia.Core;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class ClubDashboardView : UserControl
{
    public ClubDashboardView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Returns null when the sender is not a Control or its DataContext is not a
    /// PlayerSlotViewModel, so the callers' pattern matches fail and they return without acting.
    /// </summary>
    private static PlayerSlotViewModel? SlotFromSenderDataContext(object? sender)
    {
        return (sender as Control)?.DataContext as PlayerSlotViewModel;
    }

    private void NameFlow_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only left presses act here, because right clicks are handled on release.
        if (!e.GetCurrentPoint((Visual?)sender).Properties.IsLeftButtonPressed)
            return;
        if (SlotFromSenderDataContext(sender) is { IsVacant: false } slot && DataContext is ClubDashboardWindowViewModel vm)
            vm.Session.ToggleInfoPanel(slot);
    }

    private void NameFlow_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // The check uses the button that began the press, since a release event reports no held
        // buttons.
        if (e.InitialPressMouseButton != MouseButton.Right)
            return;
        if (SlotFromSenderDataContext(sender) is not { IsVacant: false } slot)
            return;
        if (DataContext is not ClubDashboardWindowViewModel { Session: { } session })
            return;
        session.ShowNotificationsFilteredToSlot(slot);
        // Marking the event handled stops the right-click release from routing to parent controls.
        e.Handled = true;
    }

    private void ApplyStuff_Click(object? sender, RoutedEventArgs e)
    {
        if (SlotFromSenderDataContext(sender) is not { IsVacant: false } slot)
            return;
        if (DataContext is not ClubDashboardWindowViewModel { Session: { } session })
            return;
        session.ToggleInfoPanel(slot);
        e.Handled = true;
    }

    private void FixtureRef_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint((Visual?)sender).Properties.IsLeftButtonPressed)
            return;
        // A click on a fixture reference always sets the scoreboard back to the first fixture,
        // index 0.
        if (DataContext is ClubDashboardWindowViewModel vm)
            vm.Session.ScoreboardActiveFixtureIndex = 0;
    }

    private static string? StandingsTierFromSender(object? sender)
    {
        if ((sender as Control)?.DataContext is not TierRecentResultBarViewModel bar)
            return null;
        // A null or empty DivisionTierKey falls back to Tier5, so a bar with key "" maps to Tier5
        // and a non-empty key is passed through unchanged.
        return string.IsNullOrEmpty(bar.DivisionTierKey)
            ? LeagueScheduleSimulationEngine.Tier5
            : bar.DivisionTierKey;
    }

    private void StandingsTierScoreboard_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint((Visual?)sender).Properties.IsLeftButtonPressed)
            return;
        // A sender that is not a TierRecentResultBarViewModel yields a null tier, and the handler
        // exits.
        if (DataContext is not ClubDashboardWindowViewModel vm || StandingsTierFromSender(sender) is not { } tier)
            return;
        vm.Session.ActivateStandingsScoreboardPageForTier(tier);
    }

    private void StandingsTierScoreboard_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (e.InitialPressMouseButton != MouseButton.Right)
            return;
        if (DataContext is not ClubDashboardWindowViewModel vm || StandingsTierFromSender(sender) is not { } tier)
            return;
        vm.Session.ShowScoreboardPlayerStatsForDefaultTeam(tier);
        e.Handled = true;
    }
}
