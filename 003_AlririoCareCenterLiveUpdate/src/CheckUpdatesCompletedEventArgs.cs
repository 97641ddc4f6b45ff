/*
 * Carries the outcome of an update check, a CheckUpdatesErrorCode and the Updates found, to
 * handlers whose delegate takes only these arguments and no sender.
 */
using System;

namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void CheckUpdatesCompletedHandler(CheckUpdatesCompletedEventArgs e);

    public class CheckUpdatesCompletedEventArgs : EventArgs
    {
        public enum CheckUpdatesErrorCode
        {
            SUCCESS = 0,

            UNKNOWNERROR = 1,

            STARTTOCHECK = 2
        }

        private CheckUpdatesErrorCode _enErrorCode;
        private Updates _pUpdates;

        public CheckUpdatesCompletedEventArgs(CheckUpdatesErrorCode errorCode, Updates updates)
        {
            _enErrorCode = errorCode;
            _pUpdates = updates;
        }

        /// <summary>
        /// Both getters return the values given to the constructor as they are; nothing here checks
        /// that updates is non-null.
        /// </summary>
        public CheckUpdatesErrorCode GetErrorCode()
        {
            return _enErrorCode;
        }

        public Updates GetUpdates()
        {
            return _pUpdates;
        }
    }
}
