/*
 * Builds a per-day work-schedule calendar, produces candidate absence-quota rows from formatted
 * SQL, counts working days for an employee, and records clock-in and clock-out rows.
 * GenerateWSCalender first deletes the calendar rows in the requested range and then walks the
 * range one date at a time. For each date it takes the day type from a date-specific holiday row,
 * then from a fixed public holiday, and otherwise from a rotating sequence pattern; all of this
 * runs in one transaction that is rolled back when simulating. GenerateAbsenceQuota resolves the
 * user and hands off to ProcessGenerate, which fills one of two SQL templates, appends optional
 * filters and removes employees who already have a matching PHRPA0017 row. GetDateWorkDays counts
 * days flagged WORK, using getData_SQL, whose parameter keys carry a one-digit operator prefix.
 * Both clock methods take the shared lock so that each check-then-save on PHRPA0019 runs alone
 * within this instance.
 */
using SoldeVex.PriveBex.Business.AuthorizationObject;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Core;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;

namespace SoldeVex.PriveBex.Business.TM
{
    public class TimeManagement : ITimeManagament
    {
        /// <summary>
        /// Lock object shared by ClockInAttendance and ClockOutAttendance, so the existence check
        /// and the save that follows it cannot interleave between threads using this instance. It
        /// is an instance field, so separate TimeManagement objects do not block each other.
        /// </summary>
        private Object obj = new Object();

        /// <summary>
        /// Doubles every single quote so the value can be placed inside a '...' SQL literal built
        /// by string formatting. For example, O'Brien becomes O''Brien. Null comes back as null,
        /// and no other character is changed.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Regenerates PHRTMWSCAL rows for one country and work-schedule type. When IDType is "0"
        /// it covers the whole of Year, and when it is "1" it covers Begda..Endda as 8-digit
        /// yyyyMMdd strings. Failures are not thrown to the caller; they are reported through
        /// errorMessage after the rollback.
        /// </summary>
        public void GenerateWSCalender(IDatabase db, string WorkscheduleType, string IDType, string Year, string Begda, string Endda, string Country, bool forceAction, bool simulate, string Token, ref SolreraMessage errorMessage)
        {
            (db as DatabaseBase).EnableTransaction = true;

            // The transaction begins inside the try, so a failure at any point, including during
            // the initial delete, is rolled back by the catch, and the finally closes the
            // transaction on every path.
            try
            {
                (db as DatabaseBase).Database.BeginTransaction();

                // The user's name is written into CreateBy and ChangeBy on each generated row.
                UserData user = UserData.GetByToken(Token);

                // A single dictionary is reused for every day. It is cleared at the top of each
                // loop pass, after the previous day's row has already been passed to
                // SaveNonCommit.
                Dictionary<string, object> input = new Dictionary<string, object>();

                string startdate = "";
                string enddate = "";
                string nextdate = "";

                // Today's date is used only to pick which PHRTMWSGEN pattern rows are valid now;
                // it is not the date being generated.
                string dateToday = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

                // Whole-year mode: for a Year of YYYY the range becomes YYYY0101 through YYYY1231.
                if (IDType == "0")
                {
                    startdate = Year + "0101";
                    enddate = Year + "1231";

                    // Country, type and Year together select every existing calendar row of that
                    // year, and all of them are deleted before regeneration.
                    List<WhereClause> wc = new List<WhereClause>();

                    wc.Add(new WhereClause()
                    {
                        FieldName = "Country",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = Country.ToString(),
                    });

                    wc.Add(new WhereClause()
                    {
                        FieldName = "WorkScheduleType",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = WorkscheduleType.ToString(),
                    });

                    wc.Add(new WhereClause()
                    {
                        FieldName = "Year",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = Year.ToString(),
                    });

                    IEnumerable<Dictionary<string, object>> WSCalendarList = db.GetData("PHRTMWSCAL", wc);

                    // An empty result skips the delete. Deleting with SaveNonCommit keeps the
                    // removal inside the open transaction, so a rollback or a simulation restores
                    // the rows.
                    if (WSCalendarList.Count() > 0)
                    {

                        SolreraDataTable newTableData = new SolreraDataTable(db, "PHRTMWSCAL");
                        newTableData.FieldStructure = db.GetTableStructure("PHRTMWSCAL").ToList();
                        newTableData.DeleteDataRows = WSCalendarList.ToList();
                        newTableData.SaveNonCommit();
                    }
                }
                else if (IDType == "1")
                {
                    // Range mode takes Year from the start date. That single year is stored on
                    // every row and is used to build the fixed-holiday dates, so a range that
                    // crosses a year end keeps the start year for all of its days.
                    startdate = Begda;
                    enddate = Endda;
                    Year = DateConverter.Instance.DateStrDB8ToDatetime(startdate).Year.ToString();

                    // No Year filter is used here; the rows are narrowed by date in memory on the
                    // next line instead.
                    List<WhereClause> wc = new List<WhereClause>();

                    wc.Add(new WhereClause()
                    {
                        FieldName = "Country",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = Country.ToString(),
                    });

                    wc.Add(new WhereClause()
                    {
                        FieldName = "WorkScheduleType",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = WorkscheduleType.ToString(),
                    });

                    // Comparing yyyyMMdd text orders the same way as comparing the dates, so rows
                    // whose DateSpecified lies between Begda and Endda, both included, are the
                    // ones deleted.
                    IEnumerable<Dictionary<string, object>> WSCalendarList = db.GetData("PHRTMWSCAL", wc).Where(x => x["DateSpecified"].ToString().CompareTo(Begda) >= 0 && x["DateSpecified"].ToString().CompareTo(Endda) <= 0);

                    if (WSCalendarList.Count() > 0)
                    {

                        SolreraDataTable newTableData = new SolreraDataTable(db, "PHRTMWSCAL");
                        newTableData.FieldStructure = db.GetTableStructure("PHRTMWSCAL").ToList();
                        newTableData.DeleteDataRows = WSCalendarList.ToList();
                        newTableData.SaveNonCommit();
                    }
                }

                // The loop stops when it reaches the day after enddate, which makes enddate itself
                // part of the generated range.
                nextdate = DateConverter.Instance.DatetimeToDateStrDB8(DateConverter.Instance.DateStrDB8ToDatetime(enddate).AddDays(1));

                var currentDate = startdate;

                // The starting weekday is mapped to 1 for Monday through 7 for Sunday, and that
                // number is the first SequenceDay used. For example, a range that starts on a
                // Wednesday begins at sequence day 3.
                var getday = DateConverter.Instance.DateStrDB8ToDatetime(startdate).DayOfWeek.ToString();
                int enumdays = 0;

                if (getday.ToLower() == "monday") enumdays = 1;
                else if (getday.ToLower() == "tuesday") enumdays = 2;
                else if (getday.ToLower() == "wednesday") enumdays = 3;
                else if (getday.ToLower() == "thursday") enumdays = 4;
                else if (getday.ToLower() == "friday") enumdays = 5;
                else if (getday.ToLower() == "saturday") enumdays = 6;
                else enumdays = 7;

                int item = enumdays;

                // Selects the PHRTMWSGEN pattern rows for this type whose StartDate..EndDate
                // covers today. The number of those rows is the length of the rotation cycle.
                List<WhereClause> wcgen = new List<WhereClause>();
                wcgen.Add(new WhereClause()
                {
                    FieldName = "StartDate",
                    Operator = WhereClauseOperator.LessOrEqual,
                    TargetValue = dateToday.ToString(),
                });

                wcgen.Add(new WhereClause()
                {
                    FieldName = "EndDate",
                    Operator = WhereClauseOperator.GreaterOrEqual,
                    TargetValue = dateToday.ToString(),
                });

                wcgen.Add(new WhereClause()
                {
                    FieldName = "WorkScheduleType",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = WorkscheduleType.ToString(),
                });

                IEnumerable<Dictionary<string, object>> WSGenList = db.GetData("PHRTMWSGEN", wcgen);

                // With a count of 5 and a start on Saturday (item 6), the first day already wraps
                // to sequence day 1. With a count of 0, item is reset to 1 every day and the
                // pattern lookup finds no row.
                int count = WSGenList.Count();

                // Each pass produces exactly one calendar row for currentDate and then moves
                // forward one day.
                while (currentDate != nextdate)
                {
                    input.Clear();

                    List<Dictionary<string, object>> SaveData = new List<Dictionary<string, object>>();
                    
                    // Wraps the rotation back to the first sequence day once it passes the last
                    // pattern row.
                    if (item > count)
                    {
                        item = 1;
                    }

                    // Selects a date-specific holiday entry for this exact date and country. That
                    // entry has the highest precedence.
                    wcgen.Clear();
                    wcgen.Add(new WhereClause()
                    {
                        FieldName = "Date",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = currentDate.ToString(),
                    });

                    wcgen.Add(new WhereClause()
                    {
                        FieldName = "Country",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = Country.ToString(),
                    });

                    var HolCal = db.GetData("PHRTMHOLCAL", wcgen).FirstOrDefault();

                    // The where list is emptied so that the next two queries return every row of
                    // PHRTMPUBHOL and PHRTMHOLCAL. These queries run again on every day of the
                    // loop.
                    wcgen.Clear();

                    IEnumerable<Dictionary<string, object>> pubHol = db.GetData("PHRTMPUBHOL", wcgen);

                    var hr_tm_holiday_calendar = db.GetData("PHRTMHOLCAL", wcgen);

                    // Pairs every public-holiday row with every holiday-calendar row so that the
                    // next statement can match them on the PublicHoliday value.
                    var holidayDayType = pubHol.SelectMany(x => hr_tm_holiday_calendar, (y, z) => new { y, z });

                    // A fixed holiday matches when Year followed by its Date equals currentDate,
                    // which means Date is expected to hold the month-day part. For example, Year
                    // YYYY and Date MMDD give YYYYMMDD. The pair must also agree on PublicHoliday
                    // and have this Country, and the first match supplies both DayType and the
                    // holiday id.
                    var phid = holidayDayType.Where(a => (currentDate == Year + a.y["Date"].ToString()) && (a.y["Fixed"].ToString() == "Yes") && (a.z["Country"].ToString() == Country && a.y["PublicHoliday"].ToString() == a.z["PublicHoliday"].ToString())).Select(a => new { DayType = a.z["DayType"].ToString(), PhID = a.z["PublicHoliday"].ToString() }).FirstOrDefault();
                    
                    // Order of precedence: the date-specific entry, then a fixed public holiday,
                    // then the rotating pattern. Only the first two set PublicHoliday.
                    if (HolCal != null)
                    {
                        input.Add("DayType", HolCal["DayType"].ToString());
                        input.Add("PublicHoliday", HolCal["PublicHoliday"].ToString());
                    }
                    else if(phid != null)
                    {
                        input.Add("DayType", phid.DayType);
                        input.Add("PublicHoliday", phid.PhID);
                    }
                    else 
                    {
                        // Looks up the pattern row for the current sequence day among the rows
                        // valid today for this type.
                        string sequenceDay = item.ToString();

                        wcgen.Clear();

                        wcgen.Add(new WhereClause()
                        {
                            FieldName = "StartDate",
                            Operator = WhereClauseOperator.LessOrEqual,
                            TargetValue = dateToday.ToString(),
                        });

                        wcgen.Add(new WhereClause()
                        {
                            FieldName = "EndDate",
                            Operator = WhereClauseOperator.GreaterOrEqual,
                            TargetValue = dateToday.ToString(),
                        });

                        wcgen.Add(new WhereClause()
                        {
                            FieldName = "WorkScheduleType",
                            Operator = WhereClauseOperator.Equal,
                            TargetValue = WorkscheduleType.ToString(),
                        });

                        wcgen.Add(new WhereClause()
                        {
                            FieldName = "SequenceDay",
                            Operator = WhereClauseOperator.Equal,
                            TargetValue = sequenceDay,
                        });

                        var result = db.GetData("PHRTMWSGEN", wcgen).Select(a => a["DayType"].ToString()).FirstOrDefault();

                        // When no pattern row matches, the row is still saved but has no DayType
                        // key.
                        if (result != null)
                        {
                            input.Add("DayType", result);
                        }
                    }

                    // These columns are written on every row, whichever branch chose the day type.
                    input.Add("Country", Country);
                    input.Add("WorkScheduleType", WorkscheduleType);
                    input.Add("Year", Year);
                    input.Add("DateSpecified", currentDate);
                    input.Add("CreateBy", user.UserName);
                    input.Add("CreateDate", DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now));
                    input.Add("ChangeBy", user.UserName);
                    input.Add("ChangeDate", DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now));

                    SaveData.Add(input);
                    
                    // A fresh table object is created for each day and carries only this one new
                    // row. SaveNonCommit keeps the insert inside the transaction.
                    SolreraDataTable newSaveData = new SolreraDataTable(db, "PHRTMWSCAL");

                    newSaveData.FieldStructure = db.GetTableStructure("PHRTMWSCAL").ToList();

                    if (newSaveData.DeleteDataRows != null)
                        newSaveData.DeleteDataRows.Clear();
                    if (newSaveData.UpdateDataRows != null)
                        newSaveData.UpdateDataRows.Clear();
                    if (newSaveData.NewDataRows != null)
                        newSaveData.NewDataRows.Clear();
                    
                    newSaveData.NewDataRows = SaveData.ToList();
                    newSaveData.SaveNonCommit();
                    // Both counters advance together, so the sequence day stays aligned with the
                    // calendar date. The wrap check at the top of the loop runs before item is
                    // used again.
                    item = item + 1;
                    currentDate = DateConverter.Instance.DatetimeToDateStrDB8(DateConverter.Instance.DateStrDB8ToDatetime(currentDate).AddDays(1));
                };


                // In simulation the deletes and inserts all run, so any error still reaches
                // errorMessage, but the rollback then discards every change.
                if (simulate)
                {
                    (db as DatabaseBase).Database.RollBackTransaction();
                }
                else
                {
                   (db as DatabaseBase).Database.CommitTransaction();
                }

            }
            catch (Exception e)
            {
                // Only the exception message reaches the caller; the stack trace is not carried in
                // errorMessage.
                errorMessage.type = MessageType.ErrorMessage;
                errorMessage.text = e.Message;
                (db as DatabaseBase).Database.RollBackTransaction();
            }
            finally
            {
                (db as DatabaseBase).Database.CloseTransaction();
            }
        }

        /// <summary>
        /// Returns every PHRTMWSCAL row for the given country and work-schedule type, across all
        /// years. If the query throws, the message goes into errorMessage and the empty list
        /// created below is returned.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> LoadWSCalender(IDatabase db, string WorkscheduleType, string Country, ref SolreraMessage errorMessage)
        {

            IEnumerable<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            try
            {
                List<WhereClause> wc = new List<WhereClause>();

                wc.Add(new WhereClause()
                {
                    FieldName = "Country",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = Country.ToString(),
                });

                wc.Add(new WhereClause()
                {
                    FieldName = "WorkScheduleType",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = WorkscheduleType.ToString(),
                });

                result = db.GetData("PHRTMWSCAL", wc);

            }
            catch (Exception e)
            {
                errorMessage.type = MessageType.ErrorMessage;
                errorMessage.text = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Entry point for quota generation. It resolves the user and the authorised employee list,
        /// then delegates the work. Any exception, including those rethrown by ProcessGenerate, is
        /// turned into errorMessage, and an empty list is returned in that case.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GenerateAbsenceQuota(IDatabase db, string MenuID, string GenerateType, string StartDate, string EndDate, string PeriodFrom, string PeriodTo, string YosMin, string YosMax, string StartDeduction, string EndDeduction, string QuotaType, string Quota, string EmpType, string EmpSubType, string GradeStart, string GradeEnd, string EmpStart, string EmpEnd, string Token, ref SolreraMessage errorMessage)
        {
            IEnumerable<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            try
            {
                UserData user = UserData.GetByToken(Token);

                AuthObject authObj = new AuthObject();
                // Only the first row's EmployeeID value is used, with its spaces removed. An empty
                // list makes FirstOrDefault return null, and the resulting exception ends up in
                // errorMessage.
                List<Dictionary<string, object>> listEmp = authObj.ListEmpIDAuth(MenuID, Token);
                string ListEmp = listEmp.FirstOrDefault()["EmployeeID"].ToString().Replace(" ", "");

                result = ProcessGenerate(db, user, GenerateType, StartDate, EndDate, PeriodFrom, PeriodTo, YosMin, YosMax, StartDeduction, EndDeduction, QuotaType, Quota, EmpType, EmpSubType, GradeStart, GradeEnd, EmpStart, EmpEnd, ListEmp, MenuID);
            }
            catch (Exception ex)
            {
                errorMessage.type = MessageType.ErrorMessage;
                errorMessage.text = ex.Message;
            }
            return result;
        }
    
        /// <summary>
        /// Returns candidate PHRPA0017-shaped rows and saves nothing. GenerateType "0" works on an
        /// explicit StartDate..EndDate range, "1" works on the hiring months within
        /// PeriodFrom..PeriodTo (yyyyMM), and any other value returns an empty list.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> ProcessGenerate(IDatabase db, UserData user, string GenerateType, string StartDate, string EndDate, string PeriodFrom, string PeriodTo, string YosMin, string YosMax, string StartDeduction, string EndDeduction, string QuotaType, string Quota, string EmpType, string EmpSubType, string GradeStart, string GradeEnd, string EmpStart, string EmpEnd, string ListEmp, string MenuID)
        {
            IEnumerable<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            try
            {
                
                string _errorMsg        = string.Empty;
                string _TypeSpecHiring  = string.Empty;
                // _timestamp (yyyyMMdd) is the effective date for the personnel-record joins, and
                // _timestamp14 fills CreateDate and ChangeDate.
                string _timestamp       = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
                string _timestamp14     = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);
                // The deduction values are month offsets. A non-numeric value throws a
                // FormatException, while a null string converts to 0.
                int _StartDeduction     = Convert.ToInt32(StartDeduction);
                int _EndDeduction       = Convert.ToInt32(EndDeduction);

                #region ...Check Database...
                // The NOLOCK hint is added only when the configured DatabaseType is SQLServer; for
                // any other type the hint text stays empty.
                var _Section      = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
                var _databaseType = _Section.DatabaseType.ToString();
                var _NoLock       = string.Empty;

                if (_databaseType == "SQLServer")
                {
                    _NoLock = " WITH (NOLOCK) ";
                }
                #endregion

                StringBuilder sql2 = new StringBuilder();
                
                List<WhereClause> whereClause = new List<WhereClause>();

                // Reads the configured hiring-date code. It selects which PHRPA0039 date, when one
                // exists, replaces the PHRPA0015 hiring date in both templates.
                whereClause.Add(new WhereClause()
                {
                    FieldName = "Parameter",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = "DATE_SPESIFICATION_HIRING_DATE_CODE",
                });

                var _TypeSpece = db.GetData("PCMEPGENPARAM", whereClause).FirstOrDefault();
                
                if (_TypeSpece != null)
                {
                    _TypeSpecHiring = _TypeSpece["Value1"].ToString();
                }

                // Prorating stays off unless the GENLEAVEQUOTAPRORATE parameter holds "1", because
                // the SQL compares @IsProrate with '1'.
                string _isProrate = "0";

                whereClause.Clear();

                whereClause.Add(new WhereClause()
                {
                    FieldName = "Parameter",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = "GENLEAVEQUOTAPRORATE",
                });

                var _prorateParam = db.GetData("PCMEPGENPARAM", whereClause).FirstOrDefault();

                if (_prorateParam != null)
                {
                    if (_prorateParam.Count() > 0)
                    {
                        _isProrate = _prorateParam["Value1"].ToString();
                    }
                }

                //BY EMPLOYEE.....................................................................
                if (GenerateType == "0")
                {
                    // The deduction window is the quota range shifted by the offsets. A
                    // StartDeduction of 3 moves the start three months later, and a negative value
                    // moves it earlier.
                    DateTime monthSum  = DateConverter.Instance.DateStrDB8ToDatetime(StartDate).AddMonths(_StartDeduction);                   
                    DateTime monthSum2 = DateConverter.Instance.DateStrDB8ToDatetime(EndDate).AddMonths(_EndDeduction);

                    string StartDeductionSum = DateConverter.Instance.DatetimeToDateStrDB8(monthSum); //addmonth qery
                    string EndDeductionSum = DateConverter.Instance.DatetimeToDateStrDB8(monthSum2);

                    // Template placeholders: {0} is today for the effective-dated joins, {1} and
                    // {2} are the quota range, {6} and {7} are the quota, and {8} is the user.
                    // YearOfService is whole months from hiring to StartDate divided by 12 using
                    // integer division. Prorating applies when the hiring date falls after the
                    // last day of StartDate's month. OriginalQuota is then
                    // months(hire→EndDate)/12*Quota+1, and RemainQuota is months+1. For example,
                    // with 6 months and a Quota of 12 the result is 6/12*12+1 = 7 for both.
                    sql2.AppendFormat(
                  @" 
                   DECLARE @IsProrate VARCHAR(20) = '{15}'
                   DECLARE @EmpAuth TABLE (EmployeeID VARCHAR(20))
  INSERT INTO @EmpAuth
  EXECUTE dbo.GETEMPIDAUTHBYMENU @MenuID = '{14}', @UserID = '{8}' 

   SELECT *
FROM ( SELECT DISTINCT
                '{1}' AS StartDate,
                '{2}' AS EndDate,
                md1.EmployeeID ,
                CASE WHEN ( md39.Date IS NULL )THEN md15.HiringDate 
                          ELSE md39.Date
                END AS HiringDate ,
                DATEDIFF(month,( CASE WHEN ( md39.Date IS NULL ) THEN md15.HiringDate ELSE md39.Date END ),
                '{1}') / 12 AS YearOfService ,
                '{3}' AS AbsenceQuotaType,
                '1' AS Sequence,
                '{4}' AS StartDeduction,
                '{5}' AS EndDeduction,
                CASE WHEN CASE WHEN (md39.Date IS NULL) THEN md15.HiringDate ELSE md39.Date END > CONVERT(NVARCHAR(8), DATEADD(d, -1, DATEADD(m, 1, CONVERT(DATETIME, '{1}'))), 112)
                	AND @IsProrate = '1' 
                    THEN ((CONVERT(DECIMAL(18,0),DATEDIFF(MONTH,CASE WHEN (md39.Date IS NULL) THEN md15.HiringDate ELSE md39.Date END,'{2}'))/12) * '{6}') + 1
                    ELSE '{6}'
                    END AS OriginalQuota,
                CASE WHEN CASE WHEN (md39.Date IS NULL) THEN md15.HiringDate ELSE md39.Date END > CONVERT(NVARCHAR(8), DATEADD(d, -1, DATEADD(m, 1, CONVERT(DATETIME, '{1}'))), 112) 
                	AND @IsProrate = '1' 
                    THEN  DATEDIFF(MONTH,CASE WHEN (md39.Date IS NULL) THEN md15.HiringDate ELSE md39.Date END,'{2}') + 1
                    ELSE '{7}'
                    END  AS RemainQuota,
                md1.FullName ,
                md2.EmployeeOffice ,
                md2.EmployeeArea ,
                md2.EmployeeType ,
                md2.EmployeeSubType ,
                md3.PayrollGrade,
                '{8}' AS CreateBy,
                '{12}' AS CreateDate,
                '{8}' AS ChangeBy,
                '{12}' AS ChangeDate
        FROM    PHRPA0015 md15 " + _NoLock + @"
                LEFT JOIN PHRPA0039 md39 " + _NoLock + @"ON md15.EmployeeID = md39.EmployeeID
                                      AND md39.DateType = '{9}'
                INNER JOIN PHRPA0001 md1 " + _NoLock + @" ON md15.EmployeeID = md1.EmployeeID
                                      AND md1.StartDate <= '{0}'
                                      AND md1.EndDate >= '{0}'
                INNER JOIN PHRPA0002 md2 " + _NoLock + @" ON md1.EmployeeID = md2.EmployeeID
                                      AND md2.StartDate <= '{0}'
                                      AND md2.EndDate >= '{0}'
                LEFT JOIN PHRPA0003 md3 " + _NoLock + @" ON md1.EmployeeID = md3.EmployeeID
                                      AND md3.StartDate <= '{0}'
                                      AND md3.EndDate >= '{0}'
                INNER JOIN @EmpAuth EmpAuth ON md1.EmployeeID = EmpAuth.EmployeeID
                                      ) AS tb
WHERE 1 = 1 AND YearOfService BETWEEN '{10}' AND '{11}'
                    "
                    , _timestamp, EscapeSql(StartDate), EscapeSql(EndDate), EscapeSql(QuotaType), StartDeductionSum, EndDeductionSum, EscapeSql(Quota), EscapeSql(Quota), EscapeSql(user.UserName), EscapeSql(_TypeSpecHiring), EscapeSql(YosMin), EscapeSql(YosMax), _timestamp14, ListEmp, EscapeSql(MenuID), EscapeSql(_isProrate));

                    #region ...Check Parameter & Append...
                    // Each filter is appended after the outer WHERE, so it applies to the
                    // derived-table columns. A blank value skips its filter. The Grade and
                    // Employee ranges are added only when their start value is given, and the end
                    // value is then used as the upper bound.
                    if (!string.IsNullOrWhiteSpace(EmpType))
                    {
                        sql2.AppendFormat(@" AND EmployeeType = '{0}' ", EscapeSql(EmpType));
                    }
                    if (!string.IsNullOrWhiteSpace(EmpSubType))
                    {
                        sql2.AppendFormat(@" AND EmployeeSubType = '{0}' ", EscapeSql(EmpSubType));
                    }
                    if (!string.IsNullOrWhiteSpace(GradeStart))
                    {
                        sql2.AppendFormat(@" AND ( PayrollGrade >= '{0}' AND PayrollGrade <= '{1}' ) ", EscapeSql(GradeStart), EscapeSql(GradeEnd));
                    }
                    if (!string.IsNullOrWhiteSpace(EmpStart))
                    {
                        sql2.AppendFormat(@" AND ( EmployeeID >= '{0}' AND EmployeeID <= '{1}' ) ", EscapeSql(EmpStart), EscapeSql(EmpEnd));
                    }
                    #endregion
                    #region ...Where Clause...
                    // Existing quota rows must match the same StartDate, EndDate and quota type
                    // exactly to count as already generated.
                    whereClause.Clear();

                    whereClause.Add(new WhereClause()
                    {
                        FieldName = "StartDate",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = StartDate,
                    });
                    whereClause.Add(new WhereClause()
                    {
                        FieldName = "EndDate",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = EndDate,
                    });
                    whereClause.Add(new WhereClause()
                    {
                        FieldName = "AbsenceQuotaType",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = QuotaType,
                    });
                    #endregion

                    IEnumerable<Dictionary<string, object>> exist = db.GetData("PHRPA0017", whereClause);

                    // _errorMsg is filled by reference here and is checked only after the
                    // filtering below.
                    var data = db.GetDataDictionaryByQuery(sql2.ToString(), ref _errorMsg);

                    // Drops every employee who already has a matching quota row, so running the
                    // generation again for the same range and type yields only new employees.
                    IEnumerable<Dictionary<string, object>> _insert = data.Where(x => !exist.Select(b => b["EmployeeID"].ToString()).Contains(x["EmployeeID"].ToString()));
                    result = _insert.ToList();

                    if (!string.IsNullOrWhiteSpace(_errorMsg))
                    {
                        throw new Exception(_errorMsg);
                    }
                }
                //BY PERIOD...............................................................
                else if (GenerateType == "1")
                {
                    // PeriodFrom is yyyyMM. Its year is the base year, and that year plus one
                    // holds the end of each one-year window.
                    string _HireStart = "";
                    string _HireEnd = "";
                    string _Deduct = "";
                    string _YearDeduct = "";
                    // The first day of the PeriodFrom month is the reference date used for
                    // YearOfService in this mode.
                    string _HireStartDate = PeriodFrom + "01";
                    string _Year = PeriodFrom.Substring(0, 4);
                    string _YearEnd = ((Convert.ToInt32(_Year)) + 1).ToString();
                    // Only the month parts of PeriodFrom and PeriodTo go into the SQL filter, as
                    // two-digit strings.
                    string _Month = PeriodFrom.Substring(4, 2);
                    string _MEnd = PeriodTo.Substring(4, 2);

                    // Dates and deductions are left empty here and filled per row afterwards.
                    // YearOfService uses DATEDIFF(year), which counts year boundaries crossed
                    // rather than full years. HiringMonth BETWEEN '{5}' AND '{6}' compares
                    // two-digit text, so a range of 03 to 05 picks hires in March to May of any
                    // year. PHRPA0003 is an inner join here, so employees without a grade row are
                    // excluded.
                    sql2.AppendFormat(
                    @"    

                   DECLARE @EmpAuth TABLE (EmployeeID VARCHAR(20))
  INSERT INTO @EmpAuth
  EXECUTE dbo.GETEMPIDAUTHBYMENU @MenuID = '{12}', @UserID = '{4}'   

SELECT  *
FROM    ( SELECT  '' AS StartDate,
                    '' AS EndDate,
                    CASE WHEN ( md39.Date IS NULL )THEN md15.HiringDate                            ELSE md39.Date
                    END AS HiringDate ,
                    CASE WHEN ( md39.Date IS NULL )THEN SUBSTRING(md15.HiringDate, 5, 2)
                    ELSE SUBSTRING(md39.Date, 5, 2)
                    END AS HiringMonth ,
                    DATEDIFF(year,( CASE WHEN ( md39.Date IS NULL ) THEN md15.HiringDate ELSE md39.Date END),'{1}') AS YearOfService ,
                    md1.EmployeeID ,
                    '{2}' AS AbsenceQuotaType,
                    '1' AS Sequence,
                    '' AS StartDeduction,
                    '' AS EndDeduction,
                    '{3}' AS OriginalQuota,
                    '{3}' AS RemainQuota,
                    md1.FullName ,
                    md2.EmployeeOffice ,
                    md2.EmployeeArea ,
                    md2.EmployeeType ,
                    md2.EmployeeSubType ,
                    md3.PayrollGrade,
                    '{4}' AS CreateBy,
                    '{10}' AS CreateDate,
                    '{4}' AS ChangeBy,
                    '{10}' AS ChangeDate
        FROM    PHRPA0015 md15 " + _NoLock + @"
                LEFT JOIN PHRPA0039 md39 " + _NoLock + @" ON md15.EmployeeID = md39.EmployeeID
                                      AND md39.DateType = '{9}'
                INNER JOIN PHRPA0001 md1 " + _NoLock + @" ON md15.EmployeeID = md1.EmployeeID
                                      AND md1.StartDate <= '{0}'
                                      AND md1.EndDate >= '{0}'
                INNER JOIN PHRPA0002 md2 " + _NoLock + @" ON md1.EmployeeID = md2.EmployeeID
                                      AND md2.StartDate <= '{0}'
                                      AND md2.EndDate >= '{0}'
                INNER JOIN PHRPA0003 md3 " + _NoLock + @" ON md1.EmployeeID = md3.EmployeeID
                                      AND md3.StartDate <= '{0}'
                                      AND md3.EndDate >= '{0}'
                INNER JOIN @EmpAuth EmpAuth ON md1.EmployeeID = EmpAuth.EmployeeID
                                      ) AS tbl
WHERE   1 = 1
        AND HiringMonth BETWEEN '{5}'
                        AND     '{6}'
        AND YearOfService BETWEEN '{7}' AND '{8}'
                   
                    "
                    , _timestamp, EscapeSql(_HireStartDate), EscapeSql(QuotaType), EscapeSql(Quota), EscapeSql(user.UserName), EscapeSql(_Month), EscapeSql(_MEnd), EscapeSql(YosMin), EscapeSql(YosMax), EscapeSql(_TypeSpecHiring), _timestamp14, EscapeSql(ListEmp), EscapeSql(MenuID));

                   
                    #region ...Check Parameter & Append...
                    // The same optional filters as in the by-employee branch, appended after the
                    // outer WHERE.
                    if (!string.IsNullOrWhiteSpace(EmpType))
                    {
                        sql2.AppendFormat(@" AND EmployeeType = '{0}' ", EscapeSql(EmpType));
                    }
                    if (!string.IsNullOrWhiteSpace(EmpSubType))
                    {
                        sql2.AppendFormat(@" AND EmployeeSubType = '{0}' ", EscapeSql(EmpSubType));
                    }
                    if (!string.IsNullOrWhiteSpace(GradeStart))
                    {
                        sql2.AppendFormat(@" AND ( PayrollGrade >= '{0}' AND PayrollGrade <= '{1}' ) ", EscapeSql(GradeStart), EscapeSql(GradeEnd));
                    }
                    if (!string.IsNullOrWhiteSpace(EmpStart))
                    {
                        sql2.AppendFormat(@" AND ( EmployeeID >= '{0}' AND EmployeeID <= '{1}' ) ", EscapeSql(EmpStart), EscapeSql(EmpEnd));
                    }
                    #endregion

                    var data = db.GetDataDictionaryByQuery(sql2.ToString(), ref _errorMsg);

                    // Here the error is checked before the rows are used.
                    if (!string.IsNullOrWhiteSpace(_errorMsg))
                    {
                        throw new Exception(_errorMsg);
                    }

                    #region ...EXCEPTION...
                    // Each row gets a one-year window that starts on the first day of its hiring
                    // month in the base year.
                    if (data.Count() > 0)
                    {
                        foreach (var x in data)
                        {
                            StringBuilder sql3 = new StringBuilder();

                            // For example, hiring month 04 with base year Y gives a start of
                            // Y0401.
                            _HireStart = _Year + x["HiringMonth"].ToString() + "01";

                            // The window ends on the last day of the month before the hiring
                            // month. For start Y0401 the previous month is 03, giving an end of
                            // (Y+1)0331.
                            DateTime monthSumF = DateConverter.Instance.DateStrDB8ToDatetime(_HireStart).AddMonths(-1);
                            string monthExStr = DateConverter.Instance.DatetimeToDateStrDB8(monthSumF);

                            // When the hiring month is 01, the previous month is 12, so the end
                            // stays in the base year: Y1231.
                            int getmonth = monthSumF.Month;
                            string getdate = monthExStr.Substring(4, 2);
                            // The day count uses the following year, which is the year the end
                            // date falls in except in the December case. For example, hiring month
                            // 03 ends on the last day of February in Y+1. Day counts are 28 to 31,
                            // so they always have two digits.
                            int daysInmonth = DateTime.DaysInMonth(Convert.ToInt32(_YearEnd), getmonth);

                            _HireEnd = (getmonth == 12 ? _Year : _YearEnd) + getdate + daysInmonth.ToString();

                            // The deduction dates are the window's start and end shifted by the
                            // month offsets, just as in the by-employee mode.
                            DateTime monthSum2T = DateConverter.Instance.DateStrDB8ToDatetime(_HireStart).AddMonths(_StartDeduction);
                            DateTime monthSum2End = DateConverter.Instance.DateStrDB8ToDatetime(_HireEnd).AddMonths(_EndDeduction);

                            _Deduct = DateConverter.Instance.DatetimeToDateStrDB8(monthSum2T);
                            _YearDeduct = DateConverter.Instance.DatetimeToDateStrDB8(monthSum2End);

                            // The rows from the query are updated in place, and the same objects
                            // are filtered and returned below.
                            if (x.ContainsKey("StartDate"))
                            {
                                x["StartDate"] = _HireStart;
                            }
                            if (x.ContainsKey("EndDate"))
                            {
                                x["EndDate"] = _HireEnd;
                            }
                            if (x.ContainsKey("StartDeduction"))
                            {
                                x["StartDeduction"] = _Deduct;
                            }
                            if (x.ContainsKey("EndDeduction"))
                            {
                                x["EndDeduction"] = _YearDeduct;
                            }
                        }
                            
                    }
                    #endregion
                    #region ...Where Clause & Return Result...
                    whereClause.Clear();

                    whereClause.Add(new WhereClause()
                    {
                        FieldName = "AbsenceQuotaType",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = QuotaType,
                    });

                    // All existing rows of this quota type are loaded; there is no date filter in
                    // this mode.
                    IEnumerable<Dictionary<string, object>> exist = db.GetData("PHRPA0017", whereClause);

                    // An existing row is kept when its EmployeeID, StartDate and EndDate each
                    // occur in some returned row. Each of the three fields is checked against all
                    // of data on its own, not against a single row.
                    List<Dictionary<string, object>> existInResult = exist
                        .Where(x => data.Select(b => b["EmployeeID"].ToString()).Contains(x["EmployeeID"].ToString())
                            && data.Select(b => b["StartDate"].ToString()).Contains(x["StartDate"].ToString())
                            && data.Select(b => b["EndDate"].ToString()).Contains(x["EndDate"].ToString()))
                        .ToList();

                    // Any employee listed in existInResult is removed entirely from the result.
                    result = data.Where(x => !existInResult.Select(b => b["EmployeeID"].ToString()).Contains(x["EmployeeID"].ToString()))
                        .ToList();

                    #endregion
                }
            }
            catch (Exception er)
            {
                // Rethrows with the message of the exception, of its inner exception, or of the
                // inner exception's inner exception, whichever is deepest up to two levels. The
                // original exception type and stack trace are not kept.
                throw new Exception(er.InnerException == null ? 
                    er.Message : 
                    er.InnerException.InnerException == null ? 
                    er.InnerException.Message : er.InnerException.InnerException.Message);
            }

            return result;
        }

        /// <summary>
        /// Counts the days in keyDateStart..keyDateEnd whose day type carries the Flag "WORK".
        /// Returns 0 when the employee has no PHRPA0025 assignment valid on keyDateStart, or when
        /// no calendar rows are found.
        /// </summary>
        public int GetDateWorkDays(string emp_id, string keyDateStart, string keyDateEnd)
        {
            // Opens its own database connection instead of taking one from the caller.
            IDatabase db = DatabaseFactory.Create();
            int result = 0;

            Dictionary<string, object> d = new Dictionary<string, object>();
            List<WhereClause> wc = new List<WhereClause>();
            wc.Clear();

            // Every day type is loaded once so that each day's DayType can be matched to its Flag
            // in memory.
            IEnumerable<Dictionary<string, object>> HrTmDayTypeList = db.GetData("PHRTMDAYTYP", wc);

            wc.Clear();
            wc.Add(new WhereClause()
            {
                FieldName = "EmployeeID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = emp_id
            });
            wc.Add(new WhereClause()
            {
                FieldName = "StartDate",
                Operator = WhereClauseOperator.LessOrEqual,
                TargetValue = keyDateStart
            });

            wc.Add(new WhereClause()
            {
                FieldName = "EndDate",
                Operator = WhereClauseOperator.GreaterOrEqual,
                TargetValue = keyDateStart
            });

            IEnumerable<Dictionary<string, object>> _assignment = db.GetData("PHRPA0025", wc);

            if (_assignment.Count() == 0)
            {
                return result;
            }
            else
            {
                // Only the first assignment valid on keyDateStart decides the work-schedule type
                // for the whole range.
                String work_schedule_type = _assignment.FirstOrDefault()["WorkScheduleType"].ToString();

                wc.Clear();
                wc.Add(new WhereClause()
                {
                    FieldName = "EmployeeID",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = emp_id
                });
                wc.Add(new WhereClause()
                {
                    FieldName = "StartDate",
                    Operator = WhereClauseOperator.GreaterOrEqual,
                    TargetValue = keyDateStart
                });

                wc.Add(new WhereClause()
                {
                    FieldName = "EndDate",
                    Operator = WhereClauseOperator.LessOrEqual,
                    TargetValue = keyDateEnd
                });

                // PHRPA0125 rows lying fully inside the range take precedence. When at least one
                // exists, only those rows are counted and the calendar is not consulted.
                IEnumerable<Dictionary<string, object>> irreguler = db.GetData("PHRPA0125", wc);

                //count
                if (irreguler.Count() > 0)
                {
                    foreach (var _x in irreguler)
                    {
                        // A DayType with no entry in PHRTMDAYTYP yields null, and that day is not
                        // counted.
                        string daytype = HrTmDayTypeList
                            .Where(a => a["DayType"].ToString() == _x["DayType"].ToString())
                            .Select(a => a["Flag"].ToString()).FirstOrDefault();

                        if (daytype == "WORK")
                        {
                            result += 1;
                        }                        
                    }
                    return result;
                }
                else
                {
                    // The digit prefix on each key is the operator code that getData_SQL reads.
                    // Because the prefixes differ, DateSpecified can appear twice as a key: 5
                    // means >= start and 3 means <= end.
                    d.Add("0WorkScheduleType", work_schedule_type);

                    d.Add("5DateSpecified", keyDateStart);
                    d.Add("3DateSpecified", keyDateEnd);

                    // Example: five calendar days, three of them with a day type flagged WORK,
                    // return 3.
                    IEnumerable<Dictionary<string, object>> dt = getData_SQL("PHRTMWSCAL", d);

                    if (dt.Count() == 0)
                    {
                        return result;
                    }
                    else
                    {
                        foreach (var _x in dt)
                        {
                            String daytype = HrTmDayTypeList
                                .Where(a => a["DayType"].ToString() == _x["DayType"].ToString())
                                .Select(a => a["Flag"].ToString()).FirstOrDefault();

                            if (daytype == "WORK")
                            {
                                result += 1;
                            }
                        }
                        return result;
                    }
                }                
            }
        }

        /// <summary>
        /// Builds and runs SELECT * FROM _tablename using one condition per _param entry, joined
        /// with AND. The first character of each key is an operator code and the rest is the column
        /// name. For example, "5DateSpecified" with value X becomes DateSpecified &gt;= 'X'.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> getData_SQL(string _tablename, Dictionary<string, object> _param)
        {
            IEnumerable<Dictionary<string, object>> results = new List<Dictionary<string, object>>();            

            DbParameter[] _dbParameters = new DbParameter[0];
            DbParameter[] _dbOutputParameters = new DbParameter[0];
            string _errorMessage = string.Empty;

            StringBuilder sql = new StringBuilder();

            // Opens a direct DbAccess connection using the configured server settings instead of
            // an IDatabase.
            var _Section = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            var DB = new DbAccess(_Section.DatabaseType, _Section.Server, _Section.Database, _Section.User, _Section.Password);
            decimal CountItem = 0;

            #region try
            try
            {
                

                // The text that is executed is _sql; the conditions are appended to this string.
                string _sql = @"SELECT * FROM " + _tablename + " ";
                sql.Append(_sql);

                // Null or empty parameters produce an unfiltered query over the whole table.
                if (_param != null && _param.Count() > 0)
                {
                    foreach (KeyValuePair<string, object> param in _param)
                    {
                        // The first condition is introduced with WHERE, and every later one with
                        // AND.
                        if (CountItem == 0)
                        {
                            _sql += "" + @"WHERE ";
                        }
                        else
                        {
                            _sql += "" + @" AND ";
                        }
                        CountItem ++;

                        string myKey = param.Key.ToString();
                        // Values are escaped by doubling quotes and are always written as quoted
                        // literals. A null value throws at ToString before the query runs.
                        string myValue = EscapeSql(param.Value.ToString());
                        // Single-character codes map to operators: 0 is =, 1 is <>, 2 is <, 3 is
                        // <=, 4 is >, 5 is >=, and 6 is LIKE with % on both sides.
                        string type1 = myKey.Substring(0, 1);
                        string key = myKey.Substring(1, myKey.Length - 1) + " ";

                        _sql += key;
                        switch (type1)
                        {
                            case "0": // EQUAL
                                _sql += " = " + "'" + myValue + "'";
                                break;
                            case "1": // not
                                _sql += " <> " + "'" + myValue + "'";
                                break;
                            case "2":// LESS
                                _sql += " < " + "'" + myValue + "'";
                                break;
                            case "3":// LESS OR EQUAL
                                _sql += " <= " + "'" + myValue + "'";
                                break;
                            case "4":// LARGER
                                _sql += " > " + "'" + myValue + "'";
                                break;
                            case "5":// LARGER OR EQUAL
                                _sql += " >= " + "'" + myValue + "'";
                                break;
                            case "6":// LIKE
                                _sql += " LIKE " + "'%" + myValue + "%'";
                                break;
                        }       
                    }
                }

                // No bind parameters are used. A non-empty error text is turned into an exception,
                // and the catch below rethrows it with its stack intact.
                results = DB.ExecuteToDictionary(_dbParameters, ref _dbOutputParameters, _sql, ref _errorMessage);               
                if (!string.IsNullOrWhiteSpace(_errorMessage))
                    throw new Exception(_errorMessage);
            }
            catch (Exception){
                throw;
            }
            #endregion        
            return results;
        }

        /// <summary>
        /// Creates today's attendance row for the current user and AttType with a StartTime of HHmm
        /// and an empty EndTime. If a row with that date, employee and type already exists, nothing
        /// is saved and msg carries TMABSCEK.
        /// </summary>
        public void ClockInAttendance(string Token, string AttType, ref SolreraMessage msg)
        {
            UserData user = UserData.GetByToken(Token);

            string date = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            // The lookup and the insert both run under the lock, so two calls on this instance
            // cannot both find no row and both insert one.
            lock (obj)
            {
                IDatabase db = DatabaseFactory.Create();

                string employeeID = user.EmployeeID;

                List<WhereClause> wc = new List<WhereClause>();

                wc.Add(new WhereClause()
                {
                    FieldName = "StartDate",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = date
                });

                wc.Add(new WhereClause()
                {
                    FieldName = "EndDate",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = date
                });

                wc.Add(new WhereClause()
                {
                    FieldName = "EmployeeID",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = employeeID
                });

                wc.Add(new WhereClause()
                {
                    FieldName = "AttendanceType",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = AttType
                });

                Dictionary<string, object> d = db.GetData("PHRPA0019", wc).FirstOrDefault();

                // Only one row per employee, day and attendance type is created. A repeated
                // clock-in just sets the message.
                if (d != null)
                {
                    msg = GetMessage.GetMessageWithParam("TMABSCEK", user.LangId, "");
                }
                else
                {
                    SolreraDataTable attendanceTable = new SolreraDataTable(db, "PHRPA0019");
                    attendanceTable.FieldStructure = db.GetTableStructure("PHRPA0019").ToList();

                    // The lists are cleared before NewDataRows is set, so only this single new row
                    // is saved.
                    if (attendanceTable.DeleteDataRows != null)
                        attendanceTable.DeleteDataRows.Clear();
                    if (attendanceTable.UpdateDataRows != null)
                        attendanceTable.UpdateDataRows.Clear();
                    if (attendanceTable.NewDataRows != null)
                        attendanceTable.NewDataRows.Clear();

                    Dictionary<string, object> attendance = new Dictionary<string, object>();

                    List<Dictionary<string, object>> attendanceRows = new List<Dictionary<string, object>>();

                    TimeSpan ts = DateTime.Now.TimeOfDay;

                    // Hours from TimeOfDay range from 0 to 23 and are padded to two digits, as are
                    // the minutes. For example, 9:05 becomes "0905".
                    string hour = ts.Hours.ToString();
                    if (hour.Length == 1)
                    {
                        hour = "0" + hour;
                    }

                    string minute = ts.Minutes.ToString();
                    if (minute.Length == 1)
                    {
                        minute = "0" + minute;
                    }

                    attendance.Add("StartDate", date);
                    attendance.Add("EndDate", date);
                    attendance.Add("EmployeeID", user.EmployeeID);
                    attendance.Add("StartTime", hour + minute);
                    // An empty EndTime marks the row as still open; ClockOutAttendance looks for
                    // exactly this.
                    attendance.Add("EndTime", "");
                    attendance.Add("AttendanceType", AttType);
                    attendance.Add("CreateBy", user.EmployeeID);
                    attendance.Add("CreateDate", DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now));
                    attendance.Add("ChangeBy", user.EmployeeID);
                    attendance.Add("ChangeDate", DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now));

                    attendanceRows.Add(attendance);

                    attendanceTable.NewDataRows = attendanceRows.ToList();
                    attendanceTable.Save();
                                           
                }
            }
        }

        /// <summary>
        /// Sets EndTime on today's open attendance row of this type. If no row exists, msg carries
        /// TMABSCEKTIME. If EndTime is already filled, msg carries TMABSCEKOUT and nothing is
        /// changed.
        /// </summary>
        public void ClockOutAttendance(string Token, string AttType, ref SolreraMessage msg)
        {
            UserData user = UserData.GetByToken(Token);

            string date = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            // Runs under the same lock as clock-in, so a clock-out cannot interleave with a
            // clock-in on this instance.
            lock (obj)
            {
                IDatabase db = DatabaseFactory.Create();

                string employeeID = user.EmployeeID;

                List<WhereClause> wc = new List<WhereClause>();

                wc.Add(new WhereClause()
                {
                    FieldName = "StartDate",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = date
                });
                
                wc.Add(new WhereClause()
                {
                    FieldName = "EndDate",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = date
                });

                wc.Add(new WhereClause()
                {
                    FieldName = "EmployeeID",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = employeeID
                });

                wc.Add(new WhereClause()
                {
                    FieldName = "AttendanceType",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = AttType
                });

                Dictionary<string, object> d = db.GetData("PHRPA0019", wc).FirstOrDefault();

                if (d == null)
                {
                    msg = GetMessage.GetMessageWithParam("TMABSCEKTIME", user.LangId,"");
                }
                else
                {
                    // Only an empty EndTime counts as not yet clocked out, so a second clock-out
                    // on the same day does not overwrite the first.
                    if (string.IsNullOrEmpty(d["EndTime"].ToString()))
                    {
                        SolreraDataTable attendanceTable = new SolreraDataTable(db, "PHRPA0019");
                        attendanceTable.FieldStructure = db.GetTableStructure("PHRPA0019").ToList();

                        if (attendanceTable.DeleteDataRows != null)
                            attendanceTable.DeleteDataRows.Clear();
                        if (attendanceTable.UpdateDataRows != null)
                            attendanceTable.UpdateDataRows.Clear();
                        if (attendanceTable.NewDataRows != null)
                            attendanceTable.NewDataRows.Clear();

                        Dictionary<string, object> attendance = new Dictionary<string, object>();
                        List<Dictionary<string, object>> attendanceRows = new List<Dictionary<string, object>>();

                        TimeSpan ts = DateTime.Now.TimeOfDay;

                        string hour = ts.Hours.ToString();
                        if (hour.Length == 1)
                        {
                            hour = "0" + hour;
                        }

                        string minute = ts.Minutes.ToString();
                        if (minute.Length == 1)
                        {
                            minute = "0" + minute;
                        }

                        // The update row repeats the date and employee values used in the lookup
                        // and carries only EndTime and ChangeDate as new values. StartTime and the
                        // creation fields are not included.
                        attendance.Add("StartDate", date);
                        attendance.Add("EndDate", date);
                        attendance.Add("EmployeeID", user.EmployeeID);
                        attendance.Add("EndTime", hour + minute);
                        attendance.Add("ChangeDate", DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now));

                        attendanceRows.Add(attendance);

                        // AttendanceType is passed through the table's WhereClause rather than in
                        // the row itself.
                        List<WhereClause> wcu = new List<WhereClause>();

                        wcu.Add(new WhereClause()
                        {
                            FieldName = "AttendanceType",
                            Operator = WhereClauseOperator.Equal,
                            TargetValue = AttType
                        });

                        attendanceTable.WhereClause = wcu;
                        attendanceTable.UpdateDataRows = attendanceRows.ToList();
                        attendanceTable.Save();
                    }
                    else
                    {
                        msg = GetMessage.GetMessageWithParam("TMABSCEKOUT", user.LangId, "");
                    }
                }
            }
        }
    }
}
