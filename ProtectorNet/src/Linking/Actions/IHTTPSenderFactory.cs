/*
 * Creates IHTTPSender instances so callers need not construct one directly.
 */
namespace ProtectorNet.Linking.Actions
{
    public interface IHTTPSenderFactory
    {
        IHTTPSender Create();
    }
}
