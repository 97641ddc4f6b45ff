using System;

namespace Alririo.CareCenter.DiagnosticPlugin
{
    /// <summary>
    /// The SMBIOS memory type byte of a type 17 structure (offset 0x12).
    /// </summary>
    public enum MemoryType : byte
    {
        Other = 0x01,
        Unknown = 0x02,
        DRAM = 0x03,
        EDRAM = 0x04,
        VRAM = 0x05,
        SRAM = 0x06,
        RAM = 0x07,
        ROM = 0x08,
        FLASH = 0x09,
        EEPROM = 0x0A,
        FEPROM = 0x0B,
        EPROM = 0x0C,
        CDRAM = 0x0D,
        SDRAM = 0x0F,
        SGRAM = 0x10,
        RDRAM = 0x11,
        DDR = 0x12,
        DDR2 = 0x13,
        DDR2_FB_DIMM = 0x14,
        DDR3 = 0x18,
        FBD2 = 0x19,
        DDR4 = 0x1A,
        LPDDR = 0x1B,
        LPDDR2 = 0x1C,
        LPDDR3 = 0x1D,
        LPDDR4 = 0x1E,
        HBM = 0x20,
        HBM2 = 0x21,
        DDR5 = 0x22,
        LPDDR5 = 0x23
    }

    /// <summary>
    /// One SMBIOS type 17 (memory device) structure, built from its fields in table order.
    /// </summary>
    public class MemoryDevice
    {
        private string _strMemoryType;

        public MemoryDevice(ushort physicalMemoryArrayHandle, ushort totalWidth, ushort dataWidth, ushort size,
            byte formFactor, string deviceLocator, string bankLocator, byte memoryType, ushort typeDetail,
            ushort speed, string manufacturer, string serialNumber, string assetTag, string partNumber)
        {
            // A code the enum doesn't name reads as Unknown, like 0x02 itself.
            _strMemoryType = Enum.IsDefined(typeof(DiagnosticPlugin.MemoryType), memoryType)
                ? ((DiagnosticPlugin.MemoryType)memoryType).ToString()
                : DiagnosticPlugin.MemoryType.Unknown.ToString();
        }

        /// <summary>
        /// The memory type's name, e.g. "DDR4"; "Unknown" when SMBIOS doesn't say.
        /// </summary>
        public string MemoryType
        {
            get { return _strMemoryType; }
        }
    }
}
