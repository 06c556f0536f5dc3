/*
 * View-model state for the right-hand image quality panel: bit width, bit depth and per-channel
 * grayscale values bound to the view, plus hooks that write switch states and fine-gray data into
 * the shared imageEngineCollectInfo. Bit depth is held both as display text and as a number, and
 * each setter keeps the other form in step. Dispose removes the static language-switch
 * subscription, and the finalizer runs the same path.
 */
using ChipCommon.Interfaces;
using ChipCommon.Model;
using Commom.Helper.Global;
using Common.ImageQuality.CommonData;
using Common.Params;
using Common.Public.Models;
using CommonInfo;
using GalaSoft.MvvmLight;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.ScanBoard;
using Nova.FourthGenProtocolLib;
using Nova.SampleFrameWork.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace ImageQualityEngine.MVVM
{
    public partial class ImageQualityRight_VM : ViewModelBase, IDisposable
    {
        ImageEngineCollectInfo imageEngineCollectInfo;
        #region IDisposable Support
        /// <summary>
        /// Set once cleanup has run, so repeated Dispose calls do nothing.
        /// </summary>
        private bool disposedValue = false; // 要检测冗余调用

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }
                // Runs whether or not disposing is true. The static SwitchLanguage event would
                // otherwise keep a reference to this instance, and UpdateSwitchLanguage could
                // still be called after the view is gone.
                Common.Params.ConstValue.SwitchLanguage -= UpdateSwitchLanguage;
                disposedValue = true;
            }
        }
        ~ImageQualityRight_VM()
        {
            // Passes false so the cleanup runs from the finalizer thread without touching other
            // managed objects. Only the static event detach happens here.
            Dispose(false);
        }
        #endregion
        #region 位宽
        ObservableCollection<int> bitWideItemSource;
        /// <summary>
        /// ----bind----
        /// 位宽ItemSource
        /// </summary>
        public ObservableCollection<int> BitWideItemSource
        {
            get { return bitWideItemSource; }
            set
            {
                bitWideItemSource = value;
                RaisePropertyChanged("BitWideItemSource");
            }
        }

        int selectBitWide;
        /// <summary>
        /// ----bind----
        /// 选中的Wide
        /// </summary>
        public int SelectBitWide
        {
            get { return selectBitWide; }
            set
            {
                selectBitWide = value;
                RaisePropertyChanged("SelectBitWide");
            }
        }
        #endregion

        #region 位深
        ObservableCollection<string> bitDepthItemSource;
        /// <summary>
        /// ----bind----
        /// 灰阶深度ItemSource
        /// </summary>
        public ObservableCollection<string> BitDepthItemSource
        {
            get { return bitDepthItemSource; }
            set
            {
                bitDepthItemSource = value;
            }
        }

        string selectBitDepthItem;
        /// <summary>
        /// ----bind----
        /// 选中的位深
        /// </summary>
        public string SelectBitDepthItem
        {
            get { return selectBitDepthItem; }
            set
            {
                selectBitDepthItem = value;
                // Derives the numeric depth by stripping the "bit" suffix and parsing. For
                // example, "16bit" becomes 16. The backing field is written directly, so the
                // SelectBitDepth setter does not run again and the two setters do not call each
                // other.
                selectBitDepth = int.Parse(selectBitDepthItem.Replace("bit", ""));
                RaisePropertyChanged("SelectBitDepthItem");
                // Raised as well because the numeric value changed along with the text.
                RaisePropertyChanged("SelectBitDepth");
            }
        }

        int selectBitDepth;
        /// <summary>
        /// ----bind----
        /// 选中的位深
        /// </summary>
        public int SelectBitDepth
        {
            get { return selectBitDepth; }
            set
            {
                selectBitDepth = value;
                // Finds the display item by prefix. For example, a value of 16 picks the first
                // item beginning with "16". If no item matches, the text becomes null while the
                // number keeps the value.
                selectBitDepthItem = BitDepthItemSource.FirstOrDefault(f => f.StartsWith(value.ToString()));
                RaisePropertyChanged("SelectBitDepth");
                RaisePropertyChanged("SelectBitDepthItem");
            }
        }
        #endregion

        #region 灰阶源码
        bool isCheckStartGrayLevel;
        public bool IsCheckStartGrayLevel
        {
            get { return isCheckStartGrayLevel; }
            set { isCheckStartGrayLevel = value; }
        }

        ObservableCollection<int> grayLevelItemSource;
        /// <summary>
        /// 单色灰阶源码
        /// </summary>
        public ObservableCollection<int> GrayLevelItemSource
        {
            get { return grayLevelItemSource; }
            set { grayLevelItemSource = value; }
        }

        int selectGrayLevelR;
        /// <summary>
        /// 选中的灰阶源码
        /// </summary>
        public int SelectGrayLevelR
        {
            get { return selectGrayLevelR; }
            set
            {
                selectGrayLevelR = value;
                RaisePropertyChanged("SelectGrayLevelR");
            }
        }
        int selectGrayLevelG;
        /// <summary>
        /// 选中的灰阶源码
        /// </summary>
        public int SelectGrayLevelG
        {
            get { return selectGrayLevelG; }
            set
            {
                selectGrayLevelG = value;
                RaisePropertyChanged("SelectGrayLevelG");
            }
        }
        int selectGrayLevelB;
        /// <summary>
        /// 选中的灰阶源码
        /// </summary>
        public int SelectGrayLevelB
        {
            get { return selectGrayLevelB; }
            set
            {
                selectGrayLevelB = value;
                RaisePropertyChanged("SelectGrayLevelB");
            }
        }
        #endregion



        /// <summary>
        /// 是否显示有效调试项
        /// </summary>
        public bool EffectiveDebugVisible
        {
            get
            {
                // Only when the new 22-bit support flag is off does this check the receiver card's
                // INI function list. It looks for an enabled entry with that byte code (matched in
                // lowercase) and bit 7. Any null along the chain gives null.
                var state = !ConstFunctionList.Instance.IsSupportNew22bit
                            ? CommonConstValue.Instance.ReceiverCardInstance
                                      ?.Program
                                      ?.IniInfo
                                      ?.functions
                                      ?.FirstOrDefault(f => f.Byte?.ToLower() == "0x0200022d" && f.Bit == 7 && f.Enable)
                            : null;
                // Visible either when new 22-bit support is on, or when the INI entry was found.
                return ConstFunctionList.Instance.IsSupportNew22bit || state != null;

            }
        }
        /// <summary>
        /// 设置开关状态
        /// </summary>
        /// <param name="switch22bit"></param>
        /// <param name="switchFineGray"></param>
        public void SetSwitches(bool switch22bit, bool switchFineGray)
        {
            // Does nothing until both the collect info and its config exist, so neither switch is
            // ever set half way.
            if (imageEngineCollectInfo?.ImageQualityConfig == null)
            {
                return;
            }
            imageEngineCollectInfo.ImageQualityConfig.IsO22bit = switch22bit;
            imageEngineCollectInfo.ImageQualityConfig.IsOGrayscale = switchFineGray;

        }

        public void ImportFineGrayInfo(LEDFineGrayInfo lEDFineGray)
        {
            // Returns without effect when no collect info is present, and the fine-gray data is
            // then dropped.
            if (imageEngineCollectInfo == null)
            {
                return;
            }
            imageEngineCollectInfo.FineGrayInfo = lEDFineGray;
        }
    }
}
