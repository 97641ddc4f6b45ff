/*
 * Collects machine and hardware details through WMI queries, the registry, a kernel32 power call
 * and a walk of the raw SMBIOS table, and turns them into labelled rows for display. Most public
 * getters fill a private static cache on first use under one shared lock and hand back that cached
 * value or list through a ref parameter, so later calls skip the query unless a caller clears the
 * cache first. GetSystemInfoList drives the getters in a fixed order and wraps each in its own try
 * block. It records the classes that failed so it can add fallback rows checked against an INI
 * file at the end. Memory type is the one value decoded from SMBIOS, by parsing the table into
 * structures and reading the type 17 records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using Microsoft.Win32;
using System.IO;
using System.Windows;

using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Globalization;

using Alririo.CareCenter.DiagnosticPlugin;

namespace Alririo.CareCenter.ACCUtilities {
    /// <summary>
    /// All state is static and shared by the whole process. The lock object serializes the cached
    /// getters, and because C# locks are re-entrant a getter can call another locked getter while
    /// holding it, as GetDeviceHardDrive and GetSNID do, without deadlocking.
    /// </summary>
    public static class HardwareDeviceManager {
        /// <summary>
        /// One display row. Device type and name come from the DeviceType and DeviceName member
        /// names through ToString, and the value is free text.
        /// </summary>
        public struct MySystemInfoStructure {
            public string m_strDeviceType;
            public string m_strDeviceName;
            public string m_strDeviceValue;
            public string m_strValueType;

            public MySystemInfoStructure (string Type, string Name, string Value, string Value_Type) {
                this.m_strDeviceType = Type;
                this.m_strDeviceName = Name;
                this.m_strDeviceValue = Value;
                this.m_strValueType = Value_Type;
            }

            /// <summary>
            /// The three-argument form stores the four-character string "null" in m_strValueType,
            /// not a null reference, so a test for null on that field will not match rows built
            /// here.
            /// </summary>
            public MySystemInfoStructure (string Type, string Name, string Value) {
                this.m_strDeviceType = Type;
                this.m_strDeviceName = Name;
                this.m_strDeviceValue = Value;
                this.m_strValueType = "null";
            }
        }

        /// <summary>
        /// Per-drive record built by GetDeviceHardDrive. HardDeviceName holds the label returned by
        /// GetManufacturerFromModelName, not the raw model string.
        /// </summary>
        public struct HardDriveName {
            public string HardDeviceName;
            public string HardDriveSize;
            public string HardDriveSN;
            public string HardDriveType;
            public string HardModelName;

            /// <summary>
            /// This form copies DriveType into both HardDriveType and HardModelName.
            /// GetDeviceHardDrive passes the model string here when showType is false.
            /// </summary>
            public HardDriveName (string Name, string Size, string SN, string DriveType) {
                this.HardDeviceName = Name;
                this.HardDriveSize = Size;
                this.HardDriveSN = SN;
                this.HardDriveType = DriveType;
                this.HardModelName = DriveType;
            }

            /// <summary>
            /// Keeps model and type apart; GetDeviceHardDrive uses this form when showType is true
            /// and passes the interface type as DriveType.
            /// </summary>
            public HardDriveName (string Name, string Size, string SN, string ModelName, string DriveType) {
                this.HardDeviceName = Name;
                this.HardDriveSize = Size;
                this.HardDriveSN = SN;
                this.HardModelName = ModelName;
                this.HardDriveType = DriveType;
            }

            /// <summary>
            /// Fills both type and model with the literal "Default".
            /// </summary>
            public HardDriveName (string Name, string Size, string SN) {
                this.HardDeviceName = Name;
                this.HardDriveSize = Size;
                this.HardDriveSN = SN;
                this.HardDriveType = "Default";
                this.HardModelName = "Default";
            }
        }

        /// <summary>
        /// Receives the output of GetSystemPowerStatus, so the field order and sizes must stay as
        /// they are. C# structs are laid out sequentially by default: four bytes followed by two
        /// 32-bit ints. The battery section tests ACLineStatus for 1 and BatteryLifePercent for
        /// 100.
        /// </summary>
        public struct SYSTEM_POWER_STATUS {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        /// <summary>
        /// The member names become the m_strDeviceType text of each row.
        /// </summary>
        public enum DeviceType {
            System,
            Machine,
            Device
        }

        /// <summary>
        /// Through ToString, the member names label each row, so renaming a member changes the
        /// label text that consumers match on.
        /// </summary>
        public enum DeviceName {
            ModelName,
            SerialNumber,
            SNID,
            OperatingSystem,
            Processor,
            Memory,
            GraphicsDevice,
            NetworkDevice,
            HardDrive,
            AudioDevice,
            BatteryDevice,
            BiosVersion,
            TouchScreen,
            ODDDevice,
            CPUCore,
            MemoryType,
            MACAddress,
            IPv4,
            IPv6,
            FUB,
            DLR,
            CPUCacheL1,
            CPUCacheL2,
            BiosDate,
            ComputerName,
            Domain,
            WorkGroup,
            UUID,
            HardDriveType,
            HardDriveSize
        }

        /// <summary>
        /// Reads a key from a section of an INI file into retVal and copies lpDefault when the key
        /// or section is absent; nSize counts characters. With CharSet.Unicode the runtime binds to
        /// the wide-character export.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString (string lpAppName, string lpKeyName, string lpDefault, StringBuilder retVal, int nSize, string lpFileName);

        /// <summary>
        /// Fills a SYSTEM_POWER_STATUS; used only by the battery section of GetSystemInfoList.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetSystemPowerStatus")]
        private static extern bool GetSystemPowerStatus (out SYSTEM_POWER_STATUS lpSystemPowerStatus);

        private static DateTime _dateBiosDate;

        /// <summary>
        /// Caches filled on first use by the matching getter. string.Empty means "not fetched yet",
        /// and every getter's IsNullOrEmpty test depends on that starting value.
        /// </summary>
        private static String _strModelName = string.Empty;
        private static String _strSerialNumber = string.Empty;
        private static String _strSNID = string.Empty;
        private static String _CPUCore = string.Empty;
        private static String _CPUCacheL1 = string.Empty;
        private static String _CPUCacheL2 = string.Empty;
        private static String _MemoryType = string.Empty;
        private static String _FUB = string.Empty;
        private static String _DLR = string.Empty;
        private static String _strUUID = string.Empty;
        private static String _strBiosDate = string.Empty;
        private static String _strDomain = string.Empty;
        private static String _strWorkGroup = string.Empty;
        private static String _strComputerName = string.Empty;
        /// <summary>
        /// Running sum of MaxCacheSize over level-one cache entries; GetCPUCacheL1 resets it to
        /// zero before each new query.
        /// </summary>
        private static UInt32 L1CacheKB = 0;
        /// <summary>
        /// List caches handed out by reference: callers receive these same instances, not copies,
        /// and GetSystemInfoList clears some of them to force a new query.
        /// </summary>
        private static List<string> lstrNetwork_adapter = new List<string>();
        private static List<string> lstrPower_Source = new List<string>();
        private static List<string> lstrODD = new List<string>();
        private static List<string> lstrCache = new List<string>();
        private static List<string> lstrMAC = new List<string>();
        private static List<string> lstrIPv4 = new List<string>();
        private static List<string> lstrIPv6 = new List<string>();
        /// <summary>
        /// Drive cache; GetDeviceHardDrive fills it only while it is empty.
        /// </summary>
        private static List<HardDriveName> dHardDriveInfo = new List<HardDriveName>();
        private static HWInformation _pHWInformation = null;
        private static ReadWriteIni _pReadWriteIni = null;
        /// <summary>
        /// The single monitor shared by every locked getter.
        /// </summary>
        private static object _pHardwareDeviceLock = new object();

        #region Get BIOS SMBIOS Raw Data
        // Private member
        private readonly static int typeOffset = 0;
        /// <summary>
        /// Byte offsets inside each SMBIOS structure header: the type at 0, the length at 1 and a
        /// little-endian 16-bit handle at 2 and 3, so a header spans four bytes.
        /// </summary>
        private readonly static int lengthOffset = 1;
        private readonly static int handleOffset = 2;

        static private int readyCounter = 0;
        static private int memoryArrayReadyCounter = 0;
        private static bool ready = false;
        /// <summary>
        /// Every structure found by GetSMBIOSRawData, in table order.
        /// </summary>
        static private Collection<SMBIOSStructure> smbiosStructures = new Collection<SMBIOSStructure>();
        /// <summary>
        /// Raw table bytes taken from the SMBiosData property of MSSmBios_RawSMBiosTables.
        /// </summary>
        private static byte[] SMBIOSRawData = null;

        /// <summary>
        /// Result of GetMachineType; Tablet can come only from the registry value, never from the
        /// chassis check.
        /// </summary>
        public enum MachineType {
            Notebook,
            Tablet,
            Desktop,
            AIO,
        }

        /// <summary>
        /// These values match the Win32_CacheMemory Level numbers compared in GetCPUCacheL1, where
        /// 3 selects level one.
        /// </summary>
        public enum CacheLevel : ushort {
            Level1 = 0x3,
            Level2 = 0x4,
            Level3 = 0x5,
        }

        /// <summary>
        /// Members through TYPE039 take the values 0 to 39 by position, so casting the raw type
        /// byte lines up with them. TYPE127 is pinned to 127 for the End-of-Table test in
        /// GetSMBIOSRawData.
        /// </summary>
        internal enum SMBIOSTYPE {
            TYPE000,
            TYPE001,
            TYPE002,
            TYPE003,
            TYPE004,
            TYPE005,
            TYPE006,
            TYPE007,
            TYPE008,
            TYPE009,
            TYPE010,
            TYPE011,
            TYPE012,
            TYPE013,
            TYPE014,
            TYPE015,
            TYPE016,
            TYPE017,
            TYPE018,
            TYPE019,
            TYPE020,
            TYPE021,
            TYPE022,
            TYPE023,
            TYPE024,
            TYPE025,
            TYPE026,
            TYPE027,
            TYPE028,
            TYPE029,
            TYPE030,
            TYPE031,
            TYPE032,
            TYPE033,
            TYPE034,
            TYPE035,
            TYPE036,
            TYPE037,
            TYPE038,
            TYPE039,
            TYPE126,
            TYPE127 = 127,
            TYPE131,
        }

        enum CounterControlOperation {
            Increase,
            Decrease
        }
        /// <summary>
        /// One parsed SMBIOS structure: the header fields, the formatted section and its string
        /// set. The formatted section is copied with the four header bytes included, so field
        /// offsets count from the start of the structure. Strings is null when the structure
        /// carries no strings.
        /// </summary>
        [Serializable]
        internal class SMBIOSStructure {
            private SMBIOSTYPE type;
            private int length = -1;
            private ushort handle;
            private byte[] formattedSection;
            private Collection<string> strings;

            public SMBIOSStructure (byte type, byte length, ushort handle, byte[] formattedSection, Collection<string> strings) {
                this.type = (SMBIOSTYPE)type;
                this.length = length;
                this.handle = handle;
                this.formattedSection = formattedSection;
                this.strings = strings;
            }

            public SMBIOSTYPE Type {
                get {
                    return this.type;
                }
            }

            public int Length {
                get {
                    return this.length;
                }
            }

            public ushort Handle {
                get {
                    return this.handle;
                }
            }

            public byte[] FormattedSection {
                get {
                    return this.formattedSection;
                }
            }

            public Collection<string> Strings {
                get {
                    return this.strings;
                }
            }
        }
        #endregion

        /// <summary>
        /// Maps a drive model string to a manufacturer label by case-insensitive prefix. The
        /// prefixes are tested in the order written and the first hit returns. Null gives a single
        /// space, and a model with no listed prefix comes back unchanged. The two-letter "st" test
        /// has no trailing space, so any model that begins with those letters gets that label.
        /// </summary>
        private static string GetManufacturerFromModelName (string str_ModelName) {
            if (str_ModelName == null) {
                return " ";
            }
            if (str_ModelName.ToLower().StartsWith("hitachi ") || str_ModelName.ToLower().StartsWith("hgst ")) {
                return "Hitachi";
            }
            if (str_ModelName.ToLower().StartsWith("wdc ") || str_ModelName.ToLower().StartsWith("wd ")) {
                return "WD";
            }
            if (str_ModelName.ToLower().StartsWith("toshiba ")) {
                return "Toshiba";
            }
            if (str_ModelName.ToLower().StartsWith("st")) {
                return "Seagate";
            }
            if (str_ModelName.ToLower().StartsWith("intel")) {
                return "Intel";
            }
            if (str_ModelName.ToLower().StartsWith("liteon")) {
                return "LITEON";
            }
            return str_ModelName;
        }

        /// <summary>
        /// Runs a WQL query and stores the named property of each returned object in turn, so with
        /// several objects the last one's value remains. With no objects, strResult keeps its
        /// incoming value. A null property makes ToString throw, and the exception reaches the
        /// caller.
        /// </summary>
        public static void Get_WMI_Info (string strQueryLocation, string strQueryNode, ref string strResult) {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(strQueryLocation))
            using (ManagementObjectCollection objects = searcher.Get())
            foreach (ManagementObject mo in objects) {
                strResult = mo[strQueryNode].ToString();
                mo.Dispose();
            }
        }

        /// <summary>
        /// Same pattern for an array property. The cast lets null through and throws on any value
        /// that is not a string array.
        /// </summary>
        private static void Get_WMI_Info (string strQueryLocation, string strQueryNode, ref string[] strResult) {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(strQueryLocation))
            using (ManagementObjectCollection objects = searcher.Get())
            foreach (ManagementObject mo in objects) {
                strResult = (string[])mo[strQueryNode];
                mo.Dispose();
            }
        }

        /// <summary>
        /// Adds the property up over every returned object instead of keeping the last one; this is
        /// how the Capacity of several memory modules becomes one total, so ulResult must start at
        /// zero. The cast unboxes, so the property must already be a boxed ulong.
        /// </summary>
        private static void Get_WMI_Info (string strQueryLocation, string strQueryNode, ref ulong ulResult) {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(strQueryLocation))
            using (ManagementObjectCollection objects = searcher.Get())
            foreach (ManagementObject mo in objects) {
                ulResult += (ulong)mo[strQueryNode];
                mo.Dispose();
            }
        }

        /// <summary>
        /// Appends one entry per object and never clears the list. A null or failing property adds
        /// a single space instead. Lists filled by separate queries over the same WHERE clause
        /// therefore stay aligned by index, which GetDeviceHardDrive relies on.
        /// </summary>
        private static void Get_WMI_Info (string strQueryLocation, string strQueryNode, ref List<string> strResult) {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(strQueryLocation))
            using (ManagementObjectCollection objects = searcher.Get())
            foreach (ManagementObject mo in objects) {
                try {
                    strResult.Add(mo[strQueryNode].ToString());
                }
                catch {
                    strResult.Add(" ");
                }
                mo.Dispose();
            }
        }

        /// <summary>
        /// Appends one entry per object with no per-item catch, so a bad value throws out of the
        /// loop and keeps the items already added.
        /// </summary>
        private static void Get_WMI_Info (string strQueryLocation, string strQueryNode, ref List<ulong> lstResult) {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(strQueryLocation))
            using (ManagementObjectCollection objects = searcher.Get())
            foreach (ManagementObject mo in objects) {
                lstResult.Add((ulong)mo[strQueryNode]);
                mo.Dispose();
            }
        }

        #region Get BIOS SMBIOS Raw Data
        /// <summary>
        /// Copies length bytes starting at offset. The caller has already checked that offset +
        /// length stays inside the raw data.
        /// </summary>
        private static byte[] GetSMBIOSFormattedSection (int offset, int length) {
            byte[] smbiosData = new byte[length];
            for (int cnt = 0; cnt < length; cnt++) {
                smbiosData[cnt] = HardwareDeviceManager.SMBIOSRawData[offset + cnt];
            }
            return smbiosData;
        }

        /// <summary>
        /// Reads the null-terminated strings that follow a formatted section and stops at the empty
        /// string that ends the set. For the bytes 'A','B',0,'C',0,0 it returns "AB" and "C". A set
        /// that starts with a zero byte counts as empty: length becomes 1, the loop sees the second
        /// zero and never runs, and null comes back instead of an empty collection.
        /// </summary>
        private static Collection<string> GetSMBIOSUnformattedSectionStrings (int offset) {
            Collection<string> items = null;
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            int length = 0;
            if (HardwareDeviceManager.SMBIOSRawData[offset + length] == 0) {
                length++;
            }
            while (offset + length < HardwareDeviceManager.SMBIOSRawData.Length && HardwareDeviceManager.SMBIOSRawData[offset + length] != 0) {
                length++;
                // Scans to the terminating zero, so length ends as the byte count of this string.
                while (offset + length < HardwareDeviceManager.SMBIOSRawData.Length && HardwareDeviceManager.SMBIOSRawData[offset + length] != 0) {
                    length++;
                }
                if (items == null) {
                    items = new Collection<string>();
                }
                try {
                    items.Add(asciiEncoding.GetString(HardwareDeviceManager.SMBIOSRawData, offset, length));
                }
                catch (ArgumentNullException) {
                }
                catch (ArgumentOutOfRangeException) {
                }
                // Skips the string and its terminator. The outer test then stops on the next zero,
                // which closes the set.
                offset += length + 1;
                length = 0;
            }
            return items;
        }

        /// <summary>
        /// Assembles size bytes little-endian from the formatted section, so the bytes 0x34 and
        /// 0x12 give 0x1234. Bytes past the end of the section count as zero, so a structure
        /// shorter than a field's offset reads that field as zero and does not throw.
        /// </summary>
        private static ulong GetByteValue (SMBIOSStructure structure, int offset, int size) {
            ulong byteValue = 0;
            for (int index = 0, shift = 0; index < size; index++, shift += 8) {
                if (offset >= structure.FormattedSection.Length) {
                    break;
                }
                byteValue |= ((ulong)structure.FormattedSection[offset] << shift);
                offset++;
            }
            return byteValue;
        }

        /// <summary>
        /// The byte at offset is a one-based string number. A value of 0 means no string: it
        /// becomes index -1 and gives null, as does a number beyond the collected strings. A value
        /// of 2 returns Strings[1].
        /// </summary>
        private static string GetString (SMBIOSStructure structure, int offset) {
            int stringIndex = ((int)GetByteValue(structure, offset, 1) - 1);
            if (stringIndex != -1 && structure.Strings != null && stringIndex < structure.Strings.Count) {
                return structure.Strings[stringIndex];
            }
            return null;
        }

        private static byte GetByte (SMBIOSStructure structure, int offset) {
            return (byte)GetByteValue(structure, offset, 1);
        }

        /// <summary>
        /// Each byte goes through GetByte, so positions past the section come back as zero.
        /// </summary>
        private static byte[] GetByteArray (SMBIOSStructure structure, int offset, int length) {
            byte[] byteArray = new byte[length];
            for (int counter = 0; counter < length; counter++) {
                byteArray[counter] = GetByte(structure, offset + counter);
            }
            return byteArray;
        }

        private static ushort GetWord (SMBIOSStructure structure, int offset) {
            return (ushort)GetByteValue(structure, offset, 2);
        }

        private static uint GetDword (SMBIOSStructure structure, int offset) {
            return (uint)GetByteValue(structure, offset, 4);
        }

        private static ulong GetQWord (SMBIOSStructure structure, int offset) {
            return GetByteValue(structure, offset, 8);
        }
        #endregion

        //ParseMemoryDevice
        private static void ParseMemoryDevice (object obj) {
            // Decodes one type 17 structure using the field offsets that the SMBIOS standard fixes
            // for memory devices, such as the memory type byte at 0x12 and the string numbers at
            // 0x10, 0x11 and 0x17 to 0x1A. Only MemoryType is kept. Each device whose type is not
            // "Unknown" overwrites _MemoryType, so with several modules the last such device wins.
            if (obj is SMBIOSStructure) {
                SMBIOSStructure structure = obj as SMBIOSStructure;
                MemoryDevice memoryDevice = new MemoryDevice(
                    GetWord(structure, 0x04),
                    GetWord(structure, 0x08),
                    GetWord(structure, 0x0A),
                    GetWord(structure, 0x0C),
                    GetByte(structure, 0x0E),
                    GetString(structure, 0x10),
                    GetString(structure, 0x11),
                    GetByte(structure, 0x12),
                    GetWord(structure, 0x13),
                    GetWord(structure, 0x15),
                    GetString(structure, 0x17),
                    GetString(structure, 0x18),
                    GetString(structure, 0x19),
                    GetString(structure, 0x1A));

                if (memoryDevice.MemoryType != "Unknown") {
                    HardwareDeviceManager._MemoryType = memoryDevice.MemoryType;
                }
            }
        }

        #region Get BIOS SMBIOS Raw Data
        /// <summary>
        /// Disposes the collection and each object in it. The raw bytes come from the last object
        /// that has a SMBiosData value. The structures are then walked from the start of the table
        /// and appended to smbiosStructures, and each type 17 entry is passed to ParseMemoryDevice.
        /// A null collection does nothing.
        /// </summary>
        public static void GetSMBIOSRawData (ManagementObjectCollection objects) {
            if (objects != null) {
                foreach (ManagementObject obj in objects) {
                    if (obj["SMBiosData"] != null) {
                        SMBIOSRawData = obj["SMBiosData"] as byte[];
                    }
                    obj.Dispose();
                }
                objects.Dispose();


                if (SMBIOSRawData != null) {
                    int index = 0;
                    byte type;
                    byte length;
                    ushort handle;
                    byte[] formattedSection;
                    Collection<string> unformattedSectionStrings = null;

                    while (index < SMBIOSRawData.Length) {
                        // If there are not enough bytes left to parse for another structure, then
                        // the scan for structures is done.
                        if ((SMBIOSRawData.Length - index - 4) < 0) {
                            break;
                        }

                        // These reads stay inside the array because the four-byte check above
                        // passed; the length read here feeds the next check.
                        type = SMBIOSRawData[index + HardwareDeviceManager.typeOffset];
                        length = SMBIOSRawData[index + HardwareDeviceManager.lengthOffset];
                        handle = (ushort)(SMBIOSRawData[index + HardwareDeviceManager.handleOffset]
                            | SMBIOSRawData[index + HardwareDeviceManager.handleOffset + 1] << 8);

                        // If the formatted section runs past the end of the raw data, the
                        // information obtained from WMI is not correctly structured, and further
                        // parsing will be halted.
                        if ((SMBIOSRawData.Length - index - length) < 0) {
                            break;
                        }

                        formattedSection = HardwareDeviceManager.GetSMBIOSFormattedSection(index, length);
                        // Strings begin right after the formatted section, because the length byte
                        // already includes the four header bytes.
                        unformattedSectionStrings = HardwareDeviceManager.GetSMBIOSUnformattedSectionStrings(index + length);
                        HardwareDeviceManager.smbiosStructures.Add(new SMBIOSStructure(type, length, handle, formattedSection, unformattedSectionStrings));

                        // If the type value of "127" (End-of-Table) has been found, then
                        // stop scanning for structure information.
                        if ((SMBIOSTYPE)type == SMBIOSTYPE.TYPE127) {
                            break;
                        }

                        // Advances past the formatted section, then past each string and its
                        // terminator, then one more byte for the zero that closes the set; a set
                        // with no strings is two zeros. Example: length 0x1B with the strings "AB"
                        // and "C" moves index by 27 + 3 + 2 + 1 = 33.
                        index += length;
                        if ((unformattedSectionStrings != null) && (unformattedSectionStrings.Count > 0)) {
                            foreach (string unformattedSectionString in unformattedSectionStrings) {
                                index += (unformattedSectionString.Length + 1);
                            }
                            index++;
                        }
                        else {
                            index += 2;
                        }
                    }
                }
                // Only type 17 entries are decoded; structures of other types are stored but not
                // read here.
                if (HardwareDeviceManager.smbiosStructures.Count > 0) {
                    for (int i = 0; i < smbiosStructures.Count; i++) {
                        switch (smbiosStructures[i].Type) {
                            case SMBIOSTYPE.TYPE017:
                                ParseMemoryDevice(smbiosStructures[i]);
                                break;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// A Type value under the OEM metadata key in HKLM takes priority over the hardware data.
        /// It is matched case-insensitively against four names, and any other text gives Notebook.
        /// When that value is absent, the chassis types from Win32_SystemEnclosure decide.
        /// </summary>
        public static MachineType GetMachineType () {
            ushort[] chassisTypes = { 0 };

            #region Standardize machine type
            Object obj = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\OEM\Metadata", "Type", null);
            if (obj != null) {
                if (String.Compare(Convert.ToString(obj), "Notebook", true) == 0) {
                    return MachineType.Notebook;
                }
                else if (String.Compare(Convert.ToString(obj), "Tablet", true) == 0) {
                    return MachineType.Tablet;
                }
                else if (String.Compare(Convert.ToString(obj), "Desktop", true) == 0) {
                    return MachineType.Desktop;
                }
                else if (String.Compare(Convert.ToString(obj), "AIO", true) == 0) {
                    return MachineType.AIO;
                }
                else {
                    return MachineType.Notebook;
                }
            }
            #endregion

            #region Standardize machine type
            // Only the first chassis type counts, because every branch returns: 10 maps to
            // Notebook, 3 to Desktop, 13 to AIO and anything else to Notebook. With no enclosure
            // object, the initial { 0 } array gives Notebook. A null ChassisTypes makes the
            // foreach throw, and the catch also returns Notebook.
            try {
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_SystemEnclosure");
                ManagementObjectCollection moc = mos.Get();

                #region ChassisTypes
                foreach (ManagementObject mo in moc) {
                    chassisTypes = (ushort[])mo.GetPropertyValue("ChassisTypes");
                }
                #endregion

                foreach (ushort chassisType in chassisTypes) {
                    if (chassisType == 10) {
                        return MachineType.Notebook;
                    }
                    else if (chassisType == 3) {
                        return MachineType.Desktop;
                    }
                    else if (chassisType == 13) {
                        return MachineType.AIO;
                    }
                    else {
                        return MachineType.Notebook; // Notebook is default 
                    }
                }
            }
            catch (Exception) {
                return MachineType.Notebook;
            }
            #endregion

            // Reached only when ChassisTypes is an empty array.
            return MachineType.Notebook; // Notebook is default 
        }

        /// <summary>
        /// Builds SNIDName from fixed positions in the serial number. It takes three characters
        /// from index 10, then five hex digits from index 13 turned into decimal and left-padded to
        /// six digits, then the character at 18, then the character at 19 as a number. Digits give
        /// 0 to 9 and letters give 10 upward, ignoring case. For example, hex "0001F" becomes
        /// "000031" and a final 'b' gives 11. A serial shorter than 20 characters or a middle part
        /// that is not hex throws, and SNIDName stays unchanged.
        /// </summary>
        private static void TransferSNID (String Machine_SerialNumber, ref String SNIDName) {
            try {
                String Machine_BarcodeDay = Machine_SerialNumber.Substring(10, 3);
                String Machine_BarcodeTime = Machine_SerialNumber.Substring(13, 5);
                String Machine_BarcodeMonth = Machine_SerialNumber.Substring(18, 1);
                Char Machine_BarcodeChar = Machine_SerialNumber[19];
                Machine_BarcodeTime = int.Parse(Machine_BarcodeTime, System.Globalization.NumberStyles.HexNumber).ToString();

                int BarcodeTimeLength = Machine_BarcodeTime.Length;
                // Pads only up to six digits. Five hex digits can reach seven decimal digits
                // (FFFFF is 1048575), and those are kept whole.
                for (int i = 0; i < (6 - BarcodeTimeLength); i++) {
                    Machine_BarcodeTime = "0" + Machine_BarcodeTime;
                }

                int intchar = Char.ToUpper(Machine_BarcodeChar);
                if (intchar >= 48 && intchar <= 57) {
                    intchar -= 48;
                }
                else {
                    intchar = (intchar - 65) + 10;
                }

                SNIDName = Machine_BarcodeDay + Machine_BarcodeTime + Machine_BarcodeMonth + intchar.ToString();
            }
            catch {
                return;
            }
        }

        /// <summary>
        /// Fills the drive cache once, using four Win32_DiskDrive queries with the same filter, one
        /// per property, and joins the results by position. The shared cache list comes back
        /// through the ref parameter, and showType picks which constructor sets HardDriveType. The
        /// whole body runs under the lock, and the nested GetModelName call takes the same lock
        /// again.
        /// </summary>
        public static void GetDeviceHardDrive (ref List<HardDriveName> _dicHardDriveInfo, Boolean showType = false) {
            lock (_pHardwareDeviceLock) {
                try {
                    HardwareDeviceManager._pReadWriteIni = new ReadWriteIni();

                    if (HardwareDeviceManager.dHardDriveInfo.Count == 0) {
                        //Get Model Name
                        HardwareDeviceManager.GetModelName(ref HardwareDeviceManager._strModelName);
                        // Each query has its own catch, so a failure in one property still lets
                        // the others load. The failed list stays shorter, and the join below then
                        // throws at the first missing index.
                        List<string> lstrHardDrivemodel = new List<string>();
                        List<string> lstrHardDriveinterfaceType = new List<string>();
                        List<string> lstrHardDriveSN = new List<string>();
                        List<ulong> lstHardDriveSize = new List<ulong>();

                        #region Name
                        try {
                            HardwareDeviceManager.Get_WMI_Info(@"select * from Win32_DiskDrive where (MediaType != NULL)", "Model", ref lstrHardDrivemodel);
                        }
                        catch {
                            LogDebug.Log.e("[ACCUtilities] Hard drive Caption Get Error");
                        }
                        #endregion
                        #region Type
                        try {
                            HardwareDeviceManager.Get_WMI_Info(@"select * from Win32_DiskDrive where (MediaType != NULL)", "InterfaceType", ref lstrHardDriveinterfaceType);
                        }
                        catch {
                            LogDebug.Log.e("[ACCUtilities] Hard drive InterfaceType Get Error");
                        }
                        #endregion
                        #region Size
                        try {
                            HardwareDeviceManager.Get_WMI_Info(@"select * from Win32_DiskDrive where (MediaType != NULL)", "Size", ref lstHardDriveSize);
                        }
                        catch {
                            LogDebug.Log.e("[ACCUtilities] Hard drive Size Get Error");
                        }
                        #endregion
                        #region SN
                        try {
                            HardwareDeviceManager.Get_WMI_Info(@"select * from Win32_DiskDrive where (MediaType != NULL)", "SerialNumber", ref lstrHardDriveSN);
                        }
                        catch {
                            LogDebug.Log.e("[ACCUtilities] Hard drive SerialNumber Get Error");
                        }
                        #endregion

                        _pReadWriteIni.GetIni("SpecialHWName", "HWName", ReadWriteIni.IniLocation.Programdata);

                        for (int i = 0; i < lstrHardDrivemodel.Count; i++) {
                            // Converts bytes to gibibytes, rounded to two places: 512110190592
                            // bytes gives 476.94, shown as "476.94GB". The other three lists are
                            // indexed by the model count, so any shorter list throws here. The
                            // outer catch then ends the loop with the drives added so far, and the
                            // ref parameter is not assigned.
                            decimal dResult = Math.Round((decimal)lstHardDriveSize[i] / new decimal(1024 * 1024 * 1024), 2);
                            String _strHDDSize = dResult + "GB";
                            if (!showType) {
                                // Without showType, the model string goes into both HardDriveType
                                // and HardModelName; with showType, HardDriveType holds the
                                // interface type.
                                HardwareDeviceManager.dHardDriveInfo.Add(new HardDriveName(HardwareDeviceManager.GetManufacturerFromModelName(lstrHardDrivemodel[i]), _strHDDSize, lstrHardDriveSN[i].Trim(), lstrHardDrivemodel[i]));
                            }
                            else {
                                HardwareDeviceManager.dHardDriveInfo.Add(new HardDriveName(HardwareDeviceManager.GetManufacturerFromModelName(lstrHardDrivemodel[i]), _strHDDSize, lstrHardDriveSN[i].Trim(), lstrHardDrivemodel[i], lstrHardDriveinterfaceType[i]));
                            }
                        }
                    }
                    _dicHardDriveInfo = HardwareDeviceManager.dHardDriveInfo;
                }
                catch {
                }
            }
        }

        //get Network adapter
        public static void GetDeviceNetwork (ref List<string> _lstrNetworkDevice) {
            // Lists the names of Win32_NetworkAdapter entries, excluding those whose Manufacturer
            // equals the literal in the query and those whose PNP device ID starts with ROOT\.
            // GetNicInfo matches adapters by these exact strings, so this list must be filled
            // before it runs.
            lock (_pHardwareDeviceLock) {
                try {
                    if (HardwareDeviceManager.lstrNetwork_adapter.Count == 0) {
                        // The backslash is doubled once, for the WQL string (LIKE has no escape),
                        // so the pattern matches a literal "ROOT\" prefix.
                        HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_NetworkAdapter WHERE Manufacturer != 'Microsoft' AND NOT PNPDeviceID LIKE 'ROOT\\%'", "Name", ref HardwareDeviceManager.lstrNetwork_adapter);
                    }
                    _lstrNetworkDevice = HardwareDeviceManager.lstrNetwork_adapter;
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Localized placeholder loaded by GetNicInfo and written to the IPv4 or IPv6 list when an
        /// adapter has no address of that kind.
        /// </summary>
        public static string str_disconnect = "";
        //Get ODD
        public static void GetDeviceODD (ref List<string> _lstrODDDevice) {
            // Caches the names of the Win32_CDROMDrive instances. As with every list cache here,
            // an empty result counts as "not fetched", so a machine with none repeats the query on
            // every call.
            lock (_pHardwareDeviceLock) {
                try {
                    if (HardwareDeviceManager.lstrODD.Count == 0) {
                        HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_CDROMDrive", "Name", ref HardwareDeviceManager.lstrODD);
                    }
                    _lstrODDDevice = HardwareDeviceManager.lstrODD;
                }
                catch {
                }
            }
        }

        //Get CPU Core count
        public static void GetCPUCore (ref String CPUCore) {
            // Returns NumberOfCores of the last Win32_Processor object. Because there is one such
            // object per processor package, a machine with several packages reports one package's
            // count, not a total.
            lock (_pHardwareDeviceLock) {
                try {
                    if (String.IsNullOrEmpty(HardwareDeviceManager._CPUCore)) {
                        HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_Processor", "NumberOfCores", ref HardwareDeviceManager._CPUCore);
                    }
                    CPUCore = HardwareDeviceManager._CPUCore;
                }
                catch {
                }
            }
        }

        //Get CPU L1 Cache size
        public static void GetCPUCacheL1 (ref String CPUCacheL1) {
            // Sums MaxCacheSize over every Win32_CacheMemory entry at level one (Level 3), so two
            // 32 KB entries give "64 KB". The text is rebuilt from L1CacheKB on each call,
            // including calls where the cache was already filled. The casts unbox, so Level must
            // arrive as UInt16 and MaxCacheSize as UInt32.
            lock (_pHardwareDeviceLock) {
                try {
                    if (string.IsNullOrEmpty(_CPUCacheL1)) {
                        HardwareDeviceManager.L1CacheKB = 0;
                        SelectQuery selQuery = new SelectQuery("Win32_CacheMemory");
                        ManagementObjectSearcher mosSearcher = new ManagementObjectSearcher(selQuery);

                        foreach (ManagementObject cacheMemory in mosSearcher.Get()) {
                            if ((UInt16)cacheMemory["Level"] == (UInt16)HardwareDeviceManager.CacheLevel.Level1) {
                                HardwareDeviceManager.L1CacheKB += (UInt32)cacheMemory["MaxCacheSize"];
                            }
                        }
                    }
                    HardwareDeviceManager._CPUCacheL1 = string.Format("{0} KB", HardwareDeviceManager.L1CacheKB.ToString());
                    CPUCacheL1 = HardwareDeviceManager._CPUCacheL1;
                }
                catch {
                }
            }
        }

        //Get CPU L2 Cache size
        public static void GetCPUCacheL2 (ref String CPUCacheL2) {
            // The " KB" suffix is added once, when the value is fetched. The string is then
            // non-empty, so later calls skip both steps. If the query throws, nothing is appended
            // and the next call tries again.
            lock (_pHardwareDeviceLock) {
                try {
                    if (String.IsNullOrEmpty(HardwareDeviceManager._CPUCacheL2)) {
                        HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_Processor", "L2CacheSize", ref HardwareDeviceManager._CPUCacheL2);
                        HardwareDeviceManager._CPUCacheL2 += " KB";
                    }
                    CPUCacheL2 = HardwareDeviceManager._CPUCacheL2;
                }
                catch {
                }
            }
        }

        //Get memory type
        public static void GetMemoryType (ref String Memorytype) {
            // Reads the raw SMBIOS table from the root\WMI namespace; ParseMemoryDevice sets
            // _MemoryType as a side effect. If every memory device reports "Unknown", the field
            // stays empty and the table is read again on the next call.
            lock (_pHardwareDeviceLock) {
                try {
                    if (String.IsNullOrEmpty(HardwareDeviceManager._MemoryType)) {
                        ManagementScope managementScope = new ManagementScope(@"\root\WMI");
                        SelectQuery selectQuery = new SelectQuery("MSSmBios_RawSMBiosTables");
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, selectQuery);
                        HardwareDeviceManager.GetSMBIOSRawData(searcher.Get());
                    }
                    Memorytype = HardwareDeviceManager._MemoryType;
                }
                catch {
                }
            }
        }

        //Get IP address
        public static void GetNicInfo (ref List<string> _lstrMAC, ref List<string> _lstrIPv4, ref List<string> _lstrIPv6) {
            // Builds the MAC, IPv4 and IPv6 lists for the adapters named in lstrNetwork_adapter.
            // It finds each adapter's Index through Win32_NetworkAdapter by name, then looks that
            // Index up in Win32_NetworkAdapterConfiguration. The queries run again while any of
            // the three lists is empty, and new entries are appended to whatever the lists already
            // hold. GetSystemInfoList clears all three together when ChangeNIC is set.
            lock (_pHardwareDeviceLock) {
                try {
                    // FindResource throws when the key is missing or no WPF application is
                    // running. The catch then leaves all three ref parameters as passed in.
                    str_disconnect = (string)System.Windows.Application.Current.FindResource("MUI_SYSTEM_INFO_DISCONNECTED");
                    if ((lstrMAC.Count == 0) || (lstrIPv4.Count == 0) || (lstrIPv6.Count == 0)) {
                        // Retrieve the network interface card.
                        System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

                        SelectQuery sQuery = new SelectQuery("Win32_NetworkAdapterConfiguration");
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher(sQuery);

                        SelectQuery adapterQuery = new SelectQuery("Win32_NetworkAdapter");
                        ManagementObjectSearcher adapterSearcher = new ManagementObjectSearcher(adapterQuery);

                        List<uint> lstIndex = new List<uint>();
                        // A name that matches several adapters adds each of their indexes, so the
                        // same configuration can be reported more than once.
                        foreach (String strAdapterName in lstrNetwork_adapter) {
                            foreach (ManagementObject adapter in adapterSearcher.Get()) {
                                if (strAdapterName == adapter["Name"].ToString()) {
                                    lstIndex.Add((UInt32)adapter["Index"]);
                                }
                            }
                        }

                        foreach (UInt32 u in lstIndex) {
                            foreach (ManagementObject obj in searcher.Get()) {
                                // searcher.Get() runs the configuration query again for every
                                // index in lstIndex.
                                UInt32 u32Index = (UInt32)obj["Index"];
                                String strIPv4 = "";
                                String strIPv6 = "";
                                if (u == u32Index) {
                                    String[] ipAddress = (String[])obj["IPAddress"];
                                    String strMACAddress = (String)obj["MACAddress"];

                                    if (ipAddress != null) {
                                        foreach (String strAddress in ipAddress) {
                                            // A colon marks an IPv6 address; otherwise it is IPv4.
                                            // So an adapter can add several entries to either
                                            // list, and the lists need not line up one-to-one
                                            // with the MAC list.
                                            if (strAddress.IndexOf(":") == -1) {
                                                lstrIPv4.Add(strAddress);
                                                strIPv4 = strAddress;
                                            }
                                            else {
                                                lstrIPv6.Add(strAddress);
                                                strIPv6 = strAddress;
                                            }
                                        }

                                        // An adapter with only IPv6 addresses still gets one IPv4
                                        // entry, the placeholder, and the other way round. One
                                        // IPv4 address plus two IPv6 addresses adds one IPv4 entry
                                        // and two IPv6 entries.
                                        if (strIPv4.Equals("")) {
                                            lstrIPv4.Add(str_disconnect);
                                        }

                                        if (strIPv6.Equals("")) {
                                            lstrIPv6.Add(str_disconnect);
                                        }
                                    }
                                    else {
                                        lstrIPv4.Add(str_disconnect);
                                        lstrIPv6.Add(str_disconnect);
                                    }

                                    // Each matched index adds exactly one MAC entry, "N/A" when
                                    // none is reported. The break stops scanning configurations
                                    // once the match is handled.
                                    if (strMACAddress != null) {
                                        lstrMAC.Add(strMACAddress);
                                        break;
                                    }
                                    else {
                                        lstrMAC.Add("N/A");
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    _lstrMAC = lstrMAC;
                    _lstrIPv4 = lstrIPv4;
                    _lstrIPv6 = lstrIPv6;
                }
                catch {
                }
            }
        }

        //FUB, DLR Get
        public static void GetFUBDLRInfo (ref String FUB_str, ref String DLR_str) {
            // Runs without the shared lock. The string from FUB.GetFUBString is split on commas,
            // and the text after '=' in the second and third parts becomes the two values, so
            // "x,a=1,b=2" gives 1 and 2. The values "", "EMPTY" and "ERROR" are reported as "N/A".
            // When both fields are already cached, neither ref parameter is written.
            try {
                if (String.IsNullOrEmpty(HardwareDeviceManager._FUB) || String.IsNullOrEmpty(HardwareDeviceManager._DLR)) {
                    String str = FUB.GetFUBString();

                    String[] arstr1 = str.Split(',');

                    #region *FUB
                    String[] FUB_str1 = arstr1[1].Split('=');
                    // The cache is written before the check. When the caller passes _FUB itself by
                    // ref, as GetSystemInfoList does, the "N/A" written next also replaces the raw
                    // value in the cache.
                    _FUB = FUB_str1[1];
                    if (HardwareDeviceManager._FUB.Equals("") || HardwareDeviceManager._FUB.Equals("EMPTY") || HardwareDeviceManager._FUB.Equals("ERROR")) {
                        FUB_str = "N/A";
                    }
                    else {
                        FUB_str = HardwareDeviceManager._FUB;
                    }
                    #endregion

                    #region *DLR
                    String[] DLR_str1 = arstr1[2].Split('=');
                    _DLR = DLR_str1[1];
                    if (HardwareDeviceManager._DLR.Equals("") || HardwareDeviceManager._DLR.Equals("EMPTY") || HardwareDeviceManager._DLR.Equals("ERROR")) {
                        DLR_str = "N/A";
                    }
                    else {
                        DLR_str = HardwareDeviceManager._DLR;
                    }
                    #endregion
                }
            }
            catch {
                // A failure partway through, such as a string with fewer than three comma parts,
                // falls back to mapping whatever is cached. If _FUB was set before the failure,
                // this mapping uses the new value.
                if (HardwareDeviceManager._FUB.Equals("") || HardwareDeviceManager._FUB.Equals("EMPTY") || HardwareDeviceManager._FUB.Equals("ERROR")) {
                    FUB_str = "N/A";
                }
                else {
                    FUB_str = HardwareDeviceManager._FUB;
                }

                if (HardwareDeviceManager._DLR.Equals("") || HardwareDeviceManager._DLR.Equals("EMPTY") || HardwareDeviceManager._DLR.Equals("ERROR")) {
                    DLR_str = "N/A";
                }
                else {
                    DLR_str = HardwareDeviceManager._DLR;
                }
            }
        }

        //Battery device
        public static void GetDeviceBattery (ref List<string> _lstrBatteryDevice) {
            // Caches the names of the Win32_Battery instances. An empty list makes
            // GetSystemInfoList skip the battery row, and the query repeats on each call.
            lock (_pHardwareDeviceLock) {
                try {
                    if (HardwareDeviceManager.lstrPower_Source.Count == 0) {
                        HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_Battery", "Name", ref HardwareDeviceManager.lstrPower_Source);
                    }
                    _lstrBatteryDevice = HardwareDeviceManager.lstrPower_Source;
                }
                catch {
                }
            }
        }

        //Get UUID
        public static void GetUUID (ref String UUID) {
            // Caches the UUID of the last Win32_ComputerSystemProduct object as text.
            lock (_pHardwareDeviceLock) {
                try {
                    if (String.IsNullOrEmpty(HardwareDeviceManager._strUUID)) {
                        HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_ComputerSystemProduct", "UUID", ref HardwareDeviceManager._strUUID);
                    }
                    UUID = HardwareDeviceManager._strUUID;
                }
                catch {
                }
            }
        }

        //Get BIOS Date
        public static void GetBiosDate (ref String BiosDateStr) {
            // ReleaseDate is a WMI datetime string that starts with the year, month and day
            // digits. The first eight characters are cut 4, 2 and 2 and joined with slashes, so
            // "YYYYMMDD..." becomes "YYYY/MM/DD". The raw string stays cached. A value shorter
            // than eight characters throws, and BiosDateStr stays as passed in.
            lock (_pHardwareDeviceLock) {
                try {
                    if (String.IsNullOrEmpty(HardwareDeviceManager._strBiosDate)) {
                        HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_BIOS", "ReleaseDate", ref HardwareDeviceManager._strBiosDate);
                    }

                    BiosDateStr = HardwareDeviceManager._strBiosDate.Substring(0, 4) + "/" + HardwareDeviceManager._strBiosDate.Substring(4, 2) + "/" + HardwareDeviceManager._strBiosDate.Substring(6, 2);
                }
                catch (Exception) {
                }
            }
        }

        //Get Computer Name
        public static void GetComputerName (ref String PCName) {
            // Caches the Name from Win32_ComputerSystem without any domain; GetSystemInfoList adds
            // the domain when one is cached.
            lock (_pHardwareDeviceLock) {
                try {
                    if (String.IsNullOrEmpty(HardwareDeviceManager._strComputerName)) {
                        HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_ComputerSystem", "Name", ref HardwareDeviceManager._strComputerName);
                    }
                    PCName = HardwareDeviceManager._strComputerName;
                }
                catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Caches the Domain from Win32_ComputerSystem. GetSystemInfoList calls this only when no
        /// workgroup was found.
        /// </summary>
        public static void GetDomain (ref String Domain) {
            lock (_pHardwareDeviceLock) {
                try {
                    if (String.IsNullOrEmpty(HardwareDeviceManager._strDomain)) {
                        HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_ComputerSystem", "Domain", ref HardwareDeviceManager._strDomain);
                    }
                    Domain = HardwareDeviceManager._strDomain;
                }
                catch (Exception) {
                }
            }
        }

        /// <summary>
        /// A null Workgroup makes ToString throw inside Get_WMI_Info. The catch here swallows it
        /// and the cache stays empty, which GetSystemInfoList reads as "no workgroup".
        /// </summary>
        public static void GetWorkGroup (ref String WorkGroup) {
            lock (_pHardwareDeviceLock) {
                try {
                    if (String.IsNullOrEmpty(HardwareDeviceManager._strWorkGroup)) {
                        HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_ComputerSystem", "Workgroup", ref HardwareDeviceManager._strWorkGroup);
                    }
                    WorkGroup = HardwareDeviceManager._strWorkGroup;
                }
                catch (Exception) {
                }
            }
        }

        //Get SystemModelName
        public static void GetModelName (ref String ModelName) {
            // Caches the Model of the last Win32_ComputerSystem object. GetDeviceHardDrive also
            // calls it while already holding the lock.
            lock (_pHardwareDeviceLock) {
                try {
                    if (String.IsNullOrEmpty(HardwareDeviceManager._strModelName)) {
                        HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_ComputerSystem", "Model", ref HardwareDeviceManager._strModelName);
                    }
                    ModelName = HardwareDeviceManager._strModelName;
                }
                catch (Exception) {
                }
            }
        }

        //Get SerialNumber
        public static void GetSerialNumber (ref String SerialNumber) {
            // Caches the serial number from Win32_BIOS. TransferSNID reads fixed positions up to
            // index 19 of this value.
            lock (_pHardwareDeviceLock) {
                try {
                    if (String.IsNullOrEmpty(HardwareDeviceManager._strSerialNumber)) {
                        HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_BIOS", "SerialNumber", ref HardwareDeviceManager._strSerialNumber);
                    }

                    SerialNumber = HardwareDeviceManager._strSerialNumber;
                }
                catch (Exception) {
                }
            }
        }

        //Get SMBIOS to SN
        public static void GetSNID (ref String SNID) {
            // Recomputes the SNID from the cached serial on every call. If TransferSNID fails, the
            // previous _strSNID is returned, which is empty until a conversion succeeds.
            lock (_pHardwareDeviceLock) {

                try {
                    if (String.IsNullOrEmpty(HardwareDeviceManager._strSerialNumber)) {
                        HardwareDeviceManager.GetSerialNumber(ref HardwareDeviceManager._strSerialNumber);
                    }

                    HardwareDeviceManager.TransferSNID(HardwareDeviceManager._strSerialNumber, ref HardwareDeviceManager._strSNID);
                    SNID = HardwareDeviceManager._strSNID;
                }
                catch {
                }
            }
        }

        //get system information to UI
        public static List<MySystemInfoStructure> GetSystemInfoList (bool ChangeDevice = false, bool ChangeODDDevice = false, bool ChangeNIC = false) {
            // Builds the display rows in a fixed order: machine identity, OS, CPU, memory size,
            // graphics, network adapters, CD-ROM drive names, CPU details, memory type, UUID, BIOS
            // date, names, NIC addresses, FUB and DLR, drives, audio, battery and BIOS version.
            // Each section has its own try, so a failure drops only its rows. ChangeDevice clears
            // the drive and battery caches first, ChangeODDDevice the drive-name list, and
            // ChangeNIC the adapter names and all three address lists.
            List<MySystemInfoStructure> KnowMySystemInfo = new List<MySystemInfoStructure>();
            string str_SystemName = string.Empty; //OS version
            string str_CPUName = string.Empty; //CPU name
            string _strDDR = string.Empty; //memory size
            string _strBIOSVersion = string.Empty; //BIOS version
            List<string> lstrAudioDevice = new List<string>(8);
            List<string> lstrGraphicsDevice = new List<string>(8);
            // Class names of sections that threw, used at the end to look for fallback rows; only
            // "Display", "Net" and "MEDIA" there can add rows.
            List<string> lstrFailedClass = new List<string>();
            try {
                HardwareDeviceManager.GetModelName(ref HardwareDeviceManager._strModelName);
                KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Machine.ToString(), DeviceName.ModelName.ToString(), HardwareDeviceManager._strModelName));
                LogDebug.Log.i("[ACCUtilities] Product Model Name : " + HardwareDeviceManager._strModelName);
            }
            catch {
                LogDebug.Log.e("[ACCUtilities] Product Model Name Get Error");
            }

            try {
                HardwareDeviceManager.GetSerialNumber(ref HardwareDeviceManager._strSerialNumber);
                if (!String.IsNullOrEmpty(HardwareDeviceManager._strSerialNumber)) {
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Machine.ToString(), DeviceName.SerialNumber.ToString(), HardwareDeviceManager._strSerialNumber));
                    LogDebug.Log.i("[ACCUtilities] Product Serial Number : " + HardwareDeviceManager._strSerialNumber);
                }
                else {
                    LogDebug.Log.e("[ACCUtilities] The machine no serial number");
                }
            }
            catch {
                LogDebug.Log.e("[ACCUtilities] Product Serial Number Get Error");
            }

            try {
                // The SNID is attempted only when a serial number exists, because TransferSNID
                // derives it from the serial.
                if (!String.IsNullOrEmpty(HardwareDeviceManager._strSerialNumber)) {
                    HardwareDeviceManager.GetSNID(ref HardwareDeviceManager._strSNID);
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Machine.ToString(), DeviceName.SNID.ToString(), HardwareDeviceManager._strSNID));
                    LogDebug.Log.i("[ACCUtilities] Product SNID : " + HardwareDeviceManager._strSNID);
                }
                else {
                    LogDebug.Log.e("[ACCUtilities] The machine no serial number");
                }
            }
            catch {
                LogDebug.Log.e("[ACCUtilities] Product SNID Get Error");
            }

            //write OS
            try {
                string str_Arch = string.Empty;
                // Two queries on Win32_OperatingSystem; the row text is Caption and OSArchitecture
                // joined by a space.
                HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_OperatingSystem", "OSArchitecture", ref str_Arch);

                HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_OperatingSystem", "Caption", ref str_SystemName);
                KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.System.ToString(), DeviceName.OperatingSystem.ToString(), str_SystemName + " " + str_Arch));
                LogDebug.Log.i("[ACCUtilities] OperatingSystem Name : " + str_SystemName + str_Arch);
            }
            catch {
                LogDebug.Log.e("[ACCUtilities] OperatingSystem Name Get Error");
            }
            //write cpu name
            try {
                HardwareDeviceManager.Get_WMI_Info(@"SELECT Name FROM Win32_Processor", "Name", ref str_CPUName);

                KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.System.ToString(), DeviceName.Processor.ToString(), str_CPUName));
                LogDebug.Log.i("[ACCUtilities] CPU Name : " + str_CPUName);
            }
            catch {
                LogDebug.Log.e("[ACCUtilities] CPU Name Get Error");
            }
            //write memory size
            try {
                UInt64 _iMemorySize = 0;
                // Capacity is summed over all modules and then divided by 2^30 with integer
                // division, so the result truncates. Two modules of 4294967296 bytes give "8GB",
                // while a total of 8000000000 bytes gives "7GB".
                HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_PhysicalMemory", "Capacity", ref _iMemorySize);
                _iMemorySize = _iMemorySize / 1024 / 1024 / 1024;
                _strDDR = _iMemorySize.ToString() + "GB";
                KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.Memory.ToString(), _strDDR));
                LogDebug.Log.i("[ACCUtilities] Memory Size : " + _strDDR);
            }
            catch {
                LogDebug.Log.e("[ACCUtilities] Memory Size Get Error");
            }
            //write graphics device
            try {
                HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_VideoController", "Description", ref lstrGraphicsDevice);
                int iGraphics_Count = 0;
                lstrGraphicsDevice.ForEach((string strName) => {
                    iGraphics_Count++;
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.GraphicsDevice.ToString(), strName));
                    LogDebug.Log.i("[ACCUtilities] Graphics Device Name " + iGraphics_Count.ToString() + " :" + strName);
                });
            }
            catch {
                lstrFailedClass.Add("Display");
                LogDebug.Log.e("[ACCUtilities] Graphics Device Name Get Error");
            }

            //write network device
            try {
                // Clearing first forces GetDeviceNetwork to query again. This must come before the
                // NIC section, which matches adapters by the names in this list.
                if (ChangeNIC) {
                    HardwareDeviceManager.lstrNetwork_adapter.Clear();
                }
                HardwareDeviceManager.GetDeviceNetwork(ref HardwareDeviceManager.lstrNetwork_adapter);

                int iNetwork_Count = 0;
                HardwareDeviceManager.lstrNetwork_adapter.ForEach((string strName) => {
                    iNetwork_Count++;
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.NetworkDevice.ToString(), strName));
                    LogDebug.Log.i("[ACCUtilities] Network adapter Name " + iNetwork_Count.ToString() + " :" + strName);
                });
            }
            catch {
                lstrFailedClass.Add("Net");
                LogDebug.Log.e("[ACCUtilities] Network adapter Name Get Error");
            }

            //write ODD device
            try {
                if (ChangeODDDevice) {
                    HardwareDeviceManager.lstrODD.Clear();
                }
                HardwareDeviceManager.GetDeviceODD(ref HardwareDeviceManager.lstrODD);

                int iODD_Count = 0;
                HardwareDeviceManager.lstrODD.ForEach((string strName) => {
                    iODD_Count++;
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.ODDDevice.ToString(), strName));
                    LogDebug.Log.i("[ACCUtilities] ODD Name " + iODD_Count.ToString() + " :" + strName);
                });
            }
            catch {
                lstrFailedClass.Add("ODD");
                LogDebug.Log.e("[ACCUtilities] ODD Name Get Error");
            }

            //write cpu core ,see how many cores are in machine
            try {
                // GetCPUCore catches its own errors, so a failed query still adds a row holding
                // whatever _CPUCore held before. The catch here runs only for faults in this block
                // itself, and the same holds for the other cached getters below.
                HardwareDeviceManager.GetCPUCore(ref HardwareDeviceManager._CPUCore);
                KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.CPUCore.ToString(), HardwareDeviceManager._CPUCore));
                LogDebug.Log.i("[ACCUtilities] CPU Core  :" + HardwareDeviceManager._CPUCore);
            }
            catch {
                lstrFailedClass.Add("CPUCore");
                LogDebug.Log.e("[ACCUtilities] CPU Core Get Error");
            }
            //write CPU Cache size
            try {
                HardwareDeviceManager.GetCPUCacheL1(ref HardwareDeviceManager._CPUCacheL1);
                KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.CPUCacheL1.ToString(), HardwareDeviceManager._CPUCacheL1));
            }
            catch {
                // Failures of the L1 and L2 cache reads are recorded under "CPUCore", the same
                // class as the core count.
                lstrFailedClass.Add("CPUCore");
            }
            try {
                HardwareDeviceManager.GetCPUCacheL2(ref HardwareDeviceManager._CPUCacheL2);
                KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.CPUCacheL2.ToString(), HardwareDeviceManager._CPUCacheL2));
            }
            catch {
                lstrFailedClass.Add("CPUCore");
            }

            //write memory type
            try {
                HardwareDeviceManager.GetMemoryType(ref HardwareDeviceManager._MemoryType);
                KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.MemoryType.ToString(), HardwareDeviceManager._MemoryType));
                LogDebug.Log.i("[ACCUtilities] Memory Type  :" + HardwareDeviceManager._MemoryType);
            }
            catch {
                lstrFailedClass.Add("MemoryType");
                LogDebug.Log.e("[ACCUtilities] Memory Type Get Error");
            }

            #region Write UUID
            try {
                HardwareDeviceManager.GetUUID(ref HardwareDeviceManager._strUUID);
                KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.UUID.ToString(), HardwareDeviceManager._strUUID));
                LogDebug.Log.i("[ACCUtilities] UUID  :" + HardwareDeviceManager._strUUID);
            }
            catch {
                lstrFailedClass.Add("UUID");
                LogDebug.Log.e("[ACCUtilities] UUID Get Error");
            }
            #endregion
            #region write BIOS date
            try {
                String strBiosDate = string.Empty;
                HardwareDeviceManager.GetBiosDate(ref strBiosDate);
                KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.BiosDate.ToString(), strBiosDate));
                LogDebug.Log.i("[ACCUtilities] BIOS release Date  :" + strBiosDate);
            }
            catch {
                lstrFailedClass.Add("BIOSDate");
                LogDebug.Log.e("[ACCUtilities] BIOS Date Get Error");
            }
            #endregion

            #region write computer name and workgroup
            try {
                HardwareDeviceManager.GetComputerName(ref HardwareDeviceManager._strComputerName);
                // _strDomain is filled only by GetDomain further down, and only when there is no
                // workgroup. The domain suffix therefore appears only when an earlier call already
                // cached a domain longer than one character.
                if (HardwareDeviceManager._strDomain.Length > 1) {
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.ComputerName.ToString(), HardwareDeviceManager._strComputerName + "." + HardwareDeviceManager._strDomain));
                }
                else {
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.ComputerName.ToString(), HardwareDeviceManager._strComputerName));
                }

                LogDebug.Log.i("[ACCUtilities] Computer Name Date  :" + HardwareDeviceManager._strComputerName);
            }
            catch {
                lstrFailedClass.Add(" ComputerName");
                LogDebug.Log.e("[ACCUtilities]  Computer Name Get Error");
            }
            try {
                HardwareDeviceManager.GetWorkGroup(ref HardwareDeviceManager._strWorkGroup);
                // An empty workgroup leads to the domain lookup, so one call never adds both a
                // WorkGroup row and a Domain row.
                if (!HardwareDeviceManager._strWorkGroup.Equals("")) {
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.WorkGroup.ToString(), HardwareDeviceManager._strWorkGroup));
                }
                else {
                    try {
                        HardwareDeviceManager.GetDomain(ref HardwareDeviceManager._strDomain); //domain

                        if (!HardwareDeviceManager._strDomain.Equals("")) {
                            KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.Domain.ToString(), HardwareDeviceManager._strDomain));
                        }
                        LogDebug.Log.i("[ACCUtilities] Domain  :" + HardwareDeviceManager._strDomain);
                    }

                    catch {
                        lstrFailedClass.Add("Domain");
                        LogDebug.Log.e("[ACCUtilities]  Domain Get Error");
                    }
                }
                LogDebug.Log.i("[ACCUtilities] WorkGroup  :" + HardwareDeviceManager._strWorkGroup);
            }
            catch {
                lstrFailedClass.Add("WorkGroup");
                LogDebug.Log.e("[ACCUtilities]  WorkGroup Get Error");
            }
            #endregion

            #region write LAN1/LAN2/LAN3[8]/LAN4[9] MAC [10] [11]
            try {
                // All three address lists are cleared together because GetNicInfo refills only
                // while one of them is empty, and it appends to the others.
                if (ChangeNIC) {
                    HardwareDeviceManager.lstrMAC.Clear();
                    HardwareDeviceManager.lstrIPv4.Clear();
                    HardwareDeviceManager.lstrIPv6.Clear();
                }

                HardwareDeviceManager.GetNicInfo(ref HardwareDeviceManager.lstrMAC, ref HardwareDeviceManager.lstrIPv4, ref HardwareDeviceManager.lstrIPv6);
                // MAC, IPv4 and IPv6 rows are emitted as three separate runs, not grouped by
                // adapter.
                for (int i = 0; i < HardwareDeviceManager.lstrMAC.Count; i++) {
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.MACAddress.ToString(), HardwareDeviceManager.lstrMAC[i]));
                }
                for (int i = 0; i < HardwareDeviceManager.lstrIPv4.Count; i++) {
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.IPv4.ToString(), HardwareDeviceManager.lstrIPv4[i]));
                }
                for (int i = 0; i < HardwareDeviceManager.lstrIPv6.Count; i++) {
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.IPv6.ToString(), HardwareDeviceManager.lstrIPv6[i]));
                }
            }
            catch {
            }
            #endregion

            #region write FUB, DLR
            try {
                // The rows read _FUB and _DLR after the call, when they already hold the mapped
                // text, so placeholder values appear as "N/A".
                HardwareDeviceManager.GetFUBDLRInfo(ref HardwareDeviceManager._FUB, ref HardwareDeviceManager._DLR);
                KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.System.ToString(), DeviceName.FUB.ToString(), HardwareDeviceManager._FUB));
                KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.System.ToString(), DeviceName.DLR.ToString(), HardwareDeviceManager._DLR));
            }
            catch {
            }
            #endregion

            #region write Hard drive device
            try {
                if (ChangeDevice) {
                    HardwareDeviceManager.dHardDriveInfo.Clear();
                }
                // showType is false, so each drive's HardDriveType holds the model string.
                HardwareDeviceManager.GetDeviceHardDrive(ref HardwareDeviceManager.dHardDriveInfo, false);

                for (int i = 0; i < HardwareDeviceManager.dHardDriveInfo.Count; i++) {
                    // strHDName feeds only the log line.
                    String strHDName = dHardDriveInfo[i].HardDriveSize + ", " + dHardDriveInfo[i].HardDeviceName + ", " + dHardDriveInfo[i].HardDriveType;
                    // Each drive adds three rows: the manufacturer label, then a row labelled
                    // HardDriveType that carries HardDriveSN, then the size text.
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.HardDrive.ToString(), dHardDriveInfo[i].HardDeviceName));
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.HardDriveType.ToString(), dHardDriveInfo[i].HardDriveSN));
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.HardDriveSize.ToString(), dHardDriveInfo[i].HardDriveSize));
                    LogDebug.Log.i("[ACCUtilities] Hard Device Name " + i.ToString() + " :" + strHDName);
                }
            }
            catch {
                LogDebug.Log.e("[ACCUtilities] Hard Device Name Get Error");
            }
            #endregion

            #region write Audio device
            try {
                Get_WMI_Info(@"SELECT * FROM Win32_SoundDevice", "Name", ref lstrAudioDevice);
                int iAudio_Count = 0;
                lstrAudioDevice.ForEach((string strName) => {
                    string strTest = strName.ToUpper();
                    // Names that contain VIRTUAL in any case are skipped and do not advance the
                    // count.
                    if (strTest.IndexOf("VIRTUAL") == -1) {
                        iAudio_Count++;
                        KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.AudioDevice.ToString(), strName));
                        LogDebug.Log.i("[ACCUtilities] Audio Device Name " + iAudio_Count.ToString() + " :" + strName);
                    }
                });
            }
            catch {
                lstrFailedClass.Add("MEDIA");
                LogDebug.Log.e("[ACCUtilities] Audio Device Name Get Error");
            }
            #endregion

            #region write battery device
            try {
                if (ChangeDevice) {
                    HardwareDeviceManager.lstrPower_Source.Clear();
                }
                HardwareDeviceManager.GetDeviceBattery(ref HardwareDeviceManager.lstrPower_Source);
                // With no Win32_Battery instance, no battery row is added at all.
                if (HardwareDeviceManager.lstrPower_Source.Count > 0) {
                    SYSTEM_POWER_STATUS powerstatus = new SYSTEM_POWER_STATUS();
                    GetSystemPowerStatus(out powerstatus);
                    string _strBPowerInfo = string.Empty;
                    // A full charge takes priority over the AC test. Otherwise the AC status picks
                    // between the other two resource strings, each formatted with the percentage,
                    // so 57 percent on mains gives the "MySystem_BatteryAvailable" text with 57
                    // inserted.
                    if (powerstatus.BatteryLifePercent == 100) {
                        _strBPowerInfo = (string)System.Windows.Application.Current.FindResource("MySystem_BatteryFull");
                        _strBPowerInfo = string.Format(_strBPowerInfo, "(100%)");
                    }
                    else if (powerstatus.ACLineStatus == 1) {
                        _strBPowerInfo = (string)System.Windows.Application.Current.FindResource("MySystem_BatteryAvailable");
                        _strBPowerInfo = string.Format(_strBPowerInfo, powerstatus.BatteryLifePercent.ToString());
                    }
                    else {
                        _strBPowerInfo = (string)System.Windows.Application.Current.FindResource("MySystem_BatteryRemaining");
                        _strBPowerInfo = string.Format(_strBPowerInfo, powerstatus.BatteryLifePercent.ToString());
                    }
                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.BatteryDevice.ToString(), _strBPowerInfo));
                    LogDebug.Log.i("[ACCUtilities] Battery Power : " + _strBPowerInfo);
                }
            }
            catch {
                LogDebug.Log.e("[ACCUtilities] Battery Name Get Error");
            }
            #endregion

            //write bios version
            try {
                string strTemp = string.Empty;
                string _BiosVender = string.Empty;
                string _BiosVersion = string.Empty;
                HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_BIOS", "Manufacturer", ref strTemp);
                // The row shows SMBIOSBIOSVersion as returned, without changes.
                HardwareDeviceManager.Get_WMI_Info(@"SELECT * FROM Win32_BIOS", "SMBIOSBIOSVersion", ref _BiosVersion);
                _BiosVender = strTemp.Replace(" ", ""); //BIOS Manufacture
                _strBIOSVersion = _BiosVersion;
                KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.BiosVersion.ToString(), _strBIOSVersion));
                LogDebug.Log.i("[ACCUtilities] BIOS Version : " + _strBIOSVersion);
            }
            catch {
                LogDebug.Log.e("[ACCUtilities] BIOS Version Get Error");
            }

            // For each local hardware entry from HWInformation whose HWClass equals a failed class
            // name (compared with case), the machine INI file is checked for a section of that
            // name keyed by HWID. When the key exists, HWDescr is added under the matching row
            // label; the INI value is only compared with the default.
            if (lstrFailedClass.Count > 0) {
                HardwareDeviceManager._pHWInformation = new HWInformation();
                List<HWInformation.HardWareInfo> arlHWInfo = HardwareDeviceManager._pHWInformation.BuildLocalHWInfo();

                foreach (HWInformation.HardWareInfo hwInfo in arlHWInfo) {
                    foreach (string str in lstrFailedClass) {
                        if (string.Compare(hwInfo.HWClass, str) == 0) {
                            StringBuilder returnvalue = new StringBuilder(255);
                            String strMachineInfoIniPath = @"C:\OEM\CareCenter\Machine_infomation.ini";
                            GetPrivateProfileString(str, hwInfo.HWID, "Error", returnvalue, 255, strMachineInfoIniPath);
                            // GetPrivateProfileString copies "Error" when the key is absent, and
                            // this comparison ignores case, so a stored value of "error" also
                            // counts as absent.
                            if (string.Compare(returnvalue.ToString(), "Error", true) != 0) {
                                if (string.Compare(str, "Display", true) == 0) {
                                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.GraphicsDevice.ToString(), hwInfo.HWDescr));
                                }
                                else if (string.Compare(str, "Net", true) == 0) {
                                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.NetworkDevice.ToString(), hwInfo.HWDescr));
                                }
                                else if (string.Compare(str, "MEDIA", true) == 0) {
                                    KnowMySystemInfo.Add(new MySystemInfoStructure(DeviceType.Device.ToString(), DeviceName.AudioDevice.ToString(), hwInfo.HWDescr));
                                }
                            }
                        }
                    }
                }
            }
            // Rows come back in insertion order, so any fallback rows follow the BIOS version row.
            return KnowMySystemInfo;
        }
    }
}
