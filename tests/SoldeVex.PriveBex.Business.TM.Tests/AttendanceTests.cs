/*
 * Tests for clocking in and out through TimeManagement, run as employee 00000001 signed in by
 * Db.Reset. Clock-in creates a single row in PHRPA0019 for today, and clock-out fills in its
 * EndTime. Misuse comes back as an error message read from PCMMESSAGE in the user's language, and
 * the tests check that nothing is written when that happens. The last test checks that
 * SolreraDataTable.Save throws on update and delete rows that cannot pick a single row, leaving
 * both tables as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Data.Access;
using Xunit;

namespace SoldeVex.PriveBex.Business.TM.Tests
{
    public class AttendanceTests
    {
        private readonly TimeManagement tm = new TimeManagement();

        public AttendanceTests()
        {
            Db.Reset("PHRPA0019", "PCMMESSAGE");
            // Admin's language is EN, so an ID row is present to show that the text is picked by
            // language.
            Db.Insert("PCMMESSAGE",
                new { MessageID = "TMABSCEK", LangId = "EN", MessageType = "Error", MessageText = "Already clocked in" },
                new { MessageID = "TMABSCEK", LangId = "ID", MessageType = "Error", MessageText = "Sudah absen masuk" },
                new { MessageID = "TMABSCEKTIME", LangId = "EN", MessageType = "Error", MessageText = "Not clocked in" },
                new { MessageID = "TMABSCEKOUT", LangId = "EN", MessageType = "Error", MessageText = "Already clocked out" });
        }

        private static Dictionary<string, object> Attendance()
        {
            // Single fails the test if the day has no attendance row or more than one.
            return Db.Rows("PHRPA0019").Single();
        }

        [Fact]
        public void ClockInThenOut_StoresTodaysRowWithBothTimes()
        {
            SolreraMessage message = new SolreraMessage();

            tm.ClockInAttendance(Db.Token, "ATT01", ref message);

            Dictionary<string, object> row = Attendance();
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), row["StartDate"]);
            Assert.Equal(row["StartDate"], row["EndDate"]);
            Assert.Equal("00000001", row["EmployeeID"]);
            Assert.Equal("ATT01", row["AttendanceType"]);
            Assert.Matches("^[0-2][0-9][0-5][0-9]$", row["StartTime"].ToString());
            // EndTime stays empty until clock-out.
            Assert.Equal("", row["EndTime"]);

            tm.ClockOutAttendance(Db.Token, "ATT01", ref message);

            Assert.Matches("^[0-2][0-9][0-5][0-9]$", Attendance()["EndTime"].ToString());
            Assert.Equal(MessageType.None, message.type);
        }

        [Fact]
        public void ClockInTwiceOrOutWithoutInOrTwice_ComesBackAsMessages()
        {
            SolreraMessage message = new SolreraMessage();
            // Clocking out before clocking in only sets the message and writes no row.
            tm.ClockOutAttendance(Db.Token, "ATT01", ref message);
            Assert.Equal("Not clocked in", message.text);
            Assert.Empty(Db.Rows("PHRPA0019"));

            tm.ClockInAttendance(Db.Token, "ATT01", ref message);
            tm.ClockInAttendance(Db.Token, "ATT01", ref message);
            Assert.Equal("Already clocked in", message.text);
            Assert.Equal(MessageType.Error, message.type);
            Assert.Single(Db.Rows("PHRPA0019"));

            tm.ClockOutAttendance(Db.Token, "ATT01", ref message);
            ((DatabaseBase)DatabaseFactory.Create()).Execute("UPDATE dbo.[PHRPA0019] SET [EndTime] = '0001'");
            tm.ClockOutAttendance(Db.Token, "ATT01", ref message);
            Assert.Equal("Already clocked out", message.text);
            Assert.Equal("0001", Attendance()["EndTime"]);
        }

        [Fact]
        public void SavingRowsThatDoNotNameTheirKey_ThrowsAndLeavesTheTableAsItWas()
        {
            Db.Reset("PHRPA0018");
            // The two rows differ only by AttendanceType.
            Db.Insert("PHRPA0019",
                new { EmployeeID = "00000001", StartDate = "20260105", EndDate = "20260105", AttendanceType = "ATT01", EndTime = "" },
                new { EmployeeID = "00000001", StartDate = "20260105", EndDate = "20260105", AttendanceType = "ATT02", EndTime = "" });
            Db.Insert("PHRPA0018", new { EmployeeID = "00000001", AbsenceType = "BL" }, new { EmployeeID = "00000002", AbsenceType = "BL" });
            IDatabase db = DatabaseFactory.Create();
            SolreraDataTable update = new SolreraDataTable(db, "PHRPA0019") { FieldStructure = db.GetTableStructure("PHRPA0019").ToList() };
            // The update row leaves out AttendanceType, so it matches both rows above.
            update.UpdateDataRows.Add(Db.Row(new { EmployeeID = "00000001", StartDate = "20260105", EndDate = "20260105", EndTime = "1700" }));
            SolreraDataTable delete = new SolreraDataTable(db, "PHRPA0018") { FieldStructure = db.GetTableStructure("PHRPA0018").ToList() };
            delete.DeleteDataRows.Add(Db.Row(new { EmployeeID = "00000001", AbsenceType = "BL" }));

            // Both saves must throw rather than change rows.
            Assert.Throws<InvalidOperationException>(() => update.Save());
            Assert.Throws<InvalidOperationException>(() => delete.Save());

            // Both attendance rows still have an empty EndTime, and both absence rows are still
            // there.
            Assert.All(Db.Rows("PHRPA0019"), row => Assert.Equal("", row["EndTime"]));
            Assert.Equal(2, Db.Rows("PHRPA0018").Count);
        }
    }
}
