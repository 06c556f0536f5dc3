/*
 * Runs the collection engine end to end against the panel model the light gun reads. Each test
 * builds a DispatchHelper, registers collect types, initialises it and starts it on a worker task,
 * then checks the reported item order, values, states and progress. The light gun, the config
 * values and the connection mode are process-wide singletons that the tests change, so the
 * assembly turns off test parallelisation and the constructor resets them before each test.
 * Expected values follow from the panel's additive mix: with these primaries, full white is 200 +
 * 700 + 100 = 1000.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CA410;
using Common.ImageQuality.CommonData;
using Common.ImageQuality.Enum;
using Common.ImageQuality.Interface;
using Common.Params;
using ImageQualityEngine.Collection;
using Nova.DMLayer.Object.Model;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageQualityEngine.Tests
{
    /// <summary>
    /// The collection engine as the left panel drives it: DispatchHelper creates the collectors, the light
    /// gun measures the stand-in screen, whose panel model each test sets.
    /// </summary>
    public class DispatchHelperTests
    {
        /// <summary>
        /// These are the sRGB primaries. The constructor hands this very instance to the light gun,
        /// so a test that changes its Gamma changes every later reading in that test.
        /// </summary>
        private readonly PanelModel panel = new PanelModel
        {
            Red = new OneColorPoint { X = 0.64, Y = 0.33, Lum = 200 },
            Green = new OneColorPoint { X = 0.30, Y = 0.60, Lum = 700 },
            Blue = new OneColorPoint { X = 0.15, Y = 0.06, Lum = 100 },
        };

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before each one. It sets a fresh
        /// panel with gamma 2.2, a connected light gun with no measuring rate (no sleep per
        /// reading), no pause between items, high-bit gamma off and a local connection.
        /// </summary>
        public DispatchHelperTests()
        {
            LightGunCommon.Instance.Panel = panel;
            LightGunCommon.Instance.CreateLightGun(LightGunEnum.CS150A, null);
            ImageQualityConstConfigValue.Instance.SwitchItemCollectTime = 0;
            ConstFunctionList.Instance.IsMultiModeHighBitGamma = false;
            // Under Local, colour temperature does not get the speed-up collector, as the last
            // speed-up case shows.
            SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode = EquipmentConnectionMode.Local;
        }

        /// <summary>
        /// Holds everything one collection reported. Results and progress arrive through callbacks
        /// that may run on the worker task, hence the locks where these lists are filled and read.
        /// </summary>
        private class Run
        {
            public readonly List<Tuple<ICollectable, object, string>> Results = new List<Tuple<ICollectable, object, string>>();
            public readonly List<ProcessDataModel> Progress = new List<ProcessDataModel>();
            /// <summary>
            /// Holds one entry per initialised type: the type, whether it succeeded, and a number
            /// that is 1 in the not-connected case.
            /// </summary>
            public List<Tuple<CollectTypeEnum, bool, int>> Init;
            /// <summary>
            /// The whole-run outcome from StartCollect's completion callback; it stays null until
            /// that callback runs.
            /// </summary>
            public bool? ItemPro;
        }

        /// <summary>
        /// Initialises synchronously at 60, then collects on a worker task, so whileRunning can
        /// pause, continue or stop from the test thread while items run, using a counter over the
        /// progress reports. The 20 s wait fails a hung run instead of blocking.
        /// </summary>
        private static Run Collect(DispatchHelper helper, Action<DispatchHelper, Func<int>> whileRunning = null)
        {
            var run = new Run();
            run.Init = helper.InitCollect(p => { lock (run.Progress) run.Progress.Add(p); }, 60);
            var task = Task.Run(() => helper.StartCollect((c, r, m) => { lock (run.Results) run.Results.Add(Tuple.Create(c, r, m)); }, ok => run.ItemPro = ok));
            whileRunning?.Invoke(helper, () => { lock (run.Progress) return run.Progress.Count; });
            Assert.True(task.Wait(20000));
            return run;
        }

        /// <summary>
        /// Asserts that each type is accepted, so a refused type fails the test here rather than
        /// showing up later as a missing result.
        /// </summary>
        private static DispatchHelper Create(List<Tuple<CollectTypeEnum, bool>> speedUp, params CollectTypeEnum[] types)
        {
            var helper = new DispatchHelper(speedUp);
            foreach (var type in types)
                Assert.True(helper.CreateCollect(type));
            return helper;
        }

        [Fact]
        public void Collection_of_gamut_and_brightness_reports_what_the_screen_shows_in_index_order()
        {
            var run = Collect(Create(null, CollectTypeEnum.Brightness, CollectTypeEnum.XY));

            Assert.True(run.ItemPro);
            // XY is reported as ColorGamut and comes first, although Brightness was created first.
            Assert.Equal(new[] { CollectTypeEnum.ColorGamut, CollectTypeEnum.Brightness }, run.Results.Select(r => r.Item1.CollectTypeEnum).ToArray());
            var gamut = (LEDColorGamutInfo)run.Results[0].Item2;
            Assert.Equal("采集", run.Results[0].Item3);
            // The measured primaries equal the panel's primaries: red x 0.64, green y 0.60, blue
            // luminance 100.
            Assert.Equal(0.64, gamut.LEDColorGamnut.RedPoint.X, 4);
            Assert.Equal(0.60, gamut.LEDColorGamnut.GreenPoint.Y, 4);
            Assert.Equal(100, gamut.LEDColorGamnut.BluePoint.Lum, 4);
            // White is all three primaries at 255: 200 + 700 + 100 = 1000.
            Assert.Equal(1000, gamut.LEDColorGamnut.WhitePoint.Lum, 4);
            // The target gamut's red x matches the measured one.
            Assert.Equal(gamut.LEDColorGamnut.RedPoint.X, gamut.TargetColorGamnut.RedPoint.X);
            var bright = (LEDBrightInfo)run.Results[1].Item2;
            // Before correction, brightness is the full-white 1000; after correction it is lower
            // but at least 500.
            Assert.Equal(1000, bright.BeforeCorrectBrightness, 4);
            Assert.InRange(bright.AfterCorrectBrightness, 500, 999.9);
            Assert.Contains(run.Progress, p => p.CollectType == CollectTypeEnum.Brightness && p.Progress == 100);
        }

        [Fact]
        public void Speed_up_colour_temperature_runs_only_on_P806_connections_with_a_true_or_absent_entry()
        {
            // Each case gives the connection mode, the speed-up list and whether the speed-up
            // collector is expected. P806 with no list, and P806Ex5K with ColourTemperature true,
            // use it. A ColorTemp false entry, a list holding only Brightness, or a local
            // connection do not.
            var cases = new[]
            {
                Tuple.Create(EquipmentConnectionMode.P806, (List<Tuple<CollectTypeEnum, bool>>)null, true),
                Tuple.Create(EquipmentConnectionMode.P806Ex5K, new List<Tuple<CollectTypeEnum, bool>> { Tuple.Create(CollectTypeEnum.ColourTemperature, true) }, true),
                Tuple.Create(EquipmentConnectionMode.P806, new List<Tuple<CollectTypeEnum, bool>> { Tuple.Create(CollectTypeEnum.ColorTemp, false) }, false),
                Tuple.Create(EquipmentConnectionMode.P806, new List<Tuple<CollectTypeEnum, bool>> { Tuple.Create(CollectTypeEnum.Brightness, true) }, false),
                Tuple.Create(EquipmentConnectionMode.Local, (List<Tuple<CollectTypeEnum, bool>>)null, false),
            };
            foreach (var c in cases)
            {
                // The constructor ran only once for all cases, so each case sets its own mode.
                SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode = c.Item1;
                var run = Collect(Create(c.Item2, CollectTypeEnum.ColourTemperature));
                Assert.Equal(c.Item3, run.Results.Single().Item1 is ColorTempretureCollect_SpeedUp);
            }
        }

        [Fact]
        public void Plain_colour_temperature_corrects_towards_the_white_that_speed_up_reaches_in_one_shot()
        {
            // Changing gamma from 2.2 to 2.6 on the shared panel changes the screen's response at
            // every level the routines set; the test relies on this to tell the two results apart.
            panel.Gamma = 2.6;
            var plain = (MeasureInfo)Collect(Create(null, CollectTypeEnum.ColourTemperature)).Results.Single().Item2;
            // P806 with no speed-up list selects the speed-up collector, as in the previous test.
            SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode = EquipmentConnectionMode.P806;
            var fast = (MeasureInfo)Collect(Create(null, CollectTypeEnum.ColourTemperature)).Results.Single().Item2;

            // The distance is |x − 0.3127| + |y − 0.329| from the D65 white. The plain routine
            // lands within 0.002 of it; speed-up stays outside.
            Assert.InRange(Math.Abs(plain.X - 0.3127) + Math.Abs(plain.Y - 0.329), 0, 0.002);
            Assert.True(Math.Abs(fast.X - 0.3127) + Math.Abs(fast.Y - 0.329) > 0.002);
        }

        [Fact]
        public void Gray_uses_the_advanced_routine_under_multi_mode_high_bit_gamma()
        {
            var plain = Collect(Create(null, CollectTypeEnum.GrayInfo)).Results.Single();
            ConstFunctionList.Instance.IsMultiModeHighBitGamma = true;
            var advanced = Collect(Create(null, CollectTypeEnum.GrayInfo)).Results.Single();

            Assert.IsNotType<GrayCollect_Advance>(plain.Item1);
            Assert.IsType<GrayCollect_Advance>(advanced.Item1);
            var gray = (LEDFineGrayInfo)advanced.Item2;
            // There is one red reading for each gray level.
            Assert.Equal(gray.GrayLevels.Length, gray.RMeasure.Count);
            // The top level reads red's full luminance, 200.
            Assert.Equal(200, gray.RMeasure.Last(), 4);
            // At level 128 the panel emits 200 × (128/255)^2.2 ≈ 43.9.
            Assert.Equal(200 * Math.Pow(128 / 255.0, 2.2), gray.RMeasure[gray.GrayLevels.ToList().IndexOf(128)], 4);
        }

        [Fact]
        public void Dependencies_are_initialised_once_and_colour_temperature_aims_at_the_over_white()
        {
            var helper = new DispatchHelper();
            helper.CreateCollect(CollectTypeEnum.GrayInfo);
            helper.CreateCollect(CollectTypeEnum.ColourTemperature);
            // The overwrite carries the white (0.30, 0.32) that colour temperature aims at.
            helper.CreateCollect(CollectTypeEnum.ColourTemperatureOverwrite, 0.30, 0.32);
            var run = Collect(helper);

            // Three items were created, yet initialisation reports only Gray and ColorTemp, each
            // once and each successful.
            Assert.Equal(new[] { CollectTypeEnum.Gray, CollectTypeEnum.ColorTemp }, run.Init.Select(i => i.Item1).ToArray());
            Assert.All(run.Init, i => Assert.True(i.Item2));
            // Colour temperature runs before gray, although gray was created first.
            Assert.Equal(new[] { CollectTypeEnum.ColorTemp, CollectTypeEnum.Gray }, run.Results.Select(r => r.Item1.CollectTypeEnum).ToArray());
            var white = (MeasureInfo)run.Results[0].Item2;
            // The white it reaches is within two decimals of the overwrite target.
            Assert.Equal(0.30, white.X, 2);
            Assert.Equal(0.32, white.Y, 2);
            var gray = (LEDFineGrayInfo)run.Results[1].Item2;
            Assert.True(gray.RMeasure.Last() < 200, "gray is measured at the levels colour temperature reached");
        }

        [Fact]
        public void Initialisation_fails_without_a_connected_light_gun()
        {
            // This leaves the light gun unconnected; the next test's constructor creates a new
            // one.
            LightGunCommon.Instance.CloseightGun(LightGunEnum.CS150A, null);
            var helper = Create(null, CollectTypeEnum.XY);

            var init = helper.InitCollect(null, 60);

            // There is a single entry: ColorGamut failed, with 1 as the third value.
            Assert.Equal(Tuple.Create(CollectTypeEnum.ColorGamut, false, 1), init.Single());
        }

        [Fact]
        public void A_failed_item_stops_the_items_after_it_and_reports_false()
        {
            var helper = new DispatchHelper();
            helper.CreateCollect(CollectTypeEnum.XY);
            helper.CreateCollect(CollectTypeEnum.GrayInfo);
            helper.CreateCollect(CollectTypeEnum.ColourTemperature);
            // (0.8, 0.1) lies outside the triangle of the panel's primaries, whose largest x is
            // 0.64. No additive mix can reach it, so colour temperature cannot succeed.
            helper.CreateCollect(CollectTypeEnum.ColourTemperatureOverwrite, 0.8, 0.1);
            var run = Collect(helper);

            Assert.False(run.ItemPro);
            // Gamut, created first, still reports. Gray never runs after colour temperature fails,
            // so only two results arrive.
            Assert.Equal(new[] { CollectTypeEnum.ColorGamut, CollectTypeEnum.ColorTemp }, run.Results.Select(r => r.Item1.CollectTypeEnum).ToArray());
            // The failed item reports a null value and the Fail state.
            Assert.Null(run.Results[1].Item2);
            Assert.Equal(CollectStateEnum.Fail, run.Results[1].Item1.CollectState);
        }

        [Fact]
        public void An_exception_while_dispatching_is_reported_as_false()
        {
            // Sets a negative pause between items; the test expects it to end dispatching with an
            // exception after the first item reports.
            ImageQualityConstConfigValue.Instance.SwitchItemCollectTime = -2;
            try
            {
                var run = Collect(Create(null, CollectTypeEnum.XY, CollectTypeEnum.Brightness));
                Assert.False(run.ItemPro);
                Assert.Single(run.Results);
            }
            finally
            {
                // The config singleton outlives the test, so the value is restored even when an
                // assertion throws.
                ImageQualityConstConfigValue.Instance.SwitchItemCollectTime = 0;
            }
        }

        [Fact]
        public void Pause_holds_the_measuring_continue_resumes_it_and_stop_ends_it_as_stopped()
        {
            // Selects advanced gray, which takes one reading per level, so there are many readings
            // to pause between.
            ConstFunctionList.Instance.IsMultiModeHighBitGamma = true;
            // At 100 Hz each reading sleeps 1000 / 100 = 10 ms, so the run lasts long enough to
            // pause while progress keeps arriving.
            LightGunCommon.Instance.SwitchHz(100);
            var run = Collect(Create(null, CollectTypeEnum.GrayInfo, CollectTypeEnum.XY), (helper, Count) =>
            {
                Thread.Sleep(500);
                Assert.True(helper.SetCollectStatus(CollectStatus.Pause));
                // Waits so that a reading already under way can report before the count is taken.
                Thread.Sleep(200);
                int paused = Count();
                Thread.Sleep(300);
                // No progress arrives during 300 ms of pause.
                Assert.InRange(Count() - paused, 0, 0);
                helper.SetCollectStatus(CollectStatus.Continue);
                Thread.Sleep(200);
                // Progress resumes after Continue.
                Assert.True(Count() > paused);
                helper.SetCollectStatus(CollectStatus.Stop);
            });

            Assert.False(run.ItemPro);
            // Both items report, and the second ends in the Stopped state.
            Assert.Equal(2, run.Results.Count);
            Assert.Equal(CollectStateEnum.Stopped, run.Results[1].Item1.CollectState);
            // Stop is accepted even by a helper with nothing running.
            Assert.True(new DispatchHelper().SetCollectStatus(CollectStatus.Stop));
        }

        [Fact]
        public void An_unknown_collect_type_is_refused()
        {
            var helper = new DispatchHelper();

            // 99 is not one of the enum's named values, so it is refused, and initialisation then
            // has nothing to report.
            Assert.False(helper.CreateCollect((CollectTypeEnum)99));
            Assert.Empty(helper.InitCollect(null, 60));
        }
    }
}
