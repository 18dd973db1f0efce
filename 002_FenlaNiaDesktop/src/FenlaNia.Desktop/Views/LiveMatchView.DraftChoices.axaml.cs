/*
 * Builds, in code, the panels and buttons that show the draft choices in a live match: formation,
 * style and posture. Each button's data context is one choice item. Its label, its "selected" look
 * and its command parameter bind to that item's Label, IsSelected and Value. Its command comes
 * from the enclosing LiveMatchView's ViewModel, so a click sends the item's Value to the matching
 * select command.
 */
#nullable disable
namespace FenlaNia.Desktop.Views {
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Media;
    using global::FenlaNia.Desktop.ViewModels;

    /// <summary>
    /// LiveMatchView.
    /// </summary>
    public partial class LiveMatchView : global::Avalonia.Controls.UserControl {
        /// <summary>
        /// Factories that return new controls on each call, so no control is shared between the
        /// places that use them.
        /// </summary>
        private static class ChoiceTemplates {
            public static UniformGrid CreateFormationPanel()
            {
                return CreateGrid(3);
            }

            public static Button CreateFormationButton()
            {
                var label = new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding(nameof(FormationChoiceViewModel.Label)),
                    FontSize = 12.0,
                    FontWeight = FontWeight.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                };

                // Formation labels are bold at 12pt and do not wrap, unlike the wrapped 11pt
                // labels used for style and posture.
                return CreatePillButton(
                    nameof(FormationChoiceViewModel.IsSelected),
                    "ViewModel." + nameof(LiveMatchViewModel.SelectDraftFormationCommand),
                    nameof(FormationChoiceViewModel.Value),
                    label);
            }

            public static UniformGrid CreateStylePanel()
            {
                return CreateGrid(3);
            }

            public static Button CreateStyleButton()
            {
                return CreatePillButton(
                    nameof(StyleChoiceViewModel.IsSelected),
                    "ViewModel." + nameof(LiveMatchViewModel.SelectDraftStyleCommand),
                    nameof(StyleChoiceViewModel.Value),
                    CreateWrappedLabel(nameof(StyleChoiceViewModel.Label)));
            }

            public static UniformGrid CreatePosturePanel()
            {
                return CreateGrid(3);
            }

            public static Button CreatePostureButton()
            {
                return CreatePillButton(
                    nameof(PostureChoiceViewModel.IsSelected),
                    "ViewModel." + nameof(LiveMatchViewModel.SelectDraftPostureCommand),
                    nameof(PostureChoiceViewModel.Value),
                    CreateWrappedLabel(nameof(PostureChoiceViewModel.Label)));
            }

            /// <summary>
            /// Two columns instead of the three used by the choice panels.
            /// </summary>
            public static UniformGrid CreateTwoColumnPanel()
            {
                return CreateGrid(2);
            }

            /// <summary>
            /// UniformGrid gives every cell the same size and fills the columns row by row, so
            /// three columns put seven buttons into three rows.
            /// </summary>
            private static UniformGrid CreateGrid(int columns)
            {
                return new UniformGrid { Columns = columns };
            }

            /// <summary>
            /// Wrapping with centred text lets a long label take more lines inside its narrow cell
            /// instead of being cut off.
            /// </summary>
            private static TextBlock CreateWrappedLabel(string labelPath)
            {
                return new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding(labelPath),
                    FontSize = 11.0,
                    FontWeight = FontWeight.SemiBold,
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                };
            }

            /// <summary>
            /// The command path is resolved against the first LiveMatchView up the visual tree,
            /// because the button's own data context is the choice item and has no such command.
            /// </summary>
            private static Button CreatePillButton(string isSelectedPath, string commandPath, string parameterPath, TextBlock content)
            {
                // The margin is only on the right and bottom, which leaves gaps between cells
                // without indenting the first row or column.
                var button = new Button
                {
                    Margin = new Thickness(0.0, 0.0, 6.0, 6.0),
                    Padding = new Thickness(6.0, 7.0, 6.0, 7.0),
                    MinHeight = 34.0,
                    [!Button.CommandProperty] = new Binding(commandPath) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(LiveMatchView) } },
                    [!Button.CommandParameterProperty] = new Binding(parameterPath),
                    Content = content,
                };
                button.Classes.Add("tactical-pill");
                // The "selected" class is on while IsSelected is true and is removed again when it
                // turns false.
                button.BindClass("selected", new Binding(isSelectedPath), null);
                return button;
            }
        }
    }
}
