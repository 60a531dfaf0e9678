/*
 * Builds a bitmap font at run time. The constructor expands the character ranges and measures each
 * character with System.Drawing. It packs the cells left to right into rows of a 1024-pixel-wide
 * sheet, draws them in white on transparent, and hands the alpha channel to Upload to become the
 * texture. The glyph table it fills maps each character to its cell and its unrounded advance.
 * MeasureString and Draw walk text the same way with that table: '\n' starts a new line
 * LineSpacing lower, '\r' is skipped, and unknown characters fall back through TryGetGlyph, so
 * measured and drawn widths agree.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Text;
using FENRELIX.Code.Platform;
using XColor = Microsoft.Xna.Framework.Color;
using XRectangle = Microsoft.Xna.Framework.Rectangle;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A font rasterised once with System.Drawing into one glyph texture (white, premultiplied
    /// alpha) plus a glyph table. Characters without a glyph draw as '?'.
    /// </summary>
    public sealed class SpriteFont
    {
        /// <summary>
        /// One character's cell in Texture and how far the pen moves after it.
        /// </summary>
        private struct Glyph
        {
            /// <summary>
            /// Cell in texture pixels, including the Padding column and row.
            /// </summary>
            public XRectangle Source;
            /// <summary>
            /// Measured width before rounding and padding; the pen moves by this, not by
            /// Source.Width, so a cell can be wider than the step between characters.
            /// </summary>
            public float Advance;
        }

        /// <summary>
        /// Extra pixels on each cell's width and height, so antialiased edges of neighbouring
        /// glyphs stay out of each other's cells when sampled.
        /// </summary>
        private const int Padding = 2;
        /// <summary>
        /// Fixed sheet width; rows wrap at it, and only the height grows with the number of glyphs.
        /// </summary>
        private const int TextureWidth = 1024;

        /// <summary>
        /// Filled once by the constructor; a character listed in two ranges keeps its last cell,
        /// though both cells are drawn into the sheet.
        /// </summary>
        private readonly Dictionary<char, Glyph> _glyphs = new Dictionary<char, Glyph>();

        public Texture2D Texture { get; private set; }

        /// <summary>
        /// Distance from one line's top to the next one's, in pixels.
        /// </summary>
        public int LineSpacing { get; private set; }

        /// <summary>
        /// Rasterises the characters of ranges (pairs of first and last character) in the given
        /// family, pixel size and style.
        /// </summary>
        public SpriteFont(string familyName, float pixelSize, bool bold, IEnumerable<KeyValuePair<char, char>> ranges)
        {
            var chars = new List<char>();
            foreach (var range in ranges)
            {
                for (int c = range.Key; c <= range.Value; ++c)
                {
                    chars.Add((char)c);
                }
            }
            FontFamily family;
            try
            {
                family = new FontFamily(familyName);
            }
            catch (System.ArgumentException)
            {
                // An unknown family name makes FontFamily throw ArgumentException; the font then
                // uses the generic sans-serif family instead of failing.
                family = FontFamily.GenericSansSerif;
            }
            // GraphicsUnit.Pixel makes pixelSize an em size in pixels, GenericTypographic drops
            // the extra space GDI+ adds around measured text, and MeasureTrailingSpaces keeps a
            // lone space from measuring as zero width.
            using (var font = new Font(family, pixelSize, bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
            using (var format = new StringFormat(StringFormat.GenericTypographic) { FormatFlags = StringFormatFlags.MeasureTrailingSpaces })
            using (var measureBitmap = new Bitmap(1, 1))
            using (var measure = System.Drawing.Graphics.FromImage(measureBitmap))
            {
                // Line height rounded up, plus padding; e.g. a font height of 18.3 gives 21-pixel
                // rows and a LineSpacing of 19.
                int cellHeight = (int)System.Math.Ceiling(font.GetHeight(measure)) + Padding;
                LineSpacing = cellHeight - Padding;
                // Lay the glyphs out in rows, then draw them all into one bitmap.
                var cells = new List<KeyValuePair<char, XRectangle>>(chars.Count);
                int x = 0, y = 0;
                foreach (char c in chars)
                {
                    // int.MaxValue as the layout width keeps the string on one line.
                    float advance = measure.MeasureString(c.ToString(), font, int.MaxValue, format).Width;
                    int width = (int)System.Math.Ceiling(advance) + Padding;
                    // Wraps before a cell would cross the right edge; a cell wider than the sheet
                    // on a fresh row is still placed at x 0.
                    if (x + width > TextureWidth)
                    {
                        x = 0;
                        y += cellHeight;
                    }
                    var cell = new XRectangle(x, y, width, cellHeight);
                    cells.Add(new KeyValuePair<char, XRectangle>(c, cell));
                    _glyphs[c] = new Glyph { Source = cell, Advance = advance };
                    x += width;
                }
                // Rounds the sheet height up to a power of two, e.g. rows ending at 150 pixels
                // give a 256-pixel sheet.
                int height = 1;
                while (height < y + cellHeight)
                {
                    height *= 2;
                }
                using (var bitmap = new Bitmap(TextureWidth, height, PixelFormat.Format32bppArgb))
                {
                    using (var g = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        g.Clear(System.Drawing.Color.Transparent);
                        // Antialiased drawing gives the partial alpha values that Upload turns
                        // into coverage.
                        g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                        foreach (var cell in cells)
                        {
                            // Drawn at the cell's top-left with the same format used for
                            // measuring, so each glyph lands inside the cell sized for it.
                            g.DrawString(cell.Key.ToString(), font, Brushes.White, cell.Value.X, cell.Value.Y, format);
                        }
                    }
                    Texture = Upload(bitmap);
                }
            }
        }

        /// <summary>
        /// Copies the locked pixels row by row into a tightly packed byte array; each row is read
        /// at its own Stride offset, which can exceed width * 4.
        /// </summary>
        private static Texture2D Upload(Bitmap bitmap)
        {
            int width = bitmap.Width, height = bitmap.Height;
            var data = new byte[width * height * 4];
            // In Format32bppArgb memory each pixel is stored as the bytes B, G, R, A, so byte 3 of
            // each pixel is alpha.
            BitmapData locked = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[width * 4];
                for (int y = 0; y < height; ++y)
                {
                    System.Runtime.InteropServices.Marshal.Copy(locked.Scan0 + y * locked.Stride, row, 0, row.Length);
                    for (int i = 0; i < row.Length; i += 4)
                    {
                        // Only the coverage (alpha) of white text matters: premultiplied white.
                        byte a = row[i + 3];
                        // Destination offset in the packed array: row y starts at y * width * 4.
                        int o = y * row.Length + i;
                        // White premultiplied by coverage a is a in all four channels; e.g. half
                        // coverage 128 becomes (128, 128, 128, 128).
                        data[o] = a;
                        data[o + 1] = a;
                        data[o + 2] = a;
                        data[o + 3] = a;
                    }
                }
            }
            finally
            {
                // In finally, so the bitmap is unlocked even if the copy throws.
                bitmap.UnlockBits(locked);
            }
            return Renderer.Instance.CreateTexture2D(width, height, SurfaceFormat.Color, data, data.Length, false);
        }

        private bool TryGetGlyph(char c, out Glyph glyph)
        {
            // Falls back to '?'; returns false only when '?' was not rasterised either, and
            // callers then skip the character.
            return _glyphs.TryGetValue(c, out glyph) || _glyphs.TryGetValue('?', out glyph);
        }

        public Vector2 MeasureString(string text)
        {
            // Null measures as empty text: width 0, one line high.
            return MeasureString(new StringBuilder(text ?? ""));
        }

        /// <summary>
        /// Width of the widest line and height of all lines, in pixels.
        /// </summary>
        public Vector2 MeasureString(StringBuilder text)
        {
            return MeasureString(text, text.Length);
        }

        /// <summary>
        /// The size of the first count characters only (the console measures up to its caret).
        /// </summary>
        public Vector2 MeasureString(StringBuilder text, int count)
        {
            // width keeps the widest line so far; lineWidth restarts at each '\n'.
            float width = 0f, lineWidth = 0f;
            int lines = 1;
            // A count past the end is clamped, e.g. count 10 on "abc" measures all three
            // characters; count 0 gives (0, LineSpacing).
            for (int i = 0; i < System.Math.Min(count, text.Length); ++i)
            {
                char c = text[i];
                if (c == '\n')
                {
                    ++lines;
                    lineWidth = 0f;
                    continue;
                }
                Glyph glyph;
                if (c != '\r' && TryGetGlyph(c, out glyph))
                {
                    lineWidth += glyph.Advance;
                    width = System.Math.Max(width, lineWidth);
                }
            }
            // Height counts lines, not glyph extents: "a\nb" gives 2 * LineSpacing, and a trailing
            // '\n' adds an empty line.
            return new Vector2(width, lines * LineSpacing);
        }

        /// <summary>
        /// Queues the text's glyphs into the batch as string meshes. All glyphs turn and scale
        /// about position, where the text's origin lands.
        /// </summary>
        public void Draw(SpriteBatchBase batch, StringBuilder text, Vector2 position, XColor color, float rotation, Vector2 origin,
            Vector2 scale, SpriteEffects effects, bool screenSpace, float parallax)
        {
            // Offset of the current glyph from the start of the text, in unscaled font pixels.
            var pen = Vector2.Zero;
            for (int i = 0; i < text.Length; ++i)
            {
                char c = text[i];
                if (c == '\n')
                {
                    pen.X = 0f;
                    pen.Y += LineSpacing;
                    continue;
                }
                Glyph glyph;
                if (c == '\r' || !TryGetGlyph(c, out glyph))
                {
                    continue;
                }
                // Spaces move the pen but queue no quad.
                if (c != ' ')
                {
                    // Passing origin - pen as the origin places this glyph pen pixels from the
                    // text start, while rotation and scale still pivot at position; e.g. origin
                    // (0,0) and pen (30,0) put the glyph 30 * scale along the rotated x axis.
                    batch.Draw(Texture, position, glyph.Source, color, rotation, origin - pen, scale, effects,
                        RenderMeshType.SpriteQuad, screenSpace, parallax, null, true);
                }
                pen.X += glyph.Advance;
            }
        }
    }
}
