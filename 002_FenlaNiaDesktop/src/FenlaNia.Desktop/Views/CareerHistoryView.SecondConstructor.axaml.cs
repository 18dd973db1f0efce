using Avalonia.Controls;

namespace FenlaNia.Desktop.Views
{
    /// <summary>
    /// Painel somente-leitura do histórico de troféus da carreira.
    ///
    /// O conteúdo vem pronto de `CareerSummaryViewModel`: um cartão por troféu,
    /// com o escopo, o conjunto de regras e a competição.
    /// Cor/estilo via tokens do tema: nada de cor hardcoded.
    /// </summary>
    public partial class CareerHistoryView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the paired AXAML markup; named controls stay null until it has
        /// run.
        /// </summary>
        public CareerHistoryView() => InitializeComponent();
    }
}
