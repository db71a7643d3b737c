using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Data.Access;

namespace SoldeVex.PriveBex.Data.Core
{
    /// <summary>
    /// The signed-in user. Sign-in is outside this module: it stores each session's token with the
    /// user in PCMUSERTOKEN, and this reads it back.
    /// </summary>
    public class UserData
    {
        public string UserName { get; set; }

        public string EmployeeID { get; set; }

        public string LangId { get; set; }

        public static UserData GetByToken(string token)
        {
            List<WhereClause> wc = new List<WhereClause>();
            wc.Add(new WhereClause() { FieldName = "Token", Operator = WhereClauseOperator.Equal, TargetValue = token });
            Dictionary<string, object> user = DatabaseFactory.Create().GetData("PCMUSERTOKEN", wc).FirstOrDefault();
            if (user == null)
            {
                throw new Exception("The token is not signed in.");
            }
            return new UserData()
            {
                UserName = user["UserName"].ToString(),
                EmployeeID = user["EmployeeID"].ToString(),
                LangId = user["LangId"].ToString()
            };
        }
    }
}
