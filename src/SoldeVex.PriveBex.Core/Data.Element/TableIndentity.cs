/*
 * The name of one identity column, as GetTableIndentity returns it.
 */
namespace SoldeVex.PriveBex.Data.Element
{
    public class TableIndentity
    {
        public string FieldName { get; set; }
    }
}
