/*
 * Lists the machine's Plug and Play devices: one WMI query over Win32_PnPEntity yields one
 * HardWareInfo per instance, collected into a new list on each call to BuildLocalHWInfo.
 */
using System;
using System.Collections.Generic;
using System.Management;
using LogDebug;

namespace Alririo.CareCenter.DiagnosticPlugin
{
    /// <summary>
    /// The machine's Plug and Play devices, as WMI lists them.
    /// </summary>
    public class HWInformation
    {
        /// <summary>
        /// A plain record of one device's class, ID and display name. BuildLocalHWInfo fills its
        /// public fields after construction.
        /// </summary>
        public class HardWareInfo
        {
            public string HWClass;
            public string HWID;
            public string HWDescr;
        }

        /// <summary>
        /// One entry per Win32_PnPEntity: its PNPClass, DeviceID and Name.
        /// </summary>
        public List<HardWareInfo> BuildLocalHWInfo()
        {
            Log.t("DiagnosticPlugin.HWInformation::BuildLocalHWInfo()");
            List<HardWareInfo> lstHWInfo = new List<HardWareInfo>();
            try
            {
                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT PNPClass, DeviceID, Name FROM Win32_PnPEntity").Get())
                {
                    HardWareInfo hwInfo = new HardWareInfo();
                    // Convert.ToString turns a null property, such as a device with no class, into
                    // an empty string rather than null.
                    hwInfo.HWClass = Convert.ToString(mo["PNPClass"]);
                    hwInfo.HWID = Convert.ToString(mo["DeviceID"]);
                    hwInfo.HWDescr = Convert.ToString(mo["Name"]);
                    lstHWInfo.Add(hwInfo);
                }
            }
            catch (Exception ex)
            {
                Log.d("DiagnosticPlugin.HWInformation::BuildLocalHWInfo()", ex);
            }
            // If enumeration fails partway, the devices read so far are still returned. A failure
            // before the first device gives an empty list.
            return lstHWInfo;
        }
    }
}
