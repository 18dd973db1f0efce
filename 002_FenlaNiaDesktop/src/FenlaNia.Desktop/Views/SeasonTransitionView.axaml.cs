using Avalonia.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class SeasonTransitionView : UserControl
{
    public SeasonTransitionView()
    {
        InitializeComponent();
        // The row templates of the other pieces, found by item type; the lists stack their rows.
        DataTemplates.Add(CreatePodiumItemTemplate());
        DataTemplates.Add(YouthRowTemplate);
        DataTemplates.Add(RenewalRowTemplate);
        PodiumList.ItemsPanel = YouthList.ItemsPanel = RetirementsList.ItemsPanel = RenewalsList.ItemsPanel = CreateSpacedItemsPanel();
    }
}
