/*
 * The name of one primary-key column, as GetTableKey returns it.
 */
namespace SoldeVex.PriveBex.Data.Element
{
    public class TableKey
    {
        public string FieldName { get; set; }
    }
}
