/*
 * Turns live match simulation state into display-ready values for a match overlay.
 * LivePitchPlayerViewModel copies one LivePlayerState, derives the energy bar, rating colour,
 * sector colours and the icon lists, then passes those lists and a yellow-card flag to
 * PlayerStatusIndicatorsViewModel, which joins them into texts and visibility flags.
 * GoalScorerLineViewModel joins one scorer's minute labels into a single line. Every value is
 * computed once in a constructor and exposed through get-only properties, so a changed state needs
 * a new instance.
 */
using System.Globalization;
using Avalonia.Media;
using Avalonia.Controls;
using FenlaNia.Core;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Contracts;
using FenlaNia.Engine.Simulation;

namespace FenlaNia.Desktop.ViewModels;

public sealed class PlayerStatusIndicatorsViewModel
{
    public const string YellowCardLabel = "Cartão amarelo";

    /// <summary>
    /// Monta a faixa de eventos exibida no card.
    /// </summary>
    public PlayerStatusIndicatorsViewModel(
        IReadOnlyList<string> leadingIcons,
        bool hasYellowCard,
        IReadOnlyList<string> trailingIcons)
    {
        LeadingText = string.Join(" ", leadingIcons);
        TrailingText = string.Join(" ", trailingIcons);
        HasYellowCard = hasYellowCard;
        HasLeadingText = leadingIcons.Count > 0;
        HasTrailingText = trailingIcons.Count > 0;
        // The strip is shown if any of its three segments has content; for example, no icons on
        // either side but a yellow card still gives true.
        HasAny = HasLeadingText || HasYellowCard || HasTrailingText;
    }

    public string LeadingText { get; }

    public bool HasLeadingText { get; }

    public bool HasYellowCard { get; }

    public string TrailingText { get; }

    public bool HasTrailingText { get; }

    public bool HasAny { get; }
}

/// <summary>
/// Wrapper visual do estado ao vivo de um atleta dentro do overlay de partida.
/// </summary>
public sealed class LivePitchPlayerViewModel
{
    /// <summary>
    /// Constrói o card visual de um jogador em campo com base no estado ao vivo da simulação.
    /// </summary>
    public LivePitchPlayerViewModel(LivePlayerState state, bool enteredAsSubstitute)
    {
        PlayerId = state.PlayerId;
        Name = state.Name;
        ShortName = SquadFormationLayout.FormatShortPlayerName(state.Name);
        SlotPosition = state.SlotPosition;
        PositionCode = state.SlotPosition.ToString();
        IsSentOff = state.IsSentOff;
        EnteredAsSubstitute = enteredAsSubstitute;
        Goals = state.Goals;
        Assists = state.Assists;
        YellowCards = state.YellowCards;
        RedCard = state.RedCard;
        // A player counts as injured if the severity is anything but None or injury rounds remain,
        // so either field alone raises the flag.
        HasInjury = state.InjurySeverity != InjurySeverity.None || state.InjuryRounds > 0;
        // Energy is clamped to 0–100 and then rounded away from zero, so 72.5 becomes 73 and -5
        // becomes 0.
        EnergyPercent = (int)Math.Round(Math.Clamp(state.CurrentEnergy, 0, 100), MidpointRounding.AwayFromZero);
        EnergyText = $"{EnergyPercent}%";
        // The bar is scaled to a 44-unit width with a 3-unit floor so an exhausted player still
        // shows a sliver: 0% gives 3, 50% gives 22, 100% gives 44.
        EnergyBarWidth = Math.Clamp((EnergyPercent / 100.0) * 44, 3, 44);
        // The thresholds use the rounded percent, so a raw energy of 69.6 rounds to 70 and already
        // gets the first colour.
        EnergyBrush = EnergyPercent switch
        {
            >= 70 => new SolidColorBrush(Avalonia.Media.Color.Parse("#10B981")),
            >= 45 => new SolidColorBrush(Avalonia.Media.Color.Parse("#F59E0B")),
            _ => new SolidColorBrush(Avalonia.Media.Color.Parse("#EF4444"))
        };
        LiveRating = state.LiveRating;
        // Formatted with the pt-BR culture, so the decimal separator is a comma. The colour below
        // uses the raw rating, not this text, so 7.46 displays "7,5" but falls in the 6.5 band.
        RatingText = state.LiveRating.ToString("0.0", CultureInfo.GetCultureInfo("pt-BR"));
        RatingBrush = state.LiveRating switch
        {
            >= 7.5 => new SolidColorBrush(Avalonia.Media.Color.Parse("#6EE7B7")),
            >= 6.5 => new SolidColorBrush(Avalonia.Media.Color.Parse("#7DD3FC")),
            >= 5.8 => new SolidColorBrush(Avalonia.Media.Color.Parse("#E2E8F0")),
            _ => new SolidColorBrush(Avalonia.Media.Color.Parse("#FCA5A5"))
        };
        // The slot position is converted to Position by its underlying enum value to choose the
        // sector colours.
        Position sectorPosition = (Position)state.SlotPosition;
        PositionBadgeBrush = new SolidColorBrush(
            Avalonia.Media.Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(sectorPosition)));
        PositionBorderBrush = new SolidColorBrush(
            Avalonia.Media.Color.Parse(SquadFormationLayout.GetSectorColorHex(sectorPosition)));
        PositionTextBrush = new SolidColorBrush(
            Avalonia.Media.Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(sectorPosition)));
        RowBackgroundBrush = IsSentOff
            ? new SolidColorBrush(Avalonia.Media.Color.Parse("#2B141C"))
            : new SolidColorBrush(Avalonia.Media.Color.Parse("#11192B"));

        // Each icon list can receive at most two entries, which matches the initial capacity.
        List<string> leadingIcons = new(2);
        if (Goals > 0)
        {
            // A single goal shows one ball and several show a count, e.g. 3 goals give "⚽×3".
            leadingIcons.Add(Goals > 1 ? $"⚽×{Goals}" : "⚽");
        }

        if (EnteredAsSubstitute)
        {
            leadingIcons.Add("🔄");
        }

        List<string> trailingIcons = new(2);
        if (RedCard)
        {
            trailingIcons.Add("🟥");
        }

        if (HasInjury)
        {
            trailingIcons.Add("🤕");
        }

        // The yellow-card marker is hidden once a red card is present, since the red card already
        // appears in the trailing icons.
        StatusIndicators = new PlayerStatusIndicatorsViewModel(
            leadingIcons,
            YellowCards > 0 && !RedCard,
            trailingIcons);
    }

    public int PlayerId { get; }

    public string Name { get; }

    public string ShortName { get; }

    public PlayerPosition SlotPosition { get; }

    public string PositionCode { get; }

    public bool IsSentOff { get; }

    public bool EnteredAsSubstitute { get; }

    public int Goals { get; }

    public int Assists { get; }

    public int YellowCards { get; }

    public bool RedCard { get; }

    public bool HasInjury { get; }

    public int EnergyPercent { get; }

    public string EnergyText { get; }

    public double EnergyBarWidth { get; }

    public IBrush EnergyBrush { get; }

    public double LiveRating { get; }

    public string RatingText { get; }

    public IBrush RatingBrush { get; }

    public IBrush PositionBadgeBrush { get; }

    public IBrush PositionBorderBrush { get; }

    public IBrush PositionTextBrush { get; }

    public IBrush RowBackgroundBrush { get; }

    public PlayerStatusIndicatorsViewModel StatusIndicators { get; }
}

public sealed class GoalScorerLineViewModel
{
    /// <summary>
    /// Constrói a linha visual de um autor de gols com os minutos do lance.
    /// </summary>
    public GoalScorerLineViewModel(int playerId, string playerName, IReadOnlyList<string> minuteLabels)
    {
        PlayerId = playerId;
        PlayerName = playerName;
        // Minute labels are joined with a comma and a space, e.g. "12" and "45" give "12, 45", and
        // an empty list gives an empty string.
        MinutesText = string.Join(", ", minuteLabels);
        // With no minutes the display text is the name followed by a trailing space.
        DisplayText = playerName + " " + MinutesText;
    }

    public int PlayerId { get; }

    public string PlayerName { get; }

    public string MinutesText { get; }

    public string DisplayText { get; }
}
