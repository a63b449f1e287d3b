using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace BibleWPF.Controls
{
    /// <summary>
    /// Scales a brush's lightness by the factor in ConverterParameter and keeps hue, saturation and
    /// alpha. For example, L 0.6 with parameter 0.5 gives L 0.3.
    /// </summary>
    [ValueConversion(typeof (SolidColorBrush), typeof (SolidColorBrush))]
    public class HlsValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A missing brush or a missing factor yields no brush.
                if (value == null) return null;
                if (parameter == null) return null;

                var cbi = (SolidColorBrush) value;

                var cv = cbi.Color;
                HlsColor hsl = RgbToHls(cv);
                // The factor is written with a decimal point (e.g. "0.5") whatever the thread's
                // culture, so it is parsed with the invariant culture.
                double l = Double.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
                hsl.L *= l;
                Color col = HlsToRgb(hsl);
                var scb = new SolidColorBrush();
                scb.Color = col;
                return scb;
            }
            catch
            {
            }
            // Any failure, such as a non-brush value or an unparsable factor, ends here and
            // returns null instead of throwing.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// H is in degrees from 0 to 360, while L, S and A are from 0 to 1.
        /// </summary>
        private struct HlsColor
        {
            public double A;
            public double H;
            public double L;
            public double S;
        }

        private static HlsColor RgbToHls(Color rgbColor)
        {
            var value = new HlsColor();
            double r = rgbColor.R/255.0;
            double g = rgbColor.G/255.0;
            double b = rgbColor.B/255.0;
            double a = rgbColor.A/255.0;

            double vMin = Math.Min(r, Math.Min(g, b));
            double vMax = Math.Max(r, Math.Max(g, b));
            double vDelta = vMax - vMin;

            // Equal channels mean grey, which has no hue or saturation. For example, (128,128,128)
            // gives L of about 0.502.
            if (vMax == vMin)
            {
                value.H = 0;
                value.S = 0;
                value.L = vMax;
                value.A = a;
                return value;
            }
            value.L = (vMin + vMax)/2;

            // Saturation is divided by a different span below and above half lightness.
            if (value.L < 0.5)
                value.S = vDelta/(vMax + vMin);
            else value.S = vDelta/(2 - vMax - vMin);

            // Each hue sector is measured from the largest channel, and when channels tie the
            // later check wins. For example, pure red (255,0,0) gives H 0, S 1 and L 0.5.
            if (r == vMax) value.H = (g - b)/vDelta;
            if (g == vMax) value.H = 2 + (b - r)/vDelta;
            if (b == vMax) value.H = 4 + (r - g)/vDelta;

            value.H *= 60;
            // A negative hue wraps around, so -30 becomes 330.
            if (value.H < 0) value.H += 360;

            value.A = a;

            return value;
        }

        private static Color HlsToRgb(HlsColor hlsColor)
        {
            var value = new Color();

            if (hlsColor.S == 0)
            {
                // The byte cast truncates, so 0.502 × 255 = 128.01 becomes 128.
                value.R = (Byte) (hlsColor.L*255);
                value.G = (Byte) (hlsColor.L*255);
                value.B = (Byte) (hlsColor.L*255);
                value.A = (Byte) (hlsColor.A*255);
                return value;
            }

            double t2;

            // t2 is the upper channel bound and t1 the lower one.
            if (hlsColor.L < 0.5)
            {
                t2 = hlsColor.L*(1.0 + hlsColor.S);
            }
            else
            {
                t2 = (hlsColor.L + hlsColor.S) - (hlsColor.L*hlsColor.S);
            }

            var t1 = 2*hlsColor.L - t2;

            double h = hlsColor.H/360;

            // Red is offset by one third of a turn and blue by minus one third.
            double tr = h + 0.3333333333333333;
            double r = SetColor(t2, t1, tr);
            double tg = h;
            double g = SetColor(t2, t1, tg);
            double tb = h - 0.3333333333333333;
            double b = SetColor(t2, t1, tb);

            value.R = (Byte) (r*255);
            value.G = (Byte) (g*255);
            value.B = (Byte) (b*255);
            value.A = (Byte) (hlsColor.A*255);


            return value;
        }

        /// <summary>
        /// Callers pass (t2, t1, hue), so here t1 is the upper bound and t2 the lower one.
        /// </summary>
        private static double SetColor(double t1, double t2, double t3)
        {
            // Hue arrives between -1/3 and 4/3, so a single wrap brings it into 0 to 1.
            if (t3 < 0) t3++;
            if (t3 > 1) t3--;

            double value;

            // The channel rises over the first sixth, holds at the top until half, falls until two
            // thirds, then stays at the bottom.
            if (6*t3 < 1)
            {
                value = t2 + (t1 - t2)*6*t3;
            }
            else if (2*t3 < 1)
            {
                value = t1;
            }
            else if (3*t3 < 2)
            {
                value = t2 + (t1 - t2)*(0.6666666666666666 - t3)*6;
            }
            else
            {
                value = t2;
            }

            return value;
        }
    }
}
