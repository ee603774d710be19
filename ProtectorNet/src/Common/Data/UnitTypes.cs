namespace ProtectorNet.Common.Data
{
    /// <summary>
    /// Defines time unit to be used. 
    /// </summary>

    public enum UnitTypes
    {
        /// <summary>
        /// Gaps group units into sub-day and calendar ranges; keep the numbers fixed.
        /// </summary>
        Generic = 0,
        MilliSeconds = 10,
        Seconds = 11,
        Minutes = 12,
        Hours = 13,
        Days = 20,
        Months = 21,
        Years = 22
    }
}
