using FenlaNia.Core;

namespace FenlaNia.Persistence.Entities;

/// <summary>
/// Competição (Série A, B, etc.) com slots de promoção e rebaixamento.
/// </summary>
public sealed class CompetitionEntity
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public CompetitionType Type { get; set; }
    public int TeamsCount { get; set; }
    public int PromotionSlots { get; set; }
    public int RelegationSlots { get; set; }
    public int DivisionLevel { get; set; } = 1;
}
