/*
 * Each clause describes one column comparison for GetData and becomes a bracketed column, an
 * operator and a parameter name, which DatabaseBase joins with AND.
 */
namespace SoldeVex.PriveBex.Data.Access
{
    public enum WhereClauseOperator
    {
        /// <summary>
        /// The aliases share the three underlying values, so any alias compares equal to its main
        /// name.
        /// </summary>
        Equal = 0,
        EQ = Equal,
        LessOrEqual = 1,
        LessThanEqual = LessOrEqual,
        LessThanOrEqual = LessOrEqual,
        LESS_EQ = LessOrEqual,
        GreaterOrEqual = 2,
        GreaterThanEqual = GreaterOrEqual,
        GreaterThanOrEqual = GreaterOrEqual,
        GREATER_EQ = GreaterOrEqual
    }

    public class WhereClause
    {
        public string FieldName { get; set; }

        public WhereClauseOperator Operator { get; set; }

        public string TargetValue { get; set; }

        /// <summary>
        /// The T-SQL comparison of the clause, its value passed as the parameter named parameterName.
        /// </summary>
        public string ToSql(string parameterName)
        {
            // Any other value, including an undefined cast, falls back to =. For example,
            // LessOrEqual on StartDate with @p1 gives [StartDate] <= @p1.
            string comparison = Operator == WhereClauseOperator.LessOrEqual ? " <= "
                : Operator == WhereClauseOperator.GreaterOrEqual ? " >= " : " = ";
            return "[" + FieldName + "]" + comparison + parameterName;
        }
    }
}
