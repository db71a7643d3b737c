/*
 * Holds one calendar day with tooltip text and two flags, each a plain field behind a get/set
 * property with no checks.
 */
using System;

namespace SoldeVex.PriveBex.Business.TM
{
    public class CalendarDate
    {
        private DateTime date;
        private string tooltip;
        /// <summary>
        /// Independent of is_public_holiday; nothing keeps the two flags consistent, so both or
        /// neither may be true.
        /// </summary>
        private bool is_day_off;
        private bool is_public_holiday;
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }
        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value; }
        }

        public bool IsDayOff
        {
            get { return is_day_off; }
            set { is_day_off = value; }
        }

        public bool IsPublicHoliday
        {
            get { return is_public_holiday; }
            set { is_public_holiday = value; }
        }
    }
}
