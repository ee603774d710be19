namespace ProtectorNet.Notifications
{
    /// <summary>
    /// Access and DeniedAccess both come from panel user activity. System means the operating
    /// system, not the panel.
    /// </summary>
    public enum NotificationCategory
    {
        Access, //Message coming from the panel (Device User Activity)
        DeniedAccess, //Message coming from the panel (Device User Activity)
        Alarm, //Message coming from the panel (Alarm Activity)
        Info, //General Infromation messages
        System, //Message coming from the OS
        Status
    }
}
