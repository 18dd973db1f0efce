/*
 * Builds a fixed display row for one starting player during a live match. The constructor takes
 * raw match state (rating, energy, cards, injury, substitution flags and selection) and derives
 * every text, flag and brush the row binds to, so showing new state needs a new instance. Brushes
 * for rating, energy, row and badges are static and shared, while the slot-position badge brushes
 * are created per row from sector hex values from SquadFormationLayout. One priority order chooses
 * the status badge, row colours and tooltip wording, so all three agree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenlaNia.Desktop.Services;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

/// <summary>
/// Linha de elenco titular durante o jogo ao vivo, com nota e energia atualizadas.
/// </summary>
public sealed class LiveTacticsStarterItemViewModel
{
    /// <summary>
    /// Static immutable brushes shared by every row instead of being allocated for each player.
    /// </summary>
    private static readonly IBrush MutedRatingBrush = new ImmutableSolidColorBrush(Color.Parse("#94A3B8"));
    private static readonly IBrush DefaultRowBackgroundBrush = new ImmutableSolidColorBrush(Color.Parse("#11192B"));
    private static readonly IBrush SelectedRowBackgroundBrush = new ImmutableSolidColorBrush(Color.Parse("#163C56"));
    private static readonly IBrush AlertRowBackgroundBrush = new ImmutableSolidColorBrush(Color.Parse("#2B141C"));
    private static readonly IBrush PendingSubRowBackgroundBrush = new ImmutableSolidColorBrush(Color.Parse("#0F2E26"));
    private static readonly IBrush DefaultRowBorderBrush = new ImmutableSolidColorBrush(Color.Parse("#334155"));
    private static readonly IBrush SelectedRowBorderBrush = new ImmutableSolidColorBrush(Color.Parse("#38BDF8"));
    private static readonly IBrush AlertRowBorderBrush = new ImmutableSolidColorBrush(Color.Parse("#EF4444"));
    private static readonly IBrush PendingSubRowBorderBrush = new ImmutableSolidColorBrush(Color.Parse("#10B981"));
    private static readonly IBrush EnergyGreenBrush = new ImmutableSolidColorBrush(Color.Parse("#10B981"));
    private static readonly IBrush EnergyAmberBrush = new ImmutableSolidColorBrush(Color.Parse("#F59E0B"));
    private static readonly IBrush EnergyRedBrush = new ImmutableSolidColorBrush(Color.Parse("#EF4444"));
    private static readonly IBrush RatingHighBrush = new ImmutableSolidColorBrush(Color.Parse("#6EE7B7"));
    private static readonly IBrush RatingGoodBrush = new ImmutableSolidColorBrush(Color.Parse("#7DD3FC"));
    private static readonly IBrush RatingNeutralBrush = new ImmutableSolidColorBrush(Color.Parse("#E2E8F0"));
    private static readonly IBrush RatingLowBrush = new ImmutableSolidColorBrush(Color.Parse("#FCA5A5"));

    // Cores de Status Badges
    private static readonly IBrush AlertBadgeBgBrush = new ImmutableSolidColorBrush(Color.Parse("#7F1D1D"));
    private static readonly IBrush AlertBadgeBorderColBrush = new ImmutableSolidColorBrush(Color.Parse("#EF4444"));
    private static readonly IBrush AlertBadgeTextColBrush = new ImmutableSolidColorBrush(Color.Parse("#FECACA"));

    private static readonly IBrush PendingSubBadgeBgBrush = new ImmutableSolidColorBrush(Color.Parse("#11382D"));
    private static readonly IBrush PendingSubBadgeBorderColBrush = new ImmutableSolidColorBrush(Color.Parse("#10B981"));
    private static readonly IBrush PendingSubBadgeTextColBrush = new ImmutableSolidColorBrush(Color.Parse("#6EE7B7"));

    private static readonly IBrush SubEnteredBadgeBgBrush = new ImmutableSolidColorBrush(Color.Parse("#102C42"));
    private static readonly IBrush SubEnteredBadgeBorderColBrush = new ImmutableSolidColorBrush(Color.Parse("#38BDF8"));
    private static readonly IBrush SubEnteredBadgeTextColBrush = new ImmutableSolidColorBrush(Color.Parse("#7DD3FC"));

    public LiveTacticsStarterItemViewModel(
        int slotIndex,
        int lineupSlot,
        int playerId,
        string name,
        PlayerPosition primaryPosition,
        PlayerPosition slotPosition,
        double? liveRating,
        int energyPercent,
        bool isSentOff,
        bool isInjured,
        bool enteredAsSubstitute,
        bool isPendingSubIn,
        bool isSelected,
        bool hasYellowCard = false)
    {
        SlotIndex = slotIndex;
        // The key comes from the pitch-slot helper for the same slot index, so a row and its pitch
        // slot produce matching drag keys.
        DragPayloadKey = LiveTacticsPitchSlotViewModel.CreateDragPayloadKey(slotIndex);
        LineupSlot = lineupSlot;
        PlayerId = playerId;
        Name = name;
        ShortName = SquadFormationLayout.FormatShortPlayerName(name);
        PrimaryPosition = primaryPosition;
        PrimaryPositionCode = primaryPosition.ToString();
        SlotPosition = slotPosition;
        SlotPositionCode = slotPosition.ToString();
        // A pending substitute has not played yet, so any supplied rating is dropped and the row
        // shows "—" with the muted brush.
        LiveRating = isPendingSubIn ? null : liveRating;
        // Uses pt-BR formatting with one decimal, so a comma is the separator: 7.2 becomes "7,2".
        RatingText = LiveRating is null ? "—" : LiveRating.Value.ToString("0.0", CultureInfo.GetCultureInfo("pt-BR"));
        // Arms are checked top to bottom. 7.5 and up is high, 6.5 to 7.49 is good, 5.8 to 6.49 is
        // neutral, and any other non-null value is low. Only null reaches the muted arm; for
        // example, 6.4 gives the neutral brush.
        RatingBrush = LiveRating switch
        {
            >= 7.5 => RatingHighBrush,
            >= 6.5 => RatingGoodBrush,
            >= 5.8 => RatingNeutralBrush,
            not null => RatingLowBrush,
            _ => MutedRatingBrush,
        };
        // Clamping comes before both the text and the brush, so 120 shows "100%" in green and -5
        // shows "0%" in red.
        EnergyPercent = Math.Clamp(energyPercent, 0, 100);
        EnergyText = $"{EnergyPercent}%";
        // 70 and up is green, 45 to 69 is amber, and below 45 is red; exactly 45 is amber.
        EnergyBrush = EnergyPercent switch
        {
            >= 70 => EnergyGreenBrush,
            >= 45 => EnergyAmberBrush,
            _ => EnergyRedBrush,
        };
        IsSentOff = isSentOff;
        IsInjured = isInjured;
        EnteredAsSubstitute = enteredAsSubstitute;
        IsPendingSubIn = isPendingSubIn;
        IsSelected = isSelected;
        // A yellow card is hidden once the player is sent off or is a pending substitute. If
        // hasYellowCard and isSentOff are both true, the flag is false, so neither the indicator
        // nor the tooltip mentions it.
        HasYellowCard = hasYellowCard && !isSentOff && !isPendingSubIn;
        // The indicator gets empty badge and status lists, so it carries only the yellow-card
        // flag.
        YellowCardIndicator = new PlayerStatusIndicatorsViewModel([], HasYellowCard, []);

        var slotFamily = slotPosition;
        // Sector colours follow the slot position, not the primary position, so a player used out
        // of position is coloured by where they play. Each row creates its own brushes here.
        SlotPositionBadgeBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeBackgroundHex(slotFamily)));
        SlotPositionBorderBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorColorHex(slotFamily)));
        SlotPositionTextBrush = new SolidColorBrush(Color.Parse(SquadFormationLayout.GetSectorBadgeTextHex(slotFamily)));

        // The "entered" tag is only for substitutes already on the pitch; a pending substitute
        // shows the pending badge instead.
        ShowEnteredFromBenchTag = enteredAsSubstitute && !isPendingSubIn;

        // These brushes never change with state; whether the tag shows depends only on
        // ShowEnteredFromBenchTag.
        EnteredBadgeBrush = SubEnteredBadgeBgBrush;
        EnteredBadgeBorderBrush = SubEnteredBadgeBorderColBrush;
        EnteredBadgeTextBrush = SubEnteredBadgeTextColBrush;

        // Prioriza o status visual no badge: EXPULSO > LESIONADO > ENTRADA PENDENTE > SEM BADGE
        if (isSentOff)
        {
            HasStatusBadge = true;
            StatusBadgeText = "EXPULSO";
            StatusBadgeBrush = AlertBadgeBgBrush;
            StatusBadgeBorderBrush = AlertBadgeBorderColBrush;
            StatusBadgeTextBrush = AlertBadgeTextColBrush;
        }
        else if (isInjured)
        {
            HasStatusBadge = true;
            StatusBadgeText = "LESIONADO";
            StatusBadgeBrush = AlertBadgeBgBrush;
            StatusBadgeBorderBrush = AlertBadgeBorderColBrush;
            StatusBadgeTextBrush = AlertBadgeTextColBrush;
        }
        else if (isPendingSubIn)
        {
            HasStatusBadge = true;
            // The pending badge shows only an icon; StatusBadgeAccessibleName provides readable
            // text for it.
            StatusBadgeText = "🔄";
            StatusBadgeBrush = PendingSubBadgeBgBrush;
            StatusBadgeBorderBrush = PendingSubBadgeBorderColBrush;
            StatusBadgeTextBrush = PendingSubBadgeTextColBrush;
        }
        else
        {
            // With no badge, text is empty and brushes are transparent, so bindings still get
            // non-null values.
            HasStatusBadge = false;
            StatusBadgeText = string.Empty;
            StatusBadgeBrush = Brushes.Transparent;
            StatusBadgeBorderBrush = Brushes.Transparent;
            StatusBadgeTextBrush = Brushes.Transparent;
        }

        // Fundos e bordas das linhas (dando prioridade do estado de alerta e seleção sobre estados sutis)
        RowBackgroundBrush = isSelected
            ? SelectedRowBackgroundBrush
            : (isSentOff || isInjured) ? AlertRowBackgroundBrush
            : isPendingSubIn ? PendingSubRowBackgroundBrush
            : DefaultRowBackgroundBrush;

        // The border uses the same precedence as the background. A selected player who was sent
        // off gets the selected background and border, while the badge still reads "EXPULSO".
        RowBorderBrush = isSelected
            ? SelectedRowBorderBrush
            : (isSentOff || isInjured) ? AlertRowBorderBrush
            : isPendingSubIn ? PendingSubRowBorderBrush
            : DefaultRowBorderBrush;

        // Up to three entries can be added: the bench tag, the yellow card, and at most one of
        // sent off, injured or pending, in badge priority order.
        var tooltipParts = new List<string>(3);
        if (ShowEnteredFromBenchTag)
            tooltipParts.Add("Entrou do banco");
        if (HasYellowCard)
            tooltipParts.Add("Cartão amarelo");
        if (isSentOff)
            tooltipParts.Add("Expulso");
        else if (isInjured)
            tooltipParts.Add("Lesionado");
        else if (isPendingSubIn)
            tooltipParts.Add("Entrada pendente na fila");

        // Each entry gets a " • " prefix. For example, the bench tag plus a yellow card gives " •
        // Entrou do banco • Cartão amarelo", and an empty list adds nothing.
        var extra = tooltipParts.Count > 0
            ? " • " + string.Join(" • ", tooltipParts)
            : string.Empty;

        // Uses the full name and the already formatted rating and energy text, so the tooltip
        // matches the visible cells.
        ToolTipText =
            $"{name} • Esquema: {SlotPositionCode} • Origem: {PrimaryPositionCode} • Nota: {RatingText} • Energia: {EnergyText}{extra}";
    }

    /// <summary>
    /// The drag key is built from this index; LineupSlot is stored as given and is not used by any
    /// computed value here.
    /// </summary>
    public int SlotIndex { get; }

    public int LineupSlot { get; }

    public string DragPayloadKey { get; }

    public int PlayerId { get; }

    public string Name { get; }

    public string ShortName { get; }

    public PlayerPosition PrimaryPosition { get; }

    public string PrimaryPositionCode { get; }

    public PlayerPosition SlotPosition { get; }

    public string SlotPositionCode { get; }

    /// <summary>
    /// This is null for pending substitutes or when no rating was supplied, and it drives both
    /// RatingText and RatingBrush.
    /// </summary>
    public double? LiveRating { get; }

    public string RatingText { get; }

    public IBrush RatingBrush { get; }

    public int EnergyPercent { get; }

    public string EnergyText { get; }

    public IBrush EnergyBrush { get; }

    public bool IsSentOff { get; }

    public bool IsInjured { get; }

    public bool EnteredAsSubstitute { get; }

    public bool IsPendingSubIn { get; }

    public bool IsSelected { get; }

    public bool HasYellowCard { get; }

    public PlayerStatusIndicatorsViewModel YellowCardIndicator { get; }

    public bool ShowEnteredFromBenchTag { get; }

    public string EnteredFromBenchText => "🔄 Entrou";

    public bool HasStatusBadge { get; }

    public string StatusBadgeText { get; }

    /// <summary>
    /// For a pending substitute the icon is replaced with words; other badges use their own text,
    /// which is empty when there is no badge.
    /// </summary>
    public string StatusBadgeAccessibleName => IsPendingSubIn ? "Entrada pendente" : StatusBadgeText;

    public IBrush StatusBadgeBrush { get; }

    public IBrush StatusBadgeBorderBrush { get; }

    public IBrush StatusBadgeTextBrush { get; }

    public IBrush EnteredBadgeBrush { get; }

    public IBrush EnteredBadgeBorderBrush { get; }

    public IBrush EnteredBadgeTextBrush { get; }

    public IBrush SlotPositionBadgeBrush { get; }

    public IBrush SlotPositionBorderBrush { get; }

    public IBrush SlotPositionTextBrush { get; }

    public IBrush RowBackgroundBrush { get; }

    public IBrush RowBorderBrush { get; }

    public string ToolTipText { get; }
}
