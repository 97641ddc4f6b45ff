using System;
using System.Collections.Generic;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.Examples
{
    /// <summary>
    /// Prints what ACCUtilities finds out about this machine: brand, model type, install path,
    /// versions, machine type and the hardware getters.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            CheckEnvironment env = CheckEnvironment.Instance;
            Print("Brand", env.CheckBrand());
            Print("Model type", env.CheckModelTypeStr());
            Print("Install path", EnvironmentHelper._Instance.GetInstallPath());
            Print("Brand name", EnvironmentHelper._Instance.GetCurrentBrandName());
            Print("App version", env.GetAppVersion());
            Print("Machine type", HardwareDeviceManager.GetMachineType().ToString());

            string text = string.Empty;
            HardwareDeviceManager.GetModelName(ref text);
            Print("Model name", text);
            HardwareDeviceManager.GetSerialNumber(ref text);
            Print("Serial number", text);
            HardwareDeviceManager.GetSNID(ref text);
            Print("SNID", text);
            HardwareDeviceManager.GetCPUCore(ref text);
            Print("CPU cores", text);
            HardwareDeviceManager.GetCPUCacheL1(ref text);
            Print("L1 cache", text);
            HardwareDeviceManager.GetCPUCacheL2(ref text);
            Print("L2 cache", text);
            HardwareDeviceManager.GetMemoryType(ref text);
            Print("Memory type", text);
            HardwareDeviceManager.GetUUID(ref text);
            Print("UUID", text);
            HardwareDeviceManager.GetBiosDate(ref text);
            Print("BIOS date", text);
            HardwareDeviceManager.GetComputerName(ref text);
            Print("Computer name", text);
            HardwareDeviceManager.GetWorkGroup(ref text);
            Print("Workgroup", text);
            HardwareDeviceManager.GetDomain(ref text);
            Print("Domain", text);

            List<string> list = new List<string>();
            HardwareDeviceManager.GetDeviceNetwork(ref list);
            Print("Network adapters", string.Join("; ", list));
            HardwareDeviceManager.GetDeviceODD(ref list);
            Print("Optical drives", string.Join("; ", list));
            HardwareDeviceManager.GetDeviceBattery(ref list);
            Print("Batteries", string.Join("; ", list));

            List<HardwareDeviceManager.HardDriveName> drives = new List<HardwareDeviceManager.HardDriveName>();
            HardwareDeviceManager.GetDeviceHardDrive(ref drives, true);
            foreach (HardwareDeviceManager.HardDriveName drive in drives)
                Print("Hard drive", drive.HardDeviceName + ", " + drive.HardModelName + ", " + drive.HardDriveSize + ", " + drive.HardDriveType + ", SN " + drive.HardDriveSN);
        }

        private static void Print(string name, string value)
        {
            Console.WriteLine("{0,-17} {1}", name + ":", value);
        }
    }
}
