/*
 * Carries a download progress report as an event payload: a status of transferring, complete or
 * error, the number of bytes transferred and the local file path. The values are fixed at
 * construction and read back through getters.
 */
using System;

namespace Alririo.CareCenter.LiveUpdate
{
    public class NotifyEventArgs : EventArgs
    {
        public enum DownloadManagerReturnCode
        {
            TRANSFERRING = 0,

            JOBCOMPLETE = 1,

            ERROR = 2
        }

        private DownloadManagerReturnCode _enStatusCode;
        private string _strLocalPath;
        private ulong _ulByteTransferred;

        /// <summary>
        /// The arguments come in the order status, byte count, path, which differs from the field
        /// order.
        /// </summary>
        public NotifyEventArgs(DownloadManagerReturnCode status, ulong progress, string path)
        {
            _ulByteTransferred = progress;
            _enStatusCode = status;
            _strLocalPath = path;
        }

        public DownloadManagerReturnCode GetStatus()
        {
            return _enStatusCode;
        }


        public string GetLocalPath()
        {
            return _strLocalPath;
        }

        public ulong GetByteTransferred()
        {
            return _ulByteTransferred;
        }

    }
}
