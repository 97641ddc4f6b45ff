/*
 * Loads two string lists, network check links and supported models, from an XML config file that
 * is refreshed from a web endpoint on first use and cached in static fields afterwards. GetConfig
 * is the entry point: while both lists are empty, it builds the file path under the install
 * folder, tries to download and save a fresh copy with WebRequestFunction, then parses the file on
 * disk with ConfigXMLParse, which refills both lists under a shared lock. PassConfigValue then
 * hands the caller the requested list. Download failures are silent, so the last saved file is
 * parsed instead.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Threading;
using System.Collections.Generic;
using Alririo.CareCenter.Plugin.ACCPlugin;
using LogDebug;


namespace Alririo.CareCenter.ACCUtilities
{
    public static class Config
    {
        #region Function
        public enum Config_Type
        {
            NetworkList = 0, GeneralUpdateModel = 1
        }

        /// <summary>
        /// Assigns the shared static list itself, not a copy, so the caller sees later refills, and
        /// any change the caller makes affects every other user of the list. An enum value matching
        /// neither case leaves Config as it was.
        /// </summary>
        public static void PassConfigValue(Config.Config_Type _enType, ref List<string> Config)
        {
            switch (_enType)
            {
                case Config_Type.GeneralUpdateModel:
                    Config = _lstModelList;
                    break;
                case Config_Type.NetworkList:
                    Config = _lstIPConfigList;
                    break;
            }
            
        }
        #endregion

        #region Member
        private static string _strProductName = "CareCenter_Config";
        private static string _strOSCode = String.Empty;
        private static string _strLanguage = String.Empty;
        public static List<string> _lstIPConfigList = new List<string>();
        public static List<string> _lstModelList = new List<string>();
        public static string _strConfigLocation = String.Empty;
        private static Version _strCurrentVersion;
        private static ModelType _modelType = CheckEnvironment.Instance.CheckModelType();
        /// <summary>
        /// _pConfigLock guards refills of both lists. Monitor locks are re-entrant, so
        /// ConfigXMLParse can take it again while GetConfig already holds it.
        /// </summary>
        private static object _pConfigLock = new object();
        #endregion

        

        /// <summary>
        /// Config intial function
        /// </summary>
        public static void GetConfig(Config.Config_Type _enType, ref List<string> Config)
        {
            //first time use QuickCare.exe, if internet is not available, Config XML by Get file will not create successfully, lead to no intance in List any more.
            //Use two list to saving match site, template, site, template

            //OD no connect don't download file when config already get config ,only first time
            if (_lstModelList.Count != 0 || _lstIPConfigList.Count != 0)
            {
                // Once either list has content, no download or parse happens again for the life of
                // the process.
                PassConfigValue(_enType, ref Config);
                return;
            }
            // The location has to be set before WebRequestFunction runs, because that method saves
            // to this field.
            _strConfigLocation = Path.Combine(EnvironmentHelper._Instance.GetInstallPath(), "ACC_Config.xml");
            //OD no lock , lock send parameter
            lock (_pConfigLock)
            {
                //OD do first , get config file copy to carecenter
                try
                {
                    // The download result is ignored. Whether or not it succeeded, the file on
                    // disk, new or left from an earlier run, is what gets parsed.
                    WebRequestFunction("http://go.vendor.example/?id=18028");
                }
                catch { }


                ConfigXMLParse(_strConfigLocation, _enType);
            }
            PassConfigValue(_enType, ref Config);
        }
        /// <summary>
        /// Fetches QueryURL with a 15-second timeout, parses the body as XML with external
        /// resolution disabled, and saves it to _strConfigLocation. The file is written only after
        /// parsing succeeds, so an unreachable server or a non-XML reply returns false and leaves
        /// any existing file untouched.
        /// </summary>
        public static bool WebRequestFunction(string QueryURL)
        {
            try
            {
                System.Net.HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(QueryURL);
                request.Timeout = 15000;
                request.Method = "GET";
                request.ContentType = "text/xml; encoding='utf-8'";

                System.Net.WebResponse response = request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string strResponse = sr.ReadToEnd();
                response.Close();

                XmlDocument xmlWriteDoc = new XmlDocument();
                xmlWriteDoc.XmlResolver = null;
                xmlWriteDoc.LoadXml(strResponse);

                xmlWriteDoc.Save(Config._strConfigLocation);
                return true;

            }
            catch
            {
                return false;
            }

        }
      

        /// <summary>
        /// parse config xml
        /// </summary>
        /// <param name="_strFileLoc"></param>
        public static void ConfigXMLParse(string _strFileLoc, Config.Config_Type _enType)
        {
            // A missing file, or one that fails to load, returns early and leaves both lists as
            // they were; only a successfully loaded document clears and refills them.
            if(File.Exists(_strFileLoc))
            {
                string _strIPNodePath = string.Empty;
                string _strModelNodePath = string.Empty;
                XmlDocument _objXMLDoc = new XmlDocument();
                _objXMLDoc.XmlResolver = null;
                try
                {
                    _objXMLDoc.Load(_strFileLoc);
                }
                catch
                {
                    Log.e("[ACCUtilities] Config XML format Error");
                    return;
                }

                _strIPNodePath = "AlririoCareCenter/NetworkPing/WebLink";
                _strModelNodePath = "AlririoCareCenter/GeneralUpdate/SupportModel";
                
                //MDS - acquire lock here
                lock (_pConfigLock)
                {
                    //Site list not update
                    _lstIPConfigList.Clear();
                    // Both lists are cleared together, then each section is filled in its own try
                    // block, so an error in one section leaves that list partial while the other
                    // still loads. Each node's inner text is trimmed, so " model1 " is stored as
                    // "model1".
                    _lstModelList.Clear();
                    try
                    {
                        XmlNodeList tempList = _objXMLDoc.SelectNodes(_strIPNodePath);
                        if(!string.IsNullOrEmpty(_strIPNodePath))
                            foreach(XmlNode _objNode in tempList)
                            {
                                _lstIPConfigList.Add(_objNode.InnerText.Trim());
                            }
                    }
                    catch
                    {
                        Log.e("[ACCUtilities] Config XML Get IP Node Error");
                    }
                    try
                    {
                        XmlNodeList tempList = _objXMLDoc.SelectNodes(_strModelNodePath);
                        if(!string.IsNullOrEmpty(_strModelNodePath))
                            foreach(XmlNode _objNode in tempList)
                            {
                                _lstModelList.Add(_objNode.InnerText.Trim());
                            }
                    }
                    catch
                    {
                        Log.e("[ACCUtilities] Config XML Get Support White List Model Node Error");
                    }
                }
            }
        }

      
        
    }
}
