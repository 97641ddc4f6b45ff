using System;

namespace Alririo.CareCenter.LiveUpdate
{
    /// <summary>
    /// Event for Post Command Complete.
    /// </summary>
    public class PostCommandCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// These numbers differ from InstallUpdateErrorCode. Here 2 is STARTPOSTCOMMANDSUCCEEDED,
        /// but in InstallUpdateErrorCode it is FAILED, so don't convert between the two by value.
        /// </summary>
        public enum PostCommandErrorCode
        {
            SUCCESS = 0,

            FAILED = 1,

            STARTPOSTCOMMANDSUCCEEDED = 2,

            STARTPOSTCOMMANDFAILED = 3
        }

        private PostCommandErrorCode _enErrorCode;
        private int _iExitCode;
        private string _strObjId;
        private DateTime _time;

        /// <summary>
        /// Constructor
        /// </summary>
        public PostCommandCompletedEventArgs(PostCommandErrorCode errorCode, string objId, int exitCode, DateTime time)
        {
            _enErrorCode = errorCode;
            _strObjId = objId;
            _iExitCode = exitCode;
            _time = time;
        }
        /// <summary>
        /// Get the execution status code.
        /// </summary>
        /// <returns>return the execution status code.</returns>
        public PostCommandErrorCode GetErrorCode()
        {
            return _enErrorCode;
        }

        /// <summary>
        /// Get the return code of Post Command execution.
        /// </summary>
        /// <returns>return the return code of Post Command execution.</returns>
        public int GetExitCode()
        {
            return _iExitCode;
        }

        /// <summary>
        /// Get the object ID.
        /// </summary>
        /// <returns>return the object ID.</returns>
        public string GetObjectID()
        {
            return _strObjId;
        }

        /// <summary>
        /// Get the time of execution.
        /// </summary>
        /// <returns>return the time of execution.</returns>
        public DateTime GetTime()
        {
            return _time;
        }
    }
}
