/*
 * Checks the two TMReminder jobs end to end: each test seeds mail settings, a schedule calendar
 * and employee rows, runs one job, then reads what it sent from an in-process SMTP server. The
 * server listens on a random loopback port, and that port is written into the mail parameters
 * before any job runs. xUnit builds the class again for every test, so each test gets its own
 * server and mailbox. Attendance and absence rows sit at day offsets from today, so the expected
 * dates are worked out from the same offsets when the test runs.
 */
using System;
using System.Linq;
using System.Net;
using netDumbster.smtp;
using Xunit;

namespace SoldeVex.PriveBex.Business.TM.Tests
{
    public class ReminderTests : IDisposable
    {
        /// <summary>
        /// A random port lets test runs avoid competing for one fixed port.
        /// </summary>
        private readonly SimpleSmtpServer smtp = Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build();

        /// <summary>
        /// Employees 1 and 2, both on schedule WS01 with mail addresses, and the reminder parameters:
        /// attendance looks back 4 days, block leave looks 7 days ahead. An expired port comes first.
        /// </summary>
        public ReminderTests()
        {
            // Emptied first so that rows from an earlier test cannot add mails or calendar days.
            Db.Reset("PCMEPGENPARAM", "PCMWFCUSTPARAM", "PHRPA0001", "PHRPA0012", "PHRPA0018", "PHRPA0019", "PHRPA0025", "PHRTMWSCAL", "PHRTMDAYTYP");
            // If the job read this row instead of the current one, mail would go to port 1 and the
            // single-mail assertions would fail.
            Db.Insert("PCMEPGENPARAM", new { Parameter = "PROD_MAIL_SMTP_PORT", StartDate = "19990101", EndDate = "19991231", Value1 = "1" });
            // All of these rows are valid from 2000 to 9999, so they count as current. The @
            // placeholders in the bodies are the ones the asserts expect to see filled.
            Db.Insert("PCMEPGENPARAM", new[]
            {
                new[] { "PROD_MAIL_SMTP_HOST", "127.0.0.1" },
                new[] { "PROD_MAIL_SMTP_PORT", smtp.Configuration.Port.ToString() },
                new[] { "PROD_MAIL_SENDER", "hr@privebex.test" },
                new[] { "PROD_TM_ABSENCE_DATEDIFF", "4" },
                new[] { "PROD_TM_BLOCKLEAVE_DATEDIFF", "7" },
                new[] { "PROD_TM_ABSENCE_CODE_REMINDER_PARAM", "BL" },
                new[] { "PROD_TM_ATT_REMINDER_MAIL_PARAM", "MAIL" },
                new[] { "PROD_TM_ATT_REMINDER_SUBJECT_EMAIL", "Missing attendance" },
                new[] { "PROD_TM_ATT_REMINDER_BODY_EMAIL", "Dear @emp_name, no attendance on @no_att_date" },
                new[] { "PROD_TM_BLOCKLEAVE_SUBJECT_EMAIL", "Block leave" },
                new[] { "PROD_TM_BLOCKLEAVE_BODY_EMAIL", "Dear @emp_name, leave from @start_date to @end_date" }
            }.Select(p => (object)new { Parameter = p[0], StartDate = "20000101", EndDate = "99991231", Value1 = p[1] }).ToArray());
            Db.Insert("PCMWFCUSTPARAM", new { ID = "DirectSpv1", Value = "SPV" });
            Db.Insert("PHRTMDAYTYP", new { DayType = "WD", Flag = "WORK" });
            // Range(-4, 5) yields offsets -4 to 0, so the calendar holds five work days ending
            // today.
            Db.Insert("PHRTMWSCAL", Enumerable.Range(-4, 5).Select(d => (object)new { Country = "0001", WorkScheduleType = "WS01", DateSpecified = Day(d), DayType = "WD" }).ToArray());
            foreach (string employee in new[] { "00000001", "00000002" })
            {
                // Each employee has a MAIL address row, which matches the reminder mail parameter,
                // and follows WS01, the schedule used by the calendar rows.
                Db.Insert("PHRPA0001", new { EmployeeID = employee, StartDate = "20000101", EndDate = "99991231", FullName = "Name " + employee });
                Db.Insert("PHRPA0012", new { EmployeeID = employee, CommunicationType = "MAIL", CommunicationDescription = employee + "@privebex.test" });
                Db.Insert("PHRPA0025", new { EmployeeID = employee, StartDate = "20000101", EndDate = "99991231", WorkScheduleType = "WS01" });
            }
        }

        /// <summary>
        /// Stops this test's SMTP server.
        /// </summary>
        public void Dispose()
        {
            smtp.Dispose();
        }

        /// <summary>
        /// Dates are stored as yyyyMMdd strings counted from today, so the fixture moves with the
        /// run date.
        /// </summary>
        private static string Day(int days)
        {
            return DateTime.Today.AddDays(days).ToString("yyyyMMdd");
        }

        /// <summary>
        /// The same offset in the dd/MM/yyyy form the mails are asserted to carry.
        /// </summary>
        private static string View(int days)
        {
            return DateTime.Today.AddDays(days).ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Inserts one single-day ATT01 attendance row per offset.
        /// </summary>
        private static void Attend(string employee, params int[] days)
        {
            Db.Insert("PHRPA0019", days.Select(d => (object)new { EmployeeID = employee, StartDate = Day(d), EndDate = Day(d), AttendanceType = "ATT01" }).ToArray());
        }

        /// <summary>
        /// The default type BL is the code configured as the block-leave absence.
        /// </summary>
        private static void Absent(string employee, int from, int to, string type = "BL")
        {
            Db.Insert("PHRPA0018", new { EmployeeID = employee, StartDate = Day(from), EndDate = Day(to), AbsenceType = type });
        }

        /// <summary>
        /// Removes quoted-printable soft line breaks so that a long body can be matched as one
        /// string. Only the first message part is read.
        /// </summary>
        private static string Body(SmtpMessage mail)
        {
            return mail.MessageParts[0].BodyData.Replace("=\r\n", "");
        }

        [Fact]
        public void AttendanceReminder_MailsTheWorkDaysWithNeitherAttendanceNorAbsence()
        {
            // Employee 1 attended on -4 and was absent on -3 and -2, so -1 and 0 are work days
            // with neither record.
            Attend("00000001", -4);
            Absent("00000001", -3, -2);
            // Employee 2 covers every calendar day, so it must get no mail at all.
            Attend("00000002", -4, -3, -2);
            Absent("00000002", -1, 0);

            new TMReminder().getEmpList_AttendanceReminder();

            // Single fails if more than one mail was sent, so employee 1's missing days must
            // arrive in one message.
            SmtpMessage mail = smtp.ReceivedEmail.Single();
            Assert.Equal("00000001@privebex.test", mail.ToAddresses.Single().Address);
            Assert.Equal("hr@privebex.test", mail.FromAddress.Address);
            Assert.Equal("Missing attendance", mail.Subject);
            string body = Body(mail);
            Assert.StartsWith("Dear Name 00000001, no attendance on", body);
            Assert.Contains(View(-1), body);
            Assert.Contains(View(0), body);
            // Offset -2 is covered by an absence and -4 by attendance, so neither may be listed.
            Assert.DoesNotContain(View(-2), body);
            Assert.DoesNotContain(View(-4), body);
        }

        [Fact]
        public void BlockLeaveReminder_MailsEachBlockLeaveCoveringTheDayAhead()
        {
            // With a look-ahead of 7, only leaves covering offset 7 count, and 5 to 9 does.
            Absent("00000001", 5, 9);
            // This block leave starts at 8, one day too late.
            Absent("00000002", 8, 10);
            // This absence covers 7, but its type is SICK rather than the configured BL, so it
            // adds no mail.
            Absent("00000002", 6, 7, "SICK");

            new TMReminder().getEmpList_BlockLeaveReminder();

            SmtpMessage mail = smtp.ReceivedEmail.Single();
            Assert.Equal("00000001@privebex.test", mail.ToAddresses.Single().Address);
            Assert.Equal("Block leave", mail.Subject);
            Assert.Equal("Dear Name 00000001, leave from " + View(5) + " to " + View(9), Body(mail));
        }
    }
}
