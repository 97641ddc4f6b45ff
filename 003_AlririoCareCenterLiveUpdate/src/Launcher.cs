/*
 * Checks a downloaded file set against a DSA signature and, only if the check passes, runs one
 * executable from it as a hidden background process. Launch does the checks synchronously, stores
 * the process in the shared _p field and hands Worker to the thread pool, or to a dedicated thread
 * if the pool refuses. Worker starts the process and signals resetEvent, so that a caller waiting
 * in Launch can resume. It then waits for the process to exit and raises LaunchCompleted. A static
 * mutex makes the Workers of all Launcher instances in the process run one after another.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Threading;
using LogDebug;
using System.Security.Cryptography;

namespace Alririo.CareCenter.LiveUpdate
{
    /// <summary>
    /// In the shown code, Launch returns the INVOKE codes before the process runs, and Worker
    /// raises the EXIT codes after the process ends or fails to start.
    /// </summary>
    public class LaunchCompletedEventArgs : EventArgs
    {
        public enum LaunchErrorCode
        {
            INVOKESUCCEEDED = 0,
            INVOKEFAILED = 2,
            EXITSUCCEEDED = 3,
            EXITFAILED = 4
        }

        private LaunchErrorCode _enErrorCode;
        private string _strProcessPath;
        private int _iExitCode;
        private DateTime _exitTime;
        private string _strMsg;

        public LaunchCompletedEventArgs(LaunchErrorCode errorCode, string processPath, int exitCode, DateTime exitTime, string msg)
        {
            _enErrorCode = errorCode;
            _strProcessPath = processPath;
            _iExitCode = exitCode;
            _exitTime = exitTime;
            _strMsg = msg;
        }

        public LaunchErrorCode GetErrorCode()
        {
            return _enErrorCode;
        }

        public int GetExitCode()
        {
            return _iExitCode;
        }

        public string GetProcessPath()
        {
            return _strProcessPath;
        }

        public DateTime GetExitTime()
        {
            return _exitTime;
        }

        public string GetMessage()
        {
            return _strMsg;
        }


    }

    public class Launcher
    {
        private event LaunchCompletedHandler _launchCompleted;
        public event LaunchCompletedHandler LaunchCompleted
        {
            add { _launchCompleted += value; }
            remove { _launchCompleted -= value; }
        }
        /// <summary>
        /// Launch builds this process and Worker uses it on another thread; Worker closes it after
        /// raising the event.
        /// </summary>
        private Process _p;
        /// <summary>
        /// The mutex is static, so every Launcher shares it: a second Worker blocks in WaitOne
        /// until the first process exits and the mutex is released.
        /// </summary>
        private static Mutex jobMutex = new Mutex();
        /// <summary>
        /// It is created on the first Launch and reset on each later one. Worker sets it once the
        /// process has started or failed, which releases a Launch called with waitToFork.
        /// </summary>
        private ManualResetEventSlim resetEvent;

        /// <summary>
        /// Returns true only when cypher is a valid signature over the given files. Any exception,
        /// such as a missing file, bad Base64 or an unreadable key, is logged and returns false.
        /// </summary>
        public bool VerifyFolderDSA(string[] includedFiles, string cypher)
        {
            LogDebug.Log.t("LiveUpdater.Launcher::VerifyFolderDSA()");
            try
            {
                // Sorting fixes the order in which the per-file hashes are joined, so the same set
                // of paths always gives the same digest. The caller's array is sorted in place.
                Array.Sort(includedFiles);
                RIPEMD160 RIPEMD = RIPEMD160.Create();
                ArrayList byteArray = new ArrayList();
                for (int i = 0; i < includedFiles.Length; i++)
                {
                    // This is a substring match, so any path containing this text is left out of
                    // the digest.
                    if (!includedFiles[i].Contains("fpex.xml"))
                    {
                        FileStream fs = new FileStream(includedFiles[i], FileMode.Open, FileAccess.Read);
                        fs.Position = 0;
                        // Each file adds its 20-byte RIPEMD-160 hash, so three files give 60 bytes
                        // in msgData.
                        byte[] hashValue = RIPEMD.ComputeHash(fs);
                        for (int j = 0; j < hashValue.LongLength; j++)
                        {
                            byteArray.Add(hashValue[j]);
                        }
                        fs.Close();
                    }
                }

                byte[] msgData = (byte[])byteArray.ToArray(typeof(byte));
                SHA1 SHA1 = SHA1.Create();
                // The joined hashes are hashed again with SHA-1, giving the single 20-byte value
                // that the signature covers: 60 bytes in, 20 bytes out.
                byte[] msgHashData = SHA1.ComputeHash(msgData);

                // for Publickey
                int keySize = 1024;
                DSACryptoServiceProvider DSA = new DSACryptoServiceProvider(keySize);
                DSASignatureFormatter DSAFormatter = new DSASignatureFormatter(DSA);
                DSAFormatter.SetHashAlgorithm("SHA1");
                StreamReader publickeyReader = new StreamReader(new FileStream(UpdaterEnvironment.PublickeyLocalPath, FileMode.Open), System.Text.Encoding.ASCII);
                string publickey = publickeyReader.ReadToEnd();
                publickeyReader.Close();
                // Importing the key from the XML file replaces the key the constructor generated,
                // so verification uses only the key from that file.
                DSA.FromXmlString(publickey);

                byte[] msgForVerify = Convert.FromBase64String(cypher);
                // The decoded signature is reversed before verification, so the stored signature
                // must be in the opposite byte order to the one passed to VerifySignature.
                Array.Reverse(msgForVerify);

                return DSA.VerifySignature(msgHashData, msgForVerify);
            }
            catch (System.Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.Launcher::VerifyFolderDSA()", ex);
            }
            return false;
        }

        /// <summary>
        /// Returns INVOKESUCCEEDED once the process has been handed to a worker, not after it has
        /// run; the exit result arrives later through LaunchCompleted. With waitToFork set, the
        /// method also blocks until the process has started or failed to start.
        /// </summary>
        public LaunchCompletedEventArgs.LaunchErrorCode Launch(string executablePath, string[] includedFiles, string cypher, bool waitToFork = false)
        {
            LogDebug.Log.t("LiveUpdater.Launcher::Launch()");
            try
            {               
                if (resetEvent == null)
                {
                    resetEvent = new ManualResetEventSlim(false);
                }
                else
                {
                    resetEvent.Reset();
                }

                // For each of the three failed checks, the executable's whole folder is deleted
                // recursively. A failed delete is only logged, and INVOKEFAILED is returned either
                // way.
                if (!File.Exists(executablePath))
                {
                    try
                    {
                        Directory.Delete(Path.GetDirectoryName(executablePath), true);
                    }
                    catch (System.Exception ex)
                    {                       
                        LogDebug.Log.d("LiveUpdater.Launcher::Launch()", ex);
                    }

                    LogDebug.Log.d("LiveUpdater.Launcher::Launch(): " + executablePath + " doesn't exist.");
                    return LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED;
                }

                // This is an exact string match, so the executable must appear in includedFiles
                // spelled the same way and is therefore covered by the signature.
                if (!includedFiles.Contains(executablePath))
                {
                    try
                    {
                        Directory.Delete(Path.GetDirectoryName(executablePath), true);
                    }
                    catch (System.Exception ex)
                    {
                        LogDebug.Log.d("LiveUpdater.Launcher::Launch()", ex);
                    }

                    LogDebug.Log.d("LiveUpdater.Launcher::Launch(): " + executablePath + " is not contained in includedFiles.");
                    return LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED;
                }

                if (!VerifyFolderDSA(includedFiles, cypher))
                {
                    try
                    {
                        Directory.Delete(Path.GetDirectoryName(executablePath), true);
                    }
                    catch (System.Exception ex)
                    {
                        LogDebug.Log.d("LiveUpdater.Launcher::Launch()", ex);
                    }

                    LogDebug.Log.d("LiveUpdater.Launcher::Launch(): Verify failed");
                    return LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED;
                }

                string parameter = string.Empty;
                ProcessStartInfo info = new ProcessStartInfo(executablePath);
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.WorkingDirectory = Path.GetDirectoryName(executablePath);
                info.Arguments = parameter;
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                _p = new Process();
                _p.StartInfo = info;

                try
                {
                    // If the pool rejects the work item, a dedicated thread runs Worker instead;
                    // Launch returns INVOKEFAILED only if that also fails.
                    System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(Worker));
                }
                catch (NotSupportedException ex1)
                {
                    LogDebug.Log.d("LiveUpdater.Launcher::Launch()", ex1);
                    try
                    {
                        Thread launcherHandler = new Thread(new ParameterizedThreadStart(Worker));
                        launcherHandler.Start();
                    }
                    catch (System.Exception ex2)
                    {
                        LogDebug.Log.d("LiveUpdater.Launcher::Launch()", ex2);
                        return LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED;
                    }
                }
                if (waitToFork)
                {
                    resetEvent.Wait();
                }
            }
            catch (System.Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.Launcher::Launch()", ex);
                return LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED;
            }

            return LaunchCompletedEventArgs.LaunchErrorCode.INVOKESUCCEEDED;
        }

        /// <summary>
        /// Holds the static mutex for the whole life of the process, so the next queued launch
        /// starts only after this process exits. The process is closed and the mutex released after
        /// both the success path and the failure path.
        /// </summary>
        private void Worker(object obj)
        {
            LogDebug.Log.t("LiveUpdater.Launcher::Worker()");
            jobMutex.WaitOne();            
            LogDebug.Log.d("LiveUpdater.Launcher::Worker(): Process started.(" + _p.StartInfo.FileName + ")");
            try
            {
                _p.Start();
                // The event is set right after Start, so a waiting Launch returns as soon as the
                // process is running rather than when it exits.
                resetEvent.Set();
                _p.WaitForExit();
                if (_launchCompleted != null)
                {
                    _launchCompleted(new LaunchCompletedEventArgs(LaunchCompletedEventArgs.LaunchErrorCode.EXITSUCCEEDED, _p.StartInfo.FileName, _p.ExitCode, _p.ExitTime, ""));
                }
            }
            catch (System.Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.Launcher::Worker()", ex);
                resetEvent.Set();
                if (_launchCompleted != null)
                {
                    // On failure the event carries an empty path, exit code -1, the current time
                    // and the exception text.
                    _launchCompleted(new LaunchCompletedEventArgs(LaunchCompletedEventArgs.LaunchErrorCode.EXITFAILED, string.Empty, -1, DateTime.Now, ex.ToString()));
                }
            }
            LogDebug.Log.d("LiveUpdater.Launcher::Worker(): Process finished.(" + _p.StartInfo.FileName + ")");
            _p.Close();
            jobMutex.ReleaseMutex();
        }
    }
}
