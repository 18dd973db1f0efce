namespace FenlaNia.Persistence;

/// <summary>Motivo do backup.</summary>
public enum BackupReason
{
    /// <summary>
    /// Members take implicit values 0, 1, 2 by order; append new ones last.
    /// </summary>
    Manual,
    PreMigration,
    PreSeasonTransition,
}
