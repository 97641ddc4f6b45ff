/*
 * Tests for the utility classes, each run against a controlled machine: the Machine helper resets
 * the registry and sets app settings and marker files, and a LocalHttpServer answers the web
 * requests that are routed to it through WebRequest.DefaultWebProxy. Test classes that change
 * shared state put it back in Dispose. That state includes the CheckEnvironment singleton,
 * Config's static lists, the default proxy, the log path and the thread cultures. Each fact sets
 * its inputs, calls the code under test and asserts on results, saved files or the requests the
 * server saw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.Plugin.ACCPlugin;
using LogDebug;
using Xunit;

namespace Alririo.CareCenter.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each fact, so the constructor gives every test an empty
    /// registry, no ProductType setting and no env.dat marker.
    /// </summary>
    public class CheckEnvironmentTests : IDisposable
    {
        public CheckEnvironmentTests()
        {
            Machine.ResetRegistry();
            Machine.SetAppSetting("ProductType", null);
            Machine.SetMarker("env.dat", false);
        }

        public void Dispose()
        {
            Machine.SetMarker("env.dat", false);
            Machine.SetAppSetting("ProductType", null);
            // Clears the private static singleton field by reflection, so the next
            // CheckEnvironment.Instance is built again from whatever the next test sets up rather
            // than from a value cached here.
            Machine.SetStatic(typeof(CheckEnvironment), "_pCheckEnvironment", null);
        }

        [Fact]
        public void CheckBrand_ReadsWow6432NodeThenNativeKey_AndNormalizesTheMaker()
        {
            // Both views hold a Brand and the 32-bit view's value wins; an upper-case maker with a
            // company suffix is expected back in its canonical spelling.
            Machine.SetValue(@"SOFTWARE\Wow6432Node\OEM\Metadata", "Brand", "GATEWAY Inc.");
            Machine.SetValue(@"SOFTWARE\OEM\Metadata", "Brand", "Founder");
            Assert.Equal("Gateway", new CheckEnvironment().CheckBrand());

            // The 32-bit view has the key but no Brand: the native key answers.
            Machine.ResetRegistry();
            // The 32-bit key exists, but only with a Type value, so the brand has to come from the
            // native key.
            Machine.SetValue(@"SOFTWARE\Wow6432Node\OEM\Metadata", "Type", "Notebook");
            Machine.SetValue(@"SOFTWARE\OEM\Metadata", "Brand", "Packard Bell BV");
            Assert.Equal("Packard Bell", new CheckEnvironment().CheckBrand());

            // Some makers are expected in lower case, and an unrecognised maker gets the same
            // default answer as the vendor's own brand.
            Machine.SetValue(@"SOFTWARE\OEM\Metadata", "Brand", "Founder Technology");
            Assert.Equal("founder", new CheckEnvironment().CheckBrand());
            Machine.SetValue(@"SOFTWARE\OEM\Metadata", "Brand", "Alririo Inc.");
            Assert.Equal("alririo", new CheckEnvironment().CheckBrand());
            Machine.SetValue(@"SOFTWARE\OEM\Metadata", "Brand", "Contoso");
            Assert.Equal("alririo", new CheckEnvironment().CheckBrand());

            // No 32-bit key at all: the native key still answers.
            Machine.ResetRegistry();
            Machine.SetValue(@"SOFTWARE\OEM\Metadata", "Brand", "Gateway Computers");
            Assert.Equal("Gateway", new CheckEnvironment().CheckBrand());
        }

        [Fact]
        public void CheckBrand_IsWorkedOutOncePerInstance()
        {
            // Shows caching: the registry changes after the first call, yet the same instance
            // keeps answering with the brand it worked out first.
            Machine.SetValue(@"SOFTWARE\Wow6432Node\OEM\Metadata", "Brand", "Gateway");
            CheckEnvironment env = new CheckEnvironment();
            Assert.Equal("Gateway", env.CheckBrand());
            Machine.SetValue(@"SOFTWARE\Wow6432Node\OEM\Metadata", "Brand", "Founder");
            Assert.Equal("Gateway", env.CheckBrand());
        }

        [Fact]
        public void CheckModelType_FollowsRegistryModel_ThenProductType_AndEnvDatFlipsIt()
        {
            // The registry Model outranks ProductType: the registry says commercial and the
            // setting says consumer, and the answer is commercial.
            Machine.SetValue(@"SOFTWARE\OEM\CareCenter", "Model", "Commercial");
            Machine.SetAppSetting("ProductType", "consumer");
            Assert.Equal(ModelType.ModelTypeCommercial, new CheckEnvironment().CheckModelType());

            Machine.SetValue(@"SOFTWARE\OEM\CareCenter", "Model", "Consumer");
            Assert.Equal("ModelTypeConsumer", new CheckEnvironment().CheckModelTypeStr());

            Machine.ResetRegistry();
            // With no registry Model, ProductType decides, and its case does not matter
            // ("Commercial" here, "commercial" in the next test).
            Machine.SetAppSetting("ProductType", "Commercial");
            Assert.Equal(ModelType.ModelTypeCommercial, new CheckEnvironment().CheckModelType());
            Assert.Equal("ModelTypeCommercial", new CheckEnvironment().CheckModelTypeStr());

            // The env.dat marker inverts the result: the same commercial setting now yields
            // consumer, both as the enum and as the string.
            Machine.SetMarker("env.dat", true);
            Assert.Equal(ModelType.ModelTypeConsumer, new CheckEnvironment().CheckModelType());
            Assert.Equal("ModelTypeConsumer", new CheckEnvironment().CheckModelTypeStr());
        }

        [Fact]
        public void CheckModelType_MissingKeyIsCreated_AndTheResultIsCached()
        {
            // No CareCenter key exists here. The call is expected to create it, and the later
            // registry change must not alter the instance's cached answer.
            Machine.SetAppSetting("ProductType", "commercial");
            CheckEnvironment env = new CheckEnvironment();
            Assert.Equal(ModelType.ModelTypeCommercial, env.CheckModelType());
            Assert.NotNull(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\CareCenter"));

            Machine.SetValue(@"SOFTWARE\OEM\CareCenter", "Model", "Consumer");
            Assert.Equal(ModelType.ModelTypeCommercial, env.CheckModelType());
            Assert.Equal("ModelTypeCommercial", env.CheckModelTypeStr());
        }

        [Fact]
        public void EnvironmentHelper_GivesInstallPathAndBrandName_ForCommercialAndConsumer()
        {
            // EnvironmentHelper gets brand and model through the CheckEnvironment singleton, so
            // the singleton is cleared after the registry changes, before each helper is built.
            // Commercial installs end in ControlCenter and consumer installs in Care Center, each
            // under the brand's folder.
            Machine.SetValue(@"SOFTWARE\Wow6432Node\OEM\Metadata", "Brand", "Gateway");
            Machine.SetValue(@"SOFTWARE\OEM\CareCenter", "Model", "commercial");
            Machine.SetStatic(typeof(CheckEnvironment), "_pCheckEnvironment", null);
            EnvironmentHelper helper = new EnvironmentHelper();
            Assert.EndsWith(@"Gateway\ControlCenter\", helper.GetInstallPath());
            Assert.Equal("Gateway", helper.GetCurrentBrandName());

            Machine.SetValue(@"SOFTWARE\Wow6432Node\OEM\Metadata", "Brand", "Packard Bell");
            Machine.SetValue(@"SOFTWARE\OEM\CareCenter", "Model", "consumer");
            Machine.SetStatic(typeof(CheckEnvironment), "_pCheckEnvironment", null);
            helper = new EnvironmentHelper();
            Assert.EndsWith(@"Packard Bell\Care Center\", helper.GetInstallPath());
            Assert.Equal("Packard Bell", helper.GetCurrentBrandName());
        }

        [Fact]
        public void GetAppVersion_ReadsTheUninstallKeyOfTheModelType()
        {
            // Two Uninstall keys are set up: the consumer product's in the 32-bit view and the
            // commercial product's in the native view. The model type picks which one is read.
            Machine.SetValue(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{1AF41E84-3408-499A-8C93-8891F0612719}", "DisplayVersion", "4.00.3011");
            Machine.SetValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{557DCAFF-968C-4681-856C-474C486B0F25}", "DisplayVersion", "2.00.3004");

            Machine.SetValue(@"SOFTWARE\OEM\CareCenter", "Model", "consumer");
            Machine.SetStatic(typeof(CheckEnvironment), "_pCheckEnvironment", null);
            Assert.Equal("4.00.3011", CheckEnvironment.Instance.GetAppVersion());

            Machine.SetValue(@"SOFTWARE\OEM\CareCenter", "Model", "commercial");
            Machine.SetStatic(typeof(CheckEnvironment), "_pCheckEnvironment", null);
            Assert.Equal("2.00.3004", CheckEnvironment.Instance.GetAppVersion());

            // The singleton cached for commercial is not cleared here. Its empty answer once the
            // keys are gone shows that the version is read again on each call, and that "" stands
            // for no key.
            Machine.ResetRegistry();
            Assert.Equal("", CheckEnvironment.Instance.GetAppVersion());
        }

        [Fact]
        public void CheckUninstallRegistryKeyExist_LooksInBothViews()
        {
            // {A} exists only in the native view and {B} only in the 32-bit view. Both must be
            // found, and {C}, present in neither, must not.
            Machine.SetValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{A}", "DisplayVersion", "1");
            Machine.SetValue(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{B}", "DisplayVersion", "1");
            Assert.True(CommUtils.CheckUninstallRegistryKeyExist("{A}"));
            Assert.True(CommUtils.CheckUninstallRegistryKeyExist("{B}"));
            Assert.False(CommUtils.CheckUninstallRegistryKeyExist("{C}"));
        }

        [Fact]
        public void IsArbic_FollowsTheUICulture_OrTheFormattingCultureWithMUIenvDat()
        {
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture, culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // An Arabic UI culture makes IsArbic true. With the MUIenv.dat marker present it
                // follows the formatting culture instead, which is en-US here, so the answer
                // becomes false.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("ar-SA");
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Assert.True(new CheckEnvironment().IsArbic());
                Machine.SetMarker("MUIenv.dat", true);
                Assert.False(new CheckEnvironment().IsArbic());
                Machine.SetMarker("MUIenv.dat", false);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                Assert.False(new CheckEnvironment().IsArbic());
            }
            finally
            {
                // Restores the marker and both cultures even when an assert fails, so later tests
                // on this thread do not inherit them.
                Machine.SetMarker("MUIenv.dat", false);
                Thread.CurrentThread.CurrentUICulture = ui;
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }

    /// <summary>
    /// Config's lists are static and shared by every caller, so they are emptied before and after
    /// each test. The default proxy is saved on construction and put back in Dispose.
    /// </summary>
    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// The first WebLink is padded with spaces, and the download test expects it trimmed in the
        /// parsed list.
        /// </summary>
        private const string CONFIG = "<AlririoCareCenter><NetworkPing><WebLink> http://a.example </WebLink><WebLink>http://b.example</WebLink></NetworkPing>" +
            "<GeneralUpdate><SupportModel>Aspire 5</SupportModel></GeneralUpdate></AlririoCareCenter>";
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

        public ConfigTests()
        {
            Config._lstIPConfigList.Clear();
            Config._lstModelList.Clear();
            // The installed program's folder. On Mono the install path is relative (there is no
            // Program Files folder) and Mono maps the backslashes of a relative path when it opens
            // the file but not in File.Exists: the Windows name is linked to the mapped file.
            string folder = EnvironmentHelper._Instance.GetInstallPath();
            Directory.CreateDirectory(folder.Replace('\\', '/'));
            // The check uses the backslashed name that the code under test will look for. When
            // that name is absent, a link from it to the slash path is made, so the later
            // File.Exists on the saved config succeeds.
            if (!File.Exists(folder + "ACC_Config.xml"))
                CommUtils.RunProcess("ln", "-sf \"" + folder.Replace('\\', '/') + "ACC_Config.xml\" \"" + folder + "ACC_Config.xml\"");
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _proxy;
            Config._lstIPConfigList.Clear();
            Config._lstModelList.Clear();
        }

        [Fact]
        public void GetConfig_DownloadsSavesAndServesTheLists_ThenTheCache()
        {
            // The server answers every request with CONFIG. Because it is the proxy, it also
            // receives requests made to the real config address.
            using (LocalHttpServer server = new LocalHttpServer(r => HttpAnswer.Text(CONFIG)))
            {
                WebRequest.DefaultWebProxy = new WebProxy(server.Url);
                List<string> list = null;
                // The first call has to download the config, save ACC_Config.xml in the install
                // folder and fill the requested list.
                Config.GetConfig(Config.Config_Type.NetworkList, ref list);
                Assert.Equal(new[] { "http://a.example", "http://b.example" }, list);
                // A request sent through a proxy carries the absolute URL, so Target is the full
                // address the code asked for.
                Assert.Equal("http://go.vendor.example/?id=18028", server.WaitForRequest().Target);
                Assert.True(File.Exists(Path.Combine(EnvironmentHelper._Instance.GetInstallPath(), "ACC_Config.xml")));

                // A second list type is served without a new download: the server still holds
                // exactly one request.
                Config.GetConfig(Config.Config_Type.GeneralUpdateModel, ref list);
                Assert.Equal(new[] { "Aspire 5" }, list);
                Assert.Single(server.Requests);
            }
        }

        [Fact]
        public void ConfigXMLParse_OfAMalformedFile_LogsAndKeepsTheLists()
        {
            string folder = Machine.NewFolder();
            Log.SetLogPath(folder);
            // A level of 1 is already enough for the parse error to reach the log file.
            Log.SetLogLevel(1);
            Config._lstIPConfigList.Add("http://kept.example");
            string file = Path.Combine(folder, "bad.xml");
            // The XML is cut off after an open element, which makes the parse fail partway
            // through.
            File.WriteAllText(file, "<AlririoCareCenter><NetworkPing>");

            Config.ConfigXMLParse(file, Config.Config_Type.NetworkList);

            // The failed parse must leave the list exactly as it was, keeping the entry that was
            // added before.
            Assert.Equal(new[] { "http://kept.example" }, Config._lstIPConfigList);
            Assert.Contains("Config XML format Error", File.ReadAllText(Directory.GetFiles(folder, "*.log").Single()));
            // Unsets the log path so later logging does not write into this test's folder.
            Log.SetLogPath(null);
        }
    }

    public class AnalyticsTests : IDisposable
    {
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _proxy;
        }

        [Fact]
        public void Send_IssuesOneGet_WhoseHostAndAccountFollowThePluginType()
        {
            using (LocalHttpServer server = new LocalHttpServer(r => HttpAnswer.Text("GIF")))
            {
                // Every analytics GET goes to the local server through the proxy, so the test can
                // read the full tracking URL that was built.
                WebRequest.DefaultWebProxy = new WebProxy(server.Url);
                var expected = new[]
                {
                    Tuple.Create(PluginType.ACCUpdate, "www.update-site"),
                    Tuple.Create(PluginType.ACCHealthCheck, "www.checkup-site"),
                    Tuple.Create(PluginType.ACCPerformanceTuneUp, "www.tuneup-site"),
                    Tuple.Create(PluginType.ACCSysinfo, "www.analytics-site"),
                    Tuple.Create(PluginType.ACCInit, "www.analytics-site"),
                };
                // Each iteration sends with a different plugin type. WaitForRequest is given the
                // running count (i + 1) because the server keeps the requests from earlier
                // iterations.
                for (int i = 0; i < expected.Length; i++)
                {
                    Analytics analytics = new Analytics();
                    analytics.Send("Update", "Check_Now", "Consumer", 5, expected[i].Item1, false);
                    string url = server.WaitForRequest(i + 1).Target;
                    string hash = analytics.domainhash();

                    Assert.StartsWith("http://www.google-analytics.com/__utm.gif?utmwv=5.2.9&utms=1&utmn=", url);
                    // The host name depends on the plugin type. The pattern allows one digit from
                    // 1 to 5 after the type's prefix, so the number may vary from call to call.
                    Assert.Matches("&utmhn=" + expected[i].Item2.Replace(".", "\\.") + "[1-5]\\.example&", url);
                    Assert.Contains("&utmac=UA-XXXXXXXX-1&", url);
                    // The utme value is built from the category and action passed to Send, each
                    // wrapped in a numbered field.
                    Assert.Contains("&utme=8(5!Update)9(5!Check_Now)&", url);
                    // The same domain hash opens the utma, utmz and utmv cookie values. The utmv
                    // value ends with the model string that was passed in.
                    Assert.Contains("&utmcc=__utma=" + hash + ".", url);
                    Assert.Contains(";+__utmz=" + hash + ".", url);
                    Assert.Contains(";+__utmv=" + hash + ".Consumer;&utmu=q~", url);
                    Assert.NotEqual("0", hash);
                }
                // Five sends and five requests in total: each Send issues exactly one GET.
                Assert.Equal(expected.Length, server.Requests.Count);
            }
        }
    }

    public class FileDownloadTests
    {
        [Fact]
        public void Resume_DownloadsBothFiles_ReportingProgress_ThenTransferred()
        {
            // 5 KiB of repeating bytes. Added to the 5-byte "hello" file, this gives a job total
            // of 5120 + 5 = 5125 bytes.
            byte[] slow = Enumerable.Range(0, 5 * 1024).Select(i => (byte)i).ToArray();
            // Only slow.bin is answered with a pause, which lets progress events report a partial
            // transfer before the job ends.
            using (LocalHttpServer server = new LocalHttpServer(r => r.Target.EndsWith("slow.bin")
                ? new HttpAnswer { Body = slow, Pause = 500 } : HttpAnswer.Text("hello")))
            {
                string folder = Machine.NewFolder();
                FileDownload download = new FileDownload();
                download.InitFileDownload("tests-" + Guid.NewGuid());
                List<FileDownload.ProgressEventArgs> progress = new List<FileDownload.ProgressEventArgs>();
                ManualResetEventSlim transferred = new ManualResetEventSlim();
                download.OnJobTransferring += (s, e) => { lock (progress) progress.Add(e); };
                download.OnJobTransferred += (s, e) => transferred.Set();

                string id;
                // The folder without a trailing separator: the files still go into it.
                download.CreateDownload(new List<string> { server.Url + "files/a.txt", server.Url + "files/slow.bin" }, folder, out id);
                download.Resume(id);

                // Caps the wait for OnJobTransferred at 30 seconds, so a stalled job fails the
                // test instead of hanging it.
                Assert.True(transferred.Wait(30000));
                Assert.Equal("hello", File.ReadAllText(Path.Combine(folder, "a.txt")));
                Assert.Equal(slow, File.ReadAllBytes(Path.Combine(folder, "slow.bin")));
                // The local paths come back in the same order as the URLs.
                Assert.Equal(new[] { Path.Combine(folder, "a.txt"), Path.Combine(folder, "slow.bin") }, download.GetJobFilesLocalPath(id));
                lock (progress)
                {
                    Assert.NotEmpty(progress);
                    // Every progress event names this job's id.
                    Assert.All(progress, p => Assert.Equal(id, p.JodGUID));
                    // At least one event must report a middle value: more than 0 and less than
                    // 5125 bytes.
                    Assert.Contains(progress, p => p.TransferredBytes > 0 && p.TransferredBytes < (ulong)(slow.Length + 5));
                }
                // After completion the job has counted both files in full: 5120 + 5 = 5125.
                Assert.Equal((ulong)(slow.Length + 5), download.GetJobBytesTransferred(id));
            }
        }

        [Fact]
        public void AnUnreachableUrl_RaisesOnJobError_WithTheJobSuspended()
        {
            // The server is created only to get a free address and is then disposed, so the URL
            // points at a port that no longer answers.
            LocalHttpServer closed = new LocalHttpServer(r => HttpAnswer.Text(""));
            string url = closed.Url + "missing.bin";
            closed.Dispose();

            FileDownload download = new FileDownload();
            download.InitFileDownload("tests-" + Guid.NewGuid());
            SharpBits.Base.ErrorNotificationEventArgs error = null;
            ManualResetEventSlim raised = new ManualResetEventSlim();
            download.OnJobError += (s, e) => { error = e; raised.Set(); };
            string id;
            download.CreateDownload(new List<string> { url }, Machine.NewFolder() + "/", out id);
            download.Resume(id);

            // On the connection failure the job is expected to be suspended, and OnJobError must
            // carry that job, with the same id CreateDownload returned.
            Assert.True(raised.Wait(30000));
            Assert.Equal(id, error.Job.JobId.ToString());
            Assert.Equal(SharpBits.Base.JobState.Suspended, error.Job.State);
        }

        [Fact]
        public void StopAndCancel_ActOnTheJob_AndAnEmptyRequestMakesNone()
        {
            // 20 KiB sent with a pause keeps the job busy long enough to be stopped mid-transfer.
            byte[] slow = new byte[20 * 1024];
            using (LocalHttpServer server = new LocalHttpServer(r => new HttpAnswer { Body = slow, Pause = 300 }))
            {
                string folder = Machine.NewFolder();
                FileDownload download = new FileDownload();
                download.InitFileDownload("tests-" + Guid.NewGuid());
                string id;
                // An empty URL list creates no job and gives back a null id.
                download.CreateDownload(new List<string>(), folder + "/", out id);
                Assert.Null(id);

                download.CreateDownload(new List<string> { server.Url + "big.bin" }, folder + "/", out id);
                // Keeps the job object itself, so its state can still be read after Stop and
                // Cancel.
                SharpBits.Base.BitsJob job = download.m_lDownloaJobs.Single();
                download.Resume(id);
                // Waits until the request has arrived, so Stop acts on a job that is already
                // transferring.
                server.WaitForRequest();
                download.Stop(id);
                Assert.Equal(SharpBits.Base.JobState.Suspended, job.State);

                // Cancel must leave no file in the folder, and the single file of the job must not
                // be marked completed.
                download.Cancel(id);
                Assert.Equal(SharpBits.Base.JobState.Cancelled, job.State);
                Assert.Empty(Directory.GetFiles(folder));
                Assert.False(job.Files.Single().Progress.Completed);
            }
        }
    }

    public class CommUtilsTests
    {
        [Fact]
        public void RunProcess_ReturnsTheExitCode_AndHandsTheProcessToTheCallback()
        {
            System.Diagnostics.Process started = null;
            // The shell exits with 7. RunProcess returns that code and hands the started Process
            // to the callback, whose StartInfo still names "sh".
            int code = CommUtils.RunProcess("sh", "-c \"exit 7\"", callback: p => started = p);
            Assert.Equal(7, code);
            Assert.Equal("sh", started.StartInfo.FileName);
        }

        [Fact]
        public void ConvertPath_ReplacesItsTokens()
        {
            string appPath = Path.GetDirectoryName(typeof(CommUtils).Assembly.Location);
            // %RELATIVE_PATH% becomes ".", %APPLICATION_PATH% becomes the folder of the CommUtils
            // assembly, and extra tokens come from the dictionary passed in. A null path comes
            // back null.
            Assert.Equal(@".\Update\x.exe", CommUtils.ConvertPath(@"%RELATIVE_PATH%\Update\x.exe"));
            Assert.Equal(appPath + @"\y.dll", CommUtils.ConvertPath(@"%APPLICATION_PATH%\y.dll"));
            Assert.Equal(@"C:\OEM\z", CommUtils.ConvertPath(@"%OEM%\z", new Dictionary<string, string> { { "%OEM%", @"C:\OEM" } }));
            Assert.Null(CommUtils.ConvertPath(null));
        }
    }

    public class LogTests
    {
        [Fact]
        public void Log_WritesOnlyTheLevelsTheSetLevelAllows_AndNothingWithoutAPath()
        {
            string folder = Machine.NewFolder();
            // No path is set while this error is logged, so it must not appear anywhere. The
            // single file read at the end holds only the lines written after the path was set.
            Log.SetLogPath(null);
            Log.SetLogLevel(5);
            Log.e("before any path");

            Log.SetLogPath(folder);
            // Level 2 lets errors and warnings through, and drops the information, debug and trace
            // lines.
            Log.SetLogLevel(2);
            Log.e("an error", new InvalidOperationException("boom"));
            Log.w("a warning");
            Log.i("an information");
            Log.d("a debug line");
            Log.t("a trace");
            Log.SetLogPath(null);

            string[] lines = File.ReadAllLines(Directory.GetFiles(folder).Single());
            Assert.Equal(2, lines.Length);
            // A line is the timestamp, then the level letter, then the message, then the
            // exception's type and message, all separated by ", ".
            Assert.Matches(@"^\d{4}-\d\d-\d\d [\d:.]+, E, an error, System.InvalidOperationException: boom", lines[0]);
            // A call with no exception still writes the trailing separator, so the line ends in ",
            // ".
            Assert.Matches(@", W, a warning, $", lines[1]);
        }
    }
}
