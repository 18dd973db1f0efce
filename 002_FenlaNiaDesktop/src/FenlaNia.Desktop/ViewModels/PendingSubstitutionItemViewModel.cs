/*
 * Holds one queued substitution for display: who leaves, who enters, the target slot code and the
 * item's place in the queue. The constructor also builds a one-line summary from those values.
 */
namespace FenlaNia.Desktop.ViewModels;

public sealed class PendingSubstitutionItemViewModel
{
    public PendingSubstitutionItemViewModel(
        int orderNumber,
        int outPlayerId,
        string outShortName,
        string outPositionCode,
        int outEnergyPercent,
        int inPlayerId,
        string inShortName,
        string inPositionCode,
        int inOverall,
        string targetSlotCode)
    {
        OrderNumber = orderNumber;
        OutPlayerId = outPlayerId;
        OutShortName = outShortName;
        OutPositionCode = outPositionCode;
        OutEnergyPercent = outEnergyPercent;
        InPlayerId = inPlayerId;
        InShortName = inShortName;
        InPositionCode = inPositionCode;
        InOverall = inOverall;
        TargetSlotCode = targetSlotCode;
        // For example, order 2, out player X at position A with 38%, in player Y at B with OVR 71,
        // target C gives "#2 Sai X (A, 38%) → Entra Y (B, OVR 71) • C". Energy is not clamped
        // here, so it appears exactly as passed.
        SummaryText =
            $"#{orderNumber} Sai {outShortName} ({outPositionCode}, {outEnergyPercent}%) → Entra {inShortName} ({inPositionCode}, OVR {inOverall}) • {targetSlotCode}";
    }

    public int OrderNumber { get; }

    public int OutPlayerId { get; }

    public string OutShortName { get; }

    public string OutPositionCode { get; }

    public int OutEnergyPercent { get; }

    public int InPlayerId { get; }

    public string InShortName { get; }

    public string InPositionCode { get; }

    public int InOverall { get; }

    public string TargetSlotCode { get; }

    public string SummaryText { get; }
}
