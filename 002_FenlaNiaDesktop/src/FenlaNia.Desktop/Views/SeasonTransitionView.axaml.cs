using Avalonia.Controls;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Engine.Progression;

namespace FenlaNia.Desktop.Views;

public partial class SeasonTransitionView : UserControl
{
    public SeasonTransitionView()
    {
        InitializeComponent();
    }
}
