/*
 * Empty marker attribute derived directly from Attribute, not from
 * AccessHistoryNotificationAttribute.
 */
using System;

namespace ProtectorNet.Notifications
{
    public class DeprecatedNotificationTypeAttribute : Attribute
    {
    }
}
