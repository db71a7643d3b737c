/*
 * Tests how TimeManagement builds and reads the schedule calendar. Generation expands a weekly
 * rotation of day types into one PHRTMWSCAL row per day, either for the year or for a date range.
 * It marks public holidays as PH and replaces rows generated before. LoadWSCalender reads the
 * stored days back by schedule and country. GetDateWorkDays counts WORK-flagged days, from an
 * employee's personal day types if present or otherwise from the calendar of the employee's
 * schedule.
 */
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Data.Access;
using Xunit;

namespace SoldeVex.PriveBex.Business.TM.Tests
{
    public class WorkScheduleCalendarTests
    {
        public WorkScheduleCalendarTests()
        {
            // Every table read by generation and counting is emptied, so each test starts from its
            // own data.
            Db.Reset("PHRTMWSCAL", "PHRTMWSGEN", "PHRTMHOLCAL", "PHRTMPUBHOL", "PHRTMDAYTYP", "PHRPA0025", "PHRPA0125");
            Rotation("WD");
            // INDEP is dated for 2026 only. The NEWYEAR row is dated 2000, yet with the fixed
            // "0101" holiday below the by-year test still expects PH on 20260101.
            Db.Insert("PHRTMHOLCAL",
                new { Date = "20260817", Country = "0001", PublicHoliday = "INDEP", DayType = "PH" },
                new { Date = "20000101", Country = "0001", PublicHoliday = "NEWYEAR", DayType = "PH" });
            Db.Insert("PHRTMPUBHOL", new { PublicHoliday = "NEWYEAR", Date = "0101", Fixed = "Yes", PublicHolidayDesc = "New Year" });
        }

        /// <summary>
        /// A weekly rotation valid today: Monday to Friday of workDay, the weekend OFF.
        /// </summary>
        private static void Rotation(string workDay)
        {
            // Reset first so that a second call replaces the rotation instead of adding another
            // week for WS01.
            Db.Reset("PHRTMWSGEN");
            Db.Insert("PHRTMWSGEN", Enumerable.Range(1, 7).Select(day => (object)new
            {
                // Days 1 to 5 take workDay and days 6 and 7 are OFF. The by-year test shows day 1
                // falling on Monday: 20260105 is WD and Saturday 20260110 is OFF.
                WorkScheduleType = "WS01", StartDate = "20000101", EndDate = "99991231", SequenceDay = day.ToString(), DayType = day <= 5 ? workDay : "OFF"
            }).ToArray());
        }

        /// <summary>
        /// idType "0" generates the year 2026, and "1" generates only begda to endda, for WS01 and
        /// country 0001.
        /// </summary>
        private static SolreraMessage Generate(string idType, string begda, string endda, bool simulate = false, string token = Db.Token)
        {
            SolreraMessage message = new SolreraMessage();
            new TimeManagement().GenerateWSCalender(DatabaseFactory.Create(), "WS01", idType, "2026", begda, endda, "0001", false, simulate, token, ref message);
            return message;
        }

        private static Dictionary<string, string> DayTypes()
        {
            // ToDictionary throws on a repeated date, so a duplicate day row fails the test.
            return Db.Rows("PHRTMWSCAL").ToDictionary(x => x["DateSpecified"].ToString(), x => x["DayType"].ToString());
        }

        [Fact]
        public void GenerateByYear_StoresEveryDayWithItsDayType_AndReplacesTheYear()
        {
            Generate("0", "", "");
            // The second run must replace the year, not add to it.
            Generate("0", "", "");

            Dictionary<string, string> days = DayTypes();
            // 2026 is not a leap year, so there are 365 rows.
            Assert.Equal(365, days.Count);
            Assert.Equal("WD", days["20260105"]);
            Assert.Equal("WD", days["20260109"]);
            Assert.Equal("OFF", days["20260110"]);
            Assert.Equal("OFF", days["20261227"]);
            Assert.Equal("PH", days["20260817"]);
            Assert.Equal("PH", days["20260101"]);
            Dictionary<string, object> holiday = Db.Rows("PHRTMWSCAL", "[DateSpecified] = '20260101'").Single();
            // The holiday row also keeps the holiday code, the year and the creating user.
            Assert.Equal("NEWYEAR", holiday["PublicHoliday"]);
            Assert.Equal("2026", holiday["Year"]);
            Assert.Equal("admin", holiday["CreateBy"]);
        }

        [Fact]
        public void GenerateByRange_ReplacesOnlyTheRange()
        {
            Generate("0", "", "");
            Rotation("HALF");

            // 2 to 6 March 2026 is Monday to Friday, all HALF under the new rotation.
            Generate("1", "20260302", "20260306");

            Dictionary<string, string> days = DayTypes();
            Assert.Equal(365, days.Count);
            Assert.Equal("HALF", days["20260302"]);
            Assert.Equal("HALF", days["20260306"]);
            // The Friday before and the Monday after keep WD from the first run, and the count
            // stays 365.
            Assert.Equal("WD", days["20260227"]);
            Assert.Equal("WD", days["20260309"]);
        }

        [Fact]
        public void SimulateAndUnknownToken_StoreNothing()
        {
            Assert.Equal(MessageType.None, Generate("0", "", "", simulate: true).type);
            Assert.Empty(Db.Rows("PHRTMWSCAL"));

            // An unknown token gives an error, and nothing is stored.
            SolreraMessage message = Generate("0", "", "", token: "not-signed-in");
            Assert.Equal(MessageType.Error, message.type);
            Assert.Contains("not signed in", message.text);
            Assert.Empty(Db.Rows("PHRTMWSCAL"));
        }

        [Fact]
        public void LoadWSCalender_ReturnsTheDaysOfTheTypeAndCountry()
        {
            // The three rows share date and day type and differ only in country or schedule, so
            // only one fits both filters.
            Db.Insert("PHRTMWSCAL",
                new { Country = "0001", WorkScheduleType = "WS01", Year = "2026", DateSpecified = "20260105", DayType = "WD" },
                new { Country = "0002", WorkScheduleType = "WS01", Year = "2026", DateSpecified = "20260105", DayType = "WD" },
                new { Country = "0001", WorkScheduleType = "WS02", Year = "2026", DateSpecified = "20260105", DayType = "WD" });

            SolreraMessage message = new SolreraMessage();
            List<Dictionary<string, object>> days = new TimeManagement().LoadWSCalender(DatabaseFactory.Create(), "WS01", "0001", ref message).ToList();

            Assert.Equal("20260105", days.Single()["DateSpecified"]);
            Assert.Equal("0001", days.Single()["Country"]);
        }

        [Fact]
        public void GetDateWorkDays_CountsThePersonalScheduleElseTheCalendar()
        {
            // Only WD is flagged WORK.
            Db.Insert("PHRTMDAYTYP", new { DayType = "WD", Flag = "WORK" }, new { DayType = "OFF", Flag = "OFF" }, new { DayType = "PH", Flag = "HOLIDAY" });
            Db.Insert("PHRPA0025",
                new { EmployeeID = "00000001", StartDate = "20260101", EndDate = "20261231", WorkScheduleType = "WS01" },
                new { EmployeeID = "00000002", StartDate = "20260101", EndDate = "20261231", WorkScheduleType = "WS01" });
            Generate("0", "", "");
            Db.Insert("PHRPA0125",
                new { EmployeeID = "00000001", StartDate = "20260105", EndDate = "20260105", DayType = "WD" },
                new { EmployeeID = "00000001", StartDate = "20260106", EndDate = "20260106", DayType = "OFF" },
                new { EmployeeID = "00000001", StartDate = "20260107", EndDate = "20260107", DayType = "WD" });
            TimeManagement tm = new TimeManagement();

            // Only employee 1's personal WD days 5 and 7 count. Days 8 and 9, WD in the calendar,
            // are not added.
            Assert.Equal(2, tm.GetDateWorkDays("00000001", "20260105", "20260111"));
            // Employee 2 has no personal rows, so the calendar gives Monday to Friday, which is 5.
            Assert.Equal(5, tm.GetDateWorkDays("00000002", "20260105", "20260111"));
            // 17 August is PH and 22 to 23 are OFF, leaving 18 to 21, which is 4.
            Assert.Equal(4, tm.GetDateWorkDays("00000002", "20260817", "20260823"));
            // Employee 3 has no schedule row.
            Assert.Equal(0, tm.GetDateWorkDays("00000003", "20260105", "20260111"));
        }
    }
}
