namespace FenlaNia.Engine.Contracts;

/// <summary>
/// Constantes globais do contrato do engine.
/// </summary>
public static class EngineConstants
{
    public const string CurrentVersion = "1.8.0";
    public const int StartersCount = 11;
    public const int MaxBenchCount = 7;
    public const int MaxSubstitutions = 5;
}
