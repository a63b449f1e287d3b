/*
 * Value converter that makes a brush lighter or darker. It turns the brush's colour into hue,
 * lightness and saturation, multiplies the lightness by the factor given as the converter
 * parameter, and turns the result back into an RGB brush. Conversion goes one way only. A null
 * value or parameter, or any exception, yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace BibleWPF.Controls
{
    [ValueConversion(typeof (SolidColorBrush), typeof (SolidColorBrush))]
    public class HlsValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null) return null;
                if (parameter == null) return null;

                var brush = (SolidColorBrush) value;

                var color = brush.Color;
                HlsColor hls = RgbToHls(color);
                // The factor is written with a decimal point (e.g. "0.5") whatever the thread's
                // culture, so it is parsed with the invariant culture.
                double factor = Double.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
                // A factor above 1 lightens and below 1 darkens; for example, L 0.4 with factor
                // 1.5 becomes 0.6.
                hls.L *= factor;
                Color scaledColor = HlsToRgb(hls);
                var scaledBrush = new SolidColorBrush();
                scaledBrush.Color = scaledColor;
                return scaledBrush;
            }
            catch
            {
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Hue is in degrees, from 0 up to but not including 360; lightness, saturation and alpha
        /// are fractions from 0 to 1.
        /// </summary>
        private struct HlsColor
        {
            public double A;
            public double H;
            public double L;
            public double S;
        }

        /// <summary>
        /// Channels are scaled to 0..1, and lightness is the mean of the largest and smallest
        /// channel. For example, pure red (255,0,0) gives vMax 1 and vMin 0, so L 0.5, S 1/(2-1-0)
        /// = 1 and H 0.
        /// </summary>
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

            // A grey has no hue or saturation, so it returns early; this also keeps vDelta, which
            // is zero here, out of the divisions below.
            if (vMax == vMin)
            {
                value.H = 0;
                value.S = 0;
                value.L = vMax;
                value.A = a;
                return value;
            }
            value.L = (vMin + vMax)/2;

            if (value.L < 0.5)
                value.S = vDelta/(vMax + vMin);
            else value.S = vDelta/(2 - vMax - vMin);

            // When two channels tie for the maximum, the later test wins. Yellow (r = g = 1, b =
            // 0) takes the green branch: 2 + (0 - 1)/1 = 1, which is 60 degrees, the same as the
            // red formula gives.
            if (r == vMax) value.H = (g - b)/vDelta;
            if (g == vMax) value.H = 2 + (b - r)/vDelta;
            if (b == vMax) value.H = 4 + (r - g)/vDelta;

            value.H *= 60;
            if (value.H < 0) value.H += 360;

            value.A = a;

            return value;
        }

        /// <summary>
        /// Inverse of RgbToHls. Upper and lower are the highest and lowest channel values, and each
        /// channel reads its place on the hue circle, with red a third of a turn ahead of green and
        /// blue a third behind.
        /// </summary>
        private static Color HlsToRgb(HlsColor hlsColor)
        {
            var value = new Color();

            // With zero saturation every channel equals the lightness; the casts truncate, so L
            // 0.5 gives 127, not 128.
            if (hlsColor.S == 0)
            {
                value.R = (Byte) (hlsColor.L*255);
                value.G = (Byte) (hlsColor.L*255);
                value.B = (Byte) (hlsColor.L*255);
                value.A = (Byte) (hlsColor.A*255);
                return value;
            }

            double upper;

            if (hlsColor.L < 0.5)
            {
                upper = hlsColor.L*(1.0 + hlsColor.S);
            }
            else
            {
                upper = (hlsColor.L + hlsColor.S) - (hlsColor.L*hlsColor.S);
            }

            // For pure red (L 0.5, S 1): L is not below 0.5, so upper = 0.5 + 1 - 0.5 = 1 and
            // lower = 0.
            var lower = 2*hlsColor.L - upper;

            double h = hlsColor.H/360;

            double tr = h + 0.3333333333333333;
            double r = HueToChannel(upper, lower, tr);
            double tg = h;
            double g = HueToChannel(upper, lower, tg);
            double tb = h - 0.3333333333333333;
            double b = HueToChannel(upper, lower, tb);

            value.R = (Byte) (r*255);
            value.G = (Byte) (g*255);
            value.B = (Byte) (b*255);
            value.A = (Byte) (hlsColor.A*255);


            return value;
        }

        /// <summary>
        /// One channel's value, between lower and upper, for the channel's hue.
        /// </summary>
        private static double HueToChannel(double upper, double lower, double hue)
        {
            // Wraps a hue that was shifted by a third back into 0..1 before the segment is chosen.
            if (hue < 0) hue++;
            if (hue > 1) hue--;

            double value;

            // Rises from lower to upper over the first sixth, stays at upper until one half, falls
            // back by two thirds, then stays at lower. For pure red (h 0), red's hue 1/3 lands in
            // the flat part and gives upper, while green's hue 0 gives lower.
            if (6*hue < 1)
            {
                value = lower + (upper - lower)*6*hue;
            }
            else if (2*hue < 1)
            {
                value = upper;
            }
            else if (3*hue < 2)
            {
                value = lower + (upper - lower)*(0.6666666666666666 - hue)*6;
            }
            else
            {
                value = lower;
            }

            return value;
        }
    }
}
