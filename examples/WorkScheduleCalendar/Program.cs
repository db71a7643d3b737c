// Example: a host generates this year's work-schedule calendar of schedule EX01 and reads it back.
// Run ./stubs/SqlServer/start.sh first: the database here is the SQL Server stand-in.
using System;
using System.Data.Common;
using System.Linq;
using SoldeVex.PriveBex.Business.TM;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Data.Access;
using SqlServerStandIn;

// The host registers its SQL Server provider; here it is the stand-in.
DbProviderFactories.RegisterFactory(DbAccess.ProviderName, StandInFactory.Instance);

// What sign-in and the HR administrator would have stored: a signed-in user and a weekly rotation.
DatabaseBase db = (DatabaseBase)DatabaseFactory.Create();
db.Execute("DELETE FROM dbo.[PCMUSERTOKEN] WHERE [Token] = 'example'");
db.Execute("INSERT INTO dbo.[PCMUSERTOKEN] ([Token], [UserName], [EmployeeID], [LangId]) VALUES ('example', 'example', '00000001', 'EN')");
db.Execute("DELETE FROM dbo.[PHRTMWSGEN] WHERE [WorkScheduleType] = 'EX01'");
for (int day = 1; day <= 7; day++)
{
    db.Execute("INSERT INTO dbo.[PHRTMWSGEN] ([WorkScheduleType], [StartDate], [EndDate], [SequenceDay], [DayType]) VALUES ('EX01', '20000101', '99991231', '"
        + day + "', '" + (day <= 5 ? "WORK" : "OFF") + "')");
}

TimeManagement tm = new TimeManagement();
SolreraMessage message = new SolreraMessage();
string year = DateTime.Today.Year.ToString();
tm.GenerateWSCalender(DatabaseFactory.Create(), "EX01", "0", year, "", "", "0001", false, false, "example", ref message);
var days = tm.LoadWSCalender(DatabaseFactory.Create(), "EX01", "0001", ref message).OrderBy(x => x["DateSpecified"].ToString()).ToList();

Console.WriteLine("Schedule EX01, country 0001, " + year + ": " + days.Count + " days stored" + (message.text == null ? "" : ", " + message.text));
foreach (var day in days.Take(7))
{
    Console.WriteLine(day["DateSpecified"] + "  " + day["DayType"]);
}
