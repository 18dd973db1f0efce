/*
 * Gives typed access to the main menu view model held in the control's DataContext.
 */
using Avalonia.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class MainMenuView : UserControl
{
    /// <summary>
    /// Null when DataContext is unset or of another type.
    /// </summary>
    public MainMenuViewModel? ViewModel => DataContext as MainMenuViewModel;
};
