// Stand-in for the devices and their protocol libraries (ImageQuality commands, ScanBoardAccessor,
// ThirdGenProtocolLib, SI.ControllerMode.*, ProtocalLibComomon): one in-memory receiver card and scan
// board that keep every write, so that a read, or a test, sees it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ChipCommon.Interfaces;
using Common.ImageQuality.CommonData;
using Common.ImageQuality.Enum;
using Common.Public.Models;
using Newtonsoft.Json;
using Nova.DMLayer.Object;
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;
using ThirdGenProtocolLib;

namespace ProtocalLibComomon
{
    public enum PackageResult { Success = 0, EquipmentNotOpen, Fail }
}

namespace SI.ControllerMode
{
    public enum EquipmentConnectionMode
    {
        Local, COM, VSPD, Network_Direct, Network_C2toPC, P806, P806Ex5K, GalveTor, ValbeRix, LorviVia,
        ROE352_485B_1V3, ROE352_485E_1V4, ROE352_485_1V3, ROE352_Web_1V3,
    }
}

namespace SI.ControllerMode.Equipment
{
    public class EquipmentInfo
    {
        public string Name { get; set; }
    }

    public class SelectedEquipmentManager
    {
        public static SelectedEquipmentManager Instance => Singleton.NormalSingleton<SelectedEquipmentManager>.Instance;
        /// <summary>The stand-in's one receiver card is selected.</summary>
        public List<EquipmentInfo> SelectedEquipmentList { get; set; } = new List<EquipmentInfo> { new EquipmentInfo { Name = "Receiver card 1" } };
        /// <summary>The connection that mode switching and bin data serve.</summary>
        public EquipmentConnectionMode SelectedEquipmentConnectionMode { get; set; } = EquipmentConnectionMode.ROE352_Web_1V3;
        public bool IsUServer { get; set; }
    }

    /// <summary>The UServer service: keeps the dynamic booster state it was last sent.</summary>
    public class UServerService
    {
        public static UServerService Instance => Singleton.NormalSingleton<UServerService>.Instance;
        public bool BoosterOn { get; private set; }
        public int BoosterLevel { get; private set; }

        public bool DynamicBoosterUserver(bool isOpen, int level)
        {
            BoosterOn = isOpen;
            BoosterLevel = level;
            return true;
        }
    }
}

namespace SI.ControllerMode.Equipment.ScanBoards
{
    /// <summary>Sends the card's selected chip mode to the device (V4 protocol).</summary>
    public class ProtocolLibV4Command
    {
        public PackageResult SetMutiModeData(bool isBroadcast, bool isImageEngin = false) => ImageQuality.ImageQualityCommon.Instance.ImageQualityCommand.StoreMode();
    }

    /// <summary>Sends the card's selected chip mode to the device (V3 protocol).</summary>
    public class ProtocolLibV3Command
    {
        public PackageResult SetMutiModeData(bool isBroadcast, bool isImageEngin = false) => ImageQuality.ImageQualityCommon.Instance.ImageQualityCommand.StoreMode();
    }
}

namespace ScanBoardAccessor.Opration
{
    /// <summary>The card's mode data as a bin file: the selected mode and each mode's selected frequency.</summary>
    public class BinOperate
    {
        public byte[] GetV4TlvBinData(bool withImageEngine) => GetV3BinData(withImageEngine);

        public byte[] GetV3BinData(bool withImageEngine)
        {
            var card = CommonConstValue.Instance.ReceiverCardInstance;
            var chips = ((List<object>)card.ChipList).OfType<IChipCommon>().Select(c => new { c.ModeName, c.SelectIndex });
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { card.SelectChipModelIndex, chips }));
        }
    }

    public static class ImageQuiltyHelper
    {
        /// <summary>The card's collected data per mode and frequency, or null when it holds none.</summary>
        public static Dictionary<CollectModelParent, ImageEngineCollectInfo> GetConfigByJson(ReceiverCard card)
        {
            if (card?.ChipListImageQuality == null || card.ChipListImageQuality.Count == 0)
                return null;
            return card.ChipListImageQuality.ToDictionary(
                x => x.Key as CollectModelParent ?? JsonConvert.DeserializeObject<CollectModel>(x.Key.ToString()),
                x => x.Value as ImageEngineCollectInfo ?? JsonConvert.DeserializeObject<ImageEngineCollectInfo>(x.Value.ToString()));
        }
    }
}

namespace ThirdGenProtocolLib
{
    public class PackageRequestV3
    {
        public uint ScanboardAddr { get; set; }
        public int Length { get; set; }
        public byte[] DataThree { get; set; }
    }

    public class PackageResponseV3
    {
        public byte[] Data { get; set; }
    }
}

namespace ScanBoardAccessor
{
    public class SendScanBoardParameters
    {
        public static SendScanBoardParameters Instance { get; } = new SendScanBoardParameters();
        public ScanBoardRegisters Accessor { get; } = new ScanBoardRegisters();
    }

    /// <summary>The scan board's registers, one byte an address.</summary>
    public class ScanBoardRegisters
    {
        private readonly Dictionary<uint, byte> registers = new Dictionary<uint, byte>();

        public PackageResult SendData(PackageRequestV3 request, bool isBroadcast = true, EquipmentInfo equipment = null, bool isWaitReply = false, int timeout = 3000)
        {
            lock (registers)
            {
                for (int i = 0; i < request.DataThree.Length; i++)
                    registers[request.ScanboardAddr + (uint)i] = request.DataThree[i];
            }
            return PackageResult.Success;
        }

        public PackageResponseV3 ReadData(PackageRequestV3 request, bool isBroadcast = true, EquipmentInfo equipment = null, int timeout = 3000)
        {
            var data = new byte[Math.Max(request.Length, 1)];
            lock (registers)
            {
                for (int i = 0; i < data.Length; i++)
                    registers.TryGetValue(request.ScanboardAddr + (uint)i, out data[i]);
            }
            return new PackageResponseV3 { Data = data };
        }
    }
}

namespace ImageQuality
{
    public enum NovaResult { OK = 0, Fail }

    public class ImageQualityCommon
    {
        public static ImageQualityCommon Instance { get; } = new ImageQualityCommon();
        public ImageQualityCommand ImageQualityCommand { get; } = new ImageQualityCommand();
    }

    /// <summary>
    /// The receiver card's image-quality commands. Each write is kept under its command's name in
    /// Written; the capability block and the software space are read back as written.
    /// </summary>
    public class ImageQualityCommand
    {
        /// <summary>The software space is addressed from 0x06000200.</summary>
        private const uint SoftWareSpaceBase = 0x06000200;

        public Dictionary<string, object> Written { get; } = new Dictionary<string, object>();
        public byte[] Capability { get; } = new byte[1280];
        public byte[] SoftWareSpace { get; private set; } = new byte[1024];
        /// <summary>The colour the screen shows: red, green and blue levels of 255.</summary>
        public Tuple<byte, byte, byte> ShownColor { get; private set; } = Tuple.Create((byte)0, (byte)0, (byte)0);

        public ImageQualityCommand()
        {
            Capability[0] = 28;     // gamma 2.8
            Capability[12] = 107;   // low gray level
            Capability[93] = 0x00;  // gray maximum 4096, low byte
            Capability[94] = 0x10;
            Capability[473] = 14;   // module gamma table, data bit depth 14
            SoftWareSpace[465] = 2;
            SoftWareSpace[467] = 10;
        }

        private NovaResult Store(string name, object value)
        {
            lock (Written) Written[name] = value;
            return NovaResult.OK;
        }

        public void ShowTestColor(byte r, byte g, byte b) => ShownColor = Tuple.Create(r, g, b);

        public PackageResult StoreMode()
        {
            var card = CommonConstValue.Instance.ReceiverCardInstance;
            if (card == null)
                return PackageResult.EquipmentNotOpen;
            Store("ModeData", card.SelectChipModelIndex);
            return PackageResult.Success;
        }

        public Tuple<bool, byte[]> ReadScanBoardCapabilityParamData(EquipmentInfo equipment, int length)
            => Tuple.Create(true, Capability.Take(length).ToArray());

        public Tuple<bool, byte[]> ReadScanSoftWareSpace(EquipmentInfo equipment) => Tuple.Create(true, (byte[])SoftWareSpace.Clone());

        /// <summary>Writes the whole space, or the bytes at addr (hex, from 0x06000200) when addr is given.</summary>
        public NovaResult SendDataToScanSoftWareSpace(byte[] data, EquipmentInfo equipment = null, bool isBroadcast = true, string addr = null)
        {
            if (addr == null)
                SoftWareSpace = (byte[])data.Clone();
            else
                Array.Copy(data, 0, SoftWareSpace, (int)(Convert.ToUInt32(addr, 16) - SoftWareSpaceBase), data.Length);
            return NovaResult.OK;
        }

        public NovaResult UpLoadColorAdjustCoefficient(bool isOpen, short[] coefficient, EquipmentInfo equipment, bool isBroadcast = true)
            => Store("ColorAdjustCoefficient", Tuple.Create(isOpen, coefficient));
        public NovaResult UpLoadColorGamutCoefficient(byte[] coefficient, EquipmentInfo equipment) => Store("ColorGamutCoefficient", coefficient);
        public NovaResult SendColorGamutIndex(int index, EquipmentInfo equipment) => Store("ColorGamutIndex", index);
        public NovaResult SetRGBBrightness(Tuple<uint, uint, uint> rgb, EquipmentInfo equipment, bool isBroadcast = true) => Store("RGBBrightness", rgb);
        public NovaResult Set16BitGammaTable(Tuple<byte[], byte[], byte[]> table, LEDColorType color) => Store("16BitGammaTable", table);
        public NovaResult Set18BitGammaTable(Tuple<byte[], byte[], byte[], byte[], byte[], byte[]> table, EquipmentInfo equipment, bool isBroadcast = true) => Store("18BitGammaTable", table);
        public NovaResult Set18bitSwitc(byte[] data) => Store("18bitSwitch", data);
        public NovaResult SetGrayDepth(byte depth, EquipmentInfo equipment, bool isBroadcast = true) => Store("GrayDepth", depth);
        public NovaResult SetScannerXBitEN(byte value, EquipmentInfo equipment, bool isBroadcast = true) => Store("ScannerXBitEN", value);
        public NovaResult SetGrayCoefficientEN(byte value) => Store("GrayCoefficientEN", value);
        public NovaResult SetABLCoef(int coefficient, int mask) => Store("ABLCoef", coefficient & mask);
        public NovaResult SetABLSwitch(bool isOpen) => Store("ABLSwitch", isOpen);
        public NovaResult SetItmoSwitch(bool isOpen) => Store("ItmoSwitch", isOpen);
        public NovaResult SetEdeSwitch(bool isOpen) => Store("EdeSwitch", isOpen);
        public NovaResult SetEdeGain(int gain) => Store("EdeGain", gain);
        public NovaResult UpLoadGrayCoefficient(Tuple<byte[], byte[], byte[]> coefficients, EquipmentInfo equipment, bool isBroadcast, uint address) => Store("GrayCoefficient@" + address.ToString("X8"), coefficients);
        public NovaResult UpLoadGrayMagnitude(byte[] magnitudes, EquipmentInfo equipment, bool isBroadcast, uint address) => Store("GrayMagnitude@" + address.ToString("X8"), magnitudes);
        public NovaResult UploadSkipGray(byte[] data, uint address) => Store("SkipGray@" + address.ToString("X8"), data);

        public PackageResult SetFrameData(float hz)
        {
            Store("FrameData", hz);
            return PackageResult.Success;
        }

        public PackageResult SendBinData(byte[] data)
        {
            if (data == null)
                return PackageResult.Fail;
            Store("BinData", data);
            return PackageResult.Success;
        }
    }
}
