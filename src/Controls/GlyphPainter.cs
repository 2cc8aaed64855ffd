/*
 * Draws thin-line button icons defined on a 16-unit square grid by temporarily transforming the
 * caller's Graphics into the target box. Draw rejects empty input, saves the smoothing mode and
 * transform, moves the origin to the box and scales uniformly. It then builds a round-capped pen
 * and a solid brush in the given colour and hands them to Paint, whose switch draws the chosen
 * shape. Afterwards it restores the saved state. The grid is anchored at the box's top-left
 * corner, so in a non-square box the leftover space along the longer side stays empty.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Lorvevex.Controls
{
    /// <summary>
    /// Dibuja iconos vectoriales pequeños (estilo línea fina) para los botones.
    /// Todas las coordenadas se definen en una grilla de 16×16 y se escalan al
    /// tamaño real del botón, de modo que mantienen su forma en cualquier
    /// resolución.
    /// </summary>
    internal static class GlyphPainter
    {
        /// <summary>
        /// Every coordinate in Paint is in these grid units.
        /// </summary>
        private const float DesignSize = 16f;

        public static void Draw(Graphics g, ButtonGlyph glyph, Rectangle box, Color color)
        {
            // None or an empty box returns before any Graphics state is changed.
            if (glyph == ButtonGlyph.None || box.Width <= 0 || box.Height <= 0)
            {
                return;
            }

            SmoothingMode previousSmoothing = g.SmoothingMode;
            Matrix previousTransform = g.Transform;

            g.SmoothingMode = SmoothingMode.AntiAlias;
            // A 20×24 box gives a scale of 1.25, so the grid fills 20×20 from the box's top-left
            // corner and leaves 4 pixels empty below.
            float scale = Math.Min(box.Width, box.Height) / DesignSize;
            g.TranslateTransform(box.X, box.Y);
            // Both calls prepend, so points are scaled first and then translated: grid point (8,8)
            // lands at box.X + 8×scale, box.Y + 8×scale.
            g.ScaleTransform(scale, scale);

            // The 1.6 stroke width is in grid units and scales too, becoming 2 pixels at a scale
            // of 1.25.
            using (var pen = new Pen(color, 1.6f))
            using (var brush = new SolidBrush(color))
            {
                // Round caps and joins let separate segments, such as the document outline and the
                // arrow heads, meet without notches.
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                pen.LineJoin = LineJoin.Round;

                Paint(g, pen, brush, glyph);
            }

            // Restored after the pen and brush are disposed so later drawing by the caller is not
            // scaled. The Graphics keeps its own copy, so the saved matrix is released.
            g.Transform = previousTransform;
            previousTransform.Dispose();
            g.SmoothingMode = previousSmoothing;
        }

        private static void Paint(Graphics g, Pen pen, Brush brush, ButtonGlyph glyph)
        {
            // Values without a case draw nothing.
            switch (glyph)
            {
                case ButtonGlyph.Search:
                    // Lupa
                    g.DrawEllipse(pen, 2.2f, 2.2f, 8.2f, 8.2f);
                    g.DrawLine(pen, 10.8f, 10.8f, 14f, 14f);
                    break;

                case ButtonGlyph.Refresh:
                    // Flechas circulares
                    g.DrawArc(pen, 2.4f, 2.4f, 11.2f, 11.2f, 45f, 255f);
                    // GDI+ angles run clockwise from the x-axis, so the arc goes from the lower
                    // right round to 300°, leaving a gap on the right. This triangle is the arrow
                    // head at the arc's upper-right end.
                    g.FillPolygon(brush, new PointF[]
                    {
                        new PointF(14.16f, 6.24f),
                        new PointF(9.48f, 5.18f),
                        new PointF(13.10f, 1.56f),
                    });
                    break;

                case ButtonGlyph.Download:
                    // The shaft stops at 10.2, just short of the 10.4 point where the two head
                    // strokes meet; the bottom line is the tray.
                    g.DrawLine(pen, 8f, 2f, 8f, 10.2f);
                    g.DrawLine(pen, 4.6f, 6.9f, 8f, 10.4f);
                    g.DrawLine(pen, 11.4f, 6.9f, 8f, 10.4f);
                    g.DrawLine(pen, 3f, 13.4f, 13f, 13.4f);
                    break;

                case ButtonGlyph.Document:
                    // Hoja con esquina doblada
                    g.DrawLine(pen, 4f, 1.8f, 9.6f, 1.8f);
                    g.DrawLine(pen, 9.6f, 1.8f, 12.6f, 4.8f);
                    g.DrawLine(pen, 12.6f, 4.8f, 12.6f, 14.2f);
                    g.DrawLine(pen, 12.6f, 14.2f, 4f, 14.2f);
                    g.DrawLine(pen, 4f, 14.2f, 4f, 1.8f);
                    g.DrawLine(pen, 6.4f, 8.4f, 10.2f, 8.4f);
                    g.DrawLine(pen, 6.4f, 11.2f, 10.2f, 11.2f);
                    break;

                case ButtonGlyph.Check:
                    g.DrawLine(pen, 3f, 8.4f, 6.6f, 12f);
                    g.DrawLine(pen, 6.6f, 12f, 13.2f, 4.4f);
                    break;

                case ButtonGlyph.User:
                    g.DrawEllipse(pen, 5f, 2.2f, 6f, 6f);
                    // The arc from 200° to 340° traces only the top of an ellipse below the head,
                    // forming the shoulders; the rest of that ellipse would fall outside the grid.
                    g.DrawArc(pen, 2.4f, 9.2f, 11.2f, 10f, 200f, 140f);
                    break;

                case ButtonGlyph.Chart:
                    g.DrawLine(pen, 2.6f, 13.6f, 13.4f, 13.6f);
                    // All three bars end at y=12, just above the 13.6 baseline, with heights
                    // rising from 3.6 to 6.6 to 9.2.
                    g.FillRectangle(brush, 3.8f, 8.4f, 2.4f, 3.6f);
                    g.FillRectangle(brush, 6.9f, 5.4f, 2.4f, 6.6f);
                    g.FillRectangle(brush, 10.0f, 2.8f, 2.4f, 9.2f);
                    break;

                case ButtonGlyph.Settings:
                    // Deslizadores
                    g.DrawLine(pen, 2.4f, 4.6f, 13.6f, 4.6f);
                    g.DrawLine(pen, 2.4f, 11.4f, 13.6f, 11.4f);
                    // The knobs are 4-unit circles centred on their rails (2.6+2=4.6 and
                    // 9.4+2=11.4), at different x positions.
                    g.FillEllipse(brush, 4.4f, 2.6f, 4f, 4f);
                    g.FillEllipse(brush, 8.6f, 9.4f, 4f, 4f);
                    break;

                case ButtonGlyph.Grid:
                    // Four 4.4-unit squares with a 2.4-unit gap between them, from 6.8 to 9.2 on
                    // each axis.
                    g.DrawRectangle(pen, 2.4f, 2.4f, 4.4f, 4.4f);
                    g.DrawRectangle(pen, 9.2f, 2.4f, 4.4f, 4.4f);
                    g.DrawRectangle(pen, 2.4f, 9.2f, 4.4f, 4.4f);
                    g.DrawRectangle(pen, 9.2f, 9.2f, 4.4f, 4.4f);
                    break;

                case ButtonGlyph.Exit:
                    // Three sides of a frame open to the right, then an arrow leaving through the
                    // gap with its head at (14,8).
                    g.DrawLine(pen, 9.4f, 2.4f, 3.4f, 2.4f);
                    g.DrawLine(pen, 3.4f, 2.4f, 3.4f, 13.6f);
                    g.DrawLine(pen, 3.4f, 13.6f, 9.4f, 13.6f);
                    g.DrawLine(pen, 7.6f, 8f, 14f, 8f);
                    g.DrawLine(pen, 11.2f, 5.2f, 14f, 8f);
                    g.DrawLine(pen, 11.2f, 10.8f, 14f, 8f);
                    break;
            }
        }
    }
}
