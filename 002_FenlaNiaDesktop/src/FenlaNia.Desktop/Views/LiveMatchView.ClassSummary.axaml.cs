using Avalonia.Controls;

namespace FenlaNia.Desktop.Views;

/// <summary>
/// Tela responsavel exclusivamente pela partida em andamento:
/// intensidade, alertas de transicao, placar, escalacoes e eventos. Nao acessa Engine
/// diretamente; toda logica esta no LiveMatchViewModel.
/// </summary>
public partial class LiveMatchView : UserControl
{
}
