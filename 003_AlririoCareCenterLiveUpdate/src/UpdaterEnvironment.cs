/*
 * Gathers LiveUpdate's settings and environment into static properties, each recomputed on every
 * read. The manifest and web service URLs and the check interval come from the program's app
 * settings. The last-check time and status are read and written as strings under one HKLM key
 * through ReadValue and WriteValue. The local file paths all sit under a LiveUpdate data folder
 * created on demand, and machine facts are delegated to HardwareDeviceManager, Report and
 * EnvironmentHelper.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using Alririo.CareCenter.ACCUtilities;
using LogDebug;

namespace Alririo.CareCenter.LiveUpdate
{
    /// <summary>
    /// What LiveUpdate needs to know of its settings, its folder and the machine. The URLs and the
    /// interval are app settings of the running program; the last check is kept in the registry.
    /// </summary>
    public static class UpdaterEnvironment
    {
        #region Member
        private const string LIVEUPDATE_KEY = @"SOFTWARE\OEM\CareCenter\LiveUpdate";
        #endregion

        #region Settings
        public static string FpManifestRemotePath
        {
            // AppSettings gives null when the key is absent; no default is applied to the three
            // URLs.
            get { return ConfigurationManager.AppSettings["FpManifestRemotePath"]; }
        }

        public static string ApManifestRemotePath
        {
            get { return ConfigurationManager.AppSettings["ApManifestRemotePath"]; }
        }

        public static string WSRemotePath
        {
            get { return ConfigurationManager.AppSettings["WSRemotePath"]; }
        }

        /// <summary>
        /// How long after a good check the next one is due; one day when not set. TimeSpan.MaxValue
        /// means never.
        /// </summary>
        public static TimeSpan UpdateTimeInterval
        {
            get
            {
                string strInterval = ConfigurationManager.AppSettings["UpdateTimeInterval"];
                // Parsed with the invariant culture in TimeSpan format: "12:00:00" is twelve hours
                // and "7.00:00:00" is seven days. A malformed value makes the getter throw
                // FormatException.
                return string.IsNullOrEmpty(strInterval) ? TimeSpan.FromDays(1) : TimeSpan.Parse(strInterval, CultureInfo.InvariantCulture);
            }
        }
        #endregion

        #region Last check
        /// <summary>When the last check ended; DateTime.MinValue before the first.</summary>
        public static DateTime LastUpdateTime
        {
            get
            {
                DateTime lastUpdateTime;
                // Round-trip parsing of the "o" text written by the setter keeps the DateTimeKind,
                // so a UTC time reads back as UTC.
                return DateTime.TryParse(ReadValue("LastUpdateTime"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastUpdateTime)
                    ? lastUpdateTime : DateTime.MinValue;
            }
            set { WriteValue("LastUpdateTime", value.ToString("o", CultureInfo.InvariantCulture)); }
        }

        /// <summary>Whether the last check could read its manifests; false before the first.</summary>
        public static bool IsLastCheckStatusGood
        {
            // bool.ToString writes "True" or "False". The exact, case-sensitive match with "True"
            // makes a missing, non-string or any other value read as false.
            get { return ReadValue("IsLastCheckStatusGood") == bool.TrueString; }
            set { WriteValue("IsLastCheckStatusGood", value.ToString()); }
        }

        private static string ReadValue(string strName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LIVEUPDATE_KEY))
                {
                    // The "as" cast yields null for a value stored with a non-string kind, such as
                    // a DWORD, so only string values are seen.
                    return key == null ? null : key.GetValue(strName) as string;
                }
            }
            catch (Exception ex)
            {
                Log.d("LiveUpdater.UpdaterEnvironment::ReadValue()", ex);
                return null;
            }
        }

        private static void WriteValue(string strName, string strValue)
        {
            try
            {
                // CreateSubKey opens the key for writing or creates it. Without write access to
                // HKLM it throws, and the value is then logged and dropped.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(LIVEUPDATE_KEY))
                {
                    key.SetValue(strName, strValue);
                }
            }
            catch (Exception ex)
            {
                Log.d("LiveUpdater.UpdaterEnvironment::WriteValue()", ex);
            }
        }
        #endregion

        #region Files
        /// <summary>The LiveUpdate folder of the CareCenter data folder, made when missing.</summary>
        internal static string LiveUpdateDirPath
        {
            get
            {
                string strPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "alririo", "CareCenter", "LiveUpdate");
                // CreateDirectory does nothing if the folder exists, so every read of this
                // property, and of each path property built from it, makes sure the folder exists.
                Directory.CreateDirectory(strPath);
                return strPath;
            }
        }

        public static string FpManifestLocalPath
        {
            get { return Path.Combine(LiveUpdateDirPath, "FpManifest.xml"); }
        }

        public static string ApManifestLocalPath
        {
            get { return Path.Combine(LiveUpdateDirPath, "ApManifest.xml"); }
        }

        public static string ReportLocalPath
        {
            get { return Path.Combine(LiveUpdateDirPath, "Report.xml"); }
        }

        public static string PublickeyLocalPath
        {
            get { return Path.Combine(LiveUpdateDirPath, "Publickey.xml"); }
        }

        public static string SelfUpgradeDirPath
        {
            // Only the LiveUpdate folder is created; this subfolder is just a path.
            get { return Path.Combine(LiveUpdateDirPath, "SelfUpgrade"); }
        }
        #endregion

        #region Machine
        public static string SN
        {
            get
            {
                string strSN = string.Empty;
                // Each machine getter starts from an empty string and returns whatever the
                // HardwareDeviceManager call leaves in it.
                HardwareDeviceManager.GetSerialNumber(ref strSN);
                return strSN;
            }
        }

        public static string SIID
        {
            get
            {
                string strSNID = string.Empty;
                HardwareDeviceManager.GetSNID(ref strSNID);
                return strSNID;
            }
        }

        public static string Model
        {
            get
            {
                string strModel = string.Empty;
                HardwareDeviceManager.GetModelName(ref strModel);
                return strModel;
            }
        }

        public static string OS
        {
            get
            {
                string strOS = string.Empty;
                try
                {
                    // Only this lookup is guarded; on an exception the OS name stays empty.
                    HardwareDeviceManager.Get_WMI_Info("SELECT * FROM Win32_OperatingSystem", "Caption", ref strOS);
                }
                catch (Exception ex)
                {
                    Log.d("LiveUpdater.UpdaterEnvironment::OS", ex);
                }
                return strOS;
            }
        }

        public static string Language
        {
            // The current thread's UI culture name, such as "en-US".
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        /// <summary>The installed LiveUpdate's version, e.g. "2.1.3011".</summary>
        public static string Version
        {
            get { return Report.GetVersionString(); }
        }

        /// <summary>
        /// Version packed as major (8 bits), minor (8 bits) and build (16 bits), so that a later
        /// version gives a larger number; 0 when there is no version.
        /// </summary>
        public static uint DwordVersion
        {
            get
            {
                Version version;
                if (!System.Version.TryParse(Version, out version))
                    return 0;
                // Example: "2.1.3011" gives (2 << 24) | (1 << 16) | 3011 = 0x02010BC3. A version
                // without a build has Build -1, which Math.Max turns into 0. Parts above 255
                // (major, minor) or 65535 (build) are clamped, so such versions stop comparing in
                // order.
                return ((uint)Math.Min(version.Major, 0xFF) << 24) | ((uint)Math.Min(version.Minor, 0xFF) << 16) | (uint)Math.Min(Math.Max(version.Build, 0), 0xFFFF);
            }
        }

        public static class ComputerBrand
        {
            public static string NameString
            {
                // Reads the brand from the shared EnvironmentHelper instance on each access.
                get { return EnvironmentHelper._Instance.GetCurrentBrandName(); }
            }
        }
        #endregion
    }
}
