using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using FenlaNia.Core;
using FenlaNia.Core.Finance;
using FenlaNia.Desktop.Services;
using System.Collections.ObjectModel;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// A null Category means "all categories". RebuildTransactions then applies no filter.
/// </summary>
public sealed record FinanceCategoryFilterOption(
    FinancialCategory? Category,
    string Label)
{
    /// <inheritdoc />
    public override string ToString()
    {
        // The filter control shows Label as the option text whenever it falls back to ToString.
        return Label;
    }
}

/// <summary>
/// Every value is computed once in the constructor. A changed snapshot needs a new instance, not an
/// update.
/// </summary>
public sealed class FinancialTransactionItemViewModel
{
    /// <summary>
    /// Cria a apresentação de um lançamento financeiro já resolvido pela camada de serviço.
    /// </summary>
    public FinancialTransactionItemViewModel(FinancialTransactionSnapshot snapshot)
    {
        Snapshot = snapshot;
        RoundBadge = $"R{snapshot.RoundNumber}";
        // Zero counts as positive, so an amount of 0 shows "+" and the green colours.
        IsPositive = snapshot.Amount >= 0;
        // Only non-negative amounts get an explicit "+". Negative amounts go to FormatCurrency
        // unchanged.
        AmountDisplay = snapshot.Amount >= 0
            ? "+" + FinancialEngine.FormatCurrency(snapshot.Amount)
            : FinancialEngine.FormatCurrency(snapshot.Amount);
        AmountBrush = new SolidColorBrush(Avalonia.Media.Color.Parse(IsPositive ? "#34D399" : "#F87171"));
        CategoryBadgeBackground = new SolidColorBrush(Avalonia.Media.Color.Parse(IsPositive ? "#11382D" : "#3B1822"));
        CategoryBadgeBorder = new SolidColorBrush(Avalonia.Media.Color.Parse(IsPositive ? "#10B981" : "#EF4444"));
        CategoryBadgeText = new SolidColorBrush(Avalonia.Media.Color.Parse(IsPositive ? "#6EE7B7" : "#FCA5A5"));
    }

    /// <summary>
    /// Snapshot original usado para esta linha.
    /// </summary>
    public FinancialTransactionSnapshot Snapshot { get; }

    /// <summary>
    /// Texto compacto de rodada exibido no topo do card.
    /// </summary>
    public string RoundBadge { get; }

    /// <summary>
    /// Categoria exibida ao usuário.
    /// </summary>
    public string CategoryLabel => Snapshot.CategoryLabel;

    /// <summary>
    /// Descrição amigável do lançamento.
    /// </summary>
    public string Description => Snapshot.Description;

    /// <summary>
    /// Indica se o lançamento é uma entrada positiva.
    /// </summary>
    public bool IsPositive { get; }

    /// <summary>
    /// Valor formatado na moeda do clube.
    /// </summary>
    public string AmountDisplay { get; }

    /// <summary>
    /// Cor do valor monetário.
    /// </summary>
    public IBrush AmountBrush { get; }

    /// <summary>
    /// Cor de fundo do selo da categoria exibido no card.
    /// </summary>
    public IBrush CategoryBadgeBackground { get; }

    /// <summary>
    /// Cor da borda do selo da categoria exibido no card.
    /// </summary>
    public IBrush CategoryBadgeBorder { get; }

    /// <summary>
    /// Cor do texto do selo da categoria exibido no card.
    /// </summary>
    public IBrush CategoryBadgeText { get; }
}

public sealed partial class FinancesViewModel : ObservableObject
{
    /// <summary>
    /// Set only through Refresh, which the constructor calls. Every computed property below reads
    /// it.
    /// </summary>
    private FinancesSnapshot _snapshot;

    /// <summary>
    /// The generator creates the SelectedCategoryFilter property and calls
    /// OnSelectedCategoryFilterChanged when the value changes.
    /// </summary>
    [ObservableProperty]
    private FinanceCategoryFilterOption _selectedCategoryFilter;

    /// <summary>
    /// Linhas já filtradas exibidas no histórico da tela.
    /// </summary>
    public ObservableCollection<FinancialTransactionItemViewModel> FilteredTransactions { get; } = [];

    /// <summary>
    /// Cria a aba de finanças já carregada com o snapshot atual do clube.
    /// </summary>
    public FinancesViewModel(FinancesSnapshot initialSnapshot)
    {
        // The first entry (null category) is the default selection. The list order is the order
        // shown in the filter.
        CategoryFilterOptions =
        [
            new FinanceCategoryFilterOption(null, "Todas categorias"),
            new FinanceCategoryFilterOption(FinancialCategory.TicketSales, "Bilheteria"),
            new FinanceCategoryFilterOption(FinancialCategory.Sponsorship, "Patrocínio"),
            new FinanceCategoryFilterOption(FinancialCategory.TvRights, "Direitos de TV"),
            new FinanceCategoryFilterOption(FinancialCategory.Prize, "Premiação"),
            new FinanceCategoryFilterOption(FinancialCategory.Wages, "Salários"),
            new FinanceCategoryFilterOption(FinancialCategory.TransferOut, "Venda de Atleta"),
            new FinanceCategoryFilterOption(FinancialCategory.TransferIn, "Compra de Atleta"),
            new FinanceCategoryFilterOption(FinancialCategory.Maintenance, "Manutenção")
        ];
        // Writing the field directly skips the generated setter, so the change hook does not
        // rebuild before _snapshot exists. Refresh builds the list once afterwards.
        _selectedCategoryFilter = CategoryFilterOptions[0];
        // Must stay last: the properties and RebuildTransactions read _snapshot, which only
        // Refresh assigns.
        Refresh(initialSnapshot);
    }

    /// <summary>
    /// Categorias selecionáveis no filtro da aba.
    /// </summary>
    public IReadOnlyList<FinanceCategoryFilterOption> CategoryFilterOptions { get; }

    /// <summary>
    /// Saldo total atual do clube.
    /// </summary>
    public string BalanceDisplay => FinancialEngine.FormatCurrency(_snapshot.Balance);

    /// <summary>
    /// Indica se o saldo atual está negativo.
    /// </summary>
    public bool IsBalanceNegative => _snapshot.Balance < 0;

    /// <summary>
    /// Cor do saldo principal.
    /// </summary>
    public IBrush BalanceBrush => new SolidColorBrush(Avalonia.Media.Color.Parse(IsBalanceNegative ? "#F87171" : "#34D399"));

    /// <summary>
    /// Texto principal sobre quando vem o próximo fechamento mensal.
    /// </summary>
    public string ClosingCountdownText =>
        _snapshot.NextClosingRound.HasValue
            ? _snapshot.RoundsUntilClosing == 0
                ? $"Fechamento mensal ocorre nesta rodada (R{_snapshot.NextClosingRound})"
                : $"Próximo fechamento em R{_snapshot.NextClosingRound} (faltam {_snapshot.RoundsUntilClosing} rodadas)"
            : "Todos os fechamentos da temporada concluídos";

    /// <summary>
    /// Resultado líquido do último fechamento mensal já concluído.
    /// </summary>
    public string LastMonthResultDisplay =>
        _snapshot.LastMonthlyNetResult.HasValue
            ? _snapshot.LastMonthlyNetResult.Value < 0
                ? FinancialEngine.FormatCurrency(_snapshot.LastMonthlyNetResult.Value)
                : "+" + FinancialEngine.FormatCurrency(_snapshot.LastMonthlyNetResult.Value)
            : "Aguardando R4";

    /// <summary>
    /// Texto auxiliar do card de último fechamento mensal.
    /// </summary>
    public string LastMonthSubtitle =>
        _snapshot.LastMonthlyClosingRound.HasValue
            ? $"Fechamento consolidado da R{_snapshot.LastMonthlyClosingRound}"
            : "1º fechamento mensal acontece na rodada 4";

    /// <summary>
    /// Cor do último resultado líquido consolidado.
    /// </summary>
    public IBrush LastMonthBrush =>
        _snapshot.LastMonthlyNetResult.HasValue
            ? _snapshot.LastMonthlyNetResult.Value >= 0
                ? new SolidColorBrush(Avalonia.Media.Color.Parse("#34D399"))
                : new SolidColorBrush(Avalonia.Media.Color.Parse("#F87171"))
            : new SolidColorBrush(Avalonia.Media.Color.Parse("#94A3B8"));

    /// <summary>
    /// Folha mensal agregada do elenco atual.
    /// </summary>
    public string MonthlyPayrollDisplay => FinancialEngine.FormatCurrency(_snapshot.MonthlyPayroll);

    /// <summary>
    /// Texto de apoio sobre o tamanho do grupo profissional.
    /// </summary>
    public string ActivePlayerCountLabel => $"{_snapshot.ActivePlayerCount} jogadores ativos no elenco";

    /// <summary>
    /// Receita mensal combinada estimada para o clube.
    /// </summary>
    public string MonthlyRevenueDisplay => FinancialEngine.FormatCurrency(_snapshot.EstimatedMonthlyRevenue);

    /// <summary>
    /// Custo mensal combinado estimado para o clube.
    /// </summary>
    public string MonthlyExpensesDisplay => FinancialEngine.FormatCurrency(_snapshot.EstimatedMonthlyExpenses);

    /// <summary>
    /// Based on estimates, not posted transactions. Example: 1_200_000 revenue − 900_000 expenses =
    /// 300_000, shown with "+" and rated "Equilíbrio ajustado".
    /// </summary>
    public long ProjectedMonthlyNet => _snapshot.EstimatedMonthlyRevenue - _snapshot.EstimatedMonthlyExpenses;

    /// <summary>
    /// Zero counts as a surplus and gets the "+" prefix.
    /// </summary>
    public string ProjectedMonthlyNetDisplay =>
        ProjectedMonthlyNet >= 0
            ? "+" + FinancialEngine.FormatCurrency(ProjectedMonthlyNet) + " / mês"
            : FinancialEngine.FormatCurrency(ProjectedMonthlyNet) + " / mês";

    /// <summary>
    /// Bands: 500_000 and above is healthy, 0 to 499_999 is balanced, below 0 is a deficit. The
    /// three badge brushes below repeat these cutoffs and must change together with this label.
    /// </summary>
    public string SustainabilityStatusLabel =>
        ProjectedMonthlyNet >= 500_000
            ? "Superávit saudável"
            : ProjectedMonthlyNet >= 0
                ? "Equilíbrio ajustado"
                : "Déficit mensal";

    public IBrush SustainabilityBadgeBackground =>
        ProjectedMonthlyNet >= 500_000
            ? new SolidColorBrush(Avalonia.Media.Color.Parse("#11382D"))
            : ProjectedMonthlyNet >= 0
                ? new SolidColorBrush(Avalonia.Media.Color.Parse("#3A280A"))
                : new SolidColorBrush(Avalonia.Media.Color.Parse("#3B1822"));

    public IBrush SustainabilityBadgeBorder =>
        ProjectedMonthlyNet >= 500_000
            ? new SolidColorBrush(Avalonia.Media.Color.Parse("#10B981"))
            : ProjectedMonthlyNet >= 0
                ? new SolidColorBrush(Avalonia.Media.Color.Parse("#F59E0B"))
                : new SolidColorBrush(Avalonia.Media.Color.Parse("#EF4444"));

    public IBrush SustainabilityBadgeText =>
        ProjectedMonthlyNet >= 500_000
            ? new SolidColorBrush(Avalonia.Media.Color.Parse("#6EE7B7"))
            : ProjectedMonthlyNet >= 0
                ? new SolidColorBrush(Avalonia.Media.Color.Parse("#FCD34D"))
                : new SolidColorBrush(Avalonia.Media.Color.Parse("#FCA5A5"));

    /// <summary>
    /// Revenue and expense bars share a grid. Each bar gets its own value as star units, and a
    /// remainder cell pads it up to the larger of the two, so the larger bar spans the full width.
    /// Max(1.0, ...) keeps the star positive when the value is zero or negative.
    /// </summary>
    public Avalonia.Controls.GridLength RevenueBarStar =>
        new Avalonia.Controls.GridLength(Math.Max(1.0, _snapshot.EstimatedMonthlyRevenue), Avalonia.Controls.GridUnitType.Star);

    /// <summary>
    /// Example: revenue 800 and expenses 1000 give revenue 800* plus remainder 200*, while expenses
    /// get 1000* plus 0*. The outer Max(0.0, ...) clamps this to zero when revenue is the larger
    /// value.
    /// </summary>
    public Avalonia.Controls.GridLength RevenueRemainderStar =>
        new Avalonia.Controls.GridLength(Math.Max(0.0, Math.Max(_snapshot.EstimatedMonthlyRevenue, _snapshot.EstimatedMonthlyExpenses) - _snapshot.EstimatedMonthlyRevenue), Avalonia.Controls.GridUnitType.Star);

    public Avalonia.Controls.GridLength ExpenseBarStar =>
        new Avalonia.Controls.GridLength(Math.Max(1.0, _snapshot.EstimatedMonthlyExpenses), Avalonia.Controls.GridUnitType.Star);

    public Avalonia.Controls.GridLength ExpenseRemainderStar =>
        new Avalonia.Controls.GridLength(Math.Max(0.0, Math.Max(_snapshot.EstimatedMonthlyRevenue, _snapshot.EstimatedMonthlyExpenses) - _snapshot.EstimatedMonthlyExpenses), Avalonia.Controls.GridUnitType.Star);

    public string SponsorRevenueDisplay => FinancialEngine.FormatCurrency(_snapshot.MonthlySponsorRevenue);

    public string TvRightsRevenueDisplay => FinancialEngine.FormatCurrency(_snapshot.MonthlyTvRightsRevenue);

    public string TicketEstimateDisplay => FinancialEngine.FormatCurrency(_snapshot.EstimatedMonthlyTicketRevenue);

    /// <summary>
    /// Reads the same MonthlyPayroll value as MonthlyPayrollDisplay.
    /// </summary>
    public string WagesExpenseDisplay => FinancialEngine.FormatCurrency(_snapshot.MonthlyPayroll);

    public string MaintenanceExpenseDisplay => FinancialEngine.FormatCurrency(_snapshot.MonthlyMaintenanceExpense);

    /// <summary>
    /// Indica se o filtro atual não retorna nenhum lançamento.
    /// </summary>
    public bool HasNoTransactions => FilteredTransactions.Count == 0;

    /// <summary>
    /// Texto curto com a contagem de lançamentos exibidos no histórico.
    /// </summary>
    public string TransactionsCountLabel => $"{FilteredTransactions.Count} lançamento(s)";

    /// <summary>
    /// Aplica um novo snapshot financeiro e recalcula toda a projeção da aba.
    /// </summary>
    public void Refresh(FinancesSnapshot snapshot)
    {
        // A null snapshot throws here, before any state changes. The field is assigned before the
        // notifications, so listeners read the new values.
        _snapshot = snapshot ?? throw new ArgumentNullException(nameof(snapshot));

        // Every computed property is a getter over _snapshot and refreshes only when named here. A
        // new property left off this list would show stale data.
        OnPropertyChanged(nameof(BalanceDisplay));
        OnPropertyChanged(nameof(IsBalanceNegative));
        OnPropertyChanged(nameof(BalanceBrush));
        OnPropertyChanged(nameof(ClosingCountdownText));
        OnPropertyChanged(nameof(LastMonthResultDisplay));
        OnPropertyChanged(nameof(LastMonthSubtitle));
        OnPropertyChanged(nameof(LastMonthBrush));
        OnPropertyChanged(nameof(MonthlyPayrollDisplay));
        OnPropertyChanged(nameof(ActivePlayerCountLabel));
        OnPropertyChanged(nameof(MonthlyRevenueDisplay));
        OnPropertyChanged(nameof(MonthlyExpensesDisplay));
        OnPropertyChanged(nameof(ProjectedMonthlyNet));
        OnPropertyChanged(nameof(ProjectedMonthlyNetDisplay));
        OnPropertyChanged(nameof(SustainabilityStatusLabel));
        OnPropertyChanged(nameof(SustainabilityBadgeBackground));
        OnPropertyChanged(nameof(SustainabilityBadgeBorder));
        OnPropertyChanged(nameof(SustainabilityBadgeText));
        OnPropertyChanged(nameof(RevenueBarStar));
        OnPropertyChanged(nameof(RevenueRemainderStar));
        OnPropertyChanged(nameof(ExpenseBarStar));
        OnPropertyChanged(nameof(ExpenseRemainderStar));
        OnPropertyChanged(nameof(SponsorRevenueDisplay));
        OnPropertyChanged(nameof(TvRightsRevenueDisplay));
        OnPropertyChanged(nameof(TicketEstimateDisplay));
        OnPropertyChanged(nameof(WagesExpenseDisplay));
        OnPropertyChanged(nameof(MaintenanceExpenseDisplay));
        // Must run after _snapshot is replaced, because it filters the new transaction list and
        // raises the count notifications.
        RebuildTransactions();
    }

    /// <summary>
    /// Reaplica os filtros visíveis usando o snapshot mais recente já carregado.
    /// </summary>
    private void RebuildTransactions()
    {
        // The list is cleared before the null check, so it ends up empty when there is no
        // snapshot.
        FilteredTransactions.Clear();
        if (_snapshot is null)
        {
            return;
        }

        // A null option or a null selection both mean no filter.
        FinancialCategory? categoryFilter = SelectedCategoryFilter?.Category;
        foreach (FinancialTransactionSnapshot transaction in _snapshot.Transactions)
        {
            // Transactions that pass keep the order they have in the snapshot.
            if (categoryFilter.HasValue && transaction.Category != categoryFilter.Value)
            {
                continue;
            }

            FilteredTransactions.Add(new FinancialTransactionItemViewModel(transaction));
        }

        // Both values derive from the collection count, so they are raised only after the rebuild
        // finishes.
        OnPropertyChanged(nameof(HasNoTransactions));
        OnPropertyChanged(nameof(TransactionsCountLabel));
    }

    /// <summary>
    /// Refilters the snapshot already loaded. Changing the category never reloads data.
    /// </summary>
    partial void OnSelectedCategoryFilterChanged(FinanceCategoryFilterOption value)
    {
        RebuildTransactions();
    }
}
