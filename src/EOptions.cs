using System;

namespace SqlMyTunesMC
{
    /// <summary>
    /// Bits of Settings.Options. Logging to file has no bit of its own: it is LogToClipboard clear.
    /// </summary>
    [Flags]
    public enum EOptions : ulong
    {
        LogToClipboard = 1,
        LogPlaylistCreate = 2,
        LogPlaylistDelete = 4,
        LogTrackChanges = 8,
        CheckForUpdates = 16
    }
}
