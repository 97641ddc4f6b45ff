using System;
using System.Xml;
using Microsoft.Win32;
using LogDebug;

namespace Alririo.CareCenter.LiveUpdate
{
    /// <summary>
    /// One fix pack, read from a manifest or history element
    /// &lt;Fixpack OBJID="" GUID="" FixpackName="" URL="" Status="" Hidden="" Presented="" MaxIgnoreTimes=""/&gt;.
    /// </summary>
    public class UpdateItem
    {
        public enum FixpackStatus
        {
            // Not installed yet: what a manifest item without a Status is.
            NOTINSTALLED = 0,

            IdleTorRebootR = 1,

            POST = 2,

            INSTALLED = 3
        }

        #region Member
        // The ignore count of each fix pack, a value per GUID, kept across runs.
        private const string IGNORETIMES_KEY = @"SOFTWARE\OEM\CareCenter\LiveUpdate\IgnoreTimes";

        public string ObjectId { get; set; }
        public Guid Guid { get; set; }
        public string DisplayName { get; set; }
        public string FPBRemoteFilePath { get; set; }
        public FixpackStatus FPStatus { get; set; }
        public bool IsHidden { get; set; }
        public bool IsPresented { get; set; }
        public int MaximumIgnoreTimes { get; set; }
        #endregion

        public UpdateItem(XmlElement fixpack)
        {
            Log.t("LiveUpdater.UpdateItem::UpdateItem()");

            ObjectId = fixpack.GetAttribute("OBJID");
            Guid guid;
            Guid = Guid.TryParse(fixpack.GetAttribute("GUID"), out guid) ? guid : Guid.Empty;
            DisplayName = fixpack.GetAttribute("FixpackName");
            FPBRemoteFilePath = fixpack.GetAttribute("URL");
            FixpackStatus status;
            FPStatus = Enum.TryParse(fixpack.GetAttribute("Status"), true, out status) ? status : FixpackStatus.NOTINSTALLED;
            IsHidden = ReadBool(fixpack, "Hidden", false);
            IsPresented = ReadBool(fixpack, "Presented", true);
            int maxIgnoreTimes;
            MaximumIgnoreTimes = int.TryParse(fixpack.GetAttribute("MaxIgnoreTimes"), out maxIgnoreTimes) ? maxIgnoreTimes : 0;
        }

        private static bool ReadBool(XmlElement fixpack, string name, bool missing)
        {
            bool value;
            return bool.TryParse(fixpack.GetAttribute(name), out value) ? value : missing;
        }

        /// <summary>
        /// How often the notification of this fix pack was closed; read and written in the registry.
        /// </summary>
        public int CurrentIgnoreTimes
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(IGNORETIMES_KEY))
                    {
                        return key == null ? 0 : Convert.ToInt32(key.GetValue(Guid.ToString(), 0));
                    }
                }
                catch (Exception ex)
                {
                    Log.d("LiveUpdater.UpdateItem::CurrentIgnoreTimes", ex);
                    return 0;
                }
            }
            set
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(IGNORETIMES_KEY))
                    {
                        key.SetValue(Guid.ToString(), value, RegistryValueKind.DWord);
                    }
                }
                catch (Exception ex)
                {
                    Log.d("LiveUpdater.UpdateItem::CurrentIgnoreTimes", ex);
                }
            }
        }
    }
}
