/*
 * Builds a team's content for the pre-match view. BuildTeamContent puts this view instance in a
 * fresh service container under its own type and passes that container to XamlClosure.Build_1.
 * Root reads the view back out of any provider it is given. That lets the static Build_2 to
 * Build_9 builders reach the view's instance row builders. Each of those builders forwards to
 * exactly one panel, template, canvas or row builder, and only Build_5 and Build_9 need the view
 * instance.
 */
using System;
using System.ComponentModel.Design;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

// The team card (XamlClosure.Build_1) names its item panels and templates Build_2..Build_9;
// they are the view's own pieces: form badges, starter rows, pitch canvas and slots, bench chips.
public partial class PreMatchView
{
    private Control BuildTeamContent(PreMatchTeamViewModel team, INameScope scope)
    {
        // A new container is made on each call, and it carries only this view.
        var services = new ServiceContainer();
        services.AddService(typeof(PreMatchView), this);
        return (Control)XamlClosure.Build_1(services);
    }

    /// <summary>
    /// The cast relies on the view being registered. If a provider has no view, this returns null
    /// and the instance calls in Build_5 and Build_9 then throw.
    /// </summary>
    private static PreMatchView Root(IServiceProvider serviceProvider) =>
        (PreMatchView)serviceProvider.GetService(typeof(PreMatchView))!;

    private partial class XamlClosure
    {
        public static object Build_2(IServiceProvider serviceProvider) => FormBadgesPanelTemplate.Build()!;

        public static object Build_3(IServiceProvider serviceProvider) => BuildFormBadge();

        public static object Build_4(IServiceProvider serviceProvider) => CompactRowsPanelTemplate.Build()!;

        public static object Build_5(IServiceProvider serviceProvider) => Root(serviceProvider).BuildLineupRow();

        public static object Build_6(IServiceProvider serviceProvider) => BuildComparisonCanvas();

        public static object Build_7(IServiceProvider serviceProvider) => CreatePitchSlotTemplate().Build(null)!;

        public static object Build_8(IServiceProvider serviceProvider) => CreatePitchSlotItemsPanel().Build()!;

        public static object Build_9(IServiceProvider serviceProvider) => Root(serviceProvider).BuildLineupRowChip();
    }
}
