using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Data.Access;

namespace SoldeVex.PriveBex.Core.Application.Message
{
    /// <summary>
    /// Reads the messages of PCMMESSAGE, each under its code and language.
    /// </summary>
    public static class GetMessage
    {
        /// <summary>
        /// The message of code in language langId, with param put in place of {0}.
        /// </summary>
        public static SolreraMessage GetMessageWithParam(string code, string langId, string param)
        {
            List<WhereClause> wc = new List<WhereClause>();
            wc.Add(new WhereClause() { FieldName = "MessageID", Operator = WhereClauseOperator.Equal, TargetValue = code });
            wc.Add(new WhereClause() { FieldName = "LangId", Operator = WhereClauseOperator.Equal, TargetValue = langId });
            Dictionary<string, object> message = DatabaseFactory.Create().GetData("PCMMESSAGE", wc).FirstOrDefault();
            if (message == null)
            {
                return new SolreraMessage() { type = MessageType.Error, text = code };
            }
            MessageType type;
            Enum.TryParse(message["MessageType"].ToString(), out type);
            return new SolreraMessage() { type = type, text = message["MessageText"].ToString().Replace("{0}", param) };
        }
    }
}
