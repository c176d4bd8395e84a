namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// How a title license counts its offline access duration (the license's DurationType short):
    /// in days, weeks, months, hours or years, or without a limit (Usage30, ServiceNumberOfDays).
    /// No number is fixed by the code.
    /// </summary>
    public enum DurationType : short
    {
        AnnualMonthly,
        AnnualWeekly,
        Annual,
        Cumulative,
        Usage,
        Usage30,
        ServiceNumberOfDays
    }
}
