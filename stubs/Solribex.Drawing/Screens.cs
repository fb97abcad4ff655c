// Stand-in for the Solribex.Drawing 2D renderer: a screen that draws map primitives, given in
// metres, on an Avalonia DrawingContext, and the factories that make screens and images.
using System.Numerics;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Solribex.Drawing.Application;
using Solribex.Drawing.Application.Screens.SinglePrecision;
using Paint = Solribex.Mathematics.Model.Drawing.Paint;

namespace Solribex.Drawing.Application
{
    /// <summary>
    /// The screen factory named after SkiaSharp draws only through the Avalonia DrawingContext it
    /// is given. A screen centres the world rectangle in the bounds and uses one scale for both
    /// axes, the smaller of the two fits, with Y flipped so north is up. Dots, lines and polygons
    /// take their colour from the paint, and sizes below 1 px become 1 px. An image's bottom centre
    /// sits on its point. Vehicles are outlined arrowheads, orange when selected.
    /// </summary>
    public interface IImageFactory
    {
        IImage CreateImage(string name);
    }
}

namespace Solribex.Drawing.Application.Screens.SinglePrecision
{
    public interface ISinglePrecisionScreenFactory
    {
        /// <summary>A screen showing the world rectangle (metres, Y north) inside bounds, north up, same scale on both axes.</summary>
        ISinglePrecisionScreen CreateScreen(DrawingContext context, Rect bounds, Rect world);
    }

    /// <summary>Sizes in paints are pixels, whatever the zoom.</summary>
    public interface ISinglePrecisionScreen
    {
        void DrawDot(Vector2 position, Paint paint);
        void DrawPolyline(IReadOnlyList<Vector2> points, Paint paint);
        void DrawPolygon(IReadOnlyList<Vector2> points, Paint paint);
        void DrawImage(IImage image, Vector2 position);
        void DrawVehicle(Vector2 position, float headingRadians, bool selected);
    }
}

namespace Solribex.Drawing.Engine.SkiaSharp
{
    /// <summary>Every image name gets a blank 16 × 16 placeholder bitmap.</summary>
    public sealed class SkiaImageFactory : IImageFactory
    {
        public IImage CreateImage(string name) =>
            new WriteableBitmap(new PixelSize(16, 16), new Avalonia.Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);
    }
}

namespace Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision
{
    public sealed class SkiaSinglePrecisionScreenFactory : ISinglePrecisionScreenFactory
    {
        public ISinglePrecisionScreen CreateScreen(DrawingContext context, Rect bounds, Rect world) => new Screen(context, bounds, world);

        private sealed class Screen : ISinglePrecisionScreen
        {
            private readonly DrawingContext context;
            private readonly double scale;
            private readonly Point centre;
            private readonly Vector2 worldCentre;

            public Screen(DrawingContext context, Rect bounds, Rect world)
            {
                this.context = context;
                scale = Math.Min(bounds.Width / world.Width, bounds.Height / world.Height);
                centre = bounds.Center;
                worldCentre = new Vector2((float)world.Center.X, (float)world.Center.Y);
            }

            private Point ToPixel(Vector2 metres) =>
                new(centre.X + (metres.X - worldCentre.X) * scale, centre.Y - (metres.Y - worldCentre.Y) * scale);

            private static ImmutableSolidColorBrush Brush(Paint paint) =>
                new(Color.FromArgb(paint.Color.Alpha, paint.Color.Red, paint.Color.Green, paint.Color.Blue));

            private static StreamGeometry Figure(IEnumerable<Point> points, bool closed)
            {
                var geometry = new StreamGeometry();
                using var g = geometry.Open();
                bool first = true;
                foreach (var p in points)
                {
                    if (first) g.BeginFigure(p, closed);
                    else g.LineTo(p);
                    first = false;
                }
                if (!first) g.EndFigure(closed);
                return geometry;
            }

            public void DrawDot(Vector2 position, Paint paint)
            {
                double r = Math.Max(1, paint.Size) / 2;
                context.DrawEllipse(Brush(paint), null, ToPixel(position), r, r);
            }

            public void DrawPolyline(IReadOnlyList<Vector2> points, Paint paint) =>
                context.DrawGeometry(null, new ImmutablePen(Brush(paint), Math.Max(1, paint.Size)), Figure(points.Select(ToPixel), false));

            public void DrawPolygon(IReadOnlyList<Vector2> points, Paint paint) =>
                context.DrawGeometry(Brush(paint), null, Figure(points.Select(ToPixel), true));

            public void DrawImage(IImage image, Vector2 position)
            {
                var p = ToPixel(position);
                context.DrawImage(image, new Rect(p.X - image.Size.Width / 2, p.Y - image.Size.Height, image.Size.Width, image.Size.Height));
            }

            public void DrawVehicle(Vector2 position, float headingRadians, bool selected)
            {
                var p = ToPixel(position);
                // A 20 px arrowhead pointing along the heading (clockwise from north).
                Point Corner(double angle, double length) =>
                    new(p.X + Math.Sin(headingRadians + angle) * length, p.Y - Math.Cos(headingRadians + angle) * length);
                var brush = selected ? Brushes.Orange : Brushes.LightGray;
                context.DrawGeometry(brush, new ImmutablePen(Brushes.Black, 1),
                    Figure([Corner(0, 12), Corner(2.5, 10), Corner(Math.PI, 4), Corner(-2.5, 10)], true));
            }
        }
    }
}
