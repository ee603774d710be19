using System;

namespace ProtectorNet.Data.Helpers
{
    /// <summary>
    /// Extension methods for finding dates within a month
    /// </summary>
    public static class DateHelpers
    {
        /// <summary>
        /// Finds the given occurence (first, second, third, fourth or last) of a day of the week
        /// in the month of the provided date, keeping the time of day of the provided date
        /// </summary>
        /// <param name="date">A date in the month to search</param>
        /// <param name="dow">The day of the week to find</param>
        /// <param name="interval">Which occurence of the day of the week to find</param>
        /// <returns>The matching date</returns>
        public static DateTime FindNextOccurenceOf(this DateTime date, DayOfWeek dow, DateInterval interval)
        {
            // Seconds and smaller are kept only to the second; milliseconds are dropped. Kind is
            // kept so the result stays comparable with the input.
            var firstOfMonth = new DateTime(date.Year, date.Month, 1, date.Hour, date.Minute, date.Second, date.Kind);
            switch (interval)
            {
                case DateInterval.Last:
                    // Walks back from the last day of the month; at most seven steps are ever
                    // needed, and the month bound is only a limit.
                    var lastOfMonth = firstOfMonth.AddMonths(1).AddDays(-1);
                    var daysInMonth = DateTime.DaysInMonth(lastOfMonth.Year, lastOfMonth.Month);
                    for (var i = 0; i < daysInMonth; i++)
                    {
                        var day = lastOfMonth.AddDays(-i);
                        if (day.DayOfWeek == dow) return day;
                    }
                    break;
                case DateInterval.First:
                case DateInterval.Second:
                case DateInterval.Third:
                case DateInterval.Fourth:
                    return FindNextOccurenceByInterval(firstOfMonth, dow, interval);
            }
            // Reached for a DateInterval value not handled by the switch.
            throw new InvalidOperationException("Shouldnt have got this far");
        }

        /// <summary>
        /// Counts forward from the provided date until the requested occurence of the day of the week is reached
        /// </summary>
        private static DateTime FindNextOccurenceByInterval(DateTime date, DayOfWeek dow, DateInterval interval)
        {
            // Relies on First through Fourth having the numeric values 1 to 4. Four weeks from the
            // 1st always fit inside the month, so the fourth occurrence never spills into the next
            // month.
            var wanted = (int)interval;
            var found = 0;
            for (var i = 0; i < wanted * 7; i++)
            {
                var day = date.AddDays(i);
                if (day.DayOfWeek == dow) found++;
                if (found == wanted) return day;
            }
            throw new InvalidOperationException("Shouldnt have got this far");
        }
    }
}
