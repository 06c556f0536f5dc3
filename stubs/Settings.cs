// Stand-in for the maker's settings and receiver-card model (Common.Params, Nova.DMLayer.Object,
// ChipCommon): plain settable singletons and one in-memory receiver card with its chips.
using System;
using System.Collections.Generic;
using ChipCommon.Enums;
using ChipCommon.Interfaces;
using ChipCommon.Model;
using Common.ImageQuality.CommonData;

namespace Common.Params
{
    public class ConstValue
    {
        public static ConstValue Instance { get; } = new ConstValue();
        /// <summary>Raised by the host after the user switches language.</summary>
        public static event Action SwitchLanguage;
        public static void RaiseSwitchLanguage() => SwitchLanguage?.Invoke();
        /// <summary>The stand-in program is the cabinet tool, so PAM and low-gray MG can show.</summary>
        public bool IsCabinetTool { get; set; } = true;
        public bool IsEditing { get; set; }
    }

    public class ConstFunctionList
    {
        public static ConstFunctionList Instance { get; } = new ConstFunctionList();
        public bool IsBrightnessSuperDrive { get; set; }
        public bool IsMultiModeHighBitGamma { get; set; }
        public bool IsSupport18BitV2 { get; set; }
        public bool IsSupportNew22bit { get; set; } = true;
    }

    public class ImageQualityConstConfigValue
    {
        public static ImageQualityConstConfigValue Instance { get; } = new ImageQualityConstConfigValue();
        public bool IsSpeedUp { get; set; }
        /// <summary>Pause between two collect items, in milliseconds.</summary>
        public int SwitchItemCollectTime { get; set; } = 500;
    }
}

namespace ChipCommon.Enums
{
    public enum TransferState { Save, Load }
    public enum FreVerionEnum { First, Second }
}

namespace ChipCommon.Model
{
    public class FrequencyDefault
    {
        public float FixedValue { get; set; }
        public float RangeValueMax { get; set; }
    }

    public class ChipPlugin
    {
        public FreVerionEnum VsFreqVersion { get; set; }
    }
}

namespace ChipCommon.Interfaces
{
    public interface IChipCommon
    {
        string ModeName { get; }
        int SelectIndex { get; set; }
        List<FrequencyDefault> FrequencyDefaults { get; }
        ChipPlugin ChipPlugin { get; }
        void InitParam(TransferState state);
    }
}

namespace ChipCommon
{
    /// <summary>A chip mode of the stand-in card: its name, its frequencies and the selected one.</summary>
    public class Chip : IChipCommon
    {
        public string ModeName { get; set; }
        public int SelectIndex { get; set; }
        public List<FrequencyDefault> FrequencyDefaults { get; set; } = new List<FrequencyDefault>();
        public ChipPlugin ChipPlugin { get; set; } = new ChipPlugin();
        /// <summary>The frequency last saved to or loaded from the card's parameters.</summary>
        public float TransferredHz { get; private set; }

        public void InitParam(TransferState state)
        {
            if (SelectIndex >= 0 && SelectIndex < FrequencyDefaults.Count)
                TransferredHz = FrequencyDefaults[SelectIndex].FixedValue;
        }
    }
}

namespace Nova.DMLayer.Object.ChipManager
{
    /// <summary>Gamma generation parameters shared by the whole program.</summary>
    public static class NewGammaParam
    {
        public static int data_path_bit_depth;
        public static int gamma_comp;
        public static int lowgray_set = 2;
    }
}

namespace ImageQuality
{
    /// <summary>The same shared gamma parameters, reached as ChipManager.NewGammaParam.</summary>
    public static class ChipManager
    {
        public static class NewGammaParam
        {
            public static int data_path_bit_depth { get => Nova.DMLayer.Object.ChipManager.NewGammaParam.data_path_bit_depth; set => Nova.DMLayer.Object.ChipManager.NewGammaParam.data_path_bit_depth = value; }
            public static int gamma_comp { get => Nova.DMLayer.Object.ChipManager.NewGammaParam.gamma_comp; set => Nova.DMLayer.Object.ChipManager.NewGammaParam.gamma_comp = value; }
            public static int lowgray_set { get => Nova.DMLayer.Object.ChipManager.NewGammaParam.lowgray_set; set => Nova.DMLayer.Object.ChipManager.NewGammaParam.lowgray_set = value; }
        }
    }
}

namespace Nova.DMLayer.Object
{
    public class CommonConstValue
    {
        public static CommonConstValue Instance { get; } = new CommonConstValue();
        /// <summary>The loaded receiver card; null while none is loaded.</summary>
        public ReceiverCard ReceiverCardInstance { get; set; } = ReceiverCard.CreateDefault();
    }

    public class DisplayParam
    {
        public double GammaLumRatio { get; set; } = 1.0;
        public GammaGroup Gamma { get; set; } = new GammaGroup();

        public class GammaInfo
        {
            public float Value { get; set; }
            public uint[] GammaTable { get; set; }
        }

        public class GammaGroup
        {
            public GammaInfo RGammaInfo { get; set; } = new GammaInfo { Value = 2.8f };
            public GammaInfo GGammaInfo { get; set; } = new GammaInfo { Value = 2.8f };
            public GammaInfo BGammaInfo { get; set; } = new GammaInfo { Value = 2.8f };
        }
    }

    public class VarData { public DisplayParam DisplayParam { get; set; } = new DisplayParam(); }

    public class CabinetConstructionInfo { public int ModuleDriverChipType { get; set; } }

    public class ConstData { public CabinetConstructionInfo CabinetConstructionInfo { get; set; } = new CabinetConstructionInfo(); }

    public class IniFunction
    {
        public string Byte { get; set; }
        public int Bit { get; set; }
        public bool Enable { get; set; }
    }

    public class IniInfo { public List<IniFunction> functions { get; set; } = new List<IniFunction>(); }

    public class ReceiverProgram { public IniInfo IniInfo { get; set; } = new IniInfo(); }

    public class ReceiverCard
    {
        /// <summary>A List&lt;object&gt; of chips (IChipCommon), one per display mode.</summary>
        public dynamic ChipList { get; set; } = new List<object>();
        /// <summary>Keys are CollectModels (or their JSON text when read from a file), values ImageEngineCollectInfo.</summary>
        public Dictionary<object, object> ChipListImageQuality { get; set; } = new Dictionary<object, object>();
        /// <summary>Tuple&lt;string, ModelCommonParam&gt; entries.</summary>
        public List<object> ModelCommonParams { get; set; } = new List<object>();
        public int SelectChipModelIndex { get; set; }
        public VarData VarData { get; set; } = new VarData();
        public ConstData ConstData { get; set; } = new ConstData();
        public ReceiverProgram Program { get; set; } = new ReceiverProgram();

        /// <summary>The stand-in card: two display modes, each at 60 Hz and 120 Hz; module driver chip type 245.</summary>
        public static ReceiverCard CreateDefault()
        {
            var card = new ReceiverCard();
            card.ConstData.CabinetConstructionInfo.ModuleDriverChipType = 245;
            foreach (var name in new[] { "Mode1", "Mode2" })
            {
                card.ChipList.Add(new ChipCommon.Chip
                {
                    ModeName = name,
                    FrequencyDefaults = new List<FrequencyDefault> { new FrequencyDefault { FixedValue = 60, RangeValueMax = 60 }, new FrequencyDefault { FixedValue = 120, RangeValueMax = 120 } },
                });
            }
            card.ModelCommonParams.Add(new Tuple<string, ModelCommonParam>("", new ModelCommonParam()));
            return card;
        }
    }
}
