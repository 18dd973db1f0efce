/*
 * Routes main-menu input: Enter runs the view model's continue-latest command when it can execute,
 * and the help button toggles a popup.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class MainMenuView : UserControl
{
    private void Root_OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (DataContext is not MainMenuViewModel vm) return;
        // Enter is marked handled only when the command runs; otherwise the key keeps routing.
        if (e.Key == Key.Enter && vm.ContinueLatestCommand.CanExecute(null))
        {
            vm.ContinueLatestCommand.Execute(null);
            e.Handled = true;
        }
    }

    private void ModosHelpButton_OnClick(object? sender, RoutedEventArgs e)
    {
        ModosHelpPopup.IsOpen = !ModosHelpPopup.IsOpen;
        e.Handled = true;
    }

    /// <summary>
    /// Resets IsOpen after any close, so the next button click reopens the popup.
    /// </summary>
    private void ModosHelpPopup_OnClosed(object? sender, EventArgs e) => ModosHelpPopup.IsOpen = false;
}
