/*
 * Starts the application: it sets up logging, merges a style dictionary and a language dictionary
 * into the application resources, then checks a machine-wide named mutex. When another instance
 * already owns that mutex, it ends the process at once. The SingleInstance object is kept in a
 * field, so its mutex stays held while this process runs.
 */
using System;
using System.Windows;
using System.Globalization;
using LogDebug;

namespace Alririo.CareCenter.LiveUpdateChecker
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Constants

        private const string INSTANCEMUTEXGUID = "{B4CD9949-DE52-49E1-902C-C21ECE89F83B}";

        #endregion

        #region Members
        /// <summary>
        /// Holds the SingleInstance for the life of the App, so the owned mutex is not released by
        /// its finalizer while the process runs.
        /// </summary>
        private SingleInstance _pSingleInstance = null;
        private string _strAssemblyName = "LiveUpdateChecker";

        #endregion

        #region Methods
        public App()
            : base()
        {
            LogDebug.Log.SetLogPath("C:\\oem\\CareCenter\\DebugLog");
            LogDebug.Log.SetLogLevel(32);            
            LogDebug.Log.t("LiveUpdateChecker.App::App()");
            // Resources are merged before the instance check, so they are loaded even in a process
            // that then exits.
            LoadResource();
            if (!IsSingleInstance(INSTANCEMUTEXGUID))
            {
                LogDebug.Log.d("LiveUpdateChecker.App::App(): An instance of this application is already running.");
                // Exit ends the process inside the constructor, so a duplicate process never
                // creates a window.
                Environment.Exit(0);
            }
        }

        private void LoadResource()
        {
            LogDebug.Log.t("LiveUpdateChecker.App::LoadResource()");

            string culture = string.Empty;
            int _dpi = 96;
            string _brand = "Alririo";
            ResourceDictionary _mui = new ResourceDictionary();
            ResourceDictionary _style = new ResourceDictionary();

            try
            {
                // The pack URI is resolved only when Source is set. A missing style file throws
                // here, and the 96-DPI Alririo style is used instead.
                _style.Source = new Uri("pack://application:,,,/" + _strAssemblyName + ";component/Resource/Style/" + _brand + "Style_" + _dpi.ToString() + ".xaml");
            }
            catch (Exception ex)
            {
                _style.Source = new Uri("pack://application:,,,/" + _strAssemblyName + ";component/Resource/Style/AlririoStyle_96.xaml");
                LogDebug.Log.e("[LoadResource] Exception when Load Style:" + _brand + "Style_" + _dpi + ".xaml", ex);
            }

            try
            {
                // The parent of the UI culture gives the neutral language, so fr-FR yields fr and
                // loads fr.xaml. A missing file throws, and English is used instead.
                culture = CultureInfo.CurrentUICulture.Parent.Name;
                _mui.Source = new Uri("pack://application:,,,/" + _strAssemblyName + ";component/Resource/MUI/" + culture.ToLower() + ".xaml");
            }
            catch (Exception ex)
            {
                _mui.Source = new Uri("pack://application:,,,/" + _strAssemblyName + ";component/Resource/MUI/en.xaml");
                LogDebug.Log.e("[LoadResource] Exception when Load MUI:" + culture, ex);
            }

            // Clearing first keeps repeated loads from stacking dictionaries. The style is added
            // before the language dictionary, so a key defined in both resolves to the language
            // one, because later merged dictionaries take precedence.
            if (Application.Current.Resources.MergedDictionaries.Count > 0)
                Application.Current.Resources.MergedDictionaries.Clear();

            if (_style != null)
                Application.Current.Resources.MergedDictionaries.Add(_style);

            if (_mui != null)
                Application.Current.Resources.MergedDictionaries.Add(_mui);
        }

        private bool IsSingleInstance(string guid)
        {
            LogDebug.Log.t("LiveUpdateChecker.App::IsSingleInstance()");

            _pSingleInstance = new SingleInstance(INSTANCEMUTEXGUID);
            return _pSingleInstance.IsSingleInstance;
        }
        #endregion        
    }
}
