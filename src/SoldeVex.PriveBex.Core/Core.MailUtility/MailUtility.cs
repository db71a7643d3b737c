/*
 * Each SendMail call reads the SMTP host, port and sender through the database given to the
 * constructor, then builds a client and a message and sends one mail. Nothing is cached between
 * calls, so a changed parameter row takes effect on the next mail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Data.Access;

namespace SoldeVex.PriveBex.Core.MailUtility
{
    /// <summary>
    /// Sends HTML mail through the SMTP server that the general parameters PROD_MAIL_SMTP_HOST,
    /// PROD_MAIL_SMTP_PORT and PROD_MAIL_SENDER name, each from its PCMEPGENPARAM row valid today.
    /// </summary>
    public class MailUtility
    {
        private readonly IDatabase db;

        public MailUtility(IDatabase db)
        {
            this.db = db;
        }

        public void SendMail(string to, string subject, string body)
        {
            // Parameters are read in order host, port, sender. The port must convert to Int32, and
            // a missing row throws before anything is sent.
            using (SmtpClient client = new SmtpClient(Parameter("PROD_MAIL_SMTP_HOST"), Convert.ToInt32(Parameter("PROD_MAIL_SMTP_PORT"))))
            using (MailMessage mail = new MailMessage(Parameter("PROD_MAIL_SENDER"), to, subject, body))
            {
                mail.IsBodyHtml = true;
                client.Send(mail);
            }
        }

        private string Parameter(string name)
        {
            List<WhereClause> wc = new List<WhereClause>();
            // Comparing yyyyMMdd strings with <= and >= matches date order, because the fields are
            // fixed width with the year first.
            string today = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Today);
            wc.Add(new WhereClause() { FieldName = "StartDate", Operator = WhereClauseOperator.LessOrEqual, TargetValue = today });
            wc.Add(new WhereClause() { FieldName = "EndDate", Operator = WhereClauseOperator.GreaterOrEqual, TargetValue = today });
            wc.Add(new WhereClause() { FieldName = "Parameter", Operator = WhereClauseOperator.Equal, TargetValue = name });
            // First throws InvalidOperationException when no row is valid today. With several
            // valid rows, whichever row the query returns first wins, since GetData sets no order.
            return db.GetData("PCMEPGENPARAM", wc).First()["Value1"].ToString();
        }
    }
}
