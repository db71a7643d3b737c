/*
 * Converts between DateTime and the fixed-width strings used in queries and on screen. Every
 * method uses the invariant culture, so output does not change with the thread's culture.
 */
using System;
using System.Globalization;

namespace SoldeVex.PriveBex.Core.Util
{
    /// <summary>
    /// Dates as the database stores them (DB8 yyyyMMdd, DB14 yyyyMMddHHmmss) and as they are shown.
    /// </summary>
    public class DateConverter
    {
        /// <summary>
        /// A shared instance; the class holds no state.
        /// </summary>
        public static readonly DateConverter Instance = new DateConverter();

        public const string ViewModeFormat = "dd/MM/yyyy";

        public string DatetimeToDateStrDB8(DateTime date)
        {
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public string DatetimeToDateStrDB14(DateTime date)
        {
            return date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        public DateTime DateStrDB8ToDatetime(string date)
        {
            // ParseExact throws FormatException unless the string is exactly eight digits forming
            // a real date; an empty string or null throws as well.
            return DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public string DateStrDB8ToViewMode(string date)
        {
            return DateStrDB8ToDatetime(date).ToString(ViewModeFormat, CultureInfo.InvariantCulture);
        }
    }
}
