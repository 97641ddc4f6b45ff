/*
 * Decides whether a newer self-upgrade package is staged and launches its install script. The
 * constructor reads fpex.xml in the self-upgrade directory separately for the validation pattern,
 * the listed files and the SelfUpgrade VERSION. It also builds the path of FpInstall.bat. Each
 * read logs any failure and falls back to an empty or zero value. IsNeedSelfUpgrade compares the
 * parsed version with UpdaterEnvironment.DwordVersion, and StartInstall passes the script path,
 * the file list and the pattern to Launcher.Launch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using LogDebug;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.LiveUpdate
{
    internal class SelfUpgradeJob
    {
        /// <summary>
        /// All four fields are filled once by the constructor. A package staged after construction
        /// needs a new instance to be seen.
        /// </summary>
        private string cypher = string.Empty;
        private string[] includedFiles;
        private string executablePath = string.Empty;
        private uint selfupgradeversion = 0U;

        //New self-upgrade helper procedures
        internal bool IsNeedSelfUpgrade()
        {
            Log.t("LiveUpdater.SelfUpgradeJob::IsNeedSelfUpgrade()");

            Launcher _Launcher = new Launcher();
            // Both conditions must hold. A VERSION that failed to parse stays 0, so it is never
            // greater than an unsigned installed version and no upgrade is reported.
            if (File.Exists(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml")) && selfupgradeversion > UpdaterEnvironment.DwordVersion)
            {
                return true;
            }

            return false;
        }

        internal SelfUpgradeJob()
        {
            Log.t("LiveUpdater.SelfUpgradeJob::SelfUpgradeJob()");

            cypher = GetSelfUpgradeCypher();
            includedFiles = GetSelfUpgradeIncludedFiles();
            executablePath = GetSelfUpgradeExecutablePath();
            selfupgradeversion = GetSelfUpgradeVersion();
        }

        /// <summary>
        /// Start install.
        /// </summary>
        /// <returns></returns>
        public bool StartInstall()
        {
            Log.t("LiveUpdater.SelfUpgradeJob::StartInstall()");

            Launcher _Launcher = new Launcher();

            // Only INVOKESUCCEEDED counts as success. Every other launch code returns false.
            if (_Launcher.Launch(executablePath, includedFiles, cypher, true) != LaunchCompletedEventArgs.LaunchErrorCode.INVOKESUCCEEDED)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read the list of included files from .\SelfUpgrade\fpex.xml.
        /// </summary>
        /// <returns></returns>
        private string[] GetSelfUpgradeIncludedFiles()
        {
            //<File>FOLDERNAME\FOLDERNAME\FILENAME</File>
            Log.t("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeIncludedFiles()");

            List<string> _Files = new List<string>();

            try
            {
                XmlDocument _XmlDocument = new XmlDocument();
                _XmlDocument.Load(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml"));

                // Each File element holds a path relative to the self-upgrade directory. If the
                // element holds a rooted path, Path.Combine returns it unchanged.
                XmlNodeList _XmlNodeList = _XmlDocument.SelectNodes("/FixpackExtension/Validation/Files/File");
                foreach (XmlNode _XmlNode in _XmlNodeList)
                {
                    _Files.Add(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, _XmlNode.InnerText));
                }
            }
            catch (Exception e)
            {
                Log.d("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeIncludedFiles()", e);
            }

            // A missing or malformed fpex.xml gives an empty array rather than null.
            return _Files.ToArray();
        }

        /// <summary>
        /// Read a string (cypher) from specified file.
        /// </summary>
        /// <returns></returns>
        private string GetSelfUpgradeCypher()
        {
            //<Pattern>...</Pattern>
            Log.t("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeCypher()");

            string _Cypher = string.Empty;

            try
            {
                XmlDocument _XmlDocument = new XmlDocument();
                _XmlDocument.Load(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml"));
                // A missing Pattern node makes SelectSingleNode return null. The resulting
                // exception is caught, and the pattern stays empty.
                _Cypher = _XmlDocument.SelectSingleNode("/FixpackExtension/Validation/Pattern").InnerText;
            }
            catch (Exception e)
            {
                Log.d("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeCypher()", e);
            }

            return _Cypher;
        }

        /// <summary>
        /// Read SelfUpgrade/VERSION value from  .\SelfUpgrade\fpex.xml.
        /// </summary>
        /// <returns></returns>
        private uint GetSelfUpgradeVersion()
        {
            //<SelfUpgrade><VERSION>...</VERSION></SelfUpgrade>
            Log.t("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeVersion()");

            uint _uiVersion = 0;

            try
            {
                XmlDocument _XmlDocument = new XmlDocument();
                _XmlDocument.Load(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml"));
                string _szVersion = _XmlDocument.SelectSingleNode("/FixpackExtension/SelfUpgrade/VERSION").InnerText;
                // Surrounding whitespace is trimmed, so " 12 " parses as 12. Negative, non-numeric
                // or too-large text throws, and the version falls back to 0.
                _uiVersion = uint.Parse(_szVersion.Trim());
            }
            catch (Exception e)
            {
                Log.d("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeVersion()", e);
            }

            return _uiVersion;
        }

        /// <summary>
        /// Path of the self-upgrade install script.
        /// </summary>
        /// <returns></returns>
        private string GetSelfUpgradeExecutablePath()
        {
            Log.t("LiveUpdater.SelfUpgradeJob::GetSelfUpgradeExecutablePath()");

            // Only the path is built here. Whether the script exists is not checked, and that is
            // left to Launcher.Launch.
            return Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "FpInstall.bat");
        }
    }
}
