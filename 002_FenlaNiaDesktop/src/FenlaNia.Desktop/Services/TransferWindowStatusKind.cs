namespace FenlaNia.Desktop.Services;

/// <summary>
/// Phase of the transfer window.
/// </summary>
public enum TransferWindowStatusKind
{
    /// <summary>Window open — free agents and club transfers.</summary>
    Open,

    /// <summary>Only free-agent signings.</summary>
    FreeAgentsOnly,

    /// <summary>Window closed.</summary>
    Closed
}
