namespace ProtectorNet.NotificationTransmitter
{
    /// <summary>
    /// Provides methods to precalculate values used by <see cref="IContentWriter"/> during streaming
    /// </summary>
    public interface ITransmitterPreParser
    {
        /// <summary>
        /// Precomputes per-definition values for IContentWriter; ClearCache drops them after
        /// definitions change.
        /// </summary>
        ParserResult Parse(ITransmitterDefinition def);
        void ClearCache();
    }
}
