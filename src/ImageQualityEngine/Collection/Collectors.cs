/*
 * Defines the concrete measurement items, each turning a fixed sequence of shown colours into one
 * result object that CollectBase hands to its callback. Colour temperature takes its target white
 * from a white-point override item set as its dependency, and gray takes the channel levels that
 * colour temperature reached from its own dependency, so those values apply only if the dependency
 * collected first. The speed-up, advanced and MG variants change only the rounds, levels or
 * repeats and reuse the parent's Collect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Commom.Helper;
using Common.ImageQuality.CommonData;
using Common.ImageQuality.Enum;
using ImageQuality;

namespace ImageQualityEngine.Collection
{
    /// <summary>
    /// 色域采集：测量红、绿、蓝、白，得到LED色域。创建时给出的色域作为目标色域，未给出时目标为测得的色域。
    /// </summary>
    public class ColorGamutCollect : CollectBase
    {
        /// <summary>
        /// Public and mutable so a gamut can be placed in it before collecting; each Collect
        /// overwrites the LED gamut it holds.
        /// </summary>
        public LEDColorGamutInfo _colorGamutInfo = new LEDColorGamutInfo();

        public override int Index => 0;
        public override CollectTypeEnum CollectTypeEnum => CollectTypeEnum.ColorGamut;
        protected override int MeasureCount => 4;

        protected override object Collect(bool isAutoCollect)
        {
            var gamut = MeasurePrimaries();
            gamut.WhitePoint = ToPoint(Measure(255, 255, 255));
            gamut.Name = "original";
            // The LED gamut held before this run becomes the target; on the first run it is null,
            // so a deep copy of the measured gamut is used, keeping target and LED gamut as
            // separate objects.
            var target = _colorGamutInfo.LEDColorGamnut;
            _colorGamutInfo.LEDColorGamnut = gamut;
            _colorGamutInfo.TargetColorGamnut = target ?? ExtensionUtils.DeepCopy(gamut);
            _colorGamutInfo.Time = DateTime.Now.ToString();
            return _colorGamutInfo;
        }
    }

    /// <summary>
    /// 亮度采集：校正前为白场亮度，校正后为三基色在D65白点下能混出的最大亮度
    /// </summary>
    public class BrightnessCollect : CollectBase
    {
        public override int Index => 1;
        public override CollectTypeEnum CollectTypeEnum => CollectTypeEnum.Brightness;
        protected override int MeasureCount => 4;

        protected override object Collect(bool isAutoCollect)
        {
            var gamut = MeasurePrimaries();
            var white = Measure(255, 255, 255);
            // D65 chromaticity (0.3127, 0.329); the summed per-channel luminances are reported as
            // both after-correction and maximum brightness, while the white reading gives
            // before-correction and peak.
            var lums = ColorManagerCoefConvert.GetRGBLumForWhite(0.3127, 0.329, gamut);
            if (lums == null)
            {
                throw new InvalidOperationException("D65 lies outside the measured gamut.");
            }
            return new LEDBrightInfo()
            {
                BeforeCorrectBrightness = white.Lum,
                AfterCorrectBrightness = lums.Sum(),
                PeakBrightness = white.Lum,
                MaxBrightness = lums.Sum(),
            };
        }
    }

    /// <summary>
    /// 白点覆盖：只携带色温采集要达到的白点，自身不采集
    /// </summary>
    public class ColorTempOverwriteCollection : CollectBase
    {
        /// <summary>
        /// Target white read by ColorTempretureCollect; this item's Collect only returns it and
        /// takes no reading.
        /// </summary>
        public MeasureInfo WhiteOverData { get; set; }

        public override int Index => 5;
        public override ProcessType ProcessTypeEnum => ProcessType.Data;
        public override CollectTypeEnum CollectTypeEnum => CollectTypeEnum.ColorTempAndBrightnessWithOverWhite;
        protected override int MeasureCount => 1;

        protected override object Collect(bool isAutoCollect)
        {
            return WhiteOverData;
        }
    }

    /// <summary>
    /// 色温采集：测量三基色，求出混成目标白点（白点覆盖项给出，否则D65）的红绿蓝亮度，显示白场复测并逐次修正，
    /// 把红绿蓝亮度写入接收卡。结果为达到的白点（x、y、亮度），各通道级别在 Levels。
    /// </summary>
    public class ColorTempretureCollect : CollectBase
    {
        /// <summary>
        /// 白点偏差在此以内即停止修正
        /// </summary>
        private const double Tolerance = 0.001;

        /// <summary>
        /// 达到白点时红、绿、蓝的显示级别（0~255）
        /// </summary>
        public byte[] Levels { get; private set; }

        public override int Index => 2;
        public override CollectTypeEnum CollectTypeEnum => CollectTypeEnum.ColorTemp;
        protected override int MeasureCount => 3 + Rounds;

        /// <summary>
        /// 白场测量与修正的最多轮数
        /// </summary>
        protected virtual int Rounds => 5;

        protected override object Collect(bool isAutoCollect)
        {
            // Without an override item as dependency, or with no data in it, the aim is D65.
            var target = (Dependency as ColorTempOverwriteCollection)?.WhiteOverData ?? new MeasureInfo() { X = 0.3127, Y = 0.329 };
            var gamut = MeasurePrimaries();
            double aimX = target.X, aimY = target.Y;
            MeasureInfo white = null;
            double[] lums = null;
            // Each round aims at a shifted point: if the white measured 0.002 too high in x, the
            // next aim is 0.002 lower in x, pushing the reading toward the target.
            for (int round = 0; round < Rounds; round++)
            {
                lums = ColorManagerCoefConvert.GetRGBLumForWhite(aimX, aimY, gamut);
                if (lums == null)
                {
                    throw new InvalidOperationException("The white point lies outside the measured gamut.");
                }
                var points = new[] { gamut.RedPoint, gamut.GreenPoint, gamut.BluePoint };
                // Turns each needed luminance into a display level assuming gamma 2.2; needing a
                // quarter of full red luminance gives 255 × 0.25^(1/2.2) ≈ 136.
                Levels = Enumerable.Range(0, 3).Select(c => (byte)Math.Round(255 * Math.Pow(lums[c] / points[c].Lum, 1 / 2.2))).ToArray();
                white = Measure(Levels[0], Levels[1], Levels[2]);
                // Stops early once both x and y are within 0.001 of the target; otherwise all
                // Rounds readings are taken and the last one is returned.
                if (Math.Abs(white.X - target.X) < Tolerance && Math.Abs(white.Y - target.Y) < Tolerance)
                {
                    break;
                }
                aimX += target.X - white.X;
                aimY += target.Y - white.Y;
            }
            // Writes the luminances of the final round, truncated to whole numbers.
            ImageQualityCommon.Instance.ImageQualityCommand.SetRGBBrightness(new Tuple<uint, uint, uint>((uint)lums[0], (uint)lums[1], (uint)lums[2]), null, false);
            return white;
        }
    }

    /// <summary>
    /// 色温加速采集：按三基色一次算出白点，只测一次白场，不做修正
    /// </summary>
    public class ColorTempretureCollect_SpeedUp : ColorTempretureCollect
    {
        /// <summary>
        /// One round means one white reading, so MeasureCount is 3 + 1 = 4.
        /// </summary>
        protected override int Rounds => 1;
    }

    /// <summary>
    /// 灰阶采集：逐级测量红、绿、蓝的亮度。有色温项时，各通道按色温达到的级别缩放。
    /// </summary>
    public class GrayCollect : CollectBase
    {
        public override int Index => 3;
        public override CollectTypeEnum CollectTypeEnum => CollectTypeEnum.Gray;
        /// <summary>
        /// Default levels are 0, 16, …, 240 plus 255, so 17 levels × 3 channels × 1 repeat give 51
        /// readings.
        /// </summary>
        protected override int MeasureCount => 3 * GrayLevels.Length * Repeats;

        /// <summary>
        /// 测量的灰阶级别
        /// </summary>
        protected virtual int[] GrayLevels => Enumerable.Range(0, 16).Select(i => i * 16).Concat(new[] { 255 }).ToArray();

        /// <summary>
        /// 每一级测量的次数，取平均
        /// </summary>
        protected virtual int Repeats => 1;

        protected override object Collect(bool isAutoCollect)
        {
            // Levels reached by colour temperature scale each channel: a red level of 200 makes
            // gray 128 show red as round(128 × 200/255) = 100.
            var scale = (Dependency as ColorTempretureCollect)?.Levels?.Select(l => l / 255.0).ToArray() ?? new[] { 1.0, 1.0, 1.0 };
            var measures = new List<double>[3];
            for (int c = 0; c < 3; c++)
            {
                measures[c] = new List<double>();
                foreach (var gray in GrayLevels)
                {
                    var rgb = new byte[3];
                    // Only channel c is lit; the other two stay 0.
                    rgb[c] = (byte)Math.Round(gray * scale[c]);
                    // Each repeat is a separate reading, and the readings are averaged per level.
                    measures[c].Add(Enumerable.Range(0, Repeats).Average(i => Measure(rgb[0], rgb[1], rgb[2]).Lum));
                }
            }
            return new LEDFineGrayInfo() { GrayLevels = GrayLevels, RMeasure = measures[0], GMeasure = measures[1], BMeasure = measures[2] };
        }
    }

    /// <summary>
    /// 多模式高位Gamma下的灰阶采集：每8级测一次，每级测两次取平均
    /// </summary>
    public class GrayCollect_Advance : GrayCollect
    {
        /// <summary>
        /// 0, 8, …, 248 plus 255 is 33 levels; measured twice on 3 channels, that gives 198
        /// readings.
        /// </summary>
        protected override int[] GrayLevels => Enumerable.Range(0, 32).Select(i => i * 8).Concat(new[] { 255 }).ToArray();
        protected override int Repeats => 2;
    }

    /// <summary>
    /// 低灰（MG）标定：逐级测量红、绿、蓝0~16级的亮度
    /// </summary>
    public class MGCollect : GrayCollect
    {
        public override int Index => 4;
        public override CollectTypeEnum CollectTypeEnum => CollectTypeEnum.MG;
        /// <summary>
        /// Levels 0 to 16 with the inherited single repeat give 17 × 3 = 51 readings.
        /// </summary>
        protected override int[] GrayLevels => Enumerable.Range(0, 17).ToArray();
    }
}
