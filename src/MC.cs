using System;

namespace SqlMyTunesMC
{
    /// <summary>
    /// What the program knows of MC itself.
    /// </summary>
    internal static class MC
    {
        /// <summary>
        /// A playlist's "Type" field as MC gives it.
        /// </summary>
        public enum PLAYLIST_TYPES
        {
            UNDEFINED = -1,
            PLAYLIST = 0,
            SMARTLIST = 1,
            PLAYLIST_GROUP = 2
        }

        /// <summary>
        /// MC counts "Date", "Date Created", "Date Imported", "Date Modified", "Last Played" and
        /// "Last Skipped" in whole seconds since this date (UTC).
        /// </summary>
        public static readonly DateTime BASEDATE = new DateTime(1970, 1, 1);
    }
}
