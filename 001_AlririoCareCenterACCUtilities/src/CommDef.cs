/*
 * Shared string constants: names of tools and executables, and the two uninstall registry key
 * names that GetAppVersion chooses between by model type.
 */
namespace Alririo.CareCenter.ACCUtilities
{
    internal class CommDef
    {
        public const string COMMAND = "cmd.exe";
        public const string DISM = "dism";
        public const string DISKPART = "Diskpart";
        public const string NOTEPAD = "notepad.exe";
        public const string POWERSHELL = "powershell";
        public const string WPEINIT = "wpeinit";
        public const string ACCUninstallKey = "{1AF41E84-3408-499A-8C93-8891F0612719}";
        public const string ACtCUninstallKey = "{557DCAFF-968C-4681-856C-474C486B0F25}";
    }
}
