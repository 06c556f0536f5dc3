/*
 * Provides the shared run loop for one measurement item: a subclass supplies Collect and its
 * measurement count, and calls Measure for each colour it shows. StartCollectAsync runs Collect on
 * a pool thread, maps a normal return, a cancellation and any other exception to Success, Stopped
 * and Fail, and calls the callback once at the end. Pause, continue and stop work through a shared
 * gate event and a stop flag that Measure checks before each reading, so they take effect between
 * readings and not during one. The dependency overload of InitCollect stores the item whose result
 * a subclass's Collect may read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CA410;
using Common.ImageQuality.CommonData;
using Common.ImageQuality.Enum;
using Common.ImageQuality.Interface;
using Common.Log;
using ImageQuality;
using Nova.DMLayer.Object.Model;

namespace ImageQualityEngine.Collection
{
    /// <summary>
    /// 采集项的公共部分：初始化、异步采集、暂停/继续/停止、进度上报，结束时回调一次结果
    /// </summary>
    public abstract class CollectBase : ICollectable
    {
        /// <summary>
        /// Set means measuring may go on; PauseCollect resets it so the next Measure blocks, and
        /// ContinuedCollect or StopCollect sets it again to release that Measure.
        /// </summary>
        private readonly ManualResetEventSlim running = new ManualResetEventSlim(true);
        /// <summary>
        /// Volatile because StopCollect writes it on the caller's thread while Measure reads it on
        /// the collecting thread.
        /// </summary>
        private volatile bool stopped;
        /// <summary>
        /// Readings taken so far, compared with MeasureCount for progress; 2 of 4 readings gives
        /// 50.
        /// </summary>
        private int measured;

        public abstract int Index { get; }
        public virtual ProcessType ProcessTypeEnum => ProcessType.Collect;
        public abstract CollectTypeEnum CollectTypeEnum { get; }
        public CollectStatus CollectStatus { get; set; }
        public CollectStateEnum CollectState { get; protected set; }
        public bool IsInit { get; protected set; }
        public float CollectHz { get; set; }
        public Action<ProcessDataModel> CollectProgress { get; set; }

        /// <summary>
        /// 依赖的采集项（灰阶依赖色温，色温依赖白点覆盖）
        /// </summary>
        protected ICollectable Dependency { get; private set; }

        /// <summary>
        /// 本项一共测量的次数，用于计算进度
        /// </summary>
        protected abstract int MeasureCount { get; }

        /// <summary>
        /// 光枪已连接时初始化成功；失败码1表示光枪未连接
        /// </summary>
        public virtual Tuple<bool, int> InitCollect()
        {
            // A missing command, or one that is not ILingtGunable, counts as not connected and
            // gives (false, 1).
            var lightGun = LightGunCommon.Instance.LightGunCommand as ILingtGunable;
            IsInit = lightGun != null && lightGun.IsConnected;
            return new Tuple<bool, int>(IsInit, IsInit ? 0 : 1);
        }

        public Tuple<bool, int> InitCollect(ICollectable dependency)
        {
            Dependency = dependency;
            return InitCollect();
        }

        /// <summary>
        /// 在后台采集，结束后（成功、失败或停止）以本项、结果（失败为null）和消息回调一次
        /// </summary>
        public void StartCollectAsync(Action<ICollectable, object, string> action, bool isAutoCollect)
        {
            // Set before the task starts, so the state already reads Collecting when this method
            // returns.
            CollectState = CollectStateEnum.Collecting;
            Task.Run(() =>
            {
                object result = null;
                try
                {
                    result = Collect(isAutoCollect);
                    CollectState = CollectStateEnum.Success;
                }
                catch (OperationCanceledException)
                {
                    // Thrown by Measure after StopCollect; it is not logged, and result stays
                    // null.
                    CollectState = CollectStateEnum.Stopped;
                }
                catch (Exception ex)
                {
                    CollectState = CollectStateEnum.Fail;
                    LogHelper.WriteLog(GetType().Name + ".StartCollectAsync", ex, ErrLevel.ERROR, PathEnum.PATH1);
                }
                CollectStatus = CollectStatus.Stop;
                // Runs on the pool thread, so a UI caller has to marshal its work itself.
                action?.Invoke(this, result, "采集");
            });
        }

        public void StopCollect()
        {
            // The flag is set before the gate opens, so a Measure that was paused wakes, sees the
            // stop and throws instead of measuring.
            stopped = true;
            CollectStatus = CollectStatus.Stop;
            running.Set();
        }

        public void PauseCollect()
        {
            CollectStatus = CollectStatus.Pause;
            running.Reset();
        }

        public void ContinuedCollect()
        {
            CollectStatus = CollectStatus.Continue;
            running.Set();
        }

        /// <summary>
        /// 采集并返回结果
        /// </summary>
        protected abstract object Collect(bool isAutoCollect);

        /// <summary>
        /// 屏幕显示该颜色后用光枪测量；暂停时等待继续，停止时结束采集
        /// </summary>
        protected MeasureInfo Measure(byte r, byte g, byte b)
        {
            // Blocks here while paused; a stop gets past this point because StopCollect sets the
            // gate.
            running.Wait();
            if (stopped)
            {
                throw new OperationCanceledException();
            }
            ImageQualityCommon.Instance.ImageQualityCommand.ShowTestColor(r, g, b);
            var result = ((ILingtGunable)LightGunCommon.Instance.LightGunCommand).Measure();
            measured++;
            // Integer percent, capped at 100 in case more readings are taken than MeasureCount; 7
            // readings of 8 gives 87.
            CollectProgress?.Invoke(new ProcessDataModel() { CollectType = CollectTypeEnum, Progress = Math.Min(100, measured * 100 / MeasureCount), Message = $"{CollectTypeEnum} {r},{g},{b}" });
            return result;
        }

        /// <summary>
        /// 测量红、绿、蓝满级，得到三基色
        /// </summary>
        protected ColorGamut MeasurePrimaries()
        {
            // The initializer measures red, then green, then blue, one reading each, so three
            // readings count toward progress.
            return new ColorGamut()
            {
                RedPoint = ToPoint(Measure(255, 0, 0)),
                GreenPoint = ToPoint(Measure(0, 255, 0)),
                BluePoint = ToPoint(Measure(0, 0, 255)),
            };
        }

        protected static OneColorPoint ToPoint(MeasureInfo info)
        {
            return new OneColorPoint() { X = info.X, Y = info.Y, Lum = info.Lum };
        }
    }
}
