/*
 * Builds and reads employees' personal work-schedule days in PHRPA0125. GetPersonalCalendar reads
 * one employee's stored days for a year and marks public holidays from PHRTMPUBHOL.
 * GeneratePersonalWS and GeneratePersonalWSPeriod follow the same per-employee path: take the
 * employees the signed-in user may see for the menu, narrow them to an ID range, report each one's
 * schedule assignment from PHRPA0025, and, where a matching assignment is found, replace the
 * employee's PHRPA0125 days in the period with the days of the assigned schedule's calendar in
 * PHRTMWSCAL. Writes go through SolreraDataTable.SaveNonCommit, and nothing in this file commits
 * them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Core.MailUtility;
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Business.AuthorizationObject;
using System.IO;
using SoldeVex.PriveBex.Data.Element;



namespace SoldeVex.PriveBex.Business.TM
{
    /// <summary>
    /// Holds no state; each method opens its own IDatabase from DatabaseFactory, so calls do not
    /// depend on one another.
    /// </summary>
    public class PersonalWorkSchedule
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal, and turns
        /// null into an empty string; for example, it's becomes it''s.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Returns one CalendarDate per PHRPA0125 row of EmpID whose StartDate and EndDate both
        /// fall in Year, in the order the query yields them. Each row costs one extra query to look
        /// up its public holiday.
        /// </summary>
        public List<CalendarDate> GetPersonalCalendar(string EmpID, string Year)
        {
            List<CalendarDate> dates = new List<CalendarDate>();
            // Reused for every row's holiday lookup and cleared before each use, so conditions
            // from earlier rows do not pile up.
            List<WhereClause> whereClausePublicHoliday = new List<WhereClause>();

            IDatabase dba = DatabaseFactory.Create();
            string error = string.Empty;
            // In SQL Server, SUBSTRING(x, 0, 5) returns the first four characters, because the
            // start before position 1 uses up one of the five; '20240315' gives '2024'. Both years
            // must equal Year, so a row spanning two years is left out. The join to PHRTMDAYTYP
            // drops rows whose DayType has no entry there and supplies Flag.
            string sql = string.Format(@" SELECT * FROM (SELECT  md125.* ,
                  SUBSTRING(md125.StartDate, 0, 5) AS Styear ,
                  SUBSTRING(md125.EndDate, 0, 5) AS Enyear ,
                  dt.Flag
            FROM  PHRPA0125 md125 ,
                  PHRTMDAYTYP dt
           WHERE  md125.EmployeeID = '{0}'
              AND md125.DayType = dt.DayType ) AS Tbl 
 WHERE Styear = '{1}' 
  AND   Enyear = '{1}' ", EscapeSql(EmpID), EscapeSql(Year));

            IEnumerable<Dictionary<string, object>> d = dba.GetDataDictionaryByQuery(sql, ref error);

            CalendarDate c;

            foreach (Dictionary<string, object> x in d)
            {
                Dictionary<string, object> publicHoliday;
                c = new CalendarDate();
                // StartDate is taken as the day itself; the generate methods below write each day
                // with the same value in StartDate and EndDate.
                c.Date = DateConverter.Instance.DateStrDB8ToDatetime(x["StartDate"].ToString());
                // IsDayOff follows the row's own DayType, while the tooltip follows the Flag of
                // that day type; any Flag other than WORK reads as Off Day.
                c.IsDayOff = x["DayType"].ToString() == "OFF";
                c.Tooltip = x["Flag"].ToString() == "WORK" ? "Work Day" : "Off Day";

                //get public holiday
                whereClausePublicHoliday.Clear();
                // Matches PHRTMPUBHOL on the day's PublicHoliday code; only the first matching row
                // is used.
                whereClausePublicHoliday.Add(new WhereClause { FieldName = "PublicHoliday", TargetValue = x["PublicHoliday"].ToString() });

                publicHoliday = dba.GetData("PHRTMPUBHOL", whereClausePublicHoliday)
                                        .FirstOrDefault();
                // A found holiday replaces the Work Day or Off Day tooltip with its description,
                // and IsDayOff keeps the value the day type gave it.
                if (publicHoliday != null)
                {
                    c.IsPublicHoliday = true;
                    c.Tooltip = publicHoliday["PublicHolidayDesc"].ToString();
                }
                else
                {
                    c.IsPublicHoliday = false;
                }

                dates.Add(c);
            }

            return dates;
        }

        /// <summary>
        /// Regenerates personal days for the calendar year in year, a four-digit string that
        /// becomes yyyymmdd bounds, for the authorized employees in EmpStart..EmpEnd. Returns one
        /// status row per employee and assignment type. On any exception it stops, puts the message
        /// in errorMessage and returns the status rows gathered so far; writes already made for
        /// earlier employees are not undone here.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GeneratePersonalWS(string EmpStart, string EmpEnd, string year, string Token, string menuid, ref SolreraMessage errorMessage)
        {
            IDatabase dba = DatabaseFactory.Create();
            IEnumerable<Dictionary<string, object>> results = new List<Dictionary<string, object>>();
            IEnumerable<Dictionary<string, object>> cekdata = new List<Dictionary<string, object>>();
            // dataTampung collects the status rows that are returned; createPersonWS holds one
            // employee's generated days at a time.
            List<Dictionary<string, object>> dataTampung = new List<Dictionary<string, object>>();
            IEnumerable<Dictionary<string, object>> checkPersonalWS = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> createPersonWS = new List<Dictionary<string, object>>();

            try
            {
                AuthObject ao;
                UserData user;
                ao = new AuthObject();
                user = UserData.GetByToken(Token);
                cekdata = ao.ListEmpIDAuth(menuid, Token);
                // ListEmpIDAuth returns a single row whose EmployeeID is a comma-joined list.
                // Spaces are removed and empty entries dropped, so an empty list means no
                // employees and an empty result.
                string lstEmpID = cekdata.FirstOrDefault()["EmployeeID"].ToString().Replace(" ", "");
                string[] arrLstEmpID = lstEmpID.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                // Dates are yyyymmdd strings and are compared as strings throughout, which orders
                // them as dates; year 2024 gives the range 20240101..20241231.
                string sdate = year + "0101";
                string edate = year + "1231";

                string empmin = "00000000";
                string empmax = "99999999";

                // An empty EmpStart means every authorized employee. EmpStart alone selects just
                // that ID, and both together give an inclusive range. For example, 00000010 with
                // an empty EmpEnd sets min and max to 00000010.
                if (EmpStart != "")
                {
                    empmin = EmpStart;
                    if (EmpEnd != "")
                    {
                        empmax = EmpEnd;
                    }
                    else
                    {
                        empmax = EmpStart;
                    }
                }

                // IDs are compared as strings, so the range follows numeric order only for IDs of
                // equal length, such as eight digits.
                var arrlst = from p in arrLstEmpID
                             where p.CompareTo(empmin) >= 0 && p.CompareTo(empmax) <= 0
                             select p;


                foreach (var x in arrlst)
                {
                    StringBuilder sqlHaventPerson = new StringBuilder();

                    // The status query runs through a DbAccess built from the SolreraDataAccess
                    // configuration section rather than through dba, and a new one is made for
                    // each employee.
                    DataConfigSection configSection = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
                    string error = string.Empty;
                    // The employee needs a PHRPA0001 row valid on edate (31 December), or no
                    // status row comes back. The LEFT JOIN keeps the employee when no PHRPA0025
                    // assignment overlaps the year; WorkScheduleType is then NULL, NULL <> '' is
                    // not true, and Status becomes Failed. Several overlapping assignments of
                    // different types give one row each.
                    string strSQLHaventPerson = String.Format(@"SELECT DISTINCT
        LEFT( '" + EscapeSql(sdate) + @"',4) AS Year ,
        a.EmployeeID ,
        a.FullName AS EmployeeName ,
        b.WorkScheduleType AS WorkSchedule ,
        CASE WHEN b.WorkScheduleType <> '' THEN 'Success'
             ELSE 'Failed'
        END AS [Status]
FROM    dbo.PHRPA0001 AS a WITH ( NOLOCK )
        LEFT JOIN dbo.PHRPA0025 AS b WITH ( NOLOCK ) ON a.EmployeeID = b.EmployeeID
                                                        AND b.StartDate <= '" + EscapeSql(edate) + @"'
                                                        AND b.EndDate >= '" + EscapeSql(sdate) + @"' 
        WHERE a.EmployeeID = '" + EscapeSql(x.ToString()) + @"'
        AND a.StartDate <= '" + EscapeSql(edate) + @"'
        AND a.EndDate >= '" + EscapeSql(edate) + @"'", "");

                    SoldeVex.PriveBex.Data.Access.DbParameter[] dbParameterAdmin = {  
                                                                        };

                    SoldeVex.PriveBex.Data.Access.DbParameter[] dbParameterOutAdmin = { };

                    Data.Access.DbAccess daAdmin = new Data.Access.DbAccess(
                                                configSection.DatabaseType,
                                                configSection.Server,
                                                configSection.Database,
                                                configSection.User,
                                                configSection.Password
                                            );

                    sqlHaventPerson.Append(strSQLHaventPerson);

                    results = daAdmin.ExecuteToDictionary(
                                dbParameterAdmin,
                                ref dbParameterOutAdmin,
                                sqlHaventPerson.ToString(),
                                ref error
                            );

                    // Status rows are gathered for every employee in the range, whether or not
                    // days are generated below.
                    dataTampung.AddRange(results);

                    List<WhereClause> wherePersonalWorkSchedule = new List<WhereClause>();

                    // An assignment counts when it overlaps the year, starting by 31 December and
                    // ending on or after 1 January.
                    wherePersonalWorkSchedule.Add(new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.LessThanEqual, TargetValue = edate.ToString() });
                    wherePersonalWorkSchedule.Add(new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.GreaterThanEqual, TargetValue = sdate.ToString() });
                    wherePersonalWorkSchedule.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = x.ToString() });

                    checkPersonalWS = dba.GetData("PHRPA0025", wherePersonalWorkSchedule);

                    int ret = checkPersonalWS.Count();



                    // With no overlapping assignment, the employee's existing days stay as they
                    // are.
                    if (ret > 0)
                    {
                        createPersonWS.Clear();
                        StringBuilder builder = new StringBuilder();

                        DataConfigSection configSection2 = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
                        // Builds one PHRPA0125 row per calendar day of the assigned schedule type
                        // that lies both within the assignment's own dates and within the year,
                        // stamped with the signed-in user's name and the current time. The join to
                        // PHRPA0001 adds no columns, and DISTINCT removes repeated rows.
                        string strSQL = string.Format(@"SELECT DISTINCT
        b.DateSpecified AS StartDate ,
        b.DateSpecified AS EndDate ,
        a.EmployeeID ,
        b.DayType ,
        b.PublicHoliday ,
        '' AS Noted ,
        '" + EscapeSql(user.UserName) + @"' AS CreateBy ,
        dbo.fn_formatdatetime(GETDATE(),'yyyymmddhhMMss') AS CreateDate ,
        '" + EscapeSql(user.UserName) + @"' AS ChangeBy ,
        dbo.fn_formatdatetime(GETDATE(),'yyyymmddhhMMss') AS ChangeDate
FROM    dbo.PHRPA0025 AS a WITH ( NOLOCK )
        LEFT OUTER JOIN dbo.PHRTMWSCAL AS b WITH ( NOLOCK ) ON a.WorkScheduleType = b.WorkScheduleType
                                                              AND b.DateSpecified >= a.StartDate
                                                              AND b.DateSpecified <= a.EndDate
                                                              AND b.DateSpecified >= '" + EscapeSql(sdate) + @"'
                                                              AND b.DateSpecified <= '" + EscapeSql(edate) + @"'
        LEFT OUTER JOIN dbo.PHRPA0001 AS c WITH ( NOLOCK ) ON a.EmployeeID = c.EmployeeID
                                                              AND c.StartDate <= '" + EscapeSql(edate) + @"'
                                                              AND c.EndDate >= '" + EscapeSql(edate) + @"' 
        WHERE a.EmployeeID = '" + EscapeSql(x.ToString()) + @"'
        AND a.StartDate <= '" + EscapeSql(edate) + @"'
        AND a.EndDate >= '" + EscapeSql(sdate) + @"'", "");
                        SoldeVex.PriveBex.Data.Access.DbParameter[] dbParameter = {  
                                                                        };

                        SoldeVex.PriveBex.Data.Access.DbParameter[] dbParameterOut = { };

                        Data.Access.DbAccess da = new Data.Access.DbAccess(
                                                    configSection2.DatabaseType,
                                                    configSection2.Server,
                                                    configSection2.Database,
                                                    configSection2.User,
                                                    configSection2.Password
                                                );

                        builder.Append(strSQL);

                        cekdata = da.ExecuteToDictionary(
                                    dbParameter,
                                    ref dbParameterOut,
                                    builder.ToString(),
                                    ref error
                                );

                        createPersonWS.AddRange(cekdata);


                        List<WhereClause> wherePersonalWorkSchedule2 = new List<WhereClause>();

                        wherePersonalWorkSchedule2.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = x.ToString() });

                        // Reads all of the employee's PHRPA0125 rows, then filters them in memory
                        // to those whose StartDate lies in sdate..edate inclusive, which are the
                        // days about to be rebuilt.
                        IEnumerable<Dictionary<string, object>> getExistingCheck = dba.GetData("PHRPA0125", wherePersonalWorkSchedule2);

                        var existingToDelete = getExistingCheck.Where(c => c["StartDate"].ToString().CompareTo(sdate) >= 0
                                                                && c["StartDate"].ToString().CompareTo(edate) <= 0);

                        // Deleting first makes the rebuild replace the period's days instead of
                        // adding a second copy of each. SolreraDataTable deletes by the table's
                        // key and throws InvalidOperationException if PHRPA0125 has none; the
                        // catch below then ends the whole run.
                        if (existingToDelete.Count() > 0)
                        {
                            new SolreraDataTable(dba, "PHRPA0125")
                            {
                                FieldStructure = dba.GetTableStructure("PHRPA0125").ToList(),
                                DeleteDataRows = existingToDelete.ToList()
                            }.SaveNonCommit();
                        }
                        // Only the columns that GetTableStructure lists are written, so query
                        // columns with no match in PHRPA0125 are left out of the insert.
                        SolreraDataTable copyToDatatable = new SolreraDataTable(dba, "PHRPA0125");
                        copyToDatatable.FieldStructure = dba.GetTableStructure("PHRPA0125").ToList();

                        if (copyToDatatable.DeleteDataRows != null)
                        {
                            copyToDatatable.DeleteDataRows.Clear();
                        }
                        if (copyToDatatable.UpdateDataRows != null)
                        {
                            copyToDatatable.UpdateDataRows.Clear();
                        }
                        if (copyToDatatable.NewDataRows != null)
                        {
                            copyToDatatable.NewDataRows.Clear();
                        }

                        // ToList gives the table its own list, separate from createPersonWS, which
                        // is cleared for the next employee.
                        copyToDatatable.NewDataRows = createPersonWS.ToList();
                        // Inserts without committing, so with transactions enabled on dba the
                        // deletes and inserts remain uncommitted when this method returns.
                        copyToDatatable.SaveNonCommit();

                    }
                }
            }
            catch (Exception ex)
            {
                // errorMessage is set only on failure and keeps its earlier contents otherwise.
                // The failing employee and every later one are skipped.
                errorMessage.type = MessageType.Error;
                errorMessage.text = ex.Message;
            }
            // Returns the status rows, not the generated days.
            return dataTampung;
        }

        /// <summary>
        /// Follows the same path as GeneratePersonalWS, but over StartDate..EndDate given as
        /// yyyymmdd strings. For example, 20240301..20240331 reports Year 2024 and rebuilds the
        /// employee's March days.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GeneratePersonalWSPeriod(string EmpStart, string EmpEnd, string StartDate, string EndDate, string Token, string menuid, ref SolreraMessage errorMessage)
        {
            IDatabase dba = DatabaseFactory.Create();
            IEnumerable<Dictionary<string, object>> results = new List<Dictionary<string, object>>();
            IEnumerable<Dictionary<string, object>> cekdata = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> dataTampung = new List<Dictionary<string, object>>();
            IEnumerable<Dictionary<string, object>> checkPersonalWS = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> createPersonWS = new List<Dictionary<string, object>>();

            try
            {
                AuthObject ao;
                UserData user;
                ao = new AuthObject();
                user = UserData.GetByToken(Token);
                cekdata = ao.ListEmpIDAuth(menuid, Token);
                string lstEmpID = cekdata.FirstOrDefault()["EmployeeID"].ToString().Replace(" ", "");
                string[] arrLstEmpID = lstEmpID.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                // The bounds are used as given, so they must be in yyyymmdd form to compare
                // correctly with the stored date strings.
                string sdate = StartDate;
                string edate = EndDate;

                string empmin = "00000000";
                string empmax = "99999999";

                if (EmpStart != "")
                {
                    empmin = EmpStart;
                    if (EmpEnd != "")
                    {
                        empmax = EmpEnd;
                    }
                    else
                    {
                        empmax = EmpStart;
                    }
                }

                var arrlst = from p in arrLstEmpID
                             where p.CompareTo(empmin) >= 0 && p.CompareTo(empmax) <= 0
                             select p;


                foreach (var x in arrlst)
                {
                    StringBuilder sqlHaventPerson = new StringBuilder();

                    DataConfigSection configSection = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
                    string error = string.Empty;
                    // Year in the status row is the first four characters of StartDate, so a
                    // period spanning two years reports the first one.
                    string strSQLHaventPerson = String.Format(@"SELECT DISTINCT
        LEFT( '" + EscapeSql(sdate) + @"',4) AS Year ,
        a.EmployeeID ,
        a.FullName AS EmployeeName ,
        b.WorkScheduleType AS WorkSchedule ,
        CASE WHEN b.WorkScheduleType <> '' THEN 'Success'
             ELSE 'Failed'
        END AS [Status]
FROM    dbo.PHRPA0001 AS a WITH ( NOLOCK )
        LEFT JOIN dbo.PHRPA0025 AS b WITH ( NOLOCK ) ON a.EmployeeID = b.EmployeeID
                                                        AND b.EndDate >= '" + EscapeSql(sdate) + @"'
                                                        AND b.StartDate <= '" + EscapeSql(edate) + @"'   
        WHERE a.EmployeeID = '" + EscapeSql(x.ToString()) + @"'
        AND a.StartDate <= '" + EscapeSql(edate) + @"'
        AND a.EndDate >= '" + EscapeSql(edate) + @"'", "");

                    SoldeVex.PriveBex.Data.Access.DbParameter[] dbParameterAdmin = {  
                                                                        };

                    SoldeVex.PriveBex.Data.Access.DbParameter[] dbParameterOutAdmin = { };

                    Data.Access.DbAccess daAdmin = new Data.Access.DbAccess(
                                                configSection.DatabaseType,
                                                configSection.Server,
                                                configSection.Database,
                                                configSection.User,
                                                configSection.Password
                                            );

                    sqlHaventPerson.Append(strSQLHaventPerson);

                    results = daAdmin.ExecuteToDictionary(
                                dbParameterAdmin,
                                ref dbParameterOutAdmin,
                                sqlHaventPerson.ToString(),
                                ref error
                            );

                    dataTampung.AddRange(results);

                    List<WhereClause> wherePersonalWorkSchedule = new List<WhereClause>();

                    // Unlike the year version, the assignment must still be running on edate
                    // (StartDate <= edate and EndDate >= edate), not just overlap the period. An
                    // assignment that ends before edate generates nothing.
                    wherePersonalWorkSchedule.Add(new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.LessThanEqual, TargetValue = edate.ToString() });
                    wherePersonalWorkSchedule.Add(new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.GreaterThanEqual, TargetValue = edate.ToString() });
                    wherePersonalWorkSchedule.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = x.ToString() });

                    checkPersonalWS = dba.GetData("PHRPA0025", wherePersonalWorkSchedule);

                    int ret = checkPersonalWS.Count();

                    if (ret > 0)
                    {
                        createPersonWS.Clear();
                        StringBuilder builder = new StringBuilder();

                        DataConfigSection configSection2 = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
                        // The filter on b.DateSpecified sits in WHERE, so the outer join to
                        // PHRTMWSCAL acts as an inner one: only calendar days inside both the
                        // assignment and the period are copied, and a schedule with no day in the
                        // period gives no rows.
                        string strSQL = string.Format(@"SELECT DISTINCT
        b.DateSpecified AS StartDate ,
        b.DateSpecified AS EndDate ,
        a.EmployeeID ,
        b.DayType ,
        b.PublicHoliday ,
        '' AS Noted ,
        '" + EscapeSql(user.UserName) + @"' AS CreateBy ,
        dbo.fn_formatdatetime(GETDATE(),'yyyymmddhhMMss') AS CreateDate ,
        '" + EscapeSql(user.UserName) + @"' AS ChangeBy ,
        dbo.fn_formatdatetime(GETDATE(),'yyyymmddhhMMss') AS ChangeDate
FROM    dbo.PHRPA0025 AS a WITH ( NOLOCK )
        LEFT JOIN dbo.PHRTMWSCAL AS b WITH ( NOLOCK ) ON a.WorkScheduleType = b.WorkScheduleType
                                                              AND b.DateSpecified >= a.StartDate
                                                              AND b.DateSpecified <= a.EndDate
        LEFT JOIN dbo.PHRPA0001 AS c WITH ( NOLOCK ) ON a.EmployeeID = c.EmployeeID
                                                              AND c.StartDate <= '" + EscapeSql(edate) + @"'
                                                              AND c.StartDate >= '" + EscapeSql(edate) + @"' 
        WHERE a.EmployeeID = '" + EscapeSql(x.ToString()) + @"'
        AND a.StartDate <= '" + EscapeSql(edate) + @"'
        AND a.EndDate >= '" + EscapeSql(sdate) + @"'
        AND b.DateSpecified >= '" + EscapeSql(sdate) + @"'
        AND b.DateSpecified <= '" + EscapeSql(edate) + @"'", "");
                        SoldeVex.PriveBex.Data.Access.DbParameter[] dbParameter = {  
                                                                        };

                        SoldeVex.PriveBex.Data.Access.DbParameter[] dbParameterOut = { };

                        Data.Access.DbAccess da = new Data.Access.DbAccess(
                                                    configSection2.DatabaseType,
                                                    configSection2.Server,
                                                    configSection2.Database,
                                                    configSection2.User,
                                                    configSection2.Password
                                                );

                        builder.Append(strSQL);

                        cekdata = da.ExecuteToDictionary(
                                    dbParameter,
                                    ref dbParameterOut,
                                    builder.ToString(),
                                    ref error
                                );

                        createPersonWS.AddRange(cekdata);


                        List<WhereClause> wherePersonalWorkSchedule2 = new List<WhereClause>();

                        wherePersonalWorkSchedule2.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = x.ToString() });

                        IEnumerable<Dictionary<string, object>> getExistingCheck = dba.GetData("PHRPA0125", wherePersonalWorkSchedule2);

                        // The delete window is exactly the period, so the employee's days outside
                        // StartDate..EndDate are kept.
                        var existingToDelete = getExistingCheck.Where(c => c["StartDate"].ToString().CompareTo(sdate) >= 0
                                                                && c["StartDate"].ToString().CompareTo(edate) <= 0);

                        if (existingToDelete.Count() > 0)
                        {
                            new SolreraDataTable(dba, "PHRPA0125")
                            {
                                FieldStructure = dba.GetTableStructure("PHRPA0125").ToList(),
                                DeleteDataRows = existingToDelete.ToList()
                            }.SaveNonCommit();
                        }
                        SolreraDataTable copyToDatatable = new SolreraDataTable(dba, "PHRPA0125");
                        copyToDatatable.FieldStructure = dba.GetTableStructure("PHRPA0125").ToList();

                        if (copyToDatatable.DeleteDataRows != null)
                        {
                            copyToDatatable.DeleteDataRows.Clear();
                        }
                        if (copyToDatatable.UpdateDataRows != null)
                        {
                            copyToDatatable.UpdateDataRows.Clear();
                        }
                        if (copyToDatatable.NewDataRows != null)
                        {
                            copyToDatatable.NewDataRows.Clear();
                        }

                        copyToDatatable.NewDataRows = createPersonWS.ToList();
                        // As in the year version, nothing here commits; the deletes and inserts
                        // for each employee stay pending on dba.
                        copyToDatatable.SaveNonCommit();

                    }
                }
            }
            catch (Exception ex)
            {
                // Whatever was already saved for earlier employees stays in place, and dataTampung
                // still holds their status rows.
                errorMessage.type = MessageType.Error;
                errorMessage.text = ex.Message;
            }
            return dataTampung;
        }


    }
}
