/*
 * Paints a football pitch as a background: striped grass inside a rounded clip, then translucent
 * markings, two labels and a border. Every measure comes from Bounds, so the control has no
 * properties and draws the same layout at any size.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace FenlaNia.Desktop.Controls;

public sealed class PitchBackgroundControl : Control {
    public override void Render(DrawingContext context) {
        base.Render(context);

        var width = Bounds.Width;
        var height = Bounds.Height;
        if (width <= 8 || height <= 8) {
            return;
        }

        var viewport = new Rect(0, 0, width, height);
        var round = 14d;
        var roundedClip = new RectangleGeometry(viewport, round, round);

        using (context.PushGeometryClip(roundedClip)) {
            var grassA = new SolidColorBrush(Color.Parse("#0F3F26"));
            var grassB = new SolidColorBrush(Color.Parse("#134B2D"));
            var stripeHeight = height / 10d;

            // Ten stripes alternate the two greens; each is 1 px taller than its slot so
            // fractional heights leave no seam.
            for (var i = 0; i < 10; i++) {
                var fill = i % 2 == 0 ? grassA : grassB;
                context.FillRectangle(fill, new Rect(0, i * stripeHeight, width, stripeHeight + 1));
            }
        }

        var outlinePen = new Pen(new SolidColorBrush(Color.FromArgb(145, 226, 232, 240)), 1.8);
        var midPen = new Pen(new SolidColorBrush(Color.FromArgb(90, 226, 232, 240)), 1.5);

        // The 16 px inset leaves room for the goals, which stand 6 px beyond the end lines.
        var marginX = 16d;
        var marginY = 16d;
        var left = marginX;
        var right = width - marginX;
        var top = marginY;
        var bottom = height - marginY;
        var lineWidth = right - left;
        var lineHeight = bottom - top;

        var centerX = width / 2d;
        var centerY = height / 2d;

        context.DrawRectangle(null, outlinePen, new Rect(left, top, lineWidth, lineHeight));
        context.DrawLine(outlinePen, new Point(left, centerY), new Point(right, centerY));

        // 13.5% of the shorter marked side, e.g. a 300 x 400 control marks 268 x 368, giving a
        // radius of about 36.2.
        var circleRadius = Math.Min(lineWidth, lineHeight) * 0.135;
        context.DrawEllipse(null, outlinePen, new Point(centerX, centerY), circleRadius, circleRadius);
        context.DrawEllipse(new SolidColorBrush(Color.FromArgb(145, 226, 232, 240)), null, new Point(centerX, centerY), 3, 3);

        // For 268 x 368 the penalty box is about 150 x 57 and the goal area about 72 x 23.
        var boxWidth = lineWidth * 0.56;
        var boxHeight = lineHeight * 0.155;
        var goalAreaWidth = lineWidth * 0.27;
        var goalAreaHeight = lineHeight * 0.062;
        var goalWidth = lineWidth * 0.14;
        var goalDepth = 6d;

        // Top box (attacking side illustration)
        context.DrawRectangle(null, outlinePen, new Rect(centerX - boxWidth / 2d, top, boxWidth, boxHeight));
        context.DrawRectangle(null, midPen, new Rect(centerX - goalAreaWidth / 2d, top, goalAreaWidth, goalAreaHeight));
        // Drawn outside the end line, from top − 6 to top; the bottom goal mirrors it below
        // bottom.
        context.DrawRectangle(null, outlinePen, new Rect(centerX - goalWidth / 2d, top - goalDepth, goalWidth, goalDepth));
        // Spot at 72% of the box depth from the end line.
        context.DrawEllipse(new SolidColorBrush(Color.FromArgb(145, 226, 232, 240)), null, new Point(centerX, top + boxHeight * 0.72), 2.5, 2.5);

        // Bottom box
        context.DrawRectangle(null, outlinePen, new Rect(centerX - boxWidth / 2d, bottom - boxHeight, boxWidth, boxHeight));
        context.DrawRectangle(null, midPen, new Rect(centerX - goalAreaWidth / 2d, bottom - goalAreaHeight, goalAreaWidth, goalAreaHeight));
        context.DrawRectangle(null, outlinePen, new Rect(centerX - goalWidth / 2d, bottom, goalWidth, goalDepth));
        context.DrawEllipse(new SolidColorBrush(Color.FromArgb(145, 226, 232, 240)), null, new Point(centerX, bottom - boxHeight * 0.72), 2.5, 2.5);

        var labelBrush = new SolidColorBrush(Color.FromArgb(145, 226, 232, 240));
        var typeface = new Typeface(FontFamily.Default, FontStyle.Normal, FontWeight.Bold, FontStretch.Normal);

        var topLabel = new FormattedText("▲ ATAQUE", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, 10, labelBrush);
        context.DrawText(topLabel, new Point(left + 8, top + 6));

        var bottomLabel = new FormattedText("▼ DEFESA", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, 10, labelBrush);
        // Placed by its own measured height, so it stays 6 px above the bottom line whatever the
        // font metrics.
        context.DrawText(bottomLabel, new Point(left + 8, bottom - bottomLabel.Height - 6));

        // Stroked last and unclipped, so it covers the grass edge along the same rounded outline.
        var border = new Pen(new SolidColorBrush(Color.Parse("#2B4C3B")), 1.5);
        context.DrawRectangle(null, border, new RoundedRect(viewport, round));
    }
}
