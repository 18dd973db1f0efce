namespace FenlaNia.Engine.Contracts;

public sealed record MatchSetup(
    TeamSetup Home,
    TeamSetup Away,
    ulong MatchSeed,
    bool IsDerby = false,
    bool HasPenaltyShootout = false,
    bool NeutralVenue = false,
    string EngineVersion = "1.8.0",
    BalanceConfig? Balance = null)
{
    /// <summary>
    /// Configuração de balanceamento efetiva da partida. Se nenhuma for informada,
    /// assume o <see cref="BalanceConfig.Default"/> (para compatibilidade com chamadas antigas).
    /// </summary>
    public BalanceConfig EffectiveBalance => Balance ?? BalanceConfig.Default;

    public void Validate()
    {
        ArgumentNullException.ThrowIfNull(Home);
        ArgumentNullException.ThrowIfNull(Away);

        if (string.IsNullOrWhiteSpace(EngineVersion))
            throw new ArgumentException("EngineVersion é obrigatória.", nameof(EngineVersion));

        Home.Validate();
        Away.Validate();
    }
}
