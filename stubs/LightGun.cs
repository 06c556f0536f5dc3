// Stand-in for the colorimeter ("light gun") library (CA410) and the screen it points at: the light
// gun measures the colour the screen last showed, from a panel model of red, green and blue primaries
// (x, y, luminance at full level) mixed additively with a settable gamma.
using System;
using System.ComponentModel;
using Common.ImageQuality.CommonData;

namespace CA410
{
    public enum LightGunEnum
    {
        [Description("CS150A")]
        CS150A,
    }

    public interface ILingtGunable
    {
        bool IsConnected { get; }
        MeasureInfo Measure();
    }

    /// <summary>The screen: its primaries at full level and its gamma.</summary>
    public class PanelModel
    {
        public OneColorPoint Red { get; set; } = new OneColorPoint { X = 0.69, Y = 0.3, Lum = 809.06 };
        public OneColorPoint Green { get; set; } = new OneColorPoint { X = 0.17, Y = 0.73, Lum = 1796.57 };
        public OneColorPoint Blue { get; set; } = new OneColorPoint { X = 0.13, Y = 0.08, Lum = 291.38 };
        public double Gamma { get; set; } = 2.2;

        /// <summary>What the screen emits for red, green and blue levels out of 255.</summary>
        public MeasureInfo Emit(byte r, byte g, byte b)
        {
            double sumX = 0, sumY = 0, sumZ = 0;
            var primaries = new[] { Red, Green, Blue };
            var levels = new[] { r, g, b };
            for (int i = 0; i < 3; i++)
            {
                var xyz = ColorManagerCoefConvert.ToXYZ(primaries[i].X, primaries[i].Y, primaries[i].Lum * Math.Pow(levels[i] / 255.0, Gamma));
                sumX += xyz[0]; sumY += xyz[1]; sumZ += xyz[2];
            }
            double total = sumX + sumY + sumZ;
            return total <= 0 ? new MeasureInfo() : new MeasureInfo { X = sumX / total, Y = sumY / total, Lum = sumY };
        }
    }

    public class LightGun : ILingtGunable
    {
        public bool IsConnected { get; set; }
        /// <summary>The measuring rate; a reading integrates over one period (none while 0).</summary>
        public float Hz { get; set; }

        public MeasureInfo Measure()
        {
            if (!IsConnected)
                throw new InvalidOperationException("The light gun is not connected.");
            if (Hz > 0)
                System.Threading.Thread.Sleep((int)(1000 / Hz));
            var shown = ImageQuality.ImageQualityCommon.Instance.ImageQualityCommand.ShownColor;
            return LightGunCommon.Instance.Panel.Emit(shown.Item1, shown.Item2, shown.Item3);
        }
    }

    public class LightGunCommon
    {
        public static LightGunCommon Instance { get; } = new LightGunCommon();
        public PanelModel Panel { get; set; } = new PanelModel();
        /// <summary>The connected light gun (an ILingtGunable), null before the first connection.</summary>
        public object LightGunCommand { get; private set; }

        public bool CreateLightGun(LightGunEnum type, Action<bool> statusChanged)
        {
            LightGunCommand = new LightGun { IsConnected = true };
            return true;
        }

        public bool CloseightGun(LightGunEnum type, Action<bool> statusChanged)
        {
            if (!(LightGunCommand is LightGun gun) || !gun.IsConnected)
                return false;
            gun.IsConnected = false;
            return true;
        }

        /// <summary>Sets the measuring rate of the connected light gun.</summary>
        public bool SwitchHz(float hz)
        {
            if (!(LightGunCommand is LightGun gun) || !gun.IsConnected || hz <= 0)
                return false;
            gun.Hz = hz;
            return true;
        }
    }
}
