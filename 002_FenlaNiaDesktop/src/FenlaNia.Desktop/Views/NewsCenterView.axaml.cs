/*
 * Creates the news center user control; its constructor only calls InitializeComponent.
 */
using Avalonia.Controls;

namespace FenlaNia.Desktop.Views;

public partial class NewsCenterView : UserControl
{
    public NewsCenterView()
    {
        InitializeComponent();
    }
}
