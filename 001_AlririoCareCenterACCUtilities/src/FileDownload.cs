/*
 * Downloads batches of URLs into local folders through Windows BITS (SharpBits), tagging every job
 * with one display name. InitFileDownload must run first: it creates the manager, hooks its
 * transferred and error events, adopts the current user's existing jobs that carry the same
 * display name, and starts a one-second progress timer. CreateDownload queues a job and hands back
 * its GUID string, which the resume, stop, cancel, byte-count and file-path methods use to find
 * the job in m_lDownloaJobs. Finished jobs are completed before OnJobTransferred is raised, failed
 * jobs are suspended before OnJobError is raised, and the timer thread reads the same job list to
 * raise OnJobTransferring.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.IO;
using LogDebug;

using SharpBits.Base;

namespace Alririo.CareCenter.ACCUtilities
{
    public class FileDownload
    {
        #region Member
        public string _strDisplayName { get; set; }
        /// <summary>
        /// Stays null until InitFileDownload runs, so CreateDownload and GetErrorInfo need that
        /// call first.
        /// </summary>
        private BitsManager _bitsManager = null;
        /// <summary>
        /// Read by the timer thread and replaced as a whole by InitFileDownload and
        /// RefreshDownloadJobs, so jobs added before a refresh are swapped for fresh BitsJob
        /// objects.
        /// </summary>
        public List<BitsJob> m_lDownloaJobs = new List<BitsJob>();
        public event EventHandler<NotificationEventArgs> OnJobTransferred;
        public event EventHandler<ErrorNotificationEventArgs> OnJobError;
        public event EventHandler<ProgressEventArgs> OnJobTransferring;
        public NotificationEventArgs NotificationEventArgs;
        public ErrorNotificationEventArgs ErrorNotificationEventArgs;
        private Timer _pProgressTimer = null;
        /// <summary>
        /// Built once per transferring job on each timer tick, holding job totals plus one
        /// FileProgressInfo per file.
        /// </summary>
        public class ProgressEventArgs : EventArgs
        {
            public string JodGUID { get; set; }
            public ulong TransferredBytes { get; set; }
            public ulong TotalBytes { get; set; }
            public List<FileProgressInfo> Files { get; set; }
        }
        public class FileProgressInfo
        {
            public string RemoteName { get; set; }
            public string LocalName { get; set; }
            public ulong TransferredBytes { get; set; }
            public ulong TotalBytes { get; set; }
            public bool Completed{get;set;}
        }
        #endregion
        #region Init
        /// <summary>
        /// The display name is the key that ties BITS jobs to this instance, both for jobs it
        /// creates and for the jobs it picks up again here.
        /// </summary>
        public void InitFileDownload(string strDisplayName)
        {
            _strDisplayName = strDisplayName;
            _bitsManager = new BitsManager();
            // Handlers are attached before the existing jobs are listed, so events for those jobs
            // are handled from the start.
            _bitsManager.OnJobTransferred += new EventHandler<NotificationEventArgs>(bitsManager_OnJobTransferred);
            _bitsManager.OnJobError += new EventHandler<ErrorNotificationEventArgs>(bitsManager_OnJobError);
            //Get the exisited job
            m_lDownloaJobs = _bitsManager.EnumJobs(JobOwner.CurrentUser).Values.ToList().FindAll(
               delegate(BitsJob bitsJob)
               {
                   return bitsJob.DisplayName.Equals(_strDisplayName);
               }
               );

            //tthread for jobprogress update
            _pProgressTimer = new Timer(new TimerCallback(JobProgressUpdate));

            // A due time of 0 and a period of 1000 fire the first callback at once and then one
            // every second. The field keeps the timer from being collected.
            _pProgressTimer.Change(0, 1000);
        }
        #endregion
        /// <summary>
        /// BITS Cancel removes each job and its partial files, but the jobs stay in the list.
        /// Unlike ResumeAllJob, an exception from one Cancel ends the loop and reaches the caller.
        /// </summary>
        public void Clear()
        {
            foreach (BitsJob bitsJob in m_lDownloaJobs)
            {
                bitsJob.Cancel();
            }
        }

        private void _bitsManager_OnJobModified(object sender, NotificationEventArgs e)
        {
            e.Job.EnumFiles();
            ulong Datatransfered = e.Job.Progress.BytesTransferred;

        }

        #region Public Function
        public void CreateDownload(List<string> lURLs, string strlocalFolderPath, out string strDownloadJobGUID)
        {
            // An empty URL list or an empty folder path creates no job, and the out GUID is null.
            if (lURLs.Count == 0 || strlocalFolderPath == string.Empty)
            {
                strDownloadJobGUID = null;
            }
            else
            {
                Collection<BitsFileInfo> colFiles = new Collection<BitsFileInfo>();

                foreach (string strURLPath in lURLs)
                {
                    Uri u = new Uri(strURLPath);
                    // The file goes into strlocalFolderPath, with or without a trailing separator.
                    // The file name comes from the last URL segment, so two URLs ending in the
                    // same name point to the same local file.
                    BitsFileInfo bitsFileInfo = new BitsFileInfo(strURLPath, Path.Combine(strlocalFolderPath, Path.GetFileName(u.LocalPath)));

                    colFiles.Add(bitsFileInfo);
                }

                // Created once every URL has been read, so a malformed one leaves no job behind.
                BitsJob bitsJob = _bitsManager.CreateJob(_strDisplayName, JobType.Download);
                bitsJob.AddFiles(colFiles);

                // BITS measures both values in seconds: a retry may come after one second, and a
                // job with no progress for six seconds goes into the error state.
                bitsJob.MinimumRetryDelay = 1;
                bitsJob.NoProgressTimeout = 6;
                // Foreground priority makes BITS transfer at once rather than only over idle
                // bandwidth.
                bitsJob.Priority = JobPriority.Foreground;
                // Tracking the job lets GetJob and the progress timer find it.
                m_lDownloaJobs.Add(bitsJob);

                // GetJob compares this exact string form with a case-sensitive Equals, so callers
                // must pass back the string unchanged.
                strDownloadJobGUID = bitsJob.JobId.ToString();
            }
        }
        public void Resume(string strDownloadJobGUID)
        {
            BitsJob bitsJob = GetJob(strDownloadJobGUID);
            bitsJob.Resume();
        }
        /// <summary>
        /// Suspend keeps the partial data, so Resume picks up where the transfer stopped; Cancel
        /// discards it.
        /// </summary>
        public void Stop(string strDownloadJobGUID)
        {
            BitsJob bitsJob = GetJob(strDownloadJobGUID);
            bitsJob.Suspend();
        }
        public void Cancel(string strDownloadJobGUID)
        {
            BitsJob bitsJob = GetJob(strDownloadJobGUID);
            bitsJob.Cancel();
        }
        /// <summary>
        /// Reads live BITS progress each time; nothing is cached here.
        /// </summary>
        public ulong GetJobBytesTransferred(string strDownloadJobGUID)
        {
            BitsJob bitsJob = GetJob(strDownloadJobGUID);
            return bitsJob.Progress.BytesTransferred;
        }
        public ulong GetJobBytesTotal(string strDownloadJobGUID)
        {
            BitsJob bitsJob = GetJob(strDownloadJobGUID);
            return bitsJob.Progress.BytesTotal;
        }
        #endregion
        #region Event Function
        /// <summary>
        /// Find returns null when no tracked job has that id, and the callers use the result
        /// without checking it.
        /// </summary>
        private BitsJob GetJob(string strDownloadJobGUID)
        {
            return m_lDownloaJobs.Find(
                delegate(BitsJob bitsJob)
                {
                    return bitsJob.JobId.ToString().Equals(strDownloadJobGUID);
                }
             );
        }

        /// <summary>
        /// Suspends the job before raising OnJobError, so the job stays paused until it is resumed.
        /// </summary>
        private void bitsManager_OnJobError(object sender, ErrorNotificationEventArgs e)
        {
            // Exceptions from Suspend or from subscribers are logged and not passed on to BITS.
            try
            {
                e.Job.Suspend();

                OnJobError?.Invoke(sender, e);
            }
            catch (Exception ex) { Log.e("ACCUtilities.FileDownload::bitsManager_OnJobError()", ex); }

        }

        private void bitsManager_OnJobTransferred(object sender, NotificationEventArgs e)
        {
            try
            {
                // Complete moves the downloaded files to their final local names and ends the job
                // in BITS; the job object stays in m_lDownloaJobs.
                e.Job.Complete();

                OnJobTransferred?.Invoke(sender, e);
            }
            catch (Exception ex) { Log.e("ACCUtilities.FileDownload::bitsManager_OnJobTransferred()", ex); }
        }
        #endregion

        #region Refresh Download job
        /// <summary>
        /// Takes its manager as a parameter rather than using _bitsManager, and uses the same
        /// display-name filter as InitFileDownload, so jobs made by any instance with that name are
        /// included.
        /// </summary>
        public void RefreshDownloadJobs(BitsManager bitsManager)
        {
            m_lDownloaJobs = bitsManager.EnumJobs(JobOwner.CurrentUser).Values.ToList().FindAll(
               delegate(BitsJob bitsJob)
               {
                   return bitsJob.DisplayName.Equals(_strDisplayName);
               }
               );
        }

        /// <summary>
        /// EnumFiles reloads bitsJob.Files, which is why every reader of Files calls this first.
        /// </summary>
        public void RefreshJobFilesInfo(BitsJob bitsJob)
        {
            bitsJob.EnumFiles();

        }
        #endregion
        #region Information
        public string GetErrorInfo(int iErrorCode)
        {
            return _bitsManager.GetErrorDescription(iErrorCode);
        }
        #endregion
        #region  Get Completed File
        /// <summary>
        /// Returns the local path of every file in the job, finished or not, in the order BITS
        /// lists them.
        /// </summary>
        public List<string> GetJobFilesLocalPath(string strDownloadJobGUID)
        {
            List<string> lstLocalFilesPath = new List<string>();
            BitsJob bitsJob = GetJob(strDownloadJobGUID);
            RefreshJobFilesInfo(bitsJob);
            foreach (BitsFile bitsFile in bitsJob.Files)
            {
                lstLocalFilesPath.Add(bitsFile.LocalName);
            }
            return lstLocalFilesPath;
        }
        #endregion

        #region Job Progress Thread
        /// <summary>
        /// Runs on a thread-pool thread every second. It walks a copy of m_lDownloaJobs, so a
        /// concurrent CreateDownload or refresh doesn't break the walk.
        /// </summary>
        private void JobProgressUpdate(object sender)
        {
            // An exception on one job ends this tick for the remaining jobs; the next tick, a
            // second later, starts over.
            try
            {
                foreach (BitsJob bitsJob in m_lDownloaJobs.ToArray())
                {
                    // Only jobs that are transferring are reported, so queued, suspended, errored
                    // or finished jobs raise no progress event.
                    if (bitsJob.State == JobState.Transferring)
                    {
                        ProgressEventArgs e = new ProgressEventArgs();
                        RefreshJobFilesInfo(bitsJob);
                        e.JodGUID = bitsJob.JobId.ToString();
                        e.TotalBytes = bitsJob.Progress.BytesTotal;
                        e.TransferredBytes = bitsJob.Progress.BytesTransferred;
                        List<FileProgressInfo> lsFileProgressInfo = new List<FileProgressInfo>();
                        foreach (BitsFile bitsFile in bitsJob.Files)
                        {
                            FileProgressInfo fileProgressInfo = new FileProgressInfo();
                            fileProgressInfo.LocalName = bitsFile.LocalName;
                            fileProgressInfo.RemoteName = bitsFile.RemoteName;
                            fileProgressInfo.TotalBytes = bitsFile.Progress.BytesTotal;
                            fileProgressInfo.TransferredBytes = bitsFile.Progress.BytesTransferred;
                            fileProgressInfo.Completed = bitsFile.Progress.Completed;
                            lsFileProgressInfo.Add(fileProgressInfo);
                        }
                        e.Files = lsFileProgressInfo;
                        // Unlike the other two events, the sender here is this instance, and
                        // handlers run on the timer's thread-pool thread.
                        OnJobTransferring?.Invoke(this, e);
                    }
                }
            }
            catch (Exception ex) { Log.e("ACCUtilities.FileDownload::JobProgressUpdate()", ex); }
        }
        #endregion

        public void ResumeAllJob()
        {
            // Suspend followed by Resume restarts each job. A failure on one job is logged and
            // the loop goes on with the rest.
            foreach (BitsJob bitsJob in m_lDownloaJobs)
            {
                try
                {
                    bitsJob.Suspend();
                    bitsJob.Resume();
                }
                catch (Exception ex) { Log.e("ACCUtilities.FileDownload::ResumeAllJob()", ex); }
            }
        }
    }
}
