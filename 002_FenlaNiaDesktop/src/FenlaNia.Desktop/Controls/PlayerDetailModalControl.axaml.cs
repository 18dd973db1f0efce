/*
 * Loads the control's XAML, then gives its attribute list a panel and item template.
 */
using Avalonia.Controls;

namespace FenlaNia.Desktop.Controls;

public partial class PlayerDetailModalControl : UserControl
{
	public PlayerDetailModalControl()
	{
		InitializeComponent(loadXaml: true);
		AttributesList.ItemsPanel = AttributeBarsPanelTemplate;
		AttributesList.ItemTemplate = AttributeBarTemplate;
	}
}
