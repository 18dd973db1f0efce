/*
 * Builds a new, empty Avalonia canvas of fixed size for the inspection view.
 */
using Avalonia.Controls;

namespace FenlaNia.Desktop.Views
{
    public partial class ClubInspectionView : UserControl
    {
        private static Canvas BuildPitchCanvas()
        {
            // Each call returns a separate instance, so callers never share one canvas.
            return new Canvas
            {
                Width = 520,
                Height = 560
            };
        }
    }
}
