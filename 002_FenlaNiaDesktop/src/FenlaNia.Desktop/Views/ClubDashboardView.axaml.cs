/*
 * Finishes the dashboard in code after the markup loads. The constructor swaps in item panels for
 * the offers, alerts and headlines lists, and item templates for the offers and alerts lists. Each
 * alert row is a bordered card. Its badge, title and detail text and its badge colours are bound
 * to the alert item, while the title and detail colours come from theme resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using FenlaNia.Desktop.Services;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class ClubDashboardView : UserControl
{
    public ClubDashboardView()
    {
        // This must run first, so that the named lists exist before their panels and templates are
        // replaced.
        InitializeComponent();
        JobOffersList.ItemsPanel = CreateOffersItemsPanel();
        JobOffersList.ItemTemplate = CreateJobOfferTemplate();
        AlertsList.ItemsPanel = CreateAlertItemsPanel();
        AlertsList.ItemTemplate = CreateAlertItemTemplate();
        HeadlinesList.ItemsPanel = CreateCompactItemsPanel();
    }

    private IDataTemplate CreateAlertItemTemplate()
    {
        // Both lambda arguments are ignored, and each row gets a fresh control tree whose bindings
        // resolve against the alert item the list presents.
        return new FuncDataTemplate<DashboardAlertItemViewModel>((_, _) => BuildAlertItem());
    }

    private Control BuildAlertItem()
    {
        var border = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 7, 10, 7)
        };
        // The background and border colours are bound per item, so each card takes its colours
        // from its own alert's badge brushes.
        border.Bind(Border.BackgroundProperty, new Binding("BadgeBrush"));
        border.Bind(Border.BorderBrushProperty, new Binding("BadgeBorderBrush"));

        var content = new StackPanel { Spacing = 2 };
        border.Child = content;

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        content.Children.Add(header);

        var severity = new TextBlock
        {
            FontSize = 10,
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        severity.Bind(TextBlock.TextProperty, new Binding("Badge"));
        severity.Bind(TextBlock.ForegroundProperty, new Binding("BadgeTextBrush"));
        header.Children.Add(severity);

        var title = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Bold,
            Foreground = this.FindResource("TextPrimaryBrush") as IBrush
        };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        header.Children.Add(title);

        var message = new TextBlock
        {
            FontSize = 12,
            Foreground = this.FindResource("TextSecondaryBrush") as IBrush,
            TextWrapping = TextWrapping.Wrap
        };
        message.Bind(TextBlock.TextProperty, new Binding("Detail"));
        content.Children.Add(message);

        return border;
    }

    private static ITemplate<Panel?> CreateAlertItemsPanel()
    {
        return new FuncTemplate<Panel?>(() =>
        {
            var panel = new StackPanel();
            // The spacing is set at template priority rather than as a local value, so a local
            // value set later takes precedence.
            panel.SetValue(StackPanel.SpacingProperty, 3d, BindingPriority.Template);
            return panel;
        });
    }
}
