using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace EvroFen.UI;

/// <summary>
/// The application mark, drawn as vector art on a 64-px tile: a keycap carrying the red letter "Й".
/// Several concepts exist (plain keycap, keycap under a magnifying lens, a paw of keycaps, a keycap with
/// a quiff); each has a compact variant with less detail for small sizes.
/// </summary>
internal static class LogoArt
{
    private static readonly Color Ink = Color.FromRgb(0x23, 0x27, 0x31);
    private static readonly Color Red = Color.FromRgb(0xE5, 0x48, 0x4D);
    private static readonly Color RimTop = Color.FromRgb(0xEC, 0xEE, 0xF2);
    private static readonly Color RimBottom = Color.FromRgb(0xAE, 0xB4, 0xC0);
    private static readonly Color RimLine = Color.FromRgb(0x8C, 0x93, 0xA1);
    private static readonly Color Halo = Color.FromRgb(0xDD, 0xE1, 0xE8);

    /// <summary>The chosen concept.</summary>
    public const LogoConcept Current = LogoConcept.Lens;

    public static DrawingImage Create(bool compact = false) => Create(Current, compact);

    public static DrawingImage Create(LogoConcept concept, bool compact)
    {
        var drawing = new DrawingGroup();
        using (var dc = drawing.Open())
        {
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 64, 64));
            switch (concept)
            {
                case LogoConcept.Lens: DrawLens(dc, compact); break;
                case LogoConcept.Paw: DrawPaw(dc, compact); break;
                case LogoConcept.Quiff: DrawQuiff(dc, compact); break;
                default: DrawKeycapLogo(dc, compact); break;
            }
        }

        drawing.Freeze();
        var image = new DrawingImage(drawing);
        image.Freeze();
        return image;
    }

    private static void DrawKeycapLogo(DrawingContext dc, bool compact)
    {
        if (compact)
        {
            // the flat cap fills the tile and carries only the red letter
            Keycap(dc, new Rect(3, 3, 58, 58), 14, false, out var cap, rimThickness: 1);
            Letter(dc, "Й", 40, Red, new Point(cap.X + cap.Width / 2, cap.Y + cap.Height / 2 + 1), true, true);
            return;
        }

        Keycap(dc, new Rect(4, 3, 56, 56), 14, true, out var face);
        Letter(dc, "Q", 21, Ink, new Point(face.X + 4, face.Y + 3), false, false);
        Letter(dc, "Й", 25, Red, new Point(face.X + 19.5, face.Y + 15), false, true);
    }

    /// <summary>"Keycap-Lens" — a keycap with Q, and a magnifying glass with Й in its lens over its lower right.</summary>
    private static void DrawLens(DrawingContext dc, bool compact)
    {
        if (compact)
        {
            // the lens alone, without the cap
            var c = new Point(26, 26);
            Handle(dc, c, 19, new Point(58, 58), thickness: 11, halo: 3);
            Lens(dc, c, r: 21, ring: 6.5, halo: 3);
            Letter(dc, "Й", 27, Red, new Point(c.X, c.Y + 1), true, true);
            return;
        }

        Keycap(dc, new Rect(2, 2, 48, 48), 12, true, out var cap);
        Letter(dc, "Q", 20, Ink, new Point(cap.X + 4, cap.Y + 3), false, false);

        // lens over the cap's lower right, its handle running out to the tile corner
        var lens = new Point(40, 40);
        Handle(dc, lens, 15.5, new Point(59.5, 59.5), thickness: 7.5, halo: 1.6);
        Lens(dc, lens, r: 16.5, ring: 4.2, halo: 1.6);
        Letter(dc, "Й", 19, Red, new Point(lens.X, lens.Y + 0.8), true, true);
    }

    private static void Lens(DrawingContext dc, Point c, double r, double ring, double halo)
    {
        // halo ring that separates the lens from what lies behind it
        dc.DrawEllipse(null, new Pen(new SolidColorBrush(Halo), ring + 2 * halo), c, r, r);

        // cast shadow, offset down-right, behind the glass
        dc.DrawEllipse(new SolidColorBrush(Color.FromArgb(48, 0, 0, 0)), null,
            new Point(c.X + 0.6, c.Y + 1.6), r + ring / 2, r + ring / 2);

        // the glass: white at the source, cool grey-blue at the rim
        var glass = new RadialGradientBrush(Color.FromRgb(255, 255, 255), Color.FromRgb(228, 236, 250))
        {
            GradientOrigin = new Point(0.35, 0.30),
            Center = new Point(0.45, 0.40),
            RadiusX = 0.75,
            RadiusY = 0.75,
        };
        dc.DrawEllipse(glass, null, c, r, r);

        // a faint highlight arc on the upper left of the glass
        const double d2r = Math.PI / 180;
        var skyStart = 200 * d2r;
        var skySweep = 50 * d2r; // clockwise on screen (y down)
        var skyR = r * 0.72;
        var sky = new StreamGeometry();
        using (var sg = sky.Open())
        {
            sg.BeginFigure(new Point(c.X + skyR * Math.Cos(skyStart), c.Y + skyR * Math.Sin(skyStart)), false, false);
            sg.ArcTo(new Point(c.X + skyR * Math.Cos(skyStart + skySweep), c.Y + skyR * Math.Sin(skyStart + skySweep)),
                new Size(skyR, skyR), 0, false, SweepDirection.Clockwise, true, false);
        }
        dc.DrawGeometry(null,
            new Pen(new SolidColorBrush(Color.FromArgb(208, 255, 255, 255)), Math.Max(1.4, ring * 0.45))
            {
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round,
            }, sky);

        // metal ring
        var ringBrush = new LinearGradientBrush(Color.FromRgb(0x3A, 0x40, 0x4D), Ink, 90);
        dc.DrawEllipse(null, new Pen(ringBrush, ring), c, r, r);
    }

    private static void Handle(DrawingContext dc, Point lensCenter, double startRadius, Point end, double thickness, double halo)
    {
        var dir = new Vector(end.X - lensCenter.X, end.Y - lensCenter.Y);
        dir.Normalize();
        var start = lensCenter + dir * startRadius;

        // halo behind, then a soft shadow, the bar itself and a thin highlight along one side
        dc.DrawLine(new Pen(new SolidColorBrush(Halo), thickness + 2 * halo) { EndLineCap = PenLineCap.Round }, start, end);
        var bar = new Pen(new SolidColorBrush(Ink), thickness) { StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Round };
        var shadowOffset = new Vector(0.6, 1.6);
        dc.DrawLine(new Pen(new SolidColorBrush(Color.FromArgb(48, 0, 0, 0)), thickness) { EndLineCap = PenLineCap.Round },
            start + shadowOffset, end + shadowOffset);
        dc.DrawLine(bar, start, end);
        var shine = new Pen(new SolidColorBrush(Color.FromArgb(85, 255, 255, 255)), thickness * 0.22)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
        };
        var side = new Vector(-dir.Y, dir.X) * (thickness * 0.22);
        dc.DrawLine(shine, start + dir * 3 + side, end - dir * 2 + side);
    }

    /// <summary>"Paw" — four small keycaps as toes above a larger pad cap carrying Й.</summary>
    private static void DrawPaw(DrawingContext dc, bool compact)
    {
        var toes = compact
            ? new[] { new Rect(1, 20, 14, 14), new Rect(13, 4, 15, 15), new Rect(36, 4, 15, 15), new Rect(49, 20, 14, 14) }
            : new[] { new Rect(3, 21, 13, 13), new Rect(14.5, 6, 14, 14), new Rect(35.5, 6, 14, 14), new Rect(48, 21, 13, 13) };
        foreach (var toe in toes)
            Keycap(dc, toe, 4, !compact, out _, compact ? 1.4 : 1);

        var pad = compact ? new Rect(12, 25, 40, 37) : new Rect(14, 26, 36, 34);
        Keycap(dc, pad, compact ? 13 : 12, !compact, out var face, compact ? 1.6 : 1);
        Letter(dc, "Й", compact ? 30 : 24, Red, new Point(face.X + face.Width / 2, face.Y + face.Height / 2 + 1), true, true);
    }

    /// <summary>"Quiff" — a keycap with a swept dark quiff over its top edge.</summary>
    private static void DrawQuiff(DrawingContext dc, bool compact)
    {
        var outer = compact ? new Rect(4, 16, 56, 46) : new Rect(6, 18, 52, 44);
        Keycap(dc, outer, 12, !compact, out var face);

        var quiff = Geometry.Parse(compact
            ? "M 6,26 C 4,10 22,0 40,3 C 52,5 61,12 60,22 C 55,14 45,11 35,13 C 26,15 18,19 14,27 C 11,26 8,26 6,26 Z"
            : "M 8,28 C 6,12 23,2 40,5 C 51,7 59,13 58,23 C 53,16 44,13 35,15 C 27,17 20,21 16,29 C 13,28 10,28 8,28 Z");
        var hair = new LinearGradientBrush(Color.FromRgb(0x3A, 0x40, 0x4D), Ink, 90);

        // shadow first, then the quiff itself
        dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(48, 0, 0, 0)), null,
            Geometry.Combine(quiff, Geometry.Empty, GeometryCombineMode.Union, new TranslateTransform(0.6, 1.5)));
        dc.DrawGeometry(hair, null, quiff);

        if (!compact)
        {
            // two light strands
            var strand = new Pen(new SolidColorBrush(Color.FromArgb(96, 255, 255, 255)), 1.1)
            {
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round,
            };
            dc.DrawGeometry(null, strand, Geometry.Parse("M 14,20 C 18,11 30,7 42,9"));
            dc.DrawGeometry(null, strand, Geometry.Parse("M 21,22 C 27,15 37,12 48,14"));
        }

        if (compact)
        {
            Letter(dc, "Й", 30, Red, new Point(face.X + face.Width / 2, face.Y + face.Height / 2 + 3), true, true);
            return;
        }

        Letter(dc, "Q", 15, Ink, new Point(face.X + 4, face.Y + 13), false, false);
        Letter(dc, "Й", 19, Red, new Point(face.X + 21, face.Y + 17), false, true);
    }

    /// <summary>Draws a keycap (optional drop shadow, rim, inset face) and returns the face rectangle.</summary>
    private static void Keycap(DrawingContext dc, Rect outer, double radius, bool shadow, out Rect face, double rimThickness = 1)
    {
        if (shadow)
        {
            dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb(56, 0, 0, 0)), null,
                new Rect(outer.X, outer.Y + outer.Height * 0.07, outer.Width, outer.Height), radius, radius);
        }

        dc.DrawRoundedRectangle(new LinearGradientBrush(RimTop, RimBottom, 90),
            new Pen(new SolidColorBrush(RimLine), rimThickness), outer, radius, radius);

        var inset = outer.Width * 0.1;
        face = new Rect(outer.X + inset, outer.Y + outer.Height * 0.055, outer.Width - 2 * inset, outer.Height * 0.77);
        var faceRadius = radius * 0.72;
        dc.DrawRoundedRectangle(new LinearGradientBrush(Colors.White, Color.FromRgb(241, 243, 246), 90),
            new Pen(new SolidColorBrush(Color.FromRgb(211, 215, 222)), 0.75), face, faceRadius, faceRadius);
    }

    /// <summary>Draws text as geometry, either centred on <paramref name="origin"/> or with its ink box's top-left there.</summary>
    private static void Letter(DrawingContext dc, string text, double size, Color color, Point origin, bool center, bool bold = false)
    {
        var typeface = new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal,
            bold ? FontWeights.Bold : FontWeights.SemiBold, FontStretches.Normal);
        var glyphs = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, size,
            Brushes.Black, 1).BuildGeometry(new Point(0, 0));
        var bounds = glyphs.Bounds;
        var shift = center
            ? new Vector(origin.X - (bounds.Left + bounds.Width / 2), origin.Y - (bounds.Top + bounds.Height / 2))
            : new Vector(origin.X - bounds.Left, origin.Y - bounds.Top);
        glyphs.Transform = new TranslateTransform(shift.X, shift.Y);
        dc.DrawGeometry(new SolidColorBrush(color), null, glyphs);
    }
}
