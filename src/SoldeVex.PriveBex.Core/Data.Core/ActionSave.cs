namespace SoldeVex.PriveBex.Data.Core
{
    /// <summary>
    /// What InsertData.SaveTableData does with the rows.
    /// </summary>
    public enum ActionSave
    {
        Insert
    }
}
