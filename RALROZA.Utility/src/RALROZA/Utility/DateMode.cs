namespace RALROZA.Utility
{
    /// <summary>
    /// Which bounds a graphing interval has: none, a start and end date, or a count of past days.
    /// </summary>
    public enum DateMode
    {
        Lifetime,
        DateRange,
        DaysPast
    }
}
