/*
 * Draws a jersey-shaped badge with a short text on it, sized from one BadgeSize value. The static
 * constructor ties the five styled properties to redrawing, and BadgeSize also to layout. Render
 * picks the two colours (goalkeeper mode overrides both) and builds the outline with
 * CreateJerseyGeometry. It then fills the body clipped to that shape, strokes the outline
 * unclipped, and centres the text in a colour derived from the body colour.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.Controls;

public sealed class JerseyBadgeControl : Control {
    public static readonly StyledProperty<string> PrimaryColorProperty =
        AvaloniaProperty.Register<JerseyBadgeControl, string>(nameof(PrimaryColor), "#10B981");

    public static readonly StyledProperty<string> SecondaryColorProperty =
        AvaloniaProperty.Register<JerseyBadgeControl, string>(nameof(SecondaryColor), "#FFFFFF");

    public static readonly StyledProperty<string> CenterTextProperty =
        AvaloniaProperty.Register<JerseyBadgeControl, string>(nameof(CenterText), "75");

    public static readonly StyledProperty<bool> IsGoalkeeperProperty =
        AvaloniaProperty.Register<JerseyBadgeControl, bool>(nameof(IsGoalkeeper));

    public static readonly StyledProperty<double> BadgeSizeProperty =
        AvaloniaProperty.Register<JerseyBadgeControl, double>(nameof(BadgeSize), 34);

    static JerseyBadgeControl() {
        // Only size changes layout; colour, text and goalkeeper changes need just a redraw.
        AffectsMeasure<JerseyBadgeControl>(BadgeSizeProperty);
        AffectsRender<JerseyBadgeControl>(PrimaryColorProperty, SecondaryColorProperty, CenterTextProperty, IsGoalkeeperProperty, BadgeSizeProperty);
    }

    public string PrimaryColor {
        get => GetValue(PrimaryColorProperty);
        set => SetValue(PrimaryColorProperty, value);
    }

    public string SecondaryColor {
        get => GetValue(SecondaryColorProperty);
        set => SetValue(SecondaryColorProperty, value);
    }

    public string CenterText {
        get => GetValue(CenterTextProperty);
        set => SetValue(CenterTextProperty, value);
    }

    public bool IsGoalkeeper {
        get => GetValue(IsGoalkeeperProperty);
        set => SetValue(IsGoalkeeperProperty, value);
    }

    public double BadgeSize {
        get => GetValue(BadgeSizeProperty);
        set => SetValue(BadgeSizeProperty, value);
    }

    /// <summary>
    /// availableSize is ignored: the width is BadgeSize but never below 24, and the height is
    /// always 0.92 of it, e.g. 34 gives 34 x 31.28 and 10 gives 24 x 22.08.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize) {
        var width = Math.Max(24, BadgeSize);
        return new Size(width, width * 0.92);
    }

    public override void Render(DrawingContext context) {
        base.Render(context);

        // Before arrange, Bounds is empty, so the measured size is used instead; at 4 px or less
        // either way nothing is drawn.
        var width = Bounds.Width > 0 ? Bounds.Width : BadgeSize;
        var height = Bounds.Height > 0 ? Bounds.Height : BadgeSize * 0.92;
        if (width <= 4 || height <= 4) {
            return;
        }

        var primary = IsGoalkeeper
            ? Color.Parse("#D97706")
            : ClubVisualHelper.ParseHexColor(PrimaryColor, Color.Parse("#10B981"));
        var secondary = IsGoalkeeper
            ? Color.Parse("#FEF3C7")
            : ClubVisualHelper.ParseHexColor(SecondaryColor, Colors.White);

        // Equal colours would hide the tint and the collar, so secondary is swapped for
        // GetReadableTextColor(primary), the same helper that colours the text.
        if (secondary == primary) {
            secondary = ClubVisualHelper.GetReadableTextColor(primary);
        }

        var geometry = CreateJerseyGeometry(width, height);

        var primaryBrush = new SolidColorBrush(primary);
        var secondaryBrush = new SolidColorBrush(secondary);

        // Inside the clip, plain rectangles take the jersey outline: a full body fill, a faint
        // band over the middle 28% of the width at alpha 45, and a collar strip over 34%–66% of
        // the width and the top 14% of the height.
        using (context.PushGeometryClip(geometry)) {
            context.FillRectangle(primaryBrush, new Rect(0, 0, width, height));

            // Subtle center tint
            context.FillRectangle(
                new SolidColorBrush(Color.FromArgb(45, secondary.R, secondary.G, secondary.B)),
                new Rect(width * 0.36, 0, width * 0.28, height));

            // Collar accent
            context.FillRectangle(
                secondaryBrush,
                new Rect(width * 0.34, 0, width * 0.32, height * 0.14));
        }

        // Stroked after the clip is popped so the full pen width shows; the 1.5 padding in
        // CreateJerseyGeometry keeps it inside the bounds.
        var outline = new Pen(new SolidColorBrush(Color.FromArgb(200, 226, 232, 240)), 1.3);
        context.DrawGeometry(null, outline, geometry);

        // Blank text shows as "--"; other text is trimmed so outer spaces don't shift the
        // centring.
        var text = string.IsNullOrWhiteSpace(CenterText) ? "--" : CenterText.Trim();
        var contrastColor = ClubVisualHelper.GetReadableTextColor(primary);
        var typeface = new Typeface(FontFamily.Default, FontStyle.Normal, FontWeight.ExtraBold, FontStretch.Normal);
        // Scales with height but never goes below 9.5, e.g. a height of 31.28 gives 11.26.
        var fontSize = Math.Max(9.5, height * 0.36);

        var formatted = new FormattedText(text,
            CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            typeface,
            fontSize,
            new SolidColorBrush(contrastColor));

        // Centred horizontally; vertically 57% of the free space goes above the text, so it sits a
        // little below centre, away from the collar.
        var textX = (width - formatted.Width) / 2;
        var textY = (height - formatted.Height) * 0.57;
        context.DrawText(formatted, new Point(textX, textY));
    }

    /// <summary>
    /// One closed ten-point outline, symmetric about the middle: the neck runs 35%–65% of the
    /// width, shoulders reach the padded sides at 14% height, sleeves slope 4% of the width inward
    /// to 44% height, then step in to the body at 23% and 77% width and run straight down.
    /// </summary>
    private static StreamGeometry CreateJerseyGeometry(double w, double h) {
        var padding = 1.5;
        var left = padding;
        var right = w - padding;
        var topY = padding;
        var bottomY = h - padding;

        var neckTopX = w * 0.23;
        var neckBottomX = w * 0.77;
        var sideY = h * 0.44;
        var shoulderY = h * 0.14;
        var bodyNeckY = h * 0.39;

        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open()) {
            ctx.BeginFigure(new Point(w * 0.35, topY), true);
            ctx.LineTo(new Point(w * 0.65, topY), true);
            ctx.LineTo(new Point(right, shoulderY), true);
            ctx.LineTo(new Point(right - (w * 0.04), sideY), true);
            ctx.LineTo(new Point(neckBottomX, bodyNeckY), true);
            ctx.LineTo(new Point(neckBottomX, bottomY), true);
            ctx.LineTo(new Point(neckTopX, bottomY), true);
            ctx.LineTo(new Point(neckTopX, bodyNeckY), true);
            ctx.LineTo(new Point(left + (w * 0.04), sideY), true);
            ctx.LineTo(new Point(left, shoulderY), true);
            ctx.EndFigure(true);
        }

        return geometry;
    }
}
