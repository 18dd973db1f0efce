/*
 * Code-behind for the club dashboard: each time a ClubDashboardViewModel becomes the data context,
 * it receives two callbacks from this view. One saves export text through a save dialog, and the
 * other shows and copies a permalink. Activation events from child setup-candidate views are
 * passed to the view model with the chosen color. Static helpers pick recent form badges and
 * format money and risk values.
 */
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using FenlaNia.Desktop.Controls;
using FenlaNia.Desktop.Services;
using FenlaNia.Desktop.ViewModels;

namespace FenlaNia.Desktop.Views;

public partial class ClubDashboardView : UserControl
{
    public ClubDashboardView()
    {
        InitializeComponent();
        // Callbacks are reattached whenever the data context is replaced, so a new view model can
        // still ask the view for dialogs and the clipboard.
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, System.EventArgs e)
    {
        if (DataContext is ClubDashboardViewModel vm)
        {
            vm.RequestExportBrief = ExportBriefAsync;
            vm.RequestSharePermalink = SharePermalinkAsync;
        }
    }

    private void OnSetupCandidateActivated(object? sender, SetupCandidateActivatedEventArgs e)
    {
        // The event is silently ignored unless the view model, the sender and the sender's
        // candidate all have the expected types.
        if (DataContext is ClubDashboardViewModel viewModel
            && sender is SetupCandidateView view
            && view.DataContext is SetupCandidateViewModel candidate)
        {
            viewModel.ActivateSetupCandidate(candidate, e.Color);
        }
    }

    public void AttachPersistentNavigation(NavigateToTradeDetailRequested onNavigateToTradeDetail)
    {
    }

    private static FormBadgeViewModel[] RecentFormBadges(MoneyDailySummaryViewModel day)
    {
        // Keeps the five newest badges by close time, with ties broken by candle end timestamp;
        // with seven badges, the two oldest are dropped.
        FormBadgeViewModel[] recent = [.. day.FormBadges
            .OrderByDescending(b => b.ClosedAt)
            .ThenByDescending(b => b.CandleEndTimestamp)
            .Take(5)];

        // Reorders the kept badges for display, with false sorting before true, so now and active
        // badges end up last and the rest run oldest first.
        return recent.OrderBy(b => b.IsNow)
            .ThenBy(b => b.IsActive)
            .ThenBy(b => b.ClosedAt)
            .ThenBy(b => b.CandleEndTimestamp)
            .ToArray();
    }

    private async System.Threading.Tasks.Task ExportBriefAsync(string fileName, string content)
    {
        TopLevel? topLevel = TopLevel.GetTopLevel(this);
        if (topLevel is null)
        {
            return;
        }

        var extension = System.IO.Path.GetExtension(fileName);
        // The default extension falls back to md when the file name has none, so "brief.csv" gives
        // "csv" and "brief" gives "md".
        IStorageFile? file = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Export Brief",
            SuggestedFileName = fileName,
            DefaultExtension = string.IsNullOrWhiteSpace(extension) ? ".md" : extension.TrimStart('.'),
            FileTypeChoices =
            [
                new FilePickerFileType("Markdown")
                {
                    Patterns = ["*.md"],
                    MimeTypes = ["text/markdown"]
                },
                new FilePickerFileType("CSV")
                {
                    Patterns = ["*.csv"],
                    MimeTypes = ["text/csv"]
                },
                new FilePickerFileType("JSON")
                {
                    Patterns = ["*.json"],
                    MimeTypes = ["application/json"]
                },
                new FilePickerFileType("Text")
                {
                    Patterns = ["*.txt"],
                    MimeTypes = ["text/plain"]
                }
            ],
            ShowOverwritePrompt = true
        });

        // A null file means the dialog was cancelled, so nothing is written.
        if (file is null)
        {
            return;
        }

        await System.IO.File.WriteAllTextAsync(file.Path.LocalPath, content);
    }

    private async System.Threading.Tasks.Task SharePermalinkAsync(string permalink)
    {
        // The text box is filled and selected even when no clipboard is available, so the link can
        // still be copied by hand.
        if (this.FindControl<TextBox>("PermalinkTextBox") is TextBox textBox)
        {
            textBox.Text = permalink;
            textBox.Focus();
            textBox.SelectAll();
        }

        TopLevel? topLevel = TopLevel.GetTopLevel(this);
        if (topLevel?.Clipboard is not null)
        {
            await topLevel.Clipboard.SetTextAsync(permalink);
        }
    }

    /// <summary>
    /// The "0.##" format rounds to at most two decimals with a dot and no grouping, so 1234.567
    /// gives "1234.57" and 5.0 gives "5".
    /// </summary>
    private static string MoneyText(decimal value)
        => value.ToString("0.##", CultureInfo.InvariantCulture);

    private static string RiskText(decimal value)
        => $"{MoneyText(value)}%";
}
