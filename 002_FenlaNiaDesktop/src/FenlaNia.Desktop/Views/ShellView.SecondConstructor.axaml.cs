/*
 * Declares a parameterless ShellView constructor whose only work is building the view through
 * InitializeComponent.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Engine;
using FenlaNia.Engine.GameStates;

namespace FenlaNia.Desktop.Views;

public partial class ShellView : UserControl
{
    public ShellView()
    {
        InitializeComponent();
    }
}
