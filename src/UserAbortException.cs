using System;

namespace SqlMyTunesMC
{
    /// <summary>
    /// Raised inside a run when the user stops it, closes the program or the system shuts down.
    /// </summary>
    public class UserAbortException : Exception
    {
        public UserAbortException(string message)
            : base(message)
        {
        }
    }
}
