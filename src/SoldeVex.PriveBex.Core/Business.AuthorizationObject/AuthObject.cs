using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Core;

namespace SoldeVex.PriveBex.Business.AuthorizationObject
{
    public class AuthObject
    {
        /// <summary>
        /// One row whose "EmployeeID" is the comma-joined list of the employees that the signed-in
        /// user may see in the menu, as dbo.GETEMPIDAUTHBYMENU gives them.
        /// </summary>
        public List<Dictionary<string, object>> ListEmpIDAuth(string menuId, string token)
        {
            UserData user = UserData.GetByToken(token);
            string error = string.Empty;
            IEnumerable<Dictionary<string, object>> employees = DatabaseFactory.Create().GetDataDictionaryByQuery(
                "EXECUTE dbo.GETEMPIDAUTHBYMENU @MenuID = '" + menuId.Replace("'", "''") + "', @UserID = '" + user.UserName.Replace("'", "''") + "'", ref error);
            if (!string.IsNullOrEmpty(error))
            {
                throw new Exception(error);
            }
            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("EmployeeID", string.Join(",", employees.Select(x => x["EmployeeID"].ToString())));
            return new List<Dictionary<string, object>>() { result };
        }
    }
}
