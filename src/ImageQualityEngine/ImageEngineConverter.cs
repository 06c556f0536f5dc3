/*
 * Maps low-gray settings between list index and display value, and snaps any input onto the
 * nearest listed value.
 */
using System;
using System.Linq;

namespace ImageQualityEngine
{
    /// <summary>
    /// 低灰设置的Key与显示值互换。Key为显示值在列表 { 0, 0.03125, 0.0625, 0.125, 0.25, 0.5, 1 } 中的序号
    /// （与 BitEffectSettingVM.LowgraySetItemSource 相同）。
    /// </summary>
    public static class ImageEngineConverter
    {
        private static readonly double[] LowGraySetDisplays = { 0, 0.03125, 0.0625, 0.125, 0.25, 0.5, 1 };

        /// <summary>
        /// Key转显示值；超出范围的Key取最近的一端
        /// </summary>
        public static double ConvertLowGraySetKeyToDisplay(int key)
        {
            // Clamped to the list, so -1 gives 0 and 9 gives 1.
            return LowGraySetDisplays[Math.Max(0, Math.Min(LowGraySetDisplays.Length - 1, key))];
        }

        /// <summary>
        /// 把任意输入修正为列表中最接近的显示值
        /// </summary>
        public static double FixLowGraySetDisplay(double display)
        {
            return LowGraySetDisplays[ConvertLowGraySetDisplayToKey(display)];
        }

        /// <summary>
        /// 显示值转Key：取列表中最接近的显示值的序号
        /// </summary>
        public static int ConvertLowGraySetDisplayToKey(double display)
        {
            // Nearest by absolute difference; OrderBy is stable, so a tie such as 0.09375 resolves
            // to the lower key 2, while 0.1 gives key 3.
            return Enumerable.Range(0, LowGraySetDisplays.Length).OrderBy(i => Math.Abs(LowGraySetDisplays[i] - display)).First();
        }
    }
}
