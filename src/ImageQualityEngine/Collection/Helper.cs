/*
 * Builds gamma lookup tables and the gamut coefficient byte block for the image engine, and reads
 * level lists from gamma files under the application folder. The 16-bit and 22-bit tables share
 * one builder that maps the 256 input levels onto a gray range, replaces the dark end with a
 * straight line and scales by a luminance ratio.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.ImageQuality.CommonData;

namespace ImageQualityEngine.Collection
{
    /// <summary>
    /// 画质引擎的Gamma表与色域系数
    /// </summary>
    public class Helper
    {
        public static Helper Instance { get; } = new Helper();

        /// <summary>
        /// 输入的视频级别数（8位）
        /// </summary>
        private const int InputLevels = 256;

        /// <summary>
        /// 读取Gamma表文件中的灰阶级别：Resource\Gamma\ModuleGamma{index}.txt（模组Gamma）或 Gamma{index}.txt，
        /// 以逗号或空白分隔。没有该文件时返回null。
        /// </summary>
        public int[] GetGammaArrayFromFile(int index, bool isModuleGamma)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource", "Gamma", (isModuleGamma ? "ModuleGamma" : "Gamma") + index + ".txt");
            if (!File.Exists(path))
            {
                return null;
            }
            // Entries that are not integers make int.Parse throw.
            return File.ReadAllText(path).Split(new[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        }

        /// <summary>
        /// 16位Gamma表：256个输入级别映射到灰阶范围（模组Gamma为 maxGray，否则为 2^dataBit）。
        /// 曲线低于 lowGray 的一段改为从0到 lowGray 的直线。
        /// </summary>
        public uint[] Get16BitGammaTable(bool isModuleGamma, uint maxGray, int dataBit, float gamma, int lowGray)
        {
            // dataBit 12 gives range 4096, so input level 255 maps to 4095.
            return GammaTable(isModuleGamma ? maxGray : 1u << dataBit, gamma, lowGray, 1.0);
        }

        /// <summary>
        /// 22位Gamma表：灰阶范围再细分64倍（多6位），各级乘以亮度比 lumRatio，不超过满级。
        /// </summary>
        public uint[] Get22BitGammaTable(bool isModuleGamma, uint maxGray, int dataBit, float gamma, int lowGray, double lumRatio)
        {
            // Shifting by 6 multiplies both range and low gray by 64; range 4096 becomes 262144.
            return GammaTable((isModuleGamma ? maxGray : 1u << dataBit) << 6, gamma, lowGray << 6, lumRatio);
        }

        private static uint[] GammaTable(uint range, float gamma, int lowGray, double lumRatio)
        {
            // Null for a range under 2 or a gamma that is not positive.
            if (range < 2 || gamma <= 0)
            {
                return null;
            }
            double top = range - 1;
            // Power curve from 0 to top; with gamma 2.2 and top 4095, input 128 gives 4095 ×
            // (128/255)^2.2 ≈ 899.
            var table = Enumerable.Range(0, InputLevels).Select(i => top * Math.Pow(i / (InputLevels - 1.0), gamma)).ToArray();
            // First input whose value reaches lowGray; -1 when none does and 0 when lowGray is 0
            // or less, and both leave the curve unchanged.
            int knee = Array.FindIndex(table, v => v >= lowGray);
            for (int i = 0; i < knee; i++)
            {
                // Straight ramp up to the knee; with knee 20 and lowGray 64, input 10 becomes 32.
                table[i] = (double)lowGray * i / knee;
            }
            // Scaled, then capped at top, so a lumRatio above 1 cannot push any entry past the
            // range.
            return table.Select(v => (uint)Math.Round(Math.Min(top, v * lumRatio))).ToArray();
        }

        /// <summary>
        /// 色域系数：1字节开关（位0软件空间、位1硬件空间、位2含白点、位3第三方色域），
        /// 再依次为LED色域与目标色域的红、绿、蓝、白：x、y（乘10000）与亮度，各2字节低位在前。缺点时返回null。
        /// </summary>
        public byte[] GetColorGamutCoefficient(ColorGamut led, ColorGamut target, bool isSoftWareSpace, bool isHardWareSpace, bool withWhite, bool isThird)
        {
            // Eight points in order: LED red, green, blue, white, then target red, green, blue,
            // white.
            var points = new[] { led, target }.SelectMany(g => new[] { g?.RedPoint, g?.GreenPoint, g?.BluePoint, g?.WhitePoint }).ToArray();
            if (points.Any(p => p == null))
            {
                return null;
            }
            // Flag byte example: software space plus white point gives 1 | 4 = 5.
            var bytes = new List<byte>() { (byte)((isSoftWareSpace ? 1 : 0) | (isHardWareSpace ? 2 : 0) | (withWhite ? 4 : 0) | (isThird ? 8 : 0)) };
            foreach (var point in points)
            {
                foreach (var value in new[] { point.X * 10000, point.Y * 10000, point.Lum })
                {
                    // Each value is rounded and clamped to 0..65535, so x 0.64 becomes 6400; one
                    // flag byte plus 8 points × 3 values × 2 bytes makes 49 bytes.
                    bytes.AddRange(BitConverter.GetBytes((ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(value)))));
                }
            }
            return bytes.ToArray();
        }
    }
}
