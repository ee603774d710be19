using System.Linq;

namespace ProtectorNet
{
    public enum NackReasonCode : byte
    {
        /// <summary>
        /// The panel asks the server to abort and send again.
        /// </summary>
        AbortAndResend = 0x00, // VAX Panel id is different from optimal
        FailurePlaceHolder = 0x01
    }
}
