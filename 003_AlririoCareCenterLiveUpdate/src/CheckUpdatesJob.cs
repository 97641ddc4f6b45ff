/*
 * Downloads one manifest on a background thread and merges it with local history. Start runs
 * Worker, which calls Download and then loads the saved file. For each fix pack, Worker copies the
 * status of any update-history item with the same Guid, and marks the pack hidden if the hidden
 * history holds that Guid. JobDone is set when the worker ends or on Cancel, so callers wait on it
 * before reading WorkingUpdates. IsCancel and _pRequestLock are shared between Cancel and the
 * worker thread.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using LogDebug;

namespace Alririo.CareCenter.LiveUpdate
{
    /// <summary>
    /// Fetches one manifest (http or file URL) to its local path on a background thread and reads
    /// its fix packs into WorkingUpdates, as the update and hidden histories know them.
    /// </summary>
    public class CheckUpdatesJob
    {
        #region Member
        private string _strRemotePath;
        private string _strLocalPath;
        private WebRequest _pRequest;
        private object _pRequestLock = new object();

        public ManualResetEventSlim JobDone { get; private set; }
        public ManualResetEventSlim IsCancel { get; private set; }
        public Updates WorkingUpdates { get; private set; }
        #endregion

        public CheckUpdatesJob(string remotePath, string localPath)
        {
            Log.t("LiveUpdater.CheckUpdatesJob::CheckUpdatesJob()");
            _strRemotePath = remotePath;
            _strLocalPath = localPath;
            JobDone = new ManualResetEventSlim(false);
            IsCancel = new ManualResetEventSlim(false);
            // Stays this empty collection unless a check runs to the end without error or cancel.
            WorkingUpdates = new Updates(null);
        }

        public void Start()
        {
            Log.t("LiveUpdater.CheckUpdatesJob::Start()");
            Thread worker = new Thread(Worker);
            // A background thread does not keep the process alive if it exits mid-download.
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>Stops the download and ends the job.</summary>
        public void Cancel()
        {
            Log.t("LiveUpdater.CheckUpdatesJob::Cancel()");
            IsCancel.Set();
            lock (_pRequestLock)
            {
                if (_pRequest != null)
                    _pRequest.Abort();
            }
            // JobDone is set here as well as by the worker, so a waiter may wake before the worker
            // has finished.
            JobDone.Set();
        }

        private void Worker()
        {
            Log.t("LiveUpdater.CheckUpdatesJob::Worker()");
            try
            {
                Download();
                if (IsCancel.IsSet)
                    return;

                Updates updates = new Updates(_strLocalPath);
                Updates updateHistory = Updates.UpdateHistoryInit();
                Updates hiddenHistory = Updates.HiddenHistoryInit();
                foreach (System.Collections.DictionaryEntry de in updates)
                {
                    UpdateItem item = (UpdateItem)de.Value;
                    foreach (System.Collections.DictionaryEntry history in updateHistory)
                    {
                        if (((UpdateItem)history.Value).Guid == item.Guid)
                            item.FPStatus = ((UpdateItem)history.Value).FPStatus;
                    }
                    foreach (System.Collections.DictionaryEntry hidden in hiddenHistory)
                    {
                        if (((UpdateItem)hidden.Value).Guid == item.Guid)
                            item.IsHidden = true;
                    }
                }
                WorkingUpdates = updates;
            }
            catch (Exception ex)
            {
                Log.d("LiveUpdater.CheckUpdatesJob::Worker()", ex);
                // An abort from Cancel also lands here; only failures not caused by cancelling
                // mark the last check as bad. Success does not set the flag back to true here.
                if (!IsCancel.IsSet)
                    UpdaterEnvironment.IsLastCheckStatusGood = false;
            }
            finally
            {
                JobDone.Set();
            }
        }

        private void Download()
        {
            WebRequest request = WebRequest.Create(_strRemotePath);
            lock (_pRequestLock)
            {
                if (IsCancel.IsSet)
                    return;
                _pRequest = request;
            }
            // Writing to a temp file first means an interrupted download leaves the earlier
            // manifest in place.
            string strTempPath = _strLocalPath + ".tmp";
            using (WebResponse response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (FileStream output = new FileStream(strTempPath, FileMode.Create, FileAccess.Write))
            {
                input.CopyTo(output);
            }
            // File.Move fails when the target exists, so the old manifest is deleted first.
            if (File.Exists(_strLocalPath))
                File.Delete(_strLocalPath);
            File.Move(strTempPath, _strLocalPath);
        }
    }
}
