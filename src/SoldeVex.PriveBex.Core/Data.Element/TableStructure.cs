/*
 * The name of one column, in table order, as GetTableStructure returns it.
 */
namespace SoldeVex.PriveBex.Data.Element
{
    public class TableStructure
    {
        public string FieldName { get; set; }
    }
}
