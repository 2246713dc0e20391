/*
 * Wraps one playlist, built either from a MediaCenter automation object or from a DataRow. Both
 * constructors turn path and name into a Fullname joined by a backslash. They also record whether
 * the playlist is smart and, if so, its search expression. Only the automation constructor sets ID
 * and UnderlyingPlaylist, and only it can clear IsPlaylist.
 */
using System;

namespace SqlMyTunesMC
{
    /// <summary>
    /// A container class for translated playlist data.
    /// </summary>
    internal class MCPlaylist
    {
        public readonly int ID;
        public readonly string Name;
        public readonly string Path;
        public readonly string Fullname;
        public readonly string Expression = string.Empty;
        public readonly string Notes = string.Empty;
        public readonly bool Smart;
        public readonly bool IsPlaylist = true;

        /// <summary>
        /// The Underlying MC Playlist item in the DLL object model.
        /// </summary>
        public readonly MediaCenter.IMJPlaylistAutomation UnderlyingPlaylist;

        /// <summary>
        /// Contains a list of Files inside of this playlist
        /// </summary>
        public MediaCenter.IMJFilesAutomation Files;

        /// <summary>
        /// A null path or name from the automation object becomes empty, and non-null values are
        /// trimmed.
        /// </summary>
        public MCPlaylist (MediaCenter.IMJPlaylistAutomation pl)
        {
            this.UnderlyingPlaylist = pl;
            ID = pl.GetID();
            Path = (pl.Path == null) ? string.Empty : pl.Path.Trim();
            Name = (pl.Name == null) ? string.Empty : pl.Name.Trim();
            if (Path == string.Empty)
            {
                Fullname = Name;
            }
            else
            {
                // For example, Path "Music" and Name "Rock" give the Fullname "Music\Rock".
                Fullname = Path + '\\' + Name;
            }
            Notes = pl.Get("Notes");

            // A missing or non-numeric Type makes the parse throw, which is swallowed. The type
            // stays UNDEFINED, so the switch below treats it like a group and IsPlaylist becomes
            // false.
            MC.PLAYLIST_TYPES type = MC.PLAYLIST_TYPES.UNDEFINED;
            try 
            { 
                type = (MC.PLAYLIST_TYPES)int.Parse(pl.Get("Type")); 
            }
            catch {}

            switch (type)
            {
                case MC.PLAYLIST_TYPES.PLAYLIST:
                    Smart = false;
                    break;

                case MC.PLAYLIST_TYPES.SMARTLIST:
                    Smart = true;
                    break;

                case MC.PLAYLIST_TYPES.PLAYLIST_GROUP:
                default:
                    this.IsPlaylist = false;
                    break;
            }

            // Only smart lists read a search expression; the others keep the empty default.
            if (Smart)
            {
                Expression = pl.Get("Search");
            }
        }

        /// <summary>
        /// Rebuilds a playlist from a table row, leaving ID and UnderlyingPlaylist at their
        /// defaults and IsPlaylist true. PlaylistPath may be DBNull, but PlaylistName is cast
        /// directly.
        /// </summary>
        public MCPlaylist(System.Data.DataRow row)
        {
            object o = row["PlaylistPath"];
            Path = (o is System.DBNull) ? string.Empty : (string)o;
            Name = (string)row["PlaylistName"];
            // A backslash in the name becomes a slash, so it cannot be confused with the
            // separator. For example, Path "A" and Name "B\C" give "A\B/C".
            Name = Name.Replace('\\', '/');
            if (Path == string.Empty)
            {
                Fullname = Name;
            }
            else
            {
                Fullname = Path + '\\' + Name;
            }
            
            o = null;
            // Without an Expression column the indexer throws and o stays null. Any row that has
            // the column counts as smart, even when its value is DBNull.
            try
            {
                o = row["Expression"];
            }
            catch
            {
                // Swallow
            }
            if (o != null)
            {
                Expression = (o is System.DBNull) ? string.Empty : (string)o;
                Smart = true;
            }

            o = null;
            // Notes is optional in the same way; with no such column, Notes stays empty.
            try
            {
                o = row["Notes"];
            }
            catch
            {
                // Swallow
            }
            if (o != null)
            {
                Notes = (o is System.DBNull) ? string.Empty : (string)o;
            }
        }
    }
}
