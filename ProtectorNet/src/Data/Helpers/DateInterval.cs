/*
 * Ordinal positions First through Fourth, with Last assigned zero.
 */
namespace ProtectorNet.Data.Helpers
{
    public enum DateInterval
    {
        Last = 0,
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4
    }
}
