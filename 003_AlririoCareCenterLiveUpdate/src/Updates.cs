using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using LogDebug;

namespace Alririo.CareCenter.LiveUpdate
{
    /// <summary>
    /// Fix packs keyed by ObjectId. Enumerating gives DictionaryEntry items over a copy, so the
    /// collection may be changed while it is walked.
    /// </summary>
    public class Updates : IEnumerable
    {
        private OrderedDictionary _pItems = new OrderedDictionary();

        /// <summary>
        /// Loads the Fixpack elements of an XML file; null or a missing file gives an empty collection.
        /// </summary>
        public Updates(string strXmlPath)
        {
            Log.t("LiveUpdater.Updates::Updates()");
            if (string.IsNullOrEmpty(strXmlPath) || !File.Exists(strXmlPath))
                return;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(strXmlPath);
            foreach (XmlElement fixpack in xmlDoc.SelectNodes("//Fixpack"))
            {
                UpdateItem item = new UpdateItem(fixpack);
                Update(item.ObjectId, item);
            }
        }

        public static Updates UpdateHistoryInit()
        {
            return LoadHistory("UpdateHistory.xml");
        }

        public static Updates HiddenHistoryInit()
        {
            return LoadHistory("HiddenHistory.xml");
        }

        private static Updates LoadHistory(string strFileName)
        {
            Log.t("LiveUpdater.Updates::LoadHistory()");
            try
            {
                return new Updates(Path.Combine(UpdaterEnvironment.LiveUpdateDirPath, strFileName));
            }
            catch (Exception ex)
            {
                Log.d("LiveUpdater.Updates::LoadHistory()", ex);
                return new Updates(null);
            }
        }

        public int Count
        {
            get { return _pItems.Count; }
        }

        /// <summary>Adds the item, or replaces the one under the same key.</summary>
        public void Update(object key, object value)
        {
            _pItems[key] = value;
        }

        public void Remove(object key)
        {
            _pItems.Remove(key);
        }

        public IEnumerator GetEnumerator()
        {
            List<DictionaryEntry> entries = new List<DictionaryEntry>();
            foreach (DictionaryEntry de in _pItems)
                entries.Add(de);
            return entries.GetEnumerator();
        }
    }
}
