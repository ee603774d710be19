/*
 * Empty marker attribute; the other notification marker attributes derive from it.
 */
using System;

namespace ProtectorNet.Notifications
{
    public class AccessHistoryNotificationAttribute : Attribute
    {
    }
}
