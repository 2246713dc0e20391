using System;

namespace SqlMyTunesMC
{
    /// <summary>
    /// A progress report of the Synchronizer: a text, progress bar values (a negative min, max or
    /// value leaves it unchanged), a library change or the end of a run.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public readonly string ProgressText = string.Empty;
        public readonly int ProgressMin = -1;
        public readonly int ProgressMax = -1;
        public readonly int ProgressValue = -1;
        public readonly bool LibraryChanged;
        public readonly int LibraryIndex = -1;
        public readonly bool Finished;
        public readonly StatusEnum FinalStatus = StatusEnum.Idle;
        /// <summary>The run's log when it was kept in memory for the clipboard, else null.</summary>
        public readonly string ResultingXML;

        public ProgressEventArgs(string text)
        {
            ProgressText = text;
        }

        public ProgressEventArgs(string format, params object[] args)
            : this(string.Format(format, args))
        {
        }

        public ProgressEventArgs(int value)
        {
            ProgressValue = value;
        }

        public ProgressEventArgs(int value, string format, params object[] args)
            : this(format, args)
        {
            ProgressValue = value;
        }

        public ProgressEventArgs(int min, int max, int value)
        {
            ProgressMin = min;
            ProgressMax = max;
            ProgressValue = value;
        }

        public ProgressEventArgs(bool libraryChanged, int libraryIndex, string library)
        {
            LibraryChanged = libraryChanged;
            LibraryIndex = libraryIndex;
        }

        public ProgressEventArgs(bool finished, StatusEnum finalStatus, string resultingXML)
        {
            Finished = finished;
            FinalStatus = finalStatus;
            ResultingXML = resultingXML;
        }
    }
}
