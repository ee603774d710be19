/*
 * Contract for replacing transmitter definitions, processing notifications and asking whether a
 * notification has a definition.
 */
namespace ProtectorNet.NotificationTransmitter
{
    public interface ITransmitter
    {
        void UpdateDefinitions(params ITransmitterDefinition[] definitions);
        void ProcessNotification(ExternalNotification notification);
        bool HasDefinitionForNotification(ExternalNotification notification);
    }
}
