using System;
using System.IO;
using System.Threading;
using Alririo.CareCenter.LiveUpdate;

namespace Alririo.CareCenter.Examples
{
    /// <summary>
    /// Does what the update checker does, without its window: checks for updates, prints the ones
    /// that are not hidden, and reports the check to the web service.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            ManualResetEventSlim completed = new ManualResetEventSlim();
            LiveUpdateManager manager = new LiveUpdateManager();
            manager.CheckUpdatesCompleted += e =>
            {
                Console.WriteLine("Check: {0}", e.GetErrorCode());
                int count = 0;
                foreach (System.Collections.DictionaryEntry de in e.GetUpdates())
                {
                    UpdateItem item = (UpdateItem)de.Value;
                    if (item.IsHidden)
                        continue;
                    count++;
                    Console.WriteLine("  {0}  {1}  {2}  {3}", item.ObjectId, item.Guid, item.DisplayName, item.FPStatus);
                }
                Console.WriteLine(count > 0 ? "{0} update(s) ready." : "There is no update.", count);
                completed.Set();
            };
            Console.WriteLine("CheckUpdates: {0}", manager.CheckUpdates());
            completed.Wait();

            new Report().AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Auto-check updates"));
            // The report goes out in the background; it is deleted once the service took it.
            for (int i = 0; i < 100 && File.Exists(UpdaterEnvironment.ReportLocalPath); i++)
                Thread.Sleep(100);
            Console.WriteLine(File.Exists(UpdaterEnvironment.ReportLocalPath) ? "Report kept for the next time." : "Report sent.");
        }
    }
}
