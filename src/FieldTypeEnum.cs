namespace SqlMyTunesMC
{
    /// <summary>
    /// The SQL type a field is exported as, in the order of the fields menu's type combo.
    /// </summary>
    public enum FieldTypeEnum
    {
        VarChar,
        Int,
        Float,
        Bit,
        DateTime
    }
}
