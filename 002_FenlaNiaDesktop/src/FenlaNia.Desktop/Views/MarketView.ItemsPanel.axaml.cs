/*
 * Holds a static panel template for MarketView that builds a vertical StackPanel with 6-unit
 * spacing between items.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace FenlaNia.Desktop.Views
{
    public partial class MarketView : UserControl
    {
        /// <summary>
        /// FuncTemplate runs the lambda on each Build call, so every host gets its own new
        /// StackPanel.
        /// </summary>
        private static readonly ITemplate<Panel?> MarketItemsPanel =
            new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 6d });
    }
}
