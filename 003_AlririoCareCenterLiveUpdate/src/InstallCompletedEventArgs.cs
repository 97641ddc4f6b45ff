/*
 * Carries the result of an install step as an immutable event payload: an outcome code, the object
 * ID it concerns, the process exit code and a timestamp. Each value is set once in the constructor
 * and read back through getter methods.
 */
using System;

namespace Alririo.CareCenter.LiveUpdate
{
    public class InstallCompletedEventArgs : EventArgs
    {
        public enum InstallUpdateErrorCode
        {
            SUCCESS = 0,

            POST = 1,

            FAILED = 2,

            STARTTOINSTALLSUCCEEDED = 3,

            STARTTOINSTALLFAILED = 4
        }

        private InstallUpdateErrorCode _enErrorCode;
        private int _iExitCode;
        private string _strObjId;
        private DateTime _time;

        /// <summary>
        /// The arguments take the object ID before the exit code, which is not the field order.
        /// </summary>
        public InstallCompletedEventArgs(InstallUpdateErrorCode errorCode, string objId, int exitCode, DateTime time)
        {
            _enErrorCode = errorCode;
            _strObjId = objId;
            _iExitCode = exitCode;
            _time = time;
        }

        public InstallUpdateErrorCode GetErrorCode()
        {
            return _enErrorCode;
        }

        public int GetExitCode()
        {
            return _iExitCode;
        }

        public string GetObjectID()
        {
            return _strObjId;
        }

        public DateTime GetTime()
        {
            return _time;
        }
    }
}
