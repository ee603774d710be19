using System.IO;

namespace ProtectorNet.NotificationTransmitter
{
    /// <summary>
    /// Provides methods for streaming notifications
    /// </summary>
    public interface IContentWriter
    {
        /// <summary>
        /// Writes a notification to the specified stream
        /// </summary>
        void Write(ITransmitterDefinition def, ParserResult parserResult, ExternalNotification notification, Stream stream);
    }
}
