/*
 * Loads LiveUpdateChecker.exe from the test output folder and reads its compiled WPF resources
 * without starting the application. It checks that the startup window, the style dictionary and
 * the English string dictionary are compiled in, and that the English dictionary carries the
 * notification texts.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using Xunit;

namespace Alririo.CareCenter.Tests
{
    /// <summary>WPF doesn't run under Mono: the checker is read, not started.</summary>
    public class LiveUpdateCheckerTests
    {
        [Fact]
        public void TheCheckerHoldsItsStartupPageAndTheDictionariesAppLoadResourceFallsBackTo()
        {
            Assembly checker = Assembly.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LiveUpdateChecker.exe"));
            Hashtable pages = new Hashtable();
            // WPF compiles each XAML file to BAML in the assembly's g.resources, under a
            // lower-cased path ending in .baml. Each entry is copied into a table keyed by that
            // path.
            using (ResourceReader reader = new ResourceReader(checker.GetManifestResourceStream("LiveUpdateChecker.g.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                    pages[entry.Key] = entry.Value;
            }

            // App.xaml's StartupUri "MainWindow.xaml", resolved at the application root
            Assert.Contains("mainwindow.baml", pages.Keys.Cast<string>());
            // pack://application:,,,/LiveUpdateChecker;component/Resource/Style/AlririoStyle_96.xaml and .../Resource/MUI/en.xaml
            Assert.Contains("resource/style/alririostyle_96.baml", pages.Keys.Cast<string>());
            // BAML is binary, but the key and text are searched for as UTF-8 within the raw bytes.
            Stream mui = (Stream)pages["resource/mui/en.baml"];
            byte[] baml = new byte[mui.Length];
            mui.Read(baml, 0, baml.Length);
            string text = Encoding.UTF8.GetString(baml);
            Assert.Contains("NotificationMessage", text);
            Assert.Contains("2 new updates", text);
        }
    }
}
