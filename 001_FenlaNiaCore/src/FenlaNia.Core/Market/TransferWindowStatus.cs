namespace FenlaNia.Core.Market;

/// <summary>
/// Status de transferências para a rodada atual.
/// </summary>
public sealed record TransferWindowStatus(
    int RoundNumber,
    bool IsClubTransferOpen,
    bool IsFreeAgentOpen,
    string Label,
    int? NextWindowRound);
