// Stand-in backend: the filters that list requests carry.
using System.Globalization;

namespace SOLRITRA.Backend
{
    public static class Filters
    {
        /// <summary>
        /// Whether a filter value lets every record through: empty, "0" or the empty id.
        /// </summary>
        public static bool IsAny(string filter)
        {
            return string.IsNullOrEmpty(filter) || filter == "0" || filter == Guid.Empty.ToString();
        }

        /// <summary>
        /// Whether the record's value matches the filter value, or the filter lets every record through.
        /// </summary>
        public static bool Matches(string filter, string value)
        {
            return IsAny(filter) || string.Equals(filter, value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether a record's date falls on or between the days from and to. The web app sends
        /// DateTime.ToString() of its own culture, year 1 for a date left empty: such a bound,
        /// or one that does not parse, is open.
        /// </summary>
        public static bool InRange(string date, string from, string to)
        {
            DateTime? day = Parse(date);
            DateTime? first = Parse(from);
            DateTime? last = Parse(to);
            return day == null
                || ((first == null || day.Value.Date >= first.Value.Date) && (last == null || day.Value.Date <= last.Value.Date));
        }

        /// <summary>
        /// The time a new record is made, as records keep it.
        /// </summary>
        public static string Now()
        {
            return DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
        }

        private static DateTime? Parse(string text)
        {
            bool parsed = DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime value)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
            return parsed && value.Year > 1 ? value : null;
        }
    }
}
