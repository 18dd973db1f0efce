/*
 * Turns one engine MatchEvent into display text and badge styling for a row in the live match
 * feed. The constructor works everything out once. The minute label comes from
 * LiveMatchViewModel.FormatEventMinute and the club label from the event side. A single switch
 * over the event type picks the badge caption, three hex colours and whether the row is a major
 * highlight. The brush properties parse those stored hex strings on every read.
 */
using Avalonia.Media;
using FenlaNia.Engine.Contracts;

namespace FenlaNia.Desktop.ViewModels;

public sealed class LiveFeedEventViewModel
{
    public LiveFeedEventViewModel(MatchEvent matchEvent, string homeAbbreviation, string awayAbbreviation)
    {
        Event = matchEvent;
        MinuteLabel = LiveMatchViewModel.FormatEventMinute(matchEvent.Minute, matchEvent.StoppageMinute);
        // Any side other than Home or Away gets the fixed label "JOGO" instead of a club
        // abbreviation.
        ClubAbbreviation = matchEvent.Side switch
        {
            TeamSide.Home => homeAbbreviation,
            TeamSide.Away => awayAbbreviation,
            _ => "JOGO",
        };
        Narrative = matchEvent.Narrative;

        (string LabelText, string Bg, string Border, string Fg, bool Major) style =
            matchEvent.EventType switch
            {
                MatchEventType.Goal or MatchEventType.PenaltyScored or MatchEventType.PenaltyReboundGoal =>
                    ("⚽ GOL", "#11382D", "#10B981", "#6EE7B7", true),
                MatchEventType.PenaltyAwarded =>
                    ("⚠️ PÊNALTI", "#3A280A", "#F59E0B", "#FCD34D", true),
                MatchEventType.PenaltySaved or MatchEventType.PenaltyMissed or MatchEventType.PenaltyWoodwork =>
                    ("🧤 PÊNALTI", "#102C42", "#38BDF8", "#7DD3FC", true),
                MatchEventType.Save =>
                    ("🧤 DEFESA", "#102C42", "#38BDF8", "#7DD3FC", false),
                MatchEventType.ShotWoodwork =>
                    ("💥 TRAVE", "#3A280A", "#F59E0B", "#FCD34D", false),
                MatchEventType.YellowCard =>
                    ("🟨 AMARELO", "#3A280A", "#F59E0B", "#FCD34D", false),
                MatchEventType.DirectRedCard or MatchEventType.SecondYellowRedCard =>
                    ("🟥 EXPULSÃO", "#3B1822", "#EF4444", "#FCA5A5", true),
                MatchEventType.Injury =>
                    ("🤕 LESÃO", "#3B1822", "#EF4444", "#FCA5A5", false),
                MatchEventType.Substitution =>
                    ("🔄 SUBST.", "#102C42", "#38BDF8", "#7DD3FC", false),
                MatchEventType.TacticalChange =>
                    ("📋 TÁTICA", "#1E293B", "#64748B", "#CBD5E1", false),
                MatchEventType.KickOff or MatchEventType.HalfTime or MatchEventType.FullTime =>
                    ("📣 APITO", "#172238", "#3B4F75", "#F8FAFC", true),
                _ => ("• LANCE", "#172238", "#334155", "#CBD5E1", false),
            };

        BadgeText = style.LabelText;
        BadgeBackground = style.Bg;
        BadgeBorder = style.Border;
        BadgeForeground = style.Fg;
        IsMajorHighlight = style.Major;
    }

    public MatchEvent Event { get; }

    public string MinuteLabel { get; }

    public string ClubAbbreviation { get; }

    public string Narrative { get; }

    public string BadgeText { get; }

    public string BadgeBackground { get; }

    public string BadgeBorder { get; }

    public string BadgeForeground { get; }

    public bool IsMajorHighlight { get; }

    /// <summary>
    /// Each get builds a new brush from the hex string, so a binding that reads it more than once
    /// receives distinct instances.
    /// </summary>
    public IBrush BadgeBackgroundBrush => new SolidColorBrush(Color.Parse(BadgeBackground));

    public IBrush BadgeBorderBrush => new SolidColorBrush(Color.Parse(BadgeBorder));

    public IBrush BadgeForegroundBrush => new SolidColorBrush(Color.Parse(BadgeForeground));
}
