/*
 * Checks two remote manifests for updates in the background and keeps three keyed collections of
 * update items: pending items, history and hidden items. CheckUpdates cancels any check still
 * running and queues Worker. Worker runs both manifest jobs at once, merges their results into
 * _updates and raises CheckUpdatesCompleted. Reading any of the three properties first moves items
 * between the collections according to each item's status and flags. Access to the collections is
 * guarded by locking the collection objects, and _checkMutex keeps the Worker runs of one manager
 * from overlapping.
 */
using System;
using System.Threading;
using System.Xml.Linq;
using System.Collections.Generic;
using LogDebug;

namespace Alririo.CareCenter.LiveUpdate
{
    public class LiveUpdateManager
    {
        /// <summary>
        /// These are the jobs of the most recent check; CheckUpdates and CancelCheckUpdates act on
        /// whichever jobs these fields hold at the time.
        /// </summary>
        private CheckUpdatesJob _fpJob;
        private CheckUpdatesJob _apJob;
        private Mutex _checkMutex;

        private event CheckUpdatesCompletedHandler _checkUpdatesCompleted;
        public event CheckUpdatesCompletedHandler CheckUpdatesCompleted
        {
            add { _checkUpdatesCompleted += value; }
            remove { _checkUpdatesCompleted -= value; }
        }


        private Updates _updates;
        /// <summary>
        /// Reading this property runs both syncs, so items that are INSTALLED or POST have already
        /// been moved out of the returned set.
        /// </summary>
        public Updates Updates
        {
            get
            {
                HistorySync();
                HiddenHistorySync();

                return _updates;
            }
        }


        private Updates _updateHistories;
        public Updates UpdateHistories
        {
            get
            {
                HistorySync();

                return _updateHistories;
            }
        }

        private Updates _hiddenHistory;
        public Updates HiddenHistories
        {
            get
            {
                HiddenHistorySync();

                return _hiddenHistory;
            }
        }


        /// <summary>
        /// Moves items whose status is INSTALLED or POST from _updates into _updateHistories. It
        /// then drops any history item whose IsPresented is false.
        /// </summary>
        private void HistorySync()
        {
            LogDebug.Log.t("LiveUpdater.LiveUpdateManager::HistorySync()");

            lock (_updates)
            {
                foreach (System.Collections.DictionaryEntry de in _updates)
                {
                    UpdateItem ui = (UpdateItem)de.Value;
                    if (ui.FPStatus == UpdateItem.FixpackStatus.INSTALLED || ui.FPStatus == UpdateItem.FixpackStatus.POST)
                    {
                        _updates.Remove(de.Key);
                        lock (_updateHistories)
                        {
                            _updateHistories.Update(de.Key, de.Value);
                        }
                    }
                }
            }
            lock (_updateHistories)
            {
                foreach (System.Collections.DictionaryEntry de in _updateHistories)
                {
                    UpdateItem ui = (UpdateItem)de.Value;
                    if (!ui.IsPresented)
                    {
                        _updateHistories.Remove(de.Key);
                    }
                }
            }
        }


        /// <summary>
        /// Copies hidden items from _updates into _hiddenHistory, leaving them in _updates as well.
        /// It then moves items that are no longer hidden from _hiddenHistory back into _updates.
        /// </summary>
        private void HiddenHistorySync()
        {
            LogDebug.Log.t("LiveUpdater.LiveUpdateManager::HiddenHistorySync()");

            lock (_updates)
            {
                foreach (System.Collections.DictionaryEntry de in _updates)
                {
                    UpdateItem ui = (UpdateItem)de.Value;
                    if (ui.IsHidden)
                    {
                        lock (_hiddenHistory)
                        {
                            _hiddenHistory.Update(de.Key, de.Value);
                        }
                    }
                }
            }
            // _updates is taken before _hiddenHistory, as above, so two readers can't deadlock.
            lock (_updates)
            lock (_hiddenHistory)
            {
                foreach (System.Collections.DictionaryEntry de in _hiddenHistory)
                {
                    UpdateItem ui = (UpdateItem)de.Value;
                    if (!ui.IsHidden)
                    {
                        _hiddenHistory.Remove(de.Key);
                        lock (_updates)
                        {
                            _updates.Update(de.Key, de.Value);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Starts with an empty pending set and loads the history and hidden items through the
        /// Updates initializers. When two history entries share a Guid, the first one enumerated is
        /// kept and the later one is removed.
        /// </summary>
        public LiveUpdateManager()
        {
            _updates = new Updates(null);
            _checkMutex = new Mutex();
            _updateHistories = Updates.UpdateHistoryInit();
            _hiddenHistory = Updates.HiddenHistoryInit();

            //# In case the updatehistory.xml has duplicated guid.
            List<Guid> tempGUIDList = new List<Guid>();
            foreach (System.Collections.DictionaryEntry de in _updateHistories)
            {
                UpdateItem updateItem = (UpdateItem)de.Value;
                if (!tempGUIDList.Contains(updateItem.Guid))
                {
                    tempGUIDList.Add(updateItem.Guid);
                }
                else
                {
                    _updateHistories.Remove(de.Key);
                }
            }
            tempGUIDList.Clear();
        }

        /// <summary>
        /// Returns STARTTOCHECK as soon as the worker is queued; the outcome arrives later through
        /// CheckUpdatesCompleted. If neither the pool nor a new thread can run the worker, the
        /// event is raised here on the calling thread with UNKNOWNERROR, and that code is returned.
        /// </summary>
        public CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode CheckUpdates()
        {
            LogDebug.Log.t("LiveUpdater.LiveUpdateManager::CheckUpdates()");
            // A check still in progress is cancelled before a new one is queued.
            // CancelCheckUpdates cancels both jobs, so it runs twice when both jobs are busy.
            if (_fpJob != null && !_fpJob.JobDone.IsSet)
            {
                CancelCheckUpdates();
            }
            if (_apJob != null && !_apJob.JobDone.IsSet)
            {
                CancelCheckUpdates();
            }

            try
            {
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(Worker));
            }
            catch (NotSupportedException ex1)
            {
                LogDebug.Log.d("LiveUpdater.LiveUpdateManager::CheckUpdates()", ex1);
                try
                {
                    Thread updatesHandler = new Thread(new ParameterizedThreadStart(Worker));
                    updatesHandler.Start();
                }
                catch (System.Exception ex2)
                {
                    LogDebug.Log.d("LiveUpdater.LiveUpdateManager::CheckUpdates()", ex2);
                    if (_checkUpdatesCompleted != null)
                    {
                        _checkUpdatesCompleted(new CheckUpdatesCompletedEventArgs(CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.UNKNOWNERROR, this.Updates));
                    }
                    return CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.UNKNOWNERROR;
                }
            }
            return CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.STARTTOCHECK;
        }

        public void CancelCheckUpdates()
        {
            LogDebug.Log.t("LiveUpdater.LiveUpdateManager::CancelCheckUpdates()");
            if (_fpJob != null)
            {
                _fpJob.Cancel();
            }
            if (_apJob != null)
            {
                _apJob.Cancel();
            }
        }

        /// <summary>
        /// Runs on a pool thread or a dedicated thread, one at a time per manager.
        /// </summary>
        private void Worker(object obj)
        {
            LogDebug.Log.t("LiveUpdater.LiveUpdateManager::Worker()");
            try
            {
                _checkMutex.WaitOne();
                UpdaterEnvironment.IsLastCheckStatusGood = true;

                _fpJob = new CheckUpdatesJob(UpdaterEnvironment.FpManifestRemotePath, UpdaterEnvironment.FpManifestLocalPath);
                _apJob = new CheckUpdatesJob(UpdaterEnvironment.ApManifestRemotePath, UpdaterEnvironment.ApManifestLocalPath);
                // Both jobs run at the same time, and the worker waits for both to finish before
                // it looks at either result.
                _fpJob.Start();
                _apJob.Start();
                _fpJob.JobDone.Wait();
                _apJob.JobDone.Wait();
                // A cancelled check returns without merging results or raising an event, but the
                // finally block still sets LastUpdateTime.
                if (_fpJob.IsCancel.IsSet || _apJob.IsCancel.IsSet)
                {
                    _checkMutex.ReleaseMutex();
                    return;
                }
                lock (_updates)
                {
                    foreach (System.Collections.DictionaryEntry work in _fpJob.WorkingUpdates)
                    {
                        _updates.Update(work.Key, work.Value);
                    }
                    // Items from _apJob are applied after those from _fpJob, so for a key that
                    // both jobs return, Update receives the _apJob value last.
                    foreach (System.Collections.DictionaryEntry work in _apJob.WorkingUpdates)
                    {
                        _updates.Update(work.Key, work.Value);
                    }
                }
                if (_checkUpdatesCompleted != null)
                {
                    // Handlers receive the collection through the Updates property, so it has
                    // already been synced when they see it.
                    _checkUpdatesCompleted(new CheckUpdatesCompletedEventArgs(CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.SUCCESS, this.Updates));
                }
            }
            catch (System.Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.LiveUpdateManager::Worker()", ex);
                if (_checkUpdatesCompleted != null)
                {
                    _checkUpdatesCompleted(new CheckUpdatesCompletedEventArgs(CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.UNKNOWNERROR, this.Updates));
                }
            }
            finally
            {
                UpdaterEnvironment.LastUpdateTime = DateTime.Now;
            }
            // Reached after a normal finish and after a caught exception; the cancel path releases
            // the mutex itself before returning.
            _checkMutex.ReleaseMutex();
        }
    }
}
