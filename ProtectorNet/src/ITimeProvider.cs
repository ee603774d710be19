/*
 * Supplies the current time through two methods, one in UTC and one in local time.
 */
using System;

namespace ProtectorNet
{
    public interface ITimeProvider
    {
        DateTime UtcNow();
        DateTime Now();
    }
}
