/*
 * Draws a club crest into a centred square, choosing the first source that works: a raster image
 * resolved from the pack directory and CrestFile, then a vector model decoded from CrestFile, then
 * a generic vector shield. The decoded bitmap is cached per resolved path together with a flag
 * that remembers whether loading was already tried, so a missing or broken file is not decoded
 * again on every render. Changing CrestFile or PackDirectory, detaching from the visual tree, or
 * calling Dispose clears that cache, and the next render or IsUsingVectorFallback read reloads it.
 * Colours and abbreviation are normalised the same way in both vector paths.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using FenlaNia.Core.Packs;
using FenlaNia.Desktop.Services;

namespace FenlaNia.Desktop.Controls;

public sealed class ClubCrestControl : Control, IDisposable
{
    /// <summary>
    /// Colour properties hold hex strings; the render paths parse them and fall back to these same
    /// default colours when parsing fails.
    /// </summary>
    public static readonly StyledProperty<string> PrimaryColorProperty =
        AvaloniaProperty.Register<ClubCrestControl, string>(nameof(PrimaryColor), "#1E293B");

    public static readonly StyledProperty<string> SecondaryColorProperty =
        AvaloniaProperty.Register<ClubCrestControl, string>(nameof(SecondaryColor), "#FFFFFF");

    /// <summary>
    /// Rendering trims, upper-cases and cuts this to at most three characters, and uses this
    /// default when it is blank.
    /// </summary>
    public static readonly StyledProperty<string> AbbreviationProperty =
        AvaloniaProperty.Register<ClubCrestControl, string>(nameof(Abbreviation), "352");

    /// <summary>
    /// Used twice: to resolve a raster file inside the pack and, when no raster is found, to decode
    /// a vector CrestModel.
    /// </summary>
    public static readonly StyledProperty<string?> CrestFileProperty =
        AvaloniaProperty.Register<ClubCrestControl, string?>(nameof(CrestFile));

    /// <summary>
    /// Diretório do pack ativo. Necessário para localizar PNGs importados.
    /// Quando não fornecido, usa brasileirao-base como fallback.
    /// </summary>
    public static readonly StyledProperty<string?> PackDirectoryProperty =
        AvaloniaProperty.Register<ClubCrestControl, string?>(nameof(PackDirectory));

    /// <summary>
    /// Requested side length; MeasureOverride never reports less than 20.
    /// </summary>
    public static readonly StyledProperty<double> CrestSizeProperty =
        AvaloniaProperty.Register<ClubCrestControl, double>(nameof(CrestSize), 48d);

    /// <summary>
    /// Owned by this control and disposed whenever it is replaced or the cache is cleared.
    /// </summary>
    private Bitmap? _cachedBitmap;
    private string? _cachedPath;
    /// <summary>
    /// Lets a failed load be cached too: with this set and _cachedPath matching, TryGetRasterBitmap
    /// returns the stored null instead of decoding the file again.
    /// </summary>
    private bool _bitmapLoadAttempted;
    /// <summary>
    /// The model geometries are authored in a 104 by 104 coordinate space; RenderModel scales by
    /// size / 104, so a 48 px crest uses a scale of about 0.46.
    /// </summary>
    private const double ModelArea = 104d;
    /// <summary>
    /// Shared by all instances and built only on the first RenderModel call.
    /// </summary>
    private static readonly Lazy<Dictionary<CrestModel, ModelShape>> LazyModelShapes = new(CreateModelShapes);

    static ClubCrestControl()
    {
        // Only CrestSize changes the measured size; all six properties trigger a redraw, and
        // CrestFile and PackDirectory also reset the bitmap cache in OnPropertyChanged.
        AffectsMeasure<ClubCrestControl>(CrestSizeProperty);
        AffectsRender<ClubCrestControl>(PrimaryColorProperty, SecondaryColorProperty, AbbreviationProperty, CrestFileProperty, PackDirectoryProperty, CrestSizeProperty);
    }

    public string PrimaryColor
    {
        get => GetValue(PrimaryColorProperty);
        set => SetValue(PrimaryColorProperty, value);
    }

    public string SecondaryColor
    {
        get => GetValue(SecondaryColorProperty);
        set => SetValue(SecondaryColorProperty, value);
    }

    public string Abbreviation
    {
        get => GetValue(AbbreviationProperty);
        set => SetValue(AbbreviationProperty, value);
    }

    public string? CrestFile
    {
        get => GetValue(CrestFileProperty);
        set => SetValue(CrestFileProperty, value);
    }

    /// <summary>Diretório do pack ativo (ex.: AppPaths.ResolvePackDirectory("brasileirao-base")).</summary>
    public string? PackDirectory
    {
        get => GetValue(PackDirectoryProperty);
        set => SetValue(PackDirectoryProperty, value);
    }

    public double CrestSize
    {
        get => GetValue(CrestSizeProperty);
        set => SetValue(CrestSizeProperty, value);
    }

    /// <summary>
    /// Calls TryGetRasterBitmap, so reading this can resolve the path and decode and cache the
    /// bitmap.
    /// </summary>
    public bool IsUsingVectorFallback => TryGetRasterBitmap() is null;

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Disposes the old bitmap right away instead of waiting for the next render to notice the
        // different path.
        if (change.Property == CrestFileProperty || change.Property == PackDirectoryProperty)
        {
            _cachedBitmap?.Dispose();
            _cachedBitmap = null;
            _cachedPath = null;
            _bitmapLoadAttempted = false;
        }
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        // After detaching, the cleared flag makes a later render reload the bitmap if the control
        // is attached again.
        Dispose();
    }

    /// <summary>
    /// Only releases the cached bitmap; the control stays usable and reloads on demand.
    /// </summary>
    public void Dispose()
    {
        _cachedBitmap?.Dispose();
        _cachedBitmap = null;
        _cachedPath = null;
        _bitmapLoadAttempted = false;
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // For example a CrestSize of 12 still measures as 20 by 20.
        var size = Math.Max(20d, CrestSize);
        return new Size(size, size);
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        // Bounds are zero before the first layout pass, so CrestSize stands in until then.
        var width = Bounds.Width > 0 ? Bounds.Width : CrestSize;
        var height = Bounds.Height > 0 ? Bounds.Height : CrestSize;
        // The crest is a square of the smaller side, centred: width 100 and height 60 give size
        // 60, offsetX 20 and offsetY 0.
        var size = Math.Min(width, height);
        if (size <= 2) return;

        var offsetX = (width - size) / 2d;
        var offsetY = (height - size) / 2d;

        // Camada 1: PNG do pack — preferencial
        var rasterBitmap = TryGetRasterBitmap();
        if (rasterBitmap is not null)
        {
            RenderRaster(context, rasterBitmap, offsetX, offsetY, size);
            return;
        }

        // Camada 2: modelos vetoriais conhecidos
        var model = CrestModelCodec.FromCrestFile(CrestFile);
        // Null when CrestFile does not decode to a known model, which leads to the generic shield.
        if (model is not null)
        {
            RenderModel(context, model.Value, offsetX, offsetY, size);
            return;
        }

        // Camada 3: escudo genérico
        RenderVectorShield(context, offsetX, offsetY, size);
    }

    /// <summary>
    /// Each entry holds an outline, secondary-colour stripes clipped to it, an optional primary
    /// band drawn over the stripes, and a round flag that adds rings and stars; all coordinates are
    /// in the 104-unit model space.
    /// </summary>
    private static Dictionary<CrestModel, ModelShape> CreateModelShapes() => new()
    {
        [CrestModel.Classico] = new(
            Geometry.Parse("M12 16 Q52 6 92 16 L92 55 Q92 81 52 97 Q12 81 12 55 Z"),
            [Geometry.Parse("M2 66 L95 13 L104 30 L9 84 Z")],
            Geometry.Parse("M9 39 H95 V66 H9 Z"),
            false),
        [CrestModel.Listrado] = new(
            Geometry.Parse("M13 13 H91 V61 L79 79 L52 93 L25 79 L13 61 Z"),
            [Geometry.Parse("M22 10 H32 V97 H22 Z M47 10 H57 V97 H47 Z M72 10 H82 V97 H72 Z")],
            Geometry.Parse("M9 38 H95 V66 H9 Z"),
            false),
        [CrestModel.Redondo] = new(
            new EllipseGeometry(new Rect(7, 7, 90, 90)),
            Array.Empty<Geometry>(),
            null,
            true),
        [CrestModel.Brasao] = new(
            Geometry.Parse("M11 22 Q24 23 33 11 Q51 21 71 11 Q80 23 93 22 L91 60 Q88 82 52 96 Q16 82 13 60 Z"),
            [Geometry.Parse("M12 24 L52 44 L92 24 V35 L52 55 L12 35 Z M10 55 L52 76 L94 55 V65 L52 86 L10 65 Z")],
            Geometry.Parse("M11 39 H93 V65 H11 Z"),
            false)
    };

    private void RenderModel(DrawingContext context, CrestModel model, double offsetX, double offsetY, double size)
    {
        // The model must be one of the four keys built in CreateModelShapes.
        var shape = LazyModelShapes.Value[model];
        // The property defaults are passed to ParseHexColor as fallbacks.
        var primary = ClubVisualHelper.ParseHexColor(PrimaryColor, Color.Parse("#1E293B"));
        var secondary = ClubVisualHelper.ParseHexColor(SecondaryColor, Color.Parse("#FFFFFF"));
        var primaryBrush = new SolidColorBrush(primary);
        var secondaryBrush = new SolidColorBrush(secondary);
        var scale = size / ModelArea;

        // Scale is applied before translation, so the offsets stay in screen units rather than
        // being scaled.
        using (context.PushTransform(Matrix.CreateScale(scale, scale) * Matrix.CreateTranslation(offsetX, offsetY)))
        {
            context.DrawGeometry(primaryBrush, null, shape.Outline);
            // Stripes and bands reach past the outline (the first stripe spans x 2 to 104), so the
            // clip trims them to the crest shape.
            using (context.PushGeometryClip(shape.Outline))
            {
                foreach (var stripe in shape.Pattern)
                {
                    context.DrawGeometry(secondaryBrush, null, stripe);
                }

                // Round models get two concentric rings around the centre and four stars: a large
                // one on top, two small ones beside it and one below.
                if (shape.IsRound)
                {
                    var center = new Point(52, 52);
                    context.DrawEllipse(null, new Pen(secondaryBrush, 3), center, 36, 36);
                    context.DrawEllipse(null, new Pen(secondaryBrush, 1), center, 31, 31);
                    foreach (var (x, y, radius) in new[] { (52d, 30d, 5d), (40d, 33d, 3d), (64d, 33d, 3d), (52d, 74d, 4d) })
                    {
                        context.DrawGeometry(secondaryBrush, null, CreateStarGeometry(x, y, radius));
                    }
                }

                // Drawn after the stripes in primary colour, so the abbreviation sits on a plain
                // strip.
                if (shape.Band is not null)
                {
                    context.DrawGeometry(primaryBrush, null, shape.Band);
                }
            }

            // Stroked after the clip is popped so the full pen width shows outside the outline as
            // well.
            var outlinePen = new Pen(secondaryBrush, 3, lineJoin: PenLineJoin.Round);
            context.DrawGeometry(null, outlinePen, shape.Outline);

            // For example " fla " becomes "FLA" and "abcd" becomes "ABC".
            var abbreviation = string.IsNullOrWhiteSpace(Abbreviation) ? "352" : Abbreviation.Trim().ToUpperInvariant();
            if (abbreviation.Length > 3)
            {
                abbreviation = abbreviation[..3];
            }

            // Font size 24 is in model units and scales with the transform: about 11 px for a 48
            // px crest.
            var text = new FormattedText(
                abbreviation,
                System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily.Default, FontStyle.Normal, FontWeight.ExtraBold, FontStretch.Normal),
                24,
                new SolidColorBrush(ClubVisualHelper.GetReadableTextColor(primary)));
            // Centred on the model point (52, 53).
            context.DrawText(text, new Point(52 - text.Width / 2, 53 - text.Height / 2));
        }
    }

    /// <summary>
    /// Cria geometria de estrela de cinco pontas.
    /// </summary>
    private static StreamGeometry CreateStarGeometry(double centerX, double centerY, double outerRadius)
    {
        // Inner vertices sit at 43% of the outer radius, which sets how sharp the points are.
        var innerRadius = outerRadius * 0.43d;
        var geometry = new StreamGeometry();

        using var geometryContext = geometry.Open();
        // Ten vertices 36° apart alternate outer and inner radius, starting at -90° so the first
        // point is straight above the centre at (centerX, centerY - outerRadius).
        for (var i = 0; i < 10; i++)
        {
            var r = i % 2 == 0 ? outerRadius : innerRadius;
            var angle = -Math.PI / 2 + i * Math.PI / 5;
            var point = new Point(centerX + r * Math.Cos(angle), centerY + r * Math.Sin(angle));

            if (i == 0) geometryContext.BeginFigure(point, isFilled: true);
            else geometryContext.LineTo(point);
        }

        geometryContext.EndFigure(isClosed: true);
        return geometry;
    }

    /// <summary>
    /// Tenta resolver o PNG real do crestFile a partir do pack ativo.
    /// Reusa uma Bitmap em cache para evitar re-decoding a cada renderização.
    /// </summary>
    private Bitmap? TryGetRasterBitmap()
    {
        var packDir = PackDirectory;
        // Without a PackDirectory the default pack is tried; if that directory is not found,
        // packDir stays null and the resolver is still called with it.
        if (string.IsNullOrWhiteSpace(packDir))
        {
            // Sem pack explícito: tentar o pack padrão.
            try
            {
                packDir = AppPaths.ResolvePackDirectory("brasileirao-base");
            }
            catch (DirectoryNotFoundException)
            {
                packDir = null;
            }
        }

        var resolved = CrestResolver.ResolveRasterCrestPath(packDir, CrestFile);
        // No candidate path leaves the cache untouched, so a later valid path still loads.
        if (resolved is null)
        {
            return null;
        }

        // A hit covers both a loaded bitmap and a remembered failure for the same resolved path.
        if (_bitmapLoadAttempted && string.Equals(_cachedPath, resolved, StringComparison.Ordinal))
        {
            return _cachedBitmap;
        }

        // Invalida cache anterior
        _cachedBitmap?.Dispose();
        // The path and flag are set before decoding so a failure below is remembered for this
        // path.
        _cachedBitmap = null;
        _cachedPath = resolved;
        _bitmapLoadAttempted = true;

        try
        {
            // Any exception while decoding yields null, and Render moves on to the vector layers.
            _cachedBitmap = new Bitmap(resolved);
        }
        catch (Exception)
        {
            _cachedBitmap = null;
        }

        return _cachedBitmap;
    }

    private static void RenderRaster(DrawingContext context, Bitmap bitmap, double offsetX, double offsetY, double size)
    {
        var sourceSize = bitmap.PixelSize;
        // Guards the scale division against an empty image.
        if (sourceSize.Width <= 0 || sourceSize.Height <= 0)
        {
            return;
        }

        // Uniform fit inside the square: a 200 by 100 image at size 48 gets scale 0.24, a 48 by 24
        // rectangle, and 12 px of vertical centring.
        var scale = Math.Min(size / sourceSize.Width, size / sourceSize.Height);
        var destWidth = sourceSize.Width * scale;
        var destHeight = sourceSize.Height * scale;
        var destRect = new Rect(
            offsetX + (size - destWidth) / 2,
            offsetY + (size - destHeight) / 2,
            destWidth,
            destHeight);

        context.DrawImage(bitmap, destRect);
    }

    private void RenderVectorShield(DrawingContext context, double offsetX, double offsetY, double size)
    {
        var primary = ClubVisualHelper.ParseHexColor(PrimaryColor, Color.Parse("#1E293B"));
        var secondary = ClubVisualHelper.ParseHexColor(SecondaryColor, Color.Parse("#FFFFFF"));
        var shield = CreateShieldGeometry(offsetX, offsetY, size);
        var primaryBrush = new SolidColorBrush(primary);
        var secondaryBrush = new SolidColorBrush(secondary);

        using (context.PushGeometryClip(shield))
        {
            // The whole square is filled; the shield clip trims it to shape.
            context.FillRectangle(primaryBrush, new Rect(offsetX, offsetY, size, size));

            // A diagonal band from the top-right corner down to the bottom-left corner.
            var sash = CreateDiagonalSashGeometry(offsetX, offsetY, size);
            context.DrawGeometry(secondaryBrush, null, sash);

            // The band is 34% of the size and sits at 48% of the remaining height: at size 100 it
            // is 34 high, starting 31.68 below the top.
            var bandHeight = size * 0.34;
            var bandY = offsetY + (size - bandHeight) * 0.48;
            // Alpha 236 of 255 lets the sash show faintly through the primary band.
            var lighterPrimary = new SolidColorBrush(Color.FromArgb(236, primary.R, primary.G, primary.B));
            context.FillRectangle(
                lighterPrimary,
                new Rect(offsetX, bandY, size, bandHeight));

            var bandStrokeBrush = new SolidColorBrush(Color.FromArgb(140, secondary.R, secondary.G, secondary.B));
            // Band edge lines use secondary colour at alpha 140 and are never thinner than 1.
            var bandLine = new Pen(bandStrokeBrush, Math.Max(1.0, size * 0.025));
            context.DrawLine(bandLine, new Point(offsetX, bandY), new Point(offsetX + size, bandY));
            context.DrawLine(bandLine, new Point(offsetX, bandY + bandHeight), new Point(offsetX + size, bandY + bandHeight));
        }

        // The outer outline uses a fixed colour regardless of the club colours, with a minimum
        // width of 1.4.
        var outlinePen = new Pen(new SolidColorBrush(Color.Parse("#CBD5E1")), Math.Max(1.4, size * 0.045));
        context.DrawGeometry(null, outlinePen, shield);

        var innerPen = new Pen(secondaryBrush, Math.Max(0.8, size * 0.022));
        // A second shield at 90% of the size, inset 5%, gives an inner border in the secondary
        // colour.
        context.DrawGeometry(null, innerPen, CreateShieldGeometry(
            offsetX + size * 0.05,
            offsetY + size * 0.05,
            size * 0.9));

        var abbreviation = string.IsNullOrWhiteSpace(Abbreviation) ? "352" : Abbreviation.Trim().ToUpperInvariant();
        if (abbreviation.Length > 3)
        {
            abbreviation = abbreviation[..3];
        }

        var textColor = ClubVisualHelper.GetReadableTextColor(primary);
        var typeface = new Typeface(FontFamily.Default, FontStyle.Normal, FontWeight.ExtraBold, FontStretch.Normal);
        // A quarter of the size with a floor of 8.5: a 48 px crest gets 12.
        var fontSize = Math.Max(8.5, size * 0.25);
        var text = new FormattedText(
            abbreviation,
            System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            typeface,
            fontSize,
            new SolidColorBrush(textColor));

        var textX = offsetX + (size - text.Width) / 2;
        // The 0.48 factor matches the band placement so the text sits in the band.
        var textY = offsetY + (size - text.Height) * 0.48;
        context.DrawText(text, new Point(textX, textY));
    }

    private static StreamGeometry CreateShieldGeometry(double x, double y, double size)
    {
        // A 6% inset keeps the outline inside the square; kneeY, 56% down, is where the straight
        // sides turn into the curves that meet at the bottom point.
        var inset = size * 0.06;
        var left = x + inset;
        var right = x + size - inset;
        var top = y + inset;
        var bottom = y + size - inset;
        var mid = x + size * 0.5;
        var kneeY = top + (bottom - top) * 0.56;

        var geometry = new StreamGeometry();
        using var context = geometry.Open();

        // The top edge starts 8% down on each side and bows upward through a control point
        // slightly above the top.
        context.BeginFigure(new Point(left, top + (bottom - top) * 0.08), isFilled: true);
        context.QuadraticBezierTo(
            new Point(mid, top - size * 0.02),
            new Point(right, top + (bottom - top) * 0.08));
        context.LineTo(new Point(right, kneeY));
        context.QuadraticBezierTo(
            new Point(right, bottom - (bottom - top) * 0.14),
            new Point(mid, bottom));
        context.QuadraticBezierTo(
            new Point(left, bottom - (bottom - top) * 0.14),
            new Point(left, kneeY));
        context.EndFigure(isClosed: true);

        return geometry;
    }

    private static StreamGeometry CreateDiagonalSashGeometry(double x, double y, double size)
    {
        var geometry = new StreamGeometry();
        using (var context = geometry.Open())
        {
            // A six-point polygon whose ends are cut by the square's corners, so the band keeps a
            // constant width from top-right to bottom-left.
            context.BeginFigure(new Point(x + size * 0.56, y), isFilled: true);
            context.LineTo(new Point(x + size, y));
            context.LineTo(new Point(x + size, y + size * 0.44));
            context.LineTo(new Point(x + size * 0.44, y + size));
            context.LineTo(new Point(x, y + size));
            context.LineTo(new Point(x, y + size * 0.56));
            context.EndFigure(isClosed: true);
        }

        return geometry;
    }

    /// <summary>
    /// Band is null for models without a band, and Pattern is empty for models without stripes.
    /// </summary>
    private sealed record ModelShape(Geometry Outline, Geometry[] Pattern, Geometry? Band, bool IsRound);
}
