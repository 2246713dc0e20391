namespace SqlMyTunesMC
{
    /// <summary>
    /// The Type attribute of a Change in the update list.
    /// </summary>
    public enum ChangeTypeEnum
    {
        Added,
        Changed,
        Fixed
    }
}
