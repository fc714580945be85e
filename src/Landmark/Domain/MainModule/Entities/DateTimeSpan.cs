using System;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The calendar distance between two dates in whole years, months and days.
    /// </summary>
    public class DateTimeSpan
    {
        public int Years { get; private set; }
        public int Months { get; private set; }
        public int Days { get; private set; }

        /// <summary>
        /// The distance from the earlier to the later of the two dates (their order does not
        /// matter), counting whole years, then whole months, then the days left.
        /// </summary>
        public static DateTimeSpan CompareDates(DateTime date1, DateTime date2)
        {
            DateTime from = date1.Date <= date2.Date ? date1.Date : date2.Date;
            DateTime to = date1.Date <= date2.Date ? date2.Date : date1.Date;

            int months = (to.Year - from.Year) * 12 + to.Month - from.Month;
            if (from.AddMonths(months) > to)
                months--;
            DateTime afterMonths = from.AddMonths(months);

            return new DateTimeSpan
            {
                Years = months / 12,
                Months = months % 12,
                Days = (to - afterMonths).Days
            };
        }
    }
}
