using System;
using System.Data;

namespace Landmark.Domain.MainModule.Entities.Business
{
    /// <summary>
    /// Rules on index field values: the database column information that limits the fields, and the
    /// age checks of a marriage license.
    /// </summary>
    public static class IndexField
    {
        /// <summary>
        /// Column information of the Document and DocumentLegal tables, loaded once by the site.
        /// </summary>
        public static DataTable ColumnInfo { get; set; }

        /// <summary>
        /// The difference in whole years between two birth dates.
        /// </summary>
        public static int AgeDifference(DateTime birthDate1, DateTime birthDate2, int maxYearSpan, int minAge)
        {
            DateTime older = birthDate1 <= birthDate2 ? birthDate1 : birthDate2;
            DateTime younger = birthDate1 <= birthDate2 ? birthDate2 : birthDate1;
            int years = younger.Year - older.Year;
            if (younger.AddYears(-years) < older)
                years--;
            return years;
        }

        /// <summary>
        /// True when the two people are more than maxYearSpan years apart (a span of 0 or less means
        /// no limit) and the younger one is under minAge today.
        /// </summary>
        public static bool DatesGreaterThanYearSpanAndLessThanMinAge(DateTime birthDate1, DateTime birthDate2, int maxYearSpan, int minAge)
        {
            if (maxYearSpan <= 0)
                return false;
            DateTime younger = birthDate1 <= birthDate2 ? birthDate2 : birthDate1;
            return AgeDifference(birthDate1, birthDate2, maxYearSpan, minAge) > maxYearSpan && AgeOn(younger, DateTime.Today) < minAge;
        }

        private static int AgeOn(DateTime birthDate, DateTime day)
        {
            int years = day.Year - birthDate.Year;
            if (day.AddYears(-years) < birthDate)
                years--;
            return years;
        }
    }
}
