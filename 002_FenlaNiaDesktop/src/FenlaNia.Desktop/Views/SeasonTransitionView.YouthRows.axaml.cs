/*
 * Builds, in code, the card for one youth-player row in the season transition view, published as a
 * static data template that list controls can use as their item template. The template's factory
 * ignores its arguments and calls BuildYouthRow, so no row control holds a reference to its item.
 * All row data arrives through relative bindings resolved against the DataContext, which the
 * template gives a TransitionYouthRowViewModel. The card is a bordered four-column grid: position
 * badge, name with badge and caption, overall with salary, and potential with stars.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class SeasonTransitionView : UserControl
{
    /// <summary>
    /// The second constructor argument turns on recycling, so a built row may be handed a different
    /// item later; this works because every value is bound to the DataContext rather than copied in
    /// at build time.
    /// </summary>
    public static FuncDataTemplate<TransitionYouthRowViewModel> YouthRowTemplate { get; } =
        new((_, _) => BuildYouthRow(), true);

    /// <summary>
    /// Returns a new, unattached control tree on each call. Nothing here reads item values
    /// directly, so the same method serves every row and every reuse of a recycled row.
    /// </summary>
    private static Control BuildYouthRow()
    {
        // Kept in a local variable because its foreground is set with a Bind call after
        // construction, which cannot be written inside an object initializer; the variable is then
        // placed in column 2 below.
        var overallText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(nameof(TransitionYouthRowViewModel.OverallText)),
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        // The resource observable looks up the named brush from the control's position in the tree
        // and pushes new values as the control is attached or the resource changes. This lets the
        // overall figure follow theme resources, unlike the literal brushes used elsewhere in the
        // row.
        overallText.Bind(TextBlock.ForegroundProperty, overallText.GetResourceObservable("AccentGoldBrush"));

        // The card's background and border brushes come from the view model, so per-row colouring
        // is decided there. In the grid, "Auto,*,Auto,Auto" sizes columns 0, 2 and 3 to their
        // content and gives column 1 whatever width is left, so long names are squeezed first.
        return new Border
        {
            [!Border.BackgroundProperty] = new Binding(nameof(TransitionYouthRowViewModel.CardBackgroundBrush)),
            [!Border.BorderBrushProperty] = new Binding(nameof(TransitionYouthRowViewModel.CardBorderBrush)),
            BorderThickness = new Thickness(1.2),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 10, 12, 10),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
                ColumnSpacing = 12,
                Children =
                {
                    new Border
                    {
                        // Grid.Column is an attached property, set here through the indexer. The
                        // badge's fill, outline and text colours are all bound, so each position
                        // can be coloured separately by the view model.
                        [Grid.ColumnProperty] = 0,
                        [!Border.BackgroundProperty] = new Binding(nameof(TransitionYouthRowViewModel.PositionBadgeBrush)),
                        [!Border.BorderBrushProperty] = new Binding(nameof(TransitionYouthRowViewModel.PositionBorderBrush)),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(6),
                        Padding = new Thickness(8, 4, 8, 4),
                        VerticalAlignment = VerticalAlignment.Center,
                        Child = new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding(nameof(TransitionYouthRowViewModel.PositionCode)),
                            FontSize = 12,
                            FontWeight = FontWeight.Bold,
                            [!TextBlock.ForegroundProperty] = new Binding(nameof(TransitionYouthRowViewModel.PositionTextBrush)),
                        },
                    },
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 1,
                        VerticalAlignment = VerticalAlignment.Center,
                        Spacing = 2,
                        Children =
                        {
                            new StackPanel
                            {
                                // Places the name and the badge side by side. The badge's
                                // visibility is bound to the boolean IsWonderkid; when it is false
                                // the badge is hidden and takes no space, leaving the name alone.
                                Orientation = Orientation.Horizontal,
                                Spacing = 8,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        // Plain one-way text binding; the default binding mode
                                        // applies because none is given.
                                        [!TextBlock.TextProperty] = new Binding(nameof(TransitionYouthRowViewModel.Name)),
                                        FontSize = 14,
                                        FontWeight = FontWeight.Bold,
                                    },
                                    new Border
                                    {
                                        Classes = { "badge-gold" },
                                        Padding = new Thickness(6, 1, 6, 1),
                                        [!Visual.IsVisibleProperty] = new Binding(nameof(TransitionYouthRowViewModel.IsWonderkid)),
                                        Child = new TextBlock
                                        {
                                            Text = "★ JOIA 5★",
                                            FontSize = 10,
                                            FontWeight = FontWeight.Bold,
                                            Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFFCD34D)),
                                        },
                                    },
                                },
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding(nameof(TransitionYouthRowViewModel.AgeAndHeightText)),
                                Classes = { "caption" },
                            },
                        },
                    },
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 2,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Center,
                        Spacing = 1,
                        Children =
                        {
                            overallText,
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding(nameof(TransitionYouthRowViewModel.SalaryText)),
                                Classes = { "caption" },
                                HorizontalAlignment = HorizontalAlignment.Right,
                            },
                        },
                    },
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 3,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Center,
                        Spacing = 1,
                        Children =
                        {
                            new TextBlock
                            {
                                // Unlike the overall text, this foreground is a fixed literal
                                // brush, so it does not change with theme resources. The stars
                                // caption below it is right-aligned to match the potential value.
                                [!TextBlock.TextProperty] = new Binding(nameof(TransitionYouthRowViewModel.PotentialText)),
                                FontSize = 14,
                                FontWeight = FontWeight.Bold,
                                Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF6EE7B7)),
                                HorizontalAlignment = HorizontalAlignment.Right,
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding(nameof(TransitionYouthRowViewModel.StarsDisplay)),
                                Classes = { "caption" },
                                HorizontalAlignment = HorizontalAlignment.Right,
                            },
                        },
                    },
                },
            },
        };
    }
}
