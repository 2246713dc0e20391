namespace SqlMyTunesMC
{
    /// <summary>
    /// The SQL profiles, in the order of the SQL configuration form's combo.
    /// </summary>
    public enum SqlTypeEnum
    {
        MicrosoftSqlServer,
        MicrosoftSqlExpress
    }
}
