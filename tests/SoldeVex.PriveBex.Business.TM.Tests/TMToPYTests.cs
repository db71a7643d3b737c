/*
 * Exercises TMToPY, which stages employee master data and computed figures in a table and then
 * posts them to payroll. A variant is a set of rows from the figure table, and each row names a
 * target field. A row either copies the master field of that name or calls a method found by
 * assembly, class and method name, here one of the Figures methods. Viewing, listing, deleting and
 * posting all work on the rows that Stage leaves behind, so those tests stage first. Posting
 * writes payroll figures as wage rows, adds absence-quota figures to quota rows and stamps the
 * payroll date on the staged rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SoldeVex.PriveBex.Business.TM.Entities;
using SoldeVex.PriveBex.Core.Application.Message;
using Xunit;

namespace SoldeVex.PriveBex.Business.TM.Tests
{
    /// <summary>
    /// Figure methods, as a customer configures them: each takes the employee's row.
    /// </summary>
    public class Figures
    {
        /// <summary>
        /// For the expected 1500 to appear, staging must pass the figure's wage type in the row it
        /// hands over. Every other case gives "0".
        /// </summary>
        public string Overtime(Dictionary<string, object> employee)
        {
            return employee["EmployeeID"].ToString() == "00000001" && employee["WageType"].ToString() == "OT" ? "1500" : "0";
        }

        /// <summary>
        /// Posting adds these days to the CL quota.
        /// </summary>
        public string LeaveDays(Dictionary<string, object> employee)
        {
            return employee["EmployeeID"].ToString() == "00000001" ? "2" : employee["EmployeeID"].ToString() == "00000002" ? "1" : "0";
        }

        /// <summary>
        /// The test expects this exception text to come back as the staging message.
        /// </summary>
        public string Broken(Dictionary<string, object> employee)
        {
            throw new InvalidOperationException("No overtime rule for " + employee["EmployeeID"]);
        }
    }

    public class TMToPYTests
    {
        /// <summary>
        /// The figure rows carry these names so that their methods resolve to Figures in this test
        /// assembly.
        /// </summary>
        private const string Assembly = "SoldeVex.PriveBex.Business.TM.Tests";
        private const string Class = "SoldeVex.PriveBex.Business.TM.Tests.Figures";
        private readonly TMToPY py = new TMToPY();

        /// <summary>
        /// Active employees 1 and 2 and inactive 3, employee 2 in payroll grade G2. Variant V1 copies the master data and takes
        /// overtime (a payroll figure of wage type OT) and leave days (an absence quota figure of type CL)
        /// from figure methods; variant V9 has a figure method that throws. Employee 1 holds CL 12/10 for
        /// 2026; employee 2, hired on 15 January 2026, holds no quota.
        /// </summary>
        public TMToPYTests()
        {
            Db.Reset("PHRPA0001", "PHRPA0002", "PHRPA0003", "PHRPA0005", "PHRPA0015", "PHRPA0017", "PHRPA0025", "PHRPYCU0300", "PHRPYTMTOPY", "PHRPYTR0800");
            foreach (string employee in new[] { "00000001", "00000002", "00000003" })
            {
                Db.Insert("PHRPA0001", new { EmployeeID = employee, StartDate = "20000101", EndDate = "99991231", FullName = "Name " + employee });
                // Employee 3 is INACTIVE, so the ACTIVE filter passed by every call leaves it out.
                Db.Insert("PHRPA0002", new { EmployeeID = employee, StartDate = "20000101", EndDate = "99991231", CompanyID = "C1", EmployeeStatus = employee == "00000003" ? "INACTIVE" : "ACTIVE" });
                Db.Insert("PHRPA0003", new { EmployeeID = employee, StartDate = "20000101", EndDate = "99991231", PayrollGrade = employee == "00000002" ? "G2" : "G1" });
                Db.Insert("PHRPA0025", new { EmployeeID = employee, StartDate = "20000101", EndDate = "99991231", WorkScheduleType = "WS01" });
            }
            // Employee 2's hiring date falls inside the January 2026 period, and that is what
            // gives it a new quota from that day when posted.
            Db.Insert("PHRPA0015",
                new { EmployeeID = "00000001", StartDate = "20000101", EndDate = "99991231", HiringDate = "20150310" },
                new { EmployeeID = "00000002", StartDate = "20000101", EndDate = "99991231", HiringDate = "20260115" });
            Db.Insert("PHRPA0017", new { EmployeeID = "00000001", StartDate = "20260101", EndDate = "20261231", AbsenceQuotaType = "CL", StartDeduction = "20260101", EndDeduction = "20270331", OriginalQuota = 12, RemainQuota = 10 });
            // On the posted OT wage row, the Flag and Overwrite values come from this row, not
            // from the figure's Flag "Amount".
            Db.Insert("PHRPYCU0300", new { WageTypeDefinition = "OT", Valuation = "AMT", Overwrite = "1" });
            string[] fields = { "EmployeeID", "StartDate", "EndDate", "EmployeeStatus", "CompanyID", "WorkScheduleType" };
            // Sequences 1 to 6 of V1 copy these master fields one to one.
            Db.Insert("PHRPYTMTOPY", fields.Select((f, i) => Figure("V1", i + 1, f)).ToArray());
            // The structure test shows the "*" row joining V1. Sequence 8 belongs to V2 and 11 is
            // inactive, so neither reaches V1 and Broken never runs there. V9 makes Broken active.
            Db.Insert("PHRPYTMTOPY",
                Figure("*", 7, "PayrollGrade"),
                Figure("V2", 8, "EmployeeArea"),
                Figure("V1", 9, "AdditionalField1", "Overtime", payroll: "1", wageType: "OT"),
                Figure("V1", 10, "AdditionalField2", "LeaveDays", absenceQuota: "1", absenceType: "CL"),
                Figure("V1", 11, "AdditionalField3", "Broken", status: "0"),
                Figure("V9", 1, "EmployeeID"),
                Figure("V9", 2, "AdditionalField3", "Broken"));
        }

        /// <summary>
        /// An empty method leaves assembly and class blank. The figure name is "F" plus the
        /// sequence, for example "F9".
        /// </summary>
        private static object Figure(string variant, int sequence, string target, string method = "", string status = "1", string payroll = "0", string wageType = "", string absenceQuota = "0", string absenceType = "")
        {
            return new
            {
                Variant = variant, Sequence = sequence, Figure = "F" + sequence, FieldTarget = target, Status = status, Payroll = payroll, WageType = wageType,
                Flag = "Amount", Currency = "IDR", AbsenceQuota = absenceQuota, AbsenceType = absenceType, DLLName = method == "" ? "" : Assembly, NameSpace = method == "" ? "" : Class, MethodName = method
            };
        }

        /// <summary>
        /// Stages January 2026 for ACTIVE employees. On a "1" result it returns the message, which
        /// tests expect to be empty. Any other result is prefixed "failed: " so the assertion shows
        /// why.
        /// </summary>
        private string Stage(string variant = "V1")
        {
            string message = string.Empty;
            string result = py.Get_Execute_MD_To_Payroll("20260101", "20260131", "", "", "", "", "", "ACTIVE", "", "", "", "", "", "", "", "", "", variant, Db.Token, ref message);
            return result == "1" ? message : "failed: " + message;
        }

        /// <summary>
        /// Posts the staged V1 rows with payroll date 20260131. employeeFrom narrows the selection.
        /// </summary>
        private SolreraResult Post(string employeeFrom = "")
        {
            long total = 0;
            SolreraResult result = new SolreraResult();
            py.SaveToPayroll("20260101", "20260131", "", "", "", "", "", "ACTIVE", employeeFrom, "", "20260131", "", "", "", "", "", "", "V1", Db.Token, ref total, ref result);
            return result;
        }

        /// <summary>
        /// ToDictionary throws on a repeated employee ID, so this also checks that there is one
        /// staged row per employee.
        /// </summary>
        private static Dictionary<string, Dictionary<string, object>> Staged()
        {
            return Db.Rows("PHRPYTR0800").ToDictionary(x => x["EmployeeID"].ToString());
        }

        [Fact]
        public void GetFigureStructure_ReturnsTheActiveFiguresOfTheVariantInSequence()
        {
            FigureResult<FigureStruture> figures = py.GetFigureStructure("V1");

            Assert.True(figures.success);
            // Sequence 8 is V2 and 11 is inactive, so the list jumps from 7 to 9.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 9, 10 }, figures.data.column.Select(x => x.Sequence));
            V_FigureStructure overtime = figures.data.column.Single(x => x.Sequence == 9);
            Assert.Equal("Overtime", overtime.MethodName);
            Assert.Equal("OT", overtime.WageType);
            Assert.Equal("*", figures.data.column.Single(x => x.Sequence == 7).Variant);
        }

        [Fact]
        public void GetFigureStructure_FigureWithoutSequence_ReportsFailure()
        {
            // A figure with no Sequence must make the whole structure fail rather than be skipped.
            Db.Insert("PHRPYTMTOPY", new { Variant = "V3", Figure = "F1", FieldTarget = "EmployeeID", Status = "1" });

            Assert.False(py.GetFigureStructure("V3").success);
        }

        [Fact]
        public void Stage_BuildsOneRowPerEmployeeFromMasterDataAndFigureMethods_ReplacingTheEarlierRow()
        {
            // A stale row for employee 1 with other dates. After staging, only the new row may
            // remain.
            Db.Insert("PHRPYTR0800", new { EmployeeID = "00000001", StartDate = "20260115", EndDate = "20260131", Variant = "V1", AdditionalField1 = "old" });

            Assert.Equal("", Stage());

            Dictionary<string, Dictionary<string, object>> staged = Staged();
            // Employee 3 is inactive and gets no row.
            Assert.Equal(new[] { "00000001", "00000002" }, staged.Keys.OrderBy(x => x));
            Dictionary<string, object> first = staged["00000001"];
            Assert.Equal("20260101", first["StartDate"]);
            Assert.Equal("20260131", first["EndDate"]);
            Assert.Equal("C1", first["CompanyID"]);
            Assert.Equal("WS01", first["WorkScheduleType"]);
            // This value comes from the "*" figure.
            Assert.Equal("G1", first["PayrollGrade"]);
            // 1500 comes from Overtime and "2" from LeaveDays, both called by name.
            Assert.Equal("1500", first["AdditionalField1"]);
            Assert.Equal("2", first["AdditionalField2"]);
            // Employee 1 has an OT amount and is flagged for payroll. Employee 2, whose figure is
            // "0", is not flagged, yet both are marked TM.
            Assert.Equal("1", first["Payroll"]);
            Assert.Equal("1", first["TM"]);
            Assert.Equal("admin", first["CreateBy"]);
            Assert.Equal("0", staged["00000002"]["Payroll"]);
            Assert.Equal("1", staged["00000002"]["TM"]);
        }

        [Fact]
        public void Stage_FigureMethodThatThrows_ComesBackInTheMessage()
        {
            // The exception raised for employee 1 comes back as the message with a non-"1" result.
            Assert.Equal("failed: No overtime rule for 00000001", Stage("V9"));
        }

        [Fact]
        public void GetViewMDToPayroll_ReturnsThePageOfTheStagedRowsOfTheFilter()
        {
            Stage();
            string message = string.Empty;
            long total = 0;
            // Empty start and limit mean no paging. total is set to the count for the whole
            // filter, not for the page.
            string View(string start, string limit, string employee, string grade = "") => string.Join(",", py.Get_View_MD_to_Payroll(start, limit, "20260101", "20260131", "", "", "", "", "", "ACTIVE",
                employee, "", "", "", "", "", "", grade, "", "V1", ref message, ref total).Cast<Dictionary<string, object>>().Select(x => x["EmployeeID"]));

            Assert.Equal("00000002", View("0", "10", "00000002"));
            Assert.Equal(1, total);
            string all = View("", "", "");
            Assert.Equal(2, total);
            // Page 1 of size 1 is the second row of the unpaged list, while total still counts
            // both rows.
            Assert.Equal(all.Split(',')[1], View("1", "1", ""));
            Assert.Equal(2, total);
            // Only employee 2 holds grade G2.
            Assert.Equal("00000002", View("", "", "", "G2"));
        }

        [Fact]
        public void GetEmployeeDataTableNoLimit_ReturnsTheStagedRowsWithTheirNames()
        {
            Stage();

            // The table adds each employee's FullName to the staged row.
            DataTable table = py.GetEmployeeDataTableNoLimit("20260101", "20260131", "", "", "", "", "", "ACTIVE", "", "", "", "", "", "", "", "", "", "V1");

            // Sorted because row order is not asserted.
            Assert.Equal(new[] { "00000001 Name 00000001 1500", "00000002 Name 00000002 0" },
                table.Rows.Cast<DataRow>().Select(x => x["EmployeeID"] + " " + x["FullName"] + " " + x["AdditionalField1"]).OrderBy(x => x));
        }

        [Fact]
        public void SaveToPayroll_PostsThePayrollFiguresAndStampsThePayrollDate()
        {
            Stage();

            SolreraResult result = Post();

            Assert.Null(result.message.text);
            // Only employee 1 has a nonzero OT figure, and the filter picks its single wage row.
            Dictionary<string, object> wage = Db.Rows("PHRPA0005", "[EmployeeID] = '00000001'").Single();
            Assert.Equal("00000001", wage["EmployeeID"]);
            // The wage row starts on the payroll date passed to SaveToPayroll, not on the period
            // start.
            Assert.Equal("20260131", wage["StartDate"]);
            Assert.Equal("OT", wage["WageType"]);
            Assert.Equal(1500m, wage["Amount"]);
            Assert.Equal(1m, wage["Number"]);
            Assert.Equal("IDR", wage["Currency"]);
            // AMT and Overwrite 1 come from the PHRPYCU0300 row for OT.
            Assert.Equal("AMT", wage["Flag"]);
            Assert.Equal("1", wage["Overwrite"]);
            Assert.All(Staged().Values, x => Assert.Equal("20260131", x["PayrollDate"]));
            Dictionary<string, Dictionary<string, object>> quotas = Db.Rows("PHRPA0017").ToDictionary(x => x["EmployeeID"].ToString());
            // The existing CL row gains 2 leave days: 12 becomes 14 and 10 becomes 12, and the
            // start date is unchanged.
            Assert.Equal("20260101 CL 14 12", string.Join(" ", new[] { "StartDate", "AbsenceQuotaType", "OriginalQuota", "RemainQuota" }.Select(f => quotas["00000001"][f])));
            // Employee 2 had no quota, so a new CL row runs from hiring, 20260115, to the period
            // end. Its deduction starts at hiring, and its 1 leave day is both original and
            // remaining.
            Assert.Equal("20260115 20260131 CL 20260115 1 1", string.Join(" ", new[] { "StartDate", "EndDate", "AbsenceQuotaType", "StartDeduction", "OriginalQuota", "RemainQuota" }.Select(f => quotas["00000002"][f])));
        }

        [Fact]
        public void SaveToPayroll_NoStagedEmployeeInTheSelection_ReportsNoData()
        {
            Stage();

            // No staged row matches this ID, so data is "0" and no error text is set.
            SolreraResult result = Post("00000009");

            Assert.Equal("0", result.data);
            Assert.Null(result.message.text);
        }

        [Fact]
        public void SaveToPayroll_EmployeeWithoutHiringRecord_GetsNoNewQuotaAndTheRestIsPosted()
        {
            Stage();
            // The hiring records are removed after staging, so only posting sees them missing.
            Db.Reset("PHRPA0015");

            SolreraResult result = Post();

            Assert.Null(result.message.text);
            // Employee 1 still grows to 14, but employee 2 gets no quota row, and both staged rows
            // are still stamped.
            Assert.Equal(new[] { "00000001 14" }, Db.Rows("PHRPA0017").Select(x => x["EmployeeID"] + " " + x["OriginalQuota"]));
            Assert.All(Staged().Values, x => Assert.Equal("20260131", x["PayrollDate"]));
        }

        [Fact]
        public void DeleteRecordMdToPayroll_DeletesTheStagedRowsOfTheFilter()
        {
            Stage();
            string message = string.Empty;

            // Only employee 1's staged row in the V1 period matches. Employee 2's row stays.
            py.DeleteRecordMdToPayroll("20260101", "20260131", "", "", "", "", "", "ACTIVE", "00000001", "", "", "", "", "", "", "", "", "V1", ref message);

            Assert.Equal(new[] { "00000002" }, Staged().Keys);
        }

        [Fact]
        public void InvokeFigureMethod_CallsTheMethodByName()
        {
            string message = string.Empty;
            Dictionary<string, object> employee = new Dictionary<string, object> { { "EmployeeID", "00000001" } };

            // LeaveDays is given the employee row, and a successful call leaves message empty.
            Assert.Equal("2", py.InvokeFigureMethod(Assembly, Class, "LeaveDays", 1, employee, ref message));
            Assert.Equal("", message);
        }
    }
}
