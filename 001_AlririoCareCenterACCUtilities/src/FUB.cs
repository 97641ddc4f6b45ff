using System;
using Microsoft.Win32;
using LogDebug;

namespace Alririo.CareCenter.DiagnosticPlugin
{
    /// <summary>
    /// Reads the FUB and DLR values of the OEM metadata key.
    /// </summary>
    public static class FUB
    {
        private const string METADATA_KEY = @"SOFTWARE\OEM\Metadata";

        /// <summary>
        /// Returns "RESULT=OK,FUB=&lt;v&gt;,DLR=&lt;v&gt;": EMPTY stands for a missing value, and a failed
        /// read gives "RESULT=ERROR,FUB=ERROR,DLR=ERROR".
        /// </summary>
        public static string GetFUBString()
        {
            Log.t("DiagnosticPlugin.FUB::GetFUBString()");
            try
            {
                string strFUB = "EMPTY";
                string strDLR = "EMPTY";
                using (RegistryKey objRegKey = Registry.LocalMachine.OpenSubKey(METADATA_KEY))
                {
                    if (objRegKey != null)
                    {
                        strFUB = Convert.ToString(objRegKey.GetValue("FUB", "EMPTY"));
                        strDLR = Convert.ToString(objRegKey.GetValue("DLR", "EMPTY"));
                    }
                }
                return "RESULT=OK,FUB=" + strFUB + ",DLR=" + strDLR;
            }
            catch (Exception ex)
            {
                Log.d("DiagnosticPlugin.FUB::GetFUBString()", ex);
                return "RESULT=ERROR,FUB=ERROR,DLR=ERROR";
            }
        }
    }
}
