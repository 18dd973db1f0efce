/*
 * Creates a new StackPanel whose child controls sit six units apart.
 */
using Avalonia.Controls;

namespace FenlaNia.Desktop.Views
{
    public partial class SeasonTransitionView : UserControl
    {
        private static Control BuildSpacedPanel()
        {
            // Each call returns a separate instance, because an Avalonia control can have only one
            // parent.
            return new StackPanel
            {
                Spacing = 6
            };
        }
    }
}
