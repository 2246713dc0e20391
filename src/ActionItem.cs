namespace SqlMyTunesMC
{
    /// <summary>
    /// A stored procedure to run, under its action type; an action is enabled unless unchecked.
    /// </summary>
    public class ActionItem
    {
        public ActionTypeEnum Type;
        public string StoredProcedureName;
        public bool Selected = true;
    }
}
