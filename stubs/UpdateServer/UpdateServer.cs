// Stand-in for the vendor's LiveUpdate server and result-report web service, which are not on this
// machine. Started with a folder and a port (UpdateServer.exe FOLDER PORT), it listens on
// 127.0.0.1: a GET answers the folder's file of that path (the manifests); a POST is a result report:
// the body is saved under FOLDER/reports/, and the answer is 200 with header ALURC 0 when the
// User-Agent and Alririo digests, recomputed from the headers (SN and RT included), match and the
// Alririo header carries the body's SHA1, else 1.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Alririo.CareCenter.UpdateServer
{
    public class UpdateServer : IDisposable
    {
        private readonly string _folder;
        private readonly HttpListener _listener = new HttpListener();

        public UpdateServer(string folder, int port)
        {
            _folder = Path.GetFullPath(folder);
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public string ReportFolder
        {
            get { return Path.Combine(_folder, "reports"); }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: UpdateServer.exe FOLDER PORT");
                Environment.Exit(2);
            }
            UpdateServer server = new UpdateServer(args[0], int.Parse(args[1]));
            server.Start();
            Console.WriteLine("UpdateServer: serving {0} on http://127.0.0.1:{1}/", server._folder, args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                if (context.Request.HttpMethod == "POST")
                    AnswerReport(context);
                else
                    AnswerFile(context);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("UpdateServer: " + ex.Message);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        private void AnswerFile(HttpListenerContext context)
        {
            string path = Path.GetFullPath(Path.Combine(_folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
            if (!path.StartsWith(_folder) || !File.Exists(path))
            {
                context.Response.StatusCode = 404;
                return;
            }
            byte[] body = File.ReadAllBytes(path);
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private void AnswerReport(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.ASCII))
                body = reader.ReadToEnd();
            Directory.CreateDirectory(ReportFolder);
            File.WriteAllText(Path.Combine(ReportFolder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".xml"), body);

            string userAgent = context.Request.UserAgent ?? "";
            string alririo = context.Request.Headers["Alririo"] ?? "";
            string sn = context.Request.Headers["SN"] ?? "";
            string rt = context.Request.Headers["RT"] ?? "";
            // The User-Agent ends in the digest of what comes before it plus "*ALU"; the Alririo
            // header in the digest of what comes before it plus SN and RT. After its first
            // character come the 40 hex digits of the body's SHA1.
            bool good = EndsInDigest(userAgent, "*ALU") && EndsInDigest(alririo, sn + rt)
                && alririo.Length > 41 && alririo.Substring(1, 40) == Hex(body, 20);
            context.Response.StatusCode = 200;
            context.Response.AddHeader("ALURC", good ? "0" : "1");
        }

        /// <summary>True when the last 10 hex digits are the first 5 SHA1 bytes of the rest plus the suffix.</summary>
        private static bool EndsInDigest(string value, string suffix)
        {
            if (value.Length <= 10)
                return false;
            return value.EndsWith(Hex(value.Substring(0, value.Length - 10) + suffix, 5), StringComparison.Ordinal);
        }

        /// <summary>The first bytes of the SHA1 of the text's ASCII, in upper-case hex.</summary>
        private static string Hex(string text, int bytes)
        {
            byte[] digest;
            using (SHA1 sha1 = SHA1.Create())
                digest = sha1.ComputeHash(Encoding.ASCII.GetBytes(text));
            StringBuilder hex = new StringBuilder();
            for (int i = 0; i < bytes; i++)
                hex.Append(digest[i].ToString("X2"));
            return hex.ToString();
        }
    }
}
