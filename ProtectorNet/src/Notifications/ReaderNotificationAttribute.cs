/*
 * Empty marker attribute derived from AccessHistoryNotificationAttribute, with no data of its own.
 */
namespace ProtectorNet.Notifications
{
    public class ReaderNotificationAttribute : AccessHistoryNotificationAttribute
    {
    }
}
