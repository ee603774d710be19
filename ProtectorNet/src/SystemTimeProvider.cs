/*
 * Supplies ITimeProvider with the machine clock in both UTC and local time.
 */
using System;

namespace ProtectorNet
{
    /// <summary>
    /// The system clock.
    /// </summary>
    public class SystemTimeProvider : ITimeProvider
    {
        public DateTime UtcNow()
        {
            return DateTime.UtcNow;
        }

        public DateTime Now()
        {
            return DateTime.Now;
        }
    }
}
