/*
 * Works out which date filter mode applies from which of its three nullable fields are set.
 */
using System;

namespace RALROZA.Utility
{
    public class GraphingDateInterval
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? DaysPast { get; set; }
        /// <summary>
        /// Checks run in the order Lifetime, DateRange, DaysPast, and any other mix falls back to
        /// Lifetime. For example, StartDate set with EndDate and DaysPast null gives Lifetime, and
        /// DaysPast set together with both dates also gives Lifetime.
        /// </summary>
        public DateMode CurrentMode
        {
            get
            {
                if (IsLifetime())
                {
                    return DateMode.Lifetime;
                }
                else if (IsDateRange())
                {
                    return DateMode.DateRange;
                }
                else if (IsDaysPast())
                {
                    return DateMode.DaysPast;
                }
                else
                {
                    return DateMode.Lifetime;
                }
            }
        }

        private bool IsLifetime()
        {
            return (DaysPast == null && EndDate == null && StartDate == null) ? true : false;
        }

        private bool IsDaysPast()
        {
            return (DaysPast != null && EndDate == null && StartDate == null) ? true : false;
        }

        private bool IsDateRange()
        {
            return (DaysPast == null && (EndDate != null && StartDate != null)) ? true : false;
        }
    }
}
