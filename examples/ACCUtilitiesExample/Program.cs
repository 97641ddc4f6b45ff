/*
 * Prints one labelled line per fact that ACCUtilities reports about the current machine. It calls
 * the CheckEnvironment and EnvironmentHelper instances first, then each HardwareDeviceManager
 * getter in a fixed order, and ends with one line per hard drive.
 */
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

            // Read adapts each ref-string getter to a return value; the method group converts to
            // the Getter delegate.
            Print("Model name", Read(HardwareDeviceManager.GetModelName));
            Print("Serial number", Read(HardwareDeviceManager.GetSerialNumber));
            Print("SNID", Read(HardwareDeviceManager.GetSNID));
            Print("CPU cores", Read(HardwareDeviceManager.GetCPUCore));
            Print("L1 cache", Read(HardwareDeviceManager.GetCPUCacheL1));
            Print("L2 cache", Read(HardwareDeviceManager.GetCPUCacheL2));
            Print("Memory type", Read(HardwareDeviceManager.GetMemoryType));
            Print("UUID", Read(HardwareDeviceManager.GetUUID));
            Print("BIOS date", Read(HardwareDeviceManager.GetBiosDate));
            Print("Computer name", Read(HardwareDeviceManager.GetComputerName));
            Print("Workgroup", Read(HardwareDeviceManager.GetWorkGroup));
            Print("Domain", Read(HardwareDeviceManager.GetDomain));

            // One list object is passed to all three collection getters in turn and printed after
            // each call.
            List<string> list = new List<string>();
            HardwareDeviceManager.GetDeviceNetwork(ref list);
            Print("Network adapters", string.Join("; ", list));
            HardwareDeviceManager.GetDeviceODD(ref list);
            Print("Optical drives", string.Join("; ", list));
            HardwareDeviceManager.GetDeviceBattery(ref list);
            Print("Batteries", string.Join("; ", list));

            List<HardwareDeviceManager.HardDriveName> drives = new List<HardwareDeviceManager.HardDriveName>();
            HardwareDeviceManager.GetDeviceHardDrive(ref drives, true);
            // Each drive prints as name, model, size, type and serial number on its own line.
            foreach (HardwareDeviceManager.HardDriveName drive in drives)
                Print("Hard drive", drive.HardDeviceName + ", " + drive.HardModelName + ", " + drive.HardDriveSize + ", " + drive.HardDriveType + ", SN " + drive.HardDriveSN);
        }

        /// <summary>
        /// Matches the shape of the HardwareDeviceManager getters: one string filled through a ref
        /// parameter.
        /// </summary>
        private delegate void Getter(ref string value);

        /// <summary>Each getter starts from an empty value: one that finds nothing leaves it so.</summary>
        private static string Read(Getter getter)
        {
            string value = string.Empty;
            getter(ref value);
            return value;
        }

        private static void Print(string name, string value)
        {
            // The label, colon included, is left-aligned in 17 characters. "Model name:" gets six
            // spaces, and "Network adapters:", the longest label, exactly fills the width, so the
            // values line up.
            Console.WriteLine("{0,-17} {1}", name + ":", value);
        }
    }
}
