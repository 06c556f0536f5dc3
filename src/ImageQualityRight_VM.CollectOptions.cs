/*
 * Holds the right panel's collection choices: the target white point, the mutually exclusive
 * collection mode, which items to collect, UI flags and the custom gamut list. Every setter raises
 * its own change notification so bindings update. Custom gamuts use keys from 10 upward in
 * ColourGamut_ItemSource; editing opens a four-row manual grid built from a copy, and the next
 * OpColorCustom(null) call saves that copy back as a custom entry and selects it. Deleting
 * renumbers the custom entries that remain.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Commom.Helper;
using Common.ImageQuality.CommonData;
using Common.Public.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace ImageQualityEngine.MVVM
{
    /// <summary>
    /// 图像品质_右边界面ViewModel：采集选项、目标白点、编辑状态与个性化定制色域
    /// </summary>
    public partial class ImageQualityRight_VM : ViewModelBase
    {
        /// <summary>
        /// 正在手动编辑的自定义色域Key，新建时为空
        /// </summary>
        private int? editColorKey;

        #region 目标白点

        /// <summary>
        /// Target white x; it is handed to the white-point override item when collecting.
        /// </summary>
        public double X
        {
            get { return x; }
            set
            {
                x = value;
                RaisePropertyChanged("X");
            }
        }

        public double Y
        {
            get { return y; }
            set
            {
                y = value;
                RaisePropertyChanged("Y");
            }
        }

        #endregion

        #region 采集方式（自动、手动、高级三者互斥）

        /// <summary>
        /// Setting true clears the other two through their fields, not their setters, so no setter
        /// calls back into another, and raises their notifications here; setting false clears only
        /// this one, so all three can be off.
        /// </summary>
        public bool IsAutoSelect
        {
            get { return isAutoSelect; }
            set
            {
                isAutoSelect = value;
                if (value)
                {
                    isManualSelect = false;
                    isAdvanceSelect = false;
                    RaisePropertyChanged("IsManualSelect");
                    RaisePropertyChanged("IsAdvanceSelect");
                }
                RaisePropertyChanged("IsAutoSelect");
            }
        }

        /// <summary>
        /// Same exclusion rule as IsAutoSelect.
        /// </summary>
        public bool IsManualSelect
        {
            get { return isManualSelect; }
            set
            {
                isManualSelect = value;
                if (value)
                {
                    isAutoSelect = false;
                    isAdvanceSelect = false;
                    RaisePropertyChanged("IsAutoSelect");
                    RaisePropertyChanged("IsAdvanceSelect");
                }
                RaisePropertyChanged("IsManualSelect");
            }
        }

        public bool IsAdvanceSelect
        {
            get { return isAdvanceSelect; }
            set
            {
                isAdvanceSelect = value;
                if (value)
                {
                    isAutoSelect = false;
                    isManualSelect = false;
                    RaisePropertyChanged("IsAutoSelect");
                    RaisePropertyChanged("IsManualSelect");
                }
                RaisePropertyChanged("IsAdvanceSelect");
            }
        }

        #endregion

        #region 采集项

        public bool IsColourGamutSelect
        {
            get { return isColourGamutSelect; }
            set
            {
                isColourGamutSelect = value;
                RaisePropertyChanged("IsColourGamutSelect");
            }
        }

        public bool IsBrightnessSelect
        {
            get { return isBrightnessSelect; }
            set
            {
                isBrightnessSelect = value;
                RaisePropertyChanged("IsBrightnessSelect");
            }
        }

        public bool IsGrayLevelSelect
        {
            get { return isGrayLevelSelect; }
            set
            {
                isGrayLevelSelect = value;
                RaisePropertyChanged("IsGrayLevelSelect");
            }
        }

        public bool IsColorTemperatureSelect
        {
            get { return isColorTemperatureSelect; }
            set
            {
                isColorTemperatureSelect = value;
                RaisePropertyChanged("IsColorTemperatureSelect");
            }
        }

        public bool IsColorTemperatureOverwriteSelect
        {
            get { return isColorTemperatureOverwriteSelect; }
            set
            {
                isColorTemperatureOverwriteSelect = value;
                RaisePropertyChanged("IsColorTemperatureOverwriteSelect");
            }
        }

        /// <summary>
        /// When this is not Visible, SelectAllSubCheckBoxes leaves IsLowGrayMGSelect as it is.
        /// </summary>
        public Visibility IsLowGrayMGVisibility
        {
            get { return isLowGrayMGVisibility; }
            set
            {
                isLowGrayMGVisibility = value;
                RaisePropertyChanged("IsLowGrayMGVisibility");
            }
        }

        public bool IsLowGrayMGSelect
        {
            get { return isLowGrayMGSelect; }
            set
            {
                isLowGrayMGSelect = value;
                RaisePropertyChanged("IsLowGrayMGSelect");
            }
        }

        public bool IsLowGrayMGEnable
        {
            get { return isLowGrayMGEnable; }
            set
            {
                isLowGrayMGEnable = value;
                RaisePropertyChanged("IsLowGrayMGEnable");
            }
        }

        /// <summary>
        /// 选中面板提供的全部采集项；低灰MG仅在可见时选中
        /// </summary>
        public void SelectAllSubCheckBoxes()
        {
            // Each setter runs in turn and raises its own notification.
            IsColourGamutSelect = true;
            IsBrightnessSelect = true;
            IsGrayLevelSelect = true;
            IsColorTemperatureSelect = true;
            IsColorTemperatureOverwriteSelect = true;
            if (IsLowGrayMGVisibility == Visibility.Visible)
            {
                IsLowGrayMGSelect = true;
            }
        }

        #endregion

        #region 界面状态

        /// <summary>
        /// 选中的色域是否为可编辑的自定义色域（Key从10开始）
        /// </summary>
        public bool IsEnbleEdit
        {
            get { return isEnbleEdit; }
            set
            {
                isEnbleEdit = value;
                RaisePropertyChanged("IsEnbleEdit");
            }
        }

        public bool TargetGamutIsOpen
        {
            get { return targetGamutIsOpen; }
            set
            {
                targetGamutIsOpen = value;
                RaisePropertyChanged("TargetGamutIsOpen");
            }
        }

        public bool TargetGamutIsEnable
        {
            get { return targetGamutIsEnable; }
            set
            {
                targetGamutIsEnable = value;
                RaisePropertyChanged("TargetGamutIsEnable");
            }
        }

        public Visibility IsPAMVisibility
        {
            get { return _isPAMVisibility; }
            set
            {
                _isPAMVisibility = value;
                RaisePropertyChanged("IsPAMVisibility");
            }
        }

        public Visibility IsCollectionSpeedUpVisibility
        {
            get { return _isCollectionSpeedUpVisibility; }
            set
            {
                _isCollectionSpeedUpVisibility = value;
                RaisePropertyChanged("IsCollectionSpeedUpVisibility");
            }
        }

        #endregion

        #region 个性化定制色域

        /// <summary>
        /// 编辑选中的自定义色域：打开手动表格，再次执行个性化定制命令时保存
        /// </summary>
        public RelayCommand EditColorcustom
        {
            get
            {
                if (_editcolorcustom == null)
                {
                    _editcolorcustom = new RelayCommand(() =>
                    {
                        // Only custom entries (key 10 or more) can be edited; a built-in gamut or
                        // no selection does nothing.
                        if (SelectColourGamut == null || SelectColourGamut.Key < 10)
                        {
                            return;
                        }
                        // Kept so the later save writes back to this key instead of adding a new
                        // entry.
                        editColorKey = SelectColourGamut.Key;
                        // Clearing the grid makes the following OpColorCustom(null) open it for
                        // this entry rather than save.
                        ColorGamutGridSource_Manual = null;
                        OpColorCustom(null);
                    }, false);
                }
                return _editcolorcustom;
            }
        }

        /// <summary>
        /// 删除选中的自定义色域，其后的自定义色域Key依次前移，使Key与序号一致
        /// </summary>
        public RelayCommand DelColorcustom
        {
            get
            {
                if (_delcolorcustom == null)
                {
                    _delcolorcustom = new RelayCommand(() =>
                    {
                        if (SelectColourGamut == null || SelectColourGamut.Key < 10)
                        {
                            return;
                        }
                        // Removing shifts every later entry down one index.
                        ColourGamut_ItemSource.Remove(SelectColourGamut);
                        // Each entry from list index 10 on gets key and name from its index;
                        // deleting Custom11 from 10, 11, 12 turns Custom12 into Custom11, and its
                        // display name is rebuilt to match.
                        for (int i = 10; i < ColourGamut_ItemSource.Count; i++)
                        {
                            ColourGamut_ItemSource[i].Key = i;
                            ((ColorGamut)ColourGamut_ItemSource[i].Value).Name = "Custom" + i;
                            SetCustomDisplayName(ColourGamut_ItemSource[i]);
                        }
                        // Selects the first entry that has a gamut, which may be a built-in one.
                        SelectColourGamut = ColourGamut_ItemSource.FirstOrDefault(item => item.Value != null);
                    }, false);
                }
                return _delcolorcustom;
            }
        }

        /// <summary>
        /// 个性化定制。keyAndValue 为空时打开手动色域表格（红、绿、蓝、白），表格已打开时把编辑好的色域保存；
        /// 否则把 keyAndValue 的色域加为自定义色域（Key从10开始）。保存的色域随即被选中并下发。
        /// </summary>
        public void OpColorCustom(KeyAndValue keyAndValue)
        {
            if (keyAndValue == null)
            {
                // No grid open: build one and return; grid open: fall through and save it.
                if (ColorGamutGridSource_Manual == null)
                {
                    // When editing, the selected custom gamut is the source; otherwise the
                    // measured LED gamut, or the default gamut when nothing has been measured.
                    var source = editColorKey != null ? (ColorGamut)SelectColourGamut.Value : (LedColorGamutInfo?.LEDColorGamnut ?? _defaultColorGamut);
                    // Copied, so grid edits do not change the source until saved.
                    O_DefaultColorGamut = ExtensionUtils.DeepCopy(source);
                    // Grid rows are red, green, blue, white in this order.
                    var points = new[] { O_DefaultColorGamut.RedPoint, O_DefaultColorGamut.GreenPoint, O_DefaultColorGamut.BluePoint, O_DefaultColorGamut.WhitePoint };
                    var grid = new List<ColorGamutGrid>();
                    foreach (var point in points)
                    {
                        var row = new ColorGamutGrid() { Lum = point.Lum, Cx = point.X, Cy = point.Y };
                        // Each row edit is pushed on through ManualGridChanged.
                        row.PropertyChanged += ManualGridChanged;
                        grid.Add(row);
                    }
                    ColorGamutGridSource_Manual = grid;
                    InitColorGamutGridSource_Manual();
                    return;
                }
                // Key 0 never matches a custom entry, so a new entry is added; an edited key
                // reuses its own entry.
                keyAndValue = new KeyAndValue() { Key = editColorKey ?? 0, Value = O_DefaultColorGamut };
                // Cleared so the next call opens a grid instead of saving again.
                editColorKey = null;
                ColorGamutGridSource_Manual = null;
            }

            // Stored as a copy, so later changes to the source do not alter the entry.
            var gamut = ExtensionUtils.DeepCopy((ColorGamut)keyAndValue.Value);
            // Matches custom keys only, so a built-in key in keyAndValue adds a new custom entry.
            var item = ColourGamut_ItemSource.FirstOrDefault(x => x.Key >= 10 && x.Key == keyAndValue.Key);
            if (item == null)
            {
                // One past the largest key, but at least 10: keys up to 12 give 13, and built-ins
                // up to 5 alone give 10.
                item = new KeyAndValue() { Key = System.Math.Max(10, ColourGamut_ItemSource.Max(x => x.Key) + 1) };
                // Only new entries are renamed; an edited entry keeps the name carried by its
                // copy.
                gamut.Name = "Custom" + item.Key;
                ColourGamut_ItemSource.Add(item);
            }
            item.Value = gamut;
            SetCustomDisplayName(item);
            SelectColourGamut = item;
        }

        /// <summary>
        /// 自定义色域的显示名：名称加覆盖率，如 Custom10(98.76%)
        /// </summary>
        private void SetCustomDisplayName(KeyAndValue item)
        {
            var gamut = (ColorGamut)item.Value;
            item.DispalyName = gamut.Name;
            // Without a measured LED gamut, only the name is shown.
            if (LedColorGamutInfo != null && LedColorGamutInfo.LEDColorGamnut != null)
            {
                var coverage = ColorManagerCoefConvert.GetICCgamutCoverge(new LEDColorGamutInfo() { LEDColorGamnut = LedColorGamutInfo.LEDColorGamnut, TargetColorGamnut = gamut });
                if (coverage != null)
                {
                    // Item2 is read as a fraction: 0.9876 for Custom10 shows as Custom10(98.76%).
                    item.DispalyName = gamut.Name + "(" + (coverage.Item2 * 100).ToString("N2") + "%)";
                }
            }
        }

        private void ManualGridChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on a row are ignored.
            if (e.PropertyName == "Cx" || e.PropertyName == "Cy" || e.PropertyName == "Lum")
            {
                ManualLEDColorGamutReturn((ColorGamutGrid)sender);
            }
        }

        #endregion
    }
}
