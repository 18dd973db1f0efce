using Avalonia.Controls;

namespace FenlaNia.Desktop.Controls;

public partial class PlayerDetailModalControl : UserControl
{
	public PlayerDetailModalControl()
	{
		InitializeComponent(loadXaml: true);
	}
}
