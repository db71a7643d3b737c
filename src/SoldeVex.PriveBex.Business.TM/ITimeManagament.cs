/*
 * Declares the contract for time-management work: building and loading a work-schedule calendar,
 * and generating absence quotas, each run against a supplied IDatabase.
 */
using System.Collections.Generic;
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Core.Util;

using SoldeVex.PriveBex.Core.MailUtility;

namespace SoldeVex.PriveBex.Business.TM
{
    public interface ITimeManagament
    {
        /// <summary>
        /// Returns nothing, so a caller learns of failure only through errorMessage; dates and the
        /// year arrive as strings.
        /// </summary>
        void GenerateWSCalender(IDatabase db, string WorkscheduleType, string IDType, string Year, string Begda, string Endda, string Country,
            bool forceAction, bool simulate, string Token, ref SolreraMessage errorMessage);

        /// <summary>
        /// Each returned row is a dictionary keyed by string.
        /// </summary>
        IEnumerable<Dictionary<string, object>> LoadWSCalender(
            IDatabase db,
            string WorkscheduleType,
            string Country,
            ref SolreraMessage errorMessage
            );

        /// <summary>
        /// Every range and filter arrives as a string, and problems are reported through
        /// errorMessage alongside the returned rows.
        /// </summary>
        IEnumerable<Dictionary<string, object>> GenerateAbsenceQuota(
            IDatabase db,
            string MenuID,
            string GenerateType,
            string StartDate, string EndDate,
            string PeriodFrom, string PeriodTo,
            string YosMin, string YosMax, string StartDeduction, string EndDeduction,
            string QuotaType, string Quota, string EmpType, string EmpSubType,
            string GradeStart, string GradeEnd, string EmpStart, string EmpEnd,
            string Token,
            ref SolreraMessage errorMessage);

        /// <summary>
        /// Unlike GenerateAbsenceQuota, this takes a UserData and a ListEmp string instead of a
        /// token, and has no errorMessage parameter.
        /// </summary>
        IEnumerable<Dictionary<string, object>> ProcessGenerate(
           IDatabase db, UserData user,
            string GenerateType,
            string StartDate, string EndDate,
            string PeriodFrom, string PeriodTo,
            string YosMin, string YosMax, string StartDeduction, string EndDeduction,
            string QuotaType, string Quota, string EmpType, string EmpSubType,
            string GradeStart, string GradeEnd, string EmpStart, string EmpEnd, string ListEmp,
            string MenuID);
    }
}
