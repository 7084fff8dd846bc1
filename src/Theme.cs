/*
 * Defines the day and night color sets for the background scene and a group of GDI+ helpers that
 * draw the menu in a blocky pixel style. Palette instances are shared static objects whose fields
 * are public and writable, so changing one affects every reader. Pixel builds notched rectangles,
 * layers them into framed boxes, draws text with shadows or outlines, lightens and darkens colors,
 * and paints small sprites from lists of scaled rectangles. Methods that return a GraphicsPath
 * hand ownership to the caller, while the fill and text helpers dispose every brush and path they
 * create.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace StardevLauncher
{
    internal sealed class Palette
    {
        public Color SkyTop, SkyBottom, HillFar, HillMid, HillNear, Soil, Sun, Cloud;
        /// <summary>
        /// Set only on Night, so Day keeps the default of false.
        /// </summary>
        public bool IsNight;

        public static readonly Palette Day = new Palette
        {
            SkyTop = Hex("#5fb4ea"),
            SkyBottom = Hex("#c9ecff"),
            HillFar = Hex("#8fd17a"),
            HillMid = Hex("#6bb85a"),
            HillNear = Hex("#4c9141"),
            Soil = Hex("#8a5a33"),
            Sun = Hex("#ffd65a"),
            Cloud = Color.White,
        };

        public static readonly Palette Night = new Palette
        {
            SkyTop = Hex("#0e1430"),
            SkyBottom = Hex("#2c3870"),
            HillFar = Hex("#2d4d3a"),
            HillMid = Hex("#22402f"),
            HillNear = Hex("#183326"),
            Soil = Hex("#3b2716"),
            Sun = Hex("#f3eccc"), // ay
            Cloud = Hex("#3c4677"),
            IsNight = true,
        };

        /// <summary>
        /// Accepts HTML color notation, and each call parses the string again.
        /// </summary>
        public static Color Hex(string hex) => ColorTranslator.FromHtml(hex);
    }

    /// <summary>Pikselli çizim yardımcıları: bloksu köşeler, keskin kenarlar, mini sprite'lar.</summary>
    internal static class Pixel
    {
        // Menü renkleri: sıcak kahve zemin, krem kağıt
        public static readonly Color Ink = Palette.Hex("#4a2b14");
        public static readonly Color InkSoft = Palette.Hex("#8a5a3a");
        public static readonly Color Outline = Palette.Hex("#4a2208");
        public static readonly Color Wood = Palette.Hex("#b8601c");
        public static readonly Color WoodLight = Palette.Hex("#e8964a");
        public static readonly Color Parchment = Palette.Hex("#fde3b4");
        public static readonly Color Cream = Palette.Hex("#fff3c4");

        /// <summary>Dört köşesi bloksu (pikselli) kesilmiş dikdörtgen.</summary>
        public static GraphicsPath Notched(RectangleF r, float n)
        {
            // The twelve points walk clockwise and cut an n-by-n square out of each corner. For r
            // = (0, 0, 100, 40) and n = 6, the top edge runs from x 6 to 94 and the sides run from
            // y 6 to 34.
            var p = new GraphicsPath();
            p.AddPolygon(new[]
            {
                new PointF(r.Left + n, r.Top),
                new PointF(r.Right - n, r.Top),
                new PointF(r.Right - n, r.Top + n),
                new PointF(r.Right, r.Top + n),
                new PointF(r.Right, r.Bottom - n),
                new PointF(r.Right - n, r.Bottom - n),
                new PointF(r.Right - n, r.Bottom),
                new PointF(r.Left + n, r.Bottom),
                new PointF(r.Left + n, r.Bottom - n),
                new PointF(r.Left, r.Bottom - n),
                new PointF(r.Left, r.Top + n),
                new PointF(r.Left + n, r.Top + n),
            });
            return p;
        }

        /// <summary>
        /// Disposes both the path and the brush it creates, unlike Notched, which leaves disposal
        /// to the caller.
        /// </summary>
        public static void FillNotched(Graphics g, Color color, RectangleF r, float n)
        {
            using (var path = Notched(r, n))
            using (var brush = new SolidBrush(color))
                g.FillPath(brush, path);
        }

        /// <summary>Menü kutusu: altta gölge, tahta çerçeve, parşömen iç, üstte ince gölge şeridi.</summary>
        public static void MenuBox(Graphics g, RectangleF r)
        {
            // Later fills paint over earlier ones, so the order sets the layers: a translucent
            // shadow shifted 6 down, the dark outline, wood inset 3, light wood inset 9, then
            // parchment inset 12, each with smaller corner notches.
            FillNotched(g, Color.FromArgb(70, 0, 0, 0), Offset(r, 0, 6), 6);
            FillNotched(g, Outline, r, 6);
            FillNotched(g, Wood, Inset(r, 3), 5);
            FillNotched(g, WoodLight, Inset(r, 9), 3);
            FillNotched(g, Parchment, Inset(r, 12), 3);
            // The thin strip starts 15 in from each side and 12 down, just inside the parchment's
            // top edge.
            using (var b = new SolidBrush(Color.FromArgb(40, 120, 60, 10)))
                g.FillRectangle(b, r.X + 15, r.Y + 12, r.Width - 30, 3);
        }

        public static void Text(Graphics g, string text, Font font, Color color,
            RectangleF rect, StringFormat format, Color? shadow = null, float shadowOffset = 2)
        {
            // The shadow copy is shifted half the offset sideways and the full offset downward,
            // and the main text is drawn over it afterwards.
            if (shadow != null)
            {
                using (var b = new SolidBrush(shadow.Value))
                    g.DrawString(text, font, b, Offset(rect, shadowOffset * 0.5f, shadowOffset), format);
            }
            using (var b = new SolidBrush(color))
                g.DrawString(text, font, b, rect, format);
        }

        /// <summary>Stardew menü yazı kenarlığı: her yönde outline, sonra yazı rengi.</summary>
        public static void OutlinedText(Graphics g, string text, Font font, Color color, Color outline,
            RectangleF rect, StringFormat format, float width = 2)
        {
            using (var b = new SolidBrush(outline))
            {
                // The eight neighboring positions at distance width, plus one more copy 1.5 widths
                // below, make ten DrawString calls in all, counting the final colored one.
                for (int dx = -1; dx <= 1; dx++)
                for (int dy = -1; dy <= 1; dy++)
                {
                    if (dx == 0 && dy == 0) continue;
                    g.DrawString(text, font, b, Offset(rect, dx * width, dy * width), format);
                }
                // ve alttan bir gölge (menüdeki klasik derinlik)
                g.DrawString(text, font, b, Offset(rect, 0, width * 1.5f), format);
            }
            using (var b = new SolidBrush(color))
                g.DrawString(text, font, b, rect, format);
        }

        /// <summary>
        /// NoWrap keeps text on one line, and the default trimming ends overflowing text with an
        /// ellipsis. The caller owns the returned StringFormat.
        /// </summary>
        public static StringFormat Align(StringAlignment horizontal,
            StringAlignment vertical = StringAlignment.Center,
            StringTrimming trimming = StringTrimming.EllipsisCharacter)
            => new StringFormat(StringFormatFlags.NoWrap)
            {
                Alignment = horizontal,
                LineAlignment = vertical,
                Trimming = trimming,
            };

        /// <summary>
        /// Shrinks the rectangle by d on every side, so a d above half the width or height gives a
        /// negative size.
        /// </summary>
        public static RectangleF Inset(RectangleF r, float d)
            => new RectangleF(r.X + d, r.Y + d, r.Width - 2 * d, r.Height - 2 * d);

        public static RectangleF Offset(RectangleF r, float dx, float dy)
            => new RectangleF(r.X + dx, r.Y + dy, r.Width, r.Height);

        /// <summary>
        /// Moves each channel toward 255 by amount and keeps alpha. For R = 100 and 0.5 this gives
        /// 100 + 155 × 0.5 = 177.5, truncated to 177. Amounts outside 0 to 1 can push a channel out
        /// of range, and FromArgb then throws.
        /// </summary>
        public static Color Lighten(Color c, float amount)
            => Color.FromArgb(c.A,
                (int)(c.R + (255 - c.R) * amount),
                (int)(c.G + (255 - c.G) * amount),
                (int)(c.B + (255 - c.B) * amount));

        /// <summary>
        /// Scales each channel toward zero and keeps alpha. R = 200 with 0.25 gives 150.
        /// </summary>
        public static Color Darken(Color c, float amount)
            => Color.FromArgb(c.A, (int)(c.R * (1 - amount)), (int)(c.G * (1 - amount)), (int)(c.B * (1 - amount)));

        /// <summary>Basit bloksu sprite çizici: (x, y, gen, yük, renk) dizisi.</summary>
        public static void Sprite(Graphics g, float x, float y, float scale, params (int X, int Y, int W, int H, string Hex)[] rects)
        {
            // Each tuple is in sprite units, multiplied by scale and offset by (x, y). The hex
            // color is parsed and a brush created for every rectangle on every call.
            foreach (var r in rects)
            {
                using (var b = new SolidBrush(Palette.Hex(r.Hex)))
                    g.FillRectangle(b, x + r.X * scale, y + r.Y * scale, r.W * scale, r.H * scale);
            }
        }

        public static void Sprout(Graphics g, float x, float y, float scale)
        {
            // The rectangles span 8 by 10 sprite units, and the stem runs from y 4 to 10.
            Sprite(g, x, y, scale,
                (3, 4, 2, 6, "#2f6b2a"),  // gövde
                (0, 2, 3, 2, "#78c25a"),  // sol yaprak
                (2, 4, 1, 1, "#78c25a"),
                (5, 0, 3, 2, "#78c25a"),  // sağ üst
                (5, 2, 1, 2, "#78c25a"));
        }

        public static void Chest(Graphics g, float x, float y, float scale)
        {
            // Drawn in order, so later parts cover the body. The shapes span x 2 to 14 and y 2 to
            // 14 in sprite units.
            Sprite(g, x, y, scale,
                (3, 5, 10, 9, "#c98a4a"), // gövde
                (2, 4, 12, 2, "#8a5a33"), // kapak
                (6, 2, 4, 2, "#8a5a33"),  // kilit
                (7, 8, 2, 3, "#f2b134"),  // kilit dili
                (3, 13, 10, 1, "#8a5a33")); // taban
        }

        /// <summary>Bulutun bloksu hali (piksel bulut maskesi).</summary>
        public static GraphicsPath Cloud(float x, float y, float scale)
        {
            // Each consecutive pair is an x, y coordinate in sprite units tracing the outline. The
            // 42 numbers give 21 points, spanning x 2 to 32 and y 2 to 14.
            int[] pts = { 6,14, 30,14, 30,12, 32,12, 32,8, 30,8, 30,6, 26,6, 26,4, 24,4, 24,2, 18,2, 18,4, 16,4, 16,6, 8,6, 8,8, 4,8, 4,10, 2,10, 2,14 };
            var points = new PointF[pts.Length / 2];
            for (int i = 0; i < points.Length; i++)
                points[i] = new PointF(x + pts[i * 2] * scale, y + pts[i * 2 + 1] * scale);
            // The caller owns and must dispose the returned path.
            var path = new GraphicsPath();
            path.AddPolygon(points);
            return path;
        }
    }
}
