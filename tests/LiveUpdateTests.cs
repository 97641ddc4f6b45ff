/*
 * Runs the live-update code against an HTTP server on loopback that serves manifests from a folder
 * created for each test. The tests cover checking for updates and merging the results with the
 * update and hidden histories, posting result reports, launching signed programs and
 * self-upgrading. Before each test, LiveUpdateTest wipes the LiveUpdate folder, starts
 * UpdateServer on a free port and points the three remote-path app settings at it.
 * SignedPackageTest adds a fresh DSA key, writes its public half where the code reads it, and
 * signs file lists in the way the verifier checks them. Checks complete asynchronously, so tests
 * wait on the completion event and then on the last-update stamp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.LiveUpdate;
using Xunit;

namespace Alririo.CareCenter.Tests
{
    /// <summary>A bare LiveUpdate folder and the update server stand-in serving a site of the test's own.</summary>
    public abstract class LiveUpdateTest : WmiTest
    {
        /// <summary>
        /// Uninstall entry under the 32-bit registry view. Its DisplayVersion is the installed
        /// version that GetVersionString and DwordVersion read.
        /// </summary>
        protected const string UninstallKey = @"SOFTWARE\WOW6432NODE\Microsoft\Windows\CurrentVersion\Uninstall\{EE171732-BEB4-4576-887D-CB62727F01CA}";
        /// <summary>
        /// A new temp folder for each test. The server serves its files, so tests write manifests
        /// here before checking.
        /// </summary>
        protected readonly string Site = Machine.NewFolder();
        protected readonly string Url;
        protected readonly UpdateServer.UpdateServer Server;

        protected LiveUpdateTest()
        {
            // Removing the folder means no update or hidden history left by an earlier test is
            // read.
            if (Directory.Exists(UpdaterEnvironment.LiveUpdateDirPath))
                Directory.Delete(UpdaterEnvironment.LiveUpdateDirPath, true);
            // Port 0 lets the system pick an unused loopback port.
            int port = Machine.FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            Server = new UpdateServer.UpdateServer(Site, port);
            Server.Start();
            // The settings are rewritten before any manager exists, so checks fetch both manifests
            // from this server and reports are posted to it. A test may override one afterwards.
            Machine.SetAppSetting("FpManifestRemotePath", Url + "FpManifest.xml");
            Machine.SetAppSetting("ApManifestRemotePath", Url + "ApManifest.xml");
            Machine.SetAppSetting("WSRemotePath", Url + "report");
        }

        public override void Dispose()
        {
            Server.Dispose();
            base.Dispose();
        }

        protected static string Fixpack(string objId, string guid, string more = "")
        {
            return "<Fixpack OBJID=\"" + objId + "\" GUID=\"" + guid + "\" FixpackName=\"Fix " + objId + "\" URL=\"http://fp.example/" + objId + ".exe\" " + more + "/>";
        }

        protected static void WriteFixpacks(string path, params string[] fixpacks)
        {
            // Manifests and history files share this format. With no fixpacks, this writes an
            // empty LiveUpdate root.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><LiveUpdate>" + string.Concat(fixpacks) + "</LiveUpdate>");
        }

        /// <summary>Runs a check and returns what CheckUpdatesCompleted brought.</summary>
        protected static CheckUpdatesCompletedEventArgs Check(LiveUpdateManager manager)
        {
            CheckUpdatesCompletedEventArgs result = null;
            ManualResetEventSlim completed = new ManualResetEventSlim();
            // The handler is attached before CheckUpdates, so a completion raised early on another
            // thread is not missed.
            manager.CheckUpdatesCompleted += e => { result = e; completed.Set(); };
            // One second of slack, so a stamp written at about the same moment still compares as
            // not earlier.
            DateTime start = DateTime.Now.AddSeconds(-1);
            // CheckUpdates only starts the work and returns STARTTOCHECK. The outcome comes
            // through the event, which is waited for up to 20 seconds.
            Assert.Equal(CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.STARTTOCHECK, manager.CheckUpdates());
            Assert.True(completed.Wait(20000));
            // The check is stamped right after the event.
            Assert.True(Machine.WaitUntil(() => UpdaterEnvironment.LastUpdateTime >= start));
            return result;
        }

        protected static Dictionary<string, UpdateItem> Items(Updates updates)
        {
            // Updates enumerates as DictionaryEntry pairs of OBJID and UpdateItem, so tests can
            // then index by OBJID.
            return updates.Cast<DictionaryEntry>().ToDictionary(de => (string)de.Key, de => (UpdateItem)de.Value);
        }
    }

    public class LiveUpdateManagerTests : LiveUpdateTest
    {
        /// <summary>
        /// A history entry and a manifest entry for the same update share both OBJID and GUID.
        /// </summary>
        private const string A = "00000000-0000-0000-0000-00000000000a", B = "00000000-0000-0000-0000-00000000000b",
            C = "00000000-0000-0000-0000-00000000000c", D = "00000000-0000-0000-0000-00000000000d", E = "00000000-0000-0000-0000-00000000000e";

        [Fact]
        public void CheckUpdates_FetchesBothManifests_AndSortsTheItemsByTheHistories()
        {
            WriteFixpacks(Path.Combine(Site, "FpManifest.xml"), Fixpack("FP-A", A, "MaxIgnoreTimes=\"3\""), Fixpack("FP-B", B), Fixpack("FP-C", C));
            WriteFixpacks(Path.Combine(Site, "ApManifest.xml"), Fixpack("AP-D", D, "Status=\"IdleTorRebootR\""), Fixpack("AP-E", E, "Hidden=\"true\""));
            WriteFixpacks(Path.Combine(UpdaterEnvironment.LiveUpdateDirPath, "UpdateHistory.xml"), Fixpack("FP-B", B, "Status=\"INSTALLED\""));
            WriteFixpacks(Path.Combine(UpdaterEnvironment.LiveUpdateDirPath, "HiddenHistory.xml"), Fixpack("FP-C", C, "Hidden=\"true\""));
            // The manager reads both history files when constructed, as the histories test shows,
            // so they must be written before this line.
            LiveUpdateManager manager = new LiveUpdateManager();
            CheckUpdatesCompletedEventArgs e = Check(manager);

            Assert.Equal(CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.SUCCESS, e.GetErrorCode());
            Dictionary<string, UpdateItem> updates = Items(e.GetUpdates());
            // FP-B is INSTALLED in the update history and is left out. FP-C is hidden in the
            // hidden history and comes back flagged. AP-E is hidden by its own manifest. That
            // leaves AP-D, AP-E, FP-A and FP-C from both manifests.
            Assert.Equal(new[] { "AP-D", "AP-E", "FP-A", "FP-C" }, updates.Keys.OrderBy(k => k));
            Assert.Equal(new Guid(A), updates["FP-A"].Guid);
            Assert.Equal("Fix FP-A", updates["FP-A"].DisplayName);
            Assert.Equal("http://fp.example/FP-A.exe", updates["FP-A"].FPBRemoteFilePath);
            // The manifest's MaxIgnoreTimes becomes MaximumIgnoreTimes, and an entry without
            // Status starts as NOTINSTALLED.
            Assert.Equal(3, updates["FP-A"].MaximumIgnoreTimes);
            Assert.Equal(UpdateItem.FixpackStatus.NOTINSTALLED, updates["FP-A"].FPStatus);
            Assert.False(updates["FP-A"].IsHidden);
            Assert.Equal(UpdateItem.FixpackStatus.IdleTorRebootR, updates["AP-D"].FPStatus);
            Assert.True(updates["FP-C"].IsHidden);
            // Every hidden update enters the hidden history, not just the first.
            Assert.Equal(new[] { "AP-E", "FP-C" }, Items(manager.HiddenHistories).Keys.OrderBy(k => k));
            // FP-B keeps its INSTALLED status in the update history even though it is absent from
            // the results.
            Assert.Equal(UpdateItem.FixpackStatus.INSTALLED, Items(manager.UpdateHistories)["FP-B"].FPStatus);
            Assert.True(UpdaterEnvironment.IsLastCheckStatusGood);
        }

        [Fact]
        public void CheckUpdates_WithAManifestThatCantBeFetched_MarksTheLastCheckBad()
        {
            // The site has no FpManifest.xml. The AP items are still returned, but the check is
            // marked bad.
            WriteFixpacks(Path.Combine(Site, "ApManifest.xml"), Fixpack("AP-D", D));
            CheckUpdatesCompletedEventArgs e = Check(new LiveUpdateManager());
            Assert.Equal(new[] { "AP-D" }, Items(e.GetUpdates()).Keys);
            Assert.False(UpdaterEnvironment.IsLastCheckStatusGood);

            // A truncated, unparseable FP manifest also marks the check bad, not only a failed
            // fetch.
            File.WriteAllText(Path.Combine(Site, "FpManifest.xml"), "<LiveUpdate><Fixpack");
            Check(new LiveUpdateManager());
            Assert.False(UpdaterEnvironment.IsLastCheckStatusGood);
        }

        [Fact]
        public void CancelCheckUpdates_EndsARunningCheck_WithoutReportingSuccess()
        {
            // A 30 KB body goes out in 1 KB pieces with a one-second pause after each, about 30
            // seconds in all, so the check is still downloading when it is cancelled.
            using (LocalHttpServer slow = new LocalHttpServer(r => new HttpAnswer { Body = new byte[30 * 1024], Pause = 1000 }))
            {
                // Only the FP manifest is moved to the slow server; the AP manifest still points
                // at the per-test server.
                Machine.SetAppSetting("FpManifestRemotePath", slow.Url + "FpManifest.xml");
                LiveUpdateManager manager = new LiveUpdateManager();
                CheckUpdatesCompletedEventArgs result = null;
                ManualResetEventSlim completed = new ManualResetEventSlim();
                manager.CheckUpdatesCompleted += e => { result = e; completed.Set(); };
                manager.CheckUpdates();
                // Cancelling after the request has arrived ensures a download is in progress.
                slow.WaitForRequest();

                DateTime start = DateTime.Now.AddSeconds(-1);
                manager.CancelCheckUpdates();
                // The check is stamped when it ends; a completion event would have come before.
                Assert.True(Machine.WaitUntil(() => UpdaterEnvironment.LastUpdateTime >= start));
                Assert.False(completed.IsSet);
                Assert.Null(result);
            }
        }

        [Fact]
        public void TheHistories_DropRepeatedGuids_NotPresentedItems_AndGiveBackWhatIsNoLongerHidden()
        {
            // H-1 and H-2 share GUID A, so only the first is kept. H-3 has Presented="false" and
            // is dropped.
            WriteFixpacks(Path.Combine(UpdaterEnvironment.LiveUpdateDirPath, "UpdateHistory.xml"),
                Fixpack("H-1", A, "Status=\"INSTALLED\""), Fixpack("H-2", A, "Status=\"INSTALLED\""), Fixpack("H-3", B, "Status=\"POST\" Presented=\"false\""));
            // X-1 is no longer hidden, so it goes to the manager's Updates. X-2 stays in the
            // hidden history.
            WriteFixpacks(Path.Combine(UpdaterEnvironment.LiveUpdateDirPath, "HiddenHistory.xml"),
                Fixpack("X-1", C, "Hidden=\"false\""), Fixpack("X-2", D, "Hidden=\"true\""));

            LiveUpdateManager manager = new LiveUpdateManager();

            Assert.Equal(new[] { "H-1" }, Items(manager.UpdateHistories).Keys);
            Assert.Equal(new[] { "X-1" }, Items(manager.Updates).Keys);
            Assert.Equal(new[] { "X-2" }, Items(manager.HiddenHistories).Keys);
        }

        [Fact]
        public void CurrentIgnoreTimes_SetInOneCheck_IsReadBackByTheNext()
        {
            WriteFixpacks(Path.Combine(Site, "FpManifest.xml"), Fixpack("FP-A", A, "Status=\"IdleTorRebootR\""));
            // An AP manifest with no fixpacks makes FP-A the only update.
            WriteFixpacks(Path.Combine(Site, "ApManifest.xml"));
            UpdateItem first = Items(Check(new LiveUpdateManager()).GetUpdates())["FP-A"];
            Assert.Equal(0, first.CurrentIgnoreTimes);
            // The property is read again before each increment, so the second builds on the first.
            // The next check, with a new manager, reads back 2, so the count is kept outside the
            // item.
            first.CurrentIgnoreTimes = first.CurrentIgnoreTimes + 1;
            first.CurrentIgnoreTimes = first.CurrentIgnoreTimes + 1;

            Assert.Equal(2, Items(Check(new LiveUpdateManager()).GetUpdates())["FP-A"].CurrentIgnoreTimes);
        }
    }

    public class ReportTests : LiveUpdateTest
    {
        /// <summary>
        /// Returns the element under the Result root that holds the report attributes and its Node
        /// children.
        /// </summary>
        private static XmlElement Root(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return (XmlElement)document.SelectSingleNode("/Result/AlririoLiveUpdate");
        }

        [Fact]
        public void AddFPToResult_WritesTheResult_AndTheAcceptedReportIsDeleted()
        {
            // The leading and trailing spaces check that ALUVer is trimmed to 2.1.3011.
            Machine.SetValue(UninstallKey, "DisplayVersion", " 2.1.3011 ");
            // The report file is deleted only after the server has accepted the upload, so its
            // disappearance marks a completed post.
            new Report().AddFPToResult(new Result("FP-A", "{A}", "Fix A", "http://fp.example/a.exe", "0", "Auto-check updates"));

            Assert.True(Machine.WaitUntil(() => !File.Exists(UpdaterEnvironment.ReportLocalPath)));
            // The server stores each accepted report in ReportFolder, and exactly one is expected.
            XmlElement root = Root(File.ReadAllText(Directory.GetFiles(Server.ReportFolder).Single()));
            Assert.Equal("NXA1BSA0031230A1F37b00", root.GetAttribute("SN"));
            Assert.Equal("123041459711", root.GetAttribute("SIID"));
            Assert.Equal(Thread.CurrentThread.CurrentUICulture.Name, root.GetAttribute("Lan"));
            Assert.Equal("2.1.3011", root.GetAttribute("ALUVer"));
            Assert.Equal("2.0.1", root.GetAttribute("ResultVer"));
            Assert.Equal("Microsoft Windows 11 Home", root.GetAttribute("OSSku"));
            Assert.Equal("Aspire A515-56", root.GetAttribute("Model"));
            Assert.Equal(EnvironmentHelper._Instance.GetCurrentBrandName(), root.GetAttribute("Brand"));
            // Each Result becomes a Node. Its first five constructor arguments become OBJID, GUID,
            // FixpackName, URL and RETURNEDCODE, and the sixth becomes the text.
            XmlElement node = (XmlElement)root.SelectSingleNode("Node");
            Assert.Equal("FP-A", node.GetAttribute("OBJID"));
            Assert.Equal("{A}", node.GetAttribute("GUID"));
            Assert.Equal("Fix A", node.GetAttribute("FixpackName"));
            Assert.Equal("http://fp.example/a.exe", node.GetAttribute("URL"));
            Assert.Equal("0", node.GetAttribute("RETURNEDCODE"));
            Assert.Equal("Auto-check updates", node.InnerText);
        }

        [Fact]
        public void AReportTheServiceRefuses_StaysAndTakesTheNextResult()
        {
            // This service answers every POST with an empty 200 body, which the report code does
            // not take as acceptance, so the report file is kept.
            using (LocalHttpServer service = new LocalHttpServer(r => HttpAnswer.Text("")))
            {
                Machine.SetAppSetting("WSRemotePath", service.Url + "report");
                new Report().AddFPToResult(new Result("", "", "User behavior", "", "0", "first"));
                HttpRequestSeen post = service.WaitForRequest();
                Assert.Equal("POST", post.Method);
                // The RT header and the serial number are sent as request headers with the POST.
                Assert.Equal("4", post.Headers["RT"]);
                Assert.Equal("NXA1BSA0031230A1F37b00", post.Headers["SN"]);

                // The second result is appended to the kept file, so the second POST carries both
                // nodes, first and then second.
                new Report().AddFPToResult(new Result("", "", "User behavior", "", "0", "second"));
                Assert.Equal(new[] { "first", "second" }, Root(service.WaitForRequest(2).Body).SelectNodes("Node").Cast<XmlNode>().Select(n => n.InnerText));
                Assert.True(File.Exists(UpdaterEnvironment.ReportLocalPath));
            }

            // The stand-in refuses a wrong digest with ALURC 1: the file stays.
            string alririo = Report.BuildStr_Alririo_V2(new string('0', 40), "NXA1BSA0031230A1F37b00", "1");
            string error;
            // The kept file is posted straight to the per-test server. An empty error shows the
            // exchange itself went through even though the report was refused.
            Report.PostResult(Url + "report", Report.BuildStr_UserAgent_V2("2.1"), alririo, "NXA1BSA0031230A1F37b00", UpdaterEnvironment.ReportLocalPath, out error);
            Assert.Equal("", error);
            // Once the server has stored the upload, the half-second pause gives the code time to
            // delete the file. The file is still there afterwards because the refusal kept it.
            Assert.True(Machine.WaitUntil(() => Directory.Exists(Server.ReportFolder) && Directory.GetFiles(Server.ReportFolder).Length == 1));
            Thread.Sleep(500);
            Assert.True(File.Exists(UpdaterEnvironment.ReportLocalPath));
        }

        [Fact]
        public void GetStrDigit_StaysWithinTheString()
        {
            string digit;
            // Index 2 is the last character of ABC. Index 3 is past the end, so the call returns
            // false with an empty string instead of throwing.
            Assert.True(new Report().GetStrDigit("ABC", 2, out digit));
            Assert.Equal("C", digit);
            Assert.False(new Report().GetStrDigit("ABC", 3, out digit));
            Assert.Equal("", digit);
        }

        [Fact]
        public void GetVersionString_PrefersThe32BitUninstallKey()
        {
            // With no uninstall key the version is empty. The 64-bit key is used when it is alone,
            // and the WOW6432Node key wins once both exist.
            Assert.Equal("", Report.GetVersionString());
            Machine.SetValue(UninstallKey.Replace(@"WOW6432NODE\", ""), "DisplayVersion", "2.0.1000");
            Assert.Equal("2.0.1000", Report.GetVersionString());
            Machine.SetValue(UninstallKey, "DisplayVersion", "2.1.3011");
            Assert.Equal("2.1.3011", Report.GetVersionString());
        }
    }

    /// <summary>A DSA key of the test's own, its public key where the Launcher reads it.</summary>
    public abstract class SignedPackageTest : LiveUpdateTest
    {
        /// <summary>
        /// A 1024-bit key generated for each test. Only its public part leaves the test.
        /// </summary>
        private readonly DSACryptoServiceProvider _key = new DSACryptoServiceProvider(1024);

        protected SignedPackageTest()
        {
            // ToXmlString(false) exports only the public parameters, enough to verify but not to
            // sign.
            File.WriteAllText(UpdaterEnvironment.PublickeyLocalPath, _key.ToXmlString(false));
        }

        /// <summary>Writes a shell program that exits with the code.</summary>
        protected static string WriteProgram(string path, int exitCode)
        {
            // Programs are shell scripts marked executable with chmod. The test chooses their exit
            // code.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\nexit " + exitCode + "\n");
            CommUtils.RunProcess("chmod", "+x \"" + path + "\"");
            return path;
        }

        /// <summary>Signs the files as VerifyFolderDSA checks them.</summary>
        protected string Sign(string[] files)
        {
            // A sorted copy leaves the caller's array in its order, while the hashes follow path
            // order.
            string[] sorted = (string[])files.Clone();
            Array.Sort(sorted);
            List<byte> hashes = new List<byte>();
            // fpex.xml holds the signature in its Pattern, so it is left out of what is signed.
            foreach (string file in sorted.Where(f => !f.Contains("fpex.xml")))
                hashes.AddRange(RIPEMD160.Create().ComputeHash(File.ReadAllBytes(file)));
            // DSACryptoServiceProvider signs a 20-byte SHA-1 hash, here the hash of the
            // concatenation.
            byte[] signature = _key.CreateSignature(SHA1.Create().ComputeHash(hashes.ToArray()));
            // The signature bytes are reversed before Base64 encoding, matching how the verifier
            // reads them.
            Array.Reverse(signature);
            return Convert.ToBase64String(signature);
        }
    }

    public class LauncherTests : SignedPackageTest
    {
        [Fact]
        public void Launch_StartsASignedProgram_AndReportsItsExitCode()
        {
            string folder = Machine.NewFolder();
            string program = WriteProgram(Path.Combine(folder, "setup.sh"), 5);
            File.WriteAllText(Path.Combine(folder, "data.bin"), "payload");
            string[] files = { program, Path.Combine(folder, "data.bin") };
            LaunchCompletedEventArgs result = null;
            ManualResetEventSlim completed = new ManualResetEventSlim();
            Launcher launcher = new Launcher();
            launcher.LaunchCompleted += e => { result = e; completed.Set(); };

            // Launch returns INVOKESUCCEEDED once the program has started. The later event reports
            // EXITSUCCEEDED with exit code 5, meaning the process ended, not that it returned
            // zero.
            Assert.Equal(LaunchCompletedEventArgs.LaunchErrorCode.INVOKESUCCEEDED, launcher.Launch(program, files, Sign(files)));
            Assert.True(completed.Wait(10000));
            Assert.Equal(LaunchCompletedEventArgs.LaunchErrorCode.EXITSUCCEEDED, result.GetErrorCode());
            Assert.Equal(5, result.GetExitCode());
            Assert.Equal(program, result.GetProcessPath());
        }

        [Fact]
        public void Launch_RefusesAMissingProgram_OneOutsideTheList_AndABadSignature()
        {
            string folder = Machine.NewFolder();
            string[] files = { WriteProgram(Path.Combine(folder, "setup.sh"), 0) };
            // A program path missing from disk is refused, and the whole package folder is
            // deleted.
            Assert.Equal(LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED, new Launcher().Launch(Path.Combine(folder, "missing.sh"), files, Sign(files)));
            Assert.False(Directory.Exists(folder));

            folder = Machine.NewFolder();
            files = new[] { WriteProgram(Path.Combine(folder, "setup.sh"), 0) };
            string other = WriteProgram(Path.Combine(folder, "other.sh"), 0);
            // other.sh exists but is not in the signed list, so it is refused.
            Assert.Equal(LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED, new Launcher().Launch(other, files, Sign(files)));

            folder = Machine.NewFolder();
            files = new[] { WriteProgram(Path.Combine(folder, "setup.sh"), 0) };
            string cypher = Sign(files);
            // Rewriting setup.sh after signing changes its hash, so the signature no longer
            // matches.
            WriteProgram(files[0], 1);
            Assert.Equal(LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED, new Launcher().Launch(files[0], files, cypher));
            Assert.False(Directory.Exists(folder));
        }
    }

    public class SelfUpgradeJobTests : SignedPackageTest
    {
        private void WriteFpex(string cypher, string version)
        {
            File.WriteAllText(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml"),
                "<FixpackExtension><Validation><Pattern>" + cypher + "</Pattern><Files><File>FpInstall.bat</File></Files></Validation>" +
                "<SelfUpgrade><VERSION>" + version + "</VERSION></SelfUpgrade></FixpackExtension>");
        }

        [Fact]
        public void IsNeedSelfUpgrade_OnlyForAVersionAboveTheInstalledOne()
        {
            // The installed version is 2.1.3011. Without fpex.xml, no upgrade is needed.
            Machine.SetValue(UninstallKey, "DisplayVersion", "2.1.3011");
            Directory.CreateDirectory(UpdaterEnvironment.SelfUpgradeDirPath);
            Assert.False(new SelfUpgradeJob().IsNeedSelfUpgrade());

            // DwordVersion packs major into the top byte, minor into the next byte and build into
            // the low 16 bits: 2.1.3011 becomes 0x02010BC3, or 33622979.
            uint installed = (2u << 24) | (1u << 16) | 3011u;
            Assert.Equal(installed, UpdaterEnvironment.DwordVersion);
            // An equal VERSION is not enough and one above is. A VERSION that is not a number
            // counts as no upgrade.
            WriteFpex("", installed.ToString());
            Assert.False(new SelfUpgradeJob().IsNeedSelfUpgrade());
            WriteFpex("", (installed + 1).ToString());
            Assert.True(new SelfUpgradeJob().IsNeedSelfUpgrade());
            WriteFpex("", "not a number");
            Assert.False(new SelfUpgradeJob().IsNeedSelfUpgrade());
        }

        [Fact]
        public void StartInstall_LaunchesFpInstallBat_OnlyWhenItIsSigned()
        {
            // FpInstall.bat is the only file listed and signed.
            string script = WriteProgram(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "FpInstall.bat"), 0);
            WriteFpex(Sign(new[] { script }), "1");
            Assert.True(new SelfUpgradeJob().StartInstall());

            // A Pattern that doesn't match the files makes StartInstall fail and removes the
            // self-upgrade folder.
            WriteFpex("AAAA", "1");
            Assert.False(new SelfUpgradeJob().StartInstall());
            Assert.False(Directory.Exists(UpdaterEnvironment.SelfUpgradeDirPath));
        }
    }
}
