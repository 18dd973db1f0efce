/*
 * Builds the market view and keeps a shared template that creates stack panels spaced ten units
 * apart.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;

namespace FenlaNia.Desktop.Views;

public partial class MarketView : UserControl
{
    private static readonly ITemplate<Panel?> SpacedPanelTemplate = new FuncTemplate<Panel?>(BuildSpacedPanel);

    public MarketView()
    {
        InitializeComponent();
    }

    private static Panel? BuildSpacedPanel()
    {
        var panel = new StackPanel();
        // Template priority lets a Spacing set locally on the panel override this value.
        panel.SetValue(StackPanel.SpacingProperty, 10d, BindingPriority.Template);
        return panel;
    }
}
