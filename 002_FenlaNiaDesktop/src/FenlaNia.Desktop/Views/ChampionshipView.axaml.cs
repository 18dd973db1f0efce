/*
 * Avalonia user control that loads its markup and exposes its data context typed.
 */
using Avalonia.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class ChampionshipView : UserControl
{
    public ChampionshipView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null when DataContext is unset or another type, because the as-cast never throws.
    /// </summary>
    public ChampionshipViewModel? ViewModel => DataContext as ChampionshipViewModel;
}
