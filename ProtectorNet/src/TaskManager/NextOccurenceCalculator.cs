using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.TaskManager
{
    /// <summary>
    /// Works out the next UTC instant at which a job scheduled for given weekdays at an hour and
    /// minute should run, given the time zone tz.
    /// </summary>
    internal static class NextOccurenceCalculator
    {
		/*
		 * Called when time is converted to UTC
		 */
        internal static DateTime? CalculateNextOccurence(TimeZoneInfo tz, DayOfWeekMultiSelection dowm, int hour, int minute, TimeSpan ts)
        {
			var utcNow = IOC.R<ITimeProvider>().UtcNow();

            // The hour and minute are applied to today's UTC date, so they are read as a UTC time
            // of day, not a local one.
            var baseTime = utcNow.Date;

			baseTime = baseTime.AddHours(hour);
			var runTime = baseTime.AddMinutes(minute);

			var convertedBaseTime = TimeZoneInfo.ConvertTime(utcNow, tz);
			var convertedRunTime = TimeZoneInfo.ConvertTime(runTime, tz);

			// An empty weekday selection means the job never runs, so null is returned before any
			// looping.
			var days = CalculateDaysOfWeek(dowm);

			if (days.Count == 0)
			{
				return null;
			}

			var findTestDate = false;

			var testDate = convertedRunTime;

			var alreadyAdded = false;
			// ts is the step between candidates, and zero falls back to one day. The loop only
			// ends on a matching weekday, so a step that never lands on a selected day never ends
			// it.
			TimeSpan delta = ts == TimeSpan.Zero ? TimeSpan.FromDays(1) : ts;

			while (!findTestDate)
			{
				//see if we've found in testDate a day of the week when we need to run
				if (testDate > convertedBaseTime && days.Contains(testDate.DayOfWeek))
				{
					findTestDate = true;
				}
				else
				{
					//we need to move forward by one day
					//if it's dst to non-dst then always add one. dst to non-dst will cause us to get back an hour 
					//and see if we should have moved to the next day, which we shouldn't since we checked that previously
					//do not add the day if we went back to dst because otherwise we could run the task twice since we already calculated
					//the utc date

					var oldDay = testDate.Day;

					// A jump made on the day-change branch below already moved testDate, so this
					// step is skipped once to avoid advancing twice.
					if (!alreadyAdded)
						testDate = testDate.Add(delta);

					alreadyAdded = false;

					var newDay = testDate.Day;

					if (oldDay != newDay)
					{
						//we need to convert the runtime back to UTC  and double check the UTC time against the param
						//in case we're accross a dst switch.
						//PARAM UTC TIME W/O TZ minute == utctime minute && param UTCTIME W/O TZ hour == utctime hour
						var testUtcTime = TimeZoneInfo.ConvertTimeToUtc(testDate, tz);

						// Across a daylight saving change the local date can shift while the UTC
						// time drifts by an hour. A candidate is accepted here only if it converts
						// back to exactly the requested UTC hour and minute.
						if (testDate > convertedBaseTime && days.Contains(testDate.DayOfWeek) && testUtcTime.Hour == hour && testUtcTime.Minute == minute)
						{
							return testUtcTime;
						}

						// Snaps back to the original run time plus whole elapsed days plus one.
						// For example, 2.96 days past convertedRunTime gives convertedRunTime + 3
						// days, which drops any hour of drift picked up from the offset change.
						testDate = convertedRunTime.AddDays((Math.Floor((testDate - convertedRunTime).TotalDays)) + 1);
						alreadyAdded = true;
					}
					else
					{
						if (days.Contains(testDate.DayOfWeek) && testDate > convertedBaseTime && days.Contains(testDate.DayOfWeek))
						{
							findTestDate = true;
						}
					}
				}
			}

            
			return TimeZoneInfo.ConvertTimeToUtc(testDate, tz);
        }

        /// <summary>
        /// Maps the flag set to DayOfWeek values in Sunday-to-Saturday order. Duplicates cannot
        /// occur, and no flags gives an empty list.
        /// </summary>
        private static List<DayOfWeek> CalculateDaysOfWeek(DayOfWeekMultiSelection dowm)
        {
            List<DayOfWeek> list = new List<DayOfWeek>();

            if ((dowm & DayOfWeekMultiSelection.Sunday) == DayOfWeekMultiSelection.Sunday)
            {
                list.Add(DayOfWeek.Sunday);
            }

            if ((dowm & DayOfWeekMultiSelection.Monday) == DayOfWeekMultiSelection.Monday)
            {
                list.Add(DayOfWeek.Monday);
            }

            if ((dowm & DayOfWeekMultiSelection.Tuesday) == DayOfWeekMultiSelection.Tuesday)
            {
                list.Add(DayOfWeek.Tuesday);
            }

            if ((dowm & DayOfWeekMultiSelection.Wednesday) == DayOfWeekMultiSelection.Wednesday)
            {
                list.Add(DayOfWeek.Wednesday);
            }

            if ((dowm & DayOfWeekMultiSelection.Thursday) == DayOfWeekMultiSelection.Thursday)
            {
                list.Add(DayOfWeek.Thursday);
            }

            if ((dowm & DayOfWeekMultiSelection.Friday) == DayOfWeekMultiSelection.Friday)
            {
                list.Add(DayOfWeek.Friday);
            }

            if ((dowm & DayOfWeekMultiSelection.Saturday) == DayOfWeekMultiSelection.Saturday)
            {
                list.Add(DayOfWeek.Saturday);
            }

            return list;
        }
    }
}
