/*
 * Checks Helper's gamma level arrays, its 16- and 22-bit gamma tables and its gamut coefficient
 * bytes against values worked out from the inputs, and checks the low-gray key and display
 * conversions in both directions.
 */
using System;
using System.Linq;
using Common.ImageQuality.CommonData;
using ImageQualityEngine.Collection;
using Xunit;

namespace ImageQualityEngine.Tests
{
    /// <summary>The gamma tables and gamut coefficients the panels send, and the low-gray setting's keys.</summary>
    public class HelperTests
    {
        [Fact]
        public void Gamma_levels_come_from_the_shipped_table_and_a_missing_table_gives_null()
        {
            // The shipped table starts 0, 64 and ends at 4096 with 65 levels, consistent with
            // steps of 64: 4096 / 64 + 1 = 65. With false, no table is found and the result is
            // null.
            var levels = Helper.Instance.GetGammaArrayFromFile(14, true);

            Assert.Equal(65, levels.Length);
            Assert.Equal(new[] { 0, 64, 4096 }, new[] { levels[0], levels[1], levels.Last() });
            Assert.Null(Helper.Instance.GetGammaArrayFromFile(14, false));
        }

        [Fact]
        public void Gamma_tables_span_the_gray_range_with_a_linear_low_gray_part()
        {
            var table = Helper.Instance.Get16BitGammaTable(true, 4096, 14, 2.2f, 107);
            var chip = Helper.Instance.Get16BitGammaTable(false, 4096, 12, 2.2f, 0);
            var table22 = Helper.Instance.Get22BitGammaTable(true, 4096, 14, 2.2f, 107, 0.5);

            Assert.Equal(256, table.Length);
            Assert.Equal(new uint[] { 0, 4095 }, new[] { table[0], table[255] });
            Assert.True(table.Zip(table.Skip(1), (a, b) => a <= b).All(x => x));
            // The knee is the first index whose value reaches 107. Below it the table rises
            // linearly, so entry 1 is 107 / knee, rounded.
            int knee = Array.FindIndex(table, v => v >= 107);
            Assert.Equal(Math.Round(107.0 / knee), table[1], 0);
            // Above the knee the table follows the curve: round(4095 × (200/255)^2.2).
            Assert.Equal((uint)Math.Round(4095 * Math.Pow(200 / 255.0, 2.2)), table[200]);
            Assert.Equal(4095u, chip[255]);
            // The 22-bit table tops out at (4096 × 64 − 1) scaled by the last argument, 0.5.
            Assert.Equal((uint)Math.Round((4096 * 64 - 1) * 0.5), table22[255]);
        }

        [Fact]
        public void Gamut_coefficients_pack_flags_and_both_gamuts_and_need_every_point()
        {
            OneColorPoint P(double x, double y, double lum) => new OneColorPoint { X = x, Y = y, Lum = lum };
            var led = new ColorGamut { RedPoint = P(0.69, 0.3, 800), GreenPoint = P(0.17, 0.73, 1800), BluePoint = P(0.13, 0.08, 290), WhitePoint = P(0.3, 0.31, 2890) };
            var target = new ColorGamut { RedPoint = P(0.64, 0.33, 1), GreenPoint = P(0.3, 0.6, 1), BluePoint = P(0.15, 0.06, 1), WhitePoint = P(0.3127, 0.329, 1) };

            var bytes = Helper.Instance.GetColorGamutCoefficient(led, target, true, false, true, true);

            // The layout is one flag byte, then two gamuts of four points, each with three 2-byte
            // values: 1 + 48 = 49 bytes.
            Assert.Equal(1 + 2 * 4 * 3 * 2, bytes.Length);
            // The flags true, false, true, true give 0b1101, with the first flag in the lowest
            // bit.
            Assert.Equal(0b1101, bytes[0]);
            // The LED gamut opens with red x: 0.69 × 10000 = 6900.
            Assert.Equal(6900, BitConverter.ToUInt16(bytes, 1));
            // Offset 1 + 24 + 18 skips the LED gamut and three target points, landing on target
            // white x: 3127.
            Assert.Equal(3127, BitConverter.ToUInt16(bytes, 1 + 4 * 6 + 3 * 6));
            target.WhitePoint = null;
            // A missing point makes the result null.
            Assert.Null(Helper.Instance.GetColorGamutCoefficient(led, target, true, true, true, false));
        }

        [Fact]
        public void Low_gray_keys_and_displays_map_to_each_other_and_other_values_snap_to_the_nearest()
        {
            // Keys 0 to 6 each round-trip through their display value.
            for (int key = 0; key < 7; key++)
                Assert.Equal(key, ImageEngineConverter.ConvertLowGraySetDisplayToKey(ImageEngineConverter.ConvertLowGraySetKeyToDisplay(key)));

            // Values off the list snap to the nearest entry: 0.3 goes to 0.25 and 7 to 1.
            Assert.Equal(0.25, ImageEngineConverter.FixLowGraySetDisplay(0.3));
            Assert.Equal(1, ImageEngineConverter.FixLowGraySetDisplay(7));
        }
    }
}
