namespace SqlMyTunesMC
{
    /// <summary>
    /// One field value of an MC file, typed as its field is exported; DBNull for an empty value.
    /// </summary>
    internal class MCItem
    {
        public readonly object Value;

        public MCItem(object value)
        {
            Value = value;
        }
    }
}
