/*
 * Tests for hardware and environment queries that read their WMI data from the file named by the
 * WMI_DATA_FILE variable. WmiTest resets the registry and points that variable at Data/Machine.xml
 * before each test. Its UseWmi also accepts inline instances, which it wraps in a <WMI> root and
 * writes to a new file. The registry, set through Machine, is checked before that data where both
 * can answer, as the machine-type and WMI fallback tests show. CommandTests run shell commands and
 * capture what they print on Console.Out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.DiagnosticPlugin;
using Alririo.CareCenter.Plugin.ACCPlugin;
using Xunit;

namespace Alririo.CareCenter.Tests
{
    /// <summary>Points the WMI stand-in at a machine's data for the length of a test.</summary>
    public abstract class WmiTest : IDisposable
    {
        /// <summary>
        /// Resolved against the test assembly's base folder, so the data file has to be deployed
        /// next to the test binaries.
        /// </summary>
        protected static readonly string MachineData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Machine.xml");

        /// <summary>
        /// Runs before every fact, as xUnit builds a new instance for each one.
        /// </summary>
        protected WmiTest()
        {
            Machine.ResetRegistry();
            UseWmi(MachineData);
        }

        /// <summary>Uses a data file, or WMI instances given as XML.</summary>
        protected static void UseWmi(string fileOrInstances)
        {
            // A leading "<" marks inline instances rather than a path. They are wrapped in a
            // single <WMI> root element and written to a fresh folder, so each call gets its own
            // file.
            if (fileOrInstances.StartsWith("<"))
            {
                string file = Path.Combine(Machine.NewFolder(), "wmi.xml");
                File.WriteAllText(file, "<WMI>" + fileOrInstances + "</WMI>");
                fileOrInstances = file;
            }
            // Setting the variable is all it takes to switch data mid-test, as the machine-type
            // test does several times.
            Environment.SetEnvironmentVariable("WMI_DATA_FILE", fileOrInstances);
        }

        public virtual void Dispose()
        {
            // Clears the variable, so later tests that do not derive from WmiTest do not read this
            // machine's data.
            Environment.SetEnvironmentVariable("WMI_DATA_FILE", null);
        }
    }

    public class HardwareDeviceManagerTests : WmiTest
    {
        [Fact]
        public void TheHardwareGetters_ReadOneMachine()
        {
            // Each getter writes its answer into the same ref variable, which is why the domain
            // check sets it to null before its call.
            string text = null;
            HardwareDeviceManager.GetModelName(ref text);
            Assert.Equal("Aspire A515-56", text);
            HardwareDeviceManager.GetSerialNumber(ref text);
            Assert.Equal("NXA1BSA0031230A1F37b00", text);
            HardwareDeviceManager.GetSNID(ref text);
            Assert.Equal("123041459711", text);
            HardwareDeviceManager.GetCPUCore(ref text);
            Assert.Equal("4", text);
            HardwareDeviceManager.GetCPUCacheL1(ref text);
            Assert.Equal("80 KB", text);
            HardwareDeviceManager.GetCPUCacheL2(ref text);
            Assert.Equal("5120 KB", text);
            HardwareDeviceManager.GetUUID(ref text);
            Assert.Equal("4C4C4544-0031-3610-8056-B4C04F4A3232", text);
            HardwareDeviceManager.GetBiosDate(ref text);
            Assert.Equal("2021/03/15", text);
            HardwareDeviceManager.GetComputerName(ref text);
            Assert.Equal("DESKTOP-AL1", text);
            HardwareDeviceManager.GetWorkGroup(ref text);
            Assert.Equal("WORKGROUP", text);
            text = null; // the domain is the workgroup's value too: it must be handed back, not left over
            HardwareDeviceManager.GetDomain(ref text);
            Assert.Equal("WORKGROUP", text);

            List<string> list = null;
            // The adapter names are expected in the order the data file lists them.
            HardwareDeviceManager.GetDeviceNetwork(ref list);
            Assert.Equal(new[] { "Intel(R) Wi-Fi 6 AX201 160MHz", "Realtek PCIe GbE Family Controller" }, list);
            HardwareDeviceManager.GetDeviceODD(ref list);
            Assert.Equal(new[] { "HL-DT-ST DVDRAM GUE1N" }, list);
            HardwareDeviceManager.GetDeviceBattery(ref list);
            Assert.Equal(new[] { "AP18C8K" }, list);
        }

        [Fact]
        public void GetMemoryType_ParsesTheSmbiosTable_AndHandsTheTypeBack()
        {
            // Starts empty, so the check proves the type was written back through the ref.
            string memoryType = string.Empty;
            HardwareDeviceManager.GetMemoryType(ref memoryType);
            Assert.Equal("DDR4", memoryType);
        }

        [Fact]
        public void MemoryDevice_NamesTheSmbiosTypeByte()
        {
            // Only the type byte varies; every other constructor argument is zero or null, and
            // MemoryType is expected to depend on that byte alone.
            Func<byte, string> name = code => new MemoryDevice(0, 0, 0, 0, 0, null, null, code, 0, 0, null, null, null, null).MemoryType;
            Assert.Equal("DDR3", name(0x18));
            Assert.Equal("LPDDR4", name(0x1E));
            Assert.Equal("DDR5", name(0x22));
            // Codes outside the known set, whether low or high, are named "Unknown".
            Assert.Equal("Unknown", name(0x02));
            Assert.Equal("Unknown", name(0xF0));
        }

        [Fact]
        public void GetDeviceHardDrive_ListsTheDisksWithAMediaType()
        {
            List<HardwareDeviceManager.HardDriveName> drives = null;
            // The first call creates the list from null. It is then cleared and filled again, so
            // the checks see what a second call produced on its own.
            HardwareDeviceManager.GetDeviceHardDrive(ref drives, true);
            drives.Clear();
            HardwareDeviceManager.GetDeviceHardDrive(ref drives, true);

            Assert.Equal(2, drives.Count);
            Assert.Equal("WD", drives[0].HardDeviceName);
            // Sizes are shown in GB with two decimals, and each drive keeps its serial, model and
            // interface type.
            Assert.Equal("476.94GB", drives[0].HardDriveSize);
            Assert.Equal("E823_8FA6_BF53_0001_001B_448B_4A1C_3D5A.", drives[0].HardDriveSN);
            Assert.Equal("WDC PC SN530 SDBPNPZ-512G-1014", drives[0].HardModelName);
            Assert.Equal("SCSI", drives[0].HardDriveType);
            Assert.Equal("Seagate", drives[1].HardDeviceName);
            Assert.Equal("931.51GB", drives[1].HardDriveSize);
            Assert.Equal("IDE", drives[1].HardDriveType);

            // Without showType the model stands in the type field.
            drives.Clear();
            // Called without showType, the type field holds the drive's model instead of its
            // interface.
            HardwareDeviceManager.GetDeviceHardDrive(ref drives);
            Assert.Equal("ST1000LM035-1RK172", drives[1].HardDriveType);
            drives.Clear();
        }

        [Fact]
        public void GetFUBDLRInfo_ReadsTheMetadataKey_AndShowsAMissingValueAsNA()
        {
            // Only FUB is set in the Metadata key. The getter shows the missing DLR as "N/A",
            // while the FUB string reports it as EMPTY.
            Machine.SetValue(@"SOFTWARE\OEM\Metadata", "FUB", "FUB-2021.03");
            string fub = null, dlr = null;
            HardwareDeviceManager.GetFUBDLRInfo(ref fub, ref dlr);
            Assert.Equal("FUB-2021.03", fub);
            Assert.Equal("N/A", dlr);
            Assert.Equal("RESULT=OK,FUB=FUB-2021.03,DLR=EMPTY", FUB.GetFUBString());
        }

        [Fact]
        public void GetMachineType_FollowsTheRegistryType_ElseTheFirstChassisType()
        {
            // The registry Type is matched regardless of case ("tablet"), and "Convertible" counts
            // as a notebook.
            Machine.SetValue(@"SOFTWARE\OEM\Metadata", "Type", "tablet");
            Assert.Equal(HardwareDeviceManager.MachineType.Tablet, HardwareDeviceManager.GetMachineType());
            Machine.SetValue(@"SOFTWARE\OEM\Metadata", "Type", "Convertible");
            Assert.Equal(HardwareDeviceManager.MachineType.Notebook, HardwareDeviceManager.GetMachineType());

            Machine.ResetRegistry();
            // With no registry Type the first chassis value decides: with 3 followed by 10 the
            // answer is Desktop.
            UseWmi("<Win32_SystemEnclosure><ChassisTypes type=\"UInt16[]\"><v>3</v><v>10</v></ChassisTypes></Win32_SystemEnclosure>");
            Assert.Equal(HardwareDeviceManager.MachineType.Desktop, HardwareDeviceManager.GetMachineType());
            UseWmi("<Win32_SystemEnclosure><ChassisTypes type=\"UInt16[]\"><v>13</v></ChassisTypes></Win32_SystemEnclosure>");
            Assert.Equal(HardwareDeviceManager.MachineType.AIO, HardwareDeviceManager.GetMachineType());
            UseWmi("<Win32_SystemEnclosure><ChassisTypes type=\"UInt16[]\"><v>30</v></ChassisTypes></Win32_SystemEnclosure>");
            Assert.Equal(HardwareDeviceManager.MachineType.Notebook, HardwareDeviceManager.GetMachineType());
            // Machine.xml's own chassis data must give a notebook.
            UseWmi(MachineData);
            Assert.Equal(HardwareDeviceManager.MachineType.Notebook, HardwareDeviceManager.GetMachineType());
        }

        [Fact]
        public void BuildLocalHWInfo_ListsThePnPEntities()
        {
            List<HWInformation.HardWareInfo> devices = new HWInformation().BuildLocalHWInfo();
            // Both PnP entities of the data file come back in file order, each with its class,
            // hardware id and description.
            Assert.Equal(new[] { "Display", "MEDIA" }, devices.Select(d => d.HWClass));
            Assert.Equal(@"PCI\VEN_8086&DEV_9A49&SUBSYS_14211025", devices[0].HWID);
            Assert.Equal("Realtek High Definition Audio", devices[1].HWDescr);
        }
    }

    public class WmiFallbackTests : WmiTest
    {
        public WmiFallbackTests()
        {
            // With no ProductType and an empty registry, the model type can only come from the WMI
            // model name.
            Machine.SetAppSetting("ProductType", null);
        }

        [Fact]
        public void CheckBrand_WithoutARegistryBrand_AsksWmi()
        {
            UseWmi("<Win32_ComputerSystem><Manufacturer>Gateway</Manufacturer></Win32_ComputerSystem>");
            Assert.Equal("Gateway", new CheckEnvironment().CheckBrand());
        }

        [Fact]
        public void CheckModelType_WithoutRegistryOrProductType_FollowsTheModelName()
        {
            // Every one of these model names must be classed as commercial, including the short
            // form with a lower-case suffix.
            foreach (string model in new[] { "TravelMate P214-53", "Veriton X2690G", "Extensa 215-54", "EX2540 tm" })
            {
                UseWmi("<Win32_ComputerSystem><Model>" + model + "</Model></Win32_ComputerSystem>");
                Assert.Equal(ModelType.ModelTypeCommercial, new CheckEnvironment().CheckModelType());
            }
            // A model outside those series falls to consumer.
            UseWmi("<Win32_ComputerSystem><Model>Aspire A515-56</Model></Win32_ComputerSystem>");
            Assert.Equal(ModelType.ModelTypeConsumer, new CheckEnvironment().CheckModelType());
            Assert.Equal("ModelTypeConsumer", new CheckEnvironment().CheckModelTypeStr());
        }
    }

    public class CommandTests
    {
        [Fact]
        public void RunCommand_ReturnsTheExitCodeThroughCmd_AndKeepsAQuotedArgumentWhole()
        {
            // RunCommand returns the shell's exit code: 3 from an explicit exit and 0 from a
            // command that succeeds.
            Assert.Equal(3, CommUtils.RunCommand("exit 3"));
            Assert.Equal(0, CommUtils.RunCommand("true"));

            string folder = Machine.NewFolder();
            // With a working folder, a quoted argument that contains a space must reach the
            // command as a single argument, giving exactly one directory.
            Assert.Equal(0, CommUtils.RunCommand("mkdir \"two words\"", true, folder));
            Assert.Equal(new[] { "two words" }, Directory.GetDirectories(folder).Select(Path.GetFileName));
        }

        [Fact]
        public void ExecuteCommandSync_PrintsTheOutput()
        {
            // ExecuteCommandSync prints the command's output on Console.Out, which Output
            // captures.
            Assert.Contains("hello from cmd", Output(() => CommUtils.ExecuteCommandSync("echo hello from cmd")));
        }

        [Fact]
        public void DeleteTask_DeletesTheTaskItIsGiven()
        {
            // Windows' "start" runs the rest of the line: here it prints the arguments SchTasks gets.
            string folder = Machine.NewFolder();
            // The script drops its first three arguments and prints each remaining one in
            // brackets, so the output shows exactly the arguments passed on to SchTasks.
            File.WriteAllText(Path.Combine(folder, "Start"), "#!/bin/sh\nshift 3; printf '[%s]' \"$@\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(folder, "Start")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                // The folder goes first on PATH, so this script is found before any other Start.
                Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
                Assert.Contains("[/Delete][/TN][NightlyScan][/F]", Output(() => CommUtils.DeleteTask("NightlyScan")));
                // A task name containing a backslash and a space must reach SchTasks as a single
                // /TN argument.
                Assert.Contains(@"[/TN][Alririo\Care Center Update][/F]", Output(() => CommUtils.DeleteTask(@"Alririo\Care Center Update")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        /// <summary>
        /// Swaps Console.Out for a StringWriter while the action runs, and restores it in finally
        /// even if the action throws.
        /// </summary>
        private static string Output(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetOut(output);
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }
    }
}
