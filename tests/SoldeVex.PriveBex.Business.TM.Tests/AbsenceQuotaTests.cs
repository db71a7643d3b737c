/*
 * Tests for TimeManagement.GenerateAbsenceQuota against a small staff of five employees, set up
 * anew before each test. The first mode ("0") proposes a quota for each employee, based on
 * completed years of service. The second mode ("1") proposes a quota for the anniversary year that
 * starts in the hiring month. The tests check which employees are proposed, the derived dates, the
 * prorating of a hire made partway through the year, each filter, and bad input being reported
 * through the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Data.Access;
using Xunit;

namespace SoldeVex.PriveBex.Business.TM.Tests
{
    public class AbsenceQuotaTests
    {
        /// <summary>
        /// Admin may see employees 1 to 4 in menu TM02, not 5. Hired: 1 on 10 March 2015; 2 on 1 June 2020,
        /// but its date of type 01 (the hiring date code) is 1 January 2023; 3 on 1 March 2026; 4 on
        /// 15 August 2018, and 4 already holds quota AL for 2026; 5 on 1 January 2010. Grades are G1 to G5;
        /// 1 had G0 until 2021.
        /// </summary>
        public AbsenceQuotaTests()
        {
            Db.Reset("PCMAUTHEMP", "PCMEPGENPARAM", "PHRPA0001", "PHRPA0002", "PHRPA0003", "PHRPA0015", "PHRPA0017", "PHRPA0039");
            string[] employees = { "00000001", "00000002", "00000003", "00000004", "00000005" };
            Db.Insert("PCMAUTHEMP", employees.Take(4).Select(e => (object)new { UserID = "admin", MenuID = "TM02", EmployeeID = e }).ToArray());
            Db.Insert("PCMEPGENPARAM",
                new { Parameter = "DATE_SPESIFICATION_HIRING_DATE_CODE", Value1 = "01" },
                new { Parameter = "GENLEAVEQUOTAPRORATE", Value1 = "1" });
            Db.Insert("PHRPA0001", employees.Select(e => (object)new { EmployeeID = e, StartDate = "20000101", EndDate = "99991231", FullName = "Name " + e }).ToArray());
            Db.Insert("PHRPA0002", employees.Select(e => (object)new
            {
                EmployeeID = e, StartDate = "20000101", EndDate = "99991231", EmployeeType = e == "00000002" ? "CONTRACT" : "PERMANENT", EmployeeSubType = "S1"
            }).ToArray());
            // The grade is "G" plus the last digit of the ID, so employee 00000003 gets G3; for
            // employee 00000001 this row covers only 2022 onward.
            Db.Insert("PHRPA0003", employees.Select(e => (object)new { EmployeeID = e, StartDate = e == "00000001" ? "20220101" : "20000101", EndDate = "99991231", PayrollGrade = "G" + e.Substring(7) }).ToArray());
            // A second, earlier grade row for employee 00000001. If both rows were joined,
            // 00000001 would come back twice and the Single call in Of would throw, so only the
            // grade current for the period may count.
            Db.Insert("PHRPA0003", new { EmployeeID = "00000001", StartDate = "20000101", EndDate = "20211231", PayrollGrade = "G0" });
            Db.Insert("PHRPA0015",
                new { EmployeeID = "00000001", HiringDate = "20150310" },
                new { EmployeeID = "00000002", HiringDate = "20200601" },
                new { EmployeeID = "00000003", HiringDate = "20260301" },
                new { EmployeeID = "00000004", HiringDate = "20180815" },
                new { EmployeeID = "00000005", HiringDate = "20100101" });
            // This date of type 01 outranks the PHRPA0015 hiring date of employee 00000002. From 1
            // January 2023 to 2026 that gives the 3 years that the first test asserts.
            Db.Insert("PHRPA0039", new { EmployeeID = "00000002", DateType = "01", Date = "20230101" });
            // Holding quota AL for 2026 is what keeps employee 00000004 out of every proposal,
            // even though admin may see it.
            Db.Insert("PHRPA0017", new { EmployeeID = "00000004", StartDate = "20260101", EndDate = "20261231", AbsenceQuotaType = "AL" });
        }

        /// <summary>
        /// The optional arguments default to no filter, with years of service 0 to 50; tests pass
        /// only the filter they exercise.
        /// </summary>
        private static List<Dictionary<string, object>> Generate(string type, string startDeduction, string yosMin = "0", string yosMax = "50",
            string empType = "", string gradeStart = "", string gradeEnd = "", string empStart = "", string empEnd = "")
        {
            SolreraMessage message = new SolreraMessage();
            List<Dictionary<string, object>> rows = new TimeManagement().GenerateAbsenceQuota(DatabaseFactory.Create(), "TM02", type, "20260101", "20261231", "202601", "202603",
                yosMin, yosMax, startDeduction, "3", "AL", "12", empType, "", gradeStart, gradeEnd, empStart, empEnd, Db.Token, ref message).ToList();
            // Any message text, even a warning, fails the calling test.
            Assert.Null(message.text);
            return rows;
        }

        private static Dictionary<string, object> Of(List<Dictionary<string, object>> rows, string employee)
        {
            // Single makes the test fail if the employee is missing or appears more than once.
            return rows.Single(x => x["EmployeeID"].ToString() == employee);
        }

        [Fact]
        public void ByEmployee_ProposesTheQuotaByYearsOfService()
        {
            List<Dictionary<string, object>> rows = Generate("0", "0");

            // 00000004 is missing because it already holds AL, and 00000005 because admin is not
            // authorized for it in TM02.
            Assert.Equal(new[] { "00000001", "00000002", "00000003" }, rows.Select(x => x["EmployeeID"].ToString()).OrderBy(x => x));
            Dictionary<string, object> first = Of(rows, "00000001");
            // Hired 10 March 2015 and counted at 1 January 2026, the employee has ten full years;
            // the anniversary in March does not count yet.
            Assert.Equal(10, Convert.ToInt32(first["YearOfService"]));
            Assert.Equal("20150310", first["HiringDate"]);
            Assert.Equal(12m, Convert.ToDecimal(first["OriginalQuota"]));
            Assert.Equal(12, Convert.ToInt32(first["RemainQuota"]));
            Assert.Equal("20260101", first["StartDeduction"]);
            Assert.Equal("20270331", first["EndDeduction"]);
            Assert.Equal("AL", first["AbsenceQuotaType"]);
            Assert.Equal("admin", first["CreateBy"]);
            Assert.Equal(3, Convert.ToInt32(Of(rows, "00000002")["YearOfService"]));
        }

        [Fact]
        public void ByEmployee_ProratesAHireAfterTheFirstMonthWhenTheParameterSaysSo()
        {
            Dictionary<string, object> hired = Of(Generate("0", "0"), "00000003");
            // Hired 1 March 2026, the employee works March to December, which is 10 of 12 months:
            // 12 × 10 / 12 = 10.
            Assert.Equal(10m, Convert.ToDecimal(hired["OriginalQuota"]));
            Assert.Equal(10, Convert.ToInt32(hired["RemainQuota"]));

            ((DatabaseBase)DatabaseFactory.Create()).Execute("UPDATE dbo.[PCMEPGENPARAM] SET [Value1] = '0' WHERE [Parameter] = 'GENLEAVEQUOTAPRORATE'");
            // With GENLEAVEQUOTAPRORATE set to 0, the same hire gets the full 12.
            Assert.Equal(12m, Convert.ToDecimal(Of(Generate("0", "0"), "00000003")["OriginalQuota"]));
        }

        [Fact]
        public void ByEmployee_FiltersNarrowTheList()
        {
            string Ids(List<Dictionary<string, object>> rows) => string.Join(",", rows.Select(x => x["EmployeeID"]).OrderBy(x => x));

            // Years of service are 10, 3 and 0, so only the 3 of 00000002 falls within 1 to 5.
            Assert.Equal("00000002", Ids(Generate("0", "0", yosMin: "1", yosMax: "5")));
            Assert.Equal("00000001,00000003", Ids(Generate("0", "0", empType: "PERMANENT")));
            // 00000001 is G1 for the period, so its earlier G0 row must not bring it into G2 to
            // G3.
            Assert.Equal("00000002,00000003", Ids(Generate("0", "0", gradeStart: "G2", gradeEnd: "G3")));
            Assert.Equal("00000001,00000002", Ids(Generate("0", "0", empStart: "00000001", empEnd: "00000002")));
        }

        [Fact]
        public void ByHiringPeriod_ProposesTheAnniversaryYear()
        {
            List<Dictionary<string, object>> rows = Generate("1", "1");

            Assert.Equal(new[] { "00000001", "00000002", "00000003" }, rows.Select(x => x["EmployeeID"].ToString()).OrderBy(x => x));
            Dictionary<string, object> first = Of(rows, "00000001");
            // Mode 1 counts to the anniversary on 10 March 2026, which gives 11 years rather than
            // the 10 of mode 0.
            Assert.Equal(11, Convert.ToInt32(first["YearOfService"]));
            Assert.Equal("03", first["HiringMonth"]);
            Assert.Equal("20260301", first["StartDate"]);
            // The anniversary year runs from the first of the hiring month to the last day before
            // it a year later; 2027 is not a leap year, so it ends on the 28th.
            Assert.Equal("20270228", first["EndDate"]);
            Assert.Equal("20260401", first["StartDeduction"]);
            Assert.Equal("20270528", first["EndDeduction"]);
            // In this mode the quota comes back as the string "12", not as a number.
            Assert.Equal("12", first["OriginalQuota"]);
            Dictionary<string, object> january = Of(rows, "00000002");
            // 00000002 takes January from its type 01 date, so its anniversary year is the
            // calendar year.
            Assert.Equal("20260101", january["StartDate"]);
            Assert.Equal("20261231", january["EndDate"]);
            Assert.Equal("20270331", january["EndDeduction"]);
        }

        [Fact]
        public void WrongInput_ComesBackInErrorMessage()
        {
            SolreraMessage message = new SolreraMessage();
            // "x" goes in the position that Generate fills with startDeduction, and both month
            // arguments are left empty.
            IEnumerable<Dictionary<string, object>> rows = new TimeManagement().GenerateAbsenceQuota(DatabaseFactory.Create(), "TM02", "0", "20260101", "20261231", "", "",
                "0", "50", "x", "3", "AL", "12", "", "", "", "", "", "", Db.Token, ref message);

            Assert.Empty(rows);
            Assert.Equal(MessageType.Error, message.type);
            // The message quotes the input that was rejected.
            Assert.Contains("'x'", message.text);
        }
    }
}
