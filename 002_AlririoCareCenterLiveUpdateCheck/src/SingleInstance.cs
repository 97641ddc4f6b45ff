/*
 * Tells whether this process is the first to create a named mutex. It creates the mutex with
 * initial ownership and keeps the created flag that the constructor reports. The name is global
 * across sessions, and the access rule allows everyone full control. Dispose or the finalizer
 * releases ownership at most once.
 */
using System;
using LogDebug;

namespace Alririo.CareCenter.LiveUpdateChecker
{
    internal class SingleInstance : IDisposable
    {
        #region API related

        private System.Threading.Mutex singleInstMutex;
        /// <summary>
        /// False unless the mutex constructor reported a new mutex. If that constructor throws, the
        /// flag stays false and IsSingleInstance reports false.
        /// </summary>
        private bool created;

        public void Dispose()
        {
            ReleaseMutex();

            GC.SuppressFinalize(this);
        }

        #endregion

        #region implementation

        public bool IsSingleInstance
        {
            get { return created; }
        }

        public SingleInstance(string id)
        {
            Log.t("LiveUpdateChecker.SingleInstance::SingleInstance()");

            try
            {
                // In the format string, doubled braces are literal, so an id X yields the name
                // Global\{X}. An id already in braces ends up wrapped twice.
                singleInstMutex = new System.Threading.Mutex(true, string.Format("Global\\{{{0}}}", id), out created);
                System.Security.AccessControl.MutexAccessRule accessRule = new System.Security.AccessControl.MutexAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                                                                                                                               System.Security.AccessControl.MutexRights.FullControl,
                                                                                                                               System.Security.AccessControl.AccessControlType.Allow);
                System.Security.AccessControl.MutexSecurity mSec = new System.Security.AccessControl.MutexSecurity();
                mSec.AddAccessRule(accessRule);
                singleInstMutex.SetAccessControl(mSec);
            }
            catch (Exception ex)
            {
                Log.d("LiveUpdateChecker.SingleInstance::SingleInstance()", ex);
            }
        }

        ~SingleInstance()
        {
            ReleaseMutex();
        }

        private void ReleaseMutex()
        {
            Log.t("LiveUpdateChecker.SingleInstance::ReleaseMutex()");

            try
            {
                // The flag check and its reset make a second call do nothing. A process that never
                // created the mutex does not try to release it.
                if (this.created)
                {
                    singleInstMutex.ReleaseMutex();
                    this.created = false;
                }
            }
            catch (Exception ex)
            {
                Log.t("LiveUpdateChecker.SingleInstance::ReleaseMutex()", ex);
            }   
        }
        #endregion        
    }
}
