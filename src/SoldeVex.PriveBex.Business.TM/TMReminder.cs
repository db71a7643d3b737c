/*
 * Sends e-mail reminders built from HR tables and general parameters read through IDatabase. One
 * pass finds employees who have configured work days in a recent window with neither an attendance
 * record nor an absence covering the day; the other finds employees whose absence of a configured
 * type covers a date a set number of days ahead. Both passes hand each hit to emailReminder, which
 * looks up the name and addresses, fills a body template chosen by type, and sends one mail per
 * address. All date bounds come from the two fields fixed in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Data.Element;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Business.AuthorizationObject;
using SoldeVex.PriveBex.Core.MailUtility;
using System.Configuration;

namespace SoldeVex.PriveBex.Business.TM
{
    /// <summary>
    /// Holds no database state between calls; each public method opens its own IDatabase, so the
    /// methods can be called in any order on one instance.
    /// </summary>
    public class TMReminder
    {
        /// <summary>
        /// Today's date at midnight; date arithmetic for the windows starts from this value.
        /// </summary>
        private DateTime _now;
        /// <summary>
        /// Today's date as an 8-character database string. The range filters and the LINQ checks
        /// compare these strings as text, so they rely on the stored format sorting in date order.
        /// </summary>
        private String _now8;
        /// <summary>
        /// Both fields are captured once here, so an instance kept past midnight keeps using the
        /// day it was created on.
        /// </summary>
        public TMReminder()
        {
            _now = DateTime.Today;
            _now8 = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now); 
        }

        /// <summary>
        /// Example: the parameter value 3 and today the 10th give a window from the 7th to the
        /// 10th. A work day in that window is reported unless the employee has an attendance record
        /// starting on it or an absence range containing it.
        /// </summary>
        public void getEmpList_AttendanceReminder()
        {
            try
            {
                IDatabase database = DatabaseFactory.Create();
                List<WhereClause> lWC = new List<WhereClause>();
                // Connection settings for the raw SQL query below, which goes through DbAccess
                // rather than IDatabase.
                DataConfigSection sec = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
                IEnumerable<Dictionary<String, Object>> _result = new List<Dictionary<string, object>>();
                lWC.Clear();
                // Selects the look-back parameter row valid today; the first matching row is used.
                lWC.Add(new WhereClause()
                {
                    FieldName = "StartDate",
                    Operator = WhereClauseOperator.LESS_EQ,
                    TargetValue = _now8.ToString()
                });
                lWC.Add(new WhereClause()
                {
                    FieldName = "EndDate",
                    Operator = WhereClauseOperator.GREATER_EQ,
                    TargetValue = _now8.ToString()
                });
                lWC.Add(new WhereClause()
                {
                    FieldName = "Parameter",
                    Operator = WhereClauseOperator.EQ,
                    TargetValue = "PROD_TM_ABSENCE_DATEDIFF"
                });
                Dictionary<String, Object> d1 = (database.GetData("PCMEPGENPARAM", lWC)).FirstOrDefault();
                // An empty or blank Value1 gives 0, so the window shrinks to today alone.
                int dayDiff = String.IsNullOrWhiteSpace(d1["Value1"].ToString()) ? 0 : Convert.ToInt32(d1["Value1"].ToString());
                DateTime _now_1 = _now.AddDays(-dayDiff);
                String _stdatecheck = DateConverter.Instance.DatetimeToDateStrDB8(_now_1);

                lWC.Clear();
                // Keeps only PHRPA0025 records that start on or before the window start and end on
                // or after today, that is, records covering the whole window.
                lWC.Add(new WhereClause()
                {
                    FieldName = "StartDate",
                    Operator = WhereClauseOperator.LESS_EQ,
                    TargetValue = _stdatecheck.ToString()
                });
                lWC.Add(new WhereClause()
                {
                    FieldName = "EndDate",
                    Operator = WhereClauseOperator.GREATER_EQ,
                    TargetValue = _now8.ToString()
                });
                IEnumerable<Dictionary<String, Object>> d2 = database.GetData("PHRPA0025", lWC);
                int cnt = d2.Count();
                if (cnt > 0)
                {
                    foreach (var item in d2)
                    {
                        String error = String.Empty;
                        // Calendar days of this employee's work schedule type in the window whose
                        // day type is flagged WORK, for country '0001'.
                        String selCmd = string.Format("SELECT DISTINCT a.* FROM dbo.PHRTMWSCAL AS a INNER JOIN dbo.PHRTMDAYTYP AS b ON a.DayType = b.DayType AND b.Flag = 'WORK' WHERE a.Country = '0001' AND a.WorkScheduleType = '" + item["WorkScheduleType"].ToString().Replace("'", "''") + "' AND a.DateSpecified BETWEEN '" + _stdatecheck.ToString() + "' AND '" + _now8.ToString() + "' ");
                        DbParameter[] selParam = new DbParameter[0];
                        DbParameter[] outParam = new DbParameter[0];

                        StringBuilder bufferCommand = new StringBuilder();

                        // A new DbAccess is built for each employee from the configuration
                        // section's server, database and credentials.
                        DbAccess dbAccess = new DbAccess(sec.DatabaseType, sec.Server, sec.Database, sec.User, sec.Password);

                        bufferCommand.Append(selCmd);

                        _result = dbAccess.ExecuteToDictionary(selParam, ref outParam, bufferCommand.ToString(), ref error);

                        lWC = new List<WhereClause>();
                        // Attendance rows lying entirely inside the window; only their StartDate
                        // is kept, so each row counts as attendance for its start day alone.
                        lWC.Add(new WhereClause()
                        {
                            FieldName = "StartDate",
                            Operator = WhereClauseOperator.GREATER_EQ,
                            TargetValue = _stdatecheck.ToString()
                        });
                        lWC.Add(new WhereClause()
                        {
                            FieldName = "EndDate",
                            Operator = WhereClauseOperator.LESS_EQ,
                            TargetValue = _now8.ToString()
                        });
                        lWC.Add(new WhereClause()
                        {
                            FieldName = "EmployeeID",
                            Operator = WhereClauseOperator.EQ,
                            TargetValue = item["EmployeeID"].ToString()
                        });
                        IEnumerable<Dictionary<String, Object>> attEmp = database.GetData("PHRPA0019", lWC);
                        var _att_emp = attEmp.Select(a => a["StartDate"].ToString()).ToList();

                        lWC = new List<WhereClause>();
                        // Absence rows that overlap the window at any point, unlike the attendance
                        // filter above, which needs full containment.
                        lWC.Add(new WhereClause()
                        {
                            FieldName = "StartDate",
                            Operator = WhereClauseOperator.LESS_EQ,
                            TargetValue = _now8.ToString()
                        });
                        lWC.Add(new WhereClause()
                        {
                            FieldName = "EndDate",
                            Operator = WhereClauseOperator.GREATER_EQ,
                            TargetValue = _stdatecheck.ToString()
                        });
                        lWC.Add(new WhereClause()
                        {
                            FieldName = "EmployeeID",
                            Operator = WhereClauseOperator.EQ,
                            TargetValue = item["EmployeeID"].ToString()
                        });
                        IEnumerable<Dictionary<String, Object>> absEmp = database.GetData("PHRPA0018", lWC);

                        // Turns the schedule rows into this employee's candidate work dates within
                        // the window.
                        var _emp_abs_tgl = _result.Where(b => b["WorkScheduleType"].ToString() == item["WorkScheduleType"].ToString()).Select(b => new
                        {
                            EmployeeID = item["EmployeeID"].ToString(),
                            att_date = b["DateSpecified"].ToString()
                        }).ToList();

                        // Pairs every candidate date with every absence row and keeps the dates
                        // falling inside an absence's StartDate–EndDate range. Example: an absence
                        // from the 8th to the 9th removes both the 8th and the 9th. A date covered
                        // by several absences appears more than once, which does not matter
                        // because the list is only used for membership tests.
                        var _emp_abs_date = _emp_abs_tgl
                               .SelectMany(a => absEmp, (a, b) => new
                               {
                                   a,
                                   b
                               })
                               .Where(a => a.a.att_date.CompareTo(a.b["StartDate"].ToString()) >= 0 && a.a.att_date.CompareTo(a.b["EndDate"].ToString()) <= 0)
                               .Select(a => a.a.att_date)
                               .ToList();

                        // Drops dates on which an attendance record starts.
                        var _emp_att_date = _emp_abs_tgl
                               .Where(a => !_att_emp.Contains(a.att_date))
                               .Select(a => a.att_date)
                               .ToList();

                        // Then drops dates covered by an absence, leaving the work days with
                        // nothing recorded.
                        _emp_att_date = _emp_att_date
                             .Where(a => !_emp_abs_date.Contains(a))
                             .ToList();

                        // Employees with no remaining dates get no mail.
                        if (_emp_att_date.Count <= 0)
                        {
                            continue;
                        }

                        // Type "1" selects the attendance template; the block-leave dates are not
                        // used for this type and are passed as null.
                        emailReminder(item["EmployeeID"].ToString(), _emp_att_date, "1",null,null);
                        
                    }
                }
            }
            catch (Exception oEx)
            {
                // Any failure is rethrown to the caller, so an error for one employee also stops
                // the loop for the employees after it.
                throw oEx;
            }
        }

        /// <summary>
        /// Example: the parameter value 7 and today the 10th give a target date of the 17th, and an
        /// employee with an absence of the configured type from the 15th to the 20th gets a
        /// reminder.
        /// </summary>
        public void getEmpList_BlockLeaveReminder()
        {
            try
            {
                IDatabase database = DatabaseFactory.Create();
                List<WhereClause> lWC = new List<WhereClause>();
                lWC.Clear();
                lWC.Add(new WhereClause()
                {
                    FieldName = "StartDate",
                    Operator = WhereClauseOperator.LESS_EQ,
                    TargetValue = _now8.ToString()
                });
                lWC.Add(new WhereClause()
                {
                    FieldName = "EndDate",
                    Operator = WhereClauseOperator.GREATER_EQ,
                    TargetValue = _now8.ToString()
                });
                lWC.Add(new WhereClause()
                {
                    FieldName = "Parameter",
                    Operator = WhereClauseOperator.EQ,
                    TargetValue = "PROD_TM_BLOCKLEAVE_DATEDIFF"
                });
                Dictionary<String, Object> d1 = (database.GetData("PCMEPGENPARAM", lWC)).FirstOrDefault();
                int dayDiff = String.IsNullOrWhiteSpace(d1["Value1"].ToString()) ? 0 : Convert.ToInt32(d1["Value1"].ToString());
                // Here the offset is added, looking forward, whereas the attendance pass subtracts
                // it; a blank value makes the target date today.
                DateTime _now_1 = _now.AddDays(dayDiff);
                String _stdatecheck = DateConverter.Instance.DatetimeToDateStrDB8(_now_1);

                // The absence type to remind about is read from a parameter row with no
                // validity-date filter; the first row returned is used.
                lWC.Clear();
                lWC.Add(new WhereClause()
                {
                    FieldName = "Parameter",
                    Operator = WhereClauseOperator.EQ,
                    TargetValue = "PROD_TM_ABSENCE_CODE_REMINDER_PARAM"
                });
                IEnumerable<Dictionary<String, Object>> absenceCodeParam = database.GetData("PCMEPGENPARAM", lWC);
                string absenceCode = absenceCodeParam.FirstOrDefault()["Value1"].ToString();

                lWC = new List<WhereClause>();
                // An absence row matches when its range contains the target date, so the mail is
                // sent for every day the target date falls inside a block leave, not only once.
                lWC.Add(new WhereClause()
                {
                    FieldName = "StartDate",
                    Operator = WhereClauseOperator.LESS_EQ,
                    TargetValue = _stdatecheck.ToString()
                });
                lWC.Add(new WhereClause()
                {
                    FieldName = "EndDate",
                    Operator = WhereClauseOperator.GREATER_EQ,
                    TargetValue = _stdatecheck.ToString()
                });
                lWC.Add(new WhereClause()
                {
                    FieldName = "AbsenceType",
                    Operator = WhereClauseOperator.EQ,
                    TargetValue = absenceCode
                });
                IEnumerable<Dictionary<String, Object>> blockEmp = database.GetData("PHRPA0018", lWC);

                // One mail per matching absence row, carrying that row's own start and end dates;
                // an employee with two matching rows gets two mails.
                foreach (var emp in blockEmp)
                {
                    emailReminder(emp["EmployeeID"].ToString(), null, "2", emp["StartDate"].ToString(), emp["EndDate"].ToString());
                }
            }
            catch (Exception oEx)
            {
                // Rethrown unchanged, so a failure aborts the remaining employees.
                throw oEx;
            }
        }

        /// <summary>
        /// Type "1" needs _date to be non-null, because it is enumerated; type "2" needs the two
        /// 8-character dates instead. For any other type, subject and body stay empty strings and
        /// are still sent.
        /// </summary>
        public void emailReminder(string empid, List<string> _date, string _type, string _stDateBL, string _enDateBL)
        {
            try
            {
                IDatabase database = DatabaseFactory.Create();
                MailUtility mailUtility = new MailUtility(database);

                string strbody = string.Empty;
                string strsubj = string.Empty;
                string listData = string.Empty;
                List<WhereClause> lWC = new List<WhereClause>();
                lWC.Add(new WhereClause()
                {
                    FieldName = "StartDate",
                    Operator = WhereClauseOperator.LESS_EQ,
                    TargetValue = _now8.ToString()
                });
                lWC.Add(new WhereClause()
                {
                    FieldName = "EndDate",
                    Operator = WhereClauseOperator.GREATER_EQ,
                    TargetValue = _now8.ToString()
                });
                lWC.Add(new WhereClause()
                {
                    FieldName = "EmployeeID",
                    Operator = WhereClauseOperator.EQ,
                    TargetValue = empid.ToString()
                });
                // The employee master row valid today supplies the name placed into the template.
                IEnumerable<Dictionary<String, Object>> EmployeeResult = database.GetData("PHRPA0001", lWC);
                string employeename = EmployeeResult.FirstOrDefault()["FullName"].ToString();

                lWC = new List<WhereClause>();
                lWC.Add(new WhereClause()
                {
                    FieldName = "Parameter",
                    Operator = WhereClauseOperator.EQ,
                    TargetValue = "PROD_TM_ATT_REMINDER_MAIL_PARAM"
                });
                IEnumerable<Dictionary<String, Object>> EML_PRMTR = database.GetData("PCMEPGENPARAM", lWC);
                // Communication type whose entries in PHRPA0012 hold e-mail addresses; which type
                // that is comes from the parameter table.
                string CT = EML_PRMTR.FirstOrDefault()["Value1"].ToString();

                lWC = new List<WhereClause>();
                lWC.Add(new WhereClause()
                {
                    FieldName = "EmployeeID",
                    Operator = WhereClauseOperator.EQ,
                    TargetValue = empid.ToString()
                });
                lWC.Add(new WhereClause()
                {
                    FieldName = "CommunicationType",
                    Operator = WhereClauseOperator.EQ,
                    TargetValue = CT.ToString()
                });
                IEnumerable<Dictionary<String, Object>> EmailResult = database.GetData("PHRPA0012", lWC);
                // Every matching communication row contributes one recipient; with none, nothing
                // is sent.
                var EML = EmailResult.Select(a => a["CommunicationDescription"].ToString()).ToList();

                if (_type == "1")
                {
                    lWC = new List<WhereClause>();
                    lWC.Add(new WhereClause()
                    {
                        FieldName = "ID",
                        Operator = WhereClauseOperator.EQ,
                        TargetValue = "DirectSpv1"
                    });
                    IEnumerable<Dictionary<String, Object>> DirectSpv1_used = database.GetData("PCMWFCUSTPARAM", lWC);
                    string DirectSpv1 = DirectSpv1_used.FirstOrDefault()["Value"].ToString();

                    lWC = new List<WhereClause>();
                    lWC.Add(new WhereClause()
                    {
                        FieldName = "EmployeeID",
                        Operator = WhereClauseOperator.EQ,
                        TargetValue = empid.ToString()
                    });
                    lWC.Add(new WhereClause()
                    {
                        FieldName = "CommunicationType",
                        Operator = WhereClauseOperator.EQ,
                        TargetValue = CT.ToString()
                    });
                    IEnumerable<Dictionary<String, Object>> EmailResult_Manager = database.GetData("PHRPA0012", lWC);
                    var EML_Manager = EmailResult_Manager.Select(a => a["CommunicationDescription"].ToString()).ToList();

                    var mailCount = 0;
                    foreach (var mn in EML_Manager)
                    {
                        if (mailCount > 0) listData += ",";
                        listData += mn;
                        mailCount++;
                    }

                    string emp_date = "";
                    // Each missing date is converted to display form and wrapped in paragraph
                    // tags, so the placeholder below receives one HTML paragraph per date.
                    foreach (var av in _date)
                    {
                        string sav = DateConverter.Instance.DateStrDB8ToViewMode(av);
                        emp_date = emp_date + "<p>" + sav + "<p>";
                    }

                    lWC = new List<WhereClause>();
                    lWC.Add(new WhereClause()
                    {
                        FieldName = "Parameter",
                        Operator = WhereClauseOperator.EQ,
                        TargetValue = "PROD_TM_ATT_REMINDER_BODY_EMAIL"
                    });
                    IEnumerable<Dictionary<String, Object>> CONTENTBODY = database.GetData("PCMEPGENPARAM", lWC);
                    // Body and subject templates come from parameter rows with no date filter; the
                    // first row returned is used.
                    strbody = CONTENTBODY.FirstOrDefault()["Value1"].ToString();

                    lWC = new List<WhereClause>();
                    lWC.Add(new WhereClause()
                    {
                        FieldName = "Parameter",
                        Operator = WhereClauseOperator.EQ,
                        TargetValue = "PROD_TM_ATT_REMINDER_SUBJECT_EMAIL"
                    });
                    IEnumerable<Dictionary<String, Object>> CONTENTSUBJECT = database.GetData("PCMEPGENPARAM", lWC);
                    strsubj = CONTENTSUBJECT.FirstOrDefault()["Value1"].ToString();

                    // Plain string replacement of the placeholder names; a template without a
                    // placeholder is sent with that part unchanged.
                    strbody = strbody.Replace("@emp_name", employeename);
                    strbody = strbody.Replace("@no_att_date", emp_date);
                }
                else if (_type == "2")
                {
                    // The block-leave range arrives as 8-character strings and is converted to
                    // display form for the template.
                    string _sdatevm = DateConverter.Instance.DateStrDB8ToViewMode(_stDateBL);
                    string _edatevm = DateConverter.Instance.DateStrDB8ToViewMode(_enDateBL);

                    lWC = new List<WhereClause>();
                    lWC.Add(new WhereClause()
                    {
                        FieldName = "Parameter",
                        Operator = WhereClauseOperator.EQ,
                        TargetValue = "PROD_TM_BLOCKLEAVE_BODY_EMAIL"
                    });
                    IEnumerable<Dictionary<String, Object>> CONTENTBODY = database.GetData("PCMEPGENPARAM", lWC);
                    strbody = CONTENTBODY.FirstOrDefault()["Value1"].ToString();

                    lWC = new List<WhereClause>();
                    lWC.Add(new WhereClause()
                    {
                        FieldName = "Parameter",
                        Operator = WhereClauseOperator.EQ,
                        TargetValue = "PROD_TM_BLOCKLEAVE_SUBJECT_EMAIL"
                    });
                    IEnumerable<Dictionary<String, Object>> CONTENTSUBJECT = database.GetData("PCMEPGENPARAM", lWC);
                    strsubj = CONTENTSUBJECT.FirstOrDefault()["Value1"].ToString();

                    // This template supports @emp_name, @start_date and @end_date; @no_att_date is
                    // only filled for type "1".
                    strbody = strbody.Replace("@emp_name", employeename);
                    strbody = strbody.Replace("@start_date", _sdatevm);
                    strbody = strbody.Replace("@end_date", _edatevm);
                }

                // Sends the same subject and body separately to each address found for the
                // employee.
                foreach (String a in EML)
                {
                    mailUtility.SendMail(a, strsubj, strbody);
                }

            }
            catch (Exception oEx)
            {
                // Errors from lookups or sending propagate to the calling reminder loop.
                throw oEx;
            }
        }
       
    }
}
