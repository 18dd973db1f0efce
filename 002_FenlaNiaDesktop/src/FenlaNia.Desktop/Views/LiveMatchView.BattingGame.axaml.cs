/*
 * Handles a live match view's events: it refreshes the level card label when the view model's
 * Batting changes, opens the subject page on click, and shows a player card for the current
 * batter.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class LiveMatchView : UserControl
{
    public LiveMatchView()
    {
        InitializeComponent();
        // Subscribes to the view model's change events each time a new data context is set.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is LiveMatchViewModel vm)
                vm.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(LiveMatchViewModel.Batting))
                        LevelCard.RefreshLabel();
                };
        };
    }

    private async void OnSubjectPageClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is LiveMatchViewModel vm)
            await vm.OpenSubjectPageAsync();
    }

    private void OnBattingAvatarTapped(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // A null batter, or a UserId of zero or less, shows no card.
        if (DataContext is LiveMatchViewModel vm && vm.Batting is { UserId: > 0 } b)
            this.ShowPlayerCard(new ViewModels.PlayerCardViewModel(b.UserId, b.Name, vm.Db), sender);
    }
}
