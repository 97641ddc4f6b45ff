// Part of the SharpBits.Base stand-in (see BitsManager.cs): a download job and its files.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Threading;

namespace SharpBits.Base
{
    public class BitsFileInfo
    {
        public BitsFileInfo(string remoteName, string localName)
        {
            RemoteName = remoteName;
            LocalName = localName;
        }
        public string RemoteName { get; private set; }
        public string LocalName { get; private set; }
    }

    public class JobProgress
    {
        internal JobProgress(ulong bytesTotal, ulong bytesTransferred)
        {
            BytesTotal = bytesTotal;
            BytesTransferred = bytesTransferred;
        }
        public ulong BytesTotal { get; private set; }
        public ulong BytesTransferred { get; private set; }
    }

    public class FileProgress : JobProgress
    {
        internal FileProgress(ulong bytesTotal, ulong bytesTransferred, bool completed) : base(bytesTotal, bytesTransferred)
        {
            Completed = completed;
        }
        public bool Completed { get; private set; }
    }

    public class BitsFile
    {
        internal BitsFile(BitsFileInfo info)
        {
            RemoteName = info.RemoteName;
            LocalName = info.LocalName;
            TemporaryName = info.LocalName + ".bits.tmp";
        }
        public string RemoteName { get; private set; }
        public string LocalName { get; private set; }
        internal string TemporaryName { get; private set; }
        internal ulong BytesTotal;
        internal ulong BytesTransferred;
        internal bool Completed;

        public FileProgress Progress
        {
            get { return new FileProgress(BytesTotal, BytesTransferred, Completed); }
        }
    }

    public class BitsJob
    {
        private readonly BitsManager _manager;
        private readonly List<BitsFile> _files = new List<BitsFile>();
        private readonly object _lock = new object();
        private Run _run;

        /// <summary>One transfer: the thread that runs it and the flag that stops it.</summary>
        private class Run
        {
            public volatile bool Stop;
            public Thread Thread;
        }

        internal BitsJob(BitsManager manager, string displayName)
        {
            _manager = manager;
            DisplayName = displayName;
            JobId = Guid.NewGuid();
            State = JobState.Suspended;
            Files = new List<BitsFile>();
        }

        public Guid JobId { get; private set; }
        public string DisplayName { get; private set; }
        /// <summary>
        /// Priority and MinimumRetryDelay are only stored in this stub. BITS orders jobs by
        /// priority and waits MinimumRetryDelay seconds before retrying after a transient error.
        /// Here any failure puts the job straight into Error, and JobState.TransientError is never
        /// set.
        /// </summary>
        public JobPriority Priority { get; set; }
        public uint MinimumRetryDelay { get; set; }
        public uint NoProgressTimeout { get; set; }
        public JobState State { get; private set; }

        /// <summary>The job's files as the last EnumFiles found them.</summary>
        public List<BitsFile> Files { get; private set; }

        public JobProgress Progress
        {
            get
            {
                ulong total = 0, transferred = 0;
                lock (_lock)
                {
                    foreach (BitsFile file in _files)
                    {
                        total += file.BytesTotal;
                        transferred += file.BytesTransferred;
                    }
                }
                return new JobProgress(total, transferred);
            }
        }

        public void AddFiles(Collection<BitsFileInfo> files)
        {
            lock (_lock)
            {
                foreach (BitsFileInfo info in files)
                    _files.Add(new BitsFile(info));
            }
            EnumFiles();
        }

        public void EnumFiles()
        {
            lock (_lock) { Files = new List<BitsFile>(_files); }
        }

        /// <summary>Starts or continues the transfer; a file left unfinished starts over.</summary>
        public void Resume()
        {
            lock (_lock)
            {
                if (State != JobState.Suspended && State != JobState.Error)
                    return;
                Run run = new Run();
                run.Thread = new Thread(() => Transfer(run)) { IsBackground = true };
                _run = run;
                State = JobState.Queued;
                run.Thread.Start();
            }
        }

        public void Suspend()
        {
            Run run;
            lock (_lock)
            {
                if (State == JobState.Transferred || State == JobState.Acknowledged || State == JobState.Cancelled)
                    return;
                run = StopRun();
                State = JobState.Suspended;
            }
            Join(run);
        }

        /// <summary>Stops the transfer and removes the temporary files.</summary>
        public void Cancel()
        {
            Run run;
            lock (_lock)
            {
                run = StopRun();
                State = JobState.Cancelled;
            }
            Join(run);
            lock (_lock)
            {
                foreach (BitsFile file in _files)
                {
                    if (File.Exists(file.TemporaryName))
                        File.Delete(file.TemporaryName);
                }
            }
            BitsManager.Forget(this);
        }

        /// <summary>Moves the transferred files to their local names.</summary>
        public void Complete()
        {
            lock (_lock)
            {
                foreach (BitsFile file in _files)
                {
                    if (File.Exists(file.LocalName))
                        File.Delete(file.LocalName);
                    File.Move(file.TemporaryName, file.LocalName);
                }
                State = JobState.Acknowledged;
            }
            BitsManager.Forget(this);
        }

        private Run StopRun()
        {
            Run run = _run;
            _run = null;
            if (run != null)
                run.Stop = true;
            return run;
        }

        private static void Join(Run run)
        {
            if (run != null && run.Thread != Thread.CurrentThread)
                run.Thread.Join();
        }

        /// <summary>Sets the state unless the run was stopped meanwhile.</summary>
        private bool SetState(Run run, JobState state)
        {
            lock (_lock)
            {
                if (run.Stop)
                    return false;
                State = state;
                return true;
            }
        }

        private void Transfer(Run run)
        {
            try
            {
                List<BitsFile> files;
                lock (_lock) { files = new List<BitsFile>(_files); }
                foreach (BitsFile file in files)
                {
                    if (file.Completed)
                        continue;
                    if (!SetState(run, JobState.Connecting))
                        return;
                    Download(run, file);
                }
                // A job with no files reaches Transferred here, whereas BITS refuses to resume an
                // empty job with BG_E_EMPTY.
                if (SetState(run, JobState.Transferred))
                    _manager.RaiseTransferred(this);
            }
            catch (Exception ex)
            {
                if (SetState(run, JobState.Error))
                    _manager.RaiseError(this, ex);
            }
        }

        private void Download(Run run, BitsFile file)
        {
            file.BytesTransferred = 0;
            WebRequest request = WebRequest.Create(file.RemoteName);
            // NoProgressTimeout is taken as the seconds one request may wait, at least 1, so the
            // default 0 gives a 1000 ms timeout. In BITS it is how long a job may make no progress
            // before it goes into Error.
            request.Timeout = (int)Math.Max(NoProgressTimeout, 1) * 1000;
            using (WebResponse response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (FileStream output = new FileStream(file.TemporaryName, FileMode.Create, FileAccess.Write))
            {
                // Until the length is known, BytesTotal stays 0 in this stub, while BITS reports
                // BG_SIZE_UNKNOWN, the largest ulong.
                if (response.ContentLength >= 0)
                    file.BytesTotal = (ulong)response.ContentLength;
                SetState(run, JobState.Transferring);
                byte[] buffer = new byte[8192];
                int read;
                while (!run.Stop && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    file.BytesTransferred += (ulong)read;
                }
            }
            if (!run.Stop)
            {
                file.BytesTotal = file.BytesTransferred;
                file.Completed = true;
            }
        }
    }
}
