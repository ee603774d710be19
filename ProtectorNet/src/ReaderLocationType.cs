/*
 * Reader side as Int32: inside is 0 and outside is 1, which differs from ReaderLinkedDevice's
 * order.
 */
using System;

namespace ProtectorNet
{
    public enum ReaderLocationType : Int32
    {
        Inside = 0,
        Outside = 1,
    }
}
