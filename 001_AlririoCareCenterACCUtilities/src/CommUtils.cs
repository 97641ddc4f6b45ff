/*
 * Static helpers for launching external programs, loading WPF bitmaps, probing the registry and
 * reading the user's region. RunProcess is the core launcher: it expands path tokens through
 * ConvertPath, starts the process, optionally hands it to a ProcessCallback, and blocks until it
 * exits; RunCommand routes a command string through it. DeleteTask and ExecuteCommandSync form a
 * separate launch path that reads the command's output instead of returning an exit code, and they
 * swallow every exception. GetCountry combines three kernel32 calls to read a region code from the
 * user's geo settings.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using LogDebug;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
using Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.ACCUtilities
{
    // The callback receives the started process so the caller can control it.


    public delegate void ProcessCallback(System.Diagnostics.Process targetProcess);

    public class CommUtils
    {
        /// <summary>
        /// GEOCLASS_NATION selects nation-level geo IDs for GetUserGeoID, and the GEO_ values are
        /// info types for GetGeoInfo; of these, only GEO_ISO2 is actually requested below.
        /// </summary>
        private const int GEOCLASS_NATION = 16;
        private const int GEO_NATION = 0x1,
               GEO_LATITUDE = 0x2,
               GEO_LONGITUDE = 0x3,
               GEO_ISO2 = 0x4,
               GEO_ISO3 = 0x5,
               GEO_RFC1766 = 0x6,
               GEO_LCID = 0x7,
               GEO_FRIENDLYNAME = 0x8,
               GEO_OFFICIALNAME = 0x9,
               GEO_TIMEZONES = 0xA,
               GEO_OFFICIALLANGUAGES = 0xB;

        [DllImport("kernel32.dll")]
        private static extern int GetUserGeoID(int geoId);
        [DllImport("kernel32.dll")]
        private static extern int GetGeoInfo(
       int geoid, int GeoType, StringBuilder lpGeoData, int cchData, int langid);
        [DllImport("kernel32.dll")]
        private static extern int GetUserDefaultLCID();

        /// <summary>
        /// Expands the two built-in tokens first and then every replaceTable pair in enumeration
        /// order, so table keys are matched against already-expanded text. Example:
        /// "%APPLICATION_PATH%\bin\tool.exe" becomes the folder of the executing assembly followed
        /// by "\bin\tool.exe", and "%RELATIVE_PATH%\x" becomes ".\x". Null input returns null, and
        /// text without tokens comes back unchanged.
        /// </summary>
        public static string ConvertPath(string path, Dictionary<string, string> replaceTable = null)
        {
            if(path == null) { return null; }
            path = path.Replace(@"%RELATIVE_PATH%", @".");
            path = path.Replace(@"%APPLICATION_PATH%", System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));

            if(replaceTable != null)
            {
                foreach(var pair in replaceTable)
                {
                    path = path.Replace(pair.Key, pair.Value);
                }
            }

            return path;
        }

        /// <summary>
        /// Starts executeFile and blocks the calling thread until it exits, then returns its exit
        /// code. The path passes through ConvertPath without a table, so only the built-in tokens
        /// are expanded. A null or whitespace file name throws ArgumentNullException, and a failure
        /// inside Process.Start is not caught here.
        /// </summary>
        public static int RunProcess(string executeFile, string arguments = null,
            bool createNoWindow = true, bool useShellExecute = false, string workingDirectory = null,
            ProcessCallback callback = null)
        {
            if(string.IsNullOrWhiteSpace(executeFile)) { throw new ArgumentNullException("executeFile", "Please specify 'executeFile'."); }

            executeFile = ConvertPath(executeFile);

            Log.i($"[RunProcess] {executeFile} {arguments}");

            int result;
            using(Process proc = new Process())
            {
                proc.StartInfo.CreateNoWindow = createNoWindow;
                proc.StartInfo.UseShellExecute = useShellExecute;
                // WindowStyle is set only for shell execution; without the shell, CreateNoWindow
                // alone decides whether a console window appears.
                if(useShellExecute) { if(createNoWindow) { proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden; } }
                proc.StartInfo.FileName = executeFile;
                proc.StartInfo.Arguments = arguments ?? string.Empty;
                // A working directory that is empty or does not exist is silently ignored, so the
                // child inherits the current directory.
                if(!string.IsNullOrEmpty(workingDirectory) && Directory.Exists(workingDirectory)) { proc.StartInfo.WorkingDirectory = workingDirectory; }

                proc.Start();

                // Hand the started process to the caller so it can control it.
                if(callback != null)
                {
                    // EnableRaisingEvents lets the callback subscribe to Exited. The callback runs
                    // synchronously on this thread before the wait, and the Process is disposed
                    // when the using block ends, so a reference kept past return points to a
                    // disposed object.
                    proc.EnableRaisingEvents = true;
                    callback(proc);
                }

                proc.WaitForExit();
                // The exit code is logged as eight hex digits, so exit code 1 logs as 00000001 and
                // -1 as FFFFFFFF.
                Log.i($"[RunProcess] exit code={proc.ExitCode:X8}");

                result = proc.ExitCode;
            }
            return result;
        }

        public static int RunCommand(string command, bool createNoWindow = true, string workingDirectory = null, ProcessCallback callback = null)
        {
            if(string.IsNullOrWhiteSpace(command)) { throw new ArgumentNullException("command", "Please specify 'command'."); }
            // The command text is passed as "/C " plus command to CommDef.COMMAND with shell
            // execution off, and the exit code of that process is returned.
            return RunProcess(CommDef.COMMAND, $"/C {command}", createNoWindow, false, workingDirectory, callback);
        }

        /// <summary>
        /// Get image from path.
        /// </summary>
        /// <param name="imgPath">the image locaation</param>
        //HPA use get image from path and add try catch
        public static BitmapImage GetImageRef(string imgPath)
        {
            try
            {
                // A relative Uri is used, so imgPath is resolved against the application's base. A
                // null path or any exception while building the image returns an empty BitmapImage
                // instead of throwing.
                BitmapImage source = new BitmapImage();
                source.BeginInit();
                source.UriSource = new Uri(imgPath, UriKind.Relative);
                source.EndInit();
                return source;
            }
            catch(Exception)
            {
                return new BitmapImage();
            }
        }
        
        /// <summary>
        /// Check the Uninstall registry key is exist or not.
        /// </summary>
        /// <param name="installerGUID">the GUID</param>
        /// <returns>exist ? true : false </returns>
        public static bool CheckUninstallRegistryKeyExist(string installerGUID)
        {
            RegistryKey HKLM = Registry.LocalMachine;
            // The GUID is looked up under both the Uninstall key and its Wow6432Node counterpart,
            // and the second is checked only if the first did not find it.
            RegistryKey softwareKeyx86 = HKLM.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
            RegistryKey softwareKeyx64 = HKLM.OpenSubKey("Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall");

            bool registryKeyIsExist = false;
            if(softwareKeyx86 != null)
            {
                try
                {
                    // OpenSubKey returns null for a missing key, so Close throws
                    // NullReferenceException, which the empty catch turns into "not found".
                    softwareKeyx86.OpenSubKey(installerGUID).Close();
                    registryKeyIsExist = true;
                }
                catch(Exception)
                {
                }
            }

            if(!registryKeyIsExist && softwareKeyx64 != null)
            {
                try
                {
                    softwareKeyx64.OpenSubKey(installerGUID).Close();
                    registryKeyIsExist = true;
                }
                catch(Exception)
                {
                }
            }
            softwareKeyx86?.Close();
            softwareKeyx64?.Close();
            return registryKeyIsExist;
        }
        /// <summary>
        /// Get Country from system geo code  	 
        /// </summary>
        /// <returns>Country Name</returns>
        public static string GetCountry()
        {
            // Although the helper is called GetGeoFriendlyName, it asks GetGeoInfo for GEO_ISO2,
            // so the result is the two-letter ISO code of the user's nation setting.
            int geoId = GetUserGeoID(GEOCLASS_NATION);
            string country = GetGeoFriendlyName(geoId);
            return country;
        }

        private static string GetGeoFriendlyName(int geoId)
        {
            int lcid = GetUserDefaultLCID();
            // The 50-character buffer is passed with its capacity as cchData. The return value of
            // GetGeoInfo is ignored, so a failed call yields an empty string.
            StringBuilder buffer = new StringBuilder(50);
            GetGeoInfo(geoId, GEO_ISO2, buffer, buffer.Capacity, lcid);
            return buffer.ToString();
        }
        #region Delete schedule task
        /// <summary>
        /// Delete schedule task 
        /// </summary>
        /// <param name="taskName">Task path</param>
        public static void DeleteTask(string taskName)
        {
            try
            {
                // The task name is wrapped in quotes so that names with spaces stay one argument.
                // /F deletes without prompting, and any failure, including a missing task, is
                // ignored.
                ExecuteCommandSync("Start /WAIT /B SchTasks /Delete /TN \"" + taskName + "\" /F");
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Execute the command synchronously
        /// </summary>
        /// <param name="command">Command</param>
        public static void ExecuteCommandSync(object command)
        {
            try
            {
                // command is turned into text by string concatenation, so any object works through
                // its ToString.
                ProcessStartInfo proc = new ProcessStartInfo("cmd", "/c " + command);
                proc.RedirectStandardOutput = true;
                proc.UseShellExecute = false;
                proc.CreateNoWindow = true;

                Process process = new Process();
                process.StartInfo = proc;
                process.Start();

                // ReadToEnd blocks until the child closes its output stream, which is what makes
                // this call synchronous. The output is written to the console, and every exception
                // is swallowed.
                string result = process.StandardOutput.ReadToEnd();
                process.Close();
                Console.WriteLine(result);
            }
            catch (Exception)
            {
            }
        }

        #endregion
        /// <summary>
        /// OnLoad makes EndInit decode the whole stream immediately, which is why the MemoryStream
        /// can be disposed on return. Freeze then makes the image read-only and usable from other
        /// threads. A null array throws ArgumentNullException from MemoryStream, and undecodable
        /// bytes throw from EndInit.
        /// </summary>
        public static BitmapImage ByteArrayToBitmapImage(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }
    }
}
