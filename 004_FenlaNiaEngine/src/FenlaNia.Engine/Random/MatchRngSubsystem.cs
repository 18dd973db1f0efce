namespace FenlaNia.Engine.Random;

/// <summary>
/// Constantes de consumo do simulador indexadas pelo subsistema do RNG.
/// Cada evento de consumo da máquina determinística deve referenciar uma destas.
/// </summary>
public enum MatchRngSubsystem : ulong
{
    EventTrigger = 0x1001,
    Initiative = 0x1002,
    PlayCategory = 0x1003,
    PlayResolution = 0x1004,
    Discipline = 0x1005,
    Injury = 0x1006,
    StoppageTime = 0x1007,
    PenaltyShootout = 0x1008,
    EmotionalVariance = 0x1009,
    Narration = 0x100A
}
