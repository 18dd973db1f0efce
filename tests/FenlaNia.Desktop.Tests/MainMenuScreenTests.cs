/*
 * Drives the program's MainWindow from an empty main menu through the new-career wizard and the
 * shell, then back to the menu, where the new save is listed and deleted. Find flushes dispatcher
 * jobs and layout before walking the visual tree, so each lookup sees what the last command
 * produced. Click finds a button by its visible text and runs its command directly instead of
 * sending pointer input.
 */
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FenlaNia.Desktop.ViewModels;
using FenlaNia.Desktop.Views;

namespace FenlaNia.Desktop.Tests;

/// <summary>The main menu and the new-career wizard in the program's MainWindow.</summary>
public sealed class MainMenuScreenTests(SessionFixture f) : IClassFixture<SessionFixture>
{
    [AvaloniaFact]
    public void NewCareer_ThroughTheWizardOpensTheShell_TheMenuShowsItsSaveCard_AndDeletesIt()
    {
        using var main = new MainWindowViewModel(f.CreateService());
        var window = new MainWindow { DataContext = main };
        window.Show();
        Assert.Single(Find<MainMenuView>(window));
        Assert.Contains("Nenhuma carreira salva ainda. Comece uma nova!", VisibleTexts(window));

        Click(window, "Nova carreira");
        var wizard = Assert.IsType<NewCareerWizardViewModel>(main.CurrentViewModel);
        var clubCard = Find<Button>(window).First(b => b.Classes.Contains("club-card"));
        clubCard.Command!.Execute(clubCard.CommandParameter);
        Assert.True(wizard.FilteredClubs[0].IsSelected);
        Click(window, "Avançar");

        // With an empty name, Avançar must be refused with the validation message rather than
        // moving on to step 3.
        wizard.CareerName = "";
        Click(window, "Avançar");
        Assert.Contains("Informe um nome para a carreira (ex.: Rumo ao Título).", VisibleTexts(window));
        wizard.CareerName = "Rumo ao Título";
        wizard.ManagerName = "Técnico Teste";
        Click(window, "Avançar");
        Assert.True(wizard.IsStep3);
        Click(window, "Criar carreira");

        var shell = Assert.IsType<ShellViewModel>(main.CurrentViewModel);
        shell.ReturnToMainMenuCommand.Execute(null);
        var menu = Assert.IsType<MainMenuViewModel>(main.CurrentViewModel);
        // The button label carries the save count, so this match only succeeds if exactly one
        // career was written.
        Click(window, "Carreiras salvas (1 salva)");
        Assert.True(menu.IsSavesModalOpen);
        Assert.Contains("Rumo ao Título", VisibleTexts(window));
        Assert.Contains("Técnico Teste", VisibleTexts(window));

        Click(window, "Excluir");
        Assert.Contains("Excluir treinador selecionado", VisibleTexts(window));
        Click(window, "Excluir treinador selecionado");
        Assert.Empty(menu.Saves);
        Assert.Contains("Nenhuma carreira salva.", VisibleTexts(window));
    }

    private static IEnumerable<T> Find<T>(Control root)
    {
        // Running queued jobs and then layout makes bindings and templates created by the last
        // command present in the tree before it is searched.
        Dispatcher.UIThread.RunJobs();
        root.UpdateLayout();
        return root.GetSelfAndVisualDescendants().OfType<T>();
    }

    /// <summary>The text of the visible text blocks, one a line.</summary>
    private static string VisibleTexts(Control root) =>
        string.Join("\n", Find<TextBlock>(root).Where(t => t.IsEffectivelyVisible).Select(TextOf));

    /// <summary>
    /// A text block filled through inlines leaves Text unset, so its runs are joined; otherwise
    /// Text is used, and null counts as empty.
    /// </summary>
    private static string TextOf(TextBlock text) =>
        text.Inlines is { Count: > 0 } inlines ? string.Concat(inlines.OfType<Run>().Select(r => r.Text)) : text.Text ?? "";

    /// <summary>Runs the command of the visible button that shows this text, as a click would.</summary>
    private static void Click(Window window, string text)
    {
        // Single fails if zero or several visible buttons match. Content is either a plain string
        // or a control whose visible texts, joined by newlines, must equal the text exactly.
        var button = Find<Button>(window).Single(b => b.IsEffectivelyVisible
            && (b.Content as string ?? (b.Content is Control c ? VisibleTexts(c) : null)) == text);
        Assert.True(button.Command!.CanExecute(button.CommandParameter));
        button.Command.Execute(button.CommandParameter);
    }
}
