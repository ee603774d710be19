namespace ProtectorNet.Notifications
{
    /// <summary>
    /// A static class with sub-properties that return factory objects
    /// for creating new notifications
    /// </summary>
    public static class NotificationFactory
    {
        /// <summary>
        /// Returns a factory for creating notifications related
        /// to panel done events
        /// </summary>
        public static PanelEventNotificationFactory PanelEventNotifications = new PanelEventNotificationFactory();

        /// <summary>
        /// Returns a factory for creating custom notifications
        /// from panel events
        /// </summary>
        public static PanelCustomNotificationFactory PanelCustomNotifications = new PanelCustomNotificationFactory();

        /// <summary>
        /// Returns a factory for creating notifications about commserver related events
        /// </summary>
        public static CommServerNotificationFactory CommServerNotifications = new CommServerNotificationFactory();

        /// <summary>
        /// Returns a factory for creating notifications about aperio serial devices related events
        /// </summary>
        public static AperioNotificationFactory AperioNotifications = new AperioNotificationFactory();

        /// <summary>
        /// Returns a factory for creating notifications about elevator component events 
        /// </summary>
        public static ElevatorNotifications ElevatorNotifications = new ElevatorNotifications();
    }
}
