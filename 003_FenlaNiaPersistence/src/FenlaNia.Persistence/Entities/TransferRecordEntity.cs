using FenlaNia.Core.Market;

namespace FenlaNia.Persistence.Entities;

/// <summary>
/// Movimentação de mercado (compra, venda, empréstimo, renovação de contrato).
/// Separada do <see cref="FinancialTransactionEntity"/> para aparecer no histórico do jogador.
/// </summary>
public sealed class TransferRecordEntity
{
    public int Id { get; set; }
    public int SeasonId { get; set; }

    /// <summary>Rodada interna da temporada em que a operação foi aceita.</summary>
    public int RoundNumber { get; set; }

    public int PlayerId { get; set; }

    /// <summary>Clube de origem; null = agente livre.</summary>
    public int? FromClubId { get; set; }

    /// <summary>Clube destino; null = aposentadoria ou saída do clube sem retorno.</summary>
    public int? ToClubId { get; set; }

    /// <summary>Valor pago pela transferência; 0 em renovação gratuita.</summary>
    public long Fee { get; set; }

    /// <summary>Salário mensal após a operação (para auditoria de folha).</summary>
    public long MonthlySalary { get; set; }

    public TransferKind Kind { get; set; }

    public SeasonEntity Season { get; set; } = null!;
    public PlayerEntity Player { get; set; } = null!;
    public ClubEntity? FromClub { get; set; }
    public ClubEntity? ToClub { get; set; }
}
