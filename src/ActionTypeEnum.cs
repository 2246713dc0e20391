namespace SqlMyTunesMC
{
    /// <summary>
    /// The kinds of stored procedure actions; the names are also the action tree's category node
    /// names.
    /// </summary>
    public enum ActionTypeEnum
    {
        Setup,
        InsertFile,
        InsertPlaylist,
        InsertPlaylistFile,
        Finalize,
        UpdatesToLibrary,
        PlaylistManagement
    }
}
