using System;
using System.IO;
using LogDebug;

namespace Alririo.CareCenter.DiagnosticPlugin
{
    /// <summary>
    /// Reads keys of CareCenter.ini, in managed code.
    /// </summary>
    public class ReadWriteIni
    {
        public enum IniLocation
        {
            // The CareCenter data folder, where env.dat lies too.
            Programdata
        }

        private static string GetIniPath(IniLocation location)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\alririo\CareCenter\" + "CareCenter.ini";
        }

        /// <summary>
        /// The key's value in the section, or empty when the file, section or key is missing.
        /// Section and key names are compared ignoring case.
        /// </summary>
        public string GetIni(string strSection, string strKey, IniLocation location)
        {
            Log.t("DiagnosticPlugin.ReadWriteIni::GetIni()");
            try
            {
                string strIniPath = GetIniPath(location);
                if (!File.Exists(strIniPath))
                    return string.Empty;

                bool bInSection = false;
                foreach (string strRawLine in File.ReadAllLines(strIniPath))
                {
                    string strLine = strRawLine.Trim();
                    if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                    {
                        bInSection = string.Equals(strLine.Substring(1, strLine.Length - 2).Trim(), strSection, StringComparison.OrdinalIgnoreCase);
                    }
                    else if (bInSection && strLine.Contains("="))
                    {
                        int iEqual = strLine.IndexOf('=');
                        if (string.Equals(strLine.Substring(0, iEqual).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                            return strLine.Substring(iEqual + 1).Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.d("DiagnosticPlugin.ReadWriteIni::GetIni()", ex);
            }
            return string.Empty;
        }
    }
}
