namespace SqlMyTunesMC
{
    /// <summary>
    /// One change that the update list names for a version.
    /// </summary>
    internal class VersionChange
    {
        public ChangeTypeEnum ChangeType;
        public string Description;
    }
}
