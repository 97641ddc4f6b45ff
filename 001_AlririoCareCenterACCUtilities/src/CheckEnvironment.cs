/*
 * Detects facts about the machine and the installed app: screen DPI through GDI, a normalized
 * brand from the registry or WMI, whether the product runs as a consumer or commercial build, the
 * UI language and the installed version from the uninstall registry keys. Callers normally go
 * through the lazily created Instance, which computes brand and model type on first request and
 * caches them in fields. The model type is resolved from the registry first, then the ProductType
 * app setting, then the WMI model name, and a marker file can flip the outcome. GetAppVersion uses
 * that result to choose which uninstall key to read.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using LogDebug;
using System.Runtime.InteropServices;
using System.Configuration;
using System.Reflection;
using Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// The constructor is public, so objects other than Instance can exist, and each keeps its own
    /// brand and model-type caches.
    /// </summary>
    public class CheckEnvironment
    {
        /// <summary>
        /// GetDC, GetDeviceCaps and ReleaseDC are used together: a device context obtained with
        /// GetDC is handed back with ReleaseDC after its capabilities are read.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int Index);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr Hwnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr Hwnd, IntPtr hdc);
        /// <summary>
        /// GetDeviceCaps indices for logical pixels per inch along the width and along the height.
        /// </summary>
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        public CheckEnvironment()
        {
        }

        private const string NAME = "[CheckEnvironment] ";

        private static string _strAssemblyName = "CareCenter";

        private static CheckEnvironment _pCheckEnvironment = null;

        /// <summary>
        /// _modelType is meaningful only once _isInitialModelType is true; CheckModelType and
        /// CheckModelTypeStr both fill and share these two fields.
        /// </summary>
        private ModelType _modelType;

        private bool _isInitialModelType = false;

        private static object _pInstanceLock = new Object();

        /// <summary>
        /// The outer null test skips the lock once the object exists. The second test inside the
        /// lock stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static CheckEnvironment Instance
        {
            get
            {
                if (_pCheckEnvironment == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pCheckEnvironment == null)
                        {
                            _pCheckEnvironment = new CheckEnvironment();
                        }
                    }
                }
                return _pCheckEnvironment;
            }
        }

        // Use the windows DPI settings to display.
        public static double GetDpiX
        {
            get
            {
                // GetDC with a zero window handle returns the device context of the whole screen;
                // it is released before returning, so none is held between calls.
                IntPtr hdc = GetDC(IntPtr.Zero);

                double dpi = GetDeviceCaps(hdc, LOGPIXELSX);
                ReleaseDC(IntPtr.Zero, hdc);

                return dpi;
            }
        }

        public static double GetDpiY
        {
            get
            {
                IntPtr hdc = GetDC(IntPtr.Zero);

                double dpi = GetDeviceCaps(hdc, LOGPIXELSY);
                ReleaseDC(IntPtr.Zero, hdc);

                return dpi;
            }
        }

        /// <summary>
        /// Rounds the horizontal DPI up to the nearest of 96, 120, 144 and 192, with a cap of 192.
        /// For example, 110 gives 120, 144 stays 144, 240 gives 192, and anything at or below 96
        /// gives 96. Vertical DPI is not consulted.
        /// </summary>
        public int CheckDPI()
        {
            double dpi = GetDpiX;
            int iDpiStep = 96;
            if (dpi <= 96)
                iDpiStep = 96;
            else if (dpi <= 120 && dpi > 96)
                iDpiStep = 120;
            else if (dpi <= 144 && dpi > 120)
                iDpiStep = 144;
            else if (dpi <= 192 && dpi > 144)
                iDpiStep = 192;
            else
                iDpiStep = 192;

            return iDpiStep;
        }

        /// <summary>
        /// The starting value also serves as the not-yet-computed marker. Every normalized brand
        /// differs from it, so after the first call CheckBrand returns the cached string.
        /// </summary>
        private string _brandName = "NonAlririoGroup";

        /// <summary>
        /// Sources are tried in order: the Brand value under the 32-bit-view OEM Metadata key, the
        /// same value under the native key, the WMI Manufacturer, then a fixed default. The result
        /// is normalized to one of four names and cached.
        /// </summary>
        public string CheckBrand()
        {
            if (_brandName != "NonAlririoGroup")
            {
                return _brandName;
            }
            else
            {
                string brandName = string.Empty;
                Microsoft.Win32.RegistryKey objRegKey = null;

                //Get Metadata Brand from registry
                try
                {
                    objRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\OEM\\Metadata");
                    // The null-conditional leaves val null when the key is missing, which sends
                    // control to the native-path lookup; a non-string Brand value takes the same
                    // path.
                    object val = objRegKey?.GetValue("Brand");
                    if (val != null && val is string)
                    {
                        objRegKey.Close();
                        brandName = (string)val;
                    }
                    else
                    {
                        objRegKey?.Close();
                        objRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\OEM\\Metadata");

                        if (objRegKey != null)
                        {
                            val = objRegKey.GetValue("Brand");
                            if (val != null && val is string)
                            {
                                objRegKey.Close();
                                brandName = (string)val;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.w("[CheckEnvironment] [CheckBrand] read registry fail.", ex);
                }
                finally
                {
                    objRegKey?.Close();
                }

                //In case, the registry information is error(not exist)
                if (string.IsNullOrEmpty(brandName))
                {
                    try
                    {
                        using (ManagementObjectSearcher objMOS = new ManagementObjectSearcher("select * from Win32_ComputerSystem"))
                        using (ManagementObjectCollection objMOC = objMOS.Get())
                        foreach (ManagementObject objMO in objMOC)
                        {
                            try
                            {
                                if (objMO.GetPropertyValue("Manufacturer") != null)
                                {
                                    brandName = objMO["Manufacturer"].ToString();
                                }
                            }
                            catch (Exception ex)
                            {
                                brandName = "Alririo";
                                Log.e("[Check WMI] Exception on read: Manufacturer", ex);
                            }
                            objMO.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        brandName = "Alririo";
                        Log.e("[Check WMI] Query WMI Brand information. ", ex);
                    }
                }

                //In case, no any information (registry and WMI all error)
                if (string.IsNullOrEmpty(brandName))
                {
                    brandName = "Alririo";
                }

                // The order matters: the first substring match wins. Any unknown maker is mapped
                // to "alririo".
                if (brandName.ToLowerInvariant().Contains("alririo"))
                {
                    brandName = "alririo";
                }
                else if (brandName.ToLowerInvariant().Contains("gateway"))
                {
                    brandName = "Gateway";
                }
                else if (brandName.ToLowerInvariant().Contains("packard bell"))
                {
                    brandName = "Packard Bell";
                }
                else if (brandName.ToLowerInvariant().Contains("founder"))
                {
                    brandName = "founder";
                }
                else
                {
                    brandName = "alririo";
                }

                // The cache is filled only here, after normalization, so a failure path still
                // caches its default and this instance does not read the sources again.
                _brandName = brandName;
                return brandName;
            }

        }

        public static string AssemblyName
        {
            get
            {
                return CheckEnvironment._strAssemblyName;
            }
        }

        string _strPluginType = string.Empty;

        string _strPluginParameter = string.Empty;

        /// <summary>
        /// Stores both values as given, with no checks. The getters return empty strings until this
        /// is called, and a later call overwrites both.
        /// </summary>
        public void SetStartupPlugin(string str_PluginType, string str_PluginParameter)
        {
            _strPluginType = str_PluginType;
            _strPluginParameter = str_PluginParameter;
        }

        public string GetStartupPlugin()
        {
            return _strPluginType;
        }

        public string GetStartupPluginPara()
        {
            return _strPluginParameter;
        }



        /// <summary>
        /// Reads Model from the CareCenter OEM key. When the key is missing, it is created and
        /// read, and a new key normally has no Model. A missing value returns null, so callers test
        /// with IsNullOrEmpty. A non-string value throws InvalidCastException, and every exception
        /// is swallowed, returning the empty string.
        /// </summary>
        private string ModelFromReg()
        {
            string regKey = @"SOFTWARE\OEM\CareCenter";
            string sModel = string.Empty;
            try
            {
                using (Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKey))
                {
                    if (rKey != null)
                    {
                        sModel = (string)rKey.GetValue("Model");
                    }
                    else
                    {
                        using (Microsoft.Win32.RegistryKey wKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(regKey))
                        {
                            if (wKey != null)
                            {
                                sModel = (string)wKey.GetValue("Model");
                            }
                        }
                    }
                }

            }
            catch
            {
            }

            return sModel;
        }



        /// <summary>
        /// Returns the cached type once _isInitialModelType is set, including when
        /// CheckModelTypeStr set it; otherwise it resolves the type, applies the marker file and
        /// caches the result.
        /// </summary>
        public ModelType CheckModelType()
        {
            if (_isInitialModelType == true)
                return _modelType;

            // check the registry Model firstly
            string sCare = ModelFromReg();
            if (!string.IsNullOrEmpty(sCare))
            {
                // Any non-empty registry value other than "commercial" in any case counts as
                // consumer: "Commercial" gives commercial, "home" gives consumer.
                if (sCare.ToLowerInvariant().Equals("commercial"))
                {
                    _modelType = ModelType.ModelTypeCommercial;
                }
                else
                {
                    _modelType = ModelType.ModelTypeConsumer;
                }
            }
            else
            {
                // Get model type from app.config
                string sType = ConfigurationManager.AppSettings["ProductType"];

                // A ProductType setting with any other text leaves _modelType as it already was,
                // which on first resolution is the enum's default value. WMI is consulted only
                // when the setting is absent.
                if (sType !=null)
                {
                    if (sType.ToLowerInvariant() == "consumer")
                    {
                        _modelType = ModelType.ModelTypeConsumer;
                    }
                    else if(sType.ToLowerInvariant() == "commercial")
                    {
                        _modelType = ModelType.ModelTypeCommercial;
                    }
                }
                else
                {
                    string model_name = string.Empty;
                    // model_name is empty at this test every time, so the WMI query runs whenever
                    // this branch is reached.
                    if (string.IsNullOrEmpty(model_name))
                    {
                        try
                        {
                            using (ManagementObjectSearcher objMOS = new ManagementObjectSearcher("select * from Win32_ComputerSystem"))
                            using (ManagementObjectCollection objMOC = objMOS.Get())
                            foreach (ManagementObject objMO in objMOC)
                            {
                                try
                                {
                                    if (objMO.GetPropertyValue("Model") != null)
                                    {
                                        model_name = objMO["Model"].ToString();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    model_name = "";
                                }
                                objMO.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            model_name = "";
                        }

                    }
                    //In case, no any information (registry and WMI all error)
                    if (string.IsNullOrEmpty(model_name))
                    {
                        model_name = "";
                    }

                    model_name = model_name.ToLowerInvariant().Trim();

                    // A blank name, as after a WMI failure, matches none of the four substrings
                    // and so yields consumer.
                    if (model_name.Contains("tm") ||
                        model_name.Contains("travelmate") ||
                        model_name.Contains("veriton") ||
                        model_name.Contains("extensa"))
                    {
                        _modelType = ModelType.ModelTypeCommercial;
                    }
                    else
                    {
                        _modelType = ModelType.ModelTypeConsumer;
                    }
                }
            }

            //Support debug on consumer platform
            string cfgDebugPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\alririo\CareCenter\" + @"env.dat";
            // The marker file inverts whichever type was resolved, so consumer becomes commercial
            // and the reverse. It is checked only on first resolution, so adding or removing it
            // later has no effect on an instance that already cached its result.
            if (File.Exists(cfgDebugPath))
            {
                if (_modelType == ModelType.ModelTypeCommercial)
                {
                    _modelType = ModelType.ModelTypeConsumer;
                }
                else
                {
                    _modelType = ModelType.ModelTypeCommercial;
                }
            }

            // Set last, so later calls skip the registry, config and WMI reads.
            _isInitialModelType = true;

            return _modelType;
        }

        /// <summary>
        /// Repeats CheckModelType's resolution step for step and writes the same cache fields, so
        /// any change to the rules has to be made in both. It returns the enum member's name
        /// instead of the value.
        /// </summary>
        public string CheckModelTypeStr()
        {
            if (_isInitialModelType == true)
                return _modelType.ToString();
            
            // check the registry Model firstly
            string sCare = ModelFromReg();
            if (!string.IsNullOrEmpty(sCare))
            {
                if (sCare.ToLowerInvariant().Equals("commercial"))
                {
                    _modelType = ModelType.ModelTypeCommercial;
                }
                else
                {
                    _modelType = ModelType.ModelTypeConsumer;
                }
            }
            else
            {
                string sType = ConfigurationManager.AppSettings["ProductType"];

                if (sType != null)
                {
                    if (sType.ToLowerInvariant() == "consumer")
                    {
                        _modelType = ModelType.ModelTypeConsumer;
                    }
                    else if (sType.ToLowerInvariant() == "commercial")
                    {
                        _modelType = ModelType.ModelTypeCommercial;
                    }

                }
                else
                {

                    // WMI read model name
                    string model_name = string.Empty;

                    if (string.IsNullOrEmpty(model_name))
                    {
                        try
                        {
                            using (ManagementObjectSearcher objMOS = new ManagementObjectSearcher("select * from Win32_ComputerSystem"))
                            using (ManagementObjectCollection objMOC = objMOS.Get())
                            foreach (ManagementObject objMO in objMOC)
                            {
                                try
                                {
                                    if (objMO.GetPropertyValue("Model") != null)
                                    {
                                        model_name = objMO["Model"].ToString();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    model_name = "";
                                }
                                objMO.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            model_name = "";
                        }

                    }
                    //In case, no any information (registry and WMI all error)
                    if (string.IsNullOrEmpty(model_name))
                    {
                        model_name = "";
                    }

                    model_name = model_name.ToLowerInvariant().Trim();

                    if (model_name.Contains("tm") ||
                        model_name.Contains("travelmate") ||
                        model_name.Contains("veriton") ||
                        model_name.Contains("extensa"))
                    {
                        _modelType = ModelType.ModelTypeCommercial;
                    }
                    else
                    {
                        _modelType = ModelType.ModelTypeConsumer;
                    }
                }
            }

            //Support debug on consumer platform
            string cfgDebugPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\alririo\CareCenter\" + @"env.dat";
            if (File.Exists(cfgDebugPath))
            {
                if (_modelType == ModelType.ModelTypeCommercial)
                {
                    _modelType = ModelType.ModelTypeConsumer;
                }
                else
                {
                    _modelType = ModelType.ModelTypeCommercial;
                }
            }
           
            _isInitialModelType = true;

            return _modelType.ToString();
        }

        /// <summary>
        /// Uses the parent culture's name: ar-SA has the parent ar and gives true. The MUIenv.dat
        /// marker switches the source from the UI culture to the regional culture. A neutral
        /// culture such as ar has the invariant culture as parent, whose name is empty, so it gives
        /// false. The test is a substring match on the lowercase name.
        /// </summary>
        public bool IsArbic()
        {
            string uiLanguage = System.Globalization.CultureInfo.CurrentUICulture.Parent.Name;
            string appPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\alririo\CareCenter\" + @"MUIenv.dat";
            if (File.Exists(appPath))
            {
                uiLanguage = System.Globalization.CultureInfo.CurrentCulture.Parent.Name;
            }

            if (uiLanguage.ToLowerInvariant().Contains("ar"))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Asks the shared Instance, not this object, for the model type, so the cache held by
        /// Instance decides which uninstall key is read.
        /// </summary>
        public string GetAppVersion()
        {
            // Consumer and commercial builds are installed under different uninstall GUIDs.
            ModelType type = Instance.CheckModelType();

            string AppName = CommDef.ACCUninstallKey;
            if (type == ModelType.ModelTypeConsumer)
                AppName = CommDef.ACCUninstallKey;
            else
                AppName = CommDef.ACtCUninstallKey;

            string sVersion = string.Empty;
            object sValue = null;
            string PathOfLocalMachine = "HKEY_LOCAL_MACHINE";
            string AppNameRegKey = string.Format(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{0}", AppName);
            String keypath = PathOfLocalMachine + "\\" + AppNameRegKey;

            // Registry.GetValue returns null both for a missing key and, with null as the default,
            // for a missing value, so either case moves on to the native path. If neither path has
            // DisplayVersion, the empty string is returned.
            sValue = Microsoft.Win32.Registry.GetValue(keypath, "DisplayVersion", null);
            if (sValue != null)
            {
                sVersion = Convert.ToString(sValue);
            }
        
            if (sValue == null)
            {
                string AppNameRegKey1 = string.Format(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0}", AppName);
                String keypath1 = PathOfLocalMachine + "\\" + AppNameRegKey1;

                sValue = Microsoft.Win32.Registry.GetValue(keypath1, "DisplayVersion", null);
                if (sValue != null)
                {
                    sVersion = Convert.ToString(sValue);
                }
            }

            return sVersion;
        }

    }
}
