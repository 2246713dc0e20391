namespace SqlMyTunesMC
{
    /// <summary>
    /// A playlist tree entry as kept in the settings, keyed by its full path; "\*" is the "All" node.
    /// </summary>
    internal class PlaylistItem
    {
        public string Path;
        public string Name;
        public string Notes;
        public string Expression;
        public bool Selected = false;
        public bool Folder = false;
        public bool Smart = false;
        public bool Root = false;
    }
}
