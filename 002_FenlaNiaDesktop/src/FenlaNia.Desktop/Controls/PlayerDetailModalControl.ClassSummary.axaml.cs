using Avalonia.Controls;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Controls;

/// <summary>
/// "Flap" expandido de um jogador.
/// Recebe o PlayerDetailModalViewModel como DataContext.
/// </summary>
public partial class PlayerDetailModalControl : UserControl
{
}
