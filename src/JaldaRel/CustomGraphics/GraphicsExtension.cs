using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace JaldaRel.CustomGraphics
{
    /// <summary> 
    /// Class of static methods to extend System.Drawing.
    /// </summary>
    public static class GraphicsExtension
    {
        /// <summary>
        /// Generates a GraphicsPath with a rounded rectangle.
        /// </summary>
        /// <param name="rectangle">The RectangleF to include in the GraphicsPath.</param>
        /// <param name="radius">The radius of the rounded corners.</param>
        /// <returns>A GraphicsPath that includes the rounded rectangle determined by the bounding Rectangle and radius.</returns>
        private static GraphicsPath GenerateRoundedRectangle(RectangleF rectangle, float radius)
        {
            GraphicsPath gp = new GraphicsPath();
            // A zero or negative radius yields a plain rectangle with no arcs.
            if (radius <= 0.0f)
            {
                gp.AddRectangle(rectangle);
                gp.CloseFigure();
                return gp;
            }
            // A radius of half the shorter side or more would make opposite corner arcs meet or
            // overlap, so a capsule is drawn instead. Example: 100 x 40 with radius 20 gives 20 >=
            // 20, so a capsule.
            if (radius >= Math.Min(rectangle.Width, rectangle.Height) / 2.0)
            {
                return GenerateCapsule(rectangle);
            }
            // Corners are added clockwise from the top-left: 180-270, 270-360, 0-90, 90-180
            // degrees. The path joins the end of each arc to the start of the next with a straight
            // line, and those lines form the four edges. Example: rectangle (0, 0, 100, 40) with
            // radius 10 gives 20 x 20 arc boxes at (0,0), (80,0), (80,20) and (0,20).
            float diameter = radius * 2.0F;
            SizeF sizeF = new SizeF(diameter, diameter);
            RectangleF arc = new RectangleF(rectangle.Location, sizeF); // Arc Bounding Rectangle
            gp.AddArc(arc, 180, 90);
            // The arc box moves one coordinate at a time, and each move builds on the previous
            // one. Reordering these assignments puts the corners in the wrong place.
            arc.X = rectangle.Right - diameter;
            gp.AddArc(arc, 270, 90);
            arc.Y = rectangle.Bottom - diameter;
            gp.AddArc(arc, 0, 90);
            arc.X = rectangle.Left;
            gp.AddArc(arc, 90, 90);
            gp.CloseFigure();
            return gp;
        }

        /// <summary>
        /// Generates a GraphicsPath with a capsule shape.
        /// </summary>
        /// <param name="baseRect">The RectangleF to include in the GraphicsPath.</param>
        /// <returns>A GraphicsPath that includes the capsule shape.</returns>
        private static GraphicsPath GenerateCapsule(RectangleF baseRect)
        {
            RectangleF arc;
            GraphicsPath gp = new GraphicsPath();
            try
            {
                float diameter;
                // Wider than tall: half circles with diameter Height sit at the left and right
                // ends. The lines joining them form the top and bottom edges. Example: 100 x 40
                // puts 40 x 40 arc boxes at x and x + 60.
                if (baseRect.Width > baseRect.Height)
                {
                    diameter = baseRect.Height;
                    SizeF sizeF = new SizeF(diameter, diameter);
                    arc = new RectangleF(baseRect.Location, sizeF);
                    gp.AddArc(arc, 90, 180);
                    arc.X = baseRect.Right - diameter;
                    gp.AddArc(arc, 270, 180);
                }
                else if (baseRect.Width < baseRect.Height)
                {
                    diameter = baseRect.Width;
                    SizeF sizeF = new SizeF(diameter, diameter);
                    arc = new RectangleF(baseRect.Location, sizeF);
                    gp.AddArc(arc, 180, 180);
                    arc.Y = baseRect.Bottom - diameter;
                    gp.AddArc(arc, 0, 180);
                }
                else //process a circle
                {
                    // Equal width and height make the capsule a circle.
                    gp.AddEllipse(baseRect);
                }
            }
            catch
            {
                // If adding an arc throws, an ellipse in the same bounds is added to the path.
                gp.AddEllipse(baseRect);
            }
            finally
            {
                // Runs on every branch, so the figure is always closed before it is returned.
                gp.CloseFigure();
            }
            return gp;
        }

        /// <summary>
        /// Draws an RectangleF specified by a pair of coordinates, a width and a height with rounded corners on this Graphics.
        /// </summary>
        /// <param name="graphics">The Graphics on which to draw.</param>
        /// <param name="pen">Pen that determines the color, width, and style of the rectangle.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the RectangleF to draw.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the RectangleF to draw.</param>
        /// <param name="width">The width of the RectangleF to draw.</param>
        /// <param name="height">The height of the RectangleF to draw</param>
        /// <param name="radius">The radius of the rounded corners.</param>
        /// <returns>The Graphics with the rounded rectangle determined by x, y, width, height, and radius.</returns>
        public static Graphics DrawRoundedRectangle(this Graphics graphics, Pen pen, float x, float y, float width, float height, float radius)
        {
            RectangleF baseRect = new RectangleF(x, y, width, height);
            GraphicsPath gp = GenerateRoundedRectangle(baseRect, radius);
            // With a null Graphics the path is still built, but nothing is drawn and null is
            // returned.
            if (graphics != null)
            {
                // The caller's smoothing mode is saved and restored, so antialiasing does not
                // carry over into later drawing on the same Graphics.
                SmoothingMode smoothingMode = graphics.SmoothingMode;
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.DrawPath(pen, gp);
                graphics.SmoothingMode = smoothingMode;
            }
            gp.Dispose();
            return graphics;
        }

        /// <summary>
        /// Draws an RectangleF specified by a pair of coordinates, a width and a height with rounded corners on this Graphics.
        /// </summary>
        /// <param name="graphics">The Graphics on which to draw.</param>
        /// <param name="pen">Pen that determines the color, width, and style of the rectangle.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the RectangleF to draw.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the RectangleF to draw.</param>
        /// <param name="width">The width of the RectangleF to draw.</param>
        /// <param name="height">The height of the RectangleF to draw.</param>
        /// <param name="radius">The radius of the rounded corners.</param>
        /// <returns>The Graphics with the rounded rectangle determined by x, y, width, height, and radius.</returns>
        public static Graphics DrawRoundedRectangle(this Graphics graphics, Pen pen, int x, int y, int width, int height, int radius)
        {
            // Each value is converted to float and passed on, so the zero-radius and capsule rules
            // of the float overload apply unchanged.
            return GraphicsExtension.DrawRoundedRectangle(graphics, pen, Convert.ToSingle(x), Convert.ToSingle(y), Convert.ToSingle(width), Convert.ToSingle(height), Convert.ToSingle(radius));
        }

        /// <summary>
        /// Draws a filled RectangleF specified by a pair of coordinates, a width and a height with rounded corners on this Graphics.
        /// </summary>
        /// <param name="graphics">The Graphics on which to draw.</param>
        /// <param name="brush">Brush that determines the fill properties of the rectangle.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the RectangleF to draw.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the RectangleF to draw.</param>
        /// <param name="width">The width of the RectangleF to draw.</param>
        /// <param name="height">The height of the RectangleF to draw</param>
        /// <param name="radius">The radius of the rounded corners.</param>
        /// <returns>The Graphics with the filled rounded rectangle determined by x, y, width, height, and radius.</returns>
        public static Graphics FillRoundedRectangle(this Graphics graphics, Brush brush, float x, float y, float width, float height, float radius)
        {
            RectangleF baseRect = new RectangleF(x, y, width, height);
            GraphicsPath gp = GenerateRoundedRectangle(baseRect, radius);
            // graphics must not be null here; unlike DrawRoundedRectangle, this method has no null
            // check.
            SmoothingMode smoothingMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.FillPath(brush, gp);
            graphics.SmoothingMode = smoothingMode;
            gp.Dispose();
            return graphics;
        }

        /// <summary>
        /// Draws a filled RectangleF specified by a pair of coordinates, a width and a height with rounded corners on this Graphics.
        /// </summary>
        /// <param name="graphics">The Graphics on which to draw.</param>
        /// <param name="brush">Brush that determines the fill properties of the rectangle.</param>
        /// <param name="x">The x-coordinate of the upper-left corner of the RectangleF to draw.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the RectangleF to draw.</param>
        /// <param name="width">The width of the RectangleF to draw.</param>
        /// <param name="height">The height of the RectangleF to draw.</param>
        /// <param name="radius">The radius of the rounded corners.</param>
        /// <returns>The Graphics with the filled rounded rectangle determined by x, y, width, height, and radius.</returns>
        public static Graphics FillRoundedRectangle(this Graphics graphics, Brush brush, int x, int y, int width, int height, int radius)
        {
            // Each value is converted to float and passed on, so the zero-radius and capsule rules
            // of the float overload apply unchanged.
            return GraphicsExtension.FillRoundedRectangle(graphics, brush, Convert.ToSingle(x), Convert.ToSingle(y), Convert.ToSingle(width), Convert.ToSingle(height), Convert.ToSingle(radius));
        }
    }
}
