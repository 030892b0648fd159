// Stand-in for Silverlight's System.Windows.Media: brushes, colours, fonts, transforms, geometry.
using System;

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public partial struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
    }

    public sealed partial class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public abstract partial class Brush : DependencyObject { }

    public sealed partial class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public partial class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
    }

    public abstract partial class ImageSource : DependencyObject { }

    public abstract partial class Geometry : DependencyObject { }

    public sealed partial class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public abstract partial class GeneralTransform : DependencyObject
    {
        public abstract Point Transform(Point point);
    }

    public abstract partial class Transform : GeneralTransform { }

    public sealed partial class CompositeTransform : Transform
    {
        /// <summary>
        /// Silverlight's CompositeTransform also has SkewX and SkewY, which this stub lacks, so
        /// Matrix builds scale, rotation and translation only.
        /// </summary>
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double Rotation { get; set; }
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }

        /// <summary>Scale, then rotate (degrees, clockwise) about the centre, then translate: x' = x*M11 + y*M21 + OffsetX.</summary>
        internal double[] Matrix()
        {
            double r = Rotation * Math.PI / 180, cos = Math.Cos(r), sin = Math.Sin(r);
            double m11 = ScaleX * cos, m12 = ScaleX * sin, m21 = -ScaleY * sin, m22 = ScaleY * cos;
            return new[] { m11, m12, m21, m22,
                CenterX + TranslateX - m11 * CenterX - m21 * CenterY,
                CenterY + TranslateY - m12 * CenterX - m22 * CenterY };
        }

        public override Point Transform(Point point)
        {
            var m = Matrix();
            return new Point(point.X * m[0] + point.Y * m[2] + m[4], point.X * m[1] + point.Y * m[3] + m[5]);
        }
    }

    /// <summary>A point of one element in another's coordinates: through the first's render transform, then back through the second's.</summary>
    internal sealed class VisualTransform : GeneralTransform
    {
        readonly CompositeTransform from, to;
        internal VisualTransform(CompositeTransform from, CompositeTransform to) { this.from = from; this.to = to; }

        public override Point Transform(Point point)
        {
            // Only the two render transforms count here, whereas Silverlight's TransformToVisual
            // also adds each element's layout offset.
            if (from != null) point = from.Transform(point);
            if (to == null) return point;
            var m = to.Matrix();
            double x = point.X - m[4], y = point.Y - m[5], det = m[0] * m[3] - m[1] * m[2];
            return new Point((x * m[3] - y * m[2]) / det, (y * m[0] - x * m[1]) / det);
        }
    }
}
