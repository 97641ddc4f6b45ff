using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The code under test keeps its state in statics, the registry and fixed folders: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alririo.CareCenter.Tests
{
    /// <summary>One request as the local server saw it.</summary>
    public class HttpRequestSeen
    {
        public string Method;
        public string Target;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body;
    }

    /// <summary>What the local server answers; the body goes out in pieces when Pause is set.</summary>
    public class HttpAnswer
    {
        public int Status = 200;
        public byte[] Body = new byte[0];
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public int Pause;

        public static HttpAnswer Text(string text)
        {
            return new HttpAnswer { Body = Encoding.UTF8.GetBytes(text) };
        }
    }

    /// <summary>
    /// A small HTTP/1.1 server on 127.0.0.1. It also serves as a proxy: the target of a request
    /// sent through it is the absolute URL.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<HttpRequestSeen, HttpAnswer> _handler;
        public readonly List<HttpRequestSeen> Requests = new List<HttpRequestSeen>();

        public LocalHttpServer(Func<HttpRequestSeen, HttpAnswer> handler)
        {
            _handler = handler;
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>Waits until the server has seen the given number of requests.</summary>
        public HttpRequestSeen WaitForRequest(int count = 1)
        {
            for (int i = 0; i < 200; i++)
            {
                lock (Requests)
                {
                    if (Requests.Count >= count)
                        return Requests[count - 1];
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("no request reached the local server");
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    HttpRequestSeen request = new HttpRequestSeen();
                    string[] first = ReadLine(stream).Split(' ');
                    request.Method = first[0];
                    request.Target = first[1];
                    string line;
                    while ((line = ReadLine(stream)).Length > 0)
                    {
                        int colon = line.IndexOf(':');
                        request.Headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
                    }
                    string length;
                    byte[] body = new byte[request.Headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
                    for (int read = 0; read < body.Length;)
                        read += stream.Read(body, read, body.Length - read);
                    request.Body = Encoding.UTF8.GetString(body);
                    lock (Requests)
                        Requests.Add(request);

                    HttpAnswer answer = _handler(request);
                    StringBuilder head = new StringBuilder();
                    head.Append("HTTP/1.1 " + answer.Status + " X\r\nContent-Length: " + answer.Body.Length + "\r\nConnection: close\r\n");
                    foreach (KeyValuePair<string, string> header in answer.Headers)
                        head.Append(header.Key + ": " + header.Value + "\r\n");
                    byte[] headBytes = Encoding.ASCII.GetBytes(head.Append("\r\n").ToString());
                    stream.Write(headBytes, 0, headBytes.Length);
                    int piece = answer.Pause > 0 ? 1024 : Math.Max(answer.Body.Length, 1);
                    for (int sent = 0; sent < answer.Body.Length; sent += piece)
                    {
                        stream.Write(answer.Body, sent, Math.Min(piece, answer.Body.Length - sent));
                        stream.Flush();
                        if (answer.Pause > 0)
                            Thread.Sleep(answer.Pause);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != '\n')
            {
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.ToString();
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }

    /// <summary>The machine state the code reads: registry, app settings, data folder, singletons.</summary>
    public static class Machine
    {
        public static readonly string DataFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "alririo", "CareCenter");

        /// <summary>Removes every key the tests write, so each test starts from a bare machine.</summary>
        public static void ResetRegistry()
        {
            // Mono's file registry now and then refuses the delete of keys written just before
            // ("marked for deletion"); it is tried again.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\OEM", false);
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node", false);
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", false);
                    return;
                }
                catch (IOException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static void SetValue(string key, string name, object value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
                k.SetValue(name, value);
        }

        /// <summary>
        /// Sets (or, with null, removes) an app setting of the running program's .config, which
        /// under the test host is a file of the tests' own output folder.
        /// </summary>
        public static void SetAppSetting(string name, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(name);
            if (value != null)
                config.AppSettings.Settings.Add(name, value);
            config.Save(ConfigurationSaveMode.Full);
            ConfigurationManager.RefreshSection("appSettings");
            // Mono keeps the file it loaded and ignores RefreshSection: drop its copy.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            FieldInfo loaded = system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance);
            if (loaded != null)
                loaded.SetValue(system, null);
        }

        /// <summary>Creates or removes a marker file of the CareCenter data folder (env.dat, MUIenv.dat).</summary>
        public static void SetMarker(string name, bool present)
        {
            Directory.CreateDirectory(DataFolder);
            string path = Path.Combine(DataFolder, name);
            if (present)
                File.WriteAllText(path, "");
            else
                File.Delete(path);
        }

        /// <summary>Sets a private static field of a type, e.g. to drop a cached singleton.</summary>
        public static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>Waits up to ten seconds for a condition.</summary>
        public static bool WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "carecenter-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
