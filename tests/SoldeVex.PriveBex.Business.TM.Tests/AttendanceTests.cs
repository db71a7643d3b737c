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
            Db.Insert("PCMMESSAGE",
                new { MessageID = "TMABSCEK", LangId = "EN", MessageType = "Error", MessageText = "Already clocked in" },
                new { MessageID = "TMABSCEK", LangId = "ID", MessageType = "Error", MessageText = "Sudah absen masuk" },
                new { MessageID = "TMABSCEKTIME", LangId = "EN", MessageType = "Error", MessageText = "Not clocked in" },
                new { MessageID = "TMABSCEKOUT", LangId = "EN", MessageType = "Error", MessageText = "Already clocked out" });
        }

        private static Dictionary<string, object> Attendance()
        {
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
            Assert.Equal("", row["EndTime"]);

            tm.ClockOutAttendance(Db.Token, "ATT01", ref message);

            Assert.Matches("^[0-2][0-9][0-5][0-9]$", Attendance()["EndTime"].ToString());
            Assert.Equal(MessageType.None, message.type);
        }

        [Fact]
        public void ClockInTwiceOrOutWithoutInOrTwice_ComesBackAsMessages()
        {
            SolreraMessage message = new SolreraMessage();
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
    }
}
