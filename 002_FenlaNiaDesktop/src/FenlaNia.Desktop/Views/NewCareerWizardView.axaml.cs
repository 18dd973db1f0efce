/*
 * Loads the wizard view's markup when built and exposes its data context as the wizard view model.
 */
using Avalonia.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class NewCareerWizardView : UserControl
{
    public NewCareerWizardView() => InitializeComponent();
    /// <summary>
    /// Null when the DataContext is unset or holds another type.
    /// </summary>
    public NewCareerWizardViewModel? ViewModel => DataContext as NewCareerWizardViewModel;
}
