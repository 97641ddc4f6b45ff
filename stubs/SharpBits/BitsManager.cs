// Stand-in for SharpBits.Base, the wrapper of the Windows Background Intelligent Transfer
// Service (BITS), which is not on this machine. It holds only the members FileDownload calls and
// really transfers: a resumed job downloads its files (http and file URLs) on a background thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SharpBits.Base
{
    public enum JobOwner { CurrentUser, AllUsers }

    public enum JobType { Download }

    public enum JobPriority { Foreground, High, Normal, Low }

    public enum JobState { Queued, Connecting, Transferring, Suspended, Error, TransientError, Transferred, Acknowledged, Cancelled }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(BitsJob job) { Job = job; }
        public BitsJob Job { get; private set; }
    }

    public class ErrorNotificationEventArgs : NotificationEventArgs
    {
        public ErrorNotificationEventArgs(BitsJob job, Exception error) : base(job) { Error = error; }
        /// <summary>What made the transfer fail.</summary>
        public Exception Error { get; private set; }
    }

    /// <summary>
    /// Creates jobs and raises their events. The jobs of this process live until they are
    /// completed or cancelled, whichever manager made them.
    /// </summary>
    public class BitsManager
    {
        private static readonly Dictionary<Guid, BitsJob> _jobs = new Dictionary<Guid, BitsJob>();

        public event EventHandler<NotificationEventArgs> OnJobTransferred;
        public event EventHandler<ErrorNotificationEventArgs> OnJobError;

        public BitsJob CreateJob(string displayName, JobType jobType)
        {
            BitsJob job = new BitsJob(this, displayName);
            lock (_jobs) { _jobs.Add(job.JobId, job); }
            return job;
        }

        /// <summary>The jobs of this process that are neither completed nor cancelled.</summary>
        public Dictionary<Guid, BitsJob> EnumJobs(JobOwner owner)
        {
            lock (_jobs) { return new Dictionary<Guid, BitsJob>(_jobs); }
        }

        public string GetErrorDescription(int errorCode)
        {
            return new Win32Exception(errorCode).Message;
        }

        internal static void Forget(BitsJob job)
        {
            lock (_jobs) { _jobs.Remove(job.JobId); }
        }

        internal void RaiseTransferred(BitsJob job)
        {
            OnJobTransferred?.Invoke(this, new NotificationEventArgs(job));
        }

        internal void RaiseError(BitsJob job, Exception error)
        {
            OnJobError?.Invoke(this, new ErrorNotificationEventArgs(job, error));
        }
    }
}
