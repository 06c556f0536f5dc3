// Stand-in for the maker's colour-science library (ColorManagerCoefConvert, BoundaryHelper,
// FineGrayCoefManger, ImageQualityValueHelper), computed from the CIE 1931 xyY figures it is given.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Common.ImageQuality.CommonData;
using Common.ImageQuality.Enum;

namespace Common.ImageQuality.CommonData
{
    public static class ColorManagerCoefConvert
    {
        /// <summary>Scale of a colour-management coefficient: 1.0 is 1024.</summary>
        private const int CoefficientScale = 1024;

        /// <summary>XYZ of a point from x, y and luminance.</summary>
        public static double[] ToXYZ(double x, double y, double lum)
            => y <= 0 ? new double[3] : new[] { x / y * lum, lum, (1 - x - y) / y * lum };

        /// <summary>Columns are the XYZ of the gamut's red, green and blue at full level, or at luminance 1.</summary>
        private static double[,] PrimaryMatrix(ColorGamut gamut, bool unitLuminance = false)
        {
            var points = new[] { gamut.RedPoint, gamut.GreenPoint, gamut.BluePoint };
            var m = new double[3, 3];
            for (int c = 0; c < 3; c++)
            {
                var xyz = ToXYZ(points[c].X, points[c].Y, unitLuminance ? 1 : points[c].Lum);
                for (int r = 0; r < 3; r++) m[r, c] = xyz[r];
            }
            return m;
        }

        private static double[,] Invert(double[,] m)
        {
            double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0]) + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
            if (Math.Abs(det) < 1e-12 || double.IsNaN(det)) return null;
            var inv = new double[3, 3];
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                {
                    int r1 = (c + 1) % 3, r2 = (c + 2) % 3, c1 = (r + 1) % 3, c2 = (r + 2) % 3;
                    inv[r, c] = (m[r1, c1] * m[r2, c2] - m[r1, c2] * m[r2, c1]) / det;
                }
            return inv;
        }

        private static double[] Multiply(double[,] m, double[] v)
            => Enumerable.Range(0, 3).Select(r => m[r, 0] * v[0] + m[r, 1] * v[1] + m[r, 2] * v[2]).ToArray();

        private static bool Complete(ColorGamut g) => g?.RedPoint != null && g.GreenPoint != null && g.BluePoint != null;

        /// <summary>
        /// The 3x3 matrix (row-major, 1.0 = 1024) that maps target RGB to LED RGB, so that the LED shows
        /// the target's primaries; scaled so that no LED channel exceeds its full level. Item2 is that scale.
        /// </summary>
        public static Tuple<short[], double> GetICCMatrixCoef(LEDColorGamutInfo info)
        {
            if (info == null || !Complete(info.LEDColorGamnut) || !Complete(info.TargetColorGamnut)) return null;
            var ledInverse = Invert(PrimaryMatrix(info.LEDColorGamnut));
            if (ledInverse == null) return null;
            var target = PrimaryMatrix(info.TargetColorGamnut);
            // Target primaries keep their chromaticity; their luminances are balanced to the target white.
            var white = info.TargetColorGamnut.WhitePoint ?? info.LEDColorGamnut.WhitePoint;
            if (white != null && white.Y > 0)
            {
                var targetInverse = Invert(target);
                if (targetInverse == null) return null;
                var weights = Multiply(targetInverse, ToXYZ(white.X, white.Y, 1));
                for (int r = 0; r < 3; r++)
                    for (int c = 0; c < 3; c++) target[r, c] *= weights[c];
            }
            var m = new double[3, 3];
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    m[r, c] = ledInverse[r, 0] * target[0, c] + ledInverse[r, 1] * target[1, c] + ledInverse[r, 2] * target[2, c];
            double maxRow = Enumerable.Range(0, 3).Max(r => m[r, 0] + m[r, 1] + m[r, 2]);
            if (maxRow <= 0 || double.IsNaN(maxRow)) return null;
            var coefficients = new short[9];
            for (int i = 0; i < 9; i++)
                coefficients[i] = (short)Math.Round(m[i / 3, i % 3] / maxRow * CoefficientScale);
            return Tuple.Create(coefficients, 1 / maxRow);
        }

        /// <summary>Item1 the share of the LED triangle that the target uses, Item2 the share of the target that the LED covers.</summary>
        public static Tuple<double, double> GetICCgamutCoverge(LEDColorGamutInfo info)
        {
            if (info == null || !Complete(info.LEDColorGamnut) || !Complete(info.TargetColorGamnut)) return null;
            var led = Triangle(info.LEDColorGamnut);
            var target = Triangle(info.TargetColorGamnut);
            double ledArea = Area(led), targetArea = Area(target);
            if (ledArea <= 0 || targetArea <= 0) return null;
            double common = Area(Clip(target, led));
            return Tuple.Create(common / ledArea, common / targetArea);
        }

        private static List<double[]> Triangle(ColorGamut g)
        {
            var t = new List<double[]> { new[] { g.RedPoint.X, g.RedPoint.Y }, new[] { g.GreenPoint.X, g.GreenPoint.Y }, new[] { g.BluePoint.X, g.BluePoint.Y } };
            if (Cross(t[0], t[1], t[2]) < 0) t.Reverse();
            return t;
        }

        private static double Cross(double[] o, double[] a, double[] b) => (a[0] - o[0]) * (b[1] - o[1]) - (a[1] - o[1]) * (b[0] - o[0]);

        private static double Area(List<double[]> p)
        {
            double sum = 0;
            for (int i = 0; i < p.Count; i++)
            {
                var a = p[i]; var b = p[(i + 1) % p.Count];
                sum += a[0] * b[1] - b[0] * a[1];
            }
            return Math.Abs(sum) / 2;
        }

        /// <summary>The part of the polygon inside the counter-clockwise convex clip polygon (Sutherland-Hodgman).</summary>
        private static List<double[]> Clip(List<double[]> polygon, List<double[]> clip)
        {
            var output = polygon;
            for (int i = 0; i < clip.Count && output.Count > 0; i++)
            {
                double[] a = clip[i], b = clip[(i + 1) % clip.Count];
                var input = output;
                output = new List<double[]>();
                for (int j = 0; j < input.Count; j++)
                {
                    double[] p = input[j], q = input[(j + 1) % input.Count];
                    bool pIn = Cross(a, b, p) >= 0, qIn = Cross(a, b, q) >= 0;
                    if (pIn) output.Add(p);
                    if (pIn != qIn)
                    {
                        double cp = Cross(a, b, p), cq = Cross(a, b, q), t = cp / (cp - cq);
                        output.Add(new[] { p[0] + t * (q[0] - p[0]), p[1] + t * (q[1] - p[1]) });
                    }
                }
            }
            return output;
        }

        /// <summary>Item1 0 and Item2 the correlated colour temperature in K (McCamy); Item1 -1 when it cannot be had.</summary>
        public static Tuple<double, double> GetTemperatureFromXY(double x, double y)
        {
            if (0.1858 - y == 0 || double.IsNaN(x) || double.IsNaN(y)) return Tuple.Create(-1d, 0d);
            double n = (x - 0.3320) / (0.1858 - y);
            double cct = 449 * n * n * n + 3525 * n * n + 6823.3 * n + 5520.33;
            return cct > 0 ? Tuple.Create(0d, cct) : Tuple.Create(-1d, 0d);
        }

        /// <summary>Item1 0 with x and y on the Planckian locus (Kim et al.), 1667 K to 25000 K; Item1 -1 outside.</summary>
        public static Tuple<double, double, double> GetXYFromTemperature(int temperature)
        {
            double t = temperature;
            if (t < 1667 || t > 25000) return Tuple.Create(-1d, 0d, 0d);
            double x = t <= 4000
                ? -0.2661239e9 / (t * t * t) - 0.2343589e6 / (t * t) + 0.8776956e3 / t + 0.179910
                : -3.0258469e9 / (t * t * t) + 2.1070379e6 / (t * t) + 0.2226347e3 / t + 0.240390;
            double y = t <= 2222 ? -1.1063814 * x * x * x - 1.34811020 * x * x + 2.18555832 * x - 0.20219683
                : t <= 4000 ? -0.9549476 * x * x * x - 1.37418593 * x * x + 2.09137015 * x - 0.16748867
                : 3.0817580 * x * x * x - 5.87338670 * x * x + 3.75112997 * x - 0.37001483;
            return Tuple.Create(0d, x, y);
        }

        /// <summary>
        /// Item1 0 and the red, green and blue luminances that mix to the white of that temperature, as bright
        /// as the gamut's primaries allow; Item1 -1 when it cannot be had.
        /// </summary>
        public static Tuple<double, double, double, double> GetRGBLumFromColorTempture(int temperature, ColorGamut gamut)
        {
            var white = GetXYFromTemperature(temperature);
            if (white.Item1 < 0 || !Complete(gamut)) return Tuple.Create(-1d, 0d, 0d, 0d);
            var lums = GetRGBLumForWhite(white.Item2, white.Item3, gamut);
            return lums == null ? Tuple.Create(-1d, 0d, 0d, 0d) : Tuple.Create(0d, lums[0], lums[1], lums[2]);
        }

        /// <summary>The primaries' luminances that mix to white (x, y), scaled so that none exceeds the gamut's own.</summary>
        public static double[] GetRGBLumForWhite(double x, double y, ColorGamut gamut)
        {
            var points = new[] { gamut.RedPoint, gamut.GreenPoint, gamut.BluePoint };
            var inverse = Invert(PrimaryMatrix(gamut, unitLuminance: true));
            if (inverse == null) return null;
            var lums = Multiply(inverse, ToXYZ(x, y, 1));
            if (lums.Any(l => l <= 0)) return null;
            double scale = Enumerable.Range(0, 3).Min(c => points[c].Lum / lums[c]);
            return lums.Select(l => l * scale).ToArray();
        }
    }
}

namespace TBSGamma.Service.ChromaticityChart
{
    public class BoundaryHelper
    {
        public static BoundaryHelper Instance { get; } = new BoundaryHelper();

        /// <summary>The CIE 1931 spectral locus, 380 nm to 700 nm; the purple line closes it.</summary>
        private static readonly double[,] Locus =
        {
            { 0.1741, 0.0050 }, { 0.1440, 0.0297 }, { 0.1241, 0.0578 }, { 0.1096, 0.0868 }, { 0.0913, 0.1327 },
            { 0.0687, 0.2007 }, { 0.0454, 0.2950 }, { 0.0235, 0.4127 }, { 0.0082, 0.5384 }, { 0.0039, 0.6548 },
            { 0.0139, 0.7502 }, { 0.0389, 0.8120 }, { 0.0743, 0.8338 }, { 0.1142, 0.8262 }, { 0.1547, 0.8059 },
            { 0.2296, 0.7543 }, { 0.3016, 0.6923 }, { 0.3731, 0.6245 }, { 0.4441, 0.5547 }, { 0.5125, 0.4866 },
            { 0.5752, 0.4242 }, { 0.6270, 0.3725 }, { 0.6915, 0.3083 }, { 0.7347, 0.2653 },
        };

        /// <summary>isValid: the point lies inside the visible gamut; colour: the primary it lies nearest.</summary>
        public void JudgePointValid(PointF point, out bool isValid, out LEDColorType colour)
        {
            int n = Locus.GetLength(0);
            bool inside = false;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                if ((Locus[i, 1] > point.Y) != (Locus[j, 1] > point.Y) &&
                    point.X < (Locus[j, 0] - Locus[i, 0]) * (point.Y - Locus[i, 1]) / (Locus[j, 1] - Locus[i, 1]) + Locus[i, 0])
                    inside = !inside;
            }
            isValid = inside;
            var primaries = new[] { new PointF(0.64f, 0.33f), new PointF(0.30f, 0.60f), new PointF(0.15f, 0.06f) };
            int nearest = Enumerable.Range(0, 3).OrderBy(i => Math.Pow(primaries[i].X - point.X, 2) + Math.Pow(primaries[i].Y - point.Y, 2)).First();
            colour = (LEDColorType)nearest;
        }
    }
}

namespace ImageQuality
{
    public static class FineGrayCoefManger
    {
        /// <summary>
        /// Per channel, the coefficient at each card gray level that brings the measured curve onto a
        /// gamma 2.2 curve through the same peak: 2 bytes a level, little endian, scaled by 2^(14 - magnitude);
        /// Magnitudes holds each channel's magnitude. Skipped start levels keep 1.0. False when data is missing.
        /// </summary>
        public static bool GetFineGrayCoef(ref LEDFineGrayInfo info, int[] grayLevels, bool isCheckStartGrayLevel, int skipR, int skipG, int skipB, int maxGray)
        {
            if (info?.GrayLevels == null || info.RMeasure == null || info.GMeasure == null || info.BMeasure == null
                || grayLevels == null || grayLevels.Length == 0 || maxGray <= 1)
                return false;
            var measures = new[] { info.RMeasure, info.GMeasure, info.BMeasure };
            var skips = new[] { skipR, skipG, skipB };
            var coefficients = new byte[3][];
            var magnitudes = new byte[3];
            for (int c = 0; c < 3; c++)
            {
                var measure = measures[c];
                if (measure.Count != info.GrayLevels.Length || measure.Count < 2) return false;
                double peak = measure.Max();
                if (peak <= 0) return false;
                int patternMax = info.GrayLevels.Max();
                var values = new double[grayLevels.Length];
                for (int i = 0; i < grayLevels.Length; i++)
                {
                    double t = (double)grayLevels[i] / (maxGray - 1);
                    double measured = Interpolate(info.GrayLevels, measure, t * patternMax) / peak;
                    bool skipped = isCheckStartGrayLevel && i < skips[c];
                    values[i] = skipped || measured <= 0 ? 1 : Math.Pow(t, 2.2) / measured;
                }
                magnitudes[c] = (byte)Math.Max(0, Math.Ceiling(Math.Log(values.Max(), 2)));
                double scale = Math.Pow(2, 14 - magnitudes[c]);
                coefficients[c] = values.SelectMany(v => BitConverter.GetBytes((ushort)Math.Min(ushort.MaxValue, Math.Round(v * scale)))).ToArray();
            }
            info.RGrayCoeffs = coefficients[0];
            info.GGrayCoeffs = coefficients[1];
            info.BGrayCoeffs = coefficients[2];
            info.Magnitudes = magnitudes;
            return true;
        }

        private static double Interpolate(int[] levels, List<double> values, double level)
        {
            for (int i = 1; i < levels.Length; i++)
            {
                if (level <= levels[i])
                    return values[i - 1] + (values[i] - values[i - 1]) * (level - levels[i - 1]) / (levels[i] - levels[i - 1]);
            }
            return values[values.Count - 1];
        }
    }
}

namespace Common.ImageQuality
{
    public static class ImageQualityValueHelper
    {
        /// <summary>True while every luminance in the data is a real number of at least 0.</summary>
        public static bool ImageLuminanceIllegal(ImageEngineCollectInfo info)
        {
            var lums = new List<double>();
            foreach (var gamut in new[] { info.ColorGamutInfo?.LEDColorGamnut, info.ColorGamutInfo?.TargetColorGamnut })
                if (gamut != null)
                    lums.AddRange(new[] { gamut.RedPoint, gamut.GreenPoint, gamut.BluePoint, gamut.WhitePoint }.Where(p => p != null).Select(p => p.Lum));
            if (info.LEDBrightInfo != null)
                lums.AddRange(new[] { info.LEDBrightInfo.BeforeCorrectBrightness, info.LEDBrightInfo.AfterCorrectBrightness, info.LEDBrightInfo.PeakBrightness, info.LEDBrightInfo.MaxBrightness });
            return lums.All(l => !double.IsNaN(l) && !double.IsInfinity(l) && l >= 0);
        }
    }
}
