/*
 * Part of the view's class: holds one static template for laying out items in four columns.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;

namespace FenlaNia.Desktop.Views;

public partial class SquadAndTacticsView : UserControl
{
    /// <summary>
    /// Each Build call runs the lambda and makes a new UniformGrid, so item controls never share
    /// one panel.
    /// </summary>
    private static readonly ITemplate<Panel?> FourColumnItemsPanel =
        new FuncTemplate<Panel?>(() => new UniformGrid { Columns = 4 });
}
