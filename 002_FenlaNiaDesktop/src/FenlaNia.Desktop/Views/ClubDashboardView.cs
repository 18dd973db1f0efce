/*
 * Builds, in code rather than markup, the pieces the club dashboard's item lists use: panel
 * templates that stack items with fixed spacing, and a data template that turns each
 * JobOfferItemViewModel into a card. Each card binds its texts to the offer's own properties. Its
 * button instead reaches up to the view's DataContext for the accept command and passes the
 * offer's ClubId as the parameter. Brushes come from resources looked up on this view each time a
 * card is built.
 */
namespace FenlaNia.Desktop.Views
{
    using global::System;
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Templates;
    using global::Avalonia.Data;
    using global::Avalonia.Layout;
    using global::Avalonia.Media;
    using FenlaNia.Desktop.ViewModels;

    public partial class ClubDashboardView : global::Avalonia.Controls.UserControl
    {
        /// <summary>
        /// Each call of the template creates a new StackPanel, since one panel instance can be
        /// hosted by only one items control.
        /// </summary>
        private static ITemplate<Panel?> CreateOffersItemsPanel()
        {
            return new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 8d });
        }

        private static ITemplate<Panel?> CreateCompactItemsPanel()
        {
            return new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 6d });
        }

        private IDataTemplate CreateJobOfferTemplate()
        {
            // The offer and scope arguments go unused; bindings without a Source resolve against
            // the card's DataContext, which the items control sets to the offer.
            return new FuncDataTemplate<JobOfferItemViewModel>((offer, scope) => BuildJobOfferCard());
        }

        private Control BuildJobOfferCard()
        {
            // FindResource runs once per card against this view's resource chain, and the as
            // IBrush cast leaves a property null when the lookup yields no brush.
            var card = new Border
            {
                Background = this.FindResource("BgSurfaceBrush") as IBrush,
                BorderBrush = this.FindResource("BorderSubtleBrush") as IBrush,
                BorderThickness = new Thickness(1d, 1d, 1d, 1d),
                CornerRadius = new CornerRadius(8d, 8d, 8d, 8d),
                Padding = new Thickness(12d, 10d, 12d, 10d)
            };

            // Column 0 stretches over the free width for the text stack, and column 1 sizes to the
            // button so the button is never squeezed.
            var layout = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0d, GridUnitType.Auto))
                },
                ColumnSpacing = 12d
            };
            card.Child = layout;

            var info = new StackPanel
            {
                Spacing = 3d,
                VerticalAlignment = VerticalAlignment.Center
            };
            layout.Children.Add(info);

            var header = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8d
            };
            info.Children.Add(header);

            var title = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 14d
            };
            title.Bind(TextBlock.TextProperty, new Binding("ClubName"));
            header.Children.Add(title);

            var badge = new Border
            {
                Padding = new Thickness(6d, 2d, 6d, 2d)
            };
            badge.Classes.Add("badge");
            header.Children.Add(badge);

            var badgeText = new TextBlock
            {
                FontSize = 11d,
                FontWeight = FontWeight.SemiBold
            };
            badgeText.Bind(TextBlock.TextProperty, new Binding("DivisionLabel"));
            badge.Child = badgeText;

            var summary = new TextBlock();
            summary.Bind(TextBlock.TextProperty, new Binding("ObjectiveDescription"));
            summary.Classes.Add("caption");
            info.Children.Add(summary);

            var terms = new TextBlock();
            terms.Bind(TextBlock.TextProperty, new Binding("Reason"));
            terms.Classes.Add("caption");
            terms.Foreground = this.FindResource("TextMutedBrush") as IBrush;
            info.Children.Add(terms);

            var takeOverButton = new Button
            {
                Content = "Assumir clube",
                VerticalAlignment = VerticalAlignment.Center
            };
            layout.Children.Add(takeOverButton);
            // Column 1 is the Auto column; without this call the button would sit in column 0 on
            // top of the info panel.
            Grid.SetColumn(takeOverButton, 1);
            takeOverButton.Classes.Add("primary");
            // Source = this starts the path at the view itself, so DataContext here is the
            // dashboard's view model rather than the offer, and the command must live there.
            takeOverButton.Bind(Button.CommandProperty, new Binding("DataContext.AcceptJobOfferCommand")
            {
                Source = this
            });
            // This binding has no Source, so ClubId is read from the offer, telling the shared
            // command which club each card's button refers to.
            takeOverButton.Bind(Button.CommandParameterProperty, new Binding("ClubId"));

            return card;
        }
    }
}
