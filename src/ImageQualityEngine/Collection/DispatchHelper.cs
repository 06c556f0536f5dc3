/*
 * Builds a list of collection objects from type codes and then drives them. CreateCollect picks
 * one concrete ICollectable per CollectTypeEnum and appends it to the shared Collectables list.
 * InitCollect links and initialises the items and hands out the sample rate and progress callback.
 * StartCollect runs the Collect-type items one at a time in Index order, and SetCollectStatus
 * sends stop, pause or continue to each item. The list is the only state these calls share, so
 * items must be created before InitCollect or StartCollect can see them.
 */
using System;
using Nova.SampleFrameWork.Utilities;
using System.Collections.Generic;
using System.Linq;
using Common.ImageQuality.CommonData;
using Common.ImageQuality.Enum;
using Common.ImageQuality.Interface;
using Common.Log;
using Common.Params;
using Nova.DMLayer.Object.Model;
using SI.ControllerMode.Equipment;
using Singleton;

namespace ImageQualityEngine.Collection
{
    public class DispatchHelper
    {
        /// <summary>
        /// Per-type speed-up switches. This stays null when the constructor receives none, and null
        /// counts as speed-up allowed for ColorTemp.
        /// </summary>
        private List<Tuple<CollectTypeEnum, bool>> _speedUpList;

        /// <summary>
        /// Every collection created so far, in creation order. Nothing here removes items, so
        /// repeated CreateCollect calls keep adding to it.
        /// </summary>
        private List<ICollectable> Collectables;
        
        public DispatchHelper(List<Tuple<CollectTypeEnum, bool>> speedUpList = null)
        {
            Collectables = new List<ICollectable> { };
            
            if (speedUpList != null)
            {
                _speedUpList = speedUpList;
            }
        }

        /// <summary>
        /// Each handled type appends exactly one item and returns true; only a type with no case
        /// returns false. What pars must hold depends on the type.
        /// </summary>
        public bool CreateCollect(CollectTypeEnum collectTypeEnum, params object[] pars)
        {
            switch (collectTypeEnum)
            {
                case CollectTypeEnum.Brightness:
                    {
                        Collectables.Add(new BrightnessCollect());
                        return true;
                    }
                case CollectTypeEnum.ColorTemp:
                    // The speed-up ColorTemp variant needs two things: speed-up must be allowed,
                    // and the selected equipment must be in P806 or P806Ex5K mode. Speed-up is
                    // allowed when there is no list, or when the list's first ColorTemp entry has
                    // Item2 true. A list with no ColorTemp entry yields null, which is not true,
                    // so the plain variant is chosen.
                    if ((_speedUpList == null || _speedUpList.FirstOrDefault(x => x.Item1 == CollectTypeEnum.ColorTemp)?.Item2 == true) && (NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentConnectionMode == SI.ControllerMode.EquipmentConnectionMode.P806 || NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentConnectionMode == SI.ControllerMode.EquipmentConnectionMode.P806Ex5K))
                        Collectables.Add(new ColorTempretureCollect_SpeedUp());

                    else
                        Collectables.Add(new ColorTempretureCollect());

                    return true;

                case CollectTypeEnum.ColorTempAndBrightnessWithOverWhite:
                    {
                        // pars[0] and pars[1] are converted to double as X and Y of the white-over
                        // data. Null pars, fewer than two entries or non-numeric values throw
                        // here.
                        Collectables.Add(new ColorTempOverwriteCollection()
                        {
                            WhiteOverData = new MeasureInfo { X = Convert.ToDouble(pars[0]), Y = Convert.ToDouble(pars[1]) }
                        });
                        return true;
                    }
                case CollectTypeEnum.ColorGamut:
                    {
                        var colorGamutCollect = new ColorGamutCollect();
                        // pars is optional here. The as cast yields null when the first element is
                        // not a ColorGamut, and that null is still written into the gamut field.
                        if (pars != null && pars.Length > 0)
                        {
                            colorGamutCollect._colorGamutInfo.LEDColorGamnut = pars[0] as ColorGamut;
                        }
                        Collectables.Add(colorGamutCollect);
                        return true;
                    }

                case CollectTypeEnum.Gray:
                    {
                        // A global flag picks the gray strategy, and each branch logs which one it
                        // used.
                        if (ConstFunctionList.Instance.IsMultiModeHighBitGamma)
                        {
                            Collectables.Add(new GrayCollect_Advance());
                            LogHelper.WriteLog(new MsgInfo() { Content = "TBS采集策略", FileNamePath = PathEnum.PATH1, ErrLevel = ErrLevel.ALL });
                        }
                        else
                        {
                            Collectables.Add(new GrayCollect());
                            LogHelper.WriteLog(new MsgInfo() { Content = $"默认采集策略,是否开启加速：{ImageQualityConstConfigValue.Instance.IsSpeedUp}", FileNamePath = PathEnum.PATH1, ErrLevel = ErrLevel.ALL });
                        }
                        return true;
                    }
                case CollectTypeEnum.MG:
                    {
                        Collectables.Add(new MGCollect());
                        LogHelper.WriteLog(new MsgInfo() { Content = "TBS5367低灰（MG）标定", FileNamePath = PathEnum.PATH1, ErrLevel = ErrLevel.ALL });
                        return true;

                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// This always returns true, even when the list is empty. Stop skips items already stopped,
        /// Pause and Continue go to every item, and any other status does nothing.
        /// </summary>
        public bool SetCollectStatus(CollectStatus collectStatus)
        {
            if (Collectables != null && Collectables.Count > 0)
            {
                foreach (var collectable in Collectables)
                {
                    if (collectStatus == CollectStatus.Stop)
                    {
                        if (collectable.CollectStatus != CollectStatus.Stop)
                        {
                            collectable.StopCollect();
                        }
                    }
                    else if (collectStatus == CollectStatus.Pause)
                    {
                        collectable.PauseCollect();
                    }
                    else if (collectStatus == CollectStatus.Continue)
                    {
                        collectable.ContinuedCollect();
                    }
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Starts are asynchronous, so after each start the loop polls isAllow every 100 ms until a
        /// completion handler sets it. It then waits SwitchItemCollectTime before starting the next
        /// item.
        /// </summary>
        public void StartCollect(Action<ICollectable, object, string> action, Action<bool> itemPro,bool isAutoCollect=true)
        {
            var collections = Collectables.Where(x => x.ProcessTypeEnum == ProcessType.Collect)
                .OrderBy(x => x.Index);
            var res = true;
            var isAllow = false;
            try
            {
                foreach (var item in collections)
                {
                    // A non-Success result from an earlier item stops the remaining items from
                    // starting.
                    if (!res)
                    {
                        break;
                    }

                    // action is reassigned to the combined delegate, so each later item receives
                    // every earlier handler as well. When it calls back, each handler rechecks the
                    // CollectState of the item it captured.
                    action += (a, b, c) =>
                    {
                        if (item.CollectState != CollectStateEnum.Success)
                        {
                            res = false;
                        }
                        isAllow = true;
                    };
                    item.CollectStatus = CollectStatus.Start;
                    item.StartCollectAsync(action, isAutoCollect);
                    // There is no timeout: this wait ends only when a handler sets isAllow.
                    while (!isAllow)
                    {
                        ThreadUtils.Delay(100);
                    }
                    // This reset makes the next item's wait start blocked.
                    isAllow = false;

                    ThreadUtils.Delay(ImageQualityConstConfigValue.Instance.SwitchItemCollectTime);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the run as a failure, and itemPro is still called once
                // afterwards.
                res = false;
                isAllow = false;
                LogHelper.WriteLog(nameof(DispatchHelper) + "." + nameof(StartCollect), ex, ErrLevel.ERROR, PathEnum.PATH1);
            }
            // itemPro gets true only if no handler saw a non-Success state and nothing threw. With
            // no Collect items it gets true.
            itemPro?.Invoke(res);
        }
        /// <summary>
        /// Returns one (type, result, code) tuple per init performed. Gray is initialised with
        /// ColorTemp, and ColorTemp with the over-white item, only when those items exist in the
        /// whole list. These paired inits run before the loop, which then initialises only Collect
        /// items whose IsInit is still false.
        /// </summary>
        public List<Tuple<CollectTypeEnum, bool, int>> InitCollect(Action<ProcessDataModel> CollectProgress, float collectHz)
        {
            var initList = new List<Tuple<CollectTypeEnum, bool, int>> { };

            var collections = Collectables.Where(x => x.ProcessTypeEnum == ProcessType.Collect)
                .OrderBy(x => x.Index);

            var gray = Collectables.FirstOrDefault(x => x.CollectTypeEnum == CollectTypeEnum.Gray);
            if (gray != null)
            {
                var colorTemp = Collectables.FirstOrDefault(x => x.CollectTypeEnum == CollectTypeEnum.ColorTemp);
                if (colorTemp != null)
                {
                    var initRes = gray.InitCollect(colorTemp);
                    initList.Add(new Tuple<CollectTypeEnum, bool, int>(gray.CollectTypeEnum, initRes.Item1, initRes.Item2));

                    var overWhite = Collectables.FirstOrDefault(x => x.CollectTypeEnum == CollectTypeEnum.ColorTempAndBrightnessWithOverWhite);
                    if (overWhite != null)
                    {
                        var resTemp = colorTemp.InitCollect(overWhite);
                        initList.Add(new Tuple<CollectTypeEnum, bool, int>(colorTemp.CollectTypeEnum, resTemp.Item1, resTemp.Item2));
                    }
                }
            }

            foreach (var item in collections)
            {
                if (!item.IsInit)
                {
                    var init = item.InitCollect();
                    initList.Add(new Tuple<CollectTypeEnum, bool, int>(item.CollectTypeEnum, init.Item1, init.Item2));
                }
                // The sample rate is set on every Collect item, whether or not it was initialised
                // just now.
                item.CollectHz = collectHz;
            }

            // The progress callback goes to every item, including those whose ProcessTypeEnum is
            // not Collect.
            Collectables.ForEach(x =>
            {
                x.CollectProgress = CollectProgress;
            });
            return initList;
        }
    }
}
