// Small working replacement for the ColorMine colour library (not the real one).
using System;

namespace ColorMine.ColorSpaces
{
    public interface IColorSpace
    {
        void Initialize(IRgb color);
        IRgb ToRgb();
    }

    public interface IRgb : IColorSpace
    {
        double R { get; set; }
        double G { get; set; }
        double B { get; set; }
    }

    public abstract class ColorSpace : IColorSpace
    {
        public abstract void Initialize(IRgb color);

        public abstract IRgb ToRgb();

        public T To<T>() where T : IColorSpace, new()
        {
            T result = new T();
            result.Initialize(ToRgb());
            return result;
        }
    }

    public class Rgb : ColorSpace, IRgb
    {
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }

        public override void Initialize(IRgb color)
        {
            R = color.R;
            G = color.G;
            B = color.B;
        }

        public override IRgb ToRgb()
        {
            return this;
        }
    }

    public class Hsl : ColorSpace
    {
        public double H { get; set; }
        public double S { get; set; }
        public double L { get; set; }

        public override void Initialize(IRgb color)
        {
            H = Hue.FromRgb(color, out double max, out double min);
            double l = (max + min) / 2.0;
            S = max > min ? (max - min) / (1.0 - Math.Abs(2.0 * l - 1.0)) * 100.0 : 0.0;
            L = l * 100.0;
        }

        public override IRgb ToRgb()
        {
            double s = S / 100.0;
            double l = L / 100.0;
            double c = (1.0 - Math.Abs(2.0 * l - 1.0)) * s;
            return Hue.ToRgb(H, c, l - c / 2.0);
        }
    }

    public class Hsv : ColorSpace
    {
        public double H { get; set; }
        public double S { get; set; }
        public double V { get; set; }

        public override void Initialize(IRgb color)
        {
            H = Hue.FromRgb(color, out double max, out double min);
            S = max > 0.0 ? (max - min) / max : 0.0;
            V = max;
        }

        public override IRgb ToRgb()
        {
            double c = V * S;
            return Hue.ToRgb(H, c, V - c);
        }
    }

    internal static class Hue
    {
        public static double FromRgb(IRgb color, out double max, out double min)
        {
            double r = color.R / 255.0;
            double g = color.G / 255.0;
            double b = color.B / 255.0;
            max = Math.Max(r, Math.Max(g, b));
            min = Math.Min(r, Math.Min(g, b));
            double delta = max - min;
            if (delta <= 0.0)
            {
                return 0.0;
            }
            double h;
            if (max == r)
            {
                h = (g - b) / delta;
            }
            else if (max == g)
            {
                h = (b - r) / delta + 2.0;
            }
            else
            {
                h = (r - g) / delta + 4.0;
            }
            h *= 60.0;
            if (h < 0.0)
            {
                h += 360.0;
            }
            return h;
        }

        public static Rgb ToRgb(double hue, double chroma, double m)
        {
            double h = hue % 360.0;
            if (h < 0.0)
            {
                h += 360.0;
            }
            h /= 60.0;
            double x = chroma * (1.0 - Math.Abs(h % 2.0 - 1.0));
            double r = 0.0;
            double g = 0.0;
            double b = 0.0;
            if (h < 1.0)
            {
                r = chroma;
                g = x;
            }
            else if (h < 2.0)
            {
                r = x;
                g = chroma;
            }
            else if (h < 3.0)
            {
                g = chroma;
                b = x;
            }
            else if (h < 4.0)
            {
                g = x;
                b = chroma;
            }
            else if (h < 5.0)
            {
                r = x;
                b = chroma;
            }
            else
            {
                r = chroma;
                b = x;
            }
            return new Rgb() { R = (r + m) * 255.0, G = (g + m) * 255.0, B = (b + m) * 255.0 };
        }
    }
}
