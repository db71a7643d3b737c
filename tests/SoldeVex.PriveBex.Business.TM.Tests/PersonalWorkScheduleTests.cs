/*
 * Tests for PersonalWorkSchedule, which copies each employee's assigned work-schedule calendar
 * (PHRTMWSCAL) into personal days (PHRPA0125). They cover a whole year and a date range, for every
 * employee admin may see in menu TM01 or for an employee ID range, and reading the result back as
 * a calendar. Each generation returns one status row per authorized employee. The tests expect it
 * to replace only the personal days inside the requested year or range, leave days outside it and
 * other employees' days as they were, and take each day from the schedule assigned on that day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Core.Application.Message;
using Xunit;

namespace SoldeVex.PriveBex.Business.TM.Tests
{
    public class PersonalWorkScheduleTests
    {
        private readonly PersonalWorkSchedule pws = new PersonalWorkSchedule();

        /// <summary>
        /// Admin may see 00000001, 00000002 and 00000004 in menu TM01, not 00000003. 00000004 has no schedule assignment.
        /// The calendar of WS01 holds 5 to 7 January 2026 and 31 December 2025.
        /// </summary>
        public PersonalWorkScheduleTests()
        {
            Db.Reset("PCMAUTHEMP", "PHRPA0001", "PHRPA0025", "PHRPA0125", "PHRTMWSCAL", "PHRTMDAYTYP", "PHRTMPUBHOL");
            Db.Insert("PCMAUTHEMP", new[] { "00000001", "00000002", "00000004" }.Select(e => (object)new { UserID = "admin", MenuID = "TM01", EmployeeID = e }).ToArray());
            Db.Insert("PHRPA0001", new[] { "00000001", "00000002", "00000003", "00000004" }.Select(e => (object)new { EmployeeID = e, StartDate = "20000101", EndDate = "99991231", FullName = "Name " + e }).ToArray());
            // Only 20260107 is an OFF day. 20251231 falls in year 2025, so it checks that the year
            // bounds the copy.
            Db.Insert("PHRTMWSCAL", new[] { "20251231", "20260105", "20260106", "20260107" }.Select(d => (object)new
            {
                Country = "0001", WorkScheduleType = "WS01", Year = d.Substring(0, 4), DateSpecified = d, DayType = d == "20260107" ? "OFF" : "WD"
            }).ToArray());
            // These existing days lie outside January 2026. Some fall inside the year and some
            // outside it, so the tests can see which ones generation deletes.
            Db.Insert("PHRPA0125",
                new { EmployeeID = "00000001", StartDate = "20260301", EndDate = "20260301", DayType = "OLD" },
                new { EmployeeID = "00000001", StartDate = "20250301", EndDate = "20250301", DayType = "OLD" },
                new { EmployeeID = "00000003", StartDate = "20260301", EndDate = "20260301", DayType = "OLD" });
        }

        private static void Assign(string from, string to)
        {
            // 00000004 is left out, which makes it the employee with no assignment.
            Db.Insert("PHRPA0025", new[] { "00000001", "00000002", "00000003" }.Select(e => (object)new { EmployeeID = e, StartDate = from, EndDate = to, WorkScheduleType = "WS01" }).ToArray());
        }

        private static string Days(string employee)
        {
            // The ORDER BY is passed inside the where text that Db.Rows appends after WHERE. Each
            // day is shown as date:daytype, so a whole schedule compares as one string.
            return string.Join(" ", Db.Rows("PHRPA0125", "[EmployeeID] = '" + employee + "' ORDER BY [StartDate]").Select(x => x["StartDate"] + ":" + x["DayType"]));
        }

        [Fact]
        public void GeneratePersonalWS_CopiesTheYearForEachAuthorizedEmployee()
        {
            Assign("20260101", "20261231");
            SolreraMessage message = new SolreraMessage();

            // Empty from and to IDs mean every employee admin may see in TM01.
            List<Dictionary<string, object>> status = pws.GeneratePersonalWS("", "", "2026", Db.Token, "TM01", ref message).ToList();

            // 00000004 fails for lack of an assignment, and 00000003 gets no status row because
            // admin may not see it.
            Assert.Equal(new[] { "00000001 Success", "00000002 Success", "00000004 Failed" }, status.Select(x => x["EmployeeID"] + " " + x["Status"]).OrderBy(x => x));
            Assert.Equal("2026", status[0]["Year"]);
            // The 2026 OLD day is gone because the year was regenerated, while the 2025 one stays.
            Assert.Equal("20250301:OLD 20260105:WD 20260106:WD 20260107:OFF", Days("00000001"));
            Assert.Equal("20260105:WD 20260106:WD 20260107:OFF", Days("00000002"));
            // The unauthorized employee keeps its days untouched.
            Assert.Equal("20260301:OLD", Days("00000003"));
            Dictionary<string, object> day = Db.Rows("PHRPA0125", "[EmployeeID] = '00000002'").First();
            Assert.Equal("admin", day["CreateBy"]);
            // CreateDate is today as yyyyMMdd followed by six more digits.
            Assert.Matches("^" + DateTime.Now.ToString("yyyyMMdd") + "[0-9]{6}$", day["CreateDate"].ToString());
            Assert.Null(message.text);
        }

        [Fact]
        public void GeneratePersonalWS_OpenEndedAssignment_CopiesOnlyTheDaysOfTheYear()
        {
            // 00000001's assignment also covers 20251231, which must still not be copied into
            // 2026. 00000002 starts on 20260102, before the first calendar day.
            Db.Insert("PHRPA0025",
                new { EmployeeID = "00000001", StartDate = "20200101", EndDate = "99991231", WorkScheduleType = "WS01" },
                new { EmployeeID = "00000002", StartDate = "20260102", EndDate = "99991231", WorkScheduleType = "WS01" });
            SolreraMessage message = new SolreraMessage();

            List<Dictionary<string, object>> status = pws.GeneratePersonalWS("00000001", "00000002", "2026", Db.Token, "TM01", ref message).ToList();

            Assert.Equal(new[] { "00000001 Success", "00000002 Success" }, status.Select(x => x["EmployeeID"] + " " + x["Status"]).OrderBy(x => x));
            Assert.Equal("20250301:OLD 20260105:WD 20260106:WD 20260107:OFF", Days("00000001"));
            Assert.Equal("20260105:WD 20260106:WD 20260107:OFF", Days("00000002"));
        }

        [Fact]
        public void GeneratePersonalWSPeriod_CopiesTheRangeOfAnOpenEndedAssignment()
        {
            Assign("20200101", "99991231");
            Db.Insert("PHRPA0125", new { EmployeeID = "00000001", StartDate = "20260106", EndDate = "20260106", DayType = "OLD" });
            SolreraMessage message = new SolreraMessage();

            // 00000004 lies above 00000003 in the range, and 00000003 is unauthorized, so only two
            // status rows come back.
            List<Dictionary<string, object>> status = pws.GeneratePersonalWSPeriod("00000001", "00000003", "20260101", "20260106", Db.Token, "TM01", ref message).ToList();

            Assert.Equal(new[] { "00000001 Success", "00000002 Success" }, status.Select(x => x["EmployeeID"] + " " + x["Status"]).OrderBy(x => x));
            // 20260106 OLD is overwritten with WD. 20260107 OFF lies past the period and is not
            // copied, and 20260301 OLD stays.
            Assert.Equal("20250301:OLD 20260105:WD 20260106:WD 20260301:OLD", Days("00000001"));
            Assert.Equal("20260105:WD 20260106:WD", Days("00000002"));
            Assert.Equal("20260301:OLD", Days("00000003"));
        }

        [Fact]
        public void GeneratePersonalWSPeriod_ScheduleChangedWithinThePeriod_TakesEachDayFromItsOwnSchedule()
        {
            Db.Insert("PHRTMWSCAL", new[] { "20260105", "20260106", "20260107" }.Select(d => (object)new { Country = "0001", WorkScheduleType = "WS02", Year = "2026", DateSpecified = d, DayType = "NS" }).ToArray());
            // The schedule switches from WS01 to WS02 on 20260106, in the middle of the period.
            Db.Insert("PHRPA0025",
                new { EmployeeID = "00000001", StartDate = "20200101", EndDate = "20260105", WorkScheduleType = "WS01" },
                new { EmployeeID = "00000001", StartDate = "20260106", EndDate = "99991231", WorkScheduleType = "WS02" });
            SolreraMessage message = new SolreraMessage();

            // ToList runs the generation; its result is not checked.
            pws.GeneratePersonalWSPeriod("00000001", "", "20260101", "20260107", Db.Token, "TM01", ref message).ToList();

            // 20260105 comes from WS01, and 20260106 and 20260107 come from WS02.
            Assert.Equal("20250301:OLD 20260105:WD 20260106:NS 20260107:NS 20260301:OLD", Days("00000001"));
        }

        [Fact]
        public void GetPersonalCalendar_MarksOffDaysAndPublicHolidays()
        {
            // Each day type carries a flag, WORK, OFF or HOLIDAY.
            Db.Insert("PHRTMDAYTYP", new { DayType = "WD", Flag = "WORK" }, new { DayType = "OFF", Flag = "OFF" }, new { DayType = "PH", Flag = "HOLIDAY" });
            Db.Insert("PHRTMPUBHOL", new { PublicHoliday = "INDEP", Date = "0817", Fixed = "Yes", PublicHolidayDesc = "Independence Day" });
            // The 20251231 day lies outside 2026 and must not appear. The 20260817 day links to
            // holiday INDEP.
            Db.Insert("PHRPA0125",
                new { EmployeeID = "00000001", StartDate = "20251231", EndDate = "20251231", DayType = "WD" },
                new { EmployeeID = "00000001", StartDate = "20260105", EndDate = "20260105", DayType = "WD" },
                new { EmployeeID = "00000001", StartDate = "20260110", EndDate = "20260110", DayType = "OFF" },
                new { EmployeeID = "00000001", StartDate = "20260817", EndDate = "20260817", DayType = "PH", PublicHoliday = "INDEP" });

            List<CalendarDate> days = pws.GetPersonalCalendar("00000001", "2026").OrderBy(x => x.Date).ToList();

            // Each tooltip is the day type's meaning or the holiday's description, and the holiday
            // row alone is flagged as a public holiday.
            Assert.Equal(new[] { "01/05 Work Day False False", "01/10 Off Day True False", "08/17 Independence Day False True" },
                days.Select(x => x.Date.ToString("MM/dd") + " " + x.Tooltip + " " + x.IsDayOff + " " + x.IsPublicHoliday));
        }
    }
}
