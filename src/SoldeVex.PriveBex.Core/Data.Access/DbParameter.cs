/*
 * A provider-neutral name and value that DbAccess.Run copies into a real command parameter.
 */
namespace SoldeVex.PriveBex.Data.Access
{
    public class DbParameter
    {
        public string ParameterName { get; set; }

        public object Value { get; set; }
    }
}
